/*
 * Reads and writes orders through per-supplier REST services. Live reads and writes go through the
 * v3 order and customer services, while customer, representative, trip and payment queries use the
 * v4 cached service. Bulk document status goes through a service built from the supplier's root
 * URL. Almost every method resolves its endpoint from _restConnectivity, runs the call inside
 * CallWpEndpointAsync and unwraps the returned container. The compressed v4 calls hand back a raw
 * HttpResponseMessage, whose body is read as a stream and passed to _gzip to be unzipped into a
 * WpOrdersContainer. Methods that return a list turn a null container into a new empty list;
 * methods that return one order give null instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Endpoint;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Containers;

namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class FetchService : IFetchService
    {
        /// <summary>
        /// Looks up a customer's order by its order id in the cached v4 API. The result is still a
        /// list, and the statuses are passed through as a filter. The endpoint's reply is not
        /// compressed, so no unzip step is needed.
        /// </summary>
        public async Task<IList<WpOrder>> GetCustomerOrderBasedOnOrderIdFromCachedApiV4Async(Supplier supplier, int customerId, IList<string> statuses, string orderId)
        {
            var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);
            var results = await CallWpEndpointAsync(async () => await endpoint.GetCustomerOrderById(customerId: customerId, orderId: orderId, statuses: statuses));

            // A null container becomes a fresh empty list, so callers can enumerate the result
            // without a null check.
            return results == null ? new List<WpOrder>() : results.Orders;
        }

        public async Task<IList<WpOrder>> GetCustomerOrderBasedOnDocumentNumberFromCachedApiV4Async(Supplier supplier, int customerId, IList<string> statuses, string documentNumber)
        {
            var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);
            // Same as the order-id lookup, but the key is a document number and the call goes to
            // GetCustomerDocumentByNumber.
            var results = await CallWpEndpointAsync(async () => await endpoint.GetCustomerDocumentByNumber(customerId: customerId, documentNumber: documentNumber, statuses: statuses));

            return results == null ? new List<WpOrder>() : results.Orders;
        }

        public async Task<IList<WpOrder>> GetCustomerOrderBasedOnFiltersFromCachedApiV4Async(Supplier supplier, int customerId, IList<string> statuses, DateTime? startDate, DateTime? endDate, string orderId)
        {
            var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);
            var createdAtMaxText = "";
            // The maximum created-at filter is only filled in when an end date is given; otherwise
            // the initial value is sent unchanged.
            if (endDate != null)
            {
                // The end date is converted to UTC before GetTomorrowMidnight runs, so the day
                // boundary used is the UTC day, not the caller's local day.
                var endDateUtc = endDate.Value.ToUniversalTime();
                endDateUtc = endDateUtc.GetTomorrowMidnight();
                createdAtMaxText = endDateUtc.ToIso8601Format();
            }

            // The start date is sent as a minimum updated-at value, as a nullable UTC DateTime,
            // while the end date limits created-at as ISO 8601 text. The two bounds therefore
            // filter on different fields. The page size is ApiCacheOrdersLoadLimit.
            var returnHttpResponse = await CallWpEndpointAsync(async () => await endpoint.GetCustomerOrdersCompressed(customerId: customerId, orderId: orderId, minimumUpdatedAt: startDate?.ToUniversalTime(), createdAtMaximum: createdAtMaxText, limit: ApiCacheOrdersLoadLimit, statuses: statuses));
            // The compressed endpoints return the response body still gzipped, so it is read as a
            // stream and handed to _gzip rather than deserialized by the REST layer.
            var responseStream = await returnHttpResponse.Content.ReadAsStreamAsync();
            var results = _gzip.UnzipAndDeserialize<WpOrdersContainer>(responseStream);

            return results == null ? new List<WpOrder>() : results.Orders;
        }

        /// <summary>
        /// Representative version of the filtered query. Unlike the customer version, both bounds
        /// are created-at text values, the page size is ApiLimit and a documentType filter is
        /// passed through.
        /// </summary>
        public async Task<IList<WpOrder>> GetRepresentativeOrdersBasedOnFiltersFromCachedApiV4Async(Supplier supplier, int representativeId, IList<string> statuses, DateTime? startDate, DateTime? endDate, string orderId, string documentType)
        {
            var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);
            var createdAtMaxText = "";
            var createdAtMinText = "";
            if (endDate != null)
            {
                var endDateUtc = endDate.Value;
                endDateUtc = endDateUtc.ToUniversalTime();
                endDateUtc = endDateUtc.GetTomorrowMidnight();
                createdAtMaxText = endDateUtc.ToIso8601Format();

            }

            // The start date is converted to UTC but not moved to a day boundary, so it is used at
            // its exact time.
            if (startDate != null)
            {
                var startDateUtc = startDate.Value;
                startDateUtc = startDateUtc.ToUniversalTime();
                createdAtMinText = startDateUtc.ToIso8601Format();
            }

            var returnHttpResponse = await CallWpEndpointAsync(async () => await endpoint.GetRepresentativeOrdersCompressed(representativeId: representativeId, orderId: orderId, createdAtMinimum: createdAtMinText, createdAtMaximum: createdAtMaxText, limit: ApiLimit, statuses: statuses, documentType: documentType));
            var responseStream = await returnHttpResponse.Content.ReadAsStreamAsync();
            var results = _gzip.UnzipAndDeserialize<WpOrdersContainer>(responseStream);

            return results == null ? new List<WpOrder>() : results.Orders;
        }

        public async Task<IList<WpOrder>> GetRepresentativePaymentOrdersFromCachedApiV4Async(Supplier supplier, int representativeId)
        {
            // The representative payment status slugs are copied into a List for the statuses
            // argument. No date or order-id filter is sent.
            var paymentStatuses = WpOrderStatuses.RepPaymentStatusSlugs.ToList();
            var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);
            var returnHttpResponse = await CallWpEndpointAsync(async () => await endpoint.GetRepresentativeOrdersCompressed(representativeId: representativeId, limit: ApiCacheOrdersLoadLimit, statuses: paymentStatuses));
            var responseStream = await returnHttpResponse.Content.ReadAsStreamAsync();
            var results = _gzip.UnzipAndDeserialize<WpOrdersContainer>(responseStream);

            return results == null ? new List<WpOrder>() : results.Orders;
        }

        /// <summary>
        /// Uses the live v3 customers service instead of the cache. The minimum updated-at is sent
        /// as ISO 8601 text, or null when absent. The custom-field filter arguments are passed by
        /// position, so their order must match GetOrders.
        /// </summary>
        public async Task<IList<WpOrder>> GetUserOrdersAsync(Supplier supplier, int userId, DateTime? minimumUpdatedAt = null, string status = null, string customOrderFieldKey = null, string customOrderFieldValue = null, string customOrderFieldCompare = null, string customOrderFieldType = null)
        {
            var endpoint = _restConnectivity.GetRestServiceV3<IWpRestApiCustomersV3>(supplier);
            var results = await CallWpEndpointAsync(async () => await endpoint.GetOrders(userId, minimumUpdatedAt?.ToIso8601Format(), status, customOrderFieldKey, customOrderFieldValue, customOrderFieldCompare, customOrderFieldType));

            return results == null ? new List<WpOrder>() : results.Orders;
        }

        public async Task<WpOrder> PostCreateOrderAsync(Supplier supplier, WpOrder order)
        {
            var endpoint = _restConnectivity.GetRestServiceV3<IWpRestApiOrdersV3>(supplier);
            // The order is wrapped in a container for the request body. The order the server
            // returns is unwrapped, or null comes back if there is no container.
            var orderContainer = new WpOrderContainer { Order = order };
            var results = await CallWpEndpointAsync(async () => await endpoint.PostCreateOrder(orderContainer));
            return results?.Order;
        }

        public async Task<WpOrder> PostUpdateOrderAsync(Supplier supplier, WpOrder order)
        {
            var endpoint = _restConnectivity.GetRestServiceV3<IWpRestApiOrdersV3>(supplier);
            // The id is read before wrapping and passed separately, since the update endpoint
            // takes it beside the body.
            var orderId = order.Id;
            var orderContainer = new WpOrderContainer { Order = order };
            var results = await CallWpEndpointAsync(async () => await endpoint.PostUpdateOrder(orderContainer, orderId));

            return results?.Order;
        }

        public async Task<WpDocumentBulkModel> PostUpdateDocumentBulkStatusChangeAsync(Supplier supplier, WpDocumentBulkModel documentBulk)
        {
            // This service is resolved from the supplier's root URL, not the versioned v3 or v4
            // paths.
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiDocumentsV1>(supplier);
            var results = await CallWpEndpointAsync(async () => await endpoint.PostUpdateBulkDocumentStatus(documentBulk));

            // A null reply is replaced by a new, empty WpDocumentBulkModel, so callers always get
            // an object back.
            return results ?? new WpDocumentBulkModel();
        }
        public async Task<HttpResponseMessage> PostUpdateDocumentBulkStatusChangeToReadyForPlanningAsync(Supplier supplier, IEnumerable<int> ordersIds)
        {
            var endpoint = _restConnectivity.GetRestServiceV3<IWpRestApiOrdersV3>(supplier);
            var body = new WpOrdersContainer();
            body.Orders = new List<WpOrder>();
            // Builds one minimal WpOrder per id, with only Id and StatusSlug set, so the bulk call
            // changes just the status. With no ids, an empty Orders list is still posted.
            ordersIds.ForEach(id => body.Orders.Add(new WpOrder { Id = id, StatusSlug = "ready-for-planning" }));

            var results = await CallWpEndpointAsync(async () => await endpoint.PostUpdateOrdersAsync(body));

            // The raw HttpResponseMessage is returned so the caller can inspect the status and
            // body.
            return results;
        }

        public async Task<IList<WpOrder>> GetUserOrdersFromCachedApiV4Async(Supplier supplier, int userId)
        {
            var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);
            // Fetches all of a user's cached orders, capped at ApiCacheOrdersLoadLimit, with no
            // status filter.
            var returnHttpResponse = await CallWpEndpointAsync(async () => await endpoint.GetCustomerOrdersCompressed(customerId: userId, limit: ApiCacheOrdersLoadLimit));
            var responseStream = await returnHttpResponse.Content.ReadAsStreamAsync();
            var results = _gzip.UnzipAndDeserialize<WpOrdersContainer>(responseStream);

            return results == null ? new List<WpOrder>() : results.Orders;
        }

        public async Task<IList<WpOrder>> GetUserPaymentOrdersFromCachedApiV4Async(Supplier supplier, int userId)
        {
            // Like the representative payment query, but it uses the customer payment status slugs
            // and the customer endpoint.
            var paymentStatuses = WpOrderStatuses.CustomerPaymentStatusSlugs.ToList();
            var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);
            var returnHttpResponse = await CallWpEndpointAsync(async () => await endpoint.GetCustomerOrdersCompressed(customerId: userId, limit: ApiCacheOrdersLoadLimit, statuses: paymentStatuses));
            var responseStream = await returnHttpResponse.Content.ReadAsStreamAsync();
            var results = _gzip.UnzipAndDeserialize<WpOrdersContainer>(responseStream);

            return results == null ? new List<WpOrder>() : results.Orders;
        }

        public async Task<WpOrder> GetOrderAsync(Supplier supplier, int id)
        {
            var endpoint = _restConnectivity.GetRestServiceV3<IWpRestApiOrdersV3>(supplier);

            // Reads a single order by numeric id from the live v3 service and returns null when no
            // container comes back.
            var results = await CallWpEndpointAsync(async () => await endpoint.GetOrder(id));
            return results?.Order;
        }

        public async Task<IList<WpOrder>> GetOrdersAsync(Supplier supplier, IList<int> ids)
        {
            var endpoint = _restConnectivity.GetRestServiceV3<IWpRestApiOrdersV3>(supplier);
            // The whole id list goes out in one request instead of one call per id.
            var results = await CallWpEndpointAsync(async () => await endpoint.GetOrders(ids));

            return results == null ? new List<WpOrder>() : results.Orders;
        }

        public async Task<IList<WpOrder>> GetOrdersByTripIdAsync(Supplier supplier, string tripId)
        {
            // Any exception, including one from resolving the endpoint, is caught and turned into
            // an empty list. Callers cannot tell a failed call from a trip with no orders.
            try
            {
                var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);
                var results = await CallWpEndpointAsync(async () => await endpoint.GetTripSummaryOrdersBasedOnTripID(tripId));

                return results == null ? new List<WpOrder>() : results.Orders;
            }
            catch
            {
                return new List<WpOrder>();
            }
        }

        public async Task<IList<WpOrder>> GetPaymentOrdersCreatedInAppAsync(Supplier supplier, DateTime minimumCreatedAt, DateTime maximumCreatedAt)
        {
            // Only the upper bound is moved to the next midnight, so the whole last day is
            // included. Neither bound is converted to UTC here, unlike in the filtered customer
            // and representative queries.
            maximumCreatedAt = maximumCreatedAt.GetTomorrowMidnight();
            var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);
            // This query is not tied to a customer or representative; it filters on the
            // payment-related status slugs and the created-at window only.
            var returnHttpResponse = await CallWpEndpointAsync(async () => await endpoint.GetOrdersCompressed(minimumCreatedAt.ToIso8601Format(), maximumCreatedAt.ToIso8601Format(), WpOrderStatuses.PaymentRelatedStatusSlugs));
            var responseStream = await returnHttpResponse.Content.ReadAsStreamAsync();
            var results = _gzip.UnzipAndDeserialize<WpOrdersContainer>(responseStream);

            return results == null ? new List<WpOrder>() : results.Orders;
        }

        public async Task<IList<WpOrder>> GetLatestOrdersBasedOnCreatedByAndStatusesAsync(Supplier supplier,
            string createdBy, List<string> statuses)
        {
            var endpoint = _restConnectivity.GetRestServiceV3<IWpRestApiOrdersV3>(supplier);
            // Passes the creator value and the status list to the v3 orders service and unwraps
            // the latest matching orders.
            var results = await CallWpEndpointAsync(async () => await endpoint.GetLatestOrderBasedOnCreatedByAndStatuses(createdBy, statuses));

            return results == null ? new List<WpOrder>() : results.Orders;
        }

        public async Task<WpOrder> PostOrderCalculateShippingFeeAsync(Supplier supplier, WpOrder order)
        {
            var endpoint = _restConnectivity.GetRestServiceV3<IWpRestApiOrdersV3>(supplier);
            var orderContainer = new WpOrderContainer { Order = order };

            // Unlike the other methods, this awaits the endpoint directly instead of going through
            // CallWpEndpointAsync. Whatever that wrapper does is not applied, and exceptions
            // propagate to the caller.
            var results = await endpoint.PostOrderCalculateShippingFeeAsync(orderContainer);
            return results?.Order;
        }
    }
}
