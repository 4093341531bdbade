/*
 * Reuses the cheque method's behaviour for capturing a bank-in slip, offered only in a direct or
 * white-label app under MangoCredit mode. It replaces the new-payment parameter, so the amount is
 * fixed to the order total and only a proof-of-payment image is asked for.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Navigation;
using Xamarin.Essentials.Interfaces;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment
{
    public class OfflinePaymentMethod : ChequePaymentMethod
    {
        public OfflinePaymentMethod(IAppConfigurationService appConfiguration, IMainThread mainThread, IMvxNavigationService navigation, ISettingsService settings)
            : base(appConfiguration, mainThread, navigation, settings)
        {
        }

        public override string Description => AppResource.CaptureYourBankInSlip;

        public override string SvgIconPath => "resource://Alvevo.Arclight.Base.UI.Resources.Images.PaymentMethods.BankInSlip.svg";

        public override string Name => AppResource.OfflinePayment;

        public override string Slug => "offline_payment";

        public override bool IsAvailableFor(PaymentMode mode, WpUser user)
        {
            return AppConfiguration.IsDirectOrWhiteLabel && mode == PaymentMode.MangoCredit;
        }

        public override bool IsApprovalRequired()
        {
            // Shares the cheque delayed-payment approval setting; a missing block means no
            // approval.
            return PaymentSettings.ChequeDelayedPayment?.RequiresApproval ?? false;
        }

        protected override NewPaymentParameter GetNewPaymentParameter(WpOrder order)
        {
            // The amount is locked to the discounted order total, and no payment date or cheque
            // number is collected.
            return new NewPaymentParameter
            {
                Amount = order.GetTotalAfterDiscount(),
                CanModifyAmount = false,
                IsPaymentDateRequired = false,
                IsChequeNumberRequired = false,
                IsProofOfPaymentRequired = true,
                Mode = Mode.Create,
            };
        }
    }
}
