/*
 * Builds the delete element shown for each stock count item: a grid filled with the "DangerColor"
 * resource that holds an icon label. Tapping anywhere on the grid runs the page view model's
 * DeleteItemCommand for that item.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class StockCountDetailsPage : BaseContentPage<StockCountDetailsViewModel>
    {
        DataTemplate LoadDataTemplate()
        {
            var dataTemplate = new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                // A dynamic resource lets the background follow runtime changes to "DangerColor".
                grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "DangerColor");

                var tapGestureRecognizer = new TapGestureRecognizer();
                // The template's binding context is the row item, so the command comes from the
                // nearest ancestor StockCountDetailsViewModel.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("DeleteItemCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(StockCountDetailsViewModel))));
                // "." passes the row item itself as the command parameter.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                grid.GestureRecognizers.Add(tapGestureRecognizer);

                var btnLabel = new Label
                {
                    AutomationId = "btnDeleteProduct",
                    Style = (Style)Application.Current.Resources["IconFontArclight"],
                    Text = "\uE863",
                    TextColor = Color.White
                };

                grid.Children.Add(btnLabel);

                return grid;
            });

            return dataTemplate;
        }
    }
}
