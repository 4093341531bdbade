/*
 * Holds one product's purchase limit for a customer, read from JSON and stored in the LiteDB
 * collection "ppl". Id and CustomerUserId are JSON-ignored, so code must set them.
 * GenerateUniqueId joins ProductId and CustomerUserId with an underscore, so product 42 for
 * customer 7 gives "42_7".
 */
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement
{
    [LiteDbCollectionName("ppl")]
    public class WpProductPurchaseLimit : ILiteObject
    {
        [BsonId(false)]
        [JsonIgnore]
        public string Id { get; set; }

        [JsonProperty("id")]
        public int ProductId { get; set; }

        [JsonIgnore]
        public int CustomerUserId { get; set; }

        [JsonProperty("purchase_limit")]
        public WpPurchaseLimit PurchaseLimit { get; set; }

        /// <summary>
        /// Nests the same type for a product's variations, so each variation carries its own limit
        /// and may nest further.
        /// </summary>
        [JsonProperty("variations")]
        public IEnumerable<WpProductPurchaseLimit> PurchaseLimitVariations { get; set; }

        [JsonIgnore]
        public object LiteDbId => Id;

        public LiteIndex[] GetIndexes()
        {
            return new LiteIndex[]
            {
                new LiteIndex(nameof(ProductId), false),
                new LiteIndex(nameof(CustomerUserId), false)
            };
        }

        public string GenerateUniqueId()
        {
            return $"{ProductId}_{CustomerUserId}";
        }
    }
}
