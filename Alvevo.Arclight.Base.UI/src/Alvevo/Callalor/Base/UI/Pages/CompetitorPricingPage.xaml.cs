/*
 * Loads the page's XAML markup at runtime, then stores the element named "This" in a field typed
 * as the view-model-bound base page.
 */
using Alvevo.Callalor.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Callalor.Base.UI.Pages
{
    public partial class CompetitorPricingPage : BaseContentPage<CompetitorPricingViewModel>
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private BaseContentPage<CompetitorPricingViewModel> This;
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(CompetitorPricingPage))
            ;
            // This lookup must follow LoadFromXaml, which registers the named elements it
            // searches.
            This = this.FindByName<global::Alvevo.Callalor.Base.UI.BaseContentPage<global::Alvevo.Callalor.Base.Core.ViewModels.CompetitorPricingViewModel>> ("This");
        }
    }
}
