/*
 * Keeps the cart view model's prices, branches, stock, coupons and trade-agreement data in line
 * with the local cart store, the repositories and the session. The local cart is read and written
 * through _cart, keyed by CartName. Coupon and price-history changes go through
 * _productPriceHistoryService and update the shared Items collection. UpdateItemsV2 rebuilds every
 * top-level line: it unsubscribes from item changes first, swaps in a new sorted Items list, and
 * subscribes again only after the swap. Branch names, incoterm defaults and inventory counts are
 * resolved from stored cart values, the session and settings, and are written back to the local
 * cart when asked or needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo.ProductPriceHistory;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.ProductPriceHistory;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using DynamicData;
using Xamarin.Forms;
using static Alvevo.Arclight.Base.Core.Enums.CouponRestriction;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class CartViewModel : BasePriceViewModel<CartParameter>, IAddToCartContainer, IPriceEditorConsumer
    {
        /// <summary>
        /// When called, if the credit control settings block on exceeding the maximum number of outstanding invoices
        /// or the credit term duration, fetches the selected customer's outstanding invoices in the background
        /// (at most once per cooldown period) and caches them in the local database.
        /// </summary>
        private void FetchAndCacheOutstandingInvoicesForSelectedUser()
        {
            // Direct B2C carts never prefetch invoices.
            if (IsDirectB2C)
                return;

            // && binds tighter than ||, so this returns when there is no customer, when the block
            // message is not "block", or when neither the outstanding-invoice limit nor the
            // credit-terms check is on. For example, "block" with
            // MaximumNumberOfOutstandingInvoices true and CreditTerms false goes on to fetch.
            if (!HasCustomer ||
                Settings.CloudSettings?.SettingsCreditControl?.UserCreditLimitExceededBlockMessage != "block" ||
                Settings.CloudSettings?.SettingsCreditControl?.MaximumNumberOfOutstandingInvoices != true &&
                Settings.CloudSettings?.SettingsCreditControl?.CreditTerms != true)
            {
                return;
            }

            RunInBackground(async () =>
            {
                // The cooldown key holds the customer id, so each customer gets its own window.
                // The final argument, 30, is the period handed to the cooldown runner.
                // SelectedUser is read when the delegate runs, not when it is queued.
                await _cooldown.Run(CurrentSupplier, $"fetch_invoices_to_validate_cart_customer_id_{SelectedUser.User.Id}", async () =>
                {
                    await _orderRepository.FetchAndCacheCustomerOutstandingInvoicesFromCachedApiV4Async(Session.Supplier,
                                                                                                        SelectedUser.User.Id);
                }, 30);
            });
        }

        /// <summary>
        /// Picks the from-branch id in order of precedence: the id stored for the cart, then the
        /// edit parameter for "_Edit" carts, then the stored id again for document transfers. Goods
        /// received notes hand off to GetToBranch. Main carts may default to a customer or user
        /// branch. The branch name is then shown, and optionally persisted.
        /// </summary>
        private void GetFromBranch(string selectedDocumentType, bool forceSaveToLocalDb = false)
        {
            int branchId = _cart.GetCartFromBranchId(CartName);
            // The match is a case-insensitive substring test on the cart name, and it overrides
            // the stored id.
            if (CartName.Contains("_Edit", StringComparison.OrdinalIgnoreCase))
                branchId = InitialParameter.FromBranchId;
            if (CartName.Contains("DocumentTransfer", StringComparison.OrdinalIgnoreCase))
            {
                if (IsDocumentTypeGoodsReceivedNote)
                {
                    // For a goods received note only ToBranch is resolved, and FromBranch keeps
                    // whatever value it had.
                    GetToBranch(selectedDocumentType, forceSaveToLocalDb);
                    return;
                }
                else branchId = _cart.GetCartFromBranchId(CartName); // Document transfer must always get the branch from the VM branch selection
            }

            var isMainCart = CartName.Contains("MainCart", StringComparison.OrdinalIgnoreCase);
            //If the cart from location has not been changed yet and the user is a van sales rep with a selected customer, default the From branch to the customer branch for a Sales Order, otherwise to the user branch
            if (isMainCart)
            {
                bool isSalesOrder = selectedDocumentType.Contains("Sales Order", StringComparison.OrdinalIgnoreCase);
                bool isUserVsr = Session.CurrentUser.IsVanSalesRep;
                // Main carts start again from the stored id, which drops the edit override if the
                // name also contains "_Edit".
                branchId = _cart.GetCartFromBranchId(CartName);
                bool cartIsFromLocationChangedOnce = _cart.GetCartIsFromLocationChangedOnce(CartName);

                // The default applies only until the user has changed the from location once, and
                // only for a van sales rep with a selected customer. With the van-branch setting
                // false and a "Sales Order" type, the customer's branch is used; in every other
                // case the user's branch is used.
                if (isMainCart && !cartIsFromLocationChangedOnce && isUserVsr && Session.SelectedCustomer != null)
                {
                    //If setting 'SalesOrder from' branch default to van branch' is false, fallback to the previous condition
                    if (!Settings.CloudSettings.SettingsStock.ShouldSalesOrderFromBranchDefaultToVanBranch && isSalesOrder)
                        branchId = Session.SelectedCustomer.BranchId;
                    else branchId = Session.CurrentUser.BranchId;//Normal condition
                }
            }

            // A zero or negative id counts as unset, so FromBranch keeps its previous value and
            // nothing is saved.
            if (branchId <= 0)
                return;
            var branch = _branchRepository.GetBranch(CurrentSupplier, branchId);
            if (branch == null)
                return;

            FromBranch = branch?.Name;
            // This writes back the resolved id, which may be a default chosen above rather than
            // the one that was stored.
            if (forceSaveToLocalDb)
                _cart.UpdateCartFromBranchId(branch.Id, CartName);
        }

        /// <summary>
        /// Resolves the to-branch only from the id stored for the cart, with the same unset and
        /// missing-branch rules as GetFromBranch.
        /// </summary>
        private void GetToBranch(string selectedDocumentType, bool forceSaveToLocalDb = false)
        {
            int branchId = _cart.GetCartToBranchId(CartName);
            if (branchId <= 0)
                return;
            var branch = _branchRepository.GetBranch(CurrentSupplier, branchId);
            if (branch == null)
                return;

            ToBranch = branch?.Name;
            if (forceSaveToLocalDb)
                _cart.UpdateCartToBranchId(branch.Id, CartName);
        }
        public async Task RaiseSelectedCustomerPropertyAsync()
        {
            await RaisePropertyChanged(() => SelectedUser);
        } 
        
        /// <summary>
        /// Refreshes stock first, so that bindings re-evaluated by the SelectedUser notification
        /// and the "CatalogReload" message see current inventory.
        /// </summary>
        public override async Task ReloadAsync()
        {
            if (!EnableCartReload) return; //Do not reload document cart

            await UpdateStockQuantityAsync();
            await RaisePropertyChanged(() => SelectedUser);
            MessagingCenter.Send<object>(this, "CatalogReload");
        }

        /// <summary>
        /// Gathers the product ids of the cart lines, fetches those products fresh, and copies each
        /// variation's Inventory onto the matching cart variation by id. Each matching line is then
        /// saved back to the local cart. An empty cart, or an empty fetch result, returns before
        /// anything changes.
        /// </summary>
        private async Task UpdateStockQuantityAsync()
        {
            if (!EnableCartReload) return; //Do not reload document cart

            var cartItems = GetCartItems();
            IList<int> updatedItemIds = new List<int>();
            foreach (var cartItem in cartItems)
            {
                updatedItemIds.Add(Convert.ToInt32(cartItem.ProductId));
            }
            if (updatedItemIds.Count == 0) return;

            var updatedProducts = await _productRepository.FetchAndCacheProductsAsync(Session.Supplier, updatedItemIds);
            if (updatedProducts.Count == 0) return;
            foreach (var updatedCartItem in updatedProducts)
            {
                // The lookup matches on Product.Id. Several lines for the same product are all
                // updated.
                var itemsToBeUpdated = cartItems.Where(i => i.Product.Id == updatedCartItem.Id).ToList();
                if (itemsToBeUpdated.Count > 0)
                {
                    foreach (var item in itemsToBeUpdated)
                    {
                        foreach (var variation in item.Product.Variations)
                        {
                            var matchingVariation = updatedCartItem.Variations.FirstOrDefault(i => i.Id == variation.Id);
                            if (matchingVariation != null)
                            {
                                // Only Inventory is copied. Prices and other fields stay as they
                                // were, and variations missing from the fresh product keep their
                                // old inventory.
                                variation.Inventory = matchingVariation.Inventory;
                            }
                        }
                        // Every line whose product came back is saved, even if none of its
                        // variations matched.
                        _cart.UpdateCartItem(item, CartName);
                    }
                }
            }
        }

        private void UpdateCouponPriceHistory()
        {
            foreach (var item in Items)
            {
                ApplyCouponsIfNeeded(item);
            }
        }

        /// <summary>
        /// The argument is only null-checked. The loops run over AppliedCoupons × Items, and for
        /// each pair the history entry is recorded before the coupon is applied and coupons are
        /// re-evaluated.
        /// </summary>
        private void InitializeCouponPriceHistory(IList<CouponItemViewModel> couponVm)
        {
            if (couponVm != null)
            {
                foreach (var appliedCoupon in AppliedCoupons)
                {
                    foreach (var cartItem in Items)
                    {
                        _productPriceHistoryService.AddProductPriceHistory(cartItem, appliedCoupon);
                        ApplyCouponOnCartItem(appliedCoupon, cartItem);
                        ApplyCouponsIfNeeded(cartItem);
                    }
                }
            }
        }
        private void AddCouponToPriceHistory(CouponItemViewModel couponVm)
        {
            foreach (var cartItem in Items)
            {
                _productPriceHistoryService.AddProductPriceHistory(cartItem, couponVm);
            }
        }
        private void AddCouponToPriceHistory(CouponItemViewModel couponVm, CartItemViewModel cartItemViewModel)
        {
            _productPriceHistoryService.AddProductPriceHistory(cartItemViewModel, couponVm);
        }
        /// <summary>
        /// Removes the coupon's history from every line and from package children, then refreshes
        /// the line through UpdateItem. The single-item overload below does neither of these extra
        /// steps.
        /// </summary>
        private void RemoveCouponFromPriceHistory(CouponItemViewModel couponVm)
        {
            foreach (var cartItem in Items)
            {
                _productPriceHistoryService.RemoveProductCouponPriceHistory(cartItem, couponVm);

                if (cartItem.IsPackageParent)
                {
                    foreach (var item in cartItem.PackageItems)
                    {
                        _productPriceHistoryService.RemoveProductCouponPriceHistory(item, couponVm);
                    }
                }

                UpdateItem(cartItem);
            }
        }

        private void RemoveCouponFromPriceHistory(CouponItemViewModel couponVm, CartItemViewModel cartItemViewModel)
        {
            _productPriceHistoryService.RemoveProductCouponPriceHistory(cartItemViewModel, couponVm);
        }

        /// <summary>
        /// Carries price history from the product as it was onto the rebuilt one. Composite
        /// components and their child products are paired by index, so both trees must have the
        /// same shape; ElementAt throws if the old tree has fewer entries.
        /// </summary>
        private void InheritPriceHistory(WpProduct unrebuildProduct, WpProduct rebuildProduct)
        {
            if (unrebuildProduct == null || rebuildProduct == null) { return; }
            rebuildProduct.ProductPriceHistory = unrebuildProduct.ProductPriceHistory;

            if (rebuildProduct.IsComposite)
            {
                var rebuildComponents = rebuildProduct.CompositeProductDetails.CompositeComponents;
                var unrebuildComponents = unrebuildProduct.CompositeProductDetails.CompositeComponents;

                for (int i = 0; i < rebuildComponents.Count(); ++i)
                {
                    var rebuildComponent = rebuildComponents.ElementAt(i);
                    var unrebuildComponent = unrebuildComponents.ElementAt(i);

                    for (int j = 0; j < rebuildComponent.Products.Count(); ++j)
                    {
                        var rebuildCompositeChild = rebuildComponent.Products.ElementAt(j);
                        var unrebuildCompositeChild = unrebuildComponent.Products.ElementAt(j);

                        // Each child's existing entries are cleared before the old child's entries
                        // are added, so the history is replaced rather than appended.
                        rebuildCompositeChild.ProductPriceHistory.Clear();
                        rebuildCompositeChild.ProductPriceHistory.AddRange(unrebuildCompositeChild.ProductPriceHistory);
                    }
                }
            }
        }

        /// <summary>
        /// A null or empty history leaves the child unchanged. Prices are updated only when the
        /// newest history entry is a coupon discount: regular price becomes the most prior price,
        /// and unit price becomes the discounted price.
        /// </summary>
        private void UpdateCompositeChildProductPrice(Models.Alvevo.CartLineItem cartCompositeChild, CartItemViewModel compositeChild)
        {
            if (cartCompositeChild?.Product?.ProductPriceHistory?.IsNullOrEmpty() ?? true)
            {
                return;
            }

            var latestAppliedCouponHistory = cartCompositeChild.Product.ProductPriceHistory.LastOrDefault();

            if (latestAppliedCouponHistory is CouponDiscountPriceHistoryModel discountHistory)
            {
                compositeChild.ProductRegularPrice = _productPriceHistoryService.GetMostPriorProductPrice(cartCompositeChild.Product, true, false);
                compositeChild.ProductUnitPrice = discountHistory.ProductPriceAfterCouponDiscount;
            }
        }

        /// <summary>
        /// Sums price × quantity over the lines that pass every restriction type the coupon
        /// defines. A line's price is its history entry for this coupon alone, or its most prior
        /// price if there is none. Example: a line with quantity 2 and a discounted price of 8 adds
        /// 16, and an excluded line adds nothing. An empty cart returns Total.
        /// </summary>
        public decimal GetLineItemTotalBasedOnCouponUsageRestriction(CouponItemViewModel couponVm, CartItemViewModel item)
        {
            if (Items.IsNullOrEmpty())
            {
                return Total;
            }

            var appliedProductInclusionIds = couponVm.Coupon.ProductIds;
            var appliedProductExclusionIds = couponVm.Coupon.ExcludedProductIds;
            var appliedCategoryInclusionIds = couponVm.Coupon.ProductCategoryIds;
            var appliedCategoryExclusionIds = couponVm.Coupon.ExcludedProductCategoryIds;

            List<CartItemViewModel> cartItemsThatPassCouponRestriction = new List<CartItemViewModel>();

            foreach (var cartItem in Items)
            {
                // Each restriction is checked only when the coupon defines it, so a coupon with no
                // restrictions counts every line.
                if (couponVm.CouponHasProductsInclusions && !IsCartItemCouponRestrictionPassed(ProductInclusion, couponVm, cartItem)) continue;
                if (couponVm.CouponHasProductsExclusions && !IsCartItemCouponRestrictionPassed(ProductExclusion, couponVm, cartItem)) continue;

                if (couponVm.CouponHasCategoriesInclusions && !IsCartItemCouponRestrictionPassed(CategoryInclusion, couponVm, cartItem)) continue;
                if (couponVm.CouponHasCategoriesExclusions && !IsCartItemCouponRestrictionPassed(CategoryExclusion, couponVm, cartItem)) continue;

                cartItemsThatPassCouponRestriction.Add(cartItem);
            }

            decimal lineItemTotal = 0;

            foreach (var item1 in cartItemsThatPassCouponRestriction)
            {
                var coupons = new List<CouponItemViewModel> { couponVm};
                var couponDiscountHistory = _productPriceHistoryService.GetLatestCoupon(item1, coupons);
                var productPrice = couponDiscountHistory == null ? _productPriceHistoryService.GetMostPriorProductPrice(item1) : couponDiscountHistory.ProductPriceAfterCouponDiscount;

                productPrice *= item1.Quantity;
                lineItemTotal += productPrice;
            }

            return lineItemTotal;
        }

        public decimal GetMostPriorProductPrice(ILineItemViewModel lineItemViewModel, bool isRegularPrice = false)
        {
            return _productPriceHistoryService.GetMostPriorProductPrice(lineItemViewModel, isRegularPrice);
        }

        public async Task InitializeAvailableProductLicensesAsync(bool isForced = false)
        {
            AvailableProductLicenses = await _productRepository.FetchAndCacheProductLicenseTypeAsync(Session.Supplier, isForced);
        }

        public async Task AnnotateEditModeCustomerProductLicensesDataAsync(WpUser cartCustomer)
        {
            await _userRepository.AnnotateEditModeCustomerProductLicensesData(CurrentSupplier, cartCustomer);
        }

        /// <summary>
        /// Works only when incoterms are enabled for the current document type. The default is
        /// saved to the cart only if at least one field is non-empty, so an all-empty default never
        /// overwrites a stored incoterm.
        /// </summary>
        public void InitializeDefaultIncoterm()
        {
            if (!IsIncotermEnabled())
                return;

            IncotermSelectionBarViewModel.InitializeDefaultIncoterm("CartPage");

            var incotermSelected = new Models.IncotermModel
            {
                IncotermType = IncotermSelectionBarViewModel?.SelectedIncotermType ?? string.Empty,
                IncotermFrom = IncotermSelectionBarViewModel?.SelectedIncotermFrom ?? string.Empty,
                IncotermTo = IncotermSelectionBarViewModel?.SelectedIncotermTo ?? string.Empty
            };

            if (!string.IsNullOrEmpty(incotermSelected.IncotermType)
                || !string.IsNullOrEmpty(incotermSelected.IncotermFrom)
                || !string.IsNullOrEmpty(incotermSelected.IncotermTo))
            {
                _cart.UpdateCartIncoterm(CartName, incotermSelected);
            }
        }

        public bool IsIncotermEnabled()
        {
            return _tradeAgreement.IsTradeAgreementValidationEnabled(SelectedDocumentType);
        }

        /// <summary>
        /// Copies the incoterm from the chosen delivery address into the selection bar, then raises
        /// its change notification so bound views refresh.
        /// </summary>
        private void UpdateIncotermUponSelectingDeliveryAddress()
        {
            if (IsIncotermEnable)
            {
                _tradeAgreement.AnnotateIncotermSelectionBarFromAddress(IncotermSelectionBarViewModel, DeliveryWpAddress);
                IncotermSelectionBarViewModel.RaiseIncotermPropertyChanged();
            }
        }
        /// <summary>
        /// A totalQuantity of -1 means "use the line's own quantity". Any other value, including 0,
        /// is priced as given; for example, 12 gets the price for 12 units.
        /// </summary>
        public Models.Alvevo.PriceAndTradeAgreementInfo GetPriceAndTradeAgreementInfo(ILineItemViewModel lineItemViewModel, bool returnRegularPriceByDefault = false, decimal totalQuantity = -1)
        {
            var quantity = totalQuantity != -1 ? totalQuantity : lineItemViewModel.Quantity;

            return _productIntegrity.GetDynamicPrice(lineItemViewModel.Product,
                                                    lineItemViewModel.SelectedVariation.Id,
                                                    quantity,
                                                    lineItemViewModel.TradeAgreementValidationModel,
                                                    returnRegularPriceByDefault);
        }
        /// <summary>
        /// Returns true when the line must be treated as changed. Null info or an edited price
        /// always gives true. It returns false only when the regular price equals the fresh base
        /// price (the overwritten base wins over Value), the persisted price equals the effective
        /// price, and the counts of non-coupon discounts match. Only the counts are compared, not
        /// the discount contents.
        /// </summary>
        public bool IsTradeAgreementChanged(ILineItemViewModel lineItemViewModel, Models.Alvevo.PriceAndTradeAgreementInfo priceAndTradeAgreementInfo)
        {
            bool result = true;
            // If the price is edited, or there is no PriceAndTradeAgreementInfo, skip checks as to reset the line item trade agreement and apply price edited would be unnecessarily difficult
            if (priceAndTradeAgreementInfo == null || lineItemViewModel.IsPriceEdited)
                return result;

            var freshBasePriceBeforeDiscount = priceAndTradeAgreementInfo.OverwrittenBasePriceBeforeDiscount ?? priceAndTradeAgreementInfo.Value; // Product's base price, by quantity and cost price basis
            var freshEffectivePrice = priceAndTradeAgreementInfo.EffectiveValue; // The result of the discounts applied
            var persistedUnitPrice = GetMostPriorProductPrice(lineItemViewModel);
            var productPriceHistory = lineItemViewModel.Discounts; //The discounts applied on the line item so far. Structured like so: [Credit Note 100 SGD] --> [Promotion 10% OFF] --> [Product Price 200 SGD]
            var lineItemDiscountList = productPriceHistory?.Where(i => !(i is Models.Alvevo.CouponDiscount)) ?? new List<Models.Alvevo.Discount>();
            var freshDiscountList = priceAndTradeAgreementInfo.Discounts; //The result of the discounts with which to check against
            var freshDiscountCount = freshDiscountList?.Count() ?? 0;
            var noDiscountsChangedInTradeAgreement = lineItemDiscountList.Count() == freshDiscountCount;

            if (lineItemViewModel.ProductRegularPrice == freshBasePriceBeforeDiscount
                && persistedUnitPrice == freshEffectivePrice
                && noDiscountsChangedInTradeAgreement)
                result = false;

            return result;
        }

        /// <summary>
        /// Only an explicit true enables V2; a missing setting reads as off.
        /// </summary>
        public bool IsTradeAgreementV2Enabled => Settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled == true;

        /// <summary>
        /// Rebuilds a view model for each top-level line (children are excluded), then sorts,
        /// indexes and annotates the results before assigning Items. The stored cart is replaced
        /// only when some line's customer differed or a rebuild was forced.
        /// </summary>
        private void UpdateItemsV2(bool forceRebuild = false, bool isSubscriptionDisabled = false, bool isPriceRebuildDisabled = false)
        {
            var cartItems = GetCartItems().Where(i => !i.IsChild);
            var branchId = GetBranchId();
            var user = Session.SelectedCustomer;

            // Handlers stay detached while lines are rebuilt and Items is swapped, and are
            // attached again at the end unless isSubscriptionDisabled is set.
            UnsubscribeToChangesToItems();

            var updatedCartItems = new List<Models.Alvevo.CartLineItem>();
            var updatedItems = new List<CartItemViewModel>();
            var productsHaveChanged = false;

            var isCustomPriceEditedUpdatable = Settings.CloudSettings.SettingsDocument.CustomDiscount.IsPriceEditedUpdatable;

            var incotermSelected = Session?.TradeAgreementValidationModel?.SelectedIncoterm;

            var variationIds = new List<int> { };
            var rawProductIds = cartItems.Select(i => i.ProductId).ToList();

            // Products are loaded in one batch. With no lines, null is passed on.
            var products = rawProductIds.IsNullOrEmpty() ? null : _productRepository.GetProducts(CurrentSupplier, rawProductIds);
            var cart = _cart.GetCartFromLocalDatabase(CartName);

            foreach (var cartItem in cartItems)
            {
                // A line counts as changed when its stored customer differs from the selected one
                // (including when no customer is selected), or when a rebuild is forced.
                var userChanged = cartItem.UserId != user?.Id || forceRebuild;

                // This is set before the price-edit rule below, so a customer change still causes
                // the stored cart to be replaced even for price-edited lines.
                productsHaveChanged |= userChanged;

                // When IsPriceEditedUpdatable is true, every line is rebuilt. When it is false,
                // price-edited lines are never rebuilt, and other lines are rebuilt only if they
                // changed.
                userChanged = isCustomPriceEditedUpdatable || (!cartItem.IsPriceEdited && userChanged);

                if (cartItem.IsPriceEdited)
                {
                    // Do not explicitly set the base price by to regular price when the doc type is a document transfer and discounts exist
                    var existingDiscounts = !IEnumerableExtensionMethods.IsNullOrEmpty(cartItem?.Discounts);
                    // This is an exact name comparison, unlike the case-insensitive substring
                    // checks used for branches.
                    var skipSettingBasePriceByRegularPrice = CartName == "DocumentTransfer" && existingDiscounts;
                    if (!skipSettingBasePriceByRegularPrice)
                        cartItem.ProductUnitPrice = cartItem.ProductRegularPrice;

                }

                var updatedItemViewModel = ToCartItemViewModel(cartItem, user, branchId,
                    shouldRebuild: userChanged, products, cart, variationIds, incotermSelected, isPriceRebuildDisabled);

                // History is set up on the rebuilt view model before the approval flag is worked
                // out and before it is mapped back to a cart line.
                _productPriceHistoryService.InitializeRequiredProductPriceHistory(updatedItemViewModel);
                _lineItemPriceExecutor.UpdateIsPriceApprovalNeeded(updatedItemViewModel, SelectedDocumentType);

                updatedItems.Add(updatedItemViewModel);

                var updatedCartItem = GetUpdatedCartItemFromCartItemViewModelData(updatedItemViewModel, cartItem);

                updatedCartItems.Add(updatedCartItem);
            }

            var sortedUpdatedItems = GetSortedItemViewModels(updatedItems);

            IndexItems(sortedUpdatedItems);

            // Trade-agreement data is attached after indexing and before Items is replaced.
            _tradeAgreementV2.AnnotateCartItemRelatedModel(sortedUpdatedItems);

            Items = sortedUpdatedItems;

            if (!isSubscriptionDisabled)
                SubscribeToChangesToItems();

            // Without a customer change or a forced rebuild, the rebuilt lines update only the
            // view and are not saved to the local cart.
            if (productsHaveChanged)
                _cart.ReplaceCartItems(updatedCartItems, CartName);

            UpdateViewState();
        }
    }
}
