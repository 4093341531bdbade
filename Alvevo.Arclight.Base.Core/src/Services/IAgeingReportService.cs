/*
 * Declares a contract that renders statement documents into a PDF stream, obtains those documents
 * from HTML text, an API call or a local database, and reduces them to monthly summaries or one
 * decimal total. The same StatementDocument collections pass between these steps.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IAgeingReportService
    {
        // Contents
        Task<Stream> GeneratePdfContentsAsync(IEnumerable<StatementDocument> statementDocuments, WpUser user, bool toShowCreditInfo = false, string letterHeadUrl = null);

        // Data handling
        Task<IList<StatementDocument>> GetStatementDocumentsAsync(string legacyAgeingReportHtml);
        /// <summary>
        /// isForced defaults to false and isGettingFromDatabase to true.
        /// </summary>
        Task<IList<StatementDocument>> FetchAndCacheStatementDocumentsFromApiAsync(WpUser selectedCustomer, bool isForced = false, bool isGettingFromDatabase = true);
        IList<StatementDocument> GetStatementDocumentsFromLocalDatabase(WpUser selectedCustomer);
        System.DateTime GetLastSyncTimeFromApi(int customerId);
        IList<MonthlySummary> GetMonthlySummaries(IEnumerable<StatementDocument> statementDocuments);
        decimal GetTotalOutstanding(IList<StatementDocument> statementItems);
    }
}
