/*
 * Lets the user look up articles by a reference, typed or scanned, pick some with quantities, and
 * post each one as a spare part for the service named by the PartNumber and Plant query values. A
 * search fills PartsToDisplays from the API's ArticlesResponse through LoadArticlesList. The
 * scanner path opens a barcode popup, and a string that arrives as a "ScanResultText" message runs
 * the same search. Saving posts the selected lines one request at a time, then sends the list
 * under "AddParts_Services" and navigates back. Search, scan and save each return at once while
 * GetBusyStatus reports Busy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GEOS.Models.PCM;
using GEOS.Models.TSM.Orders;
using GEOS.Services;
using GEOS.Resources;
using GEOS.ViewModels.Common;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using GEOS.Views;
using GEOS.Views.WMS.Articles;
using System.Net.Sockets;
using Rg.Plugins.Popup.Services;
using Microsoft.AppCenter.Crashes;

namespace GEOS.ViewModels.TSM.Services
{
    /// <summary>
    /// Shell navigation fills Plant and PartNumber from the query values of the same names, and
    /// both go into every save request.
    /// </summary>
    [QueryProperty(nameof(Plant), nameof(Plant))]
    [QueryProperty(nameof(PartNumber), nameof(PartNumber))]
    public class AddSparePartViewModel : BaseViewModel
    {
        private string _plant;
        public string Plant
        {
            get => _plant;
            set
            {
                SetProperty(ref _plant, value);
            }
        }

        private string _partNumber;
        public string PartNumber
        {
            get => _partNumber;
            set
            {
                SetProperty(ref _partNumber, value);
            }
        }

        APIServices api;

        /// <summary>
        /// Holds the last search result. It is set to null before each request, so a request that
        /// throws leaves nothing for the finally block to load.
        /// </summary>
        ArticlesResponse ArticlesResponse;

        public AddSparePartViewModel()
        {
            api = new APIServices();
            PartsToDisplays = new ObservableCollection<SparePartsToDisplay>();

            // Any non-empty string sent under "ScanResultText" becomes the search text and starts
            // a search on the main thread. Setting ReferenceToSearch first also hides old results
            // and clears the reference error.
            MessagingCenter.Subscribe<string>(this, "ScanResultText", (value) =>
            {
                if (!string.IsNullOrEmpty(value))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ReferenceToSearch = value;
                        PerformSearchButton();
                    });
                }
            });
        }


        /// <summary>
        /// Reads the impersonation preferences for the banner text and keeps the result list hidden
        /// while it is empty. It then awaits GetUserID.
        /// </summary>
        public async void OnAppearing()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }
            if (PartsToDisplays.Count == 0)
            {
                ArticlesVisible = false;
            }
            await GetUserID();
        }

        private async void PerformSaveButton()
        {
            // Returns at once while busy, or when no rows are listed to save.
            if (GetBusyStatus() == BusyStatus.Busy) return;
            if (PartsToDisplays.Count == 0) return;

            // Saves when at least one selected line has a positive quantity. Selected lines with
            // quantity 0 are then left out without any warning: three selected lines with
            // quantities 2, 0 and 1 send two requests.
            if (PartsToDisplays.Any(x => x.IsSelected == true && x.Quantity > 0))
            {
                UserDialogs.Instance.ShowLoading(AppResources.Sending);
                await Task.Delay(100);

                bool error = false;

                List<SparePartsToDisplay> partsToSend = PartsToDisplays.Where(x => x.IsSelected == true && x.Quantity > 0).ToList();

                // Posts one request per part, in list order. The first failure reports the error,
                // shows the connection popup and stops the loop, and parts posted before it stay
                // posted.
                foreach (SparePartsToDisplay part in partsToSend)
                {
                    try
                    {
                        SparePartBodyToPost body = new SparePartBodyToPost();
                        body.article_id = part.ID;
                        body.quantity = part.Quantity;

                        await api.PostNewSparePartService_TSM(PartNumber, Plant, body);
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex, await SendDataToAppCenter());

                        var pop = new PopUpNoConnection(null, null, ex);
                        await PopupNavigation.Instance.PushAsync(pop);

                        error = true;
                        break;
                    }
                }

                UserDialogs.Instance.HideLoading();

                // On success the sent parts go out under "AddParts_Services", then Shell navigates
                // back one level.
                if (!error)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.SparePartsAddedSuccess, AppResources.Ok);

                    UserDialogs.Instance.ShowLoading(AppResources.Loading);
                    await Task.Delay(100);

                    MessagingCenter.Send(partsToSend, "AddParts_Services");
                    await Shell.Current.GoToAsync("..");
                }
                else
                {
                    // After a failure the string "reload" is sent under "UpdateJobInfo" instead,
                    // and the page still navigates back.
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);

                    UserDialogs.Instance.ShowLoading(AppResources.Loading);
                    await Task.Delay(100);

                    MessagingCenter.Send("reload", "UpdateJobInfo");
                    await Shell.Current.GoToAsync("..");
                }

            }
            else if (!PartsToDisplays.Any(x => x.IsSelected == true))
            {
                // Reached when nothing is selected at all.
                await Application.Current.MainPage.DisplayAlert("", AppResources.SelectSparePart_Qty, AppResources.Ok);
            }
            else
            {
                // Some lines are selected but none has a quantity above 0. Each selected line with
                // a quantity below 1 gets ErrorQuantity set, and nothing is sent.
                foreach (var item in PartsToDisplays)
                {
                    if (item.IsSelected == true && item.Quantity < 1)
                    {
                        item.ErrorQuantity = true;
                    }
                }
            }
            return;
        }

        private string _referenceToSearch;
        public string ReferenceToSearch
        {
            get => _referenceToSearch;
            set
            {
                SetProperty(ref _referenceToSearch, value);
                // Any new non-null text hides the previous results and clears the empty-reference
                // error. Setting null leaves both as they are.
                if (value != null)
                {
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
        }

        private ICommand scannerButtonClick;
        /// <summary>
        /// Each command is created on first read and reused after that.
        /// </summary>
        public ICommand ScannerButtonClick => scannerButtonClick ??
            (scannerButtonClick = new Command(PerformScannerButtonClick));

        private bool _error_reference = false;
        public bool Error_reference
        {
            get => _error_reference;
            set
            {
                SetProperty(ref _error_reference, value);
            }
        }

        private ICommand searchButton;
        public ICommand SearchButton => searchButton ??
            (searchButton = new Command(PerformSearchButton));

        private ObservableCollection<SparePartsToDisplay> _sparePartsToDisplay;
        public ObservableCollection<SparePartsToDisplay> PartsToDisplays
        {
            get => _sparePartsToDisplay;
            set
            {
                SetProperty(ref _sparePartsToDisplay, value);
            }
        }

        private ICommand saveButton;
        public ICommand SaveButton => saveButton ??
            (saveButton = new Command(PerformSaveButton));

        private bool _articlesVisible;
        public bool ArticlesVisible
        {
            get => _articlesVisible;
            set
            {
                SetProperty(ref _articlesVisible, value);
            }
        }

        private async void PerformSearchButton()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;

            // An empty or null reference only sets Error_reference, and no request is made.
            if (String.IsNullOrEmpty(ReferenceToSearch))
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

                    // Old results are cleared before the request, so a failed or empty search
                    // leaves the list empty.
                    if (PartsToDisplays != null)
                    {
                        PartsToDisplays.Clear();
                    }

                    ArticlesResponse = null;
                    ArticlesResponse = await api.GetArticlesByReference(ReferenceToSearch);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex, await SendDataToAppCenter());

                    var pop = new PopUpNoConnection(null, null, ex);
                    await PopupNavigation.Instance.PushAsync(pop);
                }
                finally
                {
                    // Runs after both success and failure. When the request threw,
                    // ArticlesResponse is still null, so only the loading dialog is closed. The
                    // list is shown only if loading added at least one row.
                    if (ArticlesResponse != null)
                    {
                        await LoadArticlesList();

                        if (PartsToDisplays.Count > 0)
                        {
                            ArticlesVisible = true;
                        }
                    }

                    await Task.Delay(150);
                    UserDialogs.Instance.HideLoading();
                }
            }
        }
        /// <summary>
        /// Turns ArticlesResponse.Articles into unselected SparePartsToDisplay rows, each with a
        /// description from NameInLanguage and an image from LoadMainImage. A null or empty article
        /// list shows the NoArticlesToShow alert. Any exception while building rows is reported and
        /// shown as a generic error, and the rows added before it stay in the list.
        /// </summary>
        async Task LoadArticlesList()
        {
            try
            {
                if (ArticlesResponse.Articles != null && ArticlesResponse.Articles.Count > 0)
                {
                    // The language is chosen once, from the current UI culture. It falls back to
                    // "en" when the first article has no name in that language; a later article
                    // without a name in it shows another of its names.
                    if (string.IsNullOrEmpty(TwoLetterISO))
                    {
                        TwoLetterISO = Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;
                        if (!ArticlesResponse.Articles[0].NameI18N.ContainsKey(TwoLetterISO))
                        {
                            TwoLetterISO = "en";
                        }
                    }

                    foreach (Article article in ArticlesResponse.Articles)
                    {

                        PartsToDisplays.Add(new SparePartsToDisplay
                        {
                            ID = article.Id,
                            Reference = article.Reference,
                            Description = NameInLanguage(article.NameI18N),
                            ImageSource = LoadMainImage(article.Images, article.Reference),
                            IsSelected = false
                        });
                    }
                }
                else
                {
                    await App.Current.MainPage.DisplayAlert("", AppResources.NoArticlesToShow, AppResources.Ok);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, await SendDataToAppCenter());

                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
            }
        }


        /// <summary>
        /// Checks the camera permission before opening the scanner. When permission is not granted,
        /// the user sees an alert and the permission is requested, but the scanner is not opened in
        /// that run, so another tap is needed.
        /// </summary>
        private async void PerformScannerButtonClick()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;

            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(100);

            var statusPermission = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (statusPermission == PermissionStatus.Granted)
            {
                await OpenScanner();
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.CameraPermissionRequired, AppResources.Ok);
                UserDialogs.Instance.HideLoading();
                await Permissions.RequestAsync<Permissions.Camera>();
            }
        }
        /// <summary>
        /// Returns once the popup is pushed and receives no scan result itself. The finally block
        /// closes the loading dialog that PerformScannerButtonClick opened.
        /// </summary>
        private async Task OpenScanner()
        {
            try
            {
                var page = new ScannerPopup_BarCode();
                await PopupNavigation.Instance.PushAsync(page);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, await SendDataToAppCenter());

                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
            }
            finally
            {
                await Task.Delay(50);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Builds the source for an article's main image, which is the first image with Position 1.
        /// Returns null when the list is null or has no such image.
        /// </summary>
        private UriImageSource LoadMainImage(List<ImageArticle> ImagesList, string articleReference)
        {
            if (ImagesList != null)
            {
                var MainImage = ImagesList.FirstOrDefault(img => img.Position == 1);

                if (MainImage != null)
                {
                    // An Id of 0 selects the path built from the reference and the image name;
                    // otherwise the file name is prefixed with the Id. The joined path is
                    // URL-encoded as one string, so its slash is encoded too: reference AB1, Id 7
                    // and name x.jpg give AB1%2f7_x.jpg.
                    if (MainImage.Id == 0)
                    {
                        // GET IMAGE BY FILE PATH
                        return new UriImageSource
                        {
                            Uri = new Uri("https://images.example/GEOS/Images.aspx?filepath=/Article%20Visual%20Aids/" + System.Web.HttpUtility.UrlEncode(articleReference + "/" + MainImage.Name)),
                            CacheValidity = new TimeSpan(1, 0, 0) // 1h cache
                        };
                    }
                    else
                    {
                        // GET IMAGE BY ID
                        return new UriImageSource
                        {
                            Uri = new Uri("https://images.example/GEOS/Images.aspx?filepath=/Images/Articles/" + System.Web.HttpUtility.UrlEncode($"{articleReference}/{MainImage.Id}_{MainImage.Name}")),
                            CacheValidity = new TimeSpan(1, 0, 0) // 1h cache
                        };
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
    }
}
