/*
 * Builds, in code, the visual row for one catalog search result and looks up the styles it uses.
 * Each row has an HTML title and a subtitle in a tappable stack, a hidden square button in a
 * narrow right column, and a divider line. Tapping the text sends the row's bound item to the
 * page's selection command. Styles come from the page's resources first, then from the
 * application's.
 */
#nullable disable
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class CatalogSearchPage : BaseContentPage<CatalogSearchViewModel>
    {
        public CatalogSearchPage()
        {
            InitializeComponent();
        }

        private object LoadSearchResultTemplate()
        {
            var tapGesture = new TapGestureRecognizer();
            // The source is the page itself, so the command is found through the page's
            // DataContext path rather than on the row's item.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DataContext.ItemSelectedCommand", source: this));
            // The "." path passes the whole bound result item as the command parameter.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            var titleLabel = new Label
            {
                AutomationId = "textSearchedResultTitle",
                Style = FindStyle("LabelMain"),
                TextType = TextType.Html,
                VerticalOptions = LayoutOptions.Center
            };
            titleLabel.SetBinding(Label.TextProperty, "Title");

            var subtitleLabel = new Label
            {
                AutomationId = "textSearchedResultType",
                Style = FindStyle("LabelSecondary"),
                VerticalOptions = LayoutOptions.Center
            };
            subtitleLabel.SetBinding(Label.TextProperty, "Subtitle");

            var textStack = new StackLayout { Spacing = 2d };
            // Only the text stack carries the tap gesture, so taps on the button column do not
            // select the item.
            textStack.GestureRecognizers.Add(tapGesture);
            textStack.Children.Add(titleLabel);
            textStack.Children.Add(subtitleLabel);

            var returnButton = new SfButton
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false,
                Text = "\uE907",
                Style = FindStyle("ButtonSalesReturnSquare")
            };
            // Column 1 is the fixed 40-unit column. The text stack stays in column 0, which takes
            // the remaining width through the Star width.
            Grid.SetColumn(returnButton, 1);

            var rowGrid = new Grid();
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40d) });
            rowGrid.Children.Add(textStack);
            rowGrid.Children.Add(returnButton);

            var divider = new Line
            {
                Margin = new Thickness(0d, 8d, 0d, 0d),
                HeightRequest = 1d
            };
            // As a dynamic resource, the divider color follows runtime changes to "VeryLightGray".
            divider.SetDynamicResource(VisualElement.BackgroundColorProperty, "VeryLightGray");

            var root = new StackLayout
            {
                Padding = new Thickness(16d, 8d, 16d, 0d),
                BackgroundColor = Color.White
            };
            root.Children.Add(rowGrid);
            root.Children.Add(divider);
            return root;
        }

        /// <summary>
        /// A key found in the page resources is used even when its value is not a Style. In that
        /// case the method returns null without checking the application resources. A null result
        /// leaves the element's default styling.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var localValue))
                return localValue as Style;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                return appValue as Style;
            return null;
        }
    }
}
