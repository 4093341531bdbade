/*
 * Abstract view model behind the catalog pages. It builds the list of category and product item
 * view models for one category, or for the top level, and keeps that list in step with the
 * selected customer, the search text, the branch locations, the shipping method and the display
 * mode. Initialize queues the first fetches and the first list build. Almost every later change
 * ends in UpdateItems, which reads cached repository data (or a Lucene index when full-text search
 * is on) and swaps Items for a new collection. Location choices and the shipping method are
 * written to the cart named by CartName and then read back into the selector and progress
 * properties. Child pages inherit the location state through GetCatalogParameter, and
 * MessagingCenter messages tie the page to customer changes, cart additions and close requests.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Comparers;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks.Results;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Force.DeepCloner;
using Humanizer;
using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// The generic arguments make CatalogParameter the type read as InitialParameter throughout,
    /// and a nullable int the result type. Subclasses must supply SelectItem and can override the
    /// cart, navigation, list-building and fetch hooks marked virtual below.
    /// </summary>
    public abstract class BaseCatalogViewModel : BasePriceViewModelWithResult<CatalogParameter, int?>
    {
        /// <summary>
        /// Category id of the catalog's top level. IsTopMostLevelCatalogPage compares
        /// InitialParameter.CategoryId against it. Outside the rewards catalog, a global-mode
        /// search uses it as the category scope.
        /// </summary>
        protected const int TopMostCategoryId = 0;

        public const double DelayMilliseconds = 1;
        public const double Delay500Milliseconds = 500;

        #region Fields

        /// <summary>
        /// Backing fields for the constructor-supplied services. Each one is assigned once, through
        /// its protected property below, when the view model is built.
        /// </summary>
        IPersonalizedCatalogRepository _personalizedCatalogRepository;
        IProductRepository _productRepository;
        IProductIntegrityService _productIntegrity;
        ICartService _cart;
        IBarcodeScannerService _barcodeScanner;
        IExternalBarcodeScannerSubscriber _externalBarcodeScannerSubscriber;
        ILineItemPriceExecutor _lineItemPriceExecutor;
        IBranchRepository _branchRepository;
        ICartIntegrityService _cartIntegrity;
        IStockCountRepository _stockCountRepository;
        ITaxService _tax;
        IFeeService _shipping;
        ILoyaltyPointRepository _loyaltyPointRepository;
        IRewardService _rewardService;
        IPersonalizedCatalogService _personalizedCatalogService;
        ITradeAgreementService _tradeAgreement;
        ILuceneSearchService _luceneService;
        ICameraService _camera;
        IProductManagerService _productManager;
        ITradeAgreementV2Service _tradeAgreementV2;

        bool _isBusy;
        /// <summary>
        /// Starts as an empty collection, so the first UpdateItems has a current list to clone
        /// before it carries over previous quantities.
        /// </summary>
        ObservableCollection<ICatalogItemViewModel> _items = new ObservableCollection<ICatalogItemViewModel>();
        PopupType _currentPopup;
        bool _isLocationVisible;
        /// <summary>
        /// Initial label only. SetDefaultSearchMode replaces it during Initialize to match the page
        /// level.
        /// </summary>
        string _searchModeDisplay = AppResource.Global;
        string _cartTotal;
        string _cartLineItemQuantity;
        string _currencySymbol;
        bool _canEditPrice;
        bool _isSearchVisible;
        string _searchText;
        bool _isGalleryView;
        decimal _totalLoyaltyPoint;
        bool _canViewPriceHistory;
        SearchMode _searchMode;
        IList<ProductLicenseTypeModel> _availableProductLicenses = new List<ProductLicenseTypeModel>();
        bool _isSearching;
        bool _hasUserSearched;
        /// <summary>
        /// Whether the user may open the from-location picker. UpdateFromLocationSelector sets it
        /// from the edit_locations permission, or it is copied from SharedMeta on child pages.
        /// </summary>
        bool _canSelectFromLocation; //can select from location
        /// <summary>
        /// Branch ids are mirrored from the cart by UpdateFromLocationSelector and
        /// UpdateToLocationSelector, or copied from SharedMeta on child pages. GetBranchId chooses
        /// between the two when item view models are built.
        /// </summary>
        int? _fromBranchId;
        string _fromLocationName;
        bool _isFromLocationVisible;
        bool _canSelectToLocation;
        bool _isToLocationVisible;
        int? _toBranchId;
        string _toLocationName;

        /// <summary>
        /// The shipping method shown on the page. UpdateShippingMethodProgressUi overwrites it with
        /// the method stored in the cart.
        /// </summary>
        ShippingMethodOption _selectedShippingMethodOption;

        bool _isProgressVisible;

        string _progressDescriptionText;

        decimal _progressPercentage;

        CartProgressStatus _progressStatus;

        bool _shouldShowShippingProgressBar;

        UomSelectionPopupParameter _selectedItem;
        /// <summary>
        /// Holds the hits of the last Lucene search. UpdateItems uses them to split hits into
        /// categories and products, and the background fetch uses them to find product hits that
        /// are not in the local store.
        /// </summary>
        List<LuceneSearchResult> _luceneSearchResults = new List<LuceneSearchResult>();
        private WpPointConfiguration _pointConfiguration;
        /// <summary>
        /// Re-entry guard for SelectFromLocationAsync, so a second tap while its action sheet is
        /// open is ignored.
        /// </summary>
        private bool _isActionButtonPressed;

        #endregion

        #region V/Ms

        protected IPersonalizedCatalogRepository PersonalizedCatalogRepository
        {
            get => _personalizedCatalogRepository;
            private set
            {
                if (Equals(_personalizedCatalogRepository, value)) return;
                _personalizedCatalogRepository = value;
                RaisePropertyChanged(() => PersonalizedCatalogRepository);
            }
        }

        /// <summary>
        /// Besides its own notification, this setter re-announces the search and view command
        /// properties. Each command getter builds a new Command, so a binding that re-reads the
        /// property gets a fresh instance whose CanExecute predicate is evaluated again. Several
        /// later setters follow the same pattern.
        /// </summary>
        protected IProductRepository ProductRepository
        {
            get => _productRepository;
            private set
            {
                if (Equals(_productRepository, value)) return;
                _productRepository = value;
                RaisePropertyChanged(() => ToggleSearchCommand);
                RaisePropertyChanged(() => ToggleSearchModeCommand);
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => SwitchViewCommand);
                RaisePropertyChanged(() => ProductRepository);
            }
        }

        protected IProductIntegrityService ProductIntegrity
        {
            get => _productIntegrity;
            private set
            {
                if (Equals(_productIntegrity, value)) return;
                _productIntegrity = value;
                RaisePropertyChanged(() => ProductIntegrity);
            }
        }

        /// <summary>
        /// The setter also re-announces ShippingLines and InsuranceLines, because both are read
        /// from this cart service on every access.
        /// </summary>
        protected ICartService Cart
        {
            get => _cart;
            private set
            {
                if (Equals(_cart, value)) return;
                _cart = value;
                RaisePropertyChanged(() => ToggleSearchCommand);
                RaisePropertyChanged(() => ToggleSearchModeCommand);
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => SwitchViewCommand);
                RaisePropertyChanged(() => SelectShippingMethodOptionCommand);
                RaisePropertyChanged(() => ShippingLines);
                RaisePropertyChanged(() => InsuranceLines);
                RaisePropertyChanged(() => Cart);
            }
        }

        protected IBarcodeScannerService BarcodeScanner
        {
            get => _barcodeScanner;
            private set
            {
                if (Equals(_barcodeScanner, value)) return;
                _barcodeScanner = value;
                RaisePropertyChanged(() => BarcodeScanner);
            }
        }

        protected IExternalBarcodeScannerSubscriber ExternalBarcodeScannerSubscriber
        {
            get => _externalBarcodeScannerSubscriber;
            private set
            {
                if (Equals(_externalBarcodeScannerSubscriber, value))
                    return;
                _externalBarcodeScannerSubscriber = value;
                RaisePropertyChanged(() => ExternalBarcodeScannerSubscriber);
            }
        }

        protected ILineItemPriceExecutor LineItemPriceExecutor
        {
            get => _lineItemPriceExecutor;
            private set
            {
                if (Equals(_lineItemPriceExecutor, value))
                    return;
                _lineItemPriceExecutor = value;
                RaisePropertyChanged(() => LineItemPriceExecutor);
            }
        }

        protected IBranchRepository BranchRepository
        {
            get => _branchRepository;
            private set
            {
                if (Equals(_branchRepository, value))
                    return;
                _branchRepository = value;
                RaisePropertyChanged(() => BranchRepository);
            }
        }

        protected ICartIntegrityService CartIntegrity
        {
            get => _cartIntegrity;
            private set
            {
                if (Equals(_cartIntegrity, value))
                    return;
                _cartIntegrity = value;
                RaisePropertyChanged(() => CartIntegrity);
            }
        }

        protected IStockCountRepository StockCountRepository
        {
            get => _stockCountRepository;
            private set
            {
                if (Equals(_stockCountRepository, value))
                    return;
                _stockCountRepository = value;
                RaisePropertyChanged(() => StockCountRepository);
            }
        }

        protected ITaxService Tax
        {
            get => _tax;
            private set
            {
                if (Equals(_tax, value))
                    return;
                _tax = value;
                RaisePropertyChanged(() => Tax);
            }
        }

        /// <summary>
        /// Re-announces SelectShippingMethodOptionCommand because that command's action sheet asks
        /// this service whether pickup is allowed.
        /// </summary>
        protected IFeeService Shipping
        {
            get => _shipping;
            private set
            {
                if (Equals(_shipping, value))
                    return;

                _shipping = value;

                RaisePropertyChanged(() => SelectShippingMethodOptionCommand);
                RaisePropertyChanged(() => Shipping);
            }
        }

        protected ILoyaltyPointRepository LoyaltyPointRepository
        {
            get => _loyaltyPointRepository;
            private set
            {
                if (Equals(_loyaltyPointRepository, value))
                    return;
                _loyaltyPointRepository = value;
                RaisePropertyChanged(() => LoyaltyPointRepository);
            }
        }

        protected IRewardService RewardService
        {
            get => _rewardService;
            private set
            {
                if (Equals(_rewardService, value))
                    return;
                _rewardService = value;
                RaisePropertyChanged(() => RewardService);
            }
        }

        protected IPersonalizedCatalogService PersonalizedCatalogService
        {
            get => _personalizedCatalogService;
            private set
            {
                if (Equals(_personalizedCatalogService, value))
                    return;
                _personalizedCatalogService = value;
                RaisePropertyChanged(() => PersonalizedCatalogService);
            }
        }

        protected ITradeAgreementService TradeAgreement
        {
            get => _tradeAgreement;
            private set
            {
                if (Equals(_tradeAgreement, value))
                    return;
                _tradeAgreement = value;
                RaisePropertyChanged(() => TradeAgreement);
            }
        }

        protected ILuceneSearchService LuceneService
        {
            get => _luceneService;
            private set
            {
                if (Equals(_luceneService, value))
                    return;
                _luceneService = value;
                RaisePropertyChanged(() => ToggleSearchCommand);
                RaisePropertyChanged(() => ToggleSearchModeCommand);
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => SwitchViewCommand);
                RaisePropertyChanged(() => LuceneService);
            }
        }

        protected ICameraService Camera
        {
            get => _camera;
            private set
            {
                if (Equals(_camera, value)) return;
                _camera = value;
                RaisePropertyChanged(() => Camera);
            }
        }

        protected IProductManagerService ProductManager
        {
            get => _productManager;
            private set
            {
                if (Equals(_productManager, value))
                    return;
                _productManager = value;
                RaisePropertyChanged(() => ProductManager);
            }
        }

        /// <summary>
        /// Unlike the other services, this one is not a constructor parameter. The constructor
        /// resolves it from the MvvmCross container.
        /// </summary>
        protected IFetchService FetchService { get; }
        
        protected ITradeAgreementV2Service TradeAgreementV2
        {
            get => _tradeAgreementV2;
            private set
            {
                if (Equals(_tradeAgreementV2, value)) 
                    return;
                _tradeAgreementV2 = value;
                RaisePropertyChanged(() => TradeAgreementV2);
            }
        }

        #endregion

        /// <summary>
        /// Assigns each service through its property setter, so each assignment also fires that
        /// setter's change notifications. FetchService is the only dependency resolved from
        /// Mvx.IoCProvider, so IFetchService has to be registered in the container before any
        /// catalog view model is created.
        /// </summary>
        public BaseCatalogViewModel(IPersonalizedCatalogRepository personalizedCatalogRepository, IProductRepository productRepository,
            IProductIntegrityService productIntegrity, ICartService cart, IBarcodeScannerService barcodeScanner,
            IExternalBarcodeScannerSubscriber externalBarcodeScannerSubscriber, ILineItemPriceExecutor lineItemPriceExecutor,
            IBranchRepository branchRepository, ICartIntegrityService cartIntegrity, IStockCountRepository stockCountRepository,
            ITaxService tax, IFeeService shipping, ILoyaltyPointRepository loyaltyPointRepository, IRewardService rewardService,
            IPersonalizedCatalogService personalizedCatalogService, ITradeAgreementService tradeAgreement, ILuceneSearchService lucene,
            ICameraService camera, IProductManagerService productManager, ITradeAgreementV2Service tradeAgreementV2)
        {
            PersonalizedCatalogRepository = personalizedCatalogRepository;
            ProductRepository = productRepository;
            ProductIntegrity = productIntegrity;
            Cart = cart;
            BarcodeScanner = barcodeScanner;
            ExternalBarcodeScannerSubscriber = externalBarcodeScannerSubscriber;
            LineItemPriceExecutor = lineItemPriceExecutor;
            BranchRepository = branchRepository;
            CartIntegrity = cartIntegrity;
            StockCountRepository = stockCountRepository;
            Tax = tax;
            Shipping = shipping;
            LoyaltyPointRepository = loyaltyPointRepository;
            RewardService = rewardService;
            PersonalizedCatalogService = personalizedCatalogService;
            TradeAgreement = tradeAgreement;
            LuceneService = lucene;
            Camera = camera;
            ProductManager = productManager;
            FetchService = Mvx.IoCProvider.Resolve<IFetchService>();
            TradeAgreementV2 = tradeAgreementV2;
        }

        #region Properties

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                    return;
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        /// <summary>
        /// Picks which bottom popup content is shown. SelectAttributeOptionPopup sets it to the
        /// unit-of-measure popup before it makes the popup visible.
        /// </summary>
        public PopupType CurrentBottomPopup
        {
            get => _currentPopup;
            set
            {
                if (_currentPopup == value)
                    return;
                _currentPopup = value;
                RaisePropertyChanged(() => CurrentBottomPopup);
            }
        }

        /// <summary>
        /// Mirrors Session.IsLocationVisible. UpdateIsLocationVisible and ToggleLocation are the
        /// only places in this class that write it.
        /// </summary>
        public bool IsLocationVisible
        {
            get => _isLocationVisible;
            set
            {
                if (_isLocationVisible == value)
                    return;
                _isLocationVisible = value;
                RaisePropertyChanged(() => IsLocationVisible);
            }
        }

        /// <summary>
        /// The top-level page shows the generic catalog title. Any other page shows the category
        /// name passed in by the page that opened it.
        /// </summary>
        public override string Title
        {
            get
            {
                if (IsTopMostLevelCatalogPage) return AppResource.Catalog;
                return InitialParameter.CategoryName;
            }
        }

        /// <summary>
        /// Null-conditional reads make these mode checks false, rather than a crash, when no
        /// parameter has been set.
        /// </summary>
        public bool IsSelectionMode => InitialParameter?.Mode == CatalogMode.Selection;
        public bool IsStockOperation => InitialParameter.IsStockOperation;

        public bool IsRedeemMode => InitialParameter?.Mode == CatalogMode.RewardsCatalog;

        /// <summary>
        /// Every cart operation on this page uses this name. When the parameter gives none, the
        /// default cart name is used.
        /// </summary>
        public string CartName => InitialParameter?.CartName ?? "MainCart";

        /// <summary>
        /// Virtual so subclasses can change how cart figures are shown. The ordinal comparison
        /// means only a real text change raises a notification.
        /// </summary>
        public virtual string DisplayCartTotal
        {
            get => _cartTotal;
            set
            {
                if (string.Equals(_cartTotal, value, StringComparison.Ordinal))
                    return;

                _cartTotal = value;
                RaisePropertyChanged(() => DisplayCartTotal);
            }
        }

        public virtual string DisplayCartLineItemQuantity
        {
            get => _cartLineItemQuantity;
            set
            {
                if (string.Equals(_cartLineItemQuantity, value, StringComparison.Ordinal))
                    return;

                _cartLineItemQuantity = value;
                RaisePropertyChanged(() => DisplayCartLineItemQuantity);
            }
        }

        public string CurrencySymbol
        {
            get => _currencySymbol;
            set
            {
                if (string.Equals(_currencySymbol, value, StringComparison.Ordinal))
                    return;

                _currencySymbol = value;
                RaisePropertyChanged(() => CurrencySymbol);
            }
        }

        /// <summary>
        /// Evaluated on every read, so it follows the current user's select_batches permission
        /// without any cached copy.
        /// </summary>
        public bool CanSelectBatches => Session.CurrentUser.Can("select_batches");

        /// <summary>
        /// Private setter. SetSettings fills it once from the edit_prices permission combined with
        /// CanViewPrice, and ToItemViewModel passes it to each item.
        /// </summary>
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

        /// <summary>
        /// Computed from the stored display mode, so nothing notifies bindings when it changes.
        /// SwitchView raises the notification itself after it flips the mode.
        /// </summary>
        public bool IsGalleryView => Settings.CatalogDisplayMode == CatalogDisplayMode.GalleryView;

        /// <summary>
        /// The list is replaced as a whole rather than edited in place. The Equals check compares
        /// the collection references, so assigning a new collection with the same contents still
        /// notifies.
        /// </summary>
        public ObservableCollection<ICatalogItemViewModel> Items
        {
            get => _items;
            set
            {
                if (Equals(Items, value))
                    return;
                _items = value;
                RaisePropertyChanged(() => ToggleSearchCommand);
                RaisePropertyChanged(() => ToggleSearchModeCommand);
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => SwitchViewCommand);
                RaisePropertyChanged(() => Items);
            }
        }

        /// <summary>
        /// Category id -2 is what this class treats as the frequently purchased products page, and
        /// -1 (or the category name "Must Sell") as the must-sell page.
        /// </summary>
        public bool IsTopMostLevelCatalogPage => InitialParameter.CategoryId == TopMostCategoryId;

        public bool IsFrequentlyPurchasedProductPage => InitialParameter.CategoryId == -2;

        public bool IsMustSellPage => InitialParameter.CategoryId == -1 || InitialParameter.CategoryName == "Must Sell";

        public bool IsSearchVisible
        {
            get => _isSearchVisible;
            set
            {
                if (_isSearchVisible == value)
                    return;
                _isSearchVisible = value;
                RaisePropertyChanged(() => ToggleSearchCommand);
                RaisePropertyChanged(() => ToggleSearchModeCommand);
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => SwitchViewCommand);
                RaisePropertyChanged(() => IsSearchVisible);
            }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                    return;

                _searchText = value;
                RaisePropertyChanged(() => ToggleSearchCommand);
                RaisePropertyChanged(() => ToggleSearchModeCommand);
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => SwitchViewCommand);
                RaisePropertyChanged(() => SearchText);
            }
        }

        /// <summary>
        /// Only filled in the rewards catalog, from the selected customer's point history, by
        /// UpdateCustomerRewardPointsAsync.
        /// </summary>
        public decimal TotalLoyaltyPoint
        {
            get => _totalLoyaltyPoint;
            set
            {
                if (decimal.Equals(_totalLoyaltyPoint, value)) 
                    return;
                _totalLoyaltyPoint = value;
                RaisePropertyChanged(() => TotalLoyaltyPoint);
            }
        }
        
        /// <summary>
        /// The user picker is hidden in direct or white-label configurations and while the catalog
        /// is used for selection.
        /// </summary>
        public bool IsSelectUserVisible => !AppConfiguration.IsDirectOrWhiteLabel && !IsSelectionMode;

        /// <summary>
        /// This cloud setting alone does not switch UpdateItems to Lucene results. That also needs
        /// the index to hold at least one document.
        /// </summary>
        public bool IsFullTextSearch => Settings.CloudSettings.SettingsCatalog.EnableFullTextSearch;

        public bool CanViewPriceHistory
        {
            get => _canViewPriceHistory;
            private set
            {
                if (_canViewPriceHistory == value)
                    return;
                _canViewPriceHistory = value;
                RaisePropertyChanged(() => CanViewPriceHistory);
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each read builds a new Command around the abstract SelectItem, so what a tap does is
        /// entirely up to the subclass.
        /// </summary>
        public ICommand SelectItemCommand
        {
            get
            {
                return new Command<ICatalogItemViewModel>(item => SelectItem(item));
            }
        }

        protected abstract void SelectItem(ICatalogItemViewModel item);

        public ICommand AddToCartCommand
        {
            get
            {
                return new Command<ICatalogItemViewModel>(item => AddToCart(item));
            }
        }

        /// <summary>
        /// No-op by default. Subclasses that support adding from the list override it.
        /// </summary>
        protected virtual void AddToCart(ICatalogItemViewModel item){
            
        }

        public ICommand GoToCartCommand
        {
            get
            {
                return new Command(() => GoToCart());
            }
        }

        /// <summary>
        /// Disabled while IsSearching is true. The IsSearching setter re-announces this property so
        /// the binding picks up a fresh command and re-checks the predicate.
        /// </summary>
        public ICommand ScanBarcodeCommand
        {
            get { return new Command(async () => await ScanBarcodeAsync(), () => !IsSearching); }
        }

        public ICommand ToggleSearchCommand
        {
            get { return new Command(() => ToggleSearch(), () => !IsSearching); }
        }

        public ICommand ToggleSearchModeCommand
        {
            get { return new Command(() => ToggleSearchMode(), () => !IsSearching); }
        }

        public ICommand ToggleLocationCommand
        {
            get { return new Command(() => ToggleLocation()); }
        }

        /// <summary>
        /// No CanExecute predicate, so a search can be started even while another is running.
        /// </summary>
        public ICommand SearchCommand
        {
            get { return new Command(() => Search()); }
        }

        public ICommand SwitchViewCommand
        {
            get { return new Command(() => SwitchView()); }
        }

        public ICommand SortFilterCommand
        {
            get 
            {
                return new Command(async () => await SortFilterSelectionAsync());
            }
        }

        public ICommand SwitchUsersCommand => new Command(async () => await SwitchUsersAsync());

        public ICommand CloseAllCatalogPagesCommand => new Command(() => CloseAllCatalogPages());
        
        /// <summary>
        /// Rebuilt from Session.SelectedCustomer on every read, so it always reflects the session's
        /// current customer. The link-customer option is off in selection mode and in direct or
        /// white-label setups.
        /// </summary>
        public SelectedUserItemViewModel SelectedUser
        {
            get
            {
                bool showLinkCustomer = !IsSelectionMode && !AppConfiguration.IsDirectOrWhiteLabel;
                return SelectedUserItemViewModel.FromWpUser(this, Session?.SelectedCustomer, false, false, showLinkCustomer);
            }
        }

        public string SearchModeDisplay
        {
            get => _searchModeDisplay;
            set
            {
                if (!string.Equals(_searchModeDisplay, value, StringComparison.Ordinal))
                {
                    _searchModeDisplay = value;
                    RaisePropertyChanged(() => SearchModeDisplay);
                }
            }
        }

        public SearchMode SearchMode
        {
            get { return _searchMode; }
            set
            {
                if (_searchMode == value) return;
                _searchMode = value;
                RaisePropertyChanged(() => ToggleSearchCommand);
                RaisePropertyChanged(() => ToggleSearchModeCommand);
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => SwitchViewCommand);
                RaisePropertyChanged(() => SearchMode);
            }
        }

        /// <summary>
        /// The setter re-announces the three commands whose predicates read IsSearching, so scan,
        /// search toggle and mode toggle grey out while a search runs.
        /// </summary>
        public bool IsSearching
        {
            get { return _isSearching; }
            set
            {
                if (_isSearching == value)
                    return;
                _isSearching = value;
                RaisePropertyChanged(() => ScanBarcodeCommand);
                RaisePropertyChanged(() => ToggleSearchCommand);
                RaisePropertyChanged(() => ToggleSearchModeCommand);
                RaisePropertyChanged(() => IsSearching);
            }
        }

        /// <summary>
        /// ToggleSearch reads this to decide whether closing the search bar must also clear the
        /// text and rebuild the list.
        /// </summary>
        public bool HasUserSearched
        {
            get { return _hasUserSearched; }
            set
            {
                if (_hasUserSearched == value)
                    return;
                _hasUserSearched = value;
                RaisePropertyChanged(() => ToggleSearchCommand);
                RaisePropertyChanged(() => HasUserSearched);
            }
        }

        /// <summary>
        /// Re-announces SelectFromLocationCommand because the command's CanExecute returns this
        /// value.
        /// </summary>
        public bool CanSelectFromLocation
        {
            get { return _canSelectFromLocation; }
            set
            {
                if (_canSelectFromLocation == value) 
                    return;
                _canSelectFromLocation = value;
                RaisePropertyChanged(() => SelectFromLocationCommand);
                RaisePropertyChanged(() => CanSelectFromLocation);
            }
        }

        /// <summary>
        /// Private. It leaves the class only through GetCatalogParameter's SharedMeta and is read
        /// by GetBranchId.
        /// </summary>
        private int? FromBranchId
        {
            get { return _fromBranchId; }
            set
            {
                if (_fromBranchId == value) return;
                _fromBranchId = value;
                RaisePropertyChanged(() => ToggleSearchCommand);
                RaisePropertyChanged(() => ToggleSearchModeCommand);
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => SwitchViewCommand);
                RaisePropertyChanged(() => FromBranchId);
            }
        }

        public string FromLocationName
        {
            get => _fromLocationName;
            set
            {
                if (string.Equals(_fromLocationName, value, StringComparison.Ordinal))
                    return;

                _fromLocationName = value;
                RaisePropertyChanged(() => FromLocationName);
            }
        }

        public bool IsFromLocationVisible
        {
            get => _isFromLocationVisible;
            set
            {
                if (_isFromLocationVisible == value)
                    return;

                _isFromLocationVisible = value;
                RaisePropertyChanged(() => IsFromLocationVisible);
            }
        }

        public ICommand SelectFromLocationCommand
        {
            get
            {
                return new Command(async () => await SelectFromLocationAsync(), () => CanSelectFromLocation);
            }
        }

        /// <summary>
        /// Set from the edit_locations permission by UpdateToLocationSelector.
        /// SelectToLocationCommand is enabled only while it is true.
        /// </summary>
        public bool CanSelectToLocation
        {
            get
            {
                return _canSelectToLocation;
            }
            set
            {
                if (_canSelectToLocation == value)
                    return;

                _canSelectToLocation = value;
                RaisePropertyChanged(() => SelectToLocationCommand);
                RaisePropertyChanged(() => CanSelectToLocation);
            }
        }

        public bool IsToLocationVisible
        {
            get { return _isToLocationVisible; }
            set
            {
                if (_isToLocationVisible == value)
                    return;

                _isToLocationVisible = value;
                RaisePropertyChanged(() => IsToLocationVisible);
            }
        }

        private int? ToBranchId
        {
            get { return _toBranchId; }
            set
            {
                if (_toBranchId == value) return;
                _toBranchId = value;
                RaisePropertyChanged(() => ToggleSearchCommand);
                RaisePropertyChanged(() => ToggleSearchModeCommand);
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => SwitchViewCommand);
                RaisePropertyChanged(() => ToBranchId);
            }
        }

        public string ToLocationName
        {
            get => _toLocationName;
            set
            {
                if (string.Equals(_toLocationName, value, StringComparison.Ordinal))
                    return;

                _toLocationName = value;
                RaisePropertyChanged(() => ToLocationName);
            }
        }

        public ICommand SelectToLocationCommand
        {
            get
            {
                return new Command(async () => await SelectToLocationAsync(), () => CanSelectToLocation);
            }
        }

        /// <summary>
        /// Location selectors are hidden in direct or white-label configurations.
        /// </summary>
        public bool ShouldShowLocations => !AppConfiguration.IsDirectOrWhiteLabel;

        /// <summary>
        /// Storing a value here does not touch the cart. UpdateShippingMethodOptionToCart is what
        /// writes the choice.
        /// </summary>
        public ShippingMethodOption SelectedShippingMethodOption 
        { 
            get => _selectedShippingMethodOption; 
            set
            {
                if (_selectedShippingMethodOption == value)
                    return;

                _selectedShippingMethodOption = value;
                RaisePropertyChanged(() => SelectShippingMethodOptionCommand);
                RaisePropertyChanged(() => SelectedShippingMethodOption);
            }
        }

        public ICommand SelectShippingMethodOptionCommand
        {
            get
            {
                return new Command(() => SelectShippingMethodOption());
            }
        }

        /// <summary>
        /// UpdateShippingMethodProgressUi shows the bar only when the cart reports a flat-rate or
        /// free-shipping requirement, and hides it for self pickup.
        /// </summary>
        public bool IsProgressVisible 
        { 
            get => _isProgressVisible; 
            set
            {
                if (_isProgressVisible == value)
                    return;

                _isProgressVisible = value;
                RaisePropertyChanged(() => IsProgressVisible);
            }
        }

        public string ProgressDescriptionText 
        { 
            get => _progressDescriptionText;
            set
            {
                if (string.Equals(_progressDescriptionText, value, StringComparison.Ordinal))
                    return;

                _progressDescriptionText = value;
                RaisePropertyChanged(() => ProgressDescriptionText);
            }
        }

        /// <summary>
        /// UpdateShippingMethodProgressUi sets 0 to 100 when a minimum order amount is known, -1
        /// when none is found, and 0 for self pickup.
        /// </summary>
        public decimal ProgressPercentage 
        { 
            get => _progressPercentage; 
            set
            {
                if (_progressPercentage == value)
                    return;

                _progressPercentage = value;
                RaisePropertyChanged(() => ProgressPercentage);
            }
        }

        public CartProgressStatus ProgressStatus 
        { 
            get => _progressStatus;
            set
            {
                if (_progressStatus == value)
                    return;

                _progressStatus = value;
                RaisePropertyChanged(() => ProgressStatus);
            }
        }

        /// <summary>
        /// Set once at the end of Initialize from the settings flag, and always false in the
        /// rewards catalog.
        /// </summary>
        public bool ShouldShowShippingProgressBar 
        { 
            get => _shouldShowShippingProgressBar;
            set
            {
                if (_shouldShowShippingProgressBar == value)
                    return;

                _shouldShowShippingProgressBar = value;
                RaisePropertyChanged(() => ShouldShowShippingProgressBar);
            }
        }

        /// <summary>
        /// Read from the cart on every access. Code that changes the cart's shipping or insurance
        /// data raises these two properties by hand.
        /// </summary>
        public IList<WpSmFeeMethod> ShippingLines => Cart.GetCartShippingLines(CartName);

        public IList<WpSmFeeMethod> InsuranceLines => Cart.GetInsuranceLines(CartName);

        public ICommand SelectAttributeOptionPopupCommand
        {
            get
            {
                return new Command<UomSelectionPopupParameter>(i => SelectAttributeOptionPopup(i));
            }
        }

        public ICommand SelectAttributeOptionCommand
        {
            get
            {
                return new Command<string>(i => SelectAttributeOption(i));
            }
        }

        /// <summary>
        /// The item whose unit-of-measure popup is open. SelectAttributeOption writes the chosen
        /// option back through it.
        /// </summary>
        public UomSelectionPopupParameter SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value))
                    return;
                _selectedItem = value;
                RaisePropertyChanged(() => SelectAttributeOptionPopupCommand);
                RaisePropertyChanged(() => SelectAttributeOptionCommand);
                RaisePropertyChanged(() => SelectedItem);
            }
        }

        /// <summary>
        /// Replaced as a whole by InitializeAvailableProductLicensesAsync. The Equals check
        /// compares list references.
        /// </summary>
        public IList<ProductLicenseTypeModel> AvailableProductLicenses
        {
            get => _availableProductLicenses;
            set
            {
                if (Equals(AvailableProductLicenses, value))
                    return;
                _availableProductLicenses = value;
                RaisePropertyChanged(() => AvailableProductLicenses);
            }
        }

        #endregion

        /// <summary>
        /// Only the synchronous setup runs before the method returns. The rest of the first load is
        /// queued through RunInBackground, and Initialize returns a completed task at once.
        /// </summary>
        public override Task Initialize()
        {
            PointConfiguration = Session.CurrentPointConfiguration;
            SubscribeToEvents();

            AnalyticsServiceUtil.TrackViewCategory(Analytics, InitialParameter.CategoryId, InitialParameter.CategoryName);

            // A scan requested by the opener is queued on its own, separately from the load below.
            // A scanned code reaches the list through SearchInCatalogByText.
            if (InitialParameter.ShouldStartScanningImmediately)
                RunInBackground(async () => await ScanBarcodeAsync());

            RunInBackground(async () =>
            {
                // Search mode, price permissions and licenses are set before any list is built,
                // because UpdateItems and ToItemViewModel read SearchMode, CanEditPrice and
                // CanViewPriceHistory.
                SetDefaultSearchMode();
                SetSettings();
                await InitializeAvailableProductLicensesAsync();

                // A page opened directly reads its locations from the cart. A child page opened
                // through GetCatalogParameter copies the parent's selector state from SharedMeta
                // and does not re-read the cart.
                if (InitialParameter.SharedMeta == null)
                {
                    UpdateUserInCart(Session.SelectedCustomer);
                    UpdateFromLocationSelector();
                    UpdateToLocationSelector();
                }
                else
                {
                    IsFromLocationVisible = InitialParameter.SharedMeta.IsFromLocationVisible;
                    CanSelectFromLocation = InitialParameter.SharedMeta.CanSelectFromLocation;
                    FromBranchId = InitialParameter.SharedMeta.FromBranchId;
                    FromLocationName = InitialParameter.SharedMeta.FromLocationName;
                    IsToLocationVisible = InitialParameter.SharedMeta.IsToLocationVisible;
                    CanSelectToLocation = InitialParameter.SharedMeta.CanSelectToLocation;
                    ToBranchId = InitialParameter.SharedMeta.ToBranchId;
                    ToLocationName = InitialParameter.SharedMeta.ToLocationName;
                }

                // When the opener passed search text, the page runs that search and returns here.
                // The category fetches, the location visibility update, the shipping progress
                // update and the reward points refresh below are skipped for that case.
                if (!string.IsNullOrWhiteSpace(InitialParameter.SearchText))
                {
                    SearchInCatalogByText(InitialParameter.SearchText);
                    return;
                }

                // First pass over cached data. With shouldUpdateLoadingState true, an empty result
                // leaves the page in the loading state until the fetches below finish.
                UpdateItems(shouldUpdateLoadingState: true);

                // switch (true) with guards checks the cases in order. The top-level test wins
                // even if another flag would also match.
                switch (true)
                {
                    case var _ when IsTopMostLevelCatalogPage:
                        await ProductRepository.FetchAndCacheCategoriesAsync(CurrentSupplier);

                        // At the top level, the rewards catalog also loads products and purchase
                        // limits, but only when the repository knows a reward category for the
                        // current supplier.
                        if (InitialParameter.Mode == CatalogMode.RewardsCatalog)
                        {
                            var rewardId = ProductRepository.GetRewardCategoryId(CurrentSupplier);
                            if (rewardId != null)
                                await FetchAndCacheProductAndPurchaseLimitsInCategoryAsync(InitialParameter.CategoryId, true);
                        }

                        // These four calls are not awaited. The method moves on without waiting
                        // for them to finish.
                        PersonalizedCatalogRepository.FetchAndCacheProductTradeAgreementsAsync(CurrentSupplier, false);
                        PersonalizedCatalogRepository.FetchAndCachePriceBookAsync(CurrentSupplier);
                        PersonalizedCatalogRepository.FetchAndCacheProductVisibilitiesAsync(CurrentSupplier);
                        PersonalizedCatalogRepository.FetchAndCacheCategoryVisibilitiesAsync(CurrentSupplier);
                        break;
                        
                    // The frequently purchased page fetches its product list for the selected
                    // customer instead of a category's products.
                    case var _ when IsFrequentlyPurchasedProductPage:
                        await FetchFrequentlyPurchasedProductsAsync();
                        await AdditionalFetchFromCloudApiAsync();
                        break;

                    default:
                        await FetchAndCacheProductAndPurchaseLimitsInCategoryAsync(InitialParameter.CategoryId, fetchProducts: true);
                        await AdditionalFetchFromCloudApiAsync();

                        // Must-sell pages load must-sell trade agreements and then the must-sell
                        // products for the current customer. UpdateItems later merges them into
                        // the list.
                        if (IsMustSellPage)
                        {
                            await PersonalizedCatalogRepository.FetchAndCacheProductTradeAgreementsAsync(CurrentSupplier, true);
                            await ProductRepository.FetchAndCacheMustSellProductsAsync(CurrentSupplier, Session?.SelectedCustomer);
                        }

                        break;
                }

                // The loading state is cleared before the second pass. The rebuild below does not
                // pass shouldUpdateLoadingState, so an empty result no longer brings the spinner
                // back.
                CurrentState = State.None;

                UpdateItems(shouldUpdateLoadingState: false);
                UpdateIsLocationVisible();
                UpdateShippingMethodProgressUi();

                // Refreshes the selected customer's points; this only has an effect in the rewards
                // catalog.
                await UpdateCustomerRewardPointsAsync();
                ShouldShowShippingProgressBar = Settings.ShouldShowShippingProgressBar && !IsRedeemMode;
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Every subscription uses this view model as the subscriber. UnsubscribeFromEvents has to
        /// remove each one with the same message name and generic arguments, or MessagingCenter
        /// keeps the handler.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            MessagingCenter.Subscribe<object, WpUser>(this, "SelectedUserChanged", async (sender, newUser) =>
            {
                // If the new customer may not see this category, the page closes itself after a
                // one second wait and skips the refresh below.
                if (ShouldCurrentCategoryBeClosed())
                {
                    await Task.Delay(1000);
                    await Navigation.Close(this);
                    return;
                }

                // The refresh is queued so the message handler returns quickly. SelectedUser is
                // re-announced first because its getter reads the session's new customer.
                RunInBackground(async () =>
                {
                    await RaisePropertyChanged(() => SelectedUser);
                    
                    UpdateDisplayCartInformation();
                    UpdateFromLocationSelector();
                    UpdateToLocationSelector();

                    if (IsFrequentlyPurchasedProductPage)
                        await FetchFrequentlyPurchasedProductsAsync();
                    
                    if (IsMustSellPage)
                    {
                        await PersonalizedCatalogRepository.FetchAndCacheProductTradeAgreementsAsync(CurrentSupplier, true);
                        // Must-sell products are fetched for the user carried by the message
                        // rather than the session's customer.
                        await ProductRepository.FetchAndCacheMustSellProductsAsync(CurrentSupplier, newUser);
                    }
                    
                    // Purchase limits are fetched again with isForced set, because limits depend
                    // on the customer. Products are taken from the cache, since fetchProducts is
                    // false.
                    await FetchAndCacheProductAndPurchaseLimitsInCategoryAsync(InitialParameter.CategoryId, fetchProducts: false, isForced: true);
                    UpdateItems(shouldUpdateLoadingState: false);
                    await UpdateCustomerRewardPointsAsync();
                    
                    UpdateShippingMethodProgressUi();
                });
            });   

            // After an order is placed, every open catalog page closes itself.
            MessagingCenter.Subscribe<object>(this, "ShouldCloseViewsAfterPlacingOrder", async sender =>
            {
                await Navigation.Close(this);
            });

            // CloseAllCatalogPages sends this message. Every catalog page with a live
            // subscription, this one included, closes on it.
            MessagingCenter.Subscribe<object>(this, "ShouldCloseCatalogViews", async sender =>
            {
                await Navigation.Close(this);
            });

            // Refreshes the progress UI first. That step copies the cart's stored shipping method
            // into SelectedShippingMethodOption, which UpdateShippingMethodOptionToCart then
            // writes back with freshly read shipping and insurance lines.
            MessagingCenter.Subscribe<object, CartLineItem>(this, "ItemAddedToCart", (sender, cartItem) =>
            {
                // Just in case there is any price rule or taxation changes triggered by the cart item addition, might reflect the changes in the shipping method progress.
                UpdateShippingMethodProgressUi();
                UpdateShippingMethodOptionToCart();
            });

            MessagingCenter.Subscribe<object>(this, "UpdateShippingMethodProgress", (sender) =>
            {
                // We need to update the shipping method progress ui, in case the caller has changed something on the cart that might affect the progress.
                UpdateShippingMethodProgressUi();
                UpdateShippingMethodOptionToCart();
            });
        }

        /// <summary>
        /// The base class runs its own cleanup first. The five unsubscribes below match the
        /// Subscribe calls above one for one.
        /// </summary>
        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            MessagingCenter.Unsubscribe<object, WpUser>(this, "SelectedUserChanged");
            MessagingCenter.Unsubscribe<object>(this, "ShouldCloseViewsAfterPlacingOrder");
            MessagingCenter.Unsubscribe<object>(this, "ShouldCloseCatalogViews");
            MessagingCenter.Unsubscribe<object, CartLineItem>(this, "ItemAddedToCart");
            MessagingCenter.Unsubscribe<object>(this, "UpdateShippingMethodProgress");
        }

        /// <summary>
        /// Products always come from InitialParameter.CategoryId. The categoryId argument only
        /// becomes the string key for the purchase-limit fetch, and isForced is passed only to that
        /// fetch.
        /// </summary>
        private async Task FetchAndCacheProductAndPurchaseLimitsInCategoryAsync(int categoryId, bool fetchProducts, bool isForced = false)
        {
            var products = new List<WpProduct>();

            // With fetchProducts true the category's products are fetched and cached first. With
            // false, the cached copy is used.
            if (fetchProducts)
            {
                products = (await ProductRepository.FetchAndCacheProductsInCategoryAsync(CurrentSupplier, InitialParameter.CategoryId))
                    .ToList();

            }
            else
            {
                products = ProductRepository.GetProducts(CurrentSupplier, InitialParameter.CategoryId)
                    .ToList();
            }

            // Without a selected user no purchase limits are fetched, but the products fetched
            // above stay cached.
            if (SelectedUser == null)
                return;

            IEnumerable<int> productIds = products.Select(i => i.Id);

            // Purchase limits are skipped when the category has no products or when IsDirectB2C is
            // true.
            if (!productIds.IsNullOrEmpty() && !IsDirectB2C)
                await PersonalizedCatalogRepository.FetchAndCacheProductPurchaseLimitsAsync(CurrentSupplier, SelectedUser.User, categoryId.ToString(), productIds, isForced);

        }

        /// <summary>
        /// Does nothing without a parameter or a selected customer, and outside the rewards
        /// catalog. Otherwise it fetches the point history and shows the cached total. A missing
        /// history leaves the previous total in place.
        /// </summary>
        private async Task UpdateCustomerRewardPointsAsync()
        {
            if (InitialParameter == null || Session.SelectedCustomer == null)
            {
                return;
            }

            if (InitialParameter.Mode == CatalogMode.RewardsCatalog)
            {
                await LoyaltyPointRepository.FetchAndCachePointHistoryAsync(Session.Supplier, Session.SelectedCustomer.Id, pageSize: ConstantValues.PageSizeForPoints);
                var customerPointHistory = LoyaltyPointRepository.GetCustomerPointHistory(Session.Supplier, Session.SelectedCustomer.Id);

                if (customerPointHistory != null)
                    TotalLoyaltyPoint = customerPointHistory.Points;
            }
        }

        /// <summary>
        /// Broadcast rather than a direct close, so all open catalog pages close, each through its
        /// own ShouldCloseCatalogViews handler.
        /// </summary>
        private void CloseAllCatalogPages()
        {
            MessagingCenter.Send<object>(this, "ShouldCloseCatalogViews");
        }

        /// <summary>
        /// Price editing and price history both require CanViewPrice in addition to their own
        /// permission, so a user who cannot see prices gets neither.
        /// </summary>
        private void SetSettings()
        {
            CurrencySymbol = Settings.CurrencySymbol;

            var currentUser = Session.CurrentUser;

            CanEditPrice = currentUser.Can("edit_prices") && CanViewPrice;
            CanViewPriceHistory = currentUser.Can("read_price_histories") && CanViewPrice;
        }

        /// <summary>
        /// The top level starts in global search and category pages start in category search.
        /// ToggleSearchMode switches between the two later.
        /// </summary>
        private void SetDefaultSearchMode()
        {
            if (IsTopMostLevelCatalogPage)
            {
                SearchMode = SearchMode.Global;
                SearchModeDisplay = AppResource.Global;
            }
            else
            {
                SearchMode = SearchMode.Category;
                SearchModeDisplay = AppResource.Category;
            }
        }

        /// <summary>
        /// Rebuilds the whole list from cached data and assigns it to Items in one step. It takes
        /// one of two paths: Lucene results when full-text search is on and the index has
        /// documents, or repository queries otherwise. Within each path it chooses between browsing
        /// (no visible search text), a frequently-purchased search and a general search. Before the
        /// assignment it copies quantities and edited prices from the old items.
        /// </summary>
        protected virtual void UpdateItems(bool shouldUpdateLoadingState = false)
        {
            var selectedUser = Session.SelectedCustomer;
            // A search counts as active only when the search bar is shown and holds non-blank
            // text. Hidden text is ignored, and the page falls back to browsing.
            var isSearchTextVisibleWithText = IsSearchVisible && !string.IsNullOrWhiteSpace(SearchText);
            // The top level of the rewards catalog browses the supplier's reward category instead
            // of category 0. The repository can return null here, and then browsing lists nothing.
            var categoryIdFilter = (InitialParameter.Mode == CatalogMode.RewardsCatalog && InitialParameter.CategoryId == TopMostCategoryId) ? ProductRepository.GetRewardCategoryId(Session.Supplier) : InitialParameter.CategoryId;

            // Falls through to the repository path when the index for product display names is
            // empty, even if full-text search is switched on.
            if (IsFullTextSearch && LuceneService.GetDocumentCountInIndex(LuceneKeyNames.OriginalProductDisplayName) > 0)
            {
                var items = new List<ICatalogItemViewModel>();

                if (!isSearchTextVisibleWithText && categoryIdFilter != null)
                {
                    var shouldIncludeFrequentlyPurchasedCategory = IsTopMostLevelCatalogPage && Settings.CloudSettings.SettingsCatalog.EnableFrequentlyPurchasedProducts && selectedUser != null;
                    // Visible subcategories of the current category for the selected customer come
                    // first, ahead of any products.
                    var categories = ProductRepository.GetVisibleCategories(CurrentSupplier, selectedUser, categoryIdFilter.Value);
                    foreach (var itemVm in ConvertToItemViewModelsAndSort(categories, selectedUser))
                        items.Add(itemVm);

                    IList<ICatalogItemViewModel> catalogItems = new List<ICatalogItemViewModel>();
                    if (IsFrequentlyPurchasedProductPage)
                    {
                        // On the frequently purchased page the products come from that page's own
                        // list. A null customer passes a null id.
                        var products = ProductRepository.GetFrequentlyPurchasedProducts(CurrentSupplier, selectedUser?.Id);
                        catalogItems = ConvertToItemViewModelsAndSort(products, selectedUser);
                    }
                    else if (!IsTopMostLevelCatalogPage || InitialParameter.Mode == CatalogMode.RewardsCatalog)
                    {
                        // Category pages, and the rewards catalog at any level, list the
                        // category's own products after its subcategories. The plain top level
                        // lists only categories.
                        var products = ProductRepository.GetProducts(CurrentSupplier, categoryIdFilter, null, false);
                        catalogItems = ConvertToItemViewModelsAndSort(products, selectedUser);
                    }

                    foreach (var itemVm in catalogItems)
                        items.Add(itemVm);
                }
                else if (IsFrequentlyPurchasedProductPage && SearchMode == SearchMode.Category)
                {
                    // A category-scoped search on the frequently purchased page filters that
                    // page's list by the text and bypasses Lucene.
                    var products = ProductRepository.GetFrequentlyPurchasedProducts(CurrentSupplier, selectedUser?.Id, SearchText);

                    foreach (var itemVm in ConvertToItemViewModelsAndSort(products, selectedUser))
                        items.Add(itemVm);
                }
                else
                {
                    // Category mode searches inside the current category. Global mode searches
                    // from the top level, except in the rewards catalog, which stays inside the
                    // reward category.
                    var categoryId = SearchMode == SearchMode.Category ? categoryIdFilter : (InitialParameter.Mode == CatalogMode.RewardsCatalog ? categoryIdFilter : TopMostCategoryId); // If it's searching under categories then don't include rewards.
                    LuceneResults = LuceneService.Search(SearchText, categoryId.ToString()).ToList();

                    // Categories and locally stored products are taken from the same hit list.
                    // Products the local store does not hold are added in the background below.
                    var categories = GetCategoriesBasedOnSearch(LuceneResults);
                    foreach (var itemVm in ConvertToItemViewModelsAndSort(categories, selectedUser))
                        items.Add(itemVm);

                    var locallyAvailableProducts = GetLocalProductsBasedOnSearch(LuceneResults);
                    foreach (var itemVm in ConvertToItemViewModelsAndSort(locallyAvailableProducts, selectedUser))
                        items.Add(itemVm);

                    //Fetch from unavailable in local db
                    RunInBackground(async () =>
                    {
                        // This runs after Items has been replaced below, so products fetched from
                        // the server are appended to whatever collection Items holds when the
                        // fetch finishes. They are sorted among themselves only, not merged into
                        // the existing order.
                        var freshProducts = await FetchMissingProductsAsync(LuceneResults, locallyAvailableProducts);
                        foreach (var itemViewModel in ConvertToItemViewModelsAndSort(freshProducts, selectedUser))
                            Items.Add(itemViewModel);
                    });

                    // Must-sell products are added after the search hits on that page. This path
                    // does not remove duplicates.
                    if (IsMustSellPage && selectedUser != null)
                    {
                        var mustSellProducts = ProductRepository.GetMustSellProducts(CurrentSupplier, selectedUser.Id);
                        foreach (var itemVm in ConvertToItemViewModelsAndSort(mustSellProducts, selectedUser))
                            items.Add(itemVm);
                    }
                }

                // On the first pass an empty list keeps the loading state, because callers expect
                // fetches still to fill the cache.
                if (shouldUpdateLoadingState)
                    CurrentState = items.Any() ? State.None : State.Loading;
        
                // Must run before Items is replaced. It snapshots the current Items to copy
                // quantities and edited prices into matching new items.
                PopulateItemsWithPreviousValuesIfNeeded(items);
                Items = new ObservableCollection<ICatalogItemViewModel>(items);
                OnItemsUpdated();
                return;
            }

            // Repository path. It is used when full-text search is off or the index has no
            // documents.
            var l = new List<ICatalogItemViewModel>();

            if (!isSearchTextVisibleWithText)
            {
                if (categoryIdFilter != null)
                {
                    var shouldIncludeFrequentlyPurchasedCategory = IsTopMostLevelCatalogPage && Settings.CloudSettings.SettingsCatalog.EnableFrequentlyPurchasedProducts && selectedUser != null;
                    var categories = ProductRepository.GetVisibleCategories(CurrentSupplier, selectedUser, categoryIdFilter.Value);
                    var categoryVm = ConvertToItemViewModelsAndSort(categories, selectedUser);
                    l.AddRange(categoryVm);

                    if (IsFrequentlyPurchasedProductPage)
                    {
                        var products = ProductRepository.GetFrequentlyPurchasedProducts(CurrentSupplier, selectedUser?.Id);
                        var productVm = ConvertToItemViewModelsAndSort(products, selectedUser);
                        l.AddRange(productVm);
                    }
                    else if (!IsTopMostLevelCatalogPage || InitialParameter.Mode == CatalogMode.RewardsCatalog)
                    {
                        var products = ProductRepository.GetProducts(CurrentSupplier, categoryIdFilter, null, false).ToList();

                        // On must-sell pages the customer's must-sell products are appended to the
                        // category's products before sorting.
                        if (IsMustSellPage && selectedUser != null)
                        {
                            var mustSellProducts = ProductRepository.GetMustSellProducts(CurrentSupplier, selectedUser?.Id);
                            products.AddRange(mustSellProducts);
                        }

                        var productVm = ConvertToItemViewModelsAndSort(products, selectedUser);
                        l.AddRange(productVm);
                    }
                }
            }
            else
            {
                if (IsFrequentlyPurchasedProductPage && SearchMode == SearchMode.Category)
                {
                    var products = ProductRepository.GetFrequentlyPurchasedProducts(CurrentSupplier, selectedUser?.Id, SearchText);
                    var productVm = ConvertToItemViewModelsAndSort(products, selectedUser);
                    l.AddRange(productVm);
                }
                else
                {
                    // Same scope rule as the Lucene path. A null scope becomes 0 for the category
                    // query, while the product query gets the nullable id.
                    var categoryId = SearchMode == SearchMode.Category ? categoryIdFilter : (InitialParameter.Mode == CatalogMode.RewardsCatalog ? categoryIdFilter : TopMostCategoryId); // If it's searching under categories then don't include rewards.
                    var shouldIncludeFrequentlyPurchasedCategory = false;
                    var categories = ProductRepository.GetVisibleCategories(CurrentSupplier, selectedUser, categoryId.GetValueOrDefault(), filterText: SearchText);
                    var categoryVm = ConvertToItemViewModelsAndSort(categories, selectedUser);
                    l.AddRange(categoryVm);

                    // The final true asks the repository for a text search over products within
                    // the scope.
                    var products = ProductRepository.GetProducts(CurrentSupplier, categoryId, SearchText, true).ToList();

                    if (IsMustSellPage && selectedUser != null)
                    {
                        var mustSellProducts = ProductRepository.GetMustSellProducts(CurrentSupplier, selectedUser?.Id, SearchText);
                        // Must-sell matches may repeat category results. DistinctBy keeps the
                        // first product with each id, so the category's own copy wins over the
                        // must-sell copy.
                        products.AddRange(mustSellProducts);

                        // Distinct products by id
                        products = products.DistinctBy(p => p.Id).ToList();
                    }

                    var productVm = ConvertToItemViewModelsAndSort(products, selectedUser);
                    l.AddRange(productVm);
                }
            }

            // As in the Lucene path, an empty first pass stays in the loading state.
            if (shouldUpdateLoadingState)
                CurrentState = l.Any() ? State.None : State.Loading;
        
            PopulateItemsWithPreviousValuesIfNeeded(l);
            Items = new ObservableCollection<ICatalogItemViewModel>(l);
            OnItemsUpdated();
        }

        /// <summary>
        /// Items from the current list are matched to new items by ProductId. Category entries,
        /// which have no ProductId, are skipped. When several old items share an id, the first one
        /// is used.
        /// </summary>
        private void PopulateItemsWithPreviousValuesIfNeeded(IEnumerable<ICatalogItemViewModel> items)
        {
            var oldItems = Items.ShallowClone();
            foreach (var item in items)
            {
                if (item.ProductId == null)
                    continue;

                var oldItem = oldItems.FirstOrDefault(i => i.ProductId == item.ProductId);

                if (oldItem != null)
                    PopulateItemWithPreviousValue(oldItem, item);
            }
        }

        /// <summary>
        /// Quantities and the selected unit option always carry over. Prices carry over only when
        /// the user edited them, so unedited items show the newly computed price.
        /// </summary>
        protected virtual void PopulateItemWithPreviousValue(ICatalogItemViewModel oldItem, ICatalogItemViewModel newItem)
        {
            newItem.Quantity = oldItem.Quantity;
            newItem.FocQuantity = oldItem.FocQuantity;
            newItem.SelectedVisibleAttributeOption = oldItem.SelectedVisibleAttributeOption;

            if (oldItem.IsPriceEdited)
            {
                newItem.IsPriceEdited = oldItem.IsPriceEdited;
                newItem.ProductUnitPrice = oldItem.ProductUnitPrice;
                newItem.ProductRegularPrice = oldItem.ProductRegularPrice;
            }
        }

        /// <summary>
        /// The fetches are collected and awaited together with Task.WhenAll, so one failing task
        /// makes the whole reload throw after the others finish. Full-text mode rebuilds the Lucene
        /// index instead of re-fetching categories. The top-level page does not re-fetch any
        /// category's products.
        /// </summary>
        public async override Task ReloadAsync()
        {
            var tasks = new List<Task>();

            if (IsFullTextSearch)
                tasks.Add(LuceneService.UpdateIndexAsync(Session.Supplier));
            else
                tasks.Add(ProductRepository.FetchAndCacheCategoriesAsync(CurrentSupplier, isForced: true));

            if (IsFrequentlyPurchasedProductPage)
            {
                tasks.Add(FetchFrequentlyPurchasedProductsAsync());
            }
            else if (!IsTopMostLevelCatalogPage)
            {
                tasks.Add(FetchAndCacheProductAndPurchaseLimitsInCategoryAsync(InitialParameter.CategoryId, fetchProducts: true, isForced: true));

                if (IsMustSellPage)
                {
                    tasks.Add(PersonalizedCatalogRepository.FetchAndCacheProductTradeAgreementsAsync(CurrentSupplier, true));
                    tasks.Add(ProductRepository.FetchAndCacheMustSellProductsAsync(CurrentSupplier, Session?.SelectedCustomer));
                }
            }

            tasks.Add(AdditionalFetchFromCloudApiAsync(isForced: true));

            await Task.WhenAll(tasks);

            await UpdateCustomerRewardPointsAsync();
            UpdateItems();
        }

        /// <summary>
        /// The look-back window and minimum purchase count come from cloud settings. For example, a
        /// setting of 30 days makes dateFrom 30 days before the device's local current time. With
        /// no selected customer, a null id and debtor code are passed.
        /// </summary>
        private async Task FetchFrequentlyPurchasedProductsAsync()
        {
            var numberOfTimesThresholdFromCloud = Settings.CloudSettings.SettingsCatalog.FrequentlyPurchasedProductsTimes;
            var numberOfDaysThresholdFromCloud = Settings.CloudSettings.SettingsCatalog.FrequentlyPurchasedProductsDays;
            var dateFrom = DateTime.Now.AddDays(-numberOfDaysThresholdFromCloud);
            var anchorUser = Session.SelectedCustomer;
            await ProductRepository.FetchAndCacheFrequentlyPurchasedProductsAsync(CurrentSupplier, anchorUser?.Id, anchorUser?.DebtorCode, numberOfTimesThresholdFromCloud, dateFrom, true);
        }

        /// <summary>
        /// In full-text mode the list is rebuilt from the index without a server call. Otherwise
        /// the server search for the text and the barcode lookup start first, local matches are
        /// shown meanwhile, and the list is rebuilt once both finish. Blank text restores the
        /// unfiltered list in both modes.
        /// </summary>
        void Search()
        {
            if (IsFullTextSearch)
            {
                if (!string.IsNullOrWhiteSpace(SearchText))
                {
                    // Writing back the trimmed text goes through the setter, so the search box
                    // shows the trimmed value and the command properties are re-announced.
                    SearchText = SearchText.Trim(); // Remove leading and trailing whitespaces.

                    RunInBackground(() =>
                    {
                        // The finally block clears the loading state and IsSearching even when
                        // UpdateItems throws, so the search commands do not stay disabled.
                        try
                        {
                            IsSearching = true;
                            HasUserSearched = true;
                            ClearItems(shouldUpdateLoadingState: true);

                            UpdateItems(shouldUpdateLoadingState: true);
                        }
                        finally
                        {
                            CurrentState = State.None;
                            IsSearching = false;
                        }
                    }
                    );
                }
                else
                {
                    // Blank text in full-text mode clears the list, shows loading, and rebuilds
                    // without a search. The first-pass flag is not passed, so an empty result does
                    // not keep the spinner.
                    ClearItems(shouldUpdateLoadingState: true);
                    UpdateItems();
                }

                return;
            }

            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                SearchText = SearchText.Trim(); // Remove leading and trailing whitespaces.

                RunInBackground(async () =>
                {
                    try
                    {
                        IsSearching = true;
                        HasUserSearched = true;

                        // Both server lookups start before the list is cleared, so the local pass
                        // below runs while they are in progress.
                        var searchByTextTask = ProductRepository.FetchAndCacheProductsUsingSearchAsync(CurrentSupplier, SearchText);
                        var searchByBarcodeTask = ProductRepository.FetchAndCacheProductUsingBarcodeAsync(CurrentSupplier, SearchText);

                        ClearItems(shouldUpdateLoadingState: true);

                        UpdateItems(shouldUpdateLoadingState: true);
                        // IsSearching is cleared once local results are on screen, which
                        // re-enables the commands before the server lookups finish.
                        IsSearching = false;

                        // Awaiting the two lookups one after the other lets an exception from the
                        // first surface before the second is awaited. The finally block resets the
                        // page state in either case.
                        await searchByTextTask;
                        await searchByBarcodeTask;
                        CurrentState = State.None;
                        // Second rebuild, after the lookups have cached their products, so server
                        // matches join the list.
                        UpdateItems();

                        AnalyticsServiceUtil.TrackSearchProducts(Analytics, SearchText);
                    }
                    finally
                    {
                        CurrentState = State.None;
                        IsSearching = false;
                    }
                }
                );
            }
            else
            {
                UpdateItems();
            }
        }

        public List<LuceneSearchResult> LuceneResults
        {
            get => _luceneSearchResults;
            set
            {
                if (Equals(LuceneResults, value))
                    return;

                _luceneSearchResults = value;
                RaisePropertyChanged(() => ToggleSearchCommand);
                RaisePropertyChanged(() => ToggleSearchModeCommand);
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => SwitchViewCommand);
                RaisePropertyChanged(() => LuceneResults);
            }
        }

        protected WpPointConfiguration PointConfiguration
        {
            get => _pointConfiguration;
            set
            {
                if (Equals(_pointConfiguration, value))
                    return;
                _pointConfiguration = value;
                RaisePropertyChanged(() => PointConfiguration);
            }
        }

        /// <summary>
        /// Category hits are turned into integer ids and looked up in the local store. Hits whose
        /// category is not stored locally do not appear.
        /// </summary>
        private IList<WpCategory> GetCategoriesBasedOnSearch(List<LuceneSearchResult> results)
        {
            var categoryIds = results.Where(x => x.IsCategory).Select(y => Convert.ToInt32(y.Id)).ToList();
            var filteredCategories = ProductRepository.GetCategories(Session.Supplier, categoryIds);
            return filteredCategories;
        }

        /// <summary>
        /// Same lookup for product hits. FetchMissingProductsAsync compares against this result to
        /// find products that need fetching.
        /// </summary>
        private IList<WpProduct> GetLocalProductsBasedOnSearch(List<LuceneSearchResult> results)
        {
            var productIds = results.Where(x => !x.IsCategory).Select(y => Convert.ToInt32(y.Id)).ToList();
            var filteredProducts = ProductRepository.GetProducts(Session.Supplier, productIds);
            return filteredProducts;
        }

        /// <summary>
        /// Fetches only product hits the local store could not supply. Except also drops duplicate
        /// ids. For example, hits 5, 7, 7 and 9 with product 5 stored locally give a server request
        /// for 7 and 9. With nothing missing, an empty list is returned without a server call.
        /// </summary>
        private async Task<IList<WpProduct>> FetchMissingProductsAsync(List<LuceneSearchResult> results, IList<WpProduct> locallyAvailableProducts)
        {
            var locallyAvailableProductIds = locallyAvailableProducts.Select(x => x.Id).ToArray();
            var productIdsFromSearchResult = results.Where(x => !x.IsCategory).Select(y => Convert.ToInt32(y.Id)).ToList();
            var serverFilteredProductIds = productIdsFromSearchResult.Except(locallyAvailableProductIds).ToArray();

            if (serverFilteredProductIds.Any())
            {
                // Get products from server
                var freshProducts = await ProductRepository.FetchAndCacheProductsAsync(Session.Supplier, serverFilteredProductIds);
                return freshProducts;
            }

            return new List<WpProduct>();
        }

        /// <summary>
        /// Shows an empty list straight away. With the flag set the page also enters the loading
        /// state, which the following UpdateItems or the caller's finally block clears.
        /// </summary>
        private void ClearItems(bool shouldUpdateLoadingState)
        {
            Items = new ObservableCollection<ICatalogItemViewModel>();

            if (shouldUpdateLoadingState)
                CurrentState = State.Loading;
        }

        /// <summary>
        /// The scanned string goes through the same path as typed text, so an empty result does
        /// nothing and a code starts a normal search.
        /// </summary>
        async Task ScanBarcodeAsync()
        {
            var result = await BarcodeScanner.ScanOnceAsync();
            SearchInCatalogByText(result.ScannedBarcodeString);
        }

        /// <summary>
        /// Opens the search bar before setting the text. UpdateItems ignores text while the bar is
        /// hidden, so the order matters.
        /// </summary>
        private void SearchInCatalogByText(string searchText)
        {
            if (!string.IsNullOrEmpty(searchText))
            {
                IsSearchVisible = true;
                SearchText = searchText;
                Search();
            }

        }

        /// <summary>
        /// Closing the bar after a search clears the text and rebuilds the full list. Closing it
        /// before any search, or opening it, only flips visibility.
        /// </summary>
        void ToggleSearch()
        {
            if (IsSearchVisible && HasUserSearched)
            {
                HasUserSearched = false;
                SearchText = string.Empty;
                RunInBackground(() =>
                {
                    UpdateItems();
                });
            }

            IsSearchVisible = !IsSearchVisible;
        }

        /// <summary>
        /// Flips between category and global scope and re-runs the current search in the new scope.
        /// Any other mode value leaves the mode unchanged but still searches.
        /// </summary>
        void ToggleSearchMode()
        {
            switch (SearchMode)
            {
                case SearchMode.Category:
                    SearchMode = SearchMode.Global;
                    SearchModeDisplay = AppResource.Global;
                    break;
                case SearchMode.Global:
                    SearchMode = SearchMode.Category;
                    SearchModeDisplay = AppResource.Category;
                    break;
            }
            Search();
        }

        void UpdateIsLocationVisible()
        {
            IsLocationVisible = Session.IsLocationVisible;
        }

        /// <summary>
        /// The session holds the location flag. This flips it there and copies the new value back
        /// into IsLocationVisible.
        /// </summary>
        Task ToggleLocation()
        {
            var isLocationVisible = !Session.IsLocationVisible;
            Session.SetLocationChange(isLocationVisible);
            UpdateIsLocationVisible();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The cart page opens in its default view for the same cart name, so a catalog working on
        /// a named cart shows that cart. The navigation runs inside EnsureSingleNavigationAsync.
        /// </summary>
        protected virtual void GoToCart()
        {
            RunInForeground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    await Navigation.Navigate<CartViewModel, CartParameter>(new CartParameter(Enums.Mode.DefaultView) { CartName = CartName });
                });
            });
        }

        /// <summary>
        /// Conversion uses one branch id for all items. Items the converter returns as null are
        /// dropped. The rest are ordered with the cloud sort mode; OrderBy is stable, so items the
        /// comparer ranks equal keep their input order.
        /// </summary>
        protected virtual IList<ICatalogItemViewModel> ConvertToItemViewModelsAndSort(IEnumerable<ICatalogItem> catalogItems, WpUser selectedUser)
        {
            var branchId = GetBranchId();

            var itemViewModels = catalogItems
                .Select(c => ToItemViewModel(c, Settings, CurrencySymbol, branchId, selectedUser))
                .Where(i => i != null);

            var comparer = new CatalogItemViewModelComparer(Settings.CloudSettings.SettingsCatalog.CatalogSortMode);

            return itemViewModels.OrderBy(vm => vm, comparer)
                .ToList();
        }

        /// <summary>
        /// Uses the from branch when the cart has one and the to branch otherwise. For example, a
        /// cart with no from branch and to branch 12 gives 12, and with neither set it gives 0.
        /// </summary>
        protected int GetBranchId()
        {
            var branchId = Cart.HasFromBranch(CartName) ? FromBranchId : ToBranchId;
            return branchId ?? 0;
        }

        /// <summary>
        /// Builds the parameter for a child category page. The location selector state travels in
        /// SharedMeta, so the child's Initialize copies it instead of re-reading the cart. Mode,
        /// cart name, stock-operation flag, branch, supervisor and stock-count prefill are passed
        /// through unchanged.
        /// </summary>
        protected CatalogParameter GetCatalogParameter(ICatalogItemViewModel catalogItemVm)
        {
            var catalogSharedMeta = new CatalogSharedMeta
            {
                IsFromLocationVisible = this.IsFromLocationVisible,
                CanSelectFromLocation = this.CanSelectFromLocation,
                FromBranchId = this.FromBranchId,
                FromLocationName = this.FromLocationName,
                IsToLocationVisible = this.IsToLocationVisible,
                CanSelectToLocation = this.CanSelectToLocation,
                ToBranchId = this.ToBranchId,
                ToLocationName = this.ToLocationName,
            };

            // Without a parent parameter the child falls back to the sales catalog mode.
            return new CatalogParameter(InitialParameter?.Mode ?? CatalogMode.SalesCatalog)
            {
                CartName = CartName,
                CategoryId = catalogItemVm.Category.Id,
                CategoryName = catalogItemVm.CategoryDisplayName,
                IsStockOperation = IsStockOperation,
                SharedMeta = catalogSharedMeta,
                Branch = base.InitialParameter.Branch,
                Supervisor = base.InitialParameter.Supervisor,
                PrepopulateStockCountQuantity = base.InitialParameter.PrepopulateStockCountQuantity,
            };
        }

        /// <summary>
        /// Details pages get only the cart name and the item's product.
        /// </summary>
        protected ItemDetailsParameter GetItemDetailsParameter(ICatalogItemViewModel catalogItemVm)
        {
            return new ItemDetailsParameter
            {
                CartName = CartName,
                Product = catalogItemVm.Product,
            };
        }

        /// <summary>
        /// Products are flagged as rep-only when any visibility rule for the product is a rep-role
        /// rule for the signed-in user. The flag is written onto the product object itself before
        /// the item view model is created. Each item receives the page's permissions, display mode,
        /// cart name and services.
        /// </summary>
        protected virtual ICatalogItemViewModel ToItemViewModel(ICatalogItem catalogItem, ISettingsService settings,
            string currencySymbol, int branchId, WpUser selectedUser)
        {
            if (catalogItem is WpProduct product)
            {
                var visibilities = PersonalizedCatalogRepository.GetProductVisibilities(CurrentSupplier, product.Id);
                product.IsVisibleToRepOnly = visibilities != null && visibilities.Any(visibility => visibility.IsRepRole && visibility.UserId == Session.CurrentUser.Id);
            }
            return new CatalogItemViewModel(this, catalogItem, settings, currencySymbol, branchId, selectedUser, CanEditPrice, CanViewPriceHistory, IsRedeemMode, IsGalleryView, ProductIntegrity, LineItemPriceExecutor, CartIntegrity, Tax, RewardService, AppConfiguration, ProductManager, Session, CanViewPrice, CartName, PointConfiguration, Cart);
        }

        /// <summary>
        /// Does nothing in selection mode. A picked customer is applied to the session and cart
        /// only when it differs from the current one, and cancelling (a null result) changes
        /// nothing.
        /// </summary>
        private async Task SwitchUsersAsync()
        {
            if (IsSelectionMode)
                return;

            await EnsureSingleNavigationAsync(async () =>
            {
                var selectedCustomer = await Navigation.GoToCustomersPageAsync();
                if (selectedCustomer != null && SelectedUser.User?.Id != selectedCustomer.Id)
                {
                    Session.SetSelectedCustomer(selectedCustomer);
                    UpdateUserInCart(selectedCustomer);
                }
            });
        }

        /// <summary>
        /// Only gallery and list modes are switched between; any other stored mode stays as it is.
        /// The list is rebuilt because ToItemViewModel passes IsGalleryView into every item.
        /// </summary>
        void SwitchView()
        {
            RunInBackground(() =>
            {
                if (Settings.CatalogDisplayMode == CatalogDisplayMode.GalleryView)
                {
                    Settings.SetCatalogDisplayMode(CatalogDisplayMode.ListView);
                }
                else if (Settings.CatalogDisplayMode == CatalogDisplayMode.ListView)
                {
                    Settings.SetCatalogDisplayMode(CatalogDisplayMode.GalleryView);
                }

                CurrentState = State.Loading;
                RaisePropertyChanged(() => IsGalleryView);
                UpdateItems();
                CurrentState = State.None;
            });
        }

        /// <summary>
        /// Offers fixed sort labels. "Default" maps to the cloud sort mode, and any other label
        /// goes to the comparer as the mode string. Only the current Items are re-sorted, without a
        /// fetch, so the next UpdateItems returns to the cloud sort mode.
        /// </summary>
        private async Task SortFilterSelectionAsync()
        {
            var items = new List<string>
            {
                "Default",
                "Name",
                "SKU",
                "Price: Low To High",
                "Price: High To Low",
                "Stock Status"
            };

            // A cancelled or unsuccessful dialog leaves the list as it is.
            var result = await Dialog.GetRemarkAsync(items);
            if (!result.IsSuccessful)
            {
                return;
            }

            var selectedSortingMode = result.Value == "Default" ? Settings.CloudSettings.SettingsCatalog.CatalogSortMode : result.Value;

            var comparer = new CatalogItemViewModelComparer(selectedSortingMode);
            var sortedItems = Items.OrderBy(vm => vm, comparer).ToList();


            Items = new ObservableCollection<ICatalogItemViewModel>(sortedItems);
            OnItemsUpdated();
        }

        /// <summary>
        /// The external scanner is subscribed only while the page is on screen and is released in
        /// ViewDisappearing. Cart count, shipping progress and the shipping method are refreshed
        /// because another page may have changed the cart.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            ExternalBarcodeScannerSubscriber.Subscribe(barcodeText => SearchInCatalogByText(barcodeText));

            UpdateDisplayCartInformation();
            OnItemsUpdated();

            UpdateShippingMethodProgressUi();
            UpdateShippingMethodOptionToCart();

        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            ExternalBarcodeScannerSubscriber.Unsubscribe();
        }


        /// <summary>
        /// Re-applies the session's customer to this cart each time the page has appeared, so the
        /// cart follows a customer chosen on another page.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();

            UpdateUserInCart(Session.SelectedCustomer);
        }

        private void UpdateUserInCart(WpUser customer)
        {
            Cart.UpdateCartCustomer(customer, CartName);
        }

        private bool IsActionButtonPressed
        {
            get { return _isActionButtonPressed; }
            set
            {
                if (_isActionButtonPressed == value)
                    return;
                _isActionButtonPressed = value;
                RaisePropertyChanged(() => IsActionButtonPressed);
            }
        }

        /// <summary>
        /// Opens an action sheet of branch names sorted alphabetically and writes the chosen branch
        /// to the cart as the from location. It then marks that location as changed once, re-reads
        /// the selector and rebuilds the list with the new branch id. The guard stays set for 200
        /// ms after each exit path.
        /// </summary>
        private async Task SelectFromLocationAsync()
        {

            if (IsActionButtonPressed)
                return;

            IsActionButtonPressed = true;

            var branches = BranchRepository.GetBranches(CurrentSupplier, false);

            var cancel = AppResource.Cancel;
            string[] branchNameList = branches
                                       .Select(branch => branch.Name)
                                       .OrderBy(name => name)
                                       .ToArray();

            // With no branches an alert is shown instead of the sheet, and the guard is released.
            if (branchNameList.IsNullOrEmpty())
            {
                Dialog.Alert(AppResource.NoLocations);
                await Task.Delay(200);
                IsActionButtonPressed = false;
                return;
            }

            var fromLocationName = await Dialog.ActionSheetAsync(AppResource.FromLocation, cancel, null, null, branchNameList);
            // Cancelling, or picking the branch already shown, changes nothing.
            if (fromLocationName == cancel || fromLocationName == FromLocationName)
            {
                await Task.Delay(200);
                IsActionButtonPressed = false;
                return;
            }

            // Branches are matched by name, so with duplicate names the first one wins. No match
            // writes branch id 0 to the cart.
            var selectedBranch = branches.FirstOrDefault(branch => branch.Name == fromLocationName);
            Cart.UpdateCartFromBranchId(selectedBranch?.Id ?? 0, CartName);
            Cart.UpdateCartIsFromLocationChangedOnce(CartName, true);
            UpdateFromLocationSelector();
            UpdateItems();

            await Task.Delay(200);
            IsActionButtonPressed = false;
        }

        /// <summary>
        /// The from selector is shown only when the cart has a from branch and a customer is
        /// selected. The id and name come from looking up the cart's from-branch id, and an unknown
        /// id leaves both null.
        /// </summary>
        private void UpdateFromLocationSelector()
        {
            var hasBranch = Cart.HasFromBranch(CartName);
            var hasUser = !(SelectedUser?.User is null);
            IsFromLocationVisible = hasUser && hasBranch;
            CanSelectFromLocation = Session.CurrentUser.Can("edit_locations");
            var branch = BranchRepository.GetBranch(CurrentSupplier, Cart.GetCartFromBranchId(CartName));
            FromBranchId = branch?.Id;
            FromLocationName = branch?.Name;
        }

        /// <summary>
        /// Same flow as the from picker for the cart's to branch: a sorted name sheet, no change on
        /// cancel or on the current name, first name match, and 0 when nothing matches. It has no
        /// re-entry guard and no empty-list alert.
        /// </summary>
        private async Task SelectToLocationAsync()
        {
            var branches = BranchRepository.GetBranches(CurrentSupplier, false);

            var cancel = AppResource.Cancel;
            string[] branchNameList = branches
                                       .Select(branch => branch.Name)
                                       .OrderBy(name => name)
                                       .ToArray();

            var toLocationName = await Dialog.ActionSheetAsync(AppResource.ToLocation, cancel, null, null, branchNameList);
            if (toLocationName == cancel || toLocationName == ToLocationName)
                return;

            var selectedBranch = branches.FirstOrDefault(branch => branch.Name == toLocationName);
            Cart.UpdateCartToBranchId(selectedBranch?.Id ?? 0, CartName);
            UpdateToLocationSelector();
            UpdateItems();
        }

        /// <summary>
        /// Mirror of UpdateFromLocationSelector for the cart's to branch.
        /// </summary>
        private void UpdateToLocationSelector()
        {
            var hasBranch = Cart.HasToBranch(CartName);
            var hasUser = !(SelectedUser?.User is null);
            IsToLocationVisible = hasUser && hasBranch;
            CanSelectToLocation = Session.CurrentUser.Can("edit_locations");
            var branch = BranchRepository.GetBranch(CurrentSupplier, Cart.GetCartToBranchId(CartName));
            ToBranchId = branch?.Id;
            ToLocationName = branch?.Name;
        }

        /// <summary>
        /// Hook for subclasses to load extra data during Initialize, ReloadAsync and the category
        /// fetch paths. isForced is true only on reload.
        /// </summary>
        protected virtual Task AdditionalFetchFromCloudApiAsync(bool isForced = false)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called after each replacement of Items and when the view appears, so subclasses can
        /// react to the new list.
        /// </summary>
        protected virtual void OnItemsUpdated() { }

        /// <summary>
        /// Cart totals are computed with or without tax according to the store setting. Only the
        /// line item count is shown: a count of 3 displays "3", and zero displays an empty string.
        /// </summary>
        protected void UpdateDisplayCartInformation()
        {
            var isInclusiveOfTax = Settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax;

            var cartInformation = Cart.GetCartInformation(CartName, isInclusiveOfTax);

            DisplayCartLineItemQuantity = cartInformation.TotalLineItem == decimal.Zero ? string.Empty : cartInformation.TotalLineItem.ToString();
        }

        /// <summary>
        /// Delivery is always offered. Self pickup is added only when the shipping service allows
        /// pickup. Labels are the humanized enum names in upper case, for example SelfPickUp
        /// becomes "SELF PICK UP".
        /// </summary>
        private void SelectShippingMethodOption()
        {
            var menu = new ActionSheetConfig
            {
                Title = AppResource.ChooseShippingMethod
            };

            menu.Add(ShippingMethodOption.Delivery.Humanize().ToUpper(), () => UpdateShippingMethodOption(ShippingMethodOption.Delivery), null);

            if (Shipping.IsPickupAllowed())
                menu.Add(ShippingMethodOption.SelfPickUp.Humanize().ToUpper(), () => UpdateShippingMethodOption(ShippingMethodOption.SelfPickUp), null);

            menu.SetCancel(AppResource.Cancel, null, null);

            Dialog.ActionSheet(menu);
        }

        /// <summary>
        /// The choice is written to the cart before the progress UI is refreshed. The refresh
        /// copies the cart's shipping method back into SelectedShippingMethodOption, so the other
        /// order would overwrite the new choice with the old one.
        /// </summary>
        private void UpdateShippingMethodOption(ShippingMethodOption shippingMethodOption)
        {
            SelectedShippingMethodOption = shippingMethodOption;
            UpdateShippingMethodOptionToCart();
            UpdateShippingMethodProgressUi();
        }

        /// <summary>
        /// Delivery stores the selected customer's billing address as the shipping address. Any
        /// other value is stored as self pickup with no address. ShippingLines and InsuranceLines
        /// are re-announced because both are read from the cart.
        /// </summary>
        private void UpdateShippingMethodOptionToCart()
        {
            if (SelectedShippingMethodOption == ShippingMethodOption.Delivery)
            {
                Cart.UpdateAllShippingAndInsuranceRelatedDetails(CartName, address: Session?.SelectedCustomer?.BillingAddress,
                    shippingMethodOption: ShippingMethodOption.Delivery, shippingLines: ShippingLines, insuranceLines: InsuranceLines);
            }
            else
            {
                Cart.UpdateAllShippingAndInsuranceRelatedDetails(CartName, address: null, 
                    shippingMethodOption: ShippingMethodOption.SelfPickUp, shippingLines: ShippingLines, insuranceLines: InsuranceLines);
            }

            RaisePropertyChanged(() => ShippingLines);
            RaisePropertyChanged(() => InsuranceLines);
        }

        private void UpdateShippingMethodProgressUi()
        {
            // The rewards catalog shows no shipping progress and leaves every progress property as
            // it was.
            if (InitialParameter.Mode == CatalogMode.RewardsCatalog)
                return;

            var shippingMethodOption = Cart.GetCartShippingMethod(CartName);
            SelectedShippingMethodOption = shippingMethodOption;

            var address = Cart.GetCartShippingAddress(CartName);

            // Without a shipping address, only the default text is set, and the percentage, status
            // and visibility keep their previous values.
            if (address == null)
            {
                ProgressDescriptionText = AppResource.DeliveryDefaultProgressText;
                return;
            }

            if (shippingMethodOption == ShippingMethodOption.Delivery)
            {
                var cartTotal = Cart.GetCartTotal(CartName);
                // The first shipping line whose method id is not "table_rate" is passed as the
                // current method, or null when there is none.
                var method = Cart.GetCartShippingLines(CartName)?.FirstOrDefault(m => m.MethodId != "table_rate");
                var shippingZones = Shipping.GetSortedEnabledZones(FeeLinesType.Shipping);
                var shippingMethods = shippingZones != null ? Shipping.GetPossibleShippingMethods(shippingZones, address) : null;
                // Each step runs only when the previous one produced a result, so a missing zone
                // list or method list leaves minOrderFee null.
                var minOrderFee = shippingMethods != null ? Shipping.GetMinAmountForOrder(shippingMethods, method, address, shippingMethodOption) : null;

                // Stays -1 when no minimum order amount is known.
                decimal progressPercentage = decimal.MinusOne;
                if(minOrderFee != null)
                {
                    if (cartTotal >= minOrderFee)
                    {
                        progressPercentage = 100;
                    }
                    else
                    {
                        // Below the minimum the percentage is the cart total over the minimum. For
                        // example, a total of 40 against a minimum of 50 gives 40 / 50 * 100 = 80.
                        // A minimum below 1 is divided as 1.
                        progressPercentage = Cart.GetCartTotal(CartName) / Math.Max(minOrderFee.GetValueOrDefault(), 1) * 100;
                    }                   
                }

                ProgressPercentage = progressPercentage;
                

                var isCartFlatRateRequirementHit = Cart.IsCartFlatRateRequirementHit(CartName);
                var isCartFreeShippingRequirementHit = Cart.IsCartFreeShippingRequirementHit(CartName);
                // The bar is shown when the cart reports either requirement, whether met or not;
                // null means that requirement does not apply.
                IsProgressVisible = (isCartFlatRateRequirementHit != null || isCartFreeShippingRequirementHit != null);

                // Only a flat-rate requirement applies: the minimum-order text is shown, and the
                // status follows whether it is met.
                if (isCartFlatRateRequirementHit != null && isCartFreeShippingRequirementHit == null)
                {
                    ProgressDescriptionText = string.Format(AppResource.DeliveryMinimumOrderProgressText, minOrderFee);
                    ProgressStatus = isCartFlatRateRequirementHit.GetValueOrDefault(false) ? CartProgressStatus.Success : CartProgressStatus.Unsuccess;
                }
                else if (isCartFlatRateRequirementHit != null)
                {
                    // Both requirements apply: the text is picked by the flat-rate result, and the
                    // status follows the free-shipping result.
                    ProgressDescriptionText = isCartFlatRateRequirementHit == true
                        ? string.Format(AppResource.DeliveryFreeShippingProgressText, minOrderFee)
                        : string.Format(AppResource.DeliveryMinimumOrderProgressText, minOrderFee);
                    ProgressStatus = isCartFreeShippingRequirementHit.GetValueOrDefault(false) ? CartProgressStatus.Success : CartProgressStatus.Unsuccess;
                }
                else if (isCartFreeShippingRequirementHit != null)
                {
                    // Only a free-shipping requirement applies: the free-shipping text is shown,
                    // with its own status.
                    ProgressDescriptionText = string.Format(AppResource.DeliveryFreeShippingProgressText, minOrderFee);
                    ProgressStatus = isCartFreeShippingRequirementHit.GetValueOrDefault(false) ? CartProgressStatus.Success : CartProgressStatus.Unsuccess;
                }
                else
                {
                    ProgressDescriptionText = AppResource.DeliveryDefaultProgressText;
                }
            }
            else
            {
                // Self pickup hides the bar and resets the percentage to zero.
                ProgressDescriptionText = AppResource.SelfPickupOrderProgressText;
                ProgressPercentage = 0m;
                IsProgressVisible = false;
            }
        }

        
        /// <summary>
        /// With no selected customer the page stays open. Otherwise the current category's
        /// visibility is checked against cached category visibilities, product trade agreements and
        /// the customer's price tags.
        /// </summary>
        private bool ShouldCurrentCategoryBeClosed()
        {
            var selectedUser = SelectedUser.User;

            if (selectedUser == null)
                return false;

            var categoryId = InitialParameter.CategoryId;
            var categoryVisibilityResults = PersonalizedCatalogRepository.GetCategoryVisibilities(Session.Supplier);
            var productTradeAgreements = PersonalizedCatalogRepository.GetProductTradeAgreements(Session.Supplier);
            var priceTags = PersonalizedCatalogService.GetPriceTagsForThisUser(selectedUser);
            
            var isVisible = PersonalizedCatalogService.IsCategoryVisible(categoryVisibilityResults, productTradeAgreements, priceTags, categoryId, selectedUser.Id, selectedUser.PriceTags, selectedUser);

            return !isVisible;
        }

        /// <summary>
        /// Stores the item even if no popup opens. The popup opens only for a catalog item that
        /// already has a selected option. The unit whose name equals that option is marked
        /// selected, and the list is rewrapped in a new collection so the binding shows the new
        /// marks.
        /// </summary>
        protected virtual void SelectAttributeOptionPopup(UomSelectionPopupParameter item)
        {
            SelectedItem = item;
            if (item.Item is ICatalogItemViewModel)
            {
                var itemTemp = (item.Item as ICatalogItemViewModel);
                SelectedItem.SelectedAttributeOption = itemTemp.SelectedVisibleAttributeOption;
                if (!string.IsNullOrEmpty(SelectedItem.SelectedAttributeOption))
                {
                    var uomList = SelectedItem.UomConversionItems;
                    foreach (var uomItem in uomList)
                    {
                        uomItem.IsSelected = uomItem.UnitOfMeasure == SelectedItem.SelectedAttributeOption;
                    }
                    SelectedItem.UomConversionItems = new ObservableCollection<UomConversionItem>(uomList);
                    CurrentBottomPopup = PopupType.UomConversionRate;
                    IsPopupVisible = true;
                }
            }
        }

        /// <summary>
        /// Hides the popup and writes the chosen option to the item stored by
        /// SelectAttributeOptionPopup. Other item types are ignored.
        /// </summary>
        protected virtual void SelectAttributeOption(string attributeOption)
        {
            IsPopupVisible = false;
            if (SelectedItem.Item is ICatalogItemViewModel)
            {
                (SelectedItem.Item as ICatalogItemViewModel).SelectedVisibleAttributeOption = attributeOption;
            }
        }

        /// <summary>
        /// Public so it can be re-run with isForced. Initialize calls it before the first list
        /// build.
        /// </summary>
        public async Task InitializeAvailableProductLicensesAsync(bool isForced = false)
        {
            AvailableProductLicenses = await ProductRepository.FetchAndCacheProductLicenseTypeAsync(Session.Supplier, isForced);
        }
    }
}
