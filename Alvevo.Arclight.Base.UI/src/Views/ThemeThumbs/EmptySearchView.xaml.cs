/*
 * Code-behind for a Xamarin.Forms content view whose constructor only loads its XAML-compiled
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.ThemeThumbs;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class EmptySearchView : ContentView
{
    public EmptySearchView()
    {
        // Builds the child elements declared in the paired XAML file.
        InitializeComponent();
    }
}
