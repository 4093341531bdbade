/*
 * Picks an attachment template from three flags on a MediaAttachmentItemViewModel, checked in
 * priority order: PDF first, then local image path, then image URL.
 */
using Xamarin.Forms;

using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.UI.DataTemplateSelectors
{
    public class MediaAttachmentTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ImageUrlAttachmentTemplate { get; set; }
        public DataTemplate ImagePathAttachmentTemplate { get; set; }
        public DataTemplate PdfPathAttachmentTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var itemViewModel = (MediaAttachmentItemViewModel)item;
            // The flags can overlap. An item with IsPdf and HasImagePath both true gets the PDF
            // template, and an item with no flag set falls through to the URL template.
            if (itemViewModel.IsPdf)
            {
                return PdfPathAttachmentTemplate;
            }
            if (itemViewModel.HasImagePath)
            {
                return ImagePathAttachmentTemplate;
            }
            if (itemViewModel.HasImageUrl)
            {
                return ImageUrlAttachmentTemplate;
            }

            return ImageUrlAttachmentTemplate;
        }
    }

}
