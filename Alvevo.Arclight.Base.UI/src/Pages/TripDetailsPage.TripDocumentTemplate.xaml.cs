/*
 * Builds, in code, the views for one trip document entry: a two-column grid under an order-number
 * and date header with a status marker and label at the right, the company name below, and a
 * separator. The text comes from bindings with no source, so the values come from whatever
 * BindingContext the returned container inherits. Styles and the date converter are looked up by
 * key through FindResource. That lookup searches the elements in parentValues first and then the
 * application resources.
 */
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class TripDetailsPage : BaseContentPage<TripDetailsViewModel>
    {
        private sealed partial class TripDocumentTemplate
        {
            /// <summary>
            /// Each call creates a new, separate set of views, so no view instance is shared
            /// between entries.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var container = new StackLayout
                {
                    BackgroundColor = Color.White,
                    Padding = new Thickness(16, 8, 16, 0),
                };
                // Puts the container in row 1 of the Grid it is added to. The attached value is
                // ignored when the parent is not a Grid.
                Grid.SetRow(container, 1);

                // The star column takes the header and the company name. The auto column is only
                // as wide as the status, which keeps the status at the right edge.
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto },
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                    },
                    RowSpacing = 0,
                };

                // With wrapping on, the date drops below the order number when the star column is
                // too narrow for both.
                var headerLayout = new FlexLayout
                {
                    Direction = FlexDirection.Row,
                    AlignItems = FlexAlignItems.Center,
                    JustifyContent = FlexJustify.Start,
                    Wrap = FlexWrap.Wrap,
                };
                Grid.SetColumn(headerLayout, 0);
                Grid.SetRow(headerLayout, 0);

                var textDocumentId = new Label
                {
                    AutomationId = "textDocumentId",
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0, 0, 4, 0),
                    Style = FindResource("LabelSecondaryBold") as Style,
                };
                // An OrderId of 1234 shows as "#1234". The right padding of 4 keeps it apart from
                // the date.
                textDocumentId.SetBinding(Label.TextProperty, new Binding("OrderId", stringFormat: "#{0}"));
                headerLayout.Children.Add(textDocumentId);

                var textDocumentDate = new Label
                {
                    AutomationId = "textDocumentDate",
                    VerticalOptions = LayoutOptions.Center,
                    Style = FindResource("LabelSecondary") as Style,
                };
                // If "DateConverter" is not found, the converter is null and DocumentDate is shown
                // as its default string.
                textDocumentDate.SetBinding(Label.TextProperty, new Binding("DocumentDate", converter: FindResource("DateConverter") as IValueConverter));
                headerLayout.Children.Add(textDocumentDate);

                grid.Children.Add(headerLayout);

                var statusLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.End,
                    Orientation = StackOrientation.Horizontal,
                };
                Grid.SetRow(statusLayout, 0);
                Grid.SetColumn(statusLayout, 1);

                var statusMarker = new Frame
                {
                    Padding = new Thickness(0),
                    CornerRadius = 3f,
                    HasShadow = false,
                    HeightRequest = 6,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 6,
                };
                // A dynamic resource follows later changes to "PrimaryColor". The FindResource
                // values are read only once. A corner radius of 3 on a 6 by 6 frame makes the
                // marker a circle.
                statusMarker.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryColor");
                statusLayout.Children.Add(statusMarker);

                var textDocumentStatus = new Label
                {
                    AutomationId = "textDocumentStatus",
                    VerticalOptions = LayoutOptions.Center,
                    Style = FindResource("LabelMain") as Style,
                };
                textDocumentStatus.SetBinding(Label.TextProperty, new Binding("Status"));
                statusLayout.Children.Add(textDocumentStatus);

                grid.Children.Add(statusLayout);

                var textCompanyName = new Label
                {
                    AutomationId = "textCompanyName",
                    VerticalOptions = LayoutOptions.Center,
                    Style = FindResource("LabelSecondary") as Style,
                };
                // The company name sits under the header, and row 1 of the auto column stays
                // empty.
                Grid.SetColumn(textCompanyName, 0);
                Grid.SetRow(textCompanyName, 1);
                textCompanyName.SetBinding(Label.TextProperty, new Binding("CompanyName"));
                grid.Children.Add(textCompanyName);

                container.Children.Add(grid);

                var separator = new BoxView
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    Style = FindResource("Separator") as Style,
                };
                container.Children.Add(separator);

                return container;
            }

            /// <summary>
            /// Returns the first match found. Every "as" cast at the call sites turns a missing key
            /// or a wrongly typed value into null, which leaves the default style.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        // Entries are checked in enumeration order, so an earlier parent's value
                        // hides later ones. Entries that are not VisualElements are skipped.
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }

                // The application dictionary is only a fallback, and with no current application
                // the result is null.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;

                return null;
            }
        }
    }
}
