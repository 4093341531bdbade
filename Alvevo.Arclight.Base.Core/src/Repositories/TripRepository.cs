using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Alvevo.SharedLibrary.Services;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    public class TripRepository : ITripRepository
    {
        private const string OfflineTripDatabaseKey = "OfflineTripDatabaseKey";
        public Mutex Mutex { get; } = new Mutex();
        private readonly IFetchService _fetch;
        private readonly ICooldownService _cooldown;
        private readonly IDatabaseService _database;

        public TripRepository(IFetchService fetchService, ICooldownService cooldown, IDatabaseService database)
        {
            _fetch = fetchService;
            _cooldown = cooldown;
            _database = database;
        }

        public async Task<IList<LvTrip>> FetchAndCacheTripsAsync(Supplier supplier, bool isForced = false)
        {
            // Calls with the same key inside 30 seconds are throttled by the cooldown service
            // unless isForced is set.
            return await _cooldown.Run(
                supplier,
                "all_trips",
                async () =>
                {
                    var trips = (await _fetch.GetTrips(supplier)).MarkAsUploaded();

                    if (!trips.Any())
                    {
                        return new List<LvTrip>();
                    }

                    // The whole cache for this subdomain is replaced. An empty response returns
                    // early above, so a blank reply never wipes the cache.
                    _database.ReplaceAll(supplier.Subdomain, trips);

                    return trips;
                },
                cooldownMinutes: 1,
                isForced: isForced);
        }

        public async Task<IList<LvTrip>> FetchAndCacheTripsAsync(Supplier supplier, int representativeId, int limit, bool isForced = false)
        {
            return await _cooldown.Run(
                supplier,
                $"all_trips_representative_{representativeId}",
                async () =>
                {
                    var trips = (await _fetch.GetTrips(supplier, representativeId, limit)).MarkAsUploaded();

                    if (!trips.Any())
                    {
                        return new List<LvTrip>();
                    }

                    // An upsert is used here because this is one representative's subset, which
                    // must not drop other trips already in the cache.
                    _database.Upsert(supplier.Subdomain, trips);

                    return trips;
                },
                cooldownMinutes: 1,
                isForced: isForced);
        }

        public async Task<LvTrip> FetchAndCacheTripAsync(Supplier supplier, int tripId, bool isForced = false)
        {
            return await _cooldown.Run(
                supplier,
                $"get_one_trip_{tripId}",
                async () =>
                {
                    var trip = (await _fetch.GetTrip(supplier, tripId)).MarkAsUploaded();

                    if (trip == null)
                    {
                        return null;
                    }

                    _database.Upsert(supplier.Subdomain, trip);

                    return trip;
                },
                cooldownMinutes: 1,
                isForced: isForced);
        }

        public IList<LvTrip> GetTripsOfflineFirst(Supplier supplier)
        {
            var offlineTrips = _database.GetAll<LvTrip>(supplier.Subdomain, OfflineTripDatabaseKey);
            var onlineTrips = _database.GetAll<LvTrip>(supplier.Subdomain);

            var offlineIds = offlineTrips.Select(offlineTrip => offlineTrip.Id);

            // this can produce duplicate if in offline repository, there is a newly created trip, and not yet uploaded. This produces a positive id which does not 
            // exist online yet.
            var simplifiedTrips = onlineTrips.Where(onlineTrip => !offlineIds.Contains(onlineTrip.Id)).ToList();
            var tripList = offlineTrips.Concat(simplifiedTrips).ToList();

            return tripList;
        }

        public IList<LvTrip> GetTrips(Supplier supplier)
        {
            return _database.GetAll<LvTrip>(supplier.Subdomain) ?? new List<LvTrip>();
        }

        /// <summary>
        /// returns the trip in a specified date range, or if specified count is not fulfilled, then return all trips
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="targetRecordCount"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="dayRange"></param>
        /// <returns></returns>
        public IList<LvTrip> GetTrips(Supplier supplier, int targetRecordCount, DateTime? from = null, DateTime? to = null, int dayRange = 7)
        {
            var query = LiteDbQueryBuilder.NewQuery();

            if (from.HasValue && !to.HasValue)
            {
                // With only a start date, the window runs dayRange days forward; with the
                // defaults, from 1 March gives 1 to 8 March.
                to ??= from.Value.AddDays(dayRange).ToUniversalTime();
            }
            else if (!from.HasValue && to.HasValue)
            {
                from ??= to.Value.AddDays(-dayRange).ToUniversalTime();
            }
            else if (!from.HasValue && !to.HasValue) // full query without default dates. Return all
            {
                // When both dates are missing, no filter is applied and every
                // cached trip is returned.
                return _database.GetAll<LvTrip>(supplier.Subdomain);
            }

            // lte <= , gte >= gt >
            from = from.Value.ToUniversalTime();
            to = to.Value.ToUniversalTime();

            query.GreaterThanOrEqual(nameof(LvTrip.StartedAtScheduled), from);
            query.LessThanOrEqual(nameof(LvTrip.StartedAtScheduled), to);
            
            var trips = _database.Get<LvTrip>(supplier.Subdomain, query.ToQuery());

            // Check if the trips count hit the target record count.
            if (trips.Count() < targetRecordCount)
            {
                // The start moves 30 days earlier and the end stays put, so a 7-day window becomes
                // 37 days.
                var expandedDateFrom = from.Value.AddDays(-30);

                var expandedQuery = LiteDbQueryBuilder.NewQuery();

                expandedQuery.GreaterThanOrEqual(nameof(LvTrip.StartedAtScheduled), expandedDateFrom);
                expandedQuery.LessThanOrEqual(nameof(LvTrip.StartedAtScheduled), to);

                var expandedTrips = _database.Get<LvTrip>(supplier.Subdomain, expandedQuery.ToQuery());

                // If even the wider window cannot reach targetRecordCount, the whole cache is
                // returned. With an empty cache that is still fewer than the target.
                return expandedTrips.Count() < targetRecordCount 
                    ? _database.GetAll<LvTrip>(supplier.Subdomain) 
                    : expandedTrips;
            }
            
            return trips;
        }

        public LvTrip GetTripOfflineFirst(Supplier supplier, int id, string offlineableId = null)
        {
            var query = LiteDbQueryBuilder.NewQuery();
            var offlineTrip = _database.GetOne<LvTrip>(supplier.Subdomain, OfflineTripDatabaseKey, query.Equals(nameof(LvTrip.OfflineableId), offlineableId).ToQuery()) ?? _database.GetById<LvTrip>(supplier.Subdomain, id);

            return offlineTrip;
        }

        public void CacheTripsFromJp(Supplier supplier, IList<LvTrip> trips)
        {
            _database.Upsert(supplier.Subdomain, trips);
        }

        public string InsertPendingTrip(Supplier supplier, LvTrip trip)
        {
            trip.IsUploaded = false;
            trip.OfflineableTimestamp = DateTime.UtcNow;
            trip.OfflineableDisplayName = "Creating trip";
            trip.OfflineableDisplayDetails = "Uploading trip creation";
            trip.ShouldCreate = true;

            // Create a new instance of trip id based on the current timestamp
            if (trip.Id == 0)
            {
                // Ids here come from the hash of the current UTC tick count, so they can be
                // negative or positive and are not guaranteed unique; a later upload gives the
                // trip its real server id.
                trip.Id = DateTime.UtcNow.Ticks.GetHashCode();
            }

            if (trip.OfflineableId.IsNullOrEmpty())
            {
                // The id has one-second resolution, for example "2024-03-05-14-07-09", and it is
                // the key every later lookup in the offline queue uses.
                trip.OfflineableId = $"{DateTime.UtcNow:yyyy-MM-dd-HH-mm-ss}";
            }
            
            // proceed with pushing the change in the offline queue
            var query = LiteDbQueryBuilder.NewQuery();
            query.Equals(nameof(LvTrip.OfflineableId), trip.OfflineableId);

            var offlineTrip = _database.GetOne<LvTrip>(supplier.Subdomain, OfflineTripDatabaseKey, query.ToQuery());
            
            // A queued entry with the same OfflineableId already exists, so nothing is inserted
            // and null tells the caller the trip was not queued. Two trips created within the same
            // second get the same id and the second one is rejected here.
            if (offlineTrip != null) return null;
            
            _database.Insert(supplier.Subdomain, OfflineTripDatabaseKey, trip);
            return trip.OfflineableId;
        }

        public void PublishTrip(Supplier supplier, LvTrip trip)
        {
            EditOrDeleteTrip(supplier, trip, isPublishingTrip: true);
        }

        public string EditOrDeleteTrip(Supplier supplier, LvTrip trip, bool isPublishingTrip = false,
            bool isDeleting = false, string offlineableDisplayName = null, string offlineableDisplayDetails = null)
        {
            try
            {
                // WaitOne and ReleaseMutex must run on the same thread. The try/finally releases
                // the mutex even when a database call throws.
                Mutex.WaitOne();

                string offlineableId = null;
                var query = LiteDbQueryBuilder.NewQuery();
                // A trip without an OfflineableId is read from the main cache by Id. A trip that
                // has one is read from the offline queue instead.
                var localTrip = trip.OfflineableId is null
                    ? _database.GetById<LvTrip>(supplier.Subdomain, trip.Id)
                    : _database.GetOne<LvTrip>(supplier.Subdomain, OfflineTripDatabaseKey, 
                        query.Equals(nameof(LvTrip.OfflineableId), trip.OfflineableId).ToQuery());

                // Trips still waiting to be created are never edited through this path, so their
                // creation payload is left unchanged. The null return tells the caller nothing was
                // queued.
                if (localTrip == null || localTrip.ShouldCreate == true)
                {
                    return offlineableId;
                }

                // The id is assigned to the stored copy, so the upsert below writes it into the
                // queue and the same id comes back on every later edit.
                offlineableId = localTrip.OfflineableId ??= $"{DateTime.UtcNow:yyyy-MM-dd-HH-mm-ss}";

                localTrip.OfflineableDisplayName = isPublishingTrip ? String.Format(AppResource.PublishingTrip, localTrip.Id)
                    : isDeleting? String.Format(AppResource.DeletingTrip, localTrip.Id)
                    : offlineableDisplayName;

                localTrip.OfflineableDisplayDetails = isPublishingTrip
                    ? String.Format(AppResource.UpdatingTripOfflineDetails, localTrip.Id, localTrip.RepresentativeId)
                    : isDeleting
                        ? String.Format(AppResource.DeletingTrip, localTrip.Id)
                        : offlineableDisplayDetails;

                localTrip.IsUploaded = false;
                localTrip.IsEdited = true;
                // Deleting takes precedence over publishing when both flags are set. Otherwise the
                // status given by the caller is kept.
                localTrip.Status = isDeleting ? "cancelled" : isPublishingTrip ? "planned" : trip.Status;
                localTrip.Tasks = trip.Tasks;
                localTrip.RepresentativeId = trip.RepresentativeId;
                localTrip.StartedAtScheduled = trip.StartedAtScheduled; // Update target date when creating a trip
                // The edited trip is written only to the offline queue. The cached server copy
                // stays as it is until the upload replaces it.
                _database.Upsert(supplier.Subdomain, OfflineTripDatabaseKey, localTrip);
                
                return offlineableId;
            }
            finally
            {
                Mutex.ReleaseMutex();
            }
        }

        public string UpsertPendingTripTask(Supplier supplier, int id, string offlineableId, WpTask tripTask)
        {
            var offlineableTripResourceId = string.Empty;

            try
            {
                Console.WriteLine("{0} is requesting the mutex - TripRepository: UpsertPendingTripTasks", Thread.CurrentThread.Name);
                Mutex.WaitOne();
                Console.WriteLine("{0} has entered the protected area - TripRepository: UpsertPendingTripTasks", Thread.CurrentThread.Name);

                // Code that accesses resources that are protected by the mutex.
                offlineableTripResourceId = UseProtectedResource(supplier, id, offlineableId, tripTask);

                Console.WriteLine("{0} is leaving the protected area - TripRepository: UpsertPendingTripTasks", Thread.CurrentThread.Name);
            }
            finally
            {
                Mutex.ReleaseMutex();
                Console.WriteLine("{0} has released the mutex - TripRepository: UpsertPendingTripTasks", Thread.CurrentThread.Name);
            }

            return offlineableTripResourceId;
        }

        public string UpsertPendingTrip(Supplier supplier, int id, string offlineableId, LvTrip trip)
        {
            var offlineableTripResourceId = string.Empty;

            try
            {
                Mutex.WaitOne();

                // Code that accesses resources that are protected by the mutex.
                offlineableTripResourceId = UseProtectedResource(supplier, id, offlineableId, trip: trip);
            }
            finally
            {
                Mutex.ReleaseMutex();
            }

            return offlineableTripResourceId;
        }

        public string ReplacePendingTripTasks(Supplier supplier, int id, string offlineableId, IList<WpTask> tripTasks)
        {
            var offlineableTripResourceId = string.Empty;

            try
            {
                Console.WriteLine("{0} is requesting the mutex - TripRepository: UpdatePendingTripTasks", Thread.CurrentThread.Name);
                Mutex.WaitOne();
                Console.WriteLine("{0} has entered the protected area - TripRepository: UpdatePendingTripTasks", Thread.CurrentThread.Name);

                // Code that accesses resources that are protected by the mutex.
                offlineableTripResourceId = UseProtectedResource(supplier, id, offlineableId, isFullUpdate: true, tripTasks: tripTasks);

                Console.WriteLine("{0} is leaving the protected area - TripRepository: UpdatePendingTripTasks", Thread.CurrentThread.Name);
            }
            finally
            {
                Mutex.ReleaseMutex();
                Console.WriteLine("{0} has released the mutex - TripRepository: UpdatePendingTripTasks", Thread.CurrentThread.Name);
            }

            return offlineableTripResourceId;
        }

        public IList<LvTrip> GetPendingTripList(Supplier supplier)
        {
            return _database.GetAll<LvTrip>(supplier.Subdomain, OfflineTripDatabaseKey);
        }

        public void RemoveFromOfflineQueue(Supplier supplier, string deleteId)
        {
            if (deleteId.IsNullOrEmpty())
            {
                return;
            }

            var query = LiteDbQueryBuilder.NewQuery();
            query.Equals(nameof(LvTrip.OfflineableId), deleteId);

            // Only queue entries are deleted. The cached server copy of the trip is not touched.
            _database.Delete<LvTrip>(supplier.Subdomain, OfflineTripDatabaseKey, query.ToQuery());
        }

        public void UpsertTrip(Supplier supplier, LvTrip trip)
        {
            // update replaces, insert new if not existing
            _database.Upsert(supplier.Subdomain, trip);
        }

        public void MarkPendingOfflineTripAsFailed(Supplier supplier, LvTrip trip, string errorMessage)
        {
            var query = LiteDbQueryBuilder.NewQuery();
            query.Equals(nameof(LvTrip.OfflineableId), trip.OfflineableId);

            var localTrip = _database.GetOne<LvTrip>(supplier.Subdomain, OfflineTripDatabaseKey, query.ToQuery());
            // If the entry has already been removed from the queue, the failure is not recorded
            // anywhere.
            if (localTrip != null)
            {
                localTrip.IsSubmissionFailed = true;
                localTrip.SubmissionErrorMessage = errorMessage;
                _database.Upsert(supplier.Subdomain, OfflineTripDatabaseKey, localTrip);
            }
        }

        private string UseProtectedResource(Supplier supplier,
            int id, string offlineableId, WpTask tripTask = null,
            bool isFullUpdate = false, IList<WpTask> tripTasks = null, LvTrip trip = null)
        {
            // this works like a critical section - protected by the mutex

            // Find the trip in the offline trip repo. It is obvious that the trip should exist first in the offline storage before we can update the task list.
            // Therefore; we don't need to re-post the task list once the user creates a trip.
            var query = LiteDbQueryBuilder.NewQuery();
            // With a null offlineableId the trip is read from the main cache, and once saved it
            // becomes a new queue entry. Otherwise only queue entries matching that id are found.
            var tripLocal = offlineableId is null ? _database.GetById<LvTrip>(supplier.Subdomain, id) : _database.GetOne<LvTrip>(supplier.Subdomain, OfflineTripDatabaseKey, query.Equals(nameof(LvTrip.OfflineableId), offlineableId).ToQuery());

            if (tripLocal == null)
            {
                // Updating tasks without a trip to fall back on requires an existing trip, so null
                // means nothing was queued.
                if (trip == null)
                {
                    return null;
                }

                // we assume that the trip here will be a newly created trip
                tripLocal = new LvTrip
                {
                    ShouldCreate = true
                };
            }

            // Upserting a single task needs a list to work on, so trips without one get an empty
            // list first.
            tripLocal.Tasks ??= new List<WpTask>();

            if (trip != null)
            {
                tripLocal.UpdateFrom(trip);
            }
            else if (isFullUpdate)
            {
                // the task list will be replaced instead of individually updated, 
                // and needed for calendar offline support (calendar is only used to identify tasks, and not based on trip)
                tripLocal.Tasks = tripTasks;
            }
            else // the pending task is likely updated on existing trip, or pending trip 
            {
                // Delivery tasks are matched by customer and representative, so each pair keeps at
                // most one task and a repeat replaces the earlier one.
                tripLocal.Tasks.Upsert(task => task.TaskType == "delivery" && task.LvCustomerUserId == tripTask.LvCustomerUserId && task.RepresentativeId == tripTask.RepresentativeId, tripTask);
            }
            
            // Update the offlineable id so that we can use it to get the pending task details in the future. Also it represents one trip pending task.
            // if the id is null, define it, otherwise use the existing one.
            // Setting this outside the condition will remove push notification cancellation in trip tasks upon creating trip
            // consecutively rename the offline-id name to its purpose - to serve as push notification id too.
            tripLocal.OfflineableId ??= $"{DateTime.UtcNow:yyyy-MM-dd-HH-mm-ss}";

            tripLocal.OfflineableDisplayName = AppResource.UpdatingTripDeliveryTasks;
            tripLocal.OfflineableDisplayDetails = String.Format(AppResource.UpdatingTripOfflineDetails, tripLocal.Id, tripLocal.RepresentativeId);
            tripLocal.IsUploaded = false;
            tripLocal.IsEdited = true;

            _database.Upsert(supplier.Subdomain, OfflineTripDatabaseKey, tripLocal);
            
            return tripLocal.OfflineableId;
        }

        public string CancelTrip(Supplier supplier, LvTrip trip)
        {
            // Cancelling always sets the status to "cancelled" and reuses the same queue entry as
            // edits.
            return EditOrDeleteTrip(supplier, trip, false, true);
        }
    }
}
