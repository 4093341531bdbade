/*
 * Xamarin.Forms page for MinimumStockHoldingCatalogViewModel, which MvvmCross shows inside a
 * navigation page, with its layout built from compiled XAML.
 */
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MinimumStockHoldingCatalogPage : BaseContentPage<MinimumStockHoldingCatalogViewModel>
    {
        public MinimumStockHoldingCatalogPage()
        {
            // Builds the controls declared in the XAML, and named elements stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
