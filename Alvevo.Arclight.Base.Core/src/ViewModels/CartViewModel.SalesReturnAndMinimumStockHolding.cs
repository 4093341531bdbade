/*
 * Manages the cart's sales-return and minimum-stock-holding behaviour. It rebuilds item view
 * models from the stored cart lines, decides which price and checkout sections show, and either
 * proceeds to order confirmation or submits minimum stock holdings. It also copies edits from the
 * bottom-popup editors back into the matching item. Stored CartLineItems become CartItemViewModels
 * in Items, and popup edits flow from SelectedSalesReturnCartLineItem or SelectedCartLineItem into
 * Items before prices are recalculated. Branches must be loaded by InitializeForToLocations before
 * a sales-return editor is assigned, and item change handlers are unsubscribed while Items is
 * rebuilt.
 */
using Badge.Plugin.Abstractions;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Newtonsoft.Json;
using MoreLinq;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Acr.UserDialogs;
using System;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class CartViewModel : BasePriceViewModel<CartParameter>, IAddToCartContainer, IPriceEditorConsumer
    {
        /// <summary>
        /// Method localized for just the purpose of executing <see cref="UpdateAllItemsFromCartRichModelAsync"/>.
        /// Can be altered/redirected in the future.
        /// </summary>
        private void UpdateItemsSalesReturnV2(bool isSubscriptionDisabled = false)
        {
            // Child lines are filtered out, so only top-level lines get their own view model here.
            var originalCartItems = GetCartItems(true)
                .Where(i => !i.IsChild);

            var userIdToCheck = GetBranchId();

            var userSelected = Session.SelectedCustomer;

            // Handlers are detached before Items is replaced so the rebuild does not fire per-item
            // change handling; they are reattached near the end unless the caller disabled that.
            UnsubscribeToChangesToItems();

            var cartItems = new List<CartLineItem>();

            var tempCartItemViewModelList = new List<CartItemViewModel>();

            bool isUserChanged = false;

            var productIds = originalCartItems.Select(i => i.ProductId)?.ToList();

            // With no product ids the repository is not queried, and a null product list is passed
            // to each conversion.
            var productList = productIds.IsNullOrEmpty() ? null : _productRepository.GetProducts(CurrentSupplier, productIds, true);

            // The stored cart is read once and shared by every line's conversion instead of being
            // reloaded per line.
            var carts = _cart.GetCartFromLocalDatabase(CartName);

            foreach (var cartItem in originalCartItems)
            {
                // The flag is sticky: with the selected customer A and lines owned by A, B, A, the
                // first line sees false and the second and third see true, so every later view
                // model is built as user-changed.
                isUserChanged |= cartItem.UserId != userSelected?.Id; // once changed always changed from the enumerable itself.

                var cartItemViewModel = ToCartItemViewModel(cartItem, userSelected, userIdToCheck, isUserChanged, productList, carts);

                _productPriceHistoryService.InitializeRequiredProductPriceHistory(cartItemViewModel);

                tempCartItemViewModelList.Add(cartItemViewModel);

                // The line is rebuilt from the view model's data so the store can be rewritten
                // with it if any line's owner differed.
                var cartItemLineItem = GetUpdatedCartItemFromCartItemViewModelData(cartItemViewModel, cartItem);

                cartItems.Add(cartItemLineItem);
            }

            // If using CollectionMode, set view model to display list in ascending order
            ObservableCollection<CartItemViewModel> sortedItemViewModelObservableCollection =  GetSortedItemViewModels(tempCartItemViewModelList);

            // Indexing and trade-agreement annotation run on the sorted collection before it is
            // assigned, so bindings on Items only ever see the final order and annotations.
            IndexItems(sortedItemViewModelObservableCollection);
            _tradeAgreementV2.AnnotateCartItemRelatedModel(sortedItemViewModelObservableCollection);


            Items = sortedItemViewModelObservableCollection;

            if (isUserChanged)
            {
                // The stored lines are rewritten only when at least one line's owner differed from
                // the selected customer; otherwise storage is left untouched.
                _cart.ReplaceCartItems(cartItems, CartName);
            }

            if (!isSubscriptionDisabled)
            {
                // UpdateCartItemsBasedOnCartItemRelatedModel forwards its flag here through
                // UpdateAllCartLineItemsInformation, letting a caller keep handlers detached.
                SubscribeToChangesToItemsSalesReturn();
            }

            UpdateViewState();
        }

        private void UpdateCartItemPurchaseLimitStatusV2(CartItemViewModel cartItemViewModel)
        {
            // The cart service updates the limit status first so the UI refresh that follows reads
            // the new status.
            _cart.UpdateCartItemPurchaseLimitStatus(cartItemViewModel);
            cartItemViewModel.UpdateCartItemUi();
        }

        //Update Item UnitPrice & DiscountPrice RichModelV2 Required
        public void UpdateProductPrice(CartItemViewModel cartItemViewModel, bool isCurrentCartItemIncluded = true)
        {
            // Every item is re-annotated before this one is priced, so the price integrity pass
            // sees current trade-agreement data for all lines it compares against.
            _tradeAgreementV2.AnnotateCartItemRelatedModel(Items);
            _productIntegrity.UpdateProductPrice(cartItemViewModel, Items, isCurrentCartItemIncluded);
        }

        /// <summary>
        /// keep using the existing method to reduce breaking change
        /// </summary>
        public void UpdateProductPrice(CartItemViewModel cartItemViewModel, IList<CartItemViewModel> allCartItems, IList<string> relatedUpdatedCartItemIds = null, bool isCurrentCartItemIncluded = true)
        {            
            // Delegates to the cart service with the caller's own list rather than Items.
            _cart.UpdateProductPrice(cartItemViewModel, allCartItems, relatedUpdatedCartItemIds, isCurrentCartItemIncluded);
        }

        private void UpdateCartItemsBasedOnCartItemRelatedModel(bool isSubscriptionDisabled = false)
        {
            // Does nothing unless trade agreement V2 is enabled; a null cartItem asks for an
            // update with no specific line singled out.
            if (IsTradeAgreementV2Enabled)
            {
                UpdateAllCartLineItemsInformation(
                    cartItem: null,
                    isSubscriptionDisabled: isSubscriptionDisabled
                );
            }
        }


        /// <summary>
        /// Each listed mode hides prices outright, and the base class decides only when none apply.
        /// For example, a sales-return cart validated by Branch returns false, while a sales return
        /// under another validation mode falls through to the later checks.
        /// </summary>
        public override bool CanViewPrice
        {
            get
            {
                if (IsPriceRelatedInformationDisabled) return false;
                if (IsSalesReturnMode && SalesReturnValidationMode == SalesReturnValidationMode.Branch)
                {
                    return false;
                }
                if (IsDirectB2C) return false;
                if (IsMinimumStockHoldingCart)
                {
                    return false;
                }
                if (UiUtils.IsSubmissionCart(this))
                {
                    return false;
                }

                return base.CanViewPrice;
            }
        }

        private bool IsMinimumStockHoldingCart =>
            BaseCatalogProductItemViewModel.IsMinimumStockHoldingCart(this);

        public bool IsShippingMethodVisible =>
            !IsMinimumStockHoldingCart && !IsDocumentTypeGoodsReceivedNote;

        /// <summary>
        /// A minimum-stock-holding cart shows this section only for a goods received note that has
        /// checkout add-ons; any other cart always shows it.
        /// </summary>
        public bool IsAdditionalInformationVisible =>
            !IsMinimumStockHoldingCart || (IsDocumentTypeGoodsReceivedNote && HasCheckoutAddOns); // enables checkout add-ons that are applicable at GRN

        /// <summary>
        /// Even when additional information is shown, the item total stays hidden for goods
        /// received notes.
        /// </summary>
        public bool IsTotalNumberOfItemsVisible =>
            IsAdditionalInformationVisible && !IsDocumentTypeGoodsReceivedNote;

        public bool IsCartDiscountSectionVisible =>
            !IsMinimumStockHoldingCart;

        /// <summary>
        /// Minimum-stock-holding carts submit straight from the cart, hence Confirm instead of
        /// Next.
        /// </summary>
        public string NextButtonText
        {
            get
            {
                if (IsMinimumStockHoldingCart)
                {
                    return AppResource.Confirm;
                }

                return AppResource.Next;
            }
        }

        private async Task ProceedNonMinimumStockHoldingAsync()
        {
            try
            {
                // This guard and the opposite one in ProceedMinimumStockHoldingAsync ensure
                // exactly one proceed path acts for a given cart.
                if (IsMinimumStockHoldingCart) return;

                // Cart information is saved before reading the lines, so GetCartItems returns the
                // latest edits.
                await SaveAllCartInformationAsync();

                var cartItems = GetCartItems();

                if (!IsSalesReturnMode)
                {
                    // Auto-adding applies outside sales-return mode only. When it changes the
                    // lines, the store and list are refreshed, the user is alerted and the flow
                    // stops, so the user must proceed again after reviewing.
                    if (await _autoAddItemsToCart.AutoAddCartItemsIfNeededAsync(cartItems))
                    {
                        _cart.ReplaceCartItems(cartItems, CartName);

                        UpdateItems(false);

                        await Dialog.AlertAsync(AppResource.AutomaticallyAddedOrUpdatedProducts);

                        return;
                    }
                }

                await GoToOrderConfirmationAsync();
            }
            catch (InvoiceIdException iie)
            {
                // Invoice id failures get a debug print and a dedicated alert; every other
                // exception goes to the generic handler.
                PrintingService.PrintDebugInfo(iie);
                Dialog.AlertInvoiceIdException();
            }
            catch (Exception e)
            {
                await HandleExceptionAsync(e);
            }
        }

        private async Task ProceedMinimumStockHoldingAsync()
        {
            try
            {
                if (!IsMinimumStockHoldingCart) return;

                await SaveAllCartInformationAsync();

                var cartItems = GetCartItems();

                if (!IsSalesReturnMode)
                {
                    if (await _autoAddItemsToCart.AutoAddCartItemsIfNeededAsync(cartItems))
                    {
                        _cart.ReplaceCartItems(cartItems, CartName);

                        UpdateItems(false);

                        await Dialog.AlertAsync(AppResource.AutomaticallyAddedOrUpdatedProducts);

                        return;
                    }
                }

                // Submission runs in the background, so this method returns without waiting.
                // Failures there are caught by SubmitMinimumStockHoldingAsync's own handler, not
                // by this catch.
                RunInBackground(async () =>
                {
                    await SubmitMinimumStockHoldingAsync();
                });
            }
            catch (Exception e)
            {
                await HandleExceptionAsync(e);
            }
        }

        private async Task SubmitMinimumStockHoldingAsync()
        {
            try
            {
                // Without a selected user, the id falls back to its type's default value.
                var userId = SelectedUser?.User?.Id ?? default;

                // The request body is built from the cart lines as they are at this moment.
                await _personalizedCatalogRepository.UpdateMinimumStockHoldingsAsync(CurrentSupplier, userId, MinimumStockHoldingRequestBody);

                await Dialog.AlertAsync(AppResource.MinimumStockHoldingIsSubmitted);

                // The cart is cleared only after the update and the alert succeed; if the update
                // throws, the lines stay in place.
                _cart.ClearCartItems(CartName);

                // The home page is opened with a cleared stack before this view model is closed.
                await Navigation.GoToNewHomePageAndClearNavigationStackAsync(AppConfiguration.Type);
                await Navigation.Close(this);
            }
            catch (Exception e)
            {
                await HandleExceptionAsync(e, true);
            }
        }

        public bool SouldShowProceedMessage =>
            !IsMinimumStockHoldingCart && !IsValidationFailing;

        /// <summary>
        /// The body is recomputed on every read, and a null line list gives an empty body. Lines
        /// (P1, quantity 3) and (P2, quantity 0) become two items with Value 3 and 0.
        /// </summary>
        private IList<WpMinimumStockHoldingItem> MinimumStockHoldingRequestBody =>
            (GetCartItems() ?? new List<CartLineItem>())
                .Select(i => ToRequestBodyItem(i))
                .ToList();


        private static WpMinimumStockHoldingItem ToRequestBodyItem(CartLineItem source) =>
            new WpMinimumStockHoldingItem
            {
                ProductId = source.ProductId,
                Value = source.Quantity
            };

        /// <summary>
        /// Any missing level returns null rather than an empty list. The add-on is matched by
        /// exact, case-sensitive name, and only the first match's option labels are returned.
        /// </summary>
        public IList<string> ReturnReasons
        {
            get
            {
                var settingsPortal = Settings.SettingsPortal;

                if (settingsPortal is null)
                {
                    return null;
                }

                var checkoutAddOns = settingsPortal.OrderCheckoutAddons;

                if (checkoutAddOns is null)
                {
                    return null;
                }

                var returnReasonCheckoutAddOn = checkoutAddOns.FirstOrDefault(x => x.Name == "Return Reason");

                if (returnReasonCheckoutAddOn is null)
                {
                    return null;
                }

                var checkoutAddOnOptions = returnReasonCheckoutAddOn.Options;

                if (checkoutAddOnOptions is null)
                {
                    return null;
                }

                return checkoutAddOnOptions.Select(x => x.Label).ToList();
            }
        }

        /// <summary>
        /// Holds branch id and name pairs sorted by name; the setter is private so only
        /// InitializeForToLocations assigns it.
        /// </summary>
        private IList<KeyValuePair<int, string>> _branches;
        public IList<KeyValuePair<int, string>> Branches
        {
            get => _branches;
            private set
            {
                // Equals compares references here, so assigning a newly built list always raises
                // notifications.
                if (Equals(Branches, value)) return;
                _branches = value;
                // The commands are created anew on each read, so raising their names makes
                // bindings fetch fresh instances.
                RaisePropertyChanged(() => ToggleEditUnitInSalesReturnMainViewCommand);
                RaisePropertyChanged(() => ToggleEditRemarkInSalesReturnMainViewCommand);
                RaisePropertyChanged(() => ConfirmCommand);
                RaisePropertyChanged(() => Branches);
            }
        }

        private EditSalesReturnCartItemViewModel _selectedSalesReturnCartLineItem;
        public EditSalesReturnCartItemViewModel SelectedSalesReturnCartLineItem
        {
            get => _selectedSalesReturnCartLineItem;
            set
            {
                if (Equals(_selectedSalesReturnCartLineItem, value)) return;
                _selectedSalesReturnCartLineItem = value;
                RaisePropertyChanged(() => ToggleEditRemarkInSalesReturnMainViewCommand);
                RaisePropertyChanged(() => ConfirmCommand);
                RaisePropertyChanged(() => SelectedSalesReturnCartLineItem);
            }
        }

        private CartItemViewModel _currentCartItemViewModel;
        public CartItemViewModel CurrentCartItemViewModel
        {
            get => _currentCartItemViewModel;
            set
            {
                if (Equals(_currentCartItemViewModel, value)) return;
                _currentCartItemViewModel = value;
                RaisePropertyChanged(() => CurrentCartItemViewModel);
            }
        }
        
        public void UpdateParentDataFromCartItemViewModelEvent(CartLineItem cartLineItem)
        {
            // Handlers are detached only when trade agreement V2 and this customization flag are
            // both on, so the writes below do not trigger item change handling.
            var isB2B = Settings.CloudSettings?.Site?.MobileCustomization?.IsBelreVelCustomizationEnabled == true;
            var isPriceRelatedInformationDisabled = IsTradeAgreementV2Enabled && isB2B;

            if (isPriceRelatedInformationDisabled)
            {
                UnsubscribeToChangesToItems();
            }

            // At most one item may share a cart line id; SingleOrDefault throws on duplicates.
            var cartItemViewModel = Items.SingleOrDefault(x => x.CartItemId == cartLineItem.Id);
            
            ILineItemViewModel lineItem;

            // The editor is picked by mode; both expose ILineItemViewModel, so the shared fields
            // below are copied the same way.
            if (!IsSalesReturnMode)
            {
                lineItem = SelectedCartLineItem;
            }
            else
            {
                lineItem = SelectedSalesReturnCartLineItem;
            }

            if (IsSalesReturnMode)
            {
                // The editor recomputes its state first so the values read next are current.
                SelectedSalesReturnCartLineItem.ReevaluateAndUpdateViewModel();

                // Only when bypassing document binding do the editor's price and discounts
                // overwrite the item. Zero discounts are dropped, so discounts 5, 0 and 2 leave
                // the item with 5 and 2.
                if (SelectedSalesReturnCartLineItem.IsBypassingDocumentBinding)
                {
                    if (cartItemViewModel is SalesReturnCartItemViewModel sameItemSalesReturn)
                    {
                        sameItemSalesReturn.UnitPriceBasedOnDocument = SelectedSalesReturnCartLineItem.ProductUnitPrice;
                    }

                    cartItemViewModel.Discounts = SelectedSalesReturnCartLineItem?.Discounts?
                        .Where(i => i.Value != decimal.Zero)?
                        .ToList() ?? new List<Discount>();

                    cartItemViewModel.ProductUnitPrice = SelectedSalesReturnCartLineItem.ProductUnitPrice;
                    cartItemViewModel.IsPriceEdited = SelectedSalesReturnCartLineItem.IsPriceEdited;
                }

                cartItemViewModel.ReturnReason = SelectedSalesReturnCartLineItem.ReturnReason;
                // The location is stored as the branch pair whose name matches the editor's
                // selection, or a default pair with key 0 and null value when none matches.
                cartItemViewModel.ToLocation = Branches.FirstOrDefault(x => x.Value == SelectedSalesReturnCartLineItem.ToLocation);
            }
            else
            {
                SelectedCartLineItem.ReevaluateAndUpdateViewModel();
                cartItemViewModel.ShippingAddress = SelectedCartLineItem.SelectedDeliveryAddress;
            }

            // One serial number becomes a one-element list, and an empty or null one becomes an
            // empty list.
            cartItemViewModel.SerialNumbers = string.IsNullOrEmpty(lineItem.SerialNumber)
                ? new List<string>()
                : new List<string>() { lineItem.SerialNumber };
            cartItemViewModel.Quantity = lineItem.Quantity;
            cartItemViewModel.BatchNumber = lineItem.BatchNumber;
            cartItemViewModel.Remark = lineItem.Remark;

            // Incoterms exist only on the regular cart editor. After copying them, the line's
            // incoterm validation is upserted and same-SKU prices are updated.
            if (lineItem is EditCartItemViewModel editCartItemViewModel)
            {
                var incotermType = editCartItemViewModel.SelectedIncotermType;
                var incotermFrom = editCartItemViewModel.SelectedIncotermFrom;
                var incotermTo = editCartItemViewModel.SelectedIncotermTo;

                cartItemViewModel.SelectedIncotermType = incotermType;
                cartItemViewModel.SelectedIncotermFrom = incotermFrom;
                cartItemViewModel.SelectedIncotermTo = incotermTo;

                _tradeAgreement.UpsertTradeAgreementIncotermValidationForLineItem(cartItemViewModel, CartName, CartDocumentType);
                UpdateSameSKUCartItemsPriceAsync(false, false, false);
            }

            // Sales-return lines added through warranty skip the product refresh and repricing
            // below.
            if (!(cartLineItem is SalesReturnCartLineItem salesReturnCartLineItem) || !salesReturnCartLineItem.IsAddedThroughWarranty)
            {
                // The product is refetched with the item's trade-agreement model, and the old
                // product's price history is carried over before it is replaced.
                var product = _productRepository.GetProduct(CurrentSupplier, cartItemViewModel.ProductId, cartItemViewModel.TradeAgreementValidationModel);

                if (product != null)
                {
                    //if default price list is annoted in setting, base cart item view model product array is change to the latest price list, redundant data for other module if not required.
                    InheritPriceHistory(cartItemViewModel.Product, product);
                    cartItemViewModel.Product = product;
                }

                // Under V2 all line information is recalculated around this item; otherwise only
                // this item is repriced.
                if (IsTradeAgreementV2Enabled)
                {
                    UpdateAllCartLineItemsInformation(
                        cartItem: cartItemViewModel,
                        isSubscriptionDisabled: false);
                }
                else
                {
                    _lineItemPriceExecutor.UpdateProductPrice(cartItemViewModel);
                }

                // For bypassing items, the recalculated unit price is written back to the cart
                // line as its document price and saved through UpdateItem.
                if (cartItemViewModel is SalesReturnCartItemViewModel cartItemSalesReturnVM && cartItemSalesReturnVM.IsBypassingDocumentBinding)
                {

                    if (cartLineItem is SalesReturnCartLineItem cartLineItemSalesReturn)
                    {
                        cartLineItemSalesReturn.UnitPriceBasedOnDocument = cartItemSalesReturnVM.ProductUnitPrice;
                    }

                    UpdateItem(cartItemViewModel, cartLineItem);
                }
            }

            // The popup closes only after every copy and recalculation step has run.
            IsPopupVisible = false;
        }

        private async Task EditPriceRequestAsync(CartItemViewModel item)
        {
            // A null item is ignored; the price request is wrapped in EnsureSingleNavigationAsync
            // with the cart's current document type.
            if (item == null) return;

            await EnsureSingleNavigationAsync(async () =>
            {
                await _lineItemPriceExecutor.EditPriceRequestAsync(item, CartName, _cart.GetCartDocumentType(CartName));

            });
        }

        public void RaiseSelectedSalesReturnCartLineItemPropertyChanged()
        {
            // Makes every binding on the current sales-return editor refresh at once.
            SelectedSalesReturnCartLineItem.RaiseAllPropertiesChanged();
        }

        private void AssignSelectedSalesReturnCartLineItem(CartItemViewModel cartItemViewModel)
        {
            // A new editor is built for each call. Branches must already be set, since its names
            // and pairs are passed in and Branches.Select runs on it.
            if (cartItemViewModel == null) return;
                                SelectedSalesReturnCartLineItem = new EditSalesReturnCartItemViewModel(
                        _barcodeScanner,
                        Settings,
                        _lineItemPriceExecutor,
                        _productIntegrity,
                        _cart,
                        CartName,
                        Session.CurrentUser,
                        cartItemViewModel.CartLineItem,
                        ReturnReasons,
                        Branches.Select(x => x.Value).ToArray(),
                        Branches,
                        true,
                        CanViewPrice,
                        SalesReturnValidationMode,
                        cartItemViewModel,
                        
                        parent: this
                    );
        }

        private void InitializeForToLocations()
        {
            // Branches become id and name pairs ordered by name, and are assigned through the
            // setter so dependent commands are re-raised.
            var branches = _branchRepository.GetBranches(CurrentSupplier)
                    .Select(branch => new KeyValuePair<int, string>(branch.Id, branch.Name))
                    .OrderBy(keyValuePairs => keyValuePairs.Value)
                    .ToArray();

            Branches = branches;
        }

        /// <summary>
        /// Duplicate of <see cref="ItemsPageViewModel.AssignAndToggleSalesReturnMainViewEditBottomPopup(BaseProductSalesReturnViewModel)"/>.
        /// Should try to present a common interface in the future.
        /// </summary>
        public void AssignAndToggleEditSalesReturnMainViewBottomPopup(CartItemViewModel originalCartItem)
        {
            // Nothing happens while the sales-return popup is already open, so tapping another
            // item then keeps the current editor; it acts when no popup is visible or a different
            // popup type is showing.
            if (!IsPopupVisible || CurrentBottomPopup != PopupType.SalesReturnMainView)
            {
                AssignSelectedSalesReturnCartLineItem(originalCartItem);
                ToggleEditSalesReturnMainViewBottomPopup();
            }
        }

        /// <summary>
        /// Like the commands below, a new Command is created on each read.
        /// </summary>
        public ICommand ToggleEditSalesReturnMainViewBottomPopupCommand =>
            new Command(ToggleEditSalesReturnMainViewBottomPopup);

        public ICommand ToggleEditUnitInSalesReturnMainViewCommand =>
            new Command<CartItemViewModel>(item =>
            {
                AssignAndToggleEditSalesReturnMainViewBottomPopup(item);
            });
        public ICommand ToggleEditRemarkInSalesReturnMainViewCommand =>
            new Command<CartItemViewModel>(item =>
            {
                AssignAndToggleEditSalesReturnMainViewBottomPopup(item);

                // The editor switches to attachment and remark mode only when that section is
                // visible; otherwise it keeps its construction mode.
                if (IsAttachmentAndRemarkVisible)
                {
                    SelectedSalesReturnCartLineItem.EditSalesReturnMode = EditSalesReturnMode.AttachmentAndRemark;
                }
            });
        public ICommand ConfirmCommand =>
            new Command<CartLineItem>(item =>
            {
                // Receives the CartLineItem bound as the command parameter and copies the editor's
                // values into the matching item.
                UpdateParentDataFromCartItemViewModelEvent(item);
            });
        public ICommand EditUnitPriceCommand =>
            new Command<CartItemViewModel>(async item =>
            {
                // The price edit runs only when editing is allowed, and afterwards the open
                // sales-return editor refreshes its prices from the item.
                if (CanEditPrice)
                {
                    await EditPriceRequestAsync(item);
                    SelectedSalesReturnCartLineItem.UpdatePrices(item);
                }
            });

        private EditCartItemViewModel _selectedCartLineItem;
        public EditCartItemViewModel SelectedCartLineItem
        {
            get => _selectedCartLineItem;
            set
            {
                if (Equals(_selectedCartLineItem, value)) return;

                _selectedCartLineItem = value;

                // Raising these commands makes bindings pick up new instances tied to the newly
                // selected editor.
                RaisePropertyChanged(() => ConfirmCommand);
                RaisePropertyChanged(() => ToggleEditCartItemMainViewCommand);
                RaisePropertyChanged(() => ToggleEditRemarkInCartItemMainViewCommand);
                RaisePropertyChanged(() => SelectLineItemDeliveryAddressCommand);
                RaisePropertyChanged(() => RemoveLineItemDeliveryAddressCommand);
                RaisePropertyChanged(() => SelectedCartLineItem);
            }
        }
    }
}
