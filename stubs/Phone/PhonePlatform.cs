// Stand-in for the Android phone: what the Android head and Forms.Init do for Xamarin.Forms
// (platform services, device info, system resources), run headless on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public static class PhonePlatform
    {
        public static UiLoop Loop { get; private set; }

        // The phone's folders: GEOS_PHONE_HOME, else a folder in the temp directory.
        public static string Home =>
            Xamarin.Essentials.PhoneFolders.Root;

        // Each start of the app gets a UI thread of its own: what an app started before left
        // queued or running there stays with that one.
        public static void Init()
        {
            var first = Loop == null;
            Loop = new UiLoop();
            if (!first)
                return;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, Deserializer>();
        }

        sealed class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !Loop.IsUiThread;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// The theme is always Light here, while on Android it follows the system's dark-mode
            /// setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => Loop.Post(_ => action(), null);

            public Ticker CreateTicker() => new PhoneTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using var md5 = MD5.Create();
                return Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 14;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                using var client = new HttpClient();
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
            }

            public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage();

            /// <summary>
            /// This only prints the address, while on Android the URI is handed to an outside app
            /// such as the browser.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine("[browser] " + uri);

            public void StartTimer(TimeSpan interval, Func<bool> callback) => Loop.StartTimer(interval, callback);

            public void QuitApplication() => Environment.Exit(0);

            /// <summary>
            /// Every view measures 40 high and at most 360 wide, whatever its content, while on
            /// Android the native view itself is measured.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
                new SizeRequest(new Size(Math.Min(widthConstraint, 360), 40));
        }

        sealed class PhoneTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer() =>
                timer = new Timer(_ => Loop.Post(__ => SendSignals(), null), null, 16, 16);

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        sealed class PhoneDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 2340);

            public override Size ScaledScreenSize => new Size(360, 780);

            public override double ScalingFactor => 3;
        }

        sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                var resources = new ResourceDictionary();
                foreach (var key in new[] { Device.Styles.BodyStyleKey, Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey,
                    Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
                    resources[key] = new Style(typeof(Label));
                return resources;
            }
        }

        sealed class Deserializer : IDeserializer
        {
            /// <summary>
            /// Application.Properties always start empty and are never written here, so they do not
            /// last from one start to the next, unlike Android, which saves them to the app's
            /// storage.
            /// </summary>
            public Task<IDictionary<string, object>> DeserializePropertiesAsync() =>
                Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>());

            public Task SerializePropertiesAsync(IDictionary<string, object> properties) => Task.CompletedTask;
        }

        sealed class IsolatedStorage : IIsolatedStorageFile
        {
            static string Full(string path) => Path.Combine(Home, "data", path);

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
                Task.FromResult<Stream>(File.Open(Full(path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
        }
    }
}
