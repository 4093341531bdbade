/*
 * Holds the slug string for the payment-slip payment method.
 */
namespace Alvevo.Arclight.Base.Core.Enums
{
    public class PaymentMethodSlug
    {
        public const string PaymentSlip = "payment_slip";
    }
}
