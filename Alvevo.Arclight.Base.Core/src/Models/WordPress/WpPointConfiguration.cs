/*
 * Point settings read from JSON. A missing or null earn_balance is exposed through EarnBalance as
 * zero, while EarnBalanceValue keeps the null.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpPointConfiguration
    {
        [JsonProperty("tier_multiplier")]
        public decimal TierMultiplier { get; set; }

        [JsonProperty("conversion_rate")]
        public decimal ConversionRate { get; set; }

        public decimal EarnBalance => EarnBalanceValue ?? 0M;

        [JsonProperty("earn_balance")]
        public decimal? EarnBalanceValue { get; set; }
    }
}
