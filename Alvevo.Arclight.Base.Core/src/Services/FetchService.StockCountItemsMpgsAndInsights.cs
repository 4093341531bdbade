/*
 * Wraps several remote REST services behind async methods of one partial service class: stock
 * count events and items, order prompt history, customer tokens, native insights charts and KPIs,
 * posts, branches, order notes, loyalty points, and Mastercard payment gateway (MPGS) calls. Most
 * methods ask _restConnectivity for a typed Refit endpoint built from the supplier, run the
 * request through CallWpEndpointAsync, and replace a null list result with an empty one so callers
 * can enumerate without null checks. The MPGS methods instead build a client from the URL, secret
 * and merchant id passed in on each call. The paged post overloads keep requesting pages until
 * they pass the total-pages count read from each response header.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Endpoint;
using Alvevo.Arclight.Base.Core.Models.NativeInsights;
using Alvevo.Arclight.Base.Core.Models.NativeInsightsV2;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Containers;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Check3ds;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Mastercard;
using Newtonsoft.Json;
using Refit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class FetchService : IFetchService
    {
        /// <summary>
        /// Sends the items for the given event and returns what the endpoint sends back; a null
        /// result becomes an empty list.
        /// </summary>
        public async Task<IList<WpStockCountEventItem>> PostStockCountEventItemsAsync(Supplier supplier, IList<WpStockCountEventItem> stockCountEventItems, int eventId)
        {
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiStockCountV1>(supplier);

            var response = await CallWpEndpointAsync(async () =>
            {
                return await endpoint.PostStockCountEventItems(stockCountEventItems, eventId);
            });

            if (response == null)
                response = new List<WpStockCountEventItem>();

            return response;
        }

        /// <summary>
        /// Reads the items of one event, with the same null-to-empty handling as the post call.
        /// </summary>
        public async Task<IList<WpStockCountEventItem>> GetStockCountEventItemsAsync(Supplier supplier, int eventId)
        {
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiStockCountV1>(supplier);

            var response = await CallWpEndpointAsync(async () =>
            {
                return await endpoint.GetStockCountEventItems(eventId);
            });

            if (response == null)
                response = new List<WpStockCountEventItem>();

            return response;
        }

        /// <summary>
        /// Lists every stock count event the supplier's endpoint returns; an empty list stands in
        /// for a null result.
        /// </summary>
        public async Task<IList<WpStockCountEvent>> GetStockCountEventsAsync(Supplier supplier)
        {
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiStockCountV1>(supplier);

            var response = await CallWpEndpointAsync(async () =>
            {
                return await endpoint.GetStockCountEvents();
            });

            if (response == null)
                response = new List<WpStockCountEvent>();

            return response;
        }

        /// <summary>
        /// Overload filtered by branch; it handles null the same way as the unfiltered one.
        /// </summary>
        public async Task<IList<WpStockCountEvent>> GetStockCountEventsAsync(Supplier supplier, int branchId)
        {
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiStockCountV1>(supplier);

            var response = await CallWpEndpointAsync(async () =>
            {
                return await endpoint.GetStockCountEvents(branchId);
            });

            if (response == null)
                response = new List<WpStockCountEvent>();

            return response;
        }

        /// <summary>
        /// count and branchId go to the endpoint unchanged, and the result is an empty list when
        /// the call yields null.
        /// </summary>
        public async Task<IList<WpOrderPromptHistory>> GetOrderPromptHistoryAsync(Supplier supplier, int count, int branchId)
        {
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiStockCountV1>(supplier);

            var response = await CallWpEndpointAsync(async () =>
            {
                return await endpoint.GetOrderPromptHistory(count, branchId);
            });

            if (response == null)
                response = new List<WpOrderPromptHistory>();

            return response;
        }

        /// <summary>
        /// Builds a new MPGS client on every call, and this class caches none. The API key is the
        /// merchant id prefixed with "merchant.", so merchantId "ABC" gives "merchant.ABC", paired
        /// with the given secret.
        /// </summary>
        private IRestApiMpgs GetMpgsService(string url, string secret, string merchantId)
        {
            var restApiKey = "merchant." + merchantId;

            return _restConnectivity.GetRestServiceMpgs<IRestApiMpgs>(url, restApiKey, secret);
        }

        /// <summary>
        /// The same merchantId is used for the client credentials and passed again as an argument
        /// to the request.
        /// </summary>
        public async Task<MastercardGetSessionResponse> GetMpgsSessionAsync(string url, string secret, string merchantId, string apiVersion)
        {
            return await GetMpgsService(url, secret, merchantId).GetMpgsSessionAsync(merchantId, apiVersion);
        }
        
        public async Task<MastercardTokenResponse> GetMpgsTokenAsync(string url, string secret, string merchantId, string apiVersion, MastercardTokenPayload payload)
        {
            return await GetMpgsService(url, secret, merchantId).GetMpgsTokenAsync(payload, merchantId, apiVersion);
        }
        
        /// <summary>
        /// secureId and apiVersion are forwarded unchanged; no exception is caught here, so client
        /// failures reach the caller, unlike in GetAuthorizationUsingTokenId.
        /// </summary>
        public async Task<MastercardResponse> Get3dsEnrollmentCheckResultAsync(string url, string secret, string merchantId, string secureId, string apiVersion, Check3dsPayload payload)
        {
            return await GetMpgsService(url, secret, merchantId).Get3dsEnrollmentCheckResultAsync(payload, merchantId, secureId, apiVersion);
        }

        /// <summary>
        /// Sends the ACS result payload for the given secureId; as with the enrollment check,
        /// exceptions propagate to the caller.
        /// </summary>
        public async Task<MastercardResponse> ProcessAcsResult(string url, string secret, string merchantId, string secureId, string apiVersion, Check3dsProcessACSResultPayload payload)
        {
            return await GetMpgsService(url, secret, merchantId).ProcessAcsResult(payload, merchantId, secureId, apiVersion);
        }
        
        /// <summary>
        /// Reduces the outcome to a bool and discards any response body. Only a Refit ApiException,
        /// which Refit raises for non-success status codes, maps to false; other exceptions, such
        /// as network failures, still propagate.
        /// </summary>
        public async Task<bool> GetAuthorizationUsingTokenId(string url, string secret, string merchantId, string orderId, string transactionId, string apiVersion, Check3dsAuthorizePayload payload)
        {
            try
            {
                await GetMpgsService(url, secret, merchantId).GetAuthorizationUsingTokenId(payload, merchantId, orderId, transactionId, apiVersion);
                return true;
            }
            catch (ApiException)
            {
                return false;
            }
        }

        /// <summary>
        /// Posts an empty container to the V3 customers endpoint with the supplier's consumer key.
        /// It then takes the token out of the returned URL through ExtractToken, so any failure
        /// yields an empty string, not null.
        /// </summary>
        public async Task<string> GetTokenBasedOnCustomerIdAsync(Supplier supplier, int customerId)
        {
            var endpoint = _restConnectivity.GetRestServiceV3<IWpRestApiCustomersV3>(supplier);

            var container = await CallWpEndpointAsync(async () =>
            {
                return await endpoint.GetUserToken(customerId, supplier.WpConsumerKey, new WpEmptyPostContainer());
            });

            return ExtractToken(container);
        }
        
        /// <summary>
        /// Runs the same token flow as GetTokenBasedOnCustomerIdAsync against a fixed test-site
        /// endpoint. It uses the class's test-site key and secret and a fixed user id, and no
        /// supplier is involved.
        /// </summary>
        public async Task<string> GetTokenFromTestSiteAsync()
        {
            var TEST_USER_ID = 4435;
            
            var endpoint = _restConnectivity.GetRestService<IWpRestApiCustomersV3>("https://test-site.example/wc-api/v3", TestSiteConsumerKey, TestSiteConsumerSecret);

            var container = await CallWpEndpointAsync(async () =>
            {
                return await endpoint.GetUserToken(TEST_USER_ID, TestSiteConsumerKey, new WpEmptyPostContainer());
            });

            return ExtractToken(container);
        }

        /// <summary>
        /// Returns an empty string for a null container, an empty URL, or a URL without the
        /// "client_token=" marker.
        /// </summary>
        private string ExtractToken(WpUserTokenContainer container)
        {
            if (container == null || container.ClientTokenUrl.IsNullOrEmpty())
            {
                return string.Empty;
            }

            // Split cuts at every occurrence, so temp[1] is the text between the first marker and
            // any second one. Anything after the token is kept: "a?client_token=abc&b=1" gives
            // "abc&b=1".
            var temp = container.ClientTokenUrl.Split("client_token=");
            var token = temp.Length > 1 ? temp[1] : string.Empty;

            return token;
        }

        /// <summary>
        /// Makes two sequential calls, month first and then quarter, and both are either sales or
        /// collection trends. Any chartType other than the exact, case-sensitive "sales" selects
        /// collection trends. The dateTime argument is not used in this method.
        /// </summary>
        public async Task<NativeInsightsChart> GetNativeInsightsChartAsync(Supplier supplier, WpUser user, DateTime dateTime, string chartType)
        {
            var endpoint = _restConnectivity.GetRestService<INativeInsightsRestApi>(NativeInsightsPortalUrl, supplier.WpConsumerKey, supplier.WpConsumerSecret);

            var userId = user.Id;
            var subdomain = supplier.Subdomain;
            var consumerKey = supplier.WpConsumerKey;
            var consumerSecret = supplier.WpConsumerSecret;

            NativeInsightsChartData monthContainer;
            if (chartType == "sales")
            {
                monthContainer = await CallWpEndpointAsync(async () =>
                {
                    return await endpoint.GetNativeInsightsSalesTrend(userId, "month", subdomain, consumerKey, consumerSecret);
                });
            }
            else
            {
                monthContainer = await CallWpEndpointAsync(async () =>
                {
                    return await endpoint.GetNativeInsightsCollectionTrend(userId, "month", subdomain, consumerKey, consumerSecret);
                });
            }


            NativeInsightsChartData quarterContainer;
            if (chartType == "sales")
            {
                quarterContainer = await CallWpEndpointAsync(async () =>
                {
                    return await endpoint.GetNativeInsightsSalesTrend(userId, "quarter", subdomain, consumerKey, consumerSecret);
                });
            }
            else
            {
                quarterContainer = await CallWpEndpointAsync(async () =>
                {
                    return await endpoint.GetNativeInsightsCollectionTrend(userId, "quarter", subdomain, consumerKey, consumerSecret);
                });
            }

            // The order is fixed: the month data is at index 0 and the quarter data at index 1.
            // Neither result is checked for null before it is added.
            var insightsContainersList = new List<NativeInsightsChartData>() { monthContainer, quarterContainer };

            var nativeInsightsSales = new NativeInsightsChart(user.Id, supplier.Subdomain)
            {
                NativeInsightsChartType = chartType,
                NativeInsightsCharts = insightsContainersList,
            };

            return nativeInsightsSales;
        }

        /// <summary>
        /// Only the month and year of dateTime are sent, so any day or time within the same month
        /// gives the same request. A null container becomes an empty list; otherwise its Items are
        /// copied into a new list.
        /// </summary>
        public async Task<IList<NativeInsightsTopCustomerProductItem>> GetNativeInsightsTopCustomersAsync(Supplier supplier, WpUser user, DateTime dateTime)
        {
            var userId = user.Id;
            var subdomain = supplier.Subdomain;
            var consumerKey = supplier.WpConsumerKey;
            var consumerSecret = supplier.WpConsumerSecret;

            var endpoint = _restConnectivity.GetRestService<INativeInsightsRestApi>(NativeInsightsPortalUrl, supplier.WpConsumerKey, supplier.WpConsumerSecret);
            var topCustomersContainer = await CallWpEndpointAsync(async () =>
            {
                return await endpoint.GetNativeInsightsTopCustomers(userId, dateTime.Month, dateTime.Year, subdomain, consumerKey, consumerSecret);
            });

            var topCustomers = topCustomersContainer == null ? new List<NativeInsightsTopCustomerProductItem>() : topCustomersContainer.Items.ToList();

            return topCustomers;
        }

        /// <summary>
        /// Mirrors the top-customers call, with the same month/year request and null-to-empty
        /// handling, against the top-products endpoint.
        /// </summary>
        public async Task<IList<NativeInsightsTopCustomerProductItem>> GetNativeInsightsTopProductsAsync(Supplier supplier, WpUser user, DateTime dateTime)
        {
            var userId = user.Id;
            var subdomain = supplier.Subdomain;
            var consumerKey = supplier.WpConsumerKey;
            var consumerSecret = supplier.WpConsumerSecret;

            var endpoint = _restConnectivity.GetRestService<INativeInsightsRestApi>(NativeInsightsPortalUrl, supplier.WpConsumerKey, supplier.WpConsumerSecret);

            var topProductsContainer = await CallWpEndpointAsync(async () =>
            {
                return await endpoint.GetNativeInsightsTopProducts(userId, dateTime.Month, dateTime.Year, subdomain, consumerKey, consumerSecret);
            });

            var topProducts = topProductsContainer == null ? new List<NativeInsightsTopCustomerProductItem>() : topProductsContainer.Items.ToList();

            return topProducts;
        }

        /// <summary>
        /// No null substitution here, so whatever CallWpEndpointAsync returns, null included, goes
        /// back to the caller.
        /// </summary>
        public async Task<NativeInsightsKpi> GetNativeInsightsKpiDetailsAsync(Supplier supplier, WpUser user, DateTime dateTime)
        {
            var userId = user.Id;
            var subdomain = supplier.Subdomain;
            var consumerKey = supplier.WpConsumerKey;
            var consumerSecret = supplier.WpConsumerSecret;

            var endpoint = _restConnectivity.GetRestService<INativeInsightsRestApi>(NativeInsightsPortalUrl, supplier.WpConsumerKey, supplier.WpConsumerSecret);
            var kpi = await CallWpEndpointAsync(async () =>
            {
                return await endpoint.GetNativeInsightsKPIDetails(userId, dateTime.Month, dateTime.Year, subdomain, consumerKey, consumerSecret);
            });

            return kpi;
        }

        public async Task<NativeInsightsOverallAnalysisModel> GetNativeInsightsAsync(Supplier supplier, WpUser user)
        {
            // A null user is sent as id 0, not rejected.
            var userId = user?.Id ?? 0;

            try
            {
                // This endpoint comes from the supplier's root URL and is called directly, without
                // CallWpEndpointAsync. Any exception, including one thrown while building the
                // endpoint, makes the method return null.
                var endpoint = _restConnectivity.GetRestServiceFromRootUrl<INativeInsightsRestApi>(supplier);

                var insights = await endpoint.GetNativeInsights(userId);

                return insights;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// tag defaults to null and is passed to the endpoint as is; an empty list replaces a null
        /// response.
        /// </summary>
        public async Task<IList<WpPost>> GetPostsAsync(Supplier supplier, string categoryName, string tag = null)
        {
            var endpoint = _restConnectivity.GetRestServiceV2<IWpRestApiPostsV2>(supplier);

            var response = await CallWpEndpointAsync(async () =>
            {
                return await endpoint.GetPosts(categoryName, tag);
            });

            if (response == null)
                response = new List<WpPost>();

            return response;
        }
        public async Task<IList<WpPost>> GetPostsAsync(Supplier supplier, string categoryName, int pageNumber, int pageSize)
        {
            try
            {
                // Starts at pageNumber so the first request always goes out; each response then replaces it
                // with the page total from the header, so with pageNumber 1 and a header of 3,
                // pages 1, 2 and 3 are fetched and merged in that order.
                var totalPages = pageNumber;
                var allPosts = new List<WpPost>();
                var endpoint = _restConnectivity.GetRestServiceV2<IWpRestApiPostsV2>(supplier);

                while (pageNumber <= totalPages)
                {
                    var response = await CallWpEndpointAsync(async () =>
                  {
                      return await endpoint.GetPosts(categoryName, pageSize, pageNumber);
                  });

                    // Each response overwrites the loop bound. A header of 0 stops after the first
                    // request, and a start of 2 with a header of 3 fetches pages 2 and 3 but never
                    // page 1. First throws InvalidOperationException if the header is missing, and
                    // int.Parse throws on a non-numeric value; both leave through the catch block
                    // unchanged.
                    totalPages = int.Parse(response.Headers
                        .First(h => h.Key == WpTotalPagesHeader).Value
                        .First());

                    pageNumber++;

                    // The body is read as a string after the headers and deserialized with
                    // Json.NET. If it deserializes to null, AddRange throws ArgumentNullException
                    // and the pages gathered so far are lost.
                    var posts = JsonConvert.DeserializeObject<IList<WpPost>>(await response.Content.ReadAsStringAsync());

                    allPosts.AddRange(posts);
                }

                return allPosts;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same loop as the category overload but without a category filter, so the header total
        /// counts all posts at this page size.
        /// </summary>
        public async Task<IList<WpPost>> GetPostsAsync(Supplier supplier, int pageNumber, int pageSize)
        {
            try
            {
                // Same paging as the category overload: begins at pageNumber so at least one request is
                // made, then follows the header total.
                var totalPages = pageNumber;
                var allPosts = new List<WpPost>();
                var endpoint = _restConnectivity.GetRestServiceV2<IWpRestApiPostsV2>(supplier);

                while (pageNumber <= totalPages)
                {
                    var response = await CallWpEndpointAsync(async () =>
                    {
                        return await endpoint.GetPosts(pageSize, pageNumber);
                    });

                    // Same header rules as in the category overload: a missing or non-numeric
                    // total-pages header throws, and 0 ends the loop after one page.
                    totalPages = int.Parse(response.Headers
                        .First(h => h.Key == WpTotalPagesHeader).Value
                        .First());

                    pageNumber++;

                    var posts = JsonConvert.DeserializeObject<IList<WpPost>>(await response.Content.ReadAsStringAsync());

                    allPosts.AddRange(posts);
                }

                return allPosts;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Returns every branch from the V2 endpoint, or an empty list when the call yields null.
        /// </summary>
        public async Task<IList<WpBranch>> GetBranchesAsync(Supplier supplier)
        {
            var endpoint = _restConnectivity.GetRestServiceV2<IWpRestApiBranchesV2>(supplier);

            var response = await CallWpEndpointAsync(async () =>
            {
                return await endpoint.GetBranches();
            });

            if (response == null)
                response = new List<WpBranch>();

            return response;
        }

        /// <summary>
        /// Only a null container becomes an empty list; a non-null container's OrderNotes is
        /// returned as it stands.
        /// </summary>
        public async Task<IList<WpOrderNote>> GetOrderNotesAsync(Supplier supplier, int orderId)
        {
            var endpoint = _restConnectivity.GetRestServiceV3<IWpRestApiOrdersV3>(supplier);

            var response = await CallWpEndpointAsync(async () =>
            {
                return await endpoint.GetOrderNotes(orderId);
            });

            return response == null ? new List<WpOrderNote>() : response.OrderNotes;
        }

        /// <summary>
        /// pageSize is forwarded unchanged, and the result is returned without a null check, so
        /// null can reach the caller.
        /// </summary>
        public async Task<WpLoyaltyPoint> GetLoyaltyPointHistoryAsync(Supplier supplier, int customerId, int pageSize)
        {
            var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiCustomersV1>(supplier);

            return await CallWpEndpointAsync(async () =>
            {
                return await endpoint.GetPointHistory(customerId, pageSize);
            });
        }
    }
}
