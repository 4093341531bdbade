/*
 * Link record between a stamp milestone and a coupon. It carries the quantity that
 * WpConsumerStampCoupon.Quantity reads.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpConsumerStampCouponPivot
    {
        [JsonProperty("stamp_milestone_id")]
        public int StampMilestoneId { get; set; }

        [JsonProperty("coupon_id")]
        public int CouponId { get; set; }

        [JsonProperty("quantity")]
        public int Quantity { get; set; }
    }
}
