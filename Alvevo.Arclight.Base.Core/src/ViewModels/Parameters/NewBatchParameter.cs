/*
 * Carries a product and its selected batch number into a new batch screen.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class NewBatchParameter
    {
        public BatchesSerialNumberProductItemViewModel Product { get; set; }
        public string SelectedBatchNumber { get; set; }
    }
}
