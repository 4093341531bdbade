/*
 * Catalog row view model for a composite product, layered on the shared product item base. The
 * constructor loads the first visible attribute, hides the attribute picker and the edit-price
 * control, stores the cart service and cart name, and hooks handlers to the selected option and
 * the quantity. UpdateItemInformation refreshes barcode and shelf, image, price and then stock.
 * Stock is read from the selected variation for composite children and from the product otherwise.
 * The displayed discount prefers CompositeDiscountPercentage when it has a value, and ToCartItem
 * produces no cart line.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.SharedLibrary.Services;
using Refit;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels
{
    public class CatalogCompositeProductItemViewModel : CatalogProductItemViewModel, IStockQuantity, ILineItemViewModel
    {
        #region services

        private ICartService _cartService;

        private StockQuantityItemViewModel _productStockQuantityItemViewModel;

        private StockQuantityModel _productStockQuantityModel;

        private decimal _productStockQuantity;

        private IList<string> _visibleAttributeOptions;
        #endregion

        #region constructors

        public CatalogCompositeProductItemViewModel(WpProduct product, int branchId, WpUser selectedUser,
            bool canEditPrice, bool canViewPriceHistory, ITaxService tax, ILineItemPriceExecutor lineItemPriceExecutor,
            IRewardService rewardService, ISettingsService settings, IProductIntegrityService productIntegrity, IProductManagerService productManager,
            ICartService cartService, ISessionService sessionService, IDatabaseService databaseService, TradeAgreementValidationModel tradeAgreementValidationModel, string cartName = "") : base(product, branchId, selectedUser, canEditPrice, canViewPriceHistory, tax, lineItemPriceExecutor, rewardService, settings, productIntegrity, productManager, null, sessionService, databaseService, null, tradeAgreementValidationModel)
        {
            UpdateVisibleAttributeOption(Product);

            IsAttributeOptionVisible = false;

            // Set once as a plain value here rather than computed from pricing rights.
            IsEditUnitPriceVisible = false;

            // This setter raises only its own change, since no added-to-cart figures depend on it
            // in this class.
            CartService = cartService;

            CartName = cartName;

            OnChanged(this, () => SelectedVisibleAttributeOption, () =>
            {
                SelectedVisibleAttributeOptionChanged();
            }, true);

            OnChanged(this, () => Quantity, () =>
            {
                QuantityChanged();
            });
        }

        #endregion

        #region observable

        private void QuantityChanged()
        {
            CanAddToCart = Quantity > 0;

            CalculateRewardPoints();
        }

        #endregion

        #region services

        protected ICartService CartService
        {
            get { return _cartService; }
            set
            {
                if (Equals(_cartService, value)) return;

                _cartService = value;

                RaisePropertyChanged(() => CartService);
            }
        }

        #endregion

        #region visual properties

        /// <summary>
        /// A set composite percentage wins even when it is 0, e.g. composite null with default 10
        /// gives 10, while composite 0 gives 0.
        /// </summary>
        public override decimal ProductDiscountPercentage
        {
            get
            {
                if (!CompositeDiscountPercentage.HasValue)
                    return DefaultDiscountPercentage;

                return CompositeDiscountPercentage.Value;
            }
        }

        /// <summary>
        /// Uses the resolved percentage, e.g. composite 12 gives "-12%".
        /// </summary>
        public override string DiscountText => $"-{ProductDiscountPercentage}%";

        /// <summary>
        /// Both branches amount to ProductDiscountPercentage &gt; 0, e.g. composite null with
        /// default 5 gives true, and composite 0 gives false.
        /// </summary>
        public override bool IsProductDiscounted
        {
            get
            {
                //Do not show the Discount data for PriceChangers :(
                if (!CanViewPrice)
                    return false;

                if (!CompositeDiscountPercentage.HasValue)
                    return ProductDiscountPercentage > 0;

                return CompositeDiscountPercentage > 0;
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
        
        /// <summary>
        /// Holds the sellable and physical breakdown; ProductStockQuantity mirrors its
        /// StockQuantity for simple bindings.
        /// </summary>
        public StockQuantityModel ProductStockQuantityModel
        {
            get { return _productStockQuantityModel; }
            set
            {
                if (Equals(_productStockQuantityModel, value)) return;
                _productStockQuantityModel = value;

                RaisePropertyChanged(() => ProductStockQuantityModel);
            }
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

        /// <summary>
        /// The price is updated through the executor before stock is recalculated.
        /// </summary>
        protected override void UpdateItemInformation()
        {
            UpdateProductBarcodeAndVariationShelf();

            UpdateProductImage();

            LineItemPriceExecutor.UpdateProductPrice(this, false);

            UpdateProductStockQuantity();
        }


        protected override void UpdateProductStockQuantity()
        {
            // Only the stock view model is cleared here; the model and ProductStockQuantity keep
            // their last values.
            if (SelectedUser == null)
            {
                ProductStockQuantityItemViewModel = null;
                return;
            }

            // The override is non-null only for an "Invoice" cart used by a van sales rep; its
            // presence is also what marks the backorder value as overwritten below.
            var backOrdersAllowedOverwrite = (CartService.GetCartDocumentType(CartName) == "Invoice" && SessionService.CurrentUser.IsVanSalesRep) ? Settings.CloudSettings.SettingsCatalog.VanSalesBackordersAllowedOverwrite : null;

            // A composite child takes its stock, backorder, manage-stock and in-stock data from
            // SelectedVariation, so that variation must be set.
            if (Product.IsCompositeChild)
            {
                ProductStockQuantityModel = ProductIntegrity.GetSellableAndPhysicalStockQuantityBasedOnBranchId(SelectedVariation, BranchId, Settings.CloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering);
                ProductStockQuantity = ProductStockQuantityModel.StockQuantity;
                ProductStockQuantityItemViewModel = new StockQuantityItemViewModel(stockQuantityModel: ProductStockQuantityModel, isBackorderAllowed: backOrdersAllowedOverwrite ?? SelectedVariation.BackordersAllowed, manageStock: SelectedVariation.ManageStock, inStock: SelectedVariation.InStock, backorderAllowedValueIsOverwritten: backOrdersAllowedOverwrite.HasValue, sessionService: SessionService, settingsService: Settings);
            }
            else
            {
                // Products that do not manage stock get an all-zero model instead of a branch
                // lookup.
                ProductStockQuantityModel = Product.ManageStock ? ProductIntegrity.GetSellableAndPhysicalStockQuantityBasedOnBranchId(Product, BranchId, Settings.CloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering) : new StockQuantityModel(0, 0, 0);
                // The null-conditional turns a null lookup result into a quantity of 0, while the
                // view model still receives that null model.
                ProductStockQuantity = ProductStockQuantityModel?.StockQuantity ?? 0;
                ProductStockQuantityItemViewModel = new StockQuantityItemViewModel(stockQuantityModel: ProductStockQuantityModel, isBackorderAllowed: backOrdersAllowedOverwrite ?? Product.BackordersAllowed, manageStock: Product.ManageStock, inStock: Product.InStock, backorderAllowedValueIsOverwritten: backOrdersAllowedOverwrite.HasValue, sessionService: SessionService, settingsService: Settings);
            }
        }

        #region cart

        /// <summary>
        /// Composite items yield no cart line here, so callers receive null.
        /// </summary>
        public override CartLineItem ToCartItem()
        {
            return null;
        }
        #endregion
    }
}
