/*
 * JSON model grouping order containers into invoices and credit notes; either list stays null when
 * its key is absent.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.WordPress.Containers;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpInvoicePaymentDetail
    {
        [JsonProperty("invoices")]
        public IList<WpOrderContainer> Invoices { get; set; }
        [JsonProperty("credit_notes")]
        public IList<WpOrderContainer> CreditNotes { get; set; }
    }
}
