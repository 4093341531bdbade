/*
 * Shows a confirmation page whose button texts, second button action and back-button visibility
 * come from the navigation parameter. When the parameter leaves a value null, it falls back to a
 * Done label, a Go Premium label and action, and a Source of None.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Resources;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class ThankYouViewModel : BaseViewModel<CongratulationPageParameter>
    {
        public ThankYouViewModel()
        {
        }

        #region Computed Properties

        /// <summary>
        /// Only a premium-register source hides the back button; submission, register and every
        /// other source, including None, give false.
        /// </summary>
        public bool IsHidingBackButton
        {
            get
            {
                if (IsFromPremiumRegisterPage)
                    return true;
                if (IsFromSubmissionPage)
                    return false;
                if (IsFromRegisterPage)
                    return false;

                return false;
            }
        }

        public bool IsFromRegisterPage => Source == NorroVoEnum.RegisterPage;
        public bool IsFromPremiumRegisterPage => Source == NorroVoEnum.PremiumRegisterPage;
        public bool IsFromSubmissionPage => Source == NorroVoEnum.SubmissionPage;
        public override string Title => AppResource.PauseAccountSuccessful;
        /// <summary>
        /// Defaults replace only null texts, so a parameter passing an empty string hides that
        /// button.
        /// </summary>
        public bool IsButtonOneVisible => !string.IsNullOrEmpty(ButtonOneText);
        public bool IsButtonTwoVisible => !string.IsNullOrEmpty(ButtonTwoText);
        /// <summary>
        /// Button one always signs out, whatever the parameter holds; only its text comes from the
        /// parameter.
        /// </summary>
        public Command ButtonOneCommand => new Command(SignOutAndGoToSignInPage);
        public Command ButtonTwoCommand =>
            InitialParameter?.ButtonTwoCommand ?? new Command(GoToPremium);
        public string ButtonOneText => InitialParameter?.ButtonOneText ?? AppResource.Done;
        public string ButtonTwoText => InitialParameter?.ButtonTwoText ?? AppResource.GoPremium;

        public NorroVoEnum Source => InitialParameter?.Source ?? NorroVoEnum.None;
        #endregion
        #region Life Cycle

        public override Task Initialize()
        {
            UpdateUi();
            return Task.CompletedTask;
        }

        void UpdateUi()
        {
            // Re-raised on Initialize so a bound view reads the flag again, which is computed from
            // Source on each read.
            RaisePropertyChanged(() => IsHidingBackButton);
        }
        #endregion

        void GoToPremium()
        {
            RunInBackground(async () => await Navigation.GoToPremiumRegistrationPageAsync());
        }

        public override bool OnBack()
        {
            // Back navigation signs out, the same as button one.
            SignOutAndGoToSignInPage();
            return true;
        }
    }
}
