namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    /// <summary>
    /// An entry a catalog page lists: a category or a product.
    /// </summary>
    public interface ICatalogItem
    {
    }
}
