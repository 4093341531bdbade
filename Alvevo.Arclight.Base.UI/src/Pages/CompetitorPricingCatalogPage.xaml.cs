/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time, typed on
 * CompetitorPricingCatalogViewModel.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompetitorPricingCatalogPage : BaseContentPage<CompetitorPricingCatalogViewModel>
    {
        public CompetitorPricingCatalogPage()
        {
            // Builds the XAML-declared controls; without this call the page has none.
            InitializeComponent();
        }
    }
}
