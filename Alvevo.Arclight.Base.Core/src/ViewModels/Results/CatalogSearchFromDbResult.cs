/*
 * Carries the catalog items found by a database search, with the search text, a loading flag and
 * an optional product id.
 */
using System.Collections.Generic;

using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Interfaces;

namespace Alvevo.Arclight.Base.Core.ViewModels.Results
{
    public class CatalogSearchFromDbResult : CatalogSearchResult, ISearchResultWithProductId
    {
        public IList<ICatalogItem> SearchResultItems { get; set; }
        public bool IsLoading { get; set; }
        public int? ProductId { get; set; }

        /// <summary>
        /// Like the Lucene result, it passes AppResource.Search to the base as the category name
        /// and keeps only the category id from the caller. The items, loading flag and product id
        /// are stored as given.
        /// </summary>
        public CatalogSearchFromDbResult(
            int categoryId,
            string searchText,
            IList<ICatalogItem> searchResultItems,
            bool isLoading,
            int? productId = null) : base(categoryId, AppResource.Search)
        {
            SearchText = searchText;
            SearchResultItems = searchResultItems;
            IsLoading = isLoading;
            ProductId = productId;
        }
    }
}
