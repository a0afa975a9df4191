/*
 * Fills a detail panel for one warehouse article and lets the user open its image or move to its
 * replacement article. The constructor first picks the language key for the localized name, then
 * fills the text fields and colours the stock field by comparing quantity with the minimum. It
 * then formats sizes and weight and puts one remote image in the carousel. A replacement tile
 * appears only for inactive articles that have a replacement. Tapping the tile reads the reference
 * back from its label and, unless busy, navigates through Shell to the articles drawer page.
 */
using FFImageLoading.Forms;
using GEOS.Models.WMS;
using GEOS.Views.CCM;
using GEOS.Views.CCM.Drawer_Views;
using System;
using System.Collections.Generic;
using System.Web;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using System.Globalization;
using Acr.UserDialogs;
using GEOS.ViewModels.Common;
using GEOS.Resources;

namespace GEOS.Views.WMS.Articles.DrawerViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class View_WMSArticle_Properties : ContentView
    {
        /// <summary>
        /// Kept so the carousel image URL further down can be built from it.
        /// </summary>
        string Reference;
        /// <summary>
        /// Set by GetTwoLetterISO and used as the key into NameI18N.
        /// </summary>
        string TwoLetterISO;
        /// <summary>
        /// Created on the first replacement tap and reused for later taps.
        /// </summary>
        BaseViewModel BaseViewModel;
        public View_WMSArticle_Properties(WMS_FoundArticle article, bool IsNotActive)
        {
            InitializeComponent();
            // Must run before the name lookup below, which needs NameI18N to hold either the
            // current language or "en".
            GetTwoLetterISO(article.NameI18N);
            Reference = article.Reference;
            discountinuedArticle_Text.IsVisible = IsNotActive;

            // An active article never shows the tile, even if it has a replacement.
            if (IsNotActive && article.Replacement != null)
            {
                // The replacement's reference is both folder and file name; the whole path is
                // URL-encoded as one query value.
                Replacment_Image.Source = new UriImageSource
                {
                    Uri = new Uri("https://api.company.example/GEOS/Images.aspx?filepath=/Article%20Visual%20Aids/" + HttpUtility.UrlEncode(article.Replacement.Reference + "/" + article.Replacement.Reference + ".jpg")),
                    CachingEnabled = false,
                    CacheValidity = System.TimeSpan.FromHours(1),
                };
                // This label text is also the reference that ReplacementArticle_Tapped navigates
                // to.
                Replacment_Name.Text = article.Replacement.Reference;
                Grid_Replacement.IsVisible = true;
            }
            else
            {
                Grid_Replacement.IsVisible = false;
            }

            name.Text = article.NameI18N[TwoLetterISO];
            family.Text = article.Category.Name;
            min.Text = article.MinQuantity.ToString();
            max.Text = article.MaxQuantity.ToString();
            currentStock.Text = article.Quantity.ToString();

            // If quantity equals the minimum, as with min 5 and stock 5, or both are 0, no branch
            // matches and the field keeps its default colours.
            if (article.Quantity == 0 && article.MinQuantity > 0)
            {
                currentStock.BorderColor = Color.Red;
                currentStock.LabelColor = Color.Red;
                currentStock.TextColor = Color.Red;
                currentStock.FocusedBorderColor = Color.Red;
                currentStock.FocusedLabelColor = Color.Red;
            }
            else if (article.Quantity > 0 && article.Quantity < article.MinQuantity)
            {
                currentStock.BorderColor = Color.Orange;
                currentStock.LabelColor = Color.Orange;
                currentStock.TextColor = Color.Orange;
                currentStock.FocusedBorderColor = Color.Orange;
                currentStock.FocusedLabelColor = Color.Orange;
            }
            else if (article.Quantity > article.MinQuantity)
            {
                currentStock.BorderColor = Color.Green;
                currentStock.LabelColor = Color.Green;
                currentStock.TextColor = Color.Green;
                currentStock.FocusedBorderColor = Color.Green;
                currentStock.FocusedLabelColor = Color.Green;
            }

            // Values above 100 switch to metres; for example, width 250 gives "2.5 m".
            width.Text = ReturnSizeString(article.Size.Width);
            height.Text = ReturnSizeString(article.Size.Height);
            length.Text = ReturnSizeString(article.Size.Length);

            if (article.Weight < 1)
            {
                // Weights under 1 are shown in grams, rounded to the nearest gram. For example,
                // 0.2896 becomes 290 gr.
                int w = (int)Math.Round(article.Weight * 1000);
                weight.Text = w.ToString() + " gr";
            }
            else
            {
                // A weight of exactly 1 lands here as "1 Kg"; the decimal separator follows the
                // current culture, so 2.5 shows as "2,5 Kg" in German.
                weight.Text = article.Weight.ToString("0.###", CultureInfo.CurrentCulture) + " Kg";
            }

            // Only one image is added, so the indicator is hidden.
            List<ImagesToCarousel> View = new List<ImagesToCarousel>();
            View.Add(
                new ImagesToCarousel
                {
                    PathImage = new UriImageSource
                    {
                        Uri = new Uri("https://api.company.example/GEOS/Images.aspx?filepath=/Article%20Visual%20Aids/" + HttpUtility.UrlEncode(Reference + "/" + Reference + ".jpg")),
                        CacheValidity = System.TimeSpan.FromHours(1),
                        CachingEnabled = false,
                    }
                });
            Carousel.ItemsSource = View;
            IndicatorView.IsVisible = false;
        }

        /// <summary>
        /// With 100 or less, the number stays in centimetres at one decimal, so 12.34 gives "12.3
        /// cm" and 100 gives "100 cm"; above 100 it is divided by 100 with up to three decimals.
        /// </summary>
        private string ReturnSizeString(double size)
        {
            if (size > 100)
            {
                return (size / 100).ToString("0.###", CultureInfo.CurrentCulture) + " m";
            }
            else
            {
                return size.ToString("0.#", CultureInfo.CurrentCulture) + " cm";
            }
        }

        private async void Image_Tapped(object sender, EventArgs e)
        {
            // The tapped element must be a CachedImage, or this cast throws InvalidCastException.
            var source = (CachedImage)sender;
            PopUp_FullScreenImage p = new PopUp_FullScreenImage(AppResources.Image, source, null);
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(p);
        }

        private void GetTwoLetterISO(Dictionary<string, string> NameI18N)
        {
            // A culture such as fr-FR yields "fr"; if the name has no "fr" entry, "en" is used.
            TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;

            if (!NameI18N.ContainsKey(TwoLetterISO))
            {
                TwoLetterISO = "en";
            }
        }

        private async void ReplacementArticle_Tapped(object sender, EventArgs e)
        {
            // An empty label, as when the tile was never filled, makes the tap do nothing.
            if (!string.IsNullOrEmpty(Replacment_Name.Text))
                await LoadArticleClicked(Replacment_Name.Text);
        }

        private async Task LoadArticleClicked(string reference)
        {
            if (BaseViewModel == null)
                BaseViewModel = new BaseViewModel();
            // Navigation goes ahead only when GetBusyStatus returns 1; otherwise the tap is
            // ignored.
            if (BaseViewModel.GetBusyStatus() == BusyStatus.Busy)
                return;

            // The loading dialog is shown before navigation, and the short delay gives it time to
            // appear.
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(50);
            // The reference is passed unencoded as the ArticleReference query parameter.
            await Shell.Current.GoToAsync(nameof(Views.WMS.Articles.WMS_ArticlesDrawerPage) + $"?ArticleReference={reference}");
        }
    }
}
