/*
 * Declares a fetch of one representative's inventory events for a supplier and a getter that reads
 * them back with optional filters.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    public interface IInventoryEventRepository
    {
        Task FetchAndCacheRepresentativeInventoryEventsAsync(Supplier supplier, int representativeId);

        /// <summary>
        /// All four filters default to null, so a call that passes only the supplier is valid.
        /// </summary>
        IList<WpInventoryEvent> GetRepresentativeInventoryEvents(Supplier supplier, DateTime? fromTimestamp = null, DateTime? toTimestamp = null, int? branchId = null, IList<string> actions = null);
    }
}
