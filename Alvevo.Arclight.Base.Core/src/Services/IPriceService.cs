/*
 * Declares custom and free-of-charge discount helpers. They report whether custom discounts are
 * enabled, return the custom discount model and line item discounts, build a Discount from
 * optional percentage or amount values, and annotate a discount list.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IPriceService
    {
        bool IsCustomDiscountEnabled();

        CustomDiscountModel GetCustomDiscount();

        IList<LineItemDiscountItemViewModel> GetCustomLineItemDiscounts();

        Discount GetCustomDiscountBasedOnName(decimal? productDiscountPercentage = null, decimal? productDiscountAmount = null);
        
        Discount GetFreeOfChargeDiscount(decimal? productDiscountPercentage = null, bool isFreeOfChargeProductChecked = false);

        /// <summary>
        /// Returns void, unlike GetFreeOfChargeDiscount, although both take the same optional
        /// percentage and checkbox flag.
        /// </summary>
        void AnnotateFreeOfChargeDiscount(IList<Discount> discount, decimal? productDiscountPercentage = null, bool isFreeOfChargeProductChecked = false);
    }
}
