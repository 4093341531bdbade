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
        private bool gnw;
        /// <summary>
        /// IsRebuildForced depends on this flag and on ViewAppearedCount, so both setters raise it.
        /// </summary>
        public bool IsRebuildTriggered
        {
            get => gnw;
            set
            {
                if (gnw == value)
                {
                    return;
                }

                gnw = value;
                RaisePropertyChanged(nameof(IsRebuildForced));
                RaisePropertyChanged(nameof(IsRebuildTriggered));
            }
        }

        private int gnx;
        /// <summary>
        /// A change here raises IsRebuildForced as well as this property.
        /// </summary>
        public int ViewAppearedCount
        {
            get => gnx;
            set
            {
                if (gnx == value)
                {
                    return;
                }

                gnx = value;
                RaisePropertyChanged(nameof(IsRebuildForced));
                RaisePropertyChanged(nameof(ViewAppearedCount));
            }
        }

        private bool gny;
        public bool ShouldPreventInitialize
        {
            get => gny;
            set
            {
                if (gny == value)
                {
                    return;
                }

                gny = value;
                RaisePropertyChanged(nameof(ShouldPreventInitialize));
            }
        }

        private bool gnz;
        public bool IsSelectedUserChanged
        {
            get => gnz;
            set
            {
                if (gnz == value)
                {
                    return;
                }

                gnz = value;
                RaisePropertyChanged(nameof(IsSelectedUserChanged));
            }
        }

        /// <summary>
        /// This is an exact, case-sensitive match against this literal. Any other spelling of the
        /// type counts as a different document type.
        /// </summary>
        public bool IsDocumentTypeGoodsReceivedNote => SelectedDocumentType == "Goods Received Note";
        public bool IsNextButtonExtended => IsDocumentTypeGoodsReceivedNote;

        public bool IsPriceRelatedInformationDisabled => GetIsPriceRelatedInformationDisabled();

        /// <summary>
        /// A goods received note carries no prices, so price-related information is disabled for
        /// that document type alone.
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
        /// In points mode this is a sum of redeem points, not money, so fees are left out.
        /// Otherwise it follows SubTotal, which switches between tax-inclusive and tax-exclusive
        /// line totals.
        /// </summary>
        public decimal Total
        {
            get
            {
                if (IsDisplayingPoints)
                {
                    return Items.Sum(i => i.TotalRedeemPoints);
                }
                else
                {
                    return SubTotal + ShippingFee + InsuranceFee;
                }
            }
        }

        /// <summary>
        /// Any one of the redeem, direct B2C or submission modes switches the totals from money to
        /// points.
        /// </summary>
        private bool IsDisplayingPoints => IsRedeemMode || IsDirectB2C || IsSubmissionMode;
        public string TotalText
        {
            get
            {
                var numberFormat = Total.ToString(ConstantValues.GetNumberFormat(AppConfiguration.Type));

                // In points mode the raw Total is shown, and the tax-display setting is ignored.
                if (IsDisplayingPoints)
                {
                    return numberFormat;
                }

                return !ShouldDisplayPriceInclusiveOfTax ? TaxInclusiveTotal.ToString(ConstantValues.GetNumberFormat(AppConfiguration.Type)) : numberFormat;
            }
        }

        private decimal goa;
        public decimal SubTotalUi
        {
            get => goa;
            set
            {
                if (decimal.Equals(goa, value))
                {
                    return;
                }

                goa = value;
                RaisePropertyChanged(nameof(SubTotalUi));
            }
        }

        /// <summary>
        /// Reading SubTotal also writes SubTotalUi, so SubTotalUi only changes when something reads
        /// SubTotal. Items with totals 10 and 5.5 give 15.5 here, and SubTotalUi becomes 15.5 too.
        /// </summary>
        public decimal SubTotal
        {
            get
            {
                var result = ShouldDisplayPriceInclusiveOfTax
                    ? Items.Sum(i => i.TaxInclusiveTotal)
                    : Items.Sum(i => i.Total);

                SubTotalUi = result;

                return result;
            }
        }

        private string gob;
        public string CurrencySymbol
        {
            get => gob;
            set
            {
                if (string.Equals(gob, value, StringComparison.Ordinal))
                {
                    return;
                }

                gob = value;
                // Each tax row copies CurrencySymbol when it is built, so the summary must be
                // rebuilt when the symbol changes.
                RaisePropertyChanged(nameof(TaxNameAndTaxRates));
                RaisePropertyChanged(nameof(CurrencySymbol));
            }
        }

        private bool goc;
        /// <summary>
        /// Totals, discount flags and the command bindings all depend on this flag, so each of them
        /// is raised when it flips.
        /// </summary>
        public bool ShouldDisplayPriceInclusiveOfTax
        {
            get => goc;
            set
            {
                if (goc == value)
                {
                    return;
                }

                goc = value;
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
        /// This always adds tax-inclusive line totals, whatever ShouldDisplayPriceInclusiveOfTax is
        /// set to. Shipping and insurance fees are added on top.
        /// </summary>
        public decimal TaxInclusiveTotal => Items.Sum(i => i.TaxInclusiveTotal) + ShippingFee + InsuranceFee;

        private decimal god;
        public decimal TaxInclusiveTotalAfterDiscount
        {
            get => god;
            set
            {
                if (decimal.Equals(god, value))
                {
                    return;
                }

                god = value;
                RaisePropertyChanged(nameof(TaxInclusiveTotalAfterDiscount));
            }
        }

        /// <summary>
        /// Each read builds a fresh collection from the current items, so the screen only sees new
        /// rows after TaxNameAndTaxRates is raised.
        /// </summary>
        public ObservableCollection<TaxItemViewModel> TaxNameAndTaxRates => CalculateTaxSummary().ToObservableCollection();

        public IList<TaxItemViewModel> CalculateTaxSummary() => GetTaxSummary();

        /// <summary>
        /// Get tax_class grouping
        /// </summary>
        /// <returns>
        /// The tax class grouping.
        /// </returns>
        private IDictionary<string, IList<CartItemViewModel>> GetTaxClassGrouping()
        {
            var dictionary = new Dictionary<string, IList<CartItemViewModel>>();

            foreach (var cartItem in Items)
            {
                if (cartItem.IsPackageParent)
                {
                    foreach (var packageCartItem in cartItem.PackageItems)
                    {
                        var taxClass = packageCartItem.TaxClass;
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

                    continue;
                }

                var tc = cartItem.TaxClass;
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
            var taxArray = new List<TaxItemViewModel>();
            var dictionary = GetTaxClassGrouping();

            foreach (var pair in dictionary)
            {
                var taxClass = pair.Key;
                var taxName = _tax.GetTaxName(taxClass);
                if (string.IsNullOrEmpty(taxClass) || string.IsNullOrEmpty(taxName)) continue;
                // Each line adds Total times TaxRate. Totals of 100 and 50 with a TaxRate of 0.06
                // give 6 + 3 = 9.
                var sum = pair.Value.Sum(x => x.Total * x.TaxRate);

                taxArray.Add(new TaxItemViewModel() { TaxName = taxName, SumOfTaxes = sum, CurrencySymbol = CurrencySymbol });
            }

            return taxArray;
        }

        public decimal TotalRewardPoints
        {
            get
            {
                // Reward points are never earned in redeem mode. A line worth 5 points at quantity
                // 3 adds 15.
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

        private decimal goe;
        public decimal TotalSalesReturn
        {
            get => goe;
            set
            {
                if (decimal.Equals(goe, value))
                {
                    return;
                }

                goe = value;
                RaisePropertyChanged(nameof(ConfirmCommand));
                RaisePropertyChanged(nameof(TotalSalesReturn));
            }
        }

        private decimal gof;
        public decimal TotalSalesReturnAfterRoundingAdjustment
        {
            get => gof;
            set
            {
                if (decimal.Equals(gof, value))
                {
                    return;
                }

                gof = value;
                RaisePropertyChanged(nameof(ConfirmCommand));
                RaisePropertyChanged(nameof(TotalSalesReturnAfterRoundingAdjustment));
            }
        }

        private decimal gog;
        public decimal TotalSalesReturnTaxInclusiveAfterRoundingAdjustment
        {
            get => gog;
            set
            {
                if (decimal.Equals(gog, value))
                {
                    return;
                }

                gog = value;
                RaisePropertyChanged(nameof(ConfirmCommand));
                RaisePropertyChanged(nameof(TotalSalesReturnTaxInclusiveAfterRoundingAdjustment));
            }
        }

        public decimal TotalProductWeight => Items.Sum(i => i.TotalProductWeight);

        /// <summary>
        /// An exact zero hides the weight. A negative sum still counts as having a weight.
        /// </summary>
        public bool HasTotalProductWeight => TotalProductWeight != decimal.Zero;

        /// <summary>
        /// The ± prefix marks the weight as approximate. The unit comes from the store meta and is
        /// appended with no space, for example "±12.5kg".
        /// </summary>
        public string TotalProductWeightDisplay => $"±{TotalProductWeight}{Settings.SiteMeta.Store.Meta.WeightUnit}";

        private ObservableCollection<OrderDiscountItemViewModel> goh;
        public ObservableCollection<OrderDiscountItemViewModel> DiscountItems
        {
            get => goh;
            set
            {
                // This is a reference comparison. A new collection with the same contents still
                // replaces the old one and raises every notification.
                if (Equals(DiscountItems, value))
                {
                    return;
                }

                goh = value;
                RaisePropertyChanged(nameof(UpdateMixedGroupCartItemsPriceCommand));
                RaisePropertyChanged(nameof(ConfirmCommand));
                RaisePropertyChanged(nameof(DiscountItems));
            }
        }

        private bool goi;
        public bool IsEditingDiscount
        {
            get => goi;
            set
            {
                if (goi == value)
                {
                    return;
                }

                goi = value;
                RaisePropertyChanged(nameof(IsEditingDiscount));
            }
        }

        public bool IsDiscounted
        {
            get
            {
                return TotalDiscount > decimal.Zero;
            }
        }

        private decimal goj;
        public decimal TotalAfterDiscount
        {
            get => goj;
            set
            {
                if (decimal.Equals(goj, value))
                {
                    return;
                }

                goj = value;
                RaisePropertyChanged(nameof(TotalDiscount));
                RaisePropertyChanged(nameof(IsDiscounted));
                RaisePropertyChanged(nameof(TotalAfterDiscount));
            }
        }

        private decimal gok;
        public decimal TotalTaxInclusiveAfterRoundingAdjustment
        {
            get => gok;
            set
            {
                if (decimal.Equals(gok, value))
                {
                    return;
                }

                gok = value;
                RaisePropertyChanged(nameof(UpdateMixedGroupCartItemsPriceCommand));
                RaisePropertyChanged(nameof(ConfirmCommand));
                RaisePropertyChanged(nameof(TotalTaxInclusiveAfterRoundingAdjustment));
            }
        }

        private decimal gol;
        public decimal TotalTaxExclusiveAfterRoundingAdjustment
        {
            get => gol;
            set
            {
                if (decimal.Equals(gol, value))
                {
                    return;
                }

                gol = value;
                RaisePropertyChanged(nameof(TotalTaxExclusiveAfterRoundingAdjustment));
            }
        }

        private decimal gom;
        public decimal RoundingAdjustment
        {
            get => gom;
            set
            {
                if (decimal.Equals(gom, value))
                {
                    return;
                }

                gom = value;
                RaisePropertyChanged(nameof(HasRoundingAdjustment));
                RaisePropertyChanged(nameof(UpdateMixedGroupCartItemsPriceCommand));
                RaisePropertyChanged(nameof(ConfirmCommand));
                RaisePropertyChanged(nameof(RoundingAdjustment));
            }
        }

        public bool EnableRoundingAdjustments => Settings.CloudSettings.SettingsCart.EnableRoundingAdjustments;

        /// <summary>
        /// All three conditions must hold. A zero adjustment stays hidden even when rounding
        /// adjustments are enabled.
        /// </summary>
        public bool HasRoundingAdjustment => CanViewPrice && EnableRoundingAdjustments && RoundingAdjustment != decimal.Zero;

        /// <summary>
        /// The document type can be changed in every cart except the one named exactly
        /// "DocumentTransfer".
        /// </summary>
        public bool IsSelectedDocumentTypeEnable => InitialParameter.CartName != "DocumentTransfer";

        /// <summary>
        /// Gets the total discount.
        /// </summary>
        public decimal TotalDiscount
        {
            get
            {
                return Total - TotalAfterDiscount;
            }
        }

        /// <summary>
        /// Gets the possible document types.
        /// </summary>
        public IList<string> PossibleDocumentTypes => InitializePossibleDocumentTypes();

        private string gon;
        /// <summary>
        /// Every property listed below derives from the document type. A new property that depends
        /// on it needs its own raise here, or the screen keeps showing the old value.
        /// </summary>
        public string SelectedDocumentType
        {
            get => gon;
            set
            {
                if (string.Equals(gon, value, StringComparison.Ordinal))
                {
                    return;
                }

                gon = value;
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

        private bool goo;
        public bool ShouldShowDocumentType
        {
            get => goo;
            private set
            {
                if (goo == value)
                {
                    return;
                }

                goo = value;
                RaisePropertyChanged(nameof(ShouldShowDocumentType));
            }
        }

        private bool gop;
        public bool CanChangeCartStatus
        {
            get => gop;
            set
            {
                if (gop == value)
                {
                    return;
                }

                gop = value;
                // The status-change command binding depends on this flag, so it is raised as well.
                RaisePropertyChanged(nameof(ChangeCartStatusCommand));
                RaisePropertyChanged(nameof(CanChangeCartStatus));
            }
        }

        private string goq;
        public string CartStatus
        {
            get => goq;
            set
            {
                if (string.Equals(goq, value, StringComparison.Ordinal))
                {
                    return;
                }

                goq = value;
                RaisePropertyChanged(nameof(CartStatus));
            }
        }

        private string gor;
        public string InitialCartStatusSlug
        {
            get => gor;
            set
            {
                if (string.Equals(gor, value, StringComparison.Ordinal))
                {
                    return;
                }

                gor = value;
                // Save-as-draft visibility and multi-payment availability are derived from the
                // initial cart status, so both are raised when it changes.
                RaisePropertyChanged(nameof(IsSaveAsDraftVisible));
                RaisePropertyChanged(nameof(IsMultiPaymentMethodsEnabled));
                RaisePropertyChanged(nameof(InitialCartStatusSlug));
            }
        }

        private bool gos;
        public bool ItemsAutomaticallyAdded
        {
            get => gos;
            set
            {
                if (gos == value)
                {
                    return;
                }

                gos = value;
                RaisePropertyChanged(nameof(ItemsAutomaticallyAdded));
            }
        }

        private ObservableCollection<BaseCheckoutAddonItemViewModel> got;
        public ObservableCollection<BaseCheckoutAddonItemViewModel> CheckoutAddOns
        {
            get => got;
            set
            {
                // This is a reference comparison, as with DiscountItems.
                if (Equals(CheckoutAddOns, value))
                {
                    return;
                }

                got = value;
                RaisePropertyChanged(nameof(UpdateMixedGroupCartItemsPriceCommand));
                RaisePropertyChanged(nameof(ConfirmCommand));
                RaisePropertyChanged(nameof(CheckoutAddOns));
            }
        }

        private bool gou;
        public bool HasCheckoutAddOns
        {
            get => gou;
            set
            {
                if (gou == value)
                {
                    return;
                }

                gou = value;
                RaisePropertyChanged(nameof(IsAdditionalInformationVisible));
                RaisePropertyChanged(nameof(IsTotalNumberOfItemsVisible));
                RaisePropertyChanged(nameof(HasCheckoutAddOns));
            }
        }

        /// <summary>
        /// Each read creates a new command instance.
        /// </summary>
        public ICommand ToggleEditDiscountCommand => new Command(ToggleEditDiscount);

        private ObservableCollection<CartItemViewModel> gov;
        /// <summary>
        /// These notifications fire only when the collection instance is replaced. Adding, removing
        /// or editing items inside the same collection does not pass through this setter.
        /// </summary>
        public ObservableCollection<CartItemViewModel> Items
        {
            get => gov;
            set
            {
                if (Equals(Items, value))
                {
                    return;
                }

                gov = value;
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

        /// <summary>
        /// A direct B2C cart always counts as having items, and edit mode counts as having items
        /// even when the cart is empty.
        /// </summary>
        public bool HasItem
        {
            get
            {
                if (IsDirectB2C)
                {
                    return true;
                }

                return IsEditMode || LineItemCount != 0;
            }
        }

        /// <summary>
        /// This sums quantities, which may be fractional, while LineItemCount counts lines. Lines
        /// with quantities 2 and 1.5 give 3.5 here and a line count of 2.
        /// </summary>
        public decimal ItemCount => Items.Sum(i => i.Quantity);

        public int LineItemCount => Items.Count();

        private IDisposable gow;
        public IDisposable ItemsObserver
        {
            get => gow;
            set
            {
                if (Equals(gow, value))
                {
                    return;
                }

                gow = value;
                RaisePropertyChanged(nameof(ConfirmCommand));
                RaisePropertyChanged(nameof(ItemsObserver));
            }
        }

        /// <summary>
        /// Only lines whose status is PendingApproval are counted. Each of these feeds the warning
        /// text and its visibility.
        /// </summary>
        public int PendingProductsCount => Items.Count(i => i.Status == LineItemStatus.PendingApproval);

        public bool CanClearCart => !IsBusy && HasItem;

        /// <summary>
        /// Batch selection needs both the "select_batches" permission and a mode other than redeem.
        /// </summary>
        public bool CanSelectBatches => Session.CurrentUser.Can("select_batches") && !IsRedeemMode;

        public bool CanAddLineItemRemark => Settings.CloudSettings.SettingsCart.EnableCartLineItemRemarkEdit;

        public bool CanAddLineItemToLocation => Settings.CloudSettings.SettingsCart.EnableCartLineItemToLocationEdit;

        public bool CanAddLineItemReturnReason => Settings.CloudSettings.SettingsCart.EnableCartLineItemReturnReasonEdit;

        public bool CanAddLineItemShippingAddress => Settings.CloudSettings.SettingsCart.EnableCartLineItemShippingAddressEdit;

        /// <summary>
        /// A missing site or incoterm configuration is treated as disabled and never throws here.
        /// </summary>
        public bool CanAddLineItemIncoterm => Settings.CloudSettings?.Site?.Incoterm?.IsEnabled ?? false;

        /// <summary>
        /// The attachment area appears when any one of remark, to-location or return-reason editing
        /// is enabled. Shipping address and incoterm do not count toward it.
        /// </summary>
        public bool IsAttachmentAndRemarkVisible => CanAddLineItemRemark || CanAddLineItemToLocation || CanAddLineItemReturnReason;

        public bool IsAnnotationVisible => CanAddLineItemRemark;

        /// <summary>
        /// Humanizer puts the count before the resource word and picks singular or plural forms, so
        /// 1 gives the singular and 3 gives "3" with the plural.
        /// </summary>
        public string WarningMessagePendingProduct => AppResource.Item.ToQuantity(PendingProductsCount, ShowQuantityAs.Numeric) ?? "";

        /// <summary>
        /// The warning is shown only when at least one line is pending approval.
        /// </summary>
        public bool IsWarningMessageVisible => PendingProductsCount > 0;

        public string ProceedMessage => IsDocumentTypeGoodsReceivedNote
            ? AppResource.ClickNextToConfirm
            : AppResource.ClickNextToConfirmPayment;

        /// <summary>
        /// Each read creates a new command instance that passes the tapped line straight through.
        /// </summary>
        public ICommand UpdateCartItemPurchaseLimitStatusCommand => new Command<CartItemViewModel>(item =>
        {
            UpdateCartItemPurchaseLimitStatus(item);
        });
    }
}
