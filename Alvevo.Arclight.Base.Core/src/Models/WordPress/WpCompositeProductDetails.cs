/*
 * Composite product settings read from JSON: whether pricing is per item, and the components a
 * buyer chooses from.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpCompositeProductDetails
    {
        [JsonProperty("per_item_pricing")]
        public bool PerItemPricing { get; set; }

        [JsonProperty("components")]
        public IEnumerable<WpCompositeComponent> CompositeComponents { get; set; }
    }
}
