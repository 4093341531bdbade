using Alvevo.Arclight.Base.UI.Views;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    /// <summary>
    /// The product's further documents on ItemDetailsPage: its BindingContext is the list of
    /// AttachmentDocumentItemViewModel, shown side by side, one AttachmentDocumentView each.
    /// </summary>
    public class BrochureViewer : ContentView
    {
        public BrochureViewer()
        {
            var documents = new StackLayout { Orientation = StackOrientation.Horizontal };
            documents.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("."));
            BindableLayout.SetItemTemplate(documents, new DataTemplate(() => new AttachmentDocumentView()));
            Content = new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = documents };
        }
    }
}
