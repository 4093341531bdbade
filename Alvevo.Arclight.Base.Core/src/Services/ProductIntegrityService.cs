/*
 * Selects variations and attributes of catalog products and annotates products and categories with
 * derived data. GetBaseVariation (the first visible variation whose conversion rate is exactly 1)
 * underpins base-variation filtering and the ShowBaseUomOnly branch of attribute selection.
 * AnnotateProducts first removes, in place, products that have no usable variation, then runs
 * AnnotateProduct on each product that remains. That fills in category ancestors, the reward flag
 * and barcodes, and calls further annotation steps in a fixed order. AnnotateCategories numbers
 * categories by list position before annotating them recursively.
 */
namespace Alvevo.Arclight.Base.Core.Services
{
    using System;
    using Alvevo.Arclight.Base.Core.ExtensionMethods;
    using System.Collections.Generic;
    using System.Linq;
    using Alvevo.Arclight.Base.Core.Models.WordPress;
    using Alvevo.Arclight.Base.Core.Models.Alvevo;
    using HtmlAgilityPack;
    using MoreLinq;
    using System.Security.Cryptography;
    using Alvevo.Arclight.Base.Core.Models.Alvevo.ProductPriceHistory;
    using Alvevo.Arclight.Base.Core.Models;
    using Alvevo.Arclight.Base.Core.Services.ProductPriceHistory;

    public partial class ProductIntegrityService : IProductIntegrityService
    {
        /// <summary>
        /// The standard "N2" numeric format, so 1234.5 displays as 1,234.50 under an English
        /// culture.
        /// </summary>
        public const string PriceDisplayFormat = "N2";
        private const string DiscountSeparator = " ";
        private const string DiscountJoin = "+";
        /// <summary>
        /// Composite format strings for discount labels, so string.Format(DiscountPercentFormat,
        /// 10) gives "-10%". The total formats take two arguments placed side by side.
        /// </summary>
        private const string DiscountPercentFormat = "-{0}%";
        private const string DiscountPercentFormatWithoutMathOperator = "{0}%";
        private const string DiscountTotalFormat = "-{0}{1}";
        private const string DiscountTotalFormatWithoutMathOperator = "{0}{1}";

        private readonly IAppConfigurationService _appConfiguration;
        private readonly ISettingsService _settings;
        private readonly ITaxService _tax;
        private readonly ITradeAgreementService _tradeAgreementService;
        private readonly ISessionService _sessionService;
        private readonly ILineItemDiscountService _lineItemDiscountService;
        private readonly ITradeAgreementV2Service _tradeAgreementV2Service;
        private readonly IProductPriceHistoryService _productPriceHistoryService;

        public ProductIntegrityService(
            IAppConfigurationService appConfiguration,
            ISettingsService settings,
            ITaxService tax,
            ITradeAgreementService tradeAgreementService,
            ISessionService sessionService,
            ILineItemDiscountService lineItemDiscountService,
            ITradeAgreementV2Service tradeAgreementV2Service,
            IProductPriceHistoryService productPriceHistoryService)
        {
            _appConfiguration = appConfiguration;
            _settings = settings;
            _tax = tax;
            _tradeAgreementService = tradeAgreementService;
            _sessionService = sessionService;
            _lineItemDiscountService = lineItemDiscountService;
            _tradeAgreementV2Service = tradeAgreementV2Service;
            _productPriceHistoryService = productPriceHistoryService;
        }

        /// <summary>
        /// Bundles and composites have no base variation, and a null Variations list also yields
        /// null. Otherwise the first visible variation with a conversion rate of 1 is returned, in
        /// list order.
        /// </summary>
        public WpVariation GetBaseVariation(WpProduct product)
        {
            if (product.IsBundleOrComposite)
            {
                return null;
            }

            return product.Variations?.FirstOrDefault(v => v.IsVisible && v.ConversionRate == 1);
        }

