/*
 * Declares two operations that take the same pair of lists, payment-related invoice view models
 * and pending approval orders: one for invoices and one for credit notes. Both return void, so any
 * outcome shows only as a side effect.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IPaymentApprovalService
    {
        void UpdatePendingPaymentApproval(IList<DocumentItemViewModel> paymentRelatedInvoices, IList<WpOrder> pendingPaymentApprovals);

        void UpdatePendingPaymentApprovalForCreditNote(IList<DocumentItemViewModel> paymentRelatedInvoices, IList<WpOrder> pendingPaymentApprovals);

    }
}
