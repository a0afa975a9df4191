/*
 * Backs a page that lists customer sites grouped by region and lets the user narrow the selected
 * region's list by sales owner, country and group. OnAppearing triggers LoadInfo, which fetches
 * customers and countries, fills the suggestion lists, builds the region groups and selects the
 * first group. Filter selections stay pending until ApplyFilter turns them into FiltersList
 * balloons and calls AdjustList, which rebuilds SitesToDisplay for the group at SelectedIndex
 * only. Changing SelectedIndex restores the previous group's full list and drops every filter, so
 * filters never carry over between regions.
 */
using Acr.UserDialogs;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using GEOS.Models.CRM;
using System.Linq;
using Newtonsoft.Json;
using GEOS.Services;
using Xamarin.Forms;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using GEOS.Views;
using GEOS.Resources;
using GEOS.Models;
using GEOS.ViewModels.Common;

namespace GEOS.ViewModels.CRM.Sites
{
    public class SitesManagerViewModel : BaseViewModel
    {
        /// <summary>
        /// A new client is created per view model and serves both requests in LoadInfo.
        /// </summary>
        private APIServices api;

        /// <summary>
        /// Doubles as the loaded flag: OnAppearing fetches again only while this is still null.
        /// </summary>
        private CustomersListResponse CustomersListResponse;
        /// <summary>
        /// Kept after loading because GetFlagOfCountry looks up flags in it each time a customer is
        /// expanded.
        /// </summary>
        private CountriesResponse CountriesResponse;

