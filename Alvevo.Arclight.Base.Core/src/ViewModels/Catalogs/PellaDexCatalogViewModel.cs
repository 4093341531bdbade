/*
 * Runs a catalog screen that lets the user browse categories and products for one cart, keeping a
 * stack of visited levels whose top entry decides what Items shows. Each category visit first
 * renders from the category cache or the repository (FirstLoad). It then renders again from
 * products fetched through the cooldown service (SecondLoad). Either render replaces Items only if
 * that category is still current. Search happens on a separate page; its database, advanced or
 * Lucene results come back under a sentinel category id pushed onto the same stack. Customer
 * switches, from and to locations, trade agreement validation and sorting all feed the same load
 * path, while subclasses decide how catalog items become row view models and how row state carries
 * over between renders. Initialize must run before any load, because it registers the
 * special-category lookups that the loads consult.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Comparers;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Force.DeepCloner;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Util;
using MvvmCross;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels.Catalogs
{
    /// <summary>
    /// Abstract catalog screen. Subclasses must supply AddToCart, ConvertToItemViewModels and
    /// PopulateItemWithPreviousValue. The rest handles navigation, loading, search, locations and
    /// sorting for one cart, named by CartName.
    /// </summary>
    public abstract class PellaDexCatalogViewModel : BasePriceViewModelWithResult<CatalogParameter, int?>, IAddToCartContainer
    {
        /// <summary>
        /// Sentinel category id for the search results page. It is pushed onto the navigation stack
        /// like a real category, but FirstLoad, ReloadAsync and PushCategory treat it specially so
        /// search results are not replaced by repository data.
        /// </summary>
        private const int _globalSearchCategoryId = -99;

        //Services
        protected ICooldownService Cooldown { get; }
        /// <summary>
        /// Each injected service is set once in the constructor and has no setter. Catalog holds
        /// the per-category product cache that FirstLoad, SecondLoad, the ProductUpdatedToDatabase
        /// handler and the Lucene search path all read and write, so every render on this page
        /// works from that one shared cache.
        /// </summary>
        protected ICatalogService Catalog { get; }
        protected IFeeService Shipping { get; }
        protected IPersonalizedCatalogService PersonalizedCatalogService { get; }
        protected IProductRepository ProductRepository { get; }
        protected IPersonalizedCatalogRepository PersonalizedCatalogRepository { get; }
        protected IProductIntegrityService ProductIntegrity { get; }

        /// <summary>
        /// Backing field for IsBusy. Initialize and the CatalogReload handler set it to true. It is
        /// set back to false by the download-popup guards, by late database search results, by the
        /// reload handler's two exits, and to the result's IsLoading flag when database search
        /// results arrive.
        /// </summary>
        private bool _isBusy;

        /// <summary>
        /// The overflow button is hidden only for a submission cart outside B2B.
        /// </summary>
        public bool IsOverflowButtonVisible
        {
            get
            {
                if (IsB2B)
                {
                    return true;
                }

                if (!UiUtils.IsSubmissionCart(this))
                {
                    return true;
                }

                return false;
            }
        }

        public PellaDexCatalogViewModel(
            ICooldownService cooldown,
            ICatalogService catalog,
            IFeeService shipping,
            IPersonalizedCatalogService personalizedCatalogService,
            IProductRepository productRepository,
            IPersonalizedCatalogRepository personalizedCatalogRepository,
            IProductIntegrityService productIntegrity,
            IBranchRepository branchRepository,
            ICartService cart,
            IProductManagerService productManager)
        {
            Cooldown = cooldown;
            Catalog = catalog;
            Shipping = shipping;
            PersonalizedCatalogService = personalizedCatalogService;
            ProductRepository = productRepository;
            PersonalizedCatalogRepository = personalizedCatalogRepository;
            ProductIntegrity = productIntegrity;
            // BranchRepository, Cart and ProductManager are assigned through private setters that
            // raise property-changed notifications. The Cart setter also notifies
            // CartDocumentType, because that property reads the cart service on each access.
            BranchRepository = branchRepository;
            Cart = cart;
            ProductManager = productManager;
            // These two services are not constructor parameters. They are resolved from the
            // MvvmCross IoC provider during construction, so both interfaces must already be
            // registered in the container when any subclass is created, or resolution fails in the
            // constructor.
            TradeAgreement = Mvx.IoCProvider.Resolve<ITradeAgreementService>();
            LuceneService = Mvx.IoCProvider.Resolve<ILuceneSearchService>();
        }

        private bool _onlyVariableProducts;
        private IBranchRepository _branchRepository;
        private ICartService _cart;
        private IProductManagerService _productManager;
        private ITradeAgreementService _tradeAgreement;
        private ILuceneSearchService _luceneService;

        /// <summary>
        /// When true, UpdateProductItems keeps only variable products. The setter only raises a
        /// notification and starts no reload, so the new value takes effect on the next FirstLoad,
        /// SecondLoad or search-results render.
        /// </summary>
        public bool OnlyVariableProducts
        {
            get { return _onlyVariableProducts; }
            set
            {
                if (_onlyVariableProducts == value)
                {
                    return;
                }

                _onlyVariableProducts = value;
                RaisePropertyChanged(() => OnlyVariableProducts);
            }
        }

        /// <summary>
        /// Starts as true, so every load drops discontinued products unless something turns it off.
        /// GetSearchParameter also passes the value to the search page, so search results are
        /// filtered the same way as category listings.
        /// </summary>
        private bool _hideDiscontinuedProducts = true;
        public bool HideDiscontinuedProducts
        {
            get
            {
                return _hideDiscontinuedProducts;
            }
            set
            {
                if (_hideDiscontinuedProducts == value)
                {
                    return;
                }

                _hideDiscontinuedProducts = value;
                RaisePropertyChanged(() => HideDiscontinuedProducts);
            }
        }


        /// <summary>
        /// InitializeAndLoadTopmostCategory sets it to 0 before the first push. GetSearchParameter
        /// compares it with CurrentCategoryId, so a search counts as global only while the root
        /// category is on screen.
        /// </summary>
        private int _topmostCategoryId;
        public int TopmostCategoryId
        {
            get
            {
                return _topmostCategoryId;
            }
            set
            {
                if (_topmostCategoryId == value)
                {
                    return;
                }

                _topmostCategoryId = value;
                RaisePropertyChanged(() => TopmostCategoryId);
            }
        }

        /// <summary>
        /// Full-text search counts as enabled when the catalog flag is set or any advanced search
        /// field is configured.
        /// </summary>
        public bool IsFullTextSearch =>
            Settings.CloudSettings?.SettingsCatalog?.EnableFullTextSearch == true ||
            Settings.CloudSettings?.Site?.Catalog?.ProductAdvancedSearchFields?.IsNullOrEmpty() == false;

        /// <summary>
        /// Initialize copies it from the initial parameter, and nothing in this class resets it.
        /// SearchCommand passes it to SearchAsync each time, so on a page opened for scanning every
        /// later search also asks the search page to start barcode scanning.
        /// </summary>
        private bool _startBarcodeScanning;
        public bool StartBarcodeScanning
        {
            get
            {
                return _startBarcodeScanning;
            }
            set
            {
                if (_startBarcodeScanning == value)
                {
                    return;
                }

                _startBarcodeScanning = value;
                RaisePropertyChanged(() => StartBarcodeScanning);
            }
        }

        /// <summary>
        /// Only Initialize reads it, together with StartBarcodeScanning, to decide whether to open
        /// the search page automatically once the view has had a moment to set up.
        /// </summary>
        private bool _startSearching;
        public bool StartSearching
        {
            get
            {
                return _startSearching;
            }
            set
            {
                if (_startSearching == value)
                {
                    return;
                }

                _startSearching = value;
                RaisePropertyChanged(() => StartSearching);
            }
        }

        /// <summary>
        /// Chooses which bottom popup the view shows while IsPopupVisible is true. ShowUserDetails
        /// sets it to the customer details popup. OnBack hides the popup without resetting this
        /// value, so the next show uses whatever is set then.
        /// </summary>
        private PopupType _currentBottomPopup;
        public PopupType CurrentBottomPopup
        {
            get
            {
                return _currentBottomPopup;
            }
            set
            {
                if (_currentBottomPopup == value)
                {
                    return;
                }

                _currentBottomPopup = value;
                RaisePropertyChanged(() => CurrentBottomPopup);
            }
        }

        /// <summary>
        /// Content of the popup window shown while IsPopupWindowVisible is true. The
        /// explicit-download guards in SearchAsync, PushCategoryAndLoad and ReloadAsync set it to
        /// the product download template. DismissPopupWindowCommandFunction hides the window and
        /// leaves this value as it is.
        /// </summary>
        private PopupTemplate _currentPopupWindow;
        public PopupTemplate CurrentPopupWindow
        {
            get
            {
                return _currentPopupWindow;
            }
            set
            {
                if (_currentPopupWindow == value)
                {
                    return;
                }

                _currentPopupWindow = value;
                RaisePropertyChanged(() => CurrentPopupWindow);
            }
        }

        /// <summary>
        /// Like the other command properties here, this expression-bodied property builds a new
        /// Command each time it is read. Bindings that re-read the property after a change
        /// notification therefore get a fresh instance.
        /// </summary>
        public ICommand DismissPopupWindowCommand => new Command(() =>
        {
            DismissPopupWindowCommandFunction();
        });


        /// <summary>
        /// The page title forwards to TitleProxy. Its setter notifies both Title and TitleProxy, so
        /// the header follows every PushCategory and PopCategory without any further code.
        /// </summary>
        public override string Title => TitleProxy;

        private string _titleProxy;
        public string TitleProxy
        {
            get
            {
                return _titleProxy;
            }
            set
            {
                if (string.Equals(_titleProxy, value, StringComparison.Ordinal))
                {
                    return;
                }

                _titleProxy = value;
                RaisePropertyChanged(() => Title);
                RaisePropertyChanged(() => TitleProxy);
            }
        }

        /// <summary>
        /// Subclasses may override this. The search flow, the messaging handlers and the download
        /// guards all set it through the property rather than the field, so an override sees every
        /// change.
        /// </summary>
        public virtual bool IsBusy
        {
            get
            {
                return _isBusy;
            }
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

        private bool _shouldShowShippingProgressBar;
        public bool ShouldShowShippingProgressBar
        {
            get
            {
                return _shouldShowShippingProgressBar;
            }
            set
            {
                if (_shouldShowShippingProgressBar == value)
                {
                    return;
                }

                _shouldShowShippingProgressBar = value;
                RaisePropertyChanged(() => ShouldShowShippingProgressBar);
            }
        }

        public bool IsDirect => AppConfiguration.IsDirectOrWhiteLabel;

        private string _currencySymbol;
        public string CurrencySymbol
        {
            get
            {
                return _currencySymbol;
            }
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

        /// <summary>
        /// ViewAppeared sets it once and nothing in this class resets it. It marks that the topmost
        /// category has already been pushed and loaded for this instance, so later appearances keep
        /// the stack and Items.
        /// </summary>
        private bool _hasViewAppeared;
        public bool HasViewAppeared
        {
            get
            {
                return _hasViewAppeared;
            }
            set
            {
                if (_hasViewAppeared == value)
                {
                    return;
                }

                _hasViewAppeared = value;
                RaisePropertyChanged(() => HasViewAppeared);
            }
        }

        /// <summary>
        /// Holds the id of the level on screen: a real category id, 0 for the root, a special
        /// category id, or the search sentinel -99. The setter also notifies the two special-page
        /// flags derived from it, so bindings on those update whenever the level changes.
        /// </summary>
        private int _currentCategoryId;
        public int CurrentCategoryId
        {
            get
            {
                return _currentCategoryId;
            }
            set
            {
                if (_currentCategoryId == value)
                {
                    return;
                }

                _currentCategoryId = value;
                RaisePropertyChanged(() => IsFrequentlyPurchasedProductPage);
                RaisePropertyChanged(() => IsMustSellPage);
                RaisePropertyChanged(() => CurrentCategoryId);
            }
        }

        /// <summary>
        /// When false, ViewAppearing forces the list layout whatever display mode is stored.
        /// SwitchView still toggles from the stored mode.
        /// </summary>
        private bool _viewToggleAvailable = true;
        public bool ViewToggleAvailable
        {
            get
            {
                return _viewToggleAvailable;
            }
            set
            {
                if (_viewToggleAvailable == value)
                {
                    return;
                }

                _viewToggleAvailable = value;
                RaisePropertyChanged(() => ViewToggleAvailable);
            }
        }

        private bool _toScrollToBottom = false;
        public bool ToScrollToBottom
        {
            get
            {
                return _toScrollToBottom;
            }
            set
            {
                if (_toScrollToBottom == value)
                {
                    return;
                }

                _toScrollToBottom = value;
                RaisePropertyChanged(() => ToScrollToBottom);
            }
        }

        public bool IsMultipleProductSelectionAllowed => InitialParameter.IsMultipleProductSelectionAllowed;

        /// <summary>
        /// Holds one CategoryNavigationItem per visited level. In this class only PushCategory and
        /// PopCategory change it, and after either runs the top entry matches CurrentCategoryId and
        /// TitleProxy. The bottom entry is the category the page opened on.
        /// </summary>
        private Stack<CategoryNavigationItem> _categoryNavigationStack = new Stack<CategoryNavigationItem>();
        public Stack<CategoryNavigationItem> CategoryNavigationStack
        {
            get
            {
                return _categoryNavigationStack;
            }
            set
            {
                if (Equals(CategoryNavigationStack, value))
                {
                    return;
                }

                _categoryNavigationStack = value;
                RaisePropertyChanged(() => CategoryNavigationStack);
            }
        }

        /// <summary>
        /// Built anew from the session's selected customer every time it is read, so it always
        /// reflects the session rather than a cached value. OnSelectedUserChanged raises its
        /// notification so bindings read it again. The positional flags go straight to FromWpUser;
        /// the fifth argument is true only when the app is neither direct nor white label.
        /// </summary>
        public SelectedUserItemViewModel SelectedUser => SelectedUserItemViewModel.FromWpUser(
            this,
            Session?.SelectedCustomer,
            false,
            false,
            !AppConfiguration.IsDirectOrWhiteLabel,
            false,
            false,
            false,
            null,
            false);

        /// <summary>
        /// The rows the view binds to. Renders replace the whole collection with a new sorted one
        /// rather than editing it in place. The exception is PushCategoryAndLoad, which clears the
        /// existing collection first so the old category disappears before the background loads
        /// finish.
        /// </summary>
        private ObservableCollection<IBoCatalogItemViewModel> _items = new ObservableCollection<IBoCatalogItemViewModel>();
        public ObservableCollection<IBoCatalogItemViewModel> Items
        {
            get
            {
                return _items;
            }
            set
            {
                if (Equals(Items, value))
                {
                    return;
                }

                _items = value;
                RaisePropertyChanged(() => Items);
            }
        }

        /// <summary>
        /// Closes this view model through navigation. Both close messages route here, so every
        /// catalog page still subscribed closes itself when either message is sent.
        /// </summary>
        public ICommand CloseAllCatalogPagesCommand => new Command(async () =>
        {
            await Navigation.Close(this);
        });

        /// <summary>
        /// Both special-page flags compare CurrentCategoryId with the special category enum values.
        /// FetchAndCacheAsync and OnSelectedUserChanged use them to choose the frequently purchased
        /// and must sell fetch paths instead of the normal category fetch.
        /// </summary>
        public bool IsFrequentlyPurchasedProductPage => CurrentCategoryId == (int)SpecialCategoryEnum.FrequentlyPurchased;
        public bool IsMustSellPage => CurrentCategoryId == (int)SpecialCategoryEnum.MustSell;

        /// <summary>
        /// Null until FetchAndCacheAsync runs for the root category. Each root fetch replaces it
        /// with the new trade agreement task, and nothing sets it back to null, so searches after
        /// the first root load await a task that has usually already finished.
        /// </summary>
        private Task _initialFetchTradeAgreementsTask;

        private Task InitialFetchTradeAgreementsTask
        {
            get
            {
                return _initialFetchTradeAgreementsTask;
            }
            set
            {
                if (Equals(_initialFetchTradeAgreementsTask, value))
                {
                    return;
                }

                _initialFetchTradeAgreementsTask = value;
                RaisePropertyChanged(() => InitialFetchTradeAgreementsTask);
            }
        }

        /// <summary>
        /// Initialize calls this after it registers the special-category logic. It adds the
        /// messaging subscriptions and records a category view for analytics, using
        /// CurrentCategoryId as it stands then and the category name from the initial parameter.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();

            SubscribeToMessagingCenter();

            AnalyticsServiceUtil.TrackViewCategory(Analytics, CurrentCategoryId, InitialParameter.CategoryName);
        }

        /// <summary>
        /// Removes the same six subscriptions that SubscribeToMessagingCenter adds, with the same
        /// message names and type arguments. MessagingCenter matches on both, so a subclass that
        /// subscribes to more messages in an override needs a matching unsubscribe here.
        /// </summary>
        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            MessagingCenter.Unsubscribe<object, WpUser>(this, "SelectedUserChanged");
            MessagingCenter.Unsubscribe<object>(this, "ShouldCloseViewsAfterPlacingOrder");
            MessagingCenter.Unsubscribe<object>(this, "ShouldCloseCatalogViews");
            MessagingCenter.Unsubscribe<object, IList<ICatalogItem>>(this, "SearchItemsAfterFetchReceived");
            MessagingCenter.Unsubscribe<object, IList<WpProduct>>(this, "ProductUpdatedToDatabase");
            MessagingCenter.Unsubscribe<object>(this, "CatalogReload");
        }

        /// <summary>
        /// Every handler registers this instance as subscriber. MessagingCenter delivers a message
        /// to each subscriber, so all catalog pages still subscribed react, not only the one on
        /// screen. Subclasses may override to add or replace handlers.
        /// </summary>
        protected virtual void SubscribeToMessagingCenter()
        {
            MessagingCenter.Subscribe<object, WpUser>(
                this,
                "SelectedUserChanged",
                (sender, newUser) =>
                {
                    OnSelectedUserChanged(sender, newUser);
                });

            MessagingCenter.Subscribe<object>(
                this,
                "ShouldCloseViewsAfterPlacingOrder",
                (sender) =>
                {
                    CloseAllCatalogPagesCommand.Execute(null);
                });

            MessagingCenter.Subscribe<object>(
                this,
                "ShouldCloseCatalogViews",
                (sender) =>
                {
                    CloseAllCatalogPagesCommand.Execute(null);
                });

            MessagingCenter.Subscribe<object, IList<ICatalogItem>>(
                this,
                "SearchItemsAfterFetchReceived",
                (sender, items) =>
                {
                    // Late search results are only applied while the search page is showing.
                    // Otherwise they would overwrite a category listing.
                    if (CurrentCategoryId == _globalSearchCategoryId)
                    {
                        IsBusy = false;
                        LoadFromSearchResultsFromDb(items);
                    }
                });

            MessagingCenter.Subscribe<object, IList<WpProduct>>(
                this,
                "ProductUpdatedToDatabase",
                (sender, items) =>
                {
                    // The shared cache is updated before the current category is rebuilt from it.
                    Catalog.UpdateProductsInCache(items);
                    SecondLoad(CurrentCategoryId);
                });

            MessagingCenter.Subscribe<object>(
                this,
                "CatalogReload",
                async (sender) =>
                {
                    // IsBusy is cleared whether or not the reload succeeds. Exceptions are
                    // swallowed here.
                    IsBusy = true;
                    try
                    {
                        await ReloadAsync();
                        IsBusy = false;
                    }
                    catch
                    {
                        IsBusy = false;
                    }
                });
        }

        /// <summary>
        /// Runs on every appearance, unlike the one-time load in ViewAppeared. It reapplies the
        /// display mode, the default incoterm and the trade agreement model, then refreshes the
        /// cart badge and the product license types in the background, so coming back to this page
        /// shows current cart totals.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // Gallery view is used only when toggling is available and the stored display mode is
            // gallery. In every other case the list layout is forced.
            IsGalleryView = ViewToggleAvailable ?
                Settings.CatalogDisplayMode == CatalogDisplayMode.GalleryView : false;

            IncotermSelectionBarViewModel.InitializeDefaultIncoterm("CatalogPage");

            // The model is refreshed here so the next UpdateProductItems call, which passes
            // TradeAgreementValidationModel to the repository, uses values for the current
            // customer.
            UpdateTradeAgreementValidationModel();

            RunInBackground(async () =>
            {
                UpdateDisplayCartInformation();

                await InitializeAvailableProductLicensesAsync();
            }, false, true);
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // The topmost category loads only on the first appearance. Later appearances keep the
            // navigation stack and items as they are.
            if (HasViewAppeared)
            {
                return;
            }

            HasViewAppeared = true;
            InitializeAndLoadTopmostCategory();
        }

        /// <summary>
        /// Renders from local data only: categories from the special logic or the repository, and
        /// products from the category cache or the repository, then conversion and sorting. Unlike
        /// SecondLoad it does not copy state from the rows already on screen. On the search page it
        /// returns at once so search results are left alone.
        /// </summary>
        public virtual void FirstLoad()
        {
            if (CurrentCategoryId == _globalSearchCategoryId)
            {
                return;
            }

            // The id is captured once at the start so the final comparison can tell whether the
            // user moved to another level while this load was running.
            var categoryId = CurrentCategoryId;
            var visibleCategories = UpdateCategoryItems(categoryId);

            var visibleProducts = UpdateProductItems(categoryId);

            // Categories come first in the combined list, but SortItemViewModels then orders
            // everything with the comparer for the configured sort mode.
            List<ICatalogItem> visibleItems = visibleCategories.Concat(visibleProducts).ToList();
            WpUser selectedUser = Session.SelectedCustomer;
            IList<IBoCatalogItemViewModel> itemVms = ConvertToItemViewModels(visibleItems, selectedUser);

            IList<IBoCatalogItemViewModel> sortedItemVm = SortItemViewModels(itemVms);

            // The category may change while this load runs in the background. Items are only
            // replaced if the user is still on the category that was loaded.
            if (categoryId == CurrentCategoryId)
            {
                Items = new ObservableCollection<IBoCatalogItemViewModel>(sortedItemVm);
            }
        }

        /// <summary>
        /// Renders after a fetch. A null fetchedProducts makes UpdateProductItems use the cache, so
        /// callers such as the location pickers and the ProductUpdatedToDatabase handler pass only
        /// the id to re-render from cache. On the search page it rebuilds the rows already shown
        /// instead, because there is no category data to read.
        /// </summary>
        public virtual void SecondLoad(int categoryId, IList<ICatalogItem> fetchedProducts = null)
        {
            if (categoryId == _globalSearchCategoryId)
            {
                UpdateSearchCatalogItems();
                return;
            }

            var visibleCategories = UpdateCategoryItems(categoryId);
            var visibleProducts = UpdateProductItems(categoryId, fetchedProducts);

            List<ICatalogItem> visibleItems = visibleCategories.Concat(visibleProducts).ToList();
            WpUser selectedUser = Session.SelectedCustomer;
            IList<IBoCatalogItemViewModel> itemVms = ConvertToItemViewModels(visibleItems, selectedUser);

            IList<IBoCatalogItemViewModel> sortedItemVm = SortItemViewModels(itemVms);
            // Same check as in FirstLoad: results for a category that is no longer current are
            // thrown away. Previous values from the items on screen are copied in before the
            // collection is swapped.
            if (categoryId == CurrentCategoryId)
            {
                PopulateItemsWithPreviousValuesIfNeeded(sortedItemVm);

                Items = new ObservableCollection<IBoCatalogItemViewModel>(sortedItemVm);
            }
        }

        /// <summary>
        /// Rebuilds the search results from the products already in Items, so a location change or
        /// a product update refreshes them for the current customer without running the search
        /// again. Only rows that are CatalogProductItemViewModel instances are kept, so category
        /// hits are dropped here. When Items is empty it returns and nothing changes.
        /// </summary>
        private void UpdateSearchCatalogItems()
        {
            if (Items.IsNullOrEmpty())
            {
                return;
            }

            List<ICatalogItem> visibleProducts = new List<ICatalogItem>();
            foreach (var item in Items)
            {
                if (item is CatalogProductItemViewModel vm)
                {
                    visibleProducts.Add(vm.Product);
                }
            }

            WpUser selectedUser = Session.SelectedCustomer;
            IList<IBoCatalogItemViewModel> itemVms = ConvertToItemViewModels(visibleProducts, selectedUser);
            IList<IBoCatalogItemViewModel> sortedItemVm = SortItemViewModels(itemVms);
            PopulateItemsWithPreviousValuesIfNeeded(sortedItemVm);
            Items = new ObservableCollection<IBoCatalogItemViewModel>(sortedItemVm);
        }

        /// <summary>
        /// Overload for callers that hold WpProduct lists. A null list does nothing here, whereas
        /// the other overload treats null as a request to use the cache. Otherwise the same product
        /// objects are wrapped in a new list of catalog items.
        /// </summary>
        public void SecondLoad(int categoryId, IList<WpProduct> wpProducts)
        {
            if (wpProducts == null)
            {
                return;
            }

            List<ICatalogItem> products = wpProducts.Cast<ICatalogItem>().ToList();

            SecondLoad(categoryId, products);
        }

        /// <summary>
        /// Runs before the view appears; the first category is pushed and loaded later, in
        /// ViewAppeared. All setup is in one try, so an exception in any step skips every step
        /// after it and goes to HandleException, and the returned task still completes normally.
        /// IsBusy is left true here.
        /// </summary>
        public override Task Initialize()
        {
            try
            {
                IsBusy = true;

                // Both flags come from the navigation parameter. If either is set, SearchCommand
                // runs by itself after the delay below and passes StartBarcodeScanning on to
                // SearchAsync.
                StartBarcodeScanning = InitialParameter.ShouldStartScanningImmediately;
                StartSearching = InitialParameter.ShouldStartSearchingImmediately;
                if (StartBarcodeScanning || StartSearching)
                {
                    // The short delay lets the view finish setting up before the search screen
                    // opens.
                    RunInBackground(async () =>
                    {
                        await Task.Delay(333);
                        SearchCommand.Execute(null);
                    });
                }

                // The incoterm is cleared on every initialize so a choice made on an earlier
                // screen is not carried over.
                Session.SetIncoterm(null);

                UpdateIsLocationVisible();
                // Special-category logic must be registered before any load, because
                // UpdateCategoryItems and UpdateProductItems look it up. Dictionary.Add throws if
                // Initialize runs twice on the same instance.
                SetSpecialCategoriesLogic();
                SetSpecialCategoryProductLogic();
                // Messaging subscriptions start here, before the view appears. SetValues then
                // writes the session customer into the cart and resolves both locations before the
                // first load reads them.
                SubscribeToEvents();
                SetValues();
            }

            catch (Exception e)
            {
                HandleException(e);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// FetchAndCacheAsync calls this at the start of every fetch. The four fetches run one
        /// after another and are always forced. The root-category branch of FetchAndCacheAsync runs
        /// the same four fetches in parallel with the caller's forced flag.
        /// </summary>
        protected async Task<bool> InvokeProductTradeAgreementApiAsync()
        {
            try
            {
                // With trade agreement visibility off, nothing is fetched and no session flag is
                // set, so turning the setting on later still triggers the first fetch.
                if (Settings?.CloudSettings?.SettingsCatalog?.IsEnableTradeAgreementVisibility != true)
                {
                    return true;
                }

                // Runs once per supplier per session. The flag is only set after all four fetches
                // succeed, so a failure lets the next call retry. Failures are handled here, and
                // the method still returns true.
                if (Session.IsTradeAgreementSuccessfullyFetched(CurrentSupplier))
                {
                    return true;
                }

                bool isForced = true;
                await PersonalizedCatalogRepository.FetchAndCacheProductTradeAgreementsAsync(CurrentSupplier, isForced, false);
                await PersonalizedCatalogRepository.FetchAndCachePriceBookAsync(CurrentSupplier, isForced);
                await PersonalizedCatalogRepository.FetchAndCacheProductVisibilitiesAsync(CurrentSupplier, isForced);
                await PersonalizedCatalogRepository.FetchAndCacheCategoryVisibilitiesAsync(CurrentSupplier, isForced);
                Session.SetIsTradeAgreementSuccessfullyFetched(CurrentSupplier, true);
            }

            catch (Exception e)
            {
                HandleException(e);
            }

            return true;
        }

        public virtual void InitializeAndLoadTopmostCategory()
        {
            // Topmost is 0, the root, whatever category the screen opens on. GetSearchParameter
            // treats search as global only when the current category equals it.
            TopmostCategoryId = 0;
            // The first stack entry uses the initial parameter's category id with the generic
            // catalog title. PopCategory never removes the bottom entry, so this level stays until
            // the page closes.
            PushCategoryAndLoad(InitialParameter.CategoryId, AppResource.Catalog);
        }

        public override bool OnBack()
        {
            // Back closes an open popup first. Otherwise it clears the advanced search state and
            // pops a category. False means the stack is at its root.
            if (IsPopupVisible)
            {
                IsPopupVisible = false;
                return true;
            }

            // Advanced filters and the large-result warning are cleared on every back step that
            // reaches here, not only when leaving the search page, so returning to search later
            // starts without them.
            AdvanceSearchParameters?.Clear();
            AdvanceSearchResultIsMoreThanHundred = false;
            return PopCategory();
        }

        public ICommand ToggleLocationCommand => new Command(() =>
        {
            ToggleLocation();
        });

        private void UpdateIsLocationVisible()
        {
            IsLocationVisible = Session.IsLocationVisible;
        }

        /// <summary>
        /// The new value is written to the session first and then copied back into
        /// IsLocationVisible, so the session holds the value that pages created later read in
        /// Initialize. The returned task is already complete, and the command ignores it.
        /// </summary>
        private Task ToggleLocation()
        {
            var isLocationVisible = !Session.IsLocationVisible;

            Session.SetLocationChange(isLocationVisible);
            UpdateIsLocationVisible();

            return Task.CompletedTask;
        }

        public ICommand ToggleSearchCommand => new Command(ToggleSearch);

        /// <summary>
        /// Flips only the search bar's visibility. IsSearchVisible starts as true, so the first tap
        /// hides the bar.
        /// </summary>
        private void ToggleSearch()
        {
            IsSearchVisible = !IsSearchVisible;
        }

        public ICommand SwitchViewCommand => new Command(() =>
        {
            SwitchView();
        });

        private bool _isGalleryView;
        public bool IsGalleryView
        {
            get
            {
                return _isGalleryView;
            }
            set
            {
                if (_isGalleryView == value)
                {
                    return;
                }

                _isGalleryView = value;
                RaisePropertyChanged(() => IsGalleryView);
            }
        }

        private void SwitchView()
        {
            CatalogDisplayMode mode = CatalogDisplayMode.ListView;

            // Switches from the persisted mode, not from IsGalleryView, which ViewAppearing forces
            // to list when toggling is unavailable.
            if (Settings.CatalogDisplayMode == CatalogDisplayMode.GalleryView)
            {
                mode = CatalogDisplayMode.ListView;
                IsGalleryView = false;
            }
            else if (Settings.CatalogDisplayMode == CatalogDisplayMode.ListView)
            {
                mode = CatalogDisplayMode.GalleryView;
                IsGalleryView = true;
            }

            // Only the persisted setting is saved in the background. IsGalleryView has already
            // changed above, so the layout switches before the save finishes. If the stored mode
            // is neither value, mode stays list, IsGalleryView is left unchanged, and list is
            // saved.
            RunInBackground(() =>
            {
                Settings.SetCatalogDisplayMode(mode);
            }, false, true);
        }

        public ICommand SwitchUsersCommand => new Command(async () =>
        {
            await SwitchUsersAsync();
        });

        public ICommand ShowUserDetailsCommand => new Command(ShowUserDetails);

        /// <summary>
        /// The customer page is opened through EnsureSingleNavigationAsync, like the other
        /// navigations here. The popup is hidden when that page returns, whether or not a customer
        /// was chosen, and a null result changes nothing else.
        /// </summary>
        private async Task SwitchUsersAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                var user = await Navigation.GoToCustomersPageAsync(NorroVoEnum.None);
                IsPopupVisible = false;

                //after choosing user
                if (user != null)
                {
                    // Selecting the same customer again does nothing. A new customer resets the
                    // incoterm, gets the trade agreement model before becoming the session
                    // customer, and updates the cart and both location selectors. On the search
                    // page, it leaves the search and clears the advanced filters.
                    if (SelectedUser.User?.Id != user.Id)
                    {
                        Session.SetIncoterm(null);

                        AnnotateTradeAgreementValidationModelIntoUser(user);
                        Session.SetSelectedCustomer(user);
                        SetSettings();
                        UpdateUserInCart(user);
                        // Both selectors read the session customer set above and the cart updated
                        // by UpdateUserInCart, so they must run after SetSelectedCustomer and
                        // UpdateUserInCart.
                        UpdateFromLocationSelector();
                        UpdateToLocationSelector();
                        if (CurrentCategoryId == _globalSearchCategoryId)
                        {
                            PopCategory();
                            AdvanceSearchParameters?.Clear();
                            AdvanceSearchResultIsMoreThanHundred = false;
                        }
                    }
                }
            });
        }

        private void UpdateUserInCart(WpUser customer)
        {
            // Update User Object in Cart
            Cart.UpdateCartCustomer(customer, CartName, true, false, true);
        }

        protected virtual void ShowUserDetails()
        {
            CurrentBottomPopup = PopupType.CustomerDetails;
            IsPopupVisible = true;
        }

        private bool _isLocationVisible = false;
        public bool IsLocationVisible
        {
            get
            {
                return _isLocationVisible;
            }
            set
            {
                if (_isLocationVisible == value)
                {
                    return;
                }

                _isLocationVisible = value;
                RaisePropertyChanged(() => IsLocationVisible);
            }
        }

        private bool _isFromLocationVisible = false;
        public bool IsFromLocationVisible
        {
            get
            {
                return _isFromLocationVisible;
            }
            set
            {
                if (_isFromLocationVisible == value)
                {
                    return;
                }

                _isFromLocationVisible = value;
                RaisePropertyChanged(() => IsFromLocationVisible);
            }
        }

        private string _fromLocationName;
        public string FromLocationName
        {
            get
            {
                return _fromLocationName;
            }
            set
            {
                if (string.Equals(_fromLocationName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _fromLocationName = value;
                RaisePropertyChanged(() => FromLocationName);
            }
        }

        /// <summary>
        /// The can-execute lambda reads CanSelectFromLocation each time the view queries it.
        /// Because the property returns a new Command on every read, raising a change for the
        /// command property makes bindings fetch a fresh instance whose check reflects the new
        /// value.
        /// </summary>
        public ICommand SelectFromLocationCommand => new Command(async () =>
        {
            await SelectFromLocationAsync();
        }, () => CanSelectFromLocation);

        private bool _isToLocationVisible = false;
        public bool IsToLocationVisible
        {
            get
            {
                return _isToLocationVisible;
            }
            set
            {
                if (_isToLocationVisible == value)
                {
                    return;
                }

                _isToLocationVisible = value;
                RaisePropertyChanged(() => IsToLocationVisible);
            }
        }

        private string _toLocationName;
        public string ToLocationName
        {
            get
            {
                return _toLocationName;
            }
            set
            {
                if (string.Equals(_toLocationName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _toLocationName = value;
                RaisePropertyChanged(() => ToLocationName);
            }
        }

        /// <summary>
        /// Same pattern as the from-location command. The CanSelectToLocation setter raises a
        /// change for this property so bindings pick up a new command whose check matches.
        /// </summary>
        public ICommand SelectToLocationCommand => new Command(async () =>
        {
            await SelectToLocationAsync();
        }, () => CanSelectToLocation);

        private bool _canSelectToLocation;
        public bool CanSelectToLocation
        {
            get
            {
                return _canSelectToLocation;
            }
            set
            {
                if (_canSelectToLocation == value)
                {
                    return;
                }

                _canSelectToLocation = value;

                // A little bit contrived to get the command to be started individually
                RaisePropertyChanged(() => SelectToLocationCommand);

                RaisePropertyChanged(() => CanSelectToLocation);
            }
        }

        private bool _canSelectFromLocation;
        public bool CanSelectFromLocation
        {
            get
            {
                return _canSelectFromLocation;
            }
            set
            {
                if (_canSelectFromLocation == value)
                {
                    return;
                }

                _canSelectFromLocation = value;
                // A little bit contrived to get the command to be started individually
                RaisePropertyChanged(() => SelectFromLocationCommand);

                RaisePropertyChanged(() => CanSelectFromLocation);
            }
        }

        /// <summary>
        /// Permission strings must match those in the user's capability set.
        /// </summary>
        public bool CanSelectBatches => Session.CurrentUser.Can("select_batches");

        /// <summary>
        /// Mirrors the cart's to-branch as UpdateToLocationSelector resolves it from the branch
        /// repository. It is null when the repository has no branch for the cart's to-branch id.
        /// </summary>
        private int? _toBranchId;
        public int? ToBranchId
        {
            get
            {
                return _toBranchId;
            }
            set
            {
                if (Equals(ToBranchId, value))
                {
                    return;
                }

                _toBranchId = value;
                RaisePropertyChanged(() => ToBranchId);
            }
        }

        /// <summary>
        /// Written only inside UpdateFromLocationSelector, through the field, because the property
        /// has no setter. It keeps its last resolved value when a later update finds no positive or
        /// known branch id, and GetBranchId and GetCatalogParameter read that value.
        /// </summary>
        private int? _fromBranchId;
        public virtual int? FromBranchId
        {
            get
            {
                return _fromBranchId;
            }
        }

        /// <summary>
        /// Offers every branch visible to the current user, sorted by name. The from-location
        /// picker differs: it offers only branches shown at checkout and alerts when there are
        /// none. An empty list here still opens the action sheet, with only Cancel to pick.
        /// </summary>
        private async Task SelectToLocationAsync()
        {
            IList<WpBranch> branches = GetBranchList();

            var locationNames = branches.Select((branch) => branch.Name).OrderBy((name) => name).ToArray();

            var toLocationName = await Dialog.ActionSheetAsync(
            AppResource.ToLocation,
            AppResource.Cancel,
            null,
            null,
            locationNames);

            // Picking Cancel or the branch already shown changes nothing. Names are matched back
            // to branches by exact string, so branches that share a name resolve to the first one.
            if (toLocationName == AppResource.Cancel || toLocationName == ToLocationName)
            {
                return;
            }

            var selectedBranch = branches.FirstOrDefault((branch) => branch.Name == toLocationName);
            // An unmatched name writes branch id 0 to the cart.
            Cart.UpdateCartToBranchId(selectedBranch?.Id ?? 0, CartName);

            // The selector is refreshed from the cart first, then the current level is rendered
            // again from cache, so the rows are rebuilt after the branch change.
            UpdateToLocationSelector();
            SecondLoad(CurrentCategoryId);
        }

        /// <summary>
        /// Visibility needs both a selected customer and a to-branch on the cart. Whether the user
        /// may pick depends only on the edit_locations capability. The branch name and id are
        /// looked up even while the selector is hidden.
        /// </summary>
        protected void UpdateToLocationSelector()
        {
            var hasToBranch = Cart.HasToBranch(CartName);
            var hasUser = SelectedUser?.User != null;

            IsToLocationVisible = hasUser && hasToBranch;
            CanSelectToLocation = Session.CurrentUser.Can("edit_locations");

            WpBranch toBranch = BranchRepository.GetBranch(CurrentSupplier, Cart.GetCartToBranchId(CartName));
            ToBranchId = toBranch?.Id;
            ToLocationName = toBranch?.Name;
        }
        /// <summary>
        /// Guards SelectFromLocationAsync against re-entry while its action sheet is open.
        /// </summary>
        private bool _isActionButtonPressed;

        private bool IsActionButtonPressed
        {
            get
            {
                return _isActionButtonPressed;
            }
            set
            {
                if (_isActionButtonPressed == value)
                {
                    return;
                }

                _isActionButtonPressed = value;
                RaisePropertyChanged(() => IsActionButtonPressed);
            }
        }

        private async Task SelectFromLocationAsync()
        {
            // Guard against double taps. The flag is held 200 ms after each exit path, so a tap
            // that arrives while the action sheet closes is ignored.
            if (IsActionButtonPressed)
            {
                return;
            }
            IsActionButtonPressed = true;
            IList<WpBranch> branches = GetBranchList();

            // Only branches flagged ShowAtCheckout are offered as sources, sorted by name.
            var locationNames = branches
                .Where((branch) => branch.ShowAtCheckout)
                .Select((branch) => branch.Name)
                .OrderBy((name) => name)
                .ToArray();

            // With no checkout branches, an alert is shown and the action sheet never opens. The
            // guard flag is still released after the delay.
            if (locationNames.IsNullOrEmpty())
            {
                Dialog.Alert(AppResource.NoLocations);
                await Task.Delay(200);
                IsActionButtonPressed = false;
                return;
            }

            var fromLocationName = await Dialog.ActionSheetAsync(
                    AppResource.FromLocation,
                    AppResource.Cancel,
                    null,
                    null,
                    locationNames);

            if (fromLocationName == AppResource.Cancel || fromLocationName == FromLocationName)
            {
                await Task.Delay(200);
                IsActionButtonPressed = false;
                return;
            }

            var selectedBranch = branches.FirstOrDefault((branch) => branch.Name == fromLocationName);
            Cart.UpdateCartFromBranchId(selectedBranch?.Id ?? 0, CartName);
            // Mark the from-location as picked by hand. This stops UpdateFromLocationSelector from
            // defaulting it back to the van-rep or customer branch.
            Cart.UpdateCartIsFromLocationChangedOnce(CartName, true);

            UpdateFromLocationSelector();
            // The cart and selector already show the new branch, so this re-render from cache
            // rebuilds the rows for it. The guard flag is released only after the render and the
            // delay.
            SecondLoad(CurrentCategoryId);
            await Task.Delay(200);
            IsActionButtonPressed = false;
        }

        /// <summary>
        /// Example: a van sales rep whose branch is 7, on MainCart, who has not picked a location
        /// by hand, with a selected customer in branch 3 and document type Sales Order. With the
        /// van-branch default setting off, cartBranchId becomes 3. With it on, or with any other
        /// document type, it becomes 7. That branch is then looked up and written back to the cart.
        /// </summary>
        protected void UpdateFromLocationSelector()
        {
            bool hasFromBranch = Cart.HasFromBranch(CartName);
            var hasUser = SelectedUser?.User != null;

            IsFromLocationVisible = hasUser && hasFromBranch;
            CanSelectFromLocation = Session.CurrentUser.Can("edit_locations");

            // A missing document type becomes an empty string, so the sales-order check simply
            // gives false.
            string documentType = Cart.GetCartDocumentType(CartName) ?? string.Empty;
            int cartBranchId = Cart.GetCartFromBranchId(CartName);
            // Cart type is found by substring match on CartName, ignoring case.
            var isMainCart = CartName.Contains("MainCart", StringComparison.OrdinalIgnoreCase);
            var isSalesOrderCart = CartName.Contains("take_count_take_order", StringComparison.OrdinalIgnoreCase);
            var isCreatingSalesOrder = documentType.Contains("Sales Order", StringComparison.OrdinalIgnoreCase);
            var isVanSalesCurrentUser = Session.CurrentUser.IsVanSalesRep;
            var isFromLocationChangedOnce = Cart.GetCartIsFromLocationChangedOnce(CartName);

            // For a van sales rep on the main or take-order cart, until the from-location is
            // picked by hand, the default comes from the rep's branch. For a sales order with the
            // van-branch default turned off, it comes from the customer's branch instead.
            if (isVanSalesCurrentUser && (isMainCart || isSalesOrderCart)
                && !isFromLocationChangedOnce && Session.SelectedCustomer != null)
            {
                if (!Settings.CloudSettings.SettingsStock.ShouldSalesOrderFromBranchDefaultToVanBranch
                    && isCreatingSalesOrder)
                {
                    cartBranchId = Session.SelectedCustomer.BranchId;
                }
                else
                {
                    cartBranchId = Session.CurrentUser.BranchId;
                }
            }

            // Non-positive or unknown branch ids leave the current from-branch unchanged. The cart
            // is only written once a real branch has been resolved.
            if (cartBranchId <= 0)
            {
                return;
            }

            WpBranch fromBranch = BranchRepository.GetBranch(CurrentSupplier, cartBranchId);
            if (fromBranch == null)
            {
                return;
            }
            // The backing field is set directly because FromBranchId has only a getter. No change
            // notification is raised for it.
            _fromBranchId = fromBranch?.Id;
            FromLocationName = fromBranch?.Name;

            // FromBranchId has a value here, because the method has already returned when the
            // branch lookup gave null.
            Cart.UpdateCartFromBranchId(FromBranchId.Value, CartName);
        }

        private bool _isSearchVisible = true;

        public bool IsSearchVisible
        {
            get
            {
                return _isSearchVisible;
            }
            set
            {
                if (_isSearchVisible == value)
                {
                    return;
                }

                _isSearchVisible = value;
                RaisePropertyChanged(() => ToggleSearchCommand);
                RaisePropertyChanged(() => IsSearchVisible);
            }
        }

        /// <summary>
        /// Holds the last search text. GetSearchParameter sends it back only while the search page
        /// is showing, so searching again from the results continues from the same text.
        /// PopCategory and category-type search results clear it.
        /// </summary>
        private string _searchText;

        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _searchText = value;
                RaisePropertyChanged(() => SearchText);
            }
        }

        /// <summary>
        /// Always asks for barcode scanning. SearchCommand passes StartBarcodeScanning instead.
        /// </summary>
        public ICommand ScanBarcodeCommand => new Command(async () =>
        {
            await SearchAsync(true);
        });

        public ICommand SearchCommand => new Command(async () =>
        {
            await SearchAsync(StartBarcodeScanning);
        });

        protected virtual CatalogSearchParameter GetSearchParameter(bool startBarcodeScanning = false)
        {
            // Outside the search page, search is scoped to the current category with empty text.
            // On the search page, the previous text is carried over and the category is 0.
            var categoryId = CurrentCategoryId == _globalSearchCategoryId ? 0 : CurrentCategoryId;
            var searchText = CurrentCategoryId == _globalSearchCategoryId ? SearchText : string.Empty;
            // Example with TopmostCategoryId 0: on the root, IsGlobalSearch is true and CategoryId
            // is 0. Inside category 12 it is false and CategoryId is 12 with empty text. On the
            // search page (-99) it is false, and CategoryId becomes 0 with the last search text.
            // Existing advanced filters are copied into a new list, or passed as null when there
            // are none.
            CatalogSearchParameter parameter = new CatalogSearchParameter
            {
                TopmostCategoryId = TopmostCategoryId,
                IsGlobalSearch = CurrentCategoryId == TopmostCategoryId,
                CategoryId = categoryId,
                CartName = CartName,
                SearchText = searchText,
                StartBarcodeScanning = startBarcodeScanning,
                ViewModelMode = Mode.DefaultView,
                HideDiscontinuedProducts = HideDiscontinuedProducts,
                TradeAgreementValidationModel = GetTradeAgreementValidationModel(),
                ExistingAdvanceSearchParameter = AdvanceSearchParameters?.ToList()
            };

            return parameter;
        }

        protected virtual async Task SearchAsync(bool startBarcodeScanning = false)
        {
            // When an explicit catalog download is required, the download popup is shown instead
            // of search. ReloadAsync and PushCategoryAndLoad use the same guard.
            if (IsCatalogExplicitDownloadRequired)
            {
                IsBusy = false;
                CurrentPopupWindow = PopupTemplate.ProductDownload;
                IsPopupWindowVisible = true;
                return;
            }

            await EnsureSingleNavigationAsync(async () =>
            {
                var parameter = GetSearchParameter(startBarcodeScanning);
                // The first search after opening the root may wait here until the root trade
                // agreement fetch finishes. Later searches await a task that is normally already
                // complete.
                if (InitialFetchTradeAgreementsTask != null)
                {
                    await InitialFetchTradeAgreementsTask;
                }

                // Navigate waits until the search page closes and returns its result.
                CatalogSearchResult result = await Navigation.Navigate<CatalogSearchViewModel, CatalogSearchParameter, CatalogSearchResult>(parameter);

                // The loading indicator is hidden here whatever the search page returned,
                // including when no result came back.
                Dialog.HideLoading();

                if (result == null)
                {
                    return;
                }

                // Each result type loads differently. Database results carry their items. Advanced
                // results also restore the filter chips and the over-100 warning. Lucene results
                // reload from ids. Any other result navigates to a category.
                if (result is CatalogSearchFromDbResult resultFromDb)
                {
                    // For database results, IsBusy follows the result's IsLoading flag. When more
                    // results arrive later through the SearchItemsAfterFetchReceived message, that
                    // handler clears IsBusy, but only while the search page is still current.
                    IsBusy = resultFromDb.IsLoading;
                    SearchText = resultFromDb.SearchText;

                    PushCategoryAndLoad(resultFromDb);

                    PostSearch(resultFromDb);
                }
                else if (result is CatalogAdvanceSearchResult advanceSearchResult)
                {
                    PushCategoryAndLoad(advanceSearchResult);
                    AdvanceSearchParameters = advanceSearchResult.ProductAdvanceSearchFields.ToObservableCollection();
                    AdvanceSearchResultIsMoreThanHundred = advanceSearchResult.ResultCountIsMoreThanHundred;
                }
                else if (result is CatalogLuceneSearchResult luceneSearchResult)
                {
                    SearchText = luceneSearchResult.SearchText;
                    PushCategoryAndLoad(luceneSearchResult);
                }
                else
                {
                    SearchText = string.Empty;

                    PushCategoryAndLoad(result.CategoryId, result.CategoryName);
                }
            });
        }

        /// <summary>
        /// Empty hook that subclasses can override. SearchAsync calls it after database results
        /// have been pushed and rendered.
        /// </summary>
        protected virtual void PostSearch(CatalogSearchFromDbResult resultFromDb)
        {
        }

        /// <summary>
        /// Empty hook that subclasses can override. The database path calls it right after
        /// rendering, and the Lucene path calls it at the end of its background work.
        /// </summary>
        protected virtual void SearchResultAdditionalLogic(CatalogSearchResult searchResult)
        {
        }

        /// <summary>
        /// Pushes the result's category and renders its items at once. No fetch or cooldown runs.
        /// Row state is copied over in LoadFromSearchResultsFromDb.
        /// </summary>
        protected void PushCategoryAndLoad(CatalogSearchFromDbResult result)
        {
            var categoryId = result.CategoryId;
            var categoryName = result.CategoryName;
            List<ICatalogItem> searchResultItems = result.SearchResultItems.ToList();
            PushCategory(categoryId, categoryName);
            LoadFromSearchResultsFromDb(searchResultItems);
            SearchResultAdditionalLogic(result);
        }

        /// <summary>
        /// Unlike the category path, Items is not cleared first. The previous rows stay visible
        /// until LoadBasedOnLucene replaces them in the background.
        /// </summary>
        protected void PushCategoryAndLoad(CatalogLuceneSearchResult result)
        {
            var categoryId = result.CategoryId;
            var categoryName = result.CategoryName;
            List<LuceneSearchResult> items = result.SearchResultItems;

            PushCategory(categoryId, categoryName);

            RunInBackground(async () =>
            {
                // First render from locally stored products. Missing ones are then fetched, the
                // cache is updated or pruned, and the list is rendered again, but only if the
                // search page is still current.
                LoadBasedOnLucene(items);

                // With no hits, nothing is fetched and the empty first render stands. The hook
                // below still runs.
                if (items.Count != 0)
                {
                    // Ids are converted with Convert.ToInt32, which throws on a non-numeric id.
                    var productIds = items.Where(x => !x.IsCategory).Select(y => Convert.ToInt32(y.Id)).ToList();

                    IList<WpProduct> existingProducts = ProductRepository.GetProducts(
                        Session.Supplier,
                        productIds.ToList(),
                        true);

                    IList<WpProduct> products = await ProductRepository.FetchAndCacheProductsAsync(
                        Session.Supplier,
                        productIds,
                        existingProducts);

                    Catalog.UpdateProductsInCache(products);

                    Catalog.InvalidateAndDeleteProductsFromCache(products, existingProducts);

                    if (CurrentCategoryId == categoryId)
                    {
                        LoadBasedOnLucene(items);
                    }
                }

                SearchResultAdditionalLogic(result);
            });
        }

        /// <summary>
        /// Shared by the database result path and the late-results message. It copies state from
        /// the rows on screen before swapping collections, so rows that appear in both the first
        /// batch and a later one keep what they held.
        /// </summary>
        public void LoadFromSearchResultsFromDb(IList<ICatalogItem> searchResultItems)
        {
            WpUser selectedUser = Session.SelectedCustomer;
            IList<IBoCatalogItemViewModel> itemVms = ConvertToItemViewModels(searchResultItems, selectedUser);

            IList<IBoCatalogItemViewModel> sortedItemVm = SortItemViewModels(itemVms);

            PopulateItemsWithPreviousValuesIfNeeded(sortedItemVm);

            Items = new ObservableCollection<IBoCatalogItemViewModel>(sortedItemVm);
        }

        /// <summary>
        /// Picks the category hits by IsCategory and loads them from the repository in one call.
        /// </summary>
        private IList<WpCategory> GetCategoriesBasedOnSearch(List<LuceneSearchResult> results)
        {
            var catIds = results.Where(x => x.IsCategory == true).Select(y => Convert.ToInt32(y.Id)).ToList();
            return ProductRepository.GetCategories(
                Session.Supplier,
                catIds);
        }

        /// <summary>
        /// Product hits are read from local storage only. Products not stored yet are missing from
        /// the first render until PushCategoryAndLoad fetches them and renders again.
        /// </summary>
        private IList<WpProduct> GetLocalProductsBasedOnSearch(List<LuceneSearchResult> results)
        {
            var prodIds = results.Where(x => x.IsCategory == false).Select(y => Convert.ToInt32(y.Id)).ToList();
            return ProductRepository.GetProducts(
                Session.Supplier,
                prodIds,
                true);
        }

        /// <summary>
        /// Categories are added before products, then the combined list is converted for the
        /// session customer, sorted by the configured comparer, and given previous row state before
        /// Items is replaced.
        /// </summary>
        public void LoadBasedOnLucene(List<LuceneSearchResult> items)
        {
            IList<WpCategory> cats = GetCategoriesBasedOnSearch(items);
            IList<WpProduct> prods = GetLocalProductsBasedOnSearch(items);
            var res = new List<ICatalogItem>();
            res.AddRange(cats);
            res.AddRange(prods);

            WpUser selectedUser = Session.SelectedCustomer;
            IList<IBoCatalogItemViewModel> itemVms = ConvertToItemViewModels(res, selectedUser);

            IList<IBoCatalogItemViewModel> sortedItemVm = SortItemViewModels(itemVms);

            PopulateItemsWithPreviousValuesIfNeeded(sortedItemVm);

            Items = new ObservableCollection<IBoCatalogItemViewModel>(sortedItemVm);
        }

        /// <summary>
        /// Evaluated on every read. Each read builds a trade agreement model and asks the service
        /// whether validation is enabled. The TradeAgreement setter raises this property's
        /// notification.
        /// </summary>
        public bool IsIncotermEnable => IsIncotermEnabled();

        private IncotermSelectionBarViewModel _incotermSelectionBarViewModel = new IncotermSelectionBarViewModel();
        public IncotermSelectionBarViewModel IncotermSelectionBarViewModel
        {
            get
            {
                return _incotermSelectionBarViewModel;
            }
            set
            {
                if (Equals(_incotermSelectionBarViewModel, value))
                {
                    return;
                }

                _incotermSelectionBarViewModel = value;
                RaisePropertyChanged(() => IncotermSelectionBarViewModel);
            }
        }

        /// <summary>
        /// Order matters here. The category is pushed first so both background loads compare
        /// against the new CurrentCategoryId, and Items is cleared so the previous level is not
        /// shown while they run. When the explicit-download popup is shown instead, the category
        /// still stays pushed and Items stays empty.
        /// </summary>
        protected virtual void PushCategoryAndLoad(int categoryId, string categoryName)
        {
            PushCategory(categoryId, categoryName);

            Items.Clear();

            if (IsCatalogExplicitDownloadRequired)
            {
                IsBusy = false;
                CurrentPopupWindow = PopupTemplate.ProductDownload;
                IsPopupWindowVisible = true;
                return;
            }

            RunInBackground(FirstLoad);
            RunInBackground(async () =>
            {
                // The delay starts before the cooldown runs. Awaiting it inside the callback means
                // SecondLoad comes at least 500 ms after FirstLoad was queued, so the fetched
                // result does not race the cached first render.
                Task delay = Task.Delay(500);
                // The cached raw products are read straight away and passed to FetchAndCacheAsync
                // as the current set for the fetch.
                var products = GetCurrentCategoryRawProducts(categoryId);
                bool isForced = false;
                // The cooldown key is per supplier and per category. Repeated visits within the
                // window of 30 passed here skip the network fetch and keep the cached FirstLoad
                // result.
                await Cooldown.Run(
                    Session.Supplier,
                    $"catalog_category_{categoryId}",
                    async () =>
                     {
                         await delay;
                         IList<ICatalogItem> items = await FetchAndCacheAsync(products, isForced);
                         // SecondLoad checks the category again before it assigns Items, so a late
                         // fetch for a category the user has left is dropped.
                         SecondLoad(categoryId, items);
                     },
                    30,
                    InitialParameter.PrepopulateStockCountQuantity);
            });
        }

        protected void PushCategory(int categoryId, string categoryName)
        {
            // While on the search sentinel, pushing another search is ignored, so the stack never
            // holds two search entries. Pushing a real category first pops the search entry, so
            // Back skips over the search results.
            if (CurrentCategoryId == _globalSearchCategoryId)
            {
                if (categoryId == _globalSearchCategoryId)
                {
                    return;
                }

                CategoryNavigationStack.Pop();
            }

            TitleProxy = categoryName;
            CurrentCategoryId = categoryId;

            CategoryNavigationStack.Push(
                new CategoryNavigationItem(categoryId, categoryName));
        }

        protected bool PopCategory()
        {
            // The bottom stack entry is the topmost category and is never popped. Returning false
            // lets the caller close the page instead.
            if (CategoryNavigationStack.Count > 1)
            {
                CategoryNavigationStack.Pop();

                CurrentCategoryId = CategoryNavigationStack.Peek().CategoryId;
                TitleProxy = CategoryNavigationStack.Peek().CategoryName;
                SearchText = string.Empty;

                // Only the cached FirstLoad runs on the way back. No fetch or cooldown is started,
                // so the parent category shows whatever is already cached.
                RunInBackground(() =>
                {
                    FirstLoad();
                });

                return true;
            }

            return false;
        }

        public virtual ICommand ShowFilterCommand => new Command(async () =>
        {
            await SortFilterSelectionAsync();
        });

        /// <summary>
        /// Subclasses may override the list. The labels appear as they are in the sort sheet, and
        /// SortFilterSelectionAsync removes "Stock Status" by exact text, so an override must keep
        /// that spelling for the removal to work.
        /// </summary>
        public virtual List<string> SortingOptions =>
            _sortingOptions;

        List<string> _sortingOptions = new List<string>
        {
            "Default",
            "Name",
            "SKU",
            "Price: Low To High",
            "Price: High To Low",
            "Stock Status"
        };

        protected virtual async Task SortFilterSelectionAsync()
        {
            // A copy is taken so removing the stock status option never changes SortingOptions.
            var options = new List<string>(SortingOptions);

            // Remove Stock status sorting for the user who does not have customer data, e.g. admin.
            if (!SelectedUser.HasCustomer)
            {
                options.Remove("Stock Status");
            }

            string option = await Dialog.ActionSheetAsync(
                AppResource.SortBy,
                AppResource.Cancel,
                null,
                null,
                options.ToArray());

            if (option == AppResource.Cancel)
            {
                return;
            }

            // The chosen label is handed straight to the comparer, so these strings must match
            // what the comparer expects.
            var comparer = new BoCatalogItemViewModelComparer(option);
            // The sort applies only to the rows on screen. The next render sorts again with
            // SortItemViewModels and the catalog sort mode from settings, so the user's choice is
            // not kept across loads.
            List<IBoCatalogItemViewModel> result =
                Items.OrderBy((vm) => vm, comparer).ToList();

            Items = new ObservableCollection<IBoCatalogItemViewModel>(result);
        }

        /// <summary>
        /// Falls back to MainCart when there is no initial parameter or it names no cart.
        /// UpdateFromLocationSelector tells cart kinds apart by substrings of this name, and
        /// SetValues compares it exactly against the consumer sales order cart name.
        /// </summary>
        public virtual string CartName => InitialParameter?.CartName ?? "MainCart";

        public string CartDocumentType => Cart.GetCartDocumentType(CartName);

        private string _displayCartTotal;
        public virtual string DisplayCartTotal
        {
            get
            {
                return _displayCartTotal;
            }
            set
            {
                if (string.Equals(_displayCartTotal, value, StringComparison.Ordinal))
                {
                    return;
                }

                _displayCartTotal = value;
                RaisePropertyChanged(() => DisplayCartTotal);
            }
        }

        private string _displayCartLineItemQuantity;
        public virtual string DisplayCartLineItemQuantity
        {
            get
            {
                return _displayCartLineItemQuantity;
            }
            set
            {
                if (string.Equals(_displayCartLineItemQuantity, value, StringComparison.Ordinal))
                {
                    return;
                }

                _displayCartLineItemQuantity = value;
                RaisePropertyChanged(() => DisplayCartLineItemQuantity);
            }
        }

        /// <summary>
        /// SelectItem ignores taps while this is true. The setter also notifies SelectItemCommand,
        /// so bindings fetch a new command instance.
        /// </summary>
        private bool _isAddToCartBusy;
        public bool IsAddToCartBusy
        {
            get
            {
                return _isAddToCartBusy;
            }
            set
            {
                if (_isAddToCartBusy == value)
                {
                    return;
                }

                _isAddToCartBusy = value;
                RaisePropertyChanged(() => SelectItemCommand);
                RaisePropertyChanged(() => IsAddToCartBusy);
            }
        }

        public ICommand GoToCartCommand => new Command(() =>
        {
            GoToCart();
        });

        /// <summary>
        /// Hands the tapped row to the subclass's AddToCart. The base class adds nothing itself.
        /// </summary>
        public ICommand AddToCartCommand => new Command<IBoCatalogItemViewModel>((item) =>
        {
            AddToCart(item);
        });

        public ICommand SelectAttributeOptionPopupCommand => new Command<UomSelectionPopupParameter>((i) =>
        {
            SelectAttributeOptionPopup(i);
        });

        public ICommand SelectAttributeOptionCommand => new Command<string>((i) =>
        {
            SelectAttributeOption(i);
        });

        /// <summary>
        /// Empty in the base. Subclasses that show attribute option popups override this and
        /// SelectAttributeOption.
        /// </summary>
        protected virtual void SelectAttributeOptionPopup(UomSelectionPopupParameter item)
        {
        }

        protected virtual void SelectAttributeOption(string attributeOption)
        {
        }

        /// <summary>
        /// Opens the cart page for this page's CartName in default mode. Navigation goes through
        /// EnsureSingleNavigationAsync inside RunInForeground.
        /// </summary>
        protected virtual void GoToCart()
        {
            RunInForeground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    await Navigation.Navigate<CartViewModel, CartParameter>(new CartParameter(Mode.DefaultView)
                    {
                        CartName = CartName
                    });
                });
            }, false);
        }

        /// <summary>
        /// isForced defaults to false, so ViewAppearing and customer changes both use the
        /// repository's normal fetch for license types.
        /// </summary>
        protected async Task InitializeAvailableProductLicensesAsync(bool isForced = false)
        {
            await ProductRepository.FetchAndCacheProductLicenseTypeAsync(Session.Supplier, isForced);
        }

        /// <summary>
        /// Called from ViewAppearing and after a customer change. Only the badge quantity is set
        /// here. DisplayCartTotal is left as it is.
        /// </summary>
        protected void UpdateDisplayCartInformation()
        {
            bool shouldDisplayPricesInclusiveOfTax = Settings.SiteMeta?.Store?.Meta?.ShouldDisplayPricesInclusiveOfTax == true;
            CartInformation cartInformation = Cart.GetCartInformation(CartName, shouldDisplayPricesInclusiveOfTax);
            // The badge shows the line item total taken from cart information. Prices include tax
            // only when the store setting says so.
            decimal total = cartInformation.TotalLineItem;
            DisplayCartLineItemQuantity = Cart.GetCartBadgeItemQuantity(total);
        }

        #region OverlayView Methods

        public ICommand GoToStockCountCartCommand => new Command(async () =>
        {
            await GoToStockCountCartAsync();
        });

        /// <summary>
        /// Closes this page instead of opening another one, so navigation returns to the previous
        /// page on the stack.
        /// </summary>
        private async Task GoToStockCountCartAsync()
        {
            await Navigation.Close(this);
        }
        #endregion

        #region AdvanceSearch

        /// <summary>
        /// Null until an advanced search result arrives or a chip is removed, which is why callers
        /// use ?. on it. Assigning a new collection also notifies
        /// ShouldShowAdvanceSearchParameterBar, so the chip bar shows or hides with each
        /// assignment.
        /// </summary>
        public ObservableCollection<ProductAdvanceSearchFieldItemViewModel> AdvanceSearchParameters
        {
            get
            {
                return _advanceSearchParameters;
            }
            set
            {
                if (Equals(AdvanceSearchParameters, value))
                {
                    return;
                }

                _advanceSearchParameters = value;
                RaisePropertyChanged(() => ShouldShowAdvanceSearchParameterBar);
                RaisePropertyChanged(() => AdvanceSearchParameters);
            }
        }

        /// <summary>
        /// True only for a collection that is neither null nor empty.
        /// </summary>
        public bool ShouldShowAdvanceSearchParameterBar => !AdvanceSearchParameters.IsNullOrEmpty();

        /// <summary>
        /// Set from advanced search results, and cleared by back steps, customer switches on the
        /// search page and the warning's close command.
        /// </summary>
        private bool _advanceSearchResultIsMoreThanHundred = false;
        public bool AdvanceSearchResultIsMoreThanHundred
        {
            get
            {
                return _advanceSearchResultIsMoreThanHundred;
            }
            set
            {
                if (_advanceSearchResultIsMoreThanHundred == value)
                {
                    return;
                }

                _advanceSearchResultIsMoreThanHundred = value;
                RaisePropertyChanged(() => AdvanceSearchResultIsMoreThanHundred);
            }
        }

        public ICommand HideLargeAdvanceSearchResultWarningCommand => new Command(() =>
        {
            HideLargeAdvanceSearchResultWarning();
        });

        /// <summary>
        /// Removes the tapped filter chip and runs the advanced search again with the chips that
        /// remain.
        /// </summary>
        public ICommand RemoveAdvanceSearchParameterCommand => new Command((productAdvanceSearchFieldItem) =>
        {
            RemoveAdvanceSearchParameterAsync((ProductAdvanceSearchFieldItemViewModel)productAdvanceSearchFieldItem);
        });

        private void HideLargeAdvanceSearchResultWarning()
        {
            AdvanceSearchResultIsMoreThanHundred = false;
        }

        private ObservableCollection<ProductAdvanceSearchFieldItemViewModel> _advanceSearchParameters = null;

        /// <summary>
        /// Chips are matched by Name, so every chip with that name is removed at once. Example:
        /// with chips A, B and C, removing B searches Lucene on A and C and shows the hits through
        /// the same push-and-load path as a fresh advanced result. Removing the only chip opens the
        /// search page with an empty filter list.
        /// </summary>
        private async void RemoveAdvanceSearchParameterAsync(ProductAdvanceSearchFieldItemViewModel productAdvanceSearchFieldItem)
        {
            var parameters = AdvanceSearchParameters.ToList();

            AdvanceSearchParameters = parameters
                .Where(parameter => parameter.Name != productAdvanceSearchFieldItem.Name)
                .ToObservableCollection();

            // Removing the last chip reopens the search screen instead of running an empty
            // advanced search.
            if (AdvanceSearchParameters.Count == 0)
            {
                await SearchAsync();
                return;
            }

            RunInBackground(() =>
            {
                try
                {
                    // The analyzer is switched to whitespace before querying. This is the Lucene
                    // 4.8 analyzer that splits only on whitespace, so field values are not
                    // lower-cased or stemmed.
                    _luceneService.SwitchAnalyzer(new WhitespaceAnalyzer(LuceneVersion.LUCENE_48), CurrentSupplier.Subdomain);

                    List<LuceneSearchResult> results = _luceneService.AdvancedSearch(AdvanceSearchParameters).ToList();

                    // The warning shows when there are 100 or more results, not strictly more than
                    // 100.
                    bool resultIsMoreThanOneHundred = results.Count >= 100;
                    // The result uses the search sentinel as its category id and an empty title.
                    // While already on the search page, PushCategory ignores the repeated
                    // sentinel, so the stack keeps one search entry and the title is left
                    // unchanged.
                    CatalogAdvanceSearchResult advanceSearchResult = new CatalogAdvanceSearchResult(
                        _globalSearchCategoryId,
                        string.Empty,
                        results,
                        AdvanceSearchParameters.ToList(),
                        resultIsMoreThanOneHundred
                    );
                    AdvanceSearchResultIsMoreThanHundred = resultIsMoreThanOneHundred;
                    PushCategoryAndLoad(advanceSearchResult);
                }
                catch
                {
                    // Any failure marks the index status as Error. The user gets no other
                    // feedback.
                    _luceneService.Status = LuceneIndexingStatus.Error;
                }
            });
        }

        #endregion

        #region ReloadableCatalog

        /// <summary>
        /// The CatalogReload handler calls this. Unlike a normal category visit, it skips the
        /// cooldown and forces the fetch, then renders through SecondLoad, so row state on screen
        /// carries over.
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

            // The search page has no category data to reload, so a reload there does nothing.
            if (CurrentCategoryId == _globalSearchCategoryId)
            {
                return;
            }

            // The model is refreshed before fetching, because UpdateProductItems passes it to the
            // repository while the fetched products are rendered.
            UpdateTradeAgreementValidationModel();

            IList<ICatalogItem> items = await FetchAndCacheAsync(
                GetCurrentCategoryRawProducts(CurrentCategoryId), isForced: true);
            SecondLoad(CurrentCategoryId, items);
        }

        #endregion

        #region Items based logic

        public ICommand SelectItemCommand => new Command<IBoCatalogItemViewModel>((item) =>
        {
            SelectItem(item);
        });

        protected virtual void SelectItem(IBoCatalogItemViewModel item)
        {
            // Item taps are ignored while an add-to-cart is running. On a minimum stock holding
            // cart, product taps do nothing. Category taps still navigate.
            if (IsAddToCartBusy)
            {
                return;
            }

            bool isMinimumStockHoldingCart = BaseCatalogProductItemViewModel.IsMinimumStockHoldingCart(this);
            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    switch (item)
                    {
                        case CatalogCategoryItemViewModel categoryVm:
                            // A category tap drills down within this same page by pushing onto the
                            // stack, rather than opening a new catalog page.
                            PushCategoryAndLoad(categoryVm.Id, categoryVm.DisplayName);
                            break;

                        default:
                            if (!isMinimumStockHoldingCart)
                            {
                                Dialog.ShowLoading();
                                await Navigation.Navigate<ItemDetailsViewModel, ItemDetailsParameter>(GetItemDetailsParameter(item));
                            }
                            break;
                    }
                });
            });
        }

        /// <summary>
        /// Builds the parameter for opening another catalog page on the given category. It copies
        /// the current from and to location state into SharedMeta and carries over the cart name,
        /// branch, supervisor and stock count option from this page's parameter. The mode falls
        /// back to the sales catalog.
        /// </summary>
        protected CatalogParameter GetCatalogParameter(IBoCatalogItemViewModel catalogItemVm)
        {
            var sharedMeta = new CatalogSharedMeta
            {
                IsFromLocationVisible = IsFromLocationVisible,
                CanSelectFromLocation = CanSelectFromLocation,
                FromBranchId = FromBranchId,
                FromLocationName = FromLocationName,
                IsToLocationVisible = IsToLocationVisible,
                CanSelectToLocation = CanSelectToLocation,
                ToBranchId = ToBranchId,
                ToLocationName = ToLocationName,
            };

            return new CatalogParameter(InitialParameter?.Mode ?? CatalogMode.SalesCatalog)
            {
                CartName = CartName,
                CategoryId = catalogItemVm.Id,
                CategoryName = catalogItemVm.DisplayName,
                SharedMeta = sharedMeta,
                Branch = InitialParameter.Branch,
                Supervisor = InitialParameter.Supervisor,
                PrepopulateStockCountQuantity = InitialParameter.PrepopulateStockCountQuantity
            };
        }

        protected virtual void OnSelectedUserChanged(object sender, WpUser newUser)
        {
            // Check visibility for the new customer first. If the current category is now hidden,
            // step back one level before reloading.
            bool shouldCurrentCategoryBeClosed = ShouldCurrentCategoryBeClosed();

            if (shouldCurrentCategoryBeClosed)
            {
                // Go back one level to prevent Items to be obtained from repo.
                // Otherwise the Items will be repopulated according to the newUser's visibility
                PopCategory();
            }

            // The rest runs in the background. The customer binding, badge, selectors and incoterm
            // are refreshed before any product fetch, so they show the new customer before the
            // rows do.
            RunInBackground(async () =>
            {
                RaisePropertyChanged(() => SelectedUser);
                UpdateDisplayCartInformation();
                UpdateFromLocationSelector();
                UpdateToLocationSelector();
                IncotermSelectionBarViewModel.InitializeDefaultIncoterm("CatalogPage");

                await InitializeAvailableProductLicensesAsync();

                // Special pages depend on the customer, so they are re-fetched with force and
                // their category cache is cleared. Other categories only refresh purchase limits
                // and re-render from cache.
                if (CurrentCategoryId == (int)SpecialCategoryEnum.MustSell || CurrentCategoryId == (int)SpecialCategoryEnum.FrequentlyPurchased)
                {
                    var products = GetCurrentCategoryRawProducts(CurrentCategoryId);
                    bool isForced = true;
                    IList<ICatalogItem> items = await FetchAndCacheAsync(products, isForced);

                    // The category cache is cleared after the forced fetch. SecondLoad then gets
                    // the fetched items, and UpdateProductItems stores a clone of them, so the
                    // cache refills with the new customer's products.
                    Catalog.UpdateCategoryCache(CurrentCategoryId, null);

                    SecondLoad(CurrentCategoryId, items);
                }
                else
                {
                    bool isForced = true;
                    await FetchAndCacheProductPurchaseLimitsInCategoryAsync(GetCurrentCategoryRawProducts(CurrentCategoryId), isForced);
                    // FirstLoad filters the cached products again with IsVisibleToUser for the new
                    // session customer, and uses the purchase limits just fetched.
                    FirstLoad();
                }
            });
        }

        /// <summary>
        /// With no selected customer, the current category is kept. Otherwise the stored category
        /// visibilities, product trade agreements and the customer's price tags decide whether the
        /// current category is still visible to that customer.
        /// </summary>
        private bool ShouldCurrentCategoryBeClosed()
        {
            WpUser user = SelectedUser?.User;
            if (user == null)
            {
                return false;
            }

            var catId = CurrentCategoryId;
            var visibilities = PersonalizedCatalogRepository.GetCategoryVisibilities(Session.Supplier);
            var ptas = PersonalizedCatalogRepository.GetProductTradeAgreements(Session.Supplier);
            IList<string> priceTags = PersonalizedCatalogService.GetPriceTagsForThisUser(user);
            bool isVisible = PersonalizedCatalogService.IsCategoryVisible(
                visibilities,
                ptas,
                priceTags,
                catId,
                user.Id,
                user.PriceTags,
                user);
            return isVisible == false;
        }

        /// <summary>
        /// Called from Initialize and after the root-level fetch. It refreshes the currency symbol,
        /// writes the session customer into the cart, and resolves both locations against the
        /// branch data available at that moment.
        /// </summary>
        protected virtual void SetValues()
        {
            SetSettings();
            // The consumer sales order cart keeps its own customer and is not updated from the
            // session.
            if (CartName != "ConsumerSalesOrderCart")
            {
                UpdateUserInCart(Session.SelectedCustomer);
            }
            UpdateFromLocationSelector();
            UpdateToLocationSelector();
        }

        protected virtual void SetSettings()
        {
            CurrencySymbol = Settings.CurrencySymbol;
        }

        /// <summary>
        /// Reads both thresholds from the catalog settings. With no selected customer, a null id
        /// and debtor code go to the repository. The cached raw products of the frequently
        /// purchased page are passed along as the current set.
        /// </summary>
        protected async Task<IList<WpProduct>> FetchFrequentlyPurchasedProductsAsync()
        {
            WpCloudSettingsCatalog settingsCatalog = Settings.CloudSettings.SettingsCatalog;
            var timesToLastUsed = settingsCatalog.FrequentlyPurchasedProductsTimes;
            var dayToLastUsed = settingsCatalog.FrequentlyPurchasedProductsDays;
            // Only purchases after now minus the configured number of days are counted. With 30
            // days, for example, the cutoff is one month back.
            DateTime after = DateTime.Now.AddDays(-dayToLastUsed);
            WpUser selectedCustomer = Session.SelectedCustomer;
            IList<WpProduct> frequentlyPurchasedProducts = await ProductRepository.FetchAndCacheFrequentlyPurchasedProductsAsync(
                CurrentSupplier,
                selectedCustomer?.Id,
                selectedCustomer?.DebtorCode,
                timesToLastUsed,
                after,
                GetCurrentCategoryRawProducts((int)SpecialCategoryEnum.FrequentlyPurchased));
            return frequentlyPurchasedProducts;
        }

        protected virtual List<ICatalogItem> UpdateCategoryItems(int categoryId)
        {
            WpUser selectedUser = Session.SelectedCustomer;
            Supplier supplier = CurrentSupplier;
            var categories = new List<WpCategory>();

            // Special ids use their registered logic. Other ids use visible categories,
            // deep-cloned so later changes do not reach the repository's objects.
            if (SpecialCategoriesLogic.TryGetValue(categoryId, out Func<List<WpCategory>> logic))
            {
                categories = logic();
            }
            else
            {
                categories =
                    new List<WpCategory>(ProductRepository.GetVisibleCategories(supplier, selectedUser, categoryId, null, false)
                        .DeepClone());
            }

            return categories.Cast<ICatalogItem>().ToList();
        }

        protected virtual List<ICatalogItem> UpdateProductItems(int categoryId, IList<ICatalogItem> fetchedItems = null)
        {
            WpUser selectedUser = Session.SelectedCustomer;
            Supplier supplier = CurrentSupplier;
            var existingProducts = new List<WpProduct>();

            // With no fetched items, use the per-category cache, except for FrequentlyPurchased,
            // which is always rebuilt. A cache miss falls back to the special-category logic or
            // the repository and fills the cache.
            if (fetchedItems == null)
            {
                if (Catalog.TryGetCategoryProducts(categoryId, out IList<WpProduct> cachedProducts)
                    && cachedProducts != null
                    && categoryId != (int)SpecialCategoryEnum.FrequentlyPurchased)
                {
                    // The cache is deep-cloned so the filtering and the UpdateProductsInformation
                    // call below change copies, not the cached objects.
                    existingProducts = new List<WpProduct>(cachedProducts.DeepClone());
                }
                else
                {
                    if (SpecialCategoryProductLogic.TryGetValue(categoryId, out Func<List<WpProduct>> logic))
                    {
                        existingProducts = logic();
                    }
                    else
                    {
                        existingProducts =
                            new List<WpProduct>(
                                ProductRepository
                                    .GetProducts(supplier, categoryId));
                    }

                    Catalog.UpdateCategoryCache(categoryId, existingProducts);
                }
            }
            else
            {
                // Fetched items must be WpProduct instances, because Cast throws for any other
                // element type.
                existingProducts = fetchedItems.Cast<WpProduct>().ToList();
                // A deep clone goes into the cache, and the uncloned list is filtered and
                // annotated below. This keeps later changes to visible products out of the cache.
                Catalog.UpdateCategoryCache(categoryId, existingProducts.DeepClone());
            }

            // Filters run in a fixed order: catalog visibility, then per-customer visibility, then
            // variable-only, then discontinued, then supplier code. Each step narrows the list
            // left by the one before.
            var visibleProducts = existingProducts
               .Where((x) => x.CatalogVisibility != "hidden").ToList();

            visibleProducts = visibleProducts
                .Where((i) => i.IsVisibleToUser(Session.SelectedCustomer))
                .ToList();

            if (OnlyVariableProducts)
            {
                visibleProducts = visibleProducts.Where((x) => x.IsVariable).ToList();
            }

            if (HideDiscontinuedProducts)
            {
                visibleProducts = visibleProducts.Where((x) => !x.IsDiscountinued).ToList();
            }

            var supplierCode = Session.CurrentUser.SupplierCodes;

            visibleProducts = ProductRepository.FilterBasedOnSupplierCode(supplierCode, visibleProducts).ToList();

            // With full-text search enabled, only visibility information is refreshed. Otherwise
            // the full product information update runs.
            if (IsFullTextSearch)
            {
                ProductRepository.UpdateProductsInformationFilterOnlyVisibilities(supplier, visibleProducts, TradeAgreementValidationModel);
            }
            else
            {
                ProductRepository.UpdateProductsInformation(supplier, visibleProducts, true, TradeAgreementValidationModel);
            }

            return visibleProducts.Cast<ICatalogItem>().ToList();
        }

        /// <summary>
        /// Returns what SecondLoad should render: an empty list for the root, null when the
        /// frequently purchased fetch fails, and otherwise the products fetched for the special
        /// page or the category. Purchase limits are fetched after the products in every non-root
        /// case, keyed by CurrentCategoryId as it is when the call runs.
        /// </summary>
        protected virtual async Task<IList<ICatalogItem>> FetchAndCacheAsync(List<WpProduct> currentProducts, bool isForced = false)
        {
            await InvokeProductTradeAgreementApiAsync();
            // Category 0 is the root. The whole reference data set (categories, branches, trade
            // agreements, price book, visibilities, purchase limits) is fetched at once and no
            // products are returned. SetValues runs after all of it has finished, because it reads
            // branches.
            if (CurrentCategoryId == 0)
            {
                // All seven tasks are started before any is awaited, so the root reference data
                // downloads in parallel.
                var taskCategories = ProductRepository.FetchAndCacheCategoriesAsync(CurrentSupplier, isForced);
                Task taskBranches = BranchRepository.FetchAndCacheBranchesAsync(CurrentSupplier, isForced);
                // This task is kept in a property so SearchAsync can await it before opening
                // search, so search results use trade agreements that are already cached.
                InitialFetchTradeAgreementsTask = PersonalizedCatalogRepository.FetchAndCacheProductTradeAgreementsAsync(CurrentSupplier, isForced, false);
                Task taskPriceBook = PersonalizedCatalogRepository.FetchAndCachePriceBookAsync(CurrentSupplier, isForced);
                Task taskProductVisibilities = PersonalizedCatalogRepository.FetchAndCacheProductVisibilitiesAsync(CurrentSupplier, isForced);
                Task taskCatVisibilities = PersonalizedCatalogRepository.FetchAndCacheCategoryVisibilitiesAsync(CurrentSupplier, isForced);
                Task taskProductPurchaseLimit = FetchAndCacheProductPurchaseLimitsInCategoryAsync(currentProducts, isForced);
                // Categories are awaited on their own first. If that fetch fails, the exception
                // surfaces here before the other tasks are awaited.
                await taskCategories;
                await Task.WhenAll(
                    InitialFetchTradeAgreementsTask,
                    taskBranches,
                    taskPriceBook,
                    taskProductVisibilities,
                    taskCatVisibilities,
                    taskProductPurchaseLimit
                );
                SetValues();
                return new List<ICatalogItem>();
            }

            if (IsFrequentlyPurchasedProductPage)
            {
                try
                {
                    IList<WpProduct> products = await FetchFrequentlyPurchasedProductsAsync();
                    await FetchAndCacheProductPurchaseLimitsInCategoryAsync(products, isForced);
                    return new List<ICatalogItem>(products);
                }
                catch
                {
                    // A failed frequently-purchased fetch returns null. SecondLoad then sees no
                    // fetched items and falls back to cached or repository data.
                    return null;
                }
            }

            if (IsMustSellPage)
            {
                IList<WpProduct> products = await ProductRepository.FetchAndCacheMustSellProductsAsync(
                    CurrentSupplier,
                    Session?.SelectedCustomer,
                    GetCurrentCategoryRawProducts((int)SpecialCategoryEnum.MustSell));
                await FetchAndCacheProductPurchaseLimitsInCategoryAsync(products, isForced);
                return new List<ICatalogItem>(products);
            }

            // For an ordinary category, the repository receives the category id and the cached raw
            // products. The list it returns replaces the category's products when SecondLoad
            // renders it.
            IList<WpProduct> catalogItems = await ProductRepository.FetchAndCacheProductsInCategoryAsync(
                CurrentSupplier,
                CurrentCategoryId,
                currentProducts);
            await FetchAndCacheProductPurchaseLimitsInCategoryAsync(catalogItems, isForced);
            return new List<ICatalogItem>(catalogItems);
        }

        private async Task FetchAndCacheProductPurchaseLimitsInCategoryAsync(IEnumerable<WpProduct> products, bool isForced)
        {
            // Purchase limits need a customer. Empty product lists and direct B2C also skip the
            // call. The current category id is passed as a string key.
            if (SelectedUser == null)
            {
                return;
            }

            IEnumerable<int> productIds = products.Select(i => i.Id);

            if (productIds.IsNullOrEmpty())
            {
                return;
            }

            if (IsDirectB2C)
            {
                return;
            }
            await PersonalizedCatalogRepository.FetchAndCacheProductPurchaseLimitsAsync(
                CurrentSupplier,
                SelectedUser.User,
                CurrentCategoryId.ToString(),
                productIds,
                isForced);
        }

        /// <summary>
        /// Maps a special category id to a function that lists its subcategories.
        /// SetSpecialCategoriesLogic fills it once during Initialize, and UpdateCategoryItems
        /// checks it before falling back to the repository. Subclasses can add or replace entries
        /// after the base registration.
        /// </summary>
        private Dictionary<int, Func<List<WpCategory>>> _specialCategoriesLogic = new Dictionary<int, Func<List<WpCategory>>>();
        public Dictionary<int, Func<List<WpCategory>>> SpecialCategoriesLogic
        {
            get
            {
                return _specialCategoriesLogic;
            }
            set
            {
                if (Equals(SpecialCategoriesLogic, value))
                {
                    return;
                }

                _specialCategoriesLogic = value;
                RaisePropertyChanged(() => SpecialCategoriesLogic);
            }
        }

        /// <summary>
        /// Maps a special category id to a function that lists its products. UpdateProductItems
        /// uses it when the category cache has no entry, and always for FrequentlyPurchased. The
        /// All entry returns an empty list, so the All page shows only categories.
        /// </summary>
        private Dictionary<int, Func<List<WpProduct>>> _specialCategoryProductLogic = new Dictionary<int, Func<List<WpProduct>>>();
        public Dictionary<int, Func<List<WpProduct>>> SpecialCategoryProductLogic
        {
            get
            {
                return _specialCategoryProductLogic;
            }
            set
            {
                if (Equals(SpecialCategoryProductLogic, value))
                {
                    return;
                }

                _specialCategoryProductLogic = value;
                RaisePropertyChanged(() => SpecialCategoryProductLogic);
            }
        }

        public string AddToCartIcon => BaseCatalogProductItemViewModel.GetAddToCartIcon(this);

        private WpUser CurrentUser => Session.CurrentUser;

        /// <summary>
        /// Both location pickers start from the branches the repository reports as visible to the
        /// logged-in user, not to the selected customer. The last argument is passed as true.
        /// </summary>
        private IList<WpBranch> GetBranchList()
        {
            IList<WpBranch> branches = BranchRepository
                .GetUserVisibleBranches(
                    CurrentSupplier,
                    CurrentUser
                    , true);
            return branches;
        }

        /// <summary>
        /// Each lambda reads the session when it runs, not when it is registered, so the lists
        /// follow whichever customer is selected at load time. Dictionary.Add throws if an entry
        /// with the same id already exists.
        /// </summary>
        protected virtual void SetSpecialCategoryProductLogic()
        {
            WpUser selectedUser = Session.SelectedCustomer;
            int categoryId = CurrentCategoryId;

            SpecialCategoryProductLogic.Add((int)SpecialCategoryEnum.All, () =>
            {
                return new List<WpProduct>();
            });

            SpecialCategoryProductLogic.Add((int)SpecialCategoryEnum.FrequentlyPurchased, () =>
            {
                return ProductRepository.GetFrequentlyPurchasedProducts(
                    CurrentSupplier,
                    Session.SelectedCustomer?.Id,
                    null).ToList();
            });

            SpecialCategoryProductLogic.Add((int)SpecialCategoryEnum.MustSell, () =>
            {
                return ProductRepository.GetMustSellProducts(
                    CurrentSupplier, Session.SelectedCustomer.Id, null).ToList();
            });
        }

        protected virtual void SetSpecialCategoriesLogic()
        {
            // Captured as 0, so the All entry always lists root-level categories.
            var categoryId = 0;

            // The frequently purchased and must sell entries appear among the root categories only
            // when the catalog setting enables them and a customer is selected. The two special
            // pages themselves list no subcategories.
            SpecialCategoriesLogic.Add((int)SpecialCategoryEnum.All, () =>
            {
                var selectedUser = Session.SelectedCustomer;
                var isShowFrequentlyPurchasedAndMustSell = Settings.CloudSettings.SettingsCatalog.EnableFrequentlyPurchasedProducts
                    && selectedUser != null;

                return new List<WpCategory>(ProductRepository.GetVisibleCategories(CurrentSupplier, selectedUser, categoryId, null, false,
                    isShowFrequentlyPurchasedAndMustSell));
            });

            //can override default logic if necessary
            SpecialCategoriesLogic.Add((int)SpecialCategoryEnum.FrequentlyPurchased, () =>
            {
                return new List<WpCategory>();
            });

            SpecialCategoriesLogic.Add((int)SpecialCategoryEnum.MustSell, () =>
            {
                return new List<WpCategory>();
            });
        }

        /// <summary>
        /// LINQ OrderBy is a stable sort, so rows the comparer ranks as equal keep the order in
        /// which the load produced them.
        /// </summary>
        protected virtual IList<IBoCatalogItemViewModel> SortItemViewModels(IEnumerable<IBoCatalogItemViewModel> catalogItems)
        {
            var comparer = new BoCatalogItemViewModelComparer(Settings.CloudSettings.SettingsCatalog.CatalogSortMode);

            return catalogItems.OrderBy((vm) => vm, comparer).ToList();
        }

        protected virtual int GetBranchId()
        {
            // Cart lines use the from-branch when the cart has one, else the to-branch. 0 means no
            // branch.
            return Cart.HasFromBranch(CartName) ? (FromBranchId ?? 0) : (ToBranchId ?? 0);
        }

        /// <summary>
        /// Public entry point for row view models. It forwards to the virtual GetBranchId, so
        /// subclass overrides apply.
        /// </summary>
        public int GetBranchIdForItemViewModel()
        {
            return GetBranchId();
        }

        /// <summary>
        /// Product rows carry their edited price, discounts, approval state and selected attribute
        /// options to the details page, so it opens with what the row shows. For
        /// FocSelectedVisibleAttributeOption, variable product rows supply their own value, and
        /// other rows, or a null value, fall back to SelectedVisibleAttributeOption. Any other row
        /// must implement IProductCatalogItem for the cast to succeed.
        /// </summary>
        protected virtual ItemDetailsParameter GetItemDetailsParameter(IBoCatalogItemViewModel catalogItemVm)
        {
            if (catalogItemVm is CatalogProductItemViewModel productItemVm)
            {
                return new ItemDetailsParameter
                {
                    CartName = CartName,
                    Product = productItemVm.Product,
                    TradeAgreementValidationModel = productItemVm.TradeAgreementValidationModel,
                    EditedProductItemDetails = new EditedProductItemDetails
                    {
                        IsPriceEdited = productItemVm.IsPriceEdited,
                        IsPriceApprovalNeeded = productItemVm.IsPriceApprovalNeeded,
                        PriceApprovalStatus = productItemVm.PriceApprovalStatus,
                        PriceApprovalType = productItemVm.PriceApprovalType,
                        Discounts = productItemVm.Discounts,
                        ProductUnitPrice = productItemVm.ProductUnitPrice,
                        ProductRegularPrice = productItemVm.ProductRegularPrice,
                        SelectedVisibleAttributeOption = productItemVm.SelectedVisibleAttributeOption,
                        FocSelectedVisibleAttributeOption = (productItemVm as CatalogVariableProductItemViewModel)?
                            .FocSelectedVisibleAttributeOption ?? productItemVm.SelectedVisibleAttributeOption
                    }
                };
            }

            return new ItemDetailsParameter
            {
                CartName = CartName,
                Product = ((IProductCatalogItem)catalogItemVm).Product
            };
        }

        protected void PopulateItemsWithPreviousValuesIfNeeded(
            IEnumerable<IBoCatalogItemViewModel> items)
        {
            // Take a snapshot before Items is replaced, because the caller assigns a new
            // collection straight after. Categories and count-order rows carry no state to keep,
            // so they are skipped. Products are matched by Id.
            var oldItems = Items.ShallowClone();

            foreach (IBoCatalogItemViewModel item in items)
            {
                if (item is CatalogCategoryItemViewModel ||
                    item is CatalogCountOrderItemViewModel)
                {
                    continue;
                }

                // Example: the old rows hold product ids 5 and 9, and the new list has 9 and 12.
                // Only row 9 receives its previous values; row 12 keeps what
                // ConvertToItemViewModels gave it. When several old rows share an id, the first
                // match is used.
                var old = oldItems.FirstOrDefault((i) => i.Id == item.Id);
                if (old != null)
                {
                    PopulateItemWithPreviousValue(old, item);
                }
            }
        }

        /// <summary>
        /// Subclasses decide how a tapped row is added to this page's cart.
        /// </summary>
        protected abstract void AddToCart(IBoCatalogItemViewModel item);

        /// <summary>
        /// Every render path calls this with the session's selected customer, before sorting and
        /// before previous row state is copied in.
        /// </summary>
        protected abstract IList<IBoCatalogItemViewModel> ConvertToItemViewModels(
            IEnumerable<ICatalogItem> catalogItems, WpUser selectedUser);

        /// <summary>
        /// Reads a category's raw product list from the catalog service cache. Fetches use it as
        /// the current set they compare against.
        /// </summary>
        protected List<WpProduct> GetCurrentCategoryRawProducts(int categoryId)
        {
            return Catalog.GetCategoryRawProductsFromCache(categoryId);
        }

        protected virtual void UpdateIsVisibleToRepOnly(WpProduct product)
        {
            IList<WpProductVisibility> productVisibilities = PersonalizedCatalogRepository.GetProductVisibilities(CurrentSupplier, product.Id);
            // A product counts as visible to reps only when it has a rep-role visibility for the
            // current user. A null list gives false.
            product.IsVisibleToRepOnly = productVisibilities?.Any(visibility =>
                                             visibility.IsRepRole &&
                                             visibility.UserId == Session.CurrentUser.Id) ==
                                         true;
        }

        /// <summary>
        /// Copies row state from the row on screen into its replacement with the same Id. It is
        /// called only for rows that are neither categories nor count-order rows.
        /// </summary>
        protected abstract void PopulateItemWithPreviousValue(IBoCatalogItemViewModel oldItem, IBoCatalogItemViewModel newItem);

        protected virtual IBoCatalogItemViewModel CreateProductItemViewModel(WpProduct product)
        {
            return null;
        }
        #endregion

        #region TradeAgreement

        /// <summary>
        /// Passes this view model to the trade agreement service, which builds the validation model
        /// from it.
        /// </summary>
        public TradeAgreementValidationModel GetTradeAgreementValidationModel()
        {
            return TradeAgreement.GetTradeAgreementValidationModel(this);
        }

        /// <summary>
        /// The same model instance is stored on the user and on this page, so the user object and
        /// the page hold identical validation settings.
        /// </summary>
        public void AnnotateTradeAgreementValidationModelIntoUser(WpUser user)
        {
            var model = GetTradeAgreementValidationModel();
            user.TradeAgreementValidationModel = model;
            TradeAgreementValidationModel = model;
        }

        public bool IsIncotermEnabled()
        {
            TradeAgreementValidationModel tradeAgreementValidationModel = GetTradeAgreementValidationModel();
            return TradeAgreement.IsTradeAgreementValidationEnabled(tradeAgreementValidationModel);
        }

        public bool IsTradeAgreementV2Enabled => Settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled == true;

        private TradeAgreementValidationModel _tradeAgreementValidationModel;
        public TradeAgreementValidationModel TradeAgreementValidationModel
        {
            get
            {
                return _tradeAgreementValidationModel;
            }
            set
            {
                if (Equals(_tradeAgreementValidationModel, value))
                {
                    return;
                }

                _tradeAgreementValidationModel = value;
                RaisePropertyChanged(() => TradeAgreementValidationModel);
            }
        }

        private void UpdateTradeAgreementValidationModel()
        {
            TradeAgreementValidationModel = GetTradeAgreementValidationModel();
        }
        #endregion

        #region PopupPanels

        public void DismissPopupWindowCommandFunction()
        {
            IsPopupWindowVisible = false;
        }

        /// <summary>
        /// Assigned once in the constructor. Like the other service properties below, it raises a
        /// change notification through its setter.
        /// </summary>
        protected IProductManagerService ProductManager
        {
            get
            {
                return _productManager;
            }
            private set
            {
                if (Equals(_productManager, value))
                {
                    return;
                }

                _productManager = value;
                RaisePropertyChanged(() => ProductManager);
            }
        }

        protected IBranchRepository BranchRepository
        {
            get
            {
                return _branchRepository;
            }
            private set
            {
                if (Equals(_branchRepository, value))
                {
                    return;
                }

                _branchRepository = value;
                RaisePropertyChanged(() => BranchRepository);
            }
        }

        protected ICartService Cart
        {
            get
            {
                return _cart;
            }
            private set
            {
                if (Equals(_cart, value))
                {
                    return;
                }

                _cart = value;
                RaisePropertyChanged(() => CartDocumentType);
                RaisePropertyChanged(() => Cart);
            }
        }

        /// <summary>
        /// Setting the service also notifies IsIncotermEnable, because that property queries this
        /// service on every read.
        /// </summary>
        protected ITradeAgreementService TradeAgreement
        {
            get
            {
                return _tradeAgreement;
            }
            set
            {
                if (Equals(_tradeAgreement, value))
                {
                    return;
                }

                _tradeAgreement = value;
                RaisePropertyChanged(() => IsIncotermEnable);
                RaisePropertyChanged(() => TradeAgreement);
            }
        }

        /// <summary>
        /// Resolved from the IoC container in the constructor. RemoveAdvanceSearchParameterAsync
        /// reads the backing field directly, which holds the same instance.
        /// </summary>
        protected ILuceneSearchService LuceneService
        {
            get
            {
                return _luceneService;
            }
            set
            {
                if (Equals(_luceneService, value))
                {
                    return;
                }

                _luceneService = value;
                RaisePropertyChanged(() => LuceneService);
            }
        }


        #endregion
    }
}
