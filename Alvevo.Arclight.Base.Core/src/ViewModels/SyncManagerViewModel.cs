/*
 * Drives a sync screen that shows connection quality, lists locally held items still waiting to be
 * uploaded, and lets the user pick which data sets to download. Initialize subscribes to
 * MessagingCenter messages, then in the background measures bandwidth, reloads the pending list
 * from the offline manager and resets the download selections. After that, every upload-success or
 * upload-failure message rebuilds the list. Upload retries go through the offline manager and
 * order restores go through the restore-to-cart service and order repository. StartDownload turns
 * the selection flags and date ranges held in DownloadItemSettings into download service calls,
 * whose progress messages flow back into DownloadItemSettings under a shared lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.ExternalStorageBackup;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Humanizer;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// Screen state lives in change-notifying properties whose setters return early when the value
    /// is unchanged, so bindings are not refreshed needlessly; several setters also announce
    /// derived properties or commands that depend on the same field.
    /// </summary>
    public class SyncManagerViewModel : BaseViewModel
    {
        private readonly IDownloadService _download;
        private readonly IOfflineManager _offline;
        private readonly ISpeedTestService _speedTest;
        private readonly IRestoreToCartService _restoreToCartService;
        private readonly IOrderRepository _orderRepository;
        private readonly IExternalBackupService _externalBackupService;
        private readonly ILuceneSearchService _luceneService;
        /// <summary>
        /// Guards UpdateProgressBars so that two progress messages handled at the same time cannot
        /// call SetProgressStatus on DownloadItemSettings concurrently.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Only stores the services; message subscriptions and the first data load happen later in
        /// Initialize, so the instance shows no pending items until then.
        /// </summary>
        public SyncManagerViewModel(
            IDownloadService download,
            IOfflineManager offline,
            ISpeedTestService speedTest,
            IRestoreToCartService restoreToCartService,
            IOrderRepository orderRepository,
            ILuceneSearchService luceneSearchService,
            IExternalBackupService externalBackupService)
        {
            _download = download;
            _offline = offline;
            _speedTest = speedTest;
            _restoreToCartService = restoreToCartService;
            _orderRepository = orderRepository;
            _luceneService = luceneSearchService;
            _externalBackupService = externalBackupService;
        }

        public override string Title => AppResource.SyncManager;

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value) return;
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        // OverallProgressPercent feeds a ProgressBar, so 1 means every download step has finished.
        public bool IsDownloadCompleted => OverallProgressPercent >= 1f;

        /// <summary>
        /// IsDownloadCompleted is derived from this field and has no setter of its own, so this
        /// setter must announce it as well.
        /// </summary>
        private float _overallProgressPercent;
        public float OverallProgressPercent
        {
            get => _overallProgressPercent;
            set
            {
                if (_overallProgressPercent == value) return;
                _overallProgressPercent = value;
                RaisePropertyChanged(() => IsDownloadCompleted);
                RaisePropertyChanged(() => OverallProgressPercent);
            }
        }

        private ObservableCollection<DownloadAllItemViewModel> _items = new ObservableCollection<DownloadAllItemViewModel>();
        private ObservableCollection<OfflineableItemViewModel> _offlineableItems = new ObservableCollection<OfflineableItemViewModel>();

        /// <summary>
        /// These four values are computed on every read and have no notifications of their own.
        /// Only the OfflineableItems setter announces them, so an Add or Remove made in place on
        /// the current collection does not refresh them in the view.
        /// </summary>
        public bool HasPendingOfflineable => OfflineableItems.Any();
        public bool HasFailedOfflineable => OfflineableItems.Any(o => o.IsSubmissionFailed);
        public int PendingOfflineableCount => OfflineableItems.Count;
        /// <summary>
        /// Humanizer's ToQuantity prefixes the count and picks the singular or plural form, so a
        /// word such as "item" gives "1 item" for one pending entry and "3 items" for three.
        /// </summary>
        public string PendingTasksCount => AppResource.Item.ToQuantity(PendingOfflineableCount);

        private bool _hasUploadErrors;
        public bool HasUploadErrors
        {
            get => _hasUploadErrors;
            set
            {
                if (_hasUploadErrors == value) return;
                _hasUploadErrors = value;
                RaisePropertyChanged(() => HasUploadErrors);
            }
        }

        public bool IsDirectApp => AppConfiguration.IsDirectOrWhiteLabel;

        /// <summary>
        /// Set by CheckConnectionSpeedAsync. UpdateDownloadHelperText reads it to choose the
        /// download texts, and TryPlacePendingOfflineablesAsync reads it to hold back the
        /// everything-uploaded toast when the value is Failed.
        /// </summary>
        private ConnectionBandwidth _connectionBandwidth;
        public ConnectionBandwidth ConnectionBandwidth
        {
            get => _connectionBandwidth;
            set
            {
                if (_connectionBandwidth == value) return;
                _connectionBandwidth = value;
                RaisePropertyChanged(() => ConnectionBandwidth);
            }
        }

        /// <summary>
        /// The four top texts are written by CheckConnectionSpeedAsync and
        /// UpdateDownloadHelperText. string.Equals treats two nulls as equal, so setting null again
        /// raises nothing.
        /// </summary>
        private string _uploadTopMainText;
        public string UploadTopMainText
        {
            get => _uploadTopMainText;
            set
            {
                if (string.Equals(_uploadTopMainText, value)) return;
                _uploadTopMainText = value;
                RaisePropertyChanged(() => UploadTopMainText);
            }
        }

        private string _uploadTopDescriptionText;
        public string UploadTopDescriptionText
        {
            get => _uploadTopDescriptionText;
            set
            {
                if (string.Equals(_uploadTopDescriptionText, value))
                {
                    return;
                }

                _uploadTopDescriptionText = value;
                RaisePropertyChanged(() => UploadTopDescriptionText);
            }
        }

        private string _downloadTopMainText;
        public string DownloadTopMainText
        {
            get => _downloadTopMainText;
            set
            {
                if (string.Equals(_downloadTopMainText, value)) return;
                _downloadTopMainText = value;
                RaisePropertyChanged(() => DownloadTopMainText);
            }
        }

        private string _downloadTopDescriptionText;
        public string DownloadTopDescriptionText
        {
            get => _downloadTopDescriptionText;
            set
            {
                if (string.Equals(_downloadTopDescriptionText, value)) return;
                _downloadTopDescriptionText = value;
                RaisePropertyChanged(() => DownloadTopDescriptionText);
            }
        }

        public ObservableCollection<DownloadAllItemViewModel> Items
        {
            get => _items;
            set
            {
                if (Equals(Items, value)) return;
                _items = value;
                RaisePropertyChanged(() => Items);
            }
        }

        /// <summary>
        /// Replacing the collection is the only path that raises the four derived pending-item
        /// properties, which is why PopulatePendingOfflineables assigns a freshly built collection
        /// here instead of editing the existing one.
        /// </summary>
        public ObservableCollection<OfflineableItemViewModel> OfflineableItems
        {
            get => _offlineableItems;
            set
            {
                if (Equals(OfflineableItems, value)) return;
                _offlineableItems = value;
                RaisePropertyChanged(() => HasPendingOfflineable);
                RaisePropertyChanged(() => HasFailedOfflineable);
                RaisePropertyChanged(() => PendingOfflineableCount);
                RaisePropertyChanged(() => PendingTasksCount);
                RaisePropertyChanged(() => OfflineableItems);
            }
        }

        /// <summary>
        /// The async lambda becomes a plain Action for Command, so the view does not wait for the
        /// bandwidth check, and the check's result only reaches the screen through the text
        /// properties it sets.
        /// </summary>
        public ICommand CheckConnectionSpeedAndDownloadCommand => new Command(async () => await CheckConnectionSpeedAndDownloadIfNeededAsync());

        /// <summary>
        /// The tapped row's view model arrives as the command parameter, and the upload itself runs
        /// through RunInBackground.
        /// </summary>
        public ICommand TryPlaceFailedOfflineableCommand => new Command<OfflineableItemViewModel>(offlineableItemViewModel => { TryPlaceFailedOfflineable(offlineableItemViewModel); });

        public ICommand RestoreToCartCommand => new Command<OfflineableItemViewModel>(offlineableItemViewModel => { RestoreToCart(offlineableItemViewModel); });

        /// <summary>
        /// Holds the single DateRangeFilter built by SetFilters for the open popup, and
        /// ApplyDateFilter reads the edited dates back from it. The setter announces
        /// ApplyDateFilterCommand as well, so bound views fetch a fresh command instance.
        /// </summary>
        private ObservableCollection<BaseFilter> _filters = new ObservableCollection<BaseFilter>();
        public ObservableCollection<BaseFilter> Filters
        {
            get => _filters;
            set
            {
                if (Equals(Filters, value)) return;
                _filters = value;
                RaisePropertyChanged(() => ApplyDateFilterCommand);
                RaisePropertyChanged(() => Filters);
            }
        }

        private bool _isFilterVisible;
        public bool IsFilterVisible
        {
            get => _isFilterVisible;
            set
            {
                if (_isFilterVisible == value) return;
                _isFilterVisible = value;
                RaisePropertyChanged(() => IsFilterVisible);
            }
        }

        /// <summary>
        /// Names the DownloadItemSettings entry that the open date popup edits. It is null while no
        /// popup is open, and ApplyDateFilter must read it before ClosePopupAndResetFilter clears
        /// it.
        /// </summary>
        private string _currentDownloadItemName;
        public string CurrentDownloadItemName
        {
            get => _currentDownloadItemName;
            set
            {
                if (string.Equals(_currentDownloadItemName, value)) return;
                _currentDownloadItemName = value;
                RaisePropertyChanged(() => ApplyDateFilterCommand);
                RaisePropertyChanged(() => CurrentDownloadItemName);
            }
        }

        /// <summary>
        /// Holds the per-item selection flags, date ranges and progress states. StartDownload reads
        /// it, SetDefaultValues resets it, and UpdateProgressBars and ApplyDateFilter write into
        /// it.
        /// </summary>
        private DownloadProgressTrackingItemViewModel _downloadItemSettings = new DownloadProgressTrackingItemViewModel();
        public DownloadProgressTrackingItemViewModel DownloadItemSettings
        {
            get => _downloadItemSettings;
            set
            {
                if (Equals(_downloadItemSettings, value)) return;
                _downloadItemSettings = value;
                RaisePropertyChanged(() => ShowFilterCommand);
                RaisePropertyChanged(() => StartDownloadCommand);
                RaisePropertyChanged(() => ApplyDateFilterCommand);
                RaisePropertyChanged(() => DownloadItemSettings);
            }
        }

        /// <summary>
        /// Each read of these command properties builds a new Command, so raising their names from
        /// other setters makes bound views fetch a fresh instance.
        /// </summary>
        public ICommand ShowFilterCommand => new Command<string>(s => { ShowFilter(s); });
        public ICommand DismissPopupCommand => new Command(DismissPopup);
        public ICommand StartDownloadCommand => new Command(StartDownload);
        public ICommand ApplyDateFilterCommand => new Command(ApplyDateFilter);
        public ICommand ForceRetryAllPendingOfflineablesCommand => new Command(() => { ForceRetryAllPendingOfflineables(); });

        /// <summary>
        /// False from Initialize and ViewAppearing until ViewAppeared sets it, so the view can tell
        /// whether the page has finished appearing.
        /// </summary>
        private bool _hasAppeared;
        public bool HasAppeared
        {
            get => _hasAppeared;
            private set
            {
                if (_hasAppeared == value) return;
                _hasAppeared = value;
                RaisePropertyChanged(() => HasAppeared);
            }
        }

        /// <summary>
        /// Returns a completed task at once and leaves the slow work to RunInBackground.
        /// Subscribing first means progress and upload messages that arrive during the background
        /// work are already handled.
        /// </summary>
        public override Task Initialize()
        {
            HasAppeared = false;

            SubscribeToEvents();
            RunInBackground(async () =>
            {
					// Starting the check without awaiting lets PopulatePendingOfflineables fill
					// the list while the speed test is still running. Awaiting it afterwards keeps
					// SetDefaultValues until the check has finished, and if the check throws,
					// SetDefaultValues is not reached.
					var a = CheckConnectionSpeedAndDownloadIfNeededAsync(true);
           
				PopulatePendingOfflineables();
					await a; 
                    SetDefaultValues();
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Leaves only catalog products selected. JourneyPlan is not touched here, so it keeps
        /// whatever selection it already had.
        /// </summary>
        private void SetDefaultValues()
        {
            DownloadItemSettings.Catalog.IsSelected = false;
            DownloadItemSettings.CatalogPriceBook.IsSelected = false;
            DownloadItemSettings.CatalogPriceHistory.IsSelected = false;
            DownloadItemSettings.CatalogProducts.IsSelected = true;
            DownloadItemSettings.Customers.IsSelected = false;
            DownloadItemSettings.CustomersAgeing.IsSelected = false;
            DownloadItemSettings.CustomersInformation.IsSelected = false;
            DownloadItemSettings.Documents.IsSelected = false;
            DownloadItemSettings.DocumentsAllDocuments.IsSelected = false;
            DownloadItemSettings.DocumentsOutstandingDocuments.IsSelected = false;
        }

        /// <summary>
        /// Every handler except the progress one ignores its payload and simply rebuilds the
        /// pending list. MessagingCenter matches on both the message string and the type arguments,
        /// so the trip-submitted sender must publish a KeyValuePair&lt;int, LvTrip&gt;, unlike the
        /// trip-failed sender which publishes an LvTrip.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            MessagingCenter.Subscribe<object, DownloadTask>(this, "DownloadTaskUpdateProgression", (sender, receivedTask) => { UpdateProgressBars(receivedTask); });
            MessagingCenter.Subscribe<object, WpOrder>(this, "PendingOrderPlacedToCloud", (sender, order) => PopulatePendingOfflineables());
            MessagingCenter.Subscribe<object, WpOrder>(this, "PendingOrderFailedToBePlacedToCloud", (sender, order) => PopulatePendingOfflineables());
            MessagingCenter.Subscribe<object, ITask>(this, "PendingTaskSubmittedToCloud", (sender, task) => PopulatePendingOfflineables());
            MessagingCenter.Subscribe<object, ITask>(this, "PendingTaskFailedToBeSubmittedToCloud", (sender, task) => PopulatePendingOfflineables());
            MessagingCenter.Subscribe<object, WpStockCountEvent>(this, "PendingStockCountFailedToBePlacedToCloud", (sender, stockCountEvent) => PopulatePendingOfflineables());
            MessagingCenter.Subscribe<object, WpStockCountEvent>(this, "PendingStockCountSubmittedToCloud", (sender, stockCountEvent) => PopulatePendingOfflineables());
            MessagingCenter.Subscribe<object, LvTrip>(this, "PendingTripFailedToBePlacedToCloud", (sender, trip) => PopulatePendingOfflineables());
            MessagingCenter.Subscribe<object, KeyValuePair<int,LvTrip>>(this, "PendingTripSubmittedToCloud", (sender, trip) => PopulatePendingOfflineables());
        }

        /// <summary>
        /// Each call must repeat the exact message string and type arguments used in
        /// SubscribeToEvents; otherwise that subscription stays registered.
        /// </summary>
        protected override void UnsubscribeFromEvents()
        {
            MessagingCenter.Unsubscribe<object, DownloadTask>(this, "DownloadTaskUpdateProgression");
            MessagingCenter.Unsubscribe<object, WpOrder>(this, "PendingOrderPlacedToCloud");
            MessagingCenter.Unsubscribe<object, WpOrder>(this, "PendingOrderFailedToBePlacedToCloud");
            MessagingCenter.Unsubscribe<object, ITask>(this, "PendingTaskSubmittedToCloud");
            MessagingCenter.Unsubscribe<object, ITask>(this, "PendingTaskFailedToBeSubmittedToCloud");
            MessagingCenter.Unsubscribe<object, WpStockCountEvent>(this, "PendingStockCountFailedToBePlacedToCloud");
            MessagingCenter.Unsubscribe<object, WpStockCountEvent>(this, "PendingStockCountSubmittedToCloud");
            MessagingCenter.Unsubscribe<object, LvTrip>(this, "PendingTripFailedToBePlacedToCloud");
            MessagingCenter.Unsubscribe<object, KeyValuePair<int,LvTrip>>(this, "PendingTripSubmittedToCloud");
        }

        /// <summary>
        /// The download texts are chosen after the bandwidth is known, so a Failed result shows the
        /// no-connection texts instead of the progress-based ones.
        /// </summary>
        async Task CheckConnectionSpeedAndDownloadIfNeededAsync(bool isForced = false)
        {
            await CheckConnectionSpeedAsync();
            UpdateDownloadHelperText(OverallProgressPercent);
        }

        /// <summary>
        /// The placeholder texts are shown first so the view reads "connecting" while the speed
        /// test is awaited. Afterwards only the upload texts are replaced here, and the download
        /// texts keep their placeholders until UpdateDownloadHelperText runs. A status outside the
        /// four cases also leaves the upload placeholders in place.
        /// </summary>
        async Task CheckConnectionSpeedAsync()
        {
            UploadTopMainText = AppResource.ConnectingToServer + "...";
            UploadTopDescriptionText = AppResource.PleaseWaitAMoment + "...";

            DownloadTopMainText = AppResource.ConnectingToServer + "...";
            DownloadTopDescriptionText = AppResource.PleaseWaitAMoment + "...";

            var downloadSpeed = await _speedTest.GetDownloadSpeedInKbpsAsync();
            var connectionStatus = _speedTest.GetBandwidthStatus(downloadSpeed);
            ConnectionBandwidth = connectionStatus;

            switch (connectionStatus)
            {
                case ConnectionBandwidth.Failed:
                    UploadTopMainText = AppResource.NoInternetConnection;
                    UploadTopDescriptionText = AppResource.DontWorryWillSyncLater;
                    break;
                case ConnectionBandwidth.Poor:
                    UploadTopMainText = AppResource.PoorInternetConnection;
                    UploadTopDescriptionText = AppResource.YouHavePoorInternetConnection;
                    break;
                case ConnectionBandwidth.Average:
                    UploadTopMainText = AppResource.AverageInternetConnection;
                    UploadTopDescriptionText = AppResource.YouHaveAverageInternetConnection;
                    break;
                case ConnectionBandwidth.Good:
                    UploadTopMainText = AppResource.GoodInternetConnection;
                    UploadTopDescriptionText = AppResource.YouHaveGoodInternetConnection;
                    break;
            }
        }

        void PopulatePendingOfflineables()
        {
            var offlineableItemViewModels = GetOfflineableItemViewModels();
            OfflineableItems = offlineableItemViewModels;
        }

        /// <summary>
        /// Builds a new collection from the offline manager's current list on each call. Every item
        /// is wrapped with the delayed-upload setting as it stands at that moment.
        /// </summary>
        ObservableCollection<OfflineableItemViewModel> GetOfflineableItemViewModels()
        {
            var offlineables = _offline.GetOfflineables();

            var offlineableItemViewModels = offlineables.Select(o => ToOfflineableItemViewModel(o)).ToObservableCollection();
            
            return offlineableItemViewModels;
        }

        /// <summary>
        /// A reload retries without forcing, so items already marked as failed are not retried from
        /// here.
        /// </summary>
        public override async Task ReloadAsync()
        {
            await TryPlacePendingOfflineablesAsync();
        }

        void ForceRetryAllPendingOfflineables()
        {
            RunInBackground(async () => await TryPlacePendingOfflineablesAsync(true));
        }

        /// <summary>
        /// Forced retry first clears every failure flag and then always calls the offline manager
        /// with force set. Without forcing, the call happens only if at least one item is not
        /// marked failed; for example, three items that are all failed produce no upload attempt
        /// and only the toast check below.
        /// </summary>
        async Task TryPlacePendingOfflineablesAsync(bool shouldForceFailedOfflineables = false)
        {
            if (shouldForceFailedOfflineables)
            {
                OfflineableItems.ForEach(o =>
                {
                    o.IsSubmissionFailed = false;
                    o.SubmissionErrorMessage = null;
                });
            }

            // The offline manager receives 2000 and the force flag as they stand. Any list refresh
            // after placement comes from the MessagingCenter handlers, not from this method.
            if (shouldForceFailedOfflineables || OfflineableItems.Any(o => o.IsSubmissionFailed == false))
            {
                ShowToast(AppResource.SyncingPendingTasksOrOrders + "...");
                await _offline.TryPlacePendingOfflineablesIfTheresInternetAsync(2000, shouldForceFailedOfflineables);
            }

            // The offline manager's own list is counted here, not OfflineableItems, so the toast
            // reflects the stored state even if the visible list has not been rebuilt yet.
            if (_offline.GetOfflineables().Count == 0 && ConnectionBandwidth != ConnectionBandwidth.Failed)
            {
                ShowToast(AppResource.EverythingIsUploaded);
            }

            // Clearing flags in place does not go through the OfflineableItems setter, so
            // HasFailedOfflineable is announced explicitly here.
            await RaisePropertyChanged(() => HasFailedOfflineable);
        }

        OfflineableItemViewModel ToOfflineableItemViewModel(IOfflineable offlineable)
        {
            return new OfflineableItemViewModel(offlineable, Settings.CloudSettings.SettingsCart.EnableDelayedUploadDocuments);
        }

        void TryPlaceFailedOfflineable(OfflineableItemViewModel offlineableItemViewModel)
        {
            RunInBackground(async () => await TryPlaceFailedOfflineableAsync(offlineableItemViewModel));
        }

        /// <summary>
        /// The failure flags are cleared before the upload so the row stops showing an error while
        /// the request is in flight. Rebuilding afterwards picks up whatever state the offline
        /// manager now holds for that item.
        /// </summary>
        async Task TryPlaceFailedOfflineableAsync(OfflineableItemViewModel offlineableItemViewModel)
        {
            ShowToast(AppResource.Uploading);

            offlineableItemViewModel.IsSubmissionFailed = false;
            offlineableItemViewModel.SubmissionErrorMessage = null;

            await _offline.TryPlacePendingOfflineableAsync(CurrentSupplier, offlineableItemViewModel.Offlineable);

            // Trick the collectionView into rebuilding
            PopulatePendingOfflineables();
        }

        /// <summary>
        /// Restoring applies only when delayed upload is enabled, the row holds a WpOrder, and the
        /// service accepts that order's status slug; in any other case the command does nothing.
        /// After the user confirms and the restore succeeds, the cart opens on the main thread and
        /// the order leaves both the visible list and the repository.
        /// </summary>
        void RestoreToCart(OfflineableItemViewModel offlineableItemViewModel)
        {
            // Navigation happens before the removal. The cast to WpOrder matches the type check
            // made before this runs, and the repository deletes the offline order identified by
            // the current supplier, "Pending" and the order reference.
            async void NavigateToCartAndRemoveOrderFromOfflineItems()
            {
                await Navigation.Navigate<CartViewModel, CartParameter>(new CartParameter(Mode.DefaultView));
                OfflineableItems.Remove(offlineableItemViewModel);

                var offlineable = offlineableItemViewModel.Offlineable as WpOrder;
                _orderRepository.RemoveOfflineOrder(CurrentSupplier, "Pending", offlineable.Reference);
            }

            RunInBackground(async () =>
            {
                if (Settings.CloudSettings.SettingsCart.EnableDelayedUploadDocuments 
                    && offlineableItemViewModel.Offlineable is WpOrder wpOrder
                    && _restoreToCartService.ShouldRestoreToMainCart(wpOrder.StatusSlug))
                {
                    var userReponse = await Dialog.ConfirmAsync(
                        "Restoring order to cart will remove this upload job from sync manager. Do you want to continue?", 
                        "Restoring to cart");
                    
                    // The && short-circuits, so if the user declines, RestoreToCartAsync is never
                    // called. Only Item1 of the returned tuple decides success.
                    var restoreSuccess = userReponse && (await _restoreToCartService.RestoreToCartAsync("MainCart", false, wpOrder, CurrentSupplier)).Item1;

                    if (restoreSuccess)
                        await InvokeOnMainThreadAsync(NavigateToCartAndRemoveOrderFromOfflineItems);
                }
            });
        }

        /// <summary>
        /// Receives each DownloadTask published on DownloadTaskUpdateProgression and passes its
        /// name, progress, status details and status to the matching entry in DownloadItemSettings.
        /// </summary>
        void UpdateProgressBars(DownloadTask receivedTask)
        {
            lock (_lock)
            {
                DownloadItemSettings.SetProgressStatus(receivedTask.Name, receivedTask.Progress,receivedTask.StatusDetails, receivedTask.Status);
            }
        }

        /// <summary>
        /// None of the download calls is awaited, so this method returns at once and progress comes
        /// back only through DownloadTaskUpdateProgression messages. Each dated download uses the
        /// user's chosen start and end dates, falling back to the item's default date for any that
        /// is unset.
        /// </summary>
        void StartDownload()
        {
            var isCatalogProductsSelected = DownloadItemSettings.CatalogProducts.IsSelected;
            var catalogPriceHistory = DownloadItemSettings.CatalogPriceHistory;
            var isCatalogPriceHistorySelected = catalogPriceHistory.IsSelected;
            var catalogPriceBook = DownloadItemSettings.CatalogPriceBook;
            var isCatalogPriceBookSelected = catalogPriceBook.IsSelected;

            // Products and price history form a combined case. Both selected gives one combined
            // call, products alone gives the products call, and price history alone gives the
            // history call, so at most one of these three runs.
            if (isCatalogProductsSelected && isCatalogPriceHistorySelected)
            {
                _download.DownloadBothCatalogProductsAndPriceHistoryAsync(CurrentSupplier, 
                    catalogPriceHistory.StartDate ?? catalogPriceHistory.DefaultStartDate, 
                    catalogPriceHistory.EndDate ?? catalogPriceHistory.DefaultEndDate);
            }
            
            if (isCatalogProductsSelected && !isCatalogPriceHistorySelected)
            {
                _download.DownloadCatalogProductsAsync(CurrentSupplier);
            }

            if (isCatalogPriceHistorySelected && !isCatalogProductsSelected)
            {
                _download.DownloadCatalogPriceHistoryAsync(CurrentSupplier, 
                    catalogPriceHistory.StartDate ?? catalogPriceHistory.DefaultStartDate, 
                    catalogPriceHistory.EndDate ?? catalogPriceHistory.DefaultEndDate);
            }

            // The price book is downloaded only when neither products nor price history is
            // selected. For example, products plus price book gives just the products call, while
            // price book alone gives the price book call.
            if (isCatalogPriceBookSelected && !isCatalogPriceHistorySelected && !isCatalogProductsSelected)
            {
                _download.DownloadCatalogPriceBookAsync(CurrentSupplier);
            }

            if (DownloadItemSettings.CustomersInformation.IsSelected)
            {
                _download.DownloadCustomersInformationAsync(CurrentSupplier);
            }

            if (DownloadItemSettings.CustomersAgeing.IsSelected)
            {
                _download.DownloadCustomersAgeingAsync(CurrentSupplier);
            }

            var documentsAllDocuments = DownloadItemSettings.DocumentsAllDocuments;
            if (documentsAllDocuments.IsSelected)
            {
                _download.DownloadAllDocumentsAsync(CurrentSupplier, 
                    documentsAllDocuments.StartDate ?? documentsAllDocuments.DefaultStartDate, 
                    documentsAllDocuments.EndDate ?? documentsAllDocuments.DefaultEndDate);
            }

            if (DownloadItemSettings.DocumentsOutstandingDocuments.IsSelected)
            {
                _download.DownloadOutstandingDocumentsAsync(CurrentSupplier);
            }

            var journeyPlan = DownloadItemSettings.JourneyPlan;
            if (journeyPlan.IsSelected)
            {
                _download.DownloadJourneyPlanAsync(CurrentSupplier,
                    journeyPlan.StartDate ?? journeyPlan.DefaultStartDate,
                    journeyPlan.EndDate ?? journeyPlan.DefaultEndDate);
            }
        }

        /// <summary>
        /// A Failed connection always wins over progress. Otherwise the value is compared with 100:
        /// 40 shows the downloading texts and 100 shows the success texts.
        /// </summary>
        void UpdateDownloadHelperText(float overallProgressPercent)
        {
            if (ConnectionBandwidth == ConnectionBandwidth.Failed)
            {
                DownloadTopMainText = AppResource.NoInternetConnection;
                DownloadTopDescriptionText = AppResource.DontWorryWillSyncLater;
            }
            else
            {
                if (overallProgressPercent < 100)
                {
                    DownloadTopMainText = AppResource.Downloading;
                    DownloadTopDescriptionText = AppResource.DownloadingFromCloud + "...";
                }
                else
                {
                    DownloadTopMainText = AppResource.SuccessfullyDownloaded;
                    DownloadTopDescriptionText = AppResource.InformationDownloaded;
                }
            }
        }

        /// <summary>
        /// Replacing the collection goes through the Filters setter, so the popup binds to a filter
        /// pre-filled with the item's current date range instead of the previous item's dates.
        /// </summary>
        void SetFilters(DateTime? startDate, DateTime? endDate)
        {
            Filters = new ObservableCollection<BaseFilter>
            {
                new DateRangeFilter {Name = AppResource.DateRange, IsAvailable = true, SequenceNumber = 1, StartDate = startDate, EndDate = endDate},
            };
        }

        /// <summary>
        /// The popup opens pre-filled with the date range DownloadItemSettings returns for that
        /// item, and the item name is remembered so ApplyDateFilter knows where to write the edited
        /// dates.
        /// </summary>
        void ShowFilter(string downloadItemName)
        {
            var (startDate, endDate) = DownloadItemSettings.GetDefaultDateRange(downloadItemName);
            
            SetFilters(startDate, endDate);

            CurrentDownloadItemName = downloadItemName;

            IsPopupVisible = true;
            IsFilterVisible = true;
        }

        void DismissPopup()
        {
            ClosePopupAndResetFilter();
        }

        /// <summary>
        /// Filters is left as it is; the next ShowFilter rebuilds it, so stale dates from a
        /// cancelled popup are not carried over.
        /// </summary>
        void ClosePopupAndResetFilter()
        {
            IsPopupVisible = false;
            IsFilterVisible = false;
            CurrentDownloadItemName = null;
        }

        /// <summary>
        /// A filter is applied only if both its localized name and its type match. The dates are
        /// written to CurrentDownloadItemName before ClosePopupAndResetFilter nulls that name.
        /// </summary>
        void ApplyDateFilter()
        {
            foreach (var filter in Filters)
            {
                if (filter.Name == AppResource.DateRange && filter is DateRangeFilter dateRangeFilter)
                {
                    DownloadItemSettings.SetDownloadSettingDateRange(CurrentDownloadItemName, dateRangeFilter.StartDate, dateRangeFilter.EndDate);
                }
            }

            ClosePopupAndResetFilter();
        }

        /// <summary>
        /// Reset on every appearance so HasAppeared stays false until the matching ViewAppeared
        /// call.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            HasAppeared = false;
        }

        /// <summary>
        /// Set only once the base appearance handling has run, marking that the page is fully
        /// shown.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            HasAppeared = true;
        }
    }
}
