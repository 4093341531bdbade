/*
 * Product-task data that holds a rule id and its line items; TaskType is JSON-ignored, so it is
 * not sent to the server.
 */
using Alvevo.Arclight.Base.Core.Utils;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload
{
    public class LvTaskProductData : ILvTaskData
    {
        [JsonProperty("task_rule_id")] public int TaskRuleId { get; set; }
        [JsonProperty("line_items")] public IList<LvTaskLineItemData> LineItems { get; set; }
        [JsonIgnore] public string TaskType { get; set; }
    }
}
