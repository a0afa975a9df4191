/*
 * Launcher activity shown with the splash theme. It starts MainActivity, hands the launch intent
 * to the Firebase push plugin, then finishes itself so it leaves no back-stack entry.
 */
using Android.App;
using Android.Content;
using Plugin.FirebasePushNotification;

namespace GEOS.Droid
{
[Activity(Label = "GEOS", Icon = "@mipmap/ic_launcher_GEOS", Theme = "@style/SplashTheme",
		MainLauncher = true, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize)]
public class SplashScreen : Activity
{
    protected override void OnCreate(Android.OS.Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

               StartActivity(new Intent(Android.App.Application.Context, typeof(MainActivity)));
        FirebasePushNotificationManager.ProcessIntent(this, Intent, true);
        Finish();
    }

    protected override void OnNewIntent(Intent intent)
    {
        // Intents delivered to an already running instance also go through the push plugin.
        FirebasePushNotificationManager.ProcessIntent(this, intent, true);
        base.OnNewIntent(intent);
    }
}
}
