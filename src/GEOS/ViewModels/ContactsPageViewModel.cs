/*
 * Backs a contacts page: it loads the employee directory once into a master list, EmployeesList,
 * and keeps a second list, EmployeesToDisplay, that is rebuilt whenever filters or search text
 * change. OnAppearing triggers LoadAllEmployees, which fills the master list and the job-title and
 * department pickers. LoadCompaniesAndLocationsInfo fills the company and country pickers and
 * keeps CompaniesResponse, which CheckLocation reads whenever a location is selected. Applying
 * filters turns the picker selections into FilterBallon chips in FiltersList, but matching in
 * AdjustList and in the search handler reads the Selected* properties directly; FiltersList only
 * decides whether filtering happens at all. Each rebuild refreshes EmployeesCount, and every
 * loading overlay is hidden in a finally block.
 */
using Acr.UserDialogs;
using DevExpress.XamarinForms.DataGrid;
using Diacritics.Extensions;
using GEOS.Models;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace GEOS.ViewModels
{
    public class ContactsPageViewModel : BaseViewModel
    {
        /// <summary>
        /// One service instance serves both the employee and the company requests.
        /// </summary>
        APIServices api;
        /// <summary>
        /// Raw directory response; it stays null until the first successful load, and OnAppearing
        /// uses that to fetch only once.
        /// </summary>
        private EmployeesResponse AllEmployees;
        /// <summary>
        /// Kept after loading because CheckLocation maps an employee's Location abbreviation to a
        /// company entry and its country.
        /// </summary>
        private CompaniesModel CompaniesResponse;
        private ObservableCollection<CompaniesItem> _companiesList;
        private CompaniesItem _selectedCompany;
        private ObservableCollection<CompaniesItem> _locationsByCompaniesList;
        private CompaniesItem _selectedLocation;
        private ObservableCollection<EmployeeITEM> _employeesList;
        /// <summary>
        /// List the page shows; it is sometimes cleared and refilled in place and sometimes
        /// replaced with a new collection, so both paths must keep working.
        /// </summary>
        private ObservableCollection<EmployeeITEM> _employeesToDisplay;
        private Command clearFilters;
        private List<EnumeratedItem> _jobTitlesList;
        private EnumeratedItem _selectedJobTitle;
        private List<EnumeratedItem> _departmentsList;
        private EnumeratedItem _selectedDepartment;
        private ObservableCollection<FilterBallon> _filtersList;
        private Command applyFilter;
        private string _employeesCount;
        public Command<EmployeeITEM> EmployeeTapped { get; }
        public Command<FilterBallon> RemoveFromFilter { get; }
        /// <summary>
        /// Replaced on every search keystroke, so a delayed search started by an earlier keystroke
        /// finds its token cancelled and drops its result.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// All collections start empty rather than null, so LoadAllEmployees can test
        /// EmployeesList.Count and the filter code can clear and add without null checks.
        /// </summary>
        public ContactsPageViewModel()
        {
            api = new APIServices();
            EmployeesList = new ObservableCollection<EmployeeITEM>();
            CompaniesList = new ObservableCollection<CompaniesItem>();
            LocationsByCompaniesList = new ObservableCollection<CompaniesItem>();
            JobTitlesList = new List<EnumeratedItem>();
            DepartmentsList = new List<EnumeratedItem>();
            FiltersList = new ObservableCollection<FilterBallon>();
            EmployeeTapped = new Command<EmployeeITEM>(PerformShowEmpDetails);
            RemoveFromFilter = new Command<FilterBallon>(PerformRemoveFromFilter);
        }

        /// <summary>
        /// Copies the app's chosen culture into the thread culture so later culture-sensitive
        /// formatting follows the selected language, then sets the impersonation banner text.
        /// </summary>
        public async void OnAppearing()
        {
            System.Globalization.CultureInfo.CurrentCulture = LocalizationResourceManager.Current.CurrentCulture;

            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }

            // The loading dialog opened here is closed in the finally block of LoadAllEmployees,
            // so it closes even when the request fails.
            if (AllEmployees == null)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await LoadAllEmployees();
            }
        }

        /// <summary>
        /// The busy check stops a second tap from starting a second navigation while one is in
        /// progress.
        /// </summary>
        private async void PerformShowEmpDetails(EmployeeITEM employee)
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            // The short delay yields to the UI so the loading dialog can appear before
            // serialization and navigation start.
            await Task.Delay(50);

            // The photo source is cleared so the image object is not written into the JSON that
            // travels in the route query string.
            employee.PhotoSource = null;
            var JSON = JsonConvert.SerializeObject(employee);
            JSON = ReplaceSpecialCharactersToSerialize(JSON);
            await Shell.Current.GoToAsync($"ContactDetail?EmployeeJson={JSON}");
        }

        /// <summary>
        /// Requests every employee, shows a no-connection popup and reports the error on failure,
        /// and builds the page data in finally so the loading dialog is always hidden.
        /// </summary>
        private async Task LoadAllEmployees()
        {
            try
            {
                AllEmployees = await api.GetEmployees(null, null, true);
            }
            catch (Exception ex)
            {
                PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUpNoConnection);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                // Building only when the master list is still empty keeps a repeated call from
                // adding every employee twice.
                if (AllEmployees != null && EmployeesList.Count == 0)
                {
                    List<string> jobTitles = new List<string>();
                    List<string> departments = new List<string>();

                    foreach (ListActive employee in AllEmployees.ListActive)
                    {
                        // Only employees with an email and a job description become contacts. Job
                        // titles and departments below are still collected from anyone with a job
                        // description, so a picker value may match no listed contact.
                        if (!string.IsNullOrEmpty(employee.Email) && employee.JobDescription != null)
                        {
                            EmployeesList.Add(new EmployeeITEM()
                            {
                                ID = employee.Id,
                                Name = string.IsNullOrEmpty(employee.DisplayName) ? (employee.FirstName + " " + employee.LastName) : employee.DisplayName,
                                Plant = employee.JobDescription.Organization,
                                Location = employee.Location,
                                NameAbbreviation = ((string.IsNullOrEmpty(employee.FirstName) ? "" : employee.FirstName.Substring(0, 1)) + (string.IsNullOrEmpty(employee.LastName) ? "" : employee.LastName.Substring(0, 1))).ToUpper(),
                                Email = employee.Email,
                                JobTitle = employee.JobDescription.JobTitle,
                                Department = employee.JobDescription.Department,
                                JobCode = employee.JobDescription.JobCode,
                                Skype = employee.Skype,
                                MobilePhone = employee.MobilePhone,

                                PhotoSource = new UriImageSource
                                {
                                    Uri = new Uri("https://api.directory-service.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/" + employee.Code + ".png"),
                                    CacheValidity = TimeSpan.FromHours(0.5)
                                },
                            }); ;
                        }
                        // List.Contains keeps each title once; a null title can be added once as
                        // well.
                        if (employee.JobDescription != null && !jobTitles.Contains(employee.JobDescription.JobTitle))
                        {
                            jobTitles.Add(employee.JobDescription.JobTitle);
                        }
                        if (employee.JobDescription != null && !departments.Contains(employee.JobDescription.Department))
                        {
                            departments.Add(employee.JobDescription.Department);
                        }
                    }

                    // A separate collection is created so that filtering can clear and refill it
                    // without losing the master list.
                    EmployeesToDisplay = new ObservableCollection<EmployeeITEM>(EmployeesList); //Needed to be used in filters
                    // The text is the localized Count label, a colon and the number, for example
                    // the label followed by ": 42" for 42 contacts.
                    EmployeesCount = AppResources.Count + ": " + EmployeesToDisplay.Count();

                    // Picker entries are sorted with the default string ordering, and only
                    // Namel18N is set; the Id stays unset.
                    foreach (var jobTitle in jobTitles.OrderBy(s => s))
                    {
                        JobTitlesList.Add(new EnumeratedItem()
                        {
                            Namel18N = jobTitle
                        });
                    }
                    foreach (var department in departments.OrderBy(d => d))
                    {
                        DepartmentsList.Add(new EnumeratedItem()
                        {
                            Namel18N = department
                        });
                    }
                }
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Loads companies for the pickers. The busy guard returns before the loading dialog is
        /// shown, and the null-response return still passes through finally, so the dialog is
        /// hidden on every path.
        /// </summary>
        public async Task LoadCompaniesAndLocationsInfo()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                CompaniesResponse = await api.CompaniesInfo();

                if (CompaniesResponse == null)
                {
                    return;
                }

                foreach (var company in CompaniesResponse.Companies)
                {
                    // Organizations feed the company picker; CountryISO2 is turned into a resource
                    // name with a "flag_" prefix, so "ES" becomes "flag_ES".
                    if (company.IsOrganization == 1)
                    {
                        CompaniesList.Add(new CompaniesItem()
                        {
                            Abbreviation = company.Abbreviation,
                            Id = company.Id,
                            CountryISO2 = "flag_" + company.CountryISO2
                        });
                    }
                    // A company can be both an organization and a location. Locations are
                    // deduplicated by Country, so two sites in the same country give a single
                    // country entry.
                    if(company.IsLocation == 1 && LocationsByCompaniesList.Where(l => l.Country == company.Country).FirstOrDefault() == null)
                    {
                        LocationsByCompaniesList.Add(new CompaniesItem()
                        {
                            Country = company.Country,
                            CountryISO2 = "flag_" + company.CountryISO2
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUpNoConnection);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                await Task.Delay(50);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Does nothing when no picker has a selection. Otherwise the chips are rebuilt from
        /// scratch in the fixed order company, job title, department, location, with at most one
        /// chip of each type.
        /// </summary>
        private async void PerformApplyFilter()
        {
            if (SelectedCompany != null || SelectedJobTitle != null || SelectedDepartment != null || SelectedLocation != null)
            {
                FiltersList.Clear();
                if (SelectedCompany != null)
                    FiltersList.Add(new FilterBallon() { Id = SelectedCompany.Id, ValueToDisplay = SelectedCompany.Abbreviation, Type = "company" });
                if (SelectedJobTitle != null)
                    FiltersList.Add(new FilterBallon() { Id = SelectedJobTitle.Id, ValueToDisplay = SelectedJobTitle.Namel18N, Type = "jobTitle" });
                if (SelectedDepartment != null)
                    FiltersList.Add(new FilterBallon() { Id = SelectedDepartment.Id, ValueToDisplay = SelectedDepartment.Namel18N, Type = "department" });
                if (SelectedLocation != null)
                    FiltersList.Add(new FilterBallon() { ValueToDisplay = SelectedLocation.Country, Type = "location" });

                await AdjustList();
            }
        }

        /// <summary>
        /// Rebuilds the shown list from the master list. A null selection lets every employee pass
        /// that criterion, and the criteria are combined with AND. Company matches Plant against
        /// the company's Abbreviation, while department and job title match exact names.
        /// </summary>
        public async Task AdjustList()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(50);

            try
            {
                EmployeesToDisplay.Clear();
                // With no chips the list is reset to a full copy of the master list, even if
                // pickers still hold selections that were never applied.
                if (FiltersList.Count > 0)
                {
                    foreach (EmployeeITEM employee in EmployeesList)
                    {
                        if ((SelectedCompany == null || SelectedCompany.Abbreviation.Equals(employee.Plant))
                            && (SelectedDepartment == null || SelectedDepartment.Namel18N.Equals(employee.Department))
                            && (SelectedJobTitle == null || SelectedJobTitle.Namel18N.Equals(employee.JobTitle))
                            && (SelectedLocation == null || CheckLocation(employee.Location)))
                            EmployeesToDisplay.Add(employee);
                    }
                }
                else
                {
                    // A new collection instance is assigned here instead of refilling the old one,
                    // so bindings pick it up through the property setter.
                    EmployeesToDisplay = new ObservableCollection<EmployeeITEM>(EmployeesList);
                }
            }
            finally
            {
                EmployeesCount = AppResources.Count + ": " + EmployeesToDisplay.Count();

                // The delay before hiding gives the list a moment to update while the dialog is
                // still shown.
                await Task.Delay(50);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// True only when the first company whose Abbreviation equals the employee's Location is
        /// marked as a location and lies in the selected country. For example, a Location of "XYZ"
        /// that names a location in "France" passes when France is selected; an abbreviation with
        /// no matching company fails. It is called only while SelectedLocation is set, and it needs
        /// CompaniesResponse to be loaded.
        /// </summary>
        private bool CheckLocation(string employeeLocation)
        {
            CompaniesItem SearchedEmployeeLocation = CompaniesResponse.Companies.Where(c => c.Abbreviation.Equals(employeeLocation)).FirstOrDefault();

            if (SearchedEmployeeLocation != null)
            {
                if (SearchedEmployeeLocation.IsLocation == 1 && SearchedEmployeeLocation.Country.Equals(SelectedLocation.Country))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                //If no searchedEmployeeLocation is found, then return false;
                return false;
            }
        }

        /// <summary>
        /// Resets all four selections. The list is rebuilt only when chips existed; if selections
        /// were made but never applied, the shown list is already unfiltered.
        /// </summary>
        private async void PerformClearFilters()
        {
            if ((SelectedCompany != null || SelectedJobTitle != null || SelectedDepartment != null || SelectedLocation != null))
            {
                SelectedCompany = null;
                SelectedJobTitle = null;
                SelectedDepartment = null;
                SelectedLocation = null;
                if (FiltersList.Count > 0)
                {
                    FiltersList.Clear();
                    await AdjustList();
                }
            }
        }

        /// <summary>
        /// Looks up the chip by Type rather than by instance. Because PerformApplyFilter adds at
        /// most one chip per type, this removes exactly that chip, clears its matching selection
        /// and then filters again with the selections that remain.
        /// </summary>
        private async void PerformRemoveFromFilter(FilterBallon filter)
        {
            FilterBallon element = FiltersList.Where(f => f.Type.Equals(filter.Type)).FirstOrDefault();
            if(element != null)
            {
                FiltersList.Remove(element);
                switch (filter.Type)
                {
                    case "company":
                        SelectedCompany = null;
                        break;
                    case "jobTitle":
                        SelectedJobTitle = null;
                        break;
                    case "department":
                        SelectedDepartment = null;
                        break;
                    case "location":
                        SelectedLocation = null;
                        break;
                }
                await AdjustList();
            }
        }

        /// <summary>
        /// Handles search text with a 500 ms debounce. A null value is ignored, and whitespace-only
        /// text counts as empty, which restores the filtered view through AdjustList.
        /// </summary>
        public async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            string searchTerm = e.NewTextValue;
            if(searchTerm == null)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                searchTerm = string.Empty;
            }

            // Cancelling the previous source before creating a new one is what lets older pending
            // calls give up after their delay. For example, typing "m" and then "ma" quickly means
            // only the "ma" call goes on to search.
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;

            await Task.Delay(500);

            if (token.IsCancellationRequested)
            {
                return;
            }

            if (searchTerm != string.Empty)
            {
                // A one-character term leaves the current list untouched; searching starts at two
                // characters.
                if (searchTerm.Count() > 1)
                {
                    searchTerm = searchTerm.ToLowerInvariant();
                    // Filtering runs on a worker thread. Names are lowercased, trimmed and
                    // stripped of diacritics before the containment test, so typing "jose" finds
                    // "José".
                    var filteredList = await Task.Run(() =>
                    EmployeesList.Where(employee => 
                        {
                            if (employee.Name.ToLowerInvariant().Trim().RemoveDiacritics().Contains(searchTerm.RemoveDiacritics()))
                            {
                                // && binds tighter than ||, so the test reads: no chips, or every
                                // picker criterion passes. Active filters therefore narrow search
                                // results the same way AdjustList does.
                                if ((FiltersList.Count == 0) ||
                                    (SelectedCompany == null || string.Equals(employee.Plant, SelectedCompany.Abbreviation))
                                    && (SelectedJobTitle == null || string.Equals(employee.JobTitle, SelectedJobTitle.Namel18N))
                                    && (SelectedDepartment == null || string.Equals(employee.Department, SelectedDepartment.Namel18N))
                                    && (SelectedLocation == null || CheckLocation(employee.Location)))
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }).ToList(), token);
                    // A result is applied only if no newer keystroke arrived while filtering, so
                    // an older, slower search cannot overwrite a newer one.
                    if (!token.IsCancellationRequested)
                    {
                        // Results are copied into the existing collection instead of replacing it,
                        // unlike the no-filter path in AdjustList.
                        EmployeesToDisplay.Clear();
                        foreach (var employee in filteredList)
                        {
                            EmployeesToDisplay.Add(employee);
                        }
                        EmployeesCount = AppResources.Count + ": " + EmployeesToDisplay.Count();
                    }
                }
            }
            else
            {
                await AdjustList();
            }
        }

        public ObservableCollection<CompaniesItem> CompaniesList
        {
            get { return _companiesList; }
            set
            {
                SetProperty(ref _companiesList, value);
            }
        }

        public CompaniesItem SelectedCompany
        {
            get { return _selectedCompany; }
            set
            {
                SetProperty(ref _selectedCompany, value);
            }
        }

        public ObservableCollection<CompaniesItem> LocationsByCompaniesList
        {
            get { return _locationsByCompaniesList; }
            set
            {
                SetProperty(ref _locationsByCompaniesList, value);
            }
        }

        public CompaniesItem SelectedLocation
        {
            get { return _selectedLocation; }
            set
            {
                SetProperty(ref _selectedLocation, value);
            }
        }

        public ObservableCollection<EmployeeITEM> EmployeesList
        {
            get { return _employeesList; }
            set
            {
                SetProperty(ref _employeesList, value);
            }
        }

        public ObservableCollection<EmployeeITEM> EmployeesToDisplay
        {
            get { return _employeesToDisplay; }
            set
            {
                SetProperty(ref _employeesToDisplay, value);
            }
        }

        /// <summary>
        /// The command is created on first access and reused, so the page always binds to the same
        /// instance.
        /// </summary>
        public ICommand ClearFilters
        {
            get
            {
                if(clearFilters == null)
                {
                    clearFilters = new Command(PerformClearFilters);
                }
                return clearFilters;
            }
        }

        public List<EnumeratedItem> JobTitlesList
        {
            get { return _jobTitlesList; }
            set
            {
                SetProperty(ref _jobTitlesList, value);
            }
        }

        public EnumeratedItem SelectedJobTitle
        {
            get { return _selectedJobTitle; }
            set
            {
                SetProperty(ref _selectedJobTitle, value);
            }
        }

        public List<EnumeratedItem> DepartmentsList
        {
            get { return _departmentsList; }
            set
            {
                SetProperty(ref _departmentsList, value);
            }
        }

        public EnumeratedItem SelectedDepartment
        {
            get { return _selectedDepartment; }
            set
            {
                SetProperty(ref _selectedDepartment, value);
            }
        }

        public ObservableCollection<FilterBallon> FiltersList
        {
            get { return _filtersList; }
            set
            {
                SetProperty(ref _filtersList, value);
            }
        }

        /// <summary>
        /// Created on first access like ClearFilters; executing it runs PerformApplyFilter.
        /// </summary>
        public ICommand ApplyFilter
        {
            get
            {
                if(applyFilter == null)
                {
                    applyFilter = new Command(PerformApplyFilter);
                }
                return applyFilter;
            }
        }

        public string EmployeesCount
        {
            get { return _employeesCount; }
            set
            {
                SetProperty(ref _employeesCount, value);
            }
        }
    }
}
