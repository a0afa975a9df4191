using GEOS.Models;
using GEOS.Models.TSM.Reports;
using GEOS.Resources;
using GEOS.Services;
using GEOS.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Essentials;
using GEOS.Models.TSM;
using GEOS.Models.TSM.Orders;
using Newtonsoft.Json;
using GEOS.Views.TSM.Reports;
using GEOS.ViewModels.Common;
using Xamarin.Forms.Xaml;

namespace GEOS.ViewModels.TSM.Reports
{
    public class TSM_ReportsManagerViewModel : Common.BaseViewModel
    {
        #region Services
        APIServices api;

        TS_ReportsResponse TS_ReportsResponse;
        CompaniesModel CompaniesResponse;
        WorkflowsResponse ReportStatusResponse;
        #endregion

        #region Attributes
        private bool _isVisible;
        private bool _isExpanded;
        private bool _expanderTitleVisible;
        private bool _cancelBtnVisible;
        private bool _initialBtnVisible;
        private double _pageOpacity;

        private ObservableCollection<EnumeratedItem> _countriesList_ToSearch;
        private EnumeratedItem _selectedCountry;
        private EnumeratedItem _currentCountry;

        DateTime MinDateLoaded;
        DateTime MaxDateLoaded;
        private DateTime _startDate;
        private DateTime _endDate;

        private Command searchCountry;
        private Command cancelButton;

        private string _reportsCount;
        private bool _isNoReportsVisible;
        private ObservableCollection<ReportsInfoToDisplay> _reportsToDisplay;
        List<ReportsInfoToDisplay> AllReportsList;

        private Command newReportButton;
        #endregion

        #region Properties
        /// <summary>
        /// Get/Set The Format of the Date
        /// </summary>
        public string FormatDate { get; set; }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                SetProperty(ref _isExpanded, value);

                ExpanderTitleVisible = !value;

