/*
 * Prepares the app's local state for a chosen supplier and decides whether a signed-in user may
 * log in to it. A basic stage does three things concurrently: it sets the AppCenter user id,
 * refreshes the site settings and refreshes the selected customer. It then sets the current user,
 * so later steps see fresh settings and a session user. A supplier stage fetches and caches
 * branches, representatives, drivers, customers and payment-related orders, and may rebuild a
 * Lucene search index; one entry point runs these concurrently, another runs them in sequence
 * while reporting progress. The login check fetches the user, checks the role the app type needs
 * and, unless concurrent logins are allowed, ties the account to this device. Web exceptions are
 * treated as being offline and swallowed in several stages, so initialization can finish on cached
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Azure;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.SharedLibrary.ExtensionMethods;
using Microsoft.AppCenter;
using Supplier = global::Alvevo.Arclight.Base.Core.Models.Alvevo.Supplier;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class InitializerService : IInitializerService
    {
        #region Private members

        private static readonly IList<string> DirectWhiteLabelSupplierSubdomainsGarnero = new List<string> { "syarikatperniagaanwakim" };

        /// <summary>
        /// Three entries, so while this list is the one exposed,
        /// HasSingleWhiteLabelSupplierSubdomain below evaluates to false.
        /// </summary>
        private static readonly IList<string> DirectWhiteLabelSupplierSubdomainsLanlalin = new List<string> { "m-link", "m-link-p", "m-link-test" };

        private readonly IAzureService _azure;
        private readonly ISessionService _session;
        private readonly ISettingsService _settings;
        private readonly IUserRepository _userRepository;
        private readonly IBranchRepository _branchRepository;
        private readonly IOfflineManager _offlineManager;
        private readonly IAppConfigurationService _appConfiguration;
        private readonly ILuceneSearchService _lucene;
        private readonly IOrderRepository _orderRepository;
        private readonly IDeviceService _device;
        private readonly IOrderFetchingManager _orderFetchingManager;
        private readonly IUserDialogs _dialogs;
        private readonly ITripService _trip;

        #endregion Private members

        public InitializerService(
            IAzureService azure,
            ISessionService session,
            ISettingsService settings,
            IBranchRepository branchRepository,
            IUserRepository userRepository,
            IOfflineManager offlineManager,
            IAppConfigurationService appConfiguration,
            ILuceneSearchService lucene,
            IOrderRepository orderRepository,
            IDeviceService device,
            IUserDialogs dialogs,
            IOrderFetchingManager orderFetchingManager,
            ITripService trip
            )
        {
            _azure = azure;
            _dialogs = dialogs;
            _session = session;
            _settings = settings;
            _branchRepository = branchRepository;
            _userRepository = userRepository;
            _offlineManager = offlineManager;
            _appConfiguration = appConfiguration;
            _lucene = lucene;
            _orderRepository = orderRepository;
            _device = device;
            _orderFetchingManager = orderFetchingManager;
            _trip = trip;
        }

        /// <summary>
        /// Runs only the basic stage; afterwards the session holds the current user if one was
        /// found in the cache or on the server, but no supplier lists have been fetched.
        /// </summary>
        public async Task InitializePreSupplierContextAsync(Supplier supplier)
        {
            if (supplier == null)
            {
                throw new ArgumentNullException("supplier");
            }

            await PerformBasicInitializationAsync(supplier);
        }

        public async Task InitializePostSupplierContextAsync(Supplier supplier)
        {

            if (supplier == null)
            {
                throw new ArgumentNullException("supplier");
            }

            // The basic stage must finish before the supplier stage because the fetches there read
            // _session.CurrentUser (customers, payment orders) and the refreshed cloud settings.
            await InitializePreSupplierContextAsync(supplier);

            // Monitoring starts even when the basic stage was cut short by an offline error,
            // because that error is swallowed there rather than rethrown.
            StartTransactionMonitoring();

            await PerformSupplierSpecificInitializationAsync(supplier);
        }

        /// <summary>
        /// Sequential form of the post-context flow that reports through a DownloadTask named
        /// "initialload": 20 after basic setup and monitoring, then 40 branches, 60
        /// representatives, 70 drivers, 80 customers and 100 payment orders. Every exit leaves
        /// Progress at 100, including the null-supplier path, which sets it before throwing.
        /// </summary>
        public async Task InitialLoadingProgressAsync(Supplier supplier)
        {
            var task = new DownloadTask("initialload");
            task.Downloading();
            if (supplier == null)
            {
                task.Progress = 100;
                throw new ArgumentNullException("supplier");
            }

            try
            {
                await PerformBasicInitializationAsync(supplier);

                StartTransactionMonitoring();
                task.Progress = 20;

                await UpdateBranchesAsync(supplier);
                task.Progress = 40;

                await UpdateRepresentativesAsync(supplier);
                task.Progress = 60;

                await UpdateDriversAsync(supplier);
                task.Progress = 70;

                await UpdateCustomersAsync(supplier);
                task.Progress = 80;

                await PerformFetchAndCacheLatestPaymentRelatedOrdersAsync(supplier);
                task.Progress = 100;

                // Unlike the concurrent supplier stage, the index is built here only when
                // full-text search is on and the advanced search field list is non-empty; a null
                // anywhere in that chain makes the comparison with false fail, so indexing is
                // skipped.
                if (_settings.CloudSettings.SettingsCatalog.EnableFullTextSearch && _settings.CloudSettings?.Site?.Catalog?.ProductAdvancedSearchFields?.IsNullOrEmpty() == false)
                {
                    _lucene.Initialize(indexName: supplier.Subdomain);
                    await _lucene.UpdateIndexAsync(supplier: supplier);
                }
                task.Progress = 100;
            }
            catch
            {
                // Any exception, not only a web one, is swallowed here; the caller only sees the
                // task complete with progress at 100.
                task.Progress = 100;
            }
        }
        #region Private methods

        /// <summary>
        /// All five fetches start as the list is built, so they already run concurrently while the
        /// index and trip steps below are set up. Task.WhenAll waits for every task and rethrows
        /// the first failure; a web exception is then swallowed as being offline, while any other
        /// type reaches the caller.
        /// </summary>
        private async Task PerformSupplierSpecificInitializationAsync(Supplier supplier)
        {
            try
            {
                // MOB-1536, MOB-963
                var tasks = new List<Task> {
                    UpdateBranchesAsync(supplier),
                    UpdateRepresentativesAsync(supplier),
                    UpdateDriversAsync(supplier),
                    UpdateCustomersAsync(supplier),
                    PerformFetchAndCacheLatestPaymentRelatedOrdersAsync(supplier)
                };

                // MOB-2255
                if (_settings.CloudSettings.SettingsCatalog.EnableFullTextSearch)
                {
                    // Initialize runs synchronously before the update task joins the list, and
                    // names the index after the supplier's subdomain.
                    _lucene.Initialize(indexName: supplier.Subdomain);
                    tasks.Add(_lucene.UpdateIndexAsync(supplier: supplier));
                }

                if (_settings.CloudSettings?.Site?.Trip?.Enabled == true)
                {
                    // Synchronous call that runs only when the Trip section exists and is enabled;
                    // a null anywhere in that chain skips it.
                    _trip.InitializeCleanPendingTripWithMissingCloudId();
                }

                await Task.WhenAll(tasks);
            }
            catch (Exception webException) when (webException.IsWebException())
            {
                // Suppress web exceptions -- it means device offline
            }
        }

        private async Task PerformBasicInitializationAsync(Supplier supplier)
        {
            try
            {
                // These three calls do not depend on each other and run concurrently;
                // SetCurrentUserAsync waits for them because it reads the refreshed cloud settings
                // to choose the v2 user fetch.
                await Task.WhenAll(
                    SetUserIdInAppCenterAsync(),
                    RefreshSiteSettingsAsync(supplier),
                    UpdateSelectedCustomerAsync(supplier));

                await SetCurrentUserAsync(supplier);

                // Placed after SetCurrentUserAsync because the order fetch reads
                // _session.CurrentUser at call time.
                if (_settings.CloudSettings.SettingsCart.EnableDelayedUploadDocuments)
                {
                    await PerformFetchAndCacheLatestPaymentRelatedOrdersAsync(supplier);
                }
            }
            catch (Exception webException) when (webException.IsWebException())
            {
                // Suppress web exceptions -- it means device offline
            }
        }

        /// <summary>
        /// Refreshes the cached record of the customer already selected in the session, looked up
        /// by its id; when none is selected nothing is fetched.
        /// </summary>
        private async Task UpdateSelectedCustomerAsync(Supplier supplier)
        {
            var user = _session?.SelectedCustomer;
            if (user != null)
            {
                await _userRepository.FetchAndCacheUserAsync(supplier, user.Id);
            }
        }

        /// <summary>
        /// Falls back to an empty string when no user is signed in, so AppCenter receives an empty
        /// id rather than null.
        /// </summary>
        private async Task SetUserIdInAppCenterAsync()
        {
            var azureUser = await _azure.GetSignedInUser();
            AppCenter.SetUserId(azureUser?.Email ?? string.Empty);
        }

        private async Task UpdateRepresentativesAsync(Supplier supplier)
        {
            await _userRepository.FetchAndCacheRepresentativesAsync(supplier);
        }

        private async Task UpdateDriversAsync(Supplier supplier)
        {
            await _userRepository.FetchAndCacheDriversAsync(supplier);
        }

        /// <summary>
        /// Branches on the cached representative-user count and the pagination setting: count 0
        /// without pagination calls the overload without a date; count 0 with pagination, or count
        /// 5 with pagination, passes DateTime.MinValue; count 5 without pagination fetches nothing
        /// and keeps the cache as it is.
        /// </summary>
        private async Task UpdateCustomersAsync(Supplier supplier)
        {
            // do not update customer list in case user is a direct app
            if (_appConfiguration.IsDirectOrWhiteLabel)
            {
                return;
            }

            var fetchWithRequest = _settings.CloudSettings.Users.FetchUsersWithPagination;
            if (_userRepository.GetRepresentativeUsersCount(supplier) == 0)
            {
                if (!fetchWithRequest)
                {
                    await _userRepository.FetchAndCacheRepresentativeUsersAsync(supplier, _session.CurrentUser.Id);
                }
                else
                {
                    await _userRepository.FetchAndCacheRepresentativeUsersAsync(supplier, _session.CurrentUser.Id, DateTime.MinValue);
                }
            }
            else if (fetchWithRequest)
            {
                await _userRepository.FetchAndCacheRepresentativeUsersAsync(supplier, _session.CurrentUser.Id, DateTime.MinValue);
            }
        }

        /// <summary>
        /// Sets the session user twice: first from the local cache by the signed-in email, so the
        /// session has a user even offline, then from the server copy after
        /// Capability.TranslateToNew converts its capabilities. If the server call fails with a web
        /// exception the cached user stays; a null cached user leaves the session unchanged.
        /// </summary>
        private async Task SetCurrentUserAsync(Supplier supplier)
        {
            // call azure service, not _session, to get latest user information
            var azureUser = await _azure.GetSignedInUser();
            var wpUser = _userRepository.GetUserByEmail(supplier, azureUser.Email);
            SetCurrentUserAndCustomer(wpUser);

            // We need to refresh from Azure Service to get latest user information if any updated
            try
            {
                // The v2 flag comes from the cloud settings refreshed earlier in the basic stage.
                var useV2 = _settings.IsCloudVersion2(_settings.CloudSettings);
                var recentUser = await _userRepository.FetchAndCacheUserAsync(supplier, azureUser.Email, useV2);
                recentUser.Capabilities = Capability.TranslateToNew(recentUser.Capabilities.ToList());
                SetCurrentUserAndCustomer(recentUser); // update user info in _session
            }
            catch (Exception webException) when (webException.IsWebException())
            {
                // Suppress web exceptions -- it means device offline
            }
        }

        /// <summary>
        /// A null user is ignored, so a failed lookup never clears an existing session user. In
        /// direct and white-label apps the same user is also stored as the selected customer.
        /// </summary>
        private void SetCurrentUserAndCustomer(WpUser wpUser)
        {
            if (wpUser != null)
            {
                _session.SetCurrentUser(wpUser);

                // MOB-1772: Set current Direct/WhiteLabel user as the current customer as well
                if (_appConfiguration.IsDirectOrWhiteLabel)
                {
                    _session.SetSelectedCustomer(wpUser);
                }
            }
        }

        private async Task UpdateBranchesAsync(Supplier supplier)
        {
            await _branchRepository.FetchAndCacheBranchesAsync(supplier);
        }

        /// <summary>
        /// Refresh the cache site settings with the latest cloud site settings.
        /// </summary>
        public async Task<bool> RefreshSiteSettingsAsync(Supplier supplier)
        {
            // Get latest cloud settings from the server
            await _settings.RefreshSiteSettingsAsync(supplier);


            // Returns true whenever the refresh completes; a failure arrives as an exception from
            // the settings service, not as false.
            return true;
        }

        /// <summary>
        /// Called before supplier lists are fetched in both the post-context and the progress
        /// flows.
        /// </summary>
        private void StartTransactionMonitoring()
        {
            _offlineManager.StartMonitoringForPendingTransactions();
        }

        /// <summary>
        /// Exposes only the Lanlalin list; the Garnero list is not referenced by this property.
        /// </summary>
        public static IList<string> DirectWhiteLabelSupplierSubdomains => DirectWhiteLabelSupplierSubdomainsLanlalin;

        /// <summary>
        /// With the three-entry list exposed above, Count is 3 and this is false; only a one-entry
        /// list makes it true.
        /// </summary>
        public static bool HasSingleWhiteLabelSupplierSubdomain => DirectWhiteLabelSupplierSubdomains?.Count == 1;

        #endregion Private methods
        #region properties
        /// <summary>
        /// Throws when no supplier is in the session. Otherwise true needs a current user and
        /// loaded settings for that supplier; if delayed document upload is off that is enough, and
        /// if it is on the latest payment-related orders must also have been fetched. When the
        /// settings chain yields null, the negated nullable is null, ?? gives false, and the
        /// order-fetch check decides.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                if (_session.Supplier == null)
                {
                    throw new InvalidOperationException();
                }


                if (_session.CurrentUser != null && _settings.IsSettingsLoaded(_session.Supplier))
                {
                    if (!_settings?.CloudSettings?.SettingsCart?.EnableDelayedUploadDocuments ?? false)
                    {
                        return true;
                    }
                    else
                    {
                        return _orderFetchingManager.IsLatestPaymentRelatedOrdersFetched(_session.Supplier);
                    }
                }
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Concurrent-login permission is first read from the settings of the supplier passed in.
        /// The user starts as the cached session user and is replaced by a fresh server fetch.
        /// Offline with no cached user gives DeniedDueToInternet, while offline with a cached user
        /// continues on the cache; other exception types propagate.
        /// </summary>
        public async Task<PermissionToLoginStatus> CanUserLoginToSupplierAsync(User azureUser, Supplier supplier)
        {
            // Skip the check for concurrent login if the site settings allows
            if (_settings.GetCloudSettings(supplier).SettingsSite.EnableConcurrentLogins)
            {
                return PermissionToLoginStatus.Allowed;
            }

            WpUser loginUser = _session.CurrentUser; // initialize with cache data first
            try
            {
                // Need to use the user with latest option to sync CloudId
                var v2 = _settings.IsCloudVersion2(_settings.CloudSettings);
                loginUser = await _userRepository.FetchAndCacheUserAsync(supplier, azureUser.Email, v2);
            }
            catch (Exception webException) when (webException.IsWebException())
            {
                if (loginUser == null)
                    return PermissionToLoginStatus.DeniedDueToInternet;
            }

            // A role denial stops here; Allowed moves on to the device check.
            var result = CheckUserHasValidRole(loginUser);
            if (result == PermissionToLoginStatus.DeniedDueToWrongRole)
                return result;

            return await CheckUserConcurrentLoginStatusAsync(loginUser, supplier);
        }
        /// <summary>
        /// Only the Drive app type restricts login by role: a user whose IsDriver is false gets
        /// DeniedDueToWrongRole, and every other type, listed or not, is allowed.
        /// </summary>
        private PermissionToLoginStatus CheckUserHasValidRole(WpUser loginUser)
        {
            switch (_appConfiguration.Type)
            {
                case AppType.Rep:
                case AppType.Direct:
                case AppType.DirectWhiteLabel:
                case AppType.DirectB2C:
                    return PermissionToLoginStatus.Allowed;
                case AppType.Drive:
                    if (!loginUser.IsDriver)
                        return PermissionToLoginStatus.DeniedDueToWrongRole;
                    return PermissionToLoginStatus.Allowed;
                default:
                    return PermissionToLoginStatus.Allowed;
            }
        }

        /// <summary>
        /// Ties the account to one device through its DeviceId. With an empty id, this device
        /// claims the account, which is saved to the server and then the local database, and the
        /// supplier and user are recorded as the previous non-concurrent login. With the same id,
        /// login is allowed and recorded. With another id, the user is asked to force out the other
        /// device; accepting overwrites the id and saves it.
        /// </summary>
        private async Task<PermissionToLoginStatus> CheckUserConcurrentLoginStatusAsync(WpUser loginUser, Supplier supplier)
        {
            if (_settings.CloudSettings.SettingsSite.EnableConcurrentLogins)
                return PermissionToLoginStatus.Allowed;

            // Cannot be null after fetch and not offline
            if (loginUser == null)
            {
                return PermissionToLoginStatus.DeniedDueToConcurrentLogin;
            }
            // The user is put in the session before the device comparison, so it stays there even
            // when login is then denied.
            _session.SetCurrentUser(loginUser);

            string deviceId = _device.GetId();
            if (loginUser.DeviceId.IsNullOrEmpty())
            {
                // login for the first time
                loginUser.DeviceId = deviceId;

                // The server update comes before the local write, so a failed upload leaves the
                // local database as it was; any exception, not only a web one, is reported as
                // DeniedDueToInternet.
                try
                {
                    await _userRepository.UpdateUserDetailsAsync(supplier, loginUser);
                    _userRepository.AddOrUpdateUserToLocalDatabase(supplier, loginUser);
                }
                catch
                {
                    return PermissionToLoginStatus.DeniedDueToInternet;
                }

                _session.SetPreviousNonConcurrentLoginSupplier(supplier);
                _session.SetPreviousNonConcurrentLoginUser(loginUser);

                return PermissionToLoginStatus.Allowed;
            }
            else if (loginUser.DeviceId == deviceId)
            {
                // Allowed to login if current device and any concurrent login is allowed
                _session.SetPreviousNonConcurrentLoginSupplier(supplier);
                _session.SetPreviousNonConcurrentLoginUser(loginUser);
                return PermissionToLoginStatus.Allowed;
            }
            else
            {
                var message = string.Format(AppResource.ConcurrentForceLogout);
                // ConfirmAsync returns true for the Continue button; choosing Cancel falls through
                // to the final denial below.
                if (await _dialogs.ConfirmAsync(message, AppResource.Warning, AppResource.Continue, AppResource.Cancel))
                {
                    // User has agreed to force logout the other device.
                    loginUser.DeviceId = deviceId;

                    try
                    {
                        await _userRepository.UpdateUserDetailsAsync(supplier, loginUser);
                        _userRepository.AddOrUpdateUserToLocalDatabase(supplier, loginUser);
                    }
                    catch
                    {
                        return PermissionToLoginStatus.DeniedDueToInternet;
                    }

                    return PermissionToLoginStatus.Allowed;
                }
            }
            // Reached only when the user declined to force out the other device.
            return PermissionToLoginStatus.DeniedDueToConcurrentLogin;
        }

        /// <summary>
        /// Reads the session user at call time; every caller here runs it after the basic stage has
        /// tried to set one, and a null user is passed on as it is.
        /// </summary>
        private async Task PerformFetchAndCacheLatestPaymentRelatedOrdersAsync(Supplier supplier)
        {
            var currentUser = _session.CurrentUser;
            // Force to fetch all payment related orders
            await _orderRepository.FetchAndCacheLatestPaymentRelatedOrdersAsync(supplier, currentUser);
        }

        /// <summary>
        /// Runs apart from the initialization stages: it sets the AppCenter user id from the
        /// signed-in email, or an empty string when no one is signed in, then refreshes push
        /// registration with that email, which is null in the no-user case.
        /// </summary>
        public async Task InitialSubscriptionAndActivityEventSetupAsync()
        {
            var user = await _azure.GetSignedInUser();
            SetUserIdInAppCenter(user?.Email ?? string.Empty);
            await RefreshPushNotificationSubscriptionAsync(user?.Email);
        }

        private void SetUserIdInAppCenter(string userId)
        {
            AppCenter.SetUserId(userId);
        }

        /// <summary>
        /// Three awaited steps in order: the installation built from stored preferences, then the
        /// Firebase Cloud Messaging registration keyed by email and device id, then the push tags;
        /// an exception in one step stops the later ones.
        /// </summary>
        public async Task RefreshPushNotificationSubscriptionAsync(string email)
        {
            await _azure.CreateOrUpdateInstallationFromPreferencesAsync();
            await _azure.PostRegisterForPushesWithFirebaseCloudMessaging(email, _device.GetId());
            await _azure.RefreshPushTagsAsync();
        }
    }
}
