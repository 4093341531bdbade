/*
 * Holds the same forward-stock entry as WpForwardStockReport, but reads it from the JSON key data.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Tasks
{
    public class WpPastForwardStockReport
    {
        [JsonProperty("data")]
        public WpForwardStock ForwardStock { get; set; }
    }
}
