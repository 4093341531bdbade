/*
 * Declares pricing operations on cart line items. These cover requesting and resetting price edits
 * and recomputing unit, grouped, single and composite prices. Price updates work on
 * ILineItemViewModel. Approval checks read either WpLineItem objects or a
 * PriceApprovalStatusModel, such as the one GetPriceApprovalStatus returns for a list of line
 * items.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;

namespace Alvevo.Arclight.Base.Core.ViewModels.Executors
{
    public interface ILineItemPriceExecutor
    {
        Task EditPriceRequestAsync(ILineItemViewModel lineItemViewModel, string cartName, string documentType);

        /// <summary>
        /// Every parameter after the line item is optional. The nullable decimals and the two model
        /// parameters default to null and every flag defaults to false, so a bare call supplies no
        /// fixed price, discount, total quantity or trade agreement data.
        /// </summary>
        void UpdateProductPrice(ILineItemViewModel lineItemViewModel, bool isSelectingCompositeComponent = false, decimal? fixedPrice = null, decimal? discountAmount = null, bool discountOnRegularPrice = false, bool forceUpdate = false, decimal? totalQuantity = null, bool shouldNotUpdateIfPriceEdited = false, PriceAndTradeAgreementInfo priceAndTradeAgreementInfo = null, TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel = null);

        /// <summary>
        /// Takes precomputed totals for the group with the given tag id, together with the trade
        /// agreement price to apply.
        /// </summary>
        void UpdateGroupedProductPrice(ILineItemViewModel lineItemViewModel, int groupTagId, decimal totalQuantity, decimal totalVolume, decimal totalWeight, decimal sumOfTotalPricesBeforeDiscount, decimal totalPricesBeforeDiscount, WpTradeAgreementPrice tradeAgreementPrice);

        void UpdateSingleProductPrice(ILineItemViewModel lineItemViewModel, decimal totalQuantity);

        void UpdateProductPrice(ILineItemViewModel lineItemViewModel, CompositeComponentsParameter parameter);

        /// <summary>
        /// Picks a LineItemStatus from the variation, the edited price, the document type and an
        /// edited-price flag.
        /// </summary>
        LineItemStatus GetStatusForLineItem(WpVariation variation, decimal editedPrice, string documentType, bool isPriceEditedOrTrue, ILineItemViewModel lineItemViewModel);

        void UpdateIsPriceApprovalNeeded(ILineItemViewModel lineItemViewModel, string documentType);

        void ResetPrice(ILineItemViewModel lineItemViewModel);

        void UpdateLineItemPrices(ILineItemViewModel lineItemViewModelToUpdate, ILineItemViewModel lineItemViewModelSource);

        Task ViewPriceHistoryAsync(ILineItemViewModel lineItemViewModel, bool isReadOnly = false, bool isEditPriceEnable = true, bool isPriceHistoryVisible = true, bool isMinimumPriceEnable = true, string cartName = null);

        /// <summary>
        /// Unlike the overload above, this one takes the concrete LineItemViewModel and adds a
        /// canForceViewPrice flag, which defaults to false.
        /// </summary>
        Task ViewPriceHistoryAsync(LineItemViewModel lineItemViewModel, bool isReadOnly = false, bool isEditPriceEnable = true, bool isPriceHistoryVisible = true, bool isMinimumPriceEnable = true, bool canForceViewPrice = false, string cartName = null);

        /// <summary>
        /// Builds a List of discounts from the given ones, chosen using the product's regular price
        /// and unit price.
        /// </summary>
        List<Discount> GetDiscountBasedOnPrice(IList<Discount> discounts, decimal productRegularPrice, decimal productUnitPrice);

        PriceApprovalStatusModel GetPriceApprovalStatus(IList<WpLineItem> lineItems);

        bool IsPricePendingApproval(WpLineItem lineItem);

        /// <summary>
        /// Both this check and the IsPricePendingApproval overload below read an already built
        /// PriceApprovalStatusModel.
        /// </summary>
        bool IsPriceApprovalNotRequired(PriceApprovalStatusModel priceApprovalStatus);

        bool IsPricePendingApproval(PriceApprovalStatusModel priceApprovalStatus);

        /// <summary>
        /// The slug and the display name are separate lookups for the same PriceApprovalStatus
        /// value.
        /// </summary>
        string GetPriceApprovalStatusSlug(PriceApprovalStatus priceApprovalStatus);

        string GetPriceApprovalStatusName(PriceApprovalStatus priceApprovalStatus);
    }
}
