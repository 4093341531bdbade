/*
 * Offers a pay-later option in MangoCredit mode whose display name can be overridden from payment
 * settings.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment
{
    public class PayLaterPaymentMethod : BasePaymentMethod
    {
        /// <summary>
        /// Null until InitializeParameters runs; Name returns it as is.
        /// </summary>
        private string _name;

        public PayLaterPaymentMethod(IAppConfigurationService appConfiguration, ISettingsService settings) : base(appConfiguration, settings)
        {
        }

        public override string SvgIconPath => "resource://Alvevo.Arclight.Base.UI.Resources.Images.PaymentMethods.PayLater.svg";

        public override string Name => _name;

        public override string Slug => "pay_later";

        public override bool HasPaymentFlow => false;

        public override void InitializeParameters(WpUser user)
        {
            // A configured name that is null, empty or whitespace falls back to the localized
            // default.
            _name = !string.IsNullOrWhiteSpace(PaymentSettings.PayLaterPaymentMethodName) ? PaymentSettings.PayLaterPaymentMethodName : AppResource.PayLater;
        }

        public override bool IsAvailableFor(PaymentMode mode, WpUser user)
        {
            // With personalised payment on in a direct or white-label app, only users on credit
            // terms see it; otherwise the mode and enable flag alone decide.
            if (AppConfiguration.IsDirectOrWhiteLabel && PaymentSettings.EnablePersonalisedPayment)
            {
                if (!user.IsOnCreditTerms())
                {
                    return false;
                }
            }

            return mode == PaymentMode.MangoCredit && PaymentSettings.EnablePayLaterPaymentMethod;
        }
    }
}
