/*
 * Builds a customer's ageing report as statement documents, monthly net totals and a PDF.
 * Documents come either from a legacy HTML report, which AngleSharp parses table by table, or from
 * orders in the local repository. FetchAndCacheStatementDocumentsFromApiAsync first refreshes
 * those orders from the API under a per-customer cooldown key, and GetLastSyncTimeFromApi reads
 * that same key back. Totals and PDF sections select documents by the exact type strings Invoice,
 * Credit Note, Payment and Debit Note. The outstanding amount is invoices minus credit notes minus
 * effective payments plus debit notes. GeneratePdfContentsAsync draws a heading, a credit block
 * and a company block, then five grids, each placed below the layout result of the one before.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Utils;
using Humanizer;
using Polly;
using Refit;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using FFImageLoading;
using Alvevo.SharedLibrary.Utils;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
namespace Alvevo.Arclight.Base.Core.Services
{
    public class AgeingReportService : IAgeingReportService
    {
        /// <summary>
        /// GetAgeingReportCooldownKey fills this in with the customer id, so id 42 gives
        /// ageing_report_fetch_from_api_for_customer_id_42. The fetch and the last-sync lookup both
        /// build the key through that helper, which keeps them on the same cooldown entry.
        /// </summary>
        private const string AgeingReportCooldownKey = "ageing_report_fetch_from_api_for_customer_id_{0}";
        /// <summary>
        /// Key of the checkout add-on whose value becomes the remark of a non-payment document in
        /// GetDocumentsFromOrders.
        /// </summary>
        private const string CheckoutAddonRemarkKey = "Remark";
        /// <summary>
        /// Days-column heading stored on documents built from orders whose status slug is invoice;
        /// all other order documents get DaysHeader.
        /// </summary>
        private const string OverdueDaysHeader = "Overdue Days";
        private const string DaysHeader = "Days";
        /// <summary>
        /// Type slug used in place of the document type slug for orders in an unapplied-payment
        /// status, before it is capitalised like the other slugs.
        /// </summary>
        private const string PdfPaymentHeaderUncapitalised = "payment";
        /// <summary>
        /// Width above which the document-number cell of an invoice body row gets a smaller font;
        /// GenerateInvoicesTable has the worked numbers.
        /// </summary>
        private const int OptimalCellWidthForSixColumns = 85;
        /// <summary>
        /// In the invoice font-shrink formula, each 19 percent of excess width maps to a font-size
        /// cut of 2.
        /// </summary>
        private const int AverageWidthReducedByTwoFontSize = 19;

        private readonly ISettingsService _settings;
        private readonly IImageService _imageService;
        private readonly IOrderRepository _orderRepository;
        private readonly ISessionService _sessionService;
        private readonly IAppConfigurationService _appConfigurationService;
        private readonly ICooldownService _cooldownService;

        public AgeingReportService(
            ISettingsService settings,
            IImageService imageService,
            IOrderRepository orderRepository,
            ISessionService sessionService,
            IAppConfigurationService appConfigurationService,
            ICooldownService cooldownService)
        {
            _settings = settings;
            _imageService = imageService;
            _orderRepository = orderRepository;
            _sessionService = sessionService;
            _appConfigurationService = appConfigurationService;
            _cooldownService = cooldownService;
        }

        /// <summary>
        /// Reads documents from a legacy HTML ageing report. For each of the four types it uses the
        /// first table whose header row mentions that type, and it appends invoices, then credit
        /// notes, payments and debit notes in that order. If any step throws, the method returns
        /// the documents gathered up to that point, so a parse failure gives a partial or empty
        /// list and no exception.
        /// </summary>
        public async Task<IList<StatementDocument>> GetStatementDocumentsAsync(string legacyAgeingReportHtml)
        {
            var statementDocuments = new List<StatementDocument>();
            try
            {
                var parserContext = BrowsingContext.New(Configuration.Default);
                // OpenAsync with a Content response builds the DOM straight from the given string,
                // with no request made.
                var document = await parserContext.OpenAsync(responseFactory => responseFactory.Content(legacyAgeingReportHtml));

                // Keyword matching is a case-insensitive substring test on the header cells, so a
                // header such as Invoice No. also matches.
                var invoices = GetDocuments(document, "Invoice");
                statementDocuments.AddRange(invoices);

                var creditNotes = GetDocuments(document, "Credit Note");
                statementDocuments.AddRange(creditNotes);

                var payments = GetDocuments(document, "Payment");
                statementDocuments.AddRange(payments);

                var debitNotes = GetDocuments(document, "Debit Note");
                statementDocuments.AddRange(debitNotes);
            }
            catch
            {
            }

            return statementDocuments;
        }

        /// <summary>
        /// Refreshes the customer's invoices, credit notes and unapplied payments from the API into
        /// the local store. It then returns them read from the database, or null when
        /// isGettingFromDatabase is false. The guard reads the session's selected customer, while
        /// the key and the fetches use the id of the selectedCustomer argument.
        /// </summary>
        public async Task<IList<StatementDocument>> FetchAndCacheStatementDocumentsFromApiAsync(WpUser selectedCustomer, bool isForced = false, bool isGettingFromDatabase = true)
        {
            if (_sessionService.SelectedCustomer == null)
            {
                return null;
            }

            // The work runs through the cooldown service under the supplier and this customer's
            // key, with the value 30 and isForced passed on. That service decides what comes back
            // when it does not run the work.
            return await _cooldownService.Run<IList<StatementDocument>>(_sessionService.Supplier, GetAgeingReportCooldownKey(selectedCustomer.Id), async () =>
            {
                // The three repository fetches run concurrently and all must finish before the
                // local read. If any of them fails, the awaited WhenAll rethrows and no documents
                // are read.
                await Task.WhenAll(
                    _orderRepository.FetchAndCacheCustomerOutstandingInvoicesFromCachedApiV4Async(_sessionService.Supplier, selectedCustomer.Id),
                    _orderRepository.FetchAndCacheCustomerUnappliedCreditNotesFromCachedApiV4Async(_sessionService.Supplier, selectedCustomer.Id),
                    _orderRepository.FetchAndCacheCustomerUnappliedPaymentOrdersFromCachedApiV4Async(_sessionService.Supplier, selectedCustomer.Id));

                // The read comes after the fetches, so the result includes what they just cached.
                return isGettingFromDatabase ? GetStatementDocumentsFromLocalDatabase(selectedCustomer) : null;
            }, 30, isForced);
        }

        /// <summary>
        /// Builds the document list from stored orders that the current user may see for this
        /// customer, passing the rep flag from app configuration to each query. Orders whose status
        /// is in CancelledStatusSlugsToAvoidForAgeingReport are dropped before conversion.
        /// </summary>
        public IList<StatementDocument> GetStatementDocumentsFromLocalDatabase(WpUser selectedCustomer)
        {
            var wpOrders = new List<WpOrder>();

            wpOrders.AddRange(_orderRepository.GetVisibleInvoices(_sessionService.Supplier, _sessionService.CurrentUser, selectedCustomer, _appConfigurationService.IsRep)
                .Where(order => !WpOrderStatuses.CancelledStatusSlugsToAvoidForAgeingReport.Contains(order.StatusSlug)));
            wpOrders.AddRange(_orderRepository.GetVisibleCreditNotes(_sessionService.Supplier, _sessionService.CurrentUser, selectedCustomer, _appConfigurationService.IsRep)
                .Where(order => !WpOrderStatuses.CancelledStatusSlugsToAvoidForAgeingReport.Contains(order.StatusSlug)));
            wpOrders.AddRange(_orderRepository.GetVisibleUnappliedPayments(_sessionService.Supplier, _sessionService.CurrentUser, selectedCustomer, _appConfigurationService.IsRep)
                .Where(order => !WpOrderStatuses.CancelledStatusSlugsToAvoidForAgeingReport.Contains(order.StatusSlug)));

            var statementDocuments = GetDocumentsFromOrders(wpOrders);
            // Sorts oldest first by document date. List.Sort is not stable, so documents that
            // share a date may end up in any order among themselves.
            statementDocuments.Sort((item1, item2) => DateTime.Compare(item1.DocumentDate, item2.DocumentDate));
            return statementDocuments;
        }

        public DateTime GetLastSyncTimeFromApi(int customerId)
        {
            // Uses the same key as FetchAndCacheStatementDocumentsFromApiAsync, so it returns the
            // time the cooldown service recorded for that fetch for this customer.
            return _cooldownService.GetLastSupplierSpecificRunTime(_sessionService.Supplier, GetAgeingReportCooldownKey(customerId));
        }

        /// <summary>
        /// Groups documents by calendar month and year and orders the groups oldest first. Each
        /// group gets a net amount of invoices minus credit notes minus effective payments plus
        /// debit notes. Documents of any other type are ignored, and an empty input gives an empty
        /// list.
        /// </summary>
        public IList<MonthlySummary> GetMonthlySummaries(IEnumerable<StatementDocument> statementDocuments)
        {
            var monthlySummariesInStatementDocuments = statementDocuments.GroupBy(d => new { d.DocumentDate.Month, d.DocumentDate.Year }).OrderBy(g => g.Key.Year).ThenBy(g => g.Key.Month);
            var monthlySummaries = new List<MonthlySummary>();
            foreach (var groupedStatement in monthlySummariesInStatementDocuments)
            {
                var invoiceAmount = groupedStatement.Where(d => d.DocumentType == "Invoice").Sum(d => d.DocumentAmount);
                var creditNoteAmount = groupedStatement.Where(d => d.DocumentType == "Credit Note").Sum(d => d.DocumentAmount);
                var debitNoteAmount = groupedStatement.Where(d => d.DocumentType == "Debit Note").Sum(d => d.DocumentAmount);
                var paymentAmount = groupedStatement.Where(d => d.DocumentType == "Payment" && d.DocumentIsEffective).Sum(d => d.DocumentAmount);
                // Example: invoices 1000, credit notes 200, effective payments 300 and debit notes
                // 50 give 1000 - 200 - 300 + 50 = 550 for that month.
                var outstandingAmount = invoiceAmount - creditNoteAmount - paymentAmount + debitNoteAmount;
                // The label is the first document's date formatted as MMMM yyyy, which gives the
                // full month name in the current culture and a four-digit year.
                var monthlySummary = new MonthlySummary
                {
                    MonthYearPeriod = groupedStatement.First().DocumentDate.ToString("MMMM yyyy"),
                    NetAmount = outstandingAmount
                };
                monthlySummaries.Add(monthlySummary);
            }

            return monthlySummaries;
        }

        /// <summary>
        /// Renders the documents as a PDF and returns it in a MemoryStream. All totals are computed
        /// once up front. The outstanding total counts only effective payments, while the payments
        /// grid total counts every payment passed in.
        /// </summary>
        public async Task<Stream> GeneratePdfContentsAsync(IEnumerable<StatementDocument> statementDocuments, WpUser user, bool toShowCreditInfo = false, string letterHeadUrl = null)
        {
            var invoices = statementDocuments.Where(i => i.DocumentType == "Invoice");
            var creditNotes = statementDocuments.Where(i => i.DocumentType == "Credit Note");
            var payments = statementDocuments.Where(i => i.DocumentType == "Payment");
            var debitNotes = statementDocuments.Where(i => i.DocumentType == "Debit Note");
            var totalInvoiceAmount = invoices.Sum(i => i.DocumentAmount);
            var totalCreditNoteAmount = creditNotes.Sum(i => i.DocumentAmount);
            var totalPaymentAmount = payments.Sum(i => i.DocumentAmount);
            var totalDebitNoteAmount = debitNotes.Sum(i => i.DocumentAmount);
            var totalPaymentAmountEffective = payments.Where(i => i.DocumentIsEffective).Sum(i => i.DocumentAmount);
            var totalOutstandingAmount = totalInvoiceAmount - totalCreditNoteAmount - totalPaymentAmountEffective + totalDebitNoteAmount;
            var monthlySummaries = GetMonthlySummaries(statementDocuments);

            var document = new PdfDocument();
            // Only this one page is added here; each later block draws on the page carried in the
            // previous layout result.
            var page = document.Pages.Add();

            await PdfGenerationBuilderUtil.BuildCompanyImageHeaderAsync(_imageService, document, page, letterHeadUrl);
            // This heading result anchors both the credit block and the company block, so the two
            // start at the same height.
            var result = PdfGenerationBuilderUtil.GenerateHeadingLayout(new List<string> { AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.AgeingReport) }, true, false, 20, null, document);

            // Its result is not kept, so the credit block sits at x 330 beside the company block,
            // and the tables are placed from the company block alone.
            GenerateCreditInformation(user, totalOutstandingAmount, page, result, toShowCreditInfo);

            result = GenerateCompanyInformation(user, page, result);

            // Add monthly summary table
            result = GenerateMonthlySummaryTable(monthlySummaries, result);

            // Add invoices table
            result = GenerateInvoicesTable(invoices, totalInvoiceAmount, result);

            // Add credit notes table
            result = GenerateCreditNotesTable(creditNotes, totalCreditNoteAmount, result);

            // Add debit notes table
            result = GenerateDebitNotesTable(debitNotes, totalDebitNoteAmount, result);

            // Add payments table
            result = GeneratePaymentsTable(payments, totalPaymentAmount, result);

            var stream = new MemoryStream();
            // Saves the document into the stream, then Close(true) releases the document. This
            // method does not reset the stream's position after saving.
            document.Save(stream);
            document.Close(true);
            return stream;
        }

        /// <summary>
        /// Draws a two-column Month and Net Amount grid with one row per monthly summary.
        /// </summary>
        private PdfLayoutResult GenerateMonthlySummaryTable(IList<MonthlySummary> monthlySummaries, PdfLayoutResult result)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add();
            dataTable.Columns.Add();

            var headerCell = new object[] { AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Month), AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.NetAmount) };
            dataTable.Rows.Add(headerCell);
            foreach (var monthlySummary in monthlySummaries)
            {
                dataTable.Rows.Add(new object[] { monthlySummary.MonthYearPeriod, CurrencyUtil.GetValueWithCurrency(monthlySummary.NetAmount, _settings.CurrencySymbol) });
            }

            var pdfGrid = new PdfGrid
            {
                DataSource = dataTable,
                Style = PdfGenerationBuilderUtil.GridTableStyle
            };
            // A PdfGrid fed from a DataTable shows the table's generated column names as its
            // header. Clearing that header lets the first data row, styled bold, serve as the
            // header instead. The other grids rely on the same step.
            pdfGrid.Headers.Clear();
            pdfGrid.Rows[0].ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
            // Keeps each row whole instead of splitting it across a page break.
            pdfGrid.AllowRowBreakAcrossPages = false;
            // Draws at x 10, 20 units below the bottom of the previous block, on that block's
            // page; the returned result anchors the next grid.
            result = pdfGrid.Draw(result.Page, new PointF(10, result.Bounds.Bottom + 20));
            return result;
        }

        /// <summary>
        /// Turns the rows of one typed table in the legacy HTML into statement documents. Cells are
        /// read by position: date, document number, amount, days and an optional remark. Each
        /// document keeps the text of the table's days heading, which the PDF later uses as its
        /// column title. Returns an empty list when no table's header mentions the type.
        /// </summary>
        private IList<StatementDocument> GetDocuments(IDocument htmlDocument, string documentType)
        {
            var statementDocuments = new List<StatementDocument>();
            var invoiceTable = GetTableWithHeaderContainingColumn(htmlDocument, documentType);
            // Both flags are true only for the Debit Note type, and they select the date-based day
            // count below.
            var toShowDayBug = documentType.Contains("Debit Note");
            var toShowDayBugIdentifier = documentType.Contains("Debit Note");
            if (invoiceTable == null)
            {
                return statementDocuments;
            }

            var dateColumnIndex = 0;
            var documentNumberColumnIndex = 1;
            var amountColumnIndex = 2;
            var daysColumnIndex = 3;
            var remarkColumnIndex = 4;
            // Row 0 is treated as the header; its fourth cell supplies the days heading for every
            // row.
            var daysColumnHeading = invoiceTable.Rows.First().Cells[daysColumnIndex].TextContent.Trim();

            // Start processing from index 1 to skip the table header
            var rowsToProcess = invoiceTable.Rows.Skip(1).Where(r => r.ChildElementCount != 1 && !string.IsNullOrWhiteSpace(r.Cells[documentNumberColumnIndex].TextContent.RemoveHtmlAndNewlineAndDecode()));
            foreach (var row in rowsToProcess)
            {
                // The date is tried against the four formats in turn, with DateTime.MinValue as
                // the default, so an unreadable date becomes DateTime.MinValue and raises no
                // error.
                var date = row.Cells[dateColumnIndex].TextContent.Trim().Parse(DateTime.MinValue, "dd/MM/yyyy", "yyyy-MM-dd", "dd MM yyyy", "dd-MM-yyyy")!.Value;
                var documentNumber = row.Cells[documentNumberColumnIndex].TextContent.Trim();
                // The amount is read from currency-formatted text by
                // GetValueFromStringWithCurrency.
                var amount = row.Cells[amountColumnIndex].TextContent.Trim().GetValueFromStringWithCurrency();
                var daysText = row.Cells[daysColumnIndex].TextContent.Trim();
                var days = 0;
                try
                {
                    // An integer in the days cell is used as is; anything else, including blank
                    // text, goes to the catch.
                    days = int.Parse(daysText);
                }
                catch
                {
                    // Example: a debit note dated 40 days ago whose days cell holds a date 30 days
                    // after its document date gets 30. An invoice dated 40 days ago with a
                    // non-integer days cell gets 40.
                    if (toShowDayBug || toShowDayBugIdentifier)
                    {
                        // A debit note counts the days up to the date in its days cell; a cell
                        // that holds no date counts up to today, as other documents do.
                        days = (row.Cells[daysColumnIndex].TextContent.Trim().Parse(DateTime.Now, "dd/MM/yyyy", "yyyy-MM-dd", "dd MM yyyy", "dd-MM-yyyy")!.Value.Date - date.Date).Days;
                    }
                    else
                    {
                        // For other documents whose days cell is not an integer, the value used is
                        // the number of whole days from the document date to today.
                        days = (DateTime.Now.Date - date.Date).Days;
                    }
                }
                // The overdue flag comes from markup: if the date cell's outer HTML contains red
                // in any case, such as in a colour style or class, the document counts as overdue.
                var isOverdue = row.Cells[dateColumnIndex].OuterHtml.Contains("red", StringComparison.OrdinalIgnoreCase);
                var remark = string.Empty;
                // A table without a fifth column, or a row lacking that cell, leaves the remark
                // empty.
                try
                {
                    remark = row.Cells[remarkColumnIndex].TextContent.Trim();
                }
                catch
                {
                }

                var statementDocument = new StatementDocument
                {
                    DocumentAmount = amount,
                    DocumentDate = date,
                    DocumentNumber = documentNumber,
                    DocumentType = documentType,
                    DocumentDays = days,
                    DocumentIsOverdue = isOverdue,
                    DocumentRemark = remark,
                    DocumentDaysHeaderText = daysColumnHeading
                };

                statementDocuments.Add(statementDocument);
            }

            return statementDocuments;
        }

        /// <summary>
        /// Scans tables in document order and returns the first whose first row has a cell
        /// containing the keyword, ignoring case; it returns null when none does. Because the match
        /// is a substring test, the first table that mentions the word anywhere in its header is
        /// the one used.
        /// </summary>
        private IHtmlTableElement GetTableWithHeaderContainingColumn(IDocument document, string keyword)
        {
            var tables = document.QuerySelectorAll("table").Cast<IHtmlTableElement>();

            foreach (var table in tables)
            {
                var headerRow = table.Rows.First();
                foreach (var child in headerRow.Children)
                {
                    if (child.TextContent.Trim().Contains(keyword, StringComparison.OrdinalIgnoreCase))
                    {
                        return table;
                    }
                }
            }
            return null!;
        }

        /// <summary>
        /// Draws a five-column credit-note grid: a title row with the item count, a bold header
        /// row, one row per note and a bold total row. The column spans fit the five DataTable
        /// columns. The title spans four so the count sits in the fifth, and the total's label
        /// spans three while its amount spans two.
        /// </summary>
        private PdfLayoutResult GenerateCreditNotesTable(IEnumerable<StatementDocument> creditNotes, decimal totalCreditNoteAmount, PdfLayoutResult result)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add();
            dataTable.Columns.Add();
            dataTable.Columns.Add();
            dataTable.Columns.Add();
            dataTable.Columns.Add();

            // ToQuantity puts the count before the word and pluralises it when needed, so 3 with
            // Item gives 3 Items and 1 gives 1 Item.
            dataTable.Rows.Add(new object[] { AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.CreditNotes), string.Empty, string.Empty, string.Empty, AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Item).ToQuantity(creditNotes.Count()) });

            // Pluralize(true) treats the word as already singular and returns its plural.
            var headerCell = new object[] { AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.DocumentNumber), AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.DocumentDate), AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Days).Pluralize(true), AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Amount), AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Remark) };
            dataTable.Rows.Add(headerCell);
            foreach (var statement in creditNotes)
            {
                var days = statement.DocumentDays;
                // Days are shown as a quantity of the Day word, so 12 gives 12 Days.
                var dayUnit = AppResource.Day.ToQuantity(days);
                dataTable.Rows.Add(new object[] { statement.DocumentNumber, ((DateTime?)statement.DocumentDate).ToDateString(), dayUnit, CurrencyUtil.GetValueWithCurrency(statement.DocumentAmount, _settings.CurrencySymbol), statement.DocumentRemark });
            }

            dataTable.Rows.Add(new object[] { AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Total), string.Empty, string.Empty, CurrencyUtil.GetValueWithCurrency(totalCreditNoteAmount, _settings.CurrencySymbol), string.Empty });

            var pdfGrid = new PdfGrid
            {
                DataSource = dataTable,
                Style = PdfGenerationBuilderUtil.GridTableStyle
            };
            pdfGrid.Headers.Clear();
            // Row 0 is the title, row 1 the header and the last row the total. These indices hold
            // only because exactly one title row and one header row are added before the body.
            pdfGrid.Rows[0].Cells[0].ColumnSpan = 4;
            pdfGrid.Rows[0].ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
            pdfGrid.Rows[1].ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
            pdfGrid.Rows.Last().Cells[0].ColumnSpan = 3;
            pdfGrid.Rows.Last().Cells[3].ColumnSpan = 2;
            pdfGrid.Rows.Last().ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
            pdfGrid.AllowRowBreakAcrossPages = false;
            result = pdfGrid.Draw(result.Page, new PointF(10, result.Bounds.Bottom + 20));
            return result;
        }

        /// <summary>
        /// Same layout as the credit-note grid, applied to payments. The total shown is whatever
        /// the caller passed, which in GeneratePdfContentsAsync is the sum of all payments,
        /// effective or not.
        /// </summary>
        private PdfLayoutResult GeneratePaymentsTable(IEnumerable<StatementDocument> payments, decimal totalPaymentAmount, PdfLayoutResult result)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add();
            dataTable.Columns.Add();
            dataTable.Columns.Add();
            dataTable.Columns.Add();
            dataTable.Columns.Add();

            dataTable.Rows.Add(new object[] { AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Payments), string.Empty, string.Empty, string.Empty, AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Item).ToQuantity(payments.Count()) });

            var headerCell = new object[] { AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.DocumentNumber), AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.DocumentDate), AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Days).Pluralize(true), AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Amount), AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Remark) };
            dataTable.Rows.Add(headerCell);
            foreach (var statement in payments)
            {
                var days = statement.DocumentDays;
                var dayUnit = AppResource.Day.ToQuantity(days);
                dataTable.Rows.Add(new object[] { statement.DocumentNumber, ((DateTime?)statement.DocumentDate).ToDateString(), dayUnit, CurrencyUtil.GetValueWithCurrency(statement.DocumentAmount, _settings.CurrencySymbol), statement.DocumentRemark });
            }

            dataTable.Rows.Add(new object[] { AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Total), string.Empty, string.Empty, CurrencyUtil.GetValueWithCurrency(totalPaymentAmount, _settings.CurrencySymbol), string.Empty });

            var pdfGrid = new PdfGrid
            {
                DataSource = dataTable,
                Style = PdfGenerationBuilderUtil.GridTableStyle
            };
            pdfGrid.Headers.Clear();
            pdfGrid.Rows[0].Cells[0].ColumnSpan = 4;
            pdfGrid.Rows[0].ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
            pdfGrid.Rows[1].ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
            pdfGrid.Rows.Last().Cells[0].ColumnSpan = 3;
            pdfGrid.Rows.Last().Cells[3].ColumnSpan = 2;
            pdfGrid.Rows.Last().ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
            pdfGrid.AllowRowBreakAcrossPages = false;
            result = pdfGrid.Draw(result.Page, new PointF(10, result.Bounds.Bottom + 20));
            return result;
        }

        /// <summary>
        /// Draws a six-column invoice grid that adds a Status column reading Overdue or Unpaid. Its
        /// spans are one wider than in the five-column grids: five for the title, and four plus two
        /// for the total row.
        /// </summary>
        private PdfLayoutResult GenerateInvoicesTable(IEnumerable<StatementDocument> invoices, decimal totalInvoiceAmount, PdfLayoutResult result)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add();
            dataTable.Columns.Add();
            dataTable.Columns.Add();
            dataTable.Columns.Add();
            dataTable.Columns.Add();
            dataTable.Columns.Add();

            dataTable.Rows.Add(new object[] { AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Invoices), string.Empty, string.Empty, string.Empty, string.Empty, AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Item).ToQuantity(invoices.Count()) });

            // The days heading comes from the first invoice: Overdue Days for invoices built from
            // orders, or the HTML table's own heading. With no invoices it falls back to the
            // translated OverdueDays plural.
            var daysColumnHeader = invoices.FirstOrDefault()?.DocumentDaysHeaderText ?? AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.OverdueDays).Pluralize(true);
            var headerCell = new object[] { AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.DocumentNumber), AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.DocumentDate), daysColumnHeader, AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Status), AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Amount), AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Remark) };
            dataTable.Rows.Add(headerCell);
            foreach (var statement in invoices)
            {
                var days = statement.DocumentDays;
                var dayUnit = AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Day).ToQuantity(days);
                dataTable.Rows.Add(new object[] { statement.DocumentNumber, ((DateTime?)statement.DocumentDate).ToDateString(), dayUnit, statement.DocumentIsOverdue ? AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Overdue) : AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Unpaid), CurrencyUtil.GetValueWithCurrency(statement.DocumentAmount, _settings.CurrencySymbol), statement.DocumentRemark });
            }

            dataTable.Rows.Add(new object[] { AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Total), string.Empty, string.Empty, string.Empty, CurrencyUtil.GetValueWithCurrency(totalInvoiceAmount, _settings.CurrencySymbol), string.Empty });

            var pdfGrid = new PdfGrid
            {
                DataSource = dataTable,
                Style = PdfGenerationBuilderUtil.GridTableStyle
            };
            pdfGrid.Headers.Clear();
            pdfGrid.Rows[0].Cells[0].ColumnSpan = 5;
            pdfGrid.Rows[0].ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
            pdfGrid.Rows[1].ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
            foreach (var row in pdfGrid.Rows)
            {
                // Rows turn red when their status text equals the translated Overdue string, so
                // this test and the status cell must use the same translation.
                if (row.Cells[3].Value.ToString() == AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Overdue))
                {
                    row.ApplyStyle(new PdfGridCellStyle { TextBrush = PdfBrushes.Red });
                }

                // Body rows whose first cell is wider than 85 get a smaller Times Roman font for
                // the document number. Example: a width of 100 gives excess (100 - 85) / 100 * 100
                // = 15 percent. That means a cut of 15 / 19 * 2 ≈ 1.58, so a grid font of size 10
                // becomes about 8.42.
                var currentCellWidth = row.Cells[0].Width;
                // The title, header and total rows are left at the grid's font.
                if (currentCellWidth > OptimalCellWidthForSixColumns && row != pdfGrid.Rows[0] && row != pdfGrid.Rows[1] && row != pdfGrid.Rows.Last())
                {
                    var excessWidth = (currentCellWidth - OptimalCellWidthForSixColumns) / currentCellWidth * 100;
                    var fontSizeReductionPercentageNeeded = excessWidth / AverageWidthReducedByTwoFontSize * 2;
                    row.Cells[0].Style.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, pdfGrid.Style.Font.Size - (float)fontSizeReductionPercentageNeeded);
                }
            }

            // In the total row, the label spans the first four columns and the amount spans the
            // Amount and Remark columns.
            pdfGrid.Rows.Last().Cells[0].ColumnSpan = 4;
            pdfGrid.Rows.Last().Cells[4].ColumnSpan = 2;
            pdfGrid.Rows.Last().ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
            pdfGrid.AllowRowBreakAcrossPages = false;
            result = pdfGrid.Draw(result.Page, new PointF(10, result.Bounds.Bottom + 20));
            return result;
        }

        /// <summary>
        /// Five-column debit-note grid laid out like the credit-note grid. The differences are that
        /// every body row is drawn in red and the days heading follows the first note's stored
        /// heading.
        /// </summary>
        private PdfLayoutResult GenerateDebitNotesTable(IEnumerable<StatementDocument> debitNotes, decimal totalDebitNoteAmount, PdfLayoutResult result)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add();
            dataTable.Columns.Add();
            dataTable.Columns.Add();
            dataTable.Columns.Add();
            dataTable.Columns.Add();

            dataTable.Rows.Add(new object[] { AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.DebitNotes), string.Empty, string.Empty, string.Empty, AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Item).ToQuantity(debitNotes.Count()) });

            var daysColumnHeader = debitNotes.FirstOrDefault()?.DocumentDaysHeaderText ?? AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.OverdueDays).Pluralize(true);
            var headerCell = new object[] { AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.DocumentNumber), AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.DocumentDate), daysColumnHeader, AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Amount), AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Remark) };
            dataTable.Rows.Add(headerCell);
            foreach (var statement in debitNotes)
            {
                var days = statement.DocumentDays;
                var dayUnit = AppResource.Day.ToQuantity(days);
                dataTable.Rows.Add(new object[] { statement.DocumentNumber, ((DateTime?)statement.DocumentDate).ToDateString(), dayUnit, CurrencyUtil.GetValueWithCurrency(statement.DocumentAmount, _settings.CurrencySymbol), statement.DocumentRemark });
            }

            dataTable.Rows.Add(new object[] { AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.Total), string.Empty, string.Empty, CurrencyUtil.GetValueWithCurrency(totalDebitNoteAmount, _settings.CurrencySymbol), string.Empty });

            var pdfGrid = new PdfGrid
            {
                DataSource = dataTable,
                Style = PdfGenerationBuilderUtil.GridTableStyle
            };
            pdfGrid.Headers.Clear();
            pdfGrid.Rows[0].Cells[0].ColumnSpan = 4;
            pdfGrid.Rows[0].ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
            pdfGrid.Rows[1].ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
            // Index 0 is the title, 1 the header and the last index the total; only the rows
            // between them are coloured, so an empty list colours none.
            for (var i = 0; i < pdfGrid.Rows.Count; i++)
            {
                if (i == 0 || i == 1 || i == pdfGrid.Rows.Count - 1)
                {
                    continue;
                }

                pdfGrid.Rows[i].ApplyStyle(new PdfGridCellStyle { TextBrush = PdfBrushes.Red });
            }

            pdfGrid.Rows.Last().Cells[0].ColumnSpan = 3;
            pdfGrid.Rows.Last().Cells[3].ColumnSpan = 2;
            pdfGrid.Rows.Last().ApplyStyle(PdfGenerationBuilderUtil.BoldCellStyle);
            pdfGrid.AllowRowBreakAcrossPages = false;
            result = pdfGrid.Draw(result.Page, new PointF(10, result.Bounds.Bottom + 20));
            return result;
        }

        /// <summary>
        /// Draws the company name, phone, debtor code and billing address as word-wrapped text in a
        /// 290 by 100 box at x 10, 20 below the previous block. With LineLimit set, only lines that
        /// fit whole in the box are drawn. The layout result returned here positions the tables
        /// that follow.
        /// </summary>
        private static PdfLayoutResult GenerateCompanyInformation(WpUser user, PdfPage page, PdfLayoutResult result)
        {
            result = new PdfTextElement(
    $"{user.CompanyName} | {user.Phone}\n{AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.DebtorCode)}: {user.DebtorCode}\n{user.BillingAddress.ToAddressOnlyString()}")
            {
                Font = PdfGenerationBuilderUtil.StandardFont,
                Brush = PdfGenerationBuilderUtil.BlackBrush,
                StringFormat = new PdfStringFormat
                {
                    WordWrap = PdfWordWrapType.Word,
                    LineLimit = true
                }
            }.Draw(page, new RectangleF(10, result.Bounds.Bottom + 20, 290, 100));
            return result;
        }

        /// <summary>
        /// Draws the outstanding total at x 330, level with the company block. When
        /// toShowCreditInfo is true, it adds the customer's credit limit and credit terms on two
        /// more lines. This block returns nothing, so it does not push the tables down.
        /// </summary>
        private void GenerateCreditInformation(WpUser user, decimal totalOutstandingAmount, PdfPage page, PdfLayoutResult result, bool toShowCreditInfo)
        {
            new PdfTextElement(toShowCreditInfo ? $"{AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.TotalOutstanding)}: {CurrencyUtil.GetValueWithCurrency(totalOutstandingAmount, _settings.CurrencySymbol)}\n{AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.CreditLimit)}: {CurrencyUtil.GetValueWithCurrency(user.CreditLimit, _settings.CurrencySymbol)}\n{AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.CreditTerms)}: {user.CreditTermDisplay}" : $"{AppResourceUtil.TranslateToAmericanEnglishIfPossible(AppResource.TotalOutstanding)}: {CurrencyUtil.GetValueWithCurrency(totalOutstandingAmount, _settings.CurrencySymbol)}")
            {
                Font = PdfGenerationBuilderUtil.StandardFont,
                Brush = PdfGenerationBuilderUtil.BlackBrush,
                StringFormat = new PdfStringFormat
                {
                    WordWrap = PdfWordWrapType.Word,
                    LineLimit = true
                }
            }.Draw(page, new RectangleF(330, result.Bounds.Bottom + 20, 290, 100));
        }

        /// <summary>
        /// Converts stored orders to statement documents, one for one. The type is the order's
        /// document type slug, or the payment slug for unapplied-payment statuses, converted from
        /// snake case so it can match the type strings the totals select by.
        /// </summary>
        private List<StatementDocument> GetDocumentsFromOrders(IList<WpOrder> orders)
        {
            var statementDocuments = new List<StatementDocument>();
            foreach (var order in orders)
            {
                var type = order.DocumentTypeSlug;
                if (WpOrderStatuses.UnappliedPaymentStatusSlugs.Contains(order.StatusSlug))
                {
                    type = PdfPaymentHeaderUncapitalised;
                }

                // Fields depend on whether the status slug is invoice. Such orders use the
                // outstanding amount, days from the due date and the Overdue Days heading. Others
                // use the unapplied amount, days from the document date and the Days heading.
                // Payment-related statuses take the payment remark, others take the Remark
                // checkout add-on, and a missing value becomes empty.
                var statementDocument = new StatementDocument
                {
                    DocumentAmount = order.StatusSlug == "invoice" ? order.Outstanding : order.UnappliedAmount,
                    DocumentDate = order.GetDocumentDate(),
                    DocumentNumber = GetDocumentNumber(order),
                    DocumentType = type.CapitalizationFromSnakeCase(),
                    DocumentDays = order.StatusSlug == "invoice" ? order.GetDueDateDeltaDays() : order.GetDocumentDateDeltaDays(),
                    DocumentIsOverdue = order.IsOverdue(),
                    DocumentRemark = (WpOrderStatuses.PaymentRelatedStatusSlugs.Contains(order.StatusSlug) ? order.PaymentRemark : order.CheckoutAddOns?.FirstOrDefault(x => x.Key == CheckoutAddonRemarkKey).Value?.Value) ?? string.Empty,
                    DocumentDaysHeaderText = order.StatusSlug == "invoice" ? OverdueDaysHeader : DaysHeader
                };
                statementDocuments.Add(statementDocument);
            }

            return statementDocuments;
        }

        /// <summary>
        /// Returns the first non-empty value among document number, payment id and temporary
        /// receipt number, and falls back to the order id as text. For example, an order with only
        /// a temporary receipt number shows that number.
        /// </summary>
        private string GetDocumentNumber(WpOrder order)
        {
            if (order.DocumentNumber.IsNullOrEmpty())
            {
                if (order.PaymentId.IsNullOrEmpty())
                {
                    if (order.TemporaryReceiptNumber.IsNullOrEmpty())
                    {
                        return order.Id.ToString();
                    }

                    return order.TemporaryReceiptNumber;
                }

                return order.PaymentId;
            }

            return order.DocumentNumber;
        }

        private string GetAgeingReportCooldownKey(int customerId)
        {
            return string.Format(AgeingReportCooldownKey, customerId);
        }

        /// <summary>
        /// Returns total outstanding amount based on statement items
        /// </summary>
        /// <param name="statementItems">List of statement items</param>
        public decimal GetTotalOutstanding(IList<StatementDocument> statementItems)
        {
            // Uses the same formula as the monthly summaries, applied to the whole list. Types
            // outside the four, and payments not marked effective, add nothing, and an empty list
            // gives 0.
            decimal totalInvoiceAmount = 0;
            decimal totalCreditNoteAmount = 0;
            decimal totalDebitNoteAmount = 0;
            decimal totalPaymentAmount = 0;

            foreach (var statementItem in statementItems)
            {
                if (statementItem.DocumentType == "Invoice")
                {
                    totalInvoiceAmount += statementItem.DocumentAmount;
                }
                else if (statementItem.DocumentType == "Credit Note")
                {
                    totalCreditNoteAmount += statementItem.DocumentAmount;
                }
                else if (statementItem.DocumentType == "Debit Note")
                {
                    totalDebitNoteAmount += statementItem.DocumentAmount;
                }
                else if (statementItem.DocumentType == "Payment" && statementItem.DocumentIsEffective)
                {
                    totalPaymentAmount += statementItem.DocumentAmount;
                }
            }

            return totalInvoiceAmount - totalCreditNoteAmount - totalPaymentAmount + totalDebitNoteAmount;
        }
    }
}
