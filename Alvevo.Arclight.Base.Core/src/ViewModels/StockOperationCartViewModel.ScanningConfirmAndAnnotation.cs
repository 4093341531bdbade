/*
 * Turns scanned products, batch picks and serial-number entries into rows of a stock-operation
 * cart, then confirms the cart as an order with metadata attached. Scanning, batch selection and
 * serial entry each open a page with external barcode listening turned off. The result is written
 * into the row view model and into the stored cart under CartName, so both stay in step. Confirm
 * reads the order back from the cart and adds order remarks, batch, serial-number, remark and
 * catch-weight meta. It then drops lines with no quantity and branches on guided or non-guided
 * mode and on stock in or stock out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Exceptions;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Force.DeepCloner;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class StockOperationCartViewModel : BaseInventoryCartViewModel<StockOperationCartParameter, InventoryOrderLineItemViewModel>, IEditInventoryOrderLineItemViewModelParent
    {
        private async Task ScanBarcodeAsync()
        {
            // The whole scan flow runs through EnsureSingleNavigationAsync, and the row and cart
            // updates happen only after the scanning page returns.
            await EnsureSingleNavigationAsync(async () =>
            {
                // External scanner events are muted while the scanning page is open and turned
                // back on after it returns, so the cart does not react to the same barcodes.
                ShouldListenToLocalExternalBarcodeEvent = false;
                // The page gets a list copy of the current rows and the source branch id, or 0
                // when FromBranch is null.
                var scannedProduct = await Navigation.Navigate<NewProductScanningViewModel, NewProductScanningParameter, ScannedProductResult>(new NewProductScanningParameter
                {
                    IsGuidedMode = IsGuidedMode,
                    OrderLineItemViewModels = Items.ToList(),
                    BranchId = FromBranch?.Id ?? 0
                });
                ShouldListenToLocalExternalBarcodeEvent = true;

                // A null result means the scanning page closed without a product, so the cart is
                // left unchanged.
                if (scannedProduct == null)
                {
                    return;
                }

                // In guided mode only rows already on the guided order can change, matched by
                // product id alone. A scanned product with no matching row is ignored, and no row
                // is added.
                if (IsGuidedMode)
                {
                    var item = Items.FirstOrDefault(x => x.Product.Id == scannedProduct.Product.Id);

                    if (item != null)
                    {
                        item.CanModifyQuantity = true;
                        var scannedQuantity = scannedProduct.Quantity;

                        // With batches, the row's quantity becomes the sum of the batch counts.
                        // Otherwise the scanned quantity goes to ApplyQuantityChanges, with the
                        // same row passed as both arguments.
                        if (scannedProduct.HasBatches)
                        {
                            await UpdateInventoryOrderLineItemViewModelAsync(scannedProduct.BatchesResult, item, true);
                        }
                        else
                        {
                            ApplyQuantityChanges(item, item, scannedQuantity);
                        }
                    }
                }
                else
                {
                    // In non-guided mode a scan matches a row only when both product id and
                    // selected variation option agree. The same product with another option
                    // becomes a new row.
                    if (HasItems)
                    {
                        var product = scannedProduct.Product;
                        var matchingItem = Items.FirstOrDefault(item => item.Product.Id == product.Id && item.SelectedAttributeOption == scannedProduct.SelectedVariationOption);

                        if (matchingItem != null)
                        {
                            // The row and the stored cart line both take the scanned quantity (the
                            // popup opens at the row's quantity).
                            matchingItem.Quantity = scannedProduct.Quantity;

                            if (scannedProduct.HasBatches)
                            {
                                await UpdateInventoryOrderLineItemViewModelAsync(scannedProduct.BatchesResult, matchingItem, true);
                            }

                            // The stored cart line is found by the row's TemporaryItemId as a
                            // string, and it gets the scanned quantity too, so the cart order read
                            // at confirm matches the page.
                            var existingCartLineItem = _cart.GetCartItemById(matchingItem.TemporaryItemId.ToString(), CartName);
                            existingCartLineItem.Quantity = scannedProduct.Quantity;
                            _cart.UpdateCartItem(existingCartLineItem, CartName);

                            // The early return skips the HasItems notification, because no row was
                            // added.
                            _ = RaisePropertyChanged(() => CanConfirm);
                            return;
                        }
                    }

                    // Reached when the cart is empty or no row matched. The new row goes into both
                    // Items and the stored cart.
                    var scannedLineItem = ToInventoryOrderLineItemViewModel(scannedProduct);

                    if (scannedProduct.HasBatches)
                    {
                        await UpdateInventoryOrderLineItemViewModelAsync(scannedProduct.BatchesResult, scannedLineItem, true);
                    }

                    Items.Add(scannedLineItem);
                    _cart.AddToCart(ToCartLineItem(scannedLineItem), CartName);
                }

                _ = RaisePropertyChanged(() => HasItems);
                _ = RaisePropertyChanged(() => CanConfirm);
            });
        }

        public void SelectBatch(InventoryOrderLineItemViewModel item)
        {
            // Runs in the background with the loading indicator hidden. Rows that cannot select a
            // batch are ignored, and non-variable products only get an alert.
            RunInBackground(async () =>
            {
                if (!item.CanSelectBatch)
                {
                    return;
                }

                if (!item.Product.IsVariable)
                {
                    await Dialog.AlertAsync(AppResource.OnlyVariableProductIsSupportedNow);
                    return;
                }

                ShouldListenToLocalExternalBarcodeEvent = false;
                var batchesResult = await Navigation.Navigate<NewBatchViewModel, NewBatchParameter, NewBatchesResult>(new NewBatchParameter
                {
                    Product = ToBatchesSerialNumberProductItemViewModel(item)
                });
                ShouldListenToLocalExternalBarcodeEvent = true;

                // The replace flag is false here, unlike the scan paths. A null result from a
                // cancelled page is absorbed by the null check inside the update method.
                await UpdateInventoryOrderLineItemViewModelAsync(batchesResult, item, false);
            }, hideLoadingIndicator: true);
        }

        /// <summary>
        /// Copies a batch page result onto a row and the cart. For example, batches with counts 3
        /// and 2 set the quantity to 5. The quantity badge shows only when the quantity is non-zero
        /// and the cart is in guided mode.
        /// </summary>
        private async Task UpdateInventoryOrderLineItemViewModelAsync(NewBatchesResult batchesResult, InventoryOrderLineItemViewModel item, bool toReplaceItemsInPage)
        {
            if (batchesResult == null)
            {
                return;
            }

            // Remarks are overwritten from the result even when it has no batches, and an empty
            // remark hides the remark area.
            item.Remarks = batchesResult.Remarks;
            item.IsRemarkVisible = !string.IsNullOrEmpty(item.Remarks);

            if (batchesResult.BatchesItems != null && batchesResult.BatchesItems.Any())
            {
                item.Batches = batchesResult.BatchesItems.ToObservableCollection();
                item.Quantity = batchesResult.BatchesItems.Sum(batch => batch.Count);
                item.HasQuantityBadge = item.Quantity != decimal.Zero && IsGuidedMode;
            }
            else
            {
                // An empty or null batch list clears the row to no batches and quantity 0, so
                // RemoveItemsWithNoQuantity later drops its line at confirm.
                item.Batches = new System.Collections.ObjectModel.ObservableCollection<BatchItem>();
                item.Quantity = 0;
                item.HasQuantityBadge = false;
            }

            // Pushes the updated row into the stored cart, passing on whether the page's items
            // should be replaced as well.
            ReplaceItemsInCart(new[] { item }, toReplaceItemsInPage);

            // Both notifications follow the quantity change, so the confirm state reflects the new
            // batch total.
            await RaisePropertyChanged(() => AllItemsQuantitiesEqualsGuidedModeOrderQuantities);
            await RaisePropertyChanged(() => CanConfirm);
        }

        public void AddSerialNumber(InventoryOrderLineItemViewModel item)
        {
            // Does nothing for rows that cannot take serial numbers, and only alerts for
            // non-variable products.
            RunInBackground(async () =>
            {
                if (item.CanAddSerialNumber)
                {
                    if (!item.Product.IsVariable)
                    {
                        await Dialog.AlertAsync(AppResource.OnlyVariableProductIsSupportedNow);
                        return;
                    }

                    // The page is opened with the row's current serial numbers and with barcode
                    // scanning allowed inside it.
                    var product = ToBatchesSerialNumberProductItemViewModel(item);

                    ShouldListenToLocalExternalBarcodeEvent = false;
                    var serialNumberResult = await Navigation.Navigate<NewSerialNumberViewModel, NewSerialNumberParameter, NewSerialNumberResult>(new NewSerialNumberParameter()
                    {
                        Product = product,
                        SerialNumbers = product.SerialNumbers,
                        CanPerformBarcodeScan = true
                    });
                    ShouldListenToLocalExternalBarcodeEvent = true;

                    // A null result means the page was cancelled, and the row keeps its previous
                    // serial numbers, quantity and remarks.
                    if (serialNumberResult != null)
                    {
                        item.Remarks = serialNumberResult.Remarks;
                        item.IsRemarkVisible = !string.IsNullOrEmpty(item.Remarks);
                        if (!(serialNumberResult.SerialNumberItems.IsNullOrEmpty()))
                        {
                            // Quantity equals the number of serial numbers, so three entered
                            // serials give a quantity of 3.
                            item.SerialNumbers = serialNumberResult.SerialNumberItems.ToObservableCollection();
                            item.Quantity = serialNumberResult.SerialNumberItems.Count;
                            item.HasQuantityBadge = item.Quantity != decimal.Zero && IsGuidedMode;
                        }
                        else
                        {
                            // An empty list resets the row to no serials and zero quantity, and
                            // hides the badge.
                            item.SerialNumbers = new System.Collections.ObjectModel.ObservableCollection<string>();
                            item.Quantity = decimal.Zero;
                            item.HasQuantityBadge = false;
                        }

                        // Only the stored cart row is replaced here. The page's items are not
                        // replaced.
                        ReplaceItemsInCart(new[] { item }, false);

                        await RaisePropertyChanged(() => AllItemsQuantitiesEqualsGuidedModeOrderQuantities);
                        await RaisePropertyChanged(() => CanConfirm);
                    }
                }
            }, hideLoadingIndicator: true);
        }

        private BatchesSerialNumberProductItemViewModel ToBatchesSerialNumberProductItemViewModel(InventoryOrderLineItemViewModel item)
        {
            // The row's own Batches and SerialNumbers collection instances are assigned here, not
            // copies. Barcode and shelf are null when the row has no selected variation.
            return new BatchesSerialNumberProductItemViewModel
            {
                ProductName = item.ProductName,
                Batches = item.Batches,
                ImageUrl = item.ImageUrl,
                IsGuidedStockOperationItem = item.IsGuidedMode,
                OriginalGuidedStockOperationQuantity = item.OriginalGuidedModeQuantity,
                ProductSku = item.ProductSku,
                Remark = item.Remarks,
                SelectedAttributeOption = item.SelectedAttributeOption,
                Quantity = item.Quantity,
                HasImage = item.HasImage,
                Barcode = item.SelectedVariation?.Barcode,
                VariationShelf = item.SelectedVariation?.VariationShelf,
                SerialNumbers = item.SerialNumbers
            };
        }

        private void Confirm()
        {
            // Nothing is annotated or sent unless the user accepts the confirmation dialog. The
            // filtered view is switched off after either answer.
            RunInBackground(async () =>
            {
                if (await AreItemsVerifiedAndDisplayedMessageConfirmedAsync())
                {
                    // The order remark add-on is set before the order is read from the cart.
                    AnnotateOrderWithOrderRemarks();

                    var order = GetCartOrderFromRam();

                    SetNewOrderStatusBasedOnLocationType(order);
                    // The steps run in this order: batch and serial splitting sets per-line
                    // quantities first, and removing zero-quantity lines afterwards drops both
                    // empty batch lines and zeroed rows.
                    AnnotateOrderLineItemsWithBatchAndRemarkMetaData(order);
                    RemoveItemsWithNoQuantity(order);

                    if (IsGuidedMode)
                    {
                        // With a single guided document, the guided order gets the same batch and
                        // remark meta as the cart order, and both get catch-weight meta.
                        if (IsSingleDocumentSelected)
                        {
                            AnnotateOrderLineItemsWithBatchAndRemarkMetaData(GuidedModeOrder);
                            AnnotateLineItemsWithCatchWeightMetaData(order);
                            AnnotateLineItemsWithCatchWeightMetaData(GuidedModeOrder);

                            if (IsStockInOperation)
                            {
                                await HandleGuidedModeStockInOrderAsync(order);
                            }
                            else
                            {
                                await HandleGuidedModeStockOutOrderAsync(order);
                            }
                        }
                        else
                        {
                            await HandleMultipleDocumentsSelectedAsync();
                        }

                        // Cart details are reset only after a guided-mode confirm.
                        ResetStockOperationCartDetails();
                    }
                    else
                    {
                        if (IsStockOutOperation)
                        {
                            // For non-guided stock out, the order is tagged with the source branch
                            // and type before it is handled.
                            AnnotateStockOutOrderWithFromBranchIdAndType(order);
                        }

                        await HandleNonGuidedModeStockOperationOrderAsync(order);
                    }
                }

                IsShowingFilteredItems = false;
            }, hideLoadingIndicator: true);
        }

        protected WpOrder GetCartOrderFromRam() => _cart.GetCartAsB2bOrder(CartName, false);

        /// <summary>
        /// Picks the dialog text. An overfulfilled guided cart gets a warning asking whether a
        /// quantity greater than ordered is fine. Otherwise a stock-in or stock-out confirmation is
        /// shown. The method returns the user's answer.
        /// </summary>
        private async Task<bool> AreItemsVerifiedAndDisplayedMessageConfirmedAsync()
        {
            var isGuidedModeAndOverfulfilled = CheckItemsWhetherOverfulfilled();
            var title = isGuidedModeAndOverfulfilled ? AppResource.Warning : IsStockInOperation ? AppResource.ConfirmStockIn : AppResource.ConfirmStockOut;
            var message = isGuidedModeAndOverfulfilled ? AppResource.QuantityIsGreaterThanOrderedQuestion : IsStockInOperation ? AppResource.ConfirmStockInMessage : AppResource.ConfirmStockOutMessage;
            return await Dialog.ConfirmAsync(message, title, AppResource.Confirm);
        }

        /// <summary>
        /// True when any guided row exceeds its guided-order quantity. Only rows flagged
        /// IsGuidedMode are checked, and only while the cart is in guided mode. For example, a row
        /// at 12 against 10 is overfulfilled.
        /// </summary>
        private bool CheckItemsWhetherOverfulfilled() => Items.Where(w => w.IsGuidedMode).Any(item =>
        {
            if (IsGuidedMode)
            {
                // With one document, the row is compared to the line's Quantity, found by
                // LineItemId equal to TemporaryItemId. With several documents, it is compared to
                // UntransferredQuantity on the first line whose product id matches and whose
                // attribute option equals the row's. The product id match is direct or through the
                // variation resolved from the line's first attribute option meta. First needs a
                // matching line for every checked row.
                var guidedModeQuantity = IsSingleDocumentSelected ? GuidedModeOrder.LineItems.First(i => i.LineItemId.ToString() == item.TemporaryItemId).Quantity : GuidedModeOrder.LineItems.First(orderLineItem =>
                                        (orderLineItem.ProductId == item.ProductId
                                        || _productIntegrity.GetSelectedVariation(_productRepository.GetProduct(CurrentSupplier, orderLineItem.ProductId),
                                            orderLineItem.GetLineItemMetaBasedOnKey(orderLineItem.GetFirstAttributeOptionNameFromMeta())?.Label, item.SelectedAttributeOption)?.Id == item.ProductId)
                                        && orderLineItem.GetSelectedProductAttribute() == item.SelectedAttributeOption).UntransferredQuantity;

                return item.Quantity > guidedModeQuantity;
            }

            return false;
        });

        /// <summary>
        /// The order remark is stored as a text checkout add-on under the "Remark" key for this
        /// cart, and only when Remarks is non-empty.
        /// </summary>
        private void AnnotateOrderWithOrderRemarks()
        {
            if (!string.IsNullOrEmpty(Remarks))
            {
                var checkoutAddOn = new WpCheckoutAddOn
                {
                    Type = "text",
                    Value = Remarks,
                };

                _checkoutAddonService.SetCheckoutAddOn(CartName, "Remark", checkoutAddOn);
            }
        }

        private void AnnotateOrderLineItemsWithBatchAndRemarkMetaData(WpOrder order)
        {
            foreach (var item in Items)
            {
                // Rows taken from an existing order carry a LineItemId that must equal the cart
                // row's TemporaryItemId. New rows have no id and are matched by product id, so two
                // new rows of one product both resolve to the first such line. A row neither lookup
                // finds, such as an overfulfilment line on the guided order, is skipped.
                var originalLineItem = order.LineItems.FirstOrDefault(i =>
                                            i.LineItemId.HasValue && i.LineItemId.ToString() == item.TemporaryItemId)
                                            ?? order.LineItems.Where(w => w.LineItemId == null)
                                            .FirstOrDefault(i => i.ProductId == item.ProductId);
                if (originalLineItem == null)
                {
                    continue;
                }

                // A row with batches or serial numbers has its original line taken out of the
                // order. Its replacement lines are appended at the end of the list.
                if (item.HasBatches || item.HasSerialNumbers)
                {
                    order.LineItems.Remove(originalLineItem);

                    if (item.HasBatches)
                    {
                        foreach (var batch in item.Batches)
                        {
                            // Variation meta is put on the original line before it is cloned, so
                            // each batch copy carries it.
                            if (!originalLineItem.Meta.Any(meta => meta.Key == "variations"))
                            {
                                var variationMeta = new WpLineItemMeta
                                {
                                    Key = "pa_variations",
                                    Label = "pa_variations",
                                    Value = originalLineItem.ProductAttributeOptionName,
                                };
                                originalLineItem.Meta.Add(variationMeta);
                            }

                            var batchMeta = new WpLineItemMeta
                            {
                                Key = "batch_id",
                                Label = "batch_id",
                                Value = batch.BatchNumber
                            };

                            // Each batch becomes a deep copy of the original line with its own
                            // batch_id meta and the batch count as quantity. For example, batches
                            // of 3 and 2 give two lines of 3 and 2 in place of one.
                            var duplicatedLineItem = originalLineItem.DeepClone();
                            duplicatedLineItem.Meta.Add(batchMeta);
                            duplicatedLineItem.Quantity = batch.Count;

                            order.LineItems.Add(duplicatedLineItem);
                        }
                    }
                    else
                    {
                        // The serial-number case keeps a single line rather than splitting it.
                        var serialNumbers = item.SerialNumbers;

                        if (originalLineItem.Meta.Any(meta => meta.Key == "variations"))
                        {
                            var variationMeta = new WpLineItemMeta
                            {
                                Key = "pa_variations",
                                Label = "pa_variations",
                                Value = originalLineItem.ProductAttributeOptionName,
                            };
                            originalLineItem.Meta.Add(variationMeta);
                        }

                        var serialNumbersMeta = new WpLineItemMeta
                        {
                            Key = "serial_numbers",
                            Label = "serial_numbers",
                            Value = string.Join(",", serialNumbers)
                        };

                        // Any earlier serial_numbers meta is replaced, not appended, so confirming
                        // again leaves one comma-joined list on the line.
                        var existingSerialNumbersMeta = originalLineItem.Meta.FirstOrDefault(meta => meta.Key == "serial_numbers");
                        if (existingSerialNumbersMeta != null)
                        {
                            originalLineItem.Meta.Remove(existingSerialNumbersMeta);
                        }

                        originalLineItem.Meta.Add(serialNumbersMeta);
                        // The quantity becomes the number of serials. The line is re-added after
                        // its earlier removal, which moves it to the end of the list.
                        originalLineItem.Quantity = serialNumbers.Count;

                        order.LineItems.Add(originalLineItem);
                    }
                }

                // The line is looked up again after splitting. Deep copies keep the original
                // LineItemId, so for a batched row this finds the first batch copy, and only that
                // copy gets the remark. The earlier skip for unmatched rows means this First finds
                // a line.
                var lineItem = order.LineItems.FirstOrDefault(i =>
                                        i.LineItemId.HasValue && i.LineItemId.ToString() == item.TemporaryItemId)
                                        ?? order.LineItems.Where(w => w.LineItemId == null)
                                        .First(i => i.ProductId == item.ProductId);

                AnnotateLineItemWithItemRemarks(lineItem, item);
            }
        }

        private void AnnotateLineItemWithItemRemarks(WpLineItem lineItem, InventoryOrderLineItemViewModel item)
        {
            // Rows without remarks add nothing. An existing remark meta on the line is not
            // removed, so a second annotation adds a second entry.
            if (item.HasRemarks)
            {
                var remarkText = item.Remarks;
                var remarkMeta = new WpLineItemMeta
                {
                    Key = "remark",
                    Label = "remark",
                    Value = remarkText
                };

                lineItem.Meta.Add(remarkMeta);
            }
        }

        private void AnnotateLineItemsWithCatchWeightMetaData(WpOrder order)
        {
            // Catch weight is written only when the catch-weight field is shown, and only for rows
            // with a positive catch-weight quantity.
            if (!IsCatchWeightVisible)
            {
                return;
            }

            foreach (var item in Items)
            {
                if (item.CatchWeightQuantity > decimal.Zero)
                {
                    // Lines are matched only by LineItemId against TemporaryItemId, with First.
                    // Every row with a catch weight needs such a line in the order given.
                    var lineItem = order.LineItems.First(i => i.LineItemId.ToString() == item.TemporaryItemId);

                    var catchWeightQuantity = new WpLineItemMeta
                    {
                        Key = "catch_weight_quantity",
                        Label = "catch_weight_quantity",
                        Value = item.CatchWeightQuantity.ToString()
                    };

                    // The unit is the cart-wide CatchWeightUom, so every annotated line gets the
                    // same unit next to its own quantity.
                    var catchWeightUom = new WpLineItemMeta
                    {
                        Key = "catch_weight_uom",
                        Label = "catch_weight_uom",
                        Value = CatchWeightUom
                    };

                    lineItem.Meta.Add(catchWeightQuantity);
                    lineItem.Meta.Add(catchWeightUom);
                }
            }
        }

        /// <summary>
        /// The line list is rebuilt keeping only strictly positive quantities, so negative lines
        /// are dropped too.
        /// </summary>
        private void RemoveItemsWithNoQuantity(WpOrder order) => order.LineItems = order.LineItems.Where(lineItem => lineItem.Quantity > decimal.Zero).ToList();

        private async Task HandleGuidedModeStockInOrderAsync(WpOrder order)
        {
            var isUpdatingGuidedModeOrderOnly = false;

            // The transfer path runs only with document transfer enabled at a supplier location.
            // Otherwise only the guided order is updated, with partial-order details and a
            // stock-in status, and the flag below records that choice.
            if (IsDocumentTransferSettingEnabled && LocationType == LocationType.Supplier)
            {
                await HandleInventoryOrderWithDocumentTransferEnabledAsync(order, false);
                AnnotateGuidedModeOrderLineItemsWithUntransferredQuantity();
            }
            else
            {
                isUpdatingGuidedModeOrderOnly = true;
                AnnotateGuidedModeOrderItemsWithPartialOrderDetails();
                SetStockInOrderStatusOrder(GuidedModeOrder);
            }

            await UpdateGuidedModeOrderAsync(isUpdatingGuidedModeOrderOnly);

            // Local stock is updated from the guided order's lines and status, not the cart
            // order's lines. The cart order supplies only the destination branch.
            var orderToUpdate = new WpOrder
            {
                LineItems = GuidedModeOrder.LineItems,
                StatusSlug = GuidedModeOrder.StatusSlug,
                ToBranchId = order.ToBranchId
            };

            _productRepository.UpdateProductInventoryInLocalDatabaseBasedOnReceivedQuantity(CurrentSupplier, orderToUpdate);
        }
    }
}
