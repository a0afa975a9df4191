/*
 * Drives a services list page. It loads the companies once and lets the user pick a country. It
 * then fetches that country's services for a date window and turns them into display rows in
 * ALLJobs. JobsToDisplay is then narrowed from ALLJobs by site, date, picker filters and a
 * debounced offer search. Many setters have side effects: setting SelectedTeltarexSite rebuilds
 * the list and the pickers, moving StartDate or EndDate outside MinDateLoaded/MaxDateLoaded
 * fetches again, and SelectedCustomer narrows the company and customer-country pickers.
 * Preferences carry the preferred country, pending status changes and refresh requests between
 * pages, and a long-press multi-select mode hands chosen rows to the report page as JSON in secure
 * storage.
 */
using GEOS.Models;
using GEOS.Models.TSM.Orders;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Input;
using GEOS.Resources;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using GEOS.ViewModels.Common;
using GEOS.Services;
using Newtonsoft.Json;
using GEOS.Views;

namespace GEOS.ViewModels.TSM.Services
{
    public partial class ServicesManagerViewModel : BaseViewModel
    {
        /// <summary>
        /// Service client created in the constructor and used for every server call this page
        /// makes.
        /// </summary>
        APIServices api;
        /// <summary>
        /// Companies fetched once. While this is null, OnAppearing treats the page as not yet
        /// loaded and runs LoadFirstInfo. PerformSearchCountry later reads it to find the plants of
        /// the chosen country.
        /// </summary>
        CompaniesModel CompaniesResponse;
        /// <summary>
        /// Raw response of the last services search. It is set to null before each fetch, so the
        /// finally block of PerformSearchCountry can tell whether the call succeeded.
        /// AjustFilterByCustomer scans it directly, across all sites.
        /// </summary>
        ServicesResponse ServicesResponse;
        /// <summary>
        /// Master list of display rows built from the last fetch. Every filter pass rebuilds
        /// JobsToDisplay from it rather than narrowing the visible list in place, so removing a
        /// filter brings rows back.
        /// </summary>
        List<JobsInfoToDisplay> ALLJobs;
        /// <summary>
        /// Plants and customer countries of the current site, collected by
        /// DisplayServices_and_FilterLists. The customer-country picker is restored from here when
        /// the customer filter is cleared.
        /// </summary>
        List<CompaniesItem> InitialCompaniesList;
        List<EnumeratedItem> InitialCustomerCountriesList;
        /// <summary>
        /// Workflow definitions fetched once and then kept. Only the first workflow is read: its
        /// transitions give each row its status name and color, and its first transition decides
        /// the language fallback.
        /// </summary>
        WorkflowsResponse WorkflowsResponse;



        //Page fields

        string formatDate;
        /// <summary>
        /// Bound page-state flags for the results area, the no-jobs message, the search expander
        /// and its title, and the cancel and initial buttons. Several are set by other setters
        /// rather than directly.
        /// </summary>
        bool isVisible;
        bool isNoJobsVisible;
        bool isExpanded;
        bool expanderTitleVisible;
        bool cancelBtnVisible;
        bool initialBtnVisible;
        /// <summary>
        /// Opacity of the page behind the search expander. The IsExpanded setter sets it to 0.25
        /// while the expander is open and to 1 otherwise.
        /// </summary>
        double pageOpacity;

        ObservableCollection<EnumeratedItem> countriesList_ToSearch;
        EnumeratedItem selectedCountry;
        EnumeratedItem currentCountry;
        /// <summary>
        /// Date window that the data in ALLJobs was fetched for. The date setters compare StartDate
        /// and EndDate against it to choose between a new server fetch and a local re-filter, and
        /// the search bar only applies dates that differ from it.
        /// </summary>
        DateTime MinDateLoaded;
        DateTime MaxDateLoaded;
        DateTime startDate;
        DateTime endDate;
        /// <summary>
        /// Rows currently shown. Some methods replace this collection and others clear and refill
        /// it, so bindings must follow the property rather than a single instance.
        /// </summary>
        ObservableCollection<JobsInfoToDisplay> jobsToDisplay;
        string jobsCount;
        ICommand searchCountry;
        ICommand cancelButton;
        ICommand clearFilters;

        /// <summary>
        /// Picker selections and their option lists. A selection only shows as a balloon in
        /// FiltersList after PerformApplyFilter, but DisplayFilteredJobs and the search bar read
        /// the Selected properties directly whenever any balloon exists.
        /// </summary>
        CompaniesItem selectedCompany;
        ObservableCollection<EnumeratedItem> customersList;
        EnumeratedItem selectedCustomer;
        bool companyEnabled;
        ObservableCollection<CompaniesItem> companiesList;
        ObservableCollection<EnumeratedItem> jobTypesList;
        EnumeratedItem selectedJobType;
        bool drawerIsEnable;
        ObservableCollection<EnumeratedItem> statusList;
        EnumeratedItem selectedStatus;
        ObservableCollection<EnumeratedItem> customerCountriesList;
        bool customerCountryEnabled;
        EnumeratedItem selectedCustomerCountry;
        ICommand applyFilter;
        /// <summary>
        /// Removes one filter balloon, clears the matching selection and filters the list again.
        /// </summary>
        public Command<FilterBallon> RemoveFromFilter { get; }
        ObservableCollection<FilterBallon> filtersList;


        /// <summary>
        /// Opens the detail page of a tapped row unless multi-select mode is active.
        /// </summary>
        public Command<JobsInfoToDisplay> ServiceTapped { get; }
        /// <summary>
        /// True while multi-select mode is on. While it is on, taps on rows do not navigate.
        /// </summary>
        bool longPressActive;
        ICommand longPressCommand;
        ICommand cancelCommand;
        string headIconImage;
        bool newBtnVisible;
        bool allSelected;
        /// <summary>
        /// Checks the selected rows and, if they pass, hands them to the report page.
        /// </summary>
        public Command SendServicesToNewReport { get; }

        /// <summary>
        /// Debounce source for the search bar. Each keystroke cancels the current source and
        /// replaces it with a new one.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Number of distinct sites in the last fetch. When it is above one, the site picker is
        /// shown.
        /// </summary>
        int teltarexSitesCount;
        bool moreThanOneSiteVisible;
        ObservableCollection<EnumeratedItem> teltarexSitesList;
        EnumeratedItem selectedTeltarexSite;



        /// <summary>
        /// While ALLJobs is null or empty, the StartDate and EndDate setters skip their reload and
        /// re-filter logic, so the date assignments here only store the values. The loaded window
        /// starts equal to the chosen dates.
        /// </summary>
        public ServicesManagerViewModel()
        {
            // Short date pattern of the current culture for the date pickers, for example M/d/yyyy
            // under en-US. FormatDate raises no change notification, so it is only set here.
            FormatDate = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            IsExpanded = true;
            InitialBtnVisible = true;

            api = new APIServices();

            // MinDateLoaded and MaxDateLoaded start equal to the dates. Until the user moves a
            // date, the filters therefore treat the dates as unchanged.
            MinDateLoaded = StartDate = DateTime.Today.AddMonths(-6);
            MaxDateLoaded = EndDate = DateTime.Today.AddMonths(6);

            ALLJobs = new List<JobsInfoToDisplay>();
            InitialCompaniesList = new List<CompaniesItem>();
            InitialCustomerCountriesList = new List<EnumeratedItem>();

            ServiceTapped = new Command<JobsInfoToDisplay>(PerformServiceTapped);
            SendServicesToNewReport = new Command(PerformSendServicesToNewReport);

            FiltersList = new ObservableCollection<FilterBallon>();
            RemoveFromFilter = new Command<FilterBallon>(PerformRemoveFromFilter);
        }

