/*
 * Abstract coupon shape layered on the reward base, mapping code, minimum amount and discount type
 * from JSON. CappedAt and Amount carry no JSON key here; subclasses override Amount to bind it.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public abstract class BaseConsumerCouponItem : BaseConsumerRewardItem
    {
        [JsonProperty("code")]
        public virtual string Code { get; set; }

        [JsonProperty("minimum_amount")]
        public virtual decimal MinimumAmount { get; set; }

        [JsonProperty("discount_type")]
        public virtual string DiscountType { get; set; }

        public virtual decimal CappedAt { get; set; }

        public virtual decimal Amount { get; set; }
    }
}
