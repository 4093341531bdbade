// Stand-in for the Android operating system (not available here): the host-side settings and hooks
// that the other stand-in types read, and that the launcher (stubs/Launcher) or a test sets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;

namespace Android.StandIn
{
    /// <summary>
    /// What the device and the system would answer. Every value can be set before the app starts;
    /// the environment variables named below give the starting values.
    /// </summary>
    public static class AndroidHost
    {
        private static readonly object Gate = new object();
        private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> Receivers = new List<(BroadcastReceiver, IntentFilter)>();

        /// <summary>Starts the activity an intent names; set by the launcher. Unset: the intent is only logged.</summary>
        public static Action<Context, Intent> ActivityStarter { get; set; }

        /// <summary>Told when an activity calls Finish(); set by the launcher.</summary>
        public static Action<Activity> ActivityFinished { get; set; }

        /// <summary>Runs work on the UI thread; default runs it at once on the caller's thread.</summary>
        public static Action<Action> UiThreadRunner { get; set; } = action => action();

        /// <summary>Permissions the user denies, besides those the setting ALVEVO_DENIED_PERMISSIONS names (comma separated); all others are granted.</summary>
        public static ISet<string> DeniedPermissions { get; } = new HashSet<string>();

        /// <summary>Android API level: ALVEVO_ANDROID_SDK, else from ALVEVO_ANDROID_VERSION (the version Xamarin.Essentials' stand-in reports, default 13 = API 33).</summary>
        public static int SdkInt
        {
            get => _sdkInt ?? ReadInt("ALVEVO_ANDROID_SDK", ApiLevel(Release));
            set => _sdkInt = value;
        }
        private static int? _sdkInt;

        /// <summary>Whether the GPS provider is switched on (ALVEVO_GPS_ENABLED, default true).</summary>
        public static bool GpsEnabled
        {
            get => _gpsEnabled ?? !new[] { "false", "0", "no", "off" }.Contains(Env("ALVEVO_GPS_ENABLED")?.ToLowerInvariant());
            set => _gpsEnabled = value;
        }
        private static bool? _gpsEnabled;

        /// <summary>The device's data folder, shared with the Xamarin.Essentials stand-in: ALVEVO_DATA_DIR, default &lt;temp&gt;/alvevo-data.</summary>
        public static string StorageRoot
        {
            get => _storageRoot ?? Env("ALVEVO_DATA_DIR") ?? Path.Combine(Path.GetTempPath(), "alvevo-data");
            set => _storageRoot = value;
        }
        private static string _storageRoot;

        /// <summary>The installed package name (ALVEVO_PACKAGE_NAME, as Xamarin.Essentials' AppInfo stand-in).</summary>
        public static string PackageName
        {
            get => _packageName ?? Env("ALVEVO_PACKAGE_NAME") ?? "com.alvevo.arclight.inventory";
            set => _packageName = value;
        }
        private static string _packageName;

        /// <summary>ALVEVO_APP_VERSION, as Xamarin.Essentials' AppInfo stand-in.</summary>
        public static string VersionName
        {
            get => _versionName ?? Env("ALVEVO_APP_VERSION") ?? "1.0.0";
            set => _versionName = value;
        }
        private static string _versionName;

        /// <summary>ALVEVO_APP_BUILD, as Xamarin.Essentials' AppInfo stand-in.</summary>
        public static long VersionCode
        {
            get => _versionCode ?? (long.TryParse(Env("ALVEVO_APP_BUILD"), out var code) ? code : 1);
            set => _versionCode = value;
        }
        private static long? _versionCode;

        public static string Manufacturer { get; set; } = "Alvevo";

        public static string Model { get; set; } = "Android stand-in";

        /// <summary>Android version: ALVEVO_ANDROID_VERSION, default 13.</summary>
        public static string Release
        {
            get => _release ?? Env("ALVEVO_ANDROID_VERSION") ?? "13";
            set => _release = value;
        }
        private static string _release;

        /// <summary>Android id of this device (ALVEVO_ANDROID_ID); otherwise made once and kept under StorageRoot.</summary>
        public static string DeviceId
        {
            get => _deviceId ?? Env("ALVEVO_ANDROID_ID") ?? ReadOrCreateStored("android_id", () => Guid.NewGuid().ToString("N").Substring(0, 16));
            set => _deviceId = value;
        }
        private static string _deviceId;

        /// <summary>Firebase registration token of this install (ALVEVO_FCM_TOKEN); otherwise made once and kept under StorageRoot.</summary>
        public static string FcmToken
        {
            get => _fcmToken ?? Env("ALVEVO_FCM_TOKEN") ?? ReadOrCreateStored("fcm_token", () => Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N"));
            set => _fcmToken = value;
        }
        private static string _fcmToken;

        /// <summary>Colour values by resource id, for Context.GetColor; unknown ids answer opaque black.</summary>
        public static IDictionary<int, int> Colors { get; } = new Dictionary<int, int>();

        /// <summary>String values by resource id, for Context.GetString; unknown ids answer the id.</summary>
        public static IDictionary<int, string> Strings { get; } = new Dictionary<int, string>();

        /// <summary>Notifications posted through NotificationManager / NotificationManagerCompat, newest last.</summary>
        public static List<Notification> PostedNotifications { get; } = new List<Notification>();

        public static event Action<Notification> NotificationPosted;

        public static event Action<string> ToastShown;

        /// <summary>Where Android.Util.Log writes; default standard error.</summary>
        public static TextWriter LogWriter { get; set; } = Console.Error;

        private static Application _application;

        /// <summary>The running application object (Application.Context).</summary>
        public static Application Application
        {
            get { lock (Gate) return _application ??= new Application(); }
            set { lock (Gate) _application = value; }
        }

        public static void StartActivity(Context from, Intent intent)
        {
            var starter = ActivityStarter;
            if (starter == null)
            {
                Log("ActivityManager", $"no host to start {intent}");
                return;
            }
            starter(from, intent);
        }

        public static void RunOnUiThread(Action action) => (UiThreadRunner ?? (a => a()))(action);

        public static bool IsGranted(string permission) =>
            !DeniedPermissions.Contains(permission)
            && !(Env("ALVEVO_DENIED_PERMISSIONS") ?? "").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries).Contains(permission);

