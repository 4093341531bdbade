/*
 * Places the order held in the initial parameter, and restores a past order to the cart.
 * PlaceOrderAsync prepares the order by dropping empty lines, possibly resetting the from-branch,
 * numbering and sorting it. It can then submit a stock count and run a payment flow, with each
 * step handing back the order for the next, before it stores the order offline or online.
 * Afterwards it invoices the order, reports the outcome, updates local inventory and notifies
 * order caches. RestoreOrderAsync confirms with the user, hands the order to the restore service,
 * opens the cart and closes this view.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class OrderViewModel : BasePriceWithResultViewModel<OrderParameter, bool>, IAddToCartContainer
    {
        protected async Task<bool> PlaceOrderAsync()
        {
            ShowToast(AppResource.PlacingOrderMessage);

            var order = InitialParameter.Order;

            // find if there is at least one sku in stock transfer
            var isStockTransfer = order.LineItems.Any(x => x.TransferredFrom != null);

            // The stock-transfer check runs before this filter, so a transferred line with zero
            // quantity still marks the order as a transfer.
            order.LineItems = ExcludeZeroQuantityLineItem(order.LineItems.ToList());

            var isCartFromLocationChangedOnce = _cart.GetCartIsFromLocationChangedOnce(CartName);
            var isFromMainCart = CartName.Contains("MainCart", StringComparison.OrdinalIgnoreCase);
            var isSalesOrder = order.DocumentTypeSlug.Contains("sales_order", StringComparison.OrdinalIgnoreCase);

            // Only for a van sales rep's main-cart sales order whose cart location hasn't changed
            // yet, with a customer selected and the van-branch default off.
            if (Session.CurrentUser.IsVanSalesRep && isFromMainCart && isSalesOrder && !isCartFromLocationChangedOnce && Session.SelectedCustomer != null && !Settings.CloudSettings.SettingsStock.ShouldSalesOrderFromBranchDefaultToVanBranch)
            {
                if (isSalesOrder)
                {
                    order.FromBranchId = Session.SelectedCustomer.BranchId;
                }
                else
                {
                    order.FromBranchId = Session.CurrentUser.BranchId;
                }

                // The cart's branch is updated only when the branch exists for the current
                // supplier.
                var fromBranch = _branchRepository.GetBranch(Session.Supplier, order.FromBranchId);

                if (fromBranch != null)
                {
                    _cart.UpdateCartFromBranchId(fromBranch.Id, CartName);
                }
            }

            await _cart.AnnotateOfflineDocumentNumberAsync(order);

            var isOfflineDocumenNumberProperlyAnnotated = _invoicePayment.IsProperDocumentNumberAnnotated(order);

            // Stops before anything is submitted, so an order without a proper document number is
            // never stored or paid.
            if (!isOfflineDocumenNumberProperlyAnnotated)
            {
                Dialog.AlertInvoiceIdException();

                return false;
            }

            order.LineItems = SortLineItems(order.LineItems);

            // A null PaymentMethod yields false here.
            var shouldExecutePaymentFlow = PaymentMethod?.HasPaymentFlow == true;

            await CheckCreditLimitAsync(order);

            // Each step returns a result whose Value replaces the order, so later steps and the
            // upload see its annotations; a failed step returns false.
            if (IsConfirmingStockCount)
            {
                var submitStockCountResult = await SubmitStockCountAndAnnotateOrderAsync(order);

                if (!submitStockCountResult.IsSuccessful)
                {
                    return false;
                }

                order = submitStockCountResult.Value;
            }

            if (shouldExecutePaymentFlow)
            {
                var executePaymentFlowResult = await ExecutePaymentFlowAndAnnotateOrderAsync(order);

                if (!executePaymentFlowResult.IsSuccessful)
                {
                    return false;
                }

                order = executePaymentFlowResult.Value;
            }

            TransactionResult<WpOrder> result;
            // Delayed upload stores the order offline instead of sending it.
            if (ShouldDelayedUploadDocuments)
            {
                result = await _transaction.OfflineInsertOrderAsync(order);
            }
            else
            {
                result = await _transaction.PlaceOrderAsync(order);
            }

            // When placement didn't succeed, the local order stands in for invoicing.
            var placedOrder = result.IsSuccessful ? result.Value : order;

            // Invoicing runs for any result not flagged as failed, including unsuccessful ones
            // that still carry the local order.
            if (!result.IsFailed)
            {
                await PlaceInvoiceOrderAsync(placedOrder);
            }

            await RunInForegroundAsync(async () => await HandleTransactionResultAsync(
                    order,
                    result,
                    AppResource.OrderSuccessfullyPlacedMessage,
                    AppResource.OrderPlacingFailedDueToInternetMessage,
                    AppResource.OrderPlaced,
                    
                    shouldNavigateToOrderPage: true));

            // From here on the order is reported and handled even if placement failed; the method
            // still returns true, as false marks only the early aborts.
            _tripService.TripDeliveryTaskSideEffect(order, InitialParameter);

            // An upload lost to the network still counts as placed, so inventory and caches are
            // updated as well.
            if (result.IsSuccessful || result.IsFailedDueToInternet)
            {
                _productRepository.UpdateProductInventoryInLocalDatabase(CurrentSupplier, order);

                if (isStockTransfer)
                {
                    // With delayed upload on cloud version 2, listeners receive the order itself;
                    // otherwise only a plain refresh signal.
                    if (Settings.CloudSettings.SettingsCart?.EnableDelayedUploadDocuments == true && Settings.IsCloudVersion2(Settings.CloudSettings))
                    {
                        MessagingCenter.Send<object, WpOrder>(this, "DocumentTransferOrderCacheUpdated", order);
                    }
                    else
                    {
                        MessagingCenter.Send<object>(this, "OrderCacheUpdated");
                    }
                }
            }

            return true;
        }

        private async Task RestoreOrderAsync(string overwriteDocumentType)
        {
            var message = IsRestoreDraftOrderVisible
                ? AppResource.RestoreToCartQuestion
                : AppResource.PlaceThisOrderAgainQuestion;

            // The same visibility flag picks the question and tells the restore service whether
            // this is a draft restore.
            bool confirm = await Dialog.ConfirmAsync(message, AppResource.Confirm);

            if (confirm)
            {
                // Returns without restoring only when both price-below-minimum settings are on and
                // price approval fails.
                if (Settings.CloudSettings.Ordering.EnableSetLineItemPriceBelowMinimumRequiresApproval && Settings.CloudSettings.Ordering.EnableSetLineItemPriceBelowMinimum && !CanPlaceOrderBasedOnPriceAprroval())
                {
                    return;
                }

                var result = await _restoreToCartService.RestoreToCartAsync(CartName, IsRestoreDraftOrderVisible, InitialParameter.Order,
                    CurrentSupplier, overwriteDocumentType);

                // The service result pairs a success flag with an optional branch the task is
                // assigned to.
                var isSuccessful = result.Item1;
                var taskAssignedTo = result.Item2;

                if (isSuccessful)
                {
                    if (taskAssignedTo != null)
                    {
                        FromBranch = taskAssignedTo;
                    }

                    // The cart opens on the main thread before this view closes.
                    await InvokeOnMainThreadAsync(async () =>
                    {
                        await Navigation.Navigate<CartViewModel, CartParameter>(new CartParameter(Mode.DefaultView)
                        {
                            IsFromRestoreOrder = true,
                        });
                    }, true);

                    await Navigation.Close(this);
                }
            }
        }
    }
}
