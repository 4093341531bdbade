/*
 * Builds the per-item template for attachments: a grid holding a preview image and a file-name
 * label, with the item's IsPdf flag deciding which one shows.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    public partial class BoCheckoutAddonsControl : ContentView
    {
        private static DataTemplate CreateAttachmentItemTemplate()
        {
            // The factory runs once per rendered item, so each item gets its own controls, bound
            // to that item's MediaAttachmentItemViewModel.
            return new DataTemplate(() =>
            {
                var image = new Image();
                var pdfTrigger = new DataTrigger(typeof(Image))
                {
                    Binding = new Binding(nameof(MediaAttachmentItemViewModel.IsPdf)),
                    Value = true
                };
                // While IsPdf is true the image is hidden; otherwise the setter is undone and the
                // image shows.
                pdfTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                image.Triggers.Add(pdfTrigger);
                image.SetBinding(Image.SourceProperty, nameof(MediaAttachmentItemViewModel.ImageToDisplay));

                var fileNameLabel = new Label();
                // This is the reverse of the image trigger, so PDFs show their file name instead
                // of a preview.
                fileNameLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(MediaAttachmentItemViewModel.IsPdf));
                fileNameLabel.SetBinding(Label.TextProperty, nameof(MediaAttachmentItemViewModel.FileName));

                // Both children share the grid's single cell.
                return new Grid
                {
                    Children = { image, fileNameLabel }
                };
            });
        }
    }
}
