/*
 * One partial delivery of an order line, with its date, invoice, shipped, received and damaged
 * quantities and images of the damaged items, as JSON.
 */
using System;
using System.Collections.Generic;
using Alvevo.SharedLibrary.Models.Attributes;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpPartialOrderDetail
    {
        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("invoice_id")]
        public string InvoiceId { get; set; }

        [JsonProperty("shipped_quantity")]
        public decimal ShippedQuantity { get; set; }

        [JsonProperty("received_quantity")]
        public decimal ReceivedQuantity { get; set; }

        [JsonProperty("damaged_quantity")]
        public decimal DamagedQuantity { get; set; }

        [JsonProperty("damaged_item_images")]
        public IList<WpDamagedItemImage> DamagedItemImages { get; set; }
        
        /// <summary>
        /// Local state only; it is excluded from JSON.
        /// </summary>
        [JsonIgnore]
        [LocalAnnotation]
        public bool IsNew { get; set; }
    }
}
