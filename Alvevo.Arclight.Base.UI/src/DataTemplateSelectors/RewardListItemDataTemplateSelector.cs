/*
 * Chooses list cell templates by item type: category view models get the category list template,
 * while products and any other object, null included, get the product list template.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.DataTemplateSelectors
{
    public class RewardListItemDataTemplateSelector
        : DataTemplateSelector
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
