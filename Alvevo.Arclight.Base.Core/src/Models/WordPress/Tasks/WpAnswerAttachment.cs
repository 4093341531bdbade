/*
 * Carries a task answer's attachments as a list of image references read from the JSON key
 * attachments.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Tasks
{
    public class WpAnswerAttachment
    {
        [JsonProperty("attachments")]
        public IList<LvReferenceImage> Attachments { get; set; }
    }
}
