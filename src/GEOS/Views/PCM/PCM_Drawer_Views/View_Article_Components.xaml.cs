/*
 * Shows component articles in a grid and opens one when a label with text is tapped. The tap
 * handler guards against overlapping opens with a flag, then fetches the reference's prices for
 * the stored plant and currency. On success it navigates through Shell to the drawer route,
 * passing the first sale price as JSON plus the reference in the query string. On failure it logs
 * the error and shows a no-connection popup instead of navigating.
 */
using Acr.UserDialogs;
using GEOS.Services;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using GEOS.Models.PCM;
using GEOS.Resources;

namespace GEOS.Views.PCM.PCM_Drawer_Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_Article_Components : ContentView
    {
        APIServices api;

        public View_Article_Components(List<ComponentArticle> components)
        {
            api = new APIServices();

            InitializeComponent();

            grid_components.ItemsSource = components;
        }

        bool clicked;
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Label label = sender as Label;
            var text = label.Text;

            // Taps on empty labels, or while an earlier open is still running, are ignored.
            if (!string.IsNullOrEmpty(text) && !clicked)
            {
                try
                {
                    UserDialogs.Instance.ShowLoading(AppResources.Loading);
                    await Task.Delay(100);

                    clicked = true;

                    await OpenArticle(text);

                }
                finally
                {
                    // Reset in finally so a failed lookup does not block all later taps.
                    clicked = false;
                }
            }
        }

        async Task OpenArticle(string reference)
        {
            ArticlePriceResponse ArticlePriceResponse = null;
            try
            {
                // Falls back to plant "EAES" and currency "EUR" when no preference is stored.
                ArticlePriceResponse = await api.GetArticlePrices(reference, Preferences.Get("PreferedPlant_PCM", "EAES"), Preferences.Get("PrefCurrency", "EUR"));
                
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                await PopupNavigation.Instance.PushAsync(new PopUpNoConnection(null, null, e));
                // The finally block still runs after this return, but the response is null, so
                // nothing navigates.
                return;
            }
            finally
            {
                if (ArticlePriceResponse != null)
                {
                    SalePrice salePriceArticle = null;
                    // With no sale prices the value stays null and serializes to the text "null".
                    if (ArticlePriceResponse.SalePrices.Count > 0)
                    {
                        salePriceArticle = ArticlePriceResponse.SalePrices[0];
                    }

                    string SalePriceArticleString = JsonConvert.SerializeObject(salePriceArticle);

                    // Replaces '#', '&' and '?' so they cannot end the value or start a new query
                    // parameter.
                    SalePriceArticleString = SalePriceArticleString.Replace("#", "%23");
                    SalePriceArticleString = SalePriceArticleString.Replace("&", "Special(amp;)");
                    SalePriceArticleString = SalePriceArticleString.Replace("?", "Special(0x3F)");

                    await Shell.Current.GoToAsync("PCMDrawerManager?" +
                        $"{nameof(SalePriceArticleString)}={SalePriceArticleString}&Reference={reference}"
                        );
                }
            }
        }
    }
}
