/*
 * Wraps a list of participated stamp programs under the JSON key data.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpConsumerParticipatedStampsContainer
    {
        [JsonProperty("data")]
        public List<WpConsumerParticipatedStamp> Data { get; set; }
    }
}
