using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;
using Command = Xamarin.Forms.Command;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// Receives a NewProductScanningParameter carrying the guided-mode flag, the branch id and the
    /// existing order lines, and returns a ScannedProductResult when it closes.
    /// </summary>
    public class NewProductScanningViewModel : BaseViewModel<NewProductScanningParameter, ScannedProductResult>,
        IEditInventoryOrderLineItemViewModelParent
    {
        /// <summary>
        /// Supplies the cached lookup by barcode or SKU and the two remote fetches that
        /// ShowProductDetailsPopup falls back on.
        /// </summary>
        private readonly IProductRepository _productRepository;
        /// <summary>
        /// Supplies the possible batch numbers, the stock quantity per branch and the first visible
        /// product attribute from which the unit options are built.
        /// </summary>
        private readonly IProductIntegrityService _productIntegrity;
        /// <summary>
        /// Only used to read the adjustable scanning options.
        /// </summary>
        private readonly IBarcodeScannerService _barcodeScanner;

        /// <summary>
        /// The last code handled. OnBarcodeScanned compares new scans with it so that a repeated
        /// code does not run the lookup again unless forced scanning is on.
        /// </summary>
        private string _scannedInput;
        /// <summary>
        /// The candidates from the latest lookup. ShowProductDetailsPopup replaces the whole
        /// collection, so the setter can raise every property derived from the first item.
        /// </summary>
        private ObservableCollection<InventoryOrderLineItemViewModel> _products = new ObservableCollection<InventoryOrderLineItemViewModel>();
        /// <summary>
        /// Kept as an int. SelectedItemQuantity writes decimals into it by truncation.
        /// </summary>
        private int _productQuantity;
        /// <summary>
        /// The options of the selected product's first visible attribute, with one marked
        /// IsSelected. It is set to null on cancel, and ConfirmProductDetails then does nothing.
        /// </summary>
        private ObservableCollection<FilterOptionItemViewModel> _selectedProductVariations = new ObservableCollection<FilterOptionItemViewModel>();
        private WpProduct _selectedProduct;
        /// <summary>
        /// The batch number waiting to be added, either typed or scanned while the batch popup is
        /// open.
        /// </summary>
        private string _addedBatch;
        private decimal _addedBatchQuantity;
        /// <summary>
        /// The batches collected for the result. It is seeded from the existing order line by
        /// OnChangedSelectedItemProperty.
        /// </summary>
        private ObservableCollection<BatchItem> _selectedBatchItems = new ObservableCollection<BatchItem>();
        /// <summary>
        /// Decides whether a scan fills AddedBatch and whether confirming goes through the batch
        /// checks.
        /// </summary>
        private EditInventoryLineItemMode _editInventoryLineItemMode;

        public NewProductScanningViewModel(
            IProductRepository productRepository,
            IProductIntegrityService productIntegrity,
            IBarcodeScannerService barcodeScanner
        )
        {
            _productRepository = productRepository;
            _productIntegrity = productIntegrity;
            _barcodeScanner = barcodeScanner;
        }

        /// <summary>
        /// Nothing is loaded up front. All work starts with the first scan.
        /// </summary>
        public override Task Initialize()
        {
            return Task.CompletedTask;
        }

        public override string Title => AppResource.ScanProduct;

        /// <summary>
        /// The code that ShowProductDetailsPopup and GetScannedVariation trim and match against
        /// barcodes and SKUs.
        /// </summary>
        public string ScannedInput
        {
            get => _scannedInput;
            set
            {
                if (string.Equals(_scannedInput, value, StringComparison.Ordinal)) return;
                _scannedInput = value;
                // Every read of the command getter builds a new Command, so raising it makes
                // bindings fetch a fresh instance.
                RaisePropertyChanged(() => OnBarcodeScannedCommand);
                RaisePropertyChanged(() => ScannedInput);
            }
        }

        /// <summary>
        /// Comes from the navigation parameter, so it stays fixed for the life of the screen.
        /// </summary>
        public bool IsGuidedMode => InitialParameter.IsGuidedMode;
        public bool RackScanningEnabled => Settings.CloudSettings.SettingsStock.UseRackScanning;

        /// <summary>
        /// Force scanning only applies in guided mode. It turns CanModifyQuantity off unless rack
        /// scanning is enabled.
        /// </summary>
        public bool ShouldForceScanning =>
            IsGuidedMode && Settings.CloudSettings.SettingsStock.ForceScanningDuringPickup;

        // When force scanning is enabled disable cart item quantity until it's scanned
        // Except when RackScanning is enabled
        public bool CanModifyQuantity => !IsGuidedMode
                                         || (!IsGuidedMode || !ShouldForceScanning)
                                         || (IsGuidedMode && ShouldForceScanning && RackScanningEnabled);

        /// <summary>
        /// Looks only at the first candidate, because SelectedItem is Products.FirstOrDefault.
        /// </summary>
        public bool IsComplexItem =>
            SelectedItem?.Product?.IsComposite == true || SelectedItem?.Product?.IsBundle == true;

        /// <summary>
        /// Batching needs both the stock setting and a first candidate that is neither composite
        /// nor bundle.
        /// </summary>
        public bool IsBatchModeEnabled => Settings.CloudSettings.SettingsStock.EnableBatching && !IsComplexItem;

        public ObservableCollection<InventoryOrderLineItemViewModel> Products
        {
            get => _products;
            set
            {
                // Compares by reference, so assigning a new collection with the same items still
                // notifies.
                if (Equals(Products, value)) return;
                _products = value;
                // Every property raised here reads SelectedItem or the count of Products, so all
                // of them change when the collection is replaced.
                RaisePropertyChanged(() => IsSingleProduct);
                RaisePropertyChanged(() => SelectProductCommand);
                RaisePropertyChanged(() => SelectedItem);
                RaisePropertyChanged(() => IsComplexItem);
                RaisePropertyChanged(() => IsBatchModeEnabled);
                RaisePropertyChanged(() => IsGuidedModeProduct);
                RaisePropertyChanged(() => OriginalGuidedModeProductQuantity);
                RaisePropertyChanged(() => ProductRemarks);
                RaisePropertyChanged(() => Products);
            }
        }

        /// <summary>
        /// Selection is only possible when the count is not one. With one candidate it is chosen
        /// automatically in ShowProductDetailsPopup.
        /// </summary>
        public bool IsSingleProduct => Products.Count == 1;

        public int ProductQuantity
        {
            get => _productQuantity;
            set
            {
                if (_productQuantity == value) return;
                _productQuantity = value;
                // The quantity commands are raised so that the view re-reads them and re-evaluates
                // CanExecute. SelectedItemQuantity mirrors this value.
                RaisePropertyChanged(() => IncreaseProductQuantityCommand);
                RaisePropertyChanged(() => DecreaseProductQuantityCommand);
                RaisePropertyChanged(() => IncreaseQuantityCommand);
                RaisePropertyChanged(() => DecreaseQuantityCommand);
                RaisePropertyChanged(() => SelectedItemQuantity);
                RaisePropertyChanged(() => ProductQuantity);
            }
        }

        public ObservableCollection<FilterOptionItemViewModel> SelectedProductVariations
        {
            get => _selectedProductVariations;
            set
            {
                if (Equals(SelectedProductVariations, value)) return;
                _selectedProductVariations = value;
                RaisePropertyChanged(() => SelectProductCommand);
                RaisePropertyChanged(() => SelectProductVariationCommand);
                RaisePropertyChanged(() => SelectedProductVariations);
            }
        }

        /// <summary>
        /// The product placed in the result. In forced scanning it is also compared with a new scan
        /// to decide whether the count goes up or starts again at 1.
        /// </summary>
        public WpProduct SelectedProduct
        {
            get => _selectedProduct;
            set
            {
                if (Equals(_selectedProduct, value)) return;
                _selectedProduct = value;
                RaisePropertyChanged(() => SelectProductCommand);
                RaisePropertyChanged(() => SelectedProduct);
            }
        }

        /// <summary>
        /// Fixed options from the static scanner helper. AdjustableScanningOptions comes from the
        /// injected service.
        /// </summary>
        public MobileBarcodeScanningOptions ScanningOptions =>
            ZxingBarcodeScannerService.GetScanningOptions();

        public MobileBarcodeScanningOptions AdjustableScanningOptions =>
            _barcodeScanner.GetAdjustableScanningOptions();

        /// <summary>
        /// Receives the ZXing Result from the scanner view. Non-null text is handled by
        /// OnBarcodeScanned.
        /// </summary>
        public ICommand OnBarcodeScannedCommand
        {
            get
            {
                return new Command<Result>((result) =>
                {
                    OnBarcodeScanned(result);
                });
            }
        }

        public ICommand ShowProductDetailsPopupCommand
        {
            get
            {
                return new Command(() =>
                {
                    ShowProductDetailsPopup();
                });
            }
        }

        public ICommand IncreaseProductQuantityCommand
        {
            get
            {
                return new Command(() =>
                {
                    IncreaseProductQuantity();
                });
            }
        }

        public ICommand DecreaseProductQuantityCommand
        {
            get
            {
                return new Command(() =>
                {
                    DecreaseProductQuantity();
                });
            }
        }

        public ICommand CancelProductDetailsCommand
        {
            get
            {
                return new Command(() =>
                {
                    CancelProductDetails();
                });
            }
        }

        public ICommand ConfirmProductDetailsCommand
        {
            get
            {
                return new Command(() =>
                {
                    ConfirmProductDetails();
                });
            }
        }

        /// <summary>
        /// CanExecute is false when there is exactly one candidate, because that candidate is
        /// already chosen.
        /// </summary>
        public ICommand SelectProductCommand
        {
            get
            {
                return new Command<InventoryOrderLineItemViewModel>(
                    (product) =>
                    {
                        SelectProduct(product);
                    },
                    _ => !IsSingleProduct);
            }
        }

        public ICommand SelectProductVariationCommand
        {
            get
            {
                return new Command<FilterOptionItemViewModel>((variation) =>
                {
                    SelectProductVariation(variation);
                });
            }
        }

        /// <summary>
        /// A null result or null text is ignored. While the popup is open in batch mode, the text
        /// becomes the pending batch number and no product lookup runs.
        /// </summary>
        private void OnBarcodeScanned(Result result)
        {
            if (result?.Text is null) return;
            if (IsPopupVisible && EditInventoryLineItemMode == EditInventoryLineItemMode.Batch)
            {
                AddedBatch = result.Text;
                return;
            }

            // A lookup runs when the code differs from the last one. When quantity is locked by
            // forced scanning it runs on every scan, so scanning the same code twice yields a
            // second unit.
            if (!CanModifyQuantity || ScannedInput != result.Text)
            {
                ScannedInput = result.Text;
                ShowProductDetailsPopup();
            }
        }

        /// <summary>
        /// Runs in the background. Any of the early returns leaves the popup closed.
        /// </summary>
        private void ShowProductDetailsPopup()
        {
            RunInBackground(async () =>
            {
                // Formatting a null ScannedInput gives an empty string, so null and blank input
                // both stop here.
                var formattedBarcode = string.Format("{0}", ScannedInput).Trim();
                if (string.IsNullOrWhiteSpace(formattedBarcode)) return; // Returns if barcode input is empty

                var supplier = CurrentSupplier;
                var productsByBarcodeOrSku = _productRepository.GetProductsByBarcodeOrSku(supplier, formattedBarcode);

                /**
        * NOTES:
        * -GetProductsByBarcode fetches cached products
        * -This will, in some cases, return false even if a product exists, because
        *  the product may have not been cached yet.
        */
                productsByBarcodeOrSku = await
                    InvokeApiAndMergeAsync(formattedBarcode, productsByBarcodeOrSku);

                // Empty even after both remote fetches, so no product has this code at all.
                if (productsByBarcodeOrSku.IsNullOrEmpty())
                {
                    Dialog.Alert(AppResource.InvalidCodeMessage,
                        AppResource.ProductDoesntExist, AppResource.Close);
                    return;
                }

                // Products with no variation matching the code come back as null from
                // ToInventoryOrderLineItem and are dropped.
                var productInventoryOrderLineItemVms = new ObservableCollection<InventoryOrderLineItemViewModel>();
                foreach (var product in productsByBarcodeOrSku)
                {
                    var inventoryOrderLineItemVm = ToInventoryOrderLineItem(product);
                    if (inventoryOrderLineItemVm != null)
                        productInventoryOrderLineItemVms.Add(inventoryOrderLineItemVm);
                }

                // Products were found, but none has a variation whose barcode or SKU matches the
                // code.
                if (productInventoryOrderLineItemVms.IsNullOrEmpty())
                {
                    Dialog.Alert(AppResource.InvalidCodeMessage,
                        AppResource.ProductDoesntExist, AppResource.Close);
                    return;
                }

                // Assigning the collection raises the derived properties, such as IsSingleProduct
                // and IsComplexItem, before the branches below read them.
                Products = productInventoryOrderLineItemVms;

                var selectedProduct = Products.FirstOrDefault().Product;
                var scannedVariation = GetScannedVariation(selectedProduct);
                if (scannedVariation == null || scannedVariation == null)
                {
                    Dialog.Alert(AppResource.InvalidCodeMessage,
                        AppResource.InvalidCode, AppResource.Close);
                    return;
                }

                // Only a single match gets batch, barcode, shelf and stock details. Several
                // matches wait for SelectProduct.
                if (IsSingleProduct)
                {
                    // The first possible batch number for this branch is used as a default, or
                    // null when there is none.
                    var possibleNumbers =
                        _productIntegrity.GetPossibleBatchNumbers(scannedVariation, InitialParameter.BranchId);
                    var singleExistingProduct = Products.First();
                    singleExistingProduct.BatchNumber = possibleNumbers.IsNullOrEmpty()
                        ? null
                        : possibleNumbers.First();
                    singleExistingProduct.Barcode = scannedVariation?.Barcode;
                    singleExistingProduct.VariationShelf = scannedVariation?.VariationShelf;

                    var product = singleExistingProduct.Product;
                    var branchId = InitialParameter.BranchId;
                    var shouldShareInventory = Settings.CloudSettings.SettingsCatalog
                        .ShareBranchIdsInventoryDuringOrdering;
                    // Recomputed from the same variation and branch as in
                    // ToInventoryOrderLineItem, then attached to the single candidate.
                    var quantity =
                        _productIntegrity.GetStockQuantityBasedOnBranchId(scannedVariation, branchId, shouldShareInventory);
                    var backOrdersAllowed =
                        scannedVariation.BackordersAllowed;
                    var shouldManageStock = scannedVariation.ManageStock;
                    
                    var inStock = scannedVariation.InStock;
                    singleExistingProduct.StockQuantityViewModel = new StockQuantityItemViewModel(
                        quantity, 
                        backOrdersAllowed,
                        shouldManageStock, 
                        inStock,
                        false,
                        Session,
                        Settings);

                    // Finds the order line for the same product by product id. In guided mode a
                    // product without such a line is rejected before the popup opens.
                    var inventoryOrderLineItems = InitialParameter.OrderLineItemViewModels;
                    var existingItem = inventoryOrderLineItems?.FirstOrDefault(i =>
                        i.Product.Id == selectedProduct.Id);
                    if (IsGuidedMode && existingItem == null)
                    {
                        Dialog.Alert(AppResource.ScannedItemAbsentMessage,
                            AppResource.InvalidCode, AppResource.Close);
                        return;
                    }

                    // Copies quantity, batches and guided original quantity from the existing
                    // order line. It also picks batch mode when that line has batches. The count
                    // scanned so far is kept first, so a repeat scan adds to it.
                    var scannedQuantity = ProductQuantity;
                    OnChangedSelectedItemProperty(Products.FirstOrDefault(), existingItem);

                    // Forced scanning: quantity only changes through scans.
                    if (CanModifyQuantity == false)
                    {
                        // Same product as the previous scan, so the count goes up. Example: two
                        // earlier scans plus this one give 3. Against an original guided total of
                        // 2 this is over the cap, so an alert is shown and the count returns to 2.
                        if (SelectedProduct != null && SelectedProduct.Id == selectedProduct.Id)
                        {
                            ProductQuantity = scannedQuantity + 1;
                            var cartItems = inventoryOrderLineItems?.Where(i => i.Product.Id == selectedProduct.Id);
                            // Adds up the original guided quantities of every order line with this
                            // product id, because one product can appear on several lines.
                            var cartItemOriginalQuantity = cartItems?.Sum(s => s.OriginalGuidedModeQuantity);
                            if (ProductQuantity > cartItemOriginalQuantity)
                            {
                                Dialog.Alert(AppResource.ScannedAmountExceedMessage,
                                    AppResource.ScannedAmountExceedTitle, AppResource.Close);
                                ProductQuantity--;
                            }
                            else
                            {
                                // Picks the unit option whose name equals a "uom" attribute option
                                // of the scanned variation. Example: with a uom of "Box" and
                                // options Piece and Box, Box is selected. If no option matches,
                                // the first option is selected.
                                SelectedProductVariations = GetProductVariations();
                                var scannedVariationAttributeOptions = scannedVariation.Attributes
                                    .Where(s => s.Name.Equals("uom", StringComparison.OrdinalIgnoreCase)).Select(o=>o.Option);

                                var selectedVariationToFind = SelectedProductVariations.FirstOrDefault(i=>
                                     scannedVariationAttributeOptions.Contains(i.Name));
                               
                                selectedVariationToFind ??= SelectedProductVariations.First();
                                selectedVariationToFind.IsSelected = true;
                            }
                        }
                        else
                        {
                            // A different product, or the first scan, so counting starts again at
                            // 1 and replaces the quantity copied from the order line.
                            SelectedProduct = selectedProduct;
                            ProductQuantity = 1;
                            SelectedProductVariations = GetProductVariations();
                            var scannedVariationAttributeOptions = scannedVariation.Attributes
                                .Where(s => s.Name.Equals("uom", StringComparison.OrdinalIgnoreCase)).Select(o=>o.Option);

                            var selectedVariationToFind = SelectedProductVariations.FirstOrDefault(i=>
                                scannedVariationAttributeOptions.Contains(i.Name));
                           
                            selectedVariationToFind ??= SelectedProductVariations.First();
                            selectedVariationToFind.IsSelected = true;
                        }
                    }
                    else
                    {
                        // Quantity is editable, so it keeps the value copied from the existing
                        // order line, or the current one when there is none. Only the product and
                        // the unit option are set here.
                        SelectedProduct = selectedProduct;
                        SelectedProductVariations = GetProductVariations();
                        var scannedVariationAttributeOptions = scannedVariation.Attributes
                            .Where(s => s.Name.Equals("uom", StringComparison.OrdinalIgnoreCase)).Select(o=>o.Option);

                        var selectedVariationToFind = SelectedProductVariations.FirstOrDefault(i=>
                            scannedVariationAttributeOptions.Contains(i.Name));
                           
                        selectedVariationToFind ??= SelectedProductVariations.First();
                        selectedVariationToFind.IsSelected = true;
                    }
                }
                else
                {
                    // The units of an earlier scan must not be confirmed for this one.
                    SelectedProductVariations = null;
                }

                // Also shown when there are several candidates, in which case the user picks one
                // through SelectProductCommand.
                IsPopupVisible = true;
            });
        }

        /// <summary>
        /// Does nothing unless both lines exist. With no existing order line, the candidate keeps
        /// its defaults and the mode stays unchanged.
        /// </summary>
        private void OnChangedSelectedItemProperty(InventoryOrderLineItemViewModel toUpdate,
            InventoryOrderLineItemViewModel updateFrom)
        {
            if (toUpdate == null || updateFrom == null) return;
            // Batch mode is chosen only when the existing line already has batches.
            EditInventoryLineItemMode = updateFrom.HasBatches
                ? EditInventoryLineItemMode.Batch
                : EditInventoryLineItemMode.Sku;
            // Sets ProductQuantity through the decimal facade, so a fractional quantity is
            // truncated.
            SelectedItemQuantity = updateFrom.Quantity;
            // The popup edits this collection, not the order line's own Batches list.
            SelectedBatchItems = updateFrom.Batches.Select(s => s).ToList().ToObservableCollection();
            toUpdate.OriginalGuidedModeQuantity = updateFrom.OriginalGuidedModeQuantity;
            toUpdate.Batches = updateFrom.Batches;
            toUpdate.Quantity = updateFrom.Quantity;
        }

        /// <summary>
        /// Tries each source in turn and returns the first non-empty result: the cached list, then
        /// search fetch and cache, then barcode fetch and cache. A null input list is treated as
        /// empty.
        /// </summary>
        private async Task<IList<WpProduct>> InvokeApiAndMergeAsync(
            string barcode,
            IList<WpProduct> rawProducts)
        {
            try
            {
                var supplier = Session.Supplier;
                rawProducts ??= new List<WpProduct>();
                if (rawProducts.IsNullOrEmpty() == false)
                    return rawProducts;

                rawProducts= await _productRepository.FetchAndCacheProductsUsingSearchAsync(CurrentSupplier, barcode, rawProducts);

                if (rawProducts.IsNullOrEmpty() == false)
                    return rawProducts;
                
                rawProducts= await _productRepository.FetchAndCacheProductUsingBarcodeAsync(CurrentSupplier, barcode);
                
            }
            catch (Exception e)
            {
                // Errors are handled here and not rethrown. Example: if the search throws, the
                // empty list from before is returned, and the caller then reports that the product
                // does not exist.
                HandleExceptionAsync(e, false);
            }
            return rawProducts;
        }

        /// <summary>
        /// Returns null when the product has no variations or none matches, and the caller then
        /// drops the product.
        /// </summary>
        private WpVariation GetScannedVariation(WpProduct product)
        {
            var variations = product.Variations
                             ?? new List<WpVariation>();
            if (variations.IsNullOrEmpty()) return null;

            var barcode = string.Format("{0}", ScannedInput).Trim();
            // First tries an exact, case-insensitive match against any of a variation's barcodes.
            var matchingProductVariations =
                variations.Where(v => v.Barcodes.Any(b => b.Equals(barcode, StringComparison.OrdinalIgnoreCase)));

            // Falls back to the SKU containing the code, which is a substring match. Example: code
            // 123 matches SKU A-1234.
            matchingProductVariations = matchingProductVariations.IsNullOrEmpty()
                ? variations.Where(v => v.Sku.Contains(barcode, StringComparison.OrdinalIgnoreCase))
                : matchingProductVariations;

            if (matchingProductVariations.IsNullOrEmpty()) return null;

            var inventoryOrderLineItems = InitialParameter.OrderLineItemViewModels;
            if (inventoryOrderLineItems.IsNullOrEmpty())
                return matchingProductVariations.FirstOrDefault()
                       ?? product.AllowedVariation
                       ?? variations.FirstOrDefault();

            // When order lines exist, the variation comes from the first order line whose barcode
            // or SKU equals the code, provided this product has a variation with the same id.
            foreach (var lineItem in inventoryOrderLineItems)
            {
                // When order lines exist, the variation comes from the order line whose barcode or
                // SKU equals the scanned code. If no line equals it, the first match is taken, as
                // with no order lines.
                if (!lineItem.Barcode.Equals(barcode, StringComparison.OrdinalIgnoreCase)
                    && !lineItem.ProductSku.Equals(barcode, StringComparison.OrdinalIgnoreCase)) continue;

                var selectedVariation = lineItem.SelectedVariation;
                var defaultVariationMatch = variations.FirstOrDefault(v => v.Id == selectedVariation.Id);
                if (defaultVariationMatch != null)
                    return defaultVariationMatch;
            }

            // No order line gives a variation of this product, so the first matching variation is
            // used.
            return matchingProductVariations.FirstOrDefault();
        }

        /// <summary>
        /// Returns null when no variation of the product matches the scanned code. Otherwise it
        /// returns a candidate line carrying stock figures for the current branch.
        /// </summary>
        private InventoryOrderLineItemViewModel ToInventoryOrderLineItem(WpProduct product)
        {
            var scannedVariation = GetScannedVariation(product);
            if (scannedVariation == null) return null;
            var branchId = InitialParameter.BranchId;
            // A missing share-inventory setting is replaced by an empty list before computing
            // stock.
            var shouldShareInventory = Settings
                                           .CloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering
                                       ?? new List<int>();
            var quantity =
                _productIntegrity.GetStockQuantityBasedOnBranchId(scannedVariation, branchId, shouldShareInventory);
            var backOrdersAllowed = scannedVariation.BackordersAllowed;
            var shouldManageStock = scannedVariation.ManageStock;
            var inStock= scannedVariation.InStock;
            var stockQuantity = new StockQuantityItemViewModel(
                quantity,
                backOrdersAllowed,
                shouldManageStock,
                inStock,
                false,
                Session,
                Settings
            );

            var inventoryOrderLine = new InventoryOrderLineItemViewModel
            {
                ProductName = product.ProductDisplayName,
                ProductSku = product.Sku,
                ImageUrl = product.GetSmallThumbnailImageUrl(),
                Product = product,
                StockQuantityViewModel = stockQuantity,
                CanModifyQuantity = CanModifyQuantity,
                IsGuidedMode = IsGuidedMode
            };
            return inventoryOrderLine;
        }

        /// <summary>
        /// Builds one option per value of the product's first visible attribute, each paired with
        /// its variation through GetVariationByUom. SelectedProduct must be set before the call,
        /// which every caller does.
        /// </summary>
        private ObservableCollection<FilterOptionItemViewModel> GetProductVariations()
        {
            var productAttribute = _productIntegrity
                .GetFirstVisibleProductAttribute(SelectedProduct, false);

            var productOptions = productAttribute.Options;
            return productOptions.Select(option => new FilterOptionItemViewModel
            {
                Name = option,
                Variaton = SelectedProduct.GetVariationByUom(option)
            }).ToObservableCollection();
        }

        private void IncreaseProductQuantity()
        {
            ProductQuantity += 1;
        }

        /// <summary>
        /// Stops at zero. Increasing has no cap here; the guided cap is only checked on scans and
        /// batch confirmation.
        /// </summary>
        private void DecreaseProductQuantity()
        {
            if (ProductQuantity <= 0)
            {
                return;
            }

            ProductQuantity -= 1;
        }

        /// <summary>
        /// Clearing ScannedInput makes a rescan of the same code run the lookup and reopen the
        /// popup.
        /// </summary>
        private void CancelProductDetails()
        {
            IsPopupVisible = false;
            ScannedInput = string.Empty;
            SelectedProduct = null;
            // This leaves SelectedProductVariations null until the next scan or selection, so
            // Confirm does nothing meanwhile.
            SelectedProductVariations = null;
        }

        private void ConfirmProductDetails()
        {
            RunInBackground(async () =>
            {
                // Nothing is confirmed while no unit is selected, as when several products
                // matched and none has been chosen yet.
                var selectedVariationOption = SelectedProductVariations?
                    .FirstOrDefault(variation => variation.IsSelected)?.Name;
                if (selectedVariationOption == null) return;

                // In guided mode the product must already be on an order line with the same
                // attribute option, compared without case. Otherwise an alert is shown and nothing
                // is returned.
                if (IsGuidedMode && InitialParameter.OrderLineItemViewModels.FirstOrDefault(i =>
                    i.Product.Id == SelectedProduct.Id &&
                    string.Equals(i.SelectedAttributeOption, selectedVariationOption,
                        StringComparison.OrdinalIgnoreCase)) == null)
                {
                    Dialog.Alert(AppResource.ScannedItemAbsentMessage,
                        AppResource.InvalidCode, AppResource.Close);
                    return;
                }

                var resultData = new ScannedProductResult
                {
                    Product = SelectedProduct,
                    SelectedVariationOption = selectedVariationOption,
                    Quantity = ProductQuantity
                };
            
                // Batches and remarks are only attached in batch mode. In SKU mode the result has
                // product, option and quantity only.
                if (EditInventoryLineItemMode == EditInventoryLineItemMode.Batch)
                {
                    resultData.BatchesResult = new NewBatchesResult
                    {
                        BatchesItems = SelectedBatchItems,
                        Remarks = ProductRemarks
                    };
                }

                // Closing hands resultData back to the screen that opened this one.
                await Navigation.Close(this, resultData);
            });
        }

        /// <summary>
        /// Marks exactly one candidate selected, makes it the product in the result, and selects
        /// its first unit option by default.
        /// </summary>
        private void SelectProduct(InventoryOrderLineItemViewModel product)
        {
            Products.ForEach(a => a.IsSelected = false);
            product.IsSelected = true;
            SelectedProduct = product.Product;
            SelectedProductVariations = GetProductVariations();
            SelectedProductVariations.First().IsSelected = true;
        }

        /// <summary>
        /// Behaves like a radio group: every option is cleared, then the tapped one is selected.
        /// </summary>
        private void SelectProductVariation(FilterOptionItemViewModel option)
        {
            SelectedProductVariations.ForEach(variation => { variation.IsSelected = false; });
            option.IsSelected = true;
        }

        /// <summary>
        /// Always the first candidate, even after another one is chosen through SelectProduct, so
        /// the properties derived from it follow the first candidate.
        /// </summary>
        public InventoryOrderLineItemViewModel SelectedItem => Products.FirstOrDefault();

        /// <summary>
        /// Disabled when CanModifyQuantity is false, so under forced scanning the count comes only
        /// from scans.
        /// </summary>
        public ICommand IncreaseQuantityCommand => new Command(() => IncreaseProductQuantity(), () => CanModifyQuantity);
        public ICommand DecreaseQuantityCommand => new Command(() => DecreaseProductQuantity(), () => CanModifyQuantity);

        /// <summary>
        /// A decimal view over the int ProductQuantity. Example: setting 2.7 while the quantity is
        /// 2 stores (int)2.7, which is 2, and the raise makes the view show 2 again.
        /// </summary>
        public decimal SelectedItemQuantity
        {
            get => ProductQuantity;
            set
            {
                if (decimal.Equals(SelectedItemQuantity, value)) return;
                ProductQuantity = (int)value;
                RaisePropertyChanged(() => SelectedItemQuantity);
            }
        }

        public ICommand DismissPopupCommand => new Command(DismissPopup);

        /// <summary>
        /// Dispatches on the mode. SKU confirms directly, and Batch first applies the batch checks.
        /// </summary>
        public ICommand ConfirmInventoryOrderLineItemCommand => new Command<InventoryOrderLineItemViewModel>(item =>
        {
            switch (EditInventoryLineItemMode)
            {
                case EditInventoryLineItemMode.Sku:
                    ConfirmProductDetails();
                    break;
                case EditInventoryLineItemMode.Batch:
                    ConfirmBatchSelectionAsync();
                    break;
                default:
                    return;
            }
        });

        public string AddedBatch
        {
            get => _addedBatch;
            set
            {
                if (string.Equals(_addedBatch, value, StringComparison.Ordinal)) return;
                _addedBatch = value;
                RaisePropertyChanged(() => AddBatchCommand);
                RaisePropertyChanged(() => AddedBatch);
            }
        }

        public decimal AddedBatchQuantity
        {
            get => _addedBatchQuantity;
            set
            {
                if (decimal.Equals(_addedBatchQuantity, value)) return;
                _addedBatchQuantity = value;
                RaisePropertyChanged(() => AddBatchCommand);
                RaisePropertyChanged(() => AddedBatchQuantity);
            }
        }

        /// <summary>
        /// A new command on each read, re-fetched when AddedBatch, AddedBatchQuantity or
        /// SelectedBatchItems change.
        /// </summary>
        public ICommand AddBatchCommand => new Command(AddBatch);

        public bool IsGuidedModeProduct => SelectedItem?.IsGuidedMode ?? false;

        /// <summary>
        /// Collection changes do not notify this sum, so AddBatch and DeleteScannedBatchNumber
        /// raise it themselves.
        /// </summary>
        public decimal TotalItemsCount => SelectedBatchItems.Sum(item => item.Count);

        public ObservableCollection<BatchItem> SelectedBatchItems
        {
            get => _selectedBatchItems;
            set
            {
                if (Equals(SelectedBatchItems, value)) return;
                _selectedBatchItems = value;
                RaisePropertyChanged(() => AddBatchCommand);
                RaisePropertyChanged(() => TotalItemsCount);
                RaisePropertyChanged(() => DeleteScannedBatchNumberCommand);
                RaisePropertyChanged(() => SelectedBatchItems);
            }
        }

        public ICommand ConfimBatchSelectionCommand => new Command(ConfirmBatchSelectionAsync);
        public ICommand CancelBatchSelectionCommand => new Command(CancelBatchSelectionAsync);

        public EditInventoryLineItemMode EditInventoryLineItemMode
        {
            get => _editInventoryLineItemMode;
            set
            {
                // Raises the scan command as well, because OnBarcodeScanned treats scans
                // differently in batch mode.
                if (_editInventoryLineItemMode == value) return;
                _editInventoryLineItemMode = value;
                RaisePropertyChanged(() => OnBarcodeScannedCommand);
                RaisePropertyChanged(() => ConfirmInventoryOrderLineItemCommand);
                RaisePropertyChanged(() => EditInventoryLineItemMode);
            }
        }

        public ICommand SelectSkuOptionCommand => new Command(() =>
        {
            EditInventoryLineItemMode = EditInventoryLineItemMode.Sku;
        });

        public ICommand SelectBatchOptionCommand => new Command(() =>
        {
            EditInventoryLineItemMode = EditInventoryLineItemMode.Batch;
        });

        /// <summary>
        /// Zero when there is no candidate, and then no guided batch total can pass the check in
        /// ConfirmBatchSelectionAsync unless it is zero too.
        /// </summary>
        public decimal OriginalGuidedModeProductQuantity => SelectedItem?.OriginalGuidedModeQuantity ?? 0;
        public string ProductRemarks => SelectedItem?.Remarks ?? string.Empty;

        public ICommand DeleteScannedBatchNumberCommand =>
            new Command<BatchItem>(item =>
            {
                DeleteScannedBatchNumber(item);
            });

        /// <summary>
        /// Removing an item that is not in the collection changes nothing, but the total is still
        /// raised.
        /// </summary>
        private void DeleteScannedBatchNumber(BatchItem item)
        {
            SelectedBatchItems.Remove(item);
            RaisePropertyChanged(() => TotalItemsCount);
        }

        private void DismissPopup()
        {
            IsPopupVisible = false;
        }

        /// <summary>
        /// Needs a non-zero quantity and a non-blank batch number. An existing batch with exactly
        /// the same number, compared case-sensitively, is topped up. Example: B1 with 2 and then B1
        /// with 3 give one B1 with 5.
        /// </summary>
        private void AddBatch()
        {
            if (AddedBatchQuantity == 0) return;
            if (string.IsNullOrWhiteSpace(AddedBatch)) return;

            var alreadyExistingBatch = SelectedBatchItems
                .FirstOrDefault(barcode => barcode.BatchNumber == AddedBatch);
            if (alreadyExistingBatch != null)
            {
                alreadyExistingBatch.Count += AddedBatchQuantity;
            }
            else
            {
                var addedBatch = new BatchItem
                {
                    BatchNumber = AddedBatch,
                    Count = AddedBatchQuantity
                };
                SelectedBatchItems.Add(addedBatch);
            }

            // Clears the inputs so that the next scan or entry starts a new batch.
            AddedBatchQuantity = 0;
            AddedBatch = string.Empty;
            RaisePropertyChanged(() => TotalItemsCount);
        }

        /// <summary>
        /// Only variable products, judged by the first candidate, may be confirmed with batches. In
        /// guided mode the batch total must not exceed the original quantity; for example, 3 plus 3
        /// against 5 is refused.
        /// </summary>
        private async void ConfirmBatchSelectionAsync()
        {
            if (SelectedItem.Product.IsVariable == false)
            {
                await Dialog.AlertAsync(AppResource.OnlyVariableProductIsSupportedNow);
                return;
            }

            if (IsGuidedModeProduct && TotalItemsCount > OriginalGuidedModeProductQuantity)
            {
                await Dialog.AlertAsync(AppResource.QuantityExceededMessage,
                    AppResource.QuantityExceeded, AppResource.Close);
                return;
            }

            // Ends in the common confirmation path, which attaches SelectedBatchItems because the
            // mode is Batch.
            ConfirmProductDetails();
        }

        /// <summary>
        /// Asks before discarding only when batches have been entered. Dismissing only hides the
        /// popup and keeps ScannedInput, unlike CancelProductDetails.
        /// </summary>
        private async void CancelBatchSelectionAsync()
        {
            if (SelectedBatchItems.Any())
            {
                var confirmed = await Dialog.ConfirmAsync(AppResource.DiscardChangesQuestion,
                    AppResource.DiscardChanges, AppResource.Confirm);
                if (confirmed == false) return;
            }

            DismissPopup();
        }
    }
}
