/*
 * Drives a success page reached from registration, premium registration or a submission, choosing
 * its title, back behaviour and buttons from the page parameter's Source. The buttons use the
 * parameter's text and commands when given. Otherwise they fall back to a done action that opens a
 * new home page and a premium-registration action. Initialize only raises a change for
 * IsHidingBackButton so the view rereads it once the parameter is available.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class CongratulationViewModel : BaseViewModel<CongratulationPageParameter>, ICongratulationPageConsumer
    {
        public CongratulationViewModel()
        {
        }

        /// <summary>
        /// Only the premium-registration source hides the back button; every other source,
        /// including None, leaves it shown.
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
        public override string Title
        {
            get
            {
                if (IsFromPremiumRegisterPage)
                    return Resources.AppResource.PremiumRegistration;

                if (IsFromRegisterPage)
                    return Resources.AppResource.Registration;

                if (IsFromSubmissionPage)
                    return Resources.AppResource.Successful;

                return string.Empty;
            }
        }
        /// <summary>
        /// A button is shown unless its text is empty; because null text falls back to a default, a
        /// caller hides a button by passing an empty string.
        /// </summary>
        public bool IsButtonOneVisible => !string.IsNullOrEmpty(ButtonOneText);
        public bool IsButtonTwoVisible => !string.IsNullOrEmpty(ButtonTwoText);
        public Command ButtonOneCommand => InitialParameter?.ButtonOneCommand ?? new Command(GoToConsumerHomePage);
        public Command ButtonTwoCommand => InitialParameter?.ButtonTwoCommand ?? new Command(GoToPremium);

        public string ButtonOneText => InitialParameter?.ButtonOneText ?? Resources.AppResource.Done;
        public string ButtonTwoText => InitialParameter?.ButtonTwoText ?? Resources.AppResource.GoPremium;
        /// <summary>
        /// With no parameter or no Source, None is used, which gives an empty title and a visible
        /// back button.
        /// </summary>
        public NorroVoEnum Source => InitialParameter?.Source ?? NorroVoEnum.None;

        public override Task Initialize()
        {
            UpdateUi();
            return Task.CompletedTask;
        }

        private void UpdateUi()
        {
            RaisePropertyChanged(() => IsHidingBackButton);
        }

        /// <summary>
        /// Navigation failures are passed to HandleExceptionAsync instead of escaping the
        /// background task.
        /// </summary>
        private void GoToConsumerHomePage()
        {
            RunInBackground(async () =>
            {
                try
                {
                    await Navigation.GoToNewHomePageAndClearNavigationStackAsync(AppConfiguration.Type);
                }
                catch (Exception ex)
                {
                    await HandleExceptionAsync(ex);
                }
            });
        }
        private void GoToPremium()
        {
            RunInBackground(async () =>
            {
                await Navigation.GoToPremiumRegistrationPageAsync();
            });
        }

        /// <summary>
        /// While the back button is hidden this returns false without calling the base handler;
        /// otherwise the base handler decides.
        /// </summary>
        public override bool OnBack()
        {
            if (IsHidingBackButton)
                return false;

            return base.OnBack();
        }
    }
}
