using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.ViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Alvevo.Arclight.Base.Core.Services;
using DynamicData;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Resources;
using DynamicData.Binding;
using ReactiveUI;
using static Alvevo.Arclight.Base.Core.Resources.AppResource;
using static Alvevo.Arclight.Base.Core.ItemViewModels.FinishGoodItemViewModel;
using ProductModel = Alvevo.Arclight.Base.Core.Models.WordPress.WpProduct;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// Represents a view model for performing manufacturing operations. <br />
    /// ViewModel for the Stock Item Assembly (Manufacture) operation, <br />
    /// which creates new items by combining multiple Stock Items with Base Materials. <br />
    /// Manufacturing involves using raw materials to produce finished goods.<br />
    /// </summary>
    public class ManufactureViewModel : BaseInventoryCartViewModel<StockOperationCartParameter, FinishGoodItemViewModel>, IFinishGoodContainer
    {
        #region Field

        private const bool CanEditRawMaterial = true;
        private readonly IProductRepository _productRepository;
        private readonly IFetchService _fetchService;

        #endregion

        #region Standard Constructor

        /// <summary>
        /// Constructs an instance of ManufactureViewModel. <br />
        /// Initializes a new instance with the required dependencies: IProductIntegrityService, ITransactionManager,
        /// ICartService, and IOrderIntegrityService.
        /// </summary>
        /// <param name="productRepository">
        /// Repository for product-related data and operations. <br />
        /// </param>
        /// <param name="productIntegrity">
        /// Service responsible for ensuring product data integrity. <br />
        /// </param>
        /// <param name="transaction">
        /// Service that manages database transaction operations. <br />
        /// </param>
        /// <param name="cart">
        /// Service for managing cart contents stored in the local database. <br />
        /// </param>
        /// <param name="orderIntegrity">
        /// Service for managing order data integrity during model/DTO transformations.
        /// </param>
        /// <param name="fetchService">
        /// Service for fetching settings from the cloud (e.g., AcumaticaSync).<br />
        /// </param>
        public ManufactureViewModel(IProductRepository productRepository,
            IProductIntegrityService productIntegrity, ITransactionManager transaction,
            ICartService cart, IOrderIntegrityService orderIntegrity, IFetchService fetchService)
            : base(productIntegrity, transaction, cart, orderIntegrity)
        {
            _productRepository = productRepository;
            _fetchService = fetchService;
            // The last constructed instance is kept in a static, so other classes reach this
            // screen through CurrentManufactureViewModel; a newer instance replaces the older one.
            CurrentManufactureViewModel = this;

            // Perform the filtering and updating UI here.
            this.OnChanged(() => SearchText, FilterItemsBySearchText, false);
        }

        /// <summary>
        /// Provides the current instance of the associated <see cref="IFinishGoodContainer"/>.
        /// </summary>
        internal static IFinishGoodContainer CurrentManufactureViewModel { get; private set; }

        #endregion

        #region Constructor Properties

        /// <summary>
        /// Overrides the ToBranch property to keep the stock item assembly destination branch in the session service.
        /// </summary>
        public override WpBranch ToBranch
        {
            get => Session.StockItemAssemblyToBranch;
            set => Session.StockItemAssemblyToBranch = base.ToBranch = value;
        }

        #endregion

        #region UI Properties

        /// <summary>
        /// Backing field for <see cref="IsClickingEditFinishGoodButton"/>.
        /// </summary>
        private bool _isClickingEditFinishGoodButton;

        /// <summary>
        /// Gets a value indicating whether the Finish Good edit button was clicked.
        /// It determines whether the Finish Good popup is visible.
        /// </summary>
        public bool IsClickingEditFinishGoodButton
        {
            get => _isClickingEditFinishGoodButton;
            private set
            {
                if (_isClickingEditFinishGoodButton == value) return;
                _isClickingEditFinishGoodButton = value;
                // IsPopupVisible is derived from this flag, so it must be raised whenever the flag
                // changes.
                RaisePropertyChanged(nameof(IsPopupVisible));
                RaisePropertyChanged(nameof(IsClickingEditFinishGoodButton));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Select Document button is visible.
        /// </summary>
        public bool IsSelectDocumentButtonVisible => false;

        /// <summary>
        /// Gets a value indicating whether the Filter button is visible.
        /// It always returns false for <see cref="ManufactureViewModel"/>.
        /// </summary>
        public override bool IsFilterButtonVisible => false;

        /// <summary>
        /// Loading bar is not visible by default.
        /// </summary>
        private bool _isLoadingBarVisible;

        /// <summary>
        /// Gets a value indicating whether the Loading bar is visible.
        /// </summary>
        public bool IsLoadingBarVisible
        {
            get => _isLoadingBarVisible;
            private set
            {
                if (_isLoadingBarVisible == value) return;
                _isLoadingBarVisible = value;
                // ConfirmManufactureCommand builds a new Command on every read; raising it makes
                // bindings fetch it again after the busy state changes.
                RaisePropertyChanged(nameof(ConfirmManufactureCommand));
                RaisePropertyChanged(nameof(IsLoadingBarVisible));
            }
        }

        #endregion

        #region Command Properties

        /// <summary>
        /// Gets the command to confirm the manufacture.
        /// </summary>
        public Command ConfirmManufactureCommand => new(() => { ConfirmManufacture(); });

        #endregion

        public override bool CanConfirm
        {
            get
            {
                // Confirming needs at least one item and a destination branch held in the session.
                if (!HasItems) return false;
                return IsDestinationVisible;
            }
        }

        #region Command Properties

        /// <summary>
        /// Gets the command for toggling the remark visibility.
        /// </summary>
        public ICommand ToggleRemarkCommand => new Command(ToggleRemark);

        /// <summary>
        /// Gets the command for accessing the documents.
        /// </summary>
        public ICommand GoToDocumentsCommand => new Command(async () => await GoToDocumentsAsync());

        /// <summary>
        /// Command to open the location list page.
        /// </summary>
        public ICommand OpenDestinationCommand => new Command(async () => await SelectLocationAsync());

        /// <summary>
        /// Gets the name of the selected destination branch.
        /// If no destination is selected, it displays "Please Select" text.
        /// </summary>
        public string SelectedDestinationName
        {
            get
            {
                // With no destination this shows the "Please Select" text; with a destination
                // whose location has no name it shows an empty string instead.
                string result = PleaseSelect;
                if (SelectedDestination == null) return result;
                result = SelectedDestination?.Location?.Name ?? "";
                return result;
            }
        }

        /// <summary>
        /// A property that determines if the destination field is visible to the user.
        /// </summary>
        public bool IsDestinationVisible => SelectedDestination != null;

        /// <summary>
        /// Title is "Manufacture" by default.
        /// </summary>
        public override string Title => Manufacture;

        /// <summary>
        /// Read from the session on every access, so a branch picked on another page shows up on
        /// the next UI refresh.
        /// </summary>
        private DestinationResult SelectedDestination => GetDestinationFromRam(Session);

        /// <summary>
        /// Gets the name of the cart stored in the local database.
        /// </summary>
        protected override string CartName => "StockItemAssemblyCartName";

        /// <summary>
        /// Gets the command to open the catalog page for selecting a finish good.
        /// </summary>
        public Command OpenCatalogPageCommand => new(async () => await SelectFinishGoodAsync());

        /// <summary>
        /// Gets the command to clear the search text.
        /// </summary>
        public Command ClearSearchCommand => new(ClearSearch);

        /// <summary>
        /// Gets a value indicating whether the barcode button is visible.
        /// </summary>
        public bool IsBarcodeVisible => false;

        /// <summary>
        /// Gets a value indicating whether the clear search button is visible.
        /// </summary>
        public bool IsClearSearchButtonVisible => !string.IsNullOrEmpty((SearchText ?? "").Trim());

        #endregion

        #region Search Methods

        /// <summary>
        /// Filters the items by the search text and refreshes the UI.
        /// </summary>
        private void FilterItemsBySearchText()
        {
            UpdateUIBasedOnPropertiesChanged();
        }

        /// <summary>
        /// Gets the items matching the search text by SKU or name.
        /// </summary>
        public ObservableCollection<FinishGoodItemViewModel> FilteredItems
        {
            get
            {
                try
                {
                    var searchText = (SearchText ?? "").Trim();
                    // Empty or whitespace-only search returns the Items collection itself rather
                    // than a copy.
                    if (string.IsNullOrEmpty(searchText)) return Items;

                    // A new collection is built on every read, so edits to it do not reach Items.
                    return Items.Where(i => IsMatching(i, searchText)).ToObservableCollection();
                }
                catch (Exception ex)
                {
                    // On any failure the unfiltered list is shown, so the cart never appears empty
                    // because of a search.
                    HandleException(ex);
                    return Items;
                }
            }
        }

        private static bool IsMatching(FinishGoodItemViewModel item, string searchText)
        {
            var sku = (item.ProductSku ?? "").Trim();
            var name = (item.ProductName ?? "").Trim();
            var isSkuMatching = sku.Contains(searchText, StringComparison.OrdinalIgnoreCase);
            var isNameMatching = name.Contains(searchText, StringComparison.OrdinalIgnoreCase);
            // A hit in either field is enough; searching "ab" matches SKU "XAB-1" even if the name
            // has no "ab".
            return isSkuMatching | isNameMatching;
        }

        /// <summary>
        /// Clears the search text and refreshes the UI.
        /// </summary>
        private void ClearSearch()
        {
            RunInBackground(() =>
            {
                SearchText = string.Empty;
                RaisePropertyChanged(nameof(SearchText));
                UpdateUIBasedOnPropertiesChanged();
            });
        }

        #endregion

        #region Command Methods

        /// <summary>
        /// Opens the catalog page to select a finish good, then shows its popup.
        /// </summary>
        private async Task SelectFinishGoodAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                var param = new CatalogParameter(CatalogMode.SelectFinishGood) { CartName = CartName };
                // A cancelled selection returns here and leaves the current Items unchanged.
                if (!await Navigation.OpenProductSelectionPageAsync(param)) return;

                var finishGoodLineItem = InventoryCartService.GetFinishGoodCartLineItemFromCart(GetCartFromLocalDataBase());
                // Items is replaced by a one-element collection because this screen holds a single
                // finished good.
                Items = new ObservableCollection<FinishGoodItemViewModel> { ToInventoryOrderLineItemViewModel(finishGoodLineItem) };

                var finishGoodItem = Items[0];
                // Not awaited, so the navigation guard is released while the popup loads its raw
                // materials.
                _ = ShowFinishGoodPopupAsync(finishGoodItem, ConstantValues.IndexOfManufactureOverviewTab);
            });
        }

        /// <summary>
        /// Initializes the page by saving the customer into the cart and loading the cart items.
        /// </summary>
        public override async Task Initialize()
        {
            try
            {
                // The loading bar goes up before the local database reads and comes down before
                // the refresh, so the refresh sees its final state.
                ShowLoadingBar(true);
                SaveCustomerIntoCartLocalDatabase();
                LoadDataFromLocalDatabase();
                ShowLoadingBar(false);
                UpdateUIBasedOnPropertiesChanged();
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex, false);
            }
        }

        /// <summary>
        /// Saves the branch user of the relevant branch as the cart customer.
        /// </summary>
        private void SaveCustomerIntoCartLocalDatabase()
        {
            // IsUpdatingToLocation is always true here, so the destination branch is the one used.
            var branchId = IsUpdatingToLocation ? ToBranch?.Id : FromBranch?.Id;
            // Without a branch the cart customer is left as it was.
            if (!branchId.HasValue) return;

            Customer = _userRepository.GetBranchUser(CurrentSupplier, branchId.Value);
            _cart.UpdateCartCustomer(Customer, CartName, false, false, true);
        }

        /// <summary>
        /// Gets the destination branch stored in the session.
        /// </summary>
        /// <param name="session">The session service.</param>
        /// <returns>The destination result, or null if no destination branch is set.</returns>
        private static DestinationResult GetDestinationFromRam(ISessionService session)
        {
            var toBranch = session.StockItemAssemblyToBranch;
            // Null means no destination was chosen; this keeps IsDestinationVisible false and
            // blocks confirmation.
            if (toBranch == null) return null;

            return new DestinationResult { Location = toBranch };
        }

        /// <summary>
        /// Shows or hides the loading bar on the UI thread.
        /// </summary>
        /// <param name="value"><c>true</c> to show the loading bar; otherwise, <c>false</c>.</param>
        private void ShowLoadingBar(bool value)
        {
            RunInForeground(() =>
            {
                // The flag is set on the UI thread because it is bound to the view.
                IsLoadingBarVisible = value;
                UpdateUIBasedOnPropertiesChanged();
            }, false);
        }

        /// <summary>
        /// Toggles the visibility of the remark.
        /// </summary>
        private void ToggleRemark()
        {
            IsRemarkVisible = !IsRemarkVisible;
        }

        /// <summary>
        /// Navigates to the documents page.
        /// </summary>
        private async Task GoToDocumentsAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                await Navigation.Navigate<SelectDocumentViewModel>();
            });
        }

        /// <summary>
        /// Creates a new instance of the <see cref="LocationsParameter"/> class with the specified toBranch.<br />
        /// Sets up the necessary parameters for accessing and interacting with locations.<br />
        /// </summary>
        /// <param name="toBranch">The destination branch location.</param>
        /// <returns>A new instance of the <see cref="LocationsParameter"/> class.</returns>
        internal static LocationsParameter CreateLocationParameter(WpBranch toBranch)
        {
            // The destination branch is passed as both source and target, in stock-in mode.
            var location = LocationOperations.ToLocation;

            return new LocationsParameter
            {
                Location = location,
                LocationType = LocationType.Branch,
                Mode = InventoryMode.StockIn,
                ToLocation = toBranch,
                FromLocation = toBranch
            };
        }

        /// <summary>
        /// Raises property changed notifications for the properties bound to the UI.
        /// </summary>
        public override void UpdateUIBasedOnPropertiesChanged()
        {
            RaisePropertyChanged(nameof(CanConfirm));
            RaisePropertyChanged(nameof(FilteredItems));
            RaisePropertyChanged(nameof(IsClearSearchButtonVisible));
            RaisePropertyChanged(nameof(IsClickingEditFinishGoodButton));
            RaisePropertyChanged(nameof(IsLoadingBarVisible));
            RaisePropertyChanged(nameof(IsPopupVisible));
            RaisePropertyChanged(nameof(IsDestinationVisible));
            RaisePropertyChanged(nameof(SelectedDestinationName));
            RaisePropertyChanged(nameof(SelectedFinishGoodItem));
        }

        #endregion

        /// <summary>
        /// Provides the currently selected finish good item for the popup.<br />
        /// This property allows other classes to get information about the selected finish good item when the popup is open, <br />
        /// It exposes the selected finish good item to other classes for their respective operations, <br />
        /// such as adding raw materials, etc. <br />
        /// </summary>
        private IFinishGoodItemViewModel _selectedFinishGoodItem;

        /// <summary>
        /// Provides the currently selected finish good item for the popup.<br />
        /// This property allows other classes to get information about the selected finish good item when the popup is open, <br />
        /// It exposes the selected finish good item to other classes for their respective operations, <br />
        /// such as adding raw materials, etc. <br />
        /// </summary>
        public IFinishGoodItemViewModel SelectedFinishGoodItem
        {
            get => _selectedFinishGoodItem;
            private set
            {
                if (Equals(_selectedFinishGoodItem, value)) return;
                _selectedFinishGoodItem = value;
                RaisePropertyChanged(nameof(SelectedFinishGoodItem));
            }
        }

        #region Display Helper Properties

        /// <summary>
        /// The popup is visible exactly while the finish good edit flag is set.
        /// </summary>
        public override bool IsPopupVisible => IsClickingEditFinishGoodButton;

        public bool CanEditFinishGood => CanEditRawMaterial;

        /// <summary>
        /// Gets a value indicating whether the quantity of an item can be modified.
        /// </summary>
        public override bool CanModifyQuantity => true;

        /// <summary>
        /// Gets a value indicating whether the serial number field is visible to the user. <br />
        /// </summary>
        public override bool IsSerialNumberFieldVisible => false;

        /// <summary>
        /// Gets a value indicating whether the cart customer is updated.
        /// </summary>
        protected override bool IsUpdatingCartCustomer => true;

        /// <summary>
        /// Gets a value indicating whether the destination location is updated.
        /// </summary>
        protected override bool IsUpdatingToLocation => true;

        /// <summary>
        /// Handles the backward navigation within the app.
        /// </summary>
        /// <returns>A boolean value indicating whether the navigation is successful or not.</returns>
        public override bool OnBack() => Navigation.Close(this).Result;

        /// <summary>
        /// Converts the specified cart item into the finish good item view model.
        /// </summary>
        /// <param name="item">The cart item to convert.</param>
        /// <returns>The finish good item view model.</returns>
        protected override FinishGoodItemViewModel
            ToInventoryOrderLineItemViewModel(CartLineItem item)
        {
            var lineViewModel = new FinishGoodItemViewModel(item, this);
            AddRawMaterialsViaCartLineItem(item, lineViewModel,
                CanEditFinishGood);
            return lineViewModel;
        }

        #endregion

        #region Finish Good Popup

        /// <summary>
        /// Shows the popup for a finish-good item.
        /// Updates raw materials from the cart and refreshes UI.
        /// </summary>
        /// <param name="edited">The item to edit.</param>
        /// <param name="finishGoodTabIndex">Index of the finish-good tab to display.</param>
        /// <returns><c>true</c> if the item exists and popup is shown; <c>false</c> otherwise.</returns>
        public async Task<bool> ShowFinishGoodPopupAsync(
            IFinishGoodItemViewModel edited, int finishGoodTabIndex)
        {
            // A null item returns false without touching the popup state.
            if (edited == null) return false;
            // The tab is chosen before the popup becomes visible, so it opens on the requested
            // tab.
            edited.TabHeaderSelectedIndex = finishGoodTabIndex;
            IsClickingEditFinishGoodButton = true;
            SelectedFinishGoodItem = edited;

            // Get the cart from local database.
            var cart = GetCartFromLocalDataBase();
            var finishGoodLineItem = InventoryCartService.GetFinishGoodCartLineItemFromCart(cart);

            // Without a finish good line in the cart the popup still opens, keeping the raw
            // materials the item already had.
            if (finishGoodLineItem != null)
            {
                // Get the raw material product IDs from the finish-good line item.
                var productIds = GetRawMaterialProductIds(finishGoodLineItem.RawMaterials);

                // Fetch and cache the products by their IDs, if not already cached.
                await FetchAndCacheProductsByIdsAsync(productIds);

                // Add the raw materials to the finish-good line item.
                AddRawMaterialsViaCartLineItem(finishGoodLineItem, SelectedFinishGoodItem, canEditRawMaterial: true);

                // Finally, synchronize the raw materials with the bill of materials, then display the default raw material popup.
                await SelectedFinishGoodItem.UpdateRawMaterialsViaBillOfMaterialsAsync();
                SelectedFinishGoodItem.ShowDefaultRawMaterialPopup(true);
            }

            UpdateUIBasedOnPropertiesChanged();
            return true;
        }

        /// <summary>
        /// Fetches and caches the products with the given IDs.
        /// </summary>
        /// <param name="productIds">The product IDs to fetch.</param>
        /// <returns><c>true</c> if the products were fetched; otherwise, <c>false</c>.</returns>
        private async Task<bool> FetchAndCacheProductsByIdsAsync(List<int> productIds)
        {
            try
            {
                // An empty list skips the fetch; fetch failures are only logged, so the popup
                // still opens with whatever is cached.
                if (!productIds.Any()) return false;

                await _productRepository.FetchAndCacheProductsAsync(CurrentSupplier, productIds);
                return true;
            }
            catch (Exception ex)
            {
                PrintingService.PrintDebugInfo(ex);
                return false;
            }
        }

        /// <summary>
        /// Gets the product IDs from the raw materials in the cart line item.
        /// </summary>
        /// <param name="rawMaterials">The list of raw materials in the cart line item. <br />
        /// This could be empty if no raw materials are selected or defined on the local database.
        /// </param>
        /// <returns>The product IDs of the raw materials.</returns>
        private static List<int> GetRawMaterialProductIds(List<RawMaterialCartLineItem> rawMaterials)
        {
            // A null list is treated as empty.
            rawMaterials ??= [];

            return rawMaterials.Select(i => i.ProductId).ToList();
        }

        /// <summary>
        /// Closes the popup for a finish good item and updates the UI.
        /// </summary>
        /// <returns><c>true</c> if updating UI succeds; <c>false</c> otherwise.</returns>
        public bool ClosePopup()
        {
            IsClickingEditFinishGoodButton = false;
            UpdateUIBasedOnPropertiesChanged();
            return true;
        }

        /// <summary>
        /// Opens the raw material catalog page to select a raw material.<br />
        /// </summary>
        /// <param name="caller">The finish good item that initiated the selection.</param>
        /// <returns>Returns the selected RawMaterialItemViewModel or null if the operation was canceled.</returns>
        public async Task<RawMaterialItemViewModel> SelectRawMaterialAsync(IFinishGoodItemViewModel caller)
        {
            var param = new RawMaterialCatalogParameter(caller);

            // The navigation result is ignored; the selected item stays null when the user
            // cancels.
            await Navigation.OpenProductSelectionPageAsync(param);

            return param.SelectedRawMaterialItem;
        }

        /// <summary>
        /// Saves the updated cart to the local database.
        /// </summary>
        /// <param name="updated">The updated cart.</param>
        /// <returns><c>true</c> if the cart is saved successfully; otherwise, <c>false</c>.</returns>
        public bool SaveCartToLocalDataBase(Cart updated)
        {
            return _cart.SaveCartIntoLocalDatabase(updated, true);
        }

        /// <summary>
        /// Retrieves the current cart from the local database.
        /// </summary>
        /// <returns>The current cart.</returns>
        public Cart GetCartFromLocalDataBase()
        {
            return _cart.GetCartFromLocalDatabase(CartName);
        }

        #endregion

        #region Confirm Manufacture Methods

        /// <summary>
        /// Confirms the manufacturing process.
        /// </summary>
        /// <returns><c>true</c> if confirmation proceeds; otherwise, <c>false</c>.</returns>
        private bool ConfirmManufacture()
        {
            // The loading bar doubles as a busy flag, so repeated taps during a confirmation are
            // ignored.
            if (IsLoadingBarVisible) return false;

            if (!CanConfirm)
            {
                // Refreshes the bindings so the UI shows why confirmation is not allowed.
                UpdateUIBasedOnPropertiesChanged();
                return false;
            }

            // Returns true once the work is scheduled, not when it finishes.
            RunInBackground(async () =>
            {
                // Use popup if open; otherwise prefer the static finish-good item.
                var finishGoodItem = SelectedFinishGoodItem
                                     ?? FinishGoodItemViewModel.CurrentFinishGoodItem;

                // Check for any errors or missing raw materials.
                if (finishGoodItem.IsError)
                {
                    // Checks run from most specific to least: a custom message, then no raw
                    // materials, then raw material errors. An error matching none of these stops
                    // silently.
                    if (!string.IsNullOrEmpty(finishGoodItem.FinishGoodErrorMessage))
                    {
                        await Dialog.AlertAsync(finishGoodItem.FinishGoodErrorMessage, Error);
                        return;
                    }

                    if (finishGoodItem.IsEmptyRawMaterials)
                    {
                        await Dialog.AlertAsync(ErrorEmptyRawMaterials, Error);
                        return;
                    }

                    //If it is a raw material error, belongs to below.
                    if (finishGoodItem.IsRawMaterialError)
                    {
                        await Dialog.AlertAsync(ErrorOnRawMaterials, Error);
                    }

                    return;
                }

                // Now prompt the confirmation dialog.
                if (!await Dialog.ConfirmStockItemAssemblyAsync()) return;
                // The loading bar is hidden after the order page returns, whatever its result.
                ShowLoadingBar(true);
                try
                {
                    await OpenConfirmationPageAsync();
                }
                finally
                {
                    ShowLoadingBar(false);
                }
            });

            return true;
        }

        /// <summary>
        /// Asynchronously opens the confirmation page.
        /// </summary>
        /// <returns>Returns true if the confirmation page was successfully opened, otherwise false.</returns>
        private async Task<bool> OpenConfirmationPageAsync()
        {
            // Connectivity is probed by fetching cloud settings; a null result stops here without
            // a message, and only an exception shows the no-internet message.
            if (!await TryToConnectInternetAsync()) return false;

            var order = _cart.GetCartAsB2bOrder(CartName);
            // Relies on a destination being set, which CanConfirm required before this work was
            // scheduled.
            var selectedDestination = SelectedDestination.Location;

            // The order gets the supplier and destination before the review page sees it.
            _orderIntegrity.UpdateStockItemAssemblyOrder(CurrentSupplier, order, selectedDestination);

            var param = new OrderParameter(order, isInventoryRelatedOrder: true)
            {
                Mode = Mode.Confirmation
            };

            var result = await Navigation.OpenInventoryOrderDetailPageAsync(param);

            return result;
        }

        private async Task<bool> TryToConnectInternetAsync()
        {
            try
            {
                return await _fetchService.GetCloudSettings(CurrentSupplier) != null;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                Dialog.ShowNoInternetMessage();
                return false;
            }
        }

        /// <summary>
        /// Handles the result of a transaction operation.
        /// </summary>
        /// <param name="result">The result of the transaction operation.</param>
        /// <param name="shouldPromptSuccessful">
        /// <c>true</c> if a prompt should be shown for a successful transaction; otherwise <c>false</c>.
        /// </param>
        /// <returns><c>true</c> if the transaction result is handled successfully; otherwise, <c>false</c>.</returns>
        public override Task<bool> HandleTransactionResultAsync(TransactionResult<WpOrder> result,
            bool shouldPromptSuccessful)
        {
            // Local stock is updated before the base handling runs; a failure there is handled
            // inside and does not stop the base handling.
            if (result.IsSuccessful)
            {
                var order = result.Value;

                // After a successful transaction, update the product stock quantities in the local database.
                UpdateProductInventoryInLocalDatabase(order);
            }

            return base.HandleTransactionResultAsync(result, shouldPromptSuccessful);
        }

        /// <summary>
        /// Updates the product inventory in the local database based on the given order.
        /// </summary>
        /// <param name="order">The order containing the product information.</param>
        /// <returns><c>true</c> if the product inventory in the local database is updated, otherwise <c>false</c>.</returns>
        private bool UpdateProductInventoryInLocalDatabase(WpOrder order)
        {
            try
            {
                _productRepository.UpdateProductInventoryInLocalDatabase(CurrentSupplier, order);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Retrieves the deleted item from cart service.
        /// </summary>
        /// <param name="item">The cart item to retrieve from the cart service.</param>
        /// <returns>The retrieved item or null if the item is not found.</returns>
        protected override CartLineItem GetCartDeletedItem(FinishGoodItemViewModel item)
        {
            // A missing line ID becomes an empty string for the lookup.
            var cartLineItemId = item.CartLineItemId ?? "";
            return _cart.GetCartItemById(cartLineItemId, CartName);
        }

        /// <summary>
        /// Loads data from the local database.
        /// </summary>
        protected override void LoadDataFromLocalDatabase()
        {
            // Get the cart from local database.
            var cart = _cart.GetCartFromLocalDatabase(CartName);

            var items = cart.Items ?? [];

            // Only the first cart item is kept, and only in memory; the trimmed cart is not saved
            // here.
            if (items.Count > 1)
            {
                // The item is always the first element in the array.
                var item = items[0];
                cart.Items = [item];
            }

            // Get the finish good line item from the cart
            var finishGoodLineItem = InventoryCartService.GetFinishGoodCartLineItemFromCart(cart);
            // With no finish good line the screen shows an empty list.
            List<CartLineItem> lineItems = finishGoodLineItem != null ? [finishGoodLineItem] : [];

            Items = lineItems.Select(ToInventoryOrderLineItemViewModel).ToObservableCollection();
        }

        #region Implement IFinishGoodCatalog

        /// <summary>
        ///     Removes a cart item from the local database.
        /// </summary>
        /// <param name="item">The item to be removed.</param>
        /// <returns>
        ///     True if the item is successfully removed;
        ///     otherwise, false.
        /// </returns>
        protected override bool RemoveCartItemFromLocalDatabase(FinishGoodItemViewModel item)
        {
            // Clear all cart items. 
            _cart.ClearCartItems(CartName, true);

            // The whole cart is cleared whatever item is passed, because the cart holds a single
            // finished good.
            UpdateUIBasedOnPropertiesChanged();

            return true;
        }

        /// <summary>
        /// Pass the raw material list and display it in the current page.
        /// </summary>
        /// <param name="rawMaterialLocationList">The raw material location list.</param>
        /// <returns>Returns true if the raw material list is displayed in the current page; otherwise, false.</returns>
        public bool DisplayRawMaterialListInCurrentPage(ObservableCollection<LocationBatchItemViewModel> rawMaterialLocationList)
        {
            // The selected item and the static item receive the same list so both views stay in
            // step.
            var currentFinishGoodItem = CurrentFinishGoodItem;
            var locationsView = PopupType.LocationsView;

            SelectedFinishGoodItem.RawMaterialPopupType = locationsView;
            currentFinishGoodItem.RawMaterialPopupType = locationsView;
            SelectedFinishGoodItem.RawMaterialLocationList = rawMaterialLocationList;
            currentFinishGoodItem.RawMaterialLocationList = rawMaterialLocationList;

            SelectedFinishGoodItem.UpdateUi();

            return currentFinishGoodItem.UpdateUi();
        }

        /// <summary>
        /// Displays the batch list in the current page and updates the UI.
        /// </summary>
        /// <param name="rawMaterialBatchList">The list of raw material batches to display.</param>
        /// <returns>Returns true if the batch list is successfully displayed; otherwise, false.</returns>
        public bool DisplayBatchListInCurrentPage(ObservableCollection<LocationBatchItemViewModel> 
            rawMaterialBatchList)
        {
            var currentFinishGoodItem = CurrentFinishGoodItem;
            var batchView = PopupType.BatchView;

            SelectedFinishGoodItem.RawMaterialPopupType = batchView;
            currentFinishGoodItem.RawMaterialPopupType = batchView;
            SelectedFinishGoodItem.RawMaterialBatchList = rawMaterialBatchList;
            currentFinishGoodItem.RawMaterialBatchList = rawMaterialBatchList;
            // The batch tab is selected only on the static item.
            currentFinishGoodItem.SelectedRawMaterialPopupTabHeaderIndex = ConstantValues.IndexOfSelectBatch;
            SelectedFinishGoodItem.UpdateUi();

            return currentFinishGoodItem.UpdateUi();
        }

        /// <summary>
        /// Saves the selected raw material location and batch on the current page.
        /// </summary>
        /// <param name="selectedRawMaterialLocation">The selected raw material location.</param>
        /// <param name="selectedRawMaterialBatch">The selected raw material batch.</param>
        /// <returns>
        /// A boolean value indicating the success of the save operation. <br />
        /// <c>true</c> if the location and batch are successfully saved and the page is updated; <br />
        /// otherwise, <c>false</c>.
        /// </returns>
        public bool SaveRawMaterialLocationAndBatchOnCurrentPage(
            IRawMaterialMeta selectedRawMaterialLocation, IRawMaterialMeta selectedRawMaterialBatch)
        {
            var currentFinishGoodItem = CurrentFinishGoodItem;
            var selectedRawMaterialItem = currentFinishGoodItem.EditedRawMaterial;

            // With no edited raw material nothing is saved, but both popups are still closed.
            if (selectedRawMaterialItem != null)
            {
                selectedRawMaterialItem.Location = selectedRawMaterialLocation;
                selectedRawMaterialItem.LocationBatch = selectedRawMaterialBatch;
                selectedRawMaterialItem.SaveMeta();
            }

            currentFinishGoodItem.CloseRawMaterialMetaPopup();
            SelectedFinishGoodItem.CloseRawMaterialMetaPopup();
            SelectedFinishGoodItem.UpdateUi();

            return currentFinishGoodItem.UpdateUi();
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Gets the inventory branch ID from the destination branch.
        /// </summary>
        protected override int GetInventoryBranchId() => ToBranch?.Id ?? 0;

        /// <summary>
        /// Stock quantities are not validated for manufacturing.
        /// </summary>
        protected override void ValidateStockQuantities() { }

        #endregion

        private static bool AddRawMaterialsViaCartLineItem(CartLineItem sourceLineItem, IFinishGoodItemViewModel updated, bool canEditRawMaterial)
        {
            // Null raw materials become an empty list, and existing items are cleared even when
            // none are created, so stale raw materials are removed.
            var result = RawMaterialItemViewModel.CreateRawMaterialItemModels
                    (sourceLineItem.RawMaterials ?? new List<RawMaterialCartLineItem>(), updated, canEditRawMaterial);

            updated.RawMaterialItems.Clear();

            if (result.Count > 0)
            {
                updated.RawMaterialItems.AddRange(result);
            }

            return true;
        }

        /// <summary>
        /// Clear cart by asking users for confirmation and remove all cart items.
        /// </summary>
        protected override void EmptyCart()
        {
            RunInBackground(async () =>
            {
                // Cancelling leaves the cart untouched.
                if (!await Dialog.ConfirmAsync(ClearCartConfirmationMessage, ClearCart)) return;

                // The menu is hidden before the cart is cleared.
                IsMenuVisible = false;
                ClearCartItems();
            });
        }
    }
}
