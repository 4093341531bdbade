/*
 * Holds two JSON flags for one payment method. They are non-nullable, so a missing key leaves them
 * false.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal
{
    public class WpSpPaymentFlow
    {
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("requires_approval")]
        public bool RequiresApproval { get; set; }
    }
}
