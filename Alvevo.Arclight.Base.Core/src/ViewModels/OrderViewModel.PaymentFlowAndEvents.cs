/*
 * Drives the later stages of placing an order from the order screen. It commits the order as
 * pending and runs a payment that can be retried, attaches a stock count event, and reports each
 * outcome through dialogs, cart resets and navigation. It also knocks invoices off against new
 * payments and credit notes, storing the resulting payment orders offline as pending. Each step
 * passes a TransactionResult<WpOrder> that the next step checks before it chooses what to do.
 * MessagingCenter messages link this view model to other views: it both sends
 * "ShouldCloseViewsAfterPlacingOrder" and subscribes to it. It can also restore an order into the
 * cart or reopen it for editing, depending on how much of the order's quantity has been
 * transferred.
 */
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.Exceptions;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class OrderViewModel : BasePriceWithResultViewModel<OrderParameter, bool>, IAddToCartContainer
    {
        /// <summary>
        /// Places the order as "pending" and then runs payment against the committed copy. The
        /// caller's original status slug is put back only on the paid order returned on success. A
        /// failure at either stage is shown to the user here before a failed result is returned, so
        /// callers only need to check IsSuccessful.
        /// </summary>
        async Task<TransactionResult<WpOrder>> ExecutePaymentFlowAndAnnotateOrderAsync(WpOrder order)
        {
            // Kept because the slug is overwritten before placing, and it must be restored on the
            // final order.
            var initialStatusSlug = order.StatusSlug;

            order.StatusSlug = "pending";

            var paymentOrderResult = await _transaction.PlaceOrderAsync(
                order);

            if (!paymentOrderResult.IsSuccessful)
            {
                // The failed placement result goes through the shared handler, which uses the
                // result's flags to choose between the internet-failure path and the generic error
                // path.
                await HandleTransactionResultAsync(
                    order,
                    paymentOrderResult,
                    AppResource.OrderSuccessfullyPlacedMessage,
                    AppResource.OrderPlacingFailedDueToInternetMessage,
                    AppResource.OrderPlaced);

                return TransactionResult<WpOrder>.GetFailedTransactionResult(paymentOrderResult.Exception);
            }

            // Payment runs against the order returned by the placement call, not against the
            // caller's local order.
            var committedOrder = paymentOrderResult.Value;

            // Proceed to payment. If payment is not successful, ask user to retry payment until it's successful.
            var paymentResult = await ExecutePaymentFlowAsync(committedOrder, PaymentMethod);

            if (!paymentResult.IsSuccessful)
            {
                // The order now exists but is unpaid, so the user is sent to its detail page
                // rather than being left on checkout.
                await HandleFailedPaymentAsync(committedOrder);

                return TransactionResult<WpOrder>.GetFailedTransactionResult(paymentResult.Exception);
            }

            order = paymentResult.Value;
            order.StatusSlug = initialStatusSlug;

            return TransactionResult<WpOrder>.GetSuccessfulTransactionResult(order);
        }

        /// <summary>
        /// Repeats the payment until it succeeds or the user declines the retry prompt, which shows
        /// the failure's exception message under the retry question. The result returned is from
        /// the last attempt, so a declined retry returns that attempt's failure.
        /// </summary>
        async Task<TransactionResult<WpOrder>> ExecutePaymentFlowAsync(WpOrder committedOrder, IPaymentMethod paymentMethod)
        {
            TransactionResult<WpOrder> result;
            bool isRetryPayment;
            do
            {
                result = await _transaction.ExecutePaymentFlowAsync(committedOrder, paymentMethod);

                if (result.IsSuccessful)
                    isRetryPayment = false;
                else
                    isRetryPayment = await Dialog.ConfirmAsync(AppResource.RetryPaymentConfirmationMessage + "\n\n" + result.Exception.Message, AppResource.PaymentFailed);

            } while (isRetryPayment);

            return result;
        }

        /// <summary>
        /// Other views are told the order was placed and told to close, and the cart is cleared,
        /// all before the alert. After the user dismisses the alert, only the move to the detail
        /// page and the closing of this view model remain. The alert text is formatted with the
        /// committed order's id.
        /// </summary>
        async Task HandleFailedPaymentAsync(WpOrder committedOrder)
        {
            MessagingCenter.Send<object, WpOrder>(this, "OrderPlaced", committedOrder);
            MessagingCenter.Send<object>(this, "ShouldCloseViewsAfterPlacingOrder");
            _cart.ResetCart(CartName, true);

            await Dialog.AlertAsync(string.Format(AppResource.PaymentFailedMessage, committedOrder.Id));

            var parameter = new OrderParameter(committedOrder)
            {
                PaymentMethodItems = MultiPaymentMethodItems
            };

            await Navigation.GoToOrderDetailPageAsync(parameter);
            await Navigation.Close(this);
        }

        /// <summary>
        /// Finds the warehouse from the order user's debtor code and submits the stock count items
        /// from the initial parameter. On success it stamps the returned event id onto the order.
        /// </summary>
        async Task<TransactionResult<WpOrder>> SubmitStockCountAndAnnotateOrderAsync(WpOrder order)
        {
            // Location codes join the debtor code and branch code with a hyphen. For debtor "ABC"
            // and branch "01" the lookup key is "ABC-01"; with no branch code it is just "ABC".
            var branchCode = order.User.DebtorCode;
            if (!string.IsNullOrEmpty(order.User.DebtorBranchCode))
            {
                branchCode = $"{branchCode}-{order.User.DebtorBranchCode}";
            }
            // Only the first matching branch is used. If none matches, an alert is shown and no
            // stock count is sent.
            var branch = _branchRepository.GetBranches(CurrentSupplier).FirstOrDefault(b => b.LocationCode == branchCode);
            if (branch == null)
            {
                await Dialog.AlertAsync(AppResource.BranchDoesntExist, AppResource.StockCount);
                return TransactionResult<WpOrder>.GetFailedTransactionResult(new InvalidOperationException(AppResource.BranchDoesntExist));
            }

            var warehouseId = branch.Id;
            var userId = Session.CurrentUser.Id;

            var stockCountResult = await _transaction.ExecuteStockCountForOrderPromptingAsync(
                InitialParameter.StockCountEventItems,
                warehouseId,
                userId);

            if (stockCountResult.IsSuccessful)
            {
                var stockCountEvent = stockCountResult.Value;
                order.StockCountEventId = stockCountEvent.Id;
                return TransactionResult<WpOrder>.GetSuccessfulTransactionResult(order);
            }
            else
            {
                // Internet failures get the shared connection message and a separate
                // failed-due-to-internet result, so callers can tell them apart from other
                // failures.
                if (stockCountResult.IsFailedDueToInternet)
                {
                    ShowInternetConnectionFailedMessage();
                    return TransactionResult<WpOrder>.GetFailedDueToInternetTransactionResult();
                }
                else
                {
                    var error = stockCountResult.Exception;
                    var errorMessage = error.Message;
                    // For a WpException, its extra error detail is added after the plain message,
                    // separated by a comma.
                    if (error is WpException exception)
                    {
                        errorMessage = $"{errorMessage}, {exception.GetErrorMessage()}";
                    }
                    await Dialog.AlertAsync(AppResource.StockCountError + " " + errorMessage, AppResource.StockCount);
                    return TransactionResult<WpOrder>.GetFailedTransactionResult(error);
                }
            }
        }

        /// <summary>
        /// Shared outcome handler that picks one of three branches from the result's flags. Success
        /// without delayed document upload resets the cart, closes other order views, shows the
        /// message and opens the committed order. An internet failure, or a success while documents
        /// are uploaded later, treats the local order as pending and opens it. Any other failure
        /// shows the best available error and closes this view. If no flag matches, nothing
        /// happens.
        /// </summary>
        async Task HandleTransactionResultAsync(WpOrder order,
            TransactionResult<WpOrder> result,
            string successfulMessage,
            string failMessage,
            string successfulTitle = null,
            bool shouldResetCart = true,
            bool shouldNavigateToOrderPage = true)
        {
            if (result.IsSuccessful && !ShouldDelayedUploadDocuments)
            {
                var committedOrder = result.Value;

                if (shouldResetCart)
                {
                    _cart.ResetCart(CartName, true);
                }

                MessagingCenter.Send<object>(this, "ShouldCloseViewsAfterPlacingOrder");

                // successfulMessage is used as a format string, and its placeholder receives the
                // committed order's id.
                successfulMessage = string.Format(successfulMessage, committedOrder.Id);

                // When a title is given, the message is shown as a blocking alert; otherwise it is
                // a transient toast.
                if (!string.IsNullOrWhiteSpace(successfulTitle))
                    await Dialog.AlertAsync(successfulMessage, successfulTitle);
                else
                    Dialog.ShowToast(successfulMessage);

                if (shouldNavigateToOrderPage)
                {
                    // Opens the committed order's detail page first, then closes this view model.
                    RunInBackground(async () =>
                    {
                        var parameter = new OrderParameter(committedOrder)
                        {
                            PaymentMethodItems = MultiPaymentMethodItems
                        };

                        await Navigation.GoToOrderDetailPageAsync(parameter);
                        await Navigation.Close(this);
                    });
                }
            }
            else if (result.IsFailedDueToInternet || (result.IsSuccessful && ShouldDelayedUploadDocuments))
            {
                // ShouldDelayedUploadDocuments is another use case for IsSuccessful
                MessagingCenter.Send<object>(this, "ShouldCloseViewsAfterPlacingOrder");
                // The caller's local order is published here rather than result.Value, because
                // this branch also handles internet failures.
                MessagingCenter.Send<object, WpOrder>(this, "PendingOrderCreated", order);

                // Only a connection failure shows this alert, using failMessage. A success with
                // delayed upload skips it.
                if (result.IsFailedDueToInternet)
                {
                    await Dialog.AlertAsync(failMessage, AppResource.NoInternet);
                }

                // When shouldResetCart is false, this branch neither navigates nor closes the
                // view.
                if (shouldResetCart)
                {
                    _cart.ResetCart(CartName, true);

                    // Tiny hack: navigating while dialog is is still presenting causes ios to completely dismiss the navigation stack
                    RunInBackground(async () =>
                    {
                        var parameter = new OrderParameter(order)
                        {
                            PaymentMethodItems = MultiPaymentMethodItems
                        };

                        await Navigation.GoToOrderDetailPageAsync(parameter);
                        await Navigation.Close(this);
                    });
                }
            }
            else if (result.IsFailed)
            {
                var exception = result.Exception;
                // Before the error is shown, its debug details are printed.
                PrintingService.PrintDebugInfo(exception);

                // A Refit ApiException wrapped as the inner exception supplies the first error
                // entry as the message; other failure shapes fall back to the exception text.
                var apiException = exception?.InnerException as Refit.ApiException;
                var wpException = apiException != null ? WpExceptionFactory.GetWpException(apiException, null) : null;

                var errorMessage = wpException?.Errors?.FirstOrDefault()?.Message ?? exception?.Message;
                await Dialog.AlertAsync(errorMessage, AppResource.Oops);

                // The error is recorded in both analytics and AppCenter before the optional cart
                // reload message.
                AnalyticsServiceUtil.TrackError(Analytics, InvalidOrderKey, exception.Message);
                AppCenter.TrackError(exception);

                // "CartReload" is sent only when EnableCartReload is set. The cart itself is not
                // reset on this path.
                if (EnableCartReload)
                {
                    MessagingCenter.Send<object>(this, "CartReload");
                }

                // Tiny hack: navigating while dialog is is still presenting causes ios to completely dismiss the navigation stack
                RunInBackground(async () =>
                {
                    await Navigation.Close(this);
                });
            }
        }

        /// <summary>
        /// Does nothing unless the order is an invoice. The payment items are copied into a new
        /// list, so failed payments can be removed from the copy without changing
        /// MultiPaymentMethodItems, before the remaining amounts reduce the balance.
        /// </summary>
        async Task PlaceInvoiceOrderAsync(WpOrder order)
        {
            if (order.DocumentTypeSlug != "invoice")
            {
                return;
            }

            var paymentItems = MultiPaymentMethodItems.ToList();

            await CreateAndPlaceMultiplePaymentOrdersAsync(paymentItems, order);

            // Adds up only the items that are still in the list after failures were removed. An
            // invoice with 100 outstanding paid with 30 and 50 leaves 20.
            var outstanding = paymentItems.Sum(i => i.OutstandingAmount);
            var updatedOutstanding = order.Outstanding - outstanding;

            // An order with an id of zero or less is kept locally, and its remaining balance is
            // clamped at zero: 100 minus 120 gives -20, which is stored as 0. Other orders are
            // fetched again and cached.
            if (order.Id <= 0)
            {
                order.OutstandingFromOfflineLocal = (updatedOutstanding >= decimal.Zero ? updatedOutstanding : decimal.Zero);
                _orderRepository.UpsertOrder(CurrentSupplier, order);

                // Set DocumentDate to current local time
                order.DocumentDate = DateTime.Now;
                // The document date is set after the upsert, so only the offline-order update
                // carries the current local time.
                _orderRepository.UpdateOfflineOrder(CurrentSupplier, order, "Pending");
            }
            else
            {
                await _orderRepository.FetchAndCacheOrderAsync(CurrentSupplier, order.Id);
            }


            var debtor = order.User;
            // The order's debtor is cached locally for both branches above.
            _userRepository.AddOrUpdateUserToLocalDatabase(CurrentSupplier, debtor);
        }

        /// <summary>
        /// Splits the items into credit notes (not new payments) and new payments. Each new payment
        /// gets its own pending payment order, which knocks off a fresh owe document for the
        /// invoice; all credit notes are attached to the first payment only. With no new payments,
        /// the credit notes alone are knocked off against the invoice. Failures show an alert and
        /// remove the affected items from the passed list instead of rethrowing.
        /// </summary>
        public async Task CreateAndPlaceMultiplePaymentOrdersAsync(IList<DocumentItemViewModel> payingWithDocumentItems, WpOrder invoiceOrder)
        {
            if (!payingWithDocumentItems.IsNullOrEmpty())
            {
                var creditNotes = payingWithDocumentItems.Where(i => !i.IsNewPayment).ToList();
                var paymentMethodDocuments = payingWithDocumentItems.Where(i => i.IsNewPayment).ToList();

                if (!paymentMethodDocuments.IsNullOrEmpty())
                {
                    for (var i = 0; i < paymentMethodDocuments.Count(); i++)
                    {
                        var document = paymentMethodDocuments[i];
                        // A separate owe document is built for each payment and labelled with that
                        // payment's method name.
                        var invoiceOweDocument = _invoicePayment.ConvertToOweDocumentItemViewModel(invoiceOrder, true, true, $"{AppResource.PaidWith} {document.PaymentMethodName}");

                        var invoice = new List<DocumentItemViewModel>
                        {
                            invoiceOweDocument
                        };

                        var knockedOffInvoice = new List<DocumentItemViewModel>
                        {
                            document
                        };

                        #region Credit Notes KnockingOff

                        // start with first 
                        if (i == 0 && !creditNotes.IsNullOrEmpty())
                        {
                            // Attaching credit notes only on the first pass means each one is
                            // knocked off once. Two payments and one credit note give two payment
                            // orders, and the first holds the payment plus the credit note.
                            knockedOffInvoice.AddRange(creditNotes);
                        }

                        #endregion

                        // The proof-of-payment image comes from the payment item itself and is
                        // passed on with that payment's order.
                        var proofOfPaymentImageFile = document.ProofOfPaymentImageFile;

                        try
                        {
                            var paymentOrder = await KnockOffDocumentsAndCreatePendingPaymentOrdersAsync(invoiceOrder, invoice, knockedOffInvoice, proofOfPaymentImageFile);

                            var creditNoteDocuments = creditNotes.Select(c => c.Order).ToList();
                            _invoicePayment.UpdateCreditNotesUnappliedAmountInLocalDatabase(
                                CurrentSupplier,
                                creditNoteDocuments,
                                paymentOrder.KnockedOffCreditNoteIds,
                                paymentOrder.KnockedOffCreditNoteAmounts);
                        }
                        catch (Exception ex)
                        {
                            PrintingService.PrintDebugInfo(ex);
                            Dialog.AlertInvoiceIdException();

                            // A payment that was not stored must not reduce the invoice outstanding amount.
                            payingWithDocumentItems.Remove(document);
                            // Credit notes were attached only on the first pass, so only a failure
                            // on that pass removes them as well.
                            if (i == 0)
                            {
                                foreach (var creditNote in creditNotes)
                                    payingWithDocumentItems.Remove(creditNote);
                            }
                        }
                    }
                }
                else if (!creditNotes.IsNullOrEmpty() && paymentMethodDocuments.IsNullOrEmpty())
                {
                    // The label is empty because no payment method is involved.
                    var invoiceOweDocument = _invoicePayment.ConvertToOweDocumentItemViewModel(invoiceOrder, true, true, string.Empty);
                    var invoice = new List<DocumentItemViewModel>
                    {
                        invoiceOweDocument
                    };

                    try
                    {
                        // A knock-off using only credit notes passes no proof-of-payment image.
                        var paymentOrder = await KnockOffDocumentsAndCreatePendingPaymentOrdersAsync(invoiceOrder, invoice, creditNotes);

                        if (!creditNotes.IsNullOrEmpty())
                        {
                            var creditNoteDocuments = creditNotes.Select(c => c.Order).ToList();
                            _invoicePayment.UpdateCreditNotesUnappliedAmountInLocalDatabase(
                                CurrentSupplier,
                                creditNoteDocuments,
                                paymentOrder.KnockedOffCreditNoteIds,
                                paymentOrder.KnockedOffCreditNoteAmounts);
                        }
                    }
                    catch (Exception ex)
                    {
                        PrintingService.PrintDebugInfo(ex);
                        Dialog.AlertInvoiceIdException();

                        // A payment that was not stored must not reduce the invoice outstanding amount.
                        foreach (var creditNote in creditNotes)
                            payingWithDocumentItems.Remove(creditNote);
                    }
                }
            }
        }

        /// <summary>
        /// Knocks off owe documents against have documents, gets a payment document number, builds
        /// a payment order from them, stores it offline as pending and returns it. The number
        /// starts as the generation format and is replaced by the fetched number. A failed fetch
        /// throws InvoiceIdException, which CreateAndPlaceMultiplePaymentOrdersAsync catches for
        /// each payment.
        /// </summary>
        async Task<WpOrder> KnockOffDocumentsAndCreatePendingPaymentOrdersAsync(WpOrder invoiceOrder, IList<DocumentItemViewModel> oweDocuments, IList<DocumentItemViewModel> haveDocuments, MediaFile proofOfPaymentImageFile = null)
        {
            _invoicePayment.KnockOff(oweDocuments, haveDocuments);

            // Get Payment Document Number
            var paymentNumber = _invoicePayment.GetDocumentNumberGenerationFormat(PaymentRelatedDocumentType.Payment);

            try
            {
                paymentNumber = await _invoicePayment.GetDocumentNumberAsync(Session.Supplier, Session.CurrentUser, PaymentRelatedDocumentType.Payment);
            }
            catch (Exception ex)
            {
                PrintingService.PrintDebugInfo(ex);
                throw new InvoiceIdException(AppResource.UnableToFetchLatestPaymentRelatedOrders);
            }

            var paymentOrder = _invoicePayment.ToPaymentOrder(
                Settings.CurrencyCode,
                Settings.CurrencySymbol,
                Session.CurrentUser,
                oweDocuments,
                haveDocuments,
                paymentNumber,
                invoiceOrder.User);

            // A zero id places the payment order in the id-of-zero-or-less range that
            // PlaceInvoiceOrderAsync treats as local.
            paymentOrder.Id = 0;

            if (proofOfPaymentImageFile != null)
            {
                // The image path is attached as a checkout addon before the offline insert, so it
                // is stored with the order.
                _checkoutAddonService.SetPaymentProofImageAddon(paymentOrder, proofOfPaymentImageFile.Path);
            }

            _orderRepository.InsertOfflineOrder(Session.Supplier, paymentOrder, "Pending");

            return paymentOrder;
        }

        /// <summary>
        /// Copies the display, price, quantity, product and shipment fields of a line item into a
        /// committed-line parameter. The parameter is built with the product integrity, app
        /// configuration and sales-return price flag.
        /// </summary>
        private CommittedLineItemParameter GetCommittedLineItemParameter(LineItemViewModel item)
        {
            return new CommittedLineItemParameter(_productIntegrity, AppConfiguration, IsPriceAvailableSalesReturn)
            {
                ProductDisplayName = item.ProductDisplayName,
                ProductSku = item.ProductSku,
                ProductRegularPrice = item.ProductRegularPrice,
                ProductUnitPrice = item.ProductUnitPrice,
                ProductTaxInclusiveRegularPrice = item.ProductTaxInclusiveRegularPrice,
                ProductTaxInclusiveUnitPrice = item.ProductTaxInclusiveUnitPrice,
                ProductAttributeOptionName = item.ProductAttributeOptionName,
                ProductSelectedAttributeOption = item.ProductSelectedAttributeOption,
                Quantity = item.Quantity,
                CurrencySymbol = item.CurrencySymbol,
                Product = item.Product,
                ShipmentDetails = item.ShipmentDetails,
                ShouldDisplayPriceInclusiveOfTax = item.ShouldDisplayPriceInclusiveOfTax
            };
        }

        /// <summary>
        /// In the background, clears the named cart and refills it from the initial order,
        /// optionally overriding the document type. The view reloads only when IsAddToCartFlow is
        /// set and an override was given.
        /// </summary>
        private void RestoreToCart(string overwriteDocumentType = null)
        {
            RunInBackground(async () =>
            {
                var order = InitialParameter.Order;

                // Clearing first means the restored order replaces the cart's contents rather than
                // adding to them.
                _cart.ResetCart(CartName, true);

                await _restoreToCartService.RestoreToCartAsync(CartName, false, order, CurrentSupplier, overwriteDocumentType);

                if (IsAddToCartFlow && overwriteDocumentType is not null)
                    OnViewLoad();
            });
        }

        protected override void SubscribeToEvents()
        {
            // Base subscriptions are made before the messaging center ones.
            base.SubscribeToEvents();

            SubscribeToMessagingCenter();
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();

            // Removes the two subscriptions made in SubscribeToMessagingCenter. A subclass that
            // overrides that method with more messages must unsubscribe those messages itself.
            MessagingCenter.Unsubscribe<object>(this, "ShouldCloseViewsAfterPlacingOrder");
            MessagingCenter.Unsubscribe<object>(this, "OrderWariningMessageUpdateUi");
        }

        /// <summary>
        /// This view model also sends "ShouldCloseViewsAfterPlacingOrder", so while it is
        /// subscribed, its own orders also run CloseAllOrderViewsPageCommand.
        /// </summary>
        protected virtual void SubscribeToMessagingCenter()
        {
            MessagingCenter.Subscribe<object>(
                this,
                "ShouldCloseViewsAfterPlacingOrder",
                (sender) =>
                {
                    CloseAllOrderViewsPageCommand.Execute(null);
                });

            MessagingCenter.Subscribe<object>(
                this,
                "OrderWariningMessageUpdateUi",
                async (sender) =>
                {
                    await OrderWariningMessageUpdateUi();
                });
        }

        /// <summary>
        /// When the warning message update arrives, raises the pending-product and price-approval
        /// properties again so bindings read their current values.
        /// </summary>
        async Task OrderWariningMessageUpdateUi()
        {
            await RaisePropertyChanged(() => PendingProductsCount);
            await RaisePropertyChanged(() => PriceApprovalTotalLineItemCount);
            await RaisePropertyChanged(() => PriceApprovalTotalLineCountLabel);
            await RaisePropertyChanged(() => WarningMessagePendingProduct);
            await RaisePropertyChanged(() => IsWarningMessageVisible);
            await RaisePropertyChanged(() => IsUserAllowedToApprovePrices);
            await RaisePropertyChanged(() => PriceApprovalStatusName);
        }

        /// <summary>
        /// Only untransferred documents can be edited. A full edit needs an editable order and the
        /// "update_documents" permission; otherwise the edit is partial. IsEditingOrder is set only
        /// after the edit finishes. A transferred document opens the declined popup instead.
        /// </summary>
        void RestoreOrderToEdit()
        {
            if (IsDocumentUntransferred(InitialParameter.Order))
            {
                RunInBackground(async () =>
                {
                    if (IsOrderEditable
                        && Session.CurrentUser.Can("update_documents"))
                    {
                        await EditOrderFullyAsync();
                    }
                    else
                    {
                        await EditOrderPartiallyAsync();
                    }

                    IsEditingOrder = true;
                });
            }
            else
            {
                DocumentTransferDeclinedTitle = AppResource.Alert;
                DocumentTransferDeclinedMessage = AppResource.DocumentTransferEditOrderDeclinedMessage;
                IsFullyTransferVisible = true;
                IsPopupWindowVisible = true;
            }
        }

        /// <summary>
        /// Returns true straight away when the transfer footer is hidden. Otherwise, any
        /// transferred quantity or a completed status blocks editing. With a total of 10:
        /// untransferred 10 gives 0 transferred and returns true, untransferred 6 gives 4 and
        /// returns false, untransferred 0 gives 10 and returns false.
        /// </summary>
        bool IsDocumentUntransferred(WpOrder order)
        {
            if (!IsDocumentTransferFooterVisible)
            {
                return true;
            }

            var totalQty = order.GetTotalQuantity();
            var lineItemsQty = GetUntransferredQuantity(order.LineItems);
            var transferedQty = totalQty - lineItemsQty;

            // A total of 0 also returns false here, because a transferred quantity of 0 equals the
            // total.
            if (transferedQty == totalQty || order.StatusSlug.Contains("completed", StringComparison.OrdinalIgnoreCase))
                return false;

            if (transferedQty > decimal.Zero)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds up each line's untransferred quantity; an empty list gives 0.
        /// </summary>
        decimal GetUntransferredQuantity(IList<WpLineItem> lineItems)
        {
            decimal qty = 0;
            foreach (var lineItem in lineItems)
            {
                qty += lineItem.UntransferredQuantity;
            }

            return qty;
        }


        // This version has no separate add-to-cart flow, so RestoreToCart never reloads the view.
        private bool IsAddToCartFlow => false;

        /// <summary>
        /// Runs the view's appearing logic again so it reflects the restored cart.
        /// </summary>
        private void OnViewLoad() => ViewAppearing();
    }
}
