/*
 * Builds Syncfusion PDF layout blocks (heading lists, label/value lists, order and payment tables,
 * and a page-top image) and draws each one onto a page. Each Generate method fills or takes a
 * DataTable, binds it to a PdfGrid, and applies shared static styles, choosing a Chinese variant
 * per cell when its text holds CJK characters. Each then draws either at the top of a given
 * document's first page or a set gap below a prior PdfLayoutResult. It returns the new result, so
 * calls can be chained down the page. The dynamic payment table instead works from smaller copies
 * of the shared styles, sized by its column count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Linq;
using System.Reflection;
using FFImageLoading;
using FFImageLoading.Cache;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using Syncfusion.Drawing;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.Utils
{
    public static class PdfGenerationBuilderUtil
    {
        /// <summary>
        /// The first Chinese font field below reads this embedded font resource stream; the other
        /// Chinese font fields each open their own copy of the resource.
        /// </summary>
        public static readonly Stream ChineseFontStream = OpenChineseFontStream();

        #region == Constants ==
        /// <summary>
        /// Widths in PDF points set by GenerateOrderTableLayout: large for the product name, small
        /// for price, discount and total, extra small for the sequence number; other columns keep
        /// the grid's automatic width.
        /// </summary>
        private const float LargeColumnWidth = 130f;
        private const float SmallColumnWidth = 60f;
        private const float ExtraSmallColumnWidth = 30f;

        /// <summary>
        /// Header texts matched against DataTable column names; a name that is not found gives
        /// index -1 and leaves that column's width alone, so these must equal the caller's column
        /// names exactly.
        /// </summary>
        private const string OrderPdfColumnSequence = "No.";
        private const string OrderPdfColumnSku = "Code";
        private const string OrderPdfColumnProductName = "Product";
        private const string OrderPdfColumnRemarkName = "Remark";
        private const string OrderPdfColumnQuantity = "Quantity";
        private const string OrderPdfColumnCountQuantity = "Count Quantity";
        private const string OrderPdfColumnUnitPrice = "Unit Price";
        private const string OrderPdfColumnDiscount = "Discount";
        private const string OrderPdfColumnTotal = "Total";
        #endregion This region holds constant values for the PDF builder util

        #region == Fonts ==
        /// <summary>
        /// Standard Times Roman fonts cover Latin text only. Each has a Chinese counterpart built
        /// from the embedded TrueType font at the same size and style, used when a cell's text
        /// needs CJK glyphs.
        /// </summary>
        public static readonly PdfFont BoldTitleFont = new PdfStandardFont(PdfFontFamily.TimesRoman, 14f, PdfFontStyle.Bold);
        private static readonly PdfTrueTypeFont BoldTitleChineseFont = new PdfTrueTypeFont(ChineseFontStream, 14f, PdfFontStyle.Bold);
        public static readonly PdfFont NoBoldTitleFont = new PdfStandardFont(PdfFontFamily.TimesRoman, 14f);
        private static readonly PdfFont NoBoldTitleChineseFont = new PdfTrueTypeFont(OpenChineseFontStream(), 14f);
        public static readonly PdfFont BoldFont = new PdfStandardFont(PdfFontFamily.TimesRoman, 10f, PdfFontStyle.Bold);
        private static readonly PdfTrueTypeFont BoldChineseFont = new PdfTrueTypeFont(OpenChineseFontStream(), 10f, PdfFontStyle.Bold);
        public static readonly PdfFont StandardFont = new PdfStandardFont(PdfFontFamily.TimesRoman, 10f);
        #endregion This region holds font related objects or constants

        #region == Brushes / Pens / Colors / Borders ==
        public static readonly PdfBrush BlackBrush = new PdfSolidBrush(Color.FromArgb(255, 0, 0, 0));
        #endregion

        #region == Regex Patterns ==
        /// <summary>
        /// Matches one character from the CJK Unified Ideographs block; IsChinese applies it
        /// character by character, so kana or Hangul alone do not match.
        /// </summary>
        public static readonly Regex CJKCharRegex = new Regex(@"\p{IsCJKUnifiedIdeographs}");
        #endregion This region holds regular expression patterns

        #region == CellStyles ==
        /// <summary>
        /// Shared 10-point Chinese font behind the no-border and standard Chinese cell styles;
        /// InitializePdfFontSize reads its size to build a scaled-down copy.
        /// </summary>
        public static readonly PdfTrueTypeFont ChineseStandardFont = new PdfTrueTypeFont(OpenChineseFontStream(), 10f);

        public static readonly PdfTrueTypeFont ChineseStandardSmallFont = new PdfTrueTypeFont(OpenChineseFontStream(), 10f);

        /// <summary>
        /// Heading cell styles hide every border with transparent pens so headings read as plain
        /// text; GenerateHeadingLayout picks among eight of these styles by its bold and size flags
        /// and by the cell's content.
        /// </summary>
        public static readonly PdfGridCellStyle BoldTitleHeaderCellStyle = new PdfGridCellStyle
        {
            Font = BoldTitleFont,
            Borders = new PdfBorders
            {
                All = PdfPens.Transparent
            },
        };

        private static readonly PdfGridCellStyle BoldTitleHeaderChineseCellStyle = new PdfGridCellStyle
        {
            Font = BoldTitleChineseFont,
            Borders = new PdfBorders
            {
                All = PdfPens.Transparent
            },
        };

        public static readonly PdfGridCellStyle NoBoldTitleHeaderCellStyle = new PdfGridCellStyle
        {
            Font = NoBoldTitleFont,
            Borders = new PdfBorders
            {
                All = PdfPens.Transparent
            },
        };

        private static PdfGridCellStyle NoBoldTitleHeaderChineseCellStyle = new PdfGridCellStyle
        {
            Font = NoBoldTitleChineseFont,
            Borders = new PdfBorders
            {
                All = PdfPens.Transparent
            },
        };

        /// <summary>
        /// Base table style: 10-point Times Roman with 5 points of padding on each side;
        /// InitializePdfFontSize keeps this padding and reduces the size.
        /// </summary>
        public static readonly PdfGridStyle GridTableStyle
            = new PdfGridStyle
            {
                Font = StandardFont,
                CellPadding = new PdfPaddings(5, 5, 5, 5)
            };

        /// <summary>
        /// Also used as the value-cell style in GenerateDetailsLayout, while NoBorderBoldCellStyle
        /// styles the label cells.
        /// </summary>
        public static readonly PdfGridCellStyle NoBorderCellStyle
            = new PdfGridCellStyle
            {
                Font = StandardFont,
                Borders = new PdfBorders
                {
                    All = PdfPens.Transparent
                }
            };

        public static readonly PdfGridCellStyle NoBorderChineseCellStyle = new PdfGridCellStyle
        {
            Font = ChineseStandardFont,
            Borders = new PdfBorders
            {
                All = PdfPens.Transparent
            }
        };

        public static readonly PdfGridCellStyle NoBorderBoldCellStyle = new PdfGridCellStyle
        {
            Font = BoldFont,
            Borders = new PdfBorders
            {
                All = PdfPens.Transparent
            }
        };

        public static readonly PdfGridCellStyle NoBorderBoldChineseCellStyle = new PdfGridCellStyle
        {
            Font = BoldChineseFont,
            Borders = new PdfBorders
            {
                All = PdfPens.Transparent
            }
        };

        /// <summary>
        /// Bold table styles keep the grid's default borders, unlike the NoBorder styles;
        /// BoldCellStyle marks label rows whose second cell is empty.
        /// </summary>
        public static readonly PdfGridCellStyle BoldCellStyle = new PdfGridCellStyle
        {
            Font = BoldFont,
        };

        public static readonly PdfGridCellStyle StandardChineseCellStyle = new PdfGridCellStyle
        {
            Font = ChineseStandardFont
        };

        public static readonly PdfGridRowStyle BoldRowStyle = new PdfGridRowStyle
        {
            Font = BoldFont
        };
        #endregion

        /// <summary>
        /// Rules for shrinking table fonts by column count. GetDecreaseFontSize sorts them by
        /// Priority, then TargetColumnCount, both descending, and takes the first match, so with
        /// equal priorities the largest threshold wins: 11 columns gives 8, 10 gives 7, 9 gives 5,
        /// 6 to 8 give 4, and fewer than 6 give 0.
        /// </summary>
        public static readonly IList<PdfFontSizeVariationModel> PdfFontSizeModel = new List<PdfFontSizeVariationModel>
        {
            new PdfFontSizeVariationModel
            {
                Priority = 0,
                ComparisonOperatorType = ComparisonOperatorType.GreaterThanOrEqual,
                TargetColumnCount = 6,
                DecreaseFontSizeBy = 4
            },
            new PdfFontSizeVariationModel
            {
                Priority = 0,
                ComparisonOperatorType = ComparisonOperatorType.GreaterThan,
                TargetColumnCount = 8,
                DecreaseFontSizeBy = 5
            },
            new PdfFontSizeVariationModel
            {
                Priority = 0,
                ComparisonOperatorType = ComparisonOperatorType.GreaterThan,
                TargetColumnCount = 9,
                DecreaseFontSizeBy = 7
            },
            new PdfFontSizeVariationModel()
            {
                Priority = 0,
                ComparisonOperatorType = ComparisonOperatorType.GreaterThan,
                TargetColumnCount = 10,
                DecreaseFontSizeBy = 8
            }
        };

        /// <summary>
        /// Draws a one-column list of titles as borderless rows. The flag pair selects 14-point
        /// bold, 14-point regular, 10-point bold or 10-point regular, each in its Chinese variant
        /// when IsContainingUnicode returns true for the cell text.
        /// </summary>
        public static PdfLayoutResult GenerateHeadingLayout(IList<string> titles, bool toBoldText = true,
            bool smallerFontSize = false, int boundValue = 20, PdfLayoutResult pdfLayoutResult = null, PdfDocument document = null)
        {

            DataTable headingTable = new DataTable();
            // A single unnamed column; each title becomes one row.
            headingTable.Columns.Add();

            foreach (var title in titles)
            {
                headingTable.Rows.Add(title);
            }
            PdfGrid headingLayout = new PdfGrid();

            headingLayout.DataSource = headingTable;
            // Removes the header row that binding creates from the column name, so only the titles
            // are drawn and grid row indexes match DataTable row indexes.
            headingLayout.Headers.Clear();

            for (int rowIndex = 0; rowIndex < headingTable.Rows.Count; rowIndex++)
            {

                var currentHeadingCell = headingLayout.Rows[rowIndex].Cells[0];
                var isChineseFields = string.Format("{0}", currentHeadingCell.Value).IsContainingUnicode();
                if (toBoldText && !smallerFontSize)
                {
                    currentHeadingCell.Style = isChineseFields == true ? BoldTitleHeaderChineseCellStyle : BoldTitleHeaderCellStyle;
                }
                else if (!toBoldText && !smallerFontSize)
                {
                    currentHeadingCell.Style = isChineseFields == true ? NoBoldTitleHeaderChineseCellStyle : NoBoldTitleHeaderCellStyle;
                }
                else if (toBoldText && smallerFontSize)
                {
                    currentHeadingCell.Style = isChineseFields == true ? NoBorderBoldChineseCellStyle : NoBorderBoldCellStyle;
                }
                else if (!toBoldText && smallerFontSize)
                {
                    currentHeadingCell.Style = isChineseFields == true ? NoBorderChineseCellStyle : NoBorderCellStyle;
                }
            }

            // Keeps each heading row whole on one page rather than splitting it across a page
            // break.
            headingLayout.AllowRowBreakAcrossPages = false;
            // With no document, drawing continues on the previous result's page, boundValue points
            // below its bottom and 10 points from the left, so pdfLayoutResult must then be
            // non-null; with a document, it starts at the top of its first page.
            if (document == null)
            {
                return headingLayout.Draw(pdfLayoutResult.Page,
                    new PointF(10, pdfLayoutResult.Bounds.Bottom + boundValue));
            }
            else
            {
                return headingLayout.Draw(document.Pages[0],
                    new PointF(10, 0));
            }
        }

        /// <summary>
        /// Draws label/value pairs in a two-column borderless table: the first cell is bold and
        /// fixed to firstColumnWidth points, the second is regular. An array with more than two
        /// items makes DataRowCollection.Add throw.
        /// </summary>
        public static PdfLayoutResult GenerateDetailsLayout(IList<object[]> titles, int boundValue = 20, int firstColumnWidth = 100, PdfLayoutResult pdfLayoutResult = null, PdfDocument document = null)
        {

            DataTable detailsTable = new DataTable();
            detailsTable.Columns.Add();
            detailsTable.Columns.Add();

            foreach (object[] title in titles)
            {
                // Each array supplies one row's values in column order; a one-item array leaves
                // the second cell empty.
                detailsTable.Rows.Add(title);
            }

            var detailsLayout = new PdfGrid
            {
                DataSource = detailsTable
            };
            detailsLayout.Headers.Clear();
            detailsLayout.Columns[0].Width = firstColumnWidth;
            for (int index = 0; index < detailsTable.Rows.Count; index++)
            {
                detailsLayout.Rows[index].Cells[0].Style = NoBorderBoldCellStyle;
                detailsLayout.Rows[index].Cells[1].Style = NoBorderCellStyle;
            }

            detailsLayout.AllowRowBreakAcrossPages = false;
            // Placement follows the same rule as GenerateHeadingLayout.
            if (document == null)
            {
                return detailsLayout.Draw(pdfLayoutResult.Page,
                    new PointF(10, pdfLayoutResult.Bounds.Bottom + boundValue));
            }
            else
            {
                return detailsLayout.Draw(document.Pages[0],
                    new PointF(10, 0));
            }

        }

        /// <summary>
        /// True when any character falls in the CJK Unified Ideographs block; an empty string gives
        /// false.
        /// </summary>
        private static bool IsChinese(string text)
        {
            return text.Any(z => CJKCharRegex.IsMatch(z.ToString()));
        }

        /// <summary>
        /// Loads the image at imageUrl through FFImageLoading with caching, downsampling and bitmap
        /// optimizations, converts it to a PNG stream, and installs it as the document's top page
        /// template. A null or empty URL does nothing. Any exception while loading or drawing is
        /// caught, and the PDF is then built without the header.
        /// </summary>
        public static async Task BuildCompanyImageHeaderAsync(IImageService imageService, PdfDocument doc, PdfPage page, string imageUrl)
        {
            try
            {
                if (!string.IsNullOrEmpty(imageUrl))
                {
                    var cacheStream = await imageService.LoadUrl(imageUrl).WithCache(CacheType.All).DownSample().BitmapOptimizations(true).AsPNGStreamAsync();
                    PdfImage header = PdfImage.FromStream(cacheStream);
                    float pdfImageWidth = header.Width;
                    float pdfImageHeight = header.Height;
                    //Creates the page template to draw the header image
                    var clientSize = page.GetClientSize();
                    // An image wider than the page's client area is scaled to that width with its
                    // aspect ratio kept: 1000x200 on a 500-point area becomes 500x100. Narrower
                    // images keep their own size.
                    if (pdfImageWidth > clientSize.Width)
                    {
                        var diff = pdfImageHeight / pdfImageWidth;
                        pdfImageWidth = clientSize.Width;
                        pdfImageHeight = clientSize.Width * diff;
                    }
                    // Template height adds 10 points under the image as a gap before page content;
                    // its width is the full client width.
                    var pdfPageTemplateElement = new PdfPageTemplateElement(clientSize.Width, pdfImageHeight + 10);
                    //Draws the image to the header
                    pdfPageTemplateElement.Graphics.DrawImage(header, 0, 0, pdfImageWidth, pdfImageHeight);

                    // Setting the document template's top element places the image in the top area
                    // of the pages that use the document template.
                    doc.Template.Top = pdfPageTemplateElement;
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Builds the table through GenerateGridTable, sets the widths of known columns found by
        /// header name, and draws it using the same placement rule as the other layouts. Grid
        /// columns follow the DataTable's column order, so a DataTable index is also the grid
        /// column index.
        /// </summary>
        public static PdfLayoutResult GenerateOrderTableLayout(DataTable dataTable, int boundValue = 20, PdfLayoutResult pdfLayoutResult = null,
            PdfDocument document = null, int columnSpan = 2, bool boldTextForColumnSpanContents = false)
        {
            //Generates grid table for the given table.
            var gridTable = GenerateGridTable(dataTable, columnSpan, boldTextForColumnSpanContents);
            //Change the width of the grid column base on the column name
            //For SEQUENCE
            var sequeceIndex = dataTable.Columns.IndexOf(OrderPdfColumnSequence);
            if (sequeceIndex != -1)
            {
                gridTable.Columns[sequeceIndex].Width = ExtraSmallColumnWidth;
            }
            var productNameIndex = dataTable.Columns.IndexOf(OrderPdfColumnProductName);
            if (productNameIndex != -1)
            {
                gridTable.Columns[productNameIndex].Width = LargeColumnWidth;
            }
            var unitPriceIndex = dataTable.Columns.IndexOf(OrderPdfColumnUnitPrice);
            var discountIndex = dataTable.Columns.IndexOf(OrderPdfColumnDiscount);
            var totalIndex = dataTable.Columns.IndexOf(OrderPdfColumnTotal);
            if (unitPriceIndex != -1)
            {
                gridTable.Columns[unitPriceIndex].Width = SmallColumnWidth;
            }
            if (discountIndex != -1)
            {
                gridTable.Columns[discountIndex].Width = SmallColumnWidth;
            }
            if (totalIndex != -1)
            {
                gridTable.Columns[totalIndex].Width = SmallColumnWidth;
            }
            if (document == null)
            {
                return gridTable.Draw(pdfLayoutResult.Page, new PointF(10, pdfLayoutResult.Bounds.Bottom + boundValue));
            }
            else
            {
                return gridTable.Draw(document.Pages[0],
                    new PointF(10, 0));
            }
        }
        /// <summary>
        /// Same placement as GenerateOrderTableLayout but with no fixed widths; isGridTableDynamic
        /// selects the variant that shrinks fonts for wide tables and sizes label-row spans from
        /// their empty cells.
        /// </summary>
        public static PdfLayoutResult GeneratePaymentOrderTableLayout(DataTable dataTable, int boundValue = 20, PdfLayoutResult pdfLayoutResult = null,
          PdfDocument document = null, int columnSpan = 2, bool boldTextForColumnSpanContents = false, bool isGridTableDynamic = false)
        {
            //Generates grid table for the given table.
            var gridTable = isGridTableDynamic ? GenerateDynamicGridTable(dataTable, columnSpan, boldTextForColumnSpanContents) : GenerateGridTable(dataTable, columnSpan, boldTextForColumnSpanContents);
            if (document == null)
            {
                return gridTable.Draw(pdfLayoutResult.Page, new PointF(10, pdfLayoutResult.Bounds.Bottom + boundValue));
            }
            else
            {
                return gridTable.Draw(document.Pages[0],
                    new PointF(10, 0));
            }
        }


        #region == Private methods ==
        /// <summary>
        /// Opens a new stream over the embedded font resource on each call, so every font object
        /// reads its own stream; GetManifestResourceStream returns null when the name is not found
        /// in App's assembly.
        /// </summary>
        private static Stream OpenChineseFontStream()
        {
            return typeof(App).GetTypeInfo().Assembly
                .GetManifestResourceStream("Alvevo.Arclight.Base.Core.Resources.Fonts.Jhenghei.ttf");
        }

        /// <summary>
        /// Binds the DataTable, applies the base style and a bold header row, then treats each row
        /// whose second cell is empty as a label row: its first cell spans columnSpan columns and
        /// is bolded, as the whole row or as just that cell. The table needs at least two columns.
        /// </summary>
        private static PdfGrid GenerateGridTable(DataTable dataTable, int columnSpan = 2, bool boldTextForColumnSpanContents = false)
        {
            //Create a PDF grid
            var pdfGrid = new PdfGrid();
            pdfGrid.DataSource = dataTable;
            pdfGrid.Style = GridTableStyle;
            //Apply the header row style.
            pdfGrid.Headers.ApplyStyle(BoldRowStyle);

            for (int rowIndex = 0; rowIndex < pdfGrid.Rows.Count; rowIndex++)
            {
                //Check the cell value has remark text or not.
                if (string.IsNullOrEmpty((pdfGrid.Rows[rowIndex].Cells[1].Value).ToString()))
                {
                    //Cell span value updating based on the condition
                    pdfGrid.Rows[rowIndex].Cells[0].ColumnSpan = columnSpan;
                    if (boldTextForColumnSpanContents)
                    {
                        pdfGrid.Rows[rowIndex].Style = BoldCellStyle; //Set the bold text style.
                    }
                    else
                    {
                        pdfGrid.Rows[rowIndex].Cells[0].Style = BoldCellStyle; //Set the bold text style.
                    }
                }
                // Runs after the bold step, so a cell with CJK text gets the Chinese style in
                // place of any cell style set just above.
                foreach (var cell in pdfGrid.Rows[rowIndex].Cells)
                {
                    if (cell.Value is string && IsChinese(cell.Value.ToString()))
                    {
                        cell.Style = StandardChineseCellStyle;
                    }
                }
            }

            //Keeps each row on a single page.
            pdfGrid.AllowRowBreakAcrossPages = false;
            return pdfGrid;
        }
        /// <summary>
        /// Like GenerateGridTable, but its styles are resized for the table's column count, remark
        /// rows get special spans, and label-row spans are counted from the row's empty cells.
        /// </summary>
        private static PdfGrid GenerateDynamicGridTable(DataTable dataTable, int columnSpan = 2, bool boldTextForColumnSpanContents = false)
        {
            // Local copies start as the shared styles; InitializePdfFontSize returns new style
            // objects, so the static styles are left as they are.
            var gridTableStyle = GridTableStyle;
            var boldRowStyle = BoldRowStyle;
            var boldCellStyle = BoldCellStyle;
            var standardChineseCellStyle = StandardChineseCellStyle;
            //Create a PDF grid
            var dataTableGridLayout = new PdfGrid();
            dataTableGridLayout.DataSource = dataTable;
            (gridTableStyle, boldRowStyle, boldCellStyle, standardChineseCellStyle)
                = InitializePdfFontSize(dataTableGridLayout, gridTableStyle, boldRowStyle, boldCellStyle, standardChineseCellStyle);
            dataTableGridLayout.Style = gridTableStyle;
            //Apply the header row style.
            dataTableGridLayout.Headers.ApplyStyle(boldRowStyle);

            for (int rowIndex = 0; rowIndex < dataTableGridLayout.Rows.Count; rowIndex++)
            {
                // A row whose first cell contains the localized remark text gets a first cell
                // spanning one column and a second cell spanning the rest.
                InitializeColumnSpan(dataTableGridLayout, dataTableGridLayout.Rows[rowIndex], columnSpan);
                //Check the cell value has remark text or not.
                if (string.IsNullOrEmpty((dataTableGridLayout.Rows[rowIndex].Cells[1].Value).ToString()))
                {
                    // The span is one plus the number of empty cells in the row, the first cell
                    // included: cells "Subtotal", "", "", "12.00" make the first cell span 3
                    // columns.
                    columnSpan = 1;
                    for (int columnIndex = 0; columnIndex < dataTableGridLayout.Rows[rowIndex].Cells.Count; columnIndex++)
                    {
                        //Check the cell value has empty text or not.
                        if (string.IsNullOrEmpty((dataTableGridLayout.Rows[rowIndex].Cells[columnIndex].Value).ToString()))
                        {
                            columnSpan++;
                        }
                    }
                    //Cell span value updating based on the condition
                    dataTableGridLayout.Rows[rowIndex].Cells[0].ColumnSpan = columnSpan;
                    if (boldTextForColumnSpanContents)
                    {
                        dataTableGridLayout.Rows[rowIndex].Style = boldCellStyle; //Set the bold text style.
                    }
                    else
                    {
                        dataTableGridLayout.Rows[rowIndex].Cells[0].Style = boldCellStyle; //Set the bold text style.
                    }
                }
                // Uses the resized Chinese style, so CJK cells match the reduced font size of the
                // rest of the table.
                foreach (var cell in dataTableGridLayout.Rows[rowIndex].Cells)
                {
                    if (cell.Value is string && IsChinese(cell.Value.ToString()))
                    {
                        cell.Style = standardChineseCellStyle;
                    }
                }
            }

            //Keeps each row on a single page.
            dataTableGridLayout.AllowRowBreakAcrossPages = false;
            return dataTableGridLayout;
        }

        /// <summary>
        /// The second cell spans Columns.Count minus one: with 5 columns it spans 4, reaching the
        /// end of the row.
        /// </summary>
        private static void InitializeColumnSpan(PdfGrid dataTableGridLayout, PdfGridRow dataTableGridRow, int columnSpan)
        {
            if (dataTableGridRow.Cells[0].Value.ToString().Contains(AppResource.Remark))
            {
                dataTableGridRow.Cells[0].ColumnSpan = 1;
                dataTableGridRow.Cells[1].ColumnSpan = dataTableGridLayout.Columns.Count - 1;
            }
        }
        /// <summary>
        /// Builds new styles with fonts reduced by GetDecreaseFontSize's result, using
        /// pdfFontFamily for the Latin fonts and the embedded font for the Chinese one. With 11
        /// columns, the 10-point fonts become 2-point; the grid's cell padding is kept.
        /// </summary>
        private static (PdfGridStyle, PdfGridRowStyle, PdfGridCellStyle, PdfGridCellStyle) InitializePdfFontSize(PdfGrid dataTableGridLayout, PdfGridStyle gridTableStyle,
           PdfGridRowStyle boldRowStyle, PdfGridCellStyle boldCellStyle, PdfGridCellStyle standardChineseCellStyle, PdfFontFamily pdfFontFamily = PdfFontFamily.TimesRoman)
        {

            var decreaseFontSize = GetDecreaseFontSize(dataTableGridLayout);
            int fontSizePdfGridType = decreaseFontSize;
            var existFontSize = gridTableStyle.Font.Size;
            var existCellPadding = gridTableStyle.CellPadding;
            gridTableStyle = new PdfGridStyle
            {
                Font = new PdfStandardFont(pdfFontFamily, existFontSize - decreaseFontSize),
                CellPadding = existCellPadding
            };

            var existRowFontSize = boldRowStyle.Font.Size;
            boldRowStyle = new PdfGridRowStyle
            {
                Font = new PdfStandardFont(pdfFontFamily, existRowFontSize - fontSizePdfGridType, PdfFontStyle.Bold)
            };

            var existCellFontSize = boldCellStyle.Font.Size;
            boldCellStyle = new PdfGridCellStyle
            {
                Font = new PdfStandardFont(pdfFontFamily, existCellFontSize - fontSizePdfGridType, PdfFontStyle.Bold)
            };

            // Opens its own resource stream rather than sharing one with the static Chinese fonts.
            Stream ChineseFontStreamLocal = OpenChineseFontStream();
            var existChinessFontSize = standardChineseCellStyle.Font.Size;
            standardChineseCellStyle = new PdfGridCellStyle
            {
                Font = new PdfTrueTypeFont(ChineseFontStreamLocal, existChinessFontSize - decreaseFontSize)
            };
            return (gridTableStyle, boldRowStyle, boldCellStyle, standardChineseCellStyle);
        }

        /// <summary>
        /// Returns the reduction of the first rule that matches the grid's column count, or 0 when
        /// no rule matches.
        /// </summary>
        private static int GetDecreaseFontSize(PdfGrid dataTableGridLayout)
        {

            // Sorting fixes the order in which rules are tested, whatever the list order: higher
            // thresholds come first, so the largest reduction that applies wins.
            var pdfFontSizeModel = PdfFontSizeModel.OrderByDescending(i => i.Priority)
                .ThenByDescending(i => i.TargetColumnCount).ToList();
            var currentDataGridTableColumnCount = dataTableGridLayout.Columns.Count;

            foreach (var item in pdfFontSizeModel)
            {
                if (GetBoolComparision(currentDataGridTableColumnCount, item.TargetColumnCount, item.ComparisonOperatorType))
                {
                    return item.DecreaseFontSizeBy;
                }
            }

            return 0;
        }

        /// <summary>
        /// Applies the operator with value on the left: GreaterThan with 9 and 8 gives true. Any
        /// other operator value gives false, so a rule using it never matches.
        /// </summary>
        private static bool GetBoolComparision(int value, int compareValue, ComparisonOperatorType comparisonOperator)
        {
            switch (comparisonOperator)
            {
                case ComparisonOperatorType.Equal:
                    return value == compareValue;
                case ComparisonOperatorType.GreaterThan:
                    return value > compareValue;
                case ComparisonOperatorType.LesserThan:
                    return value < compareValue;
                case ComparisonOperatorType.GreaterThanOrEqual:
                    return value >= compareValue;
                case ComparisonOperatorType.LesserThanOrEqual:
                    return value <= compareValue;
                default:
                    return false;
            }
        }
        #endregion This region holds declarations of helper methods
    }
}
