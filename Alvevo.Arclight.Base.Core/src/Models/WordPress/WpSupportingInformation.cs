/*
 * Identity and shipping details attached to a tier change request: an IC number, a passport number
 * and a shipping address.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpSupportingInformation
    {
        [JsonProperty("ic_number")]
        public string IcNumber { get; set; }

        [JsonProperty("passport_number")]
        public string PassportNumber { get; set; }

        [JsonProperty("shipping_address")]
        public WpAddress ShippingAddress { get; set; }
    }
}
