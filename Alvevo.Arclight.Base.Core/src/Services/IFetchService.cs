using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Check3ds;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Mastercard;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.NativeInsights;
using Alvevo.Arclight.Base.Core.Models.NativeInsightsV2;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.Containers;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    /// <summary>
    /// Contract for all backend calls. Almost every member takes the Supplier to call, apart from
    /// the Mastercard members, which take the url, secret and merchant details directly.
    /// </summary>
    public interface IFetchService
    {
        /// <summary>
        /// Fetch site meta object
        /// </summary>
        /// <returns></returns>
        Task<WpSiteMeta> GetSiteMeta(Supplier supplier);

        /// <summary>
        /// Fetch cloud settings object
        /// </summary>
        /// <returns></returns>
        Task<WpCloudSettings> GetCloudSettings(Supplier supplier);

        /// <summary>
        /// Fetch settings portal settings
        /// </summary>
        /// <returns></returns>
        Task<WpSettingsPortal> GetSettingsPortal(Supplier supplier);

        /// <summary>
        /// Fetch all categories
        /// </summary>
        /// <returns></returns>
        Task<IList<WpCategory>> GetCategoriesAsync(Supplier supplier);

        /// <summary>
        /// Fetch all products
        /// </summary>
        /// <returns></returns>
        Task<IList<WpProduct>> GetProductsInCategoriesAsync(Supplier supplier, IEnumerable<int> categoryIds);

        /// <summary>
        /// Use cached API v4, better performance and don't need wait full index to done.
        /// If new category 17364 is required we may need to split this API call!
        /// Orderby = date desc, because there are some products updated weekly without changes that causing this list to be longer than
        /// actually products available in the database.
        /// </summary>
        /// <param name="categoryId"></param>
        /// <returns></returns>
        Task<IList<WpProduct>> GetProductsInCategoryFromCachedApiV4Async(Supplier supplier, int categoryId);

        /// <summary>
        /// Products are looked up by id through cached API v4. An empty id list still makes the
        /// call.
        /// </summary>
        Task<IList<WpProduct>> GetProductsFromCachedApiV4ByIdsAsync(Supplier supplier, IEnumerable<int> productIds);

        /// <summary>
        /// Keyword search against cached API v4. The keyword is sent as given.
        /// </summary>
        Task<IList<WpProduct>> GetProductsUsingSearchFromCachedApiV4Async(Supplier supplier, string searchKeyword);

        /// <summary>
        /// A barcode lookup still returns a list, so callers must handle no match as well as
        /// several matches.
        /// </summary>
        Task<IList<WpProduct>> GetProductUsingBarcodeFromCachedApiV4Async(Supplier supplier, string barcode);

        /// <summary>
        /// Returns all products, might have to call multiple times because WP set the default limit of 100
        /// Orderby = date desc, because there are some products updated weekly without changes that causing this list to be longer than
        /// actually products available in the database.
        /// </summary>
        /// <returns></returns>
        Task<IList<WpProduct>> GetProductsFromCachedApiV4Async(Supplier supplier);
        /// <summary>
        /// Paged product fetch. orderBy is free text and updatedAtMin is a non-nullable DateTime,
        /// so a caller that wants every product must pass an explicit lower bound such as
        /// DateTime.MinValue.
        /// </summary>
        Task<IList<WpProduct>> GetProductsApiV4PaginationAsync(Supplier supplier, int pageIndex, int pageSize, string orderBy, DateTime updatedAtMin);

        /// <summary>
        /// Returns summaries rather than full WpProduct objects.
        /// </summary>
        Task<IList<ProductSummary>> GetProductSummariesAsync(Supplier supplier);

        /// <summary>
        /// Cached api v4, products without visibility is free to display on alvevo app.
        /// </summary>
        /// <returns></returns>
        Task<IList<WpProductVisibility>> GetProductVisibilitiesAsync(Supplier supplier);

        /// <summary>
        /// Cached api v4, categories without visibility is free to display on alvevo app.
        /// </summary>
        /// <returns></returns>
        Task<IList<WpCategoryVisibility>> GetCategoryVisibilitiesAsync(Supplier supplier);

        /// <summary>
        /// Return all representative orders
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        Task<IList<WpOrder>> GetRepresentativeOrdersAsync(Supplier supplier, int userId, DateTime minimumUpdatedAt);

        /// <summary>
        /// Fetches the participation record for one stamp program and one user.
        /// </summary>
        Task<WpConsumerParticipatedStamp> GetConsumerParticipatedStamp(Supplier supplier, WpStampProgram stamp, WpUser user);

        /// <summary>
        /// This overload has the same name as the one above but drops the stamp argument and
        /// returns a container rather than a single record. Overload resolution depends only on
        /// whether a WpStampProgram is passed.
        /// </summary>
        Task<WpConsumerParticipatedStampsContainer> GetConsumerParticipatedStamp(Supplier supplier, WpUser user);

        /// <summary>
        /// Returns all fulfilled orders
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        Task<IList<WpOrder>> GetFulfilledOrdersAsync(Supplier supplier, int userId);

        /// <summary>
        /// Use cached API v4, better performance and don't need wait full index to done.
        /// Return all representative orders
        /// </summary>
        /// <param name="representativeId"></param>
        /// <returns></returns>
        Task<IList<WpOrder>> GetRepresentativeOrdersFromCachedApiV4Async(Supplier supplier, int representativeId);

        /// <summary>
        /// Return Representative Outstanding Documents
        /// </summary>
        Task<IList<WpOrder>> GetRepresentativeOutstandingDocumentsFromCachedApiV4Async(Supplier supplier, int representativeId, IList<string> statuses);

        /// <summary>
        /// Return Representative Unapplied payment documents
        /// </summary>
        Task<IList<WpOrder>> GetRepresentativeUnappliedDocumentsFromCachedApiV4Async(Supplier supplier, int representativeId, IList<string> statuses);

        /// <summary>
        /// Return Customer Unpaid Documents
        /// </summary>
        Task<IList<WpOrder>> GetCustomerOutstandingDocumentsFromCachedApiV4Async(Supplier supplier, int customerId, IList<string> statuses);

        /// <summary>
        /// Return Customer Unapplied paid Invoices
        /// </summary>
        Task<IList<WpOrder>> GetCustomerUnappliedDocumentsFromCachedApiV4Async(Supplier supplier, int customerId, IList<string> statuses);

        /// <summary>
        /// Return Customer Pending Proforma Invoices(Status = unpaid,paid)
        /// </summary>
        Task<IList<WpOrder>> GetCustomerProformaInvoicesFromCachedApiV4Async(Supplier supplier, int customerId, int limit, IList<string> statuses);
        
        /// <summary>
        /// Return Customer Pending Approval Document
        /// </summary>
        Task<IList<WpOrder>> GetCustomerPendingApprovalPaymentDocumentsFromCachedApiV4Async(Supplier supplier, int customerId, int limit, IList<string> statuses);

        /// <summary>
        /// Return Representative Documents - verify date problem
        /// </summary>
        Task<IList<WpOrder>> GetRepresentativeOrdersBasedOnDateFromCachedApiV4Async(Supplier supplier, int representativeId, IList<string> statuses, DateTime createdAtMin, DateTime createdAtMax);
        
        /// <summary>
        /// Paged, date-bounded variant. It carries three DateTime bounds: updatedAtMin plus the
        /// createdAtMin to createdAtMax window.
        /// </summary>
        Task<IList<WpOrder>> GetRepresentativeOrdersBasedOnDateFromCachedApiV4PaginationAsync(Supplier supplier, int representativeId, int pageIndex, int pageSize, string orderBy, DateTime updatedAtMin, DateTime createdAtMin, DateTime createdAtMax);

        /// <summary>
        /// Not scoped to a representative or customer: this filters only by status and creation
        /// window.
        /// </summary>
        Task<IList<WpOrder>> GetOrdersBasedOnDateFromCachedApiV4Async(Supplier supplier, IList<string> statuses, DateTime createdAtMin, DateTime createdAtMax);
        /// <summary>
        /// Customer-scoped form of the date-window query above.
        /// </summary>
        Task<IList<WpOrder>> GetCustomerOrdersBasedOnDateFromCachedApiV4Async(Supplier supplier, int customerId, IList<string> statuses, DateTime createdAtMin, DateTime createdAtMax);

        /// <summary>
        /// The trip lookup takes a document number string, not a trip id.
        /// </summary>
        Task<IList<WpOrder>> GetTripRelatedOrdersBasedOnDocumentNumberFromCachedApiV4Async(Supplier currentSupplier, string documentNumber);

        /// <summary>
        /// Submit a request of customer tier change
        /// </summary>
        /// <param name="currentSupplier"></param>
        /// <param name="currentUser"></param>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        /// <returns></returns>
        Task<bool> PostChangeTier(Supplier currentSupplier, WpUser currentUser, NorroVoEnum oldValue, NorroVoEnum newValue, List<WpAttachment> attachments, WpSupportingInformation supportingInformation, string status);


        /// <summary>
        /// Get the date before the wanted date.
        /// 
        /// </summary>
        /// <param name="date"></param>
        /// <param name="statuses"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        Task<IList<WpOrder>> GetRepresentativeOrdersBeforeDateFromCachedApiV4CreatedAtMaxAsync(Supplier supplier,
            DateTime date, 
            int representativeId, 
            IList<string> statuses, 
            int limit);

        /// <summary>
        /// Get the date after the wanted date
        /// </summary>
        /// <param name="date"></param>
        /// <param name="statuses"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        Task<IList<WpOrder>> GetRepresentativeOrdersBeforeDateFromCachedApiV4CreatedAtMinAsync(Supplier supplier,
            DateTime date, 
            int representativeId, 
            IList<string> statuses, 
            int limit);

        /// <summary>
        /// The bool result reports whether the SMS request was accepted.
        /// </summary>
        Task<bool> SendVerificationSms(Supplier supplier, WpUser user);
        /// <summary>
        /// limit defaults to 10, so callers that omit it receive at most that many orders unless
        /// the implementation ignores it.
        /// </summary>
        Task<IList<WpOrder>> GetOrdersBasedOnCreatedByFromCachedApiV4Async(Supplier supplier, string createdByString, IList<string> statuses, int limit = 10);
        /// <summary>
        /// documentTypes is a single string, not a list. Any grouping of several types into one
        /// value is left to the caller.
        /// </summary>
        Task<IList<DocumentNumberModel>> GetLastDocumentNumbersAsync(Supplier supplier, int representativeId, string documentTypes);

        /// <summary>
        /// Get the documents of the customer limited by the max allowed date allowed to take back customer retained units
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="date"></param>
        /// <param name="representativeId"></param>
        /// <param name="statuses"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        Task<IList<WpOrder>> GetRepresentativeOrdersBeforeDateFromCachedApiV4Async(Supplier supplier,
            DateTime date, 
            int representativeId, 
            IList<string> statuses, 
            int limit);

        /// <summary>
        /// orderId is a string here, even though GetOrderAsync takes an int id.
        /// </summary>
        Task<IList<WpOrder>> GetRepresentativeOrdersBasedOnOrderIdFromCachedApiV4Async(Supplier supplier,
            int representativeId, 
            IList<string> statuses,
            string orderId);

        /// <summary>
        /// Same representative and status scope as above, matched on document number instead.
        /// </summary>
        Task<IList<WpOrder>> GetRepresentativeOrdersBasedOnDocumentNumberFromCachedApiV4Async(Supplier supplier,
            int representativeId,
            IList<string> statuses,
            string documentNumber);

        /// <summary>
        /// Customer-scoped and limited to orders starting before the given date, capped by limit.
        /// </summary>
        Task<IList<WpOrder>> GetCustomerOrdersStartingBeforeDateFromCachedApiV4Async(Supplier supplier,
            DateTime date, 
            int customerId, 
            IList<string> statuses, 
            int limit);

        /// <summary>
        /// Customer-scoped lookup by string order id.
        /// </summary>
        Task<IList<WpOrder>> GetCustomerOrderBasedOnOrderIdFromCachedApiV4Async(Supplier supplier, 
            int customerId, 
            IList<string> statuses, 
            string orderId);

        /// <summary>
        /// Customer-scoped lookup by document number.
        /// </summary>
        Task<IList<WpOrder>> GetCustomerOrderBasedOnDocumentNumberFromCachedApiV4Async(Supplier supplier,
           int customerId,
           IList<string> statuses,
           string documentNumber);

        /// <summary>
        /// startDate and endDate are nullable, so either end of the date filter can be left open by
        /// passing null.
        /// </summary>
        Task<IList<WpOrder>> GetCustomerOrderBasedOnFiltersFromCachedApiV4Async(Supplier supplier,
            int customerId,
            IList<string> statuses,
            DateTime? startDate,
            DateTime? endDate,
            string orderId);

        /// <summary>
        /// documentType is the only optional parameter here. Leaving it null keeps this signature
        /// compatible with callers that pass six arguments.
        /// </summary>
        Task<IList<WpOrder>> GetRepresentativeOrdersBasedOnFiltersFromCachedApiV4Async(Supplier supplier, 
            int representativeId, 
            IList<string> statuses, 
            DateTime? startDate, 
            DateTime? endDate, 
            string orderId,
            string documentType = null);
        
        /// <summary>
        /// Payment orders for a representative, fetched through cached API v4.
        /// </summary>
        Task<IList<WpOrder>> GetRepresentativePaymentOrdersFromCachedApiV4Async(Supplier supplier, int representativeId);

        /// <summary>
        /// Every filter after userId defaults to null, so a call with only the supplier and user id
        /// is valid. The four customOrderField parameters describe a single custom-field condition
        /// and are meant to be supplied together.
        /// </summary>
        Task<IList<WpOrder>> GetUserOrdersAsync(
            Supplier supplier,
            int userId,
            DateTime? minimumUpdatedAt = null,
            string status = null,
            string customOrderFieldKey = null,
            string customOrderFieldValue = null,
            string customOrderFieldCompare = null,
            string customOrderFieldType = null);

        /// <summary>
        /// Creates an order and returns the server's copy, so callers should use the returned order
        /// rather than the one they sent.
        /// </summary>
        Task<WpOrder> PostCreateOrderAsync(Supplier supplier, WpOrder order);
        /// <summary>
        /// Update counterpart of the create call above, also returning the server's copy.
        /// </summary>
        Task<WpOrder> PostUpdateOrderAsync(Supplier supplier, WpOrder order);
        /// <summary>
        /// Applies one status change across several documents in a single bulk call.
        /// </summary>
        Task<WpDocumentBulkModel> PostUpdateDocumentBulkStatusChangeAsync(Supplier supplier, WpDocumentBulkModel documentBulk);

        /// <summary>
        /// Returns all user orders
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        Task<IList<WpOrder>> GetUserOrdersFromCachedApiV4Async(Supplier supplier, int userId);
        /// <summary>
        /// Payment-order counterpart of GetUserOrdersFromCachedApiV4Async.
        /// </summary>
        Task<IList<WpOrder>> GetUserPaymentOrdersFromCachedApiV4Async(Supplier supplier, int userId);

        /// <summary>
        /// Single order by numeric id.
        /// </summary>
        Task<WpOrder> GetOrderAsync(Supplier supplier, int id);

        /// <summary>
        /// Several orders by numeric id in one call.
        /// </summary>
        Task<IList<WpOrder>> GetOrdersAsync(Supplier supplier, IList<int> ids);

        /// <summary>
        /// If there are multiple invoice ids, pick the first one who can found order with id.
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="invoiceIds"></param>
        /// <returns></returns>
        Task<WpOrder> GetOrderByInvoiceIdsAsync(Supplier supplier, IList<string> invoiceIds);
        /// <summary>
        /// The credit note id is a string, like the invoice ids above.
        /// </summary>
        Task<WpOrder> GetOrderByCreditNoteIdAsync(Supplier supplier, string creditNoteId);

        /// <summary>
        /// Return payment orders created on the app which created within the datetime specified. Not to be
        /// confused with date paid.
        /// </summary>
        /// <returns></returns>
        Task<IList<WpOrder>> GetPaymentOrdersCreatedInAppAsync(Supplier supplier, DateTime minimumCreatedAt, DateTime maximumCreatedAt);

        /// <summary>
        /// Expects a phone number already normalized by the caller, filtered by role.
        /// </summary>
        Task<WpUsersContainer> GetCustomersByPhoneAndRole(Supplier currentSupplier, string normalizedPhoneNumber, string role = null);

        /// <summary>
        /// Get Trip and jss using a tripid
        /// </summary>
        /// <returns></returns>
        Task<IList<WpOrder>> GetOrdersByTripIdAsync(Supplier supplier, string tripId);

        /// <summary>
        /// Get Latest Orders based on created by and status
        /// </summary>
        /// <returns></returns>
        Task<IList<WpOrder>> GetLatestOrdersBasedOnCreatedByAndStatusesAsync(Supplier supplier, string createdBy, List<string> statuses);

        /// <summary>
        /// Sends an order and returns it with the shipping fee calculated.
        /// </summary>
        Task<WpOrder> PostOrderCalculateShippingFeeAsync(Supplier supplier, WpOrder order);

        /// <summary>
        /// Returns the raw HttpResponseMessage, so the caller must check the status itself.
        /// </summary>
        Task<HttpResponseMessage> PostBulkUpdateOrderPickDetailsAsync(Supplier supplier, IEnumerable<int> ordersIds, int userId);

        /// <summary>
        /// Paged fetch of a representative's users. pageIndex and pageSize are passed as given, and
        /// this contract does not say whether the first page is 0 or 1.
        /// </summary>
        Task<IList<WpUser>> GetRepresentativeUsersFromCachedApiV4Async(Supplier supplier,
            int representativeId,
            int pageIndex,
            int pageSize, 
            bool includeProductLicenses);

        /// <summary>
        /// This overload adds orderBy and updatedAtMin to the paged call above. updatedAtMin is a
        /// string here, not a DateTime, so callers choose its text format themselves.
        /// </summary>
        Task<IList<WpUser>> GetRepresentativeUsersFromCachedApiV4Async(Supplier supplier,
            int representativeId,
            int pageIndex,
            int pageSize,
            string orderBy,
            string updatedAtMin,
            bool includeProductLicenses);

        /// <summary>
        /// Visit list for a single date.
        /// </summary>
        Task<IList<WpUsersToVisit>> GetRepresentativeUsersToVisitsAsync(Supplier supplier, int userId, DateTime date);
        /// <summary>
        /// This overload takes an array of dates, while the one above takes a single date. Passing
        /// null for the array would still bind to this overload, because a DateTime value can never
        /// be null.
        /// </summary>
        Task<IList<WpUsersToVisit>> GetRepresentativeUsersToVisitsAsync(Supplier supplier, int userId, DateTime[] dates);
        
        /// <summary>
        /// All six include flags default to false. A call that passes only the supplier, user and
        /// dates asks for none of the extra sections, so each section a caller needs must be
        /// switched on by name.
        /// </summary>
        Task<LvJourneyPlanList> GetRepresentativeUsersToVisitsVersion2Async(Supplier supplier, 
            int userId, 
            DateTime[] dates, 
            bool includeJourneyPlans = false, 
            bool includeAdhocJourneyPlans = false, 
            bool includeTaskRules = false, 
            bool includeCustomers = false, 
            bool includeProducts = false, 
            bool includeTrip = false);

        /// <summary>
        /// get user accumulated outstanding amount
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        Task<IList<AgeingSummaryModel>> GetAgeingSummariesAsync(Supplier supplier, int userId);

        /// <summary>
        /// get user accumulated outstanding amount (filtered)
        /// </summary>
        Task<IList<AgeingSummaryModel>> GetAgeingSummaryAsync(Supplier supplier, int userId, string ageingSummaryType);

        /// <summary>
        /// Required admin ability to update in wp-admin page
        /// </summary>
        /// <returns></returns>
        Task<WpUser> PostUserAsync(Supplier supplier, int userId, WpUserContainer user);

        /// <summary>
        /// With isCloudVersion2 and isLastDocumentNumbersIncluded left at false, this looks a user
        /// up by email alone. The overload below looks a user up by numeric id.
        /// </summary>
        Task<WpUser> GetUserAsync(Supplier supplier, string email, bool isCloudVersion2 = false, bool isLastDocumentNumbersIncluded = false);
        /// <summary>
        /// The int parameter chooses this overload. Passing a string calls the email lookup above.
        /// </summary>
        Task<WpUser> GetUserAsync(Supplier supplier, int userId);
        /// <summary>
        /// Fetches users by role without going through the cache.
        /// </summary>
        Task<IList<WpUser>> GetUsersAsync(Supplier supplier, string role);

        /// <summary>
        /// Single cached user. includeProductLicenses has no default and must be stated.
        /// </summary>
        Task<WpUser> GetUserFromCachedApiV4Async(Supplier supplier, int userId, bool includeProductLicenses);
        /// <summary>
        /// Several cached users by id.
        /// </summary>
        Task<IList<WpUser>> GetUsersFromCachedApiV4Async(Supplier supplier, IList<int> userIds, bool includeProductLicenses);

        /// <summary>
        /// Creates a user and returns the resulting container.
        /// </summary>
        Task<WpUserContainer> PostNewUserAsync(Supplier supplier, WpUserContainer user);

        /// <summary>
        /// Use cached API v4, better performance and don't need wait full index to done.
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        Task<IList<WpUser>> GetUsersFromCachedApiV4Async(Supplier supplier, IList<string> role, bool includeProductLicenses);

        /// <summary>
        /// Fetch price book item from cached api
        /// </summary>
        /// <returns></returns>
        Task<IList<WpPriceBookItem>> GetPriceBookFromCachedApiAsync(Supplier supplier);

        /// <summary>
        /// Price history for one debtor code, from fromDate onwards.
        /// </summary>
        Task<IList<WpPriceHistoryItem>> GetPriceHistoryAsync(Supplier supplier, string debtorCode, DateTime fromDate);
        /// <summary>
        /// Adds an upper bound to the price-history overload above. The three-argument form has no
        /// toDate at all.
        /// </summary>
        Task<IList<WpPriceHistoryItem>> GetPriceHistoryAsync(Supplier supplier, string debtorCode, DateTime fromDate, DateTime toDate);
        /// <summary>
        /// Looks price history up by an untransferred serial number and a document type instead of
        /// by debtor and date.
        /// </summary>
        Task<IList<WpPriceHistoryItem>> GetPriceHistoryByUntransferredSerialNumberAsync(Supplier supplier, string untransferredSerialNumber, string documentType);

        /// <summary>
        /// Fetches trade agreements without paging.
        /// </summary>
        Task<IList<WpProductTradeAgreement>> GetProductTradeAgreementsAsync(Supplier supplier);
        /// <summary>
        /// Paged variant of the trade-agreement fetch above. Paging is driven by
        /// PaginationParameter.
        /// </summary>
        Task<IList<WpProductTradeAgreement>> GetProductTradeAgreementsV2Async(Supplier supplier, PaginationParameter paginationParameter);


        /// <summary>
        /// Trade-agreement items are fetched page by page with the same PaginationParameter type.
        /// </summary>
        Task<IList<WpProductTradeAgreementItem>> GetProductTradeAgreementItemsAsync(
            Supplier supplier,
            PaginationParameter paginationParameter);

        /// <summary>
        /// Purchase limits are requested per user for a given set of product ids.
        /// </summary>
        Task<IList<WpProductPurchaseLimit>> GetProductTradeAgreementsPurchaseLimitProductsAsync(Supplier supplier, int userId, IEnumerable<int> productIds);

        /// <summary>
        /// Fetches the brand list for the supplier.
        /// </summary>
        Task<IList<WpNndBrand>> GetNndBrandsAsync(Supplier supplier);

        /// <summary>
        /// Fetch task history using created date
        /// </summary>
        /// <param name="representativeId"></param>
        /// <returns></returns>
        Task<IList<WpTask>> GetTaskHistoryBasedOnTimestampScheduledAndCustomerAsync(
            Supplier supplier,
            int representativeId,
            int customerUserId,
            DateTime fromTimestamp,
            DateTime toTimestamp,
            bool isVersion2 = false);

        /// <summary>
        /// Every task-history query below ends with isVersion2 defaulting to false. Callers that
        /// never pass it always get the non-version-2 path.
        /// </summary>
        Task<IList<WpTask>> GetTaskHistoryBasedOnTimestampScheduledAsync(
            Supplier supplier,
            int representativeId,
            DateTime fromTimestamp,
            DateTime toTimestamp,
            bool isVersion2 = false);

        /// <summary>
        /// Same time window as the Scheduled variant above, but without "Scheduled" in the name.
        /// Keep the two apart when choosing which timestamp a query filters on.
        /// </summary>
        Task<IList<WpTask>> GetTaskHistoryBasedOnTimestampAsync(
            Supplier supplier,
            int representativeId,
            DateTime fromTimestamp,
            DateTime toTimestamp,
            bool isVersion2 = false);

        /// <summary>
        /// Adds a customer filter to the timestamp query above.
        /// </summary>
        Task<IList<WpTask>> GetTaskHistoryBasedOnTimestampAndCustomerAsync(
            Supplier supplier,
            int representativeId,
            int customerUserId,
            DateTime fromTimestamp,
            DateTime toTimestamp,
            bool isVersion2 = false);

        /// <summary>
        /// Adds a task-type filter to the timestamp query, with taskType passed as free text.
        /// </summary>
        Task<IList<WpTask>> GetTaskHistoryBasedOnTypeAndTimestamp(
            Supplier supplier,
            string taskType,
            int representativeId,
            DateTime fromTimestamp,
            DateTime toTimestamp,
            bool isVersion2 = false);

        /// <summary>
        /// Type-filtered counterpart of the Scheduled timestamp query.
        /// </summary>
        Task<IList<WpTask>> GetTaskHistoryBasedOnTypeAndTimestampScheduled(
            Supplier supplier,
            string taskType,
            int representativeId,
            DateTime fromTimestamp,
            DateTime toTimestamp,
            bool isVersion2 = false);

        /// <summary>
        /// Type-only query with no time window, so the size of the result is bounded only by the
        /// backend.
        /// </summary>
        Task<IList<WpTask>> GetTaskHistoryBasedOnTypeAsync(
            Supplier supplier,
            string taskType,
            int representativeId,
            bool isVersion2 = false);

        /// <summary>
        /// The three PostTaskAsync overloads are told apart only by the payload type: WpTask,
        /// WpTaskBackwardCompatibility or LvTask. The LvTask overload is the only one without a
        /// representativeId.
        /// </summary>
        Task<WpTask> PostTaskAsync(Supplier supplier, int representativeId, WpTask task);
        /// <summary>
        /// This overload sends the backward-compatible task shape for the same
        /// representative-scoped post.
        /// </summary>
        Task<WpTask> PostTaskAsync(Supplier supplier, int representativeId, WpTaskBackwardCompatibility task);

        /// <summary>
        /// This overload returns LvTask rather than WpTask, which matches its payload type.
        /// </summary>
        Task<LvTask> PostTaskAsync(Supplier supplier, LvTask task);

        /// <summary>
        /// Fetch inventory event
        /// </summary>
        /// <returns></returns>
        Task<IList<WpInventoryEvent>> GetRepresentativeInventoryEventsAsync(Supplier supplier, int userId);

        /// <summary>
        /// Update user device id
        /// </summary>
        /// <returns></returns>
        Task<WpUserContainer> UpdateUserDeviceIdAsync(Supplier currentSupplier, WpUser updated);

        /// <summary>
        /// Post new stock count event
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="stockCountEvent"></param>
        /// <returns></returns>
        Task<WpStockCountEvent> PostCreateStockCountEventAsync(Supplier supplier, WpStockCountEvent stockCountEvent);

        /// <summary>
        /// Post update existing stock count event
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="stockCountEvent"></param>
        /// <returns></returns>
        Task<WpStockCountEvent> PostUpdateStockCountEventAsync(Supplier supplier, WpStockCountEvent stockCountEvent);

        /// <summary>
        /// Post stock count event items
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="stockCountEventItems"></param>
        /// <returns></returns>
        Task<IList<WpStockCountEventItem>> PostStockCountEventItemsAsync(Supplier supplier, IList<WpStockCountEventItem> stockCountEventItems, int eventId);

        /// <summary>
        /// Items belonging to one stock count event.
        /// </summary>
        Task<IList<WpStockCountEventItem>> GetStockCountEventItemsAsync(Supplier supplier, int eventId);

        /// <summary>
        /// Stock count events across all branches.
        /// </summary>
        Task<IList<WpStockCountEvent>> GetStockCountEventsAsync(Supplier supplier);

        /// <summary>
        /// Stock count events for one branch.
        /// </summary>
        Task<IList<WpStockCountEvent>> GetStockCountEventsAsync(Supplier supplier, int branchId);

        /// <summary>
        /// Get Order prompt history
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="count"></param>
        /// <param name="branchId"></param>
        /// <returns></returns>
        Task<IList<WpOrderPromptHistory>> GetOrderPromptHistoryAsync(Supplier supplier, int count, int branchId);

        /// <summary>
        /// Get mastercard session
        /// </summary>
        /// <returns></returns>
        Task<MastercardGetSessionResponse> GetMpgsSessionAsync(string url, string secret, string merchantId, string apiVersion);

        /// <summary>
        /// Get mastercard token
        /// </summary>
        /// <returns></returns>
        Task<MastercardTokenResponse> GetMpgsTokenAsync(string url, string secret, string merchantId, string apiVersion, MastercardTokenPayload payload);

        /// <summary>
        /// Get 3ds enrolment check result
        /// </summary>
        /// <returns></returns>
        Task<MastercardResponse> Get3dsEnrollmentCheckResultAsync(string url, string secret, string merchantId, string secureId, string apiVersion, Check3dsPayload payload);

        /// <summary>
        /// Process the ACS Result
        /// </summary>
        /// <returns></returns>
        Task<MastercardResponse> ProcessAcsResult(string url, string secret, string merchantId, string secureId, string apiVersion,
            Check3dsProcessACSResultPayload payload);

        /// <summary>
        /// perform transaction using tokenid. 3dsc id is created newly here.
        /// </summary>
        /// <returns></returns>
        Task<bool> GetAuthorizationUsingTokenId(string url, string secret, string merchantId, string orderId, string transactionId,  string apiVersion,
            Check3dsAuthorizePayload payload);

        /// <summary>
        /// Fetch Native Insights charts
        /// </summary>
        /// <returns></returns>
        Task<NativeInsightsChart> GetNativeInsightsChartAsync(Supplier supplier, WpUser user, DateTime dateTime, string chartType);

        /// <summary>
        /// Fetch Native Insights top customers
        /// </summary>
        /// <returns></returns>
        Task<IList<NativeInsightsTopCustomerProductItem>> GetNativeInsightsTopCustomersAsync(Supplier supplier, WpUser user, DateTime dateTime);

        /// <summary>
        /// Fetch Native Insights top products
        /// </summary>
        /// <returns></returns>
        Task<IList<NativeInsightsTopCustomerProductItem>> GetNativeInsightsTopProductsAsync(Supplier supplier, WpUser user, DateTime dateTime);

        /// <summary>
        /// Fetch Native Insights kpi
        /// </summary>
        /// <returns></returns>
        Task<NativeInsightsKpi> GetNativeInsightsKpiDetailsAsync(Supplier supplier, WpUser user, DateTime dateTime);


        /// <summary>
        /// Fetch Native Insights
        /// </summary>
        /// <returns></returns>
        Task<NativeInsightsOverallAnalysisModel> GetNativeInsightsAsync(Supplier supplier, WpUser user);

        /// <summary>
        /// Fetch latest posts
        /// </summary>
        /// <returns></returns>
        Task<IList<WpPost>> GetPostsAsync(Supplier supplier, string categoryName, string tag);

        /// <summary>
        /// Paged by category, unlike the tag-filtered overload.
        /// </summary>
        Task<IList<WpPost>> GetPostsAsync(Supplier supplier, string categoryName, int pageNumber, int pageSize);

        /// <summary>
        /// Fetch branches
        /// </summary>
        /// <returns></returns>
        Task<IList<WpBranch>> GetBranchesAsync(Supplier supplier);

        /// <summary>
        /// Fetch order notes
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="orderId"></param>
        /// <returns></returns>
        Task<IList<WpOrderNote>> GetOrderNotesAsync(Supplier supplier, int orderId);

        /// <summary>
        /// Fetch coupons
        /// </summary>
        /// <param name="supplier"></param>
        /// <returns></returns>
        Task<IList<WpCoupon>> GetCouponsAsync(Supplier supplier);

        /// <summary>
        /// Fetch loyalty point history
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="customerId"></param>
        /// <returns></returns>
        Task<WpLoyaltyPoint> GetLoyaltyPointHistoryAsync(Supplier supplier, int customerId, int pageSize);


        /// <summary>
        /// Fetch syncer run
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        Task<IList<WpSyncerRun>> GetSyncerRunsAsync(Supplier supplier, DateTime startTime, DateTime? endTime = null);

        /// <summary>
        /// Get azure configuration
        /// </summary>
        /// <param name="configurationKey"></param>
        /// <returns></returns>
        Task<string> GetAzureConfigurationAsync(string configurationKey);

        /// <summary>
        /// Generate payment link
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="selectedUser"></param>
        /// <param name="payment"></param>
        /// <returns></returns>
        Task<string> PostGeneratePaymentLinkAsync(Supplier supplier, int selectedUser, WpGeneratePaymentLinkContainer payment);

        /// <summary>
        /// The caller owns the stream and decides when to dispose it.
        /// </summary>
        Task<WpMedia> UploadMedia(Supplier supplier, string filename, Stream stream);

        /// <summary>
        /// Get token based on customer id
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        Task<string> GetTokenBasedOnCustomerIdAsync(Supplier supplier, int customerId);

        /// <summary>
        /// Get token from test site
        /// </summary>
        /// <returns></returns>
        Task<string> GetTokenFromTestSiteAsync();

        /// <summary>
        /// Returns mock journey-plan data rather than data fetched from the backend.
        /// </summary>
        Task<LvJourneyPlanList> FetchJourneyPlanMockData();

        /// <summary>
        /// Returns mock customer-to-visit trip data.
        /// </summary>
        Task<LvJourneyPlanList> FetchCustomerToVisitTripMockData();
        /// <summary>
        /// Lists the available product license types.
        /// </summary>
        Task<IList<ProductLicenseTypeModel>> GetProductLicenseTypeAsync(Supplier supplier);
        /// <summary>
        /// Creates a product license.
        /// </summary>
        Task<ProductLicenseModel> PostCreateProductLicenseAsync(Supplier supplier, ProductLicenseModel productLicense);
        /// <summary>
        /// Updates the product license with the given id.
        /// </summary>
        Task<ProductLicenseModel> PostUpdateProductLicenseAsync(Supplier supplier, int productLicenseId, ProductLicenseModel productLicense);
        /// <summary>
        /// Deletes a product license and returns a ProductLicenseModel.
        /// </summary>
        Task<ProductLicenseModel> DeleteProductLicenseAsync(Supplier supplier, int productLicenseId);

        /// <summary>
        /// Get all trips
        /// </summary>
        /// <param name="supplier"></param>
        /// <returns></returns>
        Task<IList<LvTrip>> GetTrips(Supplier supplier);

        /// <summary>
        /// Get top 10 last trip list
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="representativeId"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        Task<IList<LvTrip>> GetTrips(Supplier supplier,  int representativeId, int limit);

        /// <summary>
        /// Get trips by trip id
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="tripId"></param>
        /// <returns></returns>
        Task<LvTrip> GetTrip(Supplier supplier, int tripId);

        /// <summary>
        /// Create a new trips
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="trip"></param>
        /// <returns></returns>
        Task<LvTrip> PostTrip(Supplier supplier, LvTrip trip);

        /// <summary>
        /// Create a new trips with tripId (old id cannot be overwrite)
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="trip"></param>
        /// <returns></returns>
        Task<LvTrip> PostTripById(Supplier supplier, LvTrip trip);

        /// <summary>
        /// Create a new minimum stock holdings for a user
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="userId"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        Task PostMinimumStockHoldingsAsync(Supplier supplier, int userId, IList<WpMinimumStockHoldingItem> items);

        /// <summary>
        /// Fetch consumer coupons
        /// </summary>
        /// <param name="supplier"></param>
        /// <returns></returns>
        Task<IList<ConsumerCouponItem>> GetRedeemableCouponList(Supplier supplier, WpUser customer);

        /// <summary>
        /// Fetch consumer redeemed coupons
        /// </summary>
        /// <param name="supplier"></param>
        /// <returns></returns>
        Task<List<ConsumerRedeemedCouponItem>> GetRedeemedCouponListByCustomer(Supplier supplier, WpUser account, int pageSize);

        /// <summary>
        /// Fetch stamps
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        Task<WpStampProgramsContainer> GetStampPrograms(Supplier supplier, int customerId, int pageSize);

        /// <summary>
        /// Fetch isPhoneRegistered
        /// </summary>
        /// <param name="supplier"></param>
        /// <returns></returns>
        Task<bool> IsPhoneRegistered(Supplier supplier, string phone);
        
        /// <summary>
        /// Redeems a coupon for a customer.
        /// </summary>
        Task<RedeemCouponResponse> RedeemCouponAsync(Supplier supplier, int couponId, int customerId);

        /// <summary>
        /// Uses a redeemed coupon by its log id, on behalf of a fulfiller.
        /// </summary>
        Task<UseCouponResponse> UseCouponAsync(Supplier supplier, int customerId, int fulfillerId, int couponLogId);

        /// <summary>
        /// Lists the user's tier change requests.
        /// </summary>
        Task<List<WpConsumerChangeTier>> GetTierChangeListing(Supplier supplier, WpUser user);

        /// <summary>
        /// Enrols the user in a stamp program.
        /// </summary>
        Task<WpStampProgramLog> ParticipateStampAsync(Supplier supplier, WpUser user, WpStampProgram stamp);

        /// <summary>
        /// This member returns WpPointConfiguration directly rather than a Task, so callers get the
        /// result synchronously and cannot await it. Keep the signature unchanged unless every
        /// implementation and caller is changed with it.
        /// </summary>
        WpPointConfiguration GetConsumerPointConguration(Supplier supplier, WpUser wpUser);

        /// <summary>
        /// Coupons redeemed through one fulfiller, limited by pageSize.
        /// </summary>
        Task<List<ConsumerRedeemedCouponItem>> GetRedeemedCouponListByFulfillerIdAsync(Supplier supplier, int fulfillerId, int pageSize);

        /// <summary>
        /// Fetch latest posts
        /// </summary>
        /// <returns></returns>
        Task<IList<WpPost>> GetPostsAsync(Supplier supplier, int pageNumber, int pageSize);

        /// <summary>
        /// Customer counterpart of the representative query with a CreatedAtMax bound.
        /// </summary>
        Task<IList<WpOrder>> GetCustomerOrdersBeforeDateFromCachedApiV4CreatedAtMaxAsync(Supplier supplier,
            DateTime date,
            int customerId,
            IList<string> statuses,
            int limit);

        /// <summary>
        /// Fetches one stamp program for one account.
        /// </summary>
        Task<WpStampProgramContainer> GetStampProgramByIdAndAccountId(Supplier supplier, int stampId, int accountId);

        /// <summary>
        /// Create a new user
        /// </summary>
        /// <returns></returns>
        WpUserContainer PostNewUserViaHttpClient(Supplier supplier, WpUserContainer user);

        /// <summary>
        /// Fetch redeemed consumer coupons given a coupon
        /// </summary>
        /// <param name="supplier"></param>
        /// <returns></returns>
        Task<List<ConsumerRedeemedCouponItem>> GetRedeemedCouponListByCustomerAndCouponAsync(Supplier supplier, WpUser account, ConsumerCouponItem coupon, int pageSize);

        /// <summary>
        /// Paged sub-users, using page and limit.
        /// </summary>
        Task<WpSubUserContainer> GetSubUsersAsync(Supplier supplier, WpUser account, int page, int limit);
        /// <summary>
        /// Adds a sub-user under the given parent.
        /// </summary>
        Task<WpSubUser> InsertSubUserAsync(Supplier supplier, WpUser parent, WpSubUser inserted);
        /// <summary>
        /// Updates a sub-user under the given parent.
        /// </summary>
        Task<WpSubUser> UpdateSubUserAsync(Supplier supplier, WpUser parent, WpSubUser updated);
        /// <summary>
        /// DeleteSubUser returns a plain bool, not a Task, so the call blocks the caller. Its
        /// insert and update siblings are awaitable and return the sub-user instead.
        /// </summary>
        bool DeleteSubUser(Supplier supplier, WpUser account, WpSubUser retailer);

        /// <summary>
        /// Gets a WpUser by their user id
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        WpUser GetUserByIdViaHttpClient(Supplier supplier, int userId);

        /// <summary>
        /// Api caching that will enable fast retrieval of data and also be able to search for the users
        /// across the entire WP index
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="representativeId"></param>
        /// <param name="search">search keyword</param>
        /// <param name="limit">number of items to return</param>
        /// <param name="includeProductLicenses">should the pl be included</param>
        /// <param name="roles">default customer, supplier</param>
        /// <returns></returns>
        Task<IList<WpUser>> GetUsersFromCachedApiV4WithSearchAsync(Supplier supplier,
            int representativeId,
            string search,
            int limit,
            bool includeProductLicenses,
            IList<string> roles = null);

        /// <summary>
        /// Fetch users based on the search query and a limit, searches across the whole site
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="search"></param>
        /// <param name="includeProductLicenses"></param>
        /// <param name="roles"></param>
        /// <returns></returns>
        Task<IList<WpUser>> GetUsersFromCachedApiV4WithSearchAsync(Supplier supplier,
            string search,
            int limit,
            bool includeProductLicenses,
            IList<string> roles);

        /// <summary>
        /// Fetches specific products by SKUs and is cached
        /// </summary>
        Task<IList<WpProduct>> GetProductsFromCachedApiV4BySkusAsync(Supplier supplier,IEnumerable<string> skus);
        /// <summary>
        /// Returns the raw HttpResponseMessage for the bulk move to ready-for-planning status.
        /// </summary>
        Task<HttpResponseMessage> PostUpdateDocumentBulkStatusChangeToReadyForPlanningAsync(Supplier supplier, IEnumerable<int> ordersIds);
    }
}
