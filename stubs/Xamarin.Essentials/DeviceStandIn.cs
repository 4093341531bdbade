// Stand-in for Xamarin.Essentials (not usable here: its portable build throws for every device API).
// This file is the stand-in's own part: the one data folder, the settings that steer the device's
// answers, and the record of what the app asked the device to do (open a URL, dial, share ...).
using System;
using System.Collections.Generic;
using System.IO;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The device this stand-in plays. Settings are environment variables, read on every call so a
    /// running host or test can change them:
    /// ALVEVO_DATA_DIR (data folder, default &lt;temp&gt;/alvevo-data), ALVEVO_OFFLINE (1/true: no network),
    /// ALVEVO_LOCATION ("lat,lon": the GPS fix; none if unset), ALVEVO_PICK_FILES (files the file picker
    /// returns, ';'-separated; cancel if none), ALVEVO_PACKAGE_NAME, ALVEVO_APP_VERSION, ALVEVO_APP_BUILD,
    /// ALVEVO_ANDROID_VERSION. Plugin.Media and Plugin.BLE stand-ins add their own (ALVEVO_CAMERA_PHOTO,
    /// ALVEVO_PICK_PHOTO, ALVEVO_BLE_DEVICES).
    /// </summary>
    public static class DeviceStandIn
    {
        static readonly object Gate = new object();
        static readonly List<string> requests = new List<string>();

        /// <summary>Root of everything the app stores on the device.</summary>
        public static string DataDirectory
        {
            get
            {
                var dir = Setting("ALVEVO_DATA_DIR");
                if (string.IsNullOrWhiteSpace(dir))
                    dir = Path.Combine(Path.GetTempPath(), "alvevo-data");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>A folder under the data folder, created on demand.</summary>
        public static string Folder(string name)
        {
            var dir = Path.Combine(DataDirectory, name);
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Setting(string name) => Environment.GetEnvironmentVariable(name);

        public static bool IsSet(string name)
        {
            var value = Setting(name)?.Trim().ToLowerInvariant();
            return value == "1" || value == "true" || value == "yes" || value == "on";
        }

        /// <summary>What the app asked the device for, oldest first ("Browser.Open https://...").</summary>
        public static IReadOnlyList<string> Requests
        {
            get { lock (Gate) return requests.ToArray(); }
        }

        /// <summary>Keeps the request in memory and appends it to device-requests.log in the data folder.</summary>
        public static void Record(string what, string detail)
        {
            var line = what + " " + detail;
            lock (Gate)
            {
                requests.Add(line);
                try
                {
                    File.AppendAllText(Path.Combine(DataDirectory, "device-requests.log"),
                        DateTime.Now.ToString("s") + " " + line + Environment.NewLine);
                }
                catch (IOException)
                {
                    // The in-memory record is kept either way.
                }
            }
            Console.WriteLine("[device] " + line);
        }
    }
}
