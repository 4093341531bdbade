/*
 * Reads and refreshes user records for a supplier. Local reads and writes go through the database
 * service, keyed by the supplier's subdomain. Some lists are also kept in the memory cache under
 * string keys ("representatives", "all_customers", "consumers", "drivers") that the getters and
 * the fetchers share, so a fetch changes what a later getter returns. Fetches pull users through
 * the fetch service, pass them to the integrity service's Annotate, then upsert or replace them
 * locally, and several fall back to local data when a web exception occurs. Some refreshes run
 * under the cooldown service or hold their in-flight task in a property, so overlapping callers
 * share one run.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Containers;
using Alvevo.Arclight.Base.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.SharedLibrary.ExtensionMethods;
using Alvevo.SharedLibrary.Services;
using LiteDB;
using Xamarin.Forms;

// ReSharper disable PossibleInvalidOperationException

namespace Alvevo.Arclight.Base.Core.Repositories
{
    /// <summary>
    /// Every method takes the Supplier explicitly and uses its Subdomain to pick the local store.
    /// The in-flight task properties below belong to the instance, so they only keep overlapping
    /// calls on this same instance to one run.
    /// </summary>
    public class UserRepository : IUserRepository
    {
        /// <summary>
        /// Page arguments passed as-is to the fetch service by
        /// FetchAndCacheRepresentativeUsersFromCachedApiAsync; that is their only use here.
        /// </summary>
        public const int CustomerPageIndex = 0;
        public const int CustomerPageSize = -1;
        private readonly IMemoryCacheService _memoryCache;
        private readonly ISettingsService _settings;
        private readonly ISessionService _session;
        private readonly IDatabaseService _database;
        private readonly IFetchService _fetch;
        private readonly IUserIntegrityService _userIntegrity;
        private readonly ICooldownService _cooldown;

        public UserRepository(IMemoryCacheService memoryCache, ISettingsService settings, ISessionService session, IDatabaseService database, IFetchService fetch, IUserIntegrityService userIntegrity, ICooldownService cooldown)
        {
            _memoryCache = memoryCache;
            _settings = settings;
            _session = session;
            _database = database;
            _fetch = fetch;
            _userIntegrity = userIntegrity;
            _cooldown = cooldown;
        }

        /// <summary>
        /// True only when both cloud flags are set; a missing journey plan or product section
        /// counts as false. The value is read again on every call, so it follows setting changes,
        /// and it is passed to most API fetches to request product license data.
        /// </summary>
        public bool IncludeCustomerProductLicenses =>
            (_settings.CloudSettings.SettingsJourneyPlan?.Version2 ?? false)
            &&
            (_settings.CloudSettings.Product?.EnableProductLicense ?? false);

        public WpUser GetUser(Supplier supplier, int id)
        {
            // Reads the default user collection; GetRepresentative reads the separate
            // "Representative" collection instead.
            return _database.GetById<WpUser>(supplier.Subdomain, id);
        }

        public WpUser GetUserByEmail(Supplier supplier, string email)
        {
            if (email == null) return null;

            // Both sides are lower-cased, the input here and the stored Email through LOWER in the
            // query, so the match ignores case.
            email = email.ToLower();

            var query = LiteDbQueryBuilder.NewQuery();
            query = query.Equals("LOWER($.Email)", email);

            // GetOne yields a single record, so duplicate emails differing only in case resolve to
            // whichever one the database returns.
            return _database.GetOne<WpUser>(supplier.Subdomain, query.ToQuery());
        }

        public WpUser GetRepresentative(Supplier supplier, int id)
        {
            return _database.GetById<WpUser>(supplier.Subdomain, "Representative", id);
        }

        public IList<WpUser> GetRepresentatives(Supplier supplier)
        {
            // The "representatives" key is also written by FetchAndCacheRepresentativesAsync and
            // the pagination fetch, so this can return their lists without reading the
            // "Representative" collection.
            var customers = _memoryCache.UpdateMemoryFromDb("representatives", new List<WpUser>(), () =>
            {
                return _database.GetAll<WpUser>(supplier.Subdomain, "Representative");
            });

            return customers;
        }

        public IList<WpUser> GetDrivers(Supplier supplier)
        {
            // Shares the "drivers" key with FetchAndCacheDriversAsync, which fills both the key
            // and the "Drivers" collection.
            var customers = _memoryCache.UpdateMemoryFromDb("drivers", new List<WpUser>(), () =>
            {
                return _database.GetAll<WpUser>(supplier.Subdomain, "Drivers");
            });

            return customers;
        }

        public IList<WpUser> GetUsers(Supplier supplier, string filterText = null, bool? isCustomer = null)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();

            // A null isCustomer adds no condition, so customers and non-customers are both
            // returned.
            if (isCustomer.HasValue)
            {
                queryBuilder.Equals(nameof(WpUser.IsCustomer), isCustomer);
            }

            if (!string.IsNullOrWhiteSpace(filterText))
            {
                // The expressions below compare against lower-cased fields, so the filter text is
                // lower-cased to make the search ignore case.
                filterText = filterText.ToLower();

                queryBuilder.Or(
                    LiteDbQueryBuilder.NewQuery().Contains(WpUser.BillingAddressCompanyLowerExpression, filterText).ToQuery(),
                    LiteDbQueryBuilder.NewQuery().Contains(WpUser.BillingAddressPhoneLowerExpression, filterText).ToQuery(),
                    LiteDbQueryBuilder.NewQuery().Contains(WpUser.DebtorCodeToLowerExpression, filterText).ToQuery(),
                    LiteDbQueryBuilder.NewQuery().Contains(WpUser.EmailLowerExpression, filterText).ToQuery(),
                    LiteDbQueryBuilder.NewQuery().Contains(WpUser.FullNameLowerExpression, filterText).ToQuery());
            }

            // Range 0 to int.MaxValue, so no match is cut off; the same bounds are used by every
            // list query in this class.
            return _database.Get<WpUser>(supplier.Subdomain, queryBuilder.ToQuery(), 0, int.MaxValue);
        }

        public IList<WpUser> GetAllUsers(Supplier supplier)
        {
            // Every stored document has an _id, so this condition matches all users in the default
            // collection.
            var queryBuilder = LiteDbQueryBuilder.NewQuery().Not("_id", null);

            return _database.Get<WpUser>(supplier.Subdomain, queryBuilder.ToQuery(), 0, int.MaxValue);
        }

        public IList<WpUser> GetUsersByIds(Supplier supplier, IList<int> userIds)
        {
            // Null or empty input returns a new empty list without touching the database.
            if (userIds.IsNullOrEmpty()) return new List<WpUser>();

            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            // The int ids are wrapped as BsonValue because the In condition compares against
            // LiteDB values.
            queryBuilder.In("_id", userIds.Select(x => new BsonValue(x)).ToArray());

            return _database.Get<WpUser>(supplier.Subdomain, queryBuilder.ToQuery(), 0, int.MaxValue);
        }

        public IList<WpUser> GetAllCustomers(Supplier supplier)
        {
            // Same key and same IsCustomer query as GetCustomers, so both return the one cached
            // list; the pagination fetch and UpdateMemoryCustomers overwrite it.
            return _memoryCache.UpdateMemoryFromDb("all_customers", new List<WpUser>(), () =>
             {
                 var queryBuilder = LiteDbQueryBuilder.NewQuery();
                 queryBuilder.Equals(nameof(WpUser.IsCustomer), true);

                 return _database.Get<WpUser>(supplier.Subdomain, queryBuilder.ToQuery(), 0, int.MaxValue);
             });
        }

        public IList<WpUser> GetSuppliers(Supplier supplier, string filterText = null)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            // Unlike GetUsers, the supplier condition is always applied; the optional text filter
            // is added to the same builder.
            queryBuilder.Equals(nameof(WpUser.IsSupplier), true);

            if (!string.IsNullOrWhiteSpace(filterText))
            {
                filterText = filterText.ToLower();

                queryBuilder.Or(
                    LiteDbQueryBuilder.NewQuery().Contains(WpUser.BillingAddressCompanyLowerExpression, filterText).ToQuery(),
                    LiteDbQueryBuilder.NewQuery().Contains(WpUser.BillingAddressPhoneLowerExpression, filterText).ToQuery(),
                    LiteDbQueryBuilder.NewQuery().Contains(WpUser.DebtorCodeToLowerExpression, filterText).ToQuery(),
                    LiteDbQueryBuilder.NewQuery().Contains(WpUser.EmailLowerExpression, filterText).ToQuery(),
                    LiteDbQueryBuilder.NewQuery().Contains(WpUser.FullNameLowerExpression, filterText).ToQuery());
            }

            return _database.Get<WpUser>(supplier.Subdomain, queryBuilder.ToQuery(), 0, int.MaxValue);
        }

        public IList<WpUser> GetBranchesAsUsers(Supplier supplier)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            queryBuilder.Equals(nameof(WpUser.IsBranch), true);

            return _database.Get<WpUser>(supplier.Subdomain, queryBuilder.ToQuery(), 0, int.MaxValue);
        }

        public IList<UserToVisit> GetUsersToVisit(Supplier supplier, DateTime date, string filterText = null)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            // Matches the stored Date exactly, so the time part of the passed date has to equal
            // the stored one.
            queryBuilder.Equals(nameof(UserToVisit.Date), date);

            if (!string.IsNullOrWhiteSpace(filterText))
            {
                filterText = filterText.ToLower();

                // These field names are written as strings because they address UserToVisit rows,
                // not WpUser.
                queryBuilder.Or(
                    LiteDbQueryBuilder.NewQuery().Contains("UserBillingAddressCompanyLowerExpression", filterText).ToQuery(),
                    LiteDbQueryBuilder.NewQuery().Contains("UserBillingAddressPhoneLowerExpression", filterText).ToQuery(),
                    LiteDbQueryBuilder.NewQuery().Contains("UserDebtorCodeToLowerExpression", filterText).ToQuery(),
                    LiteDbQueryBuilder.NewQuery().Contains("UserEmailLowerExpression", filterText).ToQuery(),
                    LiteDbQueryBuilder.NewQuery().Contains("UserFullNameLowerExpression", filterText).ToQuery());
            }

            return _database.Get<UserToVisit>(supplier.Subdomain, queryBuilder.ToQuery(), 0, int.MaxValue);
        }
        public IList<UserToVisit> GetUsersToVisitBasedOnDateRange(Supplier supplier, DateTime fromDate, DateTime toDate)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            // Both bounds are inclusive, so rows dated exactly fromDate or toDate are included.
            queryBuilder.GreaterThanOrEqual(nameof(UserToVisit.Date), fromDate);
            queryBuilder.LessThanOrEqual(nameof(UserToVisit.Date), toDate);
            return _database.Get<UserToVisit>(supplier.Subdomain, queryBuilder.ToQuery(), 0, int.MaxValue);
        }
        public void AddOrUpdateUserToLocalDatabase(Supplier supplier, WpUser user)
        {
            _database.Upsert(supplier.Subdomain, user);
        }

        public async Task<WpUser> FetchAndCacheUserAsync(Supplier supplier, int userId)
        {
            try
            {
                var fetchedData = await FetchUserApiCacheDbModeAsync(supplier, userId);

                // A null API result gives an empty WpUser rather than null, so callers can read
                // properties without a null check.
                if (fetchedData == null) return new WpUser();

                // Annotate runs before the upsert so the stored copy carries the same annotations
                // as the returned one.
                _userIntegrity.Annotate(fetchedData);
                _database.Upsert(supplier.Subdomain, fetchedData);

                return fetchedData;
            }
            catch (Exception e) when (e.IsWebException())
            {
                // On a network failure the last locally stored copy is returned instead, which is
                // null if the user was never cached.
                return GetUser(supplier, userId);
            }
        }

        public async Task<IList<WpUser>> FetchAndCacheUsersAsync(Supplier supplier, IList<int> userIds)
        {
            try
            {
                // On a web exception the catch below returns the local copies of the same ids via
                // GetUsersByIds.
                var fetchedData = await FetchUsersApiCacheDbModeAsync(supplier, userIds);

                if (fetchedData != null && fetchedData.Any())
                {
                    _userIntegrity.Annotate(fetchedData);
                }

                _database.Upsert(supplier.Subdomain, fetchedData);

                return fetchedData;
            }
            catch (Exception e) when (e.IsWebException())
            {
                return GetUsersByIds(supplier, userIds);
            }
        }

        public IList<WpUser> CacheUsersFromJp(Supplier supplier, IList<int> userIds, IList<WpUser> users)
        {
            try
            {
                // Users handed over from a journey plan response are annotated and stored; userIds
                // is only used to read local copies in the web-exception fallback.
                _userIntegrity.Annotate(users);
                _database.Upsert(supplier.Subdomain, users);

                return users;
            }
            catch (Exception e) when (e.IsWebException())
            {
                return GetUsersByIds(supplier, userIds);
            }
        }

        public void CacheUserToVisitFromJp(Supplier supplier, IList<DateTime> dates, LvJourneyPlanList fetchedData, int fromRepresentativeId)
        {
            // dates must be non-empty, since First and Last throw otherwise; the local rows from
            // the first to the last date are read first so the bulk replace can swap them out.
            var currentData = GetUsersToVisitBasedOnDateRange(supplier, dates.First(), dates.Last());
            // The visit rows are replaced before the embedded users are cached, so each
            // UserToVisit is built from fetchedData.Users.
            ReplaceRepresentativeUsersToVisitToLocalDatabaseVersion2(supplier, currentData, fetchedData, fromRepresentativeId);
            CacheWpUsersFromRepresentativeUsersToVisit(supplier, fetchedData.Users);
        }

        /// <summary>
        /// Uses the plain GetUserAsync endpoint, while the Db-mode variants below use the cached
        /// API V4 endpoint and pass IncludeCustomerProductLicenses.
        /// </summary>
        public async Task<WpUser> FetchUserApiCacheFilesModeAsync(Supplier supplier, int userId)
        {
            return await _fetch.GetUserAsync(supplier, userId);
        }

        public async Task<WpUser> FetchUserApiCacheDbModeAsync(Supplier supplier, int userId)
        {
            return await _fetch.GetUserFromCachedApiV4Async(supplier, userId, IncludeCustomerProductLicenses);
        }

        public async Task<IList<WpUser>> FetchUsersApiCacheDbModeAsync(Supplier supplier, IList<int> userIds)
        {
            return await _fetch.GetUsersFromCachedApiV4Async(supplier, userIds, IncludeCustomerProductLicenses);
        }

        public async Task<WpUser> FetchAndCacheUserAsync(Supplier supplier, string email, bool isCloudVersion2 = false)
        {
            // The fetched user is upserted as returned, without the Annotate step used by the
            // id-based overload.
            var fetchedData = await _fetch.GetUserAsync(supplier, email, isCloudVersion2, true);
            _database.Upsert(supplier.Subdomain, fetchedData);
            return fetchedData;
        }

        public async Task FetchAndCacheRepresentativeUsersAsync(Supplier supplier, int representativeId, bool isForced = false)
        {
            // The overload without updatedAtMin uses the single-call cached API path; the one
            // below uses the paginated path.
            await FetchAndCacheRepresentativeUsersFromCachedApiAsync(supplier, representativeId, isForced);
        }

        public async Task FetchAndCacheRepresentativeUsersAsync(Supplier supplier, int representativeId, DateTime updatedAtMin, bool isForced = false)
        {
            await FetchAndCacheRepresentativeUsersFromCachedPaginationApiAsync(supplier, representativeId, updatedAtMin, isForced);
        }

        public int GetRepresentativeUsersCount(Supplier supplier)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            // Counts customers in the local default collection only; no API call is made.
            queryBuilder.Equals("IsCustomer", true);

            return _database.Count<WpUser>(supplier.Subdomain, queryBuilder.ToQuery());
        }

        public async Task<IList<WpUser>> FetchAndCacheRepresentativeUsersFromCachedApiAsync(Supplier supplier, int representativeId, bool isForced = false)
        {
            // The refresh runs through the cooldown service under "representative_users" with 30
            // as its interval argument; isForced is passed through to it.
            return await _cooldown.Run(supplier, "representative_users", async () =>
            {
                var fetchedData = await _fetch.GetRepresentativeUsersFromCachedApiV4Async(supplier, representativeId, CustomerPageIndex, CustomerPageSize, IncludeCustomerProductLicenses);

                // An empty API result returns early, so the local collection is not replaced with
                // nothing.
                if (!fetchedData.Any()) return new List<WpUser>();

                // If the session's selected customer is in the new data, it is swapped for the
                // fresh instance so the session sees updated fields.
                var customer = fetchedData.FirstOrDefault(user => user.Id == _session.SelectedCustomer?.Id);

                if (customer != null) _session.SetSelectedCustomer(customer);

                _userIntegrity.Annotate(fetchedData);
                // ReplaceAll swaps the whole default collection for the fetched set, so users
                // missing from the response are removed locally.
                _database.ReplaceAll(supplier.Subdomain, fetchedData);

                return fetchedData;
            }, 30, isForced);
        }

        public async Task<IList<WpUser>> FetchAndCacheConsumerUsersFromCachedApiAsync(Supplier supplier, bool isForced = false)
        {
            // Same pattern as the representative refresh, under the "consumers_users" cooldown
            // key, fetching users with the "consumer" role.
            return await _cooldown.Run(supplier, "consumers_users", async () =>
            {
                var fetchedData = new List<WpUser>();

                var apiResult = await _fetch.GetUsersFromCachedApiV4Async(supplier, new List<string> { "consumer" }, IncludeCustomerProductLicenses);
                fetchedData = new List<WpUser>(apiResult);

                if (!fetchedData.Any()) return new List<WpUser>();

                _userIntegrity.Annotate(fetchedData);
                // The "consumers" memory key is updated together with the database so GetConsumers
                // returns this list.
                _memoryCache.SetObject("consumers", fetchedData);
                _database.ReplaceAll(supplier.Subdomain, fetchedData);

                return fetchedData;
            }, 30, isForced);
        }

        /// <summary>
        /// Holds the running pagination refresh so a second caller awaits it instead of starting
        /// another; it is set back to null once awaited.
        /// </summary>
        private Task<List<WpUser>> FetchAndCacheRepresentativeUsersFromCachedPaginationApiTask { get; set; }

        public async Task<IList<WpUser>> FetchAndCacheRepresentativeUsersFromCachedPaginationApiAsync(Supplier supplier, int representativeId, DateTime updatedAtMin, bool isForced = false, bool isDeltaLoad = false)
        {
            var fetchedData = new List<WpUser>();
            // A delta load always counts as forced, so it passes the cooldown; the isDeltaLoad
            // checks below still keep it from wiping the local data.
            isForced = isDeltaLoad ? isDeltaLoad : isForced;

            // A faulted task from an earlier run is dropped so this call starts a fresh run
            // instead of awaiting the failure again.
            if (FetchAndCacheRepresentativeUsersFromCachedPaginationApiTask != null && FetchAndCacheRepresentativeUsersFromCachedPaginationApiTask.IsFaulted)
            {
                FetchAndCacheRepresentativeUsersFromCachedPaginationApiTask = null;
            }

            if (FetchAndCacheRepresentativeUsersFromCachedPaginationApiTask == null)
            {
                // Captured by the closure and set false after the first page, so the special
                // page-size reset below happens only once per run.
                bool isFirstApiFetchLessLimit = true;
                FetchAndCacheRepresentativeUsersFromCachedPaginationApiTask = Task.Run(async () =>
                {
                    return await _cooldown.Run(supplier, "representative_users_pagination", async () =>
                    {
                        var userService = new UserService();
                        // Page size for the pages after the first; it comes from cloud settings
                        // and is 0 when any part of that path is missing.
                        var limit = _settings?.CloudSettings?.Users?.UserPaginationLimit ?? 0;
                        var page = 1;
                        // Size of the very first request; after that count is rebuilt from limit
                        // and page.
                        var count = 100;
                        var isFirstFetch = true;
                        var updatedAtMinString = UpdatedAtMinStringFormatConverter(updatedAtMin);
                        var orderBy = "asc";
                        // The current representatives, from memory or the "Representative"
                        // collection, serve as the starting timestamp and, for a delta load, as
                        // the list to merge into.
                        var users = GetRepresentatives(supplier);
                        var hasExistingUsers = users.Any();
                        var isNewUsersFetchable = true;
                        // A delta load with existing users starts from the cached list so new
                        // pages update it in place; otherwise the list starts empty.
                        fetchedData = isDeltaLoad && hasExistingUsers ? users.ToList() : new List<WpUser>();

                        // A forced full reload wipes the default user collection and both memory
                        // lists, then sends "CustomerListRemoved" with an empty list before
                        // fetching.
                        if (isForced && !isDeltaLoad)
                        {
                            _database.DeleteAll<WpUser>(supplier.Subdomain);
                            _memoryCache.SetObject("representatives", new List<WpUser>());
                            _memoryCache.SetObject("all_customers", new List<WpUser>());
                            MessagingCenter.Send<object, IList<WpUser>>(this, "CustomerListRemoved", new List<WpUser>());
                        }

                        // Normal and delta loads resume from the newest timestamp among cached
                        // users; a forced full reload starts from DateTime tick 0 so every user is
                        // requested again.
                        if (!isForced || isDeltaLoad)
                        {
                            if (hasExistingUsers)
                            {
                                updatedAtMinString = GetLatestUpdatedAtMinString(users);
                            }
                        }
                        else
                        {
                            updatedAtMinString = UpdatedAtMinStringFormatConverter(new DateTime(0));
                        }

                        // Each pass requests one batch; the loop ends when a batch is empty, a
                        // batch is smaller than the requested count, or the session switches to
                        // another supplier.
                        while (isNewUsersFetchable)
                        {
                            IList<WpUser> fetchData ;
                            
                            if (isFirstFetch)
                            {
                                // The first request sends only an offset of 0 and a count, with no
                                // order or timestamp filter.
                                fetchData = await _fetch.GetRepresentativeUsersFromCachedApiV4Async(supplier, representativeId, 0, count, IncludeCustomerProductLicenses);
                            }
                            else
                            {
                                // Later requests ask for users in ascending order from
                                // updatedAtMinString onward, always from offset 0, so the window
                                // moves by timestamp rather than by page.
                                fetchData = await _fetch.GetRepresentativeUsersFromCachedApiV4Async(supplier, representativeId, 0, count, orderBy, updatedAtMinString, IncludeCustomerProductLicenses);
                            }

                            // If the session's supplier no longer matches this supplier, the loop
                            // stops, so a supplier switch cannot mix one supplier's users into
                            // another's store.
                            if (_session.Supplier != null && _session.Supplier.Subdomain.Contains(supplier.Subdomain))
                            {
                                if (fetchData.Any() == false)
                                {
                                    isNewUsersFetchable = false;
                                    break;
                                }

                                _userIntegrity.Annotate(fetchData);

                                // Annotation sets LastUpdateForPagination on each user, which
                                // GetLatestUpdatedAtMinString uses to pick users for the next
                                // timestamp.
                                userService.AnnotateLastUpdateForPagination(fetchData);

                                // A short batch, for example 40 users when 50 were asked for,
                                // means no more data, so this pass is the last.
                                if (fetchData.Any() && fetchData.Count < count) isNewUsersFetchable = false;

                                // The first batch keeps the starting timestamp; later batches move
                                // it to the newest LastUpdate in the batch.
                                var latestUpdatedAtMin = isFirstFetch ? updatedAtMinString : GetLatestUpdatedAtMinString(fetchData);

                                //Things changed around may happen... Newly created records have bigger count and most of them will get 
                                //changed in this process... But I like it. Less surprise at runtime.
                                if (latestUpdatedAtMin.Contains(updatedAtMinString, StringComparison.OrdinalIgnoreCase)) // Equals seems not working.
                                {
                                    // If the timestamp did not move, every returned user shares
                                    // it, so the window grows to keep the loop from repeating the
                                    // same rows; with limit 50, count goes 50, 100, 150.
                                    page++;
                                    count = limit * page;
                                }
                                else
                                {
                                    // Once the timestamp moves forward, the window shrinks back to
                                    // one page of limit users.
                                    page = 1;
                                    count = limit * page;
                                }

                                updatedAtMinString = latestUpdatedAtMin;

                                // Merges the batch into the running list by Id: new users are
                                // appended and known ones are replaced, so a user updated twice
                                // keeps only its latest copy.
                                foreach (var data in fetchData) //Replace existing users with new users data for the session.
                                {
                                    if (fetchedData.Any(i => i.Id.Equals(data.Id)) == false)
                                    {
                                        fetchedData.Add(data);
                                    }
                                    else
                                    {
                                        var index = fetchedData.FindIndex(i => i.Id.Equals(data.Id));
                                        fetchedData[index] = data;
                                    }
                                }

                                //Write to local DB.
                                _database.Upsert(supplier.Subdomain, fetchData); 
                                // Memory is refreshed after every batch, so GetRepresentatives and
                                // the customer getters show partial results while the loop is
                                // still running.
                                _memoryCache.SetObject("representatives", fetchedData);
                                // The customer list is taken from the merged list by IsCustomer
                                // and written to "all_customers".
                                var customers = fetchedData.Where(i => i.IsCustomer).ToList();
                                _memoryCache.SetObject("all_customers", customers);
                                // Subscribers receive only this batch, not the merged list.
                                MessagingCenter.Send<object, IList<WpUser>>(this, "CustomerListAdded", fetchData);
                                
                                // After the first pass count is reset to limit, whatever the
                                // branch above set, so the first request can be 100 while later
                                // ones use the settings limit.
                                if (isFirstApiFetchLessLimit)
                                {
                                    page = 1;
                                    count =  limit * page;
                                    isFirstApiFetchLessLimit = false;
                                }

                                isFirstFetch = false;
                            }
                            else
                            {
                                // The session switched supplier, so the loop is left without
                                // storing this batch.
                                break;
                            }
                        }
                        
                        // Refreshes the session's selected customer with its newest instance, as
                        // the non-paginated refresh does.
                        var customer = fetchedData.FirstOrDefault(user => user.Id == _session.SelectedCustomer?.Id);
                        if (customer != null) _session.SetSelectedCustomer(customer);
                        
                        // 1440 is passed as the cooldown interval argument, along with the
                        // combined forced flag.
                        return fetchedData;
                    }, 1440, isForced);
                });

                // The caller that started the run awaits it and then clears the property so the
                // next call can start a new run.
                await FetchAndCacheRepresentativeUsersFromCachedPaginationApiTask;

                FetchAndCacheRepresentativeUsersFromCachedPaginationApiTask = null;
            }
            else
            {
                // A run was already in progress, so this caller waits for it instead of starting a
                // second one.
                await FetchAndCacheRepresentativeUsersFromCachedPaginationApiTask;

                FetchAndCacheRepresentativeUsersFromCachedPaginationApiTask = null;
            }

            // The result is read again through GetRepresentatives, so callers get the memory list
            // the run left behind, or the cached one when the cooldown skipped the run.
            return GetRepresentatives(supplier);
        }
        
        private string GetLatestUpdatedAtMinString(IList<WpUser> users)
        {
            // Only users whose LastUpdateForPagination is set are considered; with none, the
            // result falls back to DateTime tick 0.
            var validUsers = users.Where(i => !i.LastUpdateForPagination.IsNullOrEmpty());
            var latestUpdatedAtMinDateTime = validUsers.Any()
                ? validUsers.Max(i => DateTime.Parse(i.LastUpdate))
                : new DateTime(0);
            // The newest value is converted to UTC because the format below writes a literal Z.
            var convertedDateTime = latestUpdatedAtMinDateTime.ToUniversalTime();
            var latestUpdatedAtMinString = UpdatedAtMinStringFormatConverter(convertedDateTime);
            return latestUpdatedAtMinString;
        }

        private string UpdatedAtMinStringFormatConverter(DateTime dateTime)
        {
            // The separators are quoted so they are written as literal characters rather than the
            // culture's time separator; HH gives 24-hour time and fff milliseconds.
            return dateTime.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'");
        }

        public async Task<IList<WpUser>> FetchAndCacheConsumerUsersWithSearchFromCachedApiAsync(Supplier supplier, int representativeId, string search, bool isDirect)
        {
            IList<WpUser> fetchedData;
            // isDirect searches all users with the "consumer" role; otherwise the search is
            // limited to the given representative. Both ask for at most 100 results.
            if (isDirect)
            {
                fetchedData = await _fetch.GetUsersFromCachedApiV4WithSearchAsync(supplier, search, 100, IncludeCustomerProductLicenses, new List<string> { "consumer" });
            }
            else
            {
                fetchedData = await _fetch.GetUsersFromCachedApiV4WithSearchAsync(supplier, representativeId, search, 100, IncludeCustomerProductLicenses);
            }

            // An empty search result returns early, so the cached consumers are not replaced by an
            // empty list.
            if (!fetchedData.Any()) return new List<WpUser>();

            _userIntegrity.Annotate(fetchedData);
            _memoryCache.SetObject("consumers", fetchedData);
            // The search result replaces the whole default collection and the "consumers" memory
            // list, so later reads return only the matched users.
            _database.ReplaceAll(supplier.Subdomain, fetchedData);

            return fetchedData;
        }

        public async Task FetchAndCacheRepresentativeUsersToVisitAsync(Supplier supplier, int representativeId, DateTime date)
        {
            // Local rows for the date are read before fetching, so the bulk replace can remove
            // rows that the API no longer returns.
            var currentData = GetUsersToVisit(supplier, date);
            var fetchedData = await _fetch.GetRepresentativeUsersToVisitsAsync(supplier, representativeId, date);
            ReplaceRepresentativeUsersToVisitToLocalDatabase(supplier, currentData, fetchedData);
            CacheWpUsersFromRepresentativeUsersToVisit(supplier, fetchedData);
        }
        private void CacheWpUsersFromRepresentativeUsersToVisit(Supplier supplier, IList<WpUsersToVisit> usersToVisits)
        {
            // Every user embedded in every day's list is flattened and stored, so a user on
            // several days is upserted more than once.
            IEnumerable<WpUser> wpUsers = usersToVisits.SelectMany(i => i.Users);
            _userIntegrity.Annotate(wpUsers.ToList());
            _database.Upsert(supplier.Subdomain, wpUsers);
        }
        private void CacheWpUsersFromRepresentativeUsersToVisit(Supplier supplier, IList<WpUser> users)
        {
            // Overload used with the Version2 journey plan data, where users come as one flat
            // list.
            _userIntegrity.Annotate(users.ToList());
            _database.Upsert(supplier.Subdomain, users);
        }

        public async Task FetchAndCacheRepresentativeUsersToVisitAsync(Supplier supplier, int representativeId, IList<DateTime> dates)
        {
            // dates must be non-empty; the local range runs from the first to the last element, so
            // the list is expected in ascending order.
            var currentData = GetUsersToVisitBasedOnDateRange(supplier, dates.First(), dates.Last());
            var fetchedData = await _fetch.GetRepresentativeUsersToVisitsAsync(supplier, representativeId, dates.ToArray());
            ReplaceRepresentativeUsersToVisitToLocalDatabase(supplier, currentData, fetchedData);
            CacheWpUsersFromRepresentativeUsersToVisit(supplier, fetchedData);
        }

        public async Task FetchAndCacheRepresentativeUsersToVisitVersion2Async(Supplier supplier, int representativeId, IList<DateTime> dates)
        {
            var currentData = GetUsersToVisitBasedOnDateRange(supplier, dates.First(), dates.Last());
            // The Version2 response carries visit entries that refer to users by id, plus a
            // separate user list, handled by the Version2 replace below.
            var fetchedData = await _fetch.GetRepresentativeUsersToVisitsVersion2Async(supplier, representativeId, dates.ToArray());
            ReplaceRepresentativeUsersToVisitToLocalDatabaseVersion2(supplier, currentData, fetchedData, representativeId);
            CacheWpUsersFromRepresentativeUsersToVisit(supplier, fetchedData.Users);
        }

        private void ReplaceRepresentativeUsersToVisitToLocalDatabase(Supplier supplier, IList<UserToVisit> currentData, IList<WpUsersToVisit> fetchedData)
        {
            var list = new List<UserToVisit>();
            foreach (var wpUsersToVisit in fetchedData)
            {
                // The index i is the user's position within that day's list, so each row keeps the
                // visiting order for its date.
                var userToVisits = wpUsersToVisit.Users.Select((user, i) => new UserToVisit(wpUsersToVisit.Date, i, user));
                list.AddRange(userToVisits);
            }

            // The rows read for the date or range are swapped for the newly built ones in a single
            // bulk call.
            _database.ReplaceBulk(supplier.Subdomain, currentData, list);
        }

        private void ReplaceRepresentativeUsersToVisitToLocalDatabaseVersion2(Supplier supplier, IList<UserToVisit> currentData,
            LvJourneyPlanList fetchedData, int FromRepresentativeId)
        {
            var list = new List<UserToVisit>();
            foreach (var lvUserToVisit in fetchedData.UsersToVisit)
            {
                // Each user id is resolved against fetchedData.Users with First, so every id in
                // UserIds must appear there or First throws; a null JourneyPlanId is stored as 0.
                var userToVisits = lvUserToVisit.UserIds.Select((userIdContainer, i) => new UserToVisit(
                    date:lvUserToVisit.Date, 
                    index:i, 
                    user:fetchedData.Users.First (x => x.Id == userIdContainer.Id), 
                    journeyPlanId:lvUserToVisit.JourneyPlanId ?? 0, 
                    tripId:lvUserToVisit.TripId,
                    fromRepresentativeId:FromRepresentativeId));
                list.AddRange(userToVisits);
            }
            
            _database.ReplaceBulk(supplier.Subdomain, currentData, list);
        }

        public bool ShouldUserBeVisited(Supplier supplier, DateTime date, int userId, int? tripId = null)
        {
            // Checks existence by building the id with UserToVisit.GenerateUniqueId from the date,
            // user id and optional trip id, with no separate date or user query.
            var collection = _database.GetProjectCollection<UserToVisit>(supplier.Subdomain);
            var id = UserToVisit.GenerateUniqueId(date, userId, tripId);
            return collection.Exists(userToVist => userToVist.Id == id);
        }

        public async Task<WpUser> UpdateUserDetailsAsync(Supplier supplier, WpUser currentUser, WpUser existingUser = null)
        {
            // The action owner is the existing user's email, or else the session user's email, or
            // else null.
            currentUser.ActionOwner = existingUser?.Email ?? _session?.CurrentUser?.Email ?? null;

            var userContainer = new WpUserContainer
            {
                User = currentUser
            };
            // Returns the API's answer without writing it to the local database.
            return await _fetch.PostUserAsync(supplier, currentUser.Id, userContainer);
        }

        public async Task<WpUser> AddNewUserAsync(Supplier supplier, WpUser newUser)
        {
            newUser.ActionOwner = _session?.CurrentUser?.Email ?? null;

            var userContainer = new WpUserContainer
            {
                User = newUser
            };
            // The server's copy replaces the local object, so the returned and stored user carries
            // any values the server assigned, such as its id.
            userContainer = await _fetch.PostNewUserAsync(supplier, userContainer);
            newUser = userContainer?.User;
            _userIntegrity.Annotate(newUser);
            AddOrUpdateUserToLocalDatabase(supplier, newUser);
            return newUser;
        }

        private Task FetchAndCacheRepresentativesTask { get; set; }

        public async Task FetchAndCacheRepresentativesAsync(Supplier supplier)
        {
            //Only 1 task running at a time.
            if (FetchAndCacheRepresentativesTask != null)
            {
                // A faulted or canceled run is dropped so this call can start a fresh one.
                if (FetchAndCacheRepresentativesTask.IsFaulted || FetchAndCacheRepresentativesTask.IsCanceled)
                {
                    FetchAndCacheRepresentativesTask = null;
                }
            }

            if (FetchAndCacheRepresentativesTask == null)
            {
                FetchAndCacheRepresentativesTask = Task.Run(async () =>
                {
                    // With no supplier the task finishes without fetching, and nothing in memory
                    // or the database changes.
                    if (supplier == null) return;

                    var fetchedData = new List<WpUser>();

                    // Fetches every user whose role is in WpUser.RepresentativeRoles, with license
                    // data when enabled.
                    var apiResult = await _fetch.GetUsersFromCachedApiV4Async(supplier, WpUser.RepresentativeRoles, IncludeCustomerProductLicenses);
                    fetchedData = new List<WpUser>(apiResult);

                    _userIntegrity.Annotate(fetchedData);
                    _memoryCache.SetObject("representatives", fetchedData);
                    // Writes the "Representative" collection, which GetRepresentative and
                    // GetRepresentatives read, not the default user collection.
                    _database.ReplaceAll(supplier.Subdomain, "Representative", fetchedData);
                });

                await FetchAndCacheRepresentativesTask;

                FetchAndCacheRepresentativesTask = null;
            }
            else
            {
                // Another call's run is still in progress, so this call waits for it and then
                // clears the property.
                await Task.WhenAll(FetchAndCacheRepresentativesTask);

                FetchAndCacheRepresentativesTask = null;
            }
        }

        private Task FetchAndCacheDriversTask { get; set; }

        public async Task FetchAndCacheDriversAsync(Supplier supplier)
        {
            // The "driver_users" cooldown wraps the whole single-run check, so a call inside the
            // cooldown returns without touching the task.
            await _cooldown.Run(supplier, "driver_users", async () =>
            {
                //Only 1 task running at a time.
                if (FetchAndCacheDriversTask != null)
                {
                    if (FetchAndCacheDriversTask.IsFaulted || FetchAndCacheDriversTask.IsCanceled)
                    {
                        FetchAndCacheDriversTask = null;
                    }
                }

                if (FetchAndCacheDriversTask == null)
                {
                    FetchAndCacheDriversTask = Task.Run(async () =>
                    {
                        if (supplier == null) return;

                        var fetchedData = new List<WpUser>();


                        // Drivers are always fetched without product license data, whatever
                        // IncludeCustomerProductLicenses says.
                        var apiResult = await _fetch.GetUsersFromCachedApiV4Async(supplier, new List<string> { "driver" }, false);
                        fetchedData = new List<WpUser>(apiResult);

                        _userIntegrity.Annotate(fetchedData);
                        _memoryCache.SetObject("drivers", fetchedData);
                        // Stored in the "Drivers" collection and the "drivers" memory key that
                        // GetDrivers reads.
                        _database.ReplaceAll(supplier.Subdomain, "Drivers", fetchedData);
                    });

                    await FetchAndCacheDriversTask;

                    FetchAndCacheDriversTask = null;
                }
                else
                {
                    await Task.WhenAll(FetchAndCacheDriversTask);

                    FetchAndCacheDriversTask = null;
                }
            });
        }

        public WpUser GetBranchUser(Supplier supplier, int branchId)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            // The ANY form matches users whose roles list contains "branch", and BranchId then
            // narrows the result to a single branch.
            queryBuilder.In($"{WpUser.RolesIdExpression} ANY", "branch");
            queryBuilder.Equals("BranchId", branchId);

            return _database.GetOne<WpUser>(supplier.Subdomain, queryBuilder.ToQuery());
        }

        public IList<WpUser> GetBranchUsers(Supplier supplier)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            // Same role condition as GetBranchUser, without the branch filter; GetBranchesAsUsers
            // selects by the IsBranch flag instead.
            queryBuilder.In($"{WpUser.RolesIdExpression} ANY", "branch");

            return _database.Get<WpUser>(supplier.Subdomain, queryBuilder.ToQuery(), 0, int.MaxValue);
        }

        public void UpdateMemoryCustomers(IList<WpUser> customers)
        {
            // Overwrites the list that GetCustomers and GetAllCustomers return from memory.
            _memoryCache.SetObject("all_customers", customers);
        }

        public IList<WpUser> GetCustomers(Supplier supplier, int pageIndex, int pageSize)
        {
            //The page index and page size will no longer be taken into consideration,
            //for it is decided to full load once sync is done.
            //These criterias will be returned after optimization is done.

            return _memoryCache.UpdateMemoryFromDb("all_customers", new List<WpUser>(), () =>
             {
                 // Same query as GetAllCustomers, under the same key.
                 var queryBuilder = LiteDbQueryBuilder.NewQuery();
                 queryBuilder.Equals("IsCustomer", true);

                 return _database.Get<WpUser>(supplier.Subdomain, queryBuilder.ToQuery(), 0, int.MaxValue);
             });
        }

        public IList<WpUser> GetConsumers(Supplier supplier)
        {
            // Shares the "consumers" key with the consumer fetch and search methods, which
            // overwrite it.
            return _memoryCache.UpdateMemoryFromDb("consumers", new List<WpUser>(), () =>
             {
                 var queryBuilder = LiteDbQueryBuilder.NewQuery();
                 queryBuilder.Equals("IsConsumer", true);

                 return _database.Get<WpUser>(supplier.Subdomain, queryBuilder.ToQuery(), 0, int.MaxValue);
             });
        }

        public async Task<bool> SendPushToConsumerAsync(Supplier supplier, WpUser receiver, string message, string title)
        {
            // The send status is only printed for debugging; the method returns true whatever that
            // status is.
            var serviceBusStatus = await AzureService.SendPushToConsumerViaHttpClientAsync(message, supplier, receiver, title);
            PrintingService.PrintDebugInfo(serviceBusStatus);
            return true;
        }

        public async Task AnnotateEditModeCustomerProductLicensesData(Supplier supplier, WpUser cartCustomer)
        {
            // With product licenses disabled, the cart customer is left unchanged.
            if (!_settings.CloudSettings.Product.EnableProductLicense)
            {
                return;
            }

            var isOnline = _settings.IsOnline();
            var id = cartCustomer.Id;

            if (isOnline)
            {
                // Online, the customer is fetched again and stored; if a web exception occurs,
                // that call returns the locally stored user instead.
                var customer = await FetchAndCacheUserAsync(supplier, id);

                if (customer != null)
                {
                    cartCustomer.ProductLicense = customer.ProductLicense;
                }

                return;
            }

            if (!isOnline)
            {
                // Offline, the license is copied from the user stored in the "Representative"
                // collection with the same id, if there is one.
                var customer = GetRepresentative(supplier, id);

                if (customer != null)
                {
                    cartCustomer.ProductLicense = customer.ProductLicense;
                }
            }
        }
    }
}
