/*
 * Lists the past sales documents for one product and one customer, so that a line from one of them
 * can be bound to a sales return cart entry. Price history rows flow into a SourceCache keyed by
 * row Id. The constructor's pipeline turns each row into an item view model, filters and sorts it,
 * and binds the result to ItemsRx on the main thread. A second path, used by the catalog page,
 * fills ObservableItemsForCatalogPage directly and splits rows that carry more than one serial
 * number. Initialize must run before ViewAppearing, because the fetches read CurrentProduct,
 * SelectedUser and DateThreshold, which initialization sets.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using DynamicData;
using DynamicData.Binding;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class SalesReturnDocumentBindingViewModel : BaseViewModel<SalesReturnDocumentBindingParameter>
    {
        /// <summary>
        /// Passed into every item view model created by
        /// ConvertToSalesReturnDocumentBindingItemViewModel.
        /// </summary>
        private readonly IProductIntegrityService _productIntegrity;
        private readonly IProductRepository _productRepository;
        private readonly IOrderRepository _orderRepository;
        private readonly ICartService _cart;
        private readonly ITaxService _tax;

        private string _title;
        private string _cartBadgeQuantity;
        private bool _isBusy;
        private PopupType _currentBottomPopup;
        private SelectedUserItemViewModel _selectedUser;
        private bool _isFilterTampered;
        private WpProduct _currentProduct;
        private string _currencySymbol;
        private string _cartName;
        private string _searchText;
        private readonly ReadOnlyObservableCollection<SalesReturnDocumentBindingItemViewModel> _itemsRx;
        /// <summary>
        /// The full row set handed to every item view model. It is replaced by ReloadAsync and by
        /// the catalog page load, so view models built earlier keep the older list.
        /// </summary>
        private IList<WpPriceHistoryItem> allInvoiceTypePriceHistoryItems;
        private bool _hasViewAppeared;
        /// <summary>
        /// Copied from cloud settings during initialization; only used to derive DateThreshold.
        /// </summary>
        private int _documentsWithinDays;
        /// <summary>
        /// Oldest document date accepted by GetItems and FetchAndCacheItemsAsync: midnight today
        /// minus DocumentsWithinDays.
        /// </summary>
        private DateTime _dateThreshold;
        /// <summary>
        /// Rows are keyed by Id, so adding a row whose Id is already present replaces it rather
        /// than adding a duplicate.
        /// </summary>
        private readonly SourceCache<WpPriceHistoryItem, string> _sourceCache = new SourceCache<WpPriceHistoryItem, string>(x => x.Id);
        private bool _useProductBaseUom;
        private UomSelectionPopupParameter _selectedItem;
        private ObservableCollection<UomConversionItem> _uomConversionItems;

        /// <summary>
        /// Holds the source cache pipeline and the fetch subscription; disposing it in
        /// UnsubscribeFromEvents stops both.
        /// </summary>
        protected CompositeDisposable Subscriptions { get; } = new CompositeDisposable();
        private ObservableCollection<BaseFilter> _filters = new ObservableCollection<BaseFilter>();
        private ObservableCollection<SalesReturnDocumentBindingItemViewModel> _observableItemsForCatalogPage = new ObservableCollection<SalesReturnDocumentBindingItemViewModel>();

        public SalesReturnDocumentBindingViewModel(IProductIntegrityService productIntegrity,
            IProductRepository productRepository,
            IOrderRepository orderRepository,
            ICartService cart,
            ITaxService tax)
        {
            _productIntegrity = productIntegrity;
            _cart = cart;
            _productRepository = productRepository;
            _orderRepository = orderRepository;
            _tax = tax;
            Filters = CreateFilters();

            // Rebuilt whenever Filters is replaced or SearchText changes. The toggle and date
            // range are read from the filters at that moment. Changing a filter's values inside
            // the same collection does not raise a change on Filters. DistinctUntilChanged
            // compares delegates, and each call to FilterFunction returns a new one.
            IObservable<Func<SalesReturnDocumentBindingItemViewModel, bool>> searchPredicate =
                this.WhenAnyValue(x => x.Filters, x => x.SearchText,
                        (filters, searchText) =>
                        {
                            // First() requires one filter of each type; CreateFilters supplies
                            // exactly one ToggleFilter, one ListSelectionFilter and one
                            // DateRangeFilter.
                            bool isZero = filters.OfType<ToggleFilter>().First().IsChecked;
                            DateTime? startDate = filters.OfType<DateRangeFilter>().First().StartDate;
                            DateTime? endDate = filters.OfType<DateRangeFilter>().First().EndDate;

                            return FilterFunction(searchText, isZero, startDate, endDate);
                        })
                    .Throttle(TimeSpan.FromMilliseconds(1))
                    .DistinctUntilChanged();

            // Like the predicate, the comparer is chosen again only when the Filters property
            // itself raises a change.
            IObservable<IComparer<SalesReturnDocumentBindingItemViewModel>> sortOrder =
                this.WhenAnyValue(x => x.Filters)
                    .Select(filters =>
                    {
                        // Any selection other than oldest-to-newest, including Default, sorts
                        // newest first.
                        if (filters.OfType<ListSelectionFilter>().First().SelectedItem.Name != AppResource.DateOldesToNewest)
                        {
                            return SortExpressionComparer<SalesReturnDocumentBindingItemViewModel>.Descending(a => a.DocumentDate);
                        }

                        return SortExpressionComparer<SalesReturnDocumentBindingItemViewModel>.Ascending(a => a.DocumentDate);
                    });

            // Each cached row becomes an item view model, is filtered and sorted, and is bound
            // into _itemsRx on the main thread. DisposeMany disposes a view model when its row
            // leaves the cache. Because Transform runs when rows are added,
            // allInvoiceTypePriceHistoryItems must already be set by then.
            _sourceCache.Connect()
                .Transform(item => ConvertToSalesReturnDocumentBindingItemViewModel(item))
                .Filter(searchPredicate)
                .Sort(sortOrder)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _itemsRx)
                .DisposeMany()
                .Subscribe()
                .DisposeWith(Subscriptions);
        }

        public override string Title => _title;

        //Front Facing & Headers
        public bool CanSwitchUsers => AppConfiguration.IsRepOrDrive;

        /// <summary>
        /// Ordinal comparison avoids raising a change when the same badge text is assigned again.
        /// </summary>
        public virtual string CartBadgeQuantity
        {
            get => _cartBadgeQuantity;
            set
            {
                if (string.Equals(_cartBadgeQuantity, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cartBadgeQuantity = value;
                RaisePropertyChanged(() => CartBadgeQuantity);
            }
        }

        //Status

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
                RaisePropertyChanged();
            }
        }

        public PopupType CurrentBottomPopup
        {
            get => _currentBottomPopup;
            set
            {
                if (_currentBottomPopup == value)
                {
                    return;
                }

                _currentBottomPopup = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Each command property returns a new Command instance on every read, so raising a change
        /// on a command property makes bindings pick up a fresh instance.
        /// </summary>
        public ICommand ShowFilterCommand => new Command(() => ShowFilter());

        public ICommand DismissPopupCommand => new Command(DismissPopup);

        public ICommand ShowOrderCommand => new Command<SalesReturnDocumentBindingItemViewModel>(item => ShowOrder(item));

        //Actions & Commands
        public ICommand AddToCartCommand => new Command<SalesReturnDocumentBindingItemViewModel>(item => AddToCart(item));

        public ICommand GoToCartCommand => new Command(() => GoToCart());

        public ICommand ApplyFiltersCommand => new Command(() => DismissPopup());

        //Items & Catalog

        public SelectedUserItemViewModel SelectedUser
        {
            get => _selectedUser;
            set
            {
                // Setting the same user again returns early, before AddToCartCommand is re-raised.
                if (Equals(_selectedUser, value))
                {
                    return;
                }

                _selectedUser = value;
                // AddToCartCommand is re-raised so that bindings read a fresh command after the
                // customer changes.
                RaisePropertyChanged(() => AddToCartCommand);
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<BaseFilter> Filters
        {
            get => _filters;
            set
            {
                if (Equals(Filters, value))
                {
                    return;
                }

                _filters = value;
                RaisePropertyChanged();
            }
        }

        public bool IsFilterTampered
        {
            get => _isFilterTampered;
            set
            {
                if (_isFilterTampered == value)
                {
                    return;
                }

                _isFilterTampered = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Setting SearchText raises a change, which makes the predicate above be rebuilt with an
        /// empty search.
        /// </summary>
        public ICommand ClearSearchCommand => new Command(() => SearchText = string.Empty);

        public WpProduct CurrentProduct
        {
            get { return _currentProduct; }
            set
            {
                if (Equals(_currentProduct, value))
                {
                    return;
                }

                _currentProduct = value;
                RaisePropertyChanged();
            }
        }

        //General Props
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
                RaisePropertyChanged();
            }
        }

        public string CartName
        {
            get => _cartName;
            set
            {
                if (string.Equals(_cartName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cartName = value;
                RaisePropertyChanged();
            }
        }

        //Search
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

                // Visibility of the clear button depends on SearchText, so it is raised along with
                // it.
                RaisePropertyChanged(() => IsClearSearchButtonVisible);
                RaisePropertyChanged();
            }
        }

        public bool IsClearSearchButtonVisible => !string.IsNullOrEmpty(SearchText);

        //Items & Catalog

        public bool IsObservableItemsForCatalogPageEmpty => !ObservableItemsForCatalogPage.Any();

        public ReadOnlyObservableCollection<SalesReturnDocumentBindingItemViewModel> ItemsRx => _itemsRx;

        public ObservableCollection<SalesReturnDocumentBindingItemViewModel> ObservableItemsForCatalogPage
        {
            get => _observableItemsForCatalogPage;
            set
            {
                if (Equals(ObservableItemsForCatalogPage, value))
                {
                    return;
                }

                _observableItemsForCatalogPage = value;
                RaisePropertyChanged(() => IsObservableItemsForCatalogPageEmpty);
                RaisePropertyChanged();
            }
        }

        public bool HasViewAppeared
        {
            get => _hasViewAppeared;
            set
            {
                if (_hasViewAppeared == value)
                {
                    return;
                }

                _hasViewAppeared = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Returns a predicate that applies checks in order and stops at the first failure: the
        /// document number, then the remaining quantity, then the start date, then the end date.
        /// The date checks compare date parts only and include both ends, so a document at 15:00 on
        /// the start day passes. A null start or end leaves that side open. An empty search text
        /// matches every document number.
        /// </summary>
        private Func<SalesReturnDocumentBindingItemViewModel, bool> FilterFunction(string searchText, bool isZero, DateTime? startDate, DateTime? endDate)
        {
            return itemVm =>
            {
                bool isMatch = true;

                if (!string.IsNullOrEmpty(searchText))
                {
                    // The trimmed text is taken from the SearchText property at the moment the
                    // predicate runs, not from the argument captured when the predicate was built.
                    searchText = SearchText.Trim();

                    // Case-insensitive substring match: searching "inv" matches a document number
                    // "INV-0042".
                    isMatch = itemVm.DocumentNumber.ToLower().Contains(searchText.ToLower());

                    if (isMatch == false)
                    {
                        return false;
                    }
                }

                if (isZero == true)
                {
                    // With the hide-zero toggle on, rows whose remaining quantity is zero or
                    // negative are dropped.
                    isMatch = itemVm.RemainingQuantity > 0;

                    if (isMatch == false)
                    {
                        return false;
                    }
                }

                if (startDate != null)
                {
                    isMatch = itemVm.DocumentDate.Date >= startDate.Value.Date;

                    if (isMatch == false)
                    {
                        return false;
                    }
                }

                if (endDate != null)
                {
                    isMatch = itemVm.DocumentDate.Date <= endDate.Value.Date;

                    if (isMatch == false)
                    {
                        return false;
                    }
                }

                return isMatch;
            };
        }

        private int DocumentsWithinDays
        {
            get => _documentsWithinDays;
            set
            {
                if (_documentsWithinDays == value)
                {
                    return;
                }

                _documentsWithinDays = value;
                RaisePropertyChanged();
            }
        }

        private DateTime DateThreshold
        {
            get => _dateThreshold;
            set
            {
                if (DateTime.Equals(_dateThreshold, value))
                {
                    return;
                }

                _dateThreshold = value;
                RaisePropertyChanged();
            }
        }

        private bool UseProductBaseUom
        {
            get => _useProductBaseUom;
            set
            {
                if (_useProductBaseUom == value)
                {
                    return;
                }

                _useProductBaseUom = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Read from settings on every access, so a settings change takes effect on the next
        /// catalog load.
        /// </summary>
        private bool IsSerialNumberModeEnabled => Settings.CloudSettings.SettingsStock.EnableSerialNumber;

        public UomSelectionPopupParameter SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value))
                {
                    return;
                }

                _selectedItem = value;
                // The attribute option commands are re-raised so that bindings fetch fresh
                // commands for the new selection.
                RaisePropertyChanged(() => SelectAttributeOptionPopupCommand);
                RaisePropertyChanged(() => SelectAttributeOptionCommand);
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<UomConversionItem> UomConversionItems
        {
            get => _uomConversionItems;
            set
            {
                if (Equals(UomConversionItems, value))
                {
                    return;
                }

                _uomConversionItems = value;
                RaisePropertyChanged(() => SelectAttributeOptionPopupCommand);
                RaisePropertyChanged();
            }
        }

        public ICommand SelectAttributeOptionPopupCommand => new Command<UomSelectionPopupParameter>(item => SelectAttributeOptionPopup(item));

        public ICommand SelectAttributeOptionCommand => new Command<string>(i => SelectAttributeOption(i));

        /// <summary>
        /// Blocks until the initial data is loaded, then subscribes to messages. This way a
        /// user-change message cannot arrive before SelectedUser and CurrentProduct are set.
        /// </summary>
        public override Task Initialize()
        {
            InitializeWithoutEventsAsync().Wait();

            SubscribeToEvents();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets IsBusy but does not clear it. ViewAppearing or the catalog page load clears it once
        /// items arrive, or when no customer is selected.
        /// </summary>
        private async Task InitializeWithoutEventsAsync()
        {
            IsBusy = true;
            CurrencySymbol = Settings.CurrencySymbol;

            DocumentsWithinDays = Settings.CloudSettings.Ordering.SalesReturnDocumentsWithingDays;
            UseProductBaseUom = Settings.CloudSettings.Ordering.SalesReturnUseProductBaseUom;
            // With DocumentsWithinDays of 30, the threshold is midnight 30 days before today, and
            // any document from that day onward passes.
            DateThreshold = DateTime.Today.AddDays(-DocumentsWithinDays);

            // With no parameter, a fixed product id and the "SalesReturn" cart name are used.
            // Otherwise both come from the caller.
            if (InitialParameter == null)
            {
                CurrentProduct = _productRepository.GetProduct(CurrentSupplier, 769355, null);

                CartName = "SalesReturn";
                _title = CurrentProduct.ProductDisplayName;
            }
            else
            {
                CurrentProduct = InitialParameter.Product;
                _title = CurrentProduct.ProductDisplayName;
                CartName = InitialParameter.CartName;
            }

            SelectedUser = SelectedUserItemViewModel.FromWpUser(this, Session?.SelectedCustomer, false, false, CanSwitchUsers);
            // Without a customer there is nothing to query, so an empty list is kept and every
            // item view model still gets a non-null list.
            allInvoiceTypePriceHistoryItems = SelectedUser.User == null ? new List<WpPriceHistoryItem>() : await GetItems();
        }

        //Initialize Source Cache With Observer Pattern For Sales Catalog Page
        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // The badge is refreshed on every appearance, because the cart may have changed on
            // another page. The loading below runs only on the first appearance.
            RunInBackground(() =>
            {
                UpdateCartBadgeQuantity();
            }, false, true);

            if (HasViewAppeared)
            {
                return;
            }

            HasViewAppeared = true;

            // Without a customer, the list stays empty and the busy indicator is cleared, so the
            // page does not show as loading forever.
            if (SelectedUser.User == null)
            {
                Dialog.Alert(AppResource.PleaseSelectACustomer);
                IsBusy = false;
                return;
            }

            // The local rows usually arrive first. The remote rows come later and overwrite local
            // rows with the same Id. Rows that are only local stay in the cache until ReloadAsync
            // clears it.
            IObservable<List<WpPriceHistoryItem>> localObservable = Observable.FromAsync(GetItems);
            IObservable<IList<WpPriceHistoryItem>> remoteObservable = Observable.FromAsync(() => FetchAndCacheItemsAsync());
            IObservable<IList<WpPriceHistoryItem>> fetchItemsObservable = Observable.Merge(localObservable, remoteObservable);

            fetchItemsObservable
                .Catch<IList<WpPriceHistoryItem>, Exception>(ex =>
                {
                    HandleExceptionAsync(ex);
                    return Observable.Empty<List<WpPriceHistoryItem>>();
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .Finally(() => IsBusy = false)
                .Subscribe(items => _sourceCache.AddOrUpdate(items))
                .DisposeWith(Subscriptions);
        }

        //Subscribe To Events
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();

            MessagingCenter.Subscribe<object, WpUser>(this, "SelectedUserChanged",
            (sender, newUser) =>
            {
                // A message naming the customer already shown is ignored, which avoids a needless
                // forced reload.
                if (SelectedUser != null && SelectedUser.User?.Id == newUser.Id)
                {
                    return;
                }

                SelectedUser = SelectedUserItemViewModel.FromWpUser(this, newUser, false, false, CanSwitchUsers);
                // The forced reload replaces the cache, so the previous customer's rows leave the
                // list.
                ReloadCommand.Execute(null);
            });

            MessagingCenter.Subscribe<object>(this, "ShouldCloseViewsAfterPlacingOrder", async (sender) =>
            {
                await Navigation.Close(this);
            });
        }

        //Unsubscribe From Events For Ui Components Only
        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();

            if (!Subscriptions.IsDisposed)
            {
                Subscriptions.Dispose();
            }

            // For unsubscribing within VM
            MessagingCenter.Unsubscribe<object, WpUser>(this, "SelectedUserChanged");
            MessagingCenter.Unsubscribe<object>(this, "ShouldCloseViewsAfterPlacingOrder");

            Subscriptions.Dispose();
        }

        /// <summary>
        /// Reads the locally stored price history for the current customer and product SKU. The
        /// work is synchronous and wrapped in a completed task so it can be merged with the remote
        /// fetch.
        /// </summary>
        private Task<List<WpPriceHistoryItem>> GetItems()
        {
            return Task.FromResult(_orderRepository.GetPriceHistory(CurrentSupplier, SelectedUser.User.DebtorCode, CurrentProduct.Sku)
                .Where(x =>
                       DocumentTypeSlug.ClaimableDocumentTypes.Contains(x.DocumentType.ToLower()) &&
                       x.DocumentDate >= DateThreshold)
                .ToList());
        }

        /// <summary>
        /// Fetches the customer's whole price history from DateTime.MinValue and caches it. Only
        /// then does it narrow the rows to the current SKU, to claimable document types, and to
        /// dates at or after DateThreshold. isForced is passed on to the repository.
        /// </summary>
        private async Task<IList<WpPriceHistoryItem>> FetchAndCacheItemsAsync(bool isForced = false)
        {
            return (await _orderRepository.FetchAndCachePriceHistoryAsync(CurrentSupplier,
                    SelectedUser.User.DebtorCode,
                       startDate: DateTime.MinValue,
                       isForced: isForced))
                        .Where(x =>
                        x.LineItemProductSku == CurrentProduct.Sku &&
                        DocumentTypeSlug.ClaimableDocumentTypes.Contains(x.DocumentType.ToLower()) &&
                        x.DocumentDate >= DateThreshold)
                        .ToList();
        }

        public override async Task ReloadAsync()
        {
            // Reload needs a customer's debtor code, so without a customer it alerts and leaves
            // the list as it is.
            if (SelectedUser.User == null)
            {
                await Dialog.AlertAsync(AppResource.PleaseSelectACustomer);
                return;
            }

            IList<WpPriceHistoryItem> items = await FetchAndCacheItemsAsync(isForced: true);
            // The cache is replaced, so rows of a previously selected customer, or rows the
            // server no longer returns, leave the list.
            allInvoiceTypePriceHistoryItems = items;
            _sourceCache.Edit(cache =>
            {
                cache.Clear();
                cache.AddOrUpdate(items);
            });
        }

        /// <summary>
        /// Builds the three filters read by the constructor's pipeline. The toggle hides rows with
        /// no remaining quantity, the list selection picks the sort order, and the date range
        /// bounds the document date. SequenceNumber gives their order 1 to 3.
        /// </summary>
        private ObservableCollection<BaseFilter> CreateFilters()
        {
            var sortBy = new List<FilterOptionItemViewModel>()
            {
                new FilterOptionItemViewModel(AppResource.Default, "1", true),
                new FilterOptionItemViewModel(AppResource.DateOldesToNewest, "2", true),
                new FilterOptionItemViewModel(AppResource.DateNewestToOldest, "3", true),
            };

            return new ObservableCollection<BaseFilter>()
            {
             new ToggleFilter
             {
                 Name = AppResource.HideZeroRemainingItem,
                 IsAvailable = true,
                 SequenceNumber = 1,
             },
             new ListSelectionFilter
             {
                 Name = AppResource.SortBy,
                 IsAvailable = true,
                 SelectionOptions = sortBy,
                 SequenceNumber = 2,
             },
             new DateRangeFilter
             {
                 Name = AppResource.DateRange,
                 IsAvailable = true,
                 SequenceNumber = 3,
             },
            };
        }

        /// <summary>
        /// Opens the cart view on the same named cart, so the badge and the cart page show the same
        /// lines.
        /// </summary>
        protected void GoToCart()
        {
            RunInForeground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                    await Navigation.Navigate<CartViewModel, CartParameter>(new CartParameter(Mode.DefaultView)
                    {
                        CartName = CartName,
                    }));
            });
        }

        private void AddToCart(SalesReturnDocumentBindingItemViewModel item)
        {
            // Rows that the item view model reports as not addable are ignored without feedback.
            if (!item.CanAddToCart)
            {
                return;
            }

            // The cart line is built and tagged with the customer before the async work starts, so
            // it keeps this selection even if the customer changes meanwhile.
            CartLineItem cartItem = item.ToCartItem();
            cartItem.UserId = SelectedUser.User?.Id;
            int orderId = item.OrderId;
            Supplier supplier = Session.Supplier;

            // Run on the main thread through RunInBackground, which handles a failed fetch (a lost
            // connection is reported to the user). The order is read from the local cache first
            // and fetched only when the cache has no copy.
            async Task openSalesDraftCreationAsync()
            {
                WpOrder order = _orderRepository.GetOrder(supplier, orderId);

                if (order == null)
                {
                    order = await _orderRepository.FetchAndCacheOrderAsync(supplier, orderId);

                    if (order == null)
                    {
                        await Dialog.AlertAsync(AppResource.OrderDoesntExist);
                        return;
                    }
                }

                IList<WpLineItem> lineItems = order.LineItems;
                // The tax class comes from the first line of the order whose ProductId matches the
                // cart line. An empty string is used when no line matches or the line has no tax
                // class, and the rate for that class is then looked up.
                string taxClass = lineItems.FirstOrDefault(lineItem => lineItem.ProductId == cartItem.ProductId)?.TaxClass ?? string.Empty;
                decimal taxRate = _tax.GetTaxRate(taxClass);

                cartItem.TaxClass = taxClass;
                cartItem.TaxRate = taxRate;
                // The row's entered quantity is reset to zero before the line is sent on, and the
                // message carries the line built from the earlier quantity.
                item.Quantity = 0;

                // The prepared line goes out as a message rather than through the cart service;
                // whoever subscribes to this message name decides how it is stored.
                MessagingCenter.Send<object, CartLineItem>(this, "EditSalesReturnCartItemFromSalesReturnDocumentBindingItemViewModel", cartItem);
            }

            RunInBackground(() => Device.InvokeOnMainThreadAsync(openSalesDraftCreationAsync), true, true);
        }

        /// <summary>
        /// Totals the named cart, with prices inclusive of tax when the store says so, turns the
        /// total into badge text, and broadcasts it so the sales catalog page can show the same
        /// count.
        /// </summary>
        protected void UpdateCartBadgeQuantity()
        {
            var useInclusiveTaxes = Settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax;
            decimal cartTotal = _cart.GetCartInformation(CartName, useInclusiveTaxes).TotalLineItem;
            CartBadgeQuantity = _cart.GetCartBadgeItemQuantity(cartTotal);

            MessagingCenter.Send<object, string>(this, "UpdateSalesCatalogPageCartBadgeQuantityUi", CartBadgeQuantity);
        }

        private void ShowOrder(SalesReturnDocumentBindingItemViewModel item)
        {
            // Supplier and order id are copied before the background work starts, so later changes
            // to the session or the row do not affect the lookup.
            Supplier supplier = Session.Supplier;
            int orderId = item.OrderId;

            async Task showOrderAsync()
            {
                // HideLoading runs only after navigation, or the not-found alert, has finished.
                // EnsureSingleNavigationAsync catches an exception inside, so HideLoading runs then too.
                Dialog.ShowLoading();

                // Tries the local cache first and goes to the server only when the order is not
                // cached; a missing order ends in an alert instead of navigation.
                await EnsureSingleNavigationAsync(async () =>
                {
                    WpOrder order = _orderRepository.GetOrder(supplier, orderId);

                    if (order == null)
                    {
                        order = await _orderRepository.FetchAndCacheOrderAsync(supplier, orderId);

                        if (order == null)
                        {
                            await Dialog.AlertAsync(AppResource.OrderDoesntExist);
                            return;
                        }
                    }

                    var parameter = new OrderParameter(order);
                    await Navigation.GoToOrderDetailPageAsync(parameter, true, false);
                });

                Dialog.HideLoading();
            }

            RunInBackground(showOrderAsync, false, false);
        }

        private void ShowFilter()
        {
            CurrentBottomPopup = PopupType.Filters;
            IsPopupVisible = true;
        }

        /// <summary>
        /// Only rows of this page's item type open the unit-of-measure popup. Other items only set
        /// SelectedItem.
        /// </summary>
        private void SelectAttributeOptionPopup(UomSelectionPopupParameter item)
        {
            SelectedItem = item;

            if (item.Item is SalesReturnDocumentBindingItemViewModel)
            {
                // A new collection is filled from the parameter, so later edits to the popup's
                // list do not change the parameter's own list.
                UomConversionItems = new ObservableCollection<UomConversionItem>();
                UomConversionItems.AddRange(SelectedItem.UomConversionItems);

                // The popup is shown only when the row already has a selected option; otherwise
                // nothing is displayed.
                if (!string.IsNullOrEmpty(SelectedItem.SelectedAttributeOption))
                {
                    // Raised explicitly because the setters return early when given the same
                    // object, and the popup must still read the current values.
                    RaisePropertyChanged(() => SelectedItem);
                    RaisePropertyChanged(() => UomConversionItems);
                    CurrentBottomPopup = PopupType.UomConversionRate;
                    IsPopupVisible = true;
                }
            }
        }

        /// <summary>
        /// Closes the popup and writes the chosen option onto the row picked in
        /// SelectAttributeOptionPopup, so SelectedItem must have been set there first.
        /// </summary>
        public void SelectAttributeOption(string attributeOption)
        {
            IsPopupVisible = false;
            (SelectedItem.Item as SalesReturnDocumentBindingItemViewModel).SelectedVisibleAttributeOption = attributeOption;
        }

        private void DismissPopup()
        {
            IsPopupVisible = false;
        }

        /// <summary>
        /// Fills ObservableItemsForCatalogPage without the source cache. It reruns initialization,
        /// refreshes the badge and forces a remote fetch, then keeps only rows that still have
        /// untransferred quantity and, when a customer is selected, belong to that customer.
        /// </summary>
        public void InitializeSourceCacheWithoutObserverPatternForCatalogPage()
        {
            // Cleared at once, so stale rows vanish while the new fetch runs.
            ObservableItemsForCatalogPage.Clear();
            RaisePropertyChanged(() => IsObservableItemsForCatalogPageEmpty);

            async Task fetchItemsAsync()
            {
                await InitializeWithoutEventsAsync();
                UpdateCartBadgeQuantity();

                IList<WpPriceHistoryItem> priceHistory = await FetchAndCacheItemsAsync(isForced: true);
                // items and allInvoiceTypePriceHistoryItems end up as the same list, so the serial
                // number splitting below also changes the list each item view model receives.
                IList<WpPriceHistoryItem> items = allInvoiceTypePriceHistoryItems = priceHistory.Where(x =>
                                                                                                      x.LineItemQuantity != x.LineItemQuantityTransferred &&
                                                                                                      (Session.SelectedCustomer == null || x.DebtorCode == Session.SelectedCustomer.DebtorCode))
                                                                                                     .ToList();

                // A snapshot is taken with ToArray because rows are removed from and added to
                // items inside the loop. The new rows carry one serial each, so they are not split
                // again.
                foreach (var item in items.Where(x => x.SerialNumbers?.Count() > 1).ToArray())
                {
                    // A row with several serial numbers is always removed. With serial mode off,
                    // nothing replaces it, so such rows drop out of the catalog.
                    items.Remove(item);
                    if (IsSerialNumberModeEnabled)
                    {
                        foreach (var sn in item.SerialNumbers)
                        {
                            // A JSON round trip gives each serial its own deep copy of the row, so
                            // changing one copy's serial list does not touch the others.
                            var newItem = JsonConvert.DeserializeObject<WpPriceHistoryItem>(JsonConvert.SerializeObject(item));

                            newItem.SerialNumbers.Clear();

                            // Serials already transferred get no row. For a row with serials A, B
                            // and C where C was transferred, two rows are added: one for A and one
                            // for B.
                            if (!item.TransferredSerialNumbers.Contains(sn))
                            {
                                newItem.SerialNumbers = new List<string> { sn };
                                items.Add(newItem);
                            }
                        }
                    }
                }

                ObservableItemsForCatalogPage = items
                        .Select(x =>
                        {
                            return ConvertToSalesReturnDocumentBindingItemViewModel(x);
                        })
                    .ToObservableCollection();

                // HasViewAppeared is set so that a later ViewAppearing skips the source cache
                // load.
                HasViewAppeared = true;
                IsBusy = false;
            }

            RunInBackground(fetchItemsAsync, false, true);
        }

        /// <summary>
        /// Every item view model gets the current product, the shared row list and the base unit
        /// setting, so it can work out its remaining quantity and units from those.
        /// </summary>
        private SalesReturnDocumentBindingItemViewModel ConvertToSalesReturnDocumentBindingItemViewModel(WpPriceHistoryItem item)
        {
            return new SalesReturnDocumentBindingItemViewModel(CurrentProduct, item, Settings, _productIntegrity, _tax, allInvoiceTypePriceHistoryItems, UseProductBaseUom);
        }
    }
}
