/*
 * Presents a catalog for taking stock counts and orders together. Before loading or reloading, it
 * caches order prompt history through the stock count repository for a resolved branch. It then
 * turns each catalog entry into a count-and-order item view model built from that history, the
 * permission flags and the shared services, or into a category entry. A filter popup narrows Items
 * into FilteredItems by cart membership and branch stock. Selecting a product opens either a
 * product details popup or a price history popup. Adding to the cart clears the row's entered
 * quantities and re-runs the filters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.ProductPriceHistory;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Alvevo.SharedLibrary.Services;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels.Catalogs
{
    /// <summary>
    /// Most behaviour is inherited from the catalog base class; this class changes how items are
    /// built, fetched, filtered and added, and which bottom popup is shown.
    /// </summary>
    public class CountOrderCatalogViewModel : PellaDexCatalogViewModel
    {
        /// <summary>
        /// Option codes for the stock status list. ApplyFilters switches on them, and ShowAllCode
        /// matches no case there, so choosing it leaves the list unfiltered by stock.
        /// </summary>
        private const string ShowAllCode = "ShowAllOption";
        private const string InStockCode = "InStockOption";
        private const string OutOfStockCode = "OutOfStockOption";

        /// <summary>
        /// These display names also act as keys: ApplyFilters finds each filter by comparing its
        /// Name to them, so a name here and the name CreateFilters assigns must always match.
        /// </summary>
        private readonly string _toggleUncountedItemFilterName = "Show uncounted items";
        private readonly string _stockStatusFilterName = "Stock Status";

        private readonly IProductPriceHistoryService _productPriceHistoryService;

        private IStockCountRepository _stockCountRepository;

        /// <summary>
        /// The service properties below are assigned once in the constructor through private
        /// setters. They are mainly handed on to every item view model that ToItemViewModel
        /// creates.
        /// </summary>
        protected IStockCountRepository StockCountRepository
        {
            get => _stockCountRepository;
            private set
            {
                if (Equals(_stockCountRepository, value)) return;
                _stockCountRepository = value;
                RaisePropertyChanged(() => StockCountRepository);
            }
        }

        private ITaxService _tax;
        protected ITaxService Tax
        {
            get => _tax;
            private set
            {
                if (Equals(_tax, value)) return;
                _tax = value;
                RaisePropertyChanged(() => Tax);
            }
        }

        private ICartIntegrityService _cartIntegrity;
        protected ICartIntegrityService CartIntegrity
        {
            get => _cartIntegrity;
            private set
            {
                if (Equals(_cartIntegrity, value)) return;
                _cartIntegrity = value;
                RaisePropertyChanged(() => CartIntegrity);
            }
        }

        private ILineItemPriceExecutor _lineItemPriceExecutor;
        protected ILineItemPriceExecutor LineItemPriceExecutor
        {
            get => _lineItemPriceExecutor;
            private set
            {
                if (Equals(_lineItemPriceExecutor, value)) return;
                _lineItemPriceExecutor = value;
                RaisePropertyChanged(() => LineItemPriceExecutor);
            }
        }

        private IRewardService _rewardService;
        protected IRewardService RewardService
        {
            get => _rewardService;
            private set
            {
                if (Equals(_rewardService, value)) return;
                _rewardService = value;
                RaisePropertyChanged(() => RewardService);
            }
        }

        private ITradeAgreementService _tradeAgreementService;
        protected ITradeAgreementService TradeAgreementService
        {
            get => _tradeAgreementService;
            private set
            {
                if (Equals(_tradeAgreementService, value)) return;
                _tradeAgreementService = value;
                RaisePropertyChanged(() => TradeAgreementService);
            }
        }

        private ITradeAgreementV2Service _tradeAgreementV2Service;

        protected ITradeAgreementV2Service TradeAgreementV2Service
        {
            get => _tradeAgreementV2Service;
            private set
            {
                if (Equals(_tradeAgreementV2Service, value)) return;
                _tradeAgreementV2Service = value;
                RaisePropertyChanged(() => TradeAgreementV2Service);
            }
        }

        private IDatabaseService _databaseService;

        protected IDatabaseService DatabaseService
        {
            get => _databaseService;
            private set
            {
                if (Equals(_databaseService, value)) return;
                _databaseService = value;
                RaisePropertyChanged(() => DatabaseService);
            }
        }

        private bool _canEditPrice;
        private bool _canViewPriceHistory;

        private ObservableCollection<BaseFilter> _filters = new ObservableCollection<BaseFilter>();

        /// <summary>
        /// Passes the shared catalog services to the base class and keeps the count-and-order
        /// services locally. The first bottom popup is set to customer details.
        /// </summary>
        public CountOrderCatalogViewModel(ICooldownService cooldown, ICatalogService catalog,
            IStockCountRepository stockCountRepository,
            ITaxService tax, ICartIntegrityService cartIntegrity,
            ILineItemPriceExecutor lineItemPriceExecutor, IRewardService rewardService, IFeeService shipping, IPersonalizedCatalogService personalizedCatalogService,
            IProductRepository productRepository, IPersonalizedCatalogRepository personalizedCatalogRepository,
            IProductIntegrityService productIntegrity,
            IBranchRepository branchRepository, ITradeAgreementService tradeAgreementService, ICartService cart, IProductManagerService productManager,
            IProductPriceHistoryService productPriceHistoryService,
            ITradeAgreementV2Service tradeAgreementV2Service,
            IDatabaseService databaseService) : base(cooldown, catalog, shipping, personalizedCatalogService, productRepository, personalizedCatalogRepository, productIntegrity, branchRepository, cart, productManager)
        {
            StockCountRepository = stockCountRepository;
            Tax = tax;
            CartIntegrity = cartIntegrity;
            LineItemPriceExecutor = lineItemPriceExecutor;
            RewardService = rewardService;
            TradeAgreementService = tradeAgreementService;
            CurrentBottomPopup = PopupType.CustomerDetails;
            _productPriceHistoryService = productPriceHistoryService;
            TradeAgreementV2Service = tradeAgreementV2Service;
            DatabaseService = databaseService;
        }

        /// <summary>
        /// Always true. It makes FetchAndCacheAsync and ReloadAsync read order prompt history built
        /// from stock count events, and it is the only way OnSelectedUserChanged does any work.
        /// </summary>
        public bool IsCountAndOrderGeneratedFromRepository => true;

        /// <summary>
        /// Reads the point configuration before the base class initializes, because ToItemViewModel
        /// passes it to every item it builds. Filters are rebuilt whenever Items changes, so each
        /// new item set starts with default filter selections.
        /// </summary>
        public override Task Initialize()
        {
            PointConfiguration = Session.CurrentPointConfiguration;
            ViewToggleAvailable = false;
            OnlyVariableProducts = false;
            this.OnChanged(() => Items, () =>
            {
                Filters = CreateFilters();
            });
            return base.Initialize();
        }

        /// <summary>
        /// Works out the branch in three steps: the branch picked through a customer change, then
        /// the cart's source branch, then the initial parameter's branch, with 0 when none is
        /// known. Example: no customer branch, cart branch 0 and initial branch 12 gives 12. The
        /// history is cached before the base fetch so that ConvertToItemViewModels can read it.
        /// </summary>
        protected override async Task<IList<ICatalogItem>> FetchAndCacheAsync(List<WpProduct> currentProducts, bool isForced)
        {
            var branchId = CurrentSelectedCustomerBranchId ?? Cart.GetCartFromBranchId(CartName);
            if (branchId == 0)
            {
                branchId = InitialParameter.Branch?.Id ?? 0;
            }

            if (IsCountAndOrderGeneratedFromRepository)
            {
                await StockCountRepository.FetchAndCacheOrderPromptHistoryAsyncFromStockCountEvents(CurrentSupplier, Session.CurrentUser.Id, branchId, 4);
            }
            else
            {
                await StockCountRepository.FetchAndCacheOrderPromptHistoryAsync(CurrentSupplier, branchId, 4);
            }

            return await base.FetchAndCacheAsync(currentProducts, isForced);
        }

        /// <summary>
        /// Runs in the background. It stops without calling the base class when no customer is
        /// selected or no branch is found for that customer and supplier. The branch id is stored
        /// before the base handler and ReloadAsync run, so that the reload resolves to the new
        /// branch.
        /// </summary>
        protected override void OnSelectedUserChanged(object sender, WpUser newUser)
        {
            RunInBackground(async () =>
            {
                if (IsCountAndOrderGeneratedFromRepository)
                {
                    if (Session.SelectedCustomer == null)
                    {
                        return;
                    }

                    var branchId = BranchRepository.GetBranchBasedOnUserAndAgentCode(CurrentSupplier, Session.SelectedCustomer)?.Id ?? 0;
                    if (branchId == 0)
                    {
                        return;
                    }

                    CurrentSelectedCustomerBranchId = branchId;
                    base.OnSelectedUserChanged(sender, newUser);
                    await ReloadAsync();
                }
            });
        }


        /// <summary>
        /// Editing prices and viewing price history each need their own user right and also
        /// CanViewPrice. Both flags are passed into every item view model.
        /// </summary>
        protected override void SetSettings()
        {
            base.SetSettings();

            CanEditPrice = Session.CurrentUser.Can("edit_prices") && CanViewPrice;
            CanViewPriceHistory = Session.CurrentUser.Can("read_price_histories") && CanViewPrice;
        }

        /// <summary>
        /// When the catalog has to be downloaded explicitly, this clears the busy state, shows the
        /// download popup and fetches nothing. Otherwise it resolves the branch the same way
        /// FetchAndCacheAsync does and forces a refresh of the stock-count-event history before the
        /// base reload.
        /// </summary>
        public override async Task ReloadAsync()
        {
            if (IsCatalogExplicitDownloadRequired)
            {
                IsBusy = false;
                CurrentPopupWindow = PopupTemplate.ProductDownload;
                IsPopupWindowVisible = true;
                return;
            }

            var branchId = CurrentSelectedCustomerBranchId ?? Cart.GetCartFromBranchId(CartName);
            if (branchId == 0)
            {
                branchId = InitialParameter.Branch?.Id ?? 0;
            }

            if (IsCountAndOrderGeneratedFromRepository)
            {
                await StockCountRepository.FetchAndCacheOrderPromptHistoryAsyncFromStockCountEvents(CurrentSupplier, Session.CurrentUser.Id, branchId, 4, isForced: true);
            }
            else
            {
                await StockCountRepository.FetchAndCacheOrderPromptHistoryAsync(CurrentSupplier, branchId, 4);
            }
            await base.ReloadAsync();

        }

        public bool CanEditPrice
        {
            get => _canEditPrice;
            private set
            {
                if (_canEditPrice == value) return;
                _canEditPrice = value;
                RaisePropertyChanged(() => CanEditPrice);
            }
        }

        public bool CanViewPriceHistory
        {
            get => _canViewPriceHistory;
            private set
            {
                if (_canViewPriceHistory == value) return;
                _canViewPriceHistory = value;
                RaisePropertyChanged(() => CanViewPriceHistory);
            }
        }

        /// <summary>
        /// Each read creates a new Command. Raising ApplyFiltersCommand from the Filters setter
        /// therefore gives bindings a new command object.
        /// </summary>
        public ICommand ApplyFiltersCommand => new Command(ApplyFilters);
        public ICommand DismissPopupCommand => new Command(DismissPopup);

        public override ICommand ShowFilterCommand => new Command(ShowFilter);

        private IList<OrderPromptHistoryCatalogItem> _selectedOrderPromptHistoryViewModelToView;

        /// <summary>
        /// Holds the history rows shown by the plain price history popup. ShowPriceHistoryPopup
        /// sets it from the selected item.
        /// </summary>
        public IList<OrderPromptHistoryCatalogItem> SelectedOrderPromptHistoryViewModelToView
        {
            get => _selectedOrderPromptHistoryViewModelToView;
            set
            {
                if (Equals(SelectedOrderPromptHistoryViewModelToView, value)) return;
                _selectedOrderPromptHistoryViewModelToView = value;
                RaisePropertyChanged(() => SelectedOrderPromptHistoryViewModelToView);
            }
        }

        private string _selectedVisibleAttributeOption;

        public string SelectedVisibleAttributeOption
        {
            get => _selectedVisibleAttributeOption;
            set
            {
                if (string.Equals(_selectedVisibleAttributeOption, value, StringComparison.Ordinal)) return;
                _selectedVisibleAttributeOption = value;
                RaisePropertyChanged(() => SelectedVisibleAttributeOption);
            }
        }

        /// <summary>
        /// Other name for FilteredItems, which is what the view shows. The FilteredItems setter
        /// raises a change for both.
        /// </summary>
        public IList<IBoCatalogItemViewModel> DisplayedItems => FilteredItems;

        public ObservableCollection<BaseFilter> Filters
        {
            get => _filters;
            set
            {
                // Replacing the collection also raises ApplyFiltersCommand, so the filter popup
                // rebinds to the new filters and a new command.
                if (Equals(Filters, value)) return;
                _filters = value;
                RaisePropertyChanged(() => ApplyFiltersCommand);
                RaisePropertyChanged(() => Filters);
            }
        }

        private IList<IBoCatalogItemViewModel> _filteredItems = new List<IBoCatalogItemViewModel>();

        public IList<IBoCatalogItemViewModel> FilteredItems
        {
            get => _filteredItems;
            set
            {
                if (Equals(FilteredItems, value)) return;
                _filteredItems = value;
                RaisePropertyChanged(() => DisplayedItems);
                RaisePropertyChanged(() => FilteredItems);
            }
        }

        private UomSelectionPopupParameter _selectedItem;

        /// <summary>
        /// Keeps the unit of measure popup parameter between SelectAttributeOptionPopup, which
        /// opens the popup, and SelectAttributeOption, which reads it once the user picks.
        /// </summary>
        public UomSelectionPopupParameter SelectedItem
        {
            get => _selectedItem;

            set
            {
                if (Equals(_selectedItem, value)) return;
                _selectedItem = value;
                RaisePropertyChanged(() => SelectedItem);
            }
        }

        private WpPointConfiguration _pointConfiguration;

        private WpPointConfiguration PointConfiguration
        {
            get => _pointConfiguration;
            set
            {
                if (Equals(_pointConfiguration, value)) return;
                _pointConfiguration = value;
                RaisePropertyChanged(() => PointConfiguration);
            }
        }

        /// <summary>
        /// Casting null to List&lt;string&gt; picks that constructor overload. The instance is
        /// reused: ShowPriceHistoryPopup refills it each time the product details popup opens.
        /// </summary>
        private SelectedProductItemViewModel _selectedProductItemViewModel = new SelectedProductItemViewModel((List<string>)null);

        public SelectedProductItemViewModel SelectedProductItemViewModel
        {
            get => _selectedProductItemViewModel;

            set
            {
                if (Equals(_selectedProductItemViewModel, value)) return;
                _selectedProductItemViewModel = value;
                RaisePropertyChanged(() => SelectedProductItemViewModel);
            }
        }

        public bool EnableAddToCartPopup => Settings.CloudSettings.SettingsCatalog.EnableAddToCartPopup;

        /// <summary>
        /// Set only after a customer change resolves to a branch. While it is null, branch
        /// resolution falls back to the cart and then to the initial parameter.
        /// </summary>
        private int? _currentSelectedCustomerBranchId;
        public int? CurrentSelectedCustomerBranchId
        {
            get
            {
                return _currentSelectedCustomerBranchId;
            }
            private set
            {
                if (_currentSelectedCustomerBranchId == value)
                {
                    return;
                }
                _currentSelectedCustomerBranchId = value;
                RaisePropertyChanged(() => CurrentSelectedCustomerBranchId);
            }
        }

        /// <summary>
        /// The uncounted-items toggle is added only when Items holds no category entries. The stock
        /// status list always starts on Show all, and the filters are ordered by SequenceNumber, so
        /// the toggle is first when present.
        /// </summary>
        private ObservableCollection<BaseFilter> CreateFilters()
        {
            var newFilters = new ObservableCollection<BaseFilter>();
            if (Items.All(i => i is not CatalogCategoryItemViewModel))
            {
                newFilters.Add(new ToggleFilter
                {
                    Name = _toggleUncountedItemFilterName,
                    IsAvailable = true,
                    SequenceNumber = 1
                });
            }

            var filterOptionItems = new List<FilterOptionItemViewModel> { new FilterOptionItemViewModel(AppResource.ShowAll, ShowAllCode, true), new FilterOptionItemViewModel(AppResource.InStock, InStockCode, false), new FilterOptionItemViewModel(AppResource.OutOfStock, OutOfStockCode) };
            newFilters.Add(new ListSelectionFilter
            {
                Name = _stockStatusFilterName,
                IsAvailable = true,
                SelectionOptions = filterOptionItems,
                SequenceNumber = 2
            });

            newFilters = newFilters.OrderBy(x => x.SequenceNumber).ToObservableCollection();
            return new ObservableCollection<BaseFilter>(newFilters);
        }

        /// <summary>
        /// Each call starts again from the full Items list, not from the previous FilteredItems.
        /// Filters therefore combine from scratch, and clearing a filter restores the items it
        /// removed. The popup is closed afterwards.
        /// </summary>
        private void ApplyFilters()
        {
            var filteredItems = Items;
            Filters.ForEach(filter =>
            {
                if (filter.Name == _toggleUncountedItemFilterName)
                {
                    var toggleFilter = (ToggleFilter)filter;
                    // While checked, each cart line removes the first non-category item whose Id
                    // equals the line's product id. Example: 10 products with 3 of them in the
                    // cart leaves 7. Category entries always stay.
                    if (toggleFilter.IsChecked)
                    {
                        var cartItems = Cart.GetCartItems(CartName);
                        var newList = new List<IBoCatalogItemViewModel>();
                        newList.AddRange(filteredItems);
                        if (cartItems != null && cartItems.Any() && newList.Any())
                        {
                            foreach (var cartItem in cartItems)
                            {
                                var exist = newList.FirstOrDefault(i => i is not CatalogCategoryItemViewModel && i.Id == cartItem.Product.Id);
                                if (exist != null)
                                {
                                    newList.Remove(exist);
                                }
                            }
                        }

                        filteredItems = newList.ToObservableCollection();
                    }
                }

                if (filter.Name == _stockStatusFilterName)
                {
                    // Reads the chosen option code from the stock status filter. Show all matches
                    // neither case below.
                    var selectedValue = ((ListSelectionFilter)Filters.FirstOrDefault(d => d.Name == _stockStatusFilterName))?.SelectedItem.Code;
                    var fromBranchId = CurrentSelectedCustomerBranchId ?? Cart.GetCartFromBranchId(CartName);
                    if (fromBranchId == 0)
                    {
                        fromBranchId = InitialParameter.Branch?.Id ?? 0;
                    }

                    switch (selectedValue)
                    {
                        case InStockCode:
                            // Keeps only product items whose selected variation has an inventory
                            // entry for the branch with stock above 0. Categories and products
                            // without an entry for that branch are dropped. With Out of stock they
                            // are dropped as well, since the null comparison is false.
                            filteredItems = filteredItems.Where(i => !(i is CatalogCategoryItemViewModel) && (!(i is CatalogCategoryItemViewModel) && ((CatalogProductItemViewModel)i).SelectedVariation.Inventory.FirstOrDefault(j => j.BranchId == fromBranchId)?.StockQuantity > 0)).ToObservableCollection();
                            break;
                        case OutOfStockCode:
                            filteredItems = filteredItems.Where(i => !(i is CatalogCategoryItemViewModel) && (!(i is CatalogCategoryItemViewModel) && ((CatalogProductItemViewModel)i).SelectedVariation.Inventory.FirstOrDefault(j => j.BranchId == fromBranchId)?.StockQuantity <= 0)).ToObservableCollection();
                            break;
                    }
                }
            });

            FilteredItems = filteredItems;
            DismissPopup();
            RaisePropertyChanged(() => DisplayedItems);
        }

        /// <summary>
        /// Does nothing while a popup is already open. EnsureOneButtonPressed and RunInForeground
        /// wrap the work so that repeated taps are handled and the popup state changes on the UI
        /// thread. The cast expects a count-and-order item; SelectItem sends only non-category
        /// items here.
        /// </summary>
        private void ShowPriceHistoryPopup(IBoCatalogItemViewModel item)
        {
            if (IsPopupVisible)
            {
                return;
            }

            EnsureOneButtonPressed(() =>
            {
                RunInForeground(() =>
                {
                    var itemView = (CatalogCountOrderItemViewModel)item;
                    SelectedOrderPromptHistoryViewModelToView = itemView.OrderPromptHistoryCatalogItems;
                    SelectedVisibleAttributeOption = itemView.SelectedVisibleAttributeOption;
                    if (EnableAddToCartPopup)
                    {
                        SelectedProductItemViewModel.CatalogAddToCartCommand = AddToCartCommand;
                        // The reused history list is cleared first so rows from a previously
                        // opened product do not remain.
                        SelectedProductItemViewModel.SelectedOrderPromptHistoryViewModelToView.Clear();
                        SelectedProductItemViewModel.SelectedOrderPromptHistoryViewModelToView.AddRange(itemView.OrderPromptHistoryCatalogItems);
                        ProductIntegrity.InitializeSelectedProductItemViewModel(SelectedProductItemViewModel, itemView.Product, item, itemView.UomConversionItems);
                        CurrentBottomPopup = PopupType.ProductDetails;
                        IsPopupVisible = true;
                    }
                    else
                    {
                        CurrentBottomPopup = PopupType.PriceHistory;
                        IsPopupVisible = true;
                    }
                });
            });
        }

        private void DismissPopup()
        {
            IsPopupVisible = false;
        }


        private void ShowFilter()
        {
            CurrentBottomPopup = PopupType.Filters;
            IsPopupVisible = true;
        }


        /// <summary>
        /// A visible popup absorbs the back action: it is closed and the back press counts as
        /// handled.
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

        /// <summary>
        /// When called from the popup, the row's quantity, stock count and free quantity are set to
        /// 0. The cart then receives the popup's SelectedProductItemViewModel, and the filters are
        /// re-run.
        /// </summary>
        protected override void AddToCart(IBoCatalogItemViewModel item)
        {
            if (IsPopupVisible)
            {
                if (item is CatalogCountOrderItemViewModel popUpOrderItem)
                {
                    popUpOrderItem.Quantity = 0;
                    popUpOrderItem.StockCountQuantity = 0;
                    popUpOrderItem.FocQuantity = 0;
                }

                Cart.AddToCart(item, CartName, SelectedProductItemViewModel, this);
                ApplyFilters();
                return;
            }

            // Inline adds run in the background and do nothing unless Quantity is above 0.
            RunInBackground(() =>
            {
                var orderItem = (CatalogCountOrderItemViewModel)item;
                if (orderItem.Quantity > 0)
                {
                    // The cart item is built before the quantities are zeroed, so it carries the
                    // values the user entered.
                    var catalogProduct = orderItem.ToCartItem();
                    orderItem.Quantity = 0;

                    // The stock count is kept when the screen pre-fills stock counts; otherwise it
                    // is cleared together with the order quantity.
                    if (!InitialParameter.PrepopulateStockCountQuantity)
                    {
                        orderItem.StockCountQuantity = 0;
                    }

                    if (orderItem.FocQuantity > 0)
                    {
                        orderItem.FocQuantity = 0;
                    }

                    // For composite products, price history is recorded for both the normal and
                    // the free components before the cart is updated.
                    if (orderItem.Product.IsComposite)
                    {
                        var components = new List<CompositeComponentItemViewModel>(orderItem.CompositeComponentItems);
                        components.AddRange(new List<CompositeComponentItemViewModel>(orderItem.FreeCompositeComponentItems));
                        _productPriceHistoryService.AddProductPriceHistory(components);
                    }

                    Cart.AddToCart(catalogProduct, CartName);
                    UpdateDisplayCartInformation();
                    // Re-filtering after the add means a checked uncounted-items toggle now hides
                    // the product just added. Order quantities and the added-to-cart state are
                    // recalculated afterwards.
                    ApplyFilters();
                    orderItem.CalculateQuantityToOrderBasedOnTradeAgreement();
                    orderItem.UpdateAddedToCartQuantity();
                }
            }, false, true);
        }

        protected override void SelectItem(IBoCatalogItemViewModel item)
        {
            /// Do not check for if IsPopupVisible here
            RunInBackground(() =>
            {
                // Category entries open the sub-category. Other items go to the popup, which
                // checks on its own whether a popup is already visible.
                if (item is CatalogCategoryItemViewModel)
                {
                    PushCategoryAndLoad(item.Id, item.DisplayName);
                }
                else
                {
                    ShowPriceHistoryPopup(item);
                }
            });
        }

        /// <summary>
        /// Resolves the branch in the usual order and reads its order prompt history once, sharing
        /// it among all items. Entries that ToItemViewModel rejects, returning null, are left out.
        /// </summary>
        protected override IList<IBoCatalogItemViewModel> ConvertToItemViewModels(IEnumerable<ICatalogItem> catalogItems, WpUser selectedUser)
        {
            var branchId = CurrentSelectedCustomerBranchId ?? Cart.GetCartFromBranchId(CartName);
            if (branchId == 0)
            {
                branchId = InitialParameter.Branch?.Id ?? 0;
            }

            var orderPromptHistories = StockCountRepository.GetOrderPromptHistory(CurrentSupplier, branchId);

            var viewModels = new List<IBoCatalogItemViewModel>();
            foreach (var catalogItem in catalogItems)
            {
                var itemViewModel = ToItemViewModel(catalogItem, branchId, selectedUser, orderPromptHistories);
                if (itemViewModel != null)
                {
                    viewModels.Add(itemViewModel);
                }
            }

            return viewModels;
        }

        protected IBoCatalogItemViewModel ToItemViewModel(ICatalogItem catalogItem, int branchId, WpUser selectedUser, IList<WpOrderPromptHistory> orderPromptHistories)
        {
            if (catalogItem is WpProduct wpProduct)
            {
                // Bundle and composite products that fail the count-and-order validity check are
                // rejected here, so they never appear in the list.
                if (wpProduct.IsBundleOrComposite && !ProductIntegrityService.IsValidCompositeOrBundleProductForTakeCountTakeOrder(wpProduct))
                {
                    return null;
                }

                var prepopulateStockCountQty = InitialParameter.PrepopulateStockCountQuantity;
                return new CatalogCountOrderItemViewModel(wpProduct, branchId, selectedUser, CanEditPrice, CanViewPriceHistory, prepopulateStockCountQty, Session.CurrentUser.Can("create_stock_counts_and_sales_orders_with_minimum_stock_holding"), orderPromptHistories, Tax, LineItemPriceExecutor, RewardService, Settings, TradeAgreementService, ProductIntegrity, ProductManager, CartIntegrity, Cart, Session, DatabaseService, CartName, PointConfiguration, "",
                    TradeAgreementV2Service, _productPriceHistoryService);
            }

            // Any catalog entry that is not a WpProduct is treated as a category.
            return new CatalogCategoryItemViewModel(catalogItem as WpCategory);
        }

        /// <summary>
        /// When items are rebuilt, only the stock count and its unit of measure carry over from the
        /// old item, and only when both items are count-and-order items.
        /// </summary>
        protected override void PopulateItemWithPreviousValue(IBoCatalogItemViewModel oldItem, IBoCatalogItemViewModel newItem)
        {
            if (oldItem is CatalogCountOrderItemViewModel oldOrderItem && newItem is CatalogCountOrderItemViewModel newOrderItem)
            {
                newOrderItem.StockCountQuantity = oldOrderItem.StockCountQuantity;
                newOrderItem.StockCountSelectedVisibleAttributeOption = oldOrderItem.StockCountSelectedVisibleAttributeOption;
            }
        }

        /// <summary>
        /// Both load paths re-run the filters so FilteredItems matches the freshly loaded Items
        /// instead of the previous set.
        /// </summary>
        public override void SecondLoad(int categoryId, IList<ICatalogItem> fetchedProducts = null)
        {
            base.SecondLoad(categoryId, fetchedProducts);
            ApplyFilters();
        }

        public override void FirstLoad()
        {
            base.FirstLoad();
            ApplyFilters();
        }

        /// <summary>
        /// Only when the add-to-cart popup is enabled: a search result naming a product selects the
        /// first loaded product item with that id, which opens its details popup. Nothing happens
        /// when the id is null, Items is empty or there is no match.
        /// </summary>
        protected override void PostSearch(CatalogSearchFromDbResult resultFromDb)
        {
            if (!EnableAddToCartPopup)
            {
                return;
            }

            if (resultFromDb.ProductId != null && !Items.IsNullOrEmpty())
            {
                foreach (var i in Items)
                {
                    if (i is CatalogProductItemViewModel p)
                    {
                        if (p.Id == resultFromDb.ProductId)
                        {
                            SelectItemCommand.Execute(i);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The busy state is cleared once the base class has handled the result.
        /// </summary>
        protected override void SearchResultAdditionalLogic(CatalogSearchResult searchResult)
        {
            base.SearchResultAdditionalLogic(searchResult);
            IsBusy = false;
        }

        /// <summary>
        /// Marks searches from this screen as count-and-order mode.
        /// </summary>
        protected override CatalogSearchParameter GetSearchParameter(bool startBarcodeScanning = false)
        {
            var searchParameter = base.GetSearchParameter(startBarcodeScanning);
            searchParameter.ViewModelMode = Mode.CountOrder;
            return searchParameter;
        }

        /// <summary>
        /// The parameter is always stored, but the conversion popup opens only for count-and-order
        /// items that already have a selected attribute option. The extra change notification
        /// refreshes bindings even when the same instance was stored again, because the setter
        /// ignores equal values.
        /// </summary>
        protected override void SelectAttributeOptionPopup(UomSelectionPopupParameter item)
        {
            SelectedItem = item;
            if (item.Item is CatalogCountOrderItemViewModel && !string.IsNullOrEmpty(SelectedItem.SelectedAttributeOption))
            {
                RaisePropertyChanged(() => SelectedItem);
                CurrentBottomPopup = PopupType.UomConversionRate;
                IsPopupVisible = true;
            }
        }

        /// <summary>
        /// Closes the popup and applies the choice to the item stored by
        /// SelectAttributeOptionPopup. A secondary selection changes the stock count unit of
        /// measure; otherwise the order unit of measure changes.
        /// </summary>
        protected override void SelectAttributeOption(string attributeOption)
        {
            IsPopupVisible = false;
            if (SelectedItem.Item is CatalogCountOrderItemViewModel itemView)
            {
                if (SelectedItem.IsSecondaryUomSelection)
                {
                    itemView.StockCountSelectedVisibleAttributeOption = attributeOption;
                }
                else
                {
                    itemView.SelectedVisibleAttributeOption = attributeOption;
                }
            }
        }

        /// <summary>
        /// When the base update throws, the exception is printed for debugging and the list as it
        /// stood is returned: empty if the base call failed, otherwise the base result.
        /// </summary>
        protected override List<ICatalogItem> UpdateProductItems(int categoryId, IList<ICatalogItem> fetchedItems = null)
        {
            var validCatalogItem = new List<ICatalogItem>();
            try
            {
                validCatalogItem = base.UpdateProductItems(categoryId, fetchedItems) ?? new List<ICatalogItem>();
                validCatalogItem = validCatalogItem.Where(i =>
                {
                    ProductIntegrityService.IsValidCompositeOrBundleProductForTakeCountTakeOrder(i);
                    return true;
                }).ToList();
                return validCatalogItem;
            }
            catch (Exception ex)
            {
                PrintingService.PrintDebugInfo(ex);
                return validCatalogItem;
            }
        }

        /// <summary>
        /// Only count-and-order items are refreshed; category entries are skipped.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // We need to update the add to cart toast
            foreach (var i in Items)
            {
                if (i is CatalogCountOrderItemViewModel c)
                {
                    c.UpdateAddedToCartQuantity();
                }
            }
        }
    }
}
