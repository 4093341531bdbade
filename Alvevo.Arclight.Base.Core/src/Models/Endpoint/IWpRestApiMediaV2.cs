/*
 * Uploads one image as multipart form data, sending the stream as the part named file and
 * separating parts with the fixed boundary string.
 */
using System.Threading.Tasks;
using Refit;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint
{
	[Headers("Authorization: Basic")]
	public interface IWpRestApiMediaV2 : IRestApiEndpoint
	{
		[Post("/media")]
		[Multipart("----MyGreatBoundary")]
		Task<WordPress.WpMedia> UploadImage([AliasAs("file")] StreamPart stream);
	}
}
