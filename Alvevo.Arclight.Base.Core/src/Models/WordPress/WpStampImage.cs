/*
 * The URLs of one stamp image at full size and at small, medium and large sizes, each read from
 * its own JSON field. A field missing from the JSON leaves its property null.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    /// <summary>
    /// Stamp Image Plugin
    /// </summary>
    public class WpStampImage
    {
        [JsonProperty("source_url")]
        public string SourceUrl { get; set; }

        [JsonProperty("source_url_small")]
        public string SourceUrlSmall { get; set; }

        [JsonProperty("source_url_medium")]
        public string SourceUrlMedium { get; set; }

        [JsonProperty("source_url_large")]
        public string SourceUrlLarge { get; set; }
    }
}
