/*
 * Models a product variation read from JSON, with price, stock, dimension, image, attribute and
 * inventory data. Many derived values, such as barcode, shelf, hide flag, conversion rate and
 * minimum price, are looked up by key in the CustomFields dictionary through DictionaryParserUtil,
 * so they follow whatever that dictionary holds. Properties marked JsonIgnore, such as Discounts,
 * RegularPriceBeforeDiscount and TradeAgreementItemId, are never read from or written to JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Utils;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpVariation
    {
        /// <summary>
        /// Suffix that marks a wholesale SKU; GetWholeSaleSku strips its two characters.
        /// </summary>
        public const string WholeSaleSkuEnding = "-1";

        /// <summary>
        /// Placeholder barcode that Barcode reports as an empty string.
        /// </summary>
        public const string DefaultBarcode = "0000000000000";

        private const string BarcodeKey = "variation_barcode";

        private const string VariationShelfKey = "variation_shelf";

        private const string ToHideKey = "to_hide";

        private const string ConversionRateKey = "conversionrate";

        private const string ConversionRateGroupKey = "conversionrategroup";

        private const string MinimumPriceKey = "minprice";

        public const string SKUSpecialField = "SKU";

        public const string HeightSpecialField = "Height";

        public const string VariationBarcodeSpecialField = "Variation Barcode";

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("sku")]
        public string Sku { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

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
        public bool ManageStock { get; set; }

        [JsonProperty("stock_quantity")]
        public decimal? StockQuantity { get; set; }

        [JsonProperty("in_stock")]
        public bool InStock { get; set; }

        [JsonProperty("backorders")]
        public string Backorders { get; set; }

        [JsonProperty("backorders_allowed")]
        public bool BackordersAllowed { get; set; }

        [JsonProperty("backordered")]
        public bool Backordered { get; set; }

        [JsonProperty("weight")]
        public decimal? Weight { get; set; }

        [JsonProperty("dimensions")]
        public WpDimensions Dimensions { get; set; }

        /// <summary>
        /// Multiplies length, width and height, each parsed with IntUtil.ParseOrDefault; for
        /// example, 10, 5 and 2 give 100, and a missing dimension falls back to that method's
        /// default.
        /// </summary>
        [JsonIgnore]
        public decimal Volume => IntUtil.ParseOrDefault(Dimensions?.Length) * IntUtil.ParseOrDefault(Dimensions?.Width) *
                          IntUtil.ParseOrDefault(Dimensions?.Height);

        [JsonProperty("shipping_class")]
        public string ShippingClass { get; set; }

        [JsonProperty("shipping_class_id")]
        public int ShippingClassId { get; set; }

        [JsonProperty("insurance_class")]
        public string InsuranceClass { get; set; }

        [JsonProperty("insurance_class_id")]
        public int? InsuranceClassId { get; set; }

        [JsonProperty("points_earned")]
        public string PointsEarned { get; set; }

        [JsonProperty("points_required")]
        public decimal? PointsRequired { get; set; }

        [JsonProperty("maximum_points_discount")]
        public decimal? MaximumPointsDiscount { get; set; }

        [JsonProperty("image")]
        public IEnumerable<WpImage> Images { get; set; }

        /// <summary>
        /// Drops images whose Url contains placeholder and materialises the rest as a list; the
        /// result is null when Images is null.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<WpImage> VisibleImages => Images?.Where(image => !image.Url.Contains("placeholder"))
            .ToList();

        [JsonProperty("attributes")]
        public IEnumerable<WpVariationAttribute> Attributes { get; set; }

        [JsonProperty("custom_fields")]
        public IDictionary<string, string> CustomFields { get; set; }

        [JsonProperty("custom_fields_v2")]
        public List<WpCustomFieldV2> CustomFieldsV2 { get; set; }


        [JsonProperty("inventory")]
        public IEnumerable<WpProductInventory> Inventory { get; set; }

        [JsonIgnore]
        public string Barcode
        {
            get
            {
                // Returns an empty string for DefaultBarcode; any other stored value passes
                // through unchanged.
                if (BarcodeString != DefaultBarcode)
                {
                    return BarcodeString;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Raw value under variation_barcode, including the placeholder.
        /// </summary>
        public string BarcodeString => DictionaryParserUtil.GetString(CustomFields, BarcodeKey);

        /// <summary>
        /// Splits the same variation_barcode entry on commas, so one field can carry several
        /// barcodes.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<string> Barcodes => DictionaryParserUtil.GetStringListFromCommaSeparatedString(CustomFields, BarcodeKey);

        [JsonIgnore]
        public string VariationShelf => DictionaryParserUtil.GetString(CustomFields, VariationShelfKey);

        [JsonIgnore]
        public bool ToHide => DictionaryParserUtil.GetBool(CustomFields, ToHideKey);

        [JsonIgnore]
        public decimal ConversionRate
        {
            get
            {
                // Falls back to 1 when the entry is missing or not positive; for example, 0 or -3
                // give 1 while 12 gives 12, so the result is always positive.
                var defaultValue = 1m;
                var value = DictionaryParserUtil.GetDecimal(CustomFields, ConversionRateKey, defaultValue);
                return value > 0 ? value : defaultValue;
            }
        }

        public string ConversionRateGroup => DictionaryParserUtil.GetString(CustomFields, ConversionRateGroupKey);

        [JsonIgnore]
        public decimal MinimumPrice
        {
            get => DictionaryParserUtil.GetDecimal(CustomFields, MinimumPriceKey);
            // Writes back into CustomFields under minprice, the same entry the getter reads.
            set => DictionaryParserUtil.SetDecimal(CustomFields, MinimumPriceKey, value);
        }

        [JsonIgnore, LocalAnnotation]
        public IList<Discount> Discounts { get; set; } = new List<Discount>();

        [JsonIgnore]
        public bool IsVisible => !ToHide;

        [JsonIgnore]
        public decimal? RegularPriceBeforeDiscount { get; set; }

        /// <summary>
        /// Sale price wins over regular price, whatever the sale dates are; with neither set the
        /// price is 0.
        /// </summary>
        [JsonIgnore]
        public decimal EffectivePrice => SalePrice ?? RegularPrice ?? 0;

        [JsonIgnore]
        public int TradeAgreementItemId { get; set; }

        [JsonProperty("bill_of_materials")]
        public List<WpBillOfMaterial> BillOfMaterials { get; set; }

        /// <summary>
        /// Copies Inventory into a new list on every access; the list is empty when Inventory is
        /// null.
        /// </summary>
        [BsonIgnore]
        [JsonIgnore]
        List<WpProductInventory> InventoryList => Inventory?.ToList() ?? new List<WpProductInventory>();

        /// <summary>
        /// The special field names that RetrieveValueForSpecialField recognises.
        /// </summary>
        public static readonly string[] FieldsOfSpecialPath = {SKUSpecialField, HeightSpecialField, VariationBarcodeSpecialField };

        /// <summary>
        /// Each thumbnail getter uses the first visible image and returns null when there is none
        /// or Images is null.
        /// </summary>
        public string GetSmallThumbnailImageUrl()
        {
            return VisibleImages?.FirstOrDefault()?.GetSmallThumbnailImageUrl();
        }

        public string GetMediumThumbnailImageUrl()
        {
            return VisibleImages?.FirstOrDefault()?.GetMediumThumbnailImageUrl();
        }

        public string GetLargeThumbnailImageUrl()
        {
            return VisibleImages?.FirstOrDefault()?.GetLargeThumbnailImageUrl();
        }

        public decimal? GetSalesRemainingDays()
        {
            // Both dates must be set, although only DateOnSaleTo is used.
            if (DateOnSaleFrom != null && DateOnSaleTo != null)
            {
                // Counts calendar days from today up to the end date, inclusive: ending today
                // gives 1, tomorrow gives 2, yesterday gives 0.
                var remainingTimeSpan = DateOnSaleTo?.Date - DateTime.Now.Date;
                return remainingTimeSpan.GetValueOrDefault().Days + 1;
            }

            return null;
        }

        /// <summary>
        /// Strips the -1 suffix, so ABC-1 becomes ABC; other SKUs are returned unchanged, and a
        /// null SKU becomes an empty string.
        /// </summary>
        public string GetWholeSaleSku()
        {
            var sku = Sku ?? "";
            if (sku.EndsWith(WholeSaleSkuEnding))
            {
                var length = sku.Length;
                sku = sku.Substring(0, length - 2);
            }

            return sku;
        }

        public List<WpProductInventory> GetInventoryListByBranch(IRawMaterialMeta branch)
        {
            // A null branch selects inventory rows whose BranchId is 0.
            var branchId = branch?.Id ?? 0;
            return InventoryList.Where(i => i.BranchId == branchId)
                .ToList();
        }

        /// <summary>
        /// True only when the conversion rate is exactly 1, which includes the fallback for missing
        /// or non-positive entries.
        /// </summary>
        internal bool IsSmallestUom()
        {
            return ConversionRate == 1;
        }

        /// <summary>
        /// Maps a special field name to text: SKU gives the SKU (empty if null), Variation Barcode
        /// gives Barcode, and unknown names give null.
        /// </summary>
        public string RetrieveValueForSpecialField(string specialPath) {

            if (specialPath == SKUSpecialField) return $"{Sku}";

            if (specialPath == HeightSpecialField) {
                // When Dimensions or Height is null the test passes and an empty string is
                // returned; a Height that IsNullOrEmpty reports as empty falls through to null.
                if (!(this.Dimensions?.Height?.IsNullOrEmpty() ?? false)) return $"{this.Dimensions?.Height}";
            }
            if (specialPath == VariationBarcodeSpecialField) return $"{Barcode}";
            return null;

        }
    }
}
