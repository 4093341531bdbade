/*
 * Drives a product add-to-cart panel: it creates one AddToCartItemModel row per cart type (Count,
 * Order and, when enabled, FOC), tracks the selected catalog items, and derives quantity and price
 * totals from those rows. A property change on any row flows through
 * AddToCartItemModel_PropertyChanged, which refreshes order history, hint text, unit-of-measure
 * matching, minimum-stock order suggestions and the selected catalog item's quantities, then
 * re-announces the totals. Changes to SelectedCatalogItems subscribe to each
 * CatalogCountOrderItemViewModel and copy its currency, unit prices and tax display flag into this
 * object. Adding to cart first checks product licence state, then hands the first selected catalog
 * item to the CatalogAddToCartCommand supplied from outside.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Force.DeepCloner;
using MvvmCross;
using CartType = Alvevo.Arclight.Base.Core.Models.Alvevo.AddToCartItemModel;
using MvvmCross.Binding.Bindings;
using MvvmCross.Navigation;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class SelectedProductItemViewModel : BaseItemViewModel
    {
        #region Services
        /// <summary>
        /// Set only by the constructor that takes an ICartService; the other constructor leaves it
        /// null.
        /// </summary>
        protected readonly ICartService _cartService;
        /// <summary>
        /// These three are resolved from the MvvmCross container only by the constructor taking the
        /// excluded type list; the ICartService constructor leaves them null.
        /// </summary>
        protected readonly IMvxNavigationService _navigation;
        protected readonly ISettingsService _settingsService;
        protected readonly IUserDialogs _userDialog;
        #endregion

        #region Private Variables
        /// <summary>
        /// Segment labels; ProductOverview and OrderHistory make up the default segment list, in
        /// that order, so index 0 is Overview and index 1 is Order History.
        /// </summary>
        public const string ProductOverview = "Overview";
        public const string VolumePrice = "VolumePrice";
        public const string OrderHistory = "Order History";
        private int _selectedProductSegmentIndex;

        ObservableCollection<string> _productSegmentItems = new ObservableCollection<string>
        {
            ProductOverview,
            OrderHistory
        };
        /// <summary>
        /// Starts at ProductOverview so it agrees with the default segment index 0.
        /// </summary>
        private string _selectedProductSegmentItemString = ProductOverview;

        private ObservableCollection<IBoCatalogItemViewModel> _selectedCatalogItems = new ObservableCollection<IBoCatalogItemViewModel>();
        private WpProduct _selectedProduct = new WpProduct();
        /// <summary>
        /// Starts empty; each add-to-cart row gets a deep copy of this collection when the rows are
        /// built, so later changes here do not reach existing rows.
        /// </summary>
        private ObservableCollection<UomConversionItem> _productUomConversionItems = new ObservableCollection<UomConversionItem>();
        private ObservableCollection<AddToCartItemModel> _addToCartItemModels = new ObservableCollection<AddToCartItemModel>();
        private decimal _taxInclusiveProductPrice;
        private decimal _taxExclusiveProductPrice;
        private string _currencySymbol;
        private bool _shouldDisplayPriceInclusiveOfTax;
        private string _selectedVisibleAttributeOption;
        private string _stockCountSelectedVisibleAttributeOption;
        private string _focSelectedVisibleAttributeOption;
        private ICommand _catalogAddToCartCommand;
        private ObservableCollection<OrderPromptHistoryCatalogItem> _selectedOrderPromptHistoryViewModelToView = new ObservableCollection<OrderPromptHistoryCatalogItem>();

        #endregion
        #region Constructor

        /// <summary>
        /// Sets only the cart service: no container lookups, no collection handlers and no
        /// add-to-cart rows are created, so the row-driven totals stay zero.
        /// </summary>
        public SelectedProductItemViewModel(ICartService cartService)
        {
            _cartService = cartService;
        }
        /// <summary>
        /// excludedAddToCartType lists cart type strings to leave out of the rows; null keeps every
        /// type.
        /// </summary>
        public SelectedProductItemViewModel(List<string> excludedAddToCartType = null)
        {
            _navigation = Mvx.Resolve<IMvxNavigationService>();
            // The settings service must be resolved before InitializeAddToCartItemModels, because
            // EnableFocLineItem reads it to decide whether an FOC row is built.
            _settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
            _userDialog = Mvx.IoCProvider.Resolve<IUserDialogs>();
            // Handlers are attached before the rows are created so every row added during
            // initialization receives its PropertyChanged hook.
            AddToCartItemModels.CollectionChanged += AddToCartItemModels_CollectionChanged;
            SelectedCatalogItems.CollectionChanged += SelectedCatalogItems_CollectionChanged;
            InitializeAddToCartItemModels(excludedAddToCartType);
        }
        #endregion
        #region Properties
        public ObservableCollection<string> ProductSegmentItems
        {
            get => _productSegmentItems;
            set
            {
                if (Equals(ProductSegmentItems, value))
                    return;

                _productSegmentItems = value;
                RaisePropertyChanged(() => ProductSegmentItems);
            }
        }

        public string SelectedProductSegmentItemString
        {
            get => _selectedProductSegmentItemString;
            set
            {
                if (string.Equals(_selectedProductSegmentItemString, value, StringComparison.Ordinal))
                    return;

                _selectedProductSegmentItemString = value;
                RaisePropertyChanged(() => SelectedProductSegmentItemString);
            }
        }
        /// <summary>
        /// The index must be a valid position in ProductSegmentItems, because the setter reads that
        /// position to update the selected string; with the default list only 0 and 1 are valid.
        /// </summary>
        public int SelectedProductSegmentIndex
        {
            get => _selectedProductSegmentIndex;
            set
            {
                if (_selectedProductSegmentIndex == value)
                    return;

                _selectedProductSegmentIndex = value;

                RaisePropertyChanged(() => SelectedProductSegmentIndex);
                SelectedProductSegmentItemString = ProductSegmentItems[value];
            }
        }
        /// <summary>
        /// FOC quantities are not counted, so a panel holding only an FOC quantity keeps
        /// add-to-cart disabled; for example Order 0 and Count 2 gives true.
        /// </summary>
        public bool IsAddToCartEnable => TotalProductOrderQuantity > 0 || TotalProductStockCountQuantity > 0;

        public ICommand CatalogAddToCartCommand
        {
            get => _catalogAddToCartCommand;
            set
            {
                if (Equals(_catalogAddToCartCommand, value))
                    return;
                _catalogAddToCartCommand = value;
                RaisePropertyChanged(() => CatalogAddToCartCommand);
            }
        }
        

        /// <summary>
        /// Each read builds a new Command whose CanExecute reads IsAddToCartEnable; raising
        /// PropertyChanged for AddToCartCommand makes bindings fetch a fresh instance, which is how
        /// the button's enabled state is refreshed.
        /// </summary>
        public ICommand AddToCartCommand => new Command(() => AddToCartFunctionAsync(), () => IsAddToCartEnable);
        public ICommand CloseProductAddToCartPopupCommand => new Command(() => CloseProductAddToCartPopupFunction());
        private void CloseProductAddToCartPopupFunction()
        {
            // Subscribers must listen for this exact message string with object as the sender
            // type.
            MessagingCenter.Send<object>(this, "DimissBottomPopup");
        }
        /// <summary>
        /// When product licensing is on and the first selected item is a count/order item with a
        /// blocked, expired licence, the add is refused; otherwise the selected item is passed to
        /// CatalogAddToCartCommand.
        /// </summary>
        public async void AddToCartFunctionAsync()
        {
            if (_settingsService.CloudSettings.Product.EnableProductLicense)
            {
                var selectedBoCatalog = SelectedBoCatalogItem;
                if (selectedBoCatalog is CatalogCountOrderItemViewModel blPca)
                {
                    // Blocking needs all of these plus IsProductLicenseBlocked; an expired licence
                    // that is not blocked falls through and the item is added.
                    if (blPca.IsProductLicenseExpiryDateVisible && blPca.IsProductLicenseExpired && blPca.SelectedUser != null)
                    {
                        if (blPca.IsProductLicenseBlocked)
                        {
                            // ConfirmAsync returns true when the Renew button is chosen and false
                            // for Close.
                            var userSelection = await _userDialog.ConfirmAsync(
                            AppResource.UnableToAddThisProductIntoCart, AppResource.ProductLicenseExpired,
                            AppResource.Renew, AppResource.Close);
                            if (userSelection)
                            {
                                var productLicense = new ProductLicenseParameter
                                {
                                    IsEditMode = true,
                                    SelectedUser = blPca.SelectedUser,
                                    ProductLicense = blPca.SelectedProductLicense
                                };
                                // Opens the licence editor in edit mode for the selected user and
                                // licence; the item is not added whichever button was chosen.
                                await _navigation.Navigate<ProductLicenseViewModel, ProductLicenseParameter, ProductLicenseModel>(productLicense);
                            }
                            return;
                        }
                        // Proceed to add to cart
                    }
                }
            }
            // With no command assigned nothing happens; with an empty selection the command
            // receives null.
            CatalogAddToCartCommand?.Execute(SelectedBoCatalogItem);
        }
        public ObservableCollection<IBoCatalogItemViewModel> SelectedCatalogItems
        {
            get => _selectedCatalogItems;
            set
            {
                if (Equals(SelectedCatalogItems, value))
                    return;

                _selectedCatalogItems = value;

                // SelectedBoCatalogItem is derived from the first element, so it is announced
                // alongside the collection.
                RaisePropertyChanged(() => SelectedBoCatalogItem);
                RaisePropertyChanged(() => SelectedCatalogItems);
            }
        }
        /// <summary>
        /// The first selected item; null when the collection is null or empty.
        /// </summary>
        public IBoCatalogItemViewModel SelectedBoCatalogItem => SelectedCatalogItems.IsNullOrEmpty() ? null : SelectedCatalogItems[0];

        public WpProduct SelectedProduct
        {
            get => _selectedProduct;
            set
            {
                if (Equals(_selectedProduct, value))
                    return;

                _selectedProduct = value;

                RaisePropertyChanged(() => SelectedProduct);
            }
        }

        public ObservableCollection<UomConversionItem> ProductUomConversionItems
        {
            get => _productUomConversionItems;
            set
            {
                if (Equals(ProductUomConversionItems, value))
                    return;

                _productUomConversionItems = value;

                RaisePropertyChanged(() => ProductUomConversionItems);
            }
        }

        public ObservableCollection<AddToCartItemModel> AddToCartItemModels
        {
            get => _addToCartItemModels;
            set
            {
                if (Equals(AddToCartItemModels, value))
                    return;
                _addToCartItemModels = value;
                // All totals and the add command depend on the rows, so each is re-announced when
                // the collection instance is replaced.
                RaisePropertyChanged(() => TotalProductQuantity);
                RaisePropertyChanged(() => TotalProductOrderQuantity);
                RaisePropertyChanged(() => IsAddToCartEnable);
                RaisePropertyChanged(() => AddToCartCommand);
                RaisePropertyChanged(() => TotalTaxInclusiveProductPrice);
                RaisePropertyChanged(() => TotalTaxExclusiveProductPrice);
                RaisePropertyChanged(() => TotalProductStockCountQuantity);
                RaisePropertyChanged(() => AddToCartItemModels);
            }
        }

        public decimal TotalProductQuantity 
        {
            get
            {
                if (AddToCartItemModels.IsNullOrEmpty()) return 0;
                return AddToCartItemModels.Sum(i => i.Quantity);
            }
        }
        public decimal TotalProductOrderQuantity
        {
            get
            {
                if (AddToCartItemModels.IsNullOrEmpty()) return 0;
                // Type is matched by substring, so any row whose Type contains the Order string
                // counts; rows Count 2, Order 3 and FOC 1 give 3 here, 2 for the stock count total
                // and 6 for TotalProductQuantity.
                return AddToCartItemModels
                    .Where(i => i.Type.Contains($"{CartType.Order}"))
                    .Sum(i => i.Quantity);
            }
        }
        public decimal TotalProductStockCountQuantity
        {
            get
            {
                if (AddToCartItemModels.IsNullOrEmpty()) return 0;
                return AddToCartItemModels
                   .Where(i => i.Type.Contains($"{CartType.Count}"))
                   .Sum(i => i.Quantity);
            }
        }

        public decimal TaxInclusiveProductPrice
        {
            get => _taxInclusiveProductPrice;
            set
            {
                // Changing a unit price also announces the matching total, since that total is
                // derived from it.
                if (decimal.Equals(_taxInclusiveProductPrice, value))
                    return;
                _taxInclusiveProductPrice = value;
                RaisePropertyChanged(() => TotalTaxInclusiveProductPrice);
                RaisePropertyChanged(() => TaxInclusiveProductPrice);
            }
        }

        public decimal TaxExclusiveProductPrice
        {
            get => _taxExclusiveProductPrice;
            set
            {
                if (decimal.Equals(_taxExclusiveProductPrice, value))
                    return;
                _taxExclusiveProductPrice = value;
                RaisePropertyChanged(() => TotalTaxExclusiveProductPrice);
                RaisePropertyChanged(() => TaxExclusiveProductPrice);
            }
        }

        public string CurrencySymbol
        {
            get => _currencySymbol;
            set
            {
                if (string.Equals(_currencySymbol, value, StringComparison.Ordinal))
                    return;

                _currencySymbol = value;
                RaisePropertyChanged(() => CurrencySymbol);
            }
        }
        public bool ShouldDisplayPriceInclusiveOfTax
        {
            get => _shouldDisplayPriceInclusiveOfTax;
            set
            {
                if (_shouldDisplayPriceInclusiveOfTax == value) return;
                _shouldDisplayPriceInclusiveOfTax = value;
                RaisePropertyChanged(() => ShouldDisplayPriceInclusiveOfTax);
            }
        }
        public string SelectedVisibleAttributeOption
        {
            get => _selectedVisibleAttributeOption;
            set
            {
                if (string.Equals(_selectedVisibleAttributeOption, value, StringComparison.Ordinal))
                    return;

                _selectedVisibleAttributeOption = value;
                RaisePropertyChanged(() => SelectedVisibleAttributeOption);
            }
        }
        public string StockCountSelectedVisibleAttributeOption
        {
            get => _stockCountSelectedVisibleAttributeOption;
            set
            {
                if (string.Equals(_stockCountSelectedVisibleAttributeOption, value, StringComparison.Ordinal))
                    return;

                _stockCountSelectedVisibleAttributeOption = value;
                RaisePropertyChanged(() => StockCountSelectedVisibleAttributeOption);
            }
        }
        public string FocSelectedVisibleAttributeOption
        {
            get => _focSelectedVisibleAttributeOption;
            set
            {
                if (string.Equals(_focSelectedVisibleAttributeOption, value, StringComparison.Ordinal))
                    return;

                _focSelectedVisibleAttributeOption = value;
                RaisePropertyChanged(() => FocSelectedVisibleAttributeOption);
            }
        }
        /// <summary>
        /// Only Order rows are priced: an Order quantity of 3 at a tax-inclusive unit price of 2.50
        /// gives 7.50, and Count and FOC quantities add nothing.
        /// </summary>
        public decimal TotalTaxInclusiveProductPrice => TotalProductOrderQuantity * TaxInclusiveProductPrice;
        public decimal TotalTaxExclusiveProductPrice => TotalProductOrderQuantity * TaxExclusiveProductPrice;
        /// <summary>
        /// True only when the reps setting for FOC line items is on and the app runs as a rep; any
        /// missing settings level counts as off.
        /// </summary>
        public bool EnableFocLineItem => (_settingsService.CloudSettings?.SettingsCatalog?.EnableAddingFocLineItems?.Rep ?? false) && AppConfigurationService.IsRep;
        

        /// <summary>
        /// Uses the first item of the list; a null or empty list leaves the current currency and
        /// prices untouched.
        /// </summary>
        private void InitializeProductInfo(IList<IBoCatalogItemViewModel> catalogItems)
        {
            if (catalogItems.IsNullOrEmpty()) return;
            var catalogItem = catalogItems.FirstOrDefault();
            InitializeProductInfo(catalogItem);
        }
        /// <summary>
        /// Only CatalogCountOrderItemViewModel supplies these values; other catalog item types
        /// leave the previous currency, prices and tax flag in place.
        /// </summary>
        private void InitializeProductInfo(IBoCatalogItemViewModel catalogItem)
        {
            if (catalogItem is CatalogCountOrderItemViewModel blPca)
            {
                CurrencySymbol = blPca.CurrencySymbol;
                TaxInclusiveProductPrice = blPca.ProductTaxInclusiveUnitPrice;
                TaxExclusiveProductPrice = blPca.ProductUnitPrice;
                ShouldDisplayPriceInclusiveOfTax = blPca.ShouldDisplayPriceInclusiveOfTax;
            }
        }
        /// <summary>
        /// Builds rows in the order Count, Order, then FOC when enabled, minus any excluded types;
        /// with FOC enabled and Count excluded, the rows are Order and FOC.
        /// </summary>
        private void InitializeAddToCartItemModels(List<string> excludedAddToCartType = null)
        {
            var addToCartTypes = new List<string> { $"{CartType.Count}", $"{CartType.Order}" };
            if (EnableFocLineItem)
            {
                addToCartTypes.Add($"{CartType.FOC}");
            }
            addToCartTypes = FilterAddToCartItemModels(addToCartTypes, excludedAddToCartType);
            foreach (var addToCartType in addToCartTypes)
            {
                var addToCartItem = new AddToCartItemModel
                {
                    Name = addToCartType,
                    Type = addToCartType,
                    UomConversionItems = ProductUomConversionItems.DeepClone()
                };
                AddToCartItemModels.Add(addToCartItem);
            }
        }
        private List<string> FilterAddToCartItemModels(List<string> initialList, List<string> itemsToBeFiltered)
        {
            // Null means no exclusions; otherwise the input list is changed in place and returned,
            // and matching is exact string equality.
            if (itemsToBeFiltered == null) return initialList;
            initialList.RemoveAll(item => itemsToBeFiltered.Contains(item));
            return initialList;

        }
        /// <summary>
        /// Keeps property subscriptions and product info in step with the selection as items are
        /// added and removed.
        /// </summary>
        private void SelectedCatalogItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Exceptions from subscribing or loading product info are caught and dropped here, so
            // they do not propagate out of the collection change.
            try
            {
                if (e.NewItems != null)
                {
                    foreach (IBoCatalogItemViewModel newSelectedCatalogItem in e.NewItems)
                    {
                        // When several items arrive in one change, each overwrites the product
                        // info in turn, so the last new item's values remain.
                        CatalogItemSubscribeToPropertyChanged(newSelectedCatalogItem);
                        InitializeProductInfo(newSelectedCatalogItem);
                    }
                }
                if (e.OldItems != null)
                {
                    foreach (IBoCatalogItemViewModel oldSelectedCatalogItem in e.OldItems)
                    {
                        CatalogItemSubscribeToPropertyChanged(oldSelectedCatalogItem, false);
                    }
                    // After a removal, product info is reloaded from the remaining selection.
                    InitializeProductInfo(SelectedCatalogItems);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Attaches the row handler to each added row and detaches it from each removed row, so
        /// that only rows in the collection drive recalculation.
        /// </summary>
        private void AddToCartItemModels_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.NewItems != null)
                {
                    foreach (AddToCartItemModel newAddToCartItemModel in e.NewItems)
                        newAddToCartItemModel.PropertyChanged += AddToCartItemModel_PropertyChanged;
                }
                if (e.OldItems != null)
                {
                    foreach (AddToCartItemModel oldAddToCartItemModel in e.OldItems)
                        oldAddToCartItemModel.PropertyChanged -= AddToCartItemModel_PropertyChanged;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Only CatalogCountOrderItemViewModel items are observed; other catalog types never
        /// trigger a product info reload.
        /// </summary>
        private void CatalogItemSubscribeToPropertyChanged(IBoCatalogItemViewModel catalogItem, bool isSubscribe = true)
        {
            if (catalogItem is CatalogCountOrderItemViewModel blPrca)
            {
                if (isSubscribe)
                {
                    blPrca.PropertyChanged += SelectedCatalogItems_PropertyChanged;
                }
                else
                {
                    blPrca.PropertyChanged -= SelectedCatalogItems_PropertyChanged;
                }
            }
        }
        /// <summary>
        /// Runs on any property change of any row; the helpers run first because they may change
        /// row quantities, hints and units, and the totals and command are announced afterwards so
        /// bindings read the updated values.
        /// </summary>
        private void AddToCartItemModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaiseProductOrderHistoryPropertyChanged(sender);
            RaiseHintMessagePropertyChanged(sender);
            RaiseUomCheckPropertyChanged(sender);
            RaiseMinimumStockHoldingPropertyChanged(sender);
            RaiseProductOrderQuantityPropertyChanged(sender);
            RaisePropertyChanged(() => TotalProductQuantity);
            RaisePropertyChanged(() => TotalProductOrderQuantity);
            RaisePropertyChanged(() => TotalTaxInclusiveProductPrice);
            RaisePropertyChanged(() => TotalTaxExclusiveProductPrice);
            RaisePropertyChanged(() => IsAddToCartEnable);
            RaisePropertyChanged(() => AddToCartCommand);
        }
        /// <summary>
        /// Pushes a row's quantity onto the first selected catalog item: the Order row sets
        /// Quantity on a CatalogProductItemViewModel and the FOC row sets FocQuantity on a
        /// CatalogVariableProductItemViewModel. Type must equal the string exactly here, unlike the
        /// substring checks elsewhere.
        /// </summary>
        private void RaiseProductOrderQuantityPropertyChanged(object sender)
        {
            if (!(sender is AddToCartItemModel selectedAddToCartItem))
                return;
            if (selectedAddToCartItem.Type == $"{CartType.Order}")
            {
                if (SelectedBoCatalogItem is CatalogProductItemViewModel productViewModel)
                {
                    productViewModel.Quantity = selectedAddToCartItem.Quantity;
                }
            }
            if (selectedAddToCartItem.Type == $"{CartType.FOC}")
            {
                if (SelectedBoCatalogItem is CatalogVariableProductItemViewModel productViewModel)
                {
                    productViewModel.FocQuantity = selectedAddToCartItem.Quantity;
                }
            }
        }
        /// <summary>
        /// Any property change on an observed catalog item reloads currency and prices from the
        /// first selected item, which need not be the sender.
        /// </summary>
        private void SelectedCatalogItems_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            InitializeProductInfo(SelectedCatalogItems);
        }
        /// <summary>
        /// When the minimum stock holding is shown and the Count row changes, the Order row is set
        /// to the shortfall: minimum 10 with count 4 sets Order to 6, while count 12 gives -2,
        /// which is raised to 0.
        /// </summary>
        private void RaiseMinimumStockHoldingPropertyChanged(object sender)
        {
            if (!(sender is AddToCartItemModel selectedAddToCartItem))
                return;

            if (selectedAddToCartItem.SelectedCatalogItem is CatalogCountOrderItemViewModel selectedProductViewModel)
            {
                if (!selectedProductViewModel.IsMinimumStockHoldingQuantityVisible)
                    return;
                if (selectedAddToCartItem.Type.Contains($"{CartType.Count}"))
                {
                    var orderAddToCartItem = AddToCartItemModels.FirstOrDefault(i => i.Type.Contains($"{CartType.Order}"));
                    // With no Order row, for example when it was excluded, there is nothing to
                    // fill.
                    if (orderAddToCartItem == null) return;
                    var orderAddToCartItemRemainingQuantity = selectedProductViewModel.MinimumStockHoldingQuantity - selectedAddToCartItem.Quantity;
                    orderAddToCartItem.Quantity = (orderAddToCartItemRemainingQuantity > 0) ? orderAddToCartItemRemainingQuantity : 0;
                }
            }
        }

        #region Order history
        /// <summary>
        /// Copies the row's catalog item order history into the shared list; Clear followed by
        /// AddRange keeps the same collection instance, so bindings to it see the new entries.
        /// </summary>
        private void RaiseProductOrderHistoryPropertyChanged(object sender)
        {
            if (!(sender is AddToCartItemModel selectedAddToCartItem))
                return;
            if (selectedAddToCartItem.SelectedCatalogItem is CatalogCountOrderItemViewModel catalogProductViewModel)
            {
                SelectedOrderPromptHistoryViewModelToView.Clear();
                SelectedOrderPromptHistoryViewModelToView.AddRange(catalogProductViewModel.OrderPromptHistoryCatalogItems);
            }
        }
        /// <summary>
        /// Keeps the Count and Order rows on matching units when the row's catalog item is a
        /// CatalogCountOrderItemViewModel.
        /// </summary>
        private void RaiseUomCheckPropertyChanged(object sender)
        {
            var addToCartItemModel = sender as AddToCartItemModel;
            if (addToCartItemModel == null) return;

            if (addToCartItemModel.SelectedCatalogItem is CatalogCountOrderItemViewModel)
            {
                // An editable Count row re-applies its own selected unit through its command; the
                // lookup matches by substring and takes the first hit, so an earlier unit whose
                // name contains the selected one is chosen ahead of it.
                if (addToCartItemModel.Type.Contains($"{CartType.Count}"))
                {
                    if (addToCartItemModel.IsReadOnly) return;
                    var selectedUom = addToCartItemModel.UomConversionItems.FirstOrDefault(i => i.IsSelected);
                    if (selectedUom == null) return;
                    var activeSameUom = addToCartItemModel.UomConversionItems.FirstOrDefault(i => i.UnitOfMeasure.Contains(selectedUom.UnitOfMeasure));
                    addToCartItemModel.UomSelectedCommand.Execute(activeSameUom);
                }

                // A change on the Order row copies its selected unit to the Count row, but only
                // when that Count row is read-only; an editable Count row keeps its own unit.
                if (addToCartItemModel.Type.Contains($"{CartType.Order}"))
                {
                    var itemToBeSelected = AddToCartItemModels.FirstOrDefault(i => i.Type.Contains($"{CartType.Count}"));
                    if (itemToBeSelected == null || !itemToBeSelected.IsReadOnly) return;
                    var selectedUom = addToCartItemModel.UomConversionItems.FirstOrDefault(i => i.IsSelected);
                    if (selectedUom == null) return;
                    var activeSameUom = itemToBeSelected.UomConversionItems.FirstOrDefault(i => i.UnitOfMeasure.Contains(selectedUom.UnitOfMeasure));
                    itemToBeSelected.UomSelectedCommand.Execute(activeSameUom);
                }
            }
        }
        /// <summary>
        /// Sets the row's hint from its catalog item type: for count/order items the Count row
        /// shows the minimum stock text and the Order row the added-to-cart text, while variable
        /// and bundle items only drive the Order row.
        /// </summary>
        private void RaiseHintMessagePropertyChanged(object sender)
        {
            var addToCartItemModel = sender as AddToCartItemModel;
            if (addToCartItemModel == null)
                return;

            var itemViewModel = addToCartItemModel.SelectedCatalogItem;
            if (itemViewModel is CatalogCountOrderItemViewModel catalogProductViewModel)
            {
                if (addToCartItemModel.Type.Contains($"{CartType.Count}"))
                {
                    addToCartItemModel.HintMessage = catalogProductViewModel.MinimumStockHoldingQuantityText;
                    addToCartItemModel.IsHintMessageVisible = catalogProductViewModel.IsMinimumStockHoldingQuantityVisible;
                }
                if (addToCartItemModel.Type.Contains($"{CartType.Order}"))
                {
                    addToCartItemModel.HintMessage = catalogProductViewModel.AddedToCartQuantityText;
                    addToCartItemModel.IsHintMessageVisible = catalogProductViewModel.IsAddedToCartQuantityVisible;
                }
            }
            else if (itemViewModel is CatalogVariableProductItemViewModel selectedVariableProduct)
            {
                if (addToCartItemModel.Type.Contains($"{CartType.Order}"))
                {
                    addToCartItemModel.HintMessage = selectedVariableProduct.AddedToCartQuantityText;
                    addToCartItemModel.IsHintMessageVisible = selectedVariableProduct.IsAddedToCartQuantityVisible;
                }

                // For variable products the added-to-cart text is written to the first row whose
                // Type equals Order, whichever row raised the change; First needs such a row to
                // exist, otherwise it throws.
                var stockCountAddtoCartmodel = AddToCartItemModels.Where(im => im.Type == $"{CartType.Order}").First();
                stockCountAddtoCartmodel.HintMessage = selectedVariableProduct.AddedToCartQuantityText;
            }
            else if (itemViewModel is CatalogBundleProductItemViewModel selectedBundleProduct)
            {
                if (addToCartItemModel.Type.Contains($"{CartType.Order}"))
                {
                    addToCartItemModel.HintMessage = selectedBundleProduct.AddedToCartQuantityText;
                    addToCartItemModel.IsHintMessageVisible = selectedBundleProduct.IsAddedToCartQuantityVisible;
                }
            }
        }

        /// <summary>
        /// Replacing the instance is announced here, whereas
        /// RaiseProductOrderHistoryPropertyChanged changes the contents of the current instance in
        /// place.
        /// </summary>
        public ObservableCollection<OrderPromptHistoryCatalogItem> SelectedOrderPromptHistoryViewModelToView
        {
            get => _selectedOrderPromptHistoryViewModelToView;
            set
            {
                if (Equals(SelectedOrderPromptHistoryViewModelToView, value))
                    return;
                _selectedOrderPromptHistoryViewModelToView = value;
                RaisePropertyChanged(() => SelectedOrderPromptHistoryViewModelToView);
            }
        }

        #endregion
        #endregion
    }
}
