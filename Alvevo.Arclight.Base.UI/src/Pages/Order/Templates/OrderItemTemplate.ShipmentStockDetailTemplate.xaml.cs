/*
 * Builds, in code rather than XAML, the view shown for one shipment stock detail entry inside an
 * order item. A coloured vertical bar sits to the left of a column that holds the detail's name
 * above a row with its quantity and the selected attribute option. The name and quantity are read
 * once from a ShipmentStockDetailItemViewModel binding context. The attribute option comes from
 * the nearest ancestor whose binding context is a LineItemViewModel.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages.Order.Templates
{
    public partial class OrderItemTemplate : ContentView
    {
        private sealed partial class ShipmentStockDetailDataTemplate
        {
            /// <summary>
            /// Each call returns a new, unshared view tree, so every item rendered from the
            /// template gets its own controls.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The 20-unit right margin and zero spacing keep entries packed tightly when
                // several sit side by side in the horizontal parent.
                return new StackLayout
                {
                    Margin = new Thickness(0, 0, 20, 0),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.Center,
                    Children =
                    {
                        new BoxView
                        {
                            // Resources are looked up when the tree is built, so each key must
                            // already exist in the application resources; a missing key or a value
                            // of the wrong type throws here.
                            BackgroundColor = (Color) Application.Current.Resources["WarningColor"],
                            Style = (Style) Application.Current.Resources["VerticalSeparator"],
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            WidthRequest = 3,
                            Margin = new Thickness(0, 0, 4, 0)
                        },
                        new StackLayout
                        {
                            Orientation = StackOrientation.Vertical,
                            Spacing = 0,
                            VerticalOptions = LayoutOptions.Center,
                            Children =
                            {
                                new Label
                                {
                                    // OneTime bindings read Name and Quantity once when the
                                    // context is set, so later changes to those properties are not
                                    // shown.
                                    Style = (Style) Application.Current.Resources["LabelSecondary"],
                                    FontSize = 10
                                }.Bind(Label.TextProperty, path: nameof(ShipmentStockDetailItemViewModel.Name),
                                    mode: BindingMode.OneTime),
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    Spacing = 0,
                                    VerticalOptions = LayoutOptions.Center,
                                    Children =
                                    {
                                        new Label
                                        {
                                            // The 2-unit right margin separates the quantity from
                                            // the attribute option label beside it.
                                            Style = (Style) Application.Current.Resources["LabelMain"],
                                            Margin = new Thickness(0, 0, 2, 0)
                                        }.Bind(Label.TextProperty, path: nameof(ShipmentStockDetailItemViewModel.Quantity),
                                            mode: BindingMode.OneTime),
                                        new Label
                                        {
                                            Style = (Style) Application.Current.Resources["LabelSecondary"]
                                        }.Bind(Label.TextProperty, path: "ProductSelectedAttributeOption",
                                            source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext,
                                                typeof(LineItemViewModel)))
                                    }
                                }
                            }
                        }
                    }
                };
            }
        }
    }
}
