/*
 * Lets the user pick a single product and hands the choice back to the caller or puts it in a
 * named cart, depending on the catalog mode. ConvertToItemViewModels builds one item per product
 * or category and hides out-of-stock products when the settings require it. SelectProduct fills
 * SelectedItem, selects the first variation if none is selected and opens the popup.
 * ConfirmItemDetailsAsync then checks the mode: in Selection mode it broadcasts the item, and in
 * the finish-good and raw-material modes it writes to the cart and closes. Closing the popup
 * clears SelectedItem. AddToCart does nothing, so items reach the cart only through the confirm
 * step.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels.Catalogs
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Alvevo.Arclight.Base.Core.Comparers;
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
    using Alvevo.Arclight.Base.Core.ViewModels.Interfaces;
    using Xamarin.Forms;

    public class ProductSelectionCatalogViewModel : PellaDexCatalogViewModel
    {
        /// <summary>
        /// Holds the product shown in the detail popup. It is set by SelectProduct and goes back to
        /// null when the popup is cancelled or hidden.
        /// </summary>
        private CatalogProductSelectionItemViewModel _selectedItem;
        public ProductSelectionCatalogViewModel(ICooldownService cooldown, ICatalogService catalog, IFeeService shipping,
            IPersonalizedCatalogService personalizedCatalogService, IProductRepository productRepository,
            IPersonalizedCatalogRepository personalizedCatalogRepository, IProductIntegrityService productIntegrity,
            IBranchRepository branchRepository, ICartService cart, IProductManagerService productManager) : base(cooldown, catalog,
            shipping, personalizedCatalogService, productRepository, personalizedCatalogRepository, productIntegrity,
            branchRepository, cart, productManager)
        {
        }

        public override Task Initialize()
        {
            // The view toggle is turned off and only variable products are listed, and both flags
            // are set before base.Initialize runs.
            ViewToggleAvailable = false;
            OnlyVariableProducts = true;
            SetValues();
            return base.Initialize();
        }

        #region Message Center Logic

        protected override void SubscribeToMessagingCenter()
        {
            base.SubscribeToMessagingCenter();

            // The toast shows the message text exactly as the external scanner flow sends it.
            MessagingCenter.Subscribe<object, string>(this, "ItemIsScannedWithExternalBarcodeScanner", (sender, message) => ShowToast(message));
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();

            // Removes the handler under the same message key it was registered with, so it does
            // not keep firing after teardown.
            MessagingCenter.Unsubscribe<object, string>(this, "ItemIsScannedWithExternalBarcodeScanner");
        }

        #endregion

        #region ViewModel properties

        protected override void SetValues()
        {
            // The settings are loaded before the two location selectors are updated, in that
            // order.
            SetSettings();
            UpdateFromLocationSelector();
            UpdateToLocationSelector();
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each read of these command properties creates a new Command, which is why the
        /// SelectedItem setter raises change notifications for them.
        /// </summary>
        public ICommand SelectProductCommand => new Command<IBoCatalogItemViewModel>(SelectProduct);

        public ICommand ConfirmSelectedProductCommand => new Command(async () => await ConfirmItemDetailsAsync());

        public ICommand CancelItemDetailsCommand => new Command(CancelItemDetails);

        public ICommand SelectVariationCommand => new Command<FilterOptionItemViewModel>(SelectVariation);

        #endregion

        public CatalogProductSelectionItemViewModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value))
                {
                    return;
                }

                _selectedItem = value;
                // Makes bindings read the command properties again, so the view gets fresh command
                // instances for the new selection.
                RaisePropertyChanged(() => SelectProductCommand);
                RaisePropertyChanged(() => SelectVariationCommand);
                RaisePropertyChanged(() => SelectedItem);
            }
        }

        protected override void SetSpecialCategoriesLogic()
        {
            // An empty map means no category gets special listing logic in this catalog.
            SpecialCategoriesLogic = new Dictionary<int, Func<List<WpCategory>>>();
        }

        protected override void SetSpecialCategoryProductLogic()
        {
            SpecialCategoryProductLogic = new Dictionary<int, Func<List<WpProduct>>>();
        }

        protected override IList<IBoCatalogItemViewModel> ConvertToItemViewModels(IEnumerable<ICatalogItem> catalogItems, WpUser selectedUser)
        {
            var branchId = GetBranchId();
            // The stock setting is read once here instead of once per item, because each read goes
            // through the settings lookup again.
            bool shouldDisplayProductIfNoStock = ShouldDisplayProductIfNoStock;

            var list = catalogItems.Select(c => ToItemViewModel(c, branchId, selectedUser)).ToList();
            foreach (var item in list)
            {
                if (item is CatalogProductSelectionItemViewModel model)
                {
                    // Example: an item with stock 0 is shown outside the StockOut cart; in the
                    // StockOut cart it is hidden when EnableStockOutInsufficientStocks is false.
                    model.ShouldDisplayProduct = model.StockQuantity > 0 || shouldDisplayProductIfNoStock;
                }
            }

            return list;
        }

        /// <summary>
        /// In modes listed for the to-location, the from-branch is used when it is set and the
        /// to-branch otherwise; a missing branch yields 0.
        /// </summary>
        protected override int GetBranchId()
        {
            if (IsUsingToLocationWhenFromLocationIsNull(InitialParameter.Mode))
            {
                return FromBranchId != null ?
                    FromBranchId ?? 0 :
                    ToBranchId ?? 0;
            }

            // Outside the listed modes the to-branch is never used: FromBranchId null with
            // ToBranchId 5 gives 0.
            return FromBranchId ?? 0;
        }

        private static bool IsUsingToLocationWhenFromLocationIsNull(CatalogMode mode)
        {
            // A mode counts as a to-location mode only if it appears in
            // ConstantValues.CatalogModesForToLocation.
            return ConstantValues.CatalogModesForToLocation.Any(i => i == mode);
        }

        /// <summary>
        /// The comparison ignores case, and a null CartName counts as an empty string, so it gives
        /// false.
        /// </summary>
        private bool IsInStockOutCart => (CartName ?? "").EqualsIgnoreCase("StockOut");

        private bool ShouldDisplayProductIfNoStock => GetShouldDisplayProductIfNoStock();

        /// <summary>
        /// Returns true unless the cart is StockOut, in which case the stock setting decides. If
        /// reading the settings throws, the exception is printed and true is returned.
        /// </summary>
        private bool GetShouldDisplayProductIfNoStock()
        {
            try
            {
                var _ = IsInStockOutCart;
                if (IsInStockOutCart)
                {
                    return Settings.CloudSettings.SettingsStock.EnableStockOutInsufficientStocks;
                }
            }
            catch (Exception ex)
            {
                PrintingService.PrintDebugInfo(ex);
            }

            return true;
        }

        protected IBoCatalogItemViewModel ToItemViewModel(ICatalogItem catalogItem, int branchId, WpUser selectedUser)
        {
            if (catalogItem is WpProduct product)
            {
                // With no initial parameter the item is built as if in Selection mode.
                var catalogMode = InitialParameter?.Mode ?? CatalogMode.Selection;
                var viewModel = new CatalogProductSelectionItemViewModel(product, branchId, selectedUser, ProductIntegrity, Settings, catalogMode, Session);

                if (catalogMode == CatalogMode.SelectRawMaterial)
                {
                    // In raw-material mode each product item also carries a
                    // RawMaterialCartLineItem built from the product.
                    viewModel.RawMaterialCartLineItem = new RawMaterialCartLineItem(product, true);
                }
                return viewModel;
            }

            // Anything that is not a WpProduct is treated as a category; a catalog item that is
            // not a WpCategory is passed on as null.
            return new CatalogCategoryItemViewModel(catalogItem as WpCategory);
        }

        protected override void PopulateItemWithPreviousValue(IBoCatalogItemViewModel oldItem, IBoCatalogItemViewModel newItem)
        {
            // Copies the quantity and the chosen variation from the cached item onto the rebuilt
            // one, and only when both are product-selection items.
            var currentItem = newItem as CatalogProductSelectionItemViewModel;
            var itemInCache = oldItem as CatalogProductSelectionItemViewModel;
            if (currentItem == null || itemInCache == null)
            {
                return;
            }

            currentItem.Quantity = itemInCache.Quantity;
            currentItem.SelectedVisibleAttributeOption = itemInCache.SelectedVisibleAttributeOption;
        }

        protected override void SelectItem(IBoCatalogItemViewModel item)
        {
            RunInBackground(() =>
            {
                // Only category taps are handled here, by opening that category in the background;
                // products are picked through SelectProductCommand.
                if (item is CatalogCategoryItemViewModel cvm)
                {
                    PushCategoryAndLoad(cvm.Id, cvm.DisplayName);
                }
            });
        }

        protected override IList<IBoCatalogItemViewModel> SortItemViewModels(IEnumerable<IBoCatalogItemViewModel> catalogItems)
        {
            var comparer = new ProductSelectionCatalogItemViewModelComparer();
            // OrderBy is a stable sort, so items the comparer treats as equal stay in their input
            // order.
            return catalogItems.OrderBy(vm => vm, comparer).ToList();
        }

        /// <summary>
        /// Left empty on purpose, so the base add-to-cart path never adds items directly.
        /// </summary>
        protected override void AddToCart(IBoCatalogItemViewModel item)
        {
        }

        private void SelectProduct(IBoCatalogItemViewModel item)
        {
            // A null or non-selection item clears SelectedItem and returns without opening the
            // popup.
            SelectedItem = item as CatalogProductSelectionItemViewModel;
            if (SelectedItem == null)
            {
                return;
            }

            var attributeOptions = SelectedItem.VisibleAttributeOptions ?? new List<FilterOptionItemViewModel>();
            // A product with no visible attribute options leaves the popup closed.
            if (!attributeOptions.Any())
            {
                return;
            }

            // Example: given options A and B with neither selected, A becomes selected; if B was
            // already selected, nothing changes.
            if (!attributeOptions.Any(i => i.IsSelected))
            {
                var firstOption = attributeOptions.FirstOrDefault();
                if (firstOption != null)
                {
                    firstOption.IsSelected = true;
                }
            }

            IsPopupVisible = true;
        }

        protected override void SearchResultAdditionalLogic(CatalogSearchResult searchResult)
        {
            base.SearchResultAdditionalLogic(searchResult);

            if (searchResult is ISearchResultWithProductId result)
            {
                if (result.ProductId != null)
                {
                    // If no loaded item has the result's ProductId, null is passed on, and
                    // SelectProduct clears the selection without opening the popup.
                    var itemViewModel = Items.FirstOrDefault(x => x.Id == result.ProductId);
                    SelectProduct(itemViewModel);
                }
            }
        }

        protected override void OnPopupVisibilityChanged(bool isPopupVisible)
        {
            // Hiding the popup, however that happens, drops the current selection.
            if (!isPopupVisible)
            {
                SelectedItem = null;
            }
        }

        private async Task<bool> ConfirmItemDetailsAsync()
        {
            // The selection is copied into a local first because hiding the popup sets
            // SelectedItem to null.
            var selectedItem = SelectedItem;

            var mode = InitialParameter?.Mode;
            var cartName = CartName ?? "";
            var isSelectingFinishGood = mode == CatalogMode.SelectFinishGood;
            var isSelectingRawMaterial = mode == CatalogMode.SelectRawMaterial;

            // A finish-good cart holds one finish good, so any existing items need the user's
            // consent before they are replaced; declining returns false and changes nothing.
            if (isSelectingFinishGood)
            {
                var cartItems = Cart.GetCartItems(cartName)?.ToList() ?? new List<CartLineItem>();
                var cartHasPreviouslyPickedFinishGood = cartItems.Any();
                if (cartHasPreviouslyPickedFinishGood)
                {
                    var confirmResetCart = await Dialog.ConfirmAsync(AppResource.ConfirmResetCartMessage, AppResource.Confirmation, AppResource.Confirm);
                    if (!confirmResetCart)
                    {
                        return false;
                    }
                }
            }

            if (isSelectingRawMaterial)
            {
                if (InitialParameter is RawMaterialCatalogParameter parameter)
                {
                    var currentFinishGoodSku = parameter?.FinishGood?.ProductSku ?? "";
                    var finishGoodProductSku = selectedItem?.ProductSku ?? "";
                    var finishGoodProductName = parameter?.FinishGood?.ProductName ?? "";
                    // The SKUs are compared without regard to case, so a raw material with SKU
                    // "ab-1" is rejected against the finish good "AB-1".
                    if (finishGoodProductSku.Equals(currentFinishGoodSku, StringComparison.OrdinalIgnoreCase))
                    {
                        var msg = string.Format(AppResource.ErrorFinishGoodSameAsSelectedRawMaterial, currentFinishGoodSku, finishGoodProductName);
                        Dialog.Alert(msg);
                        return false;
                    }
                }

                // The chosen raw material and its quantity are stored on the initial parameter so
                // the caller can read them back.
                InitialParameter.SelectedRawMaterialItem = new RawMaterialItemViewModel(null, selectedItem, canEditRawMaterial: true, isGuidedByBom: false)
                {
                    Quantity = selectedItem.Quantity
                };
            }

            var isSelectingMode = mode == CatalogMode.Selection;
            if (isSelectingMode)
            {
                MessagingCenter.Send<object, IBoCatalogItemViewModel>(this, "ProductSelected", selectedItem);
                IsPopupVisible = false;
                // When multiple selection is allowed, the catalog stays open and true is returned;
                // otherwise the result of closing it is returned.
                return IsMultipleProductSelectionAllowed || await Navigation.Close(this);
            }

            // The cart update runs in the background, so the method returns true before the item
            // has been added.
            RunInBackground(async () =>
            {
                // The name of the selected variation is copied onto the item before ToCartItem, so
                // the cart line carries that variation.
                selectedItem.SelectedVisibleAttributeOption = selectedItem.VisibleAttributeOptions.First(option => option.IsSelected).Name;
                var cartItem = selectedItem.ToCartItem();

                if (isSelectingFinishGood)
                {
                    // The finish-good cart is cleared first, so after the add it holds only this
                    // item.
                    Cart.ClearCartItems(cartName);
                }
                Cart.AddOrMergeToCart(cartItem, cartName);

                ShowToast(AppResource.Added + " " + selectedItem.DisplayName + ".");
                MessagingCenter.Send<object, CartLineItem>(this, "ItemAddedToCart", cartItem);
                IsPopupVisible = false;

                if (isSelectingFinishGood || isSelectingRawMaterial)
                {
                    // The selection modes close the catalog and return the chosen product's id.
                    await Navigation.Close(this, selectedItem?.Product?.Id);
                }
            });

            return true;
        }

        private void CancelItemDetails()
        {
            SelectedItem = null;
            IsPopupVisible = false;
        }

        private void SelectVariation(FilterOptionItemViewModel option)
        {
            // Clears every option before selecting the tapped one, so exactly one variation ends
            // up selected.
            SelectedItem.VisibleAttributeOptions.ForEach(a => a.IsSelected = false);
            option.IsSelected = true;
            SelectedItem.SelectedVisibleAttributeOption = option.Name;
        }

        protected override CatalogSearchParameter GetSearchParameter(bool startBarcodeScanning = false)
        {
            var parameter = base.GetSearchParameter(startBarcodeScanning);
            // Searches from this catalog always run in Inventory mode, whatever mode the base
            // parameter had.
            parameter.ViewModelMode = Mode.Inventory;
            return parameter;
        }
    }
}
