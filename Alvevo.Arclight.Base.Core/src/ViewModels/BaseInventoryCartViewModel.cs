/*
 * Base view model for inventory cart screens that mirrors a named cart held by the cart service as
 * an observable list of line items. It tracks the source and destination branches, deletes items,
 * picks locations and handles the result of committing the cart as an order. Derived classes
 * supply the cart name, loading, stock validation, UI refresh and the branch used for stock
 * figures through abstract members, and the base calls them after each change. The location-name
 * getters have side effects: on first read they may look up a default branch and write its id into
 * the stored cart.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using MvvmCross;
using Alvevo.Arclight.Base.Core.ViewModels.Results;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// TParameter carries the inventory mode that decides stock-in versus stock-out behaviour, and
    /// TLineItem is the row type shown in Items.
    /// </summary>
    public abstract class BaseInventoryCartViewModel<TParameter, TLineItem> : BaseViewModel<TParameter, bool>
        where TParameter : StockOperationCartParameter
        where TLineItem : InventoryOrderLineItemViewModel
    {
        protected readonly IProductIntegrityService _productIntegrity;
        protected readonly ITransactionManager _transaction;
        protected readonly ICartService _cart;
        protected readonly IOrderIntegrityService _orderIntegrity;
        /// <summary>
        /// Both repositories are resolved from the MvvmCross container in the constructor rather
        /// than injected, so they must be registered before any derived view model is built.
        /// </summary>
        protected readonly IUserRepository _userRepository;
        protected readonly IBranchRepository _branchRepository;
        bool isEmptySearchSvgVisible;
        public virtual bool IsEmptySearchSvgVisible
        {
            get => isEmptySearchSvgVisible;
            set
            {
                if (isEmptySearchSvgVisible == value) return;
                isEmptySearchSvgVisible = value;
                RaisePropertyChanged(() => IsEmptySearchSvgVisible);
            }
        }
        bool isShowingFilteredItems;
        public virtual bool IsShowingFilteredItems
        {
            get => isShowingFilteredItems;
            set
            {
                if (isShowingFilteredItems == value) return;
                isShowingFilteredItems = value;
                RaisePropertyChanged(() => IsShowingFilteredItems);
            }
        }
        bool isRemarkVisible;
        public virtual bool IsRemarkVisible
        {
            get => isRemarkVisible;
            set
            {
                if (isRemarkVisible == value) return;
                isRemarkVisible = value;
                RaisePropertyChanged(() => IsRemarkVisible);
            }
        }
        ObservableCollection<TLineItem> items = new ObservableCollection<TLineItem>();
        public ObservableCollection<TLineItem> Items
        {
            get => items;
            protected set
            {
                // The comparison is by reference, so assigning the same collection instance raises
                // nothing. HasItems is raised here because it derives from Items, but in-place
                // Add, Remove or Clear do not raise it.
                if (Equals(Items, value)) return;
                items = value;
                RaisePropertyChanged(() => HasItems);
                RaisePropertyChanged(() => Items);
            }
        }

        public virtual bool HasItems => Items.Any();
        WpBranch toBranch;
        public virtual WpBranch ToBranch
        {
            get => toBranch;
            set
            {
                // Raising ToLocationName lets bound views re-read the name, and that getter may
                // itself assign ToBranch again.
                if (Equals(toBranch, value)) return;
                toBranch = value;
                RaisePropertyChanged(() => ToLocationName);
                RaisePropertyChanged(() => ToBranch);
            }
        }

        /// <summary>
        /// A new Command is built on every read of the property, so each binding gets its own
        /// instance.
        /// </summary>
        public ICommand DeleteItemCommand => new Command<TLineItem>(async item =>
        {
            await DeleteItemAsync(item);
        });
        string searchText;
        public string SearchText
        {
            get => searchText;
            set
            {
                // Ordinal comparison, so a change in letter case counts as a change, and two nulls
                // count as equal.
                if (string.Equals(searchText, value, StringComparison.Ordinal)) return;
                searchText = value;
                RaisePropertyChanged(() => SearchText);
            }
        }
        bool shouldListenToLocalExternalBarcodeEvent;
        public bool ShouldListenToLocalExternalBarcodeEvent
        {
            get => shouldListenToLocalExternalBarcodeEvent;
            set
            {
                if (shouldListenToLocalExternalBarcodeEvent == value) return;
                shouldListenToLocalExternalBarcodeEvent = value;
                RaisePropertyChanged(() => ShouldListenToLocalExternalBarcodeEvent);
            }
        }
        WpBranch _fromBranch;
        public WpBranch FromBranch
        {
            get => _fromBranch;
            set
            {
                // Every real change, including the default assigned by FromLocationName, refreshes
                // per-item stock figures and then revalidates, because available stock depends on
                // the source branch.
                if (Equals(_fromBranch, value)) return;
                _fromBranch = value;
                RaisePropertyChanged(() => FromLocationName);
                RaisePropertyChanged(() => FromBranch);
                UpdateItemsStockQuantity();
                ValidateStockQuantities();
            }
        }
        /// <summary>
        /// Stock-in modes make ToLocationName fill in a default destination and make
        /// SelectLocationAsync ask for a destination.
        /// </summary>
        public virtual bool IsStockInOperation => InitialParameter.Mode == InventoryMode.StockIn ||
            InitialParameter.Mode == InventoryMode.VanStockIn;
        LocationType locationType;
        protected LocationType LocationType
        {
            get => locationType;
            set
            {
                if (locationType == value) return;
                locationType = value;
                RaisePropertyChanged(() => LocationType);
            }
        }

        public string ToLocationName
        {
            get
            {
                // For stock-in with no destination yet, the branch matching the current supplier
                // and user becomes the default and is saved to the cart. If the lookup returns
                // null, id 0 is written and the lookup repeats on every later read.
                if (IsStockInOperation)
                {
                    if (ToBranch == null)
                    {
                        ToBranch = _branchRepository.GetBranchBasedOnUserAndAgentCode(CurrentSupplier, Session.CurrentUser);
                        _cart.UpdateCartToBranchId(ToBranch?.Id ?? 0, CartName);
                    }
                }
                if (ToBranch != null)
                    return ToBranch.Name;

                return AppResource.PleaseSelect;
            }
        }
        public string FromLocationName
        {
            get
            {
                // Same default for the source branch in stock-out modes. Because this assigns
                // FromBranch, reading the name can also trigger stock updates and validation.
                if (IsStockOutOperation)
                {
                    if (FromBranch == null)
                    {
                        FromBranch = _branchRepository.GetBranchBasedOnUserAndAgentCode(CurrentSupplier, Session.CurrentUser);
                        _cart.UpdateCartFromBranchId(FromBranch?.Id ?? 0, CartName);
                    }
                }

                if (FromBranch != null)
                    return FromBranch.Name;

                return AppResource.PleaseSelect;
            }
        }

        bool isStockIssueReceiveOperation;
        public bool IsStockIssueReceiveOperation
        {
            get => isStockIssueReceiveOperation;
            set
            {
                if (isStockIssueReceiveOperation == value)
                    return;

                isStockIssueReceiveOperation = value;
                RaisePropertyChanged(() => IsStockIssueReceiveOperation);
            }
        }

        WpUser customer;
        public WpUser Customer
        {
            get => customer;
            set
            {
                if (Equals(customer, value)) return;
                customer = value;
                RaisePropertyChanged(() => Customer);
            }
        }

        /// <summary>
        /// VanStockOut and DeliveryStockOut count as stock-out too. DeliveryStockOut also closes
        /// the page after a successful commit.
        /// </summary>
        public virtual bool IsStockOutOperation => InitialParameter.Mode == InventoryMode.StockOut ||
            InitialParameter.Mode == InventoryMode.VanStockOut ||
            InitialParameter.Mode == InventoryMode.DeliveryStockOut;

        /// <summary>
        /// Built anew on each read, and it just runs the derived EmptyCart.
        /// </summary>
        public ICommand EmptyCartCommand => new Command(EmptyCart);

        public abstract bool CanModifyQuantity { get; }
        public abstract bool IsFilterButtonVisible { get; }
        public abstract bool CanConfirm { get; }
        public abstract bool IsSerialNumberFieldVisible { get; }
        
        /// <summary>
        /// Decides whether a picked location is written to ToBranch or to FromBranch in
        /// SelectLocationAsync.
        /// </summary>
        protected abstract bool IsUpdatingToLocation { get; }
        /// <summary>
        /// Key passed to every cart-service call, so each derived cart keeps its own stored items.
        /// </summary>
        protected abstract string CartName { get; }
        /// <summary>
        /// When true, picking a location also replaces the cart customer with the user tied to that
        /// branch.
        /// </summary>
        protected abstract bool IsUpdatingCartCustomer { get; }

        protected abstract void EmptyCart();
        protected abstract void LoadDataFromLocalDatabase();
        /// <summary>
        /// Branch whose stock is used to build each line item's stock figures.
        /// </summary>
        protected abstract int GetInventoryBranchId();
        protected abstract void ValidateStockQuantities();
        public abstract void UpdateUIBasedOnPropertiesChanged();
        protected BaseInventoryCartViewModel (
            IProductIntegrityService integrity,
            ITransactionManager transaction,
            ICartService cart,
            IOrderIntegrityService orderIntegrity)
        {
            _productIntegrity = integrity;
            _transaction = transaction;
            _cart = cart;
            _orderIntegrity = orderIntegrity;
            _userRepository = Mvx.IoCProvider.Resolve<IUserRepository>();
            _branchRepository = Mvx.IoCProvider.Resolve<IBranchRepository>();
        }

        /// <summary>
        /// Quantities come from the product integrity service for the derived class's branch,
        /// honouring the cloud setting for sharing inventory across branches. The backorder,
        /// manage-stock and in-stock flags come from the variation when one was resolved, otherwise
        /// from the product itself, so a simple product with no variation uses the product's flags.
        /// </summary>
        protected StockQuantityItemViewModel GetStockQuantityItemViewModel(WpVariation itemVariation, WpProduct product)
        {
            int branchId = GetInventoryBranchId();
           
            var stockQuantityModel = _productIntegrity.GetSellableAndPhysicalStockQuantityBasedOnBranchId(itemVariation, branchId, Settings.CloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering);

            bool allowBackOrder = itemVariation == null ? product.BackordersAllowed : itemVariation.BackordersAllowed;
            bool manageStock = itemVariation == null ? product.ManageStock : itemVariation.ManageStock;
            bool inStock = itemVariation == null ? product.InStock : itemVariation.InStock;

            return new StockQuantityItemViewModel(stockQuantityModel, allowBackOrder, manageStock, inStock, false, Session, Settings);
        }
        /// <summary>
        /// Builds the line-item row from a stored cart line, resolving the chosen variation from
        /// the stored attribute name and option.
        /// </summary>
        protected virtual TLineItem ToInventoryOrderLineItemViewModel(CartLineItem item)
        {
            var product = item.Product;
            var itemVariation = _productIntegrity.GetSelectedVariation(product, item.ProductAttributeOptionName, item.ProductSelectedAttributeOption);

            StockQuantityItemViewModel stockQuantityViewModel = GetStockQuantityItemViewModel(itemVariation, product);

            var inventoryOrderLineItemViewModel = new InventoryOrderLineItemViewModel
            {
                ProductId = item.ProductId,
                TemporaryItemId = item.Id.ToString(),
                ImageUrl = item.ImageUrl,
                ProductName = item.ProductDisplayName,
                ProductSku = item.ProductSku,
                Quantity = item.Quantity,
                SelectedVariation = itemVariation,
                SelectedAttributeName = item.ProductAttributeOptionName,
                SelectedAttributeOption = item.ProductSelectedAttributeOption,
                Product = product,
                ProductUnitBasePrice = item.ProductUnitPrice,
                CanModifyQuantity = CanModifyQuantity,
                Barcode = item.Barcode,
                VariationShelf = item.VariationShelf,
                SerialNumbers = item.SerialNumbers.ToObservableCollection(),
                Batches = item.Batches.ToObservableCollection(),
                CanAddSerialNumber = IsSerialNumberFieldVisible,
                StockQuantityViewModel = stockQuantityViewModel,
                Remarks = item.Remark ?? "",
            };
            // Any quantity edit on this row revalidates the whole cart, not just this row.
            OnChanged(inventoryOrderLineItemViewModel, () => inventoryOrderLineItemViewModel.Quantity, () =>
           {
               ValidateStockQuantities();
           });

            // The cast through object only succeeds when TLineItem is exactly
            // InventoryOrderLineItemViewModel; a derived class using a subclass must override this
            // method, or the cast throws InvalidCastException.
            return (TLineItem)(object)inventoryOrderLineItemViewModel;
        }
        /// <summary>
        /// Deletes the stored line and refreshes the UI; it returns true whenever no exception is
        /// thrown.
        /// </summary>
        protected virtual bool RemoveCartItemFromLocalDatabase(TLineItem item)
        {
            var deletedItem = GetCartDeletedItem(item);
            _cart.RemoveFromCart(deletedItem, CartName);
            UpdateUIBasedOnPropertiesChanged();
            return true;

        }

        protected virtual CartLineItem GetCartDeletedItem(TLineItem item)
        {
            return _cart.GetCartItemById(item.TemporaryItemId, CartName);
        }

        public virtual async Task<bool> HandleTransactionResultAsync(TransactionResult<WpOrder> result, bool shouldPromptSuccessful)
        {
            // The single & evaluates both operands. A successful result with
            // shouldPromptSuccessful false skips the success path and reaches only the failure
            // checks below. The method returns true in every branch.
            if (result.IsSuccessful & shouldPromptSuccessful)
            {
                var inventoryOrder = result.Value;
                await ClearCartAndOpenSuccessPageAsync(inventoryOrder);

                // For delivery stock-out, the page closes with true only after the success page
                // call has completed.
                if (InitialParameter.Mode == InventoryMode.DeliveryStockOut)
                {
                    await Navigation.Close(this, true);
                }
            }
            else if (result.IsFailedDueToInternet)
            {
                IUserDialogsExtensionMethods.ShowNoInternetMessage(Dialog);
            }
            else if (result.IsFailed)
            {
                // This assumes a failed result carries an exception; its message is shown under
                // the generic error text.
                await Dialog.AlertAsync(AppResource.SomethingWentWrong + "\n" + result.Exception.Message);
            }
            return true;
        }
        protected async Task<bool> ClearCartAndOpenSuccessPageAsync(WpOrder committedInventoryOrder)
        {
            // The stored cart is reset before the reload so LoadDataFromLocalDatabase sees an
            // empty cart. The success page then gets the committed order and the current mode.
            _cart.ResetCart(CartName);
            LoadDataFromLocalDatabase();
            UpdateUIBasedOnPropertiesChanged();

            StockOperationCartParameter parameterToCart = new StockOperationCartParameter(committedInventoryOrder, InitialParameter.Mode);
            return await Navigation.OpenStockOperationSuccessPageAsync(parameterToCart);
        }
        protected async Task DeleteItemAsync(TLineItem item)
        {
            try
            {
                // A declined confirmation leaves both the list and the stored cart unchanged.
                if (!await Dialog.ConfirmAsync(string.Format(AppResource.DeleteItemConfirmationMessage, item.ProductName),
                   AppResource.DeleteItem))
                {
                    return;
                }

                // The row leaves the visible list before the stored line is deleted, so if the
                // storage call throws, the row stays hidden while its stored line remains. The
                // error goes to HandleExceptionAsync.
                Items.Remove(item);
                RemoveCartItemFromLocalDatabase(item);
            }
            catch (Exception e)
            {
                await HandleExceptionAsync(e);
            }
        }

        protected async Task SelectLocationAsync()
        {
            // Wrapping the navigation prevents a second location page from opening while one is
            // already open.
            await EnsureSingleNavigationAsync(async () =>
            {
                // External barcode scans are ignored while the location page is open and are
                // accepted again once it returns.
                ShouldListenToLocalExternalBarcodeEvent = false;
                var parameter = new LocationsParameter
                {
                    FromLocation = FromBranch,
                    ToLocation = ToBranch,
                    Location = IsStockInOperation ? LocationOperations.ToLocation : LocationOperations.FromLocation,
                    LocationType = LocationType,
                    Mode = InitialParameter.Mode
                };
                var result = await Navigation.OpenSelectLocationPageAsync(parameter);
                var selectedToLocation = result;
                ShouldListenToLocalExternalBarcodeEvent = true;

                RunInBackground(() =>
                {
                    // A null result means no location was picked, and the cart stays as it was.
                    if (selectedToLocation == null)
                    {
                        return;
                    }
                    if (IsUpdatingToLocation)
                    {
                        ToBranch = selectedToLocation.Location;
                        // The setter already raises ToLocationName on change; this raises it again
                        // even when the same branch was re-picked.
                        RaisePropertyChanged(() => ToLocationName);
                        _cart.UpdateCartToBranchId(ToBranch.Id, CartName);

                    }
                    else
                    {
                        // Assigning FromBranch also runs the stock update and validation from its
                        // setter, and they run once more below.
                        FromBranch = selectedToLocation.Location;
                        RaisePropertyChanged(() => FromLocationName);
                        _cart.UpdateCartFromBranchId(FromBranch.Id, CartName);
                    }

                    if (IsUpdatingCartCustomer)
                    {
                        // The customer is looked up as the user linked to the picked branch for
                        // the current supplier and is saved to the cart.
                        Customer = _userRepository.GetBranchUser(CurrentSupplier, selectedToLocation.Location.Id);
                        _cart.UpdateCartCustomer(Customer, CartName);
                    }
                    UpdateItemsStockQuantity();
                    ValidateStockQuantities();
                    UpdateUIBasedOnPropertiesChanged();
                });
            });
        }
        /// <summary>
        /// Empty hook run whenever the source branch changes or a location is picked; derived
        /// classes override it to refresh each item's stock figures.
        /// </summary>
        protected virtual void UpdateItemsStockQuantity()
        {
        }
        /// <summary>
        /// Clears both the visible rows and the stored lines of this cart, then refreshes the UI.
        /// Unlike replacing Items, this does not raise HasItems.
        /// </summary>
        protected void ClearCartItems()
        {
            Items.Clear();
            _cart.ClearCartItems(CartName);
            UpdateUIBasedOnPropertiesChanged();
        }
    }
}