        public bool IsVariationBaseVariation(WpProduct product, int variationId)
        {
            if (product.IsBundleOrComposite)
            {
                return false;
            }

            // Uses the same selection rule as GetBaseVariation. When no base variation exists, the
            // id is null, which compares unequal to every int, so the method returns false.
            var baseVariationId = product.Variations?.FirstOrDefault(v => v.IsVisible && v.ConversionRate == 1)?.Id;
            return baseVariationId == variationId;
        }

        /// <summary>
        /// Builds a new list and leaves the input untouched. It keeps only products for which
        /// GetBaseVariation finds a variation, so bundles and composites are always dropped.
        /// </summary>
        public IList<WpProduct> FilterProductsWithBaseVariation(IList<WpProduct> products)
        {
            var resultProducts = new List<WpProduct>();
            foreach (var product in products)
            {
                var baseVariation = GetBaseVariation(product);
                if (baseVariation != null)
                {
                    resultProducts.Add(product);
                }
            }

            return resultProducts;
        }

        /// <summary>
        /// With an attribute name, returns the first variation carrying an attribute of that name
        /// (case-insensitive) whose option matches the selected option (also case-insensitive),
        /// where null matches null. Without a name, returns the variation with the lowest
        /// EffectivePrice. Non-variable products give null.
        /// </summary>
        public WpVariation GetSelectedVariation(WpProduct product, string attributeOptionName, string selectedAttributeOption)
        {
            if (product == null)
            {
                return null;
            }

            if (product.IsVariable)
            {
                if (!string.IsNullOrEmpty(attributeOptionName))
                {
                    return product.Variations?.FirstOrDefault(v => v.Attributes.Any(a => a.Name.Equals(attributeOptionName, StringComparison.OrdinalIgnoreCase) && (a.Option == null && selectedAttributeOption == null || a.Option != null && a.Option.Equals(selectedAttributeOption, StringComparison.OrdinalIgnoreCase))));
                }

                // Strict less-than keeps the first of equal prices, so prices 5, 3, 3 pick the
                // second variation. An empty Variations list returns the new, blank WpVariation
                // rather than null.
                var minPrice = decimal.MaxValue;
                var defaultVariation = new WpVariation();
                foreach (var variation in product.Variations)
                {
                    var price = variation.EffectivePrice;
                    if (price < minPrice)
                    {
                        minPrice = price;
                        defaultVariation = variation;
                    }
                }

                return defaultVariation;
            }

            return null;
        }

        /// <summary>
        /// Unlike the string-based overload, a null product throws here. Variable products are
        /// matched by variation Id; other products return null.
        /// </summary>
        public WpVariation GetSelectedVariation(WpProduct product, int productVariationId)
        {
            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }
            if (product.IsVariable)
            {
                return product.Variations?.FirstOrDefault(v => v.Id == productVariationId);
            }

            return null;
        }

        public WpProductAttribute GetProductAttributeOfSelectedVariation(WpProduct product, WpVariation variation, bool isPartOfProductPackage = false)
        {
            return GetFirstValidVisibleProductAttribute(product, isPartOfProductPackage, variation);
        }

        public WpProductAttribute GetFirstVisibleProductAttribute(WpProduct product, bool isPartOfProductPackage = false)
        {
            return GetFirstValidVisibleProductAttribute(product, isPartOfProductPackage);
        }

        public string GetDefaultAttributeOption(WpProduct product, WpProductAttribute attribute)
        {
            var defaultAttribute = product.DefaultAttributes?.FirstOrDefault(o => o.Name == attribute.Name);
            if (defaultAttribute != null)
            {
                var defaultOption = attribute.Options?.FirstOrDefault(o => WpProductAttributeOption.NormalizeOption(o) == defaultAttribute.NormalizedOption);
                if (defaultOption != null)
                {
                    return defaultOption;
                }
            }

            return attribute.Options.FirstOrDefault();
        }



