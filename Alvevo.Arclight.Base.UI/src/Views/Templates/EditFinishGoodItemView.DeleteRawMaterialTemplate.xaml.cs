/*
 * Builds a row template: a grid filled with the danger colour, which runs a bound delete command
 * when tapped and shows one centred white icon glyph. The icon's style is looked up in the view's
 * resources first, then in the application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Alvevo.Arclight.Base.UI.Views.Templates
{
    public partial class EditFinishGoodItemView : ContentView
    {
        private DataTemplate CreateDeleteRawMaterialTemplate()
        {
            // The factory runs once for each rendered item, so each item gets its own grid and tap
            // recognizer.
            return new DataTemplate(() =>
            {
                var container = new Grid
                {
                    Margin = new Thickness(0d, 0d, 0d, 0d),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                Grid.SetColumn(container, 0);
                // A dynamic resource, so a later change to DangerColor recolours existing cells
                // too.
                container.SetDynamicResource(VisualElement.BackgroundColorProperty, "DangerColor");

                var deleteTap = new TapGestureRecognizer();
                // The path resolves against the item's BindingContext, not the view's.
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DeleteRawMaterialCommand"));
                container.GestureRecognizers.Add(deleteTap);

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

        /// <summary>
        /// Local resources shadow application ones; returns null when the key is missing from both,
        /// or when the value found is not a Style.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var local))
                return local as Style;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var shared))
                return shared as Style;
            return null;
        }
    }
}
