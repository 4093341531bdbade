/*
 * Image variant that binds the inherited small image URL to the source_url_small key.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpConsumerStampCouponImage : WpImage
    {
        [JsonProperty("source_url_small")]
        public override string SmallImageUrl { get; set; }
    }
}
