/*
 * Code-behind for a Xamarin.Forms Grid whose content is declared in XAML.
 */
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class PurchaseLimitView : Grid
    {
        public PurchaseLimitView()
        {
            // Loads the paired XAML, creating the grid's child elements.
            InitializeComponent();
        }
    }
}
