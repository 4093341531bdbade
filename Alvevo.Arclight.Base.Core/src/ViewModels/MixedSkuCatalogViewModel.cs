/*
 * Drives a catalog screen for one mixed pricing group, where the quantities of all its products
 * together count toward shared volume-pricing tiers. Initialize loads the tier rules in the
 * background, and UpdateItems builds sorted, search-filtered item view models from the group's
 * products. Each time items change, UpdateCatalogItemsDetails does three things: it finds the
 * applied and next tier, works out what is still needed to reach the next tier, and reprices every
 * item whose price was not edited by hand. A site setting picks the V1 or V2 trade agreement path
 * at every step. AddSelectedItemToCart moves all chosen quantities into the cart in one call, or
 * none when any item fails validation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Comparers;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Interfaces;
using Alvevo.SharedLibrary.Utils;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class MixedSkuCatalogViewModel : BaseCatalogViewModel
    {
        public const string TypeMixedPricingGroupProduct = "Mixed Pricing Group Product";

        /// <summary>
        /// Backing fields for the bindable properties below. Each setter compares with Equals and
        /// raises notifications only when the value actually changes, so assigning the same tier or
        /// number again triggers no refresh.
        /// </summary>
        private IList<WpTradeAgreementPrice> _productTradeAgreementAllVolumePricings;
        private IList<PersonalizedProduct> _mixedSkuVolumePricingRules;
        private WpTradeAgreementPrice _currentAppliedVolumePricingItem;
        private WpTradeAgreementPrice _nextTierVolumePricingItem;
        private VolumePricingItemViewModel _appliedVolumePricingItem;
        private decimal _remainingConditionValueToGetDiscount;
        private string _remainingConditionValueToGetDiscountString;
        private decimal _conditionValueToGetDiscount;
        private string _conditionValueToGetDiscountString;
        private decimal _totalDiscountPercentage;
        private string _totalDiscountString;

        public override string Title => AppResource.MixedSKUDealsTitle;

        /// <summary>
        /// Passes every dependency straight to BaseCatalogViewModel. This class keeps no services
        /// of its own and reaches them through base members such as TradeAgreement, Cart,
        /// ProductIntegrity and LineItemPriceExecutor.
        /// </summary>
        public MixedSkuCatalogViewModel(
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
            ITradeAgreementV2Service tradeAgreementV2)
            : base(personalizedCatalogRepository,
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

        /// <summary>
        /// Null when no InitialParameter was given. GroupTagId, ProductGroup and TaxClass below
        /// read through it or through InitialParameter without null checks, so they need the
        /// parameter set before they are used.
        /// </summary>
        public VolumePricingTiersDetailsItemViewModel VolumePricingTiersDetails => InitialParameter?.VolumePricingTiersDetails;

        public IList<WpTradeAgreementPrice> ProductTradeAgreementAllVolumePricings
        {
            get { return _productTradeAgreementAllVolumePricings; }
            set
            {
                // Assigning the same list instance again is ignored, so no notifications are
                // raised for it.
                if (Equals(ProductTradeAgreementAllVolumePricings, value))
                {
                    return;
                }

                _productTradeAgreementAllVolumePricings = value;
                // The add command is rebuilt on each read, so raising its name makes bound views
                // fetch a new Command whose CanExecute re-evaluates CanAddToCart.
                RaisePropertyChanged(BindingName.AddSelectedItemToCartCommand);
                RaisePropertyChanged(BindingName.ProductTradeAgreementAllVolumePricings);
            }
        }

        /// <summary>
        /// A group whose tag id has no value yields 0 here. V1 then passes that 0 both as the only
        /// tag for the rule lookup and as the group id when repricing items.
        /// </summary>
        public int GroupTagId => VolumePricingTiersDetails.GroupTagId.GetValueOrDefault();
        public string ProductGroup => VolumePricingTiersDetails.ProductGroup;
        public IList<PersonalizedProduct> MixedSkuVolumePricingRules
        {
            get { return _mixedSkuVolumePricingRules; }
            set
            {
                if (Equals(MixedSkuVolumePricingRules, value))
                {
                    return;
                }

                _mixedSkuVolumePricingRules = value;
                RaisePropertyChanged(BindingName.AddSelectedItemToCartCommand);
                RaisePropertyChanged(BindingName.MixedSkuVolumePricingRules);
            }
        }

        /// <summary>
        /// The Trade Agreement volume pricing to be applied to the order.
        /// </summary>
        public WpTradeAgreementPrice CurrentAppliedVolumePricingItem
        {
            get { return _currentAppliedVolumePricingItem; }
            set
            {
                if (Equals(_currentAppliedVolumePricingItem, value))
                {
                    return;
                }

                _currentAppliedVolumePricingItem = value;
                RaisePropertyChanged(BindingName.AddSelectedItemToCartCommand);
                RaisePropertyChanged(BindingName.CurrentAppliedVolumePricingItem);
            }
        }

        /// <summary>
        /// This is the next Trade Agreement volume pricing tier/item that is higher
        /// than the current order's quantity/volume/weight/subtotal.
        /// </summary>
        public WpTradeAgreementPrice NextTierVolumePricingItem
        {
            get { return _nextTierVolumePricingItem; }
            set
            {
                if (Equals(_nextTierVolumePricingItem, value))
                {
                    return;
                }

                _nextTierVolumePricingItem = value;
                RaisePropertyChanged(BindingName.AddSelectedItemToCartCommand);
                RaisePropertyChanged(BindingName.NextTierVolumePricingItem);
            }
        }

        public ICommand ShowUserDetailsCommand => new Command(ShowUserDetails);
        /// <summary>
        /// SelectedItemsCount and TotalQuantity both sum quantities, so items at 2, 0 and 3 give 5
        /// for each. These totals read Items on every access and are never cached.
        /// </summary>
        public decimal SelectedItemsCount => Items.Sum(i => i.Quantity);
        public decimal TotalQuantity => Items.Sum(i => i.Quantity);
        /// <summary>
        /// Weight and volume are per-unit values scaled by quantity: an item with a weight of 1.5
        /// and a quantity of 4 adds 6.
        /// </summary>
        public decimal TotalWeight => Items.Sum(i => i.ProductWeight * i.Quantity);
        public decimal TotalVolume => Items.Sum(i => i.ProductVolume * i.Quantity);
        /// <summary>
        /// Sums line totals at the pre-discount price, falling back to RegularPrice and then to 0
        /// when neither is set. For items priced 5 × 3 and 2 × 4 this gives 23, while
        /// TotalPricesBeforeDiscount below adds only the unit prices and gives 7.
        /// </summary>
        public decimal SumOfTotalPricesBeforeDiscount
        {
            get { return Items.Sum(i => (i.SelectedVariation.RegularPriceBeforeDiscount ?? i.SelectedVariation.RegularPrice.GetValueOrDefault()) * i.Quantity); }
        }
        public decimal TotalPricesBeforeDiscount => Items.Sum(i => i.SelectedVariation.RegularPriceBeforeDiscount ?? i.SelectedVariation.RegularPrice.GetValueOrDefault());
        public string CurrencySymbol => Settings.CurrencySymbol;
        public VolumePricingItemViewModel AppliedVolumePricingItem
        {
            get { return _appliedVolumePricingItem; }
            set
            {
                if (Equals(_appliedVolumePricingItem, value))
                {
                    return;
                }

                _appliedVolumePricingItem = value;
                RaisePropertyChanged(BindingName.AppliedVolumePricingItem);
            }
        }

        /// <summary>
        /// True once the remaining amount to the next tier drops to zero or below. The setter of
        /// RemainingConditionValueToGetDiscount raises this name alongside its own.
        /// </summary>
        public bool IsAppliedVolumePricingItemEligible => RemainingConditionValueToGetDiscount <= 0;
        public decimal RemainingConditionValueToGetDiscount
        {
            get { return _remainingConditionValueToGetDiscount; }
            set
            {
                if (Equals(_remainingConditionValueToGetDiscount, value))
                {
                    return;
                }

                _remainingConditionValueToGetDiscount = value;
                RaisePropertyChanged(BindingName.IsAppliedVolumePricingItemEligible);
                RaisePropertyChanged(BindingName.RemainingConditionValueToGetDiscount);
            }
        }

        public string RemainingConditionValueToGetDiscountString
        {
            get { return _remainingConditionValueToGetDiscountString; }
            set
            {
                if (Equals(_remainingConditionValueToGetDiscountString, value))
                {
                    return;
                }

                _remainingConditionValueToGetDiscountString = value;
                RaisePropertyChanged(BindingName.RemainingConditionValueToGetDiscountString);
            }
        }
        public decimal ConditionValueToGetDiscount
        {
            get { return _conditionValueToGetDiscount; }
            set
            {
                if (Equals(_conditionValueToGetDiscount, value))
                {
                    return;
                }

                _conditionValueToGetDiscount = value;
                RaisePropertyChanged(BindingName.ConditionValueToGetDiscount);
            }
        }

        public string ConditionValueToGetDiscountString
        {
            get { return _conditionValueToGetDiscountString; }
            set
            {
                if (Equals(_conditionValueToGetDiscountString, value))
                {
                    return;
                }

                _conditionValueToGetDiscountString = value;
                RaisePropertyChanged(BindingName.ConditionValueToGetDiscountString);
            }
        }

        public decimal TotalDiscountPercentage
        {
            get { return _totalDiscountPercentage; }
            set
            {
                if (Equals(_totalDiscountPercentage, value))
                {
                    return;
                }

                _totalDiscountPercentage = value;
                RaisePropertyChanged(BindingName.AddSelectedItemToCartCommand);
                RaisePropertyChanged(BindingName.TotalDiscountPercentage);
            }
        }

        public string TotalDiscountString
        {
            get { return _totalDiscountString; }
            set
            {
                if (Equals(_totalDiscountString, value))
                {
                    return;
                }

                _totalDiscountString = value;
                RaisePropertyChanged(BindingName.AddSelectedItemToCartCommand);
                RaisePropertyChanged(BindingName.TotalDiscountString);
            }
        }

        /// <summary>
        /// Enables adding as soon as any item has a positive quantity. AddSelectedItemToCart itself
        /// skips only items whose quantity is exactly zero.
        /// </summary>
        public bool CanAddToCart => Items.Any(i => i.Quantity > 0);
        public string TaxClass => InitialParameter.TaxClass;
        /// <summary>
        /// A new Command is created on each read, which is why several property setters raise this
        /// binding name to refresh its enabled state.
        /// </summary>
        public ICommand AddSelectedItemToCartCommand => new Command(() => AddSelectedItemToCart(), () => CanAddToCart);
        public ICommand ShowMixedSkuVolumePricingDetailsCommand => new Command(ShowMixedSkuVolumePricingDetails);
        /// <summary>
        /// Built on each read from the parent of the tiers details. It is null if any link in that
        /// chain is missing.
        /// </summary>
        private TradeAgreementDependentVariableModel TradeAgreementDependentVariableModel =>
            InitialParameter?.VolumePricingTiersDetails?.Parent?.GetTradeAgreementDependentVariableModel();

        private TradeAgreementValidationModel TradeAgreementValidationModel =>
            InitialParameter?.TradeAgreementValidationModel;

        /// <summary>
        /// Hides any loading dialog still showing once the base appearing logic has run.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            Dialog.HideLoading();
        }

        /// <summary>
        /// The tier rules load on a background task while base.Initialize runs, so the returned
        /// task does not wait for the rules to finish loading.
        /// </summary>
        public override Task Initialize()
        {
            IsSearchVisible = true;
            RunInBackground(() =>
            {
                InitializeMixedGroupProductTradeAgreementPricings();
                // Once the rules are loaded, hides the view-more-deals option on the shared tiers
                // details object.
                VolumePricingTiersDetails.IsViewMoreDealsVisible = false;
            });

            return base.Initialize();
        }

        /// <summary>
        /// Overridden so that tapping a row does not run the base selection behaviour.
        /// </summary>
        protected override void SelectItem(ICatalogItemViewModel item)
        {
            // No operation.
        }

        /// <summary>
        /// Every item refresh recalculates tiers, prices and bound totals, so replacing Items
        /// always brings the pricing display up to date.
        /// </summary>
        protected override void OnItemsUpdated()
        {
            UpdateCatalogItemsDetails();
        }

        /// <summary>
        /// Picks the loading path from the site's trade agreement setting. V2 maps the tiers
        /// already present in VolumePricingTiersDetails, while V1 asks the trade agreement service
        /// for them.
        /// </summary>
        private void InitializeMixedGroupProductTradeAgreementPricings()
        {
            if (IsTradeAgreementV2Enabled)
            {
                InitializeMixedGroupProductTradeAgreementPricingsV2();
                    return;
            }

            InitializeMixedGroupProductTradeAgreementPricingsV1();
        }

        private void InitializeMixedGroupProductTradeAgreementPricingsV1()
        {
            // V1 looks up rules by this group's tag alone, for the current supplier and the
            // selected customer, and stores them for later tier calculations.
            var tags = new List<int> { GroupTagId };
            var tradeAgreementPricings = TradeAgreement.GetMixedGroupProductTradeAgreementPricings(CurrentSupplier, tags, Session.SelectedCustomer);
            MixedSkuVolumePricingRules = tradeAgreementPricings;
        }

        /// <summary>
        /// Must run before UpdateProductsPrice, because repricing reads
        /// CurrentAppliedVolumePricingItem, which is set here.
        /// </summary>
        private void UpdateVolumePricingDetails()
        {
            if (IsTradeAgreementV2Enabled)
            {
                UpdateVolumePricingDetailsV2();
                    return;
            }

            UpdateVolumePricingDetailsV1();
        }

        private void UpdateVolumePricingDetailsV1()
        {
            // Called twice with the same totals. The result of the call without the trailing flag
            // is kept as the next tier, and the result of the call passing false is kept as the
            // tier applied now.
            var nextVolumePricing = TradeAgreement.GetDynamicMixedGroupTradeAgreementPrice(
                CurrentSupplier,
                MixedSkuVolumePricingRules,
                TotalQuantity,
                TotalVolume,
                TotalWeight,
                SumOfTotalPricesBeforeDiscount,
                TotalPricesBeforeDiscount);

            var currentAppliedVolumePricing = TradeAgreement.GetDynamicMixedGroupTradeAgreementPrice(
                CurrentSupplier,
                MixedSkuVolumePricingRules,
                TotalQuantity,
                TotalVolume,
                TotalWeight,
                SumOfTotalPricesBeforeDiscount,
                TotalPricesBeforeDiscount,
                false);

            NextTierVolumePricingItem = nextVolumePricing;
            CurrentAppliedVolumePricingItem = currentAppliedVolumePricing;

            var conditionValueToGetDiscount = string.Empty;
            var conditionValueRemainingToGetDiscount = string.Empty;
            var remainingConditionValue = 0.0M;

            // In each condition mode the target is shown with its unit, and the gap is the target
            // minus the matching total. With a quantity tier of 50 and 35 units chosen, the
            // strings are "50" and "15" and the remaining value is 15. A mode not listed leaves
            // both strings empty and the remaining value at 0, which counts as eligible.
            switch (nextVolumePricing.PriceConditionMode)
            {
                case "quantity":
                    conditionValueToGetDiscount = $"{nextVolumePricing.PriceConditionValue}";
                    remainingConditionValue = nextVolumePricing.PriceConditionValue - TotalQuantity;
                    conditionValueRemainingToGetDiscount = remainingConditionValue.ToString();
                    break;
                case "volume":
                    // Volume labels add the store's dimension unit with a cubed sign, weight
                    // labels add the store's weight unit, and subtotal labels put the currency
                    // symbol in front.
                    conditionValueToGetDiscount = $"{nextVolumePricing.PriceConditionValue}{Settings.SiteMeta.Store.Meta.DimensionUnit}³";
                    remainingConditionValue = nextVolumePricing.PriceConditionValue - TotalVolume;
                    conditionValueRemainingToGetDiscount = $"{remainingConditionValue}{Settings.SiteMeta.Store.Meta.DimensionUnit}³";
                    break;
                case "weight":
                    conditionValueToGetDiscount = $"{nextVolumePricing.PriceConditionValue}{Settings.SiteMeta.Store.Meta.WeightUnit}";
                    remainingConditionValue = nextVolumePricing.PriceConditionValue - TotalWeight;
                    conditionValueRemainingToGetDiscount = $"{remainingConditionValue}{Settings.SiteMeta.Store.Meta.WeightUnit}";
                    break;
                case "subtotal":
                    // Subtotal tiers compare against the summed line totals, not against the
                    // unit-price sum.
                    conditionValueToGetDiscount = $"{Settings.CurrencySymbol}{nextVolumePricing.PriceConditionValue}";
                    remainingConditionValue = nextVolumePricing.PriceConditionValue - SumOfTotalPricesBeforeDiscount;
                    conditionValueRemainingToGetDiscount = $"{Settings.CurrencySymbol}{remainingConditionValue}";
                    break;
            }

            // The numeric and string forms are set together so that eligibility and the shown
            // labels stay in step.
            RemainingConditionValueToGetDiscount = remainingConditionValue;
            RemainingConditionValueToGetDiscountString = conditionValueRemainingToGetDiscount;
            ConditionValueToGetDiscount = nextVolumePricing.PriceConditionValue;
            ConditionValueToGetDiscountString = conditionValueToGetDiscount;

            // The discount is 100 minus the sale price as a percentage of the unit price: a unit
            // price of 20 and a sale price of 15 give 75, so the discount is 25 percent. A unit
            // price of zero or below makes the sale percentage 0, so the discount shown is 100.
            var unitPrice = nextVolumePricing.UnitPrice > 0 ? nextVolumePricing.UnitPrice : 0.0M;
            var salePricePercentage = unitPrice == 0 ? 0.0M : nextVolumePricing.SaleUnitPrice.GetValueOrDefault() * 100 / unitPrice;
            TotalDiscountPercentage = MathUtil.Round(100 - salePricePercentage, 2);
            // Absolute price types show the tier's fixed price per item; every other type shows
            // the percentage off.
            TotalDiscountString = nextVolumePricing.PriceType == "absolute"
                ? Settings.CurrencySymbol + nextVolumePricing.PriceValue + " " + AppResource.Each
                : $"{TotalDiscountPercentage}% {AppResource.Off}";
        }

        /// <summary>
        /// Refreshes product information for the group before building view models, using the
        /// current supplier and the validation model from the initial parameter.
        /// </summary>
        protected override void UpdateItems(bool shouldUpdateLoadingState = false)
        {
            IsLoading = true;

            // The source list is always the group's own MixedSkuProducts. The search only narrows
            // it and never brings in other products.
            var products = InitialParameter?.VolumePricingTiersDetails.MixedSkuProducts;
            ProductRepository.UpdateProductsInformation(
                CurrentSupplier,
                products,
                true,
                TradeAgreementValidationModel);

            var selectedUser = Session.SelectedCustomer;
            var isFilteredFromSearchText = !string.IsNullOrWhiteSpace(SearchText);
            var items = new List<ICatalogItemViewModel>();
            if (!isFilteredFromSearchText)
            {
                var products2 = ConvertToItemViewModelsAndSort(products, selectedUser);
                items.AddRange(products2);
            }
            else
            {
                // The search text is stored back in lower case. A product then matches when any
                // barcode, its display name or its SKU contains that text, so "ab" matches a SKU
                // of "XAB-1".
                SearchText = SearchText.ToLower();
                products = products
                    .Where(p => p.Barcodes.Any(b => b.ToLower().Contains(SearchText)) || p.ProductDisplayName.ToLower().Contains(SearchText) || p.Sku.ToLower().Contains(SearchText))
                    .ToList();

                var products2 = ConvertToItemViewModelsAndSort(products, selectedUser);
                items.AddRange(products2);
            }

            if (shouldUpdateLoadingState)
            {
                // With the flag set, an empty result leaves the screen in the Loading state rather
                // than None.
                CurrentState = items.Any() ? State.None : State.Loading;
            }

            // Replacing the collection and then calling OnItemsUpdated recalculates tiers and
            // prices for the new set before IsLoading is cleared.
            Items = new ObservableCollection<ICatalogItemViewModel>(items);
            OnItemsUpdated();
            IsLoading = false;
        }

        protected override IList<ICatalogItemViewModel> ConvertToItemViewModelsAndSort(IEnumerable<ICatalogItem> catalogItems, WpUser selectedUser)
        {
            // Every item receives the cart's source branch. Items are ordered by the catalog sort
            // mode from cloud settings through CatalogItemViewModelComparer.
            var fromBranchId = Cart.GetCartFromBranchId(CartName);
            var viewModels = catalogItems.Select(c => ToItemViewModel(c, Settings, CurrencySymbol, fromBranchId, selectedUser));
            var comparer = new CatalogItemViewModelComparer(Settings.CloudSettings.SettingsCatalog.CatalogSortMode);
            return viewModels.OrderBy(vm => vm, comparer).ToList();
        }

        protected override ICatalogItemViewModel ToItemViewModel(
            ICatalogItem catalogItem,
            ISettingsService settings,
            string currencySymbol,
            int branchId,
            WpUser selectedUser)
        {
            // For products, marks the item rep-only when a visibility entry has a rep role and
            // belongs to the signed-in user. A null or empty visibility list leaves the flag
            // false.
            if (catalogItem is WpProduct product)
            {
                var visibilities = PersonalizedCatalogRepository.GetProductVisibilities(CurrentSupplier, product.Id);
                product.IsVisibleToRepOnly = visibilities != null && visibilities.Any(visibility =>
                {
                    if (!visibility.IsRepRole)
                    {
                        return false;
                    }

                    return visibility.UserId == Session.CurrentUser.Id;
                });
            }

            // Each item gets a validation model built from the group's dependent variables,
            // carrying the cart name and the document and line item incoterms.
            var tradeAgreementValidationModel = ToTradeAgreementValidationModel(TradeAgreementDependentVariableModel);
            return new CatalogItemViewModel(
                parent: this,
                catalogItem: catalogItem,
                settings: settings,
                currencySymbol: currencySymbol,
                branchId: branchId,
                selectedUser: selectedUser,
                canEditPrice: CanEditPrice,
                canViewPriceHistory: CanViewPriceHistory,
                isRedeemMode: IsRedeemMode,
                isGalleryView: IsGalleryView,
                productIntegrity: ProductIntegrity,
                lineItemPriceExecutor: LineItemPriceExecutor,
                cartIntegrity: CartIntegrity,
                tax: Tax,
                rewardService: RewardService,
                appConfiguration: AppConfiguration,
                productManager: ProductManager,
                sessionService: Session,
                canViewPrice: CanViewPrice,
                cartName: CartName,
                pointConfiguration: PointConfiguration,
                cartService: Cart,
                "Product",
                tradeAgreementValidationModel: tradeAgreementValidationModel);
        }

        /// <summary>
        /// Works all-or-nothing: quantities are copied into cart line items and reset to zero as it
        /// goes, and the cart is touched only after every item has passed validation.
        /// </summary>
        private void AddSelectedItemToCart()
        {
            var itemsToAdd = new List<CartLineItem>();
            var restoreQuantities = new List<Action>();

            foreach (var catalogItem in Items)
            {
                // Price updates are switched off on each item while its quantities are read and
                // cleared, and switched back on afterwards.
                catalogItem.IsPriceChangedDisabled = true;

                if (catalogItem.Quantity != 0)
                {
                    // Quantity metas are checked for the item's chosen variation at the current
                    // branch; any invalid entry blocks the whole add.
                    var productQuantityMetas = ProductIntegrity.GetProductQuantityMetas(
                        catalogItem.Product,
                        catalogItem.Quantity,
                        catalogItem.SelectedVariation,
                        GetBranchId());

                    var unavailableProductQuantityMetas = ProductIntegrity.GetInvalidProductQuantityMetas(productQuantityMetas);

                    // On the first invalid item, the alert is queued on the foreground and the
                    // loop stops. Items already zeroed get their quantities back from the saved
                    // restore actions, the failing item was not cleared yet, and nothing is added
                    // to the cart.
                    if (unavailableProductQuantityMetas.Any())
                    {
                        var message = ProductIntegrity.GetErrorTextForInvalidItems(unavailableProductQuantityMetas);

                        RunInForeground(async () =>
                        {
                            await Dialog.AlertAsync(message);
                        });

                        catalogItem.IsPriceChangedDisabled = false;
                        restoreQuantities.ForEach(restore => restore());
                        return;
                    }

                    var cartLineItem = catalogItem.ToCartItem();
                    cartLineItem.IsPartOfMixedSkuGroup = true;
                    // Copies the values into locals so that each restore action keeps this item's
                    // own values rather than the loop variable's later state.
                    var clearedItem = catalogItem;
                    var clearedQuantity = catalogItem.Quantity;
                    var clearedFocQuantity = catalogItem.FocQuantity;
                    restoreQuantities.Add(() =>
                    {
                        clearedItem.IsPriceChangedDisabled = true;
                        clearedItem.Quantity = clearedQuantity;
                        clearedItem.FocQuantity = clearedFocQuantity;
                        clearedItem.IsPriceChangedDisabled = false;
                    });
                    // The main quantity is cleared only after the line item has been built from
                    // it.
                    catalogItem.Quantity = 0;
                    itemsToAdd.Add(cartLineItem);

                    // A nonzero FocQuantity adds a second line item from ToCartItem(true), so one
                    // row can produce two cart entries.
                    if (catalogItem.FocQuantity != 0)
                    {
                        var focCartLineItem = catalogItem.ToCartItem(true);
                        catalogItem.FocQuantity = 0;
                        itemsToAdd.Add(focCartLineItem);
                    }
                }

                catalogItem.IsPriceChangedDisabled = false;
            }

            // All collected line items go to the cart in one call. Afterwards the cart display
            // refreshes and a shipping progress message is broadcast. With quantities now at zero,
            // tiers and prices are then recalculated.
            Cart.AddToCart(itemsToAdd, CartName);
            UpdateDisplayCartInformation();
            MessagingCenter.Send<object>(this, "UpdateShippingMethodProgress");
            UpdateCatalogItemsDetails();
        }

        /// <summary>
        /// Broadcasts the close message to any listening catalog views before the base navigation
        /// to the cart.
        /// </summary>
        protected override void GoToCart()
        {
            MessagingCenter.Send<object>(this, "ShouldCloseCatalogViews");
            base.GoToCart();
        }

        /// <summary>
        /// Order matters here: tiers come first, then the prices that depend on the applied tier,
        /// then the notifications, so bound views read the updated values.
        /// </summary>
        public void UpdateCatalogItemsDetails()
        {
            UpdateVolumePricingDetails();
            UpdateProductsPrice();
            UpdateCatalogUIState();
        }

        private void UpdateCatalogUIState()
        {
            // Raising these here refreshes views after quantities change, even when a setter saw
            // no new value and raised nothing itself.
            RaisePropertyChanged(() => SelectedItemsCount);
            RaisePropertyChanged(() => CanAddToCart);
            RaisePropertyChanged(() => AddSelectedItemToCartCommand);

            RaisePropertyChanged(() => RemainingConditionValueToGetDiscount);
            RaisePropertyChanged(() => RemainingConditionValueToGetDiscountString);
            RaisePropertyChanged(() => ConditionValueToGetDiscount);
            RaisePropertyChanged(() => ConditionValueToGetDiscountString);
            RaisePropertyChanged(() => TotalDiscountPercentage);
        }

        private void UpdateProductsPrice()
        {
            if (IsTradeAgreementV2Enabled)
            {
                UpdateProductsPriceV2();
                return;
            }

            UpdateProductsPriceV1();
        }

        /// <summary>
        /// V1 reprices each item not edited by hand against the whole group's totals and the
        /// applied tier, so changing one item's quantity can change every other item's price.
        /// </summary>
        private void UpdateProductsPriceV1()
        {
            foreach (ILineItemViewModel catalogItem in Items)
            {
                if (!catalogItem.IsPriceEdited)
                {
                    LineItemPriceExecutor.UpdateGroupedProductPrice(
                        catalogItem,
                        GroupTagId,
                        TotalQuantity,
                        TotalVolume,
                        TotalWeight,
                        SumOfTotalPricesBeforeDiscount,
                        TotalPricesBeforeDiscount,
                        CurrentAppliedVolumePricingItem);
                }
            }
        }

        /// <summary>
        /// Selects which bottom popup to show, then makes the popup visible.
        /// </summary>
        private void ShowMixedSkuVolumePricingDetails()
        {
            CurrentBottomPopup = PopupType.VolumePricingTiersDetails;
            IsPopupVisible = true;
        }

        private void ShowUserDetails()
        {
            CurrentBottomPopup = PopupType.CustomerDetails;
            IsPopupVisible = true;
        }

        /// <summary>
        /// False when any part of the settings chain is null or the flag is off; false selects the
        /// V1 paths.
        /// </summary>
        public bool IsTradeAgreementV2Enabled => Settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled == true;

        #region Trade Agreement V2

        private void InitializeMixedGroupProductTradeAgreementPricingsV2()
        {
            InitializeProductTradeAgreementAllVolumePricings();
        }

        private void InitializeProductTradeAgreementAllVolumePricings()
        {
            // Assigning through the property raises the change for both the add command and the
            // tier list.
            ProductTradeAgreementAllVolumePricings = GetAllProductTradeAgreementVolumePricings();
        }

        /// <summary>
        /// Converts the table-rate items on the tiers details into trade agreement prices, one per
        /// item and in the same order. Missing details or a null item list give an empty list.
        /// </summary>
        private IList<WpTradeAgreementPrice> GetAllProductTradeAgreementVolumePricings()
        {
            if (VolumePricingTiersDetails == null)
            {
                return new List<WpTradeAgreementPrice>();
            }

            var productTableRatePricingItems = VolumePricingTiersDetails.AllVolumePricingItems?.ToList() ?? new List<WpProductTableRatePricingItem>();
            var productTradeAgreementPrices = new List<WpTradeAgreementPrice>();
            foreach (var productTableRatePricingItem in productTableRatePricingItems)
            {
                var productTradeAgreementPrice = ToProductTradeAgreementPrice(productTableRatePricingItem);
                productTradeAgreementPrices.Add(productTradeAgreementPrice);
            }

            return productTradeAgreementPrices;
        }

        /// <summary>
        /// Walks the tiers in ascending condition value and compares each one against
        /// TotalQuantity, whatever the condition mode. With tiers at 10, 20 and 50 and 25 units,
        /// the current tier is 20 and the next is 50. With 5 units the current tier is null and the
        /// next is 10. With 60 units both results are 50, since there is no higher tier.
        /// </summary>
        private WpTradeAgreementPrice GetVolumePricing(bool isNextTierVolumePricing = false)
        {
            if (ProductTradeAgreementAllVolumePricings.IsNullOrEmpty())
            {
                return null;
            }

            // Sorts into a new list, leaving the stored tier order untouched.
            var sorted = ProductTradeAgreementAllVolumePricings.OrderBy(i => i.PriceConditionValue).ToList();
            WpTradeAgreementPrice previous = null;
            foreach (var volumePricing in sorted)
            {
                var priceConditionValue = volumePricing.PriceConditionValue;
                // Meeting a tier's value exactly counts as reaching it, so at exactly 20 units the
                // 20 tier is current.
                if (TotalQuantity >= priceConditionValue)
                {
                    previous = volumePricing;
                    continue;
                }

                if (!isNextTierVolumePricing)
                {
                    return previous;
                }

                return volumePricing;
            }

            return previous;
        }

        /// <summary>
        /// When there is no next tier, all text and discount values are left unchanged.
        /// </summary>
        private void UpdateVolumePricingText()
        {
            if (NextTierVolumePricingItem == null)
            {
                return;
            }

            var conditionMode = NextTierVolumePricingItem.PriceConditionMode;
            var conditionValue = NextTierVolumePricingItem.PriceConditionValue;
            // Condition values and remaining amounts are formatted with no decimals under the
            // current culture, so fractional volumes or weights are shown rounded.
            var conditionValueString = conditionValue.ToString("N0");

            var unitPrice = NextTierVolumePricingItem.UnitPrice;
            var saleUnitPrice = NextTierVolumePricingItem.SaleUnitPrice ?? 0;
            var discounts = NextTierVolumePricingItem.Discounts;
            // The tier's effective price is converted to a tax-inclusive price for the item's tax
            // class and rounded, for display when the tier has a base price.
            var priceIntax = NextTierVolumePricingItem.EffectivePrice;
            var totalSalePriceIntax = MathUtil.Round(Tax.GetTaxInclusivePrice(priceIntax, TaxClass));
            var hasBasePrice = NextTierVolumePricingItem.HasBasePrice;
            var conditionValueToGetDiscount = string.Empty;
            var conditionValueRemainingToGetDiscount = string.Empty;
            var remainingConditionValue = 0.0M;

            switch (conditionMode)
            {
                case "quantity":
                    conditionValueToGetDiscount = conditionValueString ?? "";
                    remainingConditionValue = conditionValue - TotalQuantity;
                    conditionValueRemainingToGetDiscount = remainingConditionValue.ToString("N0");
                    break;
                case "volume":
                    conditionValueToGetDiscount = conditionValueString + Settings.SiteMeta.Store.Meta.DimensionUnit + "³";
                    remainingConditionValue = conditionValue - TotalVolume;
                    conditionValueRemainingToGetDiscount = remainingConditionValue.ToString("N0") + Settings.SiteMeta.Store.Meta.DimensionUnit + "³";
                    break;
                case "weight":
                    conditionValueToGetDiscount = conditionValueString + Settings.SiteMeta.Store.Meta.WeightUnit;
                    remainingConditionValue = conditionValue - TotalWeight;
                    conditionValueRemainingToGetDiscount = remainingConditionValue.ToString("N0") + Settings.SiteMeta.Store.Meta.WeightUnit;
                    break;
                case "subtotal":
                    conditionValueToGetDiscount = CurrencySymbol + conditionValueString;
                    // The gap goes negative once the total passes the target, and
                    // IsAppliedVolumePricingItemEligible treats that as reached.
                    remainingConditionValue = conditionValue - SumOfTotalPricesBeforeDiscount;
                    conditionValueRemainingToGetDiscount = CurrencySymbol + remainingConditionValue.ToString("N0");
                    break;
            }

            RemainingConditionValueToGetDiscount = remainingConditionValue;
            RemainingConditionValueToGetDiscountString = conditionValueRemainingToGetDiscount;
            ConditionValueToGetDiscount = conditionValue;
            ConditionValueToGetDiscountString = conditionValueToGetDiscount;

            // The percentage comes from ProductIntegrity rather than from the inline arithmetic
            // that V1 uses.
            var discountPercentage = ProductIntegrity.CalculateDefaultDiscountPercentage(unitPrice, saleUnitPrice);
            TotalDiscountPercentage = discountPercentage;
            TotalDiscountString = ProductIntegrity.GetDiscountListTextForVolumePricing(CurrencySymbol, discounts, discountPercentage);
            // The discount text is built first. For base-price tiers it is then replaced by the
            // tax-inclusive price per item; otherwise the Off and Each labels are appended to it.
            TotalDiscountString = hasBasePrice ? $"{CurrencySymbol}{totalSalePriceIntax} {AppResource.Each}" : TotalDiscountString + " " + AppResource.Off + " " + AppResource.Each;
        }

        /// <summary>
        /// An empty or missing tier list returns early, leaving the previous tier and text values
        /// in place.
        /// </summary>
        private void UpdateVolumePricingDetailsV2()
        {
            if (ProductTradeAgreementAllVolumePricings.IsNullOrEmpty())
            {
                return;
            }

            NextTierVolumePricingItem = GetVolumePricing(true);
            CurrentAppliedVolumePricingItem = GetVolumePricing(false);
            UpdateVolumePricingText();
        }

        /// <summary>
        /// With no applied tier, an item is repriced from the total quantity alone. Otherwise its
        /// own dependent variables are pinned to the applied tier's item id so that this tier's
        /// price is used.
        /// </summary>
        private void UpdateProductsPriceV2()
        {
            foreach (ILineItemViewModel catalogItem in Items)
            {
                if (!catalogItem.IsPriceEdited)
                {
                    TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel;
                    if (CurrentAppliedVolumePricingItem == null)
                    {
                        LineItemPriceExecutor.UpdateProductPrice(catalogItem, totalQuantity: TotalQuantity);
                    }
                    else
                    {
                        var tradeAgreementItemId = CurrentAppliedVolumePricingItem.TradeAgreementItemId;
                        tradeAgreementDependentVariableModel = ProductIntegrity.ToTradeAgreementDependentVariableModel(catalogItem);
                        tradeAgreementDependentVariableModel.SpecificProductTradeAgreementItemId = tradeAgreementItemId;
                        LineItemPriceExecutor.UpdateProductPrice(catalogItem, totalQuantity: TotalQuantity, tradeAgreementDependentVariableModel: tradeAgreementDependentVariableModel);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Copies only the tier fields listed here; every other WpTradeAgreementPrice member keeps
        /// its default value.
        /// </summary>
        private WpTradeAgreementPrice ToProductTradeAgreementPrice(WpProductTableRatePricingItem productTableRatePricingItem)
        {
            return new WpTradeAgreementPrice()
            {
                PriceConditionMode = productTableRatePricingItem.ConditionMode,
                PriceConditionValue = productTableRatePricingItem.ConditionValue,
                UnitPrice = productTableRatePricingItem.UnitPrice,
                SaleUnitPrice = productTableRatePricingItem.SaleUnitPrice,
                PriceType = productTableRatePricingItem.PriceType,
                Discounts = productTableRatePricingItem.Discounts,
                BasePrice = productTableRatePricingItem.BasePrice,
                HasBasePrice = productTableRatePricingItem.HasBasePrice,
                TradeAgreementItemId = productTableRatePricingItem.TradeAgreementItemId
            };
        }

        /// <summary>
        /// Carries the cart name and both incoterms into the validation model given to each catalog
        /// item.
        /// </summary>
        private TradeAgreementValidationModel ToTradeAgreementValidationModel(
            TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel)
        {
            return new TradeAgreementValidationModel()
            {
                CartName = CartName,
                SelectedIncoterm = tradeAgreementDependentVariableModel.SelectedDocumentIncoterm,
                SelectedIncotermFromLineItem = tradeAgreementDependentVariableModel.SelectedLineItemIncoterm
            };
        }

        #endregion
    }
}
