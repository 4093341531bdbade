/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from its XAML markup.
 */
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.GalleryTemplates;

public partial class VariableProductGalleryItemTemplate : ContentView
{
    public VariableProductGalleryItemTemplate()
    {
        // Builds the XAML-declared child elements; without this the view renders empty.
        InitializeComponent();
    }
}
