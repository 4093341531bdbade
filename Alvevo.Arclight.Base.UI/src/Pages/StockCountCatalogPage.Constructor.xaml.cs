/*
 * Defines the content page for StockCountCatalogViewModel, which MvvmCross shows wrapped in a
 * navigation page.
 */
using Xamarin.Forms;

using MvvmCross.Forms.Presenters.Attributes;

using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Utility;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class StockCountCatalogPage :
        BaseContentPage<StockCountCatalogViewModel>
    {
        /// <summary>
        /// InitializeComponent builds the controls from the paired XAML, so named elements stay
        /// null until it runs.
        /// </summary>
        public StockCountCatalogPage()
            : base() =>
            this.InitializeComponent();
    }
}
