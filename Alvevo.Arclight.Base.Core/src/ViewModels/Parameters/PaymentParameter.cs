/*
 * Carries an optional order id and whether the payment page should close once a payment is placed.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class PaymentParameter
    {
        public PaymentParameter()
        { }

        public int? OrderId { get; set; }

        public bool ClosePaymentPageAfterPlacingPayment { get; set; }
    }
}
