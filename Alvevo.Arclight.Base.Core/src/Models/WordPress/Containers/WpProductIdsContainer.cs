/*
 * Wraps the integer product ids under the JSON key product_ids, as a concrete List.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Containers
{
    public class WpProductIdsContainer
    {
        [JsonProperty("product_ids")]
        public List<int> ProductIds { get; set; }
    }
}
