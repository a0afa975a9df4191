/*
 * Drives an article detail page with a side drawer of six sections. Shell supplies a URL-escaped
 * Reference and sale-price JSON. Setting Reference triggers LoadArticle, which fetches the
 * article, picks the display language and base price, builds the properties view and hides the
 * loading dialog. Tapping a drawer item restyles the drawer through AdjustDrawer and swaps
 * ContentView for a view built from the selected article's data, hiding the content while it
 * changes. Network failures are tracked in App Center and shown in a no-connection popup, and
 * missing data sends the user back with "..".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text; // Encoding
using System.Threading.Tasks;
using System.Windows.Input;
using GEOS.Models;
using GEOS.Models.PCM;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using GEOS.Views.CCM.Drawer_Views;
using GEOS.Views.PCM;
using GEOS.Views.PCM.Articles;
using GEOS.Views.PCM.PCM_Drawer_Views;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Essentials;
using Application = Xamarin.Forms.Application;
using Device = Xamarin.Forms.Device;
using Lang = GEOS.Resources.AppResources;
using Preferences = Xamarin.Essentials.Preferences;
using System.IO;    // MemoryStream
using System.Web;

namespace GEOS.ViewModels.PCM.Articles
{
    /// <summary>
    /// Shell sets both properties from query parameters of the same names. LoadArticle reads
    /// SalePriceArticleString only after its API call returns, so it must be set by then.
    /// </summary>
    [QueryProperty(nameof(SalePriceArticleString), nameof(SalePriceArticleString))]
    [QueryProperty(nameof(Reference), nameof(Reference))]
    public class PCMDrawerManagerViewModel : BaseViewModel
    {
        private string _salePriceArticleString;
        public string SalePriceArticleString
        {
            get => _salePriceArticleString;
            // Unescapes the URL value, then applies ReplaceSpecialCharactersToDeserialize, with
            // null becoming an empty string. Any exception is only tracked, leaving the field as
            // it stood when the exception was thrown.
            set
            {
                try
                {
                    _salePriceArticleString = Uri.UnescapeDataString ((value ?? string.Empty));
                    _salePriceArticleString = ReplaceSpecialCharactersToDeserialize(_salePriceArticleString);
                }
                catch (Exception ex) { Crashes.TrackError(ex); }
            }
        }
        public string _reference;
        public string Reference
        {
            get => _reference;
            // Besides storing the unescaped reference, the setter sets the page Title and starts
            // loading only while no article is loaded. A later Reference after a successful load
            // only changes Title and Reference.
            set
            {
                _reference = Uri.UnescapeDataString ((value ?? string.Empty));
                _reference = ReplaceSpecialCharactersToDeserialize(_reference);
                Title = _reference;
                if (ArticleSelected == null)
                {
                    LoadArticle();
                }
            }
        }

        /// <summary>
        /// View_Properties is built once per load and reused whenever the Properties item is
        /// tapped. CountriesResponse is fetched lazily on the first Special Prices tap.
        /// </summary>
        APIServices api;
        ContentView View_Properties;
        ArticlesResponse ArticleSelectedResponse;
        CategoriesSalesResponse CategoriesSalesResponse;
        CountriesResponse CountriesResponse;
        private string _drawerTitle;
        private Article _articleSelected;
        private ContentView _contentView;
        private bool _contectViewVisible;
        private Command drawerItemTapped;

        /// <summary>
        /// Drawer ids 0 to 5 must match the cases in PerformDrawerItemTapped. Each Source must end
        /// in "blue" or "gray" because AdjustDrawer replaces the last four characters. Properties
        /// starts selected.
        /// </summary>
        public PCMDrawerManagerViewModel()
        {
            api = new APIServices();
            DrawerTitle = Lang.Properties;
            DrawerItems = new ObservableCollection<DrawerItem>
            {
                new DrawerItem
                {
                    Id = 0,
                    Name = Lang.Properties,
                    Source = "ic_conn_prop_blue",
                    IsSelected = true,
                    ColorHTML = "#00509F"
                },
                new DrawerItem
                {
                    Id = 1,
                    Name = Lang.ConnectorPartNumbers,
                    Source = "ic_conn_partN_gray",
                    IsSelected = false,
                    ColorHTML = "#FF747474"
                },
                new DrawerItem
                {
                    Id = 2,
                    Name = Lang.SpecialPrices,
                    Source = "ic_article_specialPrice_gray",
                    IsSelected = false,
                    ColorHTML = "#FF747474"
                },
                new DrawerItem
                {
                    Id = 3,
                    Name = Lang.Links,
                    Source = "ic_conn_link_gray",
                    IsSelected = false,
                    ColorHTML = "#FF747474"
                },
                new DrawerItem
                {
                    Id = 4,
                    Name = Lang.Attachments,
                    Source = "ic_conn_attach_gray",
                    IsSelected = false,
                    ColorHTML = "#FF747474"
                },
                new DrawerItem
                {
                    Id = 5,
                    Name = Lang.Components,
                    Source = "ic_article_components_gray",
                    IsSelected = false,
                    ColorHTML = "#FF747474"
                }
            };
        }

        public void OnAppearing() 
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = Lang.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }
        }

        /// <summary>
        /// Looks at the page just below the top; with five pages that is index 3. If that page is
        /// another PCMDrawerManager it is removed, so back navigation skips it. Stacks of two or
        /// fewer pages are left alone.
        /// </summary>
        public void RemovePageInStack()
        {
            if (Xamarin.Forms.Shell.Current.Navigation.NavigationStack.Count > 2)
            {
                int Rest_Page = Xamarin.Forms.Shell.Current.Navigation.NavigationStack.Count - 2;
                System.Type typeViewModel = typeof(PCMDrawerManager);
                if (Xamarin.Forms.Shell.Current.Navigation.NavigationStack[Rest_Page].GetType() == typeViewModel)
                {
                    Page page = Xamarin.Forms.Shell.Current.Navigation.NavigationStack[Rest_Page];
                    Xamarin.Forms.Shell.Current.Navigation.RemovePage(page);
                }
            }
        }

        /// <summary>
        /// Runs fire-and-forget from the Reference setter. The finally block also runs after a
        /// failure, when ArticleSelectedResponse may still be null.
        /// </summary>
        private async void LoadArticle()
        {
            try
            {
                ArticleSelectedResponse = await api.GetArticlesByReference(Reference);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                PopUpNoConnection popup = new PopUpNoConnection(null,null,ex);
                await PopupNavigation.Instance.PushAsync(popup, true);
            }
            finally
            {
                if (ArticleSelectedResponse != null)
                {
                    // Only the first returned article is used; an empty list shows an error and
                    // navigates back.
                    if (ArticleSelectedResponse.Articles.Count > 0)
                    {
                        ArticleSelected = ArticleSelectedResponse.Articles[0];
                        // TwoLetterISO is resolved once, from the first article loaded. It is
                        // reused for lookups in NameI18N, HTMLDescriptionI18N and category names.
                        if (string.IsNullOrEmpty(TwoLetterISO))
                            GetTwoLetterISO();
                        if (ArticleSelected.Status.Equals("Inactive"))
                            ArticleSelected.IsNotActive = true;
                        ArticleSelected.NameTranslatedToDisplay = ArticleSelected.NameI18N[TwoLetterISO];
                        // The price JSON comes from the query string, not the API. An empty string
                        // deserializes to null, which leaves PriceToDisplay unset and later makes
                        // Special Prices show an error.
                        ArticleSelected.ArticlePrices = JsonConvert.DeserializeObject<SalePrice>(SalePriceArticleString);
                        if (ArticleSelected.ArticlePrices != null)
                        {
                            foreach (Price price in ArticleSelected.ArticlePrices.Prices)
                            {
                                // Only the first price whose list type is BPL is shown; if none
                                // matches, PriceToDisplay stays unset.
                                if (price.PriceList.Type.Equals("BPL"))
                                {
                                    ArticleSelected.PriceToDisplay = ConvertIsDecimalOrNot(price.Amount) + price.Currency.Symbol;
                                    break;
                                }
                            }
                        }
                        
                        await BuildViews();
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(Lang.Error, "This article is broken, please contact support.", Lang.Ok);
                        await Shell.Current.GoToAsync("..");
                        UserDialogs.Instance.HideLoading();
                    }
                }
                else
                {
                    // A null response means the fetch threw (and the popup was already pushed) or
                    // returned nothing. Either way the page goes back.
                    await Shell.Current.GoToAsync("..");
                    UserDialogs.Instance.HideLoading();
                }
            }
        }

        /// <summary>
        /// Called only after ArticleSelected is set. The properties view is fully built before it
        /// is shown, and the loading dialog is closed after a 50 ms pause.
        /// </summary>
        private async Task BuildViews()
        {
            await Build_View_Properties();
            // The swap is queued to the main thread, so it may apply after ContentViewVisible is
            // already true.
            Device.BeginInvokeOnMainThread(() =>
            {
                ContentView = View_Properties;
            });

            ContentViewVisible = true;
            await Task.Delay(50);
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Collects the article data into Article_Properties. Any exception shows an alert, is
        /// tracked and navigates back, but the finally block still builds View_Properties from
        /// whatever fields were filled.
        /// </summary>
        private async Task Build_View_Properties()
        {
            Article_Properties properties = new Article_Properties();
            properties.CommercialImages = new List<ImagesToCarousel>();
            try
            {
                if (ArticleSelected.Images != null)
                {
                    foreach (var image in ArticleSelected.Images)
                    {
                        properties.CommercialImages.Add(new ImagesToCarousel
                        {
                            PathImage = LoadImage(image),
                            IsEmpty = false
                        });
                    }
                }
                // With no images, a single placeholder entry keeps the carousel non-empty.
                if (properties.CommercialImages.Count < 1)
                {
                    properties.CommercialImages.Add(new ImagesToCarousel
                    {
                        PathImage = "empty.jpg",
                        IsEmpty = true
                    });
                }
                properties.Reference = ArticleSelected.Reference;
                properties.Name = ArticleSelected.NameI18N[TwoLetterISO];
                properties.IsNotActive = ArticleSelected.IsNotActive;
                properties.Family = await LoadTranslatedFamily(ArticleSelected.Category.Id);
                properties.SalePrice = ArticleSelected.PriceToDisplay;
                // Falls back to the untranslated HTML description when the translated entry is
                // null or empty.
                if (String.IsNullOrEmpty(ArticleSelected.HTMLDescriptionI18N[TwoLetterISO]))
                    properties.HTMLDescription = ArticleSelected.HTMLDescription;
                else
                    properties.HTMLDescription = ArticleSelected.HTMLDescriptionI18N[TwoLetterISO];

                // The replacement's main image is fetched separately by id and stays null if that
                // fetch fails.
                if (ArticleSelected.Replacement != null)
                {
                    properties.Replacement = ArticleSelected.Replacement;
                    properties.ImageOfReplacement = await LoadMainImageOfReplacementArticle(ArticleSelected.Replacement.Id);
                }
            }
            catch(Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(Lang.Error, "Some error occurred loading properties view, please contact support !", Lang.Ok);
                Crashes.TrackError(ex, await SendDataToAppCenter());
                await Shell.Current.GoToAsync("..");
            }
            finally
            {
                if (properties != null)
                    View_Properties = new GEOS.Views.PCM.PCM_Drawer_Views.View_Article_Properties(properties);
            }
        }

        /// <summary>
        /// Picks the server folder by id. Id 0 means a visual aid stored as Reference/Name; any
        /// other id means an article image stored as Reference/Id_Name. Example: Reference R1, id 7
        /// and name a.png give R1/7_a.png, URL-encoded as one query value. Images are cached for an
        /// hour.
        /// </summary>
        private UriImageSource LoadImage(ImageArticle image)
        {
            if (image.Id == 0)
            {
                return new UriImageSource
                {
                    Uri = new Uri("https://api.teltarex.com/GEOS/Images.aspx?filepath=/Article%20Visual%20Aids/" + HttpUtility.UrlEncode(Reference + "/" + image.Name)),
                    CacheValidity = TimeSpan.FromHours(1)
                };
            }
            else
            {
                return new UriImageSource
                {
                    Uri = new Uri("https://api.teltarex.com/GEOS/Images.aspx?filepath=/Images/Articles/" + HttpUtility.UrlEncode(string.Format("{0}/{1}_{2}", Reference, image.Id, image.Name))),
                    CacheValidity = TimeSpan.FromHours(1)
                };
            }
        }

        /// <summary>
        /// Returns null when the call fails or the photo has no contents. The Base64 contents are
        /// decoded once, and the stream factory opens a new MemoryStream over those bytes on each
        /// call, so the source can be read more than once.
        /// </summary>
        private async Task<ImageSource> LoadMainImageOfReplacementArticle(int idArticle)
        {
            PhotoResponse photo = null;
            ImageSource img = null;
            try
            {
                photo = await api.GetArticleMainImage(idArticle);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                PopUpNoConnection popup = new PopUpNoConnection(null,null,ex);
                await PopupNavigation.Instance.PushAsync(popup, true);
            }
            finally
            {
                if (photo != null && photo.Photo != null && !string.IsNullOrEmpty(photo.Photo.Contents))
                {
                    byte[] Base64Stream = Convert.FromBase64String(photo.Photo.Contents);
                    img = ImageSource.FromStream(() => new MemoryStream(Base64Stream));
                }
            }
            return img;
        }

        /// <summary>
        /// Downloads the whole sales category tree on every call and searches three levels: top
        /// categories, their subcategories, and those subcategories' children. The first id match
        /// yields its translated name, or Name when the translation is empty. Returns an empty
        /// string when the fetch fails or nothing matches.
        /// </summary>
        private async Task<string> LoadTranslatedFamily(int idCategory)
        {
            string family = "";
            try
            {
                CategoriesSalesResponse = await api.GetCategoriesSales();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                PopUpNoConnection popup = new PopUpNoConnection(null,null,ex);
                await PopupNavigation.Instance.PushAsync(popup, true);
            }
            finally
            {
                if (CategoriesSalesResponse != null)
                {
                    foreach (CategorySales category in CategoriesSalesResponse.Categories)
                    {
                        if (category.Id == idCategory)
                        {
                            if (!string.IsNullOrEmpty(category.NameI18N[TwoLetterISO]))
                                family = category.NameI18N[TwoLetterISO];
                            else
                                family = category.Name;
                            break;
                        }
                        else
                        {
                            // foundInEnd carries a match out of the inner loops so the top-level
                            // loop stops at the next check.
                            bool foundInEnd = false;
                            if (category.SubCategories != null)
                            {
                                foreach (CategorySales subCategory in category.SubCategories)
                                {
                                    if (subCategory.Id == idCategory)
                                    {
                                        if (!string.IsNullOrEmpty(subCategory.NameI18N[TwoLetterISO]))
                                            family = subCategory.NameI18N[TwoLetterISO];
                                        else
                                            family = subCategory.Name;
                                        foundInEnd = true;
                                        break;
                                    }
                                    // Each subcategory's own id is checked before its children's
                                    // ids.
                                    if (subCategory.SubCategories != null)
                                    {
                                        foreach(CategorySales endMenu in subCategory.SubCategories)
                                        {
                                            if (endMenu.Id == idCategory)
                                            {
                                                if (!string.IsNullOrEmpty(endMenu.NameI18N[TwoLetterISO]))
                                                    family = endMenu.NameI18N[TwoLetterISO];
                                                else
                                                    family = endMenu.Name;
                                                foundInEnd = true;
                                                break;
                                            }
                                        }
                                        if (foundInEnd)
                                            break;
                                    }
                                }
                                if (foundInEnd)
                                    break;
                            }
                        }
                    }
                }
            }
            return family;
        }

        


        /// <summary>
        /// Tapping the already selected item does nothing. Otherwise the loading dialog stays up
        /// until the end, while the content is hidden, replaced on the main thread and shown again.
        /// </summary>
        private async void PerformDrawerItemTapped(DrawerItem item)
        {
            if (!item.IsSelected)
            {
                UserDialogs.Instance.ShowLoading(Lang.Loading);
                await Task.Delay(50);
                bool allOk = true;
                switch (item.Id)
                {
                    // Properties
                    case 0:
                        await AdjustDrawer(item.Id);
                        ContentViewVisible = false;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ContentView = View_Properties;
                        });
                        break;
                    // Part Numbers
                    case 1:
                        await AdjustDrawer(item.Id);
                        ContentViewVisible = false;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ContentView = new View_Article_PartNumbers(ArticleSelected.Suppliers);
                        });
                        break;
                    // Special Prices
                    case 2:
                        // Special Prices needs the price JSON, and the countries list is fetched
                        // once and cached. If that fetch fails, the drawer selection and content
                        // are left as they were.
                        if (ArticleSelected.ArticlePrices != null)
                        {
                            if (CountriesResponse == null)
                                await GetCountries();
                            if (CountriesResponse != null)
                            {
                                await AdjustDrawer(item.Id);
                                ContentViewVisible = false;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ContentView = new View_Article_SpecialPrices(ArticleSelected.ArticlePrices.Prices, CountriesResponse);
                                });
                            }
                        }
                        else 
                        {
                            allOk = false;
                            await Application.Current.MainPage.DisplayAlert(Lang.Error, "Fail loading prices list endpoint, please contact support", Lang.Ok);
                        }
                        
                        break;
                    // Links
                    case 3:
                        await AdjustDrawer(item.Id);
                        ContentViewVisible = false;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ContentView = new GEOS.Views.PCM.Articles.PCM_Drawer_Views.View_Article_Links(ArticleSelected.MandatoryArticles, ArticleSelected.SuggestedArticles, ArticleSelected.IncompatibleArticles);
                        });
                        break;
                    // Attachments
                    case 4:
                        await AdjustDrawer(item.Id);
                        ContentViewVisible = false;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ContentView = new View_Article_Attachments(ArticleSelected.Attachments);
                        });
                        break;
                    // Components
                    case 5:
                        await AdjustDrawer(item.Id);
                        ContentViewVisible = false;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ContentView = new View_Article_Components(ArticleSelected.Components);
                        });
                        break;
                    default:
                        break;
                }
                // Set new Drawer title
                if (allOk)
                    DrawerTitle = item.Name;
                // The title takes item.Name unless prices were missing, in which case it keeps the
                // previous section. Visibility is restored in every case.
                ContentViewVisible = true;
                await Task.Delay(50);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Selects the tapped item and deselects the previously selected one by swapping the color
        /// and icon suffix. Example: ic_conn_link_gray loses its last four characters and becomes
        /// ic_conn_link_blue. Errors alert, are tracked and navigate back, and the 150 ms pause in
        /// finally runs regardless.
        /// </summary>
        private async Task AdjustDrawer   (int idSelected)
        {
            try
            {
                foreach (DrawerItem item in DrawerItems)
                {
                    if(item.Id == idSelected)
                    {
                        item.IsSelected = true;
                        item.ColorHTML = "#00509F";
                        item.Source = item.Source.Substring(0, item.Source.Length - 4) + "blue";
                    }
                    else if (item.IsSelected)
                    {
                        item.IsSelected = false;
                        item.ColorHTML = "#FF747474";
                        item.Source = item.Source.Substring(0, item.Source.Length - 4) + "gray";
                    }
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(Lang.Error, Lang.Error_TryAgainOrContactSupport, Lang.Ok);
                Crashes.TrackError(ex, await SendDataToAppCenter());
                await Shell.Current.GoToAsync("..");
            }
            finally
            {
                await Task.Delay(150);
            }
        }

        public string DrawerTitle
        {
            get => _drawerTitle;
            set { SetProperty(ref _drawerTitle, value); }
        }

        public Article ArticleSelected
        {
            get { return _articleSelected; }
            set
            {
                SetProperty(ref _articleSelected, value);
            }
        }

        /// <summary>
        /// Uses the current UI culture's two-letter language, falling back to en when the article's
        /// NameI18N has no entry for it. Example: culture de with only en and fr names gives en.
        /// </summary>
        private void GetTwoLetterISO()
        {
            TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;
            if (!ArticleSelected.NameI18N.ContainsKey(TwoLetterISO))
                TwoLetterISO = "en";
        }

        public ContentView ContentView
        {
            get { return _contentView; }
            set { SetProperty(ref _contentView, value); }
        }
        public bool ContentViewVisible
        {
            get { return _contectViewVisible; }
            set { SetProperty(ref _contectViewVisible, value); }
        }

        /// <summary>
        /// Leaves CountriesResponse null on failure, so the next Special Prices tap tries again.
        /// </summary>
        private async Task GetCountries()
        {
            try
            {
                CountriesResponse = await api.GetAllCountries();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                PopUpNoConnection popup = new PopUpNoConnection(null,null,ex);
                await PopupNavigation.Instance.PushAsync(popup, true);
            }
        }
        /// <summary>
        /// Command&lt;DrawerItem&gt; passes the tapped item as the parameter.
        /// </summary>
        public ICommand DrawerItemTapped => drawerItemTapped ?? (drawerItemTapped = new Command<DrawerItem>(PerformDrawerItemTapped));

        private ObservableCollection<DrawerItem> _drawerItems;
        public ObservableCollection<DrawerItem> DrawerItems
        {
            get { return _drawerItems; }
            set { SetProperty(ref _drawerItems, value); }
        }
    }
}
