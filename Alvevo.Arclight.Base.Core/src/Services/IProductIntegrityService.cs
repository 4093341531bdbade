/*
 * Declares the product rules behind variations, stock and pricing. It covers choosing the base or
 * selected variation and its attributes, annotating products and categories, and stock quantities
 * per product, variation and branch. It also validates requested quantities with error text,
 * computes base, regular, dynamic, grouped, bundle and composite prices and volume pricing tiers,
 * builds discount text, and handles batches, product licenses and line item prices. Several
 * members come in pairs overloaded on WpProduct and WpVariation. Others come in V2 forms that read
 * a TradeAgreementDependentVariableModel instead of a product, variation id and quantity.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IProductIntegrityService
    {
        WpVariation GetBaseVariation(WpProduct product);

        /// <summary>
        /// Takes only a variation id, so a caller holding an id can test it without first resolving
        /// the WpVariation.
        /// </summary>
        bool IsVariationBaseVariation(WpProduct product, int variationId);

        IList<WpProduct> FilterProductsWithBaseVariation(IList<WpProduct> products);

        /// <summary>
        /// The two overloads locate the variation differently: this one by an attribute option name
        /// and the selected option value, the next one by variation id.
        /// </summary>
        WpVariation GetSelectedVariation(WpProduct product, string attributeOptionName, string selectedAttributeOption);

        WpVariation GetSelectedVariation(WpProduct product, int productVariationId);

        /// <summary>
        /// isPartOfProductPackage defaults to false here and in GetFirstVisibleProductAttribute, so
        /// ordinary product callers need not pass it.
        /// </summary>
        WpProductAttribute GetProductAttributeOfSelectedVariation(WpProduct product, WpVariation variation, bool isPartOfProductPackage = false);

        WpProductAttribute GetFirstVisibleProductAttribute(WpProduct product, bool isPartOfProductPackage = false);

        string GetDefaultAttributeOption(WpProduct product, WpProductAttribute attribute);

        /// <summary>
        /// The visible options, the option name and the selected option are passed in instead of
        /// being read from the product.
        /// </summary>
        IList<UomConversionItem> GetUomConversionItemsOfProduct(WpProduct product, IList<string> visibleAttributeOptions, string visibleAttributeOptionName, string selectedAttributeOption);

        /// <summary>
        /// AnnotateProduct, AnnotateProducts and GetProductAncestors each take the full category
        /// list, so one loaded list can serve all three.
        /// </summary>
        void AnnotateProduct(WpProduct product, IList<WpCategory> allCategories);

        void AnnotateProducts(IList<WpProduct> products, IList<WpCategory> allCategories);

        /// <summary>
        /// Works on a ProductSummary instead of a WpProduct and returns the ancestors as int ids.
        /// </summary>
        IList<int> GetProductAncestors(ProductSummary product, IList<WpCategory> allCategories);

        void AnnotateCategories(IList<WpCategory> categories);

        /// <summary>
        /// Stock quantities are decimal, so fractional units can be represented. The branch
        /// overloads below take an optional list of branch ids that defaults to null.
        /// </summary>
        decimal GetStockQuantity(WpVariation variation);

        decimal GetStockQuantity(WpProduct product);

        decimal GetStockQuantityBasedOnBranchId(WpProduct product, int branchId, IList<int> branchIdsToShareOverwrite = null);

        decimal GetStockQuantityBasedOnBranchId(WpVariation variation, int branchId, IList<int> branchIdsToShareOverwrite = null);

        /// <summary>
        /// Returns sellable and physical quantities together in one StockQuantityModel. Unlike the
        /// plain branch overloads, branchIdsToShareOverwrite has no default here and must be
        /// passed, even if only as null.
        /// </summary>
        StockQuantityModel GetSellableAndPhysicalStockQuantityBasedOnBranchId(WpProduct product, int branchId, IList<int> branchIdsToShareOverwrite);

        StockQuantityModel GetSellableAndPhysicalStockQuantityBasedOnBranchId(WpVariation variation, int branchId, IList<int> branchIdsToShareOverwrite);

        IList<WpProductInventory> GetAllProductInventoriesForVariation(WpProduct product, int variationId);

        /// <summary>
        /// Every input is a plain value instead of a product, so the caller passes stock figures it
        /// has already resolved. productIsBackorderAllowedIsOverwritten defaults to false.
        /// </summary>
        bool IsRequestedQuantityValid(bool productIsBackorderAllowed, decimal quantity, decimal productStockQuantity, bool isManagedStock, bool isInStock, bool productIsBackorderAllowedIsOverwritten = false);

        Enums.StockStatus GetWholesaleProductStatusStatusBasedOnBranchId(WpProduct product, int branchId, IList<int> branchIdsToShareOverwrite);

        /// <summary>
        /// Batch numbers come back as strings, scoped to one variation and one branch.
        /// </summary>
        IList<string> GetPossibleBatchNumbers(WpVariation variation, int branchId);

        /// <summary>
        /// One overload also takes a cart name.
        /// </summary>
        string GetErrorTextForInvalidItems(IList<ProductQuantityMeta> metas);

        string GetErrorTextForInvalidItems(IList<ProductQuantityMeta> metas, string cartName);

        /// <summary>
        /// The result has the IList&lt;ProductQuantityMeta&gt; type the error text overloads
        /// accept. overwriteBackorderAllowed is a nullable bool defaulting to null, so leaving it
        /// out differs from passing false.
        /// </summary>
        IList<ProductQuantityMeta> GetInvalidProductQuantityMetas(IList<ProductQuantityMeta> metas, bool? overwriteBackorderAllowed = null);

        /// <summary>
        /// Returns a list instead of a single meta. selectedComponentProducts defaults to null for
        /// callers that have no component products.
        /// </summary>
        IList<ProductQuantityMeta> GetProductQuantityMetas(WpProduct product, decimal quantity, WpVariation selectedVariation, int branchId, IEnumerable<CartLineItem> selectedComponentProducts = null);

        /// <summary>
        /// Both base and regular prices are looked up by variation id on the product, not from a
        /// WpVariation.
        /// </summary>
        decimal GetBasePrice(WpProduct product, int variationId);

        decimal GetRegularPrice(WpProduct product, int variationId);

        /// <summary>
        /// Returns a PriceAndTradeAgreementInfo instead of a bare decimal.
        /// returnRegularPriceByDefault defaults to false and the validation model to null.
        /// </summary>
        PriceAndTradeAgreementInfo GetDynamicPrice(WpProduct product, int variationId, decimal quantity, TradeAgreementValidationModel tradeAgreementValidationModel = null, bool returnRegularPriceByDefault = false);

        /// <summary>
        /// The caller must compute the group totals of quantity, volume, weight and prices before
        /// discount beforehand and pass them together with one WpTradeAgreementPrice.
        /// </summary>
        PriceAndTradeAgreementInfo GetGroupedDynamicPrice(WpProduct product, int variationId, int groupTagId, WpTradeAgreementPrice tradeAgreementPrice, decimal totalQuantity, decimal totalVolume, decimal totalWeight, decimal sumOfTotalPricesBeforeDiscount, decimal totalPricesBeforeDiscount, TradeAgreementValidationModel tradeAgreementValidationModel = null);

        /// <summary>
        /// The bundle prices take only the product. The composite forms add an isTaxInclusive flag
        /// that defaults to false.
        /// </summary>
        decimal GetBaseBundlePrice(WpProduct product);

        decimal GetDiscountedBundlePrice(WpProduct product);

        decimal GetBaseCheapestCompositePrice(WpProduct product, bool isTaxInclusive = false);

        decimal GetDiscountedCheapestCompositePrice(WpProduct product, bool isTaxInclusive = false);

        /// <summary>
        /// Besides the product, accepts an optional discount percentage or amount and an optional
        /// line item view model. isPriceCalculatedBasedOnLineItemViewModel defaults to false.
        /// </summary>
        decimal GetDiscountedCompositeChildrenPrice(WpProduct product, bool discountOnRegularPrice, decimal? discountPercentage = null, decimal? discountAmount = null, ILineItemViewModel lineItemViewModel = null, bool isPriceCalculatedBasedOnLineItemViewModel = false);

        decimal CalculateDefaultDiscountPercentage(decimal regularPrice, decimal unitPrice);

        /// <summary>
        /// Volume pricing exists twice. The first set reads a product, variation id and quantity.
        /// The V2 pair reads a TradeAgreementDependentVariableModel, which
        /// ToTradeAgreementDependentVariableModel can build from a line item.
        /// </summary>
        string GetNextTierVolumePricingText(WpProduct product, int variationId, decimal quantity);

        IList<WpProductTableRatePricingItem> GetAllVolumePricingsForVariation(WpProduct product, WpVariation variation);

        /// <summary>
        /// requiredVolumePricingInformationCount is nullable and defaults to null, and
        /// includeCurrentTier defaults to true, here and in the V2 form.
        /// </summary>
        IList<WpProductTableRatePricingItem> GetNextVolumePricingsForVariation(WpProduct product, int variationId, decimal quantity, int? requiredVolumePricingInformationCount = null, bool includeCurrentTier = true);

        /// <summary>
        /// isMixedGroupCheckedEnabled defaults to false.
        /// </summary>
        IList<WpProductTableRatePricingItem> GetAllVolumePricingsForVariationV2(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, bool isMixedGroupCheckedEnabled = false);

        IList<WpProductTableRatePricingItem> GetNextVolumePricingsForVariationV2(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, int? requiredVolumePricingInformationCount = null, bool includeCurrentTier = true);

        /// <summary>
        /// originalMinimumOrderRequirement is optional and defaults to null.
        /// </summary>
        IList<CompositeComponentRequirement> GetRequirementsOfCompositeComponents(WpCompositeComponent component, IList<CatalogItemViewModel> selectedProducts, CompositeComponentRequirement originalMinimumOrderRequirement = null);

        string GetCompleteDiscountText(string currency, decimal price, IList<WpDiscount> discounts, decimal productDiscountPercentage, decimal? compositeDiscountPercentage);
        
        /// <summary>
        /// GetDiscountListText is overloaded on WpDiscount and Discount lists. Only the volume
        /// pricing variant defaults compositeDiscountPercentage to null.
        /// </summary>
        string GetDiscountListText(string currency, IList<WpDiscount> discounts, decimal productDiscountPercentage, decimal? compositeDiscountPercentage);

        string GetDiscountListText(string currency, IList<Discount> discounts, decimal productDiscountPercentage, decimal? compositeDiscountPercentage);

        string GetDiscountListTextForVolumePricing(string currency, IList<Discount> discounts, decimal productDiscountPercentage, decimal? compositeDiscountPercentage = null);

        decimal GetProductDiscountPercentage(IList<Discount> discounts, decimal defaultDiscountPercentage, decimal? compositeDiscountPercentage);

        /// <summary>
        /// discountType is a string defaulting to "percentage", so a caller wanting another kind
        /// must name it explicitly. isCheckingEnable defaults to false.
        /// </summary>
        void AnnotateDiscount(IList<Discount> discounts, decimal discountValue, string discountType = "percentage", bool isCheckingEnable = false);

        string GetDiscountPercentText(decimal percent);

        /// <summary>
        /// Takes and returns IRawMaterialMeta, together with the product, a unit of measure string
        /// and a batch id.
        /// </summary>
        IRawMaterialMeta GetProductBatch(WpProduct product, string uom, IRawMaterialMeta branch, int batchId);

        /// <summary>
        /// Returns void and receives the SelectedProductItemViewModel to work on, along with the
        /// product, catalog item and UOM conversion items.
        /// </summary>
        void InitializeSelectedProductItemViewModel(SelectedProductItemViewModel selectedProductItemViewModel, WpProduct product, IBoCatalogItemViewModel catalogItem, IList<UomConversionItem> uomConversionItems);

        /// <summary>
        /// The available licenses, the selected license and the group match model are all passed
        /// in. productLicenseExpiryDate is a nullable DateTime.
        /// </summary>
        ProductLicenseVariableModel GetProductLicenseExpiryDate(WpUser selectedUser, WpProduct selectedProduct, IList<ProductLicenseTypeModel> availableProductLicenses, bool isProductGroupMatch, System.DateTime? productLicenseExpiryDate, ProductLicenseModel selectedProductLicense, ProductLicenseTypeModel selectedProductGroupMatchModel);
        /// <summary>
        /// Returns a Xamarin.Forms.Color, which ties this member to Xamarin.Forms UI types.
        /// </summary>
        Xamarin.Forms.Color GetProductLicenseWarningColor(ProductLicenseTypeModel selectedProductGroupMatchModel, bool isProductLicenseWarningVisible);

        PriceAndTradeAgreementInfo GetDefaultPrice(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, bool returnRegularPriceByDefault = false);

        /// <summary>
        /// Produces the model that the V2 pricing members and GetDefaultPrice consume from a line
        /// item view model.
        /// </summary>
        TradeAgreementDependentVariableModel ToTradeAgreementDependentVariableModel(ILineItemViewModel lineItemViewModel);

        /// <summary>
        /// Takes the whole cart list besides the item. isCurrentCartItemIncluded defaults to true.
        /// </summary>
        void UpdateProductPrice(CartItemViewModel cartItemViewModel, IList<CartItemViewModel> allCartItemViewModels, bool isCurrentCartItemIncluded = true);

        /// <summary>
        /// AnnotateLineItemPrice and AnnotateLineItemPriceBasedOnCustomDiscount take the same line
        /// item and price info; the latter is the custom discount variant.
        /// </summary>
        void AnnotateLineItemPrice(ILineItemViewModel lineItemViewModel, PriceAndTradeAgreementInfo priceAndTradeAgreementInfo);

        /// <summary>
        /// Returns a concrete List&lt;Discount&gt; instead of IList, built from a discount list
        /// plus a regular price and a unit price.
        /// </summary>
        List<Discount> GetDiscountBasedOnPrice(IList<Discount> discounts, decimal productRegularPrice, decimal productUnitPrice);

        string GetVolumePricingDiscountOfferString(WpProductTableRatePricingItem tableRatePricingItem, string taxClass);

        void AnnotateLineItemPriceBasedOnCustomDiscount(ILineItemViewModel lineItemViewModel, PriceAndTradeAgreementInfo priceAndTradeAgreementInfo);

    }
}
