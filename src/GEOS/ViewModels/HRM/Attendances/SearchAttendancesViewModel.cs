/*
 * Backs a screen that lists attendances and lets the user narrow them by status, type,
 * check-in/check-out hours and date range. OnAppearing loads two JSON lists from SecureStorage and
 * removes them once both are read. LoadInfo then derives the date and hour bounds and the distinct
 * status and type names from the display list. Each filter has a popup flag, a Search command that
 * opens it, a Close command, and an Apply command that writes into the shared Filter object,
 * paints its button BlueTeltarex and calls ApplyFilters. ApplyFilters edits AttendancesToDisplay
 * in place against AttendancesList, and PerformCleanFilters resets every filter at once. Tapping a
 * manually registered attendance opens EditAttendance with its full record as JSON.
 */
using Acr.UserDialogs;
using DevExpress.XamarinForms.CollectionView;
using GEOS.Models;
using GEOS.Models.HRM.Attendances;
using GEOS.Resources;
using GEOS.ViewModels.Common;
using GEOS.Views.HRM.Attendances;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Fingerprint.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.ViewModels.HRM.Attendances
{
    public class SearchAttendancesViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the current culture's short date pattern, read once in the constructor. Nothing in
        /// this class reads it back.
        /// </summary>
        public string FormatDate { get; set; }

        /// <summary>
        /// Full attendance records as deserialized. They are used only to find the record to edit,
        /// by Id, when a row is tapped.
        /// </summary>
        List<Attendance> AllAttendancesResponse;
        /// <summary>
        /// Complete display list that ApplyFilters checks against. OnAppearing also uses it as a
        /// guard so the data loads only once. AttendancesToDisplay holds a subset of these same
        /// instances.
        /// </summary>
        List<AttendanceToDisplay> AttendancesList;
        /// <summary>
        /// Accent color for active filter buttons and for the text of inactive ones. It is assigned
        /// first in the constructor.
        /// </summary>
        Color BlueTeltarex;

        #region Pop

        /// <summary>
        /// True while the status popup is open. PerformSearchStatus sets it, and
        /// PerformClosePop_Status or a non-busy PerformApply_Status clears it.
        /// </summary>
        bool _pop_Status;
        /// <summary>
        /// Gets or sets the Pop_Status.
        /// </summary>
        /// <value>The Pop_Status value.</value>
        public bool Pop_Status
        {
            get { return _pop_Status; }
            set { SetProperty(ref _pop_Status, value); }
        }

        /// <summary>
        /// Open flag for the types popup, set by PerformSearchType and cleared by its Close or
        /// Apply command.
        /// </summary>
        bool _pop_Types;
        /// <summary>
        /// Gets or sets the Pop_Types.
        /// </summary>
        /// <value>The Pop_Types value.</value>
        public bool Pop_Types
        {
            get { return _pop_Types; }
            set { SetProperty(ref _pop_Types, value); }
        }

        /// <summary>
        /// Open flag for the hours popup, set by PerformSearchHours and cleared by its Close
        /// command or after the hours are applied.
        /// </summary>
        bool _pop_Hours;
        /// <summary>
        /// Gets or sets the Pop_Hours.
        /// </summary>
        /// <value>The Pop_Hours value.</value>
        public bool Pop_Hours
        {
            get { return _pop_Hours; }
            set { SetProperty(ref _pop_Hours, value); }
        }

        /// <summary>
        /// Open flag for the date popup. PerformApply_Dates clears it only when the chosen range is
        /// valid.
        /// </summary>
        bool _pop_Date;
        /// <summary>
        /// Gets or sets the Pop_Date.
        /// </summary>
        /// <value>The Pop_Date value.</value>
        public bool Pop_Date
        {
            get { return _pop_Date; }
            set { SetProperty(ref _pop_Date, value); }
        }

        #region Methods

        /// <summary>
        /// This and every command property below is created on the first read of its property and
        /// reused afterwards.
        /// </summary>
        private Command closePop_Status;
        /// <summary>
        /// Perform close Pop_Status.
        /// </summary>
        public System.Windows.Input.ICommand ClosePop_Status => closePop_Status ?? (closePop_Status = new Command(PerformClosePop_Status));

        private Command apply_Status;
        /// <summary>
        /// Perform apply pop_status.
        /// </summary>
        public System.Windows.Input.ICommand Apply_Status => apply_Status ?? (apply_Status = new Command(PerformApply_Status));

        private Command closePop_Types;
        /// <summary>
        /// Perform close Pop_Types.
        /// </summary>
        public System.Windows.Input.ICommand ClosePop_Types => closePop_Types ?? (closePop_Types = new Command(PerformClosePop_Types));

        private Command appy_Types;
        /// <summary>
        /// Perform apply pop_types.
        /// </summary>
        public System.Windows.Input.ICommand Appy_Types => appy_Types ?? (appy_Types = new Command(PerformAppy_Types));

        private Command closePop_Hours;
        /// <summary>
        /// Perform close Pop_Hours.
        /// </summary>
        public System.Windows.Input.ICommand ClosePop_Hours => closePop_Hours ?? (closePop_Hours = new Command(PerformClosePop_Hours));

        private Command apply_Hours;
        /// <summary>
        /// Perform apply pop_hours.
        /// </summary>
        public System.Windows.Input.ICommand Apply_Hours => apply_Hours ?? (apply_Hours = new Command(PerformApply_Hours));

        private Command closePop_Date;
        /// <summary>
        /// Perform close Pop_Date.
        /// </summary>
        public System.Windows.Input.ICommand ClosePop_Date => closePop_Date ?? (closePop_Date = new Command(PerformClosePop_Date));

        private Command apply_Dates;
        /// <summary>
        /// Perform apply pop_date.
        /// </summary>
        public System.Windows.Input.ICommand Apply_Dates => apply_Dates ?? (apply_Dates = new Command(PerformApply_Dates));
        #endregion
        #endregion

        /// <summary>
        /// Becomes true only after LoadInfo has filled the lists, bounds and Filter. Nothing in
        /// this class sets it back to false.
        /// </summary>
        bool _isReady;
        /// <summary>
        /// Gets or sets the IsReady.
        /// </summary>
        /// <value>The IsReady value.</value>
        public bool IsReady
        {
            get { return _isReady; }
            set { SetProperty(ref _isReady, value); }
        }
        /// <summary>
        /// Filtered list shown to the user. ApplyFilters adds and removes items rather than
        /// replacing the collection, so its items are the same objects as those in AttendancesList.
        /// </summary>
        ObservableCollection<AttendanceToDisplay> _attendancesToDisplay;
        /// <summary>
        /// Gets or sets the AttendancesToDisplay.
        /// </summary>
        /// <value>The AttendancesToDisplay value.</value>
        public ObservableCollection<AttendanceToDisplay> AttendancesToDisplay
        {
            get { return _attendancesToDisplay; }
            set { SetProperty(ref _attendancesToDisplay, value); }
        }

        /// <summary>
        /// Current criteria shared by the four apply methods, PerformCleanFilters and ApplyFilters.
        /// LoadInfo creates it. An empty status or types list means no restriction on that field.
        /// </summary>
        FilterAttendances _filter;
        /// <summary>
        /// Gets or sets the Filter.
        /// </summary>
        /// <value>The Filter value.</value>
        public FilterAttendances Filter
        {
            get { return _filter; }
            set { SetProperty(ref _filter, value); }
        }

        /// <summary>
        /// Switches between "vacio.png", meaning no filter is active, and "ic_cleanFilter.png",
        /// meaning at least one filter is applied. PerformCleanFilters acts only in the second
        /// state.
        /// </summary>
        string _headIconName;
        /// <summary>
        /// Gets or sets the HeadIconName.
        /// </summary>
        /// <value>The HeadIconName value.</value>
        public string HeadIconName
        {
            get { return _headIconName; }
            set { SetProperty(ref _headIconName, value); }
        }
        #region popUpFiltersColor

        Color _status_TextColor;
        /// <summary>
        /// Gets or sets the Status_TextColor.
        /// </summary>
        /// <value>The Status_TextColor value.</value>
        public Color Status_TextColor
        {
            get { return _status_TextColor; }
            set { SetProperty(ref _status_TextColor, value); }
        }

        Color _status_BackGroundColor;
        /// <summary>
        /// Gets or sets the Status_BackGroundColor.
        /// </summary>
        /// <value>The Status_BackGroundColor value.</value>
        public Color Status_BackGroundColor
        {
            get { return _status_BackGroundColor; }
            set
            {
                // Background and text are kept as a pair. A white background marks the filter as
                // inactive and gets BlueTeltarex text, and any other background gets white text.
                // The text color is derived only here, so change the background rather than the
                // text.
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
        /// <summary>
        /// Gets or sets the Type_TextColor.
        /// </summary>
        /// <value>The Type_TextColor value.</value>
        public Color Type_TextColor
        {
            get { return _type_TextColor; }
            set { SetProperty(ref _type_TextColor, value); }
        }

        Color _type_BackGroundColor;
        /// <summary>
        /// Gets or sets the Type_BackGroundColor.
        /// </summary>
        /// <value>The Type_BackGroundColor value.</value>
        public Color Type_BackGroundColor
        {
            get { return _type_BackGroundColor; }
            set
            {
                SetProperty(ref _type_BackGroundColor, value);
                // Same pairing as Status_BackGroundColor: white background gives BlueTeltarex
                // text, otherwise white text.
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

        Color _hours_TextColor;
        /// <summary>
        /// Gets or sets the Hours_TextColor.
        /// </summary>
        /// <value>The Hours_TextColor value.</value>
        public Color Hours_TextColor
        {
            get { return _hours_TextColor; }
            set { SetProperty(ref _hours_TextColor, value); }
        }

        Color _hours_BackGroundColor;
        /// <summary>
        /// Gets or sets the Hours_BackGroundColor.
        /// </summary>
        /// <value>The Hours_BackGroundColor value.</value>
        public Color Hours_BackGroundColor
        {
            get { return _hours_BackGroundColor; }
            set
            {
                // Same background-to-text pairing as the status button, for the hours filter.
                SetProperty(ref _hours_BackGroundColor, value);
                if (value == Color.White)
                {
                    Hours_TextColor = BlueTeltarex;
                }
                else
                {
                    Hours_TextColor = Color.White;
                }
            }
        }

        Color _date_TextColor;
        /// <summary>
        /// Gets or sets the Date_TextColor.
        /// </summary>
        /// <value>The Date_TextColor value.</value>
        public Color Date_TextColor
        {
            get { return _date_TextColor; }
            set { SetProperty(ref _date_TextColor, value); }
        }

        Color _date_BackGroundColor;
        /// <summary>
        /// Gets or sets the Date_BackGroundColor.
        /// </summary>
        /// <value>The Date_BackGroundColor value.</value>
        public Color Date_BackGroundColor
        {
            get { return _date_BackGroundColor; }
            set
            {
                // Same background-to-text pairing as the status button, for the date filter.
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

        /// <summary>
        /// One checkable entry per distinct TypeName, built in LoadInfo. The checked flags are the
        /// pending selection that PerformAppy_Types copies into Filter.types.
        /// </summary>
        ObservableCollection<ItemToCheck> _listTypes;
        /// <summary>
        /// Gets or sets the ListTypes.
        /// </summary>
        /// <value>The ListTypes value.</value>
        public ObservableCollection<ItemToCheck> ListTypes
        {
            get { return _listTypes; }
            set { SetProperty(ref _listTypes, value); }
        }
        /// <summary>
        /// One checkable entry per distinct StatusName, built in LoadInfo. The checked flags are
        /// the pending selection that PerformApply_Status copies into Filter.status.
        /// </summary>
        ObservableCollection<ItemToCheck> _listStatus;
        /// <summary>
        /// Gets or sets the ListStatus.
        /// </summary>
        /// <value>The ListStatus value.</value>
        public ObservableCollection<ItemToCheck> ListStatus
        {
            get { return _listStatus; }
            set { SetProperty(ref _listStatus, value); }
        }

        #region error

        /// <summary>
        /// True while FromDate is later than ToDate. PerformApply_Dates does nothing while it is
        /// set.
        /// </summary>
        private bool _displayErrorDates;
        /// <summary>
        /// Gets or sets the DisplayErrorDates.
        /// </summary>
        /// <value>The DisplayErrorDates value.</value>
        public bool DisplayErrorDates
        {
            get { return _displayErrorDates; }
            set { SetProperty(ref _displayErrorDates, value); }
        }

        #endregion

        #region Date

        /// <summary>
        /// Earliest and latest OriginalDate in the data. They serve as picker bounds and as the
        /// reset values in PerformCleanFilters.
        /// </summary>
        private DateTime _minDate;
        /// <summary>
        /// Gets or sets the MinDate.
        /// </summary>
        /// <value>The MinDate value.</value>
        public DateTime MinDate
        {
            get { return _minDate; }
            set { SetProperty(ref _minDate, value); }
        }

        private DateTime _maxDate;
        /// <summary>
        /// Gets or sets the MaxDate.
        /// </summary>
        /// <value>The MaxDate value.</value>
        public DateTime MaxDate
        {
            get { return _maxDate; }
            set { SetProperty(ref _maxDate, value); }
        }

        private DateTime _fromDate;
        /// <summary>
        /// Gets or sets the FromDate.
        /// </summary>
        /// <value>The FromDate value.</value>
        public DateTime FromDate
        {
            get { return _fromDate; }
            set
            {
                SetProperty(ref _fromDate, value);
                // Each set compares against the other bound, so the flag reflects the pair as it
                // stands after the latest change. For example, with ToDate on the 10th, setting
                // FromDate to the 12th raises the flag, and moving ToDate to the 15th clears it
                // again.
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

        private DateTime _toDate;
        /// <summary>
        /// Gets or sets the ToDate.
        /// </summary>
        /// <value>The ToDate value.</value>
        public DateTime ToDate
        {
            get { return _toDate; }
            set
            {
                SetProperty(ref _toDate, value);
                // Mirror of the FromDate check. Equal dates count as valid.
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


        #endregion

        #region Hours

        /// <summary>
        /// Only the time of day is meaningful here. The values come from "HH:mm" strings, and
        /// parsing a time alone gives them today's date.
        /// </summary>
        private DateTime _fromHour;
        /// <summary>
        /// Gets or sets the FromHour.
        /// </summary>
        /// <value>The FromHour value.</value>
        public DateTime FromHour
        {
            get { return _fromHour; }
            set
            {
                SetProperty(ref _fromHour, value);
            }
        }

        private DateTime _toHour;
        /// <summary>
        /// Gets or sets the ToHour.
        /// </summary>
        /// <value>The ToHour value.</value>
        public DateTime ToHour
        {
            get { return _toHour; }
            set
            {
                SetProperty(ref _toHour, value);
            }
        }

        /// <summary>
        /// Earliest check-in and latest check-out across all attendances. They are picker bounds
        /// and the reset values for the hour window.
        /// </summary>
        private DateTime _minHour;
        /// <summary>
        /// Gets or sets the MinHour.
        /// </summary>
        /// <value>The MinHour value.</value>
        public DateTime MinHour
        {
            get { return _minHour; }
            set { SetProperty(ref _minHour, value); }
        }

        private DateTime _maxHour;
        /// <summary>
        /// Gets or sets the MaxHour.
        /// </summary>
        /// <value>The MaxHour value.</value>
        public DateTime MaxHour
        {
            get { return _maxHour; }
            set { SetProperty(ref _maxHour, value); }
        }

        #endregion

        #region Commands

        private Command cleanFilters;
        /// <summary>
        /// Perform CleanFilters.
        /// </summary>
        public System.Windows.Input.ICommand CleanFilters => cleanFilters ?? (cleanFilters = new Command(PerformCleanFilters));

        private Command searchStatus;
        /// <summary>
        /// Perform searchStatus.
        /// </summary>
        public System.Windows.Input.ICommand SearchStatus => searchStatus ?? (searchStatus = new Command(PerformSearchStatus));

        private Command searchType;
        /// <summary>
        /// Perform searchType.
        /// </summary>
        public System.Windows.Input.ICommand SearchType => searchType ?? (searchType = new Command(PerformSearchType));

        private Command searchHours;
        /// <summary>
        /// Perform searchHours.
        /// </summary>
        public System.Windows.Input.ICommand SearchHours => searchHours ?? (searchHours = new Command(PerformSearchHours));


        private Command searchDate;
        /// <summary>
        /// Perform searchDate.
        /// </summary>
        public System.Windows.Input.ICommand SearchDate => searchDate ?? (searchDate = new Command(PerformSearchDate));

        /// <summary>
        /// Text of the form "Count: n", refreshed after loading and after each ApplyFilters pass.
        /// </summary>
        private string _attendancesCount;
        /// <summary>
        /// Gets or sets the AttendancesCount.
        /// </summary>
        /// <value>The AttendancesCount value.</value>
        public string AttendancesCount
        {
            get { return _attendancesCount; }
            set { SetProperty(ref _attendancesCount, value); }
        }
        #endregion

        /// <summary>
        /// Attendance tapped.
        /// </summary>
        public Command<AttendanceToDisplay> AttendanceTapped { get; }


        public SearchAttendancesViewModel()
        {
            // Must be set before the background assignments below, because their setters copy
            // BlueTeltarex into the text colors.
            BlueTeltarex = Color.FromHex("#00509F");
            // Taken from the culture active when the view model is built. A later culture change
            // is not picked up.
            FormatDate = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;

            AttendanceTapped = new Command<AttendanceToDisplay>(PerformAttendanceTapped);
            // The header starts in the no-filter state.
            HeadIconName = "vacio.png";
            // All four filters start inactive. Each setter also gives its text color BlueTeltarex.
            Hours_BackGroundColor = Date_BackGroundColor = Status_BackGroundColor = Type_BackGroundColor = Color.White;
        }

        /// <summary>
        /// Runs on every appearance, but the AttendancesList guard means data loads only once per
        /// view model. Returning from EditAttendance therefore keeps the current filters. The
        /// stored JSON is deleted after a successful read, so a second load would find nothing.
        /// </summary>
        public async void OnAppearing()
        {
            if (AttendancesList != null) return;
            // Copies the impersonation flag and name from Preferences into base-class properties.
            // The name is prefixed with the localized IdentifiedAs text.
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }

            await LoadInfo();
        }

        /// <summary>
        /// Fills everything the screen binds to from the two deserialized lists, in a single pass
        /// over AttendancesList.
        /// </summary>
        private async Task LoadInfo()
        {
            try
            {
                await DeserializeAttendances();
                // When either list failed, DeserializeAttendances has already alerted the user and
                // navigated back. This return skips setup, but the finally block below still runs.
                if (AllAttendancesResponse == null || AttendancesList == null) return;

                // Starts with every attendance visible. The new collection is a separate list, so
                // adding or removing items here does not change AttendancesList.
                AttendancesToDisplay = new ObservableCollection<AttendanceToDisplay>(AttendancesList);
                ListStatus = new ObservableCollection<ItemToCheck>();
                ListTypes = new ObservableCollection<ItemToCheck>();

                // The bounds are seeded from the first item, and an empty list throws here, which
                // lands in the catch. OriginalDate must be exactly "yyyy-MM-dd" and TimeCheckIn
                // exactly "HH:mm". Only the first five characters of TimeCheckOut are used, so
                // "17:45:00" reads as 17:45.
                DateTime maxDate = DateTime.ParseExact(AttendancesList[0].OriginalDate, "yyyy-MM-dd", null);
                DateTime minDate = DateTime.ParseExact(AttendancesList[0].OriginalDate, "yyyy-MM-dd", null);
                DateTime maxHour = DateTime.ParseExact(AttendancesList[0].TimeCheckOut.Substring(0, 5), "HH:mm", null);
                DateTime minHour = DateTime.ParseExact(AttendancesList[0].TimeCheckIn, "HH:mm", null);

                foreach (AttendanceToDisplay Attendance in AttendancesList)
                {
                    // Each bound is widened whenever the current item lies outside it. For
                    // example, check-ins of 08:30, 07:50 and 09:00 leave minHour at 07:50.
                    if (maxDate < DateTime.ParseExact(Attendance.OriginalDate, "yyyy-MM-dd", null))
                    {
                        maxDate = DateTime.ParseExact(Attendance.OriginalDate, "yyyy-MM-dd", null);
                    }

                    if (minDate > DateTime.ParseExact(Attendance.OriginalDate, "yyyy-MM-dd", null))
                    {
                        minDate = DateTime.ParseExact(Attendance.OriginalDate, "yyyy-MM-dd", null);
                    }

                    if (maxHour < DateTime.ParseExact(Attendance.TimeCheckOut.Substring(0, 5), "HH:mm", null))
                    {
                        maxHour = DateTime.ParseExact(Attendance.TimeCheckOut.Substring(0, 5), "HH:mm", null);
                    }

                    if (minHour > DateTime.ParseExact(Attendance.TimeCheckIn, "HH:mm", null))
                    {
                        minHour = DateTime.ParseExact(Attendance.TimeCheckIn, "HH:mm", null);
                    }

                    // Linear search for an entry with this StatusName, using case-sensitive
                    // string.Equals. New names are appended, so the list keeps the order in which
                    // names first appear.
                    bool flag = false;
                    foreach (var status in ListStatus)
                    {
                        if (status.Name.Equals(Attendance.StatusName))
                        {
                            flag = true;
                            break;
                        }
                    }
                    if (flag == false)
                    {
                        ListStatus.Add(new ItemToCheck()
                        {
                            Name = Attendance.StatusName,
                            IsChecked = false
                        });
                    }

                    // Same distinct-name collection as for statuses, applied to TypeName.
                    flag = false;
                    foreach (var type in ListTypes)
                    {
                        if (type.Name.Equals(Attendance.TypeName))
                        {
                            flag = true;
                            break;
                        }
                    }
                    if (flag == false)
                    {
                        ListTypes.Add(new ItemToCheck()
                        {
                            Name = Attendance.TypeName,
                            IsChecked = false
                        });
                    }
                }

                // Picker bounds are set first, then the selected values, so the popups open with
                // the full range selected.
                MinDate = minDate;
                MaxDate = maxDate;

                // FromDate is set while ToDate still holds default(DateTime), so DisplayErrorDates
                // briefly turns true. Setting ToDate on the next line clears it again.
                FromDate = minDate;
                ToDate = maxDate;

                MinHour = minHour;
                MaxHour = maxHour;

                FromHour = minHour;
                ToHour = maxHour;

                // The filter starts at the full bounds with empty status and type lists, so a pass
                // at this point would keep every item.
                Filter = new FilterAttendances()
                {
                    status = new List<string>(),
                    types = new List<string>(),
                    maxDate = MaxDate,
                    minDate = MinDate,
                    maxHour = MaxHour,
                    minHour = MinHour
                };
                IsReady = true;
            }
            catch (Exception ex)
            {
                // Reports the exception to App Center, shows a generic error alert and navigates
                // back one level.
                Crashes.TrackError(ex, await SendDataToAppCenter());
                await App.Current.MainPage.DisplayAlert(AppResources.Ok, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);

                await Shell.Current.GoToAsync("..");
            }
            finally
            {
                // Runs on both paths, so the count label and loading dialog always settle. If
                // loading failed before AttendancesToDisplay was set, the count shows 0.
                AttendancesCount = $"{AppResources.Count}: {AttendancesToDisplay?.Count() ?? 0}";

                // Keeps the loading dialog up for one second before hiding it, on both the success
                // and failure paths.
                await Task.Delay(1000);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Reads both lists from SecureStorage. A missing or empty value, or any exception, marks
        /// the attempt as failed.
        /// </summary>
        private async Task DeserializeAttendances()
        {
            bool error = false;

            try
            {
                string jsonString = await SecureStorage.GetAsync("AttendancesResponseJson_ToSearchAttendances");

                // An empty value counts as a failure, but reading continues with the second key.
                if (!string.IsNullOrEmpty(jsonString))
                {
                    AllAttendancesResponse = JsonConvert.DeserializeObject<List<Attendance>>(jsonString);
                }
                else
                {
                    error = true;
                }

                string jsonStringList = await SecureStorage.GetAsync("AttendancesListJson_ToSearchAttendances");

                if (!string.IsNullOrEmpty(jsonStringList))
                {
                    AttendancesList = JsonConvert.DeserializeObject<List<AttendanceToDisplay>>(jsonStringList);
                }
                else
                {
                    error = true;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                error = true;
            }
            finally
            {
                // The keys are deleted only when both reads succeed. A failed attempt leaves them
                // in storage.
                if (!error)
                {
                    SecureStorage.Remove("AttendancesResponseJson_ToSearchAttendances");
                    SecureStorage.Remove("AttendancesListJson_ToSearchAttendances");
                }
                else
                {
                    // On failure the user is alerted and sent back. In these cases at least one
                    // list is left null, so LoadInfo returns early.
                    await App.Current.MainPage.DisplayAlert(AppResources.Error, "Major Failure, please try again in a moment or contact support! 'support@company.example'", AppResources.Ok);
                    await Shell.Current.GoToAsync("..");
                }
            }
        }

        /// <summary>
        /// Only attendances with IsRegisteredManually set open the editor. Other taps do nothing.
        /// </summary>
        private async void PerformAttendanceTapped(AttendanceToDisplay attendance)
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;

            if (attendance.IsRegisteredManually == true)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(150);

                // The display item lacks the full record, so the matching Attendance is looked up
                // by Id in AllAttendancesResponse.
                Attendance at = AllAttendancesResponse.Where(a => a.Id == attendance.Id).FirstOrDefault();

                if (at != null)
                {
                    // The record travels as JSON inside the route's query string, after passing
                    // through the base-class ReplaceSpecialCharactersToSerialize.
                    string selectedAttendance = JsonConvert.SerializeObject(at);
                    selectedAttendance = ReplaceSpecialCharactersToSerialize(selectedAttendance);
                    await Shell.Current.GoToAsync($"EditAttendance?SelectedAttendanceJson=" + selectedAttendance);
                }
                else
                {
                    // The loading dialog is hidden here only on this branch.
                    await App.Current.MainPage.DisplayAlert(AppResources.Error, $"Something is wrong with the selected attendance, please contact support", AppResources.Ok);
                    UserDialogs.Instance.HideLoading();
                }
            }
        }

        /// <summary>
        /// Re-evaluates every item in AttendancesList against Filter and adds or removes it in
        /// AttendancesToDisplay. Checks run in the order date, hours, status, type, and once one
        /// fails the later ones are skipped.
        /// </summary>
        private async Task ApplyFilters()
        {
            try
            {
                foreach (AttendanceToDisplay attendance in AttendancesList)
                {
                    bool flag = true;

                    // The date range is inclusive, so an item dated exactly minDate or maxDate
                    // passes.
                    if (Filter.maxDate < DateTime.ParseExact(attendance.OriginalDate, "yyyy-MM-dd", null) || Filter.minDate > DateTime.ParseExact(attendance.OriginalDate, "yyyy-MM-dd", null))
                    {
                        flag = false;
                    }

                    if (flag)
                    {
                        // An attendance passes only if it lies wholly inside the hour window. For
                        // example, with a window of 08:00–17:00, a check-in at 07:45 fails, while
                        // a check-in at 09:00 with a check-out of "16:30:00" passes.
                        if (Filter.maxHour < DateTime.ParseExact(attendance.TimeCheckOut.Substring(0, 5), "HH:mm", null) || Filter.minHour > DateTime.ParseExact(attendance.TimeCheckIn, "HH:mm", null))
                        {
                            flag = false;
                        }
                    }

                    if (flag)
                    {
                        // An empty status list means every status passes.
                        if (Filter.status.Count > 0)
                        {
                            if (!Filter.status.Contains(attendance.StatusName))
                            {
                                flag = false;
                            }
                        }
                    }

                    if (flag)
                    {
                        // An empty types list means every type passes.
                        if (Filter.types.Count > 0)
                        {
                            if (!Filter.types.Contains(attendance.TypeName))
                            {
                                flag = false;
                            }
                        }
                    }

                    if (flag)
                    {
                        // Items here are the same instances as in AttendancesList, so Contains
                        // finds items already shown and nothing is added twice. Items that come
                        // back are appended at the end rather than returned to their former
                        // position.
                        if (!AttendancesToDisplay.Contains(attendance))
                        {
                            AttendancesToDisplay.Add(attendance);
                        }
                    }
                    else
                    {
                        if (AttendancesToDisplay.Contains(attendance))
                        {
                            AttendancesToDisplay.Remove(attendance);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                await App.Current.MainPage.DisplayAlert(AppResources.Ok, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);

                await Shell.Current.GoToAsync("..");
            }
            finally
            {
                // Refreshes the count label, then hides the loading dialog after 300 ms.
                AttendancesCount = $"{AppResources.Count}: {AttendancesToDisplay.Count()}";
                await Task.Delay(300);
                UserDialogs.Instance.HideLoading();
            }
        }


        private async void PerformCleanFilters()
        {
            // Nothing happens unless the header shows the clear-filters icon.
            if (HeadIconName.Equals("ic_cleanFilter.png"))
            {
                if (GetBusyStatus() == BusyStatus.Busy) return;
                // The assignment sets the base Title to the loading text and also passes that text
                // to ShowLoading.
                UserDialogs.Instance.ShowLoading(Title = AppResources.Loading);
                await Task.Delay(150);

                // Emptying the collection first lets ApplyFilters re-add every item in
                // AttendancesList order, which undoes any reordering from earlier passes.
                AttendancesToDisplay.Clear();

                //Date
                Filter.maxDate = ToDate = MaxDate;
                // Chained assignments reset both the picker values and Filter to the full bounds.
                // With FromDate back at MinDate, the setter also clears DisplayErrorDates.
                Filter.minDate = FromDate = MinDate;

                //Hours
                Filter.minHour = FromHour = MinHour;
                Filter.maxHour = ToHour = MaxHour;

                //Types
                Filter.types.Clear();
                // Unchecking the entries keeps the popups in step with the cleared Filter.types
                // list.
                foreach (var type in ListTypes)
                {
                    if (type.IsChecked)
                    {
                        type.IsChecked = false;
                    }
                }
                //Status
                Filter.status.Clear();
                // Unchecking the entries keeps the status popup in step with the cleared
                // Filter.status list.
                foreach (var status in ListStatus)
                {
                    if (status.IsChecked)
                    {
                        status.IsChecked = false;
                    }
                }

                HeadIconName = "vacio.png";

                // White backgrounds mark the four filter buttons as inactive. The setters also
                // switch their text back to BlueTeltarex.
                Status_BackGroundColor = Type_BackGroundColor = Hours_BackGroundColor = Date_BackGroundColor = Color.White;

                // With all bounds at full range and no status or type restriction, this pass
                // restores every attendance.
                await ApplyFilters();
            }
        }

        /// <summary>
        /// Copies the checked statuses into Filter.status, adding new names and removing unchecked
        /// ones, then marks the button active and refilters.
        /// </summary>
        private async void PerformApply_Status()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;
            if (ListStatus.Any(s => s.IsChecked))
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(300);
                foreach (var s in ListStatus)
                {
                    if (s.IsChecked)
                    {
                        if (!Filter.status.Contains(s.Name))
                        {
                            Filter.status.Add(s.Name);
                        }
                    }
                    else
                    {
                        if (Filter.status.Contains(s.Name))
                        {
                            Filter.status.Remove(s.Name);
                        }
                    }
                }

                if (HeadIconName.Equals("vacio.png"))
                {
                    HeadIconName = "ic_cleanFilter.png";
                }
                Status_BackGroundColor = BlueTeltarex;
                await ApplyFilters();
            }
            else
            {
                // With nothing checked, the status filter is dropped. The header returns to the
                // no-filter icon only if the other three buttons are inactive as well.
                if (HeadIconName.Equals("ic_cleanFilter.png"))
                {
                    if (Type_BackGroundColor == Color.White && Hours_BackGroundColor == Color.White && Date_BackGroundColor == Color.White)
                    {
                        HeadIconName = "vacio.png";
                    }
                }
                // A pass runs only when a status restriction existed. This branch shows no loading
                // dialog before ApplyFilters.
                if (Filter.status.Count > 0)
                {
                    Filter.status.Clear();
                    Status_BackGroundColor = Color.White;
                    await ApplyFilters();
                }
            }
            // The popup closes on every non-busy path, checked or not.
            Pop_Status = false;
        }

        /// <summary>
        /// Same flow as PerformApply_Status, applied to ListTypes and Filter.types.
        /// </summary>
        private async void PerformAppy_Types()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;
            if (ListTypes.Any(t => t.IsChecked))
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(300);

                foreach (var t in ListTypes)
                {
                    if (t.IsChecked)
                    {
                        if (!Filter.types.Contains(t.Name))
                        {
                            Filter.types.Add(t.Name);
                        }
                    }
                    else
                    {
                        if (Filter.types.Contains(t.Name))
                        {
                            Filter.types.Remove(t.Name);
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
                // With no type checked, the header icon is reset only if status, hours and date
                // are all inactive too.
                if (HeadIconName.Equals("ic_cleanFilter.png"))
                {
                    if (Status_BackGroundColor == Color.White && Hours_BackGroundColor == Color.White && Date_BackGroundColor == Color.White)
                    {
                        HeadIconName = "vacio.png";
                    }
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

        /// <summary>
        /// Applies on every non-busy call. FromHour and ToHour become the window even if unchanged,
        /// and the hours button is then marked active.
        /// </summary>
        private async void PerformApply_Hours()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(300);

            Filter.minHour = FromHour;
            Filter.maxHour = ToHour;

            if (HeadIconName.Equals("vacio.png"))
            {
                HeadIconName = "ic_cleanFilter.png";
            }
            await ApplyFilters();
            Hours_BackGroundColor = BlueTeltarex;
            Pop_Hours = false;
        }

        /// <summary>
        /// While DisplayErrorDates is true, nothing happens and the popup stays open so the user
        /// can correct the range.
        /// </summary>
        private async void PerformApply_Dates()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;
            if (!DisplayErrorDates)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(300);

                // The picked dates are copied into Filter, which ApplyFilters compares against
                // each item's parsed OriginalDate.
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

        /// <summary>
        /// Each Search command only opens its popup. Filtering happens when the matching Apply
        /// command runs.
        /// </summary>
        private void PerformSearchStatus()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;
            Pop_Status = true;
        }

        private void PerformSearchType()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;
            Pop_Types = true;
        }

        private void PerformSearchHours()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;
            Pop_Hours = true;
        }


        private void PerformSearchDate()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;
            Pop_Date = true;
        }

        /// <summary>
        /// Close commands hide the popup without touching Filter. Checked entries and picker values
        /// stay as the user left them and take effect on the next Apply.
        /// </summary>
        private void PerformClosePop_Status()
        {
            Pop_Status = false;

        }

        private void PerformClosePop_Types()
        {
            Pop_Types = false;

        }
        private void PerformClosePop_Hours()
        {
            Pop_Hours = false;

        }
        private void PerformClosePop_Date()
        {
            Pop_Date = false;

        }
    }
}
