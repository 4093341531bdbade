// Stand-in for FFImageLoading.Svg.Forms.SvgCachedImage (FFImageLoading.Svg.Forms, not served here): a
// CachedImage for SVG sources; drawing the vector image is the platform renderer's part.
using FFImageLoading.Forms;

namespace FFImageLoading.Svg.Forms
{
	public class SvgCachedImage : CachedImage
	{
	}
}
