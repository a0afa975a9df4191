/*
 * Shows a batch of attendances passed in through secure storage and sends them as a report to the
 * employee's approver. On an appearance while the content is still hidden, OnAppearing takes and
 * deletes the stored JSON, loads the employee and user ids, and resolves the approver from the
 * stored job code. It then deserializes the list and builds the approver item; the content becomes
 * visible only when the list loaded. The send command checks that there is an approver and at
 * least one attendance, posts the attendance ids with a creation time and creator, and on a
 * response that carries a report confirms success and navigates back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;

using Acr.UserDialogs;

using GEOS.Models;
using GEOS.Models.HRM.Attendances;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;

using Microsoft.AppCenter.Crashes;

using Newtonsoft.Json;

using Rg.Plugins.Popup.Services;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.HRM.Attendances
{
    /// <summary>
    /// Clase cdel VM 'SendAttendancesRequestViewModel'
    /// </summary>
    public class SendAttendancesRequestViewModel : BaseViewModel
    {

        #region Attributes

        /// <summary>
        /// Attributes of 'APIServices' Model 
        /// </summary>
        APIServices api;

        /// <summary>
        /// Attributes of <see cref="PostAttendancesReportResponse"/>
        /// </summary>
        PostAttendancesReportResponse PostAttendancesReportResponse;

        /// <summary>
        /// Attributes of <see cref="ListActive"/>
        /// </summary>
        ListActive Parent;
        #endregion


        #region Constructor and Singleton

        /// <summary>
        /// Constructor of a VM 'SendAttendancesRequestViewModel'
        /// </summary>
        public SendAttendancesRequestViewModel()
        {
            // One APIServices instance serves both the approver lookup and the report post.
            api = new APIServices();
        }

        public async void OnAppearing()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }
            // IsVisible doubles as a loaded flag: once the batch is shown, later appearances skip
            // the whole reload.
            if (!IsVisible)
            {
                var json = await SecureStorage.GetAsync("AttendancesToSend_json");

                if (!string.IsNullOrEmpty(json))
                {
                    // The key is removed right after reading, so the same batch is not loaded
                    // again on a later appearance, even if loading then fails.
                    SecureStorage.Remove("AttendancesToSend_json");

                    await GetIDEmployee();
                    await GetUserID();
                    // A null Parent means no approver could be found for the stored job code; the
                    // loading dialog is closed and the page goes back.
                    Parent = await CommonFunctions.GetFather_byChildJD(api, await SecureStorage.GetAsync("JobCode"));

                    if (Parent != null)
                        await LoadAttendancesToSend(json);
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        await Shell.Current.GoToAsync("..");
                    }
                }
            }
        }

        private async Task LoadAttendancesToSend(string json)
        {
            try
            {
                // If the JSON is the literal null, the ObservableCollection constructor receives
                // null and throws ArgumentNullException. Like any parse error, that is reported,
                // alerted and followed by navigating back.
                AttendancesToSend = new ObservableCollection<AttendanceToDisplay>(JsonConvert.DeserializeObject<List<AttendanceToDisplay>>(json));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.ErrorLoadingPage, AppResources.Ok);
                await Shell.Current.GoToAsync("..");
            }
            finally
            {
                // The finally still runs after the catch has navigated back; a list that failed to
                // load leaves Approver unset and the content hidden.
                if (AttendancesToSend != null)
                {
                    Approver = new EnumeratedItem
                    {
                        Id = Parent.Id,
                        Namel18N = string.IsNullOrEmpty(Parent.DisplayName) ? $"{Parent.FirstName} {Parent.LastName}" : Parent.DisplayName,
                        ImageURL = new UriImageSource { Uri = new Uri($"https://api.company.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/{Parent.Code}.png"), CacheValidity = TimeSpan.FromHours(0.5), CachingEnabled = false }
                    };

                    IsVisible = true;
                }
                // Both the success and the failure paths end here, so the loading dialog is always
                // hidden after the 200 ms pause.
                await Task.Delay(200);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Method to send the attendances report to the approver
        /// </summary>
        private async void PerformSendReportButton()
        {
            // A Busy status means another action is in progress, so the tap is ignored.
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            // CheckRequierements shows its own alert when it returns false, so nothing more is
            // done here in that case.
            if (await CheckRequierements())
            {
                try
                {
                    UserDialogs.Instance.ShowLoading(AppResources.Sending);
                    await Task.Delay(100);

                    #region Build body

                    // Only the Id of each attendance is sent; the display data stays on the
                    // device.
                    List<int> attendanceIdList = new List<int>();
                    foreach (var att in AttendancesToSend)
                    {
                        attendanceIdList.Add(att.Id);
                    }

                    var AttendancesReportBody_toSend = new AttendancesReportBody_toSend
                    {
                        ApproverId = Approver.Id,
                        AttendanceIdList = attendanceIdList,
                        CreationDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                        CreatorId = UserID
                    };
                    #endregion

                    // The employee id identifies the report owner in the call, and UserID in the
                    // body records who created it.
                    PostAttendancesReportResponse = await api.PostNewAttendancesReport(IDEmployee, AttendancesReportBody_toSend);
                }
                catch (Exception ex)
                {
                    // Any failure while building or posting opens the no-connection popup with the
                    // exception and reports the error.
                    await PopupNavigation.Instance.PushAsync(new PopUpNoConnection(null, null, ex), true);
                    Crashes.TrackError(ex, await SendDataToAppCenter());
                }
                finally
                {
                    UserDialogs.Instance.HideLoading();
                    // Success needs both a response and a report inside it. Any other result only
                    // hides the loading dialog and leaves the user on the page to retry.
                    if (PostAttendancesReportResponse != null && PostAttendancesReportResponse.AttendanceReport != null)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.ReportSuccessSent, AppResources.Ok);
                        await Shell.Current.GoToAsync("..");
                    }
                }
            }
        }

        /// <summary>
        /// Method to check that there is an approver and at least one attendance to send; otherwise it alerts the user
        /// </summary>
        /// <returns></returns>
        private async Task<bool> CheckRequierements()
        {

            // A null Approver or list covers the case where loading failed; Count > 0 rejects an
            // empty batch.
            if (Approver != null && AttendancesToSend != null && AttendancesToSend.Count > 0)
                return true;

            await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.AttendancesReportIsEmpty, AppResources.Ok);
            return false;
        }
        #endregion

        #region Getters and Setters

        bool _isVisible;
        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }
        }

        ObservableCollection<AttendanceToDisplay> _attendancesToSend;
        public ObservableCollection<AttendanceToDisplay> AttendancesToSend
        {
            get { return _attendancesToSend; }
            set { SetProperty(ref _attendancesToSend, value); }
        }

        EnumeratedItem _approver;
        public EnumeratedItem Approver
        {
            get { return _approver; }
            set { SetProperty(ref _approver, value); }
        }
        #endregion

        #region Commands


        /// <summary>
        /// Command of a button SendReportButton
        /// </summary> 
        Command sendReportButton;
        /// <summary>
        /// The command is created on first read and reused afterwards.
        /// </summary>
        public ICommand SendReportButton => sendReportButton ??= new Command(PerformSendReportButton);

        #endregion
    }
}
