/*
 * Builds the compiled XAML page for Mastercard 3DS enrollment, and whenever its view model is set,
 * passes that same view model on to the page's customWebView.
 */
using System.CodeDom.Compiler;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Mastercard3DSEnrollmentPage : BaseContentPage<Mastercard3dsEnrollmentViewModel>
    {
        public Mastercard3DSEnrollmentPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
                                                        
            // Runs after the base handling so that customWebView gets the view model the page now
            // holds.
            customWebView.ViewModel = ViewModel;
        }
    }
}
