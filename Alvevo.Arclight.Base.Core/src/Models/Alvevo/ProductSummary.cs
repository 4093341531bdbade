/*
 * Lightweight product record read from snake_case JSON, with category ids, tag ids and product
 * group names.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class ProductSummary
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("sku")]
        public string Sku { get; set; }

        [JsonProperty("supplier_code")]
        public string SupplierCode { get; set; }

        [JsonProperty("category_ids")]
        public IList<int> CategoryIds { get; set; }

        [JsonProperty("tag_ids")]
        public IList<int> TagIds { get; set; }

        [JsonProperty("product_groups")]
        public IList<string> ProductGroups { get; set; }

        /// <summary>
        /// Joins the groups with a bare comma, so ["A","B"] gives "A,B"; null or empty gives an
        /// empty string rather than a dash.
        /// </summary>
        public string ProductGroupsString
        {
            get
            {
                if (!ProductGroups.IsNullOrEmpty())
                {
                    return string.Join(",", ProductGroups);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Has no JsonProperty, so Newtonsoft matches it by the property name; the ids are strings
        /// here, while CategoryIds holds ints.
        /// </summary>
        public IList<string> AncestorCategoryIds { get; set; }
    }
}
