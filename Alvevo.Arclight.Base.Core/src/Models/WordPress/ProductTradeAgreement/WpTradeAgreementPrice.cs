/*
 * Maps one trade agreement price entry from JSON: type, value, value mode, condition mode and
 * value, and incoterm fields. Properties marked JsonIgnore hold data assigned in code, such as
 * dates, ids, priority, unit prices and discounts. LiteDB's BsonIgnore keeps the incoterm fields
 * and the item id group out of stored documents, while most other JsonIgnore properties are still
 * stored.
 */
using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.SharedLibrary.Models.Attributes;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement
{
    public class WpTradeAgreementPrice
    {
        /// <summary>
        /// Three groups of named strings sit beside PriceType, PriceValueMode and
        /// PriceConditionMode, which are plain strings this class never checks.
        /// </summary>
        public const string AbsolutePriceType = "absolute";
        public const string PercentagePriceType = "percentage";
        public const string ComplexPriceType = "complex";

        public const string AmountValueMode = "amount";
        public const string AmountDiscountValueMode = "amount_discount";

        public const string QuantityConditionMode = "quantity";
        public const string VolumeConditionMode = "volume";
        public const string WeightConditionMode = "weight";
        public const string SubtotalConditionMode = "subtotal";

        [JsonProperty("type")]
        public string PriceType { get; set; }

        /// <summary>
        /// The price value is a string while the condition value is a decimal; an absent condition
        /// value reads as 0.
        /// </summary>
        [JsonProperty("value")]
        public string PriceValue { get; set; }

        [JsonProperty("value_mode")]
        public string PriceValueMode { get; set; }

        [JsonProperty("condition_mode")]
        public string PriceConditionMode { get; set; }

        [JsonProperty("condition_value")]
        public decimal PriceConditionValue { get; set; }

        #region Incoterm

        [JsonProperty("incoterm_type")]
        [BsonIgnore]
        public string IncotermType { get; set; }

        [JsonProperty("incoterm_from")]
        [BsonIgnore]
        public string IncotermFrom { get; set; }

        [JsonProperty("incoterm_to")]
        [BsonIgnore]
        public string IncotermTo { get; set; }
        #endregion

        #region Starts and End Dates

        [JsonIgnore]
        public DateTime? StartDate { get; set; }

        [JsonIgnore]
        public DateTime? EndDate { get; set; }

        #endregion

        [JsonIgnore]
        public int? ProductId { get; set; }

        [JsonIgnore]
        public int? GroupTagId { get; set; }

        [JsonIgnore]
        public int? UserId { get; set; }

        [JsonIgnore]
        public string PriceTag { get; set; }

        #region Trade Agreement Priority

        [JsonIgnore]
        public int Priority { get; set; }

        #endregion

        /// <summary>
        /// Tag type for mixed product group
        /// </summary>
        [JsonIgnore]
        public bool IsMixedGroup { get; set; }

        /// <summary>
        /// Nullable, unlike UnitPrice: null means no sale price, and EffectivePrice falls back to
        /// UnitPrice.
        /// </summary>
        [JsonIgnore]
        [LocalAnnotation]
        public decimal? SaleUnitPrice { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public decimal UnitPrice { get; set; }

        /// <summary>
        /// Example: SaleUnitPrice 8.00 with UnitPrice 10.00 gives 8.00, and SaleUnitPrice null
        /// gives 10.00; being computed, it is kept out of stored data.
        /// </summary>
        [JsonIgnore]
        [LocalAnnotation]
        [BsonIgnore]
        public decimal EffectivePrice => SaleUnitPrice ?? UnitPrice;

        [JsonIgnore]
        [LocalAnnotation]
        public decimal? OverwrittenBasePriceBeforeDiscount { get; set; }

        /// <summary>
        /// Starts as an empty list on each new instance, so adding to it needs no null check unless
        /// something assigns null.
        /// </summary>
        [JsonIgnore]
        [LocalAnnotation]
        public IList<Discount> Discounts { get; set; } = new List<Discount>();

        [JsonIgnore]
        [LocalAnnotation]
        public bool IsTaxExclusionCalculated { get; set; }

        /// <summary>
        /// This group is excluded from both JSON and LiteDB storage, so it holds values only while
        /// the object lives.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public int TradeAgreementItemId { get; set; }

        [JsonIgnore]
        [BsonIgnore]
        public int TradeAgreementLowestBasePriceItemId { get; set; }

        [JsonIgnore]
        [BsonIgnore]
        public string BasePrice { get; set; }

        /// <summary>
        /// A flag set in code, not derived from BasePrice as it is on WpProductTradeAgreementData.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public bool HasBasePrice { get; set; }

        /// <summary>
        /// The last three are JsonIgnore only, so LiteDB still stores them.
        /// </summary>
        [JsonIgnore]
        public bool IsFromPriceBook { get; set; }

        [JsonIgnore]
        public bool IsFromCrossLineItemRule { get; set; }

        [JsonIgnore]
        public decimal CurrentPriceConditionTriggerValue { get; set; }
    }
}
