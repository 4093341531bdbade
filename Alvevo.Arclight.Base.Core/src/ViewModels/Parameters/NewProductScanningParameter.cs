/*
 * Configures a product scanning screen with its mode, result callback, guided flag, branch and the
 * inventory order lines to scan against.
 */
using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class NewProductScanningParameter
    {
        public ScanningMode ScanningMode { get; set; }
        /// <summary>
        /// Takes the scanned string; null unless the caller sets it.
        /// </summary>
        public Action<string> ResultHandler { get; set; }
        public bool IsGuidedMode { get; set; }
        public int BranchId { get; set; }
        public List<InventoryOrderLineItemViewModel> OrderLineItemViewModels { get; set; }
    }
}
