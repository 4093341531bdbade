/*
 * Decides whether an item's price may be shown. Direct B2C apps never show it; other apps follow
 * the catalog settings' price-hiding rule for the configured app type.
 */
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using MvvmCross;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// Represents a view model for an item object that needs to be hide and show.
    /// </summary>
    public abstract class BasePriceItemViewModel : BaseItemViewModel
    {
        /// <summary>
        /// A static cache shared by all instances, filled from the MvvmCross IoC container on the
        /// first AppConfiguration read rather than in the constructor.
        /// </summary>
        private static IAppConfigurationService _appConfigurationService;
        protected ISettingsService Settings { get; }

        public BasePriceItemViewModel(ISettingsService settingsService)
        {
            Settings = settingsService;
        }

        /// <summary>
        /// Returns false for direct B2C apps without reading settings; otherwise it negates
        /// IsHidingPrice for the app type.
        /// </summary>
        public virtual bool CanViewPrice
        {
            get
            {
                if (IsDirectB2C) return false;
                return !Settings.CloudSettings.SettingsCatalog.IsHidingPrice(AppConfiguration.Type);
            }
        }

        protected static IAppConfigurationService AppConfiguration
        {
            get
            {
                _appConfigurationService = _appConfigurationService ?? Mvx.IoCProvider.Resolve<IAppConfigurationService>();
                return _appConfigurationService;
            }
        }
    }
}
