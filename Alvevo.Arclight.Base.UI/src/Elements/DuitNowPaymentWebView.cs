/*
 * Payment web view that can load either a URL or an HTML string, with a DuitNowPaymentViewModel
 * reference set from outside the class. Setting Uri turns the string into a URL source; setting
 * Html wraps it in an HtmlWebViewSource with a viewport tag added when missing, and whichever was
 * set last decides Source. Navigations to http links with browser=external in the query open in
 * IBrowser and are cancelled here. A single string callback is stored by RegisterAction, fired by
 * InvokeAction and dropped by Cleanup.
 */
using System;
using System.Web;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Elements
{
    public class DuitNowPaymentWebView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(propertyName: "Uri",
  returnType: typeof(string),
  declaringType: typeof(DuitNowPaymentWebView),
  defaultValue: default(string), propertyChanged: UriPropertyChanged);
        public static readonly BindableProperty HtmlProperty = BindableProperty.Create(propertyName: "Html", returnType: typeof(string),
            declaringType: typeof(DuitNowPaymentWebView),
            defaultValue: default(string),
            propertyChanged: HtmlPropertyChanged);

        private Action<string> _action;

        public DuitNowPaymentWebView()
        {
            Navigating += DuitNowWebView_Navigating;
        }

        /// <summary>
        /// Errors from parsing the URL or resolving IBrowser are swallowed, leaving the navigation
        /// to continue in the view.
        /// </summary>
        private void DuitNowWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            try
            {
                if (!e.Url.StartsWith("http"))
                    return;
                var uri = new Uri(e.Url);
                var query = HttpUtility.ParseQueryString(uri.Query);
                var target = query["browser"];

                if (target != "external")
                    return;

                // IBrowser is looked up through the MvvmCross IoC container on each external link
                // rather than held in a field.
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
        /// <summary>
        /// The string converts implicitly to a URL web view source, replacing any HTML set earlier.
        /// </summary>
        private static void UriPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var uri = (string)newValue;

            ((DuitNowPaymentWebView)bindable).Source = uri;
        }

        public string Html
        {
            get => (string)GetValue(HtmlProperty);
            set => SetValue(HtmlProperty, value);
        }

        private static void HtmlPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var html = (string)newValue;

            // A tag already present is detected by the substring alone; e.g. "<meta
            // name='viewport' ...>" passes through unchanged.
            if (!(html?.Contains("viewport") ?? false))
            {
                html = $@"<meta name='viewport' content='width=device-width,initial-scale=1'/>{html}";
            }

            ((DuitNowPaymentWebView)bindable).Source = new HtmlWebViewSource { Html = html };
        }

        public DuitNowPaymentViewModel ViewModel { get; set; }

        public void RegisterAction(Action<string> callback)
        {
            _action = callback;
        }

        public void Cleanup()
        {
            _action = null;
        }

        /// <summary>
        /// Both a registered callback and non-null data are needed; otherwise the call does
        /// nothing.
        /// </summary>
        public void InvokeAction(string data)
        {
            if (_action == null || data == null)
                return;

            _action(data);
        }
    }
}
