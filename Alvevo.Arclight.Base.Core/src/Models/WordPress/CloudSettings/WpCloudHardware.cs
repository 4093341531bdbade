/*
 * Gathers printing and display flags, a format string for the first line of an order line item,
 * and a list of document layouts, all read from snake_case JSON keys. Each bool is non-nullable,
 * so a missing key leaves it false and the matching element counts as switched off.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCloudHardware
    {
        [JsonProperty("order_line_item_line_1_format")] public string OrderLineItemLine1Format { get; set; }
        [JsonProperty("show_billing_address")] public bool ShowBillingAddress { get; set; }
        [JsonProperty("show_shipping_address")] public bool ShowShippingAddress { get; set; }
        [JsonProperty("show_agent_code")] public bool ShowAgentCode { get; set; }
        [JsonProperty("document_layouts")] public IList<WpCloudDocumentLayout> DocumentLayouts { get; set; }

        [JsonProperty("show_line_items_for_knocked_off_documents")]
        public bool ShowLineItemsForKnockedOffDocuments { get; set; }

        [JsonProperty("show_totals_for_knocked_off_documents")]
        public bool ShowTotalsForKnockedOffDocuments { get; set; }

        [JsonProperty("show_uom_summary")] public bool ShowUOMSummary { get; set; }
        /// <summary>
        /// The JSON key writes the number as the digit 5, while the property spells it out as Five,
        /// so a search for one name alone misses the other.
        /// </summary>
        [JsonProperty("show_display_only_5_cent_rounding_adjustments")] public bool ShowDisplayOnlyFiveCentRoundingAdjustments { get; set; }
        [JsonProperty("show_debtor_code")] public bool ShowDebtorCode { get; set; }
        [JsonProperty("show_document_outstanding")] public bool ShowDocumentOutstanding { get; set; }
        [JsonProperty("show_credit_term")] public bool ShowCreditTerm { get; set; }
        [JsonProperty("stock_summary_show_product_name")] public bool StockSummaryShowProductName { get; set; }
    }
}
