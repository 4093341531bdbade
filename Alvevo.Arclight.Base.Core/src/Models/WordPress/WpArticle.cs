/*
 * Builds a read-only article view from a WordPress post. The rendered title and content are
 * converted and stripped of HTML to plain text. Image URLs, the highlight flag and the creation
 * date are copied from the post, and a click command is attached. UpdatedDateText formats the date
 * with the app's coupon date format.
 */
using Alvevo.Arclight.Base.Core.Resources;
using System;
using Xamarin.Forms;
using Humanizer;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
	public class WpArticle
	{
		public WpArticle(WpPost source, Command onClickCommand)
		{
			OnClickCommand = onClickCommand;

			// Missing title or content objects fall back to an empty string, so the HTML helpers
			// never receive null.
			var title = source?.Title?.Rendered ?? string.Empty;
			var content = source?.Content?.Rendered ?? string.Empty;

			Title = title.ConvertHtmlString().RemoveHtmlAndDecode();
			Content = content.ConvertHtmlString().RemoveHtmlAndDecode();
			TileImageUrl = source.TileImageUrl;
			BannerImageUrl = source.BannerImageUrl;
			// A post without a creation date shows DateTime.MinValue rather than failing.
			UpdatedDate = source.CreatedAtValue ?? DateTime.MinValue;
			IsHighlighted = source.IsHighlighted;
		}
		public DateTime UpdatedDate { get; }
		public bool IsHighlighted { get;}

		public string UpdatedDateText => UpdatedDate.ToString(AppResource.CouponDateFormat);
		public string Title { get; }
		public string Content { get; }
		public string TileImageUrl { get;}
		public string BannerImageUrl { get; }
		public Command OnClickCommand { get; }
	}
}
