using MvvmCross.IoC;


using MvvmCross.Navigation;
using MvvmCross.ViewModels;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;

using Acr.UserDialogs;

using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.InAppConfiguration;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;

using MvvmCross;

using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// The view model is opened with a CatalogSearchParameter, read through InitialParameter, and
    /// closes itself through Navigation.Close with the result objects built in CompleteSearchAsync,
    /// ItemSelected and ExecuteAdvanceSearchAsync.
    /// </summary>
    public class CatalogSearchViewModel : BaseViewModel<CatalogSearchParameter, CatalogSearchResult>
    {
        /// <summary>
        /// Hardware scanner input source. The handler is attached in ViewAppearing and detached in
        /// ViewDisappearing, so scans are only handled while the page is on screen.
        /// </summary>
        private readonly IExternalBarcodeScannerSubscriber _externalBarcodeScannerSubscriber;
        /// <summary>
        /// Camera scanner that ScanBarcodeAsync calls once per scan, passing the current cart name.
        /// </summary>
        private readonly IBarcodeScannerService _barcodeScanner;
        /// <summary>
        /// Full-text index service. It is used for normal full-text queries, for the indexing
        /// status check in Initialize, and for advanced search through AdvancedSearch and its
        /// whitespace analyzer.
        /// </summary>
        private readonly ILuceneSearchService _luceneService;
        /// <summary>
        /// Product and category store. It is read by the database search path, asked to fetch and
        /// cache products missing locally, and used to look up the selected product by id.
        /// </summary>
        private readonly IProductRepository _productRepository;
        private readonly ICatalogService _catalog;
        private readonly IInAppConfigurationPreferenceService _inAppConfiguration;
        private readonly IFastPreferencesService _preferences;
        /// <summary>
        /// Read only for customer price history, which drives the serial number matching in
        /// UpdateItemsFromDb.
        /// </summary>
        private readonly IOrderRepository _orderRepository;
        private readonly ISessionService _session;
        private readonly ISettingsService _settings;
        private readonly IDownloadService _download;
        /// <summary>
        /// Serialises writes in UpdateProgressBars so that DownloadProgress and its display text
        /// are updated together for each progress message.
        /// </summary>
        private readonly object _lock = new object();

        private bool _hideDiscontinuedProducts;
        private Mode _currentMode;
        /// <summary>
        /// One-shot request from the navigation parameter to open the camera scanner. ViewAppeared
        /// clears it after the scan is launched, so appearing again does not rescan.
        /// </summary>
        private bool _startBarcodeScanning;

        /// <summary>
        /// The category id given to every completed search result, marking it as a search result
        /// rather than a real category.
        /// </summary>
        public const int SearchCategoryId = -99;
        /// <summary>
        /// Delay in milliseconds that is exposed for the view. Initialize sets 1000 and lowers it
        /// to 0 when full-text search is on.
        /// </summary>
        private int _stoppedTypingTimeThreshold;
        private string _cartName;
        private bool _isGlobalSearch;
        private int _currentCategoryId;
        private int _parentCategoryId;
        private string _searchText;
        private bool _hasUserSearched;
        private SearchMode _searchMode;
        /// <summary>
        /// Starts as the Global label and is overwritten by UpdateSearchMode during Initialize and
        /// on each mode toggle.
        /// </summary>
        private string _searchModeDisplay = AppResource.Global;
        private bool _isSearching;
        private bool _isBusy;
        private bool _isFromBarcode;
        private TradeAgreementValidationModel _tradeAgreementValidationModel;
        private bool _isSerialNumberTransferredErrorVisible;
        private bool _isSerialNumberTransferred;
        private string _serialNumberTransferred;
        /// <summary>
        /// Holds every converted row of the last search, category rows included.
        /// </summary>
        private ObservableCollection<CatalogSearchItemViewModel> _searchResults = new ObservableCollection<CatalogSearchItemViewModel>();
        /// <summary>
        /// The rows actually shown. It can be the same instance as SearchResults, in which case
        /// clearing one clears the other.
        /// </summary>
        private ObservableCollection<CatalogSearchItemViewModel> _filteredSearchResults = new ObservableCollection<CatalogSearchItemViewModel>();
        /// <summary>
        /// Catalog items behind the last database search. UpdateItemsFromDb clears and refills this
        /// list in place, and CompleteSearchAsync and ItemSelected read it.
        /// </summary>
        private List<ICatalogItem> _dbSearchRawItems = new List<ICatalogItem>();
        /// <summary>
        /// Raw index hits of the last full-text search. They are narrowed by FilterLuceneRawResult
        /// when the search completes.
        /// </summary>
        private List<LuceneSearchResult> _luceneRawResults = new List<LuceneSearchResult>();
        private ObservableCollection<FilterOptionItemViewModel> _filters = new ObservableCollection<FilterOptionItemViewModel>();
        /// <summary>
        /// Starts as true so that searching works at once. Initialize sets it to false only when
        /// full-text search is on and indexing has not completed, and OnIndexingStatusChanged sets
        /// it back.
        /// </summary>
        private bool _isLuceneServiceInitialized = true;
        private PopupTemplate _currentPopupWindow;
        /// <summary>
        /// Gate checked by DownloadProductsAsync. While it is false, the download request returns
        /// without doing anything.
        /// </summary>
        private bool _canDownloadProducts = true;
        private string _popupMainMessage = AppResource.AdvanceSearchDownloadMessage;
        private bool _isDownloading;
        private float _downloadProgress;
        private string _downloadProgressDisplay;
        private bool _isAdvancedSearchToggleEnabled;
        private ObservableCollection<ProductAdvanceSearchFieldItemViewModel> _productAdvancedSearchFields = new ObservableCollection<ProductAdvanceSearchFieldItemViewModel>();
        /// <summary>
        /// Subscription created by SubscribeToChangesToItems each time the view appears. It
        /// forwards field edits into PropertyChanged for CanExecuteAdvancedSearch.
        /// </summary>
        private IDisposable _productAdvancedSearchFieldObserver;

        /// <summary>
        /// The scanner button is offered only while the search box is empty. The SearchText setter
        /// raises this property so the view re-reads it.
        /// </summary>
        public bool IsBarcodeScannerVisible => SearchText.IsNullOrEmpty();

        public bool HideDiscontinuedProducts
        {
            get => _hideDiscontinuedProducts;
            set
            {
                // Like the other setters here, an equal value returns early, so bindings only get
                // a notification on a real change.
                if (_hideDiscontinuedProducts == value)
                {
                    return;
                }

                _hideDiscontinuedProducts = value;
                RaisePropertyChanged(() => HideDiscontinuedProducts);
            }
        }

        public Mode CurrentMode
        {
            get => _currentMode;
            set
            {
                if (_currentMode == value)
                {
                    return;
                }

                _currentMode = value;
                RaisePropertyChanged(() => CurrentMode);
            }
        }

        public bool StartBarcodeScanning
        {
            get => _startBarcodeScanning;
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

        public bool IsFullTextSearch
        {
            // Each link of the settings chain may be null. A missing link compares as not equal to
            // true, so full-text search counts as off.
            get => Settings?.CloudSettings?.SettingsCatalog?.EnableFullTextSearch == true;
        }

        public int StoppedTypingTimeThreshold
        {
            get => _stoppedTypingTimeThreshold;
            private set
            {
                if (_stoppedTypingTimeThreshold == value)
                {
                    return;
                }

                _stoppedTypingTimeThreshold = value;
                RaisePropertyChanged(() => StoppedTypingTimeThreshold);
            }
        }

        public override string Title
        {
            get => AppResource.Search;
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
                RaisePropertyChanged(() => CartName);
            }
        }

        public bool IsGlobalSearch
        {
            get => _isGlobalSearch;
            set
            {
                if (_isGlobalSearch == value)
                {
                    return;
                }

                _isGlobalSearch = value;
                // Raising the command property hands the view a fresh command whose ability to run
                // is evaluated again.
                RaisePropertyChanged(() => ToggleSearchModeCommand);
                RaisePropertyChanged(() => IsGlobalSearch);
            }
        }

        public int CurrentCategoryId
        {
            get => _currentCategoryId;
            set
            {
                if (_currentCategoryId == value)
                {
                    return;
                }

                _currentCategoryId = value;
                RaisePropertyChanged(() => ToggleSearchModeCommand);
                RaisePropertyChanged(() => CurrentCategoryId);
            }
        }

        public int ParentCategoryId
        {
            get => _parentCategoryId;
            set
            {
                if (_parentCategoryId == value)
                {
                    return;
                }

                _parentCategoryId = value;
                RaisePropertyChanged(() => ToggleSearchModeCommand);
                // ParentCategoryId is captured by Search when it starts, so notifying
                // SearchCommand lets the view re-read it after a mode change.
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => ParentCategoryId);
            }
        }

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
                // Both IsBarcodeScannerVisible and the commands depend on the text, so they are
                // notified before SearchText itself.
                RaisePropertyChanged(() => IsBarcodeScannerVisible);
                RaisePropertyChanged(() => ToggleSearchModeCommand);
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => SearchText);
            }
        }

        public bool HasUserSearched
        {
            get => _hasUserSearched;
            set
            {
                if (_hasUserSearched == value)
                {
                    return;
                }

                _hasUserSearched = value;
                RaisePropertyChanged(() => HasUserSearched);
            }
        }

        public SearchMode SearchMode
        {
            get => _searchMode;
            set
            {
                if (_searchMode == value)
                {
                    return;
                }

                _searchMode = value;
                RaisePropertyChanged(() => SearchMode);
            }
        }

        public string SearchModeDisplay
        {
            get => _searchModeDisplay;
            set
            {
                if (string.Equals(_searchModeDisplay, value, StringComparison.Ordinal))
                {
                    return;
                }

                _searchModeDisplay = value;
                RaisePropertyChanged(() => SearchModeDisplay);
            }
        }

        public bool IsSearching
        {
            get => _isSearching;
            set
            {
                if (_isSearching == value)
                {
                    return;
                }

                _isSearching = value;
                // ToggleSearchModeCommand and ScanBarcodeCommand both use !IsSearching as their
                // can-run check. New instances are fetched so that the check reflects the new
                // value.
                RaisePropertyChanged(() => ToggleSearchModeCommand);
                RaisePropertyChanged(() => ScanBarcodeCommand);
                RaisePropertyChanged(() => IsSearching);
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

        public bool IsFromBarcode
        {
            get => _isFromBarcode;
            set
            {
                if (_isFromBarcode == value)
                {
                    return;
                }

                _isFromBarcode = value;
                RaisePropertyChanged(() => IsFromBarcode);
            }
        }

        /// <summary>
        /// The camera scanner is offered only when full-text search is off.
        /// </summary>
        public bool IsBarcodeEnabled => !IsFullTextSearch;

        public TradeAgreementValidationModel TradeAgreementValidationModel
        {
            get => _tradeAgreementValidationModel;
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

        public bool IsSerialNumberTransferredErrorVisible
        {
            get => _isSerialNumberTransferredErrorVisible;
            set
            {
                if (_isSerialNumberTransferredErrorVisible == value)
                {
                    return;
                }

                _isSerialNumberTransferredErrorVisible = value;
                RaisePropertyChanged(() => IsSerialNumberTransferredErrorVisible);
            }
        }

        /// <summary>
        /// The value is private, but it is read by
        /// AutomateSearchForSerialNumberForSalesReturnCartAsync to decide whether the transferred
        /// serial error should be shown.
        /// </summary>
        private bool IsSerialNumberTransferred
        {
            get => _isSerialNumberTransferred;
            set
            {
                if (_isSerialNumberTransferred == value)
                {
                    return;
                }

                _isSerialNumberTransferred = value;
                RaisePropertyChanged(() => IsSerialNumberTransferred);
            }
        }

        public string SerialNumberTransferred
        {
            get => _serialNumberTransferred;
            set
            {
                if (string.Equals(_serialNumberTransferred, value, StringComparison.Ordinal))
                {
                    return;
                }

                _serialNumberTransferred = value;
                RaisePropertyChanged(() => SerialNumberTransferred);
            }
        }

        public ObservableCollection<CatalogSearchItemViewModel> SearchResults
        {
            get => _searchResults;
            set
            {
                // ObservableCollection does not override Equals, so this compares references.
                // Reassigning the same instance raises nothing, while a new instance notifies the
                // commands and the collection.
                if (Equals(SearchResults, value))
                {
                    return;
                }

                _searchResults = value;
                RaisePropertyChanged(() => ToggleSearchModeCommand);
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => ClearSearchCommand);
                RaisePropertyChanged(() => SearchResults);
            }
        }

        public ObservableCollection<CatalogSearchItemViewModel> FilteredSearchResults
        {
            get => _filteredSearchResults;
            set
            {
                if (Equals(FilteredSearchResults, value))
                {
                    return;
                }

                _filteredSearchResults = value;
                RaisePropertyChanged(() => ToggleSearchModeCommand);
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => ClearSearchCommand);
                RaisePropertyChanged(() => FilteredSearchResults);
            }
        }

        public List<ICatalogItem> DbSearchRawItems
        {
            get => _dbSearchRawItems;
            set
            {
                if (Equals(DbSearchRawItems, value))
                {
                    return;
                }

                _dbSearchRawItems = value;
                RaisePropertyChanged(() => DbSearchRawItems);
            }
        }

        public List<LuceneSearchResult> LuceneRawResults
        {
            get => _luceneRawResults;
            set
            {
                if (Equals(LuceneRawResults, value))
                {
                    return;
                }

                _luceneRawResults = value;
                RaisePropertyChanged(() => LuceneRawResults);
            }
        }

        public ObservableCollection<FilterOptionItemViewModel> Filters
        {
            get => _filters;
            set
            {
                if (Equals(Filters, value))
                {
                    return;
                }

                _filters = value;
                // The ToFilterBy properties are computed from Filters, so replacing the collection
                // notifies each of them.
                RaisePropertyChanged(() => ToFilterByBarcode);
                RaisePropertyChanged(() => ToFilterByCategory);
                RaisePropertyChanged(() => ToFilterByDescription);
                RaisePropertyChanged(() => ToFilterByName);
                RaisePropertyChanged(() => ToFilterBySku);
                RaisePropertyChanged(() => ToFilterBySerialNumber);
                RaisePropertyChanged(() => Filters);
            }
        }

        /// <summary>
        /// Each read asks the configuration service again for the supplier's stored filter options.
        /// No value is cached here.
        /// </summary>
        public IList<SearchFilterOption> SearchConfiguredFitlerOptions
            => _inAppConfiguration.GetCatalogSearchFilterOptions(Session.Supplier);

        /// <summary>
        /// Each ToFilterBy property looks up its option in Filters on every read, so a toggle takes
        /// effect on the next search without any other update.
        /// </summary>
        private bool ToFilterByBarcode => IsFilterFound(SearchFilterOption.Barcode);

        private bool ToFilterByCategory => IsFilterFound(SearchFilterOption.Category);

        private bool ToFilterByDescription => IsFilterFound(SearchFilterOption.Description);

        private bool ToFilterByName => IsFilterFound(SearchFilterOption.Name);

        private bool ToFilterBySku => IsFilterFound(SearchFilterOption.Sku);

        private bool ToFilterBySerialNumber => IsFilterFound(SearchFilterOption.SerialNumber);

        /// <summary>
        /// The lookup takes the first option with a matching filter value. For example, an
        /// unselected Barcode option gives false, and so does a list without one.
        /// </summary>
        private bool IsFilterFound(SearchFilterOption searched)
        {
            // A filter that is absent or unselected counts as off.
            return Filters?.FirstOrDefault(i => i.SearchFilter == searched)?.IsSelected ?? false;
        }

        public ICommand ToggleSearchModeCommand
        {
            get
            {
                // The command objects are rebuilt on each get, so raising PropertyChanged for a
                // command makes the view fetch a new one and re-evaluate whether it can run.
                return new Command(() => ToggleAndSearchMode(), () => !IsSearching);
            }
        }

        public ICommand ScanBarcodeCommand
        {
            get
            {
                // The async lambda runs until its first await and then returns, so Execute does
                // not wait for the scan to finish.
                return new Command(async () => await ScanBarcodeAsync(), () => !IsSearching);
            }
        }

        public ICommand SearchCommand
        {
            get
            {
                // Unlike the toggle and scan commands, this command has no can-run check. Search
                // returns on its own when the text is empty.
                return new Command(() => Search());
            }
        }

        public ICommand CompleteSearchCommand
        {
            get
            {
                // Called without a product id, so the completed result carries every filtered row
                // and no single chosen product.
                return new Command(async () => await CompleteSearchAsync());
            }
        }

        public ICommand ClearSearchCommand
        {
            get
            {
                return new Command(() => ClearSearch());
            }
        }

        public ICommand ItemSelectedCommand
        {
            get
            {
                // The bound item is passed straight to ItemSelected, which expects a non-null
                // CatalogSearchItemViewModel.
                return new Command<CatalogSearchItemViewModel>((item) => ItemSelected(item));
            }
        }

        public ICommand FilterOptiomSelectedCommand
        {
            get
            {
                // Each tap flips the tapped option and searches the current text again with the
                // new filter set.
                return new Command<FilterOptionItemViewModel>((filter) => FilterOptionSelected(filter));
            }
        }

        public bool IsLuceneServiceInitialized
        {
            get => _isLuceneServiceInitialized;
            private set
            {
                if (_isLuceneServiceInitialized == value)
                {
                    return;
                }

                _isLuceneServiceInitialized = value;
                RaisePropertyChanged(() => IsLuceneServiceInitialized);
            }
        }

        public PopupTemplate CurrentPopupWindow
        {
            get => _currentPopupWindow;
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

        public bool CanDownloadProducts
        {
            get => _canDownloadProducts;
            set
            {
                if (_canDownloadProducts == value)
                {
                    return;
                }

                _canDownloadProducts = value;
                RaisePropertyChanged(() => CanDownloadProducts);
            }
        }

        public string PopupMainMessage
        {
            get => _popupMainMessage;
            set
            {
                if (string.Equals(_popupMainMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _popupMainMessage = value;
                RaisePropertyChanged(() => PopupMainMessage);
            }
        }

        public bool IsDownloading
        {
            get => _isDownloading;
            set
            {
                if (_isDownloading == value)
                {
                    return;
                }

                _isDownloading = value;
                RaisePropertyChanged(() => IsDownloading);
            }
        }

        public float DownloadProgress
        {
            get => _downloadProgress;
            set
            {
                if (_downloadProgress == value)
                {
                    return;
                }

                _downloadProgress = value;
                RaisePropertyChanged(() => DownloadProgress);
            }
        }

        public string DownloadProgressDisplay
        {
            get => _downloadProgressDisplay;
            set
            {
                if (string.Equals(_downloadProgressDisplay, value, StringComparison.Ordinal))
                {
                    return;
                }

                _downloadProgressDisplay = value;
                RaisePropertyChanged(() => DownloadProgressDisplay);
            }
        }

        /// <summary>
        /// True when at least one selected field has a non-empty value. For example, fields Name
        /// and Color are selected and only Color holds "red", so the result is true. An empty field
        /// list gives false.
        /// </summary>
        public bool CanExecuteAdvancedSearch => ProductAdvancedSearchInputFields.Any(f => !f.SearchValue.IsNullOrEmpty());

        public bool IsAdvancedSearchToggleEnabled
        {
            get => _isAdvancedSearchToggleEnabled;
            set
            {
                if (_isAdvancedSearchToggleEnabled == value)
                {
                    return;
                }

                _isAdvancedSearchToggleEnabled = value;

                RaisePropertyChanged(() => IsAdvancedSearchFieldVisible);
                RaisePropertyChanged(() => ToggleAdvancedSearchCommand);
                RaisePropertyChanged(() => IsAdvancedSearchToggleEnabled);
            }
        }

        /// <summary>
        /// Mirrors the toggle. The toggle's setter raises this property as well.
        /// </summary>
        public bool IsAdvancedSearchFieldVisible => IsAdvancedSearchToggleEnabled;

        /// <summary>
        /// Site-level switch from cloud settings. A missing settings chain counts as disabled, and
        /// Initialize only restores the stored toggle when this is true.
        /// </summary>
        public bool IsAdvancedSearchEnabled => _settings?.CloudSettings?.Site?.Catalog?.IsAdvancedSearchEnabled == true;

        public ObservableCollection<ProductAdvanceSearchFieldItemViewModel> ProductAdvancedSearchFields
        {
            get => _productAdvancedSearchFields;
            set
            {
                if (Equals(ProductAdvancedSearchFields, value))
                {
                    return;
                }

                _productAdvancedSearchFields = value;

                RaisePropertyChanged(() => ProductAdvancedSearchInputFields);
                RaisePropertyChanged(() => CanExecuteAdvancedSearch);
                RaisePropertyChanged(() => ToggleAdvancedSearchFieldCommand);
                RaisePropertyChanged(() => ResetAdvancedSearchFieldSelectionsCommand);
                RaisePropertyChanged(() => ResetAdvancedSearchFieldInputsCommand);
                RaisePropertyChanged(() => ProductAdvancedSearchFields);
            }
        }

        /// <summary>
        /// A new collection is built on every read. Views therefore see a changed selection only
        /// after PropertyChanged is raised for this property, as the reset methods do.
        /// </summary>
        public ObservableCollection<ProductAdvanceSearchFieldItemViewModel> ProductAdvancedSearchInputFields =>
            ProductAdvancedSearchFields.Where(f => f.IsSelected).ToObservableCollection();

        public ICommand ToggleAdvancedSearchCommand
        {
            get
            {
                return new Command(() => ToggleAdvancedSearchCommandFunction());
            }
        }

        public ICommand ToggleAdvancedSearchFieldCommand
        {
            get
            {
                // The command parameter is passed through untyped. ToggleAdvanceSearchField
                // ignores anything that is not a ProductAdvanceSearchFieldItemViewModel.
                return new Command((itemVm) => ToggleAdvanceSearchField(itemVm));
            }
        }

        public ICommand ResetAdvancedSearchFieldSelectionsCommand
        {
            get
            {
                return new Command(() => ResetAdvancedSearchFieldSelections());
            }
        }

        public ICommand ResetAdvancedSearchFieldInputsCommand
        {
            get
            {
                return new Command(() => ResetAdvancedSearchFieldInputs());
            }
        }

        public ICommand ShowMenuCommand
        {
            get
            {
                // The method group is used directly because the handler takes no arguments.
                return new Command(ShowMenuCommandFunction);
            }
        }

        public ICommand DownloadProductsCommand
        {
            get
            {
                // DownloadProductsAsync is async void, so the command does not wait for the
                // download. Progress arrives later through the DownloadTaskUpdateProgression
                // messages.
                return new Command(() => DownloadProductsAsync());
            }
        }

        public ICommand DismissPopupWindowCommand
        {
            get
            {
                return new Command(() => DismissPopupWindowCommandFunction());
            }
        }

        public ICommand ExecuteAdvanceSearchCommand
        {
            get
            {
                // ExecuteAdvanceSearchAsync is async void as well. It runs until its first await
                // and closes the page when the search finishes.
                return new Command(() => ExecuteAdvanceSearchAsync());
            }
        }

        public IDisposable ProductAdvancedSearchFieldObserver
        {
            get => _productAdvancedSearchFieldObserver;
            set
            {
                if (Equals(_productAdvancedSearchFieldObserver, value))
                {
                    return;
                }

                _productAdvancedSearchFieldObserver = value;
                RaisePropertyChanged(() => ProductAdvancedSearchFieldObserver);
            }
        }

        /// <summary>
        /// The preferences argument defaults to null. Initialize, GetProductAdvancedSearchFields,
        /// the toggle and the download completion handlers call it directly, so it has to be
        /// supplied whenever those paths run.
        /// </summary>
        public CatalogSearchViewModel(ICatalogService catalog,
           IExternalBarcodeScannerSubscriber externalBarcodeScannerSubscriber,
           IBarcodeScannerService barcodeScanner,
           ILuceneSearchService luceneSearchService,
           IProductRepository productRepository,
           IInAppConfigurationPreferenceService inAppConfiguration,
           IOrderRepository orderRepository,
           ISessionService session,
           ISettingsService settings,
           IDownloadService download,
           IFastPreferencesService preferences = null)
        {
            _catalog = catalog;
            _externalBarcodeScannerSubscriber = externalBarcodeScannerSubscriber;
            _barcodeScanner = barcodeScanner;
            _luceneService = luceneSearchService;
            _productRepository = productRepository;
            _inAppConfiguration = inAppConfiguration;
            _orderRepository = orderRepository;
            _session = session;
            _settings = settings;
            _download = download;
            _preferences = preferences;
        }

        public override Task Initialize()
        {
            // InitialParameter must already hold the navigation parameter here, because every
            // value from here on is copied from it.
            HideDiscontinuedProducts = InitialParameter.HideDiscontinuedProducts;
            CurrentMode = InitialParameter.ViewModelMode;
            StartBarcodeScanning = InitialParameter.StartBarcodeScanning;
            // The 1000 ms delay after the last keystroke applies to database search. Full-text
            // search sets it to 0 below.
            StoppedTypingTimeThreshold = 1000;
            // The trade agreement model is only stored here. ItemSelected passes it on to the item
            // details page.
            TradeAgreementValidationModel = InitialParameter.TradeAgreementValidationModel;

            if (Session.IsTradeAgreementDownloaded)
            {
                // The stored advanced search toggle is honoured only when the trade agreement is
                // downloaded and the site enables advanced search.
                IsAdvancedSearchToggleEnabled = _preferences.Get(GetPreferenceKey(nameof(IsAdvancedSearchToggleEnabled)), false) && IsAdvancedSearchEnabled;
            }
            else
            {
                IsAdvancedSearchToggleEnabled = false;
            }

            // CartName, IsGlobalSearch and CurrentCategoryId must be set before UpdateSearchMode,
            // which reads IsGlobalSearch and CurrentCategoryId.
            CartName = InitialParameter.CartName;
            IsGlobalSearch = InitialParameter.IsGlobalSearch;
            CurrentCategoryId = InitialParameter.CategoryId;

            // The search mode is set before the search text, because the search mode sets
            // ParentCategoryId, which the initial search reads.
            UpdateSearchMode();
            SearchText = InitialParameter.SearchText;
            // Filters must exist before the initial search below, because both search paths read
            // the selected filter options.
            InitializeFilterOptions();
            // The items are added to the existing collection, so the property setter does not fire
            // and no change notification is raised here.
            ProductAdvancedSearchFields.AddRange(GetProductAdvancedSearchFields());

            // An empty initial text starts no search, and the page opens with empty results.
            if (!string.IsNullOrEmpty(SearchText))
            {
                // Scanned text goes straight to the database search and skips full-text search.
                if (InitialParameter.IsScannedFromBarCode)
                {
                    SearchInCatalogByText(SearchText);
                }
                else
                {
                    Search();
                }
            }

            // The subscription is made even when indexing has already completed, so later status
            // changes, such as a reindex, are still handled.
            if (IsFullTextSearch)
            {
                StoppedTypingTimeThreshold = 0;
                // Any status other than IndexingCompleted, including Indexing and Error, counts as
                // not ready and blocks full-text queries.
                if (_luceneService.Status != LuceneIndexingStatus.IndexingCompleted)
                {
                    Dialog.ShowToast(AppResource.PleaseWaitWhileAppInitialize);
                    // One busy process is counted while the index builds. IndexingCompleted
                    // decrements it again.
                    BusyProcessesCount++;
                    IsLuceneServiceInitialized = false;
                }

                // The indexing status subscription is removed in UnsubscribeFromEvents.
                Xamarin.Forms.MessagingCenter.Subscribe<object, LuceneIndexingStatus>(this, "LuceneIndexingStatusChanged", (sender, status) =>
                {
                    OnIndexingStatusChanged(status);
                });
            }

            // If Catalog is null, the null-conditional result compares as not equal to false, so
            // the completion handler is not subscribed.
            if (_settings.CloudSettings.Site.Catalog?.ProductAdvancedSearchFields.IsNullOrEmpty() == false)
            {
                // The download completion messages turn advanced search on and save that state for
                // the supplier.
                Xamarin.Forms.MessagingCenter.Subscribe<object>(this, "LuceneAdvanceSearchDownloadingIndexingCompleted", (sender) =>
                {
                    IsDownloading = false;
                    IsAdvancedSearchToggleEnabled = true;
                    IsPopupWindowVisible = false;
                    _preferences.Set(GetPreferenceKey(nameof(IsAdvancedSearchToggleEnabled)), IsAdvancedSearchToggleEnabled);
                });
                // The popup starts with the download prompt. The error branch in ViewAppearing
                // swaps it for a network error message.
                PopupMainMessage = AppResource.AdvanceSearchDownloadMessage;
            }

            // A download that started earlier and is still running is shown as in progress.
            IsDownloading = _luceneService.IsDownloadingAndIndexingProductsForAdvanceSearch;

            // The base initialisation runs last, after all state from the parameter is in place.
            return base.Initialize();
        }

        /// <summary>
        /// MvvmCross calls this after the view is shown. Being async void, it returns at the delay,
        /// and the scan starts later.
        /// </summary>
        public override async void ViewAppeared()
        {
            base.ViewAppeared();

            // The scanner opens automatically only when advanced search is off. The short delay
            // lets the view finish appearing first.
            if (StartBarcodeScanning && !IsAdvancedSearchToggleEnabled)
            {
                await Task.Delay(333);
                // Execute returns at the scan's first await, so the flag is cleared right after
                // the scanner is launched, not after the scan ends.
                ScanBarcodeCommand.Execute(null);
                StartBarcodeScanning = false;
            }
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // Hardware scanner input clears any earlier transferred serial error and runs a
            // database search. This subscription is removed on disappearing.
            _externalBarcodeScannerSubscriber.Subscribe(barcodeText =>
            {
                IsSerialNumberTransferredErrorVisible = false;
                SearchInCatalogByText(barcodeText);
            });

            // Download progress for the advanced search product download arrives here as
            // DownloadTask messages from any sender.
            Xamarin.Forms.MessagingCenter.Subscribe<object, DownloadTask>(this, "DownloadTaskUpdateProgression", (sender, receivedTask) =>
            {
                // The handler changes bound properties, so it is moved to the foreground before
                // touching them.
                RunInForeground(() =>
                {
                    // Only the task named Products matters to this screen. Progress for any other
                    // download task is ignored.
                    if (receivedTask.Name != "Products")
                    {
                        return;
                    }

                    // On error, the popup message becomes the network error text and the
                    // downloading flag is cleared, so the user can try again.
                    if (receivedTask.Status == Enums.DownloadTaskStatus.Error)
                    {
                        PopupMainMessage = AppResource.AdvanceSearchNetworkErrorMessage;
                        DownloadProgress = 0;
                        IsDownloading = false;
                    }

                    // On completion, the handler does the same as the
                    // LuceneAdvanceSearchDownloadingIndexingCompleted handler: it turns advanced
                    // search on, hides the popup and stores the toggle for the supplier.
                    if (receivedTask.Status == Enums.DownloadTaskStatus.Completed)
                    {
                        IsDownloading = false;
                        IsAdvancedSearchToggleEnabled = true;
                        IsPopupWindowVisible = false;
                        _preferences.Set(GetPreferenceKey(nameof(IsAdvancedSearchToggleEnabled)), IsAdvancedSearchToggleEnabled);
                    }

                    // The progress bars are updated for every Products message, whatever its
                    // status.
                    UpdateProgressBars(receivedTask);
                });
            });

            // The advanced field observer is set up on each appearing, after the fields were
            // loaded in Initialize.
            SubscribeToChangesToItems();
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            // Detaching the hardware scanner here means scans made while another page is shown do
            // not search this catalog.
            _externalBarcodeScannerSubscriber.Unsubscribe();
            // The selected filters are saved per supplier and become the default selection next
            // time, through InitializeFilterOptions.
            var serachFilters = Filters.Where(filter => filter.IsSelected).Select(i => i.SearchFilter).ToList();
            // The selection is saved under CurrentSupplier, and SearchConfiguredFitlerOptions
            // reads it back for the same supplier.
            _inAppConfiguration.SetCatalogSearchFilterOptions(CurrentSupplier, serachFilters);
            UnsubscribeFromEvents();
        }

        /// <summary>
        /// Only the indexing status subscription is removed here.
        /// </summary>
        protected override void UnsubscribeFromEvents()
        {
            Xamarin.Forms.MessagingCenter.Unsubscribe<object, LuceneIndexingStatus>(this, "LuceneIndexingStatusChanged");
        }

        /// <summary>
        /// Reacts to index status messages. For example, Initialize counted one busy process while
        /// indexing ran. IndexingCompleted removes it, marks the service ready and reruns the
        /// search for any text typed meanwhile.
        /// </summary>
        private void OnIndexingStatusChanged(LuceneIndexingStatus status)
        {
            switch (status)
            {
                case LuceneIndexingStatus.Indexing:
                    Dialog.ShowLoading(AppResource.IndexingPleaseWait);
                    break;

                case LuceneIndexingStatus.IndexingCompleted:
                    IsLuceneServiceInitialized = true;
                    BusyProcessesCount--;
                    Dialog.ShowToast(AppResource.SearchIsNowReadyToUse);
                    Dialog.HideLoading();
                    if (!string.IsNullOrEmpty(SearchText))
                    {
                        Search();
                    }
                    break;

                // IsLuceneServiceInitialized is not changed on error. If it was false, full-text
                // searches keep returning early in SearchFromLucene.
                case LuceneIndexingStatus.Error:
                    Dialog.HideLoading();
                    break;
            }
        }

        /// <summary>
        /// Global mode searches under InitialParameter.TopmostCategoryId. Category mode searches
        /// under the current category, for example category 42 restricts both the index and the
        /// database queries to 42.
        /// </summary>
        private void UpdateSearchMode()
        {
            if (IsGlobalSearch)
            {
                SearchMode = SearchMode.Global;
                SearchModeDisplay = AppResource.Global;
                ParentCategoryId = InitialParameter.TopmostCategoryId;
            }
            else
            {
                SearchMode = SearchMode.Category;
                SearchModeDisplay = AppResource.Category;
                ParentCategoryId = CurrentCategoryId;
            }
        }

        /// <summary>
        /// The new mode takes effect before the search runs, because Search reads ParentCategoryId
        /// when it starts. Empty text makes the search return without doing anything.
        /// </summary>
        private void ToggleAndSearchMode()
        {
            IsGlobalSearch = !IsGlobalSearch;
            UpdateSearchMode();
            Search();
        }

        /// <summary>
        /// The optional productId is filled by ItemSelected in inventory, count-order and sales
        /// return flows. CompleteSearchCommand passes none.
        /// </summary>
        private async Task CompleteSearchAsync(int? productId = null)
        {
            // A barcode scan always goes through the database search, even when full-text search
            // is on, so completion must read the database results in that case.
            if (IsFullTextSearch && !IsFromBarcode)
            {
                // With full-text search, an empty index result or an index that is still building
                // leaves the page open instead of closing it with nothing.
                if (!LuceneRawResults.Any() || !IsLuceneServiceInitialized)
                {
                    return;
                }

                var finalItems = FilterLuceneRawResult();
                // The result carries SearchCategoryId and the text, so the caller can show the
                // hits as a search category.
                var result = new CatalogLuceneSearchResult(SearchCategoryId, SearchText, finalItems, productId);
                await Navigation.Close(this, result);
            }
            else
            {
                // An empty database result leaves the page open rather than closing it with an
                // empty result.
                if (!DbSearchRawItems.Any())
                {
                    return;
                }

                var finalItems = FilterDbSearchRawResult();
                // IsBusy is passed along with the filtered items. AutomateCompleteSearchAsync sets
                // it to false just before calling this method.
                var result = new CatalogSearchFromDbResult(SearchCategoryId, SearchText, finalItems, IsBusy, productId);
                await Navigation.Close(this, result);
            }
        }

        /// <summary>
        /// Emptying the text also brings back the scanner button through the SearchText setter.
        /// </summary>
        private void ClearSearch()
        {
            SearchText = string.Empty;
            SearchResults.Clear();
            FilteredSearchResults.Clear();
        }

        /// <summary>
        /// The whole selection runs in the background and inside EnsureSingleNavigationAsync, and
        /// each branch ends by closing this page or navigating away.
        /// </summary>
        private void ItemSelected(CatalogSearchItemViewModel item)
        {
            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    // Category rows close the search at once with that category id and its cleaned
                    // name.
                    if (item.IsCategory)
                    {
                        // Full-text category names can carry highlight markup. The span tags are
                        // removed so that the returned category name is plain text.
                        var categoryName = new StringBuilder(item.Name);
                        categoryName.Replace("<span style=\"background-color: #ffffba; color: black;\">", string.Empty);
                        categoryName.Replace("</span>", string.Empty);

                        var result = new CatalogSearchResult(item.Id, categoryName.ToString());
                        await Navigation.Close(this, result);
                    }
                    else
                    {
                        // The loading dialog covers the product lookup. It is hidden in the branch
                        // where the fetch returns nothing, and in AutomateCompleteSearchAsync.
                        Dialog.ShowLoading();

                        ICatalogItem product = null;
                        if (IsFullTextSearch)
                        {
                            // Full-text rows hold index data, not catalog items, so the product is
                            // looked up in the repository by id.
                            product = _productRepository.GetProduct(Session.Supplier, item.Id);

                            // A product that is found by the index but not cached locally is
                            // fetched and cached first. If the fetch returns nothing, the
                            // selection is dropped.
                            if (product == null)
                            {
                                var products = await _productRepository.FetchAndCacheProductsAsync(Session.Supplier, new List<int>() { item.Id });
                                if (products.IsNullOrEmpty())
                                {
                                    Dialog.HideLoading();
                                    return;
                                }

                                product = products.First();
                            }
                        }
                        else
                        {
                            // The database path reuses the raw items of the last search. The
                            // result is null when no WpProduct with that id is in the list.
                            product = DbSearchRawItems.FirstOrDefault(x => x is WpProduct wpProduct && wpProduct.Id == item.Id);
                        }

                        // Inventory and count-order modes return the chosen product id to the
                        // caller instead of opening the item details page.
                        if (CurrentMode == Mode.Inventory || CurrentMode == Mode.CountOrder)
                        {
                            // The cast assumes that a product was found. For example, selecting
                            // row 17 in count-order mode completes the search with productId 17.
                            int productId = (product as WpProduct).Id;
                            await CompleteSearchAsync(productId);
                        }
                        else if (CartName == "SalesReturn")
                        {
                            // The product is read again from the repository, so this branch does
                            // not depend on which search path found the row.
                            product = _productRepository.GetProduct(Session.Supplier, item.Id);
                            var productId = (product as WpProduct).Id;
                            // For a sales return, the raw items are narrowed to the chosen
                            // product, so the completed result carries only that product.
                            // Categories are removed before the cast.
                            DbSearchRawItems = DbSearchRawItems.Where(x => !(x is WpCategory) && (x as WpProduct).Id == productId).ToList();
                            await AutomateCompleteSearchAsync(productId);
                        }
                        else
                        {
                            // The remaining modes open the details page for the product and pass
                            // on the cart, mode and trade agreement model.
                            await Navigation.Navigate<ItemDetailsViewModel, ItemDetailsParameter>(new ItemDetailsParameter
                            {
                                CartName = CartName,
                                SalesReturnMode = CurrentMode,
                                Product = product as WpProduct,
                                TradeAgreementValidationModel = TradeAgreementValidationModel
                            });
                        }
                    }
                });
            });
        }

        private bool IsItemDetailPageExists()
        {
            // A cart name containing "take_count_take_order" means there is no item detail page.
            if (CartName.Contains("take_count_take_order"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Callers pass the category, supplier and text. searchText is compared later against the
        /// live SearchText to detect a newer query.
        /// </summary>
        private void SearchFromLucene(int categoryId, Supplier supplier, string searchText)
        {
            if (!IsLuceneServiceInitialized)
            {
                return;
            }

            try
            {
                // When no filter is selected, nothing can match, so the results are cleared
                // without querying the index.
                if (Filters.All(i => !i.IsSelected))
                {
                    SearchResults.Clear();
                    FilteredSearchResults.Clear();
                    return;
                }

                // The selected options are passed to the index, so the Category option decides
                // whether category hits come back.
                var selectedFilters = Filters.Where(i => i.IsSelected).Select(s => s.SearchFilter).ToList();

                // A category id of 0 means the whole index is searched. Any other id restricts the
                // search to that category.
                LuceneRawResults = categoryId == 0
                    ? _luceneService.SearchWithHighlight(searchText, selectedFilters).ToList()
                    : _luceneService.SearchWithHighlight(searchText, categoryId.ToString(), selectedFilters).ToList();

                if (!LuceneRawResults.IsNullOrEmpty())
                {
                    // Drop the results if the search text changed while the index was queried, so
                    // a slower earlier query cannot overwrite the results of a newer one.
                    // LuceneRawResults has already been replaced at this point, and
                    // CompleteSearchAsync reads it.
                    if (SearchText != searchText)
                    {
                        return;
                    }

                    // The repository is handed the raw list together with the supplier and the
                    // current user before the rows are converted.
                    _productRepository.FilterLuceneProducts(supplier, Session.CurrentUser, LuceneRawResults);

                    // The Select runs lazily, so the conversion, including Convert.ToInt32 on each
                    // id, happens inside ToObservableCollection within this try block.
                    var itemViewModels = LuceneRawResults.Select(x => ConvertToItemViewModel(x));

                    // Unlike the database path, FilterSearchResults is not called here.
                    // FilteredSearchResults becomes the same instance as SearchResults.
                    SearchResults = itemViewModels.ToObservableCollection();
                    FilteredSearchResults = SearchResults;
                }
                else
                {
                    SearchResults.Clear();
                    FilteredSearchResults.Clear();
                }
            }
            catch (Exception ex)
            {
                // The exception handler is started without being awaited, so this method returns
                // straight after.
                HandleExceptionAsync(ex);
            }
        }

        /// <summary>
        /// Empty text returns before anything is cleared, so earlier results stay on screen.
        /// </summary>
        private void Search()
        {
            if (string.IsNullOrEmpty(SearchText))
            {
                return;
            }

            // Category, customer and text are captured before the background work starts, so a
            // later mode toggle or new keystroke does not change the query already in flight.
            var categoryId = ParentCategoryId;
            // The selected customer is captured with the category, so a customer change during the
            // search does not alter the database query.
            var selectedUser = Session.SelectedCustomer;
            SearchResults.Clear();
            FilteredSearchResults.Clear();
            var searchText = SearchText;

            RunInBackground(async () =>
            {
                try
                {
                    // A typed search resets the barcode flag, so CompleteSearchAsync reads
                    // full-text results again when full-text search is on.
                    IsFromBarcode = false;
                    // IsSearching disables the toggle and scan commands for the length of the
                    // search.
                    IsSearching = true;
                    if (IsFullTextSearch)
                    {
                        SearchFromLucene(categoryId, CurrentSupplier, searchText);
                    }
                    else
                    {
                        await SearchFromDbAsync(selectedUser, categoryId, searchText);
                    }

                    // The collection is kept non-null for the view bindings.
                    FilteredSearchResults = FilteredSearchResults ?? new ObservableCollection<CatalogSearchItemViewModel>();
                    IsSearching = false;
                }
                catch (Exception ex)
                {
                    HandleExceptionAsync(ex);
                }
            });
        }

        /// <summary>
        /// Runs both for typed searches and for scanned text. The selected user and category are
        /// the values captured by the caller.
        /// </summary>
        private async Task SearchFromDbAsync(WpUser selectedUser, int parentCategoryId, string searchText)
        {
            // The first pass shows the cached matches at once. The second pass, after the fetch,
            // shows the products that were fetched and cached.
            UpdateItemsFromDb(selectedUser, parentCategoryId, searchText);

            // The cached matches are read before the fetch. They are handed to the fetch and later
            // to the cache invalidation, which compares them with the fetched products.
            var existingProducts = _productRepository.GetRawProductsBySearchText(CurrentSupplier, searchText);
            var fetchingTasks = new List<Task>();
            // The text fetch always runs. The barcode fetch is added only when the Barcode filter
            // is selected.
            var textTask = _productRepository.FetchAndCacheProductsUsingSearchAsync(CurrentSupplier, searchText, existingProducts);
            fetchingTasks.Add(textTask);

            if (ToFilterByBarcode)
            {
                var barcodeTask = _productRepository.FetchAndCacheProductUsingBarcodeAsync(CurrentSupplier, searchText);
                fetchingTasks.Add(barcodeTask);
            }

            // The barcode fetch only fills the cache. Its products are picked up by the second
            // UpdateItemsFromDb pass, and only the text fetch result is used in the cache
            // invalidation.
            await Task.WhenAll(fetchingTasks);
            var products = textTask.Result;
            // Cached products that are absent from the new fetch are removed, and the fetched
            // products are then written into the cache.
            _catalog.InvalidateAndDeleteProductsFromCache(products, existingProducts);
            _catalog.UpdateProductsInCache(products);

            // The cache refresh always runs, but the visible list is rebuilt only when the user
            // has not typed something else meanwhile, so stale fetches never replace newer
            // results.
            if (searchText == SearchText)
            {
                UpdateItemsFromDb(selectedUser, parentCategoryId, searchText);

                // If the page has already closed while the fetch ran, the refreshed items are
                // broadcast through MessagingCenter instead of being shown here.
                if (!IsViewVisible)
                {
                    Xamarin.Forms.MessagingCenter.Send<object, IList<ICatalogItem>>(this, "SearchItemsAfterFetchReceived", DbSearchRawItems);
                }
            }

            // The sales return serial check runs after every database search, whether or not the
            // refreshed list was shown.
            await AutomateSearchForSerialNumberForSalesReturnCartAsync();
        }

        /// <summary>
        /// Builds the database rows for one text. Categories and products are queried separately,
        /// merged into DbSearchRawItems, converted and then filtered by the Category option.
        /// </summary>
        private void UpdateItemsFromDb(WpUser selectedUser, int parentCategoryId, string searchText)
        {
            // Whitespace-only text clears SearchResults and returns before DbSearchRawItems is
            // touched.
            if (string.IsNullOrWhiteSpace(searchText))
            {
                SearchResults.Clear();
                return;
            }

            // Categories matching the text under the given parent are fetched whatever filters are
            // on. Child categories are included.
            var categories = _productRepository.GetVisibleCategories(CurrentSupplier, selectedUser, parentCategoryId, searchText, includeChildCategories: true);

            var debtorCodes = Enumerable.Empty<string>();
            // The transferred flag is reset for each search, and the visibility property is raised
            // so the view re-reads the error state.
            IsSerialNumberTransferred = false;
            RaisePropertyChanged(() => IsSerialNumberTransferredErrorVisible);

            // The serial number lookup uses this customer's price history. Serials that have been
            // transferred away are excluded from the matches and are only recorded so that an
            // error can be shown.
            if (ToFilterBySerialNumber && _session.SelectedCustomer != null)
            {
                // Serial matching needs a selected customer. Without one, the serial filter adds
                // no SKUs.
                var priceHistories = _orderRepository.GetPriceHistory(_session.Supplier, _session.SelectedCustomer?.DebtorCode);
                IsSerialNumberTransferred = priceHistories.Any(x => x.TransferredSerialNumbers.Contains(searchText));
                SerialNumberTransferred = searchText;
                // Despite the name, debtorCodes holds the line item SKUs whose recorded serial
                // numbers contain the search text and were not transferred.
                debtorCodes = priceHistories.Where(x => x.SerialNumbers.Contains(searchText) && !x.TransferredSerialNumbers.Contains(searchText))
                    .Select(x => x.LineItemProductSku);
            }

            var products = new List<WpProduct>();
            // Categories come from a separate query, so when only the Category filter is on, the
            // product list stays empty.
            if (ToFilterByBarcode || ToFilterByDescription || ToFilterByName || ToFilterBySku || ToFilterBySerialNumber)
            {
                // Variations are excluded, so only top-level products are listed.
                products = _productRepository.GetProducts(
                    supplier: CurrentSupplier,
                    categoryId: parentCategoryId,
                    filterText: searchText,
                    
                    includeChildCategories: true,
                    toFilterByBarcode: ToFilterByBarcode,
                    toFilterByDescription: ToFilterByDescription,
                    toFilterByName: ToFilterByName,
                    toFilterBySku: ToFilterBySku,
                    toFilterByMultipleSkusFromSerialNumber: ToFilterBySerialNumber,
                    productSkusFilterBySerialNumber: debtorCodes).Where(p => !p.IsVariation).ToList();

                // Discontinued products are removed only when the navigation parameter asked for
                // it.
                if (HideDiscontinuedProducts)
                {
                    products = products.Where(x => !x.IsDiscountinued).ToList();
                }

                // The last step keeps only products allowed by the current user's supplier codes.
                var supplierCodes = Session.CurrentUser.SupplierCodes;
                products = _productRepository.FilterBasedOnSupplierCode(supplierCodes, products).ToList();
            }

            // The existing list is cleared and refilled rather than replaced. Its setter is
            // therefore not used, and no change notification is raised for DbSearchRawItems here.
            DbSearchRawItems.Clear();
            DbSearchRawItems.AddRange(categories);
            DbSearchRawItems.AddRange(products);

            // Rows are built in the merged order, categories first and then products.
            var itemViewModels = new List<CatalogSearchItemViewModel>();
            foreach (var item in DbSearchRawItems)
            {
                var itemViewModel = ConvertToItemViewModel(item, searchText);
                // A null view model means the item was rejected by the count-order check.
                if (itemViewModel != null)
                {
                    itemViewModels.Add(itemViewModel);
                }
            }

            SearchResults = new ObservableCollection<CatalogSearchItemViewModel>(itemViewModels);
            // FilterSearchResults chooses whether category rows stay visible, based on the
            // Category option.
            FilterSearchResults();
        }

        /// <summary>
        /// Categories always become rows. Products may be rejected, and this method then returns
        /// null, which the caller skips.
        /// </summary>
        private CatalogSearchItemViewModel ConvertToItemViewModel(ICatalogItem item, string searchText)
        {
            if (item is WpCategory category)
            {
                return new CatalogSearchFromDbItemViewModel(category.Id, category.CategoryDisplayName, searchText);
            }

            var product = item as WpProduct;

            // In count-order mode, composite or bundle products that fail the integrity check are
            // left out of the results.
            if (!ProductIntegrityService.IsValidCompositeOrBundleProductForTakeCountTakeOrder(product) && CurrentMode == Mode.CountOrder)
            {
                return null;
            }

            // The product id is passed both as a number and as text, and the row also receives its
            // barcodes, SKU, the search text and a snapshot list of the current filters.
            return new CatalogSearchFromDbItemViewModel(
                    product.Id,
                    product.Id.ToString(),
                    product.ProductDisplayName,
                    product.Description,
                    product.Barcodes.ToList(),
                    product.Sku,
                    searchText,
                    Filters.ToList());
        }

        /// <summary>
        /// Index ids are strings. Convert.ToInt32 throws FormatException for a non-numeric id, and
        /// FilterLuceneRawResult matches rows against the raw string id.
        /// </summary>
        private CatalogSearchItemViewModel ConvertToItemViewModel(LuceneSearchResult item)
        {
            if (item.IsCategory)
            {
                return new CatalogSearchLuceneItemViewModel(
                    Convert.ToInt32(item.Id),
                    item.Id,
                    item.Name,
                    item.HighlightedName);
            }

            return new CatalogSearchLuceneItemViewModel(
                    Convert.ToInt32(item.Id),
                    item.Id,
                    item.Name,
                    item.Description,
                    item.Sku,
                    item.HighlightedName,
                    item.HighlightedDescription,
                    item.HighlightedSku);
        }

        /// <summary>
        /// The camera path. The cart name is read once, before the asynchronous scan starts.
        /// </summary>
        private async Task ScanBarcodeAsync()
        {
            var cartName = CartName;
            var scannedBarCode = await _barcodeScanner.ScanOnceAsync(cartName);
            // Interpolation turns a null scan string into an empty string, so Trim cannot throw.
            // Empty text is ignored by SearchInCatalogByText.
            var barcodeString = $"{scannedBarCode.ScannedBarcodeString}".Trim();

            // The flag is set before the search so that CompleteSearchAsync and the sales return
            // serial check treat this as a scan, even when full-text search is on.
            IsFromBarcode = true;
            SearchInCatalogByText(barcodeString);
        }

        /// <summary>
        /// Shared by the camera scan, the hardware scanner and Initialize. It writes SearchText
        /// itself and always uses the database path, without setting IsSearching.
        /// </summary>
        private void SearchInCatalogByText(string searchText)
        {
            RunInBackground(async () =>
            {
                if (!string.IsNullOrEmpty(searchText))
                {
                    SearchText = searchText;
                    // The category and customer are captured after SearchText is set, in the same
                    // way Search does.
                    var categoryId = ParentCategoryId;
                    var selectedUser = Session.SelectedCustomer;
                    SearchResults.Clear();
                    FilteredSearchResults.Clear();

                    await SearchFromDbAsync(selectedUser, categoryId, SearchText);
                }
            });
        }

        /// <summary>
        /// By default, Name, Sku, Category and, when enabled, SerialNumber are selected, and
        /// Barcode and Description are not. The list order here is the order the options appear in.
        /// </summary>
        private void InitializeFilterOptions()
        {
            var FilterOptions = new List<FilterOptionItemViewModel>
            {
                new FilterOptionItemViewModel(AppResource.Name, SearchFilterOption.Name.ToString(), true),
                new FilterOptionItemViewModel(SearchFilterOption.Sku.ToString(), SearchFilterOption.Sku, true),
                new FilterOptionItemViewModel(AppResource.Barcode, SearchFilterOption.Barcode, false),
            };

            // The serial number option exists only when stock settings enable serial numbers.
            // Otherwise ToFilterBySerialNumber is always false.
            if (Settings.CloudSettings.SettingsStock.EnableSerialNumber)
            {
                FilterOptions.Add(new FilterOptionItemViewModel(AppResource.SerialNumber, SearchFilterOption.SerialNumber, true));
            }

            FilterOptions.AddRange(new List<FilterOptionItemViewModel>
            {
                new FilterOptionItemViewModel(AppResource.Description, SearchFilterOption.Description, false),
                new FilterOptionItemViewModel(AppResource.Category, SearchFilterOption.Category, true),
            });

            // When saved filter options exist, they replace the default selection. Filters that
            // are not saved become deselected.
            if (!SearchConfiguredFitlerOptions.IsNullOrEmpty())
            {
                foreach (var filter in FilterOptions)
                {
                    // For example, a stored list of Name and Barcode leaves those two selected and
                    // deselects Sku, Category and the rest.
                    var isFound = SearchConfiguredFitlerOptions.Any(i => i == filter.SearchFilter);
                    filter.IsSelected = isFound;
                }
            }

            // Assigning through the setter raises the ToFilterBy notifications for the new
            // collection.
            Filters = FilterOptions.ToObservableCollection();
        }

        /// <summary>
        /// Unlike Search, this reads ParentCategoryId and SearchText when the background work runs,
        /// and it neither clears the results first nor sets IsSearching.
        /// </summary>
        private void FilterOptionSelected(FilterOptionItemViewModel option)
        {
            // The selection is toggled at once, and the current text is then searched again with
            // the new filters.
            option.IsSelected = !option.IsSelected;

            RunInBackground(async () =>
            {
                if (!SearchText.IsNullOrEmpty())
                {
                    if (IsFullTextSearch)
                    {
                        SearchFromLucene(ParentCategoryId, CurrentSupplier, SearchText);
                    }
                    else
                    {
                        await SearchFromDbAsync(Session.SelectedCustomer, ParentCategoryId, SearchText);
                    }
                }
            });
        }

        /// <summary>
        /// For example, 2 category rows and 3 product rows with Category off give 3 visible rows.
        /// With Category on, the same instance as SearchResults is shown.
        /// </summary>
        private void FilterSearchResults()
        {
            // Category rows appear in the results only while the Category filter is selected.
            // SearchResults itself always keeps them.
            if (ToFilterByCategory)
            {
                // Sharing the instance means the setter's reference check raises nothing if it was
                // already shared.
                FilteredSearchResults = SearchResults;
            }
            else
            {
                FilteredSearchResults = SearchResults
                    .Where(result => !result.IsCategory).ToObservableCollection();
            }
        }

        /// <summary>
        /// Keeps the index hits in their original order, for those whose id appears among the
        /// visible rows.
        /// </summary>
        private List<LuceneSearchResult> FilterLuceneRawResult()
        {
            var luceneRawResults = new List<LuceneSearchResult>();

            foreach (var result in LuceneRawResults)
            {
                // Only raw results whose ids are still visible after filtering are returned, so
                // the Category filter toggle also applies to the completed result.
                if (FilteredSearchResults.Any(i => i.IdString == result.Id))
                {
                    luceneRawResults.Add(result);
                }
            }

            return luceneRawResults;
        }

        /// <summary>
        /// Keeps the raw items in their original order, for those whose numeric id appears among
        /// the visible rows. A null list gives an empty result.
        /// </summary>
        private List<ICatalogItem> FilterDbSearchRawResult()
        {
            var iCatalogItems = new List<ICatalogItem>();

            foreach (var iCatalogItem in DbSearchRawItems ?? new List<ICatalogItem>())
            {
                // Any raw item that is not a category is treated as a WpProduct.
                int id = iCatalogItem is WpCategory category ? category.Id : (iCatalogItem as WpProduct).Id;

                // Category and product ids are compared in the same way, so a category and a
                // product that share an id both pass when either is visible.
                if (FilteredSearchResults.Any(i => i.Id == id))
                {
                    iCatalogItems.Add(iCatalogItem);
                }
            }

            return iCatalogItems;
        }

        /// <summary>
        /// Called at the end of every SearchFromDbAsync. It only acts for a scanned search on the
        /// SalesReturn cart with the serial filter on.
        /// </summary>
        private async Task AutomateSearchForSerialNumberForSalesReturnCartAsync()
        {
            // A scanned serial number on a sales return cart finishes the search automatically
            // when it finds a match. If nothing is found and the serial was transferred away, an
            // error is shown instead.
            if (ToFilterBySerialNumber && CartName == "SalesReturn" && IsFromBarcode)
            {
                if (FilteredSearchResults.Any())
                {
                    // No product id is passed, so the completion carries all visible rows.
                    await AutomateCompleteSearchAsync();
                }
                else if (IsSerialNumberTransferred)
                {
                    IsSerialNumberTransferredErrorVisible = true;
                }
            }
        }

        /// <summary>
        /// Shared by the sales return flows. It forwards the optional product id to
        /// CompleteSearchAsync unchanged.
        /// </summary>
        private async Task AutomateCompleteSearchAsync(int? productId = default)
        {
            // The busy state and the loading dialog are cleared before closing, so that neither
            // outlives the page.
            IsBusy = false;
            Dialog.HideLoading();
            await CompleteSearchAsync(productId);
        }

        /// <summary>
        /// Only selected fields with a value become inputs. For example, Name holding "bolt" and an
        /// empty Color field give a single input.
        /// </summary>
        public async void ExecuteAdvanceSearchAsync()
        {
            var inputs = ProductAdvancedSearchInputFields.Where(f => !f.SearchValue.IsNullOrEmpty()).ToList();

            // The whitespace analyzer is created lazily for the current supplier before the first
            // advanced search.
            if (_luceneService.WhitespaceAnalyzer == null)
            {
                _luceneService.InitializeWhitespaceAnalyzer(CurrentSupplier.Subdomain);
            }

            // The query runs synchronously on the calling thread and is materialised so that it
            // can be counted.
            var results = _luceneService.AdvancedSearch(inputs).ToList();
            // A count of 100 or more is reported as possibly exceeding the maximum number of
            // advanced search results.
            bool isExceedingMaxResult = results.Count >= 100;
            // The text is empty because advanced search uses field inputs. The inputs are returned
            // as well, so they can be handed back later as ExistingAdvanceSearchParameter.
            var result = new CatalogAdvanceSearchResult(SearchCategoryId, string.Empty, results, inputs, isExceedingMaxResult);
            await Navigation.Close(this, result);
        }

        /// <summary>
        /// Only the fields present at call time are observed, so the Reactive Extensions merge
        /// covers the list loaded in Initialize.
        /// </summary>
        private void SubscribeToChangesToItems()
        {
            var inputChangedObservables = ProductAdvancedSearchFields.Select(x => x.GetObservable());

            // Edits in any advanced field re-evaluate whether an advanced search can run. The
            // throttle merges bursts of changes that arrive within 1 ms.
            ProductAdvancedSearchFieldObserver = inputChangedObservables.Merge()
                .Throttle(TimeSpan.FromMilliseconds(1))
                .Subscribe(i => RaisePropertyChanged(() => CanExecuteAdvancedSearch));
        }

        private string GetPreferenceKey(string propertyName)
        {
            // Preferences are keyed per supplier subdomain, for example
            // "acme.IsAdvancedSearchToggleEnabled", so each supplier keeps its own settings.
            return $"{CurrentSupplier.Subdomain}.{propertyName}";
        }

        /// <summary>
        /// Flips a single field and persists the full deselected set at once, so the choice
        /// survives reopening the screen.
        /// </summary>
        public void ToggleAdvanceSearchField(object itemVm)
        {
            if (itemVm is ProductAdvanceSearchFieldItemViewModel field)
            {
                field.IsSelected = !field.IsSelected;
                SaveAdvancedSearchFieldOptionToPreference();
            }
        }

        private void SaveAdvancedSearchFieldOptionToPreference()
        {
            // Only the deselected fields are stored. A field that was added to the settings later
            // therefore starts out selected.
            var advancedSearchFields = ProductAdvancedSearchFields.Where(f => f.IsSelected == false).Select(f => f.WpProductAdvancedSearchFields).ToList();
            // The stored objects are matched later in GetProductAdvancedSearchFields by Name and
            // Object, not by reference.
            _preferences.SetObject(GetPreferenceKey(nameof(ProductAdvancedSearchFields)), advancedSearchFields);
        }

        /// <summary>
        /// After selecting every field, the stored deselected list becomes empty.
        /// </summary>
        public void ResetAdvancedSearchFieldSelections()
        {
            ProductAdvancedSearchFields.ForEach(f => f.IsSelected = true);

            RaisePropertyChanged(() => ProductAdvancedSearchInputFields);

            SaveAdvancedSearchFieldOptionToPreference();
        }

        /// <summary>
        /// Only the values are cleared. The field selection and the stored preferences stay as they
        /// are.
        /// </summary>
        public void ResetAdvancedSearchFieldInputs()
        {
            ProductAdvancedSearchFields.ForEach(f => f.SearchValue = string.Empty);

            RaisePropertyChanged(() => ProductAdvancedSearchInputFields);
        }

        /// <summary>
        /// Completion is not handled here. The DownloadTaskUpdateProgression and
        /// LuceneAdvanceSearchDownloadingIndexingCompleted handlers flip the toggle and hide the
        /// popup.
        /// </summary>
        public async void DownloadProductsAsync()
        {
            if (!CanDownloadProducts)
            {
                return;
            }

            // The flag is set before awaiting, so the view shows progress while the download
            // service runs.
            IsDownloading = true;
            await _download.DownloadCatalogProductsAsync(CurrentSupplier);
        }

        private void UpdateProgressBars(DownloadTask receivedTask)
        {
            lock (_lock)
            {
                DownloadProgress = receivedTask.Progress;
                // The progress is a fraction, so 0.25 is displayed as "25 %".
                DownloadProgressDisplay = $"{receivedTask.Progress * 100} %";
            }
        }

        /// <summary>
        /// Sets the shared menu flag that the base view model exposes.
        /// </summary>
        public void ShowMenuCommandFunction() => IsMenuVisible = true;

        /// <summary>
        /// Closes any popup. The ProductDownload template stays in CurrentPopupWindow until it is
        /// replaced.
        /// </summary>
        public void DismissPopupWindowCommandFunction() => IsPopupWindowVisible = false;

        private void ToggleAdvancedSearchCommandFunction()
        {
            // Advanced search needs the trade agreement data. Until it has been downloaded, the
            // product download popup is shown instead of toggling.
            if (!Session.IsTradeAgreementDownloaded)
            {
                // The popup is shown first and the template is set after it, so the view switches
                // to the product download content.
                ShowPopupWindow();
                CurrentPopupWindow = PopupTemplate.ProductDownload;
            }
            else
            {
                IsAdvancedSearchToggleEnabled = !IsAdvancedSearchToggleEnabled;
                // The new toggle state is stored under the supplier key, and Initialize reads it
                // back the next time the screen opens.
                _preferences.Set(GetPreferenceKey(nameof(IsAdvancedSearchToggleEnabled)), IsAdvancedSearchToggleEnabled);
            }
        }

        /// <summary>
        /// Builds one row per configured field in settings order. Without any configured fields, it
        /// returns an empty collection.
        /// </summary>
        private ObservableCollection<ProductAdvanceSearchFieldItemViewModel> GetProductAdvancedSearchFields()
        {
            var productAdvancedSearchFields = _settings?.CloudSettings?.Site?.Catalog?.ProductAdvancedSearchFields;
            if (productAdvancedSearchFields.IsNullOrEmpty())
            {
                return new ObservableCollection<ProductAdvanceSearchFieldItemViewModel>();
            }

            // Present when the screen is reopened from an earlier advanced search. It is null for
            // a fresh search.
            var advanceSearchParametersViewModel = InitialParameter?.ExistingAdvanceSearchParameter;

            var productAdvancedSearchFieldPreferences = new ObservableCollection<ProductAdvanceSearchFieldItemViewModel>();

            // When nothing is stored, the default empty list makes every field selected.
            var previouslySelectedAdvancedSearchFields = _preferences.GetObject(GetPreferenceKey(nameof(ProductAdvancedSearchFields)), new List<Models.WordPress.CloudSettings.WpProductAdvancedSearchField>());

            foreach (var productAdvancedSearchField in productAdvancedSearchFields)
            {
                // A field is selected unless it appears in the stored deselected list, matched on
                // both Name and Object.
                var isSelected = previouslySelectedAdvancedSearchFields.FirstOrDefault(o => o.Name == productAdvancedSearchField.Name && o.Object == productAdvancedSearchField.Object) == null;
                // A search value entered earlier is restored when the screen is reopened from an
                // existing advanced search, matched by field name.
                var previouslyEnteredSearchText = advanceSearchParametersViewModel?.Where(p => p.Name == productAdvancedSearchField.Name)?.FirstOrDefault()?.SearchValue;
                // A missing earlier value becomes an empty string, so checks such as
                // CanExecuteAdvancedSearch treat the field as empty.
                var productFieldOption = new ProductAdvanceSearchFieldItemViewModel
                {
                    WpProductAdvancedSearchFields = productAdvancedSearchField,
                    IsSelected = isSelected,
                    SearchValue = previouslyEnteredSearchText ?? string.Empty
                };
                productAdvancedSearchFieldPreferences.Add(productFieldOption);
            }

            return productAdvancedSearchFieldPreferences;
        }

        /// <summary>
        /// Only selected fields are checked. Text left in a deselected field does not trigger the
        /// confirmation.
        /// </summary>
        public override bool OnBack()
        {
            // Back navigation is intercepted only when some advanced field holds text, and the
            // user is asked before that input is discarded.
            if (!ProductAdvancedSearchInputFields.Any(f => !f.SearchValue.IsNullOrEmpty()))
            {
                return false;
            }

            RunInForeground(async () =>
            {
                try
                {
                    // The confirmation runs in the foreground, and any exception from the dialog
                    // or the close goes to HandleExceptionAsync.
                    if (await Dialog.ConfirmAsync(AppResource.ConfirmDiscardSearch, AppResource.Confirm))
                    {
                        // The close is started without being awaited, once the user confirms.
                        Navigation.Close(this);
                    }
                }
                catch (Exception ex)
                {
                    HandleExceptionAsync(ex);
                }
            });

            // Returning true stops the default back handling while the confirmation is open. The
            // page closes only if the user agrees.
            return true;
        }
    }
}
