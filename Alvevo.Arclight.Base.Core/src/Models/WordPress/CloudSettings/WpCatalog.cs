/*
 * Maps the catalog block of cloud settings from JSON into two product field lists, and derives an
 * advanced search flag from the first list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCatalog
    {
        [JsonProperty("product_advanced_search_fields")]
        public IList<WpProductAdvancedSearchField> ProductAdvancedSearchFields { get; set; }

        [JsonProperty("product_specification_fields")]
        public IList<WpProductSpecificationField> ProductSpecificationFields { get; set; }

        #region Method

        public bool IsAdvancedSearchEnabled => GetIsAdvancedSearchEnabled();

        private bool GetIsAdvancedSearchEnabled()
        {
            // Gives false when IsNullOrEmpty holds for the advanced search list and true
            // otherwise, recomputed on each read of IsAdvancedSearchEnabled.
            if (ProductAdvancedSearchFields.IsNullOrEmpty())
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
