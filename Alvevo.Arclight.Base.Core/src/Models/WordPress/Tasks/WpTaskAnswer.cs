/*
 * Groups the answers to one task rule: an optional rule id, the rule's name and its list of answer
 * entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Tasks
{
    public class WpTaskAnswer
    {
        [JsonProperty("task_rule_id")]
        public int? TaskRuleId { get; set; }
        
        [JsonProperty("name")]
        public string Name { get; set; }
        
        [JsonProperty("answers")]
        public IList<WpTaskDataAnswer> Answers { get; set; }
    }
}