        /// <summary>
        /// Package members skip selection and take the first attribute of the selected variation,
        /// or of AllowedVariation, as a single-option attribute that is not flagged IsVariation.
        /// Otherwise the relevant variations are chosen: only the selected one; or only the base
        /// variation when ShowBaseUomOnly is on; or every visible variation with attributes. The
        /// first product attribute, in product order, whose options appear on those variations is
        /// returned with just the matching options. With options ["Box","Each"] and only an "Each"
        /// variation, Options becomes ["Each"].
        /// </summary>
        private WpProductAttribute GetFirstValidVisibleProductAttribute(WpProduct product, bool isPartOfProductPackage = false, WpVariation selectedVariation = null)
        {
            if (product == null) throw new ArgumentNullException(nameof(product));

            var foundValidAttribute = false;
            var variationAttributeId = 0;
            var variationAttributeName = "";

            var variationAttributeOptions = new List<string>();
            IEnumerable<WpVariation> relevantVariations = null;

            // Part of product package always assume that there's variations are setup for the product and just use the first variation
            if (isPartOfProductPackage)
            {
                var attribute = selectedVariation == null ? product.AllowedVariation.Attributes.FirstOrDefault()
                                    : selectedVariation.Attributes.FirstOrDefault();
                variationAttributeOptions.Add(attribute.Option);
                return new WpProductAttribute
                {
                    Id = attribute.Id,
                    Name = attribute.Name,
                    Options = variationAttributeOptions,
                    Visible = true
                };
            }


            // Comparing with true treats a missing settings object anywhere in the chain as false.
            var showBaseUomOnly = _settings.CloudSettings?.SettingsCatalog?.ShowBaseUomOnly == true;

            if (selectedVariation != null)
            {
                relevantVariations = new List<WpVariation> { selectedVariation };
            }
            else if (showBaseUomOnly)
            {
                var baseVariation = GetBaseVariation(product);
                // With ShowBaseUomOnly on and no base variation, relevantVariations stays null and
                // the method returns null.
                if (baseVariation != null)
                {
                    relevantVariations = new List<WpVariation> { baseVariation };
                }
            }
            else
            {
                // Where is deferred, so this filter re-runs for every option enumerated below.
                relevantVariations = product.Variations?.Where(v => v.IsVisible && v.Attributes != null);
            }

            // Loop through product attributes instead of variations so they are in the correct order
            if (product.Attributes != null && relevantVariations != null)
            {
                foreach (var attribute in product.Attributes)
                {
                    if (!WpVariationAttribute.AttributesToIgnore.Contains(attribute.Name) && !attribute.Options.IsNullOrEmpty())
                    {
                        foreach (var option in attribute.Options)
                        {
                            foreach (var variation in relevantVariations)
                            {
                                // An option shared by several relevant variations is added once
                                // per variation, so Options can hold duplicates.
                                var matchingAttributes = variation.Attributes.Where(a => a.Name == attribute.Name && a.Option == option);
                                if (matchingAttributes != null && matchingAttributes.Any())
                                {
                                    variationAttributeId = attribute.Id;
                                    variationAttributeName = attribute.Name;
                                    variationAttributeOptions.AddRange(matchingAttributes.Select(ao => ao.Option));
                                }
                            }
                        }
                    }

                    // The name is only set on a match, so the loop stops after the first attribute
                    // that contributed any option. Later attributes are never merged in.
                    foundValidAttribute = !string.IsNullOrEmpty(variationAttributeName);
                    if (foundValidAttribute)
                    {
                        break;
                    }
                }
            }

            if (!foundValidAttribute) return null;

            var visibleVariationAttribute = new WpProductAttribute
            {
                Id = variationAttributeId,
                Name = variationAttributeName,
                Options = variationAttributeOptions,
                IsVariation = true,
                Visible = true
            };

            return visibleVariationAttribute;
        }

