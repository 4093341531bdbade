/*
 * Renders the invoice list section of a trip summary in two forms: a Syncfusion PDF grid and
 * fixed-width text lines for an ESC/POS receipt. Both paths first keep only orders whose status
 * slug is in the trip-summary status list from the cloud settings. They then write one row per
 * invoice, ordered by invoice id, followed by a count row and a total row. The PDF path draws
 * below the incoming layout result and returns the new one. The receipt path appends to the given
 * builder and returns it, so callers can chain sections.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.SharedLibrary.Utils;
using ESCPOS_NET.Emitters;
using Humanizer;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.TripSummary
{
    public class InvoiceListMethod : ITripSummaryTemplateOutputMethod
    {
        private const int TotalReceiptColumnWidth = 48;
        private const int ReceiptAmountColumnWidth = 12;
        /// <summary>
        /// With a 48-character receipt line and a 12-character amount column, 36 characters remain
        /// for the document-number and company columns together.
        /// </summary>
        private const int ExcludeReceiptAmountColumnWidth = TotalReceiptColumnWidth - ReceiptAmountColumnWidth;
        /// <summary>
        /// Lower bound for the invoice column; it widens when a longer invoice id is present.
        /// </summary>
        private const int ReceiptInvoiceDocNoColumnWidth = 12;

        public string TripSummaryDocumentName => AppResource.InvoiceList;
        public int TripSummaryDocumentSequence => (int) TripSummaryDocument.InvoiceList;

        public PdfLayoutResult ShowPDFTemplate(IEnumerable<WpOrder> documents, IEnumerable<InventoryReportItemGroup> vanSalesItems,
            IEnumerable<InventoryReportItemGroup> vanStockItems, string currencySymbol, ISettingsService settings, PdfLayoutResult layoutResult)
        {
	        var validStatus = WpOrderStatuses.GetTripSummaryOrderStatusList(settings.CloudSettings);
	        // Later rows, the count and the total all use this filtered list.
	        var documentList = documents.Where(i => validStatus.Contains(i.StatusSlug)).ToList();

	        // The table below is drawn 10 points under the bottom of this heading's layout.
	        layoutResult = PdfGenerationBuilderUtil.GenerateHeadingLayout(new List<string> { AppResource.InvoiceList },
                true, true, 20, layoutResult, null);

	        var dataTable = new DataTable();
	        dataTable.Columns.Add();
	        dataTable.Columns.Add();
	        dataTable.Columns.Add();

	        // Acts as the visible caption row, because the grid's own header is cleared further
	        // down.
	        dataTable.Rows.Add(
		        AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.DocumentNumberShort).Transform(To.TitleCase),
		        AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.CompanyName).Transform(To.TitleCase),
		        AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Amount).Transform(To.TitleCase));

	        // Sums only the filtered orders, so the total is zero when none remain.
	        var totalAmount = documentList.Sum(i => i.DocumentTotal);

	        if (documentList.IsNullOrEmpty())
	        {
		        dataTable.Rows.Add(AppResource.Dash, AppResource.Dash, AppResource.Dash);
	        }
	        else
	        {
		        foreach (var invoice in documentList.OrderBy(i => i.InvoiceId))
		        {
			        // Falls back to the customer's full name when no billing company name is set.
			        // The code relies on invoice.User being non-null.
			        var companyName = string.IsNullOrEmpty(invoice.User.BillingAddress?.CompanyName)
				        ? invoice.User.GetFullName()
				        : invoice.User.BillingAddress?.CompanyName;

			        dataTable.Rows.Add(invoice.InvoiceId, companyName, invoice.DocumentTotal.GetValueWithCurrency(currencySymbol));
		        }
	        }

	        // The count and total rows must stay the last two rows, because the styling below
	        // finds them by position.
	        dataTable.Rows.Add(AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.NumberOfInvoice).Transform(To.TitleCase), string.Empty,
		        documentList.Count().ToString());
	        dataTable.Rows.Add(AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Total).Transform(To.TitleCase), string.Empty, totalAmount.GetValueWithCurrency(currencySymbol));

			PdfGrid pdfGrid = new PdfGrid
	        {
		        DataSource = dataTable,
		        Style = PdfGenerationBuilderUtil.GridTableStyle,
	        };

	        // Removes the header built from the DataTable's unnamed columns, leaving row 0 as the
	        // translated caption row.
	        pdfGrid.Headers.Clear();

	        pdfGrid.Rows[0].ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
	        // There are always at least four rows (caption, one data or dash row, count and
	        // total), so rowNo - 2 and rowNo - 1 are valid indices.
	        var rowNo = pdfGrid.Rows.Count;
	        pdfGrid.Rows[rowNo - 2].ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
	        // Spans the label across the empty company cell, leaving the value in the amount
	        // column.
	        pdfGrid.Rows[rowNo - 2].Cells[0].ColumnSpan = 2;
	        pdfGrid.Rows[rowNo - 1].ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
	        pdfGrid.Rows[rowNo - 1].Cells[0].ColumnSpan = 2;

	        // Keeps each row whole on one page rather than splitting it across a page break.
	        pdfGrid.AllowRowBreakAcrossPages = false;
	        layoutResult = pdfGrid.Draw(layoutResult.Page, new PointF(10, layoutResult.Bounds.Bottom + 10));

	        return layoutResult;
        }

        public PrintCommandBuilder ShowReceiptTemplate(IEnumerable<WpOrder> documents, IEnumerable<InventoryReportItemGroup> vanSalesItems,
            IEnumerable<InventoryReportItemGroup> vanStockItems, string currencySymbol, ISettingsService settings, PrintCommandBuilder builder)
        {
	        var validStatus = WpOrderStatuses.GetTripSummaryOrderStatusList(settings.CloudSettings);
	        var documentList = documents.Where(i => validStatus.Contains(i.StatusSlug)).ToList();

	        builder.PrintLine()
		        .SetStyles(PrintStyle.Bold)
		        .PrintLine("================ Invoice List ==================")
		        .SetStyles(PrintStyle.None)
		        .PrintLine();

	        // Uses the longest invoice id plus one across all documents, not just the filtered
	        // ones, skipping ids flagged by IsDocumentNumberContainsDup, with a floor of 12. For
	        // example, a 15-character id gives 16 and a company width of 20. With no ids,
	        // DefaultIfEmpty yields 0, so the width is 12 and the company width is 24.
	        var invoiceColumnWidth = Math.Max(documents.Where(i => i.InvoiceId != null && !StringUtil.IsDocumentNumberContainsDup(i.InvoiceId))
		                                     .Select(i => i.InvoiceId.Length).DefaultIfEmpty().Max() + 1, ReceiptInvoiceDocNoColumnWidth);

	        var companyColumnWidth = ExcludeReceiptAmountColumnWidth - invoiceColumnWidth;

			// PadRight followed by Substring(0, w) makes every cell exactly w characters wide,
			// cutting off longer text.
			builder.PrintLine(AppResource.DocumentNumberShort.PadRight(invoiceColumnWidth).Substring(0, invoiceColumnWidth)
		                    + AppResource.CompanyName.PadRight(companyColumnWidth).Substring(0, companyColumnWidth)
		                    + AppResource.Amount.PadRight(ReceiptAmountColumnWidth).Substring(0, ReceiptAmountColumnWidth));

	        var totalAmount = documentList.Sum(i => i.DocumentTotal);
	        // N2 uses the current culture's separators. A result longer than 12 characters is cut
	        // off by the column width.
	        var formatedTotalAmount = $"{currencySymbol}{totalAmount:N2}";

	        if (documentList.IsNullOrEmpty())
		        builder.PrintLine(AppResource.Dash.PadRight(invoiceColumnWidth).Substring(0, invoiceColumnWidth)
		                    + AppResource.Dash.PadRight(companyColumnWidth).Substring(0, companyColumnWidth)
		                    + AppResource.Dash.PadRight(ReceiptAmountColumnWidth).Substring(0, ReceiptAmountColumnWidth));
	        else
	        {
		        foreach (var invoice in documentList.OrderBy(i => i.InvoiceId))
		        {
					var companyName = string.IsNullOrEmpty(invoice.User.BillingAddress?.CompanyName)
						? AppResource.Dash
						: invoice.User.BillingAddress?.CompanyName;

			        var formatedInvoiceAmount = $"{currencySymbol}{invoice.DocumentTotal:N2}";

			        // A name shorter than the column keeps at least one trailing space from
			        // padding. A longer name is cut to width - 1 and followed by a space so it
			        // never touches the amount. For example, with width 24, a 30-character name
			        // prints 23 characters plus a space.
			        if(companyName.Length < companyColumnWidth)
				        builder.PrintLine(invoice.InvoiceId.PadRight(invoiceColumnWidth).Substring(0, invoiceColumnWidth)
		                    + companyName.PadRight(companyColumnWidth).Substring(0, companyColumnWidth)
		                    + formatedInvoiceAmount.PadRight(ReceiptAmountColumnWidth).Substring(0, ReceiptAmountColumnWidth));
			        else
				        builder.PrintLine(invoice.InvoiceId.PadRight(invoiceColumnWidth).Substring(0, invoiceColumnWidth)
		                    + companyName.PadRight(companyColumnWidth -1).Substring(0, companyColumnWidth - 1)
		                    + " ".PadRight(1).Substring(0, 1)
		                    + formatedInvoiceAmount.PadRight(ReceiptAmountColumnWidth).Substring(0, ReceiptAmountColumnWidth));
		        }
	        }

	        // Labels are padded to 36 characters so the count and total values line up under the
	        // amount column.
	        builder.SetStyles(PrintStyle.Bold)
		        .PrintLine((AppResource.NumberOfInvoice + ": ").PadRight(ExcludeReceiptAmountColumnWidth).Substring(0, ExcludeReceiptAmountColumnWidth)
		                                                       + documentList.Count().ToString().PadRight(ReceiptAmountColumnWidth)
			                                                       .Substring(0, ReceiptAmountColumnWidth))
		        .PrintLine((AppResource.Total + ": ").PadRight(ExcludeReceiptAmountColumnWidth).Substring(0, ExcludeReceiptAmountColumnWidth)
		                                             + formatedTotalAmount.PadRight(ReceiptAmountColumnWidth).Substring(0, ReceiptAmountColumnWidth))
		        .SetStyles(PrintStyle.None);

	        return builder;
        }
    }
}
