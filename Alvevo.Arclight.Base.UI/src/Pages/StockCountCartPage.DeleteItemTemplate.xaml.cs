/*
 * Builds, in code, the data template for a delete cell in the stock count cart: tapping the cell
 * runs the cart view model's DeleteItemCommand with the cell's own item. The icon's style is
 * looked up in the page resources first, then in the application resources.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockCountCartPage : BaseContentPage<StockCountCartViewModel>
    {
        #region Events
        public StockCountCartPage()
        {
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// The factory lambda runs each time the template is used, so every cell gets its own grid,
        /// label and tap recognizer.
        /// </summary>
        private DataTemplate CreateDeleteItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var container = new Grid
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                // A dynamic resource updates the background if "DangerColor" is replaced at
                // runtime.
                container.SetDynamicResource(VisualElement.BackgroundColorProperty, "DangerColor");

                var deleteTap = new TapGestureRecognizer();
                // The cell's binding context is the item, so the command is found on the nearest
                // ancestor whose binding context is a StockCountCartViewModel.
                deleteTap.SetBinding(
                    TapGestureRecognizer.CommandProperty,
                    new Binding(
                        "DeleteItemCommand",
                        source: new RelativeBindingSource(
                            RelativeBindingSourceMode.FindAncestorBindingContext,
                            typeof(StockCountCartViewModel))));
                // "." passes the whole bound item as the command parameter.
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                container.GestureRecognizers.Add(deleteTap);

                var iconHolder = new Grid
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                var deleteLabel = new Label
                {
                    AutomationId = "btnDeleteProduct",
                    Style = FindStyle("IconFontArclight"),
                    Text = "\uE863",
                    TextColor = Color.White
                };

                iconHolder.Children.Add(deleteLabel);
                container.Children.Add(iconHolder);
                return container;
            });
        }

        private Style FindStyle(string key)
        {
            // A page entry wins even when it isn't a Style; the result is then null and the
            // application resources are not checked.
            if (Resources != null && Resources.TryGetValue(key, out var pageValue))
            {
                return pageValue as Style;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
            {
                return appValue as Style;
            }

            // A null result leaves the label with its default style.
            return null;
        }
    }
}
