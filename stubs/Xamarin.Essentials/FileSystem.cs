// Stand-in for Xamarin.Essentials (its library for this platform throws from every device API):
// FileSystem. The app's data and cache folders are the phone's "data" and "cache" folders; the
// files packaged with the app (the Android head's assets) are looked for in the phone's "package"
// folder, then in an "Assets" folder beside the running program.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => PhoneFolders.Data;

        public static string CacheDirectory => PhoneFolders.Cache;

        public static Task<Stream> OpenAppPackageFileAsync(string filename)
        {
            if (filename == null)
            {
                throw new ArgumentNullException(nameof(filename));
            }

            var name = filename.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            foreach (var folder in new[] { PhoneFolders.Package, Path.Combine(AppContext.BaseDirectory, "Assets") })
            {
                var path = Path.Combine(folder, name);
                if (File.Exists(path))
                {
                    return Task.FromResult<Stream>(File.OpenRead(path));
                }
            }

            throw new FileNotFoundException($"The app package holds no file '{filename}'.", filename);
        }
    }
}
