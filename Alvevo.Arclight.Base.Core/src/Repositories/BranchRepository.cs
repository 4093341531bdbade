/*
 * Keeps each supplier's branch records in a local store, keyed by the supplier's subdomain, and
 * answers branch lookups from that store. The fetch methods download the full branch list inside a
 * cooldown gate keyed "branches" and replace the stored set. The read methods then query the store
 * by customer ownership, location code or id. GetUserVisibleBranches works out which stored
 * branches a user may see from role ids. It scans all users from the user repository for branch
 * roles and, in rep mode, matches customers' debtor codes to branch location codes.
 */
using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    public class BranchRepository : IBranchRepository
    {
        private readonly IDatabaseService _database;
        private readonly IFetchService _fetch;
        private readonly ICooldownService _cooldown;
        private readonly IAppConfigurationService _appConfigurationService;
        private readonly IUserRepository _userRepository;

        public BranchRepository(IDatabaseService database, IFetchService fetch, ICooldownService cooldown, IAppConfigurationService appConfigurationService, IUserRepository userRepository)
        {
            _database = database;
            _fetch = fetch;
            _cooldown = cooldown;
            _appConfigurationService = appConfigurationService;
            _userRepository = userRepository;
        }

        /// <summary>
        /// Unless includeCustomerBranches is set, only branches whose CustomerId is null match. The
        /// 0 to int.MaxValue range requests every matching record.
        /// </summary>
        public IList<WpBranch> GetBranches(Supplier supplier, bool includeCustomerBranches = false)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            if (!includeCustomerBranches)
            {
                queryBuilder.Equals(nameof(WpBranch.CustomerId), null);
            }

            return _database.Get<WpBranch>(supplier.Subdomain,
                queryBuilder.ToQuery(), 0, int.MaxValue);
        }

        public async Task FetchAndCacheBranchesAsync(Supplier supplier, bool isForced = false)
        {
            // The download runs through the cooldown service under the key "branches" with 30 and
            // isForced passed along, so that service decides whether this call fetches at all.
            await _cooldown.Run(supplier, "branches", async () =>
            {
                var fetchedData = await _fetch.GetBranchesAsync(supplier);
                _database.ReplaceAll(supplier.Subdomain, fetchedData);
            }, 30, isForced);
        }

        public async Task<IList<WpBranch>> FetchAndGetBranchesAsync(Supplier supplier, bool includeCustomerBranches = false, bool isForced = false)
        {
            // Filled only inside the delegate, so it stays empty when the cooldown service does
            // not run it.
            var fetchedData = new List<WpBranch>();
            await _cooldown.Run(supplier, "branches", async () =>
            {
                var allData = await _fetch.GetBranchesAsync(supplier);
                fetchedData.AddRange(allData);
                // The stored set for the subdomain is replaced with the same list object that may
                // be returned below.
                _database.ReplaceAll(supplier.Subdomain, fetchedData);
            }, 30, isForced);

            // Non-forced calls read back from the store so the customer filter applies. Forced
            // calls return the raw download, which includes customer branches whatever
            // includeCustomerBranches says.
            if (!isForced)
                return GetBranches(supplier, includeCustomerBranches);
            else
                return fetchedData;
        }

        public WpBranch GetBranch(Supplier supplier, int id)
        {
            return _database.GetById<WpBranch>(supplier.Subdomain, id);
        }

        public WpBranch GetBranchBasedOnAgentCode(Supplier supplier, string agentCode)
        {
            // A null or empty code returns null before any lookup, so it cannot match a branch
            // with a blank location code.
            if (agentCode.IsNullOrEmpty())
            {
                return null;
            }
            // Searches only non-customer branches, and the first branch with an equal LocationCode
            // wins.
            return GetBranches(supplier).FirstOrDefault(b => b.LocationCode == agentCode);
        }

        public WpBranch GetBranchByLocationCode(Supplier supplier, string locationCode)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            queryBuilder.Equals(nameof(WpBranch.LocationCode), locationCode);

            // A null result from the store counts as no match. When several branches share the
            // code, the first returned is used.
            List<WpBranch> data = _database.Get<WpBranch>(supplier.Subdomain, queryBuilder.ToQuery(), 0, int.MaxValue)?.ToList() ?? new List<WpBranch>();
            if (data.Count > 0)
                return data.FirstOrDefault();
            else
                return null;
        }

        /// <summary>
        /// Unlike GetBranch, this filters on the Id field through a query instead of a direct id
        /// lookup, and returns null when nothing matches.
        /// </summary>
        public WpBranch GetBranchById(Supplier supplier, int id)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            queryBuilder.Equals(nameof(WpBranch.Id), id);

            List<WpBranch> data = _database.Get<WpBranch>(supplier.Subdomain, queryBuilder.ToQuery(), 0, int.MaxValue)?.ToList() ?? new List<WpBranch>();
            if (data.Count > 0)
                return data.FirstOrDefault();
            else
                return null;
        }

        public WpBranch GetBranchBasedOnUserAndAgentCode(Supplier supplier, WpUser user)
        {
            // Drivers and van sales reps are matched by their first agent code only. Other users
            // skip this step.
            var branch = user.IsDriver || user.IsVanSalesRep ? GetBranchBasedOnAgentCode(supplier, user.AgentCodes?.FirstOrDefault()) : null;
            // Falls back to the user's BranchId when the agent-code match found nothing, including
            // when the user has no agent codes.
            if (branch == null)
            {
                var branchId = user.BranchId;
                branch = GetBranch(supplier, branchId);
            }
            return branch;
        }

        /// <summary>
        /// Unlike GetBranches, customer branches are included by default.
        /// </summary>
        public IList<WpBranch> GetUserVisibleBranches(Supplier supplier, WpUser user, bool includeCustomerBranches = true)
        {
            var visibleBranches = new List<WpBranch>();
            IList<WpBranch> allBranches = GetBranches(supplier, includeCustomerBranches);
            if (allBranches.IsNullOrEmpty())
            {
                return visibleBranches;
            }

            var roles = user.Roles;
            // Users with neither role id get an empty list, as do sales reps when no users are
            // stored.
            if (roles.Any(role => role.Id == "super_sales_rep_role"))
                return allBranches; //return all - super sales rep
            else if (roles.Any(role => role.Id == "sales_rep_role")) //sales rep
            {
                var allRepresentatives = _userRepository.GetAllUsers(supplier);
                if (allRepresentatives.IsNullOrEmpty())
                {
                    return visibleBranches;
                }

                // A sales rep outside inventory and rep modes also gets an empty list.
                if (_appConfigurationService.IsInventory || _appConfigurationService.IsRep)
                {
                    //get visible branches - counter
                    var allBranchesDict = allBranches.ToDictionary(b => b.Id, b => b);
                    List<WpUser> allBranchUsers = GetBranchUsers(allRepresentatives);
                    // Each user holding a branch role adds the branch named by its BranchId. Users
                    // whose BranchId is not among the loaded branches add nothing.
                    foreach (var i in allBranchUsers)
                    {
                        if (allBranchesDict.ContainsKey(i.BranchId) && allBranchesDict[ i.BranchId] != null)
                        {
                            visibleBranches.Add(allBranchesDict[i.BranchId]);
                        }
                    }

                    if(_appConfigurationService.IsRep)
                    {
                        //get visible customer branches
                        var allCustomerBranchesDict = allBranches.ToList().Where(b => !string.IsNullOrEmpty(b.LocationCode)).ToDictionary(b => b.LocationCode, b => b);
                        var allCustomersWithAgentCode = allRepresentatives.Where(i => i.IsCustomer);
                        foreach (var i in allCustomersWithAgentCode)
                        {
                            // A customer with DebtorCode "C1" adds the branch whose LocationCode
                            // is "C1". Repeats from either loop are removed afterwards by branch
                            // Id.
                            if (i.DebtorCode != null && allCustomerBranchesDict.ContainsKey(i.DebtorCode) && allCustomerBranchesDict[i.DebtorCode] != null)
                            {
                                visibleBranches.Add(allCustomerBranchesDict[i.DebtorCode]);
                            }
                        }
                    }

                    //distinct visible branches
                    visibleBranches = visibleBranches.DistinctBy(i => i.Id).ToList();
                }

            }
            PrintingService.PrintDebugInfo("todo: debug: visibleBranches count:" + visibleBranches.Count.ToString());
            return visibleBranches;
        }


        /// <summary>
        /// A user counts as a branch user when any of its role ids contains the substring "branch".
        /// Users with no roles are skipped.
        /// </summary>
        private List<WpUser> GetBranchUsers(IList<WpUser> allRepresentatives)
        {
            var visibleBranchUsers = new List<WpUser>();
            if (allRepresentatives.IsNullOrEmpty())
            {
                return visibleBranchUsers;
            }

            foreach (var user in allRepresentatives)
            {
                var roles = user.Roles;
                if (roles.IsNullOrEmpty())
                {
                    continue;
                }
                // A user with several matching roles is added once per role. The caller's
                // DistinctBy on branch Id absorbs those repeats.
                foreach (var r in roles)
                {
                    var roleId = r.Id;
                    if (!string.IsNullOrEmpty(roleId) && roleId.Contains("branch"))
                    {
                        visibleBranchUsers.Add(user);
                    }
                }
            }

            return visibleBranchUsers;
        }
    }
}
