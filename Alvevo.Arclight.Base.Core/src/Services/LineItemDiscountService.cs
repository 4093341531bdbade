/*
 * Computes discounted line-item prices and builds the editable discount rows that stand for a line
 * item's discounts. Discounts become LineItemDiscountItemViewModel rows in one of two ways: one
 * row per discount, or, when custom discounts are enabled in the cloud settings, one row per
 * configured line-item discount, filled in by price rules. Those rows then go through one of two
 * calculators. GetDiscountedNewPrice applies discounts one after another to a unit price, while
 * GetCustomDiscountedNewPrice works on the line total, groups rows by level and rounds each
 * discount to two places. GetProductUnitPriceAfterDiscount picks between the calculators, and
 * AnnotatePriceBasedOnCustomDiscount rewrites a line whose price was edited by hand.
 */
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Utils;
using System;
using DiscountTypeConstants = Alvevo.Arclight.Base.Core.Enums.DiscountType;
using DiscountCategoryType = Alvevo.Arclight.Base.Core.Enums.DiscountCategory;
using CategoryName = Alvevo.Arclight.Base.Core.Enums.DiscountCategory;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class LineItemDiscountService : ILineItemDiscountService
    {
        #region Member Variables
        /// <summary>
        /// Supplies the configured custom line-item discount templates and the custom discount
        /// settings that the price rules match against.
        /// </summary>
        protected readonly IPriceService _priceService;
        /// <summary>
        /// Read on each call rather than cached: currency symbol, store tax display flag and the
        /// custom discount settings, including whether custom discounts are enabled at all.
        /// </summary>
        protected readonly ISettingsService _settings;
        /// <summary>
        /// Converts unit prices and absolute discount values with GetPriceAfterTax before any
        /// arithmetic, so every calculator works on after-tax amounts.
        /// </summary>
        protected readonly ITaxService _taxService;
        #endregion

        public LineItemDiscountService(
            IPriceService priceService
            , ISettingsService settings,
            ITaxService taxService)
        {
            _priceService = priceService;
            _settings = settings;
            _taxService = taxService;
        }
        /// <summary>
        /// Turns edited rows back into Discount models. Percentages are copied as they are, but
        /// absolute amounts pass through TaxUtil.ExcludeTaxIfNeeded. This is the counterpart of
        /// ConvertDiscountsToItemViewModels, which applies IncludeTaxForDisplayIfNeeded to the same
        /// kind of value.
        /// </summary>
        public IList<Discount> ConvertItemViewModelsToDiscounts(IList<LineItemDiscountItemViewModel> items, bool shouldDisplayPriceInclusiveOfTax, decimal taxRate)
        {
            return items.Select(i => new Discount
            {
                Type = i.DiscountType,
                Value = i.DiscountType == DiscountTypeConstants.Percentage ? i.DiscountValue : TaxUtil.ExcludeTaxIfNeeded(i.DiscountValue, shouldDisplayPriceInclusiveOfTax, taxRate)
            }).ToList(); ;
        }

        public decimal GetDiscountedNewPrice(IList<LineItemDiscountItemViewModel> discountItems, decimal orginalUnitPrice, WpProduct product, bool shouldDisplayPriceInclusiveOfTax, decimal taxRate)
        {
            // Starts from the after-tax unit price. Each row then reduces the running price in
            // list order, so percentages compound: 10% and then 10% on 100 gives 90 and then 81.
            // Rows whose type is neither Percentage nor Unit are ignored.
            decimal newPrice = this._taxService.GetPriceAfterTax(orginalUnitPrice, product, taxRate);
            foreach (var item in discountItems)
            {
                if (item.DiscountType == DiscountTypeConstants.Percentage)
                {
                    var tempDiscountValue = item.DiscountValue;
                    var discountPrice = newPrice * tempDiscountValue / 100;
                    newPrice = newPrice - discountPrice;
                }
                else if (item.DiscountType == DiscountTypeConstants.Unit)
                {
                    // An absolute discount is converted with the same tax rule as the price, so
                    // both sides of the subtraction are on the same tax basis.
                    var discountValue = this._taxService.GetPriceAfterTax(item.DiscountValue, product, taxRate);

                    newPrice = newPrice - discountValue;
                }
            }

            return newPrice;
        }

        /// <summary>
        /// Same sequential calculation as the overload above, but it first builds the rows from
        /// Discount models. That step defaults a missing type to Percentage and, for an empty list,
        /// adds one zero-value percentage discount to the caller's list.
        /// </summary>
        public decimal GetDiscountedNewPrice(IList<Discount> discounts, decimal orginalUnitPrice, WpProduct product, bool shouldDisplayPriceInclusiveOfTax, decimal taxRate, string currencySymbol)
        {
            var discountItems = this.ConvertDiscountsToItemViewModels(discounts, orginalUnitPrice, shouldDisplayPriceInclusiveOfTax, taxRate, currencySymbol);

            decimal newPrice = this._taxService.GetPriceAfterTax(orginalUnitPrice, product, taxRate);

            foreach (var item in discountItems)
            {
                if (item.DiscountType == DiscountTypeConstants.Percentage)
                {
                    var tempDiscountValue = item.DiscountValue;
                    var discountPrice = newPrice * tempDiscountValue / 100;
                    newPrice = newPrice - discountPrice;
                }
                else if (item.DiscountType == DiscountTypeConstants.Unit)
                {
                    var discountValue = this._taxService.GetPriceAfterTax(item.DiscountValue, product, taxRate);

                    newPrice = newPrice - discountValue;
                }
            }

            return newPrice;
        }

        /// <summary>
        /// Builds one row per discount, not one per configured template, using the store currency
        /// symbol. It then hands off to the level-grouped calculator, which returns a unit price
        /// unless told otherwise.
        /// </summary>
        public decimal GetCustomDiscountedNewPrice(IList<Discount> discounts, decimal orginalUnitPrice, WpProduct product, bool shouldDisplayPriceInclusiveOfTax, decimal taxRate, decimal quantity = 1, bool returnUnitPrice = true, bool isZeroQuantityAllowed = false)
        {
            var currencySymbol = this._settings.CurrencySymbol;
            var discountItems = this.ConvertDiscountsToItemViewModels(discounts, orginalUnitPrice, shouldDisplayPriceInclusiveOfTax, taxRate, currencySymbol);

            return this.GetCustomDiscountedNewPrice(
                discountItems,
                orginalUnitPrice,
                product,
                shouldDisplayPriceInclusiveOfTax,
                taxRate,
                quantity,
                returnUnitPrice,
                isZeroQuantityAllowed);
        }

        public decimal GetCustomDiscountedNewPrice(IList<LineItemDiscountItemViewModel> discountItems, decimal orginalUnitPrice, WpProduct product, bool shouldDisplayPriceInclusiveOfTax, decimal taxRate, decimal quantity = 1, bool returnUnitPrice = true, bool isZeroQuantityAllowed = false)
        {
            // With isZeroQuantityAllowed, a zero quantity means the line costs nothing. Otherwise
            // zero or a negative quantity is treated as 1, which also keeps the division by
            // quantity at the end from dividing by zero.
            if (isZeroQuantityAllowed && quantity == decimal.Zero)
            {
                return decimal.Zero;
            }

            quantity = quantity <= decimal.Zero ? decimal.One : quantity;
            // Works on the line total, not the unit price, so absolute discounts are scaled by
            // quantity and rounding happens on line amounts.
            decimal newPrice = this._taxService.GetPriceAfterTax(orginalUnitPrice, product, taxRate) * quantity;
            // Groups rows by Level. Rows that share a level are all worked out against the same
            // starting price, and the group's total comes off in one step.
            var lineItemDiscountDictionary = new Dictionary<int, List<LineItemDiscountItemViewModel>>();

            foreach (var item in discountItems)
            {
                var doesContain = lineItemDiscountDictionary.ContainsKey(item.Level);
                var lineItemDiscountList = new List<LineItemDiscountItemViewModel>();
                if (doesContain)
                {
                    lineItemDiscountList = lineItemDiscountDictionary[item.Level];
                    lineItemDiscountList.Add(item);
                    lineItemDiscountDictionary[item.Level] = lineItemDiscountList;
                }
                else
                {
                    lineItemDiscountList.Add(item);
                    lineItemDiscountDictionary.Add(item.Level, lineItemDiscountList);
                }
            }

            // Each level group is handled in the order the dictionary enumerates it. Later groups
            // see the price already reduced by earlier ones. Example: an after-tax unit price of
            // 100 with quantity 2 gives 200. A level with 10% and 5% takes 20 + 10 = 30, leaving
            // 170. A following level with 10% takes 17, leaving 153, which becomes a unit price of
            // 76.5.
            foreach (var keyValuePair in lineItemDiscountDictionary)
            {
                var discountList = keyValuePair.Value;
                decimal totalDiscountPrice = default;
                foreach (var item in discountList)
                {
                    if (item.DiscountType == DiscountTypeConstants.Percentage)
                    {
                        var tempDiscountValue = item.DiscountValue;
                        // The percentage is taken of the price at the start of this level, not of
                        // the price after other rows in the same level. It is rounded half away
                        // from zero, so 15% of 9.99 = 1.4985 becomes 1.50.
                        var discountPrice = newPrice * (tempDiscountValue / 100);
                        totalDiscountPrice += Math.Round(discountPrice, 2, MidpointRounding.AwayFromZero);
                    }
                    else if (item.DiscountType == DiscountTypeConstants.Unit)
                    {
                        // An absolute value is per unit, so after the tax conversion it is
                        // multiplied by the quantity before rounding.
                        var discountValue = this._taxService.GetPriceAfterTax(item.DiscountValue, product, taxRate);
                        // multiply qty
                        discountValue = discountValue * quantity;
                        // round to 2 decimal after multiply qty to fix the issue for not displaying two decimal
                        // e.g if we don't do it, the $5 will be displayed as $5.00000000004
                        totalDiscountPrice += Math.Round(discountValue, 2, MidpointRounding.AwayFromZero);
                    }
                }

		        // The whole level's rounded total comes off at once, which is what keeps
		        // percentages within a level from compounding.
		        newPrice -= totalDiscountPrice;
            }

            if (returnUnitPrice)
            {
                // Splits the discounted line total back into a unit price. The result is not
                // rounded again, so it can carry more than two decimal places.
                newPrice /= quantity;
            }

            return newPrice;
        }

        /// <summary>
        /// The custom-discount entry point. Rows come from the configured templates filled in by
        /// price rules, not from the discounts directly. Unlike the overload above, this one
        /// returns the line total by default.
        /// </summary>
        public decimal GetCustomDiscountedNewPrice(IList<Discount> discounts, decimal originalUnitPrice, WpProduct product, bool shouldDisplayPriceInclusiveOfTax, decimal taxRate, string currencySymbol, decimal quantity = 1, bool returnUnitPrice = false, bool isZeroQuantityAllowed = false)
        {
            var discountItems = this.ConvertCustomDiscountsToItemViewModels(discounts, originalUnitPrice, product, shouldDisplayPriceInclusiveOfTax, taxRate, currencySymbol);

            return this.GetCustomDiscountedNewPrice(
                discountItems,
                originalUnitPrice,
                product,
                shouldDisplayPriceInclusiveOfTax,
                taxRate,
                quantity,
                returnUnitPrice,
                isZeroQuantityAllowed);
        }

        /// <summary>
        /// Produces exactly one row per configured custom line-item discount, whatever the number
        /// of input discounts. The input discounts only decide each row's type and value through
        /// GetLineItemDiscountItemWithPriceRule.
        /// </summary>
        private IList<LineItemDiscountItemViewModel> ConvertCustomDiscountsToItemViewModels(IList<Discount> discounts, decimal originalUnitPrice, WpProduct product, bool shouldDisplayPriceInclusiveOfTax, decimal taxRate, string currencySymbol)
        {
            if (discounts == null)
            {
                return new List<LineItemDiscountItemViewModel>();
            }

            // Gives unnamed discounts the names of the configured templates before matching. The
            // price rule below looks discounts up by name, so this must run first.
            this.AnnotateCustomDiscountDetails(discounts, originalUnitPrice, shouldDisplayPriceInclusiveOfTax, taxRate, currencySymbol);

            var discountViewModels = new List<LineItemDiscountItemViewModel>();
            discounts.Where(i => !(i is CouponDiscount)).ToList();

            #region child line item discount
            // An empty list gets one zero-value percentage discount, added to the caller's list,
            // so the rows below always have at least one discount to match.
            if (!discounts.Any())
            {
                var discount = new Discount { Type = DiscountTypeConstants.Percentage };
                discounts.Add(discount);
            }
            var lineItemDiscounts = this._priceService.GetCustomLineItemDiscounts();
            // The after-tax unit price is worked out once. It is the price each rule sees and the
            // unit price shown on the first row.
            var newPrice = this._taxService.GetPriceAfterTax(originalUnitPrice, product, taxRate);
            // Whether any template is marked free-of-charge changes how a FOC-category discount is
            // assigned in the price rule.
            var isFocDiscountArrayExist = lineItemDiscounts.Any(i => i.IsFoc);
            for (var i = 0; i < lineItemDiscounts.Count; i++)
            {
                var lineItemDiscountItem = lineItemDiscounts[i];
                lineItemDiscountItem = this.GetLineItemDiscountItemWithPriceRule(lineItemDiscountItem, discounts, newPrice, product, shouldDisplayPriceInclusiveOfTax, taxRate, false, isFocDiscountArrayExist);
                if (i == 0)
                {
                    // Only the first row shows the unit price.
                    lineItemDiscountItem.ToShowUnitPrice = true;
                    lineItemDiscountItem.UnitPrice = newPrice;
                }
                discountViewModels.Add(lineItemDiscountItem);
            }
            #endregion

            return discountViewModels;
        }

        private void AnnotateCustomDiscountDetails(IList<Discount> discounts, decimal originalUnitPrice, bool shouldDisplayPriceInclusiveOfTax, decimal taxRate, string currencySymbol)
        {
            // Names are filled in only while custom discounts are enabled. If they are disabled,
            // the discounts are left untouched.
            var customDiscount = this._settings.CloudSettings.SettingsDocument.CustomDiscount;

            if (!(this._settings.CloudSettings?.SettingsDocument?.CustomDiscount?.IsCustomDiscountEnabled ?? false))
            {
                return;
            }

            var lineItemDiscounts = customDiscount.LineItemDiscounts;
            // Each target template is found by the id stored in the settings. If no template has
            // that id, the name becomes an empty string, and the discounts it would name stay
            // effectively unnamed.
            var customDiscountNameForAbsolute = lineItemDiscounts.FirstOrDefault(i => customDiscount.ApplySingleAbsoluteDiscountToLineItemDiscountId == i.Id)?.Name ?? string.Empty;
            var customDiscountNameForPercentage = lineItemDiscounts.FirstOrDefault(i => customDiscount.ApplySinglePercentageDiscountToLineItemDiscountId == i.Id)?.Name ?? string.Empty;

            var customDiscountNameForFocDiscount = lineItemDiscounts.FirstOrDefault(i => i.IsFoc)?.Name ?? string.Empty;
            foreach (var discount in discounts)
            {
                // Annotate custom name
                if (string.IsNullOrEmpty(discount.Name))
                {
                    // Discounts whose category is exactly the trade-agreement value keep an empty
                    // name. The category is compared exactly here, while
                    // GetLineItemDiscountItemWithPriceRule matches trade agreements with Contains.
                    if (string.IsNullOrEmpty(discount.DiscountCategory) || (!string.IsNullOrEmpty(discount.DiscountCategory) && discount.DiscountCategory != DiscountCategoryType.TradeAgreement))
                    {
                        // Absolute discounts take the name of the template chosen for single
                        // absolute discounts. All other types, including a null type, go through
                        // the percentage and free-of-charge choice.
                        discount.Name = discount.Type == DiscountTypeConstants.Unit
                            ? customDiscountNameForAbsolute
                            : this.GetcustomDiscountNameForPercentage(discount, customDiscountNameForPercentage, customDiscountNameForFocDiscount);
                    }
                }
            }

            var discountCount = discounts.Count;
            if (discountCount == 1)
            {
                var discount = discounts?.FirstOrDefault();
                if (string.IsNullOrEmpty(discount.Name) && (string.IsNullOrEmpty(discount.DiscountCategory) || (!string.IsNullOrEmpty(discount.DiscountCategory) && discount.DiscountCategory != DiscountCategoryType.TradeAgreement)))
                {
                    discount.Name = discount.Type == DiscountTypeConstants.Unit
                        ? customDiscountNameForAbsolute
                        : this.GetcustomDiscountNameForPercentage(discount, customDiscountNameForPercentage, customDiscountNameForFocDiscount);
                }
            }
        }

        /// <summary>
        /// A FOC-category discount is named after the free-of-charge template only when such a
        /// template exists and the category text contains the Foc value. In every other case the
        /// percentage template's name is used.
        /// </summary>
        private string GetcustomDiscountNameForPercentage(Discount discount, string customDiscountNameForPercentage, string customDiscountNameForFocDiscount)
        {
            if (string.IsNullOrEmpty(customDiscountNameForFocDiscount) || discount.DiscountCategory is null)
            {
                return customDiscountNameForPercentage;
            }

            return discount.DiscountCategory.Contains(CategoryName.Foc) ? customDiscountNameForFocDiscount : customDiscountNameForPercentage;
        }

        /// <summary>
        /// One row per discount, in list order. A null list gives no rows. An empty list gets a
        /// zero-value percentage discount added to it first, so the result always has at least one
        /// row. A missing type counts as Percentage.
        /// </summary>
        public IList<LineItemDiscountItemViewModel> ConvertDiscountsToItemViewModels(IList<Discount> discounts, decimal orginalUnitPrice, bool shouldDisplayPriceInclusiveOfTax, decimal taxRate, string currencySymbol)
        {
            if (discounts == null)
            {
                return new List<LineItemDiscountItemViewModel>();
            }

            var discountViewModels = new List<LineItemDiscountItemViewModel>();

            discounts.Where(i => !(i is CouponDiscount)).ToList();

            if (!discounts.Any())
            {
                var discount = new Discount { Type = DiscountTypeConstants.Percentage };
                discounts.Add(discount);
            }
            for (var i = 0; i < discounts.Count; i++)
            {
                var discount = discounts[i];
                var discountType = discount.Type ?? DiscountTypeConstants.Percentage;
                var discountValue = discount.Value;

                var discountViewModel = new LineItemDiscountItemViewModel
                {
                    CanAdd = true,
                    CurrencySymbol = currencySymbol,
                    DiscountType = discountType,
                    DiscountValue = discountType == DiscountTypeConstants.Percentage ? discountValue : TaxUtil.IncludeTaxForDisplayIfNeeded(discountValue, shouldDisplayPriceInclusiveOfTax, taxRate)
                };

                // The first row carries the unit price and cannot be deleted. Every later row can,
                // so a line always keeps one discount row.
                if (i == 0)
                {
                    discountViewModel.ToShowUnitPrice = true;
                    discountViewModel.UnitPrice = TaxUtil.IncludeTaxForDisplayIfNeeded(orginalUnitPrice, shouldDisplayPriceInclusiveOfTax, taxRate);
                }
                else
                {
                    discountViewModel.CanDelete = true;
                }

                discountViewModels.Add(discountViewModel);
            }

            return discountViewModels;
        }

        /// <summary>
        /// Discounts with a value of zero or less are dropped, and coupon discounts are dropped
        /// unless isCouponDiscountExcluded is false. If nothing is left, productPrice is returned
        /// as given, with no tax conversion.
        /// </summary>
        public decimal GetProductUnitPriceAfterDiscount(decimal productPrice, IList<Discount> discounts, WpProduct product, bool shouldDisplayPriceInclusiveOfTax = false, decimal taxRate = 0, string currencySymbol = null, bool isCouponDiscountExcluded = true, decimal quantity = 1)
        {
            var filteredDiscounts = new List<Discount>();
            if (isCouponDiscountExcluded)
            {
                // remove coupon discount
                filteredDiscounts = discounts?.Where(i => i.Value > decimal.Zero && !(i is CouponDiscount)).ToList() ?? new List<Discount>();
            }
            else
            {
                filteredDiscounts = discounts?.Where(i => i.Value > decimal.Zero).ToList() ?? new List<Discount>();
            }

            if (filteredDiscounts.IsNullOrEmpty())
            {
                return productPrice;
            }

            if (string.IsNullOrEmpty(currencySymbol))
            {
                currencySymbol = this._settings.CurrencySymbol;
            }

            // Without custom discounts, the sequential calculator gives the unit price. With them,
            // the template-based calculator is asked for a unit price with the given quantity, and
            // a zero quantity is treated as 1.
            return !(this._settings.CloudSettings?.SettingsDocument?.CustomDiscount?.IsCustomDiscountEnabled ?? false)
                ? this.GetDiscountedNewPrice(filteredDiscounts, productPrice, product, shouldDisplayPriceInclusiveOfTax, taxRate, currencySymbol)
                : this.GetCustomDiscountedNewPrice(filteredDiscounts, productPrice, product, shouldDisplayPriceInclusiveOfTax, taxRate, currencySymbol, quantity, true, false);
        }

        /// <summary>
        /// Changes the row passed in and returns that same object. Three stages run in order, and
        /// each can overwrite the type and value set by the one before: a match by name, then
        /// trade-agreement rules, then the free-of-charge rule.
        /// </summary>
        public LineItemDiscountItemViewModel GetLineItemDiscountItemWithPriceRule(LineItemDiscountItemViewModel lineItemDiscountItem, IList<Discount> discounts, decimal originalUnitPrice, WpProduct product, bool shouldDisplayPriceInclusiveOfTax, decimal taxRate, bool isReadOnly, bool isFocDiscountArrayExist = false)
        {
            // --------------------------------------------------------------------
            var discountItem = lineItemDiscountItem;
            discountItem.IsReadOnly = isReadOnly;

            // Takes the first named discount whose name contains the row's DiscountTypeName. The
            // names set by AnnotateCustomDiscountDetails are what make this match.
            var totalDiscount = !discounts.IsNullOrEmpty() ?
                               discounts.Where(i => !string.IsNullOrEmpty(i.Name)).
                                         FirstOrDefault(i => i.Name.Contains(discountItem.DiscountTypeName))
                                : null;
            if (totalDiscount != null)
            {
                discountItem.DiscountType = totalDiscount.Type;
                discountItem.DiscountValue = totalDiscount.Value;
            }

            // --------------------------------------------------------------------
            // multiple discount - Discounts & Charges
            var discountDetails = discounts.Where(i => !string.IsNullOrEmpty(i.DiscountCategory) && i.DiscountCategory.Contains(DiscountCategoryType.TradeAgreement)).ToList();
            // Trade-agreement discounts are counted by category substring. A single one is routed
            // by its type, and several are merged into one absolute amount.
            var discountDetailsCount = discountDetails.Count();
            var customDiscount = this._priceService.GetCustomDiscount();
            if (discountDetailsCount == Constants.Quantity.One)
            {
                var discountDetail = discountDetails.FirstOrDefault();
                // single discount - absolute
                if (customDiscount.ApplySingleAbsoluteDiscountToLineItemDiscountId == lineItemDiscountItem.Id && lineItemDiscountItem.IsUnitDiscountAllowed && discountDetail.Type == DiscountTypeConstants.Unit)
                {
                    discountItem.DiscountType = DiscountTypeConstants.Unit;
                    discountItem.DiscountValue = discountDetail.Value;
                }

                // single discount - percentage
                if (customDiscount.ApplySinglePercentageDiscountToLineItemDiscountId == lineItemDiscountItem.Id && lineItemDiscountItem.IsPercentageDiscountAllowed && discountDetail.Type == DiscountTypeConstants.Percentage)
                {
                    discountItem.DiscountType = DiscountTypeConstants.Percentage;
                    discountItem.DiscountValue = discountDetail.Value;
                }
            }
            else if (discountDetailsCount > Constants.Quantity.One)
            {
                // multiple discount
                if (customDiscount.ApplyMultipleDiscountToLineItemDiscountId == lineItemDiscountItem.Id && lineItemDiscountItem.IsUnitDiscountAllowed)
                {
                    discountItem.DiscountType = DiscountTypeConstants.Unit;

                    // The combined amount is the price minus the price after applying all trade
                    // discounts in sequence. If GetPriceAfterTax returns 100 for 100, discounts of
                    // 10% and 10% give 81, so the row holds 19.
                    var discountedUnitPrice = this.GetDiscountedNewPrice(discountDetails, originalUnitPrice, product, shouldDisplayPriceInclusiveOfTax, taxRate, this._settings.CurrencySymbol);
                    decimal tradeDiscountValue = originalUnitPrice - discountedUnitPrice;

                    discountItem.DiscountValue = tradeDiscountValue;
                }
            }

            // --------------------------------------------------------------------
            // item level discount
            var discountCategory = !discounts.IsNullOrEmpty() ?
                                discounts.Where(i => !string.IsNullOrEmpty(i.DiscountCategory)).
                                          FirstOrDefault(i => i.DiscountCategory.Contains(CategoryName.Foc))
                                 : null;

            // A discount whose category contains the Foc value sets a percentage on exactly one
            // kind of row. When free-of-charge templates exist, that is the free-of-charge row.
            // When none exist, it is the template configured for single percentage discounts.
            if (discountCategory != null)
            {
                // temporary need to put extra condition because currently foc is taking value from multiple product discount
                // same as multiple product discount we need to take value of foc discount if it blank
                if (isFocDiscountArrayExist && discountItem.IsFoc)
                {
                    discountItem.DiscountType = DiscountTypeConstants.Percentage;
                    discountItem.DiscountValue = discountCategory.Value;
                }
                else if (!isFocDiscountArrayExist)
                {
                    if (customDiscount.ApplySinglePercentageDiscountToLineItemDiscountId == lineItemDiscountItem.Id && lineItemDiscountItem.IsPercentageDiscountAllowed)
                    {
                        discountItem.DiscountType = DiscountTypeConstants.Percentage;
                        discountItem.DiscountValue = discountCategory.Value;
                    }
                }
            }

            return discountItem;
        }

        /// <summary>
        /// Rebuilds a hand-edited line so that the template for multiple discounts carries the
        /// user's input, and the unit price is recomputed from the other discounts. It does nothing
        /// unless IsPriceEditedUpdatableBasedOnCustomDiscount allows it and there are earlier
        /// discounts.
        /// </summary>
        public void AnnotatePriceBasedOnCustomDiscount(ILineItemViewModel lineItemViewModel, IList<Discount> discountsBeforeUpdated)
        {
            if (!this.IsPriceEditedUpdatableBasedOnCustomDiscount(lineItemViewModel))
            {
                return;
            }

            if (discountsBeforeUpdated.IsNullOrEmpty())
            {
                return;
            }

            var customDiscount = this._settings.CloudSettings.SettingsDocument?.CustomDiscount;
            var lineItemDiscounts = customDiscount.LineItemDiscounts;

            // The earlier check guarantees this id is set, so Value can be read directly.
            var customDiscountDetailsIdForMultiple = customDiscount.ApplyMultipleDiscountToLineItemDiscountId.Value;
            var customDiscountMultiple = lineItemDiscounts.FirstOrDefault(i => i.Id == customDiscountDetailsIdForMultiple);
            if (customDiscountMultiple == null)
            {
                return;
            }

            var latestPriceCalculationType = new List<Discount>();
            var inputPriceBreakdown = new List<Discount>();

            var isLatestApplied = false;
            var discountsFromInputted = lineItemViewModel.Discounts;
            var customDiscountName = customDiscountMultiple.Name;
            // The first earlier discount named like the multiple-discount template is replaced by
            // the inputted discount of the same name. If there is no such input, it is dropped.
            // Every other discount is kept as it was and also feeds the price breakdown.
            foreach (var discount in discountsBeforeUpdated)
            {
                var lineItemDiscountName = discount.Name;

                if (!isLatestApplied && customDiscountName.Equals(lineItemDiscountName))
                {
                    // from input already exsit in latest calculation discount type set
                    var discountFromInput = discountsFromInputted.FirstOrDefault(i => i.Name.Equals(lineItemDiscountName));
                    if (discountFromInput != null)
                    {
                        latestPriceCalculationType.Add(discountFromInput); // latest discount display type
                        isLatestApplied = true;
                    }
                }
                else
                {
                    latestPriceCalculationType.Add(discount);

                    inputPriceBreakdown.Add(discount); // related to unit product price
                }
            }

            var shouldDisplayPriceInclusiveOfTax = this._settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax;
            // The price is recomputed from the discounts other than the replaced one, using the
            // overload that takes a quantity and returns a unit price by default.
            var originalDiscountedPriceBasedOnEditedPrice = this.GetCustomDiscountedNewPrice(inputPriceBreakdown, lineItemViewModel.ProductUnitPrice, lineItemViewModel.Product, shouldDisplayPriceInclusiveOfTax, lineItemViewModel.TaxRate, lineItemViewModel.Quantity);

            // replace discounts with latest price calculation
            lineItemViewModel.ProductUnitPrice = originalDiscountedPriceBasedOnEditedPrice;
            // The replaced discount list is set only after the price has been computed from the
            // earlier discounts.
            lineItemViewModel.Discounts = latestPriceCalculationType;
        }

        /// <summary>
        /// Returns true only when the price was edited, custom discounts are enabled, all three
        /// target ids are set and equal, and the template they point to exists and is not editable.
        /// </summary>
        public bool IsPriceEditedUpdatableBasedOnCustomDiscount(ILineItemViewModel lineItemViewModel)
        {
            if (!lineItemViewModel.IsPriceEdited)
            {
                return false;
            }

            var customDiscount = this._settings.CloudSettings.SettingsDocument?.CustomDiscount;
            if (customDiscount == null)
            {
                return false;
            }

            if (!customDiscount.IsCustomDiscountEnabled)
            {
                return false;
            }

            var customDiscountMultipleId = customDiscount.ApplyMultipleDiscountToLineItemDiscountId;
            var customDiscountAbsoluteId = customDiscount.ApplySingleAbsoluteDiscountToLineItemDiscountId;
            var customDiscountPercentageId = customDiscount.ApplySinglePercentageDiscountToLineItemDiscountId;

            if (customDiscountMultipleId is null || customDiscountAbsoluteId is null || customDiscountPercentageId is null)
            {
                return false;
            }

            // searching ids must all be the same
            if (customDiscountMultipleId != customDiscountAbsoluteId || customDiscountAbsoluteId != customDiscountPercentageId)
            {
                return false;
            }

            var directedDiscountId = customDiscountMultipleId.Value;
            var customDiscountMultiple = customDiscount.LineItemDiscounts.FirstOrDefault(i => i.Id == directedDiscountId);
            if (customDiscountMultiple == null)
            {
                return false;
            }

            // A non-editable template means its value is not entered directly, so the edited price
            // has to be turned back into that template's discount.
            return !customDiscountMultiple.IsEditable;
        }
    }
}
