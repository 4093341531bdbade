/*
 * Presents a wholesale catalog product with fixed display state. The constructor computes barcode,
 * image, price and discount values once, switches off rewards, price editing and the attribute
 * picker, and always allows adding to the cart. Its stock view model is built from a wholesale
 * stock status rather than a quantity model, and ToCartItem yields no line item.
 */
using System;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels
{
	public class CatalogWholesaleProductItemViewModel : CatalogProductItemViewModel, ILineItemViewModel, IStockQuantity, IAddToCartContainer
	{
        StockQuantityItemViewModel productStockQuantityItemViewModel;
        decimal productStockQuantity;

        #region Constructor
		/// <summary>
		/// One base slot, where the variable-product view model passes cartIntegrity, gets null
		/// here, as does a later slot; no cart service is taken.
		/// </summary>
		public CatalogWholesaleProductItemViewModel(WpProduct product,
                                                    int branchId,
                                                    WpUser selectedUser,
                                                    Boolean canEditPrice,
                                                    Boolean canViewPriceHistory,
                                                    string cartName,
                                                    ITaxService tax,
                                                    ILineItemPriceExecutor lineItemPriceExecutor,
                                                    IRewardService rewardService,
                                                    ISettingsService settings,
                                                    IProductIntegrityService productIntegrity,
                                                    IProductManagerService productManager,
                                                    ISessionService sessionService,
                                                    IDatabaseService databaseService,
                                                    TradeAgreementValidationModel tradeAgreementValidationModel) 
                                                    :base(product,
                                                           branchId,
                                                           selectedUser,
                                                           canEditPrice,
                                                           canViewPriceHistory,
                                                           tax,
                                                           lineItemPriceExecutor,
                                                           rewardService,
                                                           settings,
                                                           productIntegrity,
                                                           productManager,
                                                           null,
                                                           sessionService,
                                                           databaseService,
                                                           null,
                                                           tradeAgreementValidationModel)
		{
            CartName = cartName;

            UpdateProductBarcodeAndVariationShelf();
            UpdateProductImage();
            // The price is updated first, then the discount percentage, the discounted flag and
            // the discount text are computed from the resulting Discounts and stored once. Nothing
            // shown here recomputes them later.
            LineItemPriceExecutor.UpdateProductPrice(this);
			ProductDiscountPercentage = ProductIntegrity.GetProductDiscountPercentage(Discounts, DefaultDiscountPercentage, CompositeDiscountPercentage);
            // Discounted only when prices are visible and the percentage is above zero; for
            // example 0% or a hidden price gives false.
            IsProductDiscounted = CanViewPrice && ProductDiscountPercentage > 0;
            DiscountText = ProductIntegrity.GetDiscountListText(CurrencySymbol, Discounts, ProductDiscountPercentage, CompositeDiscountPercentage);

			// The reward, edit-price and attribute-picker flags are assigned directly, and
			// CanAddToCart is true whatever the quantity.
			IsRewardAvailable = false;
			CanAddToCart = true;
			
			IsEditUnitPriceVisible = false;
			IsAttributeOptionVisible = false;

            // Stock is resolved last, after the other display state has been set.
            UpdateProductStockQuantity();
        }
		#endregion

		#region Properties

        #region Price Info

        public StockQuantityItemViewModel ProductStockQuantityItemViewModel
        {
            get
            {
                return productStockQuantityItemViewModel;
            }
            set
            {
                if ((ProductStockQuantityItemViewModel == value) || (ProductStockQuantityItemViewModel != null && ProductStockQuantityItemViewModel.Equals(value)))
                    return;

                productStockQuantityItemViewModel = value;
                RaisePropertyChanged(() => ProductStockQuantityItemViewModel);
            }
        }


        public decimal ProductStockQuantity
        {
            get
            {
                return productStockQuantity;
            }
            set
            {
                if (productStockQuantity == value)
                    return;

                productStockQuantity = value;
                RaisePropertyChanged(() => ProductStockQuantity);
            }
        }
        #endregion

        #endregion
        /// <summary>
        /// Set once in the constructor and used by the add-to-cart icon lookup.
        /// </summary>
        public string CartName { get; }

        #region IAddToCartContainer implementation

        public String AddToCartIcon
		{
			get
			{
				return GetAddToCartIcon(this);
			}
		}
        #endregion

        #region Methods
        protected override void UpdateProductStockQuantity()
        {
            // Without a selected user the stock view model is cleared; without a variation nothing
            // changes.
            if (SelectedUser == null)
            {
                ProductStockQuantityItemViewModel = null;
                return;
            }

            if (SelectedVariation == null)
                return;

            // Asks for a stock status of the whole product, not the variation, for the branch, and
            // honours the share-branch-inventory setting.
            StockStatus wholesaleProductStatusStock = ProductIntegrity
                .GetWholesaleProductStatusStatusBasedOnBranchId(Product, BranchId, Settings.CloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering);
            ProductStockQuantityItemViewModel = new StockQuantityItemViewModel(wholesaleProductStatusStock,
                                                                               SessionService,
                                                                               Settings);
        }
		#endregion

        /// <summary>
        /// Returns null rather than a CartLineItem, so any caller turning catalog items into cart
        /// lines must handle null for this type.
        /// </summary>
        public override CartLineItem ToCartItem()
        {
            return null;
        }
    }
}
