using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using Plugin.FirebasePushNotification;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels
{
    /// <summary>
    /// Class for the Settings page
    /// </summary>
    public class SettingsPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Api service
        /// </summary>
        private APIServices api;

        /// <summary>
        /// model to store idioms of all the app supported
        /// </summary>
        LanguagesResponse AllLanguages;

        /// <summary>
        /// model to store all currencys
        /// </summary>
        CurrencysResponse Currencys;

        /// <summary>
        /// Variable of getting the iso
        /// </summary>
        public string CurrentISO;

        /// <summary>
        /// The backing store for the <see cref="SupportedLanguages"/> property.
        /// </summary>
        ObservableCollection<Language> _supportedLanguages;

        /// <summary>
        /// The backing store for the <see cref="SelectedLanguage"/> property.
        /// </summary>
        Language _selectedLanguage;

        /// <summary>
        /// Currency selected
        /// </summary>
        CurrencyItem _currencySelected;

        /// <summary>
        /// CurrencyList
        /// </summary>
        ObservableCollection<CurrencyItem> _currencyList;

        /// <summary>
        /// variable for the visible
        /// </summary>
        bool _visible;

        /// <summary>
        /// Variable for the impersonate permission
        /// </summary>
        bool _impersonatePermission;

        /// <summary>
        /// Variable of the impersonate being activated
        /// </summary>
        bool _switchImpersonate;

        /// <summary>
        /// Variable of the fingerprint switch
        /// </summary>
        bool _biometricAuthSwitch;

        /// <summary>
        /// Variable of the prefer item counter
        /// </summary>
        int _counterItemsInPages;

        /// <summary>
        /// Variable to open notifications receiving or not and change the topic
        /// </summary>
        bool _notificationPermissionSwitch;

        /// <summary>
        /// Variable of the topic
        /// </summary>
        string _topicNotification;

        /// <summary>
        /// Save button command
        /// </summary>
        public Command SaveButton { get; }

        /// <summary>
        /// Constructor for model
        /// </summary>
        public SettingsPageViewModel()
        {
            // The command is created before the collections exist, but it only reads them when
            // executed.
            SaveButton = new Command(PerformSaveButton);
            //creating new api instance
            api = new APIServices();

            //creating observable collections
            SupportedLanguages = new ObservableCollection<Language>();
            // Both collections are created once and only cleared and refilled later, so bindings
            // keep the same instances.
            CurrencysList = new ObservableCollection<CurrencyItem>();
        }

        /// <summary>
        /// Called when the page appears, sets the impersonate state and loads the infos
        /// </summary>
        public async void OnAppearing()
        {
            // The settings stay hidden until languages and currencies have loaded, since saving
            // reads SelectedLanguage and CurrencySelected.
            Visible = false;
            //starting user dialogs
            UserDialogs.Instance.ShowLoading(AppResources.Loading);

            //getting identified as user
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");

                //getting impersonate permission
                ImpersonatePermission = true;
            }
            else
            {
                // When not impersonating, whether the impersonation switch may be shown comes from
                // the stored permission; setting it to true also syncs SwitchImpersonate.
                ImpersonatePermission = Preferences.Get("ImpersonatePermission", false);
            }

            //getting infos
            await LoadInfos();
        }

        /// <summary>
        /// Method to load all the info, when there are no exceptions
        /// </summary>
        async Task LoadInfos()
        {
            try
            {
                //getting all idioms and currencys of the api
                AllLanguages = await api.GetLanguages();
                // If languages load but currencies fail, AllLanguages keeps its value and the
                // finally check fails on Currencys alone.
                Currencys = await api.GetAllCurrencys();
            }
            //No connection/exception thrown
            catch (Exception ex)
            {
                PopUpNoConnection popUpError = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUpError, true);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                // Only when both lists are present are the controls filled and shown; otherwise
                // the page stays hidden behind the no-connection popup.
                if (AllLanguages != null && Currencys != null)
                {
                    //setting switch value from preferences
                    BiometricAuthSwitch = Preferences.Get("BiometricData", false);

                    //setting switch value from preferences
                    CounterItemsInPages = Preferences.Get("CounterItemsInPages", 100);

                    //setting switch value from preferences
                    NotificationPermissionSwitch = Preferences.Get("NotificationPermission", false);

                    //setting topic value from preferences
                    TopicNotification = Preferences.Get("TopicNotification", "");

                    //display languages available from user
                    DisplayLanguages();

                    //display currencies available
                    DisplayCurrencies();

                    // From here on SelectedLanguage and CurrencySelected are filled, which the
                    // save command relies on.
                    Visible = true;
                }

                //stops user dialogs
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Method to set the button Command
        /// </summary>
        async void PerformSaveButton()
        {
            // Returns without showing the loading dialog, so the HideLoading at the end is not
            // needed on this path.
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            //starting user dialogs
            UserDialogs.Instance.ShowLoading(AppResources.Saving);

            await Task.Delay(200);

            // Each setting is compared with its stored value and nothing happens unless one
            // differs; the topic text alone does not count as a change.
            if (!CurrentISO.Equals(SelectedLanguage.ISO2) || (CurrencySelected != null && !Preferences.Get("PrefCurrency", "EUR").Equals(CurrencySelected.Code)) || Preferences.Get("BiometricData", false) != BiometricAuthSwitch || CounterItemsInPages != Preferences.Get("CounterItemsInPages", 100) || Preferences.Get("NotificationPermission", false) != NotificationPermissionSwitch)
            {
                //change pref of currency if needed
                if (CurrencySelected != null && !Preferences.Get("PrefCurrency", "EUR").Equals(CurrencySelected.Code))
                {
                    //change preference currency
                    Preferences.Set("PrefCurrency", CurrencySelected.Code);

                    // Short pause before the alert so it appears over the loading dialog.
                    await Task.Delay(200);
                    await Application.Current.MainPage.DisplayAlert(AppResources.Currency, AppResources.PrefCurrencyChaged, AppResources.Ok);
                }

                //change language
                if (!CurrentISO.Equals(SelectedLanguage.ISO2))
                {
                    //bool of operation
                    bool sucess = true;

                    // The language change is applied at three levels: saved for the next start,
                    // set on the resource class, and set on the running localization manager.
                    try
                    {
                        //save the selected ISO in secure storage so the app recognizes which ISO to use when starting
                        await SecureStorage.SetAsync("SavedISO", SelectedLanguage.ISO2);

                        //getting culture in current language to apply to specificCulture
                        CultureInfo culture = CultureInfo.GetCultureInfo(SelectedLanguage.ISO2);

                        //changing culture of resources
                        AppResources.Culture = culture;

                        //changing culture of current session
                        LocalizationResourceManager.Current.SetCulture(culture);

                        //cleaning stack of pages
                        RemoveFirstPageStack();
                    }
                    catch (Exception ex)
                    {
                        // On failure the list is not rebuilt and CurrentISO keeps the old value,
                        // so a later save tries the same change again.
                        sucess = false;
                        await Application.Current.MainPage.DisplayAlert("Error", "Error changing the language, please contact support!", "Ok");
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, await SendDataToAppCenter());
                    }
                    finally
                    {
                        if (sucess)
                        {
                            //display languages available from user
                            DisplayLanguages();

                            // DisplayLanguages resets CurrentISO to the new culture, so the
                            // comparison above no longer sees a difference on the next save.
                            await Application.Current.MainPage.DisplayAlert(AppResources.Language, AppResources.LanguageChanged, AppResources.Ok);
                        }
                    }
                }

                //verify if biometric auth switch was modified
                if (Preferences.Get("BiometricData", false) != BiometricAuthSwitch)
                {
                    //wants to activate biometric auth
                    if (BiometricAuthSwitch)
                    {
                        //verify if biometric auth is available on device
                        if (await CrossFingerprint.Current.IsAvailableAsync(false))
                        {
                            //scan fingerprint
                            if ((await CrossFingerprint.Current.AuthenticateAsync(new AuthenticationRequestConfiguration(AppResources.BiometricAuthentication, AppResources.BiometricAuth_Integrate))).Authenticated)
                            {
                                //set preference to be valid
                                Preferences.Set("BiometricData", true);

                                //show welcome, integrated message
                                await Application.Current.MainPage.DisplayAlert(AppResources.BiometricAuthentication, AppResources.BiometricAuth_Success, AppResources.Ok);
                            }
                        }
                        //biometric auth is not available
                        else
                        {
                            //show error message
                            await Application.Current.MainPage.DisplayAlert(AppResources.BiometricAuthentication, AppResources.BiometricAuth_NotAvailable, AppResources.Ok);

                            //set switch to false to show on screen
                            BiometricAuthSwitch = false;
                        }
                    }
                    //disintegrated biometric auth
                    else
                    {
                        //set preference
                        Preferences.Set("BiometricData", false);

                        //show goodbye, disintegrated message
                        await Application.Current.MainPage.DisplayAlert(AppResources.BiometricAuthentication, AppResources.BiometricAuth_Disintegrated, AppResources.Ok);
                    }
                }

                //counter item modified
                if (CounterItemsInPages != Preferences.Get("CounterItemsInPages", 100))
                {
                    //save in preferences
                    Preferences.Set("CounterItemsInPages", CounterItemsInPages);

                    // Same short pause as the other confirmations so the alert shows after the
                    // loading dialog.
                    await Task.Delay(200);
                    await Application.Current.MainPage.DisplayAlert(AppResources.CounterByPage, AppResources.CounterLimitChanged, AppResources.Ok);
                }

                //is impersonate and notif changed
                if (ImpersonatePermission && Preferences.Get("NotificationPermission", false) != NotificationPermissionSwitch)
                {
                    //wants to turn on and receive notif
                    if (NotificationPermissionSwitch)
                    {
                        //topic not empty
                        if (!string.IsNullOrEmpty(TopicNotification))
                        {
                            //subscribe to notification
                            CrossFirebasePushNotification.Current.Subscribe(TopicNotification.Trim());

                            //save in preferences
                            Preferences.Set("NotificationPermission", true);
                            // The trimmed topic is saved so the preference matches the subscribed
                            // name; with an empty topic nothing is saved and the stored switch
                            // stays off.
                            Preferences.Set("TopicNotification", TopicNotification.Trim());

                            await Task.Delay(200);
                            // The message text is fixed here rather than taken from AppResources.
                            await Application.Current.MainPage.DisplayAlert("", "Topic Subscribed: " + TopicNotification.Trim(), AppResources.Ok);
                        }
                        //empty
                        else
                        {
                            // The stored permission stays false, so the switch stays different
                            // from it and the next save tries again.
                            await Application.Current.MainPage.DisplayAlert("", "Topic cannot be empty", AppResources.Ok);
                        }
                    }
                    //not receiving notifications 
                    else
                    {
                        //unsubscribe
                        CrossFirebasePushNotification.Current.UnsubscribeAll();

                        //save in preferences
                        Preferences.Set("NotificationPermission", false);
                        // All topics are dropped at once, so the stored topic is cleared to match.
                        Preferences.Set("TopicNotification", "");

                        //clear topic
                        TopicNotification = "";

                        // Short pause before the confirmation, as with the other changes.
                        await Task.Delay(200);
                        await Application.Current.MainPage.DisplayAlert("", "Notifications have been disabled! \n All topics have been unsubscribed", AppResources.Ok);
                    }
                }
            }

            //stops user dialogs
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Method to delete the first page on the page stack, to forece refresh when the idiom changes
        /// </summary>
        public void RemoveFirstPageStack()
        {
            // The tab at index 1 is assumed to be the one to reset; popping to its root makes its
            // pages rebuild in the new language. The pop is not awaited.
            var navigation = Shell.Current.Items[1].CurrentItem.Navigation;
            navigation.PopToRootAsync();
        }

        /// <summary>
        /// Method to display de currencies of the available ones of user, order by code ascending
        /// </summary>
        private void DisplayCurrencies()
        {
            //clearing
            CurrencysList.Clear();

            // Sorting by code gives a stable order; each item gets a flag image name built from
            // its code.
            foreach (Currency c in Currencys.Currencies.OrderBy(curr => curr.Code))
            {
                //saving currency
                CurrencysList.Add(new CurrencyItem()
                {
                    Id = c.Id,
                    Code = c.Code,
                    Image = "flag_" + c.Code,
                    Name = c.Name,
                    Symbol = c.Symbol
                });
            }

            // Falls back to EUR when no currency is stored; if the stored code is not in the list
            // the selection is null, and SingleOrDefault throws when a code appears twice.
            CurrencySelected = CurrencysList.SingleOrDefault(x => x.Code.Equals(Preferences.Get("PrefCurrency", "EUR")));
        }

        /// <summary>
        /// Method to display the languages available from user, named in the current language
        /// </summary>
        private void DisplayLanguages()
        {
            //clearing list
            SupportedLanguages.Clear();

            //setting variable with the culture currently in use
            CurrentISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;

            //if the current language is not available, set to default ISO (English)
            if (AllLanguages.Languages.FirstOrDefault(x => x.ISO2.Equals(CurrentISO)) == null)
            {
                // A culture with no entry in the list uses English; this assumes "en" is present
                // and that each NameI18N has a CurrentISO key.
                CurrentISO = "en";
            }

            //ordering list
            foreach (Language lang in AllLanguages.Languages.OrderBy(lang => lang.NameI18N[CurrentISO]))
            {
                // New items are built instead of reusing the API ones, so Name holds only the name
                // in the current language.
                SupportedLanguages.Add(new Language()
                {
                    Name = lang.NameI18N[CurrentISO],
                    ISO2 = lang.ISO2,
                    Image = "lang_" + lang.ISO2
                });
            }

            //setting reference language equal to language that is in use.
            SelectedLanguage = SupportedLanguages.Single(x => x.ISO2.Equals(CurrentISO));
        }

        /// <summary>
        /// Method that asks to close impersonate
        /// </summary>
        public void AskCloseImpersonate()
        {
            // The confirm is not awaited; the choice is handled in OnAction.
            UserDialogs.Instance.Confirm(new ConfirmConfig()
            {
                Message = AppResources.LogOutImpersonate,
                OkText = AppResources.Yes,
                CancelText = AppResources.No,
                Title = AppResources.CloseImpersonate,
                OnAction = (confirmed) =>
                {
                    if (confirmed)
                    {
                        CloseImpersonate();
                    }
                    else
                    {
                        // On cancel the switch is set back on; IsImpersonate is still true, so the
                        // setter neither navigates nor asks again.
                        SwitchImpersonate = true;
                    }
                }
            });
        }

        /// <summary>
        /// Method to close impersonate, going back to the first page with the original username
        /// </summary>
        public async void CloseImpersonate()
        {
            //starting user dialogs
            UserDialogs.Instance.ShowLoading(AppResources.CloseSession);

            // Short pause so the closing-session dialog is drawn before navigating.
            await Task.Delay(200);

            //getting username possible impersonate from secure storage
            string UsernamePossibleImpersonate = await SecureStorage.GetAsync("UsernameToPossibleImpersonate");

            //changing impersonate preference
            Preferences.Set("IsImpersonate", false);

            //going to firstpage
            await Shell.Current.GoToAsync("//FirstPage?Username=" + UsernamePossibleImpersonate);
        }

        /// <summary>
        /// Currency selected Property
        /// </summary>
        public CurrencyItem CurrencySelected
        {
            get => _currencySelected;
            set => SetProperty(ref _currencySelected, value);
        }

        /// <summary>
        /// Currency List Property
        /// </summary>
        public ObservableCollection<CurrencyItem> CurrencysList
        {
            get => _currencyList;
            set => SetProperty(ref _currencyList, value);
        }

        /// <summary>
        /// Get or set the list of languages available.
        /// </summary>
        /// <value>The list.</value>
        public ObservableCollection<Language> SupportedLanguages
        {
            get => _supportedLanguages;
            set => SetProperty(ref _supportedLanguages, value);
        }

        /// <summary>
        /// Get or set the selected language.
        /// </summary>
        /// <value>The selected.</value>
        public Language SelectedLanguage
        {
            get => _selectedLanguage;
            set => SetProperty(ref _selectedLanguage, value);
        }

        /// <summary>
        /// visible property
        /// </summary>
        public bool Visible
        {
            get => _visible;
            set => SetProperty(ref _visible, value);
        }

        /// <summary>
        /// impersonate property
        /// </summary>
        public bool ImpersonatePermission
        {
            get => _impersonatePermission;
            set
            {
                SetProperty(ref _impersonatePermission, value);

                // Granting the permission makes the switch match the current impersonation state,
                // which can start navigation through the SwitchImpersonate setter.
                if (value == true)
                {
                    SwitchImpersonate = IsImpersonate;
                }
            }
        }

        /// <summary>
        /// switch impersonate property
        /// </summary>
        public bool SwitchImpersonate
        {
            get => _switchImpersonate;
            set
            {
                SetProperty(ref _switchImpersonate, value);

                // The setter has side effects: switching on while not impersonating opens the
                // impersonation page; switching off while impersonating asks to end it.
                if (value == true)
                {
                    if (IsImpersonate == false)
                    {
                        //going to Impersonation page
                        Shell.Current.GoToAsync("ImpersonatePage");
                    }
                }
                else
                {
                    if (IsImpersonate == true)
                    {
                        AskCloseImpersonate();
                    }
                }
            }
        }

        /// <summary>
        /// biometric authentication switch property
        /// </summary>
        public bool BiometricAuthSwitch
        {
            get => _biometricAuthSwitch;
            set => SetProperty(ref _biometricAuthSwitch, value);
        }

        /// <summary>
        /// counter items per page property
        /// </summary>
        public int CounterItemsInPages
        {
            get => _counterItemsInPages;
            set => SetProperty(ref _counterItemsInPages, value);
        }

        /// <summary>
        /// notification permission property
        /// </summary>
        public bool NotificationPermissionSwitch
        {
            get => _notificationPermissionSwitch;
            set => SetProperty(ref _notificationPermissionSwitch, value);
        }

        ///<summary>
        ///topic notification property
        ///</summary>
        public string TopicNotification
        {
            get => _topicNotification;
            set => SetProperty(ref _topicNotification, value);
        }
    }
}
