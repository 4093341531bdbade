/*
 * Carries the order, the amount to pay and a token into a DuitNow payment screen.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class DuitNowPaymentParameter
    {
        public WpOrder Order { get; set; }
        public decimal Amount { get; set; }
        public string Token { get; set; }
    }
}
