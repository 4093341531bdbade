/*
 * A reusable ContentView whose layout comes from its compiled XAML; it exposes a string, a command
 * and a flag as bindable properties for a parent page to bind.
 */
using Alvevo.Arclight.Base.UI.Elements;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HtmlContentWebView : ContentView
    {
        /// <summary>
        /// Declared TwoWay, so a value set from inside the view flows back to the bound source; it
        /// stays null until something is bound or set.
        /// </summary>
        public static readonly BindableProperty HtmlContentProperty = BindableProperty.Create(propertyName: nameof(HtmlContent), returnType: typeof(string), declaringType: typeof(HtmlContentWebView), defaultValue: null, defaultBindingMode: BindingMode.TwoWay);
        public string HtmlContent
        {
            get => (string)GetValue(HtmlContentProperty);
            set => SetValue(HtmlContentProperty, value);
        }

        /// <summary>
        /// No binding mode is given, so it binds OneWay and stays null when never set.
        /// </summary>
        public static readonly BindableProperty DismissCommandProperty = BindableProperty.Create(propertyName: nameof(DismissCommand), returnType: typeof(ICommand), declaringType: typeof(HtmlContentWebView), defaultValue: null);
        public ICommand DismissCommand
        {
            get => (ICommand)GetValue(DismissCommandProperty);
            set => SetValue(DismissCommandProperty, value);
        }

        /// <summary>
        /// Also TwoWay, and it starts as false.
        /// </summary>
        public static readonly BindableProperty IsTitleEnabledProperty = BindableProperty.Create(propertyName: nameof(IsTitleEnabled), returnType: typeof(bool), declaringType: typeof(HtmlContentWebView), defaultValue: false, defaultBindingMode: BindingMode.TwoWay);
        public bool IsTitleEnabled
        {
            get => (bool)GetValue(IsTitleEnabledProperty);
            set => SetValue(IsTitleEnabledProperty, value);
        }


        public HtmlContentWebView()
        {
            // Builds the child elements declared in XAML, so they exist before anything uses them.
            InitializeComponent();
        }
    }
}
