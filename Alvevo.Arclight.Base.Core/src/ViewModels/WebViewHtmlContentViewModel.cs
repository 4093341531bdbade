/*
 * Exposes the title and raw HTML from the WebViewParameter for a page to render, reading
 * InitialParameter on every access.
 */
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class WebViewHtmlContentViewModel : BaseViewModel<WebViewParameter>
    {
        public override string Title
        {
            get { return InitialParameter.Title; }
        }

        public string HtmlContent
        {
            get { return InitialParameter.HtmlContent; }
        }
    }
}
