/*
 * JSON record pointing back to the source document and line item something was transferred from,
 * read using snake_case wire names.
 */
using System;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Azure
{
    public class WcTransferredFrom
    {
        [JsonProperty("order_id")]
        public int OrderId { get; set; }
        [JsonProperty("line_item_id")]
        public int LineItemId { get; set; }
        /// <summary>
        /// Nullable, so a null or missing date deserializes without error. The integer fields
        /// become 0 when absent.
        /// </summary>
        [JsonProperty("document_date")]
        public DateTime? DocumentDate { get; set; }
        [JsonProperty("document_type")]
        public string DocumentType { get; set; }
        [JsonProperty("document_number")]
        public string DocumentNumber { get; set; }
        [JsonProperty("line_item_sequence")]
        public int LineItemSequence { get; set; }
    }
}
