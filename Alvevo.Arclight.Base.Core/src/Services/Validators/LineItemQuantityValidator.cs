/*
 * Rejects orders that contain lines with zero or negative quantity, for every cart, and reports
 * each offending line as SKU/name under one heading.
 */
using System.Text;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.Services.Validators
{
    public class LineItemQuantityValidator : ITransactionValidator
    {
        public LineItemQuantityValidator()
        {
        }

        public bool ShouldRun(WpOrder order, string cartName)
        {
            return true;
        }

        public ValidatorResult Validate(WpOrder order)
        {
            StringBuilder ErrorMessageList = new StringBuilder();

            foreach (var cartItem in order.LineItems)
            {
                if (cartItem.Quantity <= decimal.Zero)
                {
                    // The heading is written only before the first offending line, so an empty
                    // builder at the end means no line failed.
                    if (ErrorMessageList.Length==0)
                    {
                        ErrorMessageList.AppendLine(AppResource.LineItemZeroQuantityErrorMessage);
                    }
                    var productInfo = string.Empty + cartItem.Sku + "/" + cartItem.ProductDisplayName;
                    ErrorMessageList.AppendLine(productInfo);
                }
            }
            var errorMessage = ErrorMessageList.ToString();
            // Failure is read from the text: any offending line makes it non-empty, and otherwise
            // the result passes with an empty message.
            return new ValidatorResult(!string.IsNullOrEmpty(errorMessage), errorMessage);
        }
    }
}
