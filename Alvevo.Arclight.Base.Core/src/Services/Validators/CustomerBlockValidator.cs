/*
 * Fails an order whose user is flagged to be blocked. The message is the configured credit-limit
 * block text, or the resource default when that text is empty.
 */
using System.Linq;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.Services.Validators
{
    public class CustomerBlockValidator : ITransactionValidator
    {
        private readonly ISettingsService _settings;

        public CustomerBlockValidator (ISettingsService settings)
        {
            _settings = settings;
        }

        public bool ShouldRun(Models.WordPress.WpOrder order, string cartName)
        {
            // Skipped for statuses listed as not needing credit-limit checks, for orders without a
            // user, and for the cart named MinimumStockHoldingCartName, compared ignoring case.
            return !WpOrderStatuses.StatusSlugsThatDoNotRequireCreditLimitChecking.Contains(order.StatusSlug)
                && order.User != null
                && !cartName.Equals("MinimumStockHoldingCartName", System.StringComparison.OrdinalIgnoreCase);
        }

        public ValidatorResult Validate(Models.WordPress.WpOrder order)
        {
            var isFailed = order.User?.ToBlock ?? false;

            var message = _settings.CloudSettings.SettingsCreditControl.UserCreditLimitExceededBlockMessage;
            var failureMessage = isFailed
                                     ? message.IsNullOrEmpty()
                                           ? AppResource.UserBlockedErrorMessage
                                           : message
                                     : null;

            // A passing result carries a null message.
            return new ValidatorResult(isFailed, failureMessage);
        }
    }
}
