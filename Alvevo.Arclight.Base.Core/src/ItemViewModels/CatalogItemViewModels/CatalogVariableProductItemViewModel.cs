/*
 * Presents one catalog product whose attribute options act as units of measure, chosen separately
 * for the main quantity and for the Foc quantity. The constructor fills both selections and their
 * UOM conversion lists while IsRaisePropertyDisabled is true, then wires change handlers. After
 * that, quantity edits reprice the line and refresh CanAddToCart, and Foc UOM picks move the
 * IsSelected flags. Price, discount and reward figures come from LineItemPriceExecutor and
 * ProductIntegrity, and the computed discount getters are raised again after each repricing. Stock
 * and cart counts are looked up by selected variation, branch and cart name, and ToCartItem hands
 * the current state to ProductManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.SharedLibrary.Services;
using System.Collections.ObjectModel;
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels
{
    public class CatalogVariableProductItemViewModel : CatalogProductItemViewModel, IStockQuantity, IAddToCartContainer, IPriceEditorConsumer
	{
		#region Fields
        ICartIntegrityService cartIntegrity;
        ICartService cartService;
        IList<String> visibleAttributeOptions;
        String focSelectedVisibleAttributeOption;
        
        /// <summary>
        /// Backs IsRaisePropertyDisabled, which the constructor holds true while it sets up
        /// attribute options and clears once every handler is wired.
        /// </summary>
        Boolean isRaisePropertyDisabled;
        bool isFocVisible;
        decimal focQuantity;
        StockQuantityItemViewModel productStockQuantityItemViewModel;
        StockQuantityModel productStockQuantityModel;
        decimal productStockQuantity;
		#endregion

		#region Constructors
		/// <summary>
		/// cartIntegrity goes both to the base and to the local CartIntegrity property, and one
		/// base slot gets null. A non-empty defaultUom that appears among the attribute options
		/// becomes the initial main selection.
		/// </summary>
		public CatalogVariableProductItemViewModel(WpProduct product, 
                                                   int branchId,
                                                   WpUser selectedUser,
                                                   Boolean canEditPrice,
                                                   Boolean canViewPriceHistory,
                                                   bool isRep,
                                                   string cartName,
                                                   ICartIntegrityService cartIntegrity,
                                                   ITaxService tax,
                                                   ILineItemPriceExecutor lineItemPriceExecutor,
                                                   IRewardService rewardService,
                                                   ISettingsService settings,
                                                   IProductIntegrityService productIntegrity,
                                                   IProductManagerService productManager,
                                                   ICartService cartService,
                                                   ISessionService sessionService,
                                                   IDatabaseService databaseService,
                                                   TradeAgreementValidationModel tradeAgreementValidationModel,
                                                   String defaultUom = "") 
                                                   : base(product,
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
                                                          cartIntegrity,
                                                          sessionService,
                                                          databaseService,
                                                          null,
                                                          tradeAgreementValidationModel)
		{
            CartName = cartName;
            CartIntegrity = cartIntegrity;
            CartService = cartService;

            // Each link in the settings chain is null-checked, so a missing setting gives false;
            // the Rep flag must be exactly true and the user must be a rep.
            IsFocVisible = settings?.CloudSettings?.SettingsCatalog?.EnableAddingFocLineItems?.Rep == true && isRep;
            // Either quantity is enough to allow adding; for example Quantity 0 and FocQuantity 2
            // gives true.
            CanAddToCart = Quantity > 0 || FocQuantity > 0;
            IsPartOfMixedSkuGroup = product.IsPartOfMixedSkuGroup;

			// The flag is raised before UpdateVisibleAttributeOption sets the selections, so
			// changes made during setup can be told apart from later ones.
			IsRaisePropertyDisabled = true;
			UpdateVisibleAttributeOption(product, defaultUom);

            // Main Qty SKUs
            MessagingCenter.Subscribe<Object, ILineItemViewModel>(this, PriceChangeMessage, (sender, lineItemViewModel) =>
            {
                SubscribeToPriceChanges(lineItemViewModel);
            });

            this.OnChanged(this, () => SelectedVisibleAttributeOption, () =>
            {
                // The flag is read when the change fires, not when the handler is registered, so
                // only changes seen before the constructor clears it pass true.
                SelectedVisibleAttributeOptionChanged(IsRaisePropertyDisabled);
            },
            true);

            // Foc Qty SKUs
            this.OnChanged(this, () => FocSelectedVisibleAttributeOption, () =>
            {
                // Marks as selected only the Foc UOM items whose UnitOfMeasure equals the chosen
                // option. The comparison is ordinal and case-sensitive, so "case" does not match
                // "Case".
                foreach (var focUomConversionItem in FocUomConversionItems)
                {
                    focUomConversionItem.IsSelected = focUomConversionItem.UnitOfMeasure == FocSelectedVisibleAttributeOption;
                }
            },
            true);
            // A main-quantity change reprices the line, unlike a Foc quantity change.
            this.OnChanged(this, () => Quantity, () =>
            {
                QuantityChanged();
            });
            this.OnChanged(this, () => FocQuantity, () =>
            {
                // A Foc quantity change only refreshes CanAddToCart and does no repricing.
                CanAddToCart = Quantity > 0 || FocQuantity > 0;
            });
            // Cleared only after all handlers are registered; from here on, option changes are
            // forwarded with false.
            IsRaisePropertyDisabled = false;

		}
		#endregion

		#region Properties
        protected ICartIntegrityService CartIntegrity
        {
            get
            {
                return cartIntegrity;
            }
            set
            {
                // The setter returns early when the value is the same reference or Equals it, so
                // assigning the same service raises no notifications; the other setters in this
                // class follow the same pattern.
                if ((CartIntegrity == value) || (CartIntegrity != null && CartIntegrity.Equals(value)))
                    return;

                cartIntegrity = value;
                RaisePropertyChanged(() => CartIntegrity);
            }
        }

        protected ICartService CartService
        {
            get
            {
                return cartService;
            }
            set
            {
                if ((CartService == value) || (CartService != null && CartService.Equals(value)))
                    return;

                cartService = value;
                // The three cart-count properties are read through CartService, so they are
                // announced as changed whenever the service is replaced.
                RaisePropertyChanged(() => AddedToCartQuantity);
                RaisePropertyChanged(() => AddedToCartQuantityText);
                RaisePropertyChanged(() => IsAddedToCartQuantityVisible);
                RaisePropertyChanged(() => CartService);
            }
        }

        #region Visible Attribute
        public IList<string> VisibleAttributeOptions
        {
            get
            {
                return visibleAttributeOptions;
            }
            set
            {
                if ((VisibleAttributeOptions == value) || (VisibleAttributeOptions != null && VisibleAttributeOptions.Equals(value)))
                    return;
                
                visibleAttributeOptions = value;
                // IsAttributeOptionEnabled is derived from this list, so it is raised together
                // with it.
                RaisePropertyChanged(() => IsAttributeOptionEnabled);
                RaisePropertyChanged(() => VisibleAttributeOptions);
            }
        }

        public override Boolean IsAttributeOptionVisible
        {
            get
            {
                // Visibility depends only on an attribute name being set, so a single-option
                // attribute is shown but, per IsAttributeOptionEnabled, not selectable.
                return !String.IsNullOrWhiteSpace(VisibleAttributeOptionName);
            }
        }

        public Boolean IsAttributeOptionEnabled
        {
            get
            {
                // The picker is enabled only with two or more options; a null list or ["Each"]
                // gives false.
                return VisibleAttributeOptions != null && VisibleAttributeOptions.Count > 1;
            }
        }
        #endregion
        #region Foc Main Stock Attribute
        public String FocSelectedVisibleAttributeOption
        {
            get
            {
                return focSelectedVisibleAttributeOption;
            }
            set
            {
                // The static String.Equals handles null on either side and compares ordinally.
                if (String.Equals(focSelectedVisibleAttributeOption, value))
                    return;

                focSelectedVisibleAttributeOption = value;
                RaisePropertyChanged(() => FocSelectedVisibleAttributeOption);
            }
        }
        /// <summary>
        /// Starts empty rather than null, so the Foc selection handler can loop over it even when
        /// no visible attribute is found and the list is never replaced.
        /// </summary>
        private ObservableCollection<UomConversionItem> focUomConversionItems = new ObservableCollection<UomConversionItem>();
        public ObservableCollection<UomConversionItem> FocUomConversionItems
        {
            get
            {
                return focUomConversionItems;
            }
            set
            {
                if ((FocUomConversionItems == value) || (FocUomConversionItems != null && FocUomConversionItems.Equals(value)))
                    return;

                focUomConversionItems = value;
                RaisePropertyChanged(() => FocUomConversionItems);
            }
        }
        #endregion

        #region Cart Item Info
        public Decimal AddedToCartQuantity
        {
            get
            {
                // Not cached: every read queries CartService for this cart, product and selected
                // variation, so CartService must be set before any binding reads it.
                return CartService.GetQuantity(CartName, Product, SelectedVariation);
            }
        }

        public String AddedToCartQuantityText
        {
            get
            {
                // The ".##" format shows at most two decimals, for example 2.346 shows as "2.35",
                // and whole values show no decimal part.
                return $"Added to cart: {AddedToCartQuantity:.##}";
            }
        }

        public Boolean IsAddedToCartQuantityVisible
        {
            get
            {
                return AddedToCartQuantity > 0;
            }
        }
        #endregion

        public Boolean IsRaisePropertyDisabled
		{
			get
			{
                return isRaisePropertyDisabled;
			}
			set
			{
				if (isRaisePropertyDisabled == value)
					return;

                isRaisePropertyDisabled = value;
                RaisePropertyChanged(() => IsRaisePropertyDisabled);
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Fills the visible attribute name, its options, both selections and both UOM conversion
		/// lists from the product's first visible attribute.
		/// </summary>
		void UpdateVisibleAttributeOption(WpProduct product, String defaultUom)
        {
            WpProductAttribute attribute = ProductIntegrity.GetFirstVisibleProductAttribute(product, false);
            // A product without a visible attribute leaves the options null, the selections unset
            // and both UOM lists as they were.
            if (attribute == null)
                return;

			VisibleAttributeOptionName = attribute.Name;
			VisibleAttributeOptions = attribute.Options;
			SelectedVisibleAttributeOption = ProductIntegrity.GetDefaultAttributeOption(product, attribute);
            // The Foc selection always starts at the product default; defaultUom below overrides
            // only the main selection.
            FocSelectedVisibleAttributeOption = ProductIntegrity.GetDefaultAttributeOption(product, attribute);
			// For example, with options ["Each","Case"], default "Each" and defaultUom "Case", the
			// main selection becomes "Case" and the Foc selection stays "Each".
			if (defaultUom != string.Empty && VisibleAttributeOptions.Contains(defaultUom))
				SelectedVisibleAttributeOption = defaultUom;

			// Each list is built with its own selected option, so the main and Foc lists can start
			// with different selected items.
			UomConversionItems = ProductIntegrity.GetUomConversionItemsOfProduct(Product,
                                                                               VisibleAttributeOptions,
                                                                               VisibleAttributeOptionName,
                                                                               SelectedVisibleAttributeOption)
                                                                               .ToObservableCollection();
            FocUomConversionItems = ProductIntegrity.GetUomConversionItemsOfProduct(Product,
                                                                                   VisibleAttributeOptions,
                                                                                   VisibleAttributeOptionName,
                                                                                   FocSelectedVisibleAttributeOption)
                                                                                   .ToObservableCollection();
		}

        /// <summary>
        /// A new Command is created on every read of this property, each one calling
        /// EditPriceRequestAsync with this item.
        /// </summary>
        public ICommand EditUnitPriceCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await EditPriceRequestAsync(this);
                });
            }
        }

        private async Task EditPriceRequestAsync(CatalogProductItemViewModel item)
        {
            // Returns early unless the user may view prices and may either edit them or view their
            // history.
            if (!IsEditUnitPriceVisible)
                return;

            // The price editor runs inside EnsureSingleNavigationAsync, and the refresh below runs
            // only after the editor's task completes.
            await EnsureSingleNavigationAsync(async () =>
            {
                await LineItemPriceExecutor.EditPriceRequestAsync(item, CartName, CartService.GetCartDocumentType(CartName));
                // The discount getters are computed from Discounts on each read, so bindings only
                // see the edited values once these notifications are raised; reward points are
                // then recomputed.
                RaisePropertyChanged(() => IsProductDiscounted);
                RaisePropertyChanged(() => Discounts);
                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => DiscountText);
                CalculateRewardPoints();
            });
        }

        public override Boolean IsEditUnitPriceVisible
        {
            get
            {
                return CanViewPrice && (CanEditPrice || CanViewPriceHistory);
            }
        }

        #region Price Info
        public Boolean IsFocVisible
        {
            get
            {
                return isFocVisible;
            }
            private set
            {
                if (isFocVisible == value)
                    return;

                isFocVisible = value;
                RaisePropertyChanged(() => IsFocVisible);
            }
        }

        public Decimal FocQuantity
        {
            get
            {
                return focQuantity;
            }
            set
            {
                if (focQuantity == value)
                    return;

                focQuantity = value;
                RaisePropertyChanged(() => FocQuantity);
            }
        }


        /// <summary>
        /// Despite its name, this method sets only IsVolumePricingAvailable; without price
        /// visibility it turns the flag off at once.
        /// </summary>
        void UpdateNextTierVolumePricingText()
        {
            if (!CanViewPrice)
            {
                IsVolumePricingAvailable = false;
                return;
            }

            TradeAgreementDependentVariableModel tradingAgreementDependentVariableModel = GetTradeAgreementDependentVariableModel();

            // Fetches up to three next tiers, through the V2 path from the trade-agreement model
            // or through the older path from the current Quantity and the selected variation's Id.
            var rates = IsTradeAgreementV2Enabled
                ? ProductIntegrity.GetNextVolumePricingsForVariationV2(tradingAgreementDependentVariableModel, 3, true)
                : ProductIntegrity.GetNextVolumePricingsForVariation(Product, SelectedVariation.Id, Quantity, 3, true);
            // A single quantity tier with condition value 0 counts as the last tier. For example,
            // one rate {quantity, 0} makes volume pricing unavailable, and an empty result does
            // too.
            bool isLastPricingTier = rates.Count() == 1 && rates.First().ConditionMode == "quantity" && rates.First().ConditionValue == 0;
            IsVolumePricingAvailable = CanViewPrice && rates.Any() && !isLastPricingTier;
            return;
        }

        /// <summary>
        /// Refreshes everything that depends on the selected variation in this order: batch number,
        /// barcode and shelf, image, weight, price, reward points, volume tiers, then stock.
        /// </summary>
        protected override void UpdateItemInformation()
        {
            // Takes the first possible batch number for the variation and branch, or null when the
            // list is null or empty.
            BatchNumber = ProductIntegrity.GetPossibleBatchNumbers(SelectedVariation, BranchId)?.FirstOrDefault();

            UpdateProductBarcodeAndVariationShelf();
            UpdateProductImage();
            UpdateProductWeight();
            LineItemPriceExecutor.UpdateProductPrice(this);
            CalculateRewardPoints();
            UpdateNextTierVolumePricingText();
            UpdateProductStockQuantity();
        }

        /// <summary>
        /// Raises ProductWeightDisplay only for products that have a weight; nothing else is
        /// recomputed here.
        /// </summary>
        void UpdateProductWeight()
        {
            if (!HasProductWeight)
                return;

            RaisePropertyChanged(() => ProductWeightDisplay);
        }
		#endregion

		#region Price Info
        protected override void UpdateProductStockQuantity()
        {
            // Without a selected user the stock view model is cleared; without a variation the
            // previous stock values are kept unchanged.
            if (SelectedUser == null)
            {
                ProductStockQuantityItemViewModel = null;
                return;
            }

            if (SelectedVariation == null)
                return;

            // Stock is looked up for the selected variation and branch, and the
            // share-branch-inventory setting decides whether other branches' stock is included.
            ProductStockQuantityModel = ProductIntegrity
                .GetSellableAndPhysicalStockQuantityBasedOnBranchId(SelectedVariation, BranchId, Settings.CloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering);
            // A null stock model gives a quantity of 0.
            ProductStockQuantity = ProductStockQuantityModel?.StockQuantity ?? 0;
            // The condition groups as (Invoice cart && van-sales user) ? override : null, so the
            // override setting applies only to van-sales reps on an Invoice cart.
            bool? vanSalesBackordersAllowed = CartService.GetCartDocumentType(CartName) == "Invoice" 
                && SessionService.CurrentUser.IsVanSalesRep ? Settings.CloudSettings.SettingsCatalog.VanSalesBackordersAllowedOverwrite : null;
            // A null override falls back to the variation's own BackordersAllowed, either because
            // the case does not apply or because the setting itself is null.
            ProductStockQuantityItemViewModel = new StockQuantityItemViewModel(ProductStockQuantityModel,
                                                                               vanSalesBackordersAllowed ?? SelectedVariation.BackordersAllowed,
                                                                               SelectedVariation.ManageStock,
                                                                               SelectedVariation.InStock,
                                                                               false,
                                                                               SessionService,
                                                                               Settings);
        }

        void QuantityChanged()
        {
            // CanAddToCart is refreshed before the variation check, so it stays correct even when
            // no variation is selected.
            CanAddToCart = Quantity > 0 || FocQuantity > 0;

            if (SelectedVariation == null)
                return;

            // Repricing happens only when a variation is selected. The discount properties are
            // raised afterwards because they are computed from the updated Discounts.
            LineItemPriceExecutor.UpdateProductPrice(this, false, null, null, false, false, null, true);
            CalculateRewardPoints();
            RaisePropertyChanged(() => ProductDiscountPercentage);
            RaisePropertyChanged(() => DiscountText);
            RaisePropertyChanged(() => IsProductDiscounted);
        }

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

        public StockQuantityModel ProductStockQuantityModel
        {
            get
            {
                return productStockQuantityModel;
            }
            set
            {
                if ((ProductStockQuantityModel == value) || (ProductStockQuantityModel != null && ProductStockQuantityModel.Equals(value)))
                    return;

                productStockQuantityModel = value;
                RaisePropertyChanged(() => ProductStockQuantityModel);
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

        public override Boolean IsProductDiscounted
        {
            get
            {
                return CanViewPrice && ProductDiscountPercentage > 0;
            }
        }

        /// <summary>
        /// Computed from Discounts, the default and the composite percentage on every read; the
        /// class raises its change notification after each repricing.
        /// </summary>
        public override Decimal ProductDiscountPercentage
        {
            get
            {
                return ProductIntegrity.GetProductDiscountPercentage(Discounts, DefaultDiscountPercentage, CompositeDiscountPercentage);
            }
        }

        public override String DiscountText
        {
            get
            {
                // Builds the text from the same inputs as ProductDiscountPercentage, so both
                // change together.
                return ProductIntegrity.GetDiscountListText(CurrencySymbol, Discounts, ProductDiscountPercentage, CompositeDiscountPercentage);
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Set once in the constructor; it keys cart quantity lookups, document-type checks and
        /// price edits.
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

        /// <summary>
        /// The attribute is rebuilt from the currently visible name and options, and the selected
        /// main option, the current discounts, 0 and Mode.DefaultView are passed to ProductManager.
        /// </summary>
        public override CartLineItem ToCartItem()
        {
            var lineItem = (this as ILineItemViewModel);
            var attribute = new WpProductAttribute
            {
                Name = this.VisibleAttributeOptionName,
                Options = this.VisibleAttributeOptions
            };

            return ProductManager.ToCartItem(Tax,
                                     lineItem,
                                     SelectedUser,
                                     attribute,
                                     SelectedVisibleAttributeOption,
                                     Discounts,
                                     0,
                                     Mode.DefaultView);
        }
    }
}
