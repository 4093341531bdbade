/*
 * Holds the cart's money, points and weight totals, its document-type and status flags, and the
 * item collection that most of these values come from. The money, points and weight totals are
 * worked out on each read by summing over Items. The discount, rounding and sales-return totals
 * are stored values with plain setters. Each setter compares the new value with the old one and
 * then raises change notifications for the properties that depend on it, so bound views read the
 * computed getters again. Tax lines are built by grouping items by tax class, with package parents
 * expanded into their package items, and then asking _tax for each class's display name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using DynamicData;
using DynamicData.Binding;
using Humanizer;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using ReactiveUI;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class CartViewModel : BasePriceViewModel<CartParameter>, IAddToCartContainer, IPriceEditorConsumer
    {
        /// <summary>
        /// Marks that a rebuild has been requested. Changing it also notifies IsRebuildForced, so
        /// any binding on that property reads it again whenever this flag flips.
        /// </summary>
        private bool _isRebuildTriggered;
        public bool IsRebuildTriggered
        {
            get => _isRebuildTriggered;
            set
            {
                if (_isRebuildTriggered == value)
                {
                    return;
                }

                _isRebuildTriggered = value;
                RaisePropertyChanged(nameof(IsRebuildForced));
                RaisePropertyChanged(nameof(IsRebuildTriggered));
            }
        }

        /// <summary>
        /// Counts how often the view has appeared. Like IsRebuildTriggered, a change here also
        /// notifies IsRebuildForced.
        /// </summary>
        private int _viewAppearedCount;
        public int ViewAppearedCount
        {
            get => _viewAppearedCount;
            set
            {
                if (_viewAppearedCount == value)
                {
                    return;
                }

                _viewAppearedCount = value;
                RaisePropertyChanged(nameof(IsRebuildForced));
                RaisePropertyChanged(nameof(ViewAppearedCount));
            }
        }

        private bool _shouldPreventInitialize;
        public bool ShouldPreventInitialize
        {
            get => _shouldPreventInitialize;
            set
            {
                if (_shouldPreventInitialize == value)
                {
                    return;
                }

                _shouldPreventInitialize = value;
                RaisePropertyChanged(nameof(ShouldPreventInitialize));
            }
        }

        private bool _isSelectedUserChanged;
        public bool IsSelectedUserChanged
        {
            get => _isSelectedUserChanged;
            set
            {
                if (_isSelectedUserChanged == value)
                {
                    return;
                }

                _isSelectedUserChanged = value;
                RaisePropertyChanged(nameof(IsSelectedUserChanged));
            }
        }

        /// <summary>
        /// Uses an exact, case-sensitive match against the literal document type name, so any other
        /// spelling or casing counts as a different document type.
        /// </summary>
        public bool IsDocumentTypeGoodsReceivedNote => SelectedDocumentType == "Goods Received Note";
        /// <summary>
        /// The extended Next button follows the goods-received-note type directly, so it changes
        /// together with IsDocumentTypeGoodsReceivedNote.
        /// </summary>
        public bool IsNextButtonExtended => IsDocumentTypeGoodsReceivedNote;

        public bool IsPriceRelatedInformationDisabled => GetIsPriceRelatedInformationDisabled();

        /// <summary>
        /// Price-related information is disabled only for the goods received note type; every other
        /// type, including a null selection, returns false.
        /// </summary>
        private bool GetIsPriceRelatedInformationDisabled()
        {
            if (IsDocumentTypeGoodsReceivedNote)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// In points mode the result is a sum of redeem points, not money. Otherwise it is SubTotal
        /// plus shipping and insurance. Reading Total therefore reads SubTotal, which also updates
        /// SubTotalUi as a side effect.
        /// </summary>
        public decimal Total
        {
            get
            {
                if (IsDisplayingPoints)
                {
                    // Example: two lines worth 50 and 30 redeem points give a Total of 80. Fees
                    // are never added in this mode.
                    return Items.Sum(i => i.TotalRedeemPoints);
                }
                else
                {
                    return SubTotal + ShippingFee + InsuranceFee;
                }
            }
        }

        /// <summary>
        /// Points are shown when the cart is in any one of these three modes.
        /// </summary>
        private bool IsDisplayingPoints => IsRedeemMode || IsDirectB2C || IsSubmissionMode;
        public string TotalText
        {
            get
            {
                // Both branches use the number format for the current app configuration type, so
                // points and money are formatted the same way.
                var numberFormat = Total.ToString(ConstantValues.GetNumberFormat(AppConfiguration.Type));

                if (IsDisplayingPoints)
                {
                    // In points mode the formatted point total is returned as is, and the
                    // tax-inclusive setting plays no part.
                    return numberFormat;
                }

                // Outside points mode, ShouldDisplayPriceInclusiveOfTax decides whether the text
                // shows TaxInclusiveTotal or Total.
                return !ShouldDisplayPriceInclusiveOfTax ? TaxInclusiveTotal.ToString(ConstantValues.GetNumberFormat(AppConfiguration.Type)) : numberFormat;
            }
        }

        /// <summary>
        /// Holds the last value computed by SubTotal. It is only as current as the most recent read
        /// of SubTotal, so code that needs it fresh must read SubTotal first.
        /// </summary>
        private decimal _subTotalUi;
        public decimal SubTotalUi
        {
            get => _subTotalUi;
            set
            {
                if (decimal.Equals(_subTotalUi, value))
                {
                    return;
                }

                _subTotalUi = value;
                RaisePropertyChanged(nameof(SubTotalUi));
            }
        }

        public decimal SubTotal
        {
            get
            {
                // The tax-inclusive setting chooses which line total is summed. Example: lines
                // with Total 100 and 50 and TaxInclusiveTotal 106 and 53 give 150 when the setting
                // is off and 159 when it is on.
                var result = ShouldDisplayPriceInclusiveOfTax
                    ? Items.Sum(i => i.TaxInclusiveTotal)
                    : Items.Sum(i => i.Total);

                // Storing the result here raises a SubTotalUi change only when the value has
                // actually moved, because its setter ignores equal values.
                SubTotalUi = result;

                return result;
            }
        }

        /// <summary>
        /// A change also notifies TaxNameAndTaxRates, because each tax item copies the currency
        /// symbol when it is created and does not update it afterwards.
        /// </summary>
        private string _currencySymbol;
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
                RaisePropertyChanged(nameof(TaxNameAndTaxRates));
                RaisePropertyChanged(nameof(CurrencySymbol));
            }
        }

        /// <summary>
        /// Switching between tax-inclusive and tax-exclusive display changes which sum SubTotal
        /// uses. The setter therefore notifies every total, the discount values and the commands
        /// that depend on them.
        /// </summary>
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
                RaisePropertyChanged(nameof(TotalText));
                RaisePropertyChanged(nameof(SubTotal));
                RaisePropertyChanged(nameof(Total));
                RaisePropertyChanged(nameof(TotalDiscount));
                RaisePropertyChanged(nameof(IsDiscounted));
                RaisePropertyChanged(nameof(UpdateMixedGroupCartItemsPriceCommand));
                RaisePropertyChanged(nameof(ConfirmCommand));
                RaisePropertyChanged(nameof(ShouldDisplayPriceInclusiveOfTax));
            }
        }

        /// <summary>
        /// Always uses the items' tax-inclusive totals, whatever the display setting, plus shipping
        /// and insurance fees.
        /// </summary>
        public decimal TaxInclusiveTotal => Items.Sum(i => i.TaxInclusiveTotal) + ShippingFee + InsuranceFee;

        /// <summary>
        /// Stored only; nothing in this file derives it from Items.
        /// </summary>
        private decimal _taxInclusiveTotalAfterDiscount;
        public decimal TaxInclusiveTotalAfterDiscount
        {
            get => _taxInclusiveTotalAfterDiscount;
            set
            {
                if (decimal.Equals(_taxInclusiveTotalAfterDiscount, value))
                {
                    return;
                }

                _taxInclusiveTotalAfterDiscount = value;
                RaisePropertyChanged(nameof(TaxInclusiveTotalAfterDiscount));
            }
        }

        /// <summary>
        /// A new collection is built from the tax summary on every read, so bindings get fresh
        /// objects each time this property is notified.
        /// </summary>
        public ObservableCollection<TaxItemViewModel> TaxNameAndTaxRates => CalculateTaxSummary().ToObservableCollection();

        /// <summary>
        /// Public entry point for the per-tax-name summary, for callers that need a list rather
        /// than a bound collection.
        /// </summary>
        public IList<TaxItemViewModel> CalculateTaxSummary() => GetTaxSummary();

        /// <summary>
        /// Get tax_class grouping
        /// </summary>
        /// <returns>
        /// The tax class grouping.
        /// </returns>
        private IDictionary<string, IList<CartItemViewModel>> GetTaxClassGrouping()
        {
            // Keys are tax classes. Each value lists the cart lines in that class, in the order
            // they appear in Items.
            var dictionary = new Dictionary<string, IList<CartItemViewModel>>();

            foreach (var cartItem in Items)
            {
                // For a package parent, only its package items are grouped; the parent's own
                // TaxClass is never read.
                if (cartItem.IsPackageParent)
                {
                    foreach (var packageCartItem in cartItem.PackageItems)
                    {
                        var taxClass = packageCartItem.TaxClass;
                        // Package items with a null or empty tax class are left out of every
                        // group, and so add nothing to the tax summary.
                        if (!string.IsNullOrEmpty(taxClass))
                        {
                            if (dictionary.ContainsKey(taxClass))
                            {
                                dictionary[taxClass].Add(packageCartItem);
                            }
                            else
                            {
                                dictionary.Add(taxClass, new List<CartItemViewModel> { packageCartItem });
                            }
                        }
                    }

                    // Skips the plain-item handling below so that the parent is not counted a
                    // second time.
                    continue;
                }

                var tc = cartItem.TaxClass;
                // Plain items without a tax class are left out, just like package items.
                if (!string.IsNullOrEmpty(tc))
                {
                    if (dictionary.ContainsKey(tc))
                    {
                        dictionary[tc].Add(cartItem);
                    }
                    else
                    {
                        dictionary.Add(tc, new List<CartItemViewModel>() { cartItem });
                    }
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Get the tax summary
        /// </summary>
        /// <returns>The tax summary, one item per tax name with its tax total</returns>
        private IList<TaxItemViewModel> GetTaxSummary()
        {
            // Builds one entry per tax class that has a non-empty tax name.
            var taxArray = new List<TaxItemViewModel>();
            var dictionary = GetTaxClassGrouping();

            foreach (var pair in dictionary)
            {
                var taxClass = pair.Key;
                var taxName = _tax.GetTaxName(taxClass);
                // A class whose name lookup returns null or empty is dropped, so its lines add no
                // tax to the summary.
                if (string.IsNullOrEmpty(taxClass) || string.IsNullOrEmpty(taxName)) continue;
                // The tax for a class is each line's Total times its TaxRate, summed. Example:
                // lines with Total 100 and 50 at TaxRate 0.06 give 6 + 3 = 9.
                var sum = pair.Value.Sum(x => x.Total * x.TaxRate);

                // The current CurrencySymbol is copied into each item, which is why the
                // CurrencySymbol setter notifies TaxNameAndTaxRates.
                taxArray.Add(new TaxItemViewModel() { TaxName = taxName, SumOfTaxes = sum, CurrencySymbol = CurrencySymbol });
            }

            return taxArray;
        }

        public decimal TotalRewardPoints
        {
            get
            {
                // Redeem mode earns no reward points. Otherwise each line's points are multiplied
                // by its quantity; for example, 10 points at quantity 3 plus 5 points at quantity
                // 2 give 40.
                return IsRedeemMode ? 0 : Items.Sum(i => i.RewardPoints * i.Quantity);
            }
        }

        public string TotalRewardPointsText
        {
            get
            {
                return TotalRewardPoints.ToString(ConstantValues.GetNumberFormat(AppConfiguration.Type));
            }
        }

        /// <summary>
        /// The sales-return totals are stored values. Each change also notifies ConfirmCommand so
        /// that bound controls fetch the command again.
        /// </summary>
        private decimal _totalSalesReturn;
        public decimal TotalSalesReturn
        {
            get => _totalSalesReturn;
            set
            {
                if (decimal.Equals(_totalSalesReturn, value))
                {
                    return;
                }

                _totalSalesReturn = value;
                RaisePropertyChanged(nameof(ConfirmCommand));
                RaisePropertyChanged(nameof(TotalSalesReturn));
            }
        }

        private decimal _totalSalesReturnAfterRoundingAdjustment;
        public decimal TotalSalesReturnAfterRoundingAdjustment
        {
            get => _totalSalesReturnAfterRoundingAdjustment;
            set
            {
                if (decimal.Equals(_totalSalesReturnAfterRoundingAdjustment, value))
                {
                    return;
                }

                _totalSalesReturnAfterRoundingAdjustment = value;
                RaisePropertyChanged(nameof(ConfirmCommand));
                RaisePropertyChanged(nameof(TotalSalesReturnAfterRoundingAdjustment));
            }
        }

        private decimal _totalSalesReturnTaxInclusiveAfterRoundingAdjustment;
        public decimal TotalSalesReturnTaxInclusiveAfterRoundingAdjustment
        {
            get => _totalSalesReturnTaxInclusiveAfterRoundingAdjustment;
            set
            {
                if (decimal.Equals(_totalSalesReturnTaxInclusiveAfterRoundingAdjustment, value))
                {
                    return;
                }

                _totalSalesReturnTaxInclusiveAfterRoundingAdjustment = value;
                RaisePropertyChanged(nameof(ConfirmCommand));
                RaisePropertyChanged(nameof(TotalSalesReturnTaxInclusiveAfterRoundingAdjustment));
            }
        }

        /// <summary>
        /// Summed over the top-level lines only, using each line's own TotalProductWeight.
        /// </summary>
        public decimal TotalProductWeight => Items.Sum(i => i.TotalProductWeight);

        /// <summary>
        /// True when the summed weight is non-zero, which includes a negative total.
        /// </summary>
        public bool HasTotalProductWeight => TotalProductWeight != decimal.Zero;

        /// <summary>
        /// Adds a ± prefix and the store's weight unit. Example: a weight of 2.5 with unit "kg"
        /// displays as "±2.5kg".
        /// </summary>
        public string TotalProductWeightDisplay => $"±{TotalProductWeight}{Settings.SiteMeta.Store.Meta.WeightUnit}";

        private ObservableCollection<OrderDiscountItemViewModel> _discountItems;
        /// <summary>
        /// The setter compares references, so assigning the same collection instance does nothing.
        /// Adding or removing discount items in place does not raise these notifications.
        /// </summary>
        public ObservableCollection<OrderDiscountItemViewModel> DiscountItems
        {
            get => _discountItems;
            set
            {
                if (Equals(DiscountItems, value))
                {
                    return;
                }

                _discountItems = value;
                RaisePropertyChanged(nameof(UpdateMixedGroupCartItemsPriceCommand));
                RaisePropertyChanged(nameof(ConfirmCommand));
                RaisePropertyChanged(nameof(DiscountItems));
            }
        }

        /// <summary>
        /// Tracks whether discount editing is in progress; ToggleEditDiscountCommand is the command
        /// bound for toggling it.
        /// </summary>
        private bool _isEditingDiscount;
        public bool IsEditingDiscount
        {
            get => _isEditingDiscount;
            set
            {
                if (_isEditingDiscount == value)
                {
                    return;
                }

                _isEditingDiscount = value;
                RaisePropertyChanged(nameof(IsEditingDiscount));
            }
        }

        /// <summary>
        /// True only for a positive difference between Total and TotalAfterDiscount; a zero or
        /// negative difference reads as not discounted.
        /// </summary>
        public bool IsDiscounted
        {
            get
            {
                return TotalDiscount > decimal.Zero;
            }
        }

        private decimal _totalAfterDiscount;
        /// <summary>
        /// Setting the discounted total also notifies TotalDiscount and IsDiscounted, because both
        /// are derived from it.
        /// </summary>
        public decimal TotalAfterDiscount
        {
            get => _totalAfterDiscount;
            set
            {
                if (decimal.Equals(_totalAfterDiscount, value))
                {
                    return;
                }

                _totalAfterDiscount = value;
                RaisePropertyChanged(nameof(TotalDiscount));
                RaisePropertyChanged(nameof(IsDiscounted));
                RaisePropertyChanged(nameof(TotalAfterDiscount));
            }
        }

        /// <summary>
        /// Stored value; a change also notifies the price-update and confirm commands so their
        /// bindings are read again.
        /// </summary>
        private decimal _totalTaxInclusiveAfterRoundingAdjustment;
        public decimal TotalTaxInclusiveAfterRoundingAdjustment
        {
            get => _totalTaxInclusiveAfterRoundingAdjustment;
            set
            {
                if (decimal.Equals(_totalTaxInclusiveAfterRoundingAdjustment, value))
                {
                    return;
                }

                _totalTaxInclusiveAfterRoundingAdjustment = value;
                RaisePropertyChanged(nameof(UpdateMixedGroupCartItemsPriceCommand));
                RaisePropertyChanged(nameof(ConfirmCommand));
                RaisePropertyChanged(nameof(TotalTaxInclusiveAfterRoundingAdjustment));
            }
        }

        private decimal _totalTaxExclusiveAfterRoundingAdjustment;
        public decimal TotalTaxExclusiveAfterRoundingAdjustment
        {
            get => _totalTaxExclusiveAfterRoundingAdjustment;
            set
            {
                if (decimal.Equals(_totalTaxExclusiveAfterRoundingAdjustment, value))
                {
                    return;
                }

                _totalTaxExclusiveAfterRoundingAdjustment = value;
                RaisePropertyChanged(nameof(TotalTaxExclusiveAfterRoundingAdjustment));
            }
        }

        /// <summary>
        /// A change also notifies HasRoundingAdjustment, which hides the adjustment whenever it is
        /// exactly zero.
        /// </summary>
        private decimal _roundingAdjustment;
        public decimal RoundingAdjustment
        {
            get => _roundingAdjustment;
            set
            {
                if (decimal.Equals(_roundingAdjustment, value))
                {
                    return;
                }

                _roundingAdjustment = value;
                RaisePropertyChanged(nameof(HasRoundingAdjustment));
                RaisePropertyChanged(nameof(UpdateMixedGroupCartItemsPriceCommand));
                RaisePropertyChanged(nameof(ConfirmCommand));
                RaisePropertyChanged(nameof(RoundingAdjustment));
            }
        }

        public bool EnableRoundingAdjustments => Settings.CloudSettings.SettingsCart.EnableRoundingAdjustments;

        /// <summary>
        /// Shown only when prices are visible, the cart setting allows rounding adjustments, and
        /// the adjustment is non-zero.
        /// </summary>
        public bool HasRoundingAdjustment => CanViewPrice && EnableRoundingAdjustments && RoundingAdjustment != decimal.Zero;

        /// <summary>
        /// The document type can be changed for every cart except the one whose initial parameter
        /// names it "DocumentTransfer".
        /// </summary>
        public bool IsSelectedDocumentTypeEnable => InitialParameter.CartName != "DocumentTransfer";

        /// <summary>
        /// Gets the total discount.
        /// </summary>
        public decimal TotalDiscount
        {
            get
            {
                // Example: a Total of 120 with a TotalAfterDiscount of 100 gives 20. While
                // TotalAfterDiscount is still at its default of zero, the discount equals the
                // whole Total.
                return Total - TotalAfterDiscount;
            }
        }

        /// <summary>
        /// Gets the possible document types.
        /// </summary>
        public IList<string> PossibleDocumentTypes => InitializePossibleDocumentTypes();

        private string _selectedDocumentType;
        /// <summary>
        /// Many flags, totals and commands read the document type. The setter notifies each of them
        /// so that views refresh, and any new property derived from the document type needs its own
        /// notification added here.
        /// </summary>
        public string SelectedDocumentType
        {
            get => _selectedDocumentType;
            set
            {
                if (string.Equals(_selectedDocumentType, value, StringComparison.Ordinal))
                {
                    return;
                }

                _selectedDocumentType = value;
                RaisePropertyChanged(nameof(IsInvoiceCartMode));
                RaisePropertyChanged(nameof(IsNormalCartMode));
                RaisePropertyChanged(nameof(IsDocumentTypeGoodsReceivedNote));
                RaisePropertyChanged(nameof(ShouldShowRedeemInfo));
                RaisePropertyChanged(nameof(ShowPoints));
                RaisePropertyChanged(nameof(IsNextButtonExtended));
                RaisePropertyChanged(nameof(IsPriceRelatedInformationDisabled));
                RaisePropertyChanged(nameof(CanViewPrice));
                RaisePropertyChanged(nameof(IsRewardAvailable));
                RaisePropertyChanged(nameof(ShouldShowSubtotal));
                RaisePropertyChanged(nameof(HasRoundingAdjustment));
                RaisePropertyChanged(nameof(HasShippingLineSelectionOptions));
                RaisePropertyChanged(nameof(ShippingFee));
                RaisePropertyChanged(nameof(Total));
                RaisePropertyChanged(nameof(TotalText));
                RaisePropertyChanged(nameof(TotalDiscount));
                RaisePropertyChanged(nameof(IsDiscounted));
                RaisePropertyChanged(nameof(UpdateMixedGroupCartItemsPriceCommand));
                RaisePropertyChanged(nameof(ConfirmCommand));
                RaisePropertyChanged(nameof(TaxInclusiveTotal));
                RaisePropertyChanged(nameof(InsuranceFeeVisible));
                RaisePropertyChanged(nameof(ToggleEditUnitInSalesReturnMainViewCommand));
                RaisePropertyChanged(nameof(ToggleEditRemarkInSalesReturnMainViewCommand));
                RaisePropertyChanged(nameof(ToggleEditCartItemMainViewCommand));
                RaisePropertyChanged(nameof(ToggleEditRemarkInCartItemMainViewCommand));
                RaisePropertyChanged(nameof(ProceedMessage));
                RaisePropertyChanged(nameof(IsProductTotalStandardVisisble));
                RaisePropertyChanged(nameof(IsCouponEnabled));
                RaisePropertyChanged(nameof(IsShippingMethodVisible));
                RaisePropertyChanged(nameof(IsAdditionalInformationVisible));
                RaisePropertyChanged(nameof(IsTotalNumberOfItemsVisible));
                RaisePropertyChanged(nameof(IsIncotermEnable));
                RaisePropertyChanged(nameof(IsLineItemShippingAddressEditable));
                RaisePropertyChanged(nameof(SelectedDocumentType));
            }
        }

        private bool _shouldShowDocumentType;
        public bool ShouldShowDocumentType
        {
            get => _shouldShowDocumentType;
            // The setter is private, so only this class decides whether the document type picker
            // is shown.
            private set
            {
                if (_shouldShowDocumentType == value)
                {
                    return;
                }

                _shouldShowDocumentType = value;
                RaisePropertyChanged(nameof(ShouldShowDocumentType));
            }
        }

        private bool _canChangeCartStatus;
        /// <summary>
        /// A change also notifies ChangeCartStatusCommand, so bound controls fetch that command
        /// again.
        /// </summary>
        public bool CanChangeCartStatus
        {
            get => _canChangeCartStatus;
            set
            {
                if (_canChangeCartStatus == value)
                {
                    return;
                }

                _canChangeCartStatus = value;
                RaisePropertyChanged(nameof(ChangeCartStatusCommand));
                RaisePropertyChanged(nameof(CanChangeCartStatus));
            }
        }

        private string _cartStatus;
        public string CartStatus
        {
            get => _cartStatus;
            set
            {
                if (string.Equals(_cartStatus, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cartStatus = value;
                RaisePropertyChanged(nameof(CartStatus));
            }
        }

        private string _initialCartStatusSlug;
        /// <summary>
        /// A change also notifies IsSaveAsDraftVisible and IsMultiPaymentMethodsEnabled, so the
        /// views read both again.
        /// </summary>
        public string InitialCartStatusSlug
        {
            get => _initialCartStatusSlug;
            set
            {
                if (string.Equals(_initialCartStatusSlug, value, StringComparison.Ordinal))
                {
                    return;
                }

                _initialCartStatusSlug = value;
                RaisePropertyChanged(nameof(IsSaveAsDraftVisible));
                RaisePropertyChanged(nameof(IsMultiPaymentMethodsEnabled));
                RaisePropertyChanged(nameof(InitialCartStatusSlug));
            }
        }

        private bool _itemsAutomaticallyAdded;
        public bool ItemsAutomaticallyAdded
        {
            get => _itemsAutomaticallyAdded;
            set
            {
                if (_itemsAutomaticallyAdded == value)
                {
                    return;
                }

                _itemsAutomaticallyAdded = value;
                RaisePropertyChanged(nameof(ItemsAutomaticallyAdded));
            }
        }

        private ObservableCollection<BaseCheckoutAddonItemViewModel> _checkoutAddOns;
        /// <summary>
        /// Uses a reference comparison like DiscountItems, so changes made inside the same
        /// collection instance raise no notification from this setter.
        /// </summary>
        public ObservableCollection<BaseCheckoutAddonItemViewModel> CheckoutAddOns
        {
            get => _checkoutAddOns;
            set
            {
                if (Equals(CheckoutAddOns, value))
                {
                    return;
                }

                _checkoutAddOns = value;
                RaisePropertyChanged(nameof(UpdateMixedGroupCartItemsPriceCommand));
                RaisePropertyChanged(nameof(ConfirmCommand));
                RaisePropertyChanged(nameof(CheckoutAddOns));
            }
        }

        private bool _hasCheckoutAddOns;
        /// <summary>
        /// A change also notifies the additional-information and item-count visibility flags,
        /// because both depend on whether add-ons are present.
        /// </summary>
        public bool HasCheckoutAddOns
        {
            get => _hasCheckoutAddOns;
            set
            {
                if (_hasCheckoutAddOns == value)
                {
                    return;
                }

                _hasCheckoutAddOns = value;
                RaisePropertyChanged(nameof(IsAdditionalInformationVisible));
                RaisePropertyChanged(nameof(IsTotalNumberOfItemsVisible));
                RaisePropertyChanged(nameof(HasCheckoutAddOns));
            }
        }

        /// <summary>
        /// A new Command instance is created on every read, so each binding that reads the property
        /// gets its own instance.
        /// </summary>
        public ICommand ToggleEditDiscountCommand => new Command(ToggleEditDiscount);

        private ObservableCollection<CartItemViewModel> _items;
        /// <summary>
        /// Nearly every total in this class is derived from Items. Replacing the collection
        /// notifies all of them, but adding, removing or editing lines in the same instance does
        /// not pass through this setter.
        /// </summary>
        public ObservableCollection<CartItemViewModel> Items
        {
            get => _items;
            set
            {
                if (Equals(Items, value))
                {
                    return;
                }

                _items = value;
                RaisePropertyChanged(nameof(Total));
                RaisePropertyChanged(nameof(TotalText));
                RaisePropertyChanged(nameof(TotalDiscount));
                RaisePropertyChanged(nameof(IsDiscounted));
                RaisePropertyChanged(nameof(UpdateMixedGroupCartItemsPriceCommand));
                RaisePropertyChanged(nameof(ConfirmCommand));
                RaisePropertyChanged(nameof(SubTotal));
                RaisePropertyChanged(nameof(TaxInclusiveTotal));
                RaisePropertyChanged(nameof(TaxNameAndTaxRates));
                RaisePropertyChanged(nameof(TotalRewardPoints));
                RaisePropertyChanged(nameof(TotalRewardPointsText));
                RaisePropertyChanged(nameof(TotalProductWeight));
                RaisePropertyChanged(nameof(HasTotalProductWeight));
                RaisePropertyChanged(nameof(TotalProductWeightDisplay));
                RaisePropertyChanged(nameof(ItemCount));
                RaisePropertyChanged(nameof(LineItemCount));
                RaisePropertyChanged(nameof(HasItem));
                RaisePropertyChanged(nameof(CanClearCart));
                RaisePropertyChanged(nameof(CanProceed));
                RaisePropertyChanged(nameof(PendingProductsCount));
                RaisePropertyChanged(nameof(WarningMessagePendingProduct));
                RaisePropertyChanged(nameof(IsWarningMessageVisible));
                RaisePropertyChanged(nameof(SelectLineItemDeliveryAddressCommand));
                RaisePropertyChanged(nameof(Items));
            }
        }

        public bool HasItem
        {
            get
            {
                // A direct B2C cart always counts as having items, even when it has no lines.
                if (IsDirectB2C)
                {
                    return true;
                }

                // In edit mode the cart counts as having items even with zero lines; otherwise at
                // least one line is needed.
                return IsEditMode || LineItemCount != 0;
            }
        }

        /// <summary>
        /// Sums quantities, whereas LineItemCount counts lines. Example: two lines with quantities
        /// 2 and 3 give an ItemCount of 5 and a LineItemCount of 2.
        /// </summary>
        public decimal ItemCount => Items.Sum(i => i.Quantity);

        public int LineItemCount => Items.Count();

        private IDisposable _itemsObserver;
        /// <summary>
        /// Holds a subscription handle. The setter only stores the reference and never disposes a
        /// previous handle it replaces.
        /// </summary>
        public IDisposable ItemsObserver
        {
            get => _itemsObserver;
            set
            {
                if (Equals(_itemsObserver, value))
                {
                    return;
                }

                _itemsObserver = value;
                RaisePropertyChanged(nameof(ConfirmCommand));
                RaisePropertyChanged(nameof(ItemsObserver));
            }
        }

        /// <summary>
        /// Counts only the top-level lines whose status is pending approval.
        /// </summary>
        public int PendingProductsCount => Items.Count(i => i.Status == LineItemStatus.PendingApproval);

        /// <summary>
        /// Clearing is blocked while the view model is busy, even when the cart has items.
        /// </summary>
        public bool CanClearCart => !IsBusy && HasItem;

        /// <summary>
        /// Needs the current user's "select_batches" permission, and is never allowed in redeem
        /// mode.
        /// </summary>
        public bool CanSelectBatches => Session.CurrentUser.Can("select_batches") && !IsRedeemMode;

        public bool CanAddLineItemRemark => Settings.CloudSettings.SettingsCart.EnableCartLineItemRemarkEdit;

        public bool CanAddLineItemToLocation => Settings.CloudSettings.SettingsCart.EnableCartLineItemToLocationEdit;

        public bool CanAddLineItemReturnReason => Settings.CloudSettings.SettingsCart.EnableCartLineItemReturnReasonEdit;

        public bool CanAddLineItemShippingAddress => Settings.CloudSettings.SettingsCart.EnableCartLineItemShippingAddressEdit;

        /// <summary>
        /// The null-conditional chain turns any missing settings, site or incoterm object into
        /// false.
        /// </summary>
        public bool CanAddLineItemIncoterm => Settings.CloudSettings?.Site?.Incoterm?.IsEnabled ?? false;

        /// <summary>
        /// Shown when any one of the remark, to-location or return-reason edits is enabled; the
        /// shipping-address setting plays no part.
        /// </summary>
        public bool IsAttachmentAndRemarkVisible => CanAddLineItemRemark || CanAddLineItemToLocation || CanAddLineItemReturnReason;

        public bool IsAnnotationVisible => CanAddLineItemRemark;

        /// <summary>
        /// Humanizer puts the pending count in front of the resource word and pluralizes it. For
        /// example, a count of 3 with the word "item" gives "3 items". A null result becomes an
        /// empty string.
        /// </summary>
        public string WarningMessagePendingProduct => AppResource.Item.ToQuantity(PendingProductsCount, ShowQuantityAs.Numeric) ?? "";

        /// <summary>
        /// Shown only while at least one line is pending approval.
        /// </summary>
        public bool IsWarningMessageVisible => PendingProductsCount > 0;

        /// <summary>
        /// The goods received note type asks for a plain confirmation; every other type asks for
        /// payment confirmation.
        /// </summary>
        public string ProceedMessage => IsDocumentTypeGoodsReceivedNote
            ? AppResource.ClickNextToConfirm
            : AppResource.ClickNextToConfirmPayment;

        /// <summary>
        /// Like the other commands here, a new Command is built on each read. It passes the bound
        /// cart item to UpdateCartItemPurchaseLimitStatus.
        /// </summary>
        public ICommand UpdateCartItemPurchaseLimitStatusCommand => new Command<CartItemViewModel>(item =>
        {
            UpdateCartItemPurchaseLimitStatus(item);
        });
    }
}
