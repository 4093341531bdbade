/*
 * Runs when an order has coupon lines. It fails if any coupon is not valid for the selected
 * customer's account and tier, as judged by the coupon service.
 */
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.Services.Validators
{
    public class CouponValidator : ITransactionValidator
    {
        private readonly ISessionService _session;
        private readonly ICouponService _coupon;

        public CouponValidator (ISessionService session, 
                                ICouponService coupon)
        {
            _session = session;
            _coupon = coupon;
        }

        public bool ShouldRun(Models.WordPress.WpOrder order, string cartName)
        {
            return order.CouponLineItems.Count > 0;
        }

        public ValidatorResult Validate(Models.WordPress.WpOrder order)
        {
            var user = _session.SelectedCustomer;

            bool isFailed = false;
            var message = string.Empty;

            // Every line is checked rather than stopping at the first failure. Each invalid coupon
            // adds its formatted message on a new line, so two bad codes give two lines.
            foreach (var couponLineItem in order.CouponLineItems)
            {
                if (!_coupon.CouponIsValidBasedOnAccountIdAndTier(couponLineItem.Coupon, user))
                {
                    var msg = string.Format(AppResource.CouponIsInvalid, couponLineItem.Coupon.Code);

                    isFailed = true;

                    message = message == string.Empty ? $"{msg}" : $"{message}\n{msg}";
                }
            }

            return new ValidatorResult(isFailed, message);
        }
    }
}
