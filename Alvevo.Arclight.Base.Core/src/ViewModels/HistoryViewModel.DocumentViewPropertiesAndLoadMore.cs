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
        /// Builds the comparer for the item list from the current filters. The filter named SortBy
        /// picks the field, and its Annotation picks the direction; only the exact value
        /// "ascending" sorts ascending, and anything else sorts descending.
        /// </summary>
        private Func<ObservableCollection<BaseFilter>, SortExpressionComparer<HistoryItemViewModel>> SortFunction()
        {
            return (filters) =>
            {
                var sortByFilter = filters
                    .OfType<ListSelectionFilter>()
                    .FirstOrDefault(x => x.Name == SortBy);

                if (sortByFilter != null && sortByFilter.SelectedItem != null)
                {
                    var selectedSortByFilter = sortByFilter.SelectedItem;
                    var orderingCode = selectedSortByFilter.Code;
                    var isAscending = (selectedSortByFilter.Annotation == "ascending");

                    // These cases cast every item to HistoryOrderItemViewModel, so they fit only
                    // views whose items are all orders. A non-order item would throw
                    // InvalidCastException during sorting.
                    switch (orderingCode)
                    {
                        case "delivery_date":
                            return isAscending
                                ? SortExpressionComparer<HistoryItemViewModel>.Ascending(a => ((HistoryOrderItemViewModel) a).Order.DeliveryDate)
                                : SortExpressionComparer<HistoryItemViewModel>.Descending(a => ((HistoryOrderItemViewModel) a).Order.DeliveryDate);
                        // The code is matched by exact, case-sensitive string, and this one
                        // differs in form from the snake_case codes around it, so it must match
                        // the configured code character for character.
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

                // Used when there is no sort filter, no selected item, or an unknown code. Newest
                // first, and equal dates are ordered by id descending so ties keep a stable order.
                return SortExpressionComparer<HistoryItemViewModel>.Descending(a => a.GetDateForSorting())
                    .ThenByDescending(a => a.GetId());
            };
        }

        public ReadOnlyObservableCollection<HistoryItemViewModel> ItemsRx => _itemsRx;

        private IObservable<IList<WpOrder>> jsh;
        public IObservable<IList<WpOrder>> OrdersMergedObservable
        {
            get => jsh;
            private set
            {
                if (Equals(OrdersMergedObservable, value))
                {
                    return;
                }

                jsh = value;
                RaisePropertyChanged(() => OrdersMergedObservable);
            }
        }

        private PopupType jsi;
        public PopupType CurrentBottomPopup
        {
            get => jsi;
            set
            {
                if (jsi == value)
                    return;

                jsi = value;
                RaisePropertyChanged(() => CurrentBottomPopup);
            }
        }

        /// <summary>
        /// Title reads through TitleProxy, so only the TitleProxy setter raises the change for
        /// Title as well.
        /// </summary>
        public override string Title => TitleProxy;

        private string jsj;
        public string TitleProxy
        {
            get => jsj;
            set
            {
                if (string.Equals(jsj, value, StringComparison.Ordinal))
                {
                    return;
                }

                jsj = value;
                RaisePropertyChanged(() => Title);
                RaisePropertyChanged(() => TitleProxy);
            }
        }

        private bool jsk;
        public bool HasViewAppeared
        {
            get => jsk;
            set
            {
                if (jsk == value)
                    return;

                jsk = value;
                RaisePropertyChanged(() => HasViewAppeared);
            }
        }

        private bool jsl;
        public bool IsInventoryStockOperation
        {
            get => jsl;
            set
            {
                if (jsl == value)
                    return;

                jsl = value;
                RaisePropertyChanged(() => IsInventoryStockOperation);
            }
        }

        private IList<WpUser> jsm;
        public IList<WpUser> Representatives
        {
            get => jsm;
            set
            {
                if (Equals(Representatives, value))
                {
                    return;
                }

                jsm = value;
                RaisePropertyChanged(() => Representatives);
            }
        }

        private IList<WpUser> jsn;
        public IList<WpUser> Drivers
        {
            get => jsn;
            private set
            {
                if (Equals(Drivers, value))
                {
                    return;
                }

                jsn = value;
                RaisePropertyChanged(() => Drivers);
            }
        }

        private IList<IPaymentMethod> jso;
        public IList<IPaymentMethod> PaymentMethods
        {
            get => jso;
            set
            {
                if (Equals(PaymentMethods, value))
                {
                    return;
                }

                jso = value;
                RaisePropertyChanged(() => PaymentMethods);
            }
        }

        private SelectedUserItemViewModel jsp;
        /// <summary>
        /// Changing the customer re-raises the email and phone commands, so their can-execute state
        /// is re-read for the new customer.
        /// </summary>
        public SelectedUserItemViewModel SelectedCustomer
        {
            get => jsp;
            set
            {
                if (Equals(jsp, value))
                    return;

                jsp = value;
                RaisePropertyChanged(() => SendEmailCommand);
                RaisePropertyChanged(() => CallPhoneCommand);
                RaisePropertyChanged(() => SelectedCustomer);
            }
        }

        private WpUser jsq;
        public WpUser CurrentUser
        {
            get => jsq;
            private set
            {
                if (Equals(jsq, value))
                {
                    return;
                }

                jsq = value;
                RaisePropertyChanged(() => CurrentUser);
            }
        }

        private bool jsr;
        public bool HasSelectedCustomer
        {
            get => jsr;
            set
            {
                if (jsr == value)
                {
                    return;
                }

                jsr = value;
                RaisePropertyChanged(() => HasSelectedCustomer);
            }
        }


        private WpUser jss;
        /// <summary>
        /// The multi-select and apply-filter commands depend on the queried user and are re-raised
        /// with it.
        /// </summary>
        public WpUser UserToQuery
        {
            get => jss;
            set
            {
                if (Equals(jss, value))
                    return;

                jss = value;
                RaisePropertyChanged(() => ToggleMultiSelectCommand);
                RaisePropertyChanged(() => ApplyFiltersCommand);
                RaisePropertyChanged(() => UserToQuery);
            }
        }

        /// <summary>
        /// Derived value; both IsBusy and ShowLoadingBar raise it when they change, so any new
        /// input to it must do the same.
        /// </summary>
        public bool IsLoadingBarVisible => IsBusy || ShowLoadingBar;
        private bool jst;
        /// <summary>
        /// Changing busy state re-raises the commands and flags that are disabled while work is
        /// running.
        /// </summary>
        public bool IsBusy
        {
            get => jst;
            set
            {
                if (jst == value)
                    return;

                jst = value;
                RaisePropertyChanged(() => IsLoadingBarVisible);
                RaisePropertyChanged(() => ConfirmSelectedDocumentsCommand);
                RaisePropertyChanged(() => CanChangeStatus);
                RaisePropertyChanged(() => ToggleBulkStatusChangeDetailsCommand);
                RaisePropertyChanged(() => IsBusy);
            }
        }

        private bool jsu;
        public bool ShowLoadingBar
        {
            get => jsu;
            set
            {
                if (jsu == value)
                    return;

                jsu = value;
                RaisePropertyChanged(() => IsLoadingBarVisible);
                RaisePropertyChanged(() => ConfirmSelectedDocumentsCommand);
                RaisePropertyChanged(() => ShowLoadingBar);
            }
        }

        private IList<string> jsv;
        public IList<string> DocumentViewGroupNames
        {
            get => jsv;
            set
            {
                if (Equals(DocumentViewGroupNames, value))
                {
                    return;
                }

                jsv = value;
                RaisePropertyChanged(() => DocumentViewGroupNames);
            }
        }

        private bool jsw;
        public bool IsDocumentViewGroupVisible
        {
            get => jsw;
            set
            {
                if (jsw == value)
                    return;

                jsw = value;
                RaisePropertyChanged(() => IsDocumentViewGroupVisible);
            }
        }

        private List<string> jsx;
        public List<string> DocumentNames
        {
            get => jsx;
            set
            {
                if (Equals(DocumentNames, value))
                {
                    return;
                }

                jsx = value;
                RaisePropertyChanged(() => DocumentNames);
            }
        }

        private List<string> jsy;
        private List<string> DocumentCodes
        {
            get => jsy;
            set
            {
                if (Equals(DocumentCodes, value))
                {
                    return;
                }

                jsy = value;
                RaisePropertyChanged(() => DocumentCodes);
            }
        }

        private List<DocumentViewGroup> jsz;
        public List<DocumentViewGroup> DocumentViewGroups
        {
            get => jsz;
            set
            {
                if (Equals(DocumentViewGroups, value))
                {
                    return;
                }

                jsz = value;
                RaisePropertyChanged(() => DocumentViewGroups);
            }
        }

        /// <summary>
        /// Any missing level in the cloud settings chain gives a new empty list, never null. A
        /// fresh list is built on each read in that case.
        /// </summary>
        public List<WpCloudDocumentView> DocumentViewList => Settings?.CloudSettings?.Ordering?.DocumentViewConfiguration?.DocumentViewList
                                                            ?? new List<WpCloudDocumentView>();

        private int jta;
        public int SelectedDocumentViewGroupIndex
        {
            get => jta;
            set
            {
                if (jta == value)
                {
                    return;
                }

                jta = value;
                RaisePropertyChanged(() => SelectedDocumentViewGroupIndex);
            }
        }

        private DocumentViewGroup jtb;
        /// <summary>
        /// Multi-select visibility and the filter and multi-select commands depend on the group, so
        /// they are re-raised with it.
        /// </summary>
        public DocumentViewGroup SelectedDocumentViewGroup
        {
            get => jtb;
            set
            {
                if (Equals(jtb, value))
                {
                    return;
                }

                jtb = value;
                RaisePropertyChanged(() => IsMultiSelectVisible);
                RaisePropertyChanged(() => ToggleMultiSelectCommand);
                RaisePropertyChanged(() => ApplyFiltersCommand);
                RaisePropertyChanged(() => SelectedDocumentViewGroup);
            }
        }

        private int jtc;
        public int SelectedDocumentIndex
        {
            get => jtc;
            set
            {
                if (jtc == value)
                {
                    return;
                }

                jtc = value;
                RaisePropertyChanged(() => SelectedDocumentIndex);
            }
        }

        private CloudDocumentViewItemViewModel jtd;
        /// <summary>
        /// Every property derived from the selected view's code is re-raised here. A new derived
        /// flag has to be added to this list or bound views will go stale.
        /// </summary>
        public CloudDocumentViewItemViewModel SelectedDocumentView
        {
            get => jtd;
            private set
            {
                if (Equals(jtd, value))
                {
                    return;
                }

                jtd = value;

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

        private List<string> jte;
        public List<string> SelectedDocumentStatuses
        {
            get => jte;
            set
            {
                if (Equals(SelectedDocumentStatuses, value))
                {
                    return;
                }

                jte = value;
                RaisePropertyChanged(() => SelectedDocumentStatuses);
            }
        }


        /// <summary>
        /// A null view or code counts as neither a task nor a trip view.
        /// </summary>
        public bool IsTaskRelatedDocumentView => SelectedDocumentView?.Code != null && WpCloudDocumentView.ActivityTypes.Contains(SelectedDocumentView.Code);
        public bool IsTripRelatedDocumentView => SelectedDocumentView?.Code != null && WpCloudDocumentView.TripTypes.Contains(SelectedDocumentView.Code);

        private string jtf;
        public string CurrencySymbol
        {
            get => jtf;
            set
            {
                if (string.Equals(jtf, value, StringComparison.Ordinal))
                {
                    return;
                }

                jtf = value;
                RaisePropertyChanged(() => CurrencySymbol);
            }
        }

        private bool jtg;
        public bool HasItems
        {
            get => jtg;
            set
            {
                if (jtg == value)
                {
                    return;
                }

                jtg = value;
                RaisePropertyChanged(() => HasItems);
            }
        }

        private ReactiveCommand<Unit, IList<WpOrder>> jth;
        public ReactiveCommand<Unit, IList<WpOrder>> LoadMoreInLoopCommand
        {
            get => jth;
            set
            {
                if (Equals(LoadMoreInLoopCommand, value))
                {
                    return;
                }

                jth = value;
                RaisePropertyChanged(() => LoadMoreInLoopCommand);
            }
        }

        private ReactiveCommand<Unit, IList<WpOrder>> jti;
        public ReactiveCommand<Unit, IList<WpOrder>> LoadMoreCommand
        {
            get => jti;
            set
            {
                if (Equals(LoadMoreCommand, value))
                {
                    return;
                }

                jti = value;
                RaisePropertyChanged(() => LoadMoreCommand);
            }
        }

        private ReactiveCommand<Unit, IList<WpStockCountEvent>> jtj;
        public ReactiveCommand<Unit, IList<WpStockCountEvent>> LoadMoreStockCountCommand
        {
            get => jtj;
            set
            {
                if (Equals(LoadMoreStockCountCommand, value))
                {
                    return;
                }

                jtj = value;
                RaisePropertyChanged(() => LoadMoreStockCountCommand);
            }
        }

        private ReactiveCommand<Unit, IList<WpTask>> jtk;
        public ReactiveCommand<Unit, IList<WpTask>> LoadMoreTaskHistoryCommand
        {
            get => jtk;
            set
            {
                if (Equals(LoadMoreTaskHistoryCommand, value))
                {
                    return;
                }

                jtk = value;
                RaisePropertyChanged(() => LoadMoreTaskHistoryCommand);
            }
        }

        private ReactiveCommand<Unit, Unit> jtl;
        public ReactiveCommand<Unit, Unit> FirstLoadTaskHistoryCommand
        {
            get => jtl;
            set
            {
                if (Equals(FirstLoadTaskHistoryCommand, value))
                {
                    return;
                }

                jtl = value;
                RaisePropertyChanged(() => FirstLoadTaskHistoryCommand);
            }
        }

        private ReactiveCommand<Unit, IList<WpOrder>> jtm;
        public ReactiveCommand<Unit, IList<WpOrder>> LoadMoreTripDocumentHistoryCommand
        {
            get => jtm;
            set
            {
                if (Equals(LoadMoreTripDocumentHistoryCommand, value))
                {
                    return;
                }

                jtm = value;
                RaisePropertyChanged(() => LoadMoreTripDocumentHistoryCommand);
            }
        }

        private ReactiveCommand<Unit, Unit> jtn;
        public ReactiveCommand<Unit, Unit> FirstLoadTripDocumentHistoryCommand
        {
            get => jtn;
            set
            {
                if (Equals(FirstLoadTripDocumentHistoryCommand, value))
                {
                    return;
                }

                jtn = value;
                RaisePropertyChanged(() => FirstLoadTripDocumentHistoryCommand);
            }
        }

        private bool jto;
        public bool IsLoadMoreVisible
        {
            get => jto;
            set
            {
                if (jto == value)
                {
                    return;
                }

                jto = value;
                RaisePropertyChanged(() => IsLoadMoreVisible);
            }
        }

        private Task<List<WpOrder>> GetOrdersAsync(bool forceGetAllOrders = false)
        {
            // User, supplier, filters and search text are captured once, so both strategy calls
            // below use the same values even if the properties change in between.
            var thisUserId = UserToQuery?.Id;
            var thisCurrentSupplier = CurrentSupplier;
            // When forceGetAllOrders is set, the status filter is passed as null so the strategy
            // is not limited to the selected statuses.
            var thisFilters = forceGetAllOrders ? null : SelectedDocumentStatuses;
            var thisSearchText = SearchText;
            var list = new List<WpOrder>();

            // Once the cached offset for this view has hit its limit, nothing more is read locally
            // and an empty list is returned, so callers must treat an empty result as "no more
            // cached items", not as an error.
            if (SelectedDocumentView.IsLoadMoreOffsetReachedLimit())
            {
                return Task.FromResult(list);
            }

            // On the first page the strategy is asked for up to OrderCountThresholdForInitialLoad
            // orders in one go. If it finds any, the view's offset is marked as at its limit, so
            // later calls return empty instead of paging through the same cache again.
            if (SelectedDocumentView.IsInitialOffset())
            {
                var initialOrders = _historyStrategy.GetOrdersInitial(OrderCountThresholdForInitialLoad, thisUserId, thisCurrentSupplier, thisFilters, thisSearchText);
                // An empty initial result falls through to the paged read below, starting from the
                // current offset.
                if (initialOrders.Any())
                {
                    SelectedDocumentView.LoadMoreOffsetReachedLimit();
                    return Task.FromResult(initialOrders.ToList());
                }
            }

            // GetOrdersMore returns the next offset along with the orders, and it is stored back
            // on the selected view, so each document view keeps its own paging position. Two calls
            // without this write-back would return the same page.
            var offsetValue = SelectedDocumentView.LoadMoreOffset;
            (int newOffsetValue, IList<WpOrder> ordersMore) = _historyStrategy.GetOrdersMore(offsetValue, LoadMoreConsecutiveLoadsThreshold, OrderCountThresholdForUI, thisUserId, thisCurrentSupplier, thisFilters, thisSearchText);
            SelectedDocumentView.LoadMoreOffset = newOffsetValue;

            return Task.FromResult(ordersMore.ToList());
        }

        private async Task<IList<WpOrder>> FetchOrdersAsync()
        {
            // The object type is compared case-insensitively and a null view counts as not a
            // redemption. Redemption views always go to the coupon API and skip the fetch-more
            // limit and oldest-date bookkeeping.
            var isRedemptionDocumentView = (SelectedDocumentView?.ObjectType ?? "").Equals("Redemption", StringComparison.OrdinalIgnoreCase);

            if (isRedemptionDocumentView)
            {
                return await GetRedeemedCouponOrdersFromApiAsync();
            }

            // This check reads SelectedDocumentView without a null guard, so a non-redemption
            // fetch needs a selected view.
            if (SelectedDocumentView.IsFetchMoreReachedLimit())
            {
                return new List<WpOrder>();
            }

            // Fetching is keyed by the view's FetchMoreOldestDate, which is moved back after every
            // non-empty result so the next call asks for older documents.
            var ordersFromApi = await _historyStrategy.FetchAndCacheAsync(
                                                            this,
                                                            CurrentSupplier,
                                                            SelectedDocumentView.FetchMoreOldestDate,
                                                            SelectedDocumentStatuses,
                                                            FetchMoreQuantityLimit
                                                        );

            // On an empty response the oldest date is left as it is.
            if (ordersFromApi.Count > 0)
            {
                // With a filter applied, the next oldest date comes from all orders already shown
                // in ItemsRx, not from this response. The filtered batch on its own may not
                // reflect how far back the list already reaches.
                if (IsFilterApplied)
                {
                    // The ?? fallback means a null ItemsRx yields an empty list, not an exception.
                    var itemOldestDate = ItemsRx?.OfType<HistoryOrderItemViewModel>()?.Select(x => x.Order)?.ToList()
                                         ?? new List<WpOrder>();

                    SelectedDocumentView.SetFetchMoreOldestDateBasedOnOrders(itemOldestDate, FetchMoreQuantityLimit);
                }
                else
                {
                    SelectedDocumentView.SetFetchMoreOldestDateBasedOnOrders(ordersFromApi, FetchMoreQuantityLimit);
                }
            }

            return ordersFromApi;
        }
    }
}
