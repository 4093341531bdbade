/*
 * Declares fee and shipping calculations. It covers enabled zones sorted for a FeeLinesType, the
 * shipping methods possible for an address, and the minimum amounts for free, flat-rate or
 * selected methods. It also covers pickup, cost calculation from cart line items, and an async
 * cloud calculation for an order.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IFeeService
    {
        IList<WpSmFeeZone> GetSortedEnabledZones(FeeLinesType feeLinesType);
        /// <summary>
        /// flatRateAchieved is a nullable bool that defaults to null, and the result is a nullable
        /// decimal.
        /// </summary>
        decimal? GetMinAmountForOrder(IList<WpSmFeeMethod> shippingMethods, WpSmFeeMethod selectedShippingMethod, WpAddress address, ShippingMethodOption shippingMethodOption, bool? flatRateAchieved = null);
        decimal? GetFreeShippingMethodMinimumAmount(IList<WpSmFeeMethod> shippingMethods);
        decimal? GetFirstFlatRateShippingMethodMinimumAmount(IList<WpSmFeeMethod> shippingMethods);
        bool IsPickupAllowed();
        WpSmFeeMethod GetPickupShippingMethod();
        IList<WpSmFeeMethod> GetPossibleShippingMethods(IList<WpSmFeeZone> zones, WpAddress address);
        /// <summary>
        /// Takes the method and the cart line items, and returns a WpSmFeeMethod rather than a bare
        /// amount.
        /// </summary>
        WpSmFeeMethod CalculateCostFeeAndGetUpdatedFeeMethod(WpSmFeeMethod feeMethod, IEnumerable<CartLineItem> cartLineItems, FeeLinesType feeLinesType);
        Task<WpSmFeeMethod> CalculateShippingFeeFromCloudAsync(WpOrder order, WpSmFeeMethod tableRateMethodRate);

        /// <summary>
        /// The insurance method is chosen from the shipping line title, the zones, the address and
        /// the cart total.
        /// </summary>
        WpSmFeeMethod GetInsuranceMethod(string shippingLineTitle, IList<WpSmFeeZone> zones,
            WpAddress address, decimal cartTotal);
    }
}
