/*
 * Drives a screen that lists an employee's leaves and shows them, with the plant's holidays, as
 * calendar appointments over a chosen date range. OnAppearing loads the leave-type and status
 * enumerations once. LoadLeaves then fetches leaves and holidays for the range and records the
 * loaded bounds in MinDateLoaded and MaxDateLoaded. Changing StartDate, EndDate or the selected
 * child either refetches, when the range grows past those bounds, or just refilters the cached
 * responses through DisplayLeavesList and then LoadCalendarAppointments. A long press enters a
 * multi-selection mode in which Draft leaves can be picked and handed to the send page through
 * secure storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GEOS.Models;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using GEOS.Views;
using Rg.Plugins.Popup.Services;
using Acr.UserDialogs;
using GEOS.Models.HRM.Leaves;
using GEOS.ViewModels.Common;
using GEOS.Services;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.CommunityToolkit.Helpers;
using GEOS.Resources;
using System.Globalization;
using Plugin.FirebasePushNotification;
using GEOS.Models.HRM.Attendances;
using Xamarin.CommunityToolkit.ObjectModel;
using GEOS.Models.HRM;

namespace GEOS.ViewModels.HRM.Leaves
{
    public class LeavesManagerViewModel : BaseViewModel
    {
        #region Members

        private APIServices api;
        /// <summary>
        /// Leaves for the loaded range, kept so date changes inside that range can be refiltered
        /// without a new request; set to null at the start of each LoadLeaves.
        /// </summary>
        private LeavesResponse LeavesResponse;
        /// <summary>
        /// Null until LoadFirstInfo succeeds; OnAppearing treats a null value here or in
        /// LeaveStatus as the signal to run first-time setup again.
        /// </summary>
        private EnumeratedResponse LeaveTypes;
        /// <summary>
        /// Status enumeration used for status names and colours; shares the null rule of
        /// LeaveTypes.
        /// </summary>
        private EnumeratedResponse LeaveStatus;
        /// <summary>
        /// Holidays for the loaded range and plant, fetched alongside the leaves; both responses
        /// must be non-null for a load to count as done.
        /// </summary>
        private CalendarResponse HolidaysResponse;
        /// <summary>
        /// Read from secure storage, sent with the holiday request and shown as the subject of
        /// every holiday appointment.
        /// </summary>
        private string UserPlant;

        public Command<LeaveToDisplay> LeaveTapped { get; }
        public string FormatDate { get; set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// False while loading and true only after a successful LoadLeaves; the EndDate and
        /// ChildSelected setters and the search command do nothing extra until then.
        /// </summary>
        public bool IsReady
        {
            get => _isReady;
            set => SetProperty(ref _isReady, value);
        }
        bool _isReady;

        /// <summary>
        /// Hidden while loading and during multi-selection, shown again after a load succeeds or
        /// multi-selection is cancelled.
        /// </summary>
        public bool BtnVisible
        {
            get => _btnVisible;
            set => SetProperty(ref _btnVisible, value);
        }
        bool _btnVisible;

        /// <summary>
        /// The setter also writes NoLeaves as the inverse, so the two flags never disagree when set
        /// through here.
        /// </summary>
        public bool HaveLeaves
        {
            get => _haveLeaves;
            set
            {
                SetProperty(ref _haveLeaves, value);
                NoLeaves = !value;
            }
        }
        bool _haveLeaves;

        public bool NoLeaves
        {
            get => _noLeaves;
            set => SetProperty(ref _noLeaves, value);
        }
        bool _noLeaves;

        /// <summary>
        /// Entering multi-selection swaps the header icon to the send-report image; leaving it
        /// restores the rotate image.
        /// </summary>
        public bool LongPressActive
        {
            get => _longPressActive;
            set
            {
                SetProperty(ref _longPressActive, value);
                if (value)
                    IconHeadBar = "sendReport.png";
                else
                    IconHeadBar = "ic_rotate.png";
            }
        }
        bool _longPressActive;

        public ICommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    cancelCommand = new Command(CancelLongPress);
                }
                return cancelCommand;
            }
        }
        Command cancelCommand;

        public ICommand NewLeave
        {
            get
            {
                if (newLeave == null)
                {
                    newLeave = new Command(PerformNewLeave);
                }
                return newLeave;
            }
        }
        Command newLeave;

        /// <summary>
        /// Does nothing beyond storing the value until a first response exists. A start earlier
        /// than MinDateLoaded needs data not yet fetched, so LoadLeaves runs; any other valid start
        /// only refilters the cache. For example, with leaves loaded from six months ago to today,
        /// moving the start three months forward only refilters, while moving it one month further
        /// back triggers a new request.
        /// </summary>
        public DateTime StartDate
        {
            get => _startDate;
            set
            {
                SetProperty(ref _startDate, value);
                if (LeavesResponse != null)
                {
                    // An invalid range only raises ErrorDates; the lists keep showing the previous
                    // range until a valid start is chosen.
                    if (value > EndDate)
                    {
                        ErrorDates = true;
                    }
                    else
                    {
                        if (ErrorDates)
                            ErrorDates = false;

                        if (value < MinDateLoaded)
                        {
                            // A setter cannot await, so the work is queued on the main thread and
                            // the setter returns before loading finishes.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await LoadLeaves();
                            });
                        }
                        else if (value >= MinDateLoaded)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                UserDialogs.Instance.ShowLoading(GEOS.Resources.AppResources.Loading);
                                await Task.Delay(50);

                                await DisplayLeavesList();
                                await LoadCalendarAppointments();

                                await Task.Delay(50);
                                UserDialogs.Instance.HideLoading();
                            });
                        }
                    }
                }
            }
        }
        DateTime _startDate;

        /// <summary>
        /// Mirrors StartDate, but is gated on IsReady rather than on a stored response and compares
        /// against MaxDateLoaded: an end later than the loaded maximum refetches, any other valid
        /// end refilters the cached data, and an end before StartDate only sets ErrorDates.
        /// </summary>
        public DateTime EndDate
        {
            get => _endDate;
            set
            {
                SetProperty(ref _endDate, value);
                if (IsReady)
                {
                    if (value < StartDate)
                    {
                        ErrorDates = true;
                    }
                    else
                    {
                        if (ErrorDates)
                            ErrorDates = false;

                        if (value > MaxDateLoaded)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await LoadLeaves();
                            });
                        }
                        else if (value <= MaxDateLoaded)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                UserDialogs.Instance.ShowLoading(GEOS.Resources.AppResources.Loading);
                                await Task.Delay(50);

                                await DisplayLeavesList();
                                await LoadCalendarAppointments();

                                await Task.Delay(50);
                                UserDialogs.Instance.HideLoading();
                            });
                        }
                    }
                }
            }
        }
        DateTime _endDate;

        public ObservableCollection<LeaveToDisplay> LeavesToDisplay
        {
            get => _leavesToDisplay;
            set => SetProperty(ref _leavesToDisplay, value);
        }
        ObservableCollection<LeaveToDisplay> _leavesToDisplay;

        public string IconHeadBar
        {
            get => _iconHeadBar;
            set => SetProperty(ref _iconHeadBar, value);
        }
        string _iconHeadBar;

        public string LeavesCount
        {
            get => _leavesCount;
            set => SetProperty(ref _leavesCount, value);
        }
        string _leavesCount;

        public ICommand LongPressCommand
        {
            get
            {
                if (longPressCommand == null)
                {
                    longPressCommand = new Command(LongPress);
                }
                return longPressCommand;
            }
        }
        Command longPressCommand;

        /// <summary>
        /// Setting true marks only Draft leaves as selected, as only those can be sent; setting
        /// false clears every selection.
        /// </summary>
        public bool SelectAll
        {
            get => _selectAll;
            set
            {
                SetProperty(ref _selectAll, value);
                SelectAllorUnselect(value);
            }
        }
        bool _selectAll;

        /// <summary>
        /// Set when StartDate lies after EndDate; cleared by whichever date setter next makes the
        /// range valid.
        /// </summary>
        public bool ErrorDates
        {
            get => _errorDates;
            set => SetProperty(ref _errorDates, value);
        }
        bool _errorDates;

        /// <summary>
        /// Bounds of the range held in LeavesResponse and HolidaysResponse, written only after both
        /// arrive; the date setters compare against them to choose between refetching and
        /// refiltering.
        /// </summary>
        DateTime MinDateLoaded;
        DateTime MaxDateLoaded;

        public ObservableCollection<EnumeratedItem> ChildsList 
        { 
            get => _childsList; 
            set => SetProperty(ref _childsList, value); 
        }
        ObservableCollection<EnumeratedItem> _childsList;

        /// <summary>
        /// Choosing another entry once IsReady reloads the leaves for that person, as LoadLeaves
        /// reads the chosen Id instead of IDEmployee.
        /// </summary>
        public EnumeratedItem ChildSelected
        {
            get => _childSelected;
            set
            {
                SetProperty(ref _childSelected, value);
                if (value != null && IsReady)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await LoadLeaves();
                    });
                }
            }
        }
        EnumeratedItem _childSelected;

        public bool IsChildSectionVisible
        {
            get => _isChildSectionVisible;
            set => SetProperty(ref _isChildSectionVisible, value);
        }
        bool _isChildSectionVisible;

        public ICommand SearchButtonClicked
        {
            get
            {
                if (searchButtonClicked == null)
                {
                    searchButtonClicked = new Command(PerformSearchButtonClicked);
                }
                return searchButtonClicked;
            }
        }
        Command searchButtonClicked;

        /// <summary>
        /// Filled by LoadFirstInfo; its Ids match the LabelId values given to LeaveAppointments,
        /// which is how each appointment gets its colour.
        /// </summary>
        public ObservableCollection<CalendarAppointmentType> AppointmentTypes
        {
            get { return appointmentTypes; }
            set { SetProperty(ref appointmentTypes, value); }
        }
        ObservableCollection<CalendarAppointmentType> appointmentTypes;

        public ObservableCollection<CalendarAppointment> LeaveAppointments
        {
            get { return _leaveAppointments; }
            set { SetProperty(ref _leaveAppointments, value); }
        }
        ObservableCollection<CalendarAppointment> _leaveAppointments;

        #endregion

        #region Constructor

        /// <summary>
        /// StartDate is assigned while LeavesResponse is still null and EndDate while IsReady is
        /// false, so neither setter starts a load here; the default range runs from six months
        /// before today to today.
        /// </summary>
        public LeavesManagerViewModel()
        {
            FormatDate = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            StartDate = DateTime.Today.AddMonths(-6).Date;
            EndDate = DateTime.Today.Date;

            LeavesToDisplay = new ObservableCollection<LeaveToDisplay>();
            LeaveAppointments = new ObservableCollection<CalendarAppointment>();

            api = new APIServices();
            LeaveTapped = new Command<LeaveToDisplay>(PerformLeaveTapped);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Flags are reset first: with IsReady false, the EndDate assignment below only stores
        /// today, and the explicit LoadLeaves call does the fetch while the loading dialog opened
        /// here stays up. First-time setup runs only while either enumeration is missing; if
        /// LoadFirstInfo still leaves one missing, it has already navigated back, so the method
        /// stops.
        /// </summary>
        public async void OnAppearing()
        {
            UserDialogs.Instance.ShowLoading(GEOS.Resources.AppResources.Loading);
            await Task.Delay(50);

            IsReady = BtnVisible = NoLeaves = LongPressActive = false;

            if (LeaveTypes == null || LeaveStatus == null)
            {
                IsImpersonate = Preferences.Get("IsImpersonate", false);
                if (IsImpersonate)
                {
                    ImpersonateUser = GEOS.Resources.AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
                }

                await GetUserID();
                await GetIDEmployee();
                await LoadFirstInfo();
                if (LeaveTypes == null || LeaveStatus == null) return;
                // IsReady is still false here, so preselecting the user's own entry inside this
                // call does not start a second load.
                await CheckIfUserHaveChilds();
            }

            // EndDate is reset to today each time the screen appears, while StartDate keeps its
            // last value.
            EndDate = DateTime.Today.Date;
            await LoadLeaves();
        }

        /// <summary>
        /// Builds the person picker when the job code has subordinates: the signed-in user comes
        /// first, then one entry per child, whose name falls back to first plus last name when
        /// DisplayName is empty. Images are keyed by employee code and cached for half an hour. The
        /// user's own entry is preselected, and since the list always holds it in this branch, the
        /// section is shown; a null or empty result keeps it hidden.
        /// </summary>
        private async Task CheckIfUserHaveChilds()
        {
            List<ListActive> Childs = await CommonFunctions.GetChildrens_byJD(api, await SecureStorage.GetAsync("JobCode"));
            if(Childs != null && Childs.Count > 0)
            {
                ChildsList = new ObservableCollection<EnumeratedItem>()
                {
                    new EnumeratedItem()
                    {
                        Id = IDEmployee,
                        Namel18N = await SecureStorage.GetAsync("NameUser"),
                        ImageURL = new UriImageSource
                        {
                            Uri = new Uri("https://api.company.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/" + await SecureStorage.GetAsync("UserCode") + ".png"),
                            CacheValidity = TimeSpan.FromHours(0.5),
                            CachingEnabled = true,
                        }
                    }
                };

                foreach (ListActive item in Childs)
                {
                    ChildsList.Add(new EnumeratedItem
                    {
                        Id = item.Id,
                        Namel18N = String.IsNullOrEmpty(item.DisplayName) ? item.FirstName + " " + item.LastName : item.DisplayName,
                        ImageURL = new UriImageSource
                        {
                            Uri = new Uri("https://api.company.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/" + item.Code + ".png"),
                            CacheValidity = TimeSpan.FromHours(0.5),
                            CachingEnabled = true,
                        }
                    });
                }

                ChildSelected = ChildsList.FirstOrDefault(c => c.Id == IDEmployee);
                IsChildSectionVisible = ChildsList.Count > 0;
            }
            else
            {
                IsChildSectionVisible = false;
            }
        }

        /// <summary>
        /// Fetches both enumerations and the user's plant, showing a no-connection popup and
        /// reporting any failure. The finally block tests the enumerations rather than the
        /// exception: if either is missing it hides the loading dialog and navigates back.
        /// Otherwise it builds the colour map, a fixed colour for holidays followed by one entry
        /// per value of the first leave-type group, keyed by type Id.
        /// </summary>
        private async Task LoadFirstInfo()
        {
            try
            {
                LeaveTypes = await api.GetEnumerated((int)CommonStaticClass.EnumeratedType.LeavesType);
                LeaveStatus = await api.GetEnumerated((int)CommonStaticClass.EnumeratedType.HourAndAttendanceStatus);
                UserPlant = await SecureStorage.GetAsync("UserPlantLocation");
            }
            catch (Exception ex)
            {
                PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUpNoConnection, true);

                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                if (LeaveTypes == null || LeaveStatus == null)
                {
                    UserDialogs.Instance.HideLoading();
                    await Shell.Current.GoToAsync("..");
                }
                else
                {
                    AppointmentTypes = new ObservableCollection<CalendarAppointmentType>()
                    {
                        new CalendarAppointmentType()
                        {
                            Id = (int)Models.LabelColors.Holiday,
                            Color = Color.FromHex("#0095d4")
                        }
                    };

                    foreach (var item in LeaveTypes.Enumerated.FirstOrDefault().Values)
                    {
                        AppointmentTypes.Add(new CalendarAppointmentType()
                        {
                            Id = item.Id,
                            Color = Color.FromHex(item.HtmlColor)
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Fetches leaves of the selected person, or of the user when nothing is selected, plus the
        /// plant holidays from StartDate to EndDate, with dates formatted yyyy-MM-dd in the
        /// invariant culture. The loading dialog is opened here only when IsReady, since
        /// OnAppearing opens its own before the first load.
        /// </summary>
        async Task LoadLeaves()
        {
            if (IsReady)
            {
                UserDialogs.Instance.ShowLoading(GEOS.Resources.AppResources.Loading);
                await Task.Delay(50);
            }

            try
            {
                // Clearing both responses first makes the finally check reflect only this call; a
                // failed request leaves them null and skips every update.
                LeavesResponse = null;
                HolidaysResponse = null;

                // Reloading replaces the list items, so multi-selection is left rather than kept
                // over stale rows.
                if (LongPressActive) LongPressActive = false;

                int IdEmployee = ChildSelected == null ? IDEmployee : ChildSelected.Id;
                LeavesResponse = await api.GetLeavesEmployee(IdEmployee, StartDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), EndDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));

                HolidaysResponse = await api.GetCalendar(null, StartDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), EndDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), UserPlant, true);
            }
            catch (Exception ex)
            {
                PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUpNoConnection, true);

                Crashes.TrackError(ex, await SendDataToAppCenter());
                // On failure the screen also navigates back after the popup.
                await Shell.Current.GoToAsync("..");
            }
            finally
            {
                if (LeavesResponse != null && HolidaysResponse != null)
                {
                    // Bounds are recorded only here, after both responses arrived, so the date
                    // setters never compare against a range that was not fetched.
                    MinDateLoaded = StartDate;
                    MaxDateLoaded = EndDate;

                    // The language key is refreshed before DisplayLeavesList looks up type and
                    // status names with it.
                    Get2LettersISO();

                    // With no leaves, the old list is cleared, HaveLeaves flips to false and the
                    // calendar keeps only the holidays of the range.
                    if (LeavesResponse.Leaves.Count > 0)
                    {
                        await DisplayLeavesList();
                        await LoadCalendarAppointments();
                    }
                    else
                    {
                        LeavesToDisplay.Clear();
                        LeavesCount = $"{GEOS.Resources.AppResources.Count}: 0";
                        HaveLeaves = false;
                        await LoadCalendarAppointments();
                    }

                    IsReady = true;
                    BtnVisible = true;
                }

                // The loading dialog is hidden in every outcome, including the one opened by
                // OnAppearing.
                await Task.Delay(150);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Rebuilds LeavesToDisplay from the cached response, keeping only leaves wholly inside
        /// StartDate to EndDate; one that starts before the range or ends after it is left out even
        /// if it overlaps. All-day leaves show the full-day label and "1d", others their times and
        /// the span from CalculateDiffBetweenTime. Any exception shows an error alert, while
        /// finally still sets HaveLeaves and the count from the rows already added.
        /// </summary>
        private async Task DisplayLeavesList()
        {
            // Bails out when GetBusyStatus reports BusyStatus.Busy, so the list is left
            // untouched and the count and HaveLeaves are not updated.
            if (GetBusyStatus() == BusyStatus.Busy) return;

            try
            {
                LeavesToDisplay.Clear();

                foreach (var leave in LeavesResponse.Leaves)
                {
                    if (DateTime.ParseExact(leave.StartDate, "yyyy-MM-dd", null).Date >= StartDate.Date)
                    {
                        if (DateTime.ParseExact(leave.EndDate, "yyyy-MM-dd", null).Date <= EndDate.Date)
                        {
                            string TimeRange;
                            string TotalTime;
                            if (leave.AllDayEvent)
                            {
                                TimeRange = GEOS.Resources.AppResources.FullDay;
                                TotalTime = "1d";
                            }
                            else
                            {
                                TimeRange = leave.StartTime + " - " + leave.EndTime;
                                TotalTime = CalculateDiffBetweenTime(leave);
                            }

                            // A row counts as registered manually when its creator Id equals
                            // UserID; only such rows can be opened for editing in
                            // PerformLeaveTapped.
                            LeavesToDisplay.Add(new LeaveToDisplay
                            {
                                Id = leave.Id,
                                TimeRange = TimeRange,
                                OriginalDate = leave.StartDate,
                                DateToDisplay = DateTime.ParseExact(leave.StartDate, "yyyy-MM-dd", null).ToShortDateString(),
                                TotalTime = TotalTime,
                                TypeId = leave.Type.Id,
                                TypeColorHTML = GetLeaveTypeColor(leave.Type.Id),
                                TypeName = GetLeaveTypeName(leave.Type.Id),
                                StatusID = leave.Status.Id,
                                StatusColorHTML = GetLeaveStatusColor(leave.Status.Id),
                                StatusName = GetLeaveStatusName(leave.Status.Id),
                                HaveAttachment = !String.IsNullOrEmpty(leave.Attachment),
                                IsRegisteredManually = leave.Creator.Id == UserID
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(GEOS.Resources.AppResources.Error, GEOS.Resources.AppResources.Error_TryAgainOrContactSupport, GEOS.Resources.AppResources.Ok);
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                HaveLeaves = LeavesToDisplay.Count > 0;
                LeavesCount = $"{GEOS.Resources.AppResources.Count}: {LeavesToDisplay.Count}";
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Rebuilds the calendar with one single-day appointment per displayed leave on its start
        /// date, labelled with its type Id and titled with its total time, then one appointment per
        /// holiday lying wholly inside the range, labelled Holiday and titled with the plant. It
        /// reads LeavesToDisplay rather than the response, so it must run after DisplayLeavesList,
        /// and it needs HolidaysResponse to be loaded.
        /// </summary>
        private async Task LoadCalendarAppointments()
        {
            try
            {
                LeaveAppointments.Clear();

                //Leaves
                foreach (Models.HRM.Leaves.LeaveToDisplay leave in LeavesToDisplay)
                {
                    if (DateTime.ParseExact(leave.OriginalDate, "yyyy-MM-dd", null).Date >= StartDate.Date)
                    {
                        if (DateTime.ParseExact(leave.OriginalDate, "yyyy-MM-dd", null).Date <= EndDate.Date)
                        {
                            LeaveAppointments.Add(new CalendarAppointment
                            {
                                Id = leave.OriginalDate,
                                StartTime = DateTime.ParseExact(leave.OriginalDate, "yyyy-MM-dd", null),
                                EndTime = DateTime.ParseExact(leave.OriginalDate, "yyyy-MM-dd", null),
                                LabelId = leave.TypeId,
                                Subject = leave.TotalTime
                            });
                        }
                    }
                }

                //Holidays
                foreach (Holiday holiday in HolidaysResponse.Holidays)
                {
                    if (DateTime.ParseExact(holiday.StartDate, "yyyy-MM-dd", null).Date >= StartDate.Date)
                    {
                        if (DateTime.ParseExact(holiday.EndDate, "yyyy-MM-dd", null).Date <= EndDate.Date)
                        {
                            LeaveAppointments.Add(new CalendarAppointment
                            {
                                Id = holiday.StartDate,
                                StartTime = DateTime.ParseExact(holiday.StartDate, "yyyy-MM-dd", null),
                                EndTime = DateTime.ParseExact(holiday.EndDate, "yyyy-MM-dd", null),
                                LabelId = (int)Models.LabelColors.Holiday,
                                Subject = UserPlant
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(GEOS.Resources.AppResources.Error, GEOS.Resources.AppResources.Error_TryAgainOrContactSupport, GEOS.Resources.AppResources.Ok);
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Ignored in multi-selection mode; only manually registered leaves open the editor. Rows
        /// sharing the tapped Id are merged into the first match: a later row starting before it
        /// moves its start date, and one starting after its end moves its end date. For example,
        /// one-day rows on days 3, 1 and 5 give a start of day 1 and an end of day 5. The merged
        /// leave travels as JSON in the route query.
        /// </summary>
        private async void PerformLeaveTapped(LeaveToDisplay leaveTapped)
        {
            if (LongPressActive)
                return;

            // Taps are dropped while busy (GetBusyStatus returns BusyStatus.Busy), just as in
            // DisplayLeavesList, so editing depends on the busy state seen here.
            if (GetBusyStatus() == BusyStatus.Busy) return;

            if (leaveTapped.IsRegisteredManually)
            {
                UserDialogs.Instance.ShowLoading(GEOS.Resources.AppResources.Loading);
                await Task.Delay(50);

                Models.HRM.Leaves.Leave leaveToSendNavigation = null;
                foreach (Models.HRM.Leaves.Leave leave in LeavesResponse.Leaves)
                {
                    if (leave.Id == leaveTapped.Id)
                    {
                        if (leaveToSendNavigation == null) leaveToSendNavigation = leave;
                        else
                        {
                            DateTime DateTemp_start = DateTime.ParseExact(leave.StartDate, "yyyy-MM-dd", null);
                            if (DateTemp_start < DateTime.ParseExact(leaveToSendNavigation.StartDate, "yyyy-MM-dd", null))
                                leaveToSendNavigation.StartDate = leave.StartDate;
                            else if(DateTemp_start > DateTime.ParseExact(leaveToSendNavigation.EndDate, "yyyy-MM-dd", null))
                                leaveToSendNavigation.EndDate = leave.EndDate;
                        }
                    }
                }

                string LeaveSerialized = JsonConvert.SerializeObject(leaveToSendNavigation);
                LeaveSerialized = ReplaceSpecialCharactersToSerialize(LeaveSerialized);
                await Shell.Current.GoToAsync($"EditLeave?LeaveJson={LeaveSerialized}");
            }
        }

        /// <summary>
        /// Ignored while busy; otherwise shows the loading dialog and opens the add page.
        /// </summary>
        private async void PerformNewLeave()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;

            UserDialogs.Instance.ShowLoading(GEOS.Resources.AppResources.Loading);
            await Task.Delay(100);

            await Shell.Current.GoToAsync($"AddLeave");
        }

        /// <summary>
        /// Acts only in multi-selection mode. If any selected leave is not Draft, an alert is
        /// shown, those leaves are deselected and nothing is sent, so the user must press again.
        /// Otherwise the selected Draft leaves are serialized to JSON in secure storage before
        /// navigating to the send page; an empty selection just shows an alert.
        /// </summary>
        public async void PerformSendLeavesToReport()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;

            if (LongPressActive)
            {
                bool foundItemsWithDiffStatusDraft = LeavesToDisplay.Any(l => l.IsSelected && !(l.StatusID == (short?)Statuses.Draft));

                if (foundItemsWithDiffStatusDraft)
                {
                    await Application.Current.MainPage.DisplayAlert(GEOS.Resources.AppResources.Alert, GEOS.Resources.AppResources.Leaves_UnselectStatusDiffDraft, GEOS.Resources.AppResources.Ok);
                    foreach (LeaveToDisplay leave in LeavesToDisplay)
                    {
                        if (leave.StatusID != (short?)Statuses.Draft && leave.IsSelected)
                            leave.IsSelected = false;
                    }
                }
                else
                {
                    List<LeaveToDisplay> leavesToSend = new List<LeaveToDisplay>();
                    foreach (LeaveToDisplay leave in LeavesToDisplay)
                    {
                        if (leave.IsSelected && leave.StatusID == (short?)Statuses.Draft)
                            leavesToSend.Add(leave);
                    }

                    if (leavesToSend.Count > 0)
                    {
                        UserDialogs.Instance.ShowLoading(GEOS.Resources.AppResources.Loading);
                        await Task.Delay(50);

                        string LeavesInJson = JsonConvert.SerializeObject(leavesToSend);
                        await SecureStorage.SetAsync("jsonLeaves_ToSend", LeavesInJson);

                        await Shell.Current.GoToAsync($"SendLeavesPage");
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(GEOS.Resources.AppResources.Alert, GEOS.Resources.AppResources.SelectLeaves, GEOS.Resources.AppResources.Ok);
                    }
                }
            }
        }

        /// <summary>
        /// Passes every leave of the loaded response, not only the filtered list, to the search
        /// page through secure storage; does nothing until a load has succeeded.
        /// </summary>
        private async void PerformSearchButtonClicked()
        {
            if (IsReady)
            {
                UserDialogs.Instance.ShowLoading(GEOS.Resources.AppResources.Loading);
                await Task.Delay(100);

                string LeavesInJson = JsonConvert.SerializeObject(LeavesResponse.Leaves);
                await SecureStorage.SetAsync("jsonLeaves_ToSearchLeaves", LeavesInJson);

                await Shell.Current.GoToAsync($"SearchLeavesPage");
            }
        }

        private void SelectAllorUnselect(bool IsToSelect)
        {
            if (IsToSelect)
            {
                foreach (LeaveToDisplay leave in LeavesToDisplay)
                {
                    if (leave.StatusID == (short?)Statuses.Draft)
                        leave.IsSelected = true;
                }
            }
            else
            {
                foreach (LeaveToDisplay leave in LeavesToDisplay)
                {
                    if (leave.IsSelected)
                        leave.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Enters multi-selection with a short vibration and hides the new-leave button. The hint
        /// returns on each entry until the user picks the cancel button, labelled "don't show
        /// again", which sets the LongPressAlert preference when the dialog reports false.
        /// </summary>
        private void LongPress()
        {
            if (!LongPressActive)
            {
                Vibration.Vibrate(250);

                if (!Preferences.Get("LongPressAlert", false))
                {
                    UserDialogs.Instance.Confirm(new ConfirmConfig()
                    {
                        Message = GEOS.Resources.AppResources.MultiSelectionActive,
                        OkText = GEOS.Resources.AppResources.Ok,
                        CancelText = GEOS.Resources.AppResources.DontShowAgain,
                        Title = GEOS.Resources.AppResources.Alert,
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
                BtnVisible = false;
            }
        }

        /// <summary>
        /// Leaves multi-selection, clearing every selection and restoring the button; ignored while
        /// busy.
        /// </summary>
        private void CancelLongPress()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;

            foreach (LeaveToDisplay leave in LeavesToDisplay)
            {
                if (leave.IsSelected) leave.IsSelected = false;
            }

            Vibration.Vibrate(250);
            LongPressActive = false;
            BtnVisible = true;
        }

        /// <summary>
        /// Linear search of the first status group; returns an empty string when no value has the
        /// Id. The name key is TwoLetterISO, which Get2LettersISO chose by checking leave-type
        /// names only.
        /// </summary>
        private string GetLeaveStatusName(int id)
        {
            string TypeName = "";
            foreach (var value in LeaveStatus.Enumerated[0].Values)
            {
                if (value.Id == id)
                {
                    TypeName = value.NameI18N[TwoLetterISO];
                    break;
                }
            }
            return TypeName;
        }

        /// <summary>
        /// Same search returning the HTML colour, or an empty string when no value matches.
        /// </summary>
        private string GetLeaveStatusColor(int id)
        {
            string TypeColor = "";
            foreach (var value in LeaveStatus.Enumerated[0].Values)
            {
                if (value.Id == id)
                {
                    TypeColor = value.HtmlColor;
                    break;
                }
            }
            return TypeColor;
        }

        /// <summary>
        /// Each date is joined with its time and parsed as yyyy-MM-dd HH:mm, so times must be
        /// 24-hour with two-digit hours and minutes. For example, 09:00 to 13:30 on the same day
        /// gives a 4 h 30 min span, which TimeSpanToString formats; a leave spanning several days
        /// also counts the hours between them.
        /// </summary>
        private string CalculateDiffBetweenTime(Models.HRM.Leaves.Leave leave)
        {
            string start_parsed = leave.StartDate + " " + leave.StartTime;
            string end_parsed = leave.EndDate + " " + leave.EndTime;

            DateTime startTime = DateTime.ParseExact(start_parsed, "yyyy-MM-dd HH:mm", null);
            DateTime endTime = DateTime.ParseExact(end_parsed, "yyyy-MM-dd HH:mm", null);

            TimeSpan span = endTime.Subtract(startTime);
            return TimeSpanToString(span);
        }

        /// <summary>
        /// Leave-type counterpart of GetLeaveStatusName, with the same empty result when the Id is
        /// absent.
        /// </summary>
        private string GetLeaveTypeName(int id)
        {
            string TypeName = "";
            foreach (var value in LeaveTypes.Enumerated[0].Values)
            {
                if (value.Id == id)
                {
                    TypeName = value.NameI18N[TwoLetterISO];
                    break;
                }
            }
            return TypeName;
        }

        /// <summary>
        /// Leave-type counterpart of GetLeaveStatusColor, searching the first type group.
        /// </summary>
        private string GetLeaveTypeColor(int id)
        {
            string TypeColor = "";
            foreach (var value in LeaveTypes.Enumerated[0].Values)
            {
                if (value.Id == id)
                {
                    TypeColor = value.HtmlColor;
                    break;
                }
            }
            return TypeColor;
        }

        /// <summary>
        /// Uses the current UI language when the first leave-type value has a name in it, and falls
        /// back to "en" otherwise; with a language absent from that value's names, every type and
        /// status lookup then uses the English names.
        /// </summary>
        private void Get2LettersISO()
        {
            TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;

            if (LeaveTypes != null && !LeaveTypes.Enumerated[0].Values[0].NameI18N.ContainsKey(TwoLetterISO))
            {
                TwoLetterISO = "en";
            }
        }

        #endregion
    }
}
