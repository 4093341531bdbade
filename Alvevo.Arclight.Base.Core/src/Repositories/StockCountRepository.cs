/*
 * Keeps a local, per-supplier-subdomain cache of stock count events, their items and order prompt
 * history, and a separate offline queue of stock count events. Remote data comes through the fetch
 * service, gets its Branch filled in from the branch repository where Annotate is called, and is
 * written with Upsert keyed by the supplier's subdomain. Order prompt history is either fetched
 * ready-made or assembled from recent approved stock count events plus the representative's sales
 * orders. Both history paths run inside the cooldown service under the same per-branch key and
 * replace the list stored under "SCE_{branchId}". The offline queue lives under
 * OfflineStockCountDatabaseKey and is matched by OfflineableId for insert, update, failure marking
 * and removal.
 */
using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq;
using Query = Alvevo.SharedLibrary.Services.LiteDbQueryBuilder;
using System.Threading.Tasks;
using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    public class StockCountRepository : IStockCountRepository
    {
        /// <summary>
        /// Collection key for the offline queue, passed to every database call that reads or writes
        /// pending stock count events, so they are kept apart from the synced events stored without
        /// a key.
        /// </summary>
        public const string OfflineStockCountDatabaseKey = "OfflineStockCountDatabaseKey";
        private readonly IBranchRepository _branchRepository;
        private readonly IFetchService _fetch;
        private readonly IDatabaseService _database;
        private readonly ICooldownService _cooldown;

        public StockCountRepository(IBranchRepository branchRepository, IFetchService fetch, IDatabaseService database, ICooldownService cooldown)
        {
            _branchRepository = branchRepository;
            _fetch = fetch;
            _database = database;
            _cooldown = cooldown;
        }

        /// <summary>
        /// Mutates each event in place by looking up its BranchId with the branch repository, so
        /// callers see Branch populated on the same objects they later store.
        /// </summary>
        private void Annotate(Supplier supplier, IList<WpStockCountEvent> fetchedData)
        {
            foreach (var d in fetchedData)
            {
                var branchId = d.BranchId;
                var branch = _branchRepository.GetBranch(supplier, branchId);

                d.Branch = branch;
            }
        }

        private void Annotate(Supplier supplier, WpStockCountEvent stockEvent)
        {
            var branchId = stockEvent.BranchId;
            var branch = _branchRepository.GetBranch(supplier, branchId);

            stockEvent.Branch = branch;
        }

        /// <summary>
        /// The supplier-wide fetch is annotated before the upsert, so cached events carry their
        /// Branch; the returned list is the same annotated list.
        /// </summary>
        public async Task<IList<WpStockCountEvent>> FetchAndCacheStockCountEventsAsync(Supplier supplier)
        {
            var fetchedData = await _fetch.GetStockCountEventsAsync(supplier);
            Annotate(supplier, fetchedData);
            _database.Upsert(supplier.Subdomain, fetchedData);

            return fetchedData;
        }

        /// <summary>
        /// Branch-scoped fetch; unlike the supplier-wide overload it stores the events as fetched,
        /// without calling Annotate.
        /// </summary>
        public async Task<IList<WpStockCountEvent>> FetchAndCacheStockCountEventsAsync(Supplier supplier, int branchId)
        {
            var fetchedData = await _fetch.GetStockCountEventsAsync(supplier, branchId);
            _database.Upsert(supplier.Subdomain, fetchedData);

            return fetchedData;
        }

        public IList<WpStockCountEvent> GetStockCountEvents(Supplier supplier, WpUser customer = null)
        {
            // With no customer the query has no conditions and returns every cached event for the
            // subdomain; otherwise the BranchId condition is added to the same builder that is
            // converted on the return line.
            var query = Query.NewQuery();

            if (customer != null)
            {
                query.Equals("BranchId", customer.BranchId).ToQuery();
            }

            return _database.Get<WpStockCountEvent>(supplier.Subdomain, query.ToQuery());
        }

        public IList<WpStockCountEvent> GetStockCountEvents(Supplier supplier, int branchId, int? supervisorId = null)
        {
            // BranchId is always applied, and SupervisorId is added only when supervisorId has a
            // value, so a null supervisor returns every supervisor's events for that branch.
            var query = Query.NewQuery();

            query.Equals("BranchId", branchId);

            if (supervisorId.HasValue)
            {
                query.Equals("SupervisorId", supervisorId).ToQuery();

            }
            
            return _database.Get<WpStockCountEvent>(supplier.Subdomain, query.ToQuery());
        }

        /// <summary>
        /// Lookup row mapping a product to its variation ids, used to turn a sales-order line
        /// item's variation id back into its parent product id.
        /// </summary>
        struct ProductAndVariationIds
        {
            public int ProductId { get; set; }
            public List<int> VariationIds { get; set; }
        }

        public async Task FetchAndCacheOrderPromptHistoryAsyncFromStockCountEvents(Supplier supplier, int representativeId, int? branchId, int count, int? supervisorId = null, bool isForced = false)
        {

            // Without a supplier or a branch id the method does nothing; nothing is fetched or
            // cleared.
            if (supplier != null && branchId.HasValue)
            {
                var POSCooldownSeconds = 30;

                // The cooldown key is shared with FetchAndCacheOrderPromptHistoryAsync, so both
                // history paths are throttled together per branch; isForced is handed on to the
                // cooldown service.
                await _cooldown.Run(supplier, $"stock_count_event_{branchId}", async () => {
                    // Refreshes the branch's cached events first so the local query below sees
                    // current statuses.
                    IList<WpStockCountEvent> stockCountEvents = await FetchAndCacheStockCountEventsAsync(supplier, branchId.Value);

                    // Keeps only events whose Status is in StatusesForCountAndOrder, newest Id
                    // first, limited to count.
                    var approvedStockCountEventList = GetStockCountEvents(supplier, branchId.Value, supervisorId).
                        Where(stockCount => WpStockCountEvent.StatusesForCountAndOrder.Contains(stockCount.Status)).
                        OrderByDescending(x => x.Id).
                        Take(count);

                    if (approvedStockCountEventList.Any())
                    {
                        // The order window runs from midnight of the earliest event start day to
                        // midnight after the latest one, so events started on day D1 and day D3
                        // request orders from the start of D1 to the start of the day after D3.
                        var salesOrders = await _fetch.GetRepresentativeOrdersBasedOnDateFromCachedApiV4Async(supplier,
                            representativeId: representativeId,
                            statuses: WpOrderStatuses.SalesOrderStatusSlugs,
                            createdAtMin: approvedStockCountEventList.Min(x => x.StartedAt.Date),
                            createdAtMax: approvedStockCountEventList.Max(x => x.StartedAt.Date.AddDays(1)));

                        var fetchedData = new List<WpOrderPromptHistory>();
                        var productAndVariationsTable = new List<ProductAndVariationIds>();
                        var fetchTasks = new List<Task>();
                        // One lock guards the product lookup table and the result list, because
                        // each event's work runs concurrently in Task.Run.
                        var listLock = new object();

                        foreach (var stockCount in approvedStockCountEventList)
                        {
                            var task = Task.Run(async () => {
                                var eventItemFetchData = await _fetch.GetStockCountEventItemsAsync(supplier, stockCount.Id);

                                if (eventItemFetchData != null)
                                {
                                    var productIds = eventItemFetchData.Select(x => x.ProductId).ToList();

                                    bool hasMissingProducts;
                                    lock (listLock)
                                    {
                                        // True when any product id of this event is not yet in the
                                        // lookup table; only then are products fetched.
                                        hasMissingProducts = productIds.All(x => productAndVariationsTable.Select(row => row.ProductId).Contains(x)) == false;
                                    }
                                    if (hasMissingProducts)
                                    {
                                        // All of this event's product ids are requested, and every
                                        // returned product adds a row of its variation ids.
                                        var products = await _fetch.GetProductsFromCachedApiV4ByIdsAsync(supplier, productIds);
                                        lock (listLock)
                                        {
                                            foreach (var product in products)
                                            {
                                                var productVariationTable = new ProductAndVariationIds() { ProductId = product.Id, VariationIds = product.Variations.Select(i => i.Id).ToList() };
                                                productAndVariationsTable.Add(productVariationTable);
                                            }
                                        }
                                    }

                                    var history = new WpOrderPromptHistory()
                                    {
                                        Id = stockCount.Id,
                                        BranchId = stockCount.BranchId,
                                        EventDate = stockCount.EventDate,
                                        SupervisorId = stockCount.SupervisorId,
                                        StartedAt = stockCount.StartedAt,
                                        Status = stockCount.Status,
                                        CurrentTakeNumber = stockCount.CurrentTakeNumber,
                                        StockCountEventItems = eventItemFetchData,
                                        OrderHistoryQuantity = salesOrders.
                                            Where(order => order.DocumentDate.HasValue && order.DocumentDate.Value.ToLocalTime().Date == stockCount.StartedAt.Date).
                                            SelectMany(order => order.LineItems).
                                            GroupBy(lineItem => lineItem.ProductId).
                                            Select(lineItemGroup => new OrderHistoryQuantity()
                                            {
                                                ProductId = productAndVariationsTable.FirstOrDefault(x => x.VariationIds.Contains(lineItemGroup.Key.GetValueOrDefault())).ProductId,
                                                VariationId = lineItemGroup.Key,
                                                VariationQuantity = lineItemGroup.DefaultIfEmpty().Sum(lineItem => lineItem.Quantity),
                                            })
                                    };
                                    lock (listLock)
                                    {
                                        fetchedData.Add(history);
                                    }

                                }
                            });

                            fetchTasks.Add(task);
                        }

                        // Events whose item fetch returned null add no history entry, so
                        // fetchedData can be shorter than the event list.
                        await Task.WhenAll(fetchTasks);

                        // Tasks finish in any order, so the results are re-sorted newest Id first
                        // before storing.
                        fetchedData = fetchedData?.OrderByDescending(x => x.Id).ToList();

                        // The stored list is read before replacing so ReplaceBulk receives both
                        // the old and the new entries.
                        var currentList = GetOrderPromptHistory(supplier, branchId);

                        // When nothing was assembled the stored history is left untouched rather
                        // than replaced with an empty list.
                        if (fetchedData.Any())
                        {
                            var key = GetKeyWithBranchId("SCE", branchId);
                            _database.ReplaceBulk(supplier.Subdomain, key, currentList, fetchedData);
                        }
                    }
                }, POSCooldownSeconds, isForced);

            }
        }

        /// <summary>
        /// Same cooldown key and 30-second window as the event-based path, but the history comes
        /// ready from the fetch service, limited to count entries, and is stored whether or not it
        /// is empty.
        /// </summary>
        public async Task FetchAndCacheOrderPromptHistoryAsync(Supplier supplier, int? branchId, int count = 4, bool isForced = false)
        {

            if (supplier != null && branchId.HasValue)
            {
                var POSCooldownSeconds = 30;

                await _cooldown.Run(supplier, $"stock_count_event_{branchId}", async () => {
                    var fetchedData = await _fetch.GetOrderPromptHistoryAsync(supplier, count, branchId.Value);
                    var currentList = GetOrderPromptHistory(supplier, branchId);

                    var key = GetKeyWithBranchId("SCE", branchId);
                    _database.ReplaceBulk(supplier.Subdomain, key, currentList, fetchedData);
                }, POSCooldownSeconds, isForced);
            }
        }

        /// <summary>
        /// Returns an empty list, not null, when supplier or branchId is missing; otherwise reads
        /// everything stored under the branch's "SCE" key.
        /// </summary>
        public IList<WpOrderPromptHistory> GetOrderPromptHistory(Supplier supplier, int? branchId)
        {
            var data = new List<WpOrderPromptHistory>();
            var query = Query.NewQuery();

            if (supplier != null && branchId != null)
            {
                var key = GetKeyWithBranchId("SCE", branchId);
                data = _database.Get<WpOrderPromptHistory>(supplier.Subdomain, key, query.ToQuery());
            }

            return data;
        }

        /// <summary>
        /// Annotates before storing so the cached event and the returned object both have Branch
        /// set.
        /// </summary>
        public WpStockCountEvent UpsertStockCountEvent(Supplier supplier, WpStockCountEvent stockCountEvent)
        {
            Annotate(supplier, stockCountEvent);
            _database.Upsert(supplier.Subdomain, stockCountEvent);
            return stockCountEvent;
        }

        public void UpsertStockCountEvents(Supplier supplier, IEnumerable<WpStockCountEvent> stockCountEvents)
        {
            Annotate(supplier, stockCountEvents.ToList());
            _database.Upsert(supplier.Subdomain, stockCountEvents);
        }

        /// <summary>
        /// Builds per-branch storage keys: ("SCE", 7) gives "SCE_7", and a null branch id leaves
        /// the key as "SCE".
        /// </summary>
        private string GetKeyWithBranchId(string key, int? branchId)
        {
            return branchId != null ? $"{key}_{branchId}" : key;
        }


        public IList<WpStockCountEventItem> GetStockCountEventItems(Supplier supplier, int eventId)
        {
            // Items are read only from the local cache, filtered by the EventId they belong to.
            var query = Query.NewQuery().Equals("EventId", eventId).ToQuery();
            return _database.Get<WpStockCountEventItem>(supplier.Subdomain, query);
        }

        public void UpsertStockCountEventItems(Supplier supplier, IList<WpStockCountEventItem> stockCountEventItems)
        {
            _database.Upsert(supplier.Subdomain, stockCountEventItems);
        }

        public void RemoveFromOfflineQueue(Supplier supplier, string deleteId)
        {
            // A null or empty id returns early, so no delete query is built from it.
            if (deleteId.IsNullOrEmpty())
            {
                return;
            }

            var query = Query.NewQuery().
                Equals("OfflineableId", deleteId);

            _database.Delete<WpStockCountEvent>(supplier.Subdomain, OfflineStockCountDatabaseKey, query.ToQuery());
        }

        public IList<WpStockCountEvent> GetPendingStockCountList(Supplier supplier)
        {
            // Returns the whole offline queue regardless of status or branch.
            return _database.GetAll<WpStockCountEvent>(supplier.Subdomain, OfflineStockCountDatabaseKey);
        }

        public IList<WpStockCountEvent> GetStartedPendingStockCountList(Supplier supplier, WpUser customer = null)
        {
            // Only queued events still in "pending-started" are returned, optionally narrowed to
            // the customer's branch.
            var query = Query.NewQuery().Equals("Status", "pending-started");

            if (customer != null)
            {
                query.Equals("BranchId", customer.BranchId).ToQuery();
            }

            return _database.Get<WpStockCountEvent>(supplier.Subdomain, OfflineStockCountDatabaseKey, query.ToQuery());
        }


        public void InsertPendingStockCountEvent(Supplier supplier, WpStockCountEvent stockCountEvent)
        {
            var query = Query.NewQuery().
                            Equals("OfflineableId", stockCountEvent.OfflineableId);

            // Looks up an existing queued entry with the same OfflineableId so the same offline
            // event is not queued twice.
            var originalStockCountEvent = _database.GetOne<WpStockCountEvent>(supplier.Subdomain, OfflineStockCountDatabaseKey, query.ToQuery());

            if (originalStockCountEvent == null)
            {
                _database.Insert(supplier.Subdomain, OfflineStockCountDatabaseKey, stockCountEvent);
            }
            else
            {
                //we updated the status of offline stock count event
                if (originalStockCountEvent != null &&
                    originalStockCountEvent.Status == "pending-started")
                {
                    // Only the item list and status are copied onto the stored entry; its other
                    // fields keep their queued values. An entry already past "pending-started" is
                    // left unchanged and the incoming event is dropped.
                    originalStockCountEvent.ItemList = stockCountEvent.ItemList;
                    originalStockCountEvent.Status = stockCountEvent.Status;
                    _database.Upsert(supplier.Subdomain, OfflineStockCountDatabaseKey, originalStockCountEvent);
                }
            }
        }

        public void MarkPendingOfflineStockCountEventAsFailed(Supplier supplier, WpStockCountEvent stockCountEvent, string errorMessage)
        {
            var query = Query.NewQuery().
                            Equals("OfflineableId", stockCountEvent.OfflineableId);

            // An event with no queued entry is ignored; otherwise the failure flag and message are
            // saved on the stored copy, not on the passed object.
            var originalStockCountEvent = _database.GetOne<WpStockCountEvent>(supplier.Subdomain, OfflineStockCountDatabaseKey, query.ToQuery());

            if (originalStockCountEvent != null)
            {
                originalStockCountEvent.IsSubmissionFailed = true;
                originalStockCountEvent.SubmissionErrorMessage = errorMessage;
                _database.Upsert(supplier.Subdomain, OfflineStockCountDatabaseKey, originalStockCountEvent);
            }
        }
    }
}
