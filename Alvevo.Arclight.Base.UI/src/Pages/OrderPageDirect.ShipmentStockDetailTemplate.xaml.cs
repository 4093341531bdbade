/*
 * Builds the view for one shipment stock detail row in code: a coloured vertical bar beside a
 * column holding the name and, below it, the quantity followed by an attribute label. Name and
 * quantity bind to the row's own binding context, while the attribute text comes from the nearest
 * ancestor whose binding context is a LineItemViewModel. Every style and colour is looked up
 * through FindStaticResource, which checks the page's resources first and then the application's.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect>
    {
        private View LoadShipmentStockDetailTemplate()
        {
            var separator = new BoxView
            {
                Margin = new Thickness(0, 0, 6, 0),
                BackgroundColor = (Color)FindStaticResource("WarningColor"),
                Style = (Style)FindStaticResource("VerticalSeparator"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 3
            };

            var nameLabel = new Label
            {
                FontSize = 10,
                Style = (Style)FindStaticResource("LabelSecondary")
            };
            // One-time binding reads Name once, when the binding context is applied; later changes
            // are not shown.
            nameLabel.SetBinding(Label.TextProperty, new Binding(nameof(ShipmentStockDetailItemViewModel.Name), BindingMode.OneTime));

            var quantityLabel = new Label
            {
                Margin = new Thickness(0, 0, 2, 0),
                AutomationId = "textReceivedQuantity",
                Style = (Style)FindStaticResource("LabelMain")
            };
            quantityLabel.SetBinding(Label.TextProperty, new Binding(nameof(ShipmentStockDetailItemViewModel.Quantity), BindingMode.OneTime));

            var attributeLabel = new Label
            {
                Style = (Style)FindStaticResource("LabelSecondary")
            };
            // The path is a string literal, so the compiler cannot check it. The attribute text is
            // set only when some ancestor's binding context is a LineItemViewModel.
            attributeLabel.SetBinding(Label.TextProperty, new Binding(
                "ProductSelectedAttributeOption",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(LineItemViewModel))));

            var quantityLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            // Quantity and attribute sit side by side with zero spacing; the quantity label's
            // 2-unit right margin is the only gap between them.
            quantityLayout.Children.Add(quantityLabel);
            quantityLayout.Children.Add(attributeLabel);

            var detailLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            detailLayout.Children.Add(nameLabel);
            detailLayout.Children.Add(quantityLayout);

            var root = new StackLayout
            {
                Margin = new Thickness(0, 0, 20, 0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            root.Children.Add(separator);
            root.Children.Add(detailLayout);

            return root;
        }

        private object FindStaticResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return value;
            // If neither dictionary holds the key, the application dictionary's indexer throws
            // instead of returning null.
            return Application.Current.Resources[key];
        }
    }
}
