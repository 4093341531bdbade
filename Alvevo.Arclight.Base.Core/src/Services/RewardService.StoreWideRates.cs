/*
 * Works out loyalty points from store settings and from per-product rules. GetRewardPoints uses
 * the store-wide earn rate unless the product or variation has its own PointsEarned text, which
 * CalculateProductLevelPoints reads as a fixed count or as a percentage of that rate. Bundle
 * children first get a price from quantity, set price or discounted base price, then go through
 * the same path. GetRedeemPoints returns a variation's required points, or prices the variation at
 * the redeem rate.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.SharedLibrary.Utils;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class RewardService : IRewardService
    {
        /// <summary>
        /// Both rates fall back to 0 when the setting is missing, which makes every store-rate
        /// result 0.
        /// </summary>
        public decimal EarnPointsRate => 
            _settings.SiteMeta.Store.Meta.Loyalty.EarnPointsPerDollar ?? 0;

        public decimal RedeemPointsRate => 
            _settings.SiteMeta.Store.Meta.Loyalty.RedeemPointsPerDollar ?? 0;

        public decimal GetRewardPoints(WpVariation variation, decimal productPrice)
        {
            var hasFixedPointsEarned = variation == null ||
                                       string.IsNullOrEmpty(variation.PointsEarned);

            // Store-rate path: price 12.345 at rate 2 gives 24.69 after rounding to two places.
            if (hasFixedPointsEarned)
                return MathUtil.Round(productPrice * EarnPointsRate, 2);

            return CalculateProductLevelPoints(variation.PointsEarned, productPrice);
        }

        private decimal CalculateProductLevelPoints(string fixedPointsEarned, decimal productPrice)
        {
            const int PERCENTAGE_BASE = 100;

            // A trailing '%' means a share of the store rate: "50%" with rate 2 and price 10 gives
            // 0.5 × 2 × 10 = 10.00. Every '%' in the text is removed before parsing. If Parse
            // returns null, the lifted arithmetic stays null and the result becomes 0.
            if (fixedPointsEarned.EndsWith('%'))
            {
                var stringWithoutPercentage = Regex.Replace(fixedPointsEarned, "%", string.Empty);
                var pointsEarned = stringWithoutPercentage.Parse(0)
                                         / PERCENTAGE_BASE
                                         * EarnPointsRate
                                         * productPrice;

                return MathUtil.Round(pointsEarned ?? 0, 2);
            }

            // Without '%', the text is a fixed point count returned as it is, neither scaled by
            // price nor rounded.
            return fixedPointsEarned.Parse(0) ?? 0;
        }

        public decimal GetRewardPoints(WpProduct product, decimal productPrice)
        {
            var hasFixedPointsEarned = string.IsNullOrEmpty(product?.PointsEarned);
            if (hasFixedPointsEarned)
                return MathUtil.Round(productPrice * EarnPointsRate, 2);

            return CalculateProductLevelPoints(product.PointsEarned, productPrice);
        }

        private decimal GetRewardPointsForBundleChildPricingProduct(WpBundleProduct bundleProduct)
        {
            decimal productPrice = 0;
            // Without a minimum quantity the price stays 0. That gives 0 points unless the
            // variation sets a fixed count.
            if (bundleProduct.MinimumQuantity.HasValue)
            {
                if (bundleProduct.Price.HasValue)
                {
                    productPrice = 
                        bundleProduct.Price.GetValueOrDefault() 
                        * bundleProduct.MinimumQuantity.GetValueOrDefault();
                }
                else
                {
                    // Discounted base price: base 20, quantity 3 and a 10 percent discount give 20
                    // × 3 × 0.9 = 54. If there is no allowed variation, the price stays 0.
                    var variation = bundleProduct.Product.AllowedVariation;
                    if (variation != null)
                    productPrice = 
                        _productIntegrity.GetBasePrice(bundleProduct.Product, variation.Id) 
                        * bundleProduct.MinimumQuantity.GetValueOrDefault() 
                        * ( (100 - (decimal)(bundleProduct.DiscountPercentage ?? 0) ) / 100 );
                }
            }

            return GetRewardPoints(bundleProduct.Product.AllowedVariation, productPrice);
        }

        private decimal GetRewardPointsForBundleChildPricingProducts(IEnumerable<WpBundleProduct> bundleProducts)
        {
            decimal pointsEarned = 0;
            foreach (var bundleProduct in bundleProducts)
            {
                pointsEarned += GetRewardPointsForBundleChildPricingProduct(bundleProduct);
            }
            return pointsEarned;
        }

        public decimal GetRedeemPoints(WpProduct product, WpVariation variation)
        {
            if (variation.PointsRequired != null)
                return variation.PointsRequired.GetValueOrDefault();
            var productPrice = _productIntegrity.GetBasePrice(product, variation.Id);
            // Falls back to 1 point per dollar when the setting is missing, while RedeemPointsRate
            // falls back to 0. The variation is read first, so it must not be null.
            return productPrice * (_settings.SiteMeta.Store.Meta.Loyalty.RedeemPointsPerDollar ?? 1);
        }
    }
}
