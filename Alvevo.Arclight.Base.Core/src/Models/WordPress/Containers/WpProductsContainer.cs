/*
 * Wraps the list of products found under the JSON key products.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Containers
{
    public class WpProductsContainer
    {
        [JsonProperty("products")]
        public IList<WpProduct> Products { get; set; }
    }
}
