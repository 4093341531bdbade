/*
 * Picks the list-layout template for each catalog item by testing its runtime view-model type. The
 * four templates come from the settable properties. The first matching type check wins, and
 * anything unmatched uses the variable-product list template.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.DataTemplateSelectors
{
    public class BoCatalogListItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CategoryListViewTemplate { get; set; }
        public DataTemplate VariableProductListViewTemplate { get; set; }
        public DataTemplate WholesaleProductListItemTemplate { get; set; }
        public DataTemplate NormalProductListItemTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is CatalogCategoryItemViewModel)
            {
                return CategoryListViewTemplate;
            }

            if (item is CatalogVariableProductItemViewModel)
            {
                return VariableProductListViewTemplate;
            }

            if (item is CatalogWholesaleProductItemViewModel)
            {
                return WholesaleProductListItemTemplate;
            }

            // Composite and bundle products both use the normal product list template.
            if (item is CatalogCompositeProductItemViewModel || item is CatalogBundleProductItemViewModel)
            {
                return NormalProductListItemTemplate;
            }

            // Null items also reach this line, since an is-test on null is false, so unknown types
            // and null render as variable products.
            return VariableProductListViewTemplate;
        }
    }
}
