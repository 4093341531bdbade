/*
 * A stock-count catalog view model. Picking a product opens a details popup, where the user enters
 * counted and damaged quantities, a batch and photos; confirming turns the entry into cart lines
 * in the cart named CartName. SelectProduct fills either SelectedItem or SelectedWholesaleItem,
 * and the popup type follows from that. ConfirmItemDetails, CancelItemDetails and the popup-close
 * prompt read and clear both. While the view is shown, scans from an external barcode scanner are
 * looked up and broadcast through MessagingCenter. Camera and gallery photos attach to whichever
 * selection is active.
 */
using MvvmCross.ViewModels;
using Plugin.Media.Abstractions;
using Alvevo.Arclight.Base.Core.Comparers;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.ViewModels.Catalogs
{
    /// <summary>
    /// Overrides the base catalog's hooks for special categories, item conversion, sorting and
    /// selection. AddToCart is left empty, so products reach the cart only through
    /// ConfirmItemDetails.
    /// </summary>
    public class ProductStockCountCatalogViewModel : PellaDexCatalogViewModel
    {
        #region Services
        /// <summary>
        /// Gallery picker used by SelectAPhotoAsync; it is initialized on each pick before its
        /// support flag is read.
        /// </summary>
        private readonly Plugin.Media.Abstractions.IMedia _media;
        /// <summary>
        /// Compresses a picked gallery image in place at its storage path.
        /// </summary>
        private readonly IPhotoService _photo;
        private readonly ICameraService _camera;
        /// <summary>
        /// Delivers raw barcode text from an external scanner while subscribed between ViewAppeared
        /// and ViewDisappeared.
        /// </summary>
        private readonly IExternalBarcodeScannerSubscriber _externalBarcodeScanner;
        /// <summary>
        /// Turns scanned barcode text into a result carrying a cart item or an error message.
        /// </summary>
        private readonly IExternalBarcodeScannerHandlerService _externalBarcodeScannerService;
        #endregion

        #region Attributes
        private bool _isAttachmentPanelVisible;
        /// <summary>
        /// Details for a non-wholesale product; non-null only while its popup is open and being
        /// edited.
        /// </summary>
        private VariableStockCountProductDetailsItemViewModel _selectedItem;
        /// <summary>
        /// Details for a wholesale product, holding one counting line per entry; photos go to the
        /// line at SelectedLineItemIndex.
        /// </summary>
        private WholesaleStockCountProductDetailsItemViewModel _selectedWholesaleItem;
        /// <summary>
        /// Set while a scanned barcode is being looked up; scans that arrive during that time are
        /// dropped, not queued.
        /// </summary>
        private bool _isExternalBarcodeScanning;
        #endregion

        #region Constructor
        public ProductStockCountCatalogViewModel(
            ICooldownService cooldown,
            ICatalogService catalog,
            IFeeService shipping,
            IPersonalizedCatalogService personalizedCatalogService,
            IProductRepository productRepository,
            IPersonalizedCatalogRepository personalizedCatalogRepository,
            IProductIntegrityService productIntegrity,
            IBranchRepository branchRepository,
            ICartService cart,
            IMedia media,
            IPhotoService photo,
            ICameraService camera,
            IExternalBarcodeScannerSubscriber externalBarcodeScanner,
            IExternalBarcodeScannerHandlerService externalBarcodeScannerService,
            IProductManagerService productManager)
            : base(cooldown,
                   catalog,
                   shipping,
                   personalizedCatalogService,
                   productRepository,
                   personalizedCatalogRepository,
                   productIntegrity,
                   branchRepository,
                   cart,
                   productManager)
        {
            _media = media;
            _photo = photo;
            _camera = camera;
            _externalBarcodeScanner = externalBarcodeScanner;
            _externalBarcodeScannerService = externalBarcodeScannerService;
        }

        /// <summary>
        /// The two flags are set before calling base.Initialize, so any base initialization that
        /// reads them sees these values.
        /// </summary>
        public override Task Initialize()
        {
            OnlyVariableProducts = true;
            ViewToggleAvailable = false;
            return base.Initialize();
        }

        /// <summary>
        /// Replaces the base value setup with settings plus a refresh of the source and target
        /// location selectors.
        /// </summary>
        protected override void SetValues()
        {
            SetSettings();
            UpdateFromLocationSelector();
            UpdateToLocationSelector();
        }
        #endregion

        #region Properties
        public bool IsAttachmentPanelVisible
        {
            get => _isAttachmentPanelVisible;
            set
            {
                if (_isAttachmentPanelVisible == value)
                    return;

                _isAttachmentPanelVisible = value;
                RaisePropertyChanged(() => IsAttachmentPanelVisible);
            }
        }

        /// <summary>
        /// Localized label followed by the currency symbol in parentheses, rebuilt on each read.
        /// </summary>
        public string CurrentPriceHint
            => $"{AppResource.CurrentPrice} ({Settings.CurrencySymbol})";

        /// <summary>
        /// Read live from the cloud stock settings on every get.
        /// </summary>
        public bool IsPriceInputVisible
            => Settings.CloudSettings.SettingsStock.EnableStockCountPriceInput;
        #endregion

        #region Commands
        /// <summary>
        /// Each command getter builds a new Command, so raising a change for a command property
        /// hands the view a fresh instance.
        /// </summary>
        public ICommand SelectProductCommand
            => new Command<IBoCatalogItemViewModel>(item => SelectProduct(item));

        public ICommand ConfirmItemDetailsCommand
            => new Command(ConfirmItemDetails);

        public ICommand CancelItemDetailsCommand
            => new Command(CancelItemDetails);

        public ICommand ShowAttachmentPanelCommand
            => new Command(ShowAttachmentPanel);

        public ICommand SelectPhotoCommand
            => new Command(async () => await SelectAPhotoAsync());

        public ICommand TakePhotoCommand
            => new Command(async () => await TakeAPhotoAsync());

        public ICommand GoToBatchScannerPageCommand
            => new Command(async () => await GoToBatchScannerPageAsync());

        public ICommand NavigateToImageViewCommand
            => new Command<MediaAttachmentItemViewModel>(async (attachment) => await NavigateToImageViewAsync(attachment));
        #endregion

        #region ItemPropeties
        /// <summary>
        /// Raises a change for ConfirmItemDetailsCommand as well, so the confirm button rebinds
        /// whenever the selection changes.
        /// </summary>
        public VariableStockCountProductDetailsItemViewModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value))
                    return;

                _selectedItem = value;
                RaisePropertyChanged(() => ConfirmItemDetailsCommand);
                RaisePropertyChanged(() => SelectedItem);
            }
        }

        /// <summary>
        /// Same pattern as SelectedItem, for the wholesale popup.
        /// </summary>
        public WholesaleStockCountProductDetailsItemViewModel SelectedWholesaleItem
        {
            get => _selectedWholesaleItem;
            set
            {
                if (Equals(_selectedWholesaleItem, value))
                    return;

                _selectedWholesaleItem = value;
                RaisePropertyChanged(() => ConfirmItemDetailsCommand);
                RaisePropertyChanged(() => SelectedWholesaleItem);
            }
        }

        public bool IsExternalBarcodeScanning
        {
            get => _isExternalBarcodeScanning;
            set
            {
                if (_isExternalBarcodeScanning == value)
                    return;

                _isExternalBarcodeScanning = value;
                RaisePropertyChanged(() => IsExternalBarcodeScanning);
            }
        }
        #endregion

        #region View Related
        /// <summary>
        /// Each appearance subscribes a handler that looks up a scanned barcode in the background
        /// against the current supplier, source branch and cart.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            _externalBarcodeScanner.Subscribe((barcodeText) =>
            {
                // This check drops a scan while another lookup runs, so at most one lookup is
                // started at a time through this handler.
                if (!IsExternalBarcodeScanning)
                {
                    RunInBackground(async () =>
                    {
                        IsExternalBarcodeScanning = true;
                        try
                        {
                        // A null FromBranchId is passed as branch 0.
                        var cartlineItem = await _externalBarcodeScannerService.GetProductScannedAsync(CurrentSupplier, barcodeText, FromBranchId ?? 0, CartName);
                        // Success needs both a non-null result and an empty ErrorMessage; every
                        // other outcome shows the product-doesn't-exist alert.
                        if (cartlineItem != null && cartlineItem.ErrorMessage.IsNullOrEmpty())
                        {
                            // Listeners subscribed to this message key receive the scanned cart
                            // line; the toast names the product from the result.
                            MessagingCenter.Send<object, ExternalBarcodeScannerResult>(this, "ItemIsScannedWithExternalBarcodeScanner", cartlineItem);
                            ShowToast($"{AppResource.Added} {cartlineItem.CartItem.ProductDisplayName}.");
                        }
                        else
                        {
                            // The alert is not awaited, so the finally block clears the flag
                            // without waiting for the user to close it.
                            _ = Dialog.Alert(AppResource.ProductDoesntExist, AppResource.Invalid);
                        }

                        }
                        finally
                        {
                            // Runs even if the lookup throws, so a failed scan never leaves later
                            // scans blocked.
                            IsExternalBarcodeScanning = false;
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Unsubscribing here stops scans from being handled while the page is hidden.
        /// </summary>
        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            _externalBarcodeScanner.Unsubscribe();
        }
        #endregion

        #region Logic
        /// <summary>
        /// Registers category loaders keyed by special category id. Key 0 loads the supplier's
        /// visible categories under root id 0 for the selected customer. Key -2 has no
        /// subcategories.
        /// </summary>
        protected override void SetSpecialCategoriesLogic()
        {
            const int CategoryId = 0;

            SpecialCategoriesLogic.Add(0, () =>
            {
                var selectedUser = Session.SelectedCustomer;
                var enableProductSearchByPurchaseDate = Settings.CloudSettings.SettingsCatalog.EnableFrequentlyPurchasedProducts && selectedUser != null;

                return new(ProductRepository.GetVisibleCategories(CurrentSupplier, selectedUser, CategoryId));
            });

            // Frequently purchased products are listed as products under -2, not as categories.
            SpecialCategoriesLogic.Add(-2, () => new List<WpCategory>()); // Frequently Purchased Products For Selling
        }

        /// <summary>
        /// Registers product loaders keyed by special category id. The root (0) shows no products
        /// of its own. Key -2 lists the supplier's frequently purchased products for the selected
        /// customer, or a null customer id when none is selected.
        /// </summary>
        protected override void SetSpecialCategoryProductLogic()
        {
            _ = Session.SelectedCustomer;
            _ = CurrentCategoryId;

            SpecialCategoryProductLogic.Add(0, () => new List<WpProduct>());

            SpecialCategoryProductLogic.Add(-2, () =>
            {
                return ProductRepository
                    .GetFrequentlyPurchasedProducts(CurrentSupplier, Session.SelectedCustomer?.Id).ToList();
            });
        }

        /// <summary>
        /// Resolves the branch id once and hands it to every created item.
        /// </summary>
        protected override IList<IBoCatalogItemViewModel> ConvertToItemViewModels(IEnumerable<ICatalogItem> catalogItems, WpUser selectedUser)
        {
            var branchId = GetBranchId();
            return catalogItems.Select(c => ToItemViewModel(c, branchId, selectedUser)).ToList();
        }

        /// <summary>
        /// A WpProduct becomes a stock-count product item; any other item is passed to the category
        /// item through an as-cast to WpCategory.
        /// </summary>
        protected IBoCatalogItemViewModel ToItemViewModel(
            ICatalogItem catalogItem,
            int branchId,
            WpUser selectedUser)
        {
            if (catalogItem is WpProduct p)
                return new CatalogProductStockCountItemViewModel(p, branchId, selectedUser, ProductIntegrity, Settings, Session);

            return new CatalogCategoryItemViewModel(catalogItem as WpCategory);
        }

        /// <summary>
        /// Carries quantity and visible attribute option from an old item to its replacement. When
        /// the old item is not a stock-count item, the new item copies its own values, so nothing
        /// changes. newItem must be a CatalogProductStockCountItemViewModel, since its cast is not
        /// checked.
        /// </summary>
        protected override void PopulateItemWithPreviousValue(IBoCatalogItemViewModel oldItem, IBoCatalogItemViewModel newItem)
        {
            var newCatalogItem = newItem as CatalogProductStockCountItemViewModel;
            var oldCatalogItem = oldItem as CatalogProductStockCountItemViewModel;
            if (oldCatalogItem == null)
                oldCatalogItem = newCatalogItem;

            newCatalogItem.Quantity = oldCatalogItem.Quantity;
            newCatalogItem.SelectedVisibleAttributeOption = oldCatalogItem.SelectedVisibleAttributeOption;
        }

        /// <summary>
        /// Only categories are handled here, by pushing and loading them in the background.
        /// Products open through SelectProductCommand instead.
        /// </summary>
        protected override void SelectItem(IBoCatalogItemViewModel item)
        {
            RunInBackground(() =>
            {
                if (item is CatalogCategoryItemViewModel category)
                    PushCategoryAndLoad(category.Id, category.DisplayName);
            });
        }

        /// <summary>
        /// Order comes entirely from ProductSelectionCatalogItemViewModelComparer.
        /// </summary>
        protected override IList<IBoCatalogItemViewModel> SortItemViewModels(IEnumerable<IBoCatalogItemViewModel> catalogItems)
        {
            var comparer = new ProductSelectionCatalogItemViewModelComparer();
            return catalogItems.OrderBy(vm => vm, comparer).ToList();
        }

        protected override void AddToCart(IBoCatalogItemViewModel item)
        {
        }

        /// <summary>
        /// item must be a CatalogProductStockCountItemViewModel. Wholesale products get their
        /// details item built in the background and then show the wholesale popup. Others get an
        /// edit-mode item built synchronously. Both start with counted and damaged quantities at 0
        /// and copy price, batch, barcode, shelf and remark from the catalog item.
        /// </summary>
        private void SelectProduct(IBoCatalogItemViewModel item)
        {
            var productItemViewModel = item as CatalogProductStockCountItemViewModel;
            var product = productItemViewModel.Product;

            if (product.IsWholesale)
            {
                RunInBackground(() =>
                {
                    // Only the wholesale details item gets Settings and Navigation passed in.
                    SelectedWholesaleItem = new WholesaleStockCountProductDetailsItemViewModel(
                        ProductIntegrity, Settings, product, Navigation)
                    {
                        Product = product,
                        SelectedUser = Session.SelectedCustomer,
                        CurrencySymbol = CurrencySymbol,
                        ProductDisplayName = product.ProductDisplayName,
                        ProductSku = productItemViewModel.ProductSku,
                        ImageUrl = productItemViewModel.ImageUrl,
                        ProductCurrentPrice = productItemViewModel.CurrentPrice,
                        ProductBasePrice = productItemViewModel.BasePrice,
                        BatchNumber = productItemViewModel.BatchNumber,
                        CanSelectBatches = CanSelectBatches,
                        Barcode = productItemViewModel.Barcode,
                        VariationShelf =  productItemViewModel.VariationShelf,
                        StockCountDamagedQuantity = 0,
                        StockCountQuantity = 0,
                        LineItemRemark = productItemViewModel.LineItemRemark
                    };

                    CurrentBottomPopup = PopupType.StockCountSelectedWholesaleItemDetails;
                    IsPopupVisible = true;
                });
                return;
            }

            // The stock-count attribute option starts at the option currently visible in the
            // catalog row.
            SelectedItem = new VariableStockCountProductDetailsItemViewModel(ProductIntegrity)
            {
                IsEditMode = true,
                Product = product,
                SelectedUser = Session.SelectedCustomer,
                CurrencySymbol = CurrencySymbol,
                ProductDisplayName = product.ProductDisplayName,
                ProductSku = productItemViewModel.ProductSku,
                ImageUrl = productItemViewModel.ImageUrl,
                ProductCurrentPrice = productItemViewModel.CurrentPrice,
                ProductBasePrice = productItemViewModel.BasePrice,
                BatchNumber = productItemViewModel.BatchNumber,
                CanSelectBatches = CanSelectBatches,
                Barcode = productItemViewModel.Barcode,
                VariationShelf =  productItemViewModel.VariationShelf,
                StockCountDamagedQuantity = 0,
                StockCountQuantity = 0,
                LineItemRemark = productItemViewModel.LineItemRemark,
                ProductAttributeOptionName = productItemViewModel.VisibleAttributeOptionName,
                ProductAttributeOptions = productItemViewModel.VisibleAttributeOptions,
                SelectedVisibleAttributeOption = productItemViewModel.SelectedVisibleAttributeOption,
                StockCountSelectedAttributeOption = productItemViewModel.SelectedVisibleAttributeOption
            };

            // The popup type and visibility are set after the details item is assigned, so the
            // popup opens with its data in place.
            CurrentBottomPopup = PopupType.StockCountSelectedItemDetails;
            IsPopupVisible = true;
        }

        /// <summary>
        /// When a search result carries a product id, the matching item in the loaded Items opens
        /// its details. With no id, or no loaded item with that id, nothing more happens.
        /// </summary>
        protected override void SearchResultAdditionalLogic(CatalogSearchResult searchResult)
        {
            base.SearchResultAdditionalLogic(searchResult);

            if (searchResult is ISearchResultWithProductId result)
            {
                if (result.ProductId.HasValue)
                {
                    var item = Items.FirstOrDefault(x => x.Id == result.ProductId);
                    if (item != null)
                        SelectProduct(item);
                }
            }
        }

        /// <summary>
        /// When the popup closes while a selection is pending, the user is asked to discard it. Yes
        /// clears both selections; no reopens the popup. CancelItemDetails nulls both selections
        /// before hiding the popup, so a hide that reaches this hook from there finds nothing and
        /// shows no prompt.
        /// </summary>
        protected override void OnPopupVisibilityChanged(bool isPopupVisible)
        {
            if (!isPopupVisible) // Popup is about to close
            {
                if (SelectedItem != null || SelectedWholesaleItem != null)
                {
                    RunInForeground(async () =>
                    {
                        if (await Dialog.ConfirmAsync(AppResource.DiscardChangesQuestion, AppResource.DiscardChanges))
                        {
                            RunInBackground(() =>
                            {
                                SelectedItem = null;
                                SelectedWholesaleItem = null;
                            });
                        }
                        else
                        {
                            IsPopupVisible = true;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Wholesale lines are added first, then any plain item, and CancelItemDetails closes the
        /// popup in both cases.
        /// </summary>
        private void ConfirmItemDetails()
        {
            RunInBackground(() =>
            {
                if (SelectedWholesaleItem != null)
                {
                    // This return leaves the whole background action, so nothing is added and the
                    // popup stays open.
                    if (!SelectedWholesaleItem.CanConfirm)
                        return;

                    SelectedWholesaleItem.IsAddToCartInProgress = true;

                    var items = new List<CartLineItem>();

                    // A line is kept if it has damaged-item photos or a damaged or counted
                    // quantity above 0. For example, a line with 0 counted, 0 damaged and no
                    // photos is dropped, while one with 0 counted, 2 damaged is kept.
                    foreach (var confirmedItem in SelectedWholesaleItem.ConfirmedLineItems
                        .Where(i => i.HasDamagedItemPhotos || i.StockCountDamagedQuantity > 0 || i.StockCountQuantity > 0).ToList())
                    {
                        var cartItem = SelectedWholesaleItem.ToCartLineItem(confirmedItem);
                        items.Add(cartItem);
                    }

                    // All kept wholesale lines go to the cart in a single call.
                    Cart.AddToCart(items, CartName);

                    ShowToast($"{AppResource.Added} {SelectedWholesaleItem.ProductDisplayName}.");

                    SelectedWholesaleItem.IsAddToCartInProgress = false;
                }

                if (SelectedItem != null)
                {
                    ShowToast($"{AppResource.Added} {SelectedItem.ProductDisplayName}.");

                    var cartItem = SelectedItem.ToCartItem();
                    Cart.AddToCart(cartItem, CartName);
                }

                CancelItemDetails();
            });
        }

        /// <summary>
        /// Both selections are cleared before the popup is hidden, which lets the close hook skip
        /// the discard prompt.
        /// </summary>
        private void CancelItemDetails()
        {
            SelectedItem = null;
            SelectedWholesaleItem = null;
            IsPopupVisible = false;
        }

        /// <summary>
        /// Marks searches started from this page as inventory-mode searches.
        /// </summary>
        protected override CatalogSearchParameter GetSearchParameter(bool startBarcodeScanning = false)
        {
            var parameter = base.GetSearchParameter(startBarcodeScanning);
            parameter.ViewModelMode = Mode.Inventory;
            return parameter;
        }
        #endregion

        #region Image handling
        private void ShowAttachmentPanel()
        {
            IsAttachmentPanelVisible = true;
        }

        /// <summary>
        /// The camera call runs inside EnsureSingleNavigationAsync. A null file or empty path, for
        /// example when capture is cancelled, attaches nothing.
        /// </summary>
        private async Task TakeAPhotoAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                MediaFile file = await _camera.TakePhotoAsync();

                if (file != null && !string.IsNullOrEmpty(file.Path))
                {
                    AddNewImageFile(file.Path);
                }
            });
        }

        /// <summary>
        /// Initialize must run before IsPickPhotoSupported is read. A cancelled pick returns null
        /// and attaches nothing.
        /// </summary>
        private async Task SelectAPhotoAsync()
        {
            await _media.Initialize();
            if (!_media.IsPickPhotoSupported)
            {
                ShowToast(AppResource.PickPhotoIsNotSupportedOnThisDevice);
                return;
            }

            var file = await _media.PickPhotoAsync();
            if (file == null)
                return;

            // The path is saved before compression, and that same path is then attached.
            string originalFilePath = file.Path;
            _photo.CompressImageInStorage(file.Path);
            AddNewImageFile(originalFilePath);
        }

        /// <summary>
        /// A selected plain item takes the photo first; otherwise it goes to the wholesale line at
        /// SelectedLineItemIndex. With 3 lines, index 2 targets the third line, while index 3 adds
        /// nothing. A property change for SelectedWholesaleItem is still raised in that case.
        /// </summary>
        private void AddNewImageFile(string filePath)
        {
            var imageItem = new MediaAttachmentItemViewModel(null, filePath);

            if (SelectedItem != null)
            {
                SelectedItem.AddNewImageFileCommand.Execute(filePath);
                RaisePropertyChanged(() => SelectedItem);
            }
            else if (SelectedWholesaleItem?.SelectedLineItemIndex != null)
            {
                if (SelectedWholesaleItem.StockCountingLineItems.Count > SelectedWholesaleItem.SelectedLineItemIndex)
                {
                    SelectedWholesaleItem.StockCountingLineItems[SelectedWholesaleItem.SelectedLineItemIndex].AddNewImageFileCommand.Execute(filePath);
                }

                RaisePropertyChanged(() => SelectedWholesaleItem);
            }
        }
        #endregion

        #region Batch Scanner
        /// <summary>
        /// Scans once for a batch and copies the first returned batch number into SelectedItem.
        /// This needs SelectedItem to be non-null and a non-null result to hold at least one entry,
        /// because First throws on an empty list.
        /// </summary>
        private async Task GoToBatchScannerPageAsync()
        {
            var result = await Navigation.Navigate<NewBatchBarcodeScannerViewModel, NewBarcodeScannerParameter, IList<BatchItem>>(new NewBarcodeScannerParameter
            {
                ScanningMode = Enums.ScanningMode.ScanOnce
            });

            if (result != null)
            {
                SelectedItem.BatchNumber = result.First().BatchNumber;
            }
        }
        #endregion

        #region Navigation
        /// <summary>
        /// Shows the attachment with deletion enabled. A true result removes it from SelectedItem's
        /// damaged-item photos only.
        /// </summary>
        public async Task NavigateToImageViewAsync(MediaAttachmentItemViewModel attachment)
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                string file = attachment.ImageToUploadPath;
                if (await Navigation.Navigate<ViewImageAttachmentViewModel, ViewImageAttachmentParameter, bool>(new ViewImageAttachmentParameter
                {
                    ImageUrlAttachment = file,
                    ImageTitle = AppResource.Attachment,
                    EnableImageSharing = false,
                    EnableDeletion = true
                }))
                {
                    var items = SelectedItem.DamagedItemPhotos;
                    items.Remove(attachment);
                    // The list is assigned back to the property and change is raised, so the
                    // details view refreshes after the removal.
                    SelectedItem.DamagedItemPhotos = items;
                    RaisePropertyChanged(() => SelectedItem);
                }
            });
        }
        #endregion
    }
}
