/*
 * Drives a card payment for the order and amount passed in as the initial parameter, through an
 * MPGS service and a 3-D Secure enrollment step. The view supplies ResponseUrl and then calls
 * either CompletePayment with a session id or CompletePaymentWithToken with a security code. Both
 * methods build an enrollment-check HTML page from the service's current user token and choose a
 * payment flow. They then navigate to Mastercard3dsEnrollmentViewModel and close this view model
 * with that screen's boolean result. Failures are shown in an alert and the loading indicator is
 * hidden.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Humanizer;
using MvvmCross.ViewModels;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class UobPaymentViewModel : BaseViewModel<UobPaymentParameter, bool>
    {
        private readonly IMpgsService _mpgs;

        public override string Title => "UOB Payment";

        public UobPaymentViewModel(IMpgsService mpgs)
        {
            _mpgs = mpgs;
        }

        private string _responseUrl;
        public string ResponseUrl
        {
            get => _responseUrl;
            set
            {
                // Avoid re-raising the same value
                if (string.Equals(_responseUrl, value, StringComparison.Ordinal))
                {
                    return;
                }

                _responseUrl = value;
                RaisePropertyChanged(() => ResponseUrl);
            }
        }

        public string MpgsUri => _mpgs.MpgsProcessingUri;
        public bool IsSecurityCodeRequired => _mpgs.IsSecurityCodeRequired;

        /// <summary>
        /// Order and Amount are read from InitialParameter on every access rather than stored in
        /// fields.
        /// </summary>
        private WpOrder Order => InitialParameter.Order;
        private decimal Amount => InitialParameter.Amount;

        public override Task Initialize()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds the response address by inserting the given operating-system string as a path
        /// segment with a trailing slash; it does not assign ResponseUrl.
        /// </summary>
        public string GetResponseUrlBasedOnOS(string operatingSystem)
        {
            return $"https://shop.example/mpgs/{operatingSystem}/";
        }

        public async Task<string> GetPaymentJsonPayloadAsync()
        {
            return await _mpgs.GetPaymentJsonPayloadAsync(Order, Amount);
        }

        public void PaymentError(string eventArgs)
        {
             // The alert is not awaited, so the method returns at once; the message is the
             // payment-failed resource in sentence case, a newline, then the supplied text.
             Dialog.AlertAsync($"{AppResource.PaymentFailed.ApplyCase(LetterCasing.Sentence)}\n" + $"{eventArgs}");
        }

        public void CompletePayment(string sessionId)
        {
            RunInBackground(async () =>
            {
                try
                {
                    // The loading indicator covers the token lookup, the token save and the
                    // enrollment-check request, and it is hidden before navigating.
                    Dialog.ShowLoading(string.Empty);

                    var tokenId = await _mpgs.GetTokenIdAsync(sessionId);

                    // This call comes before GetMastercard3dsEnrollmentParameterAsync, which reads
                    // CurrentUserMastercardToken from the same service.
                    await _mpgs.SaveUserMastercardTokenIfNeededAsync(tokenId);

                    var parameter = await GetMastercard3dsEnrollmentParameterAsync();

                    // When a security code is required, the card flow carries the session id;
                    // otherwise the token flow is used with the fixed code "000".
                    if (IsSecurityCodeRequired)
                    {
                        parameter.PaymentFlow = "card";
                        parameter.SessionId = sessionId;
                    }
                    else
                    {
                        parameter.PaymentFlow = "token";
                        parameter.SecurityCode = "000";
                    }

                    Dialog.HideLoading();

                    var completed = await Navigation.Navigate<Mastercard3dsEnrollmentViewModel, Mastercard3dsEnrollmentParameter, bool>(parameter);
                    // The boolean returned by the enrollment screen becomes this view model's
                    // result when it closes.
                    await Navigation.Close(this, completed);
                }
                catch (Exception ex)
                {
                    // The full exception text, including the stack trace, is shown, and
                    // HideLoading runs only after the alert completes.
                    await Dialog.AlertAsync(ex.ToString());
                    Dialog.HideLoading();
                }
            });
        }

        private async Task<Mastercard3dsEnrollmentParameter> GetMastercard3dsEnrollmentParameterAsync()
        {
            // Order id followed by a random number from 1 to 9998, because the upper bound of Next
            // is exclusive: order 512 with a draw of 37 gives "51237".
            var secureId = $"{Order.Id}{new Random().Next(1, 9999)}";
            // Invariant culture keeps a dot as the decimal separator, so 12.50m becomes "12.50" on
            // any device culture.
            var amount = Amount.ToString(CultureInfo.InvariantCulture);
            var currency = Order.CurrencyCode;
            // Whatever value ResponseUrl holds at this point is sent as is, including null if the
            // view has not set it.
            var html = await _mpgs.Get3dsEnrollmentCheckHtmlContentAsync(_mpgs.CurrentUserMastercardToken, ResponseUrl, secureId, amount, currency);

            return new Mastercard3dsEnrollmentParameter
            {
                HtmlContent = html,
                Order = Order,
                SecureId = secureId,
            };
        }

        public void CompletePaymentWithToken(string cardSecurityCode)
        {
            RunInBackground(async () =>
            {
                try
                {
                    Dialog.ShowLoading(string.Empty);
                    
                    var parameter = await GetMastercard3dsEnrollmentParameterAsync();
                    // Always the token flow; the caller's code is used only when
                    // IsSecurityCodeRequired is true, otherwise "000" is sent.
                    parameter.PaymentFlow = "token";
                    parameter.SecurityCode = IsSecurityCodeRequired ? cardSecurityCode : "000";

                    Dialog.HideLoading();
                    
                    var completed = await Navigation.Navigate<Mastercard3dsEnrollmentViewModel, Mastercard3dsEnrollmentParameter, bool>(parameter);
                    await Navigation.Close(this, completed);
                }
                catch (Exception ex)
                {
                    // Unlike CompletePayment, only the exception message is shown here, not the
                    // stack trace.
                    await Dialog.AlertAsync(ex.Message);
                    Dialog.HideLoading();
                }
            });
        }
    }
}
