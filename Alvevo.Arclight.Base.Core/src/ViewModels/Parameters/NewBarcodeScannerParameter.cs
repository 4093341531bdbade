/*
 * Configures a barcode scanner screen with its scanning mode, branch, product and batch context,
 * and flags for manual entry controls and the scanner overlay.
 */
using System;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class NewBarcodeScannerParameter
    {
        public ScanningMode ScanningMode { get; set; }
        /// <summary>
        /// Callback that takes the scanned string; null unless the caller sets it.
        /// </summary>
        public Action<string> ResultHandler { get; set; }
        public int BranchId { get; set; }
        public BatchesSerialNumberProductItemViewModel Product { get; set; }
        public string SelectedBatchNumber { get; set; }
        public bool IsShowingManuallyAddingControls { get; set; }
        public bool IsShowingScannerOverlay { get; set; }
    }
}