        /// <summary>
        /// Set false before loading and true only after a successful load, so the list stays hidden
        /// while data is missing.
        /// </summary>
        private bool _isVisible;
        public Boolean IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }
        }

        public ObservableCollection<GroupedSitesByRegion> _sitesByRegion;
        public ObservableCollection<GroupedSitesByRegion> SitesByRegion
        {
            get
            {
                return _sitesByRegion;
            }
            set { SetProperty(ref _sitesByRegion, value); }
        }

        /// <summary>
        /// Sentinel for the backing field, letting the setter skip deselecting a group when none
        /// was selected.
        /// </summary>
        const int UnselectedIndex = -1;
        private Int32 selectedIndex;
        public Int32 SelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            // The setter first undoes the state of the group being left, then marks the new one;
            // reading SitesByRegion by index assumes it is set whenever the index is not -1.
            set
            {
                if (selectedIndex != value)
                {
                    if (selectedIndex != UnselectedIndex)
                    {
                        SitesByRegion[selectedIndex].IsSelected = false;

                        // A filtered group is put back to its full SitesByCustomer list and count,
                        // so returning to it later shows everything again.
                        if (FiltersList.Count > 0)
                        {
                            SitesByRegion[selectedIndex].SitesToDisplay = new ObservableCollection<SitesOfCustomer>(SitesByRegion[selectedIndex].SitesByCustomer);
                            SitesByRegion[selectedIndex].SitesCount = String.Format("{0}: {1}", AppResources.Count, SitesByRegion[selectedIndex].SitesToDisplay.Count());
                        }
                    }

                    SetProperty(ref selectedIndex, value);

                    if (selectedIndex != UnselectedIndex)
                    {
                        SitesByRegion[selectedIndex].IsSelected = true;
                    }

                    // Pending and applied filters are wiped on any group change, but the new
                    // group's list is not rebuilt here.
                    if (FiltersList.Count > 0)
                    {
                        FiltersList.Clear();
                        SelectedSalesOwner = null;
                        SelectedCountry = null;
                        SelectedGroup = null;                        
                    }
                }
            }
        }

        private List<GroupCustomerClass> _groupList;
        public List<GroupCustomerClass> GroupList
        {
            get { return _groupList; }
            set { SetProperty(ref _groupList, value); }
        }

        private string _selectedGroup;
        public string SelectedGroup
        {
            get { return _selectedGroup; }
            set { SetProperty(ref _selectedGroup, value); }
        }

        Command clearFilters;
        /// <summary>
        /// Created lazily on first read and then reused.
        /// </summary>
        public ICommand ClearFilters => clearFilters ??
            (clearFilters = new Command(PerformClearFilters));

        private List<Countri> _countriesList;
        public List<Countri> CountriesList
        {
            get { return _countriesList; }
            set { SetProperty(ref _countriesList, value); }
        }

        private Countri _selectedCountry;
        public Countri SelectedCountry
        {
            get { return _selectedCountry; }
            set { SetProperty(ref _selectedCountry, value); }
        }

        Command applyFilter;
        public ICommand ApplyFilter => applyFilter ??
            (applyFilter = new Command(PerformApplyFilter));

        private List<SalesOwner> _salesOwnerList;
        public List<SalesOwner> SalesOwnerList
        {
            get { return _salesOwnerList; }
            set { SetProperty(ref _salesOwnerList, value); }
        }

        private string _selectedSalesOwner;
        public string SelectedSalesOwner
        {
            get { return _selectedSalesOwner; }
            set { SetProperty(ref _selectedSalesOwner, value); }
        }

        private ObservableCollection<FilterBallon> _filtersList;
        public ObservableCollection<FilterBallon> FiltersList
        {
            get { return _filtersList; }
            set { SetProperty(ref _filtersList, value); }
        }

        /// <summary>
        /// Takes the tapped customer row; each expansion recomputes the flag and country text of
        /// its sites.
        /// </summary>
        public Command<SitesOfCustomer> ShowHideSitesOfCustomer { get; }

        public Command<CustomerClass> SiteTapped { get; }

        public Command<FilterBallon> RemoveFromFilter { get; }

        /// <summary>
        /// Lists start empty rather than null so bindings and the Add calls in LoadInfo and
        /// FillSuggestionLists can run before any data arrives.
        /// </summary>
        public SitesManagerViewModel()
        {
            api = new APIServices();

            ShowHideSitesOfCustomer = new Command<SitesOfCustomer>(PerformShowHideSitesOfCustomer);
            SiteTapped = new Command<CustomerClass>(PerformSiteTapped);
            CountriesList = new List<Countri>();
            GroupList = new List<GroupCustomerClass>();
            SalesOwnerList = new List<SalesOwner>();
            FiltersList = new ObservableCollection<FilterBallon>();
            RemoveFromFilter = new Command<FilterBallon>(PerformRemoveFromFilter);
        }

        /// <summary>
        /// The impersonation label is refreshed on every appearance, while the data load runs only
        /// the first time or after CustomersListResponse stayed null.
        /// </summary>
        public async void OnAppearing()
        {
            IsImpersonate = Xamarin.Essentials.Preferences.Get("IsImpersonate", false);

            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Xamarin.Essentials.Preferences.Get("ImpersonateUser", "");
            }

            if (CustomersListResponse == null)
            {
                IsVisible = false;
                await LoadInfo();
            }
        }

        /// <summary>
        /// Any exception from either request shows the no-connection popup and is reported, then
        /// the finally block decides the outcome from what was received.
        /// </summary>
        private async Task LoadInfo()
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                CustomersListResponse = await api.GetCustomersList();
                CountriesResponse = await api.GetAllCountries();
            }
            catch (Exception ex)
            {
                PopUpNoConnection p = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(p);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                // Both responses must be present and at least one customer returned; otherwise the
                // loading dialog is hidden and the page navigates back one level.
                if (CustomersListResponse != null && CountriesResponse != null && CustomersListResponse.Customers.Count > 0)
                {
                    FillSuggestionLists();

                    LoadSitesByRegion();

                    // Countries are copied in name order with an image name of "flag_" plus the
                    // code; the country whose Id is 240 is left out of the filter list.
                    foreach (Countri c in CountriesResponse.Countries.OrderBy(countri => countri.Name))
                    {
                        if (c.Id != 240)
                        {
                            CountriesList.Add(new Countri()
                            {
                                Id = c.Id,
                                Image = "flag_" + c.Code,
                                Code = c.Code,
                                Continent = c.Continent,
                                Name = c.Name,
                            });
                        }
                    }

                    IsVisible = true;
                    // The short delay comes after IsVisible is set and before the loading dialog
                    // is hidden.
                    await Task.Delay(100);
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await Shell.Current.GoToAsync("..");
                }
            }
        }

        /// <summary>
        /// Adds each distinct group and sales owner by Id in order of first appearance, keeping the
        /// first object seen for an Id; customers without a group or owner add nothing. The lists
        /// are appended to, not reset.
        /// </summary>
        private void FillSuggestionLists()
        {
            foreach (CustomerClass customer in CustomersListResponse.Customers)
            {
                if (customer.Group != null)
                {
                    if (GroupList.Where(g => g.Id == customer.Group.Id).FirstOrDefault() == null)
                    {
                        GroupList.Add(customer.Group);
                    }
                }

                if (customer.SalesOwner != null)
                {
                    if (SalesOwnerList.Where(s => customer.SalesOwner.Id == s.Id).FirstOrDefault() == null)
                    {
                        SalesOwnerList.Add(customer.SalesOwner);
                    }
                }
            }
        }

        /// <summary>
        /// The first entry always holds every customer under the "All" label, followed by one entry
        /// per region in ascending region order.
        /// </summary>
        private void LoadSitesByRegion()
        {
            ObservableCollection<GroupedSitesByRegion> listResult = new ObservableCollection<GroupedSitesByRegion>();

            GroupedSitesByRegion allSites = new GroupedSitesByRegion(AppResources.All, CustomersListResponse.Customers);
            listResult.Add(allSites);

            // GroupBy keeps the order in which keys first appear, so sorting by Region beforehand
            // makes the region groups come out sorted.
            foreach (IGrouping<string, CustomerClass> customersByRegion in CustomersListResponse.Customers.OrderBy(customer => customer.Region).GroupBy(s => s.Region))
            {
                GroupedSitesByRegion g = new GroupedSitesByRegion(customersByRegion.Key, customersByRegion);
                listResult.Add(g);
            }

            SitesByRegion = listResult;
            // Setting the backing field to -1 directly keeps the setter from deselecting an old
            // index in the new collection, and guarantees that assigning 0 next is a real change
            // that marks the "All" group selected.
            selectedIndex = UnselectedIndex;
            SelectedIndex = 0;
        }

        /// <summary>
        /// Collapsing only flips the flag and arrow; expanding fills the flag image and bracketed
        /// country name of every site before showing them.
        /// </summary>
        private async void PerformShowHideSitesOfCustomer(SitesOfCustomer customer)
        {
            if (customer.IsExpanded)
            {
                customer.IsExpanded = false;
                customer.ArrowImage = "ic_notExpand_blue.png";
            }
            else
            {
                try
                {
                    UserDialogs.Instance.ShowLoading(AppResources.Loading);
                    // The delay yields so the loading dialog can appear before the loop runs; the
                    // finally block hides it even if a lookup throws.
                    await Task.Delay(50);

                    foreach (CustomerClass site in customer.Sites)
                    {
                        site.Flag_ISO = GetFlagOfCountry(site.Country);
                        site.CountryName = "(" + site.Country + ")";
                    }

                    customer.IsExpanded = true;
                    customer.ArrowImage = "ic_expand_blue.png";
                }
                finally
                {
                    UserDialogs.Instance.HideLoading();
                }
            }
        }

        /// <summary>
        /// Matches the site's country text against country names exactly and returns an empty image
        /// name when none matches; for example a match with Code "ES" gives "flag_ES.png".
        /// </summary>
        private string GetFlagOfCountry(string country)
        {
            Countri countri = CountriesResponse.Countries.Where(c => c.Name.Equals(country)).FirstOrDefault();

            if (countri == null)
            {
                return "";
            }

            return "flag_" + countri.Code + ".png";
        }

        /// <summary>
        /// Taps are ignored while busy; otherwise the site is serialized to JSON, passed through
        /// ReplaceSpecialCharactersToSerialize and sent to the SiteInfo route as the SiteInfoJson
        /// query value.
        /// </summary>
        private async void PerformSiteTapped(CustomerClass site)
        {
            if (GetBusyStatus() != BusyStatus.Busy)
            {
                UserDialogs.Instance.ShowLoading(Title = AppResources.Loading);
                await Task.Delay(50);

                var siteJson = JsonConvert.SerializeObject(site);
                siteJson = ReplaceSpecialCharactersToSerialize(siteJson);
                await Shell.Current.GoToAsync($"SiteInfo?SiteInfoJson={siteJson}");
            }
        }

        /// <summary>
        /// Rebuilds SitesToDisplay for the current group only; when the view model is busy nothing
        /// is rebuilt and the count is left unchanged.
        /// </summary>
        private async Task AdjustList()
        {
            if (GetBusyStatus() != BusyStatus.Busy)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(50);

                try
                {
                    // With applied filters each customer is rebuilt as a new collapsed
                    // SitesOfCustomer holding only matching sites; with none, the group's full
                    // list is restored.
                    if (FiltersList.Count > 0)
                    {
                        SitesByRegion[SelectedIndex].SitesToDisplay.Clear();

                        foreach (SitesOfCustomer customer in SitesByRegion[SelectedIndex].SitesByCustomer)
                        {
                            bool showCustomer = true;

                            // The group filter is compared with CustomerName, so a customer is
                            // kept only when its name equals SelectedGroup.
                            if (!string.IsNullOrEmpty(SelectedGroup))
                            {
                                if (!SelectedGroup.Equals(customer.CustomerName))
                                {
                                    showCustomer = false;
                                }
                            }

                            List<CustomerClass> siteList = new List<CustomerClass>();

                            if (showCustomer)
                            {
                                // Country and sales owner filter individual sites; if neither is
                                // set, the customer's own site list is reused unchanged.
                                if (SelectedCountry != null || !string.IsNullOrEmpty(SelectedSalesOwner))
                                {
                                    foreach (CustomerClass site in customer.Sites)
                                    {
                                        // Here true means the site fails a filter and is dropped;
                                        // false means it is kept.
                                        bool showSite = false;

                                        if (SelectedCountry != null && !site.Country.Equals(SelectedCountry.Name))
                                        {
                                            showSite = true;
                                        }

                                        if (site.SalesOwner == null && !string.IsNullOrEmpty(SelectedSalesOwner))
                                        {
                                            showSite = true;
                                        }
                                        else if (!showSite && !string.IsNullOrEmpty(SelectedSalesOwner))
                                        {
                                            if (!site.SalesOwner.FullName.Equals(SelectedSalesOwner))
                                            {
                                                showSite = true;
                                            }
                                        }

                                        // A site is kept only when showSite is still false after
                                        // both checks. Under a sales owner filter, sites
                                        // without a sales owner are left out.
                                        if (!showSite) { siteList.Add(site); }
                                    }

                                    // A customer whose sites were all filtered out is dropped,
                                    // e.g. three sites with none in the selected country removes
                                    // the customer.
                                    if (siteList.Count < 1)
                                    {
                                        showCustomer = false;
                                    }
                                }
                                else
                                {
                                    siteList = customer.Sites;
                                }
                            }

                            if (showCustomer)
                            {
                                SitesOfCustomer customerResult = new SitesOfCustomer()
                                {
                                    CustomerName = customer.CustomerName,
                                    Sites = siteList,
                                    SitesCount = siteList.Count,
                                    IsExpanded = false,
                                    ArrowImage = "ic_notExpand_blue.png",
                                };

                                SitesByRegion[SelectedIndex].SitesToDisplay.Add(customerResult);
                            }
                        }
                    }
                    else
                    {
                        SitesByRegion[SelectedIndex].SitesToDisplay = new ObservableCollection<SitesOfCustomer>(SitesByRegion[SelectedIndex].SitesByCustomer);
                    }
                }
                finally
                {
                    // The count text is recomputed even if rebuilding throws, e.g. two remaining
                    // customers give the Count label followed by ": 2".
                    SitesByRegion[SelectedIndex].SitesCount = String.Format("{0}: {1}", AppResources.Count, SitesByRegion[SelectedIndex].SitesToDisplay.Count());
                    await Task.Delay(50);
                    UserDialogs.Instance.HideLoading();
                }
            }
        }

        /// <summary>
        /// Nothing happens when no selection is made, so earlier balloons stay in place; otherwise
        /// the balloons are rebuilt from scratch from the current selections.
        /// </summary>
        private async void PerformApplyFilter()
        {
            if (!string.IsNullOrEmpty(SelectedSalesOwner) || SelectedCountry != null || !string.IsNullOrEmpty(SelectedGroup))
            {
                FiltersList.Clear();

                if (!string.IsNullOrEmpty(SelectedSalesOwner))
                {
                    // The Type strings here must match the cases in PerformRemoveFromFilter, which
                    // uses them to clear the right selection.
                    FiltersList.Add(new FilterBallon { Type = "salesowner", ValueToDisplay = SelectedSalesOwner });
                }

                if (SelectedCountry != null)
                {
                    FiltersList.Add(new FilterBallon { Type = "country", ValueToDisplay = SelectedCountry.Name });
                }

                if (!string.IsNullOrEmpty(SelectedGroup))
                {
                    FiltersList.Add(new FilterBallon { Type = "group", ValueToDisplay = SelectedGroup });
                }

                await AdjustList();
            }
        }

        /// <summary>
        /// Pending selections are always reset, but the list is rebuilt only when filters had
        /// actually been applied.
        /// </summary>
        private async void PerformClearFilters()
        {
            if (!string.IsNullOrEmpty(SelectedSalesOwner) || SelectedCountry != null || !string.IsNullOrEmpty(SelectedGroup) || FiltersList.Count > 0)
            {
                SelectedSalesOwner = null;
                SelectedCountry = null;
                SelectedGroup = null;

                if (FiltersList.Count > 0)
                {
                    FiltersList.Clear();
                    await AdjustList();
                }
            }
        }

        /// <summary>
        /// Removes the first balloon with the same Type and clears the selection that produced it;
        /// if that was the last balloon, AdjustList restores the group's full list.
        /// </summary>
        private async void PerformRemoveFromFilter(FilterBallon filter)
        {
            FilterBallon filterToRemove = FiltersList.Where(f => f.Type.Equals(filter.Type)).FirstOrDefault();
            if (filterToRemove != null)
            {
                FiltersList.Remove(filterToRemove);

                switch (filter.Type)
                {
                    case "group":
                        SelectedGroup = null;
                        break;
                    case "salesowner":
                        SelectedSalesOwner = null;
                        break;
                    case "country":
                        SelectedCountry = null;
                        break;
                }

                await AdjustList();
            }
        }
    }
}
