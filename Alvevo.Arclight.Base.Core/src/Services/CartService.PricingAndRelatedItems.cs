/*
 * Keeps cart line view models in step with stock, purchase limits, trade-agreement prices and
 * product visibility. Stock figures come from the product-integrity service for the line's branch,
 * and the backorder rule depends on the document type and the user's van-sales role.
 * Purchase-limit status and prices come from the trade-agreement service and are written back onto
 * the view model and, where set here, its CartLineItem. The price helpers skip package parents and
 * price-edited lines, unless the custom-discount setting allows such lines to be repriced. Smaller
 * helpers sum incoterm-matched quantities across lines and filter a line's related cart items by
 * relationship and volume-pricing type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.Models;
using MvvmCross.ViewModels;
using Syncfusion.Data.Extensions;

namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class CartService : ICartService
    {
        /// <summary>
        /// Works out the stock figures for one cart line and stores them on the view model as
        /// ProductStockQuantity and ProductStockQuantityItemViewModel. When cartDetails is null,
        /// the document type is looked up from the cart name instead.
        /// </summary>
        public void UpdateCartItemProductStockQuantity(
            CartItemViewModel cartItemViewModel,
            WpUser currentUser,
            Cart cartDetails = null
        )
        {
            var selectedCustomer = _session.SelectedCustomer;
            var cartName = cartItemViewModel.CartName;
            var cartItem = cartItemViewModel.CartLineItem;
            var product = cartItemViewModel.Product;
            var selectedVariation = cartItemViewModel.SelectedVariation;
            var branchId = cartItemViewModel.BranchId;
            var isDocumentTransfer =
                cartName.Equals("DocumentTransfer", StringComparison.OrdinalIgnoreCase);
            var isEditMode = cartItemViewModel.IsEditMode;
            var productBackordersAllowedOverwrite = _settings.CloudSettings.SettingsCatalog.VanSalesBackordersAllowedOverwrite;
            var shareBranchIdsInventoryDuringOrdering = _settings.CloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering;

            var productStockQuantityItemViewModel = cartItemViewModel.ProductStockQuantityItemViewModel;
            var productStockQuantityModel = cartItemViewModel.ProductStockQuantityModel;
            var productStockQuantity = cartItemViewModel.ProductStockQuantity;

            // With no selected customer the method returns before the write-back at the end, so
            // the cart item's stock fields keep their previous values.
            if (selectedCustomer == null)
            {
                productStockQuantityItemViewModel = null;
                return;
            }

            // Because && binds tighter than ?:, the overwrite applies only when the document is an
            // Invoice and the user is a van sales rep. Otherwise the value is null, and its
            // HasValue is later passed to the stock view model to say whether an overwrite was
            // used.
            var productBackorderAllowedOverwrite = (cartDetails == null
                ? GetCartDocumentType(cartName) == "Invoice"
                : cartDetails.DocumentType == "Invoice") &&
                currentUser.IsVanSalesRep
                    ? productBackordersAllowedOverwrite
                    : null;

            // Variable products and composite children are stocked per variation, so the selected
            // variation is looked up rather than the parent product.
            if (product.IsVariable || product.IsCompositeChild)
            {
                productStockQuantityModel = _productIntegrity.GetSellableAndPhysicalStockQuantityBasedOnBranchId(
                    selectedVariation,
                    branchId,
                    shareBranchIdsInventoryDuringOrdering
                );

                // In edit mode the quantity the line held before editing is counted as available
                // again. For example, sellable 10 plus unedited 3 gives 13, so the line can keep
                // its own quantity.
                productStockQuantityModel.SellableStockQuantity =
                    isEditMode ?
                        productStockQuantityModel.SellableStockQuantity + cartItem.UneditedQuantity :
                        productStockQuantityModel.SellableStockQuantity;

                productStockQuantity = productStockQuantityModel.StockQuantity;

                // The overwrite wins when present, then the variation's own backorder flag, then
                // false. True and false sit where the simple-product branch passes ManageStock and
                // InStock.
                productStockQuantityItemViewModel = new StockQuantityItemViewModel(
                    productStockQuantityModel,
                    productBackorderAllowedOverwrite ?? selectedVariation?.BackordersAllowed ?? false,
                    true,
                    false,
                    productBackorderAllowedOverwrite.HasValue,
                    _session,
                    _settings
                );
            }
            else
            {
                // Products that do not manage stock get an all-zero model and are not queried by
                // branch.
                productStockQuantityModel = product.ManageStock
                    ? _productIntegrity.GetSellableAndPhysicalStockQuantityBasedOnBranchId(
                        product,
                        branchId,
                        shareBranchIdsInventoryDuringOrdering
                    )
                    : new StockQuantityModel(0, 0, 0);

                productStockQuantityModel.SellableStockQuantity =
                    isEditMode ?
                        productStockQuantityModel.SellableStockQuantity + cartItem.UneditedQuantity :
                        productStockQuantityModel.SellableStockQuantity;

                productStockQuantity = productStockQuantityModel.StockQuantity;

                productStockQuantityItemViewModel = new StockQuantityItemViewModel(
                    productStockQuantityModel,
                    productBackorderAllowedOverwrite ?? product.BackordersAllowed,
                    product.ManageStock,
                    product.InStock,
                    productBackorderAllowedOverwrite.HasValue,
                    _session,
                    _settings
                );
            }

            // Both results are written back only here, after one of the two branches has built
            // them.
            cartItemViewModel.ProductStockQuantity = productStockQuantity;
            cartItemViewModel.ProductStockQuantityItemViewModel = productStockQuantityItemViewModel;
        }

        /// <summary>
        /// Sets a line's purchase-limit status from its trade agreement. The value counted against
        /// the limit is the amount already purchased, reported by the trade-agreement service, plus
        /// what similar lines in the same cart hold. The line's own CartItemId is passed to that
        /// cart lookup.
        /// </summary>
        public void UpdateCartItemPurchaseLimitStatus(CartItemViewModel cartItemViewModel)
        {
            string cartName = cartItemViewModel.CartName;
            TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel = _tradeAgreementV2Service.ToTradeAgreementDependentVariableModel(cartItemViewModel);
            WpProductTradeAgreementItem purchaseLimitItem = _tradeAgreementV2Service.GetProductTradeAgreementPurchaseLimitItem(tradeAgreementDependentVariableModel);

            // With no purchase-limit agreement for the line, nothing changes, not even the status
            // label.
            if (purchaseLimitItem == null)
            {
                return;
            }

            string purchaseLimitMode = purchaseLimitItem.TradeAgreementData.PurchaseLimitMode;
            decimal currentPurchasedValue = GetSimilarProductInCartCurrentPurchasedValue(
                cartItemViewModel.Product.Id,
                cartItemViewModel.ProductSelectedAttributeOption,
                cartName,
                purchaseLimitMode,
                cartItemViewModel.CartItemId
            );
            // Example: similar lines worth 4 plus an earlier purchased value of 6 gives 10, which
            // is passed on to decide the status.
            currentPurchasedValue += _tradeAgreementV2Service.GetCurrentPurchaseLimitValue(tradeAgreementDependentVariableModel);

            LineItemStatus status = _tradeAgreementV2Service.GetPurchaseLimitStatusForLineItem(
                cartItemViewModel,
                currentPurchasedValue,
                cartItemViewModel.Status
            );

            // A line that needs price approval keeps its status unless that status is still
            // Default, so a price-approval state is not replaced by the purchase-limit result.
            if (!cartItemViewModel.IsPriceApprovalNeeded || cartItemViewModel.Status == LineItemStatus.Default)
            {
                cartItemViewModel.Status = status;
                cartItemViewModel.CartLineItem.Status = status;
                cartItemViewModel.IsPurchaseLimitApprovalNeeded = status == LineItemStatus.PendingApproval;
                cartItemViewModel.CartLineItem.IsPurchaseLimitApprovalNeeded = status == LineItemStatus.PendingApproval;
            }

            // The label is refreshed every time past the early return, even when the status was
            // left as it was.
            cartItemViewModel.CartItemStatusLabel = cartItemViewModel.CartLineItem.GetStatusString();
        }

        /// <summary>
        /// Reprices one line from its trade agreement and returns it, or returns null when the line
        /// is skipped. The optional quantity replaces the line's quantity only for the price
        /// lookup.
        /// </summary>
        private CartItemViewModel GetUpdatedCartItem(CartItemViewModel cartItemViewModel, decimal? quantity = null)
        {
            // Package parents are not priced here, so null tells the caller nothing was updated.
            if (cartItemViewModel.IsPackageParent)
            {
                return null;
            }

            // A price-edited line is repriced only when the custom-discount setting allows it;
            // otherwise the manual price is left alone.
            bool isPriceEditedUpdatable = GetIsPriceEditedUpdatableBasedOnCustomDiscount(cartItemViewModel);

            if (cartItemViewModel.IsPriceEdited && !isPriceEditedUpdatable)
            {
                return null;
            }

            var oldQuantity = cartItemViewModel.Quantity;
            var newQuantity = quantity ?? cartItemViewModel.Quantity;
            var specificProductTradeAgreementItem = cartItemViewModel.CartItemRelatedModel.SpecificProductTradeAgreementItem;

            var tradeAgreementDependentVariableModel = _tradeAgreementV2Service.ToTradeAgreementDependentVariableModel(cartItemViewModel);
            tradeAgreementDependentVariableModel.Quantity = newQuantity;
            tradeAgreementDependentVariableModel.SpecificProductTradeAgreementItem = specificProductTradeAgreementItem;

            // With this setting on, a passed quantity marks the call as coming from a non-base
            // unit-of-measure product. Cross-line agreements are prioritised only when that
            // quantity grows: old 5, new 8 sets both flags; a null quantity clears both.
            if (_settings.CloudSettings?.Site?.TradeAgreement?.IsNonBaseUomHandled == true)
            {
                bool isQuantityTriggeredFromNonBaseUomProduct = quantity != null;
                tradeAgreementDependentVariableModel.IsNonBaseUomHandled = isQuantityTriggeredFromNonBaseUomProduct;
                tradeAgreementDependentVariableModel.IsCrossLineItemTradeAgreementPrioritized = isQuantityTriggeredFromNonBaseUomProduct && quantity > oldQuantity;
            }

            var priceInfo = _tradeAgreementV2Service.GetTradeAgreementPriceInfo(tradeAgreementDependentVariableModel);

            // Price-edited lines that may be updated keep their custom discount applied to the new
            // price; all other lines take the agreement price directly.
            if (isPriceEditedUpdatable)
            {
                _productIntegrity.AnnotateLineItemPriceBasedOnCustomDiscount(cartItemViewModel, priceInfo);
            }
            else
            {
                _productIntegrity.AnnotateLineItemPrice(cartItemViewModel, priceInfo);
            }

            return cartItemViewModel;
        }

        /// <summary>
        /// Refreshes the related-item data for all lines first, because pricing reads each line's
        /// CartItemRelatedModel. It then delegates to the three-argument overload, passing the
        /// inclusion flag and null.
        /// </summary>
        public void UpdateProductPrice(
            CartItemViewModel cartItemViewModel,
            IList<CartItemViewModel> allCartItems,
            IList<string> relatedUpdatedCartItemIds = null,
            bool isCurrentCartItemIncluded = true
        )
        {
            _tradeAgreementV2Service.AnnotateCartItemRelatedModel(allCartItems);
            UpdateProductPrice(cartItemViewModel, isCurrentCartItemIncluded, null);
        }

        /// <summary>
        /// Same repricing as GetUpdatedCartItem, without the non-base unit-of-measure flags and
        /// without returning the line. Afterwards it pushes the view model's values into its
        /// CartLineItem.
        /// </summary>
        private void UpdatedProductPrice(CartItemViewModel cartItemViewModel, decimal? quantity = null)
        {
            if (cartItemViewModel.IsPackageParent)
            {
                return;
            }

            bool isPriceEditedUpdatable = GetIsPriceEditedUpdatableBasedOnCustomDiscount(cartItemViewModel);

            if (cartItemViewModel.IsPriceEdited && !isPriceEditedUpdatable)
            {
                return;
            }

            var newQuantity = quantity ?? cartItemViewModel.Quantity;
            var specificProductTradeAgreementItem = cartItemViewModel.CartItemRelatedModel.SpecificProductTradeAgreementItem;

            var tradeAgreementDependentVariableModel = _tradeAgreementV2Service.ToTradeAgreementDependentVariableModel(cartItemViewModel);
            tradeAgreementDependentVariableModel.Quantity = newQuantity;
            tradeAgreementDependentVariableModel.SpecificProductTradeAgreementItem = specificProductTradeAgreementItem;

            var priceInfo = _tradeAgreementV2Service.GetTradeAgreementPriceInfo(tradeAgreementDependentVariableModel);

            if (isPriceEditedUpdatable)
            {
                _productIntegrity.AnnotateLineItemPriceBasedOnCustomDiscount(cartItemViewModel, priceInfo);
            }
            else
            {
                _productIntegrity.AnnotateLineItemPrice(cartItemViewModel, priceInfo);
            }

            // For consistency
            cartItemViewModel.UpdateCartLineItem();
        }

        /// <summary>
        /// Sums this line's quantity with every other line whose incoterm matches it. Example: own
        /// 2, a matching line of 3 and a non-matching line of 4 gives 5.
        /// </summary>
        private decimal GetTotalMatchingQuantityBasedOnIncoterm(
            IList<CartItemViewModel> relatedCartItemViewModels,
            CartItemViewModel currentCartItemViewModel
        )
        {
            var currentCartItemId = currentCartItemViewModel.CartItemId;
            var summedQuantity = currentCartItemViewModel.Quantity;

            foreach (var imd in relatedCartItemViewModels)
            {
                var cartItemId = imd.CartItemId;

                // Skipping the current line's own ID keeps its quantity from being counted twice
                // if it also appears in the list.
                if (currentCartItemId == cartItemId ||
                    !_tradeAgreementV2Service.IsIncotermMatched(currentCartItemViewModel, imd)
                )
                {
                    continue;
                }

                summedQuantity += imd.Quantity;
            }

            return summedQuantity;
        }

        /// <summary>
        /// Like GetTotalMatchingQuantityBasedOnIncoterm, but each quantity, the current line's
        /// included, is first converted by its variation's conversion rate. This lets lines in
        /// different units be added together.
        /// </summary>
        private decimal GetTotalMatchingQuantityBasedOnIncotermV2(
            IList<CartItemViewModel> relatedCartItemViewModels,
            CartItemViewModel currentCartItemViewModel
        )
        {
            var currentCartItemId = currentCartItemViewModel.CartItemId;
            var currentCartItemVariation = currentCartItemViewModel.SelectedVariation;
            var currentCartItemQuantity = currentCartItemViewModel.Quantity;
            var summedQuantity = GetVariationQuantityBasedOnConversionRate(currentCartItemVariation, currentCartItemQuantity);

            foreach (var imd in relatedCartItemViewModels)
            {
                var cartItemId = imd.CartItemId;

                if (currentCartItemId == cartItemId ||
                    !_tradeAgreementV2Service.IsIncotermMatched(currentCartItemViewModel, imd)
                )
                {
                    continue;
                }

                var otherCartItemVariation = imd.SelectedVariation;
                var otherCartItemQuantity = imd.Quantity;
                var otherCartItemQuantityBasedOnVariation = GetVariationQuantityBasedOnConversionRate(otherCartItemVariation, otherCartItemQuantity);

                summedQuantity += otherCartItemQuantityBasedOnVariation;
            }

            return summedQuantity;
        }

        /// <summary>
        /// Thin wrapper that hands the conversion to the trade-agreement service.
        /// </summary>
        private decimal GetVariationQuantityBasedOnConversionRate(
            WpVariation variation,
            decimal quantity
        )
        {
            return _tradeAgreementV2Service.GetVariationQuantityBasedOnConversionRate(variation, quantity);
        }

        /// <summary>
        /// Chooses which related items count toward volume pricing for this line. Items at the
        /// line's own index are always kept. Other items are kept only if they are MixedSku when
        /// the line belongs to a mixed-SKU group, or SimilarSku when multiple same-SKU agreements
        /// are enabled. If neither applies, only the line's own entries remain.
        /// </summary>
        private IList<CartItemRelatedItemModel> GetFilteredRelatedVolumePricingCartItems(
            CartItemViewModel currentCartItemViewModel,
            IList<CartItemRelatedItemModel> cartItemRelatedItems
        )
        {
            bool isMultipleSameSKUTradeAgreementAllowed =
                _settings?.CloudSettings?.SettingsCart?.EnableMultipleSameSKUTradeAgreement == true;
            bool isPartOfMixedSkuGroup = currentCartItemViewModel.IsPartOfMixedSkuGroup;
            int indexNumber = currentCartItemViewModel.IndexNumber;

            var filteredRelatedItems = new List<CartItemRelatedItemModel>();
            foreach (var relatedItem in cartItemRelatedItems)
            {
                if (relatedItem.CartItemIndex == indexNumber)
                {
                    filteredRelatedItems.Add(relatedItem);
                    continue;
                }

                var currentVolumePricingType = relatedItem.TradeAgreementVolumePricingType;
                // Mixed-SKU membership is checked first, so for such lines the same-SKU setting is
                // never consulted.
                if (isPartOfMixedSkuGroup)
                {
                    if (currentVolumePricingType == TradeAgreementVolumePricingType.MixedSku)
                    {
                        filteredRelatedItems.Add(relatedItem);
                    }
                }
                else if (isMultipleSameSKUTradeAgreementAllowed)
                {
                    if (currentVolumePricingType == TradeAgreementVolumePricingType.SimilarSku)
                    {
                        filteredRelatedItems.Add(relatedItem);
                    }
                }
            }

            return filteredRelatedItems;
        }

        /// <summary>
        /// Returns the line's related items whose relationship matches any of the given types,
        /// using the any-match mode of IsCartItemRelationshipTypesMatched.
        /// </summary>
        private IList<CartItemRelatedItemModel> GetRelatedCartItems(
            IList<CartItemRelationshipType> cartItemRelationshipTypes,
            CartItemViewModel cartItemViewModel
        )
        {
            var relatedItems = new List<CartItemRelatedItemModel>();
            var cartItemRelatedItems = cartItemViewModel.CartItemRelatedModel.RelatedCartItems;

            // A null or empty related list gives a new empty list, so callers never get null.
            if (cartItemRelatedItems.IsNullOrEmpty())
            {
                return new List<CartItemRelatedItemModel>();
            }

            foreach (var item in cartItemRelatedItems)
            {
                if (IsCartItemRelationshipTypesMatched(cartItemRelationshipTypes, item, false))
                {
                    relatedItems.Add(item);
                }
            }

            return relatedItems;
        }

        /// <summary>
        /// With isAllMatchingRequired true, every type must match (AND); with false, one match is
        /// enough (OR). An empty type list returns the flag itself: true in AND mode, false in OR
        /// mode.
        /// </summary>
        private bool IsCartItemRelationshipTypesMatched(
            IList<CartItemRelationshipType> cartItemRelationshipTypes,
            CartItemRelatedItemModel cartItemRelatedItemModel,
            bool isAllMatchingRequired = true
        )
        {

            foreach (var cartItemRelationshipType in cartItemRelationshipTypes)
            {
                var isMatched = IsCartItemRelationshipTypeMatched(cartItemRelationshipType, cartItemRelatedItemModel);
                if (isAllMatchingRequired && !isMatched)
                {
                    return false;
                }
                else if (!isAllMatchingRequired && isMatched)
                {
                    return true;
                }
            }

            return isAllMatchingRequired;
        }

        /// <summary>
        /// Only VolumePricing and ExcludedVolumePricing can match; any other requested type returns
        /// false.
        /// </summary>
        private bool IsCartItemRelationshipTypeMatched(
            CartItemRelationshipType cartItemRelationshipTypes,
            CartItemRelatedItemModel cartItemRelatedItemModel
        )
        {
            var actualRelationshipType = cartItemRelatedItemModel.CartItemRelationshipType;
            switch (cartItemRelationshipTypes)
            {
                case CartItemRelationshipType.VolumePricing:
                    return actualRelationshipType == CartItemRelationshipType.VolumePricing;
                case CartItemRelationshipType.ExcludedVolumePricing:
                    return actualRelationshipType == CartItemRelationshipType.ExcludedVolumePricing;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True only when the line's price was edited and the custom-discount setting allows such
        /// prices to be recalculated.
        /// </summary>
        private bool GetIsPriceEditedUpdatableBasedOnCustomDiscount(CartItemViewModel cartItemViewModel)
        {
            if (!cartItemViewModel.IsPriceEdited)
            {
                return false;
            }

            if (!_settings.CloudSettings.SettingsDocument.CustomDiscount.IsPriceEditedUpdatableBasedOnCustomDiscount)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Marks a cart line as hidden when its ProductId or its Product's Id appears in the list.
        /// Otherwise the flag is cleared, which resets a flag set on an earlier pass.
        /// </summary>
        public void AnnotateCartItemProductVisibility(
            CartLineItem cartItem,
            IList<int> notVisibleProductIds
        )
        {
            if (!notVisibleProductIds.IsNullOrEmpty())
            {
                // The cast to int? makes FirstOrDefault return null on no match, so a product id
                // of 0 can still be told apart from no match.
                int? productIdToChange = notVisibleProductIds
                    .Where(i => i == cartItem.ProductId || i == cartItem.Product.Id)
                    .Select(i => (int?)i)
                    .FirstOrDefault();
                if (productIdToChange != null)
                {
                    cartItem.IsProductNotVisible = true;
                    return;
                }
            }

            cartItem.IsProductNotVisible = false;
        }

        /// <summary>
        /// Copies the price-approval type and status from the cart line onto the line item.
        /// </summary>
        private void AnnotatePriceApprovalDetails(WpLineItem lineItem, CartLineItem cartLineItem)
        {
            var priceApprovalType = cartLineItem.PriceApprovalType;
            var priceApprovalStatus = cartLineItem.PriceApprovalStatus;

            lineItem.PriceApprovalType = priceApprovalType;
            lineItem.PriceApprovalStatus = priceApprovalStatus;
        }
    }
}
