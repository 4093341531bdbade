/*
 * Records one coupon's effect on a product price. ProductPriceDiscountUnit is the before price
 * minus the after price. The percentage getter returns the coupon's own Amount when its discount
 * type string is "percent_product". Otherwise it expresses the unit discount as a share of the
 * before price, and gives 0 when that price is 0.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Enums;
using System;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.ProductPriceHistory
{
    public class CouponDiscountPriceHistoryModel : BaseProductPriceHistoryModel
    {
		public int CouponSequence { get; set; }

		public CouponItemViewModel CouponItemViewModel { get; set; }

		public decimal ProductPriceAfterCouponDiscount { get; set; }

		public decimal ProductPriceBeforeCouponDiscount { get; set; }

		public decimal? ProductTaxInclusivePriceBeforeCouponDiscount { get; set; }
		
		public decimal ProductPriceDiscountUnit => ProductPriceBeforeCouponDiscount - ProductPriceAfterCouponDiscount;

		public decimal ProductPriceDiscountPercentage
		{
			get
			{
				// Reads CouponItemViewModel.Coupon, so both must be set before this getter runs.
				// Example: a before price of 50 and an after price of 40 give 10 / 50 × 100 = 20.
				if (!CouponItemViewModel.Coupon.DiscountTypeString.Equals("percent_product"))
				{
					if (ProductPriceBeforeCouponDiscount != 0)
					{
						return (ProductPriceDiscountUnit / ProductPriceBeforeCouponDiscount) * 100;
					}

					return 0;
				}
				else
				{
					return CouponItemViewModel.Coupon.Amount;
				}
			}
		}
    }
}
