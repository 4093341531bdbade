/*
 * Drives the home screen: the greeting for the signed-in user, the shortcut tiles and their
 * editor, invoice totals, the selected customer's loyalty points, KPI figures and a panel for
 * switching supplier. Initialize loads the enabled cloud tasks and the supplier list, and
 * ViewAppeared runs LoadHomePageSectionsAsync once to fill the shortcuts, invoice and KPI figures
 * and the customer section. The chosen shortcuts are stored through the fast preferences service
 * under a key built from the current user id and supplier name. UpdateItems turns that selection
 * plus the task and permission flags into the ShouldShow* properties the view binds to. Switching
 * supplier checks that the user may log in, can sign in as a different account, prepares the
 * supplier context and then navigates to the root view. MessagingCenter task events refresh the
 * monthly call-rate count in the background.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Azure;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.NativeInsights;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.Services.InAppConfiguration;
using Alvevo.SharedLibrary.ExtensionMethods;
using MvvmCross.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;
using Supplier = global::Alvevo.Arclight.Base.Core.Models.Alvevo.Supplier;
using static Alvevo.Arclight.Base.Core.Resources.AppResource;
using static Alvevo.Arclight.Base.Core.Enums.Mode;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// Extends PerformTaskViewModel and reads the Has* and CanPerform* flags when deciding which
    /// shortcuts to offer, keep and show.
    /// </summary>
    public class HomeViewModel : PerformTaskViewModel
    {
        /// <summary>
        /// Shortcuts shown on the home screen. UpdateItems sets each ShouldShow* flag from the
        /// TaskTypes in this list, and DefaultUnselectedShortcutList leaves out anything already
        /// here.
        /// </summary>
        public ObservableCollection<ShortcutItemViewModel> SelectedShortcutList { get; } = new ObservableCollection<ShortcutItemViewModel>();

        /// <summary>
        /// Pool offered by the Add New Task picker, rebuilt from DefaultUnselectedShortcutList each
        /// time the picker opens; FilteredUnselectedShortcutList is the part of it the search
        /// leaves visible.
        /// </summary>
        private ObservableCollection<ShortcutItemViewModel> UnselectedShortcutList { get; } = new ObservableCollection<ShortcutItemViewModel>();

        /// <summary>
        /// Suppliers listed in the supplier panel. RefreshSuplierList fills it once and afterwards
        /// only raises change notifications while it is non-empty.
        /// </summary>
        public ObservableCollection<SupplierCustomer> SupplierList { get; } = new ObservableCollection<SupplierCustomer>();

        /// <summary>
        /// Invoices of the current supplier and user. LoadSupplierSectionsAsync refills it, and
        /// GetTodayInvoice, GetOverdueCustomer, GetOverdueInvoice and GetOverdueTotalAmount all
        /// read from it.
        /// </summary>
        protected List<WpOrder> InvoiceList { get; } = new List<WpOrder>();

        private readonly ISessionService _sessionService;
        private readonly ISupplierRepository _supplierRepository;
        private readonly IAzureService _azure;
        private readonly IInitializerService _initializer;
        private readonly IDataClearanceService _dataClearance;
        private readonly ILoyaltyPointRepository _loyaltyPointRepository;
        private readonly IFastPreferencesService _fastPreferencesService;
        private readonly INativeInsightsRepository _nativeInsightsRepository;
        private readonly IOrderRepository _orderRepository;
        private readonly IMemoryCacheService _memoryCache;
        private readonly IAppConfigurationService _appConfigurationService;
        private readonly IAnalyticsService _analytics;    
        private readonly IInAppConfigurationPreferenceService _inAppConfigurationPreferenceService;
        private readonly ITripSummaryRepository _tripSummaryRepository;
        private readonly IPopupService _popupService;

        /// <summary>
        /// Re-entry guard for SelectSupplierInBackground; the background work sets it while it runs
        /// and clears it in its finally block.
        /// </summary>
        private bool _isNavigating = false;

        /// <summary>
        /// Upper bound on the passes RefreshSuplierList makes while the filtered supplier lookup
        /// still returns nothing.
        /// </summary>
        public const int LoadSupplierAttemptCount = 5;
        public const int LoadSupplierDelayMs = 100;

        /// <summary>
        /// Only stores the services and sets the starting panel state. Any exception goes to
        /// HandleExceptionAsync without being awaited, so building the view model does not throw.
        /// </summary>
        public HomeViewModel(ISessionService sessionService,
                             ISupplierRepository supplierRepository,
                             IAzureService azure,
                             IInitializerService initializer,
                             IDataClearanceService dataClearance, 
                             ILoyaltyPointRepository loyaltyPointRepository, 
                             IOrderRepository orderRepository, 
                             ITaskManager taskManager, 
                             IUserRepository userRepository,
                             ITaskRepository taskRepository,
                             IBranchRepository branchRepository,
                             IInventoryReportService inventoryReport,
                             IStockCountRepository stockCountRepository, 
                             IPdfExecutor pdfExecutor,
                             ICartService cartService,
                             IFastPreferencesService fastPreferencesService,
                             INativeInsightsRepository nativeInsightsRepository,
                             IAppConfigurationService appConfigurationService,
                             IMemoryCacheService memoryCache,
                             IAnalyticsService analytics,
                             IInAppConfigurationPreferenceService inAppConfigurationPreferenceService,
                             ITripSummaryRepository tripSummaryRepository,
                             IPopupService popupService,
                             IJourneyPlanRepository journeyPlanRepository) :
            base(taskManager, userRepository, taskRepository, branchRepository, inventoryReport, pdfExecutor, cartService, inAppConfigurationPreferenceService, tripSummaryRepository, popupService, journeyPlanRepository)
        {
            try
            {
                _sessionService = sessionService;
                _supplierRepository = supplierRepository;
                _azure = azure;
                _initializer = initializer;
                _loyaltyPointRepository = loyaltyPointRepository;
                _fastPreferencesService = fastPreferencesService;
                _orderRepository = orderRepository;
                _appConfigurationService = appConfigurationService;
                _nativeInsightsRepository = nativeInsightsRepository;
                _memoryCache = memoryCache;
                _analytics = analytics;
                _popupService = popupService;
                _tripSummaryRepository = tripSummaryRepository;

                // Both panels start closed. With IsShowSupplier false, ShouldShowCustomerSection
                // depends only on whether a customer is selected.
                IsAddNewTask = false;

                IsShowSupplier = false;
                _dataClearance = dataClearance;
                // Copies the app type once at construction; later changes in the configuration
                // service are not picked up by this property.
                AppTypeValue = _appConfigurationService.Type;
            }
            catch (Exception ex)
            { HandleExceptionAsync(ex, false); }
        }

        /// <summary>
        /// Loads the enabled task list before anything reads DefaultUnselectedShortcutList, whose
        /// foreach needs AvailableEnabledTaskList set. It then starts the signed-in user lookup,
        /// fills the supplier list and hands over to the base class. On an exception it returns a
        /// completed task, and base.Initialize is skipped.
        /// </summary>
        public override Task Initialize()
        {
            try
            {
                AvailableEnabledTaskList = GetAvailableEnabledTaskList();

                // Started without being awaited, so SignedInUser stays null until GetSignedInUser
                // completes; ChangeCurrentSupplier later passes this value to
                // ValidateUserVsSupplierAsync.
                _ = Task.Run(async () =>
                {
                    SignedInUser = await _azure.GetSignedInUser();
                });
                
                // Runs synchronously, so the supplier panel has data before base.Initialize runs.
                RefreshSuplierList();

                return base.Initialize();
            }
            catch (Exception ex)
            { HandleExceptionAsync(ex, false); }

            // Reached only after an exception in the try block.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Fills SupplierList from the first source that gives data. An already filled list is
        /// kept, then the per-representative session cache is tried, then up to
        /// LoadSupplierAttemptCount passes of the SuppliersViewModel filter. The result is written
        /// back to the session even when it is empty. Returns true on every normal path and false
        /// only when an exception was handled.
        /// </summary>
        private bool RefreshSuplierList()
        {
            try
            {
                // Exit when we are already updated
                if (this.SupplierList.Count > 0)
                { return UpdateSupplierListUi(); }

                // The session cache is keyed by representative, so each signed-in user gets a
                // separate cached supplier list.
                var representative = Session.CurrentUser;
                var customerCacheList = Session.GetSupplierCustomerList(representative);

                if (customerCacheList.IsNullOrEmpty() == false)
                {
                    this.SupplierList.Clear();
                    this.SupplierList.AddRange(customerCacheList);
                    return UpdateSupplierListUi();
                }

                // This loop is in place because while typing user email on LoginView,
                // this ViewModel is prepared for SupplierList but we will not have email until we pass LoginView.
                for (int i = 0; i < LoadSupplierAttemptCount; i++)
                {
                    // Each pass starts from an empty list, so entries from one pass never add to
                    // those of the next.
                    this.SupplierList.Clear();
                    
                    // Use same 'GetFilteredSupplierCustomers' function of 'SuppliersViewModel' to select where to get SupplierList
                    // So that when refresh in Settings, data population will be consistent.
                    customerCacheList = SuppliersViewModel.GetFilteredSupplierCustomers(_supplierRepository, AppConfiguration, string.Empty);
                    this.SupplierList.AddRange(customerCacheList);

                    // Stops at the first pass that yields any supplier. If all five passes come
                    // back empty, the list stays empty and that empty result is cached below.
                    if (this.SupplierList.Count > 0) break;
                    Task.Delay(LoadSupplierDelayMs);
                }

                // Caches whatever the loop produced, so the next call for the same representative
                // takes the early cache branch above when the list is non-empty.
                Session.SetSupplierCustomerList(representative, customerCacheList);
                return UpdateSupplierListUi();
            }
            catch (Exception ex)
            { HandleExceptionAsync(ex, false); }

            // Reached only after an exception; SupplierList may hold a partial result at this
            // point.
            return false;
        }

        /// <summary>
        /// Raises the change for the whole SupplierList and returns true, so each exit of
        /// RefreshSuplierList can return its result directly.
        /// </summary>
        private bool UpdateSupplierListUi()
        {
            RaisePropertyChanged(() => SupplierList);
            return true;
        }

        /// <summary>
        /// Calls the base first, then loads the home sections on a background task that is not
        /// awaited. LoadHomePageSectionsAsync's own flag makes every appearance after the first
        /// return at once.
        /// </summary>
        public override void ViewAppeared()
        {
            try
            {
                base.ViewAppeared();

                _ = Task.Run(async () =>
                {
                    await LoadHomePageSectionsAsync();
                });
            }
            catch (Exception ex)
            { HandleExceptionAsync(ex, false); }
        }

        /// <summary>
        /// Keeps the base subscriptions and adds three that re-count the month's check-ins whenever
        /// a pending task is created, submitted to the cloud or fails to submit.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            // Call base method to subscribe to other methods
            base.SubscribeToEvents();

            // The payload is an ITask whatever its parameter name; only the refresh is triggered,
            // and the task itself is not read.
            MessagingCenter.Subscribe<object, ITask>(this, "PendingTaskSubmittedToCloud", 
                (sender, order) =>
                {
                    // Do this in the background so it doesn't block any possible actions from views.
                    this.RunInBackground(async () =>
                    {
                        await InitializeCallRateCountAsync();
                    });
                });

            MessagingCenter.Subscribe<object, ITask>(this,
                "PendingTaskFailedToBeSubmittedToCloud",
                (sender, order) =>
                {
                    // Do this in the background so it doesn't block any possible actions from views.
                    this.RunInBackground(async () =>
                    {
                        await InitializeCallRateCountAsync();
                    });
                });

            MessagingCenter.Subscribe<object, ITask>(this, "PendingTaskCreated", (sender, task) =>
            {
                // Do this in the background so it doesn't block any possible actions from views.
                this.RunInBackground(async () =>
                {
                    await InitializeCallRateCountAsync();
                });
            });
        }

        /// <summary>
        /// Subset of UnselectedShortcutList bound to the picker. It is the same instance as
        /// UnselectedShortcutList when the search is empty, and a new collection otherwise.
        /// </summary>
        public ObservableCollection<ShortcutItemViewModel> FilteredUnselectedShortcutList
        {
            get => _filteredUnselectedShortcutList;
            private set
            {
                // Equals on collections compares references here, so assigning the same instance
                // raises nothing; OnChangingFilteredUnselectedShortcuts clones first when it needs
                // to force a refresh.
                if (Equals(FilteredUnselectedShortcutList, value)) return;
                _filteredUnselectedShortcutList = value;
                // CompleteSearchCommand is raised too because its getter builds a new Command on
                // every read.
                RaisePropertyChanged(() => CompleteSearchCommand);
                RaisePropertyChanged(() => FilteredUnselectedShortcutList);
            }
        }

        private ObservableCollection<ShortcutItemViewModel> _filteredUnselectedShortcutList;

        /// <summary>
        /// Delete handler attached to each removable shortcut item. It removes the first entry in
        /// SelectedShortcutList whose TaskType matches the sender's, ignoring case, and stops
        /// there, so later duplicates of that type stay.
        /// </summary>
        private void OnDeletingShortcut(object s, EventArgs e)
        {
            try
            {
                var shortcut = s as ShortcutItemViewModel;
                var taskType = shortcut.TaskType;

                for (int i = 0; i < SelectedShortcutList.Count; i++)
                {
                    if (SelectedShortcutList[i].TaskType.Equals(
                            taskType, StringComparison.OrdinalIgnoreCase))
                    {
                        SelectedShortcutList.RemoveAt(i);
                        RaisePropertyChanged(() => SelectedShortcutList);
                        return;
                    }
                }
            }
            catch (Exception ex)
            { HandleExceptionAsync(ex, false); }
        }

        /// <summary>
        /// Runs at most once per instance, guarded by HasLoadedHomePageSections. It sets the user,
        /// rebuilds both shortcut lists, loads the supplier figures and the customer section, and
        /// then recomputes the shortcut visibility flags.
        /// </summary>
        private async Task LoadHomePageSectionsAsync()
        {
            try
            {
                if (HasLoadedHomePageSections)
                { return; }

                // This section is for the user information.
                CurrentUser = _sessionService.CurrentUser;

                // The selected list must be filled before the unselected one:
                // DefaultUnselectedShortcutList drops every TaskType already in
                // SelectedShortcutList.
                SelectedShortcutList.Clear();
                SelectedShortcutList.AddRange(DefaultSelectedShortcutList);
                
                UnselectedShortcutList.Clear();
                UnselectedShortcutList.AddRange(DefaultUnselectedShortcutList);

                // Supplier figures come before the customer section; the false argument means no
                // loading dialog is hidden there, because this method hides it below.
                await LoadSupplierSectionsAsync();
                await LoadCustomerSectionsAsync(false);
                
                // Passing false reuses the selection as loaded without writing it back to
                // preferences; the call still closes the popups and runs UpdateItems.
                ConfirmSelectedShortcut(false);
            }
            catch (Exception ex)
            { HandleExceptionAsync(ex, false); }

            // Placed after the catch, so the dialog is hidden and the flag set even when loading
            // failed; a failed load is therefore not retried on the next appearance.
            Dialog.HideLoading();
            this.HasLoadedHomePageSections = true;
        }

        /// <summary>
        /// Each ShouldShow* flag is true only when the task is enabled or permitted (the Has* flag)
        /// and its TaskType is in SelectedShortcutList, matched ignoring case. For example, with
        /// HasPaymentTask true and a selected "Collect_Payment" shortcut, ShouldShowPaymentTask
        /// becomes true.
        /// </summary>
        public override void UpdateItems()
        {
            try
            {
                base.UpdateItems();
                ShouldShowVanStockInTask = this.HasVanStockInTask && IsIncludingShortcutTaskType("van_stock_in_task_type");
                ShouldShowVanStockOutTask = this.HasVanStockOutTask && IsIncludingShortcutTaskType("van_stock_out");
                ShouldShowPaymentTask = this.HasPaymentTask && IsIncludingShortcutTaskType("collect_payment");
                ShouldShowVanTransferRequestTask = this.HasVanTransferRequestTask && IsIncludingShortcutTaskType("van_transfer_request");
                ShouldShowVanSalesReturnTask = this.HasVanSalesReturnTask && IsIncludingShortcutTaskType("return");
                ShouldShowApprovalTask = this.HasApprovalTask && IsIncludingShortcutTaskType("approval");
                ShouldShowCheckInTask = this.HasCheckInTask && IsIncludingShortcutTaskType("check_in");
                ShouldShowCheckOutTask = this.HasCheckOutTask && IsIncludingShortcutTaskType("check_out");
                ShouldShowNonCustomerLocationsTakeCountTask = this.HasNonCustomerLocationsTakeCountTask && IsIncludingShortcutTaskType("take_count");
                ShouldShowReportForwardTask = this.HasReportForwardTask && IsIncludingShortcutTaskType("report_stock_share_of_shelf");
                ShouldShowRepordNndTask = this.HasRepordNndTask && IsIncludingShortcutTaskType("report_stock_availability");
                // Sales return shows when either the "return" or the "sales_return" type is
                // selected, so a shortcut of either type switches it on.
                ShouldShowSalesReturnTask = this.HasSalesReturnTask && IsIncludingShortcutTaskType(new string[] { "return", "sales_return" });
                ShouldShowStockCountTask = this.HasStockCountTask && IsIncludingShortcutTaskType("take_stock_count");
                ShouldShowTakeCountTakeOrderTask = this.HasTakeCountTakeOrderTask && IsIncludingShortcutTaskType("take_count_take_order");
                ShouldShowVanSalesReportTask = this.HasVanSalesReportTask && IsIncludingShortcutTaskType("van_sales_report");
                ShouldShowPhotoTask = this.HasPhotoTask && IsIncludingShortcutTaskType("send_attachments");
                ShouldShowNoteTask = this.HasNoteTask && IsIncludingShortcutTaskType("send_notes");
                // Report absence and take order depend on the selection alone; no Has* flag is
                // checked for them here.
                ShouldShowReportAbsentTask = IsIncludingShortcutTaskType("report_absence");
                ShouldShowTakeOrderTask = IsIncludingShortcutTaskType("take_order");
                ShouldShowTransferRequestTask = this.HasTransferRequestTask && IsIncludingShortcutTaskType("transfer_request");
                ShouldShowMinimumStockHoldingTask = this.HasMinimumStockHoldingTask && IsIncludingShortcutTaskType("MinimumStockHoldingTaskType");
                UpdateUi();
            }
            catch (Exception ex)
            { HandleExceptionAsync(ex, false); }
        }

        /// <summary>
        /// Raises the ShouldShow* flags and HasSelectedUser together so bound views update even
        /// when a setter's equality check found nothing new.
        /// </summary>
        protected override void UpdateUi()
        {
            RaisePropertyChanged(() => ShouldShowVanStockInTask);
            RaisePropertyChanged(() => ShouldShowVanStockOutTask);
            RaisePropertyChanged(() => ShouldShowPaymentTask);
            RaisePropertyChanged(() => ShouldShowVanTransferRequestTask);
            RaisePropertyChanged(() => ShouldShowVanSalesReturnTask);
            RaisePropertyChanged(() => ShouldShowApprovalTask);
            RaisePropertyChanged(() => ShouldShowCheckInTask);
            RaisePropertyChanged(() => ShouldShowCheckOutTask);
            RaisePropertyChanged(() => ShouldShowNonCustomerLocationsTakeCountTask);
            RaisePropertyChanged(() => ShouldShowReportForwardTask);
            RaisePropertyChanged(() => ShouldShowRepordNndTask);
            RaisePropertyChanged(() => ShouldShowSalesReturnTask);
            RaisePropertyChanged(() => ShouldShowStockCountTask);
            RaisePropertyChanged(() => ShouldShowTakeCountTakeOrderTask);
            RaisePropertyChanged(() => ShouldShowVanSalesReportTask);
            RaisePropertyChanged(() => ShouldShowPhotoTask);
            RaisePropertyChanged(() => ShouldShowNoteTask);
            RaisePropertyChanged(() => ShouldShowReportAbsentTask);
            RaisePropertyChanged(() => ShouldShowTakeOrderTask);
            RaisePropertyChanged(() => ShouldShowMinimumStockHoldingTask);
            RaisePropertyChanged(() => HasSelectedUser);
        }

        /// <summary>
        /// True when any selected shortcut has this TaskType, ignoring case; false on an empty
        /// selection.
        /// </summary>
        private bool IsIncludingShortcutTaskType(string taskType)
        {
            return SelectedShortcutList.Any(i => i.TaskType
                .Equals(taskType, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// True when any selected shortcut matches any of the given types, ignoring case; an empty
        /// type array gives false.
        /// </summary>
        private bool IsIncludingShortcutTaskType(string[] taskTypes)
        {
            return SelectedShortcutList.Any(i => {
                foreach (string taskType in taskTypes)
                {
                    if (i.TaskType.Equals(taskType, StringComparison.OrdinalIgnoreCase))
                    { return true; }
                }

                return false;
            });
        }


        /// <summary>
        /// Refills InvoiceList, derives the four invoice figures from it and then loads the KPIs.
        /// The change notifications at the end are raised even when a step failed, so the view
        /// shows whatever values were set before the failure.
        /// </summary>
        private async Task LoadSupplierSectionsAsync()
        {
            try
            {
                InvoiceList.Clear();
                InvoiceList.AddRange(await GetInvoiceListAsync());

                // These helpers read only InvoiceList, so they must run after the refill above.
                TodayInvoice = GetTodayInvoice();
                OverdueCustomer = GetOverdueCustomer();
                OverdueInvoice = GetOverdueInvoice();
                OverdueTotalAmount = GetOverdueTotalAmount();

                // Returns at once unless the user has the read_native_insights permission. Any
                // non-web exception from the KPI fetch lands in the catch below.
                await InitializeForKpiAsync();
            }
            catch (Exception ex)
            { HandleExceptionAsync(ex, false); }

            UpdateSupplierSectionUi();
        }

        private void UpdateSupplierSectionUi()
        {
            RaisePropertyChanged(() => HiText);
            RaisePropertyChanged(() => SelectedShortcutList);
            RaisePropertyChanged(() => UnselectedShortcutList);
            RaisePropertyChanged(() => TodayInvoice);
            RaisePropertyChanged(() => OverdueCustomer);
            RaisePropertyChanged(() => OverdueInvoice);
            RaisePropertyChanged(() => OverdueTotalAmount);
        }

        /// <summary>
        /// Wraps the session's selected customer for the view. Both branches call FromWpUser the
        /// same way, so a null customer is passed straight through.
        /// </summary>
        private SelectedUserItemViewModel GetSelectedCustomer()
        {
            var customer = _sessionService.SelectedCustomer;

            if (customer == null)
            { return SelectedUserItemViewModel.FromWpUser(this, customer); }
            
            return SelectedUserItemViewModel.FromWpUser(this, customer);
        }

        /// <summary>
        /// With no selected customer it only raises the section's notifications and returns.
        /// Otherwise it sets SelectedUser, the loyalty points and the stamp count. When
        /// isShowingLoading is true, the loading dialog is hidden on both exit paths.
        /// </summary>
        private async Task LoadCustomerSectionsAsync(bool isShowingLoading)
        {
            try
            {
                if (SelectedCustomer == null)
                {
                    UpdateCustomerSectionUi();

                    if (isShowingLoading) Dialog.HideLoading();
                    return;
                }
                
                SelectedUser = GetSelectedCustomer();
                // Waits on a network fetch of the point history before the cached total is read;
                // see GetCurrentCustomerPointsAsync.
                CurrentCustomerPoint = await GetCurrentCustomerPointsAsync();
                Stamp = GetStamp();

                // Update UI
                UpdateCustomerSectionUi();
            }
            catch (Exception ex)
            { HandleExceptionAsync(ex, false); }

            // Runs after the catch too, so the section is refreshed even when loading the points
            // failed.
            UpdateCustomerSectionUi();
            if (isShowingLoading) Dialog.HideLoading();
        }

        private void UpdateCustomerSectionUi()
        {
            RaisePropertyChanged(() => CurrentCustomerPoint);
            RaisePropertyChanged(() => Stamp);
            RaisePropertyChanged(() => ShouldShowCustomerSection);
        }

        /// <summary>
        /// Supplier taken from the session on every read, so the value changes as soon as
        /// Session.SetCurrentSupplier is called.
        /// </summary>
        internal override Supplier CurrentSupplier => _sessionService.Supplier;

        /// <summary>
        /// Returns an empty list when there is no current supplier or user. Otherwise it asks the
        /// order repository to fetch and cache the representative's payment orders, then reads the
        /// visible invoices from that cache.
        /// </summary>
        private async Task<IList<WpOrder>> GetInvoiceListAsync()
        {
            IList<WpOrder> invoiceList = new List<WpOrder>();

            var supplier = CurrentSupplier;
            if (supplier == null) return invoiceList;

            var user = _sessionService.CurrentUser;
            if (user == null) return invoiceList;
            
            // Fetch errors are handled inside InvokeInvoiceApiAsync, so the cached invoices below
            // are still read when the device is offline.
            await InvokeInvoiceApiAsync();

            // customer: null asks for invoices across all customers; the IsRep flag from the
            // configuration is passed on to the repository.
            invoiceList = _orderRepository.GetVisibleInvoices(supplier, user, customer: null, AppConfiguration.IsRep);
            return invoiceList;
        }

        /// <summary>
        /// Fetches and caches payment orders for the current user under the current supplier.
        /// Exceptions are handled and not rethrown, so callers go on with whatever the cache holds.
        /// </summary>
        private async Task InvokeInvoiceApiAsync()
        {
            try
            {
                var currentUser = _sessionService.CurrentUser;
                await _orderRepository.FetchAndCacheRepresentativePaymentOrders(CurrentSupplier, currentUser.Id);
            }
            catch (Exception ex)
            { HandleExceptionAsync(ex, false); }
        }

        private int GetStamp()
        {
            return 888;
        }

        /// <summary>
        /// Sum of GetTotalAfterDiscount over every invoice in InvoiceList, not only those due
        /// before today.
        /// </summary>
        private decimal GetOverdueTotalAmount()
        {
            return GetSumTotalAfterDiscount(InvoiceList);
        }

        /// <summary>
        /// Number of invoices in InvoiceList.
        /// </summary>
        private int GetOverdueInvoice()
        {
            return InvoiceList.Count;
        }

        /// <summary>
        /// Counts distinct non-null UserIds. Invoices for users 5, 5 and 7 plus one with no UserId
        /// give 2.
        /// </summary>
        private int GetOverdueCustomer()
        {
            return InvoiceList.Where(i => i != null && i.UserId != null).Select(i => i.UserId).ToList().Distinct().ToList().Count;
        }

        /// <summary>
        /// Sums the invoices dated today. DocumentDate is used when present and CreatedAt
        /// otherwise; only the date part is compared with DateTime.Today. An invoice with a
        /// DocumentDate of today at 14:30 counts even if it was created yesterday.
        /// </summary>
        private decimal GetTodayInvoice()
        {
            var today = DateTime.Today;

            return GetSumTotalAfterDiscount(InvoiceList.Where(i =>
            {
                var documentDate = i.DocumentDate;
                var createdAt = i.CreatedAt;

                if (documentDate != null)
                {
                    var dt = ((DateTime)documentDate).Date;
                    return dt.Subtract(today).Days == 0;
                }
                
                return createdAt.Date.Subtract(today).Days == 0;
            }).ToList());
        }

        /// <summary>
        /// A null list is treated as empty, so the sum is 0 in that case.
        /// </summary>
        private static decimal GetSumTotalAfterDiscount(
            IList<WpOrder> invoices)
        {
            if (invoices == null)
                invoices = new List<WpOrder>();

            return invoices.Sum(i => i.GetTotalAfterDiscount());
        }

        /// <summary>
        /// Returns 0 when there is no current supplier or selected customer. Otherwise it fetches
        /// the customer's point history with a page size of one million, so a single page holds the
        /// full history, then reads the cached record; a missing record also gives 0.
        /// </summary>
        private async Task<decimal> GetCurrentCustomerPointsAsync()
        {
            var supplier = CurrentSupplier;
            if (supplier == null) return default;

            var selectedCustomer = SelectedCustomer;
            if (selectedCustomer == default) return default;
            
            var selectedCustomerId = selectedCustomer.Id;

            await _loyaltyPointRepository.FetchAndCachePointHistoryAsync(supplier, selectedCustomerId, pageSize: 1000000);

            var customerPoint = _loyaltyPointRepository.GetCustomerPointHistory(supplier, selectedCustomerId);

            return customerPoint == null ? decimal.Zero : customerPoint.Points;
        }

        public override string Title => "Home Page";

        /// <summary>
        /// Wrapper around the selected customer shown in the customer section; set in
        /// LoadCustomerSectionsAsync and ChangeCurrentCustomer.
        /// </summary>
        public SelectedUserItemViewModel SelectedUser
        {
            get { return _selectedUser; }
            set
            {
                if (Equals(_selectedUser, value)) return;
                _selectedUser = value;
                RaisePropertyChanged(() => SelectedUser);
            }
        }

        private SelectedUserItemViewModel _selectedUser;

        /// <summary>
        /// Only representatives may pick a different customer; ChangeCurrentCustomer returns at
        /// once otherwise.
        /// </summary>
        public bool CanSwitchUsers => AppConfiguration.IsRep;

        /// <summary>
        /// True while the Add New Task picker is open; ShowUnselectedShortcutList sets it, and
        /// BackToShortcut or DismissSelectedPopup clears it.
        /// </summary>
        public bool IsAddNewTask
        {
            get { return _isAddNewTask; }
            set
            {
                if (_isAddNewTask == value) return;
                _isAddNewTask = value;
                RaisePropertyChanged(() => IsAddNewTask);
            }
        }

        /// <summary>
        /// Toggled by ShowSupplierPanel. ShouldShowCustomerSection is raised here because it is
        /// false whenever the supplier panel is open.
        /// </summary>
        public bool IsShowSupplier
        {
            get { return _isShowSupplier; }
            set
            {
                if (_isShowSupplier == value) return;
                _isShowSupplier = value;
                RaisePropertyChanged(() => ShowSupplierCommand);
                RaisePropertyChanged(() => ShouldShowCustomerSection);
                RaisePropertyChanged(() => IsShowSupplier);
            }
        }
        
        private bool _isAddNewTask;
        private bool _isShowSupplier;

        /// <summary>
        /// Each read builds a new Command, so bindings that re-read the property after a change
        /// notification get a fresh instance.
        /// </summary>
        public ICommand ViewTodayCommand
        {
            get { return new Command(async () => await ViewTodayAsync()); }
        }

        public ICommand ViewOverdueCommand
        {
            get { return new Command(async () => await ViewOverdueAsync()); }
        }

        /// <summary>
        /// Document code passed to the history screen, also used as a TaskType that
        /// RemoveNoPermissionShortcuts always strips.
        /// </summary>
        private const string InvoiceDocumentName = "invoice";

        /// <summary>
        /// Opens invoice history filtered from now to now, that is, today's invoices.
        /// </summary>
        private async Task ViewTodayAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                var parameter = new HistoryParameter
                {
                    FilterFrom = DateTime.Now,
                    FilterTo = DateTime.Now,
                    DefaultDocumentCode = InvoiceDocumentName
                };

                await Navigation.Navigate<HistoryViewModel, HistoryParameter>(parameter);
            });
        }

        /// <summary>
        /// Opens invoice history with no date filter; only the invoice document code is set.
        /// </summary>
        private async Task ViewOverdueAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                var parameter = new HistoryParameter
                {
                    DefaultDocumentCode = InvoiceDocumentName
                };

                await Navigation.Navigate<HistoryViewModel, HistoryParameter>(parameter);
            });
        }

        public ICommand SwitchUsersCommand
        {
            get { return new Command(() => ChangeCurrentCustomer()); }
        }

        public ICommand CompleteSearchCommand
        {
            get { return new Command(SearchUnselectedShortcuts); }
        }

        /// <summary>
        /// An empty or blank search shows the full unselected list. Otherwise every item's
        /// IsVisible is set to whether its trimmed Text contains the search text, ignoring case,
        /// and the matching items go into a new filtered collection. For example, "pay" keeps an
        /// item labelled "Payment".
        /// </summary>
        private void SearchUnselectedShortcuts()
        {
           try
            {
                // A null SearchText is treated as empty, and surrounding spaces are ignored.
                string searchText = (SearchText ?? "").Trim();

                if (string.IsNullOrEmpty(searchText))
                {
                    // Shares the UnselectedShortcutList instance and leaves each item's IsVisible
                    // as it is.
                    FilteredUnselectedShortcutList = UnselectedShortcutList;
                }
                else
                {
                    var searchFilteredList = UnselectedShortcutList
                        .Where(i => { 
                            string value = (i.Text ?? "").Trim();
                            // IsVisible is set on the shared items, so ConfirmUnselectedShortcuts
                            // later skips items hidden by the last search.
                            i.IsVisible = string.IsNullOrEmpty(searchText) || value.Contains(searchText, StringComparison.OrdinalIgnoreCase);
                            return i.IsVisible;
                        }).ToList();

                    FilteredUnselectedShortcutList = new ObservableCollection<ShortcutItemViewModel>(searchFilteredList);
                }
               // false means the collection is not cloned; only a change notification is raised.
               OnChangingFilteredUnselectedShortcuts(false);
            }
            catch (Exception ex)
            { HandleExceptionAsync(ex, false); }
        }

        public ICommand ResetToDefaultCommand
        {
            get { return new Command(() => ResetToDefault()); }
        }

        public ICommand CancelShortcutCommand
        {
            get { return new Command(() => CancelShortcut()); }
        }

        public ICommand ConfirmShortcutCommand
        {
            get { return new Command(() => ConfirmSelectedShortcut(isSavingToRam: true)); }
        }

        public ICommand EditShortcutCommand
        {
            get { return new Command(() => ShowSelectedShortcutPage()); }
        }

        public ICommand ShowRewardCommand
        {
            get { return new Command(async () => await ShowRewardsHistoryAsync()); }
        }

        public ICommand AddNewTaskCommand
        {
            get { return new Command(() => ShowUnselectedShortcutList()); }
        }

        public ICommand GoToReportAbsentCommand
        {
            get { return new Command(async () => await GoToReportAbsentAsync()); }
        }

        public ICommand GotoSettingsCommand
        {
            get { return new Command(() => GotoSettingsAsync()); }
        }

        public ICommand BackToShortcutCommand
        {
            get { return new Command(() => BackToShortcut()); }
        }

        public ICommand ConfirmUnselectedCommand
        {
            get { return new Command(() => ConfirmUnselectedShortcuts()); }
        }

        public ICommand ShowSupplierCommand
        {
            get { return new Command(() => ShowSupplierPanel()); }
        }

        public ICommand GoToSalesInsightsCommand
        {
            get { return new Command(async () =>
                        await GoToInsightsAsync("sales")); }
        }
        public ICommand GoToCollectionInsightsCommand
        {
            get { return new Command(async () =>
                        await GoToInsightsAsync("collection")); }
        }

        public ICommand GoToCallRateInsightsCommand
        {
            get { return new Command(async () =>
                        await GoToInsightsAsync("call_rate")); }
        }

        /// <summary>
        /// Replaces the selection with the permanent shortcuts only. Nothing is stored until the
        /// selection is confirmed.
        /// </summary>
        private void ResetToDefault()
        {
            SelectedShortcutList.Clear();
            SelectedShortcutList.AddRange(GetPermanentShortcutList());
        }

        /// <summary>
        /// Drops unsaved edits by reloading the stored selection (or the permanent list when
        /// nothing is stored) and rebuilding the unselected pool, then closes the popups.
        /// </summary>
        private void CancelShortcut()
        {
            SelectedShortcutList.Clear();
            SelectedShortcutList.AddRange(DefaultSelectedShortcutList);
            UnselectedShortcutList.Clear();
            UnselectedShortcutList.AddRange(DefaultUnselectedShortcutList);
            DismissSelectedPopup();
        }

        /// <summary>
        /// Hides both the edit popup and the add-task picker.
        /// </summary>
        private void DismissSelectedPopup()
        {
            // We use this instead it does not cause the Home() page to reload.
            IsPopupVisible = false;
            IsAddNewTask = false;
        }

        /// <summary>
        /// When isSavingToRam is true the current selection is stored first. The popups are then
        /// closed and UpdateItems recomputes the visibility flags from SelectedShortcutList.
        /// </summary>
        private void ConfirmSelectedShortcut(bool isSavingToRam)
        {
            try
            {
                if (isSavingToRam)
                { SaveSelectedShortcutsInRam(); }

                PrintingService.PrintDebugInfo(SelectedShortcutList);

                DismissSelectedPopup();
                UpdateItems();
            }
            catch (Exception ex)
            { HandleExceptionAsync(ex, false); }
        }

        /// <summary>
        /// Clears the delete handler on each selected item before storing, so no event delegate is
        /// handed to the preferences service. These are the live items of SelectedShortcutList;
        /// GetSelectedShortcutListFromRam reattaches the handler when the list is reloaded.
        /// </summary>
        private void SaveSelectedShortcutsInRam()
        {
            // Make sure that events are defaulted.
            var shortcuts = SelectedShortcutList ?? new ObservableCollection<ShortcutItemViewModel>();

            foreach (var s in shortcuts)
            { 
                s.OnDeletingShortcut = null;
            }

            // The ShortcutsInRam setter removes duplicate TaskTypes before saving under the
            // current user and supplier key.
            ShortcutsInRam = shortcuts;
        }

        /// <summary>
        /// Reloads the stored selection, with delete handlers attached, and opens the edit popup.
        /// </summary>
        private void ShowSelectedShortcutPage()
        {
            SelectedShortcutList.Clear();
            SelectedShortcutList.AddRange(GetSelectedShortcutListFromRam());
            IsPopupVisible = true;
        }

        /// <summary>
        /// Rebuilds the pool so it leaves out what is selected now, shows it unfiltered and opens
        /// the picker.
        /// </summary>
        private void ShowUnselectedShortcutList()
        {
            UnselectedShortcutList.Clear();
            UnselectedShortcutList.AddRange(DefaultUnselectedShortcutList);
            FilteredUnselectedShortcutList = UnselectedShortcutList;
            IsAddNewTask = true;
        }

        private void BackToShortcut()
        {
            IsAddNewTask = false;
        }

        /// <summary>
        /// Adds the picker's checked, visible items to the selection. The Select All row and types
        /// already selected are skipped, each added item gets the delete handler, and the picker
        /// closes. The search text is cleared first.
        /// </summary>
        private void ConfirmUnselectedShortcuts()
        {
            SearchText = string.Empty;

            // Get selected tasks from unselected page (visible + checked + not Select All)
            var validated = UnselectedShortcutList.Where(
                i => i.IsChecked == true && 
                !i.TaskType.Equals(AppResource.SelectAll) && i.IsVisible).ToList();

            // Remove selected tasks from unselected reservoir which are already selected.
            validated = validated.Where(i => IsSelectedShortcut(i) == false).ToList();
            // Items coming from the pool carry no delete handler, so they get one here before
            // joining the selection.
            foreach (var s in validated)
            { s.OnDeletingShortcut = OnDeletingShortcut; }

            SelectedShortcutList.AddRange(validated);
            RaisePropertyChanged(() => SelectedShortcutList);
            BackToShortcut();
        }

        /// <summary>
        /// Case-insensitive TaskType match against the selection; a null TaskType on either side
        /// counts as an empty string.
        /// </summary>
        private bool IsSelectedShortcut(ShortcutItemViewModel validated)
        {
            string taskType = validated.TaskType ?? "";

            return SelectedShortcutList.Any(i => (i.TaskType ?? "").Equals(taskType,
                StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Opens or closes the supplier panel. The supplier list is refreshed only when it opens.
        /// </summary>
        private void ShowSupplierPanel()
        {
            IsShowSupplier = !IsShowSupplier;

            if (IsShowSupplier)
            { RefreshSuplierList(); }

            RaisePropertyChanged(() => ShouldShowCustomerSection);
        }

        /// <summary>
        /// Opens the insights screen in the given mode; the commands use "sales", "collection" and
        /// "call_rate".
        /// </summary>
        private async Task GoToInsightsAsync(string insightsMode)
        {
            var parameter = new NativeInsightsParameter { NativeInsightsMode = insightsMode };

            await EnsureSingleNavigationAsync(async () =>
            { await Navigation.Navigate<NativeInsightsViewModel, NativeInsightsParameter>(parameter); });
        }

        /// <summary>
        /// For representatives only: on a background task it opens the customer list in select
        /// mode, stores the returned customer in the session and reloads the customer section,
        /// which hides the loading dialog.
        /// </summary>
        private void ChangeCurrentCustomer()
        {
            try
            {
                if (!CanSwitchUsers) return;
                this.RunInBackground(async () =>
                {
                    await EnsureSingleNavigationAsync(async () =>
                    {
                        CustomersParameter parameter = new CustomersParameter(
                            mode: Mode.Select, viewMode: NorroVoEnum.None, 
                            IsRep, title:SelectCustomer);

                        // The customer list returns a WpUser that is stored in the session as it
                        // comes back.
                        var customer = await Navigation.Navigate<CustomersViewModel, CustomersParameter, WpUser>(parameter);

                        // Update the selected customer for loyalty points.
                        Session.SetSelectedCustomer(customer);

                        // Update UI
                        SelectedUser = GetSelectedCustomer();

                        // true here makes LoadCustomerSectionsAsync hide the loading dialog on its
                        // way out.
                        await LoadCustomerSectionsAsync(isShowingLoading : true);

                        await RaisePropertyChanged(() => HasSelectedUser);
                        await RaisePropertyChanged(() => SelectedUser);
                        await RaisePropertyChanged(() => ShouldShowCustomerSection);
                    });
                });
            }
            catch (Exception ex)
            { HandleExceptionAsync(ex, false); }
        }

        /// <summary>
        /// Points formatted with two decimals and group separators in the current culture (1234.5
        /// becomes "1,234.50" in English cultures) and placed into CurrentCustomerPointsFormat.
        /// </summary>
        public string CurrentCustomerPointText
        {
            get
            {
                string value = CurrentCustomerPoint.ToString("N2");
                return string.Format(CurrentCustomerPointsFormat, value);
            }
        }

        public string TodayInvoiceText
        {
            get { return GetAmountText(Settings.CurrencySymbol, TodayInvoice); }
        }

        /// <summary>
        /// Joins currency and amount with a space: "$" and 1234.5 give "$ 1,234.50", with the
        /// separators depending on the culture.
        /// </summary>
        private static string GetAmountText(string currency, decimal number)
        {
            string value = number.ToString("N2");
            return string.Format(TextFormat, currency, value);
        }

        /// <summary>
        /// Setting a different value also raises CurrentCustomerPointText, which is derived from
        /// it.
        /// </summary>
        protected decimal CurrentCustomerPoint
        {
            get { return _currentCustomerPoint; }
            set
            {
                if (decimal.Equals(_currentCustomerPoint, value)) return;
                _currentCustomerPoint = value;
                RaisePropertyChanged(() => CurrentCustomerPointText);
                RaisePropertyChanged(() => CurrentCustomerPoint);
            }
        }

        private decimal _currentCustomerPoint;

        /// <summary>
        /// Total of today's invoices; a change also raises TodayInvoiceText.
        /// </summary>
        protected decimal TodayInvoice
        {
            get { return _todayInvoice; }
            set
            {
                if (decimal.Equals(_todayInvoice, value)) return;
                _todayInvoice = value;
                RaisePropertyChanged(() => TodayInvoiceText);
                RaisePropertyChanged(() => TodayInvoice);
            }
        }

        private decimal _todayInvoice;

        /// <summary>
        /// Count of distinct customers in InvoiceList, from GetOverdueCustomer.
        /// </summary>
        public int OverdueCustomer
        {
            get { return _overdueCustomer; }
            private set
            {
                if (_overdueCustomer == value) return;
                _overdueCustomer = value;
                RaisePropertyChanged(() => OverdueCustomer);
            }
        }

        private int _overdueCustomer;

        /// <summary>
        /// Count of invoices in InvoiceList, from GetOverdueInvoice.
        /// </summary>
        public int OverdueInvoice
        {
            get { return _overdueInvoice; }
            private set
            {
                if (_overdueInvoice == value) return;
                _overdueInvoice = value;
                RaisePropertyChanged(() => OverdueInvoice);
            }
        }

        private int _overdueInvoice;

        /// <summary>
        /// Sum of InvoiceList after discounts, formatted with the currency symbol.
        /// </summary>
        public string OverdueTotalAmountText
        {
            get { return GetAmountText(Settings.CurrencySymbol, OverdueTotalAmount); }
        }

        protected decimal OverdueTotalAmount
        {
            get { return _overdueTotalAmount; }
            set
            {
                if (decimal.Equals(_overdueTotalAmount, value)) return;
                _overdueTotalAmount = value;
                RaisePropertyChanged(() => OverdueTotalAmountText);
                RaisePropertyChanged(() => OverdueTotalAmount);
            }
        }

        private decimal _overdueTotalAmount;

        /// <summary>
        /// Number of check-ins this month, set by InitializeCallRateCountAsync.
        /// </summary>
        public int CallRate
        {
            get { return _callRate; }
            private set
            {
                if (_callRate == value) return;
                _callRate = value;
                RaisePropertyChanged(() => CallRate);
            }
        }

        private int _callRate;

        /// <summary>
        /// Formats with "{0} Stamps", so a Stamp of 3 shows as "3 Stamps".
        /// </summary>
        public string StampText
        {
            get { return string.Format(StampFormat, Stamp); }
        }

        public int Stamp
        {
            get { return _stamp; }
            private set
            {
                if (_stamp == value) return;
                _stamp = value;
                RaisePropertyChanged(() => StampText);
                RaisePropertyChanged(() => Stamp);
            }
        }

        private int _stamp;

        /// <summary>
        /// Changing the user changes SelectedShortcutListKey, so everything read through that key
        /// (the stored shortcuts and the default selection) is raised together with the name texts
        /// and KPI visibility.
        /// </summary>
        protected WpUser CurrentUser
        {
            get { return _currentUser; }
            set
            {
                if (Equals(_currentUser, value)) return;
                _currentUser = value;
                RaisePropertyChanged(() => CurrentUserName);
                RaisePropertyChanged(() => CurrentUserFullName);
                RaisePropertyChanged(() => HiText);
                RaisePropertyChanged(() => SelectedShortcutListKey);

                // Non-UI properties
                RaisePropertyChanged(() => ShortcutsInRam);
                RaisePropertyChanged(() => EditShortcutCommand);
                RaisePropertyChanged(() => DefaultSelectedShortcutList);
                RaisePropertyChanged(() => CancelShortcutCommand);

                RaisePropertyChanged(() => IsKpiSectionVisible);

                RaisePropertyChanged(() => CurrentUser);
            }
        }

        private WpUser _currentUser;

        /// <summary>
        /// Read from the session on each access, so it reflects Session.SetSelectedCustomer at
        /// once.
        /// </summary>
        public WpUser SelectedCustomer => _sessionService.SelectedCustomer;

        private const string TextFormat = "{0} {1}";

        /// <summary>
        /// The customer section shows only with a customer selected and the supplier panel closed.
        /// </summary>
        public bool ShouldShowCustomerSection => SelectedCustomer != null && IsShowSupplier == false;

        private const string StampFormat = "{0} Stamps";

        /// <summary>
        /// The user's email, or an empty string when there is no user.
        /// </summary>
        public string CurrentUserName
        {
            get
            {
                var user = CurrentUser;
                return user != null ? user.Email : string.Empty;
            }
        }

        public string CurrentUserFullName
        {
            get
            {
                var user = CurrentUser;
                return user != null ? user.GetFullName() : string.Empty;
            }
        }

        /// <summary>
        /// Bound to a list tap; ChangeCurrentSupplier ignores taps whose item is not a
        /// SupplierCustomer.
        /// </summary>
        public ICommand SelectSupplierCommand
        {
            get { return new Command<ItemTappedEventArgs>(ChangeCurrentSupplier); }
        }

        /// <summary>
        /// The stored selection for the current user and supplier when one exists; otherwise the
        /// permanent shortcuts (Settings, plus Show QR when enabled). Exceptions are handled and
        /// the list built so far is returned.
        /// </summary>
        private ObservableCollection<ShortcutItemViewModel> DefaultSelectedShortcutList
        {
            get
            {
                ObservableCollection<ShortcutItemViewModel> values = new ObservableCollection<ShortcutItemViewModel>();

                try
                {
                    values = GetSelectedShortcutListFromRam();

                    if (values.IsNullOrEmpty() == false) return values;
                    
                    values = GetPermanentShortcutList();
                    return values; 
                }
                catch (Exception ex)
                { HandleExceptionAsync(ex, false); }

                return values;
            }
        }

        /// <summary>
        /// Removes the shortcuts the user may not use. "take_order", the invoice type and
        /// "delivery" are removed in every case; the other types are removed when the matching
        /// CanPerform*, CanViewPaymentPage or Has* flag of the given model is false. A null input
        /// is treated as empty.
        /// </summary>
        private static ObservableCollection<ShortcutItemViewModel> RemoveNoPermissionShortcuts(
            ObservableCollection<ShortcutItemViewModel> values,
            HomeViewModel model)
        {
            values = values ?? new ObservableCollection<ShortcutItemViewModel>();

            // The list is matched with List.Contains, which compares exactly, so a TaskType that
            // differs only in case is not removed.
            List<string> removedTaskTypes = new List<string>();
            removedTaskTypes.Add("take_order");
            removedTaskTypes.Add(InvoiceDocumentName);
            removedTaskTypes.Add("delivery");

            // Show up only if 'CanPerformMinimumStockHolding' condition is met
            if (!model.CanPerformMinimumStockHolding)
            { removedTaskTypes.Add("MinimumStockHoldingTaskType"); }

            if (!model.CanViewPaymentPage)
            { removedTaskTypes.Add("collect_payment"); }

            // "take_count_take_order" is removed when either the stock-count permission or the
            // HasTakeCountTakeOrderTask flag is missing; a duplicate entry in the list does no
            // harm.
            if (!model.CanPerformStockCount)
            {
                removedTaskTypes.Add("take_count_take_order");
                removedTaskTypes.Add("take_count");    
            }
            
            // "return" is removed when either sales returns or van sales returns are not
            // permitted.
            if (!model.CanPerformSalesReturns)
            {
                removedTaskTypes.Add("return");
                removedTaskTypes.Add("sales_return");
            }
            
            if (!model.CanPerformVanSalesReports)
            { removedTaskTypes.Add("van_sales_report"); }

            if (!model.CanPerformVanSalesReturns)
            { removedTaskTypes.Add("return"); }

            if (!model.CanPerformVanSalesStockIn)
            { removedTaskTypes.Add("van_stock_in_task_type"); }

            if (!model.CanPerformVanSalesStockOut)
            { removedTaskTypes.Add("van_stock_out"); }

            if (!model.CanPerformVanSalesTransferRequest)
            { removedTaskTypes.Add("van_transfer_request"); }

            if (!model.CanPerformStockRequest)
            { removedTaskTypes.Add("transfer_request"); }

            if (!model.HasApprovalTask)
            { removedTaskTypes.Add("approval"); }

            if (!model.HasCheckInTask)
            { removedTaskTypes.Add("check_in"); }

            if (!model.HasCheckOutTask)
            { removedTaskTypes.Add("check_out"); }

            if (!model.HasReportForwardTask)
            { removedTaskTypes.Add("report_stock_share_of_shelf"); }

            if (!model.HasRepordNndTask)
            { removedTaskTypes.Add("report_stock_availability"); }

            if (!model.HasStockCountTask)
            { removedTaskTypes.Add("take_stock_count"); }

            if (!model.HasTakeCountTakeOrderTask)
            { removedTaskTypes.Add("take_count_take_order"); }

            if (!model.HasPhotoTask)
            { removedTaskTypes.Add("send_attachments"); }

            if (!model.HasNoteTask)
            { removedTaskTypes.Add("send_notes"); }

            if (!model.HasReportAbsentTask)
            { removedTaskTypes.Add("report_absence"); }

            // Now remove the disallowed tasks.
            values = values.Where(i => removedTaskTypes.Contains(i.TaskType) == false).ToObservableCollection();

            return values;
        }

        /// <summary>
        /// Reads the stored selection and attaches this instance's delete handler to each item,
        /// because stored items carry none.
        /// </summary>
        private ObservableCollection<ShortcutItemViewModel> GetSelectedShortcutListFromRam()
        {
            // Use below to convert into shortcut.
            var shortcuts = ShortcutsInRam;

            foreach (var s in shortcuts)
            { s.OnDeletingShortcut = OnDeletingShortcut; }

            return shortcuts;
        }

        /// <summary>
        /// Shortcuts that cannot be removed: Show QR, only when IsEpodQrCodeEnabled, followed by
        /// Settings. For both, the label and TaskType are the resource text.
        /// </summary>
        private ObservableCollection<ShortcutItemViewModel> GetPermanentShortcutList()
        {
            var values = new ObservableCollection<ShortcutItemViewModel>();

            // Show up only if 'IsEpodQrCodeEnabled' condition is met
            if (IsEpodQrCodeEnabled)
            { values.Add(new ShortcutItemViewModel(AppResource.ShowQr, Resources.AppResource.ShowQr, canBeRemoved: false, OnDeletingShortcut)); }

            values.Add(new ShortcutItemViewModel(AppResource.Settings, Resources.AppResource.Settings, canBeRemoved: false, OnDeletingShortcut));
            
            return values;
        }      

        /// <summary>
        /// A null result from the repository becomes an empty array, so foreach over
        /// AvailableEnabledTaskList does not throw.
        /// </summary>
        private WpCloudSettingTasks[] GetAvailableEnabledTaskList()
        {
            return (_taskRepository.GetAvailableEnabledTask() ?? new WpCloudSettingTasks[] { }).ToArray();
        }

        /// <summary>
        /// Storage key for the selection; user id 42 with supplier "Depot" gives
        /// "42_Depot_SelectedShortcutList".
        /// </summary>
        private const string SelectedShortcutListKeyFormat = "{0}_{1}_SelectedShortcutList";

        /// <summary>
        /// With no user and no supplier, the key becomes "0__SelectedShortcutList", shared by every
        /// such session.
        /// </summary>
        private string SelectedShortcutListKey
        {
            get
            {
                int userId = CurrentUser == null ? 0 : CurrentUser.Id;
                string supplier = CurrentSupplier == null ? string.Empty : CurrentSupplier.Name;
                return string.Format(SelectedShortcutListKeyFormat, userId, supplier);
            }
        }

        /// <summary>
        /// Builds the add-task pool from the enabled cloud tasks plus a fixed set of van, approval
        /// and count tasks and the permission-gated extras. It then drops types already selected
        /// and types the user lacks permission for. A new collection is built on every read.
        /// </summary>
        private ObservableCollection<ShortcutItemViewModel> DefaultUnselectedShortcutList
        {
            get
            {

                ObservableCollection<ShortcutItemViewModel> values = new ObservableCollection<ShortcutItemViewModel>();

                // Cloud tasks are added first, so their labels win over the fixed labels below for
                // the same TaskType.
                foreach (var i in AvailableEnabledTaskList)
                {
                    string taskLabel = i.TaskLabel;
                    string taskType = i.TaskType;
                    var item = new ShortcutItemViewModel(taskLabel, taskType, canBeRemoved: true);
                    
                    AddUniqueShortcut(values, item);
                }

                // Add tasks which are not in available enabled task list
                AddUniqueShortcut(values, new ShortcutItemViewModel(VanSalesReport, "van_sales_report", canBeRemoved: true));
                AddUniqueShortcut(values, new ShortcutItemViewModel(VanStockIn, "van_stock_in_task_type", canBeRemoved: true));
                AddUniqueShortcut(values, new ShortcutItemViewModel(VanStockOut, "van_stock_out", canBeRemoved: true));
                AddUniqueShortcut(values, new ShortcutItemViewModel(Approval, "approval", canBeRemoved: true));
                AddUniqueShortcut(values, new ShortcutItemViewModel(TakeCount, "take_count", canBeRemoved: true));

                // Show up only if 'CanPerformMinimumStockHolding' condition is met
                if (CanPerformMinimumStockHolding)
                { AddUniqueShortcut(values, new ShortcutItemViewModel(MinimumStockHolding, "MinimumStockHoldingTaskType", canBeRemoved: true)); }

                // Show up only if 'CanViewPaymentPage' condition is met
                if (CanViewPaymentPage)
                { AddUniqueShortcut(values, new ShortcutItemViewModel(Payment, "collect_payment", canBeRemoved: true)); }

                // Show up only if 'CanPerformSalesReturns' condition is met
                if (CanPerformSalesReturns)
                { AddUniqueShortcut(values, new ShortcutItemViewModel(AppResource.SalesReturn, "sales_return", canBeRemoved: true)); }

                // Show up only if 'CanPerformStockRequest' condition is met
                if (CanPerformStockRequest)
                { AddUniqueShortcut(values, new ShortcutItemViewModel(TransferRequest, "transfer_request", canBeRemoved: true)); }

                // Show up only if 'CanPerformVanSalesTransferRequest' condition is met
                if (CanPerformVanSalesTransferRequest)
                { AddUniqueShortcut(values, new ShortcutItemViewModel(VanTransferRequest, "van_transfer_request", canBeRemoved: true)); }

                // Matches against whatever SelectedShortcutList holds at this moment, which is why
                // callers fill the selection before reading this property.
                var selectedList = SelectedShortcutList;
                values = values.Where(i =>
                    !selectedList.Any(j => j.TaskType.Equals(i.TaskType,
                        StringComparison.OrdinalIgnoreCase))).ToObservableCollection();

                // Remove the layout which the user is not authorized to do.
                values = RemoveNoPermissionShortcuts(values, this);

                return values;
            }
        }

        /// <summary>
        /// Adds the item only when no item with the same TaskType exists, ignoring case, so the
        /// first item of a type wins.
        /// </summary>
        private static void AddUniqueShortcut(
            ObservableCollection<ShortcutItemViewModel> source, ShortcutItemViewModel inserted)
        {
            string taskType = inserted.TaskType ?? "";

            if (source.Any(i => taskType.Equals(i.TaskType, StringComparison.OrdinalIgnoreCase)))
            { return; }

            source.Add(inserted);
        }

        /// <summary>
        /// Ignores taps on anything that is not a SupplierCustomer; otherwise it wraps the tapped
        /// item and switches to that supplier.
        /// </summary>
        private void ChangeCurrentSupplier(ItemTappedEventArgs item)
        {
            try
            {
                var selectedSupplierCustomer = item.ItemData as SupplierCustomer;

                if (selectedSupplierCustomer == null)
                { return; }

                var itemViewModel = new SupplierItemViewModel(selectedSupplierCustomer);
                ChangeCurrentSupplier(itemViewModel);
            }
            catch (Exception ex)
            { HandleExceptionAsync(ex, false); }
        }

        /// <summary>
        /// On a background task it checks that the signed-in user may enter the supplier, switches
        /// account when the supplier's email differs, sets the supplier in the session and prepares
        /// its context. When the context is ready it checks the login status again and opens the
        /// root view; otherwise it removes the supplier from the session. The loading dialog is
        /// hidden in finally, including after early returns.
        /// </summary>
        private void ChangeCurrentSupplier(SupplierItemViewModel item, bool isFromNotification = false)
        {
            RunInBackground(async () =>
            {
                var newSupplier = item.Supplier;
                var newSupplierItem = newSupplier.Supplier;
                bool isRep = _appConfigurationService.IsRep;
                bool isDrive = _appConfigurationService.IsDrive;

                // This check runs before the loading dialog opens; when it fails,
                // ValidateUserVsSupplierAsync has already shown any message.
                bool canSelectSupplier = await ValidateUserVsSupplierAsync(
                    SignedInUser, newSupplierItem, _initializer, Dialog, isShowingMessage: true, isRep, isDrive);

                if (canSelectSupplier == false) return;

                Dialog.ShowLoading();

                try
                {
                    var user = await _azure.GetSignedInUser();
                    var currentEmail = user.Email;
                    // Different email means another account; the user must confirm the switch, and
                    // declining stops here.
                    bool isDifferentUser = newSupplier.Email != currentEmail;

                    if (isDifferentUser)
                    {
                        var shouldSwitch = await SwitchUsersAsync(item);
                        if (shouldSwitch == false) return;
                    }

                    var supplier = newSupplier.Supplier;
                    var supplierName = item.Name;

                    // Set current supplier in session
                    Session.SetCurrentSupplier(supplier);

                    // Non-short-circuit OR on two bools: the context is prepared when it has not
                    // been prepared yet or the account just changed.
                    if (!_initializer.IsInitialized | isDifferentUser)
                    {
                        ShowToast(string.Format(AppResource.EnteringSupplierMessage, supplierName));

                        // Errors here are discarded; IsInitialized below decides between
                        // navigating and removing the supplier.
                        try
                        { await _initializer.InitializePreSupplierContextAsync(supplier); }
                        catch (Exception) { }
                    }

                    if (_initializer.IsInitialized)
                    {
                        // Checked again after initialization; a concurrent login on another device
                        // or a missing connection stops with an alert.
                        var status = await _initializer.CanUserLoginToSupplierAsync(user, supplier);

                        if (status == PermissionToLoginStatus.DeniedDueToConcurrentLogin)
                        {
                            Dialog.Alert(UserIsLoggedInFromOtherDeviceMessage);
                            return;
                        }

                        if (status == PermissionToLoginStatus.DeniedDueToInternet)
                        {
                            Dialog.Alert(AppResource.UnableToEnterSupplierDueToInternetIssueMessage);
                            return;
                        }

                        // The memory cache is emptied before entering the new supplier, so no data
                        // from the previous supplier is served.
                        _memoryCache.Clear();
                        var rootParameter = new RootViewModelParameter(isFromNotification);
                        await Navigation.Navigate<RootViewModel, RootViewModelParameter>(rootParameter);
                    }
                    else
                    {
                        // Now remove the current supplier from session
                        ShowToast(AppResource.UnableToLoadSettings);
                        // Leaves no current supplier in the session when its context could not be
                        // prepared.
                        Session.RemoveCurrentSupplier();
                    }
                }
                catch (Exception ex)
                { await HandleExceptionAsync(ex, false); }
                finally
                { Dialog.HideLoading(); }
            });
        }

        /// <summary>
        /// Same supplier switch as ChangeCurrentSupplier, but guarded by _isNavigating. The
        /// permission check runs after initialization, through CanUserLoginToSupplierAsync, and a
        /// failed initialization is reported to analytics with the exception before the supplier is
        /// removed.
        /// </summary>
        private void SelectSupplierInBackground(SupplierItemViewModel item, bool isFromNotification)
        {
            string methodName;
            AppType applicationName;
            WpUser currentUser;
            
            try
            {
                // The method name, app type and user are read before the background work, so the
                // analytics call below receives them.
                methodName = MethodBase.GetCurrentMethod().Name;
                applicationName = _appConfigurationService.Type;
                currentUser = Session.CurrentUser;

                if (_isNavigating) { return; }

                RunInBackground(async () =>
                {
                    Dialog.ShowLoading();
                    // Keeps the initialization exception, if any, for the analytics report in the
                    // else branch.
                    Exception loadSettingException = null;
                    _isNavigating = true;

                    try
                    {
                        var signedInUser = await _azure.GetSignedInUser();
                        var currentEmail = signedInUser.Email;

                        var supplierCustomer = item.Supplier;
                        bool isDifferentUser = (supplierCustomer.Email != currentEmail);

                        if (isDifferentUser)
                        {
                            var shouldSwitch = await SwitchUsersAsync(item);
                            if (shouldSwitch == false) return;
                        }

                        var supplier = supplierCustomer.Supplier;
                        var supplierName = item.Name;

                        // Set current supplier in session
                        Session.SetCurrentSupplier(supplier);

                        if (!_initializer.IsInitialized | isDifferentUser)
                        {
                            ShowToast(string.Format(AppResource.EnteringSupplierMessage, supplierName));

                            try
                            { await _initializer.InitializePreSupplierContextAsync(supplier); }
                            catch (Exception ex)
                            { loadSettingException = ex; }
                        }

                        if (_initializer.IsInitialized)
                        {
                            // Shows the matching alert itself, so a false result simply stops.
                            bool isPermitted = await CanUserLoginToSupplierAsync(signedInUser, supplier, isShowingMessage: true);
                            if (isPermitted == false) { return; }

                            var rootParameter = new RootViewModelParameter(isFromNotification);
                            await Navigation.Navigate<RootViewModel, RootViewModelParameter>(rootParameter);
                        }
                        else
                        {
                            // Fetch details before clearing the session.
                            var customer = _sessionService.SelectedCustomer;
                            // Reads the selected customer before RemoveCurrentSupplier so the
                            // report still has it.
                            AnalyticsServiceUtil.TrackUnableToLoadSettings<HomeViewModel>(_analytics, methodName, applicationName,
                                                            supplier, customer, currentUser, loadSettingException);
                            ShowToast(AppResource.UnableToLoadSettings);
                            Session.RemoveCurrentSupplier();
                        }
                    }
                    catch (Exception ex)
                    { HandleExceptionAsync(ex, false); }
                    finally
                    {
                        // Cleared in finally, so a failed or declined switch still allows the next
                        // one.
                        _isNavigating = false;
                        Dialog.HideLoading();
                    }
                });
            }
            catch (Exception ex)
            { HandleExceptionAsync(ex, false); Dialog.HideLoading(); }
        }

        /// <summary>
        /// Reads the rep and drive flags from the configuration and delegates to
        /// ValidateUserVsSupplierAsync with this view model's initializer and dialog.
        /// </summary>
        protected async Task<bool> CanUserLoginToSupplierAsync(
            User signedInUser, 
            Supplier supplier, 
            bool isShowingMessage)
        {
            var initializer = _initializer;
            var appConfiguration = AppConfiguration;

            bool isRep = appConfiguration.IsRep;
            bool isDrive = appConfiguration.IsDrive;
            var dialog = Dialog;

            return await ValidateUserVsSupplierAsync(signedInUser, supplier, initializer,
                                dialog, isShowingMessage, isRep, isDrive);
        }

        /// <summary>
        /// Maps the initializer's login status to yes or no. A wrong role is refused with a message
        /// that depends on the app flavour. A concurrent login is refused with no message, and a
        /// missing connection is refused with an alert when isShowingMessage is true. A wrong role
        /// with neither flag set falls through to true, as do all other statuses.
        /// </summary>
        public static async Task<bool> ValidateUserVsSupplierAsync(
            User signedInUser, Supplier supplier, 
            IInitializerService initializer, IUserDialogs dialog, 
            bool isShowingMessage,
            bool isBoRep, bool isBoDrive)
        {
            // Now check if the selected supplier is allowed
            var status = await initializer.CanUserLoginToSupplierAsync(signedInUser, supplier);

            if (status == PermissionToLoginStatus.DeniedDueToWrongRole)
            {
                if (isBoRep)
                {
                    if (isShowingMessage) { dialog.Alert(LoginDeniedUseDriveAppInstead); }
                    
                    return false;
                }
                else if (isBoDrive)
                {
                    if (isShowingMessage) { dialog.Alert(LoginDeniedAsUserIsNotADriver); }
                    
                    return false;
                }
            }

            if (status == PermissionToLoginStatus.DeniedDueToConcurrentLogin)
            { return false; }

            if (status == PermissionToLoginStatus.DeniedDueToInternet)
            {
                if (isShowingMessage)
                { dialog.Alert(Resources.AppResource.UnableToEnterSupplierDueToInternetIssueMessage); }

                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Asks for confirmation naming the supplier's user. On yes it records the sign-out, signs
        /// out, clears local data and signs in with the supplier's email. Returns the user's
        /// answer.
        /// </summary>
        private async Task<bool> SwitchUsersAsync(SupplierItemViewModel item)
        {
            bool shouldSwitchUsers = await Dialog.ConfirmAsync(string.Format(SwitchDifferentUsersConfirmationMessage, item.DisplayUserName),
                Resources.AppResource.SwitchUsers);

            if (shouldSwitchUsers)
            {
                // For Analytics Purpose
                AnalyticsServiceUtil.TrackSignOut(Analytics);

                await _azure.SignOut();

                // Clear the local database from previous user
                _dataClearance.ClearSafeProjectsLocalData();

                // Going to apply to a new user, there is no way back
                await _azure.SignIn(item.Supplier.Email);
            }

            return shouldSwitchUsers;
        }

        public string ShortcutsText => AppResource.Shortcuts;
        public string WorkflowText => AppResource.Workflow;

        /// <summary>
        /// The label of the enabled "report_absence" cloud task, matched ignoring case, or the
        /// resource text when there is no such task or the lookup throws.
        /// </summary>
        public string ReportAbsentText
        {
            get
            {
                try
                {
                    var task = this.AvailableEnabledTaskList.FirstOrDefault(
                        i => i.TaskType.Equals("report_absence", StringComparison.OrdinalIgnoreCase));

                    if (task == null)
                    { return AppResource.ReportAbsent; }

                    return task.TaskLabel;
                }
                catch (Exception ex)
                { HandleExceptionAsync(ex, false); }

                return AppResource.ReportAbsent;
            }
        }

        public string ShowQrText => AppResource.ShowQr;
        public string SettingsText => AppResource.Settings;
        public string ResetToDefaultText => AppResource.ResetToDefault;
        public string AddNewTaskText => AppResource.AddNewTask;

        /// <summary>
        /// True only while TickUnselectedShortcut or TickSelectAll changes check states in code.
        /// </summary>
        public bool ShouldPreventEvents
        {
            get { return _shouldPreventEvents; }
            private set
            {
                if (_shouldPreventEvents == value) return;
                _shouldPreventEvents = value;
                RaisePropertyChanged(() => ShouldPreventEvents);
            }
        }

        private bool _shouldPreventEvents;

        /// <summary>
        /// Unticks Select All after a single item was ticked, with ShouldPreventEvents true during
        /// the change; the flag is reset after the catch.
        /// </summary>
        public void TickUnselectedShortcut()
        {
            try
            {
                ShouldPreventEvents = true;
                IsSelectAllChecked = false;
            }
            catch (Exception ex)
            { HandleExceptionAsync(ex, false); }

            ShouldPreventEvents = false;
        }

        /// <summary>
        /// Copies the Select All state onto every item of the filtered list, then assigns a clone
        /// so the bound list is replaced. An indeterminate (null) state changes no item.
        /// </summary>
        public void TickSelectAll()
        {
            try
            {
                ShouldPreventEvents = true;
                var tickValue = IsSelectAllChecked;

                // Exit if nullable
                if (tickValue == null) return;

                foreach (var i in FilteredUnselectedShortcutList)
                { i.IsChecked = tickValue; }

                // true forces a clone; the FilteredUnselectedShortcutList setter ignores the same
                // instance.
                OnChangingFilteredUnselectedShortcuts(isSettingValue: true);
            }
            catch (Exception ex)
            { HandleExceptionAsync(ex, false); }

            ShouldPreventEvents = false;
        }

        /// <summary>
        /// When isSettingValue is true a clone is assigned, so the setter sees a new reference and
        /// raises its notifications. The explicit raise below covers the case without cloning.
        /// </summary>
        private void OnChangingFilteredUnselectedShortcuts(bool isSettingValue)
        {
            if (isSettingValue)
            { FilteredUnselectedShortcutList = FilteredUnselectedShortcutList.Clone(); }

            RaisePropertyChanged(() => FilteredUnselectedShortcutList);
        }

        public string SelectAllText => AppResource.SelectAll;

        /// <summary>
        /// Three states: checked, unchecked and null; TickSelectAll does nothing to the items when
        /// it is null.
        /// </summary>
        public bool? IsSelectAllChecked
        {
            get { return _isChecked; }
            set
            {
                if (IsSelectAllChecked == value) return;
                _isChecked = value;
                RaisePropertyChanged(() => IsSelectAllChecked);
            }
        }

        private bool? _isChecked = false;

        /// <summary>
        /// Both return false in every case, so views bound to them keep those parts hidden.
        /// </summary>
        public bool IsStampsVisible => false; 
        public bool IsWorkflowShortcutVisible => false;
        
        /// <summary>
        /// When false, RemoveNoPermissionShortcuts strips "report_absence". A change raises the
        /// pool and the commands that rebuild it.
        /// </summary>
        public bool HasReportAbsentTask
        {
            get { return _hasReportAbsentTask; }
            set
            {
                if (_hasReportAbsentTask == value) return;
                _hasReportAbsentTask = value;
                RaisePropertyChanged(() => DefaultUnselectedShortcutList);
                RaisePropertyChanged(() => CancelShortcutCommand);
                RaisePropertyChanged(() => AddNewTaskCommand);
                RaisePropertyChanged(() => HasReportAbsentTask);
            }
        }

        private bool _hasReportAbsentTask;

        /// <summary>
        /// Points show only while a customer is selected.
        /// </summary>
        public bool IsPointVisible => SelectedCustomer != null;

        private async Task GotoSettingsAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            { await Navigation.Navigate<MoreViewModel>(); });
        }

        private async Task GoToReportAbsentAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            { await Navigation.Navigate<ReportAbsentViewModel>(); });
        }

        /// <summary>
        /// App type copied from the configuration service in the constructor.
        /// </summary>
        public AppType AppTypeValue
        {
            get { return _appType; }
            set
            {
                if (_appType == value) { return; }

                _appType = value;
                RaisePropertyChanged(() => AppTypeValue);
            }
        }

        AppType _appType;

        /// <summary>
        /// Greeting built from HiTextFormat and the user's full name, which is empty when there is
        /// no user.
        /// </summary>
        public string HiText
        {
            get { return string.Format(Alvevo.Arclight.Base.Core.Resources.AppResource.HiTextFormat, CurrentUserFullName); }
        }

        /// <summary>
        /// Sales target against actual, rebuilt by ConvertToNativeInsightsKpiItemViewModel.
        /// </summary>
        public NativeInsightsKpiItemViewModel SalesKpi
        {
            get { return _salesKpi; }
            set
            {
                if (Equals(_salesKpi, value)) return;
                _salesKpi = value;
                RaisePropertyChanged(() => SalesKpi);
            }
        }

        private NativeInsightsKpiItemViewModel _salesKpi;

        public NativeInsightsKpiItemViewModel CollectionKpi
        {
            get { return _collectionKpi; }
            set
            {
                if (Equals(_collectionKpi, value)) return;
                _collectionKpi = value;
                RaisePropertyChanged(() => CollectionKpi);
            }
        }

        private NativeInsightsKpiItemViewModel _collectionKpi;

        /// <summary>
        /// True only when a current user exists and has the "read_native_insights" permission; it
        /// also gates InitializeForKpiAsync.
        /// </summary>
        public bool IsKpiSectionVisible
        {
            get
            {
                var user = CurrentUser;
                return user?.Can("read_native_insights") ?? false;
            }
        }

        /// <summary>
        /// Account returned by the Azure service, filled in the background by Initialize and used
        /// to check supplier login.
        /// </summary>
        private User SignedInUser
        {
            get { return _signedInUser; }
            set
            {
                if (Equals(_signedInUser, value)) return;
                _signedInUser = value;
                RaisePropertyChanged(() => SignedInUser);
            }
        }

        User _signedInUser;

        /// <summary>
        /// Every ShouldShow* property below follows the same pattern: a private setter that raises
        /// only on change, assigned by UpdateItems.
        /// </summary>
        public bool ShouldShowVanStockInTask
        {
            get { return _shouldShowVanStockInTask; }
            private set
            {
                if (_shouldShowVanStockInTask == value) return;
                _shouldShowVanStockInTask = value;
                RaisePropertyChanged(() => ShouldShowVanStockInTask);
            }
        }

        private bool _shouldShowVanStockInTask;

        public bool ShouldShowVanStockOutTask
        {
            get { return _shouldShowVanStockOutTask; }
            private set
            {
                if (_shouldShowVanStockOutTask == value) return;
                _shouldShowVanStockOutTask = value;
                RaisePropertyChanged(() => ShouldShowVanStockOutTask);
            }
        }

        private bool _shouldShowVanStockOutTask;

        public bool ShouldShowPaymentTask
        {
            get { return _shouldShowPaymentTask; }
            private set
            {
                if (_shouldShowPaymentTask == value) return;
                _shouldShowPaymentTask = value;
                RaisePropertyChanged(() => ShouldShowPaymentTask);
            }
        }

        private bool _shouldShowPaymentTask;

        public bool ShouldShowVanTransferRequestTask
        {
            get { return _shouldShowVanTransferRequestTask; }
            private set
            {
                if (_shouldShowVanTransferRequestTask == value) return;
                _shouldShowVanTransferRequestTask = value;
                RaisePropertyChanged(() => ShouldShowVanTransferRequestTask);
            }
        }

        private bool _shouldShowVanTransferRequestTask;

        public bool ShouldShowVanSalesReturnTask
        {
            get { return _shouldShowVanSalesReturnTask; }
            private set
            {
                if (_shouldShowVanSalesReturnTask == value) return;
                _shouldShowVanSalesReturnTask = value;
                RaisePropertyChanged(() => ShouldShowVanSalesReturnTask);
            }
        }

        private bool _shouldShowVanSalesReturnTask;

        public bool ShouldShowApprovalTask
        {
            get { return _shouldShowApprovalTask; }
            private set
            {
                if (_shouldShowApprovalTask == value) return;
                _shouldShowApprovalTask = value;
                RaisePropertyChanged(() => ShouldShowApprovalTask);
            }
        }

        private bool _shouldShowApprovalTask;

        public bool ShouldShowCheckInTask
        {
            get { return _shouldShowCheckInTask; }
            private set
            {
                if (_shouldShowCheckInTask == value) return;
                _shouldShowCheckInTask = value;
                RaisePropertyChanged(() => ShouldShowCheckInTask);
            }
        }

        private bool _shouldShowCheckInTask;

        public bool ShouldShowCheckOutTask
        {
            get { return _shouldShowCheckOutTask; }
            private set
            {
                if (_shouldShowCheckOutTask == value) return;
                _shouldShowCheckOutTask = value;
                RaisePropertyChanged(() => ShouldShowCheckOutTask);
            }
        }

        private bool _shouldShowCheckOutTask;

        public bool ShouldShowNonCustomerLocationsTakeCountTask
        {
            get { return _shouldShowNonCustomerLocationsTakeCountTask; }
            private set
            {
                if (_shouldShowNonCustomerLocationsTakeCountTask == value) return;
                _shouldShowNonCustomerLocationsTakeCountTask = value;
                RaisePropertyChanged(() => ShouldShowNonCustomerLocationsTakeCountTask);
            }
        }

        private bool _shouldShowNonCustomerLocationsTakeCountTask;

        public bool ShouldShowReportForwardTask
        {
            get { return _shouldShowReportForwardTask; }
            private set
            {
                if (_shouldShowReportForwardTask == value) return;
                _shouldShowReportForwardTask = value;
                RaisePropertyChanged(() => ShouldShowReportForwardTask);
            }
        }

        private bool _shouldShowReportForwardTask;

        public bool ShouldShowRepordNndTask
        {
            get { return _shouldShowRepordNndTask; }
            private set
            {
                if (_shouldShowRepordNndTask == value) return;
                _shouldShowRepordNndTask = value;
                RaisePropertyChanged(() => ShouldShowRepordNndTask);
            }
        }

        private bool _shouldShowRepordNndTask;

        public bool ShouldShowSalesReturnTask
        {
            get { return _shouldShowSalesReturnTask; }
            private set
            {
                if (_shouldShowSalesReturnTask == value) return;
                _shouldShowSalesReturnTask = value;
                RaisePropertyChanged(() => ShouldShowSalesReturnTask);
            }
        }

        private bool _shouldShowSalesReturnTask;

        public bool ShouldShowStockCountTask
        {
            get { return _shouldShowStockCountTask; }
            private set
            {
                if (_shouldShowStockCountTask == value) return;
                _shouldShowStockCountTask = value;
                RaisePropertyChanged(() => ShouldShowStockCountTask);
            }
        }

        private bool _shouldShowStockCountTask;

        public bool ShouldShowTakeCountTakeOrderTask
        {
            get { return _shouldShowTakeCountTakeOrderTask; }
            private set
            {
                if (_shouldShowTakeCountTakeOrderTask == value) return;
                _shouldShowTakeCountTakeOrderTask = value;
                RaisePropertyChanged(() => ShouldShowTakeCountTakeOrderTask);
            }
        }

        private bool _shouldShowTakeCountTakeOrderTask;

        public bool ShouldShowVanSalesReportTask
        {
            get { return _shouldShowVanSalesReportTask; }
            private set
            {
                if (_shouldShowVanSalesReportTask == value) return;
                _shouldShowVanSalesReportTask = value;
                RaisePropertyChanged(() => ShouldShowVanSalesReportTask);
            }
        }

        private bool _shouldShowVanSalesReportTask;

        public bool ShouldShowPhotoTask
        {
            get { return _shouldShowPhotoTask; }
            private set
            {
                if (_shouldShowPhotoTask == value) return;
                _shouldShowPhotoTask = value;
                RaisePropertyChanged(() => ShouldShowPhotoTask);
            }
        }

        private bool _shouldShowPhotoTask;

        public bool ShouldShowNoteTask
        {
            get { return _shouldShowNoteTask; }
            private set
            {
                if (_shouldShowNoteTask == value) return;
                _shouldShowNoteTask = value;
                RaisePropertyChanged(() => ShouldShowNoteTask);
            }
        }

        private bool _shouldShowNoteTask;

        public bool ShouldShowReportAbsentTask
        {
            get { return _shouldShowReportAbsentTask; }
            private set
            {
                if (_shouldShowReportAbsentTask == value) return;
                _shouldShowReportAbsentTask = value;
                RaisePropertyChanged(() => ShouldShowReportAbsentTask);
            }
        }

        private bool _shouldShowReportAbsentTask;

        public bool ShouldShowTakeOrderTask
        {
            get { return _shouldShowTakeOrderTask; }
            private set
            {
                if (_shouldShowTakeOrderTask == value) return;
                _shouldShowTakeOrderTask = value;
                RaisePropertyChanged(() => ShouldShowTakeOrderTask);
            }
        }

        private bool _shouldShowTakeOrderTask;

        public bool ShouldShowTransferRequestTask
        {
            get { return _shouldShowTransferRequestTask; }
            private set
            {
                if (_shouldShowTransferRequestTask == value) return;
                _shouldShowTransferRequestTask = value;
                RaisePropertyChanged(() => ShouldShowTransferRequestTask);
            }
        }

        private bool _shouldShowTransferRequestTask;

        public bool ShouldShowMinimumStockHoldingTask
        {
            get { return _shouldShowMinimumStockHoldingTask; }
            private set
            {
                if (_shouldShowMinimumStockHoldingTask == value) return;
                _shouldShowMinimumStockHoldingTask = value;
                RaisePropertyChanged(() => ShouldShowMinimumStockHoldingTask);
            }
        }

        private bool _shouldShowMinimumStockHoldingTask;

        /// <summary>
        /// Skipped without the insights permission. The call rate is loaded before the sales and
        /// collection figures.
        /// </summary>
        public async Task InitializeForKpiAsync()
        {
            if (!IsKpiSectionVisible) { return; }

            await InitializeCallRateCountAsync();
            await InitializeSalesAndCollectionKPIAsync();
        }

        /// <summary>
        /// Shows the cached check-in count for the current month first, then fetches the month's
        /// check-ins and counts again. A web error keeps the cached count, and any other error
        /// after the first read sets 0. Requires CurrentSupplier and CurrentUser to be set, because
        /// CurrentUser.Id is read outside the try.
        /// </summary>
        public async Task InitializeCallRateCountAsync()
        {
            var supplier = CurrentSupplier;
            DateTime _selectedDate = DateTime.Today;

            // Month bounds at local midnight: in a 31-day month the range is day 1 to day 31, and
            // AddMonths(1).AddDays(-1) from day 1 lands on the last day whatever the month length.
            DateTime firstDayOfMonth = new DateTime(_selectedDate.Year, _selectedDate.Month, 1);
            DateTime lastDayOfMonth = firstDayOfMonth.AddMonths(1).AddDays(-1);

            // This first read happens outside the try, so its exceptions reach the caller.
            var checkInList = _taskRepository.GetRepresentativeCheckInList(supplier, CurrentUser.Id, 
                customerUserId: null, false, firstDayOfMonth, lastDayOfMonth);

            CallRate = checkInList.Count;

            try
            {
                // Because we are using it, we expect this to get filled to the RAM.
                await _taskRepository.FetchAndCacheRepresentativeCheckInsAsync(supplier, CurrentUser.Id, 
                    firstDayOfMonth.ToUniversalTime(), lastDayOfMonth.ToUniversalTime());

                checkInList = _taskRepository.GetRepresentativeCheckInList(supplier, CurrentUser.Id,
                    customerUserId: null, false, firstDayOfMonth, lastDayOfMonth);

                CallRate = checkInList.Count;
            }
            catch (Exception ex) when (ex.IsWebException())
            { }
            catch
            { CallRate = 0; }
        }

        /// <summary>
        /// Shows the cached KPI figures, then fetches fresh ones and shows those. Only web errors
        /// are handled here; any other exception from the fetch goes to the caller.
        /// </summary>
        public async Task InitializeSalesAndCollectionKPIAsync()
        {
            // Get/update sales and collection KPI
            var nativeInsightsDetails = _nativeInsightsRepository.GetNativeInsightsKpiDetails(CurrentSupplier, CurrentUser);
            ConvertToNativeInsightsKpiItemViewModel(nativeInsightsDetails);
            
            try
            {
                // The true argument is passed to the repository's fetch; the returned details
                // replace the cached ones shown above.
                nativeInsightsDetails = await _nativeInsightsRepository.FetchAndCacheNativeInsightsKpiAsync(CurrentSupplier, CurrentUser, true);
                ConvertToNativeInsightsKpiItemViewModel(nativeInsightsDetails);
            }
            catch (Exception ex) when (ex.IsWebException())
            { }

            RaisePropertyChanged(() => IsKpiSectionVisible);
        }

        /// <summary>
        /// Builds new sales and collection KPI items with the current currency symbol. Null details
        /// give items with null targets and actuals rather than no items.
        /// </summary>
        private void ConvertToNativeInsightsKpiItemViewModel(NativeInsightsKpiDetails details)
        {
            var salesKpi = new NativeInsightsKpiItemViewModel(currencySymbol: Settings.CurrencySymbol,
                details?.TargetSales, details?.ActualSales);

            var collectionKpi = new NativeInsightsKpiItemViewModel(currencySymbol: Settings.CurrencySymbol,
                details?.TargetCollection, details?.ActualCollection);

            SalesKpi = salesKpi;
            CollectionKpi = collectionKpi;
        }

        /// <summary>
        /// Enabled cloud tasks, set once in Initialize. DefaultUnselectedShortcutList and
        /// ReportAbsentText are built from it, so a change raises them too.
        /// </summary>
        WpCloudSettingTasks[] AvailableEnabledTaskList
        {
            get { return _availableEnabledTaskList; }
            set
            {
                if (Equals(AvailableEnabledTaskList, value)) return;
                _availableEnabledTaskList = value;
                RaisePropertyChanged(() => DefaultUnselectedShortcutList);
                RaisePropertyChanged(() => CancelShortcutCommand);
                RaisePropertyChanged(() => AddNewTaskCommand);
                RaisePropertyChanged(() => ReportAbsentText);
                RaisePropertyChanged(() => AvailableEnabledTaskList);
            }
        }

        WpCloudSettingTasks[] _availableEnabledTaskList;

        /// <summary>
        /// Stored shortcut selection for SelectedShortcutListKey, read and written through the fast
        /// preferences service rather than held in a field. The getter returns a new de-duplicated
        /// collection on every read.
        /// </summary>
        private ObservableCollection<ShortcutItemViewModel> ShortcutsInRam
        {
            get
            {
                var selectedShortcutListKey = SelectedShortcutListKey;
                var shortcuts = new ObservableCollection<ShortcutItemViewModel>();
                // A missing or null stored value becomes an empty collection.
                shortcuts = _fastPreferencesService.GetObject(selectedShortcutListKey, shortcuts) ??
                                new ObservableCollection<ShortcutItemViewModel>();

                shortcuts = GetDistictCloneByType(shortcuts);
                return shortcuts;
            }
            // A null value is stored as an empty list, and anything else is stored after duplicate
            // TaskTypes are removed. The properties derived from the stored selection are then
            // raised.
            set
            {
                if (Equals(ShortcutsInRam, value)) return;

                var selectedShortcutListKey = SelectedShortcutListKey;
                var values = value;

                if (value == null)
                {
                    values = new ObservableCollection<ShortcutItemViewModel>();
                }
                else
                {
                    // during saving make sure there is no worry about duplicates
                    // e.g. when I insert Payment in selected shortcut, I should Not allow inserting new Payment
                    values = GetDistictCloneByType(value);
                }

                _fastPreferencesService.SetObject(selectedShortcutListKey, values);
                RaisePropertyChanged(() => EditShortcutCommand);
                RaisePropertyChanged(() => DefaultSelectedShortcutList);
                RaisePropertyChanged(() => CancelShortcutCommand);
                RaisePropertyChanged(() => ShortcutsInRam);
            }
        }

        /// <summary>
        /// Set once LoadHomePageSectionsAsync has run, whether or not it succeeded; nothing in this
        /// class resets it.
        /// </summary>
        private bool HasLoadedHomePageSections
        {
            get { return _hasLoadedHomePageSections; }
            set
            {
                if (_hasLoadedHomePageSections == value) return;
                _hasLoadedHomePageSections = value;
                RaisePropertyChanged(() => HasLoadedHomePageSections);
            }
        }

        /// <summary>
        /// Clones the list, then keeps one item per TaskType, the last one seen winning. Keys
        /// compare exactly, so "Payment" and "payment" both stay; [A1, B, A2] by type gives A2 and
        /// B.
        /// </summary>
        private static ObservableCollection<ShortcutItemViewModel> GetDistictCloneByType(
            ObservableCollection<ShortcutItemViewModel> values)
        {
            values = values.Clone();
            Dictionary<string, ShortcutItemViewModel> dictionary = new Dictionary<string, ShortcutItemViewModel>();
            foreach (var i in values)
            { dictionary[i.TaskType] = i; }

            values = new ObservableCollection<ShortcutItemViewModel>(dictionary.Values.ToList());
            return values;
        }

        bool _hasLoadedHomePageSections = false;

        /// <summary>
        /// Shown only when AnnouncementText is non-empty.
        /// </summary>
        public bool IsShowingAnnouncement => !string.IsNullOrEmpty(AnnouncementText);

        /// <summary>
        /// Private setter; this class never assigns it.
        /// </summary>
        public bool IsProgressBarVisible
        {
            get { return _isProgressBarVisible; }
            private set
            {
                if (_isProgressBarVisible == value) { return; }
                
                _isProgressBarVisible = value;
                RaisePropertyChanged(() => IsProgressBarVisible);
            }
        }

        bool _isProgressBarVisible;

        public bool IsArticleVisible
        {
            get { return _isArticleVisible; }
            private set
            {
                if (_isArticleVisible == value) { return; }
                
                _isArticleVisible = value;
                RaisePropertyChanged(() => IsArticleVisible);
            }
        }

        bool _isArticleVisible;

        /// <summary>
        /// Articles list with a private setter; the setter raises only when a different instance is
        /// assigned.
        /// </summary>
        public List<WpArticle> Articles
        {
            get { return _articles; }
            private set
            {
                if (Equals(Articles, value)) { return; }
                
                _articles = value;
                RaisePropertyChanged(() => Articles);
            }
        }

        List<WpArticle> _articles;
    }
}
