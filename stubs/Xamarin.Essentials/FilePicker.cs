// Stand-in for Xamarin.Essentials (its library for this platform throws from every device API):
// FilePicker. The phone's user "picks" the newest file in the phone's media folder whose type is
// one of the Android MIME types asked for (any file when no types are given); with no such file
// the pick is cancelled and null comes back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FilePicker
    {
        public static Task<FileResult> PickAsync(PickOptions options = null)
        {
            var types = options?.FileTypes?.Value?.ToList();
            return Task.FromResult(MediaFolder.Newest(path => types == null || types.Count == 0 || Matches(path, types)));
        }

        static bool Matches(string path, IList<string> types)
        {
            var contentType = FileResult.ContentTypeOf(path);
            var extension = Path.GetExtension(path);
            return types.Any(type =>
                string.Equals(type, contentType, StringComparison.OrdinalIgnoreCase)
                || string.Equals(type, extension, StringComparison.OrdinalIgnoreCase)
                || (type.EndsWith("/*", StringComparison.Ordinal) && contentType.StartsWith(type.Substring(0, type.Length - 1), StringComparison.OrdinalIgnoreCase)));
        }
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }

        public FilePickerFileType FileTypes { get; set; }
    }

    /// <summary>The file types offered, per platform; this phone reads the Android ones.</summary>
    public class FilePickerFileType
    {
        readonly IDictionary<DevicePlatform, IEnumerable<string>> fileTypes;

        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes)
        {
            this.fileTypes = fileTypes;
        }

        public IEnumerable<string> Value =>
            fileTypes != null && fileTypes.TryGetValue(DeviceInfo.Platform, out var types) ? types ?? Enumerable.Empty<string>() : Enumerable.Empty<string>();
    }

    /// <summary>The phone's media folder, where the pickers take their files from.</summary>
    internal static class MediaFolder
    {
        public static FileResult Newest(Func<string, bool> matches)
        {
            var newest = new DirectoryInfo(PhoneFolders.Media)
                .GetFiles()
                .Where(file => matches(file.FullName))
                .OrderByDescending(file => file.LastWriteTimeUtc)
                .ThenBy(file => file.Name, StringComparer.Ordinal)
                .FirstOrDefault();
            return newest == null ? null : new FileResult(newest.FullName);
        }
    }
}
