/*
 * Finishes stock operation orders and backs the quantity edit popup. In guided mode, a stock-out
 * against a selected document does one of two things: it places a separate delivery-order
 * transfer, or it trims the document's line items to the quantities entered and sets its status.
 * In both cases it then lowers each line's untransferred quantity and resubmits the guided order.
 * Non-guided orders receive customer, branch and partial-detail data before they are placed. When
 * several documents are selected, a pick list is built instead. Input rows in Items are linked to
 * order lines when TemporaryItemId equals the line item id as a string.
 */
using Acr.UserDialogs;
using Badge.Plugin;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Azure;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Force.DeepCloner;
using MvvmCross.Navigation;
using Polly;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class StockOperationCartViewModel : BaseInventoryCartViewModel<StockOperationCartParameter, InventoryOrderLineItemViewModel>, global::Alvevo.Arclight.Base.Core.Interfaces.IEditInventoryOrderLineItemViewModelParent
    {
        private async Task HandleGuidedModeStockOutOrderAsync(WpOrder order)
        {
            AnnotateStockOutOrderWithPickAndPackInformation(order);
            // The transfer path places its own order with the prompt flag set to true. The closing
            // guided-order update therefore prompts only when transfer is off, so the user sees
            // one prompt.
            bool shouldPromptSuccessful = !IsDocumentTransferSettingEnabled;


            if (IsDocumentTransferSettingEnabled)
            {
                // This places a new order built from the passed order. GuidedModeOrder is left
                // untouched until the untransferred quantities are lowered below.
                await HandleInventoryOrderWithDocumentTransferEnabledAsync(order, shouldCreateDeliveryOrder: true);
            }
            else
            {
                // Partial details are recorded from the entered quantities before lines are
                // trimmed. Every guided line must have a matching input row here, because the
                // lookup uses First.
                AnnotateGuidedModeOrderItemsWithPartialOrderDetails();

                ObservableCollection<InventoryOrderLineItemViewModel> updatedItems = Items;

                // This replaces each line quantity with its input and drops zero lines. A
                // completed-pickup slug set here is replaced by the status chosen on the next
                // line.
                DeleteLineItemsWithZeroQuantity(GuidedModeOrder, updatedItems, ShouldUpdateStatusToCompletedPickUpSetting);
                SetStockOutOrderStatusOrder(GuidedModeOrder);
            }

            // This runs in both branches. In the transfer branch it runs after TransferredFrom
            // copied the untransferred quantities, so the placed transfer carries the values from
            // before the subtraction.
            AnnotateGuidedModeOrderLineItemsWithUntransferredQuantity();

            await UpdateGuidedModeOrderAsync(shouldPromptSuccessful);
        }

        private void DeleteLineItemsWithZeroQuantity(WpOrder updated, ObservableCollection<InventoryOrderLineItemViewModel> updatedItems, bool shouldUpdateStatusToCompletedPickUpSetting)
        {
            // A null list becomes empty, so the loop and filter below still run and produce an
            // empty line list.
            updated.LineItems ??= new List<WpLineItem>();

            foreach (var lineItem in updated.LineItems)
            {
                ReplaceLineItemQuantityFromInput(lineItem, updatedItems);
            }

            // Lines left at zero are removed, whether they had no matching input or a non-positive
            // input. ToOverwriteLineItems is then set together with the replaced list.
            updated.LineItems = updated.LineItems.Where(i => i.Quantity > 0).ToList();
            updated.ToOverwriteLineItems = true;

            if (shouldUpdateStatusToCompletedPickUpSetting)
            {
                updated.StatusSlug = "completed-pickup";
            }
        }

        private static bool ReplaceLineItemQuantityFromInput(WpLineItem updated, ObservableCollection<InventoryOrderLineItemViewModel> updatedItems)
        {
            string lineItemId = $"{updated.LineItemId}";
            // Null TemporaryItemIds are compared as empty strings, so rows without an id never
            // match and no exception is thrown.
            var replacement = updatedItems.FirstOrDefault(i => (i.TemporaryItemId ?? "").Equals(lineItemId));
            if (replacement == null)
            {
                // A line with no input row gets zero, so the caller's filter removes it.
                updated.Quantity = 0;
                return false;
            }

            var qty = replacement.Quantity;
            // Negative input is clamped to zero. For example, an entry of -2 becomes 0 and the
            // line is then dropped.
            updated.Quantity = qty > 0 ? qty : 0;
            return true;
        }

        private async Task HandleNonGuidedModeStockOperationOrderAsync(WpOrder order)
        {
            order.ShippingAddress = Customer?.ShippingAddress;
            order.User = Customer;
            order.UserId = Customer?.Id;
            // A missing branch is sent as id 0.
            order.FromBranchId = FromBranch?.Id ?? 0;
            order.ToBranchId = ToBranch?.Id ?? 0;
            // Stock-out lines record a received quantity only when StatusSlug is already
            // transfer-received, so the status has to be set before this call.
            AnnotateUnguidedModeOrderItemsWithPartialOrderDetails(order);
            TransactionResult<WpOrder> result = await _transaction.PlaceOrderAsync(order);
            await HandleTransactionResultAsync(result, true);
            // The local inventory is adjusted from the order object that was sent, not from the
            // result value.
            _productRepository.UpdateProductInventoryInLocalDatabase(CurrentSupplier, order);
        }


        private async Task HandleInventoryOrderWithDocumentTransferEnabledAsync(WpOrder order, bool shouldCreateDeliveryOrder)
        {
            if (shouldCreateDeliveryOrder)
            {
                order.DocumentTypeSlug = "delivery_order";
            }

            // This links each positive line to its source document and then strips LineItemId, so
            // the lines are placed as new lines.
            AnnotateOrderItemsWithTransferredFromProperty(order);
            TransactionResult<WpOrder> result = await _transaction.PlaceOrderAsync(order);
            await HandleTransactionResultAsync(result, true);
            _productRepository.UpdateProductInventoryInLocalDatabase(CurrentSupplier, order);
        }

        private void AnnotateGuidedModeOrderLineItemsWithUntransferredQuantity()
        {
            GuidedModeOrder.LineItems.ForEach(item =>
            {
                // Input rows without a match leave the line unchanged.
                var inputItem = Items.FirstOrDefault(i => i.TemporaryItemId == item.LineItemId.ToString());
                if (inputItem == null)
                {
                    return;
                }

                // This is nullable subtraction: an untransferred quantity of 10 with an input of 4
                // leaves 6. A null value stays null.
                item.NullableUntransferredQuantity -= inputItem.Quantity;
            });
        }

        private bool AnnotateGuidedModeOrderItemsWithPartialOrderDetails()
        {
            GuidedModeOrder.LineItems.ForEach(item =>
            {
                var input = Items.First(i => i.TemporaryItemId == item.LineItemId.ToString());
                var quantity = input.Quantity;
                // An existing new partial detail is reused and updated. Only a freshly created one
                // is appended on the line further down, so repeated calls do not add duplicates.
                WpPartialOrderDetail partial = item.GetNewPartialOrderDetail();
                bool isNew = partial == null;
                if (partial == null)
                {
                    partial = new WpPartialOrderDetail { IsNew = true };
                }

                bool transferStockIsDirect = GetIsTransferDirectly();
                // Stock-in writes the input into the line quantity and the received amount.
                // Stock-out records only the shipped amount, and the line quantity is set later by
                // the trimming step. A direct transfer fills both amounts either way.
                if (IsStockInOperation)
                {
                    item.Quantity = quantity;
                    partial.ReceivedQuantity = quantity;
                    if (transferStockIsDirect)
                    {
                        partial.ShippedQuantity = quantity;
                    }
                }
                else
                {
                    partial.ShippedQuantity = quantity;
                    if (transferStockIsDirect)
                    {
                        partial.ReceivedQuantity = quantity;
                    }
                }

                // The timestamp is UTC and is refreshed on every call, even for a reused detail.
                partial.Date = DateTime.UtcNow;
                if (isNew)
                {
                    item.PartialOrderDetails.Add(partial);
                }
            });

            // This always returns true.
            return true;
        }

        /// <summary>
        /// Let the order status update follow the location type for stock in/ stock out
        /// </summary>
        /// <param name="order"></param>
        private void SetNewOrderStatusBasedOnLocationType(WpOrder order)
        {
            if (IsStockInOperation)
            {
                SetStockInOrderStatusOrder(order);
                return;
            }

            SetStockOutOrderStatusOrder(order);
        }

        private void SetStockOutOrderStatusOrder(WpOrder order)
        {
            // A delivery stock-out is marked delivered whatever the location type.
            if (InitialParameter.Mode == InventoryMode.DeliveryStockOut)
            {
                order.StatusSlug = "do-delivered";
            }
            else
            {

                if (LocationType == LocationType.Branch)
                {
                    object transferredStockValues = Settings.CloudSettings.SettingsStock
                        .TransferStockDirectlyBranchIds;
                    // The branch list is matched by whole id; a destination branch in the list is
                    // marked received immediately, otherwise it waits as a transfer note.
                    order.StatusSlug = ContainsBranchId(transferredStockValues, ToBranch.Id.ToString())
                        ? "transfer-received"
                        : "transfer-note";
                }
                else if (LocationType == LocationType.NoWhere)
                {
                    order.StatusSlug = "stock-issue";
                }
                else if (LocationType == LocationType.Customer)
                {
                    // Invoice-type documents keep the status slug supplied with the document type.
                    // Other customer documents become completed-pickup.
                    if (OrderDocumentType == "Invoice" || OrderDocumentType == "Temporary Invoice")
                    {

                        order.StatusSlug = OrderDocumentStatusSlug;
                    }
                    else
                    {
                        // Location types not handled in this method, such as Supplier, leave
                        // StatusSlug as it was.
                        order.StatusSlug = "completed-pickup";
                    }
                }
            }

        }

        private bool GetIsTransferDirectly()
        {
            try
            {
                object transferredStockValues = Settings?.CloudSettings?.SettingsStock?.TransferStockDirectlyBranchIds;
                if (transferredStockValues == null)
                {
                    // Without a configured list, no branch transfers directly.
                    return false;
                }

                // Same whole id check as the status choice; any failure, including a null
                // ToBranch, is treated as not direct rather than stopping the stock operation.
                return ContainsBranchId(transferredStockValues, ToBranch.Id.ToString());
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool ContainsBranchId(object branchIds, string branchId)
        {
            // The value is split on runs of non-digits. For example, "3, 12;45" yields 3, 12 and
            // 45, so branch 12 matches but branch 2 does not. A leading separator adds an empty
            // entry, and an id string never equals it.
            return Regex.Split(branchIds.ToString(), @"\D+").Contains(branchId);
        }

        private void SetStockInOrderStatusOrder(WpOrder order)
        {
            // Location types without a case below leave StatusSlug unchanged.
            switch (LocationType)
            {
                case LocationType.Branch:
                    order.StatusSlug = "transfer-received";
                    break;
                case LocationType.NoWhere:
                    order.StatusSlug = "stock-receive";
                    break;
                case LocationType.Customer:
                    order.StatusSlug = "sales-return-confirmed";
                    break;
                case LocationType.Supplier :
                    order.StatusSlug = "goods-received";
                    break;
            }
        }

        private async Task<TransactionResult<WpOrder>> CreatePickListOrderBasedOnSelectedDoumentAsync()
        {
            GuidedModeOrder.StatusSlug = "pick-list";
            // The shipping lines are replaced with an empty list before the guided order is resent
            // as a pick list.
            GuidedModeOrder.ShippingLines = new List<WpOrderFeeLine>();
            var lineItems = GuidedModeOrder.LineItems ?? new List<WpLineItem>();

            foreach (var lineItem in lineItems)
            {
                string lineItemId = $"{lineItem.LineItemId}";
                // Matching ignores case. Every guided line needs an input row, or First throws.
                var quantity = Items.First(i => (i.TemporaryItemId ?? "").Equals(lineItemId, StringComparison.OrdinalIgnoreCase)).Quantity;

                // Earlier partial details are cleared, so each kept line carries exactly one
                // picked entry. Lines with zero or negative input end up with none and are
                // filtered out below.
                lineItem.PartialOrderDetails.Clear();
                if (quantity <= 0)
                {
                    continue;
                }

                //LineItem Id is being used to link to the parent product id
                //this only applies on purchase/sales. We need to strip out this Id.
                var pickedQuantity = new WpPartialOrderDetail { Date = DateTime.UtcNow, ShippedQuantity = quantity };
                lineItem.PartialOrderDetails.Add(pickedQuantity);

                //Set Unit Price To 0
                lineItem.UnitPrice = 0M;

                //Stripout lineitemid since id is used for the parent product
                lineItem.LineItemId = null;
            }

            //Extracting only picked items (strip out all zero items)
            GuidedModeOrder.LineItems = lineItems
                .Where(i => i.PartialOrderDetails.Count > 0)
                .ToList();

            //Update order status
            return await _transaction.PlaceOrderAsync(GuidedModeOrder);
        }


        private async Task HandleMultipleDocumentsSelectedAsync()
        {
            // The bulk pick update runs first, and the pick list is placed whatever its outcome.
            // Success needs both steps to succeed.
            bool areOrdersUpdated = await _orderRepository.UpdateBulkOrdersPickDetailsAsync(CurrentSupplier, SelectedDocumentsIds, Session.CurrentUser.Id);
            TransactionResult<WpOrder> result = await CreatePickListOrderBasedOnSelectedDoumentAsync();
            if (areOrdersUpdated && result.IsSuccessful)
            {
                WpOrder order = result.Value;
                await ClearCartAndOpenSuccessPageAsync(order);
                // The message carries the locally changed GuidedModeOrder, not the order returned
                // by the transaction.
                MessagingCenter.Send<object, WpOrder>(this, "OrderPlaced", GuidedModeOrder);
                _productRepository.UpdateProductInventoryInLocalDatabase(CurrentSupplier, order);
                return;
            }

            // If either step fails, a generic alert is shown, and neither the cart nor the local
            // inventory is touched.
            await Dialog.AlertAsync(AppResource.SomethingWentWrong ?? "");
        }

        private void AnnotateStockOutOrderWithPickAndPackInformation(WpOrder order)
        {
            // Picking and packing are both marked complete at once. PickedAt is stored in UTC.
            order.IsPickingCompleted = true;
            order.PickedAt = DateTime.UtcNow;
            order.IsPackingCompleted = true;
        }

        private void AnnotateStockOutOrderWithFromBranchIdAndType(WpOrder order)
        {
            // FromBranch must be set before this call, because its Id is read without a null
            // check.
            order.FromBranchId = FromBranch.Id;
            if (IsDocumentTransferSettingEnabled == true && LocationType == LocationType.Customer)
            {
                order.DocumentTypeSlug = "delivery_order";
            }
        }

        private bool AnnotateUnguidedModeOrderItemsWithPartialOrderDetails(WpOrder order)
        {
            if (IsGuidedMode)
            {
                // Guided orders get their partial details from input rows instead. This method
                // returns false without changing anything in that case.
                return false;
            }

            order.LineItems.ForEach(item =>
            {
                WpPartialOrderDetail partial = item.GetNewPartialOrderDetail();
                bool isNew = partial == null;
                if (partial == null)
                {
                    partial = new WpPartialOrderDetail { IsNew = true };
                }

                if (IsStockInOperation)
                {
                    // A stock-in counts the full line quantity as both shipped and received.
                    partial.ShippedQuantity = item.Quantity;
                    partial.ReceivedQuantity = item.Quantity;
                }
                else
                {
                    partial.ShippedQuantity = item.Quantity;
                    if (order.StatusSlug == "transfer-received")
                    {
                        partial.ReceivedQuantity = item.Quantity;
                    }
                }

                partial.Date = DateTime.UtcNow;
                if (isNew)
                {
                    item.PartialOrderDetails.Add(partial);
                }
            });
            return true;
        }

        private void AnnotateOrderItemsWithTransferredFromProperty(WpOrder order)
        {
            foreach (WpLineItem item in order.LineItems)
            {
                // Lines with zero or negative quantity are skipped entirely, so they also keep
                // their LineItemId.
                if (item.Quantity <= 0)
                {
                    continue;
                }
                if (item.LineItemId.HasValue)
                {
                    // The guided line is found by ProductId. If one product appears on several
                    // lines, the first of them supplies the untransferred quantity and sequence.
                    WpLineItem gModeOrderItem = GuidedModeOrder.LineItems.FirstOrDefault(i => i.ProductId == item.ProductId);
                    item.NullableUntransferredQuantity = gModeOrderItem?.NullableUntransferredQuantity;
                    item.TransferredFrom = new WcTransferredFrom
                    {
                        LineItemId = item.LineItemId.Value,
                        OrderId = SelectedDocumentsIds.First(),
                        LineItemSequence = gModeOrderItem?.Sequence ?? 0,
                        DocumentNumber = GuidedModeOrder.DocumentNumber,
                        DocumentType = GuidedModeOrder.DocumentTypeSlug
                    };
                }
                item.LineItemId = null;
            }
        }

        private async Task UpdateGuidedModeOrderAsync(bool shouldPromptSuccessful)
        {
            //Update order status per the pick pack operation
            TransactionResult<WpOrder> result = await _transaction.PlaceOrderAsync(GuidedModeOrder);
            // The returned result goes through the shared handler with the prompt flag chosen by
            // the caller.
            await HandleTransactionResultAsync(result, shouldPromptSuccessful);
        }

        private void SelectProductVariation(FilterOptionItemViewModel option)
        {
            // All variation flags are cleared on both lists first, so only the chosen option stays
            // selected.
            SelectedItem.ProductVariations.ForEach(variation => variation.IsSelected = false);
            SelectedProductVariations
                .Where(x => x != option)
                .ForEach(x => x.IsSelected = false);
            option.IsSelected = true;
            SelectedItem.SelectedProductVariation = option;
            SelectedItem.SelectedAttributeOption = option.Name;
            // The selected variation is resolved from the attribute name and the newly chosen
            // option. The stock quantity view is then rebuilt from that variation.
            SelectedItem.SelectedVariation = _productIntegrity.GetSelectedVariation(SelectedItem.Product,
                SelectedItem.SelectedAttributeName, SelectedItem.SelectedAttributeOption);
            SelectedItem.StockQuantityViewModel = GetStockQuantityItemViewModel(SelectedItem.SelectedVariation, SelectedItem.Product);
        }

        private void ShowQuantityPopup(InventoryOrderLineItemViewModel item)
        {
            // Rows that do not allow quantity changes never open the popup.
            if (!item.CanModifyQuantity)
            {
                return;
            }

            RunInBackground(() =>
            {
                AreFiltersVisible = false;
                item.ProductVariations = item?.Product == null ? null : item.GetProductVariations();
                SelectedProductVariations = item?.Product == null ? null : item.GetProductVariations();

                SelectedItemQuantity = item.Quantity; //we need to set this because muitple to index out of bound issue
                SelectedItemCatchWeight = item.CatchWeightQuantity;
                // The popup edits a shallow copy. Scalar fields of the original row stay as they
                // are while editing, but reference-typed members remain shared.
                var clone = item.ShallowClone();
                SelectedItem = clone;

                if (SelectedItem?.ProductVariations != null)
                {
                    //set selected item
                    SelectedItem.ProductVariations.First(variation =>
                        variation.Name.Equals(item.SelectedAttributeOption, StringComparison.OrdinalIgnoreCase)
                    ).IsSelected = true;
                    SelectedProductVariations = SelectedItem.ProductVariations;
                }

                // The batches are copied into a new collection, so adding or removing batches in
                // the popup does not change the row's own list.
                SelectedBatchItems = item.Batches.ToList().ToObservableCollection();

                IsPopupVisible = true;
                // Products that have batches are edited in batch mode. All others are edited by
                // SKU.
                if (item.HasBatches)
                {
                    //Entering batch mode since current product has batch created in product page
                    EditInventoryLineItemMode = EditInventoryLineItemMode.Batch;
                }
                else
                {
                    EditInventoryLineItemMode = EditInventoryLineItemMode.Sku;
                }
            });
        }
        private void IncreaseQuantity()
        {
            // There is no upper bound on the quantity here.
            SelectedItemQuantity++;
        }

        private void DecreaseQuantity()
        {
            // The quantity stops at zero: a value of 0 stays 0, and 1 goes to 0.
            if (SelectedItemQuantity > 0)
            {
                SelectedItemQuantity--;
            }
        }

        private void IncreaseWeight()
        {
            SelectedItemCatchWeight++;
        }

        private void DecreaseWeight()
        {
            // The weight steps down by whole units and is not decreased once it is zero or below.
            if (SelectedItemCatchWeight > 0)
            {
                SelectedItemCatchWeight--;
            }
        }

    }
}
