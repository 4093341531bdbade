/*
 * JSON model carrying a single text value, read from the "text" key.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpCustomFieldV2Data
    {
        [JsonProperty("text")]
        public string Text { get; set; }
    }
}
