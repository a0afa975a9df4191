/*
 * Drives the login screen. On appearing, it either offers biometric sign-in for a username kept in
 * secure storage, or refills the form from saved "remember me" credentials. The login command
 * checks the fields and may save the trimmed credentials. It then sends the username and a Base64
 * form of the password to the API service; on success it clears cached user keys and navigates to
 * FirstPage with the username in the query. The usernameAUX, passAUX and switchAux fields snapshot
 * what CheckHaveData loaded, so the login and the Switch setter can tell typed values from saved
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Rg.Plugins.Popup.Services;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        #region Global Variables

        /// <summary>
        /// Service instance used by OnLoginClicked for ValidateUser; it is created once in the
        /// constructor.
        /// </summary>
        private APIServices api;
        /// <summary>
        /// Result of the last validation call. It is reset to null before each call and again after
        /// a failed response.
        /// </summary>
        public Models.LoginResponse APIResponse;

        private string username;
        private string password;
        private bool swtch;
        /// <summary>
        /// Snapshot of stored credentials and switch state set only by CheckHaveData; while unset,
        /// any typed credentials count as new when RememberMe is on.
        /// </summary>
        private string usernameAUX;
        private string passAUX;
        private bool switchAux;
        /// <summary>
        /// Flags the view uses to mark empty fields; OnLoginClicked sets them and the Username and
        /// Password setters clear them.
        /// </summary>
        bool _emptyUser;
        bool _emptyPass;
        /// <summary>
        /// Command backing fields, created lazily by their properties on first access and then
        /// reused.
        /// </summary>
        Command _loginCommand;
        Command clearCommand;

        Command supportRequired;
       
        #endregion

        #region Constructors
        bool _isUpdated;

        public LoginViewModel()
        {
            DependencyService.Get<GEOS.Services.IStatusBarStyleManager>().SetColoredStatusBar("white", true);

            api = new APIServices();
        }

        #endregion

        /// <summary>
        /// Called each time the page appears. IsUpdated is set to true right before it is tested,
        /// so the body runs on every appearance.
        /// </summary>
        public async void OnAppearing()
        {
            IsUpdated = true;

            if (IsUpdated)
            {
                bool isBiometricsActivated = Preferences.Get("BiometricData", false);

                // The BiometricData preference counts only while a username is still in secure
                // storage; otherwise the form is refilled by CheckHaveData instead.
                if (isBiometricsActivated)
                {
                    isBiometricsActivated = !string.IsNullOrEmpty(await SecureStorage.GetAsync("username"));
                }

                if (isBiometricsActivated)
                {
                    string savedUsername = await SecureStorage.GetAsync("username");
                    Username = savedUsername;

                    await Task.Delay(200);
                    // The fingerprint prompt runs on the main thread; if authentication fails or
                    // is cancelled, nothing else happens and the saved username stays in the
                    // field.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        AuthenticationRequestConfiguration dialogConfig = new AuthenticationRequestConfiguration(AppResources.BiometricAuthentication,
                                                                                                AppResources.BiometricAuth_Integrate);

                        bool wasSuccess = (await CrossFingerprint.Current.AuthenticateAsync(dialogConfig)).Authenticated;

                        if (wasSuccess)
                        {
                            Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.Loading);

                            // Biometric success navigates straight away without calling the API,
                            // passing the stored username as a query parameter.
                            await Shell.Current.GoToAsync("//FirstPage?Username=" + Username);
                        }
                    });
                }
                else
                {
                    await CheckHaveData();
                }
            }
        }

        /// <summary>
        /// Refills the form only when RememberMe is set and a username is stored, then snapshots
        /// the loaded values for later comparison in OnLoginClicked.
        /// </summary>
        private async Task CheckHaveData()
        {
            string savedUsername = await SecureStorage.GetAsync("username");
            if (Preferences.Get("RememberMe", false) && !string.IsNullOrEmpty(savedUsername))
            {
                Switch = Preferences.Get("RememberMe", false);
                switchAux = Switch;
                Username = savedUsername;
                string savedPassword = await SecureStorage.GetAsync("password");
                Password = savedPassword;
                usernameAUX = Username;
                passAUX = Password;
            }
        }

        #region Commands and MVVM actions

        /// <summary>
        /// Bound to LoginCommand. It does nothing while busy, flags empty fields, rejects usernames
        /// containing '@', and only then calls the API; each early exit hides the loading dialog it
        /// showed.
        /// </summary>
        private async void OnLoginClicked()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;

            Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.ValidatingUser);

            if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Password))
            {
                EmptyUser = string.IsNullOrWhiteSpace(Username);
                EmptyPass = string.IsNullOrWhiteSpace(Password);
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
            else
            {
                if (Username.Contains("@"))
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Information, AppResources.DontPutEmail, AppResources.Ok);
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    return;
                }

                // Trimmed before comparing and saving, so " bob " and the saved "bob" compare as
                // equal.
                Username = Username.Trim();
                Password = Password.Trim();

                var isNewUser = false;

                // Credentials are saved only when the switch is on and they differ from the
                // snapshot. isNewUser then triggers the biometric offer after a successful login.
                if (Switch == true)
                {
                    if (!(Username.Equals(usernameAUX) && Password.Equals(passAUX)))
                    {
                        try
                        {
                            Preferences.Set("RememberMe", true);

                            await SecureStorage.SetAsync("username", Username);
                            await SecureStorage.SetAsync("password", Password);
                            isNewUser = true;
                        }
                        catch (Exception ex)
                        {
                            Dictionary<string, string> data = await SendDataToAppCenter();
                            Crashes.TrackError(ex, data);
                        }
                    }
                }

                // Cleared first so that a thrown call leaves it null and the finally block skips
                // result handling.
                APIResponse = null;

                try
                {
                    // The password is sent as Base64 of its UTF-8 bytes, e.g. "abc" becomes
                    // "YWJj".
                    APIResponse = await api.ValidateUser(Convert.ToString(Username), Base64Encode(Password));
                }
                catch (Exception ex)
                {
                    // Any exception from the call shows the no-connection popup with the exception
                    // attached.
                    PopUpNoConnection noInternetConnectionPopUp = new PopUpNoConnection(null, null, ex);
                    await PopupNavigation.Instance.PushAsync(noInternetConnectionPopUp, true);

                    Dictionary<string, string> data = await SendDataToAppCenter();
                    Crashes.TrackError(ex, data);
                }
                finally
                {
                    // Runs after both success and exception, so the validating dialog is always
                    // hidden before the result is handled.
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();

                    if (APIResponse != null)
                    {
                        if (APIResponse.success)
                        {
                            Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.Loading);

                            // Not awaited. The removed keys do not include "username" or
                            // "password", so the remembered credentials survive.
                            DeleteUserInfoFromSecureStorage();

                            if (isNewUser)
                            {
                                // Not awaited, so navigation starts while the biometric prompt may
                                // still be pending.
                                AskToUseBiometrics();
                            }

                            await Shell.Current.GoToAsync("//FirstPage?Username=" + Username);
                        }
                        else
                        {
                            // Error codes 763 and 856 show the localized wrong-credentials
                            // message; any other code shows the server's own error text.
                            switch (APIResponse.error.code)
                            {
                                case 763:
                                case 856:
                                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.UserPassIncorrect, AppResources.Ok);
                                    break;
                                default:
                                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, APIResponse.error.info, AppResources.Ok);
                                    break;
                            }

                            APIResponse = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes each listed per-user key from secure storage; any exception is reported to App
        /// Center with the shared diagnostic data.
        /// </summary>
        private async void DeleteUserInfoFromSecureStorage()
        {
            try
            {
                SecureStorage.Remove("Json_UserShifts");
                SecureStorage.Remove("UserAuthorizedModules");
                SecureStorage.Remove("JobCode");
                SecureStorage.Remove("UserInfo");
                SecureStorage.Remove("UserID");
                SecureStorage.Remove("IDEmployee");
                SecureStorage.Remove("EmailUser");
                SecureStorage.Remove("NameUser");
                SecureStorage.Remove("UserCode");
                SecureStorage.Remove("UserPlantLocation");
                SecureStorage.Remove("UsernameToRecords");
            }
            catch (Exception ex)
            {
                Dictionary<string, string> data = await SendDataToAppCenter();
                Crashes.TrackError(ex, data);
            }
        }

        /// <summary>
        /// Offers biometrics only if the device reports it available. A successful check sets
        /// BiometricData, which OnAppearing reads next time; failure leaves the preference
        /// unchanged.
        /// </summary>
        private async void AskToUseBiometrics()
        {
            var isAvailable = await CrossFingerprint.Current.IsAvailableAsync(false);

            if (isAvailable)
            {
                AuthenticationRequestConfiguration dialogConfig = new AuthenticationRequestConfiguration(AppResources.BiometricAuthentication,
                                                                                        AppResources.BiometricAuth_Integrate);

                bool wasSuccess = (await CrossFingerprint.Current.AuthenticateAsync(dialogConfig)).Authenticated;

                if (wasSuccess)
                {
                    Preferences.Set("BiometricData", true);
                }
            }
        }

        private async void PerformSupportRequired()
        {
            // Ignored while the busy status is Busy, as in the other commands.
            if (GetBusyStatus() == BusyStatus.Busy) return;

            // Opens a fixed support portal page in the system-preferred browser.
            var uri = new Uri("https://helpdesk.example/servicedesk/customer/portal/1/create/19");
            await Browser.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
        }

        #endregion

        #region Auxiliar methods

        /// <summary>
        /// Encodes the UTF-8 bytes of text as Base64; null text makes GetBytes throw, so callers
        /// pass checked, non-empty values.
        /// </summary>
        public string Base64Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        #endregion

        #region MVVM variables

        /// <summary>
        /// Bound to the remember-me switch. The value is stored first, then the confirmation below
        /// runs only when the switch is turned off with both fields filled and saved data
        /// previously loaded.
        /// </summary>
        public bool Switch
        {
            get { return swtch; }
            set { 
                SetProperty(ref swtch, value);

                if (!string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password) && !value && switchAux)
                {
                    Acr.UserDialogs.UserDialogs.Instance.Confirm(new Acr.UserDialogs.ConfirmConfig
                    {
                        Message = AppResources.DeleteUserLoginData,
                        OkText = AppResources.Yes,
                        CancelText = AppResources.No,
                        OnAction = async (confirmed) =>
                        {
                            // On confirmation, RemoveAll wipes every secure storage key, not only
                            // the credentials, and biometric sign-in is switched off. If declined,
                            // the switch stays off but the stored data remain.
                            if (confirmed)
                            {
                                Preferences.Set("RememberMe", false);
                                Username = "";
                                Password = "";

                                SecureStorage.RemoveAll();
                                Preferences.Set("BiometricData", false);
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Any assignment, including an empty one from Clear, removes the empty-field flag once it
        /// has been raised.
        /// </summary>
        public string Username
        {
            get { return username; }
            set { 
                SetProperty(ref username, value);
                if (EmptyUser)
                    EmptyUser = false;
            }
        }

        public string Password
        {
            get { return password; }
            set { 
                SetProperty(ref password, value);
                if (EmptyPass)
                    EmptyPass = false;
            }
        }
        public bool EmptyUser
        {
            get { return _emptyUser; }
            set
            {
                SetProperty(ref _emptyUser, value);
            }
        }

        public bool EmptyPass
        {
            get { return _emptyPass; }
            set
            {
                SetProperty(ref _emptyPass, value);
            }
        }

        public ICommand LoginCommand
        {
            get
            {
                if (_loginCommand == null)
                    _loginCommand = new Command(OnLoginClicked);
                return _loginCommand;
            }
        }
        public ICommand ClearCommand
        {
            get
            {
                if (clearCommand == null)
                    clearCommand = new Command(Clear);
                return clearCommand;
            }
        }
        /// <summary>
        /// Clears only the password; the username and the saved data are kept.
        /// </summary>
        void Clear()
        {
            Password = "";
        }


        public ICommand SupportRequired
        {
            get
            {
                if (supportRequired == null)
                    supportRequired = new Command(PerformSupportRequired);
                return supportRequired;
            }
        }
        /// <summary>
        /// Set to true by OnAppearing before every check.
        /// </summary>
        public bool IsUpdated { get => _isUpdated; set => SetProperty(ref _isUpdated, value); }
        #endregion
    }
}
