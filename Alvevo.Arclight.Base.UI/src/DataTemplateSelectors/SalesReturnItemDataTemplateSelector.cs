/*
 * Selects cells for a sales-return list: catalog categories get the category template, and
 * everything else gets the product template.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.DataTemplateSelectors
{
    public class SalesReturnItemDataTemplateSelector
        : DataTemplateSelector
    {
        public DataTemplate CategoryViewTemplate { get; set; }

        public DataTemplate ProductViewTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Only items implementing IBoCatalogItemViewModel are tested for being a category; all
            // others go straight to the product template.
            if (item is IBoCatalogItemViewModel)
            {
                if (item is CatalogCategoryItemViewModel)
                {
                    return CategoryViewTemplate;
                }

                return ProductViewTemplate;
            }

            return ProductViewTemplate;
        }
    }
}
