/*
 * Credit-terms payment, offered only at checkout in Prompt mode when the cloud setting enables it.
 * The user must have a positive credit limit and, when personalised payment is on, must be on
 * credit terms. No payment flow, charges or approval are added.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment
{
    public class CreditTermsPaymentMethod : BasePaymentMethod
    {
        public const string CreditTermsSlug = "credit_terms";

        public CreditTermsPaymentMethod(IAppConfigurationService appConfiguration, ISettingsService settings) : base(appConfiguration, settings)
        {
        }

        #region - IPaymentMethod implementation

        public override string SvgIconPath => "resource://Alvevo.Arclight.Base.UI.Resources.Images.PaymentMethods.CreditTerms.svg";

        public override string Name => AppResource.CreditTerms;

        public override string Slug => CreditTermsSlug;

        public override bool HasPaymentFlow => false;

        #endregion
        #region - Override(s)

        public override bool IsAvailableFor(PaymentMode mode, WpUser user)
        {
            // && binds tighter than ||, so this reads (personalised payment on and user not on
            // credit terms) or limit <= 0; for example, a user with CreditLimit 0 is refused even
            // when personalised payment is off. user must not be null.
            if (PaymentSettings.EnablePersonalisedPayment && !user.IsOnCreditTerms() || user.CreditLimit <= decimal.Zero)
                return false;

            return mode == PaymentMode.Prompt && PaymentSettings.EnableCreditTermsPaymentMethod;
        }

        #endregion
    }
}
