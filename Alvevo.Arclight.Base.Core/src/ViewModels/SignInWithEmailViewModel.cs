/*
 * Drives sign-in with an email address and a four-character verification code. The user types an
 * email, and once its format is valid the send command asks the sign-in flow service to generate a
 * code. On success the email field locks and the button text changes to the resend label. Typing
 * the code enables sign-in once exactly four characters are present. SignIn then picks a
 * destination from the returned status, the app configuration and IsLoadingNewHomePage. Every
 * setter re-raises the derived Can* flags and the command properties, so bound controls re-read
 * their enabled state.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Presenters;
using Alvevo.SharedLibrary.Utils;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class SignInWithEmailViewModel : BaseViewModel
    {
        /// <summary>
        /// Used both to cut longer input in the VerificationCode setter and as the exact length
        /// CanSignIn requires.
        /// </summary>
        private const int VerificationCodeLength = 4;

        private readonly ISignInFlowService _signInFlow;
        private readonly ISupplierRepository _supplierRepository;
        private bool _isBusy;
        private bool _isVerificationCodeSent;
        private string _verificationButtonString;
        private string _email;
        private bool _isLoadingNewHomePage;
        private string _verificationCode;

        public SignInWithEmailViewModel(
            ISignInFlowService signInFlow,
            ISupplierRepository supplierRepository)
        {
            _signInFlow = signInFlow;
            _supplierRepository = supplierRepository;
        }

        public override string Title => AppResource.SignIn;
        
        public string SignInLogoPath => AppConfiguration.SignInLogoPath;

        /// <summary>
        /// CanInputEmail, CanSendVerificationCode and CanSignIn all read IsBusy, so each of them
        /// and both commands are re-raised when it changes.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                RaisePropertyChanged(nameof(CanInputEmail));
                RaisePropertyChanged(nameof(CanSendVerificationCode));
                RaisePropertyChanged(nameof(SendVerificationCodeCommand));
                RaisePropertyChanged(nameof(CanSignIn));
                RaisePropertyChanged(nameof(SignInCommand));
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        public bool IsDirectB2C => AppConfiguration.IsDirectB2C;

        /// <summary>
        /// A new Command is built on every read, so raising PropertyChanged for this name makes the
        /// binding fetch a fresh instance and re-evaluate its CanExecute.
        /// </summary>
        public ICommand SendVerificationCodeCommand => new Command(SendVerificationCode, () => CanSendVerificationCode);

        public ICommand SignInCommand => new Command(SignIn, () => CanSignIn);

        public bool CanInputEmail => !IsBusy && !IsVerificationCodeSent;

        /// <summary>
        /// Sending needs the view model to be idle, no code already sent, and an email that passes
        /// EmailValidationUtil.
        /// </summary>
        public bool CanSendVerificationCode => !IsBusy && !IsVerificationCodeSent && EmailValidationUtil.IsValidEmailFormat(Email);
        
        /// <summary>
        /// A null code gives a null Length, which is not equal to 4, so CanSignIn is false. "123"
        /// is also false, while "1234" is true.
        /// </summary>
        public bool CanSignIn => !IsBusy && VerificationCode?.Length == VerificationCodeLength;

        /// <summary>
        /// Recomputed on each read; the Email setter raises it so the message follows the current
        /// address.
        /// </summary>
        public string SentVerificationCodeMessage => string.Format(AppResource.VerificationCodeSentMessage, Email);

        public bool IsVerificationCodeSent
        {
            get => _isVerificationCodeSent;
            set
            {
                if (_isVerificationCodeSent == value)
                {
                    return;
                }

                // Locking input after a successful send disables both the email field and the send
                // command, so those are re-raised together.
                _isVerificationCodeSent = value;
                RaisePropertyChanged(nameof(CanInputEmail));
                RaisePropertyChanged(nameof(CanSendVerificationCode));
                RaisePropertyChanged(nameof(SendVerificationCodeCommand));
                RaisePropertyChanged(nameof(IsVerificationCodeSent));
            }
        }

        public string VerificationButtonString
        {
            get => _verificationButtonString;
            set
            {
                if (string.Equals(_verificationButtonString, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _verificationButtonString = value;
                RaisePropertyChanged(nameof(VerificationButtonString));
            }
        }
        
        public string Email
        {
            get => _email;
            set
            {
                // The ordinal comparison means only an exact text change triggers the
                // notifications below.
                if (string.Equals(_email, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _email = value;
                RaisePropertyChanged(nameof(CanSendVerificationCode));
                RaisePropertyChanged(nameof(SendVerificationCodeCommand));
                RaisePropertyChanged(nameof(SentVerificationCodeMessage));
                RaisePropertyChanged(nameof(Email));
            }
        }

        public bool IsLoadingNewHomePage
        {
            get => _isLoadingNewHomePage;
            set
            {
                if (_isLoadingNewHomePage == value) { return; }
                _isLoadingNewHomePage = value;
                RaisePropertyChanged(nameof(IsLoadingNewHomePage));
            }
        }

        public string VerificationCode
        {
            get => _verificationCode;
            set
            {
                if (string.Equals(_verificationCode, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                // Input longer than the limit is cut. For example, "123456" is stored as "1234",
                // and raising VerificationCode pushes the shortened text back to the view.
                if (value.Length > VerificationCodeLength)
                {
                    _verificationCode = value.Substring(0, VerificationCodeLength);
                    RaisePropertyChanged(nameof(CanSignIn));
                    RaisePropertyChanged(nameof(SignInCommand));
                    RaisePropertyChanged(nameof(VerificationCode));
                }
                else
                {
                    _verificationCode = value;
                    RaisePropertyChanged(nameof(CanSignIn));
                    RaisePropertyChanged(nameof(SignInCommand));
                    RaisePropertyChanged(nameof(VerificationCode));
                }
            }
        }
        
        /// <summary>
        /// Sets the initial button label; SendVerificationCode replaces it with the resend text
        /// after a successful send.
        /// </summary>
        public override Task Initialize()
        {
            VerificationButtonString = AppResource.SendVerificationCode;
            return Task.CompletedTask;
        }
        
        private void SendVerificationCode()
        {
            RunInBackground(async () =>
            {
                // A false result is treated as a connection problem; the email stays editable and
                // sending stays enabled.
                var succeed = await _signInFlow.GenerateVerificationCodeAsync(Email);
                if (succeed)
                {
                    IsVerificationCodeSent = true;
                    VerificationButtonString = AppResource.ResendVerificationCode;
                }
                else
                {
                    ShowInternetConnectionFailedMessage();
                }
            });
        }

        private void SignIn()
        {
            RunInBackground(async () =>
            {
                // Signs in with the typed email and code; the third argument is passed as true.
                var signInStatus = await _signInFlow.SignInAsync(Email, VerificationCode, true);
                if (signInStatus.IsCorrectVerificationCode)
                {
                    var config = AppConfiguration;
                    // Outside direct white-label mode, a status with more than one related user
                    // goes to the old supplier page. For example, a RelatedUsersCount of 2 takes
                    // this branch, and no role check is made.
                    if (!config.IsDirectWhiteLabel && signInStatus.RelatedUsersCount > 1) 
                    {
                        await Navigation.GoToOldSupplierPageAsync();
                    }
                    else
                    {
                        if (signInStatus.IsCorrectRole)
                        {
                            // A white-label app with a single supplier subdomain runs an
                            // initialization transaction. Success opens the root page with a
                            // cleared stack, an IsFailed result shows the exception message, and
                            // any other result shows the no-internet message.
                            if (config.IsDirectWhiteLabel && InitializerService.HasSingleWhiteLabelSupplierSubdomain)
                            {
                                var transactionResult = await _signInFlow.InitializeDirectWhiteLabelSignInAsync(config.Type);
                                if (transactionResult.IsSuccessful)
                                {
                                    var parameter = new RootViewModelParameter(false);
                                    await Navigation.Navigate<RootViewModel, RootViewModelParameter>(parameter, Presentation.ClearNavigationStack);
                                }
                                else if (transactionResult.IsFailed)
                                {
                                    Dialog.Alert(transactionResult.Exception.Message);
                                }
                                else
                                {
                                    Dialog.ShowNoInternetMessage();
                                }
                            }
                            else
                            {
                                // Otherwise direct B2C goes to the survey. With
                                // IsLoadingNewHomePage set, all supplier customers are fetched and
                                // cached, then the site is initialized for the session's supplier.
                                // In any other case the supplier list opens with a cleared stack.
                                if (IsDirectB2C)
                                {
                                    await Navigation.GoToSurveyPageAsync();
                                }
                                else if (IsLoadingNewHomePage)
                                {
                                    await _supplierRepository.FetchAndCacheNewHomepageAllSupplierCustomersAsync();
                                    await _supplierRepository.InitializeSupplierSite(new SupplierItemViewModel(new SupplierCustomer(Session.Supplier, null, null)));
                                }
                                else
                                {
                                    await Navigation.Navigate<SuppliersViewModel>(Presentation.ClearNavigationStack);    
                                }
                            }
                        }
                        else
                        {
                            // A correct code with a wrong role sends the user back to the sign-in
                            // page.
                            await Navigation.GoToSignInPageAsync();
                        }
                    }
                }

                // This check runs after the routing above, not instead of it. A status with a
                // correct code that is not marked successful both navigates and shows its error
                // message.
                if (!signInStatus.IsSuccessful)
                {
                    await Dialog.AlertAsync(signInStatus.ErrorMessage);
                }
            });
        }
    }
}
