/*
 * Wraps remote calls to each supplier's REST API, plus an Azure configuration endpoint, for
 * coupons, stamp programs, tier changes, sub-users, device IDs, product licenses and trips. Most
 * methods ask _restConnectivity for a typed Refit client bound to the supplier's versioned or root
 * URL and forward their arguments to it. Others build an https URL from supplier.Hostname and call
 * RestConnectivityService directly, which hands back the result rather than a task. Only calls
 * wrapped in CallWpEndpointAsync check offline mode first and turn Refit ApiException into the
 * connectivity layer's own exception; the rest let ApiException propagate. Mock journey-plan data
 * is fetched with a plain HttpClient and deserialized with Newtonsoft.Json.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.Azure;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Endpoint;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Containers;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.SharedLibrary.Models.Exceptions;
using Newtonsoft.Json;
using Refit;
using System.IO;
using Supplier = global::Alvevo.Arclight.Base.Core.Models.Alvevo.Supplier;

namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class FetchService : IFetchService
    {
        public async Task<IList<WpSyncerRun>> GetSyncerRunsAsync(Supplier supplier, DateTime startTime, DateTime? endTime = null)
        {
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiSyncerRunsV1>(supplier);
            // Both times are sent as ISO 8601 strings. A null endTime stays null. Routing through
            // CallWpEndpointAsync means offline mode throws before any request is made.
            var result = await CallWpEndpointAsync(async () => await endpoint.GetSyncerRuns(startTime.ToIso8601Format(), endTime?.ToIso8601Format()));

            // A null response becomes an empty list, so callers can enumerate the result without a
            // null check.
            return result ?? new List<WpSyncerRun>();
        }

        public async Task<string> GetAzureConfigurationAsync(string configurationKey)
        {
            var endpoint = _restConnectivity.GetRestServiceAzure<IRestApiAzure>();
            var result = await endpoint.GetConfiguration(configurationKey);

            // Strips only leading and trailing double quotes, so a body of "abc" in quotes yields
            // abc. Quotes inside the value are kept.
            return result.Trim('\"');
        }

        public async Task<string> PostGeneratePaymentLinkAsync(Supplier supplier, int selectedUser, WpGeneratePaymentLinkContainer payment)
        {
            var endpoint = _restConnectivity.GetRestServiceV3<IWpRestApiCustomersV3>(supplier);
            var result = await CallWpEndpointAsync(async () => await endpoint.PostGeneratePaymentLink(selectedUser, payment));

            // Yields null when the endpoint returns no body. Otherwise it yields the Url of the
            // response.
            return result?.Url;
        }

        public async Task<WpMedia> UploadMedia(Supplier supplier, string filename, Stream stream)
        {
            var endpoint = _restConnectivity.GetRestServiceV2<IWpRestApiMediaV2>(supplier);
            // Names that end in "pdf" in any case are kept as they are, and all others get ".jpg"
            // appended. So "receipt" becomes "receipt.jpg", "photo.png" becomes "photo.png.jpg",
            // and "scan.PDF" is unchanged. The content type passed to StreamPart is null.
            return await CallWpEndpointAsync(async() => await endpoint.UploadImage(new StreamPart(stream, filename.EndsWith("pdf", StringComparison.OrdinalIgnoreCase) ? filename : filename + ".jpg", null)));
            
        }

        /// <summary>
        /// Shared guard for calls that must respect the session's offline flag and report server
        /// errors as the connectivity layer's exception type.
        /// </summary>
        private async Task<T> CallWpEndpointAsync<T>(Func<Task<T>> func, string additionalMessage = null)
        {
            // Checked before func is invoked, so no network traffic happens in offline mode.
            if (_session.IsOfflineMode)
            {
                throw new OfflineModeException("Offline mode is turned on.");
            }

            try
            {
                return await func();
            }
            catch (ApiException ex)
            {
                // Only ApiException is converted, with additionalMessage passed along. Any other
                // exception type propagates unchanged.
                var wpException = _restConnectivity.GetWpException(ex, additionalMessage);
                throw wpException;
            }
        }

        #region consumer

        public async Task PostMinimumStockHoldingsAsync(Supplier supplier, int userId, IList<WpMinimumStockHoldingItem> items)
        {
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiProductTradeAgreements>(supplier);
            // Not wrapped in CallWpEndpointAsync, so offline mode is not checked here and a Refit
            // ApiException reaches the caller as is.
            await endpoint.PostMinimumStockHoldingsAsync(userId, items);
        }
        
        public async Task<IList<ConsumerCouponItem>> GetRedeemableCouponList(Supplier supplier, WpUser customer)
        {
            // A null customer is sent as id 0 rather than failing locally. The other coupon
            // lookups below use the same pattern.
            var customerId = customer?.Id ?? 0;
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiCouponsV1>(supplier);
            return await endpoint.GetRedeemableCoupons(customerId);
        }
        
        public async Task<List<ConsumerRedeemedCouponItem>> GetRedeemedCouponListByCustomer(Supplier supplier, WpUser account, int pageSize)
        {
            var customerId = account?.Id ?? 0;
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiCouponsV1>(supplier);
            return await endpoint.GetRedeemedCouponsByAccountId(customerId, pageSize);
        }

        public async Task<List<ConsumerRedeemedCouponItem>> GetRedeemedCouponListByCustomerAndCouponAsync(Supplier supplier, WpUser account, ConsumerCouponItem coupon, int pageSize)
        {
            var customerId = account?.Id ?? 0;
            // A null account or coupon falls back to id 0 before the request is built.
            var couponId = coupon?.Id ?? 0;
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiCouponsV1>(supplier);
            return await endpoint.GetRedeemedCouponsByAccountIdAndCouponId(customerId, couponId, pageSize);
        }

        public async Task<List<ConsumerRedeemedCouponItem>> GetRedeemedCouponListByFulfillerIdAsync(Supplier supplier, int fulfillerId, int pageSize)
        {
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiCouponsV1>(supplier);
            // Unlike the other redeemed-coupon lookups, this one replaces a null response with an
            // empty list.
            return await endpoint.GetRedeemedCouponsByFulfillerId(fulfillerId, pageSize) ?? new List<ConsumerRedeemedCouponItem>();
        }

        public async Task<RedeemCouponResponse> RedeemCouponAsync(Supplier supplier, int couponId, int customerId)
        {
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiCouponsV1>(supplier);
            return await endpoint.RedeemCoupon(couponId, customerId);
        }

        public async Task<UseCouponResponse> UseCouponAsync(Supplier supplier, int customerId, int fulfillerId, int couponLogId)
        {
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiCouponsV1>(supplier);
            return await endpoint.UseCoupon(customerId, fulfillerId, couponLogId);
        }

        public async Task<WpConsumerParticipatedStamp> GetConsumerParticipatedStamp(Supplier supplier, WpStampProgram stamp, WpUser user)
        {
            // supplier is dereferenced directly, so it must be non-null. A null stamp or user
            // becomes 0 in the path.
            var hostname = supplier.Hostname;
            var stampId = stamp?.Id ?? 0;
            var accountId = user?.Id ?? 0;
            var restEndpoint = $"https://{hostname}/stamp_programs/{stampId}/account/{accountId}";
            // The path is built manually, for example stamp 5 and account 12 give
            // /stamp_programs/5/account/12 on the supplier host.
            var resultContainer = RestConnectivityService.InvokeSupplierUrlViaHttpClient<WpConsumerParticipatedStampContainer>(restEndpoint, supplier, HttpMethod.Get);
            // Returns the inner Data, or null when the container itself is null.
            return resultContainer?.Data;
        }
        
        public async Task<WpStampProgramsContainer> GetStampPrograms(Supplier supplier, int customerId, int pageSize)
        {
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiCouponsV1>(supplier);
            // Only pageSize reaches the endpoint.
            return await endpoint.GetStampPrograms(pageSize);
        }

        public async Task<WpStampProgramContainer> GetStampProgramByIdAndAccountId(Supplier supplier, int stampId, int accountId)
        {
            // A null supplier yields an empty hostname instead of an exception here.
            var hostname = supplier?.Hostname ?? string.Empty;
            var restEndpoint = $"https://{hostname}/stamp_programs/{stampId}?account_id={accountId}";

            return RestConnectivityService.InvokeSupplierUrlViaHttpClient<WpStampProgramContainer>(restEndpoint, supplier, HttpMethod.Get);
        }

        public async Task<bool> IsPhoneRegistered(Supplier supplier, string phone)
        {
            var hostname = supplier?.Hostname ?? string.Empty;
            // Looks up users linked to the phone number across all suppliers through the Azure
            // service. A null list becomes empty.
            var resultList = await _azureService.GetLinkedDetailedWcUsersByPhoneViaHttpClientAsync(phone) ?? new List<DetailedWcUser>();
            var safeList = resultList.Where(i => i != null).ToList();
            // Entries with no supplier compare as an empty hostname. The comparison ignores case,
            // so "ABC" matches "abc".
            var matchedSupplier = safeList.Where(i => (i.Supplier?.Hostname ?? string.Empty).Equals(hostname, StringComparison.OrdinalIgnoreCase));

            return matchedSupplier.Any();
        }

        public async Task<bool> PostChangeTier(Supplier supplier, WpUser updated, NorroVoEnum oldValue, NorroVoEnum newValue, List<WpAttachment> attachments, WpSupportingInformation supportingInformation, string status)
        {
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiCouponsV1>(supplier);
            var accountId = updated?.Id ?? 0;
            // Id 0 and type "tier_change" describe a new request. Both value fields start empty
            // and are filled from the enums on the next two lines.
            var payload = new WpConsumerChangeTier
            {
                Attachments = attachments,
                Id = 0,
                Type = "tier_change",
                NewValue = string.Empty,
                Originalvalue = string.Empty,
                RequestedFor = accountId,
                SupportingInformation = supportingInformation,
                Status = status,
            };
            // These run after the initializer, so they overwrite the empty placeholders with the
            // enum-derived values.
            payload.SetOriginalvalue(oldValue);
            payload.SetNewvalue(newValue);

            var result = await endpoint.CreateTierChange(payload);
            // Reuses the status parameter to hold the response status. The reassignment does not
            // reach the caller, since the string is passed by value.
            status = (result?.Status ?? string.Empty).Trim();

            // Only a trimmed status equal to "success", ignoring case, counts as success, so "
            // Success " returns true. A null result or a missing status returns false.
            return status.Equals("success", StringComparison.OrdinalIgnoreCase);
        }

        public async Task<List<WpConsumerChangeTier>> GetTierChangeListing(Supplier supplier, WpUser user)
        {
            var hostname = supplier.Hostname;
            // Both supplier and user are dereferenced, so both must be non-null.
            var restEndpoint = $"https://{hostname}/workflow/tier_change/account/{user.Id}";
            var result = RestConnectivityService.InvokeSupplierUrlViaHttpClient<List<WpConsumerChangeTier>>(restEndpoint, supplier, HttpMethod.Get);

            return result;
        }

        public async Task<WpConsumerParticipatedStampsContainer> GetConsumerParticipatedStamp(Supplier supplier, WpUser user)
        {
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiCouponsV1>(supplier);
            // Overload that returns every stamp program the user takes part in, instead of one
            // program.
            return await endpoint.GetParticipatedStampPrograms(user.Id);
        }

        public async Task<WpStampProgramLog> ParticipateStampAsync(Supplier supplier, WpUser user, WpStampProgram stamp)
        {
            WpStampProgramLog result = null;
            try
            {
                var endpoint = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiCouponsV1>(supplier);
                var accountId = user.Id;
                var stampId = stamp.Id;
                result = await endpoint.PostParticipateStamp(stampId, accountId);
            }
            catch (ApiException ex)
            {
                // When the server rejects the call, its error body is deserialized into a log
                // object and returned instead of throwing. Non-Refit exceptions still propagate.
                result = UiUtils.Deserialize<WpStampProgramLog>(ex.Content);
            }

            return result;
        }

        public WpPointConfiguration GetConsumerPointConguration(Supplier supplier, WpUser wpUser)
        {
            try
            {
                var customerId = wpUser?.Id;
                // A null user or id returns an empty configuration without making any request.
                if (customerId == null)
                {
                    return new WpPointConfiguration();
                }
                
                // The WooCommerce v1 point-config path is built from the supplier host and the
                // customer id.
                string responseData = $"https://{supplier.Hostname}/wp-json/wc/v1/customers/{customerId}/point-config";

                return RestConnectivityService
                    .InvokeSupplierUrlViaHttpClient<WpPointConfiguration>(responseData, supplier, HttpMethod.Get);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<bool> SendVerificationSms(Supplier supplier, WpUser user)
        {
            var hostname = supplier.Hostname;
            var userId = user.Id;
            // Asks the supplier host to resend the account's verification SMS with a GET request.
            var endpoint = $"https://{hostname}/accounts/{userId}/resend_verification_sms";
            var sms = RestConnectivityService.GetResponse(endpoint, supplier, HttpMethod.Get);

            return true;
        }

        #endregion

        #region web and retailer

        public async Task<WpUsersContainer> GetCustomersByPhoneAndRole(Supplier supplier, string normalizedPhoneNumber, string role = null)
        {
            // URL-encodes the phone number before it goes into the query string.
            // HttpUtility.UrlEncode turns '+' into %2b and a space into '+'.
            normalizedPhoneNumber = HttpUtility.UrlEncode(normalizedPhoneNumber);
            var hostname = supplier.Hostname;
            // The role filter is fixed to all in the query.
            var restEndpoint = $"https://{hostname}/wc-api/v3/customers?filter[role]=all&phone={normalizedPhoneNumber}";

            return RestConnectivityService.InvokeSupplierUrlViaHttpClient<WpUsersContainer>(restEndpoint, supplier, HttpMethod.Get);
        }

        public async Task<WpSubUserContainer> GetSubUsersAsync(Supplier supplier, WpUser account, int page, int limit)
        {
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiSubretailerV1>(supplier);
            // A null account sends id 0. The page and limit values pass through unchanged.
            var accountId = account?.Id ?? 0;
            return await endpoint.GetSubUsers(accountId, page, limit);
        }

        public async Task<WpSubUser> InsertSubUserAsync(Supplier supplier, WpUser parent, WpSubUser inserted)
        {
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiSubretailerV1>(supplier);
            var parentId = parent?.Id ?? 0;
            var payload = inserted;
            // The inserted object is posted as the request body under the parent id, which is 0
            // when parent is null.
            return await endpoint.InsertSubUser(parentId, payload);
        }

        public async Task<WpSubUser> UpdateSubUserAsync(Supplier supplier, WpUser parent, WpSubUser updated)
        {
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiSubretailerV1>(supplier);
            var parentId = parent?.Id ?? 0;
            // The sub-user's own id goes into the path, and the same object is the body.
            var subUserId = updated?.Id ?? 0;
            var payload = updated;
            return await endpoint.UpdateSubUser(parentId, subUserId, payload);
        }

        public bool DeleteSubUser(Supplier supplier, WpUser account, WpSubUser retailer)
        {
            var hostname = supplier.Hostname;
            var accountId = account?.Id ?? 0;
            var retailerId = retailer?.Id ?? 0;
            // Sends an HTTP DELETE to the account's user path. Null account or retailer become 0.
            var url = $"https://{hostname}/accounts/{accountId}/users/{retailerId}";
            var result = RestConnectivityService.GetResponse(url, supplier, HttpMethod.Delete);
            return true;
        }

        #endregion

        #region retailer

        public async Task<WpUserContainer> UpdateUserDeviceIdAsync(Supplier supplier, WpUser updated)
        {
            try
            {
                var deviceId = updated.DeviceId;
                var customerId = updated.Id;
                var endpoint = _restConnectivity.GetRestServiceV3<IWpRestApiCustomersV3>(supplier);
                // The device id is nested inside user metas, which sit inside a customer container
                // alongside the email.
                var payload = new UpdateDeviceContainer(new UpdateDeviceCustomerContainer(new UpdateDeviceUserMetas(deviceId), updated.Email));

                return await endpoint.PostUpdateDeviceId(customerId, payload);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public WpUser GetUserByIdViaHttpClient(Supplier supplier, int userId)
        {
            var hostname = supplier.Hostname;
            // Looks the user up by id on the back-office customers endpoint, which returns a list
            // container.
            var result = RestConnectivityService.InvokeSupplierUrlViaHttpClient<WpUsersContainer>(
                $"https://{hostname}/wp-json/wc/v1/bo/customers?id={userId}", supplier, HttpMethod.Get);

            if (result == null)
            {
                return null;
            }

            // A container whose IsUserExist is false is treated the same as no response and yields
            // null.
            if (!result.IsUserExist)
            {
                return null;
            }

            return result.Users[0];
        }

        #endregion
        
        #region Journey Plan Mock Data

        public async Task<LvJourneyPlanList> FetchJourneyPlanMockData()
        {
            // URL and API key come from instance fields. A null deserialization result is replaced
            // with an empty list.
            return await GetDeserializeApiResponseAsync<LvJourneyPlanList>(_journeyPlanMockDataUrl, _journeyPlanMockDataApiKey) ?? new LvJourneyPlanList();
        }
        
        public async Task<LvJourneyPlanList> FetchCustomerToVisitTripMockData()
        {
            return await GetDeserializeApiResponseAsync<LvJourneyPlanList>(_customerToVisitTripMockUrl, string.Empty) ?? new LvJourneyPlanList();
        }

        #endregion
        
        #region Product License

        public async Task<IList<ProductLicenseTypeModel>> GetProductLicenseTypeAsync(Supplier supplier)
        {
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiProductsV1>(supplier);
            var result = await CallWpEndpointAsync(()=> endpoint.GetProductLicenseTypes());
            return result ?? new List<ProductLicenseTypeModel>();
        }

        public async Task<ProductLicenseModel> PostCreateProductLicenseAsync(Supplier supplier, ProductLicenseModel productLicense)
        {
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiProductsV1>(supplier);
            return await CallWpEndpointAsync(()=> endpoint.PostProductLicense(productLicense));
        }

        public async Task<ProductLicenseModel> PostUpdateProductLicenseAsync(Supplier supplier, int productLicenseId, ProductLicenseModel productLicense)
        {
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiProductsV1>(supplier);
            return await CallWpEndpointAsync(()=> endpoint.UpdateProductLicense(productLicense, productLicenseId));
        }
        
        public async Task<ProductLicenseModel> DeleteProductLicenseAsync(Supplier supplier, int productLicenseId)
        {
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiProductsV1>(supplier);
            return await CallWpEndpointAsync(()=> endpoint.DeleteProductLicense(productLicenseId));
        }

        #endregion

        #region Journey Plan Mock Data

        private static async Task<T> GetDeserializeApiResponseAsync<T>(string url, string apiKey) where T : class
        {
            // JsonConvert returns null for an empty or literal "null" body. That is why the
            // callers fall back with ??.
            return  JsonConvert.DeserializeObject<T>(await GetApiResponseAsync(url, apiKey));
        }

        private static async Task<string> GetApiResponseAsync(string url, string apiKey)
        {
            // Creates a fresh client per call. BaseAddress and the GET target are the same URL.
            var client = new HttpClient();
            client.BaseAddress = new Uri(url);
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // The key is sent in the x-api-key header together with an Accept header of
            // application/json.
            client.DefaultRequestHeaders.Add("x-api-key", apiKey);
            HttpResponseMessage response = await client.GetAsync(url);
            // The body is read without checking the status code, so a non-success response body is
            // passed on for deserialization.
            var content = await response.Content.ReadAsStringAsync();
            var newTrip = JsonConvert.DeserializeObject<LvJourneyPlanList>(content);
            return content;
        }

        private IList<WpTask> GetWpTasksFromLvTasks(IList<LvTask> lvTasks)
        {
            var result = new List<WpTask>();

            // Keeps the input order. A null lvTasks throws from the foreach.
            foreach (var lvTask in lvTasks)
            {
                result.Add(ToWpTask(lvTask));
            }

            return result;
        }

        private WpTask ToWpTask(LvTask lvTask)
        {
            // Copies fields one for one, except that CustomerId maps to CustomerUserId.
            return  new WpTask
            {
                Id = lvTask.Id,
                TaskType = lvTask.TaskType,
                CustomerUserId = lvTask.CustomerId,
                RepresentativeId = lvTask.RepresentativeId,
                Timestamp = lvTask.Timestamp,
                TimestampScheduled = lvTask.TimestampScheduled,
                DeviceId = lvTask.DeviceId,
            };
        }

        #endregion

        #region Trip

        public async Task<IList<LvTrip>> GetTrips(Supplier supplier)
        {
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<ILvRestApiTripsV1>(supplier);
            // Returns every trip the endpoint lists for the supplier, with no filter.
            return await endpoint.GetTrips();
        }

        public async Task<IList<LvTrip>> GetTrips(Supplier supplier, int representativeId, int limit)
        {
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<ILvRestApiTripsV1>(supplier);
            // Narrows the trips to one representative and caps the count at limit.
            return await endpoint.GetTrips(representativeId, limit);
        }

        public async Task<LvTrip> GetTrip(Supplier supplier, int tripId)
        {
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<ILvRestApiTripsV1>(supplier);
            return await endpoint.GetTrip(tripId);
        }

        public async Task<LvTrip> PostTrip(Supplier supplier, LvTrip trip)
        {
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<ILvRestApiTripsV1>(supplier);
            return await endpoint.PostTrip(trip);
        }

        public async Task<LvTrip> PostTripById(Supplier supplier, LvTrip trip)
        {
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<ILvRestApiTripsV1>(supplier);
            // trip.Id selects the resource path, and the whole trip is the body, so trip must be
            // non-null.
            return await endpoint.PostTripById(trip, trip.Id);
        }

        #endregion
    }
}
