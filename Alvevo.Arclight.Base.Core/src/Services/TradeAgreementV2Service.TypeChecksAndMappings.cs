/*
 * Supports trade agreement pricing with type checks, unit conversions, filtering of trade
 * agreement items and conversions between pricing models. Cart quantities and prices are scaled by
 * a variation's conversion rate. Candidate items are narrowed by validation rules, by the
 * customer's account attributes and by whether they came from a price book, then ranked by
 * precedence level. Discount strings are parsed into chained price adjustments. The rest maps
 * between price book items, trade agreement items, computed prices, table-rate rows,
 * dependent-variable models and incoterms. The injected settings and the session's selected
 * customer are the only outside state it reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using WpUser = Alvevo.Arclight.Base.Core.Models.WordPress.WpUser;

namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class TradeAgreementV2Service : ITradeAgreementV2Service
    {
        #region Methods

        /// <summary>
        /// True only when the type is exactly "team_visibility". Equals on a string is ordinal and
        /// case-sensitive, and a null item or a null Type makes the nullable result null, which
        /// fails the == true test.
        /// </summary>
        private bool IsProductTradeAgreementTeamVisibilityType(
            ProductTradeAgreement productTradeAgreement)
        {
            return productTradeAgreement?.Type?.Equals("team_visibility") == true;
        }

        /// <summary>
        /// Same rule as the team visibility check, for the exact, case-sensitive type
        /// "minimum_price".
        /// </summary>
        private bool IsProductTradeAgreementMinimumPriceType(
            ProductTradeAgreement productTradeAgreement)
        {
            return productTradeAgreement?.Type?.Equals("minimum_price") == true;
        }

        /// <summary>
        /// Totals the cart in base-variation units so thresholds can be compared across pack sizes.
        /// An empty list gives 0. Example: 2 of a variation with conversion rate 12 plus 3 of the
        /// base variation gives 2 * 12 + 3 = 27.
        /// </summary>
        public decimal GetQuantity(
            IList<CartItemViewModel> cartItems)
        {
            decimal quantity = default;

            foreach (CartItemViewModel cartItem in cartItems)
            {
                WpProduct product = cartItem.Product;
                WpVariation variation = cartItem.SelectedVariation;
                decimal itemQuantity = cartItem.Quantity;

                // Base-variation quantities are already in base units and are added as they are;
                // any other variation is scaled by its conversion rate.
                bool isOriginalQuantity = IsVariationBaseVariation(product, variation.Id);
                if (!isOriginalQuantity)
                {
                    decimal convertedQuantity = GetVariationQuantityBasedOnConversionRate(variation, itemQuantity);

                    quantity += convertedQuantity;
                }
                else
                {
                    quantity += itemQuantity;
                }
            }

            return quantity;
        }

        /// <summary>
        /// Scales a per-variation price by the variation's conversion rate. Example: 5.00 with rate
        /// 12 gives 60.00. A rate of 0 yields 0.
        /// </summary>
        public decimal GetPriceBasedOnConversionRate(
            WpVariation variation,
            decimal price)
        {
            decimal variationConversionRate = variation.ConversionRate;
            decimal convertedPrice = price * variationConversionRate;

            return convertedPrice;
        }

        /// <summary>
        /// Same multiplication as the price conversion, applied to a quantity. Example: 3 units of
        /// a variation with rate 6 count as 18 base units.
        /// </summary>
        public decimal GetVariationQuantityBasedOnConversionRate(
            WpVariation variation,
            decimal quantity)
        {
            decimal variationConversionRate = variation.ConversionRate;
            decimal convertedQuantity = quantity * variationConversionRate;

            return convertedQuantity;
        }

        /// <summary>
        /// Prefers the pre-discount regular price, then the regular price, and falls back to 0 when
        /// both are null.
        /// </summary>
        public decimal GetVariationBasePrice(
            WpVariation variation)
        {
            return variation.RegularPriceBeforeDiscount ?? variation.RegularPrice ?? 0;
        }

        /// <summary>
        /// Returns the product's trade agreement items that pass validation, or null rather than an
        /// empty list when nothing applies. The product's own items are used unless a list is
        /// passed in. Product validation always runs. Specific-item validation is added only when
        /// the flag is set. Price book items can be dropped at the end.
        /// </summary>
        private IList<WpProductTradeAgreementItem> GetProductTradeAgreementItems(
            TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel,
            IList<WpProductTradeAgreementItem> productTradeAgreementItems = default,
            bool isFromPriceBookIncluded = true,
            bool isSpecificProductTradeAgreementItemChecked = default)
        {
            // An invalid dependent model stops here, before the product is read from it.
            bool hasValidDependentModel = IsTradeAgreementDependentVariableValid(tradeAgreementDependentVariableModel);
            if (!hasValidDependentModel)
            {
                return default;
            }

            WpProduct product = tradeAgreementDependentVariableModel.Product;
            if (productTradeAgreementItems == null)
            {
                // This means it's not passed into this method
                // as a parameter. Just use the data from the product property.
                productTradeAgreementItems = product.TradeAgreementItems;
            }

            bool hasProductTradeAgreementItems =
                !productTradeAgreementItems.IsNullOrEmpty();
            if (!hasProductTradeAgreementItems)
            {
                return default;
            }

            List<WpProductTradeAgreementItem> applicableProductTradeAgreementItems =
                new List<WpProductTradeAgreementItem>();

            // Product validation always applies. The specific-item check is appended below only on
            // request, so the same matcher covers both modes.
            List<TradeAgreementValidationType> tradeAgreementValidationTypes =
                new List<TradeAgreementValidationType>()
                {
                    TradeAgreementValidationType.Product
                };

            WpProductTradeAgreementItem specificProductTradeAgreementItem =
                tradeAgreementDependentVariableModel.SpecificProductTradeAgreementItem;

            if (isSpecificProductTradeAgreementItemChecked)
            {
                tradeAgreementValidationTypes.Add(
                    TradeAgreementValidationType.SpecificProductTradeAgreementItem);
            }

            foreach (WpProductTradeAgreementItem productTradeAgreementItem in productTradeAgreementItems)
            {
                bool isValidationMatched = IsTradeAgreementValidationMatched(
                    tradeAgreementValidationTypes,
                    tradeAgreementDependentVariableModel,
                    productTradeAgreementItem);

                if (isValidationMatched)
                {
                    applicableProductTradeAgreementItems.Add(productTradeAgreementItem);
                }
            }

            // No matching items means null. The base-price expansion below is never reached in
            // that case.
            if (applicableProductTradeAgreementItems.IsNullOrEmpty())
            {
                return default;
            }

            // This expansion runs only when the model names a specific item, the site setting to
            // evaluate base price and discount separately is on, and that item has no base price
            // of its own.
            bool hasSpecificProductTradeAgreementItem = specificProductTradeAgreementItem != null;
            if (hasSpecificProductTradeAgreementItem)
            {
                bool areBasePriceAndDiscountEvaluatedSeparately = _settings
                    .CloudSettings?.Site?.TradeAgreement?.AreBasePriceAndDiscountEvaluatedSeparately == true;

                bool isSpecificProductTradeAgreementItemStrictlyBasePrice = areBasePriceAndDiscountEvaluatedSeparately == true
                    && specificProductTradeAgreementItem.TradeAgreementData.HasBasePrice == false;

                if (isSpecificProductTradeAgreementItemStrictlyBasePrice)
                {
                    // The specific product trade agreement item has no base price so
                    // we should also add to the result list the other product trade agreement items
                    // that are strictly a base price in order to fully evaluate the effective trade agreement price.
                    foreach (WpProductTradeAgreementItem otherProductTradeAgreementItem in productTradeAgreementItems)
                    {
                        int otherProductTradeAgreementItemId = otherProductTradeAgreementItem.Id;
                        int specificProductTradeAgreementItemId = specificProductTradeAgreementItem.Id;

                        bool isSameProductTradeAgreementItem = otherProductTradeAgreementItemId == specificProductTradeAgreementItemId;
                        if (isSameProductTradeAgreementItem)
                        {
                            continue;
                        }

                        bool otherProductTradeAgreementItemHasBasePrice =
                            otherProductTradeAgreementItem.TradeAgreementData.HasBasePrice;
                        bool otherProductTradeAgreementItemHasNoDiscount =
                            otherProductTradeAgreementItem.TradeAgreementData.HasDiscount == false;

                        bool isStrictlyBasePrice = otherProductTradeAgreementItemHasBasePrice
                            && otherProductTradeAgreementItemHasNoDiscount;
                        if (isStrictlyBasePrice)
                        {
                            applicableProductTradeAgreementItems.Add(otherProductTradeAgreementItem);
                        }
                    }
                }
            }

            // Items with IsFromPriceBook set, such as those built by ToProductTradeAgreementItem,
            // are removed here. If nothing remains, null is returned rather than an empty list.
            if (!isFromPriceBookIncluded)
            {
                List<WpProductTradeAgreementItem> fromNonPriceBookProductTradeAgreementItems =
                    applicableProductTradeAgreementItems.Where(
                            (WpProductTradeAgreementItem item) =>
                                item.IsFromPriceBook == false)
                        .ToList();

                bool isNonPriceBookProductTradeAgreementItemsNullorEmpty =
                    fromNonPriceBookProductTradeAgreementItems.IsNullOrEmpty();
                if (isNonPriceBookProductTradeAgreementItemsNullorEmpty)
                {
                    return default;
                }

                return fromNonPriceBookProductTradeAgreementItems;
            }

            return applicableProductTradeAgreementItems;
        }

        /// <summary>
        /// A lower level number means higher priority. Example: current 1 against previous 3 gives
        /// HigherPriority, and current 4 against previous 2 gives LowerPriority. With no previous
        /// level (null), the current item is treated as SimilarPriority.
        /// </summary>
        private TradeAgreementPrecedenceLevelComparisonType GetTradeAgreementPrecedenceLevelComparisonType(
            int currentTradeAgreementPrecedenceLevel,
            int? previousTradeAgreementPrecedenceLevel)
        {
            // The default of int? is null, so a previous level of 0 still counts as present and is
            // compared normally.
            bool isThereAPreviousTradeAgreementPrecedenceLevel =
                previousTradeAgreementPrecedenceLevel != default;
            if (!isThereAPreviousTradeAgreementPrecedenceLevel)
            {
                return TradeAgreementPrecedenceLevelComparisonType.SimilarPriority;
            }

            if (currentTradeAgreementPrecedenceLevel < previousTradeAgreementPrecedenceLevel)
            {
                return TradeAgreementPrecedenceLevelComparisonType.HigherPriority;
            }

            if (currentTradeAgreementPrecedenceLevel > previousTradeAgreementPrecedenceLevel)
            {
                return TradeAgreementPrecedenceLevelComparisonType.LowerPriority;
            }

            if (currentTradeAgreementPrecedenceLevel == previousTradeAgreementPrecedenceLevel)
            {
                return TradeAgreementPrecedenceLevelComparisonType.SimilarPriority;
            }

            return TradeAgreementPrecedenceLevelComparisonType.SimilarPriority;
        }

        /// <summary>
        /// Collects the distinct quantity thresholds of items whose condition mode is exactly
        /// "quantity", in first-seen order. Example: thresholds 10, 10, 20 give [10, 20]. Items
        /// without data or with another mode are skipped, so the list can be empty.
        /// </summary>
        private List<decimal> GetProductTradeAgreementItemsConditionValueList(
            TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel,
            IList<WpProductTradeAgreementItem> productTradeAgreementItems)
        {
            List<decimal> conditionValues = new List<decimal>();
            foreach (WpProductTradeAgreementItem productTradeAgreementItem in productTradeAgreementItems)
            {
                WpProductTradeAgreementData productTradeAgreementData = productTradeAgreementItem.TradeAgreementData;
                if (productTradeAgreementData != null)
                {
                    string conditionMode = productTradeAgreementData.ConditionMode;
                    if (conditionMode != null && conditionMode.Equals("quantity"))
                    {
                        decimal conditionValue = productTradeAgreementData.ConditionValue;
                        bool isConditionValueNotYetExist = !conditionValues.Contains(conditionValue);
                        if (isConditionValueNotYetExist)
                        {
                            conditionValues.Add(conditionValue);
                        }
                    }
                }
            }

            return conditionValues;
        }

        /// <summary>
        /// An item matches the user only if every account criterion set on the item agrees with the
        /// user. A null or empty criterion on the item acts as a wildcard. A null user never
        /// matches.
        /// </summary>
        private bool IsProductTradeAgreementUserMatched(
            WpUser user,
            WpProductTradeAgreementItem productTradeAgreementItem)
        {
            if (user == null)
            {
                return false;
            }

            int userId = user.Id;
            // Null user fields become empty strings so Equals is never called on null. A non-empty
            // account value then fails against a missing user value.
            string userChain = user.Chain ?? string.Empty;
            string userChannel = user.Channel ?? string.Empty;
            string userClassification = user.Classification ?? string.Empty;
            string userRegion = user.Region ?? string.Empty;
            IList<string> userPriceTags = user.PriceTags ?? new List<string>();

            int? accountId = productTradeAgreementItem.AccountId;
            string accountChain = productTradeAgreementItem.AccountChain;
            string accountChannel = productTradeAgreementItem.AccountChannel;
            string accountClassification = productTradeAgreementItem.AccountClassification;
            string accountRegion = productTradeAgreementItem.AccountRegion;
            string accountTier = productTradeAgreementItem.AccountTier;

            // The default of int? is null, so only a missing account id is a wildcard. An account
            // id of 0 must equal the user's id.
            bool isAccountIdMatched = accountId == default || accountId.GetValueOrDefault() == userId;
            // String comparisons here are ordinal and case-sensitive. The tier is checked against
            // the user's price tags by IsCustomerTierMatched.
            bool isAccountChainMatched = string.IsNullOrEmpty(accountChain) || accountChain.Equals(userChain);
            bool isAccountChannelMatched = string.IsNullOrEmpty(accountChannel) || accountChannel.Equals(userChannel);
            bool isAccountClassificationMatched = string.IsNullOrEmpty(accountClassification)
                                                  || accountClassification.Equals(userClassification);
            bool isAccountRegionMatched = string.IsNullOrEmpty(accountRegion) || accountRegion.Equals(userRegion);
            bool isAccountTierMatched = IsCustomerTierMatched(userPriceTags, accountTier);

            return isAccountIdMatched
                   && isAccountChainMatched
                   && isAccountChannelMatched
                   && isAccountClassificationMatched
                   && isAccountRegionMatched
                   && isAccountTierMatched;
        }

        /// <summary>
        /// Keeps, in input order, the items whose account criteria match the user. A null user
        /// yields an empty list, because every item then fails the match.
        /// </summary>
        public IList<WpProductTradeAgreementItem> GetProductTradeAgreementItemsBasedOnUser(
            WpUser user,
            IList<WpProductTradeAgreementItem> productTradeAgreementItems)
        {
            List<WpProductTradeAgreementItem> matchedProductTradeAgreementItems =
                new List<WpProductTradeAgreementItem>();

            foreach (WpProductTradeAgreementItem productTradeAgreementItem in productTradeAgreementItems)
            {
                bool isUserMatched = IsProductTradeAgreementUserMatched(user, productTradeAgreementItem);

                if (isUserMatched)
                {
                    matchedProductTradeAgreementItems.Add(productTradeAgreementItem);
                }
            }

            return matchedProductTradeAgreementItems;
        }

        /// <summary>
        /// Applies a discount string as a chain of signed segments to the price and rebuilds the
        /// item's Discounts list as a side effect. A '+' segment lowers the price and a '-' segment
        /// raises it. Each segment's amount is computed by GetAbsolutePrice from the running
        /// result, so later segments apply to the already adjusted price.
        /// </summary>
        private decimal? GetPriceBasedOnTradeAgreementDiscount(
            decimal price,
            WpProductTradeAgreementItem productTradeAgreementItem)
        {
            char plusCharacter = char.Parse("+");
            char minusCharacter = char.Parse("-");
            char[] characters = { plusCharacter, minusCharacter };
            string operatorRegex = "[+]|[-]";
            Regex operatorRegexObj = new Regex(operatorRegex);

            List<string> operators = new List<string>();
            WpProductTradeAgreementData tradeAgreementData =
                productTradeAgreementItem.TradeAgreementData;
            // An empty or null discount becomes "0", so the string always has a first character to
            // inspect.
            string discountString = string.IsNullOrEmpty(tradeAgreementData.Discount) ? "0" : tradeAgreementData.Discount;

            string firstChar = discountString[0].ToString();
            bool isFirstCharNotAnOperator = operatorRegexObj.IsMatch(firstChar) == false;
            // With no leading sign, the first segment is taken as a '+'. This keeps the operator
            // list the same length as the segment list. Example: "5-2" gives segments ["5", "2"]
            // and operators ["+", "-"].
            if (isFirstCharNotAnOperator)
            {
                operators.Add("+");
            }

            // Splitting on both signs drops them. The signs are recovered separately, in order, by
            // the regex match loop below.
            string[] discountStrings = discountString.Split(characters);
            // Example: "-3" splits to ["", "3"]. After the skip it is ["3"], and the match loop
            // supplies the single operator "-".
            if (!isFirstCharNotAnOperator)
            {
                // A leading sign leaves an empty first segment that has no value of its own.
                discountStrings = discountStrings.Skip(1).ToArray();
            }

            int count = discountStrings.Length;
            // With no segments left, null is returned instead of a price.
            if (count == 0)
            {
                return default;
            }

            foreach (Match match in Regex.Matches(discountString, operatorRegex))
            {
                operators.Add(match.Value);
            }

            decimal resultPrice = price;
            // The item's previous discounts are cleared on every call. Only '+' segments whose
            // parsed value is above zero are recorded again, so '-' surcharges never appear in
            // Discounts.
            tradeAgreementData.Discounts.Clear();

            for (int i = 0; i < count; i++)
            {
                bool isPlusOperator = operators[i].Contains("+");
                if (isPlusOperator)
                {
                    resultPrice -= GetAbsolutePrice(resultPrice, discountStrings[i]);

                    Discount discount = GetDiscountFromTradeAgreementPriceString(discountStrings[i]);
                    bool hasDiscountValue = discount.Value > decimal.Zero;
                    if (hasDiscountValue)
                    {
                        tradeAgreementData.Discounts.Add(discount);
                    }
                }

                bool isMinusOperator = operators[i].Contains("-");
                if (isMinusOperator)
                {
                    resultPrice += GetAbsolutePrice(resultPrice, discountStrings[i]);
                }
            }

            return resultPrice;
        }

        /// <summary>
        /// Builds a price book row from a variation. The base price comes from
        /// GetVariationBasePrice. In regular-price-only mode the sale price and sale dates are left
        /// null, so only the regular price carries over.
        /// </summary>
        public WpPriceBookItem ToPriceBookItem(
            WpProduct product,
            WpVariation variation,
            bool isRegularPriceOnly = false)
        {
            if (isRegularPriceOnly)
            {
                WpPriceBookItem regularPriceItemResult = new WpPriceBookItem()
                {
                    ProductId = product.Id,
                    VariationId = variation.Id,
                    UnitPrice = GetVariationBasePrice(variation),
                    SaleUnitPrice = null,
                    StartDate = null,
                    EndDate = null
                };

                return regularPriceItemResult;
            }

            WpPriceBookItem result = new WpPriceBookItem()
            {
                ProductId = product.Id,
                VariationId = variation.Id,
                UnitPrice = GetVariationBasePrice(variation),
                SaleUnitPrice = variation.SalePrice,
                StartDate = variation.DateOnSaleFrom,
                EndDate = variation.DateOnSaleTo
            };

            return result;
        }

        /// <summary>
        /// Turns a price book row into a trade agreement item with a quantity condition, so it can
        /// go through the same filtering as real agreements. IsFromPriceBook is set, AccountId
        /// takes the row's user and AccountTier its price tag, so user matching and price-book
        /// exclusion both apply to it.
        /// </summary>
        public WpProductTradeAgreementItem ToProductTradeAgreementItem(
            WpPriceBookItem priceBookItem)
        {
            // decimal.ToString uses the current culture, so the base price string follows that
            // culture's number format.
            string basePriceString = priceBookItem.UnitPrice.ToString();
            WpProductTradeAgreementData ptaData = new WpProductTradeAgreementData()
            {
                BasePrice = basePriceString,
                OriginalPrice = priceBookItem.UnitPrice,
                UnitPrice = priceBookItem.SaleUnitPrice,
                ConditionMode = "quantity",
                ConditionValue = priceBookItem.Quantity
            };

            WpProductTradeAgreementItem result = new WpProductTradeAgreementItem()
            {
                ProductId = priceBookItem.ProductId,
                VariationId = priceBookItem.VariationId,
                IsFromPriceBook = true,
                AccountId = priceBookItem.UserId,
                AccountTier = priceBookItem.PriceTag,
                StartDate = priceBookItem.StartDate,
                EndDate = priceBookItem.EndDate,
                TradeAgreementData = ptaData
            };

            return result;
        }

        /// <summary>
        /// Builds the computed price record for an item. The original price becomes UnitPrice and
        /// the effective price becomes SaleUnitPrice. The trigger value is the quantity from the
        /// dependent model, while PriceConditionValue keeps the item's threshold.
        /// </summary>
        private WpTradeAgreementPrice ToTradeAgreementPrice(
            TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel,
            WpProductTradeAgreementItem productTradeAgreementItem)
        {
            int id = productTradeAgreementItem.Id;
            WpProductTradeAgreementData productTradeAgreementData = productTradeAgreementItem.TradeAgreementData;
            decimal originalPrice = productTradeAgreementData.OriginalPrice;
            decimal effectivePrice = productTradeAgreementData.EffectivePrice;
            string conditionMode = productTradeAgreementData.ConditionMode;
            decimal conditionValue = productTradeAgreementData.ConditionValue;
            // The reference to the item's Discounts list is copied, not its contents. Later
            // rebuilds of that list by the discount parser are seen through the price too.
            IList<Discount> discounts = productTradeAgreementData.Discounts;
            bool isFromPriceBook = productTradeAgreementItem.IsFromPriceBook;
            bool isTaxExclusionCalculated = productTradeAgreementData.IsTaxExclusionCalculated;
            decimal quantity = tradeAgreementDependentVariableModel.Quantity;

            bool hasGroup = string.IsNullOrEmpty(productTradeAgreementItem.ProductGroup) == false;
            bool isMixedGroupType = productTradeAgreementItem.IsMixedGroupType;
            // An item counts as a cross-line-item rule when it belongs to a named product group or
            // is a mixed-group type.
            bool isFromCrossLineItemRule = hasGroup || isMixedGroupType;

            WpTradeAgreementPrice result = new WpTradeAgreementPrice()
            {
                UnitPrice = originalPrice,
                SaleUnitPrice = effectivePrice,
                StartDate = productTradeAgreementItem.StartDate,
                EndDate = productTradeAgreementItem.EndDate,
                PriceConditionMode = conditionMode,
                PriceConditionValue = conditionValue,
                TradeAgreementItemId = id,
                Discounts = discounts,
                IsFromPriceBook = isFromPriceBook,
                IsTaxExclusionCalculated = isTaxExclusionCalculated,
                IsFromCrossLineItemRule = isFromCrossLineItemRule,
                CurrentPriceConditionTriggerValue = quantity
            };

            return result;
        }

        /// <summary>
        /// Maps each item to a table-rate row, one for one, in input order.
        /// </summary>
        private List<WpProductTableRatePricingItem> ToProductTableRatePricingItem(
            IList<WpProductTradeAgreementItem> productTradeAgreementItems)
        {
            List<WpProductTableRatePricingItem> result = new List<WpProductTableRatePricingItem>();
            foreach (WpProductTradeAgreementItem item in productTradeAgreementItems)
            {
                WpProductTableRatePricingItem productTableRatePricingItem = ToProductTableRatePricingItem(item);
                result.Add(productTableRatePricingItem);
            }

            return result;
        }

        /// <summary>
        /// Copies the item's group, incoterm, precedence and trade agreement data into a table-rate
        /// row. The data's original and effective prices become UnitPrice and SaleUnitPrice.
        /// Discounts shares the item's list reference.
        /// </summary>
        private WpProductTableRatePricingItem ToProductTableRatePricingItem(
            WpProductTradeAgreementItem productTradeAgreementItem)
        {
            bool isMixedGroupType = productTradeAgreementItem.IsMixedGroupType;
            int id = productTradeAgreementItem.Id;
            string productGroup = productTradeAgreementItem.ProductGroup;
            string incotermType = productTradeAgreementItem.IncotermType;
            string incotermFrom = productTradeAgreementItem.IncotermFrom;
            string incotermTo = productTradeAgreementItem.IncotermTo;
            int precedenceLevel = productTradeAgreementItem.EffectivePrecedenceLevel;

            WpProductTradeAgreementData productTradeAgreementData = productTradeAgreementItem.TradeAgreementData;
            string basePriceString = productTradeAgreementData.BasePrice;
            bool hasBasePriceString = productTradeAgreementData.HasBasePrice;
            decimal originalPrice = productTradeAgreementData.OriginalPrice;
            decimal effectivePrice = productTradeAgreementData.EffectivePrice;
            string conditionMode = productTradeAgreementData.ConditionMode;
            decimal conditionValue = productTradeAgreementData.ConditionValue;
            IList<Discount> discounts = productTradeAgreementData.Discounts;
            string discountType = productTradeAgreementData.DiscountType;
            string discount = productTradeAgreementData.Discount;

            WpProductTableRatePricingItem result = new WpProductTableRatePricingItem()
            {
                ProductGroup = productGroup,
                UnitPrice = originalPrice,
                SaleUnitPrice = effectivePrice,
                IsPartOfMixedGroup = isMixedGroupType,
                ConditionMode = conditionMode,
                ConditionValue = conditionValue,
                PriceType = discountType,
                Discounts = discounts,
                DiscountValueString = discount,
                IncotermType = incotermType,
                IncotermFrom = incotermFrom,
                IncotermTo = incotermTo,
                EffectivePrecedenceLevel = precedenceLevel,
                TradeAgreementItemId = id,
                BasePrice = basePriceString,
                HasBasePrice = hasBasePriceString
            };

            return result;
        }

        /// <summary>
        /// Starts from the plain item mapping, then overwrites the price fields with those of a
        /// computed price. ConditionValue becomes the price's current trigger value, such as the
        /// cart quantity, instead of the item's threshold.
        /// </summary>
        private WpProductTableRatePricingItem ToProductTableRatePricingItem(
            WpProductTradeAgreementItem productTradeAgreementItem,
            WpTradeAgreementPrice productTradeAgreementPrice)
        {
            WpProductTableRatePricingItem result = ToProductTableRatePricingItem(productTradeAgreementItem);

            string basePriceString = productTradeAgreementPrice.BasePrice;
            bool hasBasePriceString = productTradeAgreementPrice.HasBasePrice;
            decimal originalPrice = productTradeAgreementPrice.UnitPrice;
            decimal? effectivePrice = productTradeAgreementPrice.SaleUnitPrice;
            decimal conditionValue = productTradeAgreementPrice.CurrentPriceConditionTriggerValue;

            result.UnitPrice = originalPrice;
            result.SaleUnitPrice = effectivePrice;
            result.BasePrice = basePriceString;
            result.HasBasePrice = hasBasePriceString;
            result.ConditionValue = conditionValue;

            return result;
        }

        /// <summary>
        /// Only a variable product view model fills the model. Any other catalog item gives an
        /// empty model. Quantity is never set here, and the user comes from the view model's
        /// selected user.
        /// </summary>
        public TradeAgreementDependentVariableModel ToTradeAgreementDependentVariableModel(
            CatalogProductItemViewModel catalogProductItemViewModel)
        {
            TradeAgreementDependentVariableModel result = new TradeAgreementDependentVariableModel();

            if (catalogProductItemViewModel is CatalogVariableProductItemViewModel productViewModel)
            {
                WpProduct product = productViewModel.Product;
                WpVariation variation = productViewModel.SelectedVariation;
                WpUser selectedUser = productViewModel.SelectedUser;
                TradeAgreementValidationModel tradeAgreementValidationModel = productViewModel.TradeAgreementValidationModel;
                // Document-level and line-item-level incoterms are both resolved from the
                // validation model, so later validation can compare items against either.
                IncotermModel incotermModelAtDocumentLevel = GetIncotermFromDocumentLevel(tradeAgreementValidationModel);
                IncotermModel incotermModelAtLineItemLevel = GetIncotermFromLineItemLevel(tradeAgreementValidationModel);

                result.Product = product;
                result.Variation = variation;
                result.User = selectedUser;
                result.SelectedDocumentIncoterm = incotermModelAtDocumentLevel;
                result.SelectedLineItemIncoterm = incotermModelAtLineItemLevel;
            }

            return result;
        }

        /// <summary>
        /// Unlike the catalog overload, this one carries the line item's quantity and takes the
        /// user from the session's selected customer rather than from the view model.
        /// </summary>
        public TradeAgreementDependentVariableModel ToTradeAgreementDependentVariableModel(
            ILineItemViewModel lineItemViewModel)
        {
            WpProduct product = lineItemViewModel.Product;
            WpVariation variation = lineItemViewModel.SelectedVariation;
            decimal quantity = lineItemViewModel.Quantity;

            TradeAgreementValidationModel tradeAgreementValidationModel =
                lineItemViewModel.TradeAgreementValidationModel;
            IncotermModel incotermModelAtDocumentLevel = GetIncotermFromDocumentLevel(
                tradeAgreementValidationModel);
            IncotermModel incotermModelAtLineItemLevel =
                GetIncotermFromLineItemLevel(tradeAgreementValidationModel);
            WpUser user = _session.SelectedCustomer;

            TradeAgreementDependentVariableModel result = new TradeAgreementDependentVariableModel()
            {
                Product = product,
                Variation = variation,
                Quantity = quantity,
                SelectedDocumentIncoterm = incotermModelAtDocumentLevel,
                SelectedLineItemIncoterm = incotermModelAtLineItemLevel,
                User = user
            };

            return result;
        }

        /// <summary>
        /// Wraps each cart item with the same relationship type and optional volume pricing type,
        /// keeping cart order.
        /// </summary>
        private IList<CartItemRelatedItemModel> ToCartItemRelatedItemModels(
            IList<CartItemViewModel> cartItems,
            CartItemRelationshipType cartItemRelationshipType,
            TradeAgreementVolumePricingType? tradeAgreementVolumePricingType = default)
        {
            List<CartItemRelatedItemModel> result = new List<CartItemRelatedItemModel>();

            foreach (CartItemViewModel cartItem in cartItems)
            {
                CartItemRelatedItemModel cartItemRelatedItemModel = ToCartItemRelatedItemModel(
                    cartItem,
                    cartItemRelationshipType,
                    tradeAgreementVolumePricingType);

                result.Add(cartItemRelatedItemModel);
            }

            return result;
        }

        /// <summary>
        /// Keeps both the cart item and its index number, so callers can refer back to the item's
        /// position in the cart.
        /// </summary>
        private CartItemRelatedItemModel ToCartItemRelatedItemModel(
            CartItemViewModel cartItem,
            CartItemRelationshipType cartItemRelationshipType,
            TradeAgreementVolumePricingType? tradeAgreementVolumePricingType = default)
        {
            CartItemRelatedItemModel result = new CartItemRelatedItemModel()
            {
                CartItemIndex = cartItem.IndexNumber,
                CartItem = cartItem,
                CartItemRelationshipType = cartItemRelationshipType,
                TradeAgreementVolumePricingType = tradeAgreementVolumePricingType
            };

            return result;
        }

        /// <summary>
        /// Copies the item's three incoterm fields into a new model, for comparison with the
        /// incoterm selected on a cart item.
        /// </summary>
        private IncotermModel ToIncotermModel(
            WpProductTradeAgreementItem productTradeAgreementItem)
        {
            IncotermModel result = new IncotermModel()
            {
                IncotermType = productTradeAgreementItem.IncotermType,
                IncotermFrom = productTradeAgreementItem.IncotermFrom,
                IncotermTo = productTradeAgreementItem.IncotermTo
            };

            return result;
        }

        /// <summary>
        /// Resolves a cart item's incoterm in order: the incoterm selected on the line item, then
        /// the one selected for the document, then the cart item's own fields. Null is returned
        /// when the item has no validation model.
        /// </summary>
        private IncotermModel ToIncotermModel(
            CartItemViewModel cartItemViewModel)
        {
            TradeAgreementValidationModel tradeAgreementValidationModel =
                cartItemViewModel.TradeAgreementValidationModel;
            if (tradeAgreementValidationModel == null)
            {
                return null;
            }

            // Each branch copies the fields into a new model, so later changes to the result do
            // not touch the validation model's selections.
            if (tradeAgreementValidationModel.SelectedIncotermFromLineItem != null)
            {
                return new IncotermModel()
                {
                    IncotermType = tradeAgreementValidationModel.SelectedIncotermFromLineItem.IncotermType,
                    IncotermFrom = tradeAgreementValidationModel.SelectedIncotermFromLineItem.IncotermFrom,
                    IncotermTo = tradeAgreementValidationModel.SelectedIncotermFromLineItem.IncotermTo
                };
            }

            if (tradeAgreementValidationModel.SelectedIncoterm != null)
            {
                return new IncotermModel()
                {
                    IncotermType = tradeAgreementValidationModel.SelectedIncoterm.IncotermType,
                    IncotermFrom = tradeAgreementValidationModel.SelectedIncoterm.IncotermFrom,
                    IncotermTo = tradeAgreementValidationModel.SelectedIncoterm.IncotermTo
                };
            }

            return new IncotermModel()
            {
                IncotermType = cartItemViewModel.IncotermType,
                IncotermFrom = cartItemViewModel.IncotermFrom,
                IncotermTo = cartItemViewModel.IncotermTo
            };
        }

        #endregion
    }
}
