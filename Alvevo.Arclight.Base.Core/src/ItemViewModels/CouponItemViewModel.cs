/*
 * Wraps a coupon for display, along with a currency symbol, shipping fees and a deduction amount
 * that are set from outside. The restriction flags are computed on every read from the coupon's
 * product and category id lists and its minimum amount. For that reason the Coupon setter raises a
 * notification for each derived flag. Most flags read Coupon directly, so they need a coupon to
 * have been set.
 */
using System;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
	public class CouponItemViewModel : BaseItemViewModel
	{
		Models.WordPress.WpCoupon coupon_;
		string currencySymbol;
		decimal shippingFees;
		decimal couponDeductionAmount;

		public Models.WordPress.WpCoupon Coupon
		{
			get => coupon_;
			set
			{
				// Notifications go out only when the coupon changes; the derived names are raised
				// first and Coupon last.
				if (Equals(coupon_, value)) return;
				coupon_ = value;
				RaisePropertyChanged(nameof(CouponCode));
				RaisePropertyChanged(nameof(IsAbsoluteCoupon));
				RaisePropertyChanged(nameof(IsOnDocumentLevel));
				RaisePropertyChanged(nameof(CouponHasUsageRestrictions));
				RaisePropertyChanged(nameof(CouponHasAllUsageRestrictions));
				RaisePropertyChanged(nameof(CouponHasInclusionRestrictions));
				RaisePropertyChanged(nameof(CouponHasExclusionRestrictions));
				RaisePropertyChanged(nameof(CouponHasProductsRestrictions));
				RaisePropertyChanged(nameof(CouponHasCategoriesRestrictions));
				RaisePropertyChanged(nameof(CouponHasProductsInclusions));
				RaisePropertyChanged(nameof(CouponHasProductsExclusions));
				RaisePropertyChanged(nameof(CouponHasCategoriesInclusions));
				RaisePropertyChanged(nameof(CouponHasCategoriesExclusions));
				RaisePropertyChanged(nameof(CouponHasMinimumAmountRestrictions));
				RaisePropertyChanged(nameof(Coupon));
			}
		}

		public string CouponCode => Coupon.Code;

		public string CurrencySymbol
		{
			get => currencySymbol;
			set
			{
				if (string.Equals(currencySymbol, value, StringComparison.Ordinal)) return;
				currencySymbol = value;
				RaisePropertyChanged(nameof(CurrencySymbol));
			}
		}

		public decimal ShippingFees
		{
			get => shippingFees;
			set
			{
				if (decimal.Equals(shippingFees, value)) return;
				shippingFees = value;
				RaisePropertyChanged(nameof(ShippingFees));
			}
		}

		public decimal CouponDeductionAmount
		{
			get => couponDeductionAmount;
			set
			{
				if (decimal.Equals(couponDeductionAmount, value)) return;
				couponDeductionAmount = value;
				RaisePropertyChanged(nameof(CouponDeductionAmount));
			}
		}

		/// <summary>
		/// True only when the discount type string is exactly "fixed_cart"; the == comparison is
		/// ordinal and case-sensitive.
		/// </summary>
		public bool IsAbsoluteCoupon => GetIsAbsoluteCoupon();

		/// <summary>
		/// Mirrors IsAbsoluteCoupon, so a fixed-cart coupon is treated as applying at document
		/// level.
		/// </summary>
		public bool IsOnDocumentLevel => IsAbsoluteCoupon;

		/// <summary>
		/// Any one of the four lists being non-empty, or a positive minimum amount, counts. For
		/// example, only ExcludedProductIds = [5] makes this true, while the next flag is false: it
		/// needs all four lists non-empty and ignores the minimum amount.
		/// </summary>
		public bool CouponHasUsageRestrictions => Coupon.ProductIds.Any() || Coupon.ExcludedProductIds.Any() || Coupon.ProductCategoryIds.Any() || Coupon.ExcludedProductCategoryIds.Any() || CouponHasMinimumAmountRestrictions;
		public bool CouponHasAllUsageRestrictions => Coupon.ProductIds.Any() && Coupon.ExcludedProductIds.Any() && Coupon.ProductCategoryIds.Any() && Coupon.ExcludedProductCategoryIds.Any();
		/// <summary>
		/// The inclusion, exclusion, products and categories pairs each need both of their lists
		/// non-empty; the single-list flags below test one list each.
		/// </summary>
		public bool CouponHasInclusionRestrictions => Coupon.ProductIds.Any() && Coupon.ProductCategoryIds.Any();
		public bool CouponHasExclusionRestrictions => Coupon.ExcludedProductIds.Any() && Coupon.ExcludedProductCategoryIds.Any();
		public bool CouponHasProductsRestrictions => Coupon.ProductIds.Any() && Coupon.ExcludedProductIds.Any();
		public bool CouponHasCategoriesRestrictions => Coupon.ProductCategoryIds.Any() && Coupon.ExcludedProductCategoryIds.Any();
		public bool CouponHasProductsInclusions => Coupon.ProductIds.Any();
		public bool CouponHasProductsExclusions => Coupon.ExcludedProductIds.Any();
		public bool CouponHasCategoriesInclusions => Coupon.ProductCategoryIds.Any();
		public bool CouponHasCategoriesExclusions => Coupon.ExcludedProductCategoryIds.Any();
		/// <summary>
		/// A minimum amount of zero or below means there is no restriction.
		/// </summary>
		public bool CouponHasMinimumAmountRestrictions => Coupon.MinimumAmount > 0;

		bool GetIsAbsoluteCoupon()
		{
			if (Coupon.DiscountTypeString == "fixed_cart") return true;
			return false;
		}
	}
}
