/*
 * Code-behind for a Xamarin.Forms ContentView whose content is declared in XAML and compiled ahead
 * of time.
 */
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.GalleryTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NormalProductGalleryTemplate : ContentView
    {
        public NormalProductGalleryTemplate()
        {
            // Builds the children declared in XAML; without this call the view shows nothing.
            this.InitializeComponent();
        }
    }
}
