/*
 * Builds this page's content by loading its XAML at runtime, then looks up the element named
 * "This" and stores it in the matching field.
 */
using Alvevo.Arclight.Base.Core.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompetitorPricingCatalogPage : BaseContentPage<CompetitorPricingCatalogViewModel>
    {
        private void __InitComponentRuntime()
        {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(CompetitorPricingCatalogPage));
            // This runs after the load, because the name lookup only sees elements that the XAML
            // load has registered.
            This = this.FindByName<BaseContentPage<CompetitorPricingCatalogViewModel>>("This");
        }
    }
}
