/*
 * Creates Refit clients for a supplier's API endpoints and makes one-off synchronous HTTP calls to
 * supplier URLs. Each Refit client gets settings that carry a Basic authorization value built from
 * a key and secret, plus a fresh handler chain: an HttpClientHandler, optionally seeded with the
 * cookie manager's cookies, wrapped in HttpLoggingHandler. That wrapper adds the X-BO-KEY header
 * and applies a timeout. After any request whose URL contains "login", it replaces the cookie
 * manager's cookies and domain, and clients created later with cookies reuse them. Failures of the
 * static calls are tracked through the Segment client under the current user's email, then
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using MvvmCross;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Endpoint;
using Alvevo.Arclight.Base.Core.Models.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Refit;
using Segment;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Alvevo.SharedLibrary.ExtensionMethods;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class RestConnectivityService : IRestConnectivityService
    {
        private readonly ICookieManager _cookieManager;

        /// <summary>
        /// Static, so one resolved session service is shared by all instances and by the static
        /// logging methods; the SessionService property fills it lazily.
        /// </summary>
        private static ISessionService sessionService;

        public RestConnectivityService(ICookieManager cookieManager)
        {
            _cookieManager = cookieManager;
        }
        
        /// <summary>
        /// The V1, root, V3, V4 and cached-API clients all authenticate with WpConsumerKey and
        /// WpConsumerSecret; only V2 uses the separate V2 key pair.
        /// </summary>
        public T GetRestServiceV1<T>(Supplier supplier, bool withCookies = false) where T : IRestApiEndpoint
            => GetRestService<T>(supplier.WpRestApiV1Url, supplier.WpConsumerKey, supplier.WpConsumerSecret, withCookies);
        
        public T GetRestServiceFromRootUrl<T>(Supplier supplier, bool withCookies = false) where T : IRestApiEndpoint
            => GetRestService<T>(supplier.Url, supplier.WpConsumerKey, supplier.WpConsumerSecret, withCookies);

        public T GetRestServiceV2<T>(Supplier supplier, bool withCookies = false) where T : IRestApiEndpoint
            => GetRestService<T>(supplier.WpRestApiV2Url, supplier.WpConsumerV2Key, supplier.WpConsumerV2Secret, withCookies);

        public T GetRestServiceV3<T>(Supplier supplier, bool withCookies = false) where T : IRestApiEndpoint
            => GetRestService<T>(supplier.WpRestApiV3Url, supplier.WpConsumerKey, supplier.WpConsumerSecret, withCookies);

        public T GetRestServiceV4<T>(Supplier supplier, bool withCookies = false) where T : IRestApiEndpoint
            => GetRestService<T>(supplier.WpRestApiV4Url, supplier.WpConsumerKey, supplier.WpConsumerSecret, withCookies);

        /// <summary>
        /// Cached-API clients never carry cookies.
        /// </summary>
        public T GetRestServiceCachedApi<T>(Supplier supplier) where T : IRestApiEndpoint
            => GetRestService<T>(supplier.CachedApiUrl, supplier.WpConsumerKey, supplier.WpConsumerSecret, false);

        /// <summary>
        /// Azure clients get an empty key and secret, so the authorization value encodes only the
        /// colon separator, and they carry no cookies.
        /// </summary>
        public T GetRestServiceAzure<T>() where T : IRestApiEndpoint
            => GetRestService<T>(AzureService.AlvevoAzureUrl, string.Empty, string.Empty, false);

        public T GetRestServiceMpgs<T>(string url, string key, string secret) where T : IRestApiEndpoint
            => GetRestService<T>(url, key, secret, false);

        /// <summary>
        /// Refit builds the client from the URL and the settings, which carry the authorization
        /// value and the handler. A new handler is made on every call, so cookies are copied from
        /// the cookie manager when the client is created, and later changes in the manager do not
        /// reach an existing client. A null or relative url makes new Uri throw before any client
        /// is built.
        /// </summary>
        public T GetRestService<T>(string url, string key, string secret, bool withCookies) where T : IRestApiEndpoint
        {
            var refitSettings = GetRefitSettings(key, secret, withCookies);
            var httpClient = new HttpClient();
            
            httpClient.BaseAddress = new Uri(url);
            
            return RestService.For<T>(url, refitSettings);
        }

        /// <summary>
        /// Uses the caller's HttpClient as the transport; the settings still carry the
        /// authorization value but never cookies.
        /// </summary>
        public T GetRestService<T>(HttpClient httpClient, string key, string secret) where T : IRestApiEndpoint 
        {
            var refitSettings = GetRefitSettings(key, secret, false);
            
            return RestService.For<T>(httpClient, refitSettings);
        }
        
        public WpException GetWpException(ApiException apiException, string additionalMessage = null)
            => WpExceptionFactory.GetWpException(apiException, additionalMessage); 
        
        private SupplierRefitSettings GetRefitSettings(string key, string secret, bool withCookies)
        {
            var authorizationHeader = GetAuthorizationHeader(key, secret);
            var handler = GetBypassingSslHttpMessageHandler(withCookies);
			
            return new SupplierRefitSettings(authorizationHeader, handler);
        }
        
        /// <summary>
        /// Starts from a plain HttpClientHandler. Cookies are copied in only when requested and the
        /// cookie manager has both a cookie list and a domain; otherwise the container stays empty,
        /// with no error. Each cookie is registered under that one domain URI.
        /// </summary>
        private HttpLoggingHandler GetBypassingSslHttpMessageHandler(bool withCookies = false)
        {
            var handler = new HttpClientHandler();
            
            if (withCookies)
            {
                var cookies = _cookieManager.GetCookies();
                var cookieDomain = _cookieManager.GetCookieDomainUri();

                if (cookies != null && cookieDomain != null)
                {
                    foreach (var cookie in cookies)
                    {
                        handler.CookieContainer.Add(cookieDomain, cookie);
                    }
                }
            }
            
            return new HttpLoggingHandler(_cookieManager, handler);
        }
        
        /// <summary>
        /// Encodes the ISO-8859-1 bytes of the key and secret, joined by a colon, as Base64. For
        /// example, key "ck" and secret "cs" give "ck:cs" and then "Y2s6Y3M=".
        /// </summary>
        private static string GetAuthorizationHeader(string key, string secret)
        {
            var encoding = Encoding.GetEncoding("ISO-8859-1");
            
            return Convert.ToBase64String(encoding.GetBytes(key + ":" + secret));
        }

        /// <summary>
        /// Yields the current user's email, or an empty string when there is no session service,
        /// user or email. If resolving or reading throws, it returns an error description instead;
        /// that text is non-empty, so LogInAmplitude still uses it as the tracking user id.
        /// </summary>
        private static string UserId
        {
            get
            {
                try
                {
                    return SessionService?.CurrentUser?.Email ?? string.Empty;
                }
                catch (Exception e)
                {
                    return $"Error,type:[{e.GetType()}],message:[{e.Message}]";
                }
            }
        }
        
        /// <summary>
        /// Resolves once from the IoC container and caches the result in the static field; a
        /// throwing Resolve is turned into UserId's error text.
        /// </summary>
        private static ISessionService SessionService
        {
            get
            {
                sessionService = sessionService ?? Mvx.IoCProvider.Resolve<ISessionService>();

                return sessionService;
            }
        }

        /// <summary>
        /// Tracks one API call through the Segment client. It returns false without tracking when
        /// there is no user id. Otherwise it adds the exception's type name and message (empty
        /// strings when there is no exception) and returns true. Anything thrown while building or
        /// sending the event is printed and swallowed, so logging never replaces the caller's own
        /// exception.
        /// </summary>
        internal static bool LogInAmplitude(
            string eventName,
            HttpMethod method,
            string absoluteUri,
            string requestBody,
            string response,
            Exception exception)
        {
            try
            {
                var dictionary = GetDataForInvokingApi(
                    method,
                    absoluteUri,
                    requestBody,
                    response);

                var userId = UserId;
 
                if (string.IsNullOrEmpty(userId))
                {
                    return false;
                }
                
                dictionary["Exception"] = exception?.GetType()?.Name ?? string.Empty;
                dictionary["Message"] = exception?.Message ?? string.Empty;
                
                Analytics.Client.Track(userId, eventName, dictionary);

                return true;
            }
            catch (Exception ex)
            {
                PrintingService.PrintDebugInfo(ex);

                return false;
            }
        }

        /// <summary>
        /// Every value is a non-null string: a missing url, body or response becomes an empty
        /// string, and interpolating a null method also gives an empty string.
        /// </summary>
        private static IDictionary<string, object> GetDataForInvokingApi(
            HttpMethod method,
            string url,
            string requestBody,
            string response)
        {
            return new Dictionary<string, object>()
            {
                ["method"] = $"{method}",
                ["url"] = url ?? string.Empty,
                ["requestBody"] = requestBody ?? string.Empty,
                ["response"] = response ?? string.Empty
            };
        }
        
        /// <summary>
        /// Fetches the raw response text through GetResponse and deserializes it with
        /// Newtonsoft.Json; any exception from the request propagates unchanged.
        /// </summary>
        public static T InvokeSupplierUrlViaHttpClient<T>(
            string url, 
            Supplier supplier,
            HttpMethod method,
            object requestContent = null) where T : class
        {
            var responseAsStringWrapper = GetResponse(
                url,
                supplier,
                method,
                requestContent);

            var result = JsonConvert.DeserializeObject<T>(responseAsStringWrapper);

            return result;
        }

        /// <summary>
        /// Blocks the calling thread on SendAsync and ReadAsStringAsync through .Result, so a
        /// failed task surfaces as an AggregateException. A new HttpClient with the default handler
        /// is used on each call, so this path has no HttpLoggingHandler timeout and no cookie
        /// capture.
        /// </summary>
        public static string GetResponse(
            string url,
            Supplier supplier,
            HttpMethod method,
            object requestContent = null)
        {
            var requestBody = string.Empty;
            var responseAsString = string.Empty;
            
            try
            {
                using (var httpClient = new HttpClient())
                {
                    using (var httpRequestMessage = new HttpRequestMessage(method, url))
                    {
                        // This client uses the default handler rather than HttpLoggingHandler, so
                        // the header has to be attached to the message here.
                        HttpLoggingHandler.AddXBoKeyHeader(httpRequestMessage);

                        if (requestContent != null)
                        {
                            // The request body is kept in requestBody so the catch block can log
                            // what was sent; without content, the logged body stays empty.
                            requestBody = JsonConvert.SerializeObject(requestContent);
                            
                            httpRequestMessage.Content = new StringContent(requestBody);
                        }

                        httpRequestMessage.Method = method;

                        // Credentials are the supplier's WpConsumerKey and WpConsumerSecret, the
                        // same pair as GetRestServiceV1, set as the client's default Authorization
                        // header.
                        var authenticationHeaderValue = HttpRequestExtensionMethods.GetBasicAuthenticationHeader(
                            supplier.WpConsumerKey + ":" + supplier.WpConsumerSecret,
                            true);
                        
                        httpClient.DefaultRequestHeaders.Authorization = authenticationHeaderValue;

                        PrintingService.PrintDebugInfo(
                            $"todo: debug: BEFORE INVOKING SUPPLIER URL VIA HTTP CLIENT: url:[{url}], method:[{method}], requestBody:");
                        PrintingService.PrintDebugInfo(requestBody);

                        // Every method sends the prepared message, so its own X-Bo-Key header is
                        // always sent.
                        var httpResponseMessage = httpClient.SendAsync(httpRequestMessage)?.Result;

                        // Yields null if no response or content arrives; an error status throws
                        // after the body is read, so the error body is logged, not returned.
                        responseAsString = httpResponseMessage?.Content?.ReadAsStringAsync()?.Result;
                        httpResponseMessage?.EnsureSuccessStatusCode();

                        PrintingService.PrintDebugInfo(
                            $"todo: debug: AFTER INVOKING SUPPLIER URL VIA HTTP CLIENT: url:[{url}], method:[{method}], requestBody:");
                        PrintingService.PrintDebugInfo(requestBody);
                        PrintingService.PrintDebugInfo(
                            $"todo: debug: AFTER INVOKING SUPPLIER URL VIA HTTP CLIENT: responseAsString:");
                        PrintingService.PrintDebugInfo(responseAsString);
                        
                        return responseAsString;
                    }
                }
            }
            catch (Exception x)
            {
                // Logs locally, then tracks the failure with whatever request body and response
                // text were captured before the throw, and rethrows the original exception.
                PrintingService.PrintDebugInfo(x);

                LogInAmplitude("AFTER INVOKING API", method, url, requestBody, responseAsString, x);

                throw;
            }
        }

        private HttpLoggingHandler GetHttpMessageHandler(bool withCookies = false)
        {
            var httpClientHandler = new HttpClientHandler();

            if (withCookies)
            {
                var cookies = _cookieManager.GetCookies();
                var cookieDomainUri = _cookieManager.GetCookieDomainUri();
                if (cookies != null && cookieDomainUri != null)
                {
                    foreach (var cookie in cookies)
                    {
                        httpClientHandler.CookieContainer.Add(cookieDomainUri, cookie);
                    }
                }
            }

            return new HttpLoggingHandler(_cookieManager, httpClientHandler);
        }


        /// <summary>
        /// The outermost handler of each Refit client built by this service: it stamps the X-BO-KEY
        /// header, enforces a timeout and captures cookies after login requests.
        /// </summary>
        private class HttpLoggingHandler : DelegatingHandler
        {
            private readonly ICookieManager _cookieManager;

            /// <summary>
            /// Used when the request carries no timeout of its own.
            /// </summary>
            private TimeSpan DefaultTimeout { get; set; } = TimeSpan.FromSeconds(100);

            public HttpLoggingHandler(ICookieManager cookieManager, HttpMessageHandler innerHandler = null)
                : base(innerHandler ?? new HttpClientHandler())
            {
                _cookieManager = cookieManager;
            }

            /// <summary>
            /// Returns null for an infinite timeout, so the caller's token is used alone. Otherwise
            /// it returns a source linked to the caller's token that also cancels after the
            /// timeout; the using in SendAsync disposes it.
            /// </summary>
            private CancellationTokenSource GetCancellationTokenSource(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var timeout = request.GetTimeout() ?? DefaultTimeout;

                if (timeout == Timeout.InfiniteTimeSpan)
                    return null;

                var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                cts.CancelAfter(timeout);
                return cts;
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                AddXBoKeyHeader(request);

                using var cts = GetCancellationTokenSource(request, cancellationToken);

                HttpResponseMessage httpResponseMessage;

                try
                {
                    // A null source (infinite timeout) falls back to the caller's token.
                    httpResponseMessage = await base.SendAsync(request, cts?.Token ?? cancellationToken);
                }
                catch (OperationCanceledException ex) when (IsExceptionCausedByTimeout(ex, cancellationToken))
                {
                    // A cancellation the caller did not request is reported as a TimeoutException
                    // wrapping the original; other cancellations propagate unchanged.
                    throw new TimeoutException("Timed out", ex);
                }

                // Only a plain HttpClientHandler exposes a cookie container; both handler builders
                // in this service supply one.
                if (InnerHandler is HttpClientHandler httpClientHandler)
                {
                    // Cookies are looked up for the scheme, host and port of the URI actually
                    // requested by the response's request message.
                    var responseUri = new Uri(httpResponseMessage.RequestMessage.RequestUri.GetLeftPart(UriPartial.Authority));
                    var cookies = httpClientHandler.CookieContainer.GetCookies(responseUri).Cast<Cookie>();

                    // This is a case-sensitive substring test on the whole request URI, so any
                    // path or query containing "login" counts. Those responses replace the stored
                    // cookies and domain rather than merging into them; all other requests leave
                    // the cookie manager untouched.
                    if (request.RequestUri.AbsoluteUri.Contains("login"))
                    {
                        _cookieManager.ClearCookies();
                        _cookieManager.SetCookies(cookies.ToList());
                        _cookieManager.SetCookieDomainUri(responseUri);
                    }
                }

                return httpResponseMessage;
            }

            internal static void AddXBoKeyHeader(HttpRequestMessage request)
            {
                request.Headers.Add("X-BO-KEY", "Arclight");
            }

            /// <summary>
            /// A cancellation is treated as a timeout when the caller's token was not cancelled,
            /// meaning the linked timeout fired. It is also treated as one when the inner exception
            /// is an ObjectDisposedException mentioning MobileAuthenticatedStream, even if the
            /// caller did cancel.
            /// </summary>
            private static bool IsExceptionCausedByTimeout(OperationCanceledException ex, CancellationToken cancellationToken)
            {
                var isExceptionCausedByTimeout = !cancellationToken.IsCancellationRequested;
                var isMobileAuthenticatedStreamDisposed = ex.InnerException is ObjectDisposedException objectDisposed
                                                          && objectDisposed.Message.Contains("MobileAuthenticatedStream");

                return isExceptionCausedByTimeout || isMobileAuthenticatedStreamDisposed;
            }
        }
    }
}
