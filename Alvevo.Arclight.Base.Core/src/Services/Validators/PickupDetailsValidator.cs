/*
 * For self-pickup orders, fails the order unless pickup details exist with both a store and a
 * pickup date and time.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.Services.Validators
{
    public class PickupDetailsValidator : ITransactionValidator
    {
        public bool ShouldRun(WpOrder order, string cartName)
        {
            return order.ShippingMethodType == ShippingMethodOption.SelfPickUp;
        }

        public ValidatorResult Validate(WpOrder order)
        {
            // Null details fail outright; otherwise a missing store or a pickup time with no value
            // is enough to fail.
            var pickUpDetailsLeftEmpty = order.PickupDetails == null ? true: (order.PickupDetails.Store == null || !order.PickupDetails.PickupDateTime.HasValue);
            var validationMessage = pickUpDetailsLeftEmpty ? AppResource.PleaseFillInPickupDetails: null;

            return new ValidatorResult(pickUpDetailsLeftEmpty, validationMessage);
        }
    }
}
