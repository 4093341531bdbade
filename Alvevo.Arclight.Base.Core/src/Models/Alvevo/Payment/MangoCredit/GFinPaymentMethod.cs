/*
 * Credit-line provider that also answers invoice-financing date questions. InitializeParameters
 * copies the user's rate, term and effective limit into the instance, so the description, charges
 * and due dates reflect whichever user was loaded last. Its own payment step succeeds at once with
 * the unchanged order, and the base class then stamps the provider details. The value-date methods
 * derive their dates from today and the earliest invoice due date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.MangoCredit
{
	public class GFinPaymentMethod : BaseMangoCreditProvider, IInvoiceFinancingProvider
	{
		protected ISettingsService Settings { get; }
		/// <summary>
		/// Stays empty until InitializeParameters runs, so HasDescription is false before then.
		/// </summary>
		private string _description = string.Empty;

		public GFinPaymentMethod(ISettingsService settings, IAppConfigurationService appConfiguration) : base(appConfiguration)
		{
			this.Settings = settings;
		}

		public override string Name => "GrabFinance";
		public override string Description => _description;
		public override string SvgIconPath => "resource://Alvevo.Arclight.Base.UI.Resources.Images.PaymentMethods.GFin.svg";
		public override string Slug => "grabfinance";

		public bool ShouldAddCreditTerm { get; private set; }

		public int CreditTermInDays { get; private set; }

		public int NumberOfDueDaysToAdd { get; private set; }

		public override string MangoCreditProviderLogoPath => "resource://Alvevo.Arclight.Base.UI.Resources.Images.MangoCredit.GfinHorizontal.svg";

		protected override Task<TransactionResult<WpOrder>> ExecuteMangoCreditFlowAsync(WpOrder order)
		{
			return Task.FromResult(TransactionResult<WpOrder>.GetSuccessfulTransactionResult(order));
		}

		public override DateTime GetNextPaymentDate(DateTime invoiceDate)
		{
			// Example: with NumberOfDueDaysToAdd 30 and ShouldAddCreditTerm false, the result is
			// the invoice date plus 30 days. With the flag true and CreditTermInDays 15, it is the
			// invoice date plus 45 days.
			int days = NumberOfDueDaysToAdd;

			if (ShouldAddCreditTerm)
			{
				days = days + CreditTermInDays;
			}

			return invoiceDate.AddDays(days);
		}

		public override void InitializeParameters(WpUser user)
		{
			MerchantChargeRatePercent = user.MangoCreditRate;
			NumberOfDueDaysToAdd = user.MangoCreditTermInDays;
			// Produces text such as "{label} | {symbol}1,234.50". N2 gives two decimals and group
			// separators in the current culture.
			_description = $"{AppResource.AvailableLimit} | {Settings.CurrencySymbol}{user.MangoCreditEffectiveAvailableLimit:N2}";
		}

		public DateTime UserSelectedValueDate { get; set; }

		/// <summary>
		/// Returns the later of two dates: the earliest due date with its time stripped, and today
		/// plus five days. Due dates 2 and 10 days out give today plus five; due dates 8 and 10
		/// days out give the 8-day date. An empty sequence makes Min throw.
		/// </summary>
		public DateTime GetDefaultValueDate(IEnumerable<DateTime> invoiceDueDates)
		{
			if (invoiceDueDates == null)
			{
				throw new ArgumentNullException(nameof(invoiceDueDates));
			}

			DateTime earliestAllowedDate = invoiceDueDates.Min().Date;
			DateTime defaultValueDate = DateTime.Today.AddDays(5);

			return new[] { earliestAllowedDate, defaultValueDate }.Max();
		}

		public DateTime GetMinValueDate(IEnumerable<DateTime> invoiceDueDates)
		{
			if (invoiceDueDates == null)
			{
				throw new ArgumentNullException(nameof(invoiceDueDates));
			}

			// The due dates are only checked for null, and the result is always today plus five
			// days.
			return DateTime.Today.AddDays(5);
		}

		public DateTime GetMaxValueDate(IEnumerable<DateTime> invoiceDueDates)
		{
			if (invoiceDueDates == null)
			{
				throw new ArgumentNullException(nameof(invoiceDueDates));
			}

			DateTime earliestAllowedDate = invoiceDueDates.Min().Date;
			DateTime defaultValueDate = DateTime.Today.AddDays(5);

			return new[] { earliestAllowedDate, defaultValueDate }.Max();
		}

		public override bool IsAvailableFor(PaymentMode mode, WpUser user)
		{
			if (AppConfiguration.IsDirectOrWhiteLabel && Settings.CloudSettings.SettingsPayment.EnableMangoCreditGrabfinance?.Direct == true
				|| AppConfiguration.IsRep && Settings.CloudSettings.SettingsPayment.EnableMangoCreditGrabfinance?.Rep == true)
			{
				if (user.MangoCreditProvider != null && user.MangoCreditProvider == Slug)
				{
					return mode != PaymentMode.MangoCredit;
				}
			}

			return false;
		}
	}
}
