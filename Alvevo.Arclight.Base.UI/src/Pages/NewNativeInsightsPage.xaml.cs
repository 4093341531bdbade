/*
 * A XAML page, compiled at build time, whose generic base page ties it to
 * NewNativeInsightsViewModel.
 */
namespace Alvevo.Arclight.Base.UI.Pages {
    using System.Runtime.CompilerServices;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Xamarin.Forms.Internals;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewNativeInsightsPage : BaseContentPage<Alvevo.Arclight.Base.Core.ViewModels.NewNativeInsightsViewModel> {
        public NewNativeInsightsPage() {
            // Builds the controls declared in the page's XAML; until this runs, the page has no
            // content.
            this.InitializeComponent();
        }
    }
}
