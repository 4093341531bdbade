/*
 * Exposes read-only settings for the running app. These include an AppType value and boolean
 * flags, some of them combined such as IsRepOrDrive and IsDirectOrWhiteLabel. They also cover
 * display names, logo paths, keys for analytics and error reporting, and switches for local
 * database saving and Uom visibility.
 */
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IAppConfigurationService
    {
        AppType Type { get; }
        bool IsPos { get; }
        bool IsRep { get; }
        bool IsDirect { get; }
        bool IsInventory { get; }
        bool IsDrive { get; }
        bool IsDirectWhiteLabel { get; }
        bool IsRepOrDrive { get; }
        bool IsDirectOrWhiteLabel { get; }
        bool IsDirectB2C { get; }
        string Name { get; }
        string SignInLogoPath { get; }
        string AppLogoPath { get; }
        string AmplitudeAppName { get; }
        string AppCenterKey { get; }
        string AppStoreListingId { get; }
        string MinimumSupportedVersionKey { get; }
        bool IsSavingToLocalDatabase { get; }
        bool IsUomVisible { get; }
    }
}
