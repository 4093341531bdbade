/*
 * Exposes the title and URL from the WebViewParameter for a web view page, reading
 * InitialParameter on every access.
 */
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class WebViewViewModel : BaseViewModel<WebViewParameter>
    {
        public override string Title
        {
            get { return InitialParameter.Title; }
        }

        public string Url
        {
            get { return InitialParameter.Url; }
        }
    }
}
