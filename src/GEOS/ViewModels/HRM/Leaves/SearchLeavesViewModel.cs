/*
 * Drives a page that lists leaves and narrows them by status, type, all-day flag and date range.
 * On first appearance, LoadInfo reads the leaves as JSON from SecureStorage and fetches the type
 * and status enumerations from the API. It then turns each Leave into a LeaveToDisplay with
 * localized names and colors, and builds the filter choices. Each filter has a popup flag and
 * commands to open, close and apply it; applying writes into the shared Filter object and calls
 * ApplyFilters, which adds to or removes from LeavesToDisplay. HeadIconName and the four
 * background colors record which filters are active, and tapping a leave sends it as JSON to the
 * EditLeave route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.Forms;
using GEOS.Views.HRM.Leaves;
using GEOS.Services;
using GEOS.Models.HRM.Leaves;
using System.Collections.ObjectModel;
using System.Globalization;
using GEOS.Models;
using Rg.Plugins.Popup.Services;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Microsoft.AppCenter.Crashes;
using GEOS.Views;
using GEOS.ViewModels.Common;
using GEOS.Resources;
using Xamarin.Essentials;
using Xamarin.CommunityToolkit.Helpers;

namespace GEOS.ViewModels.HRM.Leaves
{
    public class SearchLeavesViewModel : BaseViewModel
    {
        #region APIServices & Global Variables

        /// <summary>
        /// Created in the constructor and used only by LoadInfo to fetch the two enumerations.
        /// </summary>
        APIServices api;
        /// <summary>
        /// The leaves as deserialized from SecureStorage; PerformLeaveTapped searches this list
        /// rather than the display items, so it must outlive loading.
        /// </summary>
        List<Leave> AllLeaves;
        /// <summary>
        /// Enumeration for leave types; the name and color lookups read only Enumerated[0], so that
        /// entry must exist before DisplayLeaves runs.
        /// </summary>
        EnumeratedResponse LeaveTypes;
        EnumeratedResponse LeaveStatus;
        /// <summary>
        /// Assigned in the constructor before any background color is set, because each background
        /// setter reads it to pick the matching text color.
        /// </summary>
        Color BlueTeltarex;

        #endregion

        #region Popup Filters

        /* Pop-Ups */

        bool _pop_Status;
        /// <summary>
        /// Bound to the visibility of the status popup; PerformSearchStatus sets it and the close
        /// and apply handlers clear it.
        /// </summary>
        public bool Pop_Status
        {
            get => _pop_Status;
            set => SetProperty(ref _pop_Status, value);
        }

        bool _pop_Types;
        public bool Pop_Types
        {
            get => _pop_Types;
            set => SetProperty(ref _pop_Types, value);
        }

        bool _pop_AllDayEvent;
        public bool Pop_AllDayEvent
        {
            get => _pop_AllDayEvent;
            set => SetProperty(ref _pop_AllDayEvent, value);
        }

        bool _pop_Date;
        public bool Pop_Date
        {
            get => _pop_Date;
            set => SetProperty(ref _pop_Date, value);
        }

        /* Pop-Ups */

        /* Commands */

        Command closePop_Status;
        /// <summary>
        /// Each command here is created on first read and then reused, so the view always binds to
        /// the same Command instance.
        /// </summary>
        public ICommand ClosePop_Status
        {
            get
            {
                if (closePop_Status == null)
                {
                    closePop_Status = new Command(PerformClosePop_Status);
                }

                return closePop_Status;
            }
        }

        Command apply_Status;
        public ICommand Apply_Status
        {
            get
            {
                if (apply_Status == null)
                {
                    apply_Status = new Command(PerformApply_Status);
                }

                return apply_Status;
            }
        }

        Command closePop_Types;
        public ICommand ClosePop_Types
        {
            get
            {
                if (closePop_Types == null)
                {
                    closePop_Types = new Command(PerformClosePop_Types);
                }

                return closePop_Types;
            }
        }

        /// <summary>
        /// Copies the checked state of ListStatus into Filter.status and reapplies the filters.
        /// Checked names are added only if missing and unchecked ones removed, so the list never
        /// holds duplicates. When nothing is checked, the status filter is dropped; the list is
        /// only refiltered if Filter.status held names before. Example: with Approved and Pending
        /// both in the filter and only Approved checked, Pending is removed and ApplyFilters runs
        /// with one status.
        /// </summary>
        async void PerformApply_Status()
        {
            // Returns early while GetBusyStatus reports Busy, so a tap during work already in
            // progress is ignored.
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            if (ListStatus.Any(s => s.IsChecked))
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                // The short delay yields to the UI so the loading dialog can appear before the
                // filtering work starts; ApplyFilters hides it in its finally block.
                await Task.Delay(300);

                foreach (ItemToCheck item in ListStatus)
                {
                    if (item.IsChecked)
                    {
                        if (!Filter.status.Contains(item.Name))
                        {
                            Filter.status.Add(item.Name);
                        }
                    }
                    else
                    {
                        if (Filter.status.Contains(item.Name))
                        {
                            Filter.status.Remove(item.Name);
                        }
                    }
                }

                // The head icon doubles as the marker that at least one filter is active;
                // PerformCleanFilters only acts when it is "ic_cleanFilter.png".
                if (HeadIconName.Equals("vacio.png"))
                {
                    HeadIconName = "ic_cleanFilter.png";
                }

                // A non-white background marks this filter as active; the setter also switches the
                // label text to white.
                Status_BackGroundColor = BlueTeltarex;
                await ApplyFilters();
            }
            else
            {
                // The icon returns to "vacio.png" only when the other three filters are inactive,
                // judged by their backgrounds still being white.
                if (HeadIconName.Equals("ic_cleanFilter.png"))
                {
                    if (Type_BackGroundColor == Color.White && AllDayEvent_BackGroundColor == Color.White && Date_BackGroundColor == Color.White)
                        HeadIconName = "vacio.png";
                }

                if (Filter.status.Count > 0)
                {
                    Filter.status.Clear();
                    Status_BackGroundColor = Color.White;
                    await ApplyFilters();
                }
            }

            Pop_Status = false;
        }

        Command appy_Types;
        public ICommand Appy_Types
        {
            get
            {
                if (appy_Types == null)
                {
                    appy_Types = new Command(PerformAppy_Types);
                }

                return appy_Types;
            }
        }

        /// <summary>
        /// Same flow as PerformApply_Status, but it syncs ListTypes into Filter.types and drives
        /// Type_BackGroundColor.
        /// </summary>
        async void PerformAppy_Types()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            if (ListTypes.Any(t => t.IsChecked))
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(300);

                foreach (ItemToCheck item in ListTypes)
                {
                    if (item.IsChecked)
                    {
                        if (!Filter.types.Contains(item.Name))
                        {
                            Filter.types.Add(item.Name);
                        }
                    }
                    else
                    {
                        if (Filter.types.Contains(item.Name))
                        {
                            Filter.types.Remove(item.Name);
                        }
                    }
                }

                if (HeadIconName.Equals("vacio.png"))
                {
                    HeadIconName = "ic_cleanFilter.png";
                }

                Type_BackGroundColor = BlueTeltarex;
                await ApplyFilters();
            }
            else
            {
                if (HeadIconName.Equals("ic_cleanFilter.png"))
                {
                    if (Status_BackGroundColor == Color.White && AllDayEvent_BackGroundColor == Color.White && Date_BackGroundColor == Color.White)
                        HeadIconName = "vacio.png";
                }

                if (Filter.types.Count > 0)
                {
                    Filter.types.Clear();
                    Type_BackGroundColor = Color.White;
                    await ApplyFilters();
                }
            }

            Pop_Types = false;
        }

        Command closePop_AllDayEvent;
        public ICommand ClosePop_AllDayEvent
        {
            get
            {
                if (closePop_AllDayEvent == null)
                {
                    closePop_AllDayEvent = new Command(PerformClosePop_AllDayEvent);
                }

                return closePop_AllDayEvent;
            }
        }

        /// <summary>
        /// Turns the three radio values into Filter.isAllDayEvent: true for Yes, false for No, and
        /// null (no restriction) for Both or when none is selected. The loading dialog is shown
        /// before the branch, so the path that changes nothing must hide it itself.
        /// </summary>
        async void PerformApply_AllDayEvent()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(300);

            // The filter applies only when Both is off and Yes or No is on. Example: Yes=true,
            // Both=false gives true, so the first branch runs and sets isAllDayEvent to true;
            // Both=true skips to the reset branch whatever Yes and No hold.
            if (!(AllDayValue_Both || (!AllDayValue_No && !AllDayValue_Yes)))
            {
                if (AllDayValue_Yes)
                {
                    Filter.isAllDayEvent = true;
                }
                else
                {
                    Filter.isAllDayEvent = false;
                }

                if (HeadIconName.Equals("vacio.png"))
                {
                    HeadIconName = "ic_cleanFilter.png";
                }

                AllDayEvent_BackGroundColor = BlueTeltarex;
                await ApplyFilters();
            }
            else
            {
                if (HeadIconName.Equals("ic_cleanFilter.png"))
                {
                    if (Status_BackGroundColor == Color.White && Type_BackGroundColor == Color.White && Date_BackGroundColor == Color.White)
                        HeadIconName = "vacio.png";
                }

                // A non-null value means an all-day filter was in force, so clearing it needs a
                // refilter; otherwise nothing changed and the dialog is closed here.
                if (Filter.isAllDayEvent != null)
                {
                    Filter.isAllDayEvent = null;
                    AllDayEvent_BackGroundColor = Color.White;
                    await ApplyFilters();
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                }
            }
            
            Pop_AllDayEvent = false;
        }

        Command apply_AllDayEvent;
        public ICommand Apply_AllDayEvent
        {
            get
            {
                if (apply_AllDayEvent == null)
                {
                    apply_AllDayEvent = new Command(PerformApply_AllDayEvent);
                }

                return apply_AllDayEvent;
            }
        }

        Command closePop_Date;
        public ICommand ClosePop_Date
        {
            get
            {
                if (closePop_Date == null)
                {
                    closePop_Date = new Command(PerformClosePop_Date);
                }

                return closePop_Date;
            }
        }

        /// <summary>
        /// Applies the chosen FromDate and ToDate as the filter's inclusive range. While
        /// DisplayErrorDates is set (FromDate later than ToDate), the method does nothing and the
        /// popup stays open. Once applied, the date filter counts as active even if the range
        /// equals the full MinDate to MaxDate span.
        /// </summary>
        async void PerformApply_Dates()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            if (!DisplayErrorDates)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(300);

                Filter.minDate = FromDate;
                Filter.maxDate = ToDate;

                if (HeadIconName.Equals("vacio.png"))
                {
                    HeadIconName = "ic_cleanFilter.png";
                }

                await ApplyFilters();
                Date_BackGroundColor = BlueTeltarex;
                Pop_Date = false;
            }
        }

        Command apply_Dates;
        public ICommand Apply_Dates
        {
            get
            {
                if (apply_Dates == null)
                {
                    apply_Dates = new Command(PerformApply_Dates);
                }

                return apply_Dates;
            }
        }

        /* Commands */

        #endregion

        #region Labels Colors

        Color _status_TextColor;
        public Color Status_TextColor
        {
            get => _status_TextColor;
            set => SetProperty(ref _status_TextColor, value);
        }

        Color _status_BackGroundColor;
        /// <summary>
        /// Setting the background also sets the text color: white background gives BlueTeltarex
        /// text, any other color gives white text. Other code tests the white value to tell whether
        /// the filter is active.
        /// </summary>
        public Color Status_BackGroundColor
        {
            get => _status_BackGroundColor;
            set
            {
                SetProperty(ref _status_BackGroundColor, value);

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

        Color _type_TextColor;
        public Color Type_TextColor
        {
            get => _type_TextColor;
            set => SetProperty(ref _type_TextColor, value);
        }

        Color _type_BackGroundColor;
        public Color Type_BackGroundColor
        {
            get => _type_BackGroundColor;
            set
            {
                SetProperty(ref _type_BackGroundColor, value);

                if (value == Color.White)
                {
                    Type_TextColor = BlueTeltarex;
                }
                else
                {
                    Type_TextColor = Color.White;
                }
            }
        }

        Color _allDay_TextColor;
        public Color AllDayEvent_TextColor
        {
            get => _allDay_TextColor;
            set => SetProperty(ref _allDay_TextColor, value);
        }

        Color _allDay_BackGroundColor;
        public Color AllDayEvent_BackGroundColor
        {
            get => _allDay_BackGroundColor;
            set
            {
                SetProperty(ref _allDay_BackGroundColor, value);

                if (value == Color.White)
                {
                    AllDayEvent_TextColor = BlueTeltarex;
                }
                else
                {
                    AllDayEvent_TextColor = Color.White;
                }
            }
        }

        Color _date_TextColor;
        public Color Date_TextColor
        {
            get => _date_TextColor;
            set => SetProperty(ref _date_TextColor, value);
        }

        Color _date_BackGroundColor;
        public Color Date_BackGroundColor
        {
            get => _date_BackGroundColor;
            set
            {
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

        #endregion

        #region Attributes

        public Command<LeaveToDisplay> LeaveTapped { get; }
        /// <summary>
        /// Holds the current culture's short date pattern, read once in the constructor.
        /// </summary>
        public string FormatDate { get; set; }

        bool _isReady;
        public bool IsReady
        {
            get => _isReady;
            set => SetProperty(ref _isReady, value);
        }

        List<LeaveToDisplay> _leavesList;
        /// <summary>
        /// One display item per loaded Leave, in load order; ApplyFilters reads it as the full
        /// unfiltered set and never changes it.
        /// </summary>
        public List<LeaveToDisplay> LeavesList
        {
            get => _leavesList;
            set => SetProperty(ref _leavesList, value);
        }

        ObservableCollection<LeaveToDisplay> _leavesToDisplay;
        /// <summary>
        /// The filtered subset bound to the view; ApplyFilters edits it in place rather than
        /// replacing it.
        /// </summary>
        public ObservableCollection<LeaveToDisplay> LeavesToDisplay
        {
            get => _leavesToDisplay;
            set => SetProperty(ref _leavesToDisplay, value);
        }

        string _headIconName;
        public string HeadIconName
        {
            get => _headIconName;
            set => SetProperty(ref _headIconName, value);
        }

        ObservableCollection<ItemToCheck> _listTypes;
        public ObservableCollection<ItemToCheck> ListTypes
        {
            get => _listTypes;
            set => SetProperty(ref _listTypes, value);
        }

        ObservableCollection<ItemToCheck> _listStatus;
        public ObservableCollection<ItemToCheck> ListStatus
        {
            get => _listStatus;
            set => SetProperty(ref _listStatus, value);
        }

        bool _displayErrorDates;
        public bool DisplayErrorDates
        {
            get => _displayErrorDates;
            set => SetProperty(ref _displayErrorDates, value);
        }

        DateTime _minDate;
        /// <summary>
        /// Lower bound of the date pickers, set by DisplayFilters to the earliest leave start date;
        /// PerformCleanFilters restores FromDate from it.
        /// </summary>
        public DateTime MinDate
        {
            get => _minDate;
            set => SetProperty(ref _minDate, value);
        }

        DateTime _maxDate;
        public DateTime MaxDate
        {
            get => _maxDate;
            set => SetProperty(ref _maxDate, value);
        }

        DateTime _fromDate;
        /// <summary>
        /// Each date setter recomputes DisplayErrorDates against the other bound; equal dates are
        /// valid. When DisplayFilters sets FromDate first, ToDate still holds its default, so the
        /// flag turns true briefly and is cleared when ToDate is set.
        /// </summary>
        public DateTime FromDate
        {
            get => _fromDate;
            set
            {
                SetProperty(ref _fromDate, value);
                if (value > ToDate)
                {
                    DisplayErrorDates = true;
                }
                else
                {
                    DisplayErrorDates = false;
                }
            }
        }

        DateTime _toDate;
        public DateTime ToDate
        {
            get => _toDate;
            set
            {
                SetProperty(ref _toDate, value);
                if (value < FromDate)
                {
                    DisplayErrorDates = true;
                }
                else
                {
                    DisplayErrorDates = false;
                }
            }
        }

        Command cleanFilters;
        public ICommand CleanFilters
        {
            get
            {
                if (cleanFilters == null)
                {
                    cleanFilters = new Command(PerformCleanFilters);
                }

                return cleanFilters;
            }
        }

        Command searchStatus;
        public ICommand SearchStatus
        {
            get
            {
                if (searchStatus == null)
                {
                    searchStatus = new Command(PerformSearchStatus);
                }

                return searchStatus;
            }
        }

        Command searchType;
        public ICommand SearchType
        {
            get
            {
                if (searchType == null)
                {
                    searchType = new Command(PerformSearchType);
                }

                return searchType;
            }
        }

        Command searchAllDayEvent;
        public ICommand SearchAllDayEvent
        {
            get
            {
                if (searchAllDayEvent == null)
                {
                    searchAllDayEvent = new Command(PerformSearchAllDayEvent);
                }

                return searchAllDayEvent;
            }
        }

        Command searchDate;
        public ICommand SearchDate
        {
            get
            {
                if (searchDate == null)
                {
                    searchDate = new Command(PerformSearchDate);
                }

                return searchDate;
            }
        }

        FilterLeaves _filter;
        /// <summary>
        /// Shared filter state written by the apply and clean commands and read by ApplyFilters; an
        /// empty types or status list and a null isAllDayEvent each mean no restriction.
        /// </summary>
        public FilterLeaves Filter
        {
            get => _filter;
            set => SetProperty(ref _filter, value);
        }

        bool _allDayValue_Yes;
        /// <summary>
        /// The three all-day radio values; only PerformApply_AllDayEvent reads them, and both
        /// DisplayFilters and PerformCleanFilters set Both.
        /// </summary>
        public bool AllDayValue_Yes
        {
            get => _allDayValue_Yes;
            set => SetProperty(ref _allDayValue_Yes, value);
        }

        bool _allDayValue_No;
        public bool AllDayValue_No
        {
            get => _allDayValue_No;
            set => SetProperty(ref _allDayValue_No, value);
        }

        bool _allDayValue_Both;
        public bool AllDayValue_Both
        {
            get => _allDayValue_Both;
            set => SetProperty(ref _allDayValue_Both, value);
        }

        string _leavesCount;
        public string LeavesCount
        {
            get => _leavesCount;
            set => SetProperty(ref _leavesCount, value);
        }

        #endregion
        
        /// <summary>
        /// Sets BlueTeltarex before the background colors so their setters assign the right text
        /// colors. It also starts with an empty LeavesList, which OnAppearing uses as the signal
        /// that data has not been loaded yet.
        /// </summary>
        public SearchLeavesViewModel()
        {
            BlueTeltarex = Color.FromHex("#00509F");
            FormatDate = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            api = new APIServices();

            LeaveTapped = new Command<LeaveToDisplay>(PerformLeaveTapped);

            LeavesList = new List<LeaveToDisplay>();
            HeadIconName = "vacio.png";

            AllDayEvent_BackGroundColor = Date_BackGroundColor = Type_BackGroundColor = Status_BackGroundColor = Color.White;
        }

        /// <summary>
        /// Loads only while LeavesList is empty, so a page that has already loaded keeps its list
        /// and filter state when it appears again.
        /// </summary>
        public async void OnAppearing()
        {
            if(LeavesList.Count == 0)
            {
                // Impersonation state comes from Preferences; when set, the label shows the stored
                // user name after the IdentifiedAs text.
                IsImpersonate = Preferences.Get("IsImpersonate", false);

                if (IsImpersonate)
                {
                    ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
                }

                await LoadInfo();
            }
        }

        /// <summary>
        /// Runs the loading sequence and checks the result in finally, so the check happens even
        /// after a failed API call. If leaves, types and statuses are all present, it picks the
        /// language, builds display items, then builds filters; otherwise it navigates back.
        /// </summary>
        async Task LoadInfo()
        {
            try
            {
                await DeserializeLeaves();

                // Exceptions from these calls reach the catch below; DeserializeLeaves handles its
                // own errors and only leaves AllLeaves unset.
                LeaveTypes = await api.GetEnumerated(32);
                LeaveStatus = await api.GetEnumerated(97);
            }
            catch (Exception ex)
            {
                PopUpNoConnection pAlert = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(pAlert);
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                try
                {
                    // Also requires at least one leave, which DisplayFilters relies on when it
                    // reads LeavesList[0].
                    if (AllLeaves != null && AllLeaves.Count > 0 && LeaveTypes != null && LeaveStatus != null)
                    {
                        // Must run before DisplayLeaves, because the name lookups index NameI18N
                        // with TwoLetterISO.
                        Get2LettersISO();
                        await DisplayLeaves();
                        await DisplayFilters();
                        
                        IsReady = true;
                        await Task.Delay(500);
                    }
                    else
                    {
                        await Shell.Current.GoToAsync("..");
                    }
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.HideLoading();
                    Crashes.TrackError(ex, await SendDataToAppCenter());
                    await Application.Current.MainPage.DisplayAlert(AppResources.Ok, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                    await Shell.Current.GoToAsync(".."); // Go back
                }

                // Runs on every path through finally, so a loading dialog shown earlier is closed.
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Reads the leaves JSON stored under the "jsonLeaves_ToSearchLeaves" key. A missing or
        /// empty value, or a parse error, counts as failure: an alert is shown and the page
        /// navigates back. On success the key is removed, so the stored data is consumed once.
        /// </summary>
        async Task DeserializeLeaves()
        {
            bool error = false;
            try
            {
                var jsonLeaves = await SecureStorage.GetAsync("jsonLeaves_ToSearchLeaves");

                if (!string.IsNullOrEmpty(jsonLeaves))
                {
                    AllLeaves = JsonConvert.DeserializeObject<List<Leave>>(jsonLeaves);
                }
                else
                {
                    error = true;
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, await SendDataToAppCenter());
                error = true;
            }
            finally
            {
                if (!error)
                {
                    SecureStorage.Remove("jsonLeaves_ToSearchLeaves");
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error,
                    "Major Failure, please try again in a moment or contact support! 'support@helpdesk.example'", 
                    AppResources.Ok);

                    await Shell.Current.GoToAsync(".."); // Go back
                }
            }
        }

        /// <summary>
        /// Maps each Leave to a LeaveToDisplay. All-day leaves show FullDay and "1d", and the rest
        /// show "StartTime - EndTime" and the span from CalculateDiffBetweenTime. StartDate must be
        /// in yyyy-MM-dd form, and it is shown in the current culture's short date format.
        /// Exceptions are not caught here and reach the inner catch in LoadInfo.
        /// </summary>
        async Task DisplayLeaves()
        {
            try
            {
                foreach (Leave l in AllLeaves)
                {
                    string time = "";
                    string timeRange = "";

                    if (l.AllDayEvent)
                    {
                        timeRange = AppResources.FullDay;
                        time = "1d";
                    }
                    else
                    {
                        timeRange = l.StartTime + " - " + l.EndTime;
                        time = CalculateDiffBetweenTime(l);
                    }

                    LeavesList.Add(new LeaveToDisplay()
                    {
                        Id = l.Id,
                        TimeRange = timeRange,
                        OriginalDate = l.StartDate,
                        DateToDisplay = DateTime.ParseExact(l.StartDate, "yyyy-MM-dd", null).ToShortDateString(),
                        TotalTime = time,
                        TypeColorHTML = GetLeaveTypeColor(l.Type.Id),
                        TypeName = GetLeaveTypeName(l.Type.Id),
                        StatusColorHTML = GetLeaveStatusColor(l.Status.Id),
                        StatusName = GetLeaveStatusName(l.Status.Id),
                        HaveAttachment = string.IsNullOrEmpty(l.Attachment) ? false : true,
                        AllDayEvent = l.AllDayEvent
                    });
                }

            }
            finally
            {
                // Runs even if the loop stops partway, so the view gets the items built so far and
                // a matching count label.
                LeavesToDisplay = new ObservableCollection<LeaveToDisplay>(LeavesList);
                LeavesCount = $"{AppResources.Count}: {LeavesToDisplay.Count()}";

                await Task.Delay(250);
            }
        }

        /// <summary>
        /// Builds the distinct status and type names in the order first seen, and finds the
        /// earliest and latest start dates. These set the picker bounds and a Filter that restricts
        /// nothing. Example: three leaves with statuses A, B, A give the two entries A and B in
        /// ListStatus.
        /// </summary>
        async Task DisplayFilters()
        {
            try
            {
                ListStatus = new ObservableCollection<ItemToCheck>();
                ListTypes = new ObservableCollection<ItemToCheck>();

                // Needs a non-empty LeavesList; LoadInfo only calls this when AllLeaves has
                // entries.
                DateTime HighestDate = DateTime.ParseExact(LeavesList[0].OriginalDate, "yyyy-MM-dd", null);
                DateTime LowestDate = DateTime.ParseExact(LeavesList[0].OriginalDate, "yyyy-MM-dd", null);

                foreach (LeaveToDisplay l in LeavesList)
                {
                    if (HighestDate < DateTime.ParseExact(l.OriginalDate, "yyyy-MM-dd", null))
                    {
                        HighestDate = DateTime.ParseExact(l.OriginalDate, "yyyy-MM-dd", null);
                    }
                    if (LowestDate > DateTime.ParseExact(l.OriginalDate, "yyyy-MM-dd", null))
                    {
                        LowestDate = DateTime.ParseExact(l.OriginalDate, "yyyy-MM-dd", null);
                    }

                    bool repeatStatus = false;
                    // Linear scan of the names collected so far; a match means this status is
                    // already listed.
                    foreach(ItemToCheck item in ListStatus)
                    {
                        if (item.Name.Equals(l.StatusName))
                        {
                            repeatStatus = true;
                            break;
                        }
                    }
                    if (!repeatStatus)
                    {
                        ListStatus.Add(new ItemToCheck()
                        {
                            Name = l.StatusName,
                            IsChecked = false
                        });
                    }

                    bool repeatType = false;
                    foreach (ItemToCheck item in ListTypes)
                    {
                        if (item.Name.Equals(l.TypeName))
                        {
                            repeatType = true;
                            break;
                        }
                    }
                    if (!repeatType)
                    {
                        ListTypes.Add(new ItemToCheck()
                        {
                            Name = l.TypeName,
                            IsChecked = false
                        });
                    }
                }

                // FromDate is set before ToDate, which means DisplayErrorDates ends false once
                // both are assigned.
                MinDate = LowestDate;
                MaxDate = HighestDate;
                FromDate = LowestDate;
                ToDate = HighestDate;
                // Both is the default, so a later all-day apply leaves isAllDayEvent null.
                AllDayValue_Both = true;

                Filter = new FilterLeaves()
                {
                    types = new List<string>(),
                    status = new List<string>(),
                    isAllDayEvent = null,
                    minDate = LowestDate,
                    maxDate = HighestDate
                };
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Ok, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                await Shell.Current.GoToAsync(".."); // Go back
            }
            finally
            {
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Tests every item in LeavesList against the date range, all-day flag, status and type,
        /// stopping at the first failed test. Matching items missing from LeavesToDisplay are
        /// appended and failing ones present are removed, so the collection is updated in place.
        /// Example: with minDate on day 5 and maxDate on day 10, a leave starting on day 10 passes
        /// the date test and one on day 11 fails.
        /// </summary>
        async Task ApplyFilters()
        {
            try
            {
                foreach (LeaveToDisplay l in LeavesList)
                {
                    bool match = true;

                    // Both bounds are inclusive: only a start date after maxDate or before minDate
                    // excludes the leave.
                    if ((Filter.maxDate < DateTime.ParseExact(l.OriginalDate, "yyyy-MM-dd", null)) || (Filter.minDate > DateTime.ParseExact(l.OriginalDate, "yyyy-MM-dd", null)))
                    {
                        match = false;
                    }

                    if (match)
                    {
                        if (Filter.isAllDayEvent != null)
                        {
                            if (!(l.AllDayEvent == Filter.isAllDayEvent))
                            {
                                match = false;
                            }
                        }
                    }

                    if (match && Filter.status.Count > 0)
                    {
                        if (!Filter.status.Contains(l.StatusName))
                        {
                            match = false;
                        }
                    }

                    if (match && Filter.types.Count > 0)
                    {
                        if (!Filter.types.Contains(l.TypeName))
                        {
                            match = false;
                        }
                    }

                    if (match)
                    {
                        // Re-added items go to the end of the collection, so their position
                        // depends on when they matched again; PerformCleanFilters clears first so
                        // every item is re-added in LeavesList order.
                        if (!LeavesToDisplay.Contains(l))
                        {
                            LeavesToDisplay.Add(l);
                        }
                    }
                    else
                    {
                        if (LeavesToDisplay.Contains(l))
                        {
                            LeavesToDisplay.Remove(l);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Crashes.TrackError(e, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Ok, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                await Shell.Current.GoToAsync(".."); // Go back
            }
            finally
            {
                // Recounts in finally so the label matches the collection even after a failure,
                // and closes the loading dialog that the apply commands opened.
                LeavesCount = $"{AppResources.Count}: {LeavesToDisplay.Count()}";

                await Task.Delay(300);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Resets all filters to their defaults and rebuilds the list, but only when the head icon
        /// shows that a filter is active. Clearing LeavesToDisplay first lets ApplyFilters re-add
        /// every item, since with an empty filter every leave in the full date range matches.
        /// </summary>
        async void PerformCleanFilters()
        {
            if (!HeadIconName.Equals("ic_cleanFilter.png"))
                return;

            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            Title = AppResources.Loading;
            UserDialogs.Instance.ShowLoading(Title);
            await Task.Delay(150);

            LeavesToDisplay.Clear();

            // The chained assignments reset both the picker dates and the filter range to the full
            // span found by DisplayFilters.
            Filter.maxDate = ToDate = MaxDate;
            Filter.minDate = FromDate = MinDate;
            Filter.isAllDayEvent = null;

            Filter.types.Clear();
            Filter.status.Clear();
            // Unchecks the popup items so reopening the status or type popup shows no selection,
            // matching the emptied filter lists.
            foreach (ItemToCheck item in ListTypes)
            {
                if (item.IsChecked)
                {
                    item.IsChecked = false;
                }
            }

            foreach (ItemToCheck item in ListStatus)
            {
                if (item.IsChecked)
                {
                    item.IsChecked = false;
                }
            }

            AllDayValue_Both = true;
            HeadIconName = "vacio.png";
            Status_BackGroundColor = 
            Type_BackGroundColor =
            AllDayEvent_BackGroundColor =
            Date_BackGroundColor = Color.White;

            await ApplyFilters();
        }

        void PerformSearchStatus()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            Pop_Status = true;
        }

        void PerformSearchType()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            Pop_Types = true;
        }

        void PerformSearchAllDayEvent()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            Pop_AllDayEvent = true;
        }

        void PerformSearchDate()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            Pop_Date = true;
        }

        void PerformClosePop_Status()
        {
            Pop_Status = false;
        }

        void PerformClosePop_Types()
        {
            Pop_Types = false;
        }

        void PerformClosePop_AllDayEvent()
        {
            Pop_AllDayEvent = false;
        }

        void PerformClosePop_Date()
        {
            Pop_Date = false;
        }

        /// <summary>
        /// Finds the Leave with the tapped Id and passes it to the EditLeave route as the LeaveJson
        /// query value. When several entries share the Id, their dates are merged into the first.
        /// An entry starting before it moves StartDate back, and one starting after its EndDate
        /// moves EndDate to that entry's EndDate. Example: first match on day 10, later ones on
        /// days 9 and 12, ends as day 9 to day 12.
        /// </summary>
        async void PerformLeaveTapped(LeaveToDisplay leaveTapped)
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(100);

            Leave leaveFound = null;

            foreach (Leave l in AllLeaves)
            {
                if (l.Id == leaveTapped.Id)
                {
                    if (leaveFound != null)
                    {
                        DateTime leaveStartDate = DateTime.ParseExact(l.StartDate, "yyyy-MM-dd", null);
                        if (leaveStartDate < DateTime.ParseExact(leaveFound.StartDate, "yyyy-MM-dd", null))
                        {
                            // leaveFound is the entry in AllLeaves itself, so the widened dates
                            // are written into that list item.
                            leaveFound.StartDate = l.StartDate;
                        }
                        else if (leaveStartDate > DateTime.ParseExact(leaveFound.EndDate, "yyyy-MM-dd", null))
                        {
                            leaveFound.EndDate = l.EndDate;
                        }
                    }
                    else
                    {
                        leaveFound = l;
                    }
                }
            }

            string jsonLeave = JsonConvert.SerializeObject(leaveFound);
            // The JSON travels in the route query string, so it goes through
            // ReplaceSpecialCharactersToSerialize first.
            jsonLeave = ReplaceSpecialCharactersToSerialize(jsonLeave);
            await Shell.Current.GoToAsync($"EditLeave?LeaveJson={jsonLeave}");
        }
        
        /// <summary>
        /// Linear search of the first status enumeration; it returns an empty string when no value
        /// has the Id, and otherwise the name in the TwoLetterISO language.
        /// </summary>
        string GetLeaveStatusName(int id)
        {
            string leaveStatus = "";

            foreach (Value v in LeaveStatus.Enumerated[0].Values){

                if (v.Id == id)
                {
                    leaveStatus = (string)v.NameI18N[TwoLetterISO];
                    break;
                }
            }

            return leaveStatus;
        }

        string GetLeaveStatusColor(int id)
        {
            string leaveColor = "";

            foreach (Value v in LeaveStatus.Enumerated[0].Values)
            {
                if (v.Id == id)
                {
                    leaveColor = v.HtmlColor;
                    break;
                }
            }

            return leaveColor;
        }

        /// <summary>
        /// Joins each date with its time and parses both with "yyyy-MM-dd HH:mm", so times must be
        /// 24-hour with two digits. Example: StartTime 09:00 and EndTime 13:30 on the same date
        /// give a span of 4 hours 30 minutes, which TimeSpanToString formats.
        /// </summary>
        string CalculateDiffBetweenTime(Leave leave)
        {
            string leaveStartDate = leave.StartDate + " " + leave.StartTime;
            string leaveEndDate = leave.EndDate + " " + leave.EndTime;

            DateTime firstDate = DateTime.ParseExact(leaveStartDate, "yyyy-MM-dd HH:mm", null);
            DateTime secondDate = DateTime.ParseExact(leaveEndDate, "yyyy-MM-dd HH:mm", null);

            TimeSpan diff = secondDate.Subtract(firstDate);

            return TimeSpanToString(diff);
        }

        /// <summary>
        /// Same lookup as GetLeaveStatusName, but over the first type enumeration.
        /// </summary>
        string GetLeaveTypeName(int id)
        {
            string leaveType = "";

            foreach (Value v in LeaveTypes.Enumerated[0].Values)
            {

                if (v.Id == id)
                {
                    leaveType = (string)v.NameI18N[TwoLetterISO];
                    break;
                }
            }

            return leaveType;
        }

        string GetLeaveTypeColor(int id)
        {
            string leaveColor = "";

            foreach (Value v in LeaveTypes.Enumerated[0].Values)
            {
                if (v.Id == id)
                {
                    leaveColor = v.HtmlColor;
                    break;
                }
            }

            return leaveColor;
        }

        /// <summary>
        /// Uses the UI language when the first value of LeaveTypes has a name in it, otherwise
        /// "en". The choice is made from that single type value and then used for both type and
        /// status names.
        /// </summary>
        void Get2LettersISO()
        {
            TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;

            if (LeaveTypes != null)
                if (!LeaveTypes.Enumerated[0].Values[0].NameI18N.ContainsKey(TwoLetterISO))
                {
                    TwoLetterISO = "en";
                }
        }
    }
}
