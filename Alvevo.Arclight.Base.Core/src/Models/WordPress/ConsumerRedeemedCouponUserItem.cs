/*
 * WpUser subtype that adds a phone number, mapped to the JSON "phone" field.
 */
using Newtonsoft.Json;
using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class ConsumerRedeemedCouponUserItem : WpUser
    {
        [JsonProperty("phone")]
        public string UserPhone { get; set; }
    }
}
