/*
 * Wraps a single forward-stock entry under the JSON key forward_stock.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Tasks
{
    public class WpForwardStockReport
    {
        [JsonProperty("forward_stock")]
        public WpForwardStock ForwardStock { get; set; }
    }
}
