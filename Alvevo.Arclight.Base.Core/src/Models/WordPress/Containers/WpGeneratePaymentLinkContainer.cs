/*
 * Wraps the payment object found under the JSON key payment.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Containers
{
    public class WpGeneratePaymentLinkContainer
    {
        [JsonProperty("payment")]
        public WpPayment Payment { get; set; }
    }
}
