/*
 * Describes one forward-stock result: an optional image, given by id and URL, and an optional
 * percentage, all nullable.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Tasks
{
    public class WpForwardStock
    {
        [JsonProperty("image_id")]
        public int? ImageId { get; set; }

        [JsonProperty("image_url")]
        public string ImageUrl { get; set; }

        [JsonProperty("percentage")]
        public decimal? Percentage { get; set; }
    }
}
