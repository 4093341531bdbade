/*
 * Holds a title plus a URL and an HTML content string for a web view page.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class WebViewParameter
    {
        public WebViewParameter()
        {
        }

        public string Title { get; set; }

        public string Url { get; set; }

        public string HtmlContent { get; set; }
    }
}
