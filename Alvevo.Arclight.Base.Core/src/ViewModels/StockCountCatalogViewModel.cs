/*
 * Drives a stock-count catalog screen where the user picks a product, enters counted, damaged and
 * optionally priced quantities, attaches damage photos, and adds the result to a cart. A popup
 * shows the selected item: ShowItemDetails opens it, clears the shared photo list and sets the
 * selection, and AddStockCountToCart or Cancel close it. Photos from the camera or gallery go into
 * DamagedSelectedItemImages. AddStockCountToCart copies them onto the item, builds the cart item
 * and then zeroes the item for the next count. Category taps open a nested catalog of the same
 * type, and a messaging-center message closes each stock-count view that is subscribed to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.SharedLibrary.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class StockCountCatalogViewModel : BaseCatalogViewModel
    {
        /// <summary>
        /// Assigned from the separate integrity constructor argument, not the productIntegrity one
        /// passed to the base; ShowItemDetails uses it to get base prices.
        /// </summary>
        private readonly IProductIntegrityService _productIntegrity;
        private readonly IMedia _media;
        private readonly IPermissionService _permission;
        private readonly IPhotoService _photo;
        private readonly ICameraService _camera;

        private bool isItemDetailsVisible;
        private bool isPriceFieldVisible;
        private StockCountCatalogItemViewModel selectedItem;
        /// <summary>
        /// Mutated in place with Clear, Add and Remove, which bypass the property setter, so each
        /// mutation raises HasProofOfDamage by hand.
        /// </summary>
        private ObservableCollection<PhotoAttachmentItemViewModel> damagedSelectedItemImages = new ObservableCollection<PhotoAttachmentItemViewModel>();
        private bool isAttachmentPanelVisible;
        private int popupSelectedTabIndex;

        public StockCountCatalogViewModel(
            IPersonalizedCatalogRepository personalizedCatalogRepository,
            IProductRepository productRepository,
            IProductIntegrityService productIntegrity,
            ICartService cart,
            IBarcodeScannerService barcodeScanner,
            IExternalBarcodeScannerSubscriber externalBarcodeScannerSubscriber,
            ILineItemPriceExecutor lineItemPriceExecutor,
            IBranchRepository branchRepository,
            ICartIntegrityService cartIntegrity,
            IStockCountRepository stockCountRepository,
            ITaxService tax,
            IFeeService shipping,
            ILoyaltyPointRepository loyaltyPoint,
            IRewardService rewardService,
            IProductIntegrityService integrity,
            IMedia media,
            IPermissionService permission,
            IPhotoService photo,
            IPersonalizedCatalogService personalizedCatalogService,
            ITradeAgreementService tradeAgreement,
            ILuceneSearchService lucene,
            ICameraService camera, IProductManagerService productManager, ITradeAgreementV2Service tradeAgreementV2)
            : base(personalizedCatalogRepository, productRepository, productIntegrity, cart, barcodeScanner, externalBarcodeScannerSubscriber, lineItemPriceExecutor, branchRepository, cartIntegrity, stockCountRepository, tax, shipping, loyaltyPoint, rewardService, personalizedCatalogService, tradeAgreement, lucene, camera, productManager, tradeAgreementV2)
        {
            _productIntegrity = integrity;
            _media = media;
            _permission = permission;
            _photo = photo;
            _camera = camera;
        }

        public bool IsItemDetailsVisible
        {
            get => isItemDetailsVisible;
            set
            {
                if (isItemDetailsVisible == value)
                    return;

                isItemDetailsVisible = value;
                RaisePropertyChanged(() => IsItemDetailsVisible);
            }
        }

        public bool IsPriceFieldVisible
        {
            get => isPriceFieldVisible;
            set
            {
                if (isPriceFieldVisible == value)
                    return;

                isPriceFieldVisible = value;
                RaisePropertyChanged(() => IsPriceFieldVisible);
            }
        }

        /// <summary>
        /// Because every command property builds a new Command on each read, raising
        /// PropertyChanged for them makes bindings fetch fresh instances whenever the selection
        /// changes.
        /// </summary>
        public StockCountCatalogItemViewModel SelectedItem
        {
            get => selectedItem;
            set
            {
                if (Equals(selectedItem, value))
                    return;

                selectedItem = value;
                RaisePropertyChanged(() => ShowItemDetailsCommand);
                RaisePropertyChanged(() => AddStockCountToCartCommand);
                RaisePropertyChanged(() => DecreaseStockCountCurrentPriceCommand);
                RaisePropertyChanged(() => IncreaseStockCountCurrentPriceCommand);
                RaisePropertyChanged(() => DecreaseStockCountQuantityCommand);
                RaisePropertyChanged(() => IncreaseStockCountQuantityCommand);
                RaisePropertyChanged(() => DecreaseStockCountDamagedQuantityCommand);
                RaisePropertyChanged(() => IncreaseStockCountDamagedQuantityCommand);
                RaisePropertyChanged(() => SelectedItem);
            }
        }

        /// <summary>
        /// Resource text followed by the currency symbol in parentheses, used as the price field
        /// hint.
        /// </summary>
        public string CurrentPriceHint => AppResource.CurrentPrice + " (" + Settings.CurrencySymbol + ")";

        public bool IsPriceInputVisible => Settings.CloudSettings.SettingsStock.EnableStockCountPriceInput;

        /// <summary>
        /// Recomputed on each read, so it only updates in the UI when a PropertyChanged for it is
        /// raised.
        /// </summary>
        public bool HasProofOfDamage => DamagedSelectedItemImages.Any();

        public ObservableCollection<PhotoAttachmentItemViewModel> DamagedSelectedItemImages
        {
            get => damagedSelectedItemImages;
            // Compares against the current collection instance, so assigning the same collection
            // raises nothing.
            set
            {
                if (Equals(DamagedSelectedItemImages, value))
                    return;

                damagedSelectedItemImages = value;
                RaisePropertyChanged(() => HasProofOfDamage);
                RaisePropertyChanged(() => ShowItemDetailsCommand);
                RaisePropertyChanged(() => AddStockCountToCartCommand);
                RaisePropertyChanged(() => CancelCommand);
                RaisePropertyChanged(() => DamagedSelectedItemImages);
            }
        }

        public bool IsAttachmentPanelVisible
        {
            get => isAttachmentPanelVisible;
            set
            {
                if (isAttachmentPanelVisible == value)
                    return;

                isAttachmentPanelVisible = value;
                RaisePropertyChanged(() => IsAttachmentPanelVisible);
            }
        }

        /// <summary>
        /// Read straight from cloud settings on each access; nothing here raises a change for it.
        /// </summary>
        public bool ShowAddToCartButton => Settings.CloudSettings.SettingsStock.EnableGuidedMode;

        /// <summary>
        /// Takes the tapped item as the command parameter rather than using SelectedItem.
        /// </summary>
        public ICommand ShowItemDetailsCommand => new Command<ICatalogItemViewModel>(item => ShowItemDetails(item));

        public ICommand AddStockCountToCartCommand => new Command(() => AddStockCountToCart());

        public ICommand CancelCommand => new Command(() => Cancel());

        public ICommand GoToBatchScannerPageCommand => new Command(async () => await GoToBatchScannerPageAsync());

        public ICommand DecreaseStockCountCurrentPriceCommand => new Command(() => DecreaseStockCountCurrentPrice());

        public ICommand IncreaseStockCountCurrentPriceCommand => new Command(() => IncreaseStockCountCurrentPrice());

        public ICommand DecreaseStockCountQuantityCommand => new Command(() => DecreaseStockCountQuantity());

        public ICommand IncreaseStockCountQuantityCommand => new Command(() => IncreaseStockCountQuantity());

        public ICommand DecreaseStockCountDamagedQuantityCommand => new Command(() => DecreaseStockCountDamagedQuantity());

        public ICommand IncreaseStockCountDamagedQuantityCommand => new Command(() => IncreaseStockCountDamagedQuantity());

        public ICommand ShowAttachmentPanelCommand => new Command(() => ShowAttachmentPanel());

        public ICommand SelectAPhotoCommand => new Command(async () => await SelectAPhotoAsync());

        public ICommand TakeAPhotoCommand => new Command(async () => await TakeAPhotoAsync());

        public ICommand GoToStockCountCartCommand => new Command(async () => await GoToStockCountCartAsync());

        public ICommand NavigateToImageViewCommand => new Command<PhotoAttachmentItemViewModel>(async (attachment) => await NavigateToImageViewAsync(attachment));

        public int PopupSelectedTabIndex
        {
            get => popupSelectedTabIndex;
            set
            {
                if (popupSelectedTabIndex == value)
                    return;
                
                popupSelectedTabIndex = value;
                RaisePropertyChanged(() => PopupSelectedTabIndex);
            }
        }

        /// <summary>
        /// Subscribes before base initialization so the close message is handled while the catalog
        /// loads; the price field starts visible only when stock-count price input is enabled in
        /// settings.
        /// </summary>
        public override Task Initialize()
        {
            SubscribeToEvents();

            IsSearchVisible = true;
            IsPriceFieldVisible = Settings.CloudSettings.SettingsStock.EnableStockCountPriceInput;

            return base.Initialize();
        }

        protected override void SubscribeToEvents()
        {
            // The payload is the stock-count event id, passed through as the close result so the
            // caller receives it.
            MessagingCenter.Subscribe<object, int?>(this, "ShouldCloseStockCountViews", async (sender, stockCountEventId) =>
            {
                await Navigation.Close(this, stockCountEventId);
            });
        }

        /// <summary>
        /// Must use the same message name and type arguments as the subscription, or the handler
        /// stays registered.
        /// </summary>
        protected override void UnsubscribeFromEvents() => MessagingCenter.Unsubscribe<object, int?>(this, "ShouldCloseStockCountViews");

        /// <summary>
        /// Opens the attachment viewer with deletion on and sharing off; the viewer returns true
        /// when the user deleted the image.
        /// </summary>
        public async Task NavigateToImageViewAsync(PhotoAttachmentItemViewModel attachment)
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                string imageAttachmentPath = attachment.ImageToUploadPath;
                bool attachmentWasDeleted = await Navigation.Navigate<ViewImageAttachmentViewModel, ViewImageAttachmentParameter, bool>(new ViewImageAttachmentParameter
                {
                    ImageUrlAttachment = imageAttachmentPath,
                    ImageTitle = AppResource.Attachment,
                    EnableImageSharing = false,
                    EnableDeletion = true,
                });

                if (attachmentWasDeleted)
                {
                    DamagedSelectedItemImages.Remove(attachment);
                    // HasProofOfDamage can only turn false once the list is empty, so it is raised
                    // only then, and the popup goes back to its first tab because no photo remains
                    // to show.
                    if (!DamagedSelectedItemImages.Any())
                    {
                        PopupSelectedTabIndex = 0;
                        await RaisePropertyChanged(() => HasProofOfDamage);
                    }
                }
            });
        }

        /// <summary>
        /// A WpProduct that is not variable yields null; variable products and any other catalog
        /// item, such as a category, are wrapped in a stock-count item view model.
        /// </summary>
        protected override ICatalogItemViewModel ToItemViewModel(ICatalogItem catalogItem, ISettingsService settings, string currencySymbol, int fromBranchId, WpUser selectedUser)
        {
            if (catalogItem is WpProduct product && !product.IsVariable)
                return null;

            return new StockCountCatalogItemViewModel(this, catalogItem, settings, currencySymbol, fromBranchId, selectedUser, ProductIntegrity, LineItemPriceExecutor, Tax);
        }

        /// <summary>
        /// Only categories act here, opening a nested stock-count catalog for that category;
        /// product entries are handled through ShowItemDetailsCommand instead.
        /// </summary>
        protected override void SelectItem(ICatalogItemViewModel item)
        {
            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    if (item.IsCategory)
                    {
                        await Navigation.Navigate<StockCountCatalogViewModel, CatalogParameter>(GetCatalogParameter(item));
                    }
                });
            });
        }

        protected override void GoToCart()
        {
            RunInForeground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    // Branch and supervisor carry over from this screen's initial parameter, and
                    // the cart opens with the event marked as not started.
                    var parameter = new StockCountCartParameter
                    {
                        Branch = InitialParameter.Branch,
                        IsStockCountEventStarted = false,
                        Supervisor = InitialParameter.Supervisor
                    };
                    await Navigation.Navigate<StockCountCartViewModel, StockCountCartParameter>(parameter);
                });
            });
        }

        private async Task GoToBatchScannerPageAsync()
        {
            // ScanOnce mode; when a list comes back, the first entry's batch number is written to
            // the selected item.
            var parameter = new NewBarcodeScannerParameter { ScanningMode = ScanningMode.ScanOnce };
            var batchScannerPage = await Navigation.Navigate<NewBatchBarcodeScannerViewModel, NewBarcodeScannerParameter, IList<BatchItem>>(parameter);

            if (batchScannerPage != null)
                SelectedItem.BatchNumber = batchScannerPage.First().BatchNumber;
        }

        /// <summary>
        /// Items that cannot be added to the cart are ignored, so no popup opens for them.
        /// </summary>
        private void ShowItemDetails(ICatalogItemViewModel item)
        {
            if (item.CanAddToCart)
            {
                IsPopupVisible = true;
                IsItemDetailsVisible = true;
                SelectedItem = item as StockCountCatalogItemViewModel;
                // The base price comes from the product integrity service, using the product and
                // its currently selected variation id.
                SelectedItem.ProductBaseUnitPrice = _productIntegrity.GetBasePrice(item.Product, item.SelectedVariation.Id);

                // Clears photos left over from a previously shown item so they do not attach to
                // this one.
                DamagedSelectedItemImages.Clear();
                RaisePropertyChanged(() => HasProofOfDamage);
            }
        }

        private void AddStockCountToCart()
        {
            RunInBackground(() =>
            {
                // Replaces the item's photo list with the popup's photos, so repeated adds do not
                // accumulate old photos.
                SelectedItem.DamagedItemPhotos.Clear();
                SelectedItem.DamagedItemPhotos.AddRange(DamagedSelectedItemImages);
                var stockCount = SelectedItem;
                ShowToast($"{AppResource.Added} {stockCount.ProductDisplayName}.");
                // ToCartItem runs before ResetStockCountItem, which zeroes quantity, damaged
                // quantity, option index and batch number on this same instance.
                var cartItem = stockCount.ToCartItem();

                ResetStockCountItem(stockCount);

                // The cart name comes from the base class, so stock counts land in that named
                // cart.
                Cart.AddToCart(cartItem, CartName);
                IsPopupVisible = false;
            });
        }

        /// <summary>
        /// After the base copy, carries counted quantity, damaged quantity and the selected
        /// attribute option index to the replacing item; batch number and current price are not
        /// copied here.
        /// </summary>
        protected override void PopulateItemWithPreviousValue(ICatalogItemViewModel oldItem, ICatalogItemViewModel newItem)
        {
            base.PopulateItemWithPreviousValue(oldItem, newItem);

            if (oldItem is StockCountCatalogItemViewModel oldStockCount && newItem is StockCountCatalogItemViewModel newStockCount)
            {
                newStockCount.StockCountQuantity = oldStockCount.StockCountQuantity;
                newStockCount.StockCountDamagedQuantity = oldStockCount.StockCountDamagedQuantity;
                newStockCount.StockCountSelectedVisibleAttributeOptionIndex = oldStockCount.StockCountSelectedVisibleAttributeOptionIndex;
            }
        }

        /// <summary>
        /// Discards the popup's photos without touching the item's stored DamagedItemPhotos.
        /// </summary>
        private void Cancel()
        {
            IsPopupVisible = false;
            DamagedSelectedItemImages.Clear();
            RaisePropertyChanged(() => HasProofOfDamage);
        }

        /// <summary>
        /// Sets the item back to a clean count so it can be counted again after it was added to the
        /// cart.
        /// </summary>
        private static void ResetStockCountItem(StockCountCatalogItemViewModel stockCountItem)
        {
            stockCountItem.StockCountQuantity = decimal.Zero;
            stockCountItem.StockCountDamagedQuantity = decimal.Zero;
            stockCountItem.StockCountSelectedVisibleAttributeOptionIndex = 0;
            stockCountItem.BatchNumber = null;
        }

        /// <summary>
        /// On hide, drops the selection and the details flag; showing the popup changes nothing
        /// here.
        /// </summary>
        protected override void OnPopupVisibilityChanged(bool isPopupVisible)
        {
            if (isPopupVisible == false)
            {
                SelectedItem = null;
                IsItemDetailsVisible = false;
            }
        }

        /// <summary>
        /// Steps by one but only while above zero, so 3 becomes 2 and 0 stays 0.
        /// </summary>
        private void DecreaseStockCountCurrentPrice()
        {
            if (SelectedItem.CurrentPrice > decimal.Zero)
                SelectedItem.CurrentPrice -= 1;
        }

        /// <summary>
        /// Has no upper bound.
        /// </summary>
        private void IncreaseStockCountCurrentPrice()
        {
            SelectedItem.CurrentPrice += 1;
        }

        /// <summary>
        /// Same rule as the price: 2 becomes 1, 0 stays 0.
        /// </summary>
        private void DecreaseStockCountQuantity()
        {
            if (SelectedItem.StockCountQuantity > decimal.Zero)
                SelectedItem.StockCountQuantity -= 1;
        }

        private void IncreaseStockCountQuantity()
        {
            SelectedItem.StockCountQuantity += 1;
        }

        /// <summary>
        /// Same floor at zero as the counted quantity.
        /// </summary>
        private void DecreaseStockCountDamagedQuantity()
        {
            if (SelectedItem.StockCountDamagedQuantity > decimal.Zero)
                SelectedItem.StockCountDamagedQuantity -= 1;
        }

        private void IncreaseStockCountDamagedQuantity()
        {
            SelectedItem.StockCountDamagedQuantity += 1;
        }

        private void ShowAttachmentPanel() => IsAttachmentPanelVisible = true;

        /// <summary>
        /// Guarded by EnsureSingleNavigationAsync; a null result or an empty path adds nothing.
        /// </summary>
        private async Task TakeAPhotoAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                MediaFile mediaFile = await _camera.TakePhotoAsync();

                if (!(mediaFile is null) && !string.IsNullOrEmpty(mediaFile.Path))
                {
                    AddNewImageFile(mediaFile.Path);
                }
            });
        }

        private async Task SelectAPhotoAsync()
        {
            // The media plugin is initialized on every pick, before its capability flag is read.
            await _media.Initialize();

            if (!_media.IsPickPhotoSupported)
            {
                ShowToast(AppResource.PickPhotoIsNotSupportedOnThisDevice);
                return;
            }

            MediaFile mediaFile = await _media.PickPhotoAsync();

            if (mediaFile is null)
            {
                return;
            }

            // The path is read before compression; compression works on the file at that path, so
            // the stored attachment points to the compressed file.
            string rotatedPhotoPath = mediaFile.Path;
            _photo.CompressImageInStorage(mediaFile.Path);
            AddNewImageFile(rotatedPhotoPath);
        }

        private void AddNewImageFile(string filePath)
        {
            // Created with a null first argument and the local file path, which
            // NavigateToImageViewAsync later reads as ImageToUploadPath.
            var newImage = new PhotoAttachmentItemViewModel(null, filePath);

            DamagedSelectedItemImages.Add(newImage);
            RaisePropertyChanged(() => HasProofOfDamage);
        }

        /// <summary>
        /// Closes this view model with no result and returns to the page that opened it.
        /// </summary>
        private async Task GoToStockCountCartAsync()
        {
            await Navigation.Close(this);
        }
    }
}
