/*
 * Builds Refit clients for the supplier's WordPress REST API versions, for a cached API, for a
 * fixed backend URL and for a URL the caller gives. Each client gets an authorization value built
 * from a key and secret, and a message handler picked by the cookie flag. Every builder ends in a
 * GetRestService overload, which turns those inputs into RefitSettings and hands them to Refit's
 * RestService.For.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Endpoint;
using Alvevo.Arclight.Base.Core.Models.Exceptions;
using Alvevo.SharedLibrary.ExtensionMethods;
using Refit;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class RestConnectivityService : IRestConnectivityService
    {
        public T GetRestServiceV1<T>(Supplier supplier, bool withCookies = false) where T : IRestApiEndpoint
        {
            return GetRestService<T>(supplier.WpRestApiV1Url, supplier.WpConsumerKey, supplier.WpConsumerSecret, withCookies);
        }

        /// <summary>
        /// Only V2 uses the V2 key and secret; V1, V3, V4 and the cached API share the first pair.
        /// </summary>
        public T GetRestServiceV2<T>(Supplier supplier, bool withCookies = false) where T : IRestApiEndpoint
        {
            return GetRestService<T>(supplier.WpRestApiV2Url, supplier.WpConsumerV2Key, supplier.WpConsumerV2Secret, withCookies);
        }

        public T GetRestServiceV3<T>(Supplier supplier, bool withCookies = false) where T : IRestApiEndpoint
        {
            return GetRestService<T>(supplier.WpRestApiV3Url, supplier.WpConsumerKey, supplier.WpConsumerSecret, withCookies);
        }

        public T GetRestServiceV4<T>(Supplier supplier, bool withCookies = false) where T : IRestApiEndpoint
        {
            return GetRestService<T>(supplier.WpRestApiV4Url, supplier.WpConsumerKey, supplier.WpConsumerSecret, withCookies);
        }

        /// <summary>
        /// The cookie flag is not passed here, so it keeps its false default.
        /// </summary>
        public T GetRestServiceCachedApi<T>(Supplier supplier) where T : IRestApiEndpoint
        {
            return GetRestService<T>(supplier.CachedApiUrl, supplier.WpConsumerKey, supplier.WpConsumerSecret);
        }

        public T GetRestServiceAzure<T>() where T : IRestApiEndpoint
        {
            var azureApiUrl = "https://orders-backend.example/api/";
            return GetRestService<T>(azureApiUrl);
        }

        public T GetRestServiceMpgs<T>(string url, string key, string secret) where T : IRestApiEndpoint
        {
            return GetRestService<T>(url, key, secret);
        }

        public T GetRestService<T>(string url, string key = "", string secret = "", bool withCookies = false) where T : IRestApiEndpoint
        {
            var refitSettings = GetRefitSettings(key, secret, withCookies);
            return RestService.For<T>(url, refitSettings);
        }
        
        /// <summary>
        /// Overload for a caller-supplied HttpClient; no cookie flag is passed, so GetRefitSettings
        /// uses its false default.
        /// </summary>
        public T GetRestService<T>(HttpClient httpClient, string key = "", string secret = "") where T : IRestApiEndpoint
        {
            var refitSettings = GetRefitSettings(key, secret);
            return RestService.For<T>(httpClient, refitSettings);
        }

        public WpException GetWpException(ApiException apiException, string additionalMessage = null)
        {
            return WpExceptionFactory.GetWpException(apiException, additionalMessage);
        }

        private RefitSettings GetRefitSettings(string key, string secret, bool withCookies = false)
        {
            // The header and handler are created once and captured by the lambdas, so every
            // request through this client gets the same header string, and each call to the
            // factory returns the same handler instance.
            var authorizationHeader = GetAuthorizationHeader(key, secret);
            var httpLoggingHandler = GetHttpMessageHandler(withCookies);

            return new RefitSettings
            {
                AuthorizationHeaderValueGetter = () => Task.FromResult(authorizationHeader),
                HttpMessageHandlerFactory = () => httpLoggingHandler
            };
        }

        private static string GetAuthorizationHeader(string key, string secret)
        {
            // Encodes "key:secret" as ISO-8859-1 bytes and then as Base64, giving the token part
            // of HTTP Basic auth without the scheme word; for example, key "ab" with secret "cd"
            // gives "YWI6Y2Q=".
            var basicAuthHeaderString = Encoding.GetEncoding("ISO-8859-1")
                .GetBytes($"{key}:{secret}");

            return Convert.ToBase64String(basicAuthHeaderString);
        }
    }
}
