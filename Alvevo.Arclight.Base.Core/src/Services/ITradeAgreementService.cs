/*
 * Declares trade-agreement pricing and rule checks for a supplier and user: finding personalized
 * agreements for a variation, choosing a dynamic price by quantity or by mixed-group totals, and
 * annotating products with extra information and purchase limits. It also judges line items
 * against purchase limit rules and covers must-sell products and incoterm-based validation for
 * carts and line items. The three dynamic-price methods take an optional
 * TradeAgreementValidationModel defaulting to null and an isTradeAgreementValidationBypassed flag
 * defaulting to false.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface ITradeAgreementService
    {
        /// <summary>
        /// allProductTradeAgreements defaults to null, so a caller already holding the full list
        /// can pass it in.
        /// </summary>
        IEnumerable<PersonalizedProduct> GetTradeAgreementPricingsBasedOnVariationAndUser(
            Supplier supplier,
            WpVariation variation,
            WpProduct product,
            WpUser user,
            IList<ProductTradeAgreement> allProductTradeAgreements = null);

        /// <summary>
        /// Its optional price list uses PersonalizedProduct, the element type returned by
        /// GetTradeAgreementPricingsBasedOnVariationAndUser.
        /// </summary>
        WpTradeAgreementPrice GetDynamicTradeAgreementPrice(
            WpProduct product,
            WpVariation variation,
            decimal quantity,
            IList<PersonalizedProduct> tradeAgreementPrices = null,
            TradeAgreementValidationModel tradeAgreementValidationModel = null,
            bool isTradeAgreementValidationBypassed = false);
        /// <summary>
        /// Returns the same element type it takes, filtered by variation, condition mode, quantity
        /// and an optional tag id, so results can be filtered again.
        /// </summary>
        IEnumerable<WpTradeAgreementPrice> FilterTradeAgreementPricingsBasedOnGivenConditions(IEnumerable<WpTradeAgreementPrice> tradeAgreementPricings,
            WpVariation variation,
            string conditionMode,
            decimal quantity,
            int? tagId = null);

        /// <summary>
        /// totalQuantity is required, while volume, weight and both prices before discount default
        /// to zero; getNextValidPriceIfNotFound defaults to true.
        /// </summary>
        WpTradeAgreementPrice GetDynamicMixedGroupTradeAgreementPrice(
            Supplier supplier,
            IList<PersonalizedProduct> tradeAgreementPricings,
            decimal totalQuantity,
            decimal totalVolume = default,
            decimal totalWeight = default,
            decimal totalPricesBeforeDiscount = default,
            decimal pricesBeforeDiscount = default,
            bool getNextValidPriceIfNotFound = true,
            TradeAgreementValidationModel tradeAgreementValidationModel = null,
            bool isTradeAgreementValidationBypassed = false);

        /// <summary>
        /// Unlike the mixed-group variant, every total here is required, along with a group tag id,
        /// a condition mode and value, and the original price.
        /// </summary>
        WpTradeAgreementPrice GetDynamicPriceBasedOnGroupTagIdAndConditions(WpProduct product, int groupTagId,
            string conditionMode,
            decimal conditionValue,
            decimal totalQuantity,
            decimal totalVolume,
            decimal totalWeight,
            decimal sumOfTotalPricesBeforeDiscount,
            decimal originalPrice,
            TradeAgreementValidationModel tradeAgreementValidationModel = null,
            bool isTradeAgreementValidationBypassed = false);

        IEnumerable<int> GetAllMixedGroupTagsForProduct(WpProduct product);
        IEnumerable<int> GetMixedGroupTagIds(Supplier supplier, WpUser user);

        /// <summary>
        /// Takes group tag ids of the type GetMixedGroupTagIds and GetAllMixedGroupTagsForProduct
        /// return, and yields PersonalizedProduct pricings of the kind
        /// GetDynamicMixedGroupTradeAgreementPrice accepts.
        /// </summary>
        IList<PersonalizedProduct> GetMixedGroupProductTradeAgreementPricings(
            Supplier supplier,
            IEnumerable<int> groupTagId,
            WpUser user);

        /// <summary>
        /// Returns nothing, so any annotation is written onto the product passed in.
        /// </summary>
        void AnnotateAdditionalProductInformation(Supplier supplier,
            WpProduct product,
            WpUser user);

        /// <summary>
        /// Same shape as the single-product annotation, but for a batch of products sharing one
        /// supplier and user.
        /// </summary>
        void AnnotateProductsPurchasedLimits(Supplier supplier, WpUser user,
            IEnumerable<WpProduct> products);

        IList<int> GetMustSellProductIds(Supplier supplier, WpUser user);

        /// <summary>
        /// Its result matches the currentPurchasedValue parameter taken by the limit checks below.
        /// </summary>
        decimal GetCurrentPurchasedValue(WpProduct product, int variationId);

        /// <summary>
        /// The rule parameter has the type GetAppliedPurchaseLimitRule returns;
        /// allCompositeComponentItems is optional and defaults to null.
        /// </summary>
        bool IsExceedPurchaseLimitRule(decimal currentPurchasedValue,
            PersonalizedProduct appliedPurchaseLimitRule,
            ILineItemViewModel itemViewModel,
            IList<ILineItemViewModel> allCompositeComponentItems = null);

        PersonalizedProduct GetAppliedPurchaseLimitRule(WpProduct product, int variationId);
        decimal GetMinimumStockHoldingQuantity(WpProduct product, int variationId, decimal enteredStockQuantity);

        Enums.LineItemStatus GetPurchaseStatusForLineItem(decimal currentPurchasedValue,
            ILineItemViewModel itemViewModel,
            Enums.LineItemStatus originalLineItemStatus);
        
        /// <summary>
        /// Takes raw quantity, weight, volume and regular price in place of a line item view model,
        /// with the limit rule passed in explicitly.
        /// </summary>
        Enums.LineItemStatus GetPurchaseStatusForLineItem(decimal currentPurchasedValue,
            decimal quantity,
            decimal weight,
            decimal volume,
            decimal productRegularPriceBeforeDiscount,
            PersonalizedProduct purchaseLimitRule,
            Enums.LineItemStatus originalLineItemStatus);

        /// <summary>
        /// Async variant returning the status; it takes the same optional composite component list
        /// as IsExceedPurchaseLimitRule.
        /// </summary>
        System.Threading.Tasks.Task<Enums.LineItemStatus> CheckAndHandleItemPurchaseStatusAsync(decimal currentPurchasedValue,
            ILineItemViewModel itemViewModel,
            IList<ILineItemViewModel> allCompositeComponentItems = null);
        
        bool IsVariationPartOfMixedGroup(WpProduct product, int variationId);

        string GetConditionValueUnitString(decimal minimumConditionValue,
            string conditionMode,
            string attributeOption,
            string dimensionUnit,
            string weightUnit,
            string currencySymbol);

        /// <summary>
        /// Three overloads decide the check from nothing, from a validation model, or from a cart
        /// document type string.
        /// </summary>
        bool IsTradeAgreementValidationEnabled();
        bool IsTradeAgreementValidationEnabled(TradeAgreementValidationModel tradeAgreementValidationModel);
        bool IsTradeAgreementValidationEnabled(string cartDocumentType);

        /// <summary>
        /// Builds a validation model from the catalog view model passed as boCatalogViewModel.
        /// </summary>
        TradeAgreementValidationModel GetTradeAgreementValidationModel(
            PellaDexCatalogViewModel boCatalogViewModel);

        void AnnotateIncotermSelectionBarFromAddress(IncotermSelectionBarViewModel incotermSelectionBar, WpAddress address);

        /// <summary>
        /// The upsert family takes incoterm type, from and to as strings; the line-item overloads
        /// add a cart name and document type, and two of them omit the incoterm strings.
        /// </summary>
        void UpsertTradeAgreementIncotermValidation(
            string selectedIncotermType, string selectedIncotermFrom, string selectedIncotermTo);

        void UpsertTradeAgreementIncotermValidationForLineItem(
            CartLineItem cartLineItem, string cartName, string cartDocumentType,
            string selectedIncotermType, string selectedIncotermFrom, string selectedIncotermTo);

        void UpsertTradeAgreementIncotermValidationForLineItem(
            CartLineItem cartLineItem, string cartName, string cartDocumentType);

        void UpsertTradeAgreementIncotermValidationForLineItem(
            CartItemViewModel cartItemViewModel, string cartName, string cartDocumentType);

        /// <summary>
        /// documentLevelIncoterm defaults to null; the cart and one line item must be given.
        /// </summary>
        TradeAgreementValidationModel GetDefaultTradeAgreementValidationIncoterm(
            CartViewModel cartViewModel, CartLineItem cartLineItem, IncotermModel documentLevelIncoterm = null);

        /// <summary>
        /// Takes the full list, the selected item and the document type and returns a filtered list
        /// of the same type.
        /// </summary>
        List<CartItemViewModel> GetCartItemViewModelFilteredByIncoterm(
            List<CartItemViewModel> cartItemViewModels, CartItemViewModel selectedCartItem, string cartDocumentType);
    }
}
