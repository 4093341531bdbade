/*
 * Abstract view model for one catalog product line. It holds the line's services and its price,
 * tax, discount, reward, licence and approval state, and raises property-change notifications so
 * bound views refresh. The constructor wires the services, resolving session and database from the
 * MvvmCross container when they are not passed. It then derives permissions and tax values from
 * settings and the selected customer, and finally loads licence match state. Values such as
 * tax-inclusive prices, default discount and licence visibility are computed on every read, and
 * the setters of their inputs re-raise them. Price updates are delegated to an
 * ILineItemPriceExecutor that receives this view model, and option changes run through virtual
 * hooks that derived types override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.SharedLibrary.Services;
using MvvmCross;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels
{
    /// <summary>
    /// Implements ILineItemViewModel so the price executor can read and write this item as a line.
    /// Product, SelectedVariation, Settings, ProductIntegrity, CanViewPrice, Quantity, SelectedUser
    /// and the UOM members are not declared here and are inherited. Most setters below compare
    /// first and return on an equal value, so assigning the same value raises no notification.
    /// </summary>
    public abstract class CatalogProductItemViewModel : BaseCatalogProductItemViewModel, ILineItemViewModel
    {
        /// <summary>
        /// Protected constant for derived types; nothing in this class reads it.
        /// </summary>
        protected const int MaxVolumePricingInformationToShowCount = 3;
        /// <summary>
        /// Backing fields for the services. Each is exposed through a protected property whose
        /// setter raises a notification only when the new reference differs under object.Equals.
        /// </summary>
        private ITaxService _tax;
        private ILineItemPriceExecutor _lineItemPriceExecutor;
        private IRewardService _rewardService;
        private IProductManagerService _productManager;
        private ICartIntegrityService _cartIntegrityService;
        private ISessionService _sessionService;
        private IDatabaseService _databaseService;
        /// <summary>
        /// -1 means no parent price has been pushed in yet. The tax-inclusive getters test for
        /// exactly -1, so these fields must start at -1 rather than zero, or a composite line would
        /// show a zero price.
        /// </summary>
        private decimal _parentProductTaxInclusiveRegularPrice = -1;
        private decimal _parentProductTaxInclusiveUnitPrice = -1;

        /// <summary>
        /// TaxRate and TaxName are read from this service once, in the constructor. Replacing the
        /// service later does not recompute them.
        /// </summary>
        protected ITaxService Tax
        {
            get => _tax;
            set
            {
                if (Equals(_tax, value))
                    return;

                _tax = value;
                RaisePropertyChanged(() => Tax);
            }
        }

        /// <summary>
        /// Receives this view model itself in UpdateProductPrice and UpdateLineItemPrices. It must
        /// be set before SelectedVisibleAttributeOptionChanged runs its no-variation branch or
        /// SubscribeToPriceChanges is called.
        /// </summary>
        protected ILineItemPriceExecutor LineItemPriceExecutor
        {
            get => _lineItemPriceExecutor;
            set
            {
                if (Equals(_lineItemPriceExecutor, value))
                    return;

                _lineItemPriceExecutor = value;
                RaisePropertyChanged(() => LineItemPriceExecutor);
            }
        }

        protected IRewardService RewardService
        {
            get => _rewardService;
            set
            {
                if (Equals(_rewardService, value))
                    return;

                _rewardService = value;
                RaisePropertyChanged(() => RewardService);
            }
        }

        protected IProductManagerService ProductManager
        {
            get => _productManager;
            set
            {
                if (Equals(_productManager, value))
                    return;

                _productManager = value;
                RaisePropertyChanged(() => ProductManager);
            }
        }

        /// <summary>
        /// CartDocumentType is looked up through this service, so replacing it re-raises every
        /// licence property that depends on the document type.
        /// </summary>
        protected ICartIntegrityService CartIntegrityService
        {
            get => _cartIntegrityService;
            set
            {
                if (Equals(_cartIntegrityService, value))
                    return;

                _cartIntegrityService = value;
                RaisePropertyChanged(() => CartDocumentType);
                RaisePropertyChanged(() => IsProductLicenseStatusVisible);
                RaisePropertyChanged(() => IsProductLicenseExpiryDateVisible);
                RaisePropertyChanged(() => IsProductLicenseWarningVisible);
                RaisePropertyChanged(() => ProductLicenseWarningColor);
                RaisePropertyChanged(() => CartIntegrityService);
            }
        }

        /// <summary>
        /// Read in the constructor for the selected customer's tax exemption and for the supplier
        /// used to load available licences.
        /// </summary>
        protected ISessionService SessionService
        {
            get => _sessionService;
            set
            {
                if (Equals(_sessionService, value))
                    return;

                _sessionService = value;
                RaisePropertyChanged(() => SessionService);
            }
        }

        protected IDatabaseService DatabaseService
        {
            get => _databaseService;
            set
            {
                if (Equals(_databaseService, value))
                    return;

                _databaseService = value;
                RaisePropertyChanged(() => DatabaseService);
            }
        }

        /// <summary>
        /// Builds a per-product message key by appending Product.Id to a fixed prefix. For a
        /// product with Id 42 the result is "LineItemPriceEdited Prefix42" without the space, that
        /// is LineItemPriceEditedPrefix42.
        /// </summary>
        protected string PriceChangeMessage
        {
            get
            {
                return $"LineItemPriceEditedPrefix{Product.Id}";
            }
        }

        /// <summary>
        /// Settings, Product and CanViewPrice are read right after the base constructor runs, so
        /// they depend on the product, settings and selected user that were handed to it. The
        /// optional parameters default to null. cartName becomes an empty string and
        /// tradeAgreementValidationModel stays null.
        /// </summary>
        public CatalogProductItemViewModel(WpProduct product,
                                           int branchId,
                                           WpUser selectedUser,
                                           bool canEditPrice,
                                           bool canViewPriceHistory,
                                           ITaxService tax,
                                           ILineItemPriceExecutor lineItemPriceExecutor,
                                           IRewardService rewardService,
                                           ISettingsService settings,
                                           IProductIntegrityService productIntegrity,
                                           IProductManagerService productManager,
                                           ICartIntegrityService cartIntegrity = null,
                                           ISessionService sessionService = null,
                                           IDatabaseService databaseService = null,
                                           string cartName = null,
                                           TradeAgreementValidationModel tradeAgreementValidationModel = null) : base(product, branchId, selectedUser, productIntegrity, settings)
        {
            // Assigning through the properties rather than the fields means each setter's change
            // notification fires during construction.
            Tax = tax;
            LineItemPriceExecutor = lineItemPriceExecutor;
            RewardService = rewardService;
            ProductManager = productManager;
            // CartIntegrityService may be null. CartDocumentType and every licence-visibility
            // property built on it call into it without a null check, so reading those properties
            // on an item built without one will throw.
            CartIntegrityService = cartIntegrity;
            // SessionService must be resolved before the tax-exempt check and the licence lookup
            // below, because both read it. Callers that pass null get the container instance.
            SessionService = sessionService ?? Mvx.IoCProvider.Resolve<ISessionService>();
            DatabaseService = databaseService ?? Mvx.IoCProvider.Resolve<IDatabaseService>();

            // Copied once from settings, so a later change to the setting is not picked up by this
            // item.
            CurrencySymbol = Settings.CurrencySymbol;
            // Price editing and price history are only granted when the user can also view prices.
            // Passing true alone is not enough.
            CanEditPrice = canEditPrice && CanViewPrice;
            CanViewPriceHistory = canViewPriceHistory && CanViewPrice;
            // When this is false, CalculateRewardPoints returns early and RewardPoints is never
            // filled.
            IsRewardAvailable = CanViewPrice && Settings.CloudSettings.Engagement.EnableLoyalty;
            // Copied once from the product; later edits to Product.IsMustSell are not reflected
            // here.
            IsMustSell = Product.IsMustSell;
            // Only a flag. The tax-inclusive price getters compute their values regardless of it.
            ShouldDisplayPriceInclusiveOfTax = Settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax;

            // This clears the tax class on the passed-in product object itself, not only on this
            // view model, so anything else holding the same WpProduct sees the empty class too. It
            // has to run before TaxClass, TaxRate and TaxName are read, or a tax-exempt customer
            // would still be charged tax.
            if (SessionService.SelectedCustomer?.IsTaxExempted ?? false)
                product.TaxClass = string.Empty;

            TaxClass = product.TaxClass;
            // Both lookups use the possibly cleared class, so an exempt customer's line gets
            // whatever rate and name the tax service returns for an empty class.
            TaxRate = Tax.GetTaxRate(product.TaxClass);
            TaxName = Tax.GetTaxName(product.TaxClass);

            // This is true only when the selected variation reports remaining days and the
            // ShowPriceEndsInDays setting is on. With no variation, SalesRemainingDays is null and
            // this is false.
            HasSalesRemainingDays = SalesRemainingDays.HasValue && IsShowPriceEndsInDaysVisible;

            // Items always start unable to be added to the cart. Derived types decide when to
            // enable it.
            CanAddToCart = false;

            // An empty name makes GetCartDocumentType look up "MainCart" instead.
            CartName = cartName ?? string.Empty;
            // The available licences must be loaded before GetProductLicenseExpiryDate runs,
            // because that lookup receives AvailableProductLicenses as input.
            AvailableProductLicenses = settings.GetAllAvailableProductLicenses(SessionService.Supplier);
            // The current licence values are passed in as inputs, and during construction they are
            // still at their defaults.
            GetProductLicenseExpiryDate(SelectedUser, product);

            // Stored last. GetTradeAgreementDependentVariableModel later reads both incoterms from
            // it, and yields null incoterms while it stays null.
            TradeAgreementValidationModel = tradeAgreementValidationModel;
        }

        /// <summary>
        /// Reselecting a unit or attribute option discards any manual price edit. With a variation,
        /// the item details and the selected UOM row are refreshed. Without one, only stock, price
        /// and reward points are recomputed. Passing true suppresses the price and discount
        /// notifications, so the caller must raise them itself.
        /// </summary>
        protected virtual void SelectedVisibleAttributeOptionChanged(bool isRaisePropertyDisabled = false)
        {
            // This clears the edited flag first, so the price recomputed below is not treated as a
            // manual edit.
            IsPriceEdited = false;
            if (SelectedVariation != null)
            {
                // Empty by default. Derived types override it to refresh item details for the new
                // variation.
                UpdateItemInformation();

                // Exactly the conversion item whose UnitOfMeasure equals the selected option
                // becomes selected; all others are cleared.
                foreach (var conversionItem in UomConversionItems)
                    conversionItem.IsSelected = conversionItem.UnitOfMeasure == SelectedVisibleAttributeOption;

                // Recomputed here because SalesRemainingDays reads the selected variation, which
                // may have just changed. The no-variation branch leaves it as it was.
                HasSalesRemainingDays = SalesRemainingDays.HasValue && IsShowPriceEndsInDaysVisible;
            }
            else
            {
                // Stock, then price, then reward points. CalculateRewardPoints reads
                // ProductUnitPrice, so it runs after the executor has had the chance to update the
                // price.
                UpdateProductStockQuantity();

                LineItemPriceExecutor.UpdateProductPrice(this);
                CalculateRewardPoints();
            }

            // These four notifications are raised whether or not the values actually changed,
            // because the derived lookups above may have set fields that bound views need to
            // reread.
            if (!isRaisePropertyDisabled)
            {
                RaisePropertyChanged(() => IsProductDiscounted);
                RaisePropertyChanged(() => ProductUnitPrice);
                RaisePropertyChanged(() => Discounts);
                RaisePropertyChanged(() => ProductRegularPrice);
            }
        }

        /// <summary>
        /// Hook for derived types; it does nothing here and is called only when a variation is
        /// selected.
        /// </summary>
        protected virtual void UpdateItemInformation()
        {
        }

        /// <summary>
        /// Hook for derived types; it does nothing here and is called only when no variation is
        /// selected.
        /// </summary>
        protected virtual void UpdateProductStockQuantity()
        {
        }

        /// <summary>
        /// Hands this item and the source line to the executor in a single call. Whatever ongoing
        /// link exists between the two lines is kept by the executor, not by this class.
        /// </summary>
        protected void SubscribeToPriceChanges(ILineItemViewModel source)
        {
            LineItemPriceExecutor.UpdateLineItemPrices(this, source);
        }

        #region Reward

        private decimal _rewardPoints;
        /// <summary>
        /// This is overwritten only when rewards are available. Otherwise it keeps its initial
        /// value of zero or its last computed value.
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
        /// Does nothing when loyalty is off or prices are hidden, so RewardPoints keeps its last
        /// value rather than resetting to zero.
        /// </summary>
        protected virtual void CalculateRewardPoints()
        {
            if (!IsRewardAvailable)
                return;

            // SelectedVariation may be null here, for example when this is reached from the
            // no-variation branch of SelectedVisibleAttributeOptionChanged. The reward service
            // then receives null.
            RewardPoints = RewardService.GetRewardPoints(SelectedVariation, ProductUnitPrice);
        }

        #endregion

        #region PriceLimit

        private string _cartName;
        /// <summary>
        /// Compared ordinally, so a name that differs only in case counts as a change. Null and
        /// empty both map to the main cart in the document type lookup.
        /// </summary>
        public string CartName
        {
            get => _cartName;
            set
            {
                if (string.Equals(_cartName, value, StringComparison.Ordinal))
                    return;

                _cartName = value;
                // The licence visibility properties depend on the cart's document type, which is
                // looked up by cart name, so they are re-raised whenever the name changes.
                RaisePropertyChanged(() => CartDocumentType);
                RaisePropertyChanged(() => IsProductLicenseStatusVisible);
                RaisePropertyChanged(() => IsProductLicenseExpiryDateVisible);
                RaisePropertyChanged(() => IsProductLicenseWarningVisible);
                RaisePropertyChanged(() => ProductLicenseWarningColor);
                RaisePropertyChanged(() => CartName);
            }
        }

        #endregion

        #region Mix And Match

        private bool _isPartOfMixedSkuGroup;
        /// <summary>
        /// A plain flag that is set from outside; nothing in this class reads it.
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

        #endregion

        private bool _isVolumePricingAvailable;
        /// <summary>
        /// A plain flag that is set from outside and is not derived here.
        /// </summary>
        public bool IsVolumePricingAvailable
        {
            get => _isVolumePricingAvailable;
            set
            {
                if (_isVolumePricingAvailable == value)
                    return;

                _isVolumePricingAvailable = value;
                RaisePropertyChanged(() => IsVolumePricingAvailable);
            }
        }

        /// <summary>
        /// The field _isUnitOfMeasureVisible backs IsAttributeOptionVisible. The property is
        /// virtual, so a derived type may replace this storage entirely.
        /// </summary>
        private bool _isUnitOfMeasureVisible;
        public virtual bool IsAttributeOptionVisible
        {
            get => _isUnitOfMeasureVisible;
            set
            {
                if (_isUnitOfMeasureVisible == value)
                    return;

                _isUnitOfMeasureVisible = value;
                RaisePropertyChanged(() => IsAttributeOptionVisible);
            }
        }

        /// <summary>
        /// Computed on every read from the selected variation and null when there is none. It
        /// raises no notification of its own, so HasSalesRemainingDays holds the cached result.
        /// </summary>
        public decimal? SalesRemainingDays => SelectedVariation?.GetSalesRemainingDays();

        public bool IsShowPriceEndsInDaysVisible
        {
            get
            {
                // The == true comparison turns any null link in the settings chain into false.
                return Settings.CloudSettings?.Site?.TradeAgreement?.ShowPriceEndsInDays == true;
            }
        }

        private bool _hasSalesRemainingDays;
        public bool HasSalesRemainingDays
        {
            get => _hasSalesRemainingDays;
            set
            {
                if (_hasSalesRemainingDays == value)
                    return;

                _hasSalesRemainingDays = value;
                RaisePropertyChanged(() => HasSalesRemainingDays);
            }
        }

        private string _currencySymbol;
        public string CurrencySymbol
        {
            get => _currencySymbol;
            set
            {
                if (string.Equals(_currencySymbol, value, StringComparison.Ordinal))
                    return;

                _currencySymbol = value;
                RaisePropertyChanged(() => CurrencySymbol);
            }
        }

        private bool _canAddToCart;
        public virtual bool CanAddToCart
        {
            get => _canAddToCart;
            set
            {
                if (_canAddToCart == value)
                    return;

                _canAddToCart = value;
                RaisePropertyChanged(() => CanAddToCart);
            }
        }

        private bool _isEditUnitPriceVisible;
        public virtual bool IsEditUnitPriceVisible
        {
            get => _isEditUnitPriceVisible;
            set
            {
                if (_isEditUnitPriceVisible == value)
                    return;

                _isEditUnitPriceVisible = value;
                RaisePropertyChanged(() => IsEditUnitPriceVisible);
            }
        }

        private decimal _productRegularPrice;
        public decimal ProductRegularPrice
        {
            get => _productRegularPrice;
            set
            {
                if (decimal.Equals(_productRegularPrice, value))
                    return;

                _productRegularPrice = value;
                // The tax-inclusive price and the default discount are derived from this value and
                // have no setters of their own, so they are notified here.
                RaisePropertyChanged(() => ProductTaxInclusiveRegularPrice);
                RaisePropertyChanged(() => DefaultDiscountPercentage);
                RaisePropertyChanged(() => ProductRegularPrice);
            }
        }

        private decimal _productUnitPrice;
        public decimal ProductUnitPrice
        {
            get => _productUnitPrice;
            set
            {
                if (decimal.Equals(_productUnitPrice, value))
                    return;

                _productUnitPrice = value;
                RaisePropertyChanged(() => ProductTaxInclusiveUnitPrice);
                RaisePropertyChanged(() => DefaultDiscountPercentage);
                RaisePropertyChanged(() => ProductUnitPrice);
            }
        }

        /// <summary>
        /// Stored only. Whether it is shown is decided by IsProductBaseUnitPriceVisible.
        /// </summary>
        private decimal _productBaseUnitPrice;
        public decimal ProductBaseUnitPrice
        {
            get => _productBaseUnitPrice;
            set
            {
                if (decimal.Equals(_productBaseUnitPrice, value))
                    return;

                _productBaseUnitPrice = value;
                RaisePropertyChanged(() => ProductBaseUnitPrice);
            }
        }

        private bool _isPriceApprovalNeeded;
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

        private bool _isPurchaseLimitApprovalNeeded;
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

        public bool IsProductBaseUnitPriceVisible
        {
            get
            {
                // This needs price visibility, the catalog setting, a selected variation and a
                // conversion rate above 1. A variation with a conversion rate of 12 shows the base
                // unit price, while a rate of exactly 1 hides it.
                return CanViewPrice && Settings.CloudSettings.SettingsCatalog.ShowBaseUnitPrice && SelectedVariation != null && SelectedVariation.ConversionRate > 1;
            }
        }

        private bool _canEditPrice;
        /// <summary>
        /// The public setter does not repeat the CanViewPrice check that the constructor applies,
        /// so a later assignment of true takes effect as given.
        /// </summary>
        public bool CanEditPrice
        {
            get => _canEditPrice;
            set
            {
                if (_canEditPrice == value)
                    return;

                _canEditPrice = value;
                RaisePropertyChanged(() => CanEditPrice);
            }
        }

        private bool _isPriceEdited;
        /// <summary>
        /// Cleared by SelectedVisibleAttributeOptionChanged whenever the option changes.
        /// </summary>
        public bool IsPriceEdited
        {
            get => _isPriceEdited;
            set
            {
                if (_isPriceEdited == value)
                    return;

                _isPriceEdited = value;
                RaisePropertyChanged(() => IsPriceEdited);
            }
        }

        private bool _isPriceChangedDisabled;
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

        private bool _canViewPriceHistory;
        /// <summary>
        /// The private setter means only this class assigns it, and here that happens only in the
        /// constructor.
        /// </summary>
        protected bool CanViewPriceHistory
        {
            get => _canViewPriceHistory;
            private set
            {
                if (_canViewPriceHistory == value)
                    return;

                _canViewPriceHistory = value;
                RaisePropertyChanged(() => CanViewPriceHistory);
            }
        }

        private bool _isRewardAvailable;
        public bool IsRewardAvailable
        {
            get => _isRewardAvailable;
            protected set
            {
                if (_isRewardAvailable == value)
                    return;

                _isRewardAvailable = value;
                RaisePropertyChanged(() => IsRewardAvailable);
            }
        }

        private bool _isMustSell;
        public bool IsMustSell
        {
            get => _isMustSell;
            set
            {
                if (_isMustSell == value)
                    return;

                _isMustSell = value;
                RaisePropertyChanged(() => IsMustSell);
            }
        }

        private bool _shouldDisplayPriceInclusiveOfTax;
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

        private string _taxClass;
        /// <summary>
        /// Setting this later does not recompute TaxRate or TaxName; those are assigned separately.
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

        private decimal _taxRate;
        public decimal TaxRate
        {
            get => _taxRate;
            set
            {
                if (decimal.Equals(_taxRate, value))
                    return;

                _taxRate = value;
                // Both tax-inclusive prices are computed from TaxRate on every read, so a rate
                // change must refresh both of them.
                RaisePropertyChanged(() => ProductTaxInclusiveUnitPrice);
                RaisePropertyChanged(() => ProductTaxInclusiveRegularPrice);
                RaisePropertyChanged(() => TaxRate);
            }
        }

        private string _taxName;
        /// <summary>
        /// IsTaxNameVisible is derived from this value, so it is raised as well.
        /// </summary>
        public string TaxName
        {
            get => _taxName;
            set
            {
                if (string.Equals(_taxName, value, StringComparison.Ordinal))
                    return;

                _taxName = value;
                RaisePropertyChanged(() => IsTaxNameVisible);
                RaisePropertyChanged(() => TaxName);
            }
        }

        /// <summary>
        /// A null or empty tax name hides it.
        /// </summary>
        public bool IsTaxNameVisible
        {
            get { return !string.IsNullOrEmpty(TaxName); }
        }

        /// <summary>
        /// Recomputed on every read. It is notified by the ProductUnitPrice, TaxRate and
        /// ParentProductTaxInclusiveUnitPrice setters.
        /// </summary>
        public decimal ProductTaxInclusiveUnitPrice
        {
            get
            {
                return GetProductTaxInclusiveUnitPrice();
            }
        }

        /// <summary>
        /// Recomputed on every read. It is notified by the ProductRegularPrice, TaxRate and
        /// ParentProductTaxInclusiveRegularPrice setters.
        /// </summary>
        public decimal ProductTaxInclusiveRegularPrice
        {
            get
            {
                return GetProductTaxInclusiveRegularPrice();
            }
        }

        /// <summary>
        /// Writing -1 back here makes the getter fall back to this line's own regular price and
        /// TaxRate again.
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
        /// Writing -1 back here makes the getter fall back to this line's own unit price and
        /// TaxRate again.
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
        /// False both when no variation is selected and when the variation's weight is zero.
        /// </summary>
        public bool HasProductWeight => ProductWeight != decimal.Zero;

        public decimal ProductWeight => SelectedVariation?.Weight ?? decimal.Zero;

        /// <summary>
        /// The weight and unit are joined with no separator, using the current culture's number
        /// format. A weight of 2.5 with unit "kg" gives "2.5kg", or "2,5kg" under a culture that
        /// uses a comma for decimals.
        /// </summary>
        public string ProductWeightDisplay => $"{ProductWeight}{Settings.SiteMeta.Store.Meta.WeightUnit}";

        /// <summary>
        /// Zero when no variation is selected or the variation has no volume.
        /// </summary>
        public decimal ProductVolume => SelectedVariation?.Volume ?? decimal.Zero;

        private bool _isProductDiscounted;
        /// <summary>
        /// Stored, not derived from the prices. SelectedVisibleAttributeOptionChanged re-raises it
        /// after a change.
        /// </summary>
        public virtual bool IsProductDiscounted
        {
            get => _isProductDiscounted;
            set
            {
                if (_isProductDiscounted == value)
                    return;

                _isProductDiscounted = value;
                RaisePropertyChanged(() => IsProductDiscounted);
            }
        }

        private decimal _productDiscountPercentage;
        public virtual decimal ProductDiscountPercentage
        {
            get => _productDiscountPercentage;
            set
            {
                if (decimal.Equals(_productDiscountPercentage, value))
                    return;

                _productDiscountPercentage = value;
                RaisePropertyChanged(() => ProductDiscountPercentage);
            }
        }

        private string _discountText;
        public virtual string DiscountText
        {
            get => _discountText;
            set
            {
                if (string.Equals(_discountText, value, StringComparison.Ordinal))
                    return;

                _discountText = value;
                RaisePropertyChanged(() => DiscountText);
            }
        }

        public decimal DefaultDiscountPercentage
        {
            get
            {
                // Derived from the regular and unit prices, for example 100 and 80. It is
                // recomputed on every read and raised by both price setters.
                return ProductIntegrity.CalculateDefaultDiscountPercentage(ProductRegularPrice, ProductUnitPrice);
            }
        }

        private LineItemStatus _status;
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

        private IList<Discount> _discounts = new List<Discount>();
        /// <summary>
        /// Starts as an empty list, not null. The setter compares references with object.Equals, so
        /// assigning a new list with the same contents still raises a change.
        /// </summary>
        public IList<Discount> Discounts
        {
            get => _discounts;
            set
            {
                if (Equals(Discounts, value))
                    return;

                _discounts = value;
                RaisePropertyChanged(() => Discounts);
            }
        }

        private decimal? _compositeDiscountPercentage;
        /// <summary>
        /// Null means no composite percentage has been set. Nullable.Equals treats two nulls as
        /// equal, so setting null twice raises only once.
        /// </summary>
        public decimal? CompositeDiscountPercentage
        {
            get => _compositeDiscountPercentage;
            set
            {
                if (Nullable.Equals(CompositeDiscountPercentage, value))
                    return;

                _compositeDiscountPercentage = value;
                RaisePropertyChanged(() => CompositeDiscountPercentage);
            }
        }

        public bool IsEditMode => false;

        /// <summary>
        /// Computed through CartIntegrityService on every read, so every property built on it calls
        /// that service each time it is evaluated.
        /// </summary>
        private string CartDocumentType => GetCartDocumentType();

        /// <summary>
        /// The &amp;&amp; operators short-circuit, so with no group match the cart service is not
        /// called. Statuses are tested with a substring Contains, and an empty document type is
        /// contained in every non-null string, so any non-empty status list passes that part of the
        /// test.
        /// </summary>
        public bool IsProductLicenseStatusVisible =>
            IsProductGroupMatch && DocumentType.ProductLicenseDocumentStatuses.Any(i => i.Contains(CartDocumentType)) &&
            Settings.CloudSettings.Product.EnableProductLicense;

        /// <summary>
        /// This needs both an expiry date and a visible licence status.
        /// </summary>
        public bool IsProductLicenseExpiryDateVisible => ProductLicenseExpiryDate.HasValue && IsProductLicenseStatusVisible;

        /// <summary>
        /// The warning is shown only when the licence status is visible, a match model with a
        /// non-empty Mechanism exists, and the status text is the expired or no-licence resource
        /// string.
        /// </summary>
        public bool IsProductLicenseWarningVisible =>
            IsProductLicenseStatusVisible && SelectedProductGroupMatchModel != null && !string.IsNullOrEmpty(SelectedProductGroupMatchModel.Mechanism) &&
            (ProductLicenseStatusString.Contains(AppResource.ExpiredLicense) || ProductLicenseStatusString.Contains(AppResource.NoLicense));

        /// <summary>
        /// The match is case-sensitive, so only a Mechanism containing lowercase "block" counts.
        /// Unlike the warning, this does not depend on the licence status being visible.
        /// </summary>
        public bool IsProductLicenseBlocked =>
            SelectedProductGroupMatchModel != null && !string.IsNullOrEmpty(SelectedProductGroupMatchModel.Mechanism) &&
            SelectedProductGroupMatchModel.Mechanism.Contains("block");

        /// <summary>
        /// Transparent when there is no match model. Otherwise the integrity service picks the
        /// colour, given the model and whether the warning is visible.
        /// </summary>
        public Color ProductLicenseWarningColor
        {
            get
            {
                return SelectedProductGroupMatchModel != null ? GetProductLicenseWarningColor(SelectedProductGroupMatchModel) : Color.Transparent;
            }
        }

        private DateTime? _productLicenseExpiryDate;
        /// <summary>
        /// Everything that is shown or computed from the expiry date is re-raised here, including
        /// the status text and the warning.
        /// </summary>
        public DateTime? ProductLicenseExpiryDate
        {
            get => _productLicenseExpiryDate;
            set
            {
                if (Nullable.Equals(ProductLicenseExpiryDate, value))
                    return;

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

        private ProductLicenseModel _selectedProductLicense;
        /// <summary>
        /// Stored and passed back into the next licence lookup; nothing else in this class is
        /// derived from it.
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
        /// A missing expiry date counts as expired. Comparison is by calendar date in local time,
        /// so a licence expiring today is still active until midnight.
        /// </summary>
        public bool IsProductLicenseExpired
        {
            get
            {
                if (!ProductLicenseExpiryDate.HasValue)
                    return true;

                return ProductLicenseExpiryDate.Value.Date < DateTime.Now.Date;
            }
        }

        public string ProductLicenseExpiryDateString
        {
            get
            {
                if (!ProductLicenseExpiryDate.HasValue)
                    return string.Empty;

                // The date format is fixed as day/month/year, whatever the device culture.
                return string.Format(AppResource.ValidTillToDate, ProductLicenseExpiryDate.Value.ToString("dd/MM/yyyy"));
            }
        }

        public string ProductLicenseStatusString
        {
            get
            {
                // No group match or no expiry date both yield NoLicense, which takes priority over
                // the expired/active check.
                if (!IsProductGroupMatch || !ProductLicenseExpiryDate.HasValue)
                    return AppResource.NoLicense;
                // With a group match and an expiry date set, an expiry of tomorrow gives
                // ActiveLicense and one of yesterday gives ExpiredLicense.
                if (!IsProductLicenseExpired)
                    return AppResource.ActiveLicense;
                return AppResource.ExpiredLicense;
            }
        }

        private bool _isProductGroupMatched;
        /// <summary>
        /// A change here re-raises the status text and every licence visibility property that
        /// starts with the group match test.
        /// </summary>
        public bool IsProductGroupMatch
        {
            get => _isProductGroupMatched;
            set
            {
                if (_isProductGroupMatched == value)
                    return;

                _isProductGroupMatched = value;
                RaisePropertyChanged(() => IsProductLicenseStatusVisible);
                RaisePropertyChanged(() => IsProductLicenseExpiryDateVisible);
                RaisePropertyChanged(() => IsProductLicenseWarningVisible);
                RaisePropertyChanged(() => ProductLicenseWarningColor);
                RaisePropertyChanged(() => ProductLicenseStatusString);
                RaisePropertyChanged(() => IsProductGroupMatch);
            }
        }

        private ProductLicenseTypeModel _selectedProductGroupMatchModel;
        /// <summary>
        /// The warning, its colour and the blocked state all read the Mechanism of this model, so
        /// they are re-raised here.
        /// </summary>
        public ProductLicenseTypeModel SelectedProductGroupMatchModel
        {
            get => _selectedProductGroupMatchModel;
            set
            {
                if (Equals(_selectedProductGroupMatchModel, value))
                    return;

                _selectedProductGroupMatchModel = value;
                RaisePropertyChanged(() => IsProductLicenseWarningVisible);
                RaisePropertyChanged(() => ProductLicenseWarningColor);
                RaisePropertyChanged(() => IsProductLicenseBlocked);
                RaisePropertyChanged(() => SelectedProductGroupMatchModel);
            }
        }

        private IList<ProductLicenseTypeModel> _availableProductLicenses = new List<ProductLicenseTypeModel>();
        /// <summary>
        /// Starts as an empty list and is replaced in the constructor by the supplier's licences.
        /// The reference comparison means a new list always raises.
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
        /// An empty or null cart name is looked up as "MainCart". A null mapping from the service
        /// is returned as an empty string.
        /// </summary>
        private string GetCartDocumentType()
        {
            string mapping = string.Empty;
            if (string.IsNullOrEmpty(CartName))
            {
                mapping = CartIntegrityService.GetCartDocumentType("MainCart");
                if (string.IsNullOrEmpty(mapping))
                    return string.Empty;

                return mapping;
            }

            // A named cart goes straight to the service, and a null or empty mapping is normalised
            // to an empty string just as for the main cart.
            mapping = CartIntegrityService.GetCartDocumentType(CartName);

            if (string.IsNullOrEmpty(mapping))
                return string.Empty;

            return mapping;
        }

        /// <summary>
        /// Despite its name, this method fills the group match, expiry date, selected licence and
        /// match model from the integrity service. When the service returns null, the current
        /// values are kept unchanged.
        /// </summary>
        private void GetProductLicenseExpiryDate(WpUser selectedUser, WpProduct selectedProduct)
        {
            // The current licence values are passed in as inputs, so the integrity service can
            // base its result on them.
            var productLicenseVariableModel = ProductIntegrity.GetProductLicenseExpiryDate(selectedUser, selectedProduct, AvailableProductLicenses, IsProductGroupMatch,
                ProductLicenseExpiryDate, SelectedProductLicense, SelectedProductGroupMatchModel);

            // A null result leaves all licence fields at their current values, which are the
            // defaults during construction.
            if (productLicenseVariableModel == null)
                return;

            // Each setter raises its own notifications while later fields may still hold old
            // values. SelectedProductGroupMatchModel is set last and re-raises the warning and
            // colour, so listeners end up reading values that reflect all four fields.
            IsProductGroupMatch = productLicenseVariableModel.IsProductGroupMatch;
            ProductLicenseExpiryDate = productLicenseVariableModel.ProductLicenseExpiryDate;
            SelectedProductLicense = productLicenseVariableModel.SelectedProductLicense;
            SelectedProductGroupMatchModel = productLicenseVariableModel.SelectedProductGroupMatchModel;
        }

        private Color GetProductLicenseWarningColor(ProductLicenseTypeModel selectedProductGroupMatchModel)
        {
            // IsProductLicenseWarningVisible goes through the licence status check and therefore
            // CartDocumentType, so computing the colour can call the cart integrity service.
            return ProductIntegrity.GetProductLicenseWarningColor(selectedProductGroupMatchModel, IsProductLicenseWarningVisible);
        }

        private TradeAgreementValidationModel _tradeAgreementValidationModel;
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

        public bool IsTradeAgreementV2Enabled
        {
            get
            {
                // Every link, including Settings itself, is null-checked, and a missing link
                // yields false.
                return Settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled == true;
            }
        }

        /// <summary>
        /// Builds a new snapshot from the current product, variation, quantity and user on each
        /// call, so later changes to the item do not affect a model already returned.
        /// </summary>
        public TradeAgreementDependentVariableModel GetTradeAgreementDependentVariableModel()
        {
            return new TradeAgreementDependentVariableModel
            {
                Product = Product,
                Variation = SelectedVariation,
                Quantity = Quantity,
                SelectedDocumentIncoterm = TradeAgreementValidationModel?.SelectedIncoterm,
                SelectedLineItemIncoterm = TradeAgreementValidationModel?.SelectedIncotermFromLineItem,
                User = SelectedUser
            };
        }

        /// <summary>
        /// Returns the composite parent's tax-inclusive regular price when one has been set,
        /// otherwise applies TaxRate to ProductRegularPrice. -1 is the "not set" marker, so a real
        /// parent price of exactly -1 would be ignored and recomputed from this line's own price.
        /// </summary>
        private decimal GetProductTaxInclusiveRegularPrice()
        {
            // A composite product with a pushed parent price of 57.50 returns 57.50 whatever
            // TaxRate is. A non-composite product always derives the price from its own regular
            // price, even if a parent price was pushed.
            if (Product.IsComposite && ParentProductTaxInclusiveRegularPrice != -1)
                return ParentProductTaxInclusiveRegularPrice;
            return TaxUtil.GetTaxInclusivePrice(ProductRegularPrice, TaxRate);
        }

        /// <summary>
        /// Same rule as the regular price: for a composite product a parent unit price other than
        /// -1 wins; otherwise the price is derived from ProductUnitPrice and TaxRate.
        /// </summary>
        private decimal GetProductTaxInclusiveUnitPrice()
        {
            // A composite product with a pushed parent unit price of 40 returns 40 as is. Without
            // one, or for a non-composite product, the price is computed from ProductUnitPrice and
            // TaxRate.
            if (Product.IsComposite && ParentProductTaxInclusiveUnitPrice != -1)
                return ParentProductTaxInclusiveUnitPrice;
            return TaxUtil.GetTaxInclusivePrice(ProductUnitPrice, TaxRate);
        }

        #region Approval

        /// <summary>
        /// The approval values below are plain stored properties set from outside; nothing in this
        /// class reads them.
        /// </summary>
        private PriceApprovalType _priceApprovalType;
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

        private PriceApprovalStatusModel _priceApprovalStatus;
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

        private string _remark;
        /// <summary>
        /// Compared ordinally, so a change that affects only letter case still raises a
        /// notification.
        /// </summary>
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

        private string _serialNumber;
        /// <summary>
        /// Stored and notified only, with the same ordinal comparison as Remark.
        /// </summary>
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

        #endregion
    }
}
