/*
 * One table-rate pricing row. Only the minimum quantity string, the unit price and the sale unit
 * price come from JSON. All other members are JSON-ignored and set in code, for example the
 * condition mode, price type, incoterms, discounts and precedence. The computed properties pick
 * the effective price and the threshold the row applies from.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpProductTableRatePricingItem
    {
        /// <summary>
        /// Allowed values for ConditionMode, which names the measure that the minimum condition
        /// value is compared with.
        /// </summary>
        public const string QuantityConditionMode = "quantity";
        public const string VolumeConditionMode = "volume";
        public const string WeightConditionMode = "weight";
        public const string SubtotalConditionMode = "subtotal";

        /// <summary>
        /// Allowed values for PriceType. New rows default to absolute.
        /// </summary>
        public const string AbsolutePriceType = "absolute";
        public const string PercentagePriceType = "percentage";
        public const string ComplexPriceType = "complex";

        [JsonProperty("minimum_quantity")]
        public string MinimumQuantityString { get; set; }
        [JsonIgnore]
        public decimal MinimumQuantity
        {
            get
            {
                // decimal.TryParse uses the current culture. Null, empty or unparsable text gives
                // 0, so "abc" yields 0 and "10" yields 10.
                if (decimal.TryParse(MinimumQuantityString, out var qty))
                    return qty;
                return 0;
            }
        }

        [JsonProperty("amount")]
        public decimal UnitPrice { get; set; }

        [JsonProperty("sale_unit_price")]
        public decimal? SaleUnitPrice { get; set; }

        /// <summary>
        /// The sale price wins whenever it is set, even when it is 0. Sale 8 with unit 10 gives 8,
        /// and a null sale price gives 10.
        /// </summary>
        [JsonIgnore]
        public decimal EffectiveUnitPrice => SaleUnitPrice ?? UnitPrice;

        [JsonIgnore]
        public decimal ConditionValue { get; set; }

        /// <summary>
        /// A non-empty MinimumQuantityString overrides ConditionValue even when it fails to parse.
        /// With "abc" the result is 0, whatever ConditionValue holds. Only a null or empty string
        /// falls back to ConditionValue.
        /// </summary>
        [JsonIgnore]
        public decimal MinimumConditionValue
        {
            get
            {
                //Minimum quantity string value takes precedence over the condition value
                if (string.IsNullOrEmpty(MinimumQuantityString) == false)
                    return MinimumQuantity;

                return ConditionValue;
            }
        }

        [JsonIgnore]
        public int? GroupTagId { get; set; }

        [JsonIgnore]
        public bool IsPartOfMixedGroup { get; set; }

        [JsonIgnore]
        public string ConditionMode { get; set; } = QuantityConditionMode;

        [JsonIgnore]
        public string PriceType { get; set; } = AbsolutePriceType;

        [JsonIgnore]
        public string IncotermType { get; set; }

        [JsonIgnore]
        public string IncotermFrom { get; set; }

        [JsonIgnore]
        public string IncotermTo { get; set; }

        [JsonIgnore]
        public string ProductGroup { get; set; }

        [JsonIgnore]
        public int EffectivePrecedenceLevel { get; set; }

        [JsonIgnore]
        public int TradeAgreementItemId { get; set; }

        [JsonIgnore]
        public IList<Discount> Discounts { get; set; }

        [JsonIgnore]
        public string DiscountValueString { get; set; }

        [JsonIgnore]
        public string BasePrice { get; set; }

        [JsonIgnore]
        public bool HasBasePrice { get; set; }
    }
}
