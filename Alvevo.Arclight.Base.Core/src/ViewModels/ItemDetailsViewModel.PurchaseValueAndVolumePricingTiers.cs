/*
 * Builds the purchase-limit and volume-pricing-tier state of the item details screen, choosing a
 * V1 or V2 path through trade-agreement switches at each entry point. The purchase value is the
 * cart's similar-product total plus the trade agreement's already-purchased value, stored in
 * CurrentPurchasedValue and later passed to the trade agreement's purchase-status check. Pricing
 * tiers are fetched, filtered by incoterm, split by condition mode (quantity, volume, weight,
 * subtotal) and wrapped in tier-details view models. These view models fill
 * VolumePricingGroupItems, MixedSkuVolumePricingGroupItems and
 * SelectedVolumePricingTiersDetailsItem, and one of them can be passed on to the mixed SKU
 * catalog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Constants;
using Plugin.Media.Abstractions;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Services;
using Syncfusion.SfChart.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using MoreLinq.Extensions;
using static Alvevo.Arclight.Base.Core.Resources.AppResource;
using Microsoft.AppCenter.Analytics;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class ItemDetailsViewModel : BasePriceViewModelWithResult<ItemDetailsParameter, CartLineItemUpdate>, ILineItemViewModel, IAddToCartContainer, IPriceEditorConsumer
    {
        /// <summary>
        /// Refreshes CurrentPurchasedValue through the V1 or V2 path, depending on
        /// IsTradeAgreementV2Enabled.
        /// </summary>
        private void CalculateCurrentPurchaseValue()
        {
            if (IsTradeAgreementV2Enabled)
            {
                CalculateCurrentPurchaseValueV2();
            }
            else
            {
                CalculateCurrentPurchaseValueV1();
            }
        }

        private void CalculateCurrentPurchaseValueV1()
        {
            // When no purchase limit rule applies, CurrentPurchasedValue keeps its previous value.
            if (HasPurchaseLimitRule)
            {
                // The applied rule's value mode decides what the cart total measures, so both
                // totals use the same unit.
                var cartPurchasedValue = _cart.GetSimilarProductInCartCurrentPurchasedValue(
                    Product.Id,
                    SelectedVisibleAttributeOption,
                    CartName,
                    AppliedPurchaseLimitRule.PurchaseLimitValueMode
                );

                var currentPurchasedValue = _tradeAgreement.GetCurrentPurchasedValue(Product, SelectedVariation?.Id ?? 0);

                // For example, 3 in the cart for similar products plus 5 already purchased under
                // the agreement gives 8.
                CurrentPurchasedValue = cartPurchasedValue + currentPurchasedValue;
            }
        }

        /// <summary>
        /// Returns the line item status from the V1 or V2 check, depending on
        /// IsTradeAgreementV2Enabled.
        /// </summary>
        private async Task<LineItemStatus> CheckAndHandleItemPurchaseStatusAsync(bool isFoc)
        {
            if (IsTradeAgreementV2Enabled)
            {
                return await CheckAndHandleItemPurchaseStatusV2Async(isFoc);
            }
            else
            {
                return await CheckAndHandleItemPurchaseStatusV1Async(isFoc);
            }

        }

        /// <summary>
        /// Returns LineItemStatus.Default unless the trade agreement check gives another status.
        /// </summary>
        private async Task<LineItemStatus> CheckAndHandleItemPurchaseStatusV1Async(bool isFoc)
        {
            LineItemStatus result = LineItemStatus.Default;

            if (!Product.IsComposite)
            {
                // Free-of-charge lines have their own attribute option, so their variation, rule
                // and purchased value are worked out again here instead of reusing
                // CurrentPurchasedValue.
                if (isFoc)
                {
                    var selectedVariation = _productIntegrity.GetSelectedVariation(Product, VisibleAttributeOptionName, FocSelectedVisibleAttributeOption);
                    var appliedPurchaseLimitRule = _tradeAgreement.GetAppliedPurchaseLimitRule(Product, selectedVariation.Id);

                    var cartPurchasedValue = _cart.GetSimilarProductInCartCurrentPurchasedValue(
                        Product.Id,
                        FocSelectedVisibleAttributeOption,
                        CartName,
                        appliedPurchaseLimitRule.PurchaseLimitValueMode
                    );

                    // A missing variation falls back to id 0 for the purchased-value lookup.
                    var currentPurchasedValue = _tradeAgreement.GetCurrentPurchasedValue(Product, selectedVariation?.Id ?? 0);

                    var totalPurchasedValue = cartPurchasedValue + currentPurchasedValue;

                    result = await _tradeAgreement.CheckAndHandleItemPurchaseStatusAsync(totalPurchasedValue, this);
                }
                else
                {
                    // Uses the cached CurrentPurchasedValue, so CalculateCurrentPurchaseValue must
                    // have run after the last selection change for this status to be current.
                    result = await _tradeAgreement.CheckAndHandleItemPurchaseStatusAsync(CurrentPurchasedValue, this);
                }
            }
            else
            {
                // Copies the paid components first and then the free components into one new list,
                // so the check gets both kinds without changing the bound collections.
                var compositeComponentItemViewModels = new List<CompositeComponentItemViewModel>(CompositeComponentItems);
                compositeComponentItemViewModels.AddRange(new List<CompositeComponentItemViewModel>(FreeCompositeComponentItems));

                // Treat each composite component item as a line item
                IEnumerable<ILineItemViewModel> lineItems = compositeComponentItemViewModels.Select(i => i as ILineItemViewModel);

                result = await _tradeAgreement.CheckAndHandleItemPurchaseStatusAsync(CurrentPurchasedValue, this, lineItems.ToList());
            }

            return result;
        }

        /// <summary>
        /// Uses the site-level trade agreement setting from cloud settings, not
        /// IsTradeAgreementV2Enabled, to pick the path; a null anywhere in the settings chain
        /// counts as disabled and leads to V1.
        /// </summary>
        private void UpdateNextTierVolumePricingText(WpProduct product, WpVariation selectedVariation)
        {
            var isTradeAgreementEnabled = Settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled;

            if (isTradeAgreementEnabled == true)
            {
                var tradeAgreementDependentVariableModel = GetTradeAgreementDependentVariableModel();

                UpdateNextTierVolumePricingTextV2(tradeAgreementDependentVariableModel);
            }
            else
            {
                UpdateNextTierVolumePricingTextV1(product, selectedVariation);
            }
        }

        /// <summary>
        /// Tiers are sorted by MinimumQuantity, so every list built below keeps ascending order.
        /// </summary>
        private void UpdateNextTierVolumePricingTextV1(WpProduct product, WpVariation selectedVariation)
        {
            // Reassign new data and update volume pricing data
            var allVolumePricingItem = _productIntegrity.GetAllVolumePricingsForVariation(product, selectedVariation).OrderBy(i => i.MinimumQuantity);

            // Create different volume pricing group if there is any mixed group pricing
            if (allVolumePricingItem.Any(i => i.IsPartOfMixedGroup))
            {
                // Makes one details view model for each product tag that has mixed-group tiers.
                var volumePricingTiersDetails = new ObservableCollection<VolumePricingTiersDetailsItemViewModel>();

                foreach (var tag in product.Tags)
                {
                    var mixedSkuVolumePricing = allVolumePricingItem.Where(i => i.GroupTagId == tag.Id && i.IsPartOfMixedGroup);

                    if (mixedSkuVolumePricing is null)
                        continue;

                    // Incoterm filtering happens inside this overload, so a tag whose tiers are
                    // all filtered out gives null and is skipped.
                    var volumePricingTiersDetail = GetVolumePricingTiersDetailsItemViewModel(mixedSkuVolumePricing, isPartOfMixedGroup: true, TradeAgreementValidationModel, isMixedGroupCheckedEnabled: true);

                    if (volumePricingTiersDetail is null)
                        continue;

                    // Get products that have the current mixed sku group tags
                    var mixedProducts = _productRepository.GetProductsByTagId(CurrentSupplier, tag.Id);

                    // Only products that pass the base-variation filter are offered in the mixed
                    // SKU group.
                    var fullyPrcedProductsWithBaseVariation = _productIntegrity.FilterProductsWithBaseVariation(mixedProducts);

                    volumePricingTiersDetail.MixedSkuProducts = fullyPrcedProductsWithBaseVariation;

                    volumePricingTiersDetail.GroupTagId = tag.Id;

                    volumePricingTiersDetails.Add(volumePricingTiersDetail);
                }

                // In this branch VolumePricingGroupItems is left as it was, and the selected item
                // is the first tag group, or null when no tag produced one.
                MixedSkuVolumePricingGroupItems = volumePricingTiersDetails.ToObservableCollection();

                SelectedVolumePricingTiersDetailsItem = MixedSkuVolumePricingGroupItems.FirstOrDefault();
            }
            else
            {
                // Only tiers that are not part of a mixed group are kept here, and the result is
                // null when none match a known condition mode.
                VolumePricingGroupItems = GetVolumePricingTiersDetailsItemViewModel(allVolumePricingItem, isPartOfMixedGroup: false, TradeAgreementValidationModel, isMixedGroupCheckedEnabled: true);

                SelectedVolumePricingTiersDetailsItem = VolumePricingGroupItems;
            }
        }

        /// <summary>
        /// Works on a shared dependent-variable model: its Quantity and SpecificProductGroup are
        /// set here before each pricing lookup.
        /// </summary>
        private void UpdateNextTierVolumePricingTextV2(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel)
        {

            var product = tradeAgreementDependentVariableModel.Product;

            var selectedVariation = tradeAgreementDependentVariableModel.Variation;

            // Pricing lookups in this method are made for a quantity of 1.
            tradeAgreementDependentVariableModel.Quantity = 1;

            var productGroups = product.ProductGroups;

            // Create different volume pricing group if there is any mixed group pricing (case V2)
            if (product.IsPartOfMixedSkuGroup)
            {
                var volumePricingTiersDetails = new ObservableCollection<VolumePricingTiersDetailsItemViewModel>();

                foreach (var productGroup in productGroups)
                {
                    // Limits the next lookup to this product group, so the returned tiers belong
                    // to one group at a time.
                    tradeAgreementDependentVariableModel.SpecificProductGroup = productGroup;

                    var allVolumePricingItemsV2 = _productIntegrity.GetAllVolumePricingsForVariationV2(tradeAgreementDependentVariableModel);

                    if (!allVolumePricingItemsV2.IsNullOrEmpty())
                    {
                        var mixedSkuVolumePricing = allVolumePricingItemsV2.Where(i => i.IsPartOfMixedGroup && i.ProductGroup.Equals(productGroup));

                        if (mixedSkuVolumePricing.IsNullOrEmpty())
                            continue;

                        // This overload applies no incoterm filter, unlike the V1 path.
                        var volumePricingTiersDetail = GetVolumePricingTiersDetailsItemViewModel(mixedSkuVolumePricing, isPartOfMixedGroup: true);

                        if (volumePricingTiersDetail is null)
                            continue;

                        // Mixed products are looked up by product group and the current validation
                        // model, then narrowed to those with a base variation.
                        var mixedProductsV2 = _productRepository.GetProductsByProductGroup(CurrentSupplier, productGroup, TradeAgreementValidationModel);

                        var fullyPrcedMixedProductsV2 = _productIntegrity.FilterProductsWithBaseVariation(mixedProductsV2);

                        volumePricingTiersDetail.MixedSkuProducts = fullyPrcedMixedProductsV2;

                        volumePricingTiersDetail.ProductGroup = productGroup;

                        volumePricingTiersDetails.Add(volumePricingTiersDetail);
                    }
                }

                // Clears the group restriction so the next-tier lookup below is not limited to the
                // last group of the loop.
                tradeAgreementDependentVariableModel.SpecificProductGroup = null;
                MixedSkuVolumePricingGroupItems = volumePricingTiersDetails;
            }

            // Runs whether or not the product is mixed, so in V2 the selected item is always the
            // regular tier group, which can be null.
            var nextVolumePricingsV2 = _productIntegrity.GetNextVolumePricingsForVariationV2(tradeAgreementDependentVariableModel);

            var volumePricingGroupItemsV2 = GetVolumePricingTiersDetailsItemViewModel(nextVolumePricingsV2);

            VolumePricingGroupItems = volumePricingGroupItemsV2;

            SelectedVolumePricingTiersDetailsItem = VolumePricingGroupItems;
        }

        /// <summary>
        /// Filters by incoterm first, then builds the details with the mixed-group filter;
        /// isMixedGroupCheckedEnabled is not read.
        /// </summary>
        private VolumePricingTiersDetailsItemViewModel GetVolumePricingTiersDetailsItemViewModel(IEnumerable<WpProductTableRatePricingItem> pricingItems, bool isPartOfMixedGroup, TradeAgreementValidationModel tradeAgreementValidationModel, bool isMixedGroupCheckedEnabled = true)
        {
            pricingItems = FilterProductTableRatePricingItemByIncoterm(pricingItems, tradeAgreementValidationModel);

            return GetVolumePricingTiersDetailsItemViewModel(pricingItems, isPartOfMixedGroup);
        }

        /// <summary>
        /// Like the overload above, but keeps mixed and non-mixed tiers alike, because no
        /// mixed-group flag is passed.
        /// </summary>
        private VolumePricingTiersDetailsItemViewModel GetAllVolumePricingTiersDetailsItemViewModel(IEnumerable<WpProductTableRatePricingItem> pricingItems, TradeAgreementValidationModel tradeAgreementValidationModel)
        {
            pricingItems = FilterProductTableRatePricingItemByIncoterm(pricingItems, tradeAgreementValidationModel);

            return GetVolumePricingTiersDetailsItemViewModel(pricingItems);
        }

        /// <summary>
        /// The input is enumerated once for each condition mode and again for
        /// AllVolumePricingItems.
        /// </summary>
        private VolumePricingTiersDetailsItemViewModel GetVolumePricingTiersDetailsItemViewModel(IEnumerable<WpProductTableRatePricingItem> pricingItems, bool? isPartOfMixedGroup = null)
        {
            // The condition strings are compared by exact, case-sensitive equality with each
            // item's ConditionMode, so a tier with any other mode is left out of every list.
            var quantityVolumePricingItems = GetVolumePricingItems("quantity", pricingItems, isPartOfMixedGroup);
            var sizeVolumePricingItems = GetVolumePricingItems("volume", pricingItems, isPartOfMixedGroup);
            var weightVolumePricingItems = GetVolumePricingItems("weight", pricingItems, isPartOfMixedGroup);
            var subtotalVolumePricingItems = GetVolumePricingItems("subtotal", pricingItems, isPartOfMixedGroup);

            var volumePricingListItemViewModels = GetVolumePricingListItemViewModels(
                quantityVolumePricingItems, sizeVolumePricingItems, weightVolumePricingItems, subtotalVolumePricingItems
            );

            // Returns null when no tier matched any of the four modes, including when the input is
            // empty; callers skip or store that null.
            if (volumePricingListItemViewModels.IsNullOrEmpty())
            {
                return null;
            }

            // For example, two quantity tiers and one weight tier give two list groups, Quantity
            // and Weight, while the size and subtotal lists stay empty.
            var volumePricingTiersDetailsItemViewModel = new VolumePricingTiersDetailsItemViewModel
            {
                Parent = this,
                VolumePricingItems = volumePricingListItemViewModels.ToObservableCollection(),
                QuantityVolumePricingItems = quantityVolumePricingItems,
                SizeVolumePricingItems = sizeVolumePricingItems,
                WeightVolumePricingItems = weightVolumePricingItems,
                SubtotalVolumePricingItems = subtotalVolumePricingItems,
                AllVolumePricingItems = pricingItems.ToList(),
                IsMixedSkuPricingGroup = isPartOfMixedGroup.GetValueOrDefault()
            };

            return volumePricingTiersDetailsItemViewModel;
        }

        /// <summary>
        /// Returns a new collection holding the view models of the matching tiers, in input order.
        /// </summary>
        private ObservableCollection<VolumePricingItemViewModel> GetVolumePricingItems(
            string productTableRatePricingItemCondition, IEnumerable<WpProductTableRatePricingItem> pricingItems, bool? isPartOfMixedGroup)
        {
            var volumePricingItems = new ObservableCollection<VolumePricingItemViewModel>();

            foreach (var tableRatePricingItem in pricingItems)
            {
                // Get pricing tier items with the target condition mode
                var conditionMode = tableRatePricingItem.ConditionMode;
                var isTargetConditionMode = productTableRatePricingItemCondition.Equals(conditionMode);

                if (!isTargetConditionMode)
                    continue;

                // Filter volume pricing group by mixed group switch tag
                if (isPartOfMixedGroup.HasValue && tableRatePricingItem.IsPartOfMixedGroup != isPartOfMixedGroup.Value)
                    continue;

                // Every tier uses the product's tax class, whatever variation the tier came from.
                var volumePricingItemViewModel = ToVolumePricingItemViewModel(tableRatePricingItem, Product.TaxClass);

                volumePricingItems.Add(volumePricingItemViewModel);
            }

            return volumePricingItems;
        }

        /// <summary>
        /// Returns a new list in every case; when validation is off or no validation model is
        /// given, all items are kept.
        /// </summary>
        private List<WpProductTableRatePricingItem> FilterProductTableRatePricingItemByIncoterm(
            IEnumerable<WpProductTableRatePricingItem> pricingItems,
            TradeAgreementValidationModel tradeAgreementValidationModel)
        {

            // A named cart decides validation through its document type; without a cart name the
            // view model's TradeAgreementValidationModel property decides it, while filtering
            // below uses the parameter.
            var cartDocumentType = _cart.GetCartDocumentType(CartName);

            var isTradeAgreementValidationEnabled = string.IsNullOrEmpty(CartName)
                ? _tradeAgreement.IsTradeAgreementValidationEnabled(TradeAgreementValidationModel)
                : _tradeAgreement.IsTradeAgreementValidationEnabled(cartDocumentType);

            if (!isTradeAgreementValidationEnabled)
            {
                return pricingItems.ToList();
            }

            var modelResult = new List<WpProductTableRatePricingItem>();

            if (tradeAgreementValidationModel == null)
            {
                return pricingItems.ToList();
            }

            //If item has incoterm selection, we will prioritize that before our models

            var tradeAgreementValidationModelSelectedIncotermFromLineItem = tradeAgreementValidationModel.SelectedIncotermFromLineItem;

            var tradeAgreementValidationModelSelectedIncoterm = tradeAgreementValidationModel.SelectedIncoterm;

            // When neither incoterm is set on an enabled, non-null model, nothing is added and an
            // empty list is returned.
            if (tradeAgreementValidationModelSelectedIncotermFromLineItem != null || tradeAgreementValidationModelSelectedIncoterm != null)
            {
                //////This formatting related to null and empty strings are needed for comparison to be valid.
                //////The former returns null if it's null or empty. The latter returns original value if it's not empty.
                string incotermType = tradeAgreementValidationModelSelectedIncotermFromLineItem != null
                    ? tradeAgreementValidationModelSelectedIncotermFromLineItem.IncotermType
                    : tradeAgreementValidationModelSelectedIncoterm.IncotermType;

                foreach (var priceItem in pricingItems)
                {
                    // Empty and null both become null here, so an empty incoterm matches only
                    // tiers that have none.
                    incotermType = (string.IsNullOrEmpty(incotermType)) ? null : incotermType;

                    // This writes the normalised value back onto the pricing item itself, so
                    // callers holding the same items see empty incoterms turned into null.
                    priceItem.IncotermType = string.IsNullOrEmpty(priceItem.IncotermType) ? null : priceItem.IncotermType;

                    if (priceItem.IncotermType == incotermType)
                    {
                        modelResult.Add(priceItem);
                    }
                }
            }
            return modelResult;
        }

        /// <summary>
        /// Groups are added only for non-empty lists and always in the order quantity, volume,
        /// weight, subtotal, so the screen shows them in that order.
        /// </summary>
        private IList<ItemViewModels.VolumePricingListItemViewModel> GetVolumePricingListItemViewModels(
            IList<VolumePricingItemViewModel> quantityVolumePricingItems, IList<VolumePricingItemViewModel> sizeVolumePricingItems,
            IList<VolumePricingItemViewModel> weightVolumePricingItems, IList<VolumePricingItemViewModel> subtotalVolumePricingItems)
        {
            var volumePricingListItemViewModels = new ObservableCollection<ItemViewModels.VolumePricingListItemViewModel>();

            // Return volume pricing item in secquential order (quantity => size => weight => total)
            if (!quantityVolumePricingItems.IsNullOrEmpty())
            {
                volumePricingListItemViewModels.Add(new ItemViewModels.VolumePricingListItemViewModel
                {
                    VolumePricing = quantityVolumePricingItems.ToObservableCollection(),
                    Name = AppResource.Quantity
                });
            }

            if (!sizeVolumePricingItems.IsNullOrEmpty())
            {
                volumePricingListItemViewModels.Add(new ItemViewModels.VolumePricingListItemViewModel
                {
                    VolumePricing = sizeVolumePricingItems.ToObservableCollection(),
                    Name = AppResource.Volume
                });
            }

            if (!weightVolumePricingItems.IsNullOrEmpty())
            {
                volumePricingListItemViewModels.Add(new ItemViewModels.VolumePricingListItemViewModel
                {
                    VolumePricing = weightVolumePricingItems.ToObservableCollection(),
                    Name = AppResource.Weight
                });
            }

            if (!subtotalVolumePricingItems.IsNullOrEmpty())
            {
                volumePricingListItemViewModels.Add(new ItemViewModels.VolumePricingListItemViewModel
                {
                    VolumePricing = subtotalVolumePricingItems.ToObservableCollection(),
                    Name = AppResource.Subtotal
                });
            }

            return volumePricingListItemViewModels;
        }

        /// <summary>
        /// Builds the tier view model through the V1 or V2 path, depending on
        /// IsTradeAgreementV2Enabled.
        /// </summary>
        private VolumePricingItemViewModel ToVolumePricingItemViewModel(WpProductTableRatePricingItem tableRatePricingItem, string taxClass)
        {
            if (IsTradeAgreementV2Enabled)
            {
                return ToVolumePricingItemViewModelV2(tableRatePricingItem, taxClass);
            }
            else
            {
                return ToVolumePricingItemViewModelV1(tableRatePricingItem, taxClass);
            }
        }

        private VolumePricingItemViewModel ToVolumePricingItemViewModelV1(WpProductTableRatePricingItem tableRatePricingItem, string taxClass)
        {
            // Unit and currency settings are used to format the tier's minimum condition value as
            // readable text.
            var volumeUnit = Settings.SiteMeta.Store.Meta.DimensionUnit;
            var weightUnit = Settings.SiteMeta.Store.Meta.WeightUnit;
            var currencySymbol = Settings.CurrencySymbol;

            var conditionValueText = _tradeAgreement.GetConditionValueUnitString(
                tableRatePricingItem.MinimumConditionValue, tableRatePricingItem.ConditionMode, null, volumeUnit, weightUnit, currencySymbol);

            // The base price used for comparison is the selected variation's price before
            // discount, then its regular price, then 0 if both are missing.
            return new VolumePricingItemViewModel(
                Settings.CurrencySymbol, tableRatePricingItem.MinimumConditionValue, tableRatePricingItem.ConditionMode, tableRatePricingItem.PriceType, taxClass, tableRatePricingItem.EffectiveUnitPrice,
                conditionValueText, SelectedVariation.RegularPriceBeforeDiscount ?? SelectedVariation.RegularPrice.GetValueOrDefault());
        }

        /// <summary>
        /// Shows a loading dialog and opens the mixed SKU catalog with the chosen tier group, the
        /// product's tax class and the current validation model.
        /// </summary>
        private async Task GoToMixSkuAsync(VolumePricingTiersDetailsItemViewModel item)
        {
            Dialog.ShowLoading();

            await Navigation.Navigate<MixedSkuCatalogViewModel, CatalogParameter>(new CatalogParameter
            {
                VolumePricingTiersDetails = item,
                TaxClass = Product.TaxClass,
                TradeAgreementValidationModel = TradeAgreementValidationModel
            });
        }
    }
}
