/*
 * Models one counted line of a stock count event, read from and written to JSON and stored in the
 * LiteDB collection "wpscei". A line records product, batch, shelf, section, quantities, prices,
 * take numbers and damage images. EventId ties it to an event, and GetId returns the same key as
 * LiteDbId.
 */
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.StockCount
{
    [LiteDbCollectionName("wpscei")]
    public class WpStockCountEventItem : ILiteObject
    {
        public WpStockCountEventItem()
        {
            // New items default to skipping the existing-item check. JSON that sets this key to
            // false or null overwrites it after construction; JSON without the key keeps true.
            SkipExistingItemCheck = true;
        }

        public object GetId()
        {
            return LiteDbId;
        }

        /// <summary>
        /// Nullable key with LiteDB automatic id generation enabled, so LiteDbId and GetId return
        /// null until an id is set.
        /// </summary>
        [BsonId(true)]
        [JsonProperty("id")]
        public int? Id { get; set; }

        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }

        [JsonProperty("damaged_quantity")]
        public decimal DamagedQuantity { get; set; }

        [JsonProperty("to_delete")]
        public bool? ToDelete { get; set; }

        [JsonProperty("event_id")]
        public int EventId { get; set; }

        [JsonProperty("price")]
        public decimal SellingPrice { get; set; }

        [JsonProperty("system_price")]
        public decimal SystemPrice { get; set; }

        [JsonProperty("shelf")]
        public string Shelf { get; set; }

        [JsonProperty("product_id")]
        public int ProductId { get; set; }

        /// <summary>
        /// The JSON key "batch_id" carries a string, not a number.
        /// </summary>
        [JsonProperty("batch_id")]
        public string Batch { get; set; }

        [JsonProperty("parent_product_id")]
        public int ParentProductId { get; set; }

        /// <summary>
        /// Unit of measure kept locally only; it is never sent or read as JSON.
        /// </summary>
        [JsonIgnore]
        public string Uom { get; set; }

        [JsonProperty("quantity")]
        public decimal Quantity { get; set; }

        [JsonProperty("take_number")]
        public int TakeNumber { get; set; }

        [JsonProperty("item_take_number")]
        public int ItemTakeNumber { get; set; }

        [JsonProperty("to_retake")]
        public bool ToRetake { get; set; }

        [JsonProperty("remark")]
        public string Remark { get; set; }

        [JsonProperty("skip_existing_item_check")]
        public bool? SkipExistingItemCheck { get; set; }

        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("section_id")]
        public int? SectionId { get; set; }

        [JsonProperty("order_quantity")]
        public decimal OrderQuantity { get; set; }

        [JsonProperty("damaged_item_images")]
        public IList<WpImage> DamagedItemImages { get; set; }

        // Non-JSON properties
        [JsonIgnore]
        public bool ShowPrice { get; set; }

        [JsonIgnore]
        public object LiteDbId => Id;

        public LiteIndex[] GetIndexes()
        {
            // Returns null rather than an empty array, declaring no secondary indexes.
            return null;
        }
    }
}
