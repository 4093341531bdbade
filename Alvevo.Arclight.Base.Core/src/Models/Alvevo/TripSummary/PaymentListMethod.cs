/*
 * Renders the payment list section of a trip summary in two forms, a PDF table and a fixed-width
 * receipt printout. Both methods first keep only orders whose status slug is a valid payment
 * status. Each then lists every remaining payment sorted by payment number, with its billing
 * company name and amount, followed by a payment count and a summed total. The PDF path fills a
 * three-column DataTable and draws it as a grid below the previous layout; the receipt path pads
 * and truncates each field into 48-character lines on the print builder. Each method returns its
 * layout result or builder so the caller can chain the next section.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using ESCPOS_NET.Emitters;
using Humanizer;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Graphics;
using Alvevo.SharedLibrary.Utils;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.TripSummary
{
    public class PaymentListMethod : ITripSummaryTemplateOutputMethod
    {
        /// <summary>
        /// A receipt line is 48 characters: 36 for the document number and company name together,
        /// plus 12 for the amount (48 - 12 = 36); the document number column is at least 12 wide.
        /// </summary>
        private const int TotalReceiptColumnWidth = 48;
        private const int ReceiptAmountColumnWidth = 12;
        private const int ExcludeReceiptAmountColumnWidth = 36;
        private const int ReceiptPaymentDocNoColumnWidth = 12;

        public string TripSummaryDocumentName => AppResource.PaymentList;
        public int TripSummaryDocumentSequence => 60;

        public PdfLayoutResult ShowPDFTemplate(IEnumerable<WpOrder> documents, IEnumerable<InventoryReportItemGroup> vanSalesItems, IEnumerable<InventoryReportItemGroup> vanStockItems, string currencySymbol, ISettingsService settings, PdfLayoutResult layoutResult)
        {
            if (!documents.IsNullOrEmpty())
            {
                // ToList materializes the filtered orders so the later sum, sort and count all
                // enumerate the same list.
                documents = documents.Where(i => WpOrderStatuses.ValidPaymentStatusSlugs.Contains(i.StatusSlug)).ToList();
            }

            // The section heading is drawn first; its bounds decide where the grid starts.
            layoutResult = PdfGenerationBuilderUtil.GenerateHeadingLayout(new List<string> { AppResource.PaymentList }, true, true, 20, layoutResult);
            var table = new DataTable();
            table.Columns.Add();
            table.Columns.Add();
            table.Columns.Add();

            // The first data row acts as the table heading, with labels translated when possible
            // and title-cased.
            table.Rows.Add(AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.DocumentNumberShort).Transform(To.TitleCase), AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.CompanyName).Transform(To.TitleCase), AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Amount).Transform(To.TitleCase));

            // The total is summed from the filtered orders, so it matches the listed rows.
            decimal amount = documents.Sum(i => i.PaymentAmount);
            if (documents.IsNullOrEmpty())
            {
                table.Rows.Add(AppResource.Dash, AppResource.Dash, AppResource.Dash);
            }
            else
            {
                foreach (var trans in documents.OrderBy(i => i.GetPaymentNumber(false)))
                {
                    string orderNoStr = trans.GetPaymentNumber(false);
                    // The billing company name is shown, or a dash when it is missing or empty.
                    string customerName = string.IsNullOrEmpty(trans.User.BillingAddress?.CompanyName) ? AppResource.Dash : trans.User.BillingAddress?.CompanyName;
                    table.Rows.Add(orderNoStr, customerName, CurrencyUtil.GetValueWithCurrency(trans.PaymentAmount, currencySymbol));
                }
            }

            // Count and total rows leave the middle cell empty because their label cell is widened
            // to span two columns below.
            table.Rows.Add(AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.NumberOfPayment).Transform(To.TitleCase), string.Empty, documents.Count().ToString());
            table.Rows.Add(AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Total).Transform(To.TitleCase), string.Empty, CurrencyUtil.GetValueWithCurrency(amount, currencySymbol));

            var grid = new PdfGrid
            {
                DataSource = table,
                Style = PdfGenerationBuilderUtil.GridTableStyle
            };
            // Clearing the headers removes the header generated from the unnamed DataTable
            // columns, leaving the translated first row as the visible heading.
            grid.Headers.Clear();
            grid.Rows[0].ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);

            // The last two rows are always the count and total rows, even when the list shows only
            // the dash placeholder.
            var rowCount = grid.Rows.Count;
            grid.Rows[rowCount - 2].ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
            grid.Rows[rowCount - 2].Cells[0].ColumnSpan = 2;
            grid.Rows[rowCount - 1].ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
            grid.Rows[rowCount - 1].Cells[0].ColumnSpan = 2;

            // Keeps each row whole on one page rather than splitting it at a page break.
            grid.AllowRowBreakAcrossPages = false;

            // Drawn 10 points in from the left and 10 below the previous content; the returned
            // result becomes the anchor for the next section.
            layoutResult = grid.Draw(layoutResult.Page, new Syncfusion.Drawing.PointF(10, layoutResult.Bounds.Bottom + 10));

            return layoutResult;
        }

        public PrintCommandBuilder ShowReceiptTemplate(IEnumerable<WpOrder> documents, IEnumerable<InventoryReportItemGroup> vanSalesItems, IEnumerable<InventoryReportItemGroup> vanStockItems, string currencySymbol, ISettingsService settings, PrintCommandBuilder builder)
        {
            if (!documents.IsNullOrEmpty())
            {
                documents = documents.Where(i => WpOrderStatuses.ValidPaymentStatusSlugs.Contains(i.StatusSlug)).ToList();
            }

            builder.PrintLine()
                .SetStyles(PrintStyle.Bold)
                .PrintLine("================= Payment List =================")
                .SetStyles(PrintStyle.None)
                .PrintLine();

            // Sizes the document column to the longest payment number plus one space, but never
            // under 12. For example, a longest number of 15 characters gives 16, leaving 36 - 16 =
            // 20 for the company name. Numbers flagged by IsDocumentNumberContainsDup are ignored
            // when sizing, so they are cut to the column width.
            var documentNumberColumnWidth = Math.Max(documents.Where(i => i.GetPaymentNumber(false) != null && !StringUtil.IsDocumentNumberContainsDup(i.GetPaymentNumber(false))).Select(i => i.GetPaymentNumber(false).Length).DefaultIfEmpty(0).Max() + 1, ReceiptPaymentDocNoColumnWidth);
            var customerNameColumnWidth = ExcludeReceiptAmountColumnWidth - documentNumberColumnWidth;
            builder.PrintLine(AppResource.DocumentNumberShort.PadRight(documentNumberColumnWidth).Substring(0, documentNumberColumnWidth) + AppResource.CompanyName.PadRight(customerNameColumnWidth).Substring(0, customerNameColumnWidth) + AppResource.Amount.PadRight(ReceiptAmountColumnWidth).Substring(0, ReceiptAmountColumnWidth));

            var amount = documents.Sum(i => i.PaymentAmount);
            // N2 formats with group separators and two decimals, so 1234.5 with "$" prints as
            // "$1,234.50" in an en-US culture.
            var totalAmountStr = $"{currencySymbol}{amount:N2}";
            if (documents.IsNullOrEmpty())
            {
                builder.PrintLine(AppResource.Dash.PadRight(documentNumberColumnWidth).Substring(0, documentNumberColumnWidth) + AppResource.Dash.PadRight(customerNameColumnWidth).Substring(0, customerNameColumnWidth) + AppResource.Dash.PadRight(ReceiptAmountColumnWidth).Substring(0, ReceiptAmountColumnWidth));
            }
            else
            {
                foreach (var trans in documents.OrderBy(i => i.GetPaymentNumber(false)))
                {
                    string documentNumber = trans.GetPaymentNumber(false) ?? string.Empty;
                    string customerName = string.IsNullOrEmpty(trans.User.BillingAddress?.CompanyName) ? AppResource.Dash : trans.User.BillingAddress?.CompanyName;
                    string paymentAmount = $"{currencySymbol}{trans.PaymentAmount:N2}";
                    // A name shorter than its column is padded out; a longer one is cut to one
                    // less than the width and followed by a space, so it never runs into the
                    // amount. With a width of 24, a 30-character name keeps its first 23
                    // characters.
                    if (customerName.Length < customerNameColumnWidth)
                    {
                        builder.PrintLine(documentNumber.PadRight(documentNumberColumnWidth).Substring(0, documentNumberColumnWidth) + customerName.PadRight(customerNameColumnWidth).Substring(0, customerNameColumnWidth) + paymentAmount.ToString().PadRight(ReceiptAmountColumnWidth).Substring(0, ReceiptAmountColumnWidth));
                    }
                    else
                    {
                        builder.PrintLine(documentNumber.PadRight(documentNumberColumnWidth).Substring(0, documentNumberColumnWidth) + customerName.PadRight(customerNameColumnWidth - 1).Substring(0, customerNameColumnWidth - 1) + " ".PadRight(1).Substring(0, 1) + paymentAmount.ToString().PadRight(ReceiptAmountColumnWidth).Substring(0, ReceiptAmountColumnWidth));
                    }
                }
            }

            // Labels are padded to 36 characters so the count and the total line up under the
            // amount column.
            builder.SetStyles(PrintStyle.Bold)
                .PrintLine((AppResource.NumberOfPayment + ": ").PadRight(ExcludeReceiptAmountColumnWidth).Substring(0, ExcludeReceiptAmountColumnWidth) + documents.Count().ToString().PadRight(ReceiptAmountColumnWidth).Substring(0, ReceiptAmountColumnWidth))
                .PrintLine((AppResource.Total + ": ").PadRight(ExcludeReceiptAmountColumnWidth).Substring(0, ExcludeReceiptAmountColumnWidth) + totalAmountStr.PadRight(ReceiptAmountColumnWidth).Substring(0, ReceiptAmountColumnWidth))
                .SetStyles(PrintStyle.None);

            return builder;
        }
    }
}
