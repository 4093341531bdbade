using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    /// <summary>
    /// use to fetch and access stock count events.
    /// </summary>
    public interface IStockCountRepository
    {
        /// <summary>
        /// Fetch all stock count events and cache it.
        /// </summary>
        /// <param name="supplier"></param>
        /// <returns></returns>
        Task<IList<WpStockCountEvent>> FetchAndCacheStockCountEventsAsync(Supplier supplier);

        /// <summary>
        /// Fetch and cache the stock count events based on branch id.
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="branchId"></param>
        /// <returns></returns>
        Task<IList<WpStockCountEvent>> FetchAndCacheStockCountEventsAsync(Supplier supplier, int branchId);

        /// <summary>
        /// Get list of stock count events with appropriate filter of user role.
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="customer"></param>
        /// <returns></returns>
        IList<WpStockCountEvent> GetStockCountEvents(Supplier supplier, WpUser customer = null);

        /// <summary>
        /// Get list of stock count events based on branch id.
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="branchId"></param>
        /// <param name="supervisorId">For VM only!</param>
        /// <returns></returns>
        IList<WpStockCountEvent> GetStockCountEvents(Supplier supplier, int branchId, int? supervisorId = null);

        /// <summary>
        /// Fetch and cache all order Prompt History with appropriate filter of user role.
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="representativeId">Given when filtering by Sale Representative</param>
        /// <param name="branchId"></param>
        /// <param name="count">Maximum count to be cached</param>
        /// <param name="supervisorId">Given when filtering by Sale Representative and Branch</param>
        /// <param name="isForced">If it is forced, this will override the elapsed time</param>
        /// <returns></returns>
        Task FetchAndCacheOrderPromptHistoryAsyncFromStockCountEvents(Supplier supplier,
            int representativeId,
            int? branchId,
            int count,
            int? supervisorId = null,
            bool isForced = false);
        
        /// <summary>
        /// Fetch and cache all order Prompt History with appropriate filter of user role
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="branchId"></param>
        /// <param name="count"></param>
        /// <param name="isForced"></param>
        /// <returns></returns>
        Task FetchAndCacheOrderPromptHistoryAsync(Supplier supplier, int? branchId, int count = 4, bool isForced = false);

        /// <summary>
        /// Gets all order Prompt History from the cache
        /// </summary>
        /// <returns></returns>
        IList<WpOrderPromptHistory> GetOrderPromptHistory(Supplier supplier, int? branchId);

        /// <summary>
        /// Get list of stock count event items based on list of event id.
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="eventId"></param>
        /// <returns></returns>
        IList<WpStockCountEventItem> GetStockCountEventItems(Supplier supplier, int eventId);

        /// <summary>
        /// Insert or update the stock count event.
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="stockCountEvent"></param>
        /// <returns></returns>
        WpStockCountEvent UpsertStockCountEvent(Supplier supplier, WpStockCountEvent stockCountEvent);

        /// <summary>
        /// Insert or update the stock count event items.
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="stockCountEventItems"></param>
        void UpsertStockCountEventItems(Supplier supplier, IList<WpStockCountEventItem> stockCountEventItems);

        /// <summary>
        /// Update the stock count event and stock count event items.
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="stockCountEvents"></param>
        void UpsertStockCountEvents(Supplier supplier, IEnumerable<WpStockCountEvent> stockCountEvents);

        /// <summary>
        /// Removes any pending Stock Counts and its items from the cache that match the event Id. Cached stock Counts are handled differently
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="deletedId"></param>
		void RemoveFromOfflineQueue(Supplier supplier, string deletedId);

        /// <summary>
        /// Gets all pending stock count events. The stock count events have their items populated.
        /// </summary>
        /// <param name="supplier"></param>
        /// <returns></returns>
        IList<WpStockCountEvent> GetPendingStockCountList(Supplier supplier);

        /// <summary>
        /// Gets all started pending stock count events.
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="customer"></param>
        /// <returns></returns>
        IList<WpStockCountEvent> GetStartedPendingStockCountList(Supplier supplier, WpUser customer = null);

        /// <summary>
        /// Inserts a stock count event whether it can't connect to the internet and quues the request, as well as its items in the cache.
        /// Replaces the quued request and items in the cache if it exists.
        /// </summary>
        /// <param name="stockCountEvent"></param>
        void InsertPendingStockCountEvent(Supplier supplier, WpStockCountEvent stockCountEvent);

        /// <summary>
        /// Marks the stock count event as failed to store the error message
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="stockCountEvent"></param>
        /// <param name="errorMessage"></param>
        void MarkPendingOfflineStockCountEventAsFailed(Supplier supplier, WpStockCountEvent stockCountEvent, string errorMessage);
    }
}
