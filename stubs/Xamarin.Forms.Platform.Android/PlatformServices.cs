// Stand-in for the platform services of Xamarin.Forms.Platform.Android (no Android, no rendering):
// Device.PlatformServices, Device.Info, the ticker and the system styles the real Xamarin.Forms core asks for.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using AndroidHost = Android.StandIn.AndroidHost;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>Device.PlatformServices: main-thread work runs at once on the caller's thread (FormsHost.MainThreadRunner).</summary>
    internal sealed class StandInPlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Always false in this stub, so Device.IsInvokeRequired never asks for a thread switch,
        /// unlike Xamarin.Forms on Android, which answers true on any thread other than the main
        /// looper's.
        /// </summary>
        public bool IsInvokeRequired => false;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Fixed to Light in this stub whatever the device is set to, unlike Xamarin.Forms on
        /// Android, which follows the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => FormsHost.RunOnMainThread(action);

        public Ticker CreateTicker() => new StandInTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Hash(SHA256.Create(), input);

        public string GetMD5Hash(string input) => Hash(MD5.Create(), input);

        private static string Hash(HashAlgorithm algorithm, string input)
        {
            using (algorithm)
            {
                var bytes = algorithm.ComputeHash(Encoding.UTF8.GetBytes(input ?? ""));
                var text = new StringBuilder(bytes.Length * 2);
                foreach (var b in bytes)
                    text.Append(b.ToString("x2"));
                return text.ToString();
            }
        }

        /// <summary>Android's default text sizes in device-independent units.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                return null;
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            new StandInIsolatedStorage(Path.Combine(AndroidHost.StorageRoot, "files", ".isolated"));

        public void OpenUriAction(Uri uri) =>
            AndroidHost.StartActivity(global::Android.App.Application.Context,
                new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString()))
                    .AddFlags(global::Android.Content.ActivityFlags.NewTask));

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                FormsHost.RunOnMainThread(() =>
                {
                    if (!callback())
                        timer.Dispose();
                });
            }, null, interval, interval);
        }

        public void QuitApplication() => FormsHost.CurrentActivity?.Finish();

        /// <summary>Nothing is drawn, so native views take no room.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
    }

    /// <summary>
    /// Animation ticker: a 16 ms timer that signals the Forms animation system. Nothing is drawn, so the system's
    /// animations are off (as on an Android device with animations off): Forms ends each animation at once on the
    /// thread that starts it, and no tick runs beside the app's own thread.
    /// </summary>
    internal sealed class StandInTicker : Ticker
    {
        private Timer _timer;

        public override bool SystemEnabled => false;

        protected override void EnableTimer()
        {
            _timer = new Timer(_ => FormsHost.RunOnMainThread(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>Screen of a common phone: 1080 x 1920 pixels at 3x.</summary>
    internal sealed class StandInDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// The portrait orientation and the sizes below are fixed in this stub, unlike
        /// Xamarin.Forms on Android, which reads them from the display metrics and updates them
        /// when the device rotates.
        /// </summary>
        public StandInDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    /// <summary>The Device.Styles entries (TitleStyle, BodyStyle, ...) as label styles.</summary>
    public sealed class StandInSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var dictionary = new ResourceDictionary();
            dictionary[Device.Styles.TitleStyleKey] = LabelStyle(24);
            dictionary[Device.Styles.SubtitleStyleKey] = LabelStyle(16);
            dictionary[Device.Styles.BodyStyleKey] = LabelStyle(14);
            dictionary[Device.Styles.CaptionStyleKey] = LabelStyle(12);
            dictionary[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
            dictionary[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            return dictionary;
        }

        /// <summary>
        /// Sets only the font size, unlike Xamarin.Forms on Android, which builds these styles from
        /// the theme's text appearances, so they also carry a text colour and a font family.
        /// </summary>
        private static Style LabelStyle(double fontSize)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
            return style;
        }
    }

    internal sealed class StandInIsolatedStorage : IIsolatedStorageFile
    {
        private readonly string _root;

        public StandInIsolatedStorage(string root)
        {
            _root = root;
            Directory.CreateDirectory(root);
        }

        private string Full(string path) => Path.Combine(_root, path ?? "");

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(File.Open(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
    }
}
