/*
 * Drives a points activity screen for the session's selected customer. It loads that customer's
 * loyalty point history and pairs each log entry with its order as an item view model. It then
 * splits the result into an all-entries list plus earned and used lists. Initialization runs in
 * the background: it sets the earned tab, captures the customer, fetches and caches data, rebuilds
 * the lists and finally builds filters from them. Later changes to the search text or the selected
 * tab re-derive the earned and used lists or the filter set from the all-entries list. Filter and
 * reset commands narrow or restore those derived lists.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Alvevo.Arclight.Base.Core.Enums;
    using Alvevo.Arclight.Base.Core.ItemViewModels;
    using Alvevo.Arclight.Base.Core.Models.Alvevo;
    using Alvevo.Arclight.Base.Core.Models.WordPress;
    using Alvevo.Arclight.Base.Core.Repositories;
    using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
    using Xamarin.Forms;
    using Xamarin.Forms.StateSquid;
    using Resources;

    public class RewardPointsHistoryViewModel : BaseViewModel
    {
        /// <summary>
        /// Source of point histories; in direct B2C mode it is queried through its API method,
        /// otherwise it is filled from cache after a fetch.
        /// </summary>
        private readonly ILoyaltyPointRepository _loyaltyPoint;
        private readonly IOrderRepository _orderRepository;
        protected bool _isBusy;
        /// <summary>
        /// The localized resource text doubles as the filter's identity: ApplyFiltersAsync
        /// recognises this filter by comparing its Name to this value case-insensitively.
        /// </summary>
        private static readonly string NameOfFilterMonths = AppResource.ViewExpiringPointsOnly;
        private static readonly string NameOfFilterStatus = AppResource.Status;
        private int selectedHeaderIndex;
        private WpUser _selectedCustomer;
        private decimal _totalLoyaltyPoints;
        private State _earnedPointsState;
        private State _usedPointsState;
        private State _allPointsState;
        /// <summary>
        /// These collections are replaced wholesale on every rebuild rather than edited in place,
        /// so bindings pick up changes through the property setters and UpdateUiPoints.
        /// </summary>
        private ObservableCollection<RewardPointsItemViewModel> _unSortedUsedPointsOrderHistory = new ObservableCollection<RewardPointsItemViewModel>();
        private ObservableCollection<RewardPointsItemViewModel> _unSortedEarnedPointsOrderHistory = new ObservableCollection<RewardPointsItemViewModel>();
        private ObservableCollection<RewardPointsItemViewModel> _unSortedAllPointsOrderHistory = new ObservableCollection<RewardPointsItemViewModel>();
        /// <summary>
        /// Exposed through EarnedPointsProducts but not filled by any method in this class.
        /// </summary>
        private IList<WpOrder> _earnedPointsProducts = new List<WpOrder>();
        private ObservableCollection<BaseFilter> _filters = new ObservableCollection<BaseFilter>();
        private string _searchText;
        private string _searchTextForUi;
        private PopupType _currentBottomPopup;

        public RewardPointsHistoryViewModel(ILoyaltyPointRepository loyaltyPoint, IOrderRepository orderRepository)
        {
            _loyaltyPoint = loyaltyPoint;
            _orderRepository = orderRepository;
            // Typing into the UI search text re-derives the earned and used lists in the
            // background. Switching tabs rebuilds the filter set, because the earned tab offers a
            // months filter and takes its status options from a different list than the used tab.
            this.OnChanged(() => SearchTextForUi, () => SearchByKeywordInBackground());
            this.OnChanged(() => SelectedHeaderIndex, () => PrepareFilters());
        }
        #region properties
        /// <summary>
        /// Index 0 means the earned tab (see IsDisplayingEarnedList); any other value is treated as
        /// the used tab.
        /// </summary>
        public int SelectedHeaderIndex
        {
            get { return selectedHeaderIndex; }
            set
            {
                if (selectedHeaderIndex == value)
                    return;
                selectedHeaderIndex = value;
                RaisePropertyChanged(() => SelectedHeaderIndex);
            }
        }
        public override string Title => AppResource.PointsActivity;
        public bool IsResetAllVisible => IsDirectB2C;
        /// <summary>
        /// Built fresh from the session on every read, so it reflects the session's current
        /// customer, not the SelectedCustomer captured at Initialize.
        /// </summary>
        public SelectedUserItemViewModel SelectedUser => SelectedUserItemViewModel.FromWpUser(this, Session?.SelectedCustomer);
        public bool HasSelectedUser => Session?.SelectedCustomer != null;
        public bool IsCustomerAvatarVisible => IsB2B && HasSelectedUser;
        public new bool IsBusy
        {
            get { return false; }
            set
            {
                if (_isBusy == value)
                    return;
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }
        public bool HasCustomer => SelectedCustomer != null;
        public WpUser SelectedCustomer
        {
            get { return _selectedCustomer; }
            // Only Initialize sets this, copying the session customer once; HasCustomer and
            // SelectedCustomerId are notified too because both derive from it.
            private set
            {
                if (Equals(_selectedCustomer, value))
                    return;
                _selectedCustomer = value;
                RaisePropertyChanged(() => HasCustomer);
                RaisePropertyChanged(() => SelectedCustomerId);
                RaisePropertyChanged(() => SelectedCustomer);
            }
        }
        /// <summary>
        /// 0 stands in as the user id passed to the repositories when no customer is set.
        /// </summary>
        public int SelectedCustomerId => SelectedCustomer?.Id ?? 0;
        public ICommand ShowUserDetailsCommand => new Command(ShowUserDetails);
        public decimal TotalLoyaltyPoints
        {
            get { return _totalLoyaltyPoints; }
            set
            {
                if (Equals(_totalLoyaltyPoints, value))
                    return;
                _totalLoyaltyPoints = value;
                RaisePropertyChanged(() => TotalLoyaltyPoints);
            }
        }
        public State EarnedPointsState
        {
            get { return _earnedPointsState; }
            set
            {
                if (_earnedPointsState == value)
                    return;
                _earnedPointsState = value;
                RaisePropertyChanged(() => EarnedPointsState);
            }
        }
        public State UsedPointsState
        {
            get { return _usedPointsState; }
            set
            {
                if (_usedPointsState == value)
                    return;
                _usedPointsState = value;
                RaisePropertyChanged(() => UsedPointsState);
            }
        }
        public State AllPointsState
        {
            get { return _allPointsState; }
            set
            {
                if (_allPointsState == value)
                    return;
                _allPointsState = value;
                RaisePropertyChanged(() => AllPointsState);
            }
        }
        /// <summary>
        /// The setter compares references, so assigning a new collection always raises a change,
        /// even when the contents are identical.
        /// </summary>
        public ObservableCollection<RewardPointsItemViewModel> UsedPointsOrderHistory
        {
            get { return _unSortedUsedPointsOrderHistory; }
            private set
            {
                if (Equals(UsedPointsOrderHistory, value))
                    return;
                _unSortedUsedPointsOrderHistory = value;
                RaisePropertyChanged(() => UsedPointsOrderHistory);
            }
        }
        public ObservableCollection<RewardPointsItemViewModel> EarnedPointsOrderHistory
        {
            get { return _unSortedEarnedPointsOrderHistory; }
            private set
            {
                if (Equals(EarnedPointsOrderHistory, value))
                    return;
                _unSortedEarnedPointsOrderHistory = value;
                RaisePropertyChanged(() => EarnedPointsOrderHistory);
            }
        }
        public ObservableCollection<RewardPointsItemViewModel> AllPointsOrderHistory
        {
            get { return _unSortedAllPointsOrderHistory; }
            private set
            {
                if (Equals(AllPointsOrderHistory, value))
                    return;
                _unSortedAllPointsOrderHistory = value;
                RaisePropertyChanged(() => AllPointsOrderHistory);
            }
        }
        public IList<WpOrder> EarnedPointsProducts
        {
            get { return _earnedPointsProducts; }
            set
            {
                if (Equals(EarnedPointsProducts, value))
                    return;
                _earnedPointsProducts = value;
                RaisePropertyChanged(() => EarnedPointsProducts);
            }
        }
        /// <summary>
        /// Each read of these command properties builds a new Command instance.
        /// </summary>
        public ICommand SelectItemCommand => new Command<RewardPointsItemViewModel>((item) => SelectItem(item));
        public ICommand DismissPopupCommand => new Command(async () => await DismissPopupAsync());
        public ICommand ResetAllCommand => new Command(async () => await ResetAllFiltersViaBackgroundAsync());
        public ICommand ApplyFiltersCommand => new Command(ApplyFiltersInBackground);
        public ICommand ClearSearchCommand => new Command(ClearSearch);
        public ICommand ShowFilterCommand => new Command(ShowFilter);
        public ObservableCollection<BaseFilter> Filters
        {
            get { return _filters; }
            set
            {
                if (Equals(Filters, value))
                    return;
                _filters = value;
                RaisePropertyChanged(() => Filters);
            }
        }
        public bool IsSearchVisible => true;
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (string.Equals(_searchText, value))
                    return;
                _searchText = value;
                RaisePropertyChanged(() => SearchText);
            }
        }
        /// <summary>
        /// Only this property drives keyword filtering (GetDefaultEarnedPointsHistory and
        /// GetDefaultUsedPointsHistory read it); SearchText is merely cleared alongside it.
        /// IsSearching is notified first because it derives from this value.
        /// </summary>
        public string SearchTextForUi
        {
            get { return _searchTextForUi; }
            set
            {
                if (string.Equals(_searchTextForUi, value))
                    return;
                _searchTextForUi = value;
                RaisePropertyChanged(() => IsSearching);
                RaisePropertyChanged(() => SearchTextForUi);
            }
        }
        /// <summary>
        /// Whitespace-only text such as "  " counts as searching here, while GetNegativePointList
        /// trims it to empty and applies no keyword narrowing.
        /// </summary>
        public bool IsSearching => !string.IsNullOrEmpty(SearchTextForUi ?? "");
        public PopupType CurrentBottomPopup
        {
            get { return _currentBottomPopup; }
            set
            {
                if (_currentBottomPopup == value)
                    return;
                _currentBottomPopup = value;
                RaisePropertyChanged(() => CurrentBottomPopup);
            }
        }

        #endregion
        #region utility methods
        /// <summary>
        /// The returned task completes at once while loading continues in the background. The order
        /// matters: the customer must be set before fetching because SelectedCustomerId is read
        /// there, and PrepareFilters runs last because status options come from the freshly built
        /// lists.
        /// </summary>
        public override Task Initialize()
        {
            RunInBackground(async () =>
            {
                SelectedHeaderIndex = 0;
                SelectedCustomer = Session.SelectedCustomer;
                await FetchAndCacheOrdersAsync();
                PrepareFilters();
            });
            return Task.CompletedTask;
        }
        /// <summary>
        /// Direct B2C mode skips the cache fetch because GetCustomerPointHistory then reads
        /// straight from the API. Both paths return UpdateUiPoints' result, which is true.
        /// </summary>
        private async Task<bool> FetchAndCacheOrdersAsync()
        {
            if (IsDirectB2C)
                return UpdateLoyaltyPointsAndUsedOrders();

            await _loyaltyPoint.FetchAndCacheOrdersRelatedToPointHistoryAsync(Session.Supplier, SelectedCustomerId);
            return UpdateLoyaltyPointsAndUsedOrders();
        }
        /// <summary>
        /// All three lists are emptied first, so a null history (no data or a failed lookup) leaves
        /// the screen showing empty lists. TotalLoyaltyPoints keeps its previous value in that
        /// case.
        /// </summary>
        private bool UpdateLoyaltyPointsAndUsedOrders()
        {
            EarnedPointsOrderHistory = new ObservableCollection<RewardPointsItemViewModel>();
            UsedPointsOrderHistory = new ObservableCollection<RewardPointsItemViewModel>();
            AllPointsOrderHistory = new ObservableCollection<RewardPointsItemViewModel>();
            WpLoyaltyPoint customerPointHistory = GetCustomerPointHistory();
            if (customerPointHistory != null)
            {
                TotalLoyaltyPoints = customerPointHistory.Points;
                // A null Logs collection is treated as empty. Sorting newest first here fixes the
                // order that every derived list inherits.
                var logs = (customerPointHistory.Logs ?? new List<WpLoyaltyPointLog>()).OrderByDescending(l => l.CreatedAt).ToList();
                InitializeRewardPointsOrderHistory(logs);
            }
            return UpdateUiPoints();
        }
        /// <summary>
        /// Returns null when the lookup throws, after reporting the exception; the caller treats
        /// null as "no history".
        /// </summary>
        private WpLoyaltyPoint GetCustomerPointHistory()
        {
            try
            {
                var userId = SelectedCustomerId;
                Supplier supplier = Session.Supplier;
                if (IsDirectB2C)
                    return _loyaltyPoint.GetConsumerPointHistoryFromApi(supplier, userId, limit: 1000000, pageNumber: 1);

                return _loyaltyPoint.GetCustomerPointHistory(supplier, userId);
            }
            catch (Exception exp)
            {
                HandleException(exp, false);
            }
            return null;
        }
        /// <summary>
        /// Each log yields exactly one item, in the caller's newest-first order. A log without an
        /// order id is looked up with id 0. The order returned by the repository is attached as-is
        /// and may be absent, which SelectItem checks before navigating.
        /// </summary>
        private void InitializeRewardPointsOrderHistory(IList<WpLoyaltyPointLog> logs)
        {
            var history = new List<RewardPointsItemViewModel>();
            foreach (var log in logs)
            {
                var order = _orderRepository.GetOrder(Session.Supplier, log.OrderId.GetValueOrDefault());
                var rewardPointsItemViewModel = ToItemViewModel(order, log);
                history.Add(rewardPointsItemViewModel);
            }
            AllPointsOrderHistory = new ObservableCollection<RewardPointsItemViewModel>(history);
            AdjustEarnedAndUsedList();
        }
        /// <summary>
        /// Earned and used lists are re-derived from the all-entries list using the current search
        /// text, discarding any filter selections applied earlier. Each list's state becomes Empty
        /// when it has no items, so a search matching nothing shows the empty view for that tab.
        /// </summary>
        private void AdjustEarnedAndUsedList()
        {
            EarnedPointsOrderHistory = new ObservableCollection<RewardPointsItemViewModel>(GetDefaultEarnedPointsHistory());
            UsedPointsOrderHistory = new ObservableCollection<RewardPointsItemViewModel>(GetDefaultUsedPointsHistory());
            EarnedPointsState = DetermineListState(EarnedPointsOrderHistory);
            UsedPointsState = DetermineListState(UsedPointsOrderHistory);
            AllPointsState = DetermineListState(AllPointsOrderHistory);
            UpdateUiPoints();
        }
        private IList<RewardPointsItemViewModel> GetDefaultUsedPointsHistory()
        {
            return GetNegativePointList(AllPointsOrderHistory, true, SearchTextForUi);
        }
        private IList<RewardPointsItemViewModel> GetDefaultEarnedPointsHistory()
        {
            return GetNegativePointList(AllPointsOrderHistory, false, SearchTextForUi);
        }
        /// <summary>
        /// Despite the name, this returns either side of the split: isNegative true keeps items
        /// that WhereNegativeClause marks negative (the used list), false keeps the rest (the
        /// earned list). A trimmed, non-empty keyword further keeps items whose expiry text, order
        /// id, transaction date or status contains it, case-insensitively. For example, "12" keeps
        /// order 1234 and any date text containing "12".
        /// </summary>
        private static IList<RewardPointsItemViewModel> GetNegativePointList(IList<RewardPointsItemViewModel> source, bool isNegative, string searchKeyword)
        {
            var resultList = source.Where(i => RewardPointsItemViewModel.WhereNegativeClause(i) == isNegative).ToList();
            searchKeyword = (searchKeyword ?? "").Trim();
            if (string.IsNullOrEmpty(searchKeyword))
                return resultList;

            resultList = resultList.Where(i =>
            {
                if (i.ExpiredDateText.Contains(searchKeyword, StringComparison.OrdinalIgnoreCase))
                    return true;
                // Formatting through "{0}" turns a null order id into an empty string, so such
                // items never match on this field.
                if (string.Format("{0}", i.OrderId).Trim().Contains(searchKeyword, StringComparison.OrdinalIgnoreCase))
                    return true;
                if ((i.OrderRewardPointsTransactionDate ?? "").Trim().Contains(searchKeyword, StringComparison.OrdinalIgnoreCase))
                    return true;
                return (i.OrderRewardPointsStatus ?? "").Trim().Contains(searchKeyword, StringComparison.OrdinalIgnoreCase);
            }).ToList();
            return resultList;
        }
        /// <summary>
        /// State.None is used as the "has content" state; null and empty collections both map to
        /// Empty.
        /// </summary>
        private State DetermineListState(ObservableCollection<RewardPointsItemViewModel> collection)
        {
            if (collection == null || !collection.Any())
                return State.Empty;
            return State.None;
        }
        /// <summary>
        /// Parent links the item back to this view model; transaction date, status text, points and
        /// expiry are all taken from the log, and the order only rides along.
        /// </summary>
        private RewardPointsItemViewModel ToItemViewModel(WpOrder order, WpLoyaltyPointLog log)
        {
            var transactionDate = log.CreatedAt;
            var status = log.GetLogStatusString();
            var points = log.Points;
            return new RewardPointsItemViewModel(transactionDate, status, points, log.ExpiredDate)
            {
                Parent = this,
                Order = order,
                OrderId = log.OrderId
            };
        }
        /// <summary>
        /// The lists are rebuilt from current data first so the screen refreshes immediately. When
        /// a customer is set, point history is fetched with the configured page size and the lists
        /// are rebuilt again from the cache.
        /// </summary>
        public override async Task ReloadAsync()
        {
            UpdateLoyaltyPointsAndUsedOrders();
            if (!IsBusy && SelectedCustomer != null)
            {
                await _loyaltyPoint.FetchAndCachePointHistoryAsync(Session.Supplier, SelectedCustomerId, ConstantValues.PageSizeForPoints);
                UpdateLoyaltyPointsAndUsedOrders();
            }
        }
        /// <summary>
        /// Navigation to order details happens only when the item has an order and an order id, and
        /// its status text is not the literal "admin-adjustment"; otherwise the tap does nothing.
        /// </summary>
        private void SelectItem(RewardPointsItemViewModel item)
        {
            RunInBackground(async () =>
            {
                if (item.OrderRewardPointsStatus != "admin-adjustment" && item.Order != null)
                {
                    if (item.OrderId != null)
                    {
                        var parameter = new OrderParameter(item.Order) { Mode = Mode.RewardHistoryView };
                        await Navigation.GoToOrderDetailPageAsync(parameter);
                    }
                }
            });
        }
        /// <summary>
        /// Hides whatever popup is shown; returns true so awaiting callers have a value to pass
        /// through.
        /// </summary>
        private async Task<bool> DismissPopupAsync()
        {
            IsPopupVisible = false;
            return true;
        }
        private void ShowUserDetails()
        {
            IsPopupVisible = true;
        }
        private void ClearSearch()
        {
            SearchText = string.Empty;
            SearchTextForUi = string.Empty;
        }
        /// <summary>
        /// The filter sheet needs both the visibility flag and the popup type; the popup type is
        /// not reset on dismiss.
        /// </summary>
        private void ShowFilter()
        {
            IsPopupVisible = true;
            CurrentBottomPopup = PopupType.Filters;
        }
        #endregion
        #region filter related methods
        /// <summary>
        /// The earned tab gets a months filter plus a status filter; the used tab gets only the
        /// status filter. Status options come from the list currently displayed, so a prior search
        /// narrows them. For example, earned statuses A, B, A yield options A and B.
        /// </summary>
        private ObservableCollection<BaseFilter> CreateFilters()
        {
            var filters = new ObservableCollection<BaseFilter>();
            MultiSelectionFilter filterItem;
            if (IsDisplayingEarnedList())
            {
                filterItem = CreateFilterItemForMonths();
                filters.Add(filterItem);
            }
            filterItem = CreateFilterItemForStatus(IsDisplayingEarnedList() ? EarnedPointsOrderHistory : UsedPointsOrderHistory);
            filters.Add(filterItem);
            filters.OrderBy(x => x.SequenceNumber);
            return new ObservableCollection<BaseFilter>(filters);
        }
        private bool IsDisplayingEarnedList()
        {
            return SelectedHeaderIndex == 0;
        }
        private static MultiSelectionFilter CreateFilterItemForStatus(IList<RewardPointsItemViewModel> source)
        {
            var filterValues = GetDistictStatusFromList(source);
            return new MultiSelectionFilter
            {
                Name = NameOfFilterStatus,
                IsAvailable = true,
                SelectionOptions = filterValues,
                SequenceNumber = 2
            };
        }
        /// <summary>
        /// Each distinct status becomes one option whose code and display text are both the status
        /// string; a null source yields no options.
        /// </summary>
        private static List<FilterOptionItemViewModel> GetDistictStatusFromList(IList<RewardPointsItemViewModel> source)
        {
            if (source == null)
                source = new List<RewardPointsItemViewModel>();
            return source.Select(i => i.OrderRewardPointsStatus)
                        .Distinct()
                        .ToList()
                        .Select(i => new FilterOptionItemViewModel(i, i))
                        .ToList();
        }
        /// <summary>
        /// Option codes equal their display text, which is what ApplyFiltersAsync checks for. The
        /// filter is marked unavailable and every option starts unselected.
        /// </summary>
        private MultiSelectionFilter CreateFilterItemForMonths()
        {
            var filterValues = new List<FilterOptionItemViewModel>
            {
                new FilterOptionItemViewModel(AppResource.OneMonth,AppResource.OneMonth,false),
                new FilterOptionItemViewModel(AppResource.TwoMonth,AppResource.TwoMonth,false),
                new FilterOptionItemViewModel(AppResource.ThreeMonth,AppResource.ThreeMonth,false)
            };
            return new MultiSelectionFilter
            {
                Name = NameOfFilterMonths,
                IsAvailable = false,
                SelectionOptions = filterValues,
                SequenceNumber = 1
            };
        }
        private ObservableCollection<BaseFilter> CreateUsedFilters()
        {
            var filters = new ObservableCollection<BaseFilter>();
            var filterValues = new List<FilterOptionItemViewModel>
            {
                new FilterOptionItemViewModel(AppResource.Redeemed,"Redeemed"),
                new FilterOptionItemViewModel(AppResource.Expired,"Completed")
            };
            filters.Add(new MultiSelectionFilter
            {
                Name = NameOfFilterStatus,
                IsAvailable = true,
                SelectionOptions = filterValues,
                SequenceNumber = 1
            });
            filters.OrderBy(x => x.SequenceNumber);
            return new ObservableCollection<BaseFilter>(filters);
        }
        private void ApplyFiltersInBackground()
        {
            try
            {
                RunInBackground(async () => await ApplyFiltersAsync());
            }
            catch (Exception exp)
            {
                HandleException(exp, true);
            }
        }
        /// <summary>
        /// Each run starts from the search-only split, so filters never compound across repeated
        /// applies. Only the current tab's list is narrowed and replaced; the other tab's list is
        /// left untouched. Filters are matched by Name, and a filter with no selected options is
        /// skipped.
        /// </summary>
        private async Task<bool> ApplyFiltersAsync()
        {
            var today = DateTime.Today;
            var multiSelectionFilters = Filters ?? new ObservableCollection<BaseFilter>();
            IList<RewardPointsItemViewModel> earnedList = GetDefaultEarnedPointsHistory();
            IList<RewardPointsItemViewModel> usedList = GetDefaultUsedPointsHistory();
            var isDisplayingEarnedList = IsDisplayingEarnedList();
            foreach (var multiSelectionFilter in multiSelectionFilters)
            {
                if (!(multiSelectionFilter is MultiSelectionFilter selectionFilter))
                    continue;

                var selectedFilterCodes = selectionFilter.SelectionOptions?.ToList() ?? new List<FilterOptionItemViewModel>();
                selectedFilterCodes = selectedFilterCodes.Where(i => i.IsSelected).ToList();
                if (!selectedFilterCodes.Any())
                    continue;

                var filterName = selectionFilter.Name ?? "";
                var selectedCodes = selectedFilterCodes.Select(i => i.Code).ToList();
                if (filterName.Equals(NameOfFilterMonths, StringComparison.OrdinalIgnoreCase))
                {
                    var total = 0;
                    // When several month options are selected, the largest wins. For example, two
                    // months and one month both selected gives total 2.
                    if (selectedCodes.Contains(AppResource.ThreeMonth))
                        total = 3;
                    else if (selectedCodes.Contains(AppResource.TwoMonth))
                        total = 2;
                    else if (selectedCodes.Contains(AppResource.OneMonth))
                        total = 1;
                    if (total <= 0)
                        continue;
                    var futureDate = today.AddMonths(total);
                    // Both bounds are inclusive, so entries already expired before today are
                    // dropped. For example, with today 10 Jan and total 2, expiries from 10 Jan
                    // through 10 Mar are kept.
                    Func<RewardPointsItemViewModel, bool> selectorFunc = i => futureDate >= i.ExpiredDate && i.ExpiredDate >= today;
                    if (isDisplayingEarnedList)
                        earnedList = earnedList.Where(selectorFunc).ToList();
                    else
                        usedList = usedList.Where(selectorFunc).ToList();
                }
                else if (filterName.Equals(NameOfFilterStatus, StringComparison.OrdinalIgnoreCase))
                {
                    // Keeps entries whose status text equals one of the selected codes exactly;
                    // this comparison is case-sensitive, unlike the search.
                    Func<RewardPointsItemViewModel, bool> selectorFunc = i => selectedCodes.Contains(i.OrderRewardPointsStatus);
                    if (isDisplayingEarnedList)
                        earnedList = earnedList.Where(selectorFunc).ToList();
                    else
                        usedList = usedList.Where(selectorFunc).ToList();
                }
            }
            if (isDisplayingEarnedList)
                EarnedPointsOrderHistory = new ObservableCollection<RewardPointsItemViewModel>(earnedList);
            else
                UsedPointsOrderHistory = new ObservableCollection<RewardPointsItemViewModel>(usedList);
            await DismissPopupAsync();
            return UpdateUiPoints();
        }
        /// <summary>
        /// Notifies the lists and Filters so bindings refresh even when the same instances are
        /// kept. It always returns true, and several callers return that value.
        /// </summary>
        private bool UpdateUiPoints()
        {
            RaisePropertyChanged(() => EarnedPointsOrderHistory);
            RaisePropertyChanged(() => UsedPointsOrderHistory);
            RaisePropertyChanged(() => IsSearching);
            RaisePropertyChanged(() => Filters);
            return true;
        }
        private async Task<bool> ResetAllFiltersViaBackgroundAsync()
        {
            RunInBackground(async () => await ResetAllFiltersAsync());
            return true;
        }
        /// <summary>
        /// Options are deselected in place on the existing filter objects, so Filters keeps its
        /// instances. Both lists are then restored to the search-only split, and the UI is
        /// refreshed even when an exception occurs.
        /// </summary>
        private async Task<bool> ResetAllFiltersAsync()
        {
            bool updateUiPointsResult;
            try
            {
                foreach (var baseFilter in Filters ?? new ObservableCollection<BaseFilter>())
                {
                    if (!(baseFilter is MultiSelectionFilter multiSelectionFilter))
                        continue;
                    var filterOptions = multiSelectionFilter.SelectionOptions?.ToList() ?? new List<FilterOptionItemViewModel>();
                    foreach (var item in filterOptions)
                    {
                        item.IsSelected = false;
                    }
                }
                EarnedPointsOrderHistory = new ObservableCollection<RewardPointsItemViewModel>(GetDefaultEarnedPointsHistory());
                UsedPointsOrderHistory = new ObservableCollection<RewardPointsItemViewModel>(GetDefaultUsedPointsHistory());
                await DismissPopupAsync();
                updateUiPointsResult = UpdateUiPoints();
            }
            catch (Exception exp)
            {
                HandleExceptionAsync(exp, true);
                updateUiPointsResult = UpdateUiPoints();
            }
            return updateUiPointsResult;
        }
        /// <summary>
        /// Runs the rebuild off the calling path; the immediate true does not reflect the rebuild's
        /// outcome.
        /// </summary>
        private bool SearchByKeywordInBackground()
        {
            RunInBackground(() => SearchByKeyword());
            return true;
        }
        /// <summary>
        /// Re-derives earned and used lists for the current search text. Errors are reported and
        /// the UI is refreshed either way.
        /// </summary>
        private bool SearchByKeyword()
        {
            try
            {
                AdjustEarnedAndUsedList();
            }
            catch (Exception exp)
            {
                HandleException(exp, false);
            }
            return UpdateUiPoints();
        }
        /// <summary>
        /// Replaces the whole filter set for the current tab, so selections made on the previous
        /// filter objects are dropped. Errors are reported rather than rethrown.
        /// </summary>
        private void PrepareFilters()
        {
            try
            {
                Filters = CreateFilters();
                UpdateUiPoints();
            }
            catch (Exception exp)
            {
                HandleException(exp, true);
            }
        }
        #endregion
    }
}
