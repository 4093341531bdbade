/*
 * Holds the list of payment methods; the list is null, not empty, when its key is missing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCloudPayment
    {
        [JsonProperty("payment_methods")] public IList<WpCloudPaymentMethod> PaymentMethods { get; set; }
    }
}
