/*
 * Declares the per-Supplier trip contract: cloud fetches with caching, offline-first reads, and a
 * queue of pending trips and trip tasks addressed by a numeric id together with a string
 * offlineableId. The queue operations return strings, and RemoveFromOfflineQueue takes a string
 * deleteId. The Mutex property exposes a System.Threading.Mutex that callers can acquire around
 * sequences of calls.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    public interface ITripRepository
    {
        Task<IList<LvTrip>> FetchAndCacheTripsAsync(Supplier supplier, bool isForced = false);
        /// <summary>
        /// Overload that narrows the fetch to one representative and a record limit.
        /// </summary>
        Task<IList<LvTrip>> FetchAndCacheTripsAsync(Supplier supplier, int representativeId, int limit, bool isForced = false);
        IList<LvTrip> GetTripsOfflineFirst(Supplier currentSupplier);
        IList<LvTrip> GetTrips(Supplier supplier);
        /// <summary>
        /// dayRange defaults to 7, and both schedule bounds default to null.
        /// </summary>
        IList<LvTrip> GetTrips(Supplier supplier, int targetRecordCount, System.DateTime? fromStartedSchedule = null, System.DateTime? toStartedSchedule = null, int dayRange = 7);
        /// <summary>
        /// offlineableId defaults to null, leaving the numeric id as the only key given.
        /// </summary>
        LvTrip GetTripOfflineFirst(Supplier supplier, int id, string offlineableId = null);
        void CacheTripsFromJp(Supplier supplier, IList<LvTrip> trips);
        string InsertPendingTrip(Supplier supplier, LvTrip trip);
        void PublishTrip(Supplier supplier, LvTrip trip);
        string CancelTrip(Supplier supplier, LvTrip trip);
        string UpsertPendingTripTask(Supplier supplier, int id, string offlineableId, WpTask tripTask);
        string UpsertPendingTrip(Supplier supplier, int id, string offlineableId, LvTrip trip);
        string ReplacePendingTripTasks(Supplier supplier, int id, string offlineableId, IList<WpTask> tripTasks);
        IList<LvTrip> GetPendingTripList(Supplier supplier);
        void RemoveFromOfflineQueue(Supplier supplier, string deleteId);
        void UpsertTrip(Supplier supplier, LvTrip committedTrip);
        void MarkPendingOfflineTripAsFailed(Supplier supplier, LvTrip trip, string errorMessage);
        Mutex Mutex { get; }
    }
}
