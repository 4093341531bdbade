/*
 * Builds in code the visual tree for one received-quantity row and returns its root. A thin
 * vertical bar sits beside a column holding a name label above a line with the quantity and a
 * selected option. Name and quantity bind to the row's own BindingContext. The option label
 * instead reads from the nearest ancestor whose BindingContext is a LineItemViewModel.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class OrderPageDirect
    {
        private sealed partial class LineItemTemplateLoader
        {
            internal sealed partial class ReceivedQuantityTemplateLoader
            {
                /// <summary>
                /// Each call creates a new, unshared set of elements, so every row gets its own
                /// instance.
                /// </summary>
                internal object LoadDataTemplate()
                {
                    var container = new StackLayout
                    {
                        Margin = new Thickness(0d, 0d, 20d, 0d),
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 0d,
                        VerticalOptions = LayoutOptions.Center
                    };
                    // Gives the row root its own name scope, so element names inside this tree are
                    // looked up here rather than in an enclosing scope.
                    NameScope.SetNameScope(container, new NameScope());

                    var separator = new BoxView
                    {
                        Margin = new Thickness(0d, 0d, 6d, 0d),
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        WidthRequest = 3d
                    };
                    // Both the colour and the style are looked up by resource key and re-applied
                    // if those resources change at runtime.
                    separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "WarningColor");
                    separator.SetDynamicResource(VisualElement.StyleProperty, "VerticalSeparator");
                    container.Children.Add(separator);

                    var details = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        Spacing = 0d,
                        VerticalOptions = LayoutOptions.Center
                    };

                    var nameLabel = new Label
                    {
                        FontSize = 10d
                    };
                    nameLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSecondary");
                    // OneTime reads Name once when the binding context is applied, so later
                    // changes to Name do not refresh this label.
                    nameLabel.SetBinding(Label.TextProperty, new Binding("Name", BindingMode.OneTime));
                    details.Children.Add(nameLabel);

                    var quantityLayout = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 0d,
                        VerticalOptions = LayoutOptions.Center
                    };

                    var quantityLabel = new Label
                    {
                        Margin = new Thickness(0d, 0d, 2d, 0d),
                        AutomationId = "textReceivedQuantity"
                    };
                    quantityLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelMain");
                    // Uses the default binding mode, so the text follows Quantity when the source
                    // raises change notifications.
                    quantityLabel.SetBinding(Label.TextProperty, new Binding("Quantity"));
                    quantityLayout.Children.Add(quantityLabel);

                    var optionLabel = new Label();
                    optionLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSecondary");
                    // Skips the row's own context and resolves against the closest ancestor whose
                    // BindingContext is a LineItemViewModel, so the enclosing line item's selected
                    // option is shown.
                    optionLabel.SetBinding(Label.TextProperty, new Binding(
                        "ProductSelectedAttributeOption",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(LineItemViewModel))));
                    quantityLayout.Children.Add(optionLabel);

                    details.Children.Add(quantityLayout);
                    container.Children.Add(details);
                    return container;
                }
            }
        }
    }
}
