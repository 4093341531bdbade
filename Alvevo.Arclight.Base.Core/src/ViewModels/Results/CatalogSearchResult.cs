/*
 * Base for the catalog search results. It holds the category id and name set by the constructor;
 * SearchText is left for subclasses or callers to fill, and stays null otherwise.
 */
using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.ViewModels.Results
{
    public class CatalogSearchResult
    {
        public int CategoryId { get; set; }
        public string CategoryName { get; set; }
        public string SearchText { get; set; }

        public CatalogSearchResult(int categoryId, string categoryName)
        {
            CategoryId = categoryId;
            CategoryName = categoryName;
        }
    }
}
