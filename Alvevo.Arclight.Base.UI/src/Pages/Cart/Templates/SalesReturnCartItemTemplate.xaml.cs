/*
 * Code-behind for a Xamarin.Forms view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Cart.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalesReturnCartItemTemplate : ContentView
    {
        public SalesReturnCartItemTemplate()
        {
            // Loads the XAML-defined content into this view.
            InitializeComponent();
        }
    }
}
