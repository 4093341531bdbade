/*
 * Keeps stock count events in step between the cloud, reached through _fetch, and a local cache
 * held by the stock count repository. Each start, end or cancel posts to the cloud first, upserts
 * the event the cloud returns into the cache, then records analytics. Counts made offline are
 * stored as pending events and replayed later by TryPlacePendingStockCountEventAsync. The replay
 * cancels any started event for the same branch and supervisor, starts a new one, uploads
 * damaged-item photos, posts the items in batches and ends the event. On success the offline queue
 * entry is removed and a MessagingCenter message is sent; on failure the pending entry is marked
 * failed.
 */
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.SharedLibrary.ExtensionMethods;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class StockCountService : IStockCountService
    {
        private readonly IFetchService _fetch;
        private readonly IStockCountRepository _stockCountRepository;
        private readonly IAnalyticsService _analyticsService;
        private readonly ISessionService _session;
        private readonly IProductRepository _productRepository;
        private readonly ITaskRepository _taskRepository;
        private readonly IBranchRepository _branchRepository;
        private readonly IUserIntegrityService _userIntegrityService;
        private readonly IUserRepository _userRepository;
        private readonly IAppConfigurationService _appConfiguration;
        /// <summary>
        /// Its StockCountRequiresApproval flag decides whether a finished count is stored as
        /// "ended" or "approved", both when ending an event and when checking a replayed one.
        /// </summary>
        private readonly ISettingsService _settings;

        public StockCountService(
            IFetchService fetch,
            IStockCountRepository stockCountRepository,
            IAnalyticsService analyticsService,
            ISessionService session,
            IProductRepository productRepository,
            ITaskRepository taskRepository,
            IBranchRepository branchRepository,
            IUserIntegrityService userIntegrityService,
            IUserRepository userRepository,
            IAppConfigurationService appConfiguration,
            ISettingsService settings
            )
        {
            _fetch = fetch;
            _stockCountRepository = stockCountRepository;
            _analyticsService = analyticsService;
            _session = session;
            _productRepository = productRepository;
            _taskRepository = taskRepository;
            _branchRepository = branchRepository;
            _userIntegrityService = userIntegrityService;
            _userRepository = userRepository;
            _appConfiguration = appConfiguration;
            _settings = settings;
        }

        /// <summary>
        /// Blindly start a Stock Count Event on production without fetching the local database and checking for any ongoing Stock Count
        /// Needed in order to sustain offline capabilities only
        /// </summary>
        /// <param name="branchId"></param>
        /// <param name="supervisorId"></param>
        /// <returns></returns>
        public async Task<WpStockCountEvent> StartStockCountEventAsync(Supplier supplier, int branchId, int supervisorId)
        {
            var startedStockCountEvent = new WpStockCountEvent
            {
                BranchId = branchId,
                SupervisorId = supervisorId,
                CurrentTakeNumber = 1
            };
            // The cloud's response, not the locally built object, is cached and returned, so the
            // caller gets the server-assigned Id and fields.
            var committedStockCountEvent = await _fetch.PostCreateStockCountEventAsync(supplier, startedStockCountEvent);
            var savedStockCountEvent = _stockCountRepository.UpsertStockCountEvent(supplier, committedStockCountEvent);
            AnalyticsServiceUtil.TrackStartStockCountEvent(_analyticsService, savedStockCountEvent);
            return committedStockCountEvent;
        }

        /// <summary>
        /// Update any Stock Count Event synchronously from production cloud and reflect the changes locally
        /// </summary>
        /// <param name="updated"></param>
        /// <returns></returns>
        public async Task<WpStockCountEvent> EndStockCountEventAsync(Supplier supplier, WpStockCountEvent updated)
        {
            // The same approval rule is evaluated again in TryPlacePendingStockCountEventAsync,
            // and the two must agree for the local inventory update to happen. The status is
            // written onto the caller's object, so that object carries the new status even if the
            // cloud response is ignored.
            updated.Status = _settings.CloudSettings.SettingsStock.StockCountRequiresApproval ? "ended" : "approved";
            var committedStockCountEvent = await _fetch.PostUpdateStockCountEventAsync(supplier, updated);
            var savedStockCountEvent = _stockCountRepository.UpsertStockCountEvent(supplier, committedStockCountEvent);
            AnalyticsServiceUtil.TrackEndStockCountEvent(_analyticsService,savedStockCountEvent);
            return committedStockCountEvent;
        }

        /// <summary>
        /// Cancel any Stock Count Event synchronously and reflect the changes locally
        /// </summary>
        /// <param name="stockCountEvent"></param>
        /// <returns></returns>
        public async Task<WpStockCountEvent> CancelStockCountEventAsync(Supplier supplier, WpStockCountEvent stockCountEvent)
        {
            // Mutates the passed-in event before posting, so the caller's instance also reads
            // "cancelled" afterwards.
            stockCountEvent.Status = "cancelled";
            var committedStockCountEvent = await _fetch.PostUpdateStockCountEventAsync(supplier, stockCountEvent);
            var savedStockCountEvent = _stockCountRepository.UpsertStockCountEvent(supplier, committedStockCountEvent);
            AnalyticsServiceUtil.TrackCancelOnGoingStockCountEvent(_analyticsService,savedStockCountEvent);
            return committedStockCountEvent;
        }

        public async Task FetchAndCacheStockCountEventsAsync(Supplier supplier, int branchId)
        {
            await _stockCountRepository.FetchAndCacheStockCountEventsAsync(supplier, branchId);
        }

        public async Task<IList<WpStockCountEvent>> FetchAndCacheVisibleStockCountEventsAsync(Supplier supplier, WpUser selectedCustomer, WpUser currentUser)
        {
            // Fetches events for all branches of the supplier; narrowing by customer happens
            // afterwards in memory.
            var stockCountEvents = await _stockCountRepository.FetchAndCacheStockCountEventsAsync(supplier);
            if (selectedCustomer != null)
            {
                // Events with no Branch are dropped when a customer is selected. The
                // null-conditional keeps a null list null rather than throwing.
                stockCountEvents = stockCountEvents?.Where(x => x.Branch != null && x.Branch.Id == selectedCustomer.BranchId).ToList();
            }

            stockCountEvents = FilterByUserAndVisibleBranches(stockCountEvents, currentUser, supplier);
            return stockCountEvents;
        }

        public IList<WpStockCountEvent> GetVisibleStockCountEvents(
            Supplier supplier,
            WpUser selectedCustomer,
            WpUser currentUser)
        {
            // Unlike the fetch variant, the customer filter here is left to the repository, and
            // only the user and branch visibility filter is applied.
            var stockCountEvents = _stockCountRepository.GetStockCountEvents(supplier, selectedCustomer);
            stockCountEvents = FilterByUserAndVisibleBranches(stockCountEvents, currentUser, supplier);
            return stockCountEvents;
        }

        public WpStockCountEvent GetLatestStockCountEventForBranch(
            Supplier supplier,
            int branchId,
            int? supervisorId = null)
        {
            // Picks the event with the newest StartedAt, or null when the branch has no cached
            // events for that supervisor filter.
            return _stockCountRepository.GetStockCountEvents(supplier, branchId, supervisorId)
                .OrderByDescending(e => e.StartedAt)
                .FirstOrDefault();
        }

        public async Task<IList<WpStockCountEventItem>> FetchAndCacheStockCountEventItemsAsync(
            Supplier supplier,
            int eventId)
        {
            // Whatever the cloud returns is written to the cache and returned unchanged, so the
            // two stay identical after this call.
            var stockCountEventItems = await _fetch.GetStockCountEventItemsAsync(supplier, eventId);

            _stockCountRepository.UpsertStockCountEventItems(supplier, stockCountEventItems);

            return stockCountEventItems;
        }

        public IList<WpStockCountEventItem> GetStockCountEventItems(Supplier supplier, int eventId)
        {
            return _stockCountRepository.GetStockCountEventItems(supplier, eventId);
        }

        public async Task<WpStockCountEvent> CancelAnyOngoingStockCountEventAndStartNewEventAsync(
            Supplier supplier,
            int branchId,
            int supervisorId)
        {
            // The cache is refreshed from the cloud first, so the latest event checked below
            // reflects cloud state rather than a stale local copy.
            await FetchAndCacheStockCountEventsAsync(supplier, branchId);

            //Cancelled any ongoing stock count event if there is one
            var ongoingStockCountEvent = GetLatestStockCountEventForBranch(supplier, branchId, supervisorId);

            // Only a latest event whose status is "started" is cancelled. For example, if the
            // newest event is "ended", nothing is cancelled and a new event is started alongside
            // it.
            if (ongoingStockCountEvent != null && ongoingStockCountEvent.Status == "started")
            {
                await CancelStockCountEventAsync(supplier, ongoingStockCountEvent);
            }

            return await StartStockCountEventAsync(supplier, branchId, supervisorId);
        }

        /// <summary>
        /// Batch wrapper that will insert into cloud and correspondingly save the changes on the local database cache
        /// Inserting Stock Counted Stock Count Event Items as well as its corresponding images
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="stockCountEventItems"></param>
        /// <param name="stockCountEvent"></param>
        /// <returns></returns>
        public async Task<IList<WpStockCountEventItem>> SubmitStockCountEventItemsAsync(
            Supplier supplier,
            IList<WpStockCountEventItem> stockCountEventItems,
            WpStockCountEvent stockCountEvent)
        {
            // Runs synchronously before any item is posted, replacing each photo's local path with
            // the uploaded media Id and SourceUrl so the posted items refer to cloud images.
            UploadImagesToCloudAsync(supplier, stockCountEventItems);

            var returnedStockCountEventItems = new List<WpStockCountEventItem>();
            // Items are posted in sequential batches of 2000 (for example, 4500 items go out as
            // 2000, 2000 and 500). If a later batch throws, the earlier batches have already been
            // posted.
            foreach (var batchedList in stockCountEventItems.Batch(2000))
            {
                var returnedItems = await _fetch.PostStockCountEventItemsAsync(supplier, batchedList.ToList(), stockCountEvent.Id);
                returnedStockCountEventItems.AddRange(returnedItems);
            }

            // Analytics records the count the cloud returned, which may differ from the number
            // submitted.
            AnalyticsServiceUtil.TrackSubmitStockCountEvent(
                _analyticsService, 
                stockCountEvent, 
                returnedStockCountEventItems.Count());

            return returnedStockCountEventItems;
        }

        /// <summary>
        /// Only StockCountCartItem entries are converted and other cart lines are skipped. Take
        /// numbers are fixed at 1, and eventId defaults to 0 when the event is not yet known.
        /// </summary>
        public IList<WpStockCountEventItem> GetStockCountEventItemsFromCartItems(Supplier supplier, IList<CartLineItem> cartItems, int userId,int eventId=0)
        {
            var items = new List<WpStockCountEventItem>();
            foreach (var lineItem in cartItems)
            {
                if (lineItem is StockCountCartItem cartItem)
                {
                    var stockCountEventItem = new WpStockCountEventItem
                    {
                        ParentProductId = cartItem.Product.Id,
                        ProductId = cartItem.StockCountProductId,
                        UpdatedAt = DateTime.UtcNow,
                        EventId = eventId,
                        UserId = userId,
                        TakeNumber = 1,
                        ItemTakeNumber = 1,
                        Batch = cartItem.BatchNumber,
                        SystemPrice = cartItem.ProductUnitPrice,
                        SellingPrice = cartItem.StockCountItemCurrentPrice,
                        Quantity = cartItem.StockCountQuantity,
                        DamagedQuantity = cartItem.StockCountDamagedQuantity,
                        Uom = cartItem.StockCountSelectedAttributeOption,
                        DamagedItemImages = cartItem.DamagedItemPhotos?.Select(ToWpImage).ToList(),
                        Remark = cartItem.Remark
                    };
                    items.Add(stockCountEventItem);
                }
            }

            return items;
        }

        /// <summary>
        /// Wraps a damaged-item photo as a WpImage whose Url is the local path still waiting to be
        /// uploaded.
        /// </summary>
        private WpImage ToWpImage(DamagedStockCountItemPhoto image)
        {
            return new WpImage
            {
                Url = image.ImageToUploadPath
            };
        }

        #region Stock Count Offline Handling

        public WpStockCountEvent InsertPendingStockCount(WpStockCountEvent stockCountEvent, Supplier supplier)
        {
            // An Id of 0 gets a temporary local id: the 32-bit hash of the current UTC tick count,
            // which can be negative.
            if (stockCountEvent.Id == 0)
            {
                stockCountEvent.Id = DateTime.UtcNow.Ticks.GetHashCode();
            }

            if (stockCountEvent.OfflineableId.IsNullOrEmpty())
            {
                // The offline id joins the UTC time, to the second, with the branch id. It is the
                // key later used to remove the entry from the offline queue and to find its
                // offline task.
                stockCountEvent.OfflineableId = $"{DateTime.UtcNow:yyyy-MM-dd-HH-mm-ss}_{stockCountEvent.BranchId}";
            }

            _stockCountRepository.InsertPendingStockCountEvent(supplier, stockCountEvent);

            AnalyticsServiceUtil.TrackPendingStockCountEvent(_analyticsService, stockCountEvent);

            return stockCountEvent;
        }

        /// <summary>
        /// Replays one pending event by branching on its status. "cancelled" is posted as a cancel.
        /// "pending-started" only starts a new event. Any other status starts a new event, posts
        /// its items and ends it. Exceptions are turned into failed results instead of being
        /// thrown.
        /// </summary>
        private async Task<TransactionResult<WpStockCountEvent>> SubmitOfflineStockCountEventToCloudAsync(
            Supplier supplier,
            WpStockCountEvent stockCountEvent)
        {
            try
            {
                // The replayed count is always treated as a first take.
                stockCountEvent.CurrentTakeNumber = 1;

                var branchId = stockCountEvent.BranchId;
                var supervisorId = stockCountEvent.SupervisorId;
                // A null status is treated as an empty string and so follows the full start,
                // submit and end path.
                var status = stockCountEvent.Status ?? "";

                if (status == "cancelled")
                {
                    var cancelledStockCountEvent = await CancelStockCountEventAsync(supplier, stockCountEvent);
                    return TransactionResult<WpStockCountEvent>.GetSuccessfulTransactionResult(cancelledStockCountEvent);
                }

                // Any started event for the branch and supervisor is cancelled and a fresh cloud
                // event is created. The items are then attached to this new event's Id, not to the
                // pending event's id.
                var committedStockCountEvent = await CancelAnyOngoingStockCountEventAndStartNewEventAsync(supplier, branchId, supervisorId);

                var stockCountEventItems = stockCountEvent.ItemList;

                if (status == "pending-started")
                {
                    //Simply just start the stock count event without any items
                    return TransactionResult<WpStockCountEvent>.GetSuccessfulTransactionResult(committedStockCountEvent);
                }

                //We can proceed to insert the items in cloud and update our local database cache
                await SubmitStockCountEventItemsAsync(supplier, stockCountEventItems, committedStockCountEvent);

                // EndStockCountEventAsync sets Status on committedStockCountEvent itself. The
                // result returned below therefore carries "ended" or "approved", which the caller
                // compares with its expected status.
                await EndStockCountEventAsync(supplier, committedStockCountEvent);
                
                return TransactionResult<WpStockCountEvent>.GetSuccessfulTransactionResult(committedStockCountEvent);
            }
            catch (Exception e) when (e.IsWebException())
            {
                return TransactionResult<WpStockCountEvent>.GetFailedDueToInternetTransactionResult(e);
            }
            catch (Exception e)
            {
                return TransactionResult<WpStockCountEvent>.GetFailedTransactionResult(e);
            }
        }

        /// <summary>
        /// A helper method which uploads item images of damaged stock count items first to WordPress Media Library endpoint
        /// and retrieve a URL on which to refer to and update the corresponding
        /// </summary>
        /// <param name="stockCountEventItems"></param>
        private void UploadImagesToCloudAsync(
            Supplier supplier,
            IList<WpStockCountEventItem> stockCountEventItems)
        {
            // uploading images
            foreach (var stockCountEventItem in stockCountEventItems)
            {
                // Items without damaged photos need no upload.
                if (stockCountEventItem.DamagedItemImages.IsNullOrEmpty())
                {
                    continue;
                }

                foreach (var damagedItemPhoto in stockCountEventItem.DamagedItemImages)
                {
                    // Url is still the local file path here; the whole file is read into memory
                    // before upload.
                    var stream = new MemoryStream(File.ReadAllBytes(damagedItemPhoto.Url));
                    // Blocks on each photo upload one after another, so the caller waits for
                    // every upload before any item batch is posted; a failed upload throws out of
                    // the whole submission.
                    var postMedia = Task.Run(() => _fetch.UploadMedia(supplier, $"ProofOfDamage", stream)).GetAwaiter().GetResult();
                    // Overwriting Id and Url on the same image objects is how the item posted next
                    // ends up referring to the uploaded media.
                    damagedItemPhoto.Id = postMedia.Id;
                    damagedItemPhoto.Url = postMedia.SourceUrl;
                }
            }
        }

        public IList<WpStockCountEvent> GetPendingStockCountEvents(Supplier supplier)
        {
            return _stockCountRepository.GetPendingStockCountList(supplier);
        }

        /// <summary>
        /// Returns true only when the cloud replay succeeds. In that case the cache, offline queue,
        /// inventory and any offline task are updated and listeners are notified.
        /// </summary>
        public async Task<bool> TryPlacePendingStockCountEventAsync(WpStockCountEvent stockCountEvent)
        {
            AnalyticsServiceUtil.TrackOfflineStockCountEvent(_analyticsService, stockCountEvent);

            //Blindly reset the Stock Count ID in case
            stockCountEvent.Id = 0;

            // A pending event with no timestamp (DateTime.MinValue) is stamped with the current
            // UTC time.
            if (stockCountEvent.OfflineableTimestamp.CompareTo(DateTime.MinValue) == 0)
            {
                stockCountEvent.OfflineableTimestamp = DateTime.UtcNow;
            }

            // The supplier comes from the current session, not from the event.
            var supplier = _session.Supplier;

            var wpStockCountTransacton = await SubmitOfflineStockCountEventToCloudAsync(supplier, stockCountEvent);

            var offlineStockCountId = stockCountEvent.OfflineableId;
            // Must match the status that EndStockCountEventAsync assigns, so only a fully
            // submitted count passes the check below.
            var expectedSubmittedStatus = _settings.CloudSettings.SettingsStock.StockCountRequiresApproval ? "ended" : "approved";

            if (wpStockCountTransacton.IsSuccessful)
            {
                var wpStockCountEvent = wpStockCountTransacton.Value;
                // Only a fully submitted count updates local inventory. A "pending-started" replay
                // returns the newly started event and a cancelled one returns "cancelled", so
                // neither changes inventory.
                if (wpStockCountEvent.Status == expectedSubmittedStatus)
                {
                    //Finalized stock count to update local cache inventory
                    _productRepository.UpdateProductInventoryInLocalDatabase(supplier, stockCountEvent.BranchId, stockCountEvent.ItemList);
                }

                // The queue entry is found by the offline id read before the transaction. Removing
                // it keeps the same count from being replayed again.
                _stockCountRepository.RemoveFromOfflineQueue(supplier, offlineStockCountId);

                _stockCountRepository.UpsertStockCountEvent(supplier, wpStockCountEvent);

                var repIdOrNull = _session.CurrentUser?.Id;
                var customerUserIdOrNull = stockCountEvent.CustomerUserId;

                //We need to modify the online task as well as the local cache if we specifically went offline
                if (_appConfiguration.IsRepOrDrive && repIdOrNull != null && customerUserIdOrNull != null)
                {
                    var wpTask = _taskRepository.GetStockCountOfflineTask(supplier, repIdOrNull.Value, offlineStockCountId);
                    if (wpTask != null)
                    {
                        // Links the offline task to the cloud event's new Id.
                        _taskRepository.UpsertPendingStockCountTaskAndUpdateToLocalDatabase(supplier, wpTask, repIdOrNull.Value, customerUserIdOrNull.Value, wpStockCountEvent.Id);
                    }
                }

                // The message carries the pending event as submitted, not the event returned by
                // the cloud.
                MessagingCenter.Send<object, WpStockCountEvent>(this, "PendingStockCountSubmittedToCloud", stockCountEvent);

                return true;
            }

            if (wpStockCountTransacton.IsFailed)
            {
                var exception = wpStockCountTransacton.Exception;
                var errorMessage = exception.Message;

                // The error message is stored with the pending event so it stays queued and marked
                // failed.
                _stockCountRepository.MarkPendingOfflineStockCountEventAsFailed(supplier, stockCountEvent, errorMessage);

                MessagingCenter.Send<object, WpStockCountEvent>(this, "PendingStockCountFailedToBePlacedToCloud", stockCountEvent);
            }

            // Also reached when the result is neither successful nor failed; no pending state is
            // changed in that case.
            return false;
        }

        /// <summary>
        /// Super representatives, and users without the sales_rep_role role, see every event. A
        /// sales rep sees an event when its supervisor is a representative visible to them or its
        /// branch is one of their visible branches. For example, an event at a hidden branch still
        /// shows if its supervisor is a visible rep.
        /// </summary>
        private IList<WpStockCountEvent> FilterByUserAndVisibleBranches(IList<WpStockCountEvent> stockEvents, WpUser user, Supplier supplier)
        {
            // Null or empty input is returned as is, before any repository lookup.
            if (stockEvents.IsNullOrEmpty())
            {
                return stockEvents;
            }

            if (user.IsSuperRepresentative())
            {
                return stockEvents;
            }

            // Null role lists, null roles and null role ids are tolerated. The role id match
            // ignores case.
            var isRepRole = (user.Roles ?? new List<WpRole>())
                .Where(i => i != null)
                .ToList()
                .Any(i => "sales_rep_role".Equals(i.Id ?? "", System.StringComparison.OrdinalIgnoreCase));
            if (!isRepRole)
            {
                return stockEvents;
            }

            var branches = _branchRepository.GetUserVisibleBranches(supplier, user, true);
            var visibleBranches = branches.Select(i => i.Id).ToList();

            var representatives = _userRepository.GetRepresentatives(supplier);
            var visibleReps = _userIntegrityService.GetRepresentativesVisibleTo(user, representatives) ?? new List<WpUser>();
            var visibleRepresentativeIds = visibleReps.Select(i => i.Id).ToList();

            stockEvents = stockEvents.Where(i =>
                    visibleRepresentativeIds.Contains(i.SupervisorId) || visibleBranches.Contains(i.BranchId))
                .ToList();

            return stockEvents;
        }
        #endregion
    }
}
