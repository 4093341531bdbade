/*
 * Declares branch lookups scoped to a supplier, with asynchronous fetch methods that take an
 * isForced flag and synchronous getters by id, agent code, location code or user. Every member
 * takes the Supplier as its first argument.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    public interface IBranchRepository
    {
        IList<WpBranch> GetBranches(Supplier supplier, bool includeCustomerBranches = false);

        Task FetchAndCacheBranchesAsync(Supplier supplier, bool isForced = false);

        Task<IList<WpBranch>> FetchAndGetBranchesAsync(Supplier supplier, bool includeCustomerBranches = false, bool isForced = false);

        WpBranch GetBranch(Supplier supplier, int id);

        WpBranch GetBranchBasedOnAgentCode(Supplier supplier, string agentCode);

        WpBranch GetBranchBasedOnUserAndAgentCode(Supplier supplier, WpUser user);

        /// <summary>
        /// includeCustomerBranches defaults to true here but to false in GetBranches and
        /// FetchAndGetBranchesAsync, so leaving the argument out selects opposite settings.
        /// </summary>
        IList<WpBranch> GetUserVisibleBranches(Supplier supplier, WpUser currentUser, bool includeCustomerBranches = true);

        WpBranch GetBranchByLocationCode(Supplier supplier, string locationCode);

        WpBranch GetBranchById(Supplier supplier, int id);
    }
}