                if (value == true)
                {
                    PageOpacity = 0.25;
                }
                else
                {
                    PageOpacity = 1;
                }
            }
        }
        public bool ExpanderTitleVisible
        {
            get { return _expanderTitleVisible; }
            set { SetProperty(ref _expanderTitleVisible, value); }
        }
        public bool CancelBtnVisible
        {
            get { return _cancelBtnVisible; }
            set { SetProperty(ref _cancelBtnVisible, value); }
        }
        public bool InitialBtnVisible
        {
            get { return _initialBtnVisible; }
            set
            {
                SetProperty(ref _initialBtnVisible, value);

                CancelBtnVisible = !value;
            }
        }
        public double PageOpacity
        {
            get { return _pageOpacity; }
            set { SetProperty(ref _pageOpacity, value); }
        }

        public ObservableCollection<EnumeratedItem> CountriesList_ToSearch
        {
            get { return _countriesList_ToSearch; }
            set { SetProperty(ref _countriesList_ToSearch, value); }
        }
        public EnumeratedItem SelectedCountry
        {
            get { return _selectedCountry; }
            set { SetProperty(ref _selectedCountry, value); }
        }
        public EnumeratedItem CurrentCountry
        {
            get { return _currentCountry; }
            set { SetProperty(ref _currentCountry, value); }
        }
        public DateTime StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                SetProperty(ref _startDate, value);

                if (AllReportsList != null && AllReportsList.Count > 0)
                {
                    if (StartDate < MinDateLoaded)
                    {
                        PerformSearchCountry();
                    }
                    else
                    {
                        AdjustListByDate();
                    }
                }
            }
        }
        public DateTime EndDate
        {
            get
            {
                return _endDate;
            }
            set
            {
                SetProperty(ref _endDate, value);

                if (AllReportsList != null && AllReportsList.Count > 0)
                {
                    if (EndDate > MaxDateLoaded)
                    {
                        PerformSearchCountry();
                    }
                    else
                    {
                        AdjustListByDate();
                    }
                }
            }
        }

        public ICommand SearchCountry
        {
            get
            {
                return searchCountry = searchCountry ??
                       new Command(PerformSearchCountry);
            }
        }
        public ICommand CancelButton
        {
            get
            {
                return cancelButton = cancelButton ??
                       new Command(PerformCancelButton);
            }
        }

        public string ReportsCount { get { return _reportsCount; } set { SetProperty(ref _reportsCount, value); } }
        public bool IsNoReportsVisible { get { return _isNoReportsVisible; } set { SetProperty(ref _isNoReportsVisible, value); } }
        public ObservableCollection<ReportsInfoToDisplay> ReportsToDisplay { get { return _reportsToDisplay; } set { SetProperty(ref _reportsToDisplay, value); } }

        public ICommand NewReportButton
        {
            get
            {
                return newReportButton = newReportButton ?? new Command(PerformNewReportButton);
            }
        }
        #endregion

        public Command<int> ReportClicked { get; }

        #region Constructor
        public TSM_ReportsManagerViewModel()
        {
            FormatDate = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            IsExpanded = true;
            InitialBtnVisible = true;

            api = new APIServices();

            MinDateLoaded = DateTime.Today.AddMonths(-6);
            StartDate = DateTime.Today.AddMonths(-6);

            MaxDateLoaded = DateTime.Today.AddMonths(6);
            EndDate = DateTime.Today.AddMonths(6);

            AllReportsList = new List<ReportsInfoToDisplay>();

            ReportClicked = new Command<int>(PerformReportClicked);
        }
        #endregion

        #region Methods
        public async void OnAppearing()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate == true)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }

            if (CompaniesResponse == null)
            {
                await LoadFirstInfo();
            }

            if (Preferences.Get("TSM_Reports_NeedRefresh", false) == true)
            {
                PerformSearchCountry();
            }
        }

        async Task LoadFirstInfo()
        {
            try
            {
                CompaniesResponse = await api.CompaniesInfo();
            }
            catch (Exception ex)
            {
#if !DEBUG
                Crashes.TrackError(ex, await SendDataToAppCenter());
#endif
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
                    List<EnumeratedItem> countriesList = new List<EnumeratedItem>();

                    foreach (var company in CompaniesResponse.Companies)
                    {
                        //IsCompany = 1; BusinessType_ForeignKey = 285)
                        if (company.IsCompany == 1 && company.BusinessType.Id == 285)
                        {
                            if (!countriesList.Any(c => c.Namel18N.Equals(company.Country)))
                            {
                                countriesList.Add(new EnumeratedItem { Namel18N = company.Country, ImagePath = "flag_" + company.CountryISO2 });
                            }
                        }
                    }

                    // Fill all countries and update search filter
                    CountriesList_ToSearch = new ObservableCollection<EnumeratedItem>(countriesList.OrderBy(c => c.Namel18N));

                    string prefCountry = Preferences.Get("TSM_PrefCountryToSearch", "");
                    if (!string.IsNullOrEmpty(prefCountry) && countriesList.Any(c => c.Namel18N.Equals(prefCountry)))
                    {
                        SelectedCountry = countriesList.Single(c => c.Namel18N.Equals(prefCountry));
                    }

                    await Task.Delay(100);
                    UserDialogs.Instance.HideLoading();
                }
            }
        }

        async void PerformSearchCountry()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            if (SelectedCountry == null)
            {
                await App.Current.MainPage.DisplayAlert("", AppResources.SelectCountryToSearch, AppResources.Ok);
                return;
            }

            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(100);

            try
            {
                if (IsVisible == true)
                {
                    IsVisible = false;
                }

                CurrentCountry = new EnumeratedItem { Namel18N = SelectedCountry.Namel18N, ImagePath = SelectedCountry.ImagePath };

                if (InitialBtnVisible)
                {
                    InitialBtnVisible = false;
                }

                IsExpanded = false;

                Preferences.Set("TSM_PrefCountryToSearch", CurrentCountry.Namel18N);

                AllReportsList.Clear();
                if (ReportsToDisplay != null)
                    ReportsToDisplay.Clear();

                // get companies of selected country - CompaniesResponse
                string companies = "";
                foreach (CompaniesItem company in CompaniesResponse.Companies)
                {
                    if (company.IsCompany == 1 && company.BusinessType.Id == 285 && company.Country.Equals(CurrentCountry.Namel18N))
                    {
                        companies += company.Abbreviation + ",";
                    }
                }
                companies.TrimEnd(',');

                TS_ReportsResponse = null;
                TS_ReportsResponse = await api.GetTSMReportsByPlants(companies.TrimEnd(','), StartDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), EndDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));

                if (ReportStatusResponse == null || ReportStatusResponse.Workflows.Count == 0)
                {
                    // 13 = ReportStatus
                    ReportStatusResponse = await api.GetWorkFlows(13);
                }
            }
            catch (Exception ex)
            {
#if !DEBUG
                Crashes.TrackError(ex, await SendDataToAppCenter());
#endif
                await PopupNavigation.Instance.PushAsync(new PopUpNoConnection(null, null, ex), true);
            }
            finally
            {
                if (TS_ReportsResponse != null && ReportStatusResponse != null)
                {
                    if (TS_ReportsResponse.TechnicalAssistanceReports.Count == 0)
                    {
                        IsNoReportsVisible = true;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(TwoLetterISO))
                        {
                            Get2LetterISO();
                        }

                        await LoadReportsList();
                    }
                }

                if (Preferences.Get("TSM_Reports_NeedRefresh", false) == true)
                {
                    Preferences.Set("TSM_Reports_NeedRefresh", false);
                }

                await Task.Delay(150);
                UserDialogs.Instance.HideLoading();
            }
        }

        async Task LoadReportsList()
        {
            try
            {
                if (IsNoReportsVisible)
                {
                    IsNoReportsVisible = false;
                }

                TS_ReportsResponse.TechnicalAssistanceReports = TS_ReportsResponse.TechnicalAssistanceReports.OrderByDescending(report => DateTime.ParseExact(report.CreationDate, "yyyy-MM-dd HH:mm:ss", null)).ToList();

                foreach (TechnicalAssistanceReport report in TS_ReportsResponse.TechnicalAssistanceReports)
                {
                    int worklogsCount = 0;
                    List<EnumeratedItem> worklogCreatorsList = new List<EnumeratedItem>();
                    HashSet<int> worklogCreatorIds = new HashSet<int>();
                    if (report.Items != null)
                    {
                        foreach (var item in report.Items)
                        {
                            if (item.WorkLogs != null)
                            {
                                foreach (WorkLog_FindService worklog in item.WorkLogs)
                                {
                                    if (worklog.Creator != null)
                                    {
                                        if (worklogCreatorIds.Add(worklog.Creator.LinkedEmployee.Id))
                                        {
                                            if (worklogsCount < 3)
                                            {
                                                worklogCreatorsList.Add(new EnumeratedItem
                                                {
                                                    Id = worklog.Creator.LinkedEmployee.Id,
                                                    ImageURL = new UriImageSource
                                                    {
                                                        Uri = new Uri(@"https://images.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/" + worklog.Creator.LinkedEmployee.Code + ".png"),
                                                        CacheValidity = new TimeSpan(0, 30, 0)
                                                    }
                                                });
                                            }

                                            worklogsCount++;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    int numberDays = (DateTime.ParseExact(report.EndDate, "yyyy-MM-dd", null) - DateTime.ParseExact(report.StartDate, "yyyy-MM-dd", null)).Days + 1;

                    Transition transition = ReportStatusResponse.Workflows[0].Transitions.FirstOrDefault(t => t.StatusStart.Id == report.Status.Id);
                    if (transition != null)
                    {
                        StatusStart reportStatus = transition.StatusStart;
                        report.Status.NameTranslated = reportStatus != null ? reportStatus.NameI18N[TwoLetterISO] : string.Empty;
                        report.Status.ColorHex = reportStatus != null ? reportStatus.HtmlColor : string.Empty;
                    }

                    AllReportsList.Add(new ReportsInfoToDisplay
                    {
                        Id = report.Id,
                        StatusColor = report.Status.ColorHex,
                        StatusName = report.Status.NameTranslated,
                        Code = report.Order.Code,
                        Reference = report.Code,
                        GroupInfo = report.Order.Customer.Group.Name + " - " + report.Order.Customer.Plant.Name,
                        GroupCountry_Flag = "flag_" + report.Order.Customer.Country.Iso2 + ".png",
                        DateToDisplay = DateTime.ParseExact(report.CreationDate, "yyyy-MM-dd HH:mm:ss", null).ToShortDateString(),
                        Date = report.CreationDate,
                        WorkLogsImages = worklogCreatorsList,
                        MoreThan3WorklogCreators = (worklogsCount > 3) ? true : false,
                        WorkLogCountString = (worklogsCount > 3) ? string.Format("+{0}", worklogsCount - 3) : "",
                        Services = string.Format("{0} {1}", report.Items?.Count ?? 0, (report.Items?.Count ?? 0) > 1 ? AppResources.Services : AppResources.Service),
                        NumberDays = numberDays == 1 ? string.Format("{0} {1}", numberDays, AppResources.Day) : string.Format("{0} {1}", numberDays, AppResources.Days)
                    });
                }

                ReportsToDisplay = new ObservableCollection<ReportsInfoToDisplay>(AllReportsList);

                ReportsCount = string.Format("{0}: {1}", AppResources.Count, ReportsToDisplay.Count);

                IsVisible = true;
            }
            catch (Exception ex)
            {
#if !DEBUG
                Crashes.TrackError(ex, await SendDataToAppCenter());
#endif
                await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
            }
            finally
            {
                MinDateLoaded = StartDate;
                MaxDateLoaded = EndDate;

                await Task.Delay(50);
            }
        }

        private void PerformCancelButton()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            IsExpanded = false;
        }

        async void PerformReportClicked(int id)
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await System.Threading.Tasks.Task.Delay(100);

            TechnicalAssistanceReport report = TS_ReportsResponse.TechnicalAssistanceReports.Where(x => x.Id == id).FirstOrDefault();
            if (report != null)
            {
                var json_ServiceReport = JsonConvert.SerializeObject(report);
                await SecureStorage.SetAsync("jsonServiceReport_toEdit", json_ServiceReport);

                await Shell.Current.GoToAsync(nameof(TSM_EditReportPage));
            }
        }
        async void PerformNewReportButton()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "Tiene sentido darle a un nuevo informe desde aqui? Pues, es q no tenemos los servicios selecionados, tendremos q pasar todos q estan en draft? ", "Ok");
        }

        async void AdjustListByDate()
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(50);

                ReportsToDisplay.Clear();

                foreach (var report in AllReportsList)
                {
                    DateTime date = DateTime.ParseExact(report.Date, "yyyy-MM-dd HH:mm:ss", null).Date;

                    if (date >= StartDate && date <= EndDate)
                    {
                        ReportsToDisplay.Add(report);
                    }
                }

                IsNoReportsVisible = ReportsToDisplay.Count == 0;
            }
            finally
            {
                ReportsCount = string.Format("{0}: {1}", AppResources.Count, ReportsToDisplay.Count);
                await Task.Delay(50);
                UserDialogs.Instance.HideLoading();
            }
        }
        void Get2LetterISO()
        {
            TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;
            if (!ReportStatusResponse.Workflows[0].Transitions[0].NameI18N.ContainsKey(TwoLetterISO))
            {
                TwoLetterISO = "en";
            }
        }
        #endregion
    }
}
