// Stand-in for Xamarin.Essentials (its library for this platform throws from every device API):
// the phone's folders on this machine. The root is the environment variable GEOS_PHONE_HOME, else
// "geos-phone" in the temporary folder. Beneath it: "data" (the app's data: preferences, secure
// storage, location.json), "cache" (the cache), "media" (the phone's photos and files that the
// pickers hand back) and "package" (files packaged with the app, read by
// FileSystem.OpenAppPackageFileAsync). Each folder is made when it is first asked for.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class PhoneFolders
    {
        /// <summary>The environment variable that names the phone's root folder.</summary>
        public const string HomeVariable = "GEOS_PHONE_HOME";

        public static string Root => Ensure(RootPath());

        public static string Data => Ensure(Path.Combine(RootPath(), "data"));

        public static string Cache => Ensure(Path.Combine(RootPath(), "cache"));

        public static string Media => Ensure(Path.Combine(RootPath(), "media"));

        public static string Package => Ensure(Path.Combine(RootPath(), "package"));

        /// <summary>The phone's location setting (see Geolocation): data/location.json.</summary>
        public static string LocationFile => Path.Combine(Data, "location.json");

        static string RootPath()
        {
            var home = Environment.GetEnvironmentVariable(HomeVariable);
            return string.IsNullOrEmpty(home) ? Path.Combine(Path.GetTempPath(), "geos-phone") : home;
        }

        static string Ensure(string folder)
        {
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
