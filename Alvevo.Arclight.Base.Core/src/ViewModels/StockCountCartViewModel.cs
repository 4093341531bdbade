/*
 * Drives the stock count cart screen for one branch. It loads the stored cart lines into item view
 * models, lets the user edit one line at a time in a popup, and writes the edits back through the
 * cart service. Edits go to a shallow clone of the tapped line and a separate photo collection, so
 * the quantity, price, batch and photo changes don't reach Items or the stored cart until
 * SaveCartItem replaces and persists the line. Every cart call passes CartName, which ties the
 * stored cart to the branch. Items are loaded in Initialize, and later reloaded in ViewAppearing
 * only when the stored line count differs from the count saved at the last ViewDisappearing.
 */
using Force.DeepCloner;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.SharedLibrary.ExtensionMethods;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// View model for the cart screen. It receives the branch, event and supervisor through
    /// StockCountCartParameter, and when a ShouldCloseStockCountViews message arrives it closes
    /// with a nullable event id as its result.
    /// </summary>
    public class StockCountCartViewModel : BaseViewModel<StockCountCartParameter, int?>
    {
        readonly ICartService _cart;
        readonly IMedia _media;
        readonly IPhotoService _photo;
        readonly IProductIntegrityService _productIntegrity;
        readonly ICameraService _camera;

        /// <summary>
        /// Number of lines in Items when the view last disappeared. ViewAppearing compares it with
        /// the stored cart to decide whether to reload.
        /// </summary>
        int _lastCartItemLineCount;
        /// <summary>
        /// True until the first ViewDisappearing. It stops ViewAppearing from reloading on first
        /// show, because Initialize already loads the items.
        /// </summary>
        bool _isPageFirstLoad = true;
        bool _isBusy;
        bool _isAttachmentPanelVisible;

        /// <summary>
        /// Lines shown in the list. The Items setter swaps the whole collection, while delete and
        /// save change it in place.
        /// </summary>
        ObservableCollection<StockCountCartItemViewModel> _items = new ObservableCollection<StockCountCartItemViewModel>();
        StockCountCartItemViewModel _selectedItem;
        bool _isItemDetailsVisible;

        /// <summary>
        /// Working copy of the photos of the line open in the popup. Add and remove act on this
        /// copy, and UpdateItem writes it to the line only on save.
        /// </summary>
        ObservableCollection<MediaAttachmentItemViewModel> _damagedSelectedItemImages = new ObservableCollection<MediaAttachmentItemViewModel>();

        public bool IsStockCountEventStarted => InitialParameter.IsStockCountEventStarted;

        /// <summary>
        /// Null when the event has not started. Otherwise the event start time is converted to
        /// local time for display.
        /// </summary>
        public DateTime? StockCountEventStartDate => IsStockCountEventStarted ?
            InitialParameter.StockCountEvent.StartedAt.ToLocalTime() : null;

        /* Popup step index that will be shown to the user when the popup opens. */
        int _popupSelectedTabIndex;

        public StockCountCartViewModel(
            ICartService cart,
            IProductIntegrityService productIntegrity,
            IMedia media,
            IPhotoService photo,
            ICameraService camera)
        {
            _cart = cart;
            _productIntegrity = productIntegrity;
            _media = media;
            _photo = photo;
            _camera = camera;
        }

        public override string Title => AppResource.StockCount;

        /* Always use a unique Cart Name for each transaction types for each branch. */
        string CartName
        {
            get
            {
                // Each branch gets its own stored cart. For example, branch Id 7 yields the
                // StockCountCartName constant followed by ".7".
                int retailerPickupLocationId = InitialParameter.Branch.Id;
                var cartName = $"{Models.Alvevo.Cart.StockCountCartName}.{retailerPickupLocationId}";

                return cartName;
            }
        }

        public override Task Initialize()
        {
            // Subscribes before loading, so a close message is handled even while items are still
            // loading.
            SubscribeToEvents();

            // The cart is first set up for this branch and cart name, and only then read and
            // mapped into Items, off the UI thread.
            RunInBackground(() =>
            {
                UpdateCartFromBranchId();
                UpdateItems();
            });

            return Task.CompletedTask;
        }

        protected override void SubscribeToEvents()
        {
            // Closes this view and passes the event id from the message back as its result.
            MessagingCenter.Subscribe<object, int?>(this, MessagingCenterEvent.ShouldCloseStockCountViews,
                async (sender, stockCountEventId) => await Navigation.Close(this, stockCountEventId));
        }

        protected override void UnsubscribeFromEvents()
        {
            MessagingCenter.Unsubscribe<object, int?>(
                this, MessagingCenterEvent.ShouldCloseStockCountViews);
        }

        void UpdateCartFromBranchId()
        {
            // Hands the branch Id and the per-branch cart name to the cart service. Initialize
            // calls this before the first read of the cart.
            _cart.UpdateCartFromBranchId(
                             InitialParameter.Branch.Id,
                             CartName);
        }

        void ShowItemDetails(StockCountCartItemViewModel item)
        {
            // Uses the DeepCloner shallow copy, so editing scalar fields on the popup item leaves
            // the list entry unchanged until UpdateItem swaps it in.
            var stockCountItemViewModel = item.ShallowClone();

            SelectedItem = stockCountItemViewModel;

            // Copies the photo list into a new collection, so adding or removing photos in the
            // popup doesn't touch the line's own list until save.
            DamagedSelectedItemImages = new ObservableCollection<MediaAttachmentItemViewModel>(SelectedItem.DamagedItemPhotos);

            IsPopupVisible = true;

            IsItemDetailsVisible = true;

            // Raised by hand because HasProofOfDamage is computed from DamagedSelectedItemImages
            // and has no setter of its own.
            RaisePropertyChanged(() => HasProofOfDamage);
        }

        void UpdateItem(StockCountCartItemViewModel item)
        {
            // The popup's photo copy becomes the line's photo list at save time.
            item.DamagedItemPhotos = DamagedSelectedItemImages;

            // Finds the list entry by CartItemId, since the edited item is a clone and not the
            // same instance as the one in Items.
            StockCountCartItemViewModel oldStockCartItemViewModel = Items.First(c => c.CartItemId == item.CartItemId);

            Items.Replace(oldStockCartItemViewModel, item);

            // Reads the stored line, overwrites its fields from the edited item, and writes it
            // back under the same cart name.
            CartLineItem cartItem = _cart.GetCartItemById(item.CartItemId, CartName);

            StockCountCartItem updatedStockCountCartItem = GetUpdatedCartItemFromCartItemViewModelData
                (item, cartItem as StockCountCartItem);

            _cart.UpdateCartItem(updatedStockCountCartItem, CartName);
        }

        void UpdateItems()
        {
            ObservableCollection<StockCountCartItemViewModel> itemsFromCart
                = _cart.GetCartItems(CartName).Select(c => ToStockCountCartItemViewModel(c)).ToObservableCollection();

            Items = itemsFromCart;
        }

        /// <summary>
        /// Mutates the cartItem passed in and returns that same instance.
        /// </summary>
        StockCountCartItem GetUpdatedCartItemFromCartItemViewModelData(StockCountCartItemViewModel item, StockCountCartItem cartItem)
        {
            // Looks up the variation that matches the chosen visible attribute option. Its Id
            // becomes StockCountProductId, so a changed option points the count at a different
            // variation.
            WpVariation selectedVariation = _productIntegrity.GetSelectedVariation(cartItem.Product, item.ProductAttributeOptionName, item.StockCountSelectedVisibleAttributeOption);

            cartItem.StockCountQuantity = item.StockCountQuantity;
            cartItem.StockCountDamagedQuantity = item.StockCountDamagedQuantity;
            cartItem.StockCountSelectedAttributeOption = item.StockCountSelectedVisibleAttributeOption;
            cartItem.StockCountItemCurrentPrice = item.CurrentPrice;
            cartItem.StockCountProductId = selectedVariation.Id;
            // Converts each photo view model into the stored damaged-photo model.
            cartItem.DamagedItemPhotos = item.DamagedItemPhotos.Select(i => MediaAttachmentItemViewModel.ToDamagedStockCountItemPhoto(i)).ToList();
            cartItem.BatchNumber = item.BatchNumber;
            cartItem.Remark = item.LineItemRemark;

            return cartItem;
        }

        /*Maps a cart item to a view model*/
        StockCountCartItemViewModel ToStockCountCartItemViewModel(CartLineItem cartItem)
        {
            // Assumes every line in this cart is a StockCountCartItem.
            StockCountCartItem stockCountCartItem = cartItem as StockCountCartItem;

            // IndexOf returns -1 when the saved option is not in the list, and then no option is
            // flagged as selected below.
            int stockCountSelectedVisibleAttributeOptionIndex = stockCountCartItem.ProductAttributeOptions.IndexOf(
            stockCountCartItem.StockCountSelectedAttributeOption);

            // The price lookup uses the product's own selected option, not the stock count option,
            // so ProductBaseUnitPrice reflects the originally chosen variation.
            WpVariation selectedVariation = _productIntegrity.GetSelectedVariation(cartItem.Product, cartItem.ProductAttributeOptionName, cartItem.ProductSelectedAttributeOption);

            decimal productPrice = _productIntegrity.GetBasePrice(cartItem.Product, selectedVariation.Id);

            // A line saved without photos gets an empty collection here.
            var productImages = stockCountCartItem.DamagedItemPhotos?.Select(i => MediaAttachmentItemViewModel.ToMediaAttachmentItemViewModel(i)).ToObservableCollection()
                ?? new ObservableCollection<MediaAttachmentItemViewModel>();

            return new StockCountCartItemViewModel
            {
                CartItemId = stockCountCartItem.Id,
                Product = stockCountCartItem.Product,
                ImageUrl = stockCountCartItem.ImageUrl,
                ProductDisplayName = stockCountCartItem.ProductDisplayName,
                ProductSku = stockCountCartItem.ProductSku,
                StockCountQuantity = stockCountCartItem.StockCountQuantity,
                StockCountDamagedQuantity = stockCountCartItem.StockCountDamagedQuantity,
                StockCountSelectedVisibleAttributeOptionIndex = stockCountSelectedVisibleAttributeOptionIndex,
                ProductAttributeOptionName = stockCountCartItem.ProductAttributeOptionName,
                CanSelectBatches = CanSelectBatches,
                BatchNumber = stockCountCartItem.BatchNumber,
                LineItemRemark = stockCountCartItem.Remark,
                Barcode = stockCountCartItem.Barcode,
                VariationShelf = stockCountCartItem.VariationShelf,
                CurrentPrice = stockCountCartItem.StockCountItemCurrentPrice,
                ProductBaseUnitPrice = productPrice,
                DamagedItemPhotos = productImages,
                ProductAttributeOptions = stockCountCartItem.ProductAttributeOptions.Select(x => new AttributeOptionItemViewModel(x, stockCountSelectedVisibleAttributeOptionIndex == stockCountCartItem.ProductAttributeOptions.IndexOf(x))).ToList()
            };
        }

        void GoToSummary()
        {
            // Passes the branch, event, start flag and supervisor on to the summary screen.
            RunInBackground(async () => await Navigation.Navigate<StockCountSummaryViewModel, StockCountSummaryParameter>
            (new StockCountSummaryParameter
            {
                Branch = InitialParameter.Branch,
                StockCountEvent = InitialParameter.StockCountEvent,
                IsStockCountEventStarted = IsStockCountEventStarted,
                Supervisor = InitialParameter.Supervisor
            }));
        }

        void OpenCatalog()
        {
            RunInBackground(async () =>
            {
                // Opens the catalog on this branch's cart, so lines added there land in the cart
                // that ViewAppearing later checks.
                await Navigation.Navigate<StockCountCatalogViewModel, CatalogParameter>(new CatalogParameter
                {
                    CartName = CartName
                });
            });
        }

        void OpenCatalogAndScan()
        {
            RunInBackground(async () =>
            {
                // Same as OpenCatalog, but the catalog is asked to start scanning as soon as it
                // opens.
                await Navigation.Navigate<StockCountCatalogViewModel, CatalogParameter>(new CatalogParameter
                {
                    CartName = CartName,
                    ShouldStartScanningImmediately = true,
                });
            });
        }

        async Task DeleteItemAsync(StockCountCartItemViewModel item)
        {
            var cartLineItemId = item.CartItemId;

            var dialogMessage = string.Format(AppResource.DeleteItemConfirmationMessage, item.ProductDisplayName);

            // Nothing is removed unless the user confirms the dialog.
            if (await Dialog.ConfirmAsync(dialogMessage, AppResource.DeleteItem))
            {
                // Removes the line from the stored cart first, then from the displayed list on the
                // UI thread.
                _cart.RemoveFromCart(cartLineItemId, CartName);

                RunInForeground(() =>
                {
                    Items.Remove(item);
                    // HasItems is raised by hand because removing from the collection doesn't go
                    // through the Items setter.
                    RaisePropertyChanged(() => HasItems);
                });
            }
        }

        public override void ViewDisappearing()
        {
            // Stores the line count so the next ViewAppearing can tell whether lines were added or
            // removed elsewhere, for example in the catalog.
            _lastCartItemLineCount = Items.Count;

            _isPageFirstLoad = false;
        }

        public override void ViewAppearing()
        {
            ViewAppeared();

            RunInBackground(() =>
            {
                var cartLineItems = _cart.GetCartItems(CartName);

                var newCartItemLineCount = cartLineItems.Count();

                var isCartItemLineCountSame = _lastCartItemLineCount == newCartItemLineCount;

                var isCartItemLineCountChanged = !isCartItemLineCountSame;

                // Reloads only after the first load and only when the count differs. Leaving with
                // 3 lines and coming back to 5 reloads, while edits that keep the count at 3 leave
                // Items as is.
                if (!_isPageFirstLoad && isCartItemLineCountChanged)
                {
                    UpdateItems();
                }
            });
        }

        async Task GoToBatchScannerPageAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                // Opens the batch scanner in scan-once mode and waits for the list of batches it
                // returns.
                var returnedBatches = await Navigation.Navigate<NewBatchBarcodeScannerViewModel,
                    NewBarcodeScannerParameter,
                    IList<BatchItem>>
                    (new NewBarcodeScannerParameter
                    {
                        ScanningMode = ScanningMode.ScanOnce,
                        IsShowingScannerOverlay = true,
                    });

                if (returnedBatches != null)
                {
                    // Only the first returned batch is used, and it is set on the popup item. It
                    // reaches the cart when the line is saved.
                    SelectedItem.BatchNumber = returnedBatches.First().BatchNumber;
                }
            });
        }

        void SaveCartItem()
        {
            // Persists the popup item, then closes the popup, which also clears SelectedItem.
            UpdateItem(SelectedItem);

            IsPopupVisible = false;
        }

        void Cancel()
        {
            IsPopupVisible = false;

            // Discards the photo working copy. The line keeps its saved photos because they were
            // copied into a separate collection on open.
            DamagedSelectedItemImages.Clear();

            RaisePropertyChanged(() => HasProofOfDamage);
        }

        protected override void OnPopupVisibilityChanged(bool isPopupVisible)
        {
            // Reads IsPopupVisible rather than the parameter. On close, the popup's selection and
            // panels are reset so the next open starts clean.
            if (!IsPopupVisible)
            {
                SelectedItem = null;
                IsItemDetailsVisible = false;
                IsAttachmentPanelVisible = false;
            }
        }

        void DecreaseStockCountCurrentPrice()
        {
            // Decrements only while positive, so a value of 0 stays at 0. The increase commands
            // have no upper bound.
            if (SelectedItem.CurrentPrice > 0)
            {
                SelectedItem.CurrentPrice--;
            }
        }

        void IncreaseStockCountCurrentPrice()
        {
            SelectedItem.CurrentPrice++;
        }

        void DecreaseStockCountQuantity()
        {
            // Counted quantity never goes below 0 through this command.
            if (SelectedItem.StockCountQuantity > 0)
            {
                SelectedItem.StockCountQuantity--;
            }
        }

        void IncreaseStockCountQuantity()
        {
            SelectedItem.StockCountQuantity++;
        }

        void DecreaseStockCountDamagedQuantity()
        {
            // Damaged quantity never goes below 0 through this command.
            if (SelectedItem.StockCountDamagedQuantity > 0)
            {
                SelectedItem.StockCountDamagedQuantity--;
            }
        }

        void IncreaseStockCountDamagedQuantity()
        {
            SelectedItem.StockCountDamagedQuantity++;
        }

        void ShowAttachmentsPanel()
        {
            IsAttachmentPanelVisible = true;
        }

        async Task TakePhotoAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                var result = await _camera.TakePhotoAsync();

                // A cancelled capture, or a result without a path, adds nothing.
                if (result is not null && !string.IsNullOrEmpty(result.Path))
                {
                    AddNewImageFile(result.Path);
                }
            });
        }

        async Task SelectPhotoAsync()
        {
            // The media plugin is initialized before each pick, and the support check follows it.
            await _media.Initialize();

            if (!_media.IsPickPhotoSupported)
            {
                // Tells the user and stops when the device cannot pick photos.
                ShowToast(AppResource.PickPhotoIsNotSupportedOnThisDevice);

                return;
            }

            var photo = await _media.PickPhotoAsync(null);

            /* Cancelled */
            if (photo is null)
            {
                return;
            }

            var photoFilePath = photo.Path;

            // Compresses the picked file through the photo service. The path captured just before
            // is the one attached.
            _photo.CompressImageInStorage(photo.Path);

            AddNewImageFile(photoFilePath);
        }

        void AddNewImageFile(String filePath)
        {
            // A new attachment is built from the local file path only, and its first constructor
            // argument is null.
            MediaAttachmentItemViewModel photoAttachment = new MediaAttachmentItemViewModel(null, filePath);

            DamagedSelectedItemImages.Add(photoAttachment);

            RaisePropertyChanged(() => HasProofOfDamage);
        }

        /*Navigates to image view*/
        public async Task NavigateToImageViewAsync(MediaAttachmentItemViewModel attachment)
        {
            // Opens the picked or taken image in the viewer with deletion enabled and sharing
            // disabled.
            await EnsureSingleNavigationAsync(async () =>
            {
                string imagePath = attachment.ImageToUploadPath;

                var imageViewResult = await Navigation.Navigate<ViewImageAttachmentViewModel,
                    ViewImageAttachmentParameter,
                    bool>(new ViewImageAttachmentParameter
                    {
                        ImageUrlAttachment = imagePath,
                        ImageTitle = AppResource.Attachment,
                        EnableImageSharing = false,
                        EnableDeletion = true,
                    });

                // A true result means the user deleted the image in the viewer, so it is removed
                // from the working copy.
                if (imageViewResult)
                {
                    DamagedSelectedItemImages.Remove(attachment);

                    // When the last photo is gone, the popup returns to its first tab and
                    // HasProofOfDamage is raised, because that is the only point where it changes
                    // to false here.
                    if (!DamagedSelectedItemImages.Any())
                    {
                        PopupSelectedTabIndex = 0;

                        await RaisePropertyChanged(() => HasProofOfDamage);
                    }
                }
            });
        }

        /*Public Properties*/
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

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
        /// Each read of a command property builds a new Command. The setters raise PropertyChanged
        /// for commands so bindings fetch a fresh instance.
        /// </summary>
        public ICommand OpenCatalogCommand => new Command(() => OpenCatalog());

        public ICommand GoToSummaryCommand => new Command(() => GoToSummary());

        public ICommand OpenCatalogAndScanCommand => new Command(() => OpenCatalogAndScan());

        public ICommand DeleteItemCommand => new Command<StockCountCartItemViewModel>(async item => await DeleteItemAsync(item));

        /// <summary>
        /// Replacing the collection also refreshes HasItems and the save command.
        /// </summary>
        public ObservableCollection<StockCountCartItemViewModel> Items { get => _items; set { if (Equals(Items, value)) return; _items = value; RaisePropertyChanged(() => HasItems); RaisePropertyChanged(() => SaveCartItemCommand); RaisePropertyChanged(() => Items); } }

        public bool HasItems => Items.Any();

        /// <summary>
        /// Whether the price field shows depends on a cloud stock setting.
        /// </summary>
        public bool IsPriceInputVisible => Settings.CloudSettings.SettingsStock.EnableStockCountPriceInput;

        public string CurrencySymbol => Settings.CurrencySymbol;

        /// <summary>
        /// Changing the selection refreshes every popup command that acts on SelectedItem.
        /// </summary>
        public StockCountCartItemViewModel SelectedItem { get => _selectedItem; set { if (Equals(_selectedItem, value)) return; _selectedItem = value; RaisePropertyChanged(() => ShowItemDetailsCommand); RaisePropertyChanged(() => SaveCartItemCommand); RaisePropertyChanged(() => DecreaseStockCountCurrentPriceCommand); RaisePropertyChanged(() => IncreaseStockCountCurrentPriceCommand); RaisePropertyChanged(() => DecreaseStockCountQuantityCommand); RaisePropertyChanged(() => IncreaseStockCountQuantityCommand); RaisePropertyChanged(() => DecreaseStockCountDamagedQuantityCommand); RaisePropertyChanged(() => IncreaseStockCountDamagedQuantityCommand); RaisePropertyChanged(() => SelectedItem); } }

        public bool IsItemDetailsVisible { get => _isItemDetailsVisible; set { if (_isItemDetailsVisible == value) return; _isItemDetailsVisible = value; RaisePropertyChanged(() => IsItemDetailsVisible); } }

        /// <summary>
        /// True when the current user has the SelectBatches capability.
        /// </summary>
        public bool CanSelectBatches => Session.CurrentUser.Can(LegacyCapability.SelectBatches);

        /// <summary>
        /// Label text made of the current price resource and the currency symbol in parentheses.
        /// </summary>
        public string CurrentPriceHint => $"{AppResource.CurrentPrice} ({CurrencySymbol})";

        /// <summary>
        /// Assigning a new photo collection refreshes HasProofOfDamage and the cancel and save
        /// commands.
        /// </summary>
        public ObservableCollection<MediaAttachmentItemViewModel> DamagedSelectedItemImages { get => _damagedSelectedItemImages; set { if (Equals(DamagedSelectedItemImages, value)) return; _damagedSelectedItemImages = value; RaisePropertyChanged(() => HasProofOfDamage); RaisePropertyChanged(() => CancelCommand); RaisePropertyChanged(() => SaveCartItemCommand); RaisePropertyChanged(() => DamagedSelectedItemImages); } }

        /// <summary>
        /// True while the popup's working copy holds at least one photo.
        /// </summary>
        public bool HasProofOfDamage => DamagedSelectedItemImages.Any();

        public ICommand ShowItemDetailsCommand =>
                   new Command<StockCountCartItemViewModel>(item => ShowItemDetails(item));

        public ICommand CancelCommand => new Command(() => Cancel());

        public ICommand SaveCartItemCommand => new Command(() => SaveCartItem());

        public ICommand GoToBatchScannerPageCommand => new Command(async () => await GoToBatchScannerPageAsync());

        public ICommand DecreaseStockCountCurrentPriceCommand => new Command(() => DecreaseStockCountCurrentPrice());

        public ICommand IncreaseStockCountCurrentPriceCommand => new Command(() => IncreaseStockCountCurrentPrice());

        public ICommand DecreaseStockCountQuantityCommand => new Command(() => DecreaseStockCountQuantity());

        public ICommand IncreaseStockCountQuantityCommand => new Command(() => IncreaseStockCountQuantity());

        public ICommand DecreaseStockCountDamagedQuantityCommand => new Command(() => DecreaseStockCountDamagedQuantity());

        public ICommand IncreaseStockCountDamagedQuantityCommand => new Command(() => IncreaseStockCountDamagedQuantity());

        public ICommand ShowAttachmentsPanelCommand => new Command(() => ShowAttachmentsPanel());

        public ICommand SelectPhotoCommand => new Command(async () => await SelectPhotoAsync());

        public ICommand TakePhotoCommand => new Command(async () => await TakePhotoAsync());

        public ICommand NavigateToImageViewCommand => new Command<MediaAttachmentItemViewModel>(async attachment => await NavigateToImageViewAsync(attachment));

        /// <summary>
        /// Tab shown when the popup opens. NavigateToImageViewAsync sets it back to 0 once the last
        /// photo is deleted.
        /// </summary>
        public int PopupSelectedTabIndex
        {
            get => _popupSelectedTabIndex;
            set
            {
                if (_popupSelectedTabIndex == value)
                    return;

                _popupSelectedTabIndex = value;
                RaisePropertyChanged(() => PopupSelectedTabIndex);
            }
        }
    }
}
