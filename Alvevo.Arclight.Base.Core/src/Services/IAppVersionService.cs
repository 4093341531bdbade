/*
 * Declares access to the current app version as a Version or string, an asynchronous lookup of the
 * minimum supported version, and a comparison of the two. The synchronous comparison takes both
 * versions explicitly, while the async one takes none.
 */
using System;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IAppVersionService
    {
        bool IsFirstLaunchForCurrentVersion { get; }
        Version GetCurrentAppVersion();
        string GetCurrentAppVersionString();
        Task<Version> GetMinimumSupportedAppVersionAsync();
        Task<string> GetMinimumSupportedAppVersionStringAsync();
        bool IsCurrentVersionAtLeastMinimumSupportedVersion(Version currentVersion, Version minimumVersion);
        Task<bool> IsCurrentVersionAtLeastMinimumSupportedVersionAsync();
    }
}
