/*
 * Chooses gallery cell templates for catalog items: a CatalogCategoryItemViewModel gets the
 * category gallery template, and anything else, including null, gets the product gallery template.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.DataTemplateSelectors
{
    public class RewarGalleryItemDataTemplateSelector
        : DataTemplateSelector
    {
        public DataTemplate CategoryGalleryViewTemplate { get; set; }

        public DataTemplate ProductGalleryViewTemplate { get; set; }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is CatalogCategoryItemViewModel)
            {
                return CategoryGalleryViewTemplate;
            }

            return ProductGalleryViewTemplate;
        }
    }
}
