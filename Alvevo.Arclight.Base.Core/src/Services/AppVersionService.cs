/*
 * Reads the installed app version from version tracking and the minimum supported version from
 * remote Azure configuration, under a key taken from app configuration. It compares the two as
 * System.Version values. Strings that fail to parse become 0.0.0, so a bad value still yields a
 * comparison instead of an exception.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class AppVersionService : IAppVersionService
    {
        private readonly IVersionTracking _versionTracking;
        private readonly IFetchService _fetch;
        private readonly IAppConfigurationService _appConfiguration;

        public AppVersionService(
            IVersionTracking versionTracking,
            IFetchService fetch,
            IAppConfigurationService appConfiguration)
        {
            _versionTracking = versionTracking;
            _fetch = fetch;
            _appConfiguration = appConfiguration;
        }

        public bool IsFirstLaunchForCurrentVersion => _versionTracking.IsFirstLaunchForCurrentVersion;

        public Version GetCurrentAppVersion()
        {
            return GetVersionFromString(GetCurrentAppVersionString());
        }

        public string GetCurrentAppVersionString()
        {
            return _versionTracking.CurrentVersion;
        }

        public async Task<Version> GetMinimumSupportedAppVersionAsync()
        {
            return GetVersionFromString(await GetMinimumSupportedAppVersionStringAsync());
        }

        public async Task<string> GetMinimumSupportedAppVersionStringAsync()
        {
            // Only the key name comes from app configuration; the value itself is fetched remotely
            // on every call.
            var minimumSupportedVersionKey = _appConfiguration.MinimumSupportedVersionKey;

            return await _fetch.GetAzureConfigurationAsync(minimumSupportedVersionKey);
        }

        public async Task<bool> IsCurrentVersionAtLeastMinimumSupportedVersionAsync()
        {
            var minimumVersion = await GetMinimumSupportedAppVersionAsync();
            var appVersion = GetCurrentAppVersion();

            return IsCurrentVersionAtLeastMinimumSupportedVersion(appVersion, minimumVersion);
        }

        /// <summary>
        /// Version ordering compares component by component. Current 1.4.2 against minimum 1.5
        /// compares minor 4 with 5 and returns false, while 2.0.0 against 1.5 returns true.
        /// </summary>
        public bool IsCurrentVersionAtLeastMinimumSupportedVersion(Version currentVersion, Version minimumVersion)
        {
            return currentVersion >= minimumVersion;
        }

        /// <summary>
        /// Any parse failure, including null or text such as 1.2-beta, returns 0.0.0.
        /// </summary>
        private static Version GetVersionFromString(string versionString)
        {
            try
            {
                return new Version(versionString);
            }
            catch
            {
                return new Version(0, 0, 0);
            }
        }
    }
}
