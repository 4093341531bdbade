/*
 * A bindable view model for one catalog entry, either a category tile or a sellable product line,
 * including lines built as components of a composite product. Each constructor first fills its
 * state through the populate methods and only then attaches change handlers, so later changes to
 * the attribute option or the quantity reprice the line and refresh its points, stock and volume
 * tiers. Pricing is handed to the line item price executor. Stock, licence and tier lookups go to
 * the product integrity service, points to the reward service, and cart conversion to the product
 * manager. The selected variation is resolved again on every read, so each setter that feeds it
 * raises the properties derived from it. A messaging subscription keyed by product id reprices the
 * item when a line item for the same product has its price edited.
 */
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.SharedLibrary.ExtensionMethods;
using Alvevo.SharedLibrary.Utils;
using DynamicData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels {
            /// <summary>
            /// The same instance is handed to the price executor, the product manager and the price
            /// editor as "this", so the interfaces listed here are how those services read and
            /// write its prices, quantities and options.
            /// </summary>
            public class CatalogItemViewModel : BaseItemViewModel, ILineItemViewModel,
                                                ICatalogItemViewModel, IPriceEditorConsumer, IAddToCartContainer
            {
                        /// <summary>
                        /// Every public constructor chains here, so the price-visibility flags are
                        /// settled before any pricing runs. Direct B2C sessions never see prices,
                        /// whatever the caller passes.
                        /// </summary>
                        private CatalogItemViewModel(bool canViewPrice, string cartName, WpPointConfiguration pointConfiguration)
                        {
                                    // CanEditPrice and _canViewPriceHistory are both ANDed with
                                    // this value later. Hiding prices therefore also hides price
                                    // editing and price history.
                                    CanViewPrice = !IsDirectB2C && canViewPrice;
                                    // CartName is get-only and set only here.
                                    // EditPriceRequestAsync and IsProductLicenseStatusVisible both
                                    // use it to look up the cart's document type, so it must name
                                    // the cart this item will be added to.
                                    CartName = cartName;
                                    // PointConfiguration is get-only as well.
                                    // CalculateRedeemPoints passes it to the reward service, so it
                                    // fixes how redeem points are computed for the item's whole
                                    // lifetime.
                                    PointConfiguration = pointConfiguration;
                        }

                        /// <summary>
                        /// This builds either a category tile or a product line, depending on the
                        /// runtime type of catalogItem. Any other ICatalogItem type throws. The
                        /// category path sets no currency, branch, price or change handlers.
                        /// </summary>
                        public CatalogItemViewModel(BaseCatalogViewModel parent, ICatalogItem catalogItem, ISettingsService settings, string currencySymbol, int branchId,
                                                    WpUser selectedUser, bool canEditPrice, bool canViewPriceHistory, bool isRedeemMode, bool isGalleryView,
                                                    IProductIntegrityService productIntegrity,
                                                    ILineItemPriceExecutor lineItemPriceExecutor,
                                                    ICartIntegrityService cartIntegrity, ITaxService tax, IRewardService rewardService, IAppConfigurationService appConfiguration,
                                                    IProductManagerService productManager,
                                                    ISessionService sessionService, bool canViewPrice, string cartName, WpPointConfiguration pointConfiguration,
                                                    ICartService cartService,
                                                    string catalogItemType = TypeProduct, TradeAgreementValidationModel tradeAgreementValidationModel = null) : this(canViewPrice, cartName, pointConfiguration)
                        {
                                    // Parent is assigned before PopulateProductInformation,
                                    // because the quantity default there checks whether Parent is
                                    // a MixedSkuCatalogViewModel. The setter also raises the
                                    // command and stock properties that read through the parent.
                                    Parent = parent;
                                    // The selected customer is kept for the item's lifetime. A
                                    // null customer hides stock in UpdateProductStockQuantity and
                                    // is treated as not tax-exempt in PopulateProductInformation.
                                    _selectedUser = selectedUser;
                                    CanEditPrice = canEditPrice && CanViewPrice;
                                    // Redeem mode is set before any handler is attached. Option
                                    // changes made later, and ToCartItem, read it to decide
                                    // whether redeem points are computed and whether the unit
                                    // price is zeroed.
                                    IsRedeemMode = isRedeemMode;
                                    IsGalleryView = isGalleryView;
                                    _canViewPriceHistory = canViewPriceHistory && CanViewPrice;
                                    // All services are stored before the type branch below,
                                    // because PopulateProductInformation already reads _settings,
                                    // _tax and _productIntegrity.
                                    _settings = settings;
                                    _productIntegrity = productIntegrity;
                                    _lineItemPriceExecutor = lineItemPriceExecutor;
                                    _cartIntegrity = cartIntegrity;
                                    _tax = tax;
                                    _rewardService = rewardService;
                                    _productManager = productManager;
                                    _sessionService = sessionService;
                                    _cartService = cartService;
                                    // The trade agreement model supplies the document and line
                                    // item incoterms that GetTradeAgreementDependentVariableModel
                                    // passes to the V2 volume tier lookup. A null model leaves
                                    // both incoterms null.
                                    TradeAgreementValidationModel = tradeAgreementValidationModel;
                        
                                    // The category test comes first. A null catalogItem fails both
                                    // type tests and reaches the exception at the end, as does any
                                    // other ICatalogItem type.
                                    if (catalogItem is WpCategory)
                                    {
                                                // The cast cannot yield null here, because the type
                                                // test above has already succeeded.
                                                var category = catalogItem as WpCategory;
                                                // Category items get only their type, category,
                                                // display name and image. Price, stock and points
                                                // members are left at their defaults.
                                                PopulateCategoryInformation(category);
                                    }
                                    else if (catalogItem is WpProduct)
                                    {
                                                var product = catalogItem as WpProduct;
                                                // The currency symbol is set before population,
                                                // because DiscountText formats amounts with it and
                                                // is raised as soon as prices are assigned.
                                                CurrencySymbol = currencySymbol;
                                                // BranchId selects which branch's stock
                                                // UpdateProductStockQuantity reads, so it must be
                                                // set before any stock refresh.
                                                BranchId = branchId;
                                                // The free-of-charge row is offered only when the
                                                // catalog setting enables it for reps and the
                                                // current app user is a rep. A missing settings
                                                // chain counts as disabled.
                                                IsFocVisible = settings?.CloudSettings?.SettingsCatalog?.EnableAddingFocLineItems?.Rep == true && appConfiguration.IsRep;
                                                // The item is treated as part of a mixed SKU group
                                                // if the caller passed the mixed-pricing type or the
                                                // product itself is flagged as grouped.
                                                IsPartOfMixedSkuGroup = catalogItemType == TypeMixedPricingGroupProduct || product.IsPartOfMixedSkuGroup;
                                                // The parent's licences are appended to the list
                                                // created with the field. The list object is not
                                                // replaced, so no change notification is raised for
                                                // AvailableProductLicenses.
                                                AvailableProductLicenses.AddRange(parent?.AvailableProductLicenses);
                                                // The subscription is registered before
                                                // PopulateProductInformation. A price edit broadcast
                                                // for this product id while the item is being
                                                // populated still reaches it.
                                                SubscribeToPriceChanges(product);
                                                // PopulateProductInformation sets CatalogItemType,
                                                // Product and the initial attribute option. The
                                                // change handlers below are attached afterwards, so
                                                // these first assignments do not trigger price
                                                // recalculation.
                                                PopulateProductInformation(product, catalogItemType);
                                    
                                                // The licence lookup needs AvailableProductLicenses,
                                                // which were copied from the parent just above.
                                                GetProductLicenseExpiryDate(selectedUser, product);
                                    
                                                // The handler is attached with silent set to true.
                                                // The option chosen during population does not fire
                                                // it; only later user changes do.
                                                this.OnChanged(this, () => SelectedVisibleAttributeOption,
                                                                    () =>
                                                                    {
                                                                                // When an option maps to a variation, the full
                                                                                // refresh runs: barcode, image, price, tiers, points
                                                                                // and stock. When it maps to no variation, only
                                                                                // stock, price and points are refreshed, and the
                                                                                // barcode and image keep their previous values.
                                                                                if (SelectedVariation != null)
                                                                                {
                                                                                            UpdateItemInformation();
                                                                                }
                                                                                else
                                                                                {
                                                                                            UpdateProductStockQuantity();
                                                                                            // Mixed pricing group products skip per-item
                                                                                            // repricing. Their price is set for the group as a
                                                                                            // whole.
                                                                                            if (!IsMixedPricingGroupProduct)
                                                                                            {
                                                                                                        _lineItemPriceExecutor.UpdateProductPrice(this);
                                                                                            }

                                                                                            // Redeem points are computed before reward points,
                                                                                            // matching UpdateItemInformation. Reward points use
                                                                                            // ProductUnitPrice, which the executor call just
                                                                                            // above may have changed.
                                                                                            CalculateRedeemPoints();
                                                                                            CalculateRewardPoints();
                                                                                }
                                                                    });
                           
                                                // The handler is attached with silent set to false.
                                                // Changing the quantity reprices the item, which
                                                // keeps volume-tier prices in step with the amount
                                                // ordered.
                                                this.OnChanged(this, () => Quantity,
                                                                    () =>
                                                                    {
                                                                                // Quantity changes are ignored while no variation is
                                                                                // selected, because there is nothing to price.
                                                                                if (SelectedVariation != null)
                                                                                {
                                                                                            // Items in a mixed SKU group are repriced by the
                                                                                            // group view model across all its items. The cast
                                                                                            // succeeds only when Parent is a
                                                                                            // MixedSkuCatalogViewModel. A mixed-pricing item
                                                                                            // under any other parent would reach the call with a
                                                                                            // null target.
                                                                                            if (IsMixedPricingGroupProduct || Parent is MixedSkuCatalogViewModel)
                                                                                            {
                                                                                                        // IsPriceChangedDisabled lets the group suppress
                                                                                                        // this callback while it is itself updating
                                                                                                        // quantities.
                                                                                                        if (!IsPriceChangedDisabled)
                                                                                                        {
                                                                                                                    (Parent as MixedSkuCatalogViewModel).UpdateCatalogItemsDetails();
                                                                                                        }
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                        // A price the user has typed in is kept when the
                                                                                                        // quantity changes. The next-tier text below is
                                                                                                        // still refreshed, but
                                                                                                        // IsProductNextTierVolumePricingTextVisible hides it
                                                                                                        // while IsPriceEdited is true.
                                                                                                        if (!IsPriceEdited)
                                                                                                        {
                                                                                                                    _lineItemPriceExecutor.UpdateProductPrice(this);
                                                                                                        }

                                                                                                        UpdateNextTierVolumePricingText();
                                                                                            }

                                                                                            // Reward points are recalculated after the price has
                                                                                            // settled, so they follow the new tier price. Redeem
                                                                                            // points are not touched on a quantity change,
                                                                                            // because they do not depend on quantity here.
                                                                                            CalculateRewardPoints();
                                                                                }
                                                                    });
                        
                                    }
                                    else
                                    {
                                                // Every service field has already been stored when
                                                // this throws. The half-built object is never
                                                // returned to the caller.
                                                throw new InvalidOperationException("Item type not supported.");
                                    }
                        }

                        /// <summary>
                        /// This builds a component line inside a composite product selection. The
                        /// composite's own fixed price or discount is applied instead of the normal
                        /// catalog price. Parent stays null here, so AddToCartCommand and
                        /// SelectItemCommand do nothing for these items.
                        /// </summary>
                        public CatalogItemViewModel(SelectCompositeComponentsViewModel parent, decimal? discountPercentage, decimal? fixedPrice,
                                                    decimal? discountAmount, WpProduct componentProduct,
                                                    bool? discountOnRegularPrice, ISettingsService settings, string currencySymbol, int branchId,
                                                    WpUser selectedUser, decimal quantity,
                                                    IProductIntegrityService productIntegrity, ILineItemPriceExecutor lineItemPriceExecutor,
                                                    ICartIntegrityService cartIntegrity, ITaxService tax, IRewardService rewardService,
                                                    IProductManagerService productManager,
                                                    bool canViewPrice, string cartName, WpPointConfiguration pointConfiguration) : this(canViewPrice, cartName, pointConfiguration)
                        {
                                    // The whole component build runs inside this block, so an
                                    // error from any service call below is logged before it
                                    // propagates.
                                    try
                                    {
                                                // The flag is set first. Its setter raises both
                                                // tax-inclusive prices, and from then on those
                                                // prices use the parent composite's value once it is
                                                // set.
                                                IsFromSelectCompositeComponentsViewModel = true;
                                                // The composite parent is kept separately from
                                                // Parent. Parent stays null, so IsStockOperation is
                                                // false and stock visibility ignores selection mode
                                                // for components.
                                                CompositeViewModelParent = parent;

                                                // A null percentage becomes 0, so
                                                // CompositeDiscountPercentage is never null on this
                                                // path. ProductDiscountPercentage then always uses
                                                // this value rather than the
                                                // regular-versus-unit-price default.
                                                CompositeDiscountPercentage = discountPercentage ?? default;
                                                // The defaulted amount is kept for AnnotateDiscount
                                                // at the end. The raw nullable is still needed for
                                                // the executor call, which must see an absent amount
                                                // as null.
                                                var localDiscountAmount = discountAmount ?? default;
                                    
                                                // These services mirror the catalog constructor. The
                                                // session and cart services are not assigned on this
                                                // path.
                                                _settings = settings;
                                                _productIntegrity = productIntegrity;
                                                _selectedUser = selectedUser;
                                                _lineItemPriceExecutor = lineItemPriceExecutor;
                                                _cartIntegrity = cartIntegrity;
                                                _tax = tax;
                                                _rewardService = rewardService;
                                                _productManager = productManager;
                                                // Only this constructor resolves IPriceService.
                                                // AnnotateDiscount, which needs it, is called only
                                                // from here.
                                                _priceService = Mvx.IoCProvider.Resolve<IPriceService>();
                                    
                                                // The symbol is set before pricing, because
                                                // DiscountText and the volume tier rows format
                                                // amounts with it.
                                                CurrencySymbol = currencySymbol;
                                                // The branch id decides which branch's stock
                                                // UpdateProductStockQuantity reads after pricing.
                                                BranchId = branchId;
                                                // The quantity is assigned before any change handler
                                                // exists, so no repricing fires. The caller's
                                                // component quantity is used as given and is not
                                                // reset to 1.
                                                Quantity = quantity;
                                                // A missing discount-on-regular flag counts as
                                                // false, so the component discount applies to the
                                                // unit price unless the caller says otherwise.
                                                CompositeComponentDiscountOnRegularPrice = discountOnRegularPrice ?? false;
                                                CompositeComponentFixedPrice = fixedPrice ?? default;
                                                // As with the fixed price, a null amount is stored
                                                // as 0. AnnotateDiscount therefore receives 0, not
                                                // null, for an absent amount.
                                                CompositeComponentDiscountAmount = discountAmount ?? default;
                                                // The fixed price is recorded as present only when
                                                // the caller actually supplied one. A null input
                                                // stores 0 in CompositeComponentFixedPrice, so
                                                // HasValue is the only way to tell "fixed at 0"
                                                // apart from "not fixed".
                                                IsCompositeComponentFixedPriceProvided = fixedPrice.HasValue;
                                                // The item type must be the composite-component type
                                                // before the price executor runs.
                                                // GetSelectedVariation and
                                                // UpdateVisibleAttributeOption both branch on
                                                // IsCompositeComponent.
                                                PopulateProductInformation(componentProduct, TypeCompositeComponent);
                                                // For a component, SelectedVariation is the allowed
                                                // variation when the composite fixes one. Otherwise
                                                // it is the variation matching the default option
                                                // chosen during population.
                                                UpdateProductBarcode();
                                                UpdateProductImage();
                                                // The raw nullable fixed price and discount amount
                                                // are passed on, not the defaulted values, so the
                                                // executor can tell an absent value from a zero.
                                                _lineItemPriceExecutor.UpdateProductPrice(this, true, fixedPrice, discountAmount,
                                                                                          discountOnRegularPrice ?? false);
                                                // Stock is refreshed after pricing, using the same
                                                // variation as barcode and image.
                                                UpdateProductStockQuantity();
                                                // The variation the composite allows is passed in
                                                // explicitly. When it is null, CalculateRewardPoints
                                                // falls back to SelectedVariation.
                                                CalculateRewardPoints(componentProduct.AllowedVariation);
                                                // On this path AvailableProductLicenses is still the
                                                // empty list created with the field, because nothing
                                                // copies licences from a parent. The licence lookup
                                                // runs against that empty list.
                                                GetProductLicenseExpiryDate(selectedUser, componentProduct);
                                                // The discount is added last, after pricing, so it
                                                // only labels the line for DiscountText and the cart
                                                // item. It does not feed back into the price
                                                // computed above.
                                                AnnotateDiscount(CompositeDiscountPercentage, localDiscountAmount);
                                    }
                                    catch (Exception ex)
                                    {
                                                // The error is logged and then rethrown, so a failed
                                                // component build never produces a half-initialised
                                                // item.
                                                PrintingService.PrintDebugInfo(ex);
                                                throw ex;
                                    }
                        }
                        /// <summary>
                        /// A discount entry is added only if the price service returns one for the
                        /// given percentage and amount.
                        /// </summary>
                        private void AnnotateDiscount(decimal? productDiscountPercentage = null, decimal? productDiscountAmount = null)
                        {
                                    // The early return needs both values to be known and at or
                                    // below zero. With lifted nullable comparison a null compares
                                    // as false, so a null in either argument always continues to
                                    // the price service. For example, (0, 0) returns here, while
                                    // (0, 5) or (null, 0) go on.
                                    if (productDiscountPercentage <= 0 && productDiscountAmount <= 0)
                                    {
                                                // Returning here leaves Discounts exactly as it was,
                                                // with no change notification.
                                                return;
                                    }
                                    Discount discount;

                                    // The price service builds the discount entry from the
                                    // percentage and amount. A null result means it produced no
                                    // entry, and the item's discounts stay unchanged.
                                    discount = _priceService.GetCustomDiscountBasedOnName(productDiscountPercentage, productDiscountAmount);
                        
                                    if (discount != null)
                                    {
                                                // An empty list is replaced as well as a null one.
                                                // Assigning a new list raises DiscountText, whereas
                                                // Add on an existing list raises nothing.
                                                if (Discounts.IsNullOrEmpty())
                                                {
                                                            // Replacing the list raises DiscountText once. The
                                                            // Add below then puts the entry into the new list,
                                                            // and DiscountText already reads it because it is
                                                            // computed on each read.
                                                            Discounts = new List<Discount>();
                                                }
                                                // When the list already had entries, this Add raises
                                                // nothing, so DiscountText is re-read only at the
                                                // next notification.
                                                Discounts.Add(discount);
                                    }
                        }
                        /// <summary>
                        /// The price service decides whether a discount entry applies for the
                        /// free-of-charge checkbox state. No entry is added when it returns null.
                        /// </summary>
                        private void AnnotateFreeOfChargeDiscount(decimal? productDiscountPercentage = null, bool isFreeOfChargeProductChecked = false)
                        {
                                    // The service receives both the percentage and whether the
                                    // free-of-charge box is ticked. The rest follows the same list
                                    // handling as AnnotateDiscount.
                                    var discount = _priceService.GetFreeOfChargeDiscount(productDiscountPercentage, isFreeOfChargeProductChecked);

                                    if (discount != null)
                                    {
                                                // An empty list is replaced as well as a null one,
                                                // so the assignment raises DiscountText.
                                                if (Discounts.IsNullOrEmpty())
                                                {
                                                            Discounts = new List<Discount>();
                                                }
                                                // Adding to a list that already has entries raises
                                                // nothing by itself.
                                                Discounts.Add(discount);
                                    }
                        }
                        /// <summary>
                        /// The message name carries the product id, so only catalog items for the
                        /// same product react when one of its line items has its price edited.
                        /// </summary>
                        private void SubscribeToPriceChanges(WpProduct product)
                        {
                                    // The subscription is keyed by this item and the message name.
                                    // Only messages sent with sender type object and argument type
                                    // ILineItemViewModel reach this handler.
                                    Xamarin.Forms.MessagingCenter.Subscribe<object, ILineItemViewModel>(
                                                this,
                                                $"LineItemPriceEditedPrefix{product.Id}",
                                                (sender, lineItemViewModel) =>
                                                {
                                                            // The executor receives both this catalog item and
                                                            // the edited line item, and it decides how the
                                                            // edited price carries over to this item's prices.
                                                            _lineItemPriceExecutor.UpdateLineItemPrices(this, lineItemViewModel);
                        });
                        }

                        /// <summary>
                        /// Commands, stock visibility and stock-operation state all depend on the
                        /// parent, so they are raised together whenever the parent changes.
                        /// </summary>
                        public BaseCatalogViewModel Parent
                        {
                                    get => _parent;
                                    private set
                                    {
                                                // An equal parent returns early, so reassigning the
                                                // same parent raises none of the five notifications.
                                                if (Equals(_parent, value))
                                                            return;

                                                _parent = value;
                        
                                                RaisePropertyChanged(() => AddToCartCommand);
                                                RaisePropertyChanged(() => SelectItemCommand);
                                                RaisePropertyChanged(() => IsStockQuantityVisible);
                                                RaisePropertyChanged(() => IsStockOperation);
                                                // Parent itself is raised last, after the properties
                                                // that read through it.
                                                RaisePropertyChanged(() => Parent);
                                    }
                        }

                        /// <summary>
                        /// Only the composite constructor sets this. Catalog items leave it null,
                        /// and nothing else here reads it.
                        /// </summary>
                        public SelectCompositeComponentsViewModel CompositeViewModelParent
                        {
                                    get => _compositeViewModelParent;
                                    set
                                    {
                                                // Reassigning the same composite parent raises
                                                // nothing.
                                                if (Equals(_compositeViewModelParent, value))
                                                            return;

                                                _compositeViewModelParent = value;

                                                RaisePropertyChanged(() => CompositeViewModelParent);
                                    }
                        }

                        /// <summary>
                        /// This delegates to the parent catalog's command, passing this item. With
                        /// no parent the command does nothing. It can run only while CanAddToCart
                        /// is true.
                        /// </summary>
                        public ICommand AddToCartCommand => new Command(() => Parent?.AddToCartCommand.Execute(this), () => CanAddToCart);

                        /// <summary>
                        /// A new Command is built on every read, as for AddToCartCommand. That is
                        /// why the Quantity and FocQuantity setters raise AddToCartCommand:
                        /// bindings then fetch a fresh command whose CanExecute reads CanAddToCart
                        /// again. SelectItemCommand has no CanExecute, so it always counts as
                        /// executable.
                        /// </summary>
                        public ICommand SelectItemCommand => new Command(() => Parent?.SelectItemCommand.Execute(this));

                        /// <summary>
                        /// The command passes this item to EditPriceRequestAsync, which repeats the
                        /// visibility check before it opens the editor.
                        /// </summary>
                        public ICommand EditUnitPriceCommand => new Command(async() => await EditPriceRequestAsync(this));

                        /// <summary>
                        /// The unit price editor is shown only when prices are visible, the user
                        /// may edit prices or view price history, and the item is neither a
                        /// composite component nor a wholesale product. EditPriceRequestAsync
                        /// checks this again before opening.
                        /// </summary>
                        public bool IsEditUnitPriceVisible
                        {
                                    get
                                    {
                                                // Price history alone is enough: with CanEditPrice
                                                // false and history viewing allowed, the editor is
                                                // still offered, provided prices are visible and the
                                                // item is neither a component nor wholesale.
                                                return CanViewPrice && !IsCompositeComponent &&
                                                       (CanEditPrice || _canViewPriceHistory) && !IsWholesaleProduct;
                                    }
                        }

                        /// <summary>
                        /// The gallery flag is set only by the catalog constructor and raises only
                        /// itself. Nothing else in this class reads it.
                        /// </summary>
                        public bool IsGalleryView
                        {
                                    get => _isGalleryView;
                                    set
                                    {
                                                if (_isGalleryView == value)
                                                            return;

                                                _isGalleryView = value;

                                                RaisePropertyChanged(() => IsGalleryView);
                                    }
                        }

                        /// <summary>
                        /// Category items have no Product, so they report no backorders instead of
                        /// failing.
                        /// </summary>
                        public bool ProductIsBackorderAllowed => Product?.BackordersAllowed ?? false;

                        /// <summary>
                        /// An item can be added if either the paid quantity or the free-of-charge
                        /// quantity is positive. A line with 0 paid and 2 free qualifies.
                        /// </summary>
                        public virtual bool CanAddToCart => Quantity > decimal.Zero || FocQuantity > decimal.Zero;

                        /// <summary>
                        /// These four strings are the values CatalogItemType takes here. The Is...
                        /// checks compare them with exact string equality, so a value that differs
                        /// only in case matches none of them. TypeProduct is the catalog
                        /// constructor's default type.
                        /// </summary>
                        public const string TypeCategory = "Category";
                        public const string TypeProduct = "Product";
                        public const string TypeCompositeComponent = "Composite Product";
                        public const string TypeMixedPricingGroupProduct = "Mixed Pricing Group Product";

                        /// <summary>
                        /// The item type drives type flags, variation resolution and most
                        /// visibility rules. Every one of them is raised here, because
                        /// CatalogItemType is set after the constructor has already assigned other
                        /// values.
                        /// </summary>
                        public string CatalogItemType
                        {
                                    get => _catalogItemType;
                                    set
                                    {
                                                // The ordinal comparison means reassigning the same
                                                // type string raises none of the many dependent
                                                // notifications.
                                                if (string.Equals(_catalogItemType, value, StringComparison.Ordinal))
                                                            return;

                                                _catalogItemType = value;
                        
                                                RaisePropertyChanged(() => IsCategory);
                                                RaisePropertyChanged(() => IsProduct);
                                                RaisePropertyChanged(() => IsMixedPricingGroupProduct);
                                                RaisePropertyChanged(() => SelectedVariation);
                                                RaisePropertyChanged(() => ProductWeight);
                                                RaisePropertyChanged(() => HasProductWeight);
                                                RaisePropertyChanged(() => ProductWeightDisplay);
                                                RaisePropertyChanged(() => ProductVolume);
                                                RaisePropertyChanged(() => IsProductBaseUnitPriceVisible);
                                                RaisePropertyChanged(() => SalesRemainingDays);
                                                RaisePropertyChanged(() => HasSalesRemainingDays);
                                                RaisePropertyChanged(() => IsVolumePricingTableVisible);
                                                RaisePropertyChanged(() => HasVolumePricingOrFoc);
                                                RaisePropertyChanged(() => IsAttributeOptionEnabled);
                                                RaisePropertyChanged(() => IsCompositeComponent);
                                                RaisePropertyChanged(() => IsEditUnitPriceVisible);
                                                // CatalogItemType itself is raised last, after
                                                // everything derived from it.
                                                RaisePropertyChanged(() => CatalogItemType);
                                    }
                        }

                        /// <summary>
                        /// This composite flag and the fixed price and discount amount below are
                        /// assigned only by the composite constructor. Catalog items leave them at
                        /// false and null.
                        /// </summary>
                        public bool CompositeComponentDiscountOnRegularPrice
                        {
                                    get => _compositeComponentDiscountOnRegularPrice;
                                    set
                                    {
                                                if (_compositeComponentDiscountOnRegularPrice == value)
                                                            return;

                                                _compositeComponentDiscountOnRegularPrice = value;
                        
                                                RaisePropertyChanged(() => CompositeComponentDiscountOnRegularPrice);
                                    }
                        }

                        /// <summary>
                        /// Composite items store 0 here when no fixed price was given, so a value
                        /// of 0 alone cannot show whether a fixed price applies.
                        /// IsCompositeComponentFixedPriceProvided carries that distinction.
                        /// </summary>
                        public decimal? CompositeComponentFixedPrice
                        {
                                    get => _compositeComponentFixedPrice;
                                    set
                                    {
                                                // Equals on decimal? compares the values, so setting
                                                // the same amount, or null over null, raises
                                                // nothing.
                                                if (Equals(CompositeComponentFixedPrice, value))
                                                            return;

                                                _compositeComponentFixedPrice = value;
                        
                                                RaisePropertyChanged(() => CompositeComponentFixedPrice);
                                    }
                        }

                        /// <summary>
                        /// Equals on decimal? compares the values, so setting the same amount again
                        /// raises nothing.
                        /// </summary>
                        public decimal? CompositeComponentDiscountAmount
                        {
                                    get => _compositeComponentDiscountAmount;
                                    set
                                    {
                                                if (Equals(CompositeComponentDiscountAmount, value))
                                                            return;

                                    
                                                _compositeComponentDiscountAmount = value;
                        
                                                RaisePropertyChanged(() => CompositeComponentDiscountAmount);
                                    }
                        }

                        /// <summary>
                        /// This records whether the composite supplied a fixed price, including a
                        /// fixed price of 0. It is set once in the composite constructor.
                        /// </summary>
                        public bool IsCompositeComponentFixedPriceProvided
                        {
                                    get => _isCompositeComponentFixedPriceProvided;
                                    set
                                    {
                                                if (_isCompositeComponentFixedPriceProvided == value)
                                                            return;

                                                _isCompositeComponentFixedPriceProvided = value;
                        
                                                RaisePropertyChanged(() => IsCompositeComponentFixedPriceProvided);
                                    }
                        }

                        /// <summary>
                        /// Only the category path sets Category. Product items leave it null.
                        /// </summary>
                        public WpCategory Category
                        {
                                    get => _category;
                                    set
                                    {
                                                if (Equals(_category, value))
                                                            return;

                                                _category = value;
                        
                                                RaisePropertyChanged(() => Category);
                                    }
                        }

                        /// <summary>
                        /// The display name is copied from the category during population and
                        /// raises only itself.
                        /// </summary>
                        public string CategoryDisplayName
                        {
                                    get => _categoryDisplayName;
                                    set
                                    {
                                                if (string.Equals(_categoryDisplayName, value, StringComparison.Ordinal))
                                                            return;

                                                _categoryDisplayName = value;
                        
                                                RaisePropertyChanged(() => CategoryDisplayName);
                                    }
                        }

                        /// <summary>
                        /// Many computed properties read Product directly. Setting it raises each
                        /// of them, because they have no backing fields of their own.
                        /// </summary>
                        public WpProduct Product
                        {
                                    get => _product;
                                    set
                                    {
                                                // An equal product returns early, skipping the
                                                // fifteen dependent notifications below.
                                                if (Equals(_product, value))
                                                            return;

                                                _product = value;
                        
                                                RaisePropertyChanged(() => ProductIsBackorderAllowed);
                                                RaisePropertyChanged(() => IsFlexiComposite);
                                                RaisePropertyChanged(() => SelectedVariation);
                                                RaisePropertyChanged(() => ProductWeight);
                                                RaisePropertyChanged(() => HasProductWeight);
                                                RaisePropertyChanged(() => ProductWeightDisplay);
                                                RaisePropertyChanged(() => ProductVolume);
                                                RaisePropertyChanged(() => IsProductBaseUnitPriceVisible);
                                                RaisePropertyChanged(() => SalesRemainingDays);
                                                RaisePropertyChanged(() => HasSalesRemainingDays);
                                                RaisePropertyChanged(() => IsRewardAvailable);
                                                RaisePropertyChanged(() => IsMustSell);
                                                RaisePropertyChanged(() => IsRepViewOnly);
                                                RaisePropertyChanged(() => ProductTaxInclusiveRegularPrice);
                                                RaisePropertyChanged(() => ProductTaxInclusiveUnitPrice);
                                                RaisePropertyChanged(() => Product);
                                    }
                        }

                        /// <summary>
                        /// Items without a product report false, so the flag is safe to bind for
                        /// category tiles.
                        /// </summary>
                        public bool IsFlexiComposite => Product?.IsFlexiComposite ?? false;

                        /// <summary>
                        /// This value is recomputed on each access. That is why every setter
                        /// feeding GetSelectedVariation (CatalogItemType, Product,
                        /// VisibleAttributeOptionName, SelectedVisibleAttributeOption) raises
                        /// SelectedVariation and the values derived from it.
                        /// </summary>
                        public WpVariation SelectedVariation => GetSelectedVariation();

                        public string ImageUrl
                        {
                                    get => _imageUrl;
                                    set
                                    {
                                                // The guard uses ordinal comparison, so the same URL
                                                // assigned twice raises neither notification.
                                                if (string.Equals(_imageUrl, value, StringComparison.Ordinal))
                                                            return;

                                    
                                                _imageUrl = value;
                        
                                                // IsImageVisible depends only on ImageUrl, so it is
                                                // raised with it.
                                                RaisePropertyChanged(() => IsImageVisible);
                                                RaisePropertyChanged(() => ImageUrl);
                                    }
                        }

                        /// <summary>
                        /// An empty or whitespace-only URL counts as no image.
                        /// </summary>
                        public bool IsImageVisible => !string.IsNullOrWhiteSpace(ImageUrl);
                        /// <summary>
                        /// Both a missing variation and a variation with weight 0 give false,
                        /// because ProductWeight falls back to 0.
                        /// </summary>
                        public bool HasProductWeight => ProductWeight != decimal.Zero;

                        public decimal ProductWeight
                        {
                                    get
                                    {
                                                // The variation is resolved once into a local, so
                                                // the lookup behind SelectedVariation runs only once
                                                // per read.
                                                var weight = SelectedVariation;

                                                // A missing variation, or one with no weight, gives
                                                // 0.
                                                return weight?.Weight ?? decimal.Zero;
                                    }
                        }

                        /// <summary>
                        /// The volume is 0 when no variation is selected or the variation has no
                        /// volume.
                        /// </summary>
                        public decimal ProductVolume => SelectedVariation?.Volume ?? decimal.Zero;

                        /// <summary>
                        /// The weight is followed directly by the store's weight unit with no
                        /// separator. A weight of 2.5 and unit "kg" give "2.5kg".
                        /// </summary>
                        public string ProductWeightDisplay => string.Concat(ProductWeight, _settings.SiteMeta.Store.Meta.WeightUnit);

                        /// <summary>
                        /// Population sets this from the product. Components then have their
                        /// allowed variation's option values appended.
                        /// </summary>
                        public string ProductDisplayName
                        {
                                    get => _name;
                                    set
                                    {
                                                if (string.Equals(_name, value, StringComparison.Ordinal))
                                                            return;

                                                _name = value;
                        
                                                RaisePropertyChanged(() => ProductDisplayName);
                                    }
                        }

                        /// <summary>
                        /// The SKU is copied from the product during population and raises only
                        /// itself.
                        /// </summary>
                        public string ProductSku
                        {
                                    get => _sku;
                                    set
                                    {
                                                if (string.Equals(_sku, value, StringComparison.Ordinal))
                                                            return;

                                                _sku = value;
                        
                                                RaisePropertyChanged(() => ProductSku);
                                    }
                        }

                        /// <summary>
                        /// Changing the regular price raises every discount value derived from it,
                        /// because those are computed from ProductRegularPrice and ProductUnitPrice
                        /// on each read.
                        /// </summary>
                        public decimal ProductRegularPrice
                        {
                                    get => _productRegularPrice;
                                    set
                                    {
                                                // decimal.Equals compares values, so 10.0 and 10.00
                                                // count as equal and raise nothing.
                                                if (decimal.Equals(_productRegularPrice, value))
                                                            return;

                                                _productRegularPrice = value;
                        
                                                RaisePropertyChanged(() => DefaultDiscountPercentage);
                                                RaisePropertyChanged(() => ProductDiscountPercentage);
                                                RaisePropertyChanged(() => DiscountText);
                                                RaisePropertyChanged(() => IsProductDiscounted);
                                                RaisePropertyChanged(() => ProductTaxInclusiveRegularPrice);
                                                RaisePropertyChanged(() => ProductRegularPrice);
                                    }
                        }

                        /// <summary>
                        /// The unit price raises the same discount values as the regular price,
                        /// plus its own tax-inclusive value. ToCartItem sets it to 0 in redeem
                        /// mode.
                        /// </summary>
                        public decimal ProductUnitPrice
                        {
                                    get => _productUnitPrice;
                                    set
                                    {
                    
                                                if (decimal.Equals(_productUnitPrice, value))
                                                            return;
                                                // Reward points use ProductUnitPrice but are not
                                                // raised here. Callers recalculate them after
                                                // pricing.
                                                _productUnitPrice = value;
                        
                                                RaisePropertyChanged(() => DefaultDiscountPercentage);
                                                RaisePropertyChanged(() => ProductDiscountPercentage);
                                                RaisePropertyChanged(() => DiscountText);
                                                RaisePropertyChanged(() => IsProductDiscounted);
                                                RaisePropertyChanged(() => ProductTaxInclusiveUnitPrice);
                                                RaisePropertyChanged(() => ProductUnitPrice);
                                    }
                        }

                        /// <summary>
                        /// The base unit price raises only itself. Whether it is shown depends on
                        /// the variation's conversion rate, not on this value.
                        /// </summary>
                        public decimal ProductBaseUnitPrice
                        {
                                    get => _productBaseUnitPrice;
                                    set
                                    {
                                                if (decimal.Equals(_productBaseUnitPrice, value))
                                                            return;

                                    
                                                // The stored value is shown only while
                                                // IsProductBaseUnitPriceVisible is true.
                                                _productBaseUnitPrice = value;
                        
                                                RaisePropertyChanged(() => ProductBaseUnitPrice);
                                    }
                        }

                        /// <summary>
                        /// The base unit price is shown only for variations that convert to more
                        /// than one base unit. A rate of exactly 1 means the unit is already the
                        /// base unit.
                        /// </summary>
                        public bool IsProductBaseUnitPriceVisible =>
                                    CanViewPrice && _settings.CloudSettings.SettingsCatalog.ShowBaseUnitPrice &&
                                    SelectedVariation != null && SelectedVariation.ConversionRate > 1;

                        /// <summary>
                        /// CanViewPrice has no setter and is fixed in the private constructor, so
                        /// price visibility cannot change during the item's life.
                        /// </summary>
                        public bool CanViewPrice { get; }

                        /// <summary>
                        /// CanEditPrice is assigned only in the catalog constructor. Composite
                        /// components keep the default false.
                        /// </summary>
                        public bool CanEditPrice { get; }

                        /// <summary>
                        /// Reward points are written only by CalculateRewardPoints, and only while
                        /// IsRewardAvailable is true. Otherwise the last value stays.
                        /// </summary>
                        public decimal RewardPoints
                        {
                                    get => _rewardPoints;
                                    set
                                    {
                                                if (decimal.Equals(_rewardPoints, value))
                                                            return;

                                                _rewardPoints = value;
                        
                                                RaisePropertyChanged(() => RewardPoints);
                                    }
                        }

                        /// <summary>
                        /// A store with no earn rate configured gives 0.
                        /// </summary>
                        public decimal RewardRate => _settings.SiteMeta.Store.Meta.Loyalty.EarnPointsPerDollar.GetValueOrDefault();

                        /// <summary>
                        /// This reads Product without a null check, so it must not be evaluated for
                        /// category items. Composite products never earn reward points here.
                        /// </summary>
                        public bool IsRewardAvailable =>
                                    CanViewPrice &&  _settings.CloudSettings.Engagement.EnableLoyalty && !Product.IsComposite;

                        /// <summary>
                        /// Redeem points are written only while IsRedeemMode is true. ToCartItem
                        /// sends them only in redeem mode and sends 0 otherwise.
                        /// </summary>
                        public decimal RedeemPoints
                        {
                                    get => _redeemPoints;
                                    set
                                    {
                                                if (decimal.Equals(_redeemPoints, value))
                                                            return;

                                                _redeemPoints = value;
                        
                                                RaisePropertyChanged(() => RedeemPoints);
                                    }
                        }

                        /// <summary>
                        /// Changing the mode raises only IsRedeemMode. It does not recompute
                        /// RedeemPoints.
                        /// </summary>
                        public bool IsRedeemMode
                        {
                                    get => _isRedeemMode;
                                    set
                                    {
                                                if (_isRedeemMode == value)
                                                            return;
                                                    
                                                _isRedeemMode = value;
                                    
                                                RaisePropertyChanged(() => IsRedeemMode);
                                    }
                        }
                        /// <summary>
                        /// The composite's percentage wins even when it is 0. The default
                        /// percentage is derived from the regular and unit prices only when no
                        /// composite percentage exists.
                        /// </summary>
                        public decimal ProductDiscountPercentage => CompositeDiscountPercentage ?? DefaultDiscountPercentage;

                        /// <summary>
                        /// The service derives the percentage from the two prices.
                        /// ProductDiscountPercentage uses it only when no composite percentage is
                        /// set.
                        /// </summary>
                        public decimal DefaultDiscountPercentage =>
                                    _productIntegrity.CalculateDefaultDiscountPercentage(ProductRegularPrice, ProductUnitPrice);

                        /// <summary>
                        /// DiscountText is computed on each read from the currency symbol, the
                        /// discount list and both percentages. That is why the CurrencySymbol,
                        /// Discounts, price and composite percentage setters all raise it.
                        /// </summary>
                        public string DiscountText =>
                                    _productIntegrity.GetDiscountListText(CurrencySymbol, Discounts,
                                                                          ProductDiscountPercentage, CompositeDiscountPercentage);

                        /// <summary>
                        /// The composite constructor sets this, so components always hold a number,
                        /// possibly 0. Catalog items leave it null.
                        /// </summary>
                        public decimal? CompositeDiscountPercentage
                        {
                                    get => _compositeDiscountPercentage;
                                    set
                                    {
                                                // Nullable.Equals treats null and 0 as different, so
                                                // setting 0 over null raises the notifications.
                                                if (Nullable.Equals(CompositeDiscountPercentage, value))
                                                            return;

                    
                                                _compositeDiscountPercentage = value;
                        
                                                RaisePropertyChanged(() => ProductDiscountPercentage);
                                                RaisePropertyChanged(() => DiscountText);
                                                RaisePropertyChanged(() => IsProductDiscounted);
                                                RaisePropertyChanged(() => CompositeDiscountPercentage);
                                    }
                        }

                        /// <summary>
                        /// When the composite percentage is known, only that value decides the
                        /// discount badge. Otherwise the badge appears when the derived default
                        /// percentage is positive. Either way, prices must be visible.
                        /// </summary>
                        public bool IsProductDiscounted
                        {
                                    get
                                    {
                                                return CanViewPrice &&
                                                       (CompositeDiscountPercentage == null
                                                                       ? ProductDiscountPercentage > decimal.Zero
                                                                       : CompositeDiscountPercentage > decimal.Zero);
                                    }
                        }

                        /// <summary>
                        /// There is no value without a selected variation. Otherwise the variation
                        /// computes the remaining days.
                        /// </summary>
                        public decimal? SalesRemainingDays => SelectedVariation?.GetSalesRemainingDays();

                        /// <summary>
                        /// A missing settings chain, or a null flag, hides the countdown.
                        /// </summary>
                        public bool IsShowPriceEndsInDaysVisible =>
                                    _settings.CloudSettings?.Site?.TradeAgreement?.ShowPriceEndsInDays == true;
                        /// <summary>
                        /// The countdown needs both a value and the setting. Raising
                        /// SalesRemainingDays alone does not refresh the setting.
                        /// </summary>
                        public bool HasSalesRemainingDays => SalesRemainingDays.HasValue && IsShowPriceEndsInDaysVisible;

                        /// <summary>
                        /// The executor's tier lookup writes this text through
                        /// UpdateNextTierVolumePricingText. Its setter raises the visibility flag,
                        /// because that flag reads the text.
                        /// </summary>
                        public string ProductNextTierVolumePricingText
                        {
                                    get => _productNextVolumeTier;
                                    set
                                    {
                                                if (string.Equals(_productNextVolumeTier, value, StringComparison.Ordinal))
                                                            return;

                                    
                                                _productNextVolumeTier = value;
                        
                                                // Visibility also depends on IsPriceEdited, which
                                                // raises this flag from its own setter.
                                                RaisePropertyChanged(() => IsProductNextTierVolumePricingTextVisible);
                                                RaisePropertyChanged(() => ProductNextTierVolumePricingText);
                                    }
                        }

                        /// <summary>
                        /// The hint is hidden while the user has typed in a price, because tier
                        /// prices would not apply to an edited price.
                        /// </summary>
                        public bool IsProductNextTierVolumePricingTextVisible => !string.IsNullOrEmpty(ProductNextTierVolumePricingText) && !IsPriceEdited;

                        /// <summary>
                        /// At most this many upcoming volume tiers are requested for the pricing
                        /// table.
                        /// </summary>
                        private const int MaxVolumePricingInformationToShowCount = 3;

                        /// <summary>
                        /// The backing collection starts empty and is replaced as a whole by
                        /// UpdateNextTierVolumePricingText.
                        /// </summary>
                        public ObservableCollection<VolumePricingItemViewModel> VolumePricingItems
                        {
                                    get => _volumePricingItems;
                                    set
                                    {
                                                // Equals compares references, so a new collection
                                                // with the same rows still raises both visibility
                                                // flags.
                                                if (Equals(VolumePricingItems, value))
                                                            return;

                                    
                                                _volumePricingItems = value;
                        
                                                RaisePropertyChanged(() => IsVolumePricingTableVisible);
                                                RaisePropertyChanged(() => HasVolumePricingOrFoc);
                                                RaisePropertyChanged(() => VolumePricingItems);
                                    }
                        }

                        /// <summary>
                        /// Mixed pricing group products never show per-item tiers. The backing
                        /// collection starts empty, so a fresh item shows no table.
                        /// </summary>
                        public bool IsVolumePricingTableVisible => !IsMixedPricingGroupProduct && VolumePricingItems.Any();

                        /// <summary>
                        /// The combined flag is raised by both IsFocVisible and VolumePricingItems,
                        /// the two inputs it reads.
                        /// </summary>
                        public bool HasVolumePricingOrFoc => IsFocVisible || IsVolumePricingTableVisible;

                        /// <summary>
                        /// The quantity is copied from ProductStockQuantityModel whenever stock is
                        /// refreshed. A refresh with no customer, or with no matching variation,
                        /// leaves it unchanged.
                        /// </summary>
                        public decimal ProductStockQuantity
                        {
                                    get => _stockQuantity;
                                    set
                                    {
                                                if (decimal.Equals(_stockQuantity, value))
                                                            return;

                    
                                                _stockQuantity = value;
                        
                                                RaisePropertyChanged(() => ProductStockQuantity);
                                    }
                        }

                        /// <summary>
                        /// The model holds the stock figures from the last lookup. Products that do
                        /// not manage stock get an all-zero model.
                        /// </summary>
                        public StockQuantityModel ProductStockQuantityModel
                        {
                                    get => _stockQuantityModel;
                                    set
                                    {
                                                if (Equals(_stockQuantityModel, value))
                                                            return;

                                                _stockQuantityModel = value;
                        
                                                RaisePropertyChanged(() => ProductStockQuantityModel);
                                    }
                        }

                        /// <summary>
                        /// This is set to null whenever stock cannot be shown, and otherwise
                        /// rebuilt on each refresh.
                        /// </summary>
                        public StockQuantityItemViewModel ProductStockQuantityItemViewModel
                        {
                                    get => _stockQuantityItemViewModel;
                                    set
                                    {
                                                if (Equals(_stockQuantityItemViewModel, value))
                                                            return;

                                                _stockQuantityItemViewModel = value;
                        
                                                RaisePropertyChanged(() => ProductStockQuantityItemViewModel);
                                    }
                        }

                        /// <summary>
                        /// Stock is hidden while the parent is in selection mode and for wholesale
                        /// products. An item with no parent shows it.
                        /// </summary>
                        public bool IsStockQuantityVisible => !(Parent?.IsSelectionMode ?? false) && !IsWholesaleProduct;

                        /// <summary>
                        /// The option list comes from the first visible attribute. Its count
                        /// decides whether the picker is enabled.
                        /// </summary>
                        public IList<string> VisibleAttributeOptions
                        {
                                    get => _visibleAttributeOptions;
                                    set
                                    {
                                                // Equals compares list references, so a new list
                                                // with the same options still raises both
                                                // notifications.
                                                if (Equals(VisibleAttributeOptions, value))
                                                            return;

                    
                                                _visibleAttributeOptions = value;
                        
                                                RaisePropertyChanged(() => IsAttributeOptionEnabled);
                                                RaisePropertyChanged(() => VisibleAttributeOptions);
                                    }
                        }

                        /// <summary>
                        /// The attribute name takes part in the variation lookup. It also decides
                        /// whether the picker is shown at all, since a whitespace or missing name
                        /// hides it.
                        /// </summary>
                        public string VisibleAttributeOptionName
                        {
                                    get => _visibleAttributeName;
                                    set
                                    {
                                                if (string.Equals(_visibleAttributeName, value, StringComparison.Ordinal))
                                                            return;
                                                _visibleAttributeName = value;
                        
                                                RaisePropertyChanged(() => SelectedVariation);
                                                RaisePropertyChanged(() => ProductWeight);
                                                RaisePropertyChanged(() => HasProductWeight);
                                                RaisePropertyChanged(() => ProductWeightDisplay);
                                                RaisePropertyChanged(() => ProductVolume);
                                                RaisePropertyChanged(() => IsProductBaseUnitPriceVisible);
                                                RaisePropertyChanged(() => SalesRemainingDays);
                                                RaisePropertyChanged(() => HasSalesRemainingDays);
                        
                                                RaisePropertyChanged(() => IsAttributeOptionVisible);
                                                RaisePropertyChanged(() => VisibleAttributeOptionName);
                                    }
                        }

                        /// <summary>
                        /// The constructor's change handler watches this property. The population
                        /// step assigns it before that handler exists, so only later changes
                        /// reprice.
                        /// </summary>
                        public string SelectedVisibleAttributeOption
                        {
                                    get => _selectedVisibleAttributeOption;
                                    set
                                    {
                                                if (string.Equals(_selectedVisibleAttributeOption, value, StringComparison.Ordinal))
                                                            return;

                    
                                                _selectedVisibleAttributeOption = value;
                        
                                                RaisePropertyChanged(() => SelectedVariation);
                                                RaisePropertyChanged(() => ProductWeight);
                                                RaisePropertyChanged(() => HasProductWeight);
                                                RaisePropertyChanged(() => ProductWeightDisplay);
                                                RaisePropertyChanged(() => ProductVolume);
                                                RaisePropertyChanged(() => IsProductBaseUnitPriceVisible);
                                                RaisePropertyChanged(() => SalesRemainingDays);
                                                RaisePropertyChanged(() => HasSalesRemainingDays);
                        
                                                RaisePropertyChanged(() => SelectedVisibleAttributeOption);
                                    }
                        }

                        /// <summary>
                        /// The picker shows whenever an attribute name is known. Whether it can be
                        /// used is decided separately by IsAttributeOptionEnabled.
                        /// </summary>
                        public bool IsAttributeOptionVisible => !string.IsNullOrWhiteSpace(VisibleAttributeOptionName);
                        /// <summary>
                        /// The option picker is enabled only when there is a real choice: two or
                        /// more options, and not a mixed pricing item, whose variation is fixed to
                        /// the base.
                        /// </summary>
                        public bool IsAttributeOptionEnabled => !IsMixedPricingGroupProduct && VisibleAttributeOptions != null && VisibleAttributeOptions.Count > 1;

                        /// <summary>
                        /// Both unit-of-measure lists start empty and are replaced whole by
                        /// UpdateVisibleAttributeOption. A product with no visible attribute keeps
                        /// the empty lists.
                        /// </summary>
                        public ObservableCollection<UomConversionItem> UomConversionItems
                        {
                                    get => _uomItems;
                                    set
                                    {
                                                if (Equals(UomConversionItems, value))
                                                            return;

                    
                                                _uomItems = value;
                        
                                                RaisePropertyChanged(() => UomConversionItems);
                                    }
                        }
                        /// <summary>
                        /// The free-of-charge list is built with the free-of-charge option, so it
                        /// can differ from the paid list when the two options differ.
                        /// </summary>
                        public ObservableCollection<UomConversionItem> FocUomConversionItems
                        {
                                    get => _focUomItems;
                                    set
                                    {
                                                if (Equals(FocUomConversionItems, value))
                                                            return;
                                                _focUomItems = value;

                                                RaisePropertyChanged(() => FocUomConversionItems);
                                    }
                        }

                        /// <summary>
                        /// Quantity is watched by the catalog constructor's change handler. The
                        /// equality guard means assigning the current amount raises nothing.
                        /// </summary>
                        public decimal Quantity
                        {
                                    get => _quantity;
                                    set
                                    {
                                                if (decimal.Equals(_quantity, value))
                                                            return;
                                                _quantity = value;
                        
                                                // CanAddToCart and a fresh AddToCartCommand are
                                                // raised so the add button re-reads whether it can
                                                // run.
                                                RaisePropertyChanged(() => CanAddToCart);
                                                RaisePropertyChanged(() => AddToCartCommand);
                                                RaisePropertyChanged(() => Quantity);
                                    }
                        }

                        /// <summary>
                        /// The symbol raises DiscountText, because the discount list text embeds
                        /// it.
                        /// </summary>
                        public string CurrencySymbol
                        {
                                    get => _currencySymbol;
                                    set
                                    {
                                                if (string.Equals(_currencySymbol, value, StringComparison.Ordinal))
                                                            return;
                                                _currencySymbol = value;
                        
                                                RaisePropertyChanged(() => DiscountText);
                                                RaisePropertyChanged(() => CurrencySymbol);
                                    }
                        }

                        /// <summary>
                        /// These four checks read CatalogItemType. While it is still null, before
                        /// population, all of them are false.
                        /// </summary>
                        public bool IsCategory => CatalogItemType == TypeCategory;

                        public bool IsProduct => CatalogItemType == TypeProduct;

                        public bool IsMixedPricingGroupProduct => CatalogItemType == TypeMixedPricingGroupProduct;

                        public bool IsCompositeComponent => CatalogItemType == TypeCompositeComponent;

                        /// <summary>
                        /// This flag is stored apart from CatalogItemType.
                        /// IsMixedPricingGroupProduct and GetSelectedVariation do not consult it.
                        /// </summary>
                        public bool IsPartOfMixedSkuGroup
                        {
                                    get => _isPartOfMixedSkuGroup;
                                    set
                                    {
                                                if (_isPartOfMixedSkuGroup == value)
                                                            return;
                                                
                                                _isPartOfMixedSkuGroup = value;
                        
                                                RaisePropertyChanged(() => IsPartOfMixedSkuGroup);
                                    }
                        }

                        /// <summary>
                        /// While true, the quantity handler keeps the typed price, and the
                        /// next-tier hint is hidden. Nothing in this class sets it.
                        /// </summary>
                        public bool IsPriceEdited
                        {
                                    get => _isPriceEdited;
                                    set
                                    {
                                                if (_isPriceEdited == value)
                                                            return;
                                                    
                                                _isPriceEdited = value;

                                                RaisePropertyChanged(() => IsProductNextTierVolumePricingTextVisible);
                                                RaisePropertyChanged(() => IsPriceEdited);
                                    }
                        }

                        /// <summary>
                        /// The quantity handler reads this flag only for mixed-group items. It
                        /// skips the group update while the flag is true.
                        /// </summary>
                        public bool IsPriceChangedDisabled
                        {
                                    get => _isPriceChangedDisabled;
                                    set
                                    {
                                                if (_isPriceChangedDisabled == value)
                                                            return;

                    
                                                _isPriceChangedDisabled = value;
                        
                                                RaisePropertyChanged(() => IsPriceChangedDisabled);
                                    }
                        }

                        /// <summary>
                        /// A missing product counts as not must-sell.
                        /// </summary>
                        public bool IsMustSell => Product?.IsMustSell ?? false;

                        /// <summary>
                        /// A missing product counts as visible to all.
                        /// </summary>
                        public bool IsRepViewOnly => Product?.IsVisibleToRepOnly ?? false;

                        /// <summary>
                        /// The free-of-charge quantity counts towards CanAddToCart on its own.
                        /// ToCartItem passes it on when building a free-of-charge line.
                        /// </summary>
                        public decimal FocQuantity
                        {
                                    get => _focQuantity;
                                    set
                                    {
                                                if (decimal.Equals(_focQuantity, value))
                                                            return;

                                                _focQuantity = value;
                        
                                                RaisePropertyChanged(() => CanAddToCart);
                                                RaisePropertyChanged(() => AddToCartCommand);
                                                RaisePropertyChanged(() => FocQuantity);
                                    }
                        }

                        /// <summary>
                        /// The free-of-charge option starts at the product's default option and is
                        /// passed to MakeFreeOfCharge in ToCartItem.
                        /// </summary>
                        public string FocSelectedVisibleAttributeOption
                        {
                                    get => _focSelectedVisibleAttributeOption;
                                    set
                                    {
                                                if (string.Equals(_focSelectedVisibleAttributeOption, value, StringComparison.Ordinal))
                                                            return;
                                                _focSelectedVisibleAttributeOption = value;
                        
                                                RaisePropertyChanged(() => FocSelectedVisibleAttributeOption);
                                    }
                        }

                        /// <summary>
                        /// Visibility is decided once in the catalog constructor. Composite
                        /// components keep false.
                        /// </summary>
                        public bool IsFocVisible
                        {
                                    get => _isFocVisible;
                                    set
                                    {
                                                if (_isFocVisible == value)
                                                            return;

                                                _isFocVisible = value;
                        
                                                RaisePropertyChanged(() => HasVolumePricingOrFoc);
                                                // FocHeightRequest depends only on this flag, so it
                                                // is raised here.
                                                RaisePropertyChanged(() => FocHeightRequest);
                                                RaisePropertyChanged(() => IsFocVisible);
                                    }
                        }

                        /// <summary>
                        /// Height 0 collapses the free-of-charge row when it is not offered.
                        /// </summary>
                        public float FocHeightRequest => IsFocVisible ? 50 : 0;

                        /// <summary>
                        /// Equals compares references here. Only assigning a different list raises
                        /// DiscountText, so adding to the current list leaves the text stale until
                        /// the next raise.
                        /// </summary>
                        public IList<Discount> Discounts
                        {
                                    // The list starts null. AnnotateDiscount and
                                    // AnnotateFreeOfChargeDiscount create it on the first entry,
                                    // and ToCartItem passes it on as it is.
                                    get => _discounts;
                                    set
                                    {
                                                if (Equals(Discounts, value))
                                                {
                                                            return;
                                                }

                                                _discounts = value;
                        
                                                RaisePropertyChanged(() => DiscountText);
                                                RaisePropertyChanged(() => Discounts);
                                    }
                        }

                        /// <summary>
                        /// The branch id is set once per constructor before stock is read, and
                        /// raises only itself.
                        /// </summary>
                        public int BranchId
                        {
                                    get => _branchId;
                                    set
                                    {
                                                if (_branchId == value)
                                                            return;

                                                _branchId = value;
                        
                                                RaisePropertyChanged(() => BranchId);
                                    }
                        }

                        /// <summary>
                        /// Both tax-inclusive prices are recomputed on every read. Any change to
                        /// their inputs has to raise them, as the price, tax rate, parent price and
                        /// composite flag setters do.
                        /// </summary>
                        public decimal ProductTaxInclusiveRegularPrice => GetProductTaxInclusiveRegularPrice();
                        public decimal ProductTaxInclusiveUnitPrice => GetProductTaxInclusiveUnitPrice();

                        /// <summary>
                        /// The parent value starts at -1, which means unset. Its setter raises the
                        /// derived tax-inclusive price, because that price reads it.
                        /// </summary>
                        public decimal ParentProductTaxInclusiveRegularPrice
                        {
                                    get => _parentProductTaxInclusiveRegularPrice;
                                    set
                                    {
                                                if (decimal.Equals(_parentProductTaxInclusiveRegularPrice, value))
                                                            return;

                                                _parentProductTaxInclusiveRegularPrice = value;
                        
                                                RaisePropertyChanged(() => ProductTaxInclusiveRegularPrice);
                                                RaisePropertyChanged(() => ParentProductTaxInclusiveRegularPrice);
                                    }
                        }

                        /// <summary>
                        /// Like the regular price, this stays at -1 until set, and
                        /// GetProductTaxInclusiveUnitPrice ignores it until then.
                        /// </summary>
                        public decimal ParentProductTaxInclusiveUnitPrice
                        {
                                    get => _parentProductTaxInclusiveUnitPrice;
                                    set
                                    {
                                                if (decimal.Equals(_parentProductTaxInclusiveUnitPrice, value))
                                                            return;

                                                _parentProductTaxInclusiveUnitPrice = value;
                        
                                                RaisePropertyChanged(() => ProductTaxInclusiveUnitPrice);
                                                RaisePropertyChanged(() => ParentProductTaxInclusiveUnitPrice);
                                    }
                        }

                        /// <summary>
                        /// The flag is copied from store settings during population and raises only
                        /// itself.
                        /// </summary>
                        public bool ShouldDisplayPriceInclusiveOfTax
                        {
                                    get => _shouldDisplayPriceInclusiveOfTax;
                                    set
                                    {
                                                if (_shouldDisplayPriceInclusiveOfTax == value)
                                                            return;
                                                _shouldDisplayPriceInclusiveOfTax = value;
                        
                                                RaisePropertyChanged(() => ShouldDisplayPriceInclusiveOfTax);
                                    }
                        }

                        /// <summary>
                        /// Setting the tax class does not update TaxRate.
                        /// PopulateProductInformation sets the class and then looks up the rate
                        /// from it.
                        /// </summary>
                        public string TaxClass
                        {
                                    get => _taxClass;
                                    set
                                    {
                                                if (string.Equals(_taxClass, value, StringComparison.Ordinal))
                                                            return;

                                                _taxClass = value;
                        
                                                RaisePropertyChanged(() => TaxClass);
                                    }
                        }

                        /// <summary>
                        /// The rate raises both tax-inclusive prices, which multiply their base
                        /// price by it through TaxUtil.
                        /// </summary>
                        public decimal TaxRate
                        {
                                    get => _taxRate;
                                    set
                                    {
                                                if (decimal.Equals(_taxRate, value))
                                                            return;

                                                _taxRate = value;
                        
                                                RaisePropertyChanged(() => ProductTaxInclusiveRegularPrice);
                                                RaisePropertyChanged(() => ProductTaxInclusiveUnitPrice);
                                                RaisePropertyChanged(() => TaxRate);
                                    }
                        }

                        /// <summary>
                        /// Status raises only itself. Nothing in this class reads it.
                        /// </summary>
                        public LineItemStatus Status
                        {
                                    get => _status;
                                    set
                                    {
                                                if (_status == value)
                                                            return;

                                                _status = value;
                        
                                                RaisePropertyChanged(() => Status);
                                    }
                        }

                        /// <summary>
                        /// The barcode is stored in normalised form by UpdateProductBarcode and
                        /// raises HasBarcode with it.
                        /// </summary>
                        public string Barcode
                        {
                                    get => _barcode;
                                    set
                                    {
                                                if (string.Equals(_barcode, value, StringComparison.Ordinal))
                                                            return;
                                                _barcode = value;
                        
                                                RaisePropertyChanged(() => HasBarcode);
                                                RaisePropertyChanged(() => Barcode);
                                    }
                        }

                        /// <summary>
                        /// A whitespace-only barcode counts as none.
                        /// </summary>
                        public bool HasBarcode => !string.IsNullOrWhiteSpace(Barcode);

                        /// <summary>
                        /// Wholesale products hide both the price editor and stock, so both flags
                        /// are raised here.
                        /// </summary>
                        public bool IsWholesaleProduct
                        {
                                    get => _isWholesaleProduct;
                                    set
                                    {
                                                if (_isWholesaleProduct == value)
                                                            return;

                    
                                                _isWholesaleProduct = value;
                        
                                                RaisePropertyChanged(() => IsEditUnitPriceVisible);
                                                RaisePropertyChanged(() => IsStockQuantityVisible);
                                                RaisePropertyChanged(() => IsWholesaleProduct);
                                    }
                        }

                        /// <summary>
                        /// The stock-operation flag is read through the parent on each access. The
                        /// Parent setter raises it, and items without a parent report false.
                        /// </summary>
                        public bool IsStockOperation => Parent?.IsStockOperation ?? false;

                        /// <summary>
                        /// This approval flag and the purchase-limit one below raise only
                        /// themselves. This class never sets them.
                        /// </summary>
                        public bool IsPriceApprovalNeeded
                        {
                                    get => _isPriceApprovalNeeded;
                                    set
                                    {
                                                if (_isPriceApprovalNeeded == value)
                                                            return;
                                                    
                                                _isPriceApprovalNeeded = value;
                                    
                                                RaisePropertyChanged(() => IsPriceApprovalNeeded);
                                    }
                        }

                        public bool IsPurchaseLimitApprovalNeeded
                        {
                                    get => _isPurchaseLimitApprovalNeeded;
                                    set
                                    {
                                                if (_isPurchaseLimitApprovalNeeded == value)
                                                            return;
                                                    
                                                _isPurchaseLimitApprovalNeeded = value;
                                    
                                                RaisePropertyChanged(() => IsPurchaseLimitApprovalNeeded);
                                    }
                        }

                        /// <summary>
                        /// Only the composite constructor sets this flag. It switches both
                        /// tax-inclusive prices to the parent's value once that is set.
                        /// </summary>
                        public bool IsFromSelectCompositeComponentsViewModel
                        {
                                    get => _isFromSelectCompositeComponentsViewModel;
                                    set
                                    {
                                                if (_isFromSelectCompositeComponentsViewModel == value)
                                                            return;
                                                    
                                                _isFromSelectCompositeComponentsViewModel = value;
                                    
                                                RaisePropertyChanged(() => ProductTaxInclusiveRegularPrice);
                                                RaisePropertyChanged(() => ProductTaxInclusiveUnitPrice);
                                                RaisePropertyChanged(() => IsFromSelectCompositeComponentsViewModel);
                                    }
                        }
                        /// <summary>
                        /// The licence status applies only when the product matches a licensed
                        /// group, the cart's document type appears in one of the licence-tracked
                        /// statuses, and product licensing is enabled.
                        /// </summary>
                        public bool IsProductLicenseStatusVisible =>
                                    IsProductGroupMatch && Enums.DocumentType.ProductLicenseDocumentStatuses.Any(i =>
                                                                                                                         i.Contains(_cartIntegrity.GetCartDocumentType(
                                                                                                                                    CartName))) && _settings.CloudSettings.Product.EnableProductLicense;
                        /// <summary>
                        /// The expiry date is shown only when a date exists and the licence status
                        /// itself is visible.
                        /// </summary>
                        public bool IsProductLicenseExpiryDateVisible =>
                                    ProductLicenseExpiryDate.HasValue && IsProductLicenseStatusVisible;
                        /// <summary>
                        /// Equals on DateTime? compares values, so the same date, or null over
                        /// null, raises nothing.
                        /// </summary>
                        public DateTime? ProductLicenseExpiryDate
                        {
                                    get => _productLicenseExpiryDate;
                                    set
                                    {
                                                if (Equals(ProductLicenseExpiryDate, value))
                                                            return;

                                                _productLicenseExpiryDate = value;
                        
                                                RaisePropertyChanged(() => IsProductLicenseExpiryDateVisible);
                        
                                                // Expiry, status text and date text all read this
                                                // date, so they are raised with it.
                                                RaisePropertyChanged(() => IsProductLicenseExpired);
                                                RaisePropertyChanged(() => ProductLicenseStatusString);
                                                RaisePropertyChanged(() => ProductLicenseExpiryDateString);
                                                RaisePropertyChanged(() => ProductLicenseExpiryDate);
                                    }
                        }

                        /// <summary>
                        /// The licence record is written back by GetProductLicenseExpiryDate and
                        /// raises only itself.
                        /// </summary>
                        public ProductLicenseModel SelectedProductLicense
                        {
                                    get => _selectedProductLicense;
                                    set
                                    {
                                                if (Equals(_selectedProductLicense, value))
                                                            return;

                                                _selectedProductLicense = value;
                        
                                                RaisePropertyChanged(() => SelectedProductLicense);
                                    }
                        }

                        /// <summary>
                        /// A missing expiry date counts as expired. A licence is still valid on its
                        /// expiry day and expires only once the local date has passed it.
                        /// </summary>
                        public bool IsProductLicenseExpired =>
                                    !ProductLicenseExpiryDate.HasValue || ProductLicenseExpiryDate.Value.Date < DateTime.Now.Date;

                        /// <summary>
                        /// The date is written day first, then month, then four-digit year, each
                        /// day and month padded to two digits, inside the localised valid-till
                        /// format. A missing date gives an empty string.
                        /// </summary>
                        public string ProductLicenseExpiryDateString =>
                                    !ProductLicenseExpiryDate.HasValue
                                                    ? string.Empty
                                                    : string.Format(AppResource.ValidTillToDate, ProductLicenseExpiryDate.Value.ToString("dd/MM/yyyy"));

                        /// <summary>
                        /// "No licence" covers both an unmatched product group and a matched group
                        /// with no expiry date. Only a dated licence is reported as active or
                        /// expired.
                        /// </summary>
                        public string ProductLicenseStatusString =>
                                    !IsProductGroupMatch || !ProductLicenseExpiryDate.HasValue
                                                    ? AppResource.NoLicense
                                                    : (!IsProductLicenseExpired ? AppResource.ActiveLicense : AppResource.ExpiredLicense);

                        /// <summary>
                        /// The group match decides status visibility and the status text, so both
                        /// are raised here.
                        /// </summary>
                        public bool IsProductGroupMatch
                        {
                                    get => _isProductGroupMatch;
                                    set
                                    {
                                                if (_isProductGroupMatch == value)
                                                            return;

                                                _isProductGroupMatch = value;
                        
                                                RaisePropertyChanged(() => IsProductLicenseStatusVisible);
                                                RaisePropertyChanged(() => IsProductLicenseExpiryDateVisible);
                        
                                                RaisePropertyChanged(() => ProductLicenseStatusString);
                                                RaisePropertyChanged(() => IsProductGroupMatch);
                                    }
                        }

                        /// <summary>
                        /// The matched licence type is written back by GetProductLicenseExpiryDate,
                        /// and its current value is passed back into the next lookup.
                        /// </summary>
                        public ProductLicenseTypeModel SelectedProductGroupMatchModel
                        {
                                    get => _selectedProductGroupMatchModel;
                                    set
                                    {
                                                if (Equals(_selectedProductGroupMatchModel, value))
                                                            return;

                                                _selectedProductGroupMatchModel = value;
                        
                                                RaisePropertyChanged(() => SelectedProductGroupMatchModel);
                                    }
                        }

                        /// <summary>
                        /// The list starts empty. The catalog constructor appends the parent's
                        /// licences, and the licence lookup reads it.
                        /// </summary>
                        public IList<ProductLicenseTypeModel> AvailableProductLicenses
                        {
                                    get => _availableProductLicenses;
                                    set
                                    {
                                                if (Equals(AvailableProductLicenses, value))
                                                            return;

                                                _availableProductLicenses = value;
                        
                                                RaisePropertyChanged(() => AvailableProductLicenses);
                                    }
                        }

                        /// <summary>
                        /// The current licence state is passed to the integrity service, and all
                        /// four results are written back. Callers must set AvailableProductLicenses
                        /// before calling.
                        /// </summary>
                        private void GetProductLicenseExpiryDate(WpUser selectedUser, WpProduct selectedProduct)
                        {
                                    // The current match state, date, licence and type are passed
                                    // in, so the service can start from the values already held.
                                    var productLicenseVariableModel = _productIntegrity.GetProductLicenseExpiryDate(selectedUser, selectedProduct,
                                                                                                                     AvailableProductLicenses, IsProductGroupMatch,
                                                                                                                     ProductLicenseExpiryDate, SelectedProductLicense,
                                                                                                                     SelectedProductGroupMatchModel);

                                    // The group match is written first. The expiry date setter
                                    // then raises visibility values that also read the match.
                                    IsProductGroupMatch = productLicenseVariableModel.IsProductGroupMatch;
                                    ProductLicenseExpiryDate = productLicenseVariableModel.ProductLicenseExpiryDate;
                                    SelectedProductLicense = productLicenseVariableModel.SelectedProductLicense;
                                    SelectedProductGroupMatchModel = productLicenseVariableModel.SelectedProductGroupMatchModel;
                        }

                        /// <summary>
                        /// The model is set only from the catalog constructor's optional argument
                        /// and is read when building the V2 tier lookup.
                        /// </summary>
                        public TradeAgreementValidationModel TradeAgreementValidationModel
                        {
                                    get => _tradeAgreementValidationModel;
                                    set
                                    {
                                                if (Equals(_tradeAgreementValidationModel, value))
                                                            return;

                                                _tradeAgreementValidationModel = value;
                        
                                                RaisePropertyChanged(() => TradeAgreementValidationModel);
                                    }
                        }
                        /// <summary>
                        /// Bundles go through the bundle path with the current discounts and no
                        /// attribute or points. Other products carry the visible attribute, the
                        /// selected option and, in redeem mode only, the points to redeem.
                        /// </summary>
                        public CartLineItem ToCartItem(bool isFocItem = false)
                        {
                                    // Product is read without a null check, so only product items
                                    // can be converted. The bundle path passes the discount list
                                    // but no attribute, option or redeem points.
                                    var cartLineItem = Product.IsBundle
                                                               ? _productManager.ToBundleCartItem(_productIntegrity, _tax, this, _selectedUser, false, Discounts)
                                                                     : _productManager.ToCartItem(_tax, this, _selectedUser,
                                                                                                  new WpProductAttribute()
                                                                                                  {
                                                                                                              Name = VisibleAttributeOptionName,
                                                                                                              Options = VisibleAttributeOptions
                                                                                                  }, SelectedVisibleAttributeOption,
                                                                                                  Discounts, redeemPoints: IsRedeemMode ? RedeemPoints : decimal.Zero, salesReturnMode: Mode.DefaultView);

                                    // For a free-of-charge line, the built item is converted using
                                    // the free-of-charge quantity and the option chosen for it,
                                    // not the paid quantity and option.
                                    if (isFocItem)
                                    {
                                                // The free-of-charge conversion changes the item
                                                // that was just built. The paid quantity stored on
                                                // this view model is not altered.
                                                _cartIntegrity.MakeFreeOfCharge(cartLineItem, FocQuantity, FocSelectedVisibleAttributeOption);
                                    }

                                    // In redeem mode the unit price is zeroed after the cart item
                                    // is built. The item already built keeps the earlier price,
                                    // while this view model shows 0 from then on.
                                    if (IsRedeemMode)
                                    {
                                                // Zeroing the price raises the discount and
                                                // tax-inclusive values, but reward points are not
                                                // recalculated here.
                                                ProductUnitPrice = 0;
                                    }
                                    // The caller receives the line built before any price was
                                    // zeroed.
                                    return cartLineItem;
                        }

                        /// <summary>
                        /// Barcode and image come first because they depend only on the variation.
                        /// Points are calculated after the price, because the reward points use
                        /// ProductUnitPrice.
                        /// </summary>
                        private void UpdateItemInformation()
                        {
                                    UpdateProductBarcode();
                                    UpdateProductImage();

                                    // Mixed-group items skip both per-item pricing and the tier
                                    // table, because the group prices them together.
                                    if (!IsMixedPricingGroupProduct)
                                    {
                                                _lineItemPriceExecutor.UpdateProductPrice(this);

                                                UpdateNextTierVolumePricingText();
                                    }

                                    CalculateRedeemPoints();
                                    CalculateRewardPoints();
                                    // Stock comes last and depends only on the variation and
                                    // branch, not on price.
                                    UpdateProductStockQuantity();
                        }

                        /// <summary>
                        /// Stock is read per variation for variable and composite-child products,
                        /// and per product otherwise. Each successful refresh replaces the
                        /// quantity, the model and the item view model together.
                        /// </summary>
                        private void UpdateProductStockQuantity()
                        {
                                    // Without a selected customer there is no stock to show. Only
                                    // the item view model is cleared; the quantity and model keep
                                    // their previous values.
                                    if (_selectedUser == null)
                                    {
                                                ProductStockQuantityItemViewModel = null;
                                                return;
                                    } else if(Product.IsVariable || Product.IsCompositeChild)
                                    {
                                                // No variation matches the selected option, so there
                                                // is no stock to show for it.
                                                if (SelectedVariation == null)
                                                {
                                                            ProductStockQuantityItemViewModel = null;
                                                            return;
                                                }
                                                // Variable and composite-child products are counted
                                                // per variation at this branch. Backorder permission
                                                // comes from the variation, and stock is always
                                                // treated as managed.
                                                ProductStockQuantityModel = _productIntegrity.GetSellableAndPhysicalStockQuantityBasedOnBranchId(
                                                            SelectedVariation, BranchId, this._settings.CloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering);
                                                                        ProductStockQuantity = ProductStockQuantityModel.StockQuantity;
                                                                        // The item view model is rebuilt from the new model
                                                                        // on every refresh, so it always matches the
                                                                        // quantity just stored.
                                                                        ProductStockQuantityItemViewModel = new StockQuantityItemViewModel(
                                                            ProductStockQuantityModel, SelectedVariation.BackordersAllowed, 
                                                            true,
                                                            false, false, _sessionService,_settings);
                                    }
                                    else
                                    {
                                                // Products that do not manage stock get an all-zero
                                                // stock model rather than a lookup.
                                                ProductStockQuantityModel = Product.ManageStock
                                                            ? _productIntegrity.GetSellableAndPhysicalStockQuantityBasedOnBranchId(Product, BranchId, this._settings.CloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering)
                                                            : new StockQuantityModel(0, 0, 0);
                                                // The stock quantity is copied from whichever model
                                                // was chosen, so it is 0 for products that do not
                                                // manage stock.
                                                ProductStockQuantity = ProductStockQuantityModel.StockQuantity;

                                                                        // For simple products, the product's own backorder,
                                                                        // managed and in-stock flags drive the display.
                                                                        ProductStockQuantityItemViewModel 
                                                                                    = new StockQuantityItemViewModel(ProductStockQuantityModel, Product.BackordersAllowed, Product.ManageStock, Product.InStock, false, _sessionService, _settings);
                        }
                        }

                        /// <summary>
                        /// The image always prefers the selected variation's thumbnail.
                        /// </summary>
                        private void UpdateProductImage()
                        {
                                    // The variation's thumbnail is preferred, with the product's
                                    // image as the fallback. This dereferences SelectedVariation,
                                    // so it runs only when a variation is selected.
                                    var variationImageUrl = SelectedVariation.GetSmallThumbnailImageUrl();

                                    ImageUrl = !string.IsNullOrEmpty(variationImageUrl) ? variationImageUrl : Product.GetSmallThumbnailImageUrl();
                        }

                        /// <summary>
                        /// The table holds up to three upcoming tiers for the current variation and
                        /// quantity. It uses the trade-agreement rules when those are enabled, and
                        /// the product's table rates otherwise.
                        /// </summary>
                        private void UpdateNextTierVolumePricingText()
                        {
                                    var volumePricingItemViewModels = new List<VolumePricingItemViewModel>();
                                    // The tier rows use the product's own tax class.
                                    var taxClass = Product.TaxClass;
                                    var tradeAgreementDependentVariableModel =  GetTradeAgreementDependentVariableModel();
                                    
                                    // V2 passes the whole trade agreement model, with variation,
                                    // quantity, incoterms and customer. The older lookup takes the
                                    // product, variation id and quantity. Both ask for at most
                                    // MaxVolumePricingInformationToShowCount tiers.
                                    var nextVolumePricings = IsTradeAgreementV2Enabled 
                                                ? _productIntegrity.GetNextVolumePricingsForVariationV2(tradeAgreementDependentVariableModel, MaxVolumePricingInformationToShowCount,true):
                                    _productIntegrity.GetNextVolumePricingsForVariation(Product, SelectedVariation.Id, Quantity, MaxVolumePricingInformationToShowCount, true);

                                    // Each tier becomes one row, in the order the service returns
                                    // them.
                                    foreach (var tableRatePricingItem in nextVolumePricings)
                                    {
                                                var volumePricingItemViewModel = ToVolumePricingItemViewModel(tableRatePricingItem, taxClass);

                                                volumePricingItemViewModels.Add(volumePricingItemViewModel);
                                    }

                                    // Assigning a new collection raises the table visibility. An
                                    // empty result therefore hides the table.
                                    VolumePricingItems = volumePricingItemViewModels.ToObservableCollection();
                                    // The hint text always comes from the variation and quantity
                                    // lookup, whichever tier source filled the table.
                                    ProductNextTierVolumePricingText = _productIntegrity.GetNextTierVolumePricingText(Product, SelectedVariation.Id, Quantity);
                        }

                        /// <summary>
                        /// The minimum condition is formatted according to its mode. Quantity stays
                        /// bare, volume gets the cubed dimension unit, weight gets the weight unit,
                        /// and subtotal uses currency formatting. Any other mode leaves it empty.
                        /// </summary>
                        private VolumePricingItemViewModel ToVolumePricingItemViewModel(WpProductTableRatePricingItem tableRatePricingItem, string taxClass)
                        {
                                    // A condition mode that matches no case below leaves the value
                                    // empty, so the row shows no minimum condition.
                                    var minimumConditionValue = string.Empty;

                                    // The modes are matched by exact, case-sensitive string
                                    // comparison.
                                    switch (tableRatePricingItem.ConditionMode)
                                    {
                                                case "quantity":
                                                            minimumConditionValue = $"{tableRatePricingItem.MinimumConditionValue}";
                                                            break;
                                                case "volume":
                                                            // For example, a minimum of 2 with a dimension unit
                                                            // of "m" gives "2m³".
                                                            minimumConditionValue = $"{tableRatePricingItem.MinimumConditionValue}{_settings.SiteMeta.Store.Meta.DimensionUnit}³";
                                                            break;
                                                case "weight":
                                                            minimumConditionValue = $"{tableRatePricingItem.MinimumConditionValue}{_settings.SiteMeta.Store.Meta.WeightUnit}";
                                                            break;
                                                case "subtotal":
                                                            // A null result from the currency helper becomes an
                                                            // empty string.
                                                            minimumConditionValue = CurrencyUtil.GetValueWithCurrency(tableRatePricingItem.MinimumConditionValue, _settings.CurrencySymbol) ?? "";
                                                            break;
                                    }

                                    // The reference price used for comparison is the variation's
                                    // price before discount when present, otherwise its regular
                                    // price, with 0 if both are missing.
                                    return new VolumePricingItemViewModel(_settings.CurrencySymbol, tableRatePricingItem.MinimumQuantity,
                                                                          tableRatePricingItem.ConditionMode, tableRatePricingItem.PriceType,
                                                                          taxClass, tableRatePricingItem.EffectiveUnitPrice,
                                                                          minimumConditionValue,
                                                                          SelectedVariation.RegularPriceBeforeDiscount ?? SelectedVariation.RegularPrice
                                                                                                                                           .GetValueOrDefault());
                        }

            /// <summary>
            /// The free-of-charge option starts at the same default as the paid option, and each
            /// gets its own unit-of-measure list. A product with no visible attribute keeps the
            /// previous values.
            /// </summary>
            private void UpdateVisibleAttributeOption(WpProduct product)
            {
                // IsCompositeComponent is passed so the service can choose the attribute
                // differently for components. That is why CatalogItemType must be set before this
                // runs.
                var visibleAttribute =
                    _productIntegrity.GetFirstVisibleProductAttribute(product, IsCompositeComponent);

                if (visibleAttribute != null)
                {
                    VisibleAttributeOptionName = visibleAttribute.Name;
                    VisibleAttributeOptions = visibleAttribute.Options;
                    // Setting the option after the name and list means the variation lookup
                    // already has the attribute name when the option is raised.
                    SelectedVisibleAttributeOption =
                        _productIntegrity.GetDefaultAttributeOption(product, visibleAttribute);

                    // The free-of-charge option gets its own lookup of the same default, so both
                    // options start equal.
                    FocSelectedVisibleAttributeOption =
                        _productIntegrity.GetDefaultAttributeOption(product, visibleAttribute);

                    // The unit-of-measure list is built from the current option. Changing the
                    // option later does not rebuild this list.
                    UomConversionItems = _productIntegrity.GetUomConversionItemsOfProduct(Product,
                                                                                           visibleAttribute.Options,
                                                                                           VisibleAttributeOptionName,
                                                                                           SelectedVisibleAttributeOption)
                                                          .ToObservableCollection();

                    FocUomConversionItems = _productIntegrity.GetUomConversionItemsOfProduct(Product,
                                                                                              visibleAttribute.Options,
                                                                                              VisibleAttributeOptionName,
                                                                                              FocSelectedVisibleAttributeOption)
                                                             .ToObservableCollection();
                }
            }

                        /// <summary>
                        /// The category path sets only display values. Prices, stock and the
                        /// variation stay at their defaults.
                        /// </summary>
                        private void PopulateCategoryInformation(WpCategory category)
                        {
                                    // The type is set first, so the change notifications for
                                    // type-dependent properties reflect a category.
                                    CatalogItemType = TypeCategory;
                                    Category = category;

                                    // The display name and image are copied once. Changes to the
                                    // category object later are not reflected.
                                    CategoryDisplayName = category.CategoryDisplayName;
                                    ImageUrl = category.GetSmallThumbnailImageUrl();
                        }
                        /// <summary>
                        /// Population sets identity, tax, quantity and attribute values in order.
                        /// Nothing here prices the item. Pricing happens afterwards, in the
                        /// composite constructor or the change handlers.
                        /// </summary>
                        private void PopulateProductInformation(WpProduct product, string catalogItemType)
                        {
                                    // The type and product are assigned first, because the tax,
                                    // attribute and variation steps below read
                                    // IsCompositeComponent and Product.
                                    CatalogItemType = catalogItemType;
                                    Product = product;

                                    // For a component, this name gets option values appended
                                    // further down.
                                    ProductDisplayName = product.ProductDisplayName;
                                    ImageUrl = product.GetSmallThumbnailImageUrl();
                                    ProductSku = product.Sku;
                                    // The inclusive-of-tax display flag comes from store settings
                                    // and is the same for every item.
                                    ShouldDisplayPriceInclusiveOfTax = _settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax;
                                    // Tax-exempt customers get an empty tax class, and TaxRate is
                                    // then whatever the tax service returns for it.
                                    TaxClass =  _selectedUser?.IsTaxExempted == true ? string.Empty : product.TaxClass;
                                    // The tax rate is looked up from the class just set, so a
                                    // tax-exempt customer gets the rate for an empty class.
                                    TaxRate = _tax.GetTaxRate(TaxClass);
                                    // The wholesale flag is copied here, and its setter re-raises
                                    // editor and stock visibility.
                                    IsWholesaleProduct = product.IsWholesale;

                                    // Normal catalog items default to a quantity of 1. Composite
                                    // components keep the caller's quantity, and mixed-group items
                                    // keep theirs, since their quantity is managed by the group.
                                    if (!IsCompositeComponent && !IsMixedPricingGroupProduct && !(Parent is MixedSkuCatalogViewModel))
                                    {
                                                // For example, a product opened in a normal catalog
                                                // starts at 1, so CanAddToCart is true at once.
                                                Quantity = decimal.One;
                                    }

                                    // The attribute values are set after the type and product,
                                    // because the variation lookup their setters raise reads both.
                                    UpdateVisibleAttributeOption(product);

                                    // The component name gets the non-blank option values of its
                                    // allowed variation appended. For example, "Shirt" with
                                    // options Red and L becomes "Shirt - Red, L".
                                    if (IsCompositeComponent && product.AllowedVariation != null)
                                    {
                                                // A variation with no attribute list gives a null
                                                // result, which the empty check below treats like an
                                                // empty list.
                                                var attributeOptions = product.AllowedVariation.Attributes?
                                                                              .Select(attribute => attribute?.Option)
                                                                              .Where(attributeOption => !string.IsNullOrWhiteSpace(attributeOption))
                                                                              .ToList();

                                                if (!attributeOptions.IsNullOrEmpty())
                                                {
                                                            // Options are joined with a comma and a space after
                                                            // a dash.
                                                            ProductDisplayName += " - " + attributeOptions.SafeJoin(", ");
                                                }
                                    }
                        }

                        /// <summary>
                        /// With no selected variation, null is normalised, so the barcode follows
                        /// whatever BarcodeUtil returns for null.
                        /// </summary>
                        private void UpdateProductBarcode()
                                    => Barcode = BarcodeUtil.Normalize(SelectedVariation?.Barcode);

                        /// <summary>
                        /// Redeem points come from the reward service using the product, the
                        /// selected variation, the point configuration and whether this is a
                        /// submission cart.
                        /// </summary>
                        private void CalculateRedeemPoints()
                        {
                                    // This is evaluated before the mode check, so it runs even
                                    // when points are not recalculated. Outside redeem mode
                                    // RedeemPoints keeps its last value.
                                    var isSubmissionCart = UiUtils.IsSubmissionCart(this);

                                    if (IsRedeemMode)
                                    {
                                                RedeemPoints = IsRedeemMode
                                                            ? _rewardService.GetEarnedOrRedeemPoints(Product, SelectedVariation, PointConfiguration, isSubmissionCart)
                                                                      : decimal.Zero;
                                    }
                        }

                        /// <summary>
                        /// An explicit variation overrides SelectedVariation. The composite
                        /// constructor uses it for the component's allowed variation.
                        /// </summary>
                        private void CalculateRewardPoints(WpVariation selectedVariation = null)
                        {
                                    // Reward points are left unchanged when rewards are not
                                    // available, for example when prices are hidden or the product
                                    // is a composite.
                                    if (IsRewardAvailable)
                                    {
                                                RewardPoints = selectedVariation != null
                                                            ? _rewardService.GetRewardPoints(selectedVariation, ProductUnitPrice) :
                                                            _rewardService.GetRewardPoints(SelectedVariation, ProductUnitPrice);
                                    }
                        }

            /// <summary>
            /// The visibility check is repeated because the command can be invoked even when the
            /// button is hidden. Reward points are recalculated after the editor closes, because
            /// the unit price may have changed.
            /// </summary>
            private async Task EditPriceRequestAsync(CatalogItemViewModel item)
            {
                // Visibility is read once, so the check and the return use the same value.
                var isVisible = IsEditUnitPriceVisible;

                if (!isVisible)
                    return;

                // The cart service and cart name are copied to locals before the guarded
                // navigation runs.
                var cartService = _cartService;
                var cartName    = CartName;

                // Opening the price editor is guarded so that repeated taps cannot open it twice.
                await EnsureSingleNavigationAsync(async () =>
                {     
                    // The document type is looked up for this item's cart and passed to the
                    // executor with the item.
                    await _lineItemPriceExecutor.EditPriceRequestAsync(item, cartName,
                                                                       cartService.GetCartDocumentType(cartName));
                });

                // Reward points use ProductUnitPrice, so they are recalculated once the editor has
                // returned.
                CalculateRewardPoints();
            }

                        /// <summary>
                        /// The icon is chosen by a shared helper that receives this item.
                        /// </summary>
                        public string AddToCartIcon => BaseCatalogProductItemViewModel.GetAddToCartIcon(this);
                        /// <summary>
                        /// The cart name is fixed at construction by the private constructor.
                        /// </summary>
                        public string CartName { get; }
                        public WpPointConfiguration PointConfiguration { get; }
                        /// <summary>
                        /// A catalog item never reports edit mode.
                        /// </summary>
                        public bool IsEditMode { get { return false; } }

                        /// <summary>
                        /// The variation is resolved fresh on every read and is never cached. Mixed
                        /// pricing group products always use the product's base variation, whatever
                        /// attribute option is selected. Composite components use the variation
                        /// fixed by the composite when there is one. Everything else looks up the
                        /// variation that matches the visible attribute name and the selected
                        /// option.
                        /// </summary>
                        private WpVariation GetSelectedVariation()
                        {
                                    // Mixed-group items are checked first, so a mixed-group
                                    // component would also use the base variation.
                                    if (IsMixedPricingGroupProduct)
                                    {
                                                return _productIntegrity.GetBaseVariation(Product);
                                    }
                                    // A component without an allowed variation falls through to
                                    // the normal option lookup.
                                    if (IsCompositeComponent && Product.AllowedVariation != null)
                                    {
                                                return Product.AllowedVariation;
                                    }

                                    // The lookup uses the attribute name and selected option as
                                    // they currently stand, so it can return null when nothing
                                    // matches.
                                    return _productIntegrity.GetSelectedVariation(Product, VisibleAttributeOptionName,
                                                                                 SelectedVisibleAttributeOption);
                        }
                        /// <summary>
                        /// This gates the V2 trade-agreement tier lookup. A missing settings chain
                        /// means V2 is off.
                        /// </summary>
                        public bool IsTradeAgreementV2Enabled => _settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled == true;

                        /// <summary>
                        /// A new model is built on each call from the current product, variation,
                        /// quantity and customer.
                        /// </summary>
                        private TradeAgreementDependentVariableModel GetTradeAgreementDependentVariableModel()
                        {
                                    return new TradeAgreementDependentVariableModel()
                                    {
                                                Product = Product,
                                                Variation = SelectedVariation,
                                                Quantity = Quantity,
                                                SelectedDocumentIncoterm = TradeAgreementValidationModel?.SelectedIncoterm,
                                                SelectedLineItemIncoterm =  TradeAgreementValidationModel?.SelectedIncotermFromLineItem,
                                                User = _selectedUser
                                    };
                        }

                        /// <summary>
                        /// Composite products, and components created from
                        /// SelectCompositeComponentsViewModel, show the parent's tax-inclusive
                        /// price once it has been set (any value other than -1). Every other item,
                        /// and any item whose parent price is still -1, computes the price from its
                        /// own regular price and TaxRate.
                        /// </summary>
                        private decimal GetProductTaxInclusiveRegularPrice()
                        {
                                    // Product is read without a null check, so this must not run
                                    // for category items.
                                    if (Product.IsComposite || IsFromSelectCompositeComponentsViewModel)
                                    {
                                                // -1 marks the parent price as unset. A parent price
                                                // of 0 is still used.
                                                if (ParentProductTaxInclusiveRegularPrice != -1)
                                                {
                                                            return ParentProductTaxInclusiveRegularPrice;
                                                }
                                    }

                                    // Everything else, including composites whose parent price is
                                    // unset, derives the price from the regular price and TaxRate.
                                    return TaxUtil.GetTaxInclusivePrice(ProductRegularPrice, TaxRate);
                        }

                        /// <summary>
                        /// This follows the same rule as the regular price. The parent's
                        /// tax-inclusive unit price wins only for composites or composite
                        /// components, and only when it is not -1.
                        /// </summary>
                        private decimal GetProductTaxInclusiveUnitPrice()
                        {
                                    // The unit price follows the same composite and sentinel rule
                                    // as the regular price.
                                    if (Product.IsComposite || IsFromSelectCompositeComponentsViewModel)
                                    {
                                                if (ParentProductTaxInclusiveUnitPrice != -1)
                                                {
                                                            return ParentProductTaxInclusiveUnitPrice;
                                                }
                                    }

                                    // The fallback applies TaxRate to ProductUnitPrice.
                                    return TaxUtil.GetTaxInclusivePrice(ProductUnitPrice, TaxRate);
                        }

                        /// <summary>
                        /// The approval type and status below raise only themselves. This class
                        /// never sets them.
                        /// </summary>
                        public PriceApprovalType PriceApprovalType
                        {
                                    get => _priceApprovalType;
                                    set
                                    {
                                                if (_priceApprovalType == value)
                                                            return;

                                                _priceApprovalType = value;

                                                RaisePropertyChanged(() => PriceApprovalType);
                                    }
                        }

                        public PriceApprovalStatusModel PriceApprovalStatus
                        {
                                    get => _priceApprovalStatus;
                                    set
                                    {
                                                if (Equals(_priceApprovalStatus, value))
                                                            return;

                                                _priceApprovalStatus = value;

                                                RaisePropertyChanged(() => PriceApprovalStatus);
                                    }
                        }

                        /// <summary>
                        /// The batch number, remark and serial number are plain stored text. Each
                        /// raises only itself and is compared ordinally.
                        /// </summary>
                        public string BatchNumber
                        {
                                    get => _batchNumber;
                                    set
                                    {
                                                if (string.Equals(_batchNumber, value, StringComparison.Ordinal))
                                                            return;

                                                _batchNumber = value;

                                                RaisePropertyChanged(() => BatchNumber);
                                    }
                        }

                        public string Remark
                        {
                                    get => _remark;
                                    set
                                    {
                                                if (string.Equals(_remark, value, StringComparison.Ordinal))
                                                            return;

                                                _remark = value;

                                                RaisePropertyChanged(() => Remark);
                                    }
                        }

                        public string SerialNumber
                        {
                                    get => _serialNumber;
                                    set
                                    {
                                                if (string.Equals(_serialNumber, value, StringComparison.Ordinal))
                                                            return;

                                                _serialNumber = value;

                                                RaisePropertyChanged(() => SerialNumber);
                                    }
                        }

                        /// <summary>
                        /// The service fields are assigned only in the constructors.
                        /// _sessionService and _cartService are set only by the catalog
                        /// constructor.
                        /// </summary>
                        private readonly ISettingsService _settings;
                        private readonly IProductIntegrityService _productIntegrity;
                        private readonly ILineItemPriceExecutor _lineItemPriceExecutor;
                        private readonly ICartIntegrityService _cartIntegrity;
                        private readonly ITaxService _tax;
                        private readonly IRewardService _rewardService;
                        private readonly IProductManagerService _productManager;
                        private readonly IPriceService _priceService;
                        private readonly ISessionService _sessionService;
                        private readonly ICartService _cartService;
                        /// <summary>
                        /// The customer is fixed at construction. Stock, tax class, licences, cart
                        /// items and trade agreement lookups all read it.
                        /// </summary>
                        private readonly WpUser _selectedUser;

                        /// <summary>
                        /// These three stock fields are refreshed together by
                        /// UpdateProductStockQuantity.
                        /// </summary>
                        private decimal _stockQuantity;
                        private StockQuantityModel _stockQuantityModel;
                        private StockQuantityItemViewModel _stockQuantityItemViewModel;

                        /// <summary>
                        /// The parent stays null for composite components.
                        /// </summary>
                        private BaseCatalogViewModel _parent;

                        /// <summary>
                        /// These composite fields are written only by the composite constructor.
                        /// </summary>
                        private SelectCompositeComponentsViewModel _compositeViewModelParent;
                        private bool _compositeComponentDiscountOnRegularPrice;
                        private decimal? _compositeComponentFixedPrice;
                        private decimal? _compositeComponentDiscountAmount;
                        private bool _isCompositeComponentFixedPriceProvided;

                        private bool _isGalleryView;

                        /// <summary>
                        /// The item type is null until a populate method sets it.
                        /// </summary>
                        private string _catalogItemType;

                        private WpCategory _category;
                        private string _categoryDisplayName;
                        private WpProduct _product;

                        private string _imageUrl;
                        private string _name;
                        private string _sku;
                        private string _taxClass;

                        /// <summary>
                        /// The prices start at 0 until the executor or a setter assigns them.
                        /// </summary>
                        private decimal _productRegularPrice;
                        private decimal _productUnitPrice;
                        private decimal _productBaseUnitPrice;
                        private decimal _rewardPoints;
                        private decimal _redeemPoints;
                        private bool _isRedeemMode;
                        private decimal? _compositeDiscountPercentage;
                        private string _productNextVolumeTier;
                        /// <summary>
                        /// Price-history visibility is fixed in the catalog constructor and is
                        /// already combined with CanViewPrice.
                        /// </summary>
                        private readonly bool _canViewPriceHistory;

                        private IList<string> _visibleAttributeOptions;
                        private string _visibleAttributeName;
                        private string _selectedVisibleAttributeOption;
                        /// <summary>
                        /// Both unit-of-measure lists start empty, so bindings never see null
                        /// before population.
                        /// </summary>
                        private ObservableCollection<UomConversionItem> _uomItems = new ObservableCollection<UomConversionItem>();
                        private ObservableCollection<UomConversionItem> _focUomItems = new ObservableCollection<UomConversionItem>();
                        /// <summary>
                        /// A value of -1 means no parent tax-inclusive regular price has been set.
                        /// GetProductTaxInclusiveRegularPrice then falls back to computing the
                        /// price from ProductRegularPrice and TaxRate.
                        /// </summary>
                        private decimal _parentProductTaxInclusiveRegularPrice = -1;
                        /// <summary>
                        /// A value of -1 means no parent tax-inclusive unit price has been set.
                        /// GetProductTaxInclusiveUnitPrice then falls back to computing the price
                        /// from ProductUnitPrice and TaxRate.
                        /// </summary>
                        private decimal _parentProductTaxInclusiveUnitPrice = -1;

                        private string _currencySymbol;
                        private bool _isPartOfMixedSkuGroup;

                        /// <summary>
                        /// The tier table starts empty, so IsVolumePricingTableVisible is false
                        /// until tiers are loaded.
                        /// </summary>
                        private ObservableCollection<VolumePricingItemViewModel> _volumePricingItems = new ObservableCollection<VolumePricingItemViewModel>();

                        private string _barcode;
                        private bool _isPriceEdited;
                        private bool _isPriceChangedDisabled;

                        private bool _isWholesaleProduct;
                        /// <summary>
                        /// Quantity starts at 0. The populate step raises it to 1 only for normal
                        /// catalog items.
                        /// </summary>
                        private decimal _quantity;
                        private decimal _focQuantity;

                        private string _focSelectedVisibleAttributeOption;
                        private bool _isFocVisible;
                        /// <summary>
                        /// The discount list starts null, and the annotate methods create it on the
                        /// first entry.
                        /// </summary>
                        private IList<Discount> _discounts;

                        private int _branchId;
                        private LineItemStatus _status;
                        private bool _shouldDisplayPriceInclusiveOfTax;
                        private decimal _taxRate;

                        private bool _isPriceApprovalNeeded;
                        private bool _isPurchaseLimitApprovalNeeded;
                        private TradeAgreementValidationModel _tradeAgreementValidationModel;
                        private PriceApprovalType _priceApprovalType;

                        private PriceApprovalStatusModel _priceApprovalStatus;
                        private string _batchNumber;

                        private bool _isFromSelectCompositeComponentsViewModel;

                        private DateTime? _productLicenseExpiryDate;
                        private ProductLicenseModel _selectedProductLicense;
                        private string _remark;
                        private string _serialNumber;
                        private bool _isProductGroupMatch;
                        private ProductLicenseTypeModel _selectedProductGroupMatchModel;
                        /// <summary>
                        /// The licence list starts empty. The catalog constructor adds the parent's
                        /// licences to this same instance.
                        /// </summary>
                        private IList<ProductLicenseTypeModel> _availableProductLicenses = new List<ProductLicenseTypeModel>();
            }
}
