/*
 * Code-behind for a XAML page whose base class takes StockCountAdvanceViewModel as its type
 * argument.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class StockCountAdvancePage : BaseContentPage<StockCountAdvanceViewModel>
    {
        public StockCountAdvancePage()
        {
            // Builds the controls declared in this page's XAML; named elements stay null until it
            // runs.
            InitializeComponent();
        }
    }
}
