/*
 * Holds a scanned barcode string and whether a scan took place; the string stays null unless the
 * caller sets it.
 */
using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.ViewModels.Results
{
    public class ScannedBarcodeResult
    {
        public string ScannedBarcodeString { get; set; }
        public bool IsBarcodeScanned { get; set; }
    }
}
