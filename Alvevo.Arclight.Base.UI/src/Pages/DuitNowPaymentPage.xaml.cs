/*
 * Hosts the embedded web view as a page bound to a DuitNowPaymentViewModel, passing that view
 * model on to the web view whenever the page's view model is set.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Elements;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DuitNowPaymentPage : BaseContentPage<DuitNowPaymentViewModel>
    {
        public DuitNowPaymentPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            // Runs on every set, so a replaced view model also reaches the web view.
            duitNowPaymentWebView.ViewModel = ViewModel;
        }
    }
}
