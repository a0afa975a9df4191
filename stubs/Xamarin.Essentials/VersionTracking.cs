// Stand-in for Xamarin.Essentials (its library for this platform throws from every device API):
// VersionTracking. The installed version is the version of the app's assembly (the one holding
// the running Xamarin.Forms Application, else the program's entry assembly); Track records each
// version the phone has run in data/versiontracking.json.
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        static readonly JsonFileStore store = new JsonFileStore("versiontracking.json");

        public static string CurrentVersion
        {
            get
            {
                var assembly = Xamarin.Forms.Application.Current?.GetType().Assembly ?? Assembly.GetEntryAssembly();
                var version = assembly?.GetName().Version;
                return version == null ? "1.0.0" : version.ToString(3);
            }
        }

        public static void Track()
        {
            var versions = store.TryGet("versions", out var stored) ? (JArray)stored : new JArray();
            var current = CurrentVersion;
            foreach (var version in versions)
            {
                if ((string)version == current)
                {
                    return;
                }
            }

            versions.Add(current);
            store.Set("versions", versions);
        }
    }
}
