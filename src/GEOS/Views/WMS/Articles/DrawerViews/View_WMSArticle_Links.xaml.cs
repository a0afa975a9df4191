/*
 * Lists article links and, when a link label is tapped, opens the article drawer page for that
 * label's text. A flag blocks overlapping taps, and the tap handler shows a loading dialog before
 * handing the reference to the navigation method.
 */
using GEOS.Models.WMS;
using GEOS.Resources;
using GEOS.ViewModels.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.WMS.Articles.DrawerViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_WMSArticle_Links : ContentView
    {
        /// <summary>
        /// Set while one tap is being handled so further taps are ignored; the finally block resets
        /// it even if navigation throws.
        /// </summary>
        bool clicked = false;

        public View_WMSArticle_Links(List<WMS_Link> links)
        {
            InitializeComponent();
            grid_links.ItemsSource = links;
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Label lbl = sender as Label;
            string reference = lbl.Text;

            if (!String.IsNullOrEmpty(reference) && clicked == false)
            {
                try
                {
                    clicked = true;
                    Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.Loading);
                    // The short await yields so the loading dialog can render before navigation
                    // starts.
                    await Task.Delay(50);
                    await OpenComponent(reference);
                }
                finally
                {
                    clicked = false;
                }
            }
        }


        async Task OpenComponent(string reference)
        {
            BaseViewModel bvm = new BaseViewModel();
            int busyness = bvm.GetBusyStatus();
            // A Busy status skips navigation entirely.
            if(busyness == 0) { return; }

            // The reference is escaped before being appended as the ArticleReference query value.
            string rS = bvm.ReplaceSpecialCharactersToSerialize(reference);
            await Shell.Current.GoToAsync(nameof(Articles.WMS_ArticlesDrawerPage) + $"?ArticleReference=" + rS);
        }
    }
}
