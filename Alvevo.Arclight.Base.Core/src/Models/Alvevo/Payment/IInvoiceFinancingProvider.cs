/*
 * Extends the credit-provider and payment-method contracts with a user-chosen value date and three
 * methods that derive the default, earliest and latest value dates from a set of invoice due
 * dates.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.MangoCredit;
using System;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment {
    public interface IInvoiceFinancingProvider : IMangoCreditProvider, IPaymentMethod {
        DateTime UserSelectedValueDate { get; set; }
        DateTime GetDefaultValueDate(IEnumerable<DateTime> invoiceDueDates);
        DateTime GetMinValueDate(IEnumerable<DateTime> invoiceDueDates);
        DateTime GetMaxValueDate(IEnumerable<DateTime> invoiceDueDates);
    }
}
