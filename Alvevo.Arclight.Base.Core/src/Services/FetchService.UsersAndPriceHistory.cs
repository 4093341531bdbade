/*
 * Fetches and posts supplier data for users, customer visits, ageing summaries, price books and
 * price history by calling each supplier's REST endpoints. Each method asks _restConnectivity for
 * a typed endpoint for the supplier (V1, V3, V4, the cached API or the root URL), makes one call,
 * and most route it through CallWpEndpointAsync. A null result usually becomes an empty list, or
 * null for single-user lookups. The shared fields _restConnectivity and _gzip are only read here,
 * so the methods need no particular call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Endpoint;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Containers;

namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class FetchService : IFetchService
    {
        /// <summary>
        /// Marks every given order as picked by userId in a single request, and returns the raw
        /// HTTP response so the caller can check its status.
        /// </summary>
        public async Task<HttpResponseMessage> PostBulkUpdateOrderPickDetailsAsync(Supplier supplier, IEnumerable<int> ordersIds, int userId)
        {
            var endpoint = _restConnectivity.GetRestServiceV3<IWpRestApiOrdersV3>(supplier, false);
            var body = new WpOrdersContainer
            {
                Orders = new List<WpOrder>()
            };
            // DateTime.UtcNow is read inside the lambda for each order, so orders in one batch can
            // carry slightly different pickup times.
            ordersIds.ForEach(id =>
            {
                body.Orders.Add(new WpOrder
                {
                    Id = id,
                    IsPickingCompleted = true,
                    PickedUpById = userId,
                    PickupDateTime = DateTime.UtcNow
                });
            });
            return await CallWpEndpointAsync(async () => await endpoint.PostUpdateOrdersAsync(body));
        }

        public async Task<IList<WpUser>> GetRepresentativeUsersFromCachedApiV4Async(Supplier supplier, int representativeId, int pageIndex, int pageSize, bool includeProductLicenses)
        {
            var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);
            // Callers pass a zero-based page index while the endpoint takes one-based page
            // numbers, so pageIndex 0 asks for page 1 and pageIndex 2 for page 3.
            var pageNumber = pageIndex + 1;

            // When includeProductLicenses is false, the overload without that argument is called,
            // so the flag is left out of the request rather than sent as false.
            var userContainer = includeProductLicenses ?
                    await CallWpEndpointAsync(async () => await endpoint.GetRepresentativeUsers(representativeId, pageNumber, pageSize, includeProductLicenses)) :
                    await CallWpEndpointAsync(async () => await endpoint.GetRepresentativeUsers(representativeId, pageNumber, pageSize));
            
            // Only a null container becomes an empty list; a non-null container's Users is
            // returned as it stands.
            return userContainer != null ? userContainer.Users : new List<WpUser>();
        }

        public async Task<IList<WpUser>> GetRepresentativeUsersFromCachedApiV4Async(Supplier supplier, int representativeId, int pageIndex, int pageSize, string orderBy, string updatedAtMin, bool includeProductLicenses)
        {
            var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);
            // Same zero-based to one-based conversion as the simpler overload; orderBy and
            // updatedAtMin are passed through unchanged.
            var pageNumber = pageIndex + 1;

            var userContainer = includeProductLicenses ?
                    await CallWpEndpointAsync(async () => await endpoint.GetRepresentativeUsers(representativeId, pageNumber, pageSize, orderBy, updatedAtMin, includeProductLicenses)) :
                    await CallWpEndpointAsync(async () => await endpoint.GetRepresentativeUsers(representativeId, pageNumber, pageSize, orderBy, updatedAtMin));

            return userContainer != null ? userContainer.Users : new List<WpUser>();
        }

        public async Task<IList<WpUsersToVisit>> GetRepresentativeUsersToVisitsAsync(Supplier supplier, int userId, DateTime date)
        {
            var endpoint = _restConnectivity.GetRestServiceV3<IWpRestApiRepresentativesV3>(supplier);
            // The single date is wrapped in a one-element array, so this overload makes the same
            // endpoint call as the array overload below.
            var usersToVisitContainer = await CallWpEndpointAsync(async () => await endpoint.GetUsersToVisit(userId, new[] { date }));
            var usersToVisit = usersToVisitContainer == null
                ? new List<WpUsersToVisit>()
                : usersToVisitContainer.UsersToVisit;
            return usersToVisit;
        }

        public async Task<IList<WpUsersToVisit>> GetRepresentativeUsersToVisitsAsync(Supplier supplier, int userId, DateTime[] dates)
        {
            var endpoint = _restConnectivity.GetRestServiceV3<IWpRestApiRepresentativesV3>(supplier);
            // Every date in the array goes into one request; a null container gives an empty list.
            var usersToVisitContainer = await CallWpEndpointAsync(async () => await endpoint.GetUsersToVisit(userId, dates));
            var usersToVisit = usersToVisitContainer == null
                ? new List<WpUsersToVisit>()
                : usersToVisitContainer.UsersToVisit;
            return usersToVisit;
        }

        public async Task<LvJourneyPlanList> GetRepresentativeUsersToVisitsVersion2Async(Supplier supplier, int userId, DateTime[] dates, bool includeJourneyPlans = false, bool includeAdhocJourneyPlans = false, bool includeTaskRules = false, bool includeCustomers = false, bool includeProducts = false, bool includeTrip = false)
        {
            // Unlike the V3 visit lookups, this goes through the root-URL endpoint and returns a
            // journey plan list rather than a flat list of users.
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiRepresentativesV1>(supplier);

            // Product licences are always requested; no parameter of this method can turn them
            // off.
            var includeProductLiceses = true;

            var usersToVisit = await CallWpEndpointAsync(async () => await endpoint.GetCustomersToVisit(userId, dates, includeJourneyPlans, includeAdhocJourneyPlans, includeTaskRules, includeCustomers, includeProducts, includeProductLiceses, includeTrip));

            // A null response becomes an empty LvJourneyPlanList, so callers never get null.
            return usersToVisit ?? new LvJourneyPlanList();
        }

        public async Task<IList<AgeingSummaryModel>> GetAgeingSummariesAsync(Supplier supplier, int userId)
        {
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiRepresentativesV1>(supplier);
            // Fetches every ageing summary for the user; the overload below narrows the request by
            // a summary type string.
            var summaries = await CallWpEndpointAsync(async () => await endpoint.GetAgeingSummaries(userId));

            return summaries ?? new List<AgeingSummaryModel>();
        }

        public async Task<IList<AgeingSummaryModel>> GetAgeingSummaryAsync(Supplier supplier, int userId, string ageingSummaryType)
        {
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiRepresentativesV1>(supplier);
            var summaries =
                await CallWpEndpointAsync(async () => await endpoint.GetAgeingSummary(userId, ageingSummaryType));

            // A null response becomes an empty list, as in the other ageing call.
            return summaries ?? new List<AgeingSummaryModel>();
        }

        public async Task<WpUser> PostUserAsync(Supplier supplier, int userId, WpUserContainer user)
        {
            var endpoint = _restConnectivity.GetRestServiceV3<IWpRestApiCustomersV3>(supplier);
            // The null-conditional returns null when the wrapped call yields no container, instead
            // of throwing.
            return (await CallWpEndpointAsync(async () => await endpoint.PostUser(userId, user)))?.User;
        }

        public async Task<WpUser> GetUserAsync(Supplier supplier, int userId)
        {
            var endpoint = _restConnectivity.GetRestServiceV3<IWpRestApiCustomersV3>(supplier);
            // Looks the user up by numeric id and returns null when no container comes back.
            return (await CallWpEndpointAsync(async () => await endpoint.GetUser(userId)))?.User;
        }

        public async Task<WpUser> GetUserAsync(Supplier supplier, string email, bool isCloudVersion2 = false, bool isLastDocumentNumbersIncluded = false)
        {
            var endpoint = _restConnectivity.GetRestServiceV3<IWpRestApiCustomersV3>(supplier);
            // isLastDocumentNumbersIncluded is sent only when isCloudVersion2 is true. Otherwise
            // the email-only overload is used. The email is also handed to CallWpEndpointAsync as
            // a second argument.
            return (await CallWpEndpointAsync(async () => !isCloudVersion2 ? await endpoint.GetUser(email) : await endpoint.GetUser(email, isLastDocumentNumbersIncluded), email))?.User;
        }

        /// <summary>
        /// Calls the endpoint directly and wraps only the first user found in a WpUserContainer. It
        /// returns null when the response is null or the user list is null or empty.
        /// </summary>
        static async Task<WpUserContainer> GetUserArrayFromApi(string email, IWpRestApiCustomersV3 endpoint)
        {
            var userArray = await endpoint.GetUsersByEmail(email);
            if (userArray == null)
                return null;
            // A null Users list is treated as empty, so the count check below needs no separate
            // null test.
            var users = userArray.Users ?? new List<WpUser>();
            if (users.Count <= 0) return null;
            var user = users[0];
            return new WpUserContainer
            {
                User = user
            };
        }

        public async Task<IList<WpUser>> GetUsersAsync(Supplier supplier, string role)
        {
            var endpoint = _restConnectivity.GetRestServiceV3<IWpRestApiCustomersV3>(supplier);
            var userContainer = await CallWpEndpointAsync(async () => await endpoint.GetUsers(role));
            // Lists users for one role; a null container becomes an empty list.
            return userContainer != null ? userContainer.Users : new List<WpUser>();
        }

        public async Task<WpUser> GetUserFromCachedApiV4Async(Supplier supplier, int userId, bool includeProductLicenses)
        {
            var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

            // As in the other V4 calls, the licence flag is sent only when it is true.
            var userContainer = includeProductLicenses ?
                            await CallWpEndpointAsync(async () => await endpoint.GetUser(userId, includeProductLicenses)) :
                           await CallWpEndpointAsync(async () => await endpoint.GetUser(userId));

            // The V4 endpoint returns a list even for one id, so the first entry is taken. A null
            // container, a null list or an empty list all give null.
            if (userContainer != null && userContainer.Users != null && userContainer.Users.Any())
                return userContainer.Users.First();

            return null;
        }

        public async Task<IList<WpUser>> GetUsersFromCachedApiV4Async(Supplier supplier, IList<int> userIds, bool includeProductLicenses)
        {
            var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

            var userContainer = includeProductLicenses ?
                    await CallWpEndpointAsync(async () => await endpoint.GetUsers(userIds, includeProductLicenses)) :
                   await CallWpEndpointAsync(async () => await endpoint.GetUsers(userIds));

            // Unlike the role-based overload, this one returns null rather than an empty list when
            // no users come back, so callers must check for null.
            if (userContainer != null && userContainer.Users != null && userContainer.Users.Any())
                return userContainer.Users;

            return null;
        }

        public async Task<WpUserContainer> PostNewUserAsync(Supplier supplier, WpUserContainer user)
        {
            var endpoint = _restConnectivity.GetRestServiceV3<IWpRestApiCustomersV3>(supplier);
            // Returns the whole container from the create call rather than just the User inside
            // it.
            return await CallWpEndpointAsync(async () => await endpoint.PostNewUser(user));
        }

        public WpUserContainer PostNewUserViaHttpClient(Supplier supplier, WpUserContainer user)
        {
            // A synchronous alternative to PostNewUserAsync. It posts to a customers URL built
            // over https from supplier.Hostname through RestConnectivityService, without using a
            // typed endpoint or CallWpEndpointAsync.
            var response = RestConnectivityService.InvokeSupplierUrlViaHttpClient<WpUserContainer>(
                $"https://{supplier.Hostname}/wc-api/v3/customers", supplier, HttpMethod.Post, user);
            return response;
        }

        public async Task<IList<WpUser>> GetUsersFromCachedApiV4Async(Supplier supplier, IList<string> roles, bool includeProductLicenses)
        {
            var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

            var userContainer = includeProductLicenses ?
                    await CallWpEndpointAsync(async () => await endpoint.GetUsers(roles, includeProductLicenses)) :
                    await CallWpEndpointAsync(async () => await endpoint.GetUsers(roles));
            // The roles overload returns an empty list when the container is null.
            return userContainer != null ? userContainer.Users : new List<WpUser>();
        }

        public async Task<IList<WpUser>> GetUsersFromCachedApiV4WithSearchAsync(Supplier supplier, int representativeId, string search, int limit, bool includeProductLicenses, IList<string> roles)
        {
            var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

            // The endpoint is awaited directly here, not through CallWpEndpointAsync, so that
            // wrapper's handling does not apply to this search.
            var userContainer = includeProductLicenses ?
                    await endpoint.GetUsersWithSearch(roles, representativeId, limit, search, includeProductLicenses) :
                    await endpoint.GetUsersWithSearch(roles, representativeId, limit, search);
            return userContainer != null ? userContainer.Users : new List<WpUser>();
        }

        public async Task<IList<WpUser>> GetUsersFromCachedApiV4WithSearchAsync(Supplier supplier, string search, int limit, bool includeProductLicenses, IList<string> roles)
        {
            var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

            // Same direct call as the representative-scoped search, but without a representative
            // id, so the search is limited only by roles, limit and search text.
            var userContainer = includeProductLicenses ?
                    await endpoint.GetUsersWithSearch(roles, limit, search, includeProductLicenses) :
                    await endpoint.GetUsersWithSearch(roles, limit, search);
            return userContainer != null ? userContainer.Users : new List<WpUser>();
        }

        public async Task<IList<WpPriceBookItem>> GetPriceBookFromCachedApiAsync(Supplier supplier)
        {
            var endpoint = _restConnectivity.GetRestServiceCachedApi<IWpRestApiCachedApi>(supplier);

            // The supplier's WpConsumerSecret is passed as an argument to the gzip price book
            // call, and the raw HTTP response is kept so its body can be read as a stream.
            var response = await CallWpEndpointAsync(async () => await endpoint.GetGzipPriceBook(supplier.WpConsumerSecret));
            var content = await response.Content.ReadAsStreamAsync();
            // The compressed stream is decompressed and deserialized in one step by _gzip; a null
            // result becomes an empty list.
            return _gzip.UnzipAndDeserialize<IList<WpPriceBookItem>>(content) ?? new List<WpPriceBookItem>();
        }

        public async Task<IList<WpPriceHistoryItem>> GetPriceHistoryAsync(Supplier supplier, string debtorCode, DateTime fromDate)
        {
            // Date drops the time of day, so the start is sent as midnight of fromDate and any
            // hours or minutes the caller passed do not narrow the range.
            var fromDateTime = fromDate.Date;

            // Obtain the end point to access the rest service
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiDocumentsV1>(supplier);
            var report =
                await CallWpEndpointAsync(
                    async () => await endpoint.GetPriceHistory(debtorCode, fromDateTime.ToIso8601Format()));
            return report ?? new List<WpPriceHistoryItem>();
        }

        public async Task<IList<WpPriceHistoryItem>> GetPriceHistoryAsync(Supplier supplier, string debtorCode, DateTime fromDate, DateTime toDate)
        {
            var fromDateTime = fromDate.Date;
            // Both bounds are cut to midnight the same way, so a toDate of 17:30 on a given day is
            // sent as the start of that day.
            var toDateTime = toDate.Date;

            // Obtain the end point to access the rest service
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiDocumentsV1>(supplier);
            var report =
                await CallWpEndpointAsync(
                    async () => await endpoint.GetPriceHistory(debtorCode, fromDateTime.ToIso8601Format(), toDateTime.ToIso8601Format()));
            return report ?? new List<WpPriceHistoryItem>();
        }

        public async Task<IList<WpPriceHistoryItem>> GetPriceHistoryByUntransferredSerialNumberAsync(Supplier supplier, string untransferredSerialNumber, string documentType)
        {
            // Obtain the end point to access the rest service
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiDocumentsV1>(supplier);
            // The untransferred serial number and document type go to the endpoint unchanged, and
            // a null report becomes an empty list.
            var report =
                await CallWpEndpointAsync(
                    async () => await endpoint.GetPriceHistoryByUntransferredSerialNumber(untransferredSerialNumber, documentType));
            return report ?? new List<WpPriceHistoryItem>();
        }

    }
}
