using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;

namespace Alvevo.Arclight.Base.Core.Services
{
    /// <summary>
    /// Resolves prices, volume tiers, purchase limits and product visibility from trade agreements
    /// for a product, variation and customer context.
    /// </summary>
    public interface ITradeAgreementV2Service
    {
        /// <summary>
        /// Each optional list lets the caller pass data it already loaded, so it is not looked up
        /// again on every call.
        /// </summary>
        IList<WpProductTradeAgreementItem> GetTradeAgreementItems(Supplier supplier, TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, IList<ProductTradeAgreement> allproductTradeAgreements = null, IList<WpProductTradeAgreementItem> allproductTradeAgreementItems = null, IList<TradeAgreementDataType> tradeAgreementDataTypes = null);

        IList<WpProductTradeAgreementItem> GetTradeAgreementItems(IList<TradeAgreementDataType> tradeAgreementDataTypes, TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel);

        WpTradeAgreementPrice GetTradeAgreementPrice(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, IList<WpProductTradeAgreementItem> tradeAgreementItems = null);

        /// <summary>
        /// When returnRegularPriceByDefault is set, the regular price is returned if no agreement
        /// applies.
        /// </summary>
        PriceAndTradeAgreementInfo GetTradeAgreementPriceInfo(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, bool returnRegularPriceByDefault = false);

        /// <summary>
        /// V1 and V2 are separate volume pricing calculations; callers pick one, and the
        /// mixed-group flag widens tier matching across grouped products.
        /// </summary>
        IList<WpProductTableRatePricingItem> GetTradeAgreementVolumePricingsV1(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, bool isMixedGroupCheckedEnabled = false);

        IList<WpProductTableRatePricingItem> GetTradeAgreementVolumePricingsV2(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, bool isMixedGroupCheckedEnabled = false);

        string GetConditionValueUnitString(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, ILineItemViewModel lineItemViewModel = null);

        /// <summary>
        /// Overload for callers that have only the raw limit mode and value instead of a full
        /// dependent-variable model.
        /// </summary>
        string GetConditionValueUnitString(string productTradeAgreementPurchaseLimitMode, decimal productTradeAgreementPurchaseLimitValue, ILineItemViewModel lineItemViewModel = null);

        decimal GetMinimumStockHoldingQuantity(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, decimal enteredStockQuantity);

        bool IsMustSellCategoryVisibility(IList<ProductTradeAgreement> productTradeAgreements, WpUser user);

        IList<int> GetMustSellProductIds(Supplier supplier, WpUser user);

        /// <summary>
        /// Apply geeral line item status calculation and override the new status based on the following:
        ///
        /// 1. If the original line item status is original or adjusted & the adjusted status is not matched, apply adjusted status
        /// 2. If the original line item status is already modified, don't override zero-qty so the line item can stay flagging red/yellow
        ///
        /// - applicationLineItemStatus is to preserve the line item status for no-tradeAgreement
        ///
        /// This method takes into account % Excess which is the % allowance that can be added to the purchased amount before the
        /// sales rep receives a purchase limit warning.
        /// </summary>
        Task<LineItemStatus> CheckAndHandleItemPurchaseStatusAsync(decimal currentPurchasedValue, ILineItemViewModel lineItemViewModel, IList<ILineItemViewModel> allCompositeComponentItems = null);

        /// <summary>
        /// allCompositeComponentItems lets composite components count toward the same limit as
        /// their parent.
        /// </summary>
        bool IsPurchaseLimitExceeded(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, ILineItemViewModel itemViewModel, decimal currentPurchasedValue, IList<ILineItemViewModel> allCompositeComponentItems = null);

        decimal GetCurrentPurchaseLimitValue(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel);

        /// <summary>
        /// currentPurchasedValue, when given, is used instead of the value taken from the line
        /// items.
        /// </summary>
        decimal GetPurchaseLimitForLineItems(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, IList<WpLineItem> lineItems, decimal? currentPurchasedValue = null);

        decimal GetPurchaseLimitForLineItem(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, WpLineItem lineItem, decimal? currentPurchasedValue = null);

        /// <summary>
        /// originalLineItemStatus is passed in so an already flagged status can be kept rather than
        /// reset.
        /// </summary>
        LineItemStatus GetPurchaseLimitStatusForLineItem(ILineItemViewModel lineItem, decimal currentPurchasedValue, LineItemStatus originalLineItemStatus);

