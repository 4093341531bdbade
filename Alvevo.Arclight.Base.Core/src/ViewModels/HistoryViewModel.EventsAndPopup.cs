/*
 * Keeps the history list's source cache in step with app-wide MessagingCenter messages and handles
 * back navigation and popup dismissal. It also filters tasks by the selected activity view and
 * loads lookup data before setting up the history strategy. SubscribeToEvents and
 * UnsubscribeFromEvents are a pair, so a message subscribed in one should also be unsubscribed in
 * the other. FetchApiRequired reads cached data and initializes the strategy first, then, only
 * when online, waits for cloud fetches and initializes it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.HistoryStrategy;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using DynamicData;
using DynamicData.Kernel;
using ReactiveUI;
using Xamarin.Forms;
using ICommand = System.Windows.Input.ICommand;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class HistoryViewModel : BasePriceViewModelWithResult<HistoryParameter, OrdersResult>
    {
        private Action<object, WpOrder> RemoveFromOrderSourceCacheAction => (_, order) =>
        {
            // Removal works only for entries stored under this key shape; for example, an order
            // with Id 42 maps to "WpOrder_42".
            string key = $"{nameof(WpOrder)}_{order.Id}";
            Optional<IHistoryData> optionalRecord = _sourceCache.Lookup(key);
            _sourceCache.RemoveKey(key);
        };

        protected override void SubscribeToEvents()
        {
            MessagingCenter.Subscribe(this, "OrderPlaced", UpsertToOrderSourceCacheAction);
            MessagingCenter.Subscribe(this, "OrderUpdated", UpsertToOrderSourceCacheAction);
            MessagingCenter.Subscribe(this, "PendingOrderCreated", UpsertToOrderSourceCacheAction);
            MessagingCenter.Subscribe(this, "PendingOrderPlacedToCloud", UpsertToOrderSourceCacheAction);
            MessagingCenter.Subscribe(this, "DraftOrderCreated", UpsertToOrderSourceCacheAction);
            MessagingCenter.Subscribe(this, "PaymentCreatedOrUpdated", UpsertPaymentOrderAndUpdateKnockedOffInvoicesAndCreditNotes);
            MessagingCenter.Subscribe(this, "DraftOrderRemoved", RemoveFromOrderSourceCacheAction);
            MessagingCenter.Subscribe(this, "PendingOrderRemovedFromRepository", RemoveFromOrderSourceCacheAction);
            MessagingCenter.Subscribe<object>(this, "UpdateTaskHistoryPageUi", (obj) =>
            {
                // Day offset 0 asks for the current day's tasks for this user and supplier. A null
                // result is tolerated by the null-conditional call.
                IEnumerable<WpTask> wpTasks = _taskHistoryService.GetTasksBasedOnDayOffset(0, CurrentUser.Id, Session.Supplier);
                WpTask wpTask = wpTasks?.FirstOrDefault();
                if (wpTask != null)
                {
                    // Only the first returned task is added or updated; the cache's key selector
                    // decides whether it replaces an existing entry.
                    _sourceCache.AddOrUpdate(wpTask);
                }
            });

            // This message rebuilds the whole list through the reload command instead of patching
            // single entries.
            MessagingCenter.Subscribe<object>(this, "OrderCacheUpdated", (sender) => { ReloadCommand.Execute(null); });
            MessagingCenter.Subscribe(this, "DocumentTransferOrderCacheUpdated", UpsertToDocumentTransferOrderSourceCacheAction);
            SubscribeToExternalBarcodeScannerEvent();
        }

        protected override void UnsubscribeFromEvents()
        {
            try
            {
                // The IsDisposed check avoids disposing twice. Any exception is swallowed so that
                // the message unsubscriptions below still run.
                if (Subscriptions != null && !Subscriptions.IsDisposed)
                {
                    Subscriptions.Dispose();
                }
            }
            catch { }

            MessagingCenter.Unsubscribe<object, WpOrder>(this, "OrderPlaced");
            MessagingCenter.Unsubscribe<object, WpOrder>(this, "OrderUpdated");
            MessagingCenter.Unsubscribe<object, WpOrder>(this, "PendingOrderCreated");
            MessagingCenter.Unsubscribe<object, WpOrder>(this, "PendingOrderPlacedToCloud");
            MessagingCenter.Unsubscribe<object, WpOrder>(this, "DraftOrderCreated");
            MessagingCenter.Unsubscribe<object, WpOrder>(this, "PaymentCreatedOrUpdated");
            MessagingCenter.Unsubscribe<object, WpOrder>(this, "DraftOrderRemoved");
            MessagingCenter.Unsubscribe<object>(this, "OrderCacheUpdated");
            MessagingCenter.Unsubscribe<object, WpOrder>(this, "PendingOrderRemovedFromRepository");
            MessagingCenter.Unsubscribe<object>(this, "UpdateTaskHistoryPageUi");
            MessagingCenter.Unsubscribe<object, WpOrder>(this, "DocumentTransferOrderCacheUpdated");
            UnsubscribeToExternalBarcodeScannerEvent();
        }

        /// <summary>
        /// Returning true consumes the back press, so an open popup closes without leaving the
        /// page.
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
        /// A new Command instance is created on each read of this property.
        /// </summary>
        public ICommand DismissPopupCommand => new Command(DismissPopup);

        /// <summary>
        /// The background visibility follows only the redemption coupon popup flag.
        /// </summary>
        public bool IsPopupBackgroundVisible => IsRedemptionCouponPopupVisible;

        private void DismissPopup() => IsPopupVisible = false;

        /// <summary>
        /// Maps a document view key to a task type. For example, "activity_take_photo" accepts only
        /// tasks whose TaskType is "send_attachments". "activity_all" accepts every task, and an
        /// unknown view key falls through to false.
        /// </summary>
        private bool FilterByTaskTypeWithSelectedDocumentView(string wpCloudDocumentView, WpTask wpTask)
        {
            switch (wpCloudDocumentView)
            {
                case "activity_all":
                    return true;
                case "activity_check_in":
                    if (wpTask.TaskType == "check_in")
                    {
                        return true;
                    }

                    break;
                case "activity_check_out":
                    if (wpTask.TaskType == "check_out")
                    {
                        return true;
                    }

                    break;
                case "activity_take_photo":
                    if (wpTask.TaskType == "send_attachments")
                    {
                        return true;
                    }

                    break;
                case "activity_take_note":
                    if (wpTask.TaskType == "send_notes")
                    {
                        return true;
                    }

                    break;
            }

            return false;
        }

        private void FetchApiRequired()
        {
            // Cached lookup data is read and the strategy is initialized first, so the page has
            // data even when the method returns early below.
            CurrencySymbol = Settings.CurrencySymbol;
            Representatives = _userRepository.GetRepresentatives(CurrentSupplier);
            Drivers = _userRepository.GetDrivers(CurrentSupplier);
            PaymentMethods = _paymentService.GetPaymentMethods(PaymentMode.Delayed, Session.CurrentUser);
            _historyStrategy = SetStrategy();
            _historyStrategy.Initialize(this);

            // In offline mode or without connectivity, no cloud fetch happens and the strategy is
            // initialized only once.
            if (Session.IsOfflineMode || !IsOnline)
            {
                return;
            }

            List<Task> tasks = new List<Task>();

            // When the parameter carries a user, the cloud fetches and the second initialization
            // are skipped.
            if (InitialParameter?.User != null)
            {
                return;
            }

            // Representatives and drivers are fetched in parallel on the thread pool.
            tasks.Add(Task.Run(async () => await _userRepository.FetchAndCacheRepresentativesAsync(CurrentSupplier)));
            tasks.Add(Task.Run(async () => await _userRepository.FetchAndCacheDriversAsync(CurrentSupplier)));
            if ((IsDirect))
            {
                // For direct mode, the ageing summary is fetched before its detail inside one
                // task, so the two run in sequence while running alongside the other fetches.
                tasks.Add(Task.Run(async () =>
                {
                    await FetchDirectCustomerAgeingFromCloudAsync(false);
                    await FetchDirectCustomerAgeingDetailAsync();
                }));
            }

            // Blocks the calling thread until every fetch finishes. A failure in any task surfaces
            // as an AggregateException from Wait.
            Task.WhenAll(tasks).Wait();

            // The strategy is initialized again only after all cloud fetches have completed.
            _historyStrategy.Initialize(this);
        }
    }
}
