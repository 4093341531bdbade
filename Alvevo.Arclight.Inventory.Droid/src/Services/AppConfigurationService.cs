/*
 * Fixed configuration for the Inventory Android build. Every member returns a constant or a value
 * derived from other members, except AppStoreListingId, which is read at run time.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Inventory.Droid.Services
{
    public class AppConfigurationService : IAppConfigurationService
    {
        public AppType Type => AppType.Inventory;

        public bool IsDirect => false;

        public bool IsInventory => true;

        public bool IsRep => false;

        public bool IsDrive => false;

        /// <summary>
        /// Derived from the two flags, so with both false it stays false unless one of them
        /// changes.
        /// </summary>
        public bool IsRepOrDrive => IsRep || IsDrive;

        public bool IsDirectWhiteLabel => false;

        /// <summary>
        /// Also derived: IsDirect and IsDirectWhiteLabel are both false, so this is false.
        /// </summary>
        public bool IsDirectOrWhiteLabel => IsDirect || IsDirectWhiteLabel;

        public bool IsDirectB2C => false;
        public bool IsPos => false;

        public string Name => "Alvevo Inventory";

        public string SignInLogoPath => "resource://Alvevo.Arclight.Base.UI.Resources.SignInLogo.InventoryLogo.png";

        public string AppLogoPath => "resource://Alvevo.Arclight.Base.UI.Resources.Images.UIAssets.icon_ver_inventory.svg";

        public string AppCenterKey => "YOUR_APPCENTER_APP_SECRET";

        public string MinimumSupportedVersionKey => "Inventory_Android_Minimum_Supported_Version";

        public string AmplitudeAppName => "Inventory";

        /// <summary>
        /// The installed package name serves as the store listing id, so it follows the package
        /// name set at build time.
        /// </summary>
        public string AppStoreListingId => Xamarin.Essentials.AppInfo.PackageName;

        public bool IsSavingToLocalDatabase => true;

        public bool IsUomVisible => true;
    }
}
