/*
 * A single dropdown choice for a task question, read from the JSON option field.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Laravel
{
    public class LvTaskQuestionOption
    {
        [JsonProperty("option")]
        public string Option { get; set; }
    }
}
