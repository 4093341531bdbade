using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Services;
using Force.DeepCloner;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Enumerable = System.Linq.Enumerable;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using System.Runtime.CompilerServices;
using System.Reactive;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// View the details of an item when purchasing
    /// </summary>
    public partial class ItemDetailsViewModel : BasePriceViewModelWithResult<ItemDetailsParameter, CartLineItemUpdate>,
        ILineItemViewModel,
        IAddToCartContainer,
        IPriceEditorConsumer
    {
        #region ParentCode

        #region --Help View Methods --

        private void ShowAllVolumePricingDetails()
        {
            // With trade agreements enabled, the V2 popup is used. Otherwise V1 is used.
            if (Settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled == true)
            {
                ShowAllVolumePricingDetailsV2();
            }
            else
            {
                ShowAllVolumePricingDetailsV1();
            }
        }

        private void ShowAllVolumePricingDetailsV2()
        {
            // The trade-agreement model is refreshed before reading the tier groups, so the popup
            // shows current tiers.
            GetTradeAgreementDependentVariableModel();
            SelectedVolumePricingTiersDetailsItemForPopup = VolumePricingGroupItems;
            RaisePropertyChanged(() => SelectedVolumePricingTiersDetailsItemForPopup);
            CurrentBottomPopup = PopupType.VolumePricingTiersDetails;
            IsPopupVisible = true;
        }

        private void ShowAllVolumePricingDetailsV1()
        {
            // For a mixed SKU group, only the first group's tiers are shown. FirstOrDefault gives
            // null when there are no groups.
            SelectedVolumePricingTiersDetailsItemForPopup = IsPartOfMixedSkuGroup
                ? MixedSkuVolumePricingGroupItems.FirstOrDefault()
                : VolumePricingGroupItems;
            RaisePropertyChanged(() => SelectedVolumePricingTiersDetailsItemForPopup);
            CurrentBottomPopup = PopupType.VolumePricingTiersDetails;
            IsPopupVisible = true;
        }

        private void ShowMixedSkuVolumePricingDetails(VolumePricingTiersDetailsItemViewModel item)
        {
            if (Settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled == true)
            {
                ShowMixedSkuVolumePricingDetailsV2(item);
            }
            else
            {
                ShowMixedSkuVolumePricingDetailsV1(item);
            }
        }

        private void ShowMixedSkuVolumePricingDetailsV2(VolumePricingTiersDetailsItemViewModel item)
        {
            // The mixed SKU popup always offers the view-more-deals option.
            item.IsViewMoreDealsVisible = true;
            SelectedVolumePricingTiersDetailsItemForPopup = item;
            RaisePropertyChanged(() => SelectedVolumePricingTiersDetailsItemForPopup);
            CurrentBottomPopup = PopupType.VolumePricingTiersDetails;
            IsPopupVisible = true;
        }

        private void ShowMixedSkuVolumePricingDetailsV1(VolumePricingTiersDetailsItemViewModel item)
        {
            item.IsViewMoreDealsVisible = true;
            SelectedVolumePricingTiersDetailsItemForPopup = item;
            RaisePropertyChanged(() => SelectedVolumePricingTiersDetailsItemForPopup);
            CurrentBottomPopup = PopupType.VolumePricingTiersDetails;
            IsPopupVisible = true;
        }
        #endregion
        #region -- Composite Product --

        /// <summary>
        /// Constructs the lower composite component item.
        /// </summary>
        /// <returns>The lower composite component item.</returns>
        /// <param name="component">Component.</param>
        /// <param name="branchId">Branch identifier.</param>
        private CompositeComponentItemViewModel GetSelectCompositeViewModel(WpCompositeComponent component, int branchId, int freeFlexiComponentsCount = 0)
        {
            CompositeComponentItemViewModel compositeComponentItemViewModel = new CompositeComponentItemViewModel(component);

            PreselectComponentProduct(compositeComponentItemViewModel, branchId);

            // Requirements are evaluated after preselection, so a single forced product already
            // counts toward them.
            compositeComponentItemViewModel.CompositeComponentRequirements = _productIntegrity.GetRequirementsOfCompositeComponents(component, compositeComponentItemViewModel.SelectedComponentProducts, null);
            return compositeComponentItemViewModel;
        }

        /// <summary>
        /// Preselect component ( PreselectCompositeComponentProduct must be set in Woocommerce. This feature is supported by Arclight)
        /// </summary>
        /// <param name="compositeComponentItemViewModel"></param>
        private void PreselectComponentProduct(CompositeComponentItemViewModel compositeComponentItemViewModel, int branchId)
        {
            var component = compositeComponentItemViewModel.CompositeComponent;

            // Preselection happens only when the component offers exactly one product and a
            // positive minimum quantity. Otherwise the user must pick the product themselves.
            bool hasOnlyOneComponent = component.Products.Count() == 1;
            // For a free component of a flexi composite, the minimum comes from the product's
            // SecondRatio instead of the component's own minimum. A missing ratio counts as 0,
            // which disables preselection.
            var dynamicMinimumQuantityExists = IsCompositeFlexi && component.IsComponentFree()
                ? (decimal)Product.SecondRatio.GetValueOrDefault()
                : component.MinimumQuantity;

            var hasMinimumVisibleQuantitySelectable = dynamicMinimumQuantityExists > 0;

            if (!hasOnlyOneComponent || !hasMinimumVisibleQuantitySelectable)
            {
                return;
            }

            var wpCompositeComponentProduct = component.Products.First();
            var discountPercentage = component.DiscountPercentage;
            var fixedPrice = component.FixedPrice;
            var discountAmount = component.DiscountAmount;
            var wpProduct = wpCompositeComponentProduct;
            var discountOnRegularPrice = component.DiscountOnRegularPrice;
            var settingsService = Settings;
            var productCurrencySymbol = CurrencySymbol;
            var branchId1 = branchId;
            var user = SelectedUser.User;
            // The catalog line is created with the component's own minimum quantity, even when the
            // free-flexi ratio decided that preselection applies.
            var minimumQuantity = component.MinimumQuantity.Value;
            var catalogItemViewModel = new CatalogItemViewModel((SelectCompositeComponentsViewModel)null, discountPercentage, fixedPrice, discountAmount, wpProduct, discountOnRegularPrice, settingsService, productCurrencySymbol, branchId1, user, minimumQuantity, _productIntegrity, _lineItemPriceExecutor, _cartIntegrity, _tax, _rewardService, _productManager, CanViewPrice, CartName, PointConfiguration);
            compositeComponentItemViewModel.SelectedComponentProducts = new List<CatalogItemViewModel> { catalogItemViewModel };
        }



        private void SelectAndNavigateToCompositeComponentPage(CompositeComponentItemViewModel compositeComponentItem)
        {
           
            // The continuation isn't returned to the Forms dispatcher, so code after the await
            // doesn't run on the UI thread.
            RunInBackground(async () =>
            {
                var parameter = new SelectCompositeComponentsParameter(_cartLineItem)
                {
                    TabIndex = 0,
                    CurrentCompositeComponentItem = compositeComponentItem,
                    CompositeComponentItems = CompositeComponentItems,
                    ItemViewModel = this,
                    IsCompositeFlexi = IsCompositeFlexi,
                    FreeCompositeComponentItems = FreeCompositeComponentItems,
                    SelectCollectionBtnText = @AppResources.LblSelectProduct
                };

                var result = await NavigationService.NavigateToAsyncWithResult<SelectCompositeComponentsViewModel, SelectCompositeComponentsResult>(parameter);
                // A null result leaves the component's current selection unchanged.
                if (result != null)
                {
                    UpdateCompositeItemWithFreeProducts(result.SelectedProducts, compositeComponentItem);
                }
                // The bundle description is copied to the edited line even when selection was
                // cancelled.
                if (IsBundle && _cartLineItem != null)
                {
                    _cartLineItem.BundleDescription = BundleDescription;
                }
            });
        }

        /// <summary>
        /// Updates the composite item with free products.
        /// </summary>
        /// <param name="selectedComponentProducts">Selected component products.</param>
        private void UpdateCompositeItemWithFreeProducts(IList<CatalogItemViewModel> selectedComponentProducts, CompositeComponentItemViewModel compositeComponentItem)
        {
            // A null selection leaves the component's current products unchanged.
            if (selectedComponentProducts == null)
            {
                return;
            }

            compositeComponentItem.SelectedComponentProducts = selectedComponentProducts;
            CheckAndAnnotateIfComponentsAreEnabled();

            var allComponentsAreMatched = CompositeComponentItems.Any(i => i.IsComponentMeetAllRequirements);

            // Prices are shown only when a component meets all its requirements and sales return
            // prices may be shown.
            ShowProductPrice = allComponentsAreMatched && ShouldShowSalesReturnPrices;
        }

        private void CheckAndAnnotateIfComponentsAreEnabled()
        {
           
            // Other components' selections are read from this snapshot while the loop updates each
            // component.
            var tempCompositeComponentItems = CompositeComponentItems.ToList();

            foreach (var componentItemViewModel in CompositeComponentItems)
            {
                if (!componentItemViewModel.CompositeComponent.HasPurchaseWithPurchaseMinimumOrder)
                {
                    componentItemViewModel.IsComponentEnabled = true;
                }
                else
                {
                    var orderMinimum = componentItemViewModel.CompositeComponent.PurchaseWithPurchaseCompositeMinimumOrder;
                    var selectedComponents = tempCompositeComponentItems.Where(i =>
                        i.CompositeComponent != componentItemViewModel.CompositeComponent && !i.SelectedComponentProducts.IsNullOrEmpty());

                    // A purchase-with-purchase component is enabled only when the other
                    // components' selected lines reach the order minimum. Each line counts as unit
                    // price times quantity. For example, lines of 5.00 x 2 and 3.00 x 1 give
                    // 13.00, which meets a minimum of 10.00. With nothing selected elsewhere the
                    // sum is 0.
                    var result = selectedComponents?.SelectMany(s => s.SelectedComponentProducts).Sum(p => p.ProductUnitPrice * p.Quantity) >= orderMinimum;

                    componentItemViewModel.IsComponentEnabled = result;

                    // The requirement list is rebuilt with the minimum-order requirement moved to
                    // the end, carrying the eligibility just computed.
                    var requirements = componentItemViewModel.CompositeComponentRequirements.Where(i =>
                        i.RequirementType != "PWPMinimumOrderRequirementType").ToList();
                    var fromOtherComponents = componentItemViewModel.CompositeComponentRequirements.FirstOrDefault(i =>
                        i.RequirementType == "PWPMinimumOrderRequirementType");
                    if (fromOtherComponents != null)
                    {
                        fromOtherComponents.IsEligible = result;
                    }
                    

                    componentItemViewModel.CompositeComponentRequirements = requirements;
                    componentItemViewModel.CompositeComponentRequirements.Add(fromOtherComponents);

                    // The component's view model raises these itself, because its requirement list
                    // and eligibility were changed from outside.
                    componentItemViewModel.RaisePropertyChanged(() => componentItemViewModel.CompositeComponentRequirements);
                    componentItemViewModel.RaisePropertyChanged(() => componentItemViewModel.IsComponentEligible);
                    componentItemViewModel.RaisePropertyChanged(() => componentItemViewModel.IsComponentMeetAllRequirements);
                }

            }

            // Enabling or disabling components can change whether the whole item can be added.
            RaisePropertyChanged(() => CanAddToCart);
        }


        private IList<ProductVariationInventoryItemViewModel> CalculateForProductInventoryItemViewModel(IList<WpProductInventory> allProductInventoriesForVariation, IList<WpBranch> branches)
        {
            var canViewExactStockQuantities = CanViewExactStockQuantities;
            var result = new List<ProductVariationInventoryItemViewModel>();
            // When exact stock quantities can't be viewed, only inventory rows with stock above
            // zero that aren't blacklisted are kept, so hidden branches never show up. With exact
            // viewing, every row counts, including zero and blacklisted ones.
            var groupedByBranchInventories = allProductInventoriesForVariation
                .Where(i => canViewExactStockQuantities || (i.StockAvailable > 0 & !i.IsBlackListed))
                .GroupBy(item => item.BranchId);

            foreach (var item in groupedByBranchInventories)
            {
                var branchName = branches.FirstOrDefault(i => i.Id == item.Key)?.Name;
                var stockQuantity = item.Sum(i => i.StockAvailable);

                var stockByBatches = new List<InventoryBatchItemViewModel>();

                // Batches are keyed by BatchNumber, falling back to BatchId when the number is
                // blank. Rows sharing a number are therefore summed together even if their
                // BatchIds differ.
                var batchIdInventories =
                    item.GroupBy(i => string.IsNullOrWhiteSpace(i.BatchNumber) ? i.BatchId : i.BatchNumber);

                foreach (var inventories in batchIdInventories)
                {
                    var batchStockQuantity = inventories.Sum(i => i.StockAvailable);

                    // Batches whose summed stock is zero or negative are left out of the
                    // breakdown, though they still count in the branch total.
                    if (batchStockQuantity > 0)
                    {
                        var batchItems = new InventoryBatchItemViewModel(inventories.Key, batchStockQuantity);
                        stockByBatches.Add(batchItems);
                    }
                }

                if (stockByBatches is not null && stockByBatches.Any())
                {
                    // Only the final batch is flagged so the view can style the end of the list.
                    // An empty list flags nothing.
                    stockByBatches.Last().IsLastItem = true;
                }

                // A branch is listed if its total is positive, or always in exact mode, where zero
                // or negative totals are shown too.
                if (stockQuantity > 0 || canViewExactStockQuantities)
                {
                    result.Add(new ProductVariationInventoryItemViewModel(branchName, stockQuantity,
                        stockByBatches));
                }

            }

            // In exact mode, branches with no inventory rows at all are still listed with a zero
            // quantity and no batches. Every known branch then appears once.
            if (canViewExactStockQuantities)
            {
                foreach (var missingBranch in branches.Where(i => !groupedByBranchInventories.Select(i => i.Key).Contains(i.Id)))
                {
                    var stockByBatches = new List<InventoryBatchItemViewModel>();
                    var branch =
                        new ProductVariationInventoryItemViewModel(missingBranch.Name, 0, stockByBatches);
                    result.Add(branch);
                }
            }

            return result;
        }

        private void UpdateProductStockQuantity()
        {
            var branchId = GetBranchId();

            // Without a selected customer, no stock is shown at all.
            if (Session?.SelectedCustomer == null)
            {
                ProductStockQuantityItemViewModel = null;
                return;
            }

            // && binds tighter than ?:, so the van-sales backorder override applies only to an
            // Invoice cart opened by a van sales rep. In every other case it is null and the
            // item's own backorder flag is used. HasValue tells the stock view model whether the
            // override is in force.
            var isBackorderOverwritable =
                _cart.GetCartDocumentType(CartName) == "Invoice" &&
                Session.CurrentUser.IsVanSalesRep
                    ? Settings.CloudSettings.SettingsCatalog.VanSalesBackordersAllowedOverwrite
                    : null;


            // With no shared-branch setting, an empty list makes the lookup use only the current
            // branch's inventory.
            var sharedBranchIds = Settings.CloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering ??
                                  new List<int>();

            if (Product.IsVariable)
            {
                ProductStockQuantityModel =
                    _productIntegrity.GetSellableAndPhysicalStockQuantityBasedOnBranchId(SelectedVariation, branchId,
                        sharedBranchIds);
                ProductStockQuantity = ProductStockQuantityModel.StockQuantity;

                ProductStockQuantityItemViewModel = new StockQuantityItemViewModel(ProductStockQuantityModel,
                    isBackorderOverwritable ?? SelectedVariation?.BackordersAllowed ?? false, true, false,
                    isBackorderOverwritable.HasValue, Session, Settings);
            }
            else
            {
                // Products that don't manage stock get an all-zero model instead of a branch
                // lookup.
                ProductStockQuantityModel = Product.ManageStock
                    ? _productIntegrity.GetSellableAndPhysicalStockQuantityBasedOnBranchId(Product, branchId,
                        sharedBranchIds)
                    : new StockQuantityModel(0, 0, 0);
                ProductStockQuantity = ProductStockQuantityModel.StockQuantity;

                ProductStockQuantityItemViewModel = new StockQuantityItemViewModel(ProductStockQuantityModel,
                    isBackorderOverwritable ?? Product.BackordersAllowed, Product.ManageStock, Product.InStock,
                    isBackorderOverwritable.HasValue, Session, Settings);
            }
        }
        #endregion
        #endregion
        #region T_CreateDocument



        private void AddToCart()
        {
            // Nothing runs when the item can't be added. The work then continues in the
            // background.
            if (!CanAddToCart) return;

            RunInBackground(async () =>
            {
                await AddItemToCartAsync();
            });
        }

        private async Task AddItemToCartAsync()
        {
            // The regular quantity and the free-of-charge quantity are added as separate cart
            // lines. Either or both may be added in one call.
            if (Quantity != 0)
            {
                if (HasPurchaseLimitRule)
                {
                    var isSFQuantity =
                        await CheckAndHandleItemPurchaseStatusAsync(isFoc: false);
                    // Cancelling at the limit check returns before the free-of-charge part too, so
                    // neither line is added.
                    if (isSFQuantity == LineItemStatus.AddToCartCancelled)
                    {
                        return;
                    }
                }

                var cartLineItem = ToCartItem();

                // Add to rich mix sku calculation group list.
                if (IsSelectedVariationPartOfMixedGroup)
                {
                    // The trade agreement is evaluated with the entered quantity, so this has to
                    // run before Quantity is reset below.
                    _tradeAgreement.GetDynamicTradeAgreementPrice(Product, SelectedVariation, Quantity);
                    cartLineItem.IsPartOfMixedSkuGroup = IsSelectedVariationPartOfMixedGroup;
                }

                // Quantity is reset before the line is added. The line already holds its own
                // quantity, built by ToCartItem above.
                Quantity = 0;

                // The cart and subscribers receive a deep copy, so later changes on this screen
                // don't reach the stored line.
                var clonedCartLineItem = cartLineItem.DeepClone();
                _cart.AddToCart(clonedCartLineItem, CartName);
                CalculateCurrentPurchaseValue();
                MessagingCenter.Send((object)this, "ItemAddedToCart",
                    clonedCartLineItem);
                // The current purchased value is raised only after a regular line. The
                // free-of-charge branch recalculates it without raising.
                await RaisePropertyChanged(() => CurrentPurchasedValue);
            }

            if (FocQuantity != 0)
            {
                // The free-of-charge check depends on the remaining-days reset rule rather than on
                // HasPurchaseLimitRule.
                if (HasPurchaseLimitResetRemainingDays)
                {
                    var isSFQuantity =
                        await CheckAndHandleItemPurchaseStatusAsync(isFoc: true);
                    if (isSFQuantity == LineItemStatus.AddToCartCancelled)
                    {
                        return;
                    }
                }

                var cartLineItem = ToCartItem();
                // The free line is built from the current screen state, then turned into a
                // free-of-charge line for FocQuantity and the chosen free attribute option.
                _cartIntegrity.MakeFreeOfCharge(cartLineItem, FocQuantity, FocSelectedVisibleAttributeOption);
                FocQuantity = 0;

                _cart.AddToCart(cartLineItem, CartName);
                CalculateCurrentPurchaseValue();
                MessagingCenter.Send((object)this, "ItemAddedToCart", cartLineItem);
            }
        }

        public CartLineItem ToCartItem()
        {
            var isSalesReturn = CartName == "SalesReturn";
            // This view model is passed as the line item controller, through its
            // ILineItemViewModel implementation.
            var controller = (ILineItemViewModel)this;
            var user = Session.SelectedCustomer;
            if (Product.IsBundle)
            {
                return _productManager.ToBundleCartItem(_productIntegrity, _tax, controller, user, isSalesReturn, Discounts);
            }
            if (Product.IsComposite)
            {
                // A copy is used so that appending the free flexi components doesn't change
                // CompositeComponentItems itself.
                var items = new List<CompositeComponentItemViewModel>(CompositeComponentItems);
                if (IsCompositeFlexi)
                {
                    items.AddRange(new List<CompositeComponentItemViewModel>(FreeCompositeComponentItems));
                }

                // Price history is recorded each time a composite cart item is built, including
                // when an edited line is only being compared.
                _productPriceHistoryService.AddProductPriceHistory(items);

                return _productManager.ToCompositeCartItem(_tax, controller, user, items, isSalesReturn, 0,
                    string.Empty, Discounts);
            }

            var attribute = new WpProductAttribute
            {
                Name = VisibleAttributeOptionName,
                Options = VisibleAttributeOptions
            };

            return _productManager.ToCartItem(_tax, controller, user, attribute,
                SelectedVisibleAttributeOption, Discounts, RedeemPoints, SalesReturnMode);
        }

        /// <summary>
        /// Get the updated item.
        /// </summary>
        /// <returns>The cart line item update.</returns>
        private CartLineItemUpdate GetCartLineItemUpdate()
        {
            var oldCartLineItem = InitialParameter.CartLineItem;
            // The new item is built before the sales-return check. Its side effects, such as
            // composite price history, happen even when the old line is returned.
            var newCartLineItem = ToCartItem();

            // For a line bound to a sales return document, the edit leaves the original line as it
            // was.
            if (SalesReturnMode == Mode.SalesReturnDocumentBinding)
            {
                return new CartLineItemUpdate(oldCartLineItem);
            }

            // The identity and the bundle, composite and package links are copied from the
            // original, so the update replaces that line and keeps its parent/child grouping.
            newCartLineItem.Id = oldCartLineItem.Id;
            newCartLineItem.IsBundleParent = oldCartLineItem.IsBundleParent;
            newCartLineItem.IsBundleChild = oldCartLineItem.IsBundleChild;
            newCartLineItem.IsCompositeParent = oldCartLineItem.IsCompositeParent;
            newCartLineItem.IsCompositeChild = oldCartLineItem.IsCompositeChild;
            newCartLineItem.IsPricedIndividually = oldCartLineItem.IsPricedIndividually;
            newCartLineItem.PackageParentId = oldCartLineItem.PackageParentId;
            newCartLineItem.CompositeComponentSuggestedQuantity = oldCartLineItem.CompositeComponentSuggestedQuantity;
            newCartLineItem.CompositeComponentDiscountPercentage = oldCartLineItem.CompositeComponentDiscountPercentage;
            newCartLineItem.BundleComponentSuggestedQuantity = oldCartLineItem.BundleComponentSuggestedQuantity;

            var cartLineItemUpdate = new CartLineItemUpdate
            {
                CartLineItem = newCartLineItem
            };

            return cartLineItemUpdate;
        }
        #endregion
    }
}
