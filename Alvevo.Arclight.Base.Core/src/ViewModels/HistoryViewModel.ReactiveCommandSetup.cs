/*
 * Builds the history screen's reactive pipeline: observables that read and fetch orders, stock
 * count events, task history and trip documents are wrapped in ReactiveUI commands, and every
 * result is pushed into the shared _sourceCache. All load-more commands share one gate that is
 * open only when the latest IsExecuting value says nothing is running. Selection flows from
 * SelectedDocumentViewGroupIndex to the group, then from SelectedDocumentIndex to
 * SelectedDocumentView, and each kind of document view (plain documents, stock_count, activity
 * types, trip types) has its own subscription that sets flags and filters and starts the matching
 * command. Every subscription and gated command is added to Subscriptions, so disposing that
 * collection stops them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using DynamicData;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using System.Reactive.Concurrency;
using Acr.UserDialogs;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class HistoryViewModel : BasePriceViewModelWithResult<HistoryParameter, OrdersResult>
    {
        /// <summary>
        /// Creates each command and subscription once; calling it a second time would add a second
        /// set of handlers next to the first.
        /// </summary>
        void InitializeReactiveCommand()
        {
            // Observable.FromAsync defers each call until subscription, so every command execution
            // runs both the cached read and the remote fetch again. Merge emits both lists as they
            // complete, so the subscriber sees up to two emissions per execution. Only the fetch
            // has a Catch: its errors go to HandleException and become an empty sequence, so the
            // merge still completes with the cached list.
            OrdersMergedObservable = Observable.Merge
            (
                  Observable.FromAsync(() => GetOrdersAsync(false)),
                  Observable.FromAsync(() => FetchOrdersAsync()).Catch<IList<WpOrder>, Exception>
                  (ex =>
                  {
                      HandleException(ex, false);
                      return Observable.Empty<List<WpOrder>>();
                  })
            );

            // Follows the same cached-plus-fetched pattern for stock count events; CurrentSupplier
            // is read at subscription time, so each execution uses the supplier current at that
            // moment.
            IObservable<IList<WpStockCountEvent>> stockCountEventsMergedObservable = Observable.Merge
            (
                  Observable.FromAsync(() => GetStockCountEvents(CurrentSupplier)),
                  Observable.FromAsync(() => FetchAndCacheStockCountEventsAsync(CurrentSupplier)).Catch<IList<WpStockCountEvent>, Exception>
                  (ex =>
                  {
                      HandleException(ex, false);
                      return Observable.Empty<List<WpStockCountEvent>>();
                  })
            );

            // Task history has a single fetch source; on error the command completes without
            // emitting anything, so the cache is left as it was.
            IObservable<IList<WpTask>> taskHistoryObservable = Observable.FromAsync(() => FetchCacheAndGetTaskHistoryBasedOnRepresentativeIdAsync(CurrentSupplier))
            .Catch<IList<WpTask>, Exception>
            (ex =>
            {
                HandleExceptionAsync(ex, false);
                return Observable.Empty<List<WpTask>>();
            });

            // Trip documents follow the same single-fetch pattern, with errors turned into an
            // empty result.
            IObservable<IList<WpOrder>> tripDocumentHistoryObservable = Observable.FromAsync(() => FetchAndCacheAndGetTripDocumentsByRepresentativeIdAsync(CurrentSupplier))
            .Catch<IList<WpOrder>, Exception>
            (ex =>
            {
                HandleExceptionAsync(ex, false);
                return Observable.Empty<List<WpOrder>>();
            });

            // WhenAnyObservable merges the five IsExecuting streams, so each value is the one from
            // whichever command changed most recently, not a combined state of all five.
            var anyLoadCommandIsExecuting = this
               .WhenAnyObservable(
                    x => x.LoadMoreInLoopCommand.IsExecuting,
                    x => x.LoadMoreCommand.IsExecuting,
                    x => x.LoadMoreStockCountCommand.IsExecuting,
                    x => x.LoadMoreTaskHistoryCommand.IsExecuting,
                    x => x.LoadMoreTripDocumentHistoryCommand.IsExecuting
               );

            // Inverted into the shared canExecute gate; StartWith(true) keeps the commands
            // executable before any IsExecuting value arrives.
            var canLoadMore = anyLoadCommandIsExecuting
                .Select(x => !x)
                .StartWith(true);

            // The busy flag and the load-more indicator both follow the same merged stream.
            anyLoadCommandIsExecuting
                .Subscribe(isLoadingMore =>
                {
                    IsBusy = isLoadingMore;
                    IsLoadMoreVisible = isLoadingMore;
                })
                .DisposeWith(Subscriptions);

            // Each execution subscribes to OrdersMergedObservable, so one execution can deliver
            // the cached list and then the fetched list.
            LoadMoreCommand = ReactiveCommand.CreateFromObservable(
                (Unit i) => {
                    try
                    {
                        return OrdersMergedObservable;
                    }
                    catch (Exception ex)
                    {
                        HandleException(ex, false);
                    }

                    return null;
                },
                canLoadMore)
                .DisposeWith(Subscriptions);


            // The whole list is added in one AddOrUpdate, so entries whose keys are already in the
            // cache are replaced rather than duplicated.
            LoadMoreCommand.Subscribe(orders =>
            {
                try
                {
                    _sourceCache.AddOrUpdate(orders);

                }
                catch (Exception ex)
                {
                    HandleException(ex, false);
                }
            }).DisposeWith(Subscriptions);

            // Uses the same source and gate as LoadMoreCommand and differs only in how the results
            // reach the cache.
            LoadMoreInLoopCommand = ReactiveCommand.CreateFromObservable(
                (Unit i) => {
                    try
                    {
                        return OrdersMergedObservable;
                    }
                    catch (Exception ex)
                    {
                        HandleException(ex, false);
                    }

                    return null;
                },
                canLoadMore).DisposeWith(Subscriptions);

            LoadMoreInLoopCommand.Subscribe(orders =>
            {
                try
                {

                    // Adding orders one at a time makes each order its own cache edit, rather than
                    // one batch for the whole list.
                    foreach (WpOrder order in orders)
                    {
                        _sourceCache.AddOrUpdate(order);
                    }
                }
                catch (Exception ex)
                {
                    HandleException(ex, false);
                }
            }).DisposeWith(Subscriptions);

            // No try/catch is used here: fetch errors are already caught in the observable, and
            // errors from the cached read surface on the command's ThrownExceptions.
            LoadMoreStockCountCommand = ReactiveCommand.CreateFromObservable(
                (Unit _) => {
                    return stockCountEventsMergedObservable;
                },
                canLoadMore).DisposeWith(Subscriptions);

            LoadMoreStockCountCommand.Subscribe(stockCount =>
            {
                _sourceCache.AddOrUpdate(stockCount);
            }).DisposeWith(Subscriptions);

            LoadMoreTaskHistoryCommand = ReactiveCommand.CreateFromObservable(
               (Unit _) => {
                   return taskHistoryObservable;
               },
               canLoadMore).DisposeWith(Subscriptions);

            LoadMoreTaskHistoryCommand.Subscribe(taskHistory =>
            {
                _sourceCache.AddOrUpdate(taskHistory);
            }).DisposeWith(Subscriptions);

            // This command has no canExecute gate and is not part of anyLoadCommandIsExecuting, so
            // it can run while a load-more command is executing.
            FirstLoadTaskHistoryCommand = ReactiveCommand.CreateFromTask(() => FirstTimeLoadActivityAsync());

            LoadMoreTripDocumentHistoryCommand = ReactiveCommand.CreateFromObservable(
               (Unit _) => {
                   return tripDocumentHistoryObservable;
               },
               canLoadMore).DisposeWith(Subscriptions);

            LoadMoreTripDocumentHistoryCommand.Subscribe(tripDocuments =>
            {
                _sourceCache.AddOrUpdate(tripDocuments);
            }).DisposeWith(Subscriptions);

            // Awaits the fetch directly instead of using tripDocumentHistoryObservable, so a
            // failure here goes to the command's ThrownExceptions rather than
            // HandleExceptionAsync.
            FirstLoadTripDocumentHistoryCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                IList<WpOrder> orders = await FetchAndCacheAndGetTripDocumentsByRepresentativeIdAsync(CurrentSupplier);
                _sourceCache.AddOrUpdate(orders);
            });

            // The guard drops out-of-range indexes. With 3 groups, for example, an index of -1 or
            // 3 is ignored and the current group stays selected.
            this.WhenAnyValue(x => x.SelectedDocumentViewGroupIndex)
            .Where(index => DocumentViewGroups != null && DocumentViewGroups.Any() && index < DocumentViewGroups.Count && index >= 0)
            .Select(index => DocumentViewGroups[index])
            .Subscribe(viewGroup =>
            {
                ShowLoadingBar = true;

                SelectedDocumentViewGroup = viewGroup;
                DocumentNames = viewGroup.GetDocumentNames();
                DocumentCodes = viewGroup.GetDocumentCodes();

                SelectedDocumentIndex = GetDefaultDocumentIndex(); // Select cached default index

                // Only groups whose code contains "documents" (in any letter case) reapply filters
                // here; the other groups get their filters through the document-view subscriptions
                // below.
                if (SelectedDocumentViewGroup.Code.Contains("documents", StringComparison.OrdinalIgnoreCase))
                {
                    ApplyFilters();
                }

                // Raised explicitly so that the two PropertyChanged listeners below run again
                // against the new group's document list.
                RaisePropertyChanged(() => SelectedDocumentIndex);

                // Clears the selection state, because the visible documents belong to a different
                // group now.
                HasSelectedOrderItems = false;
                IsSelectAllDocumentSelectionActive = false;

                ShowLoadingBar = false;
            })
            .DisposeWith(Subscriptions);

            // Listens to the raw PropertyChanged event so that explicit raises are caught, and
            // StartWith adds the current index as the first value. An index only passes if it fits
            // the current group. With 2 documents, for example, index 2 is dropped.
            Observable
            .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(ev => PropertyChanged += ev, ev => PropertyChanged -= ev)
                            .Where(x => x.EventArgs.PropertyName == nameof(SelectedDocumentIndex))
                            .Select(x => SelectedDocumentIndex)
                            .StartWith(SelectedDocumentIndex)
                            .Where(index => SelectedDocumentViewGroup != null && SelectedDocumentViewGroup.Documents != null && SelectedDocumentViewGroup.Documents.Any() && index >= 0 && index < SelectedDocumentViewGroup.Documents.Count)
                            .Select(index => SelectedDocumentViewGroup.Documents[index])
                            .Subscribe(selectedDocument =>
                            {
                                // When no default code is set, the document is assigned directly
                                // and the comparison below is skipped.
                                if (string.IsNullOrEmpty(DefaultDocumentCode))
                                {
                                    SelectedDocumentView = selectedDocument;
                                    return;
                                }

                                bool isDefault = selectedDocument.Code.Equals(DefaultDocumentCode, StringComparison.OrdinalIgnoreCase);

                                SelectedDocumentView = selectedDocument; // Force UI to refresh
                            })
                            .DisposeWith(Subscriptions);

            // Clears the cache whenever the current group has no documents. StartWith(0) makes
            // this check run once at subscription, and the index value itself is not used.
            Observable
                    .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(ev => PropertyChanged += ev, ev => PropertyChanged -= ev)
                    .Where(x => x.EventArgs.PropertyName == nameof(SelectedDocumentIndex))
                    .Select(x => SelectedDocumentIndex)
                    .StartWith(0)
                    .Where(index => SelectedDocumentViewGroup == null || SelectedDocumentViewGroup.Documents == null || SelectedDocumentViewGroup.Documents.Count == 0)
                    .Subscribe(selectedDocument =>
                    {
                        _sourceCache.Clear();
                    })
                    .DisposeWith(Subscriptions);

            // Handles document views that are neither stock_count nor an activity type.
            // ObserveOn(NewThreadScheduler) runs the handler on a new thread, so these property
            // sets happen off the calling thread.
            this.WhenAnyValue(x => x.SelectedDocumentView)
                   .Where(x => x != null && x.Code != "stock_count" && !WpCloudDocumentView.ActivityTypes.Contains(x.Code))
                   .ObserveOn(NewThreadScheduler.Default)
                   .Subscribe(selectedDocument =>
                   {
                       ShowLoadingBar = true;

                       IsProductCentricViewAvailable = IsSelectingCustomer();
                       HasBarcodeButton = true;
                       SelectedDocumentStatuses = selectedDocument.GetStatusSlugs();
                       Filters = selectedDocument.BoFilters;

                       // Sales order views skip ApplyFilters at this point; other document views
                       // reapply their filters.
                       if (!SelectedDocumentView.Code.Contains("sales_order", StringComparison.OrdinalIgnoreCase))
                       {
                           ApplyFilters();
                       }

                       // Loads automatically only when the view is still at its initial offset and
                       // initial fetch date, so a view that has already paged forward does not
                       // load again.
                       if (selectedDocument.IsInitialOffset() && selectedDocument.IsFetchMoreInitialDate())
                       {
                           LoadMoreCommand.Execute().Subscribe().DisposeWith(Subscriptions);
                       }

                       ShowLoadingBar = false;
                   })
                   .DisposeWith(Subscriptions);

            // This local flag is captured by the stock_count handler below.
            bool isFirstTimeLoadStockCount = true;

            this.WhenAnyValue(x => x.SelectedDocumentView)
                    .Where(x => x != null && x.Code == "stock_count")
                    .ObserveOn(NewThreadScheduler.Default)
                    .Subscribe(selectedDocument =>
                    {
                        ShowLoadingBar = true;

                        IsProductCentricViewAvailable = false;
                        HasBarcodeButton = false;
                        SelectedDocumentStatuses = new List<string>();
                        Filters = selectedDocument.BoFilters;

                        // Puts the view's offset and oldest-date paging markers at their limits
                        // before any stock count data is loaded.
                        SelectedDocumentView.LoadMoreOffsetReachedLimit();
                        SelectedDocumentView.SetFetchMoreOldestDateToRechedLimit();

                        if (isFirstTimeLoadStockCount)
                        {
                            LoadMoreStockCountCommand.Execute().Subscribe().DisposeWith(Subscriptions);
                        }

                        ShowLoadingBar = false;
                    })
                    .DisposeWith(Subscriptions);


            bool isFirstTimeLoadActivity = true;

            this.WhenAnyValue(x => x.SelectedDocumentView)
            .Where(x => x != null && WpCloudDocumentView.ActivityTypes.Contains(x.Code))
            .ObserveOn(NewThreadScheduler.Default)
            .Subscribe(selectedDocument =>
            {
                ShowLoadingBar = true;

                IsProductCentricViewAvailable = false;
                HasBarcodeButton = false;
                SelectedDocumentStatuses = new List<string>();
                Filters = selectedDocument.BoFilters;

                // Gives an empty "Date Range" filter a default window of the last 24 hours. For
                // example, at 10:00 today StartDate becomes 10:00 yesterday and EndDate becomes
                // now. A filter with either date already set is left unchanged.
                if (!Filters.IsNullOrEmpty())
                {
                    DateRangeFilter dateRangeFilter = Filters.OfType<DateRangeFilter>().FirstOrDefault(x => x.Name == "Date Range");
                    DateTime? startDate = dateRangeFilter?.StartDate;
                    DateTime? endDate = dateRangeFilter?.EndDate;

                    if (dateRangeFilter != null && startDate == null && endDate == null)
                    {
                        dateRangeFilter.StartDate = DateTime.Now.AddDays(-1);
                        dateRangeFilter.EndDate = DateTime.Now;
                    }
                }

                // Only the first activity selection starts the load; later activity selections
                // only update flags and filters.
                if (isFirstTimeLoadActivity)
                {
                    FirstLoadTaskHistoryCommand.Execute().Subscribe().DisposeWith(Subscriptions);
                    isFirstTimeLoadActivity = false;
                }

                ShowLoadingBar = false;
            })
            .DisposeWith(Subscriptions);

            // This flag is captured by the trip handler, which clears it after the first load.
            bool isFirstTimeLoadTripDocuments = true;

            this.WhenAnyValue(x => x.SelectedDocumentView)
            .Where(x => x != null && WpCloudDocumentView.TripTypes.Contains(x.Code))
            .ObserveOn(NewThreadScheduler.Default)
            .Subscribe(selectedDocument =>
            {
                ShowLoadingBar = true;

                IsProductCentricViewAvailable = false;
                HasBarcodeButton = false;
                SelectedDocumentStatuses = selectedDocument.GetStatusSlugs();
                Filters = selectedDocument.BoFilters;

                // Only the first trip selection runs FirstLoadTripDocumentHistoryCommand; after
                // that, trip selections only update flags, statuses and filters.
                if (isFirstTimeLoadTripDocuments)
                {
                    FirstLoadTripDocumentHistoryCommand.Execute().Subscribe().DisposeWith(Subscriptions);
                    isFirstTimeLoadTripDocuments = false;
                }

                ShowLoadingBar = false;
            })
            .DisposeWith(Subscriptions);

            // Derives two flags from the filter list. An empty list sets both HasFilters and
            // IsFilterTampered to false, and a single tampered filter is enough to set
            // IsFilterTampered.
            this.WhenAnyValue(x => x.Filters)
            .Where(x => Filters != null)
            .Subscribe(filters =>
            {
                ShowLoadingBar = true;

                HasFilters = filters.Any();
                IsFilterTampered = filters.Any(x => x.IsTampered);

                ShowLoadingBar = false;
            })
            .DisposeWith(Subscriptions);
        }
    }
}
