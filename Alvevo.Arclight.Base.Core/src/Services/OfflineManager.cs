/*
 * Submits records saved while offline (tasks, orders, stock count events and trips) once the
 * device has internet access and the session is not in offline mode.
 * StartMonitoringForPendingTransactions first converts stored tasks into pending tasks once per
 * supplier. It then starts a submission pass when offline mode is switched off and on a timer
 * every 10 seconds, and the constructor's handlers also start a pass whenever a pending task is
 * created. Each pass gathers all pending items, tries them oldest first and hands each one to the
 * service for its type. A one-slot semaphore makes passes from the timer, messages and callers run
 * one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using Acr.UserDialogs;
using System.Threading;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.SharedLibrary.Utils;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Services.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class OfflineManager : IOfflineManager
    {
        private readonly ISessionService _session;
        private readonly IConnectivity _connectivity;
        private readonly ITransactionManager _transaction;
        private readonly ITaskManager _task;
        private readonly IUserDialogs _dialog;
        private readonly IPreferences _preferences;
        private readonly ITaskRepository _taskRepository;
        private readonly IStockCountService _stockCountService;
        private readonly IProductRepository _productRepository;
        private readonly ITripRepository _tripRepository;
        private readonly ITripService _tripService;

        private Timer _taskSubmissionTimer;

        /// <summary>
        /// Shared by every call to TryPlacePendingOfflineablesIfTheresInternetAsync; a pass started
        /// while another runs waits for it instead of being skipped.
        /// </summary>
        private readonly SemaphoreSlim _pendingOfflineableSemaphore = new SemaphoreSlim(1);

        public OfflineManager(
            ISessionService session,
            IConnectivity connectivity,
            ITransactionManager transaction,
            ITaskManager task,
            IUserDialogs dialog,
            IPreferences preferences,
            ITaskRepository taskRepository,
            IStockCountService stockCountService,
            IProductRepository productRepository,
            ITripRepository tripRepository,
            ITripService tripService
        )
        {
            _session = session;
            _connectivity = connectivity;
            _transaction = transaction;
            _task = task;
            _dialog = dialog;
            _preferences = preferences;
            _taskRepository = taskRepository;
            _stockCountService = stockCountService;
            _productRepository = productRepository;

            // These handlers stay registered for the life of this instance;
            // StopMonitoringForPendingTransactions does not remove them.
            SubscribeToEvents();
            _tripRepository = tripRepository;
            _tripService = tripService;
        }

        public void StartMonitoringForPendingTransactions()
        {
            InsertAllOldTasksAsPendingTasks();

            MessagingCenter.Subscribe<object, bool>(this, "OfflineModeChanged", async (sender, isOfflineMode) =>
            {
                // Only leaving offline mode starts a pass; entering it does nothing here.
                if (!isOfflineMode)
                {
                    await TryPlacePendingOfflineablesIfTheresInternetAsync();
                }
            });

            StartTimer();
        }

        /// <summary>
        /// One-time conversion per supplier: the user's stored tasks at or after a fixed cutoff
        /// timestamp are turned into BaseTasks, prepared for offline submission and saved as
        /// pending. The completion flag is keyed only by the supplier's subdomain, not by user.
        /// </summary>
        private void InsertAllOldTasksAsPendingTasks()
        {
            Supplier supplier = _session.Supplier;
            if (supplier == null)
            {
                // Returning before the flag is set means that, with no supplier or no user, the
                // conversion is tried again on the next start.
                return;
            }

            string key = $"tasks_emergency_support_is_done_for_{supplier.Subdomain}";
            if (_preferences.Get(key, false))
            {
                return;
            }

            WpUser user = _session.CurrentUser;
            if (user == null)
            {
                return;
            }

            var wpTasks = _taskRepository.GetAllWpTasks(supplier, user.Id);
            // Tasks that FromWpTask turns into null are dropped, and the flag is still set
            // afterwards, so they are never converted later.
            var baseTasks = wpTasks
                .Where(t => t.Timestamp >= new DateTime(2021, 2, 28))
                .Select(t => BaseTask.FromWpTask(t))
                .Where(t => t != null)
                .ToList();

            foreach(BaseTask task in baseTasks)
            {
                _task.Initialize(task);
                _task.PopulateOfflineableInformation(supplier, task);
            }

            _taskRepository.InsertPendingTasks(supplier, baseTasks);
            // Set only after the insert returns; if the insert throws, the flag stays false and
            // the whole conversion reruns next time.
            _preferences.Set(key, true);
        }

        private void StartTimer()
        {
            StopExistingTimer();

            // A due time of 0 and a period of 10000 ms request a pass at once and then every 10
            // seconds until the timer is disposed.
            _taskSubmissionTimer = new Timer(OnTimerElapsed, new object(), 0, 10000);
        }

        private void OnTimerElapsed(object target)
        {
            // The timer does not wait for this pass, so when a pass outlasts 10 seconds the next
            // tick's pass queues on the semaphore.
            Task.Factory.StartNew(async () => await TryPlacePendingOfflineablesIfTheresInternetAsync(), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Current);
        }

        public void StopMonitoringForPendingTransactions()
        {
            MessagingCenter.Unsubscribe<object, bool>(this, "OfflineModeChanged");
            StopExistingTimer();
        }

        private void StopExistingTimer()
        {
            if (_taskSubmissionTimer != null)
            {
                _taskSubmissionTimer.Dispose();
                _taskSubmissionTimer = null;
            }
        }

        /// <summary>
        /// Without forcing, items already marked as failed are skipped, and after a failure the
        /// loop starts a fresh pass from a new read. It stops after a pass with no failure or when
        /// nothing is pending. With forcing, failed items are included and exactly one pass is
        /// made. Each success is followed by a pause of delayBetweenOfflineableSubmissionsInMs.
        /// </summary>
        public async Task TryPlacePendingOfflineablesIfTheresInternetAsync(int delayBetweenOfflineableSubmissionsInMs = 2000, bool shouldForceFailedOfflineables = false)
        {
            if (_connectivity.NetworkAccess != NetworkAccess.Internet || _session.IsOfflineMode)
            {
                return;
            }

            bool shouldRunTaskAgain = true;

            while (shouldRunTaskAgain)
            {
                try
                {
                    await _pendingOfflineableSemaphore.WaitAsync();
                    Supplier supplier = _session.Supplier;

                    if (supplier == null)
                    {
                        // Both this break and the continue below run the finally, so the semaphore
                        // is released on every exit path.
                        break;
                    }

                    IList<IOfflineable> offlineables = GetOfflineables();
                    if (offlineables.IsNullOrEmpty())
                    {
                        shouldRunTaskAgain = false;
                        continue;
                    }

                    var filteredOfflineables = offlineables
                        .Where(t => !t.IsSubmissionFailed || shouldForceFailedOfflineables);

                    bool hasFailingTask = false;

                    // GetOfflineables returns newest first, so this sorts them back to oldest
                    // first. Example: items at t1 < t2 < t3 are tried as t1, t2, t3; if t2 fails,
                    // t3 is not tried in this pass.
                    foreach (IOfflineable offlineable in filteredOfflineables.OrderBy(o => o.OfflineableTimestamp))
                    {
                        var hasSucceeded = await TryPlacePendingOfflineableAsync(supplier, offlineable);
                        if (!hasSucceeded)
                        {
                            hasFailingTask = true;
                            break;
                        }
                        await Task.Delay(delayBetweenOfflineableSubmissionsInMs); // Add delay before proceeding next offlineable submission
                    }

                    // Example: one failure without forcing makes this true, so the while loop
                    // reads the pending list again and retries.
                    shouldRunTaskAgain = hasFailingTask && !shouldForceFailedOfflineables;
                }
                finally
                {
                    _pendingOfflineableSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Dispatches by runtime type to the service for that kind of item and returns its success
        /// flag. Any other IOfflineable type returns false, which the caller counts as a failed
        /// submission.
        /// </summary>
        public async Task<bool> TryPlacePendingOfflineableAsync(Supplier supplier, IOfflineable offlineable)
        {
            if (offlineable is BaseTask task)
            {
                return await _task.TryPlacePendingTaskAsync(supplier, task);
            }
            else if (offlineable is WpOrder order)
            {
                return await _transaction.TryPlacePendingOrderAsync(supplier, order);
            }
            else if (offlineable is WpStockCountEvent stockCountEvent)
            {
                return await _stockCountService.TryPlacePendingStockCountEventAsync(stockCountEvent);
            }
            else if (offlineable is LvTrip trip)
            {
                return await _tripService.TryPlacePendingTripAsync(trip);
            }

            return false;
        }

        private async void Connectivity_ConnectivityChangedAsync(object sender, ConnectivityChangedEventArgs e)
        {
            await TryPlacePendingOfflineablesIfTheresInternetAsync();
        }

        /// <summary>
        /// Merges the four pending sources for the session's supplier into one list, newest first
        /// by OfflineableTimestamp.
        /// </summary>
        public IList<IOfflineable> GetOfflineables()
        {
            List<IOfflineable> result = new List<IOfflineable>();
            Supplier supplier = _session.Supplier;
            var pendingOrders = _transaction.GetPendingOrders(supplier);
            var pendingStockCountEvents = _stockCountService.GetPendingStockCountEvents(supplier);
            var pendingTasks = _task.GetPendingTasks(supplier);
            var pendingTripList = _tripRepository.GetPendingTripList(supplier);

            result.AddRange(pendingOrders);
            result.AddRange(pendingTasks);
            result.AddRange(pendingStockCountEvents);
            result.AddRange(pendingTripList);

            return result.OrderByDescending(o => o.OfflineableTimestamp).ToList();
        }

        /// <summary>
        /// A created pending task starts a background pass. An uploaded task shows a toast with its
        /// label. A failed task shows an alert with its label, details and local timestamp, unless
        /// ShouldSuppressPopup is set.
        /// </summary>
        private void SubscribeToEvents()
        {
            MessagingCenter.Subscribe<object, ITask>(this, "PendingTaskSubmittedToCloud", (sender, task) =>
            {
                _dialog.ShowToast(String.Format(AppResource.TaskUploaded, task.TaskLabel));
            });

            MessagingCenter.Subscribe<object, ITask>(this, "PendingTaskCreated", (sender, task) =>
            {
                Task.Factory.StartNew(async () => await TryPlacePendingOfflineablesIfTheresInternetAsync(), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Current);
            });

            MessagingCenter.Subscribe<object, ITask>(this, "PendingTaskFailedToBeSubmittedToCloud", async (sender, task) =>
            {
                if (task.ShouldSuppressPopup)
                {
                    return;
                }

                String taskDisplay = $"{task.TaskLabel} [{task.OfflineableDisplayDetails} ({task.OfflineableTimestamp.ToLocalTime().ToDateAndTimeDisplay()})]";
                await _dialog.AlertAsync(string.Format(AppResource.TaskFailedMessage, taskDisplay), AppResource.TaskFailed);
            });
        }
    }
}
