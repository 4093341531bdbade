/*
 * Supplies the default behaviour that payment methods inherit, and subclasses override only the
 * parts that differ. The defaults are no description, no extra charges, no approval, availability
 * and enablement that always answer true, and a payment flow that returns the order unchanged as a
 * success. The configuration and settings services are injected once and exposed to subclasses.
 * PaymentSettings is read again from the settings service on every access.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment
{
    public abstract class BasePaymentMethod : IPaymentMethod
    {
        public abstract string SvgIconPath { get; }
        public virtual string Description => null;
        public abstract string Name { get; }
        public abstract string Slug { get; }
        public abstract bool HasPaymentFlow { get; }
        /// <summary>
        /// True only when Description has non-whitespace text; the base Description is null, so
        /// this stays false unless a subclass overrides Description.
        /// </summary>
        public bool HasDescription => !string.IsNullOrWhiteSpace(Description);

        protected IAppConfigurationService AppConfiguration { get; }
        protected ISettingsService Settings { get; }
        /// <summary>
        /// Re-read on every access rather than cached, so it reflects the current cloud settings;
        /// it requires Settings.CloudSettings to be non-null when read.
        /// </summary>
        protected WpCloudSettingsPayment PaymentSettings => Settings.CloudSettings.SettingsPayment;

        public BasePaymentMethod(IAppConfigurationService appConfiguration, ISettingsService settings)
        {
            AppConfiguration = appConfiguration;
            Settings = settings;
        }

        /// <summary>
        /// The amount may be changed in every mode except MangoCredit.
        /// </summary>
        public virtual bool CanModifyAmount(PaymentMode mode) => mode != PaymentMode.MangoCredit;
        public virtual decimal GetCharges(decimal amount) => decimal.Zero;

        /// <summary>
        /// Default flow shows no UI and wraps the same order instance in a successful result.
        /// </summary>
        public virtual Task<TransactionResult<WpOrder>> ExecutePaymentFlowAsync(WpOrder order)
            => Task.FromResult(TransactionResult<WpOrder>.GetSuccessfulTransactionResult(order));

        public virtual void InitializeParameters(WpUser user)
        { }

        public virtual void InitializeParameters(WpUser user, WpCloudPaymentMethod cloudPaymentMethod) {}

        public virtual bool IsAvailableFor(PaymentMode mode, WpUser user)
            => true;

        public virtual bool IsApprovalRequired() => false;

        public virtual bool IsEnabledFor(PaymentMode mode, WpUser user, decimal amount)
            => true;
    }
}
