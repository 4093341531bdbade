/*
 * Checks that delivery orders have a shipping address. Orders with any other shipping method skip
 * the check.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.Services.Validators
{
    public class DeliveryAddressValidator : ITransactionValidator
    {
        private readonly IAppConfigurationService _appConfigurationService;

        public DeliveryAddressValidator()
        {
            // Resolved from the MvvmCross container when constructed, so the container must be
            // ready first.
            _appConfigurationService = MvvmCross.Mvx.IoCProvider.Resolve<IAppConfigurationService>();
        }

        public bool ShouldRun(Models.WordPress.WpOrder order, string cartName)
        {
            return order.ShippingMethodType == ShippingMethodOption.Delivery;
        }

        public ValidatorResult Validate(Models.WordPress.WpOrder order)
        {
            // Fails only when the address is missing and the app is not direct B2C, so direct B2C
            // delivery orders pass without an address.
            var isFailed = order.ShippingAddress == null && !_appConfigurationService.IsDirectB2C;
            var failureMessage = isFailed ? AppResource.PleaseSelectDeliveryAddress : null;

            return new ValidatorResult(isFailed, failureMessage);
        }
    }
}
