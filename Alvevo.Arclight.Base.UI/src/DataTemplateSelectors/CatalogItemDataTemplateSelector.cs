/*
 * Picks one of four catalog templates from two members of an ICatalogItemViewModel: the
 * CatalogItemType string and the IsGalleryView flag. Items that don't implement the interface,
 * null included, get the product list template.
 */
using Xamarin.Forms;

using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;

namespace Alvevo.Arclight.Base.UI.DataTemplateSelectors
{
    public class CatalogItemDataTemplateSelector: DataTemplateSelector
    {
        public DataTemplate CategoryListViewTemplate { get; set; }
        public DataTemplate ProductListViewTemplate { get; set; }
        public DataTemplate CategoryGalleryViewTemplate { get; set; }
        public DataTemplate ProductGalleryViewTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var data = item as ICatalogItemViewModel;
            if (data != null)
            {
                // These are exact, case-sensitive string comparisons, so a value such as
                // "category" matches neither literal.
                var isCategory = data.CatalogItemType == "Category";
                var isProduct = data.CatalogItemType == "Product";
                var isGalleryView = data.IsGalleryView;
                var isListView = !data.IsGalleryView;

                if (isCategory && isGalleryView)
                {
                    return CategoryGalleryViewTemplate;
                }
                else if (isCategory && isListView)
                {
                    return CategoryListViewTemplate;
                }
                else if (isProduct && isGalleryView)
                {
                    return ProductGalleryViewTemplate;
                }
                else
                {
                    // Covers product list items and every item whose type is neither literal,
                    // whatever the view flag. For example, type "Category" with IsGalleryView
                    // false returns at the branch above, while type "Bundle" with IsGalleryView
                    // true lands here.
                    return ProductListViewTemplate;
                }

            }

            return ProductListViewTemplate;
        }
    }
}
