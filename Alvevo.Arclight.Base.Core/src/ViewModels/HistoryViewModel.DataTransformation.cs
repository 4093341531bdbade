/*
 * Loads history data (orders, stock count events, tasks and trip documents) into the shared
 * `_sourceCache` through ReactiveUI commands, and drives those loads from the document selection.
 * `SetupDataTransformationEvents` builds the commands and their subscriptions, each of which adds
 * or updates the cache. `WhenDocumentDataChanged` watches `SelectedDocumentIndex` and
 * `SelectedDocumentView`, picks a branch by substrings of the document's `Code`, sets the UI flags
 * and runs the matching load command. It runs those commands when selections change, so
 * `SetupDataTransformationEvents` must be called first. `OnSelectedDocumentViewGroup` switches the
 * group and resets the document index, which starts that chain.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using DynamicData;
using MvvmCross.Navigation;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class HistoryViewModel : BasePriceViewModelWithResult<HistoryParameter, OrdersResult>
    {

        #region Observable Container
        /// <summary>
        /// Source handed to `LoadMoreStockCountCommand`; each execution of the command subscribes
        /// to whatever this field holds at that moment.
        /// </summary>
        System.IObservable<System.Collections.Generic.IList<Alvevo.Arclight.Base.Core.Models.WordPress.StockCount.WpStockCountEvent>> stockCountEventsMergedObservable;
        System.IObservable<System.Collections.Generic.IList<Alvevo.Arclight.Base.Core.Models.WordPress.Tasks.WpTask>> taskHistoryObservable;
        System.IObservable<System.Collections.Generic.IList<Alvevo.Arclight.Base.Core.Models.WordPress.WpOrder>> tripDocumentHistoryObservable;

        /// <summary>
        /// Flags that gate the first-time loads per document kind; the activity and trip document
        /// flags are cleared as soon as their first load starts, so reselecting those views does
        /// not fetch again through the first-load path.
        /// </summary>
        bool isFirstTimeLoadStockCount = true;
        bool isFirstTimeLoadActivity = true;
        bool isFirstTimeLoadTripDocuments = true;

        protected void SetupDataTransformationEvents()
        {
            // `FromAsync` is cold, so every execution of `LoadMoreTripDocumentHistoryCommand`
            // calls the fetch again for the `CurrentSupplier` of that moment; on failure the error
            // goes to `HandleExceptionAsync` with `false` and the sequence completes empty, so the
            // command emits nothing and the cache is left unchanged instead of the command
            // faulting.
            tripDocumentHistoryObservable = Observable
                .FromAsync(() => FetchAndCacheAndGetTripDocumentsByRepresentativeIdAsync(this.CurrentSupplier))
                .Catch<IList<WpOrder>, Exception>(ex =>
                {
                    HandleExceptionAsync(ex, false);
                    return Observable.Empty<List<WpOrder>>();
                });

            #region LoadMoreStockCount
            // `CreateFromObservable` subscribes to the stored observable on each `Execute`, and
            // every list it emits reaches the subscription below.
            this.LoadMoreStockCountCommand = ReactiveCommand.CreateFromObservable<Unit, IList<WpStockCountEvent>>(_ => stockCountEventsMergedObservable);

            // `SourceCache.AddOrUpdate` with a list inserts each item or replaces the cached item
            // with the same key, so repeated loads do not duplicate rows.
            this.LoadMoreStockCountCommand
                .Subscribe(stockCount => { _sourceCache.AddOrUpdate(stockCount); });
            #endregion LoadMoreStockCount

            #region LoadMoreTaskHistory
            this.LoadMoreTaskHistoryCommand = ReactiveCommand.CreateFromObservable<Unit, IList<WpTask>>(_ => taskHistoryObservable);

            this.LoadMoreTaskHistoryCommand
                .Subscribe(taskHistory => { _sourceCache.AddOrUpdate(taskHistory); });

            // Results are observed on the main thread so the activity first load finishes on the
            // UI thread.
            this.FirstLoadTaskHistoryCommand = ReactiveCommand.CreateFromTask(() => FirstTimeLoadActivityAsync(), outputScheduler: RxApp.MainThreadScheduler);
            #endregion LoadMoreTaskHistory

            #region LoadMoreTripDocumentHistory
            this.LoadMoreTripDocumentHistoryCommand = ReactiveCommand.CreateFromObservable<Unit, IList<WpOrder>>(_ => tripDocumentHistoryObservable);

            this.LoadMoreTripDocumentHistoryCommand
                .Subscribe(tripDocuments => { _sourceCache.AddOrUpdate(tripDocuments); });

            // Unlike the load-more path, this awaits the fetch without a `Catch`, so a failure
            // reaches the command's `ThrownExceptions` rather than `HandleExceptionAsync`.
            this.FirstLoadTripDocumentHistoryCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                IList<WpOrder> Orders = await FetchAndCacheAndGetTripDocumentsByRepresentativeIdAsync(this.CurrentSupplier);
                _sourceCache.AddOrUpdate(Orders);
            }, outputScheduler: RxApp.MainThreadScheduler);
            #endregion LoadMoreTripDocumentHistory

            // The try only guards reading `OrdersMergedObservable`; errors the observable emits
            // later are not caught here.
            LoadMoreCommand = ReactiveCommand.CreateFromObservable<Unit, IList<WpOrder>>(_ =>
            {
                try
                {
                    return OrdersMergedObservable;
                }
                catch (Exception exception)
                {
                    HandleException(exception, false);
                }
                return null;
            });

            // `IsExecuting` emits true when a load starts and false when it ends, so the busy
            // state and the load-more indicator follow the in-flight load.
            LoadMoreCommand.IsExecuting
                .Subscribe(isLoadingMore =>
                {
                    this.IsBusy = isLoadingMore;
                    this.IsLoadMoreVisible = isLoadingMore;
                });

            LoadMoreCommand
                .Subscribe(orders =>
                {
                    try
                    {
                        // Orders are added one at a time; an exception stops the loop, keeps the
                        // orders already added and is reported without rethrowing.
                        foreach (var order in orders) { _sourceCache.AddOrUpdate(order); }
                    }
                    catch (Exception exception)
                    {
                        HandleException(exception, false);
                    }
                });

            // Same source as `LoadMoreCommand`, but output arrives on the main thread, the cache
            // is updated in one batch call, and `IsBusy` is not tied to it.
            this.FirstLoadCommand = ReactiveCommand.CreateFromObservable<Unit, IList<WpOrder>>(_ =>
            {
                try
                {
                    return OrdersMergedObservable;
                }
                catch (Exception exception)
                {
                    HandleException(exception, false);
                }
                return null;
            }, outputScheduler: RxApp.MainThreadScheduler);
            this.FirstLoadCommand.Subscribe(orders =>
            {
                try
                {
                    _sourceCache.AddOrUpdate(orders);
                }
                catch (Exception exception)
                {
                    HandleException(exception, false);
                }
            });
        }
        #endregion Observable Container

        #region Select Document View Group
        /// <summary>
        /// Bounds check for `OnSelectedDocumentViewGroup`, which indexes without checking; with
        /// three groups, indexes 0 to 2 pass, while -1, 3, a null list or an empty list fail.
        /// </summary>
        public bool CanSelectDocumentViewGroup(int index)
        {
            return DocumentViewGroups != null &&
                DocumentViewGroups.Any() &&
                index < DocumentViewGroups.Count &&
                index >= 0;
        }

        public void OnSelectedDocumentViewGroup(int index)
        {
            // Throws for an index out of range, so callers are expected to check with
            // `CanSelectDocumentViewGroup` first.
            var selectedDocumentViewGroup = DocumentViewGroups[index];
            this.ShowLoadingBar = true;
            this.SelectedDocumentViewGroup = selectedDocumentViewGroup;
            this.DocumentNames = selectedDocumentViewGroup.GetDocumentNames();
            this.DocumentCodes = selectedDocumentViewGroup.GetDocumentCodes();
            // Setting this index and then raising its change explicitly makes the
            // `SelectedDocumentIndex` pipelines in `WhenDocumentDataChanged` run for the new
            // group, even if the setter raised nothing.
            this.SelectedDocumentIndex = GetDefaultDocumentIndex();

            // Only groups whose code contains "documents" (any case) apply filters here.
            if (this.SelectedDocumentViewGroup.Code.Contains("documents", StringComparison.OrdinalIgnoreCase))
            {
                ApplyFilters();
            }
            //initialize to no details to display
            this.RaisePropertyChanged(() => this.SelectedDocumentIndex);
            // Item selection state is reset so nothing from the previous group stays selected.
            this.HasSelectedOrderItems = false;
            this.IsSelectAllDocumentSelectionActive = false;
            this.ShowLoadingBar = false;
        }
        #endregion Select Document View Group

        protected void WhenDocumentDataChanged()
        {
            // Maps an in-range index to a document of the selected group and makes it the
            // `SelectedDocumentView`, which then triggers the branches below.
            Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                          handler => this.PropertyChanged += handler,
                          handler => this.PropertyChanged -= handler)
                      .Where(x => x.EventArgs.PropertyName == nameof(SelectedDocumentIndex))
                      .Select(x => this.SelectedDocumentIndex)
                      .Where(index => SelectedDocumentViewGroup != null &&
                                      SelectedDocumentViewGroup.Documents != null &&
                                      SelectedDocumentViewGroup.Documents.Any() &&
                                      index >= 0 &&
                                      index < SelectedDocumentViewGroup.Documents.Count)
                      .Select(index => SelectedDocumentViewGroup.Documents[index])
                      .Subscribe(selectedDocument =>
                      {
                          if (string.IsNullOrEmpty(DefaultDocumentCode))
                          {
                              this.SelectedDocumentView = selectedDocument;
                          }
                          else
                          {
                              var isDocumentSameAsDefaultDocument = selectedDocument.Code.Equals(DefaultDocumentCode, StringComparison.OrdinalIgnoreCase);
                              this.SelectedDocumentView = selectedDocument;
                          }
                      });

            // Complementary pipeline: when the group is missing or has no documents, the cache is
            // cleared so rows from the previous group disappear; an out-of-range index on a
            // non-empty group matches neither pipeline.
            Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                          handler => this.PropertyChanged += handler,
                          handler => this.PropertyChanged -= handler)
                      .Where(x => x.EventArgs.PropertyName == nameof(SelectedDocumentIndex))
                      .Select(x => this.SelectedDocumentIndex)
                      .Where(index => SelectedDocumentViewGroup == null ||
                                      SelectedDocumentViewGroup.Documents == null ||
                                      SelectedDocumentViewGroup.Documents.Count == 0)
                      .Subscribe(selectedDocument => { _sourceCache.Clear(); });

            // `WhenAnyValue` emits the current value on subscription and on every change, with
            // nulls dropped; each branch below matches a substring of `Code`, so a code containing
            // several of them runs several branches.
            var SelectedDocumentViewObservable = this
                                                 .WhenAnyValue(property1: x => x.SelectedDocumentView)
                                                 .Where(selectedDocument => selectedDocument != null);

            SelectedDocumentViewObservable
                .Where(documentSelected => documentSelected.Code.Contains("sales_order", StringComparison.OrdinalIgnoreCase))
                .Subscribe(selectedDocument =>
                {
                    this.ShowLoadingBar = true;
                    // The product-centric view is offered only when `IsSelectingCustomer` returns
                    // true.
                    this.IsProductCentricViewAvailable = IsSelectingCustomer();
                    this.HasBarcodeButton = true;
                    this.SelectedDocumentStatuses = selectedDocument.GetStatusSlugs();
                    this.Filters = selectedDocument.BoFilters;
                    if (!SelectedDocumentView.Code.Contains("sales_order", StringComparison.OrdinalIgnoreCase))
                    {
                        ApplyFilters();
                    }
                    // A load runs only when both checks on the document pass;
                    // `DisposeWith(Subscriptions)` ties the execution's subscription to the view
                    // model's subscriptions.
                    if (selectedDocument.IsInitialOffset() &&
                        selectedDocument.IsFetchMoreInitialDate())
                    {
                        LoadMoreCommand
                            .Execute()
                            .Subscribe()
                            .DisposeWith(Subscriptions);
                    }

                    this.ShowLoadingBar = false;
                });

            SelectedDocumentViewObservable
                .Where(documentSelected => documentSelected.Code.Contains("stock_count", StringComparison.OrdinalIgnoreCase))
                .Subscribe(selectedDocument =>
                {
                    this.ShowLoadingBar = true;
                    this.IsProductCentricViewAvailable = false;
                    this.HasBarcodeButton = false;
                    this.SelectedDocumentStatuses = new List<string>();
                    this.Filters = selectedDocument.BoFilters;

                    SelectedDocumentView.LoadMoreOffsetReachedLimit();
                    SelectedDocumentView.SetFetchMoreOldestDateToRechedLimit();

                    // The stock count load runs only while this flag is set.
                    if (isFirstTimeLoadStockCount)
                    {
                        LoadMoreStockCountCommand
                            .Execute()
                            .Subscribe()
                            .DisposeWith(Subscriptions);
                    }

                    this.ShowLoadingBar = false;
                });

            SelectedDocumentViewObservable
                .Where(documentSelected => documentSelected.Code.Contains("activity", StringComparison.OrdinalIgnoreCase))
                .Subscribe(selectedDocument =>
                {
                    this.ShowLoadingBar = true;
                    this.IsProductCentricViewAvailable = false;
                    this.HasBarcodeButton = false;
                    this.SelectedDocumentStatuses = new List<string>();
                    this.Filters = selectedDocument.BoFilters;

                    // default the date range if not set
                    if (!this.Filters.IsNullOrEmpty())
                    {
                        // Only a `DateRangeFilter` whose name is exactly "Date Range" is
                        // defaulted.
                        var dateRangeFilter = Filters
                                              .OfType<DateRangeFilter>()
                                              .FirstOrDefault(x => x.Name == "Date Range");

                        var startDate = dateRangeFilter?.StartDate;
                        var endDate = dateRangeFilter?.EndDate;

                        // When both dates are empty, the range becomes the last day; selected at
                        // 10:00, it runs from 10:00 the day before to 10:00 now (plus the few
                        // ticks between the two `DateTime.Now` calls).
                        if (dateRangeFilter != null && !startDate.HasValue && !endDate.HasValue)
                        {
                            dateRangeFilter.StartDate = DateTime.Now.AddDays(-1);
                            dateRangeFilter.EndDate = DateTime.Now;
                        }
                    }

                    if (isFirstTimeLoadActivity)
                    {
                        // This on first load
                        FirstLoadTaskHistoryCommand.Execute().Subscribe().DisposeWith(Subscriptions);
                        // The flag is cleared right after `Execute` is subscribed, not when the
                        // load finishes, so reselecting during the load does not start a second
                        // one.
                        isFirstTimeLoadActivity = false;
                    }

                    this.ShowLoadingBar = false;
                });

            SelectedDocumentViewObservable
                .Where(documentSelected => documentSelected.Code.Contains("documents", StringComparison.OrdinalIgnoreCase))
                .Subscribe(selectedDocument =>
                {
                    this.ShowLoadingBar = true;
                    this.IsProductCentricViewAvailable = false;
                    this.HasBarcodeButton = false;
                    this.SelectedDocumentStatuses = selectedDocument.GetStatusSlugs();
                    this.Filters = selectedDocument.BoFilters;

                    // The trip document first load is triggered once; later loads go through
                    // `LoadMoreTripDocumentHistoryCommand`.
                    if (isFirstTimeLoadTripDocuments)
                    {
                        FirstLoadTripDocumentHistoryCommand.Execute().Subscribe().DisposeWith(Subscriptions);
                        isFirstTimeLoadTripDocuments = false;
                    }

                    this.ShowLoadingBar = false;
                });

            // The null check reads the property rather than the emitted value; with three filters,
            // one of them tampered, both `HasFilters` and `IsFilterTampered` become true, while an
            // empty list sets both to false.
            this
                .WhenAnyValue(x => x.Filters)
                .Where(x => this.Filters != null)
                .Subscribe(filters =>
                {
                    this.ShowLoadingBar = true;
                    this.HasFilters = filters.Any();
                    this.IsFilterTampered = filters.Any(x => x.IsTampered);
                    this.ShowLoadingBar = false;
                });
        }

        // Set up in SetupDataTransformationEvents; the first page of orders is loaded through it.
        public ReactiveCommand<Unit, IList<WpOrder>> FirstLoadCommand { get; private set; }
    }
}
