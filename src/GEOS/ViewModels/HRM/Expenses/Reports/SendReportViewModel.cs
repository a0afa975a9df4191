/*
 * Drives the screen that finishes an expense report: the report and company data arrive as Shell
 * query parameters, then OnAppearing loads the language list and pre-fills recipients for the
 * report's company. The user adds or removes recipients from a searchable, company-filtered
 * employee list and draws a signature. PerformFinishReport then exports, signs and emails the
 * report in that order. Three employee collections are shared state: an employee moves between
 * EmployeesList (candidates) and EmployeesToSend (recipients), and EmployeesToDisplay is the
 * filtered view of the candidates. LoadInfo reads BodyToFinish, so BodyToFinishJson must be set
 * before OnAppearing runs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.ObjectModel;
using GEOS.Models;
using GEOS.Services;
using System.Windows.Input;
using Xamarin.Forms;
using GEOS.ViewModels.Common;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using GEOS.Views;
using Newtonsoft.Json;
using Acr.UserDialogs;
using GEOS.Resources;
using SignaturePad.Forms;
using Diacritics.Extensions;
using System.Threading;
using static Xamarin.Essentials.Permissions;
using Xamarin.Essentials;
using Xamarin.CommunityToolkit.Helpers;
using System.IO;
using Device = Xamarin.Forms.Device;

namespace GEOS.ViewModels.HRM.Expenses.Reports
{
    /// <summary>
    /// Shell navigation passes query parameters with these names into the CompaniesJson and
    /// BodyToFinishJson setters, which unescape and parse them.
    /// </summary>
    [QueryProperty(nameof(CompaniesJson), nameof(CompaniesJson))]
    [QueryProperty(nameof(BodyToFinishJson), nameof(BodyToFinishJson))]
    public class SendReportViewModel : BaseViewModel
    {
        #region Attributes

        private string _companiesJson;
        private string _bodyToFinishJson;
        /// <summary>
        /// Parsed report data; its ID, Company, CurrencyName, FromDate and ToDate feed loading,
        /// export, signing and the email body.
        /// </summary>
        private PassBodyToFinishReport BodyToFinish;
        private APIServices api;
        /// <summary>
        /// Each response field is set by one stage of PerformFinishReport; a null result stops the
        /// stages after it, and a non-null SendResponse is what triggers the success alert.
        /// </summary>
        public GenericResponse ExportResponse;
        public GenericResponse SignResponse;
        /// <summary>
        /// Created once in the constructor and refilled on every finish attempt, so every field it
        /// sends is reassigned before sending.
        /// </summary>
        public SendReportBody SendBody;
        public SendReportResponse SendResponse;
        public LanguagesResponse AllLanguages;

        /// <summary>
        /// HTML email template read from the app package; its [CURRENCY], [START_DATE] and
        /// [END_DATE] placeholders are replaced before sending.
        /// </summary>
        private const string path = "Template_Expenses_Report_Email.html";

        private bool _isVisible;
        private ObservableCollection<CompaniesItem> _companysList;
        private Command showEmployees;

        private bool _haveSign;
        private string _base64Sign;
        private ImageSource _signatureImage;

        private bool _popSignature;

        /// <summary>
        /// Full active-employee response from LoadAllEmployees; its finally block checks it for
        /// null to decide whether to build the candidate list.
        /// </summary>
        private EmployeesResponse AllEmployees;
        private ObservableCollection<EmployeeITEM> _employeesList;
        private ObservableCollection<EmployeeITEM> _employeesToDisplay;

        private ObservableCollection<EmployeeITEM> _employeesToSend;
        /// <summary>
        /// Replaced on every search keystroke so an earlier, still-waiting search can see that a
        /// newer one has started.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private bool _popEmployees;

        private Language _selectedLanguage;
        private ObservableCollection<Language> _supportedLanguages;

        private CompaniesItem _selectedCompany;
        private Command closePopEmployees;

        private Command closePopSignature;
        private Command openPopSignature;

        /// <summary>
        /// Read from secure storage in OnAppearing; EmailUser becomes the CC of the sent email and
        /// NameUser goes into its subject.
        /// </summary>
        private string EmailUser;
        private string NameUser;

        private Command finishEditReport;
        #endregion

        #region Getters

        /// <summary>
        /// Rebuilding the list puts a pseudo-company with Id 0 and a localized "-All-" label first;
        /// Id 0 means "no plant filter" in DisplayEmployees and PerformRemoveEmployee, and
        /// LoadAllEmployees selects it by that Id.
        /// </summary>
        public string CompaniesJson
        {
            get => _companiesJson;
            set
            {
                // A null value is treated as an empty string before unescaping.
                _companiesJson = Uri.UnescapeDataString(value ?? string.Empty).ToString();
                IEnumerable<CompaniesItem> responseCompanys = JsonConvert.DeserializeObject<ObservableCollection<CompaniesItem>>(_companiesJson);

                CompanysList = new ObservableCollection<CompaniesItem>();
                CompanysList.Add(new CompaniesItem()
                {
                    Abbreviation = "-" + AppResources.All + "-",
                    Id = 0
                });
                foreach (CompaniesItem co in responseCompanys)
                {
                    CompanysList.Add(co);
                }
            }
        }

        /// <summary>
        /// The unescaped text goes through ReplaceSpecialCharactersToDeserialize before it is
        /// parsed into BodyToFinish.
        /// </summary>
        public string BodyToFinishJson
        {
            get => _bodyToFinishJson;
            set
            {
                _bodyToFinishJson = Uri.UnescapeDataString(value ?? string.Empty).ToString();
                _bodyToFinishJson = ReplaceSpecialCharactersToDeserialize(_bodyToFinishJson);
                BodyToFinish = JsonConvert.DeserializeObject<PassBodyToFinishReport>(_bodyToFinishJson);
            }
        }

        public Command<EmployeeITEM> AddEmployee { get; }
        public Command<EmployeeITEM> RemoveEmployee { get; }
        public Command RemoveSignature { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// All collections are created up front so bindings and later Add calls have targets.
        /// SupportedLanguages is filled by LoadInfo and the employee lists are filled on demand.
        /// </summary>
        public SendReportViewModel()
        {
            api = new APIServices();
            EmployeesList = new ObservableCollection<EmployeeITEM>();
            EmployeesToSend = new ObservableCollection<EmployeeITEM>();
            EmployeesToDisplay = new ObservableCollection<EmployeeITEM>();

            AddEmployee = new Command<EmployeeITEM>(PerformAddEmployee);
            RemoveEmployee = new Command<EmployeeITEM>(PerformRemoveEmployee);
            RemoveSignature = new Command(PerformRemoveSignature);

            SupportedLanguages = new ObservableCollection<Language>();

            SendBody = new SendReportBody();
        }

        /// <summary>
        /// Runs in a fixed order: impersonation label, an iOS-only loading dialog, content hidden
        /// through IsVisible, the previous page removed, then languages and default recipients
        /// loaded before the user's email, name and employee id.
        /// </summary>
        public async void OnAppearing()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }
            // Only iOS shows the loading dialog here, but LoadInfo hides it on every platform.
            if (Device.RuntimePlatform == "iOS")
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(200);
            }
            IsVisible = false;
            RemovePageInStack();
            await LoadInfo();
            await GetEmailUser();
            await GetNameUser();
            await GetIDEmployee();
        }

        /// <summary>
        /// If fetching languages throws, the error is reported, a no-connection popup is shown and
        /// the page navigates back. The navigatedBack flag keeps the finally block from navigating
        /// back a second time.
        /// </summary>
        public async Task LoadInfo()
        {
            bool navigatedBack = false;
            try
            {
                AllLanguages = (await api.GetLanguages());
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                PopUpNoConnection popUp = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUp);
                await Shell.Current.GoToAsync("..");
                navigatedBack = true;
            }
            finally
            {
                if (AllLanguages != null)
                {
                    // The display language is the current culture's two-letter code when some
                    // language has a matching ISO2; otherwise it is "en". For example, culture
                    // "fr" with no "fr" entry lists names in English and sorts them by those
                    // names.
                    var CurrentISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;
                    if (AllLanguages.Languages.FirstOrDefault(x => x.ISO2.Equals(CurrentISO)) == null)
                        CurrentISO = "en";

                    // Languages are sorted by their name in the display language and copied as
                    // Name plus ISO2 pairs; ISO2 later selects the export language.
                    foreach (var lang in AllLanguages.Languages.OrderBy(lang => lang.NameI18N[CurrentISO]))
                    {
                        SupportedLanguages.Add(new Language
                        {
                            Name = lang.NameI18N[CurrentISO],
                            ISO2 = lang.ISO2
                        });
                    }

                    // Default recipients are added before the content is shown.
                    // GetHumanResourceFromPlant catches its own errors, so the page still becomes
                    // visible if it fails.
                    await GetHumanResourceFromPlant(BodyToFinish.Company);

                    IsVisible = true;
                    await Task.Delay(200);
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    // Reached when the call returned null without throwing, or after the catch
                    // block; in both cases the page must end up closed exactly once.
                    if (!navigatedBack)
                        await Shell.Current.GoToAsync("..");
                    UserDialogs.Instance.HideLoading();
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Removes the page just below the current one. For a stack of four pages [Root, List,
        /// Loading, Send], Count - 2 = 2 selects Loading, so going back from this page returns to
        /// List.
        /// </summary>
        public void RemovePageInStack()
        {
            //Delete previous "Loading" page from the stack
            int LoadingSceen = Shell.Current.Navigation.NavigationStack.Count - 2;
            Page SendView = Shell.Current.Navigation.NavigationStack[LoadingSceen];
            Shell.Current.Navigation.RemovePage(SendView);
        }

        /// <summary>
        /// Ignored while busy or when CheckRequirements fails. Export, signing and sending run in
        /// sequence, and each stage runs only if the previous one returned a non-null response. The
        /// loading text changes for each stage.
        /// </summary>
        async void PerformFinishReport()
        {
            if (GetBusyStatus() == (int)BusyStatus.Busy)
                return;

            if (CheckRequirements())
            {
                try
                {
                    UserDialogs.Instance.ShowLoading(AppResources.GeneratingFiles);
                    // Export is requested for the report's ID in the language the user picked.
                    ExportResponse = await api.GetExportReport(BodyToFinish.ID, SelectedLanguage.ISO2);
                    UserDialogs.Instance.HideLoading();

                    if(ExportResponse != null)
                    {
                        UserDialogs.Instance.ShowLoading(AppResources.Signing);
                        // Sends the Base64 PNG produced by GetSignature.
                        SignResponse = await api.SignReport(Base64Sign, BodyToFinish.ID);
                        UserDialogs.Instance.HideLoading();

                        if(SignResponse != null)
                        {
                            UserDialogs.Instance.ShowLoading(AppResources.Sending);
                            await Task.Delay(50);
                            SendBody.Source = "HRM";
                            // TO is reset on each attempt because SendBody persists across
                            // attempts.
                            SendBody.TO = "";
                            SendBody.CC = EmailUser;

                            // Recipient emails are joined with commas and the trailing comma is
                            // removed. For example, emails A and B build "A,B," and end as "A,B".
                            if(EmployeesToSend.Count > 0)
                            {
                                foreach (EmployeeITEM employee in EmployeesToSend)
                                {
                                    SendBody.TO += employee.Email + ",";
                                }

                                if (SendBody.TO.EndsWith(","))
                                {
                                    SendBody.TO = SendBody.TO.Substring(0, SendBody.TO.Length - 1);
                                }
                            }
                            SendBody.Subject = "[HRM] New Expense Report - " + NameUser;
                            string Body;
                            // The template is re-read from the package on every send, and its
                            // dates are formatted by DateToString.
                            using (Stream stream = await FileSystem.OpenAppPackageFileAsync(path))
                            {
                                using (StreamReader reader = new StreamReader(stream))
                                {
                                    Body = await reader.ReadToEndAsync();
                                    Body = Body.Replace("[CURRENCY]", BodyToFinish.CurrencyName);
                                    Body = Body.Replace("[START_DATE]", DateToString(BodyToFinish.FromDate));
                                    Body = Body.Replace("[END_DATE]", DateToString(BodyToFinish.ToDate));
                                }
                            }
                            SendBody.Body = Body;
                            // The flag is sent as the string "true", not as a boolean.
                            SendBody.IsHtmlBody = "true";

                            SendResponse = await api.SendNewReport(SendBody, BodyToFinish.ID);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception at any stage ends the chain; it is reported and the
                    // no-connection popup is shown.
                    Crashes.TrackError(ex, await SendDataToAppCenter());
                    PopUpNoConnection popUp = new PopUpNoConnection(null, null, ex);
                    await PopupNavigation.Instance.PushAsync(popUp);
                }
                finally
                {
                    // The finally block hides any loading dialog left open by a stage that threw.
                    // It also navigates back only when a send response exists.
                    UserDialogs.Instance.HideLoading();
                    if (SendResponse != null)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.ReportSuccessSent, AppResources.Ok);
                        await Shell.Current.GoToAsync("..");
                    }
                }
            }
        }

        /// <summary>
        /// Checks run in this order: language, at least one recipient, signature. The first failure
        /// shows its alert, which is not awaited, and returns false, so each attempt shows at most
        /// one message.
        /// </summary>
        public bool CheckRequirements()
        {
            if(SelectedLanguage == null)
            {
                Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.LanguageEmpty, AppResources.Ok);
                return false;
            }

            if(EmployeesToSend.Count == 0)
            {
                Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.SelectSomeone, AppResources.Ok);
                return false;
            }

            if (!HaveSign)
            {
                Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.SignPlease, AppResources.Ok);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The candidates are fetched only while EmployeesList is empty. After that the popup is
        /// just reopened, so candidates the user added or removed keep their state.
        /// </summary>
        async void PerformShowEmployees()
        {
            if (GetBusyStatus() == (int)BusyStatus.Busy)
                return;

            if (EmployeesList.Count > 0)
            {
                PopEmployees = true;
            }
            else
            {
                await LoadAllEmployees();
            }
        }

        /// <summary>
        /// Keeps only active employees who have an email and a job description and whose Id differs
        /// from IDEmployee. Names fall back to first plus last name when DisplayName is empty.
        /// Initials come from the first letters of those names. Each photo URI is built from the
        /// employee's Code and cached for one hour.
        /// </summary>
        private async Task LoadAllEmployees()
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);

                AllEmployees = await api.GetEmployees(null, null, true);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                PopUpNoConnection popUp = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUp);
            }
            finally
            {
                if (AllEmployees != null && AllEmployees.ListActive.Count > 0)
                {
                    foreach (var emp in AllEmployees.ListActive)
                    {
                        if (!string.IsNullOrEmpty(emp.Email) && emp.JobDescription != null && emp.Id != IDEmployee)
                        {
                            EmployeesList.Add(new EmployeeITEM
                            {
                                ID = emp.Id,
                                Name = string.IsNullOrEmpty(emp.DisplayName) ? emp.FirstName + " " + emp.LastName : emp.DisplayName,
                                Plant = emp.Location,
                                NameAbbreviation = emp.FirstName.Substring(0, 1) + emp.LastName.Substring(0, 1),
                                Email = emp.Email,
                                JobTitle = emp.JobDescription.JobTitle,
                                JobCode = emp.JobDescription.JobCode,
                                PhotoSource = new UriImageSource()
                                {
                                    Uri = new Uri(@"https://api.example/NORBEMEX/Images.aspx?filepath=/Images/Employees/Rounded/" + emp.Code + ".png"),
                                    CacheValidity = new TimeSpan(1, 0, 0)
                                },
                            });
                        }
                    }
                    // Recipients already in EmployeesToSend, such as the defaults from
                    // GetHumanResourceFromPlant, are removed from the candidates. The match is by
                    // ID because the objects are separate instances, so no one appears in both
                    // lists.
                    if (EmployeesToSend.Count > 0)
                    {
                        foreach (EmployeeITEM emp in EmployeesToSend)
                        {
                            EmployeeITEM employee = EmployeesList.Where(x => x.ID == emp.ID).FirstOrDefault();

                            if (employee != null)
                            {
                                EmployeesList.Remove(employee);
                            }
                        }
                    }

                    UserDialogs.Instance.HideLoading();

                    PopEmployees = true;
                    // Selecting the Id 0 entry runs the SelectedCompany setter, which fills
                    // EmployeesToDisplay with every candidate.
                    SelectedCompany = CompanysList.Where(c => c.Id == 0).FirstOrDefault();
                }
                else
                {
                    // When nothing was loaded, the popup stays closed and EmployeesList stays
                    // empty, so the next ShowEmployees fetches again.
                    UserDialogs.Instance.HideLoading();
                }
            }
        }

        /// <summary>
        /// Rebuilds the displayed list from EmployeesList. Id 0 shows every candidate; any other
        /// company shows only candidates whose Plant equals its Abbreviation exactly, which is
        /// case-sensitive. The loading dialog surrounds the rebuild with short delays.
        /// </summary>
        async void DisplayEmployees(CompaniesItem company)
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(200);
            EmployeesToDisplay.Clear();
            if (company.Id == 0)
            {
                foreach (EmployeeITEM employees in EmployeesList)
                {
                    EmployeesToDisplay.Add(employees);
                }
            }
            else
            {
                foreach (EmployeeITEM employees in EmployeesList)
                {
                    if (company.Abbreviation.Equals(employees.Plant))
                    {
                        EmployeesToDisplay.Add(employees);
                    }
                }
            }
            await Task.Delay(200);
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Fetches the employees of the report's company using the filter code and flag shown, and
        /// adds them straight to EmployeesToSend as default recipients. Names here are always first
        /// plus last name. Errors are reported and shown but not rethrown, so LoadInfo carries on.
        /// </summary>
        private async Task GetHumanResourceFromPlant(string company)
        {
            try
            {
                EmployeesResponse AllEmployees = await api.GetEmployees(company, "JD7P3LOG", false);
                if(AllEmployees != null && AllEmployees.ListActive != null && AllEmployees.ListActive.Count > 0)
                {
                    foreach (ListActive emp in AllEmployees.ListActive)
                    {
                        EmployeesToSend.Add(new EmployeeITEM
                        {
                            ID = emp.Id,
                            Name = emp.FirstName + " " + emp.LastName,
                            Plant = emp.Location,
                            NameAbbreviation = emp.FirstName.Substring(0, 1) + emp.LastName.Substring(0, 1),
                            Email = emp.Email,
                            JobTitle = emp.JobDescription.JobTitle,
                            JobCode = emp.JobDescription.JobCode,
                            PhotoSource = new UriImageSource()
                            {
                                Uri = new Uri(@"https://api.example/NORBEMEX/Images.aspx?filepath=/Images/Employees/Rounded/" + emp.Code + ".png"),
                                CacheValidity = new TimeSpan(1, 0, 0)
                            },
                        });
                    }
                }
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                PopUpNoConnection popUp = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUp);
            }
        }

        /// <summary>
        /// Debounces the search: each keystroke cancels the previous token, waits 500 ms, and stops
        /// if a newer keystroke arrived in the meantime.
        /// </summary>
        public async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            var searchTerm = e.NewTextValue;

            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                searchTerm = string.Empty;
            }

            _cancellationTokenSource.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;

            await Task.Delay(500);

            if (token.IsCancellationRequested)
            {
                return;
            }

            // Empty or whitespace-only text restores the company filter. A single character leaves
            // the list unchanged. Two or more characters search every candidate regardless of
            // SelectedCompany.
            if (searchTerm != string.Empty)
            {
                if (searchTerm.Count() > 1)
                {
                    searchTerm = searchTerm.ToLowerInvariant();
                    // Matching ignores case and diacritics. For example, "jo" matches "José",
                    // because the name becomes "josé", then "jose", which contains "jo".
                    var results = await Task.Run(() => EmployeesList.Where(value => value.Name.ToLowerInvariant().Trim().RemoveDiacritics().Contains(searchTerm.RemoveDiacritics())).ToList(), token);

                    // The results are applied only if no newer search started while the background
                    // filtering ran.
                    if (!token.IsCancellationRequested)
                    {
                        EmployeesToDisplay.Clear();
                        foreach (EmployeeITEM item in results) EmployeesToDisplay.Add(item);
                    }
                }
            }
            else
            {
                DisplayEmployees(SelectedCompany);
            }
        }

        /// <summary>
        /// On confirmation the employee moves from the candidates to the recipients, leaves the
        /// displayed list, and the popup closes.
        /// </summary>
        private void PerformAddEmployee(EmployeeITEM employee)
        {
            UserDialogs.Instance.Confirm(new ConfirmConfig()
            {
                Message = AppResources.YouWant + " " + employee.Name + " " + AppResources.ToRepostList,
                OkText = AppResources.Yes,
                CancelText = AppResources.No,
                Title = AppResources.AddEmployee,
                OnAction = (confirmed) => {
                    if (confirmed)
                    {
                        EmployeesToSend.Add(employee);

                        EmployeesList.Remove(employee);
                        if (EmployeesToDisplay.Contains(employee))
                        {
                            EmployeesToDisplay.Remove(employee);
                        }

                        PerformClosePopEmployees();
                    }
                }
            });
        }

        /// <summary>
        /// On confirmation the employee leaves the recipients. The employee returns to the
        /// candidates only if the candidates were already loaded; adding to an empty list would
        /// make PerformShowEmployees skip the fetch. The employee is displayed again only if they
        /// match the current company filter.
        /// </summary>
        private void PerformRemoveEmployee(EmployeeITEM employee)
        {
            UserDialogs.Instance.Confirm(new ConfirmConfig()
            {
                Message = AppResources.YouWantRemove + " " + employee.Name + " " + AppResources.FromList,
                OkText = AppResources.Yes,
                CancelText = AppResources.No,
                Title = AppResources.Remove,
                OnAction = (confirmed) => {
                    if (confirmed)
                    {
                        EmployeesToSend.Remove(employee);

                        if (EmployeesList.Count > 0)
                        {
                            EmployeesList.Add(employee);
                            if (SelectedCompany.Id == 0 || employee.Plant.Equals(SelectedCompany.Abbreviation))
                            {
                                if (!EmployeesToDisplay.Contains(employee))
                                {
                                    EmployeesToDisplay.Add(employee);
                                }
                            }
                        }
                    }
                }
            });
        }

        private void PerformClosePopEmployees()
        {
            PopEmployees = false;
        }


        private void PerformClosePopSignature()
        {
            PopSignature = false;
        }

        private void PerformOpenPopSignature()
        {
            PopSignature = true;
        }

        /// <summary>
        /// Requires a StreamImageSource, and reads a buffer sized by the stream's Length in a
        /// single Read call.
        /// </summary>
        public async Task<byte[]> ConvertImageSourceToBytesAsync(ImageSource imageSource)
        {
            Stream stream = await ((StreamImageSource)imageSource).Stream(CancellationToken.None);
            byte[] result = new Byte[stream.Length];
            stream.Read(result, 0, result.Length);
            return result;
        }

        /// <summary>
        /// Exports the pad as PNG and copies it to a byte array. Those bytes back both the preview
        /// image and Base64Sign, which SignReport sends. A null stream means an empty pad and
        /// leaves HaveSign unchanged. The finally block always closes the popup and clears the pad,
        /// even after an error.
        /// </summary>
        public async void GetSignature(SignaturePadView sign)
        {
            var success = true;
            try
            {
                var imgStream = await sign.GetImageStreamAsync(SignatureImageFormat.Png);

                if (imgStream != null)
                {
                    byte[] data = null;
                    using (var memory = new MemoryStream())
                    {
                        imgStream.CopyTo(memory);
                        data = memory.ToArray();
                    }

                    // Each call of the factory returns its own stream over the same bytes, so the
                    // image can be read more than once.
                    SignatureImage = ImageSource.FromStream(() =>
                    {
                        return new MemoryStream(data);
                    });
                    Base64Sign = Convert.ToBase64String(data);
                }
                else
                {
                    success = false; //signature is empty
                }
            }
            catch (Exception e)
            {
                success = false;
                Crashes.TrackError(e, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Error getting signature, please contact support", AppResources.Ok);
            }
            finally
            {
                if (success)
                {
                    HaveSign = true;
                }
                PopSignature = false;
                sign.Clear();
            }
        }

        /// <summary>
        /// Clearing all three values makes CheckRequirements fail until a new signature is
        /// captured.
        /// </summary>
        public void PerformRemoveSignature()
        {
            SignatureImage = null;
            Base64Sign = null;
            HaveSign = false;
        }

        #endregion

        #region Getters and Setters

        public bool IsVisible
        {
            get => _isVisible;
            set { SetProperty(ref _isVisible, value); }
        }

        public ObservableCollection<CompaniesItem> CompanysList
        {
            get => _companysList;
            set { SetProperty(ref _companysList, value); }
        }

        /// <summary>
        /// The command is created on first access and reused afterwards, as are the other lazily
        /// built commands below.
        /// </summary>
        public ICommand ShowEmployees => showEmployees ?? (showEmployees = new Command(PerformShowEmployees));
        public bool HaveSign
        {
            get => _haveSign;
            set { SetProperty(ref _haveSign, value); }
        }

        public string Base64Sign
        {
            get => _base64Sign;
            set { SetProperty(ref _base64Sign, value); }
        }

        public ImageSource SignatureImage
        {
            get => _signatureImage;
            set { SetProperty(ref _signatureImage, value); }
        }

        public bool PopSignature
        {
            get => _popSignature;
            set { SetProperty(ref _popSignature, value); }
        }

        public ObservableCollection<EmployeeITEM> EmployeesList
        {
            get => _employeesList;
            set { SetProperty(ref _employeesList, value); }
        }

        public ObservableCollection<EmployeeITEM> EmployeesToDisplay
        {
            get => _employeesToDisplay;
            set { SetProperty(ref _employeesToDisplay, value); }
        }

        public ObservableCollection<EmployeeITEM> EmployeesToSend
        {
            get => _employeesToSend;
            set { SetProperty(ref _employeesToSend, value); }
        }

        public bool PopEmployees
        {
            get => _popEmployees;
            set { SetProperty(ref _popEmployees, value); }
        }

        public Language SelectedLanguage
        {
            get => _selectedLanguage;
            set { SetProperty(ref _selectedLanguage, value); }
        }

        public ObservableCollection<Language> SupportedLanguages
        {
            get => _supportedLanguages;
            set { SetProperty(ref _supportedLanguages, value); }
        }

        /// <summary>
        /// Every assignment, including null or the same value, calls DisplayEmployees, because the
        /// call does not depend on the result of SetProperty.
        /// </summary>
        public CompaniesItem SelectedCompany
        {
            get => _selectedCompany;
            set
            {
                SetProperty(ref _selectedCompany, value);
                DisplayEmployees(value);
            }
        }

        public ICommand ClosePopEmployees => closePopEmployees ?? (closePopEmployees = new Command(PerformClosePopEmployees));

        public ICommand ClosePopSignature => closePopSignature ?? (closePopSignature = new Command(PerformClosePopSignature));

        public ICommand OpenPopSignature => openPopSignature ?? (openPopSignature = new Command(PerformOpenPopSignature));

        /// <summary>
        /// Month and day are not zero-padded, so month 3 appears as "3", not "03".
        /// </summary>
        public string DateToString(DateTime date)
        {
            return date.Year + "-" + date.Month + "-" + date.Day;
        }

        /// <summary>
        /// On failure the error is reported and the field keeps its previous value, which is null
        /// on first load, so the email subject ends without a name.
        /// </summary>
        public async Task GetNameUser()
        {
            try
            {
                NameUser = await SecureStorage.GetAsync("NameUser");
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Error getting user´s name, please contact support", AppResources.Ok);
            }
        }
        /// <summary>
        /// On failure the error is reported and the field keeps its previous value, which becomes
        /// the CC of the sent email.
        /// </summary>
        public async Task GetEmailUser()
        {
            try
            {
                EmailUser = await SecureStorage.GetAsync("EmailUser");
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Error getting user´s email, please contact support", AppResources.Ok);
            }
        }
        /// <summary>
        /// Wraps PerformFinishReport; the command does not pass its own availability on to the
        /// view.
        /// </summary>
        public ICommand FinishEditReport => finishEditReport ?? (finishEditReport = new Command(PerformFinishReport));

        #endregion
    }
}
