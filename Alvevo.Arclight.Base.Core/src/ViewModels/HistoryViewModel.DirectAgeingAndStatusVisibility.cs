/*
 * Handles direct-customer ageing for the history screen, along with order filtering, scanner input
 * and cache updates. FetchDirectCustomerAgeingFromCloudAsync fills the local caches.
 * FetchDirectCustomerAgeingDetailAsync then reads those caches to set the last sync time and the
 * outstanding total, and GenerateDirectAgeingPdf turns the same statement documents into PDFs. The
 * Get…Visible methods classify one order against the selected transfer, pack and price-approval
 * statuses, and the IsOrderBasedOn… methods apply that result only when the matching filter is
 * switched on. The rest wires the external barcode scanner, pushes transfer quantities back into
 * the cached source order, and loads order lists with errors turned into empty results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.IO;
using Xamarin.Forms;
using DynamicData;
using Plugin.Media.Abstractions;
using Humanizer;
using ReactiveUI;
using System.Reactive.Linq;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Xamarin.Essentials;
using MvvmCross.Events;
using PhoneNumbers;
using Alvevo.SharedLibrary.ExtensionMethods;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class HistoryViewModel : BasePriceViewModelWithResult<HistoryParameter, OrdersResult>
    {
        async Task FetchDirectCustomerAgeingDetailAsync()
        {
            // The flag picks the data source. The API path reads statement documents from the
            // local database, while the other path parses the cached ageing-report post HTML.
            if(IsAgeingReportGenerateFromApiEnabled)
            {
                DirectCustomerLastSync = _ageingReport.GetLastSyncTimeFromApi(Session.CurrentUser.Id);
            }
            else
            {
                var post = _postRepository.GetPost(Session.Supplier, DetailsMode.AgeingReportExternal, Session.CurrentUser.Id);
                // When no post is cached, AgeingReportHtml becomes null, and the non-API document
                // parse below receives that null.
                AgeingReportHtml = post?.Content.Rendered;
                DirectCustomerLastSync = GetDirectCustomerLastSyncTime(post);
            }

            // The detail methods read only what the cloud fetch stored earlier, so calling this
            // before FetchDirectCustomerAgeingFromCloudAsync works on stale or empty caches.
            var documentsSource = IsAgeingReportGenerateFromApiEnabled
                ? _ageingReport.GetStatementDocumentsFromLocalDatabase(Session.CurrentUser)
                : await _ageingReport.GetStatementDocumentsAsync(AgeingReportHtml);

            ObservableCollection<StatementItemViewModel> documents = documentsSource
                .Select(i =>
                {
                    return ToItemViewModel(i);
                }).ToObservableCollection();


            // Document types are matched by exact, case-sensitive strings. Any document whose type
            // is not one of these four is left out of the outstanding total.
            var invoices = documents.Where(i => i.DocumentType == "Invoice").ToObservableCollection();
            var creditNotes = documents.Where(i => i.DocumentType == "Credit Note").ToObservableCollection();
            var debitNotes = documents.Where(i => i.DocumentType == "Debit Note").ToObservableCollection();
            var unsuccessfulPayments = documents.Where(i => i.DocumentType == "Payment").ToObservableCollection();

            var invoiceTotal = invoices.Sum(i => i.DocumentAmount);
            var creditNoteTotal = creditNotes.Sum(i => i.DocumentAmount);
            var debitNoteTotal = debitNotes.Sum(i => i.DocumentAmount);
            // Only payments flagged effective reduce the balance; non-effective payment documents
            // are ignored.
            var unsuccessfulPaymentsTotal = unsuccessfulPayments.Where(p => p.IsEffective).Sum(i => i.DocumentAmount);

            // Example: invoices 1000, credit notes 150, effective payments 200 and debit notes 50
            // give 1000 - 150 - 200 + 50 = 700. The formula assumes all amounts are stored as
            // positive numbers.
            TotalDirectCustomerOutstanding = invoiceTotal - creditNoteTotal - unsuccessfulPaymentsTotal + debitNoteTotal;
        }

        async Task FetchDirectCustomerAgeingFromCloudAsync(bool isForced = false)
        {
            if(IsAgeingReportGenerateFromApiEnabled)
            {
                // isForced is passed straight through to the repository, which decides whether its
                // cache may be reused.
                await _ageingReport.FetchAndCacheStatementDocumentsFromApiAsync(Session.CurrentUser, isForced);
            }
            else
            {
                // Syncer runs are fetched first because GetDirectCustomerLastSyncTime reads the
                // latest successful "Debtor Syncer" run from this cache.
                await _syncerRunRepository.FetchAndReplaceAllCacheSyncerRunsAsync(CurrentSupplier, DateTime.Today, isForced: isForced);
                await _postRepository.FetchAndCachePostsAsync(CurrentSupplier, DetailsMode.AgeingReportExternal, Session.CurrentUser.Id);
            }
        }

        private DateTime GetDirectCustomerLastSyncTime(WpPost post)
        {
            // DateTime.MinValue stands in for a missing post or syncer run, so Max picks whichever
            // real time exists. Example: post modified 10:00 and syncer run 09:30 give 10:00. If
            // neither exists, the result is DateTime.MinValue.
            var postModifiedAt = post?.ModifiedAt ?? DateTime.MinValue;
            var syncerRun = _syncerRunRepository.GetLatestSuccessfulSyncerRunStartTime(CurrentSupplier, "Debtor Syncer");
            var debtorSyncedAt = syncerRun.HasValue ? syncerRun.Value : DateTime.MinValue;
            return new DateTime[] { postModifiedAt, debtorSyncedAt }.Max();
        }

        private StatementItemViewModel ToItemViewModel(StatementDocument statementDocument)
        {
            // The currency symbol comes from the view model rather than the document, so every
            // item shows the current view's currency.
            return new StatementItemViewModel
            {
                DocumentAmount = statementDocument.DocumentAmount,
                DocumentDate = statementDocument.DocumentDate,
                DocumentIsOverdue = statementDocument.DocumentIsOverdue,
                DocumentNumber = statementDocument.DocumentNumber,
                DocumentType = statementDocument.DocumentType,
                DocumentDays = statementDocument.DocumentDays,
                CurrencySymbol = CurrencySymbol,
                IsEffective = statementDocument.DocumentIsEffective
            };
        }

        // Command Implementation
        void GenerateDirectAgeingPdf()
        {
            // The loading bar is raised before the background work starts and lowered only once
            // both streams are built, just before the viewer opens.
            ShowLoadingBar = true;
            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    // This reads the cloud setting directly rather than
                    // IsAgeingReportGenerateFromApiEnabled. When the setting is off, it parses
                    // AgeingReportHtml, which only FetchDirectCustomerAgeingDetailAsync fills.
                    var documentsSource = Settings.CloudSettings.SettingsPayment.EnableAgeingReportGenerateFromApi ? _ageingReport.GetStatementDocumentsFromLocalDatabase(Session.CurrentUser) : await _ageingReport.GetStatementDocumentsAsync(AgeingReportHtml);
                    var letterHeadImageUrl = Settings.CloudSettings.SettingsSite.DocumentsLetterHead.Url;
                    // The PDF without credit information is always built. A second PDF with credit
                    // terms and limit is built only when those are visible; otherwise null is
                    // handed to the viewer.
                    var noCreditInfoStream = await _ageingReport.GeneratePdfContentsAsync(documentsSource, Session.CurrentUser, false, letterHeadImageUrl);

                    Stream withCreditInfoStream = IsDirectCreditTermsAndLimitVisible
                        ? await _ageingReport.GeneratePdfContentsAsync(documentsSource, Session.CurrentUser, true, letterHeadImageUrl)
                        : null;

                    ShowLoadingBar = false;

                    await _pdfExecutor.ViewAsync(AppResource.AgeingReport, noCreditInfoStream, withCreditInfoStream);
                });
            });
        }

        void SubscribeToExternalBarcodeScannerEvent()
        {
            // The two conditions are checked independently. Trip document selection turns each
            // scanned barcode into a search, while an inventory stock operation with a cart name
            // resolves the barcode to an order.
            if (InitialParameter != null && InitialParameter.IsTripDocumentSelection)
            {
                _externalBarcodeScanner.Subscribe((barcodeText) =>
                {
                    SearchTextForUi = barcodeText;
                    Search(barcodeText);
                });
            }

            if (InitialParameter != null && InitialParameter.IsInventoryStockOperation && !InitialParameter.CartName.IsNullOrEmpty())
            {
                _externalBarcodeScanner.Subscribe((barcodeText) =>
                {
                    RunInBackground(async () =>
                    {
                        var orderScanned = await _externalBarcodeScannerHandler.GetOrderScannedAsync(CurrentSupplier, barcodeText, InitialParameter.CartName);

                        if (orderScanned != null)
                        {
                            // Listeners subscribe by this exact message name, so the name must
                            // match on both sides. The view closes only after an order was found.
                            MessagingCenter.Send<object, ExternalBarcodeScannerResult>(this, "ItemIsScannedWithExternalBarcodeScanner", orderScanned);
                            await Navigation.Close(this);
                        }
                        else
                        {
                            Dialog.Alert(AppResource.OrderDoesntExist, AppResource.Invalid);
                        }
                    });
                });
            }
        }

        void UnsubscribeToExternalBarcodeScannerEvent()
        {
            // Undoes the subscriptions made above; it is called with no handler, so it is not tied
            // to which branch subscribed.
            _externalBarcodeScanner.Unsubscribe();
        }

        bool IsOrderBasedOnTransferStatusVisible(WpOrder order)
        {
            // When the transfer-status filter is off, every order passes. Otherwise the order's
            // stored IsTransferStatusVisible flag decides.
            if (!IsTransferStatusChecked)
                return true;
            return order.IsTransferStatusVisible;
        }

        bool GetIsTransferStatusVisible(WpOrder order)
        {
            // Only sales-order and purchase-order views have transfer statuses; any other view
            // hides the order, and so does an empty selection.
            if (!SelectedDocumentView.Code.Equals("sales_order", StringComparison.OrdinalIgnoreCase) &&
                !SelectedDocumentView.Code.Equals("purchase_order", StringComparison.OrdinalIgnoreCase))
                return false;

            if (SelectedTransferStatuses.IsNullOrEmpty())
                return false;

            var totalQuantity = order.GetTotalQuantity();
            var untransferredQuantity = GetUntransferredQuantity(order.LineItems);
            // Example: total 10 with 4 untransferred gives 6 transferred, which counts as
            // partially transferred. A "completed" status counts as fully transferred whatever the
            // quantities are.
            var transferredQuantity = totalQuantity - untransferredQuantity;

            if (transferredQuantity == totalQuantity || order.StatusSlug.Equals("completed", StringComparison.OrdinalIgnoreCase))
            {
                if (SelectedTransferStatuses.Any(x => x.Equals("fully_transferred", StringComparison.OrdinalIgnoreCase)))
                    return true;
            }
            else if (transferredQuantity > 0)
            {
                if (SelectedTransferStatuses.Any(x => x.Equals("partially_transferred", StringComparison.OrdinalIgnoreCase)))
                    return true;
            }
            else
            {
                if (SelectedTransferStatuses.Any(x => x.Equals("untransferred", StringComparison.OrdinalIgnoreCase)))
                    return true;
            }

            return false;
        }

        bool IsOrderBasedOnPackStatusVisible(WpOrder order)
        {
            // Same pattern as the transfer filter: when the filter is off everything passes,
            // otherwise the order's stored pack-visibility flag decides.
            if (!IsPackStatusChecked)
                return true;
            return order.IsPackStatusVisible;
        }

        bool GetIsPackStatusVisible(WpOrder order)
        {
            if (SelectedPackStatuses.IsNullOrEmpty())
                return false;

            var isPacked = order.IsPacked;

            // Unpacked matches orders not packed, and fully_packed matches packed ones, so
            // selecting both shows every order.
            if (SelectedPackStatuses.Any(x => x.Equals("unpacked", StringComparison.OrdinalIgnoreCase)) && !isPacked)
                return true;
            if (SelectedPackStatuses.Any(x => x.Equals("fully_packed", StringComparison.OrdinalIgnoreCase)))
            {
                if (isPacked)
                    return true;
            }

            return false;
        }

        bool IsOrderBasedOnPriceApprovalStatusVisible(WpOrder order)
        {
            if (!IsPriceApprovalStatusChecked)
                return true;
            return order.IsPriceApprovalStatusVisible;
        }

        bool GetIsPriceApprovalStatusVisible(WpOrder order)
        {
            if (SelectedPriceApprovalStatuses.IsNullOrEmpty())
                return false;

            // For backward compatibility
            var isNotRequiredSelected = SelectedPriceApprovalStatuses.Any(x => x.Equals("not-required", StringComparison.OrdinalIgnoreCase));
            // An order with no price-approval status is treated as "not-required", so it shows
            // only when that option is selected.
            var priceApprovalStatus = order.PriceApprovalStatus;
            if (priceApprovalStatus == null)
            {
                if (isNotRequiredSelected)
                    return true;
                return false;
            }
            var slug = priceApprovalStatus.Slug;

            // Selected statuses are compared case-insensitively, but the order's slug is compared
            // with ordinal, case-sensitive string.Equals.
            if (isNotRequiredSelected && slug.Equals("not-required"))
                return true;
            if (SelectedPriceApprovalStatuses.Any(x => x.Equals("pending-approval", StringComparison.OrdinalIgnoreCase))
                && slug.Equals("pending-approval"))
                return true;
            if (SelectedPriceApprovalStatuses.Any(x => x.Equals("partially-approved", StringComparison.OrdinalIgnoreCase))
                && slug.Equals("partially-approved"))
                return true;
            if (SelectedPriceApprovalStatuses.Any(x => x.Equals("partially-rejected", StringComparison.OrdinalIgnoreCase))
                && slug.Equals("partially-rejected"))
                return true;
            if (SelectedPriceApprovalStatuses.Any(x => x.Equals("approved", StringComparison.OrdinalIgnoreCase))
                && slug.Equals("approved"))
                return true;
            if (SelectedPriceApprovalStatuses.Any(x => x.Equals("rejected", StringComparison.OrdinalIgnoreCase))
                && slug.Equals("rejected"))
                return true;
            
            return false;
        }

        /// <summary>
        /// The property builds a new delegate on each read. The delegate copies transfer details
        /// from an order created by a transfer back onto its source order in _sourceCache, so the
        /// history list reflects the accumulated transferred quantities.
        /// </summary>
        Action<object, WpOrder> UpsertToDocumentTransferOrderSourceCacheAction => new Action<object, WpOrder>((sender, order) =>
        {
            var updatedOrderLineItems = order.LineItems;
            if (updatedOrderLineItems.IsNullOrEmpty())
                return;

            // The source order id is taken from the first line item that has TransferredFrom.
            // Every updated line item is then matched against that one source order.
            var updatedOrderTransferredQuantity = updatedOrderLineItems.FirstOrDefault(i => i.TransferredFrom != null);
            if (updatedOrderTransferredQuantity == null)
                return;

            var orderId = updatedOrderTransferredQuantity?.TransferredFrom.OrderId;
            // Cache keys take the form WpOrder_ followed by the id, e.g. WpOrder_42, and this
            // lookup only finds orders stored under that form.
            var key = $"{nameof(WpOrder)}_{orderId}";
            var orderInHistoryExists = _sourceCache.Lookup(key);
            // Work proceeds only when the cached entry exists and is a WpOrder; otherwise the
            // update is dropped.
            if (orderInHistoryExists.Value is WpOrder orderInHistory)
            {
                var orderLineItems = orderInHistory.LineItems;
                if (orderLineItems.IsNullOrEmpty())
                    return;

                foreach (var orderLineItem in updatedOrderLineItems)
                {
                    var lineItemToUpdate = orderLineItems.FirstOrDefault(i => i.LineItemId == orderLineItem.LineItemId);
                    if (lineItemToUpdate is null)
                        continue;

                    lineItemToUpdate.TransferredFrom = orderLineItem.TransferredFrom;

                    // transferred quantity are accumulated under order saved on history view model order cache, since on posting of update stock or to follow up,
                    // the order object returned will not contain any other previous transferred order
                    if (lineItemToUpdate.NullableUntransferredQuantity is not null && lineItemToUpdate.NullableUntransferredQuantity != 0)
                        lineItemToUpdate.NullableUntransferredQuantity -= orderLineItem.Quantity;
                }

                // Re-adding the same instance makes the cache emit an update, so downstream views
                // refresh.
                _sourceCache.AddOrUpdate(orderInHistory);
            }
        });

        private async Task<IList<WpOrder>> GetHistoryForDirectB2cAsync(DateTime date)
        {
            IList<WpOrder> documents = new List<WpOrder>();
            try
            {
                // Direct B2C
                var customerId = Session.SelectedCustomer?.Id ?? 0;
                // A customer id of 0 is used when no customer is selected.
                documents = await FetchService.GetCustomerOrdersBeforeDateFromCachedApiV4CreatedAtMaxAsync(CurrentSupplier, date, customerId, SelectedDocumentStatuses, FetchMoreQuantityLimit);
                // Records the oldest date among the fetched orders so the next fetch-more call
                // continues from there, limited by FetchMoreQuantityLimit.
                SelectedDocumentView.SetFetchMoreOldestDateBasedOnOrders(documents, FetchMoreQuantityLimit);

                return documents;
            }
            catch (Exception e)
            {
                await HandleExceptionAsync(e);

                // If the fetch threw, this is still the initial empty list. If only the date
                // bookkeeping threw, the fetched orders are returned.
                return documents;
            }
        }

        private async Task<IList<WpOrder>> GetRedeemedCouponOrdersFromApiAsync()
        {
            try
            {
                return await _orderRepository.GetRedeemedCouponOrders(CurrentSupplier, CurrentUser, RedeemedCouponSearchMode, FetchMoreQuantityLimit);
            }
            catch (Exception e)
            {
                await HandleExceptionAsync(e, true);
                // Failures are reported through HandleExceptionAsync and turned into an empty
                // list, so callers never receive null.
                return new List<WpOrder>();
            }
        }

        /// <summary>
        /// Direct B2C users look up redeemed coupons by customer; all other users look them up by
        /// fulfiller.
        /// </summary>
        public NorroVoEnum RedeemedCouponSearchMode => IsDirectB2C ? NorroVoEnum.ByCustomer : NorroVoEnum.ByFulfiller;

    }
}
