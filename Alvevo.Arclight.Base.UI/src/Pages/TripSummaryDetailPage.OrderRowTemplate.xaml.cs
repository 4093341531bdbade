/*
 * Builds in code the element tree for one order row: a tappable white StackLayout holding a grid
 * and a separator. The visible fields bind to the row's own binding context, the order item
 * (CreatedAt, Id, Status, User.CompanyName, DocumentTotal). The tap command and the currency
 * symbol instead come from the nearest ancestor whose BindingContext is a
 * TripSummaryDetailViewModel. Every style and the status dot colour are looked up by resource key.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages {
    public partial class TripSummaryDetailPage : BaseContentPage<TripSummaryDetailViewModel> {
        private sealed partial class OrderRowTemplateLoader {
            /// <summary>
            /// Each call creates new controls, so no row shares elements with another; the tree is
            /// returned typed as object.
            /// </summary>
            internal object LoadDataTemplate() {
                var root = new StackLayout {
                    Padding = new Thickness(16d, 0d),
                    Orientation = StackOrientation.Vertical,
                    Spacing = 8d,
                    BackgroundColor = Color.White
                };

                var tapGesture = new TapGestureRecognizer();
                // The row's own context is the order item, so FindAncestorBindingContext walks up
                // to the first ancestor whose BindingContext is a TripSummaryDetailViewModel to
                // reach SelectItemCommand.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("SelectItemCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(TripSummaryDetailViewModel))));
                // The "." path passes the whole order item bound to this row as the command
                // parameter, so the command knows which row was tapped.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                // The recognizer sits on the root, so a tap anywhere in the row, separator
                // included, raises the command.
                root.GestureRecognizers.Add(tapGesture);

                // The star column takes the width that is left, so the title and company fill the
                // left side while the status and total size to their content on the right.
                var grid = new Grid {
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowSpacing = 0d,
                    Padding = new Thickness(0d, 4d)
                };

                var titleLabel = new Label {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // SetDynamicResource resolves the style by key at runtime and follows later
                // changes to that resource.
                titleLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelMain");
                var dateSpan = new Span();
                // The date shows as a two-digit day, the full month name and a four-digit year,
                // and an Id of 42 then completes the title as "<date> #42".
                dateSpan.SetBinding(Span.TextProperty, new Binding("CreatedAt", stringFormat: "{0:dd MMMM yyyy}"));
                var idSpan = new Span();
                idSpan.SetBinding(Span.TextProperty, new Binding("Id"));
                titleLabel.FormattedText = new FormattedString {
                    Spans = { dateSpan, new Span { Text = " " }, new Span { Text = "#" }, idSpan }
                };
                // No column or row is set, so the title lands in row 0, column 0.
                grid.Children.Add(titleLabel);

                var statusLayout = new StackLayout {
                    HorizontalOptions = LayoutOptions.End,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(statusLayout, 1);

                // A 6 by 6 frame with corner radius 3, half its size, draws as a small round dot.
                var statusDot = new Frame {
                    Padding = new Thickness(0d),
                    CornerRadius = 3f,
                    HasShadow = false,
                    HeightRequest = 6d,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 6d
                };
                statusDot.SetDynamicResource(VisualElement.BackgroundColorProperty, "CallaLorBlue");
                statusLayout.Children.Add(statusDot);

                var statusLabel = new Label {
                    FontSize = 10d,
                    HorizontalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.End
                };
                statusLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSecondary");
                statusLabel.SetBinding(Label.TextProperty, new Binding("Status"));
                statusLayout.Children.Add(statusLabel);
                grid.Children.Add(statusLayout);

                var companyLabel = new Label {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // Setting row 1 makes the grid add a second row, so the company name sits under
                // the title.
                Grid.SetRow(companyLabel, 1);
                companyLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSecondary");
                companyLabel.SetBinding(Label.TextProperty, new Binding("User.CompanyName"));
                grid.Children.Add(companyLabel);

                var totalLayout = new StackLayout {
                    HorizontalOptions = LayoutOptions.End,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 8d
                };
                Grid.SetColumn(totalLayout, 1);
                Grid.SetRow(totalLayout, 1);

                var totalLabel = new Label {
                    VerticalOptions = LayoutOptions.Center
                };
                totalLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelMain");
                var currencySpan = new Span();
                // The symbol comes from the page view model, so every row shows the same currency.
                currencySpan.SetBinding(Span.TextProperty,
                    new Binding("CurrencySymbol", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(TripSummaryDetailViewModel))));
                var totalSpan = new Span();
                // With "{0:0.00}", a total of 12.5 shows as "12.50" and 3 as "3.00", so a symbol
                // "$" gives "$ 12.50".
                totalSpan.SetBinding(Span.TextProperty, new Binding("DocumentTotal", stringFormat: "{0:0.00}"));
                totalLabel.FormattedText = new FormattedString {
                    Spans = { currencySpan, new Span { Text = " " }, totalSpan }
                };
                totalLayout.Children.Add(totalLabel);

                var arrowLabel = new Label {
                    FontSize = 18d
                };
                arrowLabel.SetDynamicResource(VisualElement.StyleProperty, "IconFontArclight");
                // The glyph is a fixed code point drawn by the icon font from the style and is not
                // bound to the item.
                arrowLabel.Text = "\uE85C";
                totalLayout.Children.Add(arrowLabel);
                grid.Children.Add(totalLayout);

                root.Children.Add(grid);

                var separator = new BoxView {
                    Margin = new Thickness(0d)
                };
                separator.SetDynamicResource(VisualElement.StyleProperty, "Separator");
                // Added after the grid, so each row ends with its own separator line.
                root.Children.Add(separator);

                return root;
            }
        }
    }
}
