// Stand-in for Android.App of Mono.Android (no Android here): activities, the application, services,
// manifest attributes, notifications and pending intents. The host (stubs/Launcher) drives the
// lifecycle through the Perform* members, as the Android activity manager would.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1,
    }

    /// <summary>A screen of the app. The host creates it and calls the Perform* members in Android's order.</summary>
    public class Activity : ContextThemeWrapper
    {
        public Activity()
        {
        }

        /// <summary>
        /// The Java handle and ownership arguments are ignored here. In Xamarin.Android this
        /// constructor binds the object to an existing Java peer.
        /// </summary>
        protected Activity(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public virtual Intent Intent { get; set; } = new Intent();

        public string Title { get; set; }

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed { get; private set; }

        public Application Application => AndroidHost.Application;

        public Window Window { get; } = new Window();

        public Result ResultCode { get; private set; } = Result.Canceled;

        public Intent ResultData { get; private set; }

        public virtual void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState) => OnCreate(savedInstanceState);

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPostResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnBackPressed() => Finish();

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual bool DispatchKeyEvent(KeyEvent e) => e.Action == KeyEventActions.Down ? OnKeyDown(e.KeyCode, e) : OnKeyUp(e.KeyCode, e);

        public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // The stub runs OnBackPressed on the key-down event, while Android's default waits for
            // the matching key-up before it calls onBackPressed.
            if (keyCode == Keycode.Back)
            {
                OnBackPressed();
                return true;
            }
            return false;
        }

        public virtual bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e) => false;

        /// <summary>
        /// No layout is inflated, whereas Android would inflate the resource into the activity's
        /// window.
        /// </summary>
        public virtual void SetContentView(int layoutResId)
        {
        }

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        /// <summary>
        /// The request code is dropped, and nothing is sent back when the started activity
        /// finishes. In Android, that activity's result reaches OnActivityResult with this code;
        /// here only the host's PerformActivityResult calls it.
        /// </summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode) => StartActivity(intent);

        public virtual void StartActivityForResult(Type activityType, int requestCode) => StartActivity(new Intent(this, activityType));

        /// <summary>Answers at once from ContextCompat.CheckSelfPermission: the user grants all but the denied ones.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = (permissions ?? new string[0]).Select(p => CheckSelfPermission(p)).ToArray();
            AndroidHost.RunOnUiThread(() => OnRequestPermissionsResult(requestCode, permissions ?? new string[0], results));
        }

        /// <summary>
        /// This always returns false, while Android returns true after the user has denied the
        /// permission without asking not to be asked again.
        /// </summary>
        public virtual bool ShouldShowRequestPermissionRationale(string permission) => false;

        public void RunOnUiThread(Action action) => AndroidHost.RunOnUiThread(action);

        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            AndroidHost.ActivityFinished?.Invoke(this);
        }

        /// <summary>
        /// This returns true without moving anything, whereas Android sends the task to the
        /// background.
        /// </summary>
        public virtual bool MoveTaskToBack(bool nonRoot) => true;

        // Host side: the activity manager's calls into the lifecycle.

        /// <summary>Host only: attaches the launching intent and calls OnCreate(Bundle).</summary>
        public void PerformCreate(Intent intent, Bundle savedInstanceState)
        {
            Intent = intent ?? new Intent();
            OnCreate(savedInstanceState);
        }

        public void PerformStart() => OnStart();

        public void PerformRestart() => OnRestart();

        public void PerformResume()
        {
            OnResume();
            OnPostResume();
        }

        public void PerformPause() => OnPause();

        public void PerformStop() => OnStop();

        public void PerformDestroy()
        {
            IsDestroyed = true;
            OnDestroy();
        }

        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        public void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    /// <summary>The app process object; Application.Context is the app-wide context.</summary>
    public class Application : ContextWrapper
    {
        public Application()
        {
        }

        public Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public static Context Context => AndroidHost.Application;

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }
    }

    /// <summary>A background component; the host or code creates it and calls its members.</summary>
    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public abstract IBinder OnBind(Intent intent);

        /// <summary>
        /// This does nothing here, whereas Android stops the service, which then receives
        /// OnDestroy.
        /// </summary>
        public void StopSelf()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public bool Enabled { get; set; } = true;
        public bool AlwaysRetainTaskState { get; set; }
        public bool ClearTaskOnLaunch { get; set; }
        public bool ExcludeFromRecents { get; set; }
        public bool HardwareAccelerated { get; set; }
        public bool ResizeableActivity { get; set; }
        public string TaskAffinity { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; } = ScreenOrientation.Unspecified;
        public LaunchMode LaunchMode { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Permission { get; set; }
        public bool Exported { get; set; }
        public bool Enabled { get; set; } = true;
        public bool DirectBootAware { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public bool Debuggable { get; set; }
        public bool AllowBackup { get; set; }
        public bool UsesCleartextTraffic { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string DataPath { get; set; }
        public string DataPathPrefix { get; set; }
        public string DataMimeType { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public int Priority { get; set; }
        public bool AutoVerify { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string Value { get; set; }
        public string Resource { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true, Inherited = false)]
    public sealed class UsesPermissionAttribute : Attribute
    {
        public UsesPermissionAttribute()
        {
        }

        public UsesPermissionAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public int MaxSdkVersion { get; set; }
    }

    public enum NotificationImportance
    {
        Unspecified = -1000,
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5,
    }

    [Flags]
    public enum NotificationFlags
    {
        ShowLights = 1,
        OngoingEvent = 2,
        Insistent = 4,
        OnlyAlertOnce = 8,
        AutoCancel = 16,
        NoClear = 32,
        ForegroundService = 64,
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        NoCreate = 0x20000000,
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x08000000,
        Immutable = 0x04000000,
        Mutable = 0x02000000,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, [GeneratedEnum] NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; set; }
        public NotificationImportance Importance { get; set; }
        public string Description { get; set; }
        public int LightColor { get; set; }
        public int LockscreenVisibility { get; set; }
        public bool ShowBadge { get; private set; } = true;
        public bool LightsEnabled { get; private set; }
        public bool VibrationEnabled { get; private set; }
        public long[] VibrationPattern { get; private set; }

        public void EnableLights(bool lights) => LightsEnabled = lights;

        public void EnableVibration(bool vibration) => VibrationEnabled = vibration;

        public void SetVibrationPattern(long[] pattern) => VibrationPattern = pattern;

        public void SetShowBadge(bool showBadge) => ShowBadge = showBadge;
    }

    /// <summary>A built notification; the stand-in keeps what the builder was given.</summary>
    public class Notification : Java.Lang.Object
    {
        public int Id { get; internal set; }
        public string Tag { get; internal set; }
        public string ChannelId { get; set; }
        public string ContentTitle { get; set; }
        public string ContentText { get; set; }
        public string BigText { get; set; }
        public int SmallIcon { get; set; }
        public int Color { get; set; }
        public int Priority { get; set; }
        public int Number { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public NotificationFlags Flags { get; set; }
        public Bundle Extras { get; } = new Bundle();
    }

    /// <summary>Posts notifications to the stand-in status bar (AndroidHost.PostedNotifications).</summary>
    public class NotificationManager : Java.Lang.Object
    {
        private static readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();

        public static NotificationManager FromContext(Context context) => new NotificationManager();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // A channel whose id is already present is replaced whole. Android keeps the existing
            // channel and updates only settings such as its name and description.
            lock (Channels) Channels[channel.Id] = channel;
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (Channels) return Channels.TryGetValue(channelId, out var channel) ? channel : null;
        }

        public void Notify(int id, Notification notification) => Notify(null, id, notification);

        public void Notify(string tag, int id, Notification notification)
        {
            notification.Id = id;
            notification.Tag = tag;
            AndroidHost.Post(notification);
        }

        public void Cancel(int id) => AndroidHost.Cancel(id);

        public void CancelAll() => AndroidHost.CancelAll();

        public bool AreNotificationsEnabled() => AndroidHost.IsGranted(Android.Manifest.Permission.PostNotifications);
    }

    /// <summary>An intent to be started later (e.g. on tapping a notification): Send() starts it.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private readonly Context _context;

        private PendingIntent(Context context, int requestCode, Intent intent, PendingIntentFlags flags, string kind)
        {
            _context = context;
            RequestCode = requestCode;
            Intent = intent;
            Flags = flags;
            Kind = kind;
        }

        public int RequestCode { get; }
        public Intent Intent { get; }
        public PendingIntentFlags Flags { get; }
        public string Kind { get; }

        /// <summary>
        /// Each call builds a new object, and the flags are stored but never acted on, so
        /// UpdateCurrent, OneShot and NoCreate change nothing. Android matches an existing pending
        /// intent by request code and intent and applies these flags to it.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) =>
            new PendingIntent(context, requestCode, intent, flags, "activity");

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) =>
            new PendingIntent(context, requestCode, intent, flags, "broadcast");

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) =>
            new PendingIntent(context, requestCode, intent, flags, "service");

        public void Send()
        {
            var context = _context ?? Application.Context;
            // A service pending intent goes through StartActivity here, where Android would start
            // the service. Each send copies the stored intent first.
            if (Kind == "broadcast")
                context.SendBroadcast(new Intent(Intent));
            else
                context.StartActivity(new Intent(Intent));
        }
    }
}
