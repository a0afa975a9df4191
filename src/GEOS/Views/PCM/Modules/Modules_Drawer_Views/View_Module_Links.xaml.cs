/*
 * Shows a list of module links and opens a tapped link in the system-preferred browser, with a
 * loading overlay that is hidden whether or not the launch succeeds.
 */
using Acr.UserDialogs;
using GEOS.Models.PCM;
using GEOS.Resources;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.PCM.Modules.Modules_Drawer_Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_Module_Links : ContentView
    {
        public View_Module_Links(List<LinkClassModule> links)
        {
            InitializeComponent();

            grid_links.ItemsSource = links;
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var tap = (TappedEventArgs)e;
            // A missing parameter yields a null link, so no browser opens, but the overlay still
            // shows and hides.
            string link = tap.Parameter?.ToString();

            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                // The short pause gives the overlay a chance to appear before the browser launch
                // begins.
                await Task.Delay(100);

                if (!string.IsNullOrEmpty(link))
                {
                    await Browser.OpenAsync(link, BrowserLaunchMode.SystemPreferred);
                }
            }
            catch (Exception)
            {
                // A malformed or unopenable address leaves the view as it was.
            }
            finally
            {
                // Runs on success and failure alike, so the overlay is never left on screen.
                await Task.Delay(200);

                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
