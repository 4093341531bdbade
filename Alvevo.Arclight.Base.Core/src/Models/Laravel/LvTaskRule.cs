/*
 * Task rule read from JSON: the server id is exposed as TaskRuleId, along with a type, a name and
 * its list of LvRule entries.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.Laravel
{
    public class LvTaskRule
    {
        [JsonProperty("id")] public int TaskRuleId { get; set; }
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("rules")] public IList<LvRule> Rules { get; set; }
    }
}
