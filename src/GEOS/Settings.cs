using Xamarin.Essentials;

namespace GEOS
{
    /// <summary>
    /// App settings kept in Preferences; each is stored under its own property name.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// True while the logged user acts as another user (impersonation).
        /// </summary>
        public static bool IsImpersonate
        {
            get => Preferences.Get(nameof(IsImpersonate), false);
            set => Preferences.Set(nameof(IsImpersonate), value);
        }
    }
}
