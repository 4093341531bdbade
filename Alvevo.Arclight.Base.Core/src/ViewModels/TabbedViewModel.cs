/*
 * Hosts the main tabbed screen and fills its tabs once, on first appearance. Initialize starts
 * supplier-context setup in the background and returns at once. ViewAppearing shows a loading
 * dialog and starts one Presentation.Tab navigation per tab, then awaits them together. Which tabs
 * appear depends on the app flavour from AppConfiguration, on the cloud payment and ordering
 * settings, and on a user permission. When the screen is opened from a notification, the push
 * notifications view is navigated to only after every tab navigation has finished.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Presenters;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class TabbedViewModel : BaseViewModel<TabbedViewModelParameter>
    {
        /// <summary>
        /// Event name sent to analytics after the supplier context has been initialized.
        /// </summary>
        public const string ViewSupplierKey = "View supplier";

        private readonly IInitializerService _initializer;

        public TabbedViewModel(IInitializerService initializer)
        {
            _initializer = initializer;
        }

        /// <summary>
        /// Null until a tab is selected, since SelectedTab starts null.
        /// </summary>
        public override string Title => SelectedTab?.Title;

        private BaseViewModel _selectedTab;
        public BaseViewModel SelectedTab
        {
            get => _selectedTab;
            set
            {
                // Skips raising change notifications when the same tab is selected again.
                if (Equals(_selectedTab, value))
                    return;

                _selectedTab = value;

                // Title is derived from SelectedTab, so both are raised together.
                RaisePropertyChanged(nameof(Title));
                RaisePropertyChanged(nameof(SelectedTab));
            }
        }

        /// <summary>
        /// Comes from the navigation parameter, so it stays fixed for the life of this view model.
        /// </summary>
        public bool IsFromNotification => InitialParameter.IsFromNotification;

        /// <summary>
        /// Guards ViewAppearing so that tabs are built on the first appearance only.
        /// </summary>
        bool _isFirstTimeLoad = true;

        public override Task Initialize()
        {
            RunInBackground(async () =>
            {
                await _initializer.InitializePostSupplierContextAsync(CurrentSupplier);
                // Raised after initialization so that bindings pick up any state the initializer
                // changed.
                await RaiseAllPropertiesChanged();
                AnalyticsServiceUtil.TrackEvent(Analytics, ViewSupplierKey);
            });

            return Task.CompletedTask;
        }

        public override void ViewAppearing()
        {
            if (_isFirstTimeLoad)
            {
                Dialog.ShowLoading(string.Empty);

                RunInBackground(async () =>
                {
                    try
                    {
                        await PopulateTabsAsync();
                    }
                    finally
                    {
                        Dialog.HideLoading();
                        // Cleared in finally, so a failed population is not retried on later
                        // appearances, and the loading dialog is dismissed either way.
                        _isFirstTimeLoad = false;
                    }
                });
            }
        }

        async Task PopulateTabsAsync()
        {
            // The tab navigations run concurrently, and the notification navigation below waits
            // for every one of them to finish.
            await Task.WhenAll(GetNavigationTasksToShowAsTabs());

            if (IsFromNotification)
                await Navigation.Navigate<PushNotificationsViewModel>();
        }

        IEnumerable<Task> GetNavigationTasksToShowAsTabs()
        {
            // The payment tab needs both the delayed-payment setting and the view_payment_page
            // permission. The ordering history tab needs at least one document view group, and a
            // null configuration or null group list counts as none.
            var showMango = Settings.CloudSettings.SettingsPayment.EnableMangoCreditPayment;
            var showPayment = Settings.CloudSettings.SettingsPayment.EnableDelayedPayment && Session.CurrentUser.Can("view_payment_page");
            var showOrdering = Settings.CloudSettings.Ordering.DocumentViewConfiguration?.DocumentViewGroups?.Any() ?? false;
            var list = new List<Task>();

            // IsDirect is checked first, so it wins if IsInventory is also true. Tabs are added in
            // the order they are started, and More is last in every branch.
            if (AppConfiguration.IsDirect)
            {
                list.Add(Navigation.Navigate<SupplierHomeViewModel>(Presentation.Tab));

                if (showPayment)
                    list.Add(Navigation.Navigate<PaymentViewModel>(Presentation.Tab));

                if (showOrdering)
                    list.Add(Navigation.Navigate<HistoryViewModel, HistoryParameter>(new HistoryParameter(), Presentation.Tab));

                if (showMango)
                    list.Add(Navigation.Navigate<MangoCreditViewModel>(Presentation.Tab));

                list.Add(Navigation.Navigate<MoreViewModel>(Presentation.Tab));
            }
            else if (AppConfiguration.IsInventory)
            {
                // Inventory builds two cart tabs from the same view model that differ only in
                // mode, with stock out first and stock in second.
                list.Add(Navigation.Navigate<StockOperationCartViewModel, StockOperationCartParameter>(new StockOperationCartParameter(null, InventoryMode.StockOut), Presentation.Tab));
                list.Add(Navigation.Navigate<StockOperationCartViewModel, StockOperationCartParameter>(new StockOperationCartParameter(null, InventoryMode.StockIn), Presentation.Tab));
                list.Add(Navigation.Navigate<StockCountViewModel>(Presentation.Tab));
                list.Add(Navigation.Navigate<HistoryViewModel, HistoryParameter>(new HistoryParameter(), Presentation.Tab));
                list.Add(Navigation.Navigate<MoreViewModel>(Presentation.Tab));
            }
            else
            {
                // The default flavour starts with a to-do tab ahead of the supplier home tab.
                list.Add(Navigation.Navigate<ToDoViewModel>(Presentation.Tab));
                list.Add(Navigation.Navigate<SupplierHomeViewModel>(Presentation.Tab));

                if (showPayment)
                    list.Add(Navigation.Navigate<PaymentViewModel>(Presentation.Tab));

                if (showOrdering)
                    list.Add(Navigation.Navigate<HistoryViewModel, HistoryParameter>(new HistoryParameter(), Presentation.Tab));

                list.Add(Navigation.Navigate<MoreViewModel>(Presentation.Tab));
            }

            return list;
        }
    }
}
