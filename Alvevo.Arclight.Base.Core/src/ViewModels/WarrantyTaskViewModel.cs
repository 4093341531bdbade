/*
 * Runs a scan screen that finds a sales-return item from a serial number, either scanned as a
 * barcode or typed in, and can add that item to the sales-return cart. A scan or
 * InputSerialNumberManuallyCommand calls SearchWithSerialNumberAsync, which calls
 * GetProductFromApiAsync. That method first runs FetchAndCacheAsync to fill DocumentLine, Order
 * and Products, then picks the product whose variation SKU matches the document line's SKU and
 * unit. UpdateViewModelProperty copies the result into the bound properties and opens the popup,
 * and ReturnCommand turns SelectedProduct and DocumentLine into a cart line and opens the cart.
 * Lookup failures show an alert through PanelAlert instead of throwing, except WpException codes
 * other than 404.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.PopupPanelItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Exceptions;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using MvvmCross.ViewModels;
using Xamarin.Forms;
using ZXing;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// Receives a WarrantyParameter and closes with a ScannedBarcodeResult; OnBack closes it with
    /// IsBarcodeScanned set to false.
    /// </summary>
    public class WarrantyTaskViewModel : ZxingBarcodeScannerBaseViewModel<WarrantyParameter, ScannedBarcodeResult>
    {
        /// <summary>
        /// The first five services are passed on to each CatalogSalesReturnItemViewModel built in
        /// CreateProductItemViewModel, and _cartService also adds the line. _barcodeScanner is read
        /// once, in the constructor, and _orderRepository only in Initialize.
        /// </summary>
        private readonly ITaxService _tax;
        private readonly ILineItemPriceExecutor _lineItemPriceExecutor;
        private readonly IProductManagerService _productManager;
        private readonly IProductIntegrityService _productIntegrity;
        private readonly ICartService _cartService;
        private readonly IBarcodeScannerService _barcodeScanner;
        private readonly IOrderRepository _orderRepository;

        private bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }

            set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        /// <summary>
        /// Holds the SKU of the matched variation, taken from the document line's SKU and unit, not
        /// a product-level SKU.
        /// </summary>
        private string _productSku;

        public string ProductSku
        {
            get { return _productSku; }

            set
            {
                if (string.Equals(_productSku, value, StringComparison.Ordinal))
                    return;

                _productSku = value;
                RaisePropertyChanged(() => ProductSku);
            }
        }

        private string _productName;
        public string ProductName
        {
            get { return _productName; }

            set
            {
                if (string.Equals(_productName, value, StringComparison.Ordinal))
                    return;

                _productName = value;
                RaisePropertyChanged(() => ProductName);
            }
        }

        private string _productImageUrl;

        public string ProductImageUrl
        {
            get { return _productImageUrl; }

            set
            {
                if (string.Equals(_productImageUrl, value, StringComparison.Ordinal))
                    return;

                _productImageUrl = value;
                RaisePropertyChanged(() => ProductImageUrl);
            }
        }

        /// <summary>
        /// Set in UpdateViewModelProperty only when the document line is an invoice, together with
        /// CompanyName and PurchaseDate.
        /// </summary>
        private string _invoiceNumber;

        public string InvoiceNumber
        {
            get { return _invoiceNumber; }

            set
            {
                if (string.Equals(_invoiceNumber, value, StringComparison.Ordinal))
                    return;

                _invoiceNumber = value;
                RaisePropertyChanged(() => InvoiceNumber);
            }
        }

        private string _companyName;

        public string CompanyName
        {
            get { return _companyName; }

            set
            {
                if (string.Equals(_companyName, value, StringComparison.Ordinal))
                    return;

                _companyName = value;
                RaisePropertyChanged(() => CompanyName);
            }
        }

        /// <summary>
        /// Bound to the manual entry field and overwritten with each accepted scan's text;
        /// ReturnScannedItem adds its current value to the cart line's serial numbers.
        /// </summary>
        private string _serialNumber;

        public string SerialNumber
        {
            get { return _serialNumber; }

            set
            {
                if (string.Equals(_serialNumber, value, StringComparison.Ordinal))
                    return;

                _serialNumber = value;
                RaisePropertyChanged(() => SerialNumber);
            }
        }

        /// <summary>
        /// Takes the invoice document line's DocumentDate as it stands, with no time zone
        /// conversion, unlike ExpiryDate.
        /// </summary>
        private DateTime _purchaseDate;

        public DateTime PurchaseDate
        {
            get { return _purchaseDate; }

            set
            {
                if (DateTime.Equals(_purchaseDate, value))
                    return;

                _purchaseDate = value;
                RaisePropertyChanged(() => PurchaseDate);
            }
        }

        /// <summary>
        /// Set only when the document line is a warranty, together with ExpiryDate and Remark.
        /// </summary>
        private string _warrantyNumber;

        public string WarrantyNumber
        {
            get { return _warrantyNumber; }

            set
            {
                if (string.Equals(_warrantyNumber, value, StringComparison.Ordinal))
                    return;

                _warrantyNumber = value;
                RaisePropertyChanged(() => WarrantyNumber);
            }
        }

        private string _remark;

        public string Remark
        {
            get { return _remark; }

            set
            {
                if (string.Equals(_remark, value, StringComparison.Ordinal))
                    return;

                _remark = value;
                RaisePropertyChanged(() => Remark);
            }
        }

        /// <summary>
        /// Holds the warranty's DocumentDateValidTo converted to local time; null when the document
        /// line has no valid-to date.
        /// </summary>
        private DateTime? _expiryDate;

        public DateTime? ExpiryDate
        {
            get { return _expiryDate; }

            set
            {
                if (Nullable.Equals(ExpiryDate, value))
                    return;

                _expiryDate = value;
                RaisePropertyChanged(() => ExpiryDate);
            }
        }

        /// <summary>
        /// Names the cart that ReturnScannedItem adds to and that GoToCartAsync opens; it is also
        /// passed to the item view model that builds the cart line.
        /// </summary>
        public string CartName => "SalesReturn"; 

        /// <summary>
        /// Product matched by the last successful search; ReturnScannedItem builds the cart line
        /// from it.
        /// </summary>
        private WpProduct _selectedProduct;

        public WpProduct SelectedProduct
        {
            get { return _selectedProduct; }

            private set
            {
                if (Equals(_selectedProduct, value))
                    return;

                _selectedProduct = value;
                RaisePropertyChanged(() => SelectedProduct);
            }
        }

        /// <summary>
        /// Latest price-history line found for the serial number; FetchAndCacheAsync resets it to
        /// null for cancelled orders.
        /// </summary>
        private WpPriceHistoryItem _documentLine;

        public WpPriceHistoryItem DocumentLine
        {
            get { return _documentLine; }

            private set
            {
                if (Equals(_documentLine, value))
                    return;

                _documentLine = value;
                // Both document-type flags are computed from DocumentLine, so bound views need
                // their notifications raised along with it.
                RaisePropertyChanged(() => DocumentTypeIsInvoice);
                RaisePropertyChanged(() => DocumentTypeIsWarranty);
                RaisePropertyChanged(() => DocumentLine);
            }
        }

        /// <summary>
        /// Order that the document line belongs to; it supplies the company name and the checkout
        /// remark.
        /// </summary>
        private WpOrder _order;

        public WpOrder Order
        {
            get { return _order; }

            private set
            {
                if (Equals(_order, value))
                    return;

                _order = value;
                RaisePropertyChanged(() => Order);
            }
        }

        /// <summary>
        /// Whole catalogue from the cached product API, reloaded on every search no matter which
        /// serial number is given.
        /// </summary>
        private List<WpProduct> _products;

        public List<WpProduct> Products
        {
            get { return _products; }

            private set
            {
                if (Equals(Products, value))
                    return;

                _products = value;
                RaisePropertyChanged(() => Products);
            }
        }

        /// <summary>
        /// Hides the base member; it needs both the edit_prices permission and this class's
        /// CanViewPrice.
        /// </summary>
        public new bool CanEditPrice
        {
            get { return Session.CurrentUser.Can("edit_prices") && CanViewPrice; }
        }

        /// <summary>
        /// False for direct B2C sessions; otherwise it follows the catalogue hiding-price setting
        /// for the app type.
        /// </summary>
        public new bool CanViewPrice
        {
            get { return !IsDirectB2C && Settings.CloudSettings.SettingsCatalog.IsHidingPrice(AppConfiguration.Type); }
        }

        /// <summary>
        /// Blocks overlapping searches in SearchWithSerialNumberAsync. It is separate from the base
        /// IsScanningBarcode flag, which is released before the search finishes.
        /// </summary>
        private bool _isScanning;

        public bool IsScanning
        {
            get { return _isScanning; }

            set
            {
                if (_isScanning == value)
                    return;

                _isScanning = value;
                RaisePropertyChanged(() => IsScanning);
            }
        }

        /// <summary>
        /// A single instance that PanelAlert changes in place; the object is never replaced.
        /// </summary>
        private PopupPanelItemViewModel _panelDialog = new PopupPanelItemViewModel();
        public PopupPanelItemViewModel PanelDialog
        {
            get { return _panelDialog; }

            set
            {
                if (Equals(_panelDialog, value))
                    return;

                _panelDialog = value;
                RaisePropertyChanged(() => PanelDialog);
            }
        }

        private bool _isPanelDialogVisible;

        public bool IsPanelDialogVisible
        {
            get { return _isPanelDialogVisible; }

            set
            {
                if (_isPanelDialogVisible == value)
                    return;

                _isPanelDialogVisible = value;
                RaisePropertyChanged(() => IsPanelDialogVisible);
            }
        }

        private PopupType _currentBottomPopup = PopupType.WarrantyProductDetails;

        public PopupType CurrentBottomPopup
        {
            get { return _currentBottomPopup; }

            set
            {
                if (_currentBottomPopup == value)
                    return;

                _currentBottomPopup = value;
                RaisePropertyChanged(() => CurrentBottomPopup);
            }
        }

        /// <summary>
        /// Read from cloud settings on every access, so a changed setting applies to the next call.
        /// </summary>
        private SalesReturnValidationMode SalesReturnValidationMode => Settings.CloudSettings.Ordering.GetSalesReturnValidationMode();

        /// <summary>
        /// Each read of these properties builds a new Command instance.
        /// </summary>
        public ICommand ClosePopupCommand => new Command(ClosePopup);

        public ICommand ClosePanelCommand => new Command(ClosePanel);

        public ICommand ReturnCommand => new Command(ReturnScannedItem);

        public ICommand InputSerialNumberManuallyCommand => new Command(InputSerialNumberManually);

        /// <summary>
        /// False when DocumentLine is null, because the null-conditional gives null, which never
        /// equals the string.
        /// </summary>
        public bool DocumentTypeIsInvoice => DocumentLine?.DocumentType == "invoice";

        public bool DocumentTypeIsWarranty => DocumentLine?.DocumentType == "warranty";

        public override string Title => AppResource.Scan;

        /// <summary>
        /// Starts the close in the background and returns true at once, before the close completes.
        /// </summary>
        public override bool OnBack()
        {
            RunInBackground(async () =>
            {
                await Navigation.Close(this, new ScannedBarcodeResult{IsBarcodeScanned = false});
            });

            return true;
        }

        public WarrantyTaskViewModel(
            ITaxService tax,
            ILineItemPriceExecutor lineItemPriceExecutor,
            IProductManagerService productManager,
            IProductIntegrityService productIntegrity,
            ICartService cartService,
            IBarcodeScannerService barcodeScanner, 
            IOrderRepository orderRepository)
        {
            _tax = tax;
            _lineItemPriceExecutor = lineItemPriceExecutor;
            _productManager = productManager;
            _productIntegrity = productIntegrity;
            _cartService = cartService;
            _barcodeScanner = barcodeScanner;
            _orderRepository = orderRepository;

            // Scanner options are fetched once per view model and exposed through the base class
            // property for binding.
            AdjustableScanningOptions = _barcodeScanner.GetAdjustableScanningOptions();
        }

        public override Task Initialize()
        {
            base.Initialize();

            // With validation mode None, no price history is prefetched for the selected customer.
            if (SalesReturnValidationMode != SalesReturnValidationMode.None)
            {
                RunInBackground(async () =>
                {
                    await _orderRepository.FetchAndCachePriceHistoryAsync(CurrentSupplier, Session.SelectedCustomer.DebtorCode);
                });
            }

            // Shows the offline panel as soon as the screen opens; the returned flag is not needed
            // here.
            PromptUserIfOfflineModeIsOn();

            return Task.FromResult(true);
        }

        /// <summary>
        /// Does nothing unless both DocumentLine and Order are set. Which fields get filled depends
        /// on the document type, and fields for the other type keep their earlier values.
        /// </summary>
        private void UpdateViewModelProperty(WpProduct product)
        {
            if (DocumentLine == null || Order == null)
                return;

            // Cannot be null on the search path, because GetProductFromApiAsync only returns a
            // product that has a variation with this SKU.
            var variation = GetVariationBySku(product, DocumentLine);

            SelectedProduct = product;
            ProductSku = variation.Sku;
            ProductName = product.ProductDisplayName;
            ProductImageUrl = product.GetSmallThumbnailImageUrl();

            if (DocumentLine.DocumentType == "invoice")
            {
                InvoiceNumber = DocumentLine.DocumentNumber;
                CompanyName = Order.User.CompanyName;
                PurchaseDate = DocumentLine.DocumentDate;
            }
            else if (DocumentLine.DocumentType == "warranty")
            {
                WarrantyNumber = DocumentLine.DocumentNumber;
                ExpiryDate = DocumentLine.DocumentDateValidTo?.ToLocalTime();
                // Uses the order's "Remark" checkout add-on when that key exists, and null when it
                // does not.
                Remark = Order.CheckoutAddOns.Keys.Contains("Remark") ? Order.CheckoutAddOns["Remark"].Value : null;
            }
        }

        /// <summary>
        /// Queues the search and returns at once, so the base class's finally clears
        /// IsScanningBarcode before the search ends; IsScanning then blocks overlapping searches.
        /// </summary>
        protected override async Task TryScanningBarcodeAsync(Result result)
        {
            RunInBackground(async () =>
            {
                // Scans that arrive while the product popup is open are ignored, so the displayed
                // result is not replaced behind it.
                if (IsPopupVisible)
                    return;

                // The scanned text is also copied into SerialNumber, so the manual field shows it
                // and ReturnScannedItem uses it.
                SerialNumber = result.Text;
                await SearchWithSerialNumberAsync(result.Text);
            });
        }

        private void InputSerialNumberManually()
        {
            // Searches for whatever text the user has typed into SerialNumber.
            RunInBackground(async () => { await SearchWithSerialNumberAsync(SerialNumber); });
        }

        private async Task SearchWithSerialNumberAsync(string serialNumber)
        {
            // A search that is already running causes this one to be dropped, not queued.
            if(IsScanning)
                return;

            // The flag is cleared on both normal return paths below.
            IsScanning = true;
            var product = await GetProductFromApiAsync(serialNumber);

            if(product == null)
            {
                IsScanning = false;
                return;
            }

            UpdateViewModelProperty(product);
            OpenPopup();
            IsScanning = false;
        }

        /// <summary>
        /// Returns null after showing a panel when the request fails over HTTP, on a 404, in
        /// offline mode, when no usable document line exists, or when no product variation matches.
        /// </summary>
        private async Task<WpProduct> GetProductFromApiAsync(string serialNumber)
        {
            try
            {
                await FetchAndCacheAsync(serialNumber);
            }
            catch(HttpRequestException)
            {
                PanelAlert(AppResource.Error, AppResource.WarrantyApiErrorMessage);
                return null;
            }
            catch(WpException exception)
            {
                if(exception.StatusCode == HttpStatusCode.NotFound)
                {
                    PanelAlert(AppResource.ProductNotFound, AppResource.ProductNotFoundMessage);
                    return null;
                }

                // WpException status codes other than NotFound propagate to the caller.
                throw exception;
            }

            // FetchAndCacheAsync returns without fetching in offline mode, so this check comes
            // after it and stops with the offline panel instead of using earlier data.
            if(PromptUserIfOfflineModeIsOn() == true)
                return null;
            
            // Null when no price-history line was found, or when it was cleared because its order
            // was cancelled.
            if(DocumentLine == null)
            {
                PanelAlert(AppResource.ProductNotFound, AppResource.ProductNotFoundMessage);
                return null;
            }

            // For example, LineItemProductSku "A100" and LineItemUomCode "BOX" give "A100-BOX",
            // which must equal a variation SKU exactly, with ordinal, case-sensitive comparison.
            var variationSku = BuildSkuStringFromPriceHistory(DocumentLine);

            var product = Products.FirstOrDefault(x => 
                x.Variations.Exists(variation => variation.Sku.Equals(variationSku)));

            if(product == null)
            {
                PanelAlert(AppResource.ProductNotFound, AppResource.ProductNotFoundMessage);
                return null;
            }

            return product;
        }

        /// <summary>
        /// Runs the document lookup and the catalogue load in parallel and waits for both; an
        /// exception from either one surfaces through Task.WhenAll to GetProductFromApiAsync.
        /// </summary>
        public async Task FetchAndCacheAsync(string serialNumberToQuery)
        {
            if(Session.IsOfflineMode)
                return;

            await Task.WhenAll(new List<Task>() {
                Task.Run(async () =>
                {
                    // Both document types are requested in one query as a comma-separated list.
                    const string documentType = "invoice,warranty";
                    var priceHistory = await FetchService.GetPriceHistoryByUntransferredSerialNumberAsync(CurrentSupplier, serialNumberToQuery, documentType);

                    // Takes the last line that is returned; when there is none, DocumentLine
                    // becomes null and no order is fetched.
                    DocumentLine = priceHistory.LastOrDefault();

                    if (DocumentLine == null)
                        return;

                    var order = await FetchService.GetOrderAsync(CurrentSupplier, DocumentLine.OrderId);

                    Order = order;

                    // An order whose status is one of the cancelled slugs clears both DocumentLine
                    // and Order, so the caller reports the product as not found.
                    if(WpOrderStatuses.ClaimableDocumentCancelledStatusSlugs.Contains(Order.StatusSlug))
                    {
                        DocumentLine = null;
                        Order = null;
                    }
                }),
                Task.Run(async () =>
                {
                    var products = await FetchService.GetProductsFromCachedApiV4Async(CurrentSupplier);
                    Products = products.ToList();
                })});
        }

        /// <summary>
        /// The item view model is used only to produce a cart line, using the current validation
        /// mode, price-edit right and cart name.
        /// </summary>
        private CatalogSalesReturnItemViewModel CreateProductItemViewModel(WpProduct product)
        {
            return 
                new CatalogSalesReturnItemViewModel(
                    product,
                    SalesReturnValidationMode,
                    CanEditPrice,
                    CartName,
                    _tax,
                    _lineItemPriceExecutor,
                    _productIntegrity,
                    Settings,
                    Session,
                    _productManager,
                    _cartService);
        }

        /// <summary>
        /// Needs SelectedProduct and DocumentLine from a successful search. It builds a one-unit
        /// sales-return line priced from the document, adds it to the cart named by CartName, then
        /// opens that cart.
        /// </summary>
        public void ReturnScannedItem()
        {
            RunInBackground(async () =>
            {
                var cartViewModel = CreateProductItemViewModel(SelectedProduct);
                // The UOM option comes from the variation that matches the document line's SKU and
                // unit, so the cart line uses the document's unit.
                cartViewModel.SelectedVisibleAttributeOption = GetVariationBySku(SelectedProduct, DocumentLine).GetAttributeOption("UOM");

                var cartItem = cartViewModel.ToCartItem();
                // Compares the raw settings string with "document_binding", not the parsed
                // SalesReturnValidationMode used below.
                cartItem.IsBypassingDocumentBinding = Settings.CloudSettings.Ordering.SalesReturnValidationMode == "document_binding";

                cartItem = AutomateEditScannedItem(cartItem, SerialNumber);

                // Uses the document line's unit price; the casts require ToCartItem to return a
                // SalesReturnCartLineItem.
                cartItem.ProductUnitPrice = DocumentLine.LineItemUnitPrice;
                ((SalesReturnCartLineItem)cartItem).UnitPriceBasedOnDocument = DocumentLine.LineItemUnitPrice;
                ((SalesReturnCartLineItem)cartItem).IsAddedThroughWarranty = true;

                // With no validation, the line is zeroed: regular and unit prices both become 0
                // and it is marked as price-edited, which overrides the document price set just
                // above.
                if (SalesReturnValidationMode == SalesReturnValidationMode.None)
                {
                    cartItem.ProductRegularPrice = 0m;
                    cartItem.ProductUnitPrice = 0m;
                    cartItem.IsPriceEdited = true;
                }

                _cartService.AddToCart(cartItem, CartName);

                await GoToCartAsync();
            }); 
        }

        /// <summary>
        /// Changes and returns the same cart item: it appends the serial to any serials already
        /// there and sets the quantity to 1.
        /// </summary>
        private CartLineItem AutomateEditScannedItem(CartLineItem cartItem, string serialNumber)
        {
            cartItem.SerialNumbers.Add(serialNumber);
            cartItem.Quantity = 1;

            return cartItem;
        }

        /// <summary>
        /// Returns null when no variation has the SKU built from the document line.
        /// </summary>
        private WpVariation GetVariationBySku(WpProduct product, WpPriceHistoryItem documentLine)
        {
            return product.Variations.FirstOrDefault(variation => variation.Sku.Equals(BuildSkuStringFromPriceHistory(documentLine)));
        }

        /// <summary>
        /// Returns true after showing the offline panel, so callers can stop early.
        /// </summary>
        private bool PromptUserIfOfflineModeIsOn()
        {
            if(Session.IsOfflineMode)
            {
                PanelAlert(AppResource.OfflineMode, AppResource.WarrantyOfflineModeMessage);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The panel dialog for alerts and the popup for product details use separate flags;
        /// closing one leaves the other as it is.
        /// </summary>
        private void ClosePanel() => IsPanelDialogVisible = false;

        public void ClosePopup() => IsPopupVisible = false;

        public void OpenPopup() => IsPopupVisible = true;

        private string BuildSkuStringFromPriceHistory(WpPriceHistoryItem documentLine)
        {
            return $"{documentLine.LineItemProductSku}-{documentLine.LineItemUomCode}";
        }

        private async Task GoToCartAsync() => await EnsureSingleNavigationAsync(async () =>
        {
            // Opens the cart page in default view mode on the same cart that items were added to.
            var cartParameter = new CartParameter(Mode.DefaultView) {CartName = CartName};
            await Navigation.Navigate<CartViewModel, CartParameter>(cartParameter);
        });

        /// <summary>
        /// Overwrites the shared dialog's title, text and Close button label, then shows it; a
        /// second alert before closing replaces the first.
        /// </summary>
        private void PanelAlert(string title, string message)
        {
            PanelDialog.PanelTitle = title;
            PanelDialog.PanelDescription = message;
            PanelDialog.IsBtnVisible = true;
            PanelDialog.BtnActionText = AppResource.Close;
            IsPanelDialogVisible = true;
        }
    }
}