        /// <summary>
        /// Builds one item per visible option that has a matching variation, in the order of
        /// visibleAttributeOptions; options with no match are skipped. Non-variable products and
        /// products without variations give an empty list.
        /// </summary>
        public IList<UomConversionItem> GetUomConversionItemsOfProduct(WpProduct product, IList<string> visibleAttributeOptions, string visibleAttributeOptionName, string selectedAttributeOption)
        {
            var uomConversionItems = new List<Alvevo.Arclight.Base.Core.Models.Alvevo.UomConversionItem>();
            if (!product.IsVariable) return uomConversionItems;

            if (product.IsVariable && product.Variations.IsNullOrEmpty())
                return uomConversionItems;

            // Sorting by ascending conversion rate makes the first match for an option the one
            // with the lowest rate. OrderBy is deferred, so the sort reruns for each option.
            var groupedVariations = product.Variations.OrderBy(variation => variation.ConversionRate);
            // The base unit name is the first attribute option of the product's base variation, or
            // empty when any part is missing.
            var baseUomName = product.GetBaseVariation()?.Attributes?.FirstOrDefault()?.Option ?? string.Empty;

            foreach (var option in visibleAttributeOptions)
            {
                var matchingVariations = groupedVariations?.FirstOrDefault(v => v.Attributes.Any(a => a.Name.Equals(visibleAttributeOptionName, StringComparison.OrdinalIgnoreCase) && a.Option.Equals(option, StringComparison.OrdinalIgnoreCase)));

                if (matchingVariations != null)
                {
                    var value = option;
                    var conversionRateValue = matchingVariations.ConversionRate;
                    // "0.####" drops trailing zeros and rounds to four places, so a rate of 12
                    // with base "Each" gives "12 Each" and 1.23456 gives "1.2346 Each".
                    var conversionRate = conversionRateValue.ToString("0.####") + " " + baseUomName;
                    var uomConversionItem = new Alvevo.Arclight.Base.Core.Models.Alvevo.UomConversionItem(value, conversionRateValue, conversionRate)
                    {
                        IsSelected = selectedAttributeOption == option
                    };

                    uomConversionItems.Add(uomConversionItem);
                }
            }
            return uomConversionItems;
        }

        /// <summary>
        /// Mutates the caller's list: products without usable variations are removed before
        /// annotation. The list must therefore support RemoveAt, which a fixed-size array does not.
        /// </summary>
        public void AnnotateProducts(IList<WpProduct> products, IList<WpCategory> allCategories)
        {
            if (products == null)
            {
                throw new ArgumentNullException(nameof(products));
            }

            if (allCategories == null)
            {
                throw new ArgumentNullException(nameof(allCategories));
            }

            // Filter products that just don't have any variations 
            FilterProducts(products);

            foreach (var product in products)
            {
                AnnotateProduct(product, allCategories);
            }
        }
        
        public void AnnotateProduct(WpProduct product, IList<WpCategory> allCategories)
        {
            try
            {
                // Category ancestors and the reward flag are computed first, followed by barcodes,
                // visibility, stock and composite annotation, in that order.
                UpdateProductAncestorCategoriesAndReward(product, allCategories);

                UpdateProductBarcodes(product);
                
                UpdateProductCatalogVisibility(product);

                AnnotateProductManageStock(product);
                
                AnnotateCompositeProduct(product);

            }
            catch (Exception exception)
            {
                // Any failure is printed through DebugUtils and then rethrown, so the caller still
                // sees it.
                DebugUtils.PrintDebugInfo(exception);
                throw exception;
            }
            
        }

