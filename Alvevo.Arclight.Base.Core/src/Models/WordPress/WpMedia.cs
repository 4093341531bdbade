/*
 * Holds the id and source URL of a backend media item.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpMedia
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("source_url")]
        public string SourceUrl { get; set; }
    }
}
