/*
 * Drives an article catalogue screen where the user finds articles in one of two ways: by typing
 * or scanning a reference, or by picking a leaf in a sales category tree. Each match is shown with
 * a main image and a price. OnAppearing loads the category tree once. Category clicks and searches
 * both store their result in the shared ArticlesResponse field. MountArticlesList then fetches
 * prices for all returned references into ListOfPrices and fills ArticlesToDisplay with the
 * non-draft articles. Picking a category clears the reference, and a scan result clears the
 * selected category before searching.
 */
using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Models.PCM;
using GEOS.Resources;
using GEOS.Services;
using GEOS.Views;
using GEOS.Views.WMS.Articles;
using GEOS.ViewModels.Common;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.Essentials.Permissions;

namespace GEOS.ViewModels.PCM.Articles
{
  public class ArticlesCatalogueViewModel : ViewModels.Common.BaseViewModel
    {
        #region Attributes
        private APIServices api;
        /// <summary>
        /// Result of the latest reference or category lookup; it is replaced only when a request
        /// returns, and MountArticlesList reads it after every lookup.
        /// </summary>
        private ArticlesResponse ArticlesResponse;
        /// <summary>
        /// Null until the category request returns a result; OnAppearing uses null to decide
        /// whether to load, and GetTwoLetterISO reads its first category.
        /// </summary>
        private CategoriesSalesResponse CategoriesSalesResponse;
        /// <summary>
        /// Prices for the references in the current ArticlesResponse; LoadSalePriceArticle scans it
        /// linearly per article.
        /// </summary>
        private ArticlePriceResponse ListOfPrices;
        #endregion


        /// <summary>
        /// Top-level entries are new objects built by LoadCategoriesOfSales, while the deeper
        /// levels are the response's own objects, modified in place.
        /// </summary>
        public ObservableCollection<CategorySales> CategoriesToDisplay { get => _categoriesToDisplay; set => SetProperty(ref _categoriesToDisplay, value); }
        ObservableCollection<CategorySales> _categoriesToDisplay;

        #region Commands
        public ICommand SearchButton { get { if (searchButton == null) { searchButton = new Command(PerformSearchButton); } return searchButton; } }
        Command searchButton;
        #endregion

        /// <summary>
        /// Any assignment hides the current list and clears the empty-reference error, so results
        /// from an earlier reference disappear as soon as the text changes.
        /// </summary>
        public string Reference
        {
            get => _reference;
            set
            {
                SetProperty(ref _reference, value);
                if (ArticlesVisible)
                {
                    ArticlesVisible = false;
                }
                if (Error_reference)
                {
                    Error_reference = false;
                }
            }
        }
        string _reference;

        /// <summary>
        /// Raised by PerformSearchButton when the reference is empty and lowered by the next
        /// assignment to Reference.
        /// </summary>
        public bool Error_reference { get => _error_reference; set => SetProperty(ref _error_reference, value); }
        bool _error_reference;


        public string BackgroundColor { get => _backgroundColor; set { SetProperty(ref _backgroundColor, value); } }
        string _backgroundColor;

        /// <summary>
        /// Also switches the page background between "#00ffffff" (zero alpha in the ARGB format)
        /// while articles show and "#F5F5F5" otherwise.
        /// </summary>
        public bool ArticlesVisible
        {
            get => _articlesVisible;
            set
            {
                SetProperty(ref _articlesVisible, value);
                if (value)
                {
                    BackgroundColor = "#00ffffff";
                }
                else
                {
                    BackgroundColor = "#F5F5F5";
                }
            }
        }
        bool _articlesVisible;

        public ObservableCollection<Article> ArticlesToDisplay { get => _articlesToDisplay; set => SetProperty(ref _articlesToDisplay, value); }
        ObservableCollection<Article> _articlesToDisplay;

        #region Commands
        public ICommand ArticleClicked { get { if (articleClicked == null) { articleClicked = new Command<Article>(PerformArticleClicked); } return articleClicked; } }
        Command articleClicked;

        public ICommand CategoryClicked { get { if (categoryClicked == null) { categoryClicked = new Command<CategorySales>(PerformCategoryClicked); } return categoryClicked; } }
        Command categoryClicked;
        #endregion

        /// <summary>
        /// HaveCategorySelected mirrors whether a filter is set; for this reference type the
        /// default comparison is the same test as null.
        /// </summary>
        public FilterBallon SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                SetProperty(ref _selectedCategory, value);

