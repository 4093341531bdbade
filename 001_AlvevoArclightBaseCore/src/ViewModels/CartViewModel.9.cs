using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Humanizer;
using ReactiveUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class CartViewModel : BasePriceViewModel<CartParameter>, IAddToCartContainer, IPriceEditorConsumer
    {
        #region Private Methods

        private ItemViewModels.CartItemViewModel ToCartItemViewModel(Alvevo.Arclight.Base.Core.Models.Alvevo.CartLineItem cartItem, WpUser selectedUser, int branchId, bool shouldRebuild = false, IList<Alvevo.Arclight.Base.Core.Models.WordPress.WpProduct> allProducts = null, Cart cartDetails = null, IList<int> notVisibleProductIds = null, IncotermModel documentLevelIncoterm = null, bool isPriceRebuildDisabled = false)
        {
            ItemViewModels.CartItemViewModel cartItemVm = null;
            Alvevo.Arclight.Base.Core.Models.WordPress.WpProduct product = cartItem.Product;
            cartItem.TradeAgreementValidationModel = _tradeAgreement.GetDefaultTradeAgreementValidationIncoterm(this, cartItem);
            // The product is looked up again when a rebuild is requested or the line has no
            // product. With a preloaded list, the match is on either the line's ProductId or its
            // current product id. If nothing is found, the existing product is kept.
            if (shouldRebuild || product is null)
            {
                WpProduct rebuildProduct = allProducts is null ? this._productRepository.GetProduct(CurrentSupplier, cartItem.ProductId, cartItem.TradeAgreementValidationModel) : allProducts.FirstOrDefault(i => i.Id == cartItem.ProductId || i.Id == cartItem.Product?.Id);
                // Price history is carried over before the line's product is replaced, because
                // after the swap the old product is no longer reachable here.
                InheritPriceHistory(product, rebuildProduct);
                product = rebuildProduct ?? product;

                cartItem.IsPartOfMixedSkuGroup = product.IsPartOfMixedSkuGroup;

                // Tax class and rate are recomputed only on rebuild, since they depend on the
                // customer's tax exemption and the sales-return mode, which can change between
                // rebuilds.
                string taxClass = CartService.GetTaxClassForCartItem(selectedUser?.IsTaxExempted, SalesReturnValidationMode, cartItem, product);
                cartItem.TaxClass = taxClass;
                cartItem.TaxRate = _tax.GetTaxRate(taxClass);
            }

            _cart.AnnotateCartItemProductVisibility(cartItem, notVisibleProductIds);

            // Bundle, composite and plain lines each build their own view model. Only the plain
            // branch passes cart details and the document-level incoterm.
            if (cartItem.IsBundleParent)
            {
                cartItemVm = GetCartItemViewModel(cartItem, product, selectedUser, branchId);
                ObservableCollection<ItemViewModels.CartItemViewModel> packageItems = new ObservableCollection<ItemViewModels.CartItemViewModel>();
                IEnumerable<WpBundleProduct> bundleProducts = product.BundleProductDetails.BundleProducts;
                // Every bundle child must match a bundle product with the same product id,
                // otherwise First throws. In this branch PackageChildren is not null-guarded.
                for (int i = 0; i < cartItem.PackageChildren.Count(); i++)
                {
                    Alvevo.Arclight.Base.Core.Models.Alvevo.CartLineItem childCartItem = cartItem.PackageChildren.ElementAt(i);
                    WpBundleProduct bundleProduct = bundleProducts.First(
                        i => i.Product.Id == childCartItem.Product.Id);
                    ItemViewModels.CartItemViewModel packageItem = GetCartItemViewModel(childCartItem, bundleProduct.Product, selectedUser, branchId);
                    // The leading "- " marks a child row under its parent in the cart list.
                    packageItem.ProductDisplayName = $"- {packageItem.ProductDisplayName}";
                    packageItems.Add(packageItem);
                }

                cartItemVm.PackageItems = packageItems;
            }
            else if (cartItem.IsCompositeParent)
            {
                cartItemVm = GetCartItemViewModel(cartItem, product, selectedUser, branchId);
                ObservableCollection<ItemViewModels.CartItemViewModel> packageItems = new ObservableCollection<ItemViewModels.CartItemViewModel>();
                // For composites a null PackageChildren is treated as empty, giving a parent with
                // no package items and sums of zero.
                IList<Alvevo.Arclight.Base.Core.Models.Alvevo.CartLineItem> compositeChildItems = cartItem.PackageChildren ?? new List<Alvevo.Arclight.Base.Core.Models.Alvevo.CartLineItem>();
                for (int i = 0; i < compositeChildItems.Count(); i++)
                {
                    Alvevo.Arclight.Base.Core.Models.Alvevo.CartLineItem childCartItem = compositeChildItems.ElementAt(i);
                    WpProduct compositeChildProduct = childCartItem.Product;
                    // Children without a product are skipped. They add nothing to the parent's
                    // summed prices or reward points.
                    if (compositeChildProduct != null)
                    {
                        string taxClass = CartService.GetTaxClassForCartItem(selectedUser?.IsTaxExempted ?? false, SalesReturnValidationMode, childCartItem, compositeChildProduct);
                        childCartItem.TaxClass = taxClass;
                        childCartItem.TaxRate = _tax.GetTaxRate(taxClass);
                        ItemViewModels.CartItemViewModel childCartItemVm = GetCartItemViewModel(childCartItem, compositeChildProduct, selectedUser, branchId);
                        UpdateCompositeChildProductPrice(childCartItem, childCartItemVm);
                        // In a document transfer the child keeps the unit price carried on the
                        // transferred line, and is flagged as edited so that price is not
                        // replaced.
                        if (CartName == "DocumentTransfer")
                        {
                            childCartItemVm.ProductUnitPrice = childCartItem.ProductUnitPrice;
                            childCartItemVm.IsPriceEdited = true;
                        }

                        childCartItemVm.CompositeDiscountPercentage = childCartItem.CompositeComponentDiscountPercentage;
                        childCartItemVm.ProductDisplayName = $"- {childCartItemVm.ProductDisplayName}";
                        packageItems.Add(childCartItemVm);
                    }
                }

                cartItemVm.PackageItems = packageItems;
                // The parent's display prices are the children's tax-inclusive prices times
                // quantity. For example, children at 10 x 2 and 5 x 1 give 25.
                decimal displayPriceDiscountExTax = packageItems.Sum(i => i.ProductTaxInclusiveRegularPrice * i.Quantity);
                decimal displayActualPriceDiscountExTax = packageItems.Sum(i => i.ProductTaxInclusiveUnitPrice * i.Quantity);
                if (cartItemVm.Product.IsPricedIndividually)
                {
                    // An individually priced composite takes the sum of its children's unit price
                    // x quantity. The exception is a document transfer whose parent already has
                    // discounts, which keeps the price it arrived with.
                    if (CartName != "DocumentTransfer" || cartItemVm.Discounts.IsNullOrEmpty())
                    {
                        cartItemVm.ProductUnitPrice = packageItems.Sum(i => i.ProductUnitPrice * i.Quantity);
                    }
                }

                cartItemVm.ParentProductTaxInclusiveRegularPrice = displayPriceDiscountExTax;
                cartItemVm.ParentProductTaxInclusiveUnitPrice = displayActualPriceDiscountExTax;
                cartItemVm.ParentTaxInclusiveTotal = displayActualPriceDiscountExTax;
                // These values are set after the view model is built, so Total and
                // ProductUnitPrice are raised explicitly to refresh bindings.
                cartItemVm.RaisePropertyChanged(() => cartItemVm.Total);
                cartItemVm.RaisePropertyChanged(() => cartItemVm.ProductUnitPrice);
                if (IsRewardAvailable)
                {
                    // With rewards on, the parent's points are the sum of its children's points.
                    cartItemVm.RewardPoints = packageItems.Sum(i => i.RewardPoints);
                }
            }
            else
            {
                cartItemVm = GetCartItemViewModel(cartItem, product, selectedUser, branchId, cartDetails, documentLevelIncoterm);
            }

            // The price executor runs only on a rebuild that is not price-disabled. It runs after
            // package items and composite sums are set, so it sees the final line.
            if (shouldRebuild && !isPriceRebuildDisabled)
            {
                _lineItemPriceExecutor.UpdateProductPrice(cartItemVm);
            }

            return cartItemVm;
        }

        private ItemViewModels.CartItemViewModel GetCartItemViewModel(Alvevo.Arclight.Base.Core.Models.Alvevo.CartLineItem cartItem, WpProduct product, WpUser selectedUser, int branchId, Cart cartDetails = null, IncotermModel documentLevelIncoterm = null)
        {
            // The line price can be edited only when editing is allowed overall and the product is
            // variable, or is a bundle not priced individually.
            var canEditProductPrice = CanEditPrice && (product.IsVariable || (product.IsBundle && !product.IsPricedIndividually));
            // The type checks run in order: stock-count lines first, then sales-return lines, then
            // the plain cart line.
            if (cartItem is StockCountCartItem stockCountCartItem)
            {
                return new OrderPromptingCartItemViewModel(this, selectedUser, PointConguration, product, stockCountCartItem, CurrencySymbol, canEditProductPrice, branchId, CartName, _productIntegrity, _cart, _lineItemPriceExecutor, Settings, _reward, _tax, _lineItemDiscountService, CurrentUser, IsDirectB2C);
            }

            if (cartItem is Alvevo.Arclight.Base.Core.Models.Alvevo.SalesReturnCartLineItem salesReturnCartLineItem)
            {
                // In a minimum stock holding cart, sales-return lines get the minimum stock
                // holding view model, and the document-price fallback below is not applied.
                if (BaseCatalogProductItemViewModel.IsMinimumStockHoldingCart(this))
                {
                    return new MinimumStockHoldingCartItemViewModel(this, selectedUser, product, cartItem, branchId, _productIntegrity, _cart, _lineItemPriceExecutor, Settings, _reward, _tax, _lineItemDiscountService, CurrentUser);
                }

                // A zero unit price on a return line falls back to the price from the source
                // document. Any non-zero price is kept.
                if (cartItem.ProductUnitPrice == 0)
                {
                    cartItem.ProductUnitPrice = salesReturnCartLineItem.UnitPriceBasedOnDocument;
                }

                return new SalesReturnCartItemViewModel(this, selectedUser, product, cartItem, CurrencySymbol, branchId, CartName, SalesReturnValidationMode, _productIntegrity, _cart, _lineItemPriceExecutor, Settings, _reward, _tax, _lineItemDiscountService, CurrentUser);
            }

            return new ItemViewModels.CartItemViewModel(this, selectedUser, PointConguration, product, cartItem, CurrencySymbol, canEditProductPrice, branchId, CartName, _productIntegrity, _cart, _lineItemPriceExecutor, Settings, _reward, _tax, _lineItemDiscountService, CurrentUser, IsEditMode, cartDetails, this._tradeAgreement, documentLevelIncoterm, IsPriceRelatedInformationDisabled);
        }

        private bool SwitchUser()
        {
            // Returns true at once. The customer picker and the switch run in the background,
            // after the caller has continued.
            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    WpUser selectedUser = await Navigation.GoToCustomersPageAsync(NorroVoEnum.None);
                    // Nothing changes when the picker is cancelled or the same customer is chosen
                    // again.
                    if (selectedUser != null && SelectedUser.User?.Id != selectedUser.Id)
                    {
                        // Clear existing incoterm when selected user has changed
                        Session.SetIncoterm(null);
                        // The incoterm is cleared before the new customer is set, so the old
                        // customer's incoterm is not applied to the new one.
                        Session.SetSelectedCustomer(selectedUser);
                        CurrencySymbol = Settings.CurrencySymbol;
                        IsSelectedUserChanged = true;
                        // Allows the screen to initialize again, so the cart reloads for the new
                        // customer.
                        ShouldPreventInitialize = false;

                        await RaisePropertyChanged(() => SelectedUser);
                    }
                });
            });

            return true;
        }
        /// <summary>
        /// Warning: Sets the CheckoutAddons to the checkout addon service
        /// thus, overwriting any CheckoutAddons stored there
        /// </summary>
        private async Task ProceedAsync()
        {
            if (!CanProceed)
            {
                return;
            }

            // Validation runs first. Its error list decides whether the order may proceed.
            SaveCheckoutAddonThenValidateOrderViaApi();

            // A null error list is treated as having no errors.
            if (PlaceOrderErrorMessages is null)
            {
                PlaceOrderErrorMessages = new ObservableCollection<string>();
            }

            if (PlaceOrderErrorMessages.Any())
            {
                UpdateCartUiState();
                return;
            }

            RunInBackground(async () =>
            {
                // The minimum stock holding step is awaited before the other step.
                await ProceedMinimumStockHoldingAsync();
                await ProceedNonMinimumStockHoldingAsync();
            });
        }

        private List<Alvevo.Arclight.Base.Core.Models.Alvevo.CartLineItem> GetCartItems(bool isReloading = false)
        {
            // The cached list is reused unless a reload is requested. An empty cache always causes
            // a reload.
            if (!isReloading)
            {
                if (!_cartItems.IsNullOrEmpty())
                {
                    return _cartItems;
                }
            }

            List<Alvevo.Arclight.Base.Core.Models.Alvevo.CartLineItem> cartItems = _cart.GetCartItems(CartName).ToList();

            // Submission carts have their totals and subtotals recomputed on every load.
            if (UiUtils.IsSubmissionCart(this))
            {
                CartService.SetTotalAndSubtotalInOrderItemsForSubmission(
                    cartItems,
                    false);
            }

            // The same list instance is cleared and refilled, so holders of the returned list see
            // the new contents.
            _cartItems.Clear();
            _cartItems.AddRange(cartItems);

            return _cartItems;
        }

        private async Task GoToOrderConfirmationAsync()
        {
            // Checkout add-ons are saved before the order is read from RAM, so the order includes
            // them.
            SaveCheckoutAddonAfterEditing();
            WpOrder order = GetCartFromRam();

            await _cart.AnnotateOfflineDocumentNumberAsync(order);

            IList<WpStockCountEventItem> stockCountEventItems = _cart.GetCartItemsAsStockCountEventItems(CartName);
            // Credit and validation checks apply only to orders with a customer that are not
            // direct B2C.
            if (HasCustomer && !IsDirectB2C)
            {
                FetchAndCacheOutstandingInvoicesForSelectedUser();

                SaveCheckoutAddonThenValidateOrderViaApi();
                if (IsValidationFailing)
                {
                    return;
                }

                if (string.Equals(CartName, "DocumentTransfer", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var cartItem in order.LineItems)
                    {
                        // Only parent lines that came from another document are checked. Child
                        // lines are skipped.
                        if (!cartItem.IsChild && cartItem.TransferredFrom != null)
                        {
                            if (SelectedDocumentType == "Invoice" || SelectedDocumentType == "Goods Received Note")
                            {
                                // All lines sharing the LineItemId are summed and compared to what
                                // is still untransferred. For example, lines of 3 and 4 against an
                                // untransferred 6 give 7, which is rejected.
                                var transferredQuantity = order.LineItems.Where(i => 
                                    i.LineItemId == cartItem.LineItemId).ToList().Sum(i => i.Quantity);

                                if (transferredQuantity <= cartItem.UntransferredQuantity)
                                {
                                    continue;
                                }
                                else
                                {
                                    await Dialog.AlertAsync("Transferred quantity is greater than untransferred quantity", "Invalid Document Transfer");
                                    return;
                                }
                            }
                            else
                            {
                                // Only Invoice and Goods Received Note documents can be
                                // transferred. Any other type stops navigation.
                                await Dialog.AlertAsync("Invalid document type for document transfer", "Invalid Document Type");
                                return;
                            }
                        }
                    }
                }
             }

            // Navigation should only be performed if user has sufficient credit, so run this at the end of its tasks
            await EnsureSingleNavigationAsync(async () =>
            {
                if (Session.Supplier.IsFfm)
                {
                    // For this supplier type the order counts as new unless the screen was opened
                    // in edit mode.
                    order.IsCreating = InitialParameter.Mode != Mode.Edit;
                }

                await Navigation.GoToOrderDetailPageAsync(new OrderParameter(order)
                {
                    Mode = Mode.Confirmation,
                    StockCountEventItems = stockCountEventItems,
                    CartName = CartName,
                    PaymentMethodItems = SelectedDocumentType == "Invoice"
                        ? MultiPaymentMethodItems.ToList()
                        : new List<DocumentItemViewModel>()
                });
            });
        }

        private async Task SaveAllCartInformationAsync()
        {
            if (IsRewardAvailable && !IsRedeemMode)
            {
                _cart.UpdatePointsEarned(CartName, TotalRewardPoints);
            }

            // The signature is uploaded and saved before the preferred delivery date is stored.
            await UploadAndSaveToCartSignatureAsync();
            UpdatePreferredDeliveryDate();
        }

        private void SaveCheckoutAddonAfterEditing()
        {
            Dictionary<string, WpCheckoutAddOn> checkoutAddOns = new Dictionary<string, WpCheckoutAddOn>();

            // Add throws on a duplicate key, so the add-on keys must be unique.
            foreach (KeyValuePair<string, WpCheckoutAddOn> checkout in CheckoutAddOns.Select(x => new KeyValuePair<string, WpCheckoutAddOn>(x.Key, x.ConvertToWpCheckoutAddon())).ToList())
            {
                checkoutAddOns.Add(checkout.Key, checkout.Value);
            }

            // This replaces every add-on stored for this cart in the service.
            _checkoutAddonService.SetCheckoutAddOns(CartName, checkoutAddOns);
        }

        private void SaveAsDraft()
        {
            if (!CanSaveAsDraft)
            {
                return;
            }

            // The menu is hidden before the confirmation dialog appears.
            IsMenuVisible = false;

            RunInBackground(async () =>
            {
                bool shouldProceed = await Dialog.ConfirmAsync(
                    AppResource.SaveAsDraftConfirmationMessage,
                    AppResource.SaveAsDraft);

                if (!shouldProceed)
                {
                    return;
                }

                // The order is built from the cart before the cart is reset, so the draft holds
                // its lines.
                WpOrder order = GetCartFromRam();

                await _cart.AnnotateOfflineDocumentNumberAsync(order);

                // Mark the order as a draft so that user can resume editing next time
                order.IsDraftOrder = true;
                _orderRepository.InsertOfflineOrder(Session.Supplier, order, "Draft");

                MessagingCenter.Send<object, WpOrder>(this, "DraftOrderCreated", order);

                // The cart is reset only after the draft is stored and announced.
                _cart.ResetCart(CartName);

                RunInForeground(() => Navigation.Close(this));
            });
        }

        /// <summary>
        /// Serves two purposes.<para/>
        /// 1. Selects the item<para/>
        /// 2. Refreshes the item e.g. to reflect permission change.<para/>
        /// </summary>
        private void SelectItem(ItemViewModels.CartItemViewModel originalCartItem)
        {
            // Selecting an item does nothing in document transfer and minimum stock holding carts.
            if (IsDocumentTransferAvailable)
            {
                return;
            }

            // Don't execute custom price editing if it's minimum stock holding page
            if (IsMinimumStockHoldingCart)
            {
                return;
            }

            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    bool isSelectedProductServiceProduct = originalCartItem.Product.IsServiceProduct;
                    if (isSelectedProductServiceProduct)
                    {
                        await Navigation.GoToServiceProductDetailPageAsync(originalCartItem);
                    }
                    else
                    {
                        WpProduct latestProductData;

                        try
                        {
                            latestProductData = await _productRepository.FetchAndCacheProductAsync(CurrentSupplier, originalCartItem.ProductId, isFilteringAccountableToUserOrUnlimitedStockItems: false);
                        }
                        catch (Exception exc)
                        {
                            // Errors are recognised by their message text. The offline-only case
                            // leaves the item without navigating.
                            if (exc.Message == nameof(OfflineOnlyAvailableException))
                            {
                                return;
                            }

                            // Only product-not-found is handled here. Any other error is rethrown.
                            if (!exc.Message.Equals(JsonApiExceptionCode.ProductNotFound))
                            {
                                // Last resort: throw it again without any protection to ensure the program stops accordingly
                                throw;
                            }

                            // Ensure product still exists
                            Session.RemoveLocalProductInfo(originalCartItem.ProductId);

                            bool shouldProceedInvalidProductNavigation = await UiService.ShowInvalidProductExecutableAlert();

                            // The item is removed only if the user confirms the alert. The local
                            // product info is removed either way.
                            if (shouldProceedInvalidProductNavigation)
                            {
                                await _cart.RemoveItemFromCartAsync(CartName, originalCartItem.ProductId);
                                // Hack: this is to highlight the first product after user navigates from Search Page
                                if (previouslySelectedItem?.ProductId == originalCartItem.ProductId)
                                {
                                    if (Items.Count > 0)
                                    {
                                        RaisePropertyChanged(() => Items);
                                        SelectedIndex = 0;
                                        UpdateCartDiscountButtonBadges();
                                        SelectedCartItem = Items[0];
                                    }
                                }
                            }

                            return;
                        }

                        if (latestProductData is null)
                        {
                            // A missing product counts as invalid only when online search is
                            // forced and the app is online. Otherwise selection silently stops.
                            if (!Settings.IsForceOnlineSearch || IsOfflineMode)
                            {
                                return;
                            }

                            // Ensure product still exists
                            bool shouldProceedInvalidProductNavigation = await UiService.ShowInvalidProductExecutableAlert();
                            Session.RemoveLocalProductInfo(originalCartItem.ProductId);

                            if (shouldProceedInvalidProductNavigation)
                            {
                                await _cart.RemoveItemFromCartAsync(CartName, originalCartItem.ProductId);

                                // Hack: this is to highlight the first product after user navigates from Search Page
                                if (previouslySelectedItem?.ProductId == originalCartItem.ProductId)
                                {
                                    if (Items.Count > 0)
                                    {
                                        RaisePropertyChanged(() => Items);
                                        SelectedIndex = 0;
                                        UpdateCartDiscountButtonBadges();
                                        SelectedCartItem = Items[0];
                                    }
                                }
                            }

                            return;
                        }
                        else if (!latestProductData.IfVisibleToUser(CurrentSupplier, CurrentUser, IsOfflineMode))
                        {
                            bool shouldProceedInvalidProductNavigation = await UiService.ShowInvalidProductExecutableAlert();

                            if (shouldProceedInvalidProductNavigation)
                            {
                                await _cart.RemoveItemFromCartAsync(CartName, originalCartItem.ProductId);
                                // Hack: this is to highlight the first product after user navigates from Search Page
                                if (previouslySelectedItem?.ProductId == originalCartItem.ProductId)
                                {
                                    if (Items.Count > 0)
                                    {
                                        RaisePropertyChanged(() => Items);
                                        SelectedIndex = 0;
                                        UpdateCartDiscountButtonBadges();
                                        SelectedCartItem = Items[0];
                                    }
                                }
                            }
                            Session.RemoveLocalProductInfo(originalCartItem.ProductId);

                            return;
                        }

                        // Note: previously, SKU group product becomes stale
                        // , this patch should mitigate the staleness
                        if (!latestProductData.IsPartOfMixedSkuGroup && originalCartItem.IsPartOfMixedSkuGroup)
                        {
                            IncotermModel documentLevelIncoterm =
                                IsTradeAgreementSelectionAllowed(originalCartItem.CartName)
                                    ? _tradeAgreement.GetDocumentLevelIncoterm()
                                    : null;

                            latestProductData = this._productRepository.EnsurePriceAndStockVariableAreCalcualted(
                                latestProductData,
                                originalCartItem.ProductId,
                                originalCartItem.TradeAgreementValidationModel,
                                documentLevelIncoterm,
                                CartName);
                        }

                        // The line's incoterm is applied to the fetched product, so the detail
                        // page shows the line's pricing terms.
                        latestProductData.SwitchSelectedIncoterm(originalCartItem.IncotermCode);

                        // Price history is copied from the cart line into the fetched product
                        // before navigation.
                        InheritPriceHistoryFromCartItem(originalCartItem, latestProductData);

                        // Used in ProductPriceHistoryPage
                        Session.SetSelectedLineItemAsync(CartName, originalCartItem);
                        bool shouldResetInventoryHighlighting = HasCustomer;
                        var cartItemInNavigation = Session.GetCartItemInRamtainment(CartName);
                        await NavigationExtensions.GoToProductDetailPageAsync(
                            Navigation,
                            section: null,
                            product: latestProductData,
                            ProductItemViewModel.IsStockOutHighlightedIfThereIsShortSupply(UiService, latestProductData, CurrentUser, Settings, documentType: SelectedDocumentType, isCartViewModel: true, CurrentSupplier),
                            shouldResetInventoryHighlighting: shouldResetInventoryHighlighting,
                            cartItemInNavigation: cartItemInNavigation);
                    }
                });
            });
        }

        private void UpdatePreferredDeliveryDate()
        {
            if (PreferredDeliveryDate.HasValue)
            {
                // SpecifyKind only relabels the value as UTC. The clock time is not converted.
                DateTime date = DateTime.SpecifyKind(PreferredDeliveryDate.Value, DateTimeKind.Utc);
                this._cart.SetPreferredDeliveryDate(CartName, date);
            }
        }

        private void SaveCheckoutAddonThenValidateOrderViaApi()
        {
            try
            {
                // A null cart name becomes an empty string, so the name checks below do not throw.
                string trimmmedCartName = (CartName ?? "").Trim();
                #region Call Checkout Addon Service
                SaveCheckoutAddonAfterEditing();
                #endregion

                // CAREFUL: These are for RAM, anything is derived in this ViewModel instead of comes from
                // library or `Session`
                WpOrder orderWithCheckoutAddon = GetCartFromRam();
                #region Set From Branch Id to Main Branch Id 

                // Rewards carts and carts whose name contains "_Edit" take the main cart's branch
                // as the from-branch. A value of 0 falls back to this cart's branch.
                bool isRewardsCart = "RewardsCart".Equals(trimmmedCartName, StringComparison.OrdinalIgnoreCase);
                bool isRedeemMode = trimmmedCartName.Contains("_Edit", StringComparison.OrdinalIgnoreCase); 

                if (isRewardsCart || isRedeemMode)
                {
                    // Set From Branch Id to Main Branch Id when cart is a redemption or return rewards type cart
                    int branchIdFromMainCart = GetBranchIdFromMainCart();
                    orderWithCheckoutAddon.FromBranchId = branchIdFromMainCart == 0 ? GetBranchId() : GetBranchIdFromMainCart();
                }
                #endregion
                if (HasPaymentMethodItems)
                {
                    // The paid amount is the sum of the outstanding amounts over the selected
                    // payment methods.
                    orderWithCheckoutAddon.PaidAmount = MultiPaymentMethodItems.Sum(i => i.OutstandingAmount);
                }
                if (IsCustomerProductLicenseEnable && !Items.IsNullOrEmpty())
                {
                    bool isProductLicenseExpired = Items.Any(i => i.IsProductLicenseExpired);
                    // A license counts as blocked when its mechanism text contains "block",
                    // matched with case sensitivity.
                    bool isProductLicenseBlocked = Items.Any(i => i.SelectedProductGroupMatchModel != null && !string.IsNullOrEmpty(i.SelectedProductGroupMatchModel.Mechanism) && i.SelectedProductGroupMatchModel.Mechanism.Contains("block"));
                    orderWithCheckoutAddon.IsProductLicenseExpired = isProductLicenseExpired;
                    orderWithCheckoutAddon.IsProductLicenseBlocked = isProductLicenseBlocked;
                }

                if (IsDocumentTypeGoodsReceivedNote)
                {
                    // Goods received notes skip the backorder quantity validator.
                    orderWithCheckoutAddon.IsQuantityBackorderValidatorBypass = true;
                }

                ValidationResult = this._validation.Validate(orderWithCheckoutAddon, trimmmedCartName);
                #region Combine the checkout addons' and document validation messages for UI

                List<string> errorMessages = new List<string>();

                if (ValidationResult.IsFailed)
                {
                    foreach (string message in ValidationResult.ErrorMessages)
                    {
                        errorMessages.Add(message);
                    }
                }

                foreach (Alvevo.Arclight.Base.Core.ItemViewModels.BaseCheckoutAddonItemViewModel checkoutAddon in CheckoutAddOns)
                {
                    // A required add-on without a value adds a "please fill" message beside the
                    // document validation errors.
                    if (checkoutAddon.IsRequired && !checkoutAddon.HasValue)
                    {
                        string translatedCheckoutAddonKey = checkoutAddon.TranslatedKey;
                        string message = string.Format(AppResource.PleaseFillFieldFormat, translatedCheckoutAddonKey);
                        errorMessages.Add(message);
                    }
                }

                // The error list is replaced on the UI thread. Any early return has to come before
                // this point.
                RunInForeground(() =>
                {
                    // Important to note that no checks required after this, early return if cannot meet criteria should occur above
                    PlaceOrderErrorMessages = errorMessages.ToObservableCollection();
                    RaisePropertyChanged(() => DisplayErrorItemsString);
                    UpdateCartUiState();
                });
                #endregion
            }
            catch (Exception exc)
            {
                // Any failure here is only printed. In that case the previous error list and
                // validation result stay as they were.
                PrintingService.PrintDebugInfo(exc);
            }
        }

        private async Task FetchLatestUserToCheckCreditLimitAsync()
        {
            // The customer is refreshed only once per screen, and only when a customer is
            // selected.
            if (SelectedUser.User is null || IsUserFetchedOnceToDoValidation)
            {
                return;
            }

            WpUser selectedUser;

            try
            {
                selectedUser = await _userRepository.FetchAndCacheUserAsync(CurrentSupplier, SelectedUser.User.Id);
            }
            catch
            {
                // If the online fetch fails for any reason, the locally cached customer is used.
                selectedUser = _userRepository.GetUser(CurrentSupplier, SelectedUser.User.Id);
            }

            Session.SetSelectedCustomer(selectedUser);
            FetchAndCacheOutstandingInvoicesForSelectedUser();
            // The cart customer is updated after outstanding invoices are fetched, so later credit
            // checks use the refreshed customer.
            _cart.UpdateCartCustomer(selectedUser, CartName, false, true, true);
            IsUserFetchedOnceToDoValidation = true;
        }

        private void SaveCartItemWithoutBatchNumber()
        {
            List<Alvevo.Arclight.Base.Core.Models.Alvevo.CartLineItem> cartItems = new List<Alvevo.Arclight.Base.Core.Models.Alvevo.CartLineItem>();
            foreach (ItemViewModels.CartItemViewModel item in Items)
            {
                // Each parent is written immediately followed by its children, and each child
                // carries the parent's CartItemId. This order and link are the only way parent and
                // child are told apart when the cart is saved.
                cartItems.Add(CartLineItemFactoryWithoutBatchNumber(item, null, false));

                // we handle sorting product as there is no way to differentiate between parent and child package when adding to cart
                if (item.IsPackageParent)
                {
                    foreach (ItemViewModels.CartItemViewModel child in item.PackageItems)
                    {
                        cartItems.Add(CartLineItemFactoryWithoutBatchNumber(child, item.CartItemId, true));
                    }
                }
            }

            _cart.AddOrUpdateCartItemsWithoutBatchNumber(cartItems, CartName, false);
        }
        #endregion
    }
}
