/*
 * A screen model that edits a deep copy of an existing order in one of three modes: ePOD, stock
 * operations or a general edit. It lets the user pick a new status from the workflow's allowed
 * transitions and fill in checkout add-ons, then saves through the transaction manager and closes
 * with a result. Initialize copies the navigation parameter into properties, then computes the
 * status lists and add-on items in the background. Rx subscriptions write each emitted add-on back
 * onto the copied Order, so SaveChangesAsync sends whatever those subscriptions and the status
 * picker have applied. The photo popup commands act on FileCheckoutAddon, which ShowFilePicker
 * must set first.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.Validators;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using MvvmCross.Commands;
using Force.DeepCloner;
using MvvmCross.Navigation;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// Receives a PartialEditOrderParameter when navigated to and hands an OrderUpdatingResult back
    /// to the caller when closed, either from NavigateBackAsync after a save or from CancelAsync.
    /// </summary>
    public class PartialEditOrderViewModel : BaseViewModel<PartialEditOrderParameter, OrderUpdatingResult>
    {
        #region Private Variables

        private readonly ITransactionManager _transaction;
        private readonly IOrderRepository _orderRepository;
        private readonly ICheckoutAddonService _checkoutAddonService;
        private readonly IWorkflowService _workflowService;
        private readonly ITripService _tripService;
        private string _title;
        private bool _isBusy;
        private string _cartName;
        private string _orderOriginalStatusSlug;
        private string _orderOriginalStatus;
        private string _orderStatusSlug;
        private string _orderStatus;
        private bool _isEditingEpodDetails;
        private SelectedUserItemViewModel _selectedUser;
        private ObservableCollection<BaseCheckoutAddonItemViewModel> _checkoutAddOns = new ObservableCollection<BaseCheckoutAddonItemViewModel>();
        private bool _hasCheckoutAddOns;
        /// <summary>
        /// The display names here and the slugs below are separate lists whose indexes do not line
        /// up, because names are sorted, deduplicated and may drop slugs that have no matching
        /// status.
        /// </summary>
        private ObservableCollection<string> _possibleTransitionStatuses = new ObservableCollection<string>();
        private bool _canChangeOrderStatus;
        private ObservableCollection<string> _possibleTransitionStatusSlugs = new ObservableCollection<string>();
        private bool _hasPossibleTransitionStatuses;
        private PartialEditOrderMode _mode;
        private WpOrder _order;
        /// <summary>
        /// Holds the order exactly as passed in, while _order is the deep clone that every edit
        /// targets.
        /// </summary>
        private WpOrder _initialOrder;
        private CheckoutAddonFileItemViewModel _fileCheckoutAddon;

        #endregion

        #region Constructors

        public PartialEditOrderViewModel(ICheckoutAddonService checkoutAddonService, ITransactionManager transaction, IOrderRepository orderRepository, IWorkflowService workflowService, 
            ITripService tripService)
        {
            _checkoutAddonService = checkoutAddonService;
            _transaction = transaction;
            _orderRepository = orderRepository;
            _workflowService = workflowService;
            _tripService = tripService;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Initialize assigns _title directly, so no property change is raised for Title.
        /// </summary>
        public override string Title => _title;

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

        public string CartName
        {
            get => _cartName;
            set
            {
                // The ordinal comparison means a value differing only in letter case still counts
                // as a change and raises a notification.
                if (string.Equals(_cartName, value, StringComparison.Ordinal))
                    return;

                _cartName = value;
                RaisePropertyChanged(() => CartName);
            }
        }

        public string OrderOriginalStatusSlug
        {
            get => _orderOriginalStatusSlug;
            set
            {
                if (string.Equals(_orderOriginalStatusSlug, value, StringComparison.Ordinal))
                    return;

                _orderOriginalStatusSlug = value;
                RaisePropertyChanged(() => OrderOriginalStatusSlug);
            }
        }

        public string OrderOriginalStatus
        {
            get => _orderOriginalStatus;
            set
            {
                if (string.Equals(_orderOriginalStatus, value, StringComparison.Ordinal))
                    return;

                _orderOriginalStatus = value;
                RaisePropertyChanged(() => OrderOriginalStatus);
            }
        }

        public string OrderStatusSlug
        {
            get => _orderStatusSlug;
            set
            {
                if (string.Equals(_orderStatusSlug, value, StringComparison.Ordinal))
                    return;

                _orderStatusSlug = value;
                RaisePropertyChanged(() => OrderStatusSlug);
            }
        }

        public string OrderStatus
        {
            get => _orderStatus;
            set
            {
                if (string.Equals(_orderStatus, value, StringComparison.Ordinal))
                    return;

                _orderStatus = value;
                RaisePropertyChanged(() => OrderStatus);
            }
        }

        public bool IsEditingEpodDetails
        {
            get => _isEditingEpodDetails;
            set
            {
                if (_isEditingEpodDetails == value)
                    return;
                _isEditingEpodDetails = value;
                RaisePropertyChanged(() => IsEditingEpodDetails);
            }
        }

        public SelectedUserItemViewModel SelectedUser
        {
            get => _selectedUser;
            set
            {
                if (Equals(_selectedUser, value))
                    return;
                _selectedUser = value;
                RaisePropertyChanged(() => SelectedUser);
            }
        }

        public ObservableCollection<BaseCheckoutAddonItemViewModel> CheckoutAddOns
        {
            get => _checkoutAddOns;
            set
            {
                // Equals on two collections compares references, so assigning a new collection
                // raises a change even when its contents are identical.
                if (Equals(CheckoutAddOns, value))
                    return;
                _checkoutAddOns = value;
                RaisePropertyChanged(() => CheckoutAddOns);
            }
        }

        public bool HasCheckoutAddOns
        {
            get => _hasCheckoutAddOns;
            set
            {
                if (_hasCheckoutAddOns == value)
                    return;
                _hasCheckoutAddOns = value;
                RaisePropertyChanged(() => HasCheckoutAddOns);
            }
        }

        public ObservableCollection<string> PossibleTransitionStatuses
        {
            get => _possibleTransitionStatuses;
            set
            {
                if (Equals(PossibleTransitionStatuses, value))
                    return;
                _possibleTransitionStatuses = value;
                RaisePropertyChanged(() => PossibleTransitionStatuses);
            }
        }

        public bool CanChangeOrderStatus
        {
            get => _canChangeOrderStatus;
            set
            {
                if (_canChangeOrderStatus == value)
                    return;

                _canChangeOrderStatus = value;
                RaisePropertyChanged(() => CanChangeOrderStatus);
            }
        }

        public ObservableCollection<string> PossibleTransitionStatusSlugs
        {
            get => _possibleTransitionStatusSlugs;
            set
            {
                if (Equals(PossibleTransitionStatusSlugs, value))
                    return;
                _possibleTransitionStatusSlugs = value;
                RaisePropertyChanged(() => PossibleTransitionStatusSlugs);
            }
        }

        public bool HasPossibleTransitionsStatuses
        {
            get => _hasPossibleTransitionStatuses;
            set
            {
                if (_hasPossibleTransitionStatuses == value)
                    return;
                _hasPossibleTransitionStatuses = value;
                RaisePropertyChanged(() => HasPossibleTransitionsStatuses);
            }
        }

        public PartialEditOrderMode Mode
        {
            get => _mode;
            set
            {
                if (_mode == value) return;
                _mode = value;
                RaisePropertyChanged(() => Mode);
            }
        }

        public WpOrder Order
        {
            get => _order;
            set
            {
                if (Equals(_order, value))
                    return;

                _order = value;
                RaisePropertyChanged(() => Order);
            }
        }

        public WpOrder InitialOrder
        {
            get => _initialOrder;
            set
            {
                if (Equals(_initialOrder, value))
                    return;
                _initialOrder = value;
                RaisePropertyChanged(() => InitialOrder);
            }
        }

        /// <summary>
        /// Each read builds a new Command, and the async lambda runs as a plain Action, so whatever
        /// invoked the command does not wait for the work to finish.
        /// </summary>
        public ICommand ChangeOrderStatusCommand => new Command(async () => await ChangeOrderStatusAsync());

        public ICommand SaveChangesCommand => new Command(async () => await SaveChangesAsync());

        public ICommand CancelCommand => new Command(async () => await CancelAsync());
        
        public ICommand SelectPhotoCommand => new Command(() => SelectPhoto());

        public ICommand TakePhotoCommand => new Command(() => TakePhoto());

        public CheckoutAddonFileItemViewModel FileCheckoutAddon
        {
            get => _fileCheckoutAddon;
            set
            {
                if (Equals(_fileCheckoutAddon, value))
                    return;
                _fileCheckoutAddon = value;
                // Raising these command properties makes bindings read them again and pick up
                // fresh Command instances after the chosen add-on changes.
                RaisePropertyChanged(() => SelectPhotoCommand);
                RaisePropertyChanged(() => TakePhotoCommand);
                RaisePropertyChanged(() => ShowFilePickerCommand);
                RaisePropertyChanged(() => FileCheckoutAddon);
            }
        }

        /// <summary>
        /// The binding's command parameter supplies the add-on item that the popup will act on.
        /// </summary>
        public ICommand ShowFilePickerCommand => new Command<CheckoutAddonFileItemViewModel>(addon => ShowFilePicker(addon));

        #endregion

        #region Overrides Methods

        /// <summary>
        /// While the popup is open, a back press hides it and returns true; otherwise it returns
        /// false and normal back handling applies.
        /// </summary>
        public override bool OnBack()
        {
            if (!IsPopupVisible)
                return false;

            IsPopupVisible = false;
            return true;
        }

        public override Task Initialize()
        {
            // Without a parameter, no property is set and Order stays null.
            if (InitialParameter == null)
                return Task.CompletedTask;

            CartName = InitialParameter.CartName;
            InitialOrder = InitialParameter.Order;
            Mode = InitialParameter.Mode;
            IsEditingEpodDetails = Mode == PartialEditOrderMode.Epod;
            // DeepClone copies the whole object graph, so status and add-on edits made through
            // Order leave InitialOrder untouched.
            Order = InitialOrder.DeepClone();
            // The original status is read from the clone before any edit, and it later drives the
            // workflow lookup, the delivered check and the first picker entry.
            OrderOriginalStatusSlug = Order.StatusSlug;
            OrderOriginalStatus = Order.Status;
            // Falls back to the session's selected customer when the order carries no user.
            SelectedUser = SelectedUserItemViewModel.FromWpUser(this, Order?.User ?? Session.SelectedCustomer, false, false, false, false, false, false, null, false);

            var orderId = Order.Id;
            // For example, an order with Id 42 in Epod mode gets the title "ePOD #42".
            switch (Mode)
            {
                case PartialEditOrderMode.Epod:
                    _title = $"ePOD #{orderId}";
                    break;
                case PartialEditOrderMode.StockOperations:
                    _title = $"{AppResource.Order} #{orderId}";
                    break;
                default:
                    _title = $"{AppResource.EditOrder} #{orderId}";
                    break;
            }

            // The status lists and add-ons are filled off the calling thread after Initialize
            // returns, so the related properties stay empty or false until this work sets them.
            RunInBackground(() =>
            {
                InitializeTransitionStatuses();
                InitializeCheckoutAddOns();
            });
            return Task.CompletedTask;
        }

        private void InitializeTransitionStatuses()
        {
            // Slugs must be set before the next call, because stock operations preselects the
            // first slug.
            PossibleTransitionStatusSlugs = GetPossibleTransitionStatusSlugs();
            InitializeOrderStatusAndOrderStatusSlug();
            HasPossibleTransitionsStatuses = PossibleTransitionStatusSlugs.Any();

            //for StockOperations mode
            PossibleTransitionStatuses = Mode != PartialEditOrderMode.StockOperations ? GetPossibleTransitionStatusesWithOriginalStatus() : GetPossibleTransitionStatuses();
            // Outside stock operations, the original status is always inserted into the list, so
            // this is true whenever the mode is not StockOperations.
            CanChangeOrderStatus = PossibleTransitionStatuses.Any();
        }

        /// <summary>
        /// Only the view-model properties are set here; Order.StatusSlug changes only in
        /// ChangeOrderStatusAsync. For example, in stock operations with transitions ["packed",
        /// "shipped"], OrderStatusSlug becomes "packed" and its name is looked up. With no
        /// transitions, FirstOrDefault and ?. leave both values null. Other modes keep the original
        /// slug and look up its display name.
        /// </summary>
        private void InitializeOrderStatusAndOrderStatusSlug()
        {
            // CustomOrderStatuses is the table used here to map between each status's Slug and its
            // Name.
            var allStatuses = Settings.SettingsPortal.CustomOrderStatuses;

            if (Mode == PartialEditOrderMode.StockOperations)
            {
                OrderStatusSlug = PossibleTransitionStatusSlugs.FirstOrDefault();
                OrderStatus = allStatuses.FirstOrDefault(status => status.Slug == OrderStatusSlug)?.Name;
                return;
            }

            OrderStatusSlug = OrderOriginalStatusSlug;
            OrderStatus = allStatuses.FirstOrDefault(status => status.Slug == OrderStatusSlug).Name;
        }

        private void InitializeCheckoutAddOns()
        {
            // Epod mode builds its add-on items with a dedicated initializer, and other modes
            // share the general one.
            CheckoutAddOns = Mode == PartialEditOrderMode.Epod ? _checkoutAddonService.InitializeForPartialOrderEpod(Order) : _checkoutAddonService.InitializeForPartialOrder(Order);
            HasCheckoutAddOns = CheckoutAddOns.Any();

            if (!HasCheckoutAddOns)
                return;

            // SelectMany merges every item's observable into one stream. Each emission converts
            // that item and stores it on the cloned Order under its key, so the clone tracks
            // add-on edits as they are emitted.
            CheckoutAddOns.ToObservable()
                .SelectMany(x => x.GetObservable())
                .Subscribe(addon =>
                {
                    var key = addon.Key;
                    var wpCheckoutAddOn = addon.ConvertToWpCheckoutAddon();
                    _checkoutAddonService.SetCheckoutAddOn(Order, key, wpCheckoutAddOn);
                });
        }

        private ObservableCollection<string> GetPossibleTransitionStatusSlugs()
        {
            // Transitions are always looked up from the original slug, not the one currently
            // chosen, so picking a status again still offers the transitions from the starting
            // status.
            var possibleTransitionSlugs = _workflowService.GetPossibleTransitionStatusSlugs(OrderOriginalStatusSlug).ToObservableCollection();
            return possibleTransitionSlugs;
        }

        private ObservableCollection<string> GetPossibleTransitionStatuses()
        {
            var allStatuses = Settings.SettingsPortal.CustomOrderStatuses;
            var obsSlugs = PossibleTransitionStatusSlugs;

            // Example: slugs ["b", "a", "x"], where b is named "Shipped", a is named "Packed" and
            // x has no match, give ["Packed", "Shipped"]. Unmatched slugs are dropped, names are
            // sorted, and Distinct keeps one entry for a name shared by several slugs.
            var obsStatuses = obsSlugs.Select(statusSlug => allStatuses.FirstOrDefault(status => status.Slug == statusSlug)?.Name)
                .Where(status => status != null)
                .Select(status => status)
                .OrderBy(status => status)
                .Distinct();

            var possibleTransitionStatuses = obsStatuses.ToObservableCollection();
            return possibleTransitionStatuses;
        }

        private ObservableCollection<string> GetPossibleTransitionStatusesWithOriginalStatus()
        {
            var possibleTransitionStatuses = GetPossibleTransitionStatuses();
            // Putting the original status at index 0 lets the user choose it to set the order
            // back; it can appear twice if it is also a transition target.
            possibleTransitionStatuses.Insert(0, OrderOriginalStatus);
            return possibleTransitionStatuses;
        }

        private async Task ChangeOrderStatusAsync()
        {
            if (!CanChangeOrderStatus)
                return;
            
            // The action sheet returns the text of the tapped option, and the cancel option
            // returns AppResource.Cancel.
            var statusName = await Dialog.ActionSheetAsync(AppResource.ChangeStatusTo, AppResource.Cancel, null, null, PossibleTransitionStatuses.ToArray());
            if (statusName == AppResource.Cancel)
                return;

            var allStatuses = Settings.SettingsPortal.CustomOrderStatuses;
            // The name is mapped back to a slug by taking the first status with that name, so
            // statuses sharing a name resolve to the first one. Only Order's fields and
            // OrderStatus change here; OrderStatusSlug keeps its initial value.
            Order.StatusSlug = allStatuses.FirstOrDefault(status => status.Name == statusName).Slug;
            Order.Status = statusName;
            OrderStatus = statusName;
        }

        /// <summary>
        /// The add-on validator runs only when ShouldRun accepts the order for the "_Edit" context;
        /// otherwise the default result built below is returned.
        /// </summary>
        private ValidatorResult ValidateOrder(WpOrder order)
        {
            var checkoutAddonValidator = new CheckoutAddonValidator(Settings, _orderRepository, Session);
            var validatorResult = new ValidatorResult(false, string.Empty);

            if (checkoutAddonValidator.ShouldRun(order, "_Edit"))
                validatorResult = checkoutAddonValidator.Validate(order);

            return validatorResult;
        }

        /// <summary>
        /// The order is stamped only on a move into "delivered". Example: original "processing" and
        /// new "delivered" set DeliveredAt to UTC now and DeliveredBy to the current user's Id. If
        /// the original status was already "delivered", nothing changes, so saving again keeps the
        /// first delivery stamp. The check reads Order, which is the same object that
        /// SaveChangesAsync passes in.
        /// </summary>
        private WpOrder UpdateDeliveredAtField(WpOrder order)
        {
            // log the delivered date and the user who delivered the order
            if (OrderOriginalStatusSlug != "delivered" && Order.StatusSlug == "delivered")
            {
                order.DeliveredAt = DateTime.UtcNow;
                order.DeliveredBy = Session.CurrentUser.Id;
            }

            return order;
        }

        /// <summary>
        /// Steps run in this order: validate, alert and stop on failure, ask for confirmation, then
        /// in the background stamp the delivery, place the order, apply the trip side effect and
        /// close. If the user declines the confirmation, the screen stays open with its edits
        /// intact.
        /// </summary>
        private async Task SaveChangesAsync()
        {
            // Validate the order
            var order = Order;
            var validatorResult = ValidateOrder(order);
            if (validatorResult.IsFailed)
            {
                await Dialog.AlertAsync(validatorResult.Message);
                return;
            }

            //Check if "delivered" and log delivered date and user
            if (await Dialog.ConfirmAsync(AppResource.SaveAllEditsMessage, AppResource.SaveAllEdits))
            {
                RunInBackground(async () =>
                {
                    order = UpdateDeliveredAtField(order);
                    var result = await _transaction.PlaceOrderAsync(order, true, false, null);

                    // The trip side effect runs whatever the outcome of PlaceOrderAsync, using the
                    // parameter object that InitialParameter carries.
                    _tripService.TripDeliveryTaskSideEffect(order, InitialParameter.InitialParameterFromOrderViewModel);

                    await NavigateBackAsync(result);
                });
            }
        }

        /// <summary>
        /// Outcomes are checked in priority order: success, then an internet failure, then a
        /// generic failure. UpdatedOrder is set to result.Value even when the save failed, and the
        /// error message is empty when there is no exception.
        /// </summary>
        private async Task NavigateBackAsync(Models.Alvevo.TransactionResult<WpOrder> result)
        {
            OrderUpdatingResultEnum orderUpdatingResultEnum;
            if (result.IsSuccessful)
                orderUpdatingResultEnum = OrderUpdatingResultEnum.OrderUpdatedSuccessfully;
            else if (result.IsFailedDueToInternet)
                orderUpdatingResultEnum = OrderUpdatingResultEnum.FailedDueToInternetIssue;
            else
                orderUpdatingResultEnum = OrderUpdatingResultEnum.OrderUpdatedFailed;

            var orderUpdatingResult = new OrderUpdatingResult()
            {
                UpdatedOrder = result.Value, UpdatingResult = orderUpdatingResultEnum, UpdateFailedErrorMessage = result.Exception?.Message ?? string.Empty
            };
            await Navigation.Close(this, orderUpdatingResult);
        }

        /// <summary>
        /// Cancelling closes with NothingUpdated and no order, so edits made on the clone are
        /// discarded.
        /// </summary>
        private async Task CancelAsync()
        {
            await Navigation.Close(this, new OrderUpdatingResult()
            {
                UpdatingResult = OrderUpdatingResultEnum.NothingUpdated
            });
        }

        /// <summary>
        /// Stores the add-on so the popup's photo commands target it, and marks it deletable before
        /// the base class's ShowPopupCommand opens the popup.
        /// </summary>
        private void ShowFilePicker(CheckoutAddonFileItemViewModel fileAddon)
        {
            FileCheckoutAddon = fileAddon;
            FileCheckoutAddon.CanDelete = true;
            ShowPopupCommand.Execute(null);
        }

        /// <summary>
        /// The popup is hidden right after the add-on's own photo command is started; with no
        /// add-on chosen, only the popup closes.
        /// </summary>
        private void TakePhoto()
        {
            RunInForeground(() =>
            {
                FileCheckoutAddon?.TakePhotoCommand.Execute(null);
                IsPopupVisible = false;
            });
        }

        /// <summary>
        /// Works like TakePhoto but runs the add-on's PickPhotoCommand instead.
        /// </summary>
        private void SelectPhoto()
        {
            RunInForeground(() =>
            {
                FileCheckoutAddon?.PickPhotoCommand.Execute(null);
                IsPopupVisible = false;
            });
        }

        #endregion
    }
}
