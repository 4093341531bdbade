/*
 * Turns each decoded ZXing barcode into an action chosen by the initial parameter: in ScanOnce
 * mode it hands the raw text back to the caller and closes, in coupon mode it redeems a
 * "couponId,consumerId" code, and otherwise it finds the product and shows a bottom popup or opens
 * the composite item page. Product lookup tries the local repository, then a remote search, then a
 * barcode fetch, and a product is shown only if it passes customer, validity, draft and
 * personalized-catalog visibility checks. A lazily built BoCatalogViewModel supplies branch ids,
 * builds item view models and adds items to the cart. Before it converts products or adds items,
 * it is Prepared with this scanner's cart name. Initialize loads the currency, branch and point
 * configuration and subscribes to the cart message that resets quantities in the open popup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Alvevo.SharedLibrary.Services;
using DynamicData;
using MoreLinq.Extensions;
using MvvmCross.ViewModels;
using Xamarin.Forms;
using ZXing;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// The generic arguments fix the navigation parameter and result types. Every Navigation.Close
    /// call here returns a ScannedBarcodeResult.
    /// </summary>
    public class ZxingBarcodeScannerViewModel : ZxingBarcodeScannerBaseViewModel<ZxingBarcodeScannerParameter, ScannedBarcodeResult>
    {
        /// <summary>
        /// Most of these services are only passed on, either to the lazily created
        /// BoCatalogViewModel or to the count/order item view models built in CreateItemViewModel.
        /// </summary>
        private readonly IBarcodeScannerService _barcodeScanner;
        private readonly IProductIntegrityService _productIntegrity;
        private readonly IProductRepository _productRepository;
        private readonly ISessionService _sessionService;
        private readonly IBranchRepository _branchRepository;
        private readonly IStockCountRepository _stockCountRepository;
        private readonly ITaxService _taxService;
        private readonly ILineItemPriceExecutor _lineItemPriceExecutor;
        private readonly IRewardService _rewardService;
        private readonly ISettingsService _settingsService;
        private readonly ITradeAgreementService _tradeAgreementService;
        private readonly IProductManagerService _productManagerService;
        private readonly ICartIntegrityService _cartIntegrityService;
        private readonly ICartService _cartService;
        private readonly ITaskRepository _taskRepository;
        private readonly IPersonalizedCatalogRepository _personalizedCatalogRepository;
        private readonly IMemoryCacheService _memoryCache;
        private readonly IPersonalizedCatalogService _personalizedCatalog;
        private readonly ICooldownService _cooldownService;
        private readonly ICatalogService _catalogService;
        private readonly IFeeService _shipping;
        private readonly ITradeAgreementV2Service _tradeAgreementV2Service;
        private readonly IDatabaseService _databaseService;
        private PopupType _currentBottomPopup;
        /// <summary>
        /// Starts as an empty instance, so the property and the ItemAddedToCart handler have an
        /// object before the first product popup replaces it.
        /// </summary>
        private SelectedProductItemViewModel _selectedProductItemViewModel = new SelectedProductItemViewModel();
        private WholesaleProductDetailsItemViewModel _wholesaleProductDetailsItemViewModel;
        private BoCatalogViewModel _boCatalogViewModel;
        /// <summary>
        /// Set after BoCatalogViewModel.Initialize has been called in CreateItemViewModel, so later
        /// scans in this scanner skip that call.
        /// </summary>
        private bool _boCatalogViewModelIsInitialized;
        private bool _isCouponSuccessfulPopupVisible;
        private WpConsumerCoupon _coupon;
        /// <summary>
        /// Filled by GetBranchId during Initialize. It is 0 when no customer is selected or no
        /// branch matches. It is used for order prompt history and for the branch of count/order
        /// items.
        /// </summary>
        private int? _currentSelectedCustomerBranchId;
        private string _currencySymbol;
        private WpPointConfiguration _pointConfiguration;

        /// <summary>
        /// Only stores dependencies. Session-dependent state such as the currency, branch and point
        /// configuration is loaded later, in Initialize.
        /// </summary>
        public ZxingBarcodeScannerViewModel(IBarcodeScannerService barcodeScanner,
         IProductRepository productRepository,
      IProductIntegrityService productIntegrity,
      ISessionService sessionService,
            IBranchRepository branchRepository,
            IStockCountRepository stockCountRepository,
            ITaxService taxService,
            ILineItemPriceExecutor lineItemPriceExecutor,
            IRewardService rewardService,
            ISettingsService settingsService,
            ITradeAgreementService tradeAgreementService,
            IProductManagerService productManagerService,
            ICartIntegrityService cartIntegrityService,
            ICartService cartService,
            ITaskRepository taskRepository,
            IPersonalizedCatalogRepository personalizedCatalogRepository,
            IPersonalizedCatalogService personalizedCatalog,
            IMemoryCacheService memoryCacheService,
            ICooldownService cooldownService,
            ICatalogService catalogService,
            IFeeService shipping,
            ITradeAgreementV2Service tradeAgreementV2Service,
            IDatabaseService databaseService)
        {
            _barcodeScanner = barcodeScanner;
            _productRepository = productRepository;
            _productIntegrity = productIntegrity;
            _sessionService = sessionService;
            _branchRepository = branchRepository;
            _stockCountRepository = stockCountRepository;
            _taxService = taxService;
            _lineItemPriceExecutor = lineItemPriceExecutor;
            _rewardService = rewardService;
            _settingsService = settingsService;
            _tradeAgreementService = tradeAgreementService;
            _productManagerService = productManagerService;
            _cartService = cartService;
            _cartIntegrityService = cartIntegrityService;
            _taskRepository = taskRepository;
            _personalizedCatalogRepository = personalizedCatalogRepository;
            _memoryCache = memoryCacheService;
            _personalizedCatalog = personalizedCatalog;
            _cooldownService = cooldownService;
            _catalogService = catalogService;
            _shipping = shipping;
            _tradeAgreementV2Service = tradeAgreementV2Service;
            _databaseService = databaseService;
        }

        /// <summary>
        /// Called from Initialize after the session-derived values are set. The base subscriptions
        /// run first, then this view model registers for "ItemAddedToCart" under its own instance.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            // After an item reaches the cart, the quantity of the matching row in the open popup
            // is zeroed. A free-of-charge line clears only "FOC" rows, and any other line clears
            // only "Order" rows. Example: a line item with a discount of category "Foc" sets FOC
            // rows to 0 and leaves Order rows untouched.
            MessagingCenter.Subscribe<object, CartLineItem>(this, "ItemAddedToCart", (sender, cartItem) =>
            {
                // A null cart item or a null Discounts list counts as not free-of-charge, so Order
                // rows are the ones cleared.
                bool isFoc = cartItem?.Discounts?.Any(d => d.DiscountCategory == "Foc") ?? false;

                foreach (var item in this.SelectedProductItemViewModel.AddToCartItemModels)
                {
                    if (item.Type == "Order" && !isFoc)
                        item.Quantity = 0;

                    if (item.Type == "FOC" && isFoc)
                        item.Quantity = 0;
                }
            });
        }

        public bool CappedAtSupported => false;

        /// <summary>
        /// The coupon-derived texts are empty, and the minimum spend is zero, until UseCouponAsync
        /// stores a redeemed coupon.
        /// </summary>
        public string CouponTileImageUrl => this.Coupon?.TileImageUrl ?? string.Empty;

        public string CouponTitle => this.Coupon?.Title ?? string.Empty;

        public string DateRangeText => this.Coupon?.DateRangeText ?? string.Empty;

        private decimal MinimumSpending => this.Coupon?.MinimumAmount ?? decimal.Zero;

        /// <summary>
        /// The prefix of this name picks the flow. "MainCart…" and
        /// "take_count_take_order.OrderPrompt.…" carts open product popups, while other carts just
        /// return the scanned code.
        /// </summary>
        public string CartName => this.InitialParameter.CartName;

        /// <summary>
        /// Selects which bottom popup template is shown. This setter, like the other setters here,
        /// raises PropertyChanged only when the value actually changes.
        /// </summary>
        public PopupType CurrentBottomPopup
        {
            get => this._currentBottomPopup;
            set
            {
                if (this._currentBottomPopup == value)
                {
                    return;
                }

                this._currentBottomPopup = value;
                this.RaisePropertyChanged(nameof(this.CurrentBottomPopup));
            }
        }

        /// <summary>
        /// Replacing the popup's model also raises AddToCartCommand, because that getter builds a
        /// new command on each read and bindings must fetch it again.
        /// </summary>
        public SelectedProductItemViewModel SelectedProductItemViewModel
        {
            get => this._selectedProductItemViewModel;
            set
            {
                if (Equals(this._selectedProductItemViewModel, value))
                {
                    return;
                }

                this._selectedProductItemViewModel = value;
                this.RaisePropertyChanged(nameof(this.AddToCartCommand));
                this.RaisePropertyChanged(nameof(this.SelectedProductItemViewModel));
            }
        }

        public WholesaleProductDetailsItemViewModel WholesaleProductDetailsItemViewModel
        {
            get => this._wholesaleProductDetailsItemViewModel;
            set
            {
                if (Equals(this._wholesaleProductDetailsItemViewModel, value))
                {
                    return;
                }

                this._wholesaleProductDetailsItemViewModel = value;
                this.RaisePropertyChanged(nameof(this.WholesaleProductDetailsItemViewModel));
            }
        }

        /// <summary>
        /// Created on first read from the services this view model already holds, and then reused
        /// for wholesale popups, item view model creation, composite navigation and adding to the
        /// cart.
        /// </summary>
        public BoCatalogViewModel BoCatalogViewModel
        {
            get
            {
                return this._boCatalogViewModel ??= new BoCatalogViewModel(
                  _tradeAgreementService,
                  _cooldownService,
                  _catalogService,
                  _taxService,
                  _cartIntegrityService,
                  _lineItemPriceExecutor,
                  _rewardService,
                  _shipping,
                  _personalizedCatalog,
                  _productRepository,
                  _personalizedCatalogRepository,
                  _productIntegrity,
                  _branchRepository,
                  _cartService,
                  _productManagerService,
                  _tradeAgreementV2Service,
                  _databaseService);
            }
            // An assigned instance also re-raises both cart commands, since they act through this
            // catalog view model.
            set
            {
                if (Equals(this._boCatalogViewModel, value))
                {
                    return;
                }

                this._boCatalogViewModel = value;
                this.RaisePropertyChanged(nameof(this.AddToCartCommand));
                this.RaisePropertyChanged(nameof(this.AddWholesaleProductToCartCommand));
                this.RaisePropertyChanged(nameof(this.BoCatalogViewModel));
            }
        }

        private bool BoCatalogViewModelIsInitialized
        {
            get => this._boCatalogViewModelIsInitialized;
            set
            {
                if (this._boCatalogViewModelIsInitialized == value)
                {
                    return;
                }

                this._boCatalogViewModelIsInitialized = value;
                this.RaisePropertyChanged(nameof(this.BoCatalogViewModelIsInitialized));
            }
        }

        /// <summary>
        /// Example: symbol "$" and a minimum of 1234.5 give "$ 1,234.50" under a culture that uses
        /// comma grouping. With no coupon, the result is "$ 0.00".
        /// </summary>
        public string MinimumSpendingText => $"{this.CurrencySymbol} {this.MinimumSpending:N2}";

        /// <summary>
        /// Set to true after a successful redemption. While it is true, TryScanningBarcodeAsync
        /// ignores every new scan until the dismiss command clears it.
        /// </summary>
        public bool CouponSuccessfulPopupVisible
        {
            get => this._isCouponSuccessfulPopupVisible;
            private set
            {
                if (this._isCouponSuccessfulPopupVisible == value)
                {
                    return;
                }

                this._isCouponSuccessfulPopupVisible = value;
                this.RaisePropertyChanged(nameof(this.CouponSuccessfulPopupVisible));
            }
        }

        /// <summary>
        /// A new coupon refreshes every display property derived from it, including the
        /// minimum-spending text.
        /// </summary>
        private WpConsumerCoupon Coupon
        {
            get => this._coupon;
            set
            {
                if (Equals(this._coupon, value))
                {
                    return;
                }

                this._coupon = value;
                this.RaisePropertyChanged(nameof(this.CouponTileImageUrl));
                this.RaisePropertyChanged(nameof(this.CouponTitle));
                this.RaisePropertyChanged(nameof(this.DateRangeText));
                this.RaisePropertyChanged(nameof(this.MinimumSpending));
                this.RaisePropertyChanged(nameof(this.MinimumSpendingText));
                this.RaisePropertyChanged(nameof(this.Coupon));
            }
        }

        public int? CurrentSelectedCustomerBranchId
        {
            get => this._currentSelectedCustomerBranchId;

            private set
            {
                if (this._currentSelectedCustomerBranchId == value)
                {
                    return;
                }

                this._currentSelectedCustomerBranchId = value;
                this.RaisePropertyChanged(nameof(this.CurrentSelectedCustomerBranchId));
            }
        }

        /// <summary>
        /// A new command is built on each read. ShowProductDetailsPopUp hands it to the popup model
        /// as its CatalogAddToCartCommand.
        /// </summary>
        public ICommand AddToCartCommand => new Xamarin.Forms.Command<IBoCatalogItemViewModel>((item) =>
        {
            this.AddToCart(item);
        });

        /// <summary>
        /// Compared ordinally. A change also refreshes MinimumSpendingText, which embeds the
        /// symbol.
        /// </summary>
        public string CurrencySymbol
        {
            get => this._currencySymbol;
            private set
            {
                if (string.Equals(this._currencySymbol, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._currencySymbol = value;
                this.RaisePropertyChanged(nameof(this.MinimumSpendingText));
                this.RaisePropertyChanged(nameof(this.CurrencySymbol));
            }
        }

        private WpPointConfiguration PointConfiguration
        {
            get => this._pointConfiguration;
            set
            {
                if (Equals(this._pointConfiguration, value))
                {
                    return;
                }

                this._pointConfiguration = value;
                this.RaisePropertyChanged(nameof(this.PointConfiguration));
            }
        }

        /// <summary>
        /// Builds a new command on each read, bound to the wholesale popup's add action.
        /// </summary>
        public ICommand AddWholesaleProductToCartCommand => new Xamarin.Forms.Command<WholesaleProductDetailsItemViewModel>(this.AddWholesaleProductToCart);

        public ICommand ClosePopupCommand => new Xamarin.Forms.Command(() =>
        {
            this.ClosePopUp();
        });

        public ICommand DismissCouponSuccessfulPopupCommand => new Xamarin.Forms.Command(() =>
        {
            this.CloseCouponSuccessfulPopup();
        });

        /// <summary>
        /// Navigates to history first and then closes the scanner, so the history page opens before
        /// this view is removed.
        /// </summary>
        public ICommand OpenHistoryPageCommand => new Xamarin.Forms.Command(
            async () => await this.GoToHistoryPageAsync());

        /// <summary>
        /// Entry point for each decoded frame. It ignores empty reads and scans made while the
        /// coupon success popup is up, and then dispatches on the scanning mode.
        /// </summary>
        protected override async Task TryScanningBarcodeAsync(Result result)
        {
            try
            {
                // While the success popup is up, another coupon code must not be redeemed behind
                // it, so the scan is dropped.
                if (this.CouponSuccessfulPopupVisible)
                {
                    return;
                }

                // A null result yields empty text, and the next check returns before result.Text
                // is used below.
                var text = result?.Text ?? string.Empty;
                text = text.Trim();

                if (string.IsNullOrEmpty(text))
                {
                    return;
                }

                // With no initial parameter, the mode falls back to ScanOnce. In that mode the
                // raw, untrimmed text goes to the caller's handler and the scanner closes with it.
                switch (this.InitialParameter?.ScanningMode ?? ScanningMode.ScanOnce)
                {
                    case ScanningMode.ScanOnce:
                        // The caller's handler runs before the view closes, and the same untrimmed
                        // text is also placed in the close result.
                        this.InitialParameter?.ResultHandler?.Invoke(result.Text);
                        await this.Navigation.Close(this, new ScannedBarcodeResult()
                        {
                            ScannedBarcodeString = result.Text,
                            IsBarcodeScanned = true
                        });
                        break;

                    default:
                        // Coupon mode is checked before the product popup state, so coupons are
                        // redeemed even while a product popup is open.
                        if (this.InitialParameter?.IsScanningCoupon ?? false)
                        {
                            await this.UseCouponAsync(text);
                            break;
                        }

                        // While a product popup is open, further scans are dropped so the popup's
                        // contents are not replaced mid-edit.
                        if (this.IsPopupVisible)
                        {
                            break;
                        }

                        // Only main carts and order-prompt carts look the product up in the
                        // scanner. Any other cart receives the scanned code and the scanner
                        // closes.
                        if (this.CartName.StartsWith("MainCart") || this.CartName.StartsWith("take_count_take_order.OrderPrompt."))
                        {
                            this.EnablePopUp(result.Text);
                        }
                        else
                        {
                            await this.Navigation.Close(this, new ScannedBarcodeResult()
                            {
                                ScannedBarcodeString = result.Text,
                                IsBarcodeScanned = true
                            });
                        }

                        break;
                }
            }
            catch (Exception exception)
            {
                // Any exception from the dispatch is handled here, so a failed scan does not
                // escape the frame callback.
                await this.HandleExceptionAsync(exception, false);
            }
        }

        /// <summary>
        /// Runs the lookup in the background and shows one of three outcomes: an alert, a popup, or
        /// navigation to the composite page.
        /// </summary>
        private void EnablePopUp(string input)
        {
            this.RunInBackground(async () =>
            {
                // The interpolation turns a null input into an empty string, which the next check
                // rejects.
                var barcode = $"{input}".Trim();

                if (string.IsNullOrWhiteSpace(barcode))
                {
                    return;
                }

                var scannedUom = string.Empty;
                // The part after the first hyphen is read as a unit of measure. Example:
                // "P100-ctn" gives "CTN", and "A-B-C" gives "B".
                if (barcode.Contains("-"))
                {
                    scannedUom = barcode.Split("-")[1].ToUpper();
                }

                var supplier = this.CurrentSupplier;
                var rawProducts = this._productRepository.GetProductsByBarcodeOrSku(supplier, barcode);
                // The local repository result is replaced only when it is empty. See
                // InvokeApiAndMergeAsync for the fallback order.
                rawProducts = await this.InvokeApiAndMergeAsync(barcode, rawProducts);

                // The first product whose parent SKU, a variation SKU or a barcode matches is
                // taken. SKUs are compared upper-cased, but barcodes are compared exactly as
                // scanned. No products, or none that matches, means the code is unknown.
                var product = rawProducts?.FirstOrDefault(p =>
                  p.Sku.Equals(barcode.ToUpper()) ||
                  p.Variations.Any(v => v.Sku == barcode.ToUpper()) ||
                  p.Barcodes.Contains(barcode));

                if (product == null)
                {
                    this.Dialog.Alert(
                    AppResource.InvalidCodeMessage,
                    AppResource.ProductDoesntExist,
                    AppResource.Close);
                    return;
                }

                // Three ways the scan can identify the product: one of its barcodes, a variation
                // SKU, or the parent SKU. All but the barcode check compare the scan upper-cased.
                var hasVariationFromScannedBarcode = product.Barcodes.Contains(barcode);

                var scannedIsVariation = product.Variations.Any(v => v.Sku == barcode.ToUpper());

                var scannedIsParentProduct = product.Sku == barcode.ToUpper();

                if (!scannedIsVariation)
                {
                    // HDY-3078 need to skip checking scanning of parent uom if variation is not scanned
                    scannedUom = string.Empty;
                }

                // For a barcode match, the unit comes from the variation whose Barcode equals the
                // upper-cased scan, taken as the SKU part after its first hyphen. Example:
                // variation SKU "P100-box" with barcode "12345" gives "BOX". No matching variation
                // gives an empty unit.
                if (hasVariationFromScannedBarcode)
                {
                    scannedUom = product.Variations.FirstOrDefault(v => v.Barcode == barcode.ToUpper())?.Sku.Split("-")[1].ToUpper() ?? string.Empty;
                }

                // Order-prompt carts accept only products that pass the service's
                // composite-or-bundle check for take-count-take-order.
                if (this.CartName.StartsWith("take_count_take_order.OrderPrompt.") && !ProductIntegrityService.IsValidCompositeOrBundleProductForTakeCountTakeOrder(product))
                {
                    this.Dialog.Alert(
                    AppResource.InvalidCodeMessage,
                    AppResource.ProductNotFound,
                    AppResource.Close);
                    return;
                }

                // The visibility check runs after the cart-specific check, and it shows the same
                // not-found alert.
                if (this.ProductIsNotVisibleToUser(product))
                {
                    this.Dialog.Alert(
                      AppResource.InvalidCodeMessage,
                      AppResource.ProductNotFound,
                      AppResource.Close);

                    return;
                }

                // Checked in order: wholesale first, then variable or bundle, then composite. A
                // product that is none of these produces no popup and no navigation.
                if (product.IsWholesale)
                {
                    this.ShowWholesaleProductDetailsPopUp(product);
                }
                else if (product.IsVariable || product.IsBundle)
                {
                    this.ShowProductDetailsPopUp(product, scannedUom);
                }
                else if (product.IsComposite)
                {
                    this.NavigateToCompositePage(product, scannedUom);
                }
            });
        }

        /// <summary>
        /// Builds a fresh popup model for a variable or bundle product and then shows it. The UOM
        /// list starts at the scanned unit when that unit is one of the options.
        /// </summary>
        private void ShowProductDetailsPopUp(WpProduct scannedProduct, string scannedUom)
        {
            var itemViewModel = this.CreateItemViewModel(scannedProduct, this.CartName, scannedUom);
            var uomConversionItems = this.GetProductUomConverionItems(scannedProduct, scannedUom);

            // Segments passed to the popup: "Count" unless the cart is an order prompt, plus "FOC"
            // for bundles. Example: a bundle in an order-prompt cart gets only ["FOC"].
            var segmentItems = new List<string>();
            if (!this.CartName.StartsWith("take_count_take_order.OrderPrompt."))
            {
                segmentItems.Add("Count");
            }

            if (scannedProduct.IsBundle)
            {
                segmentItems.Add("FOC");
            }

            // Assigning through the property raises change notifications, so the view binds to the
            // new model before it is filled.
            this.SelectedProductItemViewModel = new SelectedProductItemViewModel(segmentItems);
            this.SelectedProductItemViewModel.SelectedOrderPromptHistoryViewModelToView.Clear();
            this.SelectedProductItemViewModel.CatalogAddToCartCommand = this.AddToCartCommand;

            // Main carts then have their product segments replaced with just "Overview".
            if (this.CartName.StartsWith("MainCart"))
            {
                this.SelectedProductItemViewModel.ProductSegmentItems = new ObservableCollection<string> { "Overview" };
            }

            // Must follow the model setup above, because it fills the model that was just created
            // with the product, its item view model and the UOM items.
            this._productIntegrity.InitializeSelectedProductItemViewModel(this.SelectedProductItemViewModel, scannedProduct, itemViewModel, uomConversionItems);

            // The popup type is set before ShowPopup so that the matching template is shown when
            // the popup opens.
            this.CurrentBottomPopup = PopupType.ProductDetails;
            this.ShowPopup();
        }

        /// <summary>
        /// Wholesale products get their own popup model. It is built with the catalog view model's
        /// branch id, the currency symbol, the catalog's price-hiding setting for this app type,
        /// and the cart name.
        /// </summary>
        private void ShowWholesaleProductDetailsPopUp(WpProduct scannedProduct)
        {
            int branchId = this.BoCatalogViewModel.GetBranchIdForItemViewModel();
            this.WholesaleProductDetailsItemViewModel = new WholesaleProductDetailsItemViewModel(scannedProduct, branchId, this.Settings.CurrencySymbol, this.Settings.CloudSettings.SettingsCatalog.IsHidingPrice(AppConfiguration.Type),
                this.CartName);

            this.CurrentBottomPopup = PopupType.WholesaleProductDetails;
            this.ShowPopup();
        }

        /// <summary>
        /// Composite products open the item details page instead of a popup. The catalog view model
        /// is Prepared and told the view appeared before navigating.
        /// </summary>
        private void NavigateToCompositePage(WpProduct scannedProduct, string scannedUom)
        {
            var itemViewModel = this.CreateItemViewModel(scannedProduct, this.CartName, scannedUom);

            var parameter = new ItemDetailsParameter()
            {
                CartName = this.CartName,
                Product = ((IProductCatalogItem)itemViewModel).Product,
            };

            var catalogParameter = new CatalogParameter()
            {
                CartName = this.CartName,
            };

            this.BoCatalogViewModel.Prepare(catalogParameter);
            this.BoCatalogViewModel.ViewAppeared();

            // Navigation runs in the background through EnsureSingleNavigationAsync, after the
            // catalog view model has been prepared.
            this.RunInBackground(async () =>
            {
                await this.EnsureSingleNavigationAsync(async () =>
                  await this.Navigation.Navigate<ItemDetailsViewModel, ItemDetailsParameter>(parameter));
            });
        }

        /// <summary>
        /// Returns a count/order item for order-prompt carts, and otherwise asks the shared catalog
        /// view model to convert the product. The scanned unit is passed to either path.
        /// </summary>
        private IBoCatalogItemViewModel CreateItemViewModel(WpProduct product, string cartName, string scannedUom)
        {
            var user = this._sessionService.CurrentUser;
            var canEditPrices = this._sessionService.CurrentUser.Can("edit_prices");
            var canReadPriceHistory = this._sessionService.CurrentUser.Can("read_price_histories");
            var orderPromptHistory = this._stockCountRepository.GetOrderPromptHistory(this.CurrentSupplier, this.CurrentSelectedCustomerBranchId);
            // True when any enabled task has the type "take_stock_count".
            var hasEnabledTasks = this._taskRepository.GetAvailableEnabledTask().Any(i => i.TaskType == "take_stock_count");
            if (cartName.StartsWith("take_count_take_order.OrderPrompt."))
            {
                // GetBranchId returns 0 rather than null, so the cart's own branch is used only
                // while the id has not been assigned.
                int currentCartBranchId = this.CurrentSelectedCustomerBranchId ?? this._cartService.GetCartFromBranchId(this.CartName);

                return new CatalogCountOrderItemViewModel(
                  product,
                  currentCartBranchId,
                  user,
                  canEditPrices,
                  canReadPriceHistory,
                  hasEnabledTasks,
                  this._sessionService.CurrentUser.Can("create_stock_counts_and_sales_orders_with_minimum_stock_holding"),
                  orderPromptHistory,
                  this._taxService,
                  this._lineItemPriceExecutor,
                  this._rewardService,
                  this._settingsService,
                  this._tradeAgreementService,
                  this._productIntegrity,
                  this._productManagerService,
                  this._cartIntegrityService,
                  this._cartService,
                  this.Session,
                  this._databaseService,
                  cartName,
                  this.PointConfiguration,
                  scannedUom);
            }
            else
            {
                // The branch id is read before Prepare. After that, the catalog view model is
                // prepared with scanning and searching disabled, so it does not start its own
                // scanner or search.
                var branchId = this.BoCatalogViewModel.GetBranchIdForItemViewModel();

                this.BoCatalogViewModel.Prepare(new CatalogParameter()
                {
                    CartName = this.CartName,
                    ShouldStartScanningImmediately = false,
                    ShouldStartSearchingImmediately = false
                });

                // Initialize runs at most once per scanner instance, tracked by the flag. Prepare
                // still runs on every call so the cart name stays current.
                if (!this.BoCatalogViewModelIsInitialized)
                {
                    this.BoCatalogViewModel.Initialize();
                    this.BoCatalogViewModelIsInitialized = true;
                }

                var tradeAgreementValidationModel = this.BoCatalogViewModel.GetTradeAgreementValidationModel();
                return this.BoCatalogViewModel.ToItemViewModel(product, branchId, user, scannedUom, tradeAgreementValidationModel);
            }
        }

        /// <summary>
        /// Returns an empty collection when the product has no visible attribute. Otherwise it
        /// returns the conversion items of the first visible attribute, with a default option
        /// chosen as shown below.
        /// </summary>
        private ObservableCollection<UomConversionItem> GetProductUomConverionItems(WpProduct product, string defaultUom)
        {
            var firstVisibleProductAttribute = this._productIntegrity.GetFirstVisibleProductAttribute(product, false);
            if (firstVisibleProductAttribute == null)
            {
                return new ObservableCollection<UomConversionItem>();
            }

            var visibleName = firstVisibleProductAttribute.Name;
            var visibleOptions = firstVisibleProductAttribute.Options;
            var defaultOption = this._productIntegrity.GetDefaultAttributeOption(product, firstVisibleProductAttribute);
            // A scanned unit overrides the service's default only if it is one of the options.
            // Example: options ["PCS","CTN"] with "CTN" gives "CTN", while "BOX" keeps the service
            // default.
            if (defaultUom != string.Empty && visibleOptions.Contains(defaultUom))
            {
                defaultOption = defaultUom;
            }

            var uomConversionItems = this._productIntegrity.GetUomConversionItemsOfProduct(product, visibleOptions, visibleName, defaultOption).ToObservableCollection();

            return uomConversionItems;
        }

        /// <summary>
        /// Prepares the catalog view model for this cart and marks it as appeared, then adds the
        /// item through it and closes the popup.
        /// </summary>
        private void AddWholesaleProductToCart(WholesaleProductDetailsItemViewModel item)
        {
            this.BoCatalogViewModel.Prepare(new CatalogParameter()
            {
                CartName = this.CartName
            });

            this.BoCatalogViewModel.ViewAppeared();
            this.BoCatalogViewModel.AddWholesaleProductToCart(item);
            this.ClosePopUp();
        }

        /// <summary>
        /// Hides the product when any one of four checks fails: visible to the selected customer,
        /// currently valid, not a draft, and visible in the personalized catalog.
        /// </summary>
        private bool ProductIsNotVisibleToUser(WpProduct product)
        {
            var isNotVisibleToSelectedCustomer = !product.IsVisibleToUser(this.Session.SelectedCustomer);
            var isNotValidNow = !product.IsValidNow();
            var isDraft = product.Status == "draft";

            var productVisibilities = this.GetProductVisibilities(this.Session.Supplier);
            var productTags = product.Tags.Select(t => t.Id).ToList();
            // A rule matches the product by its id, or as a group rule whose id is one of the
            // product's tag ids. The default visibility comes from the first match in list order,
            // and is true when nothing matches.
            var productVisibility = productVisibilities
              .Where(x => x.Id == product.Id || (x.IsProductGroupVisibility && productTags.Contains(x.Id)))
              .FirstOrDefault()?.DefaultVisibility ?? true;
            // Items from every matching rule are combined. Example: for product 10 tagged [3,7], a
            // group rule with id 7 and a rule with id 10 both contribute their items, and the
            // default comes from whichever rule is listed first.
            var visibilities = productVisibilities.Where(x => x.Id == product.Id || (x.IsProductGroupVisibility && productTags.Contains(x.Id)));
            var productVisibilityResult = visibilities?.SelectMany(x => x.Items).ToList();
            productVisibilityResult ??= new List<WpProductVisibility>();
            var isNotVisibleToPersonalizedCatalog = !this._personalizedCatalog
              .IsProductVisibleToUser(this.Session.SelectedCustomer,
                productVisibilityResult,
                productVisibility);
            return isNotVisibleToSelectedCustomer || isNotValidNow || isDraft || isNotVisibleToPersonalizedCatalog;
        }

        private void ClosePopUp()
        {
            this.IsPopupVisible = false;
        }

        private void CloseCouponSuccessfulPopup()
        {
            this.CouponSuccessfulPopupVisible = false;
        }

        /// <summary>
        /// Uses the "product_visibilities" cache entry when it exists. Otherwise it reads from the
        /// repository, and this method does not store that result in the cache.
        /// </summary>
        private IList<ProductVisibilities> GetProductVisibilities(Supplier supplier)
        {
            if (!this._memoryCache.ContainsKey("product_visibilities"))
            {
                return this._personalizedCatalogRepository.GetProductVisibilities(supplier).ToList();
            }
            else
            {
                return this._memoryCache.GetObject("product_visibilities", new List<ProductVisibilities>());
            }
        }

        /// <summary>
        /// Looks up the branch only when a customer is selected. It returns 0 when there is no
        /// customer or no branch is found.
        /// </summary>
        private int GetBranchId()
        {
            var hasFromBranch = this._cartService.HasFromBranch(this.CartName);
            var hasSelectedCustomer = this.Session.SelectedCustomer != null;
            WpBranch branch = null;

            if (hasSelectedCustomer)
            {
                branch = this._branchRepository.GetBranchBasedOnUserAndAgentCode(
                  this.CurrentSupplier,
                  this._sessionService.SelectedCustomer);
            }

            return branch?.Id ?? 0;
        }

        /// <summary>
        /// Acts only while a popup is visible. Order-prompt carts go straight to the cart service,
        /// while other carts go through the prepared catalog view model. The popup stays open after
        /// adding.
        /// </summary>
        protected void AddToCart(IBoCatalogItemViewModel item)
        {
            if (this.IsPopupVisible)
            {
                if (this.CartName.StartsWith("take_count_take_order.OrderPrompt."))
                {
                    // Turns on database saving for this cart service add.
                    this._cartService.ShouldPreventSavingCartToDatabase = false;
                    this._cartService.AddToCart(item, this.CartName, this.SelectedProductItemViewModel);
                }
                else
                {
                    var parameter = new CatalogParameter()
                    {
                        CartName = this.CartName,
                    };

                    this.BoCatalogViewModel.Prepare(parameter);
                    this.BoCatalogViewModel.ViewAppeared();

                    this.BoCatalogViewModel.AddItemToCart(item);
                }
            }
        }

        /// <summary>
        /// Returns the first non-empty product source in this order: the local results, a remote
        /// search, then a barcode fetch. The barcode fetch is tried a second time when the first
        /// returns nothing.
        /// </summary>
        private async Task<IList<WpProduct>?> InvokeApiAndMergeAsync(string barcode, IList<WpProduct>? rawProducts)
        {
            try
            {
                var searchMode = this.Session.Supplier;

                // A null local result becomes an empty list, so the emptiness checks and the
                // search call get a list.
                rawProducts ??= new List<WpProduct>();
                if (!rawProducts.IsNullOrEmpty())
                {
                    return rawProducts;
                }

                rawProducts = await this._productRepository.FetchAndCacheProductsUsingSearchAsync(this.CurrentSupplier, barcode, rawProducts);
                if (!rawProducts.IsNullOrEmpty())
                {
                    return rawProducts;
                }

                rawProducts = await this._productRepository.FetchAndCacheProductUsingBarcodeAsync(this.CurrentSupplier, barcode);
                if (rawProducts.IsNullOrEmpty())
                {
                    rawProducts = await this._productRepository.FetchAndCacheProductUsingBarcodeAsync(this.CurrentSupplier, barcode);
                }
            }
            catch (Exception exception)
            {
                // If a fetch throws, the exception is handled and the method returns the last list
                // assigned before the failure.
                this.HandleExceptionAsync(exception, false);
            }

            return rawProducts;
        }

        /// <summary>
        /// Expects "couponId,consumerId", both integers. Example: "42,1007" redeems coupon 42 for
        /// consumer 1007. Extra segments are ignored, and "42,,1007" also works because empty
        /// entries are removed.
        /// </summary>
        private async Task<bool> UseCouponAsync(string text)
        {
            try
            {
                text = (text ?? "").Trim();
                this.Dialog.ToastDebugInfo(text);

                var segments = text.Split(",", StringSplitOptions.RemoveEmptyEntries) ?? new string[0];
                // A single value such as "42" has fewer than two segments, so it is rejected as an
                // invalid code.
                if (segments.Length < 2)
                {
                    await this.Dialog.AlertAsync(AppResource.InvalidCode);
                    return false;
                }

                var couponToken = segments[0];
                var userToken = segments[1];

                // int.TryParse with default styles allows surrounding spaces, so "42, 1007"
                // parses. A non-numeric token such as "a,1" is rejected.
                if (!int.TryParse(couponToken, out var couponId) || !int.TryParse(userToken, out var consumerId))
                {
                    await this.Dialog.AlertAsync(AppResource.InvalidCode);
                    return false;
                }

                var user = this.Session.CurrentUser;
                // The current user is recorded as the fulfiller. Without a user, the id sent is 0.
                var fulfillerId = user?.Id ?? 0;
                this.Dialog.AlertDebugInfo($"todo: USE COUPON, couponId:[{couponId}], consumerId:[{consumerId}], fulfillerId:[{fulfillerId}]");
                var result = await this.FetchService.UseCouponAsync(this.CurrentSupplier, consumerId, fulfillerId, couponId);
                if (!result.IsSuccessful)
                {
                    this.Dialog.Alert(AppResource.FailOnUsingCoupon);
                    return false;
                }

                // Storing the coupon refreshes its tile, title, date range and minimum-spend texts
                // before the success popup is shown.
                this.Coupon = result.Coupon;

                var successfullyUsedCouponId = result?.Coupon?.Id ?? 0;
                var usedPoint = result?.UsedPoint ?? 0;
                this.Dialog.AlertDebugInfo($"todo: USE COUPON SUCCESSFUL, couponId:[{successfullyUsedCouponId}], usedPoint:[{usedPoint}]");
                // Showing the success popup also blocks further scans until the user dismisses it.
                this.CouponSuccessfulPopupVisible = true;

                return true;
            }
            catch (Exception exception)
            {
                // After handling the exception, the user is also shown the invalid-code alert, and
                // the redemption counts as failed.
                await this.HandleExceptionAsync(exception, true);
                await this.Dialog.AlertAsync(AppResource.InvalidCode);
                return false;
            }
        }

        /// <summary>
        /// In ScanOnce mode, backing out closes with IsBarcodeScanned false, so the caller can tell
        /// a cancel from a scan. Other modes do not close from here. The method always returns
        /// true.
        /// </summary>
        public override bool OnBack()
        {
            if (this.InitialParameter.ScanningMode == ScanningMode.ScanOnce)
            {
                this.RunInBackground(async () =>
                {
                    await this.Navigation.Close(this, new ScannedBarcodeResult()
                    {
                        IsBarcodeScanned = false
                    });
                });
            }

            return true;
        }

        private async Task GoToHistoryPageAsync()
        {
            await this.Navigation.GoToHistoryPageAsync(false, null);
            await this.Navigation.Close(this);
        }

        /// <summary>
        /// Resets the scanning flag, loads the session-derived values and subscribes to events,
        /// then picks the scan options. Exceptions are handled, and the base Initialize still runs
        /// afterwards.
        /// </summary>
        public override Task Initialize()
        {
            try
            {
                this.IsScanningBarcode = false;

                this.CurrencySymbol = this.Settings.CurrencySymbol ?? string.Empty;
                // Stored before SubscribeToEvents and before any scan, because CreateItemViewModel
                // reads it for order prompt history and the count/order branch.
                this.CurrentSelectedCustomerBranchId = this.GetBranchId();
                this.PointConfiguration = this._sessionService.CurrentPointConfiguration;

                this.SubscribeToEvents();

                var delayBetweenAnalyzingFramesEntry = InitialParameter.DelayBetweenAnalyzingFramesEntry;
                var initialDelayBeforeAnalyzingFrames = InitialParameter.InitialDelayBeforeAnalyzingFrames;
                // Custom frame delays are used only when both values are positive. Example: 500
                // and 1000 use the given delays, while 0 and 1000 fall back to the scanner's
                // defaults.
                this.AdjustableScanningOptions = initialDelayBeforeAnalyzingFrames > 0 && delayBetweenAnalyzingFramesEntry > 0
                  ? this._barcodeScanner.GetAdjustableScanningOptions(delayBetweenAnalyzingFramesEntry, initialDelayBeforeAnalyzingFrames)
                  : this._barcodeScanner.GetAdjustableScanningOptions();
            }
            catch (Exception exception)
            {
                this.HandleException(exception, true);
            }

            return base.Initialize();
        }
    }
}
