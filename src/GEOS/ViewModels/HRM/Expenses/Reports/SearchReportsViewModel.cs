/*
 * Drives a search screen over expense reports handed over as JSON in secure storage. OnAppearing
 * reads that list once, removes the stored entry, shows every report and collects the distinct
 * statuses and company names, the amount ceiling and the date span as filter choices. Four popups
 * (status, amount, company, date) open through Pop_ flags; their apply commands copy the choices
 * into the shared Filter and call ApplyFilters, which adds or removes items of ReportsToDisplay in
 * place. Label background colors and HeadIconName record which filters are on, the search bar
 * narrows by name, and tapping a report stores it and navigates to EditReport.
 */
using Acr.UserDialogs;
using Diacritics.Extensions;
using GEOS.Models;
using GEOS.Resources;
using GEOS.ViewModels.Common;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.HRM.Expenses.Reports
{
    /// <summary>
    /// Keeps AllReports as the unchanged master list and ReportsToDisplay as the bound subset;
    /// every filter, search or clean step only adds, removes or clears items of that one
    /// collection, which is created once in the constructor.
    /// </summary>
    public class SearchReportsViewModel : Common.BaseViewModel
    {
        #region PROPERTIES
        /// <summary>
        /// Text color of the Status label; in this class it is set only through
        /// Status_BackGroundColor, so it stays readable against that background.
        /// </summary>
        private Color _status_TextColor;
        public Color Status_TextColor
        {
            get { return _status_TextColor; }
            set
            {
                SetProperty(ref _status_TextColor, value);
            }
        }

        private Color _status_BackGroundColor;
        /// <summary>
        /// Background color of Status label
        /// </summary>
        public Color Status_BackGroundColor
        {
            get { return _status_BackGroundColor; }
            set
            {
                SetProperty(ref _status_BackGroundColor, value);
                // A white background means the status filter is off and gets BlueTeltarex text;
                // any other color means it is on and gets white text. The apply methods for the
                // other filters compare this background with Color.White to tell whether the
                // status filter is active.
                if (value == Color.White)
                {
                    Status_TextColor = BlueTeltarex;
                }
                else
                {
                    Status_TextColor = Color.White;
                }
            }
        }

        private Color _amount_TextColor;
        public Color Amount_TextColor
        {
            get { return _amount_TextColor; }
            set
            {
                SetProperty(ref _amount_TextColor, value);
            }
        }

        private Color _amount_BackGroundColor;
        /// <summary>
        /// Background color of Amount label
        /// </summary>
        public Color Amount_BackGroundColor
        {
            get { return _amount_BackGroundColor; }
            set
            {
                // Same rule as the status label: white background with BlueTeltarex text while no
                // amount filter is applied, white text otherwise; PerformApply_Status and
                // PerformApply_Plants read this background as the amount filter's on/off flag.
                SetProperty(ref _amount_BackGroundColor, value);
                if (value == Color.White)
                {
                    Amount_TextColor = BlueTeltarex;
                }
                else
                {
                    Amount_TextColor = Color.White;
                }
            }
        }

        private Color _plant_TextColor;
        public Color Plant_TextColor
        {
            get { return _plant_TextColor; }
            set
            {
                SetProperty(ref _plant_TextColor, value);
            }
        }

        private Color _plant_BackGroundColor;
        /// <summary>
        /// Background color of Company label
        /// </summary>
        public Color Plant_BackGroundColor
        {
            get { return _plant_BackGroundColor; }
            set
            {
                // Same rule for the company label; PerformApply_Status reads this background to
                // decide whether a company filter is still active.
                SetProperty(ref _plant_BackGroundColor, value);
                if (value == Color.White)
                {
                    Plant_TextColor = BlueTeltarex;
                }
                else
                {
                    Plant_TextColor = Color.White;
                }
            }
        }

        private Color _date_TextColor;
        public Color Date_TextColor
        {
            get { return _date_TextColor; }
            set
            {
                SetProperty(ref _date_TextColor, value);
            }
        }

        private Color _date_BackGroundColor;
        /// <summary>
        /// Background color of Date label
        /// </summary>
        public Color Date_BackGroundColor
        {
            get { return _date_BackGroundColor; }
            set
            {
                // Same rule for the date label; the status and company apply methods read this
                // background as the date filter's on/off flag.
                SetProperty(ref _date_BackGroundColor, value);
                if (value == Color.White)
                {
                    Date_TextColor = BlueTeltarex;
                }
                else
                {
                    Date_TextColor = Color.White;
                }
            }
        }

        /// <summary>
        /// The file name doubles as state: "vacio.png" while no filter is applied and
        /// "ic_cleanFilter.png" once any is, and PerformCleanFilters acts only in the latter case.
        /// </summary>
        private string _headIconName;
        public string HeadIconName
        {
            get { return _headIconName; }
            set
            {
                SetProperty(ref _headIconName, value);
            }
        }

        /// <summary>
        /// Largest TotalAmount found by FirstLoad, never below 0 because that search starts at 0;
        /// PerformCleanFilters restores MaxAmount and Filter.maxAmount to it.
        /// </summary>
        private double GlobalMaxAmount;

        /// <summary>
        /// Criteria ApplyFilters checks; its plants and status lists start empty, and an empty list
        /// means that criterion places no restriction.
        /// </summary>
        private FilterReports _filter;
        public FilterReports Filter
        {
            get { return _filter; }
            set
            {
                SetProperty(ref _filter, value);
            }
        }

        /// <summary>
        /// One entry per distinct company name, in order of first appearance and unchecked at
        /// first; the popup's checkboxes toggle IsChecked and PerformApply_Plants turns the checked
        /// names into Filter.plants.
        /// </summary>
        private List<ItemToCheck> _listPlants;
        public List<ItemToCheck> ListPlants
        {
            get { return _listPlants; }
            set
            {
                SetProperty(ref _listPlants, value);
            }
        }

        /// <summary>
        /// One entry per distinct status name, built the same way as ListPlants;
        /// PerformApply_Status turns the checked names into Filter.status.
        /// </summary>
        private List<ItemToCheck> _listStatus;
        public List<ItemToCheck> ListStatus
        {
            get { return _listStatus; }
            set
            {
                SetProperty(ref _listStatus, value);
            }
        }

        /// <summary>
        /// Reports currently shown; filled by FirstLoad and afterwards changed item by item, so a
        /// report re-added by a filter or search goes to the end rather than back to its first
        /// position.
        /// </summary>
        private ObservableCollection<ReportModel> _reportsToDisplay;
        public ObservableCollection<ReportModel> ReportsToDisplay
        {
            get { return _reportsToDisplay; }
            set
            {
                SetProperty(ref _reportsToDisplay, value);
            }
        }
        /// <summary>
        /// Full list parsed by DeserializeReports; it stays null when reading or parsing fails, and
        /// FirstLoad then skips all filter setup.
        /// </summary>
        public List<ReportModel> AllReports;

        /// <summary>
        /// Format of dates
        /// </summary>
        public string FormatDate { get; set; }

        /// <summary>
        /// Set false while loading and true by FirstLoad once the list and filters are ready; an
        /// exception inside FirstLoad's try block leaves it false.
        /// </summary>
        private bool _layoutVisible;
        public bool LayoutVisible
        {
            get { return _layoutVisible; }
            set
            {
                SetProperty(ref _layoutVisible, value);
            }
        }

        /// <summary>
        /// Caption of the amount filter: the localized Amount text until an amount filter is
        /// applied, then the chosen range built in PerformAppy_Amount.
        /// </summary>
        private string _amountString;
        public string AmountString
        {
            get { return _amountString; }
            set
            {
                SetProperty(ref _amountString, value);
            }
        }

        /// <summary>
        /// Currency symbol appended to both bounds in AmountString; FirstLoad takes it from the
        /// first report only.
        /// </summary>
        private string _suffix;
        public string Suffix
        {
            get { return _suffix; }
            set
            {
                SetProperty(ref _suffix, value);
            }
        }

        private double _minAmount;
        /// <summary>
        /// Start value of amount range
        /// </summary>
        public double MinAmount
        {
            get { return _minAmount; }
            set
            {
                SetProperty(ref _minAmount, value);
                // HasErrorAmount is recomputed against the current MaxAmount and equal bounds are
                // valid: MinAmount 300 with MaxAmount 250 sets it true, and raising MaxAmount to
                // 300 later clears it.
                if (value > MaxAmount)
                {
                    HasErrorAmount = true;
                }
                else
                {
                    HasErrorAmount = false;
                }
            }
        }

        private double _maxAmount;
        /// <summary>
        /// End value of amount range
        /// </summary>
        public double MaxAmount
        {
            get { return _maxAmount; }
            set
            {
                SetProperty(ref _maxAmount, value);
                // Mirror of the MinAmount check, so whichever bound is assigned last decides
                // HasErrorAmount.
                if (value < MinAmount)
                {
                    HasErrorAmount = true;
                }
                else
                {
                    HasErrorAmount = false;
                }
            }
        }

        /// <summary>
        /// While true, PerformAppy_Amount returns at once, leaving the amount popup open and Filter
        /// unchanged.
        /// </summary>
        private bool _hasErrorAmount;
        /// <summary>
        /// Check if amount range has errors
        /// </summary>
        public bool HasErrorAmount
        {
            get { return _hasErrorAmount; }
            set
            {
                SetProperty(ref _hasErrorAmount, value);
            }
        }

        /// <summary>
        /// While true, PerformApply_Dates returns at once, leaving the date popup open and Filter
        /// unchanged.
        /// </summary>
        private bool _displayErrorDates;
        /// <summary>
        /// Check if date range has errors
        /// </summary>
        public bool DisplayErrorDates
        {
            get { return _displayErrorDates; }
            set
            {
                SetProperty(ref _displayErrorDates, value);
            }
        }

        private string _errorDates;
        /// <summary>
        /// Display a message if there's an error with Dates
        /// </summary>
        public string ErrorDates
        {
            get { return _errorDates; }
            set
            {
                SetProperty(ref _errorDates, value);
            }
        }

        /// <summary>
        /// Earliest StartDate among all reports; PerformCleanFilters resets FromDate and
        /// Filter.minDate to it.
        /// </summary>
        private DateTime _minDate;
        /// <summary>
        /// Start value of date range
        /// </summary>
        public DateTime MinDate
        {
            get { return _minDate; }
            set
            {
                SetProperty(ref _minDate, value);
            }
        }

        /// <summary>
        /// Latest StartDate among all reports; PerformCleanFilters resets ToDate and Filter.maxDate
        /// to it.
        /// </summary>
        private DateTime _maxDate;
        /// <summary>
        /// End value of date range
        /// </summary>
        public DateTime MaxDate
        {
            get { return _maxDate; }
            set
            {
                SetProperty(ref _maxDate, value);
            }
        }

        private DateTime _fromDate;
        /// <summary>
        /// Start value of date range
        /// </summary>
        public DateTime FromDate
        {
            get { return _fromDate; }
            set
            {
                SetProperty(ref _fromDate, value);
                // Compared with whatever ToDate holds at that moment, so code that sets both
                // bounds must finish both before the flag is meaningful; a FromDate equal to
                // ToDate is valid.
                if (DateTime.Compare(value, ToDate) > 0)
                {
                    DisplayErrorDates = true;
                }
                else
                {
                    DisplayErrorDates = false;
                }
            }
        }

        private DateTime _toDate;
        public DateTime ToDate
        {
            get { return _toDate; }
            set
            {
                SetProperty(ref _toDate, value);
                // Mirror of the FromDate check; whichever bound is assigned last determines
                // DisplayErrorDates.
                if (DateTime.Compare(value, FromDate) < 0)
                {
                    DisplayErrorDates = true;
                }
                else
                {
                    DisplayErrorDates = false;
                }
            }
        }
        #endregion

        public SearchReportsViewModel()
        {
            // Must be set before the background colors below, because their setters copy
            // BlueTeltarex into the text colors.
            BlueTeltarex = Color.FromHex("#00509F");
            // Short date pattern of the device culture, for example "M/d/yyyy" under en-US.
            FormatDate = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            AmountString = AppResources.Amount;
            ReportsToDisplay = new ObservableCollection<ReportModel>();
            ListStatus = new List<ItemToCheck>();
            ListPlants = new List<ItemToCheck>();
            // Created in the constructor, unlike the lazily built commands below, and invoked with
            // the tapped report.
            ReportTapped = new Command<ReportModel>(PerformGoToReport);
            // The header starts in the no-filter state.
            HeadIconName = "vacio.png";

            // The chained assignment runs every setter with white, so all four labels start
            // inactive with BlueTeltarex text.
            Status_BackGroundColor = Amount_BackGroundColor = Plant_BackGroundColor = Date_BackGroundColor = Color.White;
        }

        #region COMMANDS
        private Command searchStatus;
        /// <summary>
        /// Each command is built on first read and cached in its field, so every later read returns
        /// the same instance.
        /// </summary>
        public ICommand SearchStatus => searchStatus ?? (searchStatus = new Command(PerformSearchStatus));

        private Command searchAmount;
        public ICommand SearchAmount => searchAmount ?? (searchAmount = new Command(PerformSearchAmount));

        private Command searchPlant;
        public ICommand SearchPlant => searchPlant ?? (searchPlant = new Command(PerformSearchPlant));

        private Command searchDate;
        public ICommand SearchDate => searchDate ?? (searchDate = new Command(PerformSearchDate));

        public Command<ReportModel> ReportTapped { get; }
        #endregion

        #region FUNCTIONS
        /// <summary>
        /// Display Status Popup
        /// </summary>
        private void PerformSearchStatus()
        {
            // Ignored while busy; otherwise it only opens the status popup, and nothing is
            // filtered until Apply_Status runs.
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            Pop_Status = true;
        }

        /// <summary>
        /// Display Amount Popup
        /// </summary>
        private void PerformSearchAmount()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            Pop_Amount = true;
        }

        /// <summary>
        /// Display Plant Popup
        /// </summary>
        private void PerformSearchPlant()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            Pop_Plant = true;
        }

        /// <summary>
        /// Display Date Popup
        /// </summary>
        private void PerformSearchDate()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            Pop_Date = true;
        }
        #endregion

        #region BINDABLE COMMANDS INVOKED ON APPEARING AND SEARCH BAR TEXT CHANGED
        /// <summary>
        /// Load reports and filters when the page appears
        /// </summary>
        public async void OnAppearing()
        {
            // Loading runs only while nothing is displayed, so when the page appears again with
            // reports listed, the current filters and list stay as they are instead of storage
            // being read again.
            if (ReportsToDisplay.Count > 0)
            {
                return;
            }

            LayoutVisible = false;
            // Impersonation state comes from Preferences; when on, the banner text is the
            // localized prefix followed by the stored user name.
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }

            // Order matters: FirstLoad reads AllReports, which DeserializeReports fills. FirstLoad
            // still runs after a failed read, and then only updates the count and hides the
            // loading dialog.
            await DeserializeReports();
            await FirstLoad();
        }

        /// <summary>
        /// Deserialize reports from secure storage
        /// </summary>
        private async Task DeserializeReports()
        {
            var error = false;
            try
            {
                // A missing or empty value under this key is treated as a failure, the same as an
                // exception.
                var jsonReports = await SecureStorage.GetAsync("jsonReports_ToSearchReports");
                if (!string.IsNullOrEmpty(jsonReports))
                {
                    AllReports = JsonConvert.DeserializeObject<List<ReportModel>>(jsonReports);
                }
                else
                {
                    error = true;
                }
            }
            catch (Exception ex)
            {
                // The exception is reported to App Center Crashes together with the extra data
                // returned by SendDataToAppCenter.
                var jsonEx = await SendDataToAppCenter();
                Crashes.TrackError(ex, jsonEx);
                error = true;
            }
            finally
            {
                // The entry is removed only after a successful parse, so each hand-off is read
                // once; on any failure the user sees an alert and Shell navigates one level back
                // with "..".
                if (!error)
                {
                    SecureStorage.Remove("jsonReports_ToSearchReports");
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(
                        AppResources.Error,
                        AppResources.Error_TryAgainOrContactSupport,
                        AppResources.Ok);

                    await Shell.Current.GoToAsync("..");
                }
            }
        }

        /// <summary>
        /// Display default values for the filters of reports on screen
        /// </summary>
        public async Task FirstLoad()
        {
            try
            {
                if (AllReports != null && AllReports.Count > 0)
                {
                    // Starts at 0, so the ceiling is the largest TotalAmount but never negative;
                    // for totals 120.5, 80 and 300 it ends at 300.
                    double maxAmount = 0;
                    // Seeds both date bounds from the first report so the loop only widens them;
                    // an empty list skips this block, and the finally block still updates the count
                    // and hides the loading dialog.
                    var minDate = DateTime.ParseExact(AllReports[0].StartDate, "yyyy-MM-dd", null);
                    var maxDate = DateTime.ParseExact(AllReports[0].StartDate, "yyyy-MM-dd", null);
                    foreach (ReportModel report in AllReports)
                    {
                        if (maxAmount < report.TotalAmount)
                        {
                            maxAmount = report.TotalAmount;
                        }
                        // Each StartDate must be exactly "yyyy-MM-dd"; any other text makes
                        // ParseExact throw, and with no catch here the exception leaves FirstLoad
                        // after the finally block runs.
                        if (DateTime.Compare(maxDate, DateTime.ParseExact(report.StartDate, "yyyy-MM-dd", null)) < 0)
                            maxDate = DateTime.ParseExact(report.StartDate, "yyyy-MM-dd", null);

                        if (DateTime.Compare(minDate, DateTime.ParseExact(report.StartDate, "yyyy-MM-dd", null)) > 0)
                            minDate = DateTime.ParseExact(report.StartDate, "yyyy-MM-dd", null);

                        // Every report is shown on first load, before any filter is applied.
                        ReportsToDisplay.Add(report);

                        var found = false;
                        // Linear, case-sensitive search by name, so statuses "Open", "Closed",
                        // "Open" yield two entries in that order.
                        foreach (var st in ListStatus)
                        {
                            if (st.Name.Equals(report.StatusName))
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            ListStatus.Add(new ItemToCheck
                            {
                                Name = report.StatusName,
                                IsChecked = false
                            });
                        }

                        var foundP = false;
                        foreach (var pla in ListPlants)
                        {
                            // Same de-duplication for company names, which become the choices of
                            // the plant filter.
                            if (pla.Name.Equals(report.Company.Name))
                            {
                                foundP = true;
                                break;
                            }
                        }
                        if (!foundP)
                        {
                            ListPlants.Add(new ItemToCheck
                            {
                                Name = report.Company.Name,
                                IsChecked = false
                            });
                        }
                    }
                    // Only the first report's currency symbol is used for the amount caption.
                    Suffix = AllReports[0].Currency.Symbol;
                    // MinAmount is set before MaxAmount so the last HasErrorAmount check compares
                    // 0 with the real ceiling and leaves the flag false.
                    MinAmount = 0;
                    MaxAmount = GlobalMaxAmount = maxAmount;

                    MinDate = minDate;
                    MaxDate = maxDate;
                    // FromDate is assigned while ToDate still holds its older value (default
                    // DateTime.MinValue on first load), which sets DisplayErrorDates for a moment;
                    // assigning ToDate next recomputes it as false because minDate is not after
                    // maxDate.
                    FromDate = minDate;
                    ToDate = maxDate;

                    // The initial Filter spans the whole data range with empty lists, so
                    // ApplyFilters would keep every report.
                    Filter = new FilterReports
                    {
                        plants = new List<string>(),
                        status = new List<string>(),
                        minAmount = 0.0,
                        maxAmount = maxAmount,
                        minDate = minDate,
                        maxDate = maxDate,
                    };
                }
                LayoutVisible = true;
            }
            finally
            {
                // Runs whether or not loading succeeded; the caption reads like "Count: 12" with
                // the localized label, and the loading dialog is hidden after a one-second pause.
                ReportsCount = string.Format("{0}: {1}", AppResources.Count, ReportsToDisplay.Count());
                await Task.Delay(1000);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Get report information to send to edit screen
        /// </summary>
        /// <param name="report">Report selected</param>
        public async void PerformGoToReport(ReportModel report)
        {
            // Taps are ignored while GetBusyStatus reports Busy.
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            try
            {
                // The assignment inside the call also stores the loading text in Title.
                UserDialogs.Instance.ShowLoading(Title = AppResources.Loading);
                await Task.Delay(100);
                // The whole selected report is serialized to JSON and stored under
                // "jsonReport_ToEditReport" before the navigation starts.
                var jsonReport = JsonConvert.SerializeObject(report);
                await SecureStorage.SetAsync("jsonReport_ToEditReport", jsonReport);
                // Relative Shell route, pushed on top of this page, which is why OnAppearing later
                // finds the list already filled.
                await Shell.Current.GoToAsync("EditReport");
            }
            catch (Exception ex)
            {
                var jsonEx = await SendDataToAppCenter();
                Crashes.TrackError(ex, jsonEx);

                await Application.Current.MainPage.DisplayAlert(
                        AppResources.Error,
                        AppResources.Error_TryAgainOrContactSupport,
                        AppResources.Ok);
            }
        }

        /// <summary>
        /// Show only the reports that match the selected filters
        /// </summary>
        public async void ApplyFilters()
        {
            // Each report is tested against every criterion and then added or removed, so
            // ReportsToDisplay ends up holding exactly the passing reports, newly passing ones
            // appended at the end. The search-bar text is not consulted here, so a report hidden
            // only by a search term comes back if it passes these filters.
            foreach (var report in AllReports)
            {
                var isValid = true;

                // Both amount bounds are inclusive: with minAmount 50 and maxAmount 200, a total
                // of 200 passes and 200.01 fails.
                if (report.TotalAmount < Filter.minAmount || report.TotalAmount > Filter.maxAmount)
                {
                    isValid = false;
                }

                // Date bounds are inclusive as well and only StartDate is compared, parsed with
                // the same "yyyy-MM-dd" format as in FirstLoad.
                if (DateTime.Compare(Filter.maxDate, DateTime.ParseExact(report.StartDate, "yyyy-MM-dd", null)) < 0 ||
                    DateTime.Compare(Filter.minDate, DateTime.ParseExact(report.StartDate, "yyyy-MM-dd", null)) > 0)
                {
                    isValid = false;
                }

                if (isValid)
                {
                    // Company and status lists are checked only for reports already inside both
                    // ranges; an empty list accepts any value, a non-empty one requires an exact,
                    // case-sensitive match.
                    if (Filter.plants.Count > 0)
                    {
                        if (!Filter.plants.Contains(report.Company.Name))
                        {
                            isValid = false;
                        }
                    }
                    if (Filter.status.Count > 0)
                    {
                        if (!Filter.status.Contains(report.StatusName))
                        {
                            isValid = false;
                        }
                    }

                }


                if (isValid)
                {
                    // Contains and Remove use ReportModel's equality, which is reference equality
                    // unless the model overrides Equals; every instance here comes from
                    // AllReports.
                    if (!ReportsToDisplay.Contains(report))
                    {
                        ReportsToDisplay.Add(report);
                    }
                }
                else
                {
                    if (ReportsToDisplay.Contains(report))
                    {
                        ReportsToDisplay.Remove(report);
                    }
                }
            }
            // The count is updated before the first await; callers invoke this method without
            // awaiting it, so they continue during the 300 ms pause and the loading dialog they
            // showed is hidden afterwards.
            ReportsCount = string.Format("{0}: {1}", AppResources.Count, ReportsToDisplay.Count());
            await Task.Delay(300);
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Delete selected filters and show all reports
        /// </summary>
        private async void PerformCleanFilters()
        {
            try
            {
                // Acts only when the header shows the clean-filter icon, that is, after some
                // filter has been applied.
                if (!HeadIconName.Equals("ic_cleanFilter.png"))
                {
                    return;
                }

                if (GetBusyStatus() == BusyStatus.Busy)
                    return;
                UserDialogs.Instance.ShowLoading(Title = AppResources.Loading);
                await Task.Delay(150);

                // Clearing first and then calling ApplyFilters with full ranges and empty lists
                // rebuilds the list in AllReports order.
                ReportsToDisplay.Clear();
                AmountString = AppResources.Amount;
                // Each chained assignment runs the property setter, recomputing the range error
                // flags, and copies the same value into Filter; ToDate is restored before FromDate
                // and MinAmount before MaxAmount, which ends with both error flags false.
                Filter.maxDate = ToDate = MaxDate;
                Filter.minDate = FromDate = MinDate;
                Filter.minAmount = MinAmount = 0.0;
                Filter.maxAmount = MaxAmount = GlobalMaxAmount;
                Filter.plants.Clear();
                Filter.status.Clear();

                // Unchecking keeps the popups from showing old selections and keeps the next apply
                // from putting those names back into Filter.
                foreach (var plant in ListPlants)
                {
                    if (plant.IsChecked)
                    {
                        plant.IsChecked = false;
                    }
                }

                foreach (var stat in ListStatus)
                {
                    if (stat.IsChecked)
                    {
                        stat.IsChecked = false;
                    }
                }

                HeadIconName = "vacio.png";
                // White backgrounds mark every filter inactive and switch their text back to
                // BlueTeltarex.
                Status_BackGroundColor = Amount_BackGroundColor = Plant_BackGroundColor = Date_BackGroundColor = Color.White;

                ApplyFilters();
            }
            catch (Exception ex)
            {
                var jsonEx = await SendDataToAppCenter();
                Crashes.TrackError(ex, jsonEx);

                await Application.Current.MainPage.DisplayAlert(
                    AppResources.Error, 
                    AppResources.Error_TryAgainOrContactSupport, 
                    AppResources.Ok);
            }
        }
        #endregion

        #region APPLY FILTERS TO REPORTS
        /// <summary>
        /// Search in displayed elements, reports that contains the search term
        /// </summary>
        /// <param name="sender">Search bar</param>
        /// <param name="e">Search term</param>
        public void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            string searchTerm = e.NewTextValue;
            // A blank or whitespace-only term becomes empty, and an empty term is contained in
            // every name, so clearing the box matches all reports.
            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                searchTerm = string.Empty;
            }
            searchTerm = searchTerm.ToLowerInvariant();
            // Both sides are lower-cased and stripped of diacritics, so "cafe" matches a report
            // named "Café Trip".
            var result =
                (AllReports.Where(value => value.Name.ToLowerInvariant().RemoveDiacritics().Contains(searchTerm.RemoveDiacritics()))).ToList();
            // Walks AllReports rather than the displayed items, so matching reports hidden by a
            // filter are shown again and newly matching ones are appended at the end.
            foreach (var report in AllReports)
            {
                if (!result.Contains(report))
                {
                    ReportsToDisplay.Remove(report);
                }
                else if (!ReportsToDisplay.Contains(report))
                {
                    ReportsToDisplay.Add(report);
                }
            }

            ReportsCount = string.Format("{0}: {1}", AppResources.Count, ReportsToDisplay.Count());
        }

        /// <summary>
        /// Get Status to apply the filter
        /// </summary>
        private async void PerformApply_Status()
        {
            try
            {
                if (GetBusyStatus() == BusyStatus.Busy)
                    return;
                UserDialogs.Instance.ShowLoading(Title = AppResources.Loading);
                await Task.Delay(300);
                // Filter.status is brought in line with the checkboxes: checked names are added
                // once and unchecked ones removed.
                foreach (ItemToCheck status in ListStatus)
                {
                    if (status.IsChecked)
                    {
                        if (!Filter.status.Contains(status.Name))
                        {
                            Filter.status.Add(status.Name);
                        }
                    }
                    else
                    {
                        if (Filter.status.Contains(status.Name))
                        {
                            Filter.status.Remove(status.Name);
                        }
                    }
                }

                // With any status selected the header switches to the clean icon; with none, it
                // returns to "vacio.png" only if the other three label backgrounds are white,
                // meaning no other filter is active.
                if (Filter.status.Count > 0)
                {
                    if (HeadIconName.Equals("vacio.png"))
                    {
                        HeadIconName = "ic_cleanFilter.png";
                    }
                    Status_BackGroundColor = BlueTeltarex;
                }
                else
                {
                    if (HeadIconName.Equals("ic_cleanFilter.png") &&
                        Amount_BackGroundColor == Color.White && Plant_BackGroundColor == Color.White &&
                        Date_BackGroundColor == Color.White)
                    {
                        HeadIconName = "vacio.png";
                    }
                    Status_BackGroundColor = Color.White;
                }

                // The popup closes only after filtering; an exception skips this line and leaves
                // it open.
                ApplyFilters();
                Pop_Status = false;
            }
            catch (Exception ex)
            {
                var jsonEx = await SendDataToAppCenter();
                Crashes.TrackError(ex, jsonEx);

                await Application.Current.MainPage.DisplayAlert(
                    AppResources.Error, 
                    AppResources.Error_TryAgainOrContactSupport, 
                    AppResources.Ok);
            }
        }

        /// <summary>
        /// Get Amount values to apply filter
        /// </summary>
        private async void PerformAppy_Amount()
        {
            try
            {
                if (GetBusyStatus() == BusyStatus.Busy)
                    return;
                // An inverted range returns before the loading dialog is shown, keeping the popup
                // open for correction.
                if (HasErrorAmount)
                {
                    return;
                }
                UserDialogs.Instance.ShowLoading(Title = AppResources.Loading);
                await Task.Delay(300);
                Filter.minAmount = MinAmount;
                Filter.maxAmount = MaxAmount;

                // Applying amounts always counts as an active filter, even when the range equals
                // the full span from 0 to GlobalMaxAmount.
                if (HeadIconName.Equals("vacio.png"))
                {
                    HeadIconName = "ic_cleanFilter.png";
                }

                ApplyFilters();

                // Built from the doubles' current-culture text: MinAmount 0, MaxAmount 250.5 and
                // Suffix "€" give "0€-250.5€" where the decimal separator is a period.
                AmountString = MinAmount + Suffix + "-" + MaxAmount + Suffix;
                Amount_BackGroundColor = BlueTeltarex;
                Pop_Amount = false;
            }
            catch (Exception ex)
            {
                var jsonEx = await SendDataToAppCenter();
                Crashes.TrackError(ex, jsonEx);

                await Application.Current.MainPage.DisplayAlert(
                    AppResources.Error, 
                    AppResources.Error_TryAgainOrContactSupport, 
                    AppResources.Ok);
            }
        }

        /// <summary>
        /// Get Plants to apply the filter
        /// </summary>
        private async void PerformApply_Plants()
        {
            try 
            {
                if (GetBusyStatus() == BusyStatus.Busy)
                    return;
                UserDialogs.Instance.ShowLoading(Title = AppResources.Loading);
                await Task.Delay(300);
                // Same synchronization as the status filter, between ListPlants checkboxes and
                // Filter.plants.
                foreach (ItemToCheck plant in ListPlants)
                {
                    if (plant.IsChecked)
                    {
                        if (!Filter.plants.Contains(plant.Name))
                        {
                            Filter.plants.Add(plant.Name);
                        }
                    }
                    else
                    {
                        if (Filter.plants.Contains(plant.Name))
                        {
                            Filter.plants.Remove(plant.Name);
                        }
                    }
                }

                if (Filter.plants.Count > 0)
                {
                    if (HeadIconName.Equals("vacio.png"))
                    {
                        HeadIconName = "ic_cleanFilter.png";
                    }
                    Plant_BackGroundColor = BlueTeltarex;
                }
                else
                {
                    // Mirror of the status case, checking the amount, status and date backgrounds
                    // before the header returns to "vacio.png".
                    if (HeadIconName.Equals("ic_cleanFilter.png") && 
                        Amount_BackGroundColor == Color.White && Status_BackGroundColor == Color.White &&
                        Date_BackGroundColor == Color.White)
                    {
                        HeadIconName = "vacio.png";
                    }
                    Plant_BackGroundColor = Color.White;
                }

                ApplyFilters();
                Pop_Plant = false;
            }
            catch (Exception ex)
            {
                var jsonEx = await SendDataToAppCenter();
                Crashes.TrackError(ex, jsonEx);

                await Application.Current.MainPage.DisplayAlert(
                    AppResources.Error, 
                    AppResources.Error_TryAgainOrContactSupport, 
                    AppResources.Ok);
            }
        }

        /// <summary>
        /// Get the min and max date values to apply filter
        /// </summary>
        private async void PerformApply_Dates()
        {
            try
            {
                if (GetBusyStatus() == BusyStatus.Busy)
                    return;
                // An inverted date range returns before the loading dialog is shown and leaves the
                // popup open.
                if (DisplayErrorDates)
                {
                    return;
                }
                UserDialogs.Instance.ShowLoading(Title = AppResources.Loading);
                await Task.Delay(300);

                // Both bounds are copied as picked; ApplyFilters compares them inclusively with
                // each report's StartDate.
                Filter.minDate = FromDate;
                Filter.maxDate = ToDate;

                if (HeadIconName.Equals("vacio.png"))
                {
                    HeadIconName = "ic_cleanFilter.png";
                }

                ApplyFilters();

                Date_BackGroundColor = BlueTeltarex;
                Pop_Date = false;
            }
            catch (Exception ex)
            {
                var jsonEx = await SendDataToAppCenter();
                Crashes.TrackError(ex, jsonEx);

                await Application.Current.MainPage.DisplayAlert(
                    AppResources.Error, 
                    AppResources.Error_TryAgainOrContactSupport, 
                    AppResources.Ok);
            }
        }
        #endregion

        #region POP-UP
        /// <summary>
        /// Visibility flags of the four popups; the Perform* search commands set them, and the
        /// apply and close commands clear them.
        /// </summary>
        private bool _pop_Status;
        public bool Pop_Status
        {
            get => _pop_Status;
            set => SetProperty(ref _pop_Status, value);
        }

        private bool _pop_Amount;
        public bool Pop_Amount
        {
            get => _pop_Amount;
            set => SetProperty(ref _pop_Amount, value);
        }

        private bool _pop_Plant;
        public bool Pop_Plant
        {
            get => _pop_Plant;
            set => SetProperty(ref _pop_Plant, value);
        }

        private bool _pop_Date;
        public bool Pop_Date
        {
            get => _pop_Date;
            set => SetProperty(ref _pop_Date, value);
        }

        private Command closePop_Status;
        /// <summary>
        /// Closing a popup leaves any IsChecked changes made in it on the items; they reach Filter
        /// only when the matching apply command next runs.
        /// </summary>
        public ICommand ClosePop_Status => closePop_Status ?? (closePop_Status = new Command(PerformClosePop_Status));

        private Command apply_Status;
        public ICommand Apply_Status => apply_Status ?? (apply_Status = new Command(PerformApply_Status));

        private Command closePop_Amount;
        public ICommand ClosePop_Amount => closePop_Amount ?? (closePop_Amount = new Command(PerformClosePop_Amount));

        private Command appy_Amount;
        public ICommand Appy_Amount => appy_Amount ?? (appy_Amount = new Command(PerformAppy_Amount));

        private Command closePop_Plants;
        public ICommand ClosePop_Plants => closePop_Plants ?? (closePop_Plants = new Command(PerformClosePop_Plants));

        private Command apply_Plants;
        public ICommand Apply_Plants => apply_Plants ?? (apply_Plants = new Command(PerformApply_Plants));

        private Command closePop_Date;
        public ICommand ClosePop_Date => closePop_Date ?? (closePop_Date = new Command(PerformClosePop_Date));

        private Command apply_Dates;
        public ICommand Apply_Dates => apply_Dates ?? (apply_Dates = new Command(PerformApply_Dates));

        private Command cleanFilters;
        /// <summary>
        /// Runs PerformCleanFilters, which does nothing unless the header icon is
        /// "ic_cleanFilter.png".
        /// </summary>
        public ICommand CleanFilters => cleanFilters ?? (cleanFilters = new Command(PerformCleanFilters));

        private void PerformClosePop_Status()
        {
            Pop_Status = false;
        }

        private void PerformClosePop_Amount()
        {
            Pop_Amount = false;
        }

        private void PerformClosePop_Plants()
        {
            Pop_Plant = false;
        }

        private void PerformClosePop_Date()
        {
            Pop_Date = false;
        }
        #endregion

        /// <summary>
        /// Localized count caption such as "Count: 7", rewritten after loading, each filter pass
        /// and each search.
        /// </summary>
        private string _reportsCount;
        public string ReportsCount
        {
            get { return _reportsCount; }
            set
            {
                SetProperty(ref _reportsCount, value);
            }
        }
    }
}