                if (value == null || value == default)
                {
                    HaveCategorySelected = false;
                }
                else
                {
                    HaveCategorySelected = true;
                }
            }
        }
        FilterBallon _selectedCategory;

        /// <summary>
        /// Label text built as "{AppResources.Count}: {n}", e.g. three shown articles give
        /// "&lt;label&gt;: 3"; it is set only when at least one article is shown.
        /// </summary>
        public string CountArticles { get => _countArticles; set => SetProperty(ref _countArticles, value); }
        string _countArticles;

        public bool HaveCategorySelected { get => _haveCategorySelected; set => SetProperty(ref _haveCategorySelected, value); }
        bool _haveCategorySelected;

        #region Commands
        public ICommand RemoveCategoryFilter { get { if (removeCategoryFilter == null) { removeCategoryFilter = new Command(PerformRemoveCategoryFilter); } return removeCategoryFilter; } }
        Command removeCategoryFilter;

        public ICommand ScannerButtonClick { get { if (scannerButtonClick == null) { scannerButtonClick = new Command(PerformScannerButtonClick); } return scannerButtonClick; } }
        Command scannerButtonClick;
        #endregion

        #region Constructor
        public ArticlesCatalogueViewModel()
        {
            api = new APIServices();

            ArticlesToDisplay = new ObservableCollection<Article>();

            // The scanner publishes its text under "ScanResultText"; non-empty results are applied
            // on the main thread because they set bound properties and start a search.
            MessagingCenter.Subscribe<String>(this, "ScanResultText", (value) =>
            {
                if (!string.IsNullOrEmpty(value))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Reference = value;

                        // A scan replaces any category filter so the search runs on the scanned
                        // reference alone.
                        if (HaveCategorySelected)
                            SelectedCategory = null;

                        PerformSearchButton();
                    });
                }
            });



        }
        #endregion


        /// <summary>
        /// Runs on each appearance of the page, refreshing the impersonation label from Preferences
        /// every time.
        /// </summary>
        public async void OnAppearing()
        {


            IsImpersonate = Preferences.Get("IsImpersonate", false);

            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }

            // With nothing to show, the list stays hidden and the background grey.
            if (ArticlesToDisplay.Count == 0)
            {
                ArticlesVisible = false;
            }

            // Categories load only while the response is null, so a failed load is retried on the
            // next appearance.
            if (CategoriesSalesResponse == null)
            {
                await LoadCategoriesOfSales();
            }
        }

        async Task LoadCategoriesOfSales()
        {
            try
            {
                CategoriesSalesResponse = await api.GetCategoriesSales();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                PopUpNoConnection popup = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popup);
            }
            finally
            {
                // The tree is built in finally so this runs after success and failure alike; a
                // null response means the request failed and the page navigates back instead.
                if (CategoriesSalesResponse != null)
                {
                    // The language code must be chosen before any NameI18N lookup below, since
                    // every lookup indexes by it.
                    if (string.IsNullOrEmpty(TwoLetterISO))
                    {
                        GetTwoLetterISO();
                    }

                    CategoriesToDisplay = new ObservableCollection<CategorySales>();

                    // Each level is marked: nodes with subcategories expand when clicked, while
                    // end points start an article search; only three levels are processed.
                    foreach (CategorySales cat in CategoriesSalesResponse.Categories)
                    {
                        bool showExpandImage = false;
                        bool IsEndPoint = false;
                        if (cat.SubCategories != null)
                        {
                            cat.IsEndPoint = false;
                            showExpandImage = true;

                            foreach (CategorySales category in cat.SubCategories)
                            {
                                category.NameToDisplay = category.NameI18N[TwoLetterISO];
                                category.IsExpanded = false;

                                if (category.SubCategories != null)
                                {
                                    // Second-level nodes get the secondary arrow icon, which
                                    // PerformCategoryClicked uses to keep their colour when
                                    // toggling.
                                    category.ArrowSource = "ic_notExpand_secundaryBlue.png";
                                    category.Have3SubCategory = true;
                                    category.IsEndPoint = false;

                                    foreach (CategorySales thirdlevel in category.SubCategories)
                                    {
                                        thirdlevel.NameToDisplay = thirdlevel.NameI18N[TwoLetterISO];
                                        // Third-level entries are always end points, whatever
                                        // lists they carry.
                                        thirdlevel.IsEndPoint = true;
                                    }
                                }
                                else
                                {
                                    category.IsEndPoint = true;
                                    category.Have3SubCategory = false;
                                }
                            }

                        }
                        else
                        {
                            IsEndPoint = true;
                        }

                        // The category with Id 415 is left out of the displayed tree.
                        if (cat.Id != 415)
                        {
                            // The new top-level entry carries the original SubCategories list, so
                            // expanding it shows the second-level objects prepared above.
                            CategoriesToDisplay.Add(new CategorySales()
                            {
                                Id = cat.Id,
                                NameToDisplay = cat.NameI18N[TwoLetterISO],
                                IsExpanded = false,
                                SubCategories = cat.SubCategories,
                                ShowExpandImage = showExpandImage,
                                IsEndPoint = IsEndPoint,
                                ArrowSource = "ic_notExpand_blue.png"
                            });
                        }
                    }

                    await Task.Delay(100);
                }
                else
                {
                    await Shell.Current.GoToAsync("..");
                }

                UserDialogs.Instance.HideLoading();
            }
        }

        async void PerformArticleClicked(Article article)
        {
            if (this.GetBusyStatus() != BusyStatus.Busy)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);

                await Task.Delay(50);

                // The article's prices travel as a JSON string in the route query; both it and the
                // reference pass through ReplaceSpecialCharactersToSerialize before being placed
                // in the URI.
                string articlesSerialized = JsonConvert.SerializeObject(article.ArticlePrices);
                articlesSerialized = ReplaceSpecialCharactersToSerialize(articlesSerialized);
                String Reference = ReplaceSpecialCharactersToSerialize(article.Reference);

                await Shell.Current.GoToAsync($"PCMDrawerManager?SalePriceArticleString={articlesSerialized}&Reference={Reference}");
            }
        }

        /// <summary>
        /// Ignored while the base view model reports busy; an empty reference only raises the field
        /// error.
        /// </summary>
        async void PerformSearchButton()
        {

            if (this.GetBusyStatus() != BusyStatus.Busy)
            {
                if (string.IsNullOrEmpty(Reference))
                {
                    Error_reference = true;
                }
                else
                {
                    if (ArticlesVisible)
                    {
                        ArticlesVisible = false;
                    }

                    try
                    {
                        UserDialogs.Instance.ShowLoading(AppResources.Loading);

                        // The old list is cleared before the request, so nothing from the previous
                        // search stays visible while loading.
                        if (ArticlesToDisplay != null)
                            ArticlesToDisplay.Clear();

                        ArticlesResponse = await api.GetArticlesByReference(Reference);
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex, await SendDataToAppCenter());
                        PopUpNoConnection popup = new PopUpNoConnection(null, null, ex);
                        await PopupNavigation.Instance.PushAsync(popup);
                    }
                    finally
                    {
                        // Runs even after a failed request; with a null ArticlesResponse it adds
                        // nothing and the list stays hidden.
                        await MountArticlesList();
                        await Task.Delay(150);
                        UserDialogs.Instance.HideLoading();
                    }
                }
            }
        }

        /// <summary>
        /// With camera permission granted, the scanner popup opens and hides the loading dialog
        /// itself.
        /// </summary>
        async void PerformScannerButtonClick()
        {
            if (this.GetBusyStatus() != BusyStatus.Busy)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);

                await Task.Delay(100);

                var status = await CheckStatusAsync<Camera>();

                if (status == PermissionStatus.Granted)
                {
                    await OpenScanner();
                    return;
                }

                // Without permission the user is warned, the loading is hidden, and the permission
                // is requested; the scanner does not open afterwards, so the user must tap again.
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.CameraPermissionRequired, AppResources.Ok);
                UserDialogs.Instance.HideLoading();

                await RequestAsync<Camera>();
            }
        }

        /// <summary>
        /// A failure to push the popup is tracked and shown as an error alert; the loading dialog
        /// started by the caller is hidden in finally either way.
        /// </summary>
        async Task OpenScanner()
        {
            try
            {
                ScannerPopup_BarCode SearchPopUp = new ScannerPopup_BarCode();
                await PopupNavigation.Instance.PushAsync(SearchPopUp);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
            }
            finally
            {
                await Task.Delay(50);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Expects ArticlesToDisplay to have been cleared by the caller. If the price request
        /// fails, no article is shown even though articles were found.
        /// </summary>
        async Task MountArticlesList()
        {
            if (ArticlesResponse != null)
            {
                if (ArticlesResponse.Articles.Count > 0)
                {
                    bool success = await LoadPricesOfArticles();

                    if (success)
                    {
                        foreach (Article article in ArticlesResponse.Articles)
                        {
                            // Draft articles are skipped entirely; inactive ones are still shown
                            // but flagged with IsNotActive.
                            if (!article.Status.Equals("Draft"))
                            {
                                article.NameTranslatedToDisplay = article.NameI18N[TwoLetterISO];

                                // Articles without a position-1 image fall back to the bundled
                                // "empty.jpg".
                                UriImageSource mainImage = LoadMainImage(article.Images, article.Reference);

                                if (mainImage != null)
                                {
                                    article.MainImageToDisplay = mainImage;
                                }
                                else
                                {
                                    article.MainImageToDisplay = "empty.jpg";
                                }

                                article.ArticlePrices = LoadSalePriceArticle(article.Reference);

                                if (article.Status.Equals("Inactive"))
                                {
                                    article.IsNotActive = true;
                                }

                                // The shown price is the first price whose list type is "BPL",
                                // formatted by ConvertIsDecimalOrNot with the currency symbol
                                // appended; if none is "BPL", PriceToDisplay is left unset.
                                if (article.ArticlePrices != null)
                                {
                                    foreach (Price price in article.ArticlePrices.Prices)
                                    {
                                        if (price.PriceList.Type.Equals("BPL"))
                                        {
                                            article.PriceToDisplay = ConvertIsDecimalOrNot(price.Amount) + price.Currency.Symbol;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    article.PriceToDisplay = "-";
                                }

                                ArticlesToDisplay.Add(article);
                            }
                        }
                    }
                }
                else
                {
                    // An empty result shows an alert with an empty title.
                    await Application.Current.MainPage.DisplayAlert("", AppResources.NoArticlesToShow, AppResources.Ok);
                }

                // The list becomes visible only with at least one shown article, so an all-draft
                // result stays hidden without an alert.
                if (ArticlesToDisplay.Count > 0)
                {
                    CountArticles = string.Format("{0}: {1}", AppResources.Count, ArticlesToDisplay.Count);
                    ArticlesVisible = true;
                }
            }
        }

        /// <summary>
        /// Returns the first sale price whose article reference matches exactly, or null when none
        /// does. ListOfPrices must be loaded; MountArticlesList calls this only after
        /// LoadPricesOfArticles succeeds.
        /// </summary>
        SalePrice LoadSalePriceArticle(string reference)
        {
            SalePrice salePriceArticle = null;

            foreach (SalePrice articlePrice in ListOfPrices.SalePrices)
            {
                if (articlePrice.Article.Reference.Equals(reference))
                {
                    salePriceArticle = articlePrice;
                    break;
                }
            }
            return salePriceArticle;
        }

        /// <summary>
        /// Asks for all prices in one request, joining the references with commas; e.g. "A1" and
        /// "B2" give "A1,B2," with a trailing comma. Plant and currency come from Preferences, with
        /// "EAES" and "EUR" as defaults.
        /// </summary>
        async Task<bool> LoadPricesOfArticles()
        {
            bool success = true;

            string articleListReferences = "";

            foreach (Article article in ArticlesResponse.Articles)
            {
                articleListReferences = articleListReferences + article.Reference + ",";
            }

            try
            {
                ListOfPrices = await api.GetArticlePrices(articleListReferences, Preferences.Get("PreferedPlant_PCM", "EAES"), Preferences.Get("PrefCurrency", "EUR"));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                PopUpNoConnection popup = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popup);
                success = false;
            }
            finally
            {
                // ListOfPrices keeps its previous value when the request throws, so the catch
                // block clears success itself and this check only catches a request that returned
                // null.
                if (ListOfPrices == null)
                {
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Picks the image at Position 1; a null list or no such image returns null, which the
        /// caller replaces with a placeholder.
        /// </summary>
        UriImageSource LoadMainImage(List<ImageArticle> ImagesList, string articleReference)
        {
            if (ImagesList == null)
                return null;

            ImageArticle image = ImagesList.FirstOrDefault(img => img.Position == 1);

            if (image == null)
                return null;

            // An Id of 0 selects the visual-aids folder with the bare name; any other Id selects
            // the articles folder with "{Id}_{Name}".
            if (image.Id == 0)
            {
                // Reference and file name are URL-encoded together, so the slash between them is
                // encoded too, e.g. "R1" and "a.jpg" give "R1%2fa.jpg"; the image is cached for
                // one hour.
                UriImageSource uri = new UriImageSource
                {
                    Uri = new Uri($"https://api.catalogue.example/GEOS/Images.aspx?filepath=/Article%20Visual%20Aids/" + HttpUtility.UrlEncode(articleReference + "/" + image.Name)),
                    CacheValidity = TimeSpan.FromHours(1)
                };

                return uri;
            }
            else
            {
                UriImageSource uri = new UriImageSource
                {
                    Uri = new Uri($"https://api.catalogue.example/GEOS/Images.aspx?filepath=/Images/Articles/" + HttpUtility.UrlEncode($"{articleReference}/{image.Id}_{image.Name}")),
                    CacheValidity = TimeSpan.FromHours(1)
                };

                return uri;
            }
        }

        /// <summary>
        /// Nodes that are not end points only toggle expansion. The next arrow icon is chosen from
        /// the current one, so top-level nodes keep the blue pair and second-level nodes the
        /// secondary pair.
        /// </summary>
        async void PerformCategoryClicked(CategorySales category)
        {
            if (!category.IsEndPoint)
            {
                if (category.IsExpanded)
                {
                    if (category.ArrowSource.Equals("ic_expand_blue.png"))
                    {
                        category.ArrowSource = "ic_notExpand_blue.png";
                    }
                    else
                    {
                        category.ArrowSource = "ic_notExpand_secundaryBlue.png";
                    }

                    category.IsExpanded = false;
                }
                else
                {
                    if (category.ArrowSource.Equals("ic_notExpand_blue.png"))
                    {
                        category.ArrowSource = "ic_expand_blue.png";
                    }
                    else
                    {
                        category.ArrowSource = "ic_expand_secundaryBlue.png";
                    }

                    category.IsExpanded = true;
                }
            }
            else if (SelectedCategory == null || SelectedCategory.Id != category.Id)
            {

                // Selecting a category hides results and clears the reference, so a category
                // result is never shown beside a typed reference.
                if (ArticlesVisible)
                {
                    ArticlesVisible = false;
                }

                if (!string.IsNullOrEmpty(Reference))
                {
                    Reference = string.Empty;
                }


                SelectedCategory = new FilterBallon()
                {
                    Id = category.Id,
                    ValueToDisplay = category.NameToDisplay
                };

                // Tells the view to close its category drawer before the loading dialog appears.
                MessagingCenter.Send(this, "CloseDrawer_ArticlesCatalogue");

                UserDialogs.Instance.ShowLoading(AppResources.Loading);

                try
                {
                    if (ArticlesToDisplay != null)
                        ArticlesToDisplay.Clear();

                    ArticlesResponse = await api.GetArticlesByCategory(category.Id);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex, await SendDataToAppCenter());
                    PopUpNoConnection popup = new PopUpNoConnection(null, null, ex);
                    await PopupNavigation.Instance.PushAsync(popup);
                }
                finally
                {
                    // As in the reference search, the list is rebuilt even after a failed request,
                    // then the loading dialog is hidden.
                    await MountArticlesList();
                    await Task.Delay(150);
                    UserDialogs.Instance.HideLoading();
                }
            }
        }

        /// <summary>
        /// Only the filter is cleared and the list hidden; ArticlesToDisplay keeps its items.
        /// </summary>
        void PerformRemoveCategoryFilter()
        {
            SelectedCategory = null;

            if (ArticlesVisible)
            {
                ArticlesVisible = false;
            }
        }

        /// <summary>
        /// Uses the current UI culture's two-letter language when the first top-level category has
        /// a name in it, otherwise "en".
        /// </summary>
        void GetTwoLetterISO()
        {
            string currentLocalization = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;

            if (CategoriesSalesResponse.Categories[0].NameI18N.ContainsKey(currentLocalization))
            {
                TwoLetterISO = currentLocalization;
            }
            else
            {
                TwoLetterISO = "en";
            }
        }
    }
}
