/*
 * Holds string constants for the catalog and cart pages, each equal to its own field name.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public static class PageType
    {
        public const string CatalogPage = "CatalogPage";
        public const string CartPage = "CartPage";
    }
}
