/*
 * Keeps two on-disk Lucene indexes under the user's documents folder and searches them. The main
 * index holds category and product-summary documents analyzed with the standard analyzer or one
 * the caller supplies; UpdateIndexAsync rebuilds it inside a cooldown, and the service reports
 * progress through MessagingCenter. The second index is analyzed by whitespace and holds
 * configurable product and variation fields for AdvancedSearch. Initialize, and
 * InitializeWhitespaceAnalyzer for the second index, must run before the matching indexing or
 * search methods, because those dereference the writers they create. Each search normalizes the
 * input, turns every word into a substring wildcard that must match one of the chosen fields, and
 * reads at most 100 hits through a reader taken from the writer.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Repositories;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Search.Highlight;
using Lucene.Net.Store;
using Lucene.Net.Util;
using Xamarin.Forms;

#endregion

namespace Alvevo.Arclight.Base.Core.Services
{
    //https://stackoverflow.com/questions/32579910/lucene-net-performs-inexact-search-by-default
    //https://lucene.apache.org/core/2_9_4/queryparsersyntax.html#NoFuzzyQueries
    //https://lucene.apache.org/core/2_9_4/queryparsersyntax.html#Wildcard%20Searches
    //Lucene.NET Query Syntax https://stackoverflow.com/questions/55311279/how-to-completely-remove-fuzzy-queries
    //https://lucene.apache.org/core/6_0_1/queryparser/org/apache/lucene/queryparser/classic/package-summary.html#package.description
    //https://lucene.apache.org/core/3_0_3/queryparsersyntax.html
    //https://oxygenxml.com/xml_editor/understanding_the_search_result_set.html
    //https://stackoverflow.com/questions/10542673/how-to-search-for-documents-that-dont-contain-a-term-using-luceneis-it-even-pos
    //https://stackoverflow.com/questions/16829170/lucene-much-different-searchresult-count-in-query-than-direct-sql
    //https://stackoverflow.com/questions/14125064/is-it-possible-to-disable-stop-word-processing-in-lucene-simple-analyzer
    //https://flylib.com/books/en/3.126.1.53/1/
    //https://stackoverflow.com/questions/14831846/lucene-if-i-wanted-to-exactly-match-document-field
    //https://stackoverflow.com/questions/9803683/lucene-files-what-are-they-and-is-it-possible-to-get-lucene-to-create-only-one
    //https://lucene.apache.org/core/old_versioned_docs/versions/2_9_1/fileformats.html#CompoundFile

    public class LuceneSearchService : ILuceneSearchService
    {
        /// <summary>
        /// Upper bound passed to every IndexSearcher.Search call. Lucene collects only the
        /// top-scoring N hits, so any match ranked below the 100th is dropped and cannot be paged
        /// to.
        /// </summary>
        private const int SearchLimitCount = 100;
        /// <summary>
        /// Folder under MyDocuments that holds every index. DeleteAllIndexes removes this whole
        /// folder, so both the main and the whitespace indexes go with it.
        /// </summary>
        private const string RootDirectory = "indexes";
        /// <summary>
        /// Passed to the cooldown service together with the supplier, so the service can identify
        /// the summary indexing job.
        /// </summary>
        private const string SummaryIndexingCooldownKey = "summary_indexing";
        /// <summary>
        /// Compatibility version given to every analyzer, writer config and query parser here.
        /// Index files and parsing behavior follow Lucene 4.8 rules.
        /// </summary>
        public const LuceneVersion AppLuceneVersion = LuceneVersion.LUCENE_48;

        /// <summary>
        /// Dependencies the indexing methods rely on: _product fetches categories, summaries and
        /// full products; _productIntegrity computes a summary's ancestor categories; _settings
        /// supplies the advanced-search field list and the non-alphanumeric search flag.
        /// </summary>
        private readonly ICooldownService _cooldown;
        private readonly IProductRepository _product;
        private readonly IProductIntegrityService _productIntegrity;
        private readonly ISessionService _session;
        private readonly ISettingsService _settings;

        /// <summary>
        /// Markup wrapped around matched text in highlighted results.
        /// RemoveHtmlTagsExceptHighlightedText also looks for this exact string to protect it while
        /// stripping other HTML, so changing it changes both the output and that protection step.
        /// </summary>
        public const string StartTag = "<span style=\"background-color: #ffffba; color: black;\">";
        public const string EndTag = "</span>";

        //index handling
        private const string WhitespaceIndexFilePostfix = "WhitespaceAnalyzer";

        /// <summary>
        /// Only stores the dependencies. No directory or writer is opened until Initialize runs.
        /// </summary>
        public LuceneSearchService(
            ICooldownService cooldown,
            IProductRepository product,
            IProductIntegrityService productIntegrity,
            ISessionService sessionService,
            ISettingsService settings)
        {
            _cooldown = cooldown;
            _product = product;
            _productIntegrity = productIntegrity;
            _session = sessionService;
            _settings = settings;
        }

        /// <summary>
        /// Set by Initialize or SwitchAnalyzer and null before then. Every search and the indexing
        /// methods dereference Writer, so calling them first throws; only ClearCurrentIndex guards
        /// against null.
        /// </summary>
        public FSDirectory Directory { get; private set; }
        public IndexWriter Writer { get; private set; }
        public Analyzer Analyzer { get; private set; }
        /// <summary>
        /// Set to Initializing by Initialize, then moved through Indexing, Error and
        /// IndexingCompleted by the update methods.
        /// </summary>
        public LuceneIndexingStatus Status { get; set; }

        /// <summary>
        /// Opens or creates the index at MyDocuments/indexes/indexName and keeps its writer open
        /// for both indexing and searching. An IndexWriter holds the folder's write lock, so
        /// another writer on the same folder can only be opened after Dispose, which is the order
        /// SwitchAnalyzer follows.
        /// </summary>
        public void Initialize(string indexName, Analyzer customAnalyzer = null)
        {
            Status = LuceneIndexingStatus.Initializing;

            //https://stackoverflow.com/questions/25306731/set-result-limit-of-lucene-searching
            //https://lucene.apache.org/core/2_3_2/queryparsersyntax.html#Grouping
            var path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), RootDirectory, indexName);

            //doc - https://lucenenet.apache.org/docs/3.0.3/d0/db4/_standard_analyzer_8cs_source.html
            //https://stackoverflow.com/questions/51620645/lucene-net-no-results-from-a-large-index
            Analyzer = customAnalyzer ?? new StandardAnalyzer(AppLuceneVersion);
            // The writer config keeps Lucene's default open mode, which appends to an existing
            // index in the folder and creates one if none exists.
            Directory = FSDirectory.Open(path);
            var indexConfig = new IndexWriterConfig(AppLuceneVersion, Analyzer);
            Writer = new IndexWriter(Directory, indexConfig);
        }

        /// <summary>
        /// Subscribers must listen for "LuceneIndexingStatusChanged" with the type arguments
        /// &lt;object, LuceneIndexingStatus&gt; to receive these updates.
        /// </summary>
        private void SendMessage(LuceneIndexingStatus status)
            => MessagingCenter.Send<object, LuceneIndexingStatus>(this, "LuceneIndexingStatusChanged", status);

        /// <summary>
        /// Rebuilds the main index for a supplier through the cooldown service. The first delegate
        /// does the real work. The second delegate only sets Status to IndexingCompleted and
        /// broadcasts nothing. When each delegate runs, and what the 12 * 60 and isForced arguments
        /// mean, is decided by the cooldown service.
        /// </summary>
        public async Task UpdateIndexAsync(Supplier supplier, bool isForced = false)
        {
            await _cooldown.Run(
                supplier,
                SummaryIndexingCooldownKey,
                async () =>
                {
                    try
                    {
                        // Categories are fetched first because AddProductSummariesToIndex needs
                        // the full category list to compute each product's ancestors.
                        var categories = await _product.FetchAndCacheCategoriesAsync(supplier, true);
                        var products = await _product.FetchProductSummariesAsync(supplier);

                        //Send indexing is in progress status to the subscribers
                        Status = LuceneIndexingStatus.Indexing;
                        SendMessage(Status);

                        // DeleteAll is only pending until the commit in finally. If an add throws
                        // part way through, that commit still persists the deletion plus whatever
                        // documents were added before the error.
                        ClearCurrentIndex();
                        AddCategoriesToIndex(categories);
                        AddProductSummariesToIndex(products, categories);
                    }
                    catch (Exception exception)
                    {
                        PrintingService.PrintDebugInfo(exception);
                        Console.WriteLine("Index download error:" + exception.StackTrace);
                        // Error lasts only until the finally block sets IndexingCompleted, so the
                        // broadcast message always carries IndexingCompleted.
                        Status = LuceneIndexingStatus.Error;
                    }
                    finally
                    {
                        // Committing in finally makes the rebuilt, or partly rebuilt, index
                        // durable whether or not an exception occurred.
                        CommitChanges();
                        //Send complete message to the subscirbers
                        Status = LuceneIndexingStatus.IndexingCompleted;
                        SendMessage(Status);
                    }
                },
                async () => { Status = LuceneIndexingStatus.IndexingCompleted; },
                12 * 60,
                isForced);
        }

        /// <summary>
        /// The writer is disposed before the directory it writes to, which also releases the
        /// folder's write lock. The whitespace index has its own DisposeWhitespaceAnalyzer and is
        /// not touched here.
        /// </summary>
        public void Dispose()
        {
            Writer?.Dispose();
            Directory?.Dispose();
        }

        /// <summary>
        /// Reopens the named index with a new analyzer without changing Status. Documents already
        /// in the folder keep the terms the old analyzer produced, so queries parsed with the new
        /// one may not match them until they are reindexed.
        /// </summary>
        public void SwitchAnalyzer(Analyzer newAnalyzer, string indexName)
        {
            Dispose();

            var path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), RootDirectory, indexName);

            Analyzer = newAnalyzer;
            Directory = FSDirectory.Open(path);
            var indexConfig = new IndexWriterConfig(AppLuceneVersion, Analyzer);
            Writer = new IndexWriter(Directory, indexConfig);
        }

        /// <summary>
        /// Flush writes buffered documents into a segment without merging or applying deletes.
        /// Commit then applies every pending add and delete and syncs them to disk, so they survive
        /// a restart.
        /// </summary>
        public void CommitChanges()
        {
            //https://lucenenet.apache.org/docs/4.8.0/api/core/Lucene.Net.Index.IndexWriter.html#Lucene_Net_Index_IndexWriter_Commit
            //write index just added
            Writer.Flush( /*triggerMerge*/ false, /*applyAllDeletes*/ false);

            //https://lucenenet.apache.org/docs/4.8.0/api/core/Lucene.Net.Index.IndexWriter.html#Lucene_Net_Index_IndexWriter_Commit
            //write all pending added (int _product, remove) documents and flush to disk
            Writer.Commit();
        }

        /// <summary>
        /// DeleteAll removes every document, categories and products alike. It takes effect for
        /// readers once deletes are applied or the writer commits.
        /// </summary>
        public void ClearCurrentIndex()
        {
            if (Writer != null)
            {
                //Delete all existing index in the Index Directory
                Writer.DeleteAll();
            }
        }

        /// <summary>
        /// Produces the normalized search text that callers split on single spaces. For example, "
        /// Red-Box  (XL) " becomes "  Red Box  XL " after basic trimming, then "Red Box  XL" after
        /// Trim, then "Red Box XL" once double spaces collapse. Because of this, the split yields
        /// no empty words.
        /// </summary>
        private string GetTrimmedText(string text)
        {
            var trimmed = GetBasicTrimmedText(text);
            trimmed = trimmed.Trim();
            var options = RegexOptions.None;
            var regex = new Regex("[ ]{2,}", options);
            trimmed = regex.Replace(trimmed, " ");
            return trimmed;
        }

        /// <summary>
        /// Null becomes empty. Each run of hyphens becomes one space, then everything except ASCII
        /// letters, digits and spaces is deleted, so "Café" becomes "Caf". The same function fills
        /// the Trimmed fields at index time and shapes query words, so both sides agree. On an
        /// exception it returns the input unchanged, with null already turned into empty.
        /// </summary>
        private string GetBasicTrimmedText(string text)
        {
            try
            {
                //https://stackoverflow.com/questions/6638180/remove-all-diacritics-accents-from-a-string-in-net
                text = text ?? "";
                var customTrimmedText = text.ToString(CultureInfo.InvariantCulture);

                //trim specific char - https://stackoverflow.com/questions/17525442/regex-how-to-remove-all-but-alphanumeric-characters
                //removing '-'
                var regex4ToSingleSpace = new Regex("[-]+");
                customTrimmedText = regex4ToSingleSpace.Replace(customTrimmedText, " ");

                //remove all except number and alphabet characers - https://stackoverflow.com/questions/23229554/how-do-i-remove-special-characters-from-a-string-in-c
                var regexForAlphaNumeric = new Regex("[^0-9a-zA-Z ]+");
                customTrimmedText = regexForAlphaNumeric.Replace(customTrimmedText, string.Empty);

                return customTrimmedText;
            }
            catch (Exception e)
            {
                PrintingService.PrintDebugInfo(e);
                return text;
            }
        }

        /// <summary>
        /// Turns "box" into "*box*", so each word matches as a substring of an indexed token. This
        /// only parses when the QueryParser has AllowLeadingWildcard enabled.
        /// </summary>
        private string AddWildcardToText(string text)
        {
            return "*" + text + "*";
        }

        /// <summary>
        /// Builds the main-index query in the form +(+AncestorCategoryIds:id) +(+word1Clause
        /// +word2Clause ...). Every word must match at least one of the selected trimmed fields,
        /// and when categoryId is given, the document must also list that id among its ancestors.
        /// For example, "red box" with no filters yields two MUST clauses, each of which is an OR
        /// across the four trimmed fields.
        /// </summary>
        private BooleanQuery CategoryProductSearchQuery(
            string text,
            string categoryId,
            IList<SearchFilterOption> searchFilterOption = null)
        {
            //categories - Add field's value as null to make no entry without category id exist
            //add category id first (if exist), then product filter (if exist)
            var categoryFilterQuery = new BooleanQuery();

            var productFilterQuery = new BooleanQuery();

            //https://stackoverflow.com/questions/906942/why-doesnt-string-split-work-in-c-sharp
            var texts = text.Split(" ");

            var parser = new QueryParser(AppLuceneVersion, LuceneKeyNames.Default, Analyzer);
            if (!string.IsNullOrEmpty(categoryId))
            {
                // categoryId goes into the query string without escaping, so it is parsed as query
                // syntax. The stored ancestor ids are space-joined and tokenized, so
                // "AncestorCategoryIds:7" matches a document whose ancestors are "3 7".
                var ancesorEntry = $"{LuceneKeyNames.AncestorCategoryIds}:{categoryId}";

                //https://stackoverflow.com/questions/55311279/how-to-completely-remove-fuzzy-queries
                //https://lucenenet.apache.org/docs/3.0.3/d8/db9/class_lucene_1_1_net_1_1_query_parser_1_1_query_parser.html
                var parsedQuery = parser.Parse(ancesorEntry);
                categoryFilterQuery.Add(parsedQuery, Occur.MUST);
            }

            foreach (var queryText in texts)
            {
                // Escaping protects query syntax characters. With trimmed input only letters and
                // digits reach here, so in practice it changes nothing for these callers.
                string escaped = QueryParserBase.Escape(queryText);

                //Add the lead and trail wildcards
                var escapedWithWildcard = AddWildcardToText(escaped);

                // An empty result only happens when filters are supplied but none is a recognized
                // option. That word then adds no clause at all.
                var queryTextWithFilters = GetSearchQueryBasedOnFilters(escapedWithWildcard, searchFilterOption);
                if (!string.IsNullOrEmpty(queryTextWithFilters))
                {
                    //https://stackoverflow.com/questions/34841246/what-causes-exception-trying-to-use-lucene-net-querywordquery
                    parser.AllowLeadingWildcard = true;

                    var parsedQuery = parser.Parse(queryTextWithFilters);
                    productFilterQuery.Add(parsedQuery, Occur.MUST);
                }
            }

            // If every word was dropped, productFilterQuery has no clauses. A required empty
            // BooleanQuery matches no documents, so the search returns nothing.
            var filter = new BooleanQuery();

            //if category doesn't exist, no need to add to filter
            if (!string.IsNullOrEmpty(categoryId))
            {
                filter.Add(categoryFilterQuery, Occur.MUST);
            }

            filter.Add(productFilterQuery, Occur.MUST);
            return filter;
        }

        /// <summary>
        /// Turns one wildcard term into an OR across fields. A null or empty filter list searches
        /// all four trimmed fields, without parentheses. Otherwise, for example, [Name, Sku] with
        /// "*red*" gives "(TrimmedProductDisplayName:*red* OR TrimmedProductSku:*red*)", where the
        /// parentheses keep the OR isolated inside its clause. Duplicate options repeat their
        /// clause. If no option is recognized, the result is an empty string.
        /// </summary>
        private string GetSearchQueryBasedOnFilters(
            string queryTextInitial,
            IList<SearchFilterOption> searchFilterOption = null)
        {
            var searchOption = searchFilterOption ?? new List<SearchFilterOption>();

            //https://stackoverflow.com/questions/14132789/relevance-score-for-lucene-4-0-termscoredocscollector-gethits-returns-maxfloat
            if (searchOption.Count <= 0)
            {
                var queryTextResult =
                    $"{LuceneKeyNames.TrimmedCategoryDisplayName}:{queryTextInitial} OR {LuceneKeyNames.TrimmedProductDescription}:{queryTextInitial} OR {LuceneKeyNames.TrimmedProductSku}:{queryTextInitial} OR {LuceneKeyNames.TrimmedProductDisplayName}:{queryTextInitial}";
                return queryTextResult;
            }

            var queryText = string.Empty;
            foreach (var searchFilter in searchOption)
            {
                if (searchFilter == SearchFilterOption.Category)
                {
                    queryText += string.IsNullOrEmpty(queryText)
                        ? $"{LuceneKeyNames.TrimmedCategoryDisplayName}:{queryTextInitial}"
                        : $" OR {LuceneKeyNames.TrimmedCategoryDisplayName}:{queryTextInitial}";
                }
                else if (searchFilter == SearchFilterOption.Name)
                {
                    queryText += string.IsNullOrEmpty(queryText)
                        ? $"{LuceneKeyNames.TrimmedProductDisplayName}:{queryTextInitial}"
                        : $" OR {LuceneKeyNames.TrimmedProductDisplayName}:{queryTextInitial}";
                }
                else if (searchFilter == SearchFilterOption.Sku)
                {
                    queryText += string.IsNullOrEmpty(queryText)
                        ? $"{LuceneKeyNames.TrimmedProductSku}:{queryTextInitial}"
                        : $" OR {LuceneKeyNames.TrimmedProductSku}:{queryTextInitial}";
                }
                else if (searchFilter == SearchFilterOption.Description)
                {
                    queryText += string.IsNullOrEmpty(queryText)
                        ? $"{LuceneKeyNames.TrimmedProductDescription}:{queryTextInitial}"
                        : $" OR {LuceneKeyNames.TrimmedProductDescription}:{queryTextInitial}";
                }
            }

            //add a paranthasis to be able to create an isolated query
            queryText = !string.IsNullOrEmpty(queryText) ? "(" + queryText + ")" : queryText;
            return queryText;
        }

        /// <summary>
        /// Maps hits to results in score order. A document with no stored category display name is
        /// treated as a product, and a document that has one is returned as a category with only
        /// its id and name. Fields a document lacks come back null from Get and are passed through
        /// unchanged, which is what AdvancedSearch results see for most product values.
        /// </summary>
        private IList<LuceneSearchResult> GetSearchResults(ScoreDoc[] hits, IndexSearcher searcher)
        {
            var searchResults = new List<LuceneSearchResult>();
            foreach (var hit in hits)
            {
                var document = searcher.Doc(hit.Doc);
                var id = document.Get(LuceneKeyNames.Id);
                var categoryDisplayName = document.Get(LuceneKeyNames.OriginalCategoryDisplayName);

                if (string.IsNullOrEmpty(categoryDisplayName))
                {
                    var displayName = document.Get(LuceneKeyNames.OriginalProductDisplayName);
                    var description = document.Get(LuceneKeyNames.OriginalProductDescription);
                    var sku = document.Get(LuceneKeyNames.OriginalProductSku);
                    var supplierCode = document.Get(LuceneKeyNames.SupplierCode);

                    searchResults.Add(new LuceneSearchResult(
                        id,
                        displayName,
                        description,
                        sku,
                        supplierCode,
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        false));
                }
                else
                {
                    searchResults.Add(new LuceneSearchResult(
                        id,
                        categoryDisplayName,
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        true));
                }
            }

            return searchResults;
        }

        /// <summary>
        /// Builds highlighted results. A product field is highlighted only if its filter option is
        /// in searchFilters, so with no filters product values come back unhighlighted. Category
        /// names and ancestor ids always go through the Lucene highlighter. The text argument is
        /// the raw user input and is used for the exact-phrase pass in HighlightText.
        /// </summary>
        private IList<LuceneSearchResult> HighlightSearchResults(
            ScoreDoc[] hits,
            IndexSearcher searcher,
            DirectoryReader reader,
            Highlighter highlighter,
            IList<SearchFilterOption> searchFilters,
            string text)
        {
            if (searchFilters == null)
            {
                searchFilters = new List<SearchFilterOption>();
            }

            var searchResults = new List<LuceneSearchResult>();
            foreach (var hit in hits)
            {
                var document = searcher.Doc(hit.Doc);
                var id = document.Get(LuceneKeyNames.Id);
                var categoryDisplayName = document.Get(LuceneKeyNames.OriginalCategoryDisplayName);
                var ancestorIds = document.Get(LuceneKeyNames.AncestorCategoryIds);

                if (string.IsNullOrEmpty(categoryDisplayName))
                {
                    var supplierCode = document.Get(LuceneKeyNames.SupplierCode);
                    var tagIds = document.Get(LuceneKeyNames.TagIds);
                    var productGroup = document.Get(LuceneKeyNames.ProductGroup);

                    // The display name is HTML-encoded before highlighting, and this encoded value
                    // is also what the result's plain display name carries. Description and SKU
                    // are stored values used without encoding.
                    var displayName = HttpUtility.HtmlEncode(document.Get(LuceneKeyNames.OriginalProductDisplayName));

                    // Each field runs through two passes: first the Lucene highlighter on its
                    // tokens, then HighlightText, which wraps literal occurrences of the whole
                    // input.
                    var displayNameFlag = searchFilters.Contains(SearchFilterOption.Name);
                    var searchedProductDisplayName = displayNameFlag
                        ? GetHighlightedTextAndRemoveHtmlTags(
                            reader,
                            hit.Doc,
                            highlighter,
                            displayName,
                            LuceneKeyNames.OriginalProductDisplayName)
                        : displayName;
                    searchedProductDisplayName = displayNameFlag
                        ? HighlightText(searchedProductDisplayName, text)
                        : searchedProductDisplayName;

                    var description = document.Get(LuceneKeyNames.OriginalProductDescription) ?? "";
                    // Missing descriptions and SKUs are coalesced to empty strings and skip
                    // highlighting, because AddSummaryProductToIndex only stores those fields when
                    // they are non-empty.
                    var descriptionFlag = searchFilters.Contains(SearchFilterOption.Description) &&
                                          !string.IsNullOrEmpty(description);
                    var searchedProductDescription = descriptionFlag
                        ? GetHighlightedTextAndRemoveHtmlTags(
                            reader,
                            hit.Doc,
                            highlighter,
                            description,
                            LuceneKeyNames.OriginalProductDescription)
                        : description;
                    searchedProductDescription = descriptionFlag
                        ? HighlightText(searchedProductDescription, text)
                        : searchedProductDescription;

                    var sku = document.Get(LuceneKeyNames.OriginalProductSku) ?? "";
                    var skuFlag = searchFilters.Contains(SearchFilterOption.Sku) && !string.IsNullOrEmpty(sku);
                    var searchedProductSku = skuFlag
                        ? GetHighlightedTextAndRemoveHtmlTags(
                            reader,
                            hit.Doc,
                            highlighter,
                            sku,
                            LuceneKeyNames.OriginalProductSku)
                        : sku;
                    searchedProductSku = skuFlag ? HighlightText(searchedProductSku, text) : searchedProductSku;

                    // The product result uses the longer constructor overload, which also carries
                    // ancestor ids, tag ids and product group.
                    searchResults.Add(new LuceneSearchResult(
                        id,
                        displayName,
                        description,
                        sku,
                        supplierCode,
                        searchedProductDisplayName,
                        searchedProductDescription,
                        searchedProductSku,
                        ancestorIds,
                        tagIds,
                        productGroup,
                        false));
                    continue;
                }

                // Category documents have no description or SKU. Their ancestor ids, both plain
                // and highlighted, go in the fourth and eighth constructor positions, which
                // product results from GetSearchResults fill with SKU values.
                var searchedCategoryDisplayName = GetHighlightedTextAndRemoveHtmlTags(
                    reader,
                    hit.Doc,
                    highlighter,
                    categoryDisplayName,
                    LuceneKeyNames.OriginalCategoryDisplayName);
                var searchedAncestorIds = GetHighlightedTextAndRemoveHtmlTags(
                    reader,
                    hit.Doc,
                    highlighter,
                    ancestorIds,
                    LuceneKeyNames.AncestorCategoryIds);

                searchResults.Add(new LuceneSearchResult(
                    id,
                    categoryDisplayName,
                    string.Empty,
                    ancestorIds,
                    string.Empty,
                    searchedCategoryDisplayName,
                    string.Empty,
                    searchedAncestorIds,
                    true));
            }

            return searchResults;
        }

        /// <summary>
        /// Opens a reader from the writer, so documents added but not yet committed are counted and
        /// pending deletes are applied. GetDocCount counts documents that have at least one term in
        /// the given field, which lets a field unique to categories or to products separate the two
        /// kinds.
        /// </summary>
        public int GetDocumentCountInIndex(string field)
        {
            //https://stackoverflow.com/questions/9699331/reading-the-conten-of-lucene-index
            using (DirectoryReader reader = Writer.GetReader(true))
            {
                return reader.GetDocCount(field);
            }
        }

        /// <summary>
        /// Searches the whole main index. The reader comes from the writer, so a search that runs
        /// while UpdateIndexAsync is adding documents sees the partly rebuilt index.
        /// </summary>
        public IList<LuceneSearchResult> Search(string text, IList<SearchFilterOption> searchFilters = null)
        {
            var trimmedText = GetTrimmedText(text);
            // Input that normalizes to nothing returns an empty list without touching the index.
            // For example, "-- !" becomes "  " and then "".
            if (string.IsNullOrEmpty(trimmedText) || string.IsNullOrWhiteSpace(trimmedText))
            {
                return new List<LuceneSearchResult>();
            }

            // Passing null for categoryId means the query has no ancestor clause.
            var query = CategoryProductSearchQuery(trimmedText, null, searchFilters);
            using (DirectoryReader reader = Writer.GetReader(true))
            {
                var searcher = new IndexSearcher(reader);
                var hits = searcher.Search(query, SearchLimitCount).ScoreDocs;

                return GetSearchResults(hits, searcher);
            }
        }

        /// <summary>
        /// Same as the overload above, but results must also list categoryId among their ancestor
        /// category ids.
        /// </summary>
        public IList<LuceneSearchResult> Search(string text, string categoryId,
            IList<SearchFilterOption> searchFilters = null)
        {
            var trimmedText = GetTrimmedText(text);
            if (string.IsNullOrEmpty(trimmedText) || string.IsNullOrWhiteSpace(trimmedText))
            {
                return new List<LuceneSearchResult>();
            }

            var query = CategoryProductSearchQuery(trimmedText, categoryId, searchFilters);
            using (DirectoryReader reader = Writer.GetReader(true))
            {
                var searcher = new IndexSearcher(reader);
                var hits = searcher.Search(query, SearchLimitCount).ScoreDocs;
                return GetSearchResults(hits, searcher);
            }
        }

        /// <summary>
        /// Highlighted search over the whole index. The query is built from the trimmed text, but
        /// the raw text is passed on for phrase highlighting.
        /// </summary>
        public IList<LuceneSearchResult> SearchWithHighlight(
            string text,
            IList<SearchFilterOption> searchFilters = null)
        {
            var trimmedText = GetTrimmedText(text);
            if (string.IsNullOrEmpty(trimmedText) || string.IsNullOrWhiteSpace(trimmedText))
            {
                return new List<LuceneSearchResult>();
            }

            using (DirectoryReader reader = Writer.GetReader(true))
            {
                var searcher = new IndexSearcher(reader);
                var query = CategoryProductSearchQuery(trimmedText, null, searchFilters);
                var hits = searcher.Search(query, SearchLimitCount).ScoreDocs;
                var highlighter = CreateHighlighter(query);

                return HighlightSearchResults(hits, searcher, reader, highlighter, searchFilters, text);
            }
        }

        /// <summary>
        /// SimpleHTMLEncoder escapes the text outside matches, and the formatter wraps each scoring
        /// token in StartTag and EndTag. QueryScorer weighs tokens by the terms of this same query.
        /// </summary>
        private static Highlighter CreateHighlighter(BooleanQuery query)
        {
            var htmlFormatter = new SimpleHTMLFormatter(StartTag, EndTag);
            var htmlEncoder = new SimpleHTMLEncoder();
            var highlighter = new Highlighter(htmlFormatter, htmlEncoder, new QueryScorer(query));
            return highlighter;
        }

        /// <summary>
        /// Category-restricted version of highlighted search. Its highlighter is built inline with
        /// the same settings as CreateHighlighter.
        /// </summary>
        public IList<LuceneSearchResult> SearchWithHighlight(string text, string categoryId,
            IList<SearchFilterOption> searchFilters = null)
        {
            var trimmedText = GetTrimmedText(text);
            if (string.IsNullOrEmpty(trimmedText) || string.IsNullOrWhiteSpace(trimmedText))
            {
                return new List<LuceneSearchResult>();
            }

            var query = CategoryProductSearchQuery(trimmedText, categoryId, searchFilters);
            //https://stackoverflow.com/questions/9699331/reading-the-conten-of-lucene-index
            using (DirectoryReader reader = Writer.GetReader(true))
            {
                var searcher = new IndexSearcher(reader);
                var hits = searcher.Search(query, SearchLimitCount).ScoreDocs;

                //https://stackoverflow.com/questions/35646373/c-sharp-lucene-net-3-0-3-dll-syntax-highlighter
                var htmlFormatter = new SimpleHTMLFormatter(StartTag, EndTag);
                var htmlEncoder = new SimpleHTMLEncoder();
                var highlighter = new Highlighter(htmlFormatter, htmlEncoder, new QueryScorer(query));

                return HighlightSearchResults(hits, searcher, reader, highlighter, searchFilters, text);
            }
        }

        /// <summary>
        /// Gets a token stream for the field from the reader, using a term vector when one exists
        /// and otherwise re-analyzing the stored value with Analyzer. It then asks for up to 10
        /// fragments and keeps the last one with a positive score. The highlighter's default
        /// fragmenter cuts text into pieces, so a long value may come back as just one fragment.
        /// When nothing scores, it falls back to the whole initialString.
        /// </summary>
        private string GetHighlightedTextAndRemoveHtmlTags(
            DirectoryReader reader,
            int docId,
            Highlighter highlighter,
            string initialString,
            string keyName)
        {
            var text = string.Empty;
            var stream = TokenSources.GetAnyTokenStream(reader, docId, keyName, Analyzer);
            foreach (var frag in highlighter.GetBestTextFragments(stream, initialString, false, 10))
            {
                if (frag != null && frag.Score > 0)
                {
                    text = frag.ToString();
                }
            }

            //remove values from html tags to show in app UI
            return RemoveHtmlTagsExceptHighlightedText(text == string.Empty ? initialString : text);
        }

        /// <summary>
        /// Strips or decodes all markup except the highlight spans. The spans are first swapped for
        /// the placeholders "tempStart" and "tempEnd", then the other HTML is removed with
        /// RemoveHtmlAndDecode and RemoveHtml, and finally the placeholders are restored. Any
        /// literal "tempStart" or "tempEnd" in the value, matched ignoring case, therefore also
        /// becomes a highlight tag. Null becomes empty.
        /// </summary>
        private static string RemoveHtmlTagsExceptHighlightedText(string value)
        {
            value = (value ?? "").Trim();

            value = value.ReplaceAll(StartTag, "tempStart", StringComparison.OrdinalIgnoreCase);
            value = value.ReplaceAll(EndTag, "tempEnd", StringComparison.OrdinalIgnoreCase);

            //https://stackoverflow.com/questions/55562708/why-html-removeallandencode-in-the-aspose-pdf-library-regsiters-as-ambiguous
            value = value.RemoveHtmlAndDecode();
            value = value.RemoveHtml();

            value = value.ReplaceAll("tempStart", StartTag, StringComparison.OrdinalIgnoreCase);
            value = value.ReplaceAll("tempEnd", EndTag, StringComparison.OrdinalIgnoreCase);
            return value;
        }

        /// <summary>
        /// Wraps every occurrence of the whole search input in highlight tags. The regex matches
        /// markup first, through the tag alternative, and returns it unchanged, so text inside tags
        /// is never wrapped. The Contains check is ordinal and case-sensitive while the replace
        /// ignores case. For example, for "Box and box", the input "box" wraps both words, but
        /// "BOX" fails Contains and changes nothing.
        /// </summary>
        private static string HighlightText(string oldText, string highlighted)
        {
            oldText = oldText ?? "";
            if (!oldText.Contains(highlighted))
            {
                return oldText;
            }

            var replacement = StartTag + highlighted + EndTag;

            //doc - https://stackoverflow.com/questions/5576182/using-c-sharp-how-should-i-best-find-text-in-another-string-and-highlight-it-in
            // Markup is matched first and kept as it is, so only text outside tags is wrapped.
            var pattern = "(<[^>]*>)|" + Regex.Escape(highlighted);
            oldText = Regex.Replace(oldText, pattern, m => m.Groups[1].Success ? m.Value : replacement,
                RegexOptions.IgnoreCase);
            return oldText;
        }

        //https://stackoverflow.com/questions/3062114/how-to-prevent-lucene-interpreting-numeric-and-colon-data
        //https://lucene.apache.org/core/2_9_4/queryparsersyntax.html#Grouping
        public void AddCategoriesToIndex(IList<WpCategory> categories)
        {
            var fieldStore = Field.Store.YES;
            foreach (var category in categories)
            {
                AddCategoryToIndex(category, fieldStore);
            }
        }

        /// <summary>
        /// Only category documents get OriginalCategoryDisplayName, which is how the result mappers
        /// tell them apart from products. AncestorIds [3, 7] become "3 7", which the analyzer
        /// splits into two terms so either id matches a category filter.
        /// </summary>
        public void AddCategoryToIndex(WpCategory category, Field.Store store)
        {
            var id = category.Id.ToString();
            var originalName = category.CategoryDisplayName;
            var ancestorIds = string.Join(" ", category.AncestorIds);
            var trimmedCategoryDisplayName = GetBasicTrimmedText(category.CategoryDisplayName);

            var doc = new Document
            {
                new TextField(LuceneKeyNames.Id, id, store),
                new TextField(LuceneKeyNames.OriginalCategoryDisplayName, originalName, store),
                new TextField(LuceneKeyNames.AncestorCategoryIds, ancestorIds, store),
                new TextField(LuceneKeyNames.TrimmedCategoryDisplayName, trimmedCategoryDisplayName, store),
            };

            Writer.AddDocument(doc);
        }

        /// <summary>
        /// Indexes each summary with stored fields and passes the full category list along so each
        /// product's ancestors can be computed.
        /// </summary>
        public void AddProductSummariesToIndex(
            IList<ProductSummary> products,
            IList<WpCategory> allCategories)
        {
            var fieldStore = Field.Store.YES;
            foreach (var product in products)
            {
                AddSummaryProductToIndex(product, allCategories, fieldStore);
            }
        }

        /// <summary>
        /// Builds one stored document per product summary. Ancestor and tag ids are joined with
        /// spaces so each id becomes its own term. Name and ancestor fields are always added, while
        /// description, SKU and product group are added only when non-empty. A product without a
        /// description therefore never matches a Description filter.
        /// </summary>
        public void AddSummaryProductToIndex(
            ProductSummary product,
            IList<WpCategory> categories,
            Field.Store store)
        {
            var productAncestors =
                _productIntegrity.GetProductAncestors(product, categories);

            var ancestors = string.Join(" ", productAncestors);
            var tagIds = string.Join(" ", product.TagIds);

            var id = product.Id.ToString();

            //this is a must for each product that we are going to index
            //https://stackoverflow.com/a/36136889/7772194
            var sku = product.Sku;

            var description =
                product.Description;

            //this is a must for each product that we are going to index
            var displayName = product.Name;
            var productGroup = product.ProductGroupsString;

            var trimmedSku = GetBasicTrimmedText(sku);
            var trimmedDescription = GetBasicTrimmedText(description);
            var trimmedDisplayName = GetBasicTrimmedText(displayName);

            bool tradeAgreementEnabled = _settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled ?? false;

            var doc = new Document
            {
                new TextField(LuceneKeyNames.Id, id, store),
                new TextField(LuceneKeyNames.OriginalProductDisplayName, displayName, store),
                new TextField(LuceneKeyNames.TrimmedProductDisplayName, trimmedDisplayName, store),
                new TextField(LuceneKeyNames.AncestorCategoryIds, ancestors, store),
                new TextField(LuceneKeyNames.TagIds, tagIds, store),
            };

            if (!string.IsNullOrEmpty(productGroup))
            {
                doc.Add(new TextField(LuceneKeyNames.ProductGroup, productGroup, store));
            }

            if (!string.IsNullOrEmpty(description))
            {
                doc.Add(new TextField(LuceneKeyNames.OriginalProductDescription, description, store));
                doc.Add(new TextField(LuceneKeyNames.TrimmedProductDescription, trimmedDescription, store));
            }

            if (!string.IsNullOrEmpty(sku))
            {
                doc.Add(new TextField(LuceneKeyNames.OriginalProductSku, sku, store));
                doc.Add(new TextField(LuceneKeyNames.TrimmedProductSku, trimmedSku, store));
            }

            Writer.AddDocument(doc);
        }

        /// <summary>
        /// Removes MyDocuments/indexes/indexName recursively and treats a missing folder as already
        /// deleted; any other exception propagates. Writer and Directory are left as they are. The
        /// whitespace index for the same name lives in a sibling folder and is not removed.
        /// </summary>
        public void DeleteIndex(string indexName)
        {
            var path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), RootDirectory, indexName);

            var directory = new DirectoryInfo(path);
            try
            {
                directory.Delete(recursive: true);
            }
            catch (DirectoryNotFoundException)
            {
            }
        }

        /// <summary>
        /// Removes the whole indexes folder, covering both main and whitespace indexes. A missing
        /// folder is ignored.
        /// </summary>
        public void DeleteAllIndexes()
        {
            var path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), RootDirectory);

            var directory = new DirectoryInfo(path);
            try
            {
                directory.Delete(recursive: true);
            }
            catch (DirectoryNotFoundException)
            {
            }
        }

        /// <summary>
        /// Set to Initializing by InitializeWhitespaceAnalyzer.
        /// </summary>
        public LuceneIndexingStatus WhitespaceIndexingStatus { get; set; }

        //https://stackoverflow.com/questions/62010955/how-to-search-whitespace-characters-in-c-sharp-lucene-net
        public WhitespaceAnalyzer WhitespaceAnalyzer { get; private set; }
        /// <summary>
        /// Created by InitializeWhitespaceAnalyzer. AdvancedSearch and
        /// UpdateAdvanceSearchIndexAsync dereference it, so they fail if it has not been created.
        /// </summary>
        public IndexWriter WhitespaceWriter { get; private set; }
        public FSDirectory WhitespaceIndexDirectory { get; private set; }

        //https://stackoverflow.com/questions/54397052/lucene-net-analyzer-to-split-token-with-whitespace-and-hyphen-character

        //advance search handling
        public bool IsDownloadingAndIndexingProductsForAdvanceSearch { get; set; }

        public float AdvanceSearchDownloadProgress { get; set; }

        /// <summary>
        /// Opens the advanced-search index in its own "_WhitespaceAnalyzer" folder with its own
        /// writer. WhitespaceAnalyzer splits only on whitespace and does not lowercase, which is
        /// why AddProductToIndex lowercases values before adding them.
        /// </summary>
        public void InitializeWhitespaceAnalyzer(string indexName)
        {
            WhitespaceIndexingStatus = LuceneIndexingStatus.Initializing;

            //prepare directory
            var whitespaceIndexDirectoryDirectoryPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                RootDirectory,
                indexName + $"_{WhitespaceIndexFilePostfix}");

            //prepare analyzer - https://stackoverflow.com/questions/9872986/how-to-use-whitespaceanalyzer-in-lucene
            WhitespaceAnalyzer = new WhitespaceAnalyzer(AppLuceneVersion);

            //prepare directory
            //https://stackoverflow.com/questions/62010955/how-to-search-whitespace-characters-in-c-sharp-lucene-net
            WhitespaceIndexDirectory = FSDirectory.Open(whitespaceIndexDirectoryDirectoryPath);

            //prepare whitespace index writer
            var indexConfig = new IndexWriterConfig(AppLuceneVersion, WhitespaceAnalyzer);
            WhitespaceWriter = new IndexWriter(WhitespaceIndexDirectory, indexConfig);
        }

        /// <summary>
        /// Releases the whitespace writer and its lock before its directory. The main index is
        /// unaffected.
        /// </summary>
        public void DisposeWhitespaceAnalyzer()
        {
            WhitespaceWriter?.Dispose();
            WhitespaceIndexDirectory?.Dispose();
        }

        /// <summary>
        /// Every word of every supplied field must match, each as a "*word*" wildcard on that
        /// field. For example, field "Color Code" with value "dark red" gives Color_Code:*dark* and
        /// Color_Code:*red*. A variation field becomes Variations_Color_Code, and with trimming on
        /// it becomes Trimmed_Variations_Color_Code, mirroring the names AddProductToIndex writes.
        /// The parser uses the main Analyzer, but wildcard terms are not analyzed, only lowercased
        /// by the parser.
        /// </summary>
        public IList<LuceneSearchResult> AdvancedSearch(IList<ProductAdvanceSearchFieldItemViewModel>
            productAdvanceSearchFields)
        {
            var fieldsQuery = new BooleanQuery();
            var parser = new QueryParser(
                AppLuceneVersion, LuceneKeyNames.Default, Analyzer);

            //we should use whitespace analyzer because this analyzer doesn't remove any accent character, this could be
            //beneficial especially if you deal with the site with different languages
            var shouldIgnoreNonAlphaNumericChar =
                _settings.CloudSettings?.SettingsCatalog?.IgnoreNonAlphaNumericCharactersDuringSearch ?? false;
            foreach (var propSearchField in productAdvanceSearchFields)
            {
                // Without trimming, the value is split as typed. A doubled space yields an empty
                // word, which becomes "field:**" and matches any document with a value in that
                // field, and a null value throws on Split.
                var propSearchValue = shouldIgnoreNonAlphaNumericChar
                    ? GetTrimmedText(propSearchField.SearchValue)
                    : propSearchField.SearchValue;

                //https://stackoverflow.com/questions/906942/why-doesnt-string-split-work-in-c-sharp
                var texts = propSearchValue.Split(" ");
                foreach (var queryText in texts)
                {
                    // Here escaping matters, because untrimmed values can contain syntax
                    // characters; for example, "a:b" becomes "a\:b".
                    string escaped = QueryParserBase.Escape(queryText);
                    var escapedWithWildcard = AddWildcardToText(escaped);

                    var queryFieldName =
                        propSearchField.WpProductAdvancedSearchFields.Name.Replace(" ", "_") + ":" + escapedWithWildcard;
                    //prepend object name for special use cases
                    if (propSearchField.WpProductAdvancedSearchFields.Object == "variation")
                    {
                        queryFieldName = "Variations_" + queryFieldName;
                    }

                    if (shouldIgnoreNonAlphaNumericChar)
                    {
                        queryFieldName = "Trimmed_" + queryFieldName;
                    }

                    if (!string.IsNullOrEmpty(queryFieldName))
                    {
                        //https://stackoverflow.com/questions/34841246/what-causes-exception-trying-to-use-lucene-net-querywordquery
                        parser.AllowLeadingWildcard = true;

                        var parsedQuery = parser.Parse(queryFieldName);
                        fieldsQuery.Add(parsedQuery, Occur.MUST);
                    }
                }
            }

            // Opens a reader from the whitespace writer, so uncommitted additions are visible.
            // Results go through GetSearchResults, and because these documents carry no category
            // name, every hit is returned as a product.
            using (DirectoryReader reader = WhitespaceWriter.GetReader( /*applyAllDeletes*/ true))
            {
                var searcher = new IndexSearcher(reader);
                var hits = searcher.Search(fieldsQuery, SearchLimitCount).ScoreDocs;

                var searchResult = GetSearchResults(hits, searcher);
                return searchResult;
            }
        }

        #region downloading and indexing products for advach search

        //https://stackoverflow.com/questions/48837108/how-to-call-a-c-sharp-async-function-in-a-constructor
        //https://stackoverflow.com/questions/4130194/async-task-vs-void-or-is-it-the-same-in-async-methods
        private void SendAdvanceSearchDownloadingIndexingMessage()
            => MessagingCenter.Send<object>(this, "LuceneAdvanceSearchDownloadingIndexingCompleted");

        private void AnnounceWhitespaceIndexingStatusChanged(LuceneIndexingStatus status)
            => MessagingCenter.Send<object, LuceneIndexingStatus>(this, "LuceneAdvanceSearchIndexingStatus", status);

        /// <summary>
        /// Runs synchronously despite its name. It indexes the given products, or fetches them
        /// through GetProducts when none are given, into the whitespace index without clearing it
        /// first. A failure sets the main Status to Error. The finally block flushes and commits
        /// whatever was added before the flag is reset and the completion message is sent.
        /// </summary>
        public void UpdateAdvanceSearchIndexAsync(Supplier supplier, IList<WpProduct> productsData = null)
        {
            IsDownloadingAndIndexingProductsForAdvanceSearch = true;
            try
            {
                var products = productsData ?? _product.GetProducts(supplier,
                    null, null, false, false, true, true, true, true, null, false, null);

                //https://www.javatpoint.com/lucene-querytokenfilter
                //https://docs.microsoft.com/en-us/azure/search/search-query-lucene-examples
                //https://www.elastic.co/blog/exploring-the-relevance-of-elasticsearchs-query-dsl-part-4
                //https://stackoverflow.com/questions/32579910/lucene-net-performs-inexact-search-by-default
                //https://www.dotnetperls.com/string-split
                AddProductsToIndex(products);
            }
            catch (Exception exception)
            {
                PrintingService.PrintDebugInfo(exception);
                Console.WriteLine("Index download error:" + exception.StackTrace);
                Status = LuceneIndexingStatus.Error;
            }
            finally
            {
                WhitespaceWriter.Flush(triggerMerge: false, applyAllDeletes: false);
                WhitespaceWriter.Commit();
            }

            IsDownloadingAndIndexingProductsForAdvanceSearch = false;
            SendAdvanceSearchDownloadingIndexingMessage();
        }

        #region whitespace analyzer


        /// <summary>
        /// Adds one whitespace-index document per product, with all fields stored.
        /// </summary>
        public void AddProductsToIndex(IList<WpProduct> products)
        {
            var fieldStore = Field.Store.YES;
            foreach (var product in products)
            {
                AddProductToIndex(product, fieldStore);
            }
        }

        /// <summary>
        /// Builds one document from the configured advanced-search fields. Each non-null value adds
        /// an Id field (so a product with three values stores Id three times), plus the lowercased
        /// raw value and its lowercased trimmed form. Names have spaces replaced by underscores and
        /// get a "Variations_" prefix when the field belongs to a variation. A field whose Object
        /// is neither "product" nor "variation" adds only Id. A product with no values is still
        /// added, as an empty document.
        /// </summary>
        public void AddProductToIndex(WpProduct product, Field.Store store)
        {
            //https://lucene.apache.org/core/old_versioned_docs/versions/2_9_1/fileformats.html#CompoundFile
            //Stop using CFS https://stackoverflow.com/questions/2049502/lucene-net-not-creating-segment-files

            //saving additional searchable field info
            var additionalSearchFields =
                _settings.CloudSettings?.Site?.Catalog?.ProductAdvancedSearchFields ??
                new List<WpProductAdvancedSearchField>();

            var document = new Document();
            foreach (var field in additionalSearchFields)
            {
                var propValue = product.GetPropertyValueWithField(field);
                if (propValue != null)
                {
                    var propTrimmedValue = GetBasicTrimmedText(propValue);
                    var fieldName = field.Name.Replace(" ", "_");
                    //since the search is based on productId the field
                    document.Add(new TextField(LuceneKeyNames.Id, product.Id.ToString(), store));
                    if (field.Object == "product")
                    {
                        document.Add(new TextField(fieldName, propValue.ToLower(), store));
                        //https://stackoverflow.com/questions/8882516/get-instance-of-class-inside-static-method
                        document.Add(new TextField($"Trimmed_{fieldName}", propTrimmedValue.ToLower(), store));
                    }
                    else if (field.Object == "variation")
                    {
                        document.Add(new TextField($"Variations_{fieldName}", propValue.ToLower(), store));
                        //https://stackoverflow.com/questions/8882516/get-instance-of-class-inside-static-method
                        document.Add(new TextField($"Trimmed_Variations_{fieldName}", propTrimmedValue.ToLower(), store));
                    }
                }
            }

            WhitespaceWriter.AddDocument(document);
        }

        #endregion

        #endregion
    }
}
