/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from its XAML file.
 */
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class StockQuantityView : ContentView
    {
        public StockQuantityView()
        {
            // Builds the XAML-declared elements; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
