/*
 * Models a stamp program milestone and its coupons. It reports whether the milestone carries any
 * coupons and whether every coupon has been fully redeemed.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpMilestone
    {
        [JsonProperty("stamp_program_id")]
        public int StampProgramId { get; set; }

        [JsonProperty("stamp_number")]
        public int StampNumber { get; set; }
        
        [JsonProperty("coupons")]
        public List<WpConsumerStampCoupon> Coupons { get; set; }

        [JsonIgnore]
        public bool IsReward => IsHavingCoupons(this);

        /// <summary>
        /// This getter replaces a null Coupons with an empty list as a side effect. It is false
        /// when there are no coupons, and true only when every coupon reports IsFullyRedeemed.
        /// </summary>
        [JsonIgnore]
        public bool IsFullyRedeemed
        {
            get
            {
                if (Coupons == null)
                {
                    Coupons = new List<WpConsumerStampCoupon>();
                }

                if (Coupons.Count <= 0)
                {
                    return false;
                }

                return !Coupons.Any(i => !i.IsFullyRedeemed);
            }
        }

        /// <summary>
        /// Treats a null milestone as having no coupons, and a null coupon list as an empty one.
        /// </summary>
        private static bool IsHavingCoupons(WpMilestone milestone)
        {
            if (milestone == null)
            {
                return false;
            }

            return (milestone.Coupons ?? new List<WpConsumerStampCoupon>()).Count > 0;
        }
    }
}
