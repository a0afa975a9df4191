/*
 * Drives a page that emails a service report. Navigation query values supply an order, a report id
 * and code, a site and optional contact ids. LoadInfo then fills a language list and the active
 * contacts of the order's customer group, and preselects the given contacts. The user adds
 * recipients (customer contacts through a searchable popup, employees through a separate picker),
 * captures a technician signature and a customer signature on a pad, and picks a language. Sending
 * validates those inputs, then calls export, technician sign, customer sign and send in that
 * order, stopping at the first null response. The attendee collection, both Base64 signatures and
 * the selected language are the state that the popups, validation and send all share.
 */
using Acr.UserDialogs;
using Diacritics.Extensions;
using GEOS.Models;
using GEOS.Models.TSM.Reports;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using GEOS.Views.HRM.Expenses;
using GEOS.Views.TSM.Reports;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using SignaturePad.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.TSM.Reports
{
    /// <summary>
    /// Shell copies matching query-string parameters into these properties when navigating here.
    /// Each setter receives the raw query text, which is why the string setters unescape it.
    /// </summary>
    [QueryProperty(nameof(OrderString), nameof(OrderString))]
    [QueryProperty(nameof(TeltarexSite), nameof(TeltarexSite))]
    [QueryProperty(nameof(TAR_Id), nameof(TAR_Id))]
    [QueryProperty(nameof(TAR_Code), nameof(TAR_Code))]
    [QueryProperty(nameof(RequesterId), nameof(RequesterId))]
    [QueryProperty(nameof(ContactId), nameof(ContactId))]

    public class TSM_SendReportViewModel : BaseViewModel
    {   
        /// <summary>
        /// Id of a contact to preselect as a recipient; 0 means none. It is used only if that
        /// contact is among the filtered customer-group contacts built in LoadInfo.
        /// </summary>
        public int ContactId { get; set; }
        /// <summary>
        /// Works like ContactId, for the requester.
        /// </summary>
        public int RequesterId { get; set; } 
        /// <summary>
        /// Order parsed from OrderString. If no value arrived or parsing threw, it stays as it was,
        /// and while it is null LoadInfo builds no contact list.
        /// </summary>
        TAROrder Order;
        public string OrderString
        {
            get { return _orderString; }
            set
            {
                // Unescapes the text, passes it through ReplaceSpecialCharactersToDeserialize and
                // then parses it as JSON; a null value is treated as empty text. The field is
                // assigned directly with no change notification, and any failure is only reported
                // to crash tracking.
                try
                {
                    _orderString = Uri.UnescapeDataString(value ?? string.Empty);
                    _orderString = ReplaceSpecialCharactersToDeserialize(_orderString);
                    Order = JsonConvert.DeserializeObject<TAROrder>(_orderString);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
        }

        public string TeltarexSite
        {
            get { return _teltarexSite; }
            // A null value is stored as empty text after unescaping.
            set { SetProperty(ref _teltarexSite, Uri.UnescapeDataString(value ?? string.Empty)); }
        }

        public int TAR_Id
        {
            get { return _tAR_Id; }
            set { SetProperty(ref _tAR_Id, value); }
        }

        public string TAR_Code
        {
            get { return _tAR_Code; }
            set { SetProperty(ref _tAR_Code, Uri.UnescapeDataString(value ?? string.Empty)); }
        }

        /// <summary>
        /// Set to true only after LoadInfo has filled the languages and contacts.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }      
        }

        // Services
        private APIServices api;

        // Responses
        private LanguagesResponse AllLanguages;
        private CostumersResponse CustomersResponse;
        /// <summary>
        /// Each step's response is kept here, and PerformSendReportButton tests it for null to
        /// decide whether to continue with the next step.
        /// </summary>
        private GenericResponse ExportResponse;
        private GenericResponse CustomerSignResponse;
        private GenericResponse EmployeeSignResponse;
        private GenericResponse SendResponse;
        private EmployeesResponse AllEmployees;

        // Paths&resources
        const string path = "SendTechnicalServicesReport_Email.html";

        string _orderString;
        string _teltarexSite;
        int _tAR_Id;
        string _tAR_Code;
        bool _isVisible;

        /// <summary>
        /// Each command is created on first read and cached in its backing field, so the view
        /// always binds to the same instance.
        /// </summary>
        public ICommand SendReportButton => sendReportButton ?? (sendReportButton = new Command(PerformSendReportButton));
        Command sendReportButton;
        public ICommand OpenPopTechSignature => openPopTechSignature ?? (openPopTechSignature = new Command(PerformOpenPopTechSignature));
        Command openPopTechSignature;
        public ICommand OpenPopCustomerSignature => openPopCustomerSignature ?? (openPopCustomerSignature = new Command(PerformOpenPopCustomerSignature));
        Command openPopCustomerSignature;

        bool _popSignature;
        /// <summary>
        /// Setting this to false clears both target flags. A later capture must therefore be
        /// reopened through one of the open commands, which sets the signature it fills.
        /// </summary>
        public bool PopSignature
        {
            get { return _popSignature; }
            set { SetProperty(ref _popSignature, value); if (value == false) { if (IsTechSign) { IsTechSign = false; } if (IsCustomerSign) { IsCustomerSign = false; } } }
        }

        /// <summary>
        /// Marks which signature the pad is capturing. The open commands set it and GetSignature
        /// reads it, checking the technician flag before the customer flag.
        /// </summary>
        public bool IsTechSign;
        public bool IsCustomerSign;
        public ICommand ClosePopSignature => closePopSignature ?? (closePopSignature = new Command(PerformClosePopSignature));
        Command closePopSignature;

        string _base64TechSign;
        /// <summary>
        /// PNG bytes of the technician signature as Base64, uploaded at send time; null or empty
        /// fails validation.
        /// </summary>
        public string Base64TechSign
        {
            get { return _base64TechSign; }
            set { SetProperty(ref _base64TechSign, value); }
        }
        ImageSource _techSignImage;
        /// <summary>
        /// Preview built from the same bytes as Base64TechSign and cleared together with it.
        /// </summary>
        public ImageSource TechSignImage
        {
            get { return _techSignImage; }
            set { SetProperty(ref _techSignImage, value); }
        }

        string _base64CustomerSign;
        public string Base64CustomerSign
        {
            get { return _base64CustomerSign; }
            set { SetProperty(ref _base64CustomerSign, value); }
        }
        ImageSource _customerSignImage;
        public ImageSource CustomerSignImage
        {
            get { return _customerSignImage; }
            set { SetProperty(ref _customerSignImage, value); }
        }

        /// <summary>
        /// Visibility flags for the previews; a successful capture sets them and
        /// PerformRemoveSignature resets them.
        /// </summary>
        bool _showCustomerSign;
        public bool ShowCustomerSign
        {
            get { return _showCustomerSign; }
            set { SetProperty(ref _showCustomerSign, value); }
        }

        bool _showTechSign;
        public bool ShowTechSign
        {
            get { return _showTechSign; }
            set { SetProperty(ref _showTechSign, value); }
        }

        Language _selectedLanguage;
        public Language SelectedLanguage
        {
            get { return _selectedLanguage; }
            set { SetProperty(ref _selectedLanguage, value); }
        }

        /// <summary>
        /// LoadInfo fills this once, with names localized to the UI language.
        /// </summary>
        ObservableCollection<Language> _supportedLanguages;
        public ObservableCollection<Language> SupportedLanguages
        {
            get { return _supportedLanguages; }
            set { SetProperty(ref _supportedLanguages, value); }
        }
        public ICommand ShowContacts => showContacts ?? (showContacts = new Command(PerformShowContacts));
        Command showContacts;

        /// <summary>
        /// Active contacts of the order's customer group only. It is the source for the contacts
        /// popup, the search and the preselection.
        /// </summary>
        List<CostumerITEM> _customersList;
        public List<CostumerITEM> CustomersList
        {
            get { return _customersList; }
            set { SetProperty(ref _customersList, value); }
        }

        /// <summary>
        /// The part of CustomersList not yet chosen, bound to the contacts popup. GetCustomers and
        /// the search handler rebuild it.
        /// </summary>
        ObservableCollection<CostumerITEM> _customersToDisplay;
        public ObservableCollection<CostumerITEM> CustomersToDisplay
        {
            get { return _customersToDisplay; }
            set { SetProperty(ref _customersToDisplay, value); }
        }

        public ICommand ClosePopContacts => closePopContacts ?? (closePopContacts = new Command(PerformClosePopContacts));
        Command closePopContacts;

        /// <summary>
        /// Chosen recipients. Their emails become the TO list at send time, and their PersonIds
        /// keep those people out of the contacts popup.
        /// </summary>
        ObservableCollection<AttendeePersonInfo> _attendeesToSend;
        public ObservableCollection<AttendeePersonInfo> AttendeesToSend
        {
            get { return _attendeesToSend; }
            set { SetProperty(ref _attendeesToSend, value); }
        }

        /// <summary>
        /// Employee candidates, fetched on first use and reused afterwards; null until a fetch
        /// succeeds.
        /// </summary>
        List<EmployeeITEM> _employeesList;
        public List<EmployeeITEM> EmployeesList
        {
            get { return _employeesList; }
            set { SetProperty(ref _employeesList, value); }
        }

        public Command<AttendeePersonInfo> RemoveContact { get; }
        public Command<string> RemoveSignature { get; }
        public Command<CostumerITEM> CustomerTapped { get; }

        /// <summary>
        /// Creates the collections up front so bindings and LoadInfo can add to them without null
        /// checks; data loading waits for OnAppearing.
        /// </summary>
        public TSM_SendReportViewModel()
        {
            api = new APIServices();

            SupportedLanguages = new ObservableCollection<Language>();
            CustomerTapped = new Command<CostumerITEM>(PerformCustomerTapped);
            RemoveContact = new Command<AttendeePersonInfo>(PerformRemoveContact);
            RemoveSignature = new Command<string>(PerformRemoveSignature);
            AttendeesToSend = new ObservableCollection<AttendeePersonInfo>();
            CustomersList = new List<CostumerITEM>();
        }

        /// <summary>
        /// The page calls this when it appears. It reads the impersonation flag for the banner text
        /// and resolves the current employee id, which GetEmployees later excludes from the picker,
        /// before loading data.
        /// </summary>
        public async void OnAppearing()
        {
            IsImpersonate = Xamarin.Essentials.Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Xamarin.Essentials.Preferences.Get("ImpersonateUser", "");
            }
            await GetIDEmployee();
            await LoadInfo();
        }

        /// <summary>
        /// Load Data
        /// </summary>
        public async Task LoadInfo()
        {
            // Lets the finally block skip a second back navigation when the catch has already
            // navigated.
            bool navigatedBack = false;
            try
            {
                // Get languages
                AllLanguages = await api.GetLanguages();

                // Get contacts
                var data = await SecureStorage.GetAsync("CustomersInfo_ToSendTSMReport");
                // Removed right after reading, so a list handed over by a previous page is used
                // only once; later visits fetch from the API.
                SecureStorage.Remove("CustomersInfo_ToSendTSMReport");
                if (data != null)
                {
                    CustomersResponse = JsonConvert.DeserializeObject<CostumersResponse>(data);
                }
                else
                {
                    // Without a handed-over list, contacts are fetched for the current site.
                    CustomersResponse = await api.GetCostumers(TeltarexSite);
                }
            }
            catch (Exception ex)
            {
                // A failure here pops back to the previous page, but the finally block still runs.
                // Because AllLanguages or CustomersResponse is then null, it takes the else branch,
                // which then only hides the loading dialog.
                var metadata = await SendDataToAppCenter();
                Crashes.TrackError(ex, metadata);

                PopUpNoConnection popUpAddWorkflow = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUpAddWorkflow, true);
                navigatedBack = true;
                await Shell.Current.GoToAsync("..");
            }
            finally
            {
                if (AllLanguages != null && CustomersResponse != null)
                {
                    // Example: with a Spanish UI culture the key is "es"; if no language has ISO2
                    // "es", names are taken from the "en" entries instead.
                    var CurrentISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;
                 
                    if (AllLanguages.Languages.FirstOrDefault(x => x.ISO2.Equals(CurrentISO)) == null)
                    {
                        CurrentISO = "en";                       
                    }
                  
                    // Sorting by the localized name keeps the picker alphabetical in the user's
                    // language.
                    foreach (var language in AllLanguages.Languages.OrderBy(lang => lang.NameI18N[CurrentISO]))
                    {
                       SupportedLanguages.Add(new Language()
                       {
                           Name = language.NameI18N[CurrentISO],
                           ISO2 = language.ISO2
                       }); 
                    }

                    // For contacts
                    if (Order != null)
                    {
                        // Get and iterate all active contacts of the same customer group
                        foreach (var contact in CustomersResponse.Contacts)
                        {
                            // Inactive is compared as text, so only the exact string "false"
                            // counts as active. Groups match after trimming and lowercasing, so "
                            // North " equals "north".
                            if (contact.Inactive.Equals("false") && contact.Group.Trim().ToLower().Equals(Order.Customer.Group.Name.Trim().ToLower()))
                            {
                                // Name joins the first and last names with a space, so a missing
                                // part leaves a leading or trailing space. The abbreviation takes
                                // the first letter of each present part, so "Xy" and "Zw" give
                                // "XZ".
                                CustomersList.Add(new CostumerITEM()
                                {
                                    ID = contact.Id,
                                    Gender = contact.Gender,
                                    Name = (!string.IsNullOrEmpty(contact.FirstName) ? contact.FirstName : string.Empty) + " " + (!string.IsNullOrEmpty(contact.LastName) ? contact.LastName : string.Empty),
                                    Plant = contact.Plant,
                                    Group = contact.Group,
                                    NameAbbreviation = (!string.IsNullOrEmpty(contact.FirstName) ? contact.FirstName.Substring(0, 1) : string.Empty) + (!string.IsNullOrEmpty(contact.LastName) ? contact.LastName.Substring(0, 1) : string.Empty),
                                    JobTitle = contact.JobTitle,
                                    PhoneNumber = contact.Phone,
                                    Email = contact.Email,
                                    Region = contact.Region,
                                    Department = contact.Department,
                                    Country = contact.Country,
                                    CompetitorAffinity = contact.CompetitorAffinity,
                                    InfluenceLevel = contact.InfluenceLevel,
                                    TELTAREXAffinity = contact.TeltarexAffinity,
                                   
                                });
                            }
                        }

                        // Add Person From Service Form request
                        if (ContactId != 0)
                        {
                            // Preselection works only for a contact that passed the active and
                            // group filter above; any other id is ignored.
                            var contactX = CustomersList.FirstOrDefault(c => c.ID == ContactId);

                            if (contactX != null)
                            {
                                // The avatar image is chosen by the contact's gender id and cached
                                // for half an hour.
                                AttendeesToSend.Add(new AttendeePersonInfo()
                                {
                                    Name = contactX.Name,
                                    PersonId = contactX.ID,
                                    Email = contactX.Email,
                                    ImageSource = new UriImageSource()
                                    {
                                        Uri = new Uri(string.Format("https://api.company.example/GEOS/Images.aspx?filepath=/Images/Enumerated/1-{0}.png", contactX.Gender.Id)),
                                        CacheValidity = TimeSpan.FromHours(0.5),
                                        CachingEnabled = true
                                    },
                                    BackgroundColor = Color.FromHex("#00509F"),
                                });

                            }
                        }

                        // Add Requester From Account form request
                        if (RequesterId != 0)
                        {
                            // The requester follows the same rule: it is added only if found among
                            // the filtered contacts.
                            var contactY = CustomersList.FirstOrDefault(c => c.ID == RequesterId);

                            if (contactY != null)
                            {
                                AttendeesToSend.Add(new AttendeePersonInfo()
                                {
                                    Name = contactY.Name,
                                    PersonId = contactY.ID,
                                    Email = contactY.Email,
                                    ImageSource = new UriImageSource()
                                    {
                                        Uri = new Uri(string.Format("https://api.company.example/GEOS/Images.aspx?filepath=/Images/Enumerated/1-{0}.png", contactY.Gender.Id)),
                                        CacheValidity = TimeSpan.FromHours(0.5),
                                        CachingEnabled = true
                                    },
                                    BackgroundColor = Color.FromHex("#00509F"),
                                });
                            }

                        }
                    }

                    IsVisible = true;
                    // The 200 ms pause runs after the content is made visible and before the
                    // loader is hidden.
                    await Task.Delay(200);
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    // When the catch has already navigated back, this branch only hides the
                    // loader.
                    if (!navigatedBack)
                    {
                        await Shell.Current.GoToAsync("..");
                    }
                }              
            }
        }
        /// <summary>
        /// Runs the send pipeline only when the base view model is not busy and validation passes.
        /// Each step's response must be non-null before the next step runs; any null or exception
        /// leaves Success false, so the page stays open. Only on success does it show a
        /// confirmation, set the reports refresh preference and go back.
        /// </summary>
        private async void PerformSendReportButton()
        {
            if (GetBusyStatus() != BusyStatus.Busy)
            {
                bool Success = true;
                if (await ValidationBeforeSend())
                {
                    try
                    {                                             
                        //Generate files
                        UserDialogs.Instance.ShowLoading(AppResources.GeneratingFiles);
                        // The export uses SelectedLanguage.ISO2, which validation has already
                        // checked is set.
                        ExportResponse = await api.TSM_ExportReport(TAR_Id, TeltarexSite, SelectedLanguage.ISO2);
                        if (ExportResponse != null)
                        {
                          
                            //Sign Technician
                            UserDialogs.Instance.HideLoading();
                            UserDialogs.Instance.ShowLoading(AppResources.Signing);
                            var signTecName = await SecureStorage.GetAsync("NameUser");
                            // The technician signature is uploaded with the stored user name as
                            // signer; the customer signature follows with an empty name.
                            EmployeeSignResponse = await api.TSM_SignReport(Base64TechSign, TAR_Id, signTecName, TeltarexSite, "Employee");
                            if (EmployeeSignResponse != null)
                            {
                                //Sign Customer
                                CustomerSignResponse = await api.TSM_SignReport(Base64CustomerSign, TAR_Id, string.Empty, TeltarexSite, "Customer");
                                if (CustomerSignResponse != null)
                                {
                                    //Send
                                    UserDialogs.Instance.HideLoading();
                                    UserDialogs.Instance.ShowLoading(AppResources.Sending);
                                    await Task.Delay(50);


                                    // string email contacts
                                    string To_emails = "";
                                    // Example: attendees with emails A, empty and B give "A,B,",
                                    // which is trimmed to "A,B" below; attendees without an email
                                    // are skipped.
                                    foreach (var contact in AttendeesToSend)
                                    {
                                        if (!string.IsNullOrEmpty(contact.Email))
                                        {
                                            To_emails += contact.Email + ",";
                                        }
                                    }

                                    string htmltext;
                                    using (var stream = await FileSystem.OpenAppPackageFileAsync(path))
                                    {
                                        using (var reader = new StreamReader(stream))
                                        {
                                            var fileContent = await reader.ReadToEndAsync();

                                            // construct html                           
                                            htmltext = fileContent;
                                            // Order.Code fills the offer placeholder. The user
                                            // name and email from secure storage fill the
                                            // technician parts.
                                            htmltext = htmltext.Replace("[OFFER_CODE]", Order.Code);
                                            htmltext = htmltext.Replace("[TECHNICIAN_FULLNAME]", await SecureStorage.GetAsync("NameUser"));
                                            htmltext = htmltext.Replace("technician@company.example", await SecureStorage.GetAsync("EmailUser"));
                                          
                                        }
                                    }

                                    // The sender's own email goes in CC, the subject is a fixed
                                    // title followed by TAR_Code, and IsHtmlBody is sent as the
                                    // text "true".
                                    TSM_BodyToSendReport body = new TSM_BodyToSendReport()
                                    {
                                        TO = To_emails.TrimEnd(','),
                                        CC = await SecureStorage.GetAsync("EmailUser"),
                                        Source = "GEOS Mobile",
                                        Subject = "TELTAREX Technical Assistance Report " + TAR_Code,
                                        IsHtmlBody = "true",
                                        Body = htmltext,
                                    };

                                    SendResponse = await api.TSM_SendReport(TeltarexSite, TAR_Id, body);
                                    if (SendResponse == null)
                                    {
                                        Success = false;
                                    }
                                }
                                else
                                {
                                    Success = false;
                                }
                            }
                            else
                            {
                                Success = false;
                            }
                        }
                        else
                        {
                            Success = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception anywhere in the pipeline shows the no-connection popup,
                        // then is tracked with metadata.
                        Success = false;
                        PopUpNoConnection popUpAddWorkflow = new PopUpNoConnection(null, null, ex);
                        await PopupNavigation.Instance.PushAsync(popUpAddWorkflow, true);

                        var metadata = await SendDataToAppCenter();
                        Crashes.TrackError(ex, metadata);
                    }
                    finally
                    {
                        // The loader is hidden on every path, including a step that returned null.
                        UserDialogs.Instance.HideLoading();
                        if (Success)
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.ReportSuccessSent, AppResources.Ok);
                            // The preference is set before navigating back, together with the
                            // success alert.
                            Preferences.Set("TSM_Reports_NeedRefresh", true);
                            await Shell.Current.GoToAsync("..");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, each with its own alert: at
        /// least one recipient, both signatures present, a language chosen.
        /// </summary>
        async Task<bool> ValidationBeforeSend()
        {
            if (AttendeesToSend.Count < 1)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.SelectSomeone, AppResources.Ok);
                return false;
            }
            if ((string.IsNullOrEmpty(Base64CustomerSign) || (string.IsNullOrEmpty(Base64TechSign))))
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.SignPlease, AppResources.Ok);
                return false;
            }
            if (SelectedLanguage == null)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.LanguageEmpty, AppResources.Ok);
                return false;
            }
            return true;
        }

        /// <summary>
        /// An action sheet offers two sources of recipients: customer contacts or employees.
        /// </summary>
        private void PerformShowContacts()
        {
            if (GetBusyStatus() != BusyStatus.Busy)
            {
                UserDialogs.Instance.ActionSheet(new ActionSheetConfig()
                   .SetTitle(AppResources.ChooseType)
                   .Add(AppResources.Customer, new Action(() => { GetCustomers(); }), null)
                   .Add("TELTAREX " + AppResources.Employee, new Action(() => { GetEmployees(); }), null)
                   .SetCancel(AppResources.Cancel));
            }
        }

        /// <summary>
        /// Shows the loader, builds the list of not-yet-chosen contacts and then opens the contacts
        /// popup bound to this view model. The list must exist before the popup opens, because the
        /// search handler changes it in place.
        /// </summary>
        private async void GetCustomers()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(50);

            CustomersToDisplay = new ObservableCollection<CostumerITEM>(CustomersList.Where(customer => !AttendeesToSend.Any(a => a.PersonId == customer.ID)));
            TSM_PopToShowContacts popUpSelectAttendee = new TSM_PopToShowContacts(this);
            await PopupNavigation.Instance.PushAsync(popUpSelectAttendee, true);
            await Task.Delay(100);
            UserDialogs.Instance.HideLoading();

        }

        /// <summary>
        /// Employees are fetched only while EmployeesList is null; later calls reuse it. If the
        /// fetch fails, AllEmployees stays null, the loader is hidden and no picker opens.
        /// </summary>
        private async void GetEmployees()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            if (EmployeesList == null)
            {
                try
                {
                    AllEmployees = await api.GetEmployees(null, null, true);
                }
                catch (Exception ex)
                {
                    PopUpNoConnection popUpAddWorkflow = new PopUpNoConnection(null, null, ex);
                    await PopupNavigation.Instance.PushAsync(popUpAddWorkflow, true);

                    var metadata = await SendDataToAppCenter();
                    Crashes.TrackError(ex, metadata);
                }
                finally
                {
                    if (AllEmployees != null)
                    {
                        // Final Employees
                        EmployeesList = new List<EmployeeITEM>();

                        foreach (var empl_item in AllEmployees.ListActive)
                        {
                            // The current employee is left out of the candidates.
                            if (empl_item.Id != IDEmployee)
                            {
                                EmployeesList.Add(new EmployeeITEM()
                                {
                                    ID = empl_item.Id,
                                    Name = string.IsNullOrEmpty(empl_item.DisplayName) ? empl_item.FirstName + " " + empl_item.LastName : empl_item.DisplayName,
                                    Plant = empl_item.Location,
                                    NameAbbreviation = empl_item.FirstName.Substring(0, 1) + empl_item.LastName.Substring(0, 1),
                                    Code = empl_item.Code,
                                    PhotoSource = new UriImageSource() { Uri = new Uri("https://api.company.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/" + empl_item.Code + ".png"), CacheValidity = TimeSpan.FromHours(1) },
                                    Email = empl_item.Email,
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

            if (EmployeesList != null)
            {
                // The picker receives the cached list, the live attendee collection and the
                // current employee id.
                PopUpToSelectEmployee popUpAux = new PopUpToSelectEmployee(EmployeesList, AttendeesToSend, null, IDEmployee, false);
                await PopupNavigation.Instance.PushAsync(popUpAux, true);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Asks for confirmation first. On yes it adds the contact as an attendee with a
        /// gender-based avatar, then closes the topmost popup, the contacts list, without waiting.
        /// </summary>
        private void PerformCustomerTapped(CostumerITEM contact)
        {
            if (GetBusyStatus() != BusyStatus.Busy)
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig()
                {
                    Message = AppResources.YouWant + " " + contact.Name + "?",
                    OkText = AppResources.Yes,
                    CancelText = AppResources.No,
                    Title = "",
                    OnAction = (confirmed) =>
                    {
                        if (confirmed)
                        {
                            AttendeesToSend.Add(new AttendeePersonInfo()
                            {
                                PersonId = contact.ID,
                                Name = contact.Name,
                                Email = contact.Email,
                                ImageSource = new UriImageSource()
                                {
                                    Uri = new Uri(string.Format("https://api.company.example/GEOS/Images.aspx?filepath=/Images/Enumerated/1-{0}.png", contact.Gender.Id)),
                                    CacheValidity = TimeSpan.FromHours(0.5),
                                    CachingEnabled = true
                                },
                                BackgroundColor = Color.FromHex("#00509F"),
                            });

                            // Close Popup
                            _ = PopupNavigation.Instance.PopAsync(true);
                        }

                    }
                });
            }
        }

        /// <summary>
        /// Asks for confirmation before removing. Removal uses the same instance the view passed
        /// from AttendeesToSend.
        /// </summary>
        private void PerformRemoveContact(AttendeePersonInfo contact)
        {
            if (GetBusyStatus() != BusyStatus.Busy)
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig()
                {
                    Message = AppResources.YouWantRemove + " " + contact.Name + " " + AppResources.FromList,
                    OkText = AppResources.Yes,
                    CancelText = AppResources.No,
                    Title = AppResources.Remove,
                    OnAction = (confirmed) =>
                    {
                        if (confirmed)
                        {
                            AttendeesToSend.Remove(contact);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Closes the topmost popup when not busy, without waiting.
        /// </summary>
        private void PerformClosePopContacts()
        {
            if (GetBusyStatus() != BusyStatus.Busy)
            {
                _ = PopupNavigation.Instance.PopAsync(true);
            }
        }

        /// <summary>
        /// Handles the contacts popup search bar. Whitespace-only text counts as empty and restores
        /// the full unchosen list as a new collection; other text filters the existing collection.
        /// Matching lowercases and strips diacritics on both sides, so "e" finds a name containing
        /// "É". Contacts already chosen are always excluded.
        /// </summary>
        public void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            var searchTerm = e.NewTextValue;

            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                searchTerm = string.Empty;
            }

            if (searchTerm != string.Empty)
            {
                searchTerm = searchTerm.ToLowerInvariant();

                var list = CustomersList.Where(customer => !AttendeesToSend.Any(a => a.PersonId == customer.ID) && customer.Name.ToLowerInvariant().Trim().RemoveDiacritics().Contains(searchTerm.RemoveDiacritics()))
                .ToList();

                // Clears and refills the existing collection, so the bound list updates without
                // replacing the instance.
                CustomersToDisplay.Clear();

                foreach (CostumerITEM c in list)
                {
                    CustomersToDisplay.Add(c);
                }
            }
            else
            {
                CustomersToDisplay.Clear();
                CustomersToDisplay = new ObservableCollection<CostumerITEM>(CustomersList.Where(customer => !AttendeesToSend.Any(a => a.PersonId == customer.ID)));
            }
        }

        /// <summary>
        /// Marks the technician signature as the target before opening the pad; setting
        /// PopSignature to true leaves the flag in place.
        /// </summary>
        private void PerformOpenPopTechSignature()
        {
            IsTechSign = true;
            PopSignature = true;
        }

        /// <summary>
        /// Works like the technician command, for the customer signature.
        /// </summary>
        private void PerformOpenPopCustomerSignature()
        {
            IsCustomerSign = true;
            PopSignature = true;
        }

        private void PerformClosePopSignature()
        {
            PopSignature = false;
        }

        /// <summary>
        /// Called with the pad when the user confirms a signature. It reads a PNG stream, copies it
        /// into a byte array and stores a preview and a Base64 copy for whichever target flag is
        /// set. A null stream marks failure without an alert, and an exception shows an error
        /// alert. Either way the pad closes and is cleared.
        /// </summary>
        public async void GetSignature(SignaturePadView sign)
        {
            bool Success = true;
            try
            {
                var stream = await sign.GetImageStreamAsync(SignatureImageFormat.Png);
                byte[] data = null;
                if (stream != null)
                {
                    using (var memoryStream = new System.IO.MemoryStream())
                    {
                        stream.CopyTo(memoryStream);
                        data = memoryStream.ToArray();
                    }
                    if (IsTechSign)
                    {
                        // The factory opens a fresh stream over the same bytes each time the image
                        // loads, so the preview can be read more than once.
                        TechSignImage = ImageSource.FromStream(() => new System.IO.MemoryStream(data));
                        Base64TechSign = Convert.ToBase64String(data);
                    }
                    else if (IsCustomerSign)
                    {
                        CustomerSignImage = ImageSource.FromStream(() => new System.IO.MemoryStream(data));
                        Base64CustomerSign = Convert.ToBase64String(data);
                    }
                }
                else
                {
                    Success = false;
                }                  
            }
            catch (Exception ex)
            {
                Success = false;
                var metadata = await SendDataToAppCenter();
                Crashes.TrackError(ex, metadata);
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Error getting signature, please try again, if persist contact support! 'support1@company.example' or 'support2@company.example'", AppResources.Ok);
            }
            finally
            {
                if (Success)
                {                                   
                    if (IsTechSign)
                    {
                        ShowTechSign = true;
                    }
                    else if (IsCustomerSign)
                    {
                        ShowCustomerSign = true;
                    }
                    // A 250 ms pause follows showing the preview and comes before the pad closes.
                    await Task.Delay(250);
                }

                // Closing also resets both target flags through the PopSignature setter.
                PopSignature = false;
                sign.Clear();
            }
        }

        /// <summary>
        /// "1" clears the technician signature; any other value clears the customer signature.
        /// </summary>
        private void PerformRemoveSignature(string type)
        {
            if(type == "1")
            {
                TechSignImage = null;
                Base64TechSign = null;
                ShowTechSign = false;
            }
            else
            {
                CustomerSignImage = null;
                Base64CustomerSign = null;
                ShowCustomerSign = false;
            }
        }
    }
}
