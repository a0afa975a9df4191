using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Resources;
using GEOS.ViewModels.Common;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels
{
    /// <summary>
    /// Class for the profile page
    /// </summary>
    public class ProfilePageViewModel : BaseViewModel
    {
        /// <summary>
        /// model to store values of info given from login
        /// </summary>
        public PhotoResponse PhotoResponse;

        /// <summary>
        /// User info model
        /// </summary>
        UserInfo UserInfo;

        /// <summary>
        /// string containing infos of user
        /// </summary>
        public string _userInfosJson;

        /// <summary>
        /// string name of user
        /// </summary>
        string _nameOfUser;

        /// <summary>
        /// Username of user
        /// </summary>
        string _username;

        /// <summary>
        /// Email of user
        /// </summary>
        string _email;

        /// <summary>
        /// Plant of user
        /// </summary>
        string _plant;

        /// <summary>
        /// Photo of user 
        /// </summary>
        ImageSource _userPhoto;

        /// <summary>
        /// is background needed for photo in profile page
        /// </summary>
        bool _isBackgroundNeeded;

        /// <summary>
        /// Constructor for model
        /// </summary>
        public ProfilePageViewModel()
        {

        }

        /// <summary>
        /// Called when the page appears, gets the user info and loads it in the UI
        /// </summary>
        public async void OnAppearing()
        {
            //starting user dialogs
            UserDialogs.Instance.ShowLoading(Title = AppResources.Loading);

            // Short pause so the loading dialog is drawn before the storage and JSON work starts.
            await Task.Delay(200);

            // The impersonation flag and the impersonated name live in Preferences, not in the
            // stored user info, so they are read here on every appearance.
            IsImpersonate = Preferences.Get("IsImpersonate", false);

            //setting welcome title if is impersonate
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }

            //getting user info
            await GetUserInfo();

            //loading info in UI
            await LoadUserInfos();
        }

        /// <summary>
        /// Method to load user infos, when there are no exceptions
        /// </summary>
        /// <returns></returns>
        public async Task LoadUserInfos()
        {
            // Runs after GetUserInfo even when that failed; UserInfo is then null and the first
            // access throws, which lands in the catch below and shows a second alert.
            try
            {
                if (!String.IsNullOrEmpty(UserInfo.DisplayName))
                {
                    NameOfUser = UserInfo.DisplayName;
                }
                else
                {
                    // With no display name the two parts are joined by a space, so a missing first
                    // or last name leaves a leading or trailing space.
                    NameOfUser = UserInfo.FirstName + " " + UserInfo.LastName;
                }

                Username = UserInfo.UserName;

                Email = UserInfo.Email;

                Plant = UserInfo.Plant;

                // Set before the photo is decoded, so the background flag is already applied if
                // PhotoToOpen is not valid base64 and the photo is left unchanged.
                IsBackgroundNeeded = UserInfo.IsDefaultPhoto;

                //getting photo byte[] from base64
                byte[] Base64Stream = Convert.FromBase64String(UserInfo.PhotoToOpen);

                //passing to image source
                UserPhoto = ImageSource.FromStream(() =>
                {
                    // A new stream is made on each call because the image source may invoke this
                    // factory more than once and a read stream cannot be reused.
                    return new MemoryStream(Base64Stream);
                });
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error loading info, please contact support! ", "Ok");
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                // Keeps the loading dialog up briefly so it does not flash; HideLoading runs
                // whether or not loading succeeded.
                await Task.Delay(200);
                //stops user dialogs
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Method to get user info stored from login
        /// </summary>
        /// <returns></returns>
        public async Task GetUserInfo()
        {
            try
            {
                // A missing key yields null, replaced by an empty string so UnescapeDataString
                // gets a value; deserializing that empty text leaves UserInfo null.
                string UserInfoText = Uri.UnescapeDataString(await SecureStorage.GetAsync("UserInfo") ?? string.Empty);

                // The stored text is percent-escaped JSON, so it is unescaped first and then
                // deserialized.
                UserInfo = JsonConvert.DeserializeObject<UserInfo>(UserInfoText);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error getting user info, please contact support!", "Ok");
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, await SendDataToAppCenter());
            }
        }

        /// <summary>
        /// username property
        /// </summary>
        public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        /// <summary>
        /// Email property
        /// </summary>
        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        /// <summary>
        /// Plant property
        /// </summary>
        public string Plant
        {
            get => _plant;
            set => SetProperty(ref _plant, value);
        }

        /// <summary>
        /// Name of user property
        /// </summary>
        public string NameOfUser
        {
            get => _nameOfUser;
            set => SetProperty(ref _nameOfUser, value);
        }

        /// <summary>
        /// is background needed property
        /// </summary>
        public bool IsBackgroundNeeded
        {
            get => _isBackgroundNeeded;
            set => SetProperty(ref _isBackgroundNeeded, value);
        }

        /// <summary>
        /// User Photo property
        /// </summary>
        public ImageSource UserPhoto
        {
            get => _userPhoto;
            set => SetProperty(ref _userPhoto, value);
        }
    }
}
