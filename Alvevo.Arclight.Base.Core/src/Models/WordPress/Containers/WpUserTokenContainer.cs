/*
 * Maps the JSON key url to ClientTokenUrl, a plain string.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Containers
{
    public class WpUserTokenContainer
    {
        [JsonProperty("url")]
        public string ClientTokenUrl { get; set; }
    }
}
