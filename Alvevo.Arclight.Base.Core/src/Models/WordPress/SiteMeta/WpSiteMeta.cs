/*
 * Maps store metadata JSON. A store's meta holds currency, tax and unit settings, supported
 * currencies, loyalty rates and two fee trees, one for shipping and one for insurance. Each fee
 * tree lists zones, which pair locations with ordered methods, plus shipping methods outside any
 * zone. WpSmFeeMethod can also be built from an order's fee line, and it derives whether it counts
 * as free shipping. Supported currency formats are HTML-decoded as they are set.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta
{
    public class WpSiteMeta
    {
        [JsonProperty("store")]
        public WpSmStore Store { get; set; }
    }

    public class WpSmFee
    {
        [JsonProperty("zones")]
        public IList<WpSmFeeZone> Zones { get; set; }

        /// <summary>
        /// Starts as an empty list, so a payload without this key leaves it empty, while Zones,
        /// which has no default, stays null.
        /// </summary>
        [JsonProperty("other_shipping_methods")]
        public IList<WpSmOtherShippingMethod> OtherShippingMethods { get; set; } = new List<WpSmOtherShippingMethod>();
    }

    public class WpSmFeeLocation
    {
        /// <summary>
        /// Known values for a location's Type, saying whether Code holds a state, a postcode or a
        /// country.
        /// </summary>
        public const string ShippingLocationTypeState = "state";
        public const string ShippingLocationTypePostcode = "postcode";
        public const string ShippingLocationTypeCountry = "country";

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }
    }

    public class WpSmFeeMethod
    {
        /// <summary>
        /// Known MethodId values; the last two are insurance method ids.
        /// </summary>
        public const string FlatRateMethodId = "flat_rate";
        public const string FreeShippingMethodId = "free_shipping";
        public const string LocalPickupMethodId = "click_and_pick";
        public const string TableRateMethodId = "table_rate";
        public const string InsuranceFlatRate = "insurance_flat_rate";
        public const string InsuranceFree = "insurance_free";

        public const string FreeShippingMinAmountCondition = "min_amount";

        /// <summary>
        /// Marks a class-typed method, which IsFreeShippingMethod never treats as free.
        /// </summary>
        public const string MethodTypeClass = "class";

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("method_id")]
        public string MethodId { get; set; }

        [JsonProperty("order")]
        public int Order { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("taxable")]
        public bool? Taxable { get; set; }

        [JsonProperty("costs")]
        public WpSmFeeZoneCosts Costs { get; set; }

        [JsonProperty("min_amount")]
        public decimal? MinAmount { get; set; }

        [JsonProperty("enabled")]
        public bool? Enabled { get; set; }

        [JsonProperty("requires")]
        public string Requires { get; set; }

        // Non-JSON property
        [JsonIgnore]
        public decimal? Cost { get; set; }

        /// <summary>
        /// Builds a method from an order fee line. Id becomes text, Total goes to the JSON-ignored
        /// Cost, and MinimumOrder goes to MinAmount, while Costs, Type, Order, Taxable, Enabled and
        /// Requires stay default. A null line gives null. Because Costs is null, a result with
        /// MethodId "flat_rate" reports IsFreeShippingMethod as true.
        /// </summary>
        public static WpSmFeeMethod FromSmFeeMethod(WpOrderFeeLine shippingLine)
        {
            if (shippingLine == null)
            {
                return null;
            }

            return new WpSmFeeMethod
            {
                Id = shippingLine.Id.ToString(),
                MethodId = shippingLine.MethodId,
                Title = shippingLine.MethodTitle,
                Cost = shippingLine.Total,
                MinAmount = shippingLine.MinimumOrder
            };
        }

        /// <summary>
        /// True only for a "flat_rate" method whose fixed cost is missing or zero and whose Type is
        /// not "class". Traced: Costs.Fixed 0 with Type null gives true, Costs null also gives
        /// true, Fixed 5 gives false, and Fixed 0 with Type "class" gives false.
        /// </summary>
        public bool IsFreeShippingMethod => this.MethodId == FlatRateMethodId
                                            && ((this.Costs?.Fixed ?? default) == default
                                                || this.Costs?.Fixed == default)
                                            && this.Type != MethodTypeClass;
    }

    public class WpSmFeeZone
    {
        [JsonProperty("zone_order")]
        public int ZoneOrder { get; set; }

        /// <summary>
        /// Both lists start empty, so an absent key yields an empty list rather than null.
        /// </summary>
        [JsonProperty("locations")]
        public IList<WpSmFeeLocation> Locations { get; set; } = new List<WpSmFeeLocation>();

        [JsonProperty("methods")]
        public IList<WpSmFeeMethod> Methods { get; set; } = new List<WpSmFeeMethod>();
    }

    public class WpSmFeeZoneCosts
    {
        [JsonProperty("fixed")]
        public decimal? Fixed { get; set; }

        [JsonProperty("classes")]
        public IList<WpSmFeeZoneCostsClasses> Classes { get; set; }

        [JsonProperty("minimum")]
        public decimal? Minimum { get; set; }
    }

    // Shipping fee for shipping class
    public class WpSmFeeZoneCostsClasses
    {
        [JsonProperty("id")]
        public int? ClassId { get; set; }

        /// <summary>
        /// Kept as the raw formula string; nothing in these types evaluates it.
        /// </summary>
        [JsonProperty("cost")]
        public string CostFormula { get; set; }
    }

    public class WpSmLoyalty
    {
        [JsonProperty("earn_points_per_dollar")]
        public decimal? EarnPointsPerDollar { get; set; }

        [JsonProperty("redeem_points_per_dollar")]
        public decimal? RedeemPointsPerDollar { get; set; }
    }

    public class WpSmOtherShippingMethod
    {
        [JsonProperty("method_id")]
        public string MethodId { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("cost")]
        public decimal? Cost { get; set; }

        [JsonProperty("taxable")]
        public bool Taxable { get; set; }

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }
    }

    public class WpSmStore
    {
        [JsonProperty("meta")]
        public WpSmStoreMeta Meta { get; set; }
    }

    public class WpSmStoreMeta
    {
        [JsonProperty("currency")]
        public string Currency { get; set; }

        /// <summary>
        /// Says whether stored product prices already include tax. Whether the shop shows prices
        /// with tax is a separate flag below.
        /// </summary>
        [JsonProperty("tax_included")]
        public bool AreProductPricesInclusiveOfTax { get; set; }

        [JsonProperty("weight_unit")]
        public string WeightUnit { get; set; }

        [JsonProperty("dimension_unit")]
        public string DimensionUnit { get; set; }

        [JsonProperty("display_prices_in_shop_including_tax")]
        public bool ShouldDisplayPricesInclusiveOfTax { get; set; }

        [JsonProperty("supported_currencies")]
        public IList<WpSmSupportedCurrency> SupportedCurrencies { get; set; }

        [JsonProperty("shipping")]
        public WpSmFee Shipping { get; set; }

        [JsonProperty("rough_stock_quantities")]
        public IList<WpRoughStockQuantity> RoughStockQuantities { get; set; }

        /// <summary>
        /// Uses the same fee shape as Shipping, so insurance zones and methods follow the same
        /// rules.
        /// </summary>
        [JsonProperty("insurance")]
        public WpSmFee Insurance { get; set; }

        [JsonProperty("loyalty")]
        public WpSmLoyalty Loyalty { get; set; }
    }

    public class WpSmSupportedCurrency
    {
        [JsonProperty("currency")]
        public string Currency { get; set; }

        private string _currencyFormat;
        [JsonProperty("currency_format")]
        public string CurrencyFormat
        {
            get => _currencyFormat;
            // Decodes HTML entities on every set, so "&amp;" becomes "&". Setting an already
            // decoded value decodes it again.
            set => _currencyFormat = WebUtility.HtmlDecode(value);
        }
    }
}
