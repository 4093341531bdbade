/*
 * Payment option that reuses the GFinPaymentMethod charge, due-date and description logic under
 * its own name, slug and icons. It has no payment flow of its own and is switched on by its own
 * enable flags.
 */
using System;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.MangoCredit
{
	public class BoostCreditPaymentMethod : GFinPaymentMethod
	{
		public BoostCreditPaymentMethod(ISettingsService settings, IAppConfigurationService appConfiguration) : base(settings, appConfiguration)
		{
		}

		public override string Name => "Boost Credit";

		public override string SvgIconPath => "resource://Alvevo.Arclight.Base.UI.Resources.Images.PaymentMethods.Boost.svg";

		public override string Slug => "boost";

		public override string MangoCreditProviderLogoPath => "resource://Alvevo.Arclight.Base.UI.Resources.Images.MangoCredit.Boost.svg";

		public override bool HasPaymentFlow => false;

		public override bool IsAvailableFor(PaymentMode mode, WpUser user)
		{
			try
			{
				bool isEnabledFor = false;

				// Direct or white-label builds read the Direct flag and rep builds read the Rep
				// flag; a null flag object counts as off. Any exception, such as missing cloud
				// settings, is logged and treated as unavailable.
				if (AppConfiguration.IsDirectOrWhiteLabel && Settings.CloudSettings.SettingsPayment.EnableMangoCreditBoost?.Direct == true
					|| AppConfiguration.IsRep && Settings.CloudSettings.SettingsPayment.EnableMangoCreditBoost?.Rep == true)
				{
					isEnabledFor = user.MangoCreditProvider != null && user.MangoCreditProvider == Slug && mode != PaymentMode.MangoCredit;
				}

				return isEnabledFor;
			}
			catch (Exception e)
			{
				PrintingService.PrintDebugInfo(e);
				return false;
			}
		}
	}
}
