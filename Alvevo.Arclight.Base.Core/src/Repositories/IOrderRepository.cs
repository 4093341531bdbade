/*
 * Declares the order-storage contract: synchronous members that return WpOrder lists, single
 * orders, notes, price history or counts, and Task-returning FetchAndCache members, many of which
 * also hand back the orders they load. Every member except FilterBasedOnSupplierCode takes a
 * Supplier first, so each call is scoped to one supplier. The offline-order members all take an
 * orderDatabaseKey string alongside that supplier. The optional-parameter defaults declared here
 * are the ones callers get when they call through this interface, whatever defaults an
 * implementation declares.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    public interface IOrderRepository
    {
        /// <summary>
        /// Looks up by int id; GetOrderBasedOnDocumentNumber, GetInvoiceOrder and
        /// GetCreditNoteOrder take a document number string instead.
        /// </summary>
        WpOrder GetOrder(Supplier supplier, int id);

        IList<WpOrder> GetTripRelatedOrdersBasedOnDocumentId(Supplier supplier, string documentNumber);

        IList<WpOrder> GetInvoiceOrders(Supplier supplier);

        IList<WpOrder> GetPaymentOrdersWithTemporaryReceiptNumber(Supplier supplier);

        IList<WpOrder> GetCreditNoteDocuments(Supplier supplier);

        IList<WpOrder> GetCreditApprovalRelatedOrders(Supplier supplier);

        /// <summary>
        /// orderDatabaseKey is required and comes before userId and filterText, which default to
        /// null.
        /// </summary>
        IList<WpOrder> GetOfflineOrders(Supplier supplier, string orderDatabaseKey, int? userId = null, string filterText = null);

        WpOrder GetOfflineOrder(Supplier supplier, int id, string orderDatabaseKey);

        /// <summary>
        /// Every filter is optional, so GetOrders(supplier) binds here, because the bool overload
        /// needs a second argument and the id overload needs ids. GetOrders(supplier, null) does
        /// not compile, since null converts to both IList&lt;string&gt; and IList&lt;int&gt; and
        /// neither conversion is better.
        /// </summary>
        IList<WpOrder> GetOrders(Supplier supplier, IList<string> includeStatusSlugs = null, IList<string> excludeStatusSlugs = null, int? userId = null, int? fulfillerId = null, string filterText = null, DateTime? startDate = null, DateTime? endDate = null);

        /// <summary>
        /// Chosen only when the second argument is a bool; it has no status or fulfiller filters.
        /// </summary>
        IList<WpOrder> GetOrders(Supplier supplier, bool isPaymentRelatedOrders, int? userId = null, string filterText = null, DateTime? startDate = null, DateTime? endDate = null);

        /// <summary>
        /// Has no optional parameters, so passing an IList&lt;int&gt; as the second argument always
        /// selects this overload.
        /// </summary>
        IList<WpOrder> GetOrders(Supplier supplier, IList<int> ids);

        /// <summary>
        /// Returns nothing, so the caller gets no result to check; UpsertOrders has the same shape
        /// for a list.
        /// </summary>
        void UpsertOrder(Supplier supplier, WpOrder order);

        void UpsertOrders(Supplier supplier, IList<WpOrder> orders);

        /// <summary>
        /// Both trailing parameters are optional, so a caller supplying only cartParameter must
        /// name it or also pass the bool.
        /// </summary>
        void InsertOfflineOrder(Supplier supplier, WpOrder order, string orderDatabaseKey, bool isExistingOrderUpdateEnabled = false, CartParameter cartParameter = null);

        void UpdateOfflineOrder(Supplier supplier, WpOrder order, string orderDatabaseKey);

        /// <summary>
        /// Removes by a string reference rather than the int id that GetOfflineOrder uses.
        /// </summary>
        void RemoveOfflineOrder(Supplier supplier, string orderDatabaseKey, string reference);

        /// <summary>
        /// This two-argument form returns a plain Task; the overload that adds a
        /// PaymentRelatedDocumentType[] returns Task&lt;bool&gt;.
        /// </summary>
        Task FetchAndCacheLatestPaymentRelatedOrdersAsync(Supplier supplier, WpUser user);

        Task<IList<WpOrder>> FetchAndCacheOrdersBasedOnDocumentNumberFromCachedApiV4Async(Supplier currentSupplier, string documentNumber);

        Task FetchAndCacheRepresentativeOrders(Supplier supplier, int representativeId);

        Task FetchAndCacheRepresentativePaymentOrders(Supplier supplier, int representativeId);

        Task FetchAndCacheUserOrdersAsync(Supplier supplier, int userId);

        Task FetchAndCacheUserPaymentOrdersAsync(Supplier supplier, int userId);

        Task<WpOrder> FetchAndCacheInvoiceOrdersAsync(Supplier supplier, IList<string> invoiceId);

        Task<WpOrder> FetchAndCacheCreditNoteOrderAsync(Supplier supplier, string creditNoteId);

        bool HasTakenOrder(Supplier supplier, DateTime scheduledDate, int visiteeId);

        /// <summary>
        /// TakenOrder is named through its namespace relative to Alvevo.Arclight.Base.Core, because
        /// no using imports Models.Alvevo.Tasks.
        /// </summary>
        void Upsert(Supplier supplier, Models.Alvevo.Tasks.TakenOrder takenOrder);

        /// <summary>
        /// Every filter is optional and isForced defaults to false, so
        /// FetchAndCachePriceHistoryAsync(supplier) is a valid call. GetPriceHistory, in contrast,
        /// requires debtorCode and leaves only productSku optional.
        /// </summary>
        Task<IList<WpPriceHistoryItem>> FetchAndCachePriceHistoryAsync(Supplier supplier, string debtorCode = null, DateTime? startDate = null, DateTime? endDate = null, bool isForced = false);

        IList<WpPriceHistoryItem> GetPriceHistory(Supplier supplier, string debtorCode, string productSku = null);

        WpOrder GetCreditNoteOrder(Supplier supplier, string documentNumber);

        /// <summary>
        /// This member and the next four visibility and approval getters share one signature: the
        /// acting user, the customer and an isRep flag.
        /// </summary>
        IList<WpOrder> GetVisibleCreditNotes(Supplier supplier, WpUser currentUser, WpUser customer, bool isRep);

        IList<WpOrder> GetVisibleUnappliedPayments(Supplier supplier, WpUser currentUser, WpUser customer, bool isRep);

        WpOrder GetInvoiceOrder(Supplier supplier, string documentNumber);


        IList<WpOrder> GetVisibleInvoices(Supplier supplier, WpUser currentUser, WpUser customer, bool isRep);

        IList<WpOrder> GetVisibleProformaInvoices(Supplier supplier, WpUser currentUser, WpUser customer, bool isRep);

        IList<WpOrder> GetPendingPaymentApprovals(Supplier supplier, WpUser currentUser, WpUser customer, bool isRep);

        WpOrder GetOrderBasedOnDocumentNumber(Supplier supplier, string documentNumber);

        Task<WpOrder> FetchAndCacheOrderAsync(Supplier supplier, int id);

        Task FetchAndCacheOrders(Supplier supplier, IList<int> ids);

        /// <summary>
        /// LvTrip is qualified as Models.Laravel.LvTrip relative to the enclosing namespace,
        /// because no using imports Models.Laravel.
        /// </summary>
        Task<IList<WpOrder>> FetchAndCacheTripOrders(Supplier supplier, IList<int> list, IList<Models.Laravel.LvTrip> trips);

        Task FetchAndCachePaymentOrdersCreatedInApp(Supplier supplier, DateTime startDate, DateTime endDate);

        IList<WpOrder> GetPaymentOrders(Supplier supplier, DateTime startDate, DateTime endDate);

        Task<IList<WpOrder>> FetchAndCacheFulfilledOrdersAsync(Supplier supplier, int userId);

        IList<WpOrderNote> GetOrderNotes(Supplier supplier, int orderId);

        Task<IList<WpOrderNote>> FetchAndCacheOrderNotesAsync(Supplier supplier, int orderId);

        Task FetchAndCacheUserOutstandingLoanInvoicesAsync(Supplier supplier, int userId);

        /// <summary>
        /// Unlike the void update members, it reports a single bool for the whole batch. ordersIds
        /// is an IEnumerable&lt;int&gt;, so a lazily built sequence can be passed.
        /// </summary>
        Task<bool> UpdateBulkOrdersPickDetailsAsync(Supplier supplier, IEnumerable<int> ordersIds, int userId);

        /// <summary>
        /// This is the only member without a Supplier argument; it works only on the supplier codes
        /// and the list it is given.
        /// </summary>
        IList<WpOrder> FilterBasedOnSupplierCode(IList<string> supplierCodes, IList<WpOrder> originalList);

        void MarkPendingOfflineOrderAsFailed(Supplier supplier, string orderDatabaseKey, WpOrder order, string errorMessage);

        void UpdateRunningNumberBasedOnOrder(Supplier supplier, WpOrder order);

        /// <summary>
        /// userId is nullable but has no default, so callers must pass it, even as null, before the
        /// optional searchText.
        /// </summary>
        IList<WpOrder> GetPendingAndDraftOrders(Supplier currentSupplier, int? userId, string searchText = "");

        /// <summary>
        /// dayOffset is the only required filter; canFullfillOrders defaults to false here, as it
        /// does in GetOrdersBasedOnFilter.
        /// </summary>
        IList<WpOrder> GetOrdersForToday(
            Supplier supplier,
            int dayOffset,
            int? userId = null,
            IList<string> statusSlugs = null,
            string filterText = null,
            bool canFullfillOrders = false);

        /// <summary>
        /// Takes the same user and status filters as GetOrdersForToday but returns an int count
        /// rather than the orders.
        /// </summary>
        int CountOrders(Supplier supplier, int? userId = null, IList<string> statusSlugs = null);

        /// <summary>
        /// This CreatedAtMax variant and the CreatedAtMin one below have identical parameter lists,
        /// so only the name tells them apart. Choosing the wrong one still compiles.
        /// </summary>
        Task<IList<WpOrder>> FetchAndCacheRepresentativeOrdersBeforeDateFromCachedApiV4CreatedAtMaxAsync(
            Supplier supplier,
            DateTime date,
            int representativeId,
            IList<string> statuses,
            int limit);

        Task<IList<WpOrder>> FetchAndCacheRepresentativeOrdersBeforeDateFromCachedApiV4CreatedAtMinAsync(
            Supplier supplier,
            DateTime date,
            int representativeId,
            IList<string> statuses,
            int limit);


        Task<IList<WpOrder>> FetchAndCacheCustomerOrdersBeforeDateFromCachedApiV4Async(
            Supplier supplier,
            DateTime date,
            int customerId,
            IList<string> statuses,
            int limit);

        Task<IList<WpOrder>> FetchAndCacheRepresentativeOrdersBasedOnOrderIdFromCachedApiV4Async(
            Supplier supplier,
            int representativeId,
            IList<string> statuses,
            string orderId);

        Task<IList<WpOrder>> FetchAndCacheRepresentativeOrdersBasedOnDocumentNumberFromCachedApiV4Async(
            Supplier supplier,
            int representativeId,
            IList<string> statuses,
            string documentNumber);

        Task<IList<WpOrder>> FetchAndCacheCustomerOrderBasedOnOrderIdFromCachedApiV4Async(
            Supplier supplier,
            int customerId,
            IList<string> statuses,
            string orderId);

        Task<IList<WpOrder>> FetchAndCacheCustomerOrderBasedOnDocumentNumberFromCachedApiV4Async(
            Supplier supplier,
            int customerId,
            IList<string> statuses,
            string documentNumber);

        /// <summary>
        /// Every filter is optional, including the reps and driversEmail lists; a caller skipping
        /// some of them must use named arguments after the first one skipped.
        /// </summary>
        IList<WpOrder> GetOrdersBasedOnFilter(
            Supplier supplier,
            int? userId = null,
            IList<string> statusSlugs = null,
            DateTime? startDate = null,
            DateTime? endDate = null,
            IList<string> reps = null,
            string filterText = null,
            bool canFullfillOrders = false,
            IList<string> driversEmail = null);

        /// <summary>
        /// documentType is the only optional parameter; startDate, endDate and orderId accept null
        /// but must still be passed.
        /// </summary>
        Task<IList<WpOrder>> FetchAndCacheRepresentativeOrdersBasedOnFiltersFromCachedApiV4Async(
            Supplier supplier,
            int representativeId,
            IList<string> statuses,
            DateTime? startDate,
            DateTime? endDate,
            string orderId,
            string documentType = null);

        Task<IList<WpOrder>> FetchAndCacheCustomerOrderBasedOnFiltersFromCachedApiV4Async(
            Supplier supplier,
            int representativeId,
            IList<string> statuses,
            DateTime? startDate,
            DateTime? endDate,
            string orderId);

        Task<IList<WpOrder>> FetchAndCacheRepresentativeOutstandingInvoicesFromCachedApiV4Async(
        Supplier supplier,
        int representativeId);

        Task<IList<WpOrder>> FetchAndCacheRepresentativeUnappliedCreditNotesFromCachedApiV4Async(
        Supplier supplier,
        int representativeId);

        Task<IList<WpOrder>> FetchAndCacheCustomerOutstandingInvoicesFromCachedApiV4Async(
        Supplier supplier,
        int customerId);

        Task<IList<WpOrder>> FetchAndCacheCustomerUnappliedCreditNotesFromCachedApiV4Async(
        Supplier supplier,
        int customerId);

        Task<IList<WpOrder>> FetchAndCacheCustomerUnappliedPaymentOrdersFromCachedApiV4Async(
            Supplier supplier,
            int customerId);

        Task<IList<WpOrder>> FetchAndCacheCustomerProformaInvoicesFromCachedApiV4Async(
            Supplier supplier,
            int customerId,
            int limit);

        Task<IList<WpOrder>> FetchAndCacheCustomerPendingApprovalPaymentsFromCachedApiV4Async(
            Supplier supplier,
            int customerId,
            int limit);

        Task<IList<WpOrder>> FetchAndCacheRepresentativeOrdersByDateFromCachedApiV4Async(
            Supplier supplier,
            int representativeId,
            DateTime createdAtStartDate,
            DateTime createdAtEndDate
        );

        /// <summary>
        /// Takes the same arguments as the by-date fetch above plus an updatedAtMin bound, and all
        /// three dates are required non-nullable DateTime values.
        /// </summary>
        Task<IList<WpOrder>> FetchAndCacheRepresentativeOrdersByDateFromCachedPaginationApiV4Async(
            Supplier supplier,
            int representativeId,
            DateTime createdAtStartDate,
            DateTime createdAtEndDate,
            DateTime updatedAtMin
        );

        Task<IList<WpOrder>> FetchAndCacheRepresentativeOrdersByDateAndStatusesFromCachedApiV4Async(
            Supplier supplier,
            int representativeId,
            IList<string> statuses,
            DateTime createdAtStartDate,
            DateTime createdAtEndDate
        );

        Task<IList<WpOrder>> FetchAndCacheCustomerOrdersByDateFromCachedApiV4Async(
            Supplier supplier,
            int customerId,
            DateTime createdAtStartDate,
            DateTime createdAtEndDate
        );

        Task<IList<WpOrder>> FetchAndCacheCustomerOrdersByDateFromCachedApiV4WithoutReloadingHistoryPageAsync(
            Supplier supplier,
            int customerId,
            DateTime createdAtStartDate,
            DateTime createdAtEndDate
        );

        /// <summary>
        /// This overload takes the document types as an array and returns Task&lt;bool&gt;, unlike
        /// the two-argument form, which returns a plain Task.
        /// </summary>
        Task<bool> FetchAndCacheLatestPaymentRelatedOrdersAsync(Supplier supplier, WpUser user, PaymentRelatedDocumentType[] documentTypes);

        /// <summary>
        /// Both mode, a NorroVoEnum value, and pageSize are required.
        /// </summary>
        Task<IList<WpOrder>> GetRedeemedCouponOrders(
            Supplier currentSupplier,
            WpUser fulfiller,
            NorroVoEnum mode,
            int pageSize);

        /// <summary>
        /// Deletes by a string reference, as RemoveOfflineOrder does, but takes no
        /// orderDatabaseKey.
        /// </summary>
        void DeleteOrder(Supplier supplier, string reference);

    }
}
