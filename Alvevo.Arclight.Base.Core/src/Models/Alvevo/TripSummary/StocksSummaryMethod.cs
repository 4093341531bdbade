/*
 * Renders the van stock summary section of a trip summary in two forms: a PDF table and
 * fixed-width text for an ESC/POS receipt printer. Both read per-product stock groups (open
 * balance, stock in, sales, returns, stock out and close balance). Both take the row label from
 * the product name or the SKU, as the cloud hardware setting chooses, and end with a totals row
 * summed over all items. The PDF also has a variance column. Each method takes the layout or print
 * builder left by earlier sections and returns it, so the next section continues after this one.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using ESCPOS_NET.Emitters;
using Humanizer;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using static Syncfusion.Pdf.Grid.PdfGrid;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.TripSummary
{
	public class StocksSummaryMethod : ITripSummaryTemplateOutputMethod
	{
		private const int TotalReceiptColumnWidth = 48;
		/// <summary>
		/// Receipt row layout: the product column is 16 characters, OPEN is 6, and each later
		/// column is 5, which makes 47 characters per row.
		/// </summary>
		private const int ReceiptStandardColumnWidth = 5;
		private const int ReceiptSKUColumnWidth = 16;

		/// <summary>
		/// This localized name is what the factory's name lookup compares against when it picks
		/// this template.
		/// </summary>
		public string TripSummaryDocumentName => AppResource.StocksSummary;

		public int TripSummaryDocumentSequence => 20;

		public PdfLayoutResult ShowPDFTemplate(IEnumerable<WpOrder> documents,
											   IEnumerable<InventoryReportItemGroup> vanSalesItems,
											   IEnumerable<InventoryReportItemGroup> vanStockItems,
											   string currencySymbol,
											   ISettingsService settings,
											   PdfLayoutResult layoutResult)
		{
			// Draws the section heading first, and keeps the returned layout so the table can be
			// placed below it.
			layoutResult = PdfGenerationBuilderUtil.GenerateHeadingLayout(
					new List<string> { AppResource.VanStocksSummary },
					toBoldText: true,
					smallerFontSize: true,
					boundValue: 20,
					pdfLayoutResult: layoutResult);

			// When true, the first column shows the product name. When false, it shows the SKU
			// name. The receipt output reads the same setting.
			var showProductName = settings.CloudSettings
												.Hardware
												.StockSummaryShowProductName;

			// Eight unnamed columns for the label and the seven figures. The header row below is
			// added as ordinary data so it can be styled as a row.
			DataTable stockTable = new DataTable();
			stockTable.Columns.Add();
			stockTable.Columns.Add();
			stockTable.Columns.Add();
			stockTable.Columns.Add();
			stockTable.Columns.Add();
			stockTable.Columns.Add();
			stockTable.Columns.Add();
			stockTable.Columns.Add();

			// Each label is translated when possible and then title-cased by Humanizer, so "stock
			// in" becomes "Stock In".
			stockTable.Rows.Add(AppResource.Brand.TranslateToAmericanEnglishIfPossible().Transform(To.TitleCase),
								AppResource.Open.TranslateToAmericanEnglishIfPossible().Transform(To.TitleCase),
								AppResource.StockIn.TranslateToAmericanEnglishIfPossible().Transform(To.TitleCase),
								AppResource.Sales.TranslateToAmericanEnglishIfPossible().Transform(To.TitleCase),
								AppResource.Return.TranslateToAmericanEnglishIfPossible().Transform(To.TitleCase),
								AppResource.Variance.TranslateToAmericanEnglishIfPossible().Transform(To.TitleCase),
								AppResource.StockOut.TranslateToAmericanEnglishIfPossible().Transform(To.TitleCase),
								AppResource.Close.TranslateToAmericanEnglishIfPossible().Transform(To.TitleCase));

			// The totals are summed before any rows are added. For an empty sequence each sum is
			// 0, so the totals row still prints zeros.
			decimal totalOpenQuantity = vanStockItems.Sum(i => i.OpenBalance);
			decimal totalStockInQuantity = vanStockItems.Sum(i => i.TotalStockInQuantity);
			decimal totalSalesQuantity = vanStockItems.Sum(i => i.TotalSalesQuantity);
			decimal totalReturnQuantity = vanStockItems.Sum(i => i.TotalReturnQuantity);
			decimal totalStockAdjustmentsVariance = vanStockItems.Sum(i => i.StockAdjustmentsVariance);
			decimal totalStockOutQuantity = vanStockItems.Sum(i => i.TotalStockOutQuantity);
			decimal totalCloseQuantity = vanStockItems.Sum(i => i.CloseBalance);

			// With no items, one row of dashes stands in for the item rows, so the table is never
			// just a header and totals.
			if (vanStockItems.IsNullOrEmpty())
			{
				stockTable.Rows.Add(AppResource.Dash,
									AppResource.Dash,
									AppResource.Dash,
									AppResource.Dash,
									AppResource.Dash,
									AppResource.Dash,
									AppResource.Dash,
									AppResource.Dash);
			}
			else
			{
				foreach (var item in vanStockItems)
				{
					// One row per stock group, in the order given, with the figures in the same
					// order as the header labels.
					stockTable.Rows.Add(showProductName ? item.ProductName : item.ProductSkuName,
										item.OpenBalance,
										item.TotalStockInQuantity,
										item.TotalSalesQuantity,
										item.TotalReturnQuantity,
										item.StockAdjustmentsVariance,
										item.TotalStockOutQuantity,
										item.CloseBalance);
				}
			}

			// The totals row is always added last, which is why the bold style below can target
			// Rows.Last().
			stockTable.Rows.Add(AppResource.Total.TranslateToAmericanEnglishIfPossible().Transform(To.TitleCase),
								totalOpenQuantity,
								totalStockInQuantity,
								totalSalesQuantity,
								totalReturnQuantity,
								totalStockAdjustmentsVariance,
								totalStockOutQuantity,
								totalCloseQuantity);

			// The grid takes its rows from the DataTable, so header, item and total rows appear in
			// the order they were added.
			PdfGrid stockGrid = new PdfGrid();            //Initialize pdf grid.
			stockGrid.DataSource = stockTable;            //assign data source.

			//Apply built in table style.
			stockGrid.Style = PdfGenerationBuilderUtil.GridTableStyle;

			stockGrid.Headers.Clear();                   //Clear default header.
			// The first column is widened for product or SKU labels; the other columns keep the
			// default widths.
			stockGrid.Columns[0].Width = 90f;             //Set width to the first column
			// Rows[0] is the label row added first, so it is styled bold as the header.
			stockGrid.Rows[0].ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);  //Apply style to first row - header content.
			stockGrid.Rows.Last().ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);   //Apply style to last row - total content.
			// Keeps every row whole on one page instead of splitting it at a page boundary.
			stockGrid.AllowRowBreakAcrossPages = false;
			// Draws on the page of the previous layout, 10 points from the left and 10 points
			// below its bottom. The returned layout tells the next section where this table ended.
			layoutResult = stockGrid.Draw(
				page: layoutResult.Page,
				location: new PointF(10f, layoutResult.Bounds.Bottom + 10f));

			return layoutResult;
		}

		/// <summary>
		/// Writes the same stock figures as ShowPDFTemplate, but without the variance column, as
		/// fixed-width text lines on the receipt builder. It returns that builder for the next
		/// section.
		/// </summary>
		public PrintCommandBuilder ShowReceiptTemplate(IEnumerable<WpOrder> documents,
													   IEnumerable<InventoryReportItemGroup> vanSalesItems,
													   IEnumerable<InventoryReportItemGroup> vanStockItems,
													   string currencySymbol,
													   ISettingsService settings,
													   PrintCommandBuilder builder)
		{
			// Prints a blank line, then the banner in font B, then resets to normal style and
			// prints another blank line before the column header.
			builder
				.PrintLine()
				.SetStyles(PrintStyle.FontB)
				.PrintLine($"=============== Van Stock Summary ==============")
				.SetStyles(PrintStyle.None)
				.PrintLine();

			int standardColumnWidth = ReceiptStandardColumnWidth;
			var showProductName = settings.CloudSettings
												.Hardware
												.StockSummaryShowProductName;
			int skuColumnWidth = ReceiptSKUColumnWidth;

			// Each label is padded, then cut to its column width, so every column starts at a
			// fixed offset. "PRODUCT" fills 16 characters and "OPEN" fills 6.
			builder.PrintLine("PRODUCT".PadRight(skuColumnWidth).Substring(0, skuColumnWidth) +
									   "OPEN".PadRight(standardColumnWidth + 1).Substring(0, standardColumnWidth + 1) +
									   "S-IN".PadRight(standardColumnWidth).Substring(0, standardColumnWidth) +
									   "SALE".PadRight(standardColumnWidth).Substring(0, standardColumnWidth) +
									   "RET".PadRight(standardColumnWidth).Substring(0, standardColumnWidth) +
									   "SOUT".PadRight(standardColumnWidth).Substring(0, standardColumnWidth) +
									   "CLOSE".PadRight(standardColumnWidth).Substring(0, standardColumnWidth));

			// Same totals as the PDF except variance, which the receipt does not print. Each total
			// is 0 when there are no items.
			decimal totalOpenQuantity = vanStockItems.Sum(i => i.OpenBalance);
			decimal totalStockInQuantity = vanStockItems.Sum(i => i.TotalStockInQuantity);
			decimal totalSalesQuantity = vanStockItems.Sum(i => i.TotalSalesQuantity);
			decimal totalReturnQuantity = vanStockItems.Sum(i => i.TotalReturnQuantity);
			decimal totalStockOutQuantity = vanStockItems.Sum(i => i.TotalStockOutQuantity);
			decimal totalCloseQuantity = vanStockItems.Sum(i => i.CloseBalance);

			// With no items, a single row of dashes is printed, each dash padded to its column
			// width.
			if (vanStockItems.IsNullOrEmpty())
			{
				builder.PrintLine($"{AppResource.Dash.PadRight(skuColumnWidth).Substring(0, skuColumnWidth)}" +
						$"{AppResource.Dash.PadRight(standardColumnWidth + 1).Substring(0, standardColumnWidth + 1)}" +
						$"{AppResource.Dash.PadRight(standardColumnWidth).Substring(0, standardColumnWidth)}" +
						$"{AppResource.Dash.PadRight(standardColumnWidth).Substring(0, standardColumnWidth)}" +
						$"{AppResource.Dash.PadRight(standardColumnWidth).Substring(0, standardColumnWidth)}" +
						$"{AppResource.Dash.PadRight(standardColumnWidth).Substring(0, standardColumnWidth)}" +
						$"{AppResource.Dash.PadRight(standardColumnWidth).Substring(0, standardColumnWidth)}");
			}
			else
			{
				foreach (var item in vanStockItems)
				{
					// Pads or cuts the label to 16 characters. A 20-character SKU keeps only its
					// first 16 characters.
					var productName = showProductName ? (item.ProductName ?? "").PadRight(skuColumnWidth)
																	   .Substring(0, skuColumnWidth) : item.ProductSkuName
																										   .PadRight(skuColumnWidth)
																										   .Substring(0,
																													  skuColumnWidth);
					// In name mode, the full product name prints on its own line without being
					// cut. The figures follow on the next line, indented by 16 spaces so they stay
					// under their headers.
					if (showProductName)
					{
						// Print product name on top if showing product name
						builder.PrintLine($"{item.ProductName ?? ""}");

						// Print item remaining quantities at next line
						builder.PrintLine($"{string.Empty.PadRight(skuColumnWidth)}" +
										  $"{item.OpenBalance.ToString().PadRight(standardColumnWidth + 1).Substring(0, standardColumnWidth + 1)}" +
										  $"{item.TotalStockInQuantity.ToString().PadRight(standardColumnWidth).Substring(0, standardColumnWidth)}" +
										  $"{item.TotalSalesQuantity.ToString().PadRight(standardColumnWidth).Substring(0, standardColumnWidth)}" +
										  $"{item.TotalReturnQuantity.ToString().PadRight(standardColumnWidth).Substring(0, standardColumnWidth)}" +
										  $"{item.TotalStockOutQuantity.ToString().PadRight(standardColumnWidth).Substring(0, standardColumnWidth)}" +
										  $"{item.CloseBalance.ToString().PadRight(standardColumnWidth).Substring(0, standardColumnWidth)}");
					}
					else
					{
						// Figures longer than their column are cut. In a 5-character column, a
						// sales value of 1234.5 prints as "1234.". A value that fills its column
						// leaves no space before the next one.
						builder.PrintLine($"{productName}" +
										$"{item.OpenBalance.ToString().PadRight(standardColumnWidth + 1).Substring(0, standardColumnWidth + 1)}" +
										$"{item.TotalStockInQuantity.ToString().PadRight(standardColumnWidth).Substring(0, standardColumnWidth)}" +
										$"{item.TotalSalesQuantity.ToString().PadRight(standardColumnWidth).Substring(0, standardColumnWidth)}" +
										$"{item.TotalReturnQuantity.ToString().PadRight(standardColumnWidth).Substring(0, standardColumnWidth)}" +
										$"{item.TotalStockOutQuantity.ToString().PadRight(standardColumnWidth).Substring(0, standardColumnWidth)}" +
										$"{item.CloseBalance.ToString().PadRight(standardColumnWidth).Substring(0, standardColumnWidth)}");
					}
				}
			}

			// The totals row prints in font B, with "Total: " padded into the 16-character product
			// column and each total cut to its column width like the item rows.
			builder.SetStyles(PrintStyle.FontB)
				   .PrintLine($"{(AppResource.Total + ": ").PadRight(skuColumnWidth).Substring(0, skuColumnWidth)}" +
							  $"{totalOpenQuantity.ToString().PadRight(standardColumnWidth + 1).Substring(0, standardColumnWidth + 1)}" +
							  $"{totalStockInQuantity.ToString().PadRight(standardColumnWidth).Substring(0, standardColumnWidth)}" +
							  $"{totalSalesQuantity.ToString().PadRight(standardColumnWidth).Substring(0, standardColumnWidth)}" +
							  $"{totalReturnQuantity.ToString().PadRight(standardColumnWidth).Substring(0, standardColumnWidth)}" +
							  $"{totalStockOutQuantity.ToString().PadRight(standardColumnWidth).Substring(0, standardColumnWidth)}" +
							  $"{totalCloseQuantity.ToString().PadRight(standardColumnWidth).Substring(0, standardColumnWidth)}");

			// Resets the style so that later sections on the same builder print in the normal
			// font.
			builder.SetStyles(PrintStyle.None);

			return builder;
		}
	}
}
