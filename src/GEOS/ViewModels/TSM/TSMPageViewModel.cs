/*
 * Drives a landing screen that shows two upper-cased captions and offers five navigation commands.
 * The constructor sets the captions from localized resources and clears two Preferences flags.
 * OnAppearing copies the impersonation state from Preferences into base-class properties. Each
 * command is created on first read and cached. Its handler returns early while GetBusyStatus
 * reports Busy; otherwise it routes through Shell to a named route, or, for the QR command, opens
 * a scanner popup once camera permission is granted.
 */
using System;
using Xamarin.Forms;
using Acr.UserDialogs;
using GEOS.Resources;
using Xamarin.Essentials;
using System.Windows.Input;
using System.Threading.Tasks;
using GEOS.ViewModels.Common;
using GEOS.Views.TSM.QRModule;
using Rg.Plugins.Popup.Services;
using Microsoft.AppCenter.Crashes;
using GEOS.Models;
using GEOS.Views;

namespace GEOS.ViewModels.TSM
{
    public class TSMPageViewModel : BaseViewModel
    {
        #region -- Public helpers --
        /// <summary>
        /// Bound caption, set once in the constructor from the localized Orders resource.
        /// </summary>
        public string OrdersText
        {
            get => _ordersText;
            set => SetProperty(ref _ordersText, value);
        }
        public string CustomersText
        {
            get => _customersText;
            set => SetProperty(ref _customersText, value);
        }

        /// <summary>
        /// The getter creates the Command on first read and keeps it in goJobsManager, so every
        /// later read returns that same instance.
        /// </summary>
        public ICommand GoServicesManager
        {
            get
            {
                if (goJobsManager == null)
                    goJobsManager = new Command(PerformGoServicesManager);
                return goJobsManager;
            }
        }

        public ICommand GoReportManager
        {
            get
            {
                if (goReportManager == null)
                    goReportManager = new Command(PerformGoReportManager);
                return goReportManager;
            }
        }

        public ICommand QRCode_Clicked
        {
            get
            {
                if (qRCode_Clicked == null)
                    qRCode_Clicked = new Command(PerformQRCode_Clicked);
                return qRCode_Clicked;
            }
        }

        public ICommand GoContacts
        {
            get
            {
                if (goContacts == null)
                    goContacts = new Command(PerformGoContacts);
                return goContacts;
            }
        }
        public ICommand GoSites
        {
            get
            {
                if (goSites == null)
                    goSites = new Command(PerformGoSites);
                return goSites;
            }
        }

        #endregion

        #region -- Data fields --
        private string _ordersText;
        private string _customersText;

        #endregion

        #region -- Constructor --
        /// <summary>
        /// ToUpper with no argument uses the current culture, so the captions follow the active
        /// language's casing rules.
        /// </summary>
        public TSMPageViewModel()
        {
            OrdersText = AppResources.Orders.ToUpper();
            CustomersText = AppResources.Customers.ToUpper();

            // Both flags are written as false every time this view model is constructed.
            Preferences.Set("TSM_ServicesList_NeedRefresh", false);
            Preferences.Set("ChangeStatusOfServiceInManagerList", false);
        }
        #endregion
        

        #region -- Private Helpers --
        /// <summary>
        /// Runs on each appearance, so an impersonation change made elsewhere shows when the page
        /// returns. ImpersonateUser is only assigned when the flag is true; otherwise it keeps its
        /// earlier value. With no stored user name, the text is the IdentifiedAs caption followed
        /// by one space.
        /// </summary>
        public void OnAppearing()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }
        }

        private async void PerformGoServicesManager()
        {
            // A Busy status blocks navigation, so repeated taps during a transition do not
            // push pages twice.
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }
            else
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                // The short delay lets the loading indicator render before navigation begins.
                await Task.Delay(100);

                await Shell.Current.GoToAsync("ServicesManager");
            }
        }

        private async void PerformGoReportManager()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }
            else
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(100);

                await Shell.Current.GoToAsync("TSM_ReportsManager");
            }
        }

        private async void PerformQRCode_Clicked()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }
            else
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(100);
                // CheckStatusAsync only reads the current status and does not prompt the user.
                var permissionStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();

                if (permissionStatus == PermissionStatus.Granted)
                {
                    await OpenQRCodeScanner();
                }
                else
                {
                    // When permission is not granted, the alert shows first, then the loading
                    // hides, and only then is permission requested. The scanner does not open in
                    // this path, so it opens on a later tap once the status reads Granted.
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.CameraPermissionRequired, AppResources.Ok);
                    UserDialogs.Instance.HideLoading();

                    await Permissions.RequestAsync<Permissions.Camera>();
                }
            }
        }

        /// <summary>
        /// Opens the scanner popup. A failure is reported to App Center together with
        /// SendDataToAppCenter's data, and an alert is shown. The finally block hides the loading
        /// that PerformQRCode_Clicked showed, on success and on failure.
        /// </summary>
        private async Task OpenQRCodeScanner()
        {
            try
            {
                var popQRCode = new ScannerPopup_QRCode();
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popQRCode);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, await SendDataToAppCenter());

                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
            }
            finally
            {
                await Task.Delay(50);
                UserDialogs.Instance.HideLoading();
            }
        }

        private async void PerformGoContacts()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }
            else
            {
                // Contacts and Sites navigate directly, without a loading indicator or delay.
                await Shell.Current.GoToAsync("ContactsManager");
            }
        }

        private async void PerformGoSites()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }
            else
            {
                await Shell.Current.GoToAsync("SitesManager");
            }
        }

        #endregion

        #region --  Data Fileds --

        /// <summary>
        /// Backing fields for the commands that the getters above create on first read.
        /// </summary>
        private Command goJobsManager;
        private Command goReportManager;
        private Command qRCode_Clicked;
        private Command goContacts;
        private Command goSites;

        #endregion
    }
}
