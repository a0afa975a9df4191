/*
 * Sets up the application at launch. It records version history, prepares the localized resources
 * and the DevExpress control libraries, then builds the shell as the main page. Push notification
 * handlers are attached so that received messages appear as a popup and opened ones leave a flag
 * in preferences. Finally, any saved language is applied, and the constructor does not wait for
 * that to finish.
 */
using System;
using System.Globalization;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Helpers;
using DevExpress.XamarinForms.Editors;
using Xamarin.Essentials;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using GEOS.Views;
using GEOS.Resources;

using DevExpress.XamarinForms.DataForm;
using DevExpress.XamarinForms.CollectionView;
using DevExpress.XamarinForms.Navigation;
using DevExpress.XamarinForms.Scheduler;
using DevExpress.XamarinForms.DataGrid;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace GEOS
{
    public partial class App : Application
    {
        public App()
        {
            VersionTracking.Track();

            // Binds the localization manager to the generated resources before any page is
            // created, so that bound text resolves from them.
            LocalizationResourceManager.Current.Init(AppResources.ResourceManager);

            DevExpress.XamarinForms.Editors.Initializer.Init();
            DevExpress.XamarinForms.Popup.Initializer.Init();
            DevExpress.XamarinForms.DataForm.Initializer.Init();
            DevExpress.XamarinForms.CollectionView.Initializer.Init();
            DevExpress.XamarinForms.Navigation.Initializer.Init();
            DevExpress.XamarinForms.Scheduler.Initializer.Init();
            DevExpress.XamarinForms.DataGrid.Initializer.Init();


            InitializeComponent();

            // MainPage must exist before the handlers below run, because their error paths show
            // alerts through Current.MainPage.
            MainPage = new AppShell();

            CrossFirebasePushNotification.Current.OnNotificationReceived += Current_OnNotificationReceived;
            CrossFirebasePushNotification.Current.OnNotificationOpened += (s, e) =>
            {
                Preferences.Set("ItsComingFromNotification", true);
            };
            // This flag is reset to false on every launch, whatever its previous value.
            Preferences.Set("IsImpersonate", false);
            CheckLanguageSaved();

        }


        protected override void OnStart()
        {
            AppCenter.Start("android={your-android-app-secret};" +
                  "ios={your-ios-app-secret};",
                  typeof(Analytics), typeof(Crashes));
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        async void Current_OnNotificationReceived(object source, FirebasePushNotificationDataEventArgs e)
        {
            try
            {
                // Any failure in reading these keys or pushing the popup is caught and shown as an
                // alert with the exception text.
                var title = e.Data["title"].ToString();
                var body = e.Data["body"].ToString();

                PopupPage MyPopupPage = new PopUpNotification(title, body);
                await PopupNavigation.Instance.PushAsync(MyPopupPage);
            }
            catch (Exception ex)
            {
                await Current.MainPage.DisplayAlert("", ex.ToString(), "Ok");
            }
        }

        async void CheckLanguageSaved()
        {
            try
            {
                // For example, a stored "de-DE" sets both the resources and the manager to German,
                // while an unknown culture name throws and ends in the alert below.
                var SavedISO = await SecureStorage.GetAsync("SavedISO");

                if (!string.IsNullOrEmpty(SavedISO))
                {
                    CultureInfo MyCulture = CultureInfo.GetCultureInfo(SavedISO);
                    AppResources.Culture = MyCulture;
                    LocalizationResourceManager.Current.SetCulture(MyCulture);
                }
                else
                {
                    // With nothing stored, the device's current culture is used for both the
                    // resources and the manager.
                    AppResources.Culture = LocalizationResourceManager.Current.CurrentCulture = System.Globalization.CultureInfo.CurrentCulture;
                }
            }
            catch (Exception ex)
            {
                await Current.MainPage.DisplayAlert("Error", "Error:  " + ex.ToString(), "Ok");
            }
        }
    }
}
