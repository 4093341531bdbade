/*
 * A document being paid, by type, number and external number, with the amount applied to it.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpPayingItem
    {
        [JsonProperty("document_type")]
        public string DocumentType { get; set; }

        [JsonProperty("document_number")]
        public string DocumentNumber { get; set; }

        [JsonProperty("external_document_number")]
        public string ExternalDocumentNumber { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }
    }
}
