/*
 * Names the keys used for fields in Lucene search documents. Because they are public static fields
 * rather than constants, code can reassign them at run time.
 */
namespace Alvevo.Arclight.Base.Core.Enums
{
    public static class LuceneKeyNames
    {
        public static string Id = "Id";
        public static string Default = "Default";
        public static string AncestorCategoryIds = "AncestorCategoryIds";
        /// <summary>
        /// For the Original fields, the stored key is the string value rather than the field name,
        /// so "Original" never appears in the index key.
        /// </summary>
        public static string OriginalProductDisplayName = "ProductDisplayName";
        public static string OriginalProductDescription = "Description";
        public static string OriginalCategoryDisplayName = "CategoryDisplayName";
        public static string OriginalProductSku = "Sku";
        /// <summary>
        /// The Trimmed keys form a second set alongside the Original ones, one for each of display
        /// name, description, category name and SKU.
        /// </summary>
        public static string TrimmedProductDisplayName = "TrimmedProductDisplayName";
        public static string TrimmedProductDescription = "TrimmedProductDescription";
        public static string TrimmedCategoryDisplayName = "TrimmedCategoryDisplayName";
        public static string TrimmedProductSku = "TrimmedProductSku";
        public static string SupplierCode = "SupplierCode";
        public static string TagIds = "TagIds";
        public static string ProductGroup = "ProductGroup";
    }
}
