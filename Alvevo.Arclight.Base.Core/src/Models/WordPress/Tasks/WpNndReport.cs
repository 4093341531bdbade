/*
 * Carries a list of brand nnd entries under the JSON key brands_nnd.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Tasks
{
    public class WpNndReport
    {
        [JsonProperty("brands_nnd")]
        public IList<WpNndBrand> Brands { get; set; }
    }
}
