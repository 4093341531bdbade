/*
 * Extends the Lucene search result with the advanced search fields used, a flag for more than a
 * hundred hits, and an optional product id.
 */
using System.Collections.Generic;

using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.Core.ViewModels.Results
{
    public class CatalogAdvanceSearchResult : CatalogLuceneSearchResult, ISearchResultWithProductId
    {
        /// <summary>
        /// Has the same name as the base class property; the base constructor fills that one and
        /// this constructor fills this one, both with the same list.
        /// </summary>
        public List<LuceneSearchResult> SearchResultItems { get; set; }
        public List<ProductAdvanceSearchFieldItemViewModel> ProductAdvanceSearchFields { get; set; }
        public bool ResultCountIsMoreThanHundred { get; set; }
        public int? ProductId { get; set; }

        /// <summary>
        /// The base call passes AppResource.Search as the base's search text, which in turn passes
        /// it to CatalogSearchResult as the category name. The caller's category id goes through
        /// unchanged.
        /// </summary>
        public CatalogAdvanceSearchResult(
            int categoryId,
            string searchText,
            List<LuceneSearchResult> searchResultItems,
            List<ProductAdvanceSearchFieldItemViewModel> productAdvanceSearchFields,
            bool resultCountIsMoreThanHundred,
            int? productId = null) : base(categoryId, AppResource.Search, searchResultItems)
        {
            // Replaces the AppResource.Search value that the base constructor put in SearchText,
            // so the caller's text is what remains.
            SearchText = searchText;
            SearchResultItems = searchResultItems;
            ProductAdvanceSearchFields = productAdvanceSearchFields;
            ResultCountIsMoreThanHundred = resultCountIsMoreThanHundred;
            ProductId = productId;
        }
    }
}
