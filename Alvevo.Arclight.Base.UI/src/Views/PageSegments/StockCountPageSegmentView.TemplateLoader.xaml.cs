/*
 * Builds in code one card of a data template that shows a stock count entry, and looks up the
 * styles, fonts, colors and converters it needs by key. LoadDataTemplate creates a Frame holding a
 * header grid, a separator and two rows of labels. Every dynamic value comes from a binding by
 * property name, so it resolves against whatever BindingContext the card inherits. Each resource
 * lookup goes through FindResource, which searches parentValues before the application resources,
 * and any key that is not found gives null.
 */
using System;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class StockCountPageSegmentView : ContentView
    {
        private sealed partial class em
        {
            /// <summary>
            /// Returns a new Frame on each call, so every item gets its own tree of views and
            /// bindings. Style lookups use "as Style", so a missing key or a value of another type
            /// sets Style to null rather than throwing.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var card = new Frame
                {
                    Margin = new Thickness(16, 6),
                    Padding = new Thickness(16),
                    CornerRadius = 5f
                };
                card.Style = FindResource("BaseFrame") as Style;

                var content = new StackLayout { Spacing = 0 };

                // Column 0 takes the remaining width and column 1 is fixed at 90 units for the
                // buttons. The two Auto rows size to the branch name and the supervisor label.
                var headerGrid = new Grid { RowSpacing = 0 };
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
                headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var branchNameLabel = new Label { AutomationId = "textBranchName", FontSize = 14 };
                branchNameLabel.Style = FindResource("LabelMain") as Style;
                branchNameLabel.SetBinding(Label.TextProperty, new Binding("BranchName"));
                // This label sets no row or column, so it stays in the grid's default cell, row 0
                // and column 0.
                headerGrid.Children.Add(branchNameLabel);

                var supervisorLabel = new Label();
                Grid.SetRow(supervisorLabel, 1);
                supervisorLabel.Style = FindResource("LabelSecondary") as Style;
                supervisorLabel.SetBinding(Label.TextProperty, new Binding("SupervisorName"));
                headerGrid.Children.Add(supervisorLabel);

                var buttonStack = new StackLayout { Spacing = 0 };
                // The button stack spans both header rows in column 1, so the buttons sit beside
                // the two labels instead of below them.
                Grid.SetRowSpan(buttonStack, 2);
                Grid.SetColumn(buttonStack, 1);

                var startButton = new SfButton
                {
                    Margin = new Thickness(0),
                    AutomationId = "btnStartStockCount"
                };
                startButton.SetValue(SfButton.PaddingProperty, new Thickness(0));
                startButton.SetBinding(SfButton.CommandProperty, new Binding("StartStockCountCommand"));
                startButton.SetValue(SfButton.FontFamilyProperty, FindResource("Montserrat-SemiBold") as string);
                startButton.SetValue(SfButton.FontSizeProperty, 10d);
                startButton.HeightRequest = 30;
                // Visibility depends only on CanStartStockCount, separately from the cancel
                // button. If both flags are true, the two buttons appear stacked in the 90-unit
                // column.
                startButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanStartStockCount"));
                startButton.Style = FindResource("MainButtonRounded") as Style;
                var startText = new TranslateExtension
                {
                    Converter = FindResource("UppercaseConverter") as IValueConverter,
                    Text = "Start"
                };
                // The label text is whatever the extension's ProvideValue returns when it gets a
                // null service provider. If that result is not a string, the "as string" cast
                // makes the button text null.
                startButton.SetValue(SfButton.TextProperty, ((IMarkupExtension)startText).ProvideValue(null) as string);
                startButton.VerticalOptions = LayoutOptions.Start;
                var startGradient = new SfLinearGradientBrush();
                // The gradient runs from offset 0 to offset 1 between two fixed RGB colors and is
                // applied as the button background.
                startGradient.GradientStops.Add(new SfGradientStop { Offset = 0, Color = Color.FromRgb(135, 210, 139) });
                startGradient.GradientStops.Add(new SfGradientStop { Offset = 1, Color = Color.FromRgb(113, 201, 172) });
                startButton.SetValue(SfButton.BackgroundGradientProperty, startGradient);
                buttonStack.Children.Add(startButton);

                var cancelButton = new SfButton { AutomationId = "btnCancelStockCount" };
                // The pattern match sets the background only when the resource exists and is a
                // Color. If the key is missing, the color comes from the button's style or its
                // default instead.
                if (FindResource("DangerColor") is Color dangerColor)
                {
                    cancelButton.SetValue(SfButton.BackgroundColorProperty, dangerColor);
                }
                cancelButton.SetBinding(SfButton.CommandProperty, new Binding("CancelStockCountCommand"));
                cancelButton.SetValue(SfButton.FontSizeProperty, 10d);
                cancelButton.HeightRequest = 30;
                cancelButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanCancelStockCount"));
                cancelButton.Style = FindResource("ButtonRoundedDefault") as Style;
                var cancelText = new TranslateExtension
                {
                    Converter = FindResource("UppercaseConverter") as IValueConverter,
                    Text = "Cancel"
                };
                cancelButton.SetValue(SfButton.TextProperty, ((IMarkupExtension)cancelText).ProvideValue(null) as string);
                cancelButton.SetValue(SfButton.TextColorProperty, Color.White);
                cancelButton.VerticalOptions = LayoutOptions.Start;
                buttonStack.Children.Add(cancelButton);

                headerGrid.Children.Add(buttonStack);
                content.Children.Add(headerGrid);

                var separator = new BoxView { Margin = new Thickness(0, 5) };
                separator.Style = FindResource("Separator") as Style;
                content.Children.Add(separator);

                var statusStack = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };

                var timeLabel = new Label { AutomationId = "textBranchStockCountStatus", FontSize = 10 };
                timeLabel.Style = FindResource("LabelSecondary") as Style;
                timeLabel.SetBinding(Label.TextProperty, new Binding("TimeLabel"));
                statusStack.Children.Add(timeLabel);

                var eventIdLabel = new Label { FontSize = 10, HorizontalOptions = LayoutOptions.EndAndExpand };
                // The whole "Stock Count ID: " line, both the fixed prefix and the bound id, is
                // shown only while HasStockCountEvent is true.
                eventIdLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasStockCountEvent"));
                eventIdLabel.Style = FindResource("LabelSecondary") as Style;
                // The prefix span is fixed text and the second span is bound to StockCountEventId,
                // so only the id part changes with the data.
                var eventIdText = new FormattedString();
                eventIdText.Spans.Add(new Span { Text = "Stock Count ID: " });
                var eventIdSpan = new Span();
                eventIdSpan.SetBinding(Span.TextProperty, new Binding("StockCountEventId"));
                eventIdText.Spans.Add(eventIdSpan);
                eventIdLabel.FormattedText = eventIdText;
                statusStack.Children.Add(eventIdLabel);

                content.Children.Add(statusStack);

                var dateTimeStack = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };

                var dateLabel = new Label { FontSize = 14 };
                dateLabel.Style = FindResource("LabelMain") as Style;
                dateLabel.SetBinding(Label.TextProperty, new Binding("DisplayedDate"));
                dateTimeStack.Children.Add(dateLabel);

                // EndAndExpand takes up the remaining horizontal space and pushes the time to the
                // right edge, opposite the date. The status row above uses the same layout for the
                // event id.
                var timeOfDayLabel = new Label { FontSize = 14, HorizontalOptions = LayoutOptions.EndAndExpand };
                timeOfDayLabel.Style = FindResource("LabelMain") as Style;
                timeOfDayLabel.SetBinding(Label.TextProperty, new Binding("DisplayedTime"));
                dateTimeStack.Children.Add(timeOfDayLabel);

                content.Children.Add(dateTimeStack);

                card.Content = content;
                return card;
            }

            /// <summary>
            /// The first match wins. Each entry in parentValues is checked in order, and it counts
            /// only if it is an IResourcesProvider whose resources have already been created and
            /// contain the key. If nothing matches, the application-level resources are tried, and
            /// if there is no match there either, the result is null.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        // The IsResourcesCreated check comes before the Resources access, so a
                        // provider with no dictionary yet is skipped rather than read.
                        if (parent is IResourcesProvider provider && provider.IsResourcesCreated
                            && provider.Resources.TryGetValue(key, out var value))
                        {
                            return value;
                        }
                    }
                }

                // Application.Current is checked for null first, so with no running application
                // the lookup returns null instead of throwing.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                {
                    return appValue;
                }

                return null;
            }
        }
    }
}
