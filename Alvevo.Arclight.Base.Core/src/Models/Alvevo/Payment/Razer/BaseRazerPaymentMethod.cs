/*
 * Runs gateway payments through a pay screen. ExecutePaymentFlowAsync rejects small totals, builds
 * the request from the order, user, session and payment settings, then navigates to PayViewModel
 * and waits for its result. On success it copies the transaction details onto a clone of the
 * order. Subclasses supply the channel and their own GetCharges, usually through the rate-string
 * helper here. The document-item methods let the method appear as a new, selectable payment line.
 */
using System;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Exceptions;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.Razer;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.SharedLibrary.Utils;

using MvvmCross.Navigation;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Razer
{
	public abstract class BaseRazerPaymentMethod : BasePaymentMethod, IRazerPaymentMethod
	{
		private IMvxNavigationService Navigation { get; }

		private ISessionService Session { get; }

		public BaseRazerPaymentMethod(IAppConfigurationService appConfiguration,
			IMvxNavigationService navigation,
			ISessionService session,
			ISettingsService settings) : base(appConfiguration, settings)
		{
			this.Navigation = navigation;
			this.Session = session;
		}

		public abstract string RazerChannel { get; }

		public override bool HasPaymentFlow => true;

		public override async Task<TransactionResult<WpOrder>> ExecutePaymentFlowAsync(WpOrder order)
		{
			{
				decimal total = order.GetTotal();

				// Totals below 1 fail as insufficient before any screen opens; a total of exactly
				// 1 passes.
				if (total < decimal.One)
				{
					return TransactionResult<WpOrder>
						.GetFailedDueToInsufficientPaymentAmount
						(new PaymentFailedException());
				}
			}



			// Navigation waits until the pay screen returns. A null result counts as failure, and
			// an unsuccessful result carries its error into the exception.
			RazerPaymentResult paymentResult = await Navigation.Navigate<ViewModels.PayViewModel, RazerPaymentDetails, RazerPaymentResult>(GetRazerPaymentDetails(order));

			if (paymentResult == null)
			{
				return TransactionResult<WpOrder>.GetFailedTransactionResult(new PaymentFailedException());
			}

			if (!paymentResult.IsSuccessful)
			{
				return TransactionResult<WpOrder>.GetFailedTransactionResult(new PaymentFailedException(paymentResult.Error));
			}

			// Cloning keeps the caller's order unchanged; only the clone receives the transaction
			// fields.
			WpOrder newOrder = order.Clone();
			newOrder.RazerTransactionAmount = paymentResult.Amount;
			newOrder.RazerTransactionChannel = paymentResult.Channel;
			newOrder.RazerTransactionDateTime = paymentResult.DateTime;
			newOrder.RazerTransactionId = paymentResult.TransactionId;

			return TransactionResult<WpOrder>.GetSuccessfulTransactionResult(newOrder);
		}

		private RazerPaymentDetails GetRazerPaymentDetails(WpOrder order)
		{
			decimal amount = order.GetTotal();

			// Unless fees are waived, the subclass's GetCharges is added: a total of 200 with a
			// "1.5%" rate sends 203.
			if (!PaymentSettings.EnableWaiveRazerProcessingFee)
			{
				amount = amount + GetCharges(amount);
			}

			// OrderId joins the supplier subdomain and the order id, so order 42 under subdomain
			// shop becomes shop-42. The credentials and sandbox mode come straight from the
			// payment settings.
			RazerPaymentDetails razerPaymentDetails = new RazerPaymentDetails
			{
				Amount = amount,
				Username = PaymentSettings.RazerUsername,
				Password = PaymentSettings.RazerPassword,
				MerchantId = PaymentSettings.RazerMerchantId,
				AppName = PaymentSettings.RazerApplicationName,
				VerificationKey = PaymentSettings.RazerVerificationKey,
				OrderId = $"{Session.Supplier.Subdomain}-{order.Id}",
				Channel = RazerChannel,
				BillDescription = order.GetSummary(),
				BillName = order.User.ToString(),
				BillEmail = order.User.Email,
				BillMobile = order.User.Phone,
				IsSandboxMode = PaymentSettings.EnableSandboxMode,
			};
			return razerPaymentDetails;
		}

		protected decimal GetCharges(decimal amount, string rate)
		{
			// Normalize source input
			rate = (rate ?? string.Empty).Trim();

			// Handle percentage-rate
			if (rate.EndsWith("%"))
			{
				decimal percentage = DecimalUtil.Parse(rate.Replace("%", string.Empty));
				return amount * percentage / 100;
			}

			// Handle fixed-rate
			return DecimalUtil.Parse(rate);
		}

		public async Task<TransactionResult<DocumentItemViewModel>> ExecuteCreateNewPaymentMethodFlowAsync(decimal amount,
			string currencySymbol,
			DateTime? valueDate)
		{
			// Always succeeds. The amount is wrapped as a new, preselected payment line, dated now
			// in UTC, that points back to this method.
			return TransactionResult<DocumentItemViewModel>.GetSuccessfulTransactionResult(ToHaveDocumentItemViewModel(amount, currencySymbol, valueDate));
		}

		public async Task<TransactionResult<DocumentItemViewModel>> ExecuteUpdateNewPaymentMethodFlowAsync(DocumentItemViewModel documentItem)
		{
			// Updating an existing line is not supported and always returns a failed result.
			return TransactionResult<DocumentItemViewModel>.GetFailedTransactionResult(new NotSupportedException());
		}

		private DocumentItemViewModel ToHaveDocumentItemViewModel(decimal amount, string currencySymbol, DateTime? valueDate)
		{
			return new DocumentItemViewModel { IsNewPayment = true, CanSelect = true, Date = DateTime.UtcNow, OutstandingAmount = amount, IsSelected = true, CurrencySymbol = currencySymbol, ValueDate = valueDate, PaymentMethod = this, };
		}
	}
}
