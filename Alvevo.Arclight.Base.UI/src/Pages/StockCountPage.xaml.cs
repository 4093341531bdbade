/*
 * Loads the stock count page's XAML layout, which MvvmCross presents wrapped in a navigation page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvvmCross.Forms.Presenters.Attributes.MvxContentPagePresentationAttribute(WrapInNavigationPage = true)]
    public partial class StockCountPage : BaseSimpleContentPage<Core.ViewModels.StockCountViewModel>
    {
        public StockCountPage() : base()
        {
            InitializeComponent();
        }
    }
}
