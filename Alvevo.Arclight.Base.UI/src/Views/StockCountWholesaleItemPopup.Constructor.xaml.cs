/*
 * Constructs a popup content view whose base class is typed to a wholesale stock count item view
 * model, loading its XAML-defined layout.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.SfNumericUpDown.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockCountWholesaleItemPopup : BaseContentView<WholesaleStockCountProductDetailsItemViewModel>
    {
        public StockCountWholesaleItemPopup()
        {
            // Builds the element tree compiled from the XAML; named elements stay null until this
            // call.
            InitializeComponent();
        }
    }
}
