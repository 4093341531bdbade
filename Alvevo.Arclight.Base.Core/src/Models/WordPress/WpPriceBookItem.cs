/*
 * A price book entry for a product, with an optional user, a quantity, a unit price, an optional
 * sale price and an optional validity window, stored in LiteDB under its Id.
 */
using System;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    [LiteDbCollectionName("wppbi")]
    public class WpPriceBookItem : IPriceBookItem, ILiteObject
    {
        [BsonId(autoId: false)]
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("product_id")]
        public int ProductId { get; set; }

        [JsonProperty("price_tag")]
        public string PriceTag { get; set; }

        [JsonProperty("user_id")]
        public int? UserId { get; set; }

        [JsonProperty("quantity")]
        public decimal Quantity { get; set; }

        [JsonProperty("unit_price")]
        public decimal UnitPrice { get; set; }

        [JsonProperty("sale_unit_price")]
        public decimal? SaleUnitPrice { get; set; }

        [JsonProperty("start_date")]
        public DateTime? StartDate { get; set; }

        [JsonProperty("end_date")]
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Any present sale price wins, even zero. Unit price 10 with sale 8 gives 8, with sale
        /// null gives 10, and with sale 0 gives 0.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public decimal EffectiveUnitPrice { get => SaleUnitPrice ?? UnitPrice; }

        /// <summary>
        /// Neither sent in JSON nor stored, so it is lost on reload and must be set again in
        /// memory.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public int VariationId { get; set; }
        
        [JsonIgnore]
        public object LiteDbId => Id;
        /// <summary>
        /// Declares no secondary indexes; returns null, not an empty array.
        /// </summary>
        public LiteIndex[] GetIndexes()
        {
            return null;
        }
    }
}
