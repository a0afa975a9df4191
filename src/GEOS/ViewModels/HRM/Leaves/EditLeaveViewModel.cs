/*
 * View model for editing one existing leave request and deleting it. Shell navigation hands the
 * leave over as JSON through LeaveJson, whose setter fills SelectedLeave and starts LoadLeave;
 * LoadLeave fetches leave types and the user's shifts and then copies the leave into the bound
 * form properties. Saving checks status, date order and shift, asks CheckDifferences whether
 * anything changed against SelectedLeave, and sends a LeaveModelToEdit through EditLeave. Deleting
 * asks for confirmation and calls DeleteLeave. After either succeeds, RemovePageInStack drops a
 * SearchLeavesPage under this page before navigating back; attachments are limited to one PDF held
 * in AttachmentsList[0].
 */
using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Models.HRM;
using GEOS.Models.HRM.Leaves;
using GEOS.Services;
using GEOS.Views;
using GEOS.Views.HRM.Leaves;
using GEOS.ViewModels.Common;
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

namespace GEOS.ViewModels.HRM.Leaves
{
    /// <summary>
    /// Binds the Shell query parameter named LeaveJson to the LeaveJson property, so its setter
    /// runs when this page is navigated to with that parameter.
    /// </summary>
    [QueryProperty(nameof(LeaveJson), nameof(LeaveJson))]
    public class EditLeaveViewModel : Common.BaseViewModel
    {
        string _leaveJson;
        APIServices api;

        /// <summary>
        /// Result of GetEnumerated(32); only its first enumerated group is ever read, both for the
        /// type list and for the language check in Get2LettersISO.
        /// </summary>
        EnumeratedResponse LeaveTypes;
        /// <summary>
        /// Set by a successful EditLeave call; the finally block of PerformSaveButton reads a
        /// non-null value as success.
        /// </summary>
        GenericResponse PutResponse;

        // Properties
        bool _isReady;
        /// <summary>
        /// Dates and hours are held apart. The hour fields are parsed from "HH:mm" only, so just
        /// their time of day carries meaning.
        /// </summary>
        DateTime _dateIn, _hourIn, _dateOut, _hourOut;
        Command saveButton;
        ObservableCollection<EnumeratedItem> _leavesTypesList;
        EnumeratedItem _leaveTypeSelected;
        string _remarks;
        Command addAttachment;
        string _labelYesNo;
        bool _isAllDayEvent, _hourVisible;
        ObservableCollection<AttachmentITEM> _attachmentsList;
        bool _errorDates;

        /// <summary>
        /// The leave as received, never changed afterwards; it is the baseline for CheckDifferences
        /// and the attachment rules when saving. It stays null if deserialization gives nothing.
        /// </summary>
        Models.HRM.Leaves.Leave SelectedLeave = null;
        Command deleteButton;

        List<ShiftClass> _userShifts;
        ShiftClass _selectedShift;
        bool _shiftBoxDropDownEnable;
        bool _error_NoShift;

        public string LeaveJson
        {
            get { return _leaveJson; }
            set
            {
                try
                {
                    // A null value becomes an empty string, and the query value is URL-decoded
                    // before any JSON handling.
                    _leaveJson = Uri.UnescapeDataString(value ?? string.Empty);
                    _leaveJson = ReplaceSpecialCharactersToDeserialize(_leaveJson);
                    // An empty string deserializes to null, and LoadLeave then shows the error
                    // alert and navigates back. A malformed string throws instead and is only
                    // reported to crash tracking, so LoadLeave is not called.
                    SelectedLeave = JsonConvert.DeserializeObject<Models.HRM.Leaves.Leave>(_leaveJson);

                    // LoadLeave is async void, so the setter returns before loading finishes, and
                    // exceptions raised after its first await are not caught by this try.
                    LoadLeave();
                }
                catch (Exception ex)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                }
            }
        }

