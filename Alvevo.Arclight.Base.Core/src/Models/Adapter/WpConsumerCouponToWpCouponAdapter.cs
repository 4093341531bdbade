/*
 * Copies a consumer coupon into a WpCoupon and maps renamed fields, such as EndDate to ExpiryDate
 * and DiscountType to DiscountTypeString. The source's single product list goes to the included or
 * the excluded list, chosen by a flag.
 */
using System;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Models.Adapter
{
    public class WpConsumerCouponToWpCouponAdapter
    {
        public WpCoupon ConvertTo(WpConsumerCoupon wpConsumerCoupon)
        {
            var source = wpConsumerCoupon;
            var target = new WpCoupon()
            {
                Id = source.Id,
                Code = source.Code,
                DiscountTypeString = source.DiscountType,
                Amount = source.Amount,
                ExpiryDate = source.EndDate,
                IsIndividualUse = source.IsIndividualUse,
                MinimumAmount = source.MinimumAmount,
                ToExcludeNettPriceProducts = source.ExcludeNettPriceProducts,
                Tiers = source.Tiers,
                AccountIds = source.AccountIds,
                IsAccountsExcluded = source.IsAccountsExcluded,
                IsTiersExcluded = source.IsTiersExcluded,
                Description = source.Description,
                StartDate = source.StartDate
            };
            
            // Only one of the two target product lists gets the ids. The other keeps whatever
            // WpCoupon gives it by default.
            if (source.IsProductsExcluded)
            {
                target.ExcludedProductIds = source.ProductIds;
            }
            else
            {
                target.ProductIds = source.ProductIds;
            }

            // Category limits are never carried over. Both lists are set to zero-length arrays,
            // not null, on every conversion.
            target.ProductCategoryIds = Array.Empty<int>();
            target.ExcludedProductCategoryIds = Array.Empty<int>();
            
            return target;
        }
    }
}
