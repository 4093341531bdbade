/*
 * Collects a milk brand from a survey form and allows submission only when the trimmed text is
 * non-empty. On submit it fetches the current user again, writes the trimmed brand onto it, saves
 * it through the user repository and stores the result in the session, then opens the
 * congratulation page. The change handler set up in the constructor drives CanSubmit. Submit
 * checks CanSubmit and clears it, so further taps are ignored while the background work runs.
 * UpdateUserAsync reports failure as false instead of throwing, so navigation happens only after a
 * successful save.
 */
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Command = Xamarin.Forms.Command;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class SurveyViewModel : BaseViewModel, ICongratulationPageConsumer
    {
        private readonly IFetchService _fetchService;
        private readonly IUserRepository _userRepository;

        private bool _canSubmit;
        private string _norrovosMilkBrand = string.Empty;


        public SurveyViewModel(IFetchService fetchService, IUserRepository userRepository)
        {
            _fetchService = fetchService;
            _userRepository = userRepository;

            // Whitespace-only input counts as empty: "  " trims to "", so CanSubmit becomes false.
            this.OnChanged<string>(() => NorrovosMilkBrand, () =>
            {
                var trimmed = (NorrovosMilkBrand ?? "").Trim();
                CanSubmit = !string.IsNullOrEmpty(trimmed);

                UpdateUi();
            });
        }

        /// <summary>
        /// A new Command is built on each read, and the CanSubmit setter raises a change
        /// notification for this property as well.
        /// </summary>
        public System.Windows.Input.ICommand SubmitCommand => new Command(Submit);
        public override string Title => AppResource.Survey;

        public Command ButtonOneCommand => null!;
        public Command ButtonTwoCommand => null!;
        public string ButtonOneText => AppResource.Done;
        public string ButtonTwoText => AppResource.GoPremium;
        public NorroVoEnum Source => NorroVoEnum.RegisterPage;
       
        public bool CanSubmit
        {
            get => _canSubmit;
            set
            {
                // Returning early on an equal value keeps both notifications from firing when
                // nothing changed.
                if (_canSubmit == value)
                    return;

                _canSubmit = value;
                RaisePropertyChanged(() => SubmitCommand);
                RaisePropertyChanged(() => CanSubmit);
            }
        }


        public string NorrovosMilkBrand
        {
            get => _norrovosMilkBrand;
            set
            {
                // Ordinal comparison means a change in case or in surrounding spaces still counts
                // as an edit and reaches the handler set up in the constructor.
                if (string.Equals(_norrovosMilkBrand, value, StringComparison.Ordinal))
                    return;

                _norrovosMilkBrand = value;
                RaisePropertyChanged(() => NorrovosMilkBrand);
            }
        }

        public override Task Initialize()
        {
            return Task.CompletedTask;
        }

        private void Submit()
        {
            try
            {
                if (!CanSubmit)
                    return;

                // Clearing CanSubmit before the background work starts makes a repeated invocation
                // return at the check above.
                CanSubmit = false;
                UpdateUi();

                RunInBackground(async () =>
                {
                    try
                    {
                        if (await UpdateUserAsync())
                            await Navigation.GoToCongratulatePageAsync(this);
                    }
                    catch (Exception e)
                    {
                        HandleException(e, true);
                    }

                    // Whether the save succeeded or failed, submission stays disabled until the
                    // brand text changes again.
                    CanSubmit = false;
                    UpdateUi();
                });
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        private async Task<bool> UpdateUserAsync()
        {
            try
            {
                var supplier = CurrentSupplier;
                // With no signed-in user, id 0 is passed to the fetch service.
                var userId = (Session.CurrentUser?.Id ?? 0);
                var freshUser = await _fetchService.GetUserAsync(supplier, userId);
                if (freshUser == null)
                    return false;


                freshUser.NorrovosMilkBrand = (NorrovosMilkBrand ?? "").Trim();
                freshUser = await _userRepository.UpdateUserDetailsAsync(supplier, freshUser);
               
                // The user returned by the repository becomes both the session's current user and
                // its selected customer.
                Session.SetCurrentUser(freshUser);
                Session.SetSelectedCustomer(freshUser);
            }
            catch (Exception e)
            {
                // Handling the exception here and returning false makes Submit skip navigation.
                await HandleExceptionAsync(e, true);
                return false;
            }

            return true;
        }

        public void UpdateUi()
        {
            RaisePropertyChanged(() => CanSubmit);
        }
    }
}
