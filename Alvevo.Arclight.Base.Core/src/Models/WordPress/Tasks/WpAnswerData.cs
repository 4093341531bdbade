/*
 * Holds a task answer that combines free text with a list of attached image references, both
 * mapped from JSON.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Tasks
{
    public class WpAnswerData
    {
        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("attachments")]
        public IList<LvReferenceImage> Attachments { get; set; }
    }
}
