/*
 * Decides whether an order breaks its user's cap on outstanding invoices. ShouldRun gates the
 * check on the base credit check, the credit-control setting flag and a non-zero per-user cap.
 * Validate then counts the order user's session-visible invoices that still have an amount
 * outstanding, and flags the order once that count reaches the cap.
 */
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Repositories;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.Services.Validators.Credit
{
    public class OutstandingInvoicesBlockValidator : ShouldCreditValidatorRun, ITransactionValidator
    {
        private readonly ISettingsService _settings;
        private readonly IOrderRepository _orderRepository;
        private readonly ISessionService _session;

        public OutstandingInvoicesBlockValidator(ISettingsService settings, IOrderRepository orderRepository, ISessionService session)
        {
            _settings = settings;
            _orderRepository = orderRepository;
            _session = session;
        }

        public bool ShouldRun(Models.WordPress.WpOrder order, string cartName)
        {
            var settingsCreditControl = _settings.CloudSettings.SettingsCreditControl;
            // The base check runs first, so the && chain stops before order.User is read when it
            // is null. A per-user cap of zero switches the check off.
            return ShouldRun(order, settingsCreditControl)
                   && settingsCreditControl.MaximumNumberOfOutstandingInvoices
                   && order.User.MaximumNumberOfOutstandingInvoices != 0;
        }

        public ValidatorResult Validate(Models.WordPress.WpOrder order)
        {
            var numberOfOutstandingInvoices = _orderRepository.GetVisibleInvoices(_session.Supplier, _session.CurrentUser, _session.SelectedCustomer, _session.CurrentUser.IsSuperRepresentative())
                .Where(x => x.Outstanding > 0 && x.UserId == order.UserId).Count();

            // Reaching the cap already counts: with a cap of 3 and 3 outstanding invoices, the
            // order is flagged.
            var isLimitReached = order.User.MaximumNumberOfOutstandingInvoices <= numberOfOutstandingInvoices;

            var errorMessage = isLimitReached
                ? string.Format(Resources.AppResource.MaximumOutstandingInvoiceViolationError, order.User.MaximumNumberOfOutstandingInvoices,
                    numberOfOutstandingInvoices)
                : null;

            return new ValidatorResult(isLimitReached, errorMessage);
        }
    }
}
