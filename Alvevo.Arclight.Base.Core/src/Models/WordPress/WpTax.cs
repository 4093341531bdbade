/*
 * A tax class and name with a rate that JSON supplies as a percentage.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpTax
    {
        [JsonProperty("class")]
        public string Class { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Converts the percentage to a fraction, so a rate of 15 gives 0.15.
        /// </summary>
        [JsonIgnore]
        public decimal Rate => RateInPercentage / 100M;

        [JsonProperty("rate")]
        public decimal RateInPercentage { get; set; }
    }
}
