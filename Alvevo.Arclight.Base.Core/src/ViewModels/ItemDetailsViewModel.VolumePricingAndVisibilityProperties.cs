/*
 * Works out when volume-pricing tables, product information sections, free-of-charge (FOC) rows
 * and reward values should appear on the item details screen, and holds the bindable state they
 * depend on. Volume pricing comes from one of two sources: VolumePricingGroupItems for ordinary
 * products, or SelectedVolumePricingTiersDetailsItem when IsPartOfMixedSkuGroup is true.
 * Visibility checks and VolumePricingTableContent switch between these two sources on that flag.
 * Each setter returns early when the value is unchanged. Otherwise it stores the value, raises
 * change notifications for the computed properties that read it, and raises its own notification
 * last. Command properties build a new Command on every read, so raising their notification makes
 * bindings pick up a fresh instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using MvvmCross.Base;
using Newtonsoft.Json;
using Xamarin.Forms;
using FFImageLoading;
using Xamarin.Forms.Shapes;
using Application = Xamarin.Forms.Application;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class ItemDetailsViewModel
        : BasePriceViewModelWithResult<Parameters.ItemDetailsParameter, CartLineItemUpdate>, ILineItemViewModel,
          IAddToCartContainer, IPriceEditorConsumer
    {
        /// <summary>
        /// Both branches apply the same rule to different sources. The table is hidden when there
        /// is exactly one item with exactly one pricing entry in quantity mode whose ConditionValue
        /// is 0. Otherwise it is shown whenever the source has any items. A null source yields
        /// false.
        /// </summary>
        public bool IsVolumePricingTableVisible
        {
            get
            {
                // Users who cannot view prices never see the table, whatever pricing data is
                // loaded.
                if (!CanViewPrice)
                {
                    return false;
                }

                var isQuantityModeConditionAvailable = false;
                bool isIndividualLineItemAvailableInVolumePricingGroup;
                bool buyXGetYConditionQtyZero;

                // Mixed-group products take their tiers from the selected tier details item
                // instead of VolumePricingGroupItems.
                if (IsPartOfMixedSkuGroup)
                {
                    // When the selected item is null, the null-conditional makes the comparison
                    // null == 1, which is false, and the second operand is skipped.
                    isIndividualLineItemAvailableInVolumePricingGroup = SelectedVolumePricingTiersDetailsItem?.VolumePricingItems.Count() == 1 && SelectedVolumePricingTiersDetailsItem?.VolumePricingItems.First().VolumePricing.Count() == 1;
                    isQuantityModeConditionAvailable = GetvolumePricingIsQuantityMode(SelectedVolumePricingTiersDetailsItem);
                    if (isIndividualLineItemAvailableInVolumePricingGroup && isQuantityModeConditionAvailable)
                    {
                        // Example: one item with one pricing entry whose ConditionMode is
                        // "quantity" and ConditionValue is 0 gives true here, so the table is
                        // hidden. With ConditionValue 5, execution falls through and the table
                        // shows because the list is non-empty.
                        buyXGetYConditionQtyZero =
                            SelectedVolumePricingTiersDetailsItem?.VolumePricingItems.First()
                                .VolumePricing.First().ConditionValue == 0;

                        if(buyXGetYConditionQtyZero)
                        {
                            return false;
                        }
                    }
                    // The negation is applied to a nullable bool. When the selected item is null,
                    // the whole expression is null and the ?? turns it into false.
                    return !SelectedVolumePricingTiersDetailsItem?.VolumePricingItems
                        .IsNullOrEmpty() ?? false;
                }


                // Same single-entry test as the mixed branch, applied to the product's own volume
                // pricing group.
                isIndividualLineItemAvailableInVolumePricingGroup = VolumePricingGroupItems?.VolumePricingItems.Count() == 1 && VolumePricingGroupItems?.VolumePricingItems.First().VolumePricing.Count() == 1;
                isQuantityModeConditionAvailable = GetvolumePricingIsQuantityMode(VolumePricingGroupItems);
                if (isIndividualLineItemAvailableInVolumePricingGroup && isQuantityModeConditionAvailable)
                {
                    buyXGetYConditionQtyZero = VolumePricingGroupItems?.VolumePricingItems.First().VolumePricing.First().ConditionValue == 0;
                    if(buyXGetYConditionQtyZero)
                    {
                        return false;
                    }
                }

                // A null VolumePricingGroupItems gives null here, which becomes false.
                return !VolumePricingGroupItems?.VolumePricingItems.IsNullOrEmpty() ?? false;
            }
        }

        /// <summary>
        /// Always equals IsVolumePricingTableVisible. Setters that change the table visibility
        /// raise both names.
        /// </summary>
        public bool IsVolumePricingAvailable
        {
            get
            {
                    return IsVolumePricingTableVisible;
            }
        }

        /// <summary>
        /// Reports whether the first pricing entry of the first item uses quantity mode. It returns
        /// false for a null item, an empty item list, an empty pricing list, or a null or empty
        /// ConditionMode. Only the first entry is inspected; later entries are ignored.
        /// </summary>
        private bool GetvolumePricingIsQuantityMode(VolumePricingTiersDetailsItemViewModel volumePricingTiersDetailsItem)
        {
            if (volumePricingTiersDetailsItem == null)
            {
                return false;
            }

            if (volumePricingTiersDetailsItem.VolumePricingItems.IsNullOrEmpty())
            {
                return false;
            }

            if (volumePricingTiersDetailsItem.VolumePricingItems.First().VolumePricing.IsNullOrEmpty())
            {
                return false;
            }

            if (string.IsNullOrEmpty(volumePricingTiersDetailsItem.VolumePricingItems.First()
                                                 .VolumePricing.First().ConditionMode))
            {
                return false;
            }

            // String == is an ordinal, case-sensitive comparison, so "Quantity" would not match.
            return volumePricingTiersDetailsItem.VolumePricingItems.First().VolumePricing
                                                .First().ConditionMode == "quantity";

        }

        /// <summary>
        /// True only in a mixed group and only when at least one group item has a
        /// FirstVisibleVolumePricing. A null collection yields false.
        /// </summary>
        public bool IsMixedSkuVolumePricingTableVisible
        {
            get
            {
                if (IsPartOfMixedSkuGroup)
                {
                    return MixedSkuVolumePricingGroupItems?.Any(i =>
                        i.FirstVisibleVolumePricing != null) ?? false;
                }
                else
                {
                    return false;
                }
            }
        }
        private bool _isPartOfMixedSkuGroup;
        
        /// <summary>
        /// Both IsVolumePricingTableVisible and VolumePricingTableContent branch on this flag. That
        /// is why flipping it re-notifies them along with the mixed-SKU table and the show-all
        /// command.
        /// </summary>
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
                RaisePropertyChanged(() => VolumePricingTableContent);
                RaisePropertyChanged(() => IsVolumePricingTableVisible);
                RaisePropertyChanged(() => IsVolumePricingAvailable);
                RaisePropertyChanged(() => IsMixedSkuVolumePricingTableVisible);
                RaisePropertyChanged(() => ShowAllVolumePricingDetailsCommand);
                RaisePropertyChanged(() => IsPartOfMixedSkuGroup);
            }
        }

        /// <summary>
        /// True when the mixed-SKU group collection has entries. It does not check
        /// IsPartOfMixedSkuGroup.
        /// </summary>
        public bool IsSelectedVariationPartOfMixedGroup => !this.MixedSkuVolumePricingGroupItems.IsNullOrEmpty();
        
        /// <summary>
        /// A new Command is created per read. The selected tier details item arrives as the command
        /// parameter.
        /// </summary>
        public ICommand ShowMixedSkuVolumePricingDetailsCommand => new Command<VolumePricingTiersDetailsItemViewModel>(item => ShowMixedSkuVolumePricingDetails(item));

        /// <summary>
        /// Whitespace-only names count as absent, so no attribute option row is shown for them.
        /// </summary>
        public bool IsAttributeOptionVisible
        {
            get
            {
                return !string.IsNullOrWhiteSpace(VisibleAttributeOptionName);
            }
        }

        /// <summary>
        /// Requires both the app-level UOM setting and a visible attribute option name.
        /// </summary>
        public bool IsAttributeOptionAndUomVisible
        {
            get
            {
                return AppConfiguration.IsUomVisible && IsAttributeOptionVisible;
            }
        }

        /// <summary>
        /// The border shows for submission carts in all cases, and otherwise only when no attribute
        /// option row is visible.
        /// </summary>
        public bool IsBorderVisible
        {
            get
            {
                return IsSubmissionCart || !IsAttributeOptionVisible;
            }
        }

        /// <summary>
        /// Choosing an option only makes sense with two or more options. A null list or a single
        /// option disables the picker.
        /// </summary>
        public bool IsAttributeOptionEnabled
        {
            get
            {
                return VisibleAttributeOptions != null && VisibleAttributeOptions.Count > 1;
            }
        }

        private string _visibleAttributeOptionName;
        /// <summary>
        /// Uses ordinal comparison, so a change in letter case counts as a new value and triggers
        /// the full set of notifications.
        /// </summary>
        public string VisibleAttributeOptionName
        {
            get
            {
                return _visibleAttributeOptionName;
            }
            set
            {
                if (string.Equals(_visibleAttributeOptionName, value, StringComparison.Ordinal))
                {
                    return;
                }

                // The notifications below cover the variation-derived values (weight, volume,
                // points, sales days) and the attribute visibility flags. Bindings re-read all of
                // them after the option name changes.
                _visibleAttributeOptionName = value;
                RaisePropertyChanged(() => SelectedVariation);
                RaisePropertyChanged(() => IsProductBaseUnitPriceVisible);
                RaisePropertyChanged(() => SalesRemainingDays);
                RaisePropertyChanged(() => HasSalesRemainingDays);
                RaisePropertyChanged(() => ProductWeight);
                RaisePropertyChanged(() => HasProductWeight);
                RaisePropertyChanged(() => ProductWeightDisplay);
                RaisePropertyChanged(() => ProductVolume);
                RaisePropertyChanged(() => ShowAllVolumePricingDetailsCommand);
                RaisePropertyChanged(() => RedeemPoints);
                RaisePropertyChanged(() => RedeemPointsText);
                RaisePropertyChanged(() => ShowProductSpecificationsCommand);
                RaisePropertyChanged(() => IsAttributeOptionVisible);
                RaisePropertyChanged(() => IsAttributeOptionAndUomVisible);
                RaisePropertyChanged(() => IsBorderVisible);
                RaisePropertyChanged(() => VisibleAttributeOptionName);
            }
        }

        private string _selectedVisibleAttributeOption;
        /// <summary>
        /// Raises the same variation-derived notifications as VisibleAttributeOptionName plus the
        /// attribute option popup command. It does not raise the attribute visibility or border
        /// flags.
        /// </summary>
        public string SelectedVisibleAttributeOption
        {
            get
            {
                return _selectedVisibleAttributeOption;
            }
            set
            {
                if (string.Equals(_selectedVisibleAttributeOption, value, StringComparison.Ordinal))
                {
                    return;
                }

                _selectedVisibleAttributeOption = value;
                RaisePropertyChanged(() => SelectedVariation);
                RaisePropertyChanged(() => IsProductBaseUnitPriceVisible);
                RaisePropertyChanged(() => SalesRemainingDays);
                RaisePropertyChanged(() => HasSalesRemainingDays);
                RaisePropertyChanged(() => ProductWeight);
                RaisePropertyChanged(() => HasProductWeight);
                RaisePropertyChanged(() => ProductWeightDisplay);
                RaisePropertyChanged(() => ProductVolume);
                RaisePropertyChanged(() => ShowAllVolumePricingDetailsCommand);
                RaisePropertyChanged(() => RedeemPoints);
                RaisePropertyChanged(() => RedeemPointsText);
                RaisePropertyChanged(() => ShowProductSpecificationsCommand);
                RaisePropertyChanged(() => SelectAttributeOptionPopupCommand);
                RaisePropertyChanged(() => SelectedVisibleAttributeOption);
            }
        }

        /// <summary>
        /// ProductWeight falls back to 0 when there is no selected variation, so a missing
        /// variation and a zero weight both hide the weight.
        /// </summary>
        public bool HasProductWeight => ProductWeight != 0m;

        public decimal ProductWeight => SelectedVariation?.Weight ?? 0m;

        public decimal ProductVolume => SelectedVariation?.Volume ?? 0m;

        /// <summary>
        /// The store's weight unit is appended directly after the number with no separator. For
        /// example, 2.5 with unit "kg" gives "2.5kg".
        /// </summary>
        public string ProductWeightDisplay => $"{ProductWeight}{Settings.SiteMeta.Store.Meta.WeightUnit}";

        private bool _isWholesaleProduct;
        /// <summary>
        /// Wholesale status feeds IsBranchesInfoVisible, which in turn feeds VisibleHeaderCount and
        /// IsProductInformationDetailsVisible. That chain is why all three are re-notified along
        /// with the price-editing and stock flags.
        /// </summary>
        public bool IsWholesaleProduct
        {
            get => _isWholesaleProduct;
            set
            {
                if (_isWholesaleProduct == value)
                {
                    return;
                }

                _isWholesaleProduct = value;
                RaisePropertyChanged(() => IsBranchesInfoVisible);
                RaisePropertyChanged(() => VisibleHeaderCount);
                RaisePropertyChanged(() => IsProductInformationDetailsVisible);
                RaisePropertyChanged(() => CanEditPriceForNonPackageProduct);
                RaisePropertyChanged(() => IsEditUnitPriceVisible);
                RaisePropertyChanged(() => EditUnitPriceCommand);
                RaisePropertyChanged(() => IsRemainingStockVisible);
                RaisePropertyChanged(() => IsWholesaleProduct);
            }
        }

        private WholesaleProductDetailsItemViewModel _wholesaleProductDetailsItemViewModel;
        public WholesaleProductDetailsItemViewModel WholesaleProductDetailsItemViewModel
        {
            get => _wholesaleProductDetailsItemViewModel;
            set
            {
                if (Equals(_wholesaleProductDetailsItemViewModel, value))
                {
                    return;
                }

                _wholesaleProductDetailsItemViewModel = value;
                RaisePropertyChanged(() => WholesaleProductDetailsItemViewModel);
            }
        }

        /// <summary>
        /// The wholesale details item bound to the control is passed as the command parameter.
        /// </summary>
        public ICommand AddWholesaleProductToCartCommand => new Command<WholesaleProductDetailsItemViewModel>(AddWholesaleProductToCart);

        private decimal _productStockQuantity;
        /// <summary>
        /// Equals on the boxed decimals compares values, so 5 and 5.00 count as equal and raise
        /// nothing.
        /// </summary>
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

        private StockQuantityModel _productStockQuantityModel;
        /// <summary>
        /// Equals falls back to reference equality unless StockQuantityModel overrides it.
        /// </summary>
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

        /// <summary>
        /// FOC lines require four conditions at once: the catalog's Rep setting is true, the user
        /// is a rep, redeem mode is off, and the product is not a bundle.
        /// </summary>
        public bool EnableFocLineItem
        {
            get
            {
                // Any missing level in the settings chain yields null, and comparing null with
                // true gives false.
                var enableAddingFocLineItems = Settings.CloudSettings?.SettingsCatalog?.EnableAddingFocLineItems
                    ?.Rep;
                return enableAddingFocLineItems
                       == true && AppConfiguration.IsRep && !IsRedeemMode && !Product.IsBundle;
            }
        }

        private bool _isFocVisible;
        /// <summary>
        /// Changing visibility also re-notifies FocHeightRequest, because the row height is derived
        /// from this flag.
        /// </summary>
        public bool IsFocVisible
        {
            get => _isFocVisible;
            set
            {
                if (_isFocVisible == value)
                {
                    return;
                }

                _isFocVisible = value;
                RaisePropertyChanged(() => FocHeightRequest);
                RaisePropertyChanged(() => IsFocVisible);
            }
        }

        /// <summary>
        /// A height of 0 collapses the FOC row instead of only hiding its content.
        /// </summary>
        public float FocHeightRequest => IsFocVisible ? 50 : 0;

        private decimal _focQuantity;
        /// <summary>
        /// The FOC quantity takes part in deciding whether the item can be added or updated. The
        /// add-to-cart state and both commands are therefore re-notified here.
        /// </summary>
        public decimal FocQuantity
        {
            get => _focQuantity;
            set
            {
                if (Equals(_focQuantity, value))
                {
                    return;
                }

                _focQuantity = value;
                RaisePropertyChanged(() => CanAddToCart);
                RaisePropertyChanged(() => AddToCartCommand);
                RaisePropertyChanged(() => UpdateItemCommand);
                RaisePropertyChanged(() => FocQuantity);
            }
        }

        private string _focSelectedVisibleAttributeOption;
        /// <summary>
        /// Only the popup command depends on this value. The main variation-derived properties stay
        /// tied to SelectedVisibleAttributeOption.
        /// </summary>
        public string FocSelectedVisibleAttributeOption
        {
            get
            {
                return _focSelectedVisibleAttributeOption;
            }
            set
            {
                if (string.Equals(_focSelectedVisibleAttributeOption, value, StringComparison.Ordinal))
                {
                    return;
                }

                _focSelectedVisibleAttributeOption = value;
                RaisePropertyChanged(() => SelectAttributeOptionPopupCommand);
                RaisePropertyChanged(() => FocSelectedVisibleAttributeOption);
            }
        }
        
        public bool IsProductDescriptionVisible => !string.IsNullOrEmpty(Product.Description);

        public bool IsBundleProductDetailsVisible => Product.IsBundle;

        public bool IsCompositeProductDetailsVisible => Product.IsComposite;

        /// <summary>
        /// Counts how many of the five information sections are visible. For example, a bundle
        /// product with a description and no other sections gives 2. A result of 0 hides the whole
        /// information area through IsProductInformationDetailsVisible.
        /// </summary>
        public int VisibleHeaderCount
        {
            get
            {
                var i = 0;

                if (IsProductDescriptionVisible)
                {
                    i++;
                }

                if (IsBranchesInfoVisible)
                {
                    i++;
                }

                if (IsInternalDescriptionVisible)
                {
                    i++;
                }

                if (IsCompositeProductDetailsVisible)
                {
                    i++;
                }

                if (IsBundleProductDetailsVisible)
                {
                    i++;
                }

                return i;
            }
        }

        public bool IsMustSell => Product.IsMustSell;

        private bool _showProductPrice;
        /// <summary>
        /// The setter is protected, so only this class and its subclasses can change it. It also
        /// re-notifies the composite price flag.
        /// </summary>
        public bool ShowProductPrice
        {
            get => _showProductPrice;
            protected set
            {
                if (_showProductPrice == value)
                {
                    return;
                }

                _showProductPrice = value;
                RaisePropertyChanged(() => ShouldShowCompositePrice);
                RaisePropertyChanged(() => ShowProductPrice);
            }
        }

        private bool _isUomQtyAvailable;
        public bool IsUomQtyAvailable
        {
            get => _isUomQtyAvailable;
            set
            {
                if (_isUomQtyAvailable == value)
                {
                    return;
                }

                _isUomQtyAvailable = value;
                RaisePropertyChanged(() => IsUomQtyAvailable);
            }
        }

        private bool _isPriceAvailable;
        public bool IsPriceAvailable
        {
            get => _isPriceAvailable;
            set
            {
                if (_isPriceAvailable == value)
                {
                    return;
                }

                _isPriceAvailable = value;
                RaisePropertyChanged(() => IsPriceAvailable);
            }
        }



        private bool _isUpdateButtonVisible;
        public bool IsUpdateButtonVisible
        {
            get => _isUpdateButtonVisible;
            set
            {
                if (_isUpdateButtonVisible == value)
                {
                    return;
                }

                _isUpdateButtonVisible = value;
                RaisePropertyChanged(() => IsUpdateButtonVisible);
            }
        }

        private bool _isImagesVisible;
        public bool IsImagesVisible
        {
            get => _isImagesVisible;
            set
            {
                if (_isImagesVisible == value)
                {
                    return;
                }

                _isImagesVisible = value;
                RaisePropertyChanged(() => IsImagesVisible);
            }
        }

        /// <summary>
        /// Internal descriptions are shown to rep users only, and only when the text is non-empty.
        /// </summary>
        public bool IsInternalDescriptionVisible =>
            AppConfiguration.IsRep && !string.IsNullOrEmpty(Product.InternalDescription);

        /// <summary>
        /// Depends on the current session user holding the exact-stock permission string.
        /// </summary>
        public bool ShowExactStockQuantity => Session.CurrentUser.Can("read_exact_stock_quantities");

        public bool CanShowAllVolumePricingDetails => true;

        public bool IsProductInformationDetailsVisible => VisibleHeaderCount > 0;

        /// <summary>
        /// Needs the inventory permission and at least one inventory item, and the product must not
        /// be wholesale.
        /// </summary>
        public bool IsBranchesInfoVisible =>
            CurrentUser.Can("read_inventory_details") && ProductVariationInventoryItems.Any() && !IsWholesaleProduct;

        private decimal _rewardPoints;
        public decimal RewardPoints
        {
            get => _rewardPoints;
            set
            {
                if (Equals(_rewardPoints, value))
                {
                    return;
                }

                _rewardPoints = value;
                RaisePropertyChanged(() => RewardPoints);
            }
        }

        /// <summary>
        /// Returns 0 when the store has no earn rate configured.
        /// </summary>
        public decimal RewardRate => Settings.SiteMeta.Store.Meta.Loyalty.EarnPointsPerDollar.GetValueOrDefault();

        private bool _isRewardAvailable;
        public bool IsRewardAvailable
        {
            get => _isRewardAvailable;
            protected set
            {
                if (_isRewardAvailable == value)
                {
                    return;
                }

                _isRewardAvailable = value;
                RaisePropertyChanged(() => IsRewardAvailable);
            }
        }

        /// <summary>
        /// Returns 0 while points are not shown. Otherwise the reward service computes earned or
        /// redeem points for the product, the selected variation and the point configuration,
        /// taking the submission-cart flag into account.
        /// </summary>
        public decimal RedeemPoints
        {
            get
            {
                bool isSubmissionCart = IsSubmissionCart;
                if (!IsShowingPoints)
                {
                    return 0m;
                }
                return _rewardService.GetEarnedOrRedeemPoints(Product, SelectedVariation, PointConfiguration, isSubmissionCart);
            }
        }

        public string RedeemPointsText
        {
            get
            {
                // The number format is picked by the app configuration type, so the same points
                // value can render differently per app type.
                return RedeemPoints.ToString(ConstantValues.GetNumberFormat(AppConfiguration.Type));
            }
        }

        private decimal _currentPurchasedValue;
        /// <summary>
        /// PurchaseLimitProgress is re-notified because it is derived from this value.
        /// </summary>
        public decimal CurrentPurchasedValue
        {
            get => _currentPurchasedValue;
            set
            {
                if (Equals(_currentPurchasedValue, value))
                {
                    return;
                }

                _currentPurchasedValue = value;
                RaisePropertyChanged(() => PurchaseLimitProgress);
                RaisePropertyChanged(() => CurrentPurchasedValue);
            }
        }

        
        /// <summary>
        /// The show-all command is re-notified by several setters. Because it is rebuilt on each
        /// read, bindings receive a fresh Command afterwards.
        /// </summary>
        public ICommand ShowAllVolumePricingDetailsCommand => new Xamarin.Forms.Command(() => this.ShowAllVolumePricingDetails());

        private VolumePricingTiersDetailsItemViewModel _volumePricingGroupItems;
        /// <summary>
        /// The private setter keeps this source under this class's control. Changing it refreshes
        /// VolumePricingItems, the table content and both visibility flags.
        /// </summary>
        public VolumePricingTiersDetailsItemViewModel VolumePricingGroupItems
        {
            get => _volumePricingGroupItems;
            private set
            {
                if (Equals(_volumePricingGroupItems, value))
                {
                    return;
                }

                _volumePricingGroupItems = value;
                RaisePropertyChanged(() => VolumePricingItems);
                RaisePropertyChanged(() => VolumePricingTableContent);
                RaisePropertyChanged(() => IsVolumePricingTableVisible);
                RaisePropertyChanged(() => IsVolumePricingAvailable);
                RaisePropertyChanged(() => ShowAllVolumePricingDetailsCommand);
                RaisePropertyChanged(() => VolumePricingGroupItems);
            }
        }

        private VolumePricingTiersDetailsItemViewModel _selectedVolumePricingTiersDetailsItem;
        /// <summary>
        /// Used as the table source only while IsPartOfMixedSkuGroup is true. The table content and
        /// visibility are still re-notified on every change.
        /// </summary>
        public VolumePricingTiersDetailsItemViewModel SelectedVolumePricingTiersDetailsItem
        {
            get => _selectedVolumePricingTiersDetailsItem;
            set
            {
                if (Equals(_selectedVolumePricingTiersDetailsItem, value))
                {
                    return;
                }

                _selectedVolumePricingTiersDetailsItem = value;
                RaisePropertyChanged(() => VolumePricingTableContent);
                RaisePropertyChanged(() => IsVolumePricingTableVisible);
                RaisePropertyChanged(() => IsVolumePricingAvailable);
                RaisePropertyChanged(() => SelectedVolumePricingTiersDetailsItem);
            }
        }

        private VolumePricingTiersDetailsItemViewModel _selectedMixedSkuVolumePricingTiersDetailsItem;
        /// <summary>
        /// Unlike SelectedVolumePricingTiersDetailsItem, changing this raises only its own
        /// notification.
        /// </summary>
        public VolumePricingTiersDetailsItemViewModel SelectedMixedSkuVolumePricingTiersDetailsItem

        {
            get => _selectedMixedSkuVolumePricingTiersDetailsItem;
            set
            {
                if (Equals(_selectedMixedSkuVolumePricingTiersDetailsItem, value))
                {
                    return;
                }

                _selectedMixedSkuVolumePricingTiersDetailsItem = value;
                RaisePropertyChanged(() => SelectedMixedSkuVolumePricingTiersDetailsItem);
            }
        }

        private VolumePricingTiersDetailsItemViewModel _selectedVolumePricingTiersDetailsItemForPopup;
        /// <summary>
        /// Holds the item shown in the pricing popup. Setting it affects no other property.
        /// </summary>
        public VolumePricingTiersDetailsItemViewModel SelectedVolumePricingTiersDetailsItemForPopup
        {
            get => _selectedVolumePricingTiersDetailsItemForPopup;
            set
            {
                if (Equals(_selectedVolumePricingTiersDetailsItemForPopup, value))
                {
                    return;
                }

                _selectedVolumePricingTiersDetailsItemForPopup = value;
                RaisePropertyChanged(() => SelectedVolumePricingTiersDetailsItemForPopup);
            }
        }

        /// <summary>
        /// When no group is set, a new empty collection is returned on each read. Bindings always
        /// get a non-null list, but items added to that list are not kept.
        /// </summary>
        public ObservableCollection<VolumePricingListItemViewModel> VolumePricingItems => VolumePricingGroupItems?.VolumePricingItems ??
                     new ObservableCollection<VolumePricingListItemViewModel>();

        private ObservableCollection<VolumePricingTiersDetailsItemViewModel> _mixedSkuVolumePricingGroupItems;
        /// <summary>
        /// Equals compares collection references, so assigning a different collection with the same
        /// contents still notifies. Changing the existing collection in place raises nothing from
        /// this setter.
        /// </summary>
        public ObservableCollection<VolumePricingTiersDetailsItemViewModel> MixedSkuVolumePricingGroupItems
        {
            get => _mixedSkuVolumePricingGroupItems;
            set
            {
                if (Equals(MixedSkuVolumePricingGroupItems, value))
                {
                    return;
                }

                _mixedSkuVolumePricingGroupItems = value;
                RaisePropertyChanged(() => IsMixedSkuVolumePricingTableVisible);

                RaisePropertyChanged(() => ShowAllVolumePricingDetailsCommand);
                RaisePropertyChanged(() => IsSelectedVariationPartOfMixedGroup);
                RaisePropertyChanged(() => MixedSkuVolumePricingGroupItems);
            }
        }

        /// <summary>
        /// In a mixed group this reads SelectedVolumePricingTiersDetailsItem without a null check.
        /// It therefore requires that item to be set whenever IsPartOfMixedSkuGroup is true.
        /// </summary>
        public ObservableCollection<VolumePricingListItemViewModel> VolumePricingTableContent => IsPartOfMixedSkuGroup ? SelectedVolumePricingTiersDetailsItem.VolumePricingItems : VolumePricingItems;
    }
}
