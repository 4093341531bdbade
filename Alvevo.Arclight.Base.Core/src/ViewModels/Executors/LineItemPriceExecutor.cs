/*
 * Computes, edits and checks prices on line item view models, writing regular, unit and base unit
 * prices, discounts, status and approval fields directly onto the view model passed in. The
 * current user's permissions route an edit request either to the PriceViewModel screen, whose
 * PriceResult is applied back, or to a simple numeric prompt. Both paths check the new price
 * against a trade agreement or variation minimum through GetStatusForLineItem. Automatic
 * recalculation goes through UpdateProductPrice, which picks a V1 or V2 trade agreement path from
 * cloud settings, and composite parents are priced by repricing their package children through
 * that same method. The manual edit and reset paths set IsPriceChangedDisabled true while
 * rewriting prices and false afterward, and several paths also record a price-history entry.
 * Order-level approval status is derived separately by scanning the approval slugs of WpLineItem
 * records.
 */
using Acr.UserDialogs;
using DynamicData;
using Force.DeepCloner;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using CartItemViewModel = Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModel;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.ProductPriceHistory;
using Alvevo.SharedLibrary.Utils;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using System.Collections.ObjectModel;
using TaxUtil = Alvevo.Arclight.Base.Core.Utils.TaxUtil;


namespace Alvevo.Arclight.Base.Core.ViewModels.Executors
{
    /// <summary>
    /// Holds no state of its own beyond the injected services and a static status list; every
    /// method reads from and writes to the view model or line items passed in.
    /// </summary>
    public class LineItemPriceExecutor : ILineItemPriceExecutor
    {
        /// <summary>
        /// The statuses for which a minimum price alert is shown after manual entry.
        /// </summary>
        private static readonly LineItemStatus[] MinimumPriceStatuses = new[]
        {
            LineItemStatus.PendingApproval,
            LineItemStatus.InvalidMinimumPrice,
            LineItemStatus.AllowInputPriceBelowMinimum
        };

        /// <summary>
        /// The injected services are assigned once in the constructor and never reassigned.
        /// Catalog, bundle and V1 trade agreement prices come from _productIntegrity, V2 trade
        /// agreement prices and every minimum-price lookup from _tradeAgreementV2Service, tax
        /// conversion from _taxService, and history entries go to _productPriceHistoryService.
        /// </summary>
        private readonly ILineItemDiscountService _lineDiscountService;
        private readonly IUserDialogs _dialog;
        private readonly IMvxNavigationService _navigation;
        private readonly IProductIntegrityService _productIntegrity;
        private readonly ISessionService _session;
        private readonly ISettingsService _settings;
        private readonly IProductPriceHistoryService _productPriceHistoryService;
        private readonly ITaxService _taxService;
        private readonly ITradeAgreementV2Service _tradeAgreementV2Service;

        /// <summary>
        /// Each argument is stored as given, with no null checks, so a missing service only shows
        /// up when a method first calls it.
        /// </summary>
        public LineItemPriceExecutor(
            ILineItemDiscountService lineDiscountService,
            IUserDialogs dialog,
            IMvxNavigationService navigation,
            IProductIntegrityService productIntegrity,
            ISessionService session,
            ISettingsService settings,
            IProductPriceHistoryService productPriceHistoryService,
            ITaxService taxService,
            ITradeAgreementV2Service tradeAgreementV2Service)
        {
            _lineDiscountService = lineDiscountService;
            _dialog = dialog;
            _navigation = navigation;
            _productIntegrity = productIntegrity;
            _session = session;
            _settings = settings;
            _productPriceHistoryService = productPriceHistoryService;
            _taxService = taxService;
            _tradeAgreementV2Service = tradeAgreementV2Service;
        }

        /// <summary>
        /// Read from settings on every access rather than cached, so a change to the catalog
        /// setting applies at the next recalculation. When false, UpdateProductPriceV1, V2, the
        /// grouped, single and composite-parameter updates store zero as the base unit price.
        /// </summary>
        bool ShowBaseUnitPrice => _settings.CloudSettings.SettingsCatalog.ShowBaseUnitPrice;

        /// <summary>
        /// Entry point for a user's request to change a line price. documentType only reaches the
        /// status check that decides approval, and cartName is passed on to the price screen. The
        /// selected customer and both permissions are read once, before any branch.
        /// </summary>
        public async Task EditPriceRequestAsync(ILineItemViewModel lineItemViewModel, string cartName, string documentType)
        {
            WpUser selectedCustomer = _session.SelectedCustomer;
            bool canEditPrice = _session.CurrentUser.Can("edit_prices");
            bool canReadPriceHistory = _session.CurrentUser.Can("read_price_histories");

            // edit_prices takes precedence: a user who has it never sees the read-only screen,
            // whatever their history permission. In the read-only branch canReadPriceHistory is
            // already true, so ShouldShowPriceHistory there depends only on whether a customer is
            // selected.
            if (canEditPrice)
            {
                // A line that already carries an edited price first gets a choice between editing
                // again and resetting; an unedited line has nothing to reset and goes straight to
                // editing.
                if (lineItemViewModel.IsPriceEdited)
                {
                    await EditOrResetPriceAsync(lineItemViewModel, cartName, documentType);
                }
                else
                {
                    await EditPriceAsync(lineItemViewModel, cartName, documentType);
                }
            }
            else if (canReadPriceHistory)
            {
                // Users without edit rights but with history rights get a read-only price screen;
                // users with neither see nothing.
                await _navigation.Navigate<PriceViewModel, PriceParameter, PriceResult>(new PriceParameter(lineItemViewModel.SelectedVariation,
                                                                                                           lineItemViewModel.Product)
                                                                                        {
                                                                                            CurrencySymbol      = lineItemViewModel.CurrencySymbol,
                                                                                            ShouldShowPriceHistory = (canReadPriceHistory && selectedCustomer != null),
                                                                                            CanEditPrice = false,
                                                                                            DebtorCode = selectedCustomer?.DebtorCode,
                                                                                            ProductName = lineItemViewModel.Product.ProductDisplayName,
                                                                                            SelectedVariation = lineItemViewModel.SelectedVariation,
                                                                                            Quantity = lineItemViewModel.Quantity,
                                                                                            CartName = cartName
                                                                                        });
            }
        }

        /// <summary>
        /// The action sheet lists the two AppResource option strings with AppResource.Cancel as the
        /// cancel button, and the returned text is matched against those same resource strings to
        /// pick the action.
        /// </summary>
        async Task EditOrResetPriceAsync(ILineItemViewModel lineItemViewModel, string cartName, string documentType)
        {
            string[] options = { AppResource.EditPrice, AppResource.ResetPrice };
            string response = await _dialog.ActionSheetAsync(AppResource.EditPriceRequest,
                                                             AppResource.Cancel,
                                                             null,
                                                             null,
                                                             options);

            // Any response other than the two options, including a dismissed sheet, is ignored.
            if (response == AppResource.Cancel)
            {
                return;
            }

            if (response == AppResource.EditPrice)
            {
                await EditPriceAsync(lineItemViewModel, cartName, documentType);
            }
            else if (response == AppResource.ResetPrice)
            {
                // Resetting is synchronous and, unlike the edit path, publishes no
                // LineItemPriceEditedPrefix message.
                ResetPrice(lineItemViewModel);
            }
        }

        /// <summary>
        /// Users with create_multi_line_item_discounts get the full price screen, which can return
        /// several discounts and approval data; everyone else gets a one-number prompt. The message
        /// below is sent once either prompt returns, whether or not the user changed anything,
        /// because neither prompt method reports an outcome back to this one.
        /// </summary>
        async Task EditPriceAsync(ILineItemViewModel lineItemViewModel, string cartName, string documentType)
        {
            if (_session.CurrentUser.Can("create_multi_line_item_discounts"))
            {
                await PromptForMultiDiscountsAsync(lineItemViewModel, cartName, documentType);
            }
            else
            {
                // The single-price prompt takes no cart name; only documentType reaches its status
                // check.
                await PromptForUnitPriceAsync(lineItemViewModel, documentType);
            }

            if (ShouldPublishPriceEditedEvent(lineItemViewModel))
            {
                // The message key includes the product id, so subscribers listen per product. A
                // null Product yields the bare prefix.
                MessagingCenter.Send<object, ILineItemViewModel>(this, "LineItemPriceEditedPrefix" + lineItemViewModel.Product?.Id, lineItemViewModel);
            }
        }

