/*
 * Splits stock-count list rows by type: catalog categories get the category template, and all
 * other items get the product template.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.DataTemplateSelectors
{
    public class ProductStockCountItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CategoryListViewTemplate { get; set; }

        public DataTemplate ProductListViewTemplate { get; set; }

        public DataTemplate WholesaleProductListItemTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is CatalogCategoryItemViewModel)
            {
                return CategoryListViewTemplate;
            }

            // Anything that is not a CatalogCategoryItemViewModel, including null, lands here.
            return ProductListViewTemplate;
        }
    }
}