        LineItemStatus GetPurchaseLimitStatusForLineItem(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, WpLineItem lineItem, decimal currentPurchasedValue, LineItemStatus originalLineItemStatus);

        WpProductTradeAgreementItem GetProductTradeAgreementPurchaseLimitItem(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel);

        /// <summary>
        /// Hide a product (e.g. on Quick order and product catalog / discovery screens) when you have one or more trade agreements
        /// which have these qualifiers set:
        /// 1) a date range and the current date is outside the date range
        /// 2) specific products only (i.e. not 'all')
        ///
        /// The product can be overridden to appear (or more precisely, not hidden) if:
        /// A) there is another trade agreement which applies to the same product a, or which is for all products
        /// AND that agreement either has no date range or the current date is in the range
        /// B) the product has been added to a trade agreement which has no further restrictions (i.e. is intended to be opened up to all)
        /// or any other trade agreement users (apart from the Supplier Administrator) can view
        /// </summary>
        bool IsProductVisible(Supplier supplier, TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, IList<ProductTradeAgreement> allProductTradeAgreements = null);

        /// <summary>
        /// Null means no agreement sets a minimum price, which is not the same as a minimum of
        /// zero.
        /// </summary>
        decimal? GetTradeAgreementMinimumPrice(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel);

        void AnnotateCartItemRelatedModel(IList<CartItemViewModel> cartItems);

        void AnnotateAdditionalProductTradeAgreementItemInformation(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel);

        /// <summary>
        /// By default every validation type must match; pass false to accept any single match, or
        /// skip the variation id check for product-level agreements.
        /// </summary>
        bool IsTradeAgreementValidationMatched(IList<TradeAgreementValidationType> tradeAgreementValidationTypes, TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, WpProductTradeAgreementItem productTradeAgreementItem, bool isAllMatchingRequired = true, bool skippingVariationIdCheck = false);

        bool IsTradeAgreementDataTypeMatched(IList<TradeAgreementDataType> tradeAgreementDataTypes, WpProductTradeAgreementItem productTradeAgreementItem, bool isAllMatchingRequired = true);

        bool IsTradeAgreementDateEffective(WpProductTradeAgreement tradeAgreement);

        bool IsTradeAgreementDateEffective(WpProductTradeAgreementItem productTradeAgreementItem);

        decimal GetQuantity(IList<CartItemViewModel> cartItems);

        decimal GetVariationQuantityBasedOnConversionRate(WpVariation variation, decimal quantity);

        decimal GetVariationBasePrice(WpVariation variation);

        IList<WpProductTradeAgreementItem> GetTradeAgreementItemsBasedOnDataType(TradeAgreementDataType tradeAgreementDataType, TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel);

        /// <summary>
        /// When several agreement items apply, these pick the winners by priority so only one
        /// agreement drives the price.
        /// </summary>
        IList<WpProductTradeAgreementItem> GetMostPriorityTradeAgreementItems(IList<WpProductTradeAgreementItem> productTradeAgreementItems);

        WpProductTradeAgreementItem GetMostPriorityTradeAgreementItem(IList<WpProductTradeAgreementItem> productTradeAgreementItems);

        /// <summary>
        /// Narrows agreement items to those the given user is allowed to see or use.
        /// </summary>
        IList<WpProductTradeAgreementItem> GetProductTradeAgreementItemsBasedOnUser(WpUser user, IList<WpProductTradeAgreementItem> productTradeAgreementItems);

        WpPriceBookItem ToPriceBookItem(WpProduct product, WpVariation variation, bool isRegularPriceOnly = false);

        WpProductTradeAgreementItem ToProductTradeAgreementItem(WpPriceBookItem priceBookItem);

        TradeAgreementDependentVariableModel ToTradeAgreementDependentVariableModel(ItemViewModels.CatalogItemViewModels.CatalogProductItemViewModel catalogProductItemViewModel);

        TradeAgreementDependentVariableModel ToTradeAgreementDependentVariableModel(ILineItemViewModel lineItemViewModel);

        /// <summary>
        /// Cart lines with different incoterms are treated as separate for pricing and grouping.
        /// </summary>
        bool IsIncotermMatched(CartItemViewModel firstCartItemViewModel, CartItemViewModel secondCartItemViewModel);
    }
}
