/*
 * Holds two lists of status strings read from the from and to keys; either list is null when its
 * key is missing.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCloudOrderStatuses
    {
        [JsonProperty("from")] public IList<string> From { get; set; }
        [JsonProperty("to")] public IList<string> To { get; set; }
    }
}
