/*
 * Works out shipping and insurance charges for an order from the store fee settings held by the
 * settings service. Zones are sorted, and the first zone whose locations match the address is
 * chosen. That zone's methods are then filtered, checked against minimum-amount thresholds, priced
 * from per-class cost formulas, or priced remotely through the fetch service. The session
 * supplier's IsOnCloud2 flag changes how free and flat-rate methods are recognised and how
 * strictly zone locations must match. GetSortedEnabledZones supplies the zone list that the
 * address-matching methods take.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Alvevo.SharedLibrary.ExtensionMethods;
using Alvevo.SharedLibrary.Utils;
using Force.DeepCloner;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Utils;


namespace Alvevo.Arclight.Base.Core.Services
{
    public class FeeService : IFeeService
    {
        /// <summary>
        /// Injected services: settings hold the fee configuration, product integrity resolves a
        /// cart line's selected variation, fetch posts orders for remote pricing, and session
        /// supplies the current supplier and its IsOnCloud2 flag.
        /// </summary>
        readonly ISettingsService _settings;
        readonly IProductIntegrityService _productIntegrity;
        readonly IFetchService _fetchService;
        readonly ISessionService _session;
        public FeeService(ISettingsService settings, IProductIntegrityService productIntegrity, IFetchService fetchService, ISessionService session)
        {
            _settings = settings;
            _productIntegrity = productIntegrity;
            _fetchService = fetchService;
            _session = session;
        }

        /// <summary>
        /// Maps a fee line type to its configuration. Any type other than Insurance, including
        /// unlisted ones, falls back to the shipping settings.
        /// </summary>
        WpSmFee GetFeeDetails(FeeLinesType feeLinesType)
        {
            switch (feeLinesType)
            {
                case FeeLinesType.Shipping:
                    return _settings.SiteMeta.Store.Meta.Shipping;
                case FeeLinesType.Insurance:
                    return _settings.SiteMeta.Store.Meta.Insurance;
                default:
                    return _settings.SiteMeta.Store.Meta.Shipping;
            }
        }

        /// <summary>
        /// Returns the zones ordered by ZoneOrder, each with its methods reordered by Order.
        /// Returns null when the fee configuration is missing or has no zones. The reordered method
        /// lists are assigned onto the zone objects themselves.
        /// </summary>
        public IList<WpSmFeeZone> GetSortedEnabledZones(FeeLinesType feeLinesType)
        {
            var fee = GetFeeDetails(feeLinesType);
            var zones = new List<WpSmFeeZone>();

            if (fee?.Zones  == null || !fee.Zones.Any())
            {
                return null;
            }

            foreach (var zone in fee.Zones.OrderBy(z => z.ZoneOrder).ToList())
            {
                zone.Methods = zone.Methods.OrderBy(m => m.Order).ToList();
                zones.Add(zone);
            }

            return zones;
        }

        /// <summary>
        /// Returns the order-total threshold for the chosen method. It is null when a delivery
        /// address is missing and 0 for any option other than Delivery. For Delivery it is a
        /// flat-rate minimum, a free-shipping minimum or the larger of the two.
        /// </summary>
        public decimal? GetMinAmountForOrder(IList<WpSmFeeMethod> shippingMethods, WpSmFeeMethod selectedShippingMethod, WpAddress address, ShippingMethodOption shippingMethodOption, bool? flatRateAchieved = null)
        {
            if (address == null && shippingMethodOption != ShippingMethodOption.SelfPickUp)
            {
                return null;
            }

            switch (shippingMethodOption)
            {
                case ShippingMethodOption.Delivery:

                    decimal flatRateMethodMinAmount = 0;
                    decimal freeShippingMethodMinAmount = 0;
                    // With nothing selected, the first flat_rate method stands in as the
                    // selection, so the flat-rate branch below is taken whenever one exists.
                    if (selectedShippingMethod == null)
                    {
                        selectedShippingMethod = shippingMethods.FirstOrDefault(m => m.MethodId == "flat_rate");
                    }

                    // The selection is a paid flat rate, so its minimum is the flat-rate
                    // threshold. The free-shipping threshold comes from a separate method, found
                    // by the free_shipping id normally or by IsFreeShippingMethod under
                    // IsOnCloud2.
                    if (selectedShippingMethod != null && selectedShippingMethod.MethodId == "flat_rate" && selectedShippingMethod.IsFreeShippingMethod == false)
                    {
                        flatRateMethodMinAmount = selectedShippingMethod?.MinAmount ?? 0;
                        var freeShippingMethodActuallyFlatRateMethod = shippingMethods.FirstOrDefault(m => m.MethodId == "free_shipping");

                        if (_session.Supplier.IsOnCloud2)
                        {
                            freeShippingMethodActuallyFlatRateMethod = shippingMethods.FirstOrDefault(m => m.IsFreeShippingMethod);
                        }

                        // Without IsOnCloud2, the free method's minimum counts only when Requires
                        // is min_amount; any other Requires value leaves the threshold at 0. Under
                        // IsOnCloud2 its minimum is used whatever Requires says.
                        if (freeShippingMethodActuallyFlatRateMethod != null)
                        {
                            if (string.IsNullOrWhiteSpace(freeShippingMethodActuallyFlatRateMethod.Requires))
                            {
                                freeShippingMethodMinAmount = 0;
                            }

                            if (freeShippingMethodActuallyFlatRateMethod.Requires == "min_amount")
                            {
                                freeShippingMethodMinAmount = freeShippingMethodActuallyFlatRateMethod?.MinAmount ?? 0;
                            }

                            if (_session.Supplier.IsOnCloud2)
                            {
                                freeShippingMethodMinAmount = freeShippingMethodActuallyFlatRateMethod?.MinAmount ?? 0;
                            }

                        }
                    }
                    else
                    {
                        // Any other selection is treated as the free-shipping method, including a
                        // flat rate marked as free or no method at all. The flat-rate threshold
                        // then comes from the first flat_rate method, and under IsOnCloud2 only a
                        // non-free one is taken.
                        freeShippingMethodMinAmount = selectedShippingMethod?.MinAmount ?? 0;
                        var flatRateMethod = shippingMethods.FirstOrDefault(m => m.MethodId == "flat_rate");

                        if (_session.Supplier.IsOnCloud2)
                        {
                            flatRateMethod = shippingMethods.FirstOrDefault(m => m.MethodId == "flat_rate" && m.IsFreeShippingMethod == false);
                        }

                        flatRateMethodMinAmount = flatRateMethod?.MinAmount ?? 0;
                    }

                    // Example: a flat-rate minimum of 50 and a free-shipping minimum of 100 give
                    // 100 when flatRateAchieved is null, 100 when it is true and 50 when it is
                    // false. A missing minimum counts as 0.
                    if (flatRateAchieved == null)
                    {
                        return Math.Max(flatRateMethodMinAmount, freeShippingMethodMinAmount);
                    }

                    if (flatRateAchieved.GetValueOrDefault())
                    {
                        return freeShippingMethodMinAmount;
                    }

                    return flatRateMethodMinAmount;

                default:
                    return default(decimal);
            }
        }

        /// <summary>
        /// Without IsOnCloud2 the free method is found by the free_shipping id; under it, by the
        /// IsFreeShippingMethod flag. A null list, no match or a match without MinAmount all give
        /// null.
        /// </summary>
        public decimal? GetFreeShippingMethodMinimumAmount(IList<WpSmFeeMethod> shippingMethods)
        {
            if (_session.Supplier.IsOnCloud2)
            {
                var minAmount = shippingMethods?.FirstOrDefault(m => m.IsFreeShippingMethod)?.MinAmount;

                if (!minAmount.HasValue)
                    return null;

                return minAmount;
            }
            else
            {
                var minAmount = shippingMethods?.FirstOrDefault(m => m.MethodId == "free_shipping")?.MinAmount;

                if (!minAmount.HasValue)
                    return null;

                return minAmount;
            }
        }

        /// <summary>
        /// Under IsOnCloud2, flat_rate methods marked as free shipping are skipped, so the first
        /// paid flat rate supplies the minimum. Otherwise the first flat_rate method of any kind is
        /// used.
        /// </summary>
        public decimal? GetFirstFlatRateShippingMethodMinimumAmount(IList<WpSmFeeMethod> shippingMethods)
        {
            if (_session.Supplier.IsOnCloud2)
            {
                var minAmount =  shippingMethods?.FirstOrDefault(m => m.MethodId == "flat_rate" && m.IsFreeShippingMethod == false)?.MinAmount;

                if (!minAmount.HasValue)
                    return null;

                return minAmount;
            }
            else
            {
                var minAmount = shippingMethods?.FirstOrDefault(m => m.MethodId == "flat_rate")?.MinAmount;

                if (!minAmount.HasValue)
                    return null;

                return minAmount;
            }
        }

        /// <summary>
        /// Pickup is offered only when the shipping settings list an enabled click_and_pick entry
        /// among OtherShippingMethods. Comparing with true turns a null anywhere in the chain into
        /// false.
        /// </summary>
        public bool IsPickupAllowed()
        {
            var shippingFee = GetFeeDetails(FeeLinesType.Shipping);

            return shippingFee?.OtherShippingMethods?.Any(m => m.MethodId == "click_and_pick" && m.Enabled == true) == true;
        }

        /// <summary>
        /// Returns the methods of the first zone matching the address, or null when no zone
        /// matches. A free_shipping method with no minimum (null or 0) replaces the whole list, so
        /// that zone offers only that option. One with, say, MinAmount 100 leaves every method
        /// listed.
        /// </summary>
        public IList<WpSmFeeMethod> GetPossibleShippingMethods(IList<WpSmFeeZone> zones, WpAddress address)
        {
            var feeZone = GetFeeZoneBasedOnAddress(zones, address);

            var methods = feeZone?.Methods.ToList();

            if (methods != null && methods.Any())
            {
                var method = methods.FirstOrDefault(m => m.MethodId == "free_shipping");

                if (method != null)
                {
                    if ((method.MinAmount ?? 0) == 0)
                    {
                        return new List<WpSmFeeMethod> { method };
                    }
                }
            }

            return methods;
        }

        /// <summary>
        /// Builds a new method object from the enabled click_and_pick entry, copying only id,
        /// title, cost, taxable and enabled. A missing Cost becomes 0.
        /// </summary>
        public WpSmFeeMethod GetPickupShippingMethod()
        {
            var method = GetFeeDetails(FeeLinesType.Shipping)
                        ?.OtherShippingMethods?.FirstOrDefault(m => m.MethodId == "click_and_pick" && m.Enabled);

            return new WpSmFeeMethod
            {
                MethodId = method.MethodId,
                Title = method.Title,
                Cost = method.Cost ?? 0,
                Taxable = method.Taxable,
                Enabled = method.Enabled
            };
        }

        /// <summary>
        /// Zones are tested in the given order and the first match wins, so the ZoneOrder sorting
        /// decides between overlapping zones. A null zone list gives null.
        /// </summary>
        WpSmFeeZone GetFeeZoneBasedOnAddress(IList<WpSmFeeZone> zones, WpAddress address)
        {
            var feeZone = zones?.FirstOrDefault(x => IsInZone(x, address));

            return feeZone;
        }

        /// <summary>
        /// Sets Cost on the passed method itself and returns that same object. Cost starts at
        /// Costs.Fixed. For a class-type method, each cart line whose selected variation has a
        /// matching class adds the formula's leading number times the line quantity, and the total
        /// is then raised to Costs.Minimum. The class id used is the insurance or the shipping one,
        /// by fee line type. Example: fixed 5, one line of quantity 2 whose formula begins 3*,
        /// minimum 12 gives 5 + 6 = 11, raised to 12.
        /// </summary>
        public WpSmFeeMethod CalculateCostFeeAndGetUpdatedFeeMethod(WpSmFeeMethod feeMethod, IEnumerable<CartLineItem> cartLineItems, FeeLinesType feeLinesType)
        {

            if (feeMethod == null)
            {
                return feeMethod;
            }

            var cost = feeMethod.Costs?.Fixed ?? (decimal)0.0;
            var minCost = feeMethod.Costs?.Minimum ?? (decimal)0.0;

            if (feeMethod.Type != null && feeMethod.Type == "class" && cartLineItems != null && cartLineItems.Any())
            {
                foreach (var lineItem in cartLineItems)
                {
                    var selectedVariation = _productIntegrity.GetSelectedVariation(lineItem.Product, lineItem.ProductId);

                    if (selectedVariation != null)
                    {

                        var feeZoneCostsClass = feeLinesType == FeeLinesType.Insurance
                                    ? feeMethod.Costs?.Classes?.FirstOrDefault(x => x.ClassId == selectedVariation.InsuranceClassId)
                                    : feeMethod.Costs?.Classes?.FirstOrDefault(x => x.ClassId == selectedVariation.ShippingClassId);

                        if (feeZoneCostsClass != null && !string.IsNullOrWhiteSpace(feeZoneCostsClass.CostFormula))
                        {
                            // Only the text before the first '*' is parsed; the quantity
                            // multiplier is applied here instead of being read from the formula.
                            var cf = DecimalUtil.Parse(feeZoneCostsClass.CostFormula.Split('*')[0]);

                            cost += cf * lineItem.Quantity;
                        }
                    }
                }

               // The minimum is applied only to class-type methods with cart lines; every other
               // method keeps the fixed cost.
               cost = Math.Max(cost, minCost);
            }

            feeMethod.Cost = cost;

            return feeMethod;
        }

        /// <summary>
        /// Prices a table-rate selection remotely. It returns null without a shipping address or
        /// method, when the request fails, or when the response has no shipping lines.
        /// </summary>
        public async Task<WpSmFeeMethod> CalculateShippingFeeFromCloudAsync(WpOrder order, WpSmFeeMethod tableRateMethodRate)
        {
            WpSmFeeMethod cloudFeeMethod = new WpSmFeeMethod();
            var tableRateMethodRateId = tableRateMethodRate?.Id ?? "";
            if (order.ShippingAddress != null && tableRateMethodRate != null && tableRateMethodRateId != null)
            {
                // Working on a deep clone keeps the replaced shipping lines and the
                // ToCalculateShippingFee flag off the caller's order.
                var cloneOrder = order.DeepClone();
                cloneOrder.ShippingLines = new List<WpOrderFeeLine>
                        {
                            new WpOrderFeeLine
                            {
                                MethodRateId = tableRateMethodRateId
                            }
                        };
                cloneOrder.ShippingLines[0].ShippingMethodId = WpOrderFeeLine.GetShippingMethodId(cloneOrder.ShippingLines[0]);
                cloneOrder.ToCalculateShippingFee = true;
                // An empty add-on list is sent as null rather than as an empty list.
                cloneOrder.CheckoutAddOns = cloneOrder.CheckoutAddOns.Any() ? cloneOrder.CheckoutAddOns : null;

                var cloneOrderWithShippingMethod = await GetShippingFeeFromApiAsync(cloneOrder);
                cloudFeeMethod = cloneOrderWithShippingMethod?.ShippingLines != null && cloneOrderWithShippingMethod.ShippingLines.Any()
                                 ? WpSmFeeMethod.FromSmFeeMethod(cloneOrderWithShippingMethod.ShippingLines.FirstOrDefault())
                                 : null;

                // The remote response supplies the price, while the minimum amount, id and title
                // are copied from the local table-rate method.
                if(cloudFeeMethod != null)
                {
                    cloudFeeMethod.MinAmount = tableRateMethodRate.MinAmount;
                    cloudFeeMethod.Id = tableRateMethodRateId;
                    cloudFeeMethod.Title = tableRateMethodRate.Title;
                }
            }
            else
            {
                cloudFeeMethod = null;
            }

            return cloudFeeMethod;
        }

        /// <summary>
        /// Every exception from the request is logged and turned into a null result, so callers see
        /// a failed request the same way as an empty response. Web exceptions get an extra debug
        /// line first.
        /// </summary>
        async Task<WpOrder> GetShippingFeeFromApiAsync(WpOrder cloneOrder)
        {
            try
            {
                cloneOrder = await _fetchService.PostOrderCalculateShippingFeeAsync(_session.Supplier, cloneOrder);
                return cloneOrder;
            }
            catch (Exception ex) when (ex.IsWebException())
            {
                PrintingService.PrintDebugInfo("catch (Exception ex) when (ex.IsWebException())");
                PrintingService.PrintDebugInfo(ex);
            }
            catch (Exception ex)
            {
                PrintingService.PrintDebugInfo(ex);
            }

            return null;
        }

        /// <summary>
        /// Finds the id of the table_rate method in the shipping zone matching the address, giving
        /// string.Empty when no zone or method is found.
        /// </summary>
        string GetTableRateMethodRateId(WpAddress address)
        {
            var methods = GetFeeZoneBasedOnAddress(GetSortedEnabledZones(FeeLinesType.Shipping), address)?.Methods;
            var zoneId = methods?.FirstOrDefault(m => m.MethodId == "table_rate")?.Id ?? string.Empty;

            return zoneId;
        }

        /// <summary>
        /// Chooses insurance for the chosen shipping line from the zone matching the address. The
        /// insurance_free method is returned when the cart total is strictly above its minimum.
        /// Otherwise the insurance_flat_rate method whose title equals the shipping line title is
        /// returned when the total reaches its minimum, else null. Example: with a free minimum of
        /// 500 and a flat-rate minimum of 200, totals of 300 or 500 give the flat-rate method, 501
        /// gives the free one and 150 gives null.
        /// </summary>
        public WpSmFeeMethod GetInsuranceMethod(string shippingLineTitle, IList<WpSmFeeZone> zones, WpAddress address, decimal cartTotal)
        {
            if(!string.IsNullOrEmpty(shippingLineTitle))
            {
                var methods = GetFeeZoneBasedOnAddress(zones, address)?.Methods.ToList();

                if (methods != null && methods.Any())
                {
                    var insuranceDifferMethod = methods.FirstOrDefault(m => m.Title == shippingLineTitle && m.MethodId == "insurance_flat_rate");
                    var insuranceFreeMethod = methods.FirstOrDefault(m => m.MethodId == "insurance_free");

                    var insuranceDiffRateForPriceAbove = insuranceDifferMethod?.MinAmount ?? null;
                    var insuranceOption3FreeForPriceAbove = insuranceFreeMethod?.MinAmount ?? null;

                    if (insuranceOption3FreeForPriceAbove != null && cartTotal > insuranceOption3FreeForPriceAbove)
                    {
                        return insuranceFreeMethod;
                    }

                    if (insuranceDiffRateForPriceAbove != null && cartTotal >= insuranceDiffRateForPriceAbove)
                    {
                        return insuranceDifferMethod;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A zone with no locations matches every address, so it catches any address that no
        /// earlier zone took.
        /// </summary>
        bool IsInZone(WpSmFeeZone zone, WpAddress address)
        {
            return zone.Locations == null || zone.Locations.Count == 0 || ZoneIsCorrect(zone, address);
        }

        bool ZoneIsCorrect(WpSmFeeZone zone, WpAddress address)
        {
            // Every country location is checked, so a zone with several countries matches any of
            // them.
            var checkCountry = zone.Locations.Where(l => l.Type == "country").Any(c => IsInCountry(c, address));
            var checkPostcode = zone.Locations.Where(l => l.Type == "postcode").Any(p => IsInPostcode(p, address));
            var checkState = zone.Locations.Where(l => l.Type == "state").Any(s => IsInState(s, address));

            // Under IsOnCloud2 the country must match and a postcode or state must also match, so
            // a zone listing only countries matches no address. Otherwise a single matching
            // location of any type is enough.
            if(_session.Supplier?.IsOnCloud2 == true)
            {
                return checkCountry && (checkPostcode || checkState);
            }

            return checkCountry || checkPostcode || checkState;
        }

        /// <summary>
        /// Tests one location against the address. Each helper rejects locations of other types, so
        /// at most one of the three can succeed.
        /// </summary>
        bool IsInLocation(WpSmFeeLocation location, WpAddress address)
        {
            return IsInCountry(location, address) || IsInPostcode(location, address) || IsInState(location, address);
        }

        bool IsInCountry(WpSmFeeLocation location, WpAddress address)
        {
            return location.Type == "country" && address.Country == location.Code;
        }

        /// <summary>
        /// A postcode location is either one code or a range written low...high, compared as whole
        /// numbers, and an empty code matches any postcode. Both sides are parsed with 0 as the
        /// fallback. For example, 1500 lies inside 1000...1999, while a code containing two '...'
        /// separators never matches.
        /// </summary>
        bool IsInPostcode(WpSmFeeLocation location, WpAddress address)
        {
            if (location.Type != "postcode") return false;

            if (location.Code == string.Empty)
            {
                return true;
            }

            var postcodeToCheck = IntUtil.ParseOrDefault(address.Postcode, 0);
            var postcodeRange = location.Code?.Split(new[] { "..." }, StringSplitOptions.None).Select(x => IntUtil.ParseOrDefault(x, 0)).ToList();

            if (postcodeRange?.Count == 1)
            {
                return postcodeToCheck == postcodeRange[0];
            }

            return postcodeRange?.Count == 2
                   && postcodeToCheck >= postcodeRange[0]
                   && postcodeToCheck <= postcodeRange[1];
        }

        /// <summary>
        /// States are matched as Country:State, so an address with country AU and state NSW matches
        /// only the code AU:NSW. An empty code matches any address.
        /// </summary>
        bool IsInState(WpSmFeeLocation location, WpAddress address)
        {
            if (location.Type != "state") return false;

            if (location.Code == string.Empty)
            {
                return true;
            }

            var stateCode = address.Country + ":" + address.State;

            return stateCode == location.Code;
        }
    }
}
