/*
 * Wraps one participated stamp program under the JSON key data.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpConsumerParticipatedStampContainer
    {
        [JsonProperty("data")]
        public WpConsumerParticipatedStamp Data { get; set; }
    }
}
