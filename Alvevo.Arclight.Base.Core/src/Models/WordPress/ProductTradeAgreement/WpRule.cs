/*
 * Pairs one product rule detail with a list of user rule details, read from the JSON keys product
 * and users.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement
{
    public class WpRule
    {
        [JsonProperty("product")]
        public WpRuleDetail Product { get; set; }

        [JsonProperty("users")]
        public IList<WpRuleDetail> Users { get; set; }
    }
}
