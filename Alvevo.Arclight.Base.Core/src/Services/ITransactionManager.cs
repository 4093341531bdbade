/*
 * Declares the order transaction operations: placing orders online or inserting them offline, bulk
 * status changes, stock counts, payment flows, and retrying pending orders for a supplier.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface ITransactionManager
    {
        /// <summary>
        /// The two flags default to false and cartParameter defaults to null, so a plain call needs
        /// only the order.
        /// </summary>
        Task<TransactionResult<WpOrder>> PlaceOrderAsync(WpOrder order, bool shouldCreatePendingOrder = false, bool isExistingOrderUpdateEnabled = false, CartParameter cartParameter = null);

        Task<bool> BulkStatusChangeAsync(WpDocumentBulkModel documentBulk);

        Task<TransactionResult<WpStockCountEvent>> ExecuteStockCountForOrderPromptingAsync(IEnumerable<WpStockCountEventItem> stockCountEventItems, int branchId, int supervisorId);

        Task<TransactionResult<WpOrder>> ExecutePaymentFlowAsync(WpOrder order, IPaymentMethod paymentMethod);

        /// <summary>
        /// Pending orders can be listed synchronously or placed all at once or one at a time, and
        /// the placing calls report success as a bool.
        /// </summary>
        Task<bool> TryPlacePendingOrdersAsync(Supplier supplier);

        Task<bool> TryPlacePendingOrderAsync(Supplier supplier, WpOrder order);

        IList<WpOrder> GetPendingOrders(Supplier supplier);
        
        Task<TransactionResult<WpOrder>> OfflineInsertOrderAsync(WpOrder order, bool isExistingOrderUpdateEnabled = false, CartParameter cartParameter = null);
    }
}
