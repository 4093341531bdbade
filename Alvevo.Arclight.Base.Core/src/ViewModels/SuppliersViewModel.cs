/*
 * Drives the supplier list screen: it fills Suppliers from the locally cached supplier-customer
 * records first, refreshes them from the repository's download, and rebuilds the list whenever a
 * search is run or cleared. Tapping a supplier, or arriving with a notification parameter, goes
 * through SelectSupplierInBackground. That method may switch the signed-in account, stores the
 * supplier in Session, initializes its settings and navigates to RootViewModel. Unread
 * notification counts are attached to list items by subdomain, both after loading and on each
 * "PushNotificationUpdated" message. ViewAppearing releases per-supplier caches, databases and
 * cookies whenever the list shows again, and the shared _isNavigating flag decides whether the
 * current supplier is kept meanwhile.
 */
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Azure;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Syncfusion.ListView.XForms;
using Alvevo.Arclight.Base.Core.ViewModels.Presenters;
using Alvevo.SharedLibrary.Services;
using Microsoft.AppCenter;
using Xamarin.Essentials;
using static Alvevo.Arclight.Base.Core.Services.InitializerService;
using Microsoft.AppCenter.Analytics;
using Supplier = global::Alvevo.Arclight.Base.Core.Models.Alvevo.Supplier;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class SuppliersViewModel : BaseViewModel<SuppliersParameter>
    {
        #region Constants
        /// <summary>
        /// Event name sent to analytics by the background identification step that Initialize
        /// starts.
        /// </summary>
        public const string ViewSuppliersKey = "View suppliers";
        #endregion

        #region Fields
        private readonly ICatalogService _catalogService;
        private readonly IAzureService _azure;
        private readonly ISupplierRepository _supplierRepository;
        private readonly IDatabaseService _database;
        private readonly ISignOutService _signOut;
        private readonly IInitializerService _initializer;
        private readonly IOfflineManager _offlineManager;
        private readonly INotificationCenterService _notification;
        private readonly IAppConfigurationService _appConfiguration;
        private readonly ICookieManager _cookieManager;
        private readonly ILuceneSearchService _lucene;
        private readonly IAppVersionService _appVersion;
        private readonly IAppStoreService _appStore;
        private readonly IMemoryCacheService _memoryCache;
        private readonly IDataClearanceService _dataClearance;
        private readonly IReleaseNotesService _releaseNotes;
        private readonly IAnalyticsService _analytics;
        private readonly IAppConfigurationService _appConfigurationService;
        private readonly IDeviceService _device;

        /// <summary>
        /// True while a supplier selection runs; it blocks a second selection and stops
        /// ViewAppearing from removing the current supplier in the middle of that selection.
        /// </summary>
        private bool _isNavigating;
        private bool _isBusy = false;
        private bool _isUpdatePromptVisible;

        private string _currentAppVersion;
        private string _minimumSupportedAppVersion;
        private ObservableCollection<SupplierItemViewModel> _suppliers = new ObservableCollection<SupplierItemViewModel>();
        /// <summary>
        /// Null until the user types; UpdateSuppliers treats null as empty, so the unfiltered list
        /// is shown and saved to the session.
        /// </summary>
        private string _searchText = null;
        private bool _isSearching;
        #endregion

        /// <summary>
        /// Static, so the release-notes dialog appears at most once per process even if this view
        /// model is created again.
        /// </summary>
        public static bool IsReleaseNotesNotificationPrompted { get; set; }

        #region Constructor
        public SuppliersViewModel(
            ICatalogService catalogService,
            IAzureService azure,
            ISupplierRepository supplierRepository,
            IDatabaseService database,
            ISignOutService signOut,
            IInitializerService initializer,
            IOfflineManager offlineManager,
            INotificationCenterService notification,
            IAppConfigurationService appConfiguration,
            ICookieManager cookieManager,
            ILuceneSearchService lucene,
            IAppStoreService appStore,
            IAppVersionService appVersion,
            IMemoryCacheService memoryCache,
            IDataClearanceService dataClearance,
            IReleaseNotesService releaseNotes,
            IAnalyticsService analytics,
            IAppConfigurationService appConfigurationService,
            IDeviceService device)
        {
            _catalogService = catalogService;
            _azure = azure;
            _supplierRepository = supplierRepository;
            _database = database;
            _signOut = signOut;
            _initializer = initializer;
            _offlineManager = offlineManager;
            _notification = notification;
            _appConfiguration = appConfiguration;
            _cookieManager = cookieManager;
            _lucene = lucene;
            _appStore = appStore;
            _appVersion = appVersion;
            _memoryCache = memoryCache;
            _dataClearance = dataClearance;
            _releaseNotes = releaseNotes;
            _analytics = analytics;
            _appConfigurationService = appConfigurationService;
            _device = device;
        }
        #endregion

        #region Properties
        public override string Title => AppResource.Suppliers;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                {
                    return;
                }
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }
        public bool IsUpdatePromptVisible
        {
            get => _isUpdatePromptVisible;
            set
            {
                if (_isUpdatePromptVisible == value)
                {
                    return;
                }
                _isUpdatePromptVisible = value;
                RaisePropertyChanged(() => IsUpdatePromptVisible);
            }
        }
        public string CurrentAppVersion
        {
            get => _currentAppVersion;
            set
            {
                if (string.Equals(_currentAppVersion, value, StringComparison.Ordinal))
                {
                    return;
                }
                _currentAppVersion = value;
                RaisePropertyChanged(() => CurrentAppVersion);
            }
        }
        public string MinimumSupportedAppVersion
        {
            get => _minimumSupportedAppVersion;
            set
            {
                if (string.Equals(_minimumSupportedAppVersion, value, StringComparison.Ordinal))
                {
                    return;
                }
                _minimumSupportedAppVersion = value;
                RaisePropertyChanged(() => MinimumSupportedAppVersion);
            }
        }
        public ObservableCollection<SupplierItemViewModel> Suppliers
        {
            get => _suppliers;
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check:
                // assigning the same instance raises nothing, while a new collection with equal
                // contents still notifies.
                if (Equals(Suppliers, value))
                {
                    return;
                }
                _suppliers = value;
                RaisePropertyChanged(() => Suppliers);
            }
        }
        /// <summary>
        /// Each get builds a new command instance; SearchText's setter raises change events for the
        /// search commands so bindings read them again.
        /// </summary>
        public ICommand SelectSupplierCommand => new Command<ItemTappedEventArgs>(SelectSupplier);
        public ICommand SignOutCommand => new Command(() => SignOut());
        public ICommand LaunchAppStoreCommand => new Command(() => LaunchAppStore());

        public string SearchText
        {
            get => _searchText;
            set
            {
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _searchText = value;
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => ClearSearchCommand);
                RaisePropertyChanged(() => IsClearSearchButtonVisible);
                RaisePropertyChanged(() => SearchText);
            }
        }
        public ICommand SearchCommand => new Command(() => Search());
        public bool IsSearching
        {
            get => _isSearching;
            set
            {
                if (_isSearching == value)
                {
                    return;
                }
                _isSearching = value;
                RaisePropertyChanged(() => IsSearching);
            }
        }
        public ICommand ClearSearchCommand => new Command(() => ClearSearch());
        public ICommand ClearCacheCommand => new Command(async () => await ClearCacheAllSuppliersAsync());
        /// <summary>
        /// Has no backing field; SearchText's setter raises this property's change so the clear
        /// button follows the text.
        /// </summary>
        public bool IsClearSearchButtonVisible => !string.IsNullOrEmpty(SearchText);
        #endregion

        #region Methods
        /// <summary>
        /// Starts two independent background jobs and returns at once, so the screen appears before
        /// any network work finishes.
        /// </summary>
        public override Task Initialize()
        {
            SubscribeToEvents();
            // previous logic loads all suppliers locally and then calls cache all suppliers again here
            // for efficiency I've put it in a seperate thread and then display the local content ASAP
            // except when cached version is not available, we need to wait until the download is done
            RunInBackground(async () =>
            {
                UpdateSuppliers(); // forces a local-first version without waiting for web download

                // The loading state is used only when the local cache gave no suppliers, e.g. on a
                // first sign-in; otherwise the cached rows stay visible during the download.
                if (!Suppliers.Any())
                {
                    CurrentState = State.Loading;
                }

                try
                {
                    await _supplierRepository.FetchAndCacheFullSuppliersCutomersAsync();
                    UpdateSuppliers(); // forces an update w Cached values after the download is done
                }
                catch (Exception e) when (e.IsWebException())
                {
                    // On a web failure the task returns here, so resetting the state, the
                    // notification counts, the notification-driven selection and both prompts are
                    // all skipped for this load.
                    await HandleExceptionAsync(e, false);
                    return;
                }
                catch (Exception e)
                {
                    // Other failures are reported, but the rest of the sequence still runs on
                    // whatever list is loaded.
                    await HandleExceptionAsync(e, false);
                }

                CurrentState = State.Default;

                // Counts and the notification-driven selection both look up items in Suppliers, so
                // they must follow the final UpdateSuppliers.
                UpdateNotificationCounts();
                SelectSupplierFromNotification();

                // The release-notes dialog is awaited before the update check, so the two never
                // overlap.
                await PromptReleaseNoteIfRequiredAsync();
                await PromptAppUpdateIfRequiredAsync();
            });

            RunInBackground(async () =>
                {
                    // Runs apart from the list load. It identifies the user to App Center by email
                    // (empty when there is no user), logs the view event and passes the email on,
                    // so RefreshPushNotificationSubscriptionAsync looks the user up again only
                    // when the email is null.
                    var user = await _azure.GetSignedInUser();

                    SetUserIdInAppCenter(user?.Email ?? string.Empty);
                    await Analytics.Identify();
                    AnalyticsServiceUtil.TrackEvent(Analytics, ViewSuppliersKey);

                    await RefreshPushNotificationSubscriptionAsync(user?.Email);
                }, false, true);

            return Task.CompletedTask;
        }

        protected override void SubscribeToEvents()
        {
            // Every push update message recounts unread notifications for the loaded items;
            // UnsubscribeFromEvents removes this handler using the same message name.
            MessagingCenter.Subscribe<object>(this, "PushNotificationUpdated", sender =>
            {
                UpdateNotificationCounts();
            });
        }

        protected override void UnsubscribeFromEvents()
        {
            MessagingCenter.Unsubscribe<object>(this, "PushNotificationUpdated");
        }

        /// <summary>
        /// Reads the running and minimum supported versions, publishes both as display strings and
        /// shows the update prompt when the running version is below the minimum. Any exception,
        /// such as a failed fetch of the minimum version, is swallowed, so the prompt keeps
        /// whatever visibility it already had.
        /// </summary>
        private async Task PromptAppUpdateIfRequiredAsync()
        {
            try
            {
                var currentAppVersion = _appVersion.GetCurrentAppVersion();
                var minimumSupportedAppVersion = await _appVersion.GetMinimumSupportedAppVersionAsync();
                var isCurrentVersionAtLeastMinimumSupportedVersion = _appVersion.IsCurrentVersionAtLeastMinimumSupportedVersion(currentAppVersion, minimumSupportedAppVersion);

                CurrentAppVersion = _appVersion.GetCurrentAppVersionString();
                MinimumSupportedAppVersion = await _appVersion.GetMinimumSupportedAppVersionStringAsync();
                if (!isCurrentVersionAtLeastMinimumSupportedVersion)
                {
                    IsUpdatePromptVisible = true;
                    await RaisePropertyChanged(() => IsUpdatePromptVisible);
                }
            }
            catch
            {
            }
        }

        private async Task PromptReleaseNoteIfRequiredAsync()
        {
            // Shown only on the first launch of this app version and only once per process;
            // choosing to view details opens the release-notes URL in WebViewViewModel.
            if (_appVersion.IsFirstLaunchForCurrentVersion == true
                && IsReleaseNotesNotificationPrompted == false)
            {
                var isViewReleaseNote = await Dialog.ConfirmAsync(String.Format(AppResource.CurrentVersionMessage, _appVersion.GetCurrentAppVersionString()), AppResource.NewUpdates, AppResource.ViewDetails, AppResource.OK);
                if (isViewReleaseNote == true)
                {
                    await Navigation.Navigate<WebViewViewModel, WebViewParameter>(new WebViewParameter()
                    {
                        Title = AppResource.VersionHistory,
                        Url = _releaseNotes.GetReleaseNotesUrl()
                    });
                }

                // Set whichever button was chosen, so the dialog is not offered again in this
                // process.
                IsReleaseNotesNotificationPrompted = true;
            }
        }

        private void LaunchAppStore()
        {
            _appStore.LaunchAppStore();
        }

        private void SetUserIdInAppCenter(string userId)
        {
            // set userId
            AppCenter.SetUserId(userId);
        }

        /// <summary>
        /// Brings push registration in line with the signed-in user, in this order: create or
        /// update the installation, register for Firebase Cloud Messaging with the email and device
        /// id, then refresh the tags. Failures propagate to the caller.
        /// </summary>
        private async Task RefreshPushNotificationSubscriptionAsync(string email = null)
        {
            // ReloadAsync calls without an email, and a null email from Initialize also lands
            // here; a missing user leaves the email null.
            if (email == null)
            {
                var user = await _azure.GetSignedInUser();
                email = user?.Email;
            }

            await _azure.CreateOrUpdateInstallationFromPreferencesAsync();
            await _azure.PostRegisterForPushesWithFirebaseCloudMessaging(email, _device.GetId());
            await _azure.RefreshPushTagsAsync();
        }

        private void SelectSupplierFromNotification()
        {
            // InitialParameter carries the subdomain from a tapped notification. If no loaded
            // supplier has that subdomain, nothing is selected, so this relies on Suppliers
            // already holding the downloaded list.
            if (InitialParameter != null)
            {
                var subdomain = InitialParameter.Subdomain;
                var supplier = Suppliers.FirstOrDefault(x => x.Supplier.Supplier.Subdomain == subdomain);

                if (supplier != null)
                {
                    SelectSupplierInBackground(supplier, true);
                }
            }
        }

        /// <summary>
        /// Rebuilds Suppliers from the repository's cached data using the current search text.
        /// Errors are reported without rethrowing; an error after filtering leaves the previous
        /// list in place.
        /// </summary>
        private void UpdateSuppliers()
        {
            try
            {
                var searchText = (SearchText ?? "").Trim();
                var supplierCustomers = GetFilteredSupplierCustomers(_supplierRepository, _appConfiguration, searchText);

                // Do not save the filtered result so that the original is not tampered.
                if (string.IsNullOrEmpty(searchText))
                {
                    // Only the unfiltered list goes into the session; e.g. typing "fresh" shows
                    // only matching rows while the session keeps every supplier customer.
                    var user = Session.CurrentUser;
                    Session.SetSupplierCustomerList(user, supplierCustomers);
                }

                var list = supplierCustomers.Select(ConvertToItemVm);
                // A new collection is assigned rather than edited in place, so the Suppliers
                // setter raises one change notification for the whole rebuild.
                Suppliers = list.ToObservableCollection();
            }
            catch (Exception ex)
            {
                HandleException(ex, false);
            }
        }

        /// <summary>
        /// Static and public, so other code can build the same list. Filters run in order: the
        /// white-label subdomain allow-list, then the representative rule, then the name search.
        /// Any exception is logged and yields an empty list rather than null.
        /// </summary>
        public static List<SupplierCustomer> GetFilteredSupplierCustomers(ISupplierRepository supplierRepository, IAppConfigurationService appConfiguration, string searchText)
        {
            try
            {
                searchText = (searchText ?? "").Trim();
                IList<SupplierCustomer> supplierCustomers = supplierRepository.GetSupplierCustomers();

                // Direct white-label builds keep only suppliers whose subdomain is in
                // DirectWhiteLabelSupplierSubdomains; the Direct/white-label rule below then
                // applies to them as well.
                if (appConfiguration.IsDirectWhiteLabel)
                {
                    supplierCustomers = supplierCustomers.Where(s => DirectWhiteLabelSupplierSubdomains.Contains(s.Supplier.Subdomain)).ToList();
                }

                // For DIRECT && WHITE-LABEL, filter only representatives and with direct enabled
                var suppliers = appConfiguration.IsDirectOrWhiteLabel
                    ? supplierCustomers.Where(s => s.IsRepresentative == false && s.IsDirectEnabled == true)
                    : supplierCustomers.Where(s => s.IsRepresentative == true);

                // Case-insensitive substring match on the trimmed text: " foo " becomes "foo" and
                // matches a supplier named "Acme Foods".
                if (!string.IsNullOrEmpty(searchText))
                {
                    suppliers = suppliers.Where(x => x.Supplier.Name.ToLower().Contains(searchText.ToLower()));
                }

                // The Where queries only run here, inside the try, so a failure while evaluating
                // them is also caught below.
                return suppliers.ToList();
            }
            catch (Exception e)
            {
                e.PrintDebugInfo();
                return new List<SupplierCustomer>();
            }
        }

        /// <summary>
        /// Each item starts with no badge; UpdateNotificationCounts fills in counts afterwards.
        /// </summary>
        private SupplierItemViewModel ConvertToItemVm(SupplierCustomer supplier)
        {
            return new SupplierItemViewModel(supplier)
            {
                NotificationCountString = string.Empty
            };
        }

        /// <summary>
        /// Tap handler; it ignores taps whose data is not a SupplierItemViewModel.
        /// </summary>
        private void SelectSupplier(ItemTappedEventArgs item)
        {
            var supplierItemViewModel = item.ItemData as SupplierItemViewModel;

            if (supplierItemViewModel != null)
            {
                SelectSupplierInBackground(supplierItemViewModel, false);
            }
        }

        protected void SelectSupplierInBackground(SupplierItemViewModel item, bool isFromNotification)
        {
            try
            {
                // Read here, outside the lambda, so analytics gets this method's name rather than
                // the lambda's. The application type and the current user are also captured before
                // any account switch changes the session.
                var methodName = MethodBase.GetCurrentMethod().Name;
                var applicationName = _appConfigurationService.Type;
                var initialCustomer = Session.CurrentUser;

                // Re-entry guard: while one selection is running, further taps and notification
                // selections are ignored.
                if (!_isNavigating)
                {
                    RunInBackground(async () =>
                    {
                        Exception loadSettingException = null;

                        _isNavigating = true;

                        try
                        {
                            var signedInUser = await _azure.GetSignedInUser();
                            var signedInUserEmail = signedInUser.Email;
                            var supplierCustomer = item.Supplier;

                            // The list can hold supplier customers of other accounts. When the
                            // item's email differs from the signed-in email, the account must be
                            // switched first, and declining the dialog ends the selection.
                            var isDifferentUser = supplierCustomer.Email != signedInUserEmail;

                            if (isDifferentUser)
                            {
                                var isSwitchingSuccessful = await SwitchUsersAsync(item);

                                if (isSwitchingSuccessful == false) return;
                            }

                            var supplier = supplierCustomer.Supplier;
                            var supplierName = item.Name;

                            // The supplier is stored before initialization; the failure branch
                            // below removes it again.
                            Session.SetCurrentSupplier(supplier);

                            // Settings are loaded when nothing is initialized yet or the account
                            // just changed. A failure is kept in loadSettingException for the
                            // analytics event instead of stopping the flow, and IsInitialized then
                            // decides which branch runs.
                            if (_initializer.IsInitialized == false || isDifferentUser)
                            {
                                ShowToast(string.Format(AppResource.EnteringSupplierMessage, supplierName));

                                // For different user, since the cache is cleared, sub pages would not have access to the needed
                                // details. Thus, need to initialize the settings before navigating to the sub pages.
                                try
                                {
                                    await _initializer.InitializePreSupplierContextAsync(supplier);
                                }
                                catch (Exception e)
                                {
                                    loadSettingException = e;
                                    await HandleExceptionAsync(e, false);
                                }
                            }

                            if (_initializer.IsInitialized == true)
                            {
                                // Validate user if he is currently logged in as admin
                                // If user is an admin or sales person, validate first if he can login in supplier
                                var isUserValid = await CanUserLoginToSupplierAsync(signedInUser, supplier, true);

                                // A rejected user ends the selection here; the finally block still
                                // clears _isNavigating.
                                if (!isUserValid) return;

                                // The notification flag is passed on to RootViewModel.
                                var parameter = new RootViewModelParameter(isFromNotification);
                                await Navigation.Navigate<RootViewModel, RootViewModelParameter>(parameter);
                            }
                            else
                            {
                                // Initialization failed, so the event records the customer from
                                // before and after the attempt, and the supplier is then removed
                                // from the session.
                                var nextCustomer = Session.SelectedCustomer;

                                AnalyticsServiceUtil.TrackUnableToLoadSettings<SuppliersViewModel>(_analytics, methodName, applicationName, supplier, nextCustomer, initialCustomer, loadSettingException);

                                ShowToast(AppResource.UnableToLoadSettings);

                                Session.RemoveCurrentSupplier();
                            }
                        }
                        catch (Exception e)
                        {
                            await HandleExceptionAsync(e, false);
                        }
                        finally
                        {
                            // Always cleared, including after the early returns for a declined
                            // switch or a failed user check, so later taps work again.
                            _isNavigating = false;
                        }
                    }, true);
                }
            }
            catch (Exception e)
            {
                HandleException(e, true);
            }
        }

        /// <summary>
        /// Reuses HomeViewModel's validation, passing this screen's dialog service, the initializer
        /// and the Rep and Drive configuration flags.
        /// </summary>
        protected async Task<bool> CanUserLoginToSupplierAsync(User signedInUser, Supplier supplier, bool isShowingMessage)
        {
            return await HomeViewModel.ValidateUserVsSupplierAsync(signedInUser, supplier, _initializer, Dialog, isShowingMessage, _appConfiguration.IsRep, _appConfiguration.IsDrive);
        }

        /// <summary>
        /// Refresh path: download, rebuild with the current search, recount badges, then refresh
        /// push registration. Unlike Initialize it has no try/catch, so a failed download or push
        /// refresh propagates to the caller.
        /// </summary>
        public override async Task ReloadAsync()
        {
            await _supplierRepository.FetchAndCacheFullSuppliersCutomersAsync();
            UpdateSuppliers();
            UpdateNotificationCounts();
            await RefreshPushNotificationSubscriptionAsync();
        }

        /// <summary>
        /// Asks for confirmation first; declining does nothing. Signing out and moving to the
        /// sign-in page share one try, so a failure in either shows the connection alert.
        /// </summary>
        private void SignOut()
        {
            RunInBackground(async () =>
            {
                if (await Dialog.ConfirmAsync(AppResource.SignOutConfirmationMessage, AppResource.SignOut))
                {
                    AnalyticsServiceUtil.TrackSignOut(Analytics, null);
                    try
                    {
                        await _signOut.SignOut();
                        await Navigation.GoToSignInPageAsync();
                    }
                    catch
                    {
                        Dialog.Alert(AppResource.LogOutFailedDueToInternetConnectionMessage);
                    }
                }
            });
        }

        /// <summary>
        /// Returns the user's answer, which SelectSupplierInBackground uses to continue or stop. On
        /// yes, the current account is signed out, project data is cleared and the item's email is
        /// signed in; exceptions there propagate to the caller's catch.
        /// </summary>
        private async Task<bool> SwitchUsersAsync(SupplierItemViewModel item)
        {
            var shouldSwitchUsers = await Dialog.ConfirmAsync(
                String.Format(AppResource.SwitchDifferentUsersConfirmationMessage, item.DisplayUserName),
                AppResource.SwitchUsers);

            if (shouldSwitchUsers)
            {
                AnalyticsServiceUtil.TrackSignOut(Analytics, null);
                await _azure.SignOut();
                _dataClearance.ClearSafeProjectsLocalData();
                await _azure.SignIn(item.Supplier.Email);
            }

            return shouldSwitchUsers;
        }

        /// <summary>
        /// Runs each time the list shows and releases per-supplier state: catalog and memory
        /// caches, the search index, offline monitoring, project databases and cookies.
        /// </summary>
        public override void ViewAppearing()
        {
            _catalogService.ClearCatalogCache();
            _memoryCache.Clear();
            _lucene.Dispose();

            // Skipped while a selection runs, so the supplier that selection has just stored in
            // Session is kept.
            if (_isNavigating == false)
            {
                Session.RemoveCurrentSupplier();
            }

            _offlineManager.StopMonitoringForPendingTransactions();
            _database.DisconnectProjectSpecificDatabases();
            _cookieManager.ClearCookies();
        }

        /// <summary>
        /// Groups unread notifications by subdomain and writes each count to the first item with
        /// that subdomain, e.g. unread items for "a", "a", "b" give "2" and "1". Subdomains with no
        /// loaded supplier are ignored.
        /// </summary>
        private void UpdateNotificationCounts()
        {
            var fullNotificationList = _notification.GetAllUnreadNotifications();
            var groupings = fullNotificationList.GroupBy(x => x.Subdomain);
            var groupCounts = groupings.Select(grp => new { subdomain = grp.Key, count = grp.Count() });
            foreach (var group in groupCounts)
            {
                var supplier = Suppliers.FirstOrDefault(x => x.Supplier.Supplier.Subdomain == group.subdomain);
                if (supplier != null)
                {
                    supplier.NotificationCountString = group.count > 0 ? group.count.ToString() : string.Empty;
                }
            }
        }

        /// <summary>
        /// Trims the stored text, which raises the search-related change events, then rebuilds the
        /// list in the background. IsSearching is cleared afterwards even if the rebuild throws.
        /// </summary>
        private void Search()
        {
            SearchText = SearchText?.Trim();

            RunInBackground(() =>
            {
                try
                {
                    UpdateSuppliers();
                }
                finally
                {
                    IsSearching = false;
                }
            });
        }

        /// <summary>
        /// Public so it can be called directly; the empty text makes UpdateSuppliers show and save
        /// the full list again.
        /// </summary>
        public void ClearSearch()
        {
            RunInBackground(() =>
            {
                SearchText = string.Empty;
                UpdateSuppliers();
            });
        }

        /// <summary>
        /// Non-Rep apps are handled entirely by ClearCacheAndGoToOldSupplierPageAsync, which
        /// returns true for them even when its dialog is declined, so the prompt below is reached
        /// only in Rep apps.
        /// </summary>
        private async Task ClearCacheAllSuppliersAsync()
        {
            try
            {
                var isCleared = await ClearCacheAndGoToOldSupplierPageAsync();
                if (isCleared) return;

                var isClearCache = await Dialog.ConfirmAsync(AppResource.ClearCacheConfirmationMessage, AppResource.ClearCache);
                if (isClearCache)
                {
                    AnalyticsServiceUtil.TrackClearCache(Analytics);
                    _dataClearance.ClearSafeLocalData();
                    ShowToast(AppResource.CacheClearedMessage);
                    // In Rep apps, each listed supplier's trade-agreement-fetched flag is reset to
                    // false in the session after clearing.
                    ClearSessionValuesInAllSuppliers();
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, false);
            }
        }

        /// <summary>
        /// Resets the trade-agreement-fetched flag for every listed supplier; a null list is
        /// treated as empty.
        /// </summary>
        private void ClearSessionValuesInAllSuppliers()
        {
            foreach (var supplier in Suppliers ?? new ObservableCollection<SupplierItemViewModel>())
            {
                Session.SetIsTradeAgreementSuccessfullyFetched(supplier.Supplier.Supplier, false);
            }
        }

        /// <summary>
        /// If the current app is for Rep, then it still goes to the supplier list
        /// Otherwise, the app goes to the intial supplier page which is different depending on the app
        /// </summary>
        private async Task<bool> ClearCacheAndGoToOldSupplierPageAsync()
        {
            var shouldFallbackToOldPage = AppConfiguration.IsRep == false;
            if (shouldFallbackToOldPage == false) return false;

            var isClearCache = await Dialog.ConfirmAsync(AppResource.ClearCacheConfirmationMessage, AppResource.ClearCache);
            if (isClearCache)
            {
                AnalyticsServiceUtil.TrackClearCache(Analytics);
                _dataClearance.ClearSafeLocalData();
                ShowToast(AppResource.CacheClearedMessage);

                // Unlike the Rep path, non-Rep apps reopen this screen with the navigation stack
                // cleared instead of resetting per-supplier flags.
                await Navigation.Navigate<SuppliersViewModel>(Presentation.ClearNavigationStack);
            }

            // True whenever this path applies, whether or not the cache was cleared, so the caller
            // does not prompt a second time.
            return true;
        }
        #endregion
    }
}
