/*
 * Computes loyalty points for products, variations and bundles. By default, earned points are the
 * price times the store's earn-per-dollar rate, rounded to two places. An item's own PointsEarned
 * value overrides that, read as a percentage or a fixed count, and bundles priced per child sum
 * their children's points. Redeem points use the variation's PointsRequired when set, otherwise
 * the base price from the product integrity service times the redeem rate. Tier-based earning
 * instead multiplies the base price by a point configuration's multiplier and conversion rate, and
 * a static helper checks stamp participation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.SharedLibrary.Utils;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class RewardService : IRewardService
    {
        private readonly IProductIntegrityService _productIntegrity;
        private readonly ISettingsService _settings;

        public RewardService(
            ISettingsService settings,
            IProductIntegrityService productIntegrity)
        {
            _settings = settings;
            _productIntegrity = productIntegrity;
        }

        /// <summary>
        /// A missing rate counts as zero, so default earning then yields 0. The settings chain is
        /// read without null checks, so SiteMeta through Loyalty must exist.
        /// </summary>
        public decimal EarnPointsRate
			=> _settings.SiteMeta.Store.Meta.Loyalty.EarnPointsPerDollar ?? default;
        
        public decimal RedeemPointsRate
			=> _settings.SiteMeta.Store.Meta.Loyalty.RedeemPointsPerDollar ?? default;

        /// <summary>
        /// Uses the store rate when there is no variation or no override: for example, price 12.50
        /// at rate 2 gives 25.00. Otherwise the variation's own value decides.
        /// </summary>
        public decimal GetRewardPoints(WpVariation variation, decimal productPrice)
        {
            return variation == null || string.IsNullOrEmpty(variation.PointsEarned)
                ? MathUtil.Round(productPrice * EarnPointsRate, 2)
                : CalculateProductLevelPoints(variation.PointsEarned, productPrice);
        }

        private decimal CalculateProductLevelPoints(string fixedPointsEarned, decimal productPrice)
        {
            // Divides a percentage by 100 to turn it into a fraction.
            const int MaxDecimalPoints = 100;
            
            // Maybe the points is fixed with setting at the variable product variation level.
            if (fixedPointsEarned.EndsWith('%'))
            {
                // Try a percentage-based points.
                var percentagePoints = Regex.Replace(fixedPointsEarned, "%", string.Empty);

                // Every "%" is stripped, and percentage points still scale with the store rate and
                // the price. For example, "10%" with rate 2 and price 50 gives 10 / 100 × 2 × 50 =
                // 10.00.
                var actualPercentagePoints = DecimalUtil.Parse(percentagePoints, default(decimal)) / MaxDecimalPoints * EarnPointsRate * productPrice;

                return MathUtil.Round(actualPercentagePoints.GetValueOrDefault(), 2);
            }

            // Try a fixed-based points.
            var points = DecimalUtil.Parse(fixedPointsEarned, default(decimal));

            // A fixed value is returned as parsed, unrounded and independent of price and store
            // rate; for example, "15" gives 15 at any price.
            return points.GetValueOrDefault();
        }

        public decimal GetRewardPoints(WpProduct product, decimal productPrice)
        {
            // Same rule as the variation overload; a null product takes the store-rate path.
            return string.IsNullOrEmpty(product?.PointsEarned)
                ? MathUtil.Round(productPrice * EarnPointsRate, 2)
                : CalculateProductLevelPoints(product.PointsEarned, productPrice);
        }

        /// <summary>
        /// Without a MinimumQuantity the child's price is zero. A fixed price is multiplied by that
        /// quantity. Otherwise the price is the allowed variation's base price times the quantity
        /// times the undiscounted share: base 20, quantity 3 and discount 10 give 20 × 3 × 0.9 =
        /// 54. Even at a zero price, a fixed PointsEarned override on the variation is still earned
        /// in full.
        /// </summary>
        private decimal GetRewardPointsForBundleChildPricingProduct(
            WpBundleProduct bundleProduct)
        {
            var basePrice = default(decimal);

            if (bundleProduct.MinimumQuantity.HasValue)
            {
                if (bundleProduct.FixedPrice.HasValue) // FIXED price.
				{
                    basePrice = bundleProduct.FixedPrice.Value * bundleProduct.MinimumQuantity.Value;
                }
                else // DISCOUNTED price.
				{
                    var allowedVariation = bundleProduct.Product.AllowedVariation;

                    if (allowedVariation != null)
                    basePrice = _productIntegrity.GetBasePrice(bundleProduct.Product, allowedVariation.Id)
                                   * bundleProduct.MinimumQuantity.Value
                                   * ((100 - (decimal)bundleProduct.DiscountPercentage.GetValueOrDefault()) / 100);
                }
            }
            
            return GetRewardPoints(bundleProduct.Product.AllowedVariation, basePrice);
        }

        private decimal GetRewardPointsForBundleChildPricingProducts(
            IEnumerable<WpBundleProduct> bundleProducts)
        {
            var result = default(decimal);
            
            foreach (var wpBundleProduct in bundleProducts)
            {
                result += GetRewardPointsForBundleChildPricingProduct(wpBundleProduct);
            }

            return result;
        }

        /// <param name="product">bundle product.</param>
        public decimal GetRewardPointsForBundle(WpProduct product, decimal lineItemUnitPrice, bool useGivenUnitPrice = false)
        {
            if (product == null)
            {
                return decimal.Zero;
            }

            if (useGivenUnitPrice)
            {
                return GetRewardPoints(product, lineItemUnitPrice);
            }

            if (product.IsPricedIndividually)
            {
                return GetRewardPointsForBundleChildPricingProducts(product.BundleProductDetails.BundleProducts);
            }

            return GetRewardPoints(product, lineItemUnitPrice);
        }

        public decimal GetEarnedOrRedeemPoints(WpProduct product, WpVariation variation, WpPointConfiguration wpPointConfiguration, bool isCalculatingEarnedPoint)
        {
            return isCalculatingEarnedPoint ? GetEarnedPoints(product, variation, wpPointConfiguration) : GetRedeemedPoint(product, variation);
        }

        /// <summary>
        /// PointsRequired takes precedence. Otherwise the result is the base price times the redeem
        /// rate, with a missing settings chain or rate treated as a multiplier of 1; for example,
        /// base 8 gives 8 points.
        /// </summary>
        private decimal GetRedeemedPoint(WpProduct product, WpVariation variation)
        {
            if (variation.PointsRequired is not null)
            {
                return variation.PointsRequired.GetValueOrDefault();
            }
            var basePrice = _productIntegrity.GetBasePrice(product, variation.Id);
            var redeemPointsPerDollar = _settings.SiteMeta?.Store?.Meta?.Loyalty?.RedeemPointsPerDollar;
            var multiplier = redeemPointsPerDollar ?? 1;

            return basePrice * multiplier;
        }

        /// <summary>
        /// Same rule as GetRedeemedPoint, except the settings chain is read without null checks, so
        /// SiteMeta through Loyalty must be present; a missing rate still counts as 1.
        /// </summary>
        public decimal GetRedeemPoints(WpProduct product, WpVariation variation)
        {
            if (variation.PointsRequired is not null)
            {
                return variation.PointsRequired.GetValueOrDefault();
            }
            var basePrice = _productIntegrity.GetBasePrice(product, variation.Id);
            var redeemPointsPerDollar = _settings.SiteMeta.Store.Meta.Loyalty.RedeemPointsPerDollar;
            var multiplier = redeemPointsPerDollar ?? 1;
 
            return basePrice * multiplier;
        }
        
        /// <summary>
        /// False for a null container or for a null or empty Data list; otherwise true when any
        /// participated stamp has the item's Id.
        /// </summary>
        internal static bool IsParticipated(
            StampProgramItem item, 
            WpConsumerParticipatedStampsContainer participatedStamps)
        {
            if (participatedStamps == null)
            {
                return false;
            }

            var list = participatedStamps.Data ?? new List<WpConsumerParticipatedStamp>();

            if (list.Count <= 0)
            {
                return false;
            }
            
            var stampId = item.Id;
                
            return list
                .Any(i => i.Id == stampId);
        }

        /// <summary>
        /// Unlike GetRewardPoints, this ignores PointsEarned overrides and the store earn rate and
        /// does not round; for example, base 10, multiplier 1.5 and rate 2 give 30.
        /// </summary>
        private decimal GetEarnedPoints(
            WpProduct product,
            WpVariation variation,
            WpPointConfiguration wpPointConfiguration)
        {
            var basePrice = _productIntegrity.GetBasePrice(product, variation.Id);
            var multiplier = wpPointConfiguration.TierMultiplier;
            var conversionRate = wpPointConfiguration.ConversionRate;

            return basePrice * multiplier * conversionRate;
        }
    }
}
