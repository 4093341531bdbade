/*
 * Wraps the single order object under the JSON key order.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Containers
{
    public class WpOrderContainer
    {
        [JsonProperty("order")]
        public WpOrder Order { get; set; }
    }
}
