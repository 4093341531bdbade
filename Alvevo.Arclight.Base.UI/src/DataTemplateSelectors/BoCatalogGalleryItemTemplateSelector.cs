/*
 * Picks the gallery-layout template for each catalog item by testing its runtime view-model type.
 * The four templates come from the settable properties. The first matching type check wins, and
 * anything unmatched uses the variable-product template.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.DataTemplateSelectors
{
    public class BoCatalogGalleryItemTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// A template property left unset makes its case return null.
        /// </summary>
        public DataTemplate CategoryGalleryViewTemplate { get; set; }
        public DataTemplate VariableProductGalleryViewTemplate { get; set; }
        public DataTemplate WholesaleProductGalleryItemTemplate { get; set; }
        public DataTemplate NormalProductGalleryItemTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is CatalogCategoryItemViewModel)
            {
                return CategoryGalleryViewTemplate;
            }

            if (item is CatalogVariableProductItemViewModel)
            {
                return VariableProductGalleryViewTemplate;
            }

            if (item is CatalogWholesaleProductItemViewModel)
            {
                return WholesaleProductGalleryItemTemplate;
            }

            // Composite and bundle products share one plain product template.
            if (item is CatalogCompositeProductItemViewModel || item is CatalogBundleProductItemViewModel)
            {
                return NormalProductGalleryItemTemplate;
            }

            // Null items also reach this line, since an is-test on null is false, so unknown types
            // and null render as variable products.
            return VariableProductGalleryViewTemplate;
        }
    }
}
