/*
 * Holds a catalog product that Newtonsoft.Json fills from the product feed and LiteDB stores in
 * the collection named by the attribute below. Most members are either feed fields or read-only
 * values computed on each access: flags parsed from the CustomFields dictionary, type checks,
 * merged image lists and trade-agreement checks. Properties marked JsonIgnore with LocalAnnotation
 * are not part of the feed and are filled on the device. GetIndexes declares the LiteDB index
 * expressions over the stored document. GetPropertyValueWithField resolves advanced-search fields
 * using reflection, the special-path table and the version 2 custom fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.SharedLibrary.ExtensionMethods;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using Alvevo.SharedLibrary.Utils;
using LiteDB;
using MvvmCross;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    [LiteDbCollectionName("wpp")]
    public class WpProduct : ICatalogItem, ILiteObject, IQuantityRange
    {
        /// <summary>
        /// These values are compared with ==, which is ordinal and case-sensitive, so a feed
        /// sending "Simple" would not match SimpleType.
        /// </summary>
        public const string CatalogVisibilityHidden = "hidden";
        public const string SkuGenericProduct = "generic-product";
        public const string DraftStatus = "draft";
        public const string BundleType = "bundle";
        public const string CompositeType = "composite";
        public const string SimpleType = "simple";
        public const string VariableType = "variable";
        public const string VariationType = "variation";

        /// <summary>
        /// Lists the search field names that GetPropertyValueWithField sends to
        /// RetrieveValueForSpecialField. Reflection cannot resolve them here: "SKU" differs in case
        /// from Sku, and "Height" and "Item Category" are not properties of this class.
        /// </summary>
        private static readonly string[] FieldsOfSpecialPath = new string[]
        {
            SKUSpecialField,
            HeightSpecialField,
            CategorySpecialField
        };
        /// <summary>
        /// Keys into CustomFields. The computed properties below look these up again on every read,
        /// so repeated access parses again.
        /// </summary>
        private const string IsInternalSalesItemKey = "internal_sales_item";
        private const string IsInventoryItemKey = "inventory_item";
        private const string IsSalesItemKey = "sales_item";
        private const string IsDriveItemKey = "drive_item";
        private const string IsDiscontinuedKey = "discontinued";
        private const string SplitGroupKey = "split_group";
        private const string SupplierCodeKey = "supplier_code";
        private const string PriceTagsKey = "price_tags";
        private const string UserIdsKey = "customers";
        private const string InternalDescriptionKey = "internal_description";
        private const string FirstRatioKey = "ratio_1";
        private const string SecondRatioKey = "ratio_2";
        private const string DateValidFromKey = "date_valid_from";
        private const string BarcodeKey = "barcode";
        private const string DateValidToKey = "date_valid_to";
        private const string ConversionRateKey = "conversionrate";
        public const string ProductGroupKey = "group";

        /// <summary>
        /// LiteDB BSON expressions used by GetIndexes. Each index is named with nameof of its
        /// constant, so renaming a constant also renames the index. The LOWER and MAP forms store
        /// lower-cased values, so a query must also be lower-cased to match.
        /// </summary>
        public const string CategoryAncestorIdsExpression = "$.CategoryAncestorIds[*]";
        public const string CategoryIdsExpression = "$.Categories[*]._id";
        public const string ProductDisplayNameLowerExpression = "LOWER($.ProductDisplayName)";
        public const string BarcodesLowerExpression = "MAP($.Barcodes[*] => LOWER(@))";
        public const string SkuLowerExpression = "LOWER($.Sku)";
        public const string TagsIdExpression = "$.Tags[*]._id";
        public const string VariationsBarcodeLowerExpression = "MAP($.Variations[*] => LOWER(@.Barcode))";
        public const string VariationsIdExpression = "$.Variations[*]._id";
        public const string VariationsSkuLowerExpression = "MAP($.Variations[*] => LOWER(@.Sku))";
        public const string ProductGroupLowerExpression = "LOWER($.ProductGroup)";


        /// <summary>
        /// Search field names handled by RetrieveValueForSpecialField.
        /// </summary>
        public const string SKUSpecialField = "SKU";
        public const string HeightSpecialField = "Height";
        public const string CategorySpecialField = "Item Category";

        /// <summary>
        /// With autoId false, LiteDB uses the Id from the feed as the document key and does not
        /// generate one.
        /// </summary>
        [BsonId(false)]
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Resolves ISettingsService from the MvvmCross container on every read, so the container
        /// must already be set up. A null Name stays null whether or not HTML stripping is on.
        /// ProductDisplayNameLowerExpression indexes this value.
        /// </summary>
        [JsonIgnore]
        public string ProductDisplayName => MvvmCross.Mvx.IoCProvider.Resolve<ISettingsService>().CloudSettings.SettingsCatalog.RemoveHtmlFromProductName
            ? Name?.RemoveHtmlAndDecode()
            : Name;

        [JsonProperty("date_modified")]
        public DateTime DateModified { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("catalog_visibility")]
        public string CatalogVisibility { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("sku")]
        public string Sku { get; set; }

        [JsonProperty("regular_price")]
        public decimal? RegularPrice { get; set; }

        [JsonProperty("sale_price")]
        public decimal? SalePrice { get; set; }

        [JsonProperty("date_on_sale_from")]
        public DateTime? DateOnSaleFrom { get; set; }

        [JsonProperty("date_on_sale_to")]
        public DateTime? DateOnSaleTo { get; set; }

        [JsonProperty("tax_class")]
        public string TaxClass { get; set; }

        [JsonProperty("manage_stock")]
        public bool ManageStock { get; set; } = false;

        [JsonProperty("stock_quantity")]
        public decimal? StockQuantity { get; set; }

        [JsonProperty("inventory")]
        public IEnumerable<WpProductInventory> Inventory { get; set; }

        [JsonProperty("in_stock")]
        public bool InStock { get; set; }

        [JsonProperty("backorders")]
        public string Backorders { get; set; }

        [JsonProperty("backorders_allowed")]
        public bool BackordersAllowed { get; set; }

        [JsonProperty("backordered")]
        public bool Backordered { get; set; }

        [JsonProperty("weight")]
        public string Weight { get; set; }

        [JsonProperty("dimensions")]
        public WpDimensions Dimensions { get; set; }

        [JsonIgnore]
        [BsonIgnore]
        public decimal Volume
        {
            get
            {
                // Each dimension string is parsed as an integer, with 0 passed as the default.
                // Dimensions "10", "20" and "5" give 1000, and a missing Dimensions object or any
                // unparsable side gives 0.
                var length = IntUtil.ParseOrDefault(Dimensions?.Length, 0);
                var width = IntUtil.ParseOrDefault(Dimensions?.Width, 0);
                var height = IntUtil.ParseOrDefault(Dimensions?.Height, 0);
                return length * width * height;
            }
        }

        [JsonProperty("shipping_class")]
        public string ShippingClass { get; set; }

        [JsonProperty("shipping_class_id")]
        public int ShippingClassId { get; set; }

        [JsonProperty("insurance_class")]
        public string InsuranceClass { get; set; }

        [JsonProperty("insurance_class_id")]
        public int? InsuranceClassId { get; set; }

        [JsonProperty("cross_sell_ids")]
        public IEnumerable<object> CrossSellIds { get; set; }

        [JsonProperty("categories")]
        public IList<WpCategory> Categories { get; set; }

        /// <summary>
        /// Returns null, not an empty list, when Categories is null.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public IEnumerable<int> CategoryIds => Categories?.Select(c => c.Id)?.ToList();

        [JsonProperty("tags")]
        public IEnumerable<WpProductTag> Tags { get; set; }

        [JsonProperty("images")]
        public IEnumerable<WpImage> Images { get; set; }

        /// <summary>
        /// Drops null images, images with empty URLs, and any URL that contains "placeholder" (a
        /// case-sensitive match). Returns null when Images is null.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public IEnumerable<WpImage> VisibleImages => Images?.Where(image => image != null && !string.IsNullOrEmpty(image.Url) && !image.Url.Contains("placeholder"))
                                                            .ToList();

        [JsonProperty("attributes")]
        public List<WpProductAttribute> Attributes { get; set; }

        /// <summary>
        /// Picks the first attribute named "uom", ignoring case. A null attribute name counts as
        /// empty, and a null Attributes list gives null.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public WpProductAttribute UomAttribute => Attributes ?.Select(a => a)
                                                            .Where(i => (i.Name ?? "").Equals("uom", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

        /// <summary>
        /// Builds a new collection on each read. It is empty when there is no uom attribute or its
        /// Options list is null.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public ObservableCollection<string> UomCodeList => new ObservableCollection<string>(this.UomAttribute?.Options ?? new List<string>());

        [JsonProperty("default_attributes")]
        public IEnumerable<WpProductAttributeOption> DefaultAttributes { get; set; }

        [JsonProperty("variations")]
        public List<WpVariation> Variations { get; set; }

        [JsonProperty("menu_order")]
        public int MenuOrder { get; set; }

        [JsonProperty("custom_fields")]
        public IDictionary<string, string> CustomFields { get; set; }

        [JsonProperty("custom_fields_v2")]
        public List<WpCustomFieldV2> CustomFieldsV2 { get; set; }

        [JsonProperty("compound_product_parents")]
        public IEnumerable<object> CompoundProductParents { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public IEnumerable<WpProductPriceBook> PriceBooks { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public IEnumerable<PersonalizedProduct> TradeAgreementPricings { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public IEnumerable<int> MixedGroupTags { get; set; }

        /// <summary>
        /// Has no BsonIgnore and is listed by name in GetIndexes, so whatever it computes from the
        /// local trade-agreement data is part of what gets stored.
        /// </summary>
        [JsonIgnore]
        public bool IsPartOfMixedSkuGroup => GetIsPartOfMixedSkuGroup();

        [JsonProperty("mixed_sku_volume_pricing_group")]
        public WpMixedSkuVolumePricingGroup MixedSkuVolumePricingGroup { get; set; }

        [JsonProperty("composite_product_details")]
        public WpCompositeProductDetails CompositeProductDetails { get; set; }

        [JsonProperty("bundle_product_details")]
        public WpBundleProductDetails BundleProductDetails { get; set; }

        [JsonProperty("group_of")]
        public int GroupOf { get; set; }

        [JsonProperty("minimum_quantity")]
        public decimal? MinimumQuantity { get; set; }

        [JsonProperty("maximum_quantity")]
        public decimal? MaximumQuantity { get; set; }

        [JsonProperty("allowed_variations")]
        public IEnumerable<int> AllowedVariationsId { get; set; }

        [JsonProperty("bulk_variation_input")]
        public WpBulkVariationInput BulkVariationInput { get; set; }

        /// <summary>
        /// BulkVariationInput must exist and be enabled; a null object counts as not wholesale.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public bool IsWholesale => BulkVariationInput?.IsEnabled == true;

        [JsonProperty("points_earned")]
        public string PointsEarned { get; set; }

        [JsonProperty("points_required")]
        public decimal? PointsRequired { get; set; }

        [JsonProperty("maximum_points_discount")]
        public decimal? MaximumPointsDiscount { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public bool IsReward { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public IList<int> CategoryAncestorIds { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public IEnumerable<string> Barcodes { get; set; }

        /// <summary>
        /// Images include primary and variation images. A few considerations when the wholesale provided as below:
        /// 1. Based on Variations to take care image since All variation image should be considered, but
        ///    the single variation may only have one image while other variations has more images, to avoid ignore.
        /// 2. By the bulk_variation_input row attribute to group images dynamically and void Image overlapse.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public IEnumerable<WpImage> AllImages
        {
            get
            {
                // Product images always come first, so the deduplication at the end keeps a
                // product image over a variation image with the same URL.
                var images = VisibleImages?.ToList() ?? new List<WpImage>();
                if (BulkVariationInput?.IsEnabled == true)
                {
                    if (Variations != null)
                    {
                        string groupAttributeName = BulkVariationInput.RowAttributeName;
                        // Groups variations by their option for the row attribute, then takes the
                        // first variation in each group that has an image with a URL, and uses all
                        // of that variation's visible images. With variations Red/S, Red/M and
                        // Blue/S grouped by colour, at most one Red and one Blue variation add
                        // images.
                        var images01 = Variations
                                            .GroupBy(variation => variation.GetAttributeOption(groupAttributeName))
                                            ?.Select(group =>
                                                     {
                                                         if (group == null)
                                                         {
                                                             return null;
                                                         }

                                                         return group.FirstOrDefault(variation => !variation.VisibleImages.IsNullOrEmpty() && variation.VisibleImages.Any(image => !string.IsNullOrEmpty(image.Url)));
                                                     })
                                            ?.Where(image => image != null)
                                            ?.SelectMany(v => v.VisibleImages)
                                            ?.ToList() ?? new List<WpImage>();

                        if (!images01.IsNullOrEmpty() && images01.Count > 0)
                        {
                            images.AddRange(images01);
                        }
                    }
                }
                else
                {
                    if (Variations != null)
                    {
                        // Without wholesale input, every variation adds all of its visible images.
                        foreach (var variation in Variations)
                        {
                            if (variation.VisibleImages != null && variation.VisibleImages.Any())
                            {
                                images.AddRange(variation.VisibleImages);
                            }
                        }
                    }
                }
                if (images.Any())
                {
                    // Keeps the first image for each URL, in order: product images first, then
                    // variations in list order.
                    images = images.GroupBy(i => i.Url).Select(g => g.First()).ToList();
                }

                return images;
            }
        }

        /// <summary>
        /// Uses the first visible product image, then the first variation that has one. The result
        /// is never null here, and a missing Variations list is treated as empty.
        /// </summary>
        public string GetSmallThumbnailImageUrl()
        {
            var productImage = VisibleImages?.FirstOrDefault()?.GetSmallThumbnailImageUrl()
                                     ?? string.Empty;

            // A product without images and without variations keeps the empty string.
            if (string.IsNullOrEmpty(productImage))
            {
                foreach (var variation in this.Variations ?? new List<WpVariation>())
                {
                    if (variation.VisibleImages != null && variation.VisibleImages.Any())
                    {
                        var variationImage = variation.VisibleImages.FirstOrDefault();
                        if (variationImage != null)
                        {
                            productImage = variationImage.GetSmallThumbnailImageUrl();
                            break;
                        }
                    }
                }
            }

            return productImage;
        }

        /// <summary>
        /// Follows the same fallback as the small thumbnail, but there is no empty-string default.
        /// The result is null when neither the product nor any variation has a visible image.
        /// </summary>
        public string GetMediumThumbnailImageUrl()
        {
            var productImage = VisibleImages?.FirstOrDefault()?.GetMediumThumbnailImageUrl();

            if (string.IsNullOrEmpty(productImage))
            {
                foreach (var variation in this.Variations ?? new List<WpVariation>())
                {
                    if (variation.VisibleImages != null && variation.VisibleImages.Any())
                    {
                        var variationImage = variation.VisibleImages.FirstOrDefault();
                        if (variationImage != null)
                        {
                            productImage = variationImage.GetMediumThumbnailImageUrl();
                            break;
                        }
                    }
                }
            }

            return productImage;
        }

        /// <summary>
        /// Same fallback as the medium thumbnail, so the result can also be null.
        /// </summary>
        public string GetLargeThumbnailImageUrl()
        {
            var productImage = VisibleImages?.FirstOrDefault()?.GetLargeThumbnailImageUrl();

            if (string.IsNullOrEmpty(productImage))
            {
                foreach (var variation in this.Variations ?? new List<WpVariation>())
                {
                    if (variation.VisibleImages != null && variation.VisibleImages.Any())
                    {
                        var variationImage = variation.VisibleImages.FirstOrDefault();
                        if (variationImage != null)
                        {
                            productImage = variationImage.GetLargeThumbnailImageUrl();
                            break;
                        }
                    }
                }
            }

            return productImage;
        }

        /// <summary>
        /// True for every simple product, and also for any product whose SKU is exactly
        /// "generic-product", whatever its type.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public bool IsGenericProduct => Sku == SkuGenericProduct || Type == SimpleType;

        [JsonIgnore]
        [BsonIgnore]
        public bool IsBundle => Type == BundleType;

        [JsonIgnore]
        [BsonIgnore]
        public bool IsComposite => Type == CompositeType;

        [JsonIgnore]
        [BsonIgnore]
        public bool IsPackage => IsBundle || IsComposite;

        [JsonIgnore]
        [BsonIgnore]
        public bool IsBundleOrComposite => Type == BundleType || Type == CompositeType;

        /// <summary>
        /// FirstRatio and SecondRatio fall back to 0 when missing, so both custom fields must parse
        /// to positive integers. For example, ratio_1 "2" and ratio_2 "3" make a composite flexi.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public bool IsFlexiComposite => IsComposite && FirstRatio != null && SecondRatio != null && FirstRatio > 0 && SecondRatio > 0;

        [JsonIgnore]
        [BsonIgnore]
        public bool IsSimple => Type == SimpleType;

        [JsonIgnore]
        [BsonIgnore]
        public bool IsVariable => Type == VariableType;

        [JsonIgnore]
        [BsonIgnore]
        public bool IsVariation => Type == VariationType;

        /// <summary>
        /// Bundle details are checked first. Composite details are used only when the bundle value
        /// is null, and the result is false when neither is present.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public bool IsPricedIndividually => BundleProductDetails?.PerItemPricing ?? CompositeProductDetails?.PerItemPricing ?? false;

        /// <summary>
        /// Needs at least one parent and a resolvable AllowedVariation. That in turn needs a
        /// variation matching the first allowed id or, with no allowed ids, any variation.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public bool IsCompositeChild => CompoundProductParents != null && CompoundProductParents.Count() != 0 && AllowedVariation != null;

        /// <summary>
        /// A sale price that is present wins even when it is 0, and sale dates are not checked.
        /// With sale null and regular 12.5 the result is 12.5; with both null it is 0.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public decimal EffectivePrice => SalePrice ?? RegularPrice ?? 0;

        [JsonIgnore]
        [LocalAnnotation]
        public bool IsMustSell { get; set; } = false;

        [JsonIgnore]
        [LocalAnnotation]
        public IList<WpDocument> Attachments { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public IEnumerable<PersonalizedProduct> PurchaseLimits { get; set; }

        /// <summary>
        /// True when either the local PurchaseLimits list or a purchase-limit trade agreement item
        /// is present.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public bool HasPurchaseLimits => GetHasPurchaseLimits();

        [JsonIgnore]
        [LocalAnnotation]
        public IEnumerable<PersonalizedProduct> MinimumStockHolding { get; set; }

        [JsonIgnore]
        [LocalAnnotation]
        public bool IsTaxExclusionCalculated { get; set; }

        /// <summary>
        /// Same two-source check as HasPurchaseLimits, for minimum stock holding.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public bool HasMinimumStockHolding => GetHasMinimumStockHolding();

        /// <summary>
        /// Each flag is read from CustomFields and is false when the key is missing.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public bool IsInternalSalesItem => DictionaryParserUtil.GetBool(CustomFields, IsInternalSalesItemKey, false);

        [JsonIgnore]
        [BsonIgnore]
        public bool IsInventoryItem => DictionaryParserUtil.GetBool(CustomFields, IsInventoryItemKey, false);

        [JsonIgnore]
        [BsonIgnore]
        public bool IsSalesItem => DictionaryParserUtil.GetBool(CustomFields, IsSalesItemKey, false);

        [JsonIgnore]
        [BsonIgnore]
        public bool IsDriveItem => DictionaryParserUtil.GetBool(CustomFields, IsDriveItemKey, false);

        [JsonIgnore]
        [BsonIgnore]
        public bool IsDiscountinued => DictionaryParserUtil.GetBool(CustomFields, IsDiscontinuedKey, false);

        [JsonIgnore]
        [BsonIgnore]
        public string SplitGroup => DictionaryParserUtil.GetString(CustomFields, SplitGroupKey, null);

        [JsonIgnore]
        [BsonIgnore]
        public string SupplierCode => DictionaryParserUtil.GetString(CustomFields, SupplierCodeKey, null);

        /// <summary>
        /// Defaults to null, while UserIds defaults to an empty list. IsVisibleToUser treats both
        /// the same through IsNullOrEmpty.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public IList<string> PriceTags => DictionaryParserUtil.GetStringListFromCommaSeparatedString(CustomFields, PriceTagsKey, null);

        [JsonIgnore]
        [BsonIgnore]
        public IList<int> UserIds => DictionaryParserUtil.GetIntListFromCommaSeparatedString(CustomFields, UserIdsKey, new List<int>());

        /// <summary>
        /// The same "customers" value as UserIds, but as the raw comma-separated string, or empty
        /// when missing.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public string Customers => DictionaryParserUtil.GetString(CustomFields, UserIdsKey, string.Empty);

        [JsonIgnore]
        [BsonIgnore]
        public string InternalDescription => DictionaryParserUtil.GetString(CustomFields, InternalDescriptionKey, null);


        /// <summary>
        /// Declared nullable but given a default of 0, so a missing ratio reads as 0.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public int? FirstRatio => DictionaryParserUtil.GetInt(CustomFields, FirstRatioKey, 0);

        [JsonIgnore]
        [BsonIgnore]
        public int? SecondRatio => DictionaryParserUtil.GetInt(CustomFields, SecondRatioKey, 0);

        [JsonIgnore]
        [BsonIgnore]
        public DateTime? DateValidFrom => DictionaryParserUtil.GetDateTime(CustomFields, DateValidFromKey);

        [JsonIgnore]
        [BsonIgnore]
        public string Barcode => DictionaryParserUtil.GetString(CustomFields, BarcodeKey, null);

        [JsonIgnore]
        [BsonIgnore]
        public DateTime? DateValidTo => DictionaryParserUtil.GetDateTime(CustomFields, DateValidToKey);

        /// <summary>
        /// Reads as 0 when the key is missing, so any caller dividing by it must handle that case.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public decimal ConversionRate => DictionaryParserUtil.GetDecimal(CustomFields, ConversionRateKey, 0);

        /// <summary>
        /// Not marked BsonIgnore, and ProductGroupLowerExpression indexes it from the stored
        /// document.
        /// </summary>
        [JsonIgnore]
        public string ProductGroup => DictionaryParserUtil.GetString(CustomFields, ProductGroupKey, null);

        /// <summary>
        /// Splits the comma-separated group value. GetIsPartOfMixedSkuGroupV2 treats an empty
        /// result as not grouped.
        /// </summary>
        [JsonIgnore]
        public IList<string> ProductGroups => ProductGroup.SafeSplit(",");
        /// <summary>
        /// The key used through ILiteObject, equal to the product Id.
        /// </summary>
        public object LiteDbId => Id;

        [JsonIgnore]
        [BsonIgnore]
        public WpVariation AllowedVariation
        {
            get
            {
                // When allowed ids exist, only the first id is used. If no variation has that id
                // the result is null, with no fallback to the first variation. For example,
                // allowed ids [7, 3] with variations 3 and 5 give null.
                var variations = Variations ?? new List<WpVariation>();

                if (AllowedVariationsId != null && AllowedVariationsId.Any())
                {
                    var firstAllowedVariationId = AllowedVariationsId.FirstOrDefault();
                    return variations.FirstOrDefault(v => v.Id == firstAllowedVariationId);
                }

                // With no allowed ids, the first variation is used, or null when there are none.
                return variations?.FirstOrDefault();
            }
        }

        [JsonIgnore]
        public bool IsVisibleToRepOnly { get; set; } = false;

        [JsonIgnore]
        [LocalAnnotation]
        public IList<ProductTradeAgreement.WpProductTradeAgreementItem> TradeAgreementItems { get; set; } = new List<ProductTradeAgreement.WpProductTradeAgreementItem>();

        [JsonIgnore]
        [LocalAnnotation]
        public IList<Alvevo.ProductPriceHistory.BaseProductPriceHistoryModel> ProductPriceHistory { get; set; } = new List<Alvevo.ProductPriceHistory.BaseProductPriceHistoryModel>();

        /// <summary>
        /// Unlike AllowedVariation, this returns the first allowed id even if no variation has it.
        /// </summary>
        public int GetFirstAllowedVariationId()
        {
            if (AllowedVariationsId != null && AllowedVariationsId.Any())
            {
                return AllowedVariationsId.FirstOrDefault();
            }

            // This branch reads the first variation's Id directly, so it needs a non-null
            // Variations list with at least one entry.
            return Variations.FirstOrDefault().Id;
        }

        /// <summary>
        /// Visible when no user is given, or when the product restricts by neither price tag nor
        /// customer id. Otherwise the user must share at least one price tag or be listed by id.
        /// For example, product tags ["gold"] and user tags ["silver", "gold"] give true.
        /// </summary>
        public bool IsVisibleToUser(WpUser user)
        {
            if (user == null)
            {
                return true;
            }
            if (PriceTags.IsNullOrEmpty() && UserIds.IsNullOrEmpty())
            {
                return true;
            }

            if (!PriceTags.IsNullOrEmpty() && user.PriceTags != null)
            {
                foreach (var priceTag in user.PriceTags)
                {
                    if (PriceTags.Contains(priceTag))
                    {
                        return true;
                    }
                }
            }

            if (!UserIds.IsNullOrEmpty() && UserIds.Contains(user.Id))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// With no customer list every customer gets the plain IsFlexiComposite result. With a
        /// list, the customer must also be in it.
        /// </summary>
        public bool IsFlexiCompositeBasedOnCustomer(int customerId)
        {
            if (UserIds == null || !UserIds.Any())
            {
                return IsFlexiComposite;
            }

            return IsFlexiComposite && UserIds.Contains(customerId);
        }

        /// <summary>
        /// Every index name is the nameof of its constant or property. IsPartOfMixedSkuGroup and
        /// CatalogVisibility are indexed by property name without an expression.
        /// </summary>
        public LiteIndex[] GetIndexes() => new[]
        {
            new LiteIndex(nameof(CategoryAncestorIdsExpression), CategoryAncestorIdsExpression),
            new LiteIndex(nameof(CategoryIdsExpression), CategoryIdsExpression),
            new LiteIndex(nameof(ProductDisplayNameLowerExpression), ProductDisplayNameLowerExpression),
            new LiteIndex(nameof(BarcodesLowerExpression), BarcodesLowerExpression),
            new LiteIndex(nameof(SkuLowerExpression), SkuLowerExpression),
            new LiteIndex(nameof(TagsIdExpression), TagsIdExpression),
            new LiteIndex(nameof(VariationsBarcodeLowerExpression), VariationsBarcodeLowerExpression),
            new LiteIndex(nameof(VariationsIdExpression), VariationsIdExpression),
            new LiteIndex(nameof(VariationsSkuLowerExpression), VariationsSkuLowerExpression),
            new LiteIndex(nameof(IsPartOfMixedSkuGroup)),
            new LiteIndex(nameof(CatalogVisibility)),
            new LiteIndex(nameof(ProductGroupLowerExpression), ProductGroupLowerExpression),

        };

        /// <summary>
        /// A JSON round trip, so every JsonIgnore member is not copied. PriceBooks, Barcodes and
        /// the other local data come back null, IsVisibleToRepOnly comes back false, and
        /// TradeAgreementItems and ProductPriceHistory come back as new empty lists.
        /// </summary>
        public WpProduct Clone()
        {
            return JsonConvert.DeserializeObject<WpProduct>(JsonConvert.SerializeObject(this));
        }


        /// <summary>
        /// Never returns null. A missing base variation, a null list or any thrown exception all
        /// give an empty list, and the exception is only printed for debugging.
        /// </summary>
        public List<WpBillOfMaterial> GetBillOfMaterials()
        {
            try
            {
                var allowedVariation = this.GetBaseVariation();
                if (allowedVariation == null)
                {
                    return new List<WpBillOfMaterial>();
                }

                return allowedVariation.BillOfMaterials ?? new List<WpBillOfMaterial>();
            }
            catch (Exception e)
            {
                e.PrintDebugInfo();
            }

            return new List<WpBillOfMaterial>();
        }

        /// <summary>
        /// True only when the base variation has at least one bill of materials entry.
        /// </summary>
        internal bool IsContainingBillOfMaterials()
        {
            return GetBillOfMaterials().Any();
        }

        /// <summary>
        /// Both checks always run. The product counts as mixed when the legacy pricings mark a
        /// mixed group, or when the version 2 check passes.
        /// </summary>
        private bool GetIsPartOfMixedSkuGroup()
        {
            var baseResult = TradeAgreementPricings?.Any(t => t.IsMixedGroup) == true;
            var resultv2 = GetIsPartOfMixedSkuGroupV2();
            return baseResult || resultv2;
        }

        /// <summary>
        /// The version 2 rule needs both a mixed-group trade agreement item and a non-empty product
        /// group list. A mixed-group item alone is not enough.
        /// </summary>
        private bool GetIsPartOfMixedSkuGroupV2()
        {
            var baseResult = TradeAgreementItems?.Any(t => t.IsMixedGroupType) == true;
            var tagResult = !ProductGroups.IsNullOrEmpty();
            return baseResult && tagResult;
        }

        private bool GetHasPurchaseLimits()
        {
            if (!PurchaseLimits.IsNullOrEmpty())
            {
                return true;
            }

            var resultV2 = TradeAgreementItems?.Any(t => t.IsPurchaseLimitType);
            return resultV2 ?? false;
        }

        private bool GetHasMinimumStockHolding()
        {
            if (!MinimumStockHolding.IsNullOrEmpty())
            {
                return true;
            }

            var resultV2 = TradeAgreementItems?.Any(t => t.IsMinimumStockHoldingType);
            return resultV2 ?? false;
        }

        /// <summary>
        /// A null Sku gives an empty string through interpolation, and an empty Height string gives
        /// null. "Item Category" reads the version 2 "Category" field for the "product" account
        /// type, which gives an empty string when absent. Any other name gives null.
        /// </summary>
        public string RetrieveValueForSpecialField(string specialPath)
        {
            if (specialPath == SKUSpecialField)
            {
                return $"{Sku}";
            }

            if (specialPath == HeightSpecialField && Dimensions?.Height?.IsNullOrEmpty() != true)
            {
                return $"{Dimensions?.Height}";
            }
            if (specialPath == CategorySpecialField)
            {
                return $"{GetCustomFieldV2Data("Category", "product")}";
            }

            return null;
        }

        /// <summary>
        /// Runs up to four passes selected by field.Object and IsCustomField, and later passes
        /// overwrite fieldValue. An Object other than "product" or "variation" returns null.
        /// </summary>
        public string GetPropertyValueWithField(WpProductAdvancedSearchField field)
        {
            string fieldValue = null;
            if (field.Object == "product" && !field.IsCustomField)
            {
                // Type.GetProperty is case-sensitive and public-only, so an unknown name gives
                // null instead of throwing.
                var fieldValueProd = GetType().GetProperty(field.Name)?.GetValue(this, null);
                // Special names replace the reflected value, which for these names is null or a
                // different member.
                if (FieldsOfSpecialPath.Contains(field.Name))
                {
                    fieldValueProd = RetrieveValueForSpecialField(field.Name);
                }

                if (fieldValueProd == null)
                {
                    return null;
                }

                // Interpolation formats with the current culture, so decimals and dates depend on
                // the device locale.
                fieldValue = $"{fieldValueProd}";
            }

            if (field.Object == "product" && field.IsCustomField && !CustomFieldsV2.IsNullOrEmpty())
            {
                foreach (var customField in CustomFieldsV2)
                {
                    if (customField.Name == field.Name)
                    {
                        // The last matching field in the list wins, because the loop does not stop
                        // at the first match.
                        fieldValue = customField.Data.Text;
                    }
                }
            }

            if (field.Object == VariationType && !field.IsCustomField)
            {
                List<string> fieldValues = new List<string>();
                // If any one variation lacks the value, the whole result is null, not a partial
                // list. Values are comma-joined in variation order. A missing Variations list is
                // treated as empty.
                foreach (var variation in Variations ?? new List<WpVariation>())
                {
                    // Each variation is resolved the same way, using WpVariation's own
                    // special-path table.
                    var fieldValueVariation = variation.GetType().GetProperty(field.Name)?.GetValue(variation, null);
                    if (WpVariation.FieldsOfSpecialPath.Contains(field.Name))
                    {
                        fieldValueVariation = variation.RetrieveValueForSpecialField(field.Name);
                    }

                    if (fieldValueVariation == null)
                    {
                        return null;
                    }

                    fieldValues.Add($"{fieldValueVariation}");
                }

                // Three variations with SKUs A, B and C give "A,B,C". An empty variation list
                // gives an empty string, not null.
                fieldValue = string.Join(",", fieldValues);
            }

            // This pass runs even when the product itself had the field; a missing Variations
            // list is treated as empty.
            if (field.Object == "product" && field.IsCustomField)
            {
                foreach (var variation in Variations ?? new List<WpVariation>())
                {
                    if (!variation.CustomFieldsV2.IsNullOrEmpty())
                    {
                        foreach (var customField in variation.CustomFieldsV2)
                        {
                            if (customField.Name == field.Name)
                            {
                                // Any matching variation field replaces the product value, and the
                                // last match wins. A product "Color" of Red with one variation
                                // "Color" of Blue returns "Blue".
                                fieldValue = customField.Data.Text;
                            }
                        }
                    }
                }
            }
        
            return fieldValue;

        }

        /// <summary>
        /// Matches name and account type by ordinal equality and returns the first match's text.
        /// The result is null if the list, the field or its Data is missing.
        /// </summary>
        public string GetCustomFieldV2Data(string fieldName, string accountType)
        {
            return CustomFieldsV2?.FirstOrDefault(f => f.Name == fieldName && f.AccountType == accountType)?
                .Data?.Text;
        }
    }
}
