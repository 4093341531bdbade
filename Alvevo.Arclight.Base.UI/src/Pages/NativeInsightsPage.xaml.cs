/*
 * A Xamarin.Forms page with XAML compiled at build time, deriving from BaseContentPage with
 * NativeInsightsViewModel as its type argument.
 */
namespace Alvevo.Arclight.Base.UI.Pages {
    using Xamarin.Forms; 
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class NativeInsightsPage : BaseContentPage<Alvevo.Arclight.Base.Core.ViewModels.NativeInsightsViewModel> {
        
        
        public NativeInsightsPage() {
            // Builds the controls declared in the page's XAML, so call it before using any named
            // element.
            this.InitializeComponent();
        }
    }
}
