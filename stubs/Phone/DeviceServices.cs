// Stand-in for the Android phone: the services that the Android head (src/GEOS/Droid/Services)
// registers for the app's DependencyService interfaces, done on this machine.
using System;
using System.IO;
using GEOS.Services;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Phone
{
    public static class DeviceServices
    {
        public static void Register()
        {
            DependencyService.Register<ICloseApplication, CloseApplication>();
            DependencyService.Register<IStatusBarStyleManager, StatusBar>();
            DependencyService.Register<IImageCompressionService, ImageCompression>();
            DependencyService.Register<IMediaService, MediaService>();
            DependencyService.Register<IGpsDependencyService, Gps>();
        }

        // Set when the app closes itself; the phone program then ends.
        public static bool AppClosed { get; set; }

        public static string StatusBarColor { get; private set; }

        class CloseApplication : ICloseApplication
        {
            public void closeApplication()
            {
                AppClosed = true;
                Driver.Say("the app closed");
            }
        }

        class StatusBar : IStatusBarStyleManager
        {
            public void SetColoredStatusBar(string hexColor, bool darkStatusBarTint = false) => StatusBarColor = hexColor;
        }

        // Fits the photo in 1080x1920 and re-encodes it as JPEG.
        class ImageCompression : IImageCompressionService
        {
            public byte[] CompressImage(byte[] imageData, string filePath)
            {
                using var original = SKBitmap.Decode(imageData);
                if (original == null)
                    throw new ArgumentException("Invalid image data");
                var scale = Math.Min(1.0, Math.Min(1080.0 / original.Width, 1920.0 / original.Height));
                using var resized = original.Resize(new SKImageInfo(Math.Max(1, (int)(original.Width * scale)), Math.Max(1, (int)(original.Height * scale))), SKFilterQuality.Medium);
                using var image = SKImage.FromBitmap(resized);
                return image.Encode(SKEncodedImageFormat.Jpeg, 80).ToArray();
            }
        }

        // Pictures go to the phone's Pictures folder, documents to its Download folder.
        class MediaService : IMediaService
        {
            public void SaveImageFromByte(byte[] imageByte, string filename) => Save("Pictures", imageByte, filename);

            public void SaveDocumentsFromByte(byte[] documentByte, string filename) => Save("Download", documentByte, filename);

            static void Save(string folder, byte[] bytes, string filename)
            {
                var path = Path.Combine(PhoneFolders.Root, folder, filename);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, bytes);
                Console.WriteLine("[media] " + path);
            }
        }

        // The location switch is the phone's location setting (data/location.json).
        class Gps : IGpsDependencyService
        {
            public bool IsGpsEnable() => PhoneLocation.Load().Enabled;

            public void OpenSettings() => Console.WriteLine("[settings] location");
        }
    }
}