        internal static void Post(Notification notification)
        {
            lock (Gate) PostedNotifications.Add(notification);
            Log("NotificationManager", $"posted #{notification.Id}: {notification.ContentTitle} / {notification.ContentText}");
            NotificationPosted?.Invoke(notification);
        }

        internal static void Cancel(int id)
        {
            lock (Gate) PostedNotifications.RemoveAll(n => n.Id == id);
        }

        internal static void CancelAll()
        {
            lock (Gate) PostedNotifications.Clear();
        }

        internal static void ShowToast(string text)
        {
            Log("Toast", text);
            ToastShown?.Invoke(text);
        }

        internal static void Register(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Gate) Receivers.Add((receiver, filter));
        }

        internal static void Unregister(BroadcastReceiver receiver)
        {
            lock (Gate) Receivers.RemoveAll(r => r.Receiver == receiver);
        }

        /// <summary>Delivers a broadcast to every registered receiver whose filter names its action.</summary>
        public static void SendBroadcast(Context context, Intent intent)
        {
            List<BroadcastReceiver> targets;
            lock (Gate)
                targets = Receivers.Where(r => r.Filter.HasAction(intent.Action)).Select(r => r.Receiver).ToList();
            foreach (var receiver in targets)
                receiver.OnReceive(context, intent);
        }

        public static void Log(string tag, string message)
        {
            try { LogWriter?.WriteLine($"[{tag}] {message}"); } catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// Fills Colors and Strings from an app's Resources/values/*.xml, by the ids its Resource class
        /// (Resource.Color, Resource.String) gives each name, as Android's resource table would.
        /// </summary>
        public static void LoadResources(Assembly appAssembly, string resourcesFolder)
        {
            var values = Path.Combine(resourcesFolder, "values");
            if (!Directory.Exists(values))
                return;
            var colorIds = ResourceIds(appAssembly, "Color");
            var stringIds = ResourceIds(appAssembly, "String");
            var colors = new Dictionary<string, string>();
            var strings = new Dictionary<string, string>();
            foreach (var file in Directory.GetFiles(values, "*.xml"))
            {
                XDocument document;
                try { document = XDocument.Load(file); } catch (System.Xml.XmlException) { continue; }
                foreach (var element in document.Root?.Elements() ?? Enumerable.Empty<XElement>())
                {
                    var name = (string)element.Attribute("name");
                    if (name == null) continue;
                    if (element.Name.LocalName == "color") colors[name] = element.Value.Trim();
                    else if (element.Name.LocalName == "string") strings[name] = element.Value;
                }
            }
            foreach (var pair in colors)
            {
                var value = pair.Value;
                for (var depth = 0; value.StartsWith("@color/") && depth < 10; depth++)
                    colors.TryGetValue(value.Substring(7), out value);
                if (colorIds.TryGetValue(pair.Key, out var id) && value != null && value.StartsWith("#"))
                    Colors[id] = Android.Graphics.Color.ParseColor(value);
            }
            foreach (var pair in strings)
                if (stringIds.TryGetValue(pair.Key, out var id))
                    Strings[id] = pair.Value;
        }

        private static Dictionary<string, int> ResourceIds(Assembly appAssembly, string kind)
        {
            var ids = new Dictionary<string, int>();
            Type[] types;
            try { types = appAssembly.GetTypes(); } catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
            foreach (var type in types.Where(t => t.Name == kind && t.DeclaringType?.Name == "Resource"))
                foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    ids[field.Name] = (int)field.GetValue(null);
            return ids;
        }

        private static string Env(string name)
        {
            var value = System.Environment.GetEnvironmentVariable(name);
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        private static int ReadInt(string name, int fallback) =>
            int.TryParse(Env(name), out var value) ? value : fallback;

        private static int ApiLevel(string release)
        {
            var major = int.TryParse(release?.Split('.')[0], out var m) ? m : 13;
            switch (major)
            {
                case 5: return 21;
                case 6: return 23;
                case 7: return 24;
                case 8: return 26;
                case 9: return 28;
                default: return major >= 10 ? major + 19 + (major >= 13 ? 1 : 0) : 21;
            }
        }

        private static string ReadOrCreateStored(string name, Func<string> create)
        {
            try
            {
                Directory.CreateDirectory(StorageRoot);
                var path = Path.Combine(StorageRoot, name);
                if (File.Exists(path))
                    return File.ReadAllText(path).Trim();
                var value = create();
                File.WriteAllText(path, value);
                return value;
            }
            catch (IOException)
            {
                return create();
            }
        }
    }
}
