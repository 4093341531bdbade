/*
 * Runs a schedule screen that lists customers to visit by date, together with trip summary and
 * inventory report actions. Initialize starts background jobs that resolve the user's branch and
 * fetch check-ins, delivery tasks and journey plan data into local caches. The list in
 * GroupedItems is then rebuilt from that cache through ConvertToItemViewModels. FirstDate and
 * LastDate hold the loaded date span, and loading, paging and conversion all read and write them.
 * Scrolling past either end adds one week, and task and order messages either update a matching
 * row in place or rebuild the list. A trip summary checklist decides which sections go into the
 * PDF or receipt output, and any change to its items turns that output on or off.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.InAppConfiguration;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.SharedLibrary.ExtensionMethods;
using MoreLinq;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// View model for the schedule screen. Every property setter below returns early when the value
    /// is unchanged and raises change notification otherwise, so bindings refresh only on real
    /// changes.
    /// </summary>
    public class ToDoViewModel : BaseViewModel
    {
        /// <summary>
        /// Dependencies injected through the constructor. They are readonly and are never replaced
        /// after construction.
        /// </summary>
        private readonly IUserRepository _userRepository;
        private readonly ITaskRepository _taskRepository;
        private readonly IAppConfigurationService _appConfiguration;
        private readonly IOrderRepository _orderRepository;
        private readonly IPdfExecutor _pdfExecutor;
        private readonly IBranchRepository _branchRepository;
        private readonly IInventoryReportService _inventoryReport;
        private readonly IStockCountRepository _stockCountRepository;
        private readonly IInAppConfigurationPreferenceService _inAppConfigurationPreferenceService;
        private readonly IJourneyPlanRepository _journeyPlanRepository;
        private readonly ITripRepository _tripRepository;

        /// <summary>
        /// Backing fields for the bindable properties below.
        /// </summary>
        private bool _isBusy;
        private int _selectedItemIndex;
        private DateTime _lastDate;
        private DateTime _firstDate;
        private bool _canPerformTasks;
        private bool _isIndicatorTopIsVisible;
        private bool _isIndicatorBottomIsVisible;
        private bool _toScrollToSelectedItem;
        private bool _toRefreshItems;
        private SelectedUserItemViewModel _selectedCustomerToViewInfo;
        /// <summary>
        /// Starts at today's midnight, so the first load is centred on the current week.
        /// </summary>
        private DateTime _selectedDate = DateTime.Today;
        private IList<DateTime> _currentWeekDates;
        /// <summary>
        /// Starts as an empty collection, so HasItems and the row lookups have something to read
        /// before the first load.
        /// </summary>
        private ObservableCollection<ScheduledCustomerItemViewModel> _groupedItems = new ObservableCollection<ScheduledCustomerItemViewModel>();
        private int? _branchId;
        /// <summary>
        /// The constructor subscribes to CollectionChanged on this initial instance.
        /// </summary>
        private ObservableCollection<TripSummarySelectionItemViewModel> _tripSummarySelection = new ObservableCollection<TripSummarySelectionItemViewModel>();
        private bool _showTripSummarySelectionPopup;
        private bool _showTripSummaryOutputSelectionPopup;
        /// <summary>
        /// Output starts enabled. TripSummarySelectionPropertyChanged turns it off whenever no
        /// option is checked.
        /// </summary>
        private bool _isTripSummaryOutputEnabled = true;
        private bool _isScheduleLoading;

        /// <summary>
        /// Stores the dependencies and hooks the selection collection. No data is loaded until
        /// Initialize runs.
        /// </summary>
        public ToDoViewModel(
            IUserRepository userRepository,
            ITaskRepository taskRepository,
            IAppConfigurationService appConfiguration,
            IOrderRepository orderRepository,
            IPdfExecutor pdfExecutor,
            IBranchRepository branchRepository,
            IInventoryReportService inventoryReport,
            IStockCountRepository stockCountRepository,
            IInAppConfigurationPreferenceService inAppConfigurationPreferenceService,
            IJourneyPlanRepository journeyPlanRepostiory,
            ITripRepository tripRepository
        )
        {
            _userRepository = userRepository;
            _taskRepository = taskRepository;
            _appConfiguration = appConfiguration;
            _orderRepository = orderRepository;
            _pdfExecutor = pdfExecutor;
            _branchRepository = branchRepository;
            _inventoryReport = inventoryReport;
            _stockCountRepository = stockCountRepository;
            _inAppConfigurationPreferenceService = inAppConfigurationPreferenceService;

            // Hooking CollectionChanged means each item added later gets its PropertyChanged
            // handled, which keeps IsTripSummaryOutputEnabled in step with the checkboxes.
            TripSummarySelection.CollectionChanged += TripSummarySelectionCollectionChanged;
            _journeyPlanRepository = journeyPlanRepostiory;
            _tripRepository = tripRepository;
        }

        /// <summary>
        /// Checklist of trip summary sections. The chosen set is passed to the PDF and receipt
        /// generators and is saved per supplier.
        /// </summary>
        public ObservableCollection<TripSummarySelectionItemViewModel> TripSummarySelection
        {
            get => _tripSummarySelection;
            set
            {
                if (Equals(TripSummarySelection, value))
                {
                    return;
                }

                _tripSummarySelection = value;
                // The command properties build a new Command on every read, so raising their names
                // makes bindings fetch fresh instances together with the new collection.
                RaisePropertyChanged(() => ShowTripSummaryPrintSelectionCommand);
                RaisePropertyChanged(() => ShowTripSummaryOutputSelectionCommand);
                RaisePropertyChanged(() => TripSummarySelection);
            }
        }

        public override string Title => AppResource.ToDo;
        /// <summary>
        /// Falls back to 0 when no user is signed in, and that 0 is then passed to every fetch and
        /// lookup.
        /// </summary>
        public int CurrentUserId => Session.CurrentUser?.Id ?? 0;

        public DateTime SelectedDate
        {
            get => _selectedDate;
            set
            {
                if (DateTime.Equals(_selectedDate, value))
                {
                    return;
                }

                _selectedDate = value;
                RaisePropertyChanged(() => SelectedDate);
            }
        }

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

        public ObservableCollection<ScheduledCustomerItemViewModel> GroupedItems
        {
            get => _groupedItems;
            set
            {
                if (Equals(GroupedItems, value))
                {
                    return;
                }

                _groupedItems = value;
                // HasItems is derived from this collection, so it is raised as well.
                RaisePropertyChanged(() => HasItems);
                RaisePropertyChanged(() => GroupedItems);
            }
        }

        /// <summary>
        /// True when the list has at least one row. IsNullOrEmpty also treats a null collection as
        /// empty.
        /// </summary>
        public bool HasItems => !GroupedItems.IsNullOrEmpty();

        public bool IsRepAllowedToAddNewCustomer
        {
            get
            {
                // Only representative-type apps can allow adding customers.
                if (_appConfiguration.Type != AppType.Rep)
                {
                    return false;
                }

                // Comparing with true makes an unset cloud setting count as not allowed.
                return Settings.CloudSettings.Users.EnableRepresentativesAddCustomer.Rep==true;
            }
        }

        /// <summary>
        /// Index in GroupedItems that the view scrolls to when ToScrollToSelectedItem is set.
        /// </summary>
        public int SelectedDateItemIndex
        {
            get => _selectedItemIndex;
            set
            {
                if (_selectedItemIndex == value)
                {
                    return;
                }

                _selectedItemIndex = value;
                RaisePropertyChanged(() => SelectedDateItemIndex);
            }
        }

        /// <summary>
        /// Last loaded date. LoadItemsToPageAsync sets it, LoadBottomMoreItems pushes it one week
        /// later, and ConvertToItemViewModels reads it to bound the trip queries.
        /// </summary>
        public DateTime LastDate
        {
            get => _lastDate;
            set
            {
                if (DateTime.Equals(_lastDate, value))
                {
                    return;
                }

                _lastDate = value;
                RaisePropertyChanged(() => LastDate);
            }
        }

        /// <summary>
        /// First loaded date. LoadItemsToPageAsync sets it, LoadTopMoreItems pulls it one week
        /// earlier, and ConvertToItemViewModels reads it to bound the trip queries.
        /// </summary>
        public DateTime FirstDate
        {
            get => _firstDate;
            set
            {
                if (DateTime.Equals(_firstDate, value))
                {
                    return;
                }

                _firstDate = value;
                RaisePropertyChanged(() => FirstDate);
            }
        }

        /// <summary>
        /// Set at start and on refresh. The user needs the create_tasks permission, and the
        /// repository must also report a task to perform.
        /// </summary>
        public bool CanPerformTasks
        {
            get => _canPerformTasks;
            set
            {
                if (_canPerformTasks == value)
                {
                    return;
                }

                _canPerformTasks = value;
                RaisePropertyChanged(() => CanPerformTasks);
            }
        }

        /// <summary>
        /// Read from the repository on every access rather than cached. IsHistoryMode is its
        /// inverse and switches GetVisibleDates between four past weeks and two weeks from the
        /// given date.
        /// </summary>
        public bool HasJourneyPlan => _taskRepository.HasJourneyPlan();
        public bool IsHistoryMode => !HasJourneyPlan;
        public bool HasTaskToPerform => _taskRepository.HasTaskToPerform();

        /// <summary>
        /// Shows the top-of-list loader. It also acts as the guard that stops LoadTopMoreItems from
        /// running twice at once, and UpdateItems holds it on while it rebuilds.
        /// </summary>
        public bool IsIndicatorTopIsVisible
        {
            get => _isIndicatorTopIsVisible;
            set
            {
                if (_isIndicatorTopIsVisible == value)
                {
                    return;
                }

                _isIndicatorTopIsVisible = value;
                RaisePropertyChanged(() => IsIndicatorTopIsVisible);
            }
        }

        /// <summary>
        /// Shows the bottom loader. It also guards LoadBottomMoreItems against running twice at
        /// once.
        /// </summary>
        public bool IsIndicatorBottomIsVisible
        {
            get => _isIndicatorBottomIsVisible;
            set
            {
                if (_isIndicatorBottomIsVisible == value)
                {
                    return;
                }

                _isIndicatorBottomIsVisible = value;
                RaisePropertyChanged(() => IsIndicatorBottomIsVisible);
            }
        }

        /// <summary>
        /// Tells the view to scroll to SelectedDateItemIndex. The paging methods clear it after a
        /// delay.
        /// </summary>
        public bool ToScrollToSelectedItem
        {
            get => _toScrollToSelectedItem;
            set
            {
                if (_toScrollToSelectedItem == value)
                {
                    return;
                }

                _toScrollToSelectedItem = value;
                RaisePropertyChanged(() => ToScrollToSelectedItem);
            }
        }

        /// <summary>
        /// Set after a row's visit state changes in place, so the view redraws existing rows.
        /// </summary>
        public bool ToRefreshItems
        {
            get => _toRefreshItems;
            set
            {
                if (_toRefreshItems == value)
                {
                    return;
                }

                _toRefreshItems = value;
                RaisePropertyChanged(() => ToRefreshItems);
            }
        }

        public SelectedUserItemViewModel SelectedCustomerToViewInfo
        {
            get => _selectedCustomerToViewInfo;
            set
            {
                if (Equals(_selectedCustomerToViewInfo, value))
                {
                    return;
                }

                _selectedCustomerToViewInfo = value;
                RaisePropertyChanged(() => SelectedCustomerToViewInfo);
            }
        }

        /// <summary>
        /// Sunday-to-Saturday dates of the current week, produced by GetWeekDates.
        /// </summary>
        public IList<DateTime> CurrentWeekDates
        {
            get => _currentWeekDates;
            set
            {
                if (Equals(CurrentWeekDates, value))
                {
                    return;
                }

                _currentWeekDates = value;
                RaisePropertyChanged(() => CurrentWeekDates);
            }
        }

        /// <summary>
        /// Stays null unless the user is a van sales rep with a branch that can be resolved.
        /// HasBranch and CanGenerateTripSummary derive from it, so both are raised with it.
        /// </summary>
        public int? BranchId
        {
            get => _branchId;
            set
            {
                if (_branchId == value)
                {
                    return;
                }

                _branchId = value;
                RaisePropertyChanged(() => HasBranch);
                RaisePropertyChanged(() => CanGenerateTripSummary);
                RaisePropertyChanged(() => BranchId);
            }
        }
        public bool HasBranch => BranchId.HasValue;

        /// <summary>
        /// A trip summary is allowed with a branch, in the drive app, or with the
        /// read_trip_summaries permission; any one of these is enough.
        /// </summary>
        public bool CanGenerateTripSummary => HasBranch || IsDrive || Session.CurrentUser.Can("read_trip_summaries");

        /// <summary>
        /// Schedule refresh is offered only when version 2 of the journey plan is on in cloud
        /// settings.
        /// </summary>
        public bool CanRefreshSchedule => Settings.CloudSettings.SettingsJourneyPlan.Version2;

        public bool IsDrive => AppConfiguration.IsDrive;

        /// <summary>
        /// ShowTripSummaryPrintSelection and ShowTripSummaryOutputSelection set this flag and the
        /// next one as a pair, so only one trip summary popup is on at a time.
        /// </summary>
        public bool ShowTripSummarySelectionPopup
        {
            get => _showTripSummarySelectionPopup;
            set
            {
                if (_showTripSummarySelectionPopup == value)
                {
                    return;
                }

                _showTripSummarySelectionPopup = value;
                RaisePropertyChanged(() => ShowTripSummarySelectionPopup);
            }
        }

        public bool ShowTripSummaryOutputSelectionPopup
        {
            get => _showTripSummaryOutputSelectionPopup;
            set
            {
                if (_showTripSummaryOutputSelectionPopup == value)
                {
                    return;
                }

                _showTripSummaryOutputSelectionPopup = value;
                RaisePropertyChanged(() => ShowTripSummaryOutputSelectionPopup);
            }
        }

        public bool IsTripSummaryOutputEnabled
        {
            get => _isTripSummaryOutputEnabled;
            set
            {
                if (_isTripSummaryOutputEnabled == value)
                {
                    return;
                }

                _isTripSummaryOutputEnabled = value;
                RaisePropertyChanged(() => IsTripSummaryOutputEnabled);
            }
        }
        /// <summary>
        /// Set by RefreshScheduleFunction around its reload.
        /// </summary>
        public bool IsScheduleLoading
        {
            get => _isScheduleLoading;
            set
            {
                if (_isScheduleLoading == value)
                {
                    return;
                }

                _isScheduleLoading = value;
                RaisePropertyChanged(() => IsScheduleLoading);
            }
        }

        #region COMMANDS

        /// <summary>
        /// Each command property builds a new Command on every read. The async lambdas run without
        /// being awaited by the caller, so the command returns before the work finishes.
        /// </summary>
        public ICommand SelectCustomerToViewInfoCommand => new Command<ScheduledCustomerItemViewModel>(item =>
        {
            SelectCustomerToViewInfo(item);
        });

        public ICommand LoadItemsBasedOnSelectedDateCommand => new Command(async() =>
        {
            await LoadItemsBasedOnSelectedDateAsync();
        });

        /// <summary>
        /// The argument is handed straight to LoadBottomMoreItems.
        /// </summary>
        public ICommand LoadMoreItemsCommand => new Command<object>(item =>
        {
            LoadBottomMoreItems(item);
        });

        public ICommand GoToCustomerHistoryCommand => new Command<ScheduledCustomerItemViewModel>(async item =>
        {
            await GoToCustomerHistoryAsync(item);
        });

        public ICommand ReportAbsentCommand => new Command(async () =>
        {
            await ReportAbsentAsync();
        });

        public ICommand RefreshScheduleCommand => new Command(()=> {
            RefreshScheduleFunction();
        });
        public ICommand GoToPushNotificationsCommand => new Command(async () =>
        {
            await GoToPushNotificationsAsync();
        });

        public ICommand CreateTripSummaryPdfAsyncCommand => new Command(async () =>
        {
            await CreateTripSummaryPdfAsync();
        });

        public ICommand CreateTripSummaryReceiptAsyncCommand => new Command(async () =>
        {
            await CreateTripSummaryReceiptAsync();
        });

        public ICommand ViewInventoryReportAsyncCommand => new Command(async () =>
        {
            await ViewInventoryReportAsync();
        });

        /// <summary>
        /// Uses a method group. The selection popup fills its checklist on first use.
        /// </summary>
        public ICommand ShowTripSummaryPrintSelectionCommand => new Command(ShowTripSummaryPrintSelection);

        public ICommand DismissPopupCommand => new Command(()=> {
            DismissPopup();
        });

        public ICommand ShowTripSummaryOutputSelectionCommand => new Command(ShowTripSummaryOutputSelection);

        #endregion

        /// <summary>
        /// Returns at once and starts two background jobs with no ordering between them. One
        /// resolves the branch and prefetches inventory data. The other works out task permission,
        /// sets the current week and does a forced schedule load.
        /// </summary>
        public override Task Initialize()
        {
            SubscribeToEvents();
            RunInBackground(async () =>
            {
                await UpdateBranchIdAsync();
            });

            RunInBackground(async () =>
            {
                CanPerformTasks = Session.CurrentUser.Can("create_tasks") && HasTaskToPerform;

                CurrentWeekDates = GetWeekDates(DateTime.Now.Date);
                await LoadItemsToPageAsync(isForced: true);
            });

            return Task.CompletedTask;
        }

        protected override void SubscribeToEvents()
        {
            // A push notification update refreshes the badge. Each of the task messages updates
            // one schedule row on a background job through UpdateItemAsync.
            MessagingCenter.Subscribe<object>(this, "PushNotificationUpdated", sender => UpdateNotificationBadge());
            MessagingCenter.Subscribe<object, Models.Tasks.ITask>(this, "PendingTaskCreated", (sender, task) =>
            {
                RunInBackground(async () =>
                {
                    await UpdateItemAsync(task);
                });
            });

            MessagingCenter.Subscribe<object, Models.Tasks.ITask>(this, "PendingTaskSubmittedToCloud", (sender, task) =>
            {
                RunInBackground(async () =>
                {
                    await UpdateItemAsync(task);
                });
            });

            MessagingCenter.Subscribe<object, Models.Tasks.ITask>(this, "PendingTripTaskCompleted", (sender, task) =>
            {
                RunInBackground(async () =>
                {
                    await UpdateItemAsync(task);
                });
            });
            // An order placed on a trip is shown as uploaded through forcedGreen, even if the trip
            // task's own uploaded flag is not set.
            MessagingCenter.Subscribe<object, Models.WordPress.WpOrder>(this, "PendingTripOrderPlacedToCloud", (sender, order) =>
            {
                RunInBackground(async () =>
                {
                    await UpdateItemAsync(order.TripTask, forcedGreen: true);
                });
            });
        }

        /// <summary>
        /// MessagingCenter matches on both the message name and the generic types, so each call
        /// here must mirror its Subscribe call exactly.
        /// </summary>
        protected override void UnsubscribeFromEvents()
        {
            MessagingCenter.Unsubscribe<object>(this, "PushNotificationUpdated");
            MessagingCenter.Unsubscribe<object, Models.Tasks.ITask>(this, "PendingTaskCreated");
            MessagingCenter.Unsubscribe<object, Models.Tasks.ITask>(this, "PendingTaskSubmittedToCloud");
            MessagingCenter.Unsubscribe<object, Models.Tasks.ITask>(this, "PendingTripTaskCompleted");
            MessagingCenter.Unsubscribe<object, Models.WordPress.WpOrder>(this, "PendingTripOrderPlacedToCloud");
        }

        /// <summary>
        /// The forced load fetches the visible range from the server before rebuilding the list.
        /// </summary>
        public override async Task ReloadAsync()
        {
            await LoadItemsToPageAsync(isForced: true);
        }

        /// <summary>
        /// Resolves the branch twice. The first pass uses the cache so a value is available at
        /// once; the second runs after the branch cache is refreshed. Web errors during the fetch
        /// are swallowed, and the second pass then just repeats the first on cached data. HasBranch
        /// is raised on the foreground for the view. Orders and stock counts are prefetched only
        /// when a branch was found.
        /// </summary>
        private async Task UpdateBranchIdAsync()
        {
            //Get the branch id for driver users (based on either selected branch OR user's)
            GetBranchIdForDriverUser();

            //Fetch branches
            try
            {
                await _branchRepository.FetchAndCacheBranchesAsync(Session.Supplier, false);
            }
            catch (Exception ex) when (ex.IsWebException())
            {
                //DO NOTHING
            }

            //Get the branch id for driver users (based on either selected branch OR user's)
            GetBranchIdForDriverUser();

            RunInForeground(() =>
            {
                RaisePropertyChanged(() => HasBranch);
            });

            //Now, minimize the item count to be retrieved
            if (HasBranch)
            {
                //Only fetch the orders and stock counts
                await FetchAndCacheItemsForInventoryReportAsync();
            }
        }

        /// <summary>
        /// Clears BranchId first, so users who are not van sales reps, or whose branch is not
        /// found, end with no branch and HasBranch false.
        /// </summary>
        private void GetBranchIdForDriverUser()
        {
            BranchId = default;

            if (Session?.CurrentUser?.IsVanSalesRep == true)
            {
                if (_branchRepository.GetBranchBasedOnAgentCode(Session.Supplier, Session.CurrentUser.AgentCodes?.FirstOrDefault()) is null)
                {
                    int userBranchId = Session.CurrentUser.BranchId;
                    var b = _branchRepository.GetBranch(Session.Supplier, userBranchId);
                }

                // The branch is looked up from the supplier, the user and the user's agent code. A
                // null result leaves BranchId null.
                BranchId = _branchRepository.GetBranchBasedOnUserAndAgentCode(CurrentSupplier, Session.CurrentUser)?.Id;
            }

            RaisePropertyChanged(() => HasBranch);
        }

        /// <summary>
        /// Fetches orders and stock counts at the same time. A web error from either is ignored,
        /// and the inventory report then works from whatever is already cached.
        /// </summary>
        private async Task FetchAndCacheItemsForInventoryReportAsync()
        {
            try
            {
                await Task.WhenAll(new List<Task>
                {
                    //Order
                    _orderRepository.FetchAndCacheRepresentativeOrders(CurrentSupplier, CurrentUserId),
                    //Stock count
                    _stockCountRepository.FetchAndCacheStockCountEventsAsync(Session.Supplier)
                });
            }
            catch (Exception ex) when (ex.IsWebException())
            {
                //DO NOTHING
            }
        }

        private async Task ReportAbsentAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                await Navigation.Navigate<ReportAbsentViewModel>();
            });
        }

        /// <summary>
        /// Does nothing unless journey plan version 2 is on. The background job repeats the
        /// start-up load: branch, task permission, current week and a forced schedule load. It then
        /// navigates to the root view and hides the loader.
        /// </summary>
        private void RefreshScheduleFunction()
        {
            if (Settings.CloudSettings.SettingsJourneyPlan.Version2)
            {
                IsScheduleLoading = true;

                try
                {
                    RunInBackground(async () =>
                    {
                        Dialog.ShowLoading();

                        await UpdateBranchIdAsync();
                        CanPerformTasks = Session.CurrentUser.Can("create_tasks") && HasTaskToPerform;

                        CurrentWeekDates = GetWeekDates(DateTime.Now.Date);
                        await LoadItemsToPageAsync(isForced: true);

                        await Navigation.Navigate<RootViewModel>();
                        Dialog.HideLoading();
                    });
                    IsScheduleLoading = false;
                }
                catch
                {
                    IsScheduleLoading = false;
                }
            }
        }

        /// <summary>
        /// FirstDate and LastDate are set before anything else because ConvertToItemViewModels
        /// reads them during UpdateItems. Without isForced no network call is made, and the list is
        /// rebuilt from cache only.
        /// </summary>
        private async Task LoadItemsToPageAsync(bool isForced = false)
        {
            //For getting/filling data
            var dates = GetVisibleDates(SelectedDate);
            LastDate = dates.Last();
            FirstDate = dates.First();

            if (isForced)
            {
                await FetchAndCacheItemsAsync(dates, CurrentUserId, isForced);
            }

            UpdateItems(dates, CurrentUserId);

            ToScrollToSelectedItem = true;
        }

        /// <summary>
        /// When a row already exists for the picked date, this only moves the selection and
        /// scrolls. Otherwise it does a forced load around SelectedDate, which also works out a new
        /// set of visible weeks.
        /// </summary>
        public async Task LoadItemsBasedOnSelectedDateAsync()
        {
            var item = GroupedItems?.FirstOrDefault(i => i.ShouldVisitDate.Date == SelectedDate.Date);
            if (item != null)
            {
                SelectedDateItemIndex = GroupedItems.IndexOf(item);
                ToScrollToSelectedItem = true;
            }
            else
            {
                await LoadItemsToPageAsync(isForced: true);
            }
        }

        /// <summary>
        /// Turns the local date list into a UTC window that covers whole days. Example: for Sunday
        /// to Saturday, the start is Sunday 00:00 local, and the end is Saturday plus one day minus
        /// one second, which is Saturday 23:59:59 local. Both ends are then converted to UTC.
        /// </summary>
        private async Task FetchAndCacheItemsAsync(IList<DateTime> dates, int currentUserId, bool isForced = false)
        {
            var firstDate = dates.First();
            var startUtcDate = firstDate.ToUniversalTime();

            var secondDate = dates.Last();
            secondDate = secondDate.AddDays(1);
            secondDate = secondDate.AddSeconds(-1);
            var endUtcDate = secondDate.ToUniversalTime();

            // Check-ins and incomplete deliveries are fetched in every mode; the journey plan
            // source depends on the version setting. The calls run one after another, so a web
            // exception stops the rest and is swallowed. The list is then built from whatever the
            // cache already holds.
            try
            {

                //For view (lazy)-> This fetching of check in task is need for journey plan and non-Journey plan
                await _taskRepository.FetchAndCacheRepresentativeCheckInsAsync(CurrentSupplier, currentUserId, startUtcDate, endUtcDate);
                await _taskRepository.FetchAndCacheRepresentativeIncompleteDeliveryTaskAsync(CurrentSupplier, currentUserId, startUtcDate, endUtcDate);

                if (Settings.CloudSettings.SettingsJourneyPlan.Version2)
                {
                    // isForced is passed only to this fetch.
                    await _journeyPlanRepository.FetchAndCacheJourneyPlanTasksAndRulesAsync(CurrentSupplier, currentUserId, dates, isForced);
                }
                else
                {                 //Fetch user to visit (via journey plan)
                    await _userRepository.FetchAndCacheRepresentativeUsersToVisitAsync(CurrentSupplier, currentUserId, dates);
                }

            }
            catch (Exception ex) when (ex.IsWebException())
            {
                // DO NOTHING
            }
        }

        /// <summary>
        /// Rebuilds from cache every time the screen appears, without fetching. FirstDate and
        /// LastDate are left as they are.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();

            var dates = GetVisibleDates(SelectedDate);
            UpdateItems(dates, CurrentUserId);
        }

        /// <summary>
        /// Replaces the whole list and then picks the row to select. It uses the first row dated
        /// SelectedDate; if there is none, the first row on the last date in the list; and 0 when
        /// the list is empty.
        /// </summary>
        private void UpdateItems(IList<DateTime> dates, int currentUserId)
        {
            // The top indicator stays on during the rebuild, which also stops LoadTopMoreItems
            // from starting meanwhile.
            IsIndicatorTopIsVisible = true;
            GroupedItems = ConvertToItemViewModels(dates, currentUserId).ToObservableCollection();
            IsIndicatorTopIsVisible = false;

            var index = 0;
            if (GroupedItems.Count > 0)
            {
                index = GroupedItems.IndexOf(GroupedItems.FirstOrDefault(i => i.ShouldVisitDate.Date == SelectedDate));
                if (index == -1)
                {
                    var lastItemDate = GroupedItems.Last().ShouldVisitDate.Date;
                    index = GroupedItems.IndexOf(GroupedItems.FirstOrDefault(i => i.ShouldVisitDate.Date == lastItemDate));
                }
            }

            SelectedDateItemIndex = index;
        }

        /// <summary>
        /// Only check-in tasks and delivery tasks from version 2 trips affect the list. A null task
        /// or any other task returns at once.
        /// </summary>
        private async Task UpdateItemAsync(Models.Tasks.ITask task, bool forcedGreen = false)
        {
            if (task == null) return;

            if (task.TaskType != "check_in" && !(task is Models.Tasks.DeliveryTask dleTask && dleTask.IsFromJpV2Trip))
            {
                return;
            }

            var visitedCustomerId = task.VisiteeId;
            var visitDate = task.CompletedAt;
            // A task without a scheduled date is treated as scheduled for today.
            var scheduleDate = task.ScheduledDate?.ToLocalTime() ?? DateTime.Today;
            // forcedGreen marks the row uploaded whatever the task's own flag says.
            var isUploaded = forcedGreen || task.IsUploaded;

            // When the list is empty nothing changes: there is no row to update and no rebuild.
            if (!GroupedItems.IsNullOrEmpty())
            {
                // Trip deliveries must also match the trip, since the same customer can appear in
                // more than one trip on the same day. Check-ins match on date and customer only.
                var item = task is Models.Tasks.DeliveryTask deliveryTask && deliveryTask.IsFromJpV2Trip ?
                    GroupedItems.FirstOrDefault(i => i.ShouldVisitDate.Date == scheduleDate && i.CustomerUserId == visitedCustomerId && i.TripId == deliveryTask.TripId)
                    :
                    GroupedItems.FirstOrDefault(i => i.ShouldVisitDate.Date == scheduleDate && i.CustomerUserId == visitedCustomerId);

                if (item != null)
                {
                    item.CheckedInUtcDateTime = visitDate;
                    item.IsVisited = true;
                    // The OR assignment keeps a row uploaded once it has been, so a later event
                    // that is not uploaded cannot clear it.
                    item.IsUploaded |= isUploaded;

                    ToRefreshItems = true;

                    SelectedDate = scheduleDate;
                    SelectedDateItemIndex = GroupedItems.IndexOf(item);
                    ToScrollToSelectedItem = true;
                }
                else
                {
                    //Reset to today (if the check in was made through trip summary)
                    SelectedDate = DateTime.Today;
                    // When no row matches, the week is reset to today's and the list is rebuilt
                    // from cache without a fetch.
                    CurrentWeekDates = GetWeekDates(DateTime.Now.Date);

                    await LoadItemsToPageAsync(isForced: false);
                    ToRefreshItems = true;
                }
            }
        }

        /// <summary>
        /// Builds rows from cached data only. Each planned visit becomes one row. Check-ins with no
        /// scheduled time, or for customers outside the plan, become extra rows. The result is
        /// sorted by visit date, and rows with an empty DebtorCodeBranchString are dropped.
        /// </summary>
        private IList<ScheduledCustomerItemViewModel> ConvertToItemViewModels(IList<DateTime> dates, int currentUserId)
        {
            bool hasMonthlyPlan = Settings.CloudSettings.SettingsJourneyPlan.Version2;
            var convertedItems = new List<ScheduledCustomerItemViewModel>();

            //Only get the User items-(because the localdb already has filtered the data).
            //Also this journey plan is NOT filtered by customer ids because the original code was filtering by dates only
            var userToVisits = hasMonthlyPlan ? _userRepository.GetUsersToVisitBasedOnDateRange(CurrentSupplier, dates.First(), dates.Last())
            .Where(i => i.FromRepresentativeId == currentUserId) : _userRepository.GetUsersToVisitBasedOnDateRange(CurrentSupplier, dates.First(), dates.Last());

            // The customer ids in the plan decide which check-ins are treated as unplanned below.
            var customerIdsInJourneyPlan = userToVisits.Select(i => i.User.Id).ToList();

            var fromTimestamp = dates.First();
            // Covers through the end of the last day: the last date plus one day, minus one
            // second.
            var toTimeStamp = dates.Last().AddDays(1).AddSeconds(-1);

            // Reduces check-ins to one per customer per calendar day of their Timestamp.
            // DistinctBy keeps the first entry in each group, and check-ins with a null Timestamp
            // share one group per customer.
            var checkInList = _taskRepository.GetRepresentativeCheckInList(CurrentSupplier, currentUserId, null, false, fromTimestamp.ToUniversalTime(), toTimeStamp.ToUniversalTime())
                .GroupBy(g => g.CustomerUserId)
                .Select(s => IEnumerableExtensionMethods.DistinctBy(s, d => d.Timestamp?.Date))
                .SelectMany(item => item);

            var allTrips = _tripRepository.GetTrips(CurrentSupplier);
            // A check-in with no scheduled time, or for a customer missing from the plan, gets a
            // row of its own. A null customer id is compared as 0.
            var extraneousCheckIns =
                    checkInList.Where(i => i.TimestampScheduled == null || !customerIdsInJourneyPlan.Contains(i.CustomerUserId ?? 0))
                    .ToObservableCollection();


            //Get incomplete trip (aside from check ins)
            var checkInListNotFiltered = _taskRepository.GetRepresentativeCheckInList(CurrentSupplier, currentUserId, customerUserId: null, queryByTimestampScheduled: true, FirstDate.Date, LastDate.Date);
            // These lookups query by scheduled time over FirstDate.Date to LastDate.Date, not over
            // the dates argument.
            var deliveryTasks = _taskRepository.GetRepresentativeIncompleteDeliveryTaskList(CurrentSupplier, currentUserId, null, FirstDate.Date, LastDate.Date);

            //First convert all set of data into binder friendly items
            foreach (var dateGroup in userToVisits.GroupBy(x => x.Date))
            {
                // The trip counter and the last trip id start fresh for each date, so fallback
                // labels restart every day. Sorting by TripId keeps the visits of one trip next to
                // each other.
                int currentTripSequence = 0;
                int? currentTripId = 0;
                //sort to make sure it is in order
                convertedItems.AddRange(dateGroup
                    .OrderBy(x => x.TripId)
                    .Select(i => ToJourneyPlannedItemViewModel(i, ref currentTripSequence, ref currentTripId, checkInListNotFiltered, deliveryTasks, allTrips))
                    .ToList());
            }

            // Unplanned rows whose customer is not in the cache come back null and are dropped.
            convertedItems.AddRange(extraneousCheckIns
                .Where(u => u != null)
                .Select(i => ToNonJourneyPlannedItemViewModel(i))
                .Where(w => w != null));

            //Then return in proper binding later
            return convertedItems
                .OrderBy(v => v.ShouldVisitDate)
                .Where(i => !string.IsNullOrEmpty(i.DebtorCodeBranchString))
                .ToList();
        }


        /// <summary>
        /// Maps one planned visit to a row. The ref parameters carry the trip label counter and the
        /// previous trip id between calls for the same date.
        /// </summary>
        private ScheduledCustomerItemViewModel ToJourneyPlannedItemViewModel(
            Models.Alvevo.UserToVisit userItem,
            ref int index,
            ref int? currentTripId,
            IList<Models.WordPress.Tasks.WpTask> checkInList,
            IList<Models.WordPress.Tasks.WpTask> deliveryTasks,
            IList<Models.Laravel.LvTrip> allTrips
        )
        {
            bool hasMonthlyPlan = Settings.CloudSettings.SettingsJourneyPlan.Version2;
            IList<Models.WordPress.Tasks.WpTask> checkInTasks = new List<Models.WordPress.Tasks.WpTask>();
            IList<Models.WordPress.Tasks.WpTask> tripDeliveryTasks = new List<Models.WordPress.Tasks.WpTask>();

            // Version 2 also matches check-ins on journey plan id and looks up deliveries for trip
            // visits. Otherwise check-ins match only on customer and day.
            if (hasMonthlyPlan)
            {
                checkInTasks = GetScheduleCheckInTask(checkInList, userItem.User.Id, userItem.Date, userItem.JourneyPlanId.GetValueOrDefault()).ToList();

                if (userItem.TripId != null)
                {
                    tripDeliveryTasks = GetTripDeliveryTask(deliveryTasks, userItem.User.Id, userItem.Date, userItem.TripId).ToList();
                }

            }
            else
            {
                checkInTasks = GetScheduleCheckInTask(checkInList, userItem.User.Id, userItem.Date).ToList();
            }

            //For disabling result based from preference settings
            var mustCheckinWithinTheSameMonth = Settings.CloudSettings.SettingsJourneyPlan.MustCheckinWithinTheSameMonth;
            var mustCheckinWithinTheSameWeek = Settings.CloudSettings.SettingsJourneyPlan.MustCheckinWithinTheSameWeek;
            var isEnabled = true;

            // Both limits can apply together. The week result is ANDed onto the month result, so a
            // visit outside either one is disabled. Example: a date in last month with both limits
            // on fails the month check and is disabled whatever the week check gives.
            if (mustCheckinWithinTheSameMonth)
            {
                isEnabled = userItem.Date.Date.IsWithinThisMonth();
            }

            if (mustCheckinWithinTheSameWeek)
            {
                isEnabled &= userItem.Date.Date.IsWithinThisWeek();
            }

            var tripOfDay = default(int?);

            if (userItem.TripId != null)
            {
                // A visit whose trip is missing from the cached trips falls back to the index label.
                tripOfDay = allTrips.FirstOrDefault(t => t.Id == userItem.TripId)?.TripOfDay;
            }

            // Worked example for one day with TripIds 5, 5, 7. The first visit differs from the
            // starting 0, so index stays 0 and the current trip becomes 5. The second matches, so
            // index becomes 1. The third differs, so index stays 1. The fallback labels are
            // therefore 0, 1 and 1.
            var isSameTrip = currentTripId == userItem.TripId;
            currentTripId = userItem.TripId;
            if (isSameTrip)
            {
                index++;
            }

            //Do the mapping
            return new ScheduledCustomerItemViewModel
            {
                User = userItem.User,
                IsVisited = checkInTasks.IsNullOrEmpty() ? (userItem.TripId != null && !tripDeliveryTasks.IsNullOrEmpty()) : true,
                IsUploaded = checkInTasks.IsNullOrEmpty() || !checkInTasks.First().IsUploaded ? (userItem.TripId != null && !tripDeliveryTasks.IsNullOrEmpty() && tripDeliveryTasks.Any(x => x.IsUploaded)) : true,
                CompanyName = !string.IsNullOrWhiteSpace(userItem.User.CompanyName) ? userItem.User.CompanyName : userItem.User.GetFullName(),
                CustomerUserId = userItem.User.Id,
                CheckedInUtcDateTime = checkInTasks?.FirstOrDefault()?.Timestamp.GetValueOrDefault().ToUniversalTime(),
                ShouldVisitDate = userItem.Date.Date,
                IsEnabled = isEnabled,
                ShouldBeVisited = true,
                JourneyPlanId = userItem.JourneyPlanId.GetValueOrDefault(),
                TripId = userItem.TripId,
                TripName = userItem.TripId != null ? string.Format(AppResource.TripLabelFormat, tripOfDay ?? index) : string.Empty
            };
        }

        /// <summary>
        /// Picks check-ins for the customer whose scheduled time falls within the local calendar
        /// day of visitDate, converted to a UTC window. A null TimestampScheduled fails both
        /// comparisons and is left out. Results come newest Timestamp first, and callers use the
        /// first one as the latest.
        /// </summary>
        private IList<Models.WordPress.Tasks.WpTask> GetScheduleCheckInTask(IList<Models.WordPress.Tasks.WpTask> checkInList, int customerId, DateTime visitDate)
        {
            var toTimestamp = visitDate.Date.AddDays(1).AddSeconds(-1).ToUniversalTime();
            var fromTimestamp = visitDate.Date.ToUniversalTime();

            return checkInList.Where(i => i.CustomerUserId == customerId &&
                                  i.TimestampScheduled >= fromTimestamp &&
                                  i.TimestampScheduled <= toTimestamp).OrderByDescending(o => o.Timestamp)
                .ToList();
        }

        /// <summary>
        /// Uses the same day window and also requires a matching non-zero journey plan id. A visit
        /// whose plan id defaulted to 0 therefore matches no check-in.
        /// </summary>
        private IList<Models.WordPress.Tasks.WpTask> GetScheduleCheckInTask(IList<Models.WordPress.Tasks.WpTask> checkInList, int customerId, DateTime visitDate, int journeyPlanId)
        {
            var toTimestamp = visitDate.Date.AddDays(1).AddSeconds(-1).ToUniversalTime();
            var fromTimestamp = visitDate.Date.ToUniversalTime();

            return checkInList.Where(i => i.CustomerUserId == customerId &&
                                  i.TimestampScheduled >= fromTimestamp &&
                                  i.TimestampScheduled <= toTimestamp &&
                                  i.JourneyPlanId != 0 &&
                                  i.JourneyPlanId == journeyPlanId)
                .OrderByDescending(o => o.Timestamp)
                .ToList();
        }
        /// <summary>
        /// Picks delivery tasks in the same day window that match on customer and trip id, newest
        /// first. Callers only test whether any exist and whether any is uploaded.
        /// </summary>
        private IList<Models.WordPress.Tasks.WpTask> GetTripDeliveryTask(IList<Models.WordPress.Tasks.WpTask> checkInList, int customerId, DateTime visitDate, int? tripId)
        {
            var toTimestamp = visitDate.Date.AddDays(1).AddSeconds(-1).ToUniversalTime();
            var fromTimestamp = visitDate.Date.ToUniversalTime();

            return checkInList.Where(i => i.CustomerUserId == customerId &&
                                  i.TimestampScheduled >= fromTimestamp &&
                                  i.TimestampScheduled <= toTimestamp &&
                                  i.TripId == tripId)
                .OrderByDescending(o => o.Timestamp)
                .ToList();
        }

        /// <summary>
        /// Builds the row for an unplanned check-in, and returns null when the customer is not in
        /// the local user cache. The row date is the check-in's local day: a UTC timestamp is
        /// converted to local first, and any other kind is used as it is. A missing timestamp
        /// becomes DateTime.MinValue.
        /// </summary>
        private ScheduledCustomerItemViewModel ToNonJourneyPlannedItemViewModel(Models.WordPress.Tasks.WpTask userItem)
        {
            var user = _userRepository.GetUser(CurrentSupplier, userItem.CustomerUserId ?? 0);

            if (user == null) return null;

            var checkInDate = userItem.Timestamp ?? default;
            checkInDate = checkInDate.Kind == DateTimeKind.Utc ? checkInDate.ToLocalTime() : checkInDate;

            //For disabling result based from preference settings
            var mustCheckinWithinTheSameMonth = Settings.CloudSettings.SettingsJourneyPlan.MustCheckinWithinTheSameMonth;
            var mustCheckinWithinTheSameWeek = Settings.CloudSettings.SettingsJourneyPlan.MustCheckinWithinTheSameWeek;
            var isEnabled = true;

            // Applies the same month and week limits as planned rows, but to the check-in date.
            if (mustCheckinWithinTheSameMonth)
            {
                isEnabled = checkInDate.Date.IsWithinThisMonth();
            }

            if (mustCheckinWithinTheSameWeek)
            {
                isEnabled &= checkInDate.Date.IsWithinThisWeek();
            }

            //Do the mapping
            return new ScheduledCustomerItemViewModel
            {
                User = user,
                IsVisited = true,
                CompanyName = !string.IsNullOrWhiteSpace(user.CompanyName) ? user.CompanyName : user.GetFullName(),
                CustomerUserId = user?.Id ?? 0,
                CheckedInUtcDateTime = userItem.Timestamp.GetValueOrDefault().ToUniversalTime(),
                ShouldVisitDate = checkInDate.Date,
                IsEnabled = isEnabled,
                ShouldBeVisited = false,
                IsUploaded = userItem.IsUploaded
            };
        }

        /// <summary>
        /// In history mode (no journey plan) the result is the given week and the three weeks
        /// before it: 28 days ending on the Saturday of the given week. Otherwise it is the given
        /// week and the next one, 14 days. Both lists run from Sunday to Saturday in ascending
        /// order.
        /// </summary>
        private IList<DateTime> GetVisibleDates(DateTime givenDate)
        {
            var visibleDates = new List<DateTime>();

            if (IsHistoryMode)
            {
                var firstDates = GetWeekDates(givenDate);

                var prevDates = firstDates;

                // Each pass steps one day back from the Sunday of the previous block to reach the
                // week before it. Each earlier week is inserted before the later one, so the
                // result stays in date order.
                for (var i = 0; i < 3; i++)
                {
                    prevDates = GetWeekDates(prevDates.First().AddDays(-1));
                    visibleDates.InsertRange(0, prevDates);
                }

                visibleDates.AddRange(firstDates);
            }
            else
            {
                //first week
                var firstDates = GetWeekDates(givenDate);

                //what's the next day?
                var nextDates = GetWeekDates(firstDates.Last().AddDays(1));

                visibleDates.AddRange(firstDates);
                visibleDates.AddRange(nextDates);
            }

            return visibleDates;
        }

        private IList<DateTime> GetWeekDates(DateTime givenDate)
        {
            // DayOfWeek counts Sunday as 0, so subtracting it gives the Sunday of the same week.
            // Example: a Wednesday has value 3, so the week starts three days earlier and the
            // seven dates run Sunday through Saturday. The time of day of givenDate is carried
            // into every entry.
            int day = (int)givenDate.DayOfWeek;
            var sunday = givenDate.AddDays(-day);

            var week = Enumerable.Range(0, 7)
                .Select(days => sunday.AddDays(days))
                .ToList();

            return week;
        }

        /// <summary>
        /// Appends the week after LastDate to the end of the list. The bottom indicator both shows
        /// the spinner and stops a second call from running at the same time.
        /// </summary>
        public void LoadBottomMoreItems(object listViewObject)
        {
            RunInBackground(async () =>
            {
                if (IsIndicatorBottomIsVisible) return;

                IsIndicatorBottomIsVisible = true;

                var addedLastDate = LastDate.AddDays(1);
                var dates = GetWeekDates(addedLastDate);
                // LastDate moves forward before the fetch, so ConvertToItemViewModels sees the
                // extended range.
                LastDate = dates.Last();

                var addedItems = new ObservableCollection<ScheduledCustomerItemViewModel>();

                //Get more items online-> await is only for smoothness
                await FetchAndCacheItemsAsync(dates, CurrentUserId, isForced: true);

                addedItems = ConvertToItemViewModels(dates, CurrentUserId).ToObservableCollection();

                //add bottom items
                if (!addedItems.IsNullOrEmpty())
                {
                    // New rows are added to the existing collection in place.
                    GroupedItems.AddRange(addedItems);
                }

                // The flags stay set for 2400 ms after the rows arrive before they are cleared.
                await Task.Delay(2400);

                //This is more of for cosmetic changes->the notification keeps on displayed thus we needed to set ScrollToSelectedItem to false
                ToScrollToSelectedItem = false;
                IsIndicatorBottomIsVisible = false;

            });
        }

        /// <summary>
        /// Adds the week before FirstDate to the top of the list. It builds a new collection of the
        /// new rows followed by the old ones and assigns it to GroupedItems, then selects the row
        /// that used to be first so the view keeps its place. Unlike the bottom path, this fetch is
        /// not forced.
        /// </summary>
        public void LoadTopMoreItems(object listViewObject)
        {
            RunInBackground(async () =>
            {
                if (IsIndicatorTopIsVisible) return;

                IsIndicatorTopIsVisible = true;

                var oldItems = GroupedItems;
                var oldFirstItem = GroupedItems.FirstOrDefault();

                var addedFirstDate = FirstDate.AddDays(-1);
                var dates = GetWeekDates(addedFirstDate);
                FirstDate = dates.First();

                //this is for addedItems will be added to the top of the list
                var addedItems = new ObservableCollection<ScheduledCustomerItemViewModel>();


                //Get more items online-> await is only for smoothness
                await FetchAndCacheItemsAsync(dates, CurrentUserId);

                //actual fill
                addedItems = ConvertToItemViewModels(dates, CurrentUserId).ToObservableCollection();

                //add top items
                if (!addedItems.IsNullOrEmpty())
                {
                    addedItems.AddRange(oldItems);
                    GroupedItems = addedItems;
                }

                // If no rows were added, the old first row is still at index 0. If that row is
                // missing, the selection also falls back to 0.
                var index = GroupedItems.IndexOf(oldFirstItem);
                SelectedDateItemIndex = index != -1 ? index : 0;

                await Task.Delay(2400);

                //This is more of for cosmetic changes->the notification keeps on displayed thus we needed to set ScrollToSelectedItem to false
                ToScrollToSelectedItem = false;
                IsIndicatorTopIsVisible = false;

            });
        }

        /// <summary>
        /// A disabled row, outside the month or week check-in limit, only shows an alert. For an
        /// enabled row the repository decides whether the customer is due on that date and trip. If
        /// so, the tasks page opens with the visit's plan and trip; otherwise the customer's
        /// history page opens.
        /// </summary>
        private async Task GoToCustomerHistoryAsync(ScheduledCustomerItemViewModel userItem)
        {
            if (userItem.IsEnabled)
            {
                var shouldUserBeVisited = _userRepository.ShouldUserBeVisited(CurrentSupplier, userItem.ShouldVisitDate, userItem.User.Id, userItem.TripId);
                if (shouldUserBeVisited)
                {
                    await EnsureSingleNavigationAsync(async () =>
                    {
                        await Navigation.Navigate<TasksViewModel, TasksParameter>(new TasksParameter
                        {
                            User = userItem.User,
                            VisitDate = userItem.ShouldVisitDate,
                            IsUserToVisit = shouldUserBeVisited,
                            JourneyPlanId = userItem.JourneyPlanId,
                            TripId = userItem.TripId
                        });
                    });
                }
                else
                {
                    await EnsureSingleNavigationAsync(async () =>
                    {
                        var parameter = new HistoryParameter(userItem.User);
                        await Navigation.GoToHistoryPageWithParameterAsync(parameter);
                    });
                }
            }
            else
            {
                Dialog.Alert(AppResource.BlockTaskMessage, AppResource.AccessLimit, AppResource.Close);
                return;
            }
        }

        private async Task GoToPushNotificationsAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                await Navigation.NavigateToPushNotificationPageAsync();
            });
        }

        /// <summary>
        /// Builds the customer info popup. With a journey plan, task actions need permission, a
        /// task to perform, and either a scheduled row or the setting that allows tasks for
        /// unscheduled customers; an unset setting counts as off. Without a plan, only permission
        /// and a task to perform are needed.
        /// </summary>
        private void SelectCustomerToViewInfo(ScheduledCustomerItemViewModel userItem)
        {
            RunInBackground(() =>
            {
                var customerCanBeVisitedAnyTime = Settings.CloudSettings.Users.EnableTasksNonscheduledCustomers ?? false;

                SelectedCustomerToViewInfo = SelectedUserItemViewModel.FromWpUser(
                    this,
                    userItem.User,
                    true,
                    HasJourneyPlan ? (CanPerformTasks && HasTaskToPerform && (userItem.ShouldBeVisited || customerCanBeVisitedAnyTime)) : (CanPerformTasks && HasTaskToPerform),
                    false,
                    true,
                    true,
                    true,
                    userItem.ShouldVisitDate
                );

                IsPopupVisible = true;
            }, false, true);
        }

        /// <summary>
        /// Closes the general popup and both trip summary popups together.
        /// </summary>
        private void DismissPopup()
        {
            IsPopupVisible = false;
            ShowTripSummarySelectionPopup = false;
            ShowTripSummaryOutputSelectionPopup = false;
        }

        /// <summary>
        /// Fills the checklist only when it is empty, so earlier choices are kept. Saved options
        /// for the supplier are used when there are any. Otherwise six defaults are added, with the
        /// three summaries checked and the three lists unchecked. Each Add raises
        /// CollectionChanged, which attaches the checkbox handler to that default.
        /// </summary>
        private void ShowTripSummaryPrintSelection()
        {
            if (TripSummarySelection.Count == 0)
            {
                var selectionOptions =
                    _inAppConfigurationPreferenceService.GetTripSummarySelectionOptions(CurrentSupplier);

                if (selectionOptions != null && selectionOptions.Count != 0)
                {
                    TripSummarySelection = selectionOptions.ToObservableCollection();
                }
                else
                {
                    TripSummarySelection.Add(new TripSummarySelectionItemViewModel
                    {
                        IsChecked = true,
                        TripSummarySelectionLabel = AppResource.SalesSummary
                    });

                    TripSummarySelection.Add(new TripSummarySelectionItemViewModel
                    {
                        IsChecked = true,
                        TripSummarySelectionLabel = AppResource.StocksSummary
                    });

                    TripSummarySelection.Add(new TripSummarySelectionItemViewModel
                    {
                        IsChecked = true,
                        TripSummarySelectionLabel = AppResource.PaymentCollectionSummary
                    });

                    TripSummarySelection.Add(new TripSummarySelectionItemViewModel
                    {
                        IsChecked = false,
                        TripSummarySelectionLabel = AppResource.InvoiceList
                    });

                    TripSummarySelection.Add(new TripSummarySelectionItemViewModel
                    {
                        IsChecked = false,
                        TripSummarySelectionLabel = AppResource.ReturnList
                    });

                    TripSummarySelection.Add(new TripSummarySelectionItemViewModel
                    {
                        IsChecked = false,
                        TripSummarySelectionLabel = AppResource.PaymentList
                    });
                }
            }

            ShowTripSummarySelectionPopup = true;
            ShowTripSummaryOutputSelectionPopup = false;
        }

        private void ShowTripSummaryOutputSelection()
        {
            // Saves the current choices for the supplier before switching from the selection popup
            // to the output popup.
            _inAppConfigurationPreferenceService.SetTripSummarySelectionOptions(CurrentSupplier, TripSummarySelection);

            ShowTripSummarySelectionPopup = false;
            ShowTripSummaryOutputSelectionPopup = true;
        }

        /// <summary>
        /// The drive app builds its summary without a branch or a selection. Other apps need a
        /// branch; without one the loader is hidden and nothing is shown. On both paths the loader
        /// is hidden before the viewer opens.
        /// </summary>
        private async Task CreateTripSummaryPdfAsync()
        {
            Dialog.ShowLoading();

            if (IsDrive)
            {
                var stream = await _inventoryReport.GenerateDriveTripSummaryPdfAsync(Session.Supplier, Session.CurrentUser);
                Dialog.HideLoading();

                await _pdfExecutor.ViewAsync(AppResource.TripSummary, stream, null, null, false);
            }
            else
            {
                if (!BranchId.HasValue)
                {
                    Dialog.HideLoading();
                    return;
                }

                var stream = await _inventoryReport.GenerateTripSummaryPdfAsync(Session.Supplier, Session.CurrentUser, BranchId.Value, _tripSummarySelection);
                Dialog.HideLoading();

                await _pdfExecutor.ViewAsync(AppResource.TripSummary, stream, null, null, false);
            }
        }

        /// <summary>
        /// Branches the same way as the PDF path, but the generator handles the output itself and
        /// nothing is shown here.
        /// </summary>
        private async Task CreateTripSummaryReceiptAsync()
        {
            Dialog.ShowLoading();

            if (IsDrive)
            {
                await _inventoryReport.GenerateDriveTripSummaryReceiptAsync(Session.Supplier, Session.CurrentUser);
                Dialog.HideLoading();
            }
            else
            {
                if (!BranchId.HasValue)
                {
                    Dialog.HideLoading();
                    return;
                }

                await _inventoryReport.GenerateTripSummaryReceiptAsync(Session.Supplier, Session.CurrentUser, BranchId.Value, _tripSummarySelection);
                Dialog.HideLoading();
            }
        }

        /// <summary>
        /// Requires BranchId to have a value, because reading Value on a null int? throws
        /// InvalidOperationException.
        /// </summary>
        private async Task ViewInventoryReportAsync()
        {
            Dialog.ShowLoading();
            var stream = await _inventoryReport.GenerateInvetoryReportAsync(Session.Supplier, Session.CurrentUser, BranchId.Value);
            Dialog.HideLoading();

            await _pdfExecutor.ViewAsync(AppResource.Inventory, stream, null, null, false);
        }
        
        /// <summary>
        /// Keeps one PropertyChanged subscription per item. Added items are hooked and removed ones
        /// unhooked, so a removed item no longer affects the output flag.
        /// </summary>
        public void TripSummarySelectionCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) 
        {
            if (e.NewItems != null)
            {
                foreach (INotifyPropertyChanged item in e.NewItems)
                {
                    item.PropertyChanged += TripSummarySelectionPropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (INotifyPropertyChanged item in e.OldItems)
                {
                    item.PropertyChanged -= TripSummarySelectionPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Any property change on an item recounts the checked entries. When none are checked,
        /// output is disabled; otherwise it is enabled again. Example: unchecking the last of three
        /// checked items leaves 0 and disables output, and checking one back leaves 1 and enables
        /// it.
        /// </summary>
        public void TripSummarySelectionPropertyChanged(object sender, PropertyChangedEventArgs e) 
        {
            var checkedCount = TripSummarySelection.Count(i => i.IsChecked);
            if (checkedCount == 0)
            {
                IsTripSummaryOutputEnabled = false;
                return;
            }

            if (!IsTripSummaryOutputEnabled)
            {
                IsTripSummaryOutputEnabled = true;
            }
        }
    }
}
