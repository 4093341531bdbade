/*
 * Builds, in code, the row shown for one shipment stock detail on the inventory order details
 * page, and looks up its colors and styles from resources. Resource lookup checks the page's own
 * dictionary first and falls back to the application's, so a page-level entry overrides a shared
 * one. The row colors a thin status bar from the bound Name text. It shows the bound quantity next
 * to a unit taken from an enclosing line item's binding context.
 */
using Alvevo.Arclight.Base.Core.Icons;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewTemplates;
using Alvevo.Arclight.Base.UI.Elements;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryOrderDetailsPage : BaseContentPage<InventoryOrderDetailsViewModel>
    {
        public InventoryOrderDetailsPage()
        {
            InitializeComponent();
        }

        private object GetResource(string key)
        {
            // Resources can be null on a page, so the guard avoids a null dereference before the
            // lookup falls back to Application.Current.Resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        // Row of a shipment stock detail: status bar, name and received quantity with its unit.
        private View CreateShipmentStockDetailView()
        {
            // Name is compared with the translated word, not a fixed key, so this trigger fires
            // only when the bound Name holds that same localized text.
            var shippedTrigger = new DataTrigger(typeof(BoxView))
            {
                Binding = new Binding("Name"),
                Value = new TranslateExtension { Text = "Shipped" }.ProvideValue(null)
            };
            shippedTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = GetResource("ArcLightBlue")
            });

            var receivedTrigger = new DataTrigger(typeof(BoxView))
            {
                Binding = new Binding("Name"),
                Value = new TranslateExtension { Text = "Received" }.ProvideValue(null)
            };
            receivedTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = GetResource("DarkSuccessColor")
            });

            // WarningColor is the local default, and a matching trigger overrides it. When Name no
            // longer matches, the bar goes back to WarningColor. For example, a Name equal to the
            // translated Received turns the bar DarkSuccessColor, while any other status keeps it
            // WarningColor. The casts throw if a resource is not a Color or a Style.
            var statusBar = new BoxView
            {
                Margin = new Thickness(0, 0, 6, 0),
                BackgroundColor = (Color)GetResource("WarningColor"),
                Style = (Style)GetResource("VerticalSeparator"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 3
            };
            statusBar.Triggers.Add(shippedTrigger);
            statusBar.Triggers.Add(receivedTrigger);

            var nameLabel = new Label
            {
                FontSize = 10,
                Style = (Style)GetResource("LabelSecondary")
            };
            // OneTime bindings read Name and Quantity once, when the binding context is set, so
            // later changes to those properties do not refresh the labels.
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name", BindingMode.OneTime));

            var quantityLabel = new Label
            {
                Margin = new Thickness(0, 0, 2, 0),
                AutomationId = "textReceivedQuantity",
                Style = (Style)GetResource("LabelMain")
            };
            quantityLabel.SetBinding(Label.TextProperty, new Binding("Quantity", BindingMode.OneTime));

            var unitLabel = new Label
            {
                AutomationId = "textReceivedQuantityUOM",
                Style = (Style)GetResource("LabelSecondary")
            };
            // The unit comes from outside the row. The binding walks up the visual tree to the
            // nearest ancestor whose BindingContext is a LineItemViewModel and reads its
            // ProductSelectedAttributeOption, so a unit appears only when the row sits inside such
            // an ancestor.
            unitLabel.SetBinding(Label.TextProperty, new Binding(
                "ProductSelectedAttributeOption",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(LineItemViewModel))));

            var quantityLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            quantityLayout.Children.Add(quantityLabel);
            quantityLayout.Children.Add(unitLabel);

            var detailLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            detailLayout.Children.Add(nameLabel);
            detailLayout.Children.Add(quantityLayout);

            var rootLayout = new StackLayout
            {
                Margin = new Thickness(0, 0, 20, 0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            // The bar is added before the stacked name and quantity, which puts it at the left
            // edge of the row.
            rootLayout.Children.Add(statusBar);
            rootLayout.Children.Add(detailLayout);

            return rootLayout;
        }
    }
}
