/*
 * Presents one stored cart line, a CartLineItem with its WpProduct, as a bindable item inside a
 * CartViewModel, and keeps the two in step. The constructor copies the stored values across and
 * prices the line through GetProductPrice or the line-item discount service. It then derives the
 * visibility flags and the status, and only after that hooks change handlers on Quantity and
 * ProductUnitPrice. A later quantity change re-prices the line through UpdateItemInformation,
 * which hands the work to the parent, the price executor or the cart service, depending on the
 * trade agreement version and the grouping flags. Price and status edits go back to the cart
 * service through UpdateCartItemPrice and UpdateCartItemStatusInCart. Totals and tax-inclusive
 * prices are recomputed on every read from the stored line.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Engagement;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using DynamicData;
using MvvmCross.ViewModels;
using Xamarin.Forms;
using BarcodeUtil = Alvevo.Arclight.Base.Core.Utils.BarcodeUtil;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    /// <summary>
    /// Parent is the owning cart. Re-pricing, purchase-limit checks, batch selection and item
    /// selection all go back through it, so Parent must be set before any quantity change or
    /// UpdateItemInformation call. CartLineItem is the stored record that Total and the
    /// tax-inclusive figures are computed from. The scalar properties hold the editable copy that
    /// UpdateCartItemPrice and UpdateCartLineItem push back to the cart service.
    /// </summary>
    public class CartItemViewModel : BasePriceItemViewModel, ILineItemViewModel, IAddToCartContainer, IPriceEditorConsumer
    {
        /// <summary>
        /// These services are kept from the constructor for the item's lifetime.
        /// _tradeAgreementService may be null, and only GetDefaultTradeAgreementValidationIncoterm
        /// checks it; the other services are dereferenced without a null check.
        /// </summary>
        private readonly IProductIntegrityService _productIntegrity;
        private readonly ICartService _cart;
        private readonly IRewardService _reward;
        private readonly ITaxService _tax;
        private readonly ILineItemDiscountService _lineItemDiscountService;
        private readonly ITradeAgreementService _tradeAgreementService;
        /// <summary>
        /// Kept from the constructor argument. The constructor tolerates a null selected user: the
        /// tax-exemption checks read it with ?. and treat null as not exempt.
        /// </summary>
        private readonly WpUser _selectedUser;
        /// <summary>
        /// Backing field for CurrentUser, the logged-in user. Stock quantity refreshes pass this
        /// user, not the selected customer, to the cart service.
        /// </summary>
        private WpUser _currentUser;
        private bool _isCustomDiscountEnable;
        private int _indexNumber;
        private CartViewModel _parent;
        private CartLineItem _cartLineItem;
        private string _cartItemId;
        private int _productId;
        /// <summary>
        /// Held as decimal, so fractional quantities are kept exactly even though QuantityText
        /// rounds them for display.
        /// </summary>
        private decimal _quantity;
        private decimal _productRegularPrice;
        private decimal _productUnitPrice;
        private decimal _productUnitPriceBeforeApplyingLastCoupon;
        private decimal _productUnitPriceAfterApplyingAllCoupons;
        /// <summary>
        /// The unit price divided by the variation's conversion rate. It is 0 when no base unit
        /// price applies, and 0 hides it through IsProductBaseUnitPriceVisible.
        /// </summary>
        private decimal _productBaseUnitPrice;
        private decimal _unitRedeemPoints;
        /// <summary>
        /// Null means there is no composite percentage. Any value, including 0, overrides the
        /// computed discount percentage in IsProductDiscounted.
        /// </summary>
        private decimal? _compositeDiscountPercentage;
        private decimal _rewardPoints;
        private string _remark;
        private string _returnReason;
        private WpAddress _shippingAddress;
        private KeyValuePair<int, string> _toLocation;
        private string _productNextTierVolumePricingText;
        private decimal _productStockQuantity;
        private StockQuantityModel _productStockQuantityModel;
        private StockQuantityItemViewModel _productStockQuantityItemViewModel;
        private IList<string> _productAttributeOptions;
        private string _productDisplayName;
        private string _productAttributeOptionName;
        private string _productSelectedAttributeOption;
        private string _productSku;
        private string _currencySymbol;
        private string _imageUrl;
        private decimal _productWeight;
        private decimal _productVolume;
        private bool _isPriceEdited;
        private bool _isPriceChangedDisabled;
        private WpProduct _product;
        private bool _isPackageChild;
        private bool _isCompositeChild;
        private bool _isPackageParent;
        /// <summary>
        /// Starts as an empty collection, so the Sum calls in UpdateRewardPoints and
        /// GetTaxInclusiveTotal give 0 for lines without package items instead of failing.
        /// </summary>
        private ObservableCollection<CartItemViewModel> _packageItems = new ObservableCollection<CartItemViewModel>();
        /// <summary>
        /// Starts empty, but the constructor replaces it with the stored line's list.
        /// UpdateCartItemPrice turns a null list back into an empty one before saving.
        /// </summary>
        private IList<Discount> _discounts = new List<Discount>();
        private string _batchNumber;
        private IList<string> _serialNumbers;
        /// <summary>
        /// The three package-parent overrides start at -1, which the tax-inclusive getters treat as
        /// unset. Any other value, including 0, replaces this line's own computed figure.
        /// </summary>
        private decimal _parentProductTaxInclusiveRegularPrice = -1;
        private decimal _parentProductTaxInclusiveUnitPrice = -1;
        private bool _shouldDisplayPriceInclusiveOfTax;
        private string _taxClass;
        private decimal _parentTaxInclusiveTotal = -1;
        private decimal _taxRate;
        private string _taxName;
        /// <summary>
        /// Holds the enum's default value until the constructor assigns it, which it does only for
        /// pending approval or for an edited, editable price outside edit mode.
        /// </summary>
        private LineItemStatus status;
        private string _cartItemStatusLabel;
        private string _barcode;
        private bool _isRedeemMode;
        private bool _isPartOfMixedSkuGroup;
        private IList<int> _mixedGroupTagIds;
        private bool _isPriceApprovalNeeded;
        private bool _isPurchaseLimitApprovalNeeded;
        private bool _compositeComponentDiscountOnRegularPrice;
        private decimal? _compositeComponentFixedPrice;
        private bool _isCompositeComponentFixedPriceProvided;
        private decimal? _compositeComponentDiscountAmount;
        private int _branchId;
        private decimal _returnedAmount;
        private decimal _remainingAmount;
        private bool _isBypassingDocumentBinding;
        private bool _isProductNotVisible;
        private IncotermSelectionItemViewModel _selectedIncotermType;
        private IncotermSelectionItemViewModel _selectedIncotermFrom;
        private IncotermSelectionItemViewModel _selectedIncotermTo;
        /// <summary>
        /// Built once in the constructor. It is null when no trade agreement service is passed or,
        /// on the customization path, when cart details are missing or incoterms are disabled.
        /// </summary>
        private TradeAgreementValidationModel _tradeAgreementValidationModel;

        /// <summary>
        /// Needs non-null parent, product, cartItem and loginUser, since all are dereferenced
        /// below. Assignment order matters: CartLineItem, IsCustomDiscountEnable,
        /// ShouldDisplayPriceInclusiveOfTax and TaxRate must be set before ProductUnitPrice,
        /// because GetProductPrice and the discount service read them.
        /// </summary>
        public CartItemViewModel(CartViewModel parent, WpUser selectedUser, WpPointConfiguration pointConfiguration,
            WpProduct product, CartLineItem cartItem, string currencySymbol,
            bool canEditPrice, int branchId, string cartName, IProductIntegrityService productIntegrity,
            ICartService cartService, ILineItemPriceExecutor lineItemPriceExecutor, ISettingsService settings,
            IRewardService reward, ITaxService tax, ILineItemDiscountService lineItemDiscountService, WpUser loginUser, bool isEditMode=false, Cart cartDetails = null,
            ITradeAgreementService tradeAgreementService = null, IncotermModel documentLevelIncoterm = null, bool isPriceRelatedInformationDisabled = false) : base(settings)
        {
            // CurrentUser is set first because UpdateProductStockQuantity, near the end of the
            // constructor, passes it to the cart service.
            CurrentUser = loginUser;
            PointConfiguration = pointConfiguration;
            _productIntegrity = productIntegrity;
            _cart = cartService;
            LineItemPriceExecutor = lineItemPriceExecutor;
            _reward = reward;
            _tax = tax;
            _lineItemDiscountService = lineItemDiscountService;
            _tradeAgreementService = tradeAgreementService;
            // Parent is needed by the constructor itself. The licence copy, redeem mode, batch
            // selection, the purchase-limit command and the default trade agreement lookup all
            // read it.
            Parent = parent;
            // Copies the parent's entries into this item's own list, so the licence lookup at the
            // end of the constructor sees them. Later changes to the parent's list are not
            // reflected here.
            AvailableProductLicenses.AddRange(parent.AvailableProductLicenses);
            // Set before any price-dependent flag is computed. CanViewPrice returns false while
            // this is true, and CanViewPrice gates price editing, rewards and discount display
            // below.
            IsPriceRelatedInformationDisabled = isPriceRelatedInformationDisabled;
            
            // Each flag is read with ?. through the settings chain, so a missing section counts as
            // false instead of throwing.
            var hasCustomizationConfig = settings.CloudSettings?.Site?.MobileCustomization?.IsBelreVelCustomizationEnabled == true;
            var discounts = settings.CloudSettings?.SettingsDocument?.CustomDiscount?.LineItemDiscounts;
            var isCustomDiscountEnabled = settings.CloudSettings?.SettingsDocument?.CustomDiscount?.IsCustomDiscountEnabled ==true;
            IsCustomDiscountEnable = isCustomDiscountEnabled ;
            var isTradeAgreementV2EnabledInSite = settings.CloudSettings?.Site?.TradeAgreement?.IsEnabled == true;
            // Chooses between the V1 and V2 trade agreement paths for every later quantity change
            // and UpdateItemInformation call. The setting is not read again after construction.
            IsTradeAgreementV2Enabled = isTradeAgreementV2EnabledInSite;
            
            _selectedUser = selectedUser;
            BranchId = branchId;
            CartName = cartName;
            // Product is set before the code that reads it, such as the bundle and composite
            // checks for price editing, the variation lookup and the reward lookup.
            Product = product;
            CartLineItem = cartItem;
            // ProductId must be set before SelectedVariation is read, because non-package lines
            // resolve their variation from it.
            ProductId = cartItem.ProductId;
            Quantity = cartItem.Quantity;
            UnitRedeemPoints = cartItem.UnitRedeemPoints;
            IsPriceEdited = cartItem.IsPriceEdited;
            CartItemId = cartItem.Id;
            // CurrencySymbol is assigned before the discount service call below, which receives it
            // as an argument.
            CurrencySymbol = currencySymbol;
            Discounts = cartItem.Discounts;
            // This store display setting is read without null checks, so
            // Settings.SiteMeta.Store.Meta must be loaded before any line is built.
            ShouldDisplayPriceInclusiveOfTax = Settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax;
            // Tax-exempt customers get no tax class and a zero rate, so every tax-inclusive price
            // below equals its net price.
            TaxClass = selectedUser?.IsTaxExempted == true ? string.Empty : cartItem.TaxClass;
            TaxRate = selectedUser?.IsTaxExempted == true ? (decimal) 0 : cartItem.TaxRate;
            // An edited price is rebuilt from the stored regular price and discounts rather than
            // taken from the stored unit price. Otherwise GetProductPrice with its default gives
            // the price for a quantity of 1. ProductRegularPrice is set first, so GetProductPrice
            // uses the stored regular price as its discount base.
            ProductRegularPrice = cartItem.ProductRegularPrice;
            ProductUnitPrice = IsPriceEdited ? 
                _lineItemDiscountService.GetProductUnitPriceAfterDiscount(
                    cartItem.ProductRegularPrice, Discounts,
                    cartItem.Product, ShouldDisplayPriceInclusiveOfTax, TaxRate,
                    CurrencySymbol, true, Quantity)
                    : GetProductPrice();
            // ConversionRate is above 1 whenever HasProductBaseUnitPrice is true, so this never
            // divides by zero. Example: unit price 24.00 at conversion rate 12 gives a base price
            // of 2.00. IsPackageChild is still false here, so SelectedVariation is looked up by
            // ProductId.
            ProductBaseUnitPrice = HasProductBaseUnitPrice ? cartItem.ProductUnitPrice / SelectedVariation.ConversionRate : 0;
            ProductAttributeOptions = cartItem.ProductAttributeOptions;
            ProductAttributeOptionName = cartItem.ProductAttributeOptionName;
            ProductSelectedAttributeOption = cartItem.ProductSelectedAttributeOption;
            ImageUrl = cartItem.ImageUrl;
            ProductDisplayName = cartItem.ProductDisplayName;
            ProductSku = cartItem.ProductSku;
            IsPackageChild = cartItem.IsChild;
            IsCompositeChild = cartItem.IsCompositeChild;
            IsPackageParent = cartItem.IsParent;
            Remark = cartItem.Remark;
            ReturnReason = cartItem.ReturnReason;
            ToLocation = cartItem.ToLocation;
            SerialNumbers = cartItem.SerialNumbers;
            ShippingAddress = cartItem.ShippingAddress;
            ReturnedAmount = cartItem.ReturnedAmount;
            RemainingAmount = cartItem.RemainingAmount;
            IsBypassingDocumentBinding = cartItem.IsBypassingDocumentBinding;
            // The tax name is looked up from cartItem.TaxClass, which equals TaxClass for
            // customers who are not exempt. Exempt customers get an empty name, which hides it
            // through IsTaxNameVisible.
            TaxName = selectedUser?.IsTaxExempted == true ? string.Empty : _tax.GetTaxName(cartItem.TaxClass);
            // Copied from the parent once here. Later changes to the parent's redeem mode are not
            // pushed to this item by this code.
            IsRedeemMode = parent.IsRedeemMode;
            IsEditMode = isEditMode;
            ProductWeight = cartItem.Weight;
            ProductVolume = cartItem.Volume;
            IsPartOfMixedSkuGroup = cartItem.IsPartOfMixedSkuGroup;
            // ToList copies the tag ids, so later edits to the stored line's list are not seen
            // here. A null list stays null.
            MixedGroupTagIds = cartItem.MixedGroupTagIds?.ToList();
            IsPriceApprovalNeeded = cartItem.IsPriceApprovalNeeded;
            IsPurchaseLimitApprovalNeeded = cartItem.IsPurchaseLimitApprovalNeeded;
            // StockCountQuantity and StockCountSelectedAttributeOption are get-only, so these
            // stored values stay fixed for the item's lifetime.
            StockCountQuantity = cartItem.StockCountQuantity;
            StockCountSelectedAttributeOption = cartItem.StockCountSelectedAttributeOption;
            // SelectedVariation may be null here, so ?. passes null to Normalize instead of
            // throwing.
            Barcode = BarcodeUtil.Normalize(SelectedVariation?.Barcode);
            SelectedIncotermType = cartItem.SelectedIncotermType;
            SelectedIncotermFrom = cartItem.SelectedIncotermFrom;
            SelectedIncotermTo = cartItem.SelectedIncotermTo;
            // With the customization flag the validation model is built from the cart details.
            // Otherwise the trade agreement service builds it, and it stays null when no service
            // was passed.
            TradeAgreementValidationModel = hasCustomizationConfig ? GetDefaultTradeAgreementValidationIncoterm(cartItem, cartDetails, documentLevelIncoterm) : GetDefaultTradeAgreementValidationIncoterm(parent, cartItem, documentLevelIncoterm);
            CompositeComponentDiscountOnRegularPrice = cartItem.CompositeComponentDiscountOnRegularPrice;
            CompositeComponentFixedPrice = cartItem.CompositeComponentFixedPrice;
            CompositeComponentDiscountAmount = cartItem.CompositeComponentDiscountAmount;
            IsCompositeComponentFixedPriceProvided = cartItem.IsCompositeComponentFixedPriceProvided;
            IsProductNotVisible = cartItem.IsProductNotVisible;
            // The approval status and type are copied before Status is assigned below. Assigning
            // Status can run UpdateCartItemStatusInCart, which either clears these fields or
            // recopies them from CartLineItem.
            PriceApprovalStatus = cartItem.PriceApprovalStatus;
            PriceApprovalType = cartItem.PriceApprovalType;
            // Computed once for the item. CanViewPrice repeats the same check on every read rather
            // than using this stored value.
            IsSubmissionCart = UiUtils.IsSubmissionCart(this);
            // Bundles and composites never get the general price edit, but the package-price
            // permission below can still make the edit button visible for them.
            var shouldEnableEditUnitPrice =
                CanViewPrice &&
                loginUser.Can("edit_prices") &&
                !Product.IsBundle &&
                !Product.IsComposite;
            // The package-price permission comes from a static ProductIntegrityService check on
            // the login user and the product. It is independent of the bundle and composite
            // exclusions above.
            var shouldEnableEditPackageUnitPrice =
                CanViewPrice &&
                ProductIntegrityService.CanUserEditPackageUnitPrice(loginUser, product);
            // Computed once. IsEditUnitPriceVisible is get-only, so the edit command's CanExecute
            // never changes for this instance.
            IsEditUnitPriceVisible = shouldEnableEditUnitPrice || shouldEnableEditPackageUnitPrice;
            
            // Pending approval takes precedence over the price-edit status. Assigning Status runs
            // ChangeStatus, which writes the line's price and status back to the cart service
            // unless this is a package child. In edit mode the status keeps its default.
            if (!isEditMode  && (IsPurchaseLimitApprovalNeeded || IsPriceApprovalNeeded))
            {
                Status = LineItemStatus.PendingApproval;
            } else if (!isEditMode  && IsEditUnitPriceVisible && IsPriceEdited)
            {
                // The executor decides the status from the stored unit price, the cart's document
                // type and the edited flag. Assigning it writes price and status back to the cart
                // service.
                Status = LineItemPriceExecutor.GetStatusForLineItem(SelectedVariation, cartItem.ProductUnitPrice, _cart.GetCartDocumentType(cartName), IsPriceEdited, this);
            }

            // Only lines not already flagged are rechecked against the purchase limit.
            if (!IsPurchaseLimitApprovalNeeded)
            {
                Parent.UpdateCartItemPurchaseLimitStatusCommand.Execute(this);
            }

            var isStockHoldingCart = IsMinimumStockHoldingCart;
            var editRemarkSettingEnabled = Settings.CloudSettings.SettingsCart.EnableCartLineItemRemarkEdit;
            var canAddLineItemRemarkForCartName = CanAddLineItemRemarkForCartName;
            // Remarks are offered only when the setting is on and the cart is neither a
            // minimum-stock-holding cart nor a submission cart.
            CanAddLineItemRemark = !isStockHoldingCart && !canAddLineItemRemarkForCartName && editRemarkSettingEnabled && !IsSubmissionCart;
            // BatchNumber is set before CanSelectBatches. Its setter raises HasBatchNumber and
            // IsDefaultLabelVisible, which also reads SerialNumbers, assigned earlier.
            BatchNumber = cartItem.BatchNumber;
            // Batches cannot be selected in goods received notes or minimum-stock-holding carts.
            CanSelectBatches = !isStockHoldingCart && !canAddLineItemRemarkForCartName && parent.CanSelectBatches && !parent.IsDocumentTypeGoodsReceivedNote;
            CartItemStatusLabel = cartItem.GetStatusString();
            // Reward points must be computed before TotalRewardPoints below, which multiplies them
            // by quantity.
            UpdateRewardPoints();
            if (IsUpdateProductStockQuantityEnable)
            {
                UpdateProductStockQuantity(cartDetails);
            }

            // The change handlers are hooked up only after the stored values are assigned above.
            // Loading the line therefore neither re-prices it nor writes it back to the cart.
            this.OnChanged(this, () => Quantity, () =>
            {
                ChangeQuantity();
            });
            this.OnChanged(this, () => ProductUnitPrice, () =>
            {
                ChangeUnitPrice();
            });
            // Computed after the handlers are hooked. Setting TotalRewardPoints raises only its
            // own two properties, so no re-pricing follows.
            TotalRewardPoints = CalculateTotalRewardPoints();

            // Runs last because it needs AvailableProductLicenses, which is filled at the start of
            // the constructor.
            GetProductLicenseExpiryDate(selectedUser, product);

        }

        /// <summary>
        /// The logged-in user, distinct from the customer selected for the cart. Stock quantity
        /// refreshes pass this user to the cart service.
        /// </summary>
        public WpUser CurrentUser
        {
            get => _currentUser;
            set
            {
                if (Equals(_currentUser, value))
                {
                    return;
                }
                _currentUser = value;
                RaisePropertyChanged(()=> CurrentUser);
                
            }
        }

        public bool IsCustomDiscountEnable
        {
            get => _isCustomDiscountEnable;
            set
            {
                if (_isCustomDiscountEnable == value)
                {
                    return;
                }
                _isCustomDiscountEnable = value;
                // Total is raised because GetProductPrice takes the custom discount path while
                // this is on.
                RaisePropertyChanged(()=> Total);
                RaisePropertyChanged(()=> TaxInclusiveTotal);
                RaisePropertyChanged(()=> IsCustomDiscountEnable);
                
            }
        }

        /// <summary>
        /// In normal carts this is per-unit reward points times quantity, e.g. 5 points × 3 units =
        /// 15. Submission carts instead take the redeem points total the cart service computes from
        /// the stored line.
        /// </summary>
        private decimal CalculateTotalRewardPoints()
        {
            if (!IsSubmissionCart)
            {
                var _ = RewardPoints * Quantity;
            }
            else
            {
                var _ = CartLineItem.Total;
            }

            // The normal path reads RewardPoints as it stands, so callers refresh it first. The
            // constructor calls UpdateRewardPoints before this.
            return !IsSubmissionCart
                ? RewardPoints * Quantity
                : CartService.GetTotalRedeemPoints(CartLineItem, false,
                    PointConfiguration);
        }

        /// <summary>
        /// Exceptions are logged and swallowed so a failing reward lookup does not break the
        /// property change that triggered it.
        /// </summary>
        private void ChangeUnitPrice()
        {
            try
            {
               

                // Reward points are looked up from the unit price, so they follow each price
                // change. Total is raised afterwards because the line total shown may change with
                // the price.
                UpdateRewardPoints();
                RaisePropertyChanged(() => Total);
            }
            catch (Exception e)
            {
                PrintingService.PrintDebugInfo(e);
            }
        }

        /// <summary>
        /// Package children never write their own price or status to the cart service.
        /// </summary>
        private void ChangeStatus()
        {
            try
            {
                if (IsPackageChild)
                {
                    return;
                }

                // Price is written before status, so the stored line already holds the new price
                // when the status update is saved and its label is read back.
                UpdateCartItemPrice();
                UpdateCartItemStatusInCart();
            }
            catch (Exception e)
            {
                // Any failure is swallowed after its message is built. The status field keeps its
                // new value even if the cart service was not updated.
                DebugUtils.GetExceptionMessage(e);
            }
        }

        /// <summary>
        /// QuantityText is raised before the validity check, so the displayed quantity updates even
        /// when no re-pricing follows.
        /// </summary>
        private void ChangeQuantity()
        {
            try
            {
                RaisePropertyChanged(() => QuantityText);

                // Returning here also skips writing the new quantity into CartLineItem and
                // recomputing TotalRewardPoints.
                if (!IsChangeQuantityValid())
                {
                    return;
                }

                // True only while the line is being re-priced below.
                IsPriceChangedDisabled = true;
                // V2 passes the whole item list so the parent can re-price lines related to this
                // one. V1 passes the checked flag, which fetches price and trade agreement info
                // and skips re-pricing when the agreement did not change.
                if (IsTradeAgreementV2Enabled)
                {
                    UpdateItemInformation(Parent.Items, null, true);
                }
                else
                {
                    UpdateItemInformation(true);
                }
               
                // Written after re-pricing so the stored line's quantity follows the view model.
                // CalculateTotalRewardPoints reads this stored line on the submission path.
                CartLineItem.Quantity = Quantity;
                TotalRewardPoints = CalculateTotalRewardPoints();
                IsPriceChangedDisabled = false;

                // ProductUnitPrice and Total are raised explicitly, and so are the parent's
                // SubTotal and Total, so the cart summary follows the re-priced line.
                RaisePropertyChanged(() => ProductUnitPrice);
                RaisePropertyChanged(() => Total);
                Parent.RaisePropertyChanged(() => Parent.SubTotal);
                Parent.RaisePropertyChanged(() => Parent.Total);
            }
            catch (Exception e)
            {
                Console.WriteLine(DebugUtils.GetExceptionMessage(e));
            }
        }

        /// <summary>
        /// Package children never re-price on a quantity change. Other lines re-price only when the
        /// product has trade agreement items (V2) or trade agreement pricings (V1).
        /// </summary>
        private bool IsChangeQuantityValid()
        {
            if (IsPackageChild)
            {
                return false;
            }

            if (IsTradeAgreementV2Enabled)
            {
                // V2 reads TradeAgreementItems and V1 reads TradeAgreementPricings. A null or
                // empty list on the product means there is nothing quantity-dependent to re-price,
                // so the change stops after QuantityText.
                return !Product.TradeAgreementItems.IsNullOrEmpty();
            }

            return !Product.TradeAgreementPricings.IsNullOrEmpty();
        }

        /// <summary>
        /// Assigned from outside. This class only stores the value and raises it.
        /// </summary>
        public int IndexNumber
        {
            get => _indexNumber;
            set
            {
                if (_indexNumber == value)
                {
                    return;
                }
                _indexNumber = value;
                RaisePropertyChanged(()=> IndexNumber);
            }
        }

        /// <summary>
        /// Each read builds a new Command. This is why the Parent setter raises these command
        /// properties: bindings re-read them and capture the new parent.
        /// </summary>
        public virtual ICommand SelectItemCommand => new Command(() => Parent.SelectItemCommand.Execute(this));

        /// <summary>
        /// These forward to the matching parent command with this item as the argument, so Parent
        /// must be set when they run.
        /// </summary>
        public virtual ICommand ToggleEditRemarkInCartItemMainViewCommand => new Command(() => Parent.ToggleEditRemarkInCartItemMainViewCommand.Execute(this));
        public virtual ICommand ToggleEditCartItemMainViewCommand => new Command(() => Parent.ToggleEditCartItemMainViewCommand.Execute(this));

        /// <summary>
        /// The async lambda becomes an async void action, so the Command does not wait for the edit
        /// to finish before returning.
        /// </summary>
        public ICommand EditUnitPriceCommand => new Command(async () => await EditPriceRequestAsync(),
            () => IsEditUnitPriceVisible);

        /// <summary>
        /// Flips IsItemRemarkVisible. That setter raises this property, so bindings pick up a fresh
        /// Command.
        /// </summary>
        public ICommand ToggleItemRemarkCommand => new Command(() => ToggleItemRemark());

        /// <summary>
        /// Requires an exact, case-sensitive "MainCart" cart name as well as the setting. Any other
        /// cart keeps the standard line layout.
        /// </summary>
        public bool EnableEditCartItemUI =>
            Settings.CloudSettings.SettingsCart.EnableEditCartItemUI && CartName == "MainCart";
        /// <summary>
        /// Fixed by the constructor argument. In edit mode the constructor leaves Status at its
        /// default, and UpdateRewardPoints takes its edit-mode branches.
        /// </summary>
        public bool IsEditMode { get;  }
        
        public virtual bool IsItemRemarkVisible {
            get => _isItemRemarkVisible;
            set
            {
                if (_isItemRemarkVisible == value)
                {
                    return;
                }
                _isItemRemarkVisible = value;
                RaisePropertyChanged(()=>ToggleItemRemarkCommand);
                RaisePropertyChanged(()=> IsItemRemarkVisible);
            }
        }
        
        public bool IsEditUnitPriceVisible { get; }

        /// <summary>
        /// Changing Parent also raises IsStockQuantityVisible, which reads the parent's document
        /// type.
        /// </summary>
        public CartViewModel Parent
        {
            get => _parent;
            set
            {
                if (Equals(_parent, value))
                {
                    return;
                }
                _parent = value;
                RaisePropertyChanged(()=> SelectItemCommand);
                RaisePropertyChanged(()=> ToggleEditRemarkInCartItemMainViewCommand);
                RaisePropertyChanged(() => ToggleEditCartItemMainViewCommand);
                RaisePropertyChanged(()=> SelectBatchCommand);
                RaisePropertyChanged(()=> IsStockQuantityVisible);
                RaisePropertyChanged(()=> Parent);
            }
        }

        /// <summary>
        /// Total, TaxInclusiveTotal and the tax-inclusive regular price read the stored line's unit
        /// price and parent or child flags. They are raised whenever the line is replaced, for
        /// example by UpdateCartLineItem.
        /// </summary>
        public CartLineItem CartLineItem
        {
            get => _cartLineItem;
            set
            {
                if (Equals(_cartLineItem, value))
                {
                    return;
                }
                _cartLineItem = value;
                RaisePropertyChanged(()=> Total);
                RaisePropertyChanged(()=> TaxInclusiveTotal);
                RaisePropertyChanged(()=> ProductTaxInclusiveRegularPrice);
                RaisePropertyChanged(() => CartLineItem);
               
            }
        }

        public string CartItemId
        {
            get => _cartItemId;
            set
            {
                if (string.Equals(_cartItemId, value, StringComparison.Ordinal))
                {
                    return;
                }
                _cartItemId = value;
                RaisePropertyChanged(()=> CartItemId);
            }
        }

        /// <summary>
        /// Non-package lines resolve their variation from this id, so the variation and
        /// base-unit-price flags are raised with it.
        /// </summary>
        public int ProductId
        {
            get => _productId;
            set
            {
                if (_productId == value)
                {
                    return;
                }
                _productId = value;
                RaisePropertyChanged(()=> SelectedVariation);
                RaisePropertyChanged(()=> HasProductBaseUnitPrice);
                RaisePropertyChanged(()=> IsProductBaseUnitPriceVisible);
                RaisePropertyChanged(()=> ProductId);
            }
        }

        /// <summary>
        /// This is the line total (price × quantity), not the unit price; see GetProductPrice.
        /// </summary>
        public decimal Total => GetProductPrice(true);

        /// <summary>
        /// Example: 40 redeem points per unit × 3 units = 120. This uses UnitRedeemPoints and is
        /// independent of the reward-point totals.
        /// </summary>
        public decimal TotalRedeemPoints => UnitRedeemPoints * Quantity;

        /// <summary>
        /// Raises every quantity-dependent value. The re-pricing itself happens in ChangeQuantity,
        /// through the handler the constructor hooks on this property.
        /// </summary>
        public virtual decimal Quantity
        {
            get => _quantity;
            set
            {
                if (_quantity == value)
                {
                    return;
                }
                _quantity = value;
                RaisePropertyChanged(()=> Total);
                RaisePropertyChanged(()=> TaxInclusiveTotal);
                RaisePropertyChanged(() => TotalRedeemPoints);
                RaisePropertyChanged(()=> QuantityText);
                RaisePropertyChanged(()=> TotalProductWeight);
                RaisePropertyChanged(()=> TotalProductVolume);
                RaisePropertyChanged(()=> Quantity);
                
            }
        }

        /// <summary>
        /// "N0" shows whole numbers with group separators, so a fractional quantity such as 1.4 is
        /// shown as 1.
        /// </summary>
        public string QuantityText => Quantity.ToString("N0");

        /// <summary>
        /// The default discount is regular price minus unit price, so the discount views and the
        /// tax-inclusive regular price are raised with it. Total is raised because the custom
        /// discount path prices from the regular price.
        /// </summary>
        public decimal ProductRegularPrice
        {
            get => _productRegularPrice;
            set
            {
                if (_productRegularPrice == value)
                {
                    return;
                }
                _productRegularPrice = value;
                RaisePropertyChanged(()=> Total);
                RaisePropertyChanged(()=> TaxInclusiveTotal);
                RaisePropertyChanged(()=> DefaultDiscountPercentage);
                RaisePropertyChanged(()=> ProductDiscountPercentage);
                RaisePropertyChanged(()=> DiscountText);
                RaisePropertyChanged(()=> IsProductDiscounted);
                RaisePropertyChanged(()=> ProductTaxInclusiveRegularPrice);
                RaisePropertyChanged(()=> DefaultDiscountAmount);
                RaisePropertyChanged(()=> ProductRegularPrice);
            }
        }

        /// <summary>
        /// Total is not raised here, because GetProductPrice prices plain lines from the stored
        /// line's unit price. ChangeUnitPrice raises Total once the handler runs.
        /// </summary>
        public decimal ProductUnitPrice
        {
            get => _productUnitPrice;
            set
            {
                if (_productUnitPrice == value)
                {
                    return;
                }
                _productUnitPrice = value;
                RaisePropertyChanged(()=> DefaultDiscountPercentage);
                RaisePropertyChanged(()=> ProductDiscountPercentage);
                RaisePropertyChanged(()=> DiscountText);
                RaisePropertyChanged(()=> IsProductDiscounted);
                RaisePropertyChanged(()=> ProductTaxInclusiveUnitPrice);
                RaisePropertyChanged(()=> DefaultDiscountAmount);
                RaisePropertyChanged(()=> ProductUnitPrice);
            }
        }

        public decimal ProductUnitPriceBeforeApplyingLastCoupon
        {
            get => _productUnitPriceBeforeApplyingLastCoupon;
            set
            {
                if (_productUnitPriceBeforeApplyingLastCoupon == value)
                {
                    return;
                }
                _productUnitPriceBeforeApplyingLastCoupon = value;
                RaisePropertyChanged(()=> ProductUnitPriceBeforeApplyingLastCoupon);
                
            }
        }

        public decimal ProductUnitPriceAfterApplyingAllCoupons
        {
            get => _productUnitPriceAfterApplyingAllCoupons;
            set
            {
                if (_productUnitPriceAfterApplyingAllCoupons == value)
                {
                    return;
                }
                _productUnitPriceAfterApplyingAllCoupons = value;
                RaisePropertyChanged(()=> ProductUnitPriceAfterApplyingAllCoupons);
                
            }
        }

        public decimal ProductBaseUnitPrice
        {
            get => _productBaseUnitPrice;
            set
            {
                if (_productBaseUnitPrice == value)
                {
                    return;
                }
                _productBaseUnitPrice = value;
                RaisePropertyChanged(()=> IsProductBaseUnitPriceVisible);
                RaisePropertyChanged(()=> ProductBaseUnitPrice);
            }
        }

        /// <summary>
        /// The base unit price applies only when the variation's conversion rate is above 1, e.g. a
        /// pack of 12.
        /// </summary>
        public bool HasProductBaseUnitPrice => Settings.CloudSettings.SettingsCatalog.ShowBaseUnitPrice &&
                   SelectedVariation != null && SelectedVariation.ConversionRate > 1;

        /// <summary>
        /// Visible only when prices can be shown, a base unit price applies and the computed base
        /// price is positive.
        /// </summary>
        public bool IsProductBaseUnitPriceVisible => CanViewPrice && HasProductBaseUnitPrice && ProductBaseUnitPrice > 0;

        public decimal UnitRedeemPoints
        {
            get => _unitRedeemPoints;
            set
            {
                if (_unitRedeemPoints == value)
                {
                    return;
                }
                _unitRedeemPoints = value;
                RaisePropertyChanged(()=> TotalRedeemPoints);
                RaisePropertyChanged(()=> UnitRedeemPointsText);
                RaisePropertyChanged(()=> UnitRedeemPoints);
            }
        }

        /// <summary>
        /// The format string comes from ConstantValues for the running app configuration type.
        /// </summary>
        public string UnitRedeemPointsText => UnitRedeemPoints.ToString(ConstantValues.GetNumberFormat(AppConfiguration.Type));

        /// <summary>
        /// Combines the explicit discounts, DefaultDiscountPercentage and the composite percentage
        /// through the integrity service. It is recomputed on each read.
        /// </summary>
        public decimal ProductDiscountPercentage => _productIntegrity.GetProductDiscountPercentage(Discounts, DefaultDiscountPercentage, CompositeDiscountPercentage);

        
        public string DiscountText => _productIntegrity.GetDiscountListText(CurrencySymbol, Discounts, ProductDiscountPercentage, CompositeDiscountPercentage);

        /// <summary>
        /// Recomputed on each read from the regular and unit prices, so it changes whenever either
        /// setter runs.
        /// </summary>
        public decimal DefaultDiscountPercentage => _productIntegrity.CalculateDefaultDiscountPercentage(ProductRegularPrice, ProductUnitPrice);

        public decimal? CompositeDiscountPercentage
        {
            get =>_compositeDiscountPercentage;
            set
            {
                if (_compositeDiscountPercentage==value)
                {
                    return;
                }
                _compositeDiscountPercentage = value;
                RaisePropertyChanged(()=> ProductDiscountPercentage);
                RaisePropertyChanged(()=> DiscountText);
                RaisePropertyChanged(()=> IsProductDiscounted);
                RaisePropertyChanged(()=> CompositeDiscountPercentage);
            }
        }

        /// <summary>
        /// Per unit for most lines. Outside submission carts, TotalRewardPoints multiplies it by
        /// quantity.
        /// </summary>
        public decimal RewardPoints
        {
            get =>_rewardPoints;
            set
            {
                if (_rewardPoints==value)
                {
                    return;
                }
                _rewardPoints = value;
                RaisePropertyChanged(()=> RewardPoints);
                
            }
        }

        /// <summary>
        /// Loyalty must be enabled in the engagement settings and prices must be visible. Otherwise
        /// UpdateRewardPoints only clamps the current value.
        /// </summary>
        public bool IsRewardAvailable => CanViewPrice && Settings.CloudSettings.Engagement.EnableLoyalty;

        public bool HasRemark => !string.IsNullOrEmpty(Remark);

        public string Remark
        {
            get => _remark;
            set
            {
                if (string.Equals(_remark, value, StringComparison.Ordinal))
                {
                    return;
                }
                _remark = value;
                RaisePropertyChanged(()=> HasRemark);
                RaisePropertyChanged(()=> Remark);
            }
        }

        public string ReturnReason
        {
            get => _returnReason;
            set
            {
                if (string.Equals(_returnReason, value, StringComparison.Ordinal))
                {
                    return;
                }
                _returnReason = value;
                RaisePropertyChanged(()=> ReturnReason);
            }
        }

        public bool HasShippingAddress => ShippingAddress != null;
        

        public WpAddress ShippingAddress
        {
            get => _shippingAddress;
            set
            {
                if (Equals(_shippingAddress, value))
                {
                    return;
                }
                _shippingAddress = value;
                RaisePropertyChanged(()=> HasShippingAddress);
                RaisePropertyChanged(()=> ShippingAddress);
            }
        }

        /// <summary>
        /// Compared through the getter with Equals. A pair with the same key and value counts as
        /// unchanged and raises nothing.
        /// </summary>
        public KeyValuePair<int, string> ToLocation
        {
            get => _toLocation;
            set
            {
                if (Equals(ToLocation, value))
                {
                    return;
                }
                _toLocation = value;
                RaisePropertyChanged(()=> ToLocation);
            }
        }

        /// <summary>
        /// Set once in the constructor from the remark setting and the cart type.
        /// </summary>
        public virtual bool CanAddLineItemRemark { get; }

        public bool IsProductDiscounted
        {
            get
            {
                if (!CanViewPrice)
                {
                    return false;
                }

                // A composite percentage, when set, replaces the computed one, even when it is 0.
                return CompositeDiscountPercentage == null ? ProductDiscountPercentage > 0 : CompositeDiscountPercentage > 0;
            }
        }

        public string ProductNextTierVolumePricingText
        {
            get => _productNextTierVolumePricingText;
            set
            {
                if (string.Equals(_productNextTierVolumePricingText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _productNextTierVolumePricingText = value;
                RaisePropertyChanged(()=> IsProductNextTierVolumePricingTextVisible);
                RaisePropertyChanged(()=> ProductNextTierVolumePricingText);
            }
        }

        /// <summary>
        /// Hidden for batch-selectable lines and once the price has been edited.
        /// </summary>
        public bool IsProductNextTierVolumePricingTextVisible =>
            !CanSelectBatches && !string.IsNullOrEmpty(ProductNextTierVolumePricingText) && !IsPriceEdited;
        

        public decimal ProductStockQuantity
        {
            get => _productStockQuantity;
            set
            {
                if (_productStockQuantity == value)
                {
                    return;
                }
                _productStockQuantity = value;
                RaisePropertyChanged(()=> ProductStockQuantity);
            }
        }

        /// <summary>
        /// Always true for cart lines.
        /// </summary>
        public bool CanEditQuantity => true;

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
                RaisePropertyChanged(()=> ProductStockQuantityModel);
            }
        }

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
                RaisePropertyChanged(()=> ProductStockQuantityItemViewModel);
            }
        }

        /// <summary>
        /// Compared with Equals, which for a list is reference equality. A different list with the
        /// same options still counts as a change and raises IsAttributeOptionEnabled.
        /// </summary>
        public IList<string> ProductAttributeOptions
        {
            get => _productAttributeOptions;
            set
            {
                if (Equals(ProductAttributeOptions, value))
                {
                    return;
                }
                _productAttributeOptions = value;
                RaisePropertyChanged(()=> IsAttributeOptionEnabled);
                RaisePropertyChanged(()=> ProductAttributeOptions);
            }
        }

        public string ProductDisplayName
        {
            get => _productDisplayName;
            set
            {
                if (string.Equals(_productDisplayName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _productDisplayName = value;
                RaisePropertyChanged(()=> ProductDisplayName);
            }
        }

        public string ProductAttributeOptionName
        {
            get => _productAttributeOptionName;
            set
            {
                if (string.Equals(_productAttributeOptionName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _productAttributeOptionName = value;
                RaisePropertyChanged(()=> IsAttributeOptionVisible);
                RaisePropertyChanged(()=> IsAttributeOptionAndUomVisible);
                RaisePropertyChanged(()=> IsCenterAllignment);
                RaisePropertyChanged(()=> ProductAttributeOptionName);
            }
        }

        public bool IsAttributeOptionVisible => !string.IsNullOrWhiteSpace(ProductAttributeOptionName);

        /// <summary>
        /// The centred layout is used whenever the option name and the unit of measure are not both
        /// shown.
        /// </summary>
        public bool IsCenterAllignment => !IsAttributeOptionAndUomVisible;

        public bool IsAttributeOptionAndUomVisible => IsUomVisible && IsAttributeOptionVisible;

        public bool IsUomVisible => AppConfiguration.IsUomVisible;

        /// <summary>
        /// A single option leaves nothing to choose, so the selector is enabled only for two or
        /// more options.
        /// </summary>
        public bool IsAttributeOptionEnabled => ProductAttributeOptions != null && ProductAttributeOptions.Count > 1;

        public string ProductSelectedAttributeOption
        {
            get => _productSelectedAttributeOption;
            set
            {
                if (string.Equals(_productSelectedAttributeOption, value, StringComparison.Ordinal))
                {
                    return;
                }
                _productSelectedAttributeOption = value;
                RaisePropertyChanged(()=> ProductSelectedAttributeOption);
            }
        }

        public string ProductSku
        {
            get => _productSku;
            set
            {
                if (string.Equals(_productSku, value, StringComparison.Ordinal))
                {
                    return;
                }
                _productSku = value;
                RaisePropertyChanged(()=> ProductSku);
            }
        }

        public string CurrencySymbol
        {
            get => _currencySymbol;
            set
            {
                if (string.Equals(_currencySymbol, value, StringComparison.Ordinal))
                {
                    return;
                }
                _currencySymbol = value;
                RaisePropertyChanged(()=> Total);
                RaisePropertyChanged(()=> TaxInclusiveTotal);
                RaisePropertyChanged(()=> DiscountText);
                RaisePropertyChanged(()=> CurrencySymbol);
                
            }
        }

        public string ImageUrl
        {
            get => _imageUrl;
            set
            {
                if (string.Equals(_imageUrl, value, StringComparison.Ordinal))
                {
                    return;
                }
                _imageUrl = value;
                RaisePropertyChanged(()=> IsImageVisible);
                RaisePropertyChanged(()=> ImageUrl);
            }
        }

        public bool IsImageVisible => !string.IsNullOrWhiteSpace(ImageUrl);

        /// <summary>
        /// Any nonzero weight counts as present, including a negative one.
        /// </summary>
        public bool HasProductWeight => ProductWeight != 0;

        public decimal ProductWeight
        {
            get =>_productWeight;
            set
            {
                if (_productWeight==value)
                {
                    return;
                }
                _productWeight = value;
                RaisePropertyChanged(()=> HasProductWeight);
                RaisePropertyChanged(()=> TotalProductWeight);
                RaisePropertyChanged(()=> ProductWeightDisplay);
                RaisePropertyChanged(()=> ProductWeight);
                
            }
        }

        public decimal ProductVolume
        {
            get => _productVolume;
            set
            {
                if (_productVolume == value)
                {
                    return;
                }
                _productVolume = value;
                RaisePropertyChanged(()=> TotalProductVolume);
                RaisePropertyChanged(()=> ProductVolume);
                
            }
        }

        /// <summary>
        /// Example: 0.25 × 8 units = 2.00. TotalProductVolume is derived the same way from
        /// ProductVolume.
        /// </summary>
        public decimal TotalProductWeight => ProductWeight * Quantity;

        public decimal TotalProductVolume => ProductVolume * Quantity;
        
        

        /// <summary>
        /// Appends the store's weight unit with no space between the number and the unit.
        /// </summary>
        public string ProductWeightDisplay => $"{ProductWeight}{Settings.SiteMeta.Store.Meta.WeightUnit}";


        public bool IsPriceEdited
        {
            get => _isPriceEdited;
            set
            {
                if (_isPriceEdited == value)
                {
                    return;
                }
                _isPriceEdited = value;
                RaisePropertyChanged(()=> IsProductNextTierVolumePricingTextVisible);
                RaisePropertyChanged(()=> IsPriceEdited);
               
            }
        }

        public bool IsPriceChangedDisabled
        {
            get => _isPriceChangedDisabled;
            set
            {
                if (_isPriceChangedDisabled == value)
                {
                    return;
                }
                _isPriceChangedDisabled = value;
                RaisePropertyChanged(()=> IsPriceChangedDisabled);
            }
        }

        /// <summary>
        /// Replacing the product raises the totals, IsMustSell and the variation-derived flags,
        /// because each of them reads Product.
        /// </summary>
        public WpProduct Product
        {
            get => _product;
            set
            {
                if (Equals(_product, value))
                {
                    return;
                }
                _product = value;
                RaisePropertyChanged(()=> Total);
                RaisePropertyChanged(()=> TaxInclusiveTotal);
                RaisePropertyChanged(()=> IsMustSell);
                RaisePropertyChanged(()=> SelectedVariation);
                RaisePropertyChanged(()=> HasProductBaseUnitPrice);
                RaisePropertyChanged(()=> IsProductBaseUnitPriceVisible);
                RaisePropertyChanged(() => Product);
            }
        }

        /// <summary>
        /// Switches SelectedVariation between the product's allowed variation and the ProductId
        /// lookup, so the variation flags are raised with it.
        /// </summary>
        public bool IsPackageChild
        {
            get => _isPackageChild;
            set
            {
                if (_isPackageChild == value)
                {
                    return;
                }
                _isPackageChild = value;
                RaisePropertyChanged(()=> SelectedVariation);
                RaisePropertyChanged(()=> HasProductBaseUnitPrice);
                RaisePropertyChanged(()=> IsProductBaseUnitPriceVisible);
                RaisePropertyChanged(()=> IsPackageChild);
            }
        }

        public bool IsCompositeChild
        {
            get => _isCompositeChild;
            set
            {
                if (_isCompositeChild == value)
                {
                    return;
                }
                _isCompositeChild = value;
                RaisePropertyChanged(()=> IsCompositeChild);
            }
        }

        /// <summary>
        /// The flag decides whether the parent-supplied tax-inclusive values apply, so all three
        /// tax-inclusive views are raised.
        /// </summary>
        public bool IsPackageParent
        {
            get => _isPackageParent;
            set
            {
                if (_isPackageParent == value)
                {
                    return;
                }
                _isPackageParent = value;
                RaisePropertyChanged(()=> ProductTaxInclusiveRegularPrice);
                RaisePropertyChanged(()=> ProductTaxInclusiveUnitPrice);
                RaisePropertyChanged(()=> TaxInclusiveTotal);
                RaisePropertyChanged(() => IsPackageParent);
            }
        }

        /// <summary>
        /// Reads Product directly, so Product must not be null.
        /// </summary>
        public bool IsMustSell => Product.IsMustSell;

        /// <summary>
        /// The child items of a package or composite. UpdateRewardPoints and GetTaxInclusiveTotal
        /// sum over them.
        /// </summary>
        public ObservableCollection<CartItemViewModel> PackageItems
        {
            get => _packageItems;
            set
            {
                if (Equals(PackageItems, value))
                {
                    return;
                }
                _packageItems = value;
                RaisePropertyChanged(()=> TaxInclusiveTotal);
                RaisePropertyChanged(()=> PackageItems);
            }
        }

        /// <summary>
        /// Package children always use the product's allowed variation; all other lines resolve the
        /// variation from ProductId.
        /// </summary>
        public WpVariation SelectedVariation => IsPackageChild ? Product.AllowedVariation : _productIntegrity.GetSelectedVariation(Product, ProductId);

        /// <summary>
        /// Replacing the list raises the totals and discount views. Editing the current list in
        /// place raises nothing, because the setter compares references.
        /// </summary>
        public IList<Discount> Discounts
        {
            get => _discounts;
            set
            {
                if (Equals(Discounts, value))
                {
                    return;
                }
                _discounts = value;
                RaisePropertyChanged(()=> Total);
                RaisePropertyChanged(()=> TaxInclusiveTotal);
                RaisePropertyChanged(()=> ProductDiscountPercentage);
                RaisePropertyChanged(()=> DiscountText);
                RaisePropertyChanged(()=> IsProductDiscounted);
                RaisePropertyChanged(() => Discounts);
            }
        }

        public string BatchNumber
        {
            get => _batchNumber;
            set
            {
                if (string.Equals(_batchNumber, value, StringComparison.Ordinal))
                {
                    return;
                }
                _batchNumber = value;
                RaisePropertyChanged(()=> HasBatchNumber);
                RaisePropertyChanged(()=> IsDefaultLabelVisible);
                RaisePropertyChanged(()=> BatchNumber);
            }
        }

        public bool HasBatchNumber => !string.IsNullOrEmpty(BatchNumber);
        

        /// <summary>
        /// Replacing the list raises the serial-number views. Changes inside the current list raise
        /// nothing.
        /// </summary>
        public IList<string> SerialNumbers
        {
            get => _serialNumbers;
            set
            {
                if (Equals(SerialNumbers, value))
                {
                    return;
                }
                _serialNumbers = value;
                RaisePropertyChanged(()=> FirstSerialNumber);
                RaisePropertyChanged(()=> HasSerialNumber);
                RaisePropertyChanged(()=> IsDefaultLabelVisible);
                RaisePropertyChanged(()=> SerialNumbers);
            }
        }

        /// <summary>
        /// FirstOrDefault and Any throw on a null list, so SerialNumbers must hold a list before
        /// this or HasSerialNumber is read.
        /// </summary>
        public string FirstSerialNumber => SerialNumbers.FirstOrDefault();

        public bool HasSerialNumber => SerialNumbers.Any();

        /// <summary>
        /// Shown when the line has neither a batch nor a serial number.
        /// </summary>
        public bool IsDefaultLabelVisible => !HasBatchNumber && !HasSerialNumber;

        /// <summary>
        /// Fixed in the constructor from the cart type, the document type and the parent's batch
        /// setting.
        /// </summary>
        public virtual bool CanSelectBatches { get; }

        /// <summary>
        /// Both are computed on every read. A package parent with its override set returns the
        /// parent-supplied value instead.
        /// </summary>
        public decimal ProductTaxInclusiveRegularPrice => GetProductTaxInclusiveRegularPrice();
        public decimal ProductTaxInclusiveUnitPrice => GetProductTaxInclusiveUnitPrice();

        /// <summary>
        /// -1 marks "not set by the package parent". Until it is set, the tax-inclusive prices are
        /// computed from this line's own prices.
        /// </summary>
        public decimal ParentProductTaxInclusiveRegularPrice
        {
            get => _parentProductTaxInclusiveRegularPrice;
            set
            {
                if (_parentProductTaxInclusiveRegularPrice == value)
                {
                    return;
                }
                _parentProductTaxInclusiveRegularPrice = value;
                RaisePropertyChanged(()=> ProductTaxInclusiveRegularPrice);
                RaisePropertyChanged(()=> ParentProductTaxInclusiveRegularPrice);
            }
        }

        public decimal ParentProductTaxInclusiveUnitPrice
        {
            get => _parentProductTaxInclusiveUnitPrice;
            set
            {
                if (_parentProductTaxInclusiveUnitPrice == value)
                {
                    return;
                }
                _parentProductTaxInclusiveUnitPrice = value;
                RaisePropertyChanged(()=> ProductTaxInclusiveUnitPrice);
                RaisePropertyChanged(()=> ParentProductTaxInclusiveUnitPrice);
            }
        }

        /// <summary>
        /// Passed to the discount service when pricing. Total and TaxInclusiveTotal are raised
        /// because the custom discount price depends on it.
        /// </summary>
        public bool ShouldDisplayPriceInclusiveOfTax
        {
            get => _shouldDisplayPriceInclusiveOfTax;
            set
            {
                if (_shouldDisplayPriceInclusiveOfTax==value)
                {
                    return;
                }
                _shouldDisplayPriceInclusiveOfTax = value;
                RaisePropertyChanged(()=> Total);
                RaisePropertyChanged(()=> TaxInclusiveTotal);
                RaisePropertyChanged(()=> ShouldDisplayPriceInclusiveOfTax);
                
            }
        }

        public string TaxClass
        {
            get => _taxClass;
            set
            {
                if (string.Equals(_taxClass, value, StringComparison.Ordinal))
                {
                    return;
                }
                _taxClass = value;
                RaisePropertyChanged(()=> TaxClass);
            }
        }

        /// <summary>
        /// Computed on each read. For a package parent with its total set, the read also writes
        /// ParentTaxInclusiveTotal.
        /// </summary>
        public decimal TaxInclusiveTotal => GetTaxInclusiveTotal();
        

        public decimal ParentTaxInclusiveTotal
        {
            get => _parentTaxInclusiveTotal;
            set
            {
                if (_parentTaxInclusiveTotal == value)
                {
                    return;
                }
                _parentTaxInclusiveTotal = value;
                RaisePropertyChanged(()=> TaxInclusiveTotal);
                RaisePropertyChanged(()=> ParentTaxInclusiveTotal);
            }
        }

        /// <summary>
        /// Feeds every tax-inclusive getter and the discount service, so all the totals and
        /// tax-inclusive prices are raised.
        /// </summary>
        public decimal TaxRate
        {
            get => _taxRate;
            set
            {
                if (_taxRate == value)
                {
                    return;
                }
                _taxRate = value;
                RaisePropertyChanged(()=> Total);
                RaisePropertyChanged(()=> TaxInclusiveTotal);
                RaisePropertyChanged(()=> ProductTaxInclusiveRegularPrice);
                RaisePropertyChanged(()=> ProductTaxInclusiveUnitPrice);
                RaisePropertyChanged(()=> TaxRate);
            }
        }

        public string TaxName
        {
            get => _taxName;
            set
            {
                if (string.Equals(_taxName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _taxName = value;
                RaisePropertyChanged(()=> IsTaxNameVisible);
                RaisePropertyChanged(()=> TaxName);
                
            }
        }

        public bool IsTaxNameVisible => !string.IsNullOrEmpty(TaxName);

        /// <summary>
        /// The notification is raised before ChangeStatus so the view sees the new status even if
        /// writing it back to the cart fails.
        /// </summary>
        public LineItemStatus Status
        {
            get => status;
            set
            {
                if (status == value)
                {
                    return;
                }
                status = value;
                RaisePropertyChanged(()=> Status);
                ChangeStatus();
            }
        }

        public string CartItemStatusLabel
        {
            get => _cartItemStatusLabel;
            set
            {
                if (string.Equals(_cartItemStatusLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _cartItemStatusLabel = value;
                RaisePropertyChanged(()=> IsStatusLabelVisible);
                RaisePropertyChanged(() => CartItemStatusLabel);
            }
        }

        public bool IsStatusLabelVisible => !string.IsNullOrEmpty(CartItemStatusLabel);

        /// <summary>
        /// The colour type is derived from the price approval status through WpOrderStatuses.
        /// </summary>
        public string StatusLabelBackgroundColor => GetStatusLabelBackgroundColorType();

        public string Barcode
        {
            get => _barcode;
            set
            {
                if (string.Equals(_barcode, value, StringComparison.Ordinal))
                {
                    return;
                }
                _barcode = value;
                RaisePropertyChanged(()=> HasBarcode);
                RaisePropertyChanged(()=> Barcode);
            }
        }

        /// <summary>
        /// A whitespace-only barcode counts as absent.
        /// </summary>
        public bool HasBarcode => !string.IsNullOrWhiteSpace(Barcode);

        public bool IsRedeemMode
        {
            get => _isRedeemMode;
            set
            {
                if (_isRedeemMode == value)
                {
                    return;
                }
                _isRedeemMode = value;
                RaisePropertyChanged(()=> IsRedeemMode);
            }
        }

        /// <summary>
        /// Forwards to the parent's batch-selection command. The Parent setter raises it, so
        /// bindings see the current parent.
        /// </summary>
        public virtual ICommand SelectBatchCommand => new Command(() => Parent.SelectItemBatchCommand.Execute(this));

        public bool IsPartOfMixedSkuGroup
        {
            get => _isPartOfMixedSkuGroup;
            set
            {
                if (_isPartOfMixedSkuGroup == value)
                {
                    return;
                }
                _isPartOfMixedSkuGroup = value;
                RaisePropertyChanged(()=> IsPartOfMixedSkuGroup);
                
            }
        }

        /// <summary>
        /// Compared by reference. The constructor assigns a copy of the stored line's list.
        /// </summary>
        public IList<int> MixedGroupTagIds
        {
            get => _mixedGroupTagIds;
            set
            {
                if (Equals(MixedGroupTagIds, value))
                {
                    return;
                }
                _mixedGroupTagIds = value;
                RaisePropertyChanged(()=> MixedGroupTagIds);
            }
        }

        public bool IsPriceApprovalNeeded
        {
            get => _isPriceApprovalNeeded;
            set
            {
                if (_isPriceApprovalNeeded == value)
                {
                    return;
                }
                _isPriceApprovalNeeded = value;
                RaisePropertyChanged(()=> IsPriceApprovalNeeded);
            }
        }

        public bool IsPurchaseLimitApprovalNeeded
        {
            get => _isPurchaseLimitApprovalNeeded;
            set
            {
                if (_isPurchaseLimitApprovalNeeded == value)
                {
                    return;
                }
                _isPurchaseLimitApprovalNeeded = value;
                RaisePropertyChanged(()=> IsPurchaseLimitApprovalNeeded);
            }
        }

        /// <summary>
        /// Example: regular 20.00 and unit 15.00 give 5.00. The result is negative when the unit
        /// price exceeds the regular price.
        /// </summary>
        public decimal DefaultDiscountAmount => ProductRegularPrice - ProductUnitPrice;
        /// <summary>
        /// This match is case-sensitive, unlike IsStockCountCart, which ignores case.
        /// </summary>
        public bool IsUpdateProductStockQuantityEnable =>
            !CartName.Contains("take_count_take_order");

        /// <summary>
        /// A null Parent counts as not being a goods received note, so stock stays visible.
        /// </summary>
        public bool IsStockQuantityVisible => Parent?.IsDocumentTypeGoodsReceivedNote != true;

        /// <summary>
        /// Copied from the stored line in the constructor. The tax-inclusive regular price reads
        /// the fixed-price values from CartLineItem, not from these properties.
        /// </summary>
        public bool CompositeComponentDiscountOnRegularPrice
        {
            get => _compositeComponentDiscountOnRegularPrice;
            set
            {
                if (_compositeComponentDiscountOnRegularPrice == value)
                {
                    return;
                }
                _compositeComponentDiscountOnRegularPrice = value;
                RaisePropertyChanged(()=> CompositeComponentDiscountOnRegularPrice);
            }
        }

        public decimal? CompositeComponentFixedPrice
        {
            get => _compositeComponentFixedPrice;
            set
            {
                if (_compositeComponentFixedPrice == value)
                {
                    return;
                }
                _compositeComponentFixedPrice = value;
                RaisePropertyChanged(()=> CompositeComponentFixedPrice);
            }
        }

        public bool IsCompositeComponentFixedPriceProvided
        {
            get => _isCompositeComponentFixedPriceProvided;
            set
            {
                if (_isCompositeComponentFixedPriceProvided == value)
                {
                    return;
                }
                _isCompositeComponentFixedPriceProvided = value;
                RaisePropertyChanged(()=> IsCompositeComponentFixedPriceProvided);
            }
        }

        public decimal? CompositeComponentDiscountAmount
        {
            get => _compositeComponentDiscountAmount;
            set
            {
                if (_compositeComponentDiscountAmount == value)
                {
                    return;
                }
                _compositeComponentDiscountAmount = value;
                RaisePropertyChanged(()=> CompositeComponentDiscountAmount);
            }
        }

        public int BranchId
        {
            get => _branchId;
            set
            {
                if (_branchId == value)
                {
                    return;
                }
                _branchId = value;
                RaisePropertyChanged(()=> BranchId);
                
            }
        }

        /// <summary>
        /// Returned and remaining amounts are copied from the stored line. This class does not
        /// recompute them.
        /// </summary>
        public decimal ReturnedAmount
        {
            get=>_returnedAmount;
            set
            {
                if (_returnedAmount==value)
                {
                    return;
                }
                _returnedAmount = value;
                RaisePropertyChanged(()=> ReturnedAmount);
            }
        }

        public decimal RemainingAmount
        {
            get => _remainingAmount;
            set
            {
                if (_remainingAmount == value)
                {
                    return;
                }
                _remainingAmount = value;
                RaisePropertyChanged(()=> RemainingAmount);
            }
        }

        public bool IsBypassingDocumentBinding
        {
            get => _isBypassingDocumentBinding;
            set
            {
                if (_isBypassingDocumentBinding == value)
                {
                    return;
                }
                _isBypassingDocumentBinding = value;
                RaisePropertyChanged(()=> IsBypassingDocumentBinding);
            }
        }

        public bool IsProductNotVisible
        {
            get => _isProductNotVisible;
            set
            {
                if (_isProductNotVisible == value)
                {
                    return;
                }
                _isProductNotVisible = value;
                RaisePropertyChanged(()=> IsProductNotVisible);
            }
        }

        /// <summary>
        /// Each name is empty when its selection is null, so HasIncoterm and the bindings never see
        /// null.
        /// </summary>
        public string IncotermType => SelectedIncotermType?.Name ?? string.Empty;
        public string IncotermFrom => SelectedIncotermFrom?.Name ?? string.Empty;
        public string IncotermTo => SelectedIncotermTo?.Name ?? string.Empty;
        /// <summary>
        /// True when any of type, from or to has a name.
        /// </summary>
        public bool HasIncoterm => !(string.IsNullOrEmpty(IncotermType) && string.IsNullOrEmpty(IncotermFrom) && string.IsNullOrEmpty(IncotermTo));
        public string DisplayIncoterm => GetDisplayIncotermText();

        /// <summary>
        /// DisplayIncoterm shows only the type's name, so it is raised here but not by the From and
        /// To setters.
        /// </summary>
        public IncotermSelectionItemViewModel SelectedIncotermType
        {
            get => _selectedIncotermType;
            set
            {
                if (Equals(_selectedIncotermType, value))
                {
                    return;
                }
                _selectedIncotermType = value;
                RaisePropertyChanged(()=> IncotermType);
                RaisePropertyChanged(()=> HasIncoterm);
                RaisePropertyChanged(()=> DisplayIncoterm);
                RaisePropertyChanged(()=> SelectedIncotermType);
            }
        }

        public IncotermSelectionItemViewModel SelectedIncotermFrom
        {
            get => _selectedIncotermFrom;
            set
            {
                if (Equals(_selectedIncotermFrom, value))
                {
                    return;
                }
                _selectedIncotermFrom = value;
                RaisePropertyChanged(()=> IncotermFrom);
                RaisePropertyChanged(()=> HasIncoterm);
                RaisePropertyChanged(()=> SelectedIncotermFrom);
            }
        }

        public IncotermSelectionItemViewModel SelectedIncotermTo
        {
            get => _selectedIncotermTo;
            set
            {
                if (Equals(_selectedIncotermTo, value))
                {
                    return;
                }
                _selectedIncotermTo = value;
                RaisePropertyChanged(()=> IncotermTo);
                RaisePropertyChanged(()=> HasIncoterm);
                RaisePropertyChanged(()=> SelectedIncotermTo);
            }
        }

        private string GetDisplayIncotermText()
        {
            // Empty when no incoterm type is selected.
            if (SelectedIncotermType == null)
            {
                return string.Empty;
            }

            return SelectedIncotermType.Name;
        }

        /// <summary>
        /// Compared by reference. The customization path may return the stored line's own model,
        /// changed in place.
        /// </summary>
        public TradeAgreementValidationModel TradeAgreementValidationModel
        {
            get => _tradeAgreementValidationModel;
            set
            {
                if (Equals(_tradeAgreementValidationModel, value))
                {
                    return;
                }
                _tradeAgreementValidationModel = value;
                RaisePropertyChanged(()=> TradeAgreementValidationModel);
            }
        }

        /// <summary>
        /// The V1 path honours isPriceAndTradeAgreementInfoChecked; the V2 path ignores it.
        /// </summary>
        public void UpdateItemInformation(bool isPriceAndTradeAgreementInfoChecked = false)
        {
            if (IsTradeAgreementV2Enabled)
            {
                UpdateItemInformationV2();
            }
            else
            {
                UpdateItemInformationV1(isPriceAndTradeAgreementInfoChecked);
            }
        }

        /// <summary>
        /// Only the V2 path uses the item list, so related lines can be re-priced together.
        /// </summary>
        public void UpdateItemInformation(IList<CartItemViewModel> allCartItems, IList<string> relatedUpdatedCartItemIds = null, bool isPriceAndTradeAgreementInfoChecked = false)
        {
            if (IsTradeAgreementV2Enabled)
            {
                UpdateItemInformationV2(allCartItems, relatedUpdatedCartItemIds);
            }
            else
            {
                UpdateItemInformationV1(isPriceAndTradeAgreementInfoChecked);
            }
        }
        
        /// <summary>
        /// Barcode and stock are refreshed first. Price is recomputed only for lines outside a
        /// mixed-SKU group that are not composites, not package children and not manually
        /// price-edited. Mixed-SKU group lines are re-priced as a group by the parent.
        /// </summary>
        public void UpdateItemInformationV1(bool isPriceAndTradeAgreementInfoChecked = false)
        {
            // Barcode and stock are refreshed before any pricing decision, so they run even on the
            // early return below.
            UpdateProductBarcode();
            UpdateProductStockQuantity();

            var enableMultipleSameSKUTradeAgreement = Settings.CloudSettings.SettingsCart.EnableMultipleSameSKUTradeAgreement;

            if (!IsPartOfMixedSkuGroup)
            {
                if (!Product.IsComposite && !IsPackageChild)
                {
                    if (!IsPriceEdited)
                    {
                        // Without the checked flag no info is fetched and the line is always
                        // treated as changed, so it is always re-priced.
                        var priceAndTradeAgreementInfo = isPriceAndTradeAgreementInfoChecked ? Parent.GetPriceAndTradeAgreementInfo(this) : null;

                        var isTradeAgreementChanged = !isPriceAndTradeAgreementInfoChecked || Parent.IsTradeAgreementChanged(this, priceAndTradeAgreementInfo);

                        // This early return also skips the next-tier text and the purchase-limit
                        // update at the end.
                        if (isPriceAndTradeAgreementInfoChecked && !isTradeAgreementChanged)
                        {
                            return;
                        }
                        
                        // With the same-SKU setting, the parent re-prices every line with this
                        // SKU, not just this one.
                        if (enableMultipleSameSKUTradeAgreement)
                        {
                            Parent.UpdateSameSKUCartItemsPriceAsync(isPriceAndTradeAgreementInfoChecked);
                        }
                        else
                        {
                            // Without the same-SKU setting only this line is re-priced, using the
                            // fetched info when there is any.
                            LineItemPriceExecutor.UpdateProductPrice(this, priceAndTradeAgreementInfo: priceAndTradeAgreementInfo);
                        }

                    } 
                }
                // Runs for every line outside a mixed group, including composites, package
                // children and price-edited lines that skipped re-pricing.
                UpdateNextTierVolumePricingText();
            }
            else
            {
                // Mixed-SKU lines skip the next-tier text. The parent command re-prices the whole
                // group this line belongs to.
                Parent.UpdateMixedGroupCartItemsPriceCommand.Execute(this);
            }

            // Runs on every path except the early return above.
            Parent.UpdateCartItemPurchaseLimitStatusCommand.Execute(this);
        }

        /// <summary>
        /// Unlike V1, V2 has no mixed-group, composite, package-child or edited-price checks here.
        /// It always asks the parent to re-price this line.
        /// </summary>
        public void UpdateItemInformationV2()
        {
            UpdateProductBarcode();
            UpdateProductStockQuantity();

            Parent.UpdateProductPrice(this, true);
            Parent.UpdateCartItemPurchaseLimitStatusCommand.Execute(this);
        }

        /// <summary>
        /// Same steps as the parameterless V2 overload, but the parent also receives the item list
        /// and any ids that were already updated.
        /// </summary>
        public void UpdateItemInformationV2(IList<CartItemViewModel> allCartItems, IList<string> relatedUpdatedCartItemIds = null)
        {
            UpdateProductBarcode();
            UpdateProductStockQuantity();
            
            Parent.UpdateProductPrice(this, allCartItems, relatedUpdatedCartItemIds, true);
            Parent.UpdateCartItemPurchaseLimitStatusCommand.Execute(this);
        }

        private void UpdateNextTierVolumePricingText()
        {
            // Clears the hint when the variation cannot be resolved.
            if (SelectedVariation == null)
            {
                ProductNextTierVolumePricingText = null;
                return;
            }
            // The hint depends on quantity, so V1 recomputes it on each update. It is built from
            // the product, the variation id and the current quantity.
            ProductNextTierVolumePricingText =_productIntegrity.GetNextTierVolumePricingText(Product, SelectedVariation.Id, Quantity);
        }

        private void UpdateProductStockQuantity(Cart cartDetails = null)
        {
            // cartDetails is passed only from the constructor; later refreshes pass null.
            _cart.UpdateCartItemProductStockQuantity(this, CurrentUser, cartDetails);  
        }
        
        /// <summary>
        /// The whole edit runs inside EnsureSingleNavigationAsync from the base class. The executor
        /// receives this item, the cart name and the cart's document type.
        /// </summary>
        private async Task EditPriceRequestAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                await LineItemPriceExecutor.EditPriceRequestAsync(this, CartName, _cart.GetCartDocumentType(CartName));
                // The edited price is written to the stored line before its status, and reward
                // points then follow the new unit price. Coupon deductions are recomputed only
                // when coupons were applied to this line.
                UpdateCartItemPrice();
                UpdateCartItemStatusInCart();
                UpdateRewardPoints();
                Parent.RaiseSelectedSalesReturnCartLineItemPropertyChanged();

                await RaisePropertyChanged(() => ProductUnitPrice);
                await RaisePropertyChanged(() => Total);

                if (!AppliedCoupons.IsNullOrEmpty())
                {
                    Parent.CalculateCouponsDeductionAmount();
                }
            });
        }

        /// <summary>
        /// Raises the labels that a status update changes, together with the discount and reward
        /// texts.
        /// </summary>
        public void UpdateCartItemUi()
        {
            RaisePropertyChanged(() => DiscountText);
                    RaisePropertyChanged(()=> CartItemStatusLabel);
                    RaisePropertyChanged(()=> IsStatusLabelVisible);
                    RaisePropertyChanged(()=> TotalRewardPointsText);
        }

        /// <summary>
        /// Does nothing when the line is no longer in the cart. Discounts is normalised to an empty
        /// list before being stored, so the stored line never receives null discounts.
        /// </summary>
        private void UpdateCartItemPrice()
        {
            try
            {
                // The stored line is fetched again by id and cart name. The four price fields are
                // copied onto it before it is saved.
                var cartItem = _cart.GetCartItemById(CartItemId, CartName);
                if (cartItem == null)
                {
                    return;
                }
                Discounts = Discounts ?? new List<Discount>();
                // Raised explicitly because assigning an unchanged Discounts reference raises
                // nothing.
                RaisePropertyChanged(()=> ProductDiscountPercentage);
                cartItem.Discounts = Discounts;
                cartItem.IsPriceEdited = IsPriceEdited;
                cartItem.ProductRegularPrice = ProductRegularPrice;
                cartItem.ProductUnitPrice = ProductUnitPrice;

                _cart.UpdateCartItem(cartItem, CartName);
            }
            catch (Exception e)
            {
                PrintingService.PrintDebugInfo(e);
            }
        }

        private void UpdateCartItemStatusInCart()
        {
            // Price approval applies only to Sales Order carts, and any other document type clears
            // it before the status is stored. For sales orders the approval fields are copied from
            // CartLineItem.
            if (CartDocumentType != "Sales Order")
            {
                IsPriceApprovalNeeded = false;
                PriceApprovalStatus = null;
                PriceApprovalType = PriceApprovalType.None;
            }
            else
            {
               PriceApprovalStatus = CartLineItem.PriceApprovalStatus;
               PriceApprovalType = CartLineItem.PriceApprovalType;
               IsPriceApprovalNeeded = CartLineItem.IsPriceApprovalNeeded;
            }
            // The cart service stores the status, both approval flags, and the approval status and
            // type together.
            _cart.UpdateCartItemStatus(Status, IsPriceApprovalNeeded, IsPurchaseLimitApprovalNeeded, CartItemId, CartName, PriceApprovalStatus, PriceApprovalType);
            // The label is read back from the stored line after the update so it matches what the
            // cart service saved. A missing line gives an empty label.
            var updatedCartItem = _cart.GetCartItemById(CartItemId, CartName);
            CartItemStatusLabel = updatedCartItem != null ? updatedCartItem.GetStatusString() : string.Empty;
            UpdateCartItemUi();
        }

        private void ToggleItemRemark()
        {
            IsItemRemarkVisible = !IsItemRemarkVisible;
        }

        /// <summary>
        /// Hands the barcode refresh for this item to the cart service.
        /// </summary>
        private void UpdateProductBarcode()
        {
            _cart.UpdateCartItemProductBarcode(this);
        }

        /// <summary>
        /// Composite parents in edit mode ask the reward service; otherwise they sum their package
        /// items, which must be up to date first. Composite children in edit mode keep their
        /// current points. Composite children otherwise hold points for their whole quantity, e.g.
        /// 2 points per unit × 3 units = 6.
        /// </summary>
        public void UpdateRewardPoints()
        {
            if (IsRewardAvailable)
            {
                if (Product.IsComposite)
                {
                    RewardPoints = IsEditMode
                        ? _reward.GetRewardPointsForBundle(Product, ProductUnitPrice, IsEditMode)
                        : PackageItems.Sum(i => i.RewardPoints);
                }
                else
                if (IsEditMode && IsCompositeChild)
                {
                    return;
                }
                else
                {
                    // Bundles use the bundle lookup with the edit-mode flag. Other lines use the
                    // variation's rule at the current unit price.
                    RewardPoints = Product.IsBundle
                     ? _reward.GetRewardPointsForBundle(Product, ProductUnitPrice, IsEditMode)
                     : _reward.GetRewardPoints(SelectedVariation, ProductUnitPrice);
                    if(IsCompositeChild)
                        RewardPoints *= Quantity;
                    }


            }
            
            // Negative points are clamped to 0. This also runs when rewards are unavailable and
            // the points were not recomputed.
            RewardPoints = RewardPoints < 0 ? 0 : RewardPoints;

        }

        /// <summary>
        /// Property names are matched as strings. Renaming one of these properties without updating
        /// this list silently stops its changes from being emitted. Each subscription adds its own
        /// PropertyChanged handler and removes it on dispose.
        /// </summary>
        public virtual IObservable<EventPattern<PropertyChangedEventArgs>> GetObservable()
        {
            // ProductUnitPrice is emitted even when it is raised without a value change, as
            // ChangeQuantity does after re-pricing.
            return Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(ev =>
                    PropertyChanged += ev, ev => PropertyChanged -= ev)
                .Where(x => x.EventArgs.PropertyName == "ProductRegularPrice" ||
                            x.EventArgs.PropertyName == "ProductUnitPrice" || x.EventArgs.PropertyName == "Quantity" ||
                            x.EventArgs.PropertyName == "Remark" || x.EventArgs.PropertyName == "ShippingAddress"
                            || x.EventArgs.PropertyName == "BatchNumber" || x.EventArgs.PropertyName  == "SelectedIncotermType" ||
                            x.EventArgs.PropertyName == "SelectedIncotermFrom" || x.EventArgs.PropertyName == "SelectedIncotermTo");
        }
        
        private bool _isPriceRelatedInformationDisabled;
        private bool _isItemRemarkVisible;
        /// <summary>
        /// Starts white. Reading ProductLicenseWarningColor for a warn or block mechanism changes
        /// it, and nothing in this class sets it back to white.
        /// </summary>
        private Color _cartItemBackgroundColor = Color.White;

        /// <summary>
        /// Raises every property that depends on CanViewPrice, because CanViewPrice is recomputed
        /// on each read.
        /// </summary>
        public bool IsPriceRelatedInformationDisabled
        {
            get => _isPriceRelatedInformationDisabled;
            set
            {
                if (_isPriceRelatedInformationDisabled == value)
                {
                    return; 
                }

                _isPriceRelatedInformationDisabled = value;
                RaisePropertyChanged(()=> CanViewPrice);
                RaisePropertyChanged(()=> IsProductBaseUnitPriceVisible);
                RaisePropertyChanged(()=> IsRewardAvailable);
                RaisePropertyChanged(()=> IsProductDiscounted);
                RaisePropertyChanged(()=> IsPriceRelatedInformationDisabled);
            }
        }
        
        /// <summary>
        /// Price is hidden for price-disabled lines, direct B2C, minimum-stock-holding carts and
        /// submission carts before the base rule is consulted.
        /// </summary>
        public override bool CanViewPrice
        {
            get
            {
                if (IsPriceRelatedInformationDisabled)
                {
                    return false;
                }

                if (IsDirectB2C)
                {
                    return false;
                }

                if (BaseCatalogProductItemViewModel.IsMinimumStockHoldingCart(this))
                {
                    return false;
                }

                if (UiUtils.IsSubmissionCart(this))
                {
                    return false;
                }
                
                // The base rule decides only when none of the checks above apply.
                return base.CanViewPrice;
            }
        }

        public bool IsStockCountCart
        {
            get
            {
                // A null CartName is treated as empty. Matching ignores case, so "StockCount" and
                // "stockcount" both count.
                var upper = CartName ?? "";
                if (upper.Contains("take_count_take_order", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                return upper.Equals("StockCount", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Hidden for stock-count carts and whenever the edit-cart UI is enabled.
        /// </summary>
        public bool IsUomAndQuantityRowVisible => !IsStockCountCart && !EnableEditCartItemUI;

        /// <summary>
        /// Both properties use the same minimum-stock-holding check on this item.
        /// </summary>
        private bool IsMinimumStockHoldingCart => BaseCatalogProductItemViewModel.IsMinimumStockHoldingCart(this);
        private bool CanAddLineItemRemarkForCartName => BaseCatalogProductItemViewModel.IsMinimumStockHoldingCart(this);
        public string CartName { get; }
        /// <summary>
        /// The icon choice is left to the catalog view model helper, which receives this item.
        /// </summary>
        public string AddToCartIcon => BaseCatalogProductItemViewModel.GetAddToCartIcon(this);

        /// <summary>
        /// Constants for cart lines: the first option index and a populated quantity are always
        /// reported.
        /// </summary>
        public int StockCountSelectedVisibleAttributeOptionIndex => 0;

        public bool IsStockCountQuantityPopulated => true;

        public decimal StockCountQuantity { get; }

        public string StockCountSelectedAttributeOption { get;  }
        /// <summary>
        /// Formats the AppResource text with the total points as its only argument.
        /// </summary>
        public string TotalRewardPointsText => string.Format(AppResource.CurrentCustomerPointsFormat, TotalRewardPoints);
        
        public bool IsSubmissionCart { get; }

        private decimal _totalRewardPoints;
        private string _serialNumber;

        /// <summary>
        /// Private setter. Only the constructor and ChangeQuantity update it, through
        /// CalculateTotalRewardPoints.
        /// </summary>
        public decimal TotalRewardPoints
        {
            get => _totalRewardPoints;
            private set
            {
                if (_totalRewardPoints==value)
                {
                    return;
                }

                _totalRewardPoints = value;
                RaisePropertyChanged(()=> TotalRewardPointsText);
                RaisePropertyChanged(()=> TotalRewardPoints);
            }
        }
        protected ILineItemPriceExecutor LineItemPriceExecutor { get; }
        public WpPointConfiguration PointConfiguration { get; }
        /// <summary>
        /// Starts empty. EditPriceRequestAsync recalculates coupon deductions only when this list
        /// has entries.
        /// </summary>
        public IList<AppliedCoupon> AppliedCoupons { get; } = new List<AppliedCoupon>();

        public Color CartItemBackgroundColor
        {
            get => _cartItemBackgroundColor;
            set
            {
                if (_cartItemBackgroundColor == value)
                {
                    return;
                }

                _cartItemBackgroundColor = value;
                RaisePropertyChanged(() => CartItemBackgroundColor);
            }
        }

        /// <summary>
        /// Looked up from the cart service on every read.
        /// </summary>
        private string CartDocumentType => GetCartDocumentType();
        
        /// <summary>
        /// Needs a group match, a licence-tracking status for this cart's document type and the
        /// product-licence setting. Each read looks up the document type again through the cart
        /// service.
        /// </summary>
        public bool IsProductLicenseStatusVisible =>
            IsProductGroupMatch && DocumentType.ProductLicenseDocumentStatuses.Any(i =>
                i.Contains(CartDocumentType)) && Settings.CloudSettings.Product.EnableProductLicense;
        
        public bool IsProductLicenseExpiryDateVisible =>
            ProductLicenseExpiryDate.HasValue && IsProductLicenseStatusVisible;
        /// <summary>
        /// Compares against the localised resource texts, so it relies on
        /// ProductLicenseStatusString returning exactly those resources.
        /// </summary>
        public bool IsProductLicenseWarningVisible =>
            IsProductLicenseStatusVisible &&
            SelectedProductGroupMatchModel != null &&
            !string.IsNullOrEmpty(SelectedProductGroupMatchModel.Mechanism) &&
            (ProductLicenseStatusString.Contains(AppResource.ExpiredLicense) ||
             ProductLicenseStatusString.Contains(AppResource.NoLicense));

        /// <summary>
        /// Matches any mechanism containing "block", while the colour switch treats only an exact
        /// "block" as danger.
        /// </summary>
        public bool IsProductLicenseBlocked =>
            SelectedProductGroupMatchModel != null &&
            !string.IsNullOrEmpty(SelectedProductGroupMatchModel.Mechanism) &&
            SelectedProductGroupMatchModel.Mechanism.Contains("block");
        
        public Color ProductLicenseWarningColor
        {
            get
            {
                // Reading this colour also sets CartItemBackgroundColor for the warn and block
                // mechanisms, so the background updates only once the colour has been read.
                return SelectedProductGroupMatchModel != null
                    ? GetProductLicenseWarningColor(SelectedProductGroupMatchModel)
                    : Color.Transparent;
            }
        }

        /// <summary>
        /// Setting the date raises every derived licence view, including the warning colour, whose
        /// read may change CartItemBackgroundColor.
        /// </summary>
        public DateTime? ProductLicenseExpiryDate
        {
            get => _productLicenseExpiryDate;
            set
            {
                if (Equals(ProductLicenseExpiryDate, value))
                {
                    return;
                }

                _productLicenseExpiryDate = value;
                RaisePropertyChanged(() => IsProductLicenseExpiryDateVisible);
                RaisePropertyChanged(() => IsProductLicenseExpired);
                RaisePropertyChanged(() => ProductLicenseStatusString);
                RaisePropertyChanged(() => IsProductLicenseWarningVisible);
                RaisePropertyChanged(() => ProductLicenseWarningColor);
                RaisePropertyChanged(() => ProductLicenseExpiryDateString);
                RaisePropertyChanged(() => ProductLicenseExpiryDate);
            }
        }

        public ProductLicenseModel SelectedProductLicense
        {
            get => _selectedProductLicense;
            set
            {
                if (Equals(_selectedProductLicense, value))
                {
                    return;
                }

                _selectedProductLicense = value;
                RaisePropertyChanged(() => SelectedProductLicense);
            }
        }

        /// <summary>
        /// A missing expiry date counts as expired. Only dates are compared, so a licence whose
        /// expiry date is today is still active; it counts as expired from the next day.
        /// </summary>
        public bool IsProductLicenseExpired => !ProductLicenseExpiryDate.HasValue ||
                                               ProductLicenseExpiryDate.Value.Date < DateTime.Now.Date;

        /// <summary>
        /// The "/" in this format is the current culture's date separator, so some devices show '.'
        /// or '-' instead.
        /// </summary>
        public string ProductLicenseExpiryDateString =>
            !ProductLicenseExpiryDate.HasValue
                ? string.Empty
                : string.Format(AppResource.ValidTillToDate,
                    ProductLicenseExpiryDate.Value.ToString("dd/MM/yyyy"));

        /// <summary>
        /// Active when the expiry date is today or later; later dates give ExpiredLicense only once
        /// that day has passed.
        /// </summary>
        public string ProductLicenseStatusString
        {
            get
            {
                // No group match or no expiry date gives NoLicense before expiry is checked.
                if (!IsProductGroupMatch || !ProductLicenseExpiryDate.HasValue)
                {
                    return AppResource.NoLicense;
                }

                if (!IsProductLicenseExpired)
                {
                    return AppResource.ActiveLicense;
                }

                return AppResource.ExpiredLicense;
            }
        }

        /// <summary>
        /// Set by the licence lookup at the end of the constructor. A change raises every licence
        /// view that checks for a match.
        /// </summary>
        public bool IsProductGroupMatch
        {
            get => _isProductGroupMatch;
            set
            {
                if (_isProductGroupMatch == value)
                {
                    return;
                }

                _isProductGroupMatch = value;
                RaisePropertyChanged(() => IsProductLicenseStatusVisible);
                RaisePropertyChanged(() => IsProductLicenseExpiryDateVisible);
                RaisePropertyChanged(() => IsProductLicenseWarningVisible);
                RaisePropertyChanged(() => ProductLicenseWarningColor);
                RaisePropertyChanged(() => ProductLicenseStatusString);
                RaisePropertyChanged(() => IsProductGroupMatch);
            }
        }

        /// <summary>
        /// The matched licence type. Its Mechanism decides warning visibility, colour and blocking.
        /// </summary>
        public ProductLicenseTypeModel SelectedProductGroupMatchModel
        {
            get => _selectedProductGroupMatchModel;
            set
            {
                if (Equals(_selectedProductGroupMatchModel, value))
                {
                    return;
                }

                _selectedProductGroupMatchModel = value;
                RaisePropertyChanged(() => IsProductLicenseWarningVisible);
                RaisePropertyChanged(() => ProductLicenseWarningColor);
                RaisePropertyChanged(() => IsProductLicenseBlocked);
                RaisePropertyChanged(() => SelectedProductGroupMatchModel);
            }
        }

        /// <summary>
        /// Starts as an empty list, so the constructor's AddRange has a target. A replacement list
        /// is compared by reference.
        /// </summary>
        public IList<ProductLicenseTypeModel> AvailableProductLicenses
        {
            get => _availableProductLicenses;
            set
            {
                if (Equals(AvailableProductLicenses, value))
                {
                    return;
                }

                _availableProductLicenses = value;
                RaisePropertyChanged(() => AvailableProductLicenses);
            }
        }

        /// <summary>
        /// Returns an empty string when the cart service knows no document type for this cart.
        /// </summary>
        private string GetCartDocumentType()
        {
            var cartDocumentType = string.Empty;
            // A null or empty CartName falls back to the main cart's document type.
            if (string.IsNullOrEmpty(CartName))
            {
                cartDocumentType = _cart.GetCartDocumentType("MainCart");
                if (string.IsNullOrEmpty(cartDocumentType))
                {
                    return string.Empty;
                }
                return cartDocumentType;
            }

            cartDocumentType = _cart.GetCartDocumentType(CartName);
            if (string.IsNullOrEmpty(cartDocumentType))
            {
                return string.Empty;
            }

            return cartDocumentType;
        }

        /// <summary>
        /// Passes the current values in and assigns all four results back. IsProductGroupMatch is
        /// set first, and each setter raises its dependent licence properties.
        /// </summary>
        private void GetProductLicenseExpiryDate(WpUser selectedUser, WpProduct selectedProduct)
        {
            // The service receives the current values as well as returning new ones. For a new
            // item these are still their defaults.
            var licenseVariable = _productIntegrity.GetProductLicenseExpiryDate(selectedUser, selectedProduct, AvailableProductLicenses,
                IsProductGroupMatch, ProductLicenseExpiryDate, SelectedProductLicense, SelectedProductGroupMatchModel);
            IsProductGroupMatch = licenseVariable.IsProductGroupMatch;
            ProductLicenseExpiryDate = licenseVariable.ProductLicenseExpiryDate;
            SelectedProductLicense = licenseVariable.SelectedProductLicense;
            SelectedProductGroupMatchModel = licenseVariable.SelectedProductGroupMatchModel;
        }

        private Color GetProductLicenseWarningColor(ProductLicenseTypeModel selectedProductGroupMatchModel)
        {
            // Visibility is checked first, so a warning that is not visible stays white even for a
            // block mechanism.
            if (!IsProductLicenseWarningVisible)
            {
                return Color.White;
            }
            if (selectedProductGroupMatchModel == null)
            {
                return Color.White;
            }
            
            var mechanism = selectedProductGroupMatchModel.Mechanism;
            if(string.IsNullOrEmpty(mechanism))
            {
                return Color.White;
            }
            // Exact, case-sensitive match. Only "warn" and "block" change the colours, and any
            // other mechanism gives white.
            switch (mechanism)
            {
                case "warn":
                    CartItemBackgroundColor = ColorStyle.LightWarningColor;
                    return ColorStyle.WarningColor;
                case "block":
                    CartItemBackgroundColor = ColorStyle.LightDangerColor;
                    return ColorStyle.Danger;
                default:
                    return Color.White;
            }
        }

        TradeAgreementValidationModel GetDefaultTradeAgreementValidationIncoterm(CartViewModel cartViewModel, CartLineItem cartLineItem, IncotermModel documentLevelIncoterm = null)
        {
            // Without a trade agreement service no validation model is built.
            if (_tradeAgreementService != null)
            {
                return _tradeAgreementService.GetDefaultTradeAgreementValidationIncoterm(cartViewModel, cartLineItem, documentLevelIncoterm);
            }
            return null;
        }
        /// <summary>
        /// Returns null without cart details or when incoterms are disabled for the site. An
        /// existing model on the stored line is reused and changed in place, so the document-level
        /// incoterm, cart name and document type overwrite whatever it held.
        /// </summary>
        TradeAgreementValidationModel GetDefaultTradeAgreementValidationIncoterm(CartLineItem cartLineItem, Cart cartDetails, IncotermModel documentLevelIncoterm = null)
        {
            if (cartDetails == null)
            {
                return null;
            }

            var isIncotermEnabled = Settings.CloudSettings.Site?.Incoterm?.IsEnabled == true;
            if (!isIncotermEnabled)
            {
                return null;
            }
            
            var cartName = cartDetails.CartName;
            var cartDocumentType = cartDetails.DocumentType;
            var incoterm = documentLevelIncoterm;
            // Reused when present, so the stored line and this item share the same model object.
            var tradeAgreementValidationModel = cartLineItem.TradeAgreementValidationModel;


            if (tradeAgreementValidationModel == null)
            {
                return new TradeAgreementValidationModel  
                {
                    SelectedIncoterm = incoterm,
                    CartName = cartName,
                    CartDocumentType = cartDocumentType
                };
            }
            
            tradeAgreementValidationModel.SelectedIncoterm = incoterm;
            tradeAgreementValidationModel.CartName = cartName;
            tradeAgreementValidationModel.CartDocumentType = cartDocumentType;
            return tradeAgreementValidationModel;
        }

        private decimal GetCompositePackageProductPrice(decimal quantity)
        {
            var productUnitPrice = CartLineItem.ProductUnitPrice;
            if (CartLineItem == null)
            {
                return productUnitPrice * quantity;
            }

            // For a package, composite or bundle parent, the price is the sum over children of
            // child unit price × requested quantity × suggested quantity. Example: with a requested
            // quantity of 2, child A
            // suggested 3 at 1.50 and child B suggested 1 at 4.00 give 9.00 + 8.00 = 17.00.
            if (CartLineItem.IsParent || CartLineItem.IsCompositeParent || CartLineItem.IsBundleParent)
            {
                decimal totalCompositePrice = default;
                // Iterates the stored line's PackageChildren. An empty list gives 0.
                foreach (var component in CartLineItem.PackageChildren)
                {
                    // Composite children use the composite suggested quantity, and all other
                    // children use the bundle suggested quantity.
                    var suggestedQuantity = component.IsCompositeChild
                        ? component.CompositeComponentSuggestedQuantity
                        : component.BundleComponentSuggestedQuantity;
                    
                    var kitQuantity = quantity;
                    var componentQuantity = kitQuantity * suggestedQuantity;

                    totalCompositePrice += component.ProductUnitPrice * componentQuantity;
                }

                return totalCompositePrice;
            }
            return productUnitPrice * quantity;
        }

        /// <summary>
        /// Get Product price and total
        /// </summary>
        /// <param name="isProductPriceTotalVisible">To indicate price needs to multiplied by quantity or not</param>
        /// <returns>Product price </returns>
        public decimal GetProductPrice(bool isProductPriceTotalVisible = false)
        {
            var newProductPrice = 0m;
            // Quantity 1 yields the unit price; the line total uses the current Quantity.
            var quantity = isProductPriceTotalVisible ? Quantity : 1;
            // The plain and custom-discount paths start from the stored line's unit price, not
            // from ProductUnitPrice.
            var price = CartLineItem.ProductUnitPrice;
            // Any parent or child flag on the stored line sends pricing through the component sum,
            // or excludes the line from custom discounts.
            var isPackageOrCompositeOrBundleChild = CartLineItem.IsParent || CartLineItem.IsChild || CartLineItem.IsCompositeParent ||
                                                    CartLineItem.IsCompositeChild || CartLineItem.IsBundleParent || CartLineItem.IsBundleChild;
            // A zero quantity gives 0 before any discount logic runs.
            if (quantity == 0)
            {
                return newProductPrice;
            }
            // Custom discounts apply only to standalone lines. Package, composite and bundle
            // parents and children are priced from their components instead.
            if (IsCustomDiscountEnable &&
                !isPackageOrCompositeOrBundleChild)
            {
                // A missing regular price (0) falls back to the stored unit price. For example,
                // regular 0 and unit 12.50 use 12.50 as the base for discounts.
                var regularPrice = 
                    ProductRegularPrice == 0 && price > 0 ? 
                        price : ProductRegularPrice;
                newProductPrice =
                    _lineItemDiscountService.GetCustomDiscountedNewPrice(Discounts,
                        regularPrice, Product, ShouldDisplayPriceInclusiveOfTax,
                        TaxRate, CurrencySymbol, quantity, !isProductPriceTotalVisible);
                return newProductPrice;
            }

            // Reached only when the custom discount is off for a package, composite or bundle
            // line. It is priced from its children at the requested quantity.
            if (isPackageOrCompositeOrBundleChild)
            {
                newProductPrice = GetCompositePackageProductPrice(quantity);
                return newProductPrice;
            }
            // Plain lines multiply directly, e.g. 12.50 × 4 = 50.00.
            newProductPrice = price * quantity;
            return newProductPrice;
        }

        /// <summary>
        /// Expresses the gap between the regular and unit price as a single percentage discount.
        /// </summary>
        public List<Discount> GetPackageParentDiscount()
        {
            // Uses the same percentage as DefaultDiscountPercentage, computed from the regular and
            // unit prices. The list always holds one entry, even when that percentage is 0.
            var discountPercentage = _productIntegrity.CalculateDefaultDiscountPercentage(ProductRegularPrice, ProductUnitPrice);
            
            var discounts = new List<Discount>();
            var discount = new Discount
            {
                Type = "percentage",
                Value = discountPercentage
            };
            discounts.Add(discount);
            return discounts;
        }

        private decimal GetProductTaxInclusiveRegularPrice()
        {
            // Math.Abs(x + 1) > 0 holds for every value except the -1 sentinel. For example, 0
            // gives 1 and passes, while -1 gives 0 and falls through.
            if (IsPackageParent && Math.Abs(ParentProductTaxInclusiveRegularPrice + 1) > 0)
            {
                return ParentProductTaxInclusiveRegularPrice;
            }
            // A missing fixed price gives 0.
            if (CartLineItem.IsCompositeComponentFixedPriceProvided)
            {
                return CartLineItem.CompositeComponentFixedPrice ?? default;
            }
            // Otherwise tax is added to the regular price at this line's rate.
            return TaxUtil.GetTaxInclusivePrice(ProductRegularPrice, TaxRate);
        }

        private decimal GetProductTaxInclusiveUnitPrice()
        {
            // Same sentinel rule as the regular price, written as a direct comparison with -1.
            if (IsPackageParent && ParentProductTaxInclusiveUnitPrice != -1)
            {
                return ParentProductTaxInclusiveUnitPrice;
            }

            // Otherwise tax is added to ProductUnitPrice at this line's rate. A tax-exempt rate of
            // 0 leaves the price unchanged.
            return TaxUtil.GetTaxInclusivePrice(ProductUnitPrice, TaxRate);
        }

        private decimal GetTaxInclusiveTotal()
        {
            // Once a package-parent total has been set (anything but -1), it is recomputed on
            // every read from the children's tax-inclusive unit prices times quantity and stored
            // back. The setter's equality check ends the notification it raises when the value has
            // not moved. Example: children at 5.50 × 2 and 3.00 × 1 give 14.00.
            if (IsPackageParent && ParentTaxInclusiveTotal != -1)
            {
                return ParentTaxInclusiveTotal = PackageItems.Sum(i => i.ProductTaxInclusiveUnitPrice * i.Quantity);
            }

            // Otherwise tax is added to the whole line total.
            return TaxUtil.GetTaxInclusivePrice(Total, TaxRate);
        }

        /// <summary>
        /// Starts as a new, empty model, so readers get a non-null value until it is replaced.
        /// </summary>
        private CartItemRelatedModel _cartItemRelatedModel = new CartItemRelatedModel();
        private bool _isTradeAgreementV2Enabled;
        
        public CartItemRelatedModel CartItemRelatedModel
        {
            get => _cartItemRelatedModel;
            set
            {
                if (Equals(_cartItemRelatedModel, value))
                {
                    return;
                }

                _cartItemRelatedModel = value;
                RaisePropertyChanged(() => CartItemRelatedModel);
            }
        }
        
        /// <summary>
        /// Set from site settings in the constructor. Quantity changes, IsChangeQuantityValid and
        /// UpdateItemInformation all check it.
        /// </summary>
        public bool IsTradeAgreementV2Enabled
        {
            get => _isTradeAgreementV2Enabled;
            set
            {
                if (_isTradeAgreementV2Enabled == value)
                {
                    return; 
                }

                _isTradeAgreementV2Enabled = value;
                RaisePropertyChanged(()=> IsTradeAgreementV2Enabled);
            }
        }

        /// <summary>
        /// Rebuilds the stored line from this view model's current values and makes it the new
        /// CartLineItem, which raises the total properties, then saves it.
        /// </summary>
        public void UpdateCartLineItem()
        {
            var cartItemViewModel = this;
            // The cart service merges the stored line, fetched by id and cart name, with this
            // item's values and the parent's selected user.
            var oldCartItem = _cart.GetCartItemById(cartItemViewModel.CartItemId, CartName);
            var updatedCartItem = _cart.GetUpdatedCartItemFromCartItemViewModelData(cartItemViewModel, oldCartItem, Parent.SelectedUser);
            // The new line is assigned first, which raises the totals, and is then saved to the
            // cart.
            cartItemViewModel.CartLineItem = updatedCartItem;
            _cart.UpdateCartItem(updatedCartItem, CartName);
        }
        
        public PriceApprovalType PriceApprovalType
        {
            get => _priceApprovalType;
            set
            {
                if (_priceApprovalType == value)
                {
                    return;
                }

                _priceApprovalType = value;
                RaisePropertyChanged(()=> PriceApprovalType);
            }
        }
        
        private PriceApprovalStatusModel _priceApprovalStatus;
        private PriceApprovalType _priceApprovalType;
        private DateTime? _productLicenseExpiryDate;
        private ProductLicenseModel _selectedProductLicense;
        private bool _isProductGroupMatch;
        private ProductLicenseTypeModel _selectedProductGroupMatchModel;
        private IList<ProductLicenseTypeModel> _availableProductLicenses = new List<ProductLicenseTypeModel>();

        public PriceApprovalStatusModel PriceApprovalStatus
        {
            get => _priceApprovalStatus;
            set
            {
                if (Equals(_priceApprovalStatus, value))
                {
                    return;
                }

                _priceApprovalStatus = value;
                // The label colour is derived from the approval status, so it is raised with it.
                RaisePropertyChanged(()=> StatusLabelBackgroundColor);
                RaisePropertyChanged(() => PriceApprovalStatus);
            }
        }

        private string GetStatusLabelBackgroundColorType()
        {
            return WpOrderStatuses.GetStatusLabelBackgroundColorType(PriceApprovalStatus);
        }

        /// <summary>
        /// A single serial number held apart from the SerialNumbers list. FirstSerialNumber reads
        /// the list, not this property.
        /// </summary>
        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                if (string.Equals(_serialNumber, value, StringComparison.Ordinal))
                {
                    return;
                }
                _serialNumber = value;
                RaisePropertyChanged(()=> SerialNumber);
            }
        }
    }
}
