/*
 * Holds the unit price and the delivery and promotion windows of one product, or of one of its
 * variations, under a subclass. Records are read from JSON and stored in a LiteDB collection keyed
 * by the JSON id. Each date comes in as a string, and the nullable DateTime beside it is skipped
 * by Json.NET.
 */
using System;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    [LiteDbCollectionName("wppsc")]
    public class WpProductSubclass : ILiteObject
    {
        /// <summary>
        /// With autoId off, LiteDB does not generate ids, so the id from the JSON is the document
        /// key and must be set before saving.
        /// </summary>
        [BsonId(autoId: false)]
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("subclass_id")]
        public int SubclassId { get; set; }
        
        [JsonProperty("product_id")]
        public int ProductId { get; set; }

        [JsonProperty("variation_id")]
        public int? VariationId { get; set; }

        [JsonProperty("unit_price")]
        public decimal UnitPrice { get; set; }

        [JsonProperty("delivery_start_date")]
        public string DeliveryStartDateAsString { get; set; }
        /// <summary>
        /// Json.NET does not fill this property, so it stays null until code assigns it, for
        /// example from DeliveryStartDateAsString; the same holds for the other DateTime properties
        /// below.
        /// </summary>
        [JsonIgnore]
        public DateTime? DeliveryStartDate { get; set; }

        [JsonProperty("delivery_end_date")]
        public string DeliveryEndDateAsString { get; set; }
        [JsonIgnore]
        public DateTime? DeliveryEndDate { get; set; }

        [JsonProperty("promotion_start_date")]
        public string PromotionStartDateAsString { get; set; }
        [JsonIgnore]
        public DateTime? PromotionStartDate { get; set; }

        [JsonProperty("promotion_end_date")]
        public string PromotionEndDateAsString { get; set; }
        [JsonIgnore]
        public DateTime? PromotionEndDate { get; set; }

        [JsonIgnore]
        public object LiteDbId => Id;
        /// <summary>
        /// Returns null, so no indexes are listed for this collection.
        /// </summary>
        public LiteIndex[] GetIndexes()
        {
            return null;
        }
    }
}
