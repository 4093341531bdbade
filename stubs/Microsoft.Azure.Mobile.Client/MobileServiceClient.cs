// Stand-in for Microsoft.WindowsAzure.MobileServices.MobileServiceClient (Azure Mobile Apps client, not served
// here): custom API calls and online table reads go over HTTP to the client's base address, the signed-in user
// is whatever the app sets (sign-in itself is a plain stand-in), and sync tables live in the local store given
// to SyncContext. Runs reach the backend stand-in on this machine through the proxy settings (HTTPS_PROXY).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    public class MobileServiceClient : IDisposable
    {
        private static readonly Lazy<string> ProcessInstallationId = new Lazy<string>(() => Guid.NewGuid().ToString());

        private readonly HttpClient _httpClient;
        private readonly MobileServiceSyncContext _syncContext;

        public MobileServiceClient(string mobileAppUri, params HttpMessageHandler[] handlers)
        {
            if (string.IsNullOrWhiteSpace(mobileAppUri))
            {
                throw new ArgumentNullException(nameof(mobileAppUri));
            }
            MobileAppUri = new Uri(mobileAppUri.TrimEnd('/') + "/", UriKind.Absolute);
            _httpClient = new HttpClient(CreatePipeline(handlers));
            _syncContext = new MobileServiceSyncContext();
        }

        public Uri MobileAppUri { get; }

        public MobileServiceUser CurrentUser { get; set; }

        /// <summary>Identifies this app installation to the backend's push registration.</summary>
        public string InstallationId => ProcessInstallationId.Value;

        public IMobileServiceSyncContext SyncContext => _syncContext;

        /// <summary>
        /// Calls the custom API {base}/api/{apiName} with the parameters in the query string and returns the
        /// JSON answer (null for an empty body). A failed status throws MobileServiceInvalidOperationException.
        /// </summary>
        public async Task<JToken> InvokeApiAsync(string apiName, HttpMethod method, IDictionary<string, string> parameters,
            CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(apiName))
            {
                throw new ArgumentNullException(nameof(apiName));
            }
            var path = "api/" + Uri.EscapeDataString(apiName.TrimStart('/')) + ToQueryString(parameters);
            var body = await SendAsync(method ?? HttpMethod.Post, path, cancellationToken).ConfigureAwait(false);
            return string.IsNullOrWhiteSpace(body) ? null : JToken.Parse(body);
        }

        /// <summary>The server-side table named after T, read over HTTP from {base}/tables/{name}.</summary>
        public IMobileServiceTable<T> GetTable<T>() => new MobileServiceTable<T>(this, typeof(T).Name);

        /// <summary>The local table named after T; the sync context must be initialized with a store defining it.</summary>
        public IMobileServiceSyncTable<T> GetSyncTable<T>() => new MobileServiceSyncTable<T>(_syncContext, typeof(T).Name);

        /// <summary>Forgets the signed-in user; nothing is sent.</summary>
        public Task LogoutAsync()
        {
            CurrentUser = null;
            return Task.CompletedTask;
        }

        internal async Task<string> SendAsync(HttpMethod method, string relativePath, CancellationToken cancellationToken)
        {
            using (var request = new HttpRequestMessage(method, new Uri(MobileAppUri, relativePath)))
            {
                request.Headers.Add("ZUMO-API-VERSION", "2.0.0");
                request.Headers.Add("X-ZUMO-INSTALLATION-ID", InstallationId);
                var token = CurrentUser?.MobileServiceAuthenticationToken;
                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers.Add("X-ZUMO-AUTH", token);
                }

                var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
                var body = response.Content is null
                    ? null
                    : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new MobileServiceInvalidOperationException(GetErrorMessage(response, body), request, response);
                }
                return body;
            }
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }

        private static string ToQueryString(IDictionary<string, string> parameters)
        {
            if (parameters is null || parameters.Count == 0)
            {
                return string.Empty;
            }
            return "?" + string.Join("&", parameters.Select(p =>
                Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
        }

        private static string GetErrorMessage(HttpResponseMessage response, string body)
        {
            if (!string.IsNullOrWhiteSpace(body))
            {
                try
                {
                    if (JToken.Parse(body) is JObject error)
                    {
                        var message = (string)(error["error"] ?? error["message"] ?? error["Message"]);
                        if (!string.IsNullOrEmpty(message))
                        {
                            return message;
                        }
                    }
                }
                catch (Newtonsoft.Json.JsonException)
                {
                    // Not a JSON error body: the status line says it.
                }
            }
            return $"The request could not be completed. ({(int)response.StatusCode} {response.ReasonPhrase})";
        }

        /// <summary>
        /// Chains the handlers in the given order: each delegating handler passes on to the next one, and the
        /// last delegating handler to a plain HttpClientHandler. A handler that is not delegating ends the chain.
        /// </summary>
        private static HttpMessageHandler CreatePipeline(HttpMessageHandler[] handlers)
        {
            if (handlers is null || handlers.Length == 0)
            {
                return new HttpClientHandler();
            }

            HttpMessageHandler inner = handlers[handlers.Length - 1] is DelegatingHandler last
                ? (last.InnerHandler is null ? new HttpClientHandler() : null)
                : null;
            for (var i = handlers.Length - 1; i >= 0; i--)
            {
                var handler = handlers[i] ?? throw new ArgumentException("A handler is null.", nameof(handlers));
                if (handler is DelegatingHandler delegating)
                {
                    if (inner != null)
                    {
                        delegating.InnerHandler = inner;
                    }
                }
                else if (i != handlers.Length - 1)
                {
                    throw new ArgumentException("Only the last handler may be a non-delegating handler.", nameof(handlers));
                }
                inner = handler;
            }
            return inner;
        }
    }
}
