/*
 * Wraps a single CustomerError under the JSON key errors.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class CustomerErrorContainer
    {
        [JsonProperty("errors")]
        public CustomerError Errors { get; set; }
    }
}
