/*
 * Groups three WpSpPaymentFlow entries read from the JSON keys cash, cheque and molpay. A key
 * missing from the JSON leaves its property null.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal
{
    public class WpSpPayment
    {
        [JsonProperty("cash")]
        public WpSpPaymentFlow Cash { get; set; }

        [JsonProperty("cheque")]
        public WpSpPaymentFlow Cheque { get; set; }

        [JsonProperty("molpay")]
        public WpSpPaymentFlow Molpay { get; set; }
    }
}
