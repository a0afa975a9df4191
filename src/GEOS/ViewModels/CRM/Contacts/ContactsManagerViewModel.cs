/*
 * Loads the customer contacts and the country catalogue from the API once, then shows the active
 * contacts as a searchable, filterable list. LoadInfo builds CustomersList plus the group, region
 * and department picker options. After that, every view of the data is derived from CustomersList,
 * which is never changed again. Apply, clear and remove commands keep the FiltersList balloons and
 * the Selected* properties in step, then call AdjustList to rebuild CustomersToDisplay. The search
 * handler debounces typing and combines a name match with the same filter rule. Choosing a region
 * narrows the country picker through the SelectedRegion setter.
 */
using System;
using System.Timers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Diacritics.Extensions;
using GEOS.Models;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.CRM.Contacts
{
    public class ContactsManagerViewModel : BaseViewModel
    {
        /// <summary>
        /// A non-null value here is what OnAppearing treats as already loaded. If the first API
        /// call fails, it stays null and the next appearance tries again.
        /// </summary>
        private CostumersResponse CustomersResponse;
        private CountriesResponse CountriesResponse;
        APIServices api;
        bool _isVisible;
        List<CostumerITEM> _customersList;
        ObservableCollection<CostumerITEM> _customersToDisplay;
        string _customersCount;
        List<EnumeratedItem> _groupList;
        string _selectedGroup;
        List<EnumeratedItem> _regionList;
        EnumeratedItem _selectedRegion;
        List<EnumeratedItem> _departmentList;
        EnumeratedItem _selectedDepartment;
        ObservableCollection<Countri> _countriesToDisplay;
        Countri _selectedCountry;
        Command clearFilters;
        Command applyFilter;
        ObservableCollection<FilterBallon> _filtersList;

        public Command<CostumerITEM> CustomerTapped { get; }
        public Command<FilterBallon> RemoveFromFilter { get; }

        /// <summary>
        /// Replaced on every search keystroke, so only the most recent search can update the list.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public ContactsManagerViewModel()
        {
            api = new APIServices();
            CustomerTapped = new Command<CostumerITEM>(PerformCustomerTapped);
            GroupList = new List<EnumeratedItem>();
            RegionList = new List<EnumeratedItem>();
            DepartmentList = new List<EnumeratedItem>();
            FiltersList = new ObservableCollection<FilterBallon>();
            RemoveFromFilter = new Command<FilterBallon>(PerformRemoveFromFilter);
        }

        /// <summary>
        /// The impersonation banner is refreshed on every appearance, but data is fetched only
        /// until CustomersResponse is set.
        /// </summary>
        public async void OnAppearing()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }

            if (CustomersResponse == null)
            {
                await LoadInfo();
            }
        }

        private async Task LoadInfo()
        {
            // The loading dialog is hidden at the end of the method on every path, including the
            // navigate-back path.
            UserDialogs.Instance.ShowLoading(AppResources.Loading);

            try
            {
                CustomersResponse = await api.GetCostumers();
                CountriesResponse = await api.GetAllCountries();
            }
            catch (Exception ex)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopUpNoConnection(null, null, ex));
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                // Both responses must be present and non-empty. Otherwise, for example after a
                // failed request or an empty contact list, the page navigates back to the previous
                // one.
                if (CustomersResponse != null && CountriesResponse != null && CustomersResponse.Contacts.Count > 0 && CountriesResponse.Countries.Count > 0)
                {
                    CustomersList = new List<CostumerITEM>();
                    foreach (Contact contact in CustomersResponse.Contacts)
                    {
                        // Only contacts whose Inactive text is exactly "false" are listed. Any
                        // other value, such as "true" or "False", leaves the contact out of the
                        // list, though its group, region and department still become picker
                        // options below.
                        if (contact.Inactive.Equals("false"))
                        {
                            // Missing name parts become empty strings. For example, FirstName
                            // "Ana" with LastName "Ruiz" gives Name "Ana Ruiz" and
                            // NameAbbreviation "AR", while "Ana" with no last name gives "Ana "
                            // and "A". The flag is looked up in the countries list before it is
                            // sorted below.
                            CustomersList.Add(new CostumerITEM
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
                                CountryFlag = ReturnCountryFlag(contact.Country),
                                CompetitorAffinity = contact.CompetitorAffinity,
                                InfluenceLevel = contact.InfluenceLevel,
                                TELTAREXAffinity = contact.TeltarexAffinity
                            });
                        }

                        // Groups, regions and departments are collected from every contact,
                        // inactive ones included, so a picker value may match no displayed
                        // contact. Each name is added once, and the first occurrence fixes its
                        // order. An empty or null name adds no option.
                        if (GroupList.Where(g => g.Namel18N.Equals(contact.Group)).FirstOrDefault() == null && !string.IsNullOrEmpty(contact.Group))
                        {
                            GroupList.Add(new EnumeratedItem { Namel18N = contact.Group });
                        }

                        if (RegionList.Where(r => r.Namel18N.Equals(contact.Region)).FirstOrDefault() == null && !string.IsNullOrEmpty(contact.Region))
                        {
                            RegionList.Add(new EnumeratedItem { Namel18N = contact.Region });
                        }

                        if (DepartmentList.Where(d => d.Namel18N.Equals(contact.Department)).FirstOrDefault() == null && !string.IsNullOrEmpty(contact.Department))
                        {
                            DepartmentList.Add(new EnumeratedItem { Namel18N = contact.Department });
                        }
                    }

                    var orderedCountries = CountriesResponse.Countries.OrderBy(countri => countri.Name);
                    foreach (Countri country in orderedCountries)
                    {
                        if (country.Id != 240)
                        {
                            country.Image = "flag_" + country.Code;
                        }
                    }
                    CountriesResponse.Countries = new List<Countri>(orderedCountries);

                    // The country picker collection is created only once. The SelectedRegion
                    // setter relies on it being non-null before it narrows or resets the picker.
                    if (CountriesToDisplay == null)
                    {
                        CountriesToDisplay = new ObservableCollection<Countri>(CountriesResponse.Countries);
                    }

                    CustomersToDisplay = new ObservableCollection<CostumerITEM>(CustomersList);
                    // The count label is built as the Count resource, a colon and the number, for
                    // example "Count: 42".
                    CustomersCount = string.Format("{0}: {1}", AppResources.Count, CustomersToDisplay.Count());
                    await Task.Delay(50);
                    IsVisible = true;
                }
                else
                {
                    await Shell.Current.GoToAsync("..");
                }
            }

            await Task.Delay(150);
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// The busy check blocks repeated taps while a navigation is running. The assignment inside
        /// ShowLoading also sets the view model's Title to the loading text.
        /// </summary>
        private async void PerformCustomerTapped(CostumerITEM customer)
        {
            if (GetBusyStatus() != BusyStatus.Busy)
            {
                UserDialogs.Instance.ShowLoading(Title = AppResources.Loading);
                await Task.Delay(100);
                string jsonCostumer = JsonConvert.SerializeObject(customer, Formatting.Indented);
                jsonCostumer = ReplaceSpecialCharactersToSerialize(jsonCostumer); //Antes de enviar, hacemos una serie de cambios para evitar problemas de codificación html (descrito en la función)
                // The customer travels to the detail page as JSON in the route's query string,
                // after ReplaceSpecialCharactersToSerialize has rewritten it.
                await Shell.Current.GoToAsync("InfoCustomerPage?CustomerJson=" + jsonCostumer);
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public List<CostumerITEM> CustomersList
        {
            get => _customersList;
            set => SetProperty(ref _customersList, value);
        }

        public ObservableCollection<CostumerITEM> CustomersToDisplay
        {
            get => _customersToDisplay;
            set => SetProperty(ref _customersToDisplay, value);
        }

        public string CustomersCount
        {
            get => _customersCount;
            set => SetProperty(ref _customersCount, value);
        }

        public List<EnumeratedItem> GroupList
        {
            get => _groupList;
            set => SetProperty(ref _groupList, value);
        }

        public string SelectedGroup
        {
            get => _selectedGroup;
            set => SetProperty(ref _selectedGroup, value);
        }

        public List<EnumeratedItem> RegionList
        {
            get => _regionList;
            set => SetProperty(ref _regionList, value);
        }

        /// <summary>
        /// Clearing the region restores every country in a new collection. Choosing a region
        /// refills the existing collection instead. Nothing happens to the picker before LoadInfo
        /// has created it, and the selected country is not changed here.
        /// </summary>
        public EnumeratedItem SelectedRegion
        {
            get => _selectedRegion;
            set
            {
                SetProperty(ref _selectedRegion, value);

                if (CountriesToDisplay != null)
                {
                    if (value == null)
                    {
                        CountriesToDisplay = new ObservableCollection<Countri>(CountriesResponse.Countries);
                    }
                    else
                    {
                        // DisplayCountriesByRegion is async void and is not awaited, so the setter
                        // returns before the picker has been refilled.
                        DisplayCountriesByRegion(value.Namel18N);
                    }
                }
            }
        }

        public List<EnumeratedItem> DepartmentList
        {
            get => _departmentList;
            set => SetProperty(ref _departmentList, value);
        }

        public EnumeratedItem SelectedDepartment
        {
            get => _selectedDepartment;
            set => SetProperty(ref _selectedDepartment, value);
        }

        public ObservableCollection<Countri> CountriesToDisplay
        {
            get => _countriesToDisplay;
            set => SetProperty(ref _countriesToDisplay, value);
        }

        public Countri SelectedCountry
        {
            get => _selectedCountry;
            set => SetProperty(ref _selectedCountry, value);
        }

        /// <summary>
        /// Each command is created on first access and then reused.
        /// </summary>
        public ICommand ClearFilters => clearFilters ?? (clearFilters = new Command(PerformClearFilters));

        public ICommand ApplyFilter => applyFilter ?? (applyFilter = new Command(PerformApplyFilter));

        public ObservableCollection<FilterBallon> FiltersList
        {
            get => _filtersList;
            set => SetProperty(ref _filtersList, value);
        }

        /// <summary>
        /// Countries are matched by exact, case-sensitive name. The result has a ".png" extension,
        /// unlike country.Image, and is an empty string when no country matches.
        /// </summary>
        private string ReturnCountryFlag(string countryName)
        {
            var country = CountriesResponse.Countries.FirstOrDefault(c => c.Name.Equals(countryName));
            if (country != null)
            {
                return "flag_" + country.Code + ".png";
            }
            return "";
        }

        /// <summary>
        /// Función que actualiza la lista de filtros activos en función de los filtros activos y actualiza la lista a mostrar
        /// </summary>
        private async Task AdjustList()
        {
            // When another operation is busy, the call does nothing and the displayed list and
            // count stay as they were.
            if (GetBusyStatus() != BusyStatus.Busy)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(50);

                try
                {
                    // The old collection is emptied and then replaced with a new one, so views
                    // bound to it get a fresh instance.
                    CustomersToDisplay.Clear();

                    // Filtering depends only on whether any balloon exists. Once it does, the
                    // current Selected* values are all used, including ones picked after the last
                    // Apply. Any search text is not taken into account, so this shows the
                    // filter-only result.
                    if (FiltersList.Count > 0)
                    {
                        List<CostumerITEM> itemsFiltered = CustomersList.Where(customer => ((SelectedGroup == null || SelectedGroup.Equals(customer.Group)) &&
                        (SelectedRegion == null || SelectedRegion.Namel18N.Equals(customer.Region)) &&
                        (SelectedDepartment == null || SelectedDepartment.Namel18N.Equals(customer.Department)) &&
                        (SelectedCountry == null || SelectedCountry.Name.Equals(customer.Country)))).ToList();

                        CustomersToDisplay = new ObservableCollection<CostumerITEM>(itemsFiltered);
                    }
                    else
                    {
                        CustomersToDisplay = new ObservableCollection<CostumerITEM>(CustomersList);
                    }
                }
                finally
                {
                    // The count is refreshed in finally, so it is updated even if the filtering
                    // step throws.
                    CustomersCount = string.Format("{0}: {1}", AppResources.Count, CustomersToDisplay.Count());
                    await Task.Delay(50);
                    UserDialogs.Instance.HideLoading();
                }
            }
        }

        private async void PerformApplyFilter()
        {
            // Apply with nothing selected leaves the balloons and the list as they are.
            if (!String.IsNullOrEmpty(SelectedGroup) || SelectedRegion != null || SelectedCountry != null || SelectedDepartment != null)
            {
                // The balloons are rebuilt from scratch in the order group, region, country,
                // department. Their Type strings must match the cases in PerformRemoveFromFilter.
                FiltersList.Clear();

                if (!string.IsNullOrEmpty(SelectedGroup))
                {
                    FiltersList.Add(new FilterBallon { ValueToDisplay = SelectedGroup, Type = "group" });
                }

                if (SelectedRegion != null)
                {
                    FiltersList.Add(new FilterBallon { ValueToDisplay = SelectedRegion.Namel18N, Type = "region" });
                }

                if (SelectedCountry != null)
                {
                    FiltersList.Add(new FilterBallon { ValueToDisplay = SelectedCountry.Name, Type = "country" });
                }

                if (SelectedDepartment != null)
                {
                    FiltersList.Add(new FilterBallon { ValueToDisplay = SelectedDepartment.Namel18N, Type = "department" });
                }

                await AdjustList();
            }
        }

        /// <summary>
        /// Selections are always reset when anything is set. Setting SelectedRegion to null also
        /// restores the full country picker through its setter. The list is rebuilt only when
        /// balloons had been applied, because only balloons affect AdjustList.
        /// </summary>
        private async void PerformClearFilters()
        {
            if (FiltersList.Count > 0 || !string.IsNullOrEmpty(SelectedGroup) || SelectedRegion != null || SelectedCountry != null || SelectedDepartment != null)
            {
                SelectedGroup = null;
                SelectedRegion = null;
                SelectedCountry = null;
                SelectedDepartment = null;

                if(FiltersList.Count > 0)
                {
                    FiltersList.Clear();
                    await AdjustList();
                }
            }
        }

        /// <summary>
        /// Debounces typing. Each change cancels the previous pending search and waits 500 ms. For
        /// example, typing "jo" quickly means the search started for "j" finds its token cancelled
        /// and stops, and only "jo" goes on to search.
        /// </summary>
        public async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            var searchTerm = e.NewTextValue;
            // Whitespace-only text is treated as an empty search, which rebuilds the list through
            // AdjustList.
            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                searchTerm = string.Empty;
            }

            // Cancel the previous task (if it's running)
            _cancellationTokenSource.Cancel();

            // Create a new CancellationTokenSource and token
            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;

            // Add a delay of 500ms before executing the search operation
            await Task.Delay(500);

            if (token.IsCancellationRequested)
            {
                // The task was canceled before we could complete it
                return;
            }
            
            if (searchTerm != string.Empty)
            {
                // A single-character term changes nothing, so the list keeps its previous
                // contents.
                if (searchTerm.Count() > 1)
                {
                    searchTerm = searchTerm.ToLowerInvariant();
                    List<CostumerITEM> filteredItems;
                    try
                    {
                        // Names are lowercased, trimmed and stripped of diacritics, while the term
                        // is only lowercased and stripped of diacritics. For example, "jose"
                        // matches "José Pérez". The balloon filter rule is the same as in
                        // AdjustList. The token only stops the task from starting; a filter that
                        // has already started runs to the end.
                        filteredItems = await Task.Run(() =>
                        CustomersList.Where(customer => (customer.Name.ToLowerInvariant().Trim().RemoveDiacritics().Contains(searchTerm.RemoveDiacritics()))
                        && (FiltersList.Count == 0 || ((SelectedGroup == null || SelectedGroup.Equals(customer.Group)) &&
                            (SelectedRegion == null || SelectedRegion.Namel18N.Equals(customer.Region)) &&
                            (SelectedDepartment == null || SelectedDepartment.Namel18N.Equals(customer.Department)) &&
                            (SelectedCountry == null || SelectedCountry.Name.Equals(customer.Country))))).ToList(), token);
                    }
                    catch (OperationCanceledException)
                    {
                        // Thrown when the token is cancelled before Task.Run starts the work, so a
                        // newer keystroke has taken over.
                        return;
                    }

                    // A newer keystroke may have arrived while filtering ran, so results are shown
                    // only if this search is still the latest.
                    if (!token.IsCancellationRequested)
                    {
                        // Unlike AdjustList, the existing collection is emptied and refilled in
                        // place.
                        CustomersToDisplay.Clear();

                        foreach(var item in filteredItems)
                        {
                            CustomersToDisplay.Add(item);
                        }

                        CustomersCount = string.Format("{0}: {1}", AppResources.Count, CustomersToDisplay.Count());
                    }
                }
            }
            else
            {
                await AdjustList();
            }
        }

        /// <summary>
        /// Función que quita un filtro de la lista de filtros activos eliminandolo tanto de la lista a mostrar como de la lista de filtros, y asignando a la propiedad correspondiente del filtro quitado el valor null
        /// </summary>
        private async void PerformRemoveFromFilter(FilterBallon filter)
        {
            // The balloon is matched by Type rather than by instance, so the first balloon of that
            // type is removed.
            var filterToRemove = FiltersList.Where(f => f.Type.Equals(filter.Type)).FirstOrDefault();

            if (filterToRemove != null)
            {
                FiltersList.Remove(filterToRemove);

                // Clearing SelectedRegion also restores the full country picker through its
                // setter. An unknown Type removes the balloon without clearing any selection, and
                // the list is still rebuilt.
                switch (filter.Type)
                {
                    case "group":
                        SelectedGroup = null;
                        break;
                    case "region":
                        SelectedRegion = null;
                        break;
                    case "country":
                        SelectedCountry = null;
                        break;
                    case "department":
                        SelectedDepartment = null;
                        break;
                    default:
                        break;
                }

                await AdjustList();
            }
        }

        /// <summary>
        /// Keeps only countries whose Region exactly equals the chosen region name, in the order of
        /// the sorted country list.
        /// </summary>
        private async void DisplayCountriesByRegion(string region)
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(100);

            CountriesToDisplay.Clear();

            foreach (Countri country in CountriesResponse.Countries)
            {
                if (country.Region.Equals(region))
                {
                    CountriesToDisplay.Add(country);
                }
            }

            await Task.Delay(100);
            UserDialogs.Instance.HideLoading();
        }
    }
}
