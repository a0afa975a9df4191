/*
 * Runs a form that creates an expense. It loads currencies, countries, payment methods and expense
 * types, holds the user's entries as bindable properties, checks them, and posts the expense and
 * then its attendees and attachments. OnAppearing drives loading through ExecuteLoadCommand and
 * LoadPickers, and can prefill the form from a stored duplicated expense. The location comes
 * either from GPS with reverse geocoding, or from a typed address that forward geocoding must
 * confirm before sending. Attendees are chosen in popups fed by cached or fetched employee,
 * customer and supplier lists, and attachments reach AttachmentsList through a MessagingCenter
 * message that this class both sends and subscribes to.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Controls.ImageCropper;
using GEOS.Models;
using GEOS.Models.HRM;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using GEOS.Views.HRM.Expenses;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.HRM.Expenses
{
    /// <summary>
    /// Builds on BaseViewModel for SetProperty, GetBusyStatus, IDEmployee, UserID and the AppCenter
    /// data helper. Nearly every user command returns at once while GetBusyStatus reports Busy, so
    /// taps are ignored during an operation. Properties raise change notifications through
    /// SetProperty, and many setters have side effects: they clear error flags, recompute the tip
    /// or reset location confirmation. The order in which properties are assigned therefore
    /// matters.
    /// </summary>
    public class AddExpenseViewModel:BaseViewModel
    {
        /// <summary>
        /// Raw lookup responses filled by ExecuteLoadCommand. LoadPickers turns them into picker
        /// lists, and all four must be non-null before the form becomes Ready.
        /// </summary>
        CurrencysResponse Currencys;
        
        CountriesResponse Countries;
        EnumeratedResponse PaymentWays;
        EnumeratedResponse ExpenseTypes;

        
        /// <summary>
        /// Single API client used for every lookup, the post of the expense, the attendee and
        /// attachment uploads, and OCR.
        /// </summary>
        private APIServices api;
        /// <summary>
        /// Rebuilt at the start of each validated send before its fields are filled, so values from
        /// an earlier attempt do not carry over.
        /// </summary>
        private AddExpenseModel newExpense;
        public Xamarin.Forms.Command SendButton { get; }
        public Command RemoveAttendee { get; }
        public Command RemoveAttachment { get; }
        public Command<AttachmentITEM> OpenPDF { get; }
        /// <summary>
        /// Location shared between GetLocation, LoadLocationWithAdress and LoadDuplicatedExpense,
        /// which fill its coordinates and city. PerformSendButton fills in address and country and
        /// attaches it to the expense. It is created once in the constructor and reused across
        /// sends.
        /// </summary>
        private Locationii Location;
        public string FormatDate{get;set;}

        /// <summary>
        /// Employee IDs for which OnAppearing shows the OCR header icon and PerformOCR_Clicked
        /// opens the OCR choices; for any other IDEmployee the OCR command does nothing.
        /// </summary>
        static readonly List<int> PermissionHideContent = new List<int>()
            { 2549, 1252, 2195, 1253 };
        /// <summary>
        /// Server reply to the expense post. Its Expense.id is the key that every attendee and
        /// attachment upload refers to.
        /// </summary>
        private ExpenseResponse PostResponse;
        /// <summary>
        /// Last OCR result, kept so the extracted-text command can show its ParsedText after the
        /// fields have been filled.
        /// </summary>
        private GEOS.Models.HRM.OCRResponse OCRResponse;
        /// <summary>
        /// Token source created for each geolocation request in GetLocation.
        /// </summary>
        private CancellationTokenSource cts;
        
        /// <summary>
        /// Recently used attendees. They are read from preferences the first time a picker opens
        /// and written back by SaveToFavoritesList after a send; null means nothing is stored yet.
        /// </summary>
        List<EmployeeITEM> Employees_RecentList;
        List<CostumerITEM> Customers_RecentList;

        /// <summary>
        /// State of the attachment popup: the chosen type, file path and name, PDF bytes, preview
        /// image and edit flag. PerformGetAttach reads it when the user confirms the attachment.
        /// </summary>
        int _typeAttach;
        bool _editIsVisible;
        string _stringOfPathFile;
        byte[] _PDFBytes;
        string _stringOfPathName;
        /// <summary>
        /// Placeholder preview. PerformAddAttachments restores it each time the popup opens, and
        /// PerformPickFile or the photo paths replace it.
        /// </summary>
        public Xamarin.Forms.ImageSource _sourceimage = "empty.jpg";
        ICommand _pickImage;
        ICommand _takepicture;
        ICommand _addAttachments;
        ICommand _addAttendee;
        ICommand _getAttach;

        /// <summary>
        /// Picker sources and their selections. LoadPickers fills the lists, and each selection
        /// setter clears its matching error flag.
        /// </summary>
        private ObservableCollection<CurrencyItem> _currencyList;
        private CurrencyItem _currSelected;
        private ObservableCollection<Countri> _countriesList;
        private Countri _countrySelected;
        private ObservableCollection<EnumeratedItem> _paymentsList;
        private EnumeratedItem _paymentSelected;
        private ObservableCollection<EnumeratedItem> _expensetypesList;
        private EnumeratedItem _expensetypeSelected;
        private ObservableCollection<AttendeePersonInfo> _attendeesList;
        private ObservableCollection<AttachmentITEM> _attachmentsList;
        
        private string _summary;
        private string _TipYesNo;
        private string _adress;
        /// <summary>
        /// Starts as an empty string and is handed to the supplier popup as it stands.
        /// </summary>
        private string UserPlantLocation=string.Empty;
        private string _remarks = string.Empty;

        /// <summary>
        /// Kept rounded to two decimals by the Amount and Tip setters.
        /// </summary>
        private double _amount;
        private double _tip;

        private bool _switchTip;
        private bool _switchLocation;
        private bool _tipIsVisible;
        private bool _tipEnable;
        private bool _hideWhenLocationIsTrue; 
        private bool _popTip;
        
        private bool _receiptSelected = true;
        TipModel _tipSelected;
        DateTime _dateSelected;
        /// <summary>
        /// Tip choices for the tip popup. The entry with value 0 stands for a custom tip that the
        /// user types in.
        /// </summary>
        public List<TipModel> TipValues { get; set; }
        /// <summary>
        /// Raw attendee responses, each fetched at most once while its built list is still null;
        /// later popups reuse the built lists without a new request.
        /// </summary>
        CostumersResponse AllCostumers;
        private List<CostumerITEM> _costumersList;

        EmployeesResponse AllEmployees;
        private List<EmployeeITEM> _employeesList;
        
        SuppliersResponse AllSuppliers;
        SuppliersResponse SuppliersFirstList;
        private List<CostumerITEM> _suppliersList;


        /// <summary>
        /// Command backing fields, created lazily by their ICommand properties on first access.
        /// </summary>
        Xamarin.Forms.Command chosenTip;
        /// <summary>
        /// Becomes true only when ExecuteLoadCommand has loaded all four lookups. OnAppearing skips
        /// loading once it is set.
        /// </summary>
        private bool _ready;
        DateTime _hourSelected;
        /// <summary>
        /// Validation flags bound to the view. CheckRequirements and the send path set them, and
        /// the setter of the matching input clears each one.
        /// </summary>
        private bool _error_NoSummary;
        private bool _error_NoType;
        private bool _error_NoCurrency;
        private bool _error_NoAmmount;
        private bool _error_NoTypePayment;
        private bool _error_NoCountry;
        private bool _isDuplicated;
        
        /// <summary>
        /// When true, turning the location switch on shows the fields directly instead of asking
        /// about automatic location. LoadDuplicatedExpense sets it, and turning the switch off
        /// clears it.
        /// </summary>
        private bool _locationFirstTime;
        Xamarin.Forms.Command openMap;
        Xamarin.Forms.Command closePopTip;
        Xamarin.Forms.Command editImage;
        Xamarin.Forms.Command closePop;
        bool _locationVisible;
        /// <summary>
        /// Location workflow flags. ManualLocation marks a typed address, and ConfirmedLocation
        /// records that the typed address has been geocoded; both decide whether a send may go
        /// ahead.
        /// </summary>
        private bool _isGpsEnable;
        private bool _confirmedLocation;
        private bool _manualLocation;
        private bool _error_NoAdress;
        Xamarin.Forms.Command pickFile;
        /// <summary>
        /// Past summaries with their last-use date, loaded from SecureStorage and updated after
        /// each fully successful send.
        /// </summary>
        List<SuggestionVendor> _suggestionVendorsList;
        Xamarin.Forms.Command backButtonPressed;
        Xamarin.Forms.Command oCR_Clicked;
        private string _headBarIcon;
        Xamarin.Forms.Command openExtractedTextFromOCR;
        private bool _extractedTextIsVisible;

        /// <summary>
        /// Sets the initial form state, the tip choices, the attendee and attachment commands, and
        /// the MessagingCenter subscriptions that popups use to hand lists and attachments back.
        /// </summary>
        public AddExpenseViewModel()
        {
            // Date pattern of the current culture, exposed for the date picker's format.
            FormatDate = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            // Date and time live in separate DateTime properties. The send path uses only the date
            // part of one and the time part of the other.
            HourSelected = DateSelected = DateTime.Now;
            api = new APIServices();
            ExtractedTextIsVisible = false;

            // These assignments run through the setters. SwitchTip false sets LabelTipYesNo to No
            // and zeroes the tip, and SwitchLocation false clears the address and country and
            // hides the location fields.
            Ready = false;
            LocationVisible = false;
            LocationFirstTime = false;
            SwitchTip = false;
            SwitchLocation = false;
            newExpense = new AddExpenseModel();
            AttendeesList = new ObservableCollection<AttendeePersonInfo>();
            AttachmentsList = new ObservableCollection<AttachmentITEM>();
            // Commands with a parameter receive the tapped list item from the bound collection.
            RemoveAttendee = new Command<AttendeePersonInfo>(PerformRemoveAttendee);
            RemoveAttachment = new Command<AttachmentITEM>(PerformRemoveAttachment);
            OpenPDF = new Command<AttachmentITEM>(PerformOpenPDF);

            // Percentages are fractions, so 10% is stored as 0.10 and multiplied by Amount in
            // PerformChosenTip.
            TipValues = new List<TipModel>()
            {
                new TipModel("5%", 0.05), new TipModel("10%", 0.10), new TipModel("15%", 0.15),
                new TipModel(AppResources.Custom, 0)
            };

            // Each subscription is keyed by message name and payload type, and replaces the
            // matching list with a copy of the payload whenever that message arrives.
            MessagingCenter.Subscribe<List<EmployeeITEM>>(this, "ReadEmployeesList", (value) =>
            {
                EmployeesList = new List<EmployeeITEM>(value);
            });
            
            MessagingCenter.Subscribe<List<CostumerITEM>>(this, "ReadCustomersList", (value) =>
            {
               CostumersList = new List<CostumerITEM>(value);
            });

            MessagingCenter.Subscribe<List<CostumerITEM>>(this, "ReadSuppliersList", (value) =>
            {
                SuppliersList = new List<CostumerITEM>(value);
            });

            // Receives the attachment that PerformGetAttach sends and adds it to AttachmentsList.
            // An empty path or a path already in the list is ignored, so the same file is never
            // attached twice.
            MessagingCenter.Subscribe<AttachmentITEM>(this, "ReadAttachmentSelected", (att) =>
            {
                if(AttachmentsList.Any(a => a.FilePath == att.FilePath) || string.IsNullOrEmpty(att.FilePath))
                    return;

                // IsPDF and IsImage are exact opposites and rest on a case-sensitive .pdf suffix,
                // so a path ending in .PDF is treated as an image.
                AttachmentITEM AttachToAdd = new AttachmentITEM()
                {
                    TypeAttach = att.TypeAttach,
                    FilePath = att.FilePath,
                    TypeString = att.TypeString,
                    FileName = att.FileName,
                    IsPDF = att.FilePath.EndsWith(".pdf"),
                    IsImage = !att.FilePath.EndsWith(".pdf"),
                    FileBytes = att.FileBytes
                };

                AttachmentsList.Add(AttachToAdd);
            });

            // Location object reused for every send. Its coordinates persist until GetLocation,
            // LoadLocationWithAdress or the manual branch overwrite them.
            Location = new Locationii();
            SendButton = new Xamarin.Forms.Command(PerformSendButton);            
        } 

        /// <summary>
        /// Sends the expense. The order is: validate, check the location, post the expense, and
        /// then, only if a response came back, save recent attendees, post each attendee, post each
        /// attachment, and finally store the vendor suggestion and leave the page. Once the expense
        /// itself has been posted the page always closes, whether or not the extras succeed.
        /// </summary>
        async void PerformSendButton()
        {
            // Ignores the tap while another operation is running, so a double tap cannot post
            // twice.
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            // The loading dialog opens before validation. Every exit path below hides it before
            // showing any alert.
            UserDialogs.Instance.ShowLoading(AppResources.Sending);

            // CheckRequirements runs every check and sets the error flags, so all missing fields
            // are highlighted at once.
            if (await CheckRequirements())
            {
                // Stays true unless the location switch is on and the address, the country or the
                // confirmation of a manual address is missing.
                bool checkLocation = true;
                newExpense = new AddExpenseModel();

                if (SwitchLocation == true)
                {
                    if (!String.IsNullOrWhiteSpace(Adress))
                    {
                        if (CountrySelected != null)
                        {
                            Location.Address = Adress;
                            Location.CountryId = CountrySelected.Id;
                            // A typed address has to be confirmed first, through
                            // ConfirmedLocation, which geocodes it.
                            if (ManualLocation)
                            {
                                if (!ConfirmedLocation)
                                {
                                    checkLocation = false;
                                    UserDialogs.Instance.HideLoading();
                                    await Application.Current.MainPage.DisplayAlert(AppResources.Error,
                                        AppResources.ConfirmLocation, AppResources.Ok);
                                }

                                // Manual locations are sent with zero coordinates and the fixed
                                // city text, whatever geocoding produced.
                                Location.Longitude = 0;
                                Location.Latitude = 0;
                                Location.City = "no information about city";
                            }

                            // The location is attached only when the location switch is on.
                            // Otherwise newExpense, rebuilt for each send, carries no location.
                            newExpense.Location = Location;
                        }
                        else
                        {
                            // Location is on with an address but no country, so the send stops and
                            // the country field is flagged.
                            checkLocation = false;
                            Error_NoCountry = true;
                            UserDialogs.Instance.HideLoading();
                            await Application.Current.MainPage.DisplayAlert(AppResources.Error,
                                AppResources.SelectCountry, AppResources.Ok);
                        }
                    }
                    else
                    {
                        // Location is on but the address is blank, so the send stops and the
                        // address field is flagged.
                        checkLocation = false;
                        Error_NoAdress = true;
                        UserDialogs.Instance.HideLoading();
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error,
                            AppResources.FillLocation, AppResources.Ok);
                    }
                }
                
                if (checkLocation)
                {
                    // Date and time are sent as separate strings in yyyy-MM-dd and HH:mm:ss form.
                    newExpense.Date = DateSelected.ToString("yyyy-MM-dd");
                    newExpense.Time = HourSelected.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    // These lines dereference the type, currency and payment selections, which
                    // CheckRequirements has verified are non-null.
                    newExpense.TypeId = ExpenseTypeSelected.Id;
                    // The trimmed summary is sent, and the same trimmed text is later stored by
                    // SaveSuggestionVendor.
                    newExpense.Summary = SummaryTXT.Trim();
                    newExpense.Amount = Amount;
                    newExpense.Tip = Tip;
                    newExpense.CurrencyId = CurrSelected.Id;
                    newExpense.PaymentMethodId = PaymentSelected.Id;
                    newExpense.Remarks = Remarks;
                    newExpense.CreationDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                    // The creator is UserID while the post targets IDEmployee. OnAppearing loads
                    // both before the form can be used.
                    newExpense.CreatorId = UserID;
                    PostResponse = null;
                    try
                    {
                        // Posts the expense itself. A thrown exception leaves PostResponse null,
                        // so the finally block below skips all follow-up uploads.
                        PostResponse = await api.PostNewExpense(newExpense, IDEmployee);

                    }
                    catch (Exception ex)
                    {
                        UserDialogs.Instance.HideLoading();
                        // Connection failures show the no-connection popup and are reported to
                        // AppCenter with the base class's extra data.
                        var PopUpNoConnection = new PopUpNoConnection(null, null, ex);
                        await PopupNavigation.Instance.PushAsync(PopUpNoConnection, true);

                        Crashes.TrackError(ex, await SendDataToAppCenter());
                    }
                    finally
                    {
                        // PostResponse is cleared before each post, so only this send's response
                        // drives the attendee and attachment uploads.
                        if (PostResponse != null)
                        {
                            // Tracks whether every attendee and attachment upload succeeded. A
                            // null response or any exception makes it false.
                            bool success = true;
                            try
                            {
                                if (AttendeesList.Count > 0)
                                {
                                    UserDialogs.Instance.HideLoading();
                                    // The assignment inside the call also sets the view model's
                                    // Title to the message shown.
                                    UserDialogs.Instance.ShowLoading(Title = AppResources.AddAttendee);
                                    // Recent attendees are saved before the attendee uploads, so
                                    // they are saved even when those uploads later fail.
                                    SaveToFavoritesList();

                                    foreach (AttendeePersonInfo person in AttendeesList)
                                    {
                                        if (person.PersonId != null && person.PersonId == IDEmployee)
                                            continue; //don't insert because it is an webrequest without necessity (no need to notify employees, app notifies directly)
                                        // Each attendee is linked to the new expense by
                                        // PostResponse.Expense.id. Unknown attendees are posted
                                        // with a null PersonId.
                                        var responseAttendee = await api.PostAttendee(person.TypeId, person.PersonId, DateTime.Now.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture), PostResponse.Expense.id, UserID);

                                        if (responseAttendee == null) success = false;
                                    }
                                }

                                // Attachments are uploaded one after another. Each carries its
                                // path, and PDFs also carry their bytes.
                                if (AttachmentsList.Count > 0)
                                {
                                    UserDialogs.Instance.HideLoading();
                                    UserDialogs.Instance.ShowLoading(Title = AppResources.AddAttach);
                                    await Task.Delay(50);
                                    foreach (AttachmentITEM att in AttachmentsList)
                                    {
                                        var responseAttach = await api.PostAttachment(att.TypeAttach, att.FilePath,
                                            DateTime.Now.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture), PostResponse.Expense.id, att.FileName, UserID.ToString(), att.FileBytes);

                                        if (responseAttach == null)
                                            success = false;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception anywhere in the uploads, including in
                                // SaveToFavoritesList, skips the remaining items and counts as
                                // partial failure.
                                success = false;
                                var PopUpNoConnection = new PopUpNoConnection(null, null, ex);
                                await PopupNavigation.Instance.PushAsync(PopUpNoConnection, true);

                                Crashes.TrackError(ex, await SendDataToAppCenter());
                            }
                            finally
                            {
                                if (success)
                                {
                                    // Vendor suggestions are stored only when the expense and all
                                    // its extras went through.
                                    await SaveSuggestionVendor();

                                    UserDialogs.Instance.HideLoading();
                                    await Application.Current.MainPage.DisplayAlert(AppResources.Success,
                                        AppResources.SuccessExpense, AppResources.Ok);
                                    // Navigates one level back in the Shell stack, closing this
                                    // page.
                                    await Shell.Current.GoToAsync("..");
                                }
                                else
                                {
                                    // The expense itself already exists on the server here. Only
                                    // extras failed, so the page closes: a second send would post it again.
                                    UserDialogs.Instance.HideLoading();
                                    await Application.Current.MainPage.DisplayAlert(AppResources.Error,
                                        AppResources.PopConnection_ExpenseWasAdded, AppResources.Ok);
                                    await Shell.Current.GoToAsync("..");
                                }
                            }
                        }
                        else
                        {
                            // Only the post of the expense failed, so the form keeps its values
                            // and the user can send again.
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                }
               
            }
            else
            {
                // Validation failed. The highlighted fields stay flagged, and a general
                // empty-fields alert follows.
                UserDialogs.Instance.HideLoading();
                await Application.Current.MainPage.DisplayAlert("", AppResources.EmptyFields, AppResources.Ok);
            }
        }

        /// <summary>
        /// Adds this send's employee and customer attendees to the recent lists and saves a list to
        /// preferences only if it gained entries. Suppliers and unknown attendees are not stored.
        /// </summary>
        private void SaveToFavoritesList()
        {
            if (AttendeesList.Count > 0)
            {
                var indexLastEmployee = 0; //index of 1º of the new employees, starting at last element of old list!!
                var indexLastCustomer = 0; //index of 1º of the new customers, starting at last element of old list!!
                
                // A recent list is created only when an attendee of its type is present; otherwise
                // it stays null and is skipped below.
                if (AttendeesList.Any(x => x.TypeId == (int)AttendeeType.Employee))
                {
                    if (Employees_RecentList == null)
                    {
                        Employees_RecentList = new List<EmployeeITEM>();
                    }
                    else
                    {
                        indexLastEmployee = Employees_RecentList.Count;
                    }
                }
                
                if (AttendeesList.Any(x => x.TypeId == (int)AttendeeType.Customer))
                {
                    if (Customers_RecentList == null)
                    {
                        Customers_RecentList = new List<CostumerITEM>();
                    }
                    else
                    {
                        indexLastCustomer = Customers_RecentList.Count;
                    }
                }

                foreach (var attendee in AttendeesList)
                {
                    if (attendee.TypeId == (int)AttendeeType.Employee)
                    {
                        // Attendees already in the recent list, compared by ID, are not added
                        // again.
                        if (!Employees_RecentList.Any(x => x.ID == attendee.PersonId))
                        {
                            
                            // Single needs EmployeesList to hold this ID exactly once; otherwise
                            // it throws, which the send path catches as a failed upload of extras.
                            var user = EmployeesList.Single(e => e.ID ==attendee.PersonId);
                                
                            user.PhotoSource = null; //with this, when we re convert it it doesn't have the previous image so it sets by the name
                           
                            Employees_RecentList.Add(user);    
                        }
                            
                    }
                    else if (attendee.TypeId == (int)AttendeeType.Customer)
                    {
                        if (!Customers_RecentList.Any(x => x.ID == attendee.PersonId))
                        {
                            // Customers are looked up the same way in CostumersList and need
                            // exactly one match.
                            var user = CostumersList.Single(c => c.ID == attendee.PersonId);
                            Customers_RecentList.Add(user);    
                        }
                    }
                }

                // Example: a recent list of 3 with two new attendees grows to 5, which is more
                // than 3, so it is written; if both were already present it stays at 3 and nothing
                // is written.
                if (Employees_RecentList != null && Employees_RecentList.Count > indexLastEmployee)
                {
                    Preferences.Set("recent_employees", JsonConvert.SerializeObject(Employees_RecentList));
                }
                
                if (Customers_RecentList != null && Customers_RecentList.Count > indexLastCustomer)
                {
                    Preferences.Set("recent_customers", JsonConvert.SerializeObject(Customers_RecentList));
                }
            }
        }

        /// <summary>
        /// Returns false if any required value is missing, flagging each missing one. The checks
        /// cover type, currency, payment method, summary and a non-zero amount, plus remarks when
        /// an unknown attendee is present. No check stops the others from running.
        /// </summary>
        private async Task<bool> CheckRequirements()
        {
            var confirmation = true;

            if (ExpenseTypeSelected == null)
            {
                Error_NoType = true;
                confirmation = false;
            }

            if (CurrSelected == null)
            {
                Error_NoCurrency = true;
                confirmation = false;
            }

            if (PaymentSelected == null)
            {
                Error_NoTypePayment = true;
                confirmation = false;
            }

            if (string.IsNullOrEmpty(SummaryTXT))
            {
                Error_NoSummary = true;
                confirmation = false;
            }

            // Both comparisons test for zero, so only an amount of exactly 0 is rejected; negative
            // amounts pass this check.
            if (Amount == 0 || Amount == 0.00)
            {
                Error_NoAmmount = true;
                confirmation = false;
            }

            // An unknown attendee has no identity of its own, so the remarks must describe them.
            // This alert appears inside validation, before the caller's empty-fields alert.
            if (AttendeesList.Any(a => a.TypeId == (int)AttendeeType.Unknown) && Remarks.Length == 0)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert,
                    AppResources.FillUnknownAttendeeInfo, AppResources.Ok);
                confirmation = false;
            }

            return confirmation;
        }

        /// <summary>
        /// Updates the vendor-suggestion history with the trimmed summary: it refreshes the date of
        /// an existing entry or adds a new one. The whole list is then written back as JSON.
        /// </summary>
        private async Task SaveSuggestionVendor()
        {
            // The match is exact and case-sensitive on the trimmed summary, so text that differs
            // only in case becomes a separate entry.
            var suggest = SuggestionVendorsList.Where(v => v.Name.Equals(SummaryTXT.Trim())).FirstOrDefault();

            if (suggest == null)
            {
                SuggestionVendorsList.Add(new SuggestionVendor() {Name = SummaryTXT.Trim(), Date = DateTime.Now});
            }
            else
            {
                suggest.Date = DateTime.Now;
            }

            await SecureStorage.SetAsync("SuggestionsVendors", JsonConvert.SerializeObject(SuggestionVendorsList));
        }

        /// <summary>
        /// Removes the page just below this one if it is an EditExpense page, so that going back
        /// skips it after a duplicate. Example: with a stack of four pages, index 2 is checked. The
        /// stack must hold at least two pages, or the index is negative.
        /// </summary>
        public void RemovePageInStack()
        {
            int pagesCount = Shell.Current.Navigation.NavigationStack.Count - 2;
            System.Type myType = typeof(EditExpense);
            
            if(Shell.Current.Navigation.NavigationStack[pagesCount].GetType() == myType )
            {
                var pageTodelete = Shell.Current.Navigation.NavigationStack[pagesCount];
                Shell.Current.Navigation.RemovePage(pageTodelete);
            }
        }

        /// <summary>
        /// Loads the form on the first appearance and again on any appearance while Ready is still
        /// false. Once loading succeeds, returning from popups or pickers does not reload and does
        /// not wipe the entries.
        /// </summary>
        public async void OnAppearing()
        {
            if (!Ready)
            {
                // The duplicated flag is read and then reset, so only this one page load prefills
                // from a duplicate.
                IsDuplicated = Preferences.Get("DuplicatedExpense", false);
                if (IsDuplicated)
                {
                    Preferences.Set("DuplicatedExpense", false);
                    RemovePageInStack();
                }
                else
                {
                    // In the duplicate branch no loading dialog opens here, but ExecuteLoadCommand
                    // hides the dialog in either case.
                    UserDialogs.Instance.ShowLoading(Title = AppResources.Loading);
                }

                IsImpersonate = Preferences.Get("IsImpersonate", false);
                if (IsImpersonate)
                {
                    ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
                }
                // IDEmployee has to be loaded before the OCR icon check below and before the
                // lookups, because the send and attendee code rely on it.
                await GetIDEmployee();

                if (PermissionHideContent.Contains(IDEmployee))
                {
                    HeadBarIcon = "ic_ocr.png";
                }
                
                await GetUserID();
                await ExecuteLoadCommand();
            }
        }

        /// <summary>
        /// Fetches currencies, payment methods, expense types and countries one after another. Only
        /// when all four are present does it build the pickers, load vendor suggestions, apply the
        /// duplicate or the remembered currency, and set Ready. If any is missing it leaves the
        /// page.
        /// </summary>
        public async Task ExecuteLoadCommand()
        {
            // The date always starts as today. A duplicated expense does not restore its date.
            DateSelected = DateTime.Now;

            try
            {

                // Awaited one after another: if one request throws, the later ones are not made in
                // this call and their fields keep their previous values, null on first load.
                Currencys = await api.GetAllCurrencys();
                PaymentWays = await api.GetEnumerated((int)EnumeratedID.ExpensePaymentMethods);
                ExpenseTypes = await api.GetEnumerated((int)EnumeratedID.ExpenseTypes);

                Countries = await api.GetAllCountries();
            }
            catch (Exception ex)
            {
                var PopUpNoConnection = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(PopUpNoConnection, true);

                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                if (Currencys != null && PaymentWays != null && ExpenseTypes != null && Countries != null)
                {
                    LoadPickers();
                    // LoadSuggestionVendors and LoadDuplicatedExpense are async void, so they are
                    // not awaited and Ready is set before they finish.
                    LoadSuggestionVendors();
                    
                    if (IsDuplicated)
                    {
                        LoadDuplicatedExpense();
                    }
                    else
                    {
                        // The last chosen currency is remembered in preferences by its Id, and 0
                        // means none was saved. If the saved Id is no longer in the list,
                        // SingleOrDefault leaves the currency empty.
                        var idCurrPref = Preferences.Get("CurrSelected_Expenses", 0);
                        if (idCurrPref != 0)
                        {
                            CurrSelected = CurrencysList.SingleOrDefault(x => x.Id == idCurrPref);
                        }
                        else
                        {
                            CurrSelected = null;
                        }

                    }

                    Ready = true;
                }
                else
                {
                    // With any lookup missing the form cannot be filled, so the page closes.
                    await Shell.Current.GoToAsync("..");
                }

                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Builds the four picker collections from the raw responses. Countries are sorted by name
        /// and currencies by code; payment methods in use are sorted by localized name, and expense
        /// types in use are sorted with invitation to lunch placed last.
        /// </summary>
        private void LoadPickers()
        {
            // Picks the UI language for localized names and falls back to en if the first payment
            // method has no name in it. Example: with culture fr and names only in en and es, en
            // is used. Only that one entry is checked.
            TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;

            if (!PaymentWays.Enumerated[0].Values[0].NameI18N.ContainsKey(TwoLetterISO))
            {
                TwoLetterISO = "en";
            }

            CountriesList = new ObservableCollection<Countri>();

            foreach (var item in Countries.Countries.OrderBy(countri => countri.Name))
            {
                // The country with Id 240 is left out of the picker. Each flag image name is flag_
                // followed by the country code.
                if (item.Id != 240) //Continente
                {
                    CountriesList.Add(new Countri()
                    {
                        Id = item.Id,
                        Image = "flag_" + item.Code,
                        Code = item.Code,
                        Continent = item.Continent,
                        Name = item.Name, 
                    });
                }
            }
            
            CurrencysList = new ObservableCollection<CurrencyItem>();

            foreach (var item in Currencys.Currencies.OrderBy(curr => curr.Code))
            {
                // Currencies show their code as their name, and their flag image is also named
                // after the code.
                CurrencysList.Add(new CurrencyItem()
                {
                    Id = item.Id,
                    Code = item.Code,
                    Image = "flag_" + item.Code,
                    Name = item.Code,
                    Symbol = item.Symbol
                });
            }

            PaymentWaysList = new ObservableCollection<EnumeratedItem>();

            foreach (var item in PaymentWays.Enumerated[0].Values)
            {
                // Payment methods not in use are dropped. The sorted copy replaces the collection,
                // so the view is notified once through the setter.
                if (item.InUse)
                {
                    PaymentWaysList.Add(new EnumeratedItem()
                    {
                        Id = item.Id,
                        Namel18N = NameInLanguage(item.NameI18N),
                        ImagePath = ReturnPaymentMethod(item.Id)
                    });
                }
            }
            PaymentWaysList = new ObservableCollection<EnumeratedItem>(PaymentWaysList.OrderBy(x => x.Namel18N));

            ExpenseTypesList = new ObservableCollection<EnumeratedItem>();
            // Holds invitation to lunch apart so it can be appended after the alphabetical sort.
            EnumeratedItem TypeToOrderLast = new EnumeratedItem();
            
            foreach (var item in ExpenseTypes.Enumerated[0].Values)
            {
                // This type is held back even when it is not marked in use. If the enumeration has
                // no such entry, the appended item keeps its default Id and name.
                if(item.Id == (int)ExpenseTypeID.InvitationToLunch) //save 'invitation to lunch' to order it in the end 
                {
                    TypeToOrderLast.Id = item.Id;
                    TypeToOrderLast.Namel18N = NameInLanguage(item.NameI18N);
                }
                else if (item.InUse)
                {
                    ExpenseTypesList.Add(new EnumeratedItem()
                    {
                        Id = item.Id,
                        Namel18N = NameInLanguage(item.NameI18N)
                    });
                }
            }
            
            ExpenseTypesList = new ObservableCollection<EnumeratedItem>(ExpenseTypesList.OrderBy(x => x.Namel18N));

            ExpenseTypesList.Add(TypeToOrderLast);
            

            UserDialogs.Instance.HideLoading();

        }

        /// <summary>
        /// Prefills the form from the JSON stored under DuplicatedExpense in SecureStorage, using
        /// only its first expense: summary, amount, currency, type, payment method and, if present,
        /// the location. It runs after LoadPickers, because it looks selections up in the picker
        /// lists.
        /// </summary>
        async void LoadDuplicatedExpense()
        {
            var duplicateDataString = await SecureStorage.GetAsync("DuplicatedExpense");
            UserExpenses ExpenseSelected = JsonConvert.DeserializeObject<UserExpenses>(duplicateDataString);

            SummaryTXT = ExpenseSelected.Expenses[0].Summary;

            Amount = ExpenseSelected.Expenses[0].Amount;
            // A duplicated currency, type or payment method no longer in the loaded lists is left
            // empty, so it must be chosen again.
            CurrSelected = CurrencysList.FirstOrDefault(x => x.Id == ExpenseSelected.Expenses[0].Currency.Id);
            ExpenseTypeSelected = ExpenseTypesList.FirstOrDefault(x => x.Id == ExpenseSelected.Expenses[0].Type.Id);
            PaymentSelected = PaymentWaysList.FirstOrDefault(x => x.Id == ExpenseSelected.Expenses[0].PaymentMethod.Id);

            // The location is restored only when the duplicate has an address. An empty string
            // means the original had no location.
            if (!ExpenseSelected.Expenses[0].Location.Address.Equals(""))
            {
                // LocationFirstTime has to be true before SwitchLocation is set, so that the
                // switch shows the fields instead of asking about automatic location.
                // ManualLocation stays false, so sending needs no confirmation and keeps the
                // restored coordinates.
                LocationFirstTime = true;
                SwitchLocation = true;
                // Single throws if the country of the duplicate is not in CountriesList.
                CountrySelected =
                    CountriesList.Single(x => x.Id == ExpenseSelected.Expenses[0].Location.Country.Id);
                Adress = ExpenseSelected.Expenses[0].Location.Address;

                Location.Longitude = ExpenseSelected.Expenses[0].Location.Longitude;
                Location.Latitude = ExpenseSelected.Expenses[0].Location.Latitude;
                Location.City = ExpenseSelected.Expenses[0].Location.City;
            }
        }
        
        /// <summary>
        /// Loads the vendor-suggestion history from SecureStorage and starts an empty list when
        /// nothing is stored. SaveSuggestionVendor needs this list to be non-null.
        /// </summary>
        private async void LoadSuggestionVendors()
        {
            var suggestVendorsString = await SecureStorage.GetAsync("SuggestionsVendors");

            if (String.IsNullOrEmpty(suggestVendorsString))
            {
                SuggestionVendorsList = new List<SuggestionVendor>();
            }
            else
            {
                SuggestionVendorsList = JsonConvert.DeserializeObject<List<SuggestionVendor>>(suggestVendorsString);
            }
        }

        /// <summary>
        /// Leaves the page, first asking for confirmation when HaveDataUnSaved finds entries.
        /// ReloadIsNotRequired is set to true in preferences only on the paths that actually
        /// navigate back.
        /// </summary>
        public async void PerformBackButtonPressed()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            if (HaveDataUnSaved())
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    Message = AppResources.UnsavedData,
                    OkText = AppResources.Yes,
                    CancelText = AppResources.No,
                    Title = AppResources.Alert,
                    OnAction = async (bool confirmed) =>
                    {
                        if (confirmed)
                        {
                            Preferences.Set("ReloadIsNotRequired", true);
                            await Shell.Current.GoToAsync("..");
                        }
                    }
                });
            }
            else
            {
                Preferences.Set("ReloadIsNotRequired", true);
                await Shell.Current.GoToAsync("..");
            }
        }

        /// <summary>
        /// Counts only summary, expense type, payment method and a positive amount as unsaved data;
        /// currency, date, location, attendees and attachments alone do not trigger the prompt.
        /// </summary>
        private bool HaveDataUnSaved()
        {
            if (!string.IsNullOrEmpty(SummaryTXT) || ExpenseTypeSelected != null || PaymentSelected != null || Amount > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Applies the tip chosen in the popup. Custom (value 0) unlocks manual entry through
        /// TipEnable, and a percentage computes the tip from Amount. The popup then closes.
        /// </summary>
        void PerformChosenTip()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            if (TipSelected != null)
            {
                if (TipSelected.Value == 0)
                    TipEnable = true;
                else
                {
                    // With Amount still 0 no tip is computed here; the Amount setter computes it
                    // once an amount is entered.
                    if (Amount != 0)
                    {
                        TipEnable = false;

                        try
                        {
                            // Example: 10% of 25.5 gives 2.55 once the Tip setter rounds it.
                            Tip = Amount * TipSelected.Value;
                        }
                        catch (Exception ex)
                        {
                            Application.Current.MainPage.DisplayAlert("Error", "Error: " + ex, "Ok");
                        }
                    }
                }

                // Marking the tip visible before PopTip is cleared keeps the tip switch on when
                // the popup closes.
                TipIsVisible = true;
            } 

            PopTip = false;
        }

        /// <summary>
        /// Popup visibility for the tip choices. Closing it while no tip has been applied
        /// (TipIsVisible false) turns the tip switch back off, which cancels the whole tip.
        /// </summary>
        public bool PopTip
        {
            get { return _popTip; }
            set
            {
                SetProperty(ref _popTip, value);

                if(value == false && TipIsVisible == false)
                    SwitchTip = false;

            }
        }

        /// <summary>
        /// The tip switch. Turning it on shows Yes and opens the tip popup; turning it off shows No
        /// and resets the tip, its selection, visibility and manual mode.
        /// </summary>
        public bool SwitchTip
        {
            get { return _switchTip; }
            set
            {
                SetProperty(ref _switchTip, value);

                if (value == true)
                {
                    LabelTipYesNo = AppResources.Yes;
                    PopTip = true;
                }
                else
                {
                    LabelTipYesNo = AppResources.No;
                    TipEnable = false;
                    TipIsVisible = false;
                    TipSelected = null;
                    Tip = 0;
                }
            }
        }

        public bool TipIsVisible
        {
            get { return _tipIsVisible; }
            set { SetProperty(ref _tipIsVisible, value); }
        }

        public ICommand ChosenTip
        {
            get { return chosenTip ?? (chosenTip = new Xamarin.Forms.Command(PerformChosenTip)); }

        }

        /// <summary>
        /// True only for the custom tip; it keeps the Amount setter from overwriting a typed tip.
        /// </summary>
        public bool TipEnable
        {
            get { return _tipEnable; }
            set
            {
                SetProperty(ref _tipEnable, value);
            }
        }

        public TipModel TipSelected
        {
            get { return _tipSelected; }
            set { SetProperty(ref _tipSelected, value); }
        }

        /// <summary>
        /// Amount rounded to two decimals; for example, 12.3456 is stored as 12.35.
        /// </summary>
        public double Amount
        {
            get { return _amount; }
            set
            {
                SetProperty(ref _amount, Math.Round(value, 2)); // This should only have 2 decimal poitns max
                // When a percentage tip is active, a new amount recomputes the tip at once, so the
                // two never fall out of step. An exception here is only shown in an alert.
                if (SwitchTip == true && TipEnable == false && Amount != 0)
                {
                    try
                    {
                        Tip = Amount * TipSelected.Value;
                    }
                    catch (Exception ex)
                    {
                        Application.Current.MainPage.DisplayAlert("Error", "Error: " + ex, "Ok");
                    }
                }

                if (Error_NoAmmount)
                    Error_NoAmmount = false;

            }
        }

        /// <summary>
        /// Tip amount rounded to two decimals, whether computed from a percentage or typed in.
        /// </summary>
        public double Tip
        {
            get { return _tip; }
            set { SetProperty(ref _tip, Math.Round(value, 2)); } // This should only have 2 decimal poitns max

        }

        public bool Ready
        {
            get { return _ready; }
            set { SetProperty(ref _ready, value); }
        }

        public DateTime DateSelected
        {
            get { return _dateSelected; }
            set { SetProperty(ref _dateSelected, value); }
        }

        /// <summary>
        /// Only the time of day is sent; its date part is ignored.
        /// </summary>
        public DateTime HourSelected
        {
            get { return _hourSelected; }
            set { SetProperty(ref _hourSelected, value); }
        }

        public string LabelTipYesNo
        {
            get { return _TipYesNo; }
            set { SetProperty(ref _TipYesNo, value); }
        }

        public ObservableCollection<AttendeePersonInfo> AttendeesList
        {
            get { return _attendeesList; }
            set
            {
                SetProperty(ref _attendeesList, value);
            }
        }

        public ObservableCollection<EnumeratedItem> ExpenseTypesList
        {
            get { return _expensetypesList; }
            set { SetProperty(ref _expensetypesList, value); }
        }

        public EnumeratedItem ExpenseTypeSelected
        {
            get { return _expensetypeSelected; }
            set
            {
                SetProperty(ref _expensetypeSelected, value);

                if (Error_NoType)
                    Error_NoType = false;

            }
        }

        public ObservableCollection<EnumeratedItem> PaymentWaysList
        {
            get { return _paymentsList; }
            set { SetProperty(ref _paymentsList, value); }
        }

        public EnumeratedItem PaymentSelected
        {
            get { return _paymentSelected; }
            set
            {
                SetProperty(ref _paymentSelected, value);
                if (Error_NoTypePayment)
                    Error_NoTypePayment = false;

            }
        }

        public ObservableCollection<CurrencyItem> CurrencysList
        {
            get { return _currencyList; }
            set { SetProperty(ref _currencyList, value); }
        }

        /// <summary>
        /// Each non-null currency choice is saved under CurrSelected_Expenses, so the next new
        /// expense starts with it. A null choice leaves the saved value unchanged.
        /// </summary>
        public CurrencyItem CurrSelected
        {
            get { return _currSelected; }
            set
            {                
                SetProperty(ref _currSelected, value);
                if (value != null)
                {
                    Preferences.Set("CurrSelected_Expenses", value.Id);
                }
                if (Error_NoCurrency)
                    Error_NoCurrency = false;
            }
        }

        public ObservableCollection<Countri> CountriesList
        {
            get { return _countriesList; }
            set { SetProperty(ref _countriesList, value); }
        }

        /// <summary>
        /// Changing the country clears its error and withdraws any confirmation, so a manual
        /// location must be confirmed again.
        /// </summary>
        public Countri CountrySelected
        {
            get { return _countrySelected; }
            set
            {
                SetProperty(ref _countrySelected, value);

                if (Error_NoCountry)
                    Error_NoCountry = false;

                if (ConfirmedLocation)
                {
                    ConfirmedLocation = false;
                }
            }
        }

        /// <summary>
        /// Summary text. Validation requires it to be non-empty, and the send path trims it.
        /// </summary>
        public string SummaryTXT
        {
            get { return _summary; }
            set
            {
                SetProperty(ref _summary, value);

                if (Error_NoSummary)
                    Error_NoSummary = false;
            }
        }

        /// <summary>
        /// Address text. Any change clears its error and withdraws confirmation. GetLocation builds
        /// the address in several assignments, each of which passes through this setter.
        /// </summary>
        public string Adress
        {
            get { return _adress; }
            set
            {
                SetProperty(ref _adress, value);

                if (Error_NoAdress)
                    Error_NoAdress = false;
                
                if (ConfirmedLocation)
                {
                    ConfirmedLocation = false;
                }
                
            }
        }

        public string Remarks
        {
            get { return _remarks; }
            set { SetProperty(ref _remarks, value); }
        }

        /// <summary>
        /// Attendee lists, filled by the pickers' fetch or by the MessagingCenter subscriptions.
        /// SaveToFavoritesList looks attendees up in them.
        /// </summary>
        public List<CostumerITEM> CostumersList
        {
            get { return _costumersList; }
            set { SetProperty(ref _costumersList, value); }
        }
        
        public List<EmployeeITEM> EmployeesList
        {
            get { return _employeesList; }
            set { SetProperty(ref _employeesList, value); }
        }
        
        public List<CostumerITEM> SuppliersList
        {
            get { return _suppliersList; }
            set { SetProperty(ref _suppliersList, value); }
        }

        /// <summary>
        /// Follows LocationVisible, for view elements bound to it.
        /// </summary>
        public bool HideWhenLocationIsTrue
        {
            get { return _hideWhenLocationIsTrue; }
            set { SetProperty(ref _hideWhenLocationIsTrue, value); }
        }

        public bool Error_NoSummary
        {
            get { return _error_NoSummary; }
            set { SetProperty(ref _error_NoSummary, value); }
        }

        public bool Error_NoType
        {
            get { return _error_NoType; }
            set { SetProperty(ref _error_NoType, value); }
        }

        public bool Error_NoCurrency
        {
            get { return _error_NoCurrency; }
            set { SetProperty(ref _error_NoCurrency, value); }
        }

        public bool Error_NoAmmount
        {
            get { return _error_NoAmmount; }
            set { SetProperty(ref _error_NoAmmount, value); }
        }

        public bool Error_NoTypePayment
        {
            get { return _error_NoTypePayment; }
            set { SetProperty(ref _error_NoTypePayment, value); }
        }

        public bool Error_NoCountry
        {
            get { return _error_NoCountry; }
            set { SetProperty(ref _error_NoCountry, value); }
        }

        /// <summary>
        /// Set from preferences in OnAppearing; tells ExecuteLoadCommand to prefill from the
        /// duplicated expense.
        /// </summary>
        public bool IsDuplicated
        {
            get { return _isDuplicated; }
            set { SetProperty(ref _isDuplicated, value); }
        }

        public bool LocationFirstTime
        {
            get { return _locationFirstTime; }
            set { SetProperty(ref _locationFirstTime, value); }
        }

        public ICommand OpenMap => openMap ??= new Xamarin.Forms.Command(PerformOpenMap);
        public ICommand ClosePopTip => closePopTip ??= new Xamarin.Forms.Command(PerformClosePopTip);
        public ICommand EditImage => editImage ??= new Xamarin.Forms.Command(PerformEditImage);
        public ICommand ClosePop => closePop ??= new Xamarin.Forms.Command(PerformClosePop);

        /// <summary>
        /// Closing the tip popup goes through the PopTip setter, which may turn the tip switch off.
        /// </summary>
        void PerformClosePopTip()
        {
            PopTip = false;
        }

        /// <summary>
        /// Shows the location fields and copies the same value into HideWhenLocationIsTrue.
        /// </summary>
        public bool LocationVisible
        {
            get { return _locationVisible; }
            set { 
                SetProperty(ref _locationVisible, value);
                HideWhenLocationIsTrue = value;
            }
        }

        /// <summary>
        /// Location switch. Off clears the address and country, hides the fields and resets the
        /// first-time and manual flags. On either asks about automatic location or, for a restored
        /// duplicate, shows the fields directly.
        /// </summary>
        public bool SwitchLocation
        {
            get { return _switchLocation; }
            set
            {
                SetProperty(ref _switchLocation, value);

                if (value == false)
                {
                    // These setters also clear the address and country errors and withdraw
                    // confirmation.
                    Adress = "";
                    CountrySelected = null;
                    LocationVisible = false;

                    // Once cleared, turning the switch on again asks about automatic location even
                    // for a duplicated expense.
                    if (LocationFirstTime)
                        LocationFirstTime = false;

                    if (ManualLocation)
                    {
                        ManualLocation = false;
                    }
                }
                else
                {
                    if (LocationFirstTime == false)
                    {
                        AskAutomaticLocalization();
                    }
                    else
                    {
                        LocationVisible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Asks whether to locate the device. Yes checks the location service on the main thread;
        /// No opens manual entry. The switch stays on in both cases.
        /// </summary>
        public void AskAutomaticLocalization()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Message = AppResources.WantGetLocation,
                OkText = AppResources.Yes,
                CancelText = AppResources.No,
                Title = AppResources.AutoLocation,
                OnAction = (confirmed) =>
                {
                    if (confirmed)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                        {
                            await CheckLocationService();
                        });
                    }
                    else
                    {
                        // Manual entry shows the fields, and ManualLocation requires confirmation
                        // before sending.
                        LocationVisible = true;
                        ManualLocation = true;
                    }
                }
            });
        }

        public bool IsGpsEnable
        {
            get { return _isGpsEnable; }
            set { SetProperty(ref _isGpsEnable, value); }
        }

        /// <summary>
        /// Checks the platform GPS state through IGpsDependencyService. When it is off, the user
        /// either opens the settings, which turns the switch off so they must try again, or falls
        /// back to manual entry. When it is on, the device is located.
        /// </summary>
        public async Task CheckLocationService()
        {
            IsGpsEnable = DependencyService.Get<IGpsDependencyService>().IsGpsEnable();
            if (IsGpsEnable == false)
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    Message = AppResources.LocationService_Ask,
                    OkText = AppResources.Ok,
                    CancelText = AppResources.Cancel,
                    Title = AppResources.LocationSettings,
                    OnAction = (confirmed) =>
                    {
                        if (confirmed)
                        {
                            DependencyService.Get<IGpsDependencyService>().OpenSettings();
                            SwitchLocation = false;
                        }
                        else
                        {
                            LocationVisible = true;
                            ManualLocation = true;
                        }
                    }
                });
            }
            else
            {
                await GetLocation();
            }
        }

        /// <summary>
        /// Locates the device, reverse-geocodes the first placemark into the address, country,
        /// coordinates and city, and shows the fields on success. On failure it turns the location
        /// switch off again.
        /// </summary>
        public async Task GetLocation()
        {
            UserDialogs.Instance.ShowLoading(AppResources.GettingLocation);
            await Task.Delay(50);
            bool success = true;
            try
            {
                // Medium accuracy with a 25 second timeout; the token source is stored in cts.
                var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(25));
                cts = new CancellationTokenSource();
                var location = await Geolocation.GetLocationAsync(request, cts.Token);

                if (location != null)
                {
                    var placemarks = await Geocoding.GetPlacemarksAsync(location);
                    var placemark = placemarks?.FirstOrDefault();
                    if (placemark != null)
                    {
                        // Address layout: Thoroughfare, SubThoroughfare on one line, PostalCode -
                        // Locality (SubAdminArea) on the next, then AdminArea. Parts that are
                        // missing are skipped together with their separators.
                        Adress = "";
                        if (!string.IsNullOrEmpty(placemark.Thoroughfare))
                            Adress = Adress + placemark.Thoroughfare + ", ";
                        if (!string.IsNullOrEmpty(placemark.SubThoroughfare))
                            Adress = Adress + placemark.SubThoroughfare + "\n";
                        if (!string.IsNullOrEmpty(placemark.PostalCode))
                            Adress = Adress + placemark.PostalCode + " - ";
                        if (!string.IsNullOrEmpty(placemark.Locality))
                            Adress = Adress + placemark.Locality;
                        if (!string.IsNullOrEmpty(placemark.SubAdminArea))
                            Adress = Adress + " (" + placemark.SubAdminArea + ")";
                        if (!string.IsNullOrEmpty(placemark.AdminArea))
                            Adress = Adress + "\n" + placemark.AdminArea;

                        // The country is matched by the placemark's ISO code against Countri.Code.
                        // With no match it stays null, and sending then asks for a country.
                        CountrySelected = CountriesList.Where(x => x.Code.Equals(placemark.CountryCode))
                            .FirstOrDefault();

                        Location.Latitude = location.Latitude;
                        Location.Longitude = location.Longitude;
                        // City falls back to the same fixed text the manual branch sends.
                        if (placemark.SubAdminArea != null)
                        {
                            Location.City = placemark.SubAdminArea;
                        }
                        else
                        {
                            Location.City = "no information about city";
                        }
                    }
                    else
                    {
                        // A location with no placemark turns the switch off but leaves success
                        // true.
                        await Application.Current.MainPage.DisplayAlert("", AppResources.LocationIsNull, AppResources.Ok);
                        SwitchLocation = false;
                    }

                }
                else
                {
                    // No location at all counts as a failure, so the finally block turns the
                    // switch off.
                    await Application.Current.MainPage.DisplayAlert("", AppResources.LocationIsNull, AppResources.Ok);
                    success = false;
                }

            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Handle not supported on device exception
                Crashes.TrackError(fnsEx, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Error,
                    AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                success = false;
            }
            catch (FeatureNotEnabledException fneEx)
            {
                // Handle not enabled on device exception
                Crashes.TrackError(fneEx, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert,
                    AppResources.PermissionExceptions, AppResources.Ok);
                success = false;
            }
            catch (PermissionException pEx)
            {
                // Handle permission exception
                Crashes.TrackError(pEx, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert,
                    AppResources.PermissionExceptions, AppResources.Ok);
                success = false;
            }
            catch (Exception ex)
            {
                // Unexpected errors are reported without the base class's extra AppCenter data,
                // unlike the other handlers.
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert(AppResources.Error,
                    AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                success = false;
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
                if (!success)
                {
                    SwitchLocation = false;
                }
                else
                {
                    LocationVisible = true;
                }
            }
        }

        /// <summary>
        /// Offers to open the typed address in the device map app; both address and country are
        /// required.
        /// </summary>
        void PerformOpenMap()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            if (!string.IsNullOrEmpty(Adress) && CountrySelected != null)
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    Message = AppResources.Expenses_OpenLocation,
                    OkText = AppResources.Yes,
                    CancelText = AppResources.No,
                    OnAction = (confirmed) =>
                    {
                        if (confirmed)
                        {
                            ShowMap();
                        }
                    }
                });

            }
            else
            {
                Application.Current.MainPage.DisplayAlert("", AppResources.Expenses_FillLocation, "Ok");
            }
        }

        /// <summary>
        /// Opens the maps app with a placemark made of the country name and the free-text address
        /// as thoroughfare.
        /// </summary>
        async void ShowMap()
        {
            var placemark = new Placemark
            {
                CountryName = CountrySelected.Name,
                Thoroughfare = Adress
            };

            try
            {
                await placemark.OpenMapsAsync();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error: " + ex, "Ok");
            }
        }

        /// <summary>
        /// Confirms a manual address by forward-geocoding it and storing the first result's
        /// coordinates in Location. No result or an error shows an alert and resets
        /// ConfirmedLocation to false.
        /// </summary>
        async void LoadLocationWithAdress()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(100);
            bool success = true;
            bool locationNull = false;
            try
            {
                // Only the address text is geocoded; the selected country is not part of the
                // query.
                Xamarin.Essentials.Location location = (await Xamarin.Essentials.Geocoding.GetLocationsAsync(Adress))?.FirstOrDefault();
                if (location != null)
                {
                    Location.Longitude = location.Longitude;
                    Location.Latitude = location.Latitude;
                }
                else
                    locationNull = true;
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Handle not supported on device exception
                Crashes.TrackError(fnsEx, await SendDataToAppCenter());
                success = false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                success = false;
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
                if (locationNull)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error,AppResources.Error_ConfirmingLocation, AppResources.Ok);
                    ConfirmedLocation = false;
                }

                if (!success)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error,
                        "Error loading location, please try again... if persists, contact support. ",
                        AppResources.Ok);
                    ConfirmedLocation = false;
                }
            }
        }

        /// <summary>
        /// Confirmation of a manual address. Setting it true geocodes the address when address and
        /// country are present; otherwise it flags what is missing and falls back to false.
        /// </summary>
        public bool ConfirmedLocation
        {
            get { return _confirmedLocation; }
            set
            {
                SetProperty(ref _confirmedLocation, value);

                if (value == true)
                {
                    if (!String.IsNullOrWhiteSpace(Adress) && CountrySelected != null)
                    {
                        // Runs without being awaited, so ConfirmedLocation reads true while
                        // geocoding is still in progress and is set back to false only if it
                        // fails.
                        LoadLocationWithAdress();
                    }
                    else
                    {
                        if (CountrySelected == null)
                            Error_NoCountry = true;
                        if (String.IsNullOrWhiteSpace(Adress))
                            Error_NoAdress = true;
                        // Reassigning false ends without further work, because the true branch is
                        // the only one with side effects.
                        ConfirmedLocation = false;
                    }
                }
            }
        }

        /// <summary>
        /// Marks a typed location. The first time it becomes true, an explanation appears unless
        /// the user has chosen not to see it again, which is stored under
        /// Manual_Location_Information.
        /// </summary>
        public bool ManualLocation
        {
            get { return _manualLocation; }
            set
            {
                SetProperty(ref _manualLocation, value);

                if (value && !Preferences.Get("Manual_Location_Information", false))
                {
                    UserDialogs.Instance.Confirm(new ConfirmConfig
                    {
                        Message = AppResources.Info_ManualLocation,
                        OkText = AppResources.Ok,
                        CancelText = AppResources.DontShowAgain,
                        Title = AppResources.Information,
                        OnAction = (confirmed) =>
                        {
                            if (!confirmed)
                            {
                                Preferences.Set("Manual_Location_Information", true);
                            }
                        }
                    });
                }
            }
        }

        public bool Error_NoAdress
        {
            get { return _error_NoAdress; }
            set { SetProperty(ref _error_NoAdress, value); }
        }

        public ICommand PickFile => pickFile ??= new Xamarin.Forms.Command(PerformPickFile);

        public ICommand AddAttendee
        {
            get { return _addAttendee ??= new Xamarin.Forms.Command(PerformAddAttendee); }
        }

        /// <summary>
        /// Opens the employee picker. Recent employees are read from preferences once. The full
        /// list of active employees, excluding the current one, is fetched only when nothing recent
        /// is stored and nothing is cached yet. The popup appears if either list exists.
        /// </summary>
        async void GetEmployees()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);

            if (Employees_RecentList == null)
            {
                GetRecent_Employees();
            }
            
            // With a recent list present the full list is not fetched here, and the popup gets
            // whatever EmployeesList holds, possibly null.
            if (Employees_RecentList == null)
            {            
                if (EmployeesList == null)
                {
                    try
                    {
                        AllEmployees = await api.GetEmployees(null, null, true);
                    }
                    catch (Exception ex)
                    {
                        var PopUpNoConnection = new PopUpNoConnection(null, null, ex);
                        await PopupNavigation.Instance.PushAsync(PopUpNoConnection, true);

                        Crashes.TrackError(ex, await SendDataToAppCenter());
                    }
                    finally
                    {
                        if (AllEmployees != null)
                        {
                            EmployeesList = new List<EmployeeITEM>();

                            // The current employee is excluded, so they cannot be added as their
                            // own attendee.
                            foreach (var item in AllEmployees.ListActive)
                            {
                                if (item.Id != IDEmployee)
                                {
                                    EmployeesList.Add(new EmployeeITEM()
                                    {
                                        ID = item.Id,
                                        Name =
                                            (String.IsNullOrEmpty(item.DisplayName)
                                                ? item.FirstName + " " + item.LastName
                                                : item.DisplayName),
                                        Plant = item.Location,
                                        NameAbbreviation = item.FirstName.Substring(0, 1) +
                                                           item.LastName.Substring(0, 1),
                                        Code = item.Code,
                                       
                                        PhotoSource = new UriImageSource
                                        {
                                            Uri = new Uri($"https://api.company-images.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/{item.Code}.png"),
                                            CacheValidity = TimeSpan.FromHours(1)
                                        }
                                    });
                                }
                            }
                        }
                        else
                        {
                            // Without a response the loading dialog closes and no popup opens.
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                }
            }
            else
            {
                // With recent entries present, a hint about swiping recents is shown until the
                // user picks Don't show again.
                if (!Preferences.Get("Info_SwipeAttendee", false))
                {
                    UserDialogs.Instance.Confirm(new ConfirmConfig
                    {
                        Message = AppResources.Info_swipeRecents,
                        OkText = AppResources.Ok,
                        CancelText = AppResources.DontShowAgain,
                        Title = AppResources.Information,
                        OnAction = (confirmed) =>
                        {
                            if (!confirmed)
                            {
                                Preferences.Set("Info_SwipeAttendee", true);
                            }
                        }
                    });
                }
            }

            // The popup receives AttendeesList itself, so selections can be added to it directly.
            if (Employees_RecentList != null || EmployeesList != null)
            {
                PopUpToSelectEmployee pop = new PopUpToSelectEmployee(EmployeesList, AttendeesList, Employees_RecentList, IDEmployee, true);
                await PopupNavigation.Instance.PushAsync(pop, true);
                UserDialogs.Instance.HideLoading();
            }
        }
        
        /// <summary>
        /// Null when nothing is stored under recent_employees; otherwise the stored JSON list.
        /// </summary>
        private void GetRecent_Employees()
        {
            string json = Preferences.Get("recent_employees", null);
            if (json == null)
                Employees_RecentList = null;
            else
                Employees_RecentList = JsonConvert.DeserializeObject<List<EmployeeITEM>>(json);
        }

        /// <summary>
        /// Opens the customer picker with the same recent-list logic as GetEmployees. Customers are
        /// fetched only when no recent list is stored and none are cached, and only contacts whose
        /// Inactive text is exactly false are kept.
        /// </summary>
        async void GetCustomers()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            
            if (Customers_RecentList == null)
            {
                GetRecent_Customers();
            }
            
            if (Customers_RecentList == null)
            {
                if(CostumersList == null)
                {
                    try
                    {
                        AllCostumers= await api.GetCostumers(null);
                    }
                    catch (Exception ex)
                    {
                        var PopUpNoConnection = new PopUpNoConnection(null, null, ex);
                        await PopupNavigation.Instance.PushAsync(PopUpNoConnection, true);

                        Crashes.TrackError(ex, await SendDataToAppCenter());
                    }
                    finally
                    {
                        if (AllCostumers != null)
                        {
                            CostumersList = new List<CostumerITEM>();

                            foreach (var item in AllCostumers.Contacts)
                            {
                                if (item.Inactive.Equals("false"))
                                {
                                    // Missing name parts become empty strings. Example: FirstName
                                    // empty and LastName Xy give the name " Xy" and the
                                    // abbreviation X.
                                    CostumersList.Add(new CostumerITEM() { ID = item.Id, Name = (!String.IsNullOrEmpty(item.FirstName) ? item.FirstName : String.Empty) + " " + (!String.IsNullOrEmpty(item.LastName) ? item.LastName : String.Empty), Plant = item.Plant, Group = item.Group, NameAbbreviation = (!String.IsNullOrEmpty(item.FirstName) ? item.FirstName.Substring(0, 1) : String.Empty) + (!String.IsNullOrEmpty(item.LastName) ? item.LastName.Substring(0, 1) : String.Empty) });
                                }
                            }
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                }                
            }
            else
            {
                if (!Preferences.Get("Info_SwipeAttendee", false))
                {
                    UserDialogs.Instance.Confirm(new ConfirmConfig
                    {
                        Message = AppResources.Info_swipeRecents,
                        OkText = AppResources.Ok,
                        CancelText = AppResources.DontShowAgain,
                        Title = AppResources.Information,
                        OnAction = (confirmed) =>
                        {
                            if (!confirmed)
                            {
                                Preferences.Set("Info_SwipeAttendee", true);
                            }
                        }
                    });
                }
            }

            if (Customers_RecentList != null || CostumersList != null)
            {
                PopUpToSelectCostumer pop = new PopUpToSelectCostumer(CostumersList, AttendeesList, Customers_RecentList);
                await PopupNavigation.Instance.PushAsync(pop, true);
                UserDialogs.Instance.HideLoading();
            }
        }
        
        private void GetRecent_Customers()
        {
            string json = Preferences.Get("recent_customers", null);
            if(json == null)
                Customers_RecentList = null;
            else
                Customers_RecentList = JsonConvert.DeserializeObject<List<CostumerITEM>>(json);
        }

        /// <summary>
        /// Opens the supplier picker. Suppliers have no recent list; they are fetched once,
        /// filtered to active ones, sorted by name and cached in SuppliersList for later popups.
        /// </summary>
        async void GetSuppliers()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);

            if (SuppliersList == null)
            {
                try
                {
                    SuppliersFirstList = await api.GetSuppliers(null);
                }
                catch (Exception ex)
                {
                    var PopUpNoConnection = new PopUpNoConnection(null, null, ex);
                    await PopupNavigation.Instance.PushAsync(PopUpNoConnection, true);

                    Crashes.TrackError(ex, await SendDataToAppCenter());
                }
                finally
                {
                    if (SuppliersFirstList != null)
                    {
                        List<CostumerITEM> list = new List<CostumerITEM>();
                        foreach (var item in SuppliersFirstList.Suppliers)
                        {
                            if (item.Inactive.Equals("false"))
                            {
                                list.Add(new CostumerITEM() { ID = item.Id, Name = (!String.IsNullOrEmpty(item.FirstName) ? item.FirstName : String.Empty) + " " + (!String.IsNullOrEmpty(item.LastName) ? item.LastName : String.Empty), Plant = item.Plant, Department = item.Department, Group = item.Group, NameAbbreviation = (!String.IsNullOrEmpty(item.FirstName) ? item.FirstName.Substring(0, 1) : String.Empty) + (!String.IsNullOrEmpty(item.LastName) ? item.LastName.Substring(0, 1) : String.Empty) });
                            }
                        }
                            
                        // The sorted copy replaces SuppliersList, so later calls skip the request.
                        SuppliersList = new List<CostumerITEM>(list.OrderBy(s => s.Name));
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                    }                    
                }
            }

            if (SuppliersList != null)
            {
                PopUpToSelectSupplier pop = new PopUpToSelectSupplier(SuppliersList, AttendeesList, UserPlantLocation);
                await PopupNavigation.Instance.PushAsync(pop, true);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Adds a placeholder attendee with no PersonId and the Unknown type, then tells the user
        /// to describe them. CheckRequirements enforces this by requiring remarks.
        /// </summary>
        private async Task AddUnknownAttendee()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(450); //delay to be possible to see
            
            AttendeesList.Add(new AttendeePersonInfo
            {
                PersonId = null,
                TypeId = (int)AttendeeType.Unknown,
                Name = AppResources.Other + " (" + AppResources.Unknown + ")",
                ImageSource = "ic_userDefault.png",
                BackgroundColor = Color.DarkGray
            });
            
            await Task.Delay(450); //delay to be possible to see
            UserDialogs.Instance.HideLoading();
            await Application.Current.MainPage.DisplayAlert(AppResources.Alert,
                AppResources.FillUnknownAttendeeInfo, AppResources.Ok);
        }
        
        /// <summary>
        /// Lets the user choose the attendee type and dispatches to the matching picker or to the
        /// placeholder.
        /// </summary>
        void PerformAddAttendee()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;
            
            UserDialogs.Instance.ActionSheet(new ActionSheetConfig()
                .SetTitle(AppResources.ChooseType)
                .Add(AppResources.Employee, () => { GetEmployees(); })
                .Add(AppResources.Customer, GetCustomers)
                .Add(AppResources.Supplier, GetSuppliers)
                .Add(AppResources.Unknown, async () => { await AddUnknownAttendee(); })
                .SetCancel(AppResources.Cancel)
            );
        }

        /// <summary>
        /// Asks before removing an attendee. First throws if neither the tapped item nor a match by
        /// ID and type is in the list.
        /// </summary>
        public void PerformRemoveAttendee(AttendeePersonInfo person)
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;
            
            // The tapped item itself is removed, or else the first with the same ID and type.
            var personToRemove = AttendeesList.Contains(person) ? person : AttendeesList.First(r => r.PersonId == person.PersonId && r.TypeId == person.TypeId);
            UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Message = AppResources.YouWant + " " + person.Name + " " + AppResources.FromExpense,
                OkText = AppResources.Yes,
                CancelText = AppResources.No,
                Title = AppResources.Remove,
                OnAction = (confirmed) =>
                {
                    if (confirmed)
                    {
                        AttendeesList.Remove(personToRemove);
                    }
                }
            });
        }

        public ICommand BackButtonPressed
        {
            get { return backButtonPressed ?? (backButtonPressed = new Xamarin.Forms.Command(PerformBackButtonPressed)); }
        }

        public ICommand OCR_Clicked
        {
            get { return oCR_Clicked ?? (oCR_Clicked = new Xamarin.Forms.Command(PerformOCR_Clicked)); }
        }

        /// <summary>
        /// Offers camera or gallery as the source of the OCR image, but only to employees in
        /// PermissionHideContent.
        /// </summary>
        private void PerformOCR_Clicked()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            if (PermissionHideContent.Contains(IDEmployee)) //for OCR beta testing  
            {
                // Local functions give the action sheet void callbacks; they pass choice 1 for the
                // camera and 2 for the gallery.
                async void PickFromCamera()
                {
                    await PrepareImage_toOCR(1);
                }
                
                async void PickFromGalery()
                {
                    await PrepareImage_toOCR(2);
                }
                
                UserDialogs.Instance.ActionSheet(new ActionSheetConfig()
                    .SetTitle(AppResources.ChooseType)
                    .Add("Camera", PickFromCamera, "ic_action_camera.png")
                    .Add("Gallery", PickFromGalery, "ic_action_gallery.png")
                    .SetCancel(AppResources.Cancel)
                );
            }
        }

        /// <summary>
        /// Maps the choice to a capture or a pick. Any other value returns null, which callers
        /// treat like a cancelled pick.
        /// </summary>
        private async Task<FileResult> Pick_or_Take_ImageToOcr(int choice)
        {
            if (choice == 1) //take photo
            {
                return await Xamarin.Essentials.MediaPicker.CapturePhotoAsync();
            }
            else if (choice == 2) //pick image
            {
                return await Xamarin.Essentials.MediaPicker.PickPhotoAsync();
            }

            return null;

        }

        /// <summary>
        /// Copies the chosen photo into the cache through LoadPhotoAsync, then crops it for OCR.
        /// Errors are reported and shown.
        /// </summary>
        private async Task PrepareImage_toOCR(int choice)
        {
            try
            {
                var photo = await Pick_or_Take_ImageToOcr(choice);
                if (photo != null)
                {
                    // save the file into local storage
                    await LoadPhotoAsync(photo);
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Feature is not supported on the device
                Crashes.TrackError(fnsEx, await SendDataToAppCenter());

                await Application.Current.MainPage.DisplayAlert(AppResources.Error,
                    "Error: " + fnsEx, AppResources.Ok);
            }
            catch (PermissionException pEx)
            {
                // Permissions not granted
                Crashes.TrackError(pEx, await SendDataToAppCenter());

                await Application.Current.MainPage.DisplayAlert(AppResources.Alert,
                    AppResources.PermissionExceptions, AppResources.Ok);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());

                await Application.Current.MainPage.DisplayAlert(AppResources.Error,
                    "Error: " + ex.Message, AppResources.Ok);
            }
            finally
            {
                // Cropping runs whenever StringOfPathFile holds a path, including after an error
                // or a cancelled pick.
                if (!string.IsNullOrEmpty(StringOfPathFile))
                {
                    CropImageToOCR();
                }
            }
            
        }

        /// <summary>
        /// Lets the user crop the image to a rectangle, then names the result and sends it to OCR
        /// on the main thread. A crop error or cancel shows an alert instead.
        /// </summary>
        private async void CropImageToOCR()
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(1000);

                await ImageCropper.Current.Crop(new CropSettings { CropShape = CropSettings.CropShapeType.Rectangle }, StringOfPathFile)
               .ContinueWith(async t =>
               {
                   UserDialogs.Instance.HideLoading();
                   if (t.IsFaulted)
                   {
                       var err = t.Exception;
                       await Application.Current.MainPage.DisplayAlert("", err.ToString(), "Ok");
                   }
                   else if (t.IsCanceled)
                   {
                       await Application.Current.MainPage.DisplayAlert("", "IsCanceled", "Ok");
                   }
                   else if (t.IsCompleted)
                   {
                       var file = new FileResult(t.Result);

                       string name = GetDateString(DateTime.Now);
                       // The last four characters serve as the extension. For .png they already
                       // include the dot; for jpeg the dot is added, giving .jpeg.
                       string formatFile = file.FullPath
                           .Substring(file.FullPath.Length - 4); // obter a extensão do ficheiro

                       if (string.Equals(formatFile, "jpeg"))
                       {
                           name = name + "." + formatFile;
                       }
                       else
                       {
                            name+= formatFile;
                       }
                       
                       // The upload is started on the main thread because it updates bound
                       // properties and dialogs.
                       Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                       {
                           UserDialogs.Instance.HideLoading();
                           await SendImageToOCR(name, file.FullPath); 
                       });
                       
                   }
               });

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                UserDialogs.Instance.HideLoading();
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
            }
        }

        /// <summary>
        /// Uploads the cropped image for recognition and fills the form from the processed fields.
        /// The extracted-text command is enabled only when fields came back.
        /// </summary>
        private async Task SendImageToOCR(string filename, string filePath)
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(100);

            try
            {
                // A previous result is dropped so that the extracted-text command never shows text
                // from an earlier image.
                if (ExtractedTextIsVisible)
                {
                    OCRResponse = null;
                    ExtractedTextIsVisible = false;
                }
                
                // The OCR request always asks for language en.
                OCRResponse = await api.PostImageToOCR("en", filename, filePath);
            }
            catch (Exception ex)
            {
                var PopUpNoConnection = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(PopUpNoConnection, true);

                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                if (OCRResponse != null)
                {
                    if (OCRResponse.Expense != null && OCRResponse.Expense.ProcessedFields != null)
                    {
                        await FillFields_withOCRInfo(OCRResponse.Expense.ProcessedFields);
                        ExtractedTextIsVisible = true;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("OCR", "Data received from OCR is empty.", AppResources.Ok);
                    }
                }

                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Accepts a recognized field only when it is non-empty and not the placeholder n/a.
        /// </summary>
        private bool ValidateOCRField(string field)
        {
            if (!string.IsNullOrEmpty(field) && !field.Equals("n/a"))
                return true;

            return false;
        }

        /// <summary>
        /// Copies recognized vendor, date, time, amount and currency into the form. One try block
        /// covers all of them, so a parse failure skips every later field; for example, a bad date
        /// leaves time, amount and currency unchanged.
        /// </summary>
        private async Task FillFields_withOCRInfo(ProcessedFields fields)
        {
            try
            {
                if (ValidateOCRField(fields.Vendor))
                {
                    SummaryTXT = fields.Vendor;
                }

                if (ValidateOCRField(fields.Date))
                {
                    // The date must be exactly yyyy-MM-dd; a null provider means the current
                    // culture.
                    DateSelected = DateTime.ParseExact(fields.Date, "yyyy-MM-dd", null);
                }

                if (ValidateOCRField(fields.Time))
                {
                    // The time must be exactly HH:mm; only its time part is used when sending.
                    HourSelected = DateTime.ParseExact(fields.Time, "HH:mm", null);
                }

                if (ValidateOCRField(fields.Amount))
                {
                    // OCR amounts use a dot as decimal separator, so they are parsed with the
                    // invariant culture. The setter rounds to two decimals.
                    Amount = Double.Parse(fields.Amount, CultureInfo.InvariantCulture);
                }

                if (ValidateOCRField(fields.Currency))
                {
                    // The currency is matched by exact code. With no match the selection becomes
                    // null, and the remembered currency is not changed.
                    CurrSelected = CurrencysList.Where(
                        c => c.Code.Equals(fields.Currency))
                        .FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, ex.ToString(), AppResources.Ok);
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
        }

        public string HeadBarIcon
        {
            get { return _headBarIcon; }
            set { SetProperty(ref _headBarIcon, value); }
        }

        /// <summary>
        /// Shows the full text that OCR recognized. It depends on OCRResponse, which is set while
        /// ExtractedTextIsVisible is true.
        /// </summary>
        private async void PerformOpenExtractedTextFromOCR()
        {
            await Application.Current.MainPage.DisplayAlert("Extracted Text", OCRResponse.Expense.ParsedText, AppResources.Ok);
        }

        public ICommand OpenExtractedTextFromOCR =>
    		openExtractedTextFromOCR ??= new Xamarin.Forms.Command(PerformOpenExtractedTextFromOCR);

        public bool ExtractedTextIsVisible
        {
            get { return _extractedTextIsVisible; }
            set { SetProperty(ref _extractedTextIsVisible, value); }
        }

        /// <summary>
        /// Asks before opening an attached PDF in the in-app viewer.
        /// </summary>
        private void PerformOpenPDF(AttachmentITEM attach)
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Message = AppResources.OpenConnDocument + ": " + attach.FileName + " ?",
                OkText = AppResources.Yes,
                CancelText = AppResources.No,
                OnAction = async (confirmed) =>
                {
                    if (confirmed)
                    {
                        await OpenPDFViewer(attach);
                    }
                }
            });
        }

        /// <summary>
        /// Reads the file at the attachment's path into memory and hands it to the PDF package to
        /// save and view inside the app. The stored FileBytes are not used here.
        /// </summary>
        private async Task OpenPDFViewer(AttachmentITEM attach)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(100);

                using (FileStream fs = File.OpenRead(attach.FilePath))
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    await fs.CopyToAsync(memoryStream);
                    await CrossXamarinFormsSaveOpenPDFPackage.Current.SaveAndView(attach.FileName, "application/pdf",
                        memoryStream, PDFOpenContext.InApp);
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error,
                    AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Lets the user pick a PDF and stores its bytes, path and name for the attachment popup,
        /// showing a PDF icon as the preview.
        /// </summary>
        private async void PerformPickFile()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            // PDFs are identified by UTI on iOS and by MIME type on Android.
            var customFileType =
                new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                { DevicePlatform.iOS, new[] { "com.adobe.pdf" } },
                { DevicePlatform.Android, new[] { "application/pdf" } }
                });

            var options = new PickOptions
            {
                PickerTitle = AppResources.SelectPDF,
                FileTypes = customFileType
            };

            try
            {
                var file = await FilePicker.PickAsync(options);

                if (file != null)
                {
                    // Files whose reported type is not application/pdf are ignored without a
                    // message.
                    if (file.ContentType == "application/pdf")
                    {
                        UserDialogs.Instance.ShowLoading(Title = AppResources.Loading);
                        await Task.Delay(200);

                        PDFBytes = File.ReadAllBytes(file.FullPath);
                        StringOfPathFile = file.FullPath;
                        StringOfPathName = file.FileName;
                        SourceImage = "pdf_image.png";
                    }

                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error,
                    AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Confirms the attachment in the popup by sending it through ReadAttachmentSelected, which
        /// the constructor's subscription adds to AttachmentsList. Without a file the popup stays
        /// open with an error; otherwise it closes, even after an exception.
        /// </summary>
        public async void PerformGetAttach()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;
            
            bool error = false;
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(200); //delay to be possible to see
            
            try
            {
                if (!string.IsNullOrEmpty(StringOfPathFile))
                {
                    // 1570 is the value ReceiptIsSelected sets for receipts; any other TypeAttach
                    // is labelled an invoice.
                    if (TypeAttach == 1570) //receipt
                    {
                        MessagingCenter.Send<AttachmentITEM>(new AttachmentITEM()
                        {
                            FilePath = StringOfPathFile,
                            TypeAttach = TypeAttach,
                            TypeString = AppResources.Receipt, FileName = StringOfPathName,
                            FileBytes = StringOfPathFile.EndsWith(".pdf") ? PDFBytes : null
                        }, "ReadAttachmentSelected");    
                    }
                    else //invoice
                    {
                        MessagingCenter.Send<AttachmentITEM>(new AttachmentITEM()
                            {
                                FilePath = StringOfPathFile, TypeAttach = TypeAttach, TypeString = AppResources.Invoice, FileName = StringOfPathName,
                                FileBytes = StringOfPathFile.EndsWith(".pdf") ? PDFBytes : null
                            }, "ReadAttachmentSelected");
                    }
                    
                }
                else
                {
                    error = true;
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.NoPhoto, AppResources.Ok);
                }
            }
            catch(Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Some error occurred adding new attachement: " + e, "Ok");
            }
                      
            finally 
            {
                // error is set only when no file was chosen, so an exception while sending still
                // closes the popup.
                if (!error)
                {
                    await PopupNavigation.Instance.PopAsync(true);//close popup
                }
                
                UserDialogs.Instance.HideLoading();
            }
        }

        async void PerformClosePop()
        {
            await PopupNavigation.Instance.PopAsync(true);//fecha Popup
        }

        /// <summary>
        /// Explains image editing once, on the main thread, until the user picks Don't show again,
        /// which is stored under CropAlert.
        /// </summary>
        public void CheckEditIsExplained()
        {
            if (Preferences.Get("CropAlert", false) == false)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.Confirm(new ConfirmConfig
                    {
                        Message = AppResources.EditInfo,
                        OkText = AppResources.Ok,
                        CancelText = AppResources.DontShowAgain,
                        Title = AppResources.Information,
                        OnAction = (confirmed) =>
                        {
                            if (confirmed == false)
                            {
                                Preferences.Set("CropAlert", true);
                            }
                        }
                    });
                });
            }
        }

        public async void PerformTakePicture()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            await TakePhotoAsync();
        }

        /// <summary>
        /// Captures a photo, copies it to the cache and shows it as the attachment preview with
        /// editing enabled. Errors show an alert and are reported.
        /// </summary>
        private async Task TakePhotoAsync()
        {
            try
            {
                var photo = await Xamarin.Essentials.MediaPicker.CapturePhotoAsync();
                if (photo != null)
                {
                    await LoadPhotoAsync(photo);
                    UserDialogs.Instance.ShowLoading(AppResources.Loading);
                    await Task.Delay(200);

                    // The preview is the cached copy, not the camera's original file.
                    SourceImage = StringOfPathFile;
                    UserDialogs.Instance.HideLoading();
                    CheckEditIsExplained();
                    EditIsVisible = true;
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Feature is not supported on the device
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Feature Not Supported Exception, please contact support", AppResources.Ok);
                Crashes.TrackError(fnsEx, await SendDataToAppCenter());
            }
            catch (PermissionException pEx)
            {
                // Permissions not granted
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.PermissionExceptions, AppResources.Ok);
                Crashes.TrackError(pEx, await SendDataToAppCenter());
            }
            catch (Exception ex)
            {
                
                await Application.Current.MainPage.DisplayAlert(AppResources.Error,
                    AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
        }
        
        /// <summary>
        /// Same flow as TakePhotoAsync, but for a photo picked from the gallery.
        /// </summary>
        private async Task PickImageAsync()
        {
            try
            {
                var photo = await Xamarin.Essentials.MediaPicker.PickPhotoAsync();
                if (photo != null)
                {
                    await LoadPhotoAsync(photo);
                    UserDialogs.Instance.ShowLoading(Title = AppResources.Loading);
                    await Task.Delay(200);

                    SourceImage = StringOfPathFile;
                    UserDialogs.Instance.HideLoading();
                    CheckEditIsExplained();
                    EditIsVisible = true;
                }

            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Feature is not supported on the device
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Feature Not Supported Exception, please contact support", AppResources.Ok);
                Crashes.TrackError(fnsEx, await SendDataToAppCenter());
            }
            catch (PermissionException pEx)
            {
                // Permissions not granted
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.PermissionExceptions, AppResources.Ok);
                Crashes.TrackError(pEx, await SendDataToAppCenter());
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error,
                    AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
        }

        public async void PerformPickImage()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            await PickImageAsync();
        }

        /// <summary>
        /// Copies a picked or captured photo into the app cache under a name made from the current
        /// time plus its extension, and records the new path and name.
        /// </summary>
        private async Task LoadPhotoAsync(FileResult photo)
        {
            // save the file into local storage
            string name = GetDateString(DateTime.Now);
            // The extension follows the same last-four-characters rule as the crop paths: .jpg
            // stays as is, and jpeg gains a dot.
            string formatFile = photo.FullPath.Substring(photo.FullPath.Length - 4); // obter a extensão do ficheiro

            if (string.Equals(formatFile, "jpeg"))
            {
                name = name + "." + formatFile;
            }
            else
            {
                name += formatFile;
            }
            
            // Files are written to the cache directory of Xamarin.Essentials.
            var newFile = Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, name);

            using (var stream = await photo.OpenReadAsync())
            using (var newStream = File.OpenWrite(newFile))
                await stream.CopyToAsync(newStream);

            StringOfPathFile = newFile;
            StringOfPathName = name;
        }
        
        /// <summary>
        /// Crops the current attachment image and, when the crop completes, replaces the preview,
        /// path and name with the result. A failed or cancelled crop leaves them unchanged.
        /// </summary>
        public async void PerformEditImage()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            // Only available after a photo has loaded, since EditIsVisible is set by the photo
            // paths and cleared when the path becomes null.
            if (EditIsVisible)
            {
            
                    UserDialogs.Instance.ShowLoading(AppResources.Loading);
                    await Task.Delay(200);
            
                    if (StringOfPathFile != null)
                    {

                        await ImageCropper.Current.Crop(new CropSettings {CropShape = CropSettings.CropShapeType.Rectangle}, StringOfPathFile)
                            .ContinueWith(t =>
                            {
                                if (t.IsFaulted)
                                {
                                    _ = t.Exception;
                                }
                                else if (t.IsCanceled)
                                {
                                }
                                else if (t.IsCompleted)
                                {
                                    var file = new FileResult(t.Result);

                                    string name = GetDateString(DateTime.Now);
                                    string formatFile = file.FullPath
                                        .Substring(file.FullPath.Length - 4);
                                    if (string.Equals(formatFile, "jpeg"))
                                    {
                                        name = name + "." + formatFile;
                                    }
                                    else
                                    {
                                        name += formatFile;
                                    }

                                    SourceImage = file.FullPath;
                                    StringOfPathFile = file.FullPath;
                                    StringOfPathName = name;
                                }
                            });
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Error", AppResources.NoPhoto, "Ok");
                    }

                    UserDialogs.Instance.HideLoading();
            }
        }
        
        /// <summary>
        /// Resets the preview, name and PDF bytes, then opens the popup for picking an attachment.
        /// </summary>
        private async void PerformAddAttachments()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            StringOfPathName = null;
            SourceImage = "empty.jpg";
            PDFBytes = null;

            PopUpToPickImage PopAttach = new PopUpToPickImage();
            await PopupNavigation.Instance.PushAsync(PopAttach, true);
        }

        /// <summary>
        /// Asks before removing the attachment whose path matches the tapped one. Paths are unique
        /// in the list because the subscription rejects duplicates.
        /// </summary>
        public void PerformRemoveAttachment(AttachmentITEM attach)
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            var attToRemove = AttachmentsList.FirstOrDefault(r => r.FilePath == attach.FilePath);
            if (attToRemove != null)
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    Message = AppResources.YouWantRemove + " " + attach.TypeString + " " + AppResources.FromExpense,
                    OkText = AppResources.Yes,
                    CancelText = AppResources.No,
                    Title = AppResources.Remove,
                    OnAction = (confirmed) =>
                    {
                        if (confirmed)
                        {
                            AttachmentsList.Remove(attToRemove);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Builds IMG_ followed by year, month, day, hour, minute and second without zero padding,
        /// so single-digit parts add only one digit.
        /// </summary>
        public string GetDateString(DateTime today)
        {
            return "IMG_" + today.Year + today.Month + today.Day + today.Hour + today.Minute + today.Second;
        }
        
        public ICommand GetAttach
        {
            get { return _getAttach ??= new Xamarin.Forms.Command(PerformGetAttach); }
        }
        
        public int TypeAttach
        {
            get { return _typeAttach; }
            set { SetProperty(ref _typeAttach, value); }
        }

        public ICommand PickImage
        {
            get { return _pickImage ??= new Xamarin.Forms.Command(PerformPickImage); }
        }

        public ICommand TakePicture
        {
            get { return _takepicture ??= new Xamarin.Forms.Command(PerformTakePicture); }
        }

        public Xamarin.Forms.ImageSource SourceImage
        {
            get { return _sourceimage; }
            set { SetProperty(ref _sourceimage, value); }
        }

        public bool EditIsVisible
        {
            get { return _editIsVisible; }
            set { SetProperty(ref _editIsVisible, value); }
        }

        /// <summary>
        /// Clearing the path also hides the edit option, because there is no image left to crop.
        /// </summary>
        public string StringOfPathFile
        {
            get { return _stringOfPathFile; }
            set
            {
                SetProperty(ref _stringOfPathFile, value);
                if(value == null)
                    EditIsVisible = false;
            }
        }

        public byte[] PDFBytes
        {
            get { return _PDFBytes; }
            set { SetProperty(ref _PDFBytes, value); }
        }

        public string StringOfPathName
        {
            get { return _stringOfPathName; }
            set { SetProperty(ref _stringOfPathName, value); }
        }

        public ObservableCollection<AttachmentITEM> AttachmentsList
        {
            get { return _attachmentsList; }
            set {
                SetProperty(ref _attachmentsList, value);
            }
        }

        /// <summary>
        /// The setter maps the receipt toggle to TypeAttach: true gives 1570 and false gives 1571.
        /// </summary>
        public bool ReceiptIsSelected
        {
            get { return _receiptSelected; }
            set
            {
                SetProperty(ref _receiptSelected, value);
                if (value == true)
                    TypeAttach = 1570;
                else
                    TypeAttach = 1571;
            }
        }

        public ICommand AddAttachments
        {
            get { return _addAttachments ??= new Xamarin.Forms.Command(PerformAddAttachments); }
        }
        
        /// <summary>
        /// Vendor history; LoadSuggestionVendors fills it and SaveSuggestionVendor updates it.
        /// </summary>
        public List<SuggestionVendor> SuggestionVendorsList
        {
            get { return _suggestionVendorsList; }
            set { SetProperty(ref _suggestionVendorsList, value); }
        }
    }
}
