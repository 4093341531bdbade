/*
 * Web view with the same HTML, external-link and callback handling as the transparent variant,
 * plus a UobPaymentViewModel reference that is set from outside the class. Html changes rebuild
 * Source with a viewport tag prepended when absent. The Navigating handler hands http links marked
 * browser=external in their query to IBrowser and cancels them in place. InvokeAction forwards a
 * string to the single registered callback until Cleanup clears it.
 */
using System;
using System.Web;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Elements
{
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(propertyName: "Uri",
              returnType: typeof(string),
              declaringType: typeof(CustomWebView),
              defaultValue: default(string));
        public static readonly BindableProperty HtmlProperty = BindableProperty.Create(propertyName: "Html", returnType: typeof(string),
            declaringType: typeof(CustomWebView),
            defaultValue: default(string),
            propertyChanged: HtmlPropertyChanged);

        private Action<string> _action;

        public CustomWebView()
        {
            Navigating += CustomWebView_Navigating;
        }

        private void CustomWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            try
            {
                // Non-http schemes load in the view untouched; a null Url throws and is swallowed
                // by the catch, so that navigation also proceeds.
                if (!e.Url.StartsWith("http"))
                    return;
                var uri = new Uri(e.Url);
                var query = HttpUtility.ParseQueryString(uri.Query);
                var target = query["browser"];

                if (target != "external")
                    return;

                var browser = MvvmCross.Mvx.IoCProvider.Resolve<Xamarin.Essentials.Interfaces.IBrowser>();
                browser.OpenAsync(e.Url);
                // Cancelling keeps the view on its current page; the OpenAsync task is not
                // awaited, so its failures do not reach this catch.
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

            // Null html ends up as just the meta tag, since interpolating null adds nothing.
            if (!(html?.Contains("viewport") ?? false))
            {
                html = $@"<meta name='viewport' content='width=device-width,initial-scale=1'/>{html}";
            }

            ((CustomWebView)bindable).Source = new HtmlWebViewSource { Html = html };
        }

        public UobPaymentViewModel ViewModel { get; set; }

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
            // Null data is dropped as well, so the callback never receives null.
            if (_action == null || data == null)
                return;

            _action(data);
        }
    }
}
