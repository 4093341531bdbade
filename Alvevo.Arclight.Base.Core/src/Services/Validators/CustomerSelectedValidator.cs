/*
 * Runs for every cart and fails only when the order has no user, returning the select-a-customer
 * message. A passing result has a null message.
 */
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.Services.Validators
{
    public class CustomerSelectedValidator : ITransactionValidator
    {
        private readonly ISessionService _sessionService;

        public CustomerSelectedValidator()
        {
            // Resolved from the MvvmCross container at construction, so the container must be set
            // up before this validator is created.
            _sessionService = MvvmCross.Mvx.IoCProvider.Resolve<ISessionService>();
        }

        public bool ShouldRun(Models.WordPress.WpOrder order, string cartName)
        {
            return true;
        }

        public ValidatorResult Validate(Models.WordPress.WpOrder order)
        {
            var isFailed = order.User == null;
            var failureMessage = isFailed ? AppResource.PleaseSelectACustomer : null;

            return new ValidatorResult(isFailed, failureMessage);
        }
    }
}
