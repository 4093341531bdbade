/*
 * Builds the visual tree for one shipment row in code: a horizontal stack with a thin colored bar
 * on the left, then a vertical stack showing the item name above a line holding quantity and
 * attribute option. Name and quantity bind once to the row's own binding context, while the
 * attribute option comes from the nearest ancestor whose binding context is a LineItemViewModel.
 * Every style and color is read from application resources at build time, so each key must exist
 * there.
 */
using System.Reactive.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ReactiveUI;

using Alvevo.Arclight.Base.Core.Icons;
using Alvevo.Arclight.Base.UI.Elements;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels;

using FFImageLoading;
using FFImageLoading.Svg.Forms;

namespace Alvevo.Arclight.Base.UI.Pages.Order.Templates
{
    public partial class OrderItemTemplate : ContentView
    {
        /// <summary>
        /// Creates a new set of controls on every call, so rows never share views; the outer
        /// horizontal stack is returned as object.
        /// </summary>
        object LoadDataTemplate()
        {
            var content = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
            };

            // The explicitly set BackgroundColor overrides any color the separator style supplies,
            // and FillAndExpand stretches the 3-wide bar to the row's height.
            var verticalSeparator = new BoxView()
            {
                Margin = new Thickness(0, 0, 4, 0),
                Style = (Style) Application.Current.Resources["VerticalSeparator"],
                BackgroundColor = (Color)Application.Current.Resources["WarningColor"],
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 3,
            };

            content.Children.Add(verticalSeparator);

            var nameLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
            };

            var lblItemName = new Label()
            {
                FontSize = 10,
                Style = (Style)Application.Current.Resources["LabelSecondary"],
            };

            // OneTime binding sets the text when the context is first applied and does not follow
            // later changes to Name.
            lblItemName.SetBinding(Label.TextProperty, new Binding(path: "Name", mode: BindingMode.OneTime));

            nameLayout.Children.Add(lblItemName);

            var quantityLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
            };

            var lblQuantity = new Label
            {
                Style = (Style)Application.Current.Resources["LabelMain"],
                Margin = new Thickness(0, 0, 2, 0),
                AutomationId = "textShippedQuantity"
            };

            lblQuantity.SetBinding(Label.TextProperty, new Binding(path: "Quantity", mode: BindingMode.OneTime));

            quantityLayout.Children.Add(lblQuantity);

            var lblItemDescription = new Label()
            {
                Style = (Style)Application.Current.Resources["LabelSecondary"],
                AutomationId = "textShippedQuantityUOM"
            };
            // This binds against the enclosing LineItemViewModel's context rather than the row's
            // own, and in the default mode, so it updates when that property changes.
            lblItemDescription.SetBinding(Label.TextProperty, new Binding(path: "ProductSelectedAttributeOption",
                                                                         source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext,
                                                                                                           typeof(LineItemViewModel))));

            quantityLayout.Children.Add(lblItemDescription);


            // Adding the quantity line after the name places it underneath, inside the vertical
            // stack.
            nameLayout.Children.Add(quantityLayout);
            content.Children.Add(nameLayout);

            return content;
        }
    }
}
