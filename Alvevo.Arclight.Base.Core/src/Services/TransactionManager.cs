/*
 * Moves sales documents between the device and the cloud. Orders are stamped with owner, date and
 * location, and new ones created during a started trip also get trip details. Each order is then
 * either posted to the cloud and cached locally, or stored as a pending offline order. Pending
 * orders are later placed one at a time through PlaceOrderAsync: on success the local copy is
 * removed and the outcome announced through MessagingCenter, and on failure the stored copy is
 * marked as failed. Bulk status changes, stock count submissions and payment flows turn web errors
 * into internet-failure results, while other errors are sent to error tracking and returned as
 * failed results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Services.Validators;
using Alvevo.Arclight.Base.Core.Services.Handlers;
using Alvevo.SharedLibrary.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.Exceptions;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.Alvevo.TripSummary;

namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class TransactionManager : ITransactionManager
    {
        private readonly ICheckoutAddonService _checkoutAddonService;
        private readonly IAppCenterService _appCenter;
        private readonly IFetchService _fetch;
        private readonly ISessionService _session;
        private readonly IOrderRepository _orderRepository;
        private readonly IAnalyticsService _analytics;
        private readonly IStockCountService _stockCount;
        private readonly IOrderFailureHandlerFactory _orderFailureHandlerFactory;
        private readonly IDeviceService _deviceService;
        private readonly IAppConfigurationService _appConfigurationService;
        private readonly ITripSummaryRepository _tripSummaryRepository;
        private readonly ICartService _cart;
        private readonly ISettingsService _settingsService;

        public TransactionManager(
            ICheckoutAddonService checkoutAddonService,
            IAppCenterService appCenter,
            ISessionService session,
            IFetchService fetch,
            IOrderRepository orderRepository,
            IAnalyticsService analytics,
            IStockCountService stockCount,
            IOrderFailureHandlerFactory orderFailureHandlerFactory,
            IDeviceService deviceService,
            ITripSummaryRepository tripSummaryRepository,
            IAppConfigurationService appConfigurationService,
            ICartService cart,
            ISettingsService settingsService)
        {
            _checkoutAddonService = checkoutAddonService;
            _appCenter = appCenter;
            _fetch = fetch;
            _session = session;
            _orderRepository = orderRepository;
            _analytics = analytics;
            _stockCount = stockCount;
            _orderFailureHandlerFactory = orderFailureHandlerFactory;
            _deviceService = deviceService;
            _tripSummaryRepository = tripSummaryRepository;
            _appConfigurationService = appConfigurationService;
            _cart = cart;
            _settingsService = settingsService;
        }

        /// <summary>
        /// Pending orders are the offline orders kept under the "Pending" status for the given
        /// supplier; the same status string is used when they are inserted, removed and marked
        /// failed.
        /// </summary>
        public IList<WpOrder> GetPendingOrders(Supplier supplier)
        {
            return _orderRepository.GetOfflineOrders(supplier, "Pending");
        }

        public async Task<bool> TryPlacePendingOrdersAsync(Supplier supplier)
        {
            // Orders already marked as failed submissions are left out, and the rest are taken
            // oldest first by CreatedAt.
            var pendingOrders = GetPendingOrders(supplier)
                .Where(t => !t.IsSubmissionFailed)
                .OrderBy(o => o.CreatedAt);

            // Each remaining order gets its action owner and document date set; the method returns
            // true whatever the list holds, including when it is empty.
            foreach (var order in pendingOrders)
            {
                _cart.AnnotateActionOwner(order);
                _cart.AnnotateDocumentDate(order, false);
            }

            return true;
        }

        public async Task<bool> TryPlacePendingOrderAsync(Supplier supplier, WpOrder order)
        {
            _cart.AnnotateActionOwner(order);
            _cart.AnnotateDocumentDate(order, false);

            // PlaceOrderAsync is called without shouldCreatePendingOrder, so a lost connection
            // returns a failed result here instead of storing the order as pending a second time.
            var transactionResult = await PlaceOrderAsync(order);
            var online = transactionResult.Value;

            if (transactionResult.IsSuccessful)
            {
                // Remove order from local storage as placing to cloud was successful
                _orderRepository.RemoveOfflineOrder(supplier, "Pending", order.Reference);
                // The local copy is removed by Reference; the removal notice carries the local
                // order, while the later notices carry the copy returned by the cloud.
                MessagingCenter.Send<object, WpOrder>(this, "PendingOrderRemovedFromRepository", order);

                MessagingCenter.Send<object, WpOrder>(this, "PendingOrderPlacedToCloud", online);
                if (order.IsFromPerformV2TripDeliveryTask)
                {
                    MessagingCenter.Send<object, WpOrder>(this, "PendingTripOrderPlacedToCloud", online);
                }

                // A payment notice is sent only when the cloud copy's status is one of the
                // payment-related slugs.
                if (WpOrderStatuses.PaymentRelatedStatusSlugs.Contains(online.StatusSlug))
                {
                    MessagingCenter.Send<object, WpOrder>(this, "PaymentCreatedOrUpdated", online);
                }

                return true;
            }
            // Only a result flagged IsFailed marks the stored order as failed with the exception
            // message; any other unsuccessful result leaves the stored order unmarked and still
            // returns false.
            if (transactionResult.IsFailed)
            {
                _orderRepository.MarkPendingOfflineOrderAsFailed(supplier, "Pending", order, transactionResult.Exception.Message);
                MessagingCenter.Send<object, WpOrder>(this, "PendingOrderFailedToBePlacedToCloud", online);
            }
            return false;
        }

        public async Task<bool> BulkStatusChangeAsync(WpDocumentBulkModel documentBulk)
        {
            try
            {
                await _fetch.PostUpdateDocumentBulkStatusChangeAsync(_session.Supplier, documentBulk);
            }
            catch (Exception ex) when (ex.IsWebException())
            {
                // Web errors are only printed, not tracked, and report false.
                PrintingService.PrintDebugInfo(ex);
                return false;
            }
            catch (Exception ex)
            {
                PrintingService.PrintDebugInfo(ex);
                _appCenter.TrackError(ex);
                // A non-web error whose message contains "Documents updated." is still counted as
                // success; any other such error gives false.
                return ex?.Message?.Contains("Documents updated.") ?? true;
            }
            return true;
        }

        public async Task<TransactionResult<WpOrder>> OfflineInsertOrderAsync(WpOrder order, bool isExistingOrderUpdateEnabled = false, CartParameter cartParameter = null)
        {
            try
            {
                // check for location service
                if (!await _cart.AnnotateLongtitudeAndLatitudeAsync(order, true))
                {
                    // When location annotation reports false, nothing is stored and the result
                    // carries a DeviceLocationException.
                    return TransactionResult<WpOrder>.GetFailedTransactionResult(new DeviceLocationException());
                }

                _cart.AnnotateActionOwner(order);
                _cart.AnnotateDocumentDate(order, false);
                // Trip details are set only on new documents: an update of an existing order
                // (updates enabled and Id > 0) keeps its trip fields, while updates enabled with
                // Id 0 still counts as new.
                if (!(isExistingOrderUpdateEnabled && order.Id > 0))
                    CreateTripSummaryOrder(order);

                _orderRepository.InsertOfflineOrder(_session.Supplier, order, "Pending", isExistingOrderUpdateEnabled, cartParameter);
                // After the pending copy is stored, documents that already carry an invoice,
                // credit note or payment id, or a document or receipt number, are also upserted
                // into the regular order store.
                UpsertOfflineInvoiceCreditNotePaymentDocuments(order);

                //Update RN on localdb IF Cloud settings enable V2 and Enable delayed upload docs
                bool isCloudV2 = _settingsService.IsCloudVersion2(_settingsService.CloudSettings);
                bool isDelayedUpload = _settingsService?.CloudSettings?.SettingsCart?.EnableDelayedUploadDocuments ?? false;

                // Both settings must hold; a missing settings object makes isDelayedUpload false,
                // so the running number is left alone.
                if (isCloudV2 && isDelayedUpload)
                {
                    _orderRepository.UpdateRunningNumberBasedOnOrder(_session.Supplier, order);
                }

                return TransactionResult<WpOrder>.GetSuccessfulTransactionResult(order);
            }
            catch (Exception ex)
            {
                _appCenter.TrackError(ex);
                return TransactionResult<WpOrder>.GetFailedTransactionResult(ex);
            }
        }

        public void CreateTripSummaryOrder(WpOrder order)
        {
            // The trip link is applied only for a signed-in user with the "create_trips"
            // permission; a null user skips it.
            if (_session.CurrentUser?.Can("create_trips") ?? false)
            {
                var startEndTripSummaryModels = _tripSummaryRepository.GetAllLocalStartEndTripSummary(_session.Supplier);
                StartEndTripSummaryModel startTrip = startEndTripSummaryModels.FirstOrDefault(i => i.Id == 0); // reset trip to start
                // Only a started trip (the summary with Id 0, stored alone) is set on the order; an ended
                // trip (Id 1) is not.
                if (startTrip != null)
                {
                    order.TripID = startEndTripSummaryModels[0].TripID;
                    order.TripStartDateTime = startEndTripSummaryModels[0].TripStartDateTime.ToString();
                    // The start summary's IsTripIdAvailable flag is cleared and the summary
                    // written back through the repository.
                    startTrip.IsTripIdAvailable = false;
                    _tripSummaryRepository.UpsertLocalStartEndTripSummary(_session.Supplier, startTrip);
                }
            }
        }

        public async Task<TransactionResult<WpStockCountEvent>> ExecuteStockCountForOrderPromptingAsync(
            IEnumerable<WpStockCountEventItem> stockCountEventItems,
            int branchId,
            int supervisorId)
        {
            try
            {
                Supplier currentSupplier = _session.Supplier;
                // Any ongoing stock count is cancelled first, so the items are submitted against a
                // freshly started event.
                WpStockCountEvent stockCountEvent = await _stockCount.CancelAnyOngoingStockCountEventAndStartNewEventAsync(currentSupplier, branchId, supervisorId);
                int stockCountEventId = stockCountEvent.Id;
                // Every item takes the new event's Id before submission; submitting first would
                // send items with whatever EventId they held before.
                stockCountEventItems.ForEach(s => s.EventId = stockCountEventId);

                await _stockCount.SubmitStockCountEventItemsAsync(currentSupplier, stockCountEventItems.ToList(), stockCountEvent);
                // The event is ended only after its items are submitted, and the ended event
                // returned by the service is what the successful result carries.
                stockCountEvent = await _stockCount.EndStockCountEventAsync(currentSupplier, stockCountEvent);

                return TransactionResult<WpStockCountEvent>.GetSuccessfulTransactionResult(stockCountEvent);
            }
            catch (Exception ex) when (ex.IsWebException())
            {
                // Web errors come back as internet failures without error tracking; all other
                // errors are tracked.
                return TransactionResult<WpStockCountEvent>.GetFailedDueToInternetTransactionResult(ex);
            }
            catch (Exception ex)
            {
                _appCenter.TrackError(ex);
                return TransactionResult<WpStockCountEvent>.GetFailedTransactionResult(ex);
            }
        }

        public async Task<TransactionResult<WpOrder>> ExecutePaymentFlowAsync(WpOrder order, IPaymentMethod paymentMethod)
        {
            try
            {
                // Owner and date are set before the payment method runs, and the payment method's
                // own result is returned unchanged.
                _cart.AnnotateActionOwner(order);
                _cart.AnnotateDocumentDate(order, false);

                var transactionResult = await paymentMethod.ExecutePaymentFlowAsync(order);
                return transactionResult;
            }
            catch (Exception ex) when (ex.IsWebException())
            {
                return TransactionResult<WpOrder>.GetFailedDueToInternetTransactionResult(ex);
            }
            catch (Exception ex)
            {
                _appCenter.TrackError(ex);
                return TransactionResult<WpOrder>.GetFailedTransactionResult(ex);
            }
        }

        private void UpsertOfflineInvoiceCreditNotePaymentDocuments(WpOrder document)
        {
            // A document is upserted when it is an invoice with an InvoiceId, a credit note with a
            // CreditNoteId, or any document with a PaymentId, DocumentNumber or
            // TemporaryReceiptNumber. For example, an invoice with no InvoiceId but with a
            // DocumentNumber is upserted, while one with none of these values is not.
            if ((document.DocumentTypeSlug == "invoice" && !document.InvoiceId.IsNullOrEmpty())
                || (document.DocumentTypeSlug == "credit_note" && !document.CreditNoteId.IsNullOrEmpty())
                || (
                    (!document.PaymentId.IsNullOrEmpty())
                    || (!document.DocumentNumber.IsNullOrEmpty() || !document.TemporaryReceiptNumber.IsNullOrEmpty())
                ))
            {
                _orderRepository.UpsertOrder(_session.Supplier, document);
            }
        }
        /// <summary>
        /// Sends the order to the cloud (an update only when allowed and the order already has an id) and
        /// keeps the returned copy locally. Without a connection the order is kept as pending only when
        /// asked to, through the same path as OfflineInsertOrderAsync.
        /// </summary>
        public async Task<TransactionResult<WpOrder>> PlaceOrderAsync(WpOrder order, bool shouldCreatePendingOrder = false, bool isExistingOrderUpdateEnabled = false, CartParameter cartParameter = null)
        {
            try
            {
                // A failed location annotation ends here with a DeviceLocationException, before
                // any network call and without falling back to offline storage.
                if (!await _cart.AnnotateLongtitudeAndLatitudeAsync(order, true))
                {
                    return TransactionResult<WpOrder>.GetFailedTransactionResult(new DeviceLocationException());
                }

                _cart.AnnotateActionOwner(order);
                _cart.AnnotateDocumentDate(order, false);
                // an order created during a started trip carries the trip's ID and start time
                if (!(isExistingOrderUpdateEnabled && order.Id > 0))
                    CreateTripSummaryOrder(order);

                // The update call is used only when updates are enabled and the order has a
                // positive Id; with updates enabled but Id 0 the order is created.
                var placedOrder = isExistingOrderUpdateEnabled && order.Id > 0
                    ? await _fetch.PostUpdateOrderAsync(_session.Supplier, order)
                    : await _fetch.PostCreateOrderAsync(_session.Supplier, order);

                // The copy returned by the cloud, not the submitted order, is what gets cached and
                // returned.
                _orderRepository.UpsertOrder(_session.Supplier, placedOrder);
                return TransactionResult<WpOrder>.GetSuccessfulTransactionResult(placedOrder);
            }
            catch (Exception ex) when (ex.IsWebException())
            {
                // With shouldCreatePendingOrder the order is stored offline instead, which repeats
                // the location, owner, date and trip annotation; that result replaces the internet
                // failure.
                if (shouldCreatePendingOrder)
                {
                    return await OfflineInsertOrderAsync(order, isExistingOrderUpdateEnabled, cartParameter);
                }

                return TransactionResult<WpOrder>.GetFailedDueToInternetTransactionResult(ex, order);
            }
            catch (Exception ex)
            {
                _appCenter.TrackError(ex);
                // Both exception paths return the submitted order as the result's value, which is
                // what the failure notice in TryPlacePendingOrderAsync sends.
                return TransactionResult<WpOrder>.GetFailedTransactionResult(ex, order);
            }
        }
    }
}
