/*
 * Maps a task nested inside a journey plan, together with its list of questions.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Laravel
{
    public class LvTaskFromJourneyPlan
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("task_rule_id")]
        public int? TaskRuleId { get; set; }

        /// <summary>
        /// This is not read from JSON, where only TaskRuleId arrives, so it stays null until other
        /// code assigns the matching rule.
        /// </summary>
        [JsonIgnore]
        public LvTaskRule TaskRule { get; set; }

        [JsonProperty("questions")]
        public List<LvTaskQuestion> Question { get; set; }
    }
}
