/*
 * Maps a rule from JSON that holds a name, an optional variation id, an optional product id, a
 * product group and the customers it lists. Both ids are nullable, so either may be absent from
 * the payload.
 */
using System.Collections.Generic;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using Alvevo.SharedLibrary.Utils;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Laravel
{
    public class LvRule
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        
        [JsonProperty("variation_id")]
        public int? VariationId { get; set; }
        
        [JsonProperty("product_id")]
        public int? ProductId { get; set; }

        [JsonProperty("product_group")]
        public string ProductGroup { get; set; }
        
        [JsonProperty("customers")]
        public IList<LvCustomer> Customers { get; set; }
    }
}