        #region Methods

        /// <summary>
        /// Runs each time the page appears. Companies are loaded first because both a pending
        /// status change and a refresh request lead to code that needs loaded data.
        /// PerformSearchCountry reads CompaniesResponse.Companies.
        /// </summary>
        public async void OnAppearing()
        {
            // Impersonation state and banner text come from preferences on every appearance, so
            // they follow changes made on other pages.
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }

            // Only the first appearance fetches companies. Later appearances keep the loaded
            // countries and rows.
            if (CompaniesResponse == null)
            {
                await LoadFirstInfo();
            }

            // Another page sets this flag together with a JSON payload when it changes a service's
            // status. The row is then updated here without a new fetch.
            if (Preferences.Get("ChangeStatusOfServiceInManagerList", false))
            {
                await ChangeServiceStatus();
            }

            //If we entered a new report or an OT/CA/SAV. or clicking the button from the popup that manage report's; it's equal to Appearing()
            if (Preferences.Get("TSM_ServicesList_NeedRefresh", false))
            {
                // Multi-select is switched off before reloading, so taps on the rebuilt list
                // navigate again.
                if(LongPressActive) { LongPressActive = false; }
                PerformSearchCountry();
            }
        }

        /// <summary>
        /// Applies a status change stored by another page to the matching rows. The payload is an
        /// EnumeratedItem: UtilData holds the service code, Id the new status id, Namel18N its name
        /// and ImagePath its color. Both ALLJobs and JobsToDisplay are searched, since the visible
        /// list may hold the same row or none of it. The flag and payload are cleared only when a
        /// payload was present. The loading dialog is hidden in every case.
        /// </summary>
        private async Task ChangeServiceStatus()
        {
            string jsonInfoToSend = Preferences.Get("jsonInfoToChangeServiceStatus", "");
            if (!string.IsNullOrEmpty(jsonInfoToSend))
            {
                EnumeratedItem info = JsonConvert.DeserializeObject<EnumeratedItem>(jsonInfoToSend);

                // First row whose code matches. If none matches, that list is left unchanged.
                JobsInfoToDisplay serviceOnAllJobs = ALLJobs.Where(j => j.Code.Equals(info.UtilData)).FirstOrDefault();
                if (serviceOnAllJobs != null)
                {
                    serviceOnAllJobs.StatusId = info.Id;
                    serviceOnAllJobs.StatusName = info.Namel18N;
                    serviceOnAllJobs.StatusColor = info.ImagePath;                   
                }

                JobsInfoToDisplay serviceToDisplay = JobsToDisplay.Where(j => j.Code.Equals(info.UtilData)).FirstOrDefault();
                if (serviceToDisplay != null)
                {
                    serviceToDisplay.StatusId = info.Id;
                    serviceToDisplay.StatusName = info.Namel18N;
                    serviceToDisplay.StatusColor = info.ImagePath;
                }

                // Clearing the flag and removing the key stops the same change from being applied
                // again on the next appearance.
                Preferences.Set("ChangeStatusOfServiceInManagerList", false);
                Preferences.Remove("jsonInfoToChangeServiceStatus");
            }

            await Task.Delay(100);
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Fetches all companies and builds the country picker from them. A failed call is tracked
        /// and shows the no-connection popup. The finally block then sees a null or empty response
        /// and navigates back, so the page never stays open without countries.
        /// </summary>
        private async Task LoadFirstInfo()
        {
            try
            {                
                CompaniesResponse = await api.CompaniesInfo();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                await PopupNavigation.Instance.PushAsync(new PopUpNoConnection(null, null, ex), true);
            }
            finally
            {
                if (CompaniesResponse == null || CompaniesResponse.Companies.Count == 0)
                {                    
                    UserDialogs.Instance.HideLoading();
                    await Shell.Current.GoToAsync("..");
                }
                else
                {
                    //Get the list of countries
                    List<EnumeratedItem> countriesList = new List<EnumeratedItem>();
                    // Only entries with IsCompany 1 and business type 285 count, and each country
                    // name is added once. Example: companies in Spain, Spain and France give
                    // France and Spain, sorted by name, with images "flag_" plus the two-letter
                    // code.
                    foreach (CompaniesItem company in CompaniesResponse.Companies)
                    {
                        if (company.IsCompany == 1 && company.BusinessType.Id == 285)
                        {
                            if (!countriesList.Any(c => c.Namel18N.Equals(company.Country)))
                            {
                                countriesList.Add(new EnumeratedItem { Namel18N = company.Country, ImagePath = "flag_" + company.CountryISO2 });
                            }
                        }
                    }
                    CountriesList_ToSearch = new ObservableCollection<EnumeratedItem>(countriesList.OrderBy(c => c.Namel18N));

                    // Restores the last searched country if it is still offered. Otherwise the
                    // picker stays empty, and the search asks the user to pick one.
                    string prefCountry = Preferences.Get("TSM_PrefCountryToSearch", "");
                    if (!string.IsNullOrEmpty(prefCountry))
                    {
                        if (CountriesList_ToSearch.Any(c => c.Namel18N.Equals(prefCountry)))
                        {
                            // Single finds exactly one entry, because each country name was added
                            // only once above.
                            SelectedCountry = CountriesList_ToSearch.Single(c => c.Namel18N.Equals(prefCountry));
                        }
                    }

                    await Task.Delay(100);
                    UserDialogs.Instance.HideLoading();
                }
            }
        }

        /// <summary>
        /// Runs a full search for the selected country. It resets the page, drops filters and the
        /// site selection, stores the country as preferred, and fetches services of all matching
        /// plants between StartDate and EndDate. Workflows are fetched the first time. The rows are
        /// then sorted and loaded. The date setters also call it when a date leaves the loaded
        /// window, and OnAppearing calls it on a refresh request.
        /// </summary>
        private async void PerformSearchCountry()
        {
            // Both here and in the other handlers, a Busy status makes the handler ignore the
            // request.
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            if (SelectedCountry == null)
            {
                // Without a country, only an alert is shown. No loading dialog is opened and
                // nothing is reset.
                await Application.Current.MainPage.DisplayAlert("", AppResources.SelectCountryToSearch, AppResources.Ok);
            }
            else
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                // The delay yields to the UI loop so the loading dialog can appear before the work
                // starts. The same pattern of short delays around ShowLoading and HideLoading
                // recurs throughout this page.
                await Task.Delay(50);                

                try
                {
                    if (IsVisible)
                    {
                        IsVisible = false;
                    }

                    // A copy, so later changes to the picker's SelectedCountry do not alter the
                    // country shown for the current results.
                    CurrentCountry = new EnumeratedItem { Namel18N = SelectedCountry.Namel18N, ImagePath = SelectedCountry.ImagePath };

                    if (InitialBtnVisible)
                    {
                        InitialBtnVisible = false;
                    }

                    if (IsExpanded)
                    {
                        IsExpanded = false;
                    }

                    // The preference is written only when it differs. LoadFirstInfo reads it to
                    // preselect this country next time.
                    if (!Preferences.Get("TSM_PrefCountryToSearch", "").Equals(CurrentCountry.Namel18N))
                    {
                        Preferences.Set("TSM_PrefCountryToSearch", CurrentCountry.Namel18N);
                    }

                    // Selections from the previous result set may not exist in the new one, so all
                    // of them and their balloons are dropped together.
                    if (SelectedCompany != null
                        || SelectedJobType != null
                        || SelectedCustomer != null
                        || SelectedStatus != null
                        || SelectedCustomerCountry != null)
                    {
                        SelectedCustomerCountry = null;
                        SelectedCompany = null;
                        SelectedCustomer = null;
                        SelectedJobType = null;
                        SelectedStatus = null;
                        FiltersList.Clear();
                    }

                    if (JobsToDisplay != null && JobsToDisplay.Count > 0)
                    {
                        JobsToDisplay.Clear();
                    }

                    // Setting the site to null makes its setter do nothing. The real site is set
                    // after loading, and that assignment triggers the rebuild.
                    SelectedTeltarexSite = null;

                    // Cleared so the finally block sees null when the fetch fails.
                    ServicesResponse = null;

                    //Get the list of companies of the country selected
                    string abbreviationsList = "";
                    // Joins the abbreviations of the country's qualifying companies. Example: AB
                    // and CD build "AB,CD,", and TrimEnd sends "AB,CD".
                    foreach (CompaniesItem company in CompaniesResponse.Companies)
                    {
                        if (company.IsCompany == 1 && company.BusinessType.Id == 285 && company.Country.Equals(CurrentCountry.Namel18N))
                        {
                            abbreviationsList += company.Abbreviation + ",";
                        }

                    }

                    // Dates are sent as yyyy-MM-dd with the invariant culture, so the request
                    // format does not follow the device locale.
                    ServicesResponse = await api.GetServicesByPlants(abbreviationsList.TrimEnd(','), StartDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), EndDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));

                    // Workflows are fetched only while none are held. Later searches reuse the
                    // first result.
                    if (WorkflowsResponse == null || WorkflowsResponse.Workflows.Count == 0)
                    {
                        WorkflowsResponse = await api.GetWorkFlows(14);
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex, await SendDataToAppCenter());
                    await PopupNavigation.Instance.PushAsync(new PopUpNoConnection(null, null, ex), true);
                }
                finally
                {
                    // Rows need both responses: services for the data and workflows for status
                    // names. If either is missing, only the loading dialog is closed.
                    if (ServicesResponse != null && WorkflowsResponse != null)
                    {
                        // Empty result: ALLJobs is cleared so the date setters skip their logic,
                        // and the no-jobs message shows. JobsToDisplay was already cleared above.
                        if (ServicesResponse.Services.Count == 0)
                        {
                            ALLJobs.Clear();
                            IsNoJobsVisible = true;

                            UserDialogs.Instance.HideLoading();
                        }
                        else
                        {
                            IsNoJobsVisible = false;

                            // TwoLetterISO selects the language of localized names. It is set once
                            // workflows are available, so the fallback check can inspect them.
                            if (string.IsNullOrEmpty(TwoLetterISO))
                            {
                                Get2LetterISO();
                            }

                            // Newest delivery date first. DeliveryDate must be exactly yyyy-MM-dd
                            // for ParseExact.
                            ServicesResponse.Services = ServicesResponse.Services.OrderByDescending(job => DateTime.ParseExact(job.DeliveryDate, "yyyy-MM-dd", null)).ToList();

                            await LoadListOfAllServices();

                            // The results area and the drawer are enabled only when at least one
                            // row was built.
                            if (ALLJobs.Count > 0)
                            {
                                DrawerIsEnable = true;
                                IsVisible = true;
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

        /// <summary>
        /// Turns fetched services into rows in ALLJobs and collects their sites. At least one
        /// workflow must exist. Each row gets a status color and localized name from the first
        /// transition starting at its status, an image from its reference cached for one hour, a
        /// localized title, and its delivery date both raw and as a short display date. An error
        /// shows a generic alert. The finally block still records the loaded window and picks the
        /// first site.
        /// </summary>
        private async Task LoadListOfAllServices()
        {
            try
            {
                ALLJobs.Clear();
                List<EnumeratedItem> teltarexSitesListAux = new List<EnumeratedItem>();

                Workflow workflow = WorkflowsResponse.Workflows[0];

                foreach (Service service in ServicesResponse.Services)
                {
                    JobsInfoToDisplay serviceToDisplay = new JobsInfoToDisplay();

                    //Get StatusName and StatusColor
                    Transition transition = workflow.Transitions.FirstOrDefault(t => t.StatusStart.Id == service.ServiceStatus.Id);

                    //Get Image
                    UriImageSource urlImg = new UriImageSource()
                    {
                        Uri = new Uri("https://images.example/GEOS/Images.aspx?filepath=/Article%20Visual%20Aids/" + HttpUtility.UrlEncode(service.Reference + "/" + service.Reference + ".png")),
                        CacheValidity = new System.TimeSpan(1, 0, 0) //1 hour
                    };

                    // Worked example: group ACME and plant P1 give GroupCompleteInfo "ACME - P1".
                    // An empty group gives " - P1". Plant is trimmed, and the title and status
                    // name are read with the current TwoLetterISO key.
                    serviceToDisplay = new JobsInfoToDisplay
                    {
                        Reference = service.Reference,
                        Code = service.Code,
                        StatusColor = transition != null ? transition.StatusStart.HtmlColor : string.Empty,
                        StatusName = transition != null ? transition.StatusStart.NameI18N[TwoLetterISO] : string.Empty,
                        StatusId = service.ServiceStatus.Id,
                        ImageType = urlImg,
                        Title = service.TitleI18N[TwoLetterISO],                                                
                        Plant = service.Plant.Trim(),
                        Offer = service.Offer,
                        OfferId = service.OfferId,
                        Group = service.Group,
                        GroupCompleteInfo = (service.Group != "" ? service.Group : "") + " - " + (service.Plant != "" ? service.Plant : ""),
                        GroupCountry_Flag = "flag_" + service.CountryIso2Code,
                        Country = service.Country,
                        Date = service.DeliveryDate,
                        DateToDisplay = DateTime.ParseExact(service.DeliveryDate, "yyyy-MM-dd", null).ToShortDateString(),
                        StartDate = service.OpenDate,
                        EndDate = service.EndDate,
                        TeltarexSite = service.TeltarexSite,
                        IsWorklogsRegistered = service.IsWorklogsRegistered
                    };

                    ALLJobs.Add(serviceToDisplay);

                    // Site names are collected once each, with an exact, case-sensitive
                    // comparison.
                    if (!teltarexSitesListAux.Where(e => e.Namel18N.Equals(service.TeltarexSite)).Any())
                    {
                        teltarexSitesListAux.Add(new EnumeratedItem() { Namel18N = service.TeltarexSite });
                    }
                }

                // With two or more sites, the list holds the All entry first, then the sites by
                // name. With one site, it holds only that site and no All entry. Example: sites S2
                // and S1 give All, S1, S2.
                TeltarexSitesList = new ObservableCollection<EnumeratedItem> { new EnumeratedItem() { Namel18N = AppResources.All } };
                if (teltarexSitesListAux.Count < 2)
                {
                    TeltarexSitesList.RemoveAt(0);
                    TeltarexSitesList = new ObservableCollection<EnumeratedItem>(teltarexSitesListAux);                    
                }
                else
                {
                    foreach (var site in teltarexSitesListAux.OrderBy(e => e.Namel18N))
                    {
                        TeltarexSitesList.Add(site);
                    }
                }               
                // The count drives MoreThanOneSiteVisible through its setter.
                TeltarexSitesCount = teltarexSitesListAux.Count;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
            }
            finally
            {                
                // The loaded window becomes the dates just fetched. When StartDate or EndDate
                // moved outside the old window and caused this fetch, the window grows to match.
                MinDateLoaded = StartDate;
                MaxDateLoaded = EndDate;

                await Task.Delay(150);
                UserDialogs.Instance.HideLoading();

                // Setting the site last triggers DisplayServices_and_FilterLists, which fills
                // JobsToDisplay and the filter pickers. TeltarexSitesList is empty when the
                // response has no services or every service shares one site that was added once,
                // so index 0 exists only when at least one service was loaded.
                SelectedTeltarexSite = TeltarexSitesList[0];
            }
        }

        /// <summary>
        /// Rebuilds JobsToDisplay and every picker list for one site, or for all rows when site is
        /// the localized All text. Each picker receives distinct values from the rows of that site:
        /// trimmed plants, titles with their images, non-empty customer groups, non-zero status ids
        /// and non-empty countries. Active filters are dropped because their values may not exist
        /// for the new site. The dates are then reset to the loaded window.
        /// </summary>
        private async Task DisplayServices_and_FilterLists(string site)
        {
            try
            {                
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(250);

                InitialCompaniesList.Clear();
                InitialCustomerCountriesList.Clear();

                List<EnumeratedItem> jobTypesListAux = new List<EnumeratedItem>();
                List<EnumeratedItem> customersListAux = new List<EnumeratedItem>();
                List<EnumeratedItem> statusListAux = new List<EnumeratedItem>();

                // The All entry is recognized only by comparing with the localized All text.
                if (site.Equals(AppResources.All))
                {
                    foreach (JobsInfoToDisplay service in ALLJobs)
                    {
                        if (!InitialCompaniesList.Where(c => c.Plant.Equals(service.Plant.Trim())).Any())
                        {
                            InitialCompaniesList.Add(new CompaniesItem { Plant = service.Plant.Trim(), CountryISO2 = service.GroupCountry_Flag });
                        }

                        if (!jobTypesListAux.Where(j => j.Namel18N.Equals(service.Title)).Any())
                        {
                            jobTypesListAux.Add(new EnumeratedItem { Namel18N = service.Title, ImageURL = service.ImageType });
                        }

                        if (!string.IsNullOrEmpty(service.Group) && !customersListAux.Where(c => c.Namel18N.Equals(service.Group)).Any())
                        {
                            customersListAux.Add(new EnumeratedItem { Namel18N = service.Group });
                        }

                        // Rows with status id 0 are still shown, but they add no option to the
                        // status picker.
                        if (service.StatusId != 0)
                        {
                            if (!statusListAux.Where(s => s.Id == service.StatusId).Any())
                            {
                                statusListAux.Add(new EnumeratedItem { Id = service.StatusId, Namel18N = service.StatusName, ImagePath = service.StatusColor });
                            }
                        }

                        if (!string.IsNullOrEmpty(service.Country) && !InitialCustomerCountriesList.Where(c => c.Namel18N.Equals(service.Country)).Any())
                        {
                            InitialCustomerCountriesList.Add(new EnumeratedItem { Namel18N = service.Country, ImagePath = service.GroupCountry_Flag });
                        }
                        JobsToDisplay = new ObservableCollection<JobsInfoToDisplay>(ALLJobs);
                    }
                }
                else
                {
                    // For a single site, a fresh collection is filled with only the rows of that
                    // site.
                    JobsToDisplay = new ObservableCollection<JobsInfoToDisplay>();
                    foreach (JobsInfoToDisplay service in ALLJobs)
                    {
                        if (service.TeltarexSite.Equals(site))
                        {
                            if (!InitialCompaniesList.Where(c => c.Plant.Equals(service.Plant.Trim())).Any())
                            {
                                InitialCompaniesList.Add(new CompaniesItem { Plant = service.Plant.Trim(), CountryISO2 = service.GroupCountry_Flag });
                            }

                            if (!jobTypesListAux.Where(j => j.Namel18N.Equals(service.Title)).Any())
                            {
                                jobTypesListAux.Add(new EnumeratedItem { Namel18N = service.Title, ImageURL = service.ImageType });
                            }

                            if (!string.IsNullOrEmpty(service.Group) && !customersListAux.Where(c => c.Namel18N.Equals(service.Group)).Any())
                            {
                                customersListAux.Add(new EnumeratedItem { Namel18N = service.Group });
                            }

                            if (service.StatusId != 0)
                            {
                                if (!statusListAux.Where(s => s.Id == service.StatusId).Any())
                                {
                                    statusListAux.Add(new EnumeratedItem { Id = service.StatusId, Namel18N = service.StatusName, ImagePath = service.StatusColor });
                                }
                            }

                            if (!string.IsNullOrEmpty(service.Country) && !InitialCustomerCountriesList.Where(c => c.Namel18N.Equals(service.Country)).Any())
                            {
                                InitialCustomerCountriesList.Add(new EnumeratedItem { Namel18N = service.Country, ImagePath = service.GroupCountry_Flag });
                            }

                            JobsToDisplay.Add(service);
                        }
                    }
                }                

                // Balloons and selections are cleared together so they stay in step.
                if (FiltersList.Count > 0)
                {
                    FiltersList.Clear();
                    SelectedCustomerCountry = null;
                    SelectedCompany = null;
                    SelectedCustomer = null;
                    SelectedJobType = null;
                    SelectedStatus = null;
                }

                // Pickers get sorted copies: companies by plant, the others by name.
                CompaniesList = new ObservableCollection<CompaniesItem>(InitialCompaniesList.OrderBy(c => c.Plant));
                JobTypesList = new ObservableCollection<EnumeratedItem>(jobTypesListAux.OrderBy(j => j.Namel18N));
                CustomersList = new ObservableCollection<EnumeratedItem>(customersListAux.OrderBy(c => c.Namel18N));
                StatusList = new ObservableCollection<EnumeratedItem>(statusListAux.OrderBy(s => s.Namel18N));
                CustomerCountriesList = new ObservableCollection<EnumeratedItem>(InitialCustomerCountriesList.OrderBy(cc => cc.Namel18N));

                // Resetting the dates to the loaded window runs the StartDate and EndDate setters.
                // Because the values equal MinDateLoaded and MaxDateLoaded, neither setter reloads;
                // they only re-filter the loaded list locally.
                StartDate = MinDateLoaded;
                EndDate = MaxDateLoaded;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
            }
            finally
            {
                // The customer-country picker is re-enabled because all selections were cleared
                // above. The count reflects whatever list is shown, even after an error.
                CustomerCountryEnabled = true;
                JobCount = $"{AppResources.Count}: {JobsToDisplay.Count}";
                await Task.Delay(250);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Closes the search expander without searching. Opening the expander disables the drawer
        /// through IsExpanded, so it is re-enabled here only when there are rows to act on.
        /// </summary>
        private void PerformCancelButton()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            IsExpanded = false;
            if (JobsToDisplay != null && JobsToDisplay.Count > 0)
            {
                DrawerIsEnable = true;
            }
        }

        /// <summary>
        /// Opens the detail page of a tapped row, passing its site as Plant, its code and its flag
        /// as query values. In multi-select mode a tap does nothing here.
        /// </summary>
        private async void PerformServiceTapped(JobsInfoToDisplay jobTapped)
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            if (!LongPressActive)
            {                
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(100);                
                await Shell.Current.GoToAsync($"ServicesDrawerPage?Plant={jobTapped.TeltarexSite}&Code={jobTapped.Code}&Country_Flag={jobTapped.GroupCountry_Flag}"); 
            }
        }

        /// <summary>
        /// Recomputes JobsToDisplay from ALLJobs. If the dates differ from the loaded window and no
        /// balloon exists, AdjustListByDate handles that date-only case. With no balloon and the
        /// full window, only the site limits the rows. With balloons, each row must pass the site,
        /// the inclusive date range and every non-null selection. This method and AdjustListByDate
        /// cannot call each other in a loop, because each hands over only on the opposite
        /// FiltersList count.
        /// </summary>
        private async Task DisplayFilteredJobs()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            if (StartDate != MinDateLoaded
                || EndDate != MaxDateLoaded)
            {
                if (FiltersList.Count == 0)
                {
                    AdjustListByDate();
                    return;
                }
            }

            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(50);

                // The list is cleared even when it is replaced a few lines below. Both paths end
                // with only the matching rows.
                JobsToDisplay.Clear();

                if (FiltersList.Count == 0)
                {
                    if (SelectedTeltarexSite.Namel18N.Equals(AppResources.All))
                    {
                        JobsToDisplay = new ObservableCollection<JobsInfoToDisplay>(ALLJobs);
                    }
                    else
                    {
                        foreach (JobsInfoToDisplay service in ALLJobs)
                        {
                            if (service.TeltarexSite.Equals(SelectedTeltarexSite.Namel18N))
                            {
                                JobsToDisplay.Add(service);
                            }
                        }
                    }
                }
                else
                {
                    foreach (JobsInfoToDisplay service in ALLJobs)
                    {
                        // Checks run in order, and once one fails the rest are skipped, so each
                        // row is parsed and compared at most once per field.
                        bool remove = false;

                        // Each row's date is parsed as yyyy-MM-dd, and both ends of the range are
                        // included.
                        DateTime checkIfInDate = DateTime.ParseExact(service.Date, "yyyy-MM-dd", null);
                        if (!SelectedTeltarexSite.Namel18N.Equals(AppResources.All)
                            && !service.TeltarexSite.Equals(SelectedTeltarexSite.Namel18N))
                        {
                            remove = true;
                        }                       
                        if (!remove && (checkIfInDate < StartDate || checkIfInDate > EndDate))
                        {
                            remove = true;
                        }
                        if (!remove && SelectedCustomer != null && !service.Group.Equals(SelectedCustomer.Namel18N))
                        {
                            remove = true;
                        }
                        // Company is compared against the trimmed plant, since rows store plants
                        // trimmed.
                        if (!remove && SelectedCompany != null && !service.Plant.Equals(SelectedCompany.Plant.Trim()))
                        {
                            remove = true;
                        }
                        if (!remove && SelectedJobType != null && !service.Title.Equals(SelectedJobType.Namel18N))
                        {
                            remove = true;
                        }
                        if (!remove && SelectedStatus != null && service.StatusId != SelectedStatus.Id)
                        {
                            remove = true;
                        }
                        // Customer country is matched by flag image rather than name, for example
                        // flag_ES against the row's GroupCountry_Flag.
                        if (!remove && SelectedCustomerCountry != null && !service.GroupCountry_Flag.Equals(SelectedCustomerCountry.ImagePath))
                        {
                            remove = true;
                        }
                        if (!remove)
                        {
                            JobsToDisplay.Add(service);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
            }
            finally
            {                
                JobCount = $"{AppResources.Count}: {JobsToDisplay.Count}";
                await Task.Delay(50);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Turns the current selections into balloons in a fixed order: customer, company, job
        /// type, status, customer country. These replace any old balloons, and the list is then
        /// filtered again. With no selection at all, nothing changes, so existing balloons and the
        /// list stay as they are.
        /// </summary>
        private async void PerformApplyFilter()
        {
            if (SelectedCompany != null
                || SelectedJobType != null
                || SelectedCustomer != null
                || SelectedStatus != null
                || SelectedCustomerCountry != null)
            {
                FiltersList.Clear();
                if (SelectedCustomer != null)
                {
                    FiltersList.Add(new FilterBallon { Type = "customer", ValueToDisplay = SelectedCustomer.Namel18N });
                }
                if (SelectedCompany != null)
                {
                    FiltersList.Add(new FilterBallon { Type = "company", ValueToDisplay = SelectedCompany.Plant });
                }
                if (SelectedJobType != null)
                {
                    FiltersList.Add(new FilterBallon { Type = "jobType", ValueToDisplay = SelectedJobType.Namel18N });
                }
                if (SelectedStatus != null)
                {
                    FiltersList.Add(new FilterBallon { Type = "status", ValueToDisplay = SelectedStatus.Namel18N });
                }
                if (SelectedCustomerCountry != null)
                {
                    FiltersList.Add(new FilterBallon { Type = "customerCountry", ValueToDisplay = SelectedCustomerCountry.Namel18N });
                }

                await DisplayFilteredJobs();
            }
        }

        /// <summary>
        /// Removes the balloon of the same type and clears that selection. Removing the customer
        /// also removes the company balloon, because the SelectedCustomer setter clears
        /// SelectedCompany, and the balloon would otherwise show a filter no longer in effect. If
        /// no balloon of that type exists, nothing happens.
        /// </summary>
        private async void PerformRemoveFromFilter(FilterBallon filter)
        {
            FilterBallon filterToRemove = FiltersList.Where(f => f.Type.Equals(filter.Type)).FirstOrDefault();
            if (filterToRemove != null)
            {
                FiltersList.Remove(filterToRemove);
                switch (filter.Type.ToString())
                {
                    case "company":
                        SelectedCompany = null;
                        break;
                    case "jobType":
                        SelectedJobType = null;
                        break;
                    case "customer":
                        SelectedCustomer = null;

                        if (FiltersList.Any(f => f.Type.Equals("company")))
                        {
                            FilterBallon subfilterToRemove = FiltersList.FirstOrDefault(f => f.Type.Equals("company"));
                            FiltersList.Remove(subfilterToRemove);
                        }
                        break;
                    case "status":
                        SelectedStatus = null;
                        break;
                    case "customerCountry":
                        SelectedCustomerCountry = null;
                        break;
                }

                await DisplayFilteredJobs();
            }
        }

        /// <summary>
        /// Clears every selection. The list is filtered again only when balloons existed, since
        /// selections that were never applied did not change the list.
        /// </summary>
        private async void PerformClearFilters()
        {
            if (SelectedCompany != null
                || SelectedJobType != null
                || SelectedCustomer != null
                || SelectedStatus != null
                || SelectedCustomerCountry != null)
            {
                SelectedCustomerCountry = null;
                SelectedCompany = null;
                SelectedCustomer = null;
                SelectedJobType = null;
                SelectedStatus = null;

                if (FiltersList.Count > 0)
                {
                    FiltersList.Clear();
                    await DisplayFilteredJobs();
                }
            }
        }

        /// <summary>
        /// Date-only filter used while no balloon exists. It keeps rows whose delivery date lies
        /// from StartDate to EndDate, both included, and that belong to the selected site or to any
        /// site under All. When balloons exist it defers to DisplayFilteredJobs, which applies the
        /// dates together with them.
        /// </summary>
        private async void AdjustListByDate()
        {
            if (FiltersList.Count == 0)
            {
                try
                {                    
                    UserDialogs.Instance.ShowLoading(AppResources.Loading);
                    await Task.Delay(50);

                    JobsToDisplay.Clear();

                    foreach (JobsInfoToDisplay service in ALLJobs)
                    {
                        DateTime start = DateTime.ParseExact(service.Date, "yyyy-MM-dd", null);
                        if (start >= StartDate && start <= EndDate)
                        {
                            if (SelectedTeltarexSite.Namel18N.Equals(AppResources.All)
                                || service.TeltarexSite.Equals(SelectedTeltarexSite.Namel18N))
                            {
                                JobsToDisplay.Add(service);
                            }
                        }
                    }
                }
                finally
                {
                    JobCount = $"{AppResources.Count}: {JobsToDisplay.Count}";
                    await Task.Delay(50);
                    UserDialogs.Instance.HideLoading();
                }
            }
            else
            {
                await DisplayFilteredJobs();
            }
        }

        /// <summary>
        /// Called from the SelectedCustomer setter without being awaited. It clears the company and
        /// customer-country selections, then rebuilds both pickers from that customer's services in
        /// ServicesResponse across all sites. Example: plants "P2 " and P1 in Spain give companies
        /// P1 and P2 and the single country Spain.
        /// </summary>
        private async void AjustFilterByCustomer()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(100);

            SelectedCompany = null;
            SelectedCustomerCountry = null;
            List<CompaniesItem> plantsAux = new List<CompaniesItem>();
            List<EnumeratedItem> customerCountriesAux = new List<EnumeratedItem>();

            foreach (Service service in ServicesResponse.Services)
            {
                if (SelectedCustomer.Namel18N.Equals(service.Group))
                {
                    if (!plantsAux.Any(c => c.Plant.Equals(service.Plant.Trim())))
                    {
                        // Flags are built from the service's own two-letter code, in the same form
                        // the rows use, so the customer-country filter can match them.
                        plantsAux.Add(new CompaniesItem { Plant = service.Plant.Trim(), CountryISO2 = "flag_" + service.CountryIso2Code });
                    }
                    if (!customerCountriesAux.Any(cc => cc.Namel18N.Equals(service.Country)))
                    {
                        customerCountriesAux.Add(new EnumeratedItem { Namel18N = service.Country, ImagePath = "flag_" + service.CountryIso2Code });
                    }
                }
            }

            CompaniesList = new ObservableCollection<CompaniesItem>(plantsAux.OrderBy(c => c.Plant));
            CustomerCountriesList = new ObservableCollection<EnumeratedItem>(customerCountriesAux.OrderBy(cc => cc.Namel18N));

            await Task.Delay(50);
            UserDialogs.Instance.HideLoading();
        }

        #region Searchbar for Services
        /// <summary>
        /// Debounced handler for the search bar. Each call cancels the previous token, waits 500 ms
        /// and stops if a newer keystroke replaced its token, so only the last text typed within
        /// half a second runs. Non-empty text filters ALLJobs by offer under the same site, date
        /// and filter rules. Empty or whitespace text restores the filtered list through
        /// DisplayFilteredJobs. Null text is ignored.
        /// </summary>
        public async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            string searchTerm = e.NewTextValue;
            if (searchTerm == null)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                searchTerm = string.Empty;
            }

            // cancel the task
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            CancellationToken token = _cancellationTokenSource.Token;

            // waiting for 500m

            await Task.Delay(500);

            if (token.IsCancellationRequested)
            {
                return;

            }

            if (searchTerm != string.Empty)
            {
                // Both the term and each offer are lowercased with the invariant culture, so the
                // match ignores case the same way on every device.
                searchTerm = searchTerm.ToLowerInvariant();

                // The text search matches only the offer, case-insensitively. The dates are
                // compared, both ends included, only when the user moved them off the loaded
                // window.
                var jobsFiltered = ALLJobs.Where(
                    job => job.Offer.ToLowerInvariant().Contains(searchTerm)
                    &&
                        (SelectedTeltarexSite.Namel18N.Equals(AppResources.All) || job.TeltarexSite.Equals(SelectedTeltarexSite.Namel18N))
                    &&
                    (
                        StartDate == MinDateLoaded || StartDate <= DateTime.ParseExact(job.Date, "yyyy-MM-dd", null))
                    &&
                    (
                        EndDate == MaxDateLoaded || EndDate >= DateTime.ParseExact(job.Date, "yyyy-MM-dd", null))
                    &&
                    (
                        FiltersList.Count == 0 || (
                        (SelectedCompany == null || job.Plant.Equals(SelectedCompany.Plant)) &&
                        (SelectedJobType == null || job.Title.Equals(SelectedJobType.Namel18N)) &&
                        (SelectedCustomer == null || job.Group.Equals(SelectedCustomer.Namel18N)) &&
                        (SelectedStatus == null || job.StatusId == SelectedStatus.Id) &&
                        (SelectedCustomerCountry == null || job.GroupCountry_Flag.Equals(SelectedCustomerCountry.ImagePath)))
                    )
                    ).ToList();

                // A second token check before the visible list is touched. Once a newer search
                // exists, this one leaves the list alone.
                if (token.IsCancellationRequested)
                {
                    return;
                }
                else
                {
                    // The visible list is refilled in place, and the count is updated to match.
                    JobsToDisplay.Clear();
                    foreach (var job in jobsFiltered)
                    {
                        JobsToDisplay.Add(job);
                    }

                    JobCount = $"{AppResources.Count}: {JobsToDisplay.Count}";
                }

            }
            else
            {
                await DisplayFilteredJobs();
            }
        }
        #endregion

        /// <summary>
        /// Enters multi-select mode. It vibrates for 250 ms and shows a hint unless the user
        /// earlier picked "don't show again", which is the cancel button, so confirmed false stores
        /// the preference. The dialog is not awaited, so the mode is active at once. If the mode is
        /// already active, nothing happens.
        /// </summary>
        private void LongPress()
        {
            if (!LongPressActive)
            {
                //Vibrate
                Vibration.Vibrate(250);
                if (!Preferences.Get("LongPressAlert", false))
                {
                    UserDialogs.Instance.Confirm(new ConfirmConfig
                    {
                        Message = AppResources.MultiSelectionActive,
                        OkText = AppResources.Ok,
                        CancelText = AppResources.DontShowAgain,
                        Title = AppResources.Alert,
                        OnAction = (confirmed) =>
                        {
                            if (!confirmed)
                            {
                                Preferences.Set("LongPressAlert", true);
                            }
                        }
                    });
                }
                LongPressActive = true;
                NewBtnVisible = false;
            }
        }
        /// <summary>
        /// Leaves multi-select mode. Setting AllSelected to false unselects the visible rows
        /// through its setter, then the mode is switched off and the new button returns.
        /// </summary>
        private void CancelLongPress()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            AllSelected = false;
            Vibration.Vibrate(250);
            LongPressActive = false;
            NewBtnVisible = true;
        }
        /// <summary>
        /// Only rows in JobsToDisplay are touched. Rows hidden by filters keep their selection
        /// flag.
        /// </summary>
        private void UnselectServices()
        {
            foreach (JobsInfoToDisplay service in JobsToDisplay)
            {
                if (service.IsSelected)
                {
                    service.IsSelected = false;
                }
            }
        }
        /// <summary>
        /// Selects every visible row with status id 75 and leaves the others as they are.
        /// </summary>
        private void SelectAllServicesInDoneStatus()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            foreach (JobsInfoToDisplay service in JobsToDisplay)
            {
                //Only Done can be selected for now
                if (service.StatusId == 75)
                {
                    service.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Sends the selected visible rows to the report page after three checks in order: status
        /// 75, registered worklogs, and the same offer id as the first selected row. The first two
        /// checks deselect the offending rows and stop. The offer check only alerts and keeps the
        /// selection. On success the rows are stored as JSON under TSM_ServicesToReport and the
        /// page navigates. With nothing selected, an info alert is shown and multi-select mode is
        /// entered.
        /// </summary>
        private async void PerformSendServicesToNewReport()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            // A disabled drawer means the expander is open or there are no rows, so the request is
            // ignored.
            if (!DrawerIsEnable)
            {
                return;
            }

            if (JobsToDisplay.Any(j => j.IsSelected))
            {
                //Only "Done" can be selected for now
                if (JobsToDisplay.Any(j => j.IsSelected && j.StatusId != 75))
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.OnlyServicesInDoneStatusCanBeSelected, AppResources.Ok);
                    foreach (JobsInfoToDisplay service in JobsToDisplay)
                    {
                        if (service.IsSelected && service.StatusId != 75)
                        {
                            service.IsSelected = false;
                        }
                    }
                    return;
                }

                //Only services with worklogs registered can be selected to create a new report
                if (JobsToDisplay.Any(j => j.IsSelected && !j.IsWorklogsRegistered))
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.OnlyServicesWithRegisteredWorklogs, AppResources.Ok);
                    foreach (JobsInfoToDisplay service in JobsToDisplay)
                    {
                        if (service.IsSelected && !service.IsWorklogsRegistered)
                        {
                            service.IsSelected = false;
                        }
                    }
                    return;
                }

                //Only selected with the same OfferID
                int offerId = JobsToDisplay.Where(j => j.IsSelected).FirstOrDefault().OfferId;
                if (JobsToDisplay.Any(j => j.IsSelected && j.OfferId != offerId))
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.TSM_SelectedServicesWithDifferentOfferIDs, AppResources.Ok);
                }
                else
                {
                    try
                    {                        
                        UserDialogs.Instance.ShowLoading(AppResources.Loading);
                        await Task.Delay(50);

                        List<JobsInfoToDisplay> selectedServices = new List<JobsInfoToDisplay>();
                        foreach (JobsInfoToDisplay service in JobsToDisplay)
                        {
                            if (service.IsSelected)
                            {
                                // The image source is cleared before serializing, so the JSON
                                // holds only row data. These are the same objects shown in the
                                // list, so their images stay empty afterwards.
                                service.ImageType = null;
                                selectedServices.Add(service);
                            }
                        }

                        string jsonInfoToSend = JsonConvert.SerializeObject(selectedServices);
                        await SecureStorage.SetAsync("TSM_ServicesToReport", jsonInfoToSend);
                    }
                    finally
                    {
                        // Navigation sits in the finally block, so it runs even if the storage
                        // write throws. The loading dialog is not hidden here.
                        await Task.Delay(50);
                        await Shell.Current.GoToAsync("TSM_AddReportPage");
                    }
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Information, AppResources.SelectServicesToNewReport, AppResources.Ok);
                LongPress();
            }
        }

        /// <summary>
        /// Picks the language code for localized names from the current culture. It falls back to
        /// en when the first transition of the first workflow has no entry for that code. Example:
        /// a device set to de, where the names have no de key, uses en.
        /// </summary>
        private void Get2LetterISO()
        {
            TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;
            if (WorkflowsResponse != null && WorkflowsResponse.Workflows != null && !WorkflowsResponse.Workflows[0].Transitions[0].NameI18N.ContainsKey(TwoLetterISO))
            {
                TwoLetterISO = "en";
            }
        }
        #endregion

        #region -- Public properties --   
        /// <summary>
        /// Plain property with no change notification, set once in the constructor.
        /// </summary>
        public string FormatDate
        {
            get
            {
                return formatDate;
            }
            set
            {
                formatDate = value;
            }

        }
        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                SetProperty(ref isVisible, value);
            }
        }       
        public bool IsNoJobsVisible
        {
            get
            {
                return isNoJobsVisible;
            }
            set
            {
                SetProperty(ref isNoJobsVisible, value);
            }
        }
        /// <summary>
        /// Opening the expander dims the page to 0.25 and disables the drawer. Closing it restores
        /// full opacity and shows the expander title, but leaves the drawer as it is, so callers
        /// re-enable it when there are rows.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                SetProperty(ref isExpanded, value);
                ExpanderTitleVisible = !value;
                if (value)
                {
                    PageOpacity = 0.25;
                    DrawerIsEnable = false;
                }
                else
                {
                    PageOpacity = 1;
                }
            }
        }
        public bool ExpanderTitleVisible
        {
            get
            {
                return expanderTitleVisible;
            }
            set
            {
                SetProperty(ref expanderTitleVisible, value);
            }
        }
        public bool CancelBtnVisible
        {            
            get
            {
                return cancelBtnVisible;
            }
            set
            {
                SetProperty(ref cancelBtnVisible, value);
            }
        }
        /// <summary>
        /// The cancel button is always the inverse of the initial button, so hiding the initial
        /// button after the first search shows cancel.
        /// </summary>
        public bool InitialBtnVisible
        {
            get
            {
                return initialBtnVisible;
            }
            set
            {
                SetProperty(ref initialBtnVisible, value);
                CancelBtnVisible = !value;
            }
        }
        public double PageOpacity
        {
            get
            {
                return pageOpacity;
            }
            set
            {
                SetProperty(ref pageOpacity, value);
            }
        }

        public ObservableCollection<EnumeratedItem> CountriesList_ToSearch
        {
            get
            {
                return countriesList_ToSearch;
            }
            set
            {
                SetProperty(ref countriesList_ToSearch, value);
            }
        }
        public EnumeratedItem SelectedCountry
        {
            get
            {
                return selectedCountry;
            }
            set
            {
                SetProperty(ref selectedCountry, value);
            }
        }
        public EnumeratedItem CurrentCountry
        {
            get
            {
                return currentCountry;
            }
            set
            {
                SetProperty(ref currentCountry, value);
            }
        }
        /// <summary>
        /// Assigning a date applies it at once. With no rows loaded, only the value changes. Calls
        /// made here are not awaited, so the setter returns before the list is updated.
        /// </summary>
        public DateTime StartDate
        {
            get => startDate;
            set
            {
                SetProperty(ref startDate, value);
                if (ALLJobs != null && ALLJobs.Count > 0)
                {
                    // Moving the start earlier than the loaded window needs new data from the
                    // server, so the whole search runs again. Moving it later only narrows the
                    // loaded list locally, and moving it back to the loaded start restores it.
                    if (value < MinDateLoaded)
                    {
                        PerformSearchCountry();
                    }else
                    {
                        if (value >= MinDateLoaded)
                        {
                            AdjustListByDate();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Mirrors StartDate: an end later than MaxDateLoaded fetches again, and any other value
        /// re-filters the loaded rows locally.
        /// </summary>
        public DateTime EndDate
        {
            get => endDate;
            set
            {
                SetProperty(ref endDate, value);
                if (ALLJobs != null && ALLJobs.Count > 0)
                {
                    if (value > MaxDateLoaded)
                    {
                        PerformSearchCountry();
                    }else
                    {
                        if (value <= MaxDateLoaded)
                        {
                            AdjustListByDate();
                        }
                    }
                }
            }
        }
        public ObservableCollection<JobsInfoToDisplay> JobsToDisplay
        {
            get
            {
                return jobsToDisplay;
            }
            set
            {
                SetProperty(ref jobsToDisplay, value);
            }
        }
        public string JobCount
        {
            get
            {
                return jobsCount;
            }
            set
            {
                SetProperty(ref jobsCount, value);
            }
        }
        /// <summary>
        /// Each command is created on first read and reused after that.
        /// </summary>
        public ICommand SearchCountry
        {
            get
            {
                return searchCountry ?? (searchCountry = new Command(PerformSearchCountry));
            }
        }
        public ICommand CancelButton
        {
            get
            {
                return cancelButton ?? (cancelButton = new Command(PerformCancelButton));
            }
        }
        public ICommand ClearFilters
        {
            get
            {
                return clearFilters ?? (clearFilters = new Command(PerformClearFilters));
            }
        }

        /// <summary>
        /// Picking a company clears and disables the customer-country picker, since that filter is
        /// then not offered. Clearing the company enables it again.
        /// </summary>
        public CompaniesItem SelectedCompany
        {
            get
            {
                return selectedCompany;
            }
            set
            {
                SetProperty(ref selectedCompany, value);
                if (value != null)
                {
                    if (SelectedCustomerCountry != null)
                    {
                        SelectedCustomerCountry = null;
                    }
                    CustomerCountryEnabled = false;                    
                }
                else
                {
                    CustomerCountryEnabled = true;
                }
            }
        }
        public ObservableCollection<EnumeratedItem> CustomersList
        {
            get
            {
                return customersList;
            }
            set
            {
                SetProperty(ref customersList, value);
            }
        }
        /// <summary>
        /// A non-null customer narrows the company and customer-country pickers through
        /// AjustFilterByCustomer and enables the company picker. Null disables and clears the
        /// company and restores the full customer-country list of the current site. A previously
        /// chosen customer country is picked again by name if it is still in the list, and
        /// otherwise becomes null.
        /// </summary>
        public EnumeratedItem SelectedCustomer
        {
            get
            {
                return selectedCustomer;
            }
            set
            {
                SetProperty(ref selectedCustomer, value);
                if (value != null)
                {
                    AjustFilterByCustomer();
                    CompanyEnabled = true;
                }
                else
                {
                    CompanyEnabled = false;
                    
                    if (SelectedCompany != null)
                    {
                        SelectedCompany = null;
                    }

                    if (SelectedCustomerCountry != null)
                    {
                        EnumeratedItem previous = SelectedCustomerCountry;
                        CustomerCountriesList = new ObservableCollection<EnumeratedItem>(InitialCustomerCountriesList.OrderBy(cc => cc.Namel18N));

                        SelectedCustomerCountry = CustomerCountriesList.FirstOrDefault(cc => cc.Namel18N.Equals(previous.Namel18N));
                    }
                    else
                    {
                        CustomerCountriesList = new ObservableCollection<EnumeratedItem>(InitialCustomerCountriesList.OrderBy(cc => cc.Namel18N));
                    }
                }
            }
        }
        public bool CompanyEnabled
        {
            get
            {
                return companyEnabled;
            }
            set
            {
                SetProperty(ref companyEnabled, value);
            }
        }
        public ObservableCollection<CompaniesItem> CompaniesList
        {
            get
            {
                return companiesList;
            }
            set
            {
                SetProperty(ref companiesList, value);
            }
        }
        public ObservableCollection<EnumeratedItem> JobTypesList
        {
            get
            {
                return jobTypesList;
            }
            set
            {
                SetProperty(ref jobTypesList, value);
            }
        }
        public EnumeratedItem SelectedJobType
        {
            get
            {
                return selectedJobType;
            }
            set
            {
                SetProperty(ref selectedJobType, value);
            }
        }
        /// <summary>
        /// Cleared when the expander opens and set again after a load or a cancel.
        /// PerformSendServicesToNewReport refuses to run while it is false.
        /// </summary>
        public bool DrawerIsEnable
        {
            get
            {
                return drawerIsEnable;
            }
            set
            {
                SetProperty(ref drawerIsEnable, value);
            }
        }
        public ObservableCollection<EnumeratedItem> StatusList
        {
            get
            {
                return statusList;
            }
            set
            {
                SetProperty(ref statusList, value);
            }
        }
        public EnumeratedItem SelectedStatus
        {
            get
            {
                return selectedStatus;
            }
            set
            {
                SetProperty(ref selectedStatus, value);
            }
        }
        public ObservableCollection<EnumeratedItem> CustomerCountriesList
        {
            get
            {
                return customerCountriesList;
            }
            set
            {
                SetProperty(ref customerCountriesList, value);
            }
        }
        public bool CustomerCountryEnabled
        {
            get
            {
                return customerCountryEnabled;
            }
            set
            {
                SetProperty(ref customerCountryEnabled, value);
            }
        }
        public EnumeratedItem SelectedCustomerCountry
        {
            get
            {
                return selectedCustomerCountry;
            }
            set
            {
                SetProperty(ref selectedCustomerCountry, value);
            }
        }
        public ICommand ApplyFilter
        {
            get
            {
                return applyFilter ?? (applyFilter = new Command(PerformApplyFilter));
            }
        }
        /// <summary>
        /// Balloons for the applied filters. Its count tells the filter methods whether any filter
        /// is active, and it changes only through the apply, remove, clear and reset paths.
        /// </summary>
        public ObservableCollection<FilterBallon> FiltersList
        {
            get
            {
                return filtersList;
            }
            set
            {
                SetProperty(ref filtersList, value);
            }
        }
        public bool LongPressActive
        {
            get
            {
                return longPressActive;
            }
            set
            {
                SetProperty(ref longPressActive, value);
            }
        }
        public ICommand LongPressCommand
        {
            get
            {
                return longPressCommand ?? (longPressCommand = new Command(LongPress));
            }
        }        
        public ICommand CancelCommand
        {
            get
            {
                return cancelCommand ?? (cancelCommand = new Command(CancelLongPress));
            }
        }
        public string HeadIconImage
        {
            get
            {
                return headIconImage;
            }
            set
            {
                SetProperty(ref headIconImage, value);
            }
        }
        public bool NewBtnVisible
        {
            get
            {
                return newBtnVisible;
            }
            set
            {
                SetProperty(ref newBtnVisible, value);
            }
        }        
        /// <summary>
        /// True selects the visible rows with status 75, and false unselects all visible rows. Each
        /// assignment runs one of these, even if the value is unchanged.
        /// </summary>
        public bool AllSelected
        {
            get { return allSelected; }
            set
            {
                SetProperty(ref allSelected, value);
                if (value)
                {
                    SelectAllServicesInDoneStatus();
                }
                else
                {
                    UnselectServices();
                }
            }
        }

        /// <summary>
        /// More than one site shows the site picker, and one or none hides it.
        /// </summary>
        public int TeltarexSitesCount
        {
            get
            {
                return teltarexSitesCount;
            }
            set
            {
                SetProperty(ref teltarexSitesCount, value);
                if (value > 1)
                {
                    MoreThanOneSiteVisible = true;
                }
                else
                {
                    MoreThanOneSiteVisible = false;
                }
            }
        }
        public bool MoreThanOneSiteVisible
        {
            get
            {
                return moreThanOneSiteVisible;
            }
            set
            {
                SetProperty(ref moreThanOneSiteVisible, value);
            }
        }
        public ObservableCollection<EnumeratedItem> TeltarexSitesList
        {
            get
            {
                return teltarexSitesList;
            }
            set
            {
                SetProperty(ref teltarexSitesList, value);
            }
        }
        /// <summary>
        /// A non-null site queues DisplayServices_and_FilterLists on the main thread without
        /// awaiting it. Null does nothing, which lets PerformSearchCountry clear the site without a
        /// rebuild.
        /// </summary>
        public EnumeratedItem SelectedTeltarexSite
        {
            get
            {
                return selectedTeltarexSite;
            }
            set
            {
                SetProperty(ref selectedTeltarexSite, value);
                if (value != null)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayServices_and_FilterLists(value.Namel18N);
                    });
                }
            }
        }
        #endregion
    }
}
