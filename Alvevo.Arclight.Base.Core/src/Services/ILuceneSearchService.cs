/*
 * Declares a Lucene.Net search index service with two parallel indexes: a main one with a
 * replaceable Analyzer, and a whitespace one with its own WhitespaceAnalyzer, writer, directory
 * and status. The main index is initialized by name, filled with categories, product summaries or
 * products, committed, searched with optional category and filter options, and disposed. Index
 * contents can also be cleared, deleted by name or all at once, and counted per field.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Index;
using Lucene.Net.Store;
namespace Alvevo.Arclight.Base.Core.Services
{
	public interface ILuceneSearchService
	{
		/// <summary>
		/// Settable, so callers as well as the implementation can change the indexing status.
		/// </summary>
		LuceneIndexingStatus Status { get; set; }
		IndexWriter Writer { get; }
		Analyzer Analyzer { get; }
		bool IsDownloadingAndIndexingProductsForAdvanceSearch { get; set; }
		/// <summary>
		/// The whitespace index has its own status, separate from Status above.
		/// </summary>
		LuceneIndexingStatus WhitespaceIndexingStatus { get; set; }
		WhitespaceAnalyzer WhitespaceAnalyzer { get; }
		IndexWriter WhitespaceWriter { get; }
		FSDirectory WhitespaceIndexDirectory { get; }
		/// <summary>
		/// Paired with DisposeWhitespaceAnalyzer, which takes no index name.
		/// </summary>
		void InitializeWhitespaceAnalyzer(string indexName);
		void DisposeWhitespaceAnalyzer();
		FSDirectory Directory { get; }
		/// <summary>
		/// customAnalyzer defaults to null.
		/// </summary>
		void Initialize(string indexName, Analyzer customAnalyzer = null);
		/// <summary>
		/// isForced defaults to false.
		/// </summary>
		Task UpdateIndexAsync(Supplier supplier, bool isForced = false);
		void UpdateAdvanceSearchIndexAsync(Supplier supplier, IList<WpProduct> productsData = null);
		void Dispose();
		void SwitchAnalyzer(Analyzer newAnalyzer, string indexName);
		/// <summary>
		/// Overloads differ only by an added categoryId; searchFilters defaults to null in each.
		/// </summary>
		IList<LuceneSearchResult> Search(string text, IList<SearchFilterOption> searchFilters = null);
		IList<LuceneSearchResult> Search(string text, string categoryId, IList<SearchFilterOption> searchFilters = null);
		IList<LuceneSearchResult> AdvancedSearch(IList<ProductAdvanceSearchFieldItemViewModel> productAdvanceSearchFields);
		/// <summary>
		/// Same overload shape as Search, returning LuceneSearchResult items.
		/// </summary>
		IList<LuceneSearchResult> SearchWithHighlight(string text, IList<SearchFilterOption> searchFilters = null);
		IList<LuceneSearchResult> SearchWithHighlight(string text, string categoryId, IList<SearchFilterOption> searchFilters = null);
		void ClearCurrentIndex();
		void AddCategoriesToIndex(IList<WpCategory> categories);
		void AddProductSummariesToIndex(IList<ProductSummary> products, IList<WpCategory> allCategories);
		void AddProductsToIndex(IList<WpProduct> products);
		/// <summary>
		/// Declared apart from the Add methods; with a Lucene IndexWriter, added documents are not
		/// seen by newly opened readers until a commit.
		/// </summary>
		void CommitChanges();
		void DeleteIndex(string indexName);
		void DeleteAllIndexes();
		/// <summary>
		/// Counts documents for a given field name rather than for the whole index.
		/// </summary>
		int GetDocumentCountInIndex(string field);
	}
}
