/*
 * Declares the absence-list contract for one representative, keyed by supplier: an asynchronous
 * fetch that fills a local cache, a synchronous read of that cache, and three write paths for one
 * entry (local upsert only, cloud post only, and post plus upsert).
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    /// <summary>
    /// Attendance entries (absences) of a representative, cached locally and posted to the back end.
    /// </summary>
    public interface ITimeManagementRepository
    {
        Task FetchAndCacheRepresentativeAbsentListAsync(Supplier supplier, int representativeId);
        IList<WpTimeManagementItem> GetRepresentativeAbsentList(Supplier supplier, int representativeId);
        void UpsertTimeManagementItemToDatabase(Supplier supplier, WpTimeManagementItem timeManagementItem);
        Task PostAndUpsertTimeManagementItemAsync(Supplier supplier, WpTimeManagementItem timeManagementItem);
        Task PostTimeManagementItemToCloudAsync(Supplier supplier, WpTimeManagementItem timeManagementItem);
    }
}
