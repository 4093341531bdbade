/*
 * Email sign-in page that moves keyboard focus as the flow advances: to the email entry when it
 * becomes visible, and to the code entry once the view model reports that a code was sent.
 */
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvvmCross.Forms.Presenters.Attributes.MvxContentPagePresentationAttribute(
        WrapInNavigationPage = true)]
    public partial class SignInWithEmailPage : BaseContentPage<Alvevo.Arclight.Base.Core.ViewModels.SignInWithEmailViewModel>
    {
        public SignInWithEmailPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Watchers are attached here, not in the constructor, because the second one reads
        /// ViewModel and subscribes to it.
        /// </summary>
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            OnChanged(EmailEntry, () => EmailEntry.IsVisible, () =>
            {
                if (EmailEntry.IsVisible) EmailEntry.Focus();
            }, toRunImmediately: true);

            OnChanged(ViewModel, () => ViewModel.IsVerificationCodeSent, () =>
            {
                // Focus moves only when the flag is true, so clearing the flag leaves focus where
                // it is.
                if (ViewModel.IsVerificationCodeSent) VerificationCodeEntry.Focus();
            }, toRunImmediately: true);
        }

        private void EmailEntryInputFocused(object sender, FocusEventArgs e)
        {
            // The hint is cleared on focus and nothing here restores it afterwards.
            emailEntryInput.Hint = string.Empty;
        }

        private void VerificationCodeEntryFocused(object sender, FocusEventArgs e)
        {
            verificationCodeInput.Hint = string.Empty;
        }
    }
}
