/*
 * Submits trips created or edited offline to the cloud and keeps the local trip, order and user
 * caches in step with the outcome. A submission first awaits the network call, then updates the
 * local database while holding the trip repository's mutex, and reports success or failure to
 * listeners through MessagingCenter messages. Saving or replacing pending trips moves their linked
 * orders to "ready-for-pickup", while cancelling moves them back to "ready-for-planning". Trips
 * are turned into item view models only after any uncached representatives have been fetched and
 * cached, and trips whose fetched representative comes back with Id 0 are dropped from list
 * results.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.SharedLibrary.ExtensionMethods;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Services
{
    /// <summary>
    /// Stateless apart from the injected repositories and services; every method reads the current
    /// supplier or user from the session service or takes the supplier as an argument.
    /// </summary>
    public class TripService : ITripService
    {
        private readonly ITripRepository _tripRepository;
        private readonly ISessionService _session;
        private readonly IFetchService _fetch;
        private readonly IUserRepository _userRepository;
        private readonly IOrderRepository _orderRepository;
        private readonly ISettingsService _settings;
        private readonly ITaskRepository _taskRepository;
        private readonly IUserIntegrityService _userIntegrity;

        public TripService(ITripRepository tripRepository, ISessionService session, IFetchService fetch,
            IUserRepository userRepository, IOrderRepository orderRepository, ISettingsService settings,
            ITaskRepository taskRepository, IUserIntegrityService userIntegrity)
        {
            _tripRepository = tripRepository;
            _session = session;
            _fetch = fetch;
            _userRepository = userRepository;
            _orderRepository = orderRepository;
            _settings = settings;
            _taskRepository = taskRepository;
            _userIntegrity = userIntegrity;
        }

        public IList<LvTrip> GetPendingTrips(Supplier supplier)
        {
            return _tripRepository.GetPendingTripList(supplier);
        }

        /// <summary>
        /// Returns true only when the cloud accepted the trip and the local queue was updated. The
        /// network call is awaited before the mutex is taken, so the lock is never held across an
        /// await, and WaitOne and ReleaseMutex run on the same thread as the mutex requires.
        /// </summary>
        public async Task<bool> TryPlacePendingTripAsync(LvTrip trip)
        {
            var originalTripId = trip.Id; // Preserve original ID for offline navigation
            // The trip object keeps Id 0 after this, so later steps pass originalTripId explicitly
            // when they need the local id.
            if (trip.ShouldCreate)
            {
                trip.Id = 0; // force create endpoint
            }

            var result = await SubmitOfflineTripToCloudAsync(_session.Supplier, trip);

            try
            {
                System.Console.WriteLine("{0} is requesting the mutex - TripService: TryPlacePendingTripAsync",
                    System.Threading.Thread.CurrentThread.Name);
                // Blocks until no other holder is updating the trip tables; the finally block
                // releases the mutex even if the database update throws.
                _tripRepository.Mutex.WaitOne();
                System.Console.WriteLine("{0} has entered the protected area - TripService: TryPlacePendingTripAsync",
                    System.Threading.Thread.CurrentThread.Name);

                var isSubmitSuccessful = UpdateDatabaseInProtectedArea(trip, result, originalTripId);

                System.Console.WriteLine("{0} is leaving the protected area - TripService: TryPlacePendingTripAsync",
                    System.Threading.Thread.CurrentThread.Name);

                return isSubmitSuccessful;
            }
            finally
            {
                _tripRepository.Mutex.ReleaseMutex();
                System.Console.WriteLine("{0} has released the mutex - TripService: TryPlacePendingTripAsync",
                    System.Threading.Thread.CurrentThread.Name);
            }
        }

        /// <summary>
        /// Turns every outcome into a TransactionResult instead of throwing: a success carrying the
        /// uploaded-marked trip returned by the server, a failure flagged as a connectivity problem
        /// when the exception is a web exception, or a general failure for anything else.
        /// </summary>
        private async Task<TransactionResult<LvTrip>> SubmitOfflineTripToCloudAsync(Supplier supplier, LvTrip trip)
        {
            try
            {
                // ShouldCreate alone picks the endpoint, so a trip with that flag is posted as new
                // even if it holds a nonzero id.
                var result = trip.ShouldCreate
                    ? (await _fetch.PostTrip(supplier, trip)).MarkAsUploaded()
                    : (await _fetch.PostTripById(supplier, trip)).MarkAsUploaded();

                return TransactionResult<LvTrip>.GetSuccessfulTransactionResult(result);
            }
            catch (Exception exception) when (exception.IsWebException())
            {
                return TransactionResult<LvTrip>.GetFailedDueToInternetTransactionResult(exception);
            }
            catch (Exception exception)
            {
                return TransactionResult<LvTrip>.GetFailedTransactionResult(exception);
            }
        }

        /// <summary>
        /// Must run while the caller holds the repository mutex. When the result is neither
        /// successful nor failed, nothing is changed and false is returned, so the trip stays in
        /// the offline queue for a later attempt.
        /// </summary>
        private bool UpdateDatabaseInProtectedArea(LvTrip trip, TransactionResult<LvTrip> result, int originalTripId)
        {
            var supplier = _session.Supplier;
            if (result.IsSuccessful)
            {
                var ltvTrip = result.Value;

                // The pending entry is removed by its offlineable id before the server copy is
                // stored, so the queue never holds both versions of the same trip.
                _tripRepository.RemoveFromOfflineQueue(supplier, trip.OfflineableId);
                _tripRepository.UpsertTrip(supplier, ltvTrip);

                // New trip that was created offline still contains its offlineId when placed online
                // as the new downloaded trip has new id and new offlineableId (because it is taken from the cloud),
                // we need to swap the ids of the original pending trip and new downloaded trip
                // so we can correctly edit the downloaded trip later offline
                ltvTrip.OfflineableId = trip.OfflineableId;
                // Listeners receive the pre-submission local id paired with the server trip, for
                // example 0 or a local id such as 12 alongside a trip whose server id is 340, so
                // they can match and replace what they display.
                MessagingCenter.Send<object, KeyValuePair<int, LvTrip>>(this, "PendingTripSubmittedToCloud", new KeyValuePair<int, LvTrip>(originalTripId, ltvTrip));

                return true;
            }

            if (result.IsFailed)
            {
                var errorMessage = result.Exception.Message;

                // The failed trip stays queued with the exception message attached instead of
                // being dropped.
                _tripRepository.MarkPendingOfflineTripAsFailed(supplier, trip, errorMessage);
                MessagingCenter.Send<object, LvTrip>(this, "PendingTripFailedToBePlacedToCloud", trip);
            }

            return false;
        }

        /// <summary>
        /// Builds one delivery task per item, in input order, all sharing the same representative
        /// and scheduled time; an empty list gives an empty result.
        /// </summary>
        public IList<WpTask> ToTripTasks(IList<TripDocumentItemViewModel> orderList, int lvRepresentativeId, DateTime tripTimestampScheduled)
        {
            return orderList.Select(itemVm =>
                new WpTask()
                {
                    TaskType = "delivery", // because this task is for pending trip tasks only
                    LvRepresentativeId = lvRepresentativeId,
                    LvCustomerUserId = itemVm.CustomerUserId,
                    TimestampScheduled = tripTimestampScheduled,
                    TaskData = new WpTaskData()
                    {
                        OrderId = itemVm.OrderId
                    }
                }).ToList();
        }

        /// <summary>
        /// Returns false without publishing when no trip matches either the id or the offlineable
        /// id; the lookup prefers the local offline copy.
        /// </summary>
        public bool PublishTrip(Supplier currentSupplier, int id, string offlineableId)
        {
            var trip = _tripRepository.GetTripOfflineFirst(currentSupplier, id, offlineableId);
            if (trip == null)
            {
                return false;
            }

            _tripRepository.PublishTrip(currentSupplier, trip);
            return true;
        }

        /// <summary>
        /// Drops edited pending trips marked for creation that have no unedited creation entry with
        /// the same Id left in the queue. For example, with edited A (Id 5) and unedited B (Id 5)
        /// both in the queue, A is kept; with A alone, A is removed.
        /// </summary>
        public void InitializeCleanPendingTripWithMissingCloudId()
        {
            var supplier = _session.Supplier;
            var pendingTrips = _tripRepository.GetPendingTripList(supplier);
            var editedPendingTrips = pendingTrips.Where(trip => trip.IsEdited && trip.ShouldCreate);
            foreach (var missingTrip in editedPendingTrips)
            {
                if (!pendingTrips.Any(pendingTrip =>
                    pendingTrip.Id == missingTrip.Id && !pendingTrip.IsEdited && pendingTrip.ShouldCreate))
                {
                    _tripRepository.RemoveFromOfflineQueue(supplier, missingTrip.OfflineableId);
                }
            }
        }

        /// <summary>
        /// Uses the cached user when present; otherwise fetches one, and skips the trip when the
        /// fetched user has Id 0. A cached user is used without that check, and surviving trips
        /// keep their input order.
        /// </summary>
        private async Task<List<TripItemViewModel>> RemoveDeletedDriversAndToTripItemViewModelsAsync(IList<LvTrip> trips)
        {
            var itvms = new List<TripItemViewModel>();
            foreach (var trip in trips)
            {
                var user = _userRepository.GetUser(_session.Supplier, trip.RepresentativeId);
                if (user == null)
                {
                    // Fetch and cache new users first as they may have not been cached yet
                    user = await _userRepository.FetchAndCacheUserAsync(_session.Supplier, trip.RepresentativeId);
                    if (user.Id == 0)
                    {
                        continue;
                    }
                }

                var itvm = new TripItemViewModel(trip, user);
                itvms.Add(itvm);
            }

            return itvms;
        }

        /// <summary>
        /// Unlike the list conversion, this never skips a trip: whatever the fetch returns is
        /// passed to the view model, even a user with Id 0.
        /// </summary>
        public async Task<TripItemViewModel> ToTripItemViewModelAsync(LvTrip trip)
        {
            var user = _userRepository.GetUser(_session.Supplier, trip.RepresentativeId);
            if (user == null)
            {
                // Fetch and cache new users first as they may have not been cached yet
                user = await _userRepository.FetchAndCacheUserAsync(_session.Supplier, trip.RepresentativeId);
            }

            return new TripItemViewModel(trip, user);
        }

        /// <summary>
        /// Gathers the representative ids missing from the cache and fetches them in one batch
        /// call; the ids are not de-duplicated. The per-trip conversion then mostly hits the cache
        /// and only fetches individually for users the batch did not supply.
        /// </summary>
        public async Task<IList<TripItemViewModel>> ToTripItemViewModelsAsync(IList<LvTrip> trips)
        {
            var userIds = new List<int>();
            foreach (var trip in trips)
            {
                var user = _userRepository.GetUser(_session.Supplier, trip.RepresentativeId);
                if (user == null)
                {
                    userIds.Add(trip.RepresentativeId);
                }
            }

            await _userRepository.FetchAndCacheUsersAsync(_session.Supplier, userIds);

            return await RemoveDeletedDriversAndToTripItemViewModelsAsync(trips);
        }

        /// <summary>
        /// A null order with forced left false sends nothing; forced sends the completion message
        /// whatever the order's status.
        /// </summary>
        public void SendPendingTripTaskAttemptedEvent(ITask task, WpOrder order = null, bool forced = false)
        {
            // the termination task can only be done when arrive at site
            // because dropping document is when you are far away
            if (forced || (order != null && WpOrderStatuses.TripDocumentsDeliverTaskCompleteStatusSlugs.Contains(order.StatusSlug)))
            {
                // Trip documents termination task completed
                MessagingCenter.Send<object, ITask>(this, "PendingTripTaskCompleted", task);
            }
        }

        /// <summary>
        /// Contains no await, so it runs to completion synchronously despite being async void;
        /// callers cannot await it or catch its exceptions through a Task.
        /// </summary>
        public async void TripDeliveryTaskSideEffect(WpOrder order, OrderParameter param = null)
        {
            // run V2 if only when document is changed to perform status
            if (order != null && WpOrderStatuses.TripDocumentsDeliverTaskCompleteStatusSlugs.Contains(order.StatusSlug))
            {
                // Set whenever the status qualifies, even when no trip task is annotated
                // afterwards.
                order.IsFromPerformV2TripDeliveryTask = true;
                if (param != null && param.TripTask != null)
                {
                    // This flag is set before annotation is tried, so it stays true even if
                    // annotation throws and the method returns early.
                    param.IsSuccessfulChangedToValidStatus = true;

                    try
                    {
                        var wpTaskData =
                            _taskRepository.AnnotateAndCacheTripDeliveryTask(
                                _session.Supplier, param.TripTask.VisitorId, param.TripTask.ToWpTask());
                        // A null result leaves the order's existing TripTask untouched.
                        if (wpTaskData != null)
                        {
                            order.TripTask = BaseTask.FromWpTask(wpTaskData) as DeliveryTask;
                            // this is now only used to tell UI that this task is coming from
                            // v2 IMPLEMENT TRIP JOBS
                            order.TripTask.IsFromJpV2Trip = true;
                        }
                    }
                    catch (Exception)
                    {
                        // An annotation failure also skips the PendingTripOrderPlacedToCloud
                        // message below.
                        return;
                    }
                }

                // Only send event if no need to delay uploading immediately
                if (!_settings.CloudSettings.SettingsCart.EnableDelayedUploadDocuments)
                {
                    // Trip documents termination task completed
                    MessagingCenter.Send<object, WpOrder>(this, "PendingTripOrderPlacedToCloud", order);
                }
            }
        }

        public void SendPendingTripCreatedLocallyUpdateUiEvent(LvTrip trip)
        {
            MessagingCenter.Send<object, LvTrip>(this, "PendingTripCreatedLocallyUpdateUi", trip);
        }

        /// <summary>
        /// Null entries are dropped before the lookup. Only orders whose status is one of the
        /// trip-save valid slugs are changed, but every loaded order is written back, changed or
        /// not.
        /// </summary>
        public void SideEffectChangeDocumentsToReadyForPickup(Supplier supplier, IEnumerable<int?> nullableIds)
        {
            // do nothing if nullableIds is null
            if (nullableIds == null)
            {
                return;
            }

            var ids = nullableIds.Where(x => x.HasValue).Select(x => x.GetValueOrDefault());
            var orders = _orderRepository.GetOrders(supplier, ids.ToList());
            foreach (var order in orders)
            {
                if (WpOrderStatuses.TripSaveValidStatusSlugs.Contains(order.StatusSlug))
                {
                    order.StatusSlug = "ready-for-pickup";
                }
            }

            _orderRepository.UpsertOrders(supplier, orders);
        }

        /// <summary>
        /// A non-null id is looked up directly and the order is written back whether or not its
        /// status changed.
        /// </summary>
        public void SideEffectChangeDocumentsToReadyForPickup(Supplier supplier, int? nullableId)
        {
            // do nothing if nullableId is null
            if (nullableId == null)
            {
                return;
            }

            int id = (int)nullableId;
            var order = _orderRepository.GetOrder(supplier, id);
            if (WpOrderStatuses.TripSaveValidStatusSlugs.Contains(order.StatusSlug))
            {
                order.StatusSlug = "ready-for-pickup";
            }

            _orderRepository.UpsertOrder(supplier, order);
        }


        /// <summary>
        /// The repository write happens first, then the task's order is moved to
        /// "ready-for-pickup"; the string returned is whatever the repository returned.
        /// </summary>
        public string UpsertPendingTripTask(Supplier supplier, int id, string offlineableId, WpTask tripTask)
        {
            var id2 = _tripRepository.UpsertPendingTripTask(supplier, id, offlineableId, tripTask);

            SideEffectChangeDocumentsToReadyForPickup(supplier, tripTask.TaskData.OrderId);

            return id2;
        }

        public string UpsertPendingTrip(Supplier supplier, int id, string offlineableId, LvTrip trip)
        {
            var id2 = _tripRepository.UpsertPendingTrip(supplier, id, offlineableId, trip);

            // do this as a side effect
            SideEffectChangeDocumentsToReadyForPickup(supplier, trip.Tasks.Select(x => x.TaskData.OrderId));

            return id2;
        }

        public string ReplacePendingTripTasks(Supplier supplier, int id, string offlineableId,
                IList<WpTask> tripTasks)
        {
            var id2 = _tripRepository.ReplacePendingTripTasks(supplier, id, offlineableId, tripTasks);

            // do this as a side effect
            SideEffectChangeDocumentsToReadyForPickup(supplier, tripTasks.Select(x => x.TaskData.OrderId));

            return id2;
        }

        /// <summary>
        /// Returns null without cancelling when the trip cannot be found. The lookup uses the
        /// session's supplier, while the cancellation and order updates use the supplier argument.
        /// </summary>
        public string CancelTrip(Supplier supplier, int id, string offlineableId)
        {
            var ltvTrip = _tripRepository.GetTripOfflineFirst(_session.Supplier, id, offlineableId);
            if (ltvTrip == null)
            {
                return null;
            }

            var id2 = _tripRepository.CancelTrip(supplier, ltvTrip);

            // Orders are reverted only if they are currently "ready-for-pickup"; orders in any
            // other status keep it.
            SideEffectChangeDocumentsToReadyForPlanning(supplier, ltvTrip.Tasks.Select(x => x.TaskData.OrderId));

            return id2;
        }

        /// <summary>
        /// Mirror of the ready-for-pickup side effect: only "ready-for-pickup" orders become
        /// "ready-for-planning", and every loaded order is upserted.
        /// </summary>
        public void SideEffectChangeDocumentsToReadyForPlanning(Supplier supplier, IEnumerable<int?> nullableIds, bool forcedUpdateCloud = false)
        {
            // do nothing if nullableIds is null
            if (nullableIds == null)
            {
                return;
            }

            var ids = nullableIds.Where(x => x.HasValue).Select(x => x.GetValueOrDefault());
            var orders = _orderRepository.GetOrders(supplier, ids.ToList());
            foreach (var order in orders)
            {
                if (order.StatusSlug == "ready-for-pickup")
                {
                    order.StatusSlug = "ready-for-planning";
                }
            }

            _orderRepository.UpsertOrders(supplier, orders);

            // don't wait
            if (forcedUpdateCloud)
            {
                 // The task is neither awaited nor observed, so the method returns before the post
                 // finishes and any exception from it goes unreported. Because ids is a deferred
                 // query over nullableIds, the post enumerates nullableIds again.
                 Task.Run(() =>_fetch.PostUpdateDocumentBulkStatusChangeToReadyForPlanningAsync(supplier, ids));
            }
        }

        /// <summary>
        /// Copies the user's id into both the numeric and string fields and uses the full name for
        /// display.
        /// </summary>
        public DriverItemViewModel ToDriverItemViewModel(WpUser user)
        {
            var driverItemViewModel = new DriverItemViewModel()
            {
                Id = user.Id,
                Name = user.GetFullName(),
                IdString = user.Id.ToString()
            };
            return driverItemViewModel;
        }

        /// <summary>
        /// Cancelled trips are removed only from freshly fetched results; when the fetch returns
        /// null, the cached trips are returned as they are, without status filtering. Either way,
        /// users for each distinct representative on the returned trips are refreshed.
        /// </summary>
        public async Task<IList<LvTrip>> FetchAndCacheTripsAndDriversAsync(Supplier supplier, int representativeId, int limit, bool forced = false)
        {
            var trips = await _tripRepository.FetchAndCacheTripsAsync(supplier, representativeId, limit, forced);

            // we don't factor cancelled trips to view
            List<LvTrip> tripsToDisplay = trips?.Where(x => x.Status != "cancelled").ToList();

            // fall back first then try seeing fallback to online first, if fails still use the cached one
            if (tripsToDisplay == null)
            {
                // Fallback to the locally stored trips when the fetch gives back null.
                tripsToDisplay = _tripRepository.GetTrips(supplier).ToList();
            }

            var representativeIdsForTrips = tripsToDisplay.Select(x => x.RepresentativeId).Distinct().ToList();
            // We want users list to update too to show any newly added users from Webmin
            await _userRepository.FetchAndCacheUsersAsync(supplier, representativeIdsForTrips);

            return tripsToDisplay;
        }

        /// <summary>
        /// Always forces a fresh trip fetch. Tasks without an order id map to 0 and are filtered
        /// out before the orders are fetched and cached together with the trips.
        /// </summary>
        public async Task<(IList<WpOrder>, IList<LvTrip>)> FetchAndCacheTripsAndDriversThenAnnotateDocumentsAsync(Supplier supplier, int representativeId, int limit)
        {
            var trips = await FetchAndCacheTripsAndDriversAsync(supplier, representativeId, limit, forced: true);
            // For example, tasks with order ids 17, null and 23 give [17, 23].
            var orderIds = trips.SelectMany(x => x.Tasks.Select(y => y.TaskData.OrderId.GetValueOrDefault())).Where(id => id != 0);
            var orders = await _orderRepository.FetchAndCacheTripOrders(supplier, orderIds.ToList(), trips);

            return (orders, trips);
        }

        /// <summary>
        /// Runs synchronously. Filters the representatives visible to the current user, keeping the
        /// current user only when that user is a driver, since the condition reduces to user.Id !=
        /// currentUser.Id || currentUser.IsDriver.
        /// </summary>
        public IList<WpUser> GetVisibleDriversAsync(Supplier supplier, WpUser currentUser)
        {
            var drivers = _userRepository.GetDrivers(supplier);
            var visibleUsers = _userIntegrity.GetRepresentativesVisibleTo(currentUser, drivers);
            // Ensure current user added to visible list if he is a driver
            return visibleUsers.Where(user => user.Id != currentUser.Id || (user.Id == currentUser.Id && currentUser.IsDriver)).ToList();
        }

        /// <summary>
        /// Changes the order passed in and returns that same instance; the timestamp is UTC and the
        /// deliverer is the session's current user.
        /// </summary>
        public WpOrder UpdateDeliveredAtField(WpOrder order)
        {
            order.DeliveredAt = DateTime.UtcNow;
            order.DeliveredBy = _session.CurrentUser.Id;
            return order;
        }
    }
}
