/*
 * Describes a mixed-SKU volume pricing group as a set of product ids plus attribute slugs with
 * their options, and capitalises the first letter of each option as it is assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpMixedSkuVolumePricingGroup
    {
        [JsonProperty("product_ids")]
        public IEnumerable<int> ProductIds { get; set; }

        [JsonProperty("product_attributes")]
        public IEnumerable<WpMixedSkuVolumePricingGroupAttribute> ProductAttributes { get; set; }
    }
    
    public class WpMixedSkuVolumePricingGroupAttribute
    {
        private IEnumerable<string> _options;

        [JsonProperty("slug")]
        public string Slug { get; set; }

        public IEnumerable<string> Options
        {
            get => _options;
            // Capitalises only the first character of each option, e.g. "red" becomes "Red". The
            // Select is lazy, so the projection runs again each time Options is enumerated.
            set
            {
                _options = value.Select(option => char.ToUpper(option[0]) + option.Substring(1));
            }
        }
    }
}
