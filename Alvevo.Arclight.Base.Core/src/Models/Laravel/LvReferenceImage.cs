/*
 * Maps an image record from JSON: an id and the image address at full size, plus small, medium and
 * large variants, each as a plain string.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Laravel
{
    public class LvReferenceImage
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("url")]
        public string ImageUrl { get; set; }

        [JsonProperty("url_small")]
        public string ImageUrlSmall { get; set; }

        [JsonProperty("url_medium")]
        public string ImageUrlMedium { get; set; }

        [JsonProperty("url_large")]
        public string ImageUrlLarge { get; set; }
    }
}
