/*
 * Declares coupon operations: reading a coupon's discount type, finding a coupon by code in a
 * list, checking expiry and account or tier validity, and converting between line items and view
 * models.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface ICouponService
    {
        CouponDiscountType GetCouponDiscountType(WpCoupon coupon);
        WpCoupon GetCouponFromList(IList<WpCoupon> coupons, string couponCode);
        /// <summary>
        /// Validation receives the coupon, the coupons already applied, the fetched list and the
        /// customer, and returns a string message.
        /// </summary>
        string GetCouponValidationMessage(WpCoupon coupon, IList<CouponItemViewModel> appliedCouponVms, IList<WpCoupon> fetchedCoupons, WpUser customer);
        WpCouponLineItem ToCouponLineItem(CouponItemViewModel coupon);
        CouponItemViewModel ToCouponItemViewModel(WpCouponLineItem couponLineItem, string currencySymbol, decimal shippingFee);
        bool IsCouponExpired(WpCoupon coupon);
        bool CouponIsValidBasedOnAccountIdAndTier(WpCoupon coupon, WpUser customer);
    }
}
