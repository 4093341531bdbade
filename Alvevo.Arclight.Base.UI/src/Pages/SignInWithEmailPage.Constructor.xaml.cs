/*
 * Defines the email sign-in page's constructor; MvvmCross presents the page inside a navigation
 * page, bound to SignInWithEmailViewModel.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class SignInWithEmailPage : BaseContentPage<SignInWithEmailViewModel>
    {

        public SignInWithEmailPage()
        {
            // Loads the XAML layout, so named controls exist only after this call.
            InitializeComponent();

        }
    }
}
