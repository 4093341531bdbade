/*
 * Builds the red delete panel for a swiped list item, where tapping anywhere on it runs the page
 * view model's DeleteItemCommand with that item as the parameter.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManufacturePage : BaseContentPage<ManufactureViewModel>
    {
        private View LoadDeleteSwipeTemplate()
        {
            var deleteGrid = new Grid
            {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetColumn(deleteGrid, 0);
            // A dynamic resource rather than a one-time lookup, so the background follows any
            // later change to the DangerColor resource.
            deleteGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "DangerColor");

            var deleteTap = new TapGestureRecognizer();
            // The template's own binding context is the list item, so the command is found by
            // walking up to the nearest ancestor whose context is a ManufactureViewModel.
            deleteTap.SetBinding(
                TapGestureRecognizer.CommandProperty,
                new Binding(
                    "DeleteItemCommand",
                    source: new RelativeBindingSource(
                        RelativeBindingSourceMode.FindAncestorBindingContext,
                        typeof(ManufactureViewModel))));
            // The "." path passes the item itself, telling the command which entry to delete.
            deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            deleteGrid.GestureRecognizers.Add(deleteTap);

            var iconGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            var deleteIcon = new Label
            {
                AutomationId = "btnDeleteProduct",
                Style = (Style)Application.Current.Resources["IconFontArclight"],
                Text = "\uE863",
                TextColor = Color.White
            };

            iconGrid.Children.Add(deleteIcon);
            deleteGrid.Children.Add(iconGrid);
            return deleteGrid;
        }
    }
}
