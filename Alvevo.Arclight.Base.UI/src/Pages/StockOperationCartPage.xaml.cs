/*
 * Code-behind for a compiled-XAML Xamarin.Forms page, typed to StockOperationCartViewModel through
 * its generic base class.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Views.PageSegments;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockOperationCartPage : BaseSimpleContentPage<StockOperationCartViewModel>
    {
        public StockOperationCartPage()
        {
            // Loads the XAML layout; controls named in XAML stay null until this call runs.
            InitializeComponent();
        }
    }
}
