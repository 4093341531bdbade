/*
 * Start screen for signing in that offers email, phone and register buttons and a WhatsApp support
 * link. Which buttons show, their labels and the phone button's grid row all depend on
 * AppConfiguration.IsDirectB2C: in that mode, register and support show and email sign-in is
 * hidden. Each navigation command goes through EnsureSingleNavigationAsync. Initialize reads the
 * phone service's supported region codes on a background task and returns at once.
 */
using MvvmCross.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
	public class SignInViewModel : BaseViewModel, IGuessPage
    {
        /// <summary>
        /// The phone button's grid row is 1 in direct B2C mode and 2 otherwise, as chosen by
        /// PhoneSignInButtonGridRow.
        /// </summary>
        private const int PhoneButtonGridRowForB2c = 1;
        private const int PhoneButtonGridRowForB2b = 2;

        private readonly IPhoneValidationService _phoneValidation;
        private readonly ISupportService _supportService;

        public SignInViewModel(IPhoneValidationService phoneValidation, ISupportService supportService)
        {
            _phoneValidation = phoneValidation;
            _supportService = supportService;
        }

        public override string Title => AppResource.SignIn;

        public bool IsRegisterButtonVisible => IsDirectB2C;
        /// <summary>
        /// Always true; the phone button shows in every configuration.
        /// </summary>
        public bool IsPhoneSignInButtonVisible => true;
        public int PhoneSignInButtonGridRow => IsDirectB2C ? PhoneButtonGridRowForB2c : PhoneButtonGridRowForB2b;
        public string SignInLogoPath => AppConfiguration.SignInLogoPath;

        public bool IsDirectWhiteLabel => AppConfiguration.IsDirectWhiteLabel;
        public bool IsDirectB2C => AppConfiguration.IsDirectB2C;

        public bool IsEmailSignInButtonVisible => !IsDirectB2C;
        public ICommand SignInWithEmailCommand => new Command(async () => await SignInWithEmailAsync());
        public ICommand SignInWithPhoneCommand => new Command(async () => await SignInWithPhoneAsync());
        public string SignInWithPhoneText => IsDirectB2C ? AppResource.Login : AppResource.SignInWithPhone;
        public string RegisterText => IsDirectB2C ? AppResource.SignUp : AppResource.Register;
        public ICommand RegisterCommand => new Command(async () => await RegisterAsync());
        public bool IsSupportWhatsAppButtonVisible => IsDirectB2C;
        /// <summary>
        /// Passes this view model to the support service when launching WhatsApp support for a
        /// sign-in problem.
        /// </summary>
        public Command ClickSupportWhatsappCommand => new Command(async () => await _supportService.LaunchWhatsappSupportForLoginProblemAsync(this));

        public override Task Initialize()
        {
            // Handed to RunInBackground without awaiting, so the screen appears before the region
            // codes are read.
            RunInBackground(InitializePhoneValidationServiceRegionCodes);

            return Task.CompletedTask;
        }

        private void InitializePhoneValidationServiceRegionCodes()
        {
            // Only reads the property; the value is stored nowhere.
            var supportedRegionCodes = _phoneValidation.SupportedRegionCodes;
        }

        private async Task SignInWithEmailAsync()
        {
            // All three navigations share this wrapper, so repeated taps share one guard.
            await EnsureSingleNavigationAsync(async () =>
            {
                await Navigation.Navigate<SignInWithEmailViewModel>();
            });
        }

        private async Task SignInWithPhoneAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                await Navigation.GoToSignInWithPhonePageAsync();
            });
        }

        private async Task RegisterAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                await Navigation.Navigate<RegisterViewModel>();
            });
        }
    }
}
