/*
 * Backs a screen for editing one cart line's unit price and its stack of line-item discounts, and
 * returns the edit to the caller as a PriceResult. Initialize builds the editable discount rows
 * from the incoming PriceParameter and loads the customer's price history, first from cache and
 * then from a forced fetch. Every change to a row's type, value or unit price runs UpdateNewPrice,
 * which asks ILineItemDiscountService for the discounted price and then ValidateEditedPrice, which
 * sets the minimum-price warning and whether Confirm is allowed. Tapping a history row either
 * opens the matching order or copies that row's price and discounts into the editor. Confirm
 * converts displayed values back to tax-exclusive figures, flags minimum-price approval and edits,
 * and closes with the result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.SharedLibrary.Utils;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Xamarin.Forms.StateSquid;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class PriceViewModel : BaseViewModel<PriceParameter, PriceResult>, IDiscountItemViewModel
    {
        private bool _isConfirmButtonEnabled;
        private ObservableCollection<LineItemDiscountItemViewModel> _discountItems;
        private bool _isBusy;
        private decimal _newPrice;
        /// <summary>
        /// Starts as an empty collection so ShouldShowNoItemsImage and the Any checks have a list
        /// to read before the first history load assigns one.
        /// </summary>
        private ObservableCollection<PriceItemViewModel> _priceHistoryItems = new ObservableCollection<PriceItemViewModel>();
        private bool _shouldShowNoPriceHistoryMessage;
        private string _warningMessageMinimumPrice;
        private bool _isDisplayPriceInclusiveOfTax;
        private bool _isSalesOrderCart;

        /// <summary>
        /// Number of decimal places that price-history unit prices are rounded to before they are
        /// shown or compared.
        /// </summary>
        public const int UnitPriceRounding = 2;

        private readonly ICartService _cartService;
        private readonly IOrderRepository _orderRepository;
        private readonly ISettingsService _settings;
        private readonly ILineItemDiscountService _lineItemDiscount;
        private readonly IProductIntegrityService _productIntegrityService;
        private readonly IPriceService _priceService;

        public PriceViewModel(
            ICartService cartService,
            IOrderRepository orderRepository,
            ISettingsService settings,
            ILineItemDiscountService lineItemDiscount,
            IProductIntegrityService productIntegrityService,
            IPriceService priceService)
        {
            _cartService = cartService;
            _orderRepository = orderRepository;
            _settings = settings;
            _lineItemDiscount = lineItemDiscount;
            _productIntegrityService = productIntegrityService;
            // Ordering settings are read once here, so later changes to the cloud settings are not
            // seen by this view model's minimum-price rules.
            Ordering = Settings.CloudSettings.Ordering;
            _priceService = priceService;
        }

        WpCloudOrdering Ordering { get; }

        public bool IsMinimumPriceValidatorEnable => InitialParameter.IsMinimumPriceValidatorEnable;

        public bool CanEditPrice => InitialParameter.CanEditPrice;

        /// <summary>
        /// Any missing level of the custom-discount settings counts as not editable; editing also
        /// needs CanEditPrice.
        /// </summary>
        public bool CanEditCustomDiscountUnitPrice => CanEditPrice && (_settings.CloudSettings?.SettingsDocument?.CustomDiscount?.UnitPriceEditable ?? false);

        public bool IsConfirmButtonEnabled
        {
            get => _isConfirmButtonEnabled;
            // Raising ConfirmCommand matters because the command getter builds a new Command each
            // time, so bindings must fetch it again for its CanExecute to re-read CanConfirm.
            private set
            {
                if (_isConfirmButtonEnabled == value)
                {
                    return;
                }
                _isConfirmButtonEnabled = value;
                RaisePropertyChanged(() => CanConfirm);
                RaisePropertyChanged(() => ConfirmCommand);
                RaisePropertyChanged(() => IsConfirmButtonEnabled);
            }
        }

        public string CurrencySymbol => InitialParameter.CurrencySymbol;

        /// <summary>
        /// Replacing the collection raises the command properties so bound controls pick up freshly
        /// built commands.
        /// </summary>
        public ObservableCollection<LineItemDiscountItemViewModel> DiscountItems
        {
            set
            {
                if (Equals(DiscountItems, value))
                {
                    return;
                }
                _discountItems = value;
                RaisePropertyChanged(() => ConfirmCommand);
                RaisePropertyChanged(() => AddCommand);
                RaisePropertyChanged(() => DeleteCommand);
                RaisePropertyChanged(() => DiscountItems);
            }
            get => _discountItems;
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                {
                    return;
                }
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public bool IsReadOnly => InitialParameter.IsReadOnly;

        /// <summary>
        /// Holds the price after discounts, as returned by the discount service; it is what Confirm
        /// sends as UnitPriceAfterDiscount.
        /// </summary>
        public decimal NewPrice
        {
            get => _newPrice;
            set
            {
                if (Equals(_newPrice, value))
                {
                    return;
                }
                _newPrice = value;
                RaisePropertyChanged(() => TaxInclusiveNewPrice);
                RaisePropertyChanged(() => ConfirmCommand);
                RaisePropertyChanged(() => AddCommand);
                RaisePropertyChanged(() => DeleteCommand);
                RaisePropertyChanged(() => NewPrice);
            }
        }

        public decimal OriginalPrice => InitialParameter.OriginalPrice;

        public decimal MinimumPrice => InitialParameter.MinimumPrice;

        public bool ShouldShowMinimumPrice
        {
            // Shown only when a positive minimum exists and the current user has the
            // read_minimum_prices permission.
            get { return MinimumPrice > 0 && Session.CurrentUser.Can("read_minimum_prices"); }
        }

        public ObservableCollection<PriceItemViewModel> PriceHistoryItems
        {
            set
            {
                if (Equals(PriceHistoryItems, value))
                {
                    return;
                }
                _priceHistoryItems = value;
                RaisePropertyChanged(() => ShouldShowNoItemsImage);
                RaisePropertyChanged(() => PriceHistoryItems);
            }
            get => _priceHistoryItems;
        }

        public override string Title
        {
            get
            {
                // A null, empty or whitespace-only product name falls back to the generic
                // edit-price title.
                if (string.IsNullOrWhiteSpace(InitialParameter.ProductName))
                {
                    return AppResource.EditPrice;
                }
                else
                {
                    return InitialParameter.ProductName;
                }
            }
        }

        public bool ShouldShowDivider
        {
            get
            {
                return CanEditPrice && ShouldShowPriceHistory;
            }
        }

        public bool ShouldShowNoPriceHistoryMessage
        {
            get => _shouldShowNoPriceHistoryMessage;
            set
            {
                if (_shouldShowNoPriceHistoryMessage == value)
                {
                    return;
                }
                _shouldShowNoPriceHistoryMessage = value;
                RaisePropertyChanged(() => ShouldShowNoPriceHistoryMessage);
            }
        }

        public bool ShouldShowPriceHistory
        {
            get
            {
                // The debtor code is trimmed first, so a code of only spaces disables price
                // history just like a null or empty one.
                return InitialParameter.ShouldShowPriceHistory &&
                    !string.IsNullOrEmpty((InitialParameter.DebtorCode ?? "").Trim());
            }
        }

        /// <summary>
        /// True when the history list is null or empty while history is meant to be shown.
        /// </summary>
        public bool ShouldShowNoItemsImage => !(PriceHistoryItems?.Any() == true) && ShouldShowPriceHistory;

        public WpVariation SelectedVariation
        {
            get { return InitialParameter.SelectedVariation; }
        }

        public bool IsWarningMessageVisible
        {
            get { return !string.IsNullOrEmpty(WarningMessageMinimumPrice); }
        }

        public string WarningMessageMinimumPrice
        {
            get { return _warningMessageMinimumPrice; }
            private set
            {
                // Null and empty strings compare as different here, but both leave
                // IsWarningMessageVisible false.
                if (string.Equals(_warningMessageMinimumPrice, value))
                {
                    return;
                }
                _warningMessageMinimumPrice = value;
                RaisePropertyChanged(() => IsWarningMessageVisible);
                RaisePropertyChanged(() => CanConfirm);
                RaisePropertyChanged(() => ConfirmCommand);
                RaisePropertyChanged(() => IsMimimumPriceApprovalRequired);
                RaisePropertyChanged(() => WarningMessageMinimumPrice);
            }
        }

        /// <summary>
        /// Example: with a warning showing and below-minimum pricing not allowed, this is false
        /// even while the confirm button flag is true.
        /// </summary>
        public bool CanConfirm => (!IsWarningMessageVisible || CanSetPriceBelowMinimum) && IsConfirmButtonEnabled;

        bool CanSetPriceBelowMinimum => Ordering.EnableSetLineItemPriceBelowMinimum;

        /// <summary>
        /// Approval is only requested for sales-order carts, which InitializeCartStatus detects
        /// from the cart's document type.
        /// </summary>
        public bool RequiresApprovalForPriceBelowMinimum =>
            Ordering.EnableSetLineItemPriceBelowMinimumRequiresApproval &&
            IsSalesOrderCart;

        /// <summary>
        /// Drives AnnotateMinimumPriceApprovalDetails: approval is required only while a
        /// minimum-price warning is showing.
        /// </summary>
        public bool IsMimimumPriceApprovalRequired =>
            RequiresApprovalForPriceBelowMinimum &&
            !string.IsNullOrEmpty(WarningMessageMinimumPrice);

        public bool ShouldDisplayPriceInclusiveOfTax
        {
            get => _isDisplayPriceInclusiveOfTax;
            set
            {
                if (_isDisplayPriceInclusiveOfTax == value)
                {
                    return;
                }
                _isDisplayPriceInclusiveOfTax = value;
                RaisePropertyChanged(() => ConfirmCommand);
                RaisePropertyChanged(() => AddCommand);
                RaisePropertyChanged(() => DeleteCommand);
                RaisePropertyChanged(() => ShouldDisplayPriceInclusiveOfTax);
            }
        }

        public bool IsSalesOrderCart
        {
            get => _isSalesOrderCart;
            set
            {
                if (_isSalesOrderCart == value)
                {
                    return;
                }
                _isSalesOrderCart = value;
                RaisePropertyChanged(() => RequiresApprovalForPriceBelowMinimum);
                RaisePropertyChanged(() => IsMimimumPriceApprovalRequired);
                RaisePropertyChanged(() => ConfirmCommand);
                RaisePropertyChanged(() => IsSalesOrderCart);
            }
        }

        /// <summary>
        /// These tax-inclusive figures are computed on every read; only TaxInclusiveNewPrice gets a
        /// change notification, raised from the NewPrice setter.
        /// </summary>
        public decimal TaxInclusiveNewPrice => TaxUtil.GetTaxInclusivePrice(NewPrice, TaxRate);
        public decimal TaxInclusiveOriginalPrice => TaxUtil.GetTaxInclusivePrice(OriginalPrice, TaxRate);
        public decimal TaxInclusiveMinimumPrice => TaxUtil.GetTaxInclusivePrice(MinimumPrice, TaxRate);
        public decimal TaxRate => InitialParameter.TaxRate;
        public SelectedUserItemViewModel SelectedUser
        {
            get
            {
                // A new item view model is built from the session's selected customer on every
                // read.
                return SelectedUserItemViewModel.FromWpUser(this, Session?.SelectedCustomer);
            }
        }

        public bool CanViewOrder => InitialParameter.CanViewOrder;

        public bool IsJourneyPlanVersion2Enable => _settings.CloudSettings.SettingsJourneyPlan.Version2;

        public IList<LineItemDiscountModel> LineItemCustomDiscount => _settings.CloudSettings?.SettingsDocument?.CustomDiscount?.LineItemDiscounts;

        public bool IsCustomDiscountEnable => _settings.CloudSettings?.SettingsDocument?.CustomDiscount?.IsCustomDiscountEnabled ?? false;

        /// <summary>
        /// A new Command is created on each read; its CanExecute evaluates CanConfirm at the time
        /// it is asked.
        /// </summary>
        public ICommand ConfirmCommand => new Command(Confirm, () => CanConfirm);

        public ICommand SelectItemCommand => new Command<ItemTappedEventArgs>(async item => await SelectItemAsync(item));

        public ICommand AddCommand => new Command<LineItemDiscountItemViewModel>(item => AddDiscountItem(item));

        public ICommand DeleteCommand => new Command<LineItemDiscountItemViewModel>(item => DeleteDiscountItem(item));

        /// <summary>
        /// The work runs through RunInBackground and the returned task completes at once, so
        /// callers cannot await the history load.
        /// </summary>
        public override Task Initialize()
        {
            RunInBackground(async () =>
            {
                IsConfirmButtonEnabled = true;
                // The tax display mode must be set before the discount rows are built, because
                // amount discounts and unit prices are converted for display using it.
                ShouldDisplayPriceInclusiveOfTax = _settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax;
                InitializeCartStatus();
                InitializeDiscountItems();
                // Cached history is shown first; the loading state appears only when the cache has
                // nothing for this product.
                UpdatePriceHistoryItems();
                if (!PriceHistoryItems.Any())
                {
                    CurrentState = State.Loading;
                }
                // A forced fetch refreshes the cache, and the list is then rebuilt from it before
                // the loading state is cleared.
                await FetchAndCachePriceHistoryAsync(isForced: true);
                UpdatePriceHistoryItems();
                CurrentState = State.Default;
                UpdateShouldShowNoPriceHistoryMessage();
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Does nothing when history is hidden, so no fetch is made without a debtor code.
        /// </summary>
        async Task FetchAndCachePriceHistoryAsync(bool isForced = false)
        {
            if (!ShouldShowPriceHistory)
            {
                return;
            }
            await _orderRepository.FetchAndCachePriceHistoryAsync(
                Session.Supplier, InitialParameter.DebtorCode, DateTime.MinValue, isForced: isForced);
        }

        void UpdatePriceHistoryItems()
        {
            // With history hidden, an empty list is assigned so bindings see no items rather than
            // stale ones.
            if (!ShouldShowPriceHistory)
            {
                PriceHistoryItems = new ObservableCollection<PriceItemViewModel>();
                return;
            }
            var supplier = Session.Supplier;
            var debtorCode = InitialParameter.DebtorCode;
            var sku = InitialParameter.NormalizedVariationSku;
            // A null result from the repository is treated as no history.
            var items = _orderRepository.GetPriceHistory(supplier, debtorCode, sku) ?? new List<WpPriceHistoryItem>();
            // Newest documents come first; rows on the same date are ordered by document number
            // descending, compared as text.
            PriceHistoryItems = items
                .Select(ToPriceItemViewModel)
                .OrderByDescending(item => item.DocumentDate)
                .ThenByDescending(item => item.DocumentNumber)
                .ToObservableCollection();
        }

        PriceItemViewModel ToPriceItemViewModel(WpPriceHistoryItem item)
        {
            item.GetDiscountVisible();
            var discounts = item.Discounts ?? new List<WpDiscount>();
            // The discount percentage is derived from the rounded before and after prices, so it
            // matches the two-decimal figures shown in the row.
            var unitPriceBeforeDiscount = item.GetUnitPriceBeforeDiscount().Round(UnitPriceRounding);
            var unitPriceAfterDiscount = item.GetUnitPriceAfterDiscount().Round(UnitPriceRounding);
            decimal productDiscountPercentage = _productIntegrityService.CalculateDefaultDiscountPercentage(unitPriceBeforeDiscount, unitPriceAfterDiscount);

            // Tax-inclusive figures are computed from the history line's stored unit price and
            // total using this screen's tax rate, not a rate from the history line.
            return new PriceItemViewModel(_productIntegrityService)
            {
                CanCopy = CanEditPrice,
                CurrencySymbol = CurrencySymbol,
                DocumentDate = item.DocumentDate,
                DocumentNumber = item.DocumentNumber,
                DocumentType = item.DocumentType,
                Quantity = item.LineItemQuantity,
                ShouldDisplayPriceInclusiveOfTax = ShouldDisplayPriceInclusiveOfTax,
                TaxInclusiveTotal = TaxUtil.GetTaxInclusivePrice(item.LineItemTotal, TaxRate),
                TaxInclusiveUnitPriceAfterDiscount = TaxUtil.GetTaxInclusivePrice(item.LineItemUnitPrice, TaxRate),
                Total = item.LineItemTotal,
                UnitPrice = item.LineItemUnitPrice,
                UnitPriceBeforeDiscount = item.GetUnitPriceBeforeDiscount().Round(UnitPriceRounding),
                UnitPriceAfterDiscount = item.GetUnitPriceAfterDiscount().Round(UnitPriceRounding),
                UomCode = item.LineItemUomCode,
                Discounts = discounts,
                ProductDiscountPercentage = productDiscountPercentage
            };
        }

        /// <summary>
        /// Unlike Initialize, a reload does not switch to the loading state; it refetches, rebuilds
        /// the list and refreshes the empty-history message.
        /// </summary>
        public override async Task ReloadAsync()
        {
            await FetchAndCachePriceHistoryAsync(isForced: true);
            UpdatePriceHistoryItems();
            UpdateShouldShowNoPriceHistoryMessage();
        }

        void Confirm()
        {
            try
            {
                // Rows with a zero value are dropped, the first row's unit price has tax removed
                // when prices are shown tax-inclusive, and NewPrice is already the tax-exclusive
                // result from the discount service.
                var priceResult = new PriceResult
                {
                    Discounts = DiscountItems.Where(i => i.DiscountValue != 0).Select(ToDiscount).ToList(),
                    UnitPrice = TaxUtil.ExcludeTaxIfNeeded(DiscountItems.First().UnitPrice, ShouldDisplayPriceInclusiveOfTax, TaxRate),
                    UnitPriceAfterDiscount = NewPrice
                };
                // Approval details and the edited flag are set before closing so the caller
                // receives them with the result.
                AnnotateMinimumPriceApprovalDetails(priceResult);
                priceResult.IsEdited = IsEdited(InitialParameter, priceResult);
                Navigation.Close(this, priceResult);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Percentage values pass through unchanged; any other type is an amount and has tax
        /// removed when the screen shows tax-inclusive prices.
        /// </summary>
        Discount ToDiscount(LineItemDiscountItemViewModel item)
        {
            if (IsCustomDiscountEnable)
            {
                // With custom discounts on, the level and discount type name are carried so the
                // discount can be matched to its configured slot later.
                return new()
                {
                    Level = item.Level,
                    Name = item.DiscountTypeName,
                    Type = item.DiscountType,
                    Value = item.DiscountType == "percentage" ? item.DiscountValue : TaxUtil.ExcludeTaxIfNeeded(item.DiscountValue, ShouldDisplayPriceInclusiveOfTax, TaxRate)
                };
            }
            return new()
            {
                Type = item.DiscountType,
                Value = item.DiscountType == "percentage" ? item.DiscountValue : TaxUtil.ExcludeTaxIfNeeded(item.DiscountValue, ShouldDisplayPriceInclusiveOfTax, TaxRate)
            };
        }

        /// <summary>
        /// Edited means a different tax-exclusive unit price or a different list of non-zero
        /// discounts, compared position by position by type and value.
        /// </summary>
        bool IsEdited(PriceParameter parameter, PriceResult result)
        {
            if (result.UnitPrice != parameter.UnitPrice)
            {
                return true;
            }
            // Coupon discounts are excluded from the original list because the editor never shows
            // them, and zero values are ignored on both sides.
            var oldDiscounts = (parameter.Discounts?.Where(d => d.Value != 0 && (d as CouponDiscount) == null).ToList()) ?? new List<Discount>();
            var newDiscounts = (result.Discounts?.Where(d => d.Value != 0).ToList()) ?? new List<Discount>();
            if (oldDiscounts.Count != newDiscounts.Count)
            {
                return true;
            }
            // Order matters: old [percentage 10, unit 2] against new [unit 2, percentage 10]
            // counts as edited even though the same discounts are present.
            for (var i = 0; i < newDiscounts.Count; i++)
            {
                if (newDiscounts[i].Type != oldDiscounts[i].Type)
                {
                    return true;
                }
                if (newDiscounts[i].Value != oldDiscounts[i].Value)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tapping a history row opens its order when the user may view orders; otherwise the row's
        /// pricing is offered for copying into the editor.
        /// </summary>
        async Task SelectItemAsync(ItemTappedEventArgs item) 
        {
            var priceItemViewModel = item.ItemData as PriceItemViewModel;
            if (CanViewOrder)
            {
                RunInBackground(async () =>
                {
                    // A numeric document number is tried first as an order number.
                    var isInt = int.TryParse(priceItemViewModel.DocumentNumber, out int documentNumber);

                    WpOrder correspondingOrder = null;
                    if (isInt)
                    {
                        correspondingOrder = _orderRepository.GetOrder(CurrentSupplier, documentNumber);
                    }

                    // When no order matched, invoices and credit notes are looked up by their
                    // document number as text; any other document type leaves the order null and
                    // shows the not-found alert.
                    if (correspondingOrder is null && !priceItemViewModel.DocumentType.IsNullOrEmpty())
                    {
                        switch (priceItemViewModel.DocumentType)
                        {
                            case "invoice":
                                correspondingOrder = _orderRepository.GetInvoiceOrder(CurrentSupplier, priceItemViewModel.DocumentNumber);
                                break;
                            case "credit_note":
                                correspondingOrder = _orderRepository.GetCreditNoteOrder(CurrentSupplier, priceItemViewModel.DocumentNumber);
                                break;
                        }
                    }

                    if (correspondingOrder != null)
                    {
                        // EnsureSingleNavigationAsync wraps the page push so repeated taps do not
                        // open the order page more than once.
                        await EnsureSingleNavigationAsync(async () =>
                        {
                            var orderParameter = new OrderParameter(correspondingOrder);
                            await Navigation.GoToOrderDetailPageAsync(orderParameter);
                        });
                    }
                    else
                    {
                        await Dialog.AlertAsync(AppResource.CannotFindOrderErrorMessage);
                    }
                });
            }
            else
            {
                await CopyAsync(priceItemViewModel);
            }
        }

        /// <summary>
        /// Copies a history row's price into the discount rows after the user confirms; rows that
        /// cannot be copied, or a null row, are ignored silently.
        /// </summary>
        async Task CopyAsync(PriceItemViewModel item)
        {
            if (item == null || !item.CanCopy)
            {
                return;
            }
            var isConfirmed = await Dialog.ConfirmAsync(AppResource.CopyPriceQuestion);
            if (!isConfirmed)
            {
                return;
            }
            var priceBeforeDiscount = item.UnitPriceBeforeDiscount;
            // Example: a row priced 12.00 before discount and 10.50 after gives a difference of
            // 1.50, used when the row has no discount list.
            var priceDifference = priceBeforeDiscount - item.UnitPriceAfterDiscount;
            var discounts = item.Discounts;
            var discountItems = new List<LineItemDiscountItemViewModel>();
            // With custom discounts, the existing configured rows are reused rather than rebuilt:
            // each is reset to zero and refilled from the history discount whose name contains the
            // row's type name.
            if (IsCustomDiscountEnable)
            {
                foreach (var discountItem in DiscountItems)
                {
                    discountItem.DiscountValue = 0;
                    var matchedDiscount = discounts
                    .Where(i => !i.Name.IsNullOrEmpty())
                    .FirstOrDefault(i => i.Name.Contains(discountItem.DiscountTypeName));
                    if (matchedDiscount != null)
                    {
                        // Only amount values get tax added for display; percentages copy as they
                        // are.
                        discountItem.DiscountValue = discountItem.DiscountType == "percentage" ? matchedDiscount.Value : TaxUtil.IncludeTaxForDisplayIfNeeded(matchedDiscount.Value, ShouldDisplayPriceInclusiveOfTax, TaxRate);
                    }
                }
                // No rebuild or explicit recompute happens here; the change hooks attached in
                // InitializeDiscountItems run UpdateNewPrice as each row's value is set.
                return;
            }
            else if (!discounts.IsNullOrEmpty())
            {
                for (var i = 0; i < discounts.Count; i++)
                {
                    var discount = discounts[i];
                    // Each history discount becomes a row; amounts are converted for display the
                    // same way InitializeDiscountItems does for the parameter's discounts.
                    var discountItem = new LineItemDiscountItemViewModel
                    {
                        CanAdd = true,
                        CurrencySymbol = CurrencySymbol,
                        DiscountType = discount.Type,
                        DiscountValue = discount.Type == "percentage" ? discount.Value : TaxUtil.IncludeTaxForDisplayIfNeeded(discount.Value, ShouldDisplayPriceInclusiveOfTax, TaxRate)
                    };
                    if (i == 0) // to retain the first discount type, to show unit price
                    {
                        discountItem.ToShowUnitPrice = true;
                        // The history unit price gets tax added for display, as in the no-discount
                        // branch below.
                        discountItem.UnitPrice = TaxUtil.IncludeTaxForDisplayIfNeeded(priceBeforeDiscount, ShouldDisplayPriceInclusiveOfTax, TaxRate);
                    }
                    else
                    {
                        // Every row but the first may be deleted, so the row that carries the unit
                        // price always remains.
                        discountItem.CanDelete = true;
                    }
                    discountItems.Add(discountItem);

                    // Each new row is hooked so later edits to its type, value or unit price
                    // recompute the new price.
                    OnChanged(discountItem, () => discountItem.DiscountType, UpdateNewPrice);
                    OnChanged(discountItem, () => discountItem.DiscountValue, UpdateNewPrice);
                    OnChanged(discountItem, () => discountItem.UnitPrice, UpdateNewPrice);
                }
            }
            else
            {
                // With no recorded discounts, the whole before/after gap becomes one unit-amount
                // discount; when there is no gap, a percentage row holding that zero difference is
                // used instead.
                var discountItem = new LineItemDiscountItemViewModel
                {
                    CanAdd = true,
                    CurrencySymbol = CurrencySymbol,
                    DiscountType = priceDifference != 0 ? "unit" : "percentage",
                    DiscountValue = TaxUtil.IncludeTaxForDisplayIfNeeded(priceDifference, ShouldDisplayPriceInclusiveOfTax, TaxRate),
                    ToShowUnitPrice = true,
                    UnitPrice = TaxUtil.IncludeTaxForDisplayIfNeeded(priceBeforeDiscount, ShouldDisplayPriceInclusiveOfTax, TaxRate),
                };
                OnChanged(discountItem, () => discountItem.DiscountType, UpdateNewPrice);
                OnChanged(discountItem, () => discountItem.DiscountValue, UpdateNewPrice);
                OnChanged(discountItem, () => discountItem.UnitPrice, UpdateNewPrice);
                discountItems.Add(discountItem);
            }
            // The rebuilt list replaces DiscountItems and the price is recomputed once so NewPrice
            // reflects the copied values straight away.
            DiscountItems = discountItems.ToObservableCollection();
            UpdateNewPrice();
        }

        void UpdateShouldShowNoPriceHistoryMessage()
        {
            // While history is hidden the message flag is left as it is.
            if (!ShouldShowPriceHistory)
            {
                return;
            }
            ShouldShowNoPriceHistoryMessage = !PriceHistoryItems.Any();
        }

        private void InitializeDiscountItems()
        {
            _priceService.GetCustomDiscount();
            var discountItems = _priceService.GetCustomLineItemDiscounts();
            // Whether any configured row is free-of-charge is worked out across all rows and
            // passed to each row's price-rule step.
            var hasFoc = discountItems.Any(i => i.IsFoc);

            var newDiscountItems = new List<LineItemDiscountItemViewModel>();
            // Coupon discounts are left out of the editable rows.
            var allDiscounts = InitialParameter?.Discounts?.Where(i => !(i is CouponDiscount)).ToList() ?? new List<Discount>();
            // When the line has no discounts, a single percentage row with the default value is
            // added so there is always a first row to carry the unit price.
            if (!allDiscounts.Any())
            {
                Discount discount = new Discount()
                {
                    Type = "percentage"
                };
                allDiscounts.Add(discount);
            }
            if (IsCustomDiscountEnable)
            {
                // Rows show the unit price with tax added when the screen shows tax-inclusive
                // prices.
                var unitPrice = TaxUtil.IncludeTaxForDisplayIfNeeded(InitialParameter.UnitPrice, ShouldDisplayPriceInclusiveOfTax, TaxRate);
                for (int i = 0; i < discountItems.Count; i++)
                {
                    LineItemDiscountItemViewModel discountItem = discountItems[i];
                    // The discount service applies the line's existing discounts and the product's
                    // price rules to each configured row, also taking read-only mode and the
                    // free-of-charge flag into account.
                    discountItem = _lineItemDiscount.GetLineItemDiscountItemWithPriceRule(
                        discountItem, allDiscounts, unitPrice, InitialParameter.Product, ShouldDisplayPriceInclusiveOfTax, TaxRate, IsReadOnly, hasFoc);
                    if (i == 0) // to retain the first discount type, to show unit price
                    {
                        discountItem.ToShowUnitPrice = true;
                        discountItem.UnitPrice = unitPrice;
                    }
                    OnChanged(discountItem, () => discountItem.DiscountType, UpdateNewPrice);
                    OnChanged(discountItem, () => discountItem.DiscountValue, UpdateNewPrice);
                    OnChanged(discountItem, () => discountItem.UnitPrice, UpdateNewPrice);
                }
                DiscountItems = discountItems.ToObservableCollection();
                UpdateNewPrice();
                return;
            }
            // Without custom discounts, one row is built per remaining discount in its original
            // order, which IsEdited relies on when comparing positions.
            for (var i = 0; i < allDiscounts.Count; i++)
            {
                var discount = allDiscounts[i];
                // A discount with no type is treated as a percentage.
                var discountType = discount.Type ?? "percentage";
                var discountValue = discount.Value;
                var discountItem = new LineItemDiscountItemViewModel
                {
                    CanAdd = true,
                    CurrencySymbol = CurrencySymbol,
                    DiscountType = discountType,
                    DiscountValue = discountType == "percentage" ? discountValue : TaxUtil.IncludeTaxForDisplayIfNeeded(discountValue, ShouldDisplayPriceInclusiveOfTax, TaxRate)
                };
                if (i == 0) // to retain the first discount type, to show unit price
                {
                    discountItem.ToShowUnitPrice = true;
                    discountItem.UnitPrice = TaxUtil.IncludeTaxForDisplayIfNeeded(InitialParameter.UnitPrice, ShouldDisplayPriceInclusiveOfTax, TaxRate);
                }
                else
                {
                    discountItem.CanDelete = true;
                }
                newDiscountItems.Add(discountItem);

                OnChanged(discountItem, () => discountItem.DiscountType, UpdateNewPrice);
                OnChanged(discountItem, () => discountItem.DiscountValue, UpdateNewPrice);
                OnChanged(discountItem, () => discountItem.UnitPrice, UpdateNewPrice);
            }
            // The new price is computed once after all rows exist, since the hooks only fire on
            // later changes.
            DiscountItems = newDiscountItems.ToObservableCollection();
            UpdateNewPrice();
        }

        /// <summary>
        /// The first row's unit price is the base price for the calculation; the other rows only
        /// contribute discounts.
        /// </summary>
        void UpdateNewPrice()
        {
            decimal discountedPrice = 0;
            if (IsCustomDiscountEnable)
            {
                // A quantity of zero or less is treated as 1 for the custom-discount calculation.
                var selectedQuantity = InitialParameter.Quantity <= 0 ? 1 : InitialParameter.Quantity;
                discountedPrice = _lineItemDiscount.GetCustomDiscountedNewPrice(DiscountItems, DiscountItems.First().UnitPrice, InitialParameter.Product, ShouldDisplayPriceInclusiveOfTax, TaxRate, selectedQuantity, true, false);
            }
            else
            {
                discountedPrice = _lineItemDiscount.GetDiscountedNewPrice(DiscountItems, DiscountItems.First().UnitPrice, InitialParameter.Product, ShouldDisplayPriceInclusiveOfTax, TaxRate);
            }
            // Setting NewPrice notifies bindings and the commands; validation then runs against
            // the new value.
            NewPrice = discountedPrice;
            ValidateEditedPrice();
        }

        void ValidateEditedPrice()
        {
            // Without a selected variation the price counts as above minimum, so no warning is
            // raised.
            bool isAboveMinimumPrice = true;
            decimal minimumPrice = MinimumPrice;
            if (SelectedVariation != null)
            {
                // Example: a minimum of 10.00 and a new price of 9.50 fails the check; exactly
                // 10.00 passes.
                isAboveMinimumPrice = NewPrice >= minimumPrice;
            }

            // When the validator is off the warning text keeps whatever value it already had.
            if (IsMinimumPriceValidatorEnable)
            {
                if (!isAboveMinimumPrice)
                {
                    SetWarningMessageMinimumPrice(minimumPrice);
                }
                else
                {
                    WarningMessageMinimumPrice = string.Empty;
                }
            }

            // The confirm flag depends on both the validator setting and whether below-minimum
            // prices are allowed.
            IsConfirmButtonEnabled = CanConfirmPriceChanges(isAboveMinimumPrice, Ordering);
            RaisePropertyChanged(() => IsConfirmButtonEnabled);
            RaisePropertyChanged(() => IsWarningMessageVisible);
        }

        /// <summary>
        /// Returns false only when the validator is on, below-minimum prices are not allowed and
        /// the price is under the minimum.
        /// </summary>
        bool CanConfirmPriceChanges(bool isAboveMinimumPrice, WpCloudOrdering ordering)
        {
            if (!IsMinimumPriceValidatorEnable)
            {
                return true;
            }
            if (CanSetPriceBelowMinimum)
            {
                return true;
            }
            if (isAboveMinimumPrice)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The new row goes directly after the tapped row; if the tapped row is not in the list,
        /// IndexOf gives -1 and the row is inserted at the front.
        /// </summary>
        public void AddDiscountItem(LineItemDiscountItemViewModel discountItem)
        {
            var index = DiscountItems.IndexOf(discountItem);
            var newDiscountItem = new LineItemDiscountItemViewModel
            {
                CanAdd = true,
                CanDelete = true,
                CurrencySymbol = CurrencySymbol,
                DiscountType = "percentage"
            };
            DiscountItems.Insert(index + 1, newDiscountItem);
            // Only type and value changes are hooked for added rows, since they do not show a unit
            // price.
            OnChanged(newDiscountItem, () => newDiscountItem.DiscountType, UpdateNewPrice);
            OnChanged(newDiscountItem, () => newDiscountItem.DiscountValue, UpdateNewPrice);
        }

        /// <summary>
        /// The new price is recomputed straight away so the removed discount stops affecting it.
        /// </summary>
        public void DeleteDiscountItem(LineItemDiscountItemViewModel discountItem)
        {
            DiscountItems.Remove(discountItem);
            UpdateNewPrice();
        }

        private void SetWarningMessageMinimumPrice(decimal minimumPrice)
        {
            // Example: a minimum of 1234.5 with symbol $ gives "$ 1,234.50"; N2 uses the current
            // culture's separators.
            string warningMessageMinimumPrice = minimumPrice.ToString("N2");
            WarningMessageMinimumPrice = CurrencySymbol + " " + warningMessageMinimumPrice;
            RaisePropertyChanged(() => WarningMessageMinimumPrice);
            RaisePropertyChanged(() => IsWarningMessageVisible);
        }

        void AnnotateMinimumPriceApprovalDetails(PriceResult priceResult)
        {
            // Approval is only marked when a minimum-price warning is showing on a sales-order
            // cart with approval enabled; otherwise the result keeps its default approval fields.
            if (IsMimimumPriceApprovalRequired)
            {
                priceResult.PriceApprovalType = PriceApprovalType.MinimumPriceApproval;
                priceResult.PriceApprovalStatus = PriceApprovalStatus.PendingApproval;
            }
        }

        /// <summary>
        /// Must run before the discount rows are built in Initialize so IsSalesOrderCart is known
        /// before the first validation.
        /// </summary>
        void InitializeCartStatus()
        {
            var cartName = InitialParameter.CartName;
            // Without a cart name the cart is not treated as a sales order and IsSalesOrderCart
            // stays false.
            if (string.IsNullOrEmpty(cartName))
            {
                RaisePropertyChanged(() => CanSetPriceBelowMinimum);
                return;
            }
            var documentType = _cartService.GetCartDocumentType(cartName);
            // The match is a case-sensitive substring test on the document type, so any type
            // containing "Sales Order" qualifies.
            var isSalesOrder = documentType is not null && documentType.Contains("Sales Order");
            IsSalesOrderCart = isSalesOrder;
            RaisePropertyChanged(() => CanSetPriceBelowMinimum);
        }
    }
}
