/*
 * Shows an article's components in a grid and, when a component's reference label is tapped,
 * navigates to that article's drawer page. The tap handler ignores empty references and repeated
 * taps through a shared flag, and shows a loading dialog. It then calls OpenComponent, which
 * escapes the reference into a Shell route query unless the busy status is Busy.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DevExpress.XamarinForms.DataGrid;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.ViewModels.WMS;
using GEOS.Models.WMS;
using Acr.UserDialogs;
using Plugin.Fingerprint;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace GEOS.Views.WMS.Articles.DrawerViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_WMSArticle_Components : ContentView
    {
        GEOS.Services.APIServices api;
        /// <summary>
        /// Blocks a second tap while a navigation is running; the finally block clears it even if
        /// navigation throws.
        /// </summary>
        bool clicked;
        public View_WMSArticle_Components(List<WMS_Component> components)
        {
            api = new Services.APIServices();
            InitializeComponent();
            grid_components.ItemsSource = components;
        }
        async void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            var lbl = sender as Label;
            // The tapped label's text is the article reference itself.
            string reference = lbl.Text;
            if (!String.IsNullOrEmpty(reference) && !clicked)
            {
                try
                {
                    UserDialogs.Instance.ShowLoading(AppResources.Loading);
                    await Task.Delay(50);
                    clicked = true;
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
            BaseViewModel baseViewModel = new BaseViewModel();
            // A Busy status ends here silently, with no navigation.
            if (baseViewModel.GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }
            // Escaped so the reference can sit safely in the route's query string.
            string serializedReference = baseViewModel.ReplaceSpecialCharactersToSerialize(reference);
            await Shell.Current.GoToAsync("WMS_ArticlesDrawerPage?ArticleReference=" + serializedReference);
        }
    }
}
