/*
 * Fetches a configuration value by key with a POST, sending a fixed application-key header.
 */
using Refit;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint {
    [Headers("bo-application-key: <APPLICATION_KEY>")]
    public interface IRestApiAzure : IRestApiEndpoint {
        [Post("/GetConfiguration")]
        Task<string> GetConfiguration([AliasAs("key")] string configurationKey);
    }
}
