/*
 * Builds the view model behind a history list: history records are held in a keyed cache and
 * pushed through a reactive pipeline that filters, converts, sorts and binds them into a read-only
 * collection for the UI. The filter and the sort order are observables built from view-model
 * properties, so changing those properties re-evaluates the cached records without reloading them.
 * The constructor stores the injected services, wires the pipeline and the other subscriptions
 * into one disposable group, and assigns the current user last.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.HistoryStrategy;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class HistoryViewModel : BasePriceViewModelWithResult<HistoryParameter, OrdersResult>
    {
        /// <summary>
        /// A composite format that inserts its single argument unchanged.
        /// </summary>
        private const string SearchStringFormat = "{0}";
        private const int OrderCountThresholdForInitialLoad = 70;
        private const int OrderCountThresholdForUI = 12;
        private const int TaskCountThresholdForUI = 30;
        private const int LoadMoreConsecutiveLoadsThreshold = 20;
        private const int FetchMoreQuantityLimit = 50;
        private readonly IBranchRepository _branchRepository;
        private readonly IStockCountRepository _stockCountRepository;
        private readonly IOrderIntegrityService _orderIntegrity;
        private readonly IProductIntegrityService _productIntegrity;
        private readonly IAgeingReportService _ageingReport;
        private readonly IOrderRepository _orderRepository;
        private readonly IUserRepository _userRepository;
        private readonly IBarcodeScannerService _barcodeScanner;


        private readonly IPaymentMethodFactory _paymentMethod;
        private readonly IProductRepository _productRepository;
        private readonly IPdfExecutor _pdfExecutor;
        private readonly IExternalBarcodeScannerSubscriber _externalBarcodeScanner;
        private readonly IExternalBarcodeScannerHandlerService _externalBarcodeScannerHandler;
        private readonly IStockCountService _stockCountService;
        private readonly ITaskRepository _taskRepository;
        private readonly ITaskHistoryService _taskHistoryService;
        private readonly IPostRepository _postRepository;
        private readonly ISyncerRunRepository _syncerRunRepository;
        private readonly IWorkflowService _workflowService;
        private readonly ITransactionManager _transaction;
        private readonly IFilterService _filterService;
        private readonly ITripService _tripService;
        private readonly IPaymentService _paymentService;
        private readonly ILineItemPriceExecutor _lineItemPriceExecutor;
        private IHistoryStrategy _historyStrategy;
        private readonly ReadOnlyObservableCollection<HistoryItemViewModel> _itemsRx;

        /// <summary>
        /// Records are keyed by HistoryComboId, so adding a record whose key is already cached
        /// replaces the earlier entry instead of duplicating it.
        /// </summary>
        private readonly SourceCache<IHistoryData, string> _sourceCache =
                 new SourceCache<IHistoryData, string>(x => x.HistoryComboId);

        public const string StatusKey = "status";
        public const string StatusType = "field";
        private bool isSelectAllDocumentSelectionActive;
        /// <summary>
        /// Collects every subscription made in the constructor so that disposing this one object
        /// tears down the whole pipeline.
        /// </summary>
        protected CompositeDisposable Subscriptions { get; } = new CompositeDisposable();

        /// <summary>
        /// Never returns null: an absent filter, an unchecked transfer-status box or null options
        /// all give an empty list.
        /// </summary>
        private List<string> SelectedTransferStatuses
        {
            get
            {
                List<string> transferCodes;
                var transferFilter = TransferStatusFilter;

                if (transferFilter == null)
                    return new List<string>();

                // When the filter exists but its checkbox is off, selected options are ignored and
                // no transfer codes are returned.
                if (IsTransferStatusChecked)
                {
                    // Only options marked IsSelected contribute their Code, and the
                    // null-conditional falls back to an empty list when SelectionOptions is null.
                    transferCodes = transferFilter
                        .SelectionOptions?.Where(x => x.IsSelected)
                        .Select(x => x.Code).ToList() ?? new List<string>();
                }
                else
                {
                    transferCodes = new List<string>();
                }
                return transferCodes;
            }
        }
        /// <summary>
        /// Follows the same rules as SelectedTransferStatuses, using the pack-status filter and its
        /// checkbox.
        /// </summary>
        private List<string> SelectedPackStatuses
        {
            get
            {
                List<string> packCodes;
                var packFilter = PackStatusFilter;

                if (packFilter == null)
                    return new List<string>();

                if (IsPackStatusChecked)
                {
                    packCodes = packFilter
                        .SelectionOptions?.Where(x => x.IsSelected)
                        .Select(x => x.Code).ToList() ?? new List<string>();
                }
                else
                {
                    packCodes = new List<string>();
                }
                return packCodes;
            }
        }

        public HistoryViewModel(IBranchRepository branchRepository
            , IStockCountRepository stockCountRepository
            , IOrderIntegrityService orderIntegrity
            , IProductIntegrityService productIntegrity
            , IAgeingReportService ageingReport
            , IPaymentMethodFactory paymentMethod
            , IOrderRepository orderRepository
            , IUserRepository userRepository
            , IBarcodeScannerService barcodeScanner
            , IProductRepository productRepository
            , IPdfExecutor pdfExecutor
            , IExternalBarcodeScannerSubscriber externalBarcodeScanner
            , IExternalBarcodeScannerHandlerService externalBarcodeScannerHandler
            , IStockCountService stockCountService
            , ITaskRepository taskRepository
            , ITaskHistoryService taskHistoryService
            , IPostRepository postRepository
            , ISyncerRunRepository syncerRunRepository
            , IWorkflowService workflowService
            , ITransactionManager transaction
            , IFilterService filterService
            , ITripService tripService
            , IPaymentService paymentService
            , ILineItemPriceExecutor lineItemPriceExecutor
            )
        {
            _branchRepository = branchRepository;
            _stockCountRepository = stockCountRepository;
            _orderIntegrity = orderIntegrity;
            _productIntegrity = productIntegrity;
            _ageingReport = ageingReport;
            _orderRepository = orderRepository;
            _userRepository = userRepository;
            _barcodeScanner = barcodeScanner;
            _paymentMethod = paymentMethod;
            _productRepository = productRepository;
            _pdfExecutor = pdfExecutor;
            _externalBarcodeScanner = externalBarcodeScanner;
            _externalBarcodeScannerHandler = externalBarcodeScannerHandler;
            _stockCountService = stockCountService;
            _taskRepository = taskRepository;
            _taskHistoryService = taskHistoryService;
            _postRepository = postRepository;
            _syncerRunRepository = syncerRunRepository;
            _workflowService = workflowService;
            _transaction = transaction;
            _filterService = filterService;
            _tripService = tripService;
            _paymentService = paymentService;
            _lineItemPriceExecutor = lineItemPriceExecutor;
            // Emits a new predicate whenever SelectedDocumentStatuses, Filters or SearchText
            // changes. Each new predicate makes the Filter step below re-test every cached record.
            var filter = this.WhenAnyValue(x => x.SelectedDocumentStatuses,
                               x => x.Filters,
                               x => x.SearchText,
                               (selectedDocumentStatuses, filters, searchText) =>
                                                      FilterFunction(selectedDocumentStatuses, filters, searchText));

            // The comparer is rebuilt only when Filters changes, which re-sorts the bound list.
            var sort = this.WhenAnyValue(x => x.Filters).Select(SortFunction());

            // The pipeline runs in this order: map the raw record according to the status filter,
            // apply the predicate, build an item view model, sort, then bind on the UI thread.
            _sourceCache
                .Connect()
                .Transform(historyDataItem => HistoryDataBasedOnStatusFilter(historyDataItem))
                .Filter(filter)
                .Transform(item => _historyStrategy.ToItemViewModel(item, SelectedDocumentView, Representatives,
                    CurrencySymbol, HasSelectedCustomer, Filters))
                .Sort(sort, SortOptimisations.None, 100)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _itemsRx)
                .DisposeMany()
                .WhenAnyPropertyChanged()
                .Subscribe(_ =>
                    {
                        // Re-syncs the select-all state and the checkbox event after any per-item
                        // change, such as one item's selection being toggled.
                        UpdateUiForSelectAllDocumentSelection();
                        RaiseCheckBoxEvent();
                    })
                .DisposeWith(Subscriptions);

            // Watches the bound collection itself and publishes whether it is non-empty as
            // HasItems. The checkbox event is raised again because it depends on that value.
            ItemsRx.ToObservableChangeSet(x => x)
                .ToCollection()
                .Select(items => items.Any())
                .Subscribe(hasItems =>
                {
                    HasItems = hasItems;
                    RaiseCheckBoxEvent();
                })
                .DisposeWith(Subscriptions);

            // Each change to IsSelectedAll is pushed down through SelectAllIsChecked.
            this.WhenAnyValue(x => x.IsSelectedAll)
                .Subscribe(_ => SelectAllIsChecked())
                .DisposeWith(Subscriptions);

            // IsLoadingBarVisible is derived from IsBusy and ShowLoadingBar, so a change to either
            // one raises its notification.
            this.WhenAnyValue(x => x.IsBusy, x => x.ShowLoadingBar)
                .Subscribe(_ => { RaisePropertyChanged(() => IsLoadingBarVisible); })
                .DisposeWith(Subscriptions);

            CurrentUser = Session.CurrentUser;
        }
    }
}
