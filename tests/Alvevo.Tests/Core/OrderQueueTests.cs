/*
 * A theory, run once with pending-order creation requested and once without, places a new order
 * through a TransactionManager on a session set offline. It then reads the session supplier's
 * pending orders. With the flag on, the result counts as successful and the queue holds exactly
 * this order. With the flag off, the result reports an internet failure and the queue is empty.
 * Neither case may report a plain failure.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.SharedLibrary.Services;
using Xunit;

namespace Alvevo.Tests.Core
{
    /// <summary>
    /// Submitting a stock document while offline (jobs 4, 5, 20): TransactionManager over Core's FetchService,
    /// OrderRepository and cart service on the project's LiteDB. Offline mode stops the request before it leaves.
    /// </summary>
    [Collection("Forms")]
    public class OrderQueueTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task AnOrderThatCannotBeSentIsQueuedAsPendingOnlyWhenTheCallerAsks(bool shouldCreatePendingOrder)
        {
            CoreContainer.EnsureRegistered();
            var database = new DatabaseService();
            // A new GUID per run gives each case its own session.
            var session = CoreContainer.NewSession("queue-" + Guid.NewGuid().ToString("N"));
            session.SetCurrentUser(new WpUser { Id = 5, Email = "clerk@example.test" });
            session.SetOfflineMode(true);
            try
            {
                var settings = CoreContainer.NewSettings(session);
                // Only the dependencies these calls reach are supplied; the rest are null.
                var integrity = new OrderIntegrityService(null, null, database, null, null, settings, session, null, null, null);
                var fetch = new FetchService(new RestConnectivityService(null), null, session, null);
                var orders = new OrderRepository(database, fetch, integrity, null, settings, session, null, null);
                var cart = new InventoryCartService(database, null, session, null, null, null, null, integrity, null, null, null, null,
                    null, null, null, null, null, null, null, null, null, null, null);
                var transactions = new TransactionManager(null, new AppCenterService(session), session, fetch, orders, null, null, null, null, null, null, cart, settings);
                var order = new WpOrder { Reference = Guid.NewGuid().ToString("N"), StatusSlug = "transfer-note" };

                var result = await transactions.PlaceOrderAsync(order, shouldCreatePendingOrder);

                var pending = transactions.GetPendingOrders(session.Supplier);
                // The exception text becomes the failure message, so an unexpected error shows its
                // cause.
                Assert.False(result.IsFailed, result.Exception?.ToString());
                Assert.Equal(shouldCreatePendingOrder, result.IsSuccessful);
                Assert.Equal(!shouldCreatePendingOrder, result.IsFailedDueToInternet);
                // Compared element by element: the order's reference alone when the flag is true,
                // an empty sequence when false.
                Assert.Equal(shouldCreatePendingOrder ? new[] { order.Reference } : new string[0], pending.Select(o => o.Reference));
                // With an empty queue this passes trivially, so the flag-off case is checked only
                // by the line above.
                Assert.All(pending, o => Assert.True(o.IsPendingOrder && o.ActionOwner == "clerk@example.test" && o.DocumentDate != null));
            }
            finally
            {
                // The preferences are the process's, shared with the app's session in the Forms tests.
                session.SetOfflineMode(false);
            }
        }
    }
}
