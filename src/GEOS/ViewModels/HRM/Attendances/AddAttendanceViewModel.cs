/*
 * View model for a page that records an employee's attendance. Shell navigation hands it a JSON
 * list of work types, and decoding that list builds the work-type picker and loads the shifts. The
 * date and hour setters and shift selection keep the ErrorDates and ErrorHours flags current, and
 * CheckRequierements reads them along with type, shift and location rules when Save runs. A valid
 * save either posts one attendance, or, for a multi-day range on a shift that is not a night
 * shift, opens a popup listing the days, while SendMultiAttendaces posts one record per day. An
 * optional location switch takes a GPS fix, turns away mocked or imprecise fixes, and
 * reverse-geocodes the fix into the address and coordinate fields sent with each attendance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Models.HRM;
using GEOS.Models.HRM.Attendances;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using GEOS.Views.HRM.Attendances;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.HRM.Attendances
{
    /// <summary>
    /// Shell assigns WorkTypesJson from the query parameter of the same name during navigation, and
    /// that assignment starts all of the page's loading.
    /// </summary>
    [QueryProperty(nameof(WorkTypesJson), nameof(WorkTypesJson))]
    public class AddAttendanceViewModel : BaseViewModel
    {
        #region Attributes

        /// <summary>
        /// Holds the JSON text after unescaping and character replacement, which is the exact text
        /// that was deserialized.
        /// </summary>
        private string _workTypesJson;
        private readonly APIServices api;
        /// <summary>
        /// Set only by the single-attendance post, and read in that post's finally block to decide
        /// whether to show success and navigate back.
        /// </summary>
        private GenericResponse PostAttendanceResponse;
        /// <summary>
        /// All shifts from the API, fetched once per instance by LoadInfo. CheckNightShift looks up
        /// the selected shift's type here, so it must be loaded before a shift is selected.
        /// </summary>
        ShiftsResponse AllShiftsResponse;
        /// <summary>
        /// A new source is created for each GetLocation call, and its token is passed to the
        /// geolocation request.
        /// </summary>
        CancellationTokenSource cts;
        /// <summary>
        /// Cached after the first SecureStorage read in CheckRequierements, so later saves skip the
        /// storage lookup.
        /// </summary>
        private string JobCode = string.Empty;

        #endregion

        #region Properties

        public string WorkTypesJson
        {
            get => _workTypesJson;
            set
            {
                // Any failure in unescaping, replacement or deserialization is only reported to
                // crash tracking, which leaves WorkTypesResponse unchanged and skips LoadInfo.
                try
                {
                    // A null value is unescaped as an empty string, so it never reaches
                    // UnescapeDataString as null.
                    _workTypesJson = Uri.UnescapeDataString(value ?? string.Empty);
                    _workTypesJson = ReplaceSpecialCharactersToDeserialize(_workTypesJson);
                    WorkTypesResponse = JsonConvert.DeserializeObject<Enumerated>(_workTypesJson);

                    // LoadInfo is async void, so this try only covers the part of LoadInfo that
                    // runs before its first await.
                    LoadInfo();
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
        }
        /// <summary>
        /// The current culture's short date pattern, read once at construction.
        /// </summary>
        public string FormatDate { get; set; }

        #endregion

        #region Constructor
        /// <summary>
        /// The order of the assignments below matters because each setter compares its value
        /// against the partner value that has already been set.
        /// </summary>
        public AddAttendanceViewModel()
        {
            FormatDate = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;

            api = new APIServices();

            // Dates Ant Hours inicialitation
            DateIn = DateTime.Now.Date;
            // DateIn was set first, while DateOut was still DateTime.MinValue, so ErrorDates
            // became true. Setting DateOut to the same date here makes Compare return 0 and clears
            // the flag again.
            DateOut = DateTime.Now.Date;
            // HourOut is still DateTime.MinValue at this point, so the HourIn setter skips the
            // comparison. The HourOut assignment on the next line runs the check instead.
            HourIn = DateTime.Now;
            HourOut = DateTime.Now;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Runs on every appearance. It refreshes the impersonation label from Preferences and then
        /// runs the two ID lookups one after the other.
        /// </summary>
        public async void OnAppearing()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }
            await GetIDEmployee();
            await GetUserID();
        }
        /// <summary>
        /// Builds the work-type list in the language chosen by Get2LettersISO, restores the last
        /// chosen type, then loads all shifts and the user's shifts once, and finally hides the
        /// loading dialog.
        /// </summary>
        private async void LoadInfo()
        {
            // Must run before the loop, because every entry is indexed by TwoLetterISO.
            Get2LettersISO();
            WorkTypesList = new ObservableCollection<EnumeratedItem>();

            foreach (var item in WorkTypesResponse.Values)
            {
                WorkTypesList.Add(new EnumeratedItem
                {
                    Id = item.Id,
                    ImagePath = item.HtmlColor,
                    Namel18N = item.NameI18N[TwoLetterISO]
                });
            }

            // The id was saved by the WorkTypeSelected setter. 0 is the default and means no saved
            // choice. An id that is no longer in the list leaves the selection null.
            int prefTypeID = Preferences.Get("WorkTypeID", 0);
            if (prefTypeID != 0)
            {
                WorkTypeSelected = WorkTypesList.FirstOrDefault(w => w.Id == prefTypeID);
            }

            // Guards the fetch so that shifts are requested only while AllShiftsResponse is still
            // null.
            if (AllShiftsResponse == null)
            {
                try
                {
                    AllShiftsResponse = await api.GetShifts();

                    // The user's shifts are fetched only after all shifts have loaded, and only if
                    // they are not already present.
                    if (UserShifts == null)
                    {
                        UserShifts = await GetShiftsUser();
                    }
                }
                catch (Exception e)
                {
                    // After a failure AllShiftsResponse or UserShifts stays null, so the finally
                    // block below leaves IsReady false and the shift picker unconfigured.
                    PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, e);
                    await PopupNavigation.Instance.PushAsync(popUpNoConnection, true);
                    var crashLogParameters = await SendDataToAppCenter();
                    Crashes.TrackError(e, crashLogParameters);
                }
                finally
                {
                    // Runs whether or not an exception occurred, but configures the picker only
                    // when both lists loaded.
                    if (AllShiftsResponse != null && UserShifts != null)
                    {
                        // With exactly one user shift the picker is locked and that shift is
                        // selected. Assigning SelectedShift runs CheckNightShift through its
                        // setter, so IsNightShift is already set before any save.
                        if (UserShifts.Count == 1)
                        {
                            ShiftBoxDropDownEnable = false;
                            SelectedShift = UserShifts[0];
                        }
                        else
                        {
                            ShiftBoxDropDownEnable = true;
                        }

                        // IsReady turns true only on the path where both shift lists loaded.
                        IsReady = true;

                        await Task.Delay(150);
                    }
                }
            }
            // Reached on every path, including when shifts were already loaded and nothing else
            // was fetched.
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Validates the form, then picks a path: a non-night-shift range of several days goes to a
        /// confirmation popup, and everything else posts one attendance.
        /// </summary>
        private async void PerformSaveButton()
        {

            // A Busy status ends the call before any validation or sending.
            if (GetBusyStatus() == BusyStatus.Busy)
                return;


            if (await CheckRequierements())
            {
                // Example: from the 3rd to the 5th of a month on a day shift takes this branch.
                // The same range on a night shift instead posts a single record that checks in on
                // the 3rd and checks out on the 5th.
                if (DateIn < DateOut && !IsNightShift)
                {
                    // The date loop below compares DayOfYear values, which are only ordered within
                    // one calendar year, so ranges that cross a year are turned away with an
                    // alert.
                    if (DateIn.Year == DateOut.Year)
                    {
                        // Example: the 3rd to the 5th of a month yields three short-date strings,
                        // formatted in the current culture.
                        List<string> listDates = new List<string>();

                        //ADD DATES INTO A LIST, BASED ON INTERVAL
                        for (var dt = DateIn; dt.DayOfYear <= DateOut.DayOfYear; dt = dt.AddDays(1))
                        {
                            listDates.Add(dt.ToShortDateString());
                            // With DateOut on 31 December, the next AddDays would give 1 January
                            // with DayOfYear 1. That value is still no greater than
                            // DateOut.DayOfYear, so without this break the loop would keep
                            // running.
                            if (dt.Day == 31 && dt.Month == 12)
                            {
                                break;
                            }
                        }

                        // navigate to pop up
                        PopUpAddMultiAttendances popUpAttendances = new PopUpAddMultiAttendances(this, listDates);
                        // The popup receives this view model together with the date strings.
                        // Sending itself happens in SendMultiAttendaces, which rebuilds the same
                        // sequence of days.
                        await PopupNavigation.Instance.PushAsync(popUpAttendances, true);
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert
                            (AppResources.Alert, AppResources.NotAllowRegisterBetweenDiffYears, AppResources.Ok);
                    }
                }
                else
                {
                    // Handles a same-day range, or any range on a night shift, as a single record.
                    UserDialogs.Instance.ShowLoading(AppResources.Sending);

                    //Delay to see the loading page
                    await Task.Delay(50);

                    try
                    {
                        // Check-in uses DateIn and check-out uses DateOut, so a night shift can
                        // end on a later day. All dates and times are formatted with the invariant
                        // culture so the server receives fixed formats.
                        AttendanceModelToSend newAttendance = new AttendanceModelToSend()
                        {
                            CheckInDate = DateIn.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                            CheckInTime = HourIn.ToString("HH:mm", CultureInfo.InvariantCulture),

                            CheckOutDate = DateOut.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                            CheckOutTime = HourOut.ToString("HH:mm", CultureInfo.InvariantCulture),

                            TypeId = WorkTypeSelected.Id,
                            ShiftId = SelectedShift.Id,

                            CreationDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                            CreatorId = UserID,

                            Latitude = Latitude,
                            Longitude = Longitude
                        };

                        //API
                        PostAttendanceResponse = await api.PostNewAttendance(newAttendance, IDEmployee);
                    }
                    catch (Exception e)
                    {
                        // On failure, PostAttendanceResponse keeps whatever value it already had.
                        PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, e);
                        await PopupNavigation.Instance.PushAsync(popUpNoConnection, true);
                        var crashLogParameters = await SendDataToAppCenter();
                        Crashes.TrackError(e, crashLogParameters);
                    }
                    finally
                    {
                        UserDialogs.Instance.HideLoading();

                        // A non-null response shows success and returns to the previous page, and
                        // otherwise the page stays open.
                        if (PostAttendanceResponse != null)
                        {
                            await Application.Current.MainPage.DisplayAlert
                                        (AppResources.Success, AppResources.AttendanceADDSucess, AppResources.Ok);

                            await Shell.Current.GoToAsync("..");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs every check without stopping early, so the type, shift, date and hour errors all
        /// appear at once. It returns false if any check failed.
        /// </summary>
        private async Task<bool> CheckRequierements()
        {
            bool success = true;

            // Read from storage only while the field is still empty.
            if (string.IsNullOrEmpty(JobCode))
            {
                JobCode = await SecureStorage.GetAsync("JobCode");
            }

            // Location is required only for these two exact job codes. The comparison is ordinal
            // and case-sensitive.
            bool isLocationMandatory = JobCode.Equals("JD7P3SPR") ||
                                       JobCode.Equals("JD7P3SPL");

            // Check if the WorkType is selected
            if (WorkTypeSelected == null)
            {
                Error_NoType = true;
                success = false;
            }

            // Error_NoType and Error_NoShift are cleared again by the selection setters once the
            // user chooses a value.
            if (SelectedShift == null)
            {
                Error_NoShift = true;
                success = false;
            }

            // Check if the start date is bigger than the end date
            if (ErrorDates)
            {
                // ErrorDates is kept current by the DateIn and DateOut setters, so this only reads
                // the flag.
                await Application.Current.MainPage.DisplayAlert
                    (AppResources.Alert, AppResources.FixDatesRange, AppResources.Ok);
                success = false;
            }

            // Check if the hourout is diferent than the hourin
            if (HourOut.Subtract(HourIn) == TimeSpan.Zero || ErrorHours)
            {
                // Example: 09:00 in and 09:00 out gives a zero span, which counts as an hour error
                // even though neither hour setter flagged it.
                success = false;
                // Turns the error flag on for the zero-span case, so the user also gets the error
                // indication.
                if (!ErrorHours)
                {
                    ErrorHours = true;
                }
            }

            // Location mandatory
            if (isLocationMandatory && !LocationVisible)
            {
                // LocationVisible becomes true only after GetLocation has resolved a placemark.
                await Application.Current.MainPage.DisplayAlert("",
                                                             AppResources.LocationIsMandatory, 
                                                             AppResources.Ok);

                success = false;
            }

            return success;
        }

        /// <summary>
        /// Builds one record per day in DateIn..DateOut. Each record checks in and out on the same
        /// day, using HourIn and HourOut. The records are posted one at a time, sending stops at
        /// the first failure, and the page navigates back on every path after the busy check.
        /// </summary>
        public async Task SendMultiAttendaces()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            UserDialogs.Instance.ShowLoading(AppResources.Sending);

            //Delay to see the loading page
            await Task.Delay(50);

            // The loop below repeats the day sequence from PerformSaveButton, including the 31
            // December stop.
            List<AttendanceModelToSend> MultiAttendance = new List<AttendanceModelToSend>();

            for (var dt = DateIn; dt.DayOfYear <= DateOut.DayOfYear; dt = dt.AddDays(1))
            {
                MultiAttendance.Add(new AttendanceModelToSend
                {
                    CheckInDate = dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                    CheckInTime = HourIn.ToString("HH:mm", CultureInfo.InvariantCulture),

                    CheckOutDate = dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                    CheckOutTime = HourOut.ToString("HH:mm", CultureInfo.InvariantCulture),

                    TypeId = WorkTypeSelected.Id,
                    ShiftId = SelectedShift.Id,

                    CreationDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                    CreatorId = UserID,

                    Latitude = Latitude,
                    Longitude = Longitude
                });

                // Same stop as in PerformSaveButton, which keeps the DayOfYear loop from wrapping
                // into January.
                if (dt.Day == 31 && dt.Month == 12)
                {
                    break;
                }
            }

            // Example: for three days where the second post returns null, the first record is
            // stored, the third is never sent, and the error alert is shown.
            bool success = true;
            foreach (var item in MultiAttendance)
            {
                try
                {
                    //API
                    if (await api.PostNewAttendance(item, IDEmployee) == null)
                    {
                        // A null response counts as a failure and stops any further posts.
                        success = false;
                        break;
                    }
                }
                catch (Exception e)
                {
                    // An exception also stops sending, after the no-connection popup and crash
                    // tracking.
                    PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, e);
                    await PopupNavigation.Instance.PushAsync(popUpNoConnection, true);
                    var crashLogParameters = await SendDataToAppCenter();
                    Crashes.TrackError(e, crashLogParameters);
                    success = false;
                    break;
                }
            }

            UserDialogs.Instance.HideLoading();

            // ALERT
            if (success)
            {
                await Application.Current.MainPage.DisplayAlert
                    (AppResources.Success, AppResources.AttendancesADDSucess, AppResources.Ok);
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert
                    (AppResources.Error, AppResources.AttendancesErrorSending, AppResources.Ok);
            }

            // The page closes on success and on failure alike.
            await Shell.Current.GoToAsync("..");
        }

        /// <summary>
        /// Called from the SelectedShift setter. It looks up the selected shift among all shifts,
        /// sets IsNightShift when the shift's type id is 1713, and brings ErrorHours into line with
        /// that result.
        /// </summary>
        private async void CheckNightShift()
        {
            Models.HRM.Attendances.Shift shiftSelected = AllShiftsResponse.Shifts.FirstOrDefault(s => s.Id == SelectedShift.Id);

            if (shiftSelected != null)
            {
                // Depends on AllShiftsResponse having loaded and SelectedShift being non-null.
                IsNightShift = shiftSelected.Type.Id == 1713;

                if (IsNightShift)
                {
                    // A night shift may end earlier in the clock than it starts, so an earlier
                    // hour error is cleared.
                    if (ErrorHours)
                    {
                        ErrorHours = false;
                    }
                }
                else
                {
                    // For other shifts an out-hour before the in-hour is flagged again. A flag
                    // that is already set is not cleared here, because the hour setters handle
                    // clearing.
                    if (HourIn > HourOut)
                    {
                        ErrorHours = true;
                    }
                }
            }
            else
            {
                // Reached when the selected shift's id is missing from AllShiftsResponse.
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Error occurred getting shift data, please contact support!", AppResources.Ok);
            }
        }

        /// <summary>
        /// Called when the location switch turns on. It reads the location immediately if GPS is
        /// on, and otherwise offers to open the device settings.
        /// </summary>
        public async void CheckLocationService()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;

            // The platform service is resolved through DependencyService as a global instance.
            var locationService = DependencyService.Get<IGpsDependencyService>(DependencyFetchTarget.GlobalInstance);

            if (!locationService.IsGpsEnable())
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    Message = AppResources.LocationService_Ask,
                    OkText = AppResources.Ok,
                    CancelText = AppResources.Cancel,
                    Title = AppResources.LocationSettings,
                    OnAction = (confirmed) =>
                    {
                        if (confirmed)
                        {
                            locationService.OpenSettings();
                            // Turning the switch off runs its setter, which clears every location
                            // field. The user then has to switch it on again after enabling GPS.
                            // Cancelling changes nothing.
                            SwitcherLocation = false;
                        }
                    }
                });
            }
            else
            {
                await GetLocation();
            }
        }

        /// <summary>
        /// Requests a high-accuracy fix, checks it, and reverse-geocodes it into the address and
        /// coordinate properties. Any failure turns the location switch off, and that clears the
        /// fields.
        /// </summary>
        public async Task GetLocation()
        {
            UserDialogs.Instance.ShowLoading(AppResources.GettingLocation);
            //Delay to see the loading page
            await Task.Delay(50);

            bool success = true;

            try
            {
                // Uses the best accuracy with a 25-second timeout for the fix.
                var request = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(25));
                cts = new CancellationTokenSource();
                var location = await Geolocation.GetLocationAsync(request, cts.Token);

                if (location != null)
                {
                    // A fix from a mock provider is logged to analytics with the user id and time,
                    // and is then turned away.
                    if (location.IsFromMockProvider)
                    {
                        await GetUserID();
                        //Analytics
                        Analytics.TrackEvent("Attempting to cheat at localization",
                                             new Dictionary<string, string> {
                                                 {"User ID / Date", $"{UserID} / Date: {DateTime.Now:yyyy-MM-dd HH:mm}" },
                                             });

                        await Application.Current.MainPage.DisplayAlert(AppResources.Alert,
                                                                        AppResources.FakeLocationAlert,
                                                                        AppResources.Ok);

                        SwitcherLocation = false;
                    }
                    else if (location.Accuracy > 300)
                    {
                        // Accuracy is in meters, so fixes less precise than 300 m are logged and
                        // turned away.
                        await GetUserID();
                        //Analytics
                        Analytics.TrackEvent("Low Accuracy in Attendance´s location",
                                             new Dictionary<string, string> {
                                                 {"User ID / Date", $"{UserID} / Date: {DateTime.Now:yyyy-MM-dd HH:mm}" },
                                             });

                        await Application.Current.MainPage.DisplayAlert(AppResources.Alert,
                                                                        AppResources.LowAccuracy_Location,
                                                                        AppResources.Ok);

                        SwitcherLocation = false;
                    }
                    else
                    {
                        // Only the first placemark returned by reverse geocoding is used.
                        var place = (await Geocoding.GetPlacemarksAsync(location))?.FirstOrDefault();

                        if (place != null)
                        {
                            // Each part is added only when present. Example: with parts T, S, P,
                            // L, SA and A all present, Address becomes "T, S\nP - L (SA)\nA".
                            Address = "";
                            if (!string.IsNullOrEmpty(place.Thoroughfare))
                            {
                                Address = Address + place.Thoroughfare + ", ";
                            }
                            if (!string.IsNullOrEmpty(place.SubThoroughfare))
                            {
                                Address = Address + place.SubThoroughfare + "\n";
                            }
                            if (!string.IsNullOrEmpty(place.PostalCode))
                            {
                                Address = Address + place.PostalCode + " - ";
                            }
                            if (!string.IsNullOrEmpty(place.Locality))
                            {
                                Address += place.Locality;
                            }
                            if (!string.IsNullOrEmpty(place.SubAdminArea))
                            {
                                Address = Address + " (" + place.SubAdminArea + ")";
                            }
                            if (!string.IsNullOrEmpty(place.AdminArea))
                            {
                                Address = Address + "\n" + place.AdminArea;
                            }
                            Country = place.CountryName;
                            PostalCode = place.PostalCode;
                            // The coordinates are stored as strings using the current culture's
                            // number format, and are sent in that form with the attendance.
                            Latitude = location.Latitude.ToString();
                            Longitude = location.Longitude.ToString();
                            // Setting this to true is what satisfies the mandatory-location check
                            // in CheckRequierements.
                            LocationVisible = true;
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("",
                                                                            AppResources.LocationIsNull,
                                                                            AppResources.Ok);

                            SwitcherLocation = false;
                        }
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("",
                                                                    AppResources.LocationIsNull,
                                                                    AppResources.Ok);

                    // Here the switch is turned off by the finally block rather than directly.
                    success = false;
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Handle not supported on device exception
                var crashLogParameters = await SendDataToAppCenter();
                Crashes.TrackError(fnsEx, crashLogParameters);
                await Application.Current.MainPage.DisplayAlert(AppResources.Error,
                                                                AppResources.Error_TryAgainOrContactSupport,
                                                                AppResources.Ok);
                success = false;
            }
            catch (FeatureNotEnabledException fneEx)
            {
                // Handle not enabled on device exception
                var crashLogParameters = await SendDataToAppCenter();
                Crashes.TrackError(fneEx, crashLogParameters);
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert,
                                                                AppResources.PermissionExceptions,
                                                                AppResources.Ok);
                success = false;
            }
            catch (PermissionException pEx)
            {
                // Handle permission exception
                var crashLogParameters = await SendDataToAppCenter();
                Crashes.TrackError(pEx, crashLogParameters);
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert,
                                                                AppResources.PermissionExceptions,
                                                                AppResources.Ok);

                success = false;
            }
            catch (Exception ex)
            {
                // Unable to get location
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert(AppResources.Error,
                                                                AppResources.Error_TryAgainOrContactSupport,
                                                                AppResources.Ok);
                success = false;
            }
            finally
            {
                UserDialogs.Instance.HideLoading();

                // Paths that have already turned the switch off leave success true, so the switch
                // is never reset twice.
                if (!success)
                {
                    SwitcherLocation = false;
                }
            }
        }

        /// <summary>
        /// Opens the map only when address, country and both coordinates are present, and asks the
        /// user first.
        /// </summary>
        private void PerformOpenMap()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;

            if (!string.IsNullOrEmpty(Address) && !string.IsNullOrEmpty(Country)
                && !string.IsNullOrEmpty(Longitude) && !string.IsNullOrEmpty(Latitude))
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    Message = AppResources.Expenses_OpenLocation,
                    OkText = AppResources.Yes,
                    CancelText = AppResources.No,
                    OnAction = (confirmed) =>
                    {
                        if (confirmed)
                        {
                            ShowMap();
                        }
                    }
                });
            }
            else
            {
                // The returned task is not awaited, so the method returns while the alert is still
                // showing.
                Application.Current.MainPage.DisplayAlert(AppResources.Error,
                                                         "An error occurred with the location information. If the error persists, please contact support.",
                                                         AppResources.Ok);
            }
        }

        /// <summary>
        /// Opens the device maps app through Xamarin.Essentials for a placemark built from the
        /// stored fields. The full multi-line Address is used as the street.
        /// </summary>
        private async void ShowMap()
        {
            var placemark = new Placemark
            {
                CountryName = Country,
                Thoroughfare = Address,
                PostalCode = PostalCode
            };

            try
            {
                await placemark.OpenMapsAsync();
            }
            catch (Exception ex)
            {
                var crashLogParameters = await SendDataToAppCenter();
                Crashes.TrackError(ex, crashLogParameters);
                await Application.Current.MainPage.DisplayAlert(AppResources.Error,
                                                                "Error connecting with map service, try again. If persists, please contact support. 'support@company.example'",
                                                                AppResources.Ok);
            }
        }
        #endregion

        #region ValidationProperties

        /// <summary>
        /// Sets TwoLetterISO to the app's current language, or to "en" when the first work type has
        /// no name in that language.
        /// </summary>
        private void Get2LettersISO()
        {
            TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;

            if (WorkTypesResponse != null)
            {
                // Only the first work type is checked. Example: with the culture set to "de" and
                // no "de" key on that entry, every item is named with "en".
                if (!WorkTypesResponse.Values[0].NameI18N.ContainsKey(TwoLetterISO))
                {
                    TwoLetterISO = "en";
                }
            }
        }


        private List<ShiftClass> _userShifts;
        public List<ShiftClass> UserShifts
        {
            get => _userShifts;
            set
            {
                // The list is assigned by LoadInfo and read there to choose between auto-selecting
                // a shift and unlocking the picker.
                SetProperty(ref _userShifts, value, nameof(UserShifts));
            }
        }

        private ShiftClass _selectedShift;
        /// <summary>
        /// A non-null selection runs CheckNightShift and clears the missing-shift error.
        /// </summary>
        public ShiftClass SelectedShift
        {
            get => _selectedShift;
            set
            {
                SetProperty(ref _selectedShift, value, nameof(SelectedShift));

                if (value != null)
                {
                    // Runs after the field is stored, so CheckNightShift sees the new shift.
                    CheckNightShift();
                }

                if (Error_NoShift)
                    Error_NoShift = false;
            }
        }

        /// <summary>
        /// The deserialized work types from WorkTypesJson, which are the source for WorkTypesList
        /// and for the language fallback.
        /// </summary>
        Enumerated WorkTypesResponse;

        private ObservableCollection<EnumeratedItem> _workTypesList;
        public ObservableCollection<EnumeratedItem> WorkTypesList
        {
            get => _workTypesList;
            set
            {
                SetProperty(ref _workTypesList, value, nameof(WorkTypesList));
            }
        }

        private EnumeratedItem _workTypeSelected;
        /// <summary>
        /// A non-null selection is saved to Preferences so LoadInfo can restore it next time, and
        /// it also clears the missing-type error.
        /// </summary>
        public EnumeratedItem WorkTypeSelected
        {
            get => _workTypeSelected;
            set
            {
                SetProperty(ref _workTypeSelected, value, nameof(WorkTypeSelected));

                if (value != null)
                {
                    Preferences.Set("WorkTypeID", value.Id);
                }

                if (Error_NoType)
                    Error_NoType = false;
            }
        }

        private bool _isReady;
        public bool IsReady
        {
            get => _isReady;
            set
            {
                // Turned true only by LoadInfo, once both shift lists have loaded.
                SetProperty(ref _isReady, value, nameof(IsReady));
            }
        }

        private DateTime _dateIn;
        /// <summary>
        /// Sets ErrorDates when the start date is later than DateOut, and clears it otherwise.
        /// </summary>
        public DateTime DateIn
        {
            get => _dateIn;
            set
            {
                SetProperty(ref _dateIn, value, nameof(DateIn));

                // Compare Start date with End Date
                if (DateTime.Compare(value, DateOut) > 0)
                {
                    // Example: with DateIn on the 6th and DateOut on the 5th, Compare returns 1,
                    // so the range is flagged.
                    ErrorDates = true;
                }
                else
                {
                    if (ErrorDates)
                        ErrorDates = false;
                }
            }
        }

        private DateTime _hourIn;
        /// <summary>
        /// Flags ErrorHours when the in-hour is later than HourOut on a shift that is not a night
        /// shift. The comparison is skipped while either value is still DateTime.MinValue.
        /// </summary>
        public DateTime HourIn
        {
            get => _hourIn;
            set
            {
                SetProperty(ref _hourIn, value, nameof(HourIn));

                if (value != DateTime.MinValue)
                {
                    if (HourOut != DateTime.MinValue)
                    {
                        // Example: 18:00 in and 08:00 out on a day shift sets ErrorHours. The same
                        // values on a night shift clear it. The comparison uses the whole
                        // DateTime, date included.
                        if (value > HourOut && !IsNightShift)
                        {
                            ErrorHours = true;
                        }
                        else
                        {
                            if (ErrorHours)
                                ErrorHours = false;
                        }
                    }
                }
            }
        }

        private DateTime _dateOut;
        /// <summary>
        /// Mirrors the DateIn setter, so whichever date changes last decides the flag.
        /// </summary>
        public DateTime DateOut
        {
            get => _dateOut;
            set
            {
                SetProperty(ref _dateOut, value, nameof(DateOut));

                // Compare Start date with End Date
                if (DateTime.Compare(value, DateIn) < 0)
                {
                    //set true that says: Finish date is before the start date
                    ErrorDates = true;
                }
                else
                {
                    if (ErrorDates)
                        ErrorDates = false;
                }
            }
        }

        private bool _errorDates;
        /// <summary>
        /// Read by CheckRequierements, and written only by the two date setters.
        /// </summary>
        public bool ErrorDates
        {
            get => _errorDates;
            set
            {
                SetProperty(ref _errorDates, value, nameof(ErrorDates));
            }
        }

        private DateTime _hourOut;
        /// <summary>
        /// Mirrors the HourIn check, with HourOut as the new value.
        /// </summary>
        public DateTime HourOut
        {
            get => _hourOut;
            set
            {
                SetProperty(ref _hourOut, value, nameof(HourOut));

                if (value != DateTime.MinValue)
                {
                    if (HourIn != DateTime.MinValue)
                    {
                        if (HourIn > value && !IsNightShift)
                        {
                            ErrorHours = true;

                        }
                        else
                        {
                            if (ErrorHours)
                                ErrorHours = false;
                        }
                    }
                }
            }
        }

        private bool _error_NoType;
        /// <summary>
        /// Set by CheckRequierements when no work type is chosen, and cleared by the
        /// WorkTypeSelected setter.
        /// </summary>
        public bool Error_NoType
        {
            get => _error_NoType;
            set
            {
                SetProperty(ref _error_NoType, value, nameof(Error_NoType));
            }
        }

        private bool _error_NoShift;
        /// <summary>
        /// Set by CheckRequierements when no shift is chosen, and cleared by the SelectedShift
        /// setter.
        /// </summary>
        public bool Error_NoShift
        {
            get => _error_NoShift;
            set
            {
                SetProperty(ref _error_NoShift, value, nameof(Error_NoShift));
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Created once, on first access.
        /// </summary>
        Command saveButton;
        public ICommand SaveButton => saveButton ??
            (saveButton = new Command(PerformSaveButton));
        #endregion

        #region Attributes
        private bool _switcherLocation;
        bool _locationVisible;
        Command openMap;

        private string _address;
        private string _latitude;
        private string _longitude;
        private string _country;
        private string _postalCode;

        private bool _errorHours;
        private bool _shiftBoxDropDownEnable;
        private bool _isNightShift;
        #endregion

        #region Properties
        /// <summary>
        /// Switching on starts the GPS check and location lookup. Switching off hides the location
        /// and empties every location field, including when GetLocation turns it off after a
        /// failure.
        /// </summary>
        public bool SwitcherLocation
        {
            get { return _switcherLocation; }
            set
            {
                SetProperty(ref _switcherLocation, value, nameof(SwitcherLocation));
                if (value)
                {
                    // CheckLocationService is async void, so the setter returns before the
                    // location has been read.
                    CheckLocationService();
                }
                else
                {
                    LocationVisible = false;
                    Address = "";
                    Longitude = "";
                    Latitude = "";
                    Country = "";
                    PostalCode = "";
                }
            }
        }
        public bool LocationVisible
        {
            get { return _locationVisible; }
            set
            {
                SetProperty(ref _locationVisible, value, nameof(LocationVisible));
            }
        }
        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        public ICommand OpenMap
        {
            get
            {
                return openMap = openMap ?? new Command(PerformOpenMap);
            }
        }
        /// <summary>
        /// A multi-line address built by GetLocation, and emptied when the switch turns off.
        /// </summary>
        public string Address
        {
            get { return _address; }
            set
            {
                SetProperty(ref _address, value, nameof(Address));
            }
        }
        public string Latitude
        {
            get { return _latitude; }
            set
            {
                SetProperty(ref _latitude, value, nameof(Latitude));
            }
        }
        public string Longitude
        {
            get { return _longitude; }
            set
            {
                SetProperty(ref _longitude, value, nameof(Longitude));
            }
        }
        public string Country
        {
            get { return _country; }
            set
            {
                SetProperty(ref _country, value, nameof(Country));
            }
        }
        public string PostalCode
        {
            get { return _postalCode; }
            set
            {
                SetProperty(ref _postalCode, value, nameof(PostalCode));
            }
        }
        /// <summary>
        /// Written by the hour setters, by CheckNightShift and by the zero-span check in
        /// CheckRequierements.
        /// </summary>
        public bool ErrorHours
        {
            get => _errorHours;
            set
            {
                SetProperty(ref _errorHours, value, nameof(ErrorHours));
            }
        }

        /// <summary>
        /// False only when the user has exactly one shift, which LoadInfo then selects
        /// automatically.
        /// </summary>
        public bool ShiftBoxDropDownEnable
        {
            get => _shiftBoxDropDownEnable;
            set
            {
                SetProperty(ref _shiftBoxDropDownEnable, value, nameof(ShiftBoxDropDownEnable));
            }
        }
        /// <summary>
        /// Set by CheckNightShift. The hour setters read it to allow an out-hour earlier than the
        /// in-hour, and PerformSaveButton reads it to send a multi-day range as a single record.
        /// </summary>
        public bool IsNightShift
        {
            get => _isNightShift;
            set
            {
                SetProperty(ref _isNightShift, value, nameof(IsNightShift));
            }
        }
        #endregion

    }
}
