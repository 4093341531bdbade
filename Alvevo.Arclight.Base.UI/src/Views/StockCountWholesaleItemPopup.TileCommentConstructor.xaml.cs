/*
 * Code-behind for a popup view bound to a wholesale stock count product details view model, with
 * its layout declared in paired XAML markup.
 */
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using ReactiveUI;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockCountWholesaleItemPopup : BaseContentView<WholesaleStockCountProductDetailsItemViewModel>
    {
        public StockCountWholesaleItemPopup()
        {
            // Builds the elements declared in XAML, so named controls are unset until this call
            // returns.
            InitializeComponent();
        }
    }
}
