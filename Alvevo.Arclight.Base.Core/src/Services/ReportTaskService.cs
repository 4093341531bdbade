/*
 * Posts forward stock and NND reports for a supplier, representative and user through the fetch
 * service. Each post is awaited, with no local caching and no exception handling of its own, so
 * failures reach the caller.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class ReportTaskService : IReportTaskService
    {
        private readonly IFetchService _fetch;

        public ReportTaskService(IFetchService fetch)
        {
            _fetch = fetch;
        }
        
        public async Task ReportForwardStock(Supplier supplier, WpForwardStockReport report, int representativeId, int userId)
        {
            await _fetch.PostForwardStockReportAsync(supplier, report, representativeId, userId);
        }

        public async Task ReportNnd(Supplier supplier, WpNndReport report, int representativeId, int userId)
        {
            await _fetch.PostNndReportAsync(supplier, report, representativeId, userId);
        }
    }
}
