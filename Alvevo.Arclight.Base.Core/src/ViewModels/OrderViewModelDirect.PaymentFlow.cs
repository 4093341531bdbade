/*
 * Places a direct order and settles any payments made against it. Placement checks the document
 * number, sorts lines and checks credit, can submit a stock count, and can run an external payment
 * flow against a pending copy of the order. Each optional step may replace the order being placed
 * with an annotated copy. After `_transaction.PlaceOrderAsync`, invoices are settled by knocking
 * off new payments and credit notes into offline pending payment orders.
 * `HandleTransactionResultAsync` then reports the outcome, resets the cart and navigates.
 * `InitialParameter.Order`, `MultiPaymentMethodItems`, `SuccessfulOrder` and the cached
 * `_cartItems` list are the state these methods share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.Exceptions;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Plugin.Media.Abstractions;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class OrderViewModelDirect : OrderViewModel, IAddToCartContainer, ICongratulationPageConsumer
    {
        /// <summary>
        /// Returns false when placement is abandoned before `_transaction.PlaceOrderAsync` is
        /// reached: a bad document number, a failed stock count or a failed payment flow. Once
        /// placement is attempted, the outcome is reported through `HandleTransactionResultAsync`
        /// rather than through the return value.
        /// </summary>
        private async Task<bool> PlaceOrderForNonMinimumStockHoldingAsync()
        {
            ShowToast(AppResource.PlacingOrderMessage);
            // The document-number check runs before any network or payment work, so an order
            // without a usable number never creates a pending order or charges a payment.
            if (!_invoicePayment.IsProperDocumentNumberAnnotated(InitialParameter.Order))
            {
                Dialog.Alert(AppResource.UnablePlaceOfflineDocumentMessage, AppResource.UnableToPlaceOfflineDocument);
                return false;
            }

            var order = InitialParameter.Order;
            // Line items are sorted before any copy of the order is sent, so the stock count, the
            // pending payment order and the final order all carry the same line order.
            order.LineItems = SortLineItems(order.LineItems);
            await CheckCreditLimitAsync(order);

            // When a stock count is confirmed, the order is swapped for the annotated copy
            // carrying `StockCountEventId`; a failed count stops placement, and the user has
            // already been alerted.
            if (IsConfirmingStockCount)
            {
                var stockCountResult = await SubmitStockCountAndAnnotateOrderAsync(order);
                if (!stockCountResult.IsSuccessful)
                {
                    return false;
                }
                order = stockCountResult.Value;
            }

            // A null `PaymentMethod` counts as having no payment flow. When a flow exists, the
            // order placed below is the one returned from the payment step, which carries the
            // payment transaction UID.
            if (PaymentMethod?.HasPaymentFlow ?? false)
            {
                var paymentOrderResult = await ExecutePaymentFlowAndAnnotateOrderAsync(order);
                if (!paymentOrderResult.IsSuccessful)
                {
                    return false;
                }
                order = paymentOrderResult.Value;
            }

            // Read once here and passed as `shouldCreatePendingOrder` to the final placement.
            var shouldCreateOfflineOrder = ShouldCreateOfflineOrder;

            // Set eSalesman and eStore required fields upon online submission to Alvevo WordPress
            if (IsSubmissionMode)
            {
                // This can be null when the online fetch throws; the error has then already been
                // shown by `HandleException`.
                var pointConfiguration = GetPointConfigurationViaApi();

                // With no signed-in user the id falls back to 0, and a fulfiller recorded on the
                // order can replace it.
                var createdByUserId = Session.CurrentUser?.Id ?? 0;
                createdByUserId = GetFulfillerIdFromOrder(order, createdByUserId);

                CartService.SetRequiredFieldsForSubmission(order, pointConfiguration, createdByUserId);
            }

            var result = await _transaction.PlaceOrderAsync(order, shouldCreatePendingOrder: shouldCreateOfflineOrder);

            // Invoice payments are applied to the server-returned order when placement succeeded,
            // and otherwise to the local order. For an offline local order `Id` is 0 or less,
            // which `PlaceInvoiceOrderAsync` treats as offline-sourced.
            var committedOrder = result.IsSuccessful ? result.Value : order;
            if (!result.IsFailed)
            {
                await PlaceInvoiceOrderAsync(committedOrder);
            }
            await HandleTransactionResultAsync(order, result, AppResource.OrderSuccessfullyPlacedMessage, AppResource.OrderPlacingFailedDueToInternetMessage, AppResource.OrderPlaced);

            // Local inventory is reduced both on success and when the order was queued because the
            // internet failed, since in both cases the order is expected to exist eventually.
            if (result.IsSuccessful || result.IsFailedDueToInternet)
            {
                _productRepository.UpdateProductInventoryInLocalDatabase(CurrentSupplier, order);
            }
            return true;
        }

        /// <summary>
        /// Exceptions are routed to `HandleException` and turned into a null result, so the caller
        /// continues without a point configuration.
        /// </summary>
        private WpPointConfiguration GetPointConfigurationViaApi()
        {
            // Fetching of Point Configuration data to be done online only
            try
            {
                return FetchService.GetConsumerPointConguration(Session.Supplier, SelectedCustomer);
            }
            catch (Exception ex)
            {
                HandleException(ex, true);
                return null;
            }
        }

        /// <summary>
        /// Two-phase placement: the order is first created with status "pending", then charged. The
        /// caller sees success only when both steps succeed.
        /// </summary>
        private async Task<TransactionResult<WpOrder>> ExecutePaymentFlowAndAnnotateOrderAsync(WpOrder order)
        {
            // The caller's status is saved so it can be put back once the payment step has
            // finished with the order.
            var initialStatusSlug = order.StatusSlug;

            // Create order as 'Pending' first for payment via external payment providers. At this point of time, we don't know if payment would fail or succeed.
            order.StatusSlug = "pending";
            var paymentOrderResult = await _transaction.PlaceOrderAsync(order, shouldCreatePendingOrder: true);
            if (!paymentOrderResult.IsSuccessful)
            {
                // If the pending order cannot be created, the normal result handling runs (for
                // example the no-internet path), and the caller's status is restored before
                // failing.
                await HandleTransactionResultAsync(order, paymentOrderResult, AppResource.OrderSuccessfullyPlacedMessage, AppResource.OrderPlacingFailedDueToInternetMessage, AppResource.OrderPlaced);
                order.StatusSlug = initialStatusSlug;
                return TransactionResult<WpOrder>.GetFailedTransactionResult(paymentOrderResult.Exception);
            }

            var committedOrder = paymentOrderResult.Value;
            // The payment is run against the server copy (`committedOrder`), not the local order,
            // because the provider needs the created order.
            var paymentResult = await ExecutePaymentFlowAsync(committedOrder, PaymentMethod);
            if (!paymentResult.IsSuccessful)
            {
                // Payment failed after the pending order already exists, so the user is sent to
                // that order's detail page instead of staying on this page.
                await HandleFailedPaymentAsync(committedOrder);
                return TransactionResult<WpOrder>.GetFailedTransactionResult(paymentResult.Exception);
            }

            order = paymentResult.Value; // Retrieve order assigned with payment transaction UID
            order.StatusSlug = initialStatusSlug; // Set back to order to the previous status
            return TransactionResult<WpOrder>.GetSuccessfulTransactionResult(order);
        }

        /// <summary>
        /// Repeats the payment until it succeeds or the user declines a retry. The failure message
        /// shown comes from the last attempt's exception, and the last attempt's result is
        /// returned.
        /// </summary>
        private async Task<TransactionResult<WpOrder>> ExecutePaymentFlowAsync(WpOrder committedOrder, IPaymentMethod paymentMethod)
        {
            bool shouldRetry;
            TransactionResult<WpOrder> result;
            do
            {
                result = await _transaction.ExecutePaymentFlowAsync(committedOrder, paymentMethod);
                shouldRetry = result.IsSuccessful ? false :
                    await Dialog.ConfirmAsync($"{AppResource.RetryPaymentConfirmationMessage}\n\n{result.Exception.Message}", AppResource.PaymentFailed);
            } while (shouldRetry);
            return result;
        }

        /// <summary>
        /// Listeners are told the order was placed and earlier views are closed, so the cart is
        /// cleared even though payment failed. The pending order's `Id` is put into the alert text,
        /// and this view model closes itself after navigating.
        /// </summary>
        private async Task HandleFailedPaymentAsync(WpOrder committedOrder)
        {
            MessagingCenter.Send<object, WpOrder>(this, "OrderPlaced", committedOrder);
            MessagingCenter.Send<object>(this, "ShouldCloseViewsAfterPlacingOrder");
            _cart.ResetCart(CartName);

            await Dialog.AlertAsync(string.Format(AppResource.PaymentFailedMessage, committedOrder.Id));
            await Navigation.GoToOrderDetailPageAsync(committedOrder, MultiPaymentMethodItems);
            await Navigation.Close(this);
        }

        /// <summary>
        /// Finds the site whose `LocationCode` equals the order user's `DebtorCode`; its `Id`
        /// identifies where the stock count is recorded.
        /// </summary>
        private async Task<TransactionResult<WpOrder>> SubmitStockCountAndAnnotateOrderAsync(WpOrder order)
        {
            var branchCode = order.User.DebtorCode;
            var branch = _branchRepository.GetBranches(CurrentSupplier).FirstOrDefault(b => b.LocationCode == branchCode);

            // With no matching branch the count cannot be submitted, so the user is alerted and a
            // failed result is returned without calling the service.
            if (branch == null)
            {
                await Dialog.AlertAsync(AppResource.BranchDoesntExist, AppResource.StockCount);
                return TransactionResult<WpOrder>.GetFailedTransactionResult(new InvalidOperationException(AppResource.BranchDoesntExist));
            }

            var siteId = branch.Id;
            var userId = Session.CurrentUser.Id;
            var stockCountResult = await _transaction.ExecuteStockCountForOrderPromptingAsync(InitialParameter.StockCountEventItems, siteId, userId);

            // On success only `StockCountEventId` is set; the same order instance is returned, so
            // the caller's order and the result are one object.
            if (stockCountResult.IsSuccessful)
            {
                var stockCount = stockCountResult.Value;
                order.StockCountEventId = stockCount.Id;
                return TransactionResult<WpOrder>.GetSuccessfulTransactionResult(order);
            }
            if (stockCountResult.IsFailedDueToInternet)
            {
                ShowInternetConnectionFailedMessage();
                return TransactionResult<WpOrder>.GetFailedDueToInternetTransactionResult();
            }

            var exception = stockCountResult.Exception;
            var errorMessage = exception.Message;
            // For a `WpException` the server's error text is appended after a comma. For example
            // "Timeout" becomes "Timeout, &lt;server message&gt;".
            if (exception is WpException wpException)
            {
                errorMessage += $", {wpException.GetErrorMessage()}";
            }

            await Dialog.AlertAsync($"{AppResource.StockCountError} {errorMessage}", AppResource.StockCount);
            return TransactionResult<WpOrder>.GetFailedTransactionResult(exception);
        }

        /// <summary>
        /// Handles three outcomes. Success stores `SuccessfulOrder`, notifies, optionally resets
        /// the cart and navigates. Internet failure announces a pending order. Any other failure
        /// alerts and records an analytics error. The two flags let callers skip the cart reset or
        /// the navigation.
        /// </summary>
        private async Task HandleTransactionResultAsync(WpOrder order, TransactionResult<WpOrder> result, string successfulMessage, string failMessage, string successfulTitle = null, bool shouldResetCart = true, bool shouldNavigateToOrderPage = true)
        {
            if (result.IsSuccessful)
            {
                SuccessfulOrder = result.Value;
                MessagingCenter.Send<object>(this, "ShouldCloseViewsAfterPlacingOrder");

                // The message is formatted with the created order's `Id`, so a `{0}` placeholder
                // in the resource receives, for example, 1052.
                successfulMessage = string.Format(successfulMessage, SuccessfulOrder.Id).Trim();
                // Direct B2C skips both the toast and the alert, because it goes to the
                // congratulation page instead.
                if (!IsDirectB2C)
                {
                    // SFA / eStore, show toast if necessary
                    if (!string.IsNullOrEmpty(successfulTitle))
                    {
                        await Dialog.AlertAsync(successfulMessage, successfulTitle);
                    }
                    else
                    {
                        Dialog.ShowToast(successfulMessage);
                    }
                }

                if (shouldResetCart)
                {
                    _cart.ResetCart(CartName);
                }

                if (shouldNavigateToOrderPage)
                {
                    // Navigation runs in the background so this handler returns without waiting
                    // for page transitions. This view model is closed after the next page is
                    // shown.
                    RunInBackground(async () =>
                    {
                        if (IsDirectB2C || IsSubmissionMode)
                        {
                            await Navigation.GoToCongratulatePageAsync(this);
                        }
                        else
                        {
                            await Navigation.GoToOrderDetailPageAsync(SuccessfulOrder, MultiPaymentMethodItems);
                        }
                        await Navigation.Close(this);
                    });
                }
            }
            else if (result.IsFailedDueToInternet)
            {
                // The unsent order is broadcast as "PendingOrderCreated" so listeners can track it
                // until it syncs.
                MessagingCenter.Send<object>(this, "ShouldCloseViewsAfterPlacingOrder");
                MessagingCenter.Send<object, WpOrder>(this, "PendingOrderCreated", order);

                await Dialog.AlertAsync(failMessage, AppResource.NoInternet);

                // In direct B2C or submission mode the cart is kept and no navigation happens, so
                // the user stays on this page after the alert.
                if (IsDirectB2C || IsSubmissionMode)
                {
                    return;
                }

                if (shouldResetCart)
                {
                    _cart.ResetCart(CartName);
                    RunInBackground(async () =>
                    {
                        await Navigation.GoToOrderDetailPageAsync(order, MultiPaymentMethodItems);
                        await Navigation.Close(this);
                    });
                }
            }
            else if (result.IsFailed)
            {
                var exception = result.Exception;
                await Dialog.AlertAsync(exception.Message, AppResource.Oops);
                AnalyticsServiceUtil.TrackError(Analytics, InvalidOrderKey, exception.Message);
            }
        }

        /// <summary>
        /// Only "invoice" documents are settled. Other document types return at once.
        /// </summary>
        async Task PlaceInvoiceOrderAsync(WpOrder order)
        {
            if (order.DocumentTypeSlug != "invoice")
            {
                return;
            }

            // A copy is passed because `CreateAndPlaceMultiplePaymentOrdersAsync` removes failed
            // items from it, so `paidAmount` counts only payments that were stored.
            var paymentItems = MultiPaymentMethodItems.ToList();
            await CreateAndPlaceMultiplePaymentOrdersAsync(paymentItems, order);

            var paidAmount = paymentItems.Sum(i => i.OutstandingAmount);
            // Example: outstanding 100 with stored payments of 30 and 50 leaves 20. If the
            // payments total 120, the offline outstanding amount is clamped to 0 below.
            var outstanding = order.Outstanding - paidAmount;

            // If order is sourced from offline, deduct from the paid amount of this payment, sync as pending order to meet the condition to call FetchAndCacheOrderAsync
            if (order.Id <= 0)
            {
                order.OutstandingFromOfflineLocal = outstanding < 0 ? 0 : outstanding;
                _orderRepository.UpsertOrder(CurrentSupplier, order);

                order.DocumentDate = DateTime.Now;
                _orderRepository.UpdateOfflineOrder(CurrentSupplier, order, "Pending");
            }
            else
            {
                // Server orders are re-fetched so the cached copy reflects the payments just
                // applied.
                await _orderRepository.FetchAndCacheOrderAsync(CurrentSupplier, order.Id);
            }

            // The invoice recipient is saved locally so the user record is available alongside the
            // cached order.
            var invoiceRecipient = order.User;
            _userRepository.AddOrUpdateUserToLocalDatabase(CurrentSupplier, invoiceRecipient);
        }

        /// <summary>
        /// Splits items into credit notes (not `IsNewPayment`) and new payments. Each new payment
        /// gets its own payment order against the invoice. Items whose payment order could not be
        /// stored are removed from `payingWithDocumentItems`, which the caller uses to compute the
        /// paid amount.
        /// </summary>
        public async Task CreateAndPlaceMultiplePaymentOrdersAsync(IList<DocumentItemViewModel> payingWithDocumentItems, WpOrder invoiceOrder)
        {
            if (payingWithDocumentItems.IsNullOrEmpty())
            {
                return;
            }

            var creditNotes = payingWithDocumentItems.Where(i => !i.IsNewPayment).ToList();
            var paymentMethodDocuments = payingWithDocumentItems.Where(i => i.IsNewPayment).ToList();

            if (!paymentMethodDocuments.IsNullOrEmpty())
            {
                for (int i = 0; i < paymentMethodDocuments.Count(); i++)
                {
                    var paymentMethodDocument = paymentMethodDocuments[i];
                    // A fresh owe document is built from the invoice for each payment and labelled
                    // with that payment method's name.
                    var oweDocument = _invoicePayment.ConvertToOweDocumentItemViewModel(invoiceOrder, true, true, $"{AppResource.PaidWith} {paymentMethodDocument.PaymentMethodName}");
                    var oweDocuments = new List<DocumentItemViewModel>() { oweDocument };
                    var haveDocuments = new List<DocumentItemViewModel>() { paymentMethodDocument };

                    // Credit notes are offset together with the first payment only, so they are
                    // knocked off once rather than once per payment.
                    if (i == 0 && !creditNotes.IsNullOrEmpty()) // Offset both credit notes & the first payment method provided
                    {
                        haveDocuments.AddRange(creditNotes);
                    }

                    var paymentMethodImage = paymentMethodDocument.ProofOfPaymentImageFile;

                    try
                    {
                        var order = await KnockOffDocumentsAndCreatePendingPaymentOrdersAsync(invoiceOrder, oweDocuments, haveDocuments, paymentMethodImage);

                        var consumedCreditNotes = creditNotes.Select(c => c.Order).ToList();
                        _invoicePayment.UpdateCreditNotesUnappliedAmountInLocalDatabase(CurrentSupplier, consumedCreditNotes, order.KnockedOffCreditNoteIds, order.KnockedOffCreditNoteAmounts);
                    }
                    catch
                    {
                        Dialog.Alert(AppResource.UnablePlaceOfflineDocumentMessage, AppResource.UnableToPlaceOfflineDocument);

                        // A payment that was not stored must not reduce the invoice outstanding amount.
                        payingWithDocumentItems.Remove(paymentMethodDocument);
                        // When the first payment fails, the credit notes that were offset with it
                        // are also removed, because they were not stored either.
                        if (i == 0)
                        {
                            foreach (var creditNote in creditNotes)
                                payingWithDocumentItems.Remove(creditNote);
                        }
                    }
                }
            }
            else if (!creditNotes.IsNullOrEmpty() && paymentMethodDocuments.IsNullOrEmpty()) // Apply only credit notes
            {
                var oweDocument = _invoicePayment.ConvertToOweDocumentItemViewModel(invoiceOrder, true, true, string.Empty);
                var oweDocuments = new List<DocumentItemViewModel>() { oweDocument };

                try
                {
                    var order = await KnockOffDocumentsAndCreatePendingPaymentOrdersAsync(invoiceOrder, oweDocuments, creditNotes);

                    var consumedCreditNotes = creditNotes.Select(c => c.Order).ToList();
                    _invoicePayment.UpdateCreditNotesUnappliedAmountInLocalDatabase(CurrentSupplier, consumedCreditNotes, order.KnockedOffCreditNoteIds, order.KnockedOffCreditNoteAmounts);
                }
                catch
                {
                    Dialog.Alert(AppResource.UnablePlaceOfflineDocumentMessage, AppResource.UnableToPlaceOfflineDocument);

                    // A payment that was not stored must not reduce the invoice outstanding amount.
                    foreach (var creditNote in creditNotes)
                        payingWithDocumentItems.Remove(creditNote);
                }
            }
        }

        /// <summary>
        /// Knocks off the owe documents against the have documents, then builds a payment order
        /// locally and stores it as an offline "Pending" order. Any failure to get a payment number
        /// becomes an `InvalidOperationException`, which the callers catch.
        /// </summary>
        private async Task<WpOrder> KnockOffDocumentsAndCreatePendingPaymentOrdersAsync(WpOrder invoiceOrder, IList<DocumentItemViewModel> oweDocuments, IList<DocumentItemViewModel> haveDocuments, MediaFile proofOfPaymentImageFile = null)
        {
            _invoicePayment.KnockOff(oweDocuments, haveDocuments);

            // The generation format is assigned first as a default, but it is always replaced by
            // the fetched number or the method throws.
            var lastPaymentNumber = _invoicePayment.GetDocumentNumberGenerationFormat(PaymentRelatedDocumentType.Payment);
            try
            {
                lastPaymentNumber = await _invoicePayment.GetDocumentNumberAsync(Session.Supplier, Session.CurrentUser, PaymentRelatedDocumentType.Payment);
            }
            catch
            {
                throw new InvalidOperationException("Unable to fetch the latest payment related orders.");
            }

            // Simulate payment locally
            var paymentOrder = _invoicePayment.ToPaymentOrder(Settings.CurrencyCode, Settings.CurrencySymbol, Session.CurrentUser, oweDocuments, haveDocuments, lastPaymentNumber, invoiceOrder.User);
            // An `Id` of 0 is how offline payment orders are told apart, matching the `Id <= 0`
            // check in `PlaceInvoiceOrderAsync`.
            paymentOrder.Id = 0; // Temporary assign an id of zero to identify as an offline payment order
            if (proofOfPaymentImageFile != null)
            {
                // The proof-of-payment photo is attached by its file path, and only when one was
                // supplied.
                _checkoutAddonService.SetPaymentProofImageAddon(paymentOrder, proofOfPaymentImageFile.Path);
            }
            _orderRepository.InsertOfflineOrder(Session.Supplier, paymentOrder, "Pending");
            return paymentOrder;
        }

        /// <summary>
        /// Copies the display, pricing, quantity and shipment fields of a cart line into a
        /// committed-line parameter. The parameter is built with the product-integrity service, app
        /// configuration and the sales-return price flag.
        /// </summary>
        private CommittedLineItemParameter GetCommittedLineItemParameter(LineItemViewModel item) => new CommittedLineItemParameter(_productIntegrity, AppConfiguration, IsPriceAvailableSalesReturn)
        {
            ProductDisplayName = item.ProductDisplayName,
            ProductSku = item.ProductSku,
            ProductRegularPrice = item.ProductRegularPrice,
            ProductUnitPrice = item.ProductUnitPrice,
            ProductAttributeOptionName = item.ProductAttributeOptionName,
            ProductSelectedAttributeOption = item.ProductSelectedAttributeOption,
            Quantity = item.Quantity,
            CurrencySymbol = item.CurrencySymbol,
            Product = item.Product,
            ShipmentDetails = item.ShipmentDetails,
        };

        /// <summary>
        /// Runs in the background and asks before acting. The prompt is the restore-draft question
        /// when restoring a draft, and the place-again question otherwise.
        /// </summary>
        private void RestoreToCart()
        {
            RunInBackground(async () =>
            {
                var (message, title) = IsRestoreDraftOrderVisible ? (AppResource.RestoreToCartQuestion, AppResource.Confirm) : (AppResource.PlaceThisOrderAgainQuestion, AppResource.Confirm);
                var restore = await Dialog.ConfirmAsync(message, title);
                if (!restore)
                {
                    return;
                }

                // Replacing a non-empty cart needs a second confirmation. The cached item list is
                // used here rather than a reload.
                if (GetCartItems(false).Any())
                {
                    var shouldContinueResetCart = await Dialog.ConfirmAsync(AppResource.ItemsExistAndResetCartMessage, AppResource.ItemsExistInCart);
                    if (!shouldContinueResetCart)
                    {
                        return;
                    }
                }

                Dialog.ShowLoading(string.Empty);

                // The loading indicator is hidden in `finally`, so it clears even if preparing the
                // cart or navigating throws.
                try
                {
                    await PrepareCartAsync();
                    // Navigation to the cart runs on the main thread, and this view model is
                    // closed once the cart page is open.
                    await InvokeOnMainThreadAsync(new Action(async () =>
                    {
                        await Navigation.Navigate<CartViewModel, CartParameter>(new CartParameter(Mode.DefaultView));
                    }), true);
                    await Navigation.Close(this);
                }
                finally
                {
                    Dialog.HideLoading();
                }

                GC.Collect();
            });
        }

        /// <summary>
        /// Returns the cached `_cartItems` unless a reload is requested or the cache is empty. A
        /// reload refills the same list instance, so existing references to it see the new items.
        /// </summary>
        private List<Models.Alvevo.CartLineItem> GetCartItems(bool isReloading = false)
        {
            if (!isReloading && !_cartItems.IsNullOrEmpty())
            {
                return _cartItems;
            }

            var cartItems = _cart.GetCartItems(CartName);
            _cartItems.Clear();
            _cartItems.AddRange(cartItems);
            return _cartItems;
        }
    }
}
