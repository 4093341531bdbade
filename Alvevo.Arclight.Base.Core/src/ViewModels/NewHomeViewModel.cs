/*
 * Home-screen view model for a Xamarin.Forms app: it loads insight data for the current supplier
 * and user, exposes it through bindable properties, and turns commands into navigation to other
 * pages. ViewAppearing and RefreshDataAsync both await FetchAndCacheNativeInsightsAsync and then
 * FetchAndCacheCallRateAsync, in that order, storing the overall analysis and the call-rate task
 * list. The KPI and overdue-invoice properties are computed again from the stored analysis on each
 * read. MessagingCenter subscriptions keep the selected customer and the announcement bar in step
 * with messages sent elsewhere. Selecting a supplier first tears down the current supplier's
 * caches, search index, session entry, database connections and cookies, then initializes the new
 * site in the background.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.NativeInsightsV2;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.SharedLibrary.Services;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// Most members here read shared state from the base class (Session, CurrentSupplier,
    /// Navigation, Dialog, IsLoading, IsRefreshing), so results depend on what that state holds at
    /// call time.
    /// </summary>
    public class NewHomeViewModel : BaseViewModel
    {
        #region read-only

        readonly IAnalyticsService _analytics;
        readonly IAppConfigurationService _appConfigurationService;
        readonly IAzureService _azure;
        readonly ICatalogService _catalogService;
        readonly ICookieManager _cookieManager;
        readonly ICooldownService _cooldownService;
        readonly IDatabaseService _database;
        readonly IInitializerService _initializer; 
        readonly ILuceneSearchService _lucene;
        readonly IMemoryCacheService _memoryCache;
        readonly INativeInsightsRepository _nativeInsightsRepository;
        readonly IOfflineManager _offlineManager;
        readonly ISupplierRepository _supplierRepository;
        readonly ITaskRepository _taskRepository;
        
        
        readonly ITaskHistoryService _taskHistoryService;
        #endregion
        
        #region member setters

        /// <summary>
        /// Backing field for AvailableEnabledTaskList; its setter is the only place in this class
        /// that writes it.
        /// </summary>
        private WpCloudSettingTasks[] availableEnabledTaskList;
        private NativeInsightsOverallAnalysisModel nativeInsightsOverallAnalysis;
        private int callRateCount;
        /// <summary>
        /// Starts true so the first ViewAppearing shows the loading indicator and forces both
        /// fetches; ViewAppearing sets it to false once both have finished.
        /// </summary>
        private bool isFirstTimeInitialized = true;
        /// <summary>
        /// Each element holds up to two suppliers, so the supplier popup shows them in rows of two
        /// (see GetSuppliers).
        /// </summary>
        private ObservableCollection<SuppliersPopupItemViewModel> suppliers = new ObservableCollection<SuppliersPopupItemViewModel>();
        private ObservableCollection<ShortcutItemViewModel> unselectedShortcutItems = new ObservableCollection<ShortcutItemViewModel>();
        private ObservableCollection<ShortcutItemViewModel> shortcutItems = new ObservableCollection<ShortcutItemViewModel>();
        /// <summary>
        /// FetchAndCacheCallRateAsync clears and refills this list in place rather than replacing
        /// it, so the same instance lives for the whole life of the view model.
        /// </summary>
        private List<WpTask> callRateInsights = new List<WpTask>();
        
        #endregion
        
        /// <summary>
        /// Only stores the injected services; no data is fetched until ViewAppearing or
        /// RefreshDataAsync runs.
        /// </summary>
        public NewHomeViewModel(IAnalyticsService analytics,
            IAppConfigurationService appConfigurationService,
            IAzureService azure,
            ICatalogService catalogService,
            ICookieManager cookieManager,
            ICooldownService cooldownService,
            IDatabaseService databaseService,
            IInitializerService initializer,
            ILuceneSearchService luceneSearchService,
            IMemoryCacheService memoryCacheService,
            INativeInsightsRepository nativeInsightsRepository,
            IOfflineManager offlineManager,
            ISupplierRepository supplierRepository,
            ITaskRepository taskRepository,
            ITaskHistoryService taskHistoryService)
        {
            _analytics = analytics;
            _appConfigurationService = appConfigurationService;
            _azure = azure;
            _catalogService = catalogService;
            _cookieManager = cookieManager;
            _cooldownService = cooldownService;
            _database = databaseService;
            _initializer = initializer;
            _lucene = luceneSearchService;
            _memoryCache = memoryCacheService;
            _nativeInsightsRepository = nativeInsightsRepository;
            _offlineManager = offlineManager;
            _supplierRepository = supplierRepository;
            _taskRepository = taskRepository;
            _taskHistoryService = taskHistoryService;
        }

        /// <summary>
        /// Subscriptions are made before the Settings shortcut is added, and the base
        /// initialization runs last; the shortcut is given OnDeletingShortcut as its delete
        /// callback.
        /// </summary>
        public override Task Initialize()
        {
            SubscribeToEvents();

            ShortcutItems.Add(new ShortcutItemViewModel(AppResource.Settings, "setting", "\uE837", true, OnDeletingShortcut));
            
            return base.Initialize();
        }
        

        /// <summary>
        /// The work runs through RunInBackground, so the appearing call returns before any data
        /// arrives. IsFirstTimeInitialized is passed as isForced: on the first appearance both
        /// fetches get true and IsLoading brackets them; on later appearances they get false and
        /// IsLoading is left alone.
        /// </summary>
        public override void ViewAppearing()
        {
            RunInBackground(async () =>
            {
                if (IsFirstTimeInitialized)
                {
                    IsLoading = true;
                }
                
                await FetchAndCacheNativeInsightsAsync(IsFirstTimeInitialized);
                await FetchAndCacheCallRateAsync(IsFirstTimeInitialized);

                // The flag is cleared only after both awaited fetches return, so the loading
                // indicator covers the call-rate fetch as well as the insights fetch.
                if (IsFirstTimeInitialized)
                {
                    IsFirstTimeInitialized = false;
                    IsLoading = false;
                }
            });
        }

        #region settings-properties

        public override string Title => AppResource.HomePage;

        public string CurrencySymbol => Settings.CurrencySymbol;

        public bool IsFirstTimeInitialized
        {
            get => isFirstTimeInitialized;
            set
            {
                // Notifies only on a real change, so setting false twice raises a single event.
                if (isFirstTimeInitialized == value)
                    return;

                isFirstTimeInitialized = value;
                RaisePropertyChanged(() => IsFirstTimeInitialized);
            }
        }
        
        /// <summary>
        /// A new Command is built on each read of the property, so each binding holds the instance
        /// it read.
        /// </summary>
        public ICommand RefreshCommand => new Command(async () => await RefreshDataAsync());

        public WpUser CurrentUser => Session.CurrentUser;

        public ObservableCollection<SuppliersPopupItemViewModel> Suppliers
        {
            get => suppliers;
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check:
                // assigning the same instance is ignored, while Add and Clear notify through the
                // collection's own events.
                if (Equals(Suppliers, value))
                    return;

                suppliers = value;
                RaisePropertyChanged(() => Suppliers);
            }
        }

        public ICommand SwitchCustomerCommand => new Command(SwitchCustomerInBackground);

        /// <summary>
        /// Built anew from Session on each read; with no Session, null is passed to FromWpUser.
        /// Views see a new customer only when SelectedCustomer change notification is raised, which
        /// the SelectedUserChanged handler and SelectCustomerAsync both do.
        /// </summary>
        public SelectedUserItemViewModel SelectedCustomer => SelectedUserItemViewModel.FromWpUser(this, Session?.SelectedCustomer);

        public ICommand SelectSupplierCommand => new Command<SupplierItemViewModel>(item =>
        {
            SelectSupplier(item);
        });
        
        public WpCloudSettingTasks[] AvailableEnabledTaskList
        {
            get => availableEnabledTaskList;
            set
            {
                if (Equals(AvailableEnabledTaskList, value))
                    return;

                availableEnabledTaskList = value;
                RaisePropertyChanged(() => AvailableEnabledTaskList);
            }
        }

        public ObservableCollection<ShortcutItemViewModel> UnselectedShortcutItems
        {
            get => unselectedShortcutItems;
            set
            {
                if (Equals(UnselectedShortcutItems, value))
                    return;

                unselectedShortcutItems = value; 
                RaisePropertyChanged(() => UnselectedShortcutItems);
            }
        }

        public ObservableCollection<ShortcutItemViewModel> ShortcutItems
        {
            get => shortcutItems;
            set
            {
                if (Equals(ShortcutItems, value))
                    return;

                shortcutItems = value; 
                RaisePropertyChanged(() => ShortcutItems);
            }
        }

        public ICommand GotoSettingsCommand => new Command(async () => await GotoSettingsAsync());
        
        public ICommand GoToPushNotificationsCommand => new Command(async () => await GoToPushNotificationsAsync());


        /// <summary>
        /// The two derived properties are computed from this analysis on each read, so the setter
        /// raises their change notifications too; otherwise bound KPI and invoice views would keep
        /// showing stale values.
        /// </summary>
        public NativeInsightsOverallAnalysisModel NativeInsightsOverallAnalysis
        {
            get => nativeInsightsOverallAnalysis;
            set
            {
                if (Equals(nativeInsightsOverallAnalysis, value))
                    return;
                nativeInsightsOverallAnalysis = value;
                RaisePropertyChanged(() => NativeInsightsOverdueInvoice);
                RaisePropertyChanged(() => NativeInsightsKpi);
                RaisePropertyChanged(() => NativeInsightsOverallAnalysis);
            }
        }

        /// <summary>
        /// A reference check like the collections above. FetchAndCacheCallRateAsync changes the
        /// list's contents without calling this setter, so CallRateCount is the property whose
        /// notification reflects a new fetch.
        /// </summary>
        public List<WpTask> CallRateInsights
        {
            get => callRateInsights;
            set
            {
                if (Equals(CallRateInsights, value))
                    return;
                callRateInsights = value;
                RaisePropertyChanged(() => CallRateInsights);
            }
        }

        /// <summary>
        /// No backing field; GetNativeInsightsOverdueInvoice runs on each read.
        /// </summary>
        public NativeInsightsOverdueInvoiceModel NativeInsightsOverdueInvoice => GetNativeInsightsOverdueInvoice();
        
        public NativeInsightsKpiModel NativeInsightsKpi => GetNativeInsightsKpi();
        
        public int CallRateCount
        {
            get => callRateCount;
            set
            {
                if (callRateCount == value)
                    return;
                callRateCount = value;
                RaisePropertyChanged(() => CallRateCount);
            }
        }
        
        /// <summary>
        /// The three insights commands report CanExecute as false while IsRefreshing is true; the
        /// sales and collection commands differ only in the mode string passed to
        /// GoToInsightsAsync.
        /// </summary>
        public ICommand GoToSalesInsightsCommand => new Command(async () => await GoToInsightsAsync("sales"), () => !IsRefreshing);
        
        public ICommand GoToCollectionInsightsCommand => new Command(async () => await GoToInsightsAsync("collection"), () => !IsRefreshing);
        
        public ICommand GoToCallRateInsightsCommand => new  Command(async () => await GoToCallRateInsightsAsync(), () => !IsRefreshing);
        
        
        #region task-related

        /// <summary>
        /// Passed as DefaultDocumentCode in the HistoryParameter built by both overdue-invoice
        /// commands.
        /// </summary>
        public string InvoiceDocumentName => "invoice";
        
        public ICommand GoToTodayOverdueInvoiceCommand => new Command(async () => await ViewTodayAsync());
        public ICommand GoToAllOverdueInvoiceCommand => new Command(async () => await ViewOverdueAsync());

        #endregion

        #endregion

        #region Public functions and subroutines

        /// <summary>
        /// Unlike ViewAppearing, both fetches are always forced here. IsRefreshing is cleared only
        /// after both finish, so the insights commands stay disabled for the whole refresh.
        /// </summary>
        public async Task RefreshDataAsync()
        {
            IsLoading = true;
            
            await FetchAndCacheNativeInsightsAsync(true);
            await FetchAndCacheCallRateAsync(true);

            IsLoading = false;
            IsRefreshing = false;
        }

        #endregion

        #pragma warning disable RECS0165 // Asynchronous methods should return a Task instead of void

        #region Private helpers

        protected override void SubscribeToEvents()
        {
            // This is checked once, when subscriptions are made; if IsPushNotificationVisible
            // becomes true later, badge updates are not received until SubscribeToEvents runs
            // again.
            if (IsPushNotificationVisible)
            {
                MessagingCenter.Subscribe<object>(this, "PushNotificationUpdated", sender => { UpdateNotificationBadge(); });
            }

            MessagingCenter.Subscribe<object, WpUser>(this, "SelectedUserChanged",
                (sender, user) =>
                {
                    RaisePropertyChanged(() => SelectedCustomer);
                });
            
            MessagingCenter.Subscribe<object, WpCloudSettings>(this, "SettingUpdated", (sender, newSettings) =>
            {
                // An empty or null announcement text hides the bar, and any other text shows it.
                AnnouncementText = newSettings.SettingsSite.AnnouncementBarText;
                IsShowingAnnouncement = !newSettings.SettingsSite.AnnouncementBarText.IsNullOrEmpty();
            });
        }

        /// <summary>
        /// Removes the push-notification and selected-user subscriptions by sender type and message
        /// name.
        /// </summary>
        protected override void UnsubscribeFromEvents()
        {
            MessagingCenter.Unsubscribe<object>(this, "PushNotificationUpdated");
            MessagingCenter.Unsubscribe<object, WpUser>(this, "SelectedUserChanged");
        }

        private void SelectSupplier(SupplierItemViewModel selectedSupplier)
        {
            //since switching suppliers, dispose existing supplier info and objects
            DisposeCurrentSupplierInfo();
            // DisposeCurrentSupplierInfo runs synchronously on the calling thread before the
            // background task starts, so the new site is initialized after the old supplier's
            // state has been cleared.
            RunInBackground(async () => { await _supplierRepository.InitializeSupplierSite(selectedSupplier); });
        }
        
        /// <summary>
        /// Reads every SupplierCustomer from the database, skips the one whose name matches
        /// CurrentSupplierName, and appends the rest to Suppliers in pairs. Suppliers is not
        /// cleared first.
        /// </summary>
        private void GetSuppliers()
        {
            var query = LiteDbQueryBuilder.NewQuery();
            
            var supplierList = _database.Get<SupplierCustomer>(query.ToQuery())
                .Where(i => !i.SupplierName.Equals(CurrentSupplierName))
                .ToList();

            for (int i = 0; i < supplierList.Count(); i++)
            {
                // Pairs consecutive suppliers and skips the second one with the extra increment.
                // With five suppliers A to E: i=0 gives (A,B), i=2 gives (C,D), then at i=4 only
                // one remains, so E is paired with an empty SupplierCustomer.
                if (supplierList.Count - i > 1)
                {
                    Suppliers.Add(new SuppliersPopupItemViewModel
                    {
                        SupplierOne = new SupplierItemViewModel(supplierList[i]),
                        SupplierTwo = new SupplierItemViewModel(supplierList[i + 1])
                    });
                    i++;
                }
                else
                {
                    Suppliers.Add(new SuppliersPopupItemViewModel
                    {
                        SupplierOne = new SupplierItemViewModel(supplierList[i]),
                        SupplierTwo = new SupplierItemViewModel(new SupplierCustomer())
                    });
                }
            }
        }

        /// <summary>
        /// Clears every per-supplier store in turn: catalog and memory caches, the Lucene index,
        /// the session's current supplier, pending-transaction monitoring, the project-specific
        /// databases and cookies.
        /// </summary>
        private void DisposeCurrentSupplierInfo()
        {
            _catalogService.ClearCatalogCache();
            _memoryCache.Clear();
            _lucene.Dispose();
            Session.RemoveCurrentSupplier();
            _offlineManager.StopMonitoringForPendingTransactions();
            _database.DisconnectProjectSpecificDatabases();
            _cookieManager.ClearCookies();
        }

        /// <summary>
        /// The Settings command opens the MoreViewModel page.
        /// </summary>
        private async Task GotoSettingsAsync()
        {
            await EnsureSingleNavigationAsync(async () => { await Navigation.Navigate<MoreViewModel>(); });
        }

        private void OnDeletingShortcut(object s, EventArgs e)
        {
        }

        private async Task GoToPushNotificationsAsync()
        {
            await EnsureSingleNavigationAsync(async () => { await Navigation.NavigateToPushNotificationPageAsync(); });
        }

        /// <summary>
        /// The loading dialog is shown before navigation and hidden only after the awaited
        /// navigation returns. The analysis already held by this view model is passed along with
        /// the mode.
        /// </summary>
        private async Task GoToInsightsAsync(string insightsMode)
        {
            Dialog.ShowLoading();
            var navParamerters = new NewNativeInsightsParameter
            {
                InsightsMode = insightsMode,
                NativeInsightsOverallAnalysis = NativeInsightsOverallAnalysis
            };
            await EnsureSingleNavigationAsync(async () =>
            {
                await Navigation.Navigate<NewNativeInsightsViewModel, NewNativeInsightsParameter>(navParamerters);
            });
            Dialog.HideLoading();
        }

        /// <summary>
        /// Passes the list held in CallRateInsights, with the same show and hide handling of the
        /// loading dialog as GoToInsightsAsync.
        /// </summary>
        private async Task GoToCallRateInsightsAsync()
        {
            Dialog.ShowLoading();
            var navParamerters = new NativeInsightsCallRateParameter
            {
                CallRateInsights = CallRateInsights
            };
            
            await EnsureSingleNavigationAsync(async () =>
            {
                await Navigation.Navigate<NativeInsightsCallRateViewModel, NativeInsightsCallRateParameter>(navParamerters);
            });
            Dialog.HideLoading();
        }

        /// <summary>
        /// Lets the command's Execute return at once; picking the customer and navigating happen in
        /// the background.
        /// </summary>
        private void SwitchCustomerInBackground()
        {
            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () => { await SelectCustomerAsync(); });
            });
        }
        
        /// <summary>
        /// A null result from the customers page means nothing was chosen: the method returns false
        /// and leaves the session unchanged. Otherwise it stores the customer, shows a debug toast
        /// and raises the SelectedCustomer change notification before returning true.
        /// </summary>
        private async Task<bool> SelectCustomerAsync()
        {
            var navResult = await Navigation.GoToCustomersPageAsync();
            if (navResult == null)
                return false;

            //remember selected customer
            Session.SetSelectedCustomer(navResult);

            Dialog.ToastDebugInfo($"todo: debug: selecting new customer:[{navResult?.GetFullName()}]");
            await RaisePropertyChanged(() => SelectedCustomer);
            return true;
        }

        private async Task ViewTodayAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                var param = new HistoryParameter
                {
                    FilterFrom = DateTime.Now,
                    FilterTo = DateTime.Now,
                    DefaultDocumentCode = InvoiceDocumentName
                };

                await Navigation.Navigate<HistoryViewModel, HistoryParameter>(param);
            });
        }

        private async Task ViewOverdueAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                // No date range is set, so only the invoice document code is preselected on the
                // history page.
                var param = new HistoryParameter
                {
                    DefaultDocumentCode = InvoiceDocumentName
                };

                await Navigation.Navigate<HistoryViewModel, HistoryParameter>(param);
            });
        }
        #endregion
        #pragma warning restore RECS0165 // Asynchronous methods should return a Task instead of void

        
        /// <summary>
        /// Returns an empty model rather than null when there is no analysis or its KPI list is
        /// null or empty, so bindings always get an object. Otherwise it returns the first KPI
        /// entry.
        /// </summary>
        public NativeInsightsKpiModel GetNativeInsightsKpi()
        {
            if (NativeInsightsOverallAnalysis == null)
            {
                return new NativeInsightsKpiModel();
            }

            var kpiList = NativeInsightsOverallAnalysis.KPI;

            if (kpiList.IsNullOrEmpty())
            {
                return new NativeInsightsKpiModel();
            }
            
            var kpiData = kpiList.FirstOrDefault();

            return kpiData;
            
        }
        
        /// <summary>
        /// Uses the same empty-model fallbacks as GetNativeInsightsKpi. It prefers the entry whose
        /// Date equals today's date and otherwise takes the first entry. For example, with entries
        /// for yesterday and today it returns today's; with only earlier dates it returns the first
        /// in list order.
        /// </summary>
        public NativeInsightsOverdueInvoiceModel GetNativeInsightsOverdueInvoice()
        {
            if (NativeInsightsOverallAnalysis == null)
            {
                return new NativeInsightsOverdueInvoiceModel();
            }

            var nativeInsightsOverdueInvoices = NativeInsightsOverallAnalysis.OverdueInvoices;

            if (nativeInsightsOverdueInvoices.IsNullOrEmpty())
            {
                return new NativeInsightsOverdueInvoiceModel();
            }
            
            var todayDateTime = DateTime.Now;
            var nativeInsightsOverdueInvoice = nativeInsightsOverdueInvoices.FirstOrDefault(i => i.Date.Equals(todayDateTime.Date));

            if (nativeInsightsOverdueInvoice != null)
            {
                return nativeInsightsOverdueInvoice;
            }

            return nativeInsightsOverdueInvoices.FirstOrDefault();
        }

        public async Task FetchAndCacheNativeInsightsAsync(bool isForced = false)
        {
            // Assigning the property already raises the derived notifications; raising them again
            // here, awaited, repeats them after the assignment completes.
            NativeInsightsOverallAnalysis = await _nativeInsightsRepository.FetchAndCacheNativeInsightsAsync(CurrentSupplier, CurrentUser, isForced);
            await RaisePropertyChanged(() => NativeInsightsOverdueInvoice);
            await RaisePropertyChanged(() => NativeInsightsKpi);
        }
        
        /// <summary>
        /// Clears the list before the fetch, so it stays empty while the request is pending. A null
        /// or empty result leaves it empty and sets CallRateCount to 0; a result of three tasks
        /// sets it to 3.
        /// </summary>
        public async Task FetchAndCacheCallRateAsync(bool isForced = false)
        {
            CallRateInsights.Clear();
            
            var callRateInsights = await _nativeInsightsRepository.FetchAndCacheCallRateAsync(CurrentSupplier, CurrentUser, isForced);

            if (!callRateInsights.IsNullOrEmpty())
            {
                CallRateInsights.AddRange(callRateInsights);
            }

            CallRateCount = CallRateInsights.Count;
        }
        
        /// <summary>
        /// Holds two supplier slots, the same two-per-row shape that GetSuppliers fills using
        /// SuppliersPopupItemViewModel.
        /// </summary>
        public class SuppliersPopupModel
        {
            public SupplierItemViewModel SupplierOne { get; set; }
            public SupplierItemViewModel SupplierTwo { get; set; }
        }
    }
}
