/*
 * Recolors the Android status bar from a hex string on API 23 and above, doing the window work on
 * the main thread; lower versions are left untouched.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using GEOS.Services;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.Droid.Services
{
    public class StatusBarStyleManager : IStatusBarStyleManager
    {
        public void SetColoredStatusBar(string hexColor, bool darkStatusBarTint)
        {
            if ((int)Build.VERSION.SdkInt >= 23)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Window window = GetCurrentWindow();
                    window.SetStatusBarColor(Android.Graphics.Color.ParseColor(hexColor));

                    StatusBarVisibility lStatusBarFlags = StatusBarVisibility.LightStatusBar;

                    // LightStatusBar draws dark status bar icons for light backgrounds; passing
                    // false sets the value to 0, clearing every system UI visibility flag, not
                    // only this one.
                    window.DecorView.SystemUiVisibility = darkStatusBarTint ? lStatusBarFlags : 0;
                });

            }
        }

        private Window GetCurrentWindow()
        {
            var activity = CrossCurrentActivity.Current.Activity;
            Window window = activity.Window;
            // Translucent status must be cleared and bar backgrounds drawn by the window for
            // SetStatusBarColor to show.
            window.ClearFlags(WindowManagerFlags.TranslucentStatus);
            window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

            return window;
        }
    }
}
