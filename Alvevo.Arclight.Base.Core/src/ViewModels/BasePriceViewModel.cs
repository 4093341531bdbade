using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// Represents a view model that needs to be hiding and showing price
    /// </summary>
    public abstract class BasePriceViewModel<TParameter> : BaseViewModel<TParameter>
    {
        public BasePriceViewModel()
        {

        }

        /// <summary>
        /// Direct consumer apps never see prices; otherwise the catalogue settings for the app type
        /// decide.
        /// </summary>
        public virtual bool CanViewPrice => !IsDirectB2C &&
            !Settings.CloudSettings.SettingsCatalog.IsHidingPrice(AppConfiguration.Type);
    }
}
