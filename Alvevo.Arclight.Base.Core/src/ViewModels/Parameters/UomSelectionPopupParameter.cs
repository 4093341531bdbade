/*
 * Inputs for a Uom selection popup: the product, its conversion items, a selected attribute option
 * and whether the secondary Uom is being chosen.
 */
using System.Collections.ObjectModel;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class UomSelectionPopupParameter
    {
        /// <summary>
        /// Typed as object, so the receiver must cast it to whatever item type the caller passed.
        /// </summary>
        public object Item { get; set; }

        public WpProduct Product { get; set; }

        public bool IsSecondaryUomSelection { get; set; }

        public ObservableCollection<UomConversionItem> UomConversionItems { get; set; }
        
        public string SelectedAttributeOption { get; set; }
    }
}
