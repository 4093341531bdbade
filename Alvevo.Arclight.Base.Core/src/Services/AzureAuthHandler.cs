/*
 * Adds a fixed application key header to every HTTP request sent through this handler, then passes
 * the request on to the base handler.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class AzureAuthHandler : HttpClientHandler
    {
        private const string ApplicationKey = "YOUR_APPLICATION_KEY";
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.Headers.Add("bo-application-key", ApplicationKey);
            return base.SendAsync(request, cancellationToken);
        }
    }
}
