/*
 * Wraps a JSON object whose "rendered" field carries a string.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpRenderable
    {
        [JsonProperty("rendered")]
        public string Rendered { get; set; }
    }
}
