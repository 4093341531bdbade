/*
 * A Discount that also carries a coupon view model.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class CouponDiscount : Discount
    {
        public CouponItemViewModel Coupon { get; set; }
    }
}
