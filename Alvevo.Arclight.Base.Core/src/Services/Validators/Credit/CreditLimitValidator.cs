/*
 * Blocks an order when the customer's outstanding balance plus the unpaid part of this order would
 * go over their credit limit, and shows how much credit is left. ShouldRun gates the check, then
 * Validate uses the order's user figures and the currency symbol from settings.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.SharedLibrary.Utils;
using System;

namespace Alvevo.Arclight.Base.Core.Services.Validators.Credit
{
    public class CreditLimitValidator : ShouldCreditValidatorRun, ITransactionValidator
    {
        private readonly ISettingsService _settings;

        public CreditLimitValidator(ISettingsService settings)
        {
            _settings = settings;
        }

        public bool ShouldRun(WpOrder order, string cartName)
        {
            var creditSettings = _settings.CloudSettings.SettingsCreditControl;
            // Runs only when the inherited ShouldRun check passes, the credit-limit setting is on
            // and the cart is not MinimumStockHoldingCartName (matched ignoring case); Equals is
            // called on cartName, so it must not be null.
            return ShouldRun(order, creditSettings) && creditSettings.CreditLimit && !cartName.Equals("MinimumStockHoldingCartName", StringComparison.OrdinalIgnoreCase);
        }

        public ValidatorResult Validate(WpOrder order)
        {
            // Example: outstanding 300, total after discount 500 and paid 100 give 700; with a
            // limit of 600 the order fails and the remaining limit shown is -100.
            var orderAmount = order.User.Outstanding + (order.GetTotalAfterDiscount() - order.PaidAmount);
            var failed = orderAmount > order.User.CreditLimit;
            var remainingCreditLimit = order.User.CreditLimit - orderAmount;
            var errorMessage = failed ? string.Format(AppResource.CreditLimitViolationError, CurrencyUtil.GetValueWithCurrency(remainingCreditLimit, _settings.CurrencySymbol)) : null;

            return new ValidatorResult(failed, errorMessage);
        }
    }
}
