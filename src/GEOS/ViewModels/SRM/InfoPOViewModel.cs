/*
 * Loads one purchase order, chosen by plant and code passed in as Shell query parameters, and
 * shows its lines, totals, supplier, status and comment count. It also lets the user run workflow
 * transitions on the order. OnAppearing loads only while InfoPOModel is null: LoadingInfoPO
 * fetches the order and workflow 1 and keeps the transitions that start at the order's current
 * status, then DisplayInfo builds the rows and totals. Actions chosen in the action sheet go
 * through PerformTransition, which exports the order, opens a signing popup, asks for remarks, or
 * calls ChangeStatus directly. After a successful change, the transition list is rebuilt from the
 * new status, and the change is written to Preferences for the order list pages to pick up.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using System.Collections.Generic;
using GEOS.Services;
using GEOS.Models;
using GEOS.ViewModels.Common;
using GEOS.Models.SRM;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Acr.UserDialogs;
using Newtonsoft.Json;
using System.Windows;
using GEOS.Views;
using GEOS.Views.SRM;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Microsoft.AppCenter.Crashes;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using System.Net.Http;
using System.IO;
using Xamarin.CommunityToolkit.Helpers;
using GEOS.Resources;

namespace GEOS.ViewModels.SRM
{
    /// <summary>
    /// Shell navigation assigns these five properties from query parameters of the same names.
    /// LoadingInfoPO relies on Plant, POCode and CurrencyCode being set, because it uses them for
    /// the request and for the currency comparison.
    /// </summary>
    [QueryProperty(nameof(POCode), nameof(POCode))]
    [QueryProperty(nameof(Plant), nameof(Plant))]
    [QueryProperty(nameof(SymbolCurrency), nameof(SymbolCurrency))]
    [QueryProperty(nameof(CurrencyCode), nameof(CurrencyCode))]
    [QueryProperty(nameof(ExchangeRate), nameof(ExchangeRate))]
    public class InfoPOViewModel : BaseViewModel
    {

        #region -- Private attributes --

        /// <summary>
        /// Multiplier that turns order amounts into the preferred currency. While it stays 0, every
        /// converted product is 0.
        /// </summary>
        private double _exchangeRate = 0;
        private string _pOCode;
        private string _plant;
        private string _symbolCurrency;
        private string _currencyCode;
        APIServices api;
        /// <summary>
        /// Null means the order is not loaded yet, so OnAppearing reloads only while it is null.
        /// Every reader uses only Orders[0].
        /// </summary>
        public InfoPOModel InfoPOModel;
        private PhotoResponse ProductPhoto;
        /// <summary>
        /// Holds the response for workflow 1. Its first workflow's transitions are filtered again
        /// whenever the status changes.
        /// </summary>
        public WorkflowsResponse WorkflowsResponse;
        /// <summary>
        /// Transitions whose start status equals the order's current status. Its first entry's
        /// StatusStart gives the status name and colour shown, and the id sent to the list pages.
        /// </summary>
        public List<Models.Transition> TransitionsFromStatus;
        /// <summary>
        /// Copied from Orders[0].Id after loading and 0 before that. Used by status change, export
        /// and the PDF download.
        /// </summary>
        public int IdPO = 0;
        private GenericResponse ResponseChangeStatus;
        private GenericResponse ResponseExportPO;
        private string _quantityPOsText;
        private Models.Transition _savedTransition;
        private bool _errorRemarksToDecline = false;
        private string _remarksDecline;
        private bool _popToDeclinePO = false;
        private string _popTitle;
        /// <summary>
        /// Preferred currency code, set only when it differs from CurrencyCode. It is appended to
        /// every converted amount.
        /// </summary>
        string CodeCurrencyConversion;
        private bool _conversionVisible = false;
        /// <summary>
        /// True when the order currency differs from the preferred one. It gates both computing and
        /// showing converted amounts.
        /// </summary>
        private bool _authorizeConversion = false;
        private CurrencyItem _currentCurrency;
        private string _totalPO;
        private string _totalPOConverted;
        private string _remarks;
        private string _statusName;
        private string _statusColor;
        private Supplier _supplierToDisplay;
        private ObservableCollection<ItemInfoToDisplay> _infoPOToDisplay;
        private bool _isVisible = false;
        private Command rowTapped;
        private Command closePopDecline;
        private string _showHideConversionText;
        private string _buttonGreenText;
        private string _buttonRedText;
        Command sendButtonFromRemarksPop;
        private string _totalComments;
        private bool _haveComments;
        private bool _dontHaveComments;
        private Command openCommentsSection;

        #endregion

        #region -- Public attributes --

        public double ExchangeRate
        {
            get { return _exchangeRate; }
            set { SetProperty(ref _exchangeRate, value); }
        }


        public string POCode
        {
            get => _pOCode;
            // Also sets the page Title, so the header shows the order code as soon as navigation
            // assigns it.
            set
            {
                Title = value;
                SetProperty(ref _pOCode, value);
            }
        }

        public string Plant
        {
            get => _plant;
            set => SetProperty(ref _plant, value);
        }

        public string SymbolCurrency
        {
            get => _symbolCurrency;
            set => SetProperty(ref _symbolCurrency, value);
        }

        public string CurrencyCode
        {
            get => _currencyCode;
            set => SetProperty(ref _currencyCode, value);
        }

        public Command ShowHideConversion { get; }
        public Command OpenPDF { get; }
        public Command PlusClick { get; }

        #endregion

        #region -- Constructors --

        /// <summary>
        /// Creates the API client and the empty row collection, wires the commands, and subscribes
        /// to the signing popup's success message.
        /// </summary>
        public InfoPOViewModel()
        {
            api = new APIServices();
            InfoPOToDisplay = new ObservableCollection<ItemInfoToDisplay>();
            ShowHideConversionText = Resources.AppResources.ShowConversion;
            ShowHideConversion = new Command(PerformShowHideConversion);
            OpenPDF = new Command(PerformOpenPDF);
            PlusClick = new Command(PerformPlusClick);

            // Runs after PopUpToSign reports success for transition 44. It keeps the transitions
            // whose start status id is 44, shows that status, and notifies the list pages. It uses
            // WorkflowsResponse, so it depends on LoadingInfoPO having run.
            MessagingCenter.Subscribe<PopUpToSign>(this, "SuccessSigned_InfoPOPage", s =>
           {
               TransitionsFromStatus.Clear();
               foreach (Models.Transition transitionItem in WorkflowsResponse.Workflows[0].Transitions)
               {

                   if (transitionItem.StatusStart.Id == 44)
                   {
                       TransitionsFromStatus.Add(transitionItem);
                   }
               }
               ChangeStatusNameAndColor(TransitionsFromStatus[0].StatusStart.NameI18N[TwoLetterISO], TransitionsFromStatus[0].StatusStart.HtmlColor);
               SendAlertToChangeStatusInPOsManager();
           });
        }

        /// <summary>
        /// Content and the conversion column stay hidden until DisplayInfo sets IsVisible.
        /// GetUserID runs after loading, and its UserID is later used by PerformPlusClick,
        /// ChangeStatus and the comments popup.
        /// </summary>
        public async Task OnAppearing()
        {
            if (InfoPOModel == null)
            {
                IsVisible = false;
                ConversionVisible = false;

                // The impersonation flag and user name come from Preferences. The label is built
                // only when impersonating.
                IsImpersonate = Preferences.Get("IsImpersonate", false);
                if (IsImpersonate)
                {
                    ImpersonateUser = Resources.AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
                }

                await LoadingInfoPO();
                await GetUserID();
            }
        }

        #endregion

        #region -- Async tasks --

        /// <summary>
        /// Any exception from either API call is reported to App Center and a no-connection popup
        /// is shown. The finally block then decides between displaying the order and navigating
        /// back.
        /// </summary>
        private async Task LoadingInfoPO()
        {
            try
            {
                //Load info PO
                InfoPOModel = await api.GetPOInfo(Plant, POCode);
                WorkflowsResponse = await api.GetWorkFlows(1);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                PopUpNoConnection popup = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popup, true);
            }
            finally
            {
                // Both responses are needed: the order for its status and lines, the workflow for
                // its transitions. If either is missing, the page goes back with "..".
                if (InfoPOModel != null && WorkflowsResponse != null)
                {
                    // Must run before DisplayInfo and before the filtering below is used, because
                    // every status and transition name is looked up by TwoLetterISO.
                    Get2LettersISO();

                    IdPO = InfoPOModel.Orders[0].Id;

                    TransitionsFromStatus = new List<Models.Transition> { };
                    // Example: if the order's status id is 10, only transitions whose
                    // StatusStart.Id is 10 are kept. The action sheet then offers only moves out
                    // of the current status.
                    foreach (Models.Transition transitionItem in WorkflowsResponse.Workflows[0].Transitions)
                    {
                        if (transitionItem.StatusStart.Id == InfoPOModel.Orders[0].Status.Id)
                        {
                            TransitionsFromStatus.Add(transitionItem);
                        }
                    }

                    // The preference "PrefCurrency" defaults to "EUR". Example: an order in USD
                    // with no preference set authorizes conversion, and CodeCurrencyConversion
                    // becomes "EUR".
                    if (CurrencyCode.Equals(Preferences.Get("PrefCurrency", "EUR")))
                    {
                        AuthotrizeConversion = false;
                    }
                    else
                    {
                        AuthotrizeConversion = true;
                        CodeCurrencyConversion = Preferences.Get("PrefCurrency", "EUR");
                    }

                    // Load Data to Display
                    await DisplayInfo();
                }
                else
                {
                    await Shell.Current.GoToAsync("..");
                }
                // Waits 100 ms and then hides the loading dialog, on the display path and on the
                // navigate-back path alike.
                await Task.Delay(100);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Builds all bound values from Orders[0]. Any exception is reported to App Center and an
        /// alert is shown, and IsVisible stays false in that case.
        /// </summary>
        private async Task DisplayInfo()
        {
            try
            {
                // The status label is set only when at least one transition starts at the current
                // status.
                if (TransitionsFromStatus.Count > 0)
                {
                    StatusName = TransitionsFromStatus[0].StatusStart.NameI18N[TwoLetterISO];
                    StatusColor = TransitionsFromStatus[0].StatusStart.HtmlColor;
                }

                // Flag image names are formed by prefixing "flag_" to the code, e.g. supplier
                // country "ES" gives "flag_ES" and currency "USD" gives "flag_USD".
                SupplierToDisplay = new Supplier()
                {
                    RegisteredName = InfoPOModel.Orders[0].Supplier.RegisteredName,
                    Country = new CountrySupplier { ISO2 = "flag_" + InfoPOModel.Orders[0].Supplier.Country.ISO2 }
                };

                CurrentCurrency = new CurrencyItem()
                {
                    Code = CurrencyCode,
                    Image = "flag_" + CurrencyCode,
                };

                // When the default text is not blank, it comes first, followed by a newline and
                // the order comments. Otherwise only the comments are shown.
                Remarks = !string.IsNullOrWhiteSpace(InfoPOModel.Orders[0].TextByDefault) ?
                                InfoPOModel.Orders[0].TextByDefault + " \n" + InfoPOModel.Orders[0].Comments :
                                InfoPOModel.Orders[0].Comments;

                // A null list counts as no comments. The HaveComments setter also updates
                // DontHaveComments.
                if (InfoPOModel.Orders[0].UserComments != null && InfoPOModel.Orders[0].UserComments.Count > 0)
                {
                    HaveComments = true;
                    TotalComments = InfoPOModel.Orders[0].UserComments.Count.ToString();
                }
                else
                {
                    HaveComments = false;
                    TotalComments = "0";
                }

                // suma adds every item's TotalPrice, comment rows included, while totalItems
                // counts only non-comment rows. Example: three items, one with article id 3252,
                // give totalItems 2, but all three prices are summed.
                double suma = 0;
                int totalItems = 0;
                foreach (Item i in InfoPOModel.Orders[0].Items)
                {
                    suma += i.TotalPrice;
                    bool haveDiscount = false;
                    bool IsComment = false;
                    string totalDiscount = "";
                    string discountText = "";
                    string totalPriceConverted = "";

                    if (AuthotrizeConversion)
                    {
                        // Per-line conversion is TotalPrice × ExchangeRate, e.g. 100 × 1.1 gives
                        // 110 followed by " EUR".
                        totalPriceConverted = ConvertIsDecimalOrNot(i.TotalPrice * ExchangeRate) + " " + CodeCurrencyConversion;
                    }

                    if (i.DiscountRate > 0)
                    {
                        haveDiscount = true;
                        // The discount is computed from Qty × UnitPrice, not from TotalPrice.
                        // Example: 4 × 25 at 10% gives 10, and discountText shows the rate itself.
                        double d = i.Qty * i.UnitPrice * (i.DiscountRate / 100.0);
                        totalDiscount = ConvertIsDecimalOrNot(d);
                        discountText = ConvertIsDecimalOrNot(Convert.ToDouble(i.DiscountRate));
                    }

                    if (i.Articles.Id == 3252)
                    {
                        IsComment = true;
                    }
                    else
                    {
                        totalItems++;
                    }

                    // The discount strings are built even when there is no discount, so
                    // HaveDiscount is what tells the two cases apart. Rows are appended to the
                    // existing collection rather than replacing it.
                    InfoPOToDisplay.Add(new ItemInfoToDisplay
                    {
                        ID = i.Articles.Id,
                        Articles = i.Articles,
                        TotalPrice = ConvertIsDecimalOrNot(i.TotalPrice) + SymbolCurrency,
                        Qty = i.Qty.ToString() + " " + Char.ConvertFromUtf32(215) + " ",
                        UnitPrice = ConvertIsDecimalOrNot(i.UnitPrice) + SymbolCurrency,
                        HaveDiscount = haveDiscount,
                        DiscountPercentage = discountText + "% " + Resources.AppResources.Discount,
                        TotalDiscount = "- " + totalDiscount + SymbolCurrency,
                        IsComment = IsComment,
                        IsNotComment = !IsComment,
                        TotalPriceConverted = totalPriceConverted,
                    });
                }
                // The count excludes comment rows, as totalItems above shows.
                QuantityPOsText = string.Format("{0}: {1}", Resources.AppResources.TotalItems, totalItems);


                // Unlike the row prices, the order total gets no currency symbol here. The
                // converted total uses the same ExchangeRate multiplication as the rows.
                TotalPO = ConvertIsDecimalOrNot(suma);
                if (AuthotrizeConversion)
                {
                    TotalPOConverted = ConvertIsDecimalOrNot(suma * ExchangeRate) + " " + CodeCurrencyConversion;
                }

                // The content becomes visible only after every row and total has been built
                // without an exception.
                IsVisible = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(Resources.AppResources.Error, "Application can´t display the information, please contact support! 'support@company.example'", Resources.AppResources.Ok);
            }
            finally
            {
                await Task.Delay(150);
            }
        }

        /// <summary>
        /// Ignored while busy. Hiding always works, while showing is allowed only when
        /// AuthotrizeConversion is true; otherwise an alert says no conversion is needed. The
        /// loading dialog is shown and hidden around the toggle.
        /// </summary>
        private async void PerformShowHideConversion()
        {
            if (GetBusyStatus() != BusyStatus.Busy)
            {
                UserDialogs.Instance.ShowLoading(Resources.AppResources.Loading);
                await Task.Delay(100);
                if (ConversionVisible)
                {
                    ConversionVisible = false;
                    ShowHideConversionText = Resources.AppResources.ShowConversion;
                }
                else
                {
                    if (AuthotrizeConversion)
                    {
                        ConversionVisible = true;
                        ShowHideConversionText = Resources.AppResources.HideConversion;
                    }
                    else {
                        await Application.Current.MainPage.DisplayAlert(Resources.AppResources.Alert, Resources.AppResources.ConversionNoNeed, Resources.AppResources.Ok);
                    }
                }
                await Task.Delay(150);

                UserDialogs.Instance.HideLoading();
            }
        }

        async void PerformOpenPDF()
        {
            if (GetBusyStatus() != BusyStatus.Busy)
            {
                await LoadAndOpenPDF();
            }
        }

        /// <summary>
        /// url is declared outside the try so the catch can pass the full download URL on. The body
        /// is read fully into memory and then saved and opened in the app as POCode.pdf.
        /// </summary>
        public async Task LoadAndOpenPDF()
        {
            string url = api.GetURLString();
            try
            {
                UserDialogs.Instance.ShowLoading(Resources.AppResources.Loading);

                HttpClient client = api.GetClient();
                // The download is addressed by IdPO and Plant, not by POCode.
                url = url + $"Purchasing/Orders/Download?IdPO={IdPO}&PlantOwner={Plant}";

                Stream stream = await client.GetStreamAsync(url);
                if (stream.CanRead)
                {
                    using (var memStream = new MemoryStream())
                    {
                        await stream.CopyToAsync(memStream);
                        await CrossXamarinFormsSaveOpenPDFPackage.Current.SaveAndView(POCode + ".pdf", "application/pdf", memStream, PDFOpenContext.InApp);
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(Resources.AppResources.Error, "Some error occurred while trying open pdf, please try again or contact support.", Resources.AppResources.Ok);
                }

            }
            catch (Exception ex)
            {
                // A 400 response is recognised by its exact exception message and handed to
                // CommonFunctions.CheckIfPDFNotExist. Any other error shows the no-connection
                // popup and is reported.
                if (ex.Message.Equals("Response status code does not indicate success: 400 (Bad Request)."))
                {
                    await CommonFunctions.CheckIfPDFNotExist(api, url);
                }
                else
                {
                    PopUpNoConnection popup = new PopUpNoConnection(null, null, ex);
                    await PopupNavigation.Instance.PushAsync(popup, true);
                    Crashes.TrackError(ex, await SendDataToAppCenter());
                }
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Builds one action-sheet entry per transition from the current status. For UserID 21 or
        /// 303, only transitions with id 3, 4 or 44 are listed. Each lambda captures its own loop
        /// variable, so each entry runs its own transition.
        /// </summary>
        private void PerformPlusClick()
        {
            if (GetBusyStatus() != BusyStatus.Busy)
            {
                ActionSheetConfig config = new ActionSheetConfig();
                config.SetTitle(Resources.AppResources.Action + ":");
                config.SetCancel(Resources.AppResources.Cancel);

                foreach (Models.Transition transitionItem in TransitionsFromStatus)
                {
                    if (UserID != 21 && UserID != 303)
                    {
                        config.Add(transitionItem.NameI18N[TwoLetterISO], async () => await PerformTransition(transitionItem));
                    }
                    else
                    {
                        if (transitionItem.Id == 3 || transitionItem.Id == 4 || transitionItem.Id == 44)
                        {
                            config.Add(transitionItem.NameI18N[TwoLetterISO], async () => await PerformTransition(transitionItem));
                        }
                    }
                }

                if (IsBusy)
                {
                    IsBusy = false;
                }

                UserDialogs.Instance.ActionSheet(config);
            }
        }

        /// <summary>
        /// Ignored while busy. Transition 3 exports and then changes status, and transition 44
        /// opens the signing popup, whose success message updates the status. Other transitions
        /// either open the remarks popup or change status directly.
        /// </summary>
        private async Task PerformTransition(Models.Transition transition)
        {
            if (GetBusyStatus() != BusyStatus.Busy)
            {
                UserDialogs.Instance.ShowLoading(Resources.AppResources.Loading);
                await Task.Delay(100);
                switch (transition.Id)
                {
                    case 3:
                        await ExportPO(transition);
                        break;
                    case 44:
                        PopUpToSign popUp = new PopUpToSign(null, InfoPOModel.Orders[0]);
                        await PopupNavigation.Instance.PushAsync(popUp, true);
                        break;
                    default:
                        // Transitions that need a comment are parked in SavedTransition with the
                        // popup title set, and the loading dialog is hidden so the user can type.
                        // PerformSendButtonFromRemarksPop later sends the change.
                        if (transition.IsCommentRequired)
                        {
                            PopTitle = transition.NameI18N[TwoLetterISO];
                            SavedTransition = transition;
                            UserDialogs.Instance.HideLoading();
                            PopToDeclinePO = true;
                        }
                        else
                        {
                            // Send HttpRequest
                            ChangeStatus(IdPO, transition, Plant, null);
                        }
                        break;
                }

            }
        }

        /// <summary>
        /// The response is reset to null before the call, so an earlier success cannot make the
        /// finally block act on a failed request.
        /// </summary>
        public async void ChangeStatus(int idPO, Models.Transition transition, string plant, string remarks)
        {
            try
            {
                ResponseChangeStatus = null;
                ResponseChangeStatus = await api.ChangeStatusPO(idPO, transition.Id, plant, remarks, UserID);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                PopUpNoConnection popup = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popup, true);
                UserDialogs.Instance.HideLoading();
            }
            finally
            {
                if (ResponseChangeStatus != null)
                {
                    TransitionsFromStatus.Clear();
                    // Example: a transition from status 10 to 20 leaves only transitions starting
                    // at 20, and the label then shows status 20's name and colour.
                    foreach (Models.Transition transitionItem in WorkflowsResponse.Workflows[0].Transitions)
                    {
                        if (transitionItem.StatusStart.Id == transition.StatusEnd.Id)
                        {
                            TransitionsFromStatus.Add(transitionItem);
                        }
                    }

                    ChangeStatusNameAndColor(TransitionsFromStatus[0].StatusStart.NameI18N[TwoLetterISO], TransitionsFromStatus[0].StatusStart.HtmlColor);
                    // Closes the remarks popup if the change came from it, which also clears the
                    // text and SavedTransition.
                    if (PopToDeclinePO)
                    {
                        PerformClosePopDecline();
                    }

                    SendAlertToChangeStatusInPOsManager();
                }
                // Hides the loading dialog whether the change succeeded or not.
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// The IdTransition field receives the start status id of the new first transition. The
        /// JSON and a flag are stored in Preferences for the order list pages to read.
        /// </summary>
        void SendAlertToChangeStatusInPOsManager()
        {
            // Send alert to AllPOsPage and MyPOsPage
            MessageToTransitionPO info = new MessageToTransitionPO
            {
                IdPO = IdPO,
                IdTransition = TransitionsFromStatus[0].StatusStart.Id,
            };
            string myJsonStr = JsonConvert.SerializeObject(info);

            Preferences.Set("jsonInfoToChangePOStatus", myJsonStr);
            Preferences.Set("ChangeStatusOfPOInLists", true);
        }

        public void ChangeStatusNameAndColor(string name, string color)
        {
            StatusName = name;
            StatusColor = color;
        }

        /// <summary>
        /// The response is reset first, so only a completed export leads to the status change in
        /// finally. The export language is "es" when the supplier country is "ES", and "en"
        /// otherwise.
        /// </summary>
        private async Task ExportPO(Models.Transition transition)
        {
            try
            {
                ResponseExportPO = null;
                if (InfoPOModel.Orders[0] == null)
                {
                    return;
                }

                ResponseExportPO = await api.ExportPO
                    (IdPO, Plant, InfoPOModel.Orders[0].Supplier.Country.ISO2.Equals("ES") ? "es" : "en");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                PopUpNoConnection popup = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popup, true);
                UserDialogs.Instance.HideLoading();
            }
            finally
            {
                // On success, the status change reuses the same transition, so export and status
                // update happen in sequence.
                if (ResponseExportPO != null)
                {
                    ChangeStatus(IdPO, transition, Plant, null);
                }
            }
        }

        /// <summary>
        /// Empty remarks only set the error flag and return before any loading dialog. Editing
        /// RemarksDecline clears that flag again.
        /// </summary>
        private async void PerformSendButtonFromRemarksPop()
        {
            if (GetBusyStatus() != BusyStatus.Busy)
            {
                if (String.IsNullOrEmpty(RemarksDecline))
                {
                    ErrorRemarksToDecline = true;
                    return;
                }

                UserDialogs.Instance.ShowLoading(Resources.AppResources.Loading);
                await Task.Delay(100);

                // Uses the transition saved by PerformTransition. ChangeStatus closes the popup
                // after a successful change.
                ChangeStatus(IdPO, SavedTransition, Plant, RemarksDecline);
            }
        }

        /// <summary>
        /// Fetches the photo for the tapped row's article id. The loading dialog is hidden here
        /// only when no photo is shown.
        /// </summary>
        private async void PerformRowTapped(ItemInfoToDisplay item)
        {
            if (GetBusyStatus() != BusyStatus.Busy)
            {
                UserDialogs.Instance.ShowLoading(Resources.AppResources.Loading);

                try
                {
                    ProductPhoto = await api.GetProductPhoto(item.ID);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex, await SendDataToAppCenter());
                    PopUpNoConnection popup = new PopUpNoConnection(null, null, ex);
                    await PopupNavigation.Instance.PushAsync(popup, true);
                }
                finally
                {
                    if (ProductPhoto != null)
                    {
                        if (ProductPhoto.success)
                        {
                            PopUpShowProduct popUp = new PopUpShowProduct(item.Articles, ProductPhoto.Photo.Contents);
                            await PopupNavigation.Instance.PushAsync(popUp, true);
                            // Clears the field, so a later request that throws cannot reach the
                            // finally block with this photo still set and show it again.
                            ProductPhoto = null;
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                    }
                }
            }
        }

        /// <summary>
        /// Passes the order's comments, warehouse, id and the current UserID to the comments popup.
        /// </summary>
        private async void PerformOpenCommentsSection()
        {
            OrderALLInfo o = InfoPOModel.Orders[0];
            PopUpCommentsSection popUp = new PopUpCommentsSection(o.UserComments, o.Warehouse, o.Id, UserID);
            await PopupNavigation.Instance.PushAsync(popUp, true);
        }

        /// <summary>
        /// Takes the UI culture's two-letter language code. It falls back to "en" when the first
        /// transition's start status has no name in that language, and only that one status is
        /// checked.
        /// </summary>
        private void Get2LettersISO()
        {
            // Obtener dos letras del lenguaje
            TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;

            // Check if exist sentence with current language else set EN
            if (!WorkflowsResponse.Workflows[0].Transitions[0].StatusStart.NameI18N.ContainsKey(TwoLetterISO))
            {
                TwoLetterISO = "en";
            }
        }

        #endregion

        #region -- Public helpers --

        public string QuantityPOsText
        {
            get => _quantityPOsText;
            set => SetProperty(ref _quantityPOsText, value);
        }

        public Models.Transition SavedTransition
        {
            get => _savedTransition;
            set => SetProperty(ref _savedTransition, value);
        }

        public bool ErrorRemarksToDecline
        {
            get { return _errorRemarksToDecline; }
            set { SetProperty(ref _errorRemarksToDecline, value); }
        }

        public string RemarksDecline
        {
            get => _remarksDecline;
            // Any new text clears the error flag set by an empty submission.
            set
            {
                SetProperty(ref _remarksDecline, value);

                if (ErrorRemarksToDecline)
                {
                    ErrorRemarksToDecline = false;
                }
            }
        }

        public bool PopToDeclinePO
        {
            get { return _popToDeclinePO; }
            set { SetProperty(ref _popToDeclinePO, value); }
        }

        public string PopTitle
        {
            get => _popTitle;
            set => SetProperty(ref _popTitle, value);
        }

        /// <summary>
        /// Hides the remarks popup and resets its text and saved transition. Setting RemarksDecline
        /// to empty also clears the error flag through its setter.
        /// </summary>
        public void PerformClosePopDecline()
        {
            PopToDeclinePO = false;
            RemarksDecline = "";
            SavedTransition = null;
        }

        public bool ConversionVisible
        {
            get { return _conversionVisible; }
            set { SetProperty(ref _conversionVisible, value); }
        }

        public bool AuthotrizeConversion
        {
            get { return _authorizeConversion; }
            set { SetProperty(ref _authorizeConversion, value); }
        }

        public CurrencyItem CurrentCurrency
        {
            get { return _currentCurrency; }
            set { SetProperty(ref _currentCurrency, value); }
        }

        public string TotalPO
        {
            get => _totalPO;
            set => SetProperty(ref _totalPO, value);
        }

        public string TotalPOConverted
        {
            get => _totalPOConverted;
            set => SetProperty(ref _totalPOConverted, value);
        }

        public string Remarks
        {
            get => _remarks;
            set => SetProperty(ref _remarks, value);
        }

        public string StatusName
        {
            get => _statusName;
            set => SetProperty(ref _statusName, value);
        }

        public string StatusColor
        {
            get => _statusColor;
            set => SetProperty(ref _statusColor, value);
        }

        public Supplier SupplierToDisplay
        {
            get { return _supplierToDisplay; }
            set { SetProperty(ref _supplierToDisplay, value); }
        }

        public ObservableCollection<ItemInfoToDisplay> InfoPOToDisplay
        {
            get { return _infoPOToDisplay; }
            set { SetProperty(ref _infoPOToDisplay, value); }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }
        }

        /// <summary>
        /// Created lazily on first access. It receives the tapped row as its parameter.
        /// </summary>
        public ICommand RowTapped =>
         rowTapped ?? (rowTapped = new Command<ItemInfoToDisplay>(PerformRowTapped));

        public ICommand ClosePopDecline =>
            closePopDecline ?? (closePopDecline = new Command(PerformClosePopDecline));

        public string ShowHideConversionText
        {
            get => _showHideConversionText;
            set => SetProperty(ref _showHideConversionText, value);
        }

        public string ButtonGreenText
        {
            get => _buttonGreenText;
            set => SetProperty(ref _buttonGreenText, value);
        }

        public string ButtonRedText
        {
            get => _buttonRedText;
            set => SetProperty(ref _buttonRedText, value);
        }

         public ICommand SendButtonFromRemarksPop => sendButtonFromRemarksPop
           ?? (sendButtonFromRemarksPop = new Command(PerformSendButtonFromRemarksPop));

        public string TotalComments
        {
            get => _totalComments;
            set => SetProperty(ref _totalComments, value);
        }

        public bool HaveComments
        {
            get { return _haveComments; }
            // Keeps DontHaveComments as the inverse, so the view can bind each state to its own
            // visibility.
            set
            {
                SetProperty(ref _haveComments, value);
                DontHaveComments = !value;
            }
        }

        public bool DontHaveComments
        {
            get { return _dontHaveComments; }
            set { SetProperty(ref _dontHaveComments, value); }
        }

        public ICommand OpenCommentsSection =>
            openCommentsSection ?? (openCommentsSection = new Command(PerformOpenCommentsSection));

        #endregion
    }
}
