// Stand-in for Android.Content and Android.Net of Mono.Android (no Android here): contexts, intents, broadcasts, uris.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;

namespace Android.Content
{
    /// <summary>Access to the app's environment; here answered from AndroidHost.</summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string LocationService = "location";
        public const string ConnectivityService = "connectivity";
        public const string ClipboardService = "clipboard";
        public const string InputMethodService = "input_method";
        public const string VibratorService = "vibrator";

        public virtual Context ApplicationContext => AndroidHost.Application;

        public virtual string PackageName => AndroidHost.PackageName;

        public virtual PackageManager PackageManager { get; } = new PackageManager();

        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

        public virtual Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        public virtual Java.IO.File FilesDir => Android.OS.Environment.Folder("files");

        public virtual Java.IO.File CacheDir => Android.OS.Environment.Folder("cache");

        public virtual Java.IO.File GetExternalFilesDir(string type) =>
            Android.OS.Environment.Folder(Path.Combine("external-files", type ?? ""));

        public virtual void StartActivity(Intent intent) => AndroidHost.StartActivity(this, intent);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        /// <summary>
        /// An id missing from AndroidHost.Colors gives opaque black in this stub, where Android
        /// throws Resources.NotFoundException.
        /// </summary>
        public int GetColor(int id) => AndroidHost.Colors.TryGetValue(id, out var color) ? color : unchecked((int)0xFF000000);

        /// <summary>
        /// An id missing from AndroidHost.Strings gives the id as decimal text here, where Android
        /// throws Resources.NotFoundException.
        /// </summary>
        public string GetString(int id) => AndroidHost.Strings.TryGetValue(id, out var text) ? text : id.ToString();

        public virtual Permission CheckSelfPermission(string permission) =>
            AndroidHost.IsGranted(permission) ? Permission.Granted : Permission.Denied;