        public string FormatDate { get; set; }
        /// <summary>
        /// IsReady stays false until LoadLeave has filled the form. RemoveAttachment is built here,
        /// while the other commands are created lazily on first access.
        /// </summary>
        public EditLeaveViewModel()
        {
            api = new APIServices();

            IsReady = false;

            FormatDate = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;

            LeavesTypesList = new ObservableCollection<EnumeratedItem>();
            AttachmentsList = new ObservableCollection<AttachmentITEM>();

            RemoveAttachment = new Command(PerformRemoveAttachment);
        }

        /// <summary>
        /// Builds the impersonation label from preferences, then awaits GetIDEmployee and GetUserID
        /// in that order; UserID is later sent as ModifierId on save.
        /// </summary>
        public async void OnAppearing()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate == true)
            {
                ImpersonateUser = Resources.AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }

            await GetIDEmployee();
            await GetUserID();

        }

        /// <summary>
        /// Looks at the page just below the top of the navigation stack and removes it if it is a
        /// SearchLeavesPage, so the following GoToAsync("..") goes past it. Example: stack [Main,
        /// Search, Edit] gives index 1, Search is removed, leaving [Main, Edit].
        /// </summary>
        public void RemovePageInStack()
        {
            var index = Shell.Current.Navigation.NavigationStack.Count - 2;
            var type = typeof(SearchLeavesPage);

            if (Shell.Current.Navigation.NavigationStack[index].GetType() == type)
            {
                var Page = Shell.Current.Navigation.NavigationStack[index];
                Shell.Current.Navigation.RemovePage(Page);
            }
        }

        private async void LoadLeave()
        {
            if (SelectedLeave != null)
            {
                try
                {
                    // A failure here still runs the finally block; with LeaveTypes null it
                    // navigates back instead of filling the form.
                    LeaveTypes = await api.GetEnumerated(32);

                    // Don't load the list again if if already exits.
                    if (UserShifts == null)
                        UserShifts = await GetShiftsUser();
                }
                catch (Exception ex)
                {
                    // Shows the no-connection popup, then logs the exception together with the
                    // data returned by SendDataToAppCenter.
                    PopUpNoConnection nocon = new PopUpNoConnection(null, null, ex);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(nocon);

                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, await SendDataToAppCenter());
                }
                finally
                {
                    if (LeaveTypes != null)
                    {
                        Get2LettersISO();

                        List<EnumeratedItem> helper = new List<EnumeratedItem>();
                        // Only the first enumerated group is read. A value with no name for
                        // TwoLetterISO takes its English name, else its first one.
                        foreach (var item in LeaveTypes.Enumerated[0].Values)
                        {
                            // The type's HtmlColor is carried in ImagePath.
                            helper.Add(new EnumeratedItem
                            {
                                Id = item.Id,
                                ImagePath = item.HtmlColor,
                                Namel18N = item.NameI18N.ContainsKey(TwoLetterISO) ? item.NameI18N[TwoLetterISO] : item.NameI18N.ContainsKey("en") ? item.NameI18N["en"] : item.NameI18N.Values.FirstOrDefault(),
                            });
                        }

                        // Set the selected Shift.
                        if (UserShifts != null && SelectedLeave.Shift != null)
                        {
                            // Check if there are more than 1 object to not enable the dropdown.
                            ShiftBoxDropDownEnable = !(UserShifts.Count == 1);

                            // FirstOrDefault leaves SelectedShift null when the leave's shift is
                            // not among the user's shifts; saving then stops and sets
                            // Error_NoShift.
                            SelectedShift = UserShifts.FirstOrDefault(s => s.Id == SelectedLeave.Shift.Id);
                        }

                        // Types are listed sorted by their display name.
                        LeavesTypesList = new ObservableCollection<EnumeratedItem>(helper.OrderBy(t => t.Namel18N));
                        // Single throws if the leave's type is missing from the list or appears
                        // twice. This runs inside finally, so the catch above does not handle it.
                        LeaveTypeSelected = LeavesTypesList.Single(l => l.Id == SelectedLeave.Type.Id);

                        Remarks = SelectedLeave.Remarks;
                        // DateIn is set while DateOut is still default, so its setter briefly sets
                        // ErrorDates; setting DateOut next clears it again because DateOut is not
                        // before DateIn.
                        DateIn = DateTime.ParseExact(SelectedLeave.StartDate, "yyyy-MM-dd", null);
                        DateOut = DateTime.ParseExact(SelectedLeave.EndDate, "yyyy-MM-dd", null);
                        // Also sets LabelYesNo and HourVisible through the property setter.
                        IsAllDayEvent = SelectedLeave.AllDayEvent;
                        HourIn = DateTime.ParseExact(SelectedLeave.StartTime, "HH:mm", null);
                        HourOut = DateTime.ParseExact(SelectedLeave.EndTime, "HH:mm", null);

                        // An existing attachment is known only by its file name; FilePath is left
                        // unset.
                        if (!string.IsNullOrEmpty(SelectedLeave.Attachment))
                            AttachmentsList.Add(new AttachmentITEM { FileName = SelectedLeave.Attachment });

                        IsReady = true;
                    }
                    else
                    {
                        await Shell.Current.GoToAsync("..");
                    }

                    await Task.Delay(150); // just to animate "Loading..."

                    // Hides the loading dialog on the success path and on the failure path alike.
                    UserDialogs.Instance.HideLoading();
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(Resources.AppResources.Error, "Some error occurred trying to load the Leave... please contact support!", Resources.AppResources.Ok);
                await Shell.Current.GoToAsync("..");
            }
        }

        /// <summary>
        /// Checks run in order and the first failing one stops the save: approved status, then
        /// ErrorDates, then a missing shift, then the no-changes check.
        /// </summary>
        private async void PerformSaveButton()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            if (SelectedLeave.Status.Id == 1619)//If leave is Approveded, notify
            {
                await Application.Current.MainPage.DisplayAlert(Resources.AppResources.Alert, Resources.AppResources.CannotEditLeaves_ApprovedStatus, Resources.AppResources.Ok);
            }
            else if (ErrorDates)
            {
                await Application.Current.MainPage.DisplayAlert(Resources.AppResources.Alert, Resources.AppResources.FixDatesRange, Resources.AppResources.Ok);
            }

            else if (SelectedShift == null)
            {
                // Shows the missing-shift error; the SelectedShift setter clears it once a shift
                // is chosen.
                Error_NoShift = true;
            }

            else if (await CheckDifferences())
            {
                UserDialogs.Instance.ShowLoading(Resources.AppResources.Editing);
                await Task.Delay(100);//Just to be able to see the UserDialogs animation

                try
                {
                    LeaveModelToEdit Model = new LeaveModelToEdit();

                    // If the original had a file and the list is empty, the file fields are sent
                    // as null. A new file, or one whose name differs from the original, sends the
                    // list's path and name. When the list holds the original name, neither field
                    // is assigned here.
                    if (!string.IsNullOrEmpty(SelectedLeave.Attachment) && AttachmentsList.Count == 0)
                    {
                        Model.FilePath = null;
                        Model.FileName = null;
                    }
                    else if (string.IsNullOrEmpty(SelectedLeave.Attachment) && AttachmentsList.Count > 0 || (AttachmentsList.Count > 0 && !SelectedLeave.Attachment.Equals(AttachmentsList[0].FileName)))
                    {
                        Model.FilePath = AttachmentsList[0].FilePath;
                        Model.FileName = AttachmentsList[0].FileName;
                    }

                    // Invariant culture keeps the wire format independent of the device culture,
                    // matching the patterns used for parsing in LoadLeave.
                    Model.StartDate = DateIn.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    Model.EndDate = DateOut.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

                    if (IsAllDayEvent)
                    {
                        // All-day leaves send fixed bounds, and HourIn/HourOut are ignored.
                        Model.StartTime = "00:01";
                        Model.EndTime = "23:59";
                    }
                    else
                    {
                        Model.StartTime = HourIn.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                        Model.EndTime = HourOut.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    Model.TypeId = LeaveTypeSelected.Id;
                    Model.ShiftId = SelectedShift.Id;
                    Model.Remarks = Remarks;
                    // Stamped with the device's local time.
                    Model.ModificationDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                    Model.ModifierId = UserID;

                    PutResponse = await api.EditLeave(Model, SelectedLeave.Id);

                }
                catch (Exception ex)
                {
                    // The finally block still runs; PutResponse was not set by this call.
                    PopUpNoConnection nocon = new PopUpNoConnection(null, null, ex);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(nocon);

                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, await SendDataToAppCenter());
                }
                finally
                {
                    // The loading dialog is hidden before any alert, whether the request succeeded
                    // or not.
                    UserDialogs.Instance.HideLoading();

                    if (PutResponse != null)
                    {
                        // Drops the search page first, so going back lands below it.
                        RemovePageInStack();

                        await Application.Current.MainPage.DisplayAlert(Resources.AppResources.Success, Resources.AppResources.LeaveEDITSuccess, Resources.AppResources.Ok);

                        UserDialogs.Instance.ShowLoading(Resources.AppResources.Loading);
                        await Task.Delay(100);//Just to be able to see the UserDialogs animation

                        //Go to rest of App
                        await Shell.Current.GoToAsync("..");
                    }
                }
            }
            else
            {
                // Also reached after CheckDifferences has shown its attachment-removal message, so
                // the user then sees both alerts.
                await Application.Current.MainPage.DisplayAlert(Resources.AppResources.Alert, Resources.AppResources.NoChanges, Resources.AppResources.Ok);
            }
        }

        /// <summary>
        /// Returns true when any edited field differs from SelectedLeave. Removing the original
        /// attachment with nothing else in its place is refused here: a message is shown and false
        /// is returned.
        /// </summary>
        private async Task<bool> CheckDifferences()
        {
            if (!string.IsNullOrEmpty(SelectedLeave.Attachment) && AttachmentsList.Count == 0)
            {
                await Application.Current.MainPage.DisplayAlert("", Resources.AppResources.ToDeleteAttachmentFromLeave, Resources.AppResources.Ok);
                return false;
            }
            // Stored strings are parsed again with the same patterns as LoadLeave. Example: only
            // switching to all-day changes AllDayEvent, so the result is true. The caller has
            // already made sure SelectedShift is not null.
            if (Remarks != SelectedLeave.Remarks
                || LeaveTypeSelected.Id != SelectedLeave.Type.Id
                || DateIn != DateTime.ParseExact(SelectedLeave.StartDate, "yyyy-MM-dd", null)
                || DateOut != DateTime.ParseExact(SelectedLeave.EndDate, "yyyy-MM-dd", null)
                || HourIn != DateTime.ParseExact(SelectedLeave.StartTime, "HH:mm", null)
                || HourOut != DateTime.ParseExact(SelectedLeave.EndTime, "HH:mm", null)
                || SelectedLeave.AllDayEvent != IsAllDayEvent
                || (string.IsNullOrEmpty(SelectedLeave.Attachment) && AttachmentsList.Count > 0) ||
                (!string.IsNullOrEmpty(SelectedLeave.Attachment) && AttachmentsList.Count > 0 && !SelectedLeave.Attachment.Equals(AttachmentsList[0].FileName)) ||
                SelectedLeave.Shift.Id != SelectedShift.Id)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Confirm takes a callback, so this method returns at once, and DeleteLeave runs only
        /// after the user taps Yes.
        /// </summary>
        private void PerformDeleteButton()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Message = Resources.AppResources.DeleteLeave,
                OkText = Resources.AppResources.Yes,
                CancelText = Resources.AppResources.No,
                Title = Resources.AppResources.Delete,
                OnAction = ((confirmed) =>
                {
                    if (confirmed)
                    {
                        DeleteLeave();
                    }
                })
            });
        }

        /// <summary>
        /// success starts false, so a thrown request counts as failure and the user stays on the
        /// page.
        /// </summary>
        private async void DeleteLeave()
        {
            UserDialogs.Instance.ShowLoading(Resources.AppResources.Deleting);
            bool success = false;
            try
            {
                success = await api.DeleteLeave(SelectedLeave.Id);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, await SendDataToAppCenter());

                PopUpNoConnection nocon = new PopUpNoConnection(null, null, ex);
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(nocon);
            }
            finally
            {
                // On success, the search page is removed, the success alert is shown and
                // navigation goes back; otherwise only the loading dialog is hidden.
                if (success)
                {
                    RemovePageInStack();
                    await Application.Current.MainPage.DisplayAlert(Resources.AppResources.Success, Resources.AppResources.LeaveDeletedSuccess, Resources.AppResources.Ok);
                    await Shell.Current.GoToAsync("..");
                }
                else
                    UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Allows one attachment at most. The picker filters by UTType on iOS and by MIME type on
        /// Android, and the result's ContentType is checked again.
        /// </summary>
        private async void PerformAddAttachment()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            if (AttachmentsList.Count == 0)
            {
                FilePickerFileType customFileType =
                    new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                    {
                        { DevicePlatform.iOS, new[] { "com.adobe.pdf" } }, // or general UTType values
                        { DevicePlatform.Android, new[] { "application/pdf" } },
                    });

                PickOptions options = new PickOptions
                {
                    PickerTitle = Resources.AppResources.SelectPDF,
                    FileTypes = customFileType,
                };

                try
                {
                    var result = await FilePicker.PickAsync(options);
                    // A null result means the user cancelled the picker.
                    if (result == null)
                        return;

                    // Files with any other content type are dropped without a message.
                    if (result.ContentType == "application/pdf" || result.ContentType == "com.adobe.pdf")
                    {
                        AttachmentsList.Add(new AttachmentITEM { FilePath = result.FullPath, FileName = result.FileName });
                    }
                }
                catch (Exception ex)
                {
                    await Application.Current.MainPage.DisplayAlert(Resources.AppResources.Error, "Error picking file, please contact support", Resources.AppResources.Ok);

                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, await SendDataToAppCenter());
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(Resources.AppResources.Alert, Resources.AppResources.CantAddMoreThan1File, Resources.AppResources.Ok);
            }
        }

        /// <summary>
        /// Works on the first list item only, which is the single allowed attachment, and removes
        /// it after the user confirms.
        /// </summary>
        public void PerformRemoveAttachment()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            var attToRemove = AttachmentsList[0];

            UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Message = Resources.AppResources.YouWantRemove + " " + attToRemove.FileName + "? ",
                OkText = Resources.AppResources.Yes,
                CancelText = Resources.AppResources.No,
                Title = Resources.AppResources.Remove,
                OnAction = ((confirmed) =>
                {
                    if (confirmed)
                    {
                        AttachmentsList.Remove(attToRemove);
                    }
                })
            });
        }

        /// <summary>
        /// Takes the language of the current localization culture. If the first value of the first
        /// group has no name in that language, it falls back to "en"; for example, a culture of
        /// "de" with names only in "en" and "es" gives "en".
        /// </summary>
        private void Get2LettersISO()
        {
            TwoLetterISO = Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;

            if (LeaveTypes != null && !LeaveTypes.Enumerated[0].Values[0].NameI18N.ContainsKey(TwoLetterISO))
                TwoLetterISO = "en"; // Fallback for currently unsupported languages
        }

        public bool IsReady
        {
            get { return _isReady; }
            set { SetProperty(ref _isReady, value); }
        }

        /// <summary>
        /// Sets ErrorDates when the start date is after DateOut and clears it only when it was set.
        /// Example: DateOut on the 10th and DateIn set to the 12th gives true; setting DateIn back
        /// to the 9th clears it.
        /// </summary>
        public DateTime DateIn
        {
            get { return _dateIn; }
            set
            {
                SetProperty(ref _dateIn, value);

                if (DateTime.Compare(value, DateOut) > 0)
                {
                    ErrorDates = true;
                }
                else if (ErrorDates)
                {
                    ErrorDates = false;
                }
            }
        }

        public DateTime HourIn
        {
            get { return _hourIn; }
            set { SetProperty(ref _hourIn, value); }
        }

        /// <summary>
        /// Mirrors the DateIn check from the other side: an end date before DateIn sets ErrorDates,
        /// and a later one clears it.
        /// </summary>
        public DateTime DateOut
        {
            get { return _dateOut; }
            set
            {
                SetProperty(ref _dateOut, value);

                if (DateTime.Compare(value, DateIn) < 0)
                {
                    ErrorDates = true;
                }
                else if (ErrorDates)
                {
                    ErrorDates = false;
                }
            }
        }

        public DateTime HourOut
        {
            get { return _hourOut; }
            set { SetProperty(ref _hourOut, value); }
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public ICommand SaveButton => saveButton ?? (saveButton = new Command(PerformSaveButton));

        public ObservableCollection<EnumeratedItem> LeavesTypesList
        {
            get { return _leavesTypesList; }
            set { SetProperty(ref _leavesTypesList, value); }
        }

        public EnumeratedItem LeaveTypeSelected
        {
            get { return _leaveTypeSelected; }
            set { SetProperty(ref _leaveTypeSelected, value); }
        }

        public string Remarks
        {
            get { return _remarks; }
            set { SetProperty(ref _remarks, value); }
        }

        public ICommand AddAttachment => addAttachment ?? (addAttachment = new Command(PerformAddAttachment));

        public string LabelYesNo
        {
            get { return _labelYesNo; }
            set { SetProperty(ref _labelYesNo, value); }
        }

        /// <summary>
        /// Switches the Yes/No label and hides the hour pickers while the leave is all day.
        /// </summary>
        public bool IsAllDayEvent
        {
            get { return _isAllDayEvent; }
            set
            {
                SetProperty(ref _isAllDayEvent, value);

                if (value)
                {
                    LabelYesNo = Resources.AppResources.Yes;
                }
                else
                {
                    LabelYesNo = Resources.AppResources.No;
                }

                HourVisible = !value;
            }
        }

        public bool HourVisible
        {
            get { return _hourVisible; }
            set { SetProperty(ref _hourVisible, value); }
        }

        public ObservableCollection<AttachmentITEM> AttachmentsList
        {
            get { return _attachmentsList; }
            set { SetProperty(ref _attachmentsList, value); }
        }

        public Command RemoveAttachment { get; }

        /// <summary>
        /// While true, saving stops with the fix-dates alert.
        /// </summary>
        public bool ErrorDates
        {
            get { return _errorDates; }
            set { SetProperty(ref _errorDates, value); }
        }

        public ICommand DeleteButton => deleteButton ?? (deleteButton = new Command(PerformDeleteButton));

        /// <summary>
        /// Loaded once; LoadLeave skips the fetch when the list is already set.
        /// </summary>
        public List<ShiftClass> UserShifts
        {
            get { return _userShifts; }
            set { SetProperty(ref _userShifts, value); }
        }

        /// <summary>
        /// A non-null shift clears Error_NoShift, while setting null leaves the flag as it is.
        /// </summary>
        public ShiftClass SelectedShift
        {
            get { return _selectedShift; }
            set
            {
                SetProperty(ref _selectedShift, value);

                if (value != null)
                {
                    if (Error_NoShift)
                        Error_NoShift = false;
                }
            }
        }

        /// <summary>
        /// False when the user has exactly one shift, so there is nothing to choose from.
        /// </summary>
        public bool ShiftBoxDropDownEnable
        {
            get { return _shiftBoxDropDownEnable; }
            set { SetProperty(ref _shiftBoxDropDownEnable, value); }
        }

        public bool Error_NoShift
        {
            get { return _error_NoShift; }
            set { SetProperty(ref _error_NoShift, value); }
        }
    }
}
