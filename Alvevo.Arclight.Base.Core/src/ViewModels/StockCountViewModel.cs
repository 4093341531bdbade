/*
 * Lists one row per branch the current user can see, each paired with that user's current stock
 * count event, and lets the user start or cancel a count, filter rows by branch name, or open a
 * branch's count details. Initialize subscribes to the close message and reloads in the
 * background, where ReloadAsync refreshes cached events, branches and representatives from the
 * cloud and then rebuilds Items from the repositories. Start and cancel call the stock count
 * service; on a web failure they queue a pending event locally, and on any other failure they
 * alert and reload. UpdateItems and Search replace Items wholesale, while start and cancel swap a
 * single row with Replace.
 */
using Alvevo.Arclight.Base.Core.Services;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using System.Collections.Generic;
using Alvevo.SharedLibrary.ExtensionMethods;
using System.Linq;
using MvvmCross.Navigation;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Syncfusion.ListView.XForms;
using System.Windows.Input;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using System;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class StockCountViewModel : BaseViewModel
    {
        #region Class Variables

        private readonly IStockCountService _stockCount;
        private readonly IBranchRepository _branchRepository;
        private readonly IStockCountRepository _stockCountRepository;
        private readonly IUserRepository _userRepository;
        private readonly ICartService _cart;

        private bool _isBusy;
        private string _searchText;
        private ObservableCollection<StockCountBranchItemViewModel> _items = new ObservableCollection<StockCountBranchItemViewModel>();

        public StockCountViewModel(
            IStockCountService stockCount,
            IBranchRepository branchRepository,
            IStockCountRepository stockCountRepository,
            IUserRepository userRepository,
            ICartService cart)
        {
            _stockCount = stockCount;
            _branchRepository = branchRepository;
            _stockCountRepository = stockCountRepository;
            _userRepository = userRepository;
            _cart = cart;
        }

        #endregion

        #region Properties

        public override string Title => AppResource.Count;

        public string TabTitle => AppResource.StockCount;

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

        /// <summary>
        /// Inventory configurations hide the back button.
        /// </summary>
        public bool HideBackButton => AppConfiguration.IsInventory;

        public ObservableCollection<StockCountBranchItemViewModel> Items
        {
            get => _items;

            set
            {
                // For a collection this is a reference comparison, so assigning a new collection
                // with the same rows still raises the notifications.
                if (Equals(Items, value))
                {
                    return;
                }

                _items = value;
                RaisePropertyChanged(() => HasItems);
                // Command properties build a new Command on every get, so raising SearchCommand
                // makes bound views fetch a fresh instance.
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => Items);
            }
        }

        /// <summary>
        /// True when at least one visible branch row exists, including after a search has filtered
        /// the rows.
        /// </summary>
        public bool HasItems => Items.Any();

        public string SearchText
        {
            get => _searchText;

            set
            {
                // Ordinal comparison; a null and a null compare equal, so clearing an already null
                // text raises nothing.
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _searchText = value;
                RaisePropertyChanged(() => IsClearSearchButtonVisible);
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => SearchText);
            }
        }

        public bool IsClearSearchButtonVisible => !string.IsNullOrEmpty(SearchText);

        /// <summary>
        /// Each of these command getters returns a new Command instance on every access.
        /// </summary>
        public ICommand SelectItemCommand => new Command<ItemTappedEventArgs>(item => SelectItem(item));

        public ICommand StartStockCountCommand => new Command<StockCountBranchItemViewModel>(async item => await StartStockCountAsync(item));

        public ICommand CancelStockCountCommand => new Command<StockCountBranchItemViewModel>(async item => await CancelStockCountAsync(item));

        public ICommand SearchCommand => new Command(() => Search());

        public ICommand ClearSearchCommand => new Command(() => ClearSearch());

        #endregion

        #region Methods

        #region Base Methods

        public override Task Initialize()
        {
            SubscribeToEvents();

            // UpdateItems runs first so cached rows appear before the network fetch finishes, and
            // ReloadAsync then rebuilds them with fresh data.
            RunInBackground(async () =>
            {
                UpdateItems();
                await ReloadAsync();
            });


            return Task.CompletedTask;
        }

        protected override void SubscribeToEvents()
        {
            // Any sender's message triggers a full reload; the event id argument is ignored.
            MessagingCenter.Subscribe<object, int?>(this, "ShouldCloseStockCountViews", (sender, stockCountEventId) =>
            {
                RunInBackground(async () => await ReloadAsync());
            });
        }

        protected override void UnsubscribeFromEvents()
        {
            MessagingCenter.Unsubscribe<object, int?>(this, "ShouldCloseStockCountViews");
        }

        /// <summary>
        /// The three fetches run one after another, so if one throws, the later ones are skipped
        /// for this reload.
        /// </summary>
        private async Task FetchRequiredDataFromCloudAsync()
        {
            await _stockCountRepository.FetchAndCacheStockCountEventsAsync(CurrentSupplier);
            await _branchRepository.FetchAndCacheBranchesAsync(CurrentSupplier, false);
            await _userRepository.FetchAndCacheRepresentativesAsync(CurrentSupplier);
        }

        /// <summary>
        /// Web failures are swallowed so the list is still rebuilt from whatever is cached; any
        /// other exception propagates to the caller.
        /// </summary>
        public override async Task ReloadAsync()
        {
            try
            {
                await FetchRequiredDataFromCloudAsync();
            }
            catch (Exception ex) when (ex.IsWebException())
            {
            }

            UpdateItems();
        }

        #endregion

        #region Private Methods

        private void UpdateItems()
        {
            // Reads the cached data refreshed by FetchRequiredDataFromCloudAsync; both online and
            // pending events are filtered per branch below.
            IList<WpBranch> visibleBranches = _branchRepository.GetUserVisibleBranches(CurrentSupplier, Session.CurrentUser);
            IList<WpStockCountEvent> stockCountEvents = _stockCountRepository.GetStockCountEvents(CurrentSupplier);
            IList<WpStockCountEvent> pendingStockCounts = _stockCountRepository.GetPendingStockCountList(CurrentSupplier);

            List<StockCountBranchItemViewModel> itemViewModels = new List<StockCountBranchItemViewModel>();
            foreach (WpBranch visibleBranch in visibleBranches)
            {
                StockCountBranchItemViewModel item = GetStockCountBranchItemViewModelFromBranch(visibleBranch, stockCountEvents, pendingStockCounts);
                itemViewModels.Add(item);
            }
            // Every visible branch gets a row even with no event, and rows are sorted by branch
            // name.
            Items = itemViewModels.OrderBy(item => item.BranchName).ToObservableCollection();
            RaisePropertyChanged(() => HasItems);
        }

        private StockCountBranchItemViewModel GetStockCountBranchItemViewModelFromBranch(
            WpBranch branch,
            IList<WpStockCountEvent> stockCountEvents,
            IList<WpStockCountEvent> pendingStockCountEvents)
        {
            int currentUserId = Session.CurrentUser.Id;

            // Only events at this branch supervised by the current user count, highest Id first;
            // the query is deferred and never null, so the ?. below has no effect.
            var onlineEvents = stockCountEvents
                .Where(s => s.BranchId == branch.Id && s.SupervisorId == currentUserId)
                .OrderByDescending(s => s.Id);

            // A queued offline event for the branch takes priority over online ones; the one with
            // the latest OfflineableTimestamp is used.
            var correspondingOfflineEvent = pendingStockCountEvents
                .Where(s => s.BranchId == branch.Id && s.SupervisorId == currentUserId)
                .OrderByDescending(s => s.OfflineableTimestamp)
                .FirstOrDefault();

            // Example: online Ids 12, 9 and 4 with nothing pending gives event 12 and related
            // events 9 and 4; with a pending event present, the pending one becomes the row's
            // event and up to five online events form the related list.
            WpStockCountEvent correspondingStockCountEvent = correspondingOfflineEvent ?? onlineEvents?.FirstOrDefault();

            // When the branch has no events at all the row's event is null, but the Where lambda
            // never runs on an empty sequence, so it is not dereferenced.
            List<WpStockCountEvent> relatedStockCountEvents = onlineEvents?.Where(i => i.Id != correspondingStockCountEvent.Id).Take(5).ToList();

            return new StockCountBranchItemViewModel(this, branch, correspondingStockCountEvent, relatedStockCountEvents, Session.CurrentUser);
        }

        /// <summary>
        /// Returns null when there is no event; otherwise looks up the cached representative whose
        /// id matches the event's SupervisorId.
        /// </summary>
        private WpUser GetSupervisor(WpStockCountEvent correspondingStockCountEvent)
        {
            return correspondingStockCountEvent == null
                ? null
                : _userRepository.GetRepresentative(CurrentSupplier, correspondingStockCountEvent.SupervisorId);
        }

        /// <summary>
        /// The tapped row's data is cast to a branch row; navigation is marshalled to the
        /// foreground, while rows that cannot enter a count only show a toast naming the branch.
        /// </summary>
        private void SelectItem(ItemTappedEventArgs item)
        {
            RunInBackground(() =>
            {
                StockCountBranchItemViewModel stockCountBranchItem = item.ItemData as StockCountBranchItemViewModel;

                if (stockCountBranchItem.CanEnterStockCount)
                {
                    RunInForeground(async () => await Navigation.Navigate<StockCountDetailsViewModel, StockCountDetailsParameter>(new StockCountDetailsParameter
                    {
                        Branch = stockCountBranchItem.Branch,
                        StockCountEvent = stockCountBranchItem.StockCountEvent,
                        IsStockCountEventStarted = true,
                        Supervisor = stockCountBranchItem.Supervisor
                    }));
                }
                else
                {
                    ShowToast(string.Format(AppResource.NoStockCountEventRunning, stockCountBranchItem.BranchName));
                }
            });
        }

        /// <summary>
        /// Example: branch 7 gives "StockCount.7", the cart reset when a count at that branch is
        /// cancelled.
        /// </summary>
        private static string GetCartName(int branchId) => string.Format("{0}.{1}", "StockCount", branchId);

        /// <summary>
        /// Confirmation is asked before any background work; declining does nothing.
        /// </summary>
        private async Task StartStockCountAsync(StockCountBranchItemViewModel item)
        {
            bool isConfirmed = await Dialog.ConfirmAsync(
                string.Format(AppResource.StartStockCountAtBranch, item.BranchName),
                AppResource.StockCount,
                cancel: AppResource.Cancel);

            if (isConfirmed)
            {
                RunInBackground(async () =>
                {
                    bool startFailedBecauseOfNonWebException = false;

                    try
                    {
                        // On success the returned server event replaces the row, keeping the row's
                        // existing related events.
                        WpStockCountEvent startedStockCountEvent = await _stockCount.StartStockCountEventAsync(CurrentSupplier, item.BranchId, Session.CurrentUser.Id);
                        StockCountBranchItemViewModel startedStockCount = new StockCountBranchItemViewModel(this, item.Branch, startedStockCountEvent, item.RelatedStockCountEvents, Session.CurrentUser);
                        Items.Replace(item, startedStockCount);
                    }
                    catch (Exception ex) when (!ex.IsWebException())
                    {
                        // A flag is used so the alert and reload happen after the try, once the
                        // row has been left unchanged.
                        startFailedBecauseOfNonWebException = true;
                    }
                    catch (Exception ex) when (ex.IsWebException())
                    {
                        // The queued event has only supervisor, branch and a "pending-started"
                        // status; InsertPendingStockCount returns the stored event, which then
                        // backs the row.
                        WpStockCountEvent pendingEvent = new WpStockCountEvent
                        {
                            SupervisorId = Session.CurrentUser.Id,
                            BranchId = item.Branch.Id,
                            Branch = item.Branch,
                            Status = "pending-started"
                        };

                        WpStockCountEvent newPendingEvent = _stockCount.InsertPendingStockCount(pendingEvent, Session.Supplier);

                        StockCountBranchItemViewModel startedPendingStockCount = new StockCountBranchItemViewModel(this, item.Branch, newPendingEvent, item.RelatedStockCountEvents, Session.CurrentUser);
                        Items.Replace(item, startedPendingStockCount);
                    }

                    //Edge case where we cannot even save the event started to queue. Inform user and reload.
                    if (startFailedBecauseOfNonWebException)
                    {
                        // ReloadAsync rebuilds every row from the repositories, so the list
                        // reflects whatever state was actually stored.
                        await Dialog.AlertAsync(AppResource.StockCountStartedErrorMessage, AppResource.StockCount);
                        await ReloadAsync();
                    }
                }, true, false);
            }
        }

        /// <summary>
        /// Confirmation is requested first; the cart for the branch is reset only when the
        /// cancellation succeeds without a web failure.
        /// </summary>
        private async Task CancelStockCountAsync(StockCountBranchItemViewModel item)
        {
            bool isConfirmed = await Dialog.ConfirmAsync(
                string.Format(AppResource.CancelStockCountMessage, item.BranchName),
                AppResource.StockCount,
                cancel: AppResource.Cancel);

            if (isConfirmed)
            {
                RunInBackground(async () =>
                {
                    WpStockCountEvent stockCountEvent = item.StockCountEvent;
                    bool cancelFailedBecauseOfNonWebException = false;

                    try
                    {
                        // A non-empty OfflineableId marks an event that exists only in the local
                        // queue.
                        if (!stockCountEvent.OfflineableId.IsNullOrEmpty())
                        {
                            // Stock count event is an offline event queued since it has no id, remove it from the queue
                            _stockCountRepository.RemoveFromOfflineQueue(Session.Supplier, stockCountEvent.OfflineableId);
                            // After removing the queued event, the row falls back to the newest
                            // related online event, or null when there is none.
                            stockCountEvent = item.RelatedStockCountEvents.FirstOrDefault(); //get the most recent in the list
                        }
                        else
                        {
                            // Stock count event is an online event that has an id, send cancellation to server
                            stockCountEvent = await _stockCount.CancelStockCountEventAsync(CurrentSupplier, item.StockCountEvent);
                        }
                        // Both paths end here: the row is rebuilt with the resulting event and
                        // swapped into place.
                        StockCountBranchItemViewModel cancelledStockCount = new StockCountBranchItemViewModel(this, item.Branch, stockCountEvent, item.RelatedStockCountEvents, Session.CurrentUser);
                        Items.Replace(item, cancelledStockCount);

                        string cartName = GetCartName(item.BranchId);
                        // Clears the branch's stock count cart named by GetCartName.
                        _cart.ResetCart(cartName, false);
                    }
                    catch (Exception ex) when (!ex.IsWebException())
                    {
                        // As in start, the alert and reload follow the try block; the row is left
                        // unchanged.
                        cancelFailedBecauseOfNonWebException = true;
                    }
                    catch (Exception ex) when (ex.IsWebException())
                    {
                        // The server call threw before its result was assigned, so this still
                        // holds the row's own event object, which is marked cancelled and queued
                        // for later sending.
                        stockCountEvent.Status = "cancelled";
                        var newPendingEvent = _stockCount.InsertPendingStockCount(stockCountEvent, Session.Supplier);

                        StockCountBranchItemViewModel cancelledStockCount = new StockCountBranchItemViewModel(this, item.Branch, newPendingEvent, item.RelatedStockCountEvents, Session.CurrentUser);
                        Items.Replace(item, cancelledStockCount);
                    }

                    if (cancelFailedBecauseOfNonWebException)
                    {
                        // Reloading restores the rows from stored data after an unexpected
                        // failure.
                        await Dialog.AlertAsync(AppResource.StockCountEndedErrorMessage, AppResource.StockCount);
                        await ReloadAsync();
                    }
                });
            }
        }

        /// <summary>
        /// Rows are rebuilt from the repositories first, so each search filters the full branch
        /// list rather than a previous result.
        /// </summary>
        private void Search()
        {
            RunInBackground(() =>
            {
                UpdateItems();
                // Case-insensitive substring match on branch name; for example "nor" keeps "North
                // Mall".
                Items = Items.Where(item => item.BranchName.Contains(SearchText, StringComparison.OrdinalIgnoreCase)).ToObservableCollection();
                RaisePropertyChanged(() => HasItems);
            });
        }

        private void ClearSearch()
        {
            // Emptying the text also hides the clear button via the SearchText setter; UpdateItems
            // then restores every visible branch.
            SearchText = string.Empty;
            UpdateItems();
        }

        #endregion

        #endregion
    }
}
