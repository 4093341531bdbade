/*
 * Builds the payment collection summary section of a trip summary in two forms: a PDF grid and
 * fixed-width receipt lines. Both methods first keep only orders whose status slug is in the valid
 * payment list. They then group the orders by payment method name and sum the payment amount of
 * each group. Named methods are listed in key order, then any "Others" group, then a bold total
 * row. The PDF method draws below the layout result it is given and returns the new one, while the
 * receipt method appends to the builder it is given and returns it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.SharedLibrary.Utils;
using ESCPOS_NET.Emitters;
using Humanizer;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Grid;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.TripSummary
{
    public class PaymentSummaryMethod : ITripSummaryTemplateOutputMethod
    {
        private const int TotalReceiptColumnWidth = 48;
        /// <summary>
        /// Method and amount widths add up to 24 + 24 = 48, the same as TotalReceiptColumnWidth, so
        /// each method/amount row fills one receipt line.
        /// </summary>
        private const int ReceiptMethodColumnWidth = 24;
        private const int ReceiptAmountColumnWidth = 24;

        public string TripSummaryDocumentName { get { return AppResource.PaymentCollectionSummary; } }
        public int TripSummaryDocumentSequence { get { return 30; } }

        public Syncfusion.Pdf.Graphics.PdfLayoutResult ShowPDFTemplate(
            IEnumerable<global::Alvevo.Arclight.Base.Core.Models.WordPress.WpOrder> documents,
            IEnumerable<InventoryReportItemGroup> vanSalesItems,
            IEnumerable<InventoryReportItemGroup> vanStockItems,
            string currencySymbol,
            ISettingsService settings,
            Syncfusion.Pdf.Graphics.PdfLayoutResult layoutResult)
        {
            // Null or empty input skips filtering. ToList runs the Where once, so the emptiness
            // check, grouping and sum below all see the same filtered list.
            if (!documents.IsNullOrEmpty())
            {
                documents = documents.Where(i => WpOrderStatuses.ValidPaymentStatusSlugs.Contains(i.StatusSlug)).ToList();
            }

            // The heading is drawn below the incoming layout, and the layout it returns is what
            // places the grid underneath.
            layoutResult = PdfGenerationBuilderUtil.GenerateHeadingLayout(
                new List<string> { AppResource.PaymentCollectionSummary },
                true,
                true,
                20,
                layoutResult,
                null);

            // The two columns have no names, and the label row is added as ordinary data because
            // the grid's header row is cleared further down.
            var pct_data_source = new DataTable();
            pct_data_source.Columns.Add();
            pct_data_source.Columns.Add();
            pct_data_source.Rows.Add(
                AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Method).Transform(To.TitleCase),
                AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Amount).Transform(To.TitleCase));

            // When filtering leaves no valid orders, a single dash row takes the place of the
            // method rows.
            if (documents.IsNullOrEmpty())
            {
                pct_data_source.Rows.Add(
                    AppResource.Dash,
                    AppResource.Dash);
            }
            else
            {
                // Orders with a null method name, or a name equal to the Others text, fall into
                // one shared "Others" group.
                var groupedPaymentMethods = documents
                    .GroupBy(i => i.PaymentMethodName ?? AppResource.Others)
                    .OrderBy(o => o.Key);
                // The Others total is held back so it prints after all named methods whatever its
                // sort position. For example, the groups "Cash", Others and "Card" come out as
                // Card, Cash, Others.
                var otherPaymentMethodTotal = string.Empty;
                foreach (var paymentMethod in groupedPaymentMethods)
                {
                    var paymentMethodName = paymentMethod.Key;
                    var paymentTotal = paymentMethod.Sum(i => i.PaymentAmount);
                    if (paymentMethodName == AppResource.Others)
                    {
                        otherPaymentMethodTotal = paymentTotal.GetValueWithCurrency(currencySymbol);
                    }
                    else
                    {
                        pct_data_source.Rows.Add(
                            paymentMethodName,
                            paymentTotal.GetValueWithCurrency(currencySymbol));
                    }
                }
                // This is non-empty only if an Others group was found in the loop.
                if (!otherPaymentMethodTotal.IsNullOrEmpty())
                {
                    pct_data_source.Rows.Add(
                        AppResource.Others,
                        otherPaymentMethodTotal);
                }
            }

            // The total is taken over the same filtered orders, so it equals the sum of the rows
            // above. With no orders it is 0.
            var pct_total = documents.Sum(i => i.PaymentAmount);
            pct_data_source.Rows.Add(
                AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Total).Transform(To.TitleCase),
                pct_total.GetValueWithCurrency(currencySymbol));

            var pct_pdfGrid = new PdfGrid()
            {
                DataSource = pct_data_source,
                Style = PdfGenerationBuilderUtil.GridTableStyle,
            };
            // Clearing the headers stops the unnamed DataTable column names from printing, which
            // leaves row 0 (the labels) and the last row (the total) to be made bold.
            pct_pdfGrid.Headers.Clear();
            pct_pdfGrid.Rows[0].ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
            pct_pdfGrid.Rows.Last().ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
            // Each row is kept whole rather than split across a page break.
            pct_pdfGrid.AllowRowBreakAcrossPages = false;
            // The grid is drawn at x = 10, 10 points below the heading's bounds, on the heading's
            // page.
            layoutResult = pct_pdfGrid.Draw(layoutResult.Page, new PointF(10, layoutResult.Bounds.Bottom + 10));

            return layoutResult;
        }

        public PrintCommandBuilder ShowReceiptTemplate(
            IEnumerable<global::Alvevo.Arclight.Base.Core.Models.WordPress.WpOrder> documents,
            IEnumerable<InventoryReportItemGroup> vanSalesItems,
            IEnumerable<InventoryReportItemGroup> vanStockItems,
            string currencySymbol,
            ISettingsService settings,
            PrintCommandBuilder builder)
        {
            if (!documents.IsNullOrEmpty())
            {
                documents = documents.Where(i => WpOrderStatuses.ValidPaymentStatusSlugs.Contains(i.StatusSlug)).ToList();
            }

            // This banner is fixed English text, unlike the translated resource heading used in
            // the PDF.
            builder
                .PrintLine()
                .SetStyles(PrintStyle.Bold)
                .PrintLine("========== Payment Collection Summary ==========")
                .SetStyles(PrintStyle.None)
                .PrintLine();

            const int receiptMethodColumnWidth = PaymentSummaryMethod.ReceiptMethodColumnWidth;
            const int receiptAmountColumnWidth = PaymentSummaryMethod.ReceiptAmountColumnWidth;
            // PadRight followed by Substring fixes each cell at exactly 24 characters, padding
            // short text with spaces and cutting long text. For example, a 28-character method
            // name prints as its first 24 characters.
            builder.PrintLine(
                $"{AppResource.Method.PadRight(receiptMethodColumnWidth).Substring(0, receiptMethodColumnWidth)}" +
                $"{AppResource.Amount.PadRight(receiptAmountColumnWidth).Substring(0, receiptAmountColumnWidth)}");
            if (documents.IsNullOrEmpty())
            {
                builder.PrintLine(
                    $"{AppResource.Dash.PadRight(receiptMethodColumnWidth).Substring(0, receiptMethodColumnWidth)}" +
                    $"{AppResource.Dash.PadRight(receiptAmountColumnWidth).Substring(0, receiptAmountColumnWidth)}");
            }
            else
            {
                var groupedPaymentMethods = documents
                    .GroupBy(i => i.PaymentMethodName ?? AppResource.Others)
                    .OrderBy(o => o.Key);
                var otherPaymentMethodTotal = string.Empty;
                foreach (var paymentMethod in groupedPaymentMethods)
                {
                    var paymentMethodName = paymentMethod.Key;
                    var paymentTotal = paymentMethod.Sum(i => i.PaymentAmount);
                    if (paymentMethodName == AppResource.Others)
                    {
                        // N2 gives two decimals with group separators in the current culture. For
                        // example, 1234.5 with "$" becomes "$1,234.50".
                        otherPaymentMethodTotal = $"{currencySymbol}{paymentTotal:N2}";
                    }
                    else
                    {
                        var paymentTotalVal = $"{currencySymbol}{paymentTotal:N2}";
                        builder.PrintLine(
                            $"{paymentMethodName.PadRight(receiptMethodColumnWidth).Substring(0, receiptMethodColumnWidth)}" +
                            $"{paymentTotalVal.PadRight(receiptAmountColumnWidth).Substring(0, receiptAmountColumnWidth)}");
                    }
                }
                if (!otherPaymentMethodTotal.IsNullOrEmpty())
                {
                    builder.PrintLine(
                        $"{AppResource.Others.PadRight(receiptMethodColumnWidth).Substring(0, receiptMethodColumnWidth)}" +
                        $"{otherPaymentMethodTotal.PadRight(receiptAmountColumnWidth).Substring(0, receiptAmountColumnWidth)}");
                }
            }

            // An empty order list sums to 0, so the total line still prints.
            var pct_total = documents.Sum(i => i.PaymentAmount);
            var pct_totalVal = $"{currencySymbol}{pct_total:N2}";
            // ": " is added before padding, so only the first 22 characters of the Total label
            // fit. Bold is reset after this line so later receipt sections print in the normal
            // style.
            builder
                .SetStyles(PrintStyle.Bold)
                .PrintLine(
                    $"{(AppResource.Total + ": ").PadRight(receiptMethodColumnWidth).Substring(0, receiptMethodColumnWidth)}" +
                    $"{pct_totalVal.PadRight(receiptAmountColumnWidth).Substring(0, receiptAmountColumnWidth)}")
                .SetStyles(PrintStyle.None);

            return builder;
        }
    }
}
