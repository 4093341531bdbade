/*
 * Caches a representative's inventory events in the supplier's local store and queries them by
 * branch, time window and action. The fetch path reads the events already stored, downloads the
 * representative's events, and sets each event's Id from GenerateUniqueId. It then passes the old
 * and new sets together to ReplaceBulk.
 */
using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using LiteDB;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    public class InventoryEventRepository : IInventoryEventRepository
    {
        private readonly IFetchService _fetch;
        private readonly IDatabaseService _database;

        public InventoryEventRepository(IFetchService fetch, IDatabaseService databaseService)
        {
            _fetch = fetch;
            _database = databaseService;
        }

        public async Task FetchAndCacheRepresentativeInventoryEventsAsync(Supplier supplier, int representativeId)
        {
            // Read with no filters, so the query places no limit on which stored events are passed
            // as the old set.
            IList<WpInventoryEvent> currentData = GetRepresentativeInventoryEvents(supplier);
            IList<WpInventoryEvent> allData = await _fetch.GetRepresentativeInventoryEventsAsync(supplier, representativeId);
            // Ids are set on the downloaded events before they are handed to the store.
            AnnotateInventoryEventItems(allData);
            _database.ReplaceBulk(supplier.Subdomain, currentData, allData);
        }

        public IList<WpInventoryEvent> GetRepresentativeInventoryEvents(Supplier supplier, DateTime? fromTimestamp = null, DateTime? toTimestamp = null, int? branchId = null, IList<string> actions = null)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            if (branchId != null)
                queryBuilder.Equals(nameof(WpInventoryEvent.BranchId), branchId);

            // A window is applied only when fromTimestamp is given. A toTimestamp without a
            // fromTimestamp is ignored.
            if (fromTimestamp != null)
            {
                // With no end given, the window spans one day minus a second. For example,
                // starting at midnight ends at 23:59:59 the same day, and starting at 10:00 ends
                // at 09:59:59 the next day.
                if (toTimestamp == null)
                    toTimestamp = GetToTimeStampFromGivenDateTime(fromTimestamp.Value);
                queryBuilder.GreaterThanOrEqual(nameof(WpInventoryEvent.Timestamp), fromTimestamp);
                queryBuilder.LessThanOrEqual(nameof(WpInventoryEvent.Timestamp), toTimestamp);
            }
            // Each action string is wrapped as a BsonValue and matched against PhysicalAction. A
            // null or empty list applies no action filter.
            if (!actions.IsNullOrEmpty())
                queryBuilder.In(nameof(WpInventoryEvent.PhysicalAction), actions.Select(v => new BsonValue(v)).ToArray());

            IList<WpInventoryEvent> storedData = _database.Get<WpInventoryEvent>(supplier.Subdomain, queryBuilder.ToQuery(), 0, int.MaxValue).ToList();
            return storedData;
        }

        private void AnnotateInventoryEventItems(IList<WpInventoryEvent> fetchedData)
        {
            foreach (var i in fetchedData)
            {
                i.Id = i.GenerateUniqueId();
            }
        }

        /// <summary>
        /// Both window bounds are inclusive, which is why one second is subtracted from the next
        /// day.
        /// </summary>
        private DateTime GetToTimeStampFromGivenDateTime(DateTime timestamp)
        {
            return timestamp.AddDays(1).AddSeconds(-1);//get till last day, last minute, last second
        }
    }
}
