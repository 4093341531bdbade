/*
 * Builds search rows from results that arrive with highlight markup already applied in the
 * Highlighted* arguments. Unlike the database variant, it does no encoding or matching itself.
 * Category rows show the highlighted name as given. Product rows join the highlighted name and SKU
 * with "<br/>", and add a description line only when a highlighted description is present.
 */
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class CatalogSearchLuceneItemViewModel : CatalogSearchItemViewModel
    {
        public CatalogSearchLuceneItemViewModel(int id,
                                                string idString,
                                                string name,
                                                string highlightedName)
        {
            this.Id = id;
            this.IdString = idString;
            this.Name = name;
            this.HighlightedName = highlightedName;

            // Title is the highlighted name exactly as passed in, so a null highlightedName leaves
            // Title null.
            this.Title = highlightedName;

            this.Subtitle = Resources.AppResource.Category;
            this.IsCategory = true;
        }

        public CatalogSearchLuceneItemViewModel(int id,
                                                string idString,
                                                string name,
                                                string description,
                                                string sku,
                                                string highlightedName,
                                                string highlightedDescription,
                                                string highlightedSku)
        {
            this.Id = id;
            this.IdString = idString;
            this.Name = name;
            this.Description = description;
            this.Sku = sku;
            this.HighlightedName = highlightedName;
            this.HighlightedDescription = highlightedDescription;
            this.HighlightedSku = highlightedSku;
            this.IsCategory = false;
            this.Subtitle = Resources.AppResource.Product;
            // IsDisplayingDescription reads HighlightedDescription, so that value has to be
            // assigned above before this line runs. For example, HighlightedSku "X1" with an empty
            // description gives "<name><br/><Sku label>: X1". The SKU line is always added, even
            // when HighlightedSku is empty.
            this.Title = this.IsDisplayingDescription
                            ? this.HighlightedName +
                                "<br/>" +
                                Resources.AppResource.Sku +
                                ": " +
                                this.HighlightedSku +
                                "<br/>" +
                                Resources.AppResource.Description +
                                ": " +
                                this.HighlightedDescription
                            : this.HighlightedName +
                                "<br/>" +
                                Resources.AppResource.Sku +
                                ": " +
                                this.HighlightedSku;
        }

        /// <summary>
        /// Both null and empty descriptions hide the description line.
        /// </summary>
        bool IsDisplayingDescription => !string.IsNullOrEmpty(this.HighlightedDescription);
    }
}
