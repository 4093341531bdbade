/*
 * Checks a document-transfer cart so that no transferred line asks for more than is still left to
 * transfer. ShouldRun decides on the cart name alone. Validate collects one message per offending
 * line, joins them with newlines and returns them in a single ValidatorResult.
 */
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.Services.Validators
{
    public class DocumentTransferValidator : ITransactionValidator
    {
        private readonly ICartService _cartService;
        public DocumentTransferValidator(ICartService cartService)
        {
            _cartService = cartService;
        }
        /// <summary>
        /// Only the cart name "DocumentTransfer", matched exactly and case-sensitively, triggers
        /// this validator; the order is not inspected.
        /// </summary>
        public bool ShouldRun(WpOrder order, string cartName)
        {
            if (cartName == "DocumentTransfer")
            {
                return true;
            }
            return false;
        }
        public ValidatorResult Validate(WpOrder order)
        {
            var isValidationFailed = false;
            List<string> validators = new List<string>();

            foreach (var cartItem in order.LineItems)
            {
                // Child lines and lines with no transfer source are skipped, so only top-level
                // transferred lines are compared with their remaining quantity.
                if (cartItem.IsChild || cartItem.TransferredFrom == null)
                {
                    continue;
                }
                // Quantities of every line sharing this LineItemId are summed. For example, two
                // lines with id 7 holding 3 and 4 give 7, which fails against an untransferred
                // quantity of 5. Each qualifying line sharing the id repeats the check and can add
                // its own message.
                var totalQuantityWithSameLineItemId = order.LineItems.Where(i => i.LineItemId == cartItem.LineItemId).ToList().Sum(i => i.Quantity);
                var untransferredQuantity = cartItem.UntransferredQuantity;
                if (totalQuantityWithSameLineItemId > untransferredQuantity)
                {
                    isValidationFailed = true;
                    var productInfo = string.Empty + cartItem.Sku + "/" + cartItem.ProductDisplayName;
                    validators.Add(string.Format(AppResource.TransferredQuantityExceedsRemainQuantityFor, totalQuantityWithSameLineItemId, untransferredQuantity, productInfo));
                }
            }
            var failedValidationMessage = string.Join("\n", validators);
            // The pass flag is derived from the joined text, so an empty message list returns a
            // null message.
            var isValidationPassed = string.IsNullOrEmpty(failedValidationMessage) || string.IsNullOrWhiteSpace(failedValidationMessage) ? true : false;
            return new ValidatorResult(isValidationFailed, isValidationPassed ? null : failedValidationMessage);
        }
    }
}
