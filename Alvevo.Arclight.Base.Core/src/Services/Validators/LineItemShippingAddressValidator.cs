/*
 * For every document type except sales_order, fails the order when any line carries its own
 * shipping address. It returns a fixed message in that case and an empty string otherwise.
 */
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.Services.Validators
{
    public class LineItemShippingAddressValidator : ITransactionValidator
    {
        public bool ShouldRun(WpOrder order, string cartName)
        {
            return !order.DocumentTypeSlug.Equals("sales_order");
        }
        public ValidatorResult Validate(WpOrder order)
        {
            // LineItems is cast to List<WpLineItem> to use Exists; a single line with a non-null
            // ShippingAddress is enough to fail.
            bool hasShippingInfo = (order.LineItems as System.Collections.Generic.List<WpLineItem>)
                                     .Exists(lineitem => lineitem.ShippingAddress != null);
            var validationMessage = hasShippingInfo ? AppResource.LineShippingAddressVaidationMessage : string.Empty;

            return new ValidatorResult(hasShippingInfo, validationMessage);
        }
    }
}
