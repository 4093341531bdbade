/*
 * Constructs a content view whose layout comes from XAML that is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoCheckoutAddonsControl : ContentView
    {
        public BoCheckoutAddonsControl()
        {
            // Builds the XAML-declared children; without this call the view shows nothing.
            this.InitializeComponent();
        }
    }
}
