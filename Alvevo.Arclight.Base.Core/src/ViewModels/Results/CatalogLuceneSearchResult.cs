/*
 * Carries the Lucene search hits for a category, with the search text and an optional product id.
 */
using System.Collections.Generic;

using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Interfaces;

namespace Alvevo.Arclight.Base.Core.ViewModels.Results
{
    public class CatalogLuceneSearchResult : CatalogSearchResult, ISearchResultWithProductId
    {
        public List<LuceneSearchResult> SearchResultItems { get; set; }
        public int? ProductId { get; set; }

        /// <summary>
        /// Passes AppResource.Search to CatalogSearchResult as the category name, so these results
        /// carry that label instead of a real category name. Only the category id comes from the
        /// caller.
        /// </summary>
        public CatalogLuceneSearchResult(
            int categoryId,
            string searchText,
            List<LuceneSearchResult> searchResultItems,
            int? productId = null) : base(categoryId, AppResource.Search)
        {
            // The base constructor leaves SearchText unset, so it is filled here.
            SearchText = searchText;
            SearchResultItems = searchResultItems;
            ProductId = productId;
        }
    }
}
