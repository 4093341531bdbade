/*
 * Declares builders that turn orders, payment receipts, payment summaries and trip summaries into
 * byte arrays, the type IPrintingService.PrintAsync accepts. Each builder returns its whole
 * content as one array and runs synchronously.
 */
using System;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IPrintingFormatProvider
    {
        byte[] GetB2bOrderFormat(WpOrder order, Models.Alvevo.Supplier supplier);

        /// <summary>
        /// Invoices and credit notes are passed as two separate DocumentItem sequences next to the
        /// order.
        /// </summary>
        byte[] GetPaymentReceiptFormat(WpOrder order, IEnumerable<DocumentItem> invoiceDocuments, IEnumerable<DocumentItem> creditNotesDocuments);

        /// <summary>
        /// Mirrors the parameters of IPdfGenerationService.GeneratePaymentSummaryPdfAsync, with
        /// representative, payment method and status given as plain strings. Unlike that method, it
        /// is synchronous and returns bytes.
        /// </summary>
        byte[] GetPaymentSummaryFormat(IEnumerable<WpOrder> orders, DateTime startDate, DateTime endDate, string representative, string paymentMethod, string status);

        /// <summary>
        /// Takes the same arguments as IPdfGenerationService.GenerateTripSummaryPdf, so a printed
        /// form and a PDF can be built from one set of data.
        /// </summary>
        byte[] GetTripSummaryFormat(IEnumerable<WpOrder> documents,
                                      IEnumerable<InventoryReportItemGroup> vanSalesItems,
                                      IEnumerable<InventoryReportItemGroup> vanStockItems,
                                      string currencySymbol, WpUser representative, IEnumerable<TripSummarySelectionItemViewModel> tripSummarySelection);

        byte[] GetDriveTripSummaryFormat(IEnumerable<InventoryReportItemGroup> vanSalesReturnItems,
                                      string currencySymbol, WpUser representative);
    }
}
