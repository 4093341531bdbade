/*
 * Sends one HTTP request with an optional JSON body and returns the response text, either raw or
 * deserialized with Newtonsoft. InvokeUrlViaHttpClientAsync delegates to
 * InvokeUrlViaHttpClientAsyncAndGetResponseContentAsync, which gets its client from
 * CreateBypassingSslHttpClient. That chain builds the handler in
 * CreateBypassingSslHttpClientHandler and uses ValidateCertificate as the server certificate
 * check. Any failure along the way is passed to DebugUtils.PrintDebugInfo and rethrown. SetTimeout
 * and GetTimeout store an optional timeout in the request's Properties dictionary and read it
 * back.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Alvevo.SharedLibrary.Utils;
using Newtonsoft.Json;

namespace Alvevo.SharedLibrary
{
    public static class HttpRequestExtensionMethods
    {
        /// <summary>
        /// SetTimeout and GetTimeout must share this key to find each other's value.
        /// </summary>
        private const string TimeoutPropertyKey = "RequestTimeout";

        public static void SetTimeout(this HttpRequestMessage request, TimeSpan? timeout)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            // Storing null overwrites an earlier value instead of removing the key. GetTimeout
            // then returns null, because a null value fails its TimeSpan type test.
            request.Properties[TimeoutPropertyKey] = timeout;
        }

        public static TimeSpan? GetTimeout(this HttpRequestMessage request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            object value;
            // A missing key and a value of any other type both give null, so "never set" and "set
            // to null" look the same to the caller.
            if (request.Properties.TryGetValue(TimeoutPropertyKey, out value) && value is TimeSpan)
            {
                return (TimeSpan)value;
            }
            return null;
        }

        public static async Task<TResponse> InvokeUrlViaHttpClientAsync<TResponse,TRequest>(string url, TRequest requestContent, HttpMethod method) where TResponse : class where TRequest : class
        {
            try
            {
                var responseContent = await InvokeUrlViaHttpClientAsyncAndGetResponseContentAsync(url, requestContent, method);

                DebugUtils.PrintDebugInfo("todo: AFTER INVOKING VIA HTTP CLIENT, DESERIALIZING, response:");
                DebugUtils.PrintDebugInfo(responseContent);

                // The raw text from the inner call is converted into TResponse with Newtonsoft's
                // default settings.
                return JsonConvert.DeserializeObject<TResponse>(responseContent);
            }
            catch (Exception x)
            {
                DebugUtils.PrintDebugInfo(x);
                throw x;
            }
        }

        public static async Task<string> InvokeUrlViaHttpClientAsyncAndGetResponseContentAsync<TRequest>(string url, TRequest requestContent, HttpMethod method) where TRequest : class
        {
            try
            {
                // A new client and handler are created for each call and disposed when the block
                // ends.
                using (var client = CreateBypassingSslHttpClient())
                {

                    using (var request = new HttpRequestMessage(method, url))
                    {

                        DebugUtils.PrintDebugInfo(string.Format("todo: BEFORE INVOKING URL VIA HTTP CLIENT:[{0}], METHOD:[{1}], REQUEST:",
                                                                url, method));

                        // A null requestContent sends no body. Any non-null object is serialized,
                        // so even an object with no properties is sent as "{}".
                        var requestText = requestContent == null ? string.Empty : JsonConvert.SerializeObject(requestContent);

                        DebugUtils.PrintDebugInfo("todo: BEFORE INVOKING POST VIA HTTP CLIENT, requestText:");
                        DebugUtils.PrintDebugInfo(requestText);

                        if (!string.IsNullOrEmpty(requestText))
                        {
                            // StringContent built from a string alone is sent as UTF-8 text/plain.
                            var stringContent = new StringContent(requestText);
                            request.Content = stringContent;
                        }

                        var response = await client.SendAsync(request);
                        // If SendAsync gives no response or no content, this chain yields a null
                        // task, and awaiting it throws NullReferenceException, which the catch
                        // logs and rethrows. The status code is not checked, so an error response
                        // body is returned like any other.
                        var responseContentTask = response?.Content?.ReadAsStringAsync();

                        var responseContent = await responseContentTask;

                        DebugUtils.PrintDebugInfo("todo: AFTER INVOKING VIA HTTP CLIENT, response:");
                        DebugUtils.PrintDebugInfo(responseContent);

                        return responseContent;
                    }

                }
            }
            catch (Exception x)
            {
                DebugUtils.PrintDebugInfo(x);
                throw x;
            }
        }

        public static HttpClient CreateBypassingSslHttpClient()
        {
            return CreateBypassingSslHttpClientWithBasicAuthorizationHeader(string.Empty);
        }

        /// <summary>
        /// A null or empty key returns the client with no Authorization header. Any other key is
        /// sent after "Basic" exactly as given, without Base64 encoding, so it must already be
        /// encoded.
        /// </summary>
        public static HttpClient CreateBypassingSslHttpClientWithBasicAuthorizationHeader(string authorizationKey)
        {
            var httpClient = new HttpClient(CreateBypassingSslHttpClientHandler());

            if (string.IsNullOrEmpty(authorizationKey))
            {
                return httpClient;
            }

            httpClient.DefaultRequestHeaders.Authorization = GetBasicAuthenticationHeader(authorizationKey, false);

            return httpClient;
        }

        #region "HTTPS"
        /// <summary>
        /// Acts as the handler's server certificate callback. It returns true only when no SSL
        /// policy error is reported, so a name mismatch or an untrusted chain fails the request.
        /// </summary>
        public static bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        public static AuthenticationHeaderValue GetBasicAuthenticationHeader(string authorizationKey, bool isConvertingTo64)
        {
            // With isConvertingTo64 true, "user:pass" becomes "dXNlcjpwYXNz". Encoding.ASCII turns
            // each non-ASCII character into '?' before encoding.
            var value64 = isConvertingTo64 ? Convert.ToBase64String(Encoding.ASCII.GetBytes(authorizationKey)) : authorizationKey;

            var headerValue = new AuthenticationHeaderValue("Basic", value64);

            return headerValue;
        }

        public static HttpClientHandler CreateBypassingSslHttpClientHandler()
        {
            // Manual means the handler does not pick client certificates by itself, and none are
            // added here.
            var httpClientHandler = new HttpClientHandler()
            {
                ClientCertificateOptions = ClientCertificateOption.Manual,
                ServerCertificateCustomValidationCallback = ValidateCertificate
            };

            return httpClientHandler;
        }
        #endregion
    }
}
