/*
 * Holds the bindable state of the history screen and builds the comparer that orders its rows.
 * Most properties follow one pattern: the setter returns early when the value is unchanged, stores
 * it, then raises change notifications for itself and for any dependent properties or commands.
 * SelectedDocumentView is the shared anchor: GetOrdersAsync keeps its load-more offset on it,
 * FetchOrdersAsync keeps its oldest-date cursor on it, and both dereference it directly.
 * GetOrdersAsync pages synchronously through _historyStrategy, while FetchOrdersAsync awaits
 * _historyStrategy.FetchAndCacheAsync or the redeemed-coupon call and then moves the date cursor
 * back.
 */
using System;
using System.Reactive;
using Acr.UserDialogs;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using DynamicData;
using DynamicData.Binding;
using FFImageLoading.Helpers;
using MvvmCross.Navigation;
using ReactiveUI;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Alvevo.Arclight.Base.Core.Resources.AppResource;
using Alvevo.Arclight.Base.Core.Services.HistoryStrategy;
using Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class HistoryViewModel : BasePriceViewModelWithResult<HistoryParameter, OrdersResult>
    {
        /// <summary>
        /// Returns a factory rather than a comparer, so the ordering can be rebuilt from whatever
        /// filter collection is current each time it is invoked. The factory looks for the first
        /// ListSelectionFilter whose Name equals SortBy; any other filter type is ignored.
        /// </summary>
        private Func<ObservableCollection<BaseFilter>, SortExpressionComparer<HistoryItemViewModel>> SortFunction()
        {
            return (filters) =>
            {
                var sortByFilter = filters
                    .OfType<ListSelectionFilter>()
                    .FirstOrDefault(x => x.Name == SortBy);

                // With no matching filter, or a filter with nothing selected, control drops to the
                // default comparer at the end.
                if (sortByFilter != null && sortByFilter.SelectedItem != null)
                {
                    var selectedSortByFilter = sortByFilter.SelectedItem;
                    var orderingCode = selectedSortByFilter.Code;
                    // Only the exact, case-sensitive annotation "ascending" sorts ascending;
                    // "Ascending", null or any other text all give a descending sort.
                    var isAscending = (selectedSortByFilter.Annotation == "ascending");

                    // Each of these comparers casts every item to HistoryOrderItemViewModel, so
                    // they require the list to hold only order items; any other
                    // HistoryItemViewModel subtype makes the cast throw InvalidCastException
                    // during comparison. Codes are matched case-sensitively, and an unknown code
                    // falls through to the default ordering.
                    switch (orderingCode)
                    {
                        case "delivery_date":
                            return isAscending
                                ? SortExpressionComparer<HistoryItemViewModel>.Ascending(a => ((HistoryOrderItemViewModel) a).Order.DeliveryDate)
                                : SortExpressionComparer<HistoryItemViewModel>.Descending(a => ((HistoryOrderItemViewModel) a).Order.DeliveryDate);
                        // This case is matched on the literal text "Pickup Date/Time", unlike the
                        // snake_case codes of the other two cases, so the selected item's Code
                        // must carry that exact string.
                        case "Pickup Date/Time":
                            return isAscending
                                ? SortExpressionComparer<HistoryItemViewModel>.Ascending(a => ((HistoryOrderItemViewModel) a).Order.PickupDateTime)
                                : SortExpressionComparer<HistoryItemViewModel>.Descending(a => ((HistoryOrderItemViewModel) a).Order.PickupDateTime);
                        case "created_at":
                            return isAscending
                                ? SortExpressionComparer<HistoryItemViewModel>.Ascending(a => ((HistoryOrderItemViewModel) a).Order.CreatedAt)
                                : SortExpressionComparer<HistoryItemViewModel>.Descending(a => ((HistoryOrderItemViewModel) a).Order.CreatedAt);
                    }
                }

                // Default ordering is newest first by GetDateForSorting, with GetId descending as
                // the tie-break. For example, two rows sharing the same date with ids 7 and 9 come
                // out as 9 then 7.
                return SortExpressionComparer<HistoryItemViewModel>.Descending(a => a.GetDateForSorting())
                    .ThenByDescending(a => a.GetId());
            };
        }

        /// <summary>
        /// Read-only wrapper over _itemsRx, so bound views can observe changes but cannot add or
        /// remove rows through this property.
        /// </summary>
        public ReadOnlyObservableCollection<HistoryItemViewModel> ItemsRx => _itemsRx;

        private IObservable<IList<WpOrder>> _ordersMergedObservable;
        /// <summary>
        /// The setter is private, so only this class replaces the observable. Equals compares by
        /// reference here, so assigning the same instance raises no notification.
        /// </summary>
        public IObservable<IList<WpOrder>> OrdersMergedObservable
        {
            get => _ordersMergedObservable;
            private set
            {
                if (Equals(OrdersMergedObservable, value))
                {
                    return;
                }

                _ordersMergedObservable = value;
                RaisePropertyChanged(() => OrdersMergedObservable);
            }
        }

        private PopupType _currentBottomPopup;
        public PopupType CurrentBottomPopup
        {
            get => _currentBottomPopup;
            set
            {
                if (_currentBottomPopup == value)
                    return;

                _currentBottomPopup = value;
                RaisePropertyChanged(() => CurrentBottomPopup);
            }
        }

        /// <summary>
        /// Title is read-only in the base class, so its text is changed by setting TitleProxy,
        /// whose setter raises notifications for both names.
        /// </summary>
        public override string Title => TitleProxy;

        private string _titleProxy;
        public string TitleProxy
        {
            get => _titleProxy;
            set
            {
                // Ordinal comparison, so a change that only differs in letter case still counts as
                // a change and notifies.
                if (string.Equals(_titleProxy, value, StringComparison.Ordinal))
                {
                    return;
                }

                _titleProxy = value;
                RaisePropertyChanged(() => Title);
                RaisePropertyChanged(() => TitleProxy);
            }
        }

        private bool _hasViewAppeared;
        public bool HasViewAppeared
        {
            get => _hasViewAppeared;
            set
            {
                if (_hasViewAppeared == value)
                    return;

                _hasViewAppeared = value;
                RaisePropertyChanged(() => HasViewAppeared);
            }
        }

        private bool _isInventoryStockOperation;
        public bool IsInventoryStockOperation
        {
            get => _isInventoryStockOperation;
            set
            {
                if (_isInventoryStockOperation == value)
                    return;

                _isInventoryStockOperation = value;
                RaisePropertyChanged(() => IsInventoryStockOperation);
            }
        }

        private IList<WpUser> _representatives;
        public IList<WpUser> Representatives
        {
            get => _representatives;
            set
            {
                if (Equals(Representatives, value))
                {
                    return;
                }

                _representatives = value;
                RaisePropertyChanged(() => Representatives);
            }
        }

        private IList<WpUser> _drivers;
        public IList<WpUser> Drivers
        {
            get => _drivers;
            private set
            {
                if (Equals(Drivers, value))
                {
                    return;
                }

                _drivers = value;
                RaisePropertyChanged(() => Drivers);
            }
        }

        private IList<IPaymentMethod> _paymentMethods;
        public IList<IPaymentMethod> PaymentMethods
        {
            get => _paymentMethods;
            set
            {
                if (Equals(PaymentMethods, value))
                {
                    return;
                }

                _paymentMethods = value;
                RaisePropertyChanged(() => PaymentMethods);
            }
        }

        private SelectedUserItemViewModel _selectedCustomer;
        /// <summary>
        /// Besides its own notification, this setter also raises SendEmailCommand and
        /// CallPhoneCommand, so views bound to those commands re-read them when the customer
        /// changes.
        /// </summary>
        public SelectedUserItemViewModel SelectedCustomer
        {
            get => _selectedCustomer;
            set
            {
                if (Equals(_selectedCustomer, value))
                    return;

                _selectedCustomer = value;
                RaisePropertyChanged(() => SendEmailCommand);
                RaisePropertyChanged(() => CallPhoneCommand);
                RaisePropertyChanged(() => SelectedCustomer);
            }
        }

        private WpUser _currentUser;
        public WpUser CurrentUser
        {
            get => _currentUser;
            private set
            {
                if (Equals(_currentUser, value))
                {
                    return;
                }

                _currentUser = value;
                RaisePropertyChanged(() => CurrentUser);
            }
        }

        private bool _hasSelectedCustomer;
        public bool HasSelectedCustomer
        {
            get => _hasSelectedCustomer;
            set
            {
                if (_hasSelectedCustomer == value)
                {
                    return;
                }

                _hasSelectedCustomer = value;
                RaisePropertyChanged(() => HasSelectedCustomer);
            }
        }


        private WpUser _userToQuery;
        /// <summary>
        /// GetOrdersAsync passes this user's Id to the strategy; while it is null the id passed is
        /// null. A change also re-raises ToggleMultiSelectCommand and ApplyFiltersCommand.
        /// </summary>
        public WpUser UserToQuery
        {
            get => _userToQuery;
            set
            {
                if (Equals(_userToQuery, value))
                    return;

                _userToQuery = value;
                RaisePropertyChanged(() => ToggleMultiSelectCommand);
                RaisePropertyChanged(() => ApplyFiltersCommand);
                RaisePropertyChanged(() => UserToQuery);
            }
        }

        /// <summary>
        /// True while either IsBusy or ShowLoadingBar is set; both setters raise this property, so
        /// the bar updates whichever flag changes.
        /// </summary>
        public bool IsLoadingBarVisible => IsBusy || ShowLoadingBar;
        private bool _isBusy;
        /// <summary>
        /// A change re-raises the loading-bar visibility, CanChangeStatus and two commands, so
        /// anything whose state depends on IsBusy is re-read by bound views.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;
                RaisePropertyChanged(() => IsLoadingBarVisible);
                RaisePropertyChanged(() => ConfirmSelectedDocumentsCommand);
                RaisePropertyChanged(() => CanChangeStatus);
                RaisePropertyChanged(() => ToggleBulkStatusChangeDetailsCommand);
                RaisePropertyChanged(() => IsBusy);
            }
        }

        private bool _showLoadingBar;
        public bool ShowLoadingBar
        {
            get => _showLoadingBar;
            set
            {
                if (_showLoadingBar == value)
                    return;

                _showLoadingBar = value;
                RaisePropertyChanged(() => IsLoadingBarVisible);
                RaisePropertyChanged(() => ConfirmSelectedDocumentsCommand);
                RaisePropertyChanged(() => ShowLoadingBar);
            }
        }

        private IList<string> _documentViewGroupNames;
        public IList<string> DocumentViewGroupNames
        {
            get => _documentViewGroupNames;
            set
            {
                if (Equals(DocumentViewGroupNames, value))
                {
                    return;
                }

                _documentViewGroupNames = value;
                RaisePropertyChanged(() => DocumentViewGroupNames);
            }
        }

        private bool _isDocumentViewGroupVisible;
        public bool IsDocumentViewGroupVisible
        {
            get => _isDocumentViewGroupVisible;
            set
            {
                if (_isDocumentViewGroupVisible == value)
                    return;

                _isDocumentViewGroupVisible = value;
                RaisePropertyChanged(() => IsDocumentViewGroupVisible);
            }
        }

        private List<string> _documentNames;
        public List<string> DocumentNames
        {
            get => _documentNames;
            set
            {
                if (Equals(DocumentNames, value))
                {
                    return;
                }

                _documentNames = value;
                RaisePropertyChanged(() => DocumentNames);
            }
        }

        private List<string> _documentCodes;
        /// <summary>
        /// Private, but its setter still raises a change notification like the public properties.
        /// </summary>
        private List<string> DocumentCodes
        {
            get => _documentCodes;
            set
            {
                if (Equals(DocumentCodes, value))
                {
                    return;
                }

                _documentCodes = value;
                RaisePropertyChanged(() => DocumentCodes);
            }
        }

        private List<DocumentViewGroup> _documentViewGroups;
        public List<DocumentViewGroup> DocumentViewGroups
        {
            get => _documentViewGroups;
            set
            {
                if (Equals(DocumentViewGroups, value))
                {
                    return;
                }

                _documentViewGroups = value;
                RaisePropertyChanged(() => DocumentViewGroups);
            }
        }

        /// <summary>
        /// When any link in the settings chain is null, each read builds a new empty list, so items
        /// added to that returned list are not kept.
        /// </summary>
        public List<WpCloudDocumentView> DocumentViewList => Settings?.CloudSettings?.Ordering?.DocumentViewConfiguration?.DocumentViewList
                                                            ?? new List<WpCloudDocumentView>();

        private int _selectedDocumentViewGroupIndex;
        public int SelectedDocumentViewGroupIndex
        {
            get => _selectedDocumentViewGroupIndex;
            set
            {
                if (_selectedDocumentViewGroupIndex == value)
                {
                    return;
                }

                _selectedDocumentViewGroupIndex = value;
                RaisePropertyChanged(() => SelectedDocumentViewGroupIndex);
            }
        }

        private DocumentViewGroup _selectedDocumentViewGroup;
        /// <summary>
        /// A change re-raises IsMultiSelectVisible and the multi-select and apply-filters commands
        /// along with itself.
        /// </summary>
        public DocumentViewGroup SelectedDocumentViewGroup
        {
            get => _selectedDocumentViewGroup;
            set
            {
                if (Equals(_selectedDocumentViewGroup, value))
                {
                    return;
                }

                _selectedDocumentViewGroup = value;
                RaisePropertyChanged(() => IsMultiSelectVisible);
                RaisePropertyChanged(() => ToggleMultiSelectCommand);
                RaisePropertyChanged(() => ApplyFiltersCommand);
                RaisePropertyChanged(() => SelectedDocumentViewGroup);
            }
        }

        private int _selectedDocumentIndex;
        public int SelectedDocumentIndex
        {
            get => _selectedDocumentIndex;
            set
            {
                if (_selectedDocumentIndex == value)
                {
                    return;
                }

                _selectedDocumentIndex = value;
                RaisePropertyChanged(() => SelectedDocumentIndex);
            }
        }

        private CloudDocumentViewItemViewModel _selectedDocumentView;
        /// <summary>
        /// Private setter: only this class switches the view. Since paging state lives on the view
        /// object, switching it also switches which offset and date cursor the load methods use.
        /// The setter re-raises every property and command derived from the view's code or type.
        /// </summary>
        public CloudDocumentViewItemViewModel SelectedDocumentView
        {
            get => _selectedDocumentView;
            private set
            {
                if (Equals(_selectedDocumentView, value))
                {
                    return;
                }

                _selectedDocumentView = value;

                RaisePropertyChanged(() => IsTaskRelatedDocumentView);
                RaisePropertyChanged(() => IsSearchBarVisible);
                RaisePropertyChanged(() => IsTripRelatedDocumentView);
                RaisePropertyChanged(() => ToggleMultiSelectCommand);
                RaisePropertyChanged(() => ApplyFiltersCommand);
                RaisePropertyChanged(() => IsCreatePickListVisible);
                RaisePropertyChanged(() => ShowProductCentricPopupCommand);
                RaisePropertyChanged(() => SelectedDocumentView);
            }
        }

        private List<string> _selectedDocumentStatuses;
        public List<string> SelectedDocumentStatuses
        {
            get => _selectedDocumentStatuses;
            set
            {
                if (Equals(SelectedDocumentStatuses, value))
                {
                    return;
                }

                _selectedDocumentStatuses = value;
                RaisePropertyChanged(() => SelectedDocumentStatuses);
            }
        }


        /// <summary>
        /// Both flags are false when no view is selected or its Code is null; otherwise they test
        /// the code against the static ActivityTypes or TripTypes lists.
        /// </summary>
        public bool IsTaskRelatedDocumentView => SelectedDocumentView?.Code != null && WpCloudDocumentView.ActivityTypes.Contains(SelectedDocumentView.Code);
        public bool IsTripRelatedDocumentView => SelectedDocumentView?.Code != null && WpCloudDocumentView.TripTypes.Contains(SelectedDocumentView.Code);

        private string _currencySymbol;
        public string CurrencySymbol
        {
            get => _currencySymbol;
            set
            {
                if (string.Equals(_currencySymbol, value, StringComparison.Ordinal))
                {
                    return;
                }

                _currencySymbol = value;
                RaisePropertyChanged(() => CurrencySymbol);
            }
        }

        private bool _hasItems;
        public bool HasItems
        {
            get => _hasItems;
            set
            {
                if (_hasItems == value)
                {
                    return;
                }

                _hasItems = value;
                RaisePropertyChanged(() => HasItems);
            }
        }

        private ReactiveCommand<Unit, IList<WpOrder>> _loadMoreInLoopCommand;
        /// <summary>
        /// The load-more commands below share one setter pattern: assigning a new command instance
        /// only stores it and notifies; the setters do not run or dispose anything.
        /// </summary>
        public ReactiveCommand<Unit, IList<WpOrder>> LoadMoreInLoopCommand
        {
            get => _loadMoreInLoopCommand;
            set
            {
                if (Equals(LoadMoreInLoopCommand, value))
                {
                    return;
                }

                _loadMoreInLoopCommand = value;
                RaisePropertyChanged(() => LoadMoreInLoopCommand);
            }
        }

        private ReactiveCommand<Unit, IList<WpOrder>> _loadMoreCommand;
        public ReactiveCommand<Unit, IList<WpOrder>> LoadMoreCommand
        {
            get => _loadMoreCommand;
            set
            {
                if (Equals(LoadMoreCommand, value))
                {
                    return;
                }

                _loadMoreCommand = value;
                RaisePropertyChanged(() => LoadMoreCommand);
            }
        }

        private ReactiveCommand<Unit, IList<WpStockCountEvent>> _loadMoreStockCountCommand;
        public ReactiveCommand<Unit, IList<WpStockCountEvent>> LoadMoreStockCountCommand
        {
            get => _loadMoreStockCountCommand;
            set
            {
                if (Equals(LoadMoreStockCountCommand, value))
                {
                    return;
                }

                _loadMoreStockCountCommand = value;
                RaisePropertyChanged(() => LoadMoreStockCountCommand);
            }
        }

        private ReactiveCommand<Unit, IList<WpTask>> _loadMoreTaskHistoryCommand;
        public ReactiveCommand<Unit, IList<WpTask>> LoadMoreTaskHistoryCommand
        {
            get => _loadMoreTaskHistoryCommand;
            set
            {
                if (Equals(LoadMoreTaskHistoryCommand, value))
                {
                    return;
                }

                _loadMoreTaskHistoryCommand = value;
                RaisePropertyChanged(() => LoadMoreTaskHistoryCommand);
            }
        }

        private ReactiveCommand<Unit, Unit> _firstLoadTaskHistoryCommand;
        public ReactiveCommand<Unit, Unit> FirstLoadTaskHistoryCommand
        {
            get => _firstLoadTaskHistoryCommand;
            set
            {
                if (Equals(FirstLoadTaskHistoryCommand, value))
                {
                    return;
                }

                _firstLoadTaskHistoryCommand = value;
                RaisePropertyChanged(() => FirstLoadTaskHistoryCommand);
            }
        }

        private ReactiveCommand<Unit, IList<WpOrder>> _loadMoreTripDocumentHistoryCommand;
        public ReactiveCommand<Unit, IList<WpOrder>> LoadMoreTripDocumentHistoryCommand
        {
            get => _loadMoreTripDocumentHistoryCommand;
            set
            {
                if (Equals(LoadMoreTripDocumentHistoryCommand, value))
                {
                    return;
                }

                _loadMoreTripDocumentHistoryCommand = value;
                RaisePropertyChanged(() => LoadMoreTripDocumentHistoryCommand);
            }
        }

        private ReactiveCommand<Unit, Unit> _firstLoadTripDocumentHistoryCommand;
        public ReactiveCommand<Unit, Unit> FirstLoadTripDocumentHistoryCommand
        {
            get => _firstLoadTripDocumentHistoryCommand;
            set
            {
                if (Equals(FirstLoadTripDocumentHistoryCommand, value))
                {
                    return;
                }

                _firstLoadTripDocumentHistoryCommand = value;
                RaisePropertyChanged(() => FirstLoadTripDocumentHistoryCommand);
            }
        }

        private bool _isLoadMoreVisible;
        public bool IsLoadMoreVisible
        {
            get => _isLoadMoreVisible;
            set
            {
                if (_isLoadMoreVisible == value)
                {
                    return;
                }

                _isLoadMoreVisible = value;
                RaisePropertyChanged(() => IsLoadMoreVisible);
            }
        }

        /// <summary>
        /// Pages through orders for the selected view without awaiting anything, wrapping the
        /// result in a completed task. The first call tries an initial batch; later calls continue
        /// from the offset stored on SelectedDocumentView. SelectedDocumentView must be non-null,
        /// since it is dereferenced without a check.
        /// </summary>
        private Task<List<WpOrder>> GetOrdersAsync(bool forceGetAllOrders = false)
        {
            // User, supplier, filters and search text are copied into locals at the start, so
            // every strategy call in this method gets the same values.
            var thisUserId = UserToQuery?.Id;
            var thisCurrentSupplier = CurrentSupplier;
            // When forceGetAllOrders is true, null is passed in place of SelectedDocumentStatuses
            // for the status filter.
            var thisFilters = forceGetAllOrders ? null : SelectedDocumentStatuses;
            var thisSearchText = SearchText;
            var list = new List<WpOrder>();

            // Once the view has been marked as having reached its limit, every further call
            // returns an empty list at once, which tells the caller there is nothing more to load.
            if (SelectedDocumentView.IsLoadMoreOffsetReachedLimit())
            {
                return Task.FromResult(list);
            }

            // On the first call an initial batch sized by OrderCountThresholdForInitialLoad is
            // requested. If it has any orders, the view is marked as having reached its limit, so
            // the next call returns empty through the check above. If it is empty, control falls
            // through to the offset-based path below.
            if (SelectedDocumentView.IsInitialOffset())
            {
                var initialOrders = _historyStrategy.GetOrdersInitial(OrderCountThresholdForInitialLoad, thisUserId, thisCurrentSupplier, thisFilters, thisSearchText);
                if (initialOrders.Any())
                {
                    SelectedDocumentView.LoadMoreOffsetReachedLimit();
                    return Task.FromResult(initialOrders.ToList());
                }
            }

            // The strategy receives the current offset and both thresholds, and returns the next
            // offset with the orders. Storing that offset back on the view is what lets the next
            // call continue where this one stopped; without it the same page would be returned
            // again.
            var offsetValue = SelectedDocumentView.LoadMoreOffset;
            (int newOffsetValue, IList<WpOrder> ordersMore) = _historyStrategy.GetOrdersMore(offsetValue, LoadMoreConsecutiveLoadsThreshold, OrderCountThresholdForUI, thisUserId, thisCurrentSupplier, thisFilters, thisSearchText);
            SelectedDocumentView.LoadMoreOffset = newOffsetValue;

            // Task.FromResult returns an already completed task, so awaiting this method never
            // yields.
            return Task.FromResult(ordersMore.ToList());
        }

        /// <summary>
        /// Loads orders from the API side for the selected view and moves its oldest-date cursor
        /// back, so the next call asks for older orders.
        /// </summary>
        private async Task<IList<WpOrder>> FetchOrdersAsync()
        {
            // A null view or null ObjectType becomes an empty string, which is not a redemption
            // view. The match ignores case, so "redemption" also qualifies.
            var isRedemptionDocumentView = (SelectedDocumentView?.ObjectType ?? "").Equals("Redemption", StringComparison.OrdinalIgnoreCase);

            if (isRedemptionDocumentView)
            {
                // Redemption views return straight away, skipping the fetch limit check and
                // leaving the date cursor unchanged.
                return await GetRedeemedCouponOrdersFromApiAsync();
            }

            // Past this point SelectedDocumentView is dereferenced directly, so it must be
            // non-null for non-redemption views.
            if (SelectedDocumentView.IsFetchMoreReachedLimit())
            {
                return new List<WpOrder>();
            }

            // The strategy receives this view model, the current supplier, the view's oldest-date
            // cursor, the selected statuses and FetchMoreQuantityLimit.
            var ordersFromApi = await _historyStrategy.FetchAndCacheAsync(
                                                            this,
                                                            CurrentSupplier,
                                                            SelectedDocumentView.FetchMoreOldestDate,
                                                            SelectedDocumentStatuses,
                                                            FetchMoreQuantityLimit
                                                        );

            // An empty result leaves the cursor where it was.
            if (ordersFromApi.Count > 0)
            {
                // With a filter applied, the cursor is computed from the order rows currently in
                // ItemsRx rather than from the fetched batch. A null ItemsRx gives an empty list
                // here.
                if (IsFilterApplied)
                {
                    var itemOldestDate = ItemsRx?.OfType<HistoryOrderItemViewModel>()?.Select(x => x.Order)?.ToList()
                                         ?? new List<WpOrder>();

                    SelectedDocumentView.SetFetchMoreOldestDateBasedOnOrders(itemOldestDate, FetchMoreQuantityLimit);
                }
                else
                {
                    // Without a filter, the cursor is computed from the orders just fetched.
                    SelectedDocumentView.SetFetchMoreOldestDateBasedOnOrders(ordersFromApi, FetchMoreQuantityLimit);
                }
            }

            // The fetched orders are returned whichever branch set the cursor, including an empty
            // list when nothing came back.
            return ordersFromApi;
        }
    }
}
