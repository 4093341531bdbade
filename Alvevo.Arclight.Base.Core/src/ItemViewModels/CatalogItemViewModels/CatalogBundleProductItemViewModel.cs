/*
 * Catalog row view model for a bundle product, layered on the shared product item base. The
 * constructor resolves the product's first visible attribute and its default option, then stores
 * the cart service and cart name. It copies the product's individual-pricing flag, listens for
 * price-change messages, and hooks handlers to the selected option and the quantity. The
 * added-to-cart figures query the cart service on every read, so they change only when
 * notifications are raised. Stock is rebuilt from product and branch in
 * UpdateProductStockQuantity, and ToCartItem hands the line to the product manager to be built as
 * a bundle item.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.SharedLibrary.Services;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels
{
    public class CatalogBundleProductItemViewModel : CatalogProductItemViewModel, IStockQuantity, ILineItemViewModel, IPriceEditorConsumer
    {
        #region instance variables

        private ICartService _cartService;

        private bool _isPricedIndividually;
        private IList<string> _visibleAttributeOptions;

        private StockQuantityItemViewModel _productStockQuantityItemViewModel;

        private decimal _productStockQuantity;

        #endregion

        #region constructors

        public CatalogBundleProductItemViewModel(WpProduct product, int branchId, WpUser selectedUser,
            bool canEditPrice, bool canViewPriceHistory, ITaxService tax, ILineItemPriceExecutor lineItemPriceExecutor,
            IRewardService rewardService, ISettingsService settings, IProductIntegrityService productIntegrity, IProductManagerService productManager,
            ICartService cartService, ISessionService sessionService, IDatabaseService databaseService, TradeAgreementValidationModel tradeAgreementValidationModel, string cartName = "") : base(product, branchId, selectedUser, canEditPrice, canViewPriceHistory, tax, lineItemPriceExecutor, rewardService, settings, productIntegrity, productManager,  null, sessionService, databaseService, null, tradeAgreementValidationModel)
        {
            // Reads the attribute from the product argument before the change handlers below are
            // registered.
            UpdateVisibleAttributeOption(product);

            // The option picker is hidden even when a visible attribute and its options were just
            // loaded.
            IsAttributeOptionVisible = false;

            // AddedToCartQuantity reads both CartService and CartName, so both must be set before
            // those figures are bound.
            CartService = cartService;

            CartName = cartName;

            IsPricedIndividually = product.IsPricedIndividually;

            // The subscriber is this instance; every ILineItemViewModel carried by a
            // PriceChangeMessage from any sender is handed to SubscribeToPriceChanges.
            MessagingCenter.Subscribe<object, ILineItemViewModel>(this, PriceChangeMessage, (sender, lineItemViewModel) =>
            {
                SubscribeToPriceChanges(lineItemViewModel);
            });

            // Unlike the Quantity hook, this registration passes true as its last argument.
            OnChanged(this, () => SelectedVisibleAttributeOption, () =>
            {
                SelectedVisibleAttributeOptionChanged();
            }, true);

            // Any quantity change re-evaluates whether the item can be added and recalculates
            // reward points.
            OnChanged(this, () => Quantity, () =>
            {
                QuantityChanged();
            });
        }

        #endregion

        #region services

        /// <summary>
        /// The three added-to-cart properties are computed from this service, so swapping it raises
        /// change notifications for them before its own.
        /// </summary>
        protected ICartService CartService
        {
            get { return _cartService; }
            set
            {
                if (Equals(_cartService, value)) return;

                _cartService = value;

                RaisePropertyChanged(() => AddedToCartQuantity);
                RaisePropertyChanged(() => AddedToCartQuantityText);
                RaisePropertyChanged(() => IsAddedToCartQuantityVisible);

                RaisePropertyChanged(() => CartService);
            }
        }

        #endregion

        #region business properties

        /// <summary>
        /// EditUnitPriceCommand is raised too, because the command's can-execute check reads
        /// IsEditUnitPriceVisible, which depends on this flag.
        /// </summary>
        public bool IsPricedIndividually
        {
            get { return _isPricedIndividually; }
            set
            {
                if (_isPricedIndividually == value) return;
                _isPricedIndividually = value;

                RaisePropertyChanged(() => IsEditUnitPriceVisible);
                RaisePropertyChanged(() => EditUnitPriceCommand);

                RaisePropertyChanged(() => IsPricedIndividually);
            }
        }

        /// <summary>
        /// Nothing is cached: each read asks the cart service for the quantity of this product's
        /// base variation in the cart named CartName.
        /// </summary>
        public decimal AddedToCartQuantity => CartService.GetQuantity(CartName, Product, Product.GetBaseVariation());

        /// <summary>
        /// The ".##" format drops trailing zeros and the leading zero, e.g. 3 gives "Added to cart:
        /// 3", 2.5 gives "2.5", 0.5 gives ".5", 1.256 gives "1.26".
        /// </summary>
        public string AddedToCartQuantityText => $"Added to cart: {AddedToCartQuantity:.##}";

        /// <summary>
        /// Shown only for a strictly positive quantity.
        /// </summary>
        public bool IsAddedToCartQuantityVisible => AddedToCartQuantity > 0;


        #region visual properties

        /// <summary>
        /// Compares prices rather than a percentage, e.g. regular 10 and unit 8 gives true, while
        /// equal prices give false.
        /// </summary>
        public override bool IsProductDiscounted
        {
            get
            {
                //Do not show the Discount data for PriceChangers :(
                if (!CanViewPrice)
                    return false;

                return ProductRegularPrice > ProductUnitPrice;
            }
        }

        /// <summary>
        /// Uses DefaultDiscountPercentage directly, e.g. 15 gives "-15%".
        /// </summary>
        public override string DiscountText => $"-{DefaultDiscountPercentage}%";

        #endregion

        #region commands

        /// <summary>
        /// A new Command is built on every read, so raising EditUnitPriceCommand makes bindings
        /// fetch a fresh command and re-check IsEditUnitPriceVisible.
        /// </summary>
        public ICommand EditUnitPriceCommand => new Command(async () => await EditPriceRequestAsync(this), () => IsEditUnitPriceVisible);

        /// <summary>
        /// Runs inside EnsureSingleNavigationAsync, and the executor receives the cart name and
        /// that cart's document type.
        /// </summary>
        private async Task EditPriceRequestAsync(CatalogProductItemViewModel item)
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                await LineItemPriceExecutor.EditPriceRequestAsync(item, CartName, CartService.GetCartDocumentType(CartName));

                // After the price edit completes, the discount properties are re-raised and reward
                // points recalculated, since all of them follow the edited price.
                RaisePropertyChanged(() => IsProductDiscounted);
                RaisePropertyChanged(() => Discounts);
                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => DiscountText);

                CalculateRewardPoints();

            });
        }

        /// <summary>
        /// Needs price visibility, a bundle not priced individually, and either edit or history
        /// rights, e.g. CanEditPrice false with CanViewPriceHistory true still shows it.
        /// </summary>
        public override bool IsEditUnitPriceVisible => CanViewPrice && !IsPricedIndividually && (CanEditPrice || CanViewPriceHistory);

        #endregion

        #region observable

        private void QuantityChanged()
        {
            // Zero or a negative quantity disables adding to the cart.
            CanAddToCart = Quantity > 0;

            CalculateRewardPoints();
        }

        #endregion

        #endregion

        #region attribute options

        public IList<string> VisibleAttributeOptions
        {
            get { return _visibleAttributeOptions; }
            set
            {
                if (Equals(VisibleAttributeOptions, value)) return;
                _visibleAttributeOptions = value;

                RaisePropertyChanged(() => VisibleAttributeOptions);
            }
        }

        /// <summary>
        /// When the product has no visible attribute, the name, options and selection keep their
        /// current values.
        /// </summary>
        private void UpdateVisibleAttributeOption(WpProduct product)
        {
            var visibleAttribute = ProductIntegrity.GetFirstVisibleProductAttribute(product, false);

            if (visibleAttribute != null)
            {
                VisibleAttributeOptionName = visibleAttribute.Name;

                VisibleAttributeOptions = visibleAttribute.Options;

                SelectedVisibleAttributeOption = ProductIntegrity.GetDefaultAttributeOption(product, visibleAttribute);
            }
        }

        #endregion

        #region stock quantity

        public StockQuantityItemViewModel ProductStockQuantityItemViewModel
        {
            get { return _productStockQuantityItemViewModel; }
            set
            {
                if (Equals(_productStockQuantityItemViewModel, value)) return;
                _productStockQuantityItemViewModel = value;

                RaisePropertyChanged(() => ProductStockQuantityItemViewModel);
            }
        }

        protected override void UpdateProductStockQuantity()
        {
            // Without a selected user only the stock view model is cleared; ProductStockQuantity
            // keeps its last value.
            if (SelectedUser == null)
            {
                ProductStockQuantityItemViewModel = null;
                return;
            }

            // The van sales override applies only when the cart's document type is "Invoice" and
            // the current user is a van sales rep; otherwise it is null and the product's own
            // backorder flag is used.
            var backOrdersAllowedOverwrite = (CartService.GetCartDocumentType(CartName) == "Invoice" && SessionService.CurrentUser.IsVanSalesRep) ? Settings.CloudSettings.SettingsCatalog.VanSalesBackordersAllowedOverwrite : null;

            // Products that do not manage stock get 0 instead of a branch lookup.
            ProductStockQuantity = Product.ManageStock ? ProductIntegrity.GetStockQuantityBasedOnBranchId(Product, BranchId, Settings.CloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering) : 0;
            ProductStockQuantityItemViewModel = new StockQuantityItemViewModel(stockQuantity: ProductStockQuantity, isBackorderAllowed: backOrdersAllowedOverwrite ?? Product.BackordersAllowed, manageStock: Product.ManageStock, inStock: Product.InStock, backorderAllowedValueIsOverwritten: false, sessionService: SessionService, settingsService: Settings);
        }

        public decimal ProductStockQuantity
        {
            get { return _productStockQuantity; }
            set
            {
                if (Equals(_productStockQuantity, value)) return;

                _productStockQuantity = value;

                RaisePropertyChanged(() => ProductStockQuantity);
            }
        }

        #endregion
            
        #region cart

        public override CartLineItem ToCartItem()
        {
            // Passing this as ILineItemViewModel hands the product manager the line-item view of
            // this row, along with the current Discounts.
            ILineItemViewModel lineItem = this;

            return ProductManager.ToBundleCartItem(ProductIntegrity, Tax, lineItem, SelectedUser, false, Discounts);
        }

        #endregion
    }
}
