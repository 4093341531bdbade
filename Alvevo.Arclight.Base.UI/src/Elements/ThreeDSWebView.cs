/*
 * Extends WebView with one replaceable string callback: RegisterAction stores it, InvokeAction
 * passes data to it, and Cleanup drops it. It also adds a bindable Uri property and a settable
 * view model reference.
 */
using System;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Elements
{
    public class ThreeDSWebView : WebView
    {
        public Mastercard3dsEnrollmentViewModel ViewModel { get; set; }
        /// <summary>
        /// Holds a single callback, so each RegisterAction call replaces the previous one.
        /// </summary>
        private Action<string> action;
        
        /// <summary>
        /// A bindable string property named Uri, null by default and one-way unless a binding says
        /// otherwise.
        /// </summary>
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(propertyName: "Uri",
                    returnType: typeof(string),
                    declaringType: typeof(ThreeDSWebView),
                    defaultValue: default(string),
                    defaultBindingMode: BindingMode.OneWay);

        public void RegisterAction(Action<string> callback)
        {
            action = callback;
        }

        public void Cleanup()
        {
            action = null;
        }

        public void InvokeAction(string data)
        {
            // Calls that arrive before registration, after Cleanup, or with null data are ignored.
            if (action == null || data == null)
            {
                return;
            }

            action.Invoke(data);
        }
    }
}
