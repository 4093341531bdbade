/*
 * Pairs an order with a decimal amount for the Uob payment flow.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class UobPaymentParameter
    {
        public WpOrder Order { get; set; }

        public decimal Amount { get; set; }
    }
}
