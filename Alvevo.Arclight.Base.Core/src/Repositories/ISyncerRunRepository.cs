using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    /// <summary>
    /// Use to check the syncer run status.
    /// </summary>
    public interface ISyncerRunRepository
    {
        /// <summary>
        /// Get syncer runs from B2B then caching the result in local db!
        /// </summary>
        /// <returns></returns>
        Task FetchAndReplaceAllCacheSyncerRunsAsync(Supplier supplier, DateTime startTime, DateTime? endTime = null, bool isForced = false);

        /// <summary>
        /// Get latest start time of successfully finished syncer.
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="syncerType">Any type includes null and whitespace would be ignored.</param>
        /// <returns></returns>
        DateTime? GetLatestSuccessfulSyncerRunStartTime(Supplier supplier, string syncerType);

        /// <summary>
        /// Get syncer runs based on syncer type.
        /// </summary>
        /// <param name="syncerType"></param>
        /// <param name="supplier"></param>
        /// <returns></returns>
        IList<WpSyncerRun> GetSyncerRuns(Supplier supplier, string syncerType = null);
    }
}
