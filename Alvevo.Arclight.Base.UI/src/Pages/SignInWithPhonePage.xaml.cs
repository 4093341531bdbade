/*
 * Moves keyboard focus on the phone sign-in page as its state changes: the phone entry when it
 * becomes visible, and the code entry once a code is sent. Focusing either entry clears its
 * input's hint.
 */
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using ReactiveUI;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class SignInWithPhonePage : BaseContentPage<SignInWithPhoneViewModel>
    {
        public SignInWithPhonePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wires the watchers here rather than in the constructor because both read the page
        /// controls or ViewModel.
        /// </summary>
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            this.OnChanged(PhoneNumberEntry, () => PhoneNumberEntry.IsVisible, () =>
            {
                // The change handler also fires when the entry is hidden, so focus is taken only
                // when it is shown.
                if (PhoneNumberEntry.IsVisible)
                {
                    PhoneNumberEntry.Focus();
                }
            }, true);
            this.OnChanged(ViewModel, () => ViewModel.IsVerificationCodeSent, () =>
            {
                if (ViewModel.IsVerificationCodeSent)
                {
                    VerificationCodeEntry.Focus();
                }
            }, true);
        }

        void PhoneEntryFocused(object sender, FocusEventArgs e)
        {
            // Queued on the main thread so the selection is applied after this focus handler
            // returns.
            Dispatcher.BeginInvokeOnMainThread(() =>
            {
                PhoneNumberEntry.CursorPosition = 0;
                // Selects all existing text; ten characters give selection 0–10, and null text
                // gives length 0.
                PhoneNumberEntry.SelectionLength = PhoneNumberEntry.Text?.Length ?? 0;
            });
            phoneNumberInput.Hint = string.Empty;
        }

        void VerificationCodeEntryFocused(object sender, FocusEventArgs e)
        {
            verificationCodeInput.Hint = string.Empty;
        }
    }
}
