/*
 * Drives the page that edits or deletes one attendance record. Shell navigation sets
 * SelectedAttendanceJson, whose setter decodes the record and starts BuildPage. BuildPage loads
 * work types and shifts, fills the pickers and seeds the date and hour properties from the record.
 * As the user edits, the date and hour setters and CheckNightShift keep ErrorDates, ErrorHours and
 * IsNightShift up to date. PerformSaveButton stops while those flags or its other checks fail, and
 * sends only when CheckDifferences finds a change. A successful save or delete removes a
 * SearchAttendancesPage beneath this page before navigating back.
 */
using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Models.HRM;
using GEOS.Models.HRM.Attendances;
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
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GEOS.ViewModels.HRM.Attendances {
    [QueryProperty(nameof(SelectedAttendanceJson), nameof(SelectedAttendanceJson))]
    public class EditAttendanceViewModel : BaseViewModel {

        private string _selectedAttendanceJson;
        public string SelectedAttendanceJson {
            get { return _selectedAttendanceJson; }
            set {
                try {
                    // The query value arrives URI-escaped, and a null value becomes an empty
                    // string first. If unescaping or deserializing throws, the error is only
                    // reported to App Center, SelectedAttendance keeps its previous value and
                    // BuildPage is not started.
                    _selectedAttendanceJson = Uri.UnescapeDataString(value ?? string.Empty);
                    _selectedAttendanceJson = ReplaceSpecialCharactersToDeserialize(_selectedAttendanceJson);
                    SelectedAttendance = JsonConvert.DeserializeObject<Attendance>(_selectedAttendanceJson);
                    BuildPage();
                } catch (Exception ex) { Crashes.TrackError(ex); }
            }
        }

        private readonly APIServices api;
        public string FormatDate { get; set; }

        /// <summary>
        /// Kept after BuildPage so that CheckNightShift can look up the selected shift's type
        /// later. WorkTypes is also read by Get2LettersISO.
        /// </summary>
        private ShiftsResponse AllShiftsResponse;
        private EnumeratedResponse WorkTypes;
        /// <summary>
        /// Stays null unless EditAttendance returns a result. Only a non-null value lets the save
        /// flow leave the page.
        /// </summary>
        private GenericResponse PutAttendanceResponse;

        #region Bindings ==========

        private Attendance _selectedAttendance;
        public Attendance SelectedAttendance {
            get { return _selectedAttendance; }
            set { SetProperty(ref _selectedAttendance, value); }
        }

        private ObservableCollection<EnumeratedItem> _workTypesList;
        public ObservableCollection<EnumeratedItem> WorkTypesList {
            get { return _workTypesList; }
            set { SetProperty(ref _workTypesList, value); }
        }

        private EnumeratedItem _workTypeSelected;
        public EnumeratedItem WorkTypeSelected {
            get { return _workTypeSelected; }
            set { SetProperty(ref _workTypeSelected, value); }
        }

        private bool _isReady;
        public bool IsReady {
            get { return _isReady; }
            set { SetProperty(ref _isReady, value); }
        }

        private List<ShiftClass> _userShifts;
        public List<ShiftClass> UserShifts {
            get { return _userShifts; }
            set { SetProperty(ref _userShifts, value); }
        }

        private ShiftClass _selectedShift;
        public ShiftClass SelectedShift {
            get { return _selectedShift; }
            set {
                SetProperty(ref _selectedShift, value);
                // Only a non-null shift is checked, so IsNightShift keeps its last value when the
                // selection is cleared.
                if (value != null) {
                    CheckNightShift();
                }
            }
        }

        private DateTime _dateIn;
        public DateTime DateIn {
            get { return _dateIn; }
            set {
                SetProperty(ref _dateIn, value);
                DateTime dateOut = DateOut;
                // BuildPage sets DateIn before DateOut, so on first load DateOut is still default
                // here and ErrorDates briefly turns true. The DateOut assignment then clears it
                // when DateOut is not earlier than DateIn.
                if (DateTime.Compare(value, dateOut) > 0) { ErrorDates = true; } else { if (ErrorDates) ErrorDates = false; }
            }
        }

        private DateTime _hourIn;
        public DateTime HourIn {
            get { return _hourIn; }
            set {
                SetProperty(ref _hourIn, value);
                // Times parsed with "HH:mm" all carry the same date, so only the time of day is
                // compared, and only once both values are set. Example: 22:00 in and 06:00 out
                // sets ErrorHours unless IsNightShift is true.
                if (value != default && HourOut != default) {
                    if (value > HourOut && !IsNightShift) { ErrorHours = true; } else { if (ErrorHours) ErrorHours = false; }
                }
            }
        }

        private DateTime _dateOut;
        public DateTime DateOut {
            get { return _dateOut; }
            set {
                SetProperty(ref _dateOut, value);
                // Same test as the DateIn setter from the other side, so whichever date changes,
                // ErrorDates ends true exactly when DateOut is before DateIn.
                if (DateTime.Compare(value, DateIn) < 0) { ErrorDates = true; } else { if (ErrorDates) ErrorDates = false; }
            }
        }

        private DateTime _hourOut;
        public DateTime HourOut {
            get { return _hourOut; }
            set {
                SetProperty(ref _hourOut, value);
                if (value != default && HourIn != default) {
                    // Same rule as HourIn: an out time earlier than the in time is an error only
                    // for a non-night shift.
                    if (HourIn > value && !IsNightShift) { ErrorHours = true; } else { if (ErrorHours) ErrorHours = false; }
                }
            }
        }

        private bool _errorDates;
        public bool ErrorDates {
            get { return _errorDates; }
            set { SetProperty(ref _errorDates, value); }
        }

        Command saveButton;
        /// <summary>
        /// Each command is created on first access and reused afterwards.
        /// </summary>
        public ICommand SaveButton => saveButton ??= new Command(PerformSaveButton);
        Command deleteButton;
        public ICommand DeleteButton => deleteButton ??= new Command(PerformDeleteButton);

        private bool _errorHours;
        public bool ErrorHours {
            get { return _errorHours; }
            set { SetProperty(ref _errorHours, value); }
        }

        private bool _isNightShift;
        public bool IsNightShift {
            get { return _isNightShift; }
            set { SetProperty(ref _isNightShift, value); }
        }

        #endregion

        public EditAttendanceViewModel() {
            // Exposes the current culture's short date pattern, read once at construction.
            FormatDate = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            api = new APIServices();
        }

        /// <summary>
        /// Reads impersonation state from Preferences to build the "identified as" label, then
        /// awaits GetUserID. UserID is later sent as ModifierId when saving.
        /// </summary>
        public async void OnAppearing() {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate) { ImpersonateUser = $"{AppResources.IdentifiedAs} {Preferences.Get("ImpersonateUser", "")}"; }

            await GetUserID();
        }

        public void RemovePageInStack() {
            // Checks the page just beneath this one (Count - 2). If it is a SearchAttendancesPage
            // it is removed, so the later ".." navigation skips it. The stack needs at least two
            // pages, otherwise the index is -1.
            int index = Shell.Current.Navigation.NavigationStack.Count - 2;
            System.Type typeOfPage = typeof(SearchAttendancesPage);
            if (Shell.Current.Navigation.NavigationStack[index].GetType() == typeOfPage) {
                var currentPage = Shell.Current.Navigation.NavigationStack[index];
                Shell.Current.Navigation.RemovePage(currentPage);
            }
        }


        private async void BuildPage() {
            try {
                // Enumeration id 33 supplies the work types. If either call throws, its field
                // keeps its old value (null on first load), and the finally block then navigates
                // back.
                WorkTypes = await api.GetEnumerated(33);
                AllShiftsResponse = await api.GetShifts();
            } catch (Exception ex) {
                await PopupNavigation.Instance.PushAsync(new PopUpNoConnection(null, null, ex), true);
                Crashes.TrackError(ex, await SendDataToAppCenter());
                UserDialogs.Instance.HideLoading();
            } finally {
                // Both responses must have entries, otherwise the page leaves with "..".
                // Enumerated must also hold at least one element for index 0 to be valid.
                if (AllShiftsResponse != null && AllShiftsResponse.Shifts.Count > 0 && WorkTypes != null && WorkTypes.Enumerated[0].Values.Count > 0) {
                    if (SelectedAttendance != null) {
                        // Must run before the list is built, since each item's name is read with
                        // TwoLetterISO as the key.
                        Get2LettersISO();

                        WorkTypesList = new ObservableCollection<EnumeratedItem>();
                        foreach (var item in WorkTypes.Enumerated[0].Values) {
                            WorkTypesList.Add(new EnumeratedItem() { Id = item.Id, ImagePath = item.HtmlColor, Namel18N = item.NameI18N[TwoLetterISO] });
                        }
                        // Single throws unless exactly one work type has the record's type Id.
                        WorkTypeSelected = WorkTypesList.Single(w => w.Id == SelectedAttendance.Type.Id);

                        // User shifts are fetched only once per view model. If the record's shift
                        // is not among them, SelectedShift stays null and saving is refused later.
                        if (UserShifts == null) {
                            UserShifts = await GetShiftsUser();
                            if (UserShifts.Count > 0) {
                                SelectedShift = UserShifts.FirstOrDefault(s => s.Id == SelectedAttendance.Shift.Id);
                            }
                        }

                        // The shift is selected before the hours are assigned, so CheckNightShift
                        // has already set IsNightShift when the HourIn and HourOut setters test
                        // it.
                        DateIn = DateTime.ParseExact(SelectedAttendance.CheckInDate, "yyyy-MM-dd", null);
                        DateOut = DateTime.ParseExact(SelectedAttendance.CheckOutDate, "yyyy-MM-dd", null);
                        HourIn = DateTime.ParseExact(SelectedAttendance.CheckInTime, "HH:mm", null);
                        HourOut = DateTime.ParseExact(SelectedAttendance.CheckOutTime, "HH:mm", null);
                        IsReady = true;
                        await Task.Delay(150);
                        UserDialogs.Instance.HideLoading();
                    } else {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                    }
                } else {
                    await Shell.Current.GoToAsync("..");
                }
            }
        }

        private async void PerformSaveButton() {
            // When GetBusyStatus returns Busy, the save is ignored.
            if (GetBusyStatus() == BusyStatus.Busy) return;

            if (ErrorDates) { await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.FixDatesRange, AppResources.Ok); return; }
            // The attendance's shift may no longer be among the user's shifts, so none is selected.
            if (SelectedShift == null) { await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.NoShift_selectionError, AppResources.Ok); return; }
            // A non-night shift must start and end on the same date. Example: DateIn on the 3rd
            // and DateOut on the 4th shows the single-day alert for a day shift, while a night
            // shift passes.
            if (!IsNightShift && DateIn < DateOut) { await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.Attendance_OnlyEditSingleDay, AppResources.Ok); return; }
            // Invalid hours, or equal in and out times, stop the save without a message. Example:
            // 08:00 to 08:00 gives TimeSpan.Zero.
            if (ErrorHours || HourOut.Subtract(HourIn) == TimeSpan.Zero) return;
            // Only a record that differs from the loaded one is sent; otherwise the NoChanges
            // alert is shown.
            if (CheckDifferences()) {
                UserDialogs.Instance.ShowLoading(AppResources.Editing);
                await Task.Delay(50);
                try {
                    // Dates and times use the invariant culture and the same patterns BuildPage
                    // parsed them with, so the device locale does not change the sent strings.
                    // ModificationDate is the device's local time.
                    AttendanceModelToSend attendancetoSend = new AttendanceModelToSend() {
                        CheckInDate = DateIn.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                        CheckInTime = HourIn.ToString("HH:mm", CultureInfo.InvariantCulture),
                        CheckOutDate = DateOut.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                        CheckOutTime = HourOut.ToString("HH:mm", CultureInfo.InvariantCulture),
                        TypeId = WorkTypeSelected.Id,
                        ShiftId = SelectedShift.Id,
                        ModificationDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                        ModifierId = UserID
                    };
                    PutAttendanceResponse = await api.EditAttendance(attendancetoSend, SelectedAttendance.Id);
                } catch (Exception ex) {
                    await PopupNavigation.Instance.PushAsync(new PopUpNoConnection(null, null, ex), true);
                    Crashes.TrackError(ex, await SendDataToAppCenter());
                } finally {
                    UserDialogs.Instance.HideLoading();
                    // On a first attempt that throws, the field is still null, so only the
                    // no-connection popup appears and the page stays open.
                    if (PutAttendanceResponse != null) {
                        RemovePageInStack();
                        await Application.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.AttendanceEDITSucess, AppResources.Ok);
                        await Shell.Current.GoToAsync("..");
                    }
                }
            } else {
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.NoChanges, AppResources.Ok);
            }
        }

        private bool CheckDifferences() {
            // Re-parses the record's original strings and compares each editable value against
            // them; any single difference returns true.
            if (SelectedAttendance.Type.Id != WorkTypeSelected.Id
                || SelectedAttendance.Shift.Id != SelectedShift.Id
                || DateIn != DateTime.ParseExact(SelectedAttendance.CheckInDate, "yyyy-MM-dd", null)
                || DateOut != DateTime.ParseExact(SelectedAttendance.CheckOutDate, "yyyy-MM-dd", null)
                || HourIn != DateTime.ParseExact(SelectedAttendance.CheckInTime, "HH:mm", null)
                || HourOut != DateTime.ParseExact(SelectedAttendance.CheckOutTime, "HH:mm", null)
                ) { return true; } else { return false; }
        }

        private async void CheckNightShift() {
            // Uses the full shift list loaded by BuildPage to find the selected shift's type. A
            // shift counts as night when its type Id is 1713.
            Shift selectedShift = AllShiftsResponse.Shifts.FirstOrDefault(s => s.Id == SelectedShift.Id);
            if (selectedShift != null) {
                IsNightShift = selectedShift.Type.Id == 1713;
                if (IsNightShift) {
                    // A night shift clears ErrorHours. A day shift only sets it when HourIn is
                    // later than HourOut and never clears it here; clearing is left to the hour
                    // setters.
                    if (ErrorHours) { ErrorHours = false; }
                } else {
                    if (HourIn > HourOut) ErrorHours = true;
                }
            } else {
                // A selected shift missing from the full list shows this alert and leaves
                // IsNightShift unchanged.
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Error occurred getting shift data, please contact support!", AppResources.Ok);
            }
        }

        private void PerformDeleteButton() {
            // A tap while busy is ignored, and deletion runs only after the user confirms in the
            // dialog.
            if (GetBusyStatus() == BusyStatus.Busy) return;
            UserDialogs.Instance.Confirm(new ConfirmConfig() {
                Message = AppResources.DeleteAttendance,
                OkText = AppResources.Yes,
                CancelText = AppResources.No,
                Title = AppResources.Delete,
                OnAction = (bool confirmed) => {
                    if (confirmed) DeleteAttendance();
                }
            });
        }

        /// <summary>
        /// The loading overlay is hidden in both cases. On success the page leaves after the
        /// alert.
        /// </summary>
        private async void DeleteAttendance() {
            UserDialogs.Instance.ShowLoading(AppResources.Deleting);
            // success stays false if DeleteAttendance throws, so in that case the finally block
            // only hides the overlay.
            bool success = false;
            try {
                success = await api.DeleteAttendance(SelectedAttendance.Id);
            } catch (Exception ex) {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                await PopupNavigation.Instance.PushAsync(new PopUpNoConnection(null, null, ex), true);
            } finally {
                if (success) {
                    UserDialogs.Instance.HideLoading();
                    RemovePageInStack();
                    await Application.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.AttendanceDeletedSuccess, AppResources.Ok);
                    await Shell.Current.GoToAsync("..");
                } else {
                    UserDialogs.Instance.HideLoading();
                }
            }
        }

        private void Get2LettersISO() {
            // Only the first work type's translations are checked for the culture's language. When
            // it is missing there, "en" is used as the key for every item.
            TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;
            if (WorkTypes != null) {
                if (!WorkTypes.Enumerated[0].Values[0].NameI18N.ContainsKey(TwoLetterISO)) {
                    TwoLetterISO = "en";
                }
            }
        }
    }
}
