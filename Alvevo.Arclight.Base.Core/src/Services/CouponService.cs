/*
 * Checks whether a coupon can be applied, given the coupons already applied and the customer, and
 * converts between coupon line items and their view models. GetCouponValidationMessage runs the
 * checks in a fixed order and returns the resource message of the first one that fails. It returns
 * an empty string when every check passes. The date, duplicate, discount-type combination and
 * account/tier checks are separate methods that it calls. GetCouponDiscountType maps the stored
 * type string to the enum that the combination rule uses, and the class keeps no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class CouponService : ICouponService
    {
        /// <summary>
        /// A coupon is expired when today is before its start date or after its expiry date, and a
        /// missing date leaves that side open. With both dates null it is never expired, and
        /// because the expiry test is strictly "before today", a coupon that expires today is still
        /// accepted.
        /// </summary>
        public bool IsCouponExpired(WpCoupon coupon)
        {
            var isExpired = false;

            if (coupon.StartDate != null && coupon.ExpiryDate != null)
                isExpired = coupon.StartDate.Value > DateTime.Today || coupon.ExpiryDate.Value < DateTime.Today;
            else if (coupon.StartDate != null && coupon.ExpiryDate == null)
                isExpired = coupon.StartDate.Value > DateTime.Today;
            else if (coupon.StartDate == null && coupon.ExpiryDate != null)
                isExpired = coupon.ExpiryDate.Value < DateTime.Today;

            return isExpired;
        }

        private bool DoesCouponExistInCouponList(IList<WpCoupon> coupons, string couponCode)
        {
            return coupons.Any(c => c.Code.Equals(couponCode, StringComparison.OrdinalIgnoreCase));
        }

        private bool CanAddThisCouponToAppliedCoupon(WpCoupon coupon, IList<CouponItemViewModel> appliedCoupons)
        {
            // Document-level coupons are filtered out here, so they neither block nor allow a
            // combination.
            var appliedCouponList = appliedCoupons?.Where(i => !i.IsOnDocumentLevel)?.ToList() ?? new List<CouponItemViewModel>();

            if (!appliedCouponList.Any())
                return true;

            var thisCouponDiscountType = GetCouponDiscountType(coupon);
            // Despite the names, the "regular price" flag covers the percent product and percent
            // cart types, while the "sale price" flag covers percent_product_regular_price.
            var anyAppliedCouponWithRegularPrice = appliedCouponList.Any(c => GetCouponDiscountType(c.Coupon) == CouponDiscountType.PercentProduct
                                                                               || GetCouponDiscountType(c.Coupon) == CouponDiscountType.PercentCart);
            var anyAppliedCouponWithSalePrice = appliedCouponList.Any(c => GetCouponDiscountType(c.Coupon) == CouponDiscountType.PercentProductRegularPrice);
            var thisCouponIsRegularPrice = thisCouponDiscountType == CouponDiscountType.PercentProduct;
            var thisCouponIsSalePrice = thisCouponDiscountType == CouponDiscountType.PercentProductRegularPrice;


            // Example: with one applied percent cart coupon, a new fixed cart coupon passes the
            // first clause, but a new percent_product_regular_price coupon fails both clauses. If
            // every applied coupon is fixed cart, neither flag is set and the result is false.
            return (anyAppliedCouponWithRegularPrice && !thisCouponIsSalePrice) ||
                    (anyAppliedCouponWithSalePrice && !thisCouponIsRegularPrice);
        }

        public CouponDiscountType GetCouponDiscountType(WpCoupon coupon)
        {
            // Any unrecognised string, null included, falls through to FixedCart.
            switch (coupon.DiscountTypeString)
            {
                case "percent": return CouponDiscountType.PercentCart;
                case "percent_product": return CouponDiscountType.PercentProduct;
                case "percent_product_regular_price": return CouponDiscountType.PercentProductRegularPrice;
                default: return CouponDiscountType.FixedCart;
            }
        }

        public WpCoupon GetCouponFromList(IList<WpCoupon> coupons, string couponCode)
        {
            // The match is case-insensitive and yields null when no code matches.
            return coupons.FirstOrDefault(c => c.Code.Equals(couponCode, StringComparison.OrdinalIgnoreCase));
        }

        public string GetCouponValidationMessage(
            WpCoupon coupon,
            IList<CouponItemViewModel> appliedCouponVms,
            IList<WpCoupon> fetchedCoupons,
            WpUser customer)
        {
            if (coupon == null)
                return AppResource.CouponInvalidMessage;

            // Once at least one coupon is applied, an individual-use coupon on either side blocks
            // the new one. An individual-use coupon applied first on its own is accepted.
            if (!appliedCouponVms.IsNullOrEmpty())
            {
                if (appliedCouponVms.Any(c => c.Coupon.IsIndividualUse) || coupon.IsIndividualUse)
                    return AppResource.IndividualCouponMessage;
            }

            if (IsCouponExpired(coupon))
                return AppResource.CouponIsExpired;

            var appliedCoupons = appliedCouponVms?.Select(c => c.Coupon).ToList() ?? new List<WpCoupon>();

            // Codes are compared case-insensitively, so "SAVE10" and "save10" count as the same
            // coupon.
            if (DoesCouponExistInCouponList(appliedCoupons, coupon.Code))
                return AppResource.CouponIsAppliedAlready;

            if (!CanAddThisCouponToAppliedCoupon(coupon, appliedCouponVms))
                return AppResource.CannotUseThisCouponWithAppliedCoupons;

            if (!CouponIsValidBasedOnAccountIdAndTier(coupon, customer))
                return AppResource.CouponInvalidMessage;

            // An empty string means every check passed.
            return String.Empty;
        }

        public bool CouponIsValidBasedOnAccountIdAndTier(WpCoupon coupon, WpUser customer)
        {
            // The early return covers only the case where both lists are null. If just one of them
            // is null, it is treated as empty below.
            if (coupon.Tiers == null && coupon.AccountIds == null)
                return true;

            // Both match flags are computed up front. The tier flag intersects the coupon's tier
            // names with the customer's price tags.
            bool isCustomerExistInAllowedAccountIds = coupon.AccountIds != null && coupon.AccountIds
                .ToList()
                .Exists(id => id == customer.Id);

            bool isCustomerInListOfAllowedTiers = coupon.Tiers != null && coupon.Tiers
                .ToList()
                .Select(tier => tier.Name)
                .Intersect(customer.PriceTags)
                .Count() > 0;

            if ((coupon.AccountIds == null || coupon.AccountIds.Count() == 0) &&
                (coupon.Tiers == null || coupon.Tiers.Count() == 0))
            {
                return true;
            }

            // The account rule is checked before the tier rule, so a match against included
            // accounts returns true even if the customer's tier is excluded. Example: AccountIds
            // [5] included, Tiers ["Gold"] excluded, and customer 5 tagged "Gold" gives true.
            if (coupon.AccountIds != null && coupon.AccountIds.Count() > 0)
            {
                if (coupon.IsAccountsExcluded && isCustomerExistInAllowedAccountIds)
                {
                    return false;
                }
                else if (!coupon.IsAccountsExcluded && isCustomerExistInAllowedAccountIds)
                {
                    return true;
                }
            }

            // Fall-through example: AccountIds [5] not excluded, no tiers, and customer 7. Neither
            // block returns, and the final expression gives false.
            if (coupon.Tiers != null && coupon.Tiers.Count() > 0)
            {
                if (coupon.IsTiersExcluded && isCustomerInListOfAllowedTiers)
                {
                    return false;
                }
                else if (!coupon.IsTiersExcluded && isCustomerInListOfAllowedTiers)
                {
                    return true;
                }
            }

            // Reached when the customer matched no rule that applies. Customers who are not
            // excluded are accepted unless an inclusion rule exists that they did not match.
            return (coupon.AccountIds == null || coupon.AccountIds.Count() == 0 || coupon.IsAccountsExcluded) &&
                   (coupon.Tiers == null || coupon.Tiers.Count() == 0 || coupon.IsTiersExcluded);
        }

        public WpCouponLineItem ToCouponLineItem(CouponItemViewModel couponIVm)
        {
            return new WpCouponLineItem
            {
                Amount = couponIVm.CouponDeductionAmount,
                Coupon = couponIVm.Coupon,
                Id = couponIVm.Coupon.Id,
                Code = couponIVm.Coupon.Code
            };
        }

        public CouponItemViewModel ToCouponItemViewModel(WpCouponLineItem couponLineItem, string currencySymbol, decimal shippingFee)
        {
            return new CouponItemViewModel
            {
                Coupon = couponLineItem.Coupon,
                CurrencySymbol = currencySymbol,
                ShippingFees = shippingFee
            };
        }

        public static string GetBarcodeForUsingCoupon(
            ConsumerCouponItem redeemedCoupon, WpUser customer)
        {
            // A missing coupon or customer becomes 0, so coupon log 12 with no customer gives
            // "12,0".
            var couponId = redeemedCoupon?.CouponLogId ?? 0;
            var accountId = customer?.Id ?? 0;

            return $"{couponId},{accountId}";
        }
    }
}
