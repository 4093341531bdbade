using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    /// <summary>
    /// Sends the forward stock and NND reports of a task to the back end.
    /// </summary>
    public interface IReportTaskService
    {
        Task ReportForwardStock(Supplier supplier, WpForwardStockReport report, int representativeId, int userId);
        Task ReportNnd(Supplier supplier, WpNndReport report, int representativeId, int userId);
    }
}
