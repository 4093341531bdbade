/*
 * Holds a scanned product with its selected variation option, a quantity and optional batch
 * details.
 */
using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.ViewModels.Results
{
    public class ScannedProductResult
    {
        public WpProduct Product { get; set; }
        public string SelectedVariationOption { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// True whenever BatchesResult is not null, even when its batch list is empty.
        /// </summary>
        public bool HasBatches => BatchesResult != null;
        public NewBatchesResult BatchesResult { get; set; }
    }
}
