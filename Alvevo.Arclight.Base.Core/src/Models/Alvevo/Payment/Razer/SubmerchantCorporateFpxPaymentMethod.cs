/*
 * Corporate online-banking option on the shared gateway flow. It uses the FPX_B2B channel, takes
 * its fee from SubmerchantCorporateFpxPaymentMethodRate and reads the same delayed-payment
 * approval setting as the other gateway methods.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;

using MvvmCross.Navigation;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Razer
{
	public class SubmerchantCorporateFpxPaymentMethod : BaseRazerPaymentMethod
	{
		public SubmerchantCorporateFpxPaymentMethod(IAppConfigurationService appConfiguration,
			IMvxNavigationService navigation,
			ISessionService session,
			ISettingsService settings) : base(appConfiguration, navigation, session, settings)
		{
		}

		public override string SvgIconPath => "resource://Alvevo.Arclight.Base.UI.Resources.Images.PaymentMethods.FPX.svg";
		public override string Description => AppResource.OnlineBanking;
		public override string Name => AppResource.CorporateFpx;
		public override string RazerChannel => "FPX_B2B";
		public override string Slug => "submerchant_corporate_fpx";

		/// <summary>
		/// The fee comes from the configured rate string, which may be a percentage or a fixed
		/// amount.
		/// </summary>
		public override decimal GetCharges(decimal amount)
		{
			// Example: a rate of "1%" on 500 gives 5, while a rate of "3" gives 3 whatever the
			// amount.
			return base.GetCharges(amount, PaymentSettings.SubmerchantCorporateFpxPaymentMethodRate);
		}

		public override bool IsAvailableFor(PaymentMode mode, WpUser user)
		{
			// Delayed mode is refused unless delayed payment is enabled. With personalised payment
			// on, only cash-terms users qualify. Otherwise the option needs a direct or
			// white-label build, its own enable flag and a mode other than MangoCredit.
			bool isDelayedPaymentEnabled = PaymentSettings.RazerDelayedPayment?.Enabled ?? false;

			if (mode == PaymentMode.Delayed && !isDelayedPaymentEnabled)
			{
				return false;
			}

			if (PaymentSettings.EnablePersonalisedPayment && !user.IsOnCashTerms())
			{
				return false;
			}

			return AppConfiguration.IsDirectOrWhiteLabel && PaymentSettings.EnableSubmerchantCorporateFpxPaymentMethod && mode != PaymentMode.MangoCredit;
		}

		public override bool IsApprovalRequired()
		{
			// Approval follows RequiresApproval and is false when no delayed-payment settings
			// exist.
			return PaymentSettings.RazerDelayedPayment?.RequiresApproval ?? false;
		}
	}
}
