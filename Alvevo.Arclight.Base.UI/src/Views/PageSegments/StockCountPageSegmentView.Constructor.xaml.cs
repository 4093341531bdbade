/*
 * Loads this content view's XAML-defined layout when it is constructed.
 */
using Alvevo.Arclight.Base.Core.Icons;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Base;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class StockCountPageSegmentView : ContentView
    {
        public StockCountPageSegmentView()
        {
            // Creates the XAML-declared elements, so named elements are only usable after this
            // call.
            InitializeComponent();
        }


    }
}
