/*
 * Builds the cell template for deleting a cart item: a full-size grid with the danger background
 * and a centered icon label, which runs the cart view model's delete command with the item when
 * tapped. FindStyle resolves the icon's style, looking in page resources first and then
 * application resources.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class InventoryOrderCartPage : BaseContentPage<InventoryOrderCartViewModel>
    {
        private DataTemplate CreateDeleteItemTemplate()
        {
            // The factory runs once per rendered cell, so each cell gets its own views and gesture
            // recognizer.
            return new DataTemplate(() =>
            {
                var container = new Grid
                {
                    Margin = new Thickness(0, 0, 0, 12)
                };
                Grid.SetColumn(container, 0);
                // A dynamic resource keeps the background in step if the resource entry is
                // replaced at runtime.
                container.SetDynamicResource(VisualElement.BackgroundColorProperty, "DangerColor");
                container.HorizontalOptions = LayoutOptions.Fill;
                container.VerticalOptions = LayoutOptions.Fill;

                var tapGesture = new TapGestureRecognizer();
                // The cell's binding context is the cart item, so the command is found on the
                // nearest ancestor whose binding context is an InventoryOrderCartViewModel.
                tapGesture.SetBinding(
                    TapGestureRecognizer.CommandProperty,
                    new Binding(
                        "DeleteItemCommand",
                        source: new RelativeBindingSource(
                            RelativeBindingSourceMode.FindAncestorBindingContext,
                            typeof(InventoryOrderCartViewModel))));
                // Binding to "." hands the tapped item itself to the command.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                container.GestureRecognizers.Add(tapGesture);

                var iconHolder = new Grid
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                var deleteIcon = new Label
                {
                    AutomationId = "btnDeleteProduct",
                    Style = FindStyle("IconFontArclight"),
                    Text = "\uE863",
                    TextColor = Color.White
                };

                iconHolder.Children.Add(deleteIcon);
                container.Children.Add(iconHolder);
                return container;
            });
        }

        private Style FindStyle(string key)
        {
            // A key found on the page wins even when its value is not a Style, in which case null
            // is returned without checking application resources.
            if (Resources != null && Resources.TryGetValue(key, out var pageValue))
            {
                return pageValue as Style;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
            {
                return appValue as Style;
            }

            return null;
        }
    }
}