        /// <summary>
        /// Item details and cart items are excluded from the price-edited message; other line item
        /// types get it.
        /// </summary>
        static bool ShouldPublishPriceEditedEvent(ILineItemViewModel lineItemViewModel)
        {
            if (lineItemViewModel is ItemDetailsViewModel)
            {
                return false;
            }

            if (lineItemViewModel is CartItemViewModel)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Supplies the original price shown on the price screen. Example: a selected variation
        /// whose dynamic price has discounts, an overwritten base of 100 and an effective value of
        /// 90 returns 100; the same price info with no discounts returns 90. Product must not be
        /// null, since it is read before any check.
        /// </summary>
        decimal GetOriginalPrice(ILineItemViewModel lineItemViewModel)
        {
            WpProduct product           = lineItemViewModel.Product;
            bool isVariableProduct      = product.IsVariable;
            bool isVariationSelected    = lineItemViewModel.SelectedVariation != null;
            bool isBundleProduct        = product.IsBundle;

            if (isVariableProduct && isVariationSelected)
            {
                PriceAndTradeAgreementInfo priceInfo = _productIntegrity.GetDynamicPrice(product,
                                                                                          lineItemViewModel.SelectedVariation.Id,
                                                                                          lineItemViewModel.Quantity,
                                                                                          lineItemViewModel.TradeAgreementValidationModel,
                                                                                          false);

                // When discounts apply, the original price is the trade agreement base before
                // discount if there is one. The LineItemViewModel overload always uses the
                // effective price.
                if (!priceInfo.Discounts.IsNullOrEmpty())
                {
                    return priceInfo.OverwrittenBasePriceBeforeDiscount
                        ?? priceInfo.EffectiveValue;
                }

                return priceInfo.EffectiveValue;
            }
            else if (isBundleProduct)
            {
                return _productIntegrity.GetDiscountedBundlePrice(product);
            }

            // Products that are neither variable with a selection nor bundles report zero as their
            // original price.
            return decimal.Zero;
        }

        /// <summary>
        /// C# overload resolution picks this method when the argument's static type is
        /// LineItemViewModel, which happens in the second ViewPriceHistoryAsync; the other calls in
        /// this class pass an ILineItemViewModel and use the overload above.
        /// </summary>
        decimal GetOriginalPrice(LineItemViewModel lineItemViewModel)
        {
            WpProduct product           = lineItemViewModel.Product;
            bool isVariableProduct      = product.IsVariable;
            bool isVariationSelected    = lineItemViewModel.SelectedVariation != null;
            bool isBundleProduct        = product.IsBundle;

            if (isVariableProduct && isVariationSelected)
            {
                PriceAndTradeAgreementInfo priceInfo = _productIntegrity.GetDynamicPrice(product,
                                                                                          lineItemViewModel.SelectedVariation.Id,
                                                                                          lineItemViewModel.Quantity,
                                                                                          lineItemViewModel.TradeAgreementValidationModel,
                                                                                          false);

                return priceInfo.EffectiveValue;
            }
            else if (isBundleProduct)
            {
                return _productIntegrity.GetDiscountedBundlePrice(product);
            }

            return decimal.Zero;
        }

        /// <summary>
        /// Opens PriceViewModel with a parameter built from the line and the session, waits for its
        /// PriceResult and applies it through HandlePriceResultForMultiDiscounts. Any exception
        /// while building the parameter, navigating or applying the result is caught and only
        /// printed through PrintingService.PrintDebugInfo, so the caller sees a normal completion.
        /// </summary>
        async Task PromptForMultiDiscountsAsync(ILineItemViewModel lineItemViewModel, string cartName, string documentType)
        {
            try
            {
                WpUser currentUser          = _session.CurrentUser;
                WpUser customer             = _session.SelectedCustomer;
                bool canReadPriceHistories  = currentUser.Can("read_price_histories");
                // GetOriginalPrice reads the product, variation, quantity and trade agreement
                // validation model, not the line's stored prices, so an earlier manual edit does
                // not change the original price shown.
                decimal originalPrice       = GetOriginalPrice(lineItemViewModel);
                // A non-zero gap between regular and unit price is passed on as an existing
                // discount. Existing discounts are reused; when there are none, one synthesized
                // "unit" discount of the gap is sent.
                decimal discount            = lineItemViewModel.ProductRegularPrice - lineItemViewModel.ProductUnitPrice;
                // Example: regular 100 and unit 85 give a discount of 15, so a line without
                // discounts sends one unit discount of 15. Regular and unit both 100 give zero,
                // and Discounts is then sent as null even if the line holds coupon or other
                // discounts.
                bool usesUnitDiscount       = (discount != decimal.Zero);
                string discountType         = usesUnitDiscount ? "unit" : "percentage";
                WpVariation variation       = lineItemViewModel.SelectedVariation;
                WpProduct product           = lineItemViewModel.Product;

                var tradeAgreementVariableModel   = _tradeAgreementV2Service.ToTradeAgreementDependentVariableModel(lineItemViewModel);

                // The trade agreement minimum, when present, takes precedence for MinimumPrice
                // below; otherwise the variation minimum and then zero are used, so a line with
                // neither is shown a zero minimum.
                decimal? minimumTAPrice = _tradeAgreementV2Service.GetTradeAgreementMinimumPrice(tradeAgreementVariableModel);

                // The screen gets the regular price as UnitPrice and the discount separately
                // through Discounts. Minimum price validation is turned off for sales returns:
                // catalog or cart sales return view models, and item details opened for a
                // SalesReturnCartLineItem, in SalesReturnNoneWithPrice mode, or for a cart whose
                // name contains SalesReturn in any letter case.
                var parameter = new PriceParameter(variation, product)
                {
                    CurrencySymbol      = lineItemViewModel.CurrencySymbol,
                    CanEditPrice        = currentUser.Can("edit_prices"),
                    OriginalPrice       = originalPrice,
                    MinimumPrice        = minimumTAPrice ?? variation?.MinimumPrice ?? decimal.Zero,
                    UnitPrice           = lineItemViewModel.ProductRegularPrice,
                    Discounts           = usesUnitDiscount ? (lineItemViewModel.Discounts ?? new List<Discount>
                                                            {
                                                                new Discount
                                                                {
                                                                    Type  = discountType,
                                                                    Value = discount
                                                                }
                                                            }) : null,
                    ShouldShowPriceHistory = (canReadPriceHistories && customer != null),
                    DebtorCode          = customer?.DebtorCode,
                    ProductName         = product.ProductDisplayName,
                    SelectedVariation   = variation,
                    TaxRate             = lineItemViewModel.TaxRate,
                    IsMinimumPriceValidatorEnable = !(lineItemViewModel is CatalogSalesReturnItemViewModel) &&
                                                    !(lineItemViewModel is SalesReturnCartItemViewModel) &&
                                                    !(lineItemViewModel is ItemDetailsViewModel description &&
                                                    (description.InitialParameter.CartLineItem is SalesReturnCartLineItem ||
                                                     description.InitialParameter.SalesReturnMode == Mode.SalesReturnNoneWithPrice ||
                                                     description.InitialParameter.CartName.Contains("SalesReturn", StringComparison.OrdinalIgnoreCase))),
                    Quantity            = lineItemViewModel.Quantity,
                    CartName            = cartName
                };

                // The call completes when the price screen closes; result can be null, and
                // HandlePriceResultForMultiDiscounts returns early in that case.
                PriceResult result = await _navigation.Navigate<PriceViewModel, PriceParameter, PriceResult>(parameter);

                // Once a line is marked edited, a later unedited result does not clear the flag.
                if (!lineItemViewModel.IsPriceEdited)
                {
                    lineItemViewModel.IsPriceEdited = result?.IsEdited ?? false;
                }

                // Called after the flag update above, so a first edit reported by the screen has
                // already set IsPriceEdited and passes the guard in
                // HandlePriceResultForMultiDiscounts; an unedited result on an unedited line stops
                // there.
                HandlePriceResultForMultiDiscounts(result, lineItemViewModel, documentType);
            }
            catch (Exception ex)
            {
                // The exception is printed, not rethrown, so EditPriceAsync still goes on to send
                // the price-edited message for line types that publish it.
                PrintingService.PrintDebugInfo(ex);
            }
        }

        /// <summary>
        /// Applies a PriceResult to the line in a fixed order: approval type and status from the
        /// result, then the line status computed from the discounted unit price, then tax-adjusted
        /// regular and unit prices, base unit price and the result's discounts, and last an Edit
        /// entry in price history. If a step throws, IsPriceChangedDisabled stays true and the
        /// exception reaches the catch in PromptForMultiDiscountsAsync.
        /// </summary>
        void HandlePriceResultForMultiDiscounts(PriceResult result, ILineItemViewModel lineItemViewModel, string documentType)
        {
            // Nothing changes when the dialog was cancelled with a null result, or when the line
            // was never edited and the dialog reports no edit.
            if (result == null)
            {
                return;
            }

            if (!lineItemViewModel.IsPriceEdited)
            {
                if (!(result?.IsEdited ?? false))
                {
                    return;
                }
            }

            // IsPriceChangedDisabled brackets the updates below, so the flag is true while prices
            // are being rewritten.
            lineItemViewModel.IsPriceChangedDisabled = true;
            lineItemViewModel.IsPriceEdited = true;
            // Takes PriceApprovalType and PriceApprovalStatus from the screen's own result, which
            // may report approved or rejected as well as pending, whereas the prompt path can only
            // set a pending status or clear it.
            AnnotatePriceApprovalStatus(lineItemViewModel, result);

            // IsPriceEdited was forced to true just above, so the status check always treats this
            // as an edited price, which is what makes PendingApproval possible for a Sales Order.
            // The line is passed in so its trade agreement minimum is used.
            LineItemStatus status = GetStatusForLineItem(lineItemViewModel.SelectedVariation,
                                                         result.UnitPriceAfterDiscount,
                                                         documentType,
                                                         lineItemViewModel.IsPriceEdited,
                                                         lineItemViewModel);
            // Status is stored even when it is InvalidMinimumPrice; this path keeps the screen's
            // prices whatever the status, while the prompt path keeps the old unit price in that
            // case.
            lineItemViewModel.Status = status;
            // Approval is needed either because the new price is below the minimum or because the
            // price screen itself asked for approval.
            lineItemViewModel.IsPriceApprovalNeeded = (status == LineItemStatus.PendingApproval || result.PriceApprovalType != PriceApprovalType.None);

            WpProduct product = lineItemViewModel.Product;

            // Both settings default to false when any part of the SiteMeta chain is missing.
            bool shouldDisplayPricesInclusiveOfTax = _settings.SiteMeta?.Store?.Meta?.ShouldDisplayPricesInclusiveOfTax ?? false;
            bool areProductPricesInclusiveOfTax = _settings.SiteMeta?.Store?.Meta?.AreProductPricesInclusiveOfTax ?? false;

            // When stored prices exclude tax but are displayed including it, an edited price is
            // taken as is, without a tax class change.
            bool shouldSkipTaxClassChange = shouldDisplayPricesInclusiveOfTax && lineItemViewModel.IsPriceEdited && !areProductPricesInclusiveOfTax;

            // Both screen prices pass through GetPriceAfterTax for the product before being
            // stored, so the line keeps the tax service's form of each price rather than the raw
            // values from the screen.
            decimal productRegularPrice = _taxService.GetPriceAfterTax(result.UnitPrice, product);
            decimal productUnitPrice = _taxService.GetPriceAfterTax(result.UnitPriceAfterDiscount, product);

            lineItemViewModel.ProductRegularPrice = productRegularPrice;
            lineItemViewModel.ProductUnitPrice = productUnitPrice;
            // The base unit price is set here without the ShowBaseUnitPrice check used elsewhere.
            lineItemViewModel.ProductBaseUnitPrice = lineItemViewModel.ProductUnitPrice / (lineItemViewModel.SelectedVariation?.ConversionRate ?? decimal.One);
            // The result's discount list replaces the line's list as a whole, coupons included.
            lineItemViewModel.Discounts = result.Discounts;
            // History is recorded after every price field and the discounts are set, so an entry
            // read from the line reflects the final values.
            _productPriceHistoryService.AddProductPriceHistory(ProductPriceHistoryType.Edit, lineItemViewModel);

            lineItemViewModel.IsPriceChangedDisabled = false;
        }

        /// <summary>
        /// Recomputes Status and IsPriceApprovalNeeded from the line's stored ProductUnitPrice and
        /// IsPriceEdited, leaving prices, discounts and PriceApprovalStatus unchanged. An unedited
        /// line can only reach Default, InvalidMinimumPrice or AllowInputPriceBelowMinimum here,
        /// because GetStatusForLineItem requires an edited price for PendingApproval.
        /// </summary>
        public void UpdateIsPriceApprovalNeeded(ILineItemViewModel lineItemViewModel, string documentType)
        {
            LineItemStatus status = GetStatusForLineItem(lineItemViewModel.SelectedVariation,
                                                         lineItemViewModel.ProductUnitPrice,
                                                         documentType,
                                                         lineItemViewModel.IsPriceEdited,
                                                         lineItemViewModel);
            lineItemViewModel.Status = status;
            // Unlike the edit flow, only a PendingApproval status sets the flag here; an approval
            // type from the price screen does not.
            lineItemViewModel.IsPriceApprovalNeeded = (status == LineItemStatus.PendingApproval);
        }

        /// <summary>
        /// Copies six price fields from source to target. PriceApprovalStatus, PriceApprovalType,
        /// IsPriceApprovalNeeded and IsPriceChangedDisabled are not copied, and no history entry is
        /// made.
        /// </summary>
        public void UpdateLineItemPrices(ILineItemViewModel lineItemViewModelToUpdate, ILineItemViewModel lineItemViewModelSource)
        {
            lineItemViewModelToUpdate.Discounts = lineItemViewModelSource.Discounts;
            lineItemViewModelToUpdate.IsPriceEdited = lineItemViewModelSource.IsPriceEdited;
            lineItemViewModelToUpdate.Status = lineItemViewModelSource.Status;
            lineItemViewModelToUpdate.ProductRegularPrice = lineItemViewModelSource.ProductRegularPrice;
            lineItemViewModelToUpdate.ProductUnitPrice = lineItemViewModelSource.ProductUnitPrice;
            lineItemViewModelToUpdate.ProductBaseUnitPrice = lineItemViewModelSource.ProductBaseUnitPrice;
        }

        /// <summary>
        /// Single-price path: shows a numeric prompt whose placeholder is the current unit price,
        /// parses the reply, converts it back to tax-exclusive when prices are displayed with tax,
        /// checks it against the minimum, then writes unit price, approval status, Status and
        /// discounts. ProductRegularPrice is never changed here, and no price-history entry is
        /// added.
        /// </summary>
        async Task PromptForUnitPriceAsync(ILineItemViewModel lineItemViewModel, string documentType)
        {
            decimal productUnitPrice = lineItemViewModel.ProductUnitPrice;
            // The prompt shows and accepts tax-inclusive prices when the store displays them, but
            // the stored value is always tax-exclusive.
            bool shouldDisplayPricesInclusiveOfTax = _settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax;

            if (shouldDisplayPricesInclusiveOfTax)
            {
                productUnitPrice = TaxUtil.GetTaxInclusivePrice(lineItemViewModel.ProductUnitPrice, lineItemViewModel.TaxRate);
            }

            // The "N" format follows the current culture with group separators and two decimals,
            // so 1234.5 shows as 1,234.50 under en-US. decimal.TryParse below also uses the
            // current culture with number styles that allow group separators, so typing the
            // placeholder's text back parses to the same value.
            PromptResult result = await _dialog.PromptAsync(AppResource.EnterPricePrompt,
                                                            placeholder: productUnitPrice.ToString("N"),
                                                            inputType: InputType.DecimalNumber);

            // A cancelled prompt leaves the line untouched and shows no alert; only Ok continues.
            if (!result.Ok)
            {
                return;
            }

            bool validPrice = false;

            if (decimal.TryParse(result.Value, out decimal unitPrice))
            {
                if (shouldDisplayPricesInclusiveOfTax)
                {
                    // The conversion runs before the sign check, so the non-negative rule applies
                    // to the tax-exclusive value that will be stored.
                    unitPrice = TaxUtil.GetTaxExclusivePrice(unitPrice, lineItemViewModel.TaxRate);
                }

                // Zero is a valid price; negative numbers and unparsable input raise the invalid
                // price alert.
                validPrice = unitPrice >= 0.0m;
            }

            // Unparsable text and negative numbers end here with the same alert, before any field
            // of the line is touched.
            if (!validPrice)
            {
                await _dialog.AlertAsync(AppResource.InvalidPriceAlert);
                return;
            }

            lineItemViewModel.IsPriceChangedDisabled = true;

            WpVariation variation = lineItemViewModel.SelectedVariation;
            // isPriceEdited is passed as true because the entered price is judged as an edit, even
            // though the line's own flag is only set below from this status.
            LineItemStatus status = GetStatusForLineItem(variation, unitPrice, documentType, true, lineItemViewModel);
            // Only InvalidMinimumPrice rejects the price; AllowInputPriceBelowMinimum and
            // PendingApproval keep it. Example: minimum 10, entered 8 and below-minimum entry
            // disabled give InvalidMinimumPrice, so the unit price stays at its old value and
            // IsPriceEdited becomes false.
            bool allowPriceEdit = status != LineItemStatus.InvalidMinimumPrice;

            // A price below an allowed minimum is rejected by keeping the old unit price and
            // clearing the edited flag. The status is still recorded so the alert can be shown.
            lineItemViewModel.IsPriceEdited = allowPriceEdit;
            lineItemViewModel.ProductUnitPrice = allowPriceEdit ? unitPrice : lineItemViewModel.ProductUnitPrice;
            // Sets PriceApprovalStatus to pending or clears it; PriceApprovalType is left as it
            // was and is read two lines below.
            AnnotatePriceApprovalStatus(lineItemViewModel, status);

            lineItemViewModel.Status = status;
            // A PriceApprovalType other than None already on the line, such as one stored from a
            // price-screen result, keeps approval required even when the new status is not
            // PendingApproval.
            bool requiresPriceApprovalStatus = (status == LineItemStatus.PendingApproval) || (lineItemViewModel.PriceApprovalType != PriceApprovalType.None);
            lineItemViewModel.IsPriceApprovalNeeded = requiresPriceApprovalStatus;
            // This uses the kept unit price and ignores ShowBaseUnitPrice.
            lineItemViewModel.ProductBaseUnitPrice = lineItemViewModel.ProductUnitPrice / (variation?.ConversionRate ?? decimal.One);
            // The value is regular minus the unit price as now stored, e.g. 100 - 80 = 20. After a
            // rejected entry it measures the old unit price, and a unit price above regular gives
            // a negative value.
            var percentage = lineItemViewModel.ProductRegularPrice - lineItemViewModel.ProductUnitPrice;

            var discount = new Discount
            {
                Type = "unit",
                Value = percentage,
            };

            // Coupon discounts survive a manual price edit, and every other discount is replaced
            // by one "unit" discount equal to regular minus unit price.
            lineItemViewModel.Discounts = lineItemViewModel.Discounts ?? new List<Discount>();
            // ToList copies the coupons before Clear; a lazy Where would otherwise be enumerated
            // after the list was emptied and yield nothing.
            var coupons = lineItemViewModel.Discounts.Where(i => i is CouponDiscount).ToList();
            lineItemViewModel.Discounts.Clear();
            // Coupons keep their relative order, and the new unit discount is always last.
            lineItemViewModel.Discounts.AddRange(coupons);
            lineItemViewModel.Discounts.Add(discount);

            lineItemViewModel.IsPriceChangedDisabled = false;

            // The alert is awaited after IsPriceChangedDisabled is cleared, so the line is already
            // in its final state while the dialog is open.
            await DisplayMinimumPriceMessageAsync(lineItemViewModel, status);
        }

        /// <summary>
        /// Shows at most one alert, and only when the line has a variation, the status is one of
        /// MinimumPriceStatuses, and the line is an ItemDetailsViewModel,
        /// CatalogVariableProductItemViewModel or CartItemViewModel. The message quotes the minimum
        /// with the line's currency symbol.
        /// </summary>
        async Task DisplayMinimumPriceMessageAsync(ILineItemViewModel lineItemViewModel, LineItemStatus status)
        {
            // This matches GetStatusForLineItem, which returns Default when there is no variation,
            // so a null variation never has a minimum to quote.
            WpVariation variation = lineItemViewModel.SelectedVariation;

            if (variation == null)
            {
                return;
            }

            bool isMinimumPriceStatus = MinimumPriceStatuses.Any(i => i == status);

            if (!isMinimumPriceStatus)
            {
                return;
            }

            // The alert shows the same minimum used when setting the status: a trade agreement
            // minimum when one exists, otherwise the variation's own minimum.
            decimal minimumPrice = _tradeAgreementV2Service.GetTradeAgreementMinimumPrice(_tradeAgreementV2Service.ToTradeAgreementDependentVariableModel(lineItemViewModel)) ?? variation.MinimumPrice;
            string currencySymbol = lineItemViewModel.CurrencySymbol;
            string alertMessage = string.Empty;

            switch (status)
            {
                case LineItemStatus.PendingApproval:
                    alertMessage = GetMinimumPriceErrorMessagePendingApproval(currencySymbol, minimumPrice);
                    break;

                // AllowInputPriceBelowMinimum and InvalidMinimumPrice share one message format.
                case LineItemStatus.AllowInputPriceBelowMinimum:
                case LineItemStatus.InvalidMinimumPrice:
                    alertMessage = GetMinimumPriceErrorMessageInvalid(currencySymbol, minimumPrice);
                    break;

                default: break;
            }

            // Only these view model types show the alert; other callers get the status silently.
            if (lineItemViewModel is ItemDetailsViewModel || lineItemViewModel is CatalogVariableProductItemViewModel || lineItemViewModel is CartItemViewModel)
            {
                await _dialog.AlertAsync(alertMessage);
            }
        }

        string GetMinimumPriceErrorMessagePendingApproval(string currencySymbol, decimal minimumPrice)
        {
            // The resource format receives the currency symbol as its first argument and, as its
            // second, the minimum formatted with the number format ConstantValues gives for
            // AppType.Rep; the invalid-price message below is built the same way from a different
            // resource.
            return string.Format(AppResource.MinimumPriceApprovalMessage, currencySymbol, minimumPrice.ToString(ConstantValues.GetNumberFormat(AppType.Rep)));
        }

        string GetMinimumPriceErrorMessageInvalid(string currencySymbol, decimal minimumPrice)
        {
            return string.Format(AppResource.MinimumPriceErrorMessageFormat, currencySymbol, minimumPrice.ToString(ConstantValues.GetNumberFormat(AppType.Rep)));
        }

        /// <summary>
        /// Undoes a manual edit with IsPriceChangedDisabled true throughout: the edit flag is
        /// cleared, the edited history entry removed, the price recalculated, coupon discounts
        /// removed, approval fields reset and Status set to Default. The recalculation passes
        /// neutral values for the composite and discount arguments, and only forceUpdate varies
        /// between calls.
        /// </summary>
        public void ResetPrice(ILineItemViewModel lineItemViewModel)
        {
            lineItemViewModel.IsPriceChangedDisabled = true;
            lineItemViewModel.IsPriceEdited = false;
            // Computed before the approval status is cleared below, because it reads
            // PriceApprovalStatus.
            bool isForceUpdate = GetIsForceUpdate(lineItemViewModel);
            // The Edit entry is removed before recalculation, which for a composite parent adds a
            // Composite entry of its own.
            _productPriceHistoryService.RemoveEditedProductPriceHistory(lineItemViewModel);
            // With IsPriceEdited already false, the recalculation is not skipped by the
            // edited-price guard.
            UpdateProductPrice(lineItemViewModel, false, null, null, false, isForceUpdate);
            // Coupon removal runs after the recalculation, which may have replaced Discounts with
            // a fresh list.
            _productPriceHistoryService.RemoveCouponDiscounts(lineItemViewModel, true);
            ResetPriceApprovalStatus(lineItemViewModel);
            // Default is set last, after ResetPriceApprovalStatus, so any status left by an
            // earlier minimum-price check is dropped.
            lineItemViewModel.Status = LineItemStatus.Default;
            lineItemViewModel.IsPriceChangedDisabled = false;
        }

        /// <summary>
        /// Worked case: in edit mode with an approval status present this returns true, and since
        /// IsPriceEdited is already false, UpdateProductPrice computes shouldUpdatePrice as
        /// !IsPriceEdited, which is true. Without the force, the same line gives !IsEditMode ||
        /// IsPriceEdited, which is false, and the variable-product branch would keep the old price.
        /// </summary>
        bool GetIsForceUpdate(ILineItemViewModel lineItemViewModel)
        {
            if (lineItemViewModel.IsEditMode && lineItemViewModel.PriceApprovalStatus != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Chooses V2 when the cloud trade agreement setting is enabled and V1 otherwise; a missing
        /// settings chain counts as disabled. priceAndTradeAgreementInfo reaches only V1 and
        /// tradeAgreementDependentVariableModel only V2, so each is ignored on the other path.
        /// </summary>
        public void UpdateProductPrice(ILineItemViewModel lineItemViewModel,
                                       bool isSelectingCompositeComponent = false,
                                       decimal? fixedPrice = null,
                                       decimal? discountAmount = null,
                                       bool discountOnRegularPrice = false,
                                       bool forceUpdate = false,
                                       decimal? totalQuantity = null,
                                       bool shouldNotUpdateIfPriceIsEdited = false,
                                       PriceAndTradeAgreementInfo priceAndTradeAgreementInfo = null,
                                       TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel = null)
        {
            var isNewTradeAgreementEnabled = _settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled ?? false;

            if (isNewTradeAgreementEnabled)
            {
                UpdateProductPriceV2(
                    lineItemViewModel: lineItemViewModel,
                    isSelectingCompositeComponent: isSelectingCompositeComponent,
                    fixedPrice: fixedPrice,
                    discountAmount: discountAmount,
                    discountOnRegularPrice: discountOnRegularPrice,
                    forceUpdate: forceUpdate,
                    totalQuantity: totalQuantity,
                    shouldNotUpdateIfPriceIsEdited: shouldNotUpdateIfPriceIsEdited,
                    tradeAgreementDependentVariableModel: tradeAgreementDependentVariableModel);
            }
            else
            {
                UpdateProductPriceV1(
                    lineItemViewModel: lineItemViewModel,
                    isSelectingCompositeComponent: isSelectingCompositeComponent,
                    fixedPrice: fixedPrice,
                    discountAmount: discountAmount,
                    discountOnRegularPrice: discountOnRegularPrice,
                    forceUpdate: forceUpdate,
                    totalQuantity: totalQuantity,
                    shouldNotUpdateIfPriceIsEdited: shouldNotUpdateIfPriceIsEdited,
                    priceAndTradeAgreementInfo: priceAndTradeAgreementInfo);
            }
        }

        /// <summary>
        /// Branches on product kind: a variable product with a selected variation is priced either
        /// as a composite component or from its dynamic price, a bundle from bundle prices, and a
        /// composite parent from its children. Any other product keeps its prices, and only the
        /// base unit price is recalculated at the end. Example: in edit mode, unedited, without
        /// force, shouldUpdatePrice is false and the dynamic-price branch is skipped.
        /// </summary>
        void UpdateProductPriceV1(ILineItemViewModel lineItemViewModel,
                                  bool isSelectingCompositeComponent = false,
                                  decimal? fixedPrice = null,
                                  decimal? discountAmount = null,
                                  bool discountOnRegularPrice = false,
                                  bool forceUpdate = false,
                                  decimal? totalQuantity = null,
                                  bool shouldNotUpdateIfPriceIsEdited = false,
                                  PriceAndTradeAgreementInfo priceAndTradeAgreementInfo = null)
        {
            // With forceUpdate or shouldNotUpdateIfPriceIsEdited, a manually edited price is
            // protected from recalculation. Otherwise recalculation happens outside edit mode, or
            // in edit mode only when the price was edited.
            bool shouldUpdatePrice = (forceUpdate || shouldNotUpdateIfPriceIsEdited) ?
                                     !lineItemViewModel.IsPriceEdited :
                                     (!lineItemViewModel.IsEditMode || lineItemViewModel.IsPriceEdited);

            // Composite child variations are priced from fixed or discount inputs, not from the
            // trade agreement path; that path runs only when shouldUpdatePrice allows it.
            if (lineItemViewModel.Product.IsVariable && lineItemViewModel.SelectedVariation != null)
            {
                // GetCompositeParentPrice passes true here for each package child, with fixedPrice
                // and discountAmount taken from that child.
                if (isSelectingCompositeComponent)
                {
                    bool changePriceToDiscount = false;

                    // A fixed component price overrides both the regular and the discounted price,
                    // so the discount percentage below works out to zero.
                    decimal productRegularPrice = fixedPrice ?? _productIntegrity.GetRegularPrice(lineItemViewModel.Product, lineItemViewModel.SelectedVariation.Id);
                    decimal productUnitPrice = fixedPrice ?? _productIntegrity.GetDiscountedCompositeChildrenPrice(lineItemViewModel.Product,
                                                                                                                   discountOnRegularPrice,
                                                                                                                   lineItemViewModel.ProductDiscountPercentage,
                                                                                                                   discountAmount,
                                                                                                                   lineItemViewModel,
                                                                                                                   false);
                    bool shouldCompositeDiscount = fixedPrice.HasValue;
                    // Tax adjustment applies to the catalog or fixed prices computed above; trade
                    // agreement values that may replace them below are stored as the lookup
                    // returns them.
                    productRegularPrice = _taxService.GetPriceAfterTax(productRegularPrice, lineItemViewModel.Product);
                    productUnitPrice = _taxService.GetPriceAfterTax(productUnitPrice, lineItemViewModel.Product);
                    lineItemViewModel.ProductRegularPrice = productRegularPrice;
                    lineItemViewModel.ProductUnitPrice = productUnitPrice;

                    if (!fixedPrice.HasValue)
                    {
                        // This lookup always uses the line's own Quantity; totalQuantity has no
                        // effect in this branch, whereas the V2 composite branch applies it.
                        PriceAndTradeAgreementInfo priceInfo = _productIntegrity.GetDynamicPrice(lineItemViewModel.Product,
                                                                                                 lineItemViewModel.SelectedVariation.Id,
                                                                                                 lineItemViewModel.Quantity,
                                                                                                 lineItemViewModel.TradeAgreementValidationModel,
                                                                                                 false);

                        // When the catalog has no regular price, the trade agreement base price
                        // before discount fills it in. changePriceToDiscount then blocks the
                        // unit-discount recompute below so the trade agreement effective price is
                        // kept.
                        if (lineItemViewModel.ProductRegularPrice == decimal.Zero)
                        {
                            // Both comparisons must hold; a null or zero overwritten base price
                            // leaves the zero regular price as it is.
                            if (priceInfo.OverwrittenBasePriceBeforeDiscount > 0 && priceInfo.OverwrittenBasePriceBeforeDiscount != null)
                            {
                                lineItemViewModel.ProductRegularPrice = priceInfo.OverwrittenBasePriceBeforeDiscount ?? 0;

                                if (lineItemViewModel.ProductUnitPrice == decimal.Zero && priceInfo.EffectiveValue > decimal.Zero)
                                {
                                    lineItemViewModel.ProductUnitPrice = priceInfo.EffectiveValue;
                                }

                                changePriceToDiscount = true;
                            }
                        }

                        // The trade agreement discounts are stored as the lookup returns them,
                        // without the DeepClone used in AnnotateLineItemPrice, and may be null.
                        // With a fixed price the line's existing Discounts are kept.
                        lineItemViewModel.Discounts = priceInfo.Discounts;
                    }

                    // Type is matched with Contains, so any discount type string containing "unit"
                    // counts. A discount with a null Type would throw here.
                    bool usesUnitDiscount = (!lineItemViewModel.Discounts.IsNullOrEmpty() && lineItemViewModel.Discounts.Any(i => i.Type.Contains("unit")));

                    // The unit price is recomputed with the last argument true only when the trade
                    // agreement returned unit-type discounts and the regular price did not come
                    // from the trade agreement base.
                    if (!fixedPrice.HasValue && !changePriceToDiscount && usesUnitDiscount)
                    {
                        lineItemViewModel.ProductUnitPrice = _productIntegrity.GetDiscountedCompositeChildrenPrice(lineItemViewModel.Product,
                                                                                                                   discountOnRegularPrice,
                                                                                                                   lineItemViewModel.ProductDiscountPercentage,
                                                                                                                   discountAmount,
                                                                                                                   lineItemViewModel,
                                                                                                                   true);
                    }

                    if (lineItemViewModel.ProductRegularPrice == decimal.Zero)
                    {
                        lineItemViewModel.CompositeDiscountPercentage = 0m;
                    }
                    else
                    {
                        // Example: regular 50, unit 40 gives ((50-40)/50)*100 = 20.00 percent. The
                        // zero check above avoids dividing by zero.
                        decimal productDiscountPercentage = ((lineItemViewModel.ProductRegularPrice - lineItemViewModel.ProductUnitPrice) / lineItemViewModel.ProductRegularPrice) * 100;
                        lineItemViewModel.CompositeDiscountPercentage = MathUtil.Round(productDiscountPercentage, 2);
                    }

                    // Updates the parent display prices only for catalog item view models; with a
                    // fixed price, that price is the basis of both parent prices.
                    AnnotateCompositeProductTaxInclusivePrice(lineItemViewModel, fixedPrice);
                }
                else if (shouldUpdatePrice)
                {
                    // A price info supplied by the caller is used as is, and totalQuantity then
                    // has no effect; otherwise the lookup prices the line at totalQuantity when
                    // given, or at the line's own Quantity.
                    PriceAndTradeAgreementInfo priceInfo = priceAndTradeAgreementInfo ??
                                                           _productIntegrity.GetDynamicPrice(lineItemViewModel.Product,
                                                                                             lineItemViewModel.SelectedVariation.Id,
                                                                                             totalQuantity ?? lineItemViewModel.Quantity,
                                                                                             lineItemViewModel.TradeAgreementValidationModel,
                                                                                             false);
                    // This is the integrity service's AnnotateLineItemPrice, not the public method
                    // of the same name in this class.
                    _productIntegrity.AnnotateLineItemPrice(lineItemViewModel, priceInfo);
                }
            }
            else if (lineItemViewModel.Product.IsBundle)
            {
                // Bundles are repriced regardless of shouldUpdatePrice and the edit flag, and
                // their Discounts are left as they were.
                lineItemViewModel.ProductRegularPrice = _productIntegrity.GetBaseBundlePrice(lineItemViewModel.Product);
                lineItemViewModel.ProductUnitPrice    = _productIntegrity.GetDiscountedBundlePrice(lineItemViewModel.Product);
            }
            else if (lineItemViewModel.Product.IsComposite && !isSelectingCompositeComponent)
            {
                lineItemViewModel.ProductRegularPrice = GetCompositeParentPrice(lineItemViewModel, true);
                // Each call reprices every child again, so the children are recalculated twice per
                // parent update, and twice more for catalog items.
                lineItemViewModel.ProductUnitPrice = GetCompositeParentPrice(lineItemViewModel, false);
                var discounts = new List<Discount>();
                // Discounts become at most one percentage discount derived from the two parent
                // prices; e.g. regular 50 and unit 45 give 10 percent, and equal prices give an
                // empty list.
                lineItemViewModel.Discounts = GetDiscountBasedOnPrice(discounts, lineItemViewModel.ProductRegularPrice, lineItemViewModel.ProductUnitPrice);

                if (lineItemViewModel is CatalogProductItemViewModel catalogProductItemViewModel)
                {
                    // Catalog product items also get tax-inclusive parent prices, each computed
                    // again through GetCompositeParentPrice, whose tax flag only matters on its
                    // catalog fallback.
                    catalogProductItemViewModel.ParentProductTaxInclusiveRegularPrice = GetCompositeParentPrice(lineItemViewModel, true, true);
                    catalogProductItemViewModel.ParentProductTaxInclusiveUnitPrice = GetCompositeParentPrice(lineItemViewModel, false, true);
                }

                // The history entry is of type Composite and is added after prices and discounts
                // are set.
                _productPriceHistoryService.AddProductPriceHistory(ProductPriceHistoryType.Composite, lineItemViewModel);
            }

            // ConversionRate defaults to 1 when there is no variation. A variation whose rate is
            // zero would throw DivideByZeroException.
            lineItemViewModel.ProductBaseUnitPrice = ShowBaseUnitPrice ?
                                                     lineItemViewModel.ProductUnitPrice / (lineItemViewModel.SelectedVariation?.ConversionRate ?? decimal.One) :
                                                     decimal.Zero;
        }

        /// <summary>
        /// Same shape as V1, with three differences: trade agreement prices come from
        /// _tradeAgreementV2Service through a TradeAgreementDependentVariableModel, totalQuantity
        /// also applies in the composite-component branch, and the custom-discount setting can send
        /// edited lines through a discount-preserving annotation. There is no parameter for a
        /// precomputed price info.
        /// </summary>
        void UpdateProductPriceV2(ILineItemViewModel lineItemViewModel,
                                  bool isSelectingCompositeComponent = false,
                                  decimal? fixedPrice = null,
                                  decimal? discountAmount = null,
                                  bool discountOnRegularPrice = false,
                                  bool forceUpdate = false,
                                  decimal? totalQuantity = null,
                                  bool shouldNotUpdateIfPriceIsEdited = false,
                                  TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel = null)
        {
            // Same update rule as in V1. With the custom-discount setting, edited prices are still
            // recalculated in the branch below, but through the custom-discount annotation.
            bool shouldUpdatePrice = (forceUpdate || shouldNotUpdateIfPriceIsEdited)
                ? !lineItemViewModel.IsPriceEdited
                : (!lineItemViewModel.IsEditMode || lineItemViewModel.IsPriceEdited);

            // With this setting on, the non-composite variable branch runs even when
            // shouldUpdatePrice is false, such as for an edited line updated with forceUpdate.
            bool shouldRetainCustomDiscountPrice = _settings.CloudSettings?.SettingsDocument?.CustomDiscount?.IsPriceEditedUpdatableBasedOnCustomDiscount ?? false;
            bool shouldApplyDiscountToEditedPrice = shouldRetainCustomDiscountPrice && lineItemViewModel.IsPriceEdited;

            if (lineItemViewModel.Product.IsVariable && lineItemViewModel.SelectedVariation != null)
            {
                if (isSelectingCompositeComponent)
                {
                    bool changePriceToDiscount = false;

                    decimal productRegularPrice = fixedPrice ?? _productIntegrity.GetRegularPrice(lineItemViewModel.Product, lineItemViewModel.SelectedVariation.Id);
                    decimal productUnitPrice = fixedPrice ?? _productIntegrity.GetDiscountedCompositeChildrenPrice(lineItemViewModel.Product,
                                                                                                                   discountOnRegularPrice,
                                                                                                                   lineItemViewModel.ProductDiscountPercentage,
                                                                                                                   discountAmount,
                                                                                                                   lineItemViewModel,
                                                                                                                   false);
                    bool shouldCompositeDiscount = fixedPrice.HasValue;
                    productRegularPrice = _taxService.GetPriceAfterTax(productRegularPrice, lineItemViewModel.Product);
                    productUnitPrice = _taxService.GetPriceAfterTax(productUnitPrice, lineItemViewModel.Product);
                    lineItemViewModel.ProductRegularPrice = productRegularPrice;
                    lineItemViewModel.ProductUnitPrice = productUnitPrice;

                    if (!fixedPrice.HasValue)
                    {
                        var tradeAgreementVariableModel = tradeAgreementDependentVariableModel ?? _productIntegrity.ToTradeAgreementDependentVariableModel(lineItemViewModel);
                        // totalQuantity, when given, overrides the quantity on the model. The
                        // model may be one the caller supplied, so that caller's object is changed
                        // too.
                        tradeAgreementVariableModel.Quantity = totalQuantity ?? tradeAgreementVariableModel.Quantity;

                        // This lookup passes false as its second argument, while the non-composite
                        // branch below calls the same method with one argument.
                        PriceAndTradeAgreementInfo priceInfo = _tradeAgreementV2Service.GetTradeAgreementPriceInfo(tradeAgreementVariableModel, false);

                        if (lineItemViewModel.ProductRegularPrice == decimal.Zero)
                        {
                            if (priceInfo.OverwrittenBasePriceBeforeDiscount > 0 && priceInfo.OverwrittenBasePriceBeforeDiscount != null)
                            {
                                lineItemViewModel.ProductRegularPrice = priceInfo.OverwrittenBasePriceBeforeDiscount ?? 0;

                                if (lineItemViewModel.ProductUnitPrice == decimal.Zero && priceInfo.EffectiveValue > decimal.Zero)
                                {
                                    lineItemViewModel.ProductUnitPrice = priceInfo.EffectiveValue;
                                }

                                changePriceToDiscount = true;
                            }
                        }

                        lineItemViewModel.Discounts = priceInfo.Discounts;
                    }

                    bool usesUnitDiscount = (!lineItemViewModel.Discounts.IsNullOrEmpty() && lineItemViewModel.Discounts.Any(i => i.Type.Contains("unit")));

                    if (!fixedPrice.HasValue && !changePriceToDiscount && usesUnitDiscount)
                    {
                        lineItemViewModel.ProductUnitPrice = _productIntegrity.GetDiscountedCompositeChildrenPrice(lineItemViewModel.Product,
                                                                                                                   discountOnRegularPrice,
                                                                                                                   lineItemViewModel.ProductDiscountPercentage,
                                                                                                                   discountAmount,
                                                                                                                   lineItemViewModel,
                                                                                                                   true);
                    }

                    if (lineItemViewModel.ProductRegularPrice == decimal.Zero)
                    {
                        lineItemViewModel.CompositeDiscountPercentage = 0m;
                    }
                    else
                    {
                        decimal productDiscountPercentage = ((lineItemViewModel.ProductRegularPrice - lineItemViewModel.ProductUnitPrice) / lineItemViewModel.ProductRegularPrice) * 100;
                        lineItemViewModel.CompositeDiscountPercentage = MathUtil.Round(productDiscountPercentage, 2);
                    }

                    AnnotateCompositeProductTaxInclusivePrice(lineItemViewModel, fixedPrice);
                }
                else if (shouldUpdatePrice || shouldRetainCustomDiscountPrice)
                {
                    var tradeAgreementVariableModel = tradeAgreementDependentVariableModel ?? _productIntegrity.ToTradeAgreementDependentVariableModel(lineItemViewModel);
                    tradeAgreementVariableModel.Quantity = totalQuantity ?? tradeAgreementVariableModel.Quantity;
                    var priceInfo = _tradeAgreementV2Service.GetTradeAgreementPriceInfo(tradeAgreementVariableModel);

                    // shouldApplyDiscountToEditedPrice already implies IsPriceEdited. Edited
                    // prices keep their value and get discounts recomputed on it, while unedited
                    // ones take the trade agreement price.
                    if (lineItemViewModel.IsPriceEdited && shouldApplyDiscountToEditedPrice)
                    {
                        _productIntegrity.AnnotateLineItemPriceBasedOnCustomDiscount(
                            lineItemViewModel: lineItemViewModel,
                            priceAndTradeAgreementInfo: priceInfo);
                    }
                    else
                    {
                        // Example: setting off, line edited, not in edit mode and no force:
                        // shouldUpdatePrice is true, so this call replaces the edited price with
                        // the trade agreement price; V1 behaves the same way in its dynamic-price
                        // branch.
                        _productIntegrity.AnnotateLineItemPrice(lineItemViewModel, priceInfo);
                    }
                }
            }
            else if (lineItemViewModel.Product.IsBundle)
            {
                // Bundles are handled exactly as in V1, ignoring the edit flags and keeping their
                // Discounts.
                lineItemViewModel.ProductRegularPrice = _productIntegrity.GetBaseBundlePrice(lineItemViewModel.Product);
                lineItemViewModel.ProductUnitPrice    = _productIntegrity.GetDiscountedBundlePrice(lineItemViewModel.Product);
            }
            else if (lineItemViewModel.Product.IsComposite && !isSelectingCompositeComponent)
            {
                lineItemViewModel.ProductRegularPrice = GetCompositeParentPrice(lineItemViewModel, true);
                lineItemViewModel.ProductUnitPrice = GetCompositeParentPrice(lineItemViewModel, false);
                var discounts = new List<Discount>();
                lineItemViewModel.Discounts = GetDiscountBasedOnPrice(discounts, lineItemViewModel.ProductRegularPrice, lineItemViewModel.ProductUnitPrice);

                if (lineItemViewModel is CatalogProductItemViewModel catalogProductItemViewModel)
                {
                    // V2 asks for tax-inclusive composite parent prices here, as V1 does.
                    catalogProductItemViewModel.ParentProductTaxInclusiveRegularPrice = GetCompositeParentPrice(lineItemViewModel, isProductRegularPrice: true, isTaxInclusive: true);
                    catalogProductItemViewModel.ParentProductTaxInclusiveUnitPrice = GetCompositeParentPrice(lineItemViewModel, isProductRegularPrice: false, isTaxInclusive: true);
                }

                _productPriceHistoryService.AddProductPriceHistory(ProductPriceHistoryType.Composite, lineItemViewModel);
            }

            // Same base unit rule as V1, applied after every branch, including the
            // composite-component one.
            lineItemViewModel.ProductBaseUnitPrice = ShowBaseUnitPrice
                ? (lineItemViewModel.ProductUnitPrice / (lineItemViewModel.SelectedVariation?.ConversionRate ?? decimal.One))
                : decimal.Zero;
        }

        /// <summary>
        /// The cart path sums child prices and ignores isTaxInclusive; only the catalog fallback
        /// passes it on, using the base cheapest composite price for the regular price and the
        /// discounted one for the unit price. Example: two children with unit prices of 5 and
        /// suggested quantities 2 and 1 give a unit parent price of 15.
        /// </summary>
        decimal GetCompositeParentPrice(ILineItemViewModel lineItemViewModel, bool isProductRegularPrice = false, bool isTaxInclusive = false)
        {
            decimal parentPrice = default;

            // For a cart item that has package children, each child is repriced first. The parent
            // price is then the sum of child price times suggested quantity. Other view models use
            // the cheapest composite price from the catalog.
            if (lineItemViewModel is CartItemViewModel cartItemViewModel)
            {
                // A null or empty package list falls through to the catalog lookup below, as do
                // all view models that are not cart items.
                ObservableCollection<CartItemViewModel> cartItems = cartItemViewModel.PackageItems;

                if (!cartItems.IsNullOrEmpty())
                {
                    foreach (CartItemViewModel item in cartItems)
                    {
                        // A zero or negative fixed price is passed as null, so the child is priced
                        // from its catalog and trade agreement data instead.
                        decimal? compositeComponentFixedPrice = item.CompositeComponentFixedPrice > decimal.Zero
                            ? item.CompositeComponentFixedPrice
                            : null;

                        // shouldCompositeDiscount becomes UpdateProductPrice's
                        // discountOnRegularPrice argument; the discount amount itself is passed
                        // even when it is zero or null.
                        bool useFixedCompositeDiscount = item.ProductDiscountPercentage > decimal.Zero;
                        bool useManualCompositeDiscount = item.CompositeComponentDiscountAmount != null
                            && item.CompositeComponentDiscountAmount.Value > decimal.Zero;
                        // A bitwise | on bools gives the same result as ||, with both sides
                        // evaluated.
                        bool shouldCompositeDiscount = useFixedCompositeDiscount | useManualCompositeDiscount;

                        // Reprices the child in place with isSelectingCompositeComponent true, so
                        // computing a parent price also changes each child's stored prices,
                        // composite discount percentage and, without a fixed price, its discounts.
                        UpdateProductPrice(item,
                                           true,
                                           compositeComponentFixedPrice,
                                           item.CompositeComponentDiscountAmount,
                                           shouldCompositeDiscount);

                        // The child's price is read after its repricing, so the sum uses the
                        // values just computed.
                        decimal itemPrice = isProductRegularPrice ? item.ProductRegularPrice : item.ProductUnitPrice;

                        var cartLineItem = item.CartLineItem;
                        // Composite children use their composite suggested quantity, and other
                        // children the bundle one.
                        decimal suggestedQuantity = cartLineItem.IsCompositeChild
                            ? cartLineItem.CompositeComponentSuggestedQuantity
                            : cartLineItem.BundleComponentSuggestedQuantity;
                        // When no suggested quantity is set, the child's own quantity is used
                        // instead. Example: price 5, suggested 0, quantity 3 adds 15.
                        suggestedQuantity = (item.Quantity > decimal.Zero && suggestedQuantity <= decimal.Zero)
                            ? item.Quantity
                            : suggestedQuantity;

                        // This method and UpdateProductPrice call each other, but children are
                        // passed with isSelectingCompositeComponent=true, which keeps them off the
                        // composite parent branch.
                        parentPrice += itemPrice * suggestedQuantity;
                    }

                    // Returned only when the list had children; the catalog lookup below is then
                    // skipped.
                    return parentPrice;
                }
            }

            // The catalog lookup takes only the product and the tax flag, so quantities and
            // selected options play no part in this fallback.
            parentPrice = isProductRegularPrice
                ? _productIntegrity.GetBaseCheapestCompositePrice(lineItemViewModel.Product, isTaxInclusive)
                : _productIntegrity.GetDiscountedCheapestCompositePrice(lineItemViewModel.Product, isTaxInclusive);

            return parentPrice;
        }

        /// <summary>
        /// Only catalog item view models are updated. Example: with product prices inclusive of tax
        /// and a fixed price of 30, both parent prices become 30; otherwise the tax service's
        /// inclusive price for the line's tax class is used. Both parent prices come from the same
        /// expression of the fixed price.
        /// </summary>
        void AnnotateCompositeProductTaxInclusivePrice(ILineItemViewModel lineItemViewModel, decimal? fixedPrice = default(decimal?))
        {
            if (lineItemViewModel is CatalogItemViewModel viewModel)
            {
                decimal? regularPrice;
                decimal? unitPrice;

                bool areProductPricesInclusiveOfTax = _settings.SiteMeta.Store.Meta.AreProductPricesInclusiveOfTax;

                // A null fixedPrice makes regularPrice null, and the item's own tax-inclusive
                // prices are used. With no fixed price, the parent display mirrors the component
                // itself.
                regularPrice = areProductPricesInclusiveOfTax ? fixedPrice : _taxService.GetTaxInclusivePrice(fixedPrice, lineItemViewModel.TaxClass);
                viewModel.ParentProductTaxInclusiveRegularPrice = regularPrice ?? viewModel.ProductTaxInclusiveRegularPrice;

                unitPrice = areProductPricesInclusiveOfTax ? fixedPrice : _taxService.GetTaxInclusivePrice(fixedPrice, lineItemViewModel.TaxClass);
                viewModel.ParentProductTaxInclusiveUnitPrice = unitPrice ?? viewModel.ProductTaxInclusiveUnitPrice;
            }
        }

        /// <summary>
        /// Returns a new list holding at most one percentage discount; the input list is never
        /// changed or returned. The percentage is not rounded, so 90 to 60 gives 33.333... to
        /// decimal precision, unlike the two-place CompositeDiscountPercentage.
        /// </summary>
        public List<Discount> GetDiscountBasedOnPrice(IList<Discount> discounts, decimal productRegularPrice, decimal productUnitPrice)
        {
            var list = new List<Discount>();

            // A non-empty input list returns a new empty list, not the input. Callers here always
            // pass an empty list, so only the price comparison decides the result.
            if (!discounts.IsNullOrEmpty())
            {
                return new List<Discount>();
            }

            // Negative prices produce no discount. An equal or higher unit price also produces
            // none.
            if (productUnitPrice < decimal.Zero || productRegularPrice < decimal.Zero)
            {
                return list;
            }

            if (productUnitPrice < productRegularPrice)
            {
                // productRegularPrice is greater than productUnitPrice, which is at least zero, so
                // the divisor is positive. Example: 80 to 60 gives 25 percent.
                decimal productDiscountPercentage = ((productRegularPrice - productUnitPrice) / productRegularPrice) * 100;

                var discount = new Discount
                               {
                                   Type  = "percentage",
                                   Value = productDiscountPercentage
                               };

                list.Add(discount);
            }

            return list;
        }

        /// <summary>
        /// Prices one line from totals across its group for a group tag and trade agreement price,
        /// then overwrites regular, unit and base unit prices and discounts and adds a Variable
        /// history entry. Edit flags and edit mode are not consulted, so an edited price is
        /// replaced as well.
        /// </summary>
        public void UpdateGroupedProductPrice(ILineItemViewModel lineItemViewModel,
                                              int groupTagId,
                                              decimal totalQuantity,
                                              decimal totalVolume,
                                              decimal totalWeight,
                                              decimal sumOfTotalPricesBeforeDiscount,
                                              decimal totalPricesBeforeDiscount,
                                              WpTradeAgreementPrice tradeAgreementPrice)
        {
            // SelectedVariation must not be null here; it is dereferenced without a check.
            PriceAndTradeAgreementInfo priceInfo = _productIntegrity.GetGroupedDynamicPrice(lineItemViewModel.Product,
                                                                                             lineItemViewModel.SelectedVariation.Id,
                                                                                             groupTagId,
                                                                                             tradeAgreementPrice,
                                                                                             totalQuantity,
                                                                                             totalVolume,
                                                                                             totalWeight,
                                                                                             sumOfTotalPricesBeforeDiscount,
                                                                                             totalPricesBeforeDiscount,
                                                                                             lineItemViewModel.TradeAgreementValidationModel);

            // The overwritten base price, when present, counts as the regular price, so the
            // displayed discount is measured from it.
            lineItemViewModel.ProductRegularPrice     = priceInfo.OverwrittenBasePriceBeforeDiscount ?? priceInfo.Value;
            lineItemViewModel.ProductUnitPrice        = priceInfo.EffectiveValue;

            lineItemViewModel.ProductBaseUnitPrice   = ShowBaseUnitPrice ?
                                                       lineItemViewModel.ProductUnitPrice / (lineItemViewModel.SelectedVariation?.ConversionRate ?? decimal.One) :
                                                       decimal.Zero;

            // The discounts are cloned for the same reason as in AnnotateLineItemPrice. A null
            // list becomes empty, so the line never holds null discounts here.
            lineItemViewModel.Discounts            = priceInfo.Discounts?.DeepClone() ?? new List<Discount>();
            _productPriceHistoryService.AddProductPriceHistory(ProductPriceHistoryType.Variable, lineItemViewModel);
        }

        /// <summary>
        /// Prices one line at totalQuantity and always overwrites, like the grouped method. Unlike
        /// that method and AnnotateLineItemPrice, the regular price here is Value even when the
        /// price info carries an overwritten base price.
        /// </summary>
        public void UpdateSingleProductPrice(ILineItemViewModel lineItemViewModel, decimal totalQuantity)
        {
            var priceInfo = _productIntegrity.GetDynamicPrice(lineItemViewModel.Product,
                                                              lineItemViewModel.SelectedVariation.Id,
                                                              totalQuantity,
                                                              lineItemViewModel.TradeAgreementValidationModel, false);

            lineItemViewModel.ProductRegularPrice     = priceInfo.Value;
            lineItemViewModel.ProductUnitPrice        = priceInfo.EffectiveValue;

            lineItemViewModel.ProductBaseUnitPrice   = ShowBaseUnitPrice ?
                                                       lineItemViewModel.ProductUnitPrice / (lineItemViewModel.SelectedVariation?.ConversionRate ?? decimal.One) :
                                                       decimal.Zero;

            lineItemViewModel.Discounts            = priceInfo.Discounts?.DeepClone() ?? new List<Discount>();
            _productPriceHistoryService.AddProductPriceHistory(ProductPriceHistoryType.Variable, lineItemViewModel);
        }

        /// <summary>
        /// Example: individually priced, two selected components with regular prices 10 and 5 and
        /// quantities 2 and 1 give a regular price of 25. Options whose SelectedComponentProducts
        /// is null are skipped, but ParentCompositeComponentOptions itself must not be null.
        /// </summary>
        public void UpdateProductPrice(ILineItemViewModel lineItemViewModel, CompositeComponentsParameter parameter)
        {
            decimal productRegularPrice = default;
            decimal productUnitPrice = default;

            // Individually priced composites sum the selected component prices times quantity;
            // others use the product's regular and sale prices, with null treated as zero.
            if (lineItemViewModel.Product.IsPricedIndividually)
            {
                foreach (var item in parameter.ParentCompositeComponentOptions)
                {
                    if (item.SelectedComponentProducts == null)
                    {
                        continue;
                    }

                    foreach (var selectedProduct in item.SelectedComponentProducts)
                    {
                        productRegularPrice += selectedProduct.ProductRegularPrice * selectedProduct.Quantity;
                        productUnitPrice += selectedProduct.ProductUnitPrice * selectedProduct.Quantity;
                    }
                }
            }
            else
            {
                productRegularPrice = lineItemViewModel.Product.RegularPrice ?? decimal.Zero;
                productUnitPrice = lineItemViewModel.Product.SalePrice ?? decimal.Zero;
            }

            lineItemViewModel.ProductRegularPrice = productRegularPrice;
            lineItemViewModel.ProductUnitPrice = productUnitPrice;

            lineItemViewModel.ProductBaseUnitPrice = ShowBaseUnitPrice ?
                                                     lineItemViewModel.ProductUnitPrice / (lineItemViewModel.SelectedVariation?.ConversionRate ?? decimal.One) :
                                                     decimal.Zero;

            var discounts = new List<Discount>();
            // As with composite parents in UpdateProductPrice, the discount is derived from the
            // two totals and is at most one percentage entry.
            lineItemViewModel.Discounts = GetDiscountBasedOnPrice(discounts, lineItemViewModel.ProductRegularPrice, lineItemViewModel.ProductUnitPrice);
            // The overload taking the parameter runs next and acts only on item details view
            // models.
            AnnotateCompositeProductTaxInclusivePrice(lineItemViewModel, parameter);
        }

        /// <summary>
        /// For products not priced individually, the stored parent prices are RegularPrice and
        /// SalePrice as they are, with null as zero, the same values the caller stores as
        /// ProductRegularPrice and ProductUnitPrice.
        /// </summary>
        void AnnotateCompositeProductTaxInclusivePrice(ILineItemViewModel lineItemViewModel, CompositeComponentsParameter parameter)
        {
            if (!(lineItemViewModel is ItemDetailsViewModel itemDetailsViewModel))
            {
                return;
            }

            decimal productTaxInclusiveRegularPrice = default;
            decimal productTaxInclusiveUnitPrice = default;

            // This mirrors UpdateProductPrice, but uses tax-inclusive component prices. It applies
            // only to item details screens.
            if (lineItemViewModel.Product.IsPricedIndividually)
            {
                foreach (var item in parameter.ParentCompositeComponentOptions)
                {
                    if (item.SelectedComponentProducts == null)
                    {
                        continue;
                    }

                    foreach (var selectedProduct in item.SelectedComponentProducts)
                    {
                        productTaxInclusiveRegularPrice += selectedProduct.ProductTaxInclusiveRegularPrice * selectedProduct.Quantity;
                        productTaxInclusiveUnitPrice += selectedProduct.ProductTaxInclusiveUnitPrice * selectedProduct.Quantity;
                    }
                }
            }
            else
            {
                productTaxInclusiveRegularPrice = lineItemViewModel.Product.RegularPrice ?? default;
                productTaxInclusiveUnitPrice = lineItemViewModel.Product.SalePrice ?? default;
            }

            itemDetailsViewModel.ParentProductTaxInclusiveRegularPrice = productTaxInclusiveRegularPrice;
            itemDetailsViewModel.ParentProductTaxInclusiveUnitPrice = productTaxInclusiveUnitPrice;
        }

        /// <summary>
        /// Decides the status from settings and prices and assigns nothing on the line itself.
        /// Examples with minimum 10 and price 8: below-minimum entry disabled gives
        /// InvalidMinimumPrice; enabled without approval gives AllowInputPriceBelowMinimum; enabled
        /// with approval, document type exactly "Sales Order" and an edited price gives
        /// PendingApproval; the same with any other document type or an unedited price gives
        /// AllowInputPriceBelowMinimum.
        /// </summary>
        public LineItemStatus GetStatusForLineItem(WpVariation variation,
                                                   decimal editedPrice,
                                                   string documentType,
                                                   bool isPriceEdited,
                                                   ILineItemViewModel lineItemViewModel = null)
        {
            LineItemStatus status = LineItemStatus.Default;

            // Ordering is read before the variation check, so CloudSettings.Ordering is needed on
            // every call, including ones that return at once for lack of a variation.
            WpCloudOrdering ordering = _settings.CloudSettings.Ordering;

            bool isLineItemsBelowMinimumPriceEnabled = ordering.EnableSetLineItemPriceBelowMinimum;
            // Approval is only ever required for "Sales Order" documents and only for prices the
            // user actually edited. The non-short-circuit & still evaluates isPriceEdited, which
            // has no side effects here.
            bool shouldRequirePriceApproval = (ordering.EnableSetLineItemPriceBelowMinimumRequiresApproval &&
                                              (documentType == "Sales Order")) & isPriceEdited;

            // Without a variation there is no minimum to compare against, so the price is always
            // accepted.
            if (variation == null)
            {
                return status;
            }

            decimal? minimumTAPrice = null;
            TradeAgreementDependentVariableModel tradeAgreementVariableModel = null;
            if (lineItemViewModel != null)
            {
                tradeAgreementVariableModel = _tradeAgreementV2Service.ToTradeAgreementDependentVariableModel(lineItemViewModel);
                minimumTAPrice = _tradeAgreementV2Service.GetTradeAgreementMinimumPrice(tradeAgreementVariableModel);
            }

            // A trade agreement minimum, when one exists, replaces the variation's own minimum.
            // Trade agreement data is only consulted when a line item is passed in.
            decimal minimumPrice = minimumTAPrice ?? variation.MinimumPrice;
            minimumTAPrice = minimumPrice;

            // A price equal to the minimum is accepted. Example: minimum 10.00 and edited 10.00
            // gives Default.
            if (editedPrice >= minimumTAPrice)
            {
                return status;
            }

            // Below the minimum, the result depends on settings: disallowed gives
            // InvalidMinimumPrice, allowed without approval gives AllowInputPriceBelowMinimum,
            // allowed with approval gives PendingApproval.
            if (!isLineItemsBelowMinimumPriceEnabled)
            {
                status = LineItemStatus.InvalidMinimumPrice;
                return status;
            }

            if (!shouldRequirePriceApproval)
            {
                status = LineItemStatus.AllowInputPriceBelowMinimum;
                return status;
            }

            status = LineItemStatus.PendingApproval;
            return status;
        }

        /// <summary>
        /// Opens the price screen for viewing without asking it for a result, and this method
        /// changes nothing on the line. The flags can only narrow what permissions allow: edit,
        /// history and minimum validation are each combined with the matching flag by a logical
        /// and. Exceptions are caught and printed.
        /// </summary>
        public async Task ViewPriceHistoryAsync(ILineItemViewModel lineItemViewModel,
                                                bool isReadOnly = false,
                                                bool isEditPriceEnable = true,
                                                bool isPriceHistoryVisible = true,
                                                bool isMinimumPriceEnable = true,
                                                string cartName = null)
        {
            try
            {
                WpUser currentUser         = _session.CurrentUser;
                WpUser customer            = _session.SelectedCustomer;
                bool canReadPriceHistories = currentUser.Can("read_price_histories");
                // Read-only views show the current regular price instead of a recomputed original
                // price.
                decimal originalPrice      = isReadOnly ? lineItemViewModel.ProductRegularPrice : GetOriginalPrice(lineItemViewModel);
                decimal discount           = lineItemViewModel.ProductRegularPrice - lineItemViewModel.ProductUnitPrice;
                bool usesUnitDiscount      = (discount != decimal.Zero);
                string discountType        = usesUnitDiscount ? "unit" : "percentage";
                WpVariation variation      = lineItemViewModel.SelectedVariation;
                WpProduct product          = lineItemViewModel.Product;

                // The trade agreement model is built from the whole line here, while the
                // LineItemViewModel overload builds it from product, variation and quantity only.
                var tradeAgreementVariableModel   = _tradeAgreementV2Service.ToTradeAgreementDependentVariableModel(lineItemViewModel);

                decimal? minimumTAPrice = _tradeAgreementV2Service.GetTradeAgreementMinimumPrice(tradeAgreementVariableModel);

                PriceParameter priceParameter = new PriceParameter(variation, product)
                {
                    CurrencySymbol      = lineItemViewModel.CurrencySymbol,
                    CanEditPrice        = currentUser.Can("edit_prices") && isEditPriceEnable,
                    OriginalPrice       = originalPrice,
                    MinimumPrice        = minimumTAPrice ?? variation?.MinimumPrice ?? decimal.Zero,
                    UnitPrice = lineItemViewModel.ProductRegularPrice,
                    Discounts           = usesUnitDiscount ? (lineItemViewModel.Discounts ?? new List<Discount>
                                                            {
                                                                new Discount
                                                                {
                                                                    Type  = discountType,
                                                                    Value = discount
                                                                }
                                                            }) : null,
                    ShouldShowPriceHistory = (canReadPriceHistories && customer != null) && isPriceHistoryVisible,
                    DebtorCode          = customer?.DebtorCode,
                    ProductName         = product.ProductDisplayName,
                    SelectedVariation   = variation,
                    TaxRate             = lineItemViewModel.TaxRate,
                    IsMinimumPriceValidatorEnable = !(lineItemViewModel is CatalogSalesReturnItemViewModel) &&
                                                    !(lineItemViewModel is SalesReturnCartItemViewModel) &&
                                                    !(lineItemViewModel is ItemDetailsViewModel description &&
                                                    (description.InitialParameter.CartLineItem is SalesReturnCartLineItem ||
                                                     description.InitialParameter.SalesReturnMode == Mode.SalesReturnNoneWithPrice ||
                                                     description.InitialParameter.CartName.Contains("SalesReturn", StringComparison.OrdinalIgnoreCase))) &&
                                                     isMinimumPriceEnable,
                    IsReadOnly          = isReadOnly,
                    Quantity            = lineItemViewModel.Quantity,
                    CartName            = cartName
                };

                await _navigation.Navigate<PriceViewModel, PriceParameter>(priceParameter);
            }
            catch (Exception exception)
            {
                PrintingService.PrintDebugInfo(exception);
            }
        }

        /// <summary>
        /// Differs from the interface overload: canForceViewPrice widens the history permission,
        /// discounts are converted with ToDiscount instead of synthesized, the minimum validator
        /// depends only on isMinimumPriceEnable with no sales-return check, and GetOriginalPrice
        /// resolves to the LineItemViewModel overload, which returns the effective price.
        /// </summary>
        public async Task ViewPriceHistoryAsync(LineItemViewModel lineItemViewModel,
                                                bool isReadOnly = false,
                                                bool isEditPriceEnable = true,
                                                bool isPriceHistoryVisible = true,
                                                bool isMinimumPriceEnable = true,
                                                bool canForceViewPrice = false,
                                                string cartName = null)
        {
            try
            {
                WpUser currentUser         = _session.CurrentUser;
                WpUser customer            = _session.SelectedCustomer;
                // canForceViewPrice lets callers show history without the permission, but a
                // selected customer is still required.
                bool canReadPriceHistories = currentUser.Can("read_price_histories") || canForceViewPrice;
                decimal originalPrice      = isReadOnly ? lineItemViewModel.ProductRegularPrice : GetOriginalPrice(lineItemViewModel);
                decimal discount           = lineItemViewModel.ProductRegularPrice - lineItemViewModel.ProductUnitPrice;
                bool usesUnitDiscount      = (discount != decimal.Zero);
                string discountType        = usesUnitDiscount ? "unit" : "percentage";
                WpVariation variation      = lineItemViewModel.SelectedVariation;
                WpProduct product          = lineItemViewModel.Product;

                // If the line's prices differ but Discounts is empty, an empty list is sent rather
                // than a synthesized unit discount; equal prices send null whatever Discounts
                // holds.
                var discounts = new List<Discount>();
                // Discounts must not be null here; each is converted with ToDiscount before being
                // passed on.
                foreach (var i in lineItemViewModel.Discounts)
                {
                    discounts.Add(i.ToDiscount());
                }

                // Only product, variation and quantity go into the minimum price lookup; other
                // trade agreement inputs of the line are not used.
                var tradeAgreementVariableModel   = new TradeAgreementDependentVariableModel
                {
                    Product  = product,
                    Variation = variation,
                    Quantity = lineItemViewModel.Quantity
                };

                decimal? minimumTAPrice = _tradeAgreementV2Service.GetTradeAgreementMinimumPrice(tradeAgreementVariableModel);

                PriceParameter priceParameter = new PriceParameter(variation, product)
                {
                    CurrencySymbol      = lineItemViewModel.CurrencySymbol,
                    CanEditPrice        = currentUser.Can("edit_prices") && isEditPriceEnable,
                    OriginalPrice       = originalPrice,
                    MinimumPrice        = minimumTAPrice ?? variation?.MinimumPrice ?? decimal.Zero,
                    UnitPrice = lineItemViewModel.ProductRegularPrice,
                    Discounts           = usesUnitDiscount ? discounts : null,
                    ShouldShowPriceHistory = (canReadPriceHistories && customer != null) && isPriceHistoryVisible,
                    DebtorCode          = customer?.DebtorCode,
                    ProductName         = product.ProductDisplayName,
                    SelectedVariation   = variation,
                    TaxRate             = lineItemViewModel.TaxRate,
                    IsMinimumPriceValidatorEnable = isMinimumPriceEnable,
                    IsReadOnly          = isReadOnly,
                    Quantity            = lineItemViewModel.Quantity,
                    CartName            = cartName
                };

                await _navigation.Navigate<PriceViewModel, PriceParameter>(priceParameter);
            }
            catch (Exception exception)
            {
                PrintingService.PrintDebugInfo(exception);
            }
        }

        /// <summary>
        /// Example: overwritten base 120, Value 100 and EffectiveValue 90 give regular 120 and unit
        /// 90; if Discounts is null the fallback then yields one discount of 25 percent. A null
        /// price info leaves the line untouched and adds no history entry.
        /// </summary>
        public void AnnotateLineItemPrice(ILineItemViewModel lineItemViewModel, PriceAndTradeAgreementInfo priceAndTradeAgreementInfo)
        {
            if (priceAndTradeAgreementInfo == null)
            {
                return;
            }

            lineItemViewModel.ProductRegularPrice = priceAndTradeAgreementInfo.OverwrittenBasePriceBeforeDiscount
                                                    ?? priceAndTradeAgreementInfo.Value;

            lineItemViewModel.ProductUnitPrice    = priceAndTradeAgreementInfo.EffectiveValue;

            // DeepClone keeps later edits to the line's discounts from changing the shared price
            // info. The fallback is reached only when Discounts is null, and then derives a
            // percentage discount.
            lineItemViewModel.Discounts           = priceAndTradeAgreementInfo.Discounts?.DeepClone()
                                                    ?? GetDiscountBasedOnPrice(priceAndTradeAgreementInfo.Discounts,
                                                                               lineItemViewModel.ProductRegularPrice,
                                                                               lineItemViewModel.ProductUnitPrice);
            _productPriceHistoryService.AddProductPriceHistory(ProductPriceHistoryType.Variable, lineItemViewModel);
        }

        public PriceApprovalStatusModel GetPriceApprovalStatus(IList<WpLineItem> lineItems)
        {
            // Returned only for an empty or null list; otherwise the model comes from the shared
            // slug/name lookup.
            PriceApprovalStatusModel defaultPriceApprovalStatus = new PriceApprovalStatusModel
            {
                Name = "Not Required",
                Slug = "not-required"
            };

            if (lineItems.IsNullOrEmpty())
            {
                return defaultPriceApprovalStatus;
            }

            // Order-level status is derived by a small state machine over the lines: 1 = nothing
            // needs approval yet, 2 = a line with a status was seen, 3/4/5 =
            // pending/approved/rejected seen, 6 = approved then more lines, 7 = rejected then more
            // lines. The order of the checks inside the loop matters, because a single line can
            // move the mode through several states in one pass.
            int priceApprovalStausMode = 1;
            // orderLinesCount and iterationCount together detect the last line, since the loop
            // walks the list once in order.
            int orderLinesCount = lineItems.Count();
            int orderLinesWithPriceApprovalCount = 0;
            int iterationCount = 0;
            int orderLinesApprovedCount = 0;

            // Traces: pending then pending stays in mode 3 and gives PendingApproval; pending then
            // approved reaches mode 6 on the second line and gives PartiallyApproved at the end; a
            // single pending line gives PendingApproval.
            foreach (WpLineItem lineItem in lineItems)
            {
                iterationCount++;
                // A null status is not counted in orderLinesWithPriceApprovalCount, so lines
                // without a status are left out of the all-approved test in mode 6.
                PriceApprovalStatusModel priceApprovalStatus = lineItem.PriceApprovalStatus;

                if (priceApprovalStatus != null)
                {
                    orderLinesWithPriceApprovalCount++;
                }

                // The approved count includes the current line before the mode checks, so the mode
                // 6 comparison below already accounts for it.
                if (IsPriceApprovalStatusSlugMatched(lineItem, "approved"))
                {
                    orderLinesApprovedCount++;
                }

                // The first line carrying any approval status moves the machine out of "not
                // required"; later lines without a status never move it back.
                if (priceApprovalStausMode == 1 && priceApprovalStatus != null)
                {
                    priceApprovalStausMode = 2;
                }

                // These three checks run in sequence, so the last matching slug wins; a line's own
                // slug decides between 3, 4 and 5.
                if (priceApprovalStausMode == 2)
                {
                    if (IsPriceApprovalStatusSlugMatched(lineItem, "pending-approval"))
                    {
                        priceApprovalStausMode = 3;
                    }

                    if (IsPriceApprovalStatusSlugMatched(lineItem, "approved"))
                    {
                        priceApprovalStausMode = 4;
                    }

                    if (IsPriceApprovalStatusSlugMatched(lineItem, "rejected"))
                    {
                        priceApprovalStausMode = 5;
                    }
                }

                // Reached on the same pass that set 3/4/5, so an approved or rejected line
                // immediately advances to 6 or 7 unless it is the only approval line and also the
                // last line, which returns a final answer at once.
                if (priceApprovalStausMode == 3 || priceApprovalStausMode == 4 || priceApprovalStausMode == 5)
                {
                    if (IsPriceApprovalStatusSlugMatched(lineItem, "approved"))
                    {
                        // Example: three lines where only the third has "approved": counts are 3
                        // == 3 and 1 approval line, so the result is Approved.
                        if (orderLinesCount == iterationCount && orderLinesWithPriceApprovalCount == 1)
                        {
                            return GetPriceApprovalStatusModel(PriceApprovalStatus.Approved);
                        }

                        // Example: two approved lines. The first sets mode 4, then 6 here because
                        // it is not the last line; on the second, both counts are 2, the first
                        // mode 6 test fails and the second returns Approved.
                        priceApprovalStausMode = 6;
                        continue;
                    }

                    if (IsPriceApprovalStatusSlugMatched(lineItem, "rejected"))
                    {
                        if (orderLinesCount == iterationCount && orderLinesWithPriceApprovalCount == 1)
                        {
                            return GetPriceApprovalStatusModel(PriceApprovalStatus.Rejected);
                        }

                        // Example: two rejected lines. The first moves to mode 7 here; the second
                        // is not approved, so the scan ends in mode 7 and the order is
                        // PartiallyRejected.
                        priceApprovalStausMode = 7;
                        continue;
                    }
                }

                // In mode 6, a later approved line keeps the scan going while every line with a
                // status is approved; any other later line that has a status (even pending) makes
                // the order PartiallyApproved and ends the scan.
                if (priceApprovalStausMode == 6)
                {
                    // Example: approved then pending gives 1 approved out of 2 lines with a
                    // status, so the first test returns PartiallyApproved; approved then a line
                    // without a status returns Approved on the last line.
                    bool areAllApprovalLinesApproved = orderLinesApprovedCount == orderLinesWithPriceApprovalCount;

                    if (priceApprovalStatus != null && !(areAllApprovalLinesApproved && IsPriceApprovalStatusSlugMatched(lineItem, "approved")))
                    {
                        return GetPriceApprovalStatusModel(PriceApprovalStatus.PartiallyApproved);
                    }
                    else if (orderLinesCount == iterationCount && areAllApprovalLinesApproved)
                    {
                        return GetPriceApprovalStatusModel(PriceApprovalStatus.Approved);
                    }
                }

                // In mode 7, only a later approved line ends the scan early; other lines leave it
                // PartiallyRejected at the end.
                if (priceApprovalStausMode == 7)
                {
                    // Example: rejected then approved returns PartiallyApproved on the second
                    // line.
                    if (IsPriceApprovalStatusSlugMatched(lineItem, "approved"))
                    {
                        return GetPriceApprovalStatusModel(PriceApprovalStatus.PartiallyApproved);
                    }
                }
            }

            // Mode 2 has no case of its own and falls to NotRequired; it is reached when statuses
            // exist but none match the known slugs.
            return GetPriceApprovalStatusModelBasedOnMode(priceApprovalStausMode);
        }

        PriceApprovalStatusModel GetPriceApprovalStatusModelBasedOnMode(int priceApprovalStausMode)
        {
            switch (priceApprovalStausMode)
            {
                case 1:
                    return GetPriceApprovalStatusModel(PriceApprovalStatus.NotRequired);

                case 3:
                    return GetPriceApprovalStatusModel(PriceApprovalStatus.PendingApproval);

                case 4:
                    return GetPriceApprovalStatusModel(PriceApprovalStatus.Approved);

                case 5:
                    return GetPriceApprovalStatusModel(PriceApprovalStatus.Rejected);

                case 6:
                    return GetPriceApprovalStatusModel(PriceApprovalStatus.PartiallyApproved);

                case 7:
                    return GetPriceApprovalStatusModel(PriceApprovalStatus.PartiallyRejected);

                default:
                    return GetPriceApprovalStatusModel(PriceApprovalStatus.NotRequired);
            }
        }

        /// <summary>
        /// Builds a new model on every call, taking both name and slug from WpOrderStatuses.
        /// </summary>
        public PriceApprovalStatusModel GetPriceApprovalStatusModel(PriceApprovalStatus priceApprovalStatus)
        {
            string name = GetPriceApprovalStatusName(priceApprovalStatus);
            string slug = GetPriceApprovalStatusSlug(priceApprovalStatus);

            return new PriceApprovalStatusModel
            {
                Name = name,
                Slug = slug
            };
        }

        void AnnotatePriceApprovalStatus(ILineItemViewModel lineItemViewModel, PriceResult result)
        {
            // A None result clears the status but leaves PriceApprovalType as it was. Other
            // non-minimum types are left completely unchanged.
            if (result.PriceApprovalType == PriceApprovalType.None)
            {
                lineItemViewModel.PriceApprovalStatus = null;
                return;
            }

            if (result.PriceApprovalType == PriceApprovalType.MinimumPriceApproval)
            {
                PriceApprovalStatus priceApprovalStatus = result.PriceApprovalStatus;
                string priceApprovalStatusSlug = GetPriceApprovalStatusSlug(priceApprovalStatus);
                string priceApprovalStatusName = GetPriceApprovalStatusName(priceApprovalStatus);

                lineItemViewModel.PriceApprovalType = result.PriceApprovalType;
                lineItemViewModel.PriceApprovalStatus = new PriceApprovalStatusModel
                {
                    Slug = priceApprovalStatusSlug,
                    Name = priceApprovalStatusName
                };
            }
        }

        /// <summary>
        /// priceApprovalStatusMode is only ever 0 or 1, so exactly one of the two branches runs.
        /// </summary>
        public void AnnotatePriceApprovalStatus(ILineItemViewModel lineItemViewModel, LineItemStatus lineItemStatus)
        {
            // Any status other than PendingApproval clears the approval status. This overload
            // never changes PriceApprovalType.
            int priceApprovalStatusMode = lineItemStatus == LineItemStatus.PendingApproval ? 1 : 0;

            if (priceApprovalStatusMode == 0)
            {
                lineItemViewModel.PriceApprovalStatus = null;
            }

            if (priceApprovalStatusMode == 1)
            {
                string priceApprovalStatusSlug = GetPriceApprovalStatusSlug(PriceApprovalStatus.PendingApproval);
                string priceApprovalStatusName = GetPriceApprovalStatusName(PriceApprovalStatus.PendingApproval);
                lineItemViewModel.PriceApprovalStatus = new PriceApprovalStatusModel
                {
                    Slug = priceApprovalStatusSlug,
                    Name = priceApprovalStatusName
                };
            }
        }

        public void ResetPriceApprovalStatus(ILineItemViewModel lineItemViewModel)
        {
            // IsPriceApprovalNeeded is cleared only for minimum-price approvals; the status and
            // type are always reset.
            if (lineItemViewModel.PriceApprovalType == PriceApprovalType.MinimumPriceApproval)
            {
                lineItemViewModel.IsPriceApprovalNeeded = false;
            }

            lineItemViewModel.PriceApprovalStatus   = null;
            lineItemViewModel.PriceApprovalType     = PriceApprovalType.None;
        }

        /// <summary>
        /// Delegates to the model overload, so a line without a status is not pending.
        /// </summary>
        public bool IsPricePendingApproval(WpLineItem lineItem)
        {
            PriceApprovalStatusModel priceApprovalStatus = lineItem.PriceApprovalStatus;
            return IsPricePendingApproval(priceApprovalStatus);
        }

        public bool IsPriceApprovalNotRequired(PriceApprovalStatusModel priceApprovalStatus)
        {
            // A missing status means approval is not required. A non-null status whose Slug is
            // null would throw here, unlike IsPricePendingApproval.
            if (priceApprovalStatus == null)
            {
                return true;
            }

            string priceApprovalStatusSlug = GetPriceApprovalStatusSlug(PriceApprovalStatus.NotRequired);

            if (priceApprovalStatus.Slug.Equals(priceApprovalStatusSlug, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses a null-conditional on Slug, so a null slug counts as not pending; the match ignores
        /// case.
        /// </summary>
        public bool IsPricePendingApproval(PriceApprovalStatusModel priceApprovalStatus)
        {
            if (priceApprovalStatus == null)
            {
                return false;
            }

            string priceApprovalStatusSlug = GetPriceApprovalStatusSlug(PriceApprovalStatus.PendingApproval);

            if (priceApprovalStatus.Slug?.Equals(priceApprovalStatusSlug, StringComparison.OrdinalIgnoreCase) == true)
            {
                return true;
            }

            return false;
        }

        public bool IsPriceApprovalStatusSlugMatched(WpLineItem lineItem, string priceApprovalStatusSlug)
        {
            PriceApprovalStatusModel priceApprovalStatus = lineItem.PriceApprovalStatus;

            if (priceApprovalStatus == null)
            {
                return false;
            }

            // Slug matching ignores case; a null Slug throws.
            if (priceApprovalStatus.Slug.Equals(priceApprovalStatusSlug, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// GetPriceApprovalStatus compares against literal slugs rather than this lookup, so the
        /// two must agree for the order-level status to be read correctly.
        /// </summary>
        public string GetPriceApprovalStatusSlug(PriceApprovalStatus priceApprovalStatus)
        {
            return WpOrderStatuses.GetPriceApprovalStatusSlug(priceApprovalStatus);
        }

        public string GetPriceApprovalStatusName(PriceApprovalStatus priceApprovalStatus)
        {
            return WpOrderStatuses.GetPriceApprovalStatusName(priceApprovalStatus);
        }
    }
}
