/*
 * Builds the return-list section of a trip summary in two forms: a PDF table drawn with Syncfusion
 * and a fixed-width text block for an ESC/POS receipt printer. Both methods keep only credit notes
 * whose status is not in the inactive set. They sort them by credit note id and emit one row per
 * note, then a count row and a currency-formatted total row. An empty selection produces one row
 * of dashes. Each method continues from the layout result or builder it receives and returns it so
 * the next section can follow on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.SharedLibrary.Utils;
using Humanizer;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.TripSummary
{
    public class ReturnListMethod : ITripSummaryTemplateOutputMethod
    {
        /// <summary>
        /// Receipt lines are 48 characters wide. The amount column takes the last 12, and the
        /// document number and company name columns share the remaining 36.
        /// </summary>
        private const int TotalReceiptColumnWidth = 48;
        private const int ReceiptAmountColumnWidth = 12;
        private const int ExcludeReturnAmountColumnWidth = (TotalReceiptColumnWidth - ReceiptAmountColumnWidth);
        /// <summary>
        /// Lower bound for the receipt's document number column. It widens when credit note ids are
        /// longer.
        /// </summary>
        private const int ReceiptReturnDocNoColumnWidth = 12;
        public string TripSummaryDocumentName => AppResource.ReturnList;

        public int TripSummaryDocumentSequence => 50;

        public PdfLayoutResult ShowPDFTemplate(IEnumerable<WpOrder> documents, IEnumerable<InventoryReportItemGroup> vanSalesItems, IEnumerable<InventoryReportItemGroup> vanStockItems,
            string currencySymbol, ISettingsService _settings, PdfLayoutResult layoutResult)
        {
            // Matches documents by the literal "credit_note" type slug and drops inactive
            // statuses, so the rows, count and total all describe the same set.
            List<WpOrder> creditNoteList = documents.Where(i => i.DocumentTypeSlug == "credit_note").Where(i => !WpOrderStatuses.InactiveStatusSlugs.Contains(i.StatusSlug)).ToList();
            layoutResult = PdfGenerationBuilderUtil.GenerateHeadingLayout(new List<string>() { AppResource.ReturnList }, true, true, 20, layoutResult);

            // The three columns are unnamed. The first added row serves as the visible header,
            // because the grid's generated headers are cleared below.
            DataTable dt = new DataTable();
            dt.Columns.Add();
            dt.Columns.Add();
            dt.Columns.Add();

            dt.Rows.Add(
                AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.DocumentNumberShort).Transform(To.TitleCase),
                AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.CompanyName).Transform(To.TitleCase),
                AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Amount).Transform(To.TitleCase));

            // Summed before the empty check, so an empty list gives a total of 0 while the table
            // shows a dash row.
            decimal totalReceiptAmount = creditNoteList.Sum(i => i.DocumentTotal);

            if (!creditNoteList.IsNullOrEmpty())
            {
                foreach (WpOrder item in creditNoteList.OrderBy(i => i.CreditNoteId))
                {
                    // Shows a dash when the billing address is missing or its company name is
                    // empty.
                    var companyName = string.IsNullOrEmpty(item.User.BillingAddress?.CompanyName) ? AppResource.Dash : item.User.BillingAddress?.CompanyName;
                    var orderAmount = CurrencyUtil.GetValueWithCurrency(item.DocumentTotal , currencySymbol);
                    dt.Rows.Add(item.CreditNoteId, companyName, orderAmount);
                }
            }
            else
                dt.Rows.Add(AppResource.Dash, AppResource.Dash, AppResource.Dash);

            // The middle cell is left empty because the first cell of this row and the total row
            // is later spanned across two columns.
            dt.Rows.Add(AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.NumberOfReturn).Transform(To.TitleCase), string.Empty, (creditNoteList.Count()).ToString());
            dt.Rows.Add(AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Total).Transform(To.TitleCase), string.Empty,
                CurrencyUtil.GetValueWithCurrency(totalReceiptAmount, currencySymbol));

            PdfGrid grid = new PdfGrid();
            grid.DataSource = dt;
            grid.Style = PdfGenerationBuilderUtil.GridTableStyle;
            // Removes the generated header, leaving row 0 (the translated titles) to be styled
            // bold as the header.
            grid.Headers.Clear();
            grid.Rows[0].ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);

            // Row count, so lastIndex - 2 is the count row and lastIndex - 1 is the total row.
            // These always exist because both are appended unconditionally.
            var lastIndex = grid.Rows.Count;
            grid.Rows[lastIndex - 2].ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
            grid.Rows[lastIndex - 2].Cells[0].ColumnSpan = 2;

            grid.Rows[lastIndex - 1].ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
            grid.Rows[lastIndex - 1].Cells[0].ColumnSpan = 2;
            // Keeps each row whole on one page instead of splitting it across a page break.
            grid.AllowRowBreakAcrossPages = false;

            // Draws 10 points to the right and 10 points below the heading's bounds, on the page
            // the heading ended on.
            layoutResult = grid.Draw(layoutResult.Page, new PointF(10, layoutResult.Bounds.Bottom + 10));

            return layoutResult;
        }

        public PrintCommandBuilder ShowReceiptTemplate(IEnumerable<WpOrder> documents, IEnumerable<InventoryReportItemGroup> vanSalesItems, IEnumerable<InventoryReportItemGroup> vanStockItems,
            string currencySymbol, ISettingsService settings, PrintCommandBuilder builder)
        {
            // Uses the same filter as the PDF path, so both outputs list the same credit notes.
            List<WpOrder> creditNoteList = documents.Where(i => i.DocumentTypeSlug == "credit_note").Where(i => !WpOrderStatuses.InactiveStatusSlugs.Contains(i.StatusSlug)).ToList();

            builder.PrintLine()
                   .SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold)
                   .PrintLine("================= Return List ==================")
                   .SetStyles(ESCPOS_NET.Emitters.PrintStyle.None)
                   .PrintLine();

            // The width is the length of the longest credit note id plus one separating space,
            // with at least 12. It scans all documents, not only the filtered list, and skips ids
            // flagged by IsDocumentNumberContainsDup. For example, a longest id of 15 gives 16; no
            // ids gives max(0 + 1, 12) = 12.
            int totalColumnWidth = Math.Max(documents.Where(i => i.CreditNoteId != null && !StringUtil.IsDocumentNumberContainsDup(i.CreditNoteId)).Select(i => i.CreditNoteId.Length).DefaultIfEmpty(0).Max() + 1, ReceiptReturnDocNoColumnWidth);
            // The company column gets what is left of the 36, e.g. 36 - 16 = 20 or 36 - 12 = 24.
            int companyNameColumnWidth = ExcludeReturnAmountColumnWidth - totalColumnWidth;

            // header
            builder.PrintLine(AppResource.DocumentNumberShort.PadRight(totalColumnWidth).Substring(0, totalColumnWidth) +
                                    AppResource.CompanyName.PadRight(companyNameColumnWidth).Substring(0, companyNameColumnWidth) +
                                    AppResource.Amount.PadRight(ReceiptAmountColumnWidth).Substring(0, ReceiptAmountColumnWidth));

            decimal totalReceiptAmount = creditNoteList.Sum(i => i.DocumentTotal);
            // Formatted with N2 and prefixed by the currency symbol with no space, e.g.
            // "$1,234.50".
            string totalAmountStr = $"{currencySymbol}{string.Format("{0:N2}", totalReceiptAmount)}";

            if (creditNoteList.IsNullOrEmpty())
                builder.PrintLine(AppResource.Dash.PadRight(totalColumnWidth).Substring(0, totalColumnWidth) +
                                    AppResource.Dash.PadRight(companyNameColumnWidth).Substring(0, companyNameColumnWidth) +
                                    AppResource.Dash.PadRight(ReceiptAmountColumnWidth).Substring(0, ReceiptAmountColumnWidth));
            else
            {
                foreach (WpOrder item in creditNoteList.OrderBy(i => i.CreditNoteId))
                {
                    var companyName = string.IsNullOrEmpty(item.User.BillingAddress?.CompanyName) ? AppResource.Dash : item.User.BillingAddress?.CompanyName;
                    string documentTotalStr = $"{currencySymbol}{string.Format("{0:N2}", item.DocumentTotal)}";
                    // A name that fits is padded to the column. A name at or over the width is cut
                    // to width - 1 and followed by a space, so it never touches the amount. With
                    // width 24, a 30-character name prints 23 characters plus a space.
                    if (companyName.Length < companyNameColumnWidth)
                    {
                        // PadRight followed by Substring fixes each field to exactly its width.
                        // This also truncates an id or amount longer than its column, e.g. an
                        // amount string over 12 characters.
                        builder.PrintLine(item.CreditNoteId.PadRight(totalColumnWidth).Substring(0, totalColumnWidth) +
                                                 companyName.PadRight(companyNameColumnWidth).Substring(0, companyNameColumnWidth) +
                                                 documentTotalStr.PadRight(ReceiptAmountColumnWidth).Substring(0, ReceiptAmountColumnWidth));
                    }
                    else
                    {
                        builder.PrintLine(item.CreditNoteId.PadRight(totalColumnWidth).Substring(0, totalColumnWidth) +
                                                companyName.PadRight(companyNameColumnWidth - 1).Substring(0, companyNameColumnWidth - 1) + " ".PadRight(1).Substring(0, 1) +
                                                documentTotalStr.PadRight(ReceiptAmountColumnWidth).Substring(0, ReceiptAmountColumnWidth));
                    }
                }
            }

            // Summary rows print bold: the label in the 36-character span and the value in the
            // 12-character amount column. The style is reset afterwards so later output prints
            // normally.
            builder.SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold)
                   .PrintLine((AppResource.NumberOfReturn + ": ").PadRight(ExcludeReturnAmountColumnWidth).Substring(0, ExcludeReturnAmountColumnWidth) +
                              creditNoteList.Count().ToString().PadRight(ReceiptAmountColumnWidth).Substring(0, ReceiptAmountColumnWidth))
                   .PrintLine((AppResource.Total + ": ").PadRight(ExcludeReturnAmountColumnWidth).Substring(0, ExcludeReturnAmountColumnWidth) +
                              totalAmountStr.PadRight(ReceiptAmountColumnWidth).Substring(0, ReceiptAmountColumnWidth))
                   .SetStyles(ESCPOS_NET.Emitters.PrintStyle.None);

            return builder;
        }
    }
}
