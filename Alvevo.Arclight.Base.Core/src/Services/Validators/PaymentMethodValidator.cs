/*
 * Requires a payment method to be chosen when the cart supports payments and the payment prompt
 * setting is on. Validate fails only when the payment method slug is null.
 */
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.Services.Validators
{
    public class PaymentMethodValidator : ITransactionValidator
    {
        private readonly ICartService _cart;
        private readonly ISettingsService _settings;

        public PaymentMethodValidator(ICartService cart, ISettingsService settings)
        {
            _cart = cart;
            _settings = settings;
        }
        public bool ShouldRun(WpOrder order, string cartName)
        {
            return _cart.IsPaymentSupported(cartName) && _settings.CloudSettings.SettingsPayment.EnablePromptPayment;
        }
        public ValidatorResult Validate(WpOrder order)
        {
            // Only a null slug fails; any non-null slug, including an empty string, passes this
            // check.
            bool isValidationFailed = order.PaymentMethodSlug == null ? true : false;
            var validationMessage = isValidationFailed ? AppResource.PleaseSelectPaymentMethod : null;

            return new ValidatorResult(isValidationFailed, validationMessage);
        }
    }
}
