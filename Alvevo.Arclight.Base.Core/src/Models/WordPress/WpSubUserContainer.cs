/*
 * Wraps a list of sub-users under the JSON key data.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpSubUserContainer
    {
        [JsonProperty("data")]
        public List<WpSubUser> Data { get; set; }
    }
}
