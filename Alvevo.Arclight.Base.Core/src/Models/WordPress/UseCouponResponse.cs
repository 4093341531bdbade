/*
 * Redeem response variant whose success depends only on Coupon being non-null.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class UseCouponResponse : RedeemCouponResponse
    {
        [JsonIgnore]
        public override bool IsSuccessful => Coupon != null;
    }
}
