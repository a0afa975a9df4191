/*
 * Backs a form for filing a leave request. On appearing it awaits the employee and user ID
 * lookups, then loads the leave types and the user's shifts, builds a localized, name-sorted type
 * list and restores the last chosen type from preferences. Dates, hours, the all-day flag, type,
 * shift, remarks and at most one PDF attachment are bound properties, and their setters keep the
 * error flags and dependent fields in step. The save command checks type, date range and shift,
 * posts a LeaveToSendModel and goes back when a response arrives. Load and save failures show a
 * no-connection popup and are reported to App Center.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Models.HRM;
using GEOS.Models.HRM.Leaves;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace GEOS.ViewModels.HRM.Leaves
{
    public class AddLeaveViewModel : BaseViewModel
    {
        readonly APIServices api;
        /// <summary>
        /// Raw leave-type response. It stays null if the fetch throws, and then LoadFirstInfo
        /// navigates back instead of building the list.
        /// </summary>
        EnumeratedResponse LeaveTypes;
        /// <summary>
        /// Set by a successful post. The finally block of PerformSaveButton reads it to decide
        /// whether to show success and leave the page.
        /// </summary>
        GenericResponse PostResponse;
        bool _isReady;

        public String FormatDate{ get; set; }
        /// <summary>
        /// Dates and hours are kept apart: only the date part of _dateIn/_dateOut and only the time
        /// part of _hourIn/_hourOut are sent.
        /// </summary>
        DateTime _dateIn;
        DateTime _hourIn;
        DateTime _dateOut;
        DateTime _hourOut;

        #region Commands
        Command saveButton;
         
        #endregion
        ObservableCollection<EnumeratedItem> _leavesTypesList;
        EnumeratedItem _leaveTypeSelected;
        bool _error_NoType;
        bool _error_NoShift;
        
        string _remarks;
        
        #region Commands
        Command addAttachment;
        #endregion
        Command removeAttachment;
        public Command RemoveAttachment => removeAttachment;
        string _labelYesNo;
        bool _isAllDayEvent;
        bool _hourVisible;
        ObservableCollection<AttachmentITEM> _attachmentsList;
        bool _errorDates;
        List<ShiftClass> _userShifts;
        ShiftClass _selectedShift;
        bool _shiftBoxDropDownEnable;
        /// <summary>
        /// DateIn is set before DateOut, and the DateIn setter already copies its value into
        /// DateOut. Setting IsAllDayEvent to false also sets LabelYesNo to No and makes the hour
        /// pickers visible. HourIn and HourOut stay at DateTime's default, whose time is 00:00.
        /// </summary>
        public AddLeaveViewModel()
        {
            api = new APIServices();
            IsReady = false;
            FormatDate = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
            LeavesTypesList = new ObservableCollection<EnumeratedItem>();
            AttachmentsList = new ObservableCollection<AttachmentITEM>();
            removeAttachment= new Command(PerformRemoveAttachment);
            DateIn = DateTime.Now;
            DateOut = DateTime.Now;
            IsAllDayEvent = false;
        }

        /// <summary>
        /// Each step is awaited before the next, so the leave types and shifts load only after both
        /// ID lookups finish.
        /// </summary>
        public async void OnAppearing()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if(IsImpersonate){
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }
            await GetIDEmployee();
            await GetUserID();
            await LoadFirstInfo();
        }

        async Task LoadFirstInfo()
        {
            // Once the type list is filled, a later appearance skips every fetch and keeps the
            // existing selections.
            if(LeavesTypesList.Count < 1)
            {
                try
                {
                    LeaveTypes = await api.GetEnumerated(32);
                    // Shifts are fetched only once. With exactly one shift it is preselected and
                    // the dropdown is locked. With zero shifts the dropdown stays enabled and
                    // empty, so saving later sets Error_NoShift.
                    if (UserShifts == null)
                    {
                        UserShifts = await GetShiftsUser();
                        if (UserShifts.Count == 1)
                        {
                            ShiftBoxDropDownEnable = false;
                            SelectedShift = UserShifts.ElementAt(0);
                        }
                        else
                        {
                            ShiftBoxDropDownEnable = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    var x = new PopUpNoConnection(null, null, ex);
                    await PopupNavigation.Instance.PushAsync(x); 
                    Exception erroException = ex;
                    var attributes = await SendDataToAppCenter();
                    Crashes.TrackError(erroException, attributes);
                }
                finally
                {
                    // Runs on success and after a caught failure. Both responses must be present
                    // to build the form; otherwise the page goes back one level.
                    if(LeaveTypes != null && UserShifts != null)
                    {
                        // This must run before the loop below, which takes each name for
                        // TwoLetterISO, else the English one, else the first one.
                        Get2LettersISO();
                        var unOrderedData = new List<EnumeratedItem>();
                        // Only the first enumerated group is read. Each name uses TwoLetterISO if
                        // present, else English, else the first available translation.
                        foreach (var item in LeaveTypes.Enumerated[0].Values)
                        {
                            unOrderedData.Add(new EnumeratedItem()
                            {
                                Id = item.Id,
                                ImagePath = item.HtmlColor,
                                Namel18N = item.NameI18N.ContainsKey(TwoLetterISO) ? item.NameI18N[TwoLetterISO] : item.NameI18N.ContainsKey("en") ? item.NameI18N["en"] : item.NameI18N.Values.FirstOrDefault(),
                            });
                        }

                        // Replaces the collection rather than filling it, so the setter raises a
                        // change notification. Items are ordered by their localized name.
                        LeavesTypesList = new ObservableCollection<EnumeratedItem>(unOrderedData.OrderBy(t => t.Namel18N));
                        // 0 means no stored preference. If the stored id is no longer in the list,
                        // FirstOrDefault yields null and no type is preselected.
                        var prefTypeID = Preferences.Get("LeaveTypeID", 0);
                        if (prefTypeID != 0)
                        {
                            LeaveTypeSelected = LeavesTypesList.FirstOrDefault(t => t.Id == prefTypeID);
                        }
                        Error_NoType = false;
                        IsReady = true;
                    }
                    else
                    {
                        await Shell.Current.GoToAsync("..");
                    }
                    await Task.Delay(150);
                    UserDialogs.Instance.HideLoading();
                }
            }
        }

        /// <summary>
        /// Checks run in this order and the first failure returns without sending: busy, no type
        /// (flag), bad date range (alert), no shift (flag). For example, with no type chosen and
        /// reversed dates, only Error_NoType is raised.
        /// </summary>
        async void PerformSaveButton()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;
            if (LeaveTypeSelected == null){ Error_NoType = true; return;}
            if(ErrorDates) {
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.FixDatesRange, AppResources.Ok);
                return;
            }
            if(SelectedShift == null){ Error_NoShift = true; return;}
            UserDialogs.Instance.ShowLoading(AppResources.Sending);
            await Task.Delay(100);
            try
            {
                LeaveToSendModel leave = new LeaveToSendModel();
                // Only the first attachment is sent; PerformAddAttachment keeps the list to at
                // most one item.
                if (AttachmentsList.Count > 0)
                {
                    leave.FilePath = AttachmentsList[0].FilePath;
                    leave.FileName = AttachmentsList[0].FileName;
                }
                leave.StartDate = DateIn.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                leave.EndDate = DateOut.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                // All-day leaves use the fixed range 00:01–23:59. Otherwise the chosen hours are
                // formatted in 24-hour form, so 9:05 PM becomes "21:05".
                if (IsAllDayEvent) {
                    leave.StartTime = "00:01";
                    leave.EndTime = "23:59";
                }
                else {
                    leave.StartTime = HourIn.ToString("HH:mm", CultureInfo.InvariantCulture);
                    leave.EndTime = HourOut.ToString("HH:mm", CultureInfo.InvariantCulture);
                }
                leave.TypeId = LeaveTypeSelected.Id;
                leave.ShiftId = SelectedShift.Id;
                leave.Remarks = Remarks;
                // Uses the device's local time in the same invariant format, with minutes
                // precision.
                leave.CreationDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                leave.CreatorId = UserID;
                PostResponse = await api.PostNewLeave(IDEmployee, leave);
            }
            catch (Exception ex)
            {
                var x = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(x); 
                Exception erroException = ex;
                var attributes = await SendDataToAppCenter();
                Crashes.TrackError(erroException, attributes);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
                // The loading dialog is hidden before the success alert, then shown again while
                // navigating back.
                if (PostResponse != null)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.LeaveADDSuccess, AppResources.Ok);
                    UserDialogs.Instance.ShowLoading(AppResources.Loading);
                    await Task.Delay(100);
                    await Shell.Current.GoToAsync("..");
                    // we are going back 
                }
            }

        }

        /// <summary>
        /// Accepts only PDFs. The picker filter differs per platform, and the content type is
        /// checked again after picking. Cancelling returns null, and a non-PDF is ignored without a
        /// message.
        /// </summary>
        async void PerformAddAttachment()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;
            if(AttachmentsList.Count == 0)
            {
                var fileTypes = new FilePickerFileType(
                    new Dictionary<DevicePlatform, IEnumerable<string>>
                    {
                        { DevicePlatform.iOS, new[] { "com.adobe.pdf" } },
                        { DevicePlatform.Android, new[] { "application/pdf" } }
                    });
                var pickOptions = new PickOptions
                {
                    PickerTitle = AppResources.SelectPDF,
                    FileTypes = fileTypes
                };
                try
                {
                    var file = await FilePicker.PickAsync(pickOptions);
                    if (file == null) return;
                    if (file.ContentType == "application/pdf" || file.ContentType == "com.adobe.pdf")
                    {
                        AttachmentsList.Add(new AttachmentITEM
                        {
                            FilePath = file.FullPath,
                            FileName = file.FileName
                        });
                    }
                }
                catch(Exception ex)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Error picking file, please contact support", AppResources.Ok);
                    Exception erroException = ex;
                    var attributes = await SendDataToAppCenter();
                    Crashes.TrackError(erroException, attributes);
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.CantAddMoreThan1File, AppResources.Ok);
            }

        }

        /// <summary>
        /// Expects AttachmentsList to hold an item, because it reads index 0 without checking.
        /// Removal happens later, in the confirm callback, and targets that captured item.
        /// </summary>
        public void PerformRemoveAttachment()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;
            var attToRemove = AttachmentsList[0];
            UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Message = AppResources.YouWantRemove + " " + attToRemove.FileName + "? ",
                OkText = AppResources.Yes,
                CancelText = AppResources.No,
                Title = AppResources.Remove,
                OnAction = (confirmed) =>
                {
                    if (confirmed)
                    {
                        AttachmentsList.Remove(attToRemove);
                    }
                }
            });

        }       

        /// <summary>
        /// Only the first value of the first group decides the language. If that value lacks the
        /// current culture, "en" is used for every item, and the per-item lookup in LoadFirstInfo
        /// still falls back further.
        /// </summary>
        void Get2LettersISO()
        {
        TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;
           if(LeaveTypes != null && !LeaveTypes.Enumerated[0].Values[0].NameI18N.ContainsKey(TwoLetterISO)){
               TwoLetterISO = "en";
           }
        }

        #region Props

        public bool IsReady
        {
            get => _isReady;
            set => SetProperty(ref _isReady, value);
        }

        public DateTime DateIn
        {
            get => _dateIn;
            // Choosing a start date resets the end date to the same value, making a one-day range.
            // Through the DateOut setter this also clears ErrorDates.
            set { SetProperty(ref _dateIn, value); DateOut = value;}
        }

        public DateTime HourIn
        {
            get => _hourIn;
            set => SetProperty(ref _hourIn, value);
        }

        public DateTime DateOut
        {
            get => _dateOut;
            // Compares full DateTime values. For example, DateIn 5 March and DateOut 4 March set
            // ErrorDates; changing DateOut to 6 March clears it.
            set{ SetProperty(ref _dateOut, value); if (DateTime.Compare(value,DateIn) < 0){ErrorDates = true;}else{ if(ErrorDates){ErrorDates = false;}}}
        }

        public DateTime HourOut
        {
            get => _hourOut;
            set => SetProperty(ref _hourOut, value);
        }

        public ICommand SaveButton
        {
            get
            {
                // Created on first access and reused after that.
                if (saveButton == null)
                    saveButton = new Command(PerformSaveButton);
                return saveButton;
            }
        }

        public ObservableCollection<EnumeratedItem> LeavesTypesList
        {
            get => _leavesTypesList;
            set => SetProperty(ref _leavesTypesList, value);
        }

        public EnumeratedItem LeaveTypeSelected
        {
            get => _leaveTypeSelected;
            // Stores the id so the next visit preselects this type. Any selection, even null,
            // clears Error_NoType.
            set {SetProperty(ref _leaveTypeSelected, value); if (value != null) { Preferences.Set("LeaveTypeID", value.Id); } if(Error_NoType){Error_NoType = false;}}
        }

        public bool Error_NoType
        {
            get => _error_NoType;
            set => SetProperty(ref _error_NoType, value);
        }

        public bool Error_NoShift
        {
            get => _error_NoShift;
            set => SetProperty(ref _error_NoShift, value);
        }

        public string Remarks
        {
            get => _remarks;
            set => SetProperty(ref _remarks, value);
        }

        public ICommand AddAttachment
        {
            get
            {
                if (addAttachment == null)
                    addAttachment = new Command(PerformAddAttachment);
                return addAttachment;
            }
        }

        public string LabelYesNo
        {
            get => _labelYesNo;
            set => SetProperty(ref _labelYesNo, value);
        }

        public bool IsAllDayEvent
        {
            get => _isAllDayEvent;
            // The label follows the flag (Yes/No), and the hour pickers are hidden while the leave
            // covers whole days.
            set{ SetProperty(ref _isAllDayEvent, value); if (value) { LabelYesNo = AppResources.Yes; } else { LabelYesNo = AppResources.No; } HourVisible = !value; }
        }

        public bool HourVisible
        {
            get => _hourVisible;
            set => SetProperty(ref _hourVisible, value);
        }

        public ObservableCollection<AttachmentITEM> AttachmentsList
        {
            get => _attachmentsList;
            set => SetProperty(ref _attachmentsList, value);
        }
        public bool ErrorDates
        {
            get => _errorDates;
            set => SetProperty(ref _errorDates, value);
        }
        public List<ShiftClass> UserShifts
        {
            get => _userShifts;
            set => SetProperty(ref _userShifts, value);
        }

        public ShiftClass SelectedShift
        {
            get => _selectedShift;
            set
            {
                // Error_NoShift is cleared only when a real shift is chosen; setting null leaves
                // it as it is.
                SetProperty(ref _selectedShift, value);
                if(value != null){
                    if (Error_NoShift) { Error_NoShift = false; }
                }
            }
        }
        /// <summary>
        /// False when the user has exactly one shift, which LoadFirstInfo then preselects.
        /// </summary>
        public bool ShiftBoxDropDownEnable
        {
            get => _shiftBoxDropDownEnable;
            set => SetProperty(ref _shiftBoxDropDownEnable, value);
        }
        #endregion
    }
}
