/*
 * Holds a coupon code with the line item total before and after that coupon, and derives the
 * discount as their difference: before 50 and after 45 gives 5.
 */
namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Engagement
{
    public class AppliedCoupon
    {
        public string CouponCode { get; set; }
        public decimal LineItemTotalAfterCouponDiscount { get; set; }
        public decimal LineItemTotalBeforeCouponDiscount { get; set; }
        
        public decimal TotalDiscount => LineItemTotalBeforeCouponDiscount - LineItemTotalAfterCouponDiscount;
    }
}
