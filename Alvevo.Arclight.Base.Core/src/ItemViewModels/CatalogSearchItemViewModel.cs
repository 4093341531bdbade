/*
 * Base data holder for one catalog search row. It uses plain auto-properties with no change
 * notification, and the derived constructors fill them in. Title and Subtitle are the two texts
 * the row displays, and IsCategory separates category rows from product rows.
 */
using System.Collections.Generic;

using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class CatalogSearchItemViewModel
    {
        public CatalogSearchItemViewModel()
        { }

        public int Id { get; set; }

        public string IdString { get; set; }

        public string Name { get; set; }

        public string TrimmedName { get; set; }

        public string Description { get; set; }

        public string TrimmedDescription { get; set; }

        public string Sku { get; set; }

        public string TrimmedSku { get; set; }

        public string HighlightedName { get; set; }

        public string HighlightedDescription { get; set; }

        public string HighlightedSku { get; set; }

        public List<string> Barcodes { get; set; }

        public string Title { get; set; }

        public string Subtitle { get; set; }

        public bool IsCategory { get; set; }
    }
}
