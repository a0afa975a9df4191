/*
 * Shows one article's properties: name, family, an optional HTML description, a carousel of
 * commercial images, and either a discontinued section with an optional replacement or an active
 * section with plant and sale price. The constructor hides every section first and then shows only
 * those the article's data calls for. It then makes the view its own binding context, so the price
 * properties below update the bindings through PropertyChanged. Tapping an image opens a
 * full-screen popup, and tapping the replacement fetches its prices and navigates to it through
 * Shell.
 */
using FFImageLoading.Forms;
using GEOS.Models.PCM;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views.CCM;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.PCM.PCM_Drawer_Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_Article_Properties : ContentView, INotifyPropertyChanged
    {
        APIServices api;
        string ArticleReference;

        BaseViewModel BaseViewModel;
        string DefaultPrice;
        bool ImageIsEmpty;
        public View_Article_Properties(Article_Properties properties)
        {
            api = new APIServices();
            InitializeComponent();
            ArticleReference = properties.Reference;
            // Every optional section starts hidden, so only the branches below decide what becomes
            // visible.
            DiscountinuedArticle_Text.IsVisible = false;
            InactiveArticle_Visible.IsVisible = false;
            ActiveArticle_Visible.IsVisible = false;
            Grid_Replacement.IsVisible = false;
            htmlDescription_Visible.IsVisible = false;

            if (properties.IsNotActive)
            {
                // In the inactive branch no price is loaded, so the price properties keep their
                // defaults.
                DiscountinuedArticle_Text.IsVisible = InactiveArticle_Visible.IsVisible = true;

                if (properties.Replacement != null)
                {
                    Replacment_Image.Source = properties.ImageOfReplacement;
                    Replacment_Name.Text = properties.Replacement.Reference;
                    Grid_Replacement.IsVisible = true;
                }
            }
            else
            {
                // DefaultPrice must be assigned before LoadPlantAndSalePrice runs, because that
                // method reads it.
                DefaultPrice = properties.SalePrice;
                LoadPlantAndSalePrice();
                ActiveArticle_Visible.IsVisible = true;
            }

            // Both the active and the inactive sections show the same family text.
            family.Text = family_inactiveSection.Text = properties.Family;

            if (!string.IsNullOrEmpty(properties.HTMLDescription))
            {
                // The web view is sized to the main page's width when the view is built.
                description_webView.WidthRequest = Application.Current.MainPage.Width;
                
                HtmlWebViewSource htmlSource = new HtmlWebViewSource();
                htmlSource.Html = properties.HTMLDescription;
                description_webView.Source = htmlSource;
               
                htmlDescription_Visible.IsVisible = true;
            }

            Carousel.ItemsSource = properties.CommercialImages;

            // Only the first image's IsEmpty flag is checked, and it decides whether tapping any
            // carousel image opens the popup.
            if(properties.CommercialImages[0].IsEmpty)
            {
                ImageIsEmpty = true;
            }

            // The indicator is shown only when there are two or more images.
            if (properties.CommercialImages.Count > 1)
            {
                IndicatorView.IsVisible = true;
            }
            else
            {
                IndicatorView.IsVisible = false;
            }


            Name.Text = properties.Name;
            // Binding to this view lets the bindings read CompanySellerSelected,
            // CurrencyPriceSelected and the availability flags.
            BindingContext = this;

        }

        /// <summary>
        /// Builds the plant from stored preferences, using the given defaults when nothing is
        /// stored. A price is shown only when DefaultPrice is non-empty and is not "-". For
        /// example, "-" sets IsAvailablePrice to false, which also sets IsUnavailablePrice to true.
        /// </summary>
        void LoadPlantAndSalePrice()
        {
            CompanySellerSelected = new SalePlantToDisplay()
            {
                Plant = new PlantToDisplay()
                {
                    Name = Preferences.Get("PreferedPlant_PCM", "EAES"),
                    CountryFlagPath = Preferences.Get("PreferedPlantCountryFlag_PCM", "flag_ES") + ".png"
                }
            };

            if(!string.IsNullOrEmpty(DefaultPrice) && !DefaultPrice.Equals("-"))
            {
                // The flag file name comes from the preferred currency code, so "EUR" gives
                // "flag_EUR.png".
                CurrencyPriceSelected = new SaleCurrenciesByPlant()
                {
                    CurrencyFlag = $"flag_{Preferences.Get("PrefCurrency", "EUR")}.png",
                    CurrencyValue = DefaultPrice
                };

                IsAvailablePrice = true;
                return;
            }

            IsAvailablePrice = false;      
        }

        async void Image_Tapped(object sender, EventArgs e)
        {
            if (!ImageIsEmpty)
            {
                var ClickedImag = (CachedImage)sender;
                // The popup receives the article reference and the tapped CachedImage itself.
                var popup = new PopUp_FullScreenImage(ArticleReference, ClickedImag, null);
                await PopupNavigation.Instance.PushAsync(popup, true);
            }
        }


        async void ReplacementArticle_Tapped(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(Replacment_Name.Text))
            {
                await LoadArticleClicked(Replacment_Name.Text);
            }
        }

        /// <summary>
        /// Fetches prices for the tapped replacement and navigates to it. When GetBusyStatus
        /// returns 0 the method returns before any loading indicator or request.
        /// </summary>
        async Task LoadArticleClicked(string reference)
        {
            // The view model is created on first use and reused on later taps.
            if(BaseViewModel == null)
            {
                BaseViewModel = new BaseViewModel();
            }

            var busy = BaseViewModel.GetBusyStatus();

            if (busy == 0)
            {
                return;
            }

            Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.Loading);
            // The short delay gives the loading indicator a chance to appear before the request
            // starts.
            await Task.Delay(50);

            ArticlePriceResponse ArticlePriceResponse = null;

            try
            {
                ArticlePriceResponse = await api.GetArticlePrices(reference, Preferences.Get("PreferedPlant_PCM", "EAES"), Preferences.Get("PrefCurrency", "EUR"));
            }
            catch (Exception ex)
            {
                // On failure the response stays null, so the finally block skips navigation and
                // only the no-connection popup appears.
                Crashes.TrackError(ex);
                var popup = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popup, true);
            }
            finally
            {
                if (ArticlePriceResponse != null)
                {
                    SalePrice salePrice = null;

                    // Only the first sale price is passed on. With an empty list, salePrice stays
                    // null and serializes to the JSON text "null".
                    if (ArticlePriceResponse.SalePrices.Count > 0)
                    {
                        salePrice = ArticlePriceResponse.SalePrices[0];
                    }

                    string ArticlePriceString = JsonConvert.SerializeObject(salePrice);
                    // Both the JSON and the reference are passed through the same replacement so
                    // they can travel inside the Shell query string.
                    ArticlePriceString = BaseViewModel.ReplaceSpecialCharactersToSerialize(ArticlePriceString);

                    string refereceSerialized = BaseViewModel.ReplaceSpecialCharactersToSerialize(reference);

                    await Shell.Current.GoToAsync($"PCMDrawerManager?SalePriceArticleString={ArticlePriceString}&Reference={refereceSerialized}");
                }
            }
        }

        #region PropertyChange
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The setters below pass their names explicitly, so the CallerMemberName default is not
        /// relied on there.
        /// </summary>
        void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Whole numbers are formatted without decimals and other values with two. For example,
        /// under en-US 1234.0 gives "1,234" and 1234.5 gives "1,234.50".
        /// </summary>
        protected string ConvertIsDecimalOrNot(double value)
        {
            string valuear;

            if (value % 1 is 0)
            {
                valuear = value.ToString("#,##0", CultureInfo.CurrentCulture);
            }
            else
            {
                valuear = value.ToString("N2", CultureInfo.CurrentCulture);
            }

            return valuear;
        }

        #region PlantAndSalePrice

        SalePlantToDisplay _companySellerSelected;
        public SalePlantToDisplay CompanySellerSelected
        {
            get => _companySellerSelected;
            set
            {
                _companySellerSelected = value;

                NotifyPropertyChanged("CompanySellerSelected");
            }
        }

        SaleCurrenciesByPlant _currencyPriceSelected;
        public SaleCurrenciesByPlant CurrencyPriceSelected
        {
            get => _currencyPriceSelected;
            set
            {
                _currencyPriceSelected = value;

                NotifyPropertyChanged("CurrencyPriceSelected");
            }
        }

        bool _isAvailablePrice;
        public bool IsAvailablePrice
        {
            get => _isAvailablePrice;
            set
            {
                _isAvailablePrice = value;

                // The inverse flag is updated, and raises its own notification, before
                // IsAvailablePrice is announced, so the two always hold opposite values.
                IsUnavailablePrice = !value;

                NotifyPropertyChanged("IsAvailablePrice");
            }
        }

        bool _isUnavailablePrice;
        public bool IsUnavailablePrice
        {
            get => _isUnavailablePrice;
            set
            {
                _isUnavailablePrice = value;

                NotifyPropertyChanged("IsUnavailablePrice");
            }
        }


        #endregion

    }
}
