/*
 * A payment with its amount, method, the invoices and credit notes it covers and whether it may be
 * edited, plus a separate type that carries a payment URL.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpPayment
    {
        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        /// <summary>
        /// The JSON "method" field arrives as a slug string.
        /// </summary>
        [JsonProperty("method")]
        public string MethodSlug { get; set; }

        [JsonProperty("invoice_ids")]
        public IList<string> InvoiceIds { get; set; }

        [JsonProperty("credit_note_ids")]
        public IList<string> CreditNoteIds { get; set; }

        [JsonProperty("is_editable")]
        public bool IsEditable { get; set; }
    }

    public class WpPaymentLink
    {
        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
