/*
 * Maps three JSON lists of status slug strings, keyed direct, rep and inventory; an absent key
 * leaves its list null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCloudAppStatusSlugs
    {
        [JsonProperty("direct")]
        public IList<string> Direct { get; set; }

        [JsonProperty("rep")]
        public IList<string> Rep { get; set; }

        [JsonProperty("inventory")]
        public IList<string> Inventory { get; set; }
    }
}
