/*
 * Drives a phone-number screen that optionally checks a direct B2C consumer account, requests a
 * one-time code for the normalized number, and then blocks resending until a countdown ends.
 * SendOtpInBackground runs VerifyPhoneForB2cAsync first, saves the normalized number to
 * SentPhoneNumber and Session.SignInPhone, and asks SignInFlow to generate the code. On success it
 * starts the timer, whose visibility drives CanResendOtp. RegisterNewUserAsync posts
 * Session.RegisteredUser through FetchService and, on success, replaces it and Session.SignInPhone
 * with the server's copy. Background steps call UpdateUi to push a batch of change notifications
 * to the view.
 */
using Alvevo.Arclight.Base.Core.Services;
using MvvmCross;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public abstract class BasePhoneValidatorViewModel : BaseViewModel<PhonePageParameter>
    {
        /// <summary>
        /// Holds the normalized number the last code was requested for, kept apart from the raw
        /// text in _phoneNumber.
        /// </summary>
        private string _sentPhoneNumber;
        private string _phoneNumber;
        private string _selectedRegion;
        private bool _isVerificationCodeSent;
        private string _verificationButtonString;
        private bool _isShowingPopup;
        private bool _isPhoneNotVerified;
        private int _resendOtpTime;
        private bool _isResendOtpTimerVisible;
        private string _referralCode;

        /// <summary>
        /// Getter-only, so the list instance stays fixed while its contents can still change.
        /// </summary>
        public List<string> Regions { get; } = new List<string>();

        protected BasePhoneValidatorViewModel(
            ISignInFlowService signInFlow,
            IPhoneValidationService phoneValidation,
            IFetchService fetchService)
        {
            this.SignInFlow = signInFlow;
            this.PhoneValidation = phoneValidation;
            this.FetchService = fetchService;
        }

        protected IFetchService FetchService { get; }
        protected ISignInFlowService SignInFlow { get; }
        protected IPhoneValidationService PhoneValidation { get; }

        /// <summary>
        /// Each setter in this class returns early on an unchanged value, so bindings are notified
        /// only on real changes.
        /// </summary>
        protected string SentPhoneNumber
        {
            get => _sentPhoneNumber;
            set
            {
                if (string.Equals(_sentPhoneNumber, value)) return;
                _sentPhoneNumber = value;
                RaisePropertyChanged(nameof(SentPhoneNumber));
            }
        }

        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                if (string.Equals(_phoneNumber, value)) return;
                _phoneNumber = value;
                // NormalizedPhoneNumber is derived from this value, so its change is raised too.
                RaisePropertyChanged(nameof(NormalizedPhoneNumber));
                RaisePropertyChanged(nameof(PhoneNumber));
            }
        }

        /// <summary>
        /// Recomputed on every read from PhoneNumber and SelectedRegion with no caching, which is
        /// why both setters raise this name.
        /// </summary>
        protected string NormalizedPhoneNumber =>
            PhoneValidation.Normalize(PhoneNumber, SelectedRegion);

        public virtual string SelectedRegion
        {
            get => _selectedRegion;
            set
            {
                if (string.Equals(_selectedRegion, value)) return;
                _selectedRegion = value;
                RaisePropertyChanged(nameof(NormalizedPhoneNumber));
                RaisePropertyChanged(nameof(SelectedRegion));
            }
        }

        public bool IsVerificationCodeSent
        {
            get => _isVerificationCodeSent;
            // Only SendOtpInBackground sets this, and only to true; nothing in this class resets
            // it.
            private set
            {
                if (_isVerificationCodeSent == value) return;
                _isVerificationCodeSent = value;
                RaisePropertyChanged(nameof(IsVerificationCodeSent));
            }
        }

        public string VerificationButtonString
        {
            get => _verificationButtonString;
            set
            {
                if (string.Equals(_verificationButtonString, value)) return;
                _verificationButtonString = value;
                RaisePropertyChanged(nameof(VerificationButtonString));
            }
        }

        /// <summary>
        /// Overridable hook; the default goes straight to the background send with its B2C check.
        /// </summary>
        protected virtual void SendVerificationCode() => this.SendOtpInBackground();

        /// <summary>
        /// Every exit path hides the loading dialog: a failed B2C check, the end of the request
        /// whether it succeeded or not, and an exception.
        /// </summary>
        protected void SendOtpInBackground()
        {
            this.RunInBackground(async () =>
            {
                try
                {
                    // For apps that are not direct B2C this check returns true at once, so only
                    // direct B2C numbers can stop here.
                    if (!await VerifyPhoneForB2cAsync())
                    {
                        Dialog.HideLoading();
                        return;
                    }

                    // The normalized value is read once, so SentPhoneNumber and the session get
                    // the same string.
                    var normalized = NormalizedPhoneNumber;
                    SentPhoneNumber = normalized;
                    // keeping it ready for sign in purpose
                    Session.SignInPhone = normalized;

                    // A false result is reported as a connection failure, and no timer is started.
                    if (await SignInFlow.GenerateVerificationCodeAsync(SentPhoneNumber))
                    {
                        IsVerificationCodeSent = true;
                        IsResendOtpTimerVisible = true;
                        VerificationButtonString = Resources.AppResource.ResendVerificationCode;
                        this.StartOtpTimerInBackground();
                    }
                    else
                    {
                        this.ShowInternetConnectionFailedMessage();
                    }
                    Dialog.HideLoading();
                    this.UpdateUi();
                }
                catch (System.Exception e)
                {
                    Dialog.HideLoading();
                    await this.HandleExceptionAsync(e, false);
                }
            });
        }

        /// <summary>
        /// Counts down from 61 on a background thread, one step per blocking one-second wait, so
        /// the text goes 60, 59 … 0 over about 61 seconds. At 0 it hides the timer, which makes
        /// CanResendOtp true again.
        /// </summary>
        private void StartOtpTimerInBackground()
        {
            ResendOtpTime = 61;
            IsResendOtpTimerVisible = true;
            this.UpdateUi();
            this.RunInBackground(() =>
            {
                while (ResendOtpTime > 0)
                {
                    ResendOtpTime--;
                    Task.Delay(1000).Wait();
                }
                IsResendOtpTimerVisible = false;
                this.UpdateUi();
            });
        }

        protected void InitializePhoneNumberValidator()
        {
            PhoneValidationService.InitializeDefaultRegionCode(PhoneValidation);
        }

        /// <summary>
        /// Stamps the user with the session user's email as ActionOwner and a "General" price tag,
        /// then posts it. A Refit ApiException gives an error container built from the response
        /// body. Any other exception is handled and leaves the result null.
        /// </summary>
        private async Task<Models.WordPress.Containers.WpUserContainer> CreateCustomerViaApiAsync(WpUser newUser)
        {
            var result = default(Models.WordPress.Containers.WpUserContainer);
            try
            {
                newUser.ActionOwner = Session?.CurrentUser?.Email;
                newUser.PriceTag = "General";
                var container = new Models.WordPress.Containers.WpUserContainer
                {
                    User = newUser,
                };
                result = await this.FetchService.PostNewUserAsync(this.CurrentSupplier, container);
            }
            catch (Refit.ApiException apiException)
            {
                PrintingService.PrintDebugInfo(apiException);
                var content = apiException.Content;
                PrintingService.PrintDebugInfo(content);
                result = CreateErrorContainer(content);
            }
            catch (System.Exception e)
            {
                await this.HandleExceptionAsync(e, true);
            }
            return result;
        }

        /// <summary>
        /// Parses the error body into a CustomerErrorContainer and wraps its Errors. A body that
        /// deserializes to null gives null errors, and a parse failure gives an empty container
        /// instead of throwing.
        /// </summary>
        private static Models.WordPress.Containers.WpUserContainer CreateErrorContainer(string content)
        {
            try
            {
                var container = Newtonsoft.Json.JsonConvert.DeserializeObject<CustomerErrorContainer>(content);
                return new Models.WordPress.Containers.WpUserContainer(container?.Errors);
            }
            catch (System.Exception e)
            {
                PrintingService.PrintDebugInfo(e);
            }
            return new Models.WordPress.Containers.WpUserContainer();
        }

        /// <summary>
        /// Returns true only when the server sends back a user. A null container, an invalid
        /// referral code error, or a missing user each shows an alert and returns false.
        /// </summary>
        protected async Task<bool> RegisterNewUserAsync()
        {
            try
            {
                var newUser = this.Session.RegisteredUser;
                var container = await CreateCustomerViaApiAsync(newUser);
                if (container == null)
                {
                    await Dialog.AlertAsync(Resources.AppResource.ErrorRegisteringUser, 
                        Resources.AppResource.Error);
                    return false;
                }
                var error = container.Errors;
                // Null errors count as "not an invalid referral code".
                if (error?.IsInvalidReferralCode() ?? false)
                {
                    // The message uses the ReferralCode entered here, not text from the server
                    // response.
                    var message = string.Format(Resources.AppResource.InvalidReferralCodeFormat, 
                        ReferralCode);
                    await Dialog.AlertAsync(message);
                    return false;
                }
                var user = container.User;
                if (user == null)
                {
                    await this.Dialog.AlertAsync(Resources.AppResource.ErrorRegisteringUser,
                        Resources.AppResource.Error);
                    return false;
                }
                // On success the server's copy replaces the local one, so later sign-in uses the
                // phone the server stored.
                Session.SignInPhone = user.Phone;
                Session.RegisteredUser = user;
                return true;
            }
            catch (System.Exception e)
            {
                await this.HandleExceptionAsync(e, true);
                await Dialog.AlertAsync(Resources.AppResource.ErrorRegisteringUser,
                                   Resources.AppResource.Error);
                return false;
            }
        }

        /// <summary>
        /// True means the send may go on. Non-B2C apps pass straight through. B2C numbers must
        /// match an existing consumer account that is not pending verification.
        /// </summary>
        protected async Task<bool> VerifyPhoneForB2cAsync()
        {
            if (!this.IsDirectB2C)
            {
                this.Dialog.HideLoading();
                return true;
            }
            var errorMessage = Resources.AppResource.InvalidDirectWhiteLabelUserMessage;
            var normalized = NormalizedPhoneNumber;
            var phoneNumber = PhoneNumber;
            var resultContainer = await FetchService.GetCustomersByPhoneAndRole(CurrentSupplier, normalized, "consumer");
            // When the normalized lookup finds no existing user, it retries with the number as
            // typed, so a record stored under the raw text can still match.
            if (resultContainer?.IsUserExist != true)
            {
                resultContainer = await FetchService.GetCustomersByPhoneAndRole(CurrentSupplier, phoneNumber, "consumer");
            }
            if (resultContainer == null)
            {
                Dialog.HideLoading();
                Dialog.Alert(errorMessage);
                return false;
            }
            // A container with null Users is treated like an empty result.
            var users = resultContainer.Users ?? new List<WpUser>();
            //We only get the first result since we query by phone which is a unique account identifier.
            // NO other accounts have the same phone number.
            if (users.Count <= 0)
            {
                Dialog.HideLoading();
                Dialog.Alert(errorMessage);
                return false;
            }
            var user = users[0];
            var isNotVerified = user.IsPendingVerification;
            if (isNotVerified)
            {
                // A pending account gets a new verification SMS, and the method returns false, so
                // no one-time code is requested.
                _ = await this.ResendPhoneVerificationSmsAsync(user);
            }
            Dialog.HideLoading();
            return !isNotVerified;
        }

        /// <summary>
        /// Flags IsPhoneNotVerified for the view and returns UpdateUi's result, which is true
        /// unless an override says otherwise.
        /// </summary>
        private async Task<bool> ResendPhoneVerificationSmsAsync(WpUser updated)
        {
            await this.FetchService.SendVerificationSms(this.CurrentSupplier, updated);
            IsPhoneNotVerified = true;
            return UpdateUi();
        }

		/// <summary>
		/// These fall back to empty or false when no initial parameter was passed.
		/// </summary>
		protected string DefaultPhoneNumber => InitialParameter?.Phone ?? string.Empty;
		protected bool IsSendingVerficationCodeOnLoad => InitialParameter?.IsSendingVerficationCodeOnLoad ?? false;
		protected bool IsRegisteringNewUser => InitialParameter?.IsRegisteringNewUser ?? false;

		public virtual bool IsShowingPopup
		{
            get => _isShowingPopup;
            protected set
			{
                if (_isShowingPopup == value) return;
                _isShowingPopup = value;
                RaisePropertyChanged(nameof(IsShowingPopup));
			}
		}

        public bool IsPhoneNotVerified
		{
            get => _isPhoneNotVerified;
            protected set
			{
                if (_isPhoneNotVerified == value) return;
                _isPhoneNotVerified = value;
                RaisePropertyChanged(nameof(IsPhoneNotVerified));
			}
		}

        /// <summary>
        /// The setter also raises ResendOtpTimeText, since the countdown text is formatted from
        /// this value.
        /// </summary>
        private int ResendOtpTime
        {
            get => _resendOtpTime;
            set
            {
                if (_resendOtpTime == value) return;
                _resendOtpTime = value;
                RaisePropertyChanged(nameof(ResendOtpTimeText));
                RaisePropertyChanged(nameof(ResendOtpTime));
            }
        }

        public string ResendOtpTimeText =>
            string.Format(Resources.AppResource.IntervalSecondsFormat, ResendOtpTime);

        public bool IsResendOtpTimerVisible
        {
            get => _isResendOtpTimerVisible;
            protected set
            {
                if (_isResendOtpTimerVisible == value) return;
                _isResendOtpTimerVisible = value;
                // CanResendOtp is the negation of this flag, so its change is raised along with
                // it.
                RaisePropertyChanged(nameof(CanResendOtp));
                RaisePropertyChanged(nameof(IsResendOtpTimerVisible));
            }
        }

        public bool CanResendOtp => !IsResendOtpTimerVisible;

        public string ReferralCode
        {
            get => _referralCode;
            set
            {
                if (string.Equals(_referralCode, value)) return;
                _referralCode = value;
                RaisePropertyChanged(nameof(ReferralCode));
            }
        }

        /// <summary>
        /// Raises notifications for these properties whether or not they changed, refreshing the
        /// view after background work. It always returns true here.
        /// </summary>
        protected virtual bool UpdateUi()
        {
            this.RaisePropertyChanged(() => PhoneNumber);
            this.RaisePropertyChanged(() => IsPhoneNotVerified);
            this.RaisePropertyChanged(() => IsVerificationCodeSent);
            this.RaisePropertyChanged(() => CanResendOtp);
            this.RaisePropertyChanged(() => IsResendOtpTimerVisible);
            return true;
        }

        protected void ResendVerification()
        {
            // Ignored while the countdown is still visible.
            if (!CanResendOtp) return;
            this.SendOtpInBackground();
        }
    }
}
