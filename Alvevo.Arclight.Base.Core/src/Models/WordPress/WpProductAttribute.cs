/*
 * Describes one product attribute read from JSON: its id, name, display position, visibility,
 * whether it drives variations, and its list of option strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpProductAttribute
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("position")]
        public int Position { get; set; }

        [JsonProperty("visible")]
        public bool Visible { get; set; }

        /// <summary>
        /// Bound to the JSON field "variation"; the property name differs from the field name.
        /// </summary>
        [JsonProperty("variation")]
        public bool IsVariation { get; set; }

        [JsonProperty("options")]
        public IList<string> Options { get; set; }
    }
}
