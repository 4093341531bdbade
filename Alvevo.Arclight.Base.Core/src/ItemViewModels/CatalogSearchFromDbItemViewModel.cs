/*
 * Builds the text shown for one catalog search hit, either a category or a product, from raw
 * database fields and the user's search word. The category constructor HTML-encodes the name and
 * highlights the first match. The product constructor walks the filter options in list order and
 * builds Title section by section: name, SKU, barcodes and description, each joined with "<br/>"
 * and a label. Highlighting happens only in a section whose filter is selected and whose text
 * contains the search word. Every piece of data is HTML-encoded before AddHighlightTagsToString
 * inserts its span, and both constructors share that helper.
 */
using System.Collections.Generic;
using System.Text;
using System.Web;

using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class CatalogSearchFromDbItemViewModel : CatalogSearchItemViewModel
    {
        /// <summary>
        /// Category hit: only the name is shown, and it is always highlighted with no filter check.
        /// A null name becomes an empty Title.
        /// </summary>
        public CatalogSearchFromDbItemViewModel(int id,
                                                string name,
                                                string searchWord)
        {
            this.Id = id;
            this.Name = name;

            // Encoding comes first so the helper searches and tags the same text that will be
            // rendered. For example, the name "A<b" with the search word "b" becomes "A&lt;b", and
            // the span wraps the final "b".
            this.Title = this.AddHighlightTagsToString(textToEdit: HttpUtility.HtmlEncode(this.Name ?? string.Empty),
                                                       searchWord: searchWord);

            this.Subtitle = Resources.AppResource.Category;
            this.IsCategory = true;
        }

        /// <summary>
        /// Product hit: the Name section assigns Title while the other sections append to it. The
        /// Name filter must come before the others in filters, or the sections built before it are
        /// replaced. With no Name filter, Title starts as null, and concatenation treats that null
        /// as empty. A filter type that appears twice adds its section twice.
        /// </summary>
        public CatalogSearchFromDbItemViewModel(int id,
                                                string idString,
                                                string name,
                                                string description,
                                                List<string> barcodes,
                                                string sku,
                                                string searchWord,
                                                List<FilterOptionItemViewModel> filters)
        {
            // Remove leading and ending whitespaces from the string
            description = (description ?? string.Empty).Trim();

            this.Id = id;
            this.IdString = idString;
            this.Name = name;
            this.Description = description;
            this.Barcodes = barcodes;
            this.Sku = sku;
            this.IsCategory = false;
            this.Subtitle = Resources.AppResource.Product;

            // The search word is lowercased once here, so each section's Contains check is
            // case-insensitive. A null searchWord throws at this point.
            var loweredSearchWord = searchWord.ToLower();

            foreach (var filter in filters)
            {
                // Name
                if (filter.SearchFilter == SearchFilterOption.Name)
                {
                    // Add highlight to the keywords if this filter option is selected and the name contains any of the keywords
                    if (filter.IsSelected && this.Name != null && this.Name.ToLower().Contains(loweredSearchWord))
                    {
                        // Replace any unencoded HTML entity like "<" to "&lt;"
                        var htmlEncodedName = HttpUtility.HtmlEncode(this.Name);

                        // Plain Contains on the raw name decides whether to highlight. The helper
                        // then searches the encoded name, so both steps must find the same word
                        // for the span to appear.
                        this.Title = this.AddHighlightTagsToString(textToEdit: htmlEncodedName,
                                                                   searchWord: searchWord) ?? string.Empty;
                    }
                    else
                    {
                        // An unselected filter or a name without a match still shows the full
                        // encoded name, so the name is always the first line.
                        this.Title = HttpUtility.HtmlEncode(this.Name ?? string.Empty);
                    }
                }

                // SKU
                if (filter.SearchFilter == SearchFilterOption.Sku)
                {
                    // Add highlight to the keywords if this filter option is selected and the SKU contains any of the keywords
                    if (filter.IsSelected && this.Sku != null && this.Sku.ToLower().Contains(loweredSearchWord))
                    {
                        // For example, the SKU "AB-12" with the search word "b-1" gives a span
                        // around "B-1". The helper keeps the original case of the text and only
                        // compares in lowercase. When the filter is not selected, the SKU section
                        // is still added, just without highlighting.
                        var highlightedSku = this.AddHighlightTagsToString(textToEdit: HttpUtility.HtmlEncode(this.Sku),
                                                                           searchWord: searchWord);

                        this.Title = this.Title +
                                        "<br/>" +
                                        Resources.AppResource.Sku +
                                        ": " +
                                        highlightedSku;
                    }
                    else
                    {
                        // Still show the SKU
                        this.Title = this.Title + (!string.IsNullOrEmpty(sku) ? "<br/>" + Resources.AppResource.Sku + ": " + HttpUtility.HtmlEncode(sku) : HttpUtility.HtmlEncode(this.Sku));
                    }
                }

                // Barcode
                if (filter.SearchFilter == SearchFilterOption.Barcode)
                {
                    // Concatenate the strings in the string list to one string
                    var joinedBarcodesString= string.Join(", ", this.Barcodes).ToLower();

                    // Add highlight to the keywords if this filter option is selected and any barcode contains any of the keywords
                    if (filter.IsSelected && joinedBarcodesString.Contains(loweredSearchWord))
                    {
                        // The barcodes are lowercased before joining, so they are shown in
                        // lowercase in both branches. For example, ["ABC1","x9"] becomes "abc1,
                        // x9". Because the match runs on the joined string, a search word can span
                        // the ", " between two barcodes. Barcodes must not be null when a Barcode
                        // filter is present, because string.Join throws on a null list.
                        joinedBarcodesString = this.AddHighlightTagsToString(textToEdit: HttpUtility.HtmlEncode(joinedBarcodesString),
                                                                             searchWord: searchWord);

                        // Barcodes that match are shown after a "<br/>" and the barcode label.
                        this.Title = this.Title +
                                        "<br/>" +
                                        Resources.AppResource.Barcode +
                                        ": " +
                                        joinedBarcodesString;
                    }
                    else
                    {
                        // Still show the barcodes
                        this.Title = this.Title + (string.IsNullOrEmpty(joinedBarcodesString) ? string.Empty : "<br/>" + Resources.AppResource.Barcode + ": " + HttpUtility.HtmlEncode(joinedBarcodesString));
                    }
                }

                // Description
                if (filter.SearchFilter == SearchFilterOption.Description)
                {
                    // Add highlight to the keywords if this filter option is selected and the description contains any of the keywords
                    if (filter.IsSelected && description.ToLower().Contains(loweredSearchWord))
                    {
                        // The description was trimmed and null-coalesced at the top of the
                        // constructor, so this section never sees null and ignores surrounding
                        // whitespace.
                        var highlightedDescription = this.AddHighlightTagsToString(textToEdit: HttpUtility.HtmlEncode(description),
                                                                                   searchWord: searchWord);

                        // The highlighted description is appended as its own labelled line.
                        this.Title = this.Title +
                                        "<br/>" +
                                        Resources.AppResource.Description +
                                        ": " +
                                        highlightedDescription;
                    }
                    else
                    {
                        // An empty description adds nothing, so a product without one gets no
                        // dangling label.
                        this.Title = this.Title + (string.IsNullOrEmpty(description) ? string.Empty : "<br/>" + Resources.AppResource.Description + ": " + HttpUtility.HtmlEncode(description));
                    }
                }
            }
        }

        /// <summary>
        /// Wraps only the first case-insensitive occurrence of searchWord in textToEdit, which must
        /// already be HTML-encoded. For example, with "Red Apple" and "apple" the match is at index
        /// 4 with length 5, giving "Red &lt;span …&gt;Apple&lt;/span&gt;".
        /// </summary>
        private string AddHighlightTagsToString(
            string textToEdit,
            string searchWord)
        {
            // The search word is encoded the same way as the text so that, for example, "a&b"
            // matches "a&amp;b" in the encoded text.
            searchWord = HttpUtility.HtmlEncode(searchWord);

            // Both sides are lowercased so the match ignores case, while the returned text keeps
            // its original casing.
            var indexOfHighlight = textToEdit.ToLower().IndexOf(searchWord.ToLower());

            if (indexOfHighlight < 0)
            {
                // No match returns the text unchanged, without tags.
                return textToEdit;
            }

            var highlightLength = searchWord.Length;
            var textToEditBuilder = new StringBuilder(textToEdit);
            // The closing tag goes in first, at 4 + 5 = 9 in the example. Inserting the opening
            // tag first would shift that end position by the tag's length.
            textToEditBuilder.Insert(indexOfHighlight + highlightLength, "</span>");
            textToEditBuilder.Insert(indexOfHighlight, "<span style=\"background-color: #ffffba; color: black;\">");
            return textToEditBuilder.ToString();
        }
    }
}
