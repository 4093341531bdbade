/*
 * Builds an inventory order between two branches for one of three modes: stock in, stock out or
 * transfer request. Initialize loads the branch lists in the background, so the cart can be shown
 * before they arrive. The add, scan and search commands go through the product selector. Each
 * variable product picked there becomes a line item, and a change to its quantity re-raises
 * CanConfirm. The two location pages set the branches and copy them into the cart service under a
 * cart name chosen by the mode. Confirm asks the user, turns the cart into a zero-priced WpOrder,
 * places it through the transaction manager and closes the page with the created order when that
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// The command properties build a new Command on every get. Raising a change for one of them
    /// makes bindings fetch a fresh instance, which then evaluates its CanExecute against the
    /// current state.
    /// </summary>
    public class InventoryOrderCartViewModel : BaseViewModel<InventoryOrderCartParameter, InventoryOrderCartResult>
    {
        private readonly ICheckoutAddonService _checkoutAddonService;
        private readonly IBranchRepository _branchRepository;
        private readonly IProductSelectorService _productSelector;
        private readonly ITransactionManager _transaction;
        private readonly IUserRepository _userRepository;
        private readonly ICartService _cartService;
        private readonly IProductIntegrityService _productIntegrity;
        private WpBranch fromBranch;
        private bool isBusy;
        private bool isRemarkVisible;
        /// <summary>
        /// Initialized here so Items is never null when Initialize registers its collection handler
        /// or when CanConfirm and IsEmpty read it.
        /// </summary>
        private ObservableCollection<InventoryOrderLineItemViewModel> items = new ObservableCollection<InventoryOrderLineItemViewModel>();
        private IList<WpBranch> possibleFromBranches;
        private IList<WpBranch> possibleToBranches;
        private string remark;
        private string searchText;
        private WpBranch toBranch;
        private WpUser toBranchUser;

        public InventoryOrderCartViewModel(
            ICheckoutAddonService checkoutAddonService,
            IBranchRepository branchRepository,
            IProductSelectorService productSelector,
            ITransactionManager transaction,
            IUserRepository userRepository,
            ICartService cartService,
            IProductIntegrityService productIntegrity)
        {
            _checkoutAddonService = checkoutAddonService;
            _branchRepository = branchRepository;
            _productSelector = productSelector;
            _transaction = transaction;
            _userRepository = userRepository;
            _cartService = cartService;
            _productIntegrity = productIntegrity;
        }

        /// <summary>
        /// True only with at least one line, no line at zero quantity, and both branches set.
        /// ToBranchUser plays no part. For example, lines with quantities 3 and 0 give false until
        /// the 0 is changed or that line is deleted.
        /// </summary>
        public bool CanConfirm =>
            !IsEmpty &&
            Items.All(i => i.Quantity != decimal.Zero) &&
            FromBranch is not null &&
            ToBranch is not null;

        /// <summary>
        /// Read from the navigation parameter. GoToFromLocationPageAsync returns at once when this
        /// is false.
        /// </summary>
        public bool CanSelectFromBranch => InitialParameter.CanSelectFromBranch;

        public bool CanSelectToBranch => InitialParameter.CanSelectToBranch;

        /// <summary>
        /// Keys the product selector and the cart service updates. StockIn gives "VanStockIn". A
        /// transfer request without a van action gives "StockRequest". Any mode outside the three
        /// gives null, and that null is passed on as the cart name.
        /// </summary>
        private string CartName
        {
            get
            {
                if (Mode is InventoryMode.StockIn) return "VanStockIn";

                if (Mode is InventoryMode.StockOut) return "VanStockOut";

                return Mode is InventoryMode.TransferRequest ?
                    InitialParameter.IsVanAction ?
                        "VanTransferRequest" :
                        "StockRequest" :
                    null;
            }
        }

        public WpBranch FromBranch
        {
            get => fromBranch;
            set
            {
                // Besides the value itself, it raises CanConfirm, ConfirmCommand and the two name
                // properties, so the confirm button and the branch labels follow each change.
                if (Equals(fromBranch, value)) return;

                fromBranch = value;

                RaisePropertyChanged(() => CanConfirm);
                RaisePropertyChanged(() => ConfirmCommand);
                RaisePropertyChanged(() => FromBranchName);
                RaisePropertyChanged(() => HasFromBranchName);
                RaisePropertyChanged(() => FromBranch);
            }
        }

        public string FromBranchName => FromBranch?.Name;

        public bool HasFromBranchName => !string.IsNullOrEmpty(FromBranchName);

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                // Re-raising the three command properties makes bindings rebuild those commands,
                // whose CanExecute checks !IsBusy.
                if (isBusy == value) return;

                isBusy = value;

                RaisePropertyChanged(() => GoToFromLocationsPageCommand);
                RaisePropertyChanged(() => GoToToLocationsPageCommand);
                RaisePropertyChanged(() => ConfirmCommand);
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public bool IsEmpty => !Items.Any();

        public bool IsRemarkVisible
        {
            get => isRemarkVisible;
            set
            {
                if (isRemarkVisible == value) return;

                isRemarkVisible = value;

                RaisePropertyChanged(() => ToggleRemarkCommand);
                RaisePropertyChanged(() => IsRemarkVisible);
            }
        }

        public ObservableCollection<InventoryOrderLineItemViewModel> Items
        {
            get => items;
            set
            {
                // A reference comparison. A different collection with the same items still counts
                // as a change and raises all four notifications.
                if (Equals(Items, value)) return;

                items = value;

                RaisePropertyChanged(() => CanConfirm);
                RaisePropertyChanged(() => ConfirmCommand);
                RaisePropertyChanged(() => IsEmpty);
                RaisePropertyChanged(() => Items);
            }
        }

        private InventoryMode Mode => InitialParameter.Mode;

        public IList<WpBranch> PossibleFromBranches
        {
            get => possibleFromBranches;
            set
            {
                if (Equals(PossibleFromBranches, value)) return;

                possibleFromBranches = value;
                RaisePropertyChanged(() => PossibleFromBranches);
            }
        }

        public IList<WpBranch> PossibleToBranches
        {
            get => possibleToBranches;
            set
            {
                if (Equals(PossibleToBranches, value)) return;

                possibleToBranches = value;
                RaisePropertyChanged(() => PossibleToBranches);
            }
        }

        public string Remark
        {
            get => remark;
            set
            {
                // Ordinal equality treats null and empty as different, so switching between them
                // still raises a change.
                if (string.Equals(remark, value, StringComparison.Ordinal)) return;

                remark = value;
                RaisePropertyChanged(() => Remark);
            }
        }

        public string SearchText
        {
            get => searchText;
            set
            {
                if (string.Equals(searchText, value, StringComparison.Ordinal)) return;

                searchText = value;
                RaisePropertyChanged(() => SearchText);
            }
        }

        /// <summary>
        /// Gives null for any mode outside the three handled cases, the same as CartName and
        /// GetConfirmationMessage.
        /// </summary>
        public override string Title => Mode switch
        {
            InventoryMode.StockIn => AppResource.StockInFromLocation,
            InventoryMode.StockOut => AppResource.StockOutToLocation,
            InventoryMode.TransferRequest => InitialParameter.IsVanAction ? AppResource.TransferRequestFromLocation : AppResource.TransferRequest,
            _ => null
        };

        public WpBranch ToBranch
        {
            get => toBranch;
            set
            {
                if (Equals(toBranch, value)) return;

                toBranch = value;

                RaisePropertyChanged(() => CanConfirm);
                RaisePropertyChanged(() => ConfirmCommand);
                RaisePropertyChanged(() => ToBranchName);
                RaisePropertyChanged(() => HasToBranchName);
                RaisePropertyChanged(() => ToBranch);
            }
        }

        public string ToBranchName => ToBranch?.Name;

        public bool HasToBranchName => !string.IsNullOrEmpty(ToBranchName);

        public WpUser ToBranchUser
        {
            get => toBranchUser;
            set
            {
                // ConfirmCommand is raised here even though CanConfirm does not read this user, so
                // its button is simply rebuilt with the same enabled state.
                if (Equals(toBranchUser, value)) return;

                toBranchUser = value;

                RaisePropertyChanged(() => ConfirmCommand);
                RaisePropertyChanged(() => ToBranchUser);
            }
        }

        /// <summary>
        /// CanExecute depends only on IsBusy. Whether branch selection is allowed is checked inside
        /// the called method instead.
        /// </summary>
        public ICommand GoToFromLocationsPageCommand => new Command(
            async () => await GoToFromLocationPageAsync(),
            () => !IsBusy
        );

        public ICommand GoToToLocationsPageCommand => new Command(
            async () => await GoToToLocationPageAsync(),
            () => !IsBusy
        );

        public ICommand AddProductCommand => new Command(AddProduct);

        public ICommand ConfirmCommand => new Command(Confirm, () => !IsBusy && CanConfirm);

        /// <summary>
        /// The view supplies the line to delete as the command parameter.
        /// </summary>
        public ICommand DeleteItemCommand => new Command<InventoryOrderLineItemViewModel>(async (InventoryOrderLineItemViewModel item) => await DeleteItemAsync(item));

        public ICommand ScanBarcodeCommand => new Command(ScanBarcode);

        public ICommand SearchCommand => new Command(Search);

        public ICommand ToggleRemarkCommand => new Command(ToggleRemark);

        /// <summary>
        /// Returns a completed task straight away, while the branch lists fill in the background.
        /// Until FromBranch and ToBranch are set, CanConfirm stays false.
        /// </summary>
        public override Task Initialize()
        {
            // Taken from the parameter first, so AnnotateImportantParameter has a value to compare
            // against later.
            ToBranchUser = InitialParameter.ToBranchUser;

            OnCollectionChanged(Items, () =>
            {
                RaisePropertyChanged(() => CanConfirm);
                RaisePropertyChanged(() => ConfirmCommand);
                RaisePropertyChanged(() => IsEmpty);
            });

            RunInBackground(() =>
            {
                // For a non-van transfer request the two lists come from different repository
                // queries. Neither branch is preset from the parameter, so the user has to pick
                // both.
                if (Mode == InventoryMode.TransferRequest && !InitialParameter.IsVanAction)
                {
                    var currentBranchUser = _userRepository.GetBranchUser(Session.Supplier, Session.CurrentUser.BranchId);

                    // Excludes the branch user of the current user's own branch. When
                    // GetBranchUser returns null, the comparison is against null and no branch
                    // user is left out.
                    var possibleFromBranches = _userRepository.GetBranchUsers(Session.Supplier)
                        .Where(u => u.Id != currentBranchUser?.Id)
                        .Select(GetBranch)
                        .Where(i => i is not null)
                        .OrderBy(i => i.Name)
                        .ToList();

                    PossibleFromBranches = possibleFromBranches;

                    var possibleToBranches = _userRepository.GetBranchesAsUsers(Session.Supplier)
                        .Select(GetBranch)
                        .Where(i => i is not null)
                        .OrderBy(i => i.Name)
                        .ToList();

                    PossibleToBranches = possibleToBranches;

                    return;
                }

                // Every other case uses one list for both pickers. The lists are assigned before
                // the preset branches, which come from the parameter.
                var branches = _userRepository.GetBranchUsers(Session.Supplier)
                    .Select(GetBranch)
                    .Where(i => i is not null)
                    .OrderBy(i => i.Name)
                    .ToList();

                PossibleFromBranches = branches;
                FromBranch = InitialParameter.FromBranch;

                PossibleToBranches = branches;
                ToBranch = InitialParameter.ToBranch;
            }, false, false);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns true so the default back action is suppressed. The page closes only if the user
        /// accepts the warning dialog, and that dialog is shown even when the cart has no lines.
        /// </summary>
        public override bool OnBack()
        {
            RunInForeground(async () =>
            {
                var result = await Dialog.ConfirmAsync(AppResource.EmptyCartWarningMessage, AppResource.LeavePageWarningMessage);
                if (!result)
                {
                    return;
                }

                await Navigation.Close(this);
            }, false);

            return true;
        }

        private WpBranch GetBranch(WpUser branchUser)
        {
            return _branchRepository.GetBranch(Session.Supplier, branchUser.BranchId);
        }

        /// <summary>
        /// Runs in the foreground, while scan and search run in the background. All three hand the
        /// selector the same callback and the same cart name.
        /// </summary>
        private void AddProduct()
        {
            RunInForeground(async () =>
            {
                await _productSelector.SelectProductAsync(
                    async catalogItem => await AddProductAsync(catalogItem),
                    cartName: CartName);
            }, false);
        }

        /// <summary>
        /// Anything other than a product-selection item is ignored without a message. A
        /// non-variable product gets an alert and is not added. Picking the same variation twice
        /// gives two separate lines.
        /// </summary>
        private async Task AddProductAsync(IBoCatalogItemViewModel catalogItem)
        {
            if (catalogItem is not CatalogProductSelectionItemViewModel catalogVariation)
            {
                return;
            }

            if (!catalogVariation.Product.IsVariable)
            {
                await Dialog.AlertAsync(AppResource.OnlyVariableProductIsSupportedNow);
                return;
            }

            var item = ToInventoryOrderLineItemViewModel(catalogVariation);
            // Watches each new line's Quantity, so editing a line to 0 or away from 0 updates the
            // confirm button.
            OnChanged(item, () => item.Quantity, () =>
            {
                RaisePropertyChanged(() => CanConfirm);
                RaisePropertyChanged(() => ConfirmCommand);
            });

            // The add fires the collection handler registered in Initialize, which refreshes
            // IsEmpty and CanConfirm.
            Items.Add(item);
        }

        private InventoryOrderLineItemViewModel ToInventoryOrderLineItemViewModel(CatalogProductSelectionItemViewModel catalogItem)
        {
            var product = catalogItem.Product;
            var variation = catalogItem.SelectedVariation;

            // Stock out reads stock at the from-branch, and the other modes read it at the
            // to-branch; a missing branch gives 0. For example, stock out with FromBranch Id 12
            // uses 12, and stock in with no ToBranch yet uses 0. The value is worked out once, and
            // choosing a branch later does not recompute it.
            var branchId = Mode is InventoryMode.StockOut ? FromBranch?.Id ?? 0 : ToBranch?.Id ?? 0;
            var stockQuantity = _productIntegrity.GetStockQuantityBasedOnBranchId(variation, branchId, Settings.CloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering);

            // These flags and inStock come from the selected variation when there is one, and from
            // the product otherwise.
            var manageStock = variation is null ? product.ManageStock : variation.ManageStock;
            var isManagedByStockSetting = variation is null ? product.ManageStock : variation.ManageStock;
            var inStock = variation is null ? product.InStock : variation.InStock;

            var stockQuantityViewModel = new StockQuantityItemViewModel(
                stockQuantity,
                manageStock,
                isManagedByStockSetting,
                inStock,
                false,
                Session,
                Settings);

            return new InventoryOrderLineItemViewModel
            {
                ImageUrl = catalogItem.ImageUrl,
                ProductName = catalogItem.DisplayName,
                ProductSku = catalogItem.ProductSku,
                Quantity = catalogItem.Quantity,
                SelectedAttributeName = catalogItem.VisibleAttributeOptionName,
                SelectedAttributeOption = catalogItem.SelectedVisibleAttributeOption,
                SelectedVariation = variation,
                StockQuantityViewModel = stockQuantityViewModel
            };
        }

        /// <summary>
        /// Asks for confirmation with the product name filled into the message. Removing the line
        /// fires the collection handler, which can turn IsEmpty on and CanConfirm off.
        /// </summary>
        private async Task DeleteItemAsync(InventoryOrderLineItemViewModel item)
        {
            var result = await Dialog.ConfirmAsync(
                string.Format(AppResource.DeleteItemConfirmationMessage, item.ProductName),
                AppResource.DeleteItem);

            if (!result) return;

            Items.Remove(item);
        }

        /// <summary>
        /// AnnotateImportantParameter runs synchronously before the background work, so ToOrder
        /// sees the restored ToBranchUser.
        /// </summary>
        private void Confirm()
        {
            AnnotateImportantParameter();

            // ReSharper disable once PossibleNullReferenceException
            RunInBackground(async () =>
            {
                var confirmationMessage = GetConfirmationMessage();

                var result = await Dialog.ConfirmAsync(confirmationMessage, AppResource.ConfirmQuestion);

                if (!result) return;

                // Built only after the user accepts, so a cancelled dialog leaves the cart
                // untouched.
                var inventoryOrder = ToOrder();
                var transactionResult = await _transaction.PlaceOrderAsync(inventoryOrder);

                await HandleTransactionResultAsync(transactionResult);
            }, false, false);
        }

        /// <summary>
        /// Only applies when the to-branch cannot be chosen on this page. If ToBranchUser has
        /// become null and the parameter still holds a user, that user is put back.
        /// </summary>
        private void AnnotateImportantParameter()
        {
            if (CanSelectToBranch)
            {
                return;
            }

            var parameterToBranchUser = InitialParameter.ToBranchUser;

            if (ToBranchUser is null && parameterToBranchUser is not null)
            {
                ToBranchUser = InitialParameter.ToBranchUser;
            }
        }

        public string GetConfirmationMessage()
        {
            // Null for a mode outside the three, which is then passed as the dialog message.
            return Mode switch
            {
                InventoryMode.StockIn => AppResource.ConfirmStockInMessage,
                InventoryMode.StockOut => AppResource.ConfirmStockOutMessage,
                InventoryMode.TransferRequest => AppResource.ConfirmTransferRequestsMessage,
                _ => null
            };
        }

        /// <summary>
        /// Reads FromBranch.Id and ToBranch.Id directly, relying on CanConfirm having required both
        /// branches before Confirm could run. UserId and User can both be null when no to-branch
        /// user was set.
        /// </summary>
        private WpOrder ToOrder()
        {
            // ReSharper disable once PossibleInvalidOperationException
            var currentUser = Session.CurrentUser;

            var order = new WpOrder
            {
                CreatedBy = WpOrder.GetCreatedByString(currentUser),
                FromBranchId = FromBranch.Id,
                ToBranchId = ToBranch.Id,
                LineItems = Items.Select(ToLineItem).ToList(),
                StatusSlug = GetStatusSlug(),
                UserId = ToBranchUser?.Id,
                User = ToBranchUser
            };

            // Agent details are only added for a van sales rep placing a transfer request. Only
            // the first of the user's agent codes is used.
            if (currentUser.IsVanSalesRep && Mode == InventoryMode.TransferRequest)
            {
                order.AgentCode = currentUser?.AgentCodes?.FirstOrDefault();
                order.AgentName = currentUser?.GetFullName();
            }

            // The remark is handed over even when it is null, for example after ToggleRemark has
            // hidden and cleared it.
            _checkoutAddonService.SetRemarkCheckoutAddOn(order, Remark);

            return order;
        }

        /// <summary>
        /// Every amount is zero and UnitPriceIsOverwritten is true, so the order carries quantities
        /// only. ProductId is the variation's id, and AddProductAsync lets only variable products
        /// into the cart.
        /// </summary>
        private WpLineItem ToLineItem(InventoryOrderLineItemViewModel item)
        {
            return new WpLineItem
            {
                Meta = ToMeta(item),
                ProductId = item.SelectedVariation.Id,
                Quantity = item.Quantity,
                Subtotal = decimal.Zero,
                SubtotalTax = decimal.Zero,
                Total = decimal.Zero,
                TotalTax = decimal.Zero,
                UnitPriceIsOverwritten = true
            };
        }

        /// <summary>
        /// Can return an empty list. It adds the attribute name and option when one is chosen, and
        /// a "remark" entry only when the line's remark has non-whitespace text.
        /// </summary>
        private static IList<WpLineItemMeta> ToMeta(InventoryOrderLineItemViewModel item)
        {
            var meta = new List<WpLineItemMeta>();

            if (item.HasSelectedAttributeOption)
            {
                meta.Add(new WpLineItemMeta(item.SelectedAttributeName, item.SelectedAttributeOption));
            }

            if (!string.IsNullOrWhiteSpace(item.Remarks))
            {
                meta.Add(new WpLineItemMeta("remark", item.Remarks));
            }

            return meta;
        }

        private string GetStatusSlug()
        {
            // A mode outside the three throws here, inside Confirm's background work, after the
            // user has already accepted the dialog.
            return Mode switch
            {
                InventoryMode.StockIn => "transfer-received",
                InventoryMode.StockOut => "transfer-note",
                InventoryMode.TransferRequest => "temporary-transfer-request",
                _ => throw new InvalidOperationException("Invalid mode.")
            };
        }

        /// <summary>
        /// Success shows a toast with the order's status and id, then closes the page with the
        /// order as its result. A lost connection and other failures each show their own message
        /// and leave the cart open. If none of the three flags is set, nothing happens.
        /// </summary>
        private async Task HandleTransactionResultAsync(TransactionResult<WpOrder> result)
        {
            if (result.IsSuccessful)
            {
                var inventoryOrder = result.Value;

                var message = string.Format(AppResource.OrderSuccessfullyCreatedMessage, inventoryOrder.Status, inventoryOrder.Id);
                Dialog.ShowToast(message);

                await Navigation.Close(this, new InventoryOrderCartResult { InventoryOrder = inventoryOrder });
            }
            else if (result.IsFailedDueToInternet)
            {
                Dialog.ShowNoInternetMessage();
            }
            else if (result.IsFailed)
            {
                await Dialog.AlertAsync(AppResource.SomethingWentWrong);
            }
        }

        private void ScanBarcode()
        {
            RunInBackground(async () =>
            {
                await _productSelector.SelectProductAsync(
                    async catalogItem => await AddProductAsync(catalogItem),
                    cartName: CartName);
            }, false, false);
        }

        private void Search()
        {
            RunInBackground(async () =>
            {
                await _productSelector.SelectProductAsync(
                    async catalogItem => await AddProductAsync(catalogItem),
                    cartName: CartName,
                    searchText: SearchText);
            }, false, false);
        }

        private void ToggleRemark()
        {
            // Hiding the field clears the remark, so text typed in a closed field is not sent with
            // the order.
            IsRemarkVisible = !IsRemarkVisible;

            if (!IsRemarkVisible) Remark = null;
        }

        /// <summary>
        /// Sends both current branches to the location page. A null selection, such as a cancelled
        /// page, leaves everything unchanged.
        /// </summary>
        public async Task GoToFromLocationPageAsync()
        {
            // ReSharper disable once ArrangeMethodOrOperatorBody
            if (!CanSelectFromBranch) return;

            await EnsureSingleNavigationAsync(async () =>
            {
                var parameter = new LocationsParameter
                {
                    Location = LocationOperations.FromLocation,
                    LocationType = LocationType.Branch,
                    Mode = InitialParameter.Mode,
                    ToLocation = ToBranch,
                    FromLocation = FromBranch
                };

                var selectedFromLocation = await Navigation.OpenSelectLocationPageAsync(parameter);

                RunInBackground(() =>
                {
                    if (selectedFromLocation is not null)
                    {
                        // The FromBranch setter already raises FromBranchName, so the raise below
                        // repeats it. The cart service is updated with the new id under the
                        // current CartName.
                        FromBranch = selectedFromLocation.Location;
                        _cartService.UpdateCartFromBranchId(FromBranch.Id, CartName);
                        RaisePropertyChanged(() => FromBranchName);
                    }
                }, false, false);
            });
        }

        /// <summary>
        /// Sends both current branches to the location page. A null selection returns before
        /// anything changes.
        /// </summary>
        public async Task GoToToLocationPageAsync()
        {
            // ReSharper disable once ArrangeMethodOrOperatorBody
            if (!CanSelectToBranch) return;

            await EnsureSingleNavigationAsync(async () =>
            {
                var parameter = new LocationsParameter
                {
                    Location = LocationOperations.ToLocation,
                    LocationType = LocationType.Branch,
                    Mode = InitialParameter.Mode,
                    ToLocation = ToBranch,
                    FromLocation = FromBranch
                };

                var selectedToLocation = await Navigation.OpenSelectLocationPageAsync(parameter);

                RunInBackground(() =>
                {
                    if (selectedToLocation is null)
                    {
                        return;
                    }

                    // Sets the to-branch first. The cart service then gets the chosen branch user
                    // as the customer and the new to-branch id.
                    ToBranch = selectedToLocation.Location;

                    var branchUser = selectedToLocation.BranchUser;
                    _cartService.UpdateCartCustomer(branchUser, CartName);

                    _cartService.UpdateCartToBranchId(ToBranch.Id, CartName);

                    // ReSharper disable once InvertIf
                    if (FromBranch is not null)
                    {
                        _cartService.UpdateCartFromBranchId(FromBranch.Id, CartName);
                    }

                    // Replaces any user that came from the parameter with the branch user that was
                    // picked, even when that user is null.
                    ToBranchUser = branchUser;

                    RaisePropertyChanged(() => ToBranchName);
                }, false, false);
            });
        }
    }
}
