/*
 * Maps one trade agreement item from JSON: ids, timestamps, a deletion flag, customer and product
 * conditions, incoterm fields, precedence levels and a nested data block. A second group of
 * properties is marked JsonIgnore and is never read from or written to JSON; it holds values
 * assigned in code, such as dates, priority, names and a set of Is…Type flags. A round trip
 * through JSON therefore loses those values and leaves their defaults.
 */
using System;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement
{
    public class WpProductTradeAgreementItem
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("trade_agreement_id")]
        public int TradeAgreementId { get; set; }

        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; set; }

        [JsonProperty("deleted_at")]
        public DateTime? DeletedAt { get; set; }

        [JsonProperty("to_delete")]
        public bool ToDelete { get; set; }

        #region Customer Condition

        /// <summary>
        /// Customer conditions: AccountId and RepresentativeId are nullable ints and the rest are
        /// strings, so any field absent from the JSON stays null.
        /// </summary>
        [JsonProperty("account_id")]
        public int? AccountId { get; set; }

        [JsonProperty("account_chain")]
        public string AccountChain { get; set; }

        [JsonProperty("account_channel")]
        public string AccountChannel { get; set; }

        [JsonProperty("account_classification")]
        public string AccountClassification { get; set; }

        [JsonProperty("account_region")]
        public string AccountRegion { get; set; }

        [JsonProperty("account_role")]
        public string AccountRole { get; set; }

        [JsonProperty("account_tier")]
        public string AccountTier { get; set; }

        [JsonProperty("representative_id")]
        public int? RepresentativeId { get; set; }

        [JsonProperty("representative_agent_code")]
        public string RepresentativeAgentCode { get; set; }
        #endregion

        #region Product Condition

        /// <summary>
        /// ProductId and VariationId are nullable; the JsonIgnore flag after each is not filled
        /// from JSON, so it stays false after deserialization until code sets it.
        /// </summary>
        [JsonProperty("product_id")]
        public int? ProductId { get; set; }

        [JsonIgnore]
        public bool IsProductIdSetLocally { get; set; }

        [JsonProperty("variation_id")]
        public int? VariationId { get; set; }

        [JsonIgnore]
        public bool IsVariationIdSetLocally { get; set; }

        [JsonProperty("product_group")]
        public string ProductGroup { get; set; }

        #endregion

        #region Incoterm

        /// <summary>
        /// Incoterm type, from and to arrive as plain strings; WpTradeAgreementPrice maps the same
        /// three JSON keys.
        /// </summary>
        [JsonProperty("incoterm_type")]
        public string IncotermType { get; set; }

        [JsonProperty("incoterm_from")]
        public string IncotermFrom { get; set; }

        [JsonProperty("incoterm_to")]
        public string IncotermTo { get; set; }

        #endregion

        #region Precedence

        /// <summary>
        /// Both levels are plain ints, so an absent key reads as 0.
        /// </summary>
        [JsonProperty("precedence_level")]
        public int PrecedenceLevel { get; set; }

        [JsonProperty("effective_precedence_level")]
        public int EffectivePrecedenceLevel { get; set; }

        #endregion

        /// <summary>
        /// The nested object under the key data; null when the key is missing.
        /// </summary>
        [JsonProperty("data")]
        public WpProductTradeAgreementData TradeAgreementData { get; set; }

        #region Starts and End Dates

        /// <summary>
        /// Unlike the parent agreement's StartsAt and EndsAt, these dates are JsonIgnore and never
        /// come from the payload.
        /// </summary>
        [JsonIgnore]
        public DateTime? StartDate { get; set; }

        [JsonIgnore]
        public DateTime? EndDate { get; set; }

        #endregion

        #region Trade Agreement Priority

        /// <summary>
        /// An int, while the agreement's own Priority is a string; no JSON value reaches this one.
        /// </summary>
        [JsonIgnore]
        public int Priority { get; set; }

        #endregion

        /// <summary>
        /// This and the JsonIgnore properties that follow stay false or null until code assigns
        /// them.
        /// </summary>
        [JsonIgnore]
        public bool IsBasePriceAndDiscountsEvaluatedSeperately { get; set; }

        [JsonIgnore]
        public bool CustomerPrecedence { get; set; }

        [JsonIgnore]
        public bool ProductPrecedence { get; set; }

        [JsonIgnore]
        public string TradeAgreementName { get; set; }

        [JsonIgnore]
        public bool IsFromPriceBook { get; set; }

        /// <summary>
        /// TradeAgreementType is a free string and the Is…Type flags below are separate booleans;
        /// nothing in this class keeps them in step.
        /// </summary>
        [JsonIgnore]
        public string TradeAgreementType { get; set; }

        [JsonIgnore]
        public bool IsPricingType { get; set; }

        [JsonIgnore]
        public bool IsMustSellType { get; set; }

        [JsonIgnore]
        public bool IsMixedGroupType { get; set; }

        [JsonIgnore]
        public bool IsPurchaseLimitType { get; set; }

        [JsonIgnore]
        public bool IsMinimumStockHoldingType { get; set; }

        [JsonIgnore]
        public bool IsDocumentType { get; set; }

        [JsonIgnore]
        public bool IsVisibilityType { get; set; }

        [JsonIgnore]
        public bool IsTeamVisibilityType { get; set; }

        [JsonIgnore]
        public bool IsMinimumPriceType { get; set; }
    }
}
