using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement
{
    /// <summary>
    /// The data block of an item; the JsonIgnore members are filled locally while prices are worked
    /// out.
    /// </summary>
    public class WpProductTradeAgreementData
    {
        /// <summary>
        /// Tag type for visibility part
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; }


        /// <summary>
        /// Tag type for purchase limit part
        /// </summary>
        [JsonIgnore]
        public string PurchaseLimitMode { get; set; }

        /// <summary>
        /// Local only; JSON ignores it and fills it from Value and ValueMode for purchase limit
        /// agreements.
        /// </summary>
        [JsonIgnore]
        public decimal PurchaseLimitValue { get; set; }

        /// <summary>
        /// Tag type for minimum stock part
        /// </summary>
        [JsonIgnore]
        public decimal MinimumStockHoldingValue { get; set; }

        [JsonProperty("value_mode")]
        public string ValueMode { get; set; }

        /// <summary>
        /// Tag type for product group pricing
        /// </summary>
        [JsonProperty("is_active")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Tag type for product volume pricing (history: is product pricing visible, not visible wont show set per unit pricing)
        /// </summary>
        [JsonIgnore]
        public bool IsProductVisible { get; set; }

        [JsonProperty("mixed_products_volume_pricing")]
        public bool IsMixedGroup { get; set; }

        [JsonProperty("condition_mode")]
        public string ConditionMode { get; set; }

        [JsonProperty("condition_value")]
        public decimal ConditionValue { get; set; }

        #region Base Price Block

        /// <summary>
        /// Tag type for base price
        /// </summary>
        [JsonProperty("base_price")]
        public string BasePrice { get; set; }

        [JsonProperty("discount_type")]
        public string DiscountType { get; set; }

        [JsonProperty("discount_mode")]
        public string DiscountMode { get; set; }

        [JsonProperty("discount")]
        public string Discount { get; set; }

        /// <summary>
        /// True for any non-null BasePrice, even an empty string.
        /// </summary>
        [JsonIgnore]
        public bool HasBasePrice => BasePrice != null;

        [JsonIgnore]
        public bool HasDiscount => Discount != null;

        #endregion

        #region Documents

        [JsonProperty("files")]
        public List<WpDocument> Files { get; set; }

        #endregion

        #region Price Block

        #region One of Pricing will be Overwritten (Original Pricing is Product Pricing)

        /// <summary>
        /// The product's own price, kept so EffectivePrice can fall back to it.
        /// </summary>
        [JsonIgnore]
        public decimal OriginalPrice { get; set; }

        [JsonIgnore]
        public decimal? UnitPrice { get; set; }

        /// <summary>
        /// UnitPrice wins when set, e.g. OriginalPrice 10 and UnitPrice 8 gives 8; a null UnitPrice
        /// gives 10.
        /// </summary>
        [JsonIgnore]
        public decimal EffectivePrice => UnitPrice != null ? UnitPrice.Value : OriginalPrice;

        #endregion

        [JsonIgnore]
        public bool IsTaxExclusionCalculated { get; set; }

        #endregion

        #region Min Price

        [JsonIgnore]
        public decimal MinimumPrice { get; set; }

        #endregion

        /// <summary>
        /// Starts as an empty list so callers can add without a null check.
        /// </summary>
        [JsonIgnore]
        public IList<Discount> Discounts { get; set; } = new List<Discount>();
    }
}
