/*
 * Selects a history row template by the item's runtime type. Document selections, orders and stock
 * events each have their own template, and the task template is the fallback for everything else,
 * null included.
 */
using Xamarin.Forms;

using Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels;

namespace Alvevo.Arclight.Base.UI.DataTemplateSelectors
{
    public class HistoryDataTemplateSelector: DataTemplateSelector
    {
        public DataTemplate HistoryOrderTemplate { get; set; }
        public DataTemplate HistoryDocumentSelectionTemplate { get; set; }
        public DataTemplate HistoryStockCountEventTemplate { get; set; }
        public DataTemplate HistoryTaskTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Document selection is tested before order, so it keeps its own template even if it
            // derives from the order view model.
            if (item is HistoryDocumentSelectionItemViewModel)
            {
                return HistoryDocumentSelectionTemplate;
            }
            else if (item is HistoryOrderItemViewModel)
            {
                return HistoryOrderTemplate;
            }
            else if(item is HistoryStockEventItemViewModel)
            {
                return HistoryStockCountEventTemplate;
            }

            return HistoryTaskTemplate;
        }
    }
}
