/*
 * Blocks an order when the ordering user has any overdue invoice among the invoices visible to the
 * current session. ShouldRun gates it on the shared credit check, the credit-terms setting and the
 * cart name. Validate asks the order repository for invoices using the session's supplier, user
 * and selected customer, then counts the overdue ones that belong to the order's user.
 */
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.SharedLibrary.Utils;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.Services.Validators.Credit
{
    public class CreditTermValidator : ShouldCreditValidatorRun, ITransactionValidator
    {
        private readonly ISettingsService _settings;
        private readonly IOrderRepository _orderRepository;
        private readonly ISessionService _session;

        public CreditTermValidator(ISettingsService settings, IOrderRepository orderRepository, ISessionService session)
        {
            _settings = settings;
            _orderRepository = orderRepository;
            _session = session;
        }

        public bool ShouldRun(WpOrder order, string cartName)
        {
            var creditSettings = _settings.CloudSettings.SettingsCreditControl;
            // Matched ignoring case, so this cart name is skipped in any casing; a null cartName
            // would throw.
            return ShouldRun(order, creditSettings) && creditSettings.CreditTerms && !cartName.Equals("MinimumStockHoldingCartName", System.StringComparison.OrdinalIgnoreCase);
        }

        public ValidatorResult Validate(WpOrder order)
        {
            // The invoice list is scoped by the session, then narrowed to the order's own UserId,
            // so invoices of other users that the session can see are not counted.
            var overDueInvoiceCount = _orderRepository
                .GetVisibleInvoices(_session.Supplier, _session.CurrentUser, _session.SelectedCustomer, _session.CurrentUser.IsSuperRepresentative())
                .Where(x => x.IsOverdue() && x.UserId == order.UserId)
                .Count();

            // One overdue invoice is enough to fail, and the count goes into the message.
            var failed = overDueInvoiceCount >= 1;
            string errorMessage = failed ? string.Format(AppResource.CreditTermViolationError, overDueInvoiceCount) : null;

            return new ValidatorResult(failed, errorMessage);
        }
    }
}
