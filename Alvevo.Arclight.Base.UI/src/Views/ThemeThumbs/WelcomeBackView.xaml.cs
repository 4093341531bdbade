/*
 * Shows a welcome-back greeting and one of three images chosen by the bound AppType. Setting
 * AppTypeValue goes through its bindable property, whose change callback calls
 * ConfigureBasedOnAppType. That method hides all three images, shows the one matching the app
 * type, and sets the WelcomeText label to a greeting built from that app's name. Other values get
 * a generic greeting and no image. HiUsernameText is a stored bindable string with no callback.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.ThemeThumbs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomeBackView : ContentView
    {
        /// <summary>
        /// Its callback runs only when the value actually changes, so leaving or setting
        /// AppType.Unknown keeps the default and never runs it, and WelcomeText stays blank.
        /// </summary>
        public static readonly BindableProperty AppTypeValueProperty =
            BindableProperty.Create(nameof(AppTypeValue), typeof(AppType), typeof(WelcomeBackView), AppType.Unknown, BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) => { ConfigureBasedOnAppType(bindable, (AppType)newValue); });
        /// <summary>
        /// Has no change callback, so setting it triggers nothing in this class; defaults to empty.
        /// </summary>
        public static readonly BindableProperty HiUsernameTextProperty =
            BindableProperty.Create(propertyName: nameof(HiUsernameText), returnType: typeof(string), declaringType: typeof(WelcomeBackView),
                defaultValue: string.Empty, defaultBindingMode: BindingMode.OneWay);

        public WelcomeBackView()
        {
            InitializeComponent();
            // Hides the images up front, because the AppType callback does not run until a
            // non-default value is set.
            RepWelcomeBackImage.IsVisible = false;
            DirectWelcomeBackImage.IsVisible = false;
            InventoryWelcomeBackImage.IsVisible = false;
        }

        public static void ConfigureBasedOnAppType(BindableObject bindable, AppType appTypeValue)
        {
            // Public and static, so a direct call with any other BindableObject throws
            // InvalidCastException here.
            var thisView = (WelcomeBackView)bindable;
            // Resets all images first so that switching, for example from Rep to Direct, leaves
            // only the Direct image visible.
            thisView.RepWelcomeBackImage.IsVisible = false;
            thisView.DirectWelcomeBackImage.IsVisible = false;
            thisView.InventoryWelcomeBackImage.IsVisible = false;
            var welcomeText = string.Empty;
            switch (appTypeValue)
            {
                case AppType.Rep:
                    {
                        // Fills the shared format resource with the Rep application name; the
                        // Direct and Inventory branches do the same with their own names.
                        welcomeText = string.Format(AppResource.WelcomeBackToTextFormat, AppResource.BoRepApplicationName);
                        thisView.RepWelcomeBackImage.IsVisible = true;
                        break;
                    }
                case AppType.Direct:
                    {
                        welcomeText = string.Format(AppResource.WelcomeBackToTextFormat, AppResource.BoDirectApplicationName);
                        thisView.DirectWelcomeBackImage.IsVisible = true;
                        break;
                    }
                case AppType.Inventory:
                    {
                        welcomeText = string.Format(AppResource.WelcomeBackToTextFormat, AppResource.BoInventoryApplicationName);
                        thisView.InventoryWelcomeBackImage.IsVisible = true;
                        break;
                    }
                // Covers Unknown set after another value (which does fire the callback) and any
                // other value: generic text, no image.
                default:
                    {
                        welcomeText = AppResource.WelcomeBackText;
                        break;
                    }
            }
            // Assigned once after the switch, so every branch sets the label.
            thisView.WelcomeText.Text = welcomeText;

        }
        public AppType AppTypeValue
        {
            set { SetValue(AppTypeValueProperty, value); }
            get { return (AppType)GetValue(AppTypeValueProperty); }
        }
        public string HiUsernameText
        {
            set { SetValue(HiUsernameTextProperty, value); }
            get { return (string)GetValue(HiUsernameTextProperty); }
        }
    }
}
