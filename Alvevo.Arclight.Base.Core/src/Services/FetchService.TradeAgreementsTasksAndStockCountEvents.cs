/*
 * Wraps the supplier's remote REST endpoints for product trade agreements, purchase limits,
 * brands, task history, task posting, representative inventory events and stock count events. Each
 * method follows one pattern: ask _restConnectivity for a typed client bound to the supplier,
 * through either GetRestServiceV1 or GetRestServiceFromRootUrl, then run the request inside
 * CallWpEndpointAsync. Most list methods turn a null response into an empty list, so callers can
 * enumerate the result without a null check. The task history methods take an isVersion2 flag that
 * switches to a root-URL client and a journey-plan variant of the same query. These methods keep
 * no state of their own beyond the injected _restConnectivity.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Endpoint;
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Containers;
using WpProductTradeAgreement = Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement.WpProductTradeAgreement;
using WpProductTradeAgreementItem = Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement.WpProductTradeAgreementItem;
using WpProductPurchaseLimit = Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement.WpProductPurchaseLimit;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using WpNndBrand = Alvevo.Arclight.Base.Core.Models.WordPress.Tasks.WpNndBrand;
using WpTask = Alvevo.Arclight.Base.Core.Models.WordPress.Tasks.WpTask;
using WpTaskBackwardCompatibility = Alvevo.Arclight.Base.Core.Models.WordPress.Tasks.WpTaskBackwardCompatibility;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class FetchService : IFetchService
    {
        /// <summary>
        /// Fetches the supplier's trade agreements through the V1 client, sending the supplier's
        /// WpConsumerSecret with the request. A null response becomes an empty list, so a caller
        /// sees no agreements rather than null.
        /// </summary>
        public async Task<IList<WpProductTradeAgreement>> GetProductTradeAgreementsAsync(Supplier supplier)
        {
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiProductTradeAgreements>(supplier);
            var response = await CallWpEndpointAsync(async () => await endpoint.GetProductTradeAgreements(supplier.WpConsumerSecret));

            return response ?? new List<WpProductTradeAgreement>();
        }

        /// <summary>
        /// Returns the same kind of data as GetProductTradeAgreementsAsync, but through the
        /// root-URL client, paged by paginationParameter and without the consumer secret. Only the
        /// page described by paginationParameter is requested; nothing here loops over further
        /// pages.
        /// </summary>
        public async Task<IList<WpProductTradeAgreement>> GetProductTradeAgreementsV2Async(Supplier supplier, PaginationParameter paginationParameter)
        {
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiProductTradeAgreements>(supplier);
            var response = await CallWpEndpointAsync(async () => await endpoint.GetProductTradeAgreements(paginationParameter));

            return response ?? new List<WpProductTradeAgreement>();
        }

        /// <summary>
        /// Paged fetch of trade agreement items through the root-URL client. As in the V2
        /// agreements call, one call covers one page, and a null response becomes an empty list.
        /// </summary>
        public async Task<IList<WpProductTradeAgreementItem>> GetProductTradeAgreementItemsAsync(Supplier supplier, PaginationParameter paginationParameter)
        {
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiProductTradeAgreements>(supplier);
            var response = await CallWpEndpointAsync(async () => await endpoint.GetProductTradeAgreementItems(paginationParameter));

            return response ?? new List<WpProductTradeAgreementItem>();
        }

        /// <summary>
        /// Asks for the purchase limits that apply to the given products for one user, through the
        /// V1 client. A null response becomes an empty list.
        /// </summary>
        public async Task<IList<WpProductPurchaseLimit>> GetProductTradeAgreementsPurchaseLimitProductsAsync(Supplier supplier, int userId, IEnumerable<int> productIds)
        {
            // A null productIds sequence is sent as an empty list instead of failing. ToList
            // enumerates the sequence once, here, so the container holds a concrete list.
            var productIdsList = productIds?.ToList() ?? new List<int>();
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiProductTradeAgreements>(supplier);

            // The product ids travel in a WpProductIdsContainer body, while userId and the
            // supplier's consumer secret go as separate arguments to the client method.
            var response = await CallWpEndpointAsync(async () => await endpoint.GetProductTradeAgreementsPurchaseLimitProducts(
                new WpProductIdsContainer { ProductIds = productIdsList }, userId, supplier.WpConsumerSecret));

            return response ?? new List<WpProductPurchaseLimit>();
        }

        /// <summary>
        /// Fetches brands from the IWpRestApiTalnerexV1 client with no filter and no secret
        /// argument. A null response becomes an empty list.
        /// </summary>
        public async Task<IList<WpNndBrand>> GetNndBrandsAsync(Supplier supplier)
        {
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiTalnerexV1>(supplier);
            var response = await CallWpEndpointAsync(async () => await endpoint.GetNndBrands());

            return response ?? new List<WpNndBrand>();
        }

        /// <summary>
        /// Queries task history for one representative and one customer between two timestamps,
        /// using the scheduled variant of the endpoint.
        /// </summary>
        public async Task<IList<WpTask>> GetTaskHistoryBasedOnTimestampScheduledAndCustomerAsync(Supplier supplier, int representativeId, int customerUserId, DateTime fromTimestamp, DateTime toTimestamp, bool isVersion2 = false)
        {
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiTaskV1>(supplier);

            // With isVersion2 set, the same arguments go to the journey-plan variant on the
            // root-URL client, and that call's result is returned straight from this branch.
            if (isVersion2)
            {
                var endpointVersion = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiTaskV1>(supplier);

                return await CallWpEndpointAsync(async () => await endpointVersion.GetTaskHistoryBasedOnTimestampScheduledAndCustomerForLvJourneyPlan(representativeId,
                    customerUserId,
                    fromTimestamp.ToIso8601Format(),
                    toTimestamp.ToIso8601Format()));
            }

            // Both timestamps are sent as strings produced by ToIso8601Format; the client never
            // receives the DateTime values themselves.
            var response = await CallWpEndpointAsync(async () => await endpoint.GetTaskHistoryBasedOnTimestampScheduledAndCustomer(representativeId,
                customerUserId,
                fromTimestamp.ToIso8601Format(),
                toTimestamp.ToIso8601Format()));

            return response ?? new List<WpTask>();
        }

        /// <summary>
        /// Scheduled-variant task history for one representative between two timestamps, with no
        /// customer filter. The isVersion2 switch works as in the customer overload.
        /// </summary>
        public async Task<IList<WpTask>> GetTaskHistoryBasedOnTimestampScheduledAsync(Supplier supplier, int representativeId, DateTime fromTimestamp, DateTime toTimestamp, bool isVersion2 = false)
        {
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiTaskV1>(supplier);

            if (isVersion2)
            {
                var endpointVersion = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiTaskV1>(supplier);

                return await CallWpEndpointAsync(async () => await endpointVersion.GetTaskHistoryBasedOnTimestampScheduledForLvJourneyPlan(representativeId,
                    fromTimestamp.ToIso8601Format(),
                    toTimestamp.ToIso8601Format()));
            }

            var response = await CallWpEndpointAsync(async () => await endpoint.GetTaskHistoryBasedOnTimestampScheduled(representativeId,
                fromTimestamp.ToIso8601Format(),
                toTimestamp.ToIso8601Format()));

            return response ?? new List<WpTask>();
        }

        /// <summary>
        /// Task history for one representative between two timestamps, using the plain timestamp
        /// endpoint rather than the scheduled one.
        /// </summary>
        public async Task<IList<WpTask>> GetTaskHistoryBasedOnTimestampAsync(Supplier supplier, int representativeId, DateTime fromTimestamp, DateTime toTimestamp, bool isVersion2 = false)
        {
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiTaskV1>(supplier);

            // The version 2 path calls the journey-plan timestamp query on the root-URL client and
            // returns its result from inside this branch.
            if (isVersion2)
            {
                var endpointVersion = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiTaskV1>(supplier);

                return await CallWpEndpointAsync(async () => await endpointVersion.GetTaskHistoryBasedOnTimestampForLvJourneyPlan(representativeId,
                    fromTimestamp.ToIso8601Format(),
                    toTimestamp.ToIso8601Format()));
            }

            var response = await CallWpEndpointAsync(async () => await endpoint.GetTaskHistoryBasedOnTimestamp(representativeId,
                fromTimestamp.ToIso8601Format(),
                toTimestamp.ToIso8601Format()));

            return response ?? new List<WpTask>();
        }

        /// <summary>
        /// Plain timestamp task history narrowed to one customer. Arguments go in the order
        /// representative, customer, start, end, formatted as in the other history calls.
        /// </summary>
        public async Task<IList<WpTask>> GetTaskHistoryBasedOnTimestampAndCustomerAsync(Supplier supplier, int representativeId, int customerUserId, DateTime fromTimestamp, DateTime toTimestamp, bool isVersion2 = false)
        {
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiTaskV1>(supplier);

            if (isVersion2)
            {
                var endpointVersion = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiTaskV1>(supplier);

                return await CallWpEndpointAsync(async () => await endpointVersion.GetTaskHistoryBasedOnTimestampAndCustomerForLvJourneyPlan(representativeId,
                    customerUserId,
                    fromTimestamp.ToIso8601Format(),
                    toTimestamp.ToIso8601Format()));
            }

            var response = await CallWpEndpointAsync(async () => await endpoint.GetTaskHistoryBasedOnTimestampAndCustomer(representativeId,
                customerUserId,
                fromTimestamp.ToIso8601Format(),
                toTimestamp.ToIso8601Format()));

            return response ?? new List<WpTask>();
        }

        /// <summary>
        /// Task history filtered by task type and time window. taskType is passed as given, between
        /// representativeId and the formatted timestamps.
        /// </summary>
        public async Task<IList<WpTask>> GetTaskHistoryBasedOnTypeAndTimestamp(Supplier supplier, string taskType, int representativeId, DateTime fromTimestamp, DateTime toTimestamp, bool isVersion2 = false)
        {
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiTaskV1>(supplier);

            if (isVersion2)
            {
                var endpointVersion = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiTaskV1>(supplier);

                return await CallWpEndpointAsync(async () => await endpointVersion.GetTaskHistoryBasedOnTypeAndTimestampForLvJourneyPlan(representativeId,
                    taskType,
                    fromTimestamp.ToIso8601Format(),
                    toTimestamp.ToIso8601Format()));
            }

            var response = await CallWpEndpointAsync(async () => await endpoint.GetTaskHistoryBasedOnTypeAndTimestamp(representativeId,
                taskType,
                fromTimestamp.ToIso8601Format(),
                toTimestamp.ToIso8601Format()));

            return response ?? new List<WpTask>();
        }

        /// <summary>
        /// Scheduled-variant task history filtered by task type and time window. The argument order
        /// matches GetTaskHistoryBasedOnTypeAndTimestamp.
        /// </summary>
        public async Task<IList<WpTask>> GetTaskHistoryBasedOnTypeAndTimestampScheduled(Supplier supplier, string taskType, int representativeId, DateTime fromTimestamp, DateTime toTimestamp, bool isVersion2 = false)
        {
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiTaskV1>(supplier);

            if (isVersion2)
            {
                var endpointVersion = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiTaskV1>(supplier);

                return await CallWpEndpointAsync(async () => await endpointVersion.GetTaskHistoryBasedOnTypeAndTimestampScheduledForLvJourneyPlan(representativeId,
                    taskType,
                    fromTimestamp.ToIso8601Format(),
                    toTimestamp.ToIso8601Format()));
            }

            var response = await CallWpEndpointAsync(async () => await endpoint.GetTaskHistoryBasedOnTypeAndTimestampScheduled(representativeId,
                taskType,
                fromTimestamp.ToIso8601Format(),
                toTimestamp.ToIso8601Format()));

            return response ?? new List<WpTask>();
        }

        /// <summary>
        /// Filters only by task type and representative; no time window is sent on either path.
        /// </summary>
        public async Task<IList<WpTask>> GetTaskHistoryBasedOnTypeAsync(Supplier supplier, string taskType, int representativeId, bool isVersion2 = false)
        {
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiTaskV1>(supplier);

            if (isVersion2)
            {
                var endpointVersion = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiTaskV1>(supplier);

                return await CallWpEndpointAsync(async () => await endpointVersion.GetTaskHistoryBasedOnTypeForLvJourneyPlan(representativeId,
                    taskType));
            }

            var response = await CallWpEndpointAsync(async () => await endpoint.GetTaskHistoryBasedOnType(representativeId,
                taskType));

            return response ?? new List<WpTask>();
        }

        /// <summary>
        /// Posts a task for a representative through the V1 client and returns the WpTask that the
        /// endpoint sends back, with no empty-value substitute.
        /// </summary>
        public async Task<WpTask> PostTaskAsync(Supplier supplier, int representativeId, WpTask task)
        {
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiTaskV1>(supplier);
            return await CallWpEndpointAsync(async () => await endpoint.PostTask(task, representativeId));
        }
        /// <summary>
        /// Overload for a WpTaskBackwardCompatibility payload. It goes through the same V1 client,
        /// and its response is still read as a WpTask.
        /// </summary>
        public async Task<WpTask> PostTaskAsync(Supplier supplier, int representativeId, WpTaskBackwardCompatibility task)
        {
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiTaskV1>(supplier);
            return await CallWpEndpointAsync(async () => await endpoint.PostTask(task, representativeId));
        }

        /// <summary>
        /// LvTask overload that uses the root-URL client and sends no representative id. The
        /// response is read back as an LvTask.
        /// </summary>
        public async Task<LvTask> PostTaskAsync(Supplier supplier, LvTask task)
        {
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiTaskV1>(supplier);
            return await CallWpEndpointAsync(async () => await endpoint.PostTask(task));
        }

        /// <summary>
        /// Loads inventory events for one user from the representatives V1 client. A null response
        /// becomes an empty list.
        /// </summary>
        public async Task<IList<WpInventoryEvent>> GetRepresentativeInventoryEventsAsync(Supplier supplier, int userId)
        {
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiRepresentativesV1>(supplier);
            var response = await CallWpEndpointAsync(async () => await endpoint.GetInventoryEvents(userId));

            return response ?? new List<WpInventoryEvent>();
        }

        /// <summary>
        /// Creates a stock count event through the V1 stock count client and returns the event that
        /// the endpoint sends back.
        /// </summary>
        public async Task<WpStockCountEvent> PostCreateStockCountEventAsync(Supplier supplier, WpStockCountEvent stockCountEvent)
        {
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiStockCountV1>(supplier);
            return await CallWpEndpointAsync(async () => await endpoint.PostCreateStockCountEvent(stockCountEvent));
        }

        /// <summary>
        /// Updates an existing stock count event. The event's id is sent as its own argument next
        /// to the body.
        /// </summary>
        public async Task<WpStockCountEvent> PostUpdateStockCountEventAsync(Supplier supplier, WpStockCountEvent stockCountEvent)
        {
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiStockCountV1>(supplier);
            // The id is read into a local before the request is built, so the lambda uses that
            // value. A null stockCountEvent throws NullReferenceException here, before any request
            // is made.
            var stockCountEventId = stockCountEvent.Id;
            return await CallWpEndpointAsync(async () => await endpoint.PostUpdateStockCountEvent(stockCountEvent, stockCountEventId));
        }
    }
}
