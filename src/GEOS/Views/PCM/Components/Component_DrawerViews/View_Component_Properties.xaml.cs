/*
 * Shows a component's properties in a drawer: name, family, optional description, a carousel of
 * commercial images, the preferred plant and a sale price. The constructor fills every control
 * once from the given properties, and the stored name and empty-image flag are later read by the
 * image tap handler to open a full-screen popup.
 */
using System;
using GEOS.Models;
using GEOS.Models.PCM;
using GEOS.Views.CCM;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.PCM.Components.Component_DrawerViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_Component_Properties : ContentView
    {
        #region Variables

        /// <summary>
        /// Kept so Image_Tapped can title the popup after construction.
        /// </summary>
        private string ComponentName;
        /// <summary>
        /// Set only from the first carousel image; when true, taps on any image open nothing.
        /// </summary>
        private bool ImageIsEmpty = false;

        #endregion


        #region Constructor

        public View_Component_Properties(Component_Properties properties)
        {
            InitializeComponent();
            BuildView(properties);
        }


        #region BuildView

        private void BuildView(Component_Properties properties)
        {
            #region Name && Family && Description

            // Chained assignment sets both the label text and the stored name.
            Name.Text = ComponentName = properties.Name;

            family.Text = properties.Family;

            if (!String.IsNullOrEmpty(properties.Description))
            {
                Description_Visible.IsVisible = true;
                description.Text = properties.Description;
            }
            else
            {
                Description_Visible.IsVisible = false;
            }

            #endregion


            #region Carousel

            Carousel.ItemsSource = properties.CommercialImages;

            // Only element 0 is checked, and its IsEmpty flag then governs taps on every image.
            if (properties.CommercialImages[0].IsEmpty) { ImageIsEmpty = true; }

            // Indicator appears only for two or more images, e.g. 3 images show it and 1 hides it.
            if (properties.CommercialImages.Count > 1)
            {
                IndicatorView.IsVisible = true;
            }
            else
            {
                IndicatorView.IsVisible = false;
            }


            #endregion


            #region Planta y Precio

            // Plant comes from stored preferences with fallbacks, and the flag name gets ".png"
            // appended, e.g. "flag_ES" becomes "flag_ES.png".
            seller.SelectedItem = new PlantToDisplay()
            {
                Name = Preferences.Get("PreferedPlant_PCM", "EAES"),
                CountryFlagPath = Preferences.Get("PreferedPlantCountryFlag_PCM", "flag_ES") + ".png"
            };

            // A SalePrice of exactly "-" means no price; the two views are always toggled opposite
            // each other.
            if (properties.SalePrice.Equals("-"))
            {
                isUnavailablePrice.IsVisible = true;
                isPriceAvailable.IsVisible = false;
            }
            else
            {
                isUnavailablePrice.IsVisible = false;
                isPriceAvailable.IsVisible = true;
                // Flag file is built from the preferred currency code, e.g. "EUR" gives
                // "flag_EUR.png".
                isPriceAvailable.SelectedItem = new SaleCurrenciesByPlant()
                {
                    CurrencyFlag = $"flag_{Preferences.Get("PrefCurrency", "EUR")}.png",
                    CurrencyValue = properties.SalePrice
                };
            }
        }

        #endregion

        #endregion

        #endregion



        #region Events

        private async void Image_Tapped(object sender, EventArgs e)
        {
            if (!ImageIsEmpty)
            {
                // The cast throws if the sender is any other type.
                FFImageLoading.Forms.CachedImage img = (FFImageLoading.Forms.CachedImage)sender;

                var imagePopUp = new PopUp_FullScreenImage(ComponentName, img, null);

                // Opened through the Rg.Plugins popup navigation stack.
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(imagePopUp);
            }
        }

        #endregion
    }
}
