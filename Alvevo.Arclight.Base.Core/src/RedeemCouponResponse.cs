using Alvevo.Arclight.Base.Core.Models.WordPress;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core
{
    /// <summary>
    /// Reply to redeeming a coupon with points. On failure it says whether the coupon is fully
    /// redeemed or how many points the customer lacks.
    /// </summary>
    public class RedeemCouponResponse : WpRedeemCoupon
    {
        [JsonProperty("coupon")]
        public WpConsumerCoupon Coupon { get; set; }

        [JsonProperty("is_fully_redeemed")]
        public bool IsFullyRedeemed { get; set; }

        [JsonProperty("insufficient_point")]
        public decimal InsufficientPoint { get; set; }
    }
}
