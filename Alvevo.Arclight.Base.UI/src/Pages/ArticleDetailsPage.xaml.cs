/*
 * Article page whose web view handler sends navigation requests to an external browser instead of
 * loading them in place.
 */
using System;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
	public partial class ArticleDetailsPage : BaseContentPage<ArticleDetailsViewModel>
	{
		public ArticleDetailsPage()
		{
			this.InitializeComponent();
		}

		private void webViewArticleContent_Navigating(object sender, Xamarin.Forms.WebNavigatingEventArgs e)
        {
            try
            {
                UiUtils.TryOpenInBrowserAsync(e.Url);
                // Stops the web view from loading the URL itself. If the call above throws, this
                // line is skipped and navigation goes ahead.
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                PrintingService.PrintDebugInfo(ex);
            }
        }
	}
}
