/*
 * A catalog screen where choosing a category opens a new copy of this screen filtered by that
 * category, and choosing a product opens an in-page popup to pick a variation and a quantity
 * before the product is added to the cart. The base catalog class wraps each catalog item through
 * ToItemViewModel. SelectProduct stores the chosen item in SelectedProductItem and shows the
 * popup. The quantity and variation commands then edit that stored item, and ConfirmItemDetails
 * turns it into a cart line and adds it to the cart. SelectedProductItem must be set before the
 * confirm, quantity and variation commands run.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.ViewModels;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class NewProductSelectionViewModel : BaseCatalogViewModel
    {
        #region Public Constructors

        public NewProductSelectionViewModel(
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
            IPersonalizedCatalogService personalizedCatalogService,
            ITradeAgreementService tradeAgreement,
            ILuceneSearchService lucene,
            ICameraService camera,
            IProductManagerService productManager,
            ITradeAgreementV2Service tradeAgreementV2) : base(
            personalizedCatalogRepository,
            productRepository,
            productIntegrity,
            cart,
            barcodeScanner,
            externalBarcodeScannerSubscriber,
            lineItemPriceExecutor,
            branchRepository,
            cartIntegrity,
            stockCountRepository,
            tax,
            shipping,
            loyaltyPoint,
            rewardService,
            personalizedCatalogService,
            tradeAgreement,
            lucene,
            camera,
            productManager,
            tradeAgreementV2)
        {
        }

        #endregion Public Constructors

        #region Private Fields

        /// <summary>
        /// Backs IsItemDetailsVisible. SelectProduct sets it to true together with IsPopupVisible,
        /// and OnPopupVisibilityChanged resets it when the popup closes.
        /// </summary>
        private bool isItemDetailsVisible;
        /// <summary>
        /// The product shown in the popup. The confirm, quantity and variation handlers assume it
        /// is set. CancelItemDetails returns it to null.
        /// </summary>
        private NewProductSelectionItemViewModel selectedProductItem;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether product details is visible.
        /// </summary>
        /// <value><c>true</c> if product details is visible; otherwise, <c>false</c>.</value>
        public bool IsItemDetailsVisible
        {
            get => isItemDetailsVisible;
            set
            {
                // Equal values return early, so no PropertyChanged is raised when nothing changes.
                if (isItemDetailsVisible == value)
                    return;

                isItemDetailsVisible = value;
                RaisePropertyChanged(() => IsItemDetailsVisible);
            }
        }

        /// <summary>
        /// Gets or sets the selected product item.
        /// </summary>
        /// <value>The selected product item.</value>
        public NewProductSelectionItemViewModel SelectedProductItem
        {
            get => selectedProductItem;
            set
            {
                if (Equals(selectedProductItem, value))
                    return;

                selectedProductItem = value;
                // Each command getter builds a new Command on every read. Raising these
                // notifications makes bindings fetch fresh commands after the selected item
                // changes.
                RaisePropertyChanged(() => SelectProductCommand);
                RaisePropertyChanged(() => ConfirmItemDetailsCommand);
                RaisePropertyChanged(() => DecreaseQuantityCommand);
                RaisePropertyChanged(() => IncreaseQuantityCommand);
                RaisePropertyChanged(() => SelectVariationCommand);
                RaisePropertyChanged(() => SelectedProductItem);
            }
        }

        /// <summary>
        /// Gets the select product command.
        /// </summary>
        /// <value>The select product command.</value>
        public ICommand SelectProductCommand
        {
            // A new Command is created on each read, so no single instance stays bound across
            // selections.
            get { return new Command<ICatalogItemViewModel>(item => SelectProduct(item)); }
        }

        /// <summary>
        /// Gets the show product details command.
        /// </summary>
        /// <value>The show product details command.</value>
        public ICommand ShowProductDetailsCommand
        {
            // Opens the full details page, unlike SelectProductCommand, which only shows the
            // in-page popup.
            get { return new Command<ICatalogItemViewModel>(item => ShowProductDetails(item)); }
        }

        /// <summary>
        /// Gets the confirm product details command.
        /// </summary>
        /// <value>The confirm product details command.</value>
        public ICommand ConfirmItemDetailsCommand
        {
            get { return new Command(ConfirmItemDetails); }
        }

        /// <summary>
        /// Gets the cancel product details command.
        /// </summary>
        /// <value>The cancel product details command.</value>
        public ICommand CancelItemDetailsCommand
        {
            get { return new Command(CancelItemDetails); }
        }

        /// <summary>
        /// Gets the decrease quantity command.
        /// </summary>
        /// <value>The decrease quantity command.</value>
        public ICommand DecreaseQuantityCommand
        {
            get { return new Command(DecreaseQuantity); }
        }

        /// <summary>
        /// Gets the increase quantity command.
        /// </summary>
        /// <value>The increase quantity command.</value>
        public ICommand IncreaseQuantityCommand
        {
            get { return new Command(IncreaseQuantity); }
        }

        /// <summary>
        /// Gets the select variation command.
        /// </summary>
        /// <value>The select variation command.</value>
        public ICommand SelectVariationCommand
        {
            get { return new Command<AttributeOptionItemViewModel>(option => SelectVariation(option)); }
        }

        #endregion Public Properties

        #region Public Methods

        public override Task Initialize()
        {
            // The search bar is turned on before the base initialization runs.
            IsSearchVisible = true;

            return base.Initialize();
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// The base catalog calls this to wrap each catalog item. Passing this gives every item a
        /// reference back to this screen, along with the base class's shared services, session and
        /// cart.
        /// </summary>
        protected override ICatalogItemViewModel ToItemViewModel(
            ICatalogItem catalogItem,
            ISettingsService settings,
            string currencySymbol,
            int fromBranchId,
            WpUser selectedUser)
        {
            return new NewProductSelectionItemViewModel(
                this,
                catalogItem,
                settings,
                currencySymbol,
                fromBranchId,
                selectedUser,
                ProductIntegrity,
                LineItemPriceExecutor,
                Tax,
                Session,
                Cart);
        }

        /// <summary>
        /// Only category items are handled here. Selecting a product through this path does
        /// nothing, because products go through SelectProductCommand.
        /// </summary>
        protected override void SelectItem(ICatalogItemViewModel item)
        {
            RunInBackground(async () =>
            {
                // If item is a category, we need to navigate to a new catalog page filtered by category id.
                if (item.IsCategory)
                {
                    // Pushes another NewProductSelectionViewModel with the category's parameter,
                    // so drilling into subcategories stacks screens of this same kind.
                    await EnsureSingleNavigationAsync(async () =>
                    {
                        var parameter = GetCatalogParameter(item);

                        await Navigation.Navigate<NewProductSelectionViewModel, CatalogParameter>(parameter);
                    });
                }
            });
        }

        #endregion Protected Methods

        #region Private Methods

        private void SelectProduct(ICatalogItemViewModel item)
        {
            // Items that cannot be added to the cart open no popup.
            if (!item.CanAddToCart)
                return;

            IsPopupVisible = true;
            IsItemDetailsVisible = true;
            // The cast expects an item built by ToItemViewModel. Any other item type gives null
            // here.
            SelectedProductItem = item as NewProductSelectionItemViewModel;
            // Clears every option and then ticks the first one, so the popup always opens with the
            // first visible variation chosen. First throws if the product has no visible options.
            SelectedProductItem.VisibleAttributeOptions.ForEach(a => a.IsSelected = false);
            SelectedProductItem.VisibleAttributeOptions.First().IsSelected = true;
        }

        private void ShowProductDetails(ICatalogItemViewModel item)
        {
            RunInBackground(async () =>
            {
                // The details page opens in Select mode with the current cart name and the item
                // already converted into a cart line.
                var parameter = new ItemDetailsParameter()
                {
                    CartName = CartName,
                    Product = item.Product,
                    Mode = Mode.Select,
                    CartLineItem = item.ToCartItem()
                };

                await Navigation.Navigate<ItemDetailsViewModel, ItemDetailsParameter>(parameter);
            });
        }

        /// <summary>
        /// When the popup closes, the base SelectedItem is cleared and the details panel is hidden.
        /// SelectedProductItem stays set until CancelItemDetails runs or another product is
        /// selected.
        /// </summary>
        protected override void OnPopupVisibilityChanged(bool isPopupVisible)
        {
            if (isPopupVisible == false)
            {
                SelectedItem = null;
                IsItemDetailsVisible = false;
            }
        }

        private void ConfirmItemDetails()
        {
            RunInBackground(() =>
            {
                // Copies the name of the ticked option onto the item before ToCartItem is built.
                // SelectProduct always ticks one option, so First finds a match.
                SelectedProductItem.SelectedVisibleAttributeOption =
                    SelectedProductItem.VisibleAttributeOptions.First(option => option.IsSelected).AttributeName;

                ShowToast($"{AppResource.Added} {SelectedProductItem.ProductDisplayName}.");
                var addedItem = SelectedProductItem.ToCartItem();
                Cart.AddToCart(addedItem, CartName);
                IsPopupVisible = false;

                // Broadcasts the new cart line under the "ItemAddedToCart" message, with this view
                // model as the sender.
                MessagingCenter.Send<object, CartLineItem>(this, "ItemAddedToCart", addedItem);
            });
        }

        private void CancelItemDetails()
        {
            // Clears the selection first, then hides the popup without adding anything to the
            // cart.
            SelectedProductItem = null;
            IsPopupVisible = false;
        }

        private void DecreaseQuantity()
        {
            // Quantity never goes below zero. From 1, decreasing gives 0, and decreasing again
            // leaves it at 0.
            if (SelectedProductItem.Quantity > 0)
                SelectedProductItem.Quantity--;
        }

        private void IncreaseQuantity()
        {
            // There is no upper limit on quantity.
            SelectedProductItem.Quantity++;
        }

        private void SelectVariation(AttributeOptionItemViewModel option)
        {
            // Keeps exactly one option ticked and stores its name on the item right away.
            // ConfirmItemDetails reads the ticked option again before adding to the cart.
            SelectedProductItem.VisibleAttributeOptions.ForEach(a => a.IsSelected = false);
            option.IsSelected = true;
            SelectedProductItem.SelectedVisibleAttributeOption = option.AttributeName;
        }

        #endregion Private Methods
    }
}
