/*
 * Declares the per-Supplier user contract: synchronous lookups of representatives, drivers,
 * customers, suppliers, branches and consumers, together with async FetchAndCache methods that
 * pull users from the cloud into local storage. Users to visit are looked up by a single date or a
 * date range. Several fetch paths share a name and differ by cache mode, API version, pagination
 * or delta loading. A separate in-memory customer list backs paged customer search.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    public interface IUserRepository
    {
        WpUser GetUser(Supplier supplier, int id);
        WpUser GetUserByEmail(Supplier supplier, string email);
        WpUser GetRepresentative(Supplier supplier, int id);
        IList<WpUser> GetRepresentatives(Supplier supplier);
        IList<WpUser> GetDrivers(Supplier supplier);
        /// <summary>
        /// Retrieves user list.
        /// </summary>
        /// <param name="isCustomer">True if to include customers; otherwise exclude all cusomers (Default null: include both customers and non-customers).</param>
        IList<WpUser> GetUsers(Supplier supplier, string filterText = null, bool? isCustomer = null);
        IList<WpUser> GetAllUsers(Supplier supplier);
        /// <summary>
        /// Takes a list of ids and returns a list of WpUser.
        /// </summary>
        IList<WpUser> GetUsersByIds(Supplier supplier, IList<int> userIds);
        IList<WpUser> GetSuppliers(Supplier supplier, string filterText = null);
        IList<WpUser> GetBranchesAsUsers(Supplier supplier);
        /// <summary>
        /// filterText defaults to null; the next overload takes a from and to date instead and has
        /// no filter.
        /// </summary>
        IList<UserToVisit> GetUsersToVisit(Supplier supplier, DateTime date, string filterText = null);
        IList<UserToVisit> GetUsersToVisitBasedOnDateRange(Supplier supplier,DateTime fromDate, DateTime toDate);
        void AddOrUpdateUserToLocalDatabase(Supplier supplier, WpUser user);
        Task<WpUser> FetchAndCacheUserAsync(Supplier supplier, int userId);
        Task<IList<WpUser>> FetchAndCacheUsersAsync(Supplier supplier, IList <int> userIds);
        /// <summary>
        /// Takes both the id list and the user list and returns a user list.
        /// </summary>
        IList<WpUser> CacheUsersFromJp(Supplier supplier, IList<int> userIds, IList<WpUser> users);
        void CacheUserToVisitFromJp(Supplier supplier, IList<DateTime> dates, Models.Laravel.LvJourneyPlanList fetchedData, int fromRepresentativeId);
        /// <summary>
        /// Two fetch variants for one user that differ only in cache mode, files or database.
        /// </summary>
        Task<WpUser> FetchUserApiCacheFilesModeAsync(Supplier supplier, int userId);
        Task<WpUser> FetchUserApiCacheDbModeAsync(Supplier supplier, int userId);
        /// <summary>
        /// Overload keyed by email instead of id, with isCloudVersion2 defaulting to false.
        /// </summary>
        Task<WpUser> FetchAndCacheUserAsync(Supplier supplier, string email, bool isCloudVersion2 = false);
        /// <summary>
        /// isForced defaults to false; an overload with the same name also takes an updatedAtMin
        /// bound.
        /// </summary>
        Task FetchAndCacheRepresentativeUsersAsync(Supplier supplier, int representativeId, bool isForced = false);
        /// <summary>
        /// Fetches the data of all the users filtered by date (filter can be changed in parameter updatedAtMin)
        /// </summary>
        Task FetchAndCacheRepresentativeUsersAsync(Supplier supplier, int representativeId, DateTime updatedAtMin, bool isForced = false);
        int GetRepresentativeUsersCount(Supplier supplier);
        /// <summary>
        /// Overloads accept one date or a list of dates, and the Version2 variant takes only the
        /// list form.
        /// </summary>
        Task FetchAndCacheRepresentativeUsersToVisitAsync(Supplier supplier, int representativeId, DateTime date);
        Task FetchAndCacheRepresentativeUsersToVisitAsync(Supplier supplier, int representativeId, IList<DateTime> dates);
        Task FetchAndCacheRepresentativeUsersToVisitVersion2Async(Supplier supplier, int representativeId, IList<DateTime> dates);
        /// <summary>
        /// tripId is optional and defaults to null.
        /// </summary>
        bool ShouldUserBeVisited(Supplier supplier, DateTime date, int userId, int? tripId = null);
        /// <summary>
        /// existingUser defaults to null.
        /// </summary>
        Task<WpUser> UpdateUserDetailsAsync(Supplier supplier, WpUser currentUser, WpUser existingUser = null);
        Task<WpUser> AddNewUserAsync(Supplier supplier, WpUser newUser);
        Task FetchAndCacheRepresentativesAsync(Supplier supplier);
        Task FetchAndCacheDriversAsync(Supplier supplier);
        WpUser GetBranchUser(Supplier supplier, int branchId);
        IList<WpUser> GetBranchUsers(Supplier supplier);
        IList<WpUser> GetAllCustomers(Supplier supplier);
        /// <summary>
        /// Memory pagination for search (set all customer users to memory first before using this method).
        /// </summary>
        IList<WpUser> GetCustomers(Supplier supplier, int pageIndex, int pageSize);
        /// <summary>
        /// Takes a customer list with no Supplier; GetCustomers is documented to need customers set
        /// in memory before paging.
        /// </summary>
        void UpdateMemoryCustomers(IList<WpUser> customers);
        IList<WpUser> GetConsumers(Supplier supplier);
        Task<IList<WpUser>> FetchAndCacheRepresentativeUsersFromCachedApiAsync(Supplier supplier, int representativeId, bool isForced = false);
        /// <summary>
        /// Adds an updatedAtMin bound and an isDeltaLoad flag, defaulting to false, to the
        /// cached-API fetch.
        /// </summary>
        Task<IList<WpUser>> FetchAndCacheRepresentativeUsersFromCachedPaginationApiAsync(Supplier supplier, int representativeId, DateTime updatedAtMin, bool isForced = false, bool isDeltaLoad = false);
        Task<IList<WpUser>> FetchAndCacheConsumerUsersFromCachedApiAsync(Supplier supplier, bool isForced = false);
        /// <summary>
        /// Returns a bool from the send; receiver, message and title are all required.
        /// </summary>
        Task<bool> SendPushToConsumerAsync(Supplier supplier, WpUser receiver, string message, string title);
        /// <summary>
        /// isDirect has no default, so callers must always pass it.
        /// </summary>
        Task<IList<WpUser>> FetchAndCacheConsumerUsersWithSearchFromCachedApiAsync(Supplier supplier, int representativeId, string search, bool isDirect);
        /// <summary>
        /// Returns a plain Task with no result and takes the customer object to annotate.
        /// </summary>
        Task AnnotateEditModeCustomerProductLicensesData(Supplier supplier, WpUser cartCustomer);
    }
}
