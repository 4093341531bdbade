/*
 * Code-behind for a Xamarin.Forms view whose layout comes from its paired XAML.
 */
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages.Cart.Templates
{
    public partial class CartCountOrderItemTemplate : ContentView
    {
        public CartCountOrderItemTemplate()
        {
            // Builds the elements declared in the XAML, so it must run first.
            InitializeComponent();
        }
    }
}
