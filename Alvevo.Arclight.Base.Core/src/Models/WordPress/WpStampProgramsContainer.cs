/*
 * Wraps a list of stamp program items under the JSON "data" key for deserialization.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpStampProgramsContainer
    {
        [JsonProperty("data")]
        public List<StampProgramItem> Data { get; set; }
    }
}
