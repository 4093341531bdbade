/*
 * Code-behind for the stock count cart page. It sizes the stock list rows once a
 * StockCountCartViewModel is bound. When the page appears it publishes a status bar colour
 * message, and when it disappears it toggles a configuration flag. It also builds in code a
 * template of rounded option buttons: each button runs a command from the enclosing cart item and
 * changes colour according to whether its option is selected. A converter turns selection-changed
 * event args into the selected item.
 */
using System;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Dialogs;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Alvevo.Arclight.Base.UI.Configurations;
using Syncfusion.ListView.XForms.Control;
using ZXing.Net.Mobile.Forms;
using ZXing;
using Alvevo.Arclight.Base.UI.Behaviors;
using Syncfusion.XForms.TabView;
using Syncfusion.XForms.Buttons;
using Alvevo.Arclight.Base.UI.CustomControls;
using Alvevo.Arclight.Base.UI.Popups;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Plugin.Messenger;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class StockCountCartPage : BaseContentPage<StockCountCartViewModel>
    {
        public StockCountCartPage()
        {
            InitializeComponent();

            // Row size depends on the bound view model's type, so it is applied when the binding
            // context changes, not directly in the constructor.
            this.BindingContextChanged += StockCountCartPage_BindingContextChanged;
        }

        private void StockCountCartPage_BindingContextChanged(object sender, EventArgs e)
        {
            if (this.BindingContext != null &&
                this.BindingContext is StockCountCartViewModel vm)
            {
                // UWP rows get 220 units and every other platform gets 217.
                lsvStock.ItemSize = Device.RuntimePlatform == Device.UWP ? 220 : 217;
            }
        }

        protected override void OnDisappearing()
        {
            MvvmCross.Mvx.IoCProvider.Resolve<IAppConfigurations>().OnPlatformStatusBarColorStart = true;
            
            // The flag is set to true and back to false before base.OnDisappearing runs, so it
            // ends up false.
            MvvmCross.Mvx.IoCProvider.Resolve<IAppConfigurations>().OnPlatformStatusBarColorStart = false;

            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The message carries this page and the app-level MainTileColor resource; the cast
            // throws if that resource is missing or is not a Color.
            MvvmCross.Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new Core.Messages.ChangeStatusBarColorMessage(this) { StatusColor = (Color)Application.Current.Resources["MainTileColor"] });
        }

        private object GetStaticResource(string key)
        {
            // A page-level resource with the same key takes precedence over the application
            // resource.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            // The application dictionary's indexer throws if the key is absent there too.
            return Application.Current.Resources[key];
        }

        // Unit-of-measure option button shown for each attribute option of a cart item
        private DataTemplate CreateAttributeOptionTemplate()
        {
            // The factory runs once for each item the list materialises, so every attribute option
            // gets its own button instance.
            return new DataTemplate(() =>
            {
                var btnUOM = new SfButton
                {
                    Padding = new Thickness(0),
                    AutomationId = "btnUOM",
                    BackgroundColor = (Color)GetStaticResource("BackgroundSuccessColor"),
                    BorderColor = (Color)GetStaticResource("DarkSuccessColor"),
                    BorderWidth = 1,
                    CornerRadius = new Thickness(30),
                    FontFamily = (string)GetStaticResource("Montserrat-SemiBold"),
                    FontSize = 12,
                    HasShadow = false,
                    HeightRequest = 35,
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = (Color)GetStaticResource("DarkSuccessColor"),
                    WidthRequest = 60
                };

                btnUOM.SetBinding(SfButton.CommandProperty,
                    new Binding("SelectAttributeOptionCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(StockCountCartItemViewModel))));
                btnUOM.SetBinding(SfButton.CommandParameterProperty, new Binding("."));
                btnUOM.SetBinding(SfButton.TextProperty, new Binding("AttributeName"));

                // While IsSelected is false, the setters replace the success colours with grey
                // ones; when it turns true they are removed and the initial success styling shows
                // again.
                var notSelectedTrigger = new DataTrigger(typeof(SfButton))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "False"
                };
                notSelectedTrigger.Setters.Add(new Setter { Property = SfButton.BackgroundColorProperty, Value = GetStaticResource("Gray-100") });
                notSelectedTrigger.Setters.Add(new Setter { Property = SfButton.BorderColorProperty, Value = GetStaticResource("Gray-100") });
                notSelectedTrigger.Setters.Add(new Setter { Property = SfButton.TextColorProperty, Value = GetStaticResource("DarkGray") });
                btnUOM.Triggers.Add(notSelectedTrigger);

                return btnUOM;
            });
        }
    }

    #region Converters

    public class AttributeOptieSelectedConverter : IValueConverter
    {
        //Get the native Selectionchanged event witch is not commanded
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not SelectedItemChangedEventArgs, including null, yields null.
            var product = value as SelectedItemChangedEventArgs;
            return product?.SelectedItem;
        }
        //Set null to the binding property
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Nothing is written back to the source, whatever the target value.
            return null;
        }
    }

    #endregion
}
