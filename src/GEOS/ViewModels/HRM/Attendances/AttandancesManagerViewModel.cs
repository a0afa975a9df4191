/*
 * Loads one employee's attendances, leaves and plant holidays for a chosen date range and shows
 * them two ways: as appointments on a scheduler calendar and as a list, with totals for recorded,
 * expected and balance time. OnAppearing loads the lookup tables and the list of selectable people
 * once. It then calls LoadAttendances, which fetches the three responses and runs
 * LoadCalendarAppointments (ending in LoadExpectedWorkTime) and then DisplayAttendancesList.
 * Changing a date refetches only when the range grows past what was last loaded; otherwise the
 * cached responses are filtered again. The commands open the add, edit, search and send pages,
 * passing JSON through the route or SecureStorage, and a long press turns on multi-selection for
 * sending.
 */
using Acr.UserDialogs;
using DevExpress.XamarinForms.Scheduler;
using GEOS.Models;
using GEOS.Models.HRM.Attendances;
using GEOS.Models.HRM.Leaves;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using GEOS.Views.HRM.Attendances;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.HRM.Attendances
{
    /// <summary>
    /// Holds the server responses from the last load as shared state, and every display method
    /// reads them again instead of refetching. ExpectedTimesShift and TwoLetterISO are also shared,
    /// and the methods that read them depend on the order in which they are set.
    /// </summary>
    public class AttandancesManagerViewModel : BaseViewModel
    {
        /// <summary>
        /// One client instance is created in the constructor and used for every fetch in this view
        /// model.
        /// </summary>
        APIServices api;
        /// <summary>
        /// Each of these three responses is set to null at the start of LoadAttendances and filled
        /// again only if all fetches succeed. The StartDate setter tests AttendancesResponse for
        /// null to tell whether data has been loaded.
        /// </summary>
        AttendancesResponse AttendancesResponse;
        LeavesResponse LeavesResponse;
        /// <summary>
        /// Lookup tables loaded once in LoadFirstInfo. The name and colour helpers at the end of
        /// the class read only their first Enumerated block.
        /// </summary>
        EnumeratedResponse WorkTypes, AttendanceStatus;
        ShiftsResponse AllShiftsResponse;
        EnumeratedResponse LeaveTypes;
        /// <summary>
        /// Expected minutes per weekday for one shift, kept between calls. LoadExpectedTimesShift
        /// rebuilds it only when the shift id changes. CalculateWorkedTimeByDay and
        /// LoadExpectedWorkTime both overwrite it, so whichever ran last decides what
        /// CheckExpectedWorkTime and ReturnExpectedWorkTimeByDay see.
        /// </summary>
        ExpectedTimesShift ExpectedTimesShift;
        CalendarResponse HolidaysResponse;
        /// <summary>
        /// Location passed to the holiday calendar request and used as the holiday appointment
        /// subject. It is the logged-in user's plant at first and becomes the chosen person's
        /// location when ChildSelected changes.
        /// </summary>
        string UserPlant;
       

        /// <summary>
        /// Short date pattern of the current culture, captured once in the constructor.
        /// </summary>
        public string FormatDate { get; set; }

        /// <summary>
        /// Maps appointment LabelId values to colours. It contains 20 for holidays, 0 and 1 for a
        /// day below or meeting its expected time, and then every leave type id.
        /// </summary>
        public ObservableCollection<CalendarAppointmentType> appointmentTypes;
        public ObservableCollection<CalendarAppointmentType> AppointmentTypes { set { SetProperty(ref appointmentTypes, value); } get { return appointmentTypes; } }

        /// <summary>
        /// TotalRecordedTime is rebuilt in LoadCalendarAppointments and TotalExpectedWorkTime in
        /// LoadExpectedWorkTime. DisplayAttendancesList subtracts the expected total from the
        /// recorded total to get the balance, so both must be computed first.
        /// </summary>
        public TimeSpan TotalExpectedWorkTime, TotalRecordedTime;

        string _recordedTime;
        public string RecordedTime { set { SetProperty(ref _recordedTime, value); } get { return _recordedTime; } }

        string _expectedTime;
        public string ExpectedTime { set { SetProperty(ref _expectedTime, value); } get { return _expectedTime; } }

        Color _balanceTimeColor;
        public Color BalanceTimeColor
        {
            set { SetProperty(ref _balanceTimeColor, value); }
            get { return _balanceTimeColor; }
        }

        string _balanceTime;
        public string BalanceTime
        { set { SetProperty(ref _balanceTime, value); } get { return _balanceTime; } }

        ObservableCollection<AttendanceToDisplay> _attendanceToDisplay;
        public ObservableCollection<AttendanceToDisplay> AttendanceToDisplay
        {
            set { SetProperty(ref _attendanceToDisplay, value); }
            get { return _attendanceToDisplay; }
        }

        ObservableCollection<CalendarAppointment> _attendanceAppointments;
        public ObservableCollection<CalendarAppointment> AttendanceAppointments
        {
            set { SetProperty(ref _attendanceAppointments, value); }
            get { return _attendanceAppointments; }
        }

        public Command<AttendanceToDisplay> AttendanceTapped { get; }

        bool _btnVisible;
        public bool BtnVisible { set { SetProperty(ref _btnVisible, value); } get { return _btnVisible; } }

        bool _isReady;
        public bool IsReady { set { SetProperty(ref _isReady, value); } get { return _isReady; } }

        bool _haveAttendances;
        /// <summary>
        /// The setter also keeps NoAttendances as its inverse, so the view can bind to either flag
        /// without a converter.
        /// </summary>
        public bool HaveAttendances
        {
            set
            {
                SetProperty(ref _haveAttendances, value);
                NoAttendances = !value;
            }
            get
            {
                return _haveAttendances;
            }
        }

        bool _noAttendances;
        public bool NoAttendances { set { SetProperty(ref _noAttendances, value); } get { return _noAttendances; } }

        DateTime _startDate;
        /// <summary>
        /// Changing the start date either refetches or re-filters, depending on whether the new
        /// start lies inside the range already downloaded.
        /// </summary>
        public DateTime StartDate
        {
            set
            {
                // The value is stored before any checks, so an invalid range is still kept and
                // shown. Only the reload is skipped.
                SetProperty(ref _startDate, value);

                // Skipped until a load has succeeded and while a fetch is running, because
                // LoadAttendances clears this response first. The constructor's assignment
                // therefore only stores the default.
                if (AttendancesResponse != null)
                {
                    // A start after the end only raises ErrorDates. The calendar and list keep
                    // showing the previous range until the dates are valid again.
                    if (value > EndDate)
                    {
                        ErrorDates = true;
                        return;
                    }

                    if (ErrorDates)
                        ErrorDates = false;

                    // MinDateLoaded is the start of the last successful fetch. Moving earlier than
                    // that needs new data from the server, so the whole range is fetched again.
                    if (value < MinDateLoaded)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await LoadAttendances();
                        });
                    }
                    else if (value >= MinDateLoaded)
                    {
                        // The new start lies inside the data already downloaded. The appointments
                        // and the list are rebuilt from the cached responses, filtered by the new
                        // range, without a server call.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            UserDialogs.Instance.ShowLoading(AppResources.Loading);
                            // The short delays let the loading dialog render before the
                            // synchronous rebuild takes over the UI thread, and let it stay up
                            // briefly afterwards.
                            await Task.Delay(50); ;

                            await LoadCalendarAppointments();
                            await DisplayAttendancesList();

                            await Task.Delay(50);
                            UserDialogs.Instance.HideLoading();
                        });
                    }
                }
            }
            get
            {
                return _startDate;
            }
        }

        DateTime _endDate;
        /// <summary>
        /// Mirror of the StartDate setter for the end of the range. It compares against
        /// MaxDateLoaded and is guarded by IsReady rather than by the response.
        /// </summary>
        public DateTime EndDate
        {
            set
            {
                SetProperty(ref _endDate, value);

                // OnAppearing sets IsReady to false before assigning today's date here, so that
                // assignment does not start a second load next to the explicit LoadAttendances
                // call.
                if (IsReady)
                {
                    if (value < StartDate)
                    {
                        ErrorDates = true;
                        return;
                    }

                    if (ErrorDates)
                        ErrorDates = false;

                    // A later end than the last fetch needs server data. An earlier or equal end
                    // only re-filters the cached responses.
                    if (value > MaxDateLoaded)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await LoadAttendances();
                        });
                    }
                    else if (value <= MaxDateLoaded)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            UserDialogs.Instance.ShowLoading(AppResources.Loading);
                            await Task.Delay(50);

                            await LoadCalendarAppointments();
                            await DisplayAttendancesList();

                            await Task.Delay(50);
                            UserDialogs.Instance.HideLoading();
                        });
                    }
                }
            }
            get
            {
                return _endDate;
            }
        }

        bool _errorDates;
        public bool ErrorDates
        {
            set { SetProperty(ref _errorDates, value); }
            get { return _errorDates; }
        }

        /// <summary>
        /// The range actually fetched by the last successful LoadAttendances call. Together they
        /// decide whether a date change can be served from cached data.
        /// </summary>
        DateTime MinDateLoaded, MaxDateLoaded;

        Command newAttendance;
        public ICommand NewAttendance => newAttendance ?? (newAttendance = new Command(PerformNewAttendance));

        bool _longPressActive;
        /// <summary>
        /// Turning multi-selection on or off also swaps the header icon image.
        /// </summary>
        public bool LongPressActive
        {
            set
            {
                SetProperty(ref _longPressActive, value);

                if (value)
                    HeadIconImage = "sendReport.png";
                else HeadIconImage = "ic_rotate.png";
            }
            get { return _longPressActive; }
        }

        Command longPressCommand;
        public ICommand LongPressCommand => longPressCommand ?? (longPressCommand = new Command(LongPress));

        Command cancelCommand;
        public ICommand CancelCommand => cancelCommand ?? (cancelCommand = new Command(CancelLongPress));

        string _headIconImage;
        public string HeadIconImage
        {
            set { SetProperty(ref _headIconImage, value); }
            get { return _headIconImage; }
        }

        Command closePop;
        public ICommand ClosePop => closePop ?? (closePop = new Command(PerformClosePop));

        Command searchButtonClicked;
        public ICommand SearchButtonClicked => searchButtonClicked ?? (searchButtonClicked = new Command(PerformSearchButtonClicked));

        string _attendancesCount;
        public string AttendancesCount
        {
            set { SetProperty(ref _attendancesCount, value); }
            get { return _attendancesCount; }
        }

        ObservableCollection<EnumeratedItem> _childsList;
        public ObservableCollection<EnumeratedItem> ChildsList
        {
            set { SetProperty(ref _childsList, value); }
            get { return _childsList; }
        }

        EnumeratedItem _childSelected;
        /// <summary>
        /// Choosing another person switches the plant used for holidays to that person's location
        /// and reloads everything for their id.
        /// </summary>
        public EnumeratedItem ChildSelected
        {
            set
            {
                SetProperty(ref _childSelected, value);

                if (value != null && IsReady)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // UserPlant must be set before LoadAttendances because the holiday request
                        // reads it.
                        UserPlant = value.UtilData;
                        await LoadAttendances();
                    });
                }
            }
            get { return _childSelected; }
        }

        bool _isChildSectionVisible;
        public bool IsChildSectionVisible
        {
            set { SetProperty(ref _isChildSectionVisible, value); }
            get { return _isChildSectionVisible; }
        }

        bool _selectAll;
        /// <summary>
        /// Setting this flag selects or clears the list rows through SelectAllorUnselect; the value
        /// itself is only stored.
        /// </summary>
        public bool SelectAll
        {
            set
            {
                SetProperty(ref _selectAll, value);

                SelectAllorUnselect(value);
            }
            get { return _selectAll; }
        }

        /// <summary>
        /// Sets the default range start to three months before today. The end is set in
        /// OnAppearing, and no data is loaded here.
        /// </summary>
        public AttandancesManagerViewModel()
        {
            FormatDate = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;

            DateTime startDate = DateTime.Today;
            startDate = startDate.AddMonths(-3);
            // AttendancesResponse is still null at this point, so the StartDate setter only stores
            // the value and starts no load.
            StartDate = startDate.Date;

            api = new APIServices();

            AttendanceAppointments = new ObservableCollection<CalendarAppointment>();
            AttendanceToDisplay = new ObservableCollection<AttendanceToDisplay>();

            AttendanceTapped = new Command<AttendanceToDisplay>(PerformAttendanceTapped);
        }

        #region OVERRIDE METS

        /// <summary>
        /// Runs every time the page appears, so coming back from the add, edit or send pages
        /// reloads the range with the current dates.
        /// </summary>
        public async void OnAppearing()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(50);

            // Resetting IsReady keeps the EndDate assignment below from starting its own load.
            // Resetting LongPressActive leaves multi-selection every time the page is shown again.
            IsReady = LongPressActive = false;

            // The lookup tables, the ids and the list of people are loaded only once, while any
            // table is still missing. Later appearances go straight to reloading the attendances.
            if (WorkTypes == null || AttendanceStatus == null || AllShiftsResponse == null || LeaveTypes == null)
            {
                IsImpersonate = Preferences.Get("IsImpersonate", false);

                if (IsImpersonate)
                {
                    ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
                }

                // The employee id and user id are read before CheckIfUserHaveChilds, which uses
                // IDEmployee for the first entry and for the default selection.
                await GetIDEmployee();
                await GetUserID();
                await LoadFirstInfo();
                await CheckIfUserHaveChilds();
            }
            // Today becomes the range end on every appearance, while the start keeps whatever the
            // user last chose.
            EndDate = DateTime.Today.Date;
            await LoadAttendances();
        }

        /// <summary>
        /// Builds the list of people whose attendances can be viewed: the logged-in user first,
        /// then each person returned for the stored job code. The section is shown only when that
        /// lookup returns at least one person.
        /// </summary>
        async Task CheckIfUserHaveChilds()
        {
            var Childs = await CommonFunctions.GetChildrens_byJD(api, await SecureStorage.GetAsync("JobCode"));

            if (Childs != null && Childs.Count > 0)
            {
                // The user's own entry takes its plant from UserPlant, so LoadFirstInfo must have
                // set it before this runs.
                ChildsList = new ObservableCollection<EnumeratedItem>
                {
                    new EnumeratedItem
                    {
                        Id = IDEmployee,
                        Namel18N = await SecureStorage.GetAsync("NameUser"),
                        ImageURL = new UriImageSource
                        {
                            Uri = new Uri($"https://api.company.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/{await SecureStorage.GetAsync("UserCode")}.png"),
                            CacheValidity = TimeSpan.FromHours(0.5),
                            CachingEnabled = true
                        },
                        UtilData = UserPlant
                    }
                };

                // A person with no display name is shown as first and last name joined by a space.
                // Each entry carries that person's location in UtilData, which the ChildSelected
                // setter later copies into UserPlant.
                foreach (var child in Childs)
                {
                    ChildsList.Add(new EnumeratedItem
                    {
                        Id = child.Id,
                        Namel18N = string.IsNullOrEmpty(child.DisplayName) ? $"{child.FirstName} {child.LastName}" : child.DisplayName,
                        ImageURL = new UriImageSource
                        {
                            Uri = new Uri($"https://api.company.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/{child.Code}.png"),
                            CacheValidity = TimeSpan.FromHours(0.5),
                            CachingEnabled = true
                        },
                        UtilData = child.Location
                    });
                }

                // Selects the user's own entry. IsReady is false during OnAppearing, so this does
                // not trigger a reload; OnAppearing loads the data afterwards.
                ChildSelected = ChildsList.FirstOrDefault(c => c.Id == IDEmployee);
                // Always true here, because the list contains at least the user's own entry.
                IsChildSectionVisible = ChildsList.Count > 0;
            }
            else
            {
                IsChildSectionVisible = false;
            }
        }

        /// <summary>
        /// Loads the work type, attendance status and leave type tables, the shift list and the
        /// user's plant. Any fetch that fails leaves its table null.
        /// </summary>
        async Task LoadFirstInfo()
        {
            try
            {
                WorkTypes = await api.GetEnumerated(33);
                AttendanceStatus = await api.GetEnumerated(97);

                AllShiftsResponse = await api.GetShifts();

                LeaveTypes = await api.GetEnumerated(32);
                UserPlant = await SecureStorage.GetAsync("UserPlantLocation");
            }
            catch (Exception ex)
            {
                var popup = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popup);

                Exception exception = ex;
                var data = await SendDataToAppCenter();
                Crashes.TrackError(exception, data);
            }
            finally
            {
                // If any table is missing, the page cannot label records, so it closes by
                // navigating back instead of continuing.
                if (WorkTypes == null || AttendanceStatus == null || AllShiftsResponse == null || LeaveTypes == null)
                {
                    UserDialogs.Instance.HideLoading();
                    await Shell.Current.GoToAsync("..");
                }
                else
                {
                    // Label 20 is the one assigned to holiday appointments, and 0 and 1 are the
                    // two values CheckExpectedWorkTime returns. Leave appointments use their leave
                    // type id, which is added below so every label has a colour.
                    AppointmentTypes = new ObservableCollection<CalendarAppointmentType>
                    {
                        new CalendarAppointmentType { Id = 20, Color = Color.FromHex("#0095d4") },
                        new CalendarAppointmentType { Id = 0, Color = Color.FromHex("#FF2400") },
                        new CalendarAppointmentType { Id = 1, Color = Color.FromHex("#31b261") }
                    };

                    foreach (var value in LeaveTypes.Enumerated[0].Values)
                    {
                        AppointmentTypes.Add(new CalendarAppointmentType
                        {
                            Id = value.Id,
                            Color = Color.FromHex(value.HtmlColor)
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Fetches attendances, leaves and holidays for the selected person and the current
        /// StartDate to EndDate range, then rebuilds the calendar and the list. It also records the
        /// fetched range and marks the page ready.
        /// </summary>
        async Task LoadAttendances()
        {
            // On the first load OnAppearing has already shown the loading dialog and IsReady is
            // false, so it is shown here only for later reloads.
            if (IsReady)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(50);
            }

            try
            {
                // Clearing all three first means the finally block below continues only if every
                // fetch in this call succeeded. The StartDate setter also ignores changes while
                // the response is null.
                AttendancesResponse = null;
                LeavesResponse = null;
                HolidaysResponse = null;

                // A reload leaves multi-selection, since the rows it referred to are about to be
                // replaced.
                if (LongPressActive) LongPressActive = false;

                // Without a selected person, as when the user has none, the logged-in employee's
                // own id is used.
                int idToFetch = ChildSelected == null ? IDEmployee : ChildSelected.Id;

                AttendancesResponse = await api.GetAttendancesEmployee(idToFetch, StartDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), EndDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));

                LeavesResponse = await api.GetLeavesEmployee(idToFetch, StartDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), EndDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));

                // The holiday request uses UserPlant, so holidays follow the selected person's
                // location rather than the user's.
                HolidaysResponse = await api.GetCalendar(null, StartDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), EndDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), UserPlant, true);
            }
            catch (Exception ex)
            {
                var popup = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popup);

                Exception exception = ex;
                var data = await SendDataToAppCenter();
                Crashes.TrackError(exception, data);

                // After a failed fetch the page closes, and the finally block then skips the
                // rebuild because a response is still null.
                await Shell.Current.GoToAsync("..");
            }
            finally
            {
                if (AttendancesResponse != null && LeavesResponse != null && HolidaysResponse != null)
                {
                    // Only a complete, successful fetch updates the loaded range. After a failure
                    // the date setters keep comparing against the previous range.
                    MinDateLoaded = StartDate;
                    MaxDateLoaded = EndDate;

                    // Must run before DisplayAttendancesList, whose name helpers index
                    // translations with TwoLetterISO.
                    Get2LettersISO();

                    if (AttendancesResponse.Attendance.Count > 0)
                    {
                        // Sorts newest first by check-in date and time. LoadExpectedWorkTime
                        // relies on this order and takes the shift of the first record. Each
                        // combined value must match the pattern exactly, for example a check-in of
                        // 08:05, or ParseExact throws.
                        AttendancesResponse.Attendance = AttendancesResponse.Attendance.OrderByDescending(
                            att => DateTime.ParseExact(att.CheckInDate + " " + att.CheckInTime, "yyyy-MM-dd HH:mm", null))
                            .ToList();

                        await LoadCalendarAppointments();
                        await DisplayAttendancesList();
                    }
                    else
                    {
                        HaveAttendances = false;

                        await LoadCalendarAppointments();
                        await DisplayAttendancesList();
                    }

                    // IsReady is set only after a full successful load, which also lets the
                    // EndDate and ChildSelected setters react from then on.
                    IsReady = BtnVisible = true;
                }

                // The dialog is hidden whether the load succeeded or not, after a short pause so
                // the rebuilt views can render.
                await Task.Delay(150);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Rebuilds the calendar from the cached responses. It adds one appointment per attendance
        /// day, one per leave and one per holiday inside the current range, then calls
        /// LoadExpectedWorkTime to add placeholders for missing days and compute the expected
        /// total.
        /// </summary>
        async Task LoadCalendarAppointments()
        {
            try
            {
                // Both are reset because this method runs again on every date change without a new
                // fetch.
                TotalRecordedTime = TimeSpan.Zero;
                AttendanceAppointments.Clear();

                // Keeps records whose check-in date is on or after the start and whose check-out
                // date is on or before the end, then groups them by check-in date. A shift
                // crossing midnight therefore counts on the day it began.
                foreach (var day in AttendancesResponse.Attendance.Where(
                        att => DateTime.ParseExact(att.CheckInDate, "yyyy-MM-dd", null).Date >= StartDate.Date
                            && DateTime.ParseExact(att.CheckOutDate, "yyyy-MM-dd", null).Date <= EndDate.Date)
                        .GroupBy(attendance => attendance.CheckInDate))
                {
                    // This call must come before CheckExpectedWorkTime below, because it also
                    // loads that day's shift into ExpectedTimesShift.
                    var worked_time = CalculateWorkedTimeByDay(day);
                    // Adds the timed leaves starting on that day. All-day leaves add nothing here.
                    var leave_time = CalculateLeaveTime(day.Key);

                    // The appointment Id is the date string. LoadExpectedWorkTime looks for that
                    // Id to decide whether a day still needs a 00:00 placeholder. The end is the
                    // latest check-out date, so an overnight record spans two calendar days.
                    AttendanceAppointments.Add(new CalendarAppointment
                    {
                        Id = day.Key,
                        StartTime = DateTime.ParseExact(day.Key, "yyyy-MM-dd", null),
                        EndTime = ReturnMaxCheckOutDate(day),
                        Subject = TimeSpanToString(worked_time),
                        LabelId = CheckExpectedWorkTime(day, leave_time == TimeSpan.Zero ? worked_time : worked_time + leave_time)
                    });

                    // Leave time is counted only on days that have attendance records, because it
                    // is added inside this loop.
                    TotalRecordedTime += (worked_time + leave_time);
                }

                // Each leave that starts and ends inside the range gets its own appointment,
                // labelled with its leave type id. All-day leaves show as 1d; timed ones show the
                // total of all timed leaves starting that date, from CalculateLeaveTime.
                foreach (var leave in LeavesResponse.Leaves)
                {
                    if (DateTime.ParseExact(leave.StartDate, "yyyy-MM-dd", null).Date >= StartDate.Date)
                        if (DateTime.ParseExact(leave.EndDate, "yyyy-MM-dd", null).Date <= EndDate.Date)
                            AttendanceAppointments.Add(new CalendarAppointment
                            {
                                Id = leave.StartDate,
                                StartTime = DateTime.ParseExact(leave.StartDate, "yyyy-MM-dd", null),
                                EndTime = DateTime.ParseExact(leave.EndDate, "yyyy-MM-dd", null),
                                LabelId = leave.Type.Id,
                                Subject = leave.AllDayEvent ? "1d" : TimeSpanToString(CalculateLeaveTime(leave.StartDate))
                            });
                }

                // Holidays inside the range get label 20, which LoadFirstInfo maps to the holiday
                // colour, and show the plant as subject. Their Id is also the start date string,
                // so a holiday day gets no 00:00 placeholder.
                foreach (var h in HolidaysResponse.Holidays)
                {
                    if (DateTime.ParseExact(h.StartDate, "yyyy-MM-dd", null).Date >= StartDate.Date)
                        if (DateTime.ParseExact(h.EndDate, "yyyy-MM-dd", null).Date <= EndDate.Date)
                            AttendanceAppointments.Add(new CalendarAppointment
                            {
                                Id = h.StartDate,
                                StartTime = DateTime.ParseExact(h.StartDate, "yyyy-MM-dd", null),
                                EndTime = DateTime.ParseExact(h.EndDate, "yyyy-MM-dd", null),
                                LabelId = 20,
                                Subject = UserPlant
                            });
                }

                // Runs last because it checks the appointments added above for each date before
                // adding placeholders.
                await LoadExpectedWorkTime();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                Exception exception = ex;
                var data = await SendDataToAppCenter();
                Crashes.TrackError(exception, data);
            }
            finally
            {
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Rebuilds the list rows for records inside the current range and updates the recorded,
        /// count and balance texts. It relies on TotalRecordedTime and TotalExpectedWorkTime having
        /// just been computed by LoadCalendarAppointments.
        /// </summary>
        async Task DisplayAttendancesList()
        {
            // Returns early while the view model reports busy, leaving the previous list and
            // totals in place.
            if (GetBusyStatus() == BusyStatus.Busy) return;

            try
            {
                // The same range filter as the calendar is used, so the list and the appointments
                // always cover the same records, newest first.
                AttendanceToDisplay.Clear();

                foreach (var attendance in AttendancesResponse.Attendance)
                {
                    // A row is marked as registered manually only when the record was entered by
                    // hand, by the current user and not with status 1619. That flag decides
                    // whether it can be edited or sent. Check-out times on a later day get a
                    // suffix such as (+1).
                    if (DateTime.ParseExact(attendance.CheckInDate, "yyyy-MM-dd", null).Date >= StartDate.Date)
                        if (DateTime.ParseExact(attendance.CheckOutDate, "yyyy-MM-dd", null).Date <= EndDate.Date)
                            AttendanceToDisplay.Add(new AttendanceToDisplay
                            {
                                Id = attendance.Id,

                                StatusId = attendance.Status.Id,
                                StatusColor = GetAttendanceStatusColor(attendance.Status.Id),
                                StatusName = GetAttendanceStatusName(attendance.Status.Id),

                                TypeColor = GetWorkTypeColor(attendance.Type.Id),
                                TypeName = GetWorkTypeName(attendance.Type.Id),

                                Date = DateTime.ParseExact(attendance.CheckInDate, "yyyy-MM-dd", null).ToShortDateString(),
                                OriginalDate = attendance.CheckInDate,
                                TimeCheckIn = attendance.CheckInTime,
                                TimeCheckOut = attendance.CheckOutTime + CheckIfItsSameDay(attendance.CheckInDate, attendance.CheckOutDate),
                                TotalHours = CalculateDiffBetweenTime(attendance, null),
                                IsSelected = false,
                                PermissionToCheck = true,
                                IsRegisteredManually = attendance.IsRegisteredManually && attendance.Creator.Id == UserID && attendance.Status.Id != 1619,
                                CreatorID = attendance.Creator.Id,
                                HaveLocation = attendance.Location != null,

                                PlatformReported_Source = attendance.Reporter != null ? GetPlatformReportedIcon(attendance.Reporter.Platform) : null
                            });
                }

                // The recorded total comes from the calendar pass and also includes timed leave
                // time on days with attendance records.
                RecordedTime = TimeSpanToString(TotalRecordedTime);

                AttendancesCount = $"{AppResources.Count}: {AttendanceToDisplay.Count()}";
                HaveAttendances = AttendanceToDisplay.Count > 0;

                // Positive or zero balance is shown in green, negative in red. For example, 150:00
                // recorded against 160:00 expected gives a balance of -10:00.
                TimeSpan balance = TotalRecordedTime.Subtract(TotalExpectedWorkTime);
                BalanceTime = TimeSpanToString(balance);
                BalanceTimeColor = balance.TotalSeconds >= 0 ? Color.Green : Color.Red;
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                Exception exception = ex;
                var data = await SendDataToAppCenter();
                Crashes.TrackError(exception, data);
            }
            finally
            {
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Adds up the expected time over every day of the range from the weekday durations of one
        /// shift, and adds a 00:00 placeholder, label 0, for each past or current working day that
        /// has no appointment.
        /// </summary>
        async Task LoadExpectedWorkTime()
        {
            try
            {
                // Reset because the method runs on every rebuild.
                TotalExpectedWorkTime = TimeSpan.Zero;
                // A single shift, taken from the most recent record, is applied to the whole
                // range, even for days worked on another shift.
                // With no record there is no shift, so every day expects zero time.
                var latestAttendance = AttendancesResponse.Attendance.FirstOrDefault();
                if (latestAttendance != null)
                    LoadExpectedTimesShift(latestAttendance.Shift.Id);
                else
                    ExpectedTimesShift = new ExpectedTimesShift();

                // Steps one day at a time from the start date to the end date, both included, so a
                // range of one week covers seven days.
                for (DateTime day = StartDate.Date; day.Date <= EndDate.Date; day = day.AddDays(1))
                {
                    // A day is skipped when an all-day leave or an all-day holiday starts on it.
                    // For example, a Monday to Sunday week with 8:00 expected on weekdays, nothing
                    // on weekends and an all-day leave on Wednesday expects 32:00.
                    if (!LeavesResponse.Leaves.Any(l => DateTime.ParseExact(l.StartDate, "yyyy-MM-dd", null).Date.Equals(day) && l.AllDayEvent)
                            && !HolidaysResponse.Holidays.Any(l => DateTime.ParseExact(l.StartDate, "yyyy-MM-dd", null).Date.Equals(day) && l.AllDayEvent))
                    {
                        TimeSpan timeExpectedByDay = ReturnExpectedWorkTimeByDay(day.Date);
                        TotalExpectedWorkTime += timeExpectedByDay;
                        // Future days count toward the expected total but never get a placeholder.
                        if (day <= DateTime.Now.Date)
                        {
                            // Any appointment whose Id is this date, whether attendance, leave or
                            // holiday, prevents the placeholder. Days expecting no time, such as a
                            // weekend with zero duration, get none either.
                            if (!AttendanceAppointments.Any(a => a.Id.Equals(day.ToString("yyyy-MM-dd"))) && timeExpectedByDay > TimeSpan.Zero)
                            {
                                AttendanceAppointments.Add(new CalendarAppointment
                                {
                                    Id = day.ToString("yyyy-MM-dd"),
                                    StartTime = day,
                                    EndTime = day,
                                    LabelId = 0,
                                    Subject = "00:00",
                                });
                            }
                        }
                    }
                }

                // Formatted here, while DisplayAttendancesList builds the balance from the same
                // TotalExpectedWorkTime field.
                ExpectedTime = TimeSpanToString(TotalExpectedWorkTime);

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                Exception exception = ex;
                var data = await SendDataToAppCenter();
                Crashes.TrackError(exception, data);
            }
        }

        /// <summary>
        /// Returns the text appended to a check-out time: empty on the same day, otherwise the day
        /// difference in brackets, so a check-out one day after check-in gives (+1).
        /// </summary>
        string CheckIfItsSameDay(string checkIn, string checkOut)
        {
            var startDay = DateTime.ParseExact(checkIn, "yyyy-MM-dd", null);
            var endDay = DateTime.ParseExact(checkOut, "yyyy-MM-dd", null);

            // Both values are parsed from dates only, so their times are midnight and the
            // comparison is by date.
            if (startDay.Date == endDay)
                return string.Empty;
            else return string.Format("(+{0})", endDay.Subtract(startDay).TotalDays);
        }

        /// <summary>
        /// Fills ExpectedTimesShift with the net duration of each weekday for the given shift. The
        /// work is skipped when the same shift is already loaded, so calling this once per
        /// attendance day costs only one lookup.
        /// </summary>
        private void LoadExpectedTimesShift(int idShift)
        {
            if (ExpectedTimesShift == null || ExpectedTimesShift.Id != idShift)
            {
                ExpectedTimesShift = new ExpectedTimesShift();
                // If the id is not in the shift list, the new object keeps its default values and
                // takes no id from a shift.
                var currentShift = AllShiftsResponse.Shifts.FirstOrDefault(s => s.Id == idShift);

                if (currentShift != null)
                {
                    ExpectedTimesShift.Id = currentShift.Id;
                    ExpectedTimesShift.Sunday = GetShiftDuration(currentShift.SunStartTime, currentShift.SunEndTime, currentShift.SunBreakTime);
                    ExpectedTimesShift.Monday = GetShiftDuration(currentShift.MonStartTime, currentShift.MonEndTime, currentShift.MonBreakTime);
                    ExpectedTimesShift.Tuesday = GetShiftDuration(currentShift.TueStartTime, currentShift.TueEndTime, currentShift.TueBreakTime);
                    ExpectedTimesShift.Wednesday = GetShiftDuration(currentShift.WedStartTime, currentShift.WedEndTime, currentShift.WedBreakTime);
                    ExpectedTimesShift.Thursday = GetShiftDuration(currentShift.ThuStartTime, currentShift.ThuEndTime, currentShift.ThuBreakTime);
                    ExpectedTimesShift.Friday = GetShiftDuration(currentShift.FriStartTime, currentShift.FriEndTime, currentShift.FriBreakTime);
                    ExpectedTimesShift.Saturday = GetShiftDuration(currentShift.SatStartTime, currentShift.SatEndTime, currentShift.SatBreakTime);
                }
            }
        }

        /// <summary>
        /// Net working time for one day of a shift: end minus start minus the break. For example,
        /// 08:00 to 17:00 with a break of 1:00 gives 8:00. The break must be written as hours and
        /// minutes, such as 0:30.
        /// </summary>
        TimeSpan GetShiftDuration(string startTime, string endTime, string breakTime)
        {
            var start = DateTime.ParseExact(startTime, "HH:mm", null);
            var end = DateTime.ParseExact(endTime, "HH:mm", null);

            return (end.Subtract(start) - TimeSpan.ParseExact(breakTime, @"h\:mm", null));
        }

        /// <summary>
        /// Opens the add page with the first work type table serialized into the route query.
        /// ReplaceSpecialCharactersToSerialize is applied first so the JSON can travel in the
        /// route.
        /// </summary>
        async void PerformNewAttendance()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(150);

            string workTypesJson = JsonConvert.SerializeObject(this.WorkTypes.Enumerated[0]);
            workTypesJson = ReplaceSpecialCharactersToSerialize(workTypesJson);

            await Shell.Current.GoToAsync($"AddAttendance?WorkTypesJson={workTypesJson}");
        }

        /// <summary>
        /// Opens the edit page for a tapped row, but only outside multi-selection and only for rows
        /// the current user registered manually. Taps on any other row do nothing.
        /// </summary>
        async void PerformAttendanceTapped(AttendanceToDisplay attendance)
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            try
            {
                if (!LongPressActive && attendance.IsRegisteredManually && attendance.CreatorID == UserID)
                {
                    // Rows with status 1619 get a message instead of the editor.
                    if (attendance.StatusId == 1619)
                    {
                        await Application.Current.MainPage.DisplayAlert("", AppResources.Attendance_notAllowEdit, AppResources.Ok);
                        return;
                    }

                    UserDialogs.Instance.ShowLoading(AppResources.Loading);
                    await Task.Delay(50);

                    // The full record is looked up again by id in the cached response, since the
                    // list row holds only display fields. If no record matches, an error is shown
                    // and the loading dialog is hidden.
                    Attendance resultAttendance = AttendancesResponse.Attendance.Where(a => a.Id == attendance.Id).FirstOrDefault();

                    if (resultAttendance != null)
                    {
                        string a = JsonConvert.SerializeObject(resultAttendance);
                        a = ReplaceSpecialCharactersToSerialize(a);

                        await Shell.Current.GoToAsync($"EditAttendance?SelectedAttendanceJson={a}");
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                        UserDialogs.Instance.HideLoading();
                    }

                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                Exception exception = ex;
                var data = await SendDataToAppCenter();
                Crashes.TrackError(exception, data);
            }
        }

        /// <summary>
        /// Passes the raw records and the list rows to the search page through SecureStorage under
        /// fixed keys. Nothing happens when the list is empty.
        /// </summary>
        async void PerformSearchButtonClicked()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            if (AttendanceToDisplay != null && AttendanceToDisplay.Count > 0)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(100);

                string attendancesJson = JsonConvert.SerializeObject(AttendancesResponse.Attendance);
                await SecureStorage.SetAsync("AttendancesResponseJson_ToSearchAttendances", attendancesJson);

                string displayJson = JsonConvert.SerializeObject(AttendanceToDisplay);
                await SecureStorage.SetAsync("AttendancesListJson_ToSearchAttendances", displayJson);

                await Shell.Current.GoToAsync("SearchAttendancesPage");
            }
        }


        /// <summary>
        /// Sends the selected rows, and only while multi-selection is on. The selection is rejected
        /// first if it has any non-manual row, then if it has any row whose status is not 1618; the
        /// offending rows are deselected so the user can confirm again.
        /// </summary>
        public async void PerformSendAttendances()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            if (LongPressActive)
            {
                if (AttendanceToDisplay.Any(a => a.IsSelected && !a.IsRegisteredManually))
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.NotPossibleSendAttendances_IsNotRegisteredManually, AppResources.Ok);

                    foreach (var item in AttendanceToDisplay)
                    {
                        if(item.IsSelected && !item.IsRegisteredManually)
                            item.IsSelected = false;
                    }

                    return;
                }
                else if (AttendanceToDisplay.Any(a => a.IsSelected && a.StatusId != 1618))
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.NotPossibleSendAttendances_statusDiffDraft, AppResources.Ok);

                    foreach (var item in AttendanceToDisplay)
                    {
                        if (item.IsSelected && item.StatusId != 1618)
                            item.IsSelected = false;
                    }

                    return;
                }

                // After both checks, this filter keeps every selected row, and the same conditions
                // are tested again here.
                List<AttendanceToDisplay> AttendancesToSend = new List<AttendanceToDisplay>();

                foreach (AttendanceToDisplay attendance in AttendanceToDisplay)
                {
                    if (attendance.IsSelected && attendance.StatusId == 1618 && attendance.IsRegisteredManually)
                        AttendancesToSend.Add(attendance);
                }

                if (AttendancesToSend.Count > 0)
                {
                    UserDialogs.Instance.ShowLoading(AppResources.Loading);
                    await Task.Delay(50);

                    // The selection is handed to the request page as JSON in SecureStorage, under
                    // a fixed key.
                    string json = JsonConvert.SerializeObject(AttendancesToSend);

                    await SecureStorage.SetAsync("AttendancesToSend_json", json);
                    await Shell.Current.GoToAsync("SendAttendancesRequestPage");
                }
                else await Application.Current.MainPage.DisplayAlert("", AppResources.SelectAttendancesToSend, AppResources.Ok);
            }
        }

        async void PerformClosePop()
        {
            await PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// Opens a popup with everything recorded for the tapped date: its appointments, list rows,
        /// leaves and, when a holiday appointment is present, the holidays. Taps on 00:00
        /// placeholders and on future dates are ignored.
        /// </summary>
        public void Calendar_view_Tap(object sender, SchedulerGestureEventArgs e)
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            var appointment = e.AppointmentInfo;

            if (appointment != null && !appointment.Appointment.Subject.Equals("00:00"))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        UserDialogs.Instance.ShowLoading(AppResources.Loading);
                        await Task.Delay(150);

                        DateTime selectedDate = appointment.Appointment.Start;
                        string selectedDate_string = selectedDate.ToString("yyyy-MM-dd");

                        if (selectedDate.Date <= DateTime.Now.Date)
                        {
                            // Matches by start date, so a multi-day appointment only appears for
                            // the day it starts.
                            List<CalendarAppointment> listAptos = AttendanceAppointments.Where(a => a.StartTime.Date.Equals(selectedDate.Date)).ToList();

                            if (listAptos != null && listAptos.Count > 0)
                            {
                                // Rows are matched by check-in date string, so they must use the
                                // same yyyy-MM-dd format as the formatted date.
                                List<AttendanceToDisplay> attsToDisplay = AttendanceToDisplay.Where(a => a.OriginalDate.Equals(selectedDate_string)).ToList();

                                // Label 20 marks a holiday appointment; the holiday lookup runs
                                // only when one is present, and null is passed otherwise.
                                var popup = new PopUpToWatchAppointment(selectedDate.ToShortDateString(),
                                    listAptos,
                                    attsToDisplay,
                                    CheckLeavesAndLoadIt(selectedDate_string),
                                    listAptos.Any(a => a.LabelId == 20) ? LoadHolidaysToShowInPopUp(selectedDate_string) : null);
                                await PopupNavigation.Instance.PushAsync(popup);
                            }
                        }



                    }
                    catch (Exception ex)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                        Exception exception = ex;
                        var data = await SendDataToAppCenter();
                        Crashes.TrackError(exception, data);
                    }
                    finally
                    {
                        await Task.Delay(150);
                        UserDialogs.Instance.HideLoading();
                    }
                });
            }
        }

        /// <summary>
        /// Builds popup rows for the leaves starting on the given date, returning null when there
        /// are none. All-day leaves show the full-day text and 1d; timed ones show their start and
        /// end times and their own duration.
        /// </summary>
        List<LeaveToDisplay> CheckLeavesAndLoadIt(string date)
        {
            if (LeavesResponse != null && LeavesResponse.Leaves.Count > 0)
            {
                List<Leave> leaves = LeavesResponse.Leaves.Where(l => l.StartDate.Equals(date)).ToList();

                if (leaves != null && leaves.Count > 0)
                {
                    List<LeaveToDisplay> ListOfLeavesToDisplay = new List<LeaveToDisplay>();
                    string timeRange, totalTime;

                    foreach (var leave in leaves)
                    {
                        if (leave.AllDayEvent)
                        {
                            timeRange = AppResources.FullDay;
                            totalTime = "1d";
                        }
                        else
                        {
                            timeRange = leave.StartTime + " - " + leave.EndTime;
                            totalTime = CalculateDiffBetweenTime(null, leave);
                        }

                        ListOfLeavesToDisplay.Add(new LeaveToDisplay
                        {
                            Id = leave.Id,
                            TimeRange = timeRange,
                            DateToDisplay = DateTime.ParseExact(leave.StartDate, "yyyy-MM-dd", null).ToShortDateString(),
                            TotalTime = totalTime,
                            TypeColorHTML = GetLeaveTypeColor(leave.Type.Id),
                            TypeName = GetLeaveTypeName(leave.Type.Id)
                        });
                    }

                    return ListOfLeavesToDisplay;
                }
            }

            return null;
        }

        /// <summary>
        /// Holidays are matched on the exact start date string, the same yyyy-MM-dd text the popup
        /// date uses.
        /// </summary>
        List<GEOS.Models.Holiday> LoadHolidaysToShowInPopUp(string date) => HolidaysResponse.Holidays.Where(l => l.StartDate.Equals(date)).ToList();

        /// <summary>
        /// Select all marks only rows with status 1618, the only status PerformSendAttendances
        /// accepts. Unselect clears every row.
        /// </summary>
        void SelectAllorUnselect(bool IsToSelect)
        {
            if (IsToSelect)
            {
                foreach (var item in AttendanceToDisplay)
                {
                    if (item.StatusId == 1618) item.IsSelected = true;
                }
            }
            else
            {
                foreach (var item in AttendanceToDisplay)
                {
                    if (item.IsSelected) item.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Turns multi-selection on with a short vibration. The explanation dialog appears each
        /// time until the user taps the cancel button, labelled don't show again, which stores the
        /// LongPressAlert preference.
        /// </summary>
        void LongPress()
        {
            if (!LongPressActive)
            {
                Vibration.Vibrate(250);

                if (!Preferences.Get("LongPressAlert", false))
                {
                    UserDialogs.Instance.Confirm(new ConfirmConfig()
                    {
                        Message = AppResources.MultiSelectionActive,
                        OkText = AppResources.Ok,
                        CancelText = AppResources.DontShowAgain,
                        Title = AppResources.Alert,
                        OnAction = (confirmed) => {
                            if (!confirmed)
                                Preferences.Set("LongPressAlert", true);
                        }
                    });
                }

                // Turning this on also swaps the header icon through the setter, and BtnVisible is
                // turned off until multi-selection ends.
                LongPressActive = true;
                BtnVisible = false;
            }
        }

        /// <summary>
        /// Leaves multi-selection: clears every selected row, vibrates, and restores the header
        /// icon and BtnVisible.
        /// </summary>
        void CancelLongPress()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            foreach (var item in AttendanceToDisplay)
            {
                if (item.IsSelected)
                    item.IsSelected = false;
            }

            Vibration.Vibrate(250);

            LongPressActive = false;
            BtnVisible = true;
        }

        #endregion

        /// <summary>
        /// Maps the reporting platform to an icon. Any other value, including null, gives no icon.
        /// </summary>
        string GetPlatformReportedIcon(string platform)
        {
            switch (platform)
            {
                case "API": return "ic_api.png";

                case "HRM": return "ic_fingerMachine.png";

                default: return null;
            };
        }

        /// <summary>
        /// Returns the loaded shift's expected net time for the weekday of the given date. The
        /// default branch returns zero.
        /// </summary>
        TimeSpan ReturnExpectedWorkTimeByDay(DateTime day)
        {
            switch (day.DayOfWeek)
            {
                case DayOfWeek.Monday: return ExpectedTimesShift.Monday;
                case DayOfWeek.Tuesday: return ExpectedTimesShift.Tuesday;
                case DayOfWeek.Wednesday: return ExpectedTimesShift.Wednesday;
                case DayOfWeek.Thursday: return ExpectedTimesShift.Thursday;
                case DayOfWeek.Friday: return ExpectedTimesShift.Friday;
                case DayOfWeek.Saturday: return ExpectedTimesShift.Saturday;
                case DayOfWeek.Sunday: return ExpectedTimesShift.Sunday;
                default: return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Returns the latest check-out date among one day's records, used as the appointment end
        /// so an overnight record reaches the next day. The group always has at least one record,
        /// because GroupBy never yields empty groups.
        /// </summary>
        DateTime ReturnMaxCheckOutDate(IGrouping<string, Attendance> Group)
        {
            var EndDate = DateTime.ParseExact(Group.FirstOrDefault().CheckOutDate, "yyyy-MM-dd", null);

            foreach (var i in Group)
            {
                var dateComparer = DateTime.ParseExact(i.CheckOutDate, "yyyy-MM-dd", null);
                if (DateTime.Compare(EndDate, dateComparer) < 0)
                    EndDate = dateComparer;
            }

            return EndDate;
        }

        /// <summary>
        /// Returns label 1 when worked plus leave time reaches the weekday's expected time,
        /// otherwise 0. For example, with 8:00 expected, 7:00 worked plus a 1:00 leave gives 1, and
        /// 7:30 alone gives 0. It reads ExpectedTimesShift, which CalculateWorkedTimeByDay has just
        /// set to that day's shift.
        /// </summary>
        int CheckExpectedWorkTime(IGrouping<string, Attendance> day, TimeSpan worked_leave_time)
        {
            int labelId = 0;

            switch (DateTime.ParseExact(day.Key, "yyyy-MM-dd", null).DayOfWeek)
            {
                case DayOfWeek.Monday:
                    if (ExpectedTimesShift.Monday.TotalMinutes <= worked_leave_time.TotalMinutes)
                        labelId = 1;
                    break;

                case DayOfWeek.Tuesday:
                    if (ExpectedTimesShift.Tuesday.TotalMinutes <= worked_leave_time.TotalMinutes)
                        labelId = 1;
                    break;

                case DayOfWeek.Wednesday:
                    if (ExpectedTimesShift.Wednesday.TotalMinutes <= worked_leave_time.TotalMinutes)
                        labelId = 1;
                    break;

                case DayOfWeek.Thursday:
                    if (ExpectedTimesShift.Thursday.TotalMinutes <= worked_leave_time.TotalMinutes)
                        labelId = 1;
                    break;

                case DayOfWeek.Friday:
                    if (ExpectedTimesShift.Friday.TotalMinutes <= worked_leave_time.TotalMinutes)
                        labelId = 1;
                    break;

                case DayOfWeek.Saturday:
                    if (ExpectedTimesShift.Saturday.TotalMinutes <= worked_leave_time.TotalMinutes)
                        labelId = 1;
                    break;

                case DayOfWeek.Sunday:
                    if (ExpectedTimesShift.Sunday.TotalMinutes <= worked_leave_time.TotalMinutes)
                        labelId = 1;
                    break;
            }

            return labelId;
        }

        /// <summary>
        /// Adds up the timed leaves starting on the given date, ignoring all-day ones. For example,
        /// a leave from 09:00 to 11:30 gives 2:30. Leave end dates are included in the parse, so a
        /// timed leave ending on a later date counts the full span.
        /// </summary>
        TimeSpan CalculateLeaveTime(string startDay)
        {
            TimeSpan totalLeaveTime = TimeSpan.Zero;

            var leaves = LeavesResponse.Leaves.Where(l => l.StartDate.Equals(startDay)).Select(l => l);

            if (leaves != null)
            {
                foreach (var leave in leaves)
                {
                    if (!leave.AllDayEvent)
                    {
                        string startDate = leave.StartDate + " " + leave.StartTime;
                        string endDate = leave.EndDate + " " + leave.EndTime;

                        DateTime start = DateTime.ParseExact(startDate, "yyyy-MM-dd HH:mm", null);
                        DateTime end = DateTime.ParseExact(endDate, "yyyy-MM-dd HH:mm", null);

                        totalLeaveTime += end.Subtract(start);
                    }
                }
            }

            return totalLeaveTime;
        }

        /// <summary>
        /// Adds up check-in to check-out time over one day's records. For example, 08:00 to 12:00
        /// and 13:00 to 17:30 give 8:30. As a side effect it loads the first record's shift into
        /// ExpectedTimesShift.
        /// </summary>
        TimeSpan CalculateWorkedTimeByDay(IGrouping<string, Attendance> day)
        {
            int shiftId = day.FirstOrDefault().Shift.Id;

            LoadExpectedTimesShift(shiftId);
            TimeSpan totalTimeWorkedByDay = TimeSpan.Zero;

            foreach (var att in day)
            {
                // Records with a different shift on the same day show an alert, but their time is
                // still counted.
                if (att.Shift.Id != shiftId)
                    Application.Current.MainPage.DisplayAlert(AppResources.Error, "Has been registered 2 differents shift ids on the same day, please contact support.", AppResources.Ok);

                string checkIn = att.CheckInDate + " " + att.CheckInTime;
                string checkOut = att.CheckOutDate + " " + att.CheckOutTime;

                DateTime temp1 = DateTime.ParseExact(checkIn, "yyyy-MM-dd HH:mm", null);
                DateTime temp2 = DateTime.ParseExact(checkOut, "yyyy-MM-dd HH:mm", null);

                totalTimeWorkedByDay += temp2.Subtract(temp1);
            }

            return totalTimeWorkedByDay;
        }

        /// <summary>
        /// Formats the span of one attendance or one leave. The attendance is used when it is not
        /// null; otherwise the leave must be given.
        /// </summary>
        public string CalculateDiffBetweenTime(Attendance att, Leave leave)
        {
            string checkIn, checkOut;

            if (att != null)
            {
                checkIn = att.CheckInDate + " " + att.CheckInTime;
                checkOut = att.CheckOutDate + " " + att.CheckOutTime;
            }
            else
            {
                checkIn = leave.StartDate + " " + leave.StartTime;
                checkOut = leave.EndDate + " " + leave.EndTime;
            }

            DateTime temp1 = DateTime.ParseExact(checkIn, "yyyy-MM-dd HH:mm", null);
            DateTime temp2 = DateTime.ParseExact(checkOut, "yyyy-MM-dd HH:mm", null);

            TimeSpan result = temp2.Subtract(temp1);

            return TimeSpanToString(result);
        }

        /// <summary>
        /// Finds a status name in the current language, and returns an empty string when no status
        /// has that id. TwoLetterISO must already be set by Get2LettersISO.
        /// </summary>
        public string GetAttendanceStatusName(int id)
        {
            string result = "";

            foreach (var status in AttendanceStatus.Enumerated[0].Values)
                if (status.Id == id)
                {
                    result = status.NameI18N[TwoLetterISO];
                    break;
                }

            return result;
        }

        /// <summary>
        /// Same lookup as the name, returning the status's HTML colour instead, or an empty string
        /// when no status matches.
        /// </summary>
        public string GetAttendanceStatusColor(int id)
        {
            string result = "";

            foreach (var status in AttendanceStatus.Enumerated[0].Values)
                if (status.Id == id)
                {
                    result = status.HtmlColor;
                    break;
                }

            return result;
        }

        /// <summary>
        /// Work type name in the current language, or an empty string when no type matches.
        /// </summary>
        public string GetWorkTypeName(int id)
        {
            string result = "";

            foreach (var type in WorkTypes.Enumerated[0].Values)
                if (type.Id == id)
                {
                    result = type.NameI18N[TwoLetterISO];
                    break;
                }

            return result;
        }

        /// <summary>
        /// Work type HTML colour, or an empty string when no type matches.
        /// </summary>
        public string GetWorkTypeColor(int id)
        {
            string result = "";

            foreach (var type in WorkTypes.Enumerated[0].Values)
                if (type.Id == id)
                {
                    result = type.HtmlColor;
                    break;
                }

            return result;
        }

        /// <summary>
        /// Chooses the language key for the translated names. Only the first work type's
        /// translations are checked, and English is used when the app's language is missing from
        /// them.
        /// </summary>
        private void Get2LettersISO()
        {
            TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;

            if (WorkTypes != null && !WorkTypes.Enumerated[0].Values[0].NameI18N.ContainsKey(TwoLetterISO))
                TwoLetterISO = "en";
        }

        /// <summary>
        /// Leave type name in the current language, used in the leave popup rows, or an empty
        /// string when no type matches.
        /// </summary>
        private string GetLeaveTypeName(int id)
        {
            string result = "";

            foreach (var type in LeaveTypes.Enumerated[0].Values)
                if (type.Id == id)
                {
                    result = type.NameI18N[TwoLetterISO];
                    break;
                }

            return result;
        }

        /// <summary>
        /// Leave type HTML colour for the popup rows, or an empty string when no type matches.
        /// </summary>
        private string GetLeaveTypeColor(int id)
        {
            string result = "";

            foreach (var type in LeaveTypes.Enumerated[0].Values)
                if (type.Id == id)
                {
                    result = type.HtmlColor;
                    break;
                }

            return result;
        }
    }
}
