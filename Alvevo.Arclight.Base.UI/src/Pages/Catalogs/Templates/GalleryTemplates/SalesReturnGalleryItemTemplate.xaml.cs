/*
 * Code-behind for a view whose layout lives in XAML, compiled at build time because of the
 * XamlCompilation attribute.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TapGestureRecognizer = Xamarin.Forms.TapGestureRecognizer;
using Alvevo.Arclight.Base.Core;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.GalleryTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalesReturnGalleryItemTemplate : ContentView
    {
        public SalesReturnGalleryItemTemplate()
        {
            // Builds the child elements declared in the XAML; without this call the view stays
            // empty.
            InitializeComponent();
        }
    }
}
