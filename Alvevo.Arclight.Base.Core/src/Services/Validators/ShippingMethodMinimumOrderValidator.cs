/*
 * Rejects an order whose total after discount is below the minimum order of its first shipping
 * line, and picks the message by shipping method id. ShouldRun makes sure at least one shipping
 * line exists before Validate reads it.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.Services.Validators
{
    public class ShippingMethodMinimumOrderValidator : ITransactionValidator
    {
        public ShippingMethodMinimumOrderValidator()
        {

        }

        public bool ShouldRun(WpOrder order, string cartName)
        {
            return order.ShippingLines != null && order.ShippingLines.Any();
        }

        public ValidatorResult Validate(WpOrder order)
        {
            string errorMsg = string.Empty;
            var failed = false;

            // Only the first shipping line is checked; ShouldRun guarantees the list is not empty.
            var shippingMeta = order.ShippingLines.First();

            if (shippingMeta != null)
            {
                decimal minimumOrder = shippingMeta.MinimumOrder;
                failed = order.GetTotalAfterDiscount() < minimumOrder;

                // For any other method id, a failure is still returned but with an empty message,
                // while orders that pass with these ids get a null message rather than an empty
                // one.
                if (shippingMeta.MethodId == "flat_rate" || shippingMeta.MethodId == "table_rate")
                {
                    errorMsg = failed ? string.Format(AppResource.OrderDeliveryMinimumOrderValidatorMessage, minimumOrder) : null;
                }

                else if (shippingMeta.MethodId == "free_shipping")
                {
                    errorMsg = failed ? string.Format(AppResource.OrderFreeShippingMinimumOrderValidatorMessage, minimumOrder) : null;
                }
            }

            return new ValidatorResult(failed, errorMsg);
        }
    }
}
