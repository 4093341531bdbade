/*
 * Rejects orders with any line whose product is marked not visible, for every cart, listing each
 * such line as SKU/name under one heading.
 */
using System.Text;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.Services.Validators
{
    public class ProductVisibilityValidator : ITransactionValidator
    {
        public ProductVisibilityValidator()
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
                if (cartItem.IsProductNotVisible)
                {
                    // The heading is added only before the first hidden line, so the message stays
                    // empty when every product is visible, and that empty message is what marks a
                    // pass.
                    if (ErrorMessageList.Length==0)
                    {
                        ErrorMessageList.AppendLine(AppResource.ProductVisibilityErrorMessage);
                    }
                    var productInfo = string.Empty + cartItem.Sku + "/" + cartItem.ProductDisplayName;
                    ErrorMessageList.AppendLine(productInfo);
                }
            }
            var errorMessage = ErrorMessageList.ToString();
            return new ValidatorResult(!string.IsNullOrEmpty(errorMessage), errorMessage);
        }
    }
}
