/*
 * A line of a past sales document for a customer, with quantities, transferred and untransferred
 * amounts, serial numbers, discounts, prices and unit of measure, read from JSON. It is stored in
 * LiteDB and indexed by DebtorCode and product SKU. Its key is not taken from JSON. Instead it is
 * built from the document type, document number and the local LineItemIndex. LineItemIndex
 * therefore has to be set before the item is saved, or lines of one document share the same key.
 */
using System;
using System.Collections.Generic;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    [LiteDbCollectionName("wphi")]
    public class WpPriceHistoryItem : ILiteObject
    {
        /// <summary>
        /// Computed on every read, with no setter. For type "INV", number "1001" and index 2 it
        /// yields "INV_1001_2".
        /// </summary>
        [BsonId(autoId: false)]
        public string Id
        {
            get => GenerateUniqueId(DocumentType, DocumentNumber, LineItemIndex);
        }

        [JsonProperty("order_id")]
        public int OrderId { get; set; }

        [JsonProperty("user_id")]
        public int? CustomerId { get; set; }

        [JsonProperty("debtor_code")]
        public string DebtorCode { get; set; }

        [JsonProperty("document_date")]
        public DateTime DocumentDate { get; set; }

        [JsonProperty("document_number")]
        public string DocumentNumber { get; set; }

        [JsonProperty("document_type")]
        public string DocumentType { get; set; }

        [JsonProperty("document_date_valid_to")]
        public DateTime? DocumentDateValidTo { get; set; }

        /// <summary>
        /// Absent from JSON, so code that builds the items must assign it. Two lines of the same
        /// document with the same index get the same Id.
        /// </summary>
        [JsonIgnore]
        [LocalAnnotation]
        public int LineItemIndex { get; set; }

        [JsonProperty("line_item_batch_id")]
        public string BatchId { get; set; }

        [JsonProperty("line_item_quantity")]
        public decimal LineItemQuantity { get; set; }

        [JsonProperty("line_item_quantity_transferred")]
        public decimal LineItemQuantityTransferred { get; set; }

        [JsonProperty("line_item_quantity_untransferred")]
        public decimal LineItemQuantityUntransferred { get; set; }

        /// <summary>
        /// Both serial lists start empty rather than null when the JSON omits them. Discounts has
        /// no such default and stays null when missing.
        /// </summary>
        [JsonProperty("line_item_serial_numbers")]
        public IList<string> SerialNumbers { get; set; } = new List<string>();

        [JsonProperty("line_item_serial_numbers_transferred")]
        public IList<string> TransferredSerialNumbers { get; set; } = new List<string>();

        [JsonProperty("discounts")]
        public List<WpDiscount> Discounts { get; set; }

        [JsonProperty("line_item_sku")]
        public string LineItemProductSku { get; set; }

        [JsonProperty("line_item_subtotal")]
        public decimal LineItemSubtotal { get; set; }

        [JsonProperty("line_item_total")]
        public decimal LineItemTotal { get; set; }

        [JsonProperty("line_item_unit_price")]
        public decimal LineItemUnitPrice { get; set; }

        [JsonProperty("line_item_uom")]
        public string LineItemUomCode { get; set; }

        [JsonProperty("line_item_uom_conversion_rate")]
        public decimal? LineItemUomConversionRate { get; set; }

        [JsonProperty("line_item_id")]
        public int LineItemId { get; set; }

        [JsonIgnore]
        public object LiteDbId => Id;

        /// <summary>
        /// A null type or number renders as empty text in the interpolation, so type null with
        /// number "1001" and index 0 gives "_1001_0".
        /// </summary>
        private static string GenerateUniqueId(string documentType, string documentNumber, int lineItemIndex)
        {
            return $"{documentType}_{documentNumber}_{lineItemIndex}";
        }

        /// <summary>
        /// Indexed fields support lookups of history by customer debtor code and by product SKU.
        /// </summary>
        public LiteIndex[] GetIndexes()
        {
            return new[]
            {
                new LiteIndex(nameof(DebtorCode)),
                new LiteIndex(nameof(LineItemProductSku)),
            };
        }
    }
}
