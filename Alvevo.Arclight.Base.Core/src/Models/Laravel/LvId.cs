/*
 * Wraps a single integer read from a JSON object's "id" key.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Laravel
{
    public class LvId
    {
        [JsonProperty("id")]
        public int Id { get; set; }
    }
}
