/*
 * Gives catalog category rows the category list template; every other item, products included,
 * gets the product list template. Both templates must be set as properties before use.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.DataTemplateSelectors
{
    public class ProductSelectionItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CategoryListViewTemplate { get; set; }

        public DataTemplate ProductListViewTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is CatalogCategoryItemViewModel)
            {
                return CategoryListViewTemplate;
            }

            return ProductListViewTemplate;
        }
    }
}
