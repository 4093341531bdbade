/*
 * Defines the page for WebViewHtmlContentViewModel, which MvvmCross shows inside a navigation
 * page, with its XAML compiled at build time.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewHtmlContentPage : BaseContentPage<WebViewHtmlContentViewModel>
    {
        public WebViewHtmlContentPage()
        {
            // Builds the controls declared in the XAML, so named elements are null until this
            // runs.
            this.InitializeComponent();
        }
    }
}
