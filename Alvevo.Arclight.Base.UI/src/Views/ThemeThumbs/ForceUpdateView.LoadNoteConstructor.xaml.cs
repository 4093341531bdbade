/*
 * Code-behind for a compiled-XAML content view whose constructor just builds the markup-defined
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.ThemeThumbs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForceUpdateView : ContentView
    {
        public ForceUpdateView()
        {
            // Builds the view from its XAML, which must happen before any declared element is
            // used.
            InitializeComponent();
        }
    }
}
