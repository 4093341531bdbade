/*
 * Builds a template for a document row's delete action: a grid filling the cell, backed by the
 * DangerColor resource, with an icon-font glyph centred in it, whose tap runs the page view
 * model's delete command on that row's item.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class TripDetailsPage
    {
        private DataTemplate CreateDeleteDocumentTemplate()
        {
            return new DataTemplate(() =>
            {
                var deleteIcon = new Label
                {
                    AutomationId = "btnDeleteDocument",
                    Style = (Style)(Resources.TryGetValue("IconFontArclight", out var iconStyle)
                        ? iconStyle
                        : Application.Current.Resources["IconFontArclight"]),
                    Text = "\uE863",
                    TextColor = Color.White
                };

                var iconHolder = new Grid
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                iconHolder.Children.Add(deleteIcon);

                var container = new Grid
                {
                    Margin = new Thickness(0d, 0d, 0d, 0d),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                // Set as a dynamic resource, so the background follows later changes to
                // DangerColor.
                container.SetDynamicResource(VisualElement.BackgroundColorProperty, "DangerColor");

                var deleteTap = new TapGestureRecognizer();
                // Inside the template the binding context is the row's item, so the command is
                // taken from the nearest ancestor whose binding context is a TripDetailsViewModel.
                deleteTap.SetBinding(
                    TapGestureRecognizer.CommandProperty,
                    new Binding(
                        "DeleteDocumentCommand",
                        source: new RelativeBindingSource(
                            RelativeBindingSourceMode.FindAncestorBindingContext,
                            typeof(TripDetailsViewModel))));
                // The "." path passes the whole row item as the command parameter.
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                container.GestureRecognizers.Add(deleteTap);

                container.Children.Add(iconHolder);
                return container;
            });
        }
    }
}
