/*
 * Part of the stock operation cart view model that moves stock in or out, covering its bindable
 * state, its commands, its lifecycle and its navigation. Initialize subscribes to app messages and
 * then rebuilds the cart in the background, either from a document passed in, from order ids saved
 * in the cart, or from saved locations and customer. Scanned barcodes arrive either from the local
 * scanner, subscribed while the view is showing, or as app messages. Document, location and
 * catalog pages are opened through EnsureSingleNavigationAsync. Their results are applied in the
 * background and written back to the named cart.
 */
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Humanizer;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Interfaces;
using MvvmCross.Navigation;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Services;
using Res = Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class StockOperationCartViewModel : BaseInventoryCartViewModel<StockOperationCartParameter, InventoryOrderLineItemViewModel>, IEditInventoryOrderLineItemViewModelParent
    {
        /// <summary>
        /// Backing store for Filters; the setter below compares by Equals, so a new collection
        /// instance counts as a change even when its contents match.
        /// </summary>
        private ObservableCollection<BaseFilter> _filters;
        #region Public Properties

        /// <summary>
        /// Setting a new collection also notifies ApplyFiltersCommand, so views re-read that
        /// command when the filter list is replaced.
        /// </summary>
        public ObservableCollection<BaseFilter> Filters
        {
            get => _filters;
            set
            {
                if (Equals(Filters, value))
                {
                    return;
                }

                _filters = value;
                RaisePropertyChanged(() => ApplyFiltersCommand);
                RaisePropertyChanged(() => Filters);
            }
        }


        /// <summary>
        /// True when exactly one document is attached; set only by
        /// HandleSelectedDocumentsResultAsync.
        /// </summary>
        private bool _isSingleDocumentSelected;
        public bool IsSingleDocumentSelected
        {
            get => _isSingleDocumentSelected;
            private set
            {
                if (_isSingleDocumentSelected == value)
                {
                    return;
                }

                _isSingleDocumentSelected = value;
                // CanConfirm, IsSerialNumberFieldVisible and CanChangeOrderStatus depend on this
                // flag, so each is notified here to keep bindings in sync.
                RaisePropertyChanged(() => CanConfirm);
                RaisePropertyChanged(() => IsSerialNumberFieldVisible);
                RaisePropertyChanged(() => CanChangeOrderStatus);
                RaisePropertyChanged(() => IsSingleDocumentSelected);
            }
        }


        /// <summary>
        /// Needs guided mode, a single attached document and at least one status the order can move
        /// to; if any of the three is missing, the status option stays hidden.
        /// </summary>
        public bool CanChangeOrderStatus => IsGuidedMode && IsSingleDocumentSelected && !GetPossibleStatusesToChangeTo().IsNullOrEmpty();

        private bool _isSingleInvoiceDocumentSelected;
        public bool IsSingleInvoiceDocumentSelected
        {
            get => _isSingleInvoiceDocumentSelected;
            set
            {
                if (_isSingleInvoiceDocumentSelected == value)
                {
                    return;
                }

                _isSingleInvoiceDocumentSelected = value;
                RaisePropertyChanged(() => IsSingleInvoiceDocumentSelected);
            }
        }

        private bool _areFiltersVisible;
        public bool AreFiltersVisible
        {
            get => _areFiltersVisible;

            set
            {
                if (_areFiltersVisible == value)
                {
                    return;
                }

                _areFiltersVisible = value;
                RaisePropertyChanged(() => AreFiltersVisible);
            }
        }

        /// <summary>
        /// The filter button is shown only while a guided mode order is loaded.
        /// </summary>
        public override bool IsFilterButtonVisible => IsGuidedMode && GuidedModeOrder != null;

        #endregion


        #region Commands

        /// <summary>
        /// Each command property below builds a new Command on every get. A CanExecute predicate is
        /// therefore read from current state whenever the binding fetches the command again.
        /// </summary>
        public ICommand EditStockOperationDetailsAsyncCommand =>
            new Command(async () => await EditStockOperationDetailsAsync());

        /// <summary>
        /// Switching to stock issue or receive is blocked while the document field is shown,
        /// because an attached document already sets the operation.
        /// </summary>
        public ICommand ToggleStockIssueReceiveCommand => new Command(ToggleIsStockIssueReceive, () => !IsDocumentFieldVisible);

        public ICommand ToggleRemarksCommand => new Command(ToggleRemark);

        public ICommand ToggleDocumentFieldCommand => new Command(ToggleDocumentField);

        public ICommand ToggleLocationVisibilityCommand => new Command(ToggleLocationVisibility);

        public ICommand ScanBarcodeCommand =>
          new Command(async () => await ScanBarcodeAsync());

        public ICommand SelectBatchCommand => new Command<InventoryOrderLineItemViewModel>(item => SelectBatch(item));

        public ICommand AddSerialNumberCommand =>
            new Command<InventoryOrderLineItemViewModel>(item => AddSerialNumber(item));        

        public ICommand SearchCommand => new Command(() => Search());

        public ICommand ClearSearchCommand => new Command(async () => await ClearSearchAsync());

        public ICommand ShowFilterCommand => new Command(ShowFilter);

        public ICommand ApplyFiltersCommand => new Command(ApplyFilters);

        public ICommand SelectProductVariationCommand => new Command<FilterOptionItemViewModel>((variation) => SelectProductVariation(variation));

        public ICommand ShowQuantityPopupCommand => new Command<InventoryOrderLineItemViewModel>(item => ShowQuantityPopup(item));

        /// <summary>
        /// Quantity steps are enabled only while CanModifyQuantity holds; the weight commands below
        /// have no such check.
        /// </summary>
        public ICommand IncreaseQuantityCommand => new Command(() => IncreaseQuantity(), () => CanModifyQuantity);

        public ICommand DecreaseQuantityCommand => new Command(() => DecreaseQuantity(), () => CanModifyQuantity);

        public ICommand IncreaseWeightQuantityCommand => new Command(IncreaseWeight);

        public ICommand DecreaseWeightQuantityCommand => new Command(DecreaseWeight);

        /// <summary>
        /// Confirming depends on the popup mode. Sku applies the entered quantity to the selected
        /// item, and Batch confirms the batch chosen, possibly by a scan. Any other mode does
        /// nothing.
        /// </summary>
        public ICommand ConfirmInventoryOrderLineItemCommand => new Command<InventoryOrderLineItemViewModel>(item => {

            switch (EditInventoryLineItemMode)
            {
                case EditInventoryLineItemMode.Sku:
                    ApplyQuantityChanges(item, SelectedItem, SelectedItemQuantity);
                    break;
                case EditInventoryLineItemMode.Batch:
                    ConfirmBatchSelectionAsync();
                    break;
            }

        });

        public ICommand DismissPopupCommand => new Command(DismissPopup);

        public ICommand GoToPushNotificationsCommand => new Command(async () => await GoToPushNotificationsAsync());

        public ICommand GoToDocumentsPageCommand => new Command(async () => await GoToDocumentsPageAsync());

        public ICommand ConfirmCommand => new Command(Confirm);

        /// <summary>
        /// The catalog is disabled in guided mode, where the lines come from the attached
        /// documents.
        /// </summary>
        public ICommand GoToCatalogCommand => new Command(async () => await OpenProductSelectionPageAsync(), () => !IsGuidedMode);

        public ICommand GoToFromLocationsPageCommand => new Command(async () => await GoToLocationsPageAsync(LocationOperations.FromLocation));

        public ICommand GoToToLocationsPageCommand => new Command(async () => await GoToLocationsPageAsync(LocationOperations.ToLocation));

        #endregion


        #region MvvmCross Lifecyle

        /// <summary>
        /// Returns a completed task at once, so the page is not held up while the cart is rebuilt
        /// in the background.
        /// </summary>
        public override Task Initialize()
        {
            SubscribeToEvents();

            RunInBackground(async () =>
            {
                // The returned flag is discarded; GetCartLocationsAsync reports its own exceptions
                // through HandleExceptionAsync.
                _ = GetCartLocationsAsync();
               
                // Without a guided mode order, the order date defaults to today.
                OrderCreatedAt = GuidedModeOrder?.CreatedAt ?? DateTime.Today;
                IsStockIssueReceiveOperation = false;

                UpdateNotificationBadge();
                // The saved order has to be restored before stock quantities are updated and
                // validated, because those steps read the restored Items.
                await RestoreSavedStockOperationOrderFromCartAsync();
                await _branchRepository.FetchAndCacheBranchesAsync(CurrentSupplier, false);
                UpdateItemsStockQuantity();
                ValidateStockQuantities();
                // Once the initial validation is done, any later change to Items validates the
                // stock quantities again.
                OnCollectionChanged(Items, () =>
                {                 
                    ValidateStockQuantities();
                    
                }, true);
            }, false, false);


            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs after the catalog reports a new cart line. Items are reloaded from the local
        /// database and the dependent UI state is refreshed.
        /// </summary>
        protected virtual void OnItemConfirmed()
        {            
            LoadDataFromLocalDatabase();
            UpdateUIBasedOnPropertiesChanged();
        }

        /// <summary>
        /// Loads FromBranch from the branch id stored for this cart. Returns true on success; on
        /// any exception it reports the error and returns false.
        /// </summary>
        private async Task<bool> GetCartLocationsAsync()
        {
            try
            {
                var cartName = CartName;
                var hasFromBranch = _cart.HasFromBranch(cartName);
                var fromBranchId = _cart.GetCartFromBranchId(cartName);
                FromBranch = _branchRepository.GetBranch(CurrentSupplier, fromBranchId);
                return true;
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex, false);
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the cart in one of three ways. A document passed in the parameter wins. Next
        /// come document ids saved in the cart. Failing both, branches and customer are read from
        /// the cart or from the order held in memory. Every path ends by refreshing the dependent
        /// UI state.
        /// </summary>
        private async Task RestoreSavedStockOperationOrderFromCartAsync()
        {
            if (HasInitialDocument)
            {
                var selectedOrders = new List<WpOrder>();
                selectedOrders.Add(InitialParameter.Order);
                OrdersResult result = new OrdersResult
                {
                    SelectedOrders = selectedOrders,
                    LocationType = InitialParameter.Mode == InventoryMode.DeliveryStockOut ? LocationType.Customer : LocationType.Supplier
                };
                IsDocumentFieldVisible = true;
                await HandleSelectedDocumentsResultAsync(result);
            }
            else
            {
                var orderFromCart = GetCartOrderFromRam();
                Remarks = _checkoutAddonService.GetRemarkCheckoutAddOnValue(orderFromCart);
                LocationType = _cart.GetDestinationLocationType(CartName);
                var selectedDocumentsIdsFromCart = _cart.GetSelectedOrdersIds(CartName);

                // A null or empty id list means no documents were attached, so the else branch
                // restores locations instead.
                if (selectedDocumentsIdsFromCart != null && selectedDocumentsIdsFromCart.Any())
                {
                    SelectedDocumentsIds = selectedDocumentsIdsFromCart;
                    IsDocumentFieldVisible = true;
                    var selectedOrders = new List<WpOrder>();
                    // Each saved id is resolved against the local order repository for the current
                    // supplier.
                    foreach (int orderId in selectedDocumentsIdsFromCart)
                    {
                        selectedOrders.Add(_orderRepository.GetOrder(CurrentSupplier, orderId));
                    }

                    var result = new OrdersResult
                    {
                        SelectedOrders = selectedOrders,
                        LocationType = LocationType
                    };
                    await HandleSelectedDocumentsResultAsync(result);                                      
                }
                else
                {
                    // A from-branch id stored in the cart takes precedence over the order's
                    // FromBranchId.
                    FromBranch = _cart.HasFromBranch(CartName) ? _branchRepository.GetBranch(CurrentSupplier, _cart.GetCartFromBranchId(CartName)) : _branchRepository.GetBranch(CurrentSupplier, orderFromCart.FromBranchId);
                    Customer = orderFromCart.User;
                    // The cart's to-branch id wins. Otherwise, when the customer is missing or is
                    // a branch, the order's ToBranchId is used. A non-branch customer instead gets
                    // a WpBranch that carries only its company name, so a name can still be shown.
                    ToBranch = _cart.HasToBranch(CartName) ? _branchRepository.GetBranch(CurrentSupplier, _cart.GetCartToBranchId(CartName)) : (Customer?.IsBranch ?? true) ? _branchRepository.GetBranch(CurrentSupplier, orderFromCart.ToBranchId) : new WpBranch { Name = Customer?.CompanyName };
                    // A NoWhere destination means a stock issue or receive; in that mode the
                    // document toggle is hidden.
                    IsStockIssueReceiveOperation = LocationType == LocationType.NoWhere;
                    IsDocumentFieldToggleButtonVisible = !IsStockIssueReceiveOperation;
                    LoadDataFromLocalDatabase();
                }
            }

            UpdateUIBasedOnPropertiesChanged();
        }

        /// <summary>
        /// Each subscription here has a matching unsubscribe in UnsubscribeFromEvents under the
        /// same message key and type arguments.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            MessagingCenter.Subscribe<object>(this, "PushNotificationUpdated", (sender) =>
            {
                UpdateNotificationBadge();
            });

            MessagingCenter.Subscribe<object, CartLineItem>(this, "ItemAddedToCart", (sender, newCartItem) =>
            {
                // A new line from a catalog bound to another cart is ignored. Lines from any other
                // sender always trigger a reload.
                if (sender is ProductSelectionCatalogViewModel productSelectionCatalogViewModel)
                {
                    if (CartName != productSelectionCatalogViewModel.CartName)
                        return;
                }

                RunInBackground(() => OnItemConfirmed(), false, false);
            });

            MessagingCenter.Subscribe<object>(this, "ShouldCloseViewsAfterPlacingOrder", (sender) =>
            {
                RunInBackground(() =>
                {
                    // The reset is skipped when the message comes from a
                    // SuccessfulStockOperationViewModel and this cart's name is not "Mode".
                    if (sender is SuccessfulStockOperationViewModel && CartName != "Mode")
                        return;

                    ResetStockOperationCartDetails();
                }, false, false);
            });

            MessagingCenter.Subscribe<object, ExternalBarcodeScannerResult>(this, "ItemIsScannedWithExternalBarcodeScanner", (sender, result) =>
                RunInBackground(async () =>
                {
                    // A scan result is handled only when its stock in flag matches this cart's
                    // direction.
                    if (result.IsStockInOperation == IsStockInOperation)
                    {
                        // While this flag is set, the local scanner callback in ViewAppearing
                        // ignores reads. The finally block clears it even if handling throws.
                        IsExternalBarcodeScanning = true;
                        try
                        {
                            await HandleExternalBarcodeScanningResultAsync(result);
                        }
                        finally
                        {
                            IsExternalBarcodeScanning = false;
                        }
                    }
                }, false, false)
            );
        }

        /// <summary>
        /// The local scanner is active only while the view is visible; ViewDisappeared stops
        /// listening and unsubscribes it.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            ShouldListenToLocalExternalBarcodeEvent = true;
            _externalBarcodeScanner.Subscribe((barcodeText) =>
            {
                // Reads are dropped while another page is open or while an external scan result is
                // still being handled.
                if (ShouldListenToLocalExternalBarcodeEvent && !IsExternalBarcodeScanning)
                {
                    RunInBackground(async () =>
                    {
                        // The lock handles one scan at a time. C# does not allow await inside a
                        // lock body, so the calls below block with Wait.
                        lock (barcodeScannerLock)
                        {                            

                            // With the quantity popup open, the scanned text is taken as a batch
                            // number and the popup switches to Batch mode, without a lookup.
                            if (IsPopupVisible)
                            {
                                EditInventoryLineItemMode = EditInventoryLineItemMode.Batch;
                                AddedBatch = barcodeText;
                            }
                            else
                            {
                                IsExternalBarcodeScanning = true;
                                try
                                {
                                    // Looks the barcode up as an order or a product. When no
                                    // from-branch is set, default passes branch id 0.
                                    Task<ExternalBarcodeScannerResult> barcodeResult = _externalBarcodeScannerService.GetOrderOrProductScannedAsync(CurrentSupplier, barcodeText, FromBranch?.Id ?? default, CartName);
                                    barcodeResult.Wait();
                                    HandleExternalBarcodeScanningResultAsync(barcodeResult.Result).Wait();
                                }
                                finally
                                {
                                    IsExternalBarcodeScanning = false;
                                }
                            }
                        }
                    }, false, false);
                }
            });                  
        }

        protected override void UnsubscribeFromEvents()
        {
            MessagingCenter.Unsubscribe<object>(this, "PushNotificationUpdated");
            MessagingCenter.Unsubscribe<object, CartLineItem>(this, "ItemAddedToCart");
            MessagingCenter.Unsubscribe<object>(this, "ShouldCloseViewsAfterPlacingOrder");
            MessagingCenter.Unsubscribe<object, ExternalBarcodeScannerResult>(this, "ItemIsScannedWithExternalBarcodeScanner");
        }

        /// <summary>
        /// Clearing the flag first means a read arriving during teardown is ignored.
        /// </summary>
        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            ShouldListenToLocalExternalBarcodeEvent = false;
            _externalBarcodeScanner.Unsubscribe();            
        }

        #endregion


        #region Segmented Control Toggle nad Navigations

        /// <summary>
        /// Moves the header segmented control back to its first segment after a location choice.
        /// </summary>
        private void ResetHeaderSegmentedControlPosition()
        {
            HeaderButtonsSelectedIndex = 0;
        }

        private async Task OpenProductSelectionPageAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                // The current Items are written back to the cart before navigating, so the catalog
                // works on the same lines. When Items is null, an empty array is passed.
                ReplaceItemsInCart(Items?.ToArray() ?? new InventoryOrderLineItemViewModel[0], true);                

                // The catalog mode follows the stock direction and is bound to this cart by name,
                // which is what the ItemAddedToCart filter above checks.
                var parameter = new CatalogParameter(IsStockInOperation ? CatalogMode.StockInCatalog : CatalogMode.StockOutCatalog) { CartName = CartName };

                await Navigation.OpenProductSelectionPageAsync(parameter);
            });
        }

        /// <summary>
        /// Returns the quantity still to move for a document line. Without partial details it is
        /// UntransferredQuantity. For stock out, UntransferredQuantity 10 with shipped partials 3
        /// and 2 gives 5. For stock in, Quantity 10 with received partials 4 gives 6.
        /// </summary>
        private decimal GetItemQuantity(WpLineItem item)
        {
            if (!item.HasPartialOrderDetails)
                return item.UntransferredQuantity;

            if (!IsStockInOperation)
                return item.UntransferredQuantity - item.PartialOrderDetails.Sum(detail => detail.ShippedQuantity);

            return item.Quantity - item.PartialOrderDetails.Sum(detail => detail.ReceivedQuantity);
        }

        private async Task GoToDocumentsPageAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                // Local barcode reads are suspended while the documents page is open and resumed
                // after the result is handled.
                ShouldListenToLocalExternalBarcodeEvent = false;
                var parameter = new HistoryParameter(true, InitialParameter.Mode, CartName);

                OrdersResult result = await Navigation.Navigate<HistoryViewModel, HistoryParameter, OrdersResult>(parameter);
               
                // Picking new documents while a guided order is loaded asks for confirmation
                // first; declining keeps the current document.
                if (result != null && GuidedModeOrder != null)
                {
                    bool resetDocuments = await Dialog.ConfirmAsync("There is already a document attached, are you sure you want to reset?", Res.AppResource.Warning);

                    if (!resetDocuments)
                        return;                }
                                

                // A null result is passed on as well; HandleSelectedDocumentsResultAsync ignores
                // it.
                RunInBackground(async () =>
                {
                    await HandleSelectedDocumentsResultAsync(result);
                    UpdateUIBasedOnPropertiesChanged();
                }, false, false);

                ShouldListenToLocalExternalBarcodeEvent = true;
            });
        }

        /// <summary>
        /// Replaces the guided mode lines with the lines of the chosen documents. It sets the
        /// destination and document text, then extracts the lines. A fully shipped or received
        /// document ends the operation with an alert and a reset. Otherwise the lines are saved to
        /// the cart.
        /// </summary>
        private async Task HandleSelectedDocumentsResultAsync(OrdersResult result)
        {                        
            if (result != null && !result.SelectedOrders.IsNullOrEmpty())
            {
                var selectedDocuments = result.SelectedOrders;
                IsSingleDocumentSelected = selectedDocuments.Count() == 1;               
                ClearGuidedModeItems();

                PopulateGuidedModeDetails(result);
                SetDestinationBasedOnSelectedDocuments(result);
                SetDocumentStringBasedOnSelectedDocuments(selectedDocuments);
                // The false argument marks a first pass. pendingProducts counts lines whose
                // products still need loading.
                TryExtractSelectedDocumentsLineItemsIntoStockOperationCart(selectedDocuments, out bool orderWasShipped, out bool orderWasReceived, out int pendingProducts, false);
                if (pendingProducts > 0)
                {
                    // Missing products are reloaded, then extraction runs again with true as its
                    // final pass.
                    await ReloadProductsInDocumentsAsync(selectedDocuments);
                    TryExtractSelectedDocumentsLineItemsIntoStockOperationCart(selectedDocuments, out orderWasShipped, out orderWasReceived, out pendingProducts, true);
                }
                

                if (orderWasShipped)
                {
                    // The singular or plural message is chosen from IsSingleDocumentSelected,
                    // which was set above.
                    await Dialog.AlertAsync(IsSingleDocumentSelected ? AppResource.OrderIsShippedMessage : AppResource.OrdersAreShippedMessage,
                         IsSingleDocumentSelected ? AppResource.OrderIsShipped : AppResource.OrdersAreShipped);
                    ResetStockOperationCartDetails();

                    return;
                }

                if (orderWasReceived)
                {
                    await Dialog.AlertAsync(IsSingleDocumentSelected ? AppResource.OrderIsReceivedMessage : AppResource.OrdersAreReceivedMessage,
                        IsSingleDocumentSelected ? AppResource.OrderIsReceived : AppResource.OrdersAreReceived);
                    ResetStockOperationCartDetails();
                    return;
                }
                               
                // Only lines that survived the shipped and received checks are saved to the named
                // cart.
                var itemsFromDocuments = Items.Select(ToCartLineItem).ToList(); 
                _cart.AddToCart(itemsFromDocuments, CartName);
            }
        }

        /// <summary>
        /// Stock in: "from" opens the location, customer or supplier picker, and "to" opens the
        /// plain location picker. Stock out is the mirror image. A disabled picker side, and guided
        /// mode for stock in "from", returns early and skips the header reset.
        /// </summary>
        private async Task GoToLocationsPageAsync(LocationOperations operation)
        {
            if(IsStockInOperation)
            {
                if (operation == LocationOperations.FromLocation)
                {
                    if (!IsFromLocationEnabled || IsGuidedMode)
                        return;

                    await SelectLocationOrCustomerOrSupplierAsync();
                }
                else
                    await SelectLocationAsync();
            }
            else
            {
                if (operation == LocationOperations.FromLocation)
                    await SelectLocationAsync();
                else
                {
                    if (!IsToLocationEnabled)
                        return;

                    await SelectLocationOrCustomerOrSupplierAsync();
                }
            }

            ResetHeaderSegmentedControlPosition();
        }

        /// <summary>
        /// The picker edits the non-warehouse side, which is the source for stock in and the
        /// destination for stock out.
        /// </summary>
        private async Task SelectLocationOrCustomerOrSupplierAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                ShouldListenToLocalExternalBarcodeEvent = false;
                var parameters = new LocationsParameter
                {
                    FromLocation = FromBranch,
                    ToLocation = ToBranch,
                    BranchUser = Customer,
                    Location = IsStockInOperation ? LocationOperations.FromLocation : LocationOperations.ToLocation,
                    LocationType = LocationType,
                    Mode = InitialParameter.Mode                    
                };

                var result = await Navigation.OpenSelectLocationPageAsync(parameters);
                var selectedLocation = result;

                ShouldListenToLocalExternalBarcodeEvent = true;

                // A null result leaves every value unchanged. Otherwise the chosen side's branch,
                // the location type and the customer are applied and persisted to the cart under
                // CartName.
                RunInBackground(() =>
                {
                    if (selectedLocation != null)
                    {
                        if (IsStockInOperation)
                        {
                            FromBranch = selectedLocation.Location;
                            // These name and selection flags are raised by hand after each branch
                            // change.
                            RaisePropertyChanged(() => FromLocationName);
                            RaisePropertyChanged(() => IsFromBranchSelected);
                            _cart.UpdateCartFromBranchId(FromBranch.Id, CartName);
                        }
                        else
                        {
                            ToBranch = selectedLocation.Location;
                            RaisePropertyChanged(() => ToLocationName);
                            RaisePropertyChanged(() => IsToBranchSelected);
                            _cart.UpdateCartToBranchId(ToBranch.Id, CartName);
                        }

                        LocationType = selectedLocation.LocationType;
                        var NewCustomer = selectedLocation.BranchUser;
                        Customer = NewCustomer;
                        _cart.UpdateCartCustomer(Customer, CartName, false, false, true);
                        _cart.SetDestinationLocationType(CartName, LocationType);
                    }
                }, false, false);
            });
        }

        /// <summary>
        /// Clearing SelectedItem ensures a later confirm cannot apply changes to the item from the
        /// closed popup.
        /// </summary>
        private void DismissPopup()
        {
            IsPopupVisible = false;
            SelectedItem = null;
        }

        #endregion

        /// <summary>
        /// The cart customer is updated only during a stock issue or receive.
        /// </summary>
        protected override bool IsUpdatingCartCustomer => IsStockIssueReceiveOperation;

        /// <summary>
        /// For stock in, the updated location is the destination side.
        /// </summary>
        protected override bool IsUpdatingToLocation => IsStockInOperation;
    }

}
