/*
 * Lets a user enter another account's username to impersonate. PerformCheckUser asks the API
 * whether the user exists. On success, it stores the IsImpersonate and ImpersonateUser preferences
 * and navigates to FirstPage with the lowercased username as the query value, where
 * FirstPageViewModel loads that account. OnAppearing leaves the page when impersonation is already
 * active.
 */
using System;
using System.Windows.Input;
using GEOS.ViewModels.Common;
using Xamarin.Forms;
using GEOS.Services;
using GEOS.Models;
using GEOS.Resources;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using GEOS.Views;

namespace GEOS.ViewModels
{
    public class ImpersonatePageViewModel : BaseViewModel
    {
        #region Attributes

        APIServices api;
        public UserLogged User;

        private string _errorInfo;
        private string _username;
        private bool _wrongUser;

        Command checkUser;
        Command cancelCommand;

        #endregion

        #region Properties
        public string ErrorInfo { get => _errorInfo; set => SetProperty(ref _errorInfo, value); }
        public string Username { get => _username; set => SetProperty(ref _username, value); }
        public bool WrongUser { get => _wrongUser; set => SetProperty(ref _wrongUser, value); }

        public ICommand CheckUser => checkUser ?? (checkUser = new Command(PerformCheckUser));

        public ICommand CancelCommand => cancelCommand ?? (cancelCommand = new Command(Cancel)); 
        #endregion

        #region Constructor
        public ImpersonatePageViewModel()
        {
            api = new APIServices();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Reads the impersonation preference each time the page appears and navigates back a level
        /// when it is already set, so a second impersonation cannot start on top of the first.
        /// </summary>
        public async  void OnAppearing()
        {
            IsImpersonate = Xamarin.Essentials.Preferences.Get("IsImpersonate", false);

            if(IsImpersonate)
                await Shell.Current.GoToAsync("..");

        }

        /// <summary>
        /// An empty Username shows the MissUser message without calling the API; otherwise the
        /// loading dialog stays up until navigation or an error.
        /// </summary>
        async void PerformCheckUser()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;

            WrongUser = false;

            if (string.IsNullOrEmpty(Username))
            {
                WrongUser = true;
                ErrorInfo = AppResources.MissUser;
            }
            else
            {
                UserDialogs.Instance.ShowLoading(Title = AppResources.Loading);

                try
                {
                    User = await api.GetInfoUser(Username);

                    // Accepts the name only when the response succeeded and returned at least one
                    // user; otherwise the server's error text is shown under the field.
                    if (User != null && User.success && User.Users.Count > 0)
                    {
                        Xamarin.Essentials.Preferences.Set("IsImpersonate", true);
                        // The lowercased name is stored here and also sent in the route, and
                        // FirstPageViewModel reads this preference back to build its "identified
                        // as" text.
                        Xamarin.Essentials.Preferences.Set("ImpersonateUser", Username.ToLower());

                        string route = "//FirstPage?Username=" + Username.ToLower();
                        await Shell.Current.GoToAsync(route);
                    }
                    else
                    {
                        WrongUser = true;
                        ErrorInfo = User.error.info;
                        UserDialogs.Instance.HideLoading();
                    }
                }
                catch (Exception ex)
                {
                    // A thrown call hides the loading dialog, shows the no-connection popup and
                    // reports the exception without extra data.
                    UserDialogs.Instance.HideLoading();

                    PopUpNoConnection pop = new PopUpNoConnection(null, null, ex);
                    await PopupNavigation.Instance.PushAsync(pop, true);
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                }
            }
        }

        void Cancel()
        {
            // Cancel does nothing while busy; otherwise it pops the current page from the main
            // page's navigation stack without awaiting.
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            Application.Current.MainPage.Navigation.PopAsync();
        } 
        #endregion
    }
}
