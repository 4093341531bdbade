/*
 * Fulfiller reference carrying only its numeric id from JSON.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpFulfiller
    {
        [JsonProperty("id")]
        public int Id { get; set; }
    }
}
