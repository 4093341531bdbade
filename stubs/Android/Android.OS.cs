// Stand-in for Android.OS of Mono.Android (no Android here): bundles, build information, storage folders, handlers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.StandIn;

namespace Android.OS
{
    /// <summary>Key/value store behind Bundle and PersistableBundle.</summary>
    public class BaseBundle : Java.Lang.Object
    {
        protected readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public int Size() => Values.Count;

        public bool IsEmpty => Values.Count == 0;

        public bool ContainsKey(string key) => key != null && Values.ContainsKey(key);

        public ICollection<string> KeySet() => Values.Keys.ToList();

        public object Get(string key) => key != null && Values.TryGetValue(key, out var value) ? value : null;

        public void Remove(string key) => Values.Remove(key);

        public void Clear() => Values.Clear();

        /// <summary>
        /// A null key throws ArgumentNullException from the dictionary here, in this and every
        /// other Put, where Android's Bundle accepts null keys.
        /// </summary>
        public void PutString(string key, string value) => Values[key] = value;

        public string GetString(string key) => Get(key) as string;

        public string GetString(string key, string defaultValue) => Get(key) as string ?? defaultValue;

        public void PutInt(string key, int value) => Values[key] = value;

        public int GetInt(string key) => GetInt(key, 0);

        public int GetInt(string key, int defaultValue) => Get(key) is int value ? value : defaultValue;

        public void PutLong(string key, long value) => Values[key] = value;

        public long GetLong(string key) => GetLong(key, 0L);

        public long GetLong(string key, long defaultValue) => Get(key) is long value ? value : defaultValue;

        public void PutBoolean(string key, bool value) => Values[key] = value;

        public bool GetBoolean(string key) => GetBoolean(key, false);

        public bool GetBoolean(string key, bool defaultValue) => Get(key) is bool value ? value : defaultValue;

        public void PutDouble(string key, double value) => Values[key] = value;

        public double GetDouble(string key) => GetDouble(key, 0d);

        public double GetDouble(string key, double defaultValue) => Get(key) is double value ? value : defaultValue;

        public void PutStringArray(string key, string[] value) => Values[key] = value;

        public string[] GetStringArray(string key) => Get(key) as string[];

        public override string ToString() => "Bundle[{" + string.Join(", ", Values.Select(v => v.Key + "=" + v.Value)) + "}]";
    }

    public class Bundle : BaseBundle
    {
        public Bundle()
        {
        }

        public Bundle(Bundle other)
        {
            if (other != null)
                PutAll(other);
        }

        public void PutAll(Bundle other)
        {
            foreach (var key in other.KeySet())
                Values[key] = other.Get(key);
        }

        public void PutBundle(string key, Bundle value) => Values[key] = value;

        public Bundle GetBundle(string key) => Get(key) as Bundle;

        public void PutFloat(string key, float value) => Values[key] = value;

        public float GetFloat(string key, float defaultValue = 0f) => Get(key) is float value ? value : defaultValue;
    }

    public sealed class PersistableBundle : BaseBundle
    {
    }

    public interface IBinder
    {
    }

    public enum BuildVersionCodes
    {
        Base = 1, Kitkat = 19, KitkatWatch = 20, Lollipop = 21, LollipopMr1 = 22, M = 23, N = 24, NMr1 = 25,
        O = 26, OMr1 = 27, P = 28, Q = 29, R = 30, S = 31, SV2 = 32, Tiramisu = 33, UpsideDownCake = 34,
        VanillaIceCream = 35, CurDevelopment = 10000,
    }

    /// <summary>Device build information; values come from AndroidHost.</summary>
    public static class Build
    {
        public static string Manufacturer => AndroidHost.Manufacturer;

        public static string Model => AndroidHost.Model;

        public static string Brand => AndroidHost.Manufacturer;

        public static string Device => AndroidHost.Model;

        public static string Product => AndroidHost.Model;

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)AndroidHost.SdkInt;

            public static string Release => AndroidHost.Release;
        }
    }

    /// <summary>Shared storage folders, under AndroidHost.StorageRoot.</summary>
    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
        public const string DirectoryDocuments = "Documents";
        public const string DirectoryPictures = "Pictures";
        public const string DirectoryDcim = "DCIM";
        public const string MediaMounted = "mounted";

        public static Java.IO.File ExternalStorageDirectory => Folder("storage");

        /// <summary>
        /// This is always mounted in this stub, while Android reports the storage's actual state.
        /// </summary>
        public static string ExternalStorageState => MediaMounted;

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            Folder(Path.Combine("storage", type ?? ""));

        public static Java.IO.File DataDirectory => Folder("data");

        internal static Java.IO.File Folder(string relative)
        {
            var path = Path.Combine(AndroidHost.StorageRoot, relative);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    public sealed class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();

        public static Looper MyLooper() => MainLooper;
    }

    /// <summary>Posts work to the UI thread (AndroidHost.UiThreadRunner).</summary>
    public class Handler : Java.Lang.Object
    {
        public Handler()
        {
        }

        /// <summary>
        /// The looper is ignored, so every handler posts to the UI thread. On Android the work runs
        /// on the looper's thread.
        /// </summary>
        public Handler(Looper looper)
        {
        }

        public bool Post(Action action)
        {
            AndroidHost.RunOnUiThread(action);
            return true;
        }

        /// <summary>
        /// A delay of -1 waits forever and lower values make Task.Delay throw, where Android treats
        /// any negative delay as zero.
        /// </summary>
        public bool PostDelayed(Action action, long delayMillis)
        {
            System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(delayMillis))
                .ContinueWith(_ => AndroidHost.RunOnUiThread(action));
            return true;
        }
    }
}
