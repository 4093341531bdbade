using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.XForms.Border;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class TripSummaryPage : BaseContentPage<TripSummaryViewModel>
    {
        private sealed partial class TripItemTemplate
        {
            internal object LoadDataTemplate()
            {
                var root = new StackLayout
                {
                    Padding = new Thickness(16, 0),
                    Orientation = StackOrientation.Vertical,
                    Spacing = 8,
                    BackgroundColor = Color.White
                };

                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowSpacing = 0,
                    Padding = new Thickness(0, 4)
                };

                var tripIdLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            new Span { Text = "Trip ID " },
                            new Span { Text = "123456789" }
                        }
                    }
                };
                tripIdLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelMain");
                grid.Children.Add(tripIdLabel);

                var statusLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.End,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(statusLayout, 1);

                var statusDot = new Frame
                {
                    Padding = new Thickness(0),
                    CornerRadius = 3f,
                    HasShadow = false,
                    HeightRequest = 6,
                    WidthRequest = 6,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                statusDot.SetDynamicResource(VisualElement.BackgroundColorProperty, "ArcLightBlue");
                statusLayout.Children.Add(statusDot);

                var statusLabel = new Label
                {
                    FontSize = 10,
                    HorizontalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Text = "Ongoing",
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.End
                };
                statusLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSecondary");
                statusLayout.Children.Add(statusLabel);
                grid.Children.Add(statusLayout);

                var dateRangeLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Text = "31 Jul 21, 10:00am - 31 Aug 21, 6:00pm"
                };
                Grid.SetRow(dateRangeLabel, 1);
                dateRangeLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSecondary");
                grid.Children.Add(dateRangeLabel);

                var amountLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.End,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 8
                };
                Grid.SetColumn(amountLayout, 1);
                Grid.SetRow(amountLayout, 1);

                var amountLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            new Span { Text = "RM " },
                            new Span { Text = "7000" }
                        }
                    }
                };
                amountLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelMain");
                amountLayout.Children.Add(amountLabel);

                var amountIcon = new Label
                {
                    FontSize = 18,
                    Text = "\uE85C"
                };
                amountIcon.SetDynamicResource(VisualElement.StyleProperty, "IconFontArclight");
                amountLayout.Children.Add(amountIcon);
                grid.Children.Add(amountLayout);

                var badgeLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 4
                };
                Grid.SetRow(badgeLayout, 2);
                Grid.SetColumn(badgeLayout, 1);

                var depositLabel = new Label
                {
                    FontSize = 10,
                    Text = "Payment Deposit"
                };
                depositLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelMain");
                depositLabel.SetDynamicResource(Label.TextColorProperty, "DarkSuccessColor");

                var depositBadge = new SfBorder
                {
                    BorderWidth = 1,
                    Padding = new Thickness(2, 0),
                    Content = depositLabel
                };
                depositBadge.SetDynamicResource(SfBorder.BackgroundColorProperty, "BackgroundSuccessColor");
                depositBadge.SetDynamicResource(SfBorder.BorderColorProperty, "DarkSuccessColor");
                depositBadge.SetDynamicResource(VisualElement.StyleProperty, "SFBorderBadge");
                badgeLayout.Children.Add(depositBadge);

                var cashLabel = new Label
                {
                    FontSize = 10,
                    Text = "Cash"
                };
                cashLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelMain");
                cashLabel.SetDynamicResource(Label.TextColorProperty, "Gray-600");

                var cashBadge = new SfBorder
                {
                    BorderWidth = 1,
                    Padding = new Thickness(0),
                    Content = cashLabel
                };
                cashBadge.SetDynamicResource(VisualElement.StyleProperty, "SFBorderBadge");
                badgeLayout.Children.Add(cashBadge);
                grid.Children.Add(badgeLayout);

                root.Children.Add(grid);

                var separator = new BoxView
                {
                    Margin = new Thickness(0)
                };
                separator.SetDynamicResource(VisualElement.StyleProperty, "Separator");
                root.Children.Add(separator);

                return root;
            }
        }
    }
}
