/*
 * Xamarin.Forms page for ProductSelectionCatalogViewModel, which MvvmCross shows wrapped in a
 * navigation page; the layout comes from the XAML partial.
 */
using MvvmCross.Forms.Presenters.Attributes;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class ProductSelectionCatalogPage : BaseContentPage<ProductSelectionCatalogViewModel>
    {
        public ProductSelectionCatalogPage()
        {
            // Builds the layout from XAML; named elements stay unset until this runs.
            InitializeComponent();
        }
    }
}
