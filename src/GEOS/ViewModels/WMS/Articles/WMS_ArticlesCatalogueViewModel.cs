/*
 * Drives an article catalogue screen where warehouse articles are found either by a typed or
 * scanned reference or by tapping a leaf in a localized category tree. OnAppearing loads the
 * category tree through LoadCategories, which picks a display language and marks each node as
 * expandable or as a leaf in CategoriesToDisplay. Reference searches, scan results and
 * leaf-category taps all fetch into the shared WMS_ArticlesResponse field and then call
 * MountArticlesList, which fills ArticlesToDisplay from it. The reference and the category are
 * exclusive filters: starting a search by one clears the other, and each new search hides the
 * results until MountArticlesList shows them again.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Input;
using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Models.PCM;
using GEOS.Models.WMS;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using GEOS.Views.WMS.Articles;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.WMS.Articles
{
    public class WMS_ArticlesCatalogueViewModel : BaseViewModel
    {
        #region Attributes
        /// <summary>
        /// Single service instance, created in the constructor and used for the category, reference
        /// and category-article requests.
        /// </summary>
        private APIServices api;
        /// <summary>
        /// Holds the latest search response for MountArticlesList. Each search sets it to null
        /// before awaiting the request, so a request that throws leaves null here rather than the
        /// previous results.
        /// </summary>
        WMS_ArticlesResponse WMS_ArticlesResponse;
        /// <summary>
        /// Also acts as a load-once flag. OnAppearing calls LoadCategories only while this is null,
        /// so a failed load is retried on the next appearance.
        /// </summary>
        CategoriesSalesResponse CategoriesResponse;

        private bool _isVisible;
        private string _reference;
        private bool _error_reference;
        private string _backgroundColor;
        private bool _articlesVisible;

        private string _countArticles;
        private ObservableCollection<WMS_Article> _articlesToDisplay;

        Command searchButton;
        Command articleClicked;

        private ObservableCollection<CategorySales> _categoriesToDisplay;

        Command categoryClicked;

        /// <summary>
        /// Chip for the active category filter. Its setter keeps HaveCategorySelected in step with
        /// whether it is null.
        /// </summary>
        FilterBallon _selectedCategory;
        bool _haveCategorySelected;

        Command removeCategoryFilter;

        Command scannerButtonClick;
        #endregion

        #region Constructors
        /// <summary>
        /// Scan results arrive as a string message under "ScanResultText". A non-empty value is
        /// copied into Reference and a reference search is started, both on the main thread because
        /// the search updates bound properties and collections.
        /// </summary>
        public WMS_ArticlesCatalogueViewModel()
        {
            api = new APIServices();
            ArticlesToDisplay = new ObservableCollection<WMS_Article>();

            MessagingCenter.Subscribe<string>(this, "ScanResultText", (value) =>
            {
                if (!String.IsNullOrEmpty(value))
                {
                    //No Main thread
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Reference has to be assigned before the search runs, because
                        // PerformSearchButton reads it. The setter also hides old results and
                        // clears the error flag.
                        Reference = value;
                        PerformSearchButton();
                    });
                }
            }); //Close MessagingCenter.Subscribe<string>(this, "ScanResultText"...

        }
        #endregion

        #region Methods
        /// <summary>
        /// Fetches the category tree and builds CategoriesToDisplay from it. If the request throws,
        /// the error is reported and a no-connection popup is shown; the finally block then sees a
        /// null response and navigates back. Both branches hide the loading dialog.
        /// </summary>
        async Task LoadCategories()
        {
            try
            {
                CategoriesResponse = await api.GetCategoriesWarehouse();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                PopUpNoConnection popup = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popup, true);
            }
            finally
            {
                // Null means the request threw or returned nothing. With no tree to show, the page
                // leaves through the relative route "..".
                if (CategoriesResponse == null)
                {
                    await Shell.Current.GoToAsync("..");

                    //Hide Loading
                    UserDialogs.Instance.HideLoading();
                }
                else
                {

                // The language is resolved only once, and only here, because GetTwoLetterISO reads
                // CategoriesResponse.
                if(String.IsNullOrEmpty(TwoLetterISO))
                {
                    GetTwoLetterISO();
                }

                CategoriesToDisplay = new ObservableCollection<CategorySales>();
                // Three levels are handled (item0, item1, item2). A node with null SubCategories
                // is a leaf, which runs a category search when tapped; any other node toggles its
                // expansion. Second- and third-level nodes are changed in place, while each
                // top-level node is copied into a new CategorySales that shares the same
                // SubCategories list.
                foreach (CategorySales item0 in CategoriesResponse.Categories)
                {
                    bool _showExpandImage = false;
                    bool _isEndPoint = false;
                    if (item0.SubCategories != null)
                    {
                        item0.IsEndPoint = false;

                        _showExpandImage = true;
                        foreach (CategorySales item1 in item0.SubCategories)
                        {
                            // Requires every sub-level category to have a name in TwoLetterISO,
                            // which was checked only against the first top-level category.
                            item1.NameToDisplay = item1.NameI18N[TwoLetterISO];
                            item1.IsExpanded = false;
                            //Existem 3 subcategorias
                            if (item1.SubCategories != null)
                            {
                                // Second-level parents start with the secondary-blue arrow.
                                // PerformCategoryClicked keeps each node within its arrow colour
                                // family when toggling.
                                item1.ArrowSource = "ic_notExpand_secundaryBlue.png";
                                item1.Have3SubCategory = true;
                                item1.IsEndPoint = false;
                                foreach (CategorySales item2 in item1.SubCategories)
                                {
                                    item2.NameToDisplay = item2.NameI18N[TwoLetterISO];
                                    item2.IsEndPoint = true;
                                }
                            }
                            else
                            {
                                item1.IsEndPoint = true;
                                item1.Have3SubCategory = false;
                            }
                        }
                    }
                    else
                    {
                        _isEndPoint = true;
                    }

                    // Top-level entries start collapsed with the blue arrow. ShowExpandImage is
                    // true exactly when SubCategories is non-null, and IsEndPoint is true exactly
                    // when it is null.
                    CategoriesToDisplay.Add(new CategorySales
                    {
                        Id = item0.Id,
                        NameToDisplay = item0.NameI18N[TwoLetterISO],
                        IsExpanded = false,
                        SubCategories = item0.SubCategories,
                        ShowExpandImage = _showExpandImage,
                        IsEndPoint = _isEndPoint,
                        ArrowSource = "ic_notExpand_blue.png"
                    });
                }

                //Delay to not blocked de UI
                await Task.Delay(100);

                //Hide Loading
                UserDialogs.Instance.HideLoading();
                }
            }
        }

        /// <summary>
        /// Re-reads the impersonation state from preferences on every appearance. It loads
        /// categories only while none have been loaded.
        /// </summary>
        public async void OnAppearing()
        {
            //Verify if user is impersonate
            IsImpersonate = Xamarin.Essentials.Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Xamarin.Essentials.Preferences.Get("ImpersonateUser", "");
            }

            // Setting ArticlesVisible to false also switches BackgroundColor to its no-results
            // value.
            if (ArticlesToDisplay.Count == 0)
            {
                ArticlesVisible = false;
            }

            if (CategoriesResponse == null)
            {
                await LoadCategories();
            }
        }

        /// <summary>
        /// Ignored while busy. Opens WMS_ArticlesDrawerPage with the tapped article's reference
        /// passed as the ArticleReference query value.
        /// </summary>
        private async void PerformArticleClicked(WMS_Article article)
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            //Show Loading
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(50);

            // This local shadows the _reference field, so the field behind Reference is left
            // untouched. ReplaceSpecialCharactersToSerialize is applied before the value is put
            // into the route string.
            string _reference = article.Reference;
            _reference = ReplaceSpecialCharactersToSerialize(_reference);

            //Navigation
            await Shell.Current.GoToAsync($"WMS_ArticlesDrawerPage" + $"?ArticleReference={_reference}");
        }

        private async void PerformSearchButton()
        {
            //Verify if Busy
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            if (String.IsNullOrEmpty(Reference))
            {
                Error_reference = true;
            }
            else
            {
                if (Error_reference)
                {
                    Error_reference = false;
                }
                if (ArticlesVisible)
                {
                    ArticlesVisible = false;
                }
                // Setting SelectedCategory to null also sets HaveCategorySelected to false through
                // its setter.
                if (SelectedCategory != null)
                {
                    SelectedCategory = null;
                }
                try
                {
                    //Show Loading
                    UserDialogs.Instance.ShowLoading(AppResources.Loading);

                    //Delay to not blocked de UI
                    await Task.Delay(100);

                    //Clear Lists
                    if (ArticlesToDisplay != null)
                        ArticlesToDisplay.Clear();

                    // Cleared before the await so that a request that throws leaves null here, not
                    // the previous search's articles.
                    WMS_ArticlesResponse = null;
                    WMS_ArticlesResponse = await api.Get_WMSArticlesByReference(Reference);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex, await SendDataToAppCenter());
                    PopUpNoConnection popup = new PopUpNoConnection(null, null, ex);
                    await PopupNavigation.Instance.PushAsync(popup, true);
                }
                finally
                {
                    // Runs even when the request failed. In that case the response is null and
                    // the list that was just cleared stays empty.
                    await MountArticlesList();

                    await Task.Delay(150);

                    //Hide Loading
                    UserDialogs.Instance.HideLoading();
                }
            }
        }

        /// <summary>
        /// Appends each article of WMS_ArticlesResponse to ArticlesToDisplay after giving it an
        /// image source and a stock colour. It never clears the list itself, so both callers clear
        /// it first. An empty result shows a no-articles alert. A null response shows nothing, and
        /// if a category filter is active it is removed.
        /// </summary>
        async Task MountArticlesList()
        {
            if (WMS_ArticlesResponse != null)
            {

                if (WMS_ArticlesResponse.Articles.Count > 0)
                {
                    // The image URL repeats the reference as both folder and file name. The two
                    // are URL-encoded together, so the slash between them is escaped as well. Each
                    // image is cached for one hour.
                    foreach (WMS_Article item in WMS_ArticlesResponse.Articles)
                    {
                        //ImageSource
                        item.MainImageToDisplay = new UriImageSource
                        {
                            Uri = new Uri($"https://api.imageserver.example/GEOS/Images.aspx?filepath=/Article%20Visual%20Aids/{HttpUtility.UrlEncode(item.Reference + "/" + item.Reference + ".jpg")}"),
                            CacheValidity = TimeSpan.FromHours(1)
                        };

                        //Show Stock Icon
                        if (item.Quantity == 0)
                        {
                            // Zero stock is red. Stock above zero but below MinQuantity is orange,
                            // and anything else is green. For example, with MinQuantity 5,
                            // Quantity 3 is orange and Quantity 5 is green; a negative Quantity
                            // also reaches the green branch.
                            item.StockColor = Color.Red.ToHex();
                        }
                        else if (item.Quantity > 0 && item.Quantity < item.MinQuantity)
                        {
                            item.StockColor = Color.Orange.ToHex();
                        }
                        else
                        {
                            item.StockColor = Color.Green.ToHex();
                        }

                        // Only the value 1 marks an article as not active. Any other value leaves
                        // IsNotActive as it came from the response.
                        if (item.IsObsolete == 1)
                        {
                            item.IsNotActive = true;
                        }

                        //Add to a list
                        ArticlesToDisplay.Add(item);
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("", AppResources.NoArticlesToShow, AppResources.Ok);
                }

                // The count text is refreshed only when articles were added. After an empty search
                // it keeps its old text while the list stays hidden.
                if (ArticlesToDisplay.Count > 0)
                {
                    CountArticles = string.Format("{0}: {1}", AppResources.Count, ArticlesToDisplay.Count);
                    ArticlesVisible = true;
                }

                //Delay to not blocked de UI
                await Task.Delay(100);
            }
            else if (HaveCategorySelected)
            {
                // Reached when a category fetch failed. For a reference search the filter was
                // already cleared before the request.
                SelectedCategory = null;
            }
        }

        /// <summary>
        /// Ignored while busy. With camera permission granted, the scanner popup opens. Otherwise
        /// the user is alerted, the loading dialog is hidden and permission is requested; the
        /// scanner is not opened even if permission is then granted, so the button must be tapped
        /// again.
        /// </summary>
        private async void PerformScannerButtonClick()
        {
            //Verify if Busy
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            UserDialogs.Instance.ShowLoading(AppResources.Loading);

            await Task.Delay(100);

            if (await Xamarin.Essentials.Permissions.CheckStatusAsync<Permissions.Camera>() == PermissionStatus.Granted)
            {
                await OpenScanner();
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.CameraPermissionRequired, AppResources.Ok);

                //Hide Loading
                UserDialogs.Instance.HideLoading();

                await Xamarin.Essentials.Permissions.RequestAsync<Permissions.Camera>();
            }
        }

        /// <summary>
        /// Clears IsBusy and pushes the barcode scanner popup. Its result comes back through the
        /// "ScanResultText" message handled in the constructor.
        /// </summary>
        private async Task OpenScanner()
        {
            if (IsBusy)
            {
                IsBusy = false;
            }

            //QR - QRCodeScanner
            try
            {
                ScannerPopup_BarCode popup = new ScannerPopup_BarCode();
                await PopupNavigation.Instance.PushAsync(popup, true);

                //Hide Loading
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
            }
        }

        /// <summary>
        /// A non-leaf tap flips IsExpanded and swaps the arrow within its colour family. For
        /// example, expanding turns ic_notExpand_blue into ic_expand_blue and any other arrow into
        /// ic_expand_secundaryBlue; collapsing does the reverse. A leaf tap runs a category search,
        /// clearing the reference and the list first.
        /// </summary>
        private async void PerformCategoryClicked(CategorySales category)
        {
            if (category.IsEndPoint == false) //Abre o dropdown da categoria para ver as subcategorias
            {
                //Show Loading
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(50);

                if (category.IsExpanded)
                {
                    if (category.ArrowSource.Equals("ic_expand_blue.png"))
                        category.ArrowSource = "ic_notExpand_blue.png";
                    else
                        category.ArrowSource = "ic_notExpand_secundaryBlue.png";

                    category.IsExpanded = false;
                }
                else
                {
                    if (category.ArrowSource.Equals("ic_notExpand_blue.png"))
                        category.ArrowSource = "ic_expand_blue.png";
                    else
                        category.ArrowSource = "ic_expand_secundaryBlue.png";

                    category.IsExpanded = true;
                }

                //Delay to not blocked de UI
                await Task.Delay(50);

                //Hide Loading
                UserDialogs.Instance.HideLoading();
            }
            else //Seleciona a categoria final
            {
                //Verify Have category Selected
                if (!HaveCategorySelected || SelectedCategory.Id != category.Id)
                {
                    if (ArticlesVisible)
                    {
                        ArticlesVisible = false;
                    }
                    if (Error_reference)
                    {
                        Error_reference = false;
                    }
                    //Clear Entry
                    if (!String.IsNullOrEmpty(Reference))
                    {
                        // Clearing Reference through its setter also hides the list and resets the
                        // error flag.
                        Reference = String.Empty;
                    }

                    //Populate Category Selected
                    SelectedCategory = new FilterBallon
                    {
                        Id = category.Id,
                        ValueToDisplay = category.NameToDisplay
                    };

                    // Asks the page to close its drawer, with this view model as the message
                    // sender.
                    MessagingCenter.Send(this, "WMS_CloseDrawer_ArticlesCatalogue");

                    //Show Loading
                    UserDialogs.Instance.ShowLoading(AppResources.Loading);

                    //Delay to not blocked de UI
                    await Task.Delay(100);

                    try
                    {
                        //Clear Lists
                        if (ArticlesToDisplay != null)
                            ArticlesToDisplay.Clear();

                        WMS_ArticlesResponse = null;
                        // The response was cleared just above, so a request that throws leaves
                        // null, and MountArticlesList then removes the filter chip.
                        WMS_ArticlesResponse = await api.Get_WMSArticlesByCategory((category.Id));
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex, await SendDataToAppCenter());
                        PopUpNoConnection popup = new PopUpNoConnection(null, null, ex);
                        await PopupNavigation.Instance.PushAsync(popup, true);
                    }
                    finally
                    {
                        await MountArticlesList();

                        await Task.Delay(150);

                        //Hide Loading
                        UserDialogs.Instance.HideLoading();
                    }
                }
            }
        }

        /// <summary>
        /// Only lowers HaveCategorySelected and hides the results. SelectedCategory keeps its
        /// object and ArticlesToDisplay keeps its items.
        /// </summary>
        private void PerformRemoveCategoryFilter()
        {
            //Remove Category Filter
            HaveCategorySelected = false;
            if (ArticlesVisible)
            {
                ArticlesVisible = false;
            }
        }

        /// <summary>
        /// Takes the language code of the app's current UI culture. It falls back to "en" when the
        /// first top-level category has no name under that code, which requires at least one
        /// category in the response.
        /// </summary>
        private void GetTwoLetterISO()
        {
            //Get Current Culture
            TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;
            //If i18nName not exists in Category, put return "EN"
            if (!CategoriesResponse.Categories[0].NameI18N.ContainsKey(TwoLetterISO))
            {
                TwoLetterISO = "en";
            }
        }
        #endregion

        #region Getters and Setters
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                SetProperty(ref _isVisible, value);
            }
        }
        /// <summary>
        /// The setter always hides results and clears Error_reference, whoever sets the value:
        /// typing, the scan handler or a category tap clearing it.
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


        public bool Error_reference
        {
            get => _error_reference;
            set
            {
                SetProperty(ref _error_reference, value);
            }
        }

        public string BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                SetProperty(ref _backgroundColor, value);
            }
        }

        /// <summary>
        /// Also sets BackgroundColor: one value while results are visible, another while they are
        /// hidden.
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

        public string CountArticles
        {
            get => _countArticles;
            set
            {
                SetProperty(ref _countArticles, value);
            }
        }

        public ObservableCollection<WMS_Article> ArticlesToDisplay
        {
            get => _articlesToDisplay;
            set
            {
                SetProperty(ref _articlesToDisplay, value);
            }
        }

        /// <summary>
        /// Like the other command properties, it creates its command on first access and returns
        /// the same instance afterwards.
        /// </summary>
        public ICommand SearchButton
        {
            get
            {
                if (searchButton == null)
                    searchButton = new Command(PerformSearchButton);
                return searchButton;
            }
        }

        public ICommand ArticleClicked
        {
            get
            {
                if (articleClicked == null)
                    articleClicked = new Command<WMS_Article>(PerformArticleClicked);
                return articleClicked;
            }
        }



        public ObservableCollection<CategorySales> CategoriesToDisplay
        {
            get => _categoriesToDisplay;
            set
            {
                SetProperty(ref _categoriesToDisplay, value);
            }
        }

        public ICommand CategoryClicked
        {
            get
            {
                if (categoryClicked == null)
                    categoryClicked = new Command<CategorySales>(PerformCategoryClicked);
                return categoryClicked;
            }
        }

        /// <summary>
        /// HaveCategorySelected becomes true for any non-null chip and false for null.
        /// </summary>
        public FilterBallon SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                SetProperty(ref _selectedCategory, value);
                if (value == null || value == null)
                {
                    HaveCategorySelected = false;
                }
                else
                {
                    HaveCategorySelected = true;
                }
            }
        }

        public bool HaveCategorySelected
        {
            get => _haveCategorySelected;
            set
            {
                SetProperty(ref _haveCategorySelected, value);
            }
        }

        public ICommand RemoveCategoryFilter
        {
            get
            {
                if (removeCategoryFilter == null)
                    removeCategoryFilter = new Command(PerformRemoveCategoryFilter);
                return removeCategoryFilter;
            }
        }

        public ICommand ScannerButtonClick
        {
            get
            {
                if (scannerButtonClick == null)
                    scannerButtonClick = new Command(PerformScannerButtonClick);
                return scannerButtonClick;
            }
        }
        #endregion
    }
}
