/*
 * Holds the trade agreement feature switches from the cloud settings JSON, covering the master
 * switch, evaluation and precedence rules, visibility options and mobile download and indexing.
 * Every field is a plain bool, so any key missing from the JSON leaves that setting false.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpTradeAgreement
    {
        [Newtonsoft.Json.JsonProperty("enabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Names the evaluation of base price and discount as separate steps, rather than one
        /// combined result.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("base_price_and_discount_are_evaluated_separately")]
        public bool AreBasePriceAndDiscountEvaluatedSeparately { get; set; }

        /// <summary>
        /// Customer and product precedence are separate flags, and both can be true at the same
        /// time.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("customer_precedence")]
        public bool CustomerPrecedence { get; set; }

        [Newtonsoft.Json.JsonProperty("product_precedence")]
        public bool ProductPrecedence { get; set; }

        [Newtonsoft.Json.JsonProperty("is_non_base_uom_handled")]
        public bool IsNonBaseUomHandled { get; set; }

        [Newtonsoft.Json.JsonProperty("business_partner_visibility_enabled")]
        public bool IsBusinessPartnerVisibilityEnabled { get; set; }

        [Newtonsoft.Json.JsonProperty("team_visibility_enabled")]
        public bool IsTeamVisibilityEnabled { get; set; }

        [Newtonsoft.Json.JsonProperty("show_price_ends_in_days")]
        public bool ShowPriceEndsInDays { get; set; }

        [Newtonsoft.Json.JsonProperty("mobile_explicit_download")]
        public bool MobileExplicitDownload { get; set; }

        [Newtonsoft.Json.JsonProperty("mobile_indexing")]
        public bool MobileIndexing { get; set; }
    }
}
