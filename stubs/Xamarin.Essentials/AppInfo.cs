// Stand-in for Xamarin.Essentials AppInfo and VersionTracking: the installed app's identity comes from
// settings (ALVEVO_PACKAGE_NAME, ALVEVO_APP_VERSION, ALVEVO_APP_BUILD); the versions seen so far are kept
// in preferences, as on the device.
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string PackageName => Or(DeviceStandIn.Setting("ALVEVO_PACKAGE_NAME"), "com.alvevo.arclight.inventory");

        public static string VersionString => Or(DeviceStandIn.Setting("ALVEVO_APP_VERSION"), "1.0.0");

        public static string BuildString => Or(DeviceStandIn.Setting("ALVEVO_APP_BUILD"), "1");

        /// <summary>The device would open this app's system settings page; the request is recorded.</summary>
        public static void ShowSettingsUI() => DeviceStandIn.Record("AppInfo.ShowSettingsUI", PackageName);

        static string Or(string value, string fallback) => string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
    }

    public static class VersionTracking
    {
        const string SharedName = "version_tracking";
        const string VersionsKey = "versions";
        const string BuildsKey = "builds";

        static readonly object Gate = new object();
        static string trackedIn;
        static bool firstLaunchForCurrentVersion;

        /// <summary>Adds the current version and build to the lists kept in preferences (once per data folder).</summary>
        public static void Track()
        {
            lock (Gate)
            {
                var dataDirectory = DeviceStandIn.DataDirectory;
                if (trackedIn == dataDirectory)
                    return;
                var versions = ReadList(VersionsKey);
                firstLaunchForCurrentVersion = !versions.Contains(CurrentVersion);
                Append(VersionsKey, versions, CurrentVersion);
                Append(BuildsKey, ReadList(BuildsKey), CurrentBuild);
                trackedIn = dataDirectory;
            }
        }

        public static string CurrentVersion => AppInfo.VersionString;

        public static string CurrentBuild => AppInfo.BuildString;

        public static bool IsFirstLaunchForCurrentVersion
        {
            get
            {
                Track();
                return firstLaunchForCurrentVersion;
            }
        }

        static List<string> ReadList(string key)
            => (Preferences.Get(key, (string)null, SharedName) ?? string.Empty)
                .Split('|').Where(v => v.Length > 0).ToList();

        static void Append(string key, List<string> list, string value)
        {
            if (list.Contains(value))
                return;
            list.Add(value);
            Preferences.Set(key, string.Join("|", list), SharedName);
        }
    }
}
