/*
 * Fails any order whose total after discount is negative, and it runs for every cart.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.Services.Validators
{
    public class TotalAfterDiscountValidator : ITransactionValidator
    {
        public TotalAfterDiscountValidator()
        {
        }

        public bool ShouldRun(WpOrder order, string cartName)
        {
            return true;
        }

        public ValidatorResult Validate(WpOrder order)
        {
            bool failed = false;
            string errorMsg = string.Empty;

            // A total of exactly zero passes. On failure the message comes from
            // TotalAfterDiscountError; otherwise it stays empty.
            if (order.GetTotalAfterDiscount() < 0)
            {
                failed = true;
                errorMsg = failed ? AppResource.TotalAfterDiscountError : null;
            }

            return new ValidatorResult(failed, errorMsg);
        }
    }
}
