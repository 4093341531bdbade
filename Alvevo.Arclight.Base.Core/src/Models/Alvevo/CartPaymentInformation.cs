/*
 * Pairs a chosen payment method with an optional payment value date; both start null.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using System;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class CartPaymentInformation
    {
        public IPaymentMethod PaymentMethod { get; set; }

        public DateTime? PaymentValueDate { get; set; }
    }
}
