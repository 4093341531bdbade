/*
 * Declares how price history is recorded and read for cart line items and products. Entries can be
 * added by history type, for composite components, variable products, edited prices and coupons,
 * and prior prices, coupon discounts and coupon counts can be read back. Many operations come in
 * two overloads, one taking an ILineItemViewModel and one taking a WpProduct, so callers holding
 * either can reach the same coupon history. Coupon entries can be added, removed, upserted and
 * recalculated, singly or all at once for a line item.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.ProductPriceHistory;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.Services.ProductPriceHistory
{
    public interface IProductPriceHistoryService
    {
        /// <summary>
        /// Records one entry of the given ProductPriceHistoryType for a single line item.
        /// </summary>
        void AddProductPriceHistory(ProductPriceHistoryType productPriceHistoryType, ILineItemViewModel lineItemViewModel);

        void AddProductPriceHistory(IList<CompositeComponentItemViewModel> compositeComponentItems);

        /// <summary>
        /// couponItemViewModel defaults to null, so a caller may record an entry without naming a
        /// coupon.
        /// </summary>
        void AddProductPriceHistory(ILineItemViewModel lineItemViewModel, CouponItemViewModel couponItemViewModel = null);

        /// <summary>
        /// Both flags default to false; a caller passes true to ask for the regular price or for a
        /// tax-inclusive figure.
        /// </summary>
        decimal GetMostPriorProductPrice(ILineItemViewModel lineItemViewModel, bool isRegularPrice = false, bool shouldDisplayPriceInclusiveOfTax = false);

        decimal GetMostPriorProductPrice(WpProduct product, bool isRegularPrice = false, bool shouldDisplayPriceInclusiveOfTax = false);

        void InitializeRequiredProductPriceHistory(ILineItemViewModel lineItemViewModel);

        void AddVariableProductPriceHistory(ILineItemViewModel lineItemViewModel);

        VariableDiscountPriceHistoryModel GetVariableProductPriceHistory(ILineItemViewModel lineItemViewModel);

        void AddCompositeProductPriceHistory(ILineItemViewModel lineItemViewModel);

        void AddCompositeComponentProductPriceHistory(IList<CompositeComponentItemViewModel> compositeComponentItems);

        void AddEditedProductPriceHistory(ILineItemViewModel lineItemViewModel);

        void RemoveEditedProductPriceHistory(ILineItemViewModel lineItemViewModel);

        void AddProductCouponPriceHistory(ILineItemViewModel lineItemViewModel, CouponItemViewModel couponItemViewModel);

        void AddProductCouponPriceHistory(WpProduct product, CouponItemViewModel couponItemViewModel);

        void RemoveProductCouponPriceHistory(ILineItemViewModel lineItemViewModel, CouponItemViewModel couponItemViewModel);

        void RemoveProductCouponPriceHistory(WpProduct product, CouponItemViewModel couponItemViewModel);

        void UpsertCouponDiscount(ILineItemViewModel lineItemViewModel, CouponDiscountPriceHistoryModel couponDiscountPriceHistory);

        void UpsertCouponDiscounts(ILineItemViewModel lineItemViewModel);

        void UpsertLatestCouponDiscount(ILineItemViewModel lineItemViewModel);

        /// <summary>
        /// isExistingCouponCheckRequired defaults to false, so callers must opt in to that check.
        /// </summary>
        void RemoveCouponDiscounts(ILineItemViewModel lineItemViewModel, bool isExistingCouponCheckRequired = false);

        void RemoveCouponDiscount(ILineItemViewModel lineItemViewModel, CouponItemViewModel couponItemViewModel);

        /// <summary>
        /// isUpsertDiscountEnabled defaults to true, so a call with only the line item also upserts
        /// discounts; pass false to turn that off.
        /// </summary>
        void RecalculateCouponPriceHistory(ILineItemViewModel lineItemViewModel, bool isUpsertDiscountEnabled = true);

        void RecalculateCouponPriceHistory(WpProduct product, bool isUpsertDiscountEnabled = true);

        int GetTotalCouponCount(ILineItemViewModel lineItemViewModel);

        int GetTotalCouponCount(WpProduct product);

        CouponDiscount GetCouponDiscount(ILineItemViewModel lineItemViewModel, string couponCode);

        /// <summary>
        /// Looks up by coupon code and returns a plain amount, while GetCouponDiscount returns the
        /// whole CouponDiscount.
        /// </summary>
        decimal GetCouponDiscountAmount(ILineItemViewModel lineItemViewModel, string couponCode);

        List<CouponDiscountPriceHistoryModel> GetExistingCouponPriceHistory(ILineItemViewModel lineItemViewModel);

        List<CouponDiscountPriceHistoryModel> GetExistingCouponPriceHistory(WpProduct product);

        CouponDiscountPriceHistoryModel GetExistingCoupon(ILineItemViewModel lineItemViewModel, string couponCode);

        /// <summary>
        /// excludedCoupons defaults to null, so by default no list of coupons to leave out is
        /// passed.
        /// </summary>
        CouponDiscountPriceHistoryModel GetLatestCoupon(ILineItemViewModel lineItemViewModel, IList<CouponItemViewModel> excludedCoupons = null);
    }
}
