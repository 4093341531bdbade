/*
 * Holds one search hit. It has plain and highlighted forms of the name, description and SKU, a
 * supplier code, and an IsCategory flag. Two constructors differ only in whether AncestorIds,
 * TagIds and ProductGroups are given.
 */
namespace Alvevo.Arclight.Base.Core.Models.Alvevo;


public class LuceneSearchResult
{
    public string Id { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public string Sku { get; set; }

    public string SupplierCode { get; set; }

    public string HighlightedName { get; set; }

    public string HighlightedDescription { get; set; }

    public string HighlightedSku { get; set; }

    public bool IsCategory { get; set; }

    public string AncestorIds { get; set; }

    public string TagIds { get; set; }

    public string ProductGroups { get; set; }

    /// <summary>
    /// Leaves AncestorIds, TagIds and ProductGroups null.
    /// </summary>
    public LuceneSearchResult(
        string id,
        string name,
        string description,
        string sku,
        string supplierCode,
        string highlightedName,
        string highlightedDescription,
        string highlightedSku,
        bool isCategory)
    {
        Id = id;
        Name = name;
        Description = description;
        Sku = sku;
        SupplierCode = supplierCode;
        IsCategory = isCategory;
        HighlightedName = highlightedName;
        HighlightedDescription = highlightedDescription;
        HighlightedSku = highlightedSku;
    }

    /// <summary>
    /// Same as the shorter constructor, plus the three extra strings placed before isCategory,
    /// which stays the last parameter in both.
    /// </summary>
    public LuceneSearchResult(
        string id,
        string name,
        string description,
        string sku,
        string supplierCode,
        string highlightedName,
        string highlightedDescription,
        string highlightedSku,
        string ancestorIds,
        string tagIds,
        string productGroups,
        bool isCategory)
    {
        Id = id;
        Name = name;
        Description = description;
        Sku = sku;
        SupplierCode = supplierCode;
        IsCategory = isCategory;
        AncestorIds = ancestorIds;
        TagIds = tagIds;
        ProductGroups = productGroups;
        HighlightedName = highlightedName;
        HighlightedDescription = highlightedDescription;
        HighlightedSku = highlightedSku;
    }
}
