/*
 * Shows the signed-in customer's referral code and how many people they have referred, and lets
 * them copy the code or share an invite. Initialize starts a background fetch of the user for the
 * session's supplier and selected customer. The fetch fills ReferralCode and ReferredCount, whose
 * setters notify the view. Copying puts the code on the clipboard and shows a toast. Inviting
 * formats a resource text with the code and the supplier's download link and hands it to the
 * sharing service.
 */
using System;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class ReferralViewModel : BaseViewModel
    {
        private readonly IFetchService _fetchService;
        private readonly ISharingService _share;
        private readonly IClipboard _clipboard;
        private string referralCode;
        private int referredCount;

        public ReferralViewModel(IFetchService fetchService, ISharingService share, IClipboard clipboard)
        {
            _fetchService = fetchService;
            _share = share;
            _clipboard = clipboard;
        }

        /// <summary>
        /// Returns at once while the fetch runs in the background, so both properties keep their
        /// defaults until it completes.
        /// </summary>
        public override Task Initialize()
        {
            GetReferralCodeFromApi();

            return Task.CompletedTask;
        }

        private void GetReferralCodeFromApi()
        {
            RunInBackground(async () =>
            {
                try
                {
                    var supplier = Session.Supplier;
                    // With no selected customer, id 0 is sent. A null user gives an empty code and
                    // a count of 0.
                    var user = await _fetchService.GetUserAsync(supplier, Session.SelectedCustomer?.Id ?? 0);
                    ReferralCode = user?.ReferralCode ?? "";
                    ReferredCount = user?.ReferCount ?? 0;

                    // Raises notifications for both properties again, even where the setters
                    // skipped them because the value was unchanged.
                    UpdateUi();
                }
                catch (Exception e)
                {
                    await HandleExceptionAsync(e);
                }
            });
        }

        private void UpdateUi()
        {
            RaisePropertyChanged(() => ReferralCode);
            RaisePropertyChanged(() => ReferredCount);
        }

        private void InviteAFriend()
        {
            RunInBackground(async () =>
            {
                try
                {
                    var appDownloadUrl = CurrentSupplier.GetDownloadAppUrl();
                    // The format resource receives the referral code as argument 0 and the
                    // download URL as argument 1.
                    var message = string.Format(AppResource.InviteFriendTextFormat, ReferralCode, appDownloadUrl);

                    await _share.ShareTextAsync(message, AppResource.InviteAFriend);
                }
                catch (Exception e)
                {
                    HandleException(e);
                }
            });
        }

        /// <summary>
        /// Returns false without touching the clipboard when the code is null or empty, and true
        /// otherwise. Errors go to HandleException.
        /// </summary>
        private async Task<bool> CopyReferralCodeAsync()
        {
            try
            {
                var referralCode = ReferralCode ?? "";
                if (string.IsNullOrEmpty(referralCode))
                {
                    return false;
                }

                await _clipboard.SetTextAsync(referralCode);
                Dialog.Toast(AppResource.CopiedToClipboard);
            }
            catch (Exception e)
            {
                HandleException(e);
            }

            return true;
        }

        public override string Title => AppResource.ReferralProgram;

        public string ReferralCode
        {
            get => referralCode;
            private set
            {
                if (string.Equals(referralCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                referralCode = value;
                RaisePropertyChanged(() => ReferralCode);
            }
        }

        public int ReferredCount
        {
            get => referredCount;
            private set
            {
                if (referredCount == value)
                {
                    return;
                }

                referredCount = value;
                RaisePropertyChanged(() => ReferredCount);
            }
        }

        /// <summary>
        /// Each read of this property builds a new Command, and the bool from the copy is
        /// discarded.
        /// </summary>
        public Command CopyReferralCommand => new Command(async () => { await CopyReferralCodeAsync(); });

        public Command InviteAFriendCommand => new Command(() => { InviteAFriend(); });

        /// <summary>
        /// Joins the how-it-works text and the first terms text into one string, with HTML break,
        /// bold and underline tags between newline characters.
        /// </summary>
        public string HowItWorks => $"\n" +
                                    $"{AppResource.HowItWorks}\n" +
                                    $"{"<br/>"}\n" +
                                    $"{"<br/>"}\n" +
                                    $"<b><u>{AppResource.TermsConditions}</u></b>\n" +
                                    $"{"<br/>"}\n" +
                                    $"{AppResource.NorroVoTermCondition1}\n";
    }
}
