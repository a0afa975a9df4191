/*
 * Drives the page that sends a prepared set of leaves as one report to an approver. On first
 * appearance, OnAppearing loads the employee and user IDs and looks up Parent from the stored
 * JobCode. LoadLeavesToSend then reads the leaves that were left as JSON in SecureStorage and
 * builds Approver from Parent. IsVisible becomes true only when loading succeeds; any failure
 * hides the loading dialog and navigates back. The SendLeavesReport command checks that an
 * approver and at least one leave are present, posts the leave Ids, and returns to the previous
 * page when the response carries a report.
 */
using GEOS.Models;
using GEOS.Models.HRM.Leaves;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using DevExpress.XamarinForms.Core;
using DevExpress.XamarinForms.CollectionView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.ComponentModel;

namespace GEOS.ViewModels.HRM.Leaves
{
    public class SendLeavesViewModel : BaseViewModel
    {
        #region Global
        private APIServices api;
        private LeavesReportResponse LeavesReportResponse;
        ListActive Parent;
        #endregion

        #region Attributes
        private bool _isVisible;
        private bool _popEmployees;
        #endregion

        #region Commands
        private Command sendLeavesReport;
        #endregion

        #region Constructor
        public SendLeavesViewModel()
        {
            api = new APIServices();
        }

        public async void OnAppearing()
        {
            // The impersonation label is rebuilt from preferences on every appearance, even after
            // the page has already loaded.
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if(IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }

            // IsVisible works as a loaded flag because only the success path of LoadLeavesToSend
            // sets it. A later appearance therefore skips reloading, which matters because the
            // stored JSON has already been removed by then.
            if (!IsVisible)
            {
                await GetIDEmployee();
                await GetUserID();

                // Parent must be non-null before LoadLeavesToSend runs, since its finally block
                // reads Parent's fields to build Approver.
                Parent = await CommonFunctions.GetFather_byChildJD(api, await SecureStorage.GetAsync("JobCode"));
                
                if (Parent != null)
                    await LoadLeavesToSend();
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await Shell.Current.GoToAsync("..");
                }
            }
        }

        private async Task LoadLeavesToSend()
        {
            bool error = false;
            try
            {
                // The stored list is consumed once: it is deserialized and then removed, so any
                // later read finds nothing and takes the error path.
                string app = await SecureStorage.GetAsync("jsonLeaves_ToSend");

                // A missing or empty value counts as an error, just like a deserialization
                // exception.
                if (!string.IsNullOrEmpty(app))
                {
                    LeavesToSend = JsonConvert.DeserializeObject<ObservableCollection<LeaveToDisplay>>(app);
                    SecureStorage.Remove("jsonLeaves_ToSend");
                }
                else
                    error = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                error = true;
            }
            finally
            {
                // The finally block runs after both the success and the failure path, and the
                // error flag decides between showing the approver and showing an alert followed by
                // navigating back.
                if(!error)
                {
                    Approver = new EnumeratedItem()
                    { 
                        Id = Parent.Id, 
                        Namel18N = !string.IsNullOrEmpty(Parent.DisplayName) ? Parent.DisplayName : Parent.FirstName + " " + Parent.LastName,
                        ImageURL = new UriImageSource()
                        {
                            Uri = new Uri("https://api.company.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/" + Parent.Code + ".png"),
                            CacheValidity = TimeSpan.FromHours(0.5),
                            CachingEnabled = false
                        }
                    };

                    IsVisible = true;
                    await Task.Delay(200);
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.ErrorLoadingPage, AppResources.Ok);
                    await Shell.Current.GoToAsync("..");
                }
            }
        }
        #endregion

        #region Methods
        private async void PerformSendLeavesReport()
        {
            // When validation fails, no loading dialog is shown and nothing is posted.
            if(await CheckRequierements())
            {
                try
                {
                    UserDialogs.Instance.ShowLoading(AppResources.Sending);
                    await Task.Delay(100);

                    List<int> LeavesIdList = new List<int>();

                    // Only the Id of each leave is sent; the rest of each LeaveToDisplay stays on
                    // the device.
                    foreach (LeaveToDisplay o in LeavesToSend)
                    {
                        LeavesIdList.Add(o.Id);
                    }

                    LeavesReportToPost LeavesReportToPost = new LeavesReportToPost()
                    {
                        ApproverId = Approver.Id,
                        LeavesIdList = LeavesIdList,
                        CreationDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture),
                        CreatorId = UserID
                    };

                    // The report is posted under IDEmployee, while CreatorId carries UserID.
                    LeavesReportResponse = await api.PostNewLeavesReport(IDEmployee, LeavesReportToPost);
                }
                catch (Exception ex)
                {
                    // On failure, a no-connection popup shows the exception, and the error is then
                    // reported together with the data from SendDataToAppCenter.
                    await PopupNavigation.Instance.PushAsync(new PopUpNoConnection(null, null, ex), true);
                    Crashes.TrackError(ex, await SendDataToAppCenter());
                }
                finally
                {
                    UserDialogs.Instance.HideLoading();

                    // Success is judged only by a non-null response that has a LeavesReport;
                    // otherwise the page stays open so the user can try again.
                    if (LeavesReportResponse != null && LeavesReportResponse.LeavesReport != null)
                    {
                        await App.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.LeavesReportSentSuccess, AppResources.Ok);
                        await Shell.Current.GoToAsync("..");
                    }
                }
            }
        }

        private async Task<bool> CheckRequierements()
        {
            // Requires an approver and at least one leave; a null or empty list shows the
            // empty-report alert and returns false.
            if(Approver != null && LeavesToSend != null && LeavesToSend.Count > 0)
            {
                return true;
            }

            await App.Current.MainPage.DisplayAlert(AppResources.Alert,AppResources.LeavesReportIsEmpty, AppResources.Ok);
            return false;
        }

        #endregion

        #region Getters_Setters
        public bool IsVisible
        {
            set
            {
                SetProperty(ref _isVisible, value);
            }
            get
            {
                return _isVisible;
            }
        }

        public bool PopEmployees
        {
            set
            {
                SetProperty(ref _popEmployees, value);
            }
            get
            {
                return _popEmployees;
            }
        }

        /// <summary>
        /// The command is created on first access and then reused; its parameter is ignored.
        /// </summary>
        public ICommand SendLeavesReport
        {
            get
            {
                if (sendLeavesReport == null)
                    sendLeavesReport = new Command((obj) => PerformSendLeavesReport());
                return sendLeavesReport;
            }
        }

        private ObservableCollection<LeaveToDisplay> _leavesToSend;
        public ObservableCollection<LeaveToDisplay> LeavesToSend
        {
            set
            {
                SetProperty(ref _leavesToSend, value);
            }
            get
            {
                return _leavesToSend;
            }
        }

        private EnumeratedItem _approver;
        public EnumeratedItem Approver
        {
            set
            {
                SetProperty(ref _approver, value);
            }
            get
            {
                return _approver;
            }
        }
        #endregion
    }
}
