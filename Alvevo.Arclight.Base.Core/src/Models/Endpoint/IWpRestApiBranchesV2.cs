/*
 * Refit client that lists branches with a GET to /branches under Basic Authorization.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Refit;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint {
    [Headers("Authorization: Basic")]
    public interface IWpRestApiBranchesV2 : IRestApiEndpoint {
        [Get("/branches")]
        Task<IList<WpBranch>> GetBranches();
    }
}
