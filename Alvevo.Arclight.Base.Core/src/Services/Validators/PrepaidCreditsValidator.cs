/*
 * Checks that a customer paying with prepaid credits has enough of them. ShouldRun resolves the
 * order's payment method slug through the payment method factory and runs only when the result is
 * a PrepaidCreditsPaymentMethod. Validate compares the discounted total with the user's credit
 * and, on a shortfall, builds a message with both amounts in the order's currency.
 */
#region    <<< USING >>>

using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.SharedLibrary.Utils;

#endregion

namespace Alvevo.Arclight.Base.Core.Services.Validators
{
    public class PrepaidCreditsValidator : ITransactionValidator
    {
        #region  <<< PRIVATE READONLY FIELDS  >>>

        private readonly IPaymentMethodFactory _paymentMethodFactory;
        private readonly ISettingsService _settings;

        #endregion  <<< PRIVATE READONLY FIELDS  >>>

        #region  <<< CONSTRUCTOR >>>

        public PrepaidCreditsValidator(IPaymentMethodFactory paymentMethodFactory, ISettingsService settings)
        {
            _paymentMethodFactory = paymentMethodFactory;
            _settings = settings;
        }

        #endregion  <<< CONSTRUCTOR >>>

        #region <<< PUBLlC METHODS >>>

        public bool ShouldRun(WpOrder order, string cartName)
        {
            var paymentMethod = _paymentMethodFactory.GetPaymentMethodFromSlug(order.PaymentMethodSlug, order.User);
            return paymentMethod is PrepaidCreditsPaymentMethod;
        }

        public ValidatorResult Validate(WpOrder order)
        {
            var orderTotal = order.GetTotalAfterDiscount();           
            // Credit is held as a negative outstanding balance, so it is negated. An outstanding
            // of -150 gives 150 credits, which covers a total of 120, while an outstanding of 20
            // gives -20 and fails any positive total.
            var prepaidCredits = order.User.Outstanding * -1;

            // Equal amounts pass; only credits strictly below the total fail.
            var isValidationFailed = prepaidCredits < orderTotal;
            var validationMessage = isValidationFailed ? GetInsufficientPrepaidCreditsMessage(order.CurrencyCode, orderTotal, prepaidCredits) : null;                

            return new ValidatorResult(isValidationFailed, validationMessage);            
        }

        #endregion <<< PUBLlC METHODS >>>

        #region <<< PRIVATE METHODS >>>

        private string GetInsufficientPrepaidCreditsMessage(string orderCurrencyCode, decimal orderTotal, decimal prepaidCredits)
        {
            // The order's currency code is used unless it is null or whitespace, in which case the
            // settings currency code supplies the symbol.
            var currencyCode = !string.IsNullOrWhiteSpace(orderCurrencyCode)? orderCurrencyCode: _settings.CurrencyCode;
            var currencySymbol = _settings.GetCurrencySymbol(currencyCode);
            // The format receives the available credits, the order total and then the configured
            // insufficient-credits text, and the finished string is trimmed of surrounding
            // whitespace.
            return string.Format(AppResource.InsufficientPrepaidCredits, CurrencyUtil.GetValueWithCurrency( prepaidCredits, currencySymbol), CurrencyUtil.GetValueWithCurrency(orderTotal, currencySymbol), _settings.CloudSettings.SettingsCreditControl.UserPrepaidCreditsInsufficientMessage).Trim();           
        }

        #endregion <<< PRIVATE METHODS >>>
    }
}
