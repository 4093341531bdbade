/*
 * Maps one ranked product for a given year and month from JSON: product id, name, small image
 * address and total, plus a nullable position and change that may be absent from the payload.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.NativeInsightsV2
{
    public class NativeInsightsTopProductModel
    {
        [JsonProperty("year")]
        public int Year { get; set; }

        [JsonProperty("month")]
        public int Month { get; set; }

        [JsonProperty("position")]
        public int? Position { get; set; }

        [JsonProperty("product_id")]
        public int ProductId { get; set; }

        [JsonProperty("product_name")]
        public string ProductName { get; set; }

        [JsonProperty("product_image_url_small")]
        public string ProductImageUrlSmall { get; set; }

        [JsonProperty("total")]
        public decimal Total { get; set; }

        [JsonProperty("change")]
        public int? Change { get; set; }
    }
}
