
/*
 * Chooses which release-notes page address to show by checking edition flags from the app
 * configuration in a fixed order and returning the matching constant.
 */
namespace Alvevo.Arclight.Base.Core.Services
{
    public class ReleaseNotesService : IReleaseNotesService
    {
        /// <summary>
        /// The four addresses are compile-time constants, so changing a page means rebuilding; no
        /// configuration value overrides them.
        /// </summary>
        private const string RepReleaseNotesUrl = "https://kb.alvevo.example/en/release-notes/alvevo-rep";
        private const string DirectReleaseNotesUrl = "https://kb.alvevo.example/en/release-notes/alvevo-direct";
        private const string InventoryReleaseNotesUrl = "https://kb.alvevo.example/en/release-notes/alvevo-inventory";
        private const string DriveReleaseNotesUrl = "https://kb.alvevo.example/en/release-notes/alvevo-drive";

        /// <summary>
        /// Edition flags are read from this on every call rather than cached, so the result follows
        /// the configuration's current values.
        /// </summary>
        private readonly IAppConfigurationService _appConfiguration;

        public ReleaseNotesService(IAppConfigurationService appConfiguration)
        {
            _appConfiguration = appConfiguration;
        }

        /// <summary>
        /// The first matching edition flag wins, in the order Rep, Direct or white label,
        /// Inventory, Drive. When no flag is set, the Rep link is returned.
        /// </summary>
        public string GetReleaseNotesUrl()
        {
            if (_appConfiguration.IsRep)
            {
                return RepReleaseNotesUrl;
            }

            // Direct and white-label builds share one flag and therefore one page.
            if (_appConfiguration.IsDirectOrWhiteLabel)
            {
                return DirectReleaseNotesUrl;
            }

            if (_appConfiguration.IsInventory)
            {
                return InventoryReleaseNotesUrl;
            }

            if (_appConfiguration.IsDrive)
            {
                return DriveReleaseNotesUrl;
            }

            return RepReleaseNotesUrl;
        }
    }
}
