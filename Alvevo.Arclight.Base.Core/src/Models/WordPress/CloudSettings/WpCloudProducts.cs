/*
 * Holds product settings: a license flag and an optional page size for fetching products.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCloudProducts
    {
        [JsonProperty("enable_product_license")] public bool EnableProductLicense { get; set; }
        [JsonProperty("product_pagination_limit")] public int? ProductPaginationLimit { get; set; }
        /// <summary>
        /// True only for a positive limit: null, 0 or -5 give false, and 25 gives true. JsonIgnore
        /// keeps it out of JSON.
        /// </summary>
        [JsonIgnore] public bool FetchProductWithPagination => ProductPaginationLimit is not null and > 0;
    }
}
