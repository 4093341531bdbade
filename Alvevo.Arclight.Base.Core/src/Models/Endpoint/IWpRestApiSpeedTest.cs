/*
 * Downloads a static file without an Authorization header. The reply is wrapped in ApiResponse, so
 * an error status is returned rather than thrown.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Refit;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint
{
	public interface IWpRestApiSpeedTest : IRestApiEndpoint
	{
		// Performance Test
		[Get("/wp-content/speedtest.txt")]
		Task<ApiResponse<HttpResponseMessage>>  GetResponseFromStaticFileForSpeedTest();
	}
}
