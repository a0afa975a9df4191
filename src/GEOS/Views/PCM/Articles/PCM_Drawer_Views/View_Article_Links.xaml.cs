/*
 * Builds a grid of linked articles from three optional lists and opens an article's prices when
 * one of its reference labels is tapped. The constructor creates the API client and then builds
 * the rows once, tagging each with a localized category. A tap runs the handler, which uses the
 * clicked flag to block overlapping opens. It then calls OpenArticle, which fetches prices and
 * shows a no-connection popup on failure. On success it navigates to the drawer route, passing the
 * first sale price as escaped JSON in the query string.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DevExpress.XamarinForms.DataGrid;
using GEOS.Models.PCM;
using GEOS.Services;
using GEOS.Resources;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Acr.UserDialogs;
using Acr.UserDialogs.Infrastructure;
using Microsoft.AppCenter.Crashes;

namespace GEOS.Views.PCM.Articles.PCM_Drawer_Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_Article_Links : ContentView
    {
        /// <summary>
        /// Rows bound to grid_links; filled only by the constructor.
        /// </summary>
        List<Article_Links> LinksList;
        APIServices api;

        public View_Article_Links(List<MandatoryArticle> MandatoryArticles, List<SuggestedArticle> SuggestedArticles, List<IncompatibleArticle> IncompatibleArticles)
        {
            api = new APIServices();
            InitializeComponent();

            // Runs after InitializeComponent because grid_links exists only once the XAML is
            // loaded.
            LinksList = LoadLinksList(MandatoryArticles, SuggestedArticles, IncompatibleArticles);

            grid_links.ItemsSource = LinksList;
        }

        /// <summary>
        /// Concatenates in a fixed order: mandatory, then suggested, then incompatible; a null list
        /// is skipped. For example, two mandatory, null suggested and one incompatible give three
        /// rows, the first two tagged Mandatory.
        /// </summary>
        List<Article_Links> LoadLinksList(List<MandatoryArticle> MandatoryArticles, List<SuggestedArticle> SuggestedArticles, List<IncompatibleArticle> IncompatibleArticles)
        {
            List<Article_Links> list = new List<Article_Links>();

            if (MandatoryArticles != null)
            {
                foreach (var mandatorydetails in MandatoryArticles)
                {
                    list.Add(new Article_Links
                    {
                        Reference = mandatorydetails.Reference,
                        Name = mandatorydetails.Name,
                        Category = AppResources.Mandatory
                    });
                }
            }
            if (SuggestedArticles != null)
            {
                foreach (var suggesteddetails in SuggestedArticles)
                {
                    list.Add(new Article_Links
                    {
                        Reference = suggesteddetails.Reference,
                        Name = suggesteddetails.Name,
                        Category = AppResources.Suggested
                    });
                }
            }
            if (IncompatibleArticles != null)
            {
                foreach (var incompatibledetails in IncompatibleArticles)
                {
                    list.Add(new Article_Links
                    {
                        Reference = incompatibledetails.Reference,
                        Name = incompatibledetails.Name,
                        Category = AppResources.Incompatible
                    });
                }
            }

            return list;
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Label label = sender as Label;
            // The tapped label's text is used as the article reference.
            string reference = label.Text;

            // Ignores empty references and taps that arrive while an earlier open is still
            // running.
            if (!String.IsNullOrEmpty(reference) && !clicked)
            {
                try
                {
                    UserDialogs.Instance.ShowLoading(AppResources.Loading);
                    // The short delay yields before the request so the loading dialog can appear.
                    await Task.Delay(100);

                    clicked = true;

                    await OpenArticle(reference);
                }
                finally
                {
                    // Resets in finally so a throwing OpenArticle does not block every later tap.
                    clicked = false;
                }
            }
        }

        bool clicked = false;

        private async Task OpenArticle(string reference)
        {
            ArticlePriceResponse predef_response = null;
            try
            {
                // Plant and currency come from saved preferences, with fixed defaults when nothing
                // is saved.
                predef_response = await api.GetArticlePrices(reference, Preferences.Get("PreferedPlant_PCM", "EAES"), Preferences.Get("PrefCurrency", "EUR"));
            }
            catch (Exception ex)
            {
                // The error is reported and a popup shown; predef_response stays null, so the
                // finally block skips navigation.
                Crashes.TrackError(ex);
                PopUpNoConnection popup = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popup);
            }
            finally
            {
                if (predef_response != null)
                {
                    SalePrice saleprice = null;
                    // With no sale prices, saleprice stays null and serializes as the text null.
                    if (predef_response.SalePrices.Count > 0)
                    {
                        saleprice = predef_response.SalePrices[0];
                    }

                    var saleprice_json = JsonConvert.SerializeObject(saleprice);

                    // encodage des caractère spécifiques
                    saleprice_json = saleprice_json.Replace("#", "%23");
                    // Replaces characters that would otherwise split the query string, so a name
                    // "A&B" becomes "ASpecial(amp;)B".
                    saleprice_json = saleprice_json.Replace("&", "Special(amp;)");
                    saleprice_json = saleprice_json.Replace("?", "Special(0x3F)");

                    // The route carries two parameters: the escaped JSON and the reference exactly
                    // as tapped.
                    await Shell.Current.GoToAsync($"PCMDrawerManager?SalePriceArticleString={saleprice_json}&Reference={reference}");
                }
            }
        }
    }
}
