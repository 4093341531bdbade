/*
 * Contract for one section of a trip summary, identified by document name and sequence number,
 * that can render orders and van sales and stock groups either into a Syncfusion PDF or into
 * receipt print commands.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Syncfusion.Pdf.Graphics;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.TripSummary
{
    public interface ITripSummaryTemplateOutputMethod
    {
        string TripSummaryDocumentName { get; }

        int TripSummaryDocumentSequence { get; }

        /// <summary>
        /// Takes and returns a PdfLayoutResult, so the result can be handed to the next call.
        /// </summary>
        PdfLayoutResult ShowPDFTemplate(IEnumerable<WpOrder> documents, IEnumerable<InventoryReportItemGroup> vanSalesItems, IEnumerable<InventoryReportItemGroup> vanStockItems, string currencySymbol, ISettingsService settings, PdfLayoutResult layoutResult);

        /// <summary>
        /// Takes and returns the builder, so output can keep accumulating across calls.
        /// </summary>
        PrintCommandBuilder ShowReceiptTemplate(IEnumerable<WpOrder> documents, IEnumerable<InventoryReportItemGroup> vanSalesItems, IEnumerable<InventoryReportItemGroup> vanStockItems, string currencySymbol, ISettingsService settings, PrintCommandBuilder builder);
    }
}
