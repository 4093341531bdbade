/*
 * Runs a customer list screen. Users are loaded from local repositories and then from remote
 * fetches into a cache keyed by Id. Each cached user becomes an item view model, is filtered by
 * search text and status options, sorted by company name and bound to ItemsRx on the main thread.
 * The reactive pipeline is built once in the constructor. Initialize then sets the mode flags, and
 * the first ViewAppeared loads the local list and calls FetchAndCacheAsync, which ReloadAsync
 * repeats with a forced flag. Messages from the rest of the app add, update, reload or clear
 * cached users and keep the row selection in step with the session.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.SharedLibrary.ExtensionMethods;
using DynamicData;
using DynamicData.Binding;
using MvvmCross.ViewModels;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// The mode flags set in Initialize, together with Filters and SearchText, feed both the item
    /// predicate and the visibility properties below. Each setter raises change notifications for
    /// the derived properties that depend on it, so adding a new derived property means raising it
    /// from the setters it reads.
    /// </summary>
    public class CustomersViewModel : BaseViewModel<CustomersParameter, WpUser>
    {
        private const bool IsForcingInvokeApi = true;
        private readonly IUserRepository _userRepository;
        private readonly ITaskRepository _taskRepository;
        private readonly ICartService _cartService;
        private readonly IPdfExecutor _pdfExecutor;
        private readonly IProductRepository _productRepository;
        /// <summary>
        /// Holds the DynamicData pipeline subscription. Disposing it in UnsubscribeFromEvents stops
        /// ItemsRx from receiving cache changes, and the constructor is the only place the pipeline
        /// is built.
        /// </summary>
        protected CompositeDisposable Subscriptions { get; } = new CompositeDisposable();

        private int _stoppedTypingTimeThreshold;

        /// <summary>
        /// Initialize assigns 0 for direct builds and 1250 for rep builds. When both flags hold,
        /// the rep value wins because it is assigned last. The setter is private, so only this
        /// class changes it.
        /// </summary>
        public int StoppedTypingTimeThreshold
        {
            get => _stoppedTypingTimeThreshold;

            private set
            {
                if (_stoppedTypingTimeThreshold == value) return;
                _stoppedTypingTimeThreshold = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Each read builds a new Command. The SearchText and IsRep setters raise a change
        /// notification for this property so that bindings read it again.
        /// </summary>
        public ICommand SearchCommand =>
            new Command(() =>
            {
                Search();
            });

        /// <summary>
        /// Server search runs only for direct or rep builds and only with non-empty text.
        /// GetCustomersWithSearchInDirectFromApiAsync merges the results into the cache on a
        /// background task, and the local predicate then decides which of them are shown.
        /// </summary>
        private void Search()
        {
            if (!IsDirect && !IsRep)
                return;

            if (string.IsNullOrEmpty(SearchText))
                return;

            RunInBackground(async () => await GetCustomersWithSearchInDirectFromApiAsync());
        }

        /// <summary>
        /// Every load, fetch and message handler writes into this cache. Because it is keyed by
        /// user Id, AddOrUpdate with a user already present replaces that entry instead of adding a
        /// duplicate.
        /// </summary>
        private readonly SourceCache<WpUser, int> _sourceCache = new SourceCache<WpUser, int>(x => x.Id);

        /// <summary>
        /// Only Bind in the constructor's pipeline fills this collection. Items arrive already
        /// transformed, filtered and sorted, on the main thread scheduler.
        /// </summary>
        private readonly ReadOnlyObservableCollection<UserItemViewModel> _itemsRx;
        public ReadOnlyObservableCollection<UserItemViewModel> ItemsRx => _itemsRx;

        private readonly IFetchService _fetchService;

        public CustomersViewModel(
            IUserRepository userRepository,
            ITaskRepository taskRepository,
            IFetchService fetchService,
            ICartService cartService,
            IPdfExecutor pdfExecutor,
            IProductRepository productRepository)
        {
            try
            {
                _userRepository = userRepository;
                _taskRepository = taskRepository;
                _fetchService = fetchService;
                _cartService = cartService;
                _pdfExecutor = pdfExecutor;
                _productRepository = productRepository;
                Filters = CreateFilters();
                // The predicate is rebuilt whenever the Filters reference or SearchText changes,
                // and the selected status codes are captured at that moment. The 1 ms throttle
                // collapses changes that arrive together into a single rebuild.
                var filterFunc =
                    this.WhenAnyValue(x => x.Filters, x => x.SearchText, (filters, searchText) =>
                        {
                            try
                            {
                                // First() throws when no MultiSelectionFilter exists, and the
                                // catch below then returns a predicate that hides every item. A
                                // null SelectionOptions gives null codes, which IsValid treats as
                                // no status filter.
                                var filterStatusCodes =
                                    filters.OfType<MultiSelectionFilter>().First().SelectionOptions?.Where(x => x.IsSelected)
                                        .Select(x => x.Code).ToList();
                                return FilterFunction(searchText, filterStatusCodes);
                            }
                            catch (Exception e)
                            {
                                PrintingService.PrintDebugInfo(e);
                                return _ => false;
                            }
                        })
                        .Throttle(TimeSpan.FromMilliseconds(1))
                        .DistinctUntilChanged();

                // Only assigning a new Filters reference re-runs this selection. An option named
                // AppResource.Default, or one whose Annotation is "ascending", sorts by
                // CompanyName ascending. Any other annotation sorts descending. An exception, such
                // as no ListSelectionFilter or a null SelectedItem, also falls back to ascending.
                var sortKey =
                    this.WhenAnyValue(x => x.Filters)
                        .Select(filters =>
                        {
                            try
                            {
                                var sortBy = filters.OfType<ListSelectionFilter>().First().SelectedItem;
                                if (sortBy.Name == AppResource.Default)
                                {
                                    return SortExpressionComparer<UserItemViewModel>.Ascending(a => a.CompanyName);
                                }

                                return sortBy.Annotation == "ascending"
                                    ? SortExpressionComparer<UserItemViewModel>.Ascending(a => a.CompanyName)
                                    : SortExpressionComparer<UserItemViewModel>.Descending(a => a.CompanyName);
                            }
                            catch (Exception e)
                            {
                                PrintingService.PrintDebugInfo(e);
                                return SortExpressionComparer<UserItemViewModel>.Ascending(a => a.CompanyName);
                            }
                        });

                // Captured once here, so every item view model the transform builds uses the
                // supplier that was current at construction.
                var supplier = CurrentSupplier;
                // Each cached user becomes a UserItemViewModel, is kept only if the current
                // predicate accepts it, and is ordered by the current comparer. It is then moved
                // to the main thread before Bind updates ItemsRx. With a reset threshold of 100, a
                // batch of more than 100 changes replaces the sorted list in one reset.
                // DisposeMany disposes item view models as they leave the pipeline.
                _sourceCache.Connect()
                            .Transform(user => ConvertToItemViewModel(user, supplier))
                            .Filter(filterFunc)
                            .Sort(sortKey, SortOptimisations.None, 100)
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Bind(out _itemsRx)
                            .DisposeMany()
                            .Subscribe()
                            .DisposeWith(Subscriptions);

            }
            catch (Exception e)
            {
                // If the failure happens before Bind runs, _itemsRx stays null and ItemsRx returns
                // null.
                HandleException(e, true);
            }
        }

        /// <summary>
        /// Wraps IsValid so that one predicate keeps a fixed search text and set of status codes. A
        /// fresh predicate is made on each change of Filters or SearchText.
        /// </summary>
        private Func<UserItemViewModel, bool> FilterFunction(string searchText, IList<string> filterStatusCodes)
        {
            return itemVm => IsValid(searchText, filterStatusCodes, itemVm);
        }

        /// <summary>
        /// Direct builds match only on email or on the whole phone number and ignore status
        /// filters. Other builds match a substring in any of several fields and then check status.
        /// For example, a direct search for "0612" matches a user whose phone is "0612" but not one
        /// whose phone is "06123".
        /// </summary>
        private bool IsValid(string searchText, IList<string> filterStatusCodes, UserItemViewModel itemVm)
        {
            // Starting value is also the result when there is no search text and no status filter.
            // Rep or drive builds, or a screen that must show all users, then show every user and
            // other builds show none. If an exception is thrown, this value is returned at
            // whatever point it had reached.
            var isMatch = AppConfiguration.IsRepOrDrive || MustShowAllUsers;
            try
            {
                // Null becomes empty before trimming, so whitespace-only text counts as no search.
                searchText = (searchText ?? "").Trim();

                // For direct builds, an empty search returns the starting value. Such builds
                // therefore list users without a search only when MustShowAllUsers is set or the
                // build is also rep or drive.
                if (IsDirect)
                {
                    if (!string.IsNullOrEmpty(searchText))
                    {
                        var isMatchedEmail = itemVm.User.IsMatchingEmail(searchText);

                        // GetDirectSearchText may strip a leading plus, and the phone comparison
                        // strips one from each side. So "+31612345" and "31612345" both match a
                        // phone stored as "+31612345".
                        var directSearchText = GetDirectSearchText(searchText);
                        var isMatchedPhone = IsMatchingPhoneRegardlessOfPlusSign(itemVm.Phone, directSearchText);

                        isMatch = isMatchedEmail || isMatchedPhone;

                        if (!isMatch)
                        {
                            return false;
                        }
                    }

                    return isMatch;
                }

                // A match in any one field, ignoring case, is enough. A null company, user phone
                // or debtor code counts as empty text.
                if (!string.IsNullOrEmpty(searchText))
                {
                    var isMatchedCompany =
                        (itemVm.User?.BillingAddress?.Company ?? string.Empty).Contains(searchText, StringComparison.OrdinalIgnoreCase);
                    var isMatchedPhone = (itemVm.User.Phone ?? string.Empty).Contains(searchText, StringComparison.OrdinalIgnoreCase);
                    var isMatchedDebtorCode = (itemVm.User.DebtorCode ?? string.Empty).Contains(searchText, StringComparison.OrdinalIgnoreCase);
                    var isMatchedEmail = itemVm.User.IsMatchingEmail(searchText);
                    var isMatchedFullName = itemVm.FullName.Contains(searchText, StringComparison.OrdinalIgnoreCase);
                    var isMatchedPhoneNumber = itemVm.Phone.Contains(searchText, StringComparison.OrdinalIgnoreCase);

                    isMatch = (isMatchedCompany || isMatchedPhone || isMatchedDebtorCode || isMatchedEmail ||
                               isMatchedFullName || isMatchedPhoneNumber);

                    if (!isMatch)
                    {
                        return false;
                    }
                }

                // A null or empty code list means no status check. Otherwise a user passes if any
                // selected code fits their state. "Active" needs neither CreditWarning nor
                // ToBlock, "Warning" needs CreditWarning, and "Blocked" needs ToBlock. A user with
                // both flags set passes with ["Warning"] and fails with only ["Active"].
                // Deselecting every option yields an empty list, so no status check applies.
                if (filterStatusCodes != null && filterStatusCodes.Any())
                {
                    var inCreditWarning = itemVm.User.CreditWarning;
                    var inBlockList = itemVm.User.ToBlock;
                    var inUnBlockList = !inBlockList && !inCreditWarning;
                    var isUnBlockedFilterSelected = filterStatusCodes.Contains("Active");
                    var isWarningFilterSelected = filterStatusCodes.Contains("Warning");
                    var isBlockFilterSelected = filterStatusCodes.Contains("Blocked");
                    isMatch = ((isUnBlockedFilterSelected && (inUnBlockList))
                              || (isWarningFilterSelected && (inCreditWarning))
                              || (isBlockFilterSelected && (inBlockList)));

                    if (!isMatch)
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                HandleException(e);
            }

            return isMatch;
        }

        /// <summary>
        /// Strips the leading plus only when the text is longer than seven characters and the rest
        /// parses as a 32-bit int. "+3161234" (eight characters) becomes "3161234", while "+316123"
        /// (seven) is kept. "+31612345678" keeps its plus because 31612345678 is beyond the int
        /// range.
        /// </summary>
        private string GetDirectSearchText(string searchText)
        {
            return !searchText.IsNullOrEmpty() && searchText.Length > 7 && int.TryParse(searchText.Substring(1), out _) && searchText[0] == '+'
                ? searchText.Substring(1)
                : searchText;
        }

        /// <summary>
        /// Null or empty on either side never matches. One leading plus is removed from each value
        /// and the remainders are compared whole, ignoring case. So "+0612" equals "0612", but
        /// "0612" does not equal "06123".
        /// </summary>
        private bool IsMatchingPhoneRegardlessOfPlusSign(string phone, string toCompareString)
        {
            if (string.IsNullOrEmpty(phone) || string.IsNullOrEmpty(toCompareString))
            {
                return false;
            }

            phone = (phone[0] == '+') ? phone.Substring(1) : phone;
            toCompareString = (toCompareString[0] == '+') ? toCompareString.Substring(1) : toCompareString;

            return phone.Equals(toCompareString, StringComparison.OrdinalIgnoreCase);
        }

        protected override int BusyProcessesCount => base.BusyProcessesCount;

        /// <summary>
        /// A non-empty Title on the opening parameter wins. Otherwise the text depends on selection
        /// mode, and the IsSelectionMode setter raises Title so bindings refresh.
        /// </summary>
        public override string Title
        {
            get
            {
                var title = InitialParameter?.Title ?? "";

                if (!string.IsNullOrEmpty(title)) return title;

                return IsSelectionMode ? AppResource.SelectCustomer : AppResource.Customers;
            }
        }

        private PopupType _currentBottomPopup;

        public PopupType CurrentBottomPopup
        {
            get => _currentBottomPopup;
            set
            {
                if (_currentBottomPopup == value) return;
                _currentBottomPopup = value;
                RaisePropertyChanged();
            }
        }

        private bool _isBusy;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value) return;
                _isBusy = value;
                RaisePropertyChanged();
            }
        }

        private bool _isFetched;

        public bool IsFetched
        {
            get => _isFetched;
            set
            {
                if (_isFetched == value) return;
                _isFetched = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Checks Xamarin.Essentials connectivity on each read. Only full internet access counts,
        /// so local-only or constrained networks report false.
        /// </summary>
        public bool IsOnline => Connectivity.NetworkAccess == NetworkAccess.Internet;

        private bool _hasViewAppeared;

        public bool HasViewAppeared
        {
            get => _hasViewAppeared;
            set
            {
                if (_hasViewAppeared == value) return;
                _hasViewAppeared = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The filter and sort selections in the constructor observe this property. Replacing the
        /// collection, not changing its items, is what re-runs them.
        /// </summary>
        private ObservableCollection<BaseFilter> _filters = new ObservableCollection<BaseFilter>();

        public ObservableCollection<BaseFilter> Filters
        {
            get => _filters;
            set
            {
                if (Equals(Filters, value)) return;
                _filters = value;
                RaisePropertyChanged();
            }
        }

        private SelectedUserItemViewModel _selectedUser;

        public SelectedUserItemViewModel SelectedUser
        {
            get => _selectedUser;
            set
            {
                if (Equals(_selectedUser, value)) return;
                _selectedUser = value;
                RaisePropertyChanged();
            }
        }

        private bool _hasSelectedUser;
        public bool HasSelectedUser
        {
            get => _hasSelectedUser;
            set
            {
                if (_hasSelectedUser == value) return;
                _hasSelectedUser = value;
                RaisePropertyChanged();
            }
        }

        private UserItemViewModel _selectedUserItem;

        public UserItemViewModel SelectedUserItem
        {
            get => _selectedUserItem;
            set
            {
                if (Equals(_selectedUserItem, value)) return;
                _selectedUserItem = value;
                RaisePropertyChanged();
            }
        }

        private bool _isSearching;

        public bool IsSearching
        {
            get => _isSearching;
            set
            {
                if (_isSearching == value) return;
                _isSearching = value;
                RaisePropertyChanged();
            }
        }

        public string SearchTextBoxPlaceHolder
        {
            get
            {
                if (IsRep)
                {
                    return AppResource.Search;
                }

                if (MustShowAllUsers)
                {
                    return AppResource.Search;
                }


                return AppResource.BeginSearching;
            }
        }

        private string _searchText;

        public string SearchText
        {
            get => _searchText;
            set
            {
                // The comparison is ordinal, so a change in letter case alone still counts as a
                // change. The derived properties and the recreated SearchCommand are raised along
                // with this one.
                if (string.Equals(_searchText, value, StringComparison.Ordinal)) return;
                _searchText = value;
                RaisePropertyChanged(nameof(SearchCommand));
                RaisePropertyChanged(nameof(IsEmptySearchText));
                RaisePropertyChanged(nameof(ShowUsers));
                RaisePropertyChanged();
            }
        }

        private bool _isRepAllowedToAddNewCustomer;

        public bool IsRepAllowedToAddNewCustomer
        {
            get => _isRepAllowedToAddNewCustomer;
            set
            {
                if (_isRepAllowedToAddNewCustomer == value) return;
                _isRepAllowedToAddNewCustomer = value;
                RaisePropertyChanged();
            }
        }

        private bool _isRep;

        public bool IsRep
        {
            get => _isRep;
            // Initialize sets this from AppConfiguration.IsRep. The setter raises every property
            // below that reads it.
            set
            {
                if (_isRep == value) return;
                _isRep = value;
                RaisePropertyChanged(nameof(SearchCommand));
                RaisePropertyChanged(nameof(SearchTextBoxPlaceHolder));
                RaisePropertyChanged(nameof(ShowUsers));
                RaisePropertyChanged(nameof(IsScheduleVisible));
                RaisePropertyChanged(nameof(IsRep));
            }
        }



        /// <summary>
        /// True when the screen must show all users, for rep builds, or once any search text is
        /// entered. It is false otherwise.
        /// </summary>
        public bool ShowUsers => MustShowAllUsers || IsRep || !IsEmptySearchText;

        /// <summary>
        /// A missing opening parameter counts as false.
        /// </summary>
        private bool MustShowAllUsers => InitialParameter?.MustShowAllUsers ?? false;
        private bool IsEmptySearchText => string.IsNullOrEmpty(SearchText);

        private bool _isMenuButtonVisible;

        public bool IsMenuButtonVisible
        {
            get => _isMenuButtonVisible;
            set
            {
                if (_isMenuButtonVisible == value) return;
                _isMenuButtonVisible = value;
                RaisePropertyChanged();
            }
        }

        private bool _hasJourneyPlan;
        public bool HasJourneyPlan
        {
            get => _hasJourneyPlan;
            set
            {
                if (_hasJourneyPlan == value) return;
                _hasJourneyPlan = value;
                RaisePropertyChanged(nameof(IsScheduleVisible));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The schedule is offered only to reps without a journey plan. Both the IsRep and
        /// HasJourneyPlan setters raise this property.
        /// </summary>
        public bool IsScheduleVisible => !HasJourneyPlan && IsRep;
        /// <summary>
        /// Checks the capability of the current session user on every read, so Session.CurrentUser
        /// must already be set.
        /// </summary>
        public bool HasAgeingSummaryReadCapability => Session.CurrentUser.Can("read_ageing_summaries");

        private bool _isAddCustomerButtonVisible;

        public bool IsAddCustomerButtonVisible
        {
            get => _isAddCustomerButtonVisible;
            set
            {
                if (_isAddCustomerButtonVisible == value) return;
                _isAddCustomerButtonVisible = value;
                RaisePropertyChanged();
            }
        }

        private bool _isSelectionMode;

        public bool IsSelectionMode
        {
            get => _isSelectionMode;
            set
            {
                if (_isSelectionMode == value) return;
                _isSelectionMode = value;
                RaisePropertyChanged(nameof(Title));
                RaisePropertyChanged();
            }
        }

        private bool _isBannerVisible;

        public bool IsBannerVisible
        {
            get => _isBannerVisible;
            set
            {
                if (_isBannerVisible == value) return;
                _isBannerVisible = value;
                RaisePropertyChanged();
            }
        }

        private bool _isReload;

        public bool IsReload
        {
            get => _isReload;
            set
            {
                if (_isReload == value) return;
                _isReload = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Read from cloud settings on each access. It chooses between the paginated fetch and the
        /// full fetch in FetchAndCacheAsync.
        /// </summary>
        public bool IsCustomerPaginationEnable =>
            Settings.CloudSettings.Users.FetchUsersWithPagination;

        /// <summary>
        /// A missing parameter yields NorroVoEnum.None. That value still shows verify buttons,
        /// because only CustomerCheckoutAddon hides them.
        /// </summary>
        private NorroVoEnum ViewModel => InitialParameter?.ViewMode ?? NorroVoEnum.None;

        private bool ShouldShowVerifyButtonWhenUnverified =>
            ViewModel != NorroVoEnum.CustomerCheckoutAddon;

        public ICommand SelectCustomerToViewInfoCommand => new Command<UserItemViewModel>(item =>
        {
            SelectUserToViewInfo(item);
        });

        public ICommand ShowOverviewProductLicenseInfoCommand => new Command<UserItemViewModel>(item =>
        {
            ShowOverviewProductLicenseInfo(item);
        });

        public ICommand ClearSearchCommand => new Command(() =>
        {
            ClearSearch();
        });

        public ICommand AddNewCustomerCommand => new Command(() =>
        {
            AddNewCustomer();
        });

        public ICommand SelectUserCommand => new Command<UserItemViewModel>(async item =>
        {
            await SelectUserAsync(item);
        });

        public ICommand DismissPopupCommand => new Command(() =>
        {
            DismissPopup();
        });

        public ICommand ShowFilterCommand => new Command(() =>
        {
            ShowFilter();
        });

        public ICommand ApplyFiltersCommand => new Command(() =>
        {
            ApplyFilters();
        });

        public ICommand GoToAllUserHistoryPageCommand => new Command(async () =>
        {
            await NavigateToAllUserHistoryPageAsync();
        });

        public ICommand GoToScheduleCommand => new Command(async () =>
        {
            await GoToScheduleAsync();
        });

        public ICommand ShowAgeingSummaryByDebtorPdfCommand => new Command(async () =>
        {
            await ShowAgeingSummaryByDebtorPdfAsync();
        });

        /// <summary>
        /// IsSelectionMode must be known before the banner and add-button flags are set, and
        /// HasJourneyPlan before IsMenuButtonVisible. IsBannerVisible is first computed from the
        /// previous HasSelectedUser. UpdateSelectedUser then recomputes both from the session at
        /// the end.
        /// </summary>
        public override Task Initialize()
        {
            SubscribeToEvents();
            IsSelectionMode = InitialParameter?.Mode == Mode.Select;
            IsBannerVisible = HasSelectedUser || !IsSelectionMode;
            IsRep = AppConfiguration.IsRep;
            HasJourneyPlan = _taskRepository.HasJourneyPlan();
            // The menu button appears for rep or drive builds when there is no journey plan or the
            // user may read ageing summaries. The add-customer button requires the menu button to
            // be hidden, so the two never show together.
            IsMenuButtonVisible = AppConfiguration.IsRepOrDrive && (!HasJourneyPlan || HasAgeingSummaryReadCapability);
            HasSelectedUser = AppConfiguration.IsRepOrDrive && Session?.SelectedCustomer != null;
            var hasCreateConsumerCapability = PermissionService.CanCreateConsumersInBoDirect(Session.CurrentUser, AppConfiguration);
            // Rep or drive builds may add customers when the rep setting is on, with a missing
            // value counting as false. Any build may add them when the user has the permission to
            // create consumers.
            var repCanAddCustomer = (AppConfiguration.IsRepOrDrive && Settings.CloudSettings.Users.EnableRepresentativesAddCustomer.Rep.GetValueOrDefault()) || hasCreateConsumerCapability;
            IsAddCustomerButtonVisible = !IsSelectionMode && !IsMenuButtonVisible && repCanAddCustomer;
            UpdateSelectedUser();

            if (IsDirect)
            {
                StoppedTypingTimeThreshold = 0;
            }

            if (IsRep)
            {
                StoppedTypingTimeThreshold = 1250;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Base handling runs on every appearance, but the load below runs only on the first,
        /// guarded by HasViewAppeared. The local list goes into the cache first, and then
        /// FetchAndCacheAsync brings it up to date. IsFetched is true while the local list is
        /// gathered and is cleared on both success and failure.
        /// </summary>
        public override void ViewAppeared()
        {
            try
            {
                base.ViewAppeared();

                if (HasViewAppeared) return;

                HasViewAppeared = true;
                RunInBackground(async () =>
                {
                    try
                    {
                        var mustSelectCustomerRole = InitialParameter?.MustSelectCustomerRole ?? false;
                        var isRep = AppConfiguration.IsRepOrDrive;
                        var supplier = CurrentSupplier;
                        IList<WpUser> initializedList;

                        IsFetched = true;

                        // Rep or drive builds read every cached customer (offset 0, count
                        // int.MaxValue). A parameter requiring the customer role fetches users
                        // with role "customer" remotely. Everything else reads local consumers.
                        if (isRep)
                        {
                            initializedList = _userRepository.GetCustomers(supplier, 0, int.MaxValue);
                        }
                        else if (mustSelectCustomerRole)
                        {
                            initializedList = await _fetchService.GetUsersAsync(supplier, "customer");
                        }
                        else
                        {
                            initializedList = _userRepository.GetConsumers(supplier);
                        }

                        _sourceCache.AddOrUpdate(initializedList);
                        IsFetched = false;

                        await FetchAndCacheAsync();
                    }
                    catch (Exception e)
                    {
                        IsFetched = false;
                        HandleException(e);
                    }
                });
            }
            catch (Exception e)
            {
                IsFetched = false;
                HandleException(e);
            }
        }

        /// <summary>
        /// Takes one of four paths: the full rep or drive fetch, the paginated rep or drive fetch,
        /// the direct-build search, or the consumer fetch for other builds. Web and other
        /// exceptions both clear IsFetched and go to HandleException.
        /// </summary>
        private async Task FetchAndCacheAsync()
        {
            try
            {
                if (AppConfiguration.IsRepOrDrive && !IsCustomerPaginationEnable)
                {
                    IsFetched = true;
                    // A null result becomes an empty list. An empty list then removes every cached
                    // user, unless the cache is empty too.
                    var users = await _userRepository.FetchAndCacheRepresentativeUsersFromCachedApiAsync(CurrentSupplier, Session.CurrentUser.Id) ?? new List<WpUser>();

                    if (users != null)
                    {
                        // Non-customers are dropped before pruning. When the counts differ, a
                        // cached user who is no longer a customer is therefore removed as well.
                        var customerListOnly = users.Where(i => i.IsCustomer).ToList();
                        RemoveExtraSourceCacheItem(customerListOnly, _sourceCache);
                        _sourceCache.AddOrUpdate(customerListOnly);
                        _userRepository.UpdateMemoryCustomers(customerListOnly); // This must be after the assignment above
                        UpdateSessionSelectedCustomer();
                    }

                    IsFetched = false;
                    return;
                }

                if (AppConfiguration.IsRepOrDrive && IsCustomerPaginationEnable)
                {
                    IsFetched = true;
                    // In offline mode or without internet the paginated fetch is skipped, and the
                    // locally loaded list stays as it is.
                    if (Session.IsOfflineMode || !IsOnline)
                    {
                        IsFetched = false;
                        return;
                    }

                    // isForced follows IsReload, so only a call through ReloadAsync forces this
                    // fetch.
                    var users = await _userRepository.FetchAndCacheRepresentativeUsersFromCachedPaginationApiAsync(CurrentSupplier,
                                    Session.CurrentUser.Id, updatedAtMin: DateTime.MinValue, isForced: IsReload);

                    if (users != null)
                    {
                        var customerListOnly = users.Where(i => i.IsCustomer).ToList();

                        RemoveExtraSourceCacheItem(customerListOnly, _sourceCache);
                        _sourceCache.AddOrUpdate(customerListOnly);
                        UpdateSessionSelectedCustomer();
                    }

                    IsFetched = false;
                    return;
                }

                // Direct builds fetch here only when the screen must show all users, and then
                // through the search call using the current SearchText. Otherwise direct results
                // arrive only through Search.
                if (IsDirect)
                {
                    if (!MustShowAllUsers)
                    {
                        return;
                    }

                    await GetCustomersWithSearchInDirectFromApiAsync();
                    return;
                }

                // Unlike the rep and drive paths, this one applies no IsCustomer filter and does
                // not refresh the session's selected customer.
                var response = await _userRepository.FetchAndCacheConsumerUsersFromCachedApiAsync(CurrentSupplier) ?? new List<WpUser>();
                if (response != null)
                {
                    RemoveExtraSourceCacheItem(response, _sourceCache);
                    _sourceCache.AddOrUpdate(response);
                    _userRepository.UpdateMemoryCustomers(response); // Update session customers at the end
                }
            }
            catch (Exception webException) when (webException.IsWebException())
            {
                IsFetched = false;
                HandleException(webException);
            }
            catch (Exception e)
            {
                IsFetched = false;
                HandleException(e);
            }
        }


        /// <summary>
        /// Refreshes the cached product license types for the session supplier. ReloadAsync passes
        /// true to force it.
        /// </summary>
        public async Task InitializeAvailableProductLicensesAsync(bool isForced = false)
        {
            await _productRepository.FetchAndCacheProductLicenseTypeAsync(Session.Supplier, isForced);
        }

        /// <summary>
        /// The device must have a reliable internet connection.
        /// When searching the device gets the available user matching the search 
        /// text from bo direct.
        /// </summary>
        private async Task GetCustomersWithSearchInDirectFromApiAsync()
        {
            // The plus-stripping rule runs before trimming, so " +3161234" keeps its plus and is
            // sent as "+3161234".
            var searchText = (GetDirectSearchText(SearchText) ?? "").Trim();

            var users = await _userRepository
                                .FetchAndCacheConsumerUsersWithSearchFromCachedApiAsync(
                                    CurrentSupplier,
                                    Session.CurrentUser.Id,
                                    searchText, IsDirect) ?? new List<WpUser>();

            // Only non-branch customers are added, and nothing is pruned. Earlier search results
            // stay in the cache, and the local predicate decides what is visible.
            if (users.IsNullOrEmpty()) return;

            var validUsers =
                users.Where(i => !i.IsBranch && i.IsCustomer);

            if (validUsers.IsNullOrEmpty()) return;

            _sourceCache.AddOrUpdate(validUsers);
        }



        /// <summary>
        /// Compares users by billing company, billing phone, debtor code and email instead of Id.
        /// It removes each cached user whose four values appear in no entry of the new list, and
        /// does nothing when both counts are equal. With cache A, B, C and new list A, C, the
        /// difference holds B's values, so B is removed. Anonymous types compare by value, which is
        /// what lets Except work on these projections.
        /// </summary>
        public void RemoveExtraSourceCacheItem(
                                IList<WpUser> customer,
                                SourceCache<WpUser, int> sourceCache)
        {
            if (customer.Count == sourceCache.Items.Count()) return;

            var diffList = sourceCache.Items.Select(
                #region Get Items For Comparison

                i => new
                {
                    i.BillingAddress.Company,
                    i.BillingAddress.Phone,
                    i.DebtorCode,
                    i.Email
                }
                #endregion
                )
                .Except(
                
                customer.Select(
                    #region Get Items For Comparison 
                
                    i => new
                    {
                        i.BillingAddress.Company,
                        i.BillingAddress.Phone,
                        i.DebtorCode,
                        i.Email
                    }
                
                    #endregion
                    ))
                    .ToList();



            if (diffList.Count > 0)
            {
                foreach (var sourceCacheItemDiff in diffList)
                {
                    // Every cached user that shares all four values is removed, so duplicates with
                    // the same values go together.
                    var toRemove = sourceCache.Items
                                              .Where(i =>
                                                         i.BillingAddress.Company ==
                                                         sourceCacheItemDiff.Company
                                                         &&
                                                         i.BillingAddress.Phone ==
                                                         sourceCacheItemDiff.Phone
                                                         &&
                                                         i.DebtorCode ==
                                                         sourceCacheItemDiff.DebtorCode
                                                         &&
                                                         i.Email ==
                                                         sourceCacheItemDiff.Email
                                              );

                    if (toRemove != null)
                    {
                        sourceCache.Remove(toRemove);
                    }
                }
            }
        }

        /// <summary>
        /// IsReload stays true across both awaits, so the paginated fetch runs forced. Licenses are
        /// refreshed before users.
        /// </summary>
        public override async Task ReloadAsync()
        {
            IsReload = true;
            await InitializeAvailableProductLicensesAsync(true);
            await FetchAndCacheAsync();
            IsReload = false;
        }

        /// <summary>
        /// Handlers are registered by message name on this instance, and UnsubscribeFromEvents must
        /// remove the same five names. SelectedUserChanged refreshes the banner and moves the row
        /// selection. UserUpdated and NewUserAdded add or replace the sent user by Id.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            MessagingCenter.Subscribe<object, WpUser>(this, "SelectedUserChanged", (sender, newUser) =>
            {
                UpdateSelectedUser();
                SelectDeselectUsers(newUser?.Id);
            });

            MessagingCenter.Subscribe<object, WpUser>(this, "UserUpdated", (sender, user) =>
            {
                _sourceCache.AddOrUpdate(user);
            });

            MessagingCenter.Subscribe<object, WpUser>(this, "NewUserAdded", (sender, user) =>
            {
                _sourceCache.AddOrUpdate(user);
            });

            // Ignores the sent list and reloads every customer for the current supplier from the
            // repository, then refreshes the session's selected customer. Nothing is pruned here.
            MessagingCenter.Subscribe<object, IList<WpUser>>(this, "CustomerListAdded",
                (sender, user) =>
                {
                    IList<WpUser> items = _userRepository.GetAllCustomers(CurrentSupplier);
                    _sourceCache.AddOrUpdate(items);
                    UpdateSessionSelectedCustomer();
                });
            // Drops every cached user regardless of the payload, which empties ItemsRx.
            MessagingCenter.Subscribe<object,IList<WpUser>>(this, "CustomerListRemoved",
                (sender, user) =>
                {
                    _sourceCache.Clear();
                });
        }

        /// <summary>
        /// Disposing Subscriptions tears down the pipeline built in the constructor, and the guard
        /// skips a second dispose. SubscribeToEvents does not rebuild the pipeline.
        /// </summary>
        protected override void UnsubscribeFromEvents()
        {
            if (!Subscriptions.IsDisposed)
            {
                Subscriptions.Dispose();
            }
            MessagingCenter.Unsubscribe<object, WpUser>(this, "SelectedUserChanged");
            MessagingCenter.Unsubscribe<object, WpUser>(this, "UserUpdated");
            MessagingCenter.Unsubscribe<object, WpUser>(this, "NewUserAdded");
            MessagingCenter.Unsubscribe<object, IList<WpUser>>(this, "CustomerListAdded");
            MessagingCenter.Unsubscribe<object, IList<WpUser>>(this, "CustomerListRemoved");
        }

        /// <summary>
        /// Builds a sort filter with ascending and descending company-name options and a status
        /// filter with Active, Warning and Blocked options. The status codes must match the strings
        /// IsValid checks. The returned collection keeps insertion order, with the sort filter
        /// first.
        /// </summary>
        private ObservableCollection<BaseFilter> CreateFilters()
        {
            var sortModes = new ObservableCollection<BaseFilter>();
            var options = new List<FilterOptionItemViewModel>
            {
                new FilterOptionItemViewModel($"{AppResource.CompanyName} ({AppResource.Ascending})", "CompanyName",
                    "ascending", false),
                new FilterOptionItemViewModel($"{AppResource.CompanyName} ({AppResource.Descending})", "CompanyName",
                    "descending", false)
            };
            sortModes.Add(new ListSelectionFilter
            {
                Name = AppResource.SortBy,
                IsAvailable = true,
                SelectionOptions = options,
                SequenceNumber = 1
            });

            var statusOptions = new List<FilterOptionItemViewModel>
            {
                new FilterOptionItemViewModel(AppResource.Active, "Active", true),
                new FilterOptionItemViewModel(AppResource.Warning, "Warning", true),
                new FilterOptionItemViewModel(AppResource.Blocked, "Blocked", true)
            };

            sortModes.Add(new MultiSelectionFilter
            {
                Name = AppResource.Status,
                SelectionOptions = statusOptions,
                IsAvailable = true,
                SequenceNumber = 2
            });

            sortModes.OrderBy(x => x.SequenceNumber);
            return new ObservableCollection<BaseFilter>(sortModes);
        }

        /// <summary>
        /// The verify button is offered only for unverified users outside the checkout add-on mode.
        /// Selection is copied from Session.SelectedCustomer when the item is built, and later
        /// changes come through SelectDeselectUsers.
        /// </summary>
        private UserItemViewModel ConvertToItemViewModel(WpUser user, Supplier supplier)
        {
            var canShowVerifyButton = ShouldShowVerifyButtonWhenUnverified && !user.IsVerified;

            var result = new UserItemViewModel(this, user,true, 
                canShowVerifyButton,this
                ,supplier);
            
            var alreadySelectedUser = Session.SelectedCustomer;
            result.IsSelected = alreadySelectedUser != null && result.UserId == alreadySelectedUser.Id;
            return result;
        }

        public void ClearSearch()
        {
            SearchText = string.Empty;
        }

        /// <summary>
        /// Re-reads the selected customer from the repository so the session holds the data just
        /// fetched. It is skipped in selection mode or when nothing is selected.
        /// </summary>
        private void UpdateSessionSelectedCustomer()
        {
            if (Session.SelectedCustomer == null || IsSelectionMode)
                return;

            var updatedSelectedUser = _userRepository.GetUser(CurrentSupplier, Session.SelectedCustomer.Id);
            Session.SetSelectedCustomer(updatedSelectedUser);
        }

        /// <summary>
        /// In selection mode, tapping a different user updates the main cart flag, marks that row
        /// and closes this screen with the user. Tapping the already selected user clears every row
        /// and the session selection. Outside selection mode, rep or drive builds open that user's
        /// history, and other builds do nothing.
        /// </summary>
        private async Task SelectUserAsync(UserItemViewModel item)
        {
            var selectedUser = item.User;

            if (IsSelectionMode)
            {
                if (ShouldSwitchUser(selectedUser.Id))
                {
                    _cartService.UpdateCartIsFromLocationChangedOnce("MainCart", false);
                    SelectDeselectUsers(selectedUser.Id);
                    await Navigation.Close(this, selectedUser);
                }
                else
                {
                    SelectDeselectUsers(null);
                    Session.SetSelectedCustomer(null);
                }
            }
            else if (AppConfiguration.IsRepOrDrive)
            {
                await NavigateToUserHistoryPageAsync(selectedUser);
            }
        }

        /// <summary>
        /// A null session selection differs from any id, so the first pick always switches.
        /// </summary>
        private bool ShouldSwitchUser(int newUserId)
        {
            return Session.SelectedCustomer?.Id != newUserId;
        }

        /// <summary>
        /// Clearing first keeps at most one row selected. MarkUsersDeselected relies on that,
        /// because it clears only the first selected row. A null id just deselects.
        /// </summary>
        private void SelectDeselectUsers(int? userId)
        {
            MarkUsersDeselected(ItemsRx);
            if (userId != null) MarkUserSelected(ItemsRx, userId.Value);
        }

        private void MarkUserSelected(IEnumerable<UserItemViewModel> items, int userId)
        {
            var customer = items.FirstOrDefault(i => i.UserId == userId);
            if (customer != null) customer.IsSelected = true;
        }

        private void MarkUsersDeselected(IEnumerable<UserItemViewModel> items)
        {
            var customer = items.FirstOrDefault(i => i.IsSelected);
            if (customer != null) customer.IsSelected = false;
        }
        
        /// <summary>
        /// Differs from NavigateToAllUserHistoryPageAsync only in passing the user to
        /// HistoryParameter. Both wrap the navigation in EnsureSingleNavigationAsync.
        /// </summary>
        private async Task NavigateToUserHistoryPageAsync(WpUser user)
        {

            await EnsureSingleNavigationAsync(async () =>
            {
                var parameter = new HistoryParameter(user);
                await Navigation.GoToHistoryPageWithParameterAsync(parameter);
            });
        }

        private async Task NavigateToAllUserHistoryPageAsync()
        {

            await EnsureSingleNavigationAsync(async () =>
            {
                var parameter = new HistoryParameter();
                await Navigation.GoToHistoryPageWithParameterAsync(parameter);
            });
        }

        /// <summary>
        /// With no session customer, the banner gets an empty SelectedUserItemViewModel and
        /// SelectedUserItem keeps its previous value. HasSelectedUser is true only for rep or drive
        /// builds with a selected customer. The banner shows then, or whenever the screen is not in
        /// selection mode.
        /// </summary>
        private void UpdateSelectedUser()
        {
            var supplier = CurrentSupplier;
            var user = Session?.SelectedCustomer;
            if (user != null)
            {

                SelectedUser = SelectedUserItemViewModel.FromWpUser(this, user);
                SelectedUserItem = ConvertToItemViewModel(user, supplier);
            }
            else
            {
                SelectedUser = new SelectedUserItemViewModel();
            }

            HasSelectedUser = AppConfiguration.IsRepOrDrive && Session?.SelectedCustomer != null;
            IsBannerVisible = HasSelectedUser || !IsSelectionMode;
        }

        /// <summary>
        /// Applying only closes the popup; no filter state is copied or replaced here.
        /// </summary>
        private void ApplyFilters()
        {
            DismissPopup();
        }

        /// <summary>
        /// Opens the user details page in create mode with id 0 and passes this view model into the
        /// parameter.
        /// </summary>
        private void AddNewCustomer()
        {
            RunInForeground(async () =>
            {

                await EnsureSingleNavigationAsync(async () =>
                {
                    var parameter = new UserDetailsParameter(UserDetailsMode.CreateMode, AppResource.AddNewCustomer, 0, this);
                    await Navigation.GoToUserDetailPageAsync(parameter);
                });
            });
        }

        private void DismissPopup()
        {
            IsPopupVisible = false;
        }

        /// <summary>
        /// The popup type is set before visibility, so the popup content is already chosen when it
        /// becomes visible.
        /// </summary>
        private void ShowFilter()
        {
            CurrentBottomPopup = PopupType.Filters;
            IsPopupVisible = true;
        }

        /// <summary>
        /// Task state is read at tap time. Tasks can be performed only when the user has
        /// create_tasks and retail tasks exist, and the schedule opens on today's date.
        /// </summary>
        private async Task GoToScheduleAsync()
        {

            await EnsureSingleNavigationAsync(async () =>
            {
                var hasRetailTasks = _taskRepository.HasTaskToPerform();
                var hasJourneyPlan = _taskRepository.HasJourneyPlan();
                var canPerformTaskCapability =
                    Session.CurrentUser.Can("create_tasks") && hasRetailTasks;

                var parameter = new ScheduleParemeter
                {
                    CanPerformTasks = canPerformTaskCapability,
                    HasJourneyPlan = hasJourneyPlan,
                    HasTaskToPerform = hasRetailTasks,
                    SelectedDate = DateTime.Today
                };

                await Navigation.Navigate<ScheduleViewModel, ScheduleParemeter>(parameter);
            });
        }

        /// <summary>
        /// When offline, a toast is shown and nothing else happens. An empty result or any
        /// exception shows the no-report toast and hides the loading dialog. Otherwise the Url of
        /// the first returned document opens in the PDF viewer.
        /// </summary>
        private async Task ShowAgeingSummaryByDebtorPdfAsync()
        {
            if (!Settings.IsOnline())
            {
                Dialog.ShowToast(AppResource.NoInternetConnectionMessage);
                return;
            }

            Dialog.ShowLoading();
            try
            {
                var ageingSummaryByDebtorPdf = await FetchService.GetAgeingSummaryAsync(CurrentSupplier,
                    Session.CurrentUser.Id, "ageing_summary_by_debtor");
                if (ageingSummaryByDebtorPdf.IsNullOrEmpty())
                {
                    Dialog.ShowToast(AppResource.NoAssociatedAgeingReport);
                    Dialog.HideLoading();
                    return;
                }

                await EnsureSingleNavigationAsync(async () =>
                {
                    await _pdfExecutor.ViewAsync(AppResource.AgeingSummaryByDebtor,
                        ageingSummaryByDebtorPdf.FirstOrDefault().Url);
                });
            }
            catch
            {
                Dialog.ShowToast(AppResource.NoAssociatedAgeingReport);
                Dialog.HideLoading();
            }
        }

        private SelectedUserItemViewModel _selectedUserToViewInfo;

        public SelectedUserItemViewModel SelectedUserToViewInfo
        {
            get => _selectedUserToViewInfo;
            set
            {
                if (Equals(_selectedUserToViewInfo, value)) return;
                _selectedUserToViewInfo = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Fills the customer detail data before the customer-details popup is shown.
        /// </summary>
        private void SelectUserToViewInfo(UserItemViewModel userItem)
        {
            RunInBackground(() =>
            {
                SelectedUserToViewInfo = SelectedUserItemViewModel.FromWpUser(this, userItem.User);

                IsPopupVisible = true;
                CurrentBottomPopup = PopupType.CustomerDetails;
            });
        }

        private void ShowOverviewProductLicenseInfo(UserItemViewModel userItem)
        {
            RunInBackground(() =>
            {
                SelectedUserToViewInfo = SelectedUserItemViewModel.FromWpUser(this, userItem.User);

                CurrentBottomPopup = PopupType.ProductLicense;
                IsPopupVisible = true;
            });
        }

        /// <summary>
        /// With a popup open, back closes it and reports the press as handled. Otherwise the base
        /// class decides.
        /// </summary>
        public override bool OnBack()
        {
            if (IsPopupVisible)
            {
                DismissPopup();
                return true;
            }
            return base.OnBack();
        }
    }
}
