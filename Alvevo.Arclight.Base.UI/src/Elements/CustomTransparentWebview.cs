/*
 * Web view that renders bound HTML and sends marked links to the device browser. Setting Html
 * rebuilds Source as an HtmlWebViewSource, adding a viewport meta tag when the markup has none.
 * Each navigation passes through the Navigating handler: an http URL whose query has
 * browser=external goes to the Xamarin.Essentials IBrowser and is cancelled in the view. One
 * string callback can be registered, fired through InvokeAction and cleared with Cleanup.
 */
using System;
using System.Web;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Elements
{
    public class CustomTransparentWebview : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(propertyName: "Uri",
              returnType: typeof(string),
              declaringType: typeof(CustomTransparentWebview),
              defaultValue: default(string));
        public static readonly BindableProperty HtmlProperty = BindableProperty.Create(propertyName: "Html", returnType: typeof(string),
            declaringType: typeof(CustomTransparentWebview),
            defaultValue: default(string),
            propertyChanged: HtmlPropertyChanged);

        private Action<string> _action;

        public CustomTransparentWebview()
        {
            Navigating += CustomTransparentWebview_Navigating;
        }

        /// <summary>
        /// Any exception here, such as a null or unparsable URL or no IBrowser registered, is
        /// swallowed, and the navigation then goes ahead inside the view.
        /// </summary>
        private void CustomTransparentWebview_Navigating(object sender, WebNavigatingEventArgs e)
        {
            try
            {
                if (!e.Url.StartsWith("http"))
                    return;
                var uri = new Uri(e.Url);
                var query = HttpUtility.ParseQueryString(uri.Query);
                var target = query["browser"];

                // A missing parameter gives null and returns too; the comparison is
                // case-sensitive, so browser=External stays in the view.
                if (target != "external")
                    return;

                var browser = MvvmCross.Mvx.IoCProvider.Resolve<Xamarin.Essentials.Interfaces.IBrowser>();
                browser.OpenAsync(e.Url);
                e.Cancel = true;
            }
            catch
            {
                // Just ignore
            }
        }

        public string Uri
        {
            get => (string)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }

        public string Html
        {
            get => (string)GetValue(HtmlProperty);
            set => SetValue(HtmlProperty, value);
        }

        private static void HtmlPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var html = (string)newValue;

            // Null, or markup without the text "viewport" anywhere, gets the tag; for example
            // "<p>Hi</p>" becomes the meta tag followed by "<p>Hi</p>".
            if (!(html?.Contains("viewport") ?? false))
            {
                html = $@"<meta name='viewport' content='width=device-width,initial-scale=1'/>{html}";
            }

            ((CustomTransparentWebview)bindable).Source = new HtmlWebViewSource { Html = html };
        }

        /// <summary>
        /// Holds only one callback; a later registration replaces the earlier one.
        /// </summary>
        public void RegisterAction(Action<string> callback)
        {
            _action = callback;
        }

        public void Cleanup()
        {
            _action = null;
        }

        public void InvokeAction(string data)
        {
            if (_action == null || data == null)
                return;

            _action(data);
        }
    }
}
