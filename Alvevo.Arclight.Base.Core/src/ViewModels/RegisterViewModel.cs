/*
 * Drives the consumer registration form: first and last name, phone number with region, an
 * optional referral code and agreement to the terms. Each input change reruns ValidateFormInput,
 * which sets CanSubmit only when every required field passes. Submitting first checks the phone
 * through FetchService. An existing consumer, or a phone held by an account without the consumer
 * role, opens an already-registered popup. A lookup failure ends the attempt. Otherwise a new
 * WpUser is built, stored in Session.RegisteredUser and registered. After a successful
 * registration the sign-in command opens phone verification instead of the plain sign-in page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Containers;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class RegisterViewModel : BasePhoneValidatorViewModel, ICongratulationPageConsumer, IGuessPage, IFullNamesInput
    {
        private readonly ISupportService _supportService;
        private bool canSubmit;
        private string firstName;
        private string lastName;
        /// <summary>
        /// Nullable so the checkbox can start unset; ValidateFormInput treats null the same as not
        /// agreed.
        /// </summary>
        private bool? agreed;
        private string email;
        private IList<WpCountry> countries;
        private string alreadyRegisteredTitle;
        private string alreadyRegisteredDescription;
        private bool isAlreadyRegisteredPopupVisible;
        private bool isSuccessfullyRegistered;
        /// <summary>
        /// Set when the phone belongs to an account without the consumer role; it hides the sign-in
        /// button and feeds IsShowingPopup.
        /// </summary>
        private bool isPhoneUsedInBoDirect;

        /// <summary>
        /// BindEvents runs here, so the validation hooks are in place before Initialize assigns the
        /// starting field values.
        /// </summary>
        public RegisterViewModel(IFetchService fetchService, ISignInFlowService signInFlow, IPhoneValidationService phoneValidation, ISupportService supportService) : base(signInFlow, phoneValidation, fetchService)
        {
            _supportService = supportService;
            BindEvents();
        }

        private void BindEvents()
        {
            try
            {
                // Every input that affects validity reruns ValidateFormInput when it changes, so
                // CanSubmit follows the latest values.
                this.OnChanged(() => FirstName, ValidateFormInput);
                this.OnChanged(() => LastName, ValidateFormInput);
                this.OnChanged(() => SelectedRegion, ValidateFormInput);
                this.OnChanged(() => PhoneNumber, ValidateFormInput);
                this.OnChanged(() => ReferralCode, ValidateFormInput);
                this.OnChanged(() => Agreed, ValidateFormInput);

                // Any change to a popup flag hides the loading dialog, so the spinner does not
                // stay over a popup.
                this.OnChanged(() => IsAlreadyRegisteredPopupVisible, () => Dialog.HideLoading(), false);
                this.OnChanged(() => IsPopupVisible, () => Dialog.HideLoading(), false);
                this.OnChanged(() => IsShowingPopup, () => Dialog.HideLoading(), false);
            }
            catch (Exception e)
            {
                HandleException(e, false);
            }
        }

        /// <summary>
        /// The same setting decides in ValidateFormInput whether an empty last name blocks
        /// submission.
        /// </summary>
        public bool IsLastNameVisible => Settings.CloudSettings.IsConsumerEmailInputVisibleInApp(AppConfiguration);

        public bool CanSubmit
        {
            get => canSubmit;
            private set
            {
                if (canSubmit == value)
                {
                    return;
                }

                canSubmit = value;

                // SubmitRegisterCommand is notified too, so bindings re-read the command whenever
                // submit eligibility changes.
                RaisePropertyChanged(() => SubmitRegisterCommand);
                RaisePropertyChanged(() => CanSubmit);
            }
        }

        public string FirstName
        {
            get => firstName;
            set
            {
                if (string.Equals(firstName, value, StringComparison.Ordinal))
                {
                    return;
                }

                firstName = value;
                RaisePropertyChanged(() => FirstName);
            }
        }

        public string LastName
        {
            get => lastName;
            set
            {
                if (string.Equals(lastName, value, StringComparison.Ordinal))
                {
                    return;
                }

                lastName = value;
                RaisePropertyChanged(() => LastName);
            }
        }

        public bool? Agreed
        {
            get => agreed;
            set
            {
                // Compares nullable values, so null and false count as different and moving
                // between them still raises a change.
                if (Agreed == value)
                {
                    return;
                }

                agreed = value;
                RaisePropertyChanged(() => Agreed);
            }
        }

        public string Email
        {
            get => email;
            set
            {
                if (string.Equals(email, value, StringComparison.Ordinal))
                {
                    return;
                }

                email = value;
                RaisePropertyChanged(() => Email);
            }
        }

        public override string Title => AppResource.Registration;

        public IList<WpCountry> Countries
        {
            get => countries;
            set
            {
                if (Equals(Countries, value))
                {
                    return;
                }

                countries = value;
                RaisePropertyChanged(() => Countries);
            }
        }

        public string AlreadyRegisteredTitle
        {
            get => alreadyRegisteredTitle;
            private set
            {
                if (string.Equals(alreadyRegisteredTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                alreadyRegisteredTitle = value;
                RaisePropertyChanged(() => AlreadyRegisteredTitle);
            }
        }

        public string AlreadyRegisteredDescription
        {
            get => alreadyRegisteredDescription;
            private set
            {
                if (string.Equals(alreadyRegisteredDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                alreadyRegisteredDescription = value;
                RaisePropertyChanged(() => AlreadyRegisteredDescription);
            }
        }

        public bool IsAlreadyRegisteredPopupVisible
        {
            get => isAlreadyRegisteredPopupVisible;
            private set
            {
                if (isAlreadyRegisteredPopupVisible == value)
                {
                    return;
                }

                isAlreadyRegisteredPopupVisible = value;
                // IsShowingPopup is derived from this flag, so it is notified alongside it.
                RaisePropertyChanged(() => IsShowingPopup);
                RaisePropertyChanged(() => IsAlreadyRegisteredPopupVisible);
            }
        }

        public bool IsSuccessfullyRegistered
        {
            get => isSuccessfullyRegistered;
            private set
            {
                if (isSuccessfullyRegistered == value)
                {
                    return;
                }

                isSuccessfullyRegistered = value;
                RaisePropertyChanged(() => IsSuccessfullyRegistered);
            }
        }

        public bool IsPhoneUsedInBoDirect
        {
            get => isPhoneUsedInBoDirect;
            private set
            {
                if (isPhoneUsedInBoDirect == value)
                {
                    return;
                }

                isPhoneUsedInBoDirect = value;
                // Both IsSignInButtonVisible and IsShowingPopup depend on this flag and are
                // notified with it.
                RaisePropertyChanged(() => IsSignInButtonVisible);
                RaisePropertyChanged(() => IsShowingPopup);
                RaisePropertyChanged(() => IsPhoneUsedInBoDirect);
            }
        }

        public bool IsSignInButtonVisible => !IsPhoneUsedInBoDirect;

        /// <summary>
        /// The Command has no CanExecute check. Eligibility is enforced inside
        /// SubmitRegisterFormInBackground, which ignores the tap while CanSubmit is false.
        /// </summary>
        public ICommand SubmitRegisterCommand => new Command(() => { SubmitRegisterFormInBackground(); });

        public string TermAndConditions => AppResource.TermAndConditions;

        /// <summary>
        /// Returns false without starting work when the form is not valid. Otherwise it queues
        /// registration between showing and hiding the loading dialog and returns true before that
        /// work finishes.
        /// </summary>
        private bool SubmitRegisterFormInBackground()
        {
            try
            {
                if (!CanSubmit)
                {
                    return false;
                }

                RunInBackground(async () =>
                {
                    Dialog.ShowLoading();
                    await RegisterConsumerAsync();
                    Dialog.HideLoading();
                });
            }
            catch (Exception e)
            {
                HandleException(e, false);
            }

            return true;
        }

        public ICommand ClickURLCommand
        {
            // Opens whatever string the view passes as the command parameter, after converting it
            // to a Uri.
            get { return new Command<string>(url => { Device.OpenUri(new Uri(url)); }); }
        }

        /// <summary>
        /// Maps the phone check to one outcome. If the account already exists or the phone is used
        /// in BoDirect, a popup is shown. If validation failed, an error path runs. Otherwise a new
        /// user is registered. The result comes from UpdateUi, which is true, except when
        /// RegisterNewUserAsync fails or an exception is handled, which give false.
        /// </summary>
        private async Task<bool> RegisterConsumerAsync()
        {
            try
            {
                // Cleared first, so a BoDirect result from an earlier attempt does not hide the
                // sign-in button during this one.
                IsPhoneUsedInBoDirect = false;
                var validatePhoneResult = await ValidatePhoneAsync();
                switch (validatePhoneResult)
                {
                    case NorroVoEnum.ValidateAccountExisted:

                        Dialog.HideLoading();
                        AlreadyRegisteredTitle = AppResource.AccountAlreadyRegistered;
                        AlreadyRegisteredDescription = AppResource.SignInMessageDescription;
                        IsAlreadyRegisteredPopupVisible = true;
                        // The setter has already notified this property; it is raised once more
                        // here.
                        await RaisePropertyChanged(() => IsAlreadyRegisteredPopupVisible);
                        return UpdateUi();

                    case NorroVoEnum.PhoneIsUsedInBoDirect:

                        Dialog.HideLoading();
                        AlreadyRegisteredTitle = AppResource.PhoneIsUsedInBoDirectTitle;
                        AlreadyRegisteredDescription = AppResource.PhoneIsUsedInBoDirectDescription;
                        IsAlreadyRegisteredPopupVisible = true;
                        await RaisePropertyChanged(() => IsAlreadyRegisteredPopupVisible);
                        // Set after the popup opens, which turns IsSignInButtonVisible false so
                        // the popup offers no sign-in for this phone.
                        IsPhoneUsedInBoDirect = true;
                        return UpdateUi();

                    case NorroVoEnum.ValidateRegistrationFail:

                        Dialog.HideLoading();
                        DisplayErrorMessages();
                        return UpdateUi();

                    default:

                        // Reached for NorroVoEnum.None, which ValidatePhoneAsync returns when no
                        // conflict is found, and for any result not listed above.
                        var user = CreateConsumerFromInput();
                        Session.RegisteredUser = user;

                        var isSuccessfullyRegisterNewUser = await RegisterNewUserAsync();
                        // On failure this returns without hiding the loading dialog;
                        // SubmitRegisterFormInBackground hides it once this method returns.
                        if (!isSuccessfullyRegisterNewUser)
                        {
                            return false;
                        }

                        Dialog.HideLoading();
                        IsSuccessfullyRegistered = true;

                        await RaisePropertyChanged(() => IsSuccessfullyRegistered);
                        return UpdateUi();
                }
            }
            catch (Exception e)
            {
                await HandleExceptionAsync(e);
            }

            return false;
        }

        private async Task GoToPhoneVerificationPageAfterSuccessfulRegistrationAsync()
        {
            // Sends the normalized number, with both flags set to true, to the phone sign-in page.
            var param = new PhonePageParameter(NormalizedPhoneNumber, true, true);
            await Navigation.GoToSignInWithPhonePageAsync(param);
        }

        /// <summary>
        /// Builds a pending-verification user with the consumer role only. The typed Email is not
        /// used; ToGenerateEmailAndUsername is set instead.
        /// </summary>
        private WpUser CreateConsumerFromInput()
        {
            var roles = new List<WpRole> { ConstantValues.ConsumerRole };

            var sentPhoneNumber = SentPhoneNumber;
            // Prefers SentPhoneNumber and falls back to NormalizedPhoneNumber when it is null or
            // empty.
            sentPhoneNumber = string.IsNullOrEmpty(sentPhoneNumber) ? NormalizedPhoneNumber : sentPhoneNumber;

            var newConsumer = new WpUser
            {
                FirstName = FirstName,
                LastName = LastName,
                ToGenerateEmailAndUsername = true,
                BillingAddress = new WpAddress
                {
                    Phone = sentPhoneNumber,
                    PendingPhone = null,
                },
                IsPendingVerification = true,
                Roles = roles,
                ReferredByCode = ReferralCode,
            };

            return newConsumer;
        }

        private void DisplayErrorMessages()
        {
        }

        /// <summary>
        /// Looks up the normalized number first and the raw PhoneNumber only if that finds nobody,
        /// then checks IsPhoneRegistered. Example: the normalized lookup misses and the raw number
        /// hits a user whose roles contain "consumer", giving ValidateAccountExisted. The same hit
        /// with no consumer role gives PhoneIsUsedInBoDirect. Any exception gives
        /// ValidateRegistrationFail.
        /// </summary>
        private async Task<NorroVoEnum> ValidatePhoneAsync()
        {
            var validatePhoneResult = NorroVoEnum.None;

            try
            {
                var doesUserExist = await FetchService.GetCustomersByPhoneAndRole(CurrentSupplier, NormalizedPhoneNumber);

                var isUserExist = doesUserExist?.IsUserExist ?? false;
                doesUserExist = isUserExist
                    ? doesUserExist
                    : await FetchService.GetCustomersByPhoneAndRole(CurrentSupplier, PhoneNumber);

                isUserExist = doesUserExist?.IsUserExist ?? false;

                // This tests whichever lookup found the user; a match from either the normalized
                // or the raw-number search enters this branch.
                if (isUserExist)
                {
                    // Only the first returned user's roles are inspected, and a null role list
                    // counts as no roles.
                    var roles = (doesUserExist.Users ?? new List<WpUser>())[0].Roles ?? new List<WpRole>();
                    // Role ids are compared ignoring case, and a null id is treated as an empty
                    // string.
                    var hasSubscriberRole = roles.Any(i => (i.Id ?? "").Equals("consumer", StringComparison.OrdinalIgnoreCase));
                    if (hasSubscriberRole)
                    {
                        return NorroVoEnum.ValidateAccountExisted;
                    }

                    validatePhoneResult = NorroVoEnum.PhoneIsUsedInBoDirect;
                    return validatePhoneResult;
                }

                // Reached only when neither lookup found a user; a positive result here is also
                // reported as an existing account.
                var isFoundInWeb = await FetchService.IsPhoneRegistered(CurrentSupplier, NormalizedPhoneNumber);
                if (isFoundInWeb)
                {
                    return NorroVoEnum.ValidateAccountExisted;
                }
            }
            catch (Exception e)
            {
                await HandleExceptionAsync(e, false);
                return NorroVoEnum.ValidateRegistrationFail;
            }

            // Reaching here means no conflict was found; NorroVoEnum.None falls to the switch
            // default and registers the user.
            return validatePhoneResult;
        }

        public ICommand GoToSignInCommand => new Command(GoToSignIn);
        /// <summary>
        /// Both buttons expose no command; each read returns null.
        /// </summary>
        public Command ButtonOneCommand => null;

        public Command ButtonTwoCommand => null;

        public string ButtonOneText => AppResource.Done;

        public string ButtonTwoText => AppResource.GoPremium;
        public NorroVoEnum Source => NorroVoEnum.RegisterPage;
        public Command ClickSupportWhatsappCommand => new Command(async () => { await _supportService.LaunchWhatsappSupportForLoginProblemAsync(this); });
        public string FirstNameText => UiUtils.GetFirstNameText(AppConfiguration);

        /// <summary>
        /// Resets every form field and selects region "MY". Regions is cleared before refilling, so
        /// initializing again does not duplicate codes. The phone validator is set up only after
        /// the region list is filled.
        /// </summary>
        public override Task Initialize()
        {
            Agreed = false;
            FirstName = string.Empty;
            LastName = string.Empty;
            PhoneNumber = string.Empty;
            SelectedRegion = "MY";
            ReferralCode = string.Empty;
            Regions.Clear();
            Regions.AddRange(GetCountryCodes());
            InitializePhoneNumberValidator();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns the codes of WpCountry.SupportedCountries in the order they are listed.
        /// </summary>
        internal static List<string> GetCountryCodes()
        {
            var supportedCountries = WpCountry.SupportedCountries.Select(i => i.Code).ToList();

            return supportedCountries;
        }

        /// <summary>
        /// After a successful registration this opens phone verification for the new number;
        /// otherwise it opens the regular sign-in page.
        /// </summary>
        private void GoToSignIn()
        {
            RunInBackground(async () =>
            {
                if (IsSuccessfullyRegistered)
                {
                    await GoToPhoneVerificationPageAfterSuccessfulRegistrationAsync();
                    return;
                }

                await Navigation.GoToSignInPageAsync();
            });
        }

        /// <summary>
        /// CanSubmit drops to false first and is set to true only after every check passes; each
        /// failing check returns early after a UI refresh. Names are trimmed, so a whitespace-only
        /// name counts as empty. Example: first name " Ann ", empty last name with
        /// IsLastNameVisible false, a valid phone and Agreed true gives CanSubmit true. The same
        /// input with Agreed null gives false.
        /// </summary>
        private void ValidateFormInput()
        {
            CanSubmit = false;

            var agreedTemp = Agreed ?? false;
            var firstName = (FirstName ?? "").Trim();
            var lastName = (LastName ?? "").Trim();
            var phone = NormalizedPhoneNumber;

            var isValidFirstName = !string.IsNullOrEmpty(firstName);
            if (!isValidFirstName)
            {
                UpdateUi();
                return;
            }

            var isValidLastName = !string.IsNullOrEmpty(lastName);
            if (!isValidLastName && IsLastNameVisible)
            {
                UpdateUi();
                return;
            }

            var isValidPhone = PhoneValidationService.IsValidPhone(phone);
            if (!isValidPhone)
            {
                UpdateUi();
                return;
            }

            if (!agreedTemp)
            {
                UpdateUi();
                return;
            }

            CanSubmit = true;
            UpdateUi();
        }

        /// <summary>
        /// Always returns true, so RegisterConsumerAsync can return the call's result directly.
        /// </summary>
        protected override bool UpdateUi()
        {
            RaisePropertyChanged(() => IsSignInButtonVisible);
            RaisePropertyChanged(() => IsPhoneUsedInBoDirect);
            RaisePropertyChanged(() => CanSubmit);
            RaisePropertyChanged(() => IsShowingPopup);
            return true;
        }

        /// <summary>
        /// True while either the already-registered popup or the BoDirect state is set. A change in
        /// its value hides the loading dialog through the hook in BindEvents.
        /// </summary>
        public override bool IsShowingPopup => IsAlreadyRegisteredPopupVisible || IsPhoneUsedInBoDirect;

        public Command GoToWebsiteCommand => new Command(async () => { await GoToWebsiteAsync(); });
        /// <summary>
        /// Shown only when the base view model reports IsDirectB2C.
        /// </summary>
        public bool IsSupportWhatsAppButtonVisible => IsDirectB2C;

        /// <summary>
        /// Opens a fixed privacy-policy page in the browser through UiUtils.
        /// </summary>
        private async Task GoToWebsiteAsync()
        {
            await UiUtils.TryOpenInBrowserAsync("https://loyalty-club.example/privacy-policy");
        }
    }
}
