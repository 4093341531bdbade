/*
 * Declares the Mpgs payment contract: read-only merchant, gateway and token settings, and async
 * steps that turn a session id into a token id, run a 3ds enrollment check, build a payment JSON
 * payload for an order and save the user's token.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Azure;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Newtonsoft.Json.Linq;
namespace Alvevo.Arclight.Base.Core.Services
{
	public interface IMpgsService
	{
		string CurrentUserMastercardToken { get; }
		string GatewayUrl { get; }
		bool IsSecurityCodeRequired { get; }
		string MerchantId { get; }
		string MerchantSecret { get; }
		string MpgsProcessingUri { get; }
		/// <summary>
		/// Picks a response URL from an operating system name passed as a string.
		/// </summary>
		string GetResponseUrlBasedOnOS(string operatingSystem);
		/// <summary>
		/// The amount and currency are both passed as strings, not as numbers.
		/// </summary>
		Task<string> Get3dsEnrollmentCheckHtmlContentAsync(string tokenId, string url, string secureId, string amount, string currency);
		Task<string> GetTokenIdAsync(string sessionId);
		Task<string> GetPaymentJsonPayloadAsync(WpOrder order, decimal amount);
		Task SaveUserMastercardTokenIfNeededAsync(string tokenId);
	}
}
