/*
 * Holds the same brand list as WpNndReport, but reads it from the JSON key data.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Tasks
{
    public class WpPastNndReport
    {
        [JsonProperty("data")]
        public IList<WpNndBrand> Brands { get; set; }
    }
}
