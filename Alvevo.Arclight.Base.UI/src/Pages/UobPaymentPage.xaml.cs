/*
 * Page bound to UobPaymentViewModel that, once its view model is set, hands that same instance to
 * the customWebView element.
 */
using Alvevo.Arclight.Base.UI.Elements;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UobPaymentPage : BaseContentPage<Core.ViewModels.UobPaymentViewModel>
    {
        public UobPaymentPage()
        {
            // Builds the XAML-defined elements, including customWebView, which OnViewModelSet
            // later uses.
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            customWebView.ViewModel = ViewModel;
        }
    }
}
