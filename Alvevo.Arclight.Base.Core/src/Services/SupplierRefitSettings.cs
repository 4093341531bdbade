using System.Net.Http;
using System.Threading.Tasks;
using Refit;

namespace Alvevo.Arclight.Base.Core.Services
{
    /// <summary>
    /// Refit settings of a supplier's shop client: every request carries the given Basic
    /// credential and goes through the given handler. Bodies are (de)serialized with Newtonsoft
    /// JSON, which the models' JsonProperty names are written for.
    /// </summary>
    public class SupplierRefitSettings : RefitSettings
    {
        public SupplierRefitSettings(string authorizationHeader, HttpMessageHandler handler)
            : base(new NewtonsoftJsonContentSerializer())
        {
            AuthorizationHeaderValueGetter = (request, cancellationToken) => new ValueTask<string>(authorizationHeader);
            HttpMessageHandlerFactory = () => handler;
        }
    }
}
