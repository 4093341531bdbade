/*
 * A catalog row for counting and ordering one product. It keeps two unit/quantity pairs: the
 * counted stock in StockCountSelectedVisibleAttributeOption, and the order quantity in
 * SelectedVisibleAttributeOption. When minimum-stock-holding ordering is on, the order quantity is
 * derived from the counted quantity through a trade agreement; the v1 or v2 service is picked by
 * cloud settings. Change handlers tie these together: a new order unit is copied to the
 * stock-count side, and a new stock-count unit or counted quantity recomputes the order quantity,
 * which in turn updates CanAddToCart and the price. UpdateItemInformation refreshes batch, stock,
 * price, prompt history and volume pricing. ToCartItem turns the row into either a composite cart
 * item or a StockCountCartItem.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.ProductPriceHistory;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.SharedLibrary.Services;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels
{
    /// <summary>
    /// Adds to the catalog product row a stock-count unit and quantity, a Foc unit choice,
    /// minimum-stock-holding and added-to-cart figures, order prompt history converted into the
    /// current unit, and preselection of composite components.
    /// </summary>
    public class CatalogCountOrderItemViewModel : CatalogProductItemViewModel, IStockQuantity, IPriceEditorConsumer
    {
        /// <summary>
        /// Supplies the cart document type for price editing, the branch ids used for composite
        /// components, and the quantity already in the cart.
        /// </summary>
        private readonly ICartService _cart;
        /// <summary>
        /// The v1 trade agreement service; it is used only when IsTradeAgreementV2Enabled is false.
        /// </summary>
        private readonly ITradeAgreementService _tradeAgreementService;
        /// <summary>
        /// Optional constructor argument that defaults to null; it is read only on the v2 trade
        /// agreement path.
        /// </summary>
        private readonly ITradeAgreementV2Service _tradeAgreementV2Service;
        /// <summary>
        /// Optional constructor argument; it is called only in ToCartItem for composite products.
        /// </summary>
        private readonly IProductPriceHistoryService _productPriceHistoryService;

        /// <summary>
        /// The counted amount, expressed in the unit StockCountSelectedVisibleAttributeOption; the
        /// setter keeps it at zero or above.
        /// </summary>
        private decimal _stockCountQuantity;
        private decimal _focQuantity;
        private decimal _minimumStockHoldingQuantity;
        private decimal _addedToCartQuantity;
        /// <summary>
        /// The tradeAgreementV2Service and productPriceHistoryService parameters default to null;
        /// the rest of the body relies on the assignments being made before the handlers are
        /// registered.
        /// </summary>
        public CatalogCountOrderItemViewModel(WpProduct product, int branchId, WpUser selectedUser, bool canEditPrice, bool canViewPriceHistory, bool isStockCountQuantityPopulated, bool canCountAndOrderWithMinimumStockHoldings, IList<WpOrderPromptHistory> orderPromptHistories, ITaxService tax, ILineItemPriceExecutor lineItemPriceExecutor, IRewardService rewardService, ISettingsService settings, ITradeAgreementService tradeAgreementService, IProductIntegrityService productIntegrity, IProductManagerService productManager, ICartIntegrityService cartIntegrityService, ICartService cartService, ISessionService sessionService, IDatabaseService databaseService, string cartName, WpPointConfiguration pointConfiguration, string defaultUom = "", ITradeAgreementV2Service tradeAgreementV2Service = null, IProductPriceHistoryService productPriceHistoryService = null) : base(product, branchId, selectedUser, canEditPrice, canViewPriceHistory, tax, lineItemPriceExecutor, rewardService, settings, productIntegrity, productManager, cartIntegrityService, sessionService, databaseService, cartName)
        {
            _cart = cartService;
            _tradeAgreementService = tradeAgreementService;
            _tradeAgreementV2Service = tradeAgreementV2Service;
            _productPriceHistoryService = productPriceHistoryService;
            CartIntegrityService = cartIntegrityService;

            // These flags are set before the attribute options are filled in, because
            // IsAttributeOptionEnabled and every minimum-holding step read them.
            IsStockCountQuantityPopulated = isStockCountQuantityPopulated;
            CanCountAndOrderWithMinimumStockHoldings = canCountAndOrderWithMinimumStockHoldings;

            OrderPromptHistories = orderPromptHistories;

            // The initial unit selections are assigned here, before the OnChanged handlers below
            // are registered, so these handlers do not run for them.
            UpdateVisibleAttributeOption(product, defaultUom);
            UpdateOrderPromptHistory();

            CartName = cartName;
            PointConfiguration = pointConfiguration;

            // Outside minimum-holding mode, adding to cart is allowed whatever the quantity;
            // inside it, QuantityChanged sets CanAddToCart from Quantity > 0.
            if (!CanCountAndOrderWithMinimumStockHoldings)
            {
                CanAddToCart = true;
            }

            // Registers with the Xamarin.Forms MessagingCenter, with this instance as the
            // subscriber, for price-change messages carrying a line item.
            MessagingCenter.Subscribe<object, ILineItemViewModel>(this, PriceChangeMessage, (sender, lineItemViewModel) => SubscribeToPriceChanges(lineItemViewModel));

            // Order quantity edits drive the price and the add-to-cart flag; a counted quantity
            // change reruns the trade agreement calculation.
            OnChanged(this, () => Quantity, QuantityChanged);
            OnChanged(this, () => SelectedVisibleAttributeOption, () => SelectedVisibleAttributeOptionChanged(isRaisePropertyDisabled: false), true);
            OnChanged(this, () => StockCountSelectedVisibleAttributeOption, StockCountSelectedVisibleAttributeOptionChanged, true);
            OnChanged(this, () => StockCountQuantity, CalculateQuantityToOrderBasedOnTradeAgreement);

            CalculateRewardPoints();

            // For composite products the order quantity is derived once here from the initial
            // counted quantity.
            if (product != null && product.IsComposite)
            {
                CalculateQuantityToOrderBasedOnTradeAgreement();
            }

            // Both updates do nothing unless minimum-holding mode is on.
            UpdateMinimumStockHoldingQuantity();
            UpdateAddedToCartQuantity();
        }

        /// <summary>
        /// A new Command is created on each read; CanExecute follows IsEditUnitPriceVisible.
        /// </summary>
        public ICommand EditUnitPriceCommand => new Command(async () => await EditPriceRequestAsync(this), () => IsEditUnitPriceVisible);

        /// <summary>
        /// Once the executor's edit completes, the discount-dependent properties are raised and
        /// reward points are recalculated, because an edited price can change all of them.
        /// </summary>
        private async Task EditPriceRequestAsync(CatalogProductItemViewModel item)
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                await LineItemPriceExecutor.EditPriceRequestAsync(item, CartName, _cart.GetCartDocumentType(CartName));
                RaisePropertyChanged(() => IsProductDiscounted);
                RaisePropertyChanged(() => Discounts);
                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => DiscountText);
                CalculateRewardPoints();
            });
        }

        /// <summary>
        /// Example: CanViewPrice true, CanEditPrice false, CanViewPriceHistory true gives visible;
        /// CanViewPrice false always hides it.
        /// </summary>
        public override bool IsEditUnitPriceVisible => CanViewPrice && (CanEditPrice || CanViewPriceHistory);

        protected ICartIntegrityService CartIntegrityService { get; }

        /// <summary>
        /// True only when UpdateVisibleAttributeOption found a visible attribute and set its name.
        /// </summary>
        public override bool IsAttributeOptionVisible => !string.IsNullOrWhiteSpace(VisibleAttributeOptionName);

        public override bool IsProductDiscounted => CanViewPrice && ProductDiscountPercentage > 0;

        /// <summary>
        /// Combines the line discounts with the default and composite percentages through
        /// ProductIntegrity; IsProductDiscounted and DiscountText both read it.
        /// </summary>
        public override decimal ProductDiscountPercentage => ProductIntegrity.GetProductDiscountPercentage(Discounts, DefaultDiscountPercentage, CompositeDiscountPercentage);

        public override string DiscountText => ProductIntegrity.GetDiscountListText(CurrencySymbol, Discounts, ProductDiscountPercentage, CompositeDiscountPercentage);

        public decimal StockCountQuantity
        {
            get => _stockCountQuantity;
            set
            {
                if (Equals(_stockCountQuantity, value))
                {
                    return;
                }

                // Negative counts are stored as zero, so -2 becomes 0.
                _stockCountQuantity = value >= 0 ? value : 0;
               
                RaisePropertyChanged(() => StockCountQuantity);
                RaisePropertyChanged(() => StockCountQuantity);
            }
        }

        public decimal FocQuantity
        {
            get => _focQuantity;
            set
            {
                if (Equals(_focQuantity, value))
                {
                    return;
                }

                // Same clamp as the counted quantity: negative values are stored as 0.
                _focQuantity = value >= 0 ? value : 0;

                RaisePropertyChanged(() => FocQuantity);
                RaisePropertyChanged(() => FocQuantity);
            }
        }


        /// <summary>
        /// Locks the stock-count unit picker when the counted quantity was filled from stock data
        /// or when there is at most one unit to choose.
        /// </summary>
        public bool IsAttributeOptionEnabled => VisibleAttributeOptions != null && VisibleAttributeOptions.Count > 1 && !IsStockCountQuantityPopulated;

        /// <summary>
        /// The order unit picker needs only more than one option; IsStockCountQuantityPopulated
        /// does not affect it.
        /// </summary>
        public bool IsOrderAttributeOptionEnabled => VisibleAttributeOptions != null && VisibleAttributeOptions.Count > 1;

        private IList<string> _visibleAttributeOptions;
        public IList<string> VisibleAttributeOptions
        {
            get => _visibleAttributeOptions;
            set
            {
                if (Equals(VisibleAttributeOptions, value))
                {
                    return;
                }

                _visibleAttributeOptions = value;
                
                // Both enabled flags depend on the list, so they are raised together with it.
                RaisePropertyChanged(() => IsAttributeOptionEnabled);
                RaisePropertyChanged(() => IsOrderAttributeOptionEnabled);
                RaisePropertyChanged(() => VisibleAttributeOptions);
            }
        }

        private string _focSelectedVisibleAttributeOption;
        public string FocSelectedVisibleAttributeOption
        {
            get => _focSelectedVisibleAttributeOption;
            set
            {
                // The comparison is ordinal, so "Pcs" and "pcs" count as different units.
                if (string.Equals(_focSelectedVisibleAttributeOption, value, StringComparison.Ordinal))
                {
                    return;
                }

                _focSelectedVisibleAttributeOption = value;

                RaisePropertyChanged(() => FocSelectedVisibleAttributeOption);
            }
        }

        private string _stockCountSelectedVisibleAttributeOption;
        public string StockCountSelectedVisibleAttributeOption
        {
            get => _stockCountSelectedVisibleAttributeOption;
            set
            {
                if (string.Equals(_stockCountSelectedVisibleAttributeOption, value, StringComparison.Ordinal))
                {
                    return;
                }

                _stockCountSelectedVisibleAttributeOption = value;

                // StockCountSelectedVariation is derived from this option, so bindings are told
                // that it changed too.
                RaisePropertyChanged(() => StockCountSelectedVariation);
                RaisePropertyChanged(() => StockCountSelectedVisibleAttributeOption);
            }
        }

        /// <summary>
        /// May be null when no variation matches the option; callers then fall back to variation id
        /// 0.
        /// </summary>
        public WpVariation StockCountSelectedVariation => ProductIntegrity.GetSelectedVariation(Product, VisibleAttributeOptionName, StockCountSelectedVisibleAttributeOption);

        public bool IsMinimumStockHoldingQuantityVisible => MinimumStockHoldingQuantity > 0;

        /// <summary>
        /// The ".##" format drops trailing zeros and a leading zero: 12.5 shows "Min stk holding:
        /// 12.5", and 0.75 shows ".75".
        /// </summary>
        public string MinimumStockHoldingQuantityText => $"Min stk holding: {MinimumStockHoldingQuantity:.##}";

        public decimal MinimumStockHoldingQuantity
        {
            get => _minimumStockHoldingQuantity;
            set
            {
                if (Equals(_minimumStockHoldingQuantity, value))
                {
                    return;
                }

                _minimumStockHoldingQuantity = value;

                // The visibility flag and the text are both derived from this value, so they are
                // raised with it.
                RaisePropertyChanged(() => IsMinimumStockHoldingQuantityVisible);
                RaisePropertyChanged(() => MinimumStockHoldingQuantityText);
                RaisePropertyChanged(() => MinimumStockHoldingQuantity);
            }
        }

        public bool IsAddedToCartQuantityVisible => AddedToCartQuantity > 0;

        /// <summary>
        /// Uses the same ".##" format as the minimum holding text, and is shown only when the value
        /// is above zero.
        /// </summary>
        public string AddedToCartQuantityText => $"Added to cart: {AddedToCartQuantity:.##}";

        public decimal AddedToCartQuantity
        {
            get => _addedToCartQuantity;
            set
            {
                if (Equals(_addedToCartQuantity, value))
                {
                    return;
                }

                _addedToCartQuantity = value;

                RaisePropertyChanged(() => IsAddedToCartQuantityVisible);
                RaisePropertyChanged(() => AddedToCartQuantityText);
                RaisePropertyChanged(() => AddedToCartQuantity);
            }
        }

        private bool _canCountAndOrderWithMinimumStockHoldings;
        /// <summary>
        /// Set only in the constructor; it gates add-to-cart, the order quantity calculation and
        /// the minimum-holding and cart figures.
        /// </summary>
        private bool CanCountAndOrderWithMinimumStockHoldings
        {
            get => _canCountAndOrderWithMinimumStockHoldings;
            set
            {
                if (_canCountAndOrderWithMinimumStockHoldings == value)
                {
                    return;
                }

                _canCountAndOrderWithMinimumStockHoldings = value;

                RaisePropertyChanged(() => CanCountAndOrderWithMinimumStockHoldings);
            }
        }

        public bool EnableAddToCartPopup => Settings.CloudSettings.SettingsCatalog.EnableAddToCartPopup;

        /// <summary>
        /// In minimum-holding mode CanAddToCart follows Quantity &gt; 0. The price is recomputed on
        /// each quantity change unless it was edited by hand, so a manual price survives quantity
        /// edits.
        /// </summary>
        private void QuantityChanged()
        {
            if (CanCountAndOrderWithMinimumStockHoldings)
            {
                CanAddToCart = Quantity > 0;
            }

            if (!IsPriceEdited)
            {
                LineItemPriceExecutor.UpdateProductPrice(this);
            }
        }

        /// <summary>
        /// Does nothing when the unit matches no variation. Otherwise it recomputes the order
        /// quantity, marks only the conversion item whose unit equals the new option as selected,
        /// and refreshes the minimum holding.
        /// </summary>
        private void StockCountSelectedVisibleAttributeOptionChanged()
        {
            if (StockCountSelectedVariation != null)
            {
                CalculateQuantityToOrderBasedOnTradeAgreement();

                foreach (var uomConversionItem in UomConversionItems)
                {
                    uomConversionItem.IsSelected = uomConversionItem.UnitOfMeasure == StockCountSelectedVisibleAttributeOption;
                }

                UpdateMinimumStockHoldingQuantity();
            }
        }

        /// <summary>
        /// The batch number is the first possible batch, or null when there are none. Stock is
        /// refreshed before the order quantity is recalculated, and the price only after that.
        /// </summary>
        protected override void UpdateItemInformation()
        {
            var possibleBatchNumbers = ProductIntegrity.GetPossibleBatchNumbers(SelectedVariation, BranchId);
            BatchNumber = possibleBatchNumbers?.FirstOrDefault();

            UpdateProductImage();
            UpdateProductStockQuantity();
            CalculateQuantityToOrderBasedOnTradeAgreement();
            LineItemPriceExecutor.UpdateProductPrice(this);
            UpdateOrderPromptHistory();
            UpdateNextTierVolumePricingText();
        }

        /// <summary>
        /// Only the availability flag is set. Without price visibility it is false and no tiers are
        /// queried; otherwise up to three next tiers are requested, from the v2 trade agreement
        /// model or, on v1, from the product, SelectedVariation.Id and the current Quantity.
        /// </summary>
        private void UpdateNextTierVolumePricingText()
        {
            if (!CanViewPrice)
            {
                IsVolumePricingAvailable = false;
                return;
            }

            var tradeAgreementDependentVariableModel = GetTradeAgreementDependentVariableModel();

            var tableRatePricingItems = IsTradeAgreementV2Enabled ? 
                ProductIntegrity.GetNextVolumePricingsForVariationV2(tradeAgreementDependentVariableModel, requiredVolumePricingInformationCount: 3
                )
                :ProductIntegrity.GetNextVolumePricingsForVariation(Product, SelectedVariation.Id, Quantity, requiredVolumePricingInformationCount: 3);

            IsVolumePricingAvailable = CanViewPrice && tableRatePricingItems.Any();
        }

        /// <summary>
        /// Without a selected user, only the item view model is cleared; the stock model and
        /// quantity keep their previous values.
        /// </summary>
        protected override void UpdateProductStockQuantity()
        {
            if (SelectedUser == null)
            {
                ProductStockQuantityItemViewModel = null;
                return;
            }
            
            var variation = SelectedVariation;
            // Reads sellable and physical stock of the selected variation at this branch; a
            // catalog setting decides whether shared branches' inventory counts.
            ProductStockQuantityModel = ProductIntegrity.GetSellableAndPhysicalStockQuantityBasedOnBranchId(variation, BranchId, Settings.CloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering);
            ProductStockQuantity = ProductStockQuantityModel.StockQuantity;
            
            var backordersAllowed = variation?.BackordersAllowed ?? false;
            // The manage-stock argument is true for any variable product, while the in-stock
            // argument can be true only for a non-variable product.
            ProductStockQuantityItemViewModel = new StockQuantityItemViewModel(ProductStockQuantityModel, backordersAllowed, Product.IsVariable || Product.ManageStock, !Product.IsVariable && Product.InStock, false, SessionService, Settings);


            // Prefills the counted quantity from the stock-count variation's branch stock; through
            // the StockCountQuantity handler this also recomputes the order quantity.
            if (IsStockCountQuantityPopulated)
            {
                StockCountQuantity = ProductIntegrity.GetStockQuantityBasedOnBranchId(StockCountSelectedVariation, BranchId, Settings.CloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering);
            }
        }

        /// <summary>
        /// Does nothing outside minimum-holding mode. If the order and stock-count units differ,
        /// the order quantity is reset to 0; for example, ordering in "Box" while counting in "Pcs"
        /// gives Quantity 0.
        /// </summary>
        public void CalculateQuantityToOrderBasedOnTradeAgreement()
        {
            if (!CanCountAndOrderWithMinimumStockHoldings)
            {
                return;
            }

            // C# string != is an ordinal comparison, like the setters above.
            if (SelectedVisibleAttributeOption != StockCountSelectedVisibleAttributeOption)
            {
                Quantity = 0;
                return;
            }

            // A missing stock-count variation is passed to the v1 service as id 0.
            var stockCountVariationId = StockCountSelectedVariation?.Id ?? 0;

            var newQuantity = IsTradeAgreementV2Enabled ? 
                GetMinimumStockHoldingQuantityV2() 
                : _tradeAgreementService.GetMinimumStockHoldingQuantity(Product, stockCountVariationId, StockCountQuantity);
            
            Quantity = newQuantity;
        }
        
        /// <summary>
        /// Starts as an empty collection so bindings never get null; UpdateOrderPromptHistory
        /// replaces it only when histories exist.
        /// </summary>
        private ObservableCollection<OrderPromptHistoryCatalogItem> _orderPromptHistoryCatalogItems = new ObservableCollection<OrderPromptHistoryCatalogItem>();
        public ObservableCollection<OrderPromptHistoryCatalogItem> OrderPromptHistoryCatalogItems
        {
            get => _orderPromptHistoryCatalogItems;
            set
            {
                if (Equals(OrderPromptHistoryCatalogItems, value))
                {
                    return;
                }

                _orderPromptHistoryCatalogItems = value;

                RaisePropertyChanged(() => OrderPromptHistoryCatalogItems);
            }
        }

        /// <summary>
        /// Without a visible attribute, the name, options, selections and UomConversionItems are
        /// all left unset.
        /// </summary>
        private void UpdateVisibleAttributeOption(WpProduct product, string defaultUom)
        {
            var firstProductAttribute = ProductIntegrity.GetFirstVisibleProductAttribute(product);

            if (firstProductAttribute == null)
            {
                return;
            }

            VisibleAttributeOptionName = firstProductAttribute.Name;
            VisibleAttributeOptions = firstProductAttribute.Options;
            // Both selections start at the product's default option, so the order and count sides
            // begin in the same unit.
            SelectedVisibleAttributeOption = ProductIntegrity.GetDefaultAttributeOption(product, firstProductAttribute);
            StockCountSelectedVisibleAttributeOption = ProductIntegrity.GetDefaultAttributeOption(product, firstProductAttribute);

            // The default unit overrides both selections only when it is one of the options. With
            // options "Pcs" and "Box", a defaultUom of "Box" selects "Box" on both sides, while
            // "Case" keeps the product default.
            if (defaultUom != string.Empty && VisibleAttributeOptions.Contains(defaultUom))
            {
                SelectedVisibleAttributeOption = defaultUom;
                StockCountSelectedVisibleAttributeOption = defaultUom;
            }

            // The conversion items are built after the override, so they reflect the final order
            // unit.
            var uomConversionItemsOfProducts = ProductIntegrity.GetUomConversionItemsOfProduct(Product, VisibleAttributeOptions, VisibleAttributeOptionName, SelectedVisibleAttributeOption).ToObservableCollection();
            UomConversionItems = uomConversionItemsOfProducts;
        }

        /// <summary>
        /// Builds one item per history. The product and variation ids are read once, before the
        /// projection runs. A null or empty history list leaves the previous items in place.
        /// </summary>
        private void UpdateOrderPromptHistory()
        {
            if (OrderPromptHistories != null && OrderPromptHistories.Any())
            {
                var productId = Product?.Id;
                var variationId = SelectedVariation?.Id;

                var orderPromptHistoryCatalogItemViewModels = OrderPromptHistories.Select(s => ToOrderPromptHistoryCatalogItemViewModel(s, productId, variationId));

                OrderPromptHistoryCatalogItems = orderPromptHistoryCatalogItemViewModels.ToObservableCollection();
            }
        }

        private bool _isStockCountQuantityPopulated;
        public bool IsStockCountQuantityPopulated
        {
            get => _isStockCountQuantityPopulated;
            set
            {
                if (_isStockCountQuantityPopulated == value)
                {
                    return;
                }

                _isStockCountQuantityPopulated = value;

                // IsAttributeOptionEnabled depends on this flag, so it is raised with it.
                RaisePropertyChanged(() => IsAttributeOptionEnabled);
                RaisePropertyChanged(() => IsStockCountQuantityPopulated);
            }
        }

        private IList<WpOrderPromptHistory> _orderPromptHistories;
        public IList<WpOrderPromptHistory> OrderPromptHistories
        {
            get => _orderPromptHistories;
            set
            {
                if (Equals(OrderPromptHistories, value))
                {
                    return;
                }

                _orderPromptHistories = value;

                RaisePropertyChanged(() => OrderPromptHistories);
            }
        }

        private StockQuantityItemViewModel _productStockQuantityItemViewModel;
        public StockQuantityItemViewModel ProductStockQuantityItemViewModel
        {
            get => _productStockQuantityItemViewModel;
            set
            {
                if (Equals(_productStockQuantityItemViewModel, value))
                {
                    return;
                }

                _productStockQuantityItemViewModel = value;

                RaisePropertyChanged(() => ProductStockQuantityItemViewModel);
            }
        }

        private StockQuantityModel _productStockQuantityModel;
        public StockQuantityModel ProductStockQuantityModel
        {
            get => _productStockQuantityModel;
            set
            {
                if (Equals(_productStockQuantityModel, value))
                {
                    return;
                }

                _productStockQuantityModel = value;

                RaisePropertyChanged(() => ProductStockQuantityModel);
            }
        }

        private decimal _productStockQuantity;
        public decimal ProductStockQuantity
        {
            get => _productStockQuantity;
            set
            {
                if (Equals(_productStockQuantity, value))
                {
                    return;
                }

                _productStockQuantity = value;

                RaisePropertyChanged(() => ProductStockQuantity);
            }
        }

        /// <summary>
        /// False without a selected user; otherwise the product decides from that user's id.
        /// </summary>
        public bool IsCompositeFlexi => SelectedUser != null && Product.IsFlexiCompositeBasedOnCustomer(SelectedUser.Id);

        /// <summary>
        /// Rebuilt on every read, so each read yields new component view models with fresh
        /// preselection. For a flexi composite, free components are left out here and offered
        /// through FreeCompositeComponentItems.
        /// </summary>
        public ObservableCollection<CompositeComponentItemViewModel> CompositeComponentItems
        {
            get
            {
                var branchId = GetBranchId();

                if (!IsCompositeFlexi)
                {
                    return Product.CompositeProductDetails.CompositeComponents.Select(c => GetSelectCompositeViewModel(c, branchId)).ToObservableCollection();
                }

                return Product.CompositeProductDetails.CompositeComponents
                    .Where(c => !c.IsComponentFree())
                    .Select(c => GetSelectCompositeViewModel(c, branchId)).ToObservableCollection();
            }
        }

        /// <summary>
        /// Requirements are computed after preselection, because they are derived from the selected
        /// component products.
        /// </summary>
        private CompositeComponentItemViewModel GetSelectCompositeViewModel(WpCompositeComponent component, int branchId, int freeFlexiComponentsCount = 0)
        {
            var compositeComponent = new CompositeComponentItemViewModel(component);

            PreselectComponentProduct(compositeComponent, branchId);

            compositeComponent.CompositeComponentRequirements = ProductIntegrity.GetRequirementsOfCompositeComponents(component, compositeComponent.SelectedComponentProducts);

            return compositeComponent;
        }

        /// <summary>
        /// Preselects only when the component offers exactly one product and the required quantity
        /// is above zero. The required quantity is the product's SecondRatio for a free component
        /// of a flexi composite, and the component's MinimumQuantity otherwise.
        /// </summary>
        private void PreselectComponentProduct(CompositeComponentItemViewModel compositeComponentItemViewModel, int branchId)
        {
            var component = compositeComponentItemViewModel.CompositeComponent;

            var isSelectionOnlyOneOption = component.Products.Count() == 1;
            {
                var requiredQuantity = IsCompositeFlexi && component.IsComponentFree() ? Product.SecondRatio : component.MinimumQuantity;
                // A lifted comparison: a null required quantity compares as not greater than zero,
                // so the method returns. Example: one product with MinimumQuantity 2 is
                // preselected at 2; two products, or a MinimumQuantity of 0, preselect nothing.
                var quantityMoreThanZero = requiredQuantity > default(decimal);
                if (!isSelectionOnlyOneOption || !quantityMoreThanZero)
                {
                    return;
                }

                var componentProduct = component.Products.First();
                var discountPercentage = component.DiscountPercentage;
                // The preselected quantity is the required quantity the check above passed.
                var quantity = requiredQuantity.Value;
                // The component row carries the component's own pricing (discount percentage,
                // fixed price, discount amount) and the branch chosen by GetBranchId.
                var catalogItemViewModel = new CatalogItemViewModel(
                    null, discountPercentage, component.FixedPrice, component.DiscountAmount, componentProduct, component.DiscountOnRegularPrice,
                    Settings, CurrencySymbol, branchId, SelectedUser, quantity, ProductIntegrity, LineItemPriceExecutor, CartIntegrityService,
                    Tax, RewardService, ProductManager, CanViewPrice, CartName, PointConfiguration);

                compositeComponentItemViewModel.SelectedComponentProducts = new List<CatalogItemViewModel>() { catalogItemViewModel };
            }
        }

        /// <summary>
        /// Set once in the constructor; GetBranchId calls Equals on it, so it must not be null
        /// there.
        /// </summary>
        private string CartName { get; }
        private WpPointConfiguration PointConfiguration { get; }

        /// <summary>
        /// Variation ids of zero or less fall back to the product id. For a simple product 501 with
        /// no variation, both ProductId and StockCountProductId become 501.
        /// </summary>
        public override CartLineItem ToCartItem()
        {
            var productId = Product.Id;
            var variationId = SelectedVariation?.Id ?? 0;
            variationId = variationId <= 0 ? productId : variationId;
            var keyVariationId = StockCountSelectedVariation?.Id ?? 0;
            keyVariationId = keyVariationId <= 0 ? productId : keyVariationId;
            if (Product.IsComposite)
            {
                // Copied into a new list so the free components can be appended for a flexi
                // composite.
                var selectedCompositeComponentItems = new List<CompositeComponentItemViewModel>(CompositeComponentItems);
                if (IsCompositeFlexi)
                {
                    selectedCompositeComponentItems.AddRange(new List<CompositeComponentItemViewModel>(FreeCompositeComponentItems));
                }

                // Records price history for every selected component, free ones included, before
                // the composite cart item is built.
                _productPriceHistoryService.AddProductPriceHistory(selectedCompositeComponentItems);

                // The composite line carries the counted quantity, the stock-count unit and the
                // discounts alongside the component selections.
                return ProductManager.ToCompositeCartItem(Tax, this, SelectedUser, selectedCompositeComponentItems, false, StockCountQuantity, StockCountSelectedVisibleAttributeOption, Discounts);
            }

            // A non-composite line keeps both sides: the order unit and quantity and the
            // stock-count unit, variation and quantity. Its status becomes PendingApproval
            // whenever purchase limit approval is needed.
            return new StockCountCartItem()
            {
                Quantity = Quantity,
                ProductId = variationId,
                ProductUnitPrice = ProductUnitPrice,
                ProductRegularPrice = ProductRegularPrice,
                ProductAttributeOptions = VisibleAttributeOptions,
                ProductAttributeOptionName = VisibleAttributeOptionName,
                ProductSelectedAttributeOption = SelectedVisibleAttributeOption,
                ImageUrl = ImageUrl,
                ProductDisplayName = DisplayName,
                ProductSku = ProductSku,
                Product = Product,
                StockCountProductId = keyVariationId,
                StockCountQuantity = StockCountQuantity,
                StockCountSelectedAttributeOption = StockCountSelectedVisibleAttributeOption,
                UserId = SelectedUser?.Id,
                IsPriceEdited = IsPriceEdited,
                Discounts = Discounts,
                Status = IsPurchaseLimitApprovalNeeded ? LineItemStatus.PendingApproval : Status,
                IsStockCountQuantityPopulated = IsStockCountQuantityPopulated,
                Weight = ProductWeight,
                Volume = ProductVolume,
                IsPriceApprovalNeeded = IsPriceApprovalNeeded,
                IsPurchaseLimitApprovalNeeded = IsPurchaseLimitApprovalNeeded,
                FocSelectedAttributeOption = FocSelectedVisibleAttributeOption
            };
        }

        /// <summary>
        /// Holds only the components for which IsComponentFree is true, rebuilt on every read with
        /// the same branch id as the paid components.
        /// </summary>
        public ObservableCollection<CompositeComponentItemViewModel> FreeCompositeComponentItems
        {
            get
            {
                var branchId = GetBranchId();
                var freeCompositeComponents = Product.CompositeProductDetails.CompositeComponents.Where(c => c.IsComponentFree());
                var freeCompositeComponentsCount = freeCompositeComponents.Count();

                return freeCompositeComponents.Select(c => GetSelectCompositeViewModel(c, branchId, freeCompositeComponentsCount)).ToObservableCollection();
            }
        }

        /// <summary>
        /// For the cart named "RewardsCart" (matched case-insensitively) with a selected user, the
        /// user's branch is used. Otherwise the cart's from-branch is used if it has one, and its
        /// to-branch if not.
        /// </summary>
        private int GetBranchId()
        {
            var cartName = CartName;
            if (cartName.Equals("RewardsCart", StringComparison.OrdinalIgnoreCase))
            {
                if (SelectedUser != null)
                {
                    return SelectedUser.BranchId;
                }
            }

            return !_cart.HasFromBranch(cartName) ? _cart.GetCartToBranchId(cartName) : _cart.GetCartFromBranchId(cartName);
        }

        /// <summary>
        /// Converts past quantities into the currently selected variation's unit as quantity ×
        /// event rate ÷ selected rate. For example, 4 counted of a variation with rate 12, viewed
        /// with the selected rate 6, gives 4 × 12 / 6 = 8.
        /// </summary>
        private OrderPromptHistoryCatalogItem ToOrderPromptHistoryCatalogItemViewModel(WpOrderPromptHistory orderPromptHistory, decimal? productId, decimal? variationId)
        {
            var eventDate = orderPromptHistory.GetEventDate();

            var totalQuantity = default(decimal);
            var totalStockQuantity = default(decimal);
            // Both totals stay zero when the product or the selected variation id is missing.
            if (productId != null && variationId != null)
            {
                // Stock count events are matched on their parent product id, and their sum goes
                // into totalQuantity.
                var stockCountEvents = orderPromptHistory.StockCountEventItems.Where(i => i.ParentProductId == productId);
                if (stockCountEvents.Any())
                {
                    // A missing variation, or a product without variations, uses a conversion rate
                    // of 1.
                    totalQuantity = stockCountEvents.Sum(i => i.Quantity * (Product.Variations?.FirstOrDefault(variation => variation.Id == i.ProductId)?.ConversionRate ?? 1)
                            / (Product.Variations?.FirstOrDefault(variation => variation.Id == variationId)?.ConversionRate ?? 1));
                }

                // Order history is matched on its product id and converted by its variation's
                // rate; its sum goes into totalStockQuantity.
                var orderHistoryQuantity = orderPromptHistory.OrderHistoryQuantity.Where(i => i.ProductId == productId);
                if (orderHistoryQuantity.Any())
                {
                    totalStockQuantity = orderHistoryQuantity.Sum(i => i.VariationQuantity * (Product.Variations?.FirstOrDefault(variation => variation.Id == i.VariationId)?.ConversionRate ?? 1)
                            / (Product.Variations?.FirstOrDefault(variation => variation.Id == variationId)?.ConversionRate ?? 1));
                }
            }

            // A missing product id is passed as zero.
            return new OrderPromptHistoryCatalogItem(productId ?? default(decimal), totalQuantity, totalStockQuantity, eventDate);
        }

        /// <summary>
        /// Does nothing outside minimum-holding mode. The v1 path passes a counted quantity of
        /// zero, while the v2 path passes the current StockCountQuantity.
        /// </summary>
        private void UpdateMinimumStockHoldingQuantity()
        {
            if (!CanCountAndOrderWithMinimumStockHoldings)
            {
                return;
            }

            var stockCountVariationId = StockCountSelectedVariation?.Id ?? 0;
            MinimumStockHoldingQuantity = IsTradeAgreementV2Enabled ? GetMinimumStockHoldingQuantityV2() : _tradeAgreementService.GetMinimumStockHoldingQuantity(Product, stockCountVariationId, decimal.Zero);
        }

        /// <summary>
        /// Reads the cart quantity for the product and its currently selected order variation; it
        /// does nothing outside minimum-holding mode.
        /// </summary>
        public void UpdateAddedToCartQuantity()
        {
            if (!CanCountAndOrderWithMinimumStockHoldings)
            {
                return;
            }

            AddedToCartQuantity = _cart.GetQuantity(CartName, Product, SelectedVariation);
        }

        /// <summary>
        /// The order unit is first copied to the stock-count side, which triggers that side's
        /// handler; then the base handling runs, and then the cart quantity is re-read for the new
        /// variation. With both units now equal, the order quantity is not reset to zero.
        /// </summary>
        protected override void SelectedVisibleAttributeOptionChanged(bool isRaisePropertyDisabled = false)
        {
            StockCountSelectedVisibleAttributeOption = SelectedVisibleAttributeOption;
            
            base.SelectedVisibleAttributeOptionChanged(isRaisePropertyDisabled);
            UpdateAddedToCartQuantity();
        }

        /// <summary>
        /// Any missing settings level evaluates to false, which selects the v1 trade agreement
        /// path.
        /// </summary>
        public bool IsTradeAgreementV2Enabled => Settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled ?? default;
        
        /// <summary>
        /// The v2 model takes the customer from the session rather than SelectedUser, and uses the
        /// stock-count variation and the current counted quantity.
        /// </summary>
        private decimal GetMinimumStockHoldingQuantityV2()
        {
            var tradeAgreementDependentVariableModel = new TradeAgreementDependentVariableModel()
            {
                Product = Product,
                Variation = StockCountSelectedVariation,
                User = SessionService.SelectedCustomer
            };
            var newQuantity = _tradeAgreementV2Service.GetMinimumStockHoldingQuantity(tradeAgreementDependentVariableModel, StockCountQuantity);
            return newQuantity;
        }
    }
}
