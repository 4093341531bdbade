/*
 * Declares the page for WebViewViewModel, which MvvmCross shows inside a navigation page, with its
 * XAML compiled at build time.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    /// <inheritdoc />
    [MvxContentPagePresentationAttribute(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewPage : BaseContentPage<WebViewViewModel>
    {
        public WebViewPage()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
