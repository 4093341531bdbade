// Stand-in for Xamarin.Essentials Preferences: values kept per shared name in a JSON file under the
// app's data folder (<data>/shared_prefs/<name>.json), written on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        const string DefaultSharedName = "preferences";
        static readonly object Gate = new object();
        // Values stay the strings written: no date parsing on read.
        static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
        static readonly Dictionary<string, Dictionary<string, string>> Loaded = new Dictionary<string, Dictionary<string, string>>();

        public static bool ContainsKey(string key) => ContainsKey(key, null);
        public static bool ContainsKey(string key, string sharedName)
        {
            lock (Gate) return Store(sharedName).ContainsKey(key);
        }

        public static void Remove(string key) => Remove(key, null);
        public static void Remove(string key, string sharedName)
        {
            lock (Gate)
            {
                if (Store(sharedName).Remove(key))
                    Save(sharedName);
            }
        }

        public static void Clear() => Clear(null);
        public static void Clear(string sharedName)
        {
            lock (Gate)
            {
                Store(sharedName).Clear();
                Save(sharedName);
            }
        }

        public static string Get(string key, string defaultValue) => Get(key, defaultValue, null);
        public static bool Get(string key, bool defaultValue) => Get(key, defaultValue, null);
        public static int Get(string key, int defaultValue) => Get(key, defaultValue, null);
        public static double Get(string key, double defaultValue) => Get(key, defaultValue, null);
        public static float Get(string key, float defaultValue) => Get(key, defaultValue, null);
        public static long Get(string key, long defaultValue) => Get(key, defaultValue, null);
        public static DateTime Get(string key, DateTime defaultValue) => Get(key, defaultValue, null);

        public static string Get(string key, string defaultValue, string sharedName) => Read(key, sharedName, out var s) ? s : defaultValue;
        public static bool Get(string key, bool defaultValue, string sharedName) => Read(key, sharedName, out var s) && bool.TryParse(s, out var v) ? v : defaultValue;
        public static int Get(string key, int defaultValue, string sharedName) => Read(key, sharedName, out var s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
        public static double Get(string key, double defaultValue, string sharedName) => Read(key, sharedName, out var s) && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
        public static float Get(string key, float defaultValue, string sharedName) => Read(key, sharedName, out var s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
        public static long Get(string key, long defaultValue, string sharedName) => Read(key, sharedName, out var s) && long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
        public static DateTime Get(string key, DateTime defaultValue, string sharedName) => Read(key, sharedName, out var s) && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var v) ? v : defaultValue;

        public static void Set(string key, string value) => Set(key, value, null);
        public static void Set(string key, bool value) => Set(key, value, null);
        public static void Set(string key, int value) => Set(key, value, null);
        public static void Set(string key, double value) => Set(key, value, null);
        public static void Set(string key, float value) => Set(key, value, null);
        public static void Set(string key, long value) => Set(key, value, null);
        public static void Set(string key, DateTime value) => Set(key, value, null);

        /// <summary>A null string removes the key, as on the device.</summary>
        public static void Set(string key, string value, string sharedName) => Write(key, value, sharedName);
        public static void Set(string key, bool value, string sharedName) => Write(key, value ? "True" : "False", sharedName);
        public static void Set(string key, int value, string sharedName) => Write(key, value.ToString(CultureInfo.InvariantCulture), sharedName);
        public static void Set(string key, double value, string sharedName) => Write(key, value.ToString("R", CultureInfo.InvariantCulture), sharedName);
        public static void Set(string key, float value, string sharedName) => Write(key, value.ToString("R", CultureInfo.InvariantCulture), sharedName);
        public static void Set(string key, long value, string sharedName) => Write(key, value.ToString(CultureInfo.InvariantCulture), sharedName);
        /// <summary>
        /// Dates are stored as round-trip "o" text and read back with RoundtripKind, whereas
        /// Xamarin.Essentials stores a DateTime as the long from ToBinary.
        /// </summary>
        public static void Set(string key, DateTime value, string sharedName) => Write(key, value.ToString("o", CultureInfo.InvariantCulture), sharedName);

        static bool Read(string key, string sharedName, out string value)
        {
            lock (Gate) return Store(sharedName).TryGetValue(key, out value);
        }

        static void Write(string key, string value, string sharedName)
        {
            lock (Gate)
            {
                var store = Store(sharedName);
                if (value == null)
                    store.Remove(key);
                else
                    store[key] = value;
                Save(sharedName);
            }
        }

        static string FilePath(string sharedName)
        {
            var name = string.IsNullOrEmpty(sharedName) ? DefaultSharedName : sharedName;
            foreach (var c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return Path.Combine(DeviceStandIn.Folder("shared_prefs"), name + ".json");
        }

        /// <summary>Files are keyed by path, so pointing ALVEVO_DATA_DIR elsewhere reads that folder's values.</summary>
        static Dictionary<string, string> Store(string sharedName)
        {
            var path = FilePath(sharedName);
            if (!Loaded.TryGetValue(path, out var store))
            {
                store = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path), ReadSettings) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
                Loaded[path] = store;
            }
            return store;
        }

        static void Save(string sharedName)
        {
            var path = FilePath(sharedName);
            var temp = path + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(Store(sharedName), Formatting.Indented));
            if (File.Exists(path))
                File.Replace(temp, path, null);
            else
                File.Move(temp, path);
        }
    }
}
