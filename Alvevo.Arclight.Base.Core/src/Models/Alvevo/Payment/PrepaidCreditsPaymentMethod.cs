/*
 * Offers prepaid credits as a method with no interactive flow, shown only in MangoCredit mode when
 * the prepaid-credits setting is enabled.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment
{
    public class PrepaidCreditsPaymentMethod : BasePaymentMethod
    {
        public PrepaidCreditsPaymentMethod(IAppConfigurationService appConfiguration, ISettingsService settings) : base(appConfiguration, settings)
        {
        }

        public override string SvgIconPath => "resource://Alvevo.Arclight.Base.UI.Resources.Images.PaymentMethods.PrepaidCredits.svg";

        public override string Name => AppResource.PrepaidCredits;

        public override string Slug => "prepaid_credits";

        public override bool HasPaymentFlow => false;

        public override bool IsAvailableFor(PaymentMode mode, WpUser user)
        {
            // The user is not consulted; availability depends only on the mode and the setting.
            return mode == PaymentMode.MangoCredit && PaymentSettings.EnablePrepaidCreditsPaymentMethod;
        }
    }
}
