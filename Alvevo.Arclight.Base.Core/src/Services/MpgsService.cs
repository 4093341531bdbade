/*
 * Builds and sends payment gateway requests for card payments. Merchant id, secret, gateway URL
 * and API version come from cloud payment settings on every access, and the URL and version fall
 * back to constants when the setting is empty. GetPaymentJsonPayloadAsync opens a gateway session
 * and wraps it with the order details as JSON. GetTokenIdAsync turns a session id into a card
 * token, which Get3dsEnrollmentCheckHtmlContentAsync sends for a 3-D Secure enrollment check and
 * SaveUserMastercardTokenIfNeededAsync stores on the session user and in the user repository.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Check3ds;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Mastercard;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class MpgsService : IMpgsService
    {
        /// <summary>
        /// The card endpoint serves users without a saved token and gets query parameters appended.
        /// The token endpoint is returned bare.
        /// </summary>
        public const string MpgsProcessCardUri = "https://payments.example/mpgs/card.php";
        public const string MpgsProcessTokenUri = "https://payments.example/mpgs/token.php";
        public const string TestGatewayUrl = "https://test-gateway.mastercard.com";
        public const string DefaultApiVersion = "54";
        private readonly ISettingsService _settings;

        private readonly ISessionService _session;
        private readonly IFetchService _fetch;
        private readonly IUserRepository _userRepository;

        public MpgsService(ISettingsService settings, ISessionService session, IFetchService fetch, IUserRepository userRepository)
        {
            _settings = settings;
            _session = session;
            _fetch = fetch;
            _userRepository = userRepository;
        }

        /// <summary>
        /// Read from settings on each access, so a change in cloud settings shows up without
        /// building a new service.
        /// </summary>
        public bool IsSecurityCodeRequired => _settings.CloudSettings.SettingsPayment.EnableMangoCreditSecurityCodeInput;

        public string MerchantId => _settings.CloudSettings.SettingsPayment.MangoCreditMerchantId;

        public string MerchantSecret => _settings.CloudSettings.SettingsPayment.MangoCreditApiPassword;

        public string GatewayUrl
        {
            get
            {
                return !string.IsNullOrEmpty(_settings.CloudSettings.SettingsPayment.MangoCreditApiUrlBase)
                    ? _settings.CloudSettings.SettingsPayment.MangoCreditApiUrlBase
                    : TestGatewayUrl;
            }
        }

        public string MpgsApiVersion
        {
            get
            {
                return !string.IsNullOrEmpty(_settings.CloudSettings.SettingsPayment.MangoCreditApiVersion)
                    ? _settings.CloudSettings.SettingsPayment.MangoCreditApiVersion
                    : DefaultApiVersion;
            }
        }

        public string CurrentUserMastercardToken => _session.CurrentUser.MastercardToken;

        public string MpgsProcessingUri
        {
            get
            {
                // With no saved token, merchant id "M1" and an empty version setting, the result
                // is the card endpoint followed by ?merchant_id=M1&api_version=54&api_url_base=
                // and then GatewayUrl.
                if (string.IsNullOrEmpty(CurrentUserMastercardToken))
                {
                    return MpgsProcessCardUri
                           + "?merchant_id=" + MerchantId
                           + "&api_version=" + MpgsApiVersion
                           + "&api_url_base=" + GatewayUrl;
                }

                return MpgsProcessTokenUri;
            }

        }

        /// <summary>
        /// The operating system string becomes a path segment with a trailing slash, so "ios" gives
        /// .../mpgs/ios/.
        /// </summary>
        public string GetResponseUrlBasedOnOS(string operatingSystem)
        {
            return $"https://payments.example/mpgs/{operatingSystem}/";
        }

        public async Task<string> Get3dsEnrollmentCheckHtmlContentAsync(string tokenId, string url, string secureId, string amount, string currency)
        {
            // Uses the token as source of funds and asks for the enrollment check. The gateway
            // sends the authentication result to url. Amount and currency go through unchanged as
            // strings.
            var payload = new Check3dsPayload
            {
                SourceOfFunds = new MastercardSourceOfFunds
                {
                    Token = tokenId
                },
                ApiOperation = "CHECK_3DS_ENROLLMENT",
                Check3dSecure = new Check3dSecure
                {
                    AuthenticationRedirect = new Check3dsAuthenticationRedirect
                    {
                        ResponseUrl = url
                    }
                },
                Order = new Check3dsOrder
                {
                    Amount = amount,
                    Currency = currency
                }
            };
            var checkResponse = await _fetch.Get3dsEnrollmentCheckResultAsync(GatewayUrl, MerchantSecret, MerchantId, secureId, MpgsApiVersion, payload);

            // Returns null when the 3-D Secure block, its redirect or its simple part is missing
            // from the response.
            return checkResponse.ThreeDSecure?.AuthenticationRedirect?.Simple?.HtmlBodyContent;

        }

        public async Task<string> GetTokenIdAsync(string sessionId)
        {
            // Asks for a token for the card entered in the given session, with the source of funds
            // typed as CARD.
            var session = new MastercardTokenPayload
            {
                Session = new MastercardSession
                {
                    Id = sessionId
                },
                SourceOfFunds = new MastercardSourceOfFunds
                {
                    Type = "CARD"
                }
            };
            var tokenResponse = await _fetch.GetMpgsTokenAsync(GatewayUrl, MerchantSecret, MerchantId, MpgsApiVersion, session);

            // Null when the fetch service returns no response.
            return tokenResponse?.Token;

        }

        public async Task<string> GetPaymentJsonPayloadAsync(WpOrder order, decimal amount)
        {
            // Each call opens a new gateway session, and its id goes into the payload.
            var sessionResponse = await _fetch.GetMpgsSessionAsync(GatewayUrl, MerchantSecret, MerchantId, MpgsApiVersion);

            var sessionId = sessionResponse.Session.Id;

            // The order id, order reference and transaction reference share one value,
            // "{subdomain}-{order id}". For example, subdomain "shop" and order 42 give "shop-42"
            // for all three. Currency falls back to "MYR" when the order has none.
            return JsonConvert.SerializeObject(new MastercardPayment
            {
                Merchant = MerchantId,
                Order = new MastercardOrder
                {
                    Amount = amount,
                    Currency = !string.IsNullOrEmpty(order.CurrencyCode) ? order.CurrencyCode : "MYR",
                    Description = "Order placed through Alvevo",
                    Id = $"{_session.Supplier.Subdomain}-{order.Id}",
                    Reference = $"{_session.Supplier.Subdomain}-{order.Id}"
                },
                Transaction = new MastercardTransaction
                {
                    Reference = $"{_session.Supplier.Subdomain}-{order.Id}"
                },
                Interaction = new MastercardInteraction
                {
                    Operation = "PURCHASE",
                    DisplayControl = new MastercardDisplayControl
                    {
                        BillingAddress = "HIDE"
                    },
                    Merchant = new MastercardMerchant
                    {
                        Name = _session.Supplier.Name
                    }
                },
                Session = new MastercardSession
                {
                    Id = sessionId
                }
            });
        }

        public async Task SaveUserMastercardTokenIfNeededAsync(string tokenId)
        {
            // Runs only when the user has no saved token and tokenId is non-empty. The session
            // user is updated before the repository call, so the session holds the token even if
            // persisting throws.
            if (!_session.CurrentUser.HasSavedToken && !string.IsNullOrEmpty(tokenId))
            {
                var user = _session.CurrentUser;

                user.MastercardToken = tokenId;

                _session.SetCurrentUser(user);

                await _userRepository.UpdateUserDetailsAsync(_session.Supplier, user, null);
            }

        }
    }

}
