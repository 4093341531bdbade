/*
 * Wraps product categories from the JSON key product_categories, exposed in code as Categories.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Containers
{
    public class WpProductCategoryContainer
    {
        [JsonProperty("product_categories")]
        public IList<WpCategory> Categories { get; set; }
    }
}