        private void FilterProducts(IList<WpProduct> products)
        {
            // Iterating backwards keeps RemoveAt from shifting indices not yet visited. Removing
            // index 3 of 5 leaves indices 0–2 unchanged.
            for (var index = products.Count - 1; index >= 0; index--)
            {
                var product = products[index];
                if (IsProductWithoutVariations(product))
                {
                    products.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// A product is dropped if it is variable with no variations, or a bundle or composite in
        /// which any member product lacks an AllowedVariation. Missing bundle or composite details
        /// become an empty list, so such products are kept, as are all other types.
        /// </summary>
        private bool IsProductWithoutVariations(WpProduct product)
        {
            if (product.IsVariable)
            {
                return !product.Variations.Any();
            }

            if (product.IsBundle)
            {
                return (product.BundleProductDetails?.BundleProducts?.Select(p => p.Product).ToList()
                                ?? new List<WpProduct>()).Any(p => p.AllowedVariation == null);
            }
            
            if (product.IsComposite)
            {
                return (product.CompositeProductDetails?.CompositeComponents?.SelectMany(p => p.Products).ToList() ?? new List<WpProduct>()).Any(p => p.AllowedVariation == null);
            }

            return false;
        }

        /// <summary>
        /// Starts from 0 as a root id, skips category ids missing from allCategories, and merges
        /// each category's ancestor ids including itself. Distinct keeps first-occurrence order: if
        /// 5 yields [5,2] and 6 yields [6,2], the result is [0,5,2,6].
        /// </summary>
        public IList<int> GetProductAncestors(ProductSummary product, IList<WpCategory> allCategories)
        {
            var combinedAncestorIds = new List<int>() { 0 };

            foreach (var productCategoryId in product.CategoryIds)
            {
                var productCategory = allCategories.FirstOrDefault(c => c.Id == productCategoryId);
                if (productCategory != null)
                {
                    combinedAncestorIds.AddRange(productCategory.GetAncestorIdsIncludingSelf());
                }
            }

            return combinedAncestorIds.Distinct().ToList();
        }

        /// <summary>
        /// Repeats GetProductAncestors' merge and also sets IsReward. The reward check runs on the
        /// undeduplicated list, which is harmless because it only tests membership.
        /// </summary>
        private void UpdateProductAncestorCategoriesAndReward(WpProduct product, IList<WpCategory> allCategories)
        {
            var combinedAncestorIds = new List<int>() { 0 };

            foreach (var productCategoryId in product.CategoryIds)
            {
                var productCategory = allCategories.FirstOrDefault(c => c.Id == productCategoryId);
                if (productCategory != null)
                {
                    combinedAncestorIds.AddRange(productCategory.GetAncestorIdsIncludingSelf());
                }
            }

            // The name comparison is exact and case-sensitive, so only a category named "Rewards"
            // within the product's ancestry makes it a reward.
            var isReward = allCategories.Any(c => combinedAncestorIds.Contains(c.Id) && c.Name == "Rewards");
            product.CategoryAncestorIds = combinedAncestorIds.Distinct().ToList();
            product.IsReward = isReward;
        }

        /// <summary>
        /// Collects the parent barcode and each variation barcode split on commas, then removes
        /// exact duplicates.
        /// </summary>
        private void UpdateProductBarcodes(WpProduct product)
        {
            var barcodes = new List<string>();

            // Add the parent barcode
            if (!product.Barcode.IsNullOrEmpty())
            {
                barcodes.Add(product.Barcode);
            }
            
            // Add the variations barcodes
            if (product.Variations != null && product.Variations.Any())
            {
                foreach (var variation in product.Variations)
                {
                    var variationBarcode = variation.Barcode;
                    if (!string.IsNullOrEmpty(variationBarcode))
                    {
                        // Parts are not trimmed, so "A, B" yields "A" and " B", which count as
                        // distinct from a plain "B".
                        var variationBarcodes = variationBarcode.Split(',');
                        if (variationBarcodes != null && variationBarcodes.Any())
                        {
                            barcodes.AddRange(variationBarcodes);
                        }
                    }
                }
            }
            
            product.Barcodes = barcodes.Distinct().ToList();
        }



        /// <summary>
        /// A null list is ignored silently. Each category's MenuOrder becomes its index, so the
        /// third category gets 2, before recursive annotation starts with null as the second
        /// argument.
        /// </summary>
        public void AnnotateCategories(IList<WpCategory> categories)
        {
            if (categories == null)
            {
                return;
            }

            for (var i = 0; i < categories.Count; i++)
            {
                categories[i].MenuOrder = i;
            }

            AnnotateCategoryRecursively(categories, null);
        }
    }
}
