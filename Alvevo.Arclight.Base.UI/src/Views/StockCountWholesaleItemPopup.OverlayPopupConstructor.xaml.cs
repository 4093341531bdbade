/*
 * Builds the wholesale stock-count item popup from compiled XAML and binds the view and its
 * overlay popup element to the base view's ViewModel.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.UI.ViewModels;
using Alvevo.Arclight.Base.UI.Views.PreRequisites;
using FFImageLoading;
using FFImageLoading.Svg.Forms;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.StateSquid.FSM;

namespace Alvevo.Arclight.Base.UI.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockCountWholesaleItemPopup : BaseContentView<WholesaleStockCountProductDetailsItemViewModel> {
        public StockCountWholesaleItemPopup() {
            // This must run before the assignments below because it creates the OverlayPopup
            // element they bind.
            InitializeComponent();
            // If ViewModel is not this item type, the as cast gives null and both contexts end up
            // null.
            BindingContext = (ViewModel as WholesaleStockCountProductDetailsItemViewModel);
            OverlayPopup.BindingContext = (ViewModel as WholesaleStockCountProductDetailsItemViewModel);
        }
    }
}
