/*
 * Works out which of a user's license cards applies to a product, maps the license mechanism to a
 * warning colour, builds default prices, lists upcoming volume-pricing tiers, and re-prices cart
 * lines that share volume pricing. UpdateProductPrice picks a line's related items of the two
 * volume-pricing relationship types, narrows them by SKU grouping, and splits them into pooled and
 * excluded lines. Each pooled line is priced at the combined quantity of pooled lines with a
 * matching incoterm, and each excluded line at its own quantity. Both go through
 * UpdatedProductPrice, which asks _tradeAgreementV2Service for the price and writes it onto the
 * line. Settings are read again on every call.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using MoreLinq;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class ProductIntegrityService : IProductIntegrityService
    {
        /// <summary>
        /// Runs a chain of guards, each returning early with a ProductLicenseVariableModel. The
        /// first two pass every input through unchanged, and the later ones clear the expiry date.
        /// For example, product group "A,B" splits into ["A","B"], and a license type whose
        /// PossibleProductGroups contains "B" counts as a match.
        /// </summary>
        public ProductLicenseVariableModel GetProductLicenseExpiryDate(WpUser selectedUser, WpProduct selectedProduct,
            IList<ProductLicenseTypeModel> availableProductLicenses, bool isProductGroupMatch,
            DateTime? productLicenseExpiryDate, ProductLicenseModel selectedProductLicense, ProductLicenseTypeModel selectedProductGroupMatchModel)
        {
            // With the license feature off, the caller's values come back unchanged, including any
            // expiry date passed in.
            if (!_settings.CloudSettings.Product.EnableProductLicense)
            {
                return new ProductLicenseVariableModel()
                {
                    IsProductGroupMatch = isProductGroupMatch,
                    ProductLicenseExpiryDate = productLicenseExpiryDate,
                    SelectedProductLicense = selectedProductLicense,
                    SelectedProductGroupMatchModel = selectedProductGroupMatchModel
                };
            }

            // With no user there are no license cards to inspect, so the inputs are passed through
            // as with the feature off.
            if (selectedUser == null)
            {
                return new ProductLicenseVariableModel()
                {
                    IsProductGroupMatch = isProductGroupMatch,
                    ProductLicenseExpiryDate = productLicenseExpiryDate,
                    SelectedProductLicense = selectedProductLicense,
                    SelectedProductGroupMatchModel = selectedProductGroupMatchModel
                };
            }

            var currentProductGroup = selectedProduct.ProductGroup;
            // Empty entries are dropped, so "A,,B" gives ["A","B"]. A null group gives a null
            // array, but the check below returns first, so the lambdas further down never see a
            // null array.
            var currentProductGroupArray = currentProductGroup?.Split(',', StringSplitOptions.RemoveEmptyEntries);

            // From here on, every early return sets the expiry date to null rather than keeping
            // the caller's value.
            if (string.IsNullOrEmpty(currentProductGroup))
            {
                return new ProductLicenseVariableModel()
                {
                    IsProductGroupMatch = isProductGroupMatch,
                    ProductLicenseExpiryDate = null,
                    SelectedProductLicense = selectedProductLicense,
                    SelectedProductGroupMatchModel = selectedProductGroupMatchModel
                };
            }

            if (availableProductLicenses.IsNullOrEmpty())
            {
                return new ProductLicenseVariableModel()
                {
                    IsProductGroupMatch = isProductGroupMatch,
                    ProductLicenseExpiryDate = null,
                    SelectedProductLicense = selectedProductLicense,
                    SelectedProductGroupMatchModel = selectedProductGroupMatchModel
                };
            }

            // The incoming flag is overwritten here. It is true when any available license type
            // shares at least one group with the product.
            isProductGroupMatch = availableProductLicenses.Any(i =>
            {
                return i.PossibleProductGroups.Any(a => currentProductGroupArray.Contains(a));
            });

            if (!isProductGroupMatch)
            {
                return new ProductLicenseVariableModel()
                {
                    IsProductGroupMatch = isProductGroupMatch,
                    ProductLicenseExpiryDate = null,
                    SelectedProductLicense = selectedProductLicense,
                    SelectedProductGroupMatchModel = selectedProductGroupMatchModel
                };
            }

            // The first matching license type becomes a provisional match. It is replaced below
            // when a license card is chosen.
            selectedProductGroupMatchModel =
                availableProductLicenses.FirstOrDefault(i =>
                    i.PossibleProductGroups.Any(a => currentProductGroupArray.Contains(a)));


            var licenseCards = selectedUser.ProductLicense;

            if (licenseCards.IsNullOrEmpty())
            {
                return new ProductLicenseVariableModel()
                {
                    IsProductGroupMatch = isProductGroupMatch,
                    ProductLicenseExpiryDate = null,
                    SelectedProductLicense = selectedProductLicense,
                    SelectedProductGroupMatchModel = selectedProductGroupMatchModel
                };
            }

            // This is a lazy query, so it is evaluated again by the emptiness check, the Where,
            // the Count and the ordering that follow.
            var groupMatchedProductLicenseCards = licenseCards.Where(i =>
            {
                return i.ProductGroups.Any(a => currentProductGroupArray.Contains(a));
            });

            if (groupMatchedProductLicenseCards.IsNullOrEmpty())
            {
                return new ProductLicenseVariableModel()
                {
                    IsProductGroupMatch = isProductGroupMatch,
                    ProductLicenseExpiryDate = null,
                    SelectedProductLicense = selectedProductLicense,
                    SelectedProductGroupMatchModel = selectedProductGroupMatchModel
                };
            }

            // Cards without an expiry date take no part in the choice.
            var validExpiryProductLicenseCards = groupMatchedProductLicenseCards.Where(i => i.ExpiryDate != null);

            // With several dated cards, the latest expiry wins: cards ending in two and in five
            // months give the five-month card. With exactly one card, that card is used.
            var selectedProductLicenseCard = validExpiryProductLicenseCards.Count() > 1
                ? validExpiryProductLicenseCards.OrderByDescending(i => i.ExpiryDate.Value).FirstOrDefault()
                : validExpiryProductLicenseCards.FirstOrDefault();


            selectedProductLicense = selectedProductLicenseCard;

            // The license type attached to the card takes precedence. Otherwise the available type
            // whose Id equals the card's LicenseTypeId is used, or null if there is none. Either
            // way this replaces the provisional match from the group search.
            selectedProductGroupMatchModel =
                selectedProductLicense.SelectedProductLicenseType ??
                availableProductLicenses.FirstOrDefault(i => i.Id == selectedProductLicense.LicenseTypeId);

            productLicenseExpiryDate = selectedProductLicenseCard.ExpiryDate;

            return new ProductLicenseVariableModel()
            {
                IsProductGroupMatch = isProductGroupMatch,
                ProductLicenseExpiryDate = productLicenseExpiryDate,
                SelectedProductLicense = selectedProductLicense,
                SelectedProductGroupMatchModel = selectedProductGroupMatchModel
            };
        }

        /// <summary>
        /// White is the neutral result for a hidden warning, a missing match model, an empty
        /// mechanism and any unrecognised mechanism. Only the exact, case-sensitive strings "warn"
        /// and "block" produce a warning or danger colour.
        /// </summary>
        public Color GetProductLicenseWarningColor(ProductLicenseTypeModel selectedProductGroupMatchModel,
            bool isProductLicenseWarningVisible)
        {
            if (!isProductLicenseWarningVisible)
            {
                return Color.White;
            }

            if (selectedProductGroupMatchModel == null)
            {
                return Color.White;
            }

            var color = selectedProductGroupMatchModel.Mechanism;

            if (string.IsNullOrEmpty(color))
            {
                return Color.White;
            }
            
            switch (color)
            {
                case "warn":
                    return ColorStyle.WarningColor;
                case "block":
                    return ColorStyle.Danger;
                default:
                    return Color.White;
            }
        }

        /// <summary>
        /// Takes the variation out of the model and prices it with the overload below; nothing else
        /// in the model is used.
        /// </summary>
        public PriceAndTradeAgreementInfo GetDefaultPrice(
            TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, bool returnRegularPriceByDefault = false)
        {
            var wpVariation = tradeAgreementDependentVariableModel.Variation;
            return GetDefaultPrice(wpVariation, returnRegularPriceByDefault);
        }

        public PriceAndTradeAgreementInfo GetDefaultPrice(
            WpVariation variation, bool returnRegularPriceByDefault = false)
        {
            // A missing variation or a null regular price gives 0.
            var price = variation?.RegularPrice ?? 0;

            // With regular price 10 and sale price 8, the default gives Value 10 and SaleValue 8.
            // With returnRegularPriceByDefault set, it gives 10 and 10. Without the flag,
            // SaleValue is null when the variation or its sale price is missing.
            return new PriceAndTradeAgreementInfo()
            {
                Value = price,
                SaleValue = returnRegularPriceByDefault ? price : variation?.SalePrice
            };
        }

        /// <summary>
        /// Only forwards the call; the tiers and their order come from the trade agreement service.
        /// </summary>
        public IList<WpProductTableRatePricingItem> GetAllVolumePricingsForVariationV2(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, bool isMixedGroupCheckedEnabled = false)
        {
            return _tradeAgreementV2Service.GetTradeAgreementVolumePricingsV2(tradeAgreementDependentVariableModel, isMixedGroupCheckedEnabled);
        }

        /// <summary>
        /// Keeps the service's tier order and collects tiers whose ConditionValue is at least the
        /// model's quantity, stopping once the requested count is reached. For example, quantity 5,
        /// tiers at 1, 5, 10 and 20, and a count of 2 give the tiers at 5 and 10.
        /// </summary>
        public IList<WpProductTableRatePricingItem> GetNextVolumePricingsForVariationV2(
            TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, int? requiredVolumePricingInformationCount = null, bool includeCurrentTier = true)
        {
            var wpVariation = tradeAgreementDependentVariableModel.Variation;
            var quantity = tradeAgreementDependentVariableModel.Quantity;
            if (wpVariation == null)
            {
                return new List<WpProductTableRatePricingItem>();
            }

            var currentVariationTradeAgreementId = wpVariation.TradeAgreementItemId;
            // Called without the mixed-group flag, so tiers are fetched with it false.
            var allVolumePricings = GetAllVolumePricingsForVariationV2(tradeAgreementDependentVariableModel);

            if (allVolumePricings.IsNullOrEmpty())
            {
                return new List<WpProductTableRatePricingItem>();
            }

            var nextVolumePricingInformation = new List<WpProductTableRatePricingItem>();

            foreach (var volumePricing in allVolumePricings)
            {
                var conditionValue = volumePricing.ConditionValue;

                // Tiers below the quantity are already passed. A tier equal to the quantity is
                // kept, since that is the tier currently reached.
                if (conditionValue < quantity)
                {
                    continue;
                }

                // With includeCurrentTier off, any tier whose trade agreement item id equals the
                // variation's own is skipped, and skipped tiers do not use up the count.
                if (!includeCurrentTier)
                {
                    var volumePricingTradeAgreementId = volumePricing.TradeAgreementItemId;

                    if (currentVariationTradeAgreementId == volumePricingTradeAgreementId)
                    {
                        continue;
                    }
                }

                nextVolumePricingInformation.Add(volumePricing);

                // A null count means no limit. Otherwise the count is decremented after each added
                // tier, and the loop breaks when it reaches zero.
                if (requiredVolumePricingInformationCount != null)
                {
                    requiredVolumePricingInformationCount--;
                    if (requiredVolumePricingInformationCount == 0)
                    {
                        break;
                    }
                }
            }

            return nextVolumePricingInformation;
        }

        /// <summary>
        /// Delegates the conversion of a line item into a pricing model to the trade agreement
        /// service.
        /// </summary>
        public TradeAgreementDependentVariableModel ToTradeAgreementDependentVariableModel(
            ILineItemViewModel lineItemViewModel)
        {
            return _tradeAgreementV2Service.ToTradeAgreementDependentVariableModel(lineItemViewModel);
        }

        /// <summary>
        /// A manually edited price stops the whole call, so its related lines are not re-priced
        /// through this line either.
        /// </summary>
        public void UpdateProductPrice(CartItemViewModel cartItemViewModel, IList<CartItemViewModel> allCartItemViewModels, bool isCurrentCartItemIncluded = true)
        {
            if (cartItemViewModel.IsPriceEdited)
            {
                return;
            }

            var indexNumber = cartItemViewModel.IndexNumber;
            var cartItemViewModelId = cartItemViewModel.CartItemId;
            var quantity = cartItemViewModel.Quantity;


            // Only these two relationship types take part in volume-pricing recalculation; all
            // other related items are ignored.
            var cartItemTypeForVolumePricingCalculation = new List<CartItemRelationshipType>()
            {
                CartItemRelationshipType.VolumePricing,
                CartItemRelationshipType.ExcludedVolumePricing
            };

            // Called in any-match mode, so an item of either relationship type is kept.
            var relatedCartItemModels = GetRelatedCartItems(cartItemTypeForVolumePricingCalculation,
                cartItemViewModel);

            // When the current line is not to be counted, the related list is taken from the first
            // related line with a different id, as stored on that line's view model. That list is
            // not filtered by relationship type. If no such line or view model exists, the current
            // line's own list is kept.
            if (!isCurrentCartItemIncluded)
            {
                var relatedVolumePricingCartItemThatExcludeCurrentCartItem = relatedCartItemModels
                    .FirstOrDefault(i => i.CartItem.CartItemId != cartItemViewModelId);

                if (relatedVolumePricingCartItemThatExcludeCurrentCartItem != null)
                {
                    var cartItem = allCartItemViewModels.FirstOrDefault(i =>
                        i.CartItemId == relatedVolumePricingCartItemThatExcludeCurrentCartItem.CartItem.CartItemId);

                    if (cartItem != null)
                    {
                        relatedCartItemModels = cartItem.CartItemRelatedModel.RelatedCartItems;
                    }
                }
            }


            // With nothing related, the current line is priced on its own quantity, or left alone
            // when it is excluded.
            if (relatedCartItemModels.IsNullOrEmpty())
            {
                if (!isCurrentCartItemIncluded)
                {
                    return;
                }
                UpdatedProductPrice(cartItemViewModel);
                return;
            }

            // Only related lines of the current line's SKU grouping are priced with it.
            var filteredRelatedCartItemModels =
                GetFilteredRelatedVolumePricingCartItems(cartItemViewModel, relatedCartItemModels);


            var volumePricingHitCartModels = new List<CartItemViewModel>();
            var excludedVolumePricingCartModels = new List<CartItemViewModel>();

            // Chooses whether quantities are added as entered or first converted through the
            // service's conversion rate.
            var isNonBaseUomHandled = _settings.CloudSettings?.Site?.TradeAgreement?.IsNonBaseUomHandled ?? false;

            // Sorts the filtered related entries into pooled lines and excluded lines, each
            // resolved to a live view model.
            foreach (var relatedCartItemModel in filteredRelatedCartItemModels)
            {
                var relatedCartItemIndex = relatedCartItemModel.CartItemIndex;
                var relatedCartItemId = relatedCartItemModel.CartItem.CartItemId;


                //We need to get returned here since the current product is part of the model

                if (relatedCartItemId.Contains(cartItemViewModelId))
                {
                    // The current line is matched by a substring test on its id and is added as
                    // the passed-in view model, not a looked-up one. When excluded it is dropped
                    // from both lists.
                    if (isCurrentCartItemIncluded)
                    {
                        volumePricingHitCartModels.Add(cartItemViewModel);
                    }
                    continue;
                }

                // This lookup also uses a substring test, so the first view model whose id
                // contains the related id is taken.
                var relatedCartItemViewModel =
                    allCartItemViewModels.FirstOrDefault(i => i.CartItemId.Contains(relatedCartItemId));

                // Related entries without a view model in the cart are skipped silently.
                if (relatedCartItemViewModel == null)
                {
                    continue;
                }

                // Excluded lines do not share the pooled quantity and are priced separately after
                // the loop.
                if (relatedCartItemModel.CartItemRelationshipType ==
                    CartItemRelationshipType.ExcludedVolumePricing)
                {
                    excludedVolumePricingCartModels.Add(relatedCartItemViewModel);
                    continue;
                }

                volumePricingHitCartModels.Add(relatedCartItemViewModel);
            }


            // Each pooled line gets its own total: its quantity plus that of every other pooled
            // line with a matching incoterm. For example, with A=3, B=4 and C=5, where only A and
            // B match, A and B are priced at 7 and C at 5.
            foreach (var relatedVolumePricingHitCartItemViewModel in volumePricingHitCartModels)
            {
                decimal quantityToBeAdded = 0;
                if (isNonBaseUomHandled)
                {
                    quantityToBeAdded = GetTotalMatchingQuantityBasedOnIncotermV2(volumePricingHitCartModels,
                        relatedVolumePricingHitCartItemViewModel);
                }
                else
                {
                    quantityToBeAdded = GetTotalMatchingQuantityBasedOnIncoterm(volumePricingHitCartModels,
                        relatedVolumePricingHitCartItemViewModel);
                }

               
                UpdatedProductPrice(relatedVolumePricingHitCartItemViewModel, quantityToBeAdded);
            }

            // Excluded lines are priced with no override, so their price depends only on their own
            // quantity.
            foreach (var excludedVolumePricingCartModel in excludedVolumePricingCartModels)
            {
                UpdatedProductPrice(excludedVolumePricingCartModel);
            }
        }

        /// <summary>
        /// Adds raw quantities with no unit conversion. The line itself is skipped by exact id
        /// equality, unlike the substring tests used when building the list.
        /// </summary>
        private decimal GetTotalMatchingQuantityBasedOnIncoterm(IList<CartItemViewModel>relatedCartItemViewModels,
            CartItemViewModel currentCartItemViewModel)
        {
            var currentCartItemViewModelId = currentCartItemViewModel.CartItemId;
            var quantityToBeConsidered = currentCartItemViewModel.Quantity;
            foreach (var relatedCartItemViewModel in relatedCartItemViewModels)
            {
                var relatedCartItemViewModelId = relatedCartItemViewModel.CartItemId;

                if (currentCartItemViewModelId == relatedCartItemViewModelId)
                {
                    continue;
                }

                if (!_tradeAgreementV2Service.IsIncotermMatched(currentCartItemViewModel,
                    relatedCartItemViewModel))
                {
                    continue;
                }

                quantityToBeConsidered += relatedCartItemViewModel.Quantity;
            }

            return quantityToBeConsidered;
        }

        /// <summary>
        /// Converts the line's own quantity and each matching line's quantity through the service
        /// before adding them. For example, if the service returns 24 for this line and 6 for one
        /// matching line, the total is 30.
        /// </summary>
        private decimal GetTotalMatchingQuantityBasedOnIncotermV2(IList<CartItemViewModel>relatedCartItemViewModels,
            CartItemViewModel currentCartItemViewModel)
        {
            var currentCartItemViewModelId = currentCartItemViewModel.CartItemId;
            var selectedVariation = currentCartItemViewModel.SelectedVariation;
            var quantity = currentCartItemViewModel.Quantity;
            var quantityToBeConsidered = GetVariationQuantityBasedOnConversionRate(selectedVariation, quantity);

            foreach (var relatedCartItemViewModel in relatedCartItemViewModels)
            {
                var relatedCartItemViewModelId = relatedCartItemViewModel.CartItemId;

                if (currentCartItemViewModelId == relatedCartItemViewModelId)
                {
                    continue;
                }


                if (!_tradeAgreementV2Service.IsIncotermMatched(currentCartItemViewModel,
                    relatedCartItemViewModel))
                {
                    continue;
                }

                //We have to convert everything to eaches

                var relatedSelectedVariation = relatedCartItemViewModel.SelectedVariation;
                var relatedQuantity = relatedCartItemViewModel.Quantity;
                var relatedVariationQuantityInEaches = GetVariationQuantityBasedOnConversionRate(relatedSelectedVariation, relatedQuantity);

                quantityToBeConsidered += relatedVariationQuantityInEaches;
            }

            return quantityToBeConsidered;
        }

        /// <summary>
        /// Delegates the unit conversion entirely to the trade agreement service.
        /// </summary>
        private decimal GetVariationQuantityBasedOnConversionRate(WpVariation variation, decimal quantity)
        {
            return _tradeAgreementV2Service.GetVariationQuantityBasedOnConversionRate(variation, quantity);
        }

        /// <summary>
        /// Package parents and manually edited lines are never re-priced here. A non-null quantity
        /// overrides the line's own quantity and marks the price as a pooled, cross-line one.
        /// </summary>
        private void UpdatedProductPrice(CartItemViewModel cartItemViewModel, decimal? quantity = null)
        {
            if (cartItemViewModel.IsPackageParent || cartItemViewModel.IsPriceEdited)
            {
                return;
            }

            var cartItemquantity = cartItemViewModel.Quantity;
            var finalQuantityToTrack = quantity ?? cartItemquantity;
            var specificProductTradeAgreementItem =
                cartItemViewModel.CartItemRelatedModel.SpecificProductTradeAgreementItem;
            var tradeAgreementDependentVariableModel =
                this.ToTradeAgreementDependentVariableModel(cartItemViewModel);
            // The quantity is set after the model is built, so the pooled total, not the line's
            // own quantity, drives the tier lookup.
            tradeAgreementDependentVariableModel.Quantity = finalQuantityToTrack;
            tradeAgreementDependentVariableModel.SpecificProductTradeAgreementItem =
                specificProductTradeAgreementItem;

            var isNonBaseUomHandled = _settings.CloudSettings?.Site?.TradeAgreement?.IsNonBaseUomHandled ?? false;

            if (isNonBaseUomHandled)
            {
                // With the setting on, both flags are true only when a pooled quantity was passed.
                // With it off, the flags keep whatever the conversion set.
                var isCrossLineItemTradeAgreementPrioritized = quantity != null;
                tradeAgreementDependentVariableModel.IsNonBaseUomHandled = tradeAgreementDependentVariableModel.IsCrossLineItemTradeAgreementPrioritized = isCrossLineItemTradeAgreementPrioritized;
            }


            var priceAndTradeAgreementInfo =
                _tradeAgreementV2Service.GetTradeAgreementPriceInfo(tradeAgreementDependentVariableModel, false);

            // The price is written onto the line before UpdateCartLineItem is called, so the
            // update runs after the new price is in place.
            this.AnnotateLineItemPrice(cartItemViewModel, priceAndTradeAgreementInfo);

            cartItemViewModel.UpdateCartLineItem();
        }

        /// <summary>
        /// Entries at the current line's own index are always kept. Other entries are kept only if
        /// they are MixedSku and the line is in a mixed-SKU group, or, for other lines with SKU
        /// separation enabled, if they are SimilarSku. With neither setting, only same-index
        /// entries remain.
        /// </summary>
        private IList<CartItemRelatedItemModel> GetFilteredRelatedVolumePricingCartItems(CartItemViewModel currentCartItemViewModel, IList<CartItemRelatedItemModel> cartItemRelatedItems)
        {
            var isEnableSimilarSkuSeparation = _settings?.CloudSettings?.SettingsCart?.EnableMultipleSameSKUTradeAgreement ?? false;
            var isItemMixedSku = currentCartItemViewModel.IsPartOfMixedSkuGroup;
            var currentCartItemIndex  = currentCartItemViewModel.IndexNumber;
            var filteredItems = new List<CartItemRelatedItemModel>();

            foreach (var cartItemRelatedItem in cartItemRelatedItems)
            {
                if (cartItemRelatedItem.CartItemIndex == currentCartItemIndex)
                {
                    filteredItems.Add(cartItemRelatedItem);
                    continue;
                }

                var tradeAgreementVolumePricingType = cartItemRelatedItem.TradeAgreementVolumePricingType;

                if (isItemMixedSku)
                {
                    if (tradeAgreementVolumePricingType == TradeAgreementVolumePricingType.MixedSku)
                    {
                        filteredItems.Add(cartItemRelatedItem);
                    }
                }
                else if (isEnableSimilarSkuSeparation)
                {
                    if (tradeAgreementVolumePricingType == TradeAgreementVolumePricingType.SimilarSku)
                    {
                        filteredItems.Add(cartItemRelatedItem);
                    }
                }
            }

            return filteredItems;
        }

        /// <summary>
        /// Returns a new list in the stored order, holding only entries whose relationship type
        /// matches any requested type, and an empty list when the line has no related items.
        /// </summary>
        private IList<CartItemRelatedItemModel> GetRelatedCartItems(
            IList<CartItemRelationshipType> cartItemRelationshipTypes,
            CartItemViewModel cartItemViewModel)
        {
            var cartItemRelatedItemModels = new List<CartItemRelatedItemModel>();
            var totalRelatedCartItems = cartItemViewModel.CartItemRelatedModel.RelatedCartItems;

            if (totalRelatedCartItems.IsNullOrEmpty())
            {
                return new List<CartItemRelatedItemModel>();
            }


            foreach (var cartItemRelatedItemModel in totalRelatedCartItems)
            {
                if (!IsCartItemRelationshipTypesMatched(cartItemRelationshipTypes,
                    cartItemRelatedItemModel, false))
                {
                    continue;
                }


                cartItemRelatedItemModels.Add(cartItemRelatedItemModel);
            }

            return cartItemRelatedItemModels;
        }

        /// <summary>
        /// In all-match mode every requested type must match, and in any-match mode one is enough.
        /// An empty type list returns the mode flag itself. Each entry has a single relationship
        /// type, so asking all-match for both volume-pricing types always gives false.
        /// </summary>
        private bool IsCartItemRelationshipTypesMatched(IList<CartItemRelationshipType> cartItemRelationshipTypes,
            CartItemRelatedItemModel cartItemRelatedItemModel, bool isAllMatchingRequired = true)
        {
            foreach (var requiredCartItemRelationshipType in cartItemRelationshipTypes)
            {
                var isMatched = IsCartItemRelationshipTypeMatched(requiredCartItemRelationshipType,
                    cartItemRelatedItemModel);

                if (isAllMatchingRequired && !isMatched)
                {
                    return false;
                }

                if (!isAllMatchingRequired & isMatched)
                {
                    return true;
                }
            }

            return isAllMatchingRequired;
        }

        /// <summary>
        /// Only the two volume-pricing types are recognised; any other requested type never
        /// matches.
        /// </summary>
        private bool IsCartItemRelationshipTypeMatched(CartItemRelationshipType cartItemRelationshipTypes,
            CartItemRelatedItemModel cartItemRelatedItemModel)
        {
            var cartItemRelationshipType = cartItemRelatedItemModel.CartItemRelationshipType;
            switch (cartItemRelationshipTypes)
            {
                case CartItemRelationshipType.VolumePricing:
                    return cartItemRelationshipType == CartItemRelationshipType.VolumePricing;
                case CartItemRelationshipType.ExcludedVolumePricing:
                    return cartItemRelationshipType == CartItemRelationshipType.ExcludedVolumePricing;
                default:
                    return false;
            }
        }
    }
}
