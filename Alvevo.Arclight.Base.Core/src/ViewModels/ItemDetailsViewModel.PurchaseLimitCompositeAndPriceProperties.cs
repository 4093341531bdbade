/*
 * Holds the bindable state of an item details screen: purchase limit rules and progress, bundle,
 * package and composite flags, tax-inclusive prices, unit of measure lists, product license
 * status, and the commands the view binds to. Almost every setter returns early when the new value
 * equals the stored one, then stores it and raises change notifications for itself and for each
 * computed property that reads it, so bound views re-read those values. Computed properties are
 * not cached; each get re-evaluates the current fields, services and user permissions. Command
 * properties build a new command on every read, so raising a command's name makes the view fetch a
 * fresh command whose can-execute check runs again. License fields are filled by
 * GetProductLicenseExpiryDate, which passes the current license state to the product integrity
 * service and writes the results back through the setters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross;
using Xamarin.Forms;
using MvvmCross.Navigation;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using System.Collections;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class ItemDetailsViewModel
        : BasePriceViewModelWithResult<ItemDetailsParameter, CartLineItemUpdate>
            , ILineItemViewModel
            , IAddToCartContainer, IPriceEditorConsumer
    {
        /// <summary>
        /// Null when no purchase limit rule is applied; otherwise the rule itself computes the
        /// remaining days until its limit resets.
        /// </summary>
        public decimal? PurchaseLimitResetRemainingDays => AppliedPurchaseLimitRule?.GetPurchaseLimitResetRemainingDays();

        public bool HasPurchaseLimitResetRemainingDays => PurchaseLimitResetRemainingDays.HasValue;

        /// <summary>
        /// Computed on every read, so both AppliedPurchaseLimitRule and
        /// ProductTradeAgreementPurchaseLimitItem raise a change for it when they are replaced.
        /// </summary>
        public bool HasPurchaseLimitRule => HasPurchaseLimit();

        private bool _isPurchaseLimitApprovalNeeded;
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
                RaisePropertyChanged(() => IsPurchaseLimitApprovalNeeded);
            }
        }

        private PersonalizedProduct _appliedPurchaseLimitRule;
        /// <summary>
        /// Replacing the rule invalidates every value derived from it (reset days, the has-rule
        /// flag and the progress level), so each is raised before the property itself.
        /// </summary>
        public PersonalizedProduct AppliedPurchaseLimitRule
        {
            get => _appliedPurchaseLimitRule;
            set
            {
                if (Equals(_appliedPurchaseLimitRule, value))
                {
                    return;
                }

                _appliedPurchaseLimitRule = value;
                RaisePropertyChanged(() => PurchaseLimitResetRemainingDays);
                RaisePropertyChanged(() => HasPurchaseLimitResetRemainingDays);
                RaisePropertyChanged(() => HasPurchaseLimitRule);
                RaisePropertyChanged(() => PurchaseLimitProgress);
                RaisePropertyChanged(() => AppliedPurchaseLimitRule);
            }
        }

        private WpProductTradeAgreementItem _productTradeAgreementPurchaseLimitItem;
        /// <summary>
        /// Trade agreement item that feeds the purchase limit; unlike AppliedPurchaseLimitRule it
        /// does not raise the reset-day properties, which read only the applied rule.
        /// </summary>
        public WpProductTradeAgreementItem ProductTradeAgreementPurchaseLimitItem
        {
            get => _productTradeAgreementPurchaseLimitItem;
            set
            {
                if (Equals(_productTradeAgreementPurchaseLimitItem, value))
                {
                    return;
                }

                _productTradeAgreementPurchaseLimitItem = value;
                RaisePropertyChanged(() => HasPurchaseLimitRule);
                RaisePropertyChanged(() => PurchaseLimitProgress);
                RaisePropertyChanged(() => ProductTradeAgreementPurchaseLimitItem);
            }
        }

        /// <summary>
        /// Returns a progress level rather than a percentage, computed by the V1 or V2 routine
        /// according to IsTradeAgreementV2Enabled.
        /// </summary>
        public decimal PurchaseLimitProgress
        {
            get
            {
                if (!IsTradeAgreementV2Enabled)
                {
                    return PurchaseLimitProgressV1();
                }

                return PurchaseLimitProgressV2();
            }
        }

        /// <summary>
        /// Maps purchased value against the limit into three bands: 0 below 50 percent, 1 from 50
        /// up to but not including 100, 2 at or above 100. For example, 30 purchased against a
        /// limit of 40 gives 75, so the level is 1; 40 of 40 gives 100, so 2; 10 of 40 gives 25, so
        /// 0.
        /// </summary>
        private decimal PurchaseLimitProgressV1()
        {
            // A missing rule or a zero limit returns level 0 before the division, which would
            // otherwise throw DivideByZeroException for decimal.
            if (AppliedPurchaseLimitRule == null || AppliedPurchaseLimitRule.PurchaseLimitValue == decimal.Zero)
            {
                return decimal.Zero;
            }

            var purchaseLimitProgress = CurrentPurchasedValue / AppliedPurchaseLimitRule.PurchaseLimitValue * 100;
            if (purchaseLimitProgress < 50)
            {
                return decimal.Zero;
            }

            // Values over 100, such as 50 purchased against 40 giving 125, also land in level 2.
            return purchaseLimitProgress < 100 ? 1 : 2;
        }

        private string _packageParentId;
        public string PackageParentId
        {
            get => _packageParentId;
            set
            {
                // Ordinal comparison treats two nulls as equal, so setting null over null raises
                // nothing.
                if (string.Equals(_packageParentId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _packageParentId = value;
                RaisePropertyChanged(() => PackageParentId);
            }
        }

        /// <summary>
        /// False when the initial parameter or its cart line item is null; only an explicit IsChild
        /// of true counts. No setter raises a change for it.
        /// </summary>
        public bool IsPackageChild => InitialParameter?.CartLineItem?.IsChild == true;


        private bool _isPricedIndividually;
        /// <summary>
        /// Feeds the price-editing rules for bundles, so a change re-raises
        /// CanEditPriceForNonPackageProduct, IsEditUnitPriceVisible and the edit command, letting
        /// the command's can-execute check run again.
        /// </summary>
        public bool IsPricedIndividually
        {
            get => _isPricedIndividually;
            set
            {
                if (_isPricedIndividually == value)
                {
                    return;
                }

                _isPricedIndividually = value;
                RaisePropertyChanged(() => CanEditPriceForNonPackageProduct);
                RaisePropertyChanged(() => IsEditUnitPriceVisible);
                RaisePropertyChanged(() => EditUnitPriceCommand);
                RaisePropertyChanged(() => IsPricedIndividually);
            }
        }

        private ObservableCollection<BundleProductDetailsItemViewModel> _bundleProductItems;
        public ObservableCollection<BundleProductDetailsItemViewModel> BundleProductItems
        {
            get => _bundleProductItems;
            set
            {
                // Equality is by reference for the collection, so adding or removing items in the
                // same instance raises nothing here; only replacing the instance does.
                if (Equals(BundleProductItems, value))
                {
                    return;
                }

                _bundleProductItems = value;
                RaisePropertyChanged(() => BundleProductItems);
            }
        }

        private bool _isBundleParent;
        /// <summary>
        /// Set only from inside the class; a change affects which bundle lines may edit their unit
        /// price.
        /// </summary>
        public bool IsBundleParent
        {
            get => _isBundleParent;
            private set
            {
                if (_isBundleParent == value)
                {
                    return;
                }

                _isBundleParent = value;
                RaisePropertyChanged(() => CanEditPriceForNonPackageProduct);
                RaisePropertyChanged(() => IsEditUnitPriceVisible);
                RaisePropertyChanged(() => EditUnitPriceCommand);
                RaisePropertyChanged(() => IsBundleParent);
            }
        }

        private bool _isBundleChild;
        /// <summary>
        /// A bundle child cannot change quantity or unit of measure, so this setter also raises
        /// CanChangeQuantity and CanChangeUom.
        /// </summary>
        public bool IsBundleChild
        {
            get => _isBundleChild;
            private set
            {
                if (_isBundleChild == value)
                {
                    return;
                }

                _isBundleChild = value;
                RaisePropertyChanged(() => CanChangeQuantity);
                RaisePropertyChanged(() => CanChangeUom);
                RaisePropertyChanged(() => CanEditPriceForNonPackageProduct);
                RaisePropertyChanged(() => IsEditUnitPriceVisible);
                RaisePropertyChanged(() => EditUnitPriceCommand);
                RaisePropertyChanged(() => IsBundleChild);
            }
        }

        /// <summary>
        /// Requires a selected customer before asking the product whether it is a flexible
        /// composite for that customer's id; with no customer it is false. No setter here raises a
        /// change for it.
        /// </summary>
        public bool IsCompositeFlexi => Session.SelectedCustomer != null && Product.IsFlexiCompositeBasedOnCustomer(Session.SelectedCustomer.Id);

        private ObservableCollection<CompositeComponentItemViewModel> _compositeComponentItems;
        /// <summary>
        /// Replacing the component list changes eligibility and the selected count, which in turn
        /// drive CanAddToCart and the add and update commands.
        /// </summary>
        public ObservableCollection<CompositeComponentItemViewModel> CompositeComponentItems
        {
            get => _compositeComponentItems;
            set
            {
                if (Equals(CompositeComponentItems, value))
                {
                    return;
                }

                _compositeComponentItems = value;
                RaisePropertyChanged(() => IsCompositeComponentItemsEligible);
                RaisePropertyChanged(() => CanAddToCart);
                RaisePropertyChanged(() => AddToCartCommand);
                RaisePropertyChanged(() => UpdateItemCommand);
                RaisePropertyChanged(() => CompositeComponentItemsCount);
                RaisePropertyChanged(() => CompositeComponentItems);
            }
        }

        private ObservableCollection<CompositeComponentItemViewModel> _freeCompositeComponentItems;
        /// <summary>
        /// Free components matter only for flexible composites, where CanAddToCart requires at
        /// least one free selection.
        /// </summary>
        public ObservableCollection<CompositeComponentItemViewModel> FreeCompositeComponentItems
        {
            get => _freeCompositeComponentItems;
            set
            {
                if (Equals(FreeCompositeComponentItems, value))
                {
                    return;
                }

                _freeCompositeComponentItems = value;
                RaisePropertyChanged(() => FreeCompositeComponentItemsCount);
                RaisePropertyChanged(() => HasFreeCompositeComponentItems);
                RaisePropertyChanged(() => CanAddToCart);
                RaisePropertyChanged(() => AddToCartCommand);
                RaisePropertyChanged(() => UpdateItemCommand);
                RaisePropertyChanged(() => FreeCompositeComponentItems);
            }
        }

        /// <summary>
        /// Enumerable.All returns true for an empty list, so a composite with no components is
        /// eligible; reading it while the collection is null throws ArgumentNullException.
        /// </summary>
        public bool IsCompositeComponentItemsEligible
        {
            get
            {
                return CompositeComponentItems.All(c => c.IsComponentEligible);
            }
        }

        /// <summary>
        /// Sums selected products across components; for example components with 2 and 3 selected
        /// give 5, and an empty list gives 0.
        /// </summary>
        public decimal CompositeComponentItemsCount
        {
            get
            {
                return CompositeComponentItems.Sum(c => c.SelectedComponentProductsCount);
            }
        }

        public decimal FreeCompositeComponentItemsCount
        {
            get
            {
                return FreeCompositeComponentItems.Sum(c => c.SelectedComponentProductsCount);
            }
        }

        public bool HasFreeCompositeComponentItems => FreeCompositeComponentItemsCount > decimal.Zero;

        /// <summary>
        /// True only when the initial cart line item exists and is marked as a composite child.
        /// </summary>
        public bool IsCompositeChild => InitialParameter?.CartLineItem?.IsCompositeChild == true;

        private decimal? _compositeDiscountPercentage;
        public decimal? CompositeDiscountPercentage
        {
            get => _compositeDiscountPercentage;
            set
            {
                // Lifted nullable comparison: null equals null, but null and 0 differ, so moving
                // from null to 0 raises the discount-related properties.
                if (CompositeDiscountPercentage == value)
                {
                    return;
                }

                _compositeDiscountPercentage = value;
                RaisePropertyChanged(() => ProductDiscountPercentage);
                RaisePropertyChanged(() => DiscountText);
                RaisePropertyChanged(() => IsProductDiscounted);
                RaisePropertyChanged(() => CompositeDiscountPercentage);
            }
        }

        /// <summary>
        /// Passes the tapped volume pricing tier item to the mix SKU navigation.
        /// </summary>
        public ICommand GoToMixSkuCommand => new Command<VolumePricingTiersDetailsItemViewModel>(async item => await GoToMixSkuAsync(item));

        public ICommand SelectAndNavigateToCompositeComponentPageCommand => new Command<CompositeComponentItemViewModel>(async item => await SelectCompositeComponentsAsync(item));

        /// <summary>
        /// The edit command can execute only while IsEditUnitPriceVisible is true; it is re-raised
        /// whenever an input of that rule changes.
        /// </summary>
        public ICommand EditUnitPriceCommand => new Command(async () => await EditUnitPriceCommandFunctionAsync(), () => IsEditUnitPriceVisible);

        /// <summary>
        /// Add to cart is not gated by CanAddToCart, unlike UpdateItemCommand below.
        /// </summary>
        public ICommand AddToCartCommand => new Command(() => AddToCart());

        public ICommand ShowFullDescriptionCommand => new Command<string>(description => ShowFullDescription(description));

        public ICommand ShowProductSpecificationsCommand => new Command(() => ShowProductSpecifications());

        public ICommand ShareTextCommand => new Command(() => ShareText());

        /// <summary>
        /// Updating an existing line is allowed only when CanAddToCart holds.
        /// </summary>
        public ICommand UpdateItemCommand => new Command(() => UpdateItem(), () => CanAddToCart);

        public ICommand DeleteItemCommand => new Command(() => DeleteItem());

        public ICommand CloseAllCatalogPagesCommand => new Command(() => CloseAllCatalogPages());

        public ICommand ShowUserDetailsCommand => new Command(() => ShowUserDetails());

        public ICommand ShowPriceHistoryCommand => new Command(async () => await ShowPriceHistoryAsync());

        public ICommand DismissPopupCommand => new Command(async () => await DismissPopupAsync());

        /// <summary>
        /// Permission check on the current user for the "edit_prices" capability.
        /// </summary>
        public bool CanEditPrice => CurrentUser.Can("edit_prices");

        /// <summary>
        /// Three cases. A non-composite product needs a positive paid or free-of-charge quantity,
        /// so Quantity 0 with FocQuantity 2 is allowed. A fixed composite needs a positive Quantity
        /// and all components eligible, with FOC ignored. A flexible composite also needs at least
        /// one selected free component.
        /// </summary>
        public bool CanAddToCart
        {
            get
            {
                if (!Product.IsComposite)
                {
                    return Quantity > decimal.Zero || FocQuantity > decimal.Zero;
                }

                if (!IsCompositeFlexi)
                {
                    return Quantity > decimal.Zero && IsCompositeComponentItemsEligible;
                }

                return Quantity > decimal.Zero && IsCompositeComponentItemsEligible && FreeCompositeComponentItemsCount > decimal.Zero;
            }
        }

        /// <summary>
        /// Quantity is locked for bundle children and, while editing an existing line, for
        /// composite children.
        /// </summary>
        public bool CanChangeQuantity => !IsBundleChild && !(IsEditMode && IsCompositeChild);

        /// <summary>
        /// Unit of measure can change only when attribute options are enabled and the line is not a
        /// bundle child.
        /// </summary>
        public bool CanChangeUom => IsAttributeOptionEnabled && !IsBundleChild;

        /// <summary>
        /// Needs price visibility, the "read_price_histories" capability and a selected customer.
        /// </summary>
        public bool CanViewPriceHistory => CanViewPrice
            && CurrentUser.Can("read_price_histories")
            && Session.SelectedCustomer != null;

        private bool _isPriceApprovalNeeded;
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
                RaisePropertyChanged(() => IsPriceApprovalNeeded);
            }
        }

        /// <summary>
        /// The unit price editor is shown when either the non-package or the package rule allows
        /// it.
        /// </summary>
        public bool IsEditUnitPriceVisible => CanEditPriceForNonPackageProduct || CanEditPriceForPackageProduct;

        /// <summary>
        /// Checks in order: price visibility, not a package, and either edit or price history
        /// permission; only then do the wholesale and bundle rules apply.
        /// </summary>
        private bool CanEditPriceForNonPackageProduct
        {
            get
            {
                if (!CanViewPrice)
                {
                    return false;
                }

                if (Product?.IsPackage == true)
                {
                    return false;
                }

                if (!(CanEditPrice || CanViewPriceHistory))
                {
                    return false;
                }

                // Wholesale products are never editable here. A bundle child may edit only when
                // priced individually, and a bundle parent only when it is not; for example a
                // parent with IsPricedIndividually true returns false while a child with the same
                // flag returns true.
                return !IsWholesaleProduct
                    && (!IsBundleChild || IsPricedIndividually)
                    && (!IsBundleParent || !IsPricedIndividually);
            }
        }

        /// <summary>
        /// Package products use a separate path: the product integrity service decides whether the
        /// user may edit a package unit price, and price history access is then also required.
        /// CanEditPrice is not consulted here.
        /// </summary>
        private bool CanEditPriceForPackageProduct
        {
            get
            {
                if (!CanViewPrice)
                {
                    return false;
                }

                if (!ProductIntegrityService.CanUserEditPackageUnitPrice(CurrentUser, Product))
                {
                    return false;
                }

                return CanViewPriceHistory;
            }
        }

        private bool _isPackageProduct;
        /// <summary>
        /// Stored flag with a private setter; no other property is raised when it changes.
        /// </summary>
        public bool IsPackageProduct
        {
            get => _isPackageProduct;
            private set
            {
                if (_isPackageProduct == value)
                {
                    return;
                }

                _isPackageProduct = value;
                RaisePropertyChanged(() => IsPackageProduct);
            }
        }

        private bool _isPriceEdited;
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
                {
                    return;
                }

                _isPriceChangedDisabled = value;
                RaisePropertyChanged(() => IsPriceChangedDisabled);
            }
        }

        private string _taxClass;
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
                RaisePropertyChanged(() => TaxClass);
            }
        }

        private decimal _taxRate;
        /// <summary>
        /// The tax-inclusive prices are computed from this rate, so both are raised along with it.
        /// </summary>
        public decimal TaxRate
        {
            get => _taxRate;
            set
            {
                if (decimal.Equals(_taxRate, value))
                {
                    return;
                }

                _taxRate = value;
                RaisePropertyChanged(() => ProductTaxInclusiveRegularPrice);
                RaisePropertyChanged(() => ProductTaxInclusiveUnitPrice);
                RaisePropertyChanged(() => TaxRate);
            }
        }

        private string _taxName;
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
                RaisePropertyChanged(() => IsTaxNameVisible);
                RaisePropertyChanged(() => TaxName);
            }
        }

        /// <summary>
        /// Visible only for a non-null, non-empty tax name.
        /// </summary>
        public bool IsTaxNameVisible => !string.IsNullOrEmpty(TaxName);

        /// <summary>
        /// Recomputed on every read from the rate and the parent prices; nothing is stored.
        /// </summary>
        public decimal ProductTaxInclusiveRegularPrice => GetProductTaxInclusiveRegularPrice();

        public decimal ProductTaxInclusiveUnitPrice => GetProductTaxInclusiveUnitPrice();
        private decimal _parentProductTaxInclusiveRegularPrice;
        /// <summary>
        /// Parent tax-inclusive prices feed the computed tax-inclusive properties, so each setter
        /// raises its matching computed price.
        /// </summary>
        public decimal ParentProductTaxInclusiveRegularPrice
        {
            get => _parentProductTaxInclusiveRegularPrice;
            set
            {
                if (decimal.Equals(_parentProductTaxInclusiveRegularPrice, value))
                {
                    return;
                }

                _parentProductTaxInclusiveRegularPrice = value;
                RaisePropertyChanged(() => ProductTaxInclusiveRegularPrice);
                RaisePropertyChanged(() => ParentProductTaxInclusiveRegularPrice);
            }
        }

        private decimal _parentProductTaxInclusiveUnitPrice;
        public decimal ParentProductTaxInclusiveUnitPrice
        {
            get => _parentProductTaxInclusiveUnitPrice;
            set
            {
                if (decimal.Equals(_parentProductTaxInclusiveUnitPrice, value))
                {
                    return;
                }

                _parentProductTaxInclusiveUnitPrice = value;
                RaisePropertyChanged(() => ProductTaxInclusiveUnitPrice);
                RaisePropertyChanged(() => ParentProductTaxInclusiveUnitPrice);
            }
        }

        private bool _shouldDisplayPriceInclusiveOfTax;
        public bool ShouldDisplayPriceInclusiveOfTax
        {
            get => _shouldDisplayPriceInclusiveOfTax;
            set
            {
                if (_shouldDisplayPriceInclusiveOfTax == value)
                {
                    return;
                }

                _shouldDisplayPriceInclusiveOfTax = value;
                RaisePropertyChanged(() => ShouldDisplayPriceInclusiveOfTax);
            }
        }

        private ObservableCollection<UomConversionItem> _uomConversionItems;
        /// <summary>
        /// Replacing the list invalidates the projected strings and the popup command bound to it.
        /// </summary>
        public ObservableCollection<UomConversionItem> UomConversionItems
        {
            get => _uomConversionItems;
            set
            {
                if (Equals(UomConversionItems, value))
                {
                    return;
                }

                _uomConversionItems = value;
                RaisePropertyChanged(() => UomConversionItemsStrings);
                RaisePropertyChanged(() => SelectAttributeOptionPopupCommand);
                RaisePropertyChanged(() => UomConversionItems);
            }
        }

        /// <summary>
        /// Builds a new collection of unit names on every read; reading it while UomConversionItems
        /// is null throws from Select.
        /// </summary>
        public ObservableCollection<string> UomConversionItemsStrings => UomConversionItems
            .Select(i => i.UnitOfMeasure)
            .ToObservableCollection();

        private ObservableCollection<UomConversionItem> _focUomConversionItems;
        public ObservableCollection<UomConversionItem> FocUomConversionItems
        {
            get => _focUomConversionItems;
            set
            {
                if (Equals(FocUomConversionItems, value))
                {
                    return;
                }

                _focUomConversionItems = value;
                RaisePropertyChanged(() => FocUomConversionItems);
            }
        }

        private UomSelectionPopupParameter _selectedItem;
        /// <summary>
        /// Changing the selected popup parameter re-raises both attribute option commands so the
        /// view binds fresh instances.
        /// </summary>
        public UomSelectionPopupParameter SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value))
                {
                    return;
                }

                _selectedItem = value;
                RaisePropertyChanged(() => SelectAttributeOptionPopupCommand);
                RaisePropertyChanged(() => SelectAttributeOptionCommand);
                RaisePropertyChanged(() => SelectedItem);
            }
        }

        public ICommand SelectAttributeOptionPopupCommand => new Command<UomSelectionPopupParameter>(item => SelectAttributeOptionPopup(item));

        public ICommand SelectAttributeOptionCommand => new Command<string>(i => SelectAttributeOption(i));

        public ICommand SelectMainAttributeOptionCommand => new Command<string>(i => SelectMainAttributeOption(i));

        /// <summary>
        /// Shown only when the product group matches, the cart's document type occurs as a
        /// substring of one of the license-related document statuses, and the cloud setting is
        /// explicitly true; a null setting counts as false.
        /// </summary>
        public bool IsProductLicenseStatusVisible => IsProductGroupMatch
            && DocumentType.ProductLicenseDocumentStatuses.Any(i => i.Contains(_cart.GetCartDocumentType(CartName))) 
            && Settings.CloudSettings.Product.EnableProductLicense == true;

        public bool IsProductLicenseExpiryDateVisible => ProductLicenseExpiryDate.HasValue && IsProductLicenseStatusVisible;

        /// <summary>
        /// Warns only when a matched license type with a mechanism exists and the status text
        /// contains the expired or no-license resource text.
        /// </summary>
        public bool IsProductLicenseWarningVisible => IsProductLicenseStatusVisible && SelectedProductGroupMatchModel != null && !string.IsNullOrEmpty(SelectedProductGroupMatchModel?.Mechanism) 
            && (ProductLicenseStatusString.Contains(AppResource.ExpiredLicense) 
            || ProductLicenseStatusString.Contains(AppResource.NoLicense));

        /// <summary>
        /// Blocking depends only on the matched type's mechanism containing "block", a
        /// case-sensitive ordinal substring check; it does not require the license status to be
        /// visible.
        /// </summary>
        public bool IsProductLicenseBlocked => SelectedProductGroupMatchModel != null 
            && !string.IsNullOrEmpty(SelectedProductGroupMatchModel?.Mechanism) 
            && SelectedProductGroupMatchModel!.Mechanism.Contains("block");

        /// <summary>
        /// Transparent when no license type is matched; otherwise the color is chosen from the
        /// matched model.
        /// </summary>
        public Color ProductLicenseWarningColor => 
            SelectedProductGroupMatchModel != null ? 
            GetProductLicenseWarningColor(SelectedProductGroupMatchModel) 
            : Color.Transparent;

        private DateTime? _productLicenseExpiryDate;
        /// <summary>
        /// Expiry drives the expired flag, status text, formatted date, warning and color, so all
        /// are raised before the property itself.
        /// </summary>
        public DateTime? ProductLicenseExpiryDate
        {
            get => _productLicenseExpiryDate;
            set
            {
                if (ProductLicenseExpiryDate == value)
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

        private ProductLicenseModel _selectedProductLicense;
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
        /// A missing date counts as expired. Only local calendar dates are compared, so a license
        /// expiring today is still active and becomes expired from tomorrow.
        /// </summary>
        public bool IsProductLicenseExpired
        {
            get
            {
                if (ProductLicenseExpiryDate == null)
                {
                    return true;
                }

                return ProductLicenseExpiryDate.Value.Date < DateTime.Now.Date;
            }
        }

        public string ProductLicenseExpiryDateString
        {
            get
            {
                if (ProductLicenseExpiryDate == null)
                {
                    return string.Empty;
                }

                // The "/" in the custom format is replaced by the current culture's date
                // separator, and the result is inserted into the ValidTillToDate resource text.
                return string.Format(AppResource.ValidTillToDate, ProductLicenseExpiryDate.Value.ToString("dd/MM/yyyy"));
            }
        }

        /// <summary>
        /// No group match or no expiry date gives NoLicense; otherwise ActiveLicense or
        /// ExpiredLicense according to IsProductLicenseExpired. The warning above matches on these
        /// texts.
        /// </summary>
        public string ProductLicenseStatusString
        {
            get
            {
                if (!IsProductGroupMatch || ProductLicenseExpiryDate == null)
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

        private bool _isProductGroupMatch;
        /// <summary>
        /// The group match gates every license display property, so a change re-raises all of them.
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

        private ProductLicenseTypeModel _selectedProductGroupMatchModel;
        /// <summary>
        /// The matched license type supplies the mechanism used by the warning, color and blocking
        /// checks.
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

        private IList<ProductLicenseTypeModel> _availableProductLicenses;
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
        /// Hands the current license state to the product integrity service and assigns each
        /// returned value through its setter, so changed values raise their dependent notifications
        /// and unchanged ones raise none. AvailableProductLicenses is passed in but not written
        /// back.
        /// </summary>
        private void GetProductLicenseExpiryDate(WpUser selectedUser, WpProduct selectedProduct)
        {
            ProductLicenseVariableModel result = _productIntegrity.GetProductLicenseExpiryDate(selectedUser,
                selectedProduct,
                AvailableProductLicenses,
                IsProductGroupMatch,
                ProductLicenseExpiryDate,
                SelectedProductLicense,
                SelectedProductGroupMatchModel);

            IsProductGroupMatch = result.IsProductGroupMatch;
            ProductLicenseExpiryDate = result.ProductLicenseExpiryDate;
            SelectedProductLicense = result.SelectedProductLicense;
            SelectedProductGroupMatchModel = result.SelectedProductGroupMatchModel;
        }
    }
}
