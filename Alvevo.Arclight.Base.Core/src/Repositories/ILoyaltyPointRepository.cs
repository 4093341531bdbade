/*
 * Declares loyalty point history access per supplier and customer. The asynchronous fetch methods
 * return no data, and the synchronous getters return a WpLoyaltyPoint.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    public interface ILoyaltyPointRepository
    {
        WpLoyaltyPoint GetCustomerPointHistory(Supplier supplier, int customerId);

        Task FetchAndCachePointHistoryAsync(Supplier supplier, int customerId, int pageSize);

        Task FetchAndCacheOrdersRelatedToPointHistoryAsync(Supplier supplier, int customerId);

        /// <summary>
        /// Takes an explicit limit and page number, while FetchAndCachePointHistoryAsync takes only
        /// a page size.
        /// </summary>
        WpLoyaltyPoint GetConsumerPointHistoryFromApi(Supplier supplier, int customerId, int limit, int pageNumber);
    }
}