        /// <summary>
        /// Only the notification and location names yield a manager in this stub. Connectivity,
        /// clipboard, input method, vibrator and any other name give null, while Android returns
        /// the service for each name it knows.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case NotificationService: return new Android.App.NotificationManager();
                case LocationService: return new Android.Locations.LocationManager();
                default: return null;
            }
        }

        public virtual void SendBroadcast(Intent intent) => AndroidHost.SendBroadcast(this, intent);

        /// <summary>
        /// This always returns null here, where Android returns the current sticky broadcast that
        /// matches the filter, if there is one.
        /// </summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            AndroidHost.Register(receiver, filter);
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => AndroidHost.Unregister(receiver);
    }

    public class ContextWrapper : Context
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        NoHistory = 0x40000000,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        MultipleTask = 0x08000000,
        ClearTop = 0x04000000,
        ForwardResult = 0x02000000,
        PreviousIsTop = 0x01000000,
        ExcludeFromRecents = 0x00800000,
        BroughtToFront = 0x00400000,
        ResetTaskIfNeeded = 0x00200000,
        LaunchedFromHistory = 0x00100000,
        NoAnimation = 0x00010000,
        ReorderToFront = 0x00020000,
        ClearTask = 0x00008000,
        GrantReadUriPermission = 0x00000001,
        GrantWriteUriPermission = 0x00000002,
    }

    /// <summary>Names a component; the stand-in keeps the .NET type of an activity or service.</summary>
    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Type type)
        {
            PackageName = context?.PackageName ?? AndroidHost.PackageName;
            ComponentType = type;
            ClassName = type?.FullName;
        }

        public ComponentName(string packageName, string className)
        {
            PackageName = packageName;
            ClassName = className;
        }

        public string PackageName { get; }

        public string ClassName { get; }

        /// <summary>Stand-in: the .NET type the component is.</summary>
        public Type ComponentType { get; }

        public override string ToString() => $"ComponentInfo{{{PackageName}/{ClassName}}}";
    }

    /// <summary>A request to start an activity or service, or a broadcast.</summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";

        private Bundle _extras;
        private readonly List<string> _categories = new List<string>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext, type);
        }

        public Intent(Intent other)
        {
            Action = other.Action;
            Data = other.Data;
            Type = other.Type;
            Flags = other.Flags;
            Component = other.Component;
            Package = other.Package;
            _categories.AddRange(other._categories);
            if (other._extras != null)
                _extras = new Bundle(other._extras);
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; set; }

        public ActivityFlags Flags { get; set; }

        public ComponentName Component { get; set; }

        public string Package { get; set; }

        public ICollection<string> Categories => _categories;

        /// <summary>A copy of the extras, as on Android; null when there are none.</summary>
        public Bundle Extras => _extras == null ? null : new Bundle(_extras);

        private Bundle EnsureExtras() => _extras ??= new Bundle();

        public Intent PutExtras(Bundle extras)
        {
            if (extras != null)
                EnsureExtras().PutAll(extras);
            return this;
        }

        public Intent PutExtras(Intent src) => PutExtras(src?._extras);

        public Intent PutExtra(string name, string value) { EnsureExtras().PutString(name, value); return this; }

        public Intent PutExtra(string name, int value) { EnsureExtras().PutInt(name, value); return this; }

        public Intent PutExtra(string name, long value) { EnsureExtras().PutLong(name, value); return this; }

        public Intent PutExtra(string name, bool value) { EnsureExtras().PutBoolean(name, value); return this; }

        public Intent PutExtra(string name, double value) { EnsureExtras().PutDouble(name, value); return this; }

        public Intent PutExtra(string name, string[] value) { EnsureExtras().PutStringArray(name, value); return this; }

        public Intent PutExtra(string name, Bundle value) { EnsureExtras().PutBundle(name, value); return this; }

        /// <summary>
        /// A value that is not a Bundle is stored as its ToString text, so the extra reads back as
        /// a string. Android keeps a parcelable or serializable object itself.
        /// </summary>
        public Intent PutExtra(string name, Java.Lang.Object value)
        {
            if (value is Bundle bundle)
                EnsureExtras().PutBundle(name, bundle);
            else
                EnsureExtras().PutString(name, value?.ToString());
            return this;
        }

        public bool HasExtra(string name) => _extras?.ContainsKey(name) == true;

        public string GetStringExtra(string name) => _extras?.GetString(name);

        public int GetIntExtra(string name, int defaultValue) => _extras == null ? defaultValue : _extras.GetInt(name, defaultValue);

        public long GetLongExtra(string name, long defaultValue) => _extras == null ? defaultValue : _extras.GetLong(name, defaultValue);

        public bool GetBooleanExtra(string name, bool defaultValue) => _extras == null ? defaultValue : _extras.GetBoolean(name, defaultValue);

        public Bundle GetBundleExtra(string name) => _extras?.GetBundle(name);

        public void RemoveExtra(string name) => _extras?.Remove(name);

        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public Intent SetAction(string action) { Action = action; return this; }

        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }

        public Intent SetType(string type) { Type = type; return this; }

        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }

        public Intent SetPackage(string packageName) { Package = packageName; return this; }

        public Intent SetComponent(ComponentName component) { Component = component; return this; }

        public Intent SetClass(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); return this; }

        public Intent AddCategory(string category) { _categories.Add(category); return this; }

        /// <summary>
        /// The target is put in the intent extra only as its ToString text, and the real intent is
        /// kept on Target. Android puts the intent itself in that extra.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.PutExtra(ExtraIntent, target?.ToString());
            chooser.PutExtra(ExtraTitle, title);
            chooser.Target = target;
            return chooser;
        }

        /// <summary>Stand-in: the intent a chooser wraps.</summary>
        public Intent Target { get; private set; }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (Data != null) parts.Add("dat=" + Data);
            if (Type != null) parts.Add("typ=" + Type);
            if (Flags != 0) parts.Add("flg=" + Flags);
            if (Component != null) parts.Add("cmp=" + Component.ClassName);
            if (_extras != null) parts.Add("extras=" + _extras);
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    /// <summary>Receives broadcasts (Context.SendBroadcast) whose action its filter names.</summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();
        private readonly List<string> _categories = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            AddAction(action);
        }

        public void AddAction(string action) => _actions.Add(action);

        public void AddCategory(string category) => _categories.Add(category);

        public bool HasAction(string action) => _actions.Contains(action);

        public int Priority { get; set; }
    }

    /// <summary>Content access; only its identity is needed here (Settings.Secure).</summary>
    public class ContentResolver : Java.Lang.Object
    {
    }
}

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
        /// <summary>
        /// Null text is accepted here and gives a null Scheme, where Android throws
        /// NullPointerException.
        /// </summary>
        public static Uri Parse(string uriString) => new StringUri(uriString);

        /// <summary>
        /// The absolute path is joined unencoded, so spaces and other reserved characters stay raw
        /// in ToString. Android's fromFile encodes them.
        /// </summary>
        public static Uri FromFile(Java.IO.File file) => new StringUri("file://" + file.AbsolutePath);

        public abstract string Scheme { get; }

        public abstract string Path { get; }

        private sealed class StringUri : Uri
        {
            private readonly string _text;

            public StringUri(string text)
            {
                _text = text;
            }

            public override string Scheme
            {
                get
                {
                    var colon = _text?.IndexOf(':') ?? -1;
                    return colon > 0 ? _text.Substring(0, colon) : null;
                }
            }

            /// <summary>
            /// For absolute text this gives System.Uri's AbsolutePath, which stays percent-encoded,
            /// and relative text is returned whole. Android's getPath decodes it and returns only
            /// the path part.
            /// </summary>
            public override string Path => System.Uri.TryCreate(_text, UriKind.Absolute, out var uri) ? uri.AbsolutePath : _text;

            public override string ToString() => _text;
        }
    }
}
