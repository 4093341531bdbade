/*
 * Sorts payment documents into three tiers: overdue non-proforma documents first, proforma
 * invoices next, all other documents last, with 0 returned within a tier.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.Core.Services.Comparer
{
    public class PaymentDocumentComparer : IComparer<DocumentItemViewModel>
    {
        public int Compare(DocumentItemViewModel paymentDoc1, DocumentItemViewModel paymentDoc2)
        {
            // Returns 0 when both are proforma, so swapping the arguments gives the opposite sign.
            if (paymentDoc1.IsProformaInvoice)
            {
                // Example: a proforma doc1 against an overdue regular invoice returns 1, so the
                // overdue one sorts ahead.
                if (paymentDoc2.IsOverdue && !paymentDoc2.IsProformaInvoice)
                {
                    return 1;
                }

                if (paymentDoc2.IsProformaInvoice)
                {
                    return 0;
                }
                return -1;
            }

            if (paymentDoc2.IsProformaInvoice)
            {
                if (paymentDoc1.IsOverdue)
                {
                    return -1;
                }

                return 1;
            }
            return 0;
        }
    }
}
