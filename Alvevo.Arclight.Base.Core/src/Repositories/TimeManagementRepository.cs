/*
 * Caches and posts time management items per supplier, keyed by the supplier's subdomain. The
 * absent-list refresh fetches a representative's items with action type "absent", reads the
 * matching stored items and hands both lists to ReplaceBulk. A new item goes to the cloud first
 * and is upserted locally only after the post returns. API errors from the post are turned into
 * time management exceptions.
 */
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Exceptions;
using Alvevo.Arclight.Base.Core.Models.Tasks.Exceptions;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.SharedLibrary.Services;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    public class TimeManagementRepository : ITimeManagementRepository
    {

        private readonly IDatabaseService _database;
        private readonly IFetchService _fetch;

        public TimeManagementRepository(IDatabaseService database,
            IFetchService fetch)
        {
            _database = database;
            _fetch = fetch;
        }

        public async Task FetchAndCacheRepresentativeAbsentListAsync(Supplier supplier, int representativeId)
        {
            var newTimeManagements = await _fetch.GetRepresentativeAbsentList(supplier, representativeId, "absent");
            var oldTimeManagements = GetRepresentativeAbsentList(supplier, representativeId);
            _database.ReplaceBulk(supplier.Subdomain, oldTimeManagements, newTimeManagements);
        }

        public IList<WpTimeManagementItem> GetRepresentativeAbsentList(Supplier supplier, int representativeId)
        {
            var query = LiteDbQueryBuilder.NewQuery();
            // VisitorId holds the representative ID here, and the filter uses the same "absent"
            // value the fetch passes, so the stored slice given to ReplaceBulk matches the fetched
            // slice.
            query.Equals("VisitorId", representativeId);
            query.Equals("ActionType", "absent");
            return _database.Get<WpTimeManagementItem>(supplier.Subdomain, query.ToQuery());
        }

        public void UpsertTimeManagementItemToDatabase(Supplier supplier, WpTimeManagementItem timeManagementItem)
        {
            _database.Upsert(supplier.Subdomain, timeManagementItem);
        }

        public async Task PostAndUpsertTimeManagementItemAsync(Supplier supplier, WpTimeManagementItem timeManagementItem)
        {
            // If the post throws, the upsert is skipped, so the local store never records an item
            // that the cloud call rejected.
            await PostTimeManagementItemToCloudAsync(supplier, timeManagementItem);
            UpsertTimeManagementItemToDatabase(supplier, timeManagementItem);
        }

        public async Task PostTimeManagementItemToCloudAsync(Supplier supplier, WpTimeManagementItem timeManagementItem)
        {
            try
            {
                await _fetch.PostTimeManagementItemAsync(supplier, timeManagementItem);
            }
            catch (WpException e)
            {
                // Only WpException is translated, using its action-invalid code; any other
                // exception passes to the caller unchanged.
                throw TimeManagementExceptionFactory.Construct(e.GetActionInvalidCode());
            }
        }
    }
}
