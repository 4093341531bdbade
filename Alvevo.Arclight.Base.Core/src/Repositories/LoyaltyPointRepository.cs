/*
 * Caches a customer's loyalty point history for each supplier and collects the orders that history
 * points to. FetchAndCachePointHistoryAsync pulls the history through the fetch service, stamps it
 * with the customer id and upserts it into the supplier's subdomain store. GetCustomerPointHistory
 * reads that cached copy back, and FetchAndCacheOrdersRelatedToPointHistoryAsync builds on it, so
 * it finds order ids only after a prior fetch. GetConsumerPointHistoryFromApi calls the supplier's
 * REST endpoint directly and caches nothing.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.SharedLibrary.Services;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    public class LoyaltyPointRepository : ILoyaltyPointRepository
    {
        private readonly IDatabaseService _database;
        private readonly IFetchService _fetch;
        private readonly IOrderRepository _order;

        public LoyaltyPointRepository(
            IDatabaseService database,
            IFetchService fetch,
            IOrderRepository order)
        {
            _database = database;
            _fetch = fetch;
            _order = order;
        }

        public WpLoyaltyPoint GetCustomerPointHistory(Supplier supplier, int customerId)
        {
            return _database.GetById<WpLoyaltyPoint>(supplier.Subdomain, customerId);
        }

        public async Task FetchAndCachePointHistoryAsync(Supplier supplier, int customerId, int pageSize)
        {
            var pointHistory = await _fetch.GetLoyaltyPointHistoryAsync(supplier, customerId, pageSize);

            if (pointHistory != null)
            {
                // Stamps the record with the requested customer id, the same id
                // GetCustomerPointHistory passes to GetById when it reads the cache.
                pointHistory.CustomerId = customerId;
            }

            _database.Upsert(supplier.Subdomain, pointHistory);
        }

        public async Task FetchAndCacheOrdersRelatedToPointHistoryAsync(Supplier supplier, int customerId)
        {
            var pointHistory = GetCustomerPointHistory(supplier, customerId);

            var orderIds = new List<int>();

            // A missing cache entry or null Logs gives an empty loop, so FetchAndCacheOrders still
            // runs, with an empty list. Logs without an order id are skipped. An order referenced
            // by several logs is added once per log.
            foreach (var log in pointHistory?.Logs ?? new List<WpLoyaltyPointLog>())
            {
                if (log.OrderId != null)
                {
                    orderIds.Add(log.OrderId.Value);
                }
            }

            await _order.FetchAndCacheOrders(supplier, orderIds);
        }

        public WpLoyaltyPoint GetConsumerPointHistoryFromApi(Supplier supplier, int customerId, int limit, int pageNumber)
        {
            // Uses the supplier's Hostname rather than Subdomain. For example, limit 20 and
            // pageNumber 2 end the URL with "?limit=20&page=2".
            var url = $"https://{supplier.Hostname}/wp-json/wc/v1/customers/{customerId}/points?limit={limit}&page={pageNumber}";

            return RestConnectivityService.InvokeSupplierUrlViaHttpClient<WpLoyaltyPoint>(
                url,
                supplier,
                HttpMethod.Get);
        }
    }
}
