/*
 * Card payment option on the shared gateway flow. It uses the credit channel, takes its fee from
 * CreditCardPaymentMethodRate and reads delayed-payment settings to decide on approval.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;

using MvvmCross.Navigation;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Razer
{
	public class CreditCardPaymentMethod : BaseRazerPaymentMethod
	{
		public CreditCardPaymentMethod(IAppConfigurationService appConfiguration, IMvxNavigationService navigation, ISessionService session, ISettingsService settings) : base(appConfiguration, navigation, session, settings)
		{
		}

		public override string SvgIconPath => "resource://Alvevo.Arclight.Base.UI.Resources.Images.PaymentMethods.CreditCard.svg";
		public override string Description => AppResource.MastercardVisa;
		public override string Name => AppResource.CreditCard;
		public override string RazerChannel => "credit";
		public override string Slug => "credit_card";

		/// <summary>
		/// Example: a rate of "2%" on 300 gives 6, while a rate of "5" gives a fixed fee of 5.
		/// </summary>
		public override decimal GetCharges(decimal amount)
		{
			return base.GetCharges(amount, PaymentSettings.CreditCardPaymentMethodRate);
		}

		public override bool IsAvailableFor(PaymentMode mode, WpUser user)
		{
			// Checks run in order. Delayed mode needs delayed payment enabled, and personalised
			// payment limits the option to cash-terms users. After that it needs a direct or
			// white-label build, the card method enabled and a mode other than MangoCredit.
			bool isDelayedPaymentEnabled = PaymentSettings.RazerDelayedPayment?.Enabled ?? false;

			if (mode == PaymentMode.Delayed && !isDelayedPaymentEnabled)
			{
				return false;
			}

			if (PaymentSettings.EnablePersonalisedPayment && !user.IsOnCashTerms())
			{
				return false;
			}

			return AppConfiguration.IsDirectOrWhiteLabel && PaymentSettings.EnableCreditCardPaymentMethod && mode != PaymentMode.MangoCredit;
		}

		public override bool IsApprovalRequired()
		{
			// Approval follows RequiresApproval and is false when the delayed-payment settings are
			// absent.
			return PaymentSettings.RazerDelayedPayment?.RequiresApproval ?? false;
		}
	}
}
