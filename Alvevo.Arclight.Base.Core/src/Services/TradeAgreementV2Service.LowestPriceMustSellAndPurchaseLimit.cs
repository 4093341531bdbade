/*
 * Works out trade-agreement prices for a product by walking its agreement items. Items are
 * filtered by validation rules and precedence, and the cheapest one among items of similar
 * precedence is kept. It can also re-price against the product's base variation, or apply each
 * item's discount to the lowest base price found first. It strips tax from prices when the store's
 * prices include tax, and sets flags so repeated calls return early. Other members read agreement
 * items for minimum-stock shortfall, must-sell product ids and purchase limits; when a limit would
 * be exceeded, the user is asked through a dialog whether to request approval.
 */
using Acr.UserDialogs;
using Force.DeepCloner;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class TradeAgreementV2Service : ITradeAgreementV2Service
    {
        /// <summary>
        /// Picks one price from items that pass all four validations. An item whose precedence
        /// compares as LowerPriority is ignored. At SimilarPriority a higher effective price is
        /// ignored. Any other result replaces the current pick whatever its price. Example at
        /// similar precedence: items priced 12, 9, 9 give 12, then 9, then the second 9 replaces
        /// the first. Returns null when nothing is taken.
        /// </summary>
        private WpTradeAgreementPrice GetTradeAgreementPriceWithTheLowestEffectivePrice(
            TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel,
            IList<WpProductTradeAgreementItem> productTradeAgreementItems)
        {
            WpTradeAgreementPrice tradeAgreementPrice = null;

            int? previousPriorityLevel = default;
            decimal? previousEffectivePrice = default;

            // Includes SpecificProductTradeAgreementItem; GetLowestTradeAgreementBasePrice uses
            // the same list without it.
            List<TradeAgreementValidationType> mandatoryValidationTypes = new()
            {
                TradeAgreementValidationType.Product,
                TradeAgreementValidationType.PriceConditionMode,
                TradeAgreementValidationType.Incoterm,
                TradeAgreementValidationType.SpecificProductTradeAgreementItem
            };

            foreach (var productTradeAgreementItem in productTradeAgreementItems)
            {
                if (IsTradeAgreementValidationMatched(mandatoryValidationTypes, tradeAgreementDependentVariableModel, productTradeAgreementItem))
                {
                    var itemPriorityLevel = GetTradeAgreementItemEffectivePrecedenceLevel(tradeAgreementDependentVariableModel, productTradeAgreementItem);

                    var itemEffectivePrice = productTradeAgreementItem.TradeAgreementData.EffectivePrice;

                    // Compared against the level of the item last taken; previousPriorityLevel is
                    // still null until an item has been taken.
                    var existingPriorityComparisonResult = GetTradeAgreementPrecedenceLevelComparisonType(itemPriorityLevel, previousPriorityLevel);

                    if (existingPriorityComparisonResult == TradeAgreementPrecedenceLevelComparisonType.LowerPriority)
                    {
                        continue;
                    }

                    // The strict > lets an item with an equal price replace the earlier one, so
                    // among equal prices the last one in list order wins.
                    if (existingPriorityComparisonResult == TradeAgreementPrecedenceLevelComparisonType.SimilarPriority && previousEffectivePrice.HasValue && itemEffectivePrice > previousEffectivePrice)
                    {
                        continue;
                    }

                    // Price, result and level are updated together, so every later comparison is
                    // against the item currently kept.
                    previousEffectivePrice = itemEffectivePrice;
                    tradeAgreementPrice = ToTradeAgreementPrice(tradeAgreementDependentVariableModel, productTradeAgreementItem);
                    previousPriorityLevel = itemPriorityLevel;
                }
            }

            return tradeAgreementPrice;
        }

        /// <summary>
        /// Returns a price evaluated as if the line used the product's base variation, or null when
        /// that is not needed. It runs only when the site setting for non-base units is on, the
        /// given price came from a cross-line-item rule, and the line's variation is not already
        /// the base one.
        /// </summary>
        private WpTradeAgreementPrice GetTradeAgreementPriceBasedOnBaseVariation(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, WpTradeAgreementPrice tradeAgreementPrice,
            bool areBasePriceAndDiscountEvaluatedSeparately = false)
        {
            if (tradeAgreementPrice is null) return null;
            // A missing setting at any level counts as false and ends the method with null.
            var isNonBaseUomHandled = _settings.CloudSettings?.Site?.TradeAgreement?.IsNonBaseUomHandled == true;
            var isPriceDuplicationRequired = tradeAgreementPrice.IsFromCrossLineItemRule;
            if (!isNonBaseUomHandled || !isPriceDuplicationRequired) return null;
            if (IsVariationBaseVariation(tradeAgreementDependentVariableModel)) return null;

            var product = tradeAgreementDependentVariableModel.Product;
            // The model is deep-cloned so that swapping in the base variation leaves the caller's
            // model, and its variation, untouched.
            var virtualTradeAgreementDependentVariableModel = tradeAgreementDependentVariableModel.DeepClone();
            virtualTradeAgreementDependentVariableModel.Variation = product.GetBaseVariation();
            // Agreement items are fetched again for the cloned model, so they match the base
            // variation rather than the line's own one.
            var productTradeAgreementItems = GetProductTradeAgreementItems(virtualTradeAgreementDependentVariableModel, null, true, false);

            // The flag chooses the same evaluation path the caller used for the line's own
            // variation: separate base-price and discount evaluation, or the plain lowest price.
            var tradeAgreementPriceBasedOnBaseVariation = areBasePriceAndDiscountEvaluatedSeparately ? GetTradeAgreementPriceByEvaluatingEachParameterSeparately(virtualTradeAgreementDependentVariableModel, productTradeAgreementItems) : GetLowestTradeAgreementPrice(virtualTradeAgreementDependentVariableModel, productTradeAgreementItems);
            if (tradeAgreementPriceBasedOnBaseVariation is null) return null;

            // The original model, not the clone, is passed here, so the annotation is made against
            // the line's own variation.
            AnnotateTradeAgreementPriceBasedOnConversionRate(tradeAgreementDependentVariableModel, tradeAgreementPriceBasedOnBaseVariation);

            return tradeAgreementPriceBasedOnBaseVariation;
        }

        /// <summary>
        /// Evaluates in two passes. First it finds the lowest base price. Then it applies each
        /// matching item's discount to that base price and picks among the results with the same
        /// precedence and price rules as GetTradeAgreementPriceWithTheLowestEffectivePrice. When no
        /// base price is found, it falls back to that method on the same items.
        /// </summary>
        private WpTradeAgreementPrice GetTradeAgreementPriceByEvaluatingEachParameterSeparately(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel,
            IList<WpProductTradeAgreementItem> productTradeAgreementItems)
        {
            WpTradeAgreementPrice tradeAgreementPrice = null;

            int? previousPriorityLevel = default;
            decimal? previousEffectivePrice = default;

            List<TradeAgreementValidationType> mandatoryValidationTypes = new()
            {
                TradeAgreementValidationType.Product,
                TradeAgreementValidationType.PriceConditionMode,
                TradeAgreementValidationType.Incoterm,
                TradeAgreementValidationType.SpecificProductTradeAgreementItem
            };

            // The base-price search checks only three validations, so an item can supply the base
            // price without passing the SpecificProductTradeAgreementItem check.
            var tradeAgreementLowestBasePriceExtractedFromLowestEffectivePrice = GetLowestTradeAgreementBasePrice(tradeAgreementDependentVariableModel, productTradeAgreementItems);
            if (tradeAgreementLowestBasePriceExtractedFromLowestEffectivePrice is null)
            {
                tradeAgreementPrice = GetTradeAgreementPriceWithTheLowestEffectivePrice(tradeAgreementDependentVariableModel, productTradeAgreementItems);
                return tradeAgreementPrice;
            }

            var tradeAgreementLowestBasePriceItemId = tradeAgreementLowestBasePriceExtractedFromLowestEffectivePrice.TradeAgreementItemId;
            // This base price is fed into every item's discount calculation in the loop below.
            var tradeAgreementLowestBasePrice = tradeAgreementLowestBasePriceExtractedFromLowestEffectivePrice.UnitPrice;

            foreach (var productTradeAgreementItemOriginal in productTradeAgreementItems)
            {
                // Each item is deep-cloned before UpdateTradeAgreementPriceAfterDiscount changes
                // it, so the items in the caller's list keep their own prices.
                var productTradeAgreementItem = productTradeAgreementItemOriginal.DeepClone();

                // Validation runs on the clone. The discount update that follows writes into
                // TradeAgreementData, which is the source of the effective price read below.
                if (IsTradeAgreementValidationMatched(mandatoryValidationTypes, tradeAgreementDependentVariableModel, productTradeAgreementItem))
                {
                    UpdateTradeAgreementPriceAfterDiscount(tradeAgreementLowestBasePrice, productTradeAgreementItem);

                    // Precedence is read from the uncloned item.
                    var itemPriorityLevel = GetTradeAgreementItemEffectivePrecedenceLevel(tradeAgreementDependentVariableModel, productTradeAgreementItemOriginal);

                    var itemEffectivePrice = productTradeAgreementItem.TradeAgreementData.EffectivePrice;

                    var existingPriorityComparisonResult = GetTradeAgreementPrecedenceLevelComparisonType(itemPriorityLevel, previousPriorityLevel);

                    if (existingPriorityComparisonResult == TradeAgreementPrecedenceLevelComparisonType.LowerPriority)
                    {
                        continue;
                    }

                    if (existingPriorityComparisonResult == TradeAgreementPrecedenceLevelComparisonType.SimilarPriority && previousEffectivePrice.HasValue && itemEffectivePrice > previousEffectivePrice)
                    {
                        continue;
                    }

                    previousEffectivePrice = itemEffectivePrice;

                    var tradeAgreementPriceTemp = ToTradeAgreementPrice(tradeAgreementDependentVariableModel, productTradeAgreementItem);
                    // Records which item supplied the base price, so the result carries both the
                    // item that gave the discount and the item that gave the base price.
                    tradeAgreementPriceTemp.TradeAgreementLowestBasePriceItemId = tradeAgreementLowestBasePriceItemId;
                    tradeAgreementPrice = tradeAgreementPriceTemp;

                    previousPriorityLevel = itemPriorityLevel;
                }
            }

            return tradeAgreementPrice;
        }

        /// <summary>
        /// Among items that pass three validations and have a base price, keeps the one with the
        /// lowest OriginalPrice. When prices are equal, the later item wins because only a strictly
        /// greater price is skipped. Returns null when no passing item has a base price.
        /// </summary>
        private WpTradeAgreementPrice GetLowestTradeAgreementBasePrice(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel,
            IList<WpProductTradeAgreementItem> productTradeAgreementItems)
        {
            WpTradeAgreementPrice tradeAgreementPrice = null;

            int? previousPriorityLevel = default;
            decimal? previousPrice = default;

            List<TradeAgreementValidationType> mandatoryValidationTypes = new()
            {
                TradeAgreementValidationType.Product,
                TradeAgreementValidationType.PriceConditionMode,
                TradeAgreementValidationType.Incoterm
            };

            foreach (var productTradeAgreementItem in productTradeAgreementItems)
            {
                if (IsTradeAgreementValidationMatched(mandatoryValidationTypes, tradeAgreementDependentVariableModel, productTradeAgreementItem))
                {
                    var itemPriorityLevel = GetTradeAgreementItemEffectivePrecedenceLevel(tradeAgreementDependentVariableModel, productTradeAgreementItem);

                    if (previousPriorityLevel.HasValue && previousPriorityLevel > itemPriorityLevel)
                    {
                        continue;
                    }

                    // Items without a base price are passed over entirely, so their OriginalPrice
                    // never competes.
                    if (productTradeAgreementItem.TradeAgreementData.HasBasePrice)
                    {
                        // Despite the variable's name, the value compared is OriginalPrice.
                        var tradeAgreementItemPriceAfterDiscount = productTradeAgreementItem.TradeAgreementData.OriginalPrice;

                        if (previousPrice.HasValue && tradeAgreementItemPriceAfterDiscount > previousPrice)
                        {
                            continue;
                        }

                        previousPrice = tradeAgreementItemPriceAfterDiscount;
                        tradeAgreementPrice = ToTradeAgreementPrice(tradeAgreementDependentVariableModel, productTradeAgreementItem);
                    }
                }
            }

            return tradeAgreementPrice;
        }

        /// <summary>
        /// Converts UnitPrice and SaleUnitPrice of a computed price to tax-exclusive values, using
        /// the product's tax class. This happens only when the store says its prices include tax
        /// and the model has both a product and a variation.
        /// </summary>
        private void ExcludeTax(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, WpTradeAgreementPrice tradeAgreementPrice)
        {
            if (tradeAgreementPrice is null) return;

            // A missing setting at any level counts as false, and prices are then left as they
            // are.
            var areProductPricesInclusiveOfTax = _settings.SiteMeta?.Store?.Meta?.AreProductPricesInclusiveOfTax == true;
            if (!areProductPricesInclusiveOfTax) return;

            var product = tradeAgreementDependentVariableModel.Product;
            if (product is null) return;
            // Returns early only when both the product and this price are flagged. A product
            // flagged during an earlier call still lets a fresh, unflagged price object be
            // converted.
            if (product.IsTaxExclusionCalculated && tradeAgreementPrice is not null && tradeAgreementPrice.IsTaxExclusionCalculated) return;
            if (tradeAgreementDependentVariableModel.Variation is null) return;

            var productTaxClass = product.TaxClass;

            tradeAgreementPrice.UnitPrice = _taxService.GetTaxExclusivePrice(tradeAgreementPrice.UnitPrice, productTaxClass);
            tradeAgreementPrice.SaleUnitPrice = _taxService.GetTaxExclusivePrice(tradeAgreementPrice.SaleUnitPrice, productTaxClass);

            // Both flags are set, so a second call with the same product and price returns at the
            // check above instead of removing tax twice.
            product.IsTaxExclusionCalculated = true;
            if (tradeAgreementPrice is not null) tradeAgreementPrice.IsTaxExclusionCalculated = true;
        }

        /// <summary>
        /// Converts OriginalPrice and UnitPrice of one agreement item's data to tax-exclusive
        /// values, under the same store setting as the price overload.
        /// </summary>
        private void ExcludeTax(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, WpProductTradeAgreementItem productTradeAgreementItem)
        {
            if (productTradeAgreementItem is null) return;

            var areProductPricesInclusiveOfTax = _settings.SiteMeta?.Store?.Meta?.AreProductPricesInclusiveOfTax == true;
            if (!areProductPricesInclusiveOfTax) return;

            var product = tradeAgreementDependentVariableModel.Product;
            if (product is null) return;

            var tradeAgreementItemData = productTradeAgreementItem.TradeAgreementData;
            if (tradeAgreementItemData is null) return;

            var isTradeAgreementItemDataTaxExclusionCalculated = tradeAgreementItemData.IsTaxExclusionCalculated;

            // This overload flags only the item's data and never the product. The early return
            // therefore needs the product to have been flagged elsewhere, for example by the price
            // overload.
            if (product.IsTaxExclusionCalculated && isTradeAgreementItemDataTaxExclusionCalculated) return;
            if (tradeAgreementDependentVariableModel.Variation is null) return;

            var productTaxClass = product.TaxClass;

            tradeAgreementItemData.OriginalPrice = _taxService.GetTaxExclusivePrice(tradeAgreementItemData.OriginalPrice, productTaxClass);
            tradeAgreementItemData.UnitPrice = _taxService.GetTaxExclusivePrice(tradeAgreementItemData.UnitPrice, productTaxClass);

            productTradeAgreementItem.TradeAgreementData.IsTaxExclusionCalculated = true;
        }

        /// <summary>
        /// Returns how far the entered stock falls short of the minimum stock holding, never below
        /// zero. Items must have MinimumStockHolding data and pass the product and customer
        /// validations. Each matching item overwrites the result, so the last match in list order
        /// decides it. Zero is returned when the product has no minimum holding or no items.
        /// </summary>
        public decimal GetMinimumStockHoldingQuantity(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, decimal enteredStockQuantity)
        {
            decimal deficiency = default;

            var product = tradeAgreementDependentVariableModel.Product;

            // The product is read without a null check, so the model passed in must carry one.
            if (!product.HasMinimumStockHolding)
            {
                return decimal.Zero;
            }

            var productTradeAgreementItems = product.TradeAgreementItems;
            if (productTradeAgreementItems.IsNullOrEmpty())
            {
                return decimal.Zero;
            }

            List<TradeAgreementValidationType> mandatoryValidationTypes = new()
            {
                TradeAgreementValidationType.Product,
                TradeAgreementValidationType.Customer
            };

            List<TradeAgreementDataType> mandatoryDataTypes = new()
            {
                TradeAgreementDataType.MinimumStockHolding
            };

            foreach (var productTradeAgreementItem in productTradeAgreementItems)
            {
                if (IsTradeAgreementDataTypeMatched(mandatoryDataTypes, productTradeAgreementItem) && IsTradeAgreementValidationMatched(mandatoryValidationTypes, tradeAgreementDependentVariableModel, productTradeAgreementItem))
                {
                    // Example: a minimum of 10 with 4 entered gives 6. A minimum of 10 with 12
                    // entered gives -2, which is clamped to 0 below.
                    var currentDeficiency = productTradeAgreementItem.TradeAgreementData.MinimumStockHoldingValue - enteredStockQuantity;
                    deficiency = currentDeficiency < decimal.Zero ? decimal.Zero : currentDeficiency;
                }
            }

            return deficiency;
        }

        /// <summary>
        /// Returns true as soon as any must-sell agreement has an item with MustSell data that is
        /// in effect by date and passes the customer validation. An empty list, or no such item,
        /// gives false.
        /// </summary>
        public bool IsMustSellCategoryVisibility(IList<ProductTradeAgreement> productTradeAgreements, WpUser user)
        {
            // The model carries only the user, which is all the Customer validation below needs.
            var tradeAgreementDependentVariableModel = new TradeAgreementDependentVariableModel() { User = user };

            List<TradeAgreementValidationType> mandatoryValidationTypes = new()
            {
                TradeAgreementValidationType.Customer
            };

            List<TradeAgreementDataType> mandatoryDataTypes = new()
            {
                TradeAgreementDataType.MustSell
            };

            foreach (var productTradeAgreement in productTradeAgreements)
            {
                if (IsProductTradeAgreementMustSellType(productTradeAgreement))
                {
                    foreach (var productTradeAgreementItem in productTradeAgreement.ProductTradeAgreementItems)
                    {
                        // The checks are joined with &&, so the date and customer checks run only
                        // for items whose data type already matched.
                        if (IsTradeAgreementDataTypeMatched(mandatoryDataTypes, productTradeAgreementItem) && IsTradeAgreementDateEffective(productTradeAgreementItem) && IsTradeAgreementValidationMatched(mandatoryValidationTypes, tradeAgreementDependentVariableModel, productTradeAgreementItem))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Collects the product ids of must-sell items for the supplier, using the same three
        /// checks as IsMustSellCategoryVisibility. Each id appears once, in the order first met. No
        /// agreements gives an empty list.
        /// </summary>
        public IList<int> GetMustSellProductIds(Supplier supplier, WpUser user)
        {
            IList<ProductTradeAgreement> productTradeAgreements = _personalizedCatalogRepository.GetProductTradeAgreements(supplier);

            if (productTradeAgreements.IsNullOrEmpty())
            {
                return new List<int>();
            }

            var tradeAgreementDependentVariableModel = new TradeAgreementDependentVariableModel() { User = user };

            List<TradeAgreementValidationType> mandatoryValidationTypes = new()
            {
                TradeAgreementValidationType.Customer
            };

            List<TradeAgreementDataType> mandatoryDataTypes = new()
            {
                TradeAgreementDataType.MustSell
            };

            List<int> productIds = new();

            foreach (var productTradeAgreement in productTradeAgreements)
            {
                if (IsProductTradeAgreementMustSellType(productTradeAgreement))
                {
                    foreach (var productTradeAgreementItem in productTradeAgreement.ProductTradeAgreementItems)
                    {
                        if (IsTradeAgreementDataTypeMatched(mandatoryDataTypes, productTradeAgreementItem)
                            && IsTradeAgreementDateEffective(productTradeAgreementItem)
                            && IsTradeAgreementValidationMatched(mandatoryValidationTypes, tradeAgreementDependentVariableModel, productTradeAgreementItem))
                        {
                            // A null ProductId becomes 0 and is then skipped, as is any id already
                            // in the list.
                            var productId = productTradeAgreementItem.ProductId.GetValueOrDefault();
                            if (productId != 0 && !productIds.Contains(productId))
                            {
                                productIds.Add(productId);
                            }
                        }
                    }
                }
            }

            return productIds;
        }

        /// <summary>
        /// Checks a line item against its purchase limit. When the limit would be exceeded, it asks
        /// the user whether to request approval. Products without purchase limits, and lines still
        /// within the limit, return LineItemStatus.Default without any dialog.
        /// </summary>
        public async Task<LineItemStatus> CheckAndHandleItemPurchaseStatusAsync(decimal currentPurchasedValue, ILineItemViewModel lineItemViewModel, IList<ILineItemViewModel> allCompositeComponentItems = null)
        {
            var tradeAgreementDependentVariableModel = ToTradeAgreementDependentVariableModel(lineItemViewModel);

            if (tradeAgreementDependentVariableModel.Product.HasPurchaseLimits)
            {
                var isPurchaseLimitExceeded = IsPurchaseLimitExceeded(tradeAgreementDependentVariableModel, lineItemViewModel, currentPurchasedValue, allCompositeComponentItems);

                if (isPurchaseLimitExceeded)
                {
                    // The unit text is built for the limit's mode and placed into the approval
                    // message.
                    var conditionValueUnitString = GetConditionValueUnitString(tradeAgreementDependentVariableModel, lineItemViewModel);

                    var confirmationMessage = string.Format(AppResource.RequestPurchaseLimitApproval, conditionValueUnitString);

                    var isPlaceOrderConfirmationRequired = await _dialogs.ConfirmAsync(confirmationMessage, $"{AppResource.PurchaseLimit} {AppResource.Request}", AppResource.Request);

                    // The user's answer is kept on the line item, so later steps know whether
                    // approval was requested.
                    lineItemViewModel.IsPurchaseLimitApprovalNeeded = isPlaceOrderConfirmationRequired;

                    // Confirming marks the line OutOfPurchaseLimit, pending approval. Declining
                    // marks it PurchaseLimitApprovalRejected.
                    return isPlaceOrderConfirmationRequired ? LineItemStatus.OutOfPurchaseLimit : LineItemStatus.PurchaseLimitApprovalRejected;
                }
            }

            return LineItemStatus.Default;
        }

        /// <summary>
        /// Adds this line's contribution, in the limit's mode, to the amount already purchased, and
        /// compares the total with the limit. Example in quantity mode: limit 10, purchased 7,
        /// quantity 3 gives 10, which is not exceeded; quantity 4 gives 11, which is exceeded. A
        /// null product returns false.
        /// </summary>
        public bool IsPurchaseLimitExceeded(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, ILineItemViewModel itemViewModel, decimal currentPurchasedValue, IList<ILineItemViewModel> allCompositeComponentItems = null)
        {
            var product = tradeAgreementDependentVariableModel.Product;

            if (product is null)
            {
                return false;
            }

            // The running total starts from the value already purchased and grows by the line's
            // amount in the cases below.
            var purchasedValueAfterPlace = currentPurchasedValue;

            var productTradeAgreementPurchaseLimitItem = GetProductTradeAgreementPurchaseLimitItem(tradeAgreementDependentVariableModel);

            var tradeAgreementData = productTradeAgreementPurchaseLimitItem.TradeAgreementData;
            var purchaseLimitMode = tradeAgreementData.PurchaseLimitMode;
            var maximumPurchaseAllowed = tradeAgreementData.PurchaseLimitValue;

            switch (purchaseLimitMode)
            {
                case "quantity":
                    purchasedValueAfterPlace += itemViewModel.Quantity;
                    break;
                case "volume":
                    if (product.IsBundle)
                    {
                        // For a bundle, the contribution is the sum over bundle products of
                        // allowed-variation volume times minimum quantity, multiplied by the line
                        // quantity. Example: parts 2×3 and 1×4 make 10 per bundle, so 2 bundles
                        // add 20. A missing volume or minimum quantity counts as 0.
                        purchasedValueAfterPlace += product.BundleProductDetails.BundleProducts.Sum(i => (i.Product.AllowedVariation?.Volume ?? default) * (i.MinimumQuantity ?? default)) * itemViewModel.Quantity;
                    }
                    else if (product.IsComposite && !allCompositeComponentItems.IsNullOrEmpty())
                    {
                        // For a composite with components, the contribution is each component's
                        // selected volume times its own quantity, summed, then multiplied by the
                        // line quantity.
                        purchasedValueAfterPlace += allCompositeComponentItems.Sum(s => (s.SelectedVariation?.Volume ?? default) * s.Quantity) * itemViewModel.Quantity;
                    }
                    else
                    {
                        // A composite whose component list is null or empty falls through to this
                        // case and uses the line's selected variation.
                        purchasedValueAfterPlace += itemViewModel.SelectedVariation.Volume * itemViewModel.Quantity;
                    }
                    break;
                case "weight":
                    if (product.IsBundle)
                    {
                        // Same rule as the bundle volume case, using weight.
                        purchasedValueAfterPlace += product.BundleProductDetails.BundleProducts.Sum(i => (i.Product.AllowedVariation?.Weight ?? default) * (i.MinimumQuantity ?? default)) * itemViewModel.Quantity;
                    }
                    else if (product.IsComposite && !allCompositeComponentItems.IsNullOrEmpty())
                    {
                        purchasedValueAfterPlace += allCompositeComponentItems.Sum(s => (s.SelectedVariation?.Weight ?? default) * s.Quantity) * itemViewModel.Quantity;
                    }
                    else
                    {
                        // A missing weight counts as 0, so such a line adds nothing in weight
                        // mode.
                        purchasedValueAfterPlace += (itemViewModel.SelectedVariation.Weight ?? default) * itemViewModel.Quantity;
                    }
                    break;
                case "price":
                    // Price mode counts the regular product price times quantity.
                    purchasedValueAfterPlace += itemViewModel.ProductRegularPrice * itemViewModel.Quantity;
                    break;
                // An unknown mode adds nothing, so only the amount already purchased is compared
                // with the limit.
                default:
                    break;
            }

            // The comparison is strict, so reaching the limit exactly is still allowed.
            return purchasedValueAfterPlace > maximumPurchaseAllowed;
        }

        /// <summary>
        /// Returns the sum of GetPurchaseLimit over the line items, or 0 when the model has no
        /// purchase-limit item. Each call starts from the same currentPurchasedValue. Example in
        /// quantity mode: current 5 with quantities 2 and 3 gives (5+2)+(5+3)=15. An empty list
        /// gives 0.
        /// </summary>
        public decimal GetPurchaseLimitForLineItems(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, IList<WpLineItem> lineItems, decimal? currentPurchasedValue = null)
        {
            var productTradeAgreementPurchaseLimitItem = GetProductTradeAgreementPurchaseLimitItem(tradeAgreementDependentVariableModel);

            if (productTradeAgreementPurchaseLimitItem is null)
            {
                return decimal.Zero;
            }

            var purchaseLimitMode = productTradeAgreementPurchaseLimitItem.TradeAgreementData.PurchaseLimitMode;

            decimal remainingLimit = default;

            foreach (var lineItem in lineItems)
            {
                remainingLimit += GetPurchaseLimit(purchaseLimitMode, lineItem, currentPurchasedValue);
            }

            return remainingLimit;
        }

        /// <summary>
        /// Returns one line's total for the model's limit mode: currentPurchasedValue plus the
        /// line's contribution. It returns 0 when the model has no purchase-limit item.
        /// </summary>
        public decimal GetPurchaseLimitForLineItem(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, WpLineItem lineItem, decimal? currentPurchasedValue = default)
        {
            var productTradeAgreementPurchaseLimitItem = GetProductTradeAgreementPurchaseLimitItem(tradeAgreementDependentVariableModel);

            if (productTradeAgreementPurchaseLimitItem is null)
            {
                return decimal.Zero;
            }

            var purchaseLimitMode = productTradeAgreementPurchaseLimitItem.TradeAgreementData.PurchaseLimitMode;

            var remainingLimit = GetPurchaseLimit(purchaseLimitMode, lineItem, currentPurchasedValue);

            return remainingLimit;
        }

        /// <summary>
        /// Adds one line's contribution in the given mode to currentPurchasedValue, or to 0 when
        /// that is null, and returns the total. Example in weight mode: current 2, weight 1.5,
        /// quantity 4 gives 2 + 6 = 8. An unknown mode returns the starting value unchanged.
        /// </summary>
        private decimal GetPurchaseLimit(string productTradeAgreementPurchaseLimitMode, WpLineItem lineItem, decimal? currentPurchasedValue = null)
        {
            var remainingLimit = currentPurchasedValue ?? default;

            var lineItemQuantity = lineItem.Quantity;
            var lineItemVolume = lineItem.Volume;
            var lineItemWeight = lineItem.Weight;
            // Price mode uses the unit price before discount, so discounts do not lower the amount
            // counted against the limit.
            var lineItemPrice = lineItem.GetUnitPriceBeforeDiscount();

            switch (productTradeAgreementPurchaseLimitMode)
            {
                case "quantity":
                    remainingLimit += lineItemQuantity;
                    break;
                case "volume":
                    remainingLimit += lineItemVolume * lineItemQuantity;
                    break;
                case "weight":
                    remainingLimit += lineItemWeight * lineItemQuantity;
                    break;
                case "price":
                    remainingLimit += lineItemPrice * lineItemQuantity;
                    break;
                default:
                    break;
            }

            return remainingLimit;
        }
    }
}
