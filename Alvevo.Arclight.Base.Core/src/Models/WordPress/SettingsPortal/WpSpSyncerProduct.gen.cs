/*
 * Holds product sync settings: pricing and variant flags, keyword filters for which items sync or
 * hide, and file paths for CSVs, barcodes, images and price books. It also holds separators for
 * SKUs and categories and per-feature switches. Values are bound by key, so their order in the
 * payload does not matter.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal {
    public class WpSpSyncerProduct
    {

        [JsonProperty("AreCustomerTierBasedVariableProducts")]
        public bool AreCustomerTierBasedVariableProducts { get; set; }

        [JsonProperty("AreTaxInclusivePrices")]
        public bool AreTaxInclusivePrices { get; set; }

        [JsonProperty("AreUomBasedVariableProducts")]
        public bool AreUomBasedVariableProducts { get; set; }

        /// <summary>
        /// Typed as a list of object, so each branch entry keeps its JSON form, whether it is a
        /// number, a string or a nested object.
        /// </summary>
        [JsonProperty("BranchesToSyncStockQuantities")]
        public IList<Object> BranchesToSyncStockQuantities { get; set; }

        [JsonProperty("CreateStockAdjustmentsFromStockTakesSince")]
        public string CreateStockAdjustmentsFromStockTakesSince { get; set; }

        [JsonProperty("CsvDirectory")]
        public string CsvDirectory { get; set; }

        /// <summary>
        /// The hidden and synced keyword lists sit side by side, and nothing in this type checks
        /// that they do not overlap.
        /// </summary>
        [JsonProperty("ItemToBeHiddenKeywords")]
        public IList<string> ItemToBeHiddenKeywords { get; set; }

        [JsonProperty("ItemToBeSyncedKeywords")]
        public IList<string> ItemToBeSyncedKeywords { get; set; }

        /// <summary>
        /// Held as a string rather than a number, so converting it to a multiplier and handling bad
        /// text is left to the code that reads it.
        /// </summary>
        [JsonProperty("MinimumPriceMultiplier")]
        public string MinimumPriceMultiplier { get; set; }

        [JsonProperty("ProductBarcodesPath")]
        public string ProductBarcodesPath { get; set; }

        [JsonProperty("ProductImagesPath")]
        public string ProductImagesPath { get; set; }

        /// <summary>
        /// The replacement and separator strings have no length or content rule here, and each
        /// arrives as null when its key is missing.
        /// </summary>
        [JsonProperty("ProductImageSkuInvalidSymbolReplacement")]
        public string ProductImageSkuInvalidSymbolReplacement { get; set; }

        [JsonProperty("ProductImageSkuSequenceSeparator")]
        public string ProductImageSkuSequenceSeparator { get; set; }

        [JsonProperty("ShippingFeeStockItemCode")]
        public string ShippingFeeStockItemCode { get; set; }

        [JsonProperty("StockItemBackordersAllowedOverwrite")]
        public bool StockItemBackordersAllowedOverwrite { get; set; }

        [JsonProperty("SubcategorySeparator")]
        public string SubcategorySeparator { get; set; }

        [JsonProperty("ToCapturePriceBookDiscountAsSalePrice")]
        public bool ToCapturePriceBookDiscountAsSalePrice { get; set; }

        [JsonProperty("ToSyncBuyXFreeYBundles")]
        public bool ToSyncBuyXFreeYBundles { get; set; }

        [JsonProperty("ToSyncPriceBook")]
        public bool ToSyncPriceBook { get; set; }

        [JsonProperty("ToSyncProductVisibilities")]
        public bool ToSyncProductVisibilities { get; set; }

        [JsonProperty("ToSyncStockItemCategories")]
        public bool ToSyncStockItemCategories { get; set; }

        [JsonProperty("ToSyncStockItemComplexCategories")]
        public bool ToSyncStockItemComplexCategories { get; set; }

        [JsonProperty("ToSyncStockItemDescriptions")]
        public bool ToSyncStockItemDescriptions { get; set; }

        [JsonProperty("ToSyncStockItemImages")]
        public bool ToSyncStockItemImages { get; set; }

        [JsonProperty("ToSyncStockItemVariationImages")]
        public bool ToSyncStockItemVariationImages { get; set; }

        [JsonProperty("ToSyncVolumePricings")]
        public bool ToSyncVolumePricings { get; set; }

        [JsonProperty("PriceBookPath")]
        public string PriceBookPath { get; set; }

        /// <summary>
        /// Shares its key name with the Mappings on the order and user settings, but each class
        /// binds it separately from its own section.
        /// </summary>
        [JsonProperty("Mappings")]
        public IDictionary<string, string> Mappings { get; set; }

        [JsonProperty("ToUnpublishOutOfStockItems")]
        public bool ToUnpublishOutOfStockItems { get; set; }
    }

}
