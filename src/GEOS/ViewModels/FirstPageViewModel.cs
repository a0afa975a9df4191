/*
 * Drives the landing screen after sign-in. When Shell navigation supplies a Username, the view
 * model fetches that user from the API and checks that the account matches its linked employee. It
 * then saves profile fields to SecureStorage and Preferences and fills ModuleList with the user's
 * authorized modules. Picking a module goes through PerformLoadPageModule, which maps the module
 * acronym to a Shell route, with some routes gated by a fixed list of employee Ids. User is shared
 * state: ExecuteLoadCommand sets it, and GetUserInfos, the save helpers and module navigation all
 * read User.Users[0], so they only work after a successful load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using DiacriticsExtensions = Diacritics.Extensions.StringExtensions;

// For more information about QueryProperty see:
// https://docs.microsoft.com/xamarin/xamarin-forms/app-fundamentals/shell/navigation#passing-more-than-one-parameter-using-a-query

namespace GEOS.ViewModels
{
    /// <summary>
    /// Shell copies the "Username" query parameter into the Username property, and that setter
    /// starts the load; for example, ImpersonatePageViewModel navigates to
    /// "//FirstPage?Username=abc", which sets Username to "abc".
    /// </summary>
    [QueryProperty(nameof(Username), nameof(Username))]
    public class FirstPageViewModel : BaseViewModel
    {
        #region Attributes
        APIServices api;

        /// <summary>
        /// Holds the last response from GetInfoUser; almost every later step reads its first entry,
        /// Users[0].
        /// </summary>
        public UserLogged User;
        /// <summary>
        /// Filled by GetUserInfos, then serialized to JSON, broadcast through MessagingCenter and
        /// stored under "UserInfo".
        /// </summary>
        public UserInfo UserInfo;

        /// <summary>
        /// Holds the most recent photo response; GetUserInfos overwrites it with the default-photo
        /// response when the user's own photo is empty.
        /// </summary>
        public PhotoResponse PhotoResponse;

        /// <summary>
        /// Username of the last load that finished without error; ExecuteLoadCommand compares it
        /// with Username to skip reloading the same account.
        /// </summary>
        string UsernameAux;

        private string _username;
        bool _isVisible;
        bool _noModules;
        AuthorizedModule _selectedModule;
        private ObservableCollection<AuthorizedModule> _moduleList;
        private bool _conectionError;
        Xamarin.Forms.FlyoutBehavior _flyoutBehavior;
        
        Command tryAgain;
        Command _loadModulePageTapped;

        /// <summary>
        /// Linked-employee Ids compared in PerformLoadPageModule: an Id in this list opens the real
        /// CRM and WMS pages, and any other Id is sent to UnfunctionalPage instead.
        /// </summary>
        private static readonly List<int> PermissionHideContent = new List<int>() { 2549, 1252, 2195, 1253 };


        #endregion

        #region Properties
        public string Username
        {
            get => _username;
            set
            {
                SetProperty(ref _username, value);

                // Loads only while no error is being shown and the value is not empty; after a
                // failure, the reload comes from TryAgain instead. A setter cannot await, so the
                // load is queued on the main thread and nothing waits for it to finish.
                if (!ConectionError && ! String.IsNullOrEmpty(value))
                    Device.BeginInvokeOnMainThread(async () => await ExecuteLoadCommand());
            }
        }
        public ObservableCollection<AuthorizedModule> ModuleList
        {
            get => _moduleList;
            set => SetProperty(ref _moduleList, value);
        }
        public bool IsVisible 
        { 
            get => _isVisible; 
            set
            {
                SetProperty(ref _isVisible, value);

                // The flyout menu is enabled only while the content is visible, so it stays
                // disabled until a load succeeds.
                if (value)
                    FlyoutBehavior = Xamarin.Forms.FlyoutBehavior.Flyout;
                else
                    FlyoutBehavior = Xamarin.Forms.FlyoutBehavior.Disabled;
            }
        }
        public bool NoModules { get => _noModules; set => SetProperty(ref _noModules, value); }
        public bool ConectionError { get => _conectionError; set => SetProperty(ref _conectionError, value); }
        public Xamarin.Forms.FlyoutBehavior FlyoutBehavior { get => _flyoutBehavior; set => SetProperty(ref _flyoutBehavior, value); }
        /// <summary>
        /// Created on first access and reused; the command passes the tapped AuthorizedModule to
        /// PerformLoadPageModule.
        /// </summary>
        public ICommand LoadModulePageTapped => _loadModulePageTapped ?? (_loadModulePageTapped = new Command<AuthorizedModule>(PerformLoadPageModule));
        public AuthorizedModule SelectedModule
        {
            get => _selectedModule;
            set
            {
                SetProperty(ref _selectedModule, value);
                // Assigning a selection navigates at once, so choosing a module in a list opens
                // its page without a separate tap command.
                PerformLoadPageModule(value);
            }
        }
        public ICommand TryAgain => tryAgain ?? (tryAgain = new Command(PerformTryAgain));
        #endregion

        #region Constructor
        /// <summary>
        /// Starts with an empty module list and hidden content; setting IsVisible to false also
        /// leaves the flyout disabled.
        /// </summary>
        public FirstPageViewModel()
        {
            DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar("#00509F");

            api = new APIServices();
            UserInfo = new UserInfo();

            ConectionError = false;
            IsVisible = false;

            // Made once here; later loads clear and refill this same instance, so bindings keep
            // pointing at the same collection.
            ModuleList = new ObservableCollection<AuthorizedModule>();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Turns a module's Acronym into a Shell route; any acronym without its own case goes to
        /// UnfunctionalPage with the acronym passed as NameModule.
        /// </summary>
        async void PerformLoadPageModule(AuthorizedModule moduleSelected)
        {
            // Taps are ignored while the view model reports Busy.
            if (GetBusyStatus() == BusyStatus.Busy) return;

            switch (moduleSelected.Acronym)
            {
                case "HRM":
                    // HRM permissions travel in the query string as JSON after
                    // ReplaceSpecialCharactersToSerialize; when there are no permissions, an empty
                    // string is sent.
                    string attendanceUserPermissions = moduleSelected.Permissions != null ? JsonConvert.SerializeObject(moduleSelected.Permissions) : "";
                    await Shell.Current.GoToAsync("HRMpage?Permissions_String=" + ReplaceSpecialCharactersToSerialize(attendanceUserPermissions));
                    break;
                case "SRM":
                    await Shell.Current.GoToAsync(nameof(Views.SRM.SRMpage));
                    break;
                case "SCM":
                    // The SCM module opens the route registered as "CCMPage".
                    await Shell.Current.GoToAsync("CCMPage");
                    break;
                case "PCM":
                    await Shell.Current.GoToAsync(nameof(Views.PCM.PCMpage));
                    break;
                case "CRM":

                    // CRM opens only when the linked employee's Id is in PermissionHideContent;
                    // for example, Id 2549 opens CRMPage, while any Id not in the list gets
                    // UnfunctionalPage.
                    if (PermissionHideContent.Contains(User.Users[0].LinkedEmployee.Id))
                        await Shell.Current.GoToAsync(nameof(Views.CRM.CRMPage));
                    else
                        await Shell.Current.GoToAsync(nameof(UnfunctionalPage) + "?NameModule=" + moduleSelected.Acronym);

                    break;
                case "WMS":

                    // WMS allows the Ids in PermissionHideContent plus two more Ids checked
                    // directly here.
                    if (PermissionHideContent.Contains(User.Users[0].LinkedEmployee.Id) || User.Users[0].LinkedEmployee.Id == 1306 || User.Users[0].LinkedEmployee.Id == 1133)
                        await Shell.Current.GoToAsync(nameof(Views.WMS.WMSPage));
                    else
                        await Shell.Current.GoToAsync(nameof(UnfunctionalPage) + "?NameModule=" + moduleSelected.Acronym);

                    break;
                case "TSM":
                    string userPermissions = moduleSelected.Permissions != null ? JsonConvert.SerializeObject(moduleSelected.Permissions) : "";
                    // TSM permissions are passed through SecureStorage rather than the route, and
                    // they are written before navigating so the TSM page finds them already
                    // stored.
                    await SecureStorage.SetAsync("TSM_UserPermissions", userPermissions);
                    await Shell.Current.GoToAsync(nameof(Views.TSM.TSMPage));
                    break;
                default:
                    await Shell.Current.GoToAsync(nameof(UnfunctionalPage) + "?NameModule=" + moduleSelected.Acronym);
                    break;
            }

        }
        /// <summary>
        /// Loads the user named by Username in two stages. The first stage resets the UI, reads the
        /// impersonation preferences and calls GetInfoUser; if that throws, it shows a
        /// no-connection popup and reports the error. The finally block then checks User and hands
        /// validation, saving and module filling to the main thread.
        /// </summary>
        async Task ExecuteLoadCommand()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;

            // Skips the load when this username was already loaded; for example, after a
            // successful load of "abc", setting "abc" again does nothing and setting "xyz"
            // reloads. UsernameAux is only set on success, so a failed username can be retried.
            if (string.IsNullOrEmpty(UsernameAux) || !UsernameAux.Equals(Username))
            {
                try
                {
                    IsVisible = false;
                    NoModules = false;
                    ModuleList.Clear();

                    // When impersonating, ImpersonateUser becomes the localized "identified as"
                    // text followed by the stored impersonated username.
                    IsImpersonate = Preferences.Get("IsImpersonate", false);
                    if (IsImpersonate)
                        ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");

                    User = await api.GetInfoUser(Username);
                }
                catch (Exception ex)
                {
                    PopUpNoConnection pop = new PopUpNoConnection(null, null, ex);
                    await PopupNavigation.Instance.PushAsync(pop, true);

                    Crashes.TrackError(ex, await SendDataToAppCenter());
                }
                finally
                {
                    // Runs whether or not the fetch threw; a null User or a response without
                    // success ends in the error state and hides the loading dialog.
                    if (User != null && User.success)
                    {
                        // BeginInvokeOnMainThread only queues this work, so ExecuteLoadCommand
                        // returns before validation, saving and module filling have finished.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (User.Users != null && User.Users.Count > 0)
                            {
                                // Any problem in this block sets error; the finally block then
                                // decides between showing the content and setting ConectionError.
                                bool error = false;

                                try
                                {
                                    if (User.Users[0].LinkedEmployee == null)
                                    {
                                        error = true;
                                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, "There are errors in your GEOS user information, please contact support if the error persists.\r\n'jsmith@company.example' or 'mjones@company.example'", AppResources.Ok);
                                    }
                                    else
                                    {

                                        // Names are lowercased, trimmed and stripped of diacritics
                                        // so the user and employee names can be compared by
                                        // containment.
                                        string userEmployeeName = DiacriticsExtensions.RemoveDiacritics(User.Users[0].LinkedEmployee.FirstName.ToLower().Trim());
                                        string userName = DiacriticsExtensions.RemoveDiacritics(User.Users[0].FirstName.ToLower().Trim());
                                        string userEmployeeLastName = DiacriticsExtensions.RemoveDiacritics(User.Users[0].LinkedEmployee.LastName.ToLower().Trim());
                                        string userLastName = DiacriticsExtensions.RemoveDiacritics(User.Users[0].LastName.ToLower().Trim());

                                        // The account is rejected when the returned UserName
                                        // differs from the requested Username, ignoring case and
                                        // outer spaces. It is also rejected when neither first
                                        // name contains the other and neither last name contains
                                        // the other. For example, user "José" with employee "Jose
                                        // Maria" gives "jose" and "jose maria"; the second
                                        // contains the first, so the account passes.
                                        if (!Username.Trim().ToLower().Equals(User.Users[0].UserName.Trim().ToLower()) || User.Users[0].LinkedEmployee == null || (!userName.Contains(userEmployeeName) && !userEmployeeName.Contains(userName) && !userLastName.Contains(userEmployeeLastName) && !userEmployeeLastName.Contains(userLastName)))
                                        {
                                            error = true;

                                            await Application.Current.MainPage.DisplayAlert(AppResources.Error, "There are errors in your GEOS user information, please contact support if the error persists.\r\n'jsmith@company.example' or 'mjones@company.example'", AppResources.Ok);
                                        }
                                        else
                                        {
                                            ConectionError = false;

                                            // The impersonation permission is refreshed only for a
                                            // real sign-in, so loading an impersonated account
                                            // does not overwrite the signed-in user's setting.
                                            if (!IsImpersonate)
                                            {
                                                // Toggles impersonate permission
                                                if (User.Users[0].IsImpersonate.ToLower().Equals("true"))
                                                {
                                                    Preferences.Set("ImpersonatePermission", true);
                                                    // Keeps the real account's username so it is still
                                                    // on hand after another user is impersonated.
                                                    await SecureStorage.SetAsync("UsernameToPossibleImpersonate", User.Users[0].UserName); 
                                                }
                                                else
                                                    Preferences.Set("ImpersonatePermission", false);
                                            }

                                            // Saves user info to sharePreferences
                                            SaveIDEmployee(User.Users[0].LinkedEmployee.Id);
                                            SaveEmailUser(User.Users[0].Email);
                                            // Uses the employee's DisplayName when it is set;
                                            // otherwise the first and last names are joined with a
                                            // space.
                                            SaveNameUser(string.IsNullOrEmpty(User.Users[0].LinkedEmployee.DisplayName) ? User.Users[0].LinkedEmployee.FirstName + " " + User.Users[0].LinkedEmployee.LastName : User.Users[0].LinkedEmployee.DisplayName);
                                            SaveUserID(User.Users[0].Id);
                                            SaveJobCode(User.Users[0].LinkedEmployee.JobDescription.JobCode);
                                            // These save helpers are async void, so each one
                                            // starts and returns at once; each catches its own
                                            // failure and shows its own alert instead of stopping
                                            // this sequence.
                                            SaveShifts();
                                            SaveUserCode(User.Users[0].LinkedEmployee.Code);
                                            SaveUserPlantLocation(User.Users[0].Plant);
                                            SaveUserRegion(User.Users[0].Region);
                                            SaveUserCountry(User.Users[0].Country);

                                            // Stores the username as requested, not the UserName
                                            // returned by the server.
                                            SaveUsernameToSomeRecords(Username);

                                            // Creates infos to present on sidebar
                                            await GetUserInfos();

                                            // Verifies user authorized modules
                                            if (User.Users[0].AuthorizedModules != null && User.Users[0].AuthorizedModules.Count > 0)
                                            {
                                                // The module list is saved to SecureStorage before
                                                // ModuleList is filled; a user with no modules
                                                // instead gets NoModules set to true.
                                                SaveAuthorizedModules();

                                                foreach (var mod in User.Users[0].AuthorizedModules)
                                                {
                                                    // Each module is copied into a new item whose icon
                                                    // URI is built from its acronym and cached for 60
                                                    // minutes.
                                                    ModuleList.Add(new AuthorizedModule()
                                                    {
                                                        Id = mod.Id,
                                                        Name = mod.Name,
                                                        Acronym = mod.Acronym,
                                                        HtmlColor = mod.HtmlColor,
                                                        ModuleImage = new UriImageSource
                                                        {
                                                            Uri = new Uri("https://api.company.example/GEOS/Images.aspx?filepath=/Images/GeosModules/" + mod.Acronym + ".png"),
                                                            CacheValidity = TimeSpan.FromMinutes(60)
                                                        },
                                                        Permissions = mod.Permissions
                                                    });
                                                }
                                            }
                                            else
                                                NoModules = true;
                                        }

                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any exception during validation or saving counts as a failed
                                    // load, so the content stays hidden.
                                    error = true;

                                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Major Failure, please try again in a moment or contact support! 'jsmith@company.example'", AppResources.Ok);

                                    Crashes.TrackError(ex, await SendDataToAppCenter());
                                }
                                finally
                                {
                                    if (!error)
                                    {
                                        // Remembering the username here, and only here, is what
                                        // lets the next identical Username assignment skip the
                                        // reload.
                                        UsernameAux = Username;

                                        IsVisible = true;

                                        // Waits 200 ms after showing the content before hiding the
                                        // loading dialog.
                                        await Task.Delay(200);
                                        UserDialogs.Instance.HideLoading();
                                    }
                                    else
                                    {
                                        // Setting ConectionError stops the Username setter from
                                        // starting new loads until TryAgain runs.
                                        ConectionError = true;

                                        UserDialogs.Instance.HideLoading();
                                    }
                                }
                            }
                            else
                            {
                                // An empty Users list shows the server's own error text.
                                await Application.Current.MainPage.DisplayAlert(AppResources.Error, User.error.info, AppResources.Ok);

                                ConectionError = true;
                                UserDialogs.Instance.HideLoading();
                            }
                        });
                    }
                    else
                    {
                        ConectionError = true;

                        UserDialogs.Instance.HideLoading();
                    }
                }
            }
        }
        /// <summary>
        /// Clears the flag stored under "ItsComingFromNotification", hides the loading dialog and
        /// opens the attendance manager route under HRMpage on the main thread.
        /// </summary>
        async void GoToRoute()
        {
            Xamarin.Essentials.Preferences.Set("ItsComingFromNotification", false);
            UserDialogs.Instance.HideLoading();
            Device.BeginInvokeOnMainThread(async () => { await Shell.Current.GoToAsync("HRMpage/AttendancesManager"); });
        }
        /// <summary>
        /// Fills UserInfo for the sidebar. The names come from the linked employee when there is
        /// one, and the photo comes from the employee or user photo call. An empty photo falls back
        /// to the default photo for the user's gender. A failed photo response sets error, which
        /// skips filling the remaining fields and SaveUserInfos.
        /// </summary>
        async Task GetUserInfos()
        {
            var user = User.Users[0];

            bool error = false;

            try
            {
                if (user.LinkedEmployee == null)
                {
                    UserInfo.FirstName = user.FirstName;
                    UserInfo.LastName = user.LastName;

                    PhotoResponse = await api.GetPhotoUser(user.Id);
                }
                else
                {
                    UserInfo.FirstName = user.LinkedEmployee.FirstName;
                    UserInfo.LastName = user.LinkedEmployee.LastName;
                    UserInfo.DisplayName = user.LinkedEmployee.DisplayName;

                    PhotoResponse = await api.GetPhotoEmployee(user.LinkedEmployee.Id, true);
                }

                if (PhotoResponse != null)
                {
                    if (PhotoResponse.success)
                    {
                        if (!String.IsNullOrEmpty(PhotoResponse.Photo.Contents))
                        {
                            UserInfo.PhotoToOpen = PhotoResponse.Photo.Contents;
                            UserInfo.IsDefaultPhoto = false;
                        }
                        else
                        {
                            // The default photo is chosen by gender Id, and IsDefaultPhoto records
                            // that the fallback was used.
                            PhotoResponse = await api.GetPhotoDefault(user.Gender.Id);
                            if (PhotoResponse != null)
                            {
                                if (PhotoResponse.success)
                                {
                                    if (!String.IsNullOrEmpty(PhotoResponse.Photo.Contents))
                                    {
                                        UserInfo.PhotoToOpen = PhotoResponse.Photo.Contents;
                                        UserInfo.IsDefaultPhoto = true;
                                    }
                                    else
                                        UserInfo.PhotoToOpen = "";
                                }
                                else
                                {
                                    await Application.Current.MainPage.DisplayAlert("Error", "Error loading default photo.", "Ok");
                                    error = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        error = true;
                        await Application.Current.MainPage.DisplayAlert("Error", "Photo was not successfully returned from api.", "Ok");
                    }
                }
                else
                {
                    error = true;
                    await Application.Current.MainPage.DisplayAlert("Error", "Error trying load user photo.", "Ok");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only reported and do not set error, so the finally block still
                // tries to fill the fields and save UserInfo.
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                if (!error)
                {
                    UserInfo.LinkedEmployeeID = user.LinkedEmployee.Id;
                    UserInfo.UserName = user.UserName;
                    UserInfo.Email = user.Email;
                    UserInfo.Plant = user.Plant;
                    UserInfo.JobDescription = user.LinkedEmployee.JobDescription;

                    // Runs only when every photo step succeeded, so on failure UserInfo is neither
                    // broadcast nor stored.
                    await SaveUserInfos();
                }
            }
        }
        /// <summary>
        /// Shows the loading dialog, waits 500 ms, then reloads. ExecuteLoadCommand does not check
        /// ConectionError, and UsernameAux is unchanged after a failure, so the same username is
        /// fetched again.
        /// </summary>
        async void PerformTryAgain()
        {
            UserDialogs.Instance.ShowLoading(Resources.AppResources.Loading);
            await Task.Delay(500);

            await ExecuteLoadCommand();
        }
        async void SaveShifts()
        {
            try
            {
                // The linked employee's Shifts are stored as JSON under "Json_UserShifts".
                string shifts = JsonConvert.SerializeObject(User.Users[0].LinkedEmployee.Shifts);
                await SecureStorage.SetAsync("Json_UserShifts", shifts);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error saving user´s shifts, please contact support!", "Ok");
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
        }

        async Task SaveUserInfos()
        {
            // After a 50 ms delay, the JSON is sent as the sender of the "UserInfos" message, so
            // subscribers must expect a string sender. It is then stored through SaveUserInfosSS.
            await Task.Delay(50);
            string userOptionsSS = JsonConvert.SerializeObject(UserInfo);
            MessagingCenter.Send(userOptionsSS, "UserInfos");
            SaveUserInfosSS(userOptionsSS);
        }

        public async void SaveAuthorizedModules()
        {
            try
            {
                String authModules = JsonConvert.SerializeObject(User.Users[0].AuthorizedModules);
                // The stored module JSON has already passed through
                // ReplaceSpecialCharactersToSerialize, so anything that reads
                // "UserAuthorizedModules" gets that transformed text.
                authModules = ReplaceSpecialCharactersToSerialize(authModules);
                await SecureStorage.SetAsync("UserAuthorizedModules", authModules);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Error saving user authorized modules, please contact support!", AppResources.Ok);
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
        }
        public async void SaveJobCode(string jobCode)
        {
            try
            {
                await SecureStorage.SetAsync("JobCode", jobCode);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error saving Job Code, please contact support!", "Ok");
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
        }
        public async void SaveUserInfosSS(string json)
        {
            try
            {
                // Convert.ToString on a string returns that same string, so the JSON is stored
                // unchanged.
                await SecureStorage.SetAsync("UserInfo", System.Convert.ToString(json));
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error saving User Infos, please contact support!  ", "Ok");
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
        }

        public async void SaveUserID(int id)
        {
            try
            {
                // Integer Ids are stored as text, because SecureStorage values are strings.
                await SecureStorage.SetAsync("UserID", System.Convert.ToString(id));
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error saving User ID, please contact support!", "Ok");
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
        }
        public async void SaveIDEmployee(int id)
        {
            try
            {
                await SecureStorage.SetAsync("IDEmployee", System.Convert.ToString(id));
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error saving ID Employee, please contact support!", "Ok");
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
        }
        public async void SaveEmailUser(string email)
        {
            try
            {
                await SecureStorage.SetAsync("EmailUser", email);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error saving user email, please contact support!", "Ok");
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
        }
        public async void SaveNameUser(string name)
        {
            try
            {
                await SecureStorage.SetAsync("NameUser", name);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error saving user´s name, please contact support!", "Ok");
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
        }
        public async void SaveUserCode(string code)
        {
            try
            {
                await SecureStorage.SetAsync("UserCode", code);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error saving user´s code, please contact support!", "Ok");
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
        }
        public async void SaveUserPlantLocation(string plant)
        {
            try
            {
                await SecureStorage.SetAsync("UserPlantLocation", plant);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error saving user´s plant, please contact support!", "Ok");
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
        }
        public async void SaveUserRegion(string region)
        {
            try
            {
                await SecureStorage.SetAsync("UserRegion", region);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error saving user´s region, please contact support!", "Ok");
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
        }
        public async void SaveUserCountry(string country)
        {
            try
            {
                await SecureStorage.SetAsync("UserCountry", country);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error saving user´s country, please contact support!", "Ok");
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
        }
        public async void SaveUsernameToSomeRecords(string username)
        {
            try
            {
                await SecureStorage.SetAsync("UsernameToRecords", username);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error saving username, please contact support!", "Ok");
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
        }

        #endregion
    }
}
