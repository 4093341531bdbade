/*
 * Supplies a payment method picker with the methods to offer, a preferred method, the total and
 * currency symbol, the paying user, a MangoCreditBalance figure, invoice due dates and whether
 * credit notes may be added as an option.
 */
using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class SelectPaymentMethodParameter
    {
        public SelectPaymentMethodParameter()
        {
        }

        public string CurrencySymbol { get; set; }

        /// <summary>
        /// The sequences are held as given, so a lazy query passed in is evaluated again each time
        /// it is enumerated.
        /// </summary>
        public IEnumerable<IPaymentMethod> PossiblePaymentMethods { get; set; }

        public IPaymentMethod PreferredPaymentMethod { get; set; }

        public decimal Total { get; set; }

        public decimal MangoCreditBalance { get; set; }

        public PaymentMode PaymentMode { get; set; }

        public WpUser PayingUser { get; set; }

        public IEnumerable<DateTime> InvoiceDueDates { get; set; }

        public bool ToAddCreditNotesAsOption { get; set; }
    }
}
