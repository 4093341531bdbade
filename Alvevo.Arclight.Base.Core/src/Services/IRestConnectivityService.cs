/*
 * Declares factories that return typed REST clients constrained to IRestApiEndpoint. Clients can
 * be built from a URL, from an HttpClient, or from a supplier in versioned, root, cached or Azure
 * forms. A separate member converts a Refit ApiException into a WpException.
 */
using System.Net.Http;
using Alvevo.Arclight.Base.Core.Models.Endpoint;
using Refit;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Exceptions;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IRestConnectivityService
    {
        /// <summary>
        /// key and secret default to empty strings and withCookies to false, so a caller can pass
        /// only the URL.
        /// </summary>
        T GetRestService<T>(string url, string key = "", string secret = "", bool withCookies = false) where T : IRestApiEndpoint;
        
        /// <summary>
        /// Uses a caller-supplied HttpClient, so this overload has no withCookies flag.
        /// </summary>
        T GetRestService<T>(HttpClient httpClient, string key = "", string secret = "") where T : IRestApiEndpoint;

        T GetRestServiceV1<T>(Supplier supplier, bool withCookies = false) where T : IRestApiEndpoint;

        T GetRestServiceFromRootUrl<T>(Supplier supplier, bool withCookies = false) where T : IRestApiEndpoint;

        T GetRestServiceV2<T>(Supplier supplier, bool withCookies = false) where T : IRestApiEndpoint;

        T GetRestServiceV3<T>(Supplier supplier, bool withCookies = false) where T : IRestApiEndpoint;

        T GetRestServiceV4<T>(Supplier supplier, bool withCookies = false) where T : IRestApiEndpoint;

        /// <summary>
        /// The cached API form takes the supplier but no withCookies flag.
        /// </summary>
        T GetRestServiceCachedApi<T>(Supplier supplier) where T : IRestApiEndpoint;

        /// <summary>
        /// Needs neither a supplier nor a URL.
        /// </summary>
        T GetRestServiceAzure<T>() where T : IRestApiEndpoint;

        WpException GetWpException(ApiException apiException, string additionalMessage = null);

        /// <summary>
        /// Unlike the URL overload of GetRestService, key and secret have no defaults here.
        /// </summary>
        T GetRestServiceMpgs<T>(string url, string key, string secret) where T : IRestApiEndpoint;
    }
}
