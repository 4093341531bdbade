/*
 * Shared base for credit-line payment providers: subclasses supply a name, a slug, per-user
 * parameters and their own flow step, and this class adds charges, availability, the limit check
 * and order stamping. InitializeParameters must run before charges are computed, because
 * MerchantChargeRatePercent stays 0 until a subclass sets it. ExecutePaymentFlowAsync runs the
 * abstract ExecuteMangoCreditFlowAsync first and copies provider details onto a clone only when
 * that step succeeds.
 */
using System;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.MangoCredit
{
	public abstract class BaseMangoCreditProvider : IMangoCreditProvider
	{
		protected IAppConfigurationService AppConfiguration { get; }

		public BaseMangoCreditProvider(IAppConfigurationService appConfiguration)
		{
			AppConfiguration = appConfiguration;
		}

		public abstract string Name { get; }
		public abstract string Slug { get; }

		public virtual string Description => null;

		public virtual string SvgIconPath => null;

		public abstract string MangoCreditProviderLogoPath { get; }

		public bool HasDescription => !string.IsNullOrWhiteSpace(Description);

		public virtual bool HasPaymentFlow => true;

		/// <summary>
		/// A percentage, not a fraction: 1.5 means 1.5%. It defaults to 0, so charges are 0 until a
		/// subclass assigns it.
		/// </summary>
		public decimal MerchantChargeRatePercent { get; protected set; }

		protected abstract Task<TransactionResult<WpOrder>> ExecuteMangoCreditFlowAsync(WpOrder order);

		public virtual bool CanModifyAmount(PaymentMode mode)
		{
			return false;
		}

		/// <summary>
		/// Example: outstanding 200 at rate 1.5 gives charges of 3 and a result of 203. A subclass
		/// that overrides GetCharges changes this total as well.
		/// </summary>
		public virtual decimal GetOutstandingTotalIncludingCharges(decimal totalOutstanding)
		{
			decimal charges = GetCharges(totalOutstanding);

			return totalOutstanding + charges;
		}

		public virtual decimal GetCharges(decimal totalOutstanding)
		{
			return totalOutstanding * MerchantChargeRatePercent / 100;
		}

		public async Task<TransactionResult<WpOrder>> ExecutePaymentFlowAsync(WpOrder order)
		{
			// The caller's order is never modified. On success the returned clone carries the
			// rate, the display name (translated where possible), the slug and the user's
			// available limit at this moment.
			TransactionResult<WpOrder> mangoCreditFlowResult = await ExecuteMangoCreditFlowAsync(order);

			if (!mangoCreditFlowResult.IsSuccessful)
			{
				return mangoCreditFlowResult;
			}

			WpOrder newOrder = order.Clone();
			newOrder.MangoCreditRate = MerchantChargeRatePercent;
			newOrder.PaymentMethodName = AppResourceUtil.TranslateToAmericanEnglishIfPossible(Name);
			newOrder.PaymentMethodSlug = Slug;
			newOrder.MangoCreditLimitAvailable = order.User.MangoCreditAvailableLimit;
			return TransactionResult<WpOrder>.GetSuccessfulTransactionResult(newOrder);
		}

		public abstract void InitializeParameters(WpUser user);

		public void InitializeParameters(WpUser user, WpCloudPaymentMethod cloudPaymentMethod)
		{
			// do nothing
		}

		public abstract DateTime GetNextPaymentDate(DateTime invoiceDate);

		public virtual bool IsAvailableFor(PaymentMode mode, WpUser user)
		{
			// Offered only in direct or white-label builds, only to users whose assigned provider
			// equals this Slug, and never in MangoCredit mode.
			return AppConfiguration.IsDirectOrWhiteLabel && user.MangoCreditProvider != null && Slug == user.MangoCreditProvider && mode != PaymentMode.MangoCredit;
		}

		public virtual bool IsApprovalRequired()
		{
			return true;
		}

		public bool IsEnabledFor(PaymentMode mode, WpUser user, decimal amount)
		{
			// The mode is not consulted. A limit of 500 allows an amount of 500 but not 500.01.
			return user.MangoCreditEffectiveAvailableLimit >= amount;
		}
	}
}
