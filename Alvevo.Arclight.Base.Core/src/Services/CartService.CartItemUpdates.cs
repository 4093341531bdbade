/*
 * Builds and refreshes cart line items. It turns catalog stock-count order items into cart line
 * items and applies free-of-charge pricing. It stamps orders with an action owner, a document date
 * and a location, and writes edited view-model data back into stored line items. The main flow
 * starts in UpdateAllCartLineItemsInformation, which walks the cart view models. For each one,
 * GetAllUpdatedRelatedCartItems uses GetRelatedVolumePricingCartItems to find the item's
 * volume-pricing group and reprices every member from the group's combined quantity.
 * GetUpdatedCartItemFromCartItemViewModelData then copies the results onto the stored line items,
 * and UpdateCartItems persists them. A shared list of processed cart item ids makes sure an item
 * repriced as part of an earlier group is not repriced again.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks.Results;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Utils;
using Plugin.BLE.Abstractions.Exceptions;
using System;
using Humanizer;
using Refit;
using MoreLinq;
using Alvevo.Arclight.Base.Core.Enums;
using Xamarin.Essentials;
using System.Threading.Tasks;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class CartService : ICartService
    {
        /// <summary>
        /// Composite products are handed to ToCompositeCartItem with their component lists. Every
        /// other product becomes a StockCountCartItem filled straight from the view model.
        /// </summary>
        public CartLineItem CatalogCountOrderItemToCartItem(CatalogCountOrderItemViewModel catalogCountOrderItem)
        {

            var productId = catalogCountOrderItem.Product.Id;

            // A missing variation, or one whose id is zero or negative, falls back to the product
            // id. For example, with no SelectedVariation and Product.Id 42, ProductId becomes 42.
            var selectedVariationId = catalogCountOrderItem.SelectedVariation?.Id ?? 0;
            selectedVariationId = selectedVariationId <= 0 ? productId : selectedVariationId;
            // The stock-count variation is resolved on its own with the same fallback, so the
            // counted variation can differ from the ordered one.
            var stockCountSelectedVariationId = catalogCountOrderItem.StockCountSelectedVariation?.Id ?? 0;
            stockCountSelectedVariationId = stockCountSelectedVariationId <= 0 ? productId : stockCountSelectedVariationId;

            if (catalogCountOrderItem.Product.IsComposite)
            {
                // Builds a new list so that adding the free components below leaves the view
                // model's CompositeComponentItems untouched.
                var compositeComponentItems = new List<CompositeComponentItemViewModel>(catalogCountOrderItem.CompositeComponentItems);
                // Flexi composites also carry free components, and those are sent along with the
                // regular ones.
                if (catalogCountOrderItem.IsCompositeFlexi)
                {
                    compositeComponentItems.AddRange(new List<CompositeComponentItemViewModel>(catalogCountOrderItem.FreeCompositeComponentItems));
                }

                // The as-cast yields null when the view model does not implement
                // ILineItemViewModel.
                var iLineItemViewModel = catalogCountOrderItem as ILineItemViewModel;
                return _productManagerService.ToCompositeCartItem(_tax, iLineItemViewModel, catalogCountOrderItem.SelectedUser, compositeComponentItems, false, catalogCountOrderItem.StockCountQuantity, catalogCountOrderItem.StockCountSelectedVisibleAttributeOption, catalogCountOrderItem.Discounts);
            }
            else
            {
                // When purchase-limit approval is needed, the status is forced to PendingApproval
                // whatever the view model's own Status is.
                return new StockCountCartItem()
                {
                    Quantity = catalogCountOrderItem.Quantity,
                    ProductId = selectedVariationId,
                    ProductUnitPrice = catalogCountOrderItem.ProductUnitPrice,
                    ProductRegularPrice = catalogCountOrderItem.ProductRegularPrice,
                    ProductAttributeOptions = catalogCountOrderItem.VisibleAttributeOptions,
                    ProductAttributeOptionName = catalogCountOrderItem.VisibleAttributeOptionName,
                    ProductSelectedAttributeOption = catalogCountOrderItem.SelectedVisibleAttributeOption,
                    ImageUrl = catalogCountOrderItem.ImageUrl,
                    ProductDisplayName = catalogCountOrderItem.DisplayName,
                    ProductSku = catalogCountOrderItem.ProductSku,
                    Product = catalogCountOrderItem.Product,
                    StockCountProductId = stockCountSelectedVariationId,
                    StockCountQuantity = catalogCountOrderItem.StockCountQuantity,
                    StockCountSelectedAttributeOption = catalogCountOrderItem.StockCountSelectedVisibleAttributeOption,
                    UserId = catalogCountOrderItem.SelectedUser?.Id,
                    IsPriceEdited = catalogCountOrderItem.IsPriceEdited,
                    Discounts = catalogCountOrderItem.Discounts,
                    Status = catalogCountOrderItem.IsPurchaseLimitApprovalNeeded ? LineItemStatus.PendingApproval : catalogCountOrderItem.Status,
                    IsStockCountQuantityPopulated = catalogCountOrderItem.IsStockCountQuantityPopulated,
                    Weight = catalogCountOrderItem.ProductWeight,
                    Volume = catalogCountOrderItem.ProductVolume,
                    IsPriceApprovalNeeded = catalogCountOrderItem.IsPriceApprovalNeeded,
                    IsPurchaseLimitApprovalNeeded = catalogCountOrderItem.IsPurchaseLimitApprovalNeeded
                };
            }
        }
        /// <summary>
        /// Has two modes, chosen by the EnableSetFocLineItemsUnitPriceZero setting. With it off,
        /// the item gets a single 100% "Foc" discount and keeps the variation's base price as its
        /// regular price. With it on, there is no discount and the regular price is zero. Either
        /// way the unit price becomes zero and the item is marked price-edited.
        /// </summary>
        public void MakeFreeOfCharge(CartLineItem cartItem, decimal quantity, string selectedAttributeOption)
        {
            var isZero = _settings.CloudSettings?.Ordering?.EnableSetFocLineItemsUnitPriceZero == true;

            if (!isZero)
            {
                // Replaces any existing discounts. The "Foc" category is what
                // GetUpdatedCartItemFromCartItemViewModelData looks for before it leaves a package
                // child's discounts alone.
                cartItem.Discounts = new List<Discount> { new Discount { Type = "percentage", Value = 100, DiscountCategory = "Foc" } };
            }

            // If no variation matches the attribute option, ProductId and ProductRegularPrice keep
            // their old values, but the option, unit price and quantity below are still set.
            var product = _productIntegrity.GetSelectedVariation(cartItem.Product, cartItem.ProductAttributeOptionName, selectedAttributeOption);

            if (product != null)
            {
                if (!isZero)
                {
                    var basePrice = _productIntegrity.GetBasePrice(cartItem.Product, product.Id);
                    cartItem.ProductRegularPrice = basePrice;
                }
                else
                {
                    cartItem.ProductRegularPrice = 0;
                }
                cartItem.ProductId = product.Id;
            }

            cartItem.ProductSelectedAttributeOption = selectedAttributeOption;
            // Because the item is now price-edited, GetRelatedVolumePricingCartItems returns null
            // for it unless the custom-discount check allows it, which keeps it out of
            // volume-pricing groups.
            cartItem.IsPriceEdited = true;
            cartItem.ProductUnitPrice = 0;
            cartItem.Quantity = quantity;
        }

        /// <summary>
        /// Leaves ActionOwner null when there is no session or no current user.
        /// </summary>
        public void AnnotateActionOwner(WpOrder order) => order.ActionOwner = _session?.CurrentUser?.Email;

        /// <summary>
        /// Sets DocumentDate at most once: a date already present is kept, and the refusal flag
        /// skips the step entirely. The value is local time.
        /// </summary>
        public void AnnotateDocumentDate(WpOrder order, bool isAnnotateDocumentDateRefused = false)
        {
            if (isAnnotateDocumentDateRefused)
                return;

            if (order.DocumentDate.HasValue)
                return;

            order.DocumentDate = DateTime.Now;
        }

        /// <summary>
        /// Only orders whose status slug is in the trip-documents deliver-task-complete set need
        /// coordinates. Every other order reports success at once.
        /// </summary>
        public async Task<bool> AnnotateLongtitudeAndLatitudeAsync(WpOrder order, bool shouldReturnFalseWhenFailed = true)
        {
            if (!WpOrderStatuses.TripDocumentsDeliverTaskCompleteStatusSlugs.Contains(order.StatusSlug))
                return true;

            // Passes a five-second TimeSpan built with Humanizer.
            var getLocationResult = await _location.GetLocationAsync(5.Seconds());
            // On failure the coordinates stay unchanged. The method returns false by default, or
            // true when the caller passes shouldReturnFalseWhenFailed as false.
            if (!getLocationResult.IsSuccessful)
                return !shouldReturnFalseWhenFailed;

            order.Latitude = getLocationResult.Value.Latitude;
            order.Longitude = getLocationResult.Value.Longitude;

            return true;
        }

        /// <summary>
        /// Reads the stored cart, overwrites its three incoterm fields and saves it back.
        /// </summary>
        public void UpdateCartIncoterm(string cartName, IncotermModel incotermModel)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            cart.IncotermType = incotermModel.IncotermType;
            cart.IncotermFrom = incotermModel.IncotermFrom;
            cart.IncotermTo = incotermModel.IncotermTo;
            SaveCartIntoLocalDatabase(cart, true);
        }

        /// <summary>
        /// Changes the passed line item in place and returns that same instance. selectedUser
        /// itself must not be null, although its User may be.
        /// </summary>
        public CartLineItem GetUpdatedCartItemFromCartItemViewModelData(CartItemViewModel item, CartLineItem cartItem, SelectedUserItemViewModel selectedUser)
        {
            cartItem.Discounts = item.Discounts;
            cartItem.IsPriceEdited = item.IsPriceEdited;
            cartItem.ProductRegularPrice = item.ProductRegularPrice;
            cartItem.ProductUnitPrice = item.ProductUnitPrice;
            cartItem.Quantity = item.Quantity;
            cartItem.Product = item.Product;
            cartItem.UserId = selectedUser.User?.Id;
            cartItem.Status = item.Status;
            cartItem.IsPartOfMixedSkuGroup = item.Product.IsPartOfMixedSkuGroup;
            cartItem.PriceApprovalStatus = item.PriceApprovalStatus;
            cartItem.PriceApprovalType = item.PriceApprovalType;

            // For a parent (package) item, each package child view model is matched to the stored
            // child whose Id contains the child's CartItemId. View-model children with no match
            // are skipped.
            if (cartItem.IsParent)
            {
                var childs = cartItem.PackageChildren;
                foreach (var packageItem in item.PackageItems)
                {
                    var child = childs?.FirstOrDefault(i => i.Id.Contains(packageItem.CartItemId));
                    var childToUpdate = child;

                    if (childToUpdate != null)
                    {
                        var childItemQuantity = packageItem.IsCompositeChild ? childToUpdate.CompositeComponentSuggestedQuantity : childToUpdate.BundleComponentSuggestedQuantity;
                        // The child quantity is the parent quantity times the per-parent suggested
                        // quantity, composite or bundle. For example, a parent quantity of 3 with
                        // a bundle suggestion of 2 gives 6. The result is written onto the
                        // view-model child.
                        packageItem.Quantity = cartItem.Quantity * childItemQuantity;


                        // Only non-coupon discounts are kept as the basis for recalculation. An
                        // empty list is used when the child has none.
                        var originalVolumeDiscount = packageItem.Discounts.IsNullOrEmpty() ? new List<Discount>() : packageItem.Discounts.Where(i => !(i is CouponDiscount)).ToList();

                        childToUpdate.IsPriceEdited = packageItem.IsPriceEdited;
                        childToUpdate.Product = packageItem.Product;
                        childToUpdate.ProductRegularPrice = packageItem.ProductRegularPrice;
                        childToUpdate.ProductUnitPrice = packageItem.ProductUnitPrice;
                        childToUpdate.PriceApprovalStatus = packageItem.PriceApprovalStatus;
                        childToUpdate.PriceApprovalType = packageItem.PriceApprovalType;

                        // Child discounts are rebuilt from the regular and unit prices unless the
                        // child already has a discount whose category contains "Foc". This way
                        // free-of-charge children keep the discount that MakeFreeOfCharge set.
                        if (childToUpdate.Discounts.IsNullOrEmpty() || !childToUpdate.Discounts.Any(i => i.DiscountCategory?.Contains("Foc") == true))
                        {
                            childToUpdate.Discounts = _productIntegrity.GetDiscountBasedOnPrice(originalVolumeDiscount, childToUpdate.ProductRegularPrice, childToUpdate.ProductUnitPrice);
                        }
                    }
                }
            }

            // Only stock-count items take StockCountQuantity, and only when the view model is an
            // OrderPromptingCartItemViewModel.
            var stockCountCartItem = cartItem as StockCountCartItem;
            if(stockCountCartItem != null)
            {
                var itemViewModel = item as OrderPromptingCartItemViewModel;
                if(itemViewModel != null)
                {
                    stockCountCartItem.StockCountQuantity = itemViewModel.StockCountQuantity;
                }
            }

            return cartItem;
        }

        /// <summary>
        /// Refreshes barcode, stock quantity and purchase-limit status on the view model in that
        /// order, then updates the price last.
        /// </summary>
        public void UpdateCartItemInformation(CartItemViewModel cartItemViewModel, WpUser currentUser, IList<CartItemViewModel> allCartItems, IList<string> relatedUpdatedCartItemIds = null)
        {
            UpdateCartItemProductBarcode(cartItemViewModel);
            UpdateCartItemProductStockQuantity(cartItemViewModel, currentUser);
            UpdateCartItemPurchaseLimitStatus(cartItemViewModel);
            UpdateProductPrice(cartItemViewModel, allCartItems, relatedUpdatedCartItemIds);
        }

        /// <summary>
        /// Runs the same three refresh steps, but instead of only repricing, it returns the
        /// repriced group so the caller can write it into stored line items.
        /// </summary>
        public IList<CartItemViewModel> GetAllUpdatedRelatedCartItems(CartItemViewModel cartItemViewModel, WpUser currentUser, IList<CartItemViewModel> allCartItems, IList<string> relatedUpdatedCartItemIds = null)
        {
            UpdateCartItemProductBarcode(cartItemViewModel);
            UpdateCartItemProductStockQuantity(cartItemViewModel, currentUser);
            UpdateCartItemPurchaseLimitStatus(cartItemViewModel);
            return GetAllUpdatedRelatedCartItems(cartItemViewModel, relatedUpdatedCartItemIds: relatedUpdatedCartItemIds);
        }

        /// <summary>
        /// Uses the supplied line items when given, otherwise loads them from the cart.
        /// processedCartItemIds is filled by GetAllUpdatedRelatedCartItems. For example, if items A
        /// and B share a volume group, processing A records both ids, and B is then skipped.
        /// </summary>
        public void UpdateAllCartLineItemsInformation(IList<CartItemViewModel> allCartItems, SelectedUserItemViewModel selectedUser, string cartName, IList<CartLineItem> allCartLineItems = null)
        {
            if (allCartItems.IsNullOrEmpty())
                return;

            var cartItems = allCartLineItems ?? GetCartItems(cartName).ToList();
            var processedCartItemIds = new List<string>();
            var selectedCustomer = _session.SelectedCustomer;
            foreach (var item in allCartItems)
            {
                // An id counts as processed when any recorded id contains it as a substring.
                if(processedCartItemIds.FirstOrDefault(i => i.Contains(item.CartItemId)) == null)
                {
                    var updatedAllRelatedCartItems = GetAllUpdatedRelatedCartItems(item, relatedUpdatedCartItemIds: processedCartItemIds);
                    if (!updatedAllRelatedCartItems.IsNullOrEmpty())
                    {
                        foreach (var updatedRelatedCartItem in updatedAllRelatedCartItems)
                        {
                            // This lookup uses exact id equality, unlike the containment checks
                            // used elsewhere.
                            var cartItem = cartItems.FirstOrDefault(i => i.Id == updatedRelatedCartItem.CartItemId);
                            if (cartItem != null)
                            {
                                var updatedCartItem = GetUpdatedCartItemFromCartItemViewModelData(updatedRelatedCartItem, cartItem, selectedUser);
                                // The updated instance is appended to cartItems, and the whole
                                // list is passed to UpdateCartItems below.
                                cartItems.Add(updatedCartItem);
                            }
                        }
                    }
                }
            }

            if (cartItems.IsNullOrEmpty())
                return;


            var incomingCartItems = cartItems.ToArray();


            // Persists every collected line item for the named cart in a single call.
            UpdateCartItems(incomingCartItems, cartName);
        }

        /// <summary>
        /// Returns null when the item's price was edited by hand and
        /// GetIsPriceEditedUpdatableBasedOnCustomDiscount does not allow an update. Callers read
        /// null as "price this item alone". Otherwise related items are split into included
        /// (VolumePricing) and excluded (ExcludedVolumePricing) lists.
        /// </summary>
        public RelatedVolumePricingCartItemModel GetRelatedVolumePricingCartItems(CartItemViewModel cartItemViewModel, bool isCurrentCartItemIncluded = true)
        {
            var allCartItems = GetCartItems(cartItemViewModel.CartName)?.ToList() ?? new List<CartLineItem>();
            var isPriceEdited = cartItemViewModel.IsPriceEdited;
            var isPriceEditedUpdatableBasedOnCustomDiscount = GetIsPriceEditedUpdatableBasedOnCustomDiscount(cartItemViewModel);
            if (isPriceEdited && !isPriceEditedUpdatableBasedOnCustomDiscount)
                return null;
            var currentCartItemIndex = cartItemViewModel.IndexNumber;
            var currentCartItemId = cartItemViewModel.CartItemId;
            var quantity = cartItemViewModel.Quantity;
            var cartItemRelationshipTypes = new List<CartItemRelationshipType> { CartItemRelationshipType.VolumePricing, CartItemRelationshipType.ExcludedVolumePricing };
            var relatedCartItems = GetRelatedCartItems(cartItemRelationshipTypes, cartItemViewModel);
            relatedCartItems = GetFilteredRelatedVolumePricingCartItems(cartItemViewModel,relatedCartItems);
            var allMatchingRelatedCartItems = new List<CartItemViewModel>();
            var filteredExcludedCartItems = new List<CartItemViewModel>();
            foreach (var relatedCartItem in relatedCartItems)
            {
                var relatedCartItemViewModel = relatedCartItem.CartItem;
                var relatedCartItemIndex = relatedCartItem.CartItemIndex;
                var checkCartItemId = relatedCartItemViewModel.CartItemId;
                var relatedCartLineItemId = relatedCartItemViewModel.CartLineItem.Id;

                // The current item is found by id containment. When it is included, the passed
                // view model is added rather than the related copy, so its latest edits count.
                if (checkCartItemId.Contains(currentCartItemId))
                {
                    if (isCurrentCartItemIncluded)
                        allMatchingRelatedCartItems.Add(cartItemViewModel);
                }
                else if (allCartItems.FirstOrDefault(i => i.Id.Contains(relatedCartLineItemId)) == null)
                {
                    // Skips related items whose line item is no longer stored in the cart, matched
                    // by id containment.
                    continue;
                }
                else
                {
                    // Excluded relations are gathered separately. They are repriced alone, without
                    // the group's combined quantity.
                    if (relatedCartItem.CartItemRelationshipType == CartItemRelationshipType.ExcludedVolumePricing)
                    {
                        filteredExcludedCartItems.Add(relatedCartItemViewModel);
                    }
                    else
                    {
                        allMatchingRelatedCartItems.Add(relatedCartItemViewModel);
                    }

                   
                }
                
            }


            var result = new RelatedVolumePricingCartItemModel()
            {
                RelatedCartItems = allMatchingRelatedCartItems,
                ExcludedRelatedCartItems = filteredExcludedCartItems
            };

            return result;
        }



        /// <summary>
        /// Falls back to pricing this item alone through UpdatedProductPrice when there is no group
        /// model or it has no included items. When the current item itself is excluded, nothing is
        /// repriced in that case.
        /// </summary>
        public void UpdateProductPrice(CartItemViewModel cartItemViewModel, bool isCurrentCartItemIncluded = true, IList<string> relatedUpdatedCartItemIds = null)
        {
            var relatedVolumePricingCartItems = GetRelatedVolumePricingCartItems(cartItemViewModel, isCurrentCartItemIncluded);

            var allMatchingRelatedCartItems = relatedVolumePricingCartItems?.RelatedCartItems ?? new List<CartItemViewModel>();

            if (relatedVolumePricingCartItems == null || relatedVolumePricingCartItems != null && allMatchingRelatedCartItems.IsNullOrEmpty())
            {
                if (!isCurrentCartItemIncluded)
                    return;

                UpdatedProductPrice(cartItemViewModel);
                return;
            }

            var isNonBaseUomHandled = _settings.CloudSettings?.Site?.TradeAgreement?.IsNonBaseUomHandled == true;

            var filteredExcludedCartItems = relatedVolumePricingCartItems.ExcludedRelatedCartItems;
            var updatedCartItems = new List<CartItemViewModel>();

            foreach (var relatedCartItemViewModel in allMatchingRelatedCartItems)
            {
                // Each member's price tier comes from the total quantity of its matching group,
                // not from its own quantity. The V2 calculation is used when the trade agreement
                // handles non-base units of measure.
                var totalMatchingQuantity = isNonBaseUomHandled ? GetTotalMatchingQuantityBasedOnIncotermV2(allMatchingRelatedCartItems, relatedCartItemViewModel) : GetTotalMatchingQuantityBasedOnIncoterm(allMatchingRelatedCartItems, relatedCartItemViewModel);

                var updatedCartItem = GetUpdatedCartItem(relatedCartItemViewModel, totalMatchingQuantity);

                if (updatedCartItem != null)
                    updatedCartItems.Add(updatedCartItem);
                
            }

            foreach (var excludedCartItem in filteredExcludedCartItems)
            {

                // Excluded items are priced with the single-argument overload, with no group
                // quantity.
                var updatedCartItem = GetUpdatedCartItem(excludedCartItem);

                if (updatedCartItem != null)
                    updatedCartItems.Add(updatedCartItem);
            }

           
        }

        /// <summary>
        /// Returns null when there is no group model and either the current item is excluded or it
        /// yields no update. When a model exists, the loops run even if RelatedCartItems is empty,
        /// so the result may hold only repriced excluded items.
        /// </summary>
        public IList<CartItemViewModel> GetAllUpdatedRelatedCartItems(CartItemViewModel cartItemViewModel, bool isCurrentCartItemIncluded = true, IList<string> relatedUpdatedCartItemIds = null)
        {
            var result = new List<CartItemViewModel>();
            var relatedVolumePricingCartItems = GetRelatedVolumePricingCartItems(cartItemViewModel, isCurrentCartItemIncluded);

            if(relatedVolumePricingCartItems == null)
            {
                if (!isCurrentCartItemIncluded)
                    return null;

                var updatedCartItem = GetUpdatedCartItem(cartItemViewModel);
                if (updatedCartItem == null)
                    return null;

                result.Add(updatedCartItem);
                return result;
            }

            var isNonBaseUomHandled = _settings.CloudSettings?.Site?.TradeAgreement?.IsNonBaseUomHandled == true;

            var allMatchingRelatedCartItems = relatedVolumePricingCartItems.RelatedCartItems;
            var filteredExcludedCartItems = relatedVolumePricingCartItems.ExcludedRelatedCartItems;

            foreach (var relatedCartItemViewModel in allMatchingRelatedCartItems)
            {
                // Skips members already recorded. New ones are recorded before repricing, so
                // UpdateAllCartLineItemsInformation will not handle them a second time. Recording
                // happens only when a list is supplied.
                if (relatedUpdatedCartItemIds?.FirstOrDefault(i => i.Contains(relatedCartItemViewModel.CartItemId)) != null)
                    continue;

                if (relatedUpdatedCartItemIds != null)
                    relatedUpdatedCartItemIds.Add(relatedCartItemViewModel.CartItemId);

                var totalMatchingQuantity = isNonBaseUomHandled ? GetTotalMatchingQuantityBasedOnIncotermV2(allMatchingRelatedCartItems, relatedCartItemViewModel) : GetTotalMatchingQuantityBasedOnIncoterm(allMatchingRelatedCartItems, relatedCartItemViewModel);
                var updatedCartItem = GetUpdatedCartItem(relatedCartItemViewModel, totalMatchingQuantity);

                if (updatedCartItem != null)
                    result.Add(updatedCartItem);

            }

            // Excluded items are not added to relatedUpdatedCartItemIds, so the outer loop in
            // UpdateAllCartLineItemsInformation can reach them again.
            foreach (var excludedCartItem in filteredExcludedCartItems)
            {

                var updatedCartItem = GetUpdatedCartItem(excludedCartItem);

                if (updatedCartItem != null)
                    result.Add(updatedCartItem);
            }


            return result;

        }

        /// <summary>
        /// Takes the barcode from the selected variation and normalizes it with BarcodeUtil.
        /// </summary>
        public void UpdateCartItemProductBarcode(CartItemViewModel cartItemViewModel)
        {
            cartItemViewModel.Barcode = BarcodeUtil.Normalize(cartItemViewModel.SelectedVariation?.Barcode);
        }
    }
}
