/*
 * Builds Xamarin.Forms bindings that cart line item views attach to their line item view model.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class StockOperationCartPageSegmentView
    {
        private static Binding CreateCatchWeightQuantityBinding()
        {
            // TwoWay so edits in the view write back to the line item's quantity.
            return new Binding(nameof(InventoryOrderLineItemViewModel.CatchWeightQuantity), BindingMode.TwoWay);
        }

        private static Binding CreateLineItemBinding()
        {
            // The "." path binds to the binding context itself, the whole line item.
            return new Binding(".");
        }

        private static Binding CreateHasSerialNumbersBinding()
        {
            return new Binding(nameof(InventoryOrderLineItemViewModel.HasSerialNumbers));
        }
    }
}
