/*
 * Builds a sales return cart from a product catalog. Initialize reads the return validation mode,
 * the price-edit permission and a sorted branch list, and each item tap then goes through
 * AddToCart. From there an item goes straight into the cart, opens an invoice document selection
 * popup, or is wrapped in an EditSalesReturnCartItemViewModel shown in the main return popup. The
 * confirm command checks that wrapper and adds its line to the cart named by CartName, then
 * refreshes the badge. Scanner input and MessagingCenter messages feed the same shared state:
 * CurrentItem, SelectedSalesReturnCartLineItem, CurrentBottomPopup and IsPopupVisible.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Plugin.Messenger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using static Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal.WpSpOrderCheckoutAddon;


namespace Alvevo.Arclight.Base.Core.ViewModels.Catalogs
{
    /// <summary>
    /// Catalog page whose cart operations all use the cart named by CartName; the popup in use is
    /// chosen by writing CurrentBottomPopup and IsPopupVisible.
    /// </summary>
    public class SalesReturnCatalogViewModel : PellaDexCatalogViewModel
    {
        #region Fields
        protected readonly IOrderRepository _orderRepository;
        protected readonly ILineItemPriceExecutor _lineItemPriceExecutor;
        /// <summary>
        /// Passed into every item view model, edit wrapper and document binding view model this
        /// class creates.
        /// </summary>
        protected readonly ITaxService _tax;
        protected readonly IProductManagerService _productManager;
        protected readonly ITradeAgreementService _tradeAgreementService;
        /// <summary>
        /// Consulted only when IsTradeAgreementV2Enabled is true; otherwise the first trade
        /// agreement service gives minimum holding quantities.
        /// </summary>
        protected readonly ITradeAgreementV2Service _tradeAgreementV2Service;

        private readonly IBarcodeScannerService _barcodeScanner;
        private readonly IExternalBarcodeScannerSubscriber _externalBarcodeScannerSubscriber;

        /// <summary>
        /// Set once in Initialize and copied into each item view model when it is created, so items
        /// built earlier keep the value they were given.
        /// </summary>
        private bool _canEditPrice;
        private UomSelectionPopupParameter _selectedItem;

        private SalesReturnValidationMode _salesReturnValidationMode;

        private IList<KeyValuePair<int, string>> _branches;
        private SalesReturnDocumentBindingViewModel _selectedSalesReturnDocumentBindingViewModel;
        /// <summary>
        /// Starts as a parameterless instance, so bindings and the scanner handler have an object
        /// to write into before any item is chosen.
        /// </summary>
        private EditSalesReturnCartItemViewModel _selectedSalesReturnCartLineItem = new EditSalesReturnCartItemViewModel();
        private IBoCatalogItemViewModel _currentItem;
        /// <summary>
        /// When true, composite products are not turned into cart lines and are sent to the base
        /// item selection instead; subclasses can override it.
        /// </summary>
        protected virtual bool ShouldRestrictCompositeProductInCart { get; } = true;

        /// <summary>
        /// Replaces the base sorting list through the SortingOptions override.
        /// </summary>
        private readonly List<string> _sortingOptions = new List<string>
        {
            "Default",
            "Name",
            "SKU"
        };
        #endregion

        /// <summary>
        /// Shared catalog services go to the base class; the return-specific ones are kept here.
        /// productManager is both passed up and stored.
        /// </summary>
        public SalesReturnCatalogViewModel(
            ICooldownService cooldown,
            ICatalogService catalog,
            IFeeService shipping,
            ITaxService tax,
            ILineItemPriceExecutor lineItemPriceExecutor,
            IPersonalizedCatalogService personalizedCatalogService,
            IProductRepository productRepository,
            IPersonalizedCatalogRepository personalizedCatalogRepository,
            IProductIntegrityService productIntegrity,
            IBranchRepository branchRepository,
            ICartService cart,
            IOrderRepository orderRepository,
            IProductManagerService productManager,
            ITradeAgreementService tradeAgreementService,
            IBarcodeScannerService barcodeScanner,
            IExternalBarcodeScannerSubscriber externalBarcodeScannerSubscriber,
            ITradeAgreementV2Service tradeAgreementV2Service)
            : base(cooldown, catalog, shipping, personalizedCatalogService, productRepository, personalizedCatalogRepository, productIntegrity, branchRepository, cart, productManager)
        {
            _orderRepository = orderRepository;
            _lineItemPriceExecutor = lineItemPriceExecutor;
            _tax = tax;
            _productManager = productManager;
            _tradeAgreementService = tradeAgreementService;
            _barcodeScanner = barcodeScanner;
            _externalBarcodeScannerSubscriber = externalBarcodeScannerSubscriber;
            _tradeAgreementV2Service = tradeAgreementV2Service;
        }

        #region Public Properties

        public bool CanEditPrice
        {
            get => _canEditPrice;
            private set
            {
                if (_canEditPrice == value)
                {
                    return;
                }

                _canEditPrice = value;
                // ByPassDocumentBindingCommand builds a new Command on every read, so raising it
                // makes bindings fetch a fresh command.
                RaisePropertyChanged(() => ByPassDocumentBindingCommand);
                RaisePropertyChanged(() => CanEditPrice);
            }
        }

        public UomSelectionPopupParameter SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value))
                {
                    return;
                }

                _selectedItem = value;
                RaisePropertyChanged(() => SelectedItem);
            }
        }
        #endregion

        /// <summary>
        /// Order matters: the validation mode is set before anything that reads it, and branches
        /// are loaded before the base class loads items.
        /// </summary>
        public override Task Initialize()
        {
            // Turns off the base filters, so every product, including discontinued ones, can be
            // returned.
            OnlyVariableProducts = false;
            HideDiscontinuedProducts = false;
            SalesReturnValidationMode = Settings.CloudSettings.Ordering.GetSalesReturnValidationMode();
            // Price editing requires both the edit_prices capability and permission to see prices.
            CanEditPrice = Session.CurrentUser.Can("edit_prices") && CanViewPrice;
            InitializeForToLocations();

            // Price history is fetched only for return carts that validate, and it runs in the
            // background so page start is not held up.
            if (IsMinimumStockHoldingCart == false && SalesReturnValidationMode != SalesReturnValidationMode.None)
            {
                RunInBackground(() => _orderRepository.FetchAndCachePriceHistoryAsync(CurrentSupplier, SelectedUser.User.DebtorCode));
            }

            return base.Initialize();
        }

        #region Lifecycle
        /// <summary>
        /// External scanner input goes to the line being edited or, if none is being edited, to the
        /// search box.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            _externalBarcodeScannerSubscriber.Subscribe(barcodeText =>
            {
                // A scan counts as a serial number only while the main return popup is open and
                // serial numbers are enabled in stock settings.
                if (IsPopupVisible &&
                    CurrentBottomPopup == PopupType.SalesReturnMainView &&
                    Settings.CloudSettings.SettingsStock.EnableSerialNumber)
                {
                    // Switches the edited line to the overview screen in serial-number counting,
                    // then stores the scanned text as its serial.
                    SelectedSalesReturnCartLineItem.EditSalesReturnMode = EditSalesReturnMode.Overview;
                    SelectedSalesReturnCartLineItem.ReturnCountMode = ReturnCountMode.SerialNumber;
                    SelectedSalesReturnCartLineItem.SerialNumber = barcodeText;
                }
                else
                {
                    // Otherwise the scan runs an ordinary catalog search, and SearchAsync may then
                    // add a single match automatically.
                    SearchText = barcodeText;
                    SearchCommand.Execute(null);
                }
            });
        }

        /// <summary>
        /// Pairs with the subscription in ViewAppearing, so scans stop reaching this page once it
        /// is hidden.
        /// </summary>
        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            _externalBarcodeScannerSubscriber.Unsubscribe();
        }
        #endregion

        protected override void SubscribeToMessagingCenter()
        {
            base.SubscribeToMessagingCenter();
            // Other parts of the app push new badge text to this page through this message.
            MessagingCenter.Subscribe<object, string>(this, "UpdateSalesCatalogPageCartBadgeQuantityUi", (sender, cartBadgeQuantity) =>
            {
                DisplayCartLineItemQuantity = cartBadgeQuantity;
            });

            // A document binding item asks to edit a line; it is wrapped without bypass and the
            // main return popup is shown.
            MessagingCenter.Subscribe<object, CartLineItem>(this, "EditSalesReturnCartItemFromSalesReturnDocumentBindingItemViewModel", (sender, cartLineItem) =>
            {
                AssignSalesReturnCartLineItem(cartLineItem, isBypassingDocumentBindingMode: false);
                CurrentBottomPopup = PopupType.SalesReturnMainView;
            });
        }

        /// <summary>
        /// Removes exactly the two subscriptions added in SubscribeToMessagingCenter, using the
        /// same message names.
        /// </summary>
        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            MessagingCenter.Unsubscribe<object, string>(this, "UpdateSalesCatalogPageCartBadgeQuantityUi");
            MessagingCenter.Unsubscribe<object, CartLineItem>(this, "EditSalesReturnCartItemFromSalesReturnDocumentBindingItemViewModel");
        }
        /// <summary>
        /// Refetches price history for the newly selected user's debtor code. Unlike Initialize, it
        /// does not check for a minimum-stock-holding cart.
        /// </summary>
        protected override void OnSelectedUserChanged(object sender, WpUser newUser)
        {
            base.OnSelectedUserChanged(sender, newUser);
            if (SelectedUser.User == null)
            {
                return;
            }

            if (SalesReturnValidationMode != SalesReturnValidationMode.None)
            {
                _orderRepository.FetchAndCachePriceHistoryAsync(CurrentSupplier, SelectedUser.User.DebtorCode);
            }
        }

        #region Additional Sorting Option
        public override List<string> SortingOptions => _sortingOptions;
        #endregion

        #region Return Reason
        /// <summary>
        /// Recomputed on every read from the checkout addon named "Return Reason". It is null if
        /// the portal settings, the addons or that addon is missing.
        /// </summary>
        public IList<string> ReturnReasons
        {
            get
            {
                var orderCheckoutAddons = Settings.SettingsPortal?.OrderCheckoutAddons;
                var returnReason = orderCheckoutAddons?.FirstOrDefault(x => x.Name == "Return Reason");
                var options = returnReason?.Options;
                var labels = options?.Select(x => x.Label);
                return labels?.ToList();
            }
        }
        #endregion

        #region New Version of SalesReturnCatalogViewModel Public Properties

        public SalesReturnValidationMode SalesReturnValidationMode
        {
            get => _salesReturnValidationMode;
            set
            {
                if (_salesReturnValidationMode == value)
                {
                    return;
                }

                _salesReturnValidationMode = value;
                RaisePropertyChanged(() => IsDocumentBindingValidation);
                RaisePropertyChanged(() => ByPassDocumentBindingCommand);
                RaisePropertyChanged(() => SalesReturnValidationMode);
            }
        }

        /// <summary>
        /// True only for DocumentBinding; NoneWithPrice and None both give false.
        /// </summary>
        public bool IsDocumentBindingValidation => SalesReturnValidationMode == SalesReturnValidationMode.DocumentBinding;

        /// <summary>
        /// Routes a tapped item. With minimum stock holding, the item goes straight into the cart.
        /// With document binding, the document selection popup opens. Composite products go through
        /// the non-binding path without a popup. Any other product is wrapped for editing and the
        /// main popup is toggled. The casts rely on products being built by
        /// CreateProductItemViewModel.
        /// </summary>
        protected override async void AddToCart(IBoCatalogItemViewModel item)
        {
            // Stored so ByPassDocumentBinding can later reuse the same item.
            CurrentItem = item;

            if (IsMinimumStockHoldingCart)
            {
                AddToCartNonDocumentBindingMode(item, false);
            }
            else if (IsDocumentBindingValidation)
            {
                // Loads the product into the document binding view model before the popup opens,
                // so it shows that product's invoices.
                var itemViewModel = (CatalogSalesReturnItemViewModel)item;
                var product = itemViewModel.Product;
                SimulateViewModelLifecycleEvent(product);
                ToggleSalesReturnDocumentBindingBottomPopup();
            }
            else if (((CatalogSalesReturnItemViewModel)item).Product.IsComposite)
            {
                AddToCartNonDocumentBindingMode(item, false);
            }
            else
            {
                AddToCartNonDocumentBindingMode(item, false);
                ToggleEditSalesReturnMainViewBottomPopup();
            }
        }

        /// <summary>
        /// Whether this page is working on a minimum-stock-holding cart, as decided by the base
        /// product item view model.
        /// </summary>
        private bool IsMinimumStockHoldingCart => BaseCatalogProductItemViewModel.IsMinimumStockHoldingCart(this);

        /// <summary>
        /// Returns 0 for ordinary return carts. For minimum-stock-holding carts it asks the active
        /// trade agreement service for the minimum holding quantity with an entered quantity of 0.
        /// A missing variation is passed as id 0 to the first service and as null to v2.
        /// </summary>
        protected decimal GetDefaultQuantity(WpProduct product, WpVariation selectedVariation)
        {
            if (!IsMinimumStockHoldingCart)
                return 0;

            var variationId = selectedVariation?.Id ?? 0;

            if (IsTradeAgreementV2Enabled == false)
            {
                return _tradeAgreementService.GetMinimumStockHoldingQuantity(product, variationId, 0);
            }

            return GetMinimumStockHoldingQuantityV2(product, selectedVariation, 0);
        }

        /// <summary>
        /// Any exception while converting is handled and turns the whole page into an empty list,
        /// not a partial one.
        /// </summary>
        protected override IList<IBoCatalogItemViewModel> ConvertToItemViewModels(IEnumerable<ICatalogItem> catalogItems, WpUser selectedUser)
        {
            try
            {
                return catalogItems.Select(i => ToItemViewModel(i)).ToList();
            }
            catch (System.Exception ex)
            {
                HandleExceptionAsync(ex);
                return new List<IBoCatalogItemViewModel>();
            }
        }

        protected IBoCatalogItemViewModel ToItemViewModel(ICatalogItem catalogItem)
        {
            // Anything that is not a WpProduct is treated as a category.
            return catalogItem is WpProduct ? CreateProductItemViewModel(catalogItem as WpProduct) : new CatalogCategoryItemViewModel(catalogItem as WpCategory);
        }

        protected override IBoCatalogItemViewModel CreateProductItemViewModel(WpProduct product)
        {
            // Captures the current validation mode and CanEditPrice at creation time.
            return new CatalogSalesReturnItemViewModel(product, SalesReturnValidationMode, CanEditPrice, CartName, _tax, _lineItemPriceExecutor, ProductIntegrity, Settings, Session, _productManager, Cart);
        }

        /// <summary>
        /// Keeps the entered quantity and chosen unit option when an item is rebuilt, but only when
        /// both old and new are sales return items.
        /// </summary>
        protected override void PopulateItemWithPreviousValue(IBoCatalogItemViewModel oldItem, IBoCatalogItemViewModel newItem)
        {
            if (newItem is CatalogSalesReturnItemViewModel newVm && oldItem is CatalogSalesReturnItemViewModel oldVm)
            {
                newVm.Quantity = oldVm.Quantity;
                newVm.SelectedVisibleAttributeOption = oldVm.SelectedVisibleAttributeOption;
            }
        }

        /// <summary>
        /// Tells the item details page the return mode that matches the current validation mode.
        /// </summary>
        protected override ItemDetailsParameter GetItemDetailsParameter(IBoCatalogItemViewModel catalogItemVm)
        {
            var mode = ValidationToModeConverter(SalesReturnValidationMode);
            return new ItemDetailsParameter
            {
                CartName = CartName,
                SalesReturnMode = mode,
                Product = ((IProductCatalogItem)catalogItemVm).Product
            };
        }

        /// <summary>
        /// Copies the typed or scanned text into the search and marks every search as scanned from
        /// a barcode, along with the matching return mode.
        /// </summary>
        protected override CatalogSearchParameter GetSearchParameter(bool startBarcodeScanning = false)
        {
            var searchParameter = base.GetSearchParameter(startBarcodeScanning);

            searchParameter.SearchText = SearchText;
            searchParameter.IsScannedFromBarCode = true;
            searchParameter.ViewModelMode = ValidationToModeConverter(SalesReturnValidationMode);

            return searchParameter;
        }

        /// <summary>
        /// Maps validation modes to view model modes. For example, NoneWithPrice gives
        /// SalesReturnNoneWithPrice, and None or any other value falls to SalesReturn.
        /// </summary>
        private Mode ValidationToModeConverter(SalesReturnValidationMode validationMode)
        {
            switch (validationMode)
            {
                case SalesReturnValidationMode.NoneWithPrice:
                    return Mode.SalesReturnNoneWithPrice;
                case SalesReturnValidationMode.DocumentBinding:
                    return Mode.SalesReturnDocumentBinding;
                default:
                    return Mode.SalesReturn;
            }
        }
        /// <summary>
        /// SelectedItem is always updated, but the unit conversion popup opens only for sales
        /// return items with a non-empty attribute option.
        /// </summary>
        protected override void SelectAttributeOptionPopup(UomSelectionPopupParameter item)
        {
            SelectedItem = item;
            if (SelectedItem.Item is CatalogSalesReturnItemViewModel && !string.IsNullOrEmpty(SelectedItem.SelectedAttributeOption))
            {
                // Raised again so the popup rebinds even when the same parameter object is chosen
                // a second time and the setter returned early.
                this.RaisePropertyChanged(() => SelectedItem);
                CurrentBottomPopup = PopupType.UomConversionRate;
                IsPopupVisible = true;
            }
        }

        /// <summary>
        /// Closes the popup and applies the option to the item that SelectAttributeOptionPopup
        /// stored in SelectedItem.
        /// </summary>
        protected override void SelectAttributeOption(string attributeOption)
        {
            IsPopupVisible = false;
            var currentItem = SelectedItem.Item;
            if (currentItem is CatalogSalesReturnItemViewModel)
            {
                (currentItem as CatalogSalesReturnItemViewModel).SelectedVisibleAttributeOption = attributeOption;
            }
        }

        #endregion

        /// <summary>
        /// Name of the cart used for every cart call, item view model and navigation parameter on
        /// this page.
        /// </summary>
        public override string CartName => "SalesReturn";

        #region BottomPopups
        /// <summary>
        /// Toggles visibility rather than just showing the popup; if a popup is already visible,
        /// this call hides it even though the type changes.
        /// </summary>
        private void ToggleSalesReturnDocumentBindingBottomPopup()
        {
            CurrentBottomPopup = PopupType.SalesReturnInvoiceDocumentSelectionView;
            IsPopupVisible = !IsPopupVisible;
        }

        /// <summary>
        /// Used both to open the edit popup after a tap and to close it after a confirm, because
        /// each call flips visibility.
        /// </summary>
        private void ToggleEditSalesReturnMainViewBottomPopup()
        {
            CurrentBottomPopup = PopupType.SalesReturnMainView;
            IsPopupVisible = !IsPopupVisible;
        }

        /// <summary>
        /// The document binding view model is created here, not navigated to, so its lifecycle
        /// calls are made in order: prepare with the product, fill its cache, then appear and
        /// destroy.
        /// </summary>
        private void SimulateViewModelLifecycleEvent(WpProduct product)
        {
            SelectedSalesReturnDocumentBindingViewModel.Prepare(new SalesReturnDocumentBindingParameter(product, CartName));
            SelectedSalesReturnDocumentBindingViewModel.InitializeSourceCacheWithoutObserverPatternForCatalogPage();
            SelectedSalesReturnDocumentBindingViewModel.ViewAppeared();
            SelectedSalesReturnDocumentBindingViewModel.ViewDestroy(true);
        }

        /// <summary>
        /// Filled from the supplier's branches in Initialize; the edit wrapper receives both the
        /// names and the id-name pairs.
        /// </summary>
        public IList<KeyValuePair<int, string>> Branches
        {
            get => _branches;
            private set
            {
                if (Equals(Branches, value))
                {
                    return;
                }

                _branches = value;
                RaisePropertyChanged(() => ByPassDocumentBindingCommand);
                RaisePropertyChanged(() => Branches);
            }
        }

        public SalesReturnDocumentBindingViewModel SelectedSalesReturnDocumentBindingViewModel
        {
            // Created on first read with this page's services and reused afterwards.
            get => _selectedSalesReturnDocumentBindingViewModel ?? (_selectedSalesReturnDocumentBindingViewModel = new SalesReturnDocumentBindingViewModel(ProductIntegrity, ProductRepository, _orderRepository, Cart, _tax));
            set
            {
                if (Equals(_selectedSalesReturnDocumentBindingViewModel, value))
                {
                    return;
                }

                _selectedSalesReturnDocumentBindingViewModel = value;

                RaisePropertyChanged(() => SelectedSalesReturnDocumentBindingViewModel);
            }
        }

        public EditSalesReturnCartItemViewModel SelectedSalesReturnCartLineItem
        {
            get => _selectedSalesReturnCartLineItem;
            set
            {
                if (Equals(_selectedSalesReturnCartLineItem, value))
                {
                    return;
                }

                _selectedSalesReturnCartLineItem = value;

                RaisePropertyChanged(() => SelectedSalesReturnCartLineItem);
            }
        }

        public IBoCatalogItemViewModel CurrentItem
        {
            get => _currentItem;
            set
            {
                if (Equals(_currentItem, value))
                {
                    return;
                }

                _currentItem = value;

                RaisePropertyChanged(() => ByPassDocumentBindingCommand);
                RaisePropertyChanged(() => CurrentItem);
            }
        }
        #endregion

        /// <summary>
        /// Runs inside EnsureSingleNavigationAsync. If the line's return code mode is not valid, it
        /// does nothing and the popup stays open. Otherwise it recalculates the line's price and
        /// quantity, adds it to the cart, refreshes the badge and toggles the popup closed.
        /// </summary>
        public async void AddToCartAfterPressConfirmDuringEditSalesReturnMainViewAsync(CartLineItem item)
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                if (!Cart.IsSalesReturnCodeModeValid(SelectedSalesReturnCartLineItem))
                {
                    return;
                }
                SelectedSalesReturnCartLineItem.RefreshAndUpdatePriceAndQuantityCartLineItem();
                Cart.AddToCart(SelectedSalesReturnCartLineItem.CartLineItem, CartName);
                UpdateCartBadgeQuantity();
                ToggleEditSalesReturnMainViewBottomPopup();
            });
        }

        /// <summary>
        /// Marks the line itself with the bypass flag. When bypassing, the wrapper validates as
        /// NoneWithPrice instead of the page's mode. Branches must already be filled by Initialize.
        /// </summary>
        private void AssignSalesReturnCartLineItem(CartLineItem item, bool isBypassingDocumentBindingMode)
        {
            item.IsBypassingDocumentBinding = isBypassingDocumentBindingMode;
            SelectedSalesReturnCartLineItem = new EditSalesReturnCartItemViewModel(_barcodeScanner, Settings, _lineItemPriceExecutor, ProductIntegrity, Cart, CartName,
                                                                                       Session.CurrentUser, item, ReturnReasons, Branches.Select(x => x.Value).ToArray(), Branches,
                                                                                                                                        shouldDisableUomSelection: false, CanViewPrice, isBypassingDocumentBindingMode ? SalesReturnValidationMode.NoneWithPrice : SalesReturnValidationMode);

        }

        /// <summary>
        /// Sorts branches by name and keeps each id as the key; for example, West (3) and East (7)
        /// become [(7, East), (3, West)].
        /// </summary>
        private void InitializeForToLocations()
        {
            var branches = BranchRepository.GetBranches(CurrentSupplier);
            var branchKeyValuePair = branches.Select(branch => new KeyValuePair<int, string>(branch.Id, branch.Name)).OrderBy(keyValuePairs => keyValuePairs.Value).ToArray();
            Branches = branchKeyValuePair;
        }

        /// <summary>
        /// The badge comes from the cart's total line item count, read with the store's
        /// tax-inclusive display setting.
        /// </summary>
        private void UpdateCartBadgeQuantity()
        {
            var shouldDisplayInTaxPrice = Settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax;
            var totalCartAmount = Cart.GetCartInformation(CartName, shouldDisplayInTaxPrice).TotalLineItem;

            DisplayCartLineItemQuantity = Cart.GetCartBadgeItemQuantity(totalCartAmount);
        }

        /// <summary>
        /// Turns a catalog item into a cart line. For minimum-stock-holding carts the line is
        /// merged into any line with the same SKU and announced with ItemAddedToCart. For other
        /// carts it becomes the line being edited in the main popup.
        /// </summary>
        private void AddToCartNonDocumentBindingMode(IBoCatalogItemViewModel item, bool isBypassingDocumentBindingMode)
        {
            var catalogItemVm = item as CatalogSalesReturnItemViewModel;
            if (isBypassingDocumentBindingMode)
            {
                // When bypassing, a fresh item view model is built; inside this branch its mode is
                // always NoneWithPrice.
                catalogItemVm = new CatalogSalesReturnItemViewModel(catalogItemVm.Product, isBypassingDocumentBindingMode ? SalesReturnValidationMode.NoneWithPrice : SalesReturnValidationMode, CanEditPrice, CartName, _tax, _lineItemPriceExecutor, ProductIntegrity, Settings, Session, _productManager, Cart);
            }

            var product = catalogItemVm.Product;
            var selectedVariation = catalogItemVm.SelectedVariation;
            // With the restriction on, composite products go to the base item selection, skipping
            // this class's SelectItem filter, and no cart line is made.
            if (product.IsComposite && ShouldRestrictCompositeProductInCart)
            {
                base.SelectItem(item);
                return;
            }
            var cartLineItem = catalogItemVm.ToCartItem();
            cartLineItem.UserId = SelectedUser.User?.Id;
            // The catalog item's quantity is reset to the default only after the cart line has
            // been taken from it, so the line keeps the entered quantity.
            catalogItemVm.Quantity = GetDefaultQuantity(product, selectedVariation);

            if (IsMinimumStockHoldingCart)
            {
                Cart.UpdateQuantityOnSameSku(cartLineItem, CartName);
                MessagingCenter.Send<object, CartLineItem>(this, "ItemAddedToCart", cartLineItem);
                UpdateDisplayCartInformation();
            }
            else
            {
                AssignSalesReturnCartLineItem(cartLineItem, isBypassingDocumentBindingMode);
            }

        }

        #region Commands
        /// <summary>
        /// Each of these properties returns a new Command on every read.
        /// </summary>
        public ICommand ToggleSalesReturnDocumentBindingBottomPopupCommand => new Command(ToggleSalesReturnDocumentBindingBottomPopup);

        public ICommand ToggleEditSalesReturnMainViewBottomPopupCommand => new Command(ToggleEditSalesReturnMainViewBottomPopup);

        public ICommand ConfirmCommand => new Command<CartLineItem>((itemId) => AddToCartAfterPressConfirmDuringEditSalesReturnMainViewAsync(itemId));

        public ICommand ByPassDocumentBindingCommand => new Command(ByPassDocumentBinding);

        /// <summary>
        /// Reuses the item stored by AddToCart and switches the open popup to the edit view without
        /// toggling visibility.
        /// </summary>
        private void ByPassDocumentBinding()
        {
            AddToCartNonDocumentBindingMode(_currentItem, true);
            CurrentBottomPopup = PopupType.SalesReturnMainView;
        }
        #endregion

        /// <summary>
        /// After a search, a single match in document binding mode is sent through AddToCart at
        /// once, which opens its document popup. The loading indicator is hidden in every case.
        /// </summary>
        protected override async Task SearchAsync(bool startBarcodeScanning = false)
        {
            await base.SearchAsync(startBarcodeScanning);
            if (Items.Count == 1 && SalesReturnValidationMode == SalesReturnValidationMode.DocumentBinding)
            {
                AddToCart(Items.FirstOrDefault());
            }
            Dialog.HideLoading();
        }

        /// <summary>
        /// Only categories reach the base selection; tapping a product does nothing here, because
        /// products are added through AddToCart.
        /// </summary>
        protected override void SelectItem(IBoCatalogItemViewModel item)
        {
            if (item is CatalogCategoryItemViewModel category)
            {
                base.SelectItem(category);
            }
        }

        /// <summary>
        /// False whenever any settings level on the way is missing.
        /// </summary>
        public bool IsTradeAgreementV2Enabled => Settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled ?? false;

        /// <summary>
        /// The v2 service takes product and variation together as one model, plus the entered
        /// quantity, which GetDefaultQuantity passes as 0.
        /// </summary>
        private decimal GetMinimumStockHoldingQuantityV2(WpProduct product, WpVariation selectedVariation, decimal enteredStockQuantity)
        {
            var tradeAgreementV2Product = new TradeAgreementDependentVariableModel
            {
                Product = product,
                Variation = selectedVariation
            };

            return _tradeAgreementV2Service.GetMinimumStockHoldingQuantity(tradeAgreementV2Product, enteredStockQuantity);
        }
    }
}
