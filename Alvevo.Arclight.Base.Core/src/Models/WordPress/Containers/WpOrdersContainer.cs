/*
 * Wraps the list of orders found under the JSON key orders.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Containers
{
    public class WpOrdersContainer
    {
        [JsonProperty("orders")]
        public IList<WpOrder> Orders { get; set; }
    }
}
