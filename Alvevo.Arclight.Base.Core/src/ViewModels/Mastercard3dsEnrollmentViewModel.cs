/*
 * Completes a Mastercard 3-D Secure check for an order. The view model receives the challenge HTML
 * and payment details through its initial parameter and exposes the HTML for display. It then
 * waits for the PaRes value from the page, which Finish3DSProcess sends as a PROCESS_ACS_RESULT
 * operation, followed by an AUTHORIZE operation built from either the saved card token or the
 * session id. Initialize must run first, because it fills the identifiers, order and merchant
 * credentials that every gateway call reads. The view is then closed with the authorization result
 * as its bool value.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Check3ds;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Mastercard;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class Mastercard3dsEnrollmentViewModel : BaseViewModel<Parameters.Mastercard3dsEnrollmentParameter, bool>
    {
        public override string Title => AppResource.Payment;

        readonly ISessionService _session;
        readonly IFetchService _fetchService;
        readonly ISettingsService _settings;

        /// <summary>
        /// Every gateway call in this class goes to this fixed base address rather than one read
        /// from settings.
        /// </summary>
        readonly string _gatewayBaseUrl = "https://test-gateway.mastercard.com";
        WpOrder? _order;
        string? _3DSSecureId;
        string? _sessionID;
        string? _securityCode;
        string? _paymentFlow;
        string? _merchantId;
        string? _apiPassword;
        string? _apiVersion;
        string? _htmlContent;

        public string? HtmlContent
        {
            get => _htmlContent;
            set
            {
                // Skips the notification when the value is unchanged, so bindings are not
                // refreshed on repeated assignments.
                if (_htmlContent == value)
                    return;
                _htmlContent = value;
                RaisePropertyChanged(() => HtmlContent);
            }
        }

        public Mastercard3dsEnrollmentViewModel(ISessionService session, ISettingsService settings, IFetchService fetchService)
        {
            _session = session;
            _settings = settings;
            _fetchService = fetchService;
        }

        public override Task Initialize()
        {
            HtmlContent = InitialParameter.HtmlContent;
            _order = InitialParameter.Order;
            _sessionID = InitialParameter.SessionId;
            _3DSSecureId = InitialParameter.SecureId;
            _paymentFlow = InitialParameter.PaymentFlow;
            _securityCode = InitialParameter.SecurityCode;

            // These three merchant values stay null if the cloud settings or their payment section
            // are absent. The gateway calls later pass them with null-forgiving operators.
            _merchantId = _settings.CloudSettings?.SettingsPayment?.MangoCreditMerchantId;
            _apiPassword = _settings.CloudSettings?.SettingsPayment?.MangoCreditApiPassword;
            _apiVersion = _settings.CloudSettings?.SettingsPayment?.MangoCreditApiVersion;
            return Task.CompletedTask;
        }

        public void Finish3DSProcess(string paRes)
        {
            // The work runs through RunInBackground, so this method can return before the gateway
            // calls finish. The loading dialog covers the wait.
            RunInBackground(async () =>
            {
                try
                {
                    Dialog.ShowLoading(string.Empty, null);

                    // The returned response is discarded, so only a thrown exception stops the
                    // flow before authorization.
                    await ProcessACSResultAsync(_3DSSecureId!, paRes);

                    bool result = false;
                    // Only the exact string "token" selects the saved-card path, and null or any
                    // other value uses the session path. Both paths send transaction id "1" and
                    // format the total with the invariant culture, so twelve and a half becomes
                    // "12.5", not "12,5", on a comma-decimal device.
                    if (_paymentFlow == "token")
                        result = await AuthorizeUsingTokenIdAsync(_order!.Id.ToString(), "1", _order!.GetTotal().ToString(CultureInfo.InvariantCulture), _order!.CurrencyCode!);
                    else
                        result = await AuthorizeUsingSessionIdAsync(_order!.Id.ToString(), "1", _order!.GetTotal().ToString(CultureInfo.InvariantCulture), _order!.CurrencyCode!);

                    // A false result still closes the view normally. An exception skips the close
                    // and shows its message instead.
                    await Navigation.Close(this, result);
                    Dialog.HideLoading();
                }
                catch (Exception ex)
                {
                    await Dialog.AlertAsync(ex.Message);
                    Dialog.HideLoading();
                }
            });

        }

        /// <summary>
        /// Identifies the card by the payment session id with CARD as the funds type, tied to the
        /// stored 3-D Secure id.
        /// </summary>
        async Task<bool> AuthorizeUsingSessionIdAsync(string orderId, string transactionId, string amount, string currency)
        {
            var payload = new Check3dsAuthorizePayload
            {
                ApiOperation = "AUTHORIZE",
                ThreeDSecureId = _3DSSecureId,
                Session = new MastercardSession { Id = _sessionID },
                SourceOfFunds = new Check3dsAuthSourceOfFunds
                {
                    Type = "CARD"
                },
                Order = new Check3dsOrder
                {
                    Amount = amount,
                    Currency = currency
                }
            };

            return await _fetchService.GetAuthorizationUsingTokenId(_gatewayBaseUrl, _apiPassword!, _merchantId!, orderId, transactionId, _apiVersion!, payload);
        }

        /// <summary>
        /// Uses the current user's stored token plus the earlier captured security code, with no
        /// session id. CurrentUser must be non-null here.
        /// </summary>
        async Task<bool> AuthorizeUsingTokenIdAsync(string orderId, string transactionId, string amount, string currency)
        {
            var payload = new Check3dsAuthorizePayload
            {
                ApiOperation = "AUTHORIZE",
                ThreeDSecureId = _3DSSecureId,
                SourceOfFunds = new Check3dsAuthSourceOfFunds
                {
                    Token = _session.CurrentUser!.MastercardToken, // token exists on saved card
                    Provided = new Check3dsAuthProvided
                    {
                        Card = new Check3dsAuthCard
                        {
                            SecurityCode = _securityCode
                        }
                    }
                },
                Order = new Check3dsOrder
                {
                    Amount = amount,
                    Currency = currency
                }
            };

            return await _fetchService.GetAuthorizationUsingTokenId(_gatewayBaseUrl, _apiPassword!, _merchantId!, orderId, transactionId, _apiVersion!, payload);
        }

        /// <summary>
        /// Addresses the request by the 3-D Secure id and carries the PaRes value from the
        /// challenge page.
        /// </summary>
        async Task<MastercardResponse?> ProcessACSResultAsync(string secureId, string paRes)
        {
            var payload = new Check3dsProcessACSResultPayload
            {
                ThreeDSecure = new Check3dSecure { PaRes = paRes },
                ApiOperation = "PROCESS_ACS_RESULT"
            };
            return await _fetchService.ProcessAcsResult(_gatewayBaseUrl, _apiPassword!, _merchantId!, secureId, _apiVersion!, payload);
        }
    }
}
