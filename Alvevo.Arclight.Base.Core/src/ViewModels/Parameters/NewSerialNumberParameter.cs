/*
 * Carries a product, its known serial numbers and whether barcode scanning is allowed into a
 * serial number screen.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class NewSerialNumberParameter
    {
        public BatchesSerialNumberProductItemViewModel Product { get; set; }
        public IList<string> SerialNumbers { get; set; }
        public bool CanPerformBarcodeScan { get; set; }
    }
}
