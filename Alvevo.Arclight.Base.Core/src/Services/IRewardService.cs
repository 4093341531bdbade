/*
 * Declares reward-point figures: read-only earn and redeem rates, and point lookups for a
 * variation, a product, a bundle line, or a point configuration.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IRewardService
    {
        decimal EarnPointsRate { get; }
        decimal RedeemPointsRate { get; }
        decimal GetRewardPoints(WpVariation variation, decimal productPrice);
        decimal GetRewardPoints(WpProduct product, decimal productPrice);
        decimal GetRewardPointsForBundle(WpProduct product, decimal lineItemUnitPrice, bool useGivenUnitPrice = false);

        /// <summary>
        /// One call covers both directions, with isCalculatingEarnedPoint choosing earned points
        /// when true and redeemed points when false.
        /// </summary>
        decimal GetEarnedOrRedeemPoints(WpProduct product, WpVariation variation, WpPointConfiguration wpPointConfiguration,
            bool isCalculatingEarnedPoint);
    }
}
