/*
 * Shows an existing work log that arrives as JSON through navigation and lets the user delete it.
 * Setting Worklog_json deserializes the log and fills SelectedDate, HourIn and HourOut, whose
 * setters keep ErrorHours and TotalTime in step. Save only shows a fixed message. Delete asks for
 * confirmation, calls the API with the log's Id and Plant, and on success sends the Id under
 * "RemoveWorklog_Services" and navigates back.
 */
using GEOS.Models.TSM.Orders;
using GEOS.Services;
using GEOS.Resources;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using GEOS.Views;
using Rg.Plugins.Popup.Services;
using System.Windows.Input;
using Newtonsoft.Json;
using GEOS.ViewModels.Common;

namespace GEOS.ViewModels.TSM.Services
{
    /// <summary>
    /// Shell sets Plant and Worklog_json from the query values. Plant is read only when deleting.
    /// </summary>
    [QueryProperty(nameof(Plant), nameof(Plant))]
    [QueryProperty(nameof(Worklog_json), nameof(Worklog_json))]
    public class EditWorkLogViewModel : BaseViewModel
    {
        public string _worklog_json;
        public string Worklog_json
        {
            get => _worklog_json;
            set
            {
                // Deserializes as soon as the value arrives. Each assignment replaces Worklog and
                // all three time fields.
                _worklog_json = value;
                DeserializeWorklog();
            }
        }

        public string Plant { get; set; }

        WorkLog_FindService Worklog; // Worklog to edit
        APIServices api;

        public string FormatDate { get; set; }

        public EditWorkLogViewModel()
        {
            FormatDate = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            api = new APIServices();
        }

        /// <summary>
        /// Only reads the impersonation preferences; unlike the add pages, it does not call
        /// GetUserID.
        /// </summary>
        public void OnAppearing()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }
        }

        private async void DeserializeWorklog()
        {
            // The JSON must hold StartTime and EndTime in "yyyy-MM-dd HH:mm:ss" form, read in
            // invariant culture. Any other form makes ParseExact throw.
            Worklog = JsonConvert.DeserializeObject<WorkLog_FindService>(_worklog_json);

            // SelectedDate and HourIn come from the same StartTime value. HourIn is set while
            // HourOut is still default, so its check is skipped. Setting HourOut then runs the
            // comparison and computes TotalTime: 08:00 to 17:30 gives 9 h 30 min.
            SelectedDate = DateTime.ParseExact(Worklog.StartTime, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            HourIn = DateTime.ParseExact(Worklog.StartTime, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            HourOut = DateTime.ParseExact(Worklog.EndTime, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

            // Closes any loading dialog still open after a half-second pause.
            await Task.Delay(500);
            UserDialogs.Instance.HideLoading();
        }

        private DateTime _selectedDate;
        public DateTime SelectedDate
        {
            get => _selectedDate;
            set
            {
                SetProperty(ref _selectedDate, value);
            }
        }

        private DateTime _hourIn;
        public DateTime HourIn
        {
            get => _hourIn;
            set
            {
                SetProperty(ref _hourIn, value);

                // A default DateTime means not yet set. Once both hours are set, a start after the
                // end sets ErrorHours; otherwise the error is cleared and TotalTime is recomputed.
                if (value != new DateTime())
                {
                    if (HourOut != new DateTime())
                    {
                        if (value > HourOut)
                        {
                            ErrorHours = true;
                        }
                        else
                        {
                            if (ErrorHours)
                            {
                                ErrorHours = false;
                            }
                            TotalTime = CalculateDiffBetweenTime();
                        }
                    }
                }
            }
        }

        private DateTime _hourOut;
        public DateTime HourOut
        {
            get => _hourOut;
            set
            {
                SetProperty(ref _hourOut, value);

                if (value != new DateTime())
                {
                    // Mirrors the HourIn check. This is the setter that produces the first
                    // TotalTime after deserializing.
                    if (HourIn != new DateTime())
                    {
                        if (HourIn > value)
                        {
                            ErrorHours = true;
                        }
                        else
                        {
                            if (ErrorHours)
                            {
                                ErrorHours = false;
                            }
                            TotalTime = CalculateDiffBetweenTime();
                        }
                    }
                }
            }
        }

        private bool _errorHours;
        public bool ErrorHours
        {
            get => _errorHours;
            set
            {
                SetProperty(ref _errorHours, value);

                // An error blanks TotalTime to "-". Before the first valid pair, TotalTime stays
                // null because nothing sets it earlier.
                if (value)
                {
                    TotalTime = "-";
                }
            }
        }


        private string _totalTime;
        public string TotalTime
        {
            get => _totalTime;
            set
            {
                SetProperty(ref _totalTime, value);
            }
        }

        private ICommand saveButton;
        public ICommand SaveButton => saveButton ??
            (saveButton = new Command(PerformSaveButton));

        private ICommand deleteButton;
        public ICommand DeleteButton => deleteButton ??
            (deleteButton = new Command(PerformDeleteButton));

        private async void PerformSaveButton()
        {
            // Shows a fixed message and returns; the edited values are not sent anywhere.
            await App.Current.MainPage.DisplayAlert("", "Edit is not available in API", "Got it");
            return;
        }

        /// <summary>
        /// Returns HourOut minus HourIn as text through TimeSpanToString. The setters reach it only
        /// when the start is not after the end.
        /// </summary>
        public string CalculateDiffBetweenTime()
        {
            TimeSpan TotalWorked = HourOut.Subtract(HourIn);

            return TimeSpanToString(TotalWorked);
        }


        private void PerformDeleteButton()
        {
            // The busy check is made here, before the confirmation dialog, and not in
            // DeleteWorkLog.
            if (GetBusyStatus() == BusyStatus.Busy) return;

            // Confirm does not block: the method returns at once, and OnAction later runs with the
            // user's choice, starting the delete only on Yes.
            UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Message = AppResources.Worklog_WantDelete,
                OkText = AppResources.Yes,
                CancelText = AppResources.No,
                Title = AppResources.Delete,
                OnAction = (confirmed) =>
                {
                    if (confirmed)
                    {
                        DeleteWorkLog();
                    }
                }
            });
        }

        private async void DeleteWorkLog()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Deleting);

            bool success = false;

            try
            {
                // A thrown error leaves success false, so after the popup the page stays open.
                success = await api.DeleteWorkLogInJobService_TSM(Worklog.Id, Plant);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());

                var pop = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(pop);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();

                // On success, the refresh flag is set, the log's Id is sent as a string under
                // "RemoveWorklog_Services", and Shell navigates back one level.
                if (success)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.Worklog_SuccessDelete, AppResources.Ok);

                    Preferences.Set("TSM_ServicesList_NeedRefresh", true);

                    UserDialogs.Instance.ShowLoading(AppResources.Loading);
                    await Task.Delay(200);

                    MessagingCenter.Send(Worklog.Id.ToString(), "RemoveWorklog_Services");

                    await Shell.Current.GoToAsync("..");
                }
            }
        }

    }
}
