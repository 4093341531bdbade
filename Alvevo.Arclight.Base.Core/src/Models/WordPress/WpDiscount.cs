using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    /// <summary>
    /// A discount as exchanged with the store on orders and line items; Discount converts to and
    /// from it.
    /// </summary>
    public class WpDiscount
    {
        [JsonProperty("level")]
        public int Level { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("value")]
        public decimal Value { get; set; }

        [JsonProperty("discount_category")]
        public string DiscountCategory { get; set; }

        public Discount ToDiscount() => Discount.FromWpDiscount(this);
    }
}
