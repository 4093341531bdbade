/*
 * Declares generators that render orders, payment summaries, trip summaries and an inventory
 * report as PDF content handed back as a Stream. Only the order and payment summary forms are
 * asynchronous.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IPdfGenerationService
    {
        Task<Stream> GenerateOrderPdfAsync(WpOrder order, IList<LineItemViewModel> lineItems, bool shouldDisplayPriceInclusiveOfTax);

        /// <summary>
        /// The date range, representative, payment method and status come in as separate arguments
        /// next to the orders. The caller therefore supplies these values itself instead of having
        /// them read from the orders.
        /// </summary>
        Task<Stream> GeneratePaymentSummaryPdfAsync(IEnumerable<WpOrder> orders, DateTime startDate, DateTime endDate, string representativeName, string paymentMethodName, string statusName);

        /// <summary>
        /// Takes van sales and van stock as grouped inventory report items, plus a currency symbol
        /// and a trip summary selection from the caller.
        /// IPrintingFormatProvider.GetTripSummaryFormat takes the same parameter list.
        /// </summary>
        Stream GenerateTripSummaryPdf(IEnumerable<WpOrder> documents,
                                      IEnumerable<InventoryReportItemGroup> vanSalesItems,
                                      IEnumerable<InventoryReportItemGroup> vanStockItems,
                                      string currencySymbol, WpUser representative, IEnumerable<TripSummarySelectionItemViewModel> tripSummarySelection);

        Stream GenerateDriveTripSummaryPdf(IEnumerable<InventoryReportItemGroup> vanSalesReturnItems,
                                      string currencySymbol, WpUser representative);

        /// <summary>
        /// Scoped to one branch id, with the currency symbol passed in instead of read from the
        /// products.
        /// </summary>
        Stream GenerateInvetoryReport(IEnumerable<WpProduct> products, WpUser representative, int branchId, string currencySymbol);
    }
}
