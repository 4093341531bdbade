/*
 * Carries what a payment details screen needs: the order being paid, a proof-of-payment image file
 * from the media plugin, an optional platform fee, and flags for closing the page and for pending
 * orders.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Plugin.Media.Abstractions;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class PaymentDetailsParameter
    {
        public PaymentDetailsParameter()
        {
        }

        public PaymentDetailsParameter(WpOrder paymentOrder)
        {
            PaymentOrder = paymentOrder;
        }

        public Mode Mode { get; set; }

        public WpOrder PaymentOrder { get; set; }

        public MediaFile ProofOfPaymentImageFile { get; set; }

        /// <summary>
        /// Nullable, so a missing fee can be told apart from a fee of zero.
        /// </summary>
        public decimal? PlatformFeeAmount { get; set; }

        public bool ClosePaymentPageAfterPlacingPayment { get; set; }

        public bool IsPendingOrder { get; set; }

        /// <summary>
        /// Only code in this assembly can read or set this view model.
        /// </summary>
        internal BaseViewModel Sender { get; set; }
    }
}
