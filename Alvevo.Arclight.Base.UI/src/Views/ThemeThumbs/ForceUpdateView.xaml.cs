/*
 * Code-behind for a build-time-compiled XAML content view whose constructor only loads its markup.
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
            // Creates the elements declared in the paired XAML; named elements are null until this
            // runs.
            InitializeComponent();
        }
    }
}
