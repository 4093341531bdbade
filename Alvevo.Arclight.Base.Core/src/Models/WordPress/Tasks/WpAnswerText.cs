/*
 * Wraps a task answer made of text only, under the JSON key text.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Tasks
{
    public class WpAnswerText
    {
        [JsonProperty("text")]
        public string Text { get; set; }
    }
}
