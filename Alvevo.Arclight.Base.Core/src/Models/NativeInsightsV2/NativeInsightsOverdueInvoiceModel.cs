/*
 * Maps one row of overdue invoice figures from JSON: customer count, invoice count and invoice
 * total for the row's date and for all time, plus both totals formatted for display.
 */
using System;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.NativeInsightsV2
{
    public class NativeInsightsOverdueInvoiceModel
    {
        /// <summary>
        /// Null when the JSON leaves out the date or sends null for it.
        /// </summary>
        [JsonProperty("date")]
        public DateTime? Date { get; set; }

        [JsonProperty("daily_customer_count")]
        public int DailyCustomerCount { get; set; }

        [JsonProperty("daily_invoice_count")]
        public int DailyInvoiceCount { get; set; }

        [JsonProperty("daily_invoice_total")]
        public decimal DailyInvoiceTotal { get; set; }

        [JsonProperty("all_time_customer_count")]
        public int AllTimeCustomerCount { get; set; }

        [JsonProperty("all_time_invoice_count")]
        public int AllTimeInvoiceCount { get; set; }

        [JsonProperty("all_time_invoice_total")]
        public decimal AllTimeInvoiceTotal { get; set; }

        /// <summary>
        /// The N format adds group separators and two decimals, following the current culture.
        /// </summary>
        [JsonIgnore]
        public string DailyInvoiceTotalText => DailyInvoiceTotal.ToString("N");

        [JsonIgnore]
        public string AllTimeInvoiceTotalText => AllTimeInvoiceTotal.ToString("N");
    }
}
