/*
 * Shows the stored notifications for the session's supplier, fetched from the notification center
 * service by the supplier's subdomain. UpdateItems rebuilds the list newest first on Initialize,
 * on ReloadAsync and whenever a "PushNotificationUpdated" message arrives through MessagingCenter.
 * Selecting a notification marks it read, writes it back to the service and then navigates to the
 * order, product or category it targets. Mark-all and delete-all also write to the service and
 * then hide the menu. Items are copied field by field between NotificationItemViewModel and the
 * Notification model, because the service works with models.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using Notification = global::Alvevo.Arclight.Base.Core.Models.Alvevo.Notification;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class PushNotificationsViewModel : BaseViewModel
    {
        private readonly INotificationCenterService _notificationCenter;
        private readonly IOrderRepository _orderRepository;
        private readonly IProductRepository _productRepository;
        private readonly IUserDialogs _dialogs;

        /// <summary>
        /// Starts empty so bindings have a collection before the first UpdateItems; it is later
        /// replaced as a whole rather than edited in place.
        /// </summary>
        private ObservableCollection<NotificationItemViewModel> _notifications = new ObservableCollection<NotificationItemViewModel>();

        public PushNotificationsViewModel(
            INotificationCenterService notificationCenter, 
            IProductRepository productRepository,
            IUserDialogs dialogs, 
            IOrderRepository orderRepository)
        {
            _notificationCenter = notificationCenter;
            _orderRepository = orderRepository;
            _productRepository = productRepository;
            _dialogs = dialogs;
        }

        public override string Title => "Notifications";

        public Supplier Supplier => Session.Supplier;
        public ObservableCollection<NotificationItemViewModel> Notifications
        {
            get => _notifications;
            set
            {
                if (Equals(Notifications, value)) return;
                _notifications = value;
                // Raises a change for MarkAllAsReadCommand as well, so views bound to it read the
                // property again when the list is replaced; each read returns a new Command.
                RaisePropertyChanged(() => MarkAllAsReadCommand);
                RaisePropertyChanged(() => Notifications);
            }
        }

        /// <summary>
        /// Each of these command getters builds a new Command on every read.
        /// </summary>
        public ICommand SelectNotificationCommand =>
            new Command<NotificationItemViewModel>(async s => await SelectNotificationAsync(s));
        public ICommand MarkAllAsReadCommand => 
            new Command(MarkAllAsRead);
        public ICommand DeleteAllCommand => 
            new Command(ConfirmationDeleteDialogAsync);

        public override Task Initialize()
        {
            SubscribeToEvents();

            UpdateItems();

            return Task.CompletedTask;
        }

        protected override void SubscribeToEvents()
        {
            // Any sender triggers a full rebuild. The message key must match the one in
            // UnsubscribeFromEvents, or the subscription is never removed.
            MessagingCenter.Subscribe<object>(this, "PushNotificationUpdated", sender =>
            {
                UpdateItems();
            });
        }

        protected override void UnsubscribeFromEvents()
        {
            MessagingCenter.Unsubscribe<object>(this, "PushNotificationUpdated");
        }

        private void UpdateItems()
        {
            // Without a supplier there is no subdomain to query, so the list and CurrentState stay
            // as they were.
            if (Supplier == null)
            {
                return;
            }

            var notificationService = _notificationCenter.GetNotifications(Supplier.Subdomain);

            // Sorted newest first, so notifications from 10:00, 12:00 and 11:00 are listed as
            // 12:00, 11:00, 10:00.
            var all = notificationService
                .Select(ConvertToItemVm)
                .OrderByDescending(x=>x.DateTime);

            Notifications = new ObservableCollection<NotificationItemViewModel>(all);

            // Content is set first and then replaced by Empty when the service returned no
            // notifications.
            CurrentState = State.Content;

            if (!notificationService.Any())
            {
                CurrentState = State.Empty;
            }
        }

        private NotificationItemViewModel ConvertToItemVm(Notification notification)
        {
            return new NotificationItemViewModel
            {
                Id = notification.Id,
                Message = notification.Message,
                DateTime = notification.DateTime,
                IsRead = notification.IsRead,
                Subdomain = notification.Subdomain,
                TargetCategoryId = notification.TargetCategoryId,
                TargetCategoryName = notification.TargetCategoryName,
                TargetOrderId = notification.TargetOrderId,
                TargetProductId = notification.TargetProductId,
                TargetView = notification.TargetView,
                MessageEdited = notification.MessageEdited
            };
        }

        /// <summary>
        /// Mirror of ConvertToItemVm. A field added to one converter and not the other is dropped
        /// when items are written back to the service.
        /// </summary>
        private Notification ConvertToNotificationModel(NotificationItemViewModel itemVm)
        {
            return new Notification
            {
                Id = itemVm.Id,
                Message = itemVm.Message,
                DateTime = itemVm.DateTime,
                IsRead = itemVm.IsRead,
                Subdomain = itemVm.Subdomain,
                TargetCategoryId = itemVm.TargetCategoryId,
                TargetCategoryName = itemVm.TargetCategoryName,
                TargetOrderId = itemVm.TargetOrderId,
                TargetProductId = itemVm.TargetProductId,
                TargetView = itemVm.TargetView,
                MessageEdited = itemVm.MessageEdited
            };
        }

        private async Task SelectNotificationAsync(NotificationItemViewModel item)
        {
            // Set before converting, so the model passed to the service already carries IsRead =
            // true.
            item.IsRead = true;

            var notification = ConvertToNotificationModel(item);
            
            _notificationCenter.UpsertNotificationAndDecreaseNotificationCount(notification);

            await EnsureSingleNavigationAsync(async () =>
            {
                await NavigateBasedOnNotificationAsync(item);
            });
        }

        private async Task NavigateBasedOnNotificationAsync(NotificationItemViewModel item)
        {
            // These checks are independent rather than else-if. A notification with both an order
            // id and a product id opens both pages in turn, and one whose three ids are all zero
            // opens nothing.
            if (item.TargetOrderId != 0)
            {
                await NavigateToOrderAsync(item);
            }

            if (item.TargetProductId != 0)
            {
                await NavigateToProductAsync(item);
            }

            if (item.TargetCategoryId != 0)
            {
                await NavigateToCategoryAsync(item);
            }
        }

        private async Task NavigateToOrderAsync(NotificationItemViewModel item)
        {
            // Looks in the local cache first, then fetches from the server and caches the result.
            // If both lookups return null, an alert is shown and no navigation happens.
            var order = _orderRepository.GetOrder(Session.Supplier, item.TargetOrderId);
            if (order == null)
            {
                order = await _orderRepository.FetchAndCacheOrderAsync(Session.Supplier, item.TargetOrderId);

                if (order == null)
                {
                    await _dialogs.AlertAsync(AppResource.OrderDoesntExist);
                    return;
                }
            }

            var param = new OrderParameter(order);
            await Navigation.GoToOrderDetailPageAsync(param);
        }

        private async Task NavigateToProductAsync(NotificationItemViewModel item)
        {
            var product = _productRepository.GetProduct(Session.Supplier, item.TargetProductId);
            if (product == null)
            {
                // This fetch returns nothing usable here, so the cache is read again afterwards to
                // get the product.
                await _productRepository.FetchAndCacheProductsAsync(Session.Supplier, new[] {item.TargetProductId});
                product = _productRepository.GetProduct(Session.Supplier, item.TargetProductId);

                if (product == null)
                {
                    await _dialogs.AlertAsync(AppResource.ProductDoesntExist);
                    return;
                }
            }

            await Navigation.Navigate<ItemDetailsViewModel, ItemDetailsParameter>(
                param: new ItemDetailsParameter
                {
                    Product = product
                }
            );
        }

        private async Task NavigateToCategoryAsync(NotificationItemViewModel item)
        {
            // A category needs no lookup: its id and name are taken straight from the
            // notification.
            await Navigation.Navigate<BoCatalogViewModel, CatalogParameter>(
                param: new CatalogParameter
                {
                    CategoryId = item.TargetCategoryId,
                    CategoryName = item.TargetCategoryName,
                }
            );
        }

        private void MarkAllAsRead()
        {
            // Every item is marked read, including ones that were already read, and all of them
            // are sent to the service.
            foreach (var notificationItem in Notifications)
            {
                notificationItem.IsRead = true;
            }
            // Select is lazy, so the items are converted only when the service enumerates the
            // sequence.
            var allNotificationModels = Notifications
                .Select(ConvertToNotificationModel);

            _notificationCenter.UpsertNotificationsAndDecreaseNotificationCount(allNotificationModels);

            IsMenuVisible = false;
        }

        /// <summary>
        /// Declared async void because it is bound to a parameterless Command. Deletion only
        /// happens when the user confirms.
        /// </summary>
        private async void ConfirmationDeleteDialogAsync()
        {
            var confirm = await _dialogs.ConfirmAsync(AppResource.AreYouSureToDeleteAll);

            if (confirm)
            {
                DeleteAll();
            }
        }

        private void DeleteAll()
        {
            // With an empty list, no service call is made and only the menu is hidden.
            if (Notifications.Any())
            {
                // Only unread items are counted. For example, 5 notifications with 2 unread pass 2
                // to DeleteSubdomainNotifications. The count is taken before Notifications is
                // replaced.
                var notificationItemViewModels = Notifications.Where(x => x.IsRead == false);
                
                int count = notificationItemViewModels.Count();

                _notificationCenter.DeleteSubdomainNotifications(Supplier.Subdomain, count);

                Notifications = new ObservableCollection<NotificationItemViewModel>();

                CurrentState = State.Empty;
            }

            IsMenuVisible = false;
        }

        public override Task ReloadAsync()
        {
            // Rebuilds the list from the service before the base reload runs.
            UpdateItems();
            return base.ReloadAsync();
        }
    }
}
