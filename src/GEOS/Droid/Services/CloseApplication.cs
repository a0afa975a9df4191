/*
 * Closes the app by casting Forms.Context to an activity and finishing it along with its affinity
 * stack.
 */
using GEOS.Services;
using Xamarin.Forms;

namespace GEOS.Droid.Services
{
    public class CloseApplication : ICloseApplication
    {
        public void closeApplication()
        {
            var activity = (Android.App.Activity)Forms.Context;
            activity.FinishAffinity();
        }
    }
}
