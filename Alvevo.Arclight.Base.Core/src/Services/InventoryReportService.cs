/*
 * Builds a supplier representative's daily inventory and trip-summary reports, either as a PDF
 * stream from the PDF generation service or as a printed receipt through the printing service.
 * Each public method first refreshes the supplier's products, then loads today's orders through
 * PreprocessDocumentsAsync, which fetches them, filters them by creator and stamps every line item
 * with its product, parent order status and branches. Those stamped fields drive every later step:
 * GetFilteredLineItems resolves generic products, and the Calculate helpers sum quantities and
 * tax-inclusive amounts per status group. The summary builders turn those sums into
 * InventoryReportItemGroup rows, and the stock rows work back from the branch's current physical
 * stock to an opening balance.
 */
namespace Alvevo.Arclight.Base.Core.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Acr.UserDialogs;
    using Alvevo.Arclight.Base.Core.ExtensionMethods;
    using Alvevo.Arclight.Base.Core.ItemViewModels;
    using Alvevo.Arclight.Base.Core.Models.Alvevo;
    using Alvevo.Arclight.Base.Core.Models.WordPress;
    using Alvevo.Arclight.Base.Core.Repositories;
    using Alvevo.Arclight.Base.Core.Resources;
    using Alvevo.SharedLibrary.ExtensionMethods;

    /// <summary>
    /// Stateless apart from its injected services, so every report call re-reads settings,
    /// products, orders and inventory events rather than reusing results from an earlier call.
    /// </summary>
    public class InventoryReportService : IInventoryReportService
    {
        // Number of orders to load from API per load action
        private const int ApiCacheOrdersLoadLimit = 200;

        private readonly ISettingsService _settingsService;

        /// <summary>
        /// Source of today's loss and over events, which become the variance column of the van
        /// stock rows.
        /// </summary>
        private readonly IInventoryEventRepository _inventoryEvent;

        private readonly IProductRepository _productRepository;

        private readonly IProductIntegrityService _productIntegrityService;

        private readonly IOrderRepository _orderRepository;

        /// <summary>
        /// Supplies the two created-by predicates that limit today's orders to those the
        /// representative should see.
        /// </summary>
        private readonly IOrderIntegrityService _orderIntegrity;

        private readonly IUserDialogs _dialog;

        private readonly IPrintingService _printing;

        private readonly IPdfGenerationService _pdfGeneration;

        /// <summary>
        /// Only stores the injected services; no call is made here, so nothing is fetched until a
        /// report method runs.
        /// </summary>
        public InventoryReportService(
            ISettingsService settingsService,
            IInventoryEventRepository inventoryEvent,
            IProductRepository productRepository,
            IProductIntegrityService productIntegrityService,
            IOrderRepository orderRepository,
            IOrderIntegrityService orderIntegrity,
            IUserDialogs dialog,
            IPrintingService printing,
            IPdfGenerationService pdfGeneration)
        {
            this._settingsService = settingsService;
            this._inventoryEvent = inventoryEvent;
            this._productRepository = productRepository;
            this._productIntegrityService = productIntegrityService;
            this._orderRepository = orderRepository;
            this._orderIntegrity = orderIntegrity;
            this._dialog = dialog;
            this._printing = printing;
            this._pdfGeneration = pdfGeneration;
        }

        /// <summary>
        /// Refreshes the product cache and passes every product of the supplier, with no text
        /// filter, to the PDF generator. Unlike the trip summaries, this report reads no orders or
        /// inventory events.
        /// </summary>
        public async Task<Stream> GenerateInvetoryReportAsync(Supplier supplier, WpUser representative, int branchId)
        {
            await this.ReloadProductsAsync(supplier);

            var products = this._productRepository.GetProducts(
                supplier,
                filterText: null);

            return this._pdfGeneration.GenerateInvetoryReport(products, representative, branchId, this._settingsService.CurrencySymbol);
        }

        /// <summary>
        /// Builds the trip summary PDF from three inputs: today's documents, a sales section and a
        /// van stock section. The sales section counts only line items whose parent status is in
        /// the configured trip-summary list, while the stock section sees every line item of every
        /// fetched status, so stock moves and credit notes affect stock but not sales.
        /// </summary>
        public async Task<Stream> GenerateTripSummaryPdfAsync(
            Supplier supplier,
            WpUser representative,
            int branchId,
            IEnumerable<TripSummarySelectionItemViewModel> tripSummarySelection,
            IList<WpOrder> tripSumamryOrders = null)
        {
            await this.ReloadProductsAsync(supplier);
            // Today's documents are always fetched, even when the caller supplies its own orders,
            // because this call also refreshes the order and inventory event caches that later
            // steps read.
            var documents = await this.GetTodayDocumentsAsync(supplier, representative);

            // A non-empty caller list replaces the fetched documents. Those orders are not
            // annotated here, so their line items must already carry Product, ParentOrderStatus
            // and branch values for the status and branch filters below to match anything.
            if (!tripSumamryOrders.IsNullOrEmpty())
            {
                documents = tripSumamryOrders;
            }

            // Sorting by SKU fixes the row order of the van stock section, since
            // GetVanStockSummaryItems emits rows in product order.
            var products = this._productRepository.GetProducts(
                supplier,
                filterText: null)
                .OrderBy(p => p.Sku)
                .ToList();

            // Warn if products are not loaded
            if (products.IsNullOrEmpty())
            {
                // Only a warning; generation continues, and with no products the van stock section
                // comes out empty because GetVanStockSummaryItems returns early.
                this._dialog.Alert(AppResource.ProductsNotLoadedMessage, AppResource.Warning);
            }

            // All line items, whatever their status, with generic items either resolved to a real
            // product or dropped; this list feeds the stock balances.
            var documentLineItems = this.GetFilteredLineItems(supplier, documents.SelectMany(i => i.LineItems).ToList());

            var tripSummaryStatusList = WpOrderStatuses.GetTripSummaryOrderStatusList(this._settingsService.CloudSettings);
            // Same resolution, but kept to trip-summary statuses using the ParentOrderStatus
            // stamped during annotation; this list feeds the sales section only.
            var successLineItems = this.GetFilteredLineItems(
                supplier,
                documents.SelectMany(i => i.LineItems).Where(w => tripSummaryStatusList.Contains(w.ParentOrderStatus)).ToList());

            string currencySymbol = this._settingsService.CurrencySymbol;
            var vanSalesItems = this.GetVanSalesSummaryItems(successLineItems);
            var vanStockItems = this.GetVanStockSummaryItems(documentLineItems, products, supplier, branchId);

            return this._pdfGeneration.GenerateTripSummaryPdf(documents, vanSalesItems, vanStockItems, currencySymbol, representative, tripSummarySelection);
        }

        /// <summary>
        /// Same pipeline as GenerateTripSummaryPdfAsync, but products are not sorted by SKU and the
        /// result is sent to the printer instead of being returned as a stream.
        /// </summary>
        public async Task GenerateTripSummaryReceiptAsync(
            Supplier supplier,
            WpUser representative,
            int branchId,
            IEnumerable<TripSummarySelectionItemViewModel> tripSummarySelection,
            IList<WpOrder> tripSumamryOrders = null)
        {
            await this.ReloadProductsAsync(supplier);
            var documents = await this.GetTodayDocumentsAsync(supplier, representative);

            if (!tripSumamryOrders.IsNullOrEmpty())
            {
                documents = tripSumamryOrders;
            }

            var products = this._productRepository.GetProducts(
                supplier,
                filterText: null);

            // Warn if products are not loaded
            if (products.IsNullOrEmpty())
            {
                this._dialog.Alert(AppResource.ProductsNotLoadedMessage, AppResource.Warning);
            }

            var tripSummaryStatusList = WpOrderStatuses.GetTripSummaryOrderStatusList(this._settingsService.CloudSettings);

            documents
                .Where(i => tripSummaryStatusList.Contains(i.StatusSlug))
                .ToList();

            // As in the PDF path, documentLineItems feeds the stock balances and successLineItems,
            // limited to trip-summary statuses, feeds the sales section.
            var documentLineItems = this.GetFilteredLineItems(supplier, documents.SelectMany(i => i.LineItems).ToList());
            var successLineItems = this.GetFilteredLineItems(
                supplier,
                documents.SelectMany(i => i.LineItems).Where(w => tripSummaryStatusList.Contains(w.ParentOrderStatus)).ToList());

            string currencySymbol = this._settingsService.CurrencySymbol;
            var vanSalesItems = this.GetVanSalesSummaryItems(successLineItems);
            var vanStockItems = this.GetVanStockSummaryItems(documentLineItems, products, supplier, branchId);

            await this._printing.PrintTripSummaryAsync(documents, vanSalesItems, vanStockItems, currencySymbol, representative, tripSummarySelection);
        }

        /// <summary>
        /// Builds the returns-only driver summary. It fetches just credit-note and sales-return
        /// documents and produces one row per product with the net returned quantity and amount.
        /// </summary>
        public async Task<Stream> GenerateDriveTripSummaryPdfAsync(Supplier supplier, WpUser representative, IList<WpOrder> tripSumamryOrders = null)
        {
            await this.ReloadProductsAsync(supplier);
            var documents = await this.GetTodaySaleReturnsDocumentsAsync(supplier, representative);

            if (!tripSumamryOrders.IsNullOrEmpty())
            {
                documents = tripSumamryOrders;
            }

            var currencySymbol = this._settingsService.CurrencySymbol;
            // Copies the credit-note slugs into a new list before appending, so the shared status
            // collections are not modified.
            var salesStatuses = WpOrderStatuses.CreditNoteRelatedStatusSlugs.ToList();
            salesStatuses.AddRange(WpOrderStatuses.SalesReturnRelatedStatusSlugs);

            // Keeps only line items whose stamped parent status is a credit-note or sales-return
            // slug, then resolves generic products.
            var documentLineItems = this.GetFilteredLineItems(
                supplier,
                documents.SelectMany(i => i.LineItems).Where(w => salesStatuses.Contains(w.ParentOrderStatus)).ToList());

            var vanSaleReturnDetailedInventoryReportPostProcessItems = this.GetVanSalesReturnSummaryItems(documentLineItems);
            return this._pdfGeneration.GenerateDriveTripSummaryPdf(vanSaleReturnDetailedInventoryReportPostProcessItems, currencySymbol, representative);
        }

        /// <summary>
        /// Printed counterpart of GenerateDriveTripSummaryPdfAsync; the document selection and the
        /// per-product return totals are computed the same way.
        /// </summary>
        public async Task GenerateDriveTripSummaryReceiptAsync(Supplier supplier, WpUser representative, IList<WpOrder> tripSumamryOrders = null)
        {
            await this.ReloadProductsAsync(supplier);
            var documents = await this.GetTodaySaleReturnsDocumentsAsync(supplier, representative);

            if (!tripSumamryOrders.IsNullOrEmpty())
            {
                documents = tripSumamryOrders;
            }

            var currencySymbol = this._settingsService.CurrencySymbol;
            var salesStatuses = WpOrderStatuses.CreditNoteRelatedStatusSlugs.ToList();
            salesStatuses.AddRange(WpOrderStatuses.SalesReturnRelatedStatusSlugs);

            var documentLineItems = this.GetFilteredLineItems(
                supplier,
                documents.SelectMany(i => i.LineItems).Where(w => salesStatuses.Contains(w.ParentOrderStatus)).ToList());

            var vanSaleReturnDetailedInventoryReportPostProcessItems = this.GetVanSalesReturnSummaryItems(documentLineItems);
            await this._printing.PrintDriveTripSummaryAsync(vanSaleReturnDetailedInventoryReportPostProcessItems, currencySymbol, representative);
        }

        /// <summary>
        /// The fetch and filter statuses are the union of trip-summary, credit-note, stock-in,
        /// stock-out and valid-payment slugs, so one load covers sales, returns and transfers for
        /// the stock balances.
        /// </summary>
        private async Task<IList<WpOrder>> GetTodayDocumentsAsync(Supplier supplier, WpUser representative)
        {
            var statusesToFilter = WpOrderStatuses.GetTripSummaryOrderStatusList(this._settingsService.CloudSettings);
            statusesToFilter.AddRange(WpOrderStatuses.CreditNoteRelatedStatusSlugs);
            statusesToFilter.AddRange(WpOrderStatuses.StockInRelatedStatusSlug);
            statusesToFilter.AddRange(WpOrderStatuses.StockOutRelatedStatusSlug);
            statusesToFilter.AddRange(WpOrderStatuses.ValidPaymentStatusSlugs);

            return await this.PreprocessDocumentsAsync(supplier, representative, statusesToFilter, true);
        }

        /// <summary>
        /// Loads only credit-note and sales-return documents, for the driver summary.
        /// </summary>
        private async Task<IList<WpOrder>> GetTodaySaleReturnsDocumentsAsync(Supplier supplier, WpUser representative)
        {
            var statusesToFilter = WpOrderStatuses.CreditNoteRelatedStatusSlugs.ToList();
            statusesToFilter.AddRange(WpOrderStatuses.SalesReturnRelatedStatusSlugs.ToList());

            return await this.PreprocessDocumentsAsync(supplier, representative, statusesToFilter, true);
        }

        /// <summary>
        /// Order of steps matters. Fetching first fills the order repository for today; the local
        /// query then reads orders from local midnight on with the same statuses; the creator
        /// filter narrows them; and annotation stamps the line items that every later filter
        /// depends on.
        /// </summary>
        private async Task<IList<WpOrder>> PreprocessDocumentsAsync(Supplier supplier, WpUser representative, IList<string> statusesToFilter, bool filterCreatedBy = false)
        {
            var startDate = DateTime.Today;

            // Fetch failures are swallowed inside FetchAndCacheNeededDetailsAsync, so the query
            // below still runs against whatever the repository already holds.
            await this.FetchAndCacheNeededDetailsAsync(supplier, representative.Id, statusesToFilter);

            var documents = this._orderRepository.GetOrders(supplier, statusesToFilter, userId: null, filterText: null, startDate: startDate);

            if (filterCreatedBy)
            {
                // First pass drops orders with no creator email and those the integrity service
                // says should not be checked against this representative; the second pass then
                // matches the creator email against the representative's email.
                documents = documents.Where(d => !string.IsNullOrEmpty(d.CreatedByEmail) && this._orderIntegrity.ShouldFilterBasedOnCreatedByEmailPredicate(representative, d.CreatedByEmail)).ToList();
                documents = documents.Where(i => this._orderIntegrity.FilterByCreatedByEmailPredicate(i.CreatedByEmail, representative.Email)).ToList();
            }

            // Annotate properties to be used, check for unavailable products if any
            var result = this.AnnotateOrderLineItems(supplier, documents, out var missingProductsInOrders);

            // Handle missing products in order if any
            // Reload them and reattempt result processing
            if (missingProductsInOrders)
            {
                // Some line items matched no product, so products referenced by these orders are
                // reloaded and the whole annotation pass is repeated. Items still unmatched after
                // this keep a null Product, which groups them under key 0 in the summaries.
                await this._productRepository.ReloadProductsInOrderAsync(supplier, documents);

                bool stillMissingProducts;
                result = this.AnnotateOrderLineItems(supplier, documents, out stillMissingProducts);
            }

            return result;
        }

        /// <summary>
        /// Returns a new list with null orders dropped. Orders without line items are kept as they
        /// are, and the out flag is true if any line item in any order matched no product.
        /// </summary>
        private IList<WpOrder> AnnotateOrderLineItems(Supplier supplier, IList<WpOrder> orders, out bool missingProductsInOrders)
        {
            missingProductsInOrders = false;

            var result = new List<WpOrder>();
            foreach (var order in orders)
            {
                if (order != null)
                {
                    var lineItems = order.LineItems;
                    if (lineItems.IsNullOrEmpty())
                    {
                        result.Add(order);
                        continue;
                    }

                    this.AnnotateLineItemsAndCheckForMissingProducts(supplier, order, lineItems, out bool hasMissingProducts);
                    result.Add(order);

                    // OR-accumulates so that one missing product in any order is enough to trigger
                    // the reload in PreprocessDocumentsAsync.
                    missingProductsInOrders |= hasMissingProducts;
                }
            }

            return result;
        }

        /// <summary>
        /// Net sales, signed so that a sale is negative. Successful items are those whose stamped
        /// status is in the trip-summary list, and cancelled items are those marked
        /// invoice-cancelled. For example, 5 units sold and 2 cancelled give 2 - 5 = -3, the same
        /// sign convention CalculateOpenStockBalance relies on.
        /// </summary>
        private void CalculateInvoiceLineItemsQuantityAndAmount(IList<WpLineItem> lineItems, out decimal totalSalesQuantity, out decimal totalSalesAmount)
        {
            totalSalesQuantity = 0;
            totalSalesAmount = 0;
            if (lineItems.IsNullOrEmpty())
            {
                return;
            }

            // Re-read from settings on each call, once for every product row in the stock summary.
            var tripSummaryStatusList = WpOrderStatuses.GetTripSummaryOrderStatusList(this._settingsService.CloudSettings);

            // Filter for successful line items
            var successfulLineItems = lineItems.Where(i => tripSummaryStatusList.Contains(i.ParentOrderStatus));

            // Filter for cancelled line items
            var cancelledLineItems = lineItems.Where(i => i.ParentOrderStatus == "invoice-cancelled");

            var totalSalesQuanityBeforeAdjustment = successfulLineItems?.Sum(i => i.Quantity) ?? 0;
            var totalSalesQuanityAdjustment = cancelledLineItems?.Sum(i => i.Quantity) ?? 0;
            var totalSalesAmountBeforeAdjustment = successfulLineItems.Sum(i => i.GetTaxInclusiveTotalAfterDiscount());
            var totalSalesAmountAdjustment = cancelledLineItems.Sum(i => i.GetTaxInclusiveTotalAfterDiscount());

            // Cancelled minus successful, so cancellations offset sales and the result stays
            // negative while sales exceed cancellations.
            totalSalesQuantity = totalSalesQuanityAdjustment - totalSalesQuanityBeforeAdjustment;
            totalSalesAmount = totalSalesAmountAdjustment - totalSalesAmountBeforeAdjustment;
        }

        /// <summary>
        /// Net credit-note returns, signed positive: successful credit-note items minus those
        /// marked credit-note-cancelled. For example, 4 returned and 1 cancelled give 3.
        /// </summary>
        private void CalculateCreditNoteLineItemsQuantityAndAmount(IList<WpLineItem> lineItems, out decimal totalReturnQuantity, out decimal totalReturnAmount)
        {
            totalReturnQuantity = 0;
            totalReturnAmount = 0;
            if (lineItems.IsNullOrEmpty())
            {
                return;
            }

            // Filter for successful line items
            var successfulLineItems = lineItems
                .Where(i => WpOrderStatuses.CreditNoteStatusSlugs.Contains(i.ParentOrderStatus))
                .ToList();

            // Filter for cancelled line items
            var cancelledLineItems = lineItems.Where(i => i.ParentOrderStatus == "credit-note-cancelled").ToList();

            var totalReturnQuanityBeforeAdjustment = successfulLineItems?.Sum(i => i.Quantity) ?? 0;
            var totalReturnQuanityAdjustment = cancelledLineItems?.Sum(i => i.Quantity) ?? 0;
            var totalReturnAmountBeforeAdjustment = successfulLineItems.Sum(i => i.GetTaxInclusiveTotalAfterDiscount());
            var totalReturnAmountAdjustment = cancelledLineItems.Sum(i => i.GetTaxInclusiveTotalAfterDiscount());

            totalReturnQuantity = totalReturnQuanityBeforeAdjustment - totalReturnQuanityAdjustment;
            totalReturnAmount = totalReturnAmountBeforeAdjustment - totalReturnAmountAdjustment;
        }

        /// <summary>
        /// Same calculation as the credit-note version, but successful items match credit-note or
        /// sales-return slugs; only credit-note-cancelled items are subtracted.
        /// </summary>
        private void CalculateSalesReturnLineItemsQuantityAndAmount(IList<WpLineItem> lineItems, out decimal totalReturnQuantity, out decimal totalReturnAmount)
        {
            totalReturnQuantity = 0;
            totalReturnAmount = 0;
            if (lineItems.IsNullOrEmpty())
            {
                return;
            }

            // Filter for successful line items
            var salesStatuses = WpOrderStatuses.CreditNoteStatusSlugs.ToList();
            salesStatuses.AddRange(WpOrderStatuses.SalesReturnRelatedStatusSlugs);

            var successfulLineItems = lineItems.Where(i => salesStatuses.Contains(i.ParentOrderStatus)).ToList();

            // Filter for cancelled line items
            var cancelledLineItems = lineItems.Where(i => i.ParentOrderStatus == "credit-note-cancelled").ToList();

            var totalReturnQuanityBeforeAdjustment = successfulLineItems?.Sum(i => i.Quantity) ?? 0;
            var totalReturnQuanityAdjustment = cancelledLineItems?.Sum(i => i.Quantity) ?? 0;
            var totalReturnAmountBeforeAdjustment = successfulLineItems.Sum(i => i.GetTaxInclusiveTotalAfterDiscount());
            var totalReturnAmountAdjustment = cancelledLineItems.Sum(i => i.GetTaxInclusiveTotalAfterDiscount());

            totalReturnQuantity = totalReturnQuanityBeforeAdjustment - totalReturnQuanityAdjustment;
            totalReturnAmount = totalReturnAmountBeforeAdjustment - totalReturnAmountAdjustment;
        }

        /// <summary>
        /// Sums items whose status is a stock-in slug and whose order targets this branch, so
        /// transfers received count as positive stock. Either zero result returns 0 for both
        /// outputs.
        /// </summary>
        private void CalculateStockInLineItemsQuantityAndAmount(IList<WpLineItem> lineItems, int branchId, out decimal totalTransferReceivedQuantity, out decimal totalTransferReceivedAmount)
        {
            totalTransferReceivedQuantity = 0;
            totalTransferReceivedAmount = 0;
            if (lineItems.IsNullOrEmpty())
            {
                return;
            }

            var result = lineItems.Where(i => WpOrderStatuses.StockInRelatedStatusSlug.Contains(i.ParentOrderStatus) && i.ParentOrderToBranch == branchId).ToList();
            if (result.IsNullOrEmpty())
            {
                return;
            }

            var totalTransferReceivedQuantityBeforeAdjustment = result.Sum(i => i.Quantity);
            var totalTransferReceivedAmountBeforeAdjustment = result.Sum(i => i.GetTaxInclusiveTotalAfterDiscount());

            totalTransferReceivedQuantity = totalTransferReceivedQuantityBeforeAdjustment;
            totalTransferReceivedAmount = totalTransferReceivedAmountBeforeAdjustment;
        }

        /// <summary>
        /// Matches stock-out slugs on the order's source branch rather than its target, then
        /// negates both sums, so 2 units transferred out give -2.
        /// </summary>
        private void CalculateStockOutLineItemsQuantityAndAmount(IList<WpLineItem> lineItems, int branchId, out decimal totalTransferReceivedQuantity, out decimal totalTransferReceivedAmount)
        {
            totalTransferReceivedQuantity = 0;
            totalTransferReceivedAmount = 0;
            if (lineItems.IsNullOrEmpty())
            {
                return;
            }

            var result = lineItems.Where(i => WpOrderStatuses.StockOutRelatedStatusSlug.Contains(i.ParentOrderStatus) && i.ParentOrderFromBranch == branchId).ToList();
            if (result.IsNullOrEmpty())
            {
                return;
            }

            var totalTransferReceivedQuantityBeforeAdjustment = result.Sum(i => i.Quantity);
            var totalTransferReceivedAmountBeforeAdjustment = result.Sum(i => i.GetTaxInclusiveTotalAfterDiscount());
            // Both totals end up as the negated sums; the reassignment of the before-adjustment
            // variables has no further effect.
            totalTransferReceivedQuantity = totalTransferReceivedQuantityBeforeAdjustment = totalTransferReceivedQuantityBeforeAdjustment * -1;
            totalTransferReceivedAmount = totalTransferReceivedAmountBeforeAdjustment = totalTransferReceivedAmountBeforeAdjustment * -1;
        }

        /// <summary>
        /// Today's inventory events for the branch, limited to the Loss and Over actions; their
        /// PhysicalNumber values make up the variance column.
        /// </summary>
        private IList<WpInventoryEvent> GetInventoryEvents(Supplier supplier, int branchId)
        {
            var todayDate = DateTime.Today;

            var typeFilters = new List<string>()
            {
                "Loss",
                "Over",
            };

            return this._inventoryEvent.GetRepresentativeInventoryEvents(supplier, fromTimestamp: todayDate, toTimestamp: null, branchId: branchId, actions: typeFilters);
        }

        /// <summary>
        /// Works backwards from the current physical stock by removing every signed movement of the
        /// day. For example, close 10, stock in 4, sales -3, stock out -2, variance 0, returns 1
        /// gives 10 - 4 + 3 + 2 - 0 - 1 = 10 as the opening balance.
        /// </summary>
        private decimal CalculateOpenStockBalance(decimal closeStockBalance, decimal stockIn, decimal sales, decimal returns, decimal variance, decimal stockOut)
        {
            return closeStockBalance - stockIn - sales - stockOut - variance - returns;
        }

        /// <summary>
        /// Stamps each line item with its product, found by variation SKU, and with the parent
        /// order's status and branch ids. The later filters read these fields rather than the
        /// order, so a line item that was never annotated matches no status or branch filter.
        /// </summary>
        private void AnnotateLineItemsAndCheckForMissingProducts(Supplier supplier, WpOrder order, IList<WpLineItem> lineItems, out bool hasMissingProducts)
        {
            hasMissingProducts = false;

            foreach (var lineItem in lineItems)
            {
                string delimiter = "-";
                var variationSku = lineItem.GetVariationSku(delimiter);
                var product = this._productRepository.GetProductBySkuOrVariationSku(supplier, variationSku);
                if (product == null)
                {
                    hasMissingProducts = true;
                }

                // Assigned even when null, so a previous match is cleared if the product is no
                // longer found.
                lineItem.Product = product;
                lineItem.ParentOrderStatus = order.StatusSlug;
                lineItem.ParentOrderFromBranch = order.FromBranchId;
                lineItem.ParentOrderToBranch = order.ToBranchId;
            }
        }

        /// <summary>
        /// Fetches today's orders for the representative, capped at ApiCacheOrdersLoadLimit, in
        /// parallel with the representative's inventory events, so both repositories are filled
        /// before the local queries run.
        /// </summary>
        private async Task FetchAndCacheNeededDetailsAsync(Supplier supplier, int representativeId, IList<string> statuses)
        {
            try
            {
                var startDate = DateTime.Today;

                // Fetch and cache orders of today
                // fetch recent inventory events
                await Task.WhenAll(
                    this._orderRepository.FetchAndCacheRepresentativeOrdersBeforeDateFromCachedApiV4CreatedAtMinAsync(
                        supplier,
                        startDate,
                        representativeId,
                        statuses: statuses,
                        limit: ApiCacheOrdersLoadLimit),
                    this._inventoryEvent.FetchAndCacheRepresentativeInventoryEventsAsync(supplier, representativeId));
            }
            catch (Exception ex) when (ex.IsWebException())
            {
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only web exceptions are swallowed here; any other failure from the product fetch reaches
        /// the caller and aborts the report.
        /// </summary>
        private async Task ReloadProductsAsync(Supplier supplier)
        {
            try
            {
                await this._productRepository.FetchAndCacheProductsAsync(supplier);
            }
            catch (Exception ex) when (ex.IsWebException())
            {

            }
        }

        /// <summary>
        /// One row per non-generic product: closing balance from the branch's physical stock, the
        /// signed movement sums of the day, the variance from inventory events, and the opening
        /// balance derived from them. Rows in which every tracked value is zero are dropped.
        /// </summary>
        private IList<InventoryReportItemGroup> GetVanStockSummaryItems(IList<WpLineItem> documentLineItems, IList<WpProduct> products, Supplier supplier, int branchId)
        {
            var vanStockInventoryReportItemGroups = new List<InventoryReportItemGroup>();

            if (products.IsNullOrEmpty())
            {
                return vanStockInventoryReportItemGroups;
            }

            // Line items without a product are grouped under key 0.
            var groupedLineItems = documentLineItems.GroupBy(g => g.Product?.Id ?? 0);

            var inventoryEvents = this.GetInventoryEvents(supplier, branchId);

            foreach (var product in products)
            {
                if (product.IsGenericProduct)
                {
                    continue;
                }

                var productBaseVariation = this._productIntegrityService.GetBaseVariation(product);

                // If no variation id, then take check for inventory as it is not populated/tracked in variations
                var baseSku = productBaseVariation?.Sku ?? product.Sku;
                var baseProductInventoryId = productBaseVariation?.Id ?? product.Id;

                var productName = product.ProductDisplayName;
                // Line items are matched on the parent product id, not on the base variation id;
                // products with no items today get an empty list and zero movements.
                var productLineItems = groupedLineItems.FirstOrDefault(i => i.Key == product.Id)?.ToList() ?? new List<WpLineItem>();

                // Uses the first inventory entry for the branch, or 0 when there is no inventory
                // data or no entry for that branch.
                var closeStockBalance = productBaseVariation != null
                    ? productBaseVariation.Inventory?.FirstOrDefault(i => i.BranchId == branchId)?.PhysicalStockQuantity ?? 0
                    : product.Inventory?.FirstOrDefault(i => i.BranchId == branchId)?.PhysicalStockQuantity ?? 0;
                this.CalculateStockInLineItemsQuantityAndAmount(productLineItems, branchId, out var totalStockInQuantity, out var totalStockInAmount);
                this.CalculateStockOutLineItemsQuantityAndAmount(productLineItems, branchId, out var totalStockOutQuantity, out var totalStockOutAmount);
                this.CalculateInvoiceLineItemsQuantityAndAmount(productLineItems, out var totalSalesQuantity, out var totalSalesAmount);
                this.CalculateCreditNoteLineItemsQuantityAndAmount(productLineItems, out var totalReturnQuantity, out var totalReturnAmount);
                // Sums the events recorded against the base variation id when there is one,
                // otherwise against the product id.
                var variance = inventoryEvents?.Where(i => i.ProductId == baseProductInventoryId).Sum(s => s.PhysicalNumber) ?? 0;
                var openStockBalance = this.CalculateOpenStockBalance(closeStockBalance, totalStockInQuantity, totalSalesQuantity, totalReturnQuantity, variance, totalStockOutQuantity);

                var inventoryReportItemGroup = new InventoryReportItemGroup
                {
                    ProductSkuName = baseSku,
                    ProductName = productName,
                    TotalStockInQuantity = totalStockInQuantity,
                    TotalStockInAmount = totalStockInAmount,
                    TotalStockOutQuantity = totalStockOutQuantity,
                    TotalStockOutAmount = totalStockOutAmount,
                    TotalSalesQuantity = totalSalesQuantity,
                    TotalSalesAmount = totalSalesAmount,
                    TotalReturnQuantity = totalReturnQuantity,
                    TotalReturnAmount = totalReturnAmount,
                    StockAdjustmentsVariance = variance,
                    OpenBalance = openStockBalance,
                    CloseBalance = closeStockBalance,
                };

                if (this.ShouldAddInventoryReportItemGroup(inventoryReportItemGroup))
                {
                    vanStockInventoryReportItemGroups.Add(inventoryReportItemGroup);
                }
            }

            return vanStockInventoryReportItemGroups;
        }

        /// <summary>
        /// Reflection reads seven balance and quantity properties by name; the cast requires each
        /// one to be decimal. The row is kept as soon as one of them is non-zero, while amounts
        /// alone never keep a row.
        /// </summary>
        private bool ShouldAddInventoryReportItemGroup(InventoryReportItemGroup inventoryReportItemGroup)
        {
            var checkStockVarianceItems = new List<string>();
            checkStockVarianceItems.Add(nameof(InventoryReportItemGroup.OpenBalance));
            checkStockVarianceItems.Add(nameof(InventoryReportItemGroup.TotalStockInQuantity));
            checkStockVarianceItems.Add(nameof(InventoryReportItemGroup.TotalSalesQuantity));
            checkStockVarianceItems.Add(nameof(InventoryReportItemGroup.TotalReturnQuantity));
            checkStockVarianceItems.Add(nameof(InventoryReportItemGroup.StockAdjustmentsVariance));
            checkStockVarianceItems.Add(nameof(InventoryReportItemGroup.TotalStockOutQuantity));
            checkStockVarianceItems.Add(nameof(InventoryReportItemGroup.CloseBalance));

            var shouldAdd = false;
            foreach (var item in checkStockVarianceItems)
            {
                var value = (decimal)inventoryReportItemGroup.GetType().GetProperty(item).GetValue(inventoryReportItemGroup, null);
                if (value != 0)
                {
                    shouldAdd = true;
                    break;
                }
            }

            return shouldAdd;
        }

        /// <summary>
        /// One sales row per product, ordered by product id, with quantities and amounts flipped to
        /// positive for display. For example, 5 sold and 2 cancelled come out as a quantity of 3.
        /// </summary>
        private IList<InventoryReportItemGroup> GetVanSalesSummaryItems(
            IList<WpLineItem> lineItems)
        {
            var result = new List<InventoryReportItemGroup>();

            if (lineItems.IsNullOrEmpty())
            {
                return result;
            }

            var groupedLineItems = lineItems.GroupBy(g => g.Product?.Id ?? 0).OrderBy(o => o.Key);

            foreach (var lineItemsForAProduct in groupedLineItems)
            {
                // The group's first item supplies the product, so line items left without a
                // product are skipped entirely.
                var product = lineItemsForAProduct.First().Product;
                if (product != null)
                {
                    var productBaseVariation = this._productIntegrityService.GetBaseVariation(product);

                    this.CalculateInvoiceLineItemsQuantityAndAmount(lineItemsForAProduct.ToList(), out var totalSalesQuantity, out var totalSalesAmount);

                    totalSalesQuantity *= -1;
                    totalSalesAmount *= -1;

                    // Show non variant product one uom
                    var productBaseSku = productBaseVariation?.Sku ?? product.Sku;
                    // Unit of measure is the first attribute option of the base variation, or "-"
                    // when there is no variation or it has no attributes.
                    var productBaseUom = productBaseVariation?.Attributes?.FirstOrDefault()?.Option ?? "-";
                    result.Add(new InventoryReportItemGroup
                    {
                        ProductSkuName = productBaseSku,
                        ProductBaseUom = productBaseUom,
                        TotalSalesQuantity = totalSalesQuantity,
                        TotalSalesAmount = totalSalesAmount
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// One return row per product, ordered by product id. Null line items are dropped before
        /// grouping, and the quantity and amount keep the positive sign from
        /// CalculateSalesReturnLineItemsQuantityAndAmount.
        /// </summary>
        private IList<InventoryReportItemGroup> GetVanSalesReturnSummaryItems(
            IList<WpLineItem> lineItems)
        {
            var result = new List<InventoryReportItemGroup>();

            if (lineItems.IsNullOrEmpty())
            {
                return result;
            }

            var groupedLineItems = lineItems.Where(i => i != null).GroupBy(g => g.Product?.Id ?? 0).OrderBy(o => o.Key);

            foreach (var lineItemsForAProduct in groupedLineItems)
            {
                var product = lineItemsForAProduct.First()?.Product;
                if (product != null)
                {
                    // Product variations may not exist, but if they wont, proceed to query base sku
                    var productBaseVariation = this._productIntegrityService.GetBaseVariation(product);

                    this.CalculateSalesReturnLineItemsQuantityAndAmount(lineItemsForAProduct.ToList(), out var totalReturnQuantity, out var totalReturnAmount);

                    var productBaseSku = productBaseVariation?.Sku ?? product.Sku;
                    var productBaseUom = productBaseVariation?.Attributes?.FirstOrDefault()?.Option ?? "-";

                    result.Add(new InventoryReportItemGroup
                    {
                        ProductSkuName = productBaseSku,
                        ProductBaseUom = productBaseUom,
                        TotalReturnQuantity = totalReturnQuantity,
                        TotalReturnAmount = totalReturnAmount
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Each generic line item is looked up by its generic-product SKU; a match sets its
        /// ProductId and keeps it, and no match drops it. Every non-generic item is then appended
        /// after the generic ones, so the output order differs from the input.
        /// </summary>
        private IList<WpLineItem> GetFilteredLineItems(Supplier supplier, IList<WpLineItem> lineItems)
        {
            var genericLineItems = lineItems.Where(l => l.IsGenericProduct());
            var result = new List<WpLineItem>();
            foreach (var genericLineItem in genericLineItems)
            {
                var variationSku = genericLineItem.GetGenericProductSku();
                var product = this._productRepository.GetProductBySkuOrVariationSku(supplier, variationSku);
                if (product != null)
                {
                    // Only ProductId is changed; the Product reference set during annotation stays
                    // as it was, and that reference is what the summaries group by.
                    genericLineItem.ProductId = product.Id;
                    result.Add(genericLineItem);
                }
            }

            result.AddRange(lineItems.Where(l => !l.IsGenericProduct()));

            return result;
        }
    }
}
