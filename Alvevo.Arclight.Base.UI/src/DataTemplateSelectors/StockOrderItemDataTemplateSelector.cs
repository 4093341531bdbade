/*
 * Selects cells for a stock-order list by item type, choosing between a category list template and
 * a product list template.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.DataTemplateSelectors
{
    public class StockOrderItemDataTemplateSelector
        : DataTemplateSelector
    {
        public DataTemplate CategoryListViewTemplate { get; set; }

        public DataTemplate ProductListViewTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // An item is treated as a category only when it also implements
            // IBoCatalogItemViewModel. Any item that fails either test, null included, gets the
            // product template.
            if (item is IBoCatalogItemViewModel)
            {
                if (item is CatalogCategoryItemViewModel)
                {
                    return CategoryListViewTemplate;
                }

                return ProductListViewTemplate;
            }

            return ProductListViewTemplate;
        }
    }
}
