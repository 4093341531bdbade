/*
 * Builds the van sales summary section of a trip summary in two forms: a table drawn onto a PDF
 * page, and fixed-width text lines for a receipt printer. Both methods keep only the orders whose
 * status slug is in the trip summary status list from the cloud settings. They then list each van
 * sales item with its quantity, base unit and amount, followed by a total row and separate rows
 * for prompt/cash orders (terms 0) and credit orders (terms above 0). The PDF method takes the
 * previous layout result and returns the new one, so sections can be chained down the page. The
 * receipt method appends to the given builder and returns it.
 */
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.SharedLibrary.Utils;
using Humanizer;
using Syncfusion.Pdf.Grid;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Alvevo.SharedLibrary.Utils.CurrencyUtil;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.TripSummary
{
    public class SalesSummaryMethod : ITripSummaryTemplateOutputMethod
    {
        /// <summary>
        /// Receipt widths in characters: each printed line is 48 characters. The other three are
        /// minimum widths for the amount, quantity and unit columns, and the product column gets
        /// whatever is left.
        /// </summary>
        private const int TotalReceiptColumnWidth = 48;
        private const int ReceiptAmountColumnWidth = 10;
        private const int ReceiptQuantityColumnWidth = 10;
        private const int ReceiptUOMColumnWidth = 10;

        public string TripSummaryDocumentName => AppResource.SalesSummary;

        public int TripSummaryDocumentSequence => 10;

        public Syncfusion.Pdf.Graphics.PdfLayoutResult ShowPDFTemplate(IEnumerable<WpOrder> documents, IEnumerable<InventoryReportItemGroup> vanSalesItems, IEnumerable<InventoryReportItemGroup> vanStockItems, string currencySymbol, ISettingsService settings, Syncfusion.Pdf.Graphics.PdfLayoutResult layoutResult)
        {
            // Orders whose status is not in this settings-driven list are dropped before any cash
            // or credit total is summed.
            var tripSummaryStatusList = WpOrderStatuses.GetTripSummaryOrderStatusList(settings.CloudSettings);
            var processedOrders = documents.Where(i => tripSummaryStatusList.Contains(i.StatusSlug)).ToList();

            // The heading is placed below the previous layout, and its result gives the page and
            // position for the grid drawn later.
            layoutResult = PdfGenerationBuilderUtil.GenerateHeadingLayout(new List<string>() { AppResource.VanSalesSummary }, true, true, 20, pdfLayoutResult: layoutResult);
            DataTable schemeInfo = new DataTable();

            // There are four unnamed columns. The header text goes in as the first data row, and
            // the grid's own header is cleared below, so row 0 serves as the header.
            schemeInfo.Columns.Add();
            schemeInfo.Columns.Add();
            schemeInfo.Columns.Add();
            schemeInfo.Columns.Add();
            schemeInfo.Rows.Add(AppResource.Product.TranslateToAmericanEnglishIfPossible().Transform(To.TitleCase), AppResource.Quantity.TranslateToAmericanEnglishIfPossible().Transform(To.TitleCase), "UOM".TranslateToAmericanEnglishIfPossible().Transform(To.TitleCase), AppResource.Amount.TranslateToAmericanEnglishIfPossible().Transform(To.TitleCase));
            // These totals are summed before the empty check, and an empty sequence gives 0, so
            // the total row shows 0 when there are no items.
            decimal vanSalesQuantity = vanSalesItems.Sum(i => i.TotalSalesQuantity);
            decimal vanSalesAmount = vanSalesItems.Sum(i => i.TotalSalesAmount);
            if (vanSalesItems.IsNullOrEmpty())
            {
                // With no van items, one row of dashes is shown in place of the item rows.
                schemeInfo.Rows.Add(AppResource.Dash, AppResource.Dash, AppResource.Dash, AppResource.Dash);
            } else
            {
                foreach (InventoryReportItemGroup item in vanSalesItems)
                {
                    schemeInfo.Rows.Add(item.ProductSkuName, item.TotalSalesQuantity, item.ProductBaseUom, item.TotalSalesAmount.GetValueWithCurrency(currencySymbol));
                }
            }
            schemeInfo.Rows.Add(AppResource.Total.TranslateToAmericanEnglishIfPossible().Transform(To.TitleCase), vanSalesQuantity, string.Empty, vanSalesAmount.GetValueWithCurrency(currencySymbol));

            // Each line item of a terms-0 order adds its tax-inclusive total after discount. The
            // credit row below sums a per-order total over orders with positive terms.
            var finalSales = processedOrders.Where(i => i.Terms == 0).SelectMany(l => l.LineItems).Sum(s => s.GetTaxInclusiveTotalAfterDiscount());
            schemeInfo.Rows.Add("Total Prompt/Cash Sales".TranslateToAmericanEnglishIfPossible().Transform(To.TitleCase), string.Empty, string.Empty, finalSales.GetValueWithCurrency(currencySymbol));
            var creditSales = processedOrders.Where(i => i.Terms > 0).Sum(s => s.GetLineItemsTotalWithTax());
            schemeInfo.Rows.Add(AppResource.TotalCreditSales.TranslateToAmericanEnglishIfPossible().Transform(To.TitleCase), string.Empty, string.Empty, creditSales.GetValueWithCurrency(currencySymbol));

            PdfGrid pdfGrid = new PdfGrid { DataSource = schemeInfo, Style = PdfGenerationBuilderUtil.GridTableStyle };
            pdfGrid.Headers.Clear();

            // Styling depends on the fixed row order: header first, then the item total, cash
            // sales and credit sales last. With 2 items there are 6 rows, so rows 3, 4 and 5 are
            // bolded. The last two rows span three columns, so their labels use the empty quantity
            // and unit cells.
            pdfGrid.Rows[0].ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
            var totalRow = pdfGrid.Rows.Count;
            pdfGrid.Rows[totalRow - 3].ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
            pdfGrid.Rows[totalRow - 2].ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
            pdfGrid.Rows[totalRow - 2].Cells[0].ColumnSpan = 3;
            pdfGrid.Rows[totalRow - 1].ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
            pdfGrid.Rows[totalRow - 1].Cells[0].ColumnSpan = 3;

            // Rows are kept whole on one page, and the grid starts 10 units below the bottom of
            // the heading at x = 10.
            pdfGrid.AllowRowBreakAcrossPages = false;
            layoutResult = pdfGrid.Draw(layoutResult.Page, new Syncfusion.Drawing.PointF(10, layoutResult.Bounds.Bottom + 10));

            return layoutResult;
        }

        public PrintCommandBuilder ShowReceiptTemplate(
            IEnumerable<WpOrder> documents, IEnumerable<InventoryReportItemGroup> vanSalesItems,
            IEnumerable<InventoryReportItemGroup> vanStockItems, 
            string currencySymbol, ISettingsService settings, PrintCommandBuilder builder)
        {
            builder.SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold).PrintLine("=============== Van Sales Summary ==============").SetStyles(ESCPOS_NET.Emitters.PrintStyle.None).PrintLine(null);

            var tripSummaryStatusList = WpOrderStatuses.GetTripSummaryOrderStatusList(settings.CloudSettings);
            var processedOrders = documents.Where(i => tripSummaryStatusList.Contains(i.StatusSlug)).ToList();
            // Cash and credit totals come from the orders, not from the van items. They need not
            // match the van item total.
            var finalSales = processedOrders?.Where(i => i.Terms == 0).Where(i => i.Terms == 0).SelectMany(l => l.LineItems).Sum(s => s.GetTaxInclusiveTotalAfterDiscount()) ?? decimal.Zero;
            var creditSales = processedOrders?.Where(i => i.Terms > 0).SelectMany(l => l.LineItems).Sum(s => s.GetTaxInclusiveTotalAfterDiscount()) ?? decimal.Zero;
            decimal vanSalesQuantity = vanSalesItems.Sum(i => i.TotalSalesQuantity);
            decimal vanSalesAmount = vanSalesItems.Sum(i => i.TotalSalesAmount);
            // Amounts are formatted once with N2 (two decimals with group separators), so the same
            // strings both size the amount column and get printed.
            var vanTotalAmount = $"{currencySymbol}{vanSalesAmount:N2}";
            var finalSalesAmount = $"{currencySymbol}{finalSales:N2}";
            var creditSalesAmount = $"{currencySymbol}{creditSales:N2}";
            // The amount column is the longest printed amount, totals included, plus 3 characters, but never narrower
            // than the minimum width. For example, $12,345.67 is 10 characters, giving 13.
            int a4Width = vanSalesItems.Select(i => $"{currencySymbol}{i.TotalSalesAmount:N2}".Length).Concat(new[] { vanTotalAmount.Length, finalSalesAmount.Length, creditSalesAmount.Length }).Max() + 3;
            a4Width = Math.Max(a4Width, ReceiptAmountColumnWidth);
            // The quantity column fits the longest quantity text plus one space. DefaultIfEmpty
            // keeps Max from throwing when there are no items. For example, 125.5 is 5 characters,
            // giving 6, which is then raised to the minimum of 10.
            int b3Width = vanSalesItems.Select(i => i.TotalSalesQuantity.ToString().Length).DefaultIfEmpty(0).Max() + 1;
            b3Width = Math.Max(b3Width, ReceiptQuantityColumnWidth);
            // The unit column is sized the same way as the quantity column, from the longest base
            // unit name.
            int b4Width = vanSalesItems.Select(i => i.ProductBaseUom.Length).DefaultIfEmpty(0).Max() + 1;
            b4Width = Math.Max(b4Width, ReceiptUOMColumnWidth);
            // The product column takes the rest of the 48 characters. With all three columns at
            // their minimum, that is 48 - 10 - 10 - 10 = 18.
            int c4Width = TotalReceiptColumnWidth - a4Width - b3Width - b4Width;

            // Each cell is padded and then cut to exactly its width so the columns line up. Longer
            // text is truncated: a 25-character product name in an 18-wide column keeps its first
            // 18 characters.
            builder.PrintLine(AppResource.Product.PadRight(c4Width).Substring(0, c4Width) + AppResource.Quantity.PadRight(b3Width).Substring(0, b3Width) + "UOM".PadRight(b4Width).Substring(0, b4Width) + AppResource.Amount.PadRight(a4Width).Substring(0, a4Width));
            if (vanSalesItems.IsNullOrEmpty())
            {
                builder.PrintLine(AppResource.Dash.PadRight(c4Width).Substring(0, c4Width) + AppResource.Dash.PadRight(b3Width).Substring(0, b3Width) + AppResource.Dash.PadRight(b3Width).Substring(0, b3Width) + AppResource.Dash.PadRight(a4Width).Substring(0, a4Width));
            }
            else
            {
                foreach (InventoryReportItemGroup item in vanSalesItems)
                {
                    string itemAmount = $"{currencySymbol}{item.TotalSalesAmount:N2}";
                    builder.PrintLine(item.ProductSkuName.PadRight(c4Width).Substring(0, c4Width) + item.TotalSalesQuantity.ToString().PadRight(b3Width).Substring(0, b3Width) + item.ProductBaseUom.ToString().PadRight(b4Width).Substring(0, b4Width) + itemAmount.PadRight(a4Width).Substring(0, a4Width));
                }
            }
            // Bold covers only the three total lines, and it is reset before returning so later
            // output prints normally.
            builder.SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold);
            // The total quantity spans both the quantity and unit columns, since the total row has
            // no unit.
            builder.PrintLine((AppResource.Total + ": ").PadRight(c4Width).Substring(0, c4Width) + vanSalesQuantity.ToString().PadRight(b3Width + b4Width).Substring(0, b3Width + b4Width) + vanTotalAmount.PadRight(a4Width).Substring(0, a4Width));
            // The label spans every column except the amount, so each total amount lines up under
            // the amount column.
            int labelWidth = c4Width + b3Width + b4Width;
            builder.PrintLine("Total Prompt/Cash Sales: ".PadRight(labelWidth).Substring(0, labelWidth) + finalSalesAmount.PadRight(a4Width).Substring(0, a4Width));
            builder.PrintLine("Total Credit Sales: ".PadRight(labelWidth).Substring(0, labelWidth) + creditSalesAmount.PadRight(a4Width).Substring(0, a4Width));
            builder.SetStyles(ESCPOS_NET.Emitters.PrintStyle.None);
            return builder;
        }
    }
}
