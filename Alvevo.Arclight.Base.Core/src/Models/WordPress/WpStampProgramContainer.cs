/*
 * Wraps one stamp program item under the JSON "data" key for deserialization.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpStampProgramContainer
    {
        [JsonProperty("data")]
        public StampProgramItem Data { get; set; }
    }
}
