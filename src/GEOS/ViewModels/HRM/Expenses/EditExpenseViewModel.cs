/*
 * Loads one stored expense into bindable fields, lets the user change it, and writes the changes
 * back through APIServices. Setting ExpenseID, which Shell fills from the query string, starts
 * LoadExpensePicked: it fetches the expense and four lookup lists, builds the pickers in
 * OrderFillPickers, then copies Expenses[0] into the properties and builds the attendee and
 * attachment collections. ExpenseSelected stays the baseline: CheckIfHaveUpdates, HourIsEqual and
 * CheckChangesInLocation compare the edited properties against it, so they depend on a finished
 * load. Pickers and popups report back through MessagingCenter subscriptions set up in the
 * constructor. PerformSaveButton validates, then sends attendee, attachment and expense requests
 * one by one before navigating back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

using Acr.UserDialogs;

using GEOS.Models;
using GEOS.Resources;
using GEOS.Services;
using GEOS.Views.HRM.Expenses;
using GEOS.Views;
using GEOS.ViewModels.Common;

using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;

using Rg.Plugins.Popup.Services;

using System.Windows.Input;
using Location = Xamarin.Essentials.Location;
using Plugin.XamarinFormsSaveOpenPDFPackage;

namespace GEOS.ViewModels.HRM.Expenses
{
    /// <summary>
    /// Edit expense view model class.
    /// </summary>
    [QueryProperty(nameof(ExpenseID), nameof(ExpenseID))]
    public class EditExpenseViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// A single APIServices instance, created in the constructor, serves every server call
        /// here, including the HTTP client and base URL that LoadAndOpenPDF uses for downloads.
        /// </summary>
        APIServices api;
        /// <summary>
        /// Server response as loaded. Expenses[0] is the baseline for every change check, and the
        /// save reads the stored attendees and attachments from it. The save's unknown-attendee
        /// removal loop takes entries out of its Attendees list as deletes succeed.
        /// </summary>
        UserExpenses ExpenseSelected;
        /// <summary>
        /// Request body for EditExpense. Created once in the constructor: location validation in
        /// the save sets its Location, and the other fields are filled just before the request, so
        /// a Location set in an earlier save attempt is still on it.
        /// </summary>
        EditExpenseModel EditedExpense;
        /// <summary>
        /// Location being built for the request. The SwitchLocation setter or the save creates it;
        /// GetLocation and LoadLocationWithAdress write coordinates and city into it, so it has to
        /// exist before they run.
        /// </summary>
        Locationii NewLocation;
        /// <summary>
        /// Exchange rates for the expense's stored date, fetched on the first conversion request
        /// and reused by every later one, even after the date or currency is edited.
        /// </summary>
        CurrencyConversions CurrencyConversions;
        /// <summary>
        /// Lookup responses filled by LoadExpensePicked; OrderFillPickers and the status helpers
        /// read only Enumerated[0] or the top-level list of each.
        /// </summary>
        CurrencysResponse Currencys;
        EnumeratedResponse PaymentWays;
        EnumeratedResponse ExpenseTypes;
        CountriesResponse Countries;
        EnumeratedResponse ExpenseStatus;
        /// <summary>
        /// Preview of the attachment being staged; PerformAddAttachments puts it back to
        /// "empty.jpg" before each new pick.
        /// </summary>
        public ImageSource _sourceimage = "empty.jpg";
        /// <summary>
        /// Passed unchanged to the supplier selection popup in GetSuppliers.
        /// </summary>
        private string UserPlantLocation = string.Empty;

        private int _expenseID;
        private DateTime _dateSelected;
        private DateTime _hourSelected;
        /// <summary>
        /// Shows Yes or No next to the tip switch; only the SwitchTip setter changes it.
        /// </summary>
        public string LabelTipYesNo { get { return _TipYesNo; } set { SetProperty(ref _TipYesNo, value); } }
        private TipModel _tipSelected;
        /// <summary>
        /// Token source for the current GPS request; GetLocation makes a new one on every call.
        /// </summary>
        CancellationTokenSource cts;
        Command deleteButton;
        /// <summary>
        /// Recent employees and customers, read lazily from Preferences as JSON and extended by
        /// SaveToFavoritesList, which writes them back when they grow.
        /// </summary>
        List<EmployeeITEM> Employees_RecentList;
        List<CostumerITEM> Customers_RecentList;

        /// <summary>
        /// Attachment type id sent with the next staged attachment; ReceiptIsSelected switches it
        /// between the two ids.
        /// </summary>
        private int _typeAttach;
        private bool _editIsVisible;
        private string _stringOfPathFile;
        private byte[] _PDFBytes;
        private string _stringOfPathName;
        private bool _receiptSelected = true;
        Command chosenTip;

        private bool _error_NoAmmount;
        private bool _error_NoSummary;
        private bool _hideWhenLocationIsTrue;
        private bool _locationVisible;
        private bool _conversionIsVisible;
        private string _titleConversion;
        private bool _error_NoCountry;
        Command openMap;
        Command closePopTip;
        /// <summary>
        /// True only while a stored location is being loaded, so the SwitchLocation setter shows
        /// the fields instead of creating NewLocation and asking for GPS.
        /// </summary>
        private bool _locationFirstTime;
        private bool _isGpsEnable;
        private string _statusName;
        private string _statusColor;
        Command editImage;
        Command closePop;
        Command conversionCommand;
        private string _amountConverted;
        private CurrenciesRate _currenciesRate;
        Command duplicateExpense;
        /// <summary>
        /// True once the typed address has been geocoded; any change to Adress or CountrySelected
        /// sets it back to false.
        /// </summary>
        private bool _confirmedLocation;
        /// <summary>
        /// Set when the user declines automatic location; the save then requires ConfirmedLocation
        /// and writes a fixed city text.
        /// </summary>
        private bool _manualLocation;
        private bool _error_NoAdress;
        Command pickFile;
        Command saveButton;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or Sets Expense ID.
        /// </summary>
        public int ExpenseID
        {
            // The id of the expense on screen; the save, deletes and attachment URLs all use it.
            get => _expenseID; 
            // The setter starts the load. LoadExpensePicked is async void, so the setter returns
            // at once and the properties fill in as its awaits complete.
            set
            {
                _expenseID = value;
                // Ready stays false until the load succeeds; LoadExpensePicked sets it back to
                // true only in that case.
                Ready = false;
                LoadExpensePicked(value);
            }
        }

        /// <summary>
        /// The attendee and attachment commands are built in the constructor as Command&lt;T&gt;,
        /// so the bound view passes the tapped item as the parameter.
        /// </summary>
        public Command RemoveAttachment { get; }
        public Command<AttachmentITEM> OpenPDF { get; }
        public Command PopUpToWatchAttach { get; }
        public Command RemoveAttendee { get; }
        /// <summary>
        /// Set once to today's date when the view model is built; it does not move forward if the
        /// page stays open past midnight.
        /// </summary>
        public DateTime MaxDate { get; set; }
        /// <summary>
        /// Short date pattern of the current culture at construction time.
        /// </summary>
        public string FormatDate { get; set; }

        /// <summary>
        /// Whether the stored expense had a location when loaded. Only LoadExpensePicked sets it;
        /// CheckChangesInLocation compares it with the user-controlled SwitchLocation.
        /// </summary>
        private bool LocationOnOff { get; set; }
        /// <summary>
        /// Tip presets. The custom entry is the only one with Value 0, and the code finds it with
        /// Single(x =&gt; x.Value == 0), so a second zero-valued entry would make that lookup
        /// throw.
        /// </summary>
        public List<TipModel> TipValues { get; set; }
        public Command LoadCommand { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Prepares commands, empty collections, tip presets and message subscriptions. No data is
        /// loaded here; loading starts when Shell assigns ExpenseID.
        /// </summary>
        public EditExpenseViewModel()
        {
            // Read from DateTimeFormatInfo.CurrentInfo, so it follows the thread culture at the
            // moment of construction.
            FormatDate = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;

            MaxDate = DateTime.Now.Date;
            // Built before any command can run, since every server call and the PDF download go
            // through it.
            api = new APIServices();
            // Going through the property setter also sets TitleConversion to the "show" text.
            ConversionIsVisible = false;
            EditedExpense = new EditExpenseModel();
            RemoveAttendee = new Command<AttendeePersonInfo>(PerformRemoveAttendee);
            RemoveAttachment = new Command<AttachmentITEM>(PerformRemoveAttachment);
            PopUpToWatchAttach = new Command<AttachmentITEM>(PerformPopUpToWatchAttach);
            NewAttachmentsList = new ObservableCollection<AttachmentITEM>();
            CurrentAttendeesList = new ObservableCollection<AttendeePersonInfo>();
            OpenPDF = new Command<AttachmentITEM>(PerformOpenPDF);
            // Tip rates as fractions: 0.10 means 10%, so an amount of 40 gives a tip of 4 through
            // Amount * Value.
            TipValues = new List<TipModel>
            {
                new TipModel("5%",0.05),
                new TipModel("10%",0.10),
                new TipModel("15%",0.15),
                new TipModel(AppResources.Custom, 0)
            };

            // The selection popups send their lists here. Each list is copied, so later changes
            // the sender makes to its own list do not reach these properties.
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

            // Receives staged attachments that PerformGetAttach sends. This view model both sends
            // and receives the message, and the handler adds the file to NewAttachmentsList.
            MessagingCenter.Subscribe<AttachmentITEM>(this, "ReadAttachmentSelectedEDITPage", (att) =>
            {
                // Files are deduplicated by FilePath: staging the same local file twice adds it
                // only once.
                bool alreadyExists = NewAttachmentsList.Any(a => a.FilePath == att.FilePath);
                if (alreadyExists)
                    return;

                // Whether the file is a PDF comes from a case-sensitive ".pdf" suffix on the path,
                // so "scan.PDF" is handled as an image.
                AttachmentITEM addAttachment = new AttachmentITEM()
                {
                    TypeAttach = att.TypeAttach,
                    FilePath = att.FilePath,
                    TypeString = att.TypeString,
                    FileName = att.FileName,
                    IsPDF = att.FilePath.EndsWith(".pdf"),
                    IsImage = !att.FilePath.EndsWith(".pdf"),
                    FileBytes = att.FileBytes
                };
                // New attachments are kept apart from CurrentAttachmentsList; the save uploads
                // only this list.
                NewAttachmentsList.Add(addAttachment);
            });
        }


        #endregion

        /// <summary>
        /// Offers to copy the loaded expense into a new one. Nothing happens while busy or before
        /// ExpenseSelected has loaded.
        /// </summary>
        private void PerformDuplicateExpense()
        {
            if(GetBusyStatus() == BusyStatus.Busy)
                return; 
            

            if(ExpenseSelected != null)
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    Message = AppResources.AskDuplicateExpense,
                    OkText = AppResources.Yes,
                    CancelText = AppResources.No,
                    Title = AppResources.Duplicate,
                    OnAction = (confirmed) => { if (confirmed) Duplicate(); },
                });
            }
        }

        /// <summary>
        /// Hands the whole loaded response to the add page: a flag in Preferences and the JSON in
        /// SecureStorage, both under the key "DuplicatedExpense", then navigates to the
        /// "AddExpense" route.
        /// </summary>
        private async void Duplicate()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            // Yields to the UI loop so the loading dialog is drawn before serialization and
            // navigation start.
            await Task.Delay(50);

            // Serializes the server response as loaded, not the edited fields, so unsaved edits on
            // this page are not carried into the copy.
            string serialize = JsonConvert.SerializeObject(ExpenseSelected);
            Preferences.Set("DuplicatedExpense", true);
            await SecureStorage.SetAsync("DuplicatedExpense", serialize);

            await Shell.Current.GoToAsync("AddExpense");
        }

        /// <summary>
        /// Toggles the converted amount. When it is shown, a tap hides it. Otherwise rates are
        /// loaded once and the amount is converted into the preferred currency, which is read from
        /// Preferences with "EUR" as the default.
        /// </summary>
        private async void PerformConversionCommand()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            if (ConversionIsVisible == true)
                ConversionIsVisible = false;
            else
            {
                // When the expense is already in the preferred currency there is nothing to
                // convert: an alert is shown and no loading dialog is opened.
                string prefCurrencyCode = Preferences.Get("PrefCurrency", "EUR");
                if (prefCurrencyCode.Equals(CurrSelected.Code))
                { await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.ConversionNoNeed, AppResources.Ok); return; }

                UserDialogs.Instance.ShowLoading(AppResources.Loading);

                //load ecb informations
                if (CurrencyConversions == null)
                {
                    try
                    {
                        // The rates are fetched for the stored date from Expenses[0], used as both
                        // ends of the range, and not for the date currently being edited.
                        var Material = DateTime.ParseExact(ExpenseSelected.Expenses[0].Date, "yyyy-MM-dd", null);
                        CurrencyConversions = await api.GetCurrenciesConversions(Material, Material);
                    }
                    catch (Exception ex)
                    {
                        PopUpNoConnection newPopUp = new PopUpNoConnection(null, null, ex);
                        await PopupNavigation.Instance.PushAsync(newPopUp);
                        // After a failure CurrencyConversions stays null, so the next tap tries
                        // the fetch again.
                        Crashes.TrackError(ex, await SendDataToAppCenter());
                    }
                    finally
                    {
                        // Runs after success or failure, but converts only when rates arrived.
                        if(CurrencyConversions != null)
                             ConverterToPrefCurrency();
                    }
                }
                else
                    ConverterToPrefCurrency();

                // The loading dialog is hidden here on every path that opened it, including a
                // failed fetch.
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Finds the single rate from the selected currency to the preferred one and shows the
        /// amount converted into it. For example, Amount 12.5 with ConversionRate 1.1 gives 13.75
        /// before ConvertIsDecimalOrNot formats it and the currency code is appended.
        /// </summary>
        public async void ConverterToPrefCurrency()
        {
            // SingleOrDefault returns null when no pair matches and throws if the response holds
            // the same pair twice.
            CurrenciesRate = CurrencyConversions.CurrenciesRate.Where(x => x.CurrencyFrom.Equals(CurrSelected.Code) && x.CurrencyTo.Equals(Preferences.Get("PrefCurrency", "EUR"))).SingleOrDefault();
            // A missing pair leaves ConversionIsVisible unchanged and shows an alert that names
            // both currency codes.
            if (CurrenciesRate != null)
            {
                double converted = (Math.Round(Amount * CurrenciesRate.ConversionRate, 2));
                AmountConverted = ConvertIsDecimalOrNot(converted) + " " + Preferences.Get("PrefCurrency", "EUR");
                ConversionIsVisible = true;
            }
            else
                await Application.Current.MainPage.DisplayAlert("", AppResources.ConversionNotAvailable + " " + CurrSelected.Code + " " + AppResources.And + " " + Preferences.Get("PrefCurrency", "EUR")+".", AppResources.Ok);
        }

        /// <summary>
        /// Takes the search page out of the Shell stack when it lies directly below this page, so
        /// the next ".." goes past it. It needs at least two pages on the stack; the ?. guards only
        /// against a null entry.
        /// </summary>
        public void RemovePageInStack()
        {
            // Count - 2 is the page just below the current one. With a stack of three, for
            // example, index 1 is checked.
            int count = Shell.Current.Navigation.NavigationStack.Count - 2;
            System.Type type = typeof(SearchExpensesPage);
            if(Shell.Current.Navigation.NavigationStack[count]?.GetType() == type)
            {
                Page pageToRemove = Shell.Current.Navigation.NavigationStack[count];
                Shell.Current.Navigation.RemovePage(pageToRemove);
            }
        }

        /// <summary>
        /// Loads everything the page shows. User and employee ids come first, because GetExpense
        /// needs IDEmployee. Then the five lookups are fetched in sequence. Any null lookup, or any
        /// exception, shows an error and navigates back without setting Ready.
        /// </summary>
        async void LoadExpensePicked(int id)
        {
            // Cleared on every failure path, so the finally block leaves Ready false and keeps the
            // load-time flags set.
            bool loaded = true;
            try
            {
                await GetUserID();

                await GetIDEmployee();
                // Assigned to the field only after the call returns; until then the change checks
                // have no baseline.
                var tmp = await api.GetExpense(IDEmployee, id);
                ExpenseSelected = tmp;

                Currencys = await api.GetAllCurrencys();
                PaymentWays = await api.GetEnumerated((int)EnumeratedID.ExpensePaymentMethods);
                ExpenseTypes = await api.GetEnumerated((int)EnumeratedID.ExpenseTypes);
                Countries = await api.GetAllCountries();
                // The status list is fetched by a literal enumerated id, and ReturnStatusName and
                // ReturnHTMLStatusColor read it.
                ExpenseStatus = await api.GetEnumerated(86);

                // All five responses are needed: the pickers and the status lookups below read
                // each of them without further null checks.
                if (Currencys != null && PaymentWays != null && ExpenseTypes != null && Countries != null && ExpenseStatus != null)
                {
                    // Two-letter language code of the app's current culture, for example "de";
                    // NameInLanguage uses it to pick a name.
                    TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;
                    // Falls back to "en" when the first payment value has no name in the current
                    // UI language. The same key then indexes NameI18N for every enumerated list;
                    // a value without that key shows its first name.
                    if (!PaymentWays.Enumerated[0].Values[0].NameI18N.ContainsKey(TwoLetterISO))
                        TwoLetterISO = "en";

                    // Must run before the Single lookups below, because they search the picker
                    // lists it builds.
                    OrderFillPickers();

                    // The stored date always has the fixed "yyyy-MM-dd" form; the stored time is
                    // parsed with DateTime.Parse, so today's date is attached to it and only its
                    // clock part matters later.
                    DateSelected = DateTime.ParseExact(ExpenseSelected.Expenses[0].Date, "yyyy-MM-dd", CultureInfo.CurrentCulture);
                    HourSelected = DateTime.Parse(ExpenseSelected.Expenses[0].Time, CultureInfo.CurrentCulture);
                    SummaryTXT = ExpenseSelected.Expenses[0].Summary;
                    Remarks = ExpenseSelected.Expenses[0].Remarks;
                    // Set while SwitchTip is still false and ConversionIsVisible is false, so the
                    // Amount setter neither recomputes the tip nor refreshes a conversion here.
                    Amount = ExpenseSelected.Expenses[0].Amount;
                    // Looks up name and color in the status list by the stored status id; an
                    // unknown id gives empty strings.
                    StatusName = ReturnStatusName(ExpenseSelected.Expenses[0].Status.Id);
                    StatusColor = ReturnHTMLStatusColor(ExpenseSelected.Expenses[0].Status.Id);

                    // Setting CurrSelected also hides any shown conversion. Single throws when the
                    // stored currency, type or payment method is missing from its picker list, for
                    // example a payment method no longer in use, and the catch below then shows
                    // the connection popup and leaves the page.
                    CurrSelected = CurrencysList.Single(x => x.Id == ExpenseSelected.Expenses[0].Currency.Id);
                    ExpenseTypeSelected = ExpenseTypesList.Single(x => x.Id == ExpenseSelected.Expenses[0].Type.Id);
                    PaymentSelected = PaymentWaysList.Single(x => x.Id == ExpenseSelected.Expenses[0].PaymentMethod.Id);

                    // A non-empty stored address marks an expense that has a location; a null
                    // Address would throw here and take the catch path.
                    if (!ExpenseSelected.Expenses[0].Location.Address.Equals(""))
                    {
                        // Set before SwitchLocation so its setter only shows the fields. Without
                        // it, turning the switch on would create a new NewLocation and ask about
                        // GPS during loading.
                        LocationFirstTime = true;
                        LocationOnOff = true;
                        SwitchLocation = true;
                        // The picker list leaves out country 240, so a stored location in that
                        // country makes Single throw.
                        CountrySelected = CountriesList.Single(x => x.Id == ExpenseSelected.Expenses[0].Location.Country.Id);
                        // Adress is set after CountrySelected; both setters clear
                        // ConfirmedLocation, so a loaded location starts unconfirmed.
                        Adress = ExpenseSelected.Expenses[0].Location.Address;
                    }
                    else
                    {
                        // The SwitchLocation setter with false clears Adress, City and
                        // CountrySelected and hides the location fields.
                        SwitchLocation = false;
                        LocationOnOff = false;
                    }

                    // A stored tip of 0 means no tip; turning the switch off also clears
                    // TipSelected and hides the tip.
                    if (ExpenseSelected.Expenses[0].Tip == 0)
                    {
                        SwitchTip = false;
                        Tip = 0;
                    }
                    else
                    {
                        // Set before SwitchTip so its setter shows the tip instead of opening the
                        // tip popup.
                        FirstTimeInstantiateTip = true;
                        SwitchTip = true;
                        Tip = ExpenseSelected.Expenses[0].Tip;
                        // Finds the preset whose rate gives exactly the stored tip. Amount 40 with
                        // Tip 4 matches 10%, because 40 * 0.10 is 4. When several presets match,
                        // the last one wins. The comparison is exact on doubles, so a product that
                        // differs in its last binary digit does not match.
                        foreach(TipModel value in TipValues)
                        {
                            if (ExpenseSelected.Expenses[0].Amount * (value.Value) == ExpenseSelected.Expenses[0].Tip)
                                TipSelected = value;
                        }

                        // No preset matched, so the custom entry is picked and TipEnable lets the
                        // user type the amount.
                        if(TipSelected == null)
                        {
                            TipSelected = TipValues.Single(x => x.Value == 0);
                            TipEnable = true;
                        }
                    }


                    // Entries are removed one at a time instead of replacing the collection, so
                    // views and popups holding this instance still see the same list.
                    if (CurrentAttendeesList.Count > 0)
                    {
                        foreach(AttendeePersonInfo attendee in CurrentAttendeesList.ToList())
                        {
                            CurrentAttendeesList.Remove(attendee);
                        }
                    }

                    // Each stored attendee is mapped by its type string; any type other than the
                    // four handled cases is skipped and does not appear on screen.
                    if (ExpenseSelected.Expenses[0].Attendees != null)
                    {
                        foreach (Attendee attendee in ExpenseSelected.Expenses[0].Attendees)
                        {
                            string typeAttendee = attendee.Type;
                            switch (typeAttendee)
                            {
                                // Employee entries read attendee.Person without a null check and
                                // load the photo from an image URL built from Person.Photo, cached
                                // for one hour.
                                case "Employee":
                                    CurrentAttendeesList.Add(new AttendeePersonInfo {
                                        PersonId = attendee.Person.Id,
                                        TypeId = (int)AttendeeType.Employee,
                                        Name = attendee.Person.FirstName + " "+ attendee.Person.LastName,
                                        ImageSource = new UriImageSource
                                        {
                                            Uri = new Uri("https://api.company.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/" + attendee.Person.Photo),
                                            CacheValidity = new System.TimeSpan(1, 0, 0)
                                        },
                                        BackgroundColor = Color.Transparent
                                    });
                                    break;
                                // A customer without a person record gets PersonId 0, as
                                // suppliers and unknown attendees do.
                                case "Customer":
                                    // Missing name parts become empty strings but the separators
                                    // stay: FirstName "Ann" with no last name gives "Ann
                                    // (Customer)", with two spaces.
                                    CurrentAttendeesList.Add(new AttendeePersonInfo
                                    {
                                        PersonId = attendee.Person != null ? attendee.Person.Id : 0,
                                        TypeId = (int)AttendeeType.Customer,
                                        Name = attendee.Person != null
                                                ? (!string.IsNullOrEmpty(attendee.Person.FirstName) ? attendee.Person.FirstName : string.Empty) + " " +
                                                  (!string.IsNullOrEmpty(attendee.Person.LastName) ? attendee.Person.LastName : string.Empty) + " (" + AppResources.Customer + ")"
                                                : AppResources.Customer,
                                        ImageSource = "ic_userDefault.png",
                                        BackgroundColor = Color.FromHex("#00509F")
                                    });
                                    break;

                                // Supplier entries carry the literal type id 318 instead of an
                                // AttendeeType value, and the save posts that id unchanged for
                                // newly added suppliers.
                                case "Supplier":
                                    CurrentAttendeesList.Add(new AttendeePersonInfo
                                    {
                                        PersonId = attendee.Person != null ? attendee.Person.Id: 0,
                                        TypeId = 318,
                                        Name = attendee.Person != null ? (!string.IsNullOrEmpty(attendee.Person.FirstName) ? attendee.Person.FirstName : string.Empty) + " " +
                                               (!string.IsNullOrEmpty(attendee.Person.LastName) ? attendee.Person.LastName : string.Empty) + " (" + AppResources.Supplier + ")" : AppResources.Supplier,
                                        ImageSource = "ic_userDefault.png",
                                        BackgroundColor = Color.DarkRed
                                    });
                                    break;
                                // Unknown attendees show a fixed label whatever person data comes
                                // with them.
                                case "Unknown":
                                    CurrentAttendeesList.Add(new AttendeePersonInfo
                                    {
                                        PersonId = attendee.Person != null ? attendee.Person.Id: 0,
                                        TypeId = (int)AttendeeType.Unknown,
                                        Name = AppResources.Other + " ("+AppResources.Unknown+")",
                                        ImageSource = "ic_userDefault.png",
                                        BackgroundColor = Color.DarkGray
                                    });
                                    break;
                            }
                        }
                    }

                    // A new collection on every load drops whatever a previous load or a local
                    // removal left behind.
                    CurrentAttachmentsList = new ObservableCollection<AttachmentITEM>();
                    if (ExpenseSelected.Expenses[0].Attachments != null)
                    {
                        foreach (Models.Attachment attach in ExpenseSelected.Expenses[0].Attachments)
                        {
                            string tipoString;
                            // Type 1570 is labelled as a receipt and any other id as an invoice;
                            // ReceiptIsSelected uses the same id.
                            if (attach.Type.Id == 1570)
                            {
                                tipoString = AppResources.Receipt;
                            }
                            else
                            {
                                tipoString = AppResources.Invoice;
                            }


                            // Case-sensitive check: only names ending in lowercase ".pdf" take the
                            // PDF branch.
                            if (attach.FileName.EndsWith(".pdf"))
                            {
                                // The preview of a stored PDF is requested as a PNG with the same
                                // base name, so "scan.pdf" becomes "scan.png" in a server folder
                                // named after ExpenseID.
                                string changePDFtoPNG = Path.ChangeExtension(attach.FileName, ".png");
                                // FilePath stays null for stored attachments;
                                // PerformRemoveAttachment uses this to tell them apart from new
                                // local files.
                                CurrentAttachmentsList.Add(new AttachmentITEM
                                {
                                    ID = attach.Id,
                                    TypeString = tipoString,
                                    FileName = attach.FileName,
                                    FileLegend = Path.GetFileNameWithoutExtension(attach.FileName),
                                    FilePath = null,
                                    TypeAttach = attach.Type.Id,
                                    IsImage = false,
                                    IsPDF = true,
                                    ImageSource = new UriImageSource
                                    {
                                        Uri = new Uri(string.Format("https://api.company.example/GEOS/Images.aspx?filepath=/Documents/Employees/Expenses/{0}/{1}", ExpenseID, changePDFtoPNG)),
                                        CacheValidity = new System.TimeSpan(1, 0, 0)
                                    }
                                }); ;
                            }
                            else
                            {
                                // Stored images are previewed from the server by their own file
                                // name in the same per-expense folder.
                                CurrentAttachmentsList.Add(new AttachmentITEM
                                {
                                    ID = attach.Id,
                                    TypeString = tipoString,
                                    FileName = attach.FileName,
                                    FileLegend = Path.GetFileNameWithoutExtension(attach.FileName),
                                    FilePath = null,
                                    TypeAttach = attach.Type.Id,
                                    IsImage = true,
                                    IsPDF = false,
                                    ImageSource = new UriImageSource
                                    {
                                        Uri = new Uri(string.Format("https://api.company.example/GEOS/Images.aspx?filepath=/Documents/Employees/Expenses/{0}/{1}", ExpenseID, attach.FileName)),
                                        CacheValidity = new System.TimeSpan(1, 0, 0)
                                    }
                                });
                            }
                        }
                    }
                }
                else
                {
                    // Marks failure so the finally block leaves Ready false.
                    loaded = false;
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.ErrorLoadingPickers, AppResources.Ok);
                    // Leaves the page, because nothing on it can be edited without the lookup
                    // lists.
                    await Shell.Current.GoToAsync("..");
                }
            }
            catch (Exception ex)
            {
                // Any exception in the steps above, including a failed Single lookup or date
                // parse, ends up here.
                loaded = false;
                PopUpNoConnection newPopUp = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(newPopUp);
                Crashes.TrackError(ex, await SendDataToAppCenter());
                await Shell.Current.GoToAsync("..");
            }
            finally
            {
                // Only a successful load sets Ready and clears the two load-time flags. From here
                // on, toggling the tip or location switch counts as a user action and opens its
                // popup or GPS question.
                if (loaded)
                {
                    Ready = true;
                    FirstTimeInstantiateTip = false;
                    LocationFirstTime = false;
                    HeadIconImage = "ic_deleteBasket.png";
                }
                // Yields once more before hiding the loading dialog, which this method hides on
                // every path.
                await Task.Delay(50);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Builds the four picker lists from the lookup responses. Currencies are sorted by code;
        /// payment methods are filtered to those in use and sorted by localized name; expense types
        /// are sorted too, with one type always appended at the end; countries are sorted by name
        /// with one id left out.
        /// </summary>
        public void OrderFillPickers()
        {
            CurrencysList = new ObservableCollection<CurrencyItem>();
            // Each flag image name is the code with a prefix, for example "flag_EUR" for code
            // "EUR".
            foreach (Currency currency in Currencys.Currencies.OrderBy(curr => curr.Code))
            {
                CurrencysList.Add(new CurrencyItem()
                {
                    Id = currency.Id,
                    Code = currency.Code,
                    Image = "flag_" + currency.Code,
                    Name = currency.Code,
                    Symbol = currency.Symbol,
                });
            }

            PaymentWaysList = new ObservableCollection<EnumeratedItem>();
            // Only Enumerated[0] of the response is read, and unused methods are left out.
            foreach (Value value in PaymentWays.Enumerated[0].Values)
            {
                if (value.InUse == true)
                {
                    PaymentWaysList.Add(new EnumeratedItem()
                    {
                        Id = value.Id,
                        Namel18N = NameInLanguage(value.NameI18N),
                        ImagePath = ReturnPaymentMethod(value.Id)
                    });
                }
            }
            // Sorted after filling, by the name in the current language.
            PaymentWaysList = new ObservableCollection<EnumeratedItem>(PaymentWaysList.OrderBy(x => x.Namel18N));

            ExpenseTypesList = new ObservableCollection<EnumeratedItem>();
            // Receives the InvitationToLunch type, which is kept out of the sorted list and
            // appended last whether or not it is in use. If the response lacks that id, an empty
            // item with Id 0 is appended instead.
            EnumeratedItem other = new EnumeratedItem();
            foreach (Value value in ExpenseTypes.Enumerated[0].Values)
            {
                if (value.Id == (int)ExpenseTypeID.InvitationToLunch)
                {
                    other.Id = value.Id;
                    other.Namel18N = NameInLanguage(value.NameI18N);
                }
                else
                {
                    if (value.InUse == true)
                    {
                        ExpenseTypesList.Add(new EnumeratedItem()
                        {
                            Id = value.Id,
                            Namel18N = NameInLanguage(value.NameI18N)
                        });
                    }
                }
            }
            // Sorting builds a new collection, so the extra item is added after sorting to stay
            // last.
            ExpenseTypesList = new ObservableCollection<EnumeratedItem>(ExpenseTypesList.OrderBy(x => x.Namel18N));
            ExpenseTypesList.Add(other);

            CountriesList = new ObservableCollection<Countri>();
            foreach (Countri countri in Countries.Countries.OrderBy(countri => countri.Name))
            {
                // Country id 240 never appears in the country picker.
                if (countri.Id != 240)
                {
                    CountriesList.Add(new Countri()
                    {
                        Id = countri.Id,
                        Code = countri.Code,
                        Image = "flag_" + countri.Code,
                        Continent = countri.Continent,
                        Name = countri.Name
                    });
                }
            }
        }

        /// <summary>
        /// Linear search of the status list by id; returns the status's HtmlColor, or "" when no
        /// status has that id.
        /// </summary>
        public string ReturnHTMLStatusColor(int id)
        {
            string htmlColor = "";
            foreach(Value value in ExpenseStatus.Enumerated[0].Values)
            {
                if(value.Id == id)
                {
                    htmlColor = value.HtmlColor;
                    break;
                }
            }
            return htmlColor;
        }

        /// <summary>
        /// Same search as ReturnHTMLStatusColor, returning the status name in the current language,
        /// or "" when the id is not found.
        /// </summary>
        public string ReturnStatusName(int id)
        {
            string status = "";
            foreach (Value value in ExpenseStatus.Enumerated[0].Values)
            {
                if (value.Id == id)
                {
                    status = NameInLanguage(value.NameI18N);
                    break;
                }
            }
            return status;
        }

        /// <summary>
        /// Called when the page appears. It refreshes the impersonation label from Preferences and
        /// fetches the employee id again.
        /// </summary>
        public async void OnAppearing()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            // The label is set only while impersonating; otherwise it keeps whatever value it had.
            if (IsImpersonate)
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");

            await GetIDEmployee();
        }

        /// <summary>
        /// False while LoadExpensePicked runs; set to true only after a successful load.
        /// </summary>
        public bool Ready
        {
            get => _ready;
            set =>  SetProperty(ref _ready, value);
        }

        /// <summary>
        /// Reports whether the location differs from what was loaded, using the stored state
        /// (LocationOnOff) and the switch (SwitchLocation). Off before and off now: no change. On
        /// before and on now: address text and country id are compared. A switch that differs from
        /// the stored state always counts as a change.
        /// </summary>
        private bool CheckChangesInLocation()
        {
            if (!LocationOnOff && !SwitchLocation)
            {
                return false;
            }
            else 
            {
                if (SwitchLocation && LocationOnOff)
                {
                    // For example, a stored address "Main St 1" in country 5 that is now in
                    // country 7 counts as changed even when the text is the same. CountrySelected
                    // is not checked for null here.
                    if (!ExpenseSelected.Expenses[0].Location.Address.Equals(Adress) || ExpenseSelected.Expenses[0].Location.Country.Id != CountrySelected.Id)
                        return true;
                    else
                        return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Reports whether any expense field differs from the loaded values. It does not look at
        /// attendees or attachments. Summary and Remarks are compared with string.Equals, so a
        /// stored null is compared like any other value.
        /// </summary>
        private bool CheckIfHaveUpdates()
        {
            // The terms are joined with ||, so HourIsEqual and CheckChangesInLocation run only
            // when every earlier field is unchanged. Amount and Tip are compared exactly; both
            // setters round to two decimals, so typing 12.50 for a stored 12.5 is no change.
            if (!DateSelected.Equals(DateTime.ParseExact(ExpenseSelected.Expenses[0].Date, "yyyy-MM-dd", null)) || 
                ExpenseSelected.Expenses[0].Type.Id != ExpenseTypeSelected.Id || 
                !string.Equals(ExpenseSelected.Expenses[0].Summary, SummaryTXT) || 
                ExpenseSelected.Expenses[0].Amount != Amount || 
                ExpenseSelected.Expenses[0].Currency.Id != CurrSelected.Id || 
                ExpenseSelected.Expenses[0].Tip != Tip || 
                ExpenseSelected.Expenses[0].PaymentMethod.Id != PaymentSelected.Id || 
                !string.Equals(ExpenseSelected.Expenses[0].Remarks, Remarks) || !HourIsEqual() || 
                CheckChangesInLocation())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks a changed location first, then saves edits in a fixed order: attendees, then
        /// removed attachments, then new attachments, then the expense fields. Each step runs its
        /// own requests, so a failure in a later step leaves the earlier server changes in place.
        /// success only controls whether the success message is shown and the page closes.
        /// </summary>
        private async void PerformSaveButton()
        {
            // Ignored while the base view model reports busy, so a second tap cannot start a
            // second save.
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            // Editing is allowed only when no report is linked, or when the linked report has
            // status 39 or 21; any other report status shows an information alert and nothing is
            // saved.
            if (ExpenseSelected.Expenses[0].LinkedReport == null || 
                ExpenseSelected.Expenses[0].LinkedReport.Status.Id == 39 || 
                ExpenseSelected.Expenses[0].LinkedReport.Status.Id == 21)
            {
                // The expense itself must have one of three status ids; otherwise an alert says
                // its status does not allow changes.
                if (ExpenseSelected.Expenses[0].Status.Id == 1543 || 
                    ExpenseSelected.Expenses[0].Status.Id == 1545 || 
                    ExpenseSelected.Expenses[0].Status.Id == 1598)
                {
                    // An empty summary only raises the error flag and stops, with no alert.
                    // Whitespace passes this check and is later trimmed to "".
                    if (String.IsNullOrEmpty(SummaryTXT))
                    {
                        Error_NoSummary = true; return;
                    }

                    if (CurrentAttendeesList.Count > 0)
                    {
                        // Removes the user's own entry from the attendee list. This happens before
                        // later checks, so the entry stays removed even if the save stops. Unknown
                        // attendees have a null PersonId and never match.
                        var me = CurrentAttendeesList.Where(a => a.PersonId == IDEmployee).FirstOrDefault();
                        if (me != null)
                        {
                            CurrentAttendeesList.Remove(me);
                        }

                        // An unknown attendee requires non-empty Remarks, which is where the user
                        // describes them.
                        if (CurrentAttendeesList.Any(a => a.TypeId == (int)AttendeeType.Unknown) && string.IsNullOrEmpty(Remarks))
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.FillUnknownAttendeeInfo, AppResources.Ok);
                            return;
                        }
                    }

                    // A zero or negative amount shows FillAmount and nothing is sent.
                    if (Amount > 0)
                    {
                        /// Changes are successful?
                        bool success = true;
                        /// Location is filled if changed
                        bool checkLocation = true;

                        UserDialogs.Instance.ShowLoading(AppResources.Saving);
                        // Yields so the saving dialog is drawn before the first request.
                        await Task.Delay(50);

                        try
                        {
                            // Location validation runs only when some field changed, since
                            // CheckIfHaveUpdates includes CheckChangesInLocation.
                            if (CheckIfHaveUpdates())
                            {
                                if (CheckChangesInLocation())
                                {
                                    Error_NoCountry = false;
                                    // The location existed and the switch is now off, so an empty
                                    // location with zero coordinates is sent to clear it.
                                    if (LocationOnOff == true && SwitchLocation == false)
                                    {
                                        Locationii location = new Locationii
                                        {
                                            Address = "",
                                            City = "",
                                            CountryId = 0,
                                            Latitude = 0,
                                            Longitude = 0
                                        };
                                        EditedExpense.Location = location;
                                    }
                                    else
                                    {
                                        // A whitespace-only address counts as missing and stops
                                        // the save with FillLocation.
                                        if (!string.IsNullOrWhiteSpace(Adress))
                                        {
                                            if (CountrySelected != null)
                                            {
                                                // NewLocation is created in the SwitchLocation
                                                // setter when the user turns location on. For a
                                                // stored location that was only edited, it is
                                                // created here.
                                                NewLocation ??= new Locationii();
                                                NewLocation.Address = Adress;
                                                NewLocation.CountryId = CountrySelected.Id;

                                                // A typed address also needs to be confirmed. When
                                                // it is not, checkLocation is cleared but the
                                                // location below is still built and assigned; the
                                                // return after validation then stops the save.
                                                if (ManualLocation)
                                                {
                                                    if (!ConfirmedLocation)
                                                    {
                                                        checkLocation = false;
                                                        UserDialogs.Instance.HideLoading();
                                                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.ConfirmLocation, AppResources.Ok);
                                                    }

                                                    // Manual locations get this fixed city text,
                                                    // replacing any city from GPS or geocoding.
                                                    NewLocation.City = "no information about city";
                                                }

                                                // Coordinates are whatever GetLocation or
                                                // LoadLocationWithAdress last wrote into
                                                // NewLocation, or zero if neither ran.
                                                EditedExpense.Location = NewLocation;
                                            }
                                            else
                                            {
                                                // No country: the error flag is raised and the save
                                                // stops after the alert.
                                                Error_NoCountry = true;
                                                checkLocation = false;
                                                UserDialogs.Instance.HideLoading();
                                                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.FillCountry, AppResources.Ok);
                                            }
                                        }
                                        else
                                        {
                                            // No address: Error_NoAdress is raised and the save
                                            // stops after the alert.
                                            checkLocation = false;
                                            Error_NoAdress = true;
                                            UserDialogs.Instance.HideLoading();
                                            await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.FillLocation, AppResources.Ok);
                                        }
                                    }
                                }
                            }

                            // A location that failed validation stops the save before anything
                            // is sent.
                            if (!checkLocation)
                                return;

                            /// Attendee List
                            if (CurrentAttendeesList.Count > 0)
                            {
                                #region Recent

                                // Updates the recent lists before any attendee request, so they
                                // are saved even if the requests later fail.
                                SaveToFavoritesList();

                                #endregion

                                /// if previously were no attendee, send add request for all attendee list Added by User
                                if (ExpenseSelected.Expenses[0].Attendees == null)
                                {
                                    // The expense had no attendees before, so every current
                                    // attendee is posted, unknown ones with a null PersonId. A
                                    // failed post marks failure and the loop goes on with the
                                    // next.
                                    foreach (AttendeePersonInfo person in CurrentAttendeesList)
                                    {
                                        try
                                        {
                                            // Each request carries the current time with minute
                                            // precision as "yyyy-MM-dd HH:mm" in the invariant
                                            // culture, and the user id as modifier.
                                            if (await api.PostAttendee(
                                                person.TypeId, 
                                                person.PersonId, 
                                                DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), 
                                                ExpenseID, 
                                                UserID) == null)
                                            {
                                                success = false;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            success = false;
                                            Crashes.TrackError(ex, await SendDataToAppCenter());
                                            PopUpNoConnection newPopUp = new PopUpNoConnection(null, null, ex);
                                            await PopupNavigation.Instance.PushAsync(newPopUp);
                                        }
                                    }
                                }
                                else
                                {
                                    //unknown attendees check
                                    if (CurrentAttendeesList.Any(a => a.TypeId == (int)AttendeeType.Unknown) 
                                        || ExpenseSelected.Expenses[0].Attendees.Any(a => a.Type.Equals("Unknown")))
                                    {
                                        // Unknown attendees have no identity, so they are matched
                                        // by count. For example, 1 stored and 3 current gives two
                                        // posts; 3 stored and 1 current gives two deletes.
                                        int totalUnknownList = CurrentAttendeesList.Where(a => a.TypeId == (int)AttendeeType.Unknown).Count();
                                        int totalOldUnknownList = 0;
                                        if (ExpenseSelected.Expenses[0].Attendees != null)
                                        {
                                            // The stored list is known to be non-null in this
                                            // branch; the check only guards the count.
                                            totalOldUnknownList = ExpenseSelected.Expenses[0].Attendees.Where(a => a.Type.Equals("Unknown")).Count();
                                        }
                                        if (totalUnknownList != totalOldUnknownList)
                                        {
                                            if (totalUnknownList > totalOldUnknownList)
                                            {
                                                //add
                                                while(totalOldUnknownList < totalUnknownList)
                                                {
                                                    try
                                                    {
                                                        // Unknown attendees are posted with a null person
                                                        // id.
                                                        if (await api.PostAttendee((int)AttendeeType.Unknown, null, DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), ExpenseID, UserID) == null)
                                                        {
                                                            success = false;
                                                            // A null response stops adding; an exception is
                                                            // reported and the loop goes on.
                                                            break;
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        success = false;
                                                        Crashes.TrackError(ex, await SendDataToAppCenter());
                                                        PopUpNoConnection newPopUp = new PopUpNoConnection(null, null, ex);
                                                        await PopupNavigation.Instance.PushAsync(newPopUp);
                                                    }
                                                    // Counts each pass, successful or not, so the loop
                                                    // ends after the difference even when requests fail.
                                                    totalOldUnknownList++;
                                                }
                                            }
                                            else
                                            {
                                                //remove
                                                while (totalOldUnknownList > totalUnknownList)
                                                {
                                                    try
                                                    {
                                                        // Takes the first stored unknown attendee that is
                                                        // left. After a successful delete it is removed from
                                                        // ExpenseSelected, so the next pass finds a
                                                        // different one.
                                                        var search = ExpenseSelected.Expenses[0].Attendees.Where(a => a.Type.Equals("Unknown")).FirstOrDefault();
                                                        if (await api.DeleteAttendeeFromExpense(search.Id, DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), UserID) == null)
                                                        {
                                                            success = false;
                                                            break;
                                                        }
                                                        else
                                                            ExpenseSelected.Expenses[0].Attendees.Remove(search);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        success = false;
                                                        Crashes.TrackError(ex, await SendDataToAppCenter());
                                                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Error while deleting attendee, please contact support", AppResources.Ok);
                                                    }
                                                    // Counts down on every pass, including after an
                                                    // exception, so a failing delete cannot loop
                                                    // forever.
                                                    totalOldUnknownList--;
                                                }
                                            }
                                        }
                                    }

                                    // Known attendees are posted when their PersonId is not among
                                    // the stored known attendees' ids, where a missing person
                                    // counts as 0. Matching is by PersonId alone; the type id is
                                    // not compared.
                                    foreach (AttendeePersonInfo currAttendee in CurrentAttendeesList)
                                    {
                                        /// anyone from the current list is not "Unknown"
                                        if (currAttendee.TypeId != (int)AttendeeType.Unknown)
                                        {
                                            /// true if person does not exist in db
                                            bool addCurrAttendee = true;
                                            /// check if this attendee exist in db
                                            foreach (Attendee oldAttendee in ExpenseSelected.Expenses[0].Attendees)
                                            {
                                                /// old attendee is Employee, Customer or Supplier
                                                if (!oldAttendee.Type.Equals("Unknown"))
                                                {
                                                    /// person ID is equal to current person
                                                    if (currAttendee.PersonId == (oldAttendee.Person != null ? oldAttendee.Person.Id : 0))
                                                        addCurrAttendee = false;
                                                }
                                            }

                                            /// add not found attendee
                                            if (addCurrAttendee)
                                            {
                                                try
                                                {
                                                    // Posted with the attendee's own TypeId, so
                                                    // suppliers added on this page go out with the
                                                    // literal id 318.
                                                    if (await api.PostAttendee(
                                                        currAttendee.TypeId, 
                                                        currAttendee.PersonId, 
                                                        DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), 
                                                        ExpenseID, 
                                                        UserID) == null)
                                                    {
                                                        success = false; 
                                                        // Skips to the next attendee after a failure;
                                                        // success stays false.
                                                        continue;
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    success = false;
                                                    Crashes.TrackError(ex, await SendDataToAppCenter());
                                                    PopUpNoConnection newPopUp = new PopUpNoConnection(null, null, ex);
                                                    await PopupNavigation.Instance.PushAsync(newPopUp);
                                                    continue;
                                                }
                                            }
                                        }
                                    }

                                    /// remove stored known attendees that are no longer in the current list
                                    foreach (Attendee oldAttendee in ExpenseSelected.Expenses[0].Attendees)
                                    {
                                        // SearchIfHaveInNew is async void and is not awaited, so
                                        // its deletes may still run after the save goes on, and
                                        // its failures never change success.
                                        if (!oldAttendee.Type.Equals("Unknown"))
                                            SearchIfHaveInNew(oldAttendee);
                                    }
                                }
                            }
                            else
                            {
                                if (ExpenseSelected.Expenses[0].Attendees != null)
                                {
                                    // The current list is empty, so every stored attendee is
                                    // deleted; the first null response stops the loop.
                                    foreach (Attendee attendee in ExpenseSelected.Expenses[0].Attendees)
                                    {
                                        try
                                        {
                                            if (await api.DeleteAttendeeFromExpense(attendee.Id, DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), UserID) == null)
                                            {
                                                success = false;
                                                break;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            success = false;
                                            Crashes.TrackError(ex, await SendDataToAppCenter());
                                            await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Error while deleting attendee, please contact support", AppResources.Ok);
                                        }
                                    }
                                }
                            }

                            /// Attachments
                            if (ExpenseSelected.Expenses[0].Attachments != null)
                            {
                                // Stored attachments are matched to the current list by file name;
                                // those no longer there are deleted.
                                if (CurrentAttachmentsList.Count > 0)
                                {
                                    foreach (Models.Attachment attach in ExpenseSelected.Expenses[0].Attachments)
                                    {
                                        bool deleteDocument = true;
                                        foreach (AttachmentITEM currAttach in CurrentAttachmentsList)
                                        {
                                            // Exact, case-sensitive comparison of file names.
                                            if (currAttach.FileName.Equals(attach.FileName))
                                            {
                                                deleteDocument = false;
                                            }
                                        }

                                        if (deleteDocument)
                                        {
                                            try
                                            {
                                                if (await api.DeleteAttachmentFromExpense(attach.Id, DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), UserID) == null)
                                                {
                                                    success = false;
                                                    // A null response stops deleting the remaining
                                                    // stored attachments.
                                                    break;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                success = false;
                                                Crashes.TrackError(ex, await SendDataToAppCenter());
                                                await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Error while deleting attachment, please contact support", AppResources.Ok);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // The current list is empty, so every stored attachment is
                                    // deleted.
                                    foreach (Models.Attachment attach in ExpenseSelected.Expenses[0].Attachments)
                                    {
                                        try
                                        {
                                            if (await api.DeleteAttachmentFromExpense(attach.Id, DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), UserID) == null)
                                            {
                                                success = false;
                                                break;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            success = false;
                                            Crashes.TrackError(ex, await SendDataToAppCenter());
                                            await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Error while deleting attachment, please contact support", AppResources.Ok);
                                        }
                                    }
                                }
                            }

                            /// NEW IMAGES //
                            if (NewAttachmentsList.Count > 0)
                            {
                                // Each new file is uploaded with its type, path and name. Only
                                // PDFs carry bytes, staged by PerformGetAttach; images carry null
                                // FileBytes and are passed by path. A failed upload marks failure
                                // and the loop goes on.
                                foreach (AttachmentITEM doc in NewAttachmentsList)
                                {
                                    try
                                    {
                                        if (await api.PostAttachment(
                                            doc.TypeAttach, 
                                            doc.FilePath, 
                                            DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), 
                                            ExpenseID, 
                                            doc.FileName, 
                                            UserID.ToString(), 
                                            doc.FileBytes) == null)
                                        {
                                            success = false;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        success = false;
                                        Crashes.TrackError(ex, await SendDataToAppCenter());
                                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Error while sending attachment, please contact support.", AppResources.Ok);
                                    }
                                }
                            }

                            /// REALLY EDIT BUTTON
                            if (CheckIfHaveUpdates())
                            {
                                // The date goes out as "yyyy-MM-dd" and the time as "HH:mm:ss" in
                                // the invariant culture, the same forms that the load and
                                // HourIsEqual parse.
                                EditedExpense.Date = DateSelected.ToString("yyyy-MM-dd");
                                EditedExpense.TypeId = ExpenseTypeSelected.Id;
                                // Trim turns a whitespace-only summary into "", since only null or
                                // empty was rejected earlier.
                                EditedExpense.Summary = SummaryTXT.Trim();
                                EditedExpense.Amount = Amount;
                                EditedExpense.Tip = Tip;
                                EditedExpense.CurrencyId = CurrSelected.Id;
                                // Stores the chosen currency id in Preferences under
                                // "CurrSelected_Expenses".
                                Preferences.Set("CurrSelected_Expenses", CurrSelected.Id);
                                EditedExpense.PaymentMethodId = PaymentSelected.Id;
                                EditedExpense.Remarks = Remarks;
                                EditedExpense.ModificationDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                                EditedExpense.ModifierId = UserID;
                                EditedExpense.Time = HourSelected.ToString("HH:mm:ss", CultureInfo.InvariantCulture);

                                // EditedExpense.Location is set only when validation above
                                // assigned it.
                                if (await api.EditExpense(EditedExpense, ExpenseID) == null)
                                    success = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception outside the per-request catches stops the remaining
                            // steps; requests already sent stay on the server.
                            success = false;
                            Crashes.TrackError(ex, await SendDataToAppCenter());
                            PopUpNoConnection newPopUp = new PopUpNoConnection(null, null, ex);
                            await PopupNavigation.Instance.PushAsync(newPopUp);
                        }
                        finally
                        {
                            // Also runs after the validation return inside the try; checkLocation
                            // is then false, so no success message or navigation follows, and the
                            // failing branch has already shown its alert.
                            UserDialogs.Instance.HideLoading();
                            if (success == true && checkLocation == true)
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.SuccessEdited, AppResources.Ok);
                                // Takes the search page out of the stack before popping, so ".."
                                // returns past it.
                                RemovePageInStack();
                                await Shell.Current.GoToAsync("..");
                            }
                        }
                    }
                    else
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.FillAmount, AppResources.Ok);
                }
                else
                    await Application.Current.MainPage.DisplayAlert(AppResources.Information, AppResources.StatusInvalid_Expense, AppResources.Ok);
            }
            else
                await Application.Current.MainPage.DisplayAlert(AppResources.Information, AppResources.ExpenseHaveReportStatus_NotAllowChanges, AppResources.Ok);
        }

        /// <summary>
        /// Adds employee and customer attendees to the recent lists in Preferences. Suppliers and
        /// unknown attendees are not recorded. A list is written only when it grew during this
        /// call.
        /// </summary>
        private void SaveToFavoritesList()
        {
            // Starting sizes; a list that grows past them is written back. A list created here
            // starts at 0, so any entry added to it is written.
            int startEmployeeCount = 0;
            int startCostumerCount = 0;
            /// load list if is null
            if (CurrentAttendeesList.Any(x => x.TypeId == (int)AttendeeType.Employee))
            {
                if (Employees_RecentList == null)
                {
                    Employees_RecentList = new List<EmployeeITEM>();
                }
                else
                {
                    startEmployeeCount = Employees_RecentList.Count;
                }
            }
            if (CurrentAttendeesList.Any(x => x.TypeId == (int)AttendeeType.Customer))
            {
                if (Customers_RecentList == null)
                {
                    Customers_RecentList = new List<CostumerITEM>();
                }
                else
                {
                    startCostumerCount = Customers_RecentList.Count;
                }
            }

            foreach (AttendeePersonInfo attendee in CurrentAttendeesList)
            {
                if (attendee.TypeId == (int)AttendeeType.Employee)
                {
                    // Attendees are added only when the full list has been loaded; with
                    // EmployeesList null the employee entries are skipped.
                    if (EmployeesList != null)
                    {
                        if (!Employees_RecentList.Any(x => x.ID == attendee.PersonId))
                        {
                            // Single throws when the attendee is missing from EmployeesList or
                            // appears twice; customers use SingleOrDefault and skip missing
                            // entries.
                            EmployeeITEM emp = EmployeesList.Single(e => e.ID == attendee.PersonId);
                            // Cleared so the JSON written below carries no image source. The item
                            // is the same object as in EmployeesList, so that entry loses its
                            // photo too.
                            emp.PhotoSource = null;
                            Employees_RecentList.Add(emp);
                        }
                    }
                }
                else if (attendee.TypeId == (int)AttendeeType.Customer)
                {
                    if (CostumersList != null)
                    {
                        if (!Customers_RecentList.Any(x => x.ID == attendee.PersonId))
                        {
                            CostumerITEM emp = CostumersList.SingleOrDefault(c => c.ID == attendee.PersonId);
                            if (emp != null)
                                Customers_RecentList.Add(emp);
                        }
                    }
                }
            }

            // Saved only when new entries were added, so an unchanged list is not written again.
            if (Employees_RecentList != null && Employees_RecentList.Count > startEmployeeCount)
                Preferences.Set("recent_employees", JsonConvert.SerializeObject(Employees_RecentList));

            if (Customers_RecentList != null && Customers_RecentList.Count > startCostumerCount)
                Preferences.Set("recent_customers", JsonConvert.SerializeObject(Customers_RecentList));
        }

        //search in current list
        private async void SearchIfHaveInNew(Attendee old)
        {
            foreach (AttendeePersonInfo currentAttendee in CurrentAttendeesList)
            {
                // A stored attendee without a person counts as 0 and so matches any current entry
                // with PersonId 0, such as a customer or supplier loaded without a person.
                if ((old.Person != null ? old.Person.Id : 0) == currentAttendee.PersonId)
                    return;
            }

            try
            {
                // The response is not checked, so a delete the server refuses leaves no trace
                // here.
                await api.DeleteAttendeeFromExpense(old.Id, DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), UserID);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                PopUpNoConnection newPopUp = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(newPopUp);
            }
        }

        /// <summary>
        /// Returns to the previous page, asking first when CheckIfHaveUpdates reports unsaved field
        /// changes. It reads ExpenseSelected, so it needs a finished load. Attendee and attachment
        /// changes are not part of that check.
        /// </summary>
        public async void PerformBackButtonPressed()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            if (CheckIfHaveUpdates())
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    Message = AppResources.UnsavedData,
                    OkText = AppResources.Yes,
                    CancelText = AppResources.No,
                    Title = AppResources.Alert,
                    OnAction = async (confirmed) => 
                    {
                        if (confirmed)
                        {
                            // Set only when the page is actually left, in both paths.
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
        /// Applies the tip choice from the tip popup. The custom entry enables typing; a preset
        /// sets Tip = Amount * rate, so an amount of 23.40 at 15% gives 3.51. With an amount of 0 a
        /// preset leaves the tip unchanged.
        /// </summary>
        private async void PerformChosenTip()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            if (TipSelected!= null)
            {
                if (TipSelected.Value == 0 )
                {
                    TipEnable = true;
                }
                else
                {
                    TipEnable = false;
                    if (Amount > 0)
                    {
                        try
                        {
                            Tip = Amount * (TipSelected.Value);
                        }
                        catch(Exception ex)
                        {
                            Crashes.TrackError(ex, await SendDataToAppCenter());
                            await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                        }
                    }
                }
                // Setting TipIsVisible before PopTip = false keeps the PopTip setter from turning
                // the switch off again.
                TipIsVisible = true;
            }
            // With nothing selected, TipIsVisible stays as it was; if it is false, closing the
            // popup turns the tip switch off.
            PopTip = false;
        }

        /// <summary>
        /// Closing the tip popup while no tip is shown turns the tip switch off, which also clears
        /// the tip.
        /// </summary>
        public bool PopTip
        {
            get => _popTip;
            set
            {
                SetProperty(ref _popTip, value);
                // !TipIsVisible == true is the same as TipIsVisible being false.
                if (value == false && !TipIsVisible == true)
                    SwitchTip = false;
            }
        }

        /// <summary>
        /// Turning the switch on opens the tip popup, except during loading, when
        /// FirstTimeInstantiateTip only shows the loaded tip. Turning it off clears the selection
        /// and sets Tip to 0.
        /// </summary>
        public bool SwitchTip
        {
            get => _switchTip;
            set
            {
                SetProperty(ref _switchTip, value);

                if (value == true)
                {
                    LabelTipYesNo = AppResources.Yes;
                    if (FirstTimeInstantiateTip == false)
                        PopTip = true;
                    else
                        TipIsVisible = true;
                }
                else
                {
                    // Clearing TipSelected and Tip here also makes a later Amount change leave the
                    // tip alone.
                    LabelTipYesNo = AppResources.No;
                    TipEnable = false;
                    TipIsVisible = false;
                    TipSelected = null;
                    Tip = 0;
                }
            }
        }

        /// <summary>
        /// True while a tip is shown; PopTip reads it to decide whether closing the popup turns the
        /// switch off.
        /// </summary>
        public bool TipIsVisible
        {
            get => _tipIsVisible;
            set => SetProperty(ref _tipIsVisible, value);
        }

        /// <summary>
        /// True only for the custom tip; when false, the Amount setter keeps the preset tip in step
        /// with the amount.
        /// </summary>
        public bool TipEnable
        {
            get => _tipEnable;
            set => SetProperty(ref _tipEnable, value);
        }

        public TipModel TipSelected
        {
            get => _tipSelected;
            set => SetProperty(ref _tipSelected, value);
        }

        /// <summary>
        /// True only while a stored tip is being loaded.
        /// </summary>
        public bool FirstTimeInstantiateTip
        {
            get => _firstTimeInstantiateTip;
            set => SetProperty(ref _firstTimeInstantiateTip, value);
        }

        /// <summary>
        /// Rounds the stored value to two decimals, so 10.456 becomes 10.46. With a preset tip on,
        /// the tip follows: an amount of 20 at 15% gives 3. Setting 0 with a selection sets the tip
        /// to 0.
        /// </summary>
        public double Amount
        {
            get => _amount;
            set
            {
                SetProperty(ref _amount, Math.Round(value, 2));

                // Reads the rounded Amount, so the tip uses the stored value.
                if (SwitchTip && !TipEnable && Amount != 0 && TipSelected != null)
                {
                    try
                    {
                        Tip = Amount * (TipSelected.Value);
                    }
                    catch (Exception ex)
                    {
                        // The alert is not awaited and shows the exception text.
                        Application.Current.MainPage.DisplayAlert("Error", "Error: " + ex, "Ok");
                    }
                }
                else if(Amount == 0 && TipSelected != null)
                    Tip = 0;

                // Refreshes a visible converted amount with the cached rate. It uses value as
                // passed in, before the rounding applied above.
                if (ConversionIsVisible == true && value != 0 && CurrenciesRate != null)
                {
                    double converted = (Math.Round(value * CurrenciesRate.ConversionRate, 2));
                    AmountConverted = ConvertIsDecimalOrNot(converted) + " " + Preferences.Get("PrefCurrency", "EUR");
                }
            }
        }

        /// <summary>
        /// Rounded to two decimals like Amount, so a custom 3.333 is kept as 3.33.
        /// </summary>
        public double Tip 
        { 
            get => _tip; 
            set => SetProperty(ref _tip, Math.Round(value, 2));
        }

        /// <summary>
        /// Off clears the address, city and country and hides the fields. On either shows the
        /// loaded location (during loading) or starts a new one and asks about automatic location.
        /// </summary>
        public bool SwitchLocation
        {
            get => _switchLocation;
            set
            {
                SetProperty(ref _switchLocation, value);
                if (value == false)
                {
                    Adress = "";
                    City = "";
                    CountrySelected = null;
                    LocationVisible = false;
                }
                else
                {
                    /// is the first time its written 
                    if (!LocationFirstTime)
                    {
                        // A new NewLocation on each switch-on drops coordinates from an earlier
                        // attempt.
                        NewLocation = new Locationii();
                        AskAutomaticLocalization();
                    }
                    else
                        LocationVisible = true;
                }
            }
        }

        /// <summary>
        /// Asks whether to use GPS. Yes goes on to the GPS check; no shows the fields for typing
        /// and sets ManualLocation, which may show its one-time hint.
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
                    if(confirmed)
                        CheckLocationService();
                    else
                    {
                        LocationVisible = true;
                        ManualLocation = true;
                    }
                }
            });
        }

        /// <summary>
        /// Asks the platform GpsDependencyService whether GPS is on. When it is on, GetLocation
        /// runs. When it is off, the user can open settings, which also turns the location switch
        /// off so it must be turned on again, or cancel and type the address without ManualLocation
        /// being set.
        /// </summary>
        public void CheckLocationService()
        {
            IsGpsEnable = DependencyService.Get<IGpsDependencyService>().IsGpsEnable();
            if (!IsGpsEnable)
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
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                });
            }
            else
            {
                GetLocation();
            }
        }

        /// <summary>
        /// Reads the position with medium accuracy and a 25-second limit, reverse-geocodes it and
        /// fills Adress, CountrySelected and NewLocation from the first placemark. On failure the
        /// finally block turns the location switch off; on success it shows the fields.
        /// </summary>
        public async void GetLocation()
        {
            UserDialogs.Instance.ShowLoading(AppResources.GettingLocation);

            bool success = true;
            try
            {
                // Medium accuracy with a 25-second timeout for the single reading.
                var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(25));
                cts = new CancellationTokenSource();
                Location location = await Geolocation.GetLocationAsync(request, cts.Token);

                if (location != null)
                {
                    // Only the first placemark returned is used.
                    IEnumerable<Placemark> placemarks = await Geocoding.GetPlacemarksAsync(location);
                    Placemark placemark = placemarks?.FirstOrDefault();

                    if (placemark != null)
                    {
                        // Parts are appended only when present, each with its own separator. For
                        // example "Main St", "5", "1000", "Town", "County" and "Region" give "Main
                        // St, 5\n1000 - Town (County)\nRegion".
                        Adress = "";
                        if (!string.IsNullOrEmpty(placemark.Thoroughfare))
                        {
                            Adress = Adress + placemark.Thoroughfare + ", ";
                        }

                        if (!string.IsNullOrEmpty(placemark.SubThoroughfare))
                        {
                            Adress = Adress + placemark.SubThoroughfare + "\n";
                        }

                        if (!string.IsNullOrEmpty(placemark.PostalCode))
                        {
                            Adress = Adress + placemark.PostalCode + " - ";
                        }

                        if (!string.IsNullOrEmpty(placemark.Locality))
                        {
                            Adress = Adress + placemark.Locality;
                        }

                        if (!string.IsNullOrEmpty(placemark.SubAdminArea))
                        {
                            Adress = Adress + " (" + placemark.SubAdminArea + ")";
                        }

                        if (!string.IsNullOrEmpty(placemark.AdminArea))
                        {
                            Adress = Adress + "\n" + placemark.AdminArea;
                        }

                        // Matched by exact country code against the picker list; a code missing
                        // from it leaves CountrySelected null, which the save then reports as a
                        // missing country. Setting Adress and CountrySelected also clears
                        // ConfirmedLocation.
                        CountrySelected = CountriesList.Where(x => x.Code.Equals(placemark.CountryCode)).FirstOrDefault();

                        NewLocation.Latitude = location.Latitude;
                        NewLocation.Longitude = location.Longitude;
                        // The city comes from SubAdminArea, or a fixed text when the placemark has
                        // none.
                        if (placemark.SubAdminArea != null)
                        {
                            NewLocation.City = placemark.SubAdminArea;
                        }
                        else
                        {
                            NewLocation.City = "no information about city";
                        }
                    }
                    else
                    {
                        // No placemark: an alert is shown and the location switch is turned off.
                        await Application.Current.MainPage.DisplayAlert("", AppResources.LocationIsNull, AppResources.Ok);
                        SwitchLocation = false;
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("", AppResources.LocationIsNull, AppResources.Ok);
                    // No position: success is cleared so the finally block turns the location
                    // switch off.
                    success = false;
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                Crashes.TrackError(fnsEx, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                success = false;
            }
            catch (FeatureNotEnabledException fneEx)
            {
                Crashes.TrackError(fneEx, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.PermissionExceptions, AppResources.Ok);
                success = false;
            }
            catch (PermissionException pEx)
            {
                Crashes.TrackError(pEx, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.PermissionExceptions, AppResources.Ok);
                success = false;
            }
            catch (Exception ex)
            {
                // Other errors are tracked without the extra data that the typed catches attach.
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                success = false;
            }
            finally
            {
                // Runs on every path so the loading dialog never stays up after a GPS error.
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
        /// Started by the ConfirmedLocation setter. It forward-geocodes the address text, without
        /// the country, and writes the first result's coordinates into NewLocation. No result or an
        /// error shows an alert and sets ConfirmedLocation back to false.
        /// </summary>
        private async void LoadLocationWithAdress()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            // Yields so the loading dialog is drawn before geocoding starts.
            await Task.Delay(100);

            bool success = true;
            bool locationNull = false;
            try
            {
                // Only the first match is used; a null or empty result leaves location null.
                Location location = (await Geocoding.GetLocationsAsync(Adress))?.FirstOrDefault();
                if (location != null)
                {
                    NewLocation.Longitude = location.Longitude;
                    NewLocation.Latitude = location.Latitude;
                }
                else
                {
                    locationNull = true;
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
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

                // No match is reported differently from an error, but both clear the confirmation,
                // so the save keeps asking for it.
                if (locationNull)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_ConfirmingLocation, AppResources.Ok);
                    ConfirmedLocation = false;
                }

                if (!success)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Error loading location, please try again... if persists, contact support. ", AppResources.Ok);
                    ConfirmedLocation = false;
                }
            }
        }
        
        /// <summary>
        /// Offers to open the typed address in the device's map app; it needs both an address and a
        /// country.
        /// </summary>
        private void PerformOpenMap()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            if (!string.IsNullOrEmpty(Adress) && CountrySelected!= null)
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    Message = AppResources.Expenses_OpenLocation,
                    OkText = AppResources.Yes,
                    CancelText = AppResources.No,
                    OnAction = (confirmed) => 
                    { 
                        if (confirmed)
                            ShowMap(); 
                    }

                });
            }
            else
            {
                // The alert is not awaited, so the method returns while it is showing.
                Application.Current.MainPage.DisplayAlert("", AppResources.Expenses_FillLocation, AppResources.Ok);
            }
        }

        /// <summary>
        /// Builds a placemark with only the country name and the address text as street and hands
        /// it to Xamarin.Essentials to open in the map app.
        /// </summary>
        private async void ShowMap()
        {
            Placemark placemark = new Placemark()
            {
                CountryName = CountrySelected.Name,
                Thoroughfare = Adress
            };

            try
            {
                await placemark.OpenMapsAsync();
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Error connecting with map service, please contact support", AppResources.Ok);
            }
        }

        /// <summary>
        /// Created on first use and reused afterwards, like the other lazily built commands.
        /// </summary>
        public ICommand DeleteButton => deleteButton ??= new Command(PerformDeleteButton);

        /// <summary>
        /// Offers to delete the expense, but only when no report is linked. The save is stricter
        /// about the expense status but looser about linked reports, since it accepts two report
        /// statuses.
        /// </summary>
        private async void PerformDeleteButton()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            if (ExpenseSelected.Expenses[0].LinkedReport == null)
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    Message = AppResources.DeleteExpense,
                    OkText = AppResources.Yes,
                    CancelText = AppResources.No,
                    Title = AppResources.Delete,
                    OnAction = (confirmed) => { if (confirmed) DeleteExpense(); },
                });
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("", AppResources.CantRemoveExpense_AssociatedReport, AppResources.Ok);
            }
        }

        /// <summary>
        /// Deletes the expense on the server. A false result without an exception only hides the
        /// loading dialog, with no message.
        /// </summary>
        private async void DeleteExpense()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Deleting);

            bool success = false;
            try
            {
                success = await api.DeleteExpense(this.ExpenseID);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                PopUpNoConnection newPopUp = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(newPopUp);
            }
            finally
            {
                // On success the search page is taken out of the stack before going back, as after
                // a save.
                if (success)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.SuccessDeleted, AppResources.Ok);
                    RemovePageInStack();
                    UserDialogs.Instance.HideLoading();

                    await Shell.Current.GoToAsync("..");
                }
                else
                    UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Offers the four attendee kinds. The first three open selection popups; unknown adds a
        /// placeholder at once.
        /// </summary>
        private void PerformAddAttendee()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            UserDialogs.Instance.ActionSheet(new ActionSheetConfig()
                .SetTitle(AppResources.ChooseType)
                .Add(AppResources.Employee, () => GetEmployees())
                .Add(AppResources.Customer, () => GetCustomers())
                .Add(AppResources.Supplier, () => GetSuppliers())
                .Add(AppResources.Unknown, async () => await AddUnknownAttendee())
                .SetCancel(AppResources.Cancel));
        }

        /// <summary>
        /// Prefers the recent employees from Preferences. Only when there are none is the full list
        /// fetched, and only once, since EmployeesList is kept. With recents present, a swipe hint
        /// is shown until the user chooses not to see it again, and the popup gets the recents with
        /// EmployeesList possibly still null.
        /// </summary>
        private async void GetEmployees()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);

            if(Employees_RecentList == null)
                GetRecent_Employees();

            if (Employees_RecentList == null)
            {
                if (EmployeesList == null)
                  {
                    try
                    {
                        // Only active employees are requested; the response is turned into
                        // EmployeesList in the finally block.
                        AllEmployees = await api.GetEmployees(null, null, true);
                    }
                    catch (Exception ex)
                    {
                        PopUpNoConnection newPopUp = new PopUpNoConnection(null, null, ex);
                        await PopupNavigation.Instance.PushAsync(newPopUp);
                        Crashes.TrackError(ex, await SendDataToAppCenter());
                    }
                    finally
                    {
                        if (AllEmployees != null)
                        {
                            EmployeesList = new List<EmployeeITEM>();
                            foreach (ListActive employee in AllEmployees.ListActive)
                            {
                                // The user does not appear in the choice list.
                                if (employee.Id != IDEmployee)
                                {
                                    // Uses DisplayName when set, otherwise first and last name.
                                    // The initials take the first letter of each name, which needs
                                    // both to be non-empty.
                                    EmployeesList.Add(new EmployeeITEM()
                                    {
                                        ID = employee.Id,
                                        Name = String.IsNullOrEmpty(employee.DisplayName) ? employee.FirstName + " " + employee.LastName : employee.DisplayName,
                                        Plant = employee.Location,
                                        NameAbbreviation = employee.FirstName.Substring(0, 1) + employee.LastName.Substring(0, 1),
                                        Code = employee.Code,
                                        PhotoSource = new UriImageSource
                                        {
                                            Uri = new Uri("https://api.company.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/" + employee.Code + ".png"),
                                            CacheValidity = new TimeSpan(1, 0, 0)
                                        }
                                    });

                                }
                            }
                        }
                        else
                            UserDialogs.Instance.HideLoading();
                    }
                }
            }
            else if (!Preferences.Get("Info_SwipeAttendee", false))
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    Message = AppResources.Info_swipeRecents,
                    OkText = AppResources.Ok,
                    CancelText = AppResources.DontShowAgain,
                    Title = AppResources.Information,
                    OnAction = (confirmed) => { if (confirmed != true) Preferences.Set("Info_SwipeAttendee", true); },
                });
            }
            
            if (Employees_RecentList != null || EmployeesList != null)
            {
                // The popup gets CurrentAttendeesList itself, so attendees it adds go straight
                // into the list shown here.
                PopUpToSelectEmployee pop = new PopUpToSelectEmployee(EmployeesList, CurrentAttendeesList, Employees_RecentList, IDEmployee, true);
                await PopupNavigation.Instance.PushAsync(pop);
                // Loading is hidden after the popup opens; when no list exists it was already
                // hidden in the finally block.
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Reads the recent employees stored as JSON. A missing key leaves the list null, so the
        /// next GetEmployees reads Preferences again.
        /// </summary>
        private void GetRecent_Employees()
        {
            string recent_employees = Preferences.Get("recent_employees", default(string));
            Employees_RecentList = recent_employees != null ? JsonConvert.DeserializeObject<List<EmployeeITEM>>(recent_employees) : null;
        }

        /// <summary>
        /// Same flow as GetEmployees for customers: recents first, and the full contact list
        /// fetched once only when there are no recents.
        /// </summary>
        private async void GetCustomers()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);

            if (Customers_RecentList == null)
                GetRecent_Customers();

            if (Customers_RecentList == null)
            {
                if (CostumersList == null)
                  {
                    try
                    {
                        AllCostumers = await api.GetCostumers(null);

                    }
                    catch (Exception ex)
                    {
                        PopUpNoConnection newPopUp = new PopUpNoConnection(null, null, ex);
                        await PopupNavigation.Instance.PushAsync(newPopUp);
                        Crashes.TrackError(ex, await SendDataToAppCenter());
                    }
                    finally
                    {
                        if (AllCostumers != null)
                        {
                            CostumersList = new List<CostumerITEM>();
                            foreach (Models.Contact contact in AllCostumers.Contacts)
                            {
                                // Inactive is a string here, and only the exact text "false"
                                // counts as active.
                                if (contact.Inactive.Equals("false"))
                                {
                                    // Missing name parts become empty strings, so the name still
                                    // holds the space between them and the initials may have only
                                    // one letter.
                                    CostumersList.Add(new CostumerITEM()
                                    {
                                        ID = contact.Id,
                                        Name = (!string.IsNullOrEmpty(contact.FirstName) ? contact.FirstName : string.Empty) + " " + (!string.IsNullOrEmpty(contact.LastName) ? contact.LastName : string.Empty),
                                        Plant = contact.Plant,
                                        Group = contact.Group,
                                        NameAbbreviation = (!string.IsNullOrEmpty(contact.FirstName) ? contact.FirstName.Substring(0, 1) : string.Empty) + (!string.IsNullOrEmpty(contact.LastName) ? contact.LastName.Substring(0, 1) : string.Empty)
                                    });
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
            else if (!Preferences.Get("Info_SwipeAttendee", false))
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    Message = AppResources.Info_swipeRecents,
                    OkText = AppResources.Ok,
                    CancelText = AppResources.DontShowAgain,
                    Title = AppResources.Information,
                    OnAction = (confirmed) => { if (confirmed != true) Preferences.Set("Info_SwipeAttendee", true); },
                });
            }

            if (Customers_RecentList != null || CostumersList != null)
            {
                // The popup gets CurrentAttendeesList itself and adds selections to it.
                PopUpToSelectCostumer pop = new PopUpToSelectCostumer(CostumersList, CurrentAttendeesList, Customers_RecentList);
                await PopupNavigation.Instance.PushAsync(pop);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Reads the recent customers stored as JSON; a missing key leaves the list null.
        /// </summary>
        private void GetRecent_Customers()
        {
            string recent_customers = Preferences.Get("recent_customers", default(string));
            Customers_RecentList = recent_customers != null ? JsonConvert.DeserializeObject<List<CostumerITEM>>(recent_customers) : null;
        }
        
        /// <summary>
        /// Suppliers have no recent list. They are fetched once, filtered to active ones and sorted
        /// by name, and later calls reuse SuppliersList.
        /// </summary>
        private async void GetSuppliers()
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
                    PopUpNoConnection newPopUp = new PopUpNoConnection(null, null, ex);
                    await PopupNavigation.Instance.PushAsync(newPopUp);
                    Crashes.TrackError(ex, await SendDataToAppCenter());
                }
                finally
                {
                    if (SuppliersFirstList != null)
                    {
                        List<CostumerITEM> suppliers = new List<CostumerITEM>();
                        foreach (Models.Contact suppliersItem in SuppliersFirstList.Suppliers)
                        {
                            // Same string test as for customers: only the exact text "false"
                            // counts as active.
                            if (suppliersItem.Inactive.Equals("false"))
                            {
                                suppliers.Add(new CostumerITEM
                                {
                                    ID = suppliersItem.Id,
                                    Name = (!string.IsNullOrEmpty(suppliersItem.FirstName) ? suppliersItem.FirstName : string.Empty) + " " + (!string.IsNullOrEmpty(suppliersItem.LastName) ? suppliersItem.LastName : string.Empty),
                                    Plant = suppliersItem.Plant,
                                    Department = suppliersItem.Department,
                                    Group = suppliersItem.Group,
                                    NameAbbreviation = (!string.IsNullOrEmpty(suppliersItem.FirstName) ? suppliersItem.FirstName.Substring(0, 1) : string.Empty) + (!string.IsNullOrEmpty(suppliersItem.LastName) ? suppliersItem.LastName.Substring(0, 1) : string.Empty)
                                });
                            }
                        }
                        // Sorted by the built name, so entries without a first name, which start
                        // with a space, sort first.
                        SuppliersList = new List<CostumerITEM>(suppliers.OrderBy(s => s.Name));
                    }
                    else
                        UserDialogs.Instance.HideLoading();
                    }
             }

            if (SuppliersList != null)
            {
                // The popup gets CurrentAttendeesList itself along with UserPlantLocation.
                PopUpToSelectSupplier pop = new PopUpToSelectSupplier(SuppliersList, CurrentAttendeesList, UserPlantLocation);
                await PopupNavigation.Instance.PushAsync(pop);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Adds an unknown attendee with a null PersonId, then reminds the user to describe it; the
        /// save rejects unknown attendees while Remarks is empty.
        /// </summary>
        private async Task AddUnknownAttendee()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            // Two short waits keep the loading dialog up around the add.
            await Task.Delay(450);
            CurrentAttendeesList.Add(new AttendeePersonInfo
            {
                PersonId = null,
                TypeId = (int)AttendeeType.Unknown,
                Name = AppResources.Other + " ("+AppResources.Unknown+")",
                ImageSource = "ic_userDefault.png",
                BackgroundColor = Color.DarkGray
            });
            await Task.Delay(450);
            UserDialogs.Instance.HideLoading();

            await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.FillUnknownAttendeeInfo, AppResources.Ok);
        }

        /// <summary>
        /// Removes an attendee from the local list after confirmation; the server changes only when
        /// the save runs.
        /// </summary>
        public void PerformRemoveAttendee(AttendeePersonInfo person)
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            UserDialogs.Instance.Confirm(new ConfirmConfig 
            { 
                Message = AppResources.Remove + " " + person.Name + " " + AppResources.FromList,
                OkText = AppResources.Yes,
                CancelText = AppResources.No,
                Title = AppResources.Remove,
                OnAction = (confirmed) => 
                { 
                    if (confirmed == true) 
                        CurrentAttendeesList.Remove(person);
                } 
            });
        }

        /// <summary>
        /// Downloads a stored attachment by its id from the API base URL and opens it with the PDF
        /// plugin, which saves it under its file name and shows it in the app.
        /// </summary>
        private async Task LoadAndOpenPDF(AttachmentITEM document)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                var client = api.GetClient();

                string url = api.GetURLString() + string.Format("Accounting/Employees/Expenses/Attachments?IdAttachment={0}", document.ID);

                Stream stream = await client.GetStreamAsync(url);
                // A stream that cannot be read shows the generic error alert.
                if (stream.CanRead)
                {
                    using var memoryStream = new MemoryStream();
                    // The response is copied into memory first, since the plugin takes a
                    // MemoryStream.
                    await stream.CopyToAsync(memoryStream);

                    await CrossXamarinFormsSaveOpenPDFPackage.Current.SaveAndView(document.FileName, "application/pdf", memoryStream, PDFOpenContext.InApp);
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                PopUpNoConnection newPopUp = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(newPopUp);
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Opens a newly staged PDF from its local FilePath after confirmation; stored PDFs go
        /// through LoadAndOpenPDF instead.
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
                        await OpenPDFViewer(attach);
                }
            });
        }

        /// <summary>
        /// Reads the local file into memory and opens it with the PDF plugin. Any error, such as a
        /// missing file, shows an alert.
        /// </summary>
        private async Task OpenPDFViewer(AttachmentITEM attach)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(100);
                var fileStream = File.OpenRead(attach.FilePath);

                using var memoryStream = new MemoryStream();
                await fileStream.CopyToAsync(memoryStream);

                await CrossXamarinFormsSaveOpenPDFPackage.Current.SaveAndView(attach.FileName, "application/pdf", memoryStream, PDFOpenContext.InApp);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Some error occurred trying open pdf, please contact support", AppResources.Ok);
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Lets the user pick one PDF. The file is read into PDFBytes in full, its path and name
        /// are staged for PerformGetAttach, and the preview shows a PDF icon.
        /// </summary>
        private async void PerformPickFile()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            // Per-platform type filters: a uniform type identifier on iOS and a MIME type on
            // Android.
            PickOptions options = new PickOptions
            {
                PickerTitle = AppResources.SelectPDF,
                FileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                    {
                        { DevicePlatform.iOS, new[] { "com.adobe.pdf" } },
                        { DevicePlatform.Android, new[] { "application/pdf" } }
                    })
            };

            try
            {
                FileResult file = await FilePicker.PickAsync(options);
                // Null means the picker was closed without a choice; the finally block still runs.
                if (file == null)
                    return;

                // A file with any other ContentType is ignored and nothing is staged.
                if(file.ContentType == "application/pdf")
                {
                    UserDialogs.Instance.ShowLoading(AppResources.Loading);
                    await Task.Delay(200);

                    PDFBytes = File.ReadAllBytes(file.FullPath);
                    StringOfPathFile = file.FullPath;
                    StringOfPathName = file.FileName;

                    SourceImage = "pdf_image.png";
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                // Image cropping does not apply to PDFs, so the edit button is hidden.
                if (EditIsVisible)
                    EditIsVisible = false;

                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Sends the staged file to this view model's own subscription, which adds it to
        /// NewAttachmentsList unless the same path is already there. With no staged file an alert
        /// is shown and the popup stays open; otherwise the popup is closed.
        /// </summary>
        public async void PerformGetAttach()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            bool error = false;
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(200);

            try
            {
                if (!string.IsNullOrEmpty(StringOfPathFile))
                {
                    // TypeAttach 1570 gets the receipt label and any other value the invoice
                    // label, as in the load.
                    if (TypeAttach == 1570)
                    {
                        // Bytes go along only when the staged path ends in ".pdf"; images are sent
                        // by path alone.
                        MessagingCenter.Send<AttachmentITEM>(new AttachmentITEM
                        {
                            FilePath = StringOfPathFile,
                            TypeAttach = TypeAttach,
                            TypeString = AppResources.Receipt,
                            FileName = StringOfPathName,
                            FileBytes = StringOfPathFile.EndsWith(".pdf") ? PDFBytes : null
                        }, "ReadAttachmentSelectedEDITPage");
                    }
                    else
                    {
                        MessagingCenter.Send<AttachmentITEM>(new AttachmentITEM
                        {
                            FilePath = StringOfPathFile,
                            TypeAttach = TypeAttach,
                            TypeString = AppResources.Invoice,
                            FileName = StringOfPathName,
                            FileBytes = StringOfPathFile.EndsWith(".pdf") ? PDFBytes : null
                        }, "ReadAttachmentSelectedEDITPage");
                    }
                }
                else
                {
                    error = true;
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.NoPhoto, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error loading photo, please contact support", "Ok");
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                // Also closes the popup after an exception, since only a missing file sets error.
                if(!error)
                    await PopupNavigation.Instance.PopAsync();
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Clears the staged name, preview and PDF bytes, then opens the popup for picking an
        /// attachment.
        /// </summary>
        private async void PerformAddAttachments()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            StringOfPathName = null;
            SourceImage = "empty.jpg";
            PDFBytes = null;
            
            PopUpToPickImageEDIT PopPickImg = new PopUpToPickImageEDIT();
            await PopupNavigation.Instance.PushAsync(PopPickImg);
        }

        /// <summary>
        /// Explains the crop button after a photo is taken or picked, with a 250 ms vibration,
        /// until the user chooses not to see it again.
        /// </summary>
        public void CheckEditIsExplained()
        {
            if (!Preferences.Get("CropAlert", false))
            {
                Vibration.Vibrate(250);
                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    Message = AppResources.EditInfo,
                    OkText = AppResources.Ok,
                    CancelText = AppResources.DontShowAgain,
                    Title = AppResources.Information,
                    OnAction = (confirmed) => 
                    {
                        if(confirmed != true) 
                            Preferences.Set("CropAlert", true); 
                    } 
                });
            }
        }

        /// <summary>
        /// Take picture using the camera
        /// </summary>
        async Task TakePhotoAsync()
        {
            try
            {
                // Null when the user closes the camera without a photo. The photo is copied into
                // the cache before its path is used for the preview.
                FileResult photo = await MediaPicker.CapturePhotoAsync();
                if (photo != null)
                {
                    await LoadPhotoAsync(photo);
                    UserDialogs.Instance.ShowLoading(AppResources.Loading);
                    await Task.Delay(200);
                    SourceImage = StringOfPathFile;
                    UserDialogs.Instance.HideLoading();

                    // The crop hint and the edit button follow each new photo.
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
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
        }

        /// <summary>
        /// Get photo from the device picture
        /// </summary>
        async Task PickImageAsync()
        {
            try
            {
                // Same flow as TakePhotoAsync, with a photo from the gallery.
                FileResult photo = await MediaPicker.PickPhotoAsync();
                if (photo != null)
                {
                    await LoadPhotoAsync(photo);
                    UserDialogs.Instance.ShowLoading(AppResources.Loading);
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
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
        }

        /// <summary>
        /// Write the image in the disk
        /// </summary>
        async Task LoadPhotoAsync(FileResult photo)
        {
            // Copies the photo into the app cache under a time-based name and stages that path and
            // name. The extension comes from the last four characters of the source path: "a.jpg"
            // gives ".jpg", while "a.jpeg" gives "jpeg", which gets a dot added.
            string name = GetDateString(DateTime.Now);
            var end = photo.FullPath.Substring(photo.FullPath.Length - 4);
            if (string.Equals(end, "jpeg"))
            {
                name += "." + end;
            }
            else
                name += end;

            // FileSystem.CacheDirectory is the app's cache folder in Xamarin.Essentials.
            string newFile = Path.Combine(FileSystem.CacheDirectory, name);

            using Stream stream = await photo.OpenReadAsync();
            using FileStream newStream = File.OpenWrite(newFile);
            await stream.CopyToAsync(newStream);

            // Staged for PerformGetAttach; the StringOfPathFile setter also hides the edit button
            // only when the value is null.
            StringOfPathFile = newFile;
            StringOfPathName = name;
        }

        public string GetDateString(DateTime today)
        {
            // Joins year, month, day, hour, minute and second without zero padding: month 3, day 5
            // at 9:07:03 gives "35973" after the year.
            return "IMG_" + today.Year.ToString() + today.Month.ToString() + today.Day.ToString() + today.Hour.ToString() + today.Minute.ToString() + today.Second.ToString();
        }

        /// <summary>
        /// Bytes of the staged PDF; PerformAddAttachments clears them before each new pick.
        /// </summary>
        public byte[] PDFBytes { get => _PDFBytes; set => SetProperty(ref _PDFBytes, value); }

        /// <summary>
        /// Crops the staged image on the UI thread and stages the cropped file instead.
        /// BeginInvokeOnMainThread returns at once, so the loading dialog is hidden before cropping
        /// finishes.
        /// </summary>
        public async void PerformEditImage()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            if (EditIsVisible)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(200);
                if (StringOfPathFile != null)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Controls.ImageCropper.ImageCropper.Current.Crop(new Controls.ImageCropper.CropSettings
                        {
                            CropShape = Controls.ImageCropper.CropSettings.CropShapeType.Rectangle
                        }, StringOfPathFile).ContinueWith(t =>
                        {
                            // A failed crop leaves the staged image unchanged.
                            if (t.IsFaulted)
                            {
                                // Reading Exception marks the task's error as observed, so it is
                                // not raised as unobserved later.
                                _ = t.Exception;
                            }
                            else if (!t.IsCanceled && t.IsCompleted)
                            {
                                // t.Result is the path of the cropped file; the name gets the same
                                // extension rule as in LoadPhotoAsync.
                                FileResult croppedImage = new FileResult(t.Result);
                                string newImageName = GetDateString(DateTime.Now);
                                var end = croppedImage.FullPath.Substring(croppedImage.FullPath.Length - 4);
                                if (string.Equals(end, "jpeg"))
                                {
                                    newImageName += "." + end;
                                }
                                else
                                    newImageName += end;

                                SourceImage = croppedImage.FullPath;
                                StringOfPathFile = croppedImage.FullPath;
                                StringOfPathName = newImageName;
                            }
                        }); ;
                    });
                }
                else
                    await Application.Current.MainPage.DisplayAlert("Error", AppResources.NoPhoto, "Ok");
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Shows an attachment: images in PopUpAttachment, PDFs after confirmation through
        /// LoadAndOpenPDF, which downloads by attachment id.
        /// </summary>
        public async void PerformPopUpToWatchAttach(AttachmentITEM attach)
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            if (attach != null)
            {
                if(attach.IsImage)
                {
                    PopUpAttachment pop = new PopUpAttachment(attach.ImageSource, attach.ID, attach.TypeString, attach.FileName, true, false);
                    await PopupNavigation.Instance.PushAsync(pop);
                }
                else
                {
                    UserDialogs.Instance.Confirm(new ConfirmConfig
                    {
                        Message = AppResources.OpenConnDocument + ": " + attach.FileName + " ?",
                        OkText = AppResources.Yes,
                        CancelText = AppResources.No,
                        OnAction = async (confirmed) =>
                        {
                            if (confirmed)
                                await LoadAndOpenPDF(attach);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Removes an attachment from the matching list after confirmation. A null FilePath marks a
        /// stored attachment, which the save then deletes on the server; a local path marks a new
        /// one that is simply not uploaded.
        /// </summary>
        public void PerformRemoveAttachment(AttachmentITEM attach)
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            if (attach.FilePath == null)
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig 
                { 
                    Message = AppResources.YouWantRemove + " " + attach.TypeString + " " + AppResources.FromExpense,
                    OkText = AppResources.Yes,
                    CancelText = AppResources.No,
                    Title = AppResources.Remove,
                    OnAction = (confirmed) => 
                    { 
                        if (confirmed == true) 
                            CurrentAttachmentsList.Remove(attach); 
                    } 
                });
            }
            else
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig
                { 
                    Message = AppResources.YouWantRemove + " " + attach.TypeString + " " + AppResources.FromExpense, 
                    OkText = AppResources.Yes, 
                    CancelText = AppResources.No, 
                    Title = AppResources.Remove, 
                    OnAction = (confirmed) => 
                    {
                        if (confirmed == true)
                            NewAttachmentsList.Remove(attach);
                    } 
                });
            }
        }

        /// <summary>
        /// Stored attachments; LoadExpensePicked replaces the whole collection on every load.
        /// </summary>
        public ObservableCollection<AttachmentITEM> CurrentAttachmentsList { get => _currAttachmentsList; set => SetProperty(ref _currAttachmentsList, value); }
        /// <summary>
        /// Staged new attachments; only the MessagingCenter handler in the constructor adds to it.
        /// </summary>
        public ObservableCollection<AttachmentITEM> NewAttachmentsList { get => _newAttachmentsList; set => SetProperty(ref _newAttachmentsList, value); }

        /// <summary>
        /// Built on first access and reused, as are the commands below.
        /// </summary>
        public ICommand AddAttachments
        {
            get
            {
                if (_addAttachments == null)
                {
                    _addAttachments = new Command(PerformAddAttachments);
                }

                return _addAttachments;
            }
        }

        public ICommand GetAttach
        {
            get
            {
                if (_getAttach == null)
                {
                    _getAttach = new Command(PerformGetAttach);
                }

                return _getAttach;
            }
        }

        /// <summary>
        /// Attachment type sent with the next staged file; set through ReceiptIsSelected.
        /// </summary>
        public int TypeAttach { get => _typeAttach; set => SetProperty(ref _typeAttach, value); }

        public ICommand PickImage
        {
            get
            {
                if (_pickImage == null)
                {
                    _pickImage = new Command(PerformPickImage);
                }

                return _pickImage;
            }
        }

        public ICommand TakePicture
        {
            get
            {
                if (_takepicture == null)
                {
                    _takepicture = new Command(PerformTakePicture);
                }

                return _takepicture;
            }
        }

        /// <summary>
        /// The staging popup's preview: a file path for photos, the PDF icon for PDFs, "empty.jpg"
        /// when nothing is staged.
        /// </summary>
        public ImageSource SourceImage { get => _sourceimage; set => SetProperty(ref _sourceimage, value); }

        public async void PerformTakePicture()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            await TakePhotoAsync();
        }

        /// <summary>
        /// Closes the top popup; the command parameter is not used.
        /// </summary>
        private async void PerformClosePop(Object obj)
        {
            await PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// Controls whether the crop button is shown; photos turn it on, PDFs and a null path turn
        /// it off.
        /// </summary>
        public bool EditIsVisible { get => _editIsVisible; set => SetProperty(ref _editIsVisible, value); }

        /// <summary>
        /// The path of the staged file; setting null also hides the crop button.
        /// </summary>
        public string StringOfPathFile
        {
            get => _stringOfPathFile;
            set
            {
                SetProperty(ref _stringOfPathFile, value);
                if (value == null)
                    EditIsVisible = false;
            }
        }

        public string StringOfPathName { get => _stringOfPathName; set => SetProperty(ref _stringOfPathName, value); }

        public async void PerformPickImage()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            await PickImageAsync();
        }
        /// <summary>
        /// Switches the attachment type between 1570 and 1571. The load uses the same ids to label
        /// receipts and invoices.
        /// </summary>
        public bool ReceiptIsSelected
        {
            get => _receiptSelected;
            set
            {
                SetProperty(ref _receiptSelected, value);
                if (value)
                {
                    TypeAttach = 1570;
                }
                else
                    TypeAttach = 1571;
            }
        }

        /// <summary>
        /// Bound to the tip popup's choice.
        /// </summary>
        public ICommand ChosenTip => chosenTip ??= new Command(PerformChosenTip);

        public bool Error_NoAmmount
        {
            get => _error_NoAmmount;
            set => SetProperty(ref _error_NoAmmount, value);
        }

        public bool Error_NoSummary
        {
            get => _error_NoSummary;
            set => SetProperty(ref _error_NoSummary, value);
        }

        public bool HideWhenLocationIsTrue
        {
            get => _hideWhenLocationIsTrue;
            set => SetProperty(ref _hideWhenLocationIsTrue, value);
        }

        /// <summary>
        /// Mirrors its value into HideWhenLocationIsTrue, so both views update together.
        /// </summary>
        public bool LocationVisible
        {
            get => _locationVisible;
            set
            {
                SetProperty(ref _locationVisible, value);
                HideWhenLocationIsTrue = value;
            }
        }

        /// <summary>
        /// Also switches the toggle title between the show and hide texts.
        /// </summary>
        public bool ConversionIsVisible
        {
            get => _conversionIsVisible;
            set
            {
                SetProperty(ref _conversionIsVisible, value);
                if (value == true)
                    TitleConversion = AppResources.HideConversion;
                else
                    TitleConversion = AppResources.ShowConversion;
            }
        }

        public string TitleConversion { get => _titleConversion; set => SetProperty(ref _titleConversion, value); }

        public bool Error_NoCountry
        {
            get => _error_NoCountry;
            set => SetProperty(ref _error_NoCountry, value);
        }

        public ICommand OpenMap => openMap ??= new Command(PerformOpenMap);

        /// <summary>
        /// Closing the tip popup goes through PopTip, which turns the switch off when no tip is
        /// shown.
        /// </summary>
        public ICommand ClosePopTip => closePopTip ??= new Command(PerformClosePopTip);

        private void PerformClosePopTip()
        {
            PopTip = false;
        }

        public bool LocationFirstTime
        {
            get => _locationFirstTime;
            set => SetProperty(ref _locationFirstTime, value);
        }

        public DateTime DateSelected { get => _dateSelected;  set => SetProperty(ref _dateSelected, value); }

        public DateTime HourSelected { get => _hourSelected; set => SetProperty(ref _hourSelected, value); }

        public ObservableCollection<AttendeePersonInfo> CurrentAttendeesList { get => _currentAttendeesList; set => SetProperty(ref _currentAttendeesList, value); }

        public ObservableCollection<EnumeratedItem> ExpenseTypesList { get => _expensetypesList; set => SetProperty(ref _expensetypesList, value); }

        public EnumeratedItem ExpenseTypeSelected { get => _expensetypeSelected; set => SetProperty(ref _expensetypeSelected, value); }

        public ObservableCollection<EnumeratedItem> PaymentWaysList { get => _paymentsList; set => SetProperty(ref _paymentsList, value); }

        public EnumeratedItem PaymentSelected { get => _paymentSelected; set => SetProperty(ref _paymentSelected, value); }

        public ObservableCollection<CurrencyItem> CurrencysList { get => _currencyList; set => SetProperty(ref _currencyList, value); }

        /// <summary>
        /// Any change of currency hides the converted amount, so a value computed for the old
        /// currency is never shown. The cached rates stay and are searched again with the new code.
        /// </summary>
        public CurrencyItem CurrSelected
        {
            get => _currSelected;
            set
            {
                SetProperty(ref _currSelected, value); 
                if(ConversionIsVisible == true)
                    ConversionIsVisible = false;
            }
        }

        public ObservableCollection<Countri> CountriesList { get => _countriesList; set => SetProperty(ref _countriesList, value); }

        /// <summary>
        /// Changing the country clears its error flag and the confirmation, so a manual location
        /// must be confirmed again.
        /// </summary>
        public Countri CountrySelected
        {
            get => _countrySelected;
            set
            {
                SetProperty(ref _countrySelected, value);
                if (Error_NoCountry == true)
                    Error_NoCountry = false;
                if (ConfirmedLocation == true)
                    ConfirmedLocation = false;
            }
        }

        public bool IsGpsEnable { get => _isGpsEnable; set => SetProperty(ref _isGpsEnable, value); }

        /// <summary>
        /// Typing a summary clears its error flag.
        /// </summary>
        public string SummaryTXT
        {
            get => _summary;
            set
            {
                SetProperty(ref _summary, value);
                if (Error_NoSummary == true)
                    Error_NoSummary = false;
            }
        }

        public string StatusName { get => _statusName; set => SetProperty(ref _statusName, value); }

        public string StatusColor { get => _statusColor; set => SetProperty(ref _statusColor, value); }

        /// <summary>
        /// Like CountrySelected, changing the address clears its error flag and the confirmation.
        /// </summary>
        public string Adress
        {
            get => _adress;
            set
            {
                SetProperty(ref _adress, value);
                if (Error_NoAdress == true)
                    Error_NoAdress = false;
                if (ConfirmedLocation == true)
                    ConfirmedLocation = false;
            }
        }
        public string City { get => _city; set => SetProperty(ref _city, value); }

        public string Remarks { get => _remarks; set => SetProperty(ref _remarks, value); }

        /// <summary>
        /// Method to check if hour expense is different from selected expense
        /// </summary>
        /// <returns>boolean if same</returns>
        public bool HourIsEqual()
        {
            bool ok = false;
            // The stored time must have fixed positions "HH:mm:ss": "09:30:15" gives 9, 30 and 15.
            // A shorter string makes Substring throw.
            int hour = int.Parse(ExpenseSelected.Expenses[0].Time.Substring(0, 2));
            int min = int.Parse(ExpenseSelected.Expenses[0].Time.Substring(3, 2));
            int sec = int.Parse(ExpenseSelected.Expenses[0].Time.Substring(6, 2));

            // All three parts must match; the date part of HourSelected is ignored.
            if (hour == HourSelected.Hour)
            {
                if (min == HourSelected.Minute)
                {
                    if (sec == HourSelected.Second)
                    {
                        ok = true;
                    }
                }
            }

            return ok;
        }

        public ICommand EditImage => editImage ??= new Command(PerformEditImage);

        public ICommand ClosePop => closePop ??= new Command(PerformClosePop);

        public ICommand ConversionCommand => conversionCommand ??= new Command(PerformConversionCommand);

        public string AmountConverted { get => _amountConverted; set => SetProperty(ref _amountConverted, value); }

        public CurrenciesRate CurrenciesRate { get => _currenciesRate; set => SetProperty(ref _currenciesRate, value); }

        public ICommand DuplicateExpense => duplicateExpense ??= new Command(PerformDuplicateExpense);

        /// <summary>
        /// Setting true starts geocoding when both an address and a country are present. Otherwise
        /// it raises the missing-field flags and sets itself back to false; setting false does
        /// nothing more.
        /// </summary>
        public bool ConfirmedLocation
        {
            get => _confirmedLocation;
            set
            {
                SetProperty(ref _confirmedLocation, value);

                if (ConfirmedLocation)
                {
                    if (!string.IsNullOrWhiteSpace(Adress) && CountrySelected != null)
                    {
                        LoadLocationWithAdress();
                    }
                    else
                    {
                        if (CountrySelected == null)
                            Error_NoCountry = true;
                        if (string.IsNullOrWhiteSpace(Adress))
                            Error_NoAdress = true;

                        // Setting the property again with false stops there, because the setter
                        // only acts when the value is true.
                        ConfirmedLocation = false;
                    }
                }
            }
        }

        /// <summary>
        /// The first manual location shows a hint until the user chooses not to see it again.
        /// </summary>
        public bool ManualLocation
        {
            get => _manualLocation;
            set
            {
                SetProperty(ref _manualLocation, value);
                if(value == true && !Preferences.Get("Manual_Location_Information", false))
                {
                    UserDialogs.Instance.Confirm(new ConfirmConfig
                    {
                        Message = AppResources.Info_ManualLocation,
                        OkText = AppResources.Ok,
                        CancelText = AppResources.DontShowAgain,
                        Title = AppResources.Information,
                        OnAction = (confirmed) => { if (confirmed != true) Preferences.Set("Manual_Location_Information", true); },
                    });
                }
            }
        }

        public bool Error_NoAdress
        {
            get => _error_NoAdress;
            set => SetProperty(ref _error_NoAdress, value);
        }

        public ICommand PickFile => pickFile ??= new Command(PerformPickFile);

        /// <summary>
        /// The command the save button is bound to; PerformSaveButton guards against busy state
        /// itself.
        /// </summary>
        public ICommand SaveButton => saveButton ??= new Command(PerformSaveButton);

        /// <summary>
        /// Filled by GetCustomers or by the selection popup through MessagingCenter; null until one
        /// of them runs.
        /// </summary>
        public List<CostumerITEM> CostumersList { get => _costumersList; set => SetProperty(ref _costumersList, value); }

        /// <summary>
        /// Filled by GetEmployees or by the selection popup; SaveToFavoritesList needs it to record
        /// recent employees.
        /// </summary>
        public List<EmployeeITEM> EmployeesList { get => _employeesList; set => SetProperty(ref _employeesList, value); }

        public List<CostumerITEM> SuppliersList { get => _suppliersList; set => SetProperty(ref _suppliersList, value); }

        public ICommand AddAttendee => _addAttendee ??= new Command(PerformAddAttendee);

        public ICommand BackButtonPressed => backButtonPressed ??= new Command(PerformBackButtonPressed);

        /// <summary>
        /// Set to the delete icon only after a successful load.
        /// </summary>
        public string HeadIconImage
        {
            get => _headIconImage;
            set => SetProperty(ref _headIconImage, value);
        }



        #region Fields

        /// <summary>
        /// Raw lookup responses; GetCustomers, GetEmployees and GetSuppliers build the bindable
        /// lists from them.
        /// </summary>
        CostumersResponse AllCostumers;
        EmployeesResponse AllEmployees;
        Models.HRM.SuppliersResponse SuppliersFirstList;

        private List<CostumerITEM> _costumersList;
        private List<EmployeeITEM> _employeesList;
        private List<CostumerITEM> _suppliersList;

        private ObservableCollection<CurrencyItem> _currencyList;
        private CurrencyItem _currSelected;
        private ObservableCollection<Countri> _countriesList;
        private Countri _countrySelected;
        private ObservableCollection<EnumeratedItem> _paymentsList;
        private EnumeratedItem _paymentSelected;
        private ObservableCollection<EnumeratedItem> _expensetypesList;
        private EnumeratedItem _expensetypeSelected;
        private ObservableCollection<AttendeePersonInfo> _currentAttendeesList;
        private ObservableCollection<AttachmentITEM> _currAttachmentsList;
        private ObservableCollection<AttachmentITEM> _newAttachmentsList;

        private string _summary;
        private string _remarks;

        private string _TipYesNo;

        private string _adress;
        private string _city;

        private double _amount;
        private double _tip;

        private bool _switchTip;
        private bool _switchLocation;
        private bool _tipIsVisible;
        private bool _tipEnable;
        private bool _popTip;
        private bool _ready;

        private int _typeAttendeeID;

        private bool _firstTimeInstantiateTip;

        private Command _pickImage;

        private Command _takepicture;
        private Command _addAttachments;
        private Command _addAttendee;
        private Command _getAttach;
        private Command backButtonPressed;
        private string _headIconImage;
        #endregion
    }
}
