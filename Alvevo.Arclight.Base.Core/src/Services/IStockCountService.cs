/*
 * Declares stock count work for a supplier: turning cart items into event items, fetching and
 * caching events and their items, and starting, ending, cancelling or replacing an event for a
 * branch. Get methods whose parameters match a FetchAndCache method are synchronous, while the
 * FetchAndCache ones are async. Pending stock counts can be queued, listed and then placed one
 * event at a time.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IStockCountService
    {
        /// <summary>
        /// eventId defaults to default(int), which is zero, when no event is given.
        /// </summary>
        IList<WpStockCountEventItem> GetStockCountEventItemsFromCartItems(
            Supplier supplier,
            IList<CartLineItem> stockCountCartItems,
            int userId,
            int eventId = default);

        Task FetchAndCacheStockCountEventsAsync(Supplier supplier, int branchId);
        Task<IList<WpStockCountEvent>> FetchAndCacheVisibleStockCountEventsAsync(Supplier supplier, WpUser selectedCustomer, WpUser currentUser);
        IList<WpStockCountEvent> GetVisibleStockCountEvents(Supplier supplier, WpUser selectedCustomer, WpUser currentUser);

        /// <summary>
        /// supervisorId is nullable and defaults to null, so callers may pass only the branch.
        /// </summary>
        WpStockCountEvent GetLatestStockCountEventForBranch(Supplier supplier, int branchId, int? supervisorId = null);

        Task<WpStockCountEvent> StartStockCountEventAsync(Supplier supplier, int branchId, int supervisorId);

        Task<WpStockCountEvent> EndStockCountEventAsync(Supplier supplier, WpStockCountEvent stockCountEvent);

        Task<WpStockCountEvent> CancelStockCountEventAsync(Supplier supplier, WpStockCountEvent stockCountEvent);

        /// <summary>
        /// Takes the same parameters as StartStockCountEventAsync and returns a single event.
        /// </summary>
        Task<WpStockCountEvent> CancelAnyOngoingStockCountEventAndStartNewEventAsync(Supplier supplier, int branchId, int supervisorId);

        Task<IList<WpStockCountEventItem>> SubmitStockCountEventItemsAsync(Supplier supplier,
            IList<WpStockCountEventItem> stockCountEventItems,
            WpStockCountEvent stockCountEvent);

        IList<WpStockCountEventItem> GetStockCountEventItems(Supplier supplier, int eventId);

        Task<IList<WpStockCountEventItem>> FetchAndCacheStockCountEventItemsAsync(Supplier supplier, int eventId);

        /// <summary>
        /// Inserts the given stock count into queue for later processing.
        /// </summary>
        /// <param name="stockCountEvent">Stock count pulled from cloud with the correct items to be pushed.</param>
        /// <param name="supplier">Stock count supplier</param>
        /// <returns>Stock Count Event</returns>
        WpStockCountEvent InsertPendingStockCount(WpStockCountEvent stockCountEvent, Supplier supplier);

        /// <summary>
        /// Returns the same event type that TryPlacePendingStockCountEventAsync takes one at a
        /// time.
        /// </summary>
        IList<WpStockCountEvent> GetPendingStockCountEvents(Supplier supplier);
        /// <summary>
        /// Takes no supplier and reports the outcome as a bool.
        /// </summary>
        Task<bool> TryPlacePendingStockCountEventAsync(WpStockCountEvent stockCountEvent);
    }
}
