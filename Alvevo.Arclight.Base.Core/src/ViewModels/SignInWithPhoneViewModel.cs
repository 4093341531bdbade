/*
 * Handles phone sign-in on top of BasePhoneValidatorViewModel, which supplies the phone, region,
 * send and session members used here. Initialize fills the region list, selects "MY" and the
 * default number. The send command is enabled once the number passes the digit, library and region
 * checks. SignIn blocks repeated presses with IsSigningIn and then takes one of two routes.
 * Outside direct B2C, SignInAndGoToOldSupplierPage routes in the background much like the email
 * sign-in. In direct B2C, SignInAndGoToNewHomePageAsync handles registration, concurrent-login
 * detection by device id, and navigation to the survey or new home page. The concurrent-login and
 * unverified-phone popups share IsShowingPopup, and UpdateUi re-raises them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Presenters;
using PhoneNumbers;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class SignInWithPhoneViewModel : BasePhoneValidatorViewModel, IGuessPage
    {
        /// <summary>
        /// Both the VerificationCode setter's truncation and CanSignIn's exact-length check use
        /// this value.
        /// </summary>
        private const int VerificationCodeLength = 4;
        
        private readonly IDeviceService _device;
        private readonly ISupportService _supportService;
        private readonly ISignInFlowService _signInFlowService;
        private readonly ISignInFlowService _signInFlow;
        private bool _isConcurrentLoginPopupVisible;
        private bool _isBusy;
        private bool _isSigningIn;
        private bool _isSigningInB2B;
        private string _verificationCodeInput;

        public SignInWithPhoneViewModel(ISignInFlowService signInFlow, IPhoneValidationService phoneValidation, 
            ISignInFlowService signInFlowService, IFetchService fetchService, IDeviceService device, ISupportService supportService) :
            base(signInFlow, phoneValidation, fetchService)
        {
            // This separately injected flow service is used only by PerformLoginAsync; the other
            // sign-in calls go through the inherited SignInFlow.
            _signInFlowService = signInFlowService;
            _device = device;
            _supportService = supportService;
            // Events are bound here, before Initialize assigns the default phone number, so that
            // assignment already refreshes CanSendVerificationCode.
            BindEvents();
            // An id that cannot be read becomes an empty string. ConfirmConcurrentLoginForB2cAsync
            // compares against it, and UpdateDeviceIdLoadNewHomePageAsync stores it on the user.
            CurrentDeviceId = _device.GetId() ?? string.Empty;
            
            OnChanged(() => VerificationCode,  async () =>
            {
                await RaisePropertyChanged(() => CanSignIn);
            }, false);
        }

        public Command ResendVerificationCommand => new Command(() => ResendVerification());
        
        /// <summary>
        /// True while either the concurrent-login popup or the unverified-phone popup is open.
        /// </summary>
        public override bool IsShowingPopup => IsConcurrentLoginPopupVisible || IsPhoneNotVerified;
        
        private string CurrentDeviceId { get; }

        /// <summary>
        /// Runs the same two steps as the end of the direct B2C branch in
        /// SignInAndGoToNewHomePageAsync, but without the concurrent-login check. The
        /// initialization result is not inspected before the device id is updated.
        /// </summary>
        public Command LoadNewHomePageCommand => new Command(async () =>
        {
            await SignInFlow.InitializeDirectWhiteLabelSignInAsync(AppConfiguration.Type);
            await UpdateDeviceIdLoadNewHomePageAsync();
        });
        
        /// <summary>
        /// Closing the concurrent-login popup signs out and returns to the sign-in page, unlike
        /// ClosePopupCommand, which only hides the popups.
        /// </summary>
        public Command CloseConcurrentPopupCommand => new Command(async () => SignOutAndGoToSignInPage());

        public Command ClosePopupCommand => new Command(() => ClosePopup());

        public Command GoToSignInCommand => new Command(async () => SignOutAndGoToSignInPage());

        public bool IsConcurrentLoginPopupVisible
        {
            get => _isConcurrentLoginPopupVisible;
            private set
            {
                if (_isConcurrentLoginPopupVisible == value) { return; }
                _isConcurrentLoginPopupVisible = value;
                RaisePropertyChanged(nameof(IsShowingPopup));
                RaisePropertyChanged(nameof(IsConcurrentLoginPopupVisible));
            }
        }
        
        public string Description => IsRegisteringNewUser ? AppResource.RegisterDescriptionPhone : AppResource.SignInDescriptionPhone;

        public string SignInText => AppResource.SignIn.ToUpper();

        public override string Title => AppResource.SignIn;

        public string SignInLogoPath => AppConfiguration.SignInLogoPath;

        /// <summary>
        /// Unlike the email view model, IsBusy does not affect CanSignIn here; IsSigningIn and
        /// IsSigningInB2B gate sign-in instead.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value) { return; }
                _isBusy = value;
                RaisePropertyChanged(nameof(CanInputPhone));
                RaisePropertyChanged(nameof(CanSendVerificationCode));
                RaisePropertyChanged(nameof(SendVerificationCodeCommand));
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        public ICommand SendVerificationCodeCommand => new Command(SendVerificationCode, () => CanSendVerificationCode);

        public ICommand SignInCommand => new Command(() => SignIn(), () => CanSignIn);

        public bool CanInputPhone => !IsBusy && !IsVerificationCodeSent;

        public bool CanSendVerificationCode => !IsBusy && !IsVerificationCodeSent && IsValidPhoneFormat(PhoneNumber, SelectedRegion);

        /// <summary>
        /// SignIn sets this before starting work; it is cleared when the background sign-in
        /// finishes on either route.
        /// </summary>
        private bool IsSigningIn
        {
            get => _isSigningIn;
            set
            {
                if (_isSigningIn == value) { return; }
                _isSigningIn = value;
                RaisePropertyChanged(nameof(SignInCommand));
                RaisePropertyChanged(nameof(CanSignIn));
                RaisePropertyChanged(nameof(IsSigningIn));
            }
        }

        private bool IsSigningInB2B
        {
            get => _isSigningInB2B;
            set
            {
                if (_isSigningInB2B == value) { return; }
                _isSigningInB2B = value;
                RaisePropertyChanged(nameof(CanSignIn));
                RaisePropertyChanged(nameof(SignInCommand));
                RaisePropertyChanged(nameof(IsSigningInB2B));
            }
        }

        /// <summary>
        /// A null code counts as empty (length 0), so sign-in stays disabled until exactly four
        /// characters are present and no sign-in is running.
        /// </summary>
        public bool CanSignIn => !IsSigningIn && !IsSigningInB2B && (VerificationCode ?? "").Length == VerificationCodeLength;

        /// <summary>
        /// Uses SentPhoneNumber, the number the code went to, rather than the editable PhoneNumber.
        /// </summary>
        public string SentVerificationCodeMessage => string.Format(AppResource.VerificationCodeSentMessage, SentPhoneNumber);

        /// <summary>
        /// Reads and writes go through VerificationCodeInput. A value such as "12345" is stored as
        /// "1234", which makes CanSignIn true.
        /// </summary>
        public string VerificationCode
        {
            get => VerificationCodeInput;
            set
            {
                if (string.Equals(VerificationCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (value.Length > VerificationCodeLength)
                {
                    VerificationCodeInput = value.Substring(0, VerificationCodeLength);
                }
                else
                {
                    VerificationCodeInput = value;
                }
                RaisePropertyChanged(nameof(CanSignIn));
                RaisePropertyChanged(nameof(SignInCommand));
                RaisePropertyChanged(nameof(VerificationCode));
            }
        }

        /// <summary>
        /// Raises VerificationCode as well as its own name, so a shortened value set from the
        /// public setter is pushed back to the view.
        /// </summary>
        private string VerificationCodeInput
        {
            get => _verificationCodeInput;
            set
            {
                if (string.Equals(_verificationCodeInput, value, StringComparison.Ordinal))
                {
                    return;
                }

                _verificationCodeInput = value;
                RaisePropertyChanged(nameof(VerificationCode));
                RaisePropertyChanged(nameof(CanSignIn));
                RaisePropertyChanged(nameof(SignInCommand));
                RaisePropertyChanged(nameof(VerificationCodeInput));
            }
        }

        /// <summary>
        /// Passes this view model to the support service when opening WhatsApp support for a login
        /// problem.
        /// </summary>
        public Command ClickSupportWhatsappCommand => new Command(async () => await _supportService.LaunchWhatsappSupportForLoginProblemAsync(this));

        public bool IsSupportWhatsAppButtonVisible => IsDirectB2C;


        public override Task Initialize()
        {
            // A null list of supported regions leaves the region list empty instead of failing on
            // AddRange.
            var regions = PhoneValidation.SupportedRegionCodes ?? new List<string>();
            Regions.Clear();
            Regions.AddRange(regions);
            SelectedRegion = "MY";
            VerificationButtonString = AppResource.SendVerificationCode;
            InitializePhoneNumberValidator();
            // Assigned after BindEvents, so the phone-change handler re-raises
            // CanSendVerificationCode for the default number.
            PhoneNumber = DefaultPhoneNumber;
            
            UpdateUi();
            return Task.CompletedTask;
        }

        /// <summary>Checks login if successful, returns true</summary>
        private bool SignIn()
        {
            //Must be placed on top to avoid bypassing this check when IsConcurrentLoginPopup is visible
            if (!CanSignIn) { return UpdateUi(); }
            
            //Block multiple SignIn presses from login popup
            if (IsSigningIn) { return UpdateUi(); }
            // Set before any work starts, so a second press while the first is running hits the
            // IsSigningIn guard above.
            IsSigningIn = true;
            UpdateUi();

            // Outside direct B2C, this call starts the background routing and returns true, so
            // SignIn stops here. In direct B2C it returns false and the new-home-page flow below
            // runs instead.
            if (SignInAndGoToOldSupplierPage())
            {
                return UpdateUi();
            }
            
            RunInBackground(async () =>
            {
                await SignInAndGoToNewHomePageAsync();
                // IsSigningIn is cleared only after the whole new-home-page flow, including
                // navigation, has completed.
                IsSigningIn = false;
                UpdateUi();
            },false, false);
            return UpdateUi();
        }
        
        /// <summary>
        /// Whether I must notify a concurrent login.
        /// Concurrent logins are not allowed in B2C.
        /// It checks if the sub has the same device-id
        /// </summary>
        private async Task<bool> ConfirmConcurrentLoginForB2cAsync()
        {
            // B2B sign-ins are never treated as concurrent.
            if(IsB2B) return false;
            
            // With no current user, id 0 is used for the lookup.
            var userId = Session.CurrentUser?.Id ?? 0;
            var userDeviceId = (await FetchService.GetUserAsync(CurrentSupplier, userId))?.DeviceId ?? string.Empty;
            // A user with no stored device id is treated as not concurrent.
            if (string.IsNullOrEmpty(userDeviceId)) {
                return false;
            }

            //Same device = not concurrent
            if (CurrentDeviceId.Equals(userDeviceId, StringComparison.OrdinalIgnoreCase)) {
                // The comparison ignores case, so stored "abc" and current "ABC" count as the same
                // device.
                return false;
            }
            
            // A different device opens the popup. Returning true makes the caller stop before
            // initialization, leaving the popup for the user.
            ShowConcurrentPopup(true);
            return true;
        }

        protected override bool UpdateUi()
        {
            // Re-raises the popup and sign-in flags before the base refresh, whose result is
            // passed back to the caller.
            RaisePropertyChanged(() => IsConcurrentLoginPopupVisible);
            RaisePropertyChanged(() => IsShowingPopup);
            RaisePropertyChanged(() => CanSignIn);
            return base.UpdateUi();
        }

        private async Task<bool> SignInAndGoToNewHomePageAsync()
        {
            try
            {
                var isDirectB2C = IsDirectB2C;
                // The sent number is stored in the session before sign-in; it is cleared again if
                // the role turns out wrong.
                Session.SignInPhone = SentPhoneNumber;
                var isDirectWhiteLabel = AppConfiguration.IsDirectWhiteLabel;
                var signInStatus = await SignInFlow.SignInAsync(SentPhoneNumber, VerificationCode);
                
                if (signInStatus.IsCorrectVerificationCode)
                {
                    // With more than one related user, and neither direct mode active, this goes
                    // to the old supplier page.
                    if (!isDirectB2C && !isDirectWhiteLabel && signInStatus.RelatedUsersCount > 1) 
                    {
                        return await Navigation.GoToOldSupplierPageAsync();
                    }

                    // A new registration proceeds even when the status does not report a correct
                    // role.
                    if (signInStatus.IsCorrectRole || IsRegisteringNewUser)
                    {
                        if (isDirectWhiteLabel || isDirectB2C)
                        {
                            if (isDirectB2C)
                            {
                                // A new B2C user is signed in through PerformLoginAsync with the
                                // registered session user, then sent to the survey.
                                if (IsRegisteringNewUser)
                                {
                                    var registeredUser = Session.RegisteredUser;
                                    await PerformLoginAsync(registeredUser);
                                    return await Navigation.GoToSurveyPageAsync();
                                } 
                                // If the login is concurrent, this returns false without
                                // initializing, and the popup stays visible.
                                if (await ConfirmConcurrentLoginForB2cAsync()) { return false; }
                                //once confirmed, proceed to load and save configurations
                                await SignInFlow.InitializeDirectWhiteLabelSignInAsync(AppConfiguration.Type);
                                return await UpdateDeviceIdLoadNewHomePageAsync();
                            }

                            // White-label initialization: success opens the root page with a
                            // cleared stack, and an IsFailed result shows the exception message.
                            if (isDirectWhiteLabel)
                            {
                                var transactionResult = await SignInFlow.InitializeDirectWhiteLabelSignInAsync(AppConfiguration.Type);
                                if (transactionResult.IsSuccessful)
                                {
                                    var parameter = new RootViewModelParameter(false);
                                    return await Navigation.Navigate<RootViewModel, RootViewModelParameter>(parameter, Presentation.ClearNavigationStack);
                                }

                                if (transactionResult.IsFailed)
                                {
                                    Dialog.Alert(transactionResult.Exception.Message);
                                    return false;
                                }
                            }

                            // Reached only when the white-label transaction is neither successful
                            // nor failed, so it is reported as no internet connection.
                            Dialog.Alert(AppResource.NoInternetConnectionMessage, AppResource.NoInternetConnection);
                            return false;
                        }

                        // A correct role outside both direct modes ends here with no navigation.
                        return false;
                    }

                    // A wrong role clears the stored phone. Direct B2C also shows the status
                    // message, then the user returns to the sign-in page.
                    Session.SignInPhone = string.Empty;
                    if (isDirectB2C)
                    {
                        await Dialog.AlertAsync(signInStatus.ErrorMessage);
                    }
                    return await Navigation.GoToSignInPageAsync();
                }

                // A wrong code that is not successful shows the error and signs the session out.
                if (!signInStatus.IsSuccessful)
                {
                    await Dialog.AlertAsync(signInStatus.ErrorMessage);
                    await SignOut.SignOut();
                }

                return false;
            }
            catch (Exception ex)
            {
                // Any exception in the flow is handed to HandleExceptionAsync, and false is
                // returned.
                await HandleExceptionAsync(ex);
                return false;
            }
        }

        /// <returns>True if it navigates to the next page</returns>
        private async Task<bool> UpdateDeviceIdLoadNewHomePageAsync()
        {
            try
            {
                // Storing this device's id on the user lets a later B2C sign-in from another
                // device be detected by ConfirmConcurrentLoginForB2cAsync.
                var user = Session.CurrentUser;
                user.DeviceId = CurrentDeviceId;
                await FetchService.UpdateUserDeviceIdAsync(CurrentSupplier, user);

                // Users who still have to fill in the survey go there; everyone else goes to the
                // new home page with a cleared stack.
                if (MustFillSurveyPage())
                {
                    return await Navigation.GoToSurveyPageAsync();
                }
            
                return await Navigation.GoToNewHomePageAndClearNavigationStackAsync(AppConfiguration.Type);
            }
            catch (Exception e)
            {
                // Failures are reported through the synchronous HandleException, and false is
                // returned to the caller.
                HandleException(e);
                return false;
            }
        }

        /// <returns>True if should navigate to complete registration page</returns>
        private bool MustFillSurveyPage()
        {
            var user = Session.CurrentUser;
            // A missing session user is sent to the survey page.
            if (user == null) { return true; }
            return user.MustFillSurveyPage();
        }

        /// <returns>Returns whether it was success</returns>
        private async Task<bool> PerformLoginAsync(WpUser registeredUser)
        {
            // Signs in with the editable PhoneNumber and an empty code, passing false, and ignores
            // the result. It then sets the registered user as both current user and selected
            // customer, and always returns true.
            await _signInFlowService.SignInAsync(PhoneNumber, string.Empty, false);
            Session.SetCurrentUser(registeredUser);
            Session.SetSelectedCustomer(registeredUser);
            return true;
        }
        
        private bool IsValidPhoneFormat(string phoneNumber, string regionCode)
        {
            // Blank or null input fails before any parsing.
            if (string.IsNullOrWhiteSpace(phoneNumber)) { return false; }
            
            var hasValidPhoneNumber = PhoneValidationService.IsValidPhone(phoneNumber);
            
            //it cannot be converted to int because of exceeded integer length, so use Regex
            var containsNoLetter = @"^\d+$";
            // Only digits are accepted. For example, "+123" or "12a4" fails here even if the
            // library check passed.
            if (!Regex.IsMatch(phoneNumber, containsNoLetter)) { return false; }
            
            if (!hasValidPhoneNumber) { return false; }
            
            // The last check asks whether the number is possible for the selected region code.
            return PhoneValidation.IsPossibleForRegion(phoneNumber, regionCode);
        }

        private void BindEvents()
        {
            OnChanged(() => PhoneNumber, () => OnChangingPhoneNumber(), false);
        }

        private void OnChangingPhoneNumber()
        {
            RaisePropertyChanged(() => CanSendVerificationCode);
        }

        protected override void SendVerificationCode()
        {
            // Re-checks the enable rule, so invoking the command while it is disabled does
            // nothing.
            if (!CanSendVerificationCode) { return; }
            base.SendVerificationCode();
        }
        
        /// <param name="isVisible">Whether the popup should be visible or not</param>
        private void ShowConcurrentPopup(bool isVisible)
        {
            // UpdateUi is called after the setter so that IsShowingPopup and CanSignIn are also
            // refreshed.
            IsConcurrentLoginPopupVisible = isVisible;
            UpdateUi();
        }

        /// <summary>
        /// Hides both popups without signing out.
        /// </summary>
        private bool ClosePopup()
        {
            IsConcurrentLoginPopupVisible = false;
            IsPhoneNotVerified = false;
            return UpdateUi();
        }

        public override bool OnBack()
        {
            // Back navigation always signs out and returns to the sign-in page, then reports true.
            SignOutAndGoToSignInPage();
            return true;
        }

        /// <summary>Checks login if successful, returns true</summary>
        private bool SignInAndGoToOldSupplierPage()
        {
            // Direct B2C returns false without doing any work, which sends SignIn to the
            // new-home-page flow.
            if (IsDirectB2C) { return false; }
            RunInBackground(async () =>
            {
                try
                {
                    // Uses the same routing as the email sign-in, without its IsLoadingNewHomePage
                    // branch.
                    var signInStatus = await SignInFlow.SignInAsync(SentPhoneNumber, VerificationCode);
                    if (signInStatus.IsCorrectVerificationCode)
                    {
                        if (!AppConfiguration.IsDirectWhiteLabel && signInStatus.RelatedUsersCount > 1) 
                        {
                            await Navigation.GoToOldSupplierPageAsync();
                        }
                        else
                        {
                            if (signInStatus.IsCorrectRole)
                            {
                                if (AppConfiguration.IsDirectWhiteLabel && InitializerService.HasSingleWhiteLabelSupplierSubdomain)
                                {
                                    var transactionResult = await SignInFlow.InitializeDirectWhiteLabelSignInAsync(AppConfiguration.Type);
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
                                    await Navigation.Navigate<SuppliersViewModel>(Presentation.ClearNavigationStack);
                                }
                            }
                            else
                            {
                                await Navigation.GoToSignInPageAsync();
                            }
                        }
                    }

                    // This check runs after the routing, so a correct code with an unsuccessful
                    // status both navigates and shows the error.
                    if (!signInStatus.IsSuccessful)
                    {
                        await Dialog.AlertAsync(signInStatus.ErrorMessage);
                    }
                }
                finally
                {
                    // The finally block clears IsSigningIn even when sign-in or navigation throws,
                    // so the sign-in button becomes usable again.
                    IsSigningIn = false;
                    UpdateUi();
                }
            }, false, false);
            // Returns true as soon as the background work is started, before sign-in completes.
            // True means this route took the request, not that sign-in succeeded.
            return true;
        }
    }
}
