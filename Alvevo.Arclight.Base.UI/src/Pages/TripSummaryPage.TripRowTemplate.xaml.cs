/*
 * Builds, in code, the item template for trip summary rows: a white vertical stack that holds a
 * two-column grid and then a separator line. The grid's top row shows a localized trip ID caption
 * with the bound TripID, and opposite it a small colored dot and the status text. Its second row
 * shows the formatted start date, and opposite it the currency symbol, the amount and an icon.
 * Styles and colors are read from the page's Resources each time a row is built, so those keys
 * must exist by then. Translate supplies both the caption and the status strings that the dot's
 * triggers compare against.
 */
using System;
using Alvevo.Arclight.Base.Core.Models.Alvevo.TripSummary;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class TripSummaryPage : BaseContentPage<TripSummaryViewModel>
    {
        /// <summary>
        /// The cast throws InvalidCastException if ProvideValue returns something other than a
        /// string; a null result casts to null.
        /// </summary>
        private static string Translate(string key)
        {
            // No service provider is passed, so this only works while the extension resolves Text
            // without one.
            return (string)new UI.Resources.TranslateExtension { Text = key }.ProvideValue(null);
        }

        /// <summary>
        /// The factory lambda runs for each row the template creates, so each row gets its own
        /// controls and bindings, and every binding path resolves against that row's
        /// BindingContext.
        /// </summary>
        private DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                StackLayout stackLayout = new StackLayout
                {
                    Padding = new Thickness(16, 8, 16, 0),
                    Orientation = StackOrientation.Vertical,
                    Spacing = 8,
                    BackgroundColor = Color.White,
                };

                Grid grid = new Grid
                {
                    ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("*, Auto"),
                    RowSpacing = 0,
                };

                // With no row or column set, this label sits in row 0, column 0.
                Label tripDetailId = new Label
                {
                    Style = (Style)Resources["LabelMain"],
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };

                // The text is built from three spans: the translated caption, a space, then the
                // bound TripID. With a TripID of 42, the label reads the caption followed by "
                // 42".
                FormattedString formattedString = new FormattedString();
                formattedString.Spans.Add(new Span
                {
                    Text = Translate("TripID"),
                });
                formattedString.Spans.Add(new Span
                {
                    Text = " ",
                });
                Span tripIdSpan = new Span();
                tripIdSpan.SetBinding(Span.TextProperty, new Binding("TripID"));
                formattedString.Spans.Add(tripIdSpan);

                tripDetailId.FormattedText = formattedString;
                grid.Children.Add(tripDetailId);

                StackLayout stackLayoutStatus = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.End,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };
                // Places the status group in row 0, column 1, right-aligned opposite the ID.
                Grid.SetColumn(stackLayoutStatus, 1);

                // A 6 by 6 frame with corner radius 3 draws as a circle. No background is set
                // outside the triggers, so a status that matches neither string leaves the Frame's
                // default background.
                stackLayoutStatus.Children.Add(new Frame
                {
                    Padding = new Thickness(0),
                    CornerRadius = 3f,
                    HasShadow = false,
                    HeightRequest = 6,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 6,
                    Triggers =
                    {
                        new DataTrigger(typeof(Frame))
                        {
                            // The trigger compares Status with the translated text, so Status must
                            // hold that exact localized string and not the untranslated key.
                            Binding = new Binding("Status"),
                            Value = Translate("Ongoing"), // status text
                            Setters =
                            {
                                new Setter {Property = Frame.BackgroundColorProperty, Value = (Color)Resources["PrimaryColor"]}
                            }
                        },
                        new DataTrigger(typeof(Frame))
                        {
                            Binding = new Binding("Status"),
                            Value = Translate("Ended"),  // status text
                            Setters =
                            {
                                new Setter {Property = Frame.BackgroundColorProperty, Value = (Color)Resources["DarkSuccessColor"]}

                            }
                        },
                    }
                });

                Label lblTripStatus = new Label
                {
                    Style = (Style)Resources["LabelSecondary"],
                    FontSize = 10,
                    HorizontalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.End
                };

                // The same Status text shown beside the dot.
                lblTripStatus.SetBinding(Label.TextProperty, new Binding("Status"));

                stackLayoutStatus.Children.Add(lblTripStatus);
                grid.Children.Add(stackLayoutStatus);

                // Start trip date
                Label startTripDateTimeLabel = new Label
                {
                    Style = (Style)Resources["LabelSecondary"],
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                };
                // Row 1 and the default column 0, so the date sits under the ID.
                Grid.SetRow(startTripDateTimeLabel, 1);

                // The format gives a two-digit day, the full month name, a four-digit year, then a
                // 12-hour time with an AM/PM designator; month names and designators follow the
                // current culture.
                startTripDateTimeLabel.SetBinding(Label.TextProperty, new Binding("StartTripDateTime", stringFormat: "{0:dd MMMM yyyy, h:mm tt}"));
                grid.Children.Add(startTripDateTimeLabel);

                StackLayout stackLayoutAmount = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.End,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 8
                };
                // Row 1, column 1: the bottom-right cell, under the status.
                Grid.SetColumn(stackLayoutAmount, 1);
                Grid.SetRow(stackLayoutAmount, 1);

                Label tripTotalAmountLabel = new Label
                {
                    Style = (Style)Resources["LabelMain"],
                    VerticalOptions = LayoutOptions.Center,
                };

                FormattedString formattedStringAmount = new FormattedString();
                Span currencySymbolSpan = new Span();
                currencySymbolSpan.SetBinding(Span.TextProperty, new Binding("CurrencySymbol"));
                formattedStringAmount.Spans.Add(currencySymbolSpan);
                formattedStringAmount.Spans.Add(new Span
                {
                    Text = " ",
                });
                Span totalTripAmountSpan = new Span();
                // "0.00" always shows two decimals, so 12.5 shows as "12.50" and 3.456 as "3.46".
                // After the symbol span and the space, the label reads like "$ 12.50".
                totalTripAmountSpan.SetBinding(Span.TextProperty, new Binding("TotalTripAmount", stringFormat: "{0:0.00}"));
                formattedStringAmount.Spans.Add(totalTripAmountSpan);

                tripTotalAmountLabel.FormattedText = formattedStringAmount;

                stackLayoutAmount.Children.Add(tripTotalAmountLabel);

                Label lblIcon = new Label
                {
                    FontSize = 18,
                    Style = (Style)Resources["IconFontArclight"],
                };

                // The code point is drawn with the font that the IconFontArclight style selects.
                lblIcon.Text = "\uE85C";
                stackLayoutAmount.Children.Add(lblIcon);
                grid.Children.Add(stackLayoutAmount);
                // The grid is added before the separator so that the line renders beneath it.
                stackLayout.Children.Add(grid);

                // The outer stack has no bottom padding, so this top margin and the stack's
                // spacing set the gap between the amount row and the line.
                BoxView lineSeparatorBoxView = new BoxView
                {
                    Margin = new Thickness(0, 4, 0, 0),
                    Style = (Style)Resources["Separator"]
                };
                stackLayout.Children.Add(lineSeparatorBoxView);

                return stackLayout;
            });
        }
    }
}
