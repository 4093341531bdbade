/*
 * Backs the stock-in and stock-out cart screen: it clears or edits the cart, switches between
 * issue/receive and branch-to-branch transfers, checks quantities against stock, and manages batch
 * numbers for the selected line. Most changes go to two places: a view-model property, which
 * raises change notifications for the UI, and the shared `_cart` store under `CartName`. Stock
 * checks start in `UpdateItemsStockQuantity`, which attaches stock data to each line, and finish
 * in `ValidateStockQuantities`, which compares the summed quantities against that data. The batch
 * popup builds up `SelectedBatchItems` with `AddBatch` and delete, then hands them to the line
 * item when confirmed or drops them when cancelled.
 */
using MoreLinq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Repositories;
using Humanizer;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Plugin.WebBrowser;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class StockOperationCartViewModel : BaseInventoryCartViewModel<StockOperationCartParameter, InventoryOrderLineItemViewModel>,
        IEditInventoryOrderLineItemViewModelParent
    {
        #region Commands

        /// <summary>
        /// Raises change notifications for every header, location, search and count property
        /// together, so the screen can refresh after cart data has changed outside their setters.
        /// </summary>
        public override void UpdateUIBasedOnPropertiesChanged()
        {
            RaisePropertyChanged(() => CanConfirm);
            RaisePropertyChanged(() => DocumentName);
            RaisePropertyChanged(() => FromLocationName);
            RaisePropertyChanged(() => HasItems);
            RaisePropertyChanged(() => HasSearchText);
            RaisePropertyChanged(() => IsEmptySearchSvgVisible);
            RaisePropertyChanged(() => IsFilterButtonVisible);
            RaisePropertyChanged(() => IsFromLocationEnabled);
            RaisePropertyChanged(() => IsFromBranchSelected);
            RaisePropertyChanged(() => IsSegmentedControlVisible);
            RaisePropertyChanged(() => IsShowingFilteredItems);
            RaisePropertyChanged(() => IsToBranchSelected);
            RaisePropertyChanged(() => OrderItemsCount);
            RaisePropertyChanged(() => Remarks);
            RaisePropertyChanged(() => SearchedItems);
            RaisePropertyChanged(() => ToLocationName);
        }

        protected override void EmptyCart()
        {
            RunInBackground(async () =>
            {
                // Nothing happens unless the user confirms the clear prompt.
                if (await Dialog.ConfirmAsync(AppResource.ClearCartConfirmationMessage,
                        AppResource.ClearCart))
                {
                    // Resets the segmented header back to its first tab before the cart contents
                    // change.
                    HeaderButtonsSelectedIndex = 0;

                    // Guided-mode carts reset their operation details instead of only removing the
                    // line items.
                    if (IsGuidedMode)
                    {
                        ResetStockOperationCartDetails();
                    }
                    else
                    {
                        ClearCartItems();
                    }
                }
            },
                false);
        }

        private async Task EditStockOperationDetailsAsync()
        {
            // A declined discard prompt leaves the cart unchanged and never opens the edit screen.
            bool isEditingCart = await Dialog.ConfirmAsync(AppResource.DiscardChangesQuestion, AppResource.DiscardChanges);

            if (!isEditingCart)
            {
                return;
            }

            RunInBackground(async () =>
            {
                var selectedOrder = _cart.GetSelectedOrdersIds(CartName).FirstOrDefault(); // it could be only 1

                var order = _orderRepository.GetOrder(CurrentSupplier, selectedOrder);

                var parameter = new PartialEditOrderParameter()
                {
                    Order = order,
                    CartName = CartName,
                    Mode = PartialEditOrderMode.StockOperations
                };

                // Waits for the partial edit screen to return an outcome. A null result (nothing
                // returned) is ignored.
                var result = await Navigation.Navigate<PartialEditOrderViewModel, PartialEditOrderParameter, OrderUpdatingResult>(parameter);

                if (result == null)
                {
                    return;
                }

                if (result.UpdatingResult == OrderUpdatingResultEnum.OrderUpdatedSuccessfully)
                {
                    var updatedOrder = result.UpdatedOrder;

                    // The edited order replaces the cart: the cart is cleared and the success page
                    // opens for the updated order.
                    await ClearCartAndOpenSuccessPageAsync(updatedOrder);
                }
                else if (result.UpdatingResult == OrderUpdatingResultEnum.FailedDueToInternetIssue)
                {
                    Dialog.ShowNoInternetMessage();
                }
                else if (result.UpdatingResult == OrderUpdatingResultEnum.OrderUpdatedFailed)
                {
                    // Shows the server's failure text on a new line under the generic error. Any
                    // outcome other than these three does nothing.
                    await Dialog.AlertAsync(AppResource.SomethingWentWrong + "\n" + result.UpdateFailedErrorMessage);
                }
            },
                false);
        }

        private void ToggleIsStockIssueReceive()
        {
            IsStockIssueReceiveOperation = !IsStockIssueReceiveOperation;
            // The document field toggle is only shown for transfer mode. Switching to
            // issue/receive also hides the field itself.
            IsDocumentFieldToggleButtonVisible = !IsStockIssueReceiveOperation;

            if (IsStockIssueReceiveOperation)
            {
                IsDocumentFieldVisible = false;
            }

            // Stays 0 when leaving issue/receive mode, so the customer is then looked up with
            // branch id 0.
            var customerBranchId = 0;

            if (IsStockIssueReceiveOperation)
            {
                var fromBranchId = FromBranch?.Id ?? 0;
                var toBranchId = ToBranch?.Id ?? 0;

                // The branch on the store side of the operation becomes the customer. For example,
                // stock-in with ToBranch id 7 looks up the branch user for 7, and stock-out uses
                // FromBranch.
                customerBranchId = IsStockInOperation ? toBranchId : fromBranchId;
            }

            Customer = _userRepository.GetBranchUser(CurrentSupplier, customerBranchId);

            // Saves the new customer in the shared cart so it matches the view-model property.
            _cart.UpdateCartCustomer(Customer, CartName, false, false, true);

            // Clears the source branch for stock-in and the destination branch for stock-out, in
            // both the UI and the cart (id 0), so a branch chosen in the previous mode is not
            // carried over.
            if (IsStockInOperation)
            {
                FromBranch = null;
                RaisePropertyChanged(() => FromLocationName);
                _cart.UpdateCartFromBranchId(0, CartName);
            }
            else
            {
                ToBranch = null;
                RaisePropertyChanged(() => ToLocationName);
                _cart.UpdateCartToBranchId(0, CartName);
            }

            // Issue/receive operations have no destination location (NoWhere). Transfers go
            // between branches.
            LocationType = IsStockIssueReceiveOperation
                ? LocationType.NoWhere
                : LocationType = LocationType.Branch;

            // Saves the destination type in the cart, then refreshes which location pickers are
            // enabled.
            _cart.SetDestinationLocationType(CartName, LocationType);

            RaisePropertyChanged(() => IsFromLocationEnabled);
            RaisePropertyChanged(() => IsToLocationEnabled);
        }

        private void ToggleRemark()
        {
            IsRemarkVisible = !IsRemarkVisible;
        }

        private void ToggleDocumentField()
        {
            IsDocumentFieldVisible = !IsDocumentFieldVisible;
        }

        private void ToggleLocationVisibility()
        {
            IsLocationsSectionVisible = !IsLocationsSectionVisible;
        }

        #endregion

        #region Private Methods

        protected override void UpdateItemsStockQuantity()
        {
            // Lines without a product are skipped and keep their current stock data. Every other
            // line gets a freshly built stock view model for its selected variation.
            var items = Items;

            foreach (var item in items)
            {
                if (item?.Product != null)
                {
                    var stockQuantityItemViewModel = GetStockQuantityItemViewModel(item.SelectedVariation, item.Product);
                    item.StockQuantityViewModel = stockQuantityItemViewModel;
                }
            }

            // Assigns the updated collection back through the Items property.
            Items = items;
        }

        protected override void ValidateStockQuantities()
        {
            // Checks only stock-out operations, and only when the stock settings do not allow
            // going below available stock. Otherwise errors already on the lines are left as they
            // are.
            if (!IsStockOutOperation || Settings.CloudSettings.SettingsStock.EnableStockOutInsufficientStocks)
            {
                return;
            }

            foreach (var item in Items)
            {
                // A line with no stock data counts as an error. Otherwise the error is set when
                // the quantity summed over all lines of the same product, in this line's unit, is
                // more than the stock for this line's variation.
                var hasError = item.StockQuantityViewModel == null ||
                    GetCombinedQuantity(item) > item.StockQuantityViewModel.StockQuantity;

                // Clears the error on lines that now pass, so a line that was fixed loses its
                // message.
                item.ErrorMessage = hasError ? AppResource.NotEnoughStocks : null;
            }

            RaisePropertyChanged(() => HasError);
            RaisePropertyChanged(() => CanConfirm);
        }

        private decimal GetCombinedQuantity(InventoryOrderLineItemViewModel thisItem)
        {
            // Adds up the quantities of every cart line for the same product, this line included,
            // in this line's unit.
            decimal totalQuantity = 0;

            foreach (var item in Items)
            {
                if (item.Product.Id == thisItem.Product.Id)
                {
                    // For variable products, only variations in the same conversion group are
                    // counted, and each is scaled by rate ratio. For example, this line is 5 at
                    // rate 1 and another line is 2 at rate 12: 5 + 2*12/1 = 29.
                    if (thisItem.Product.IsVariable)
                    {
                        var itemVariation = _productIntegrity.GetSelectedVariation(item.Product, item.ProductId);

                        if (itemVariation.ConversionRateGroup == thisItem.SelectedVariation.ConversionRateGroup)
                        {
                            var itemQuantityForFullAmountComparison = (item.Quantity * itemVariation.ConversionRate / thisItem.SelectedVariation.ConversionRate);
                            totalQuantity += itemQuantityForFullAmountComparison;
                        }
                    }
                    else
                    {
                        // For simple products the raw quantities of all lines with the same
                        // product id are added.
                        totalQuantity += item.Quantity;
                    }
                }
            }

            return totalQuantity;
        }

        protected override int GetInventoryBranchId()
        {
            // Stock-in with both branches set uses the source branch if its id is nonzero, and
            // falls back to the destination. Stock-in with a branch missing uses the destination.
            // Every other operation uses the source. A missing branch gives 0.
            if (IsStockInOperation)
            {
                if (ToBranch != null && FromBranch != null)
                {
                    return (FromBranch?.Id ?? 0) != 0 ? FromBranch?.Id ?? 0 : ToBranch?.Id ?? 0;
                }

                return ToBranch?.Id ?? 0;
            }

            return FromBranch?.Id ?? 0;
        }


        private EditInventoryLineItemMode _editInventoryLineItemMode;
        #endregion

        #region IEditInventoryOrderLineItemViewModelParent implementation

        public EditInventoryLineItemMode EditInventoryLineItemMode
        {
            get => _editInventoryLineItemMode;
            set
            {
                // Returns early when the mode is unchanged, so the change notifications below fire
                // only on a real change.
                if (_editInventoryLineItemMode == value)
                {
                    return;
                }

                _editInventoryLineItemMode = value;

                // Notifies that the confirm command has changed as well, so bindings re-read it
                // when the mode switches between SKU and batch.
                RaisePropertyChanged(() => ConfirmInventoryOrderLineItemCommand);
                RaisePropertyChanged(() => EditInventoryLineItemMode);
            }
        }

        #endregion

        #region Batching related

        public ICommand SelectSkuOptionCommand => new Command(() =>
        {
            EditInventoryLineItemMode = EditInventoryLineItemMode.Sku;
        });

        public ICommand SelectBatchOptionCommand => new Command(() =>
        {
            EditInventoryLineItemMode = EditInventoryLineItemMode.Batch;
        });

        /// <summary>
        /// With no selected item or product this is false, so batching is then controlled only by
        /// the stock setting.
        /// </summary>
        public bool IsComplexItem => SelectedItem?.Product?.IsComposite == true ||
            SelectedItem?.Product?.IsBundle == true;
        public bool IsBatchModeEnabled
        {
            get
            {
                // Batch entry needs batching switched on in the stock settings, and is never
                // offered for composite or bundle products.
                var isEnabled = Settings.CloudSettings.SettingsStock.EnableBatching && !IsComplexItem;
                return isEnabled;
            }
        }        
        private string _addedBatch;

        public string AddedBatch
        {
            get => _addedBatch;
            set
            {
                // Ordinal comparison: null and empty string count as different, and so do values
                // that differ only in case.
                if (string.Equals(_addedBatch, value, StringComparison.Ordinal))
                {
                    return;
                }

                _addedBatch = value;
                // The add command is re-announced whenever the batch text or quantity changes, so
                // bindings re-read it.
                RaisePropertyChanged(() => AddBatchCommand);
                RaisePropertyChanged(() => AddedBatch);
            }
        }

        private decimal _addedBatchQuantity;
        public decimal AddedBatchQuantity
        {
            get => _addedBatchQuantity;
            set
            {
                if (_addedBatchQuantity.Equals(value))
                {
                    return;
                }

                _addedBatchQuantity = value;
                RaisePropertyChanged(() => AddBatchCommand);
                RaisePropertyChanged(() => AddedBatchQuantity);
            }
        }

        public ICommand AddBatchCommand => new Command(AddBatch);

        public bool IsGuidedModeProduct => SelectedItem?.IsGuidedMode == true;

        /// <summary>
        /// Sums Count over the current batch list. It throws if `SelectedBatchItems` is null.
        /// </summary>
        public decimal TotalItemsCount => SelectedBatchItems.Sum(item => item.Count);

        private ObservableCollection<BatchItem> _selectedBatchItems;
        public ObservableCollection<BatchItem> SelectedBatchItems
        {
            get => _selectedBatchItems;
            set
            {
                // Compares the collection references, so replacing the list with another instance
                // always notifies, even if the contents are equal.
                if (Equals(SelectedBatchItems, value))
                {
                    return;
                }

                _selectedBatchItems = value;

                RaisePropertyChanged(() => AddBatchCommand);
                RaisePropertyChanged(() => TotalItemsCount);
                RaisePropertyChanged(() => DeleteScannedBatchNumberCommand);
                RaisePropertyChanged(() => SelectedBatchItems);
            }
        }

        public ICommand ConfimBatchSelectionCommand => new Command(ConfirmBatchSelectionAsync);
        
        public ICommand CancelBatchSelectionCommand => new Command(CancelBatchSelectionAsync);

        public decimal OriginalGuidedModeProductQuantity => SelectedItem?.OriginalGuidedModeQuantity ?? decimal.Zero;

        public string ProductRemarks => SelectedItem?.Remarks ?? string.Empty;

        public ICommand DeleteScannedBatchNumberCommand =>
            new Command<BatchItem>(item => DeleteScannedBatchNumber(item));
        
        private void DeleteScannedBatchNumber(BatchItem item)
        {
            SelectedBatchItems.Remove(item);
            // Removing an item does not go through the collection setter, so the total is
            // refreshed here.
            RaisePropertyChanged(() => TotalItemsCount);            
        }

        private void AddBatch()
        {
            // Does nothing unless both a quantity other than zero and a non-blank batch number
            // have been entered.
            if (AddedBatchQuantity == decimal.Zero || string.IsNullOrWhiteSpace(AddedBatch))
            {
                return;
            }

            // An existing entry with exactly the same batch number is added to rather than
            // duplicated. For example, batch A holding 3 plus another 2 of A becomes 5.
            var addedBatchItem = SelectedBatchItems.FirstOrDefault(barcode => barcode.BatchNumber == AddedBatch);
            
            if (addedBatchItem != null)
            {
                addedBatchItem.Count += AddedBatchQuantity;
            }
            else
            {
                var batchItem = new BatchItem
                {
                    BatchNumber = AddedBatch,
                    Count = AddedBatchQuantity,
                };

                SelectedBatchItems.Add(batchItem);
            }

            // Clears the entry fields for the next scan. The total is raised by hand because
            // changing Count on an existing item does not go through the collection setter.
            AddedBatchQuantity = decimal.Zero;
            AddedBatch = string.Empty;
            RaisePropertyChanged(() => TotalItemsCount);
        }

        private async void ConfirmBatchSelectionAsync()
        {
            // Only variable products can take batches. Anything else gets an alert and is left
            // unchanged.
            if (!SelectedItem.Product.IsVariable)
            {
                await Dialog.AlertAsync(AppResource.OnlyVariableProductIsSupportedNow);
                return;
            }
            
            // Stops reacting to external barcode scans while the line item is being updated.
            ShouldListenToLocalExternalBarcodeEvent = false;

            // In guided mode the batches may not total more than the originally guided quantity.
            // For example, 12 against an original 10 shows an alert and keeps the popup open.
            if (IsGuidedModeProduct && TotalItemsCount > OriginalGuidedModeProductQuantity)
            {
                await Dialog.AlertAsync(AppResource.QuantityExceededMessage,
                    AppResource.QuantityExceeded, AppResource.Close);

                return;
            }

            var newParameters = new NewBatchesResult()
            {
                BatchesItems = SelectedBatchItems,
                Remarks = ProductRemarks
            };

            // Passes the batch list and the line's existing remarks to the selected line item,
            // then closes the popup and starts listening to scans again.
            await UpdateInventoryOrderLineItemViewModelAsync(newParameters, SelectedItem, true);

            DismissPopup();

            ShouldListenToLocalExternalBarcodeEvent = true;
        }
        
        private async void CancelBatchSelectionAsync()
        {
            // A confirmation is asked for only when batches have been entered. An empty list
            // closes the popup straight away.
            if (SelectedBatchItems.Any())
            {
                if (!await Dialog.ConfirmAsync(AppResource.DiscardChangesQuestion, AppResource.DiscardChanges,
                    AppResource.Confirm))
                {
                    return;
                }
            }
            
            DismissPopup();
        }
        #endregion

        #region Private Methods

        private bool GetIsSingleInvoiceDocumentSelected(WpOrder order)
        {
            // Returns true when the order's status slug is exactly equal to one of the
            // invoice-related slugs, using a case-sensitive comparison.
            string orderStatus = order.StatusSlug;

            foreach (var slug in WpOrderStatuses.InvoiceRelatedStatusSlugs)
            {
                if (orderStatus.Equals(slug))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
