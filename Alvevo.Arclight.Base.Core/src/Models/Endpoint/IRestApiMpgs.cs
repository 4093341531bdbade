/*
 * Refit client for Mastercard gateway calls: create a session, obtain a token, check and process
 * 3-D Secure, and authorize using a token. Every route embeds apiVersion and merchantId, filled by
 * matching parameter names.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Check3ds;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Mastercard;
using Refit;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint {
    [Headers("Authorization: Basic")]
    public interface IRestApiMpgs : IRestApiEndpoint {
        [Post("/api/rest/version/{apiVersion}/merchant/{merchantId}/session")]
        Task<MastercardGetSessionResponse> GetMpgsSessionAsync(string merchantId, string apiVersion);

        [Post("/api/rest/version/{apiVersion}/merchant/{merchantId}/token")]
        Task<MastercardTokenResponse> GetMpgsTokenAsync([Body]MastercardTokenPayload payload, string merchantId, string apiVersion);

        /// <summary>
        /// The enrollment check uses PUT, while ProcessAcsResult posts to the same route.
        /// </summary>
        [Put("/api/rest/version/{apiVersion}/merchant/{merchantId}/3DSecureId/{secureId}")]
        Task<MastercardResponse> Get3dsEnrollmentCheckResultAsync([Body] Check3dsPayload payload, string merchantId, string secureId, string apiVersion);

        [Post("/api/rest/version/{apiVersion}/merchant/{merchantId}/3DSecureId/{secureId}")]
        Task<MastercardResponse> ProcessAcsResult([Body] Check3dsProcessACSResultPayload payload, string merchantId, string secureId, string apiVersion);

        /// <summary>
        /// For orderId O1 and transactionId T1 the path ends /order/O1/transaction/T1; the plain
        /// Task return reads no response content.
        /// </summary>
        [Put("/api/rest/version/{apiVersion}/merchant/{merchantId}/order/{orderId}/transaction/{transactionId}")]
        Task GetAuthorizationUsingTokenId([Body] Check3dsAuthorizePayload payload, string merchantId, string orderId, string transactionId, string apiVersion);
    }
}
