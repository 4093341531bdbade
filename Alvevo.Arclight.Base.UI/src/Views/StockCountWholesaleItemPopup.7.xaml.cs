using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class StockCountWholesaleItemPopup : BaseContentView<WholesaleStockCountProductDetailsItemViewModel>
    {

    }
}
