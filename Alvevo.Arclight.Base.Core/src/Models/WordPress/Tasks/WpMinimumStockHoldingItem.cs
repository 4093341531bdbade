/*
 * Pairs a product id with a decimal value for one minimum-stock-holding entry.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Tasks
{
    public class WpMinimumStockHoldingItem
    {
        [JsonProperty("product_id")]
        public int ProductId { get; set; }

        [JsonProperty("value")]
        public decimal Value { get; set; }
    }
}
