/*
 * Builds in code the view tree for one list row describing a priced document line. The row has a
 * header with the document date, type and number, and under it a strip of three columns: the
 * discounted unit price, the ordered quantity with its unit, and the line total. A copy icon can
 * appear at the right edge. LoadDataTemplate creates every control afresh on each call and binds
 * each one by property name against whatever binding context the row is given. Styles, colors and
 * converters come from Application.Current.Resources, which must already hold every key used here;
 * the method keeps nothing in fields.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Syncfusion.ListView.XForms;

using Alvevo.Arclight.Base.Core.Icons;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Elements;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.Views;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class PricePage : BaseContentPage<PriceViewModel>
    {
        private sealed partial class PriceItemTemplate
        {
            /// <summary>
            /// Returns a new StackLayout on every call, so no two rows ever share a control; the
            /// locals below exist only so their bindings can be set before they are placed in the
            /// nested initializers. Each resource lookup indexes the application dictionary
            /// directly and casts the result. A missing key, or a resource of another type,
            /// therefore throws while the row is being built rather than when data arrives.
            /// </summary>
            internal object LoadDataTemplate ()
            {
                // The right margin of 4 keeps the date apart from the type and number label that
                // follows it in the same horizontal stack.
                var documentDateLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["LabelMain"],
                    Margin = new Thickness(0, 0, 4, 0),
                    AutomationId = "textDocumentDate"
                };
                // The binding has no Source, so it reads DocumentDate from the row's binding
                // context and passes it through the DateConverter resource before display.
                documentDateLabel.SetBinding(Label.TextProperty, new Binding("DocumentDate", converter: (IValueConverter)Application.Current.Resources["DateConverter"]));

                // The document type and number are Spans rather than Labels because they share one
                // FormattedString with a literal " | " between them. For example, a type value and
                // the number 1042 are rendered as one line of text of the form "type | 1042".
                var documentTypeSpan = new Span();
                documentTypeSpan.SetBinding(Span.TextProperty, new Binding("DocumentType", converter: (IValueConverter)Application.Current.Resources["PrettySlugConverter"]));

                // The number is shown as it is, with no converter, unlike the type span above.
                var documentNumberSpan = new Span();
                documentNumberSpan.SetBinding(Span.TextProperty, new Binding("DocumentNumber"));

                // Small caption that sits above the unit price in the first column of the price
                // strip.
                var discountLabel = new Label
                {
                    FontSize = 10,
                    Style = (Style)Application.Current.Resources["LabelSecondary"],
                    AutomationId = "textCompleteDiscount"
                };
                // IsDiscountVisible controls whether the caption is shown. A StackLayout leaves no
                // room for hidden children, so when it is false the unit price sits alone in the
                // column.
                discountLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDiscountVisible"));
                discountLabel.SetBinding(Label.TextProperty, new Binding("CompleteDiscountText"));

                // The unit price uses DangerColor for its text, which matches the DangerColor
                // accent bar placed beside it in the first column.
                var unitPriceLabel = new PriceLabel
                {
                    Style = (Style)Application.Current.Resources["LabelMain"],
                    AutomationId = "textUnitPrice",
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = (Color)Application.Current.Resources["DangerColor"]
                };
                // The symbol, the tax flag and both price properties all come from the same row
                // context. Here both price properties are fed from UnitPriceAfterDiscount.
                unitPriceLabel.SetBinding(PriceLabel.CurrencySymbolProperty, new Binding("CurrencySymbol"));
                unitPriceLabel.SetBinding(PriceLabel.ShouldIncludeTaxProperty, new Binding("ShouldDisplayPriceInclusiveOfTax"));
                unitPriceLabel.SetBinding(PriceLabel.TaxExclusivePriceProperty, new Binding("UnitPriceAfterDiscount"));
                unitPriceLabel.SetBinding(PriceLabel.TaxInclusivePriceProperty, new Binding("UnitPriceAfterDiscount"));

                // Quantity and unit are Spans so that they can be joined with a single space
                // inside one label, for example "12 PCS".
                var quantitySpan = new Span
                {
                    AutomationId = "textQuantity"
                };
                quantitySpan.SetBinding(Span.TextProperty, new Binding("Quantity"));

                var uomSpan = new Span
                {
                    AutomationId = "textUOM"
                };
                // UomCode is bound as it is, with no converter.
                uomSpan.SetBinding(Span.TextProperty, new Binding("UomCode"));

                // Mirrors the unit price label, but without a text color override and centered
                // vertically; it sits under the "Total" caption in the third column.
                var totalPriceLabel = new PriceLabel
                {
                    Style = (Style)Application.Current.Resources["LabelMain"],
                    AutomationId = "textTotalPrice",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                // As with the unit price, both price properties read the same member, Total, and
                // the tax flag comes from ShouldDisplayPriceInclusiveOfTax.
                totalPriceLabel.SetBinding(PriceLabel.CurrencySymbolProperty, new Binding("CurrencySymbol"));
                totalPriceLabel.SetBinding(PriceLabel.ShouldIncludeTaxProperty, new Binding("ShouldDisplayPriceInclusiveOfTax"));
                totalPriceLabel.SetBinding(PriceLabel.TaxExclusivePriceProperty, new Binding("Total"));
                totalPriceLabel.SetBinding(PriceLabel.TaxInclusivePriceProperty, new Binding("Total"));

                // Vertical separator drawn in the outer grid's Auto column, to the left of the
                // copy icon.
                var copySeparator = new BoxView
                {
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0),
                    Style = (Style)Application.Current.Resources["VerticalSeparator"]
                };
                // Both the separator and the icon follow CanCopy, so they are shown or hidden
                // together.
                copySeparator.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanCopy"));

                // The padding adds 8 on each side of the glyph. The -8 right margin pulls the
                // label back into the row's 16-unit right padding, so the glyph ends up closer to
                // the edge than the padding alone would allow.
                var copyIcon = new Label
                {
                    Padding = new Thickness(8, 0),
                    Margin = new Thickness(0, 0, -8, 0),
                    Style = (Style)Application.Current.Resources["IconFontArclight"],
                    Text = "\uE860"
                };
                copyIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanCopy"));

                // Outer vertical stack with no spacing: the content grid first, then a horizontal
                // separator inset by 16 on each side so that it lines up with the grid's
                // horizontal padding.
                return new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0,
                    Children =
                    {
                        new Grid
                        {
                            // 16 left and right, 8 top and bottom. The "*,Auto" string is parsed
                            // into two columns. Column 1 takes only the width its children need,
                            // and column 0 takes the rest.
                            Padding = new Thickness(16, 8),
                            ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("*,Auto"),
                            ColumnSpacing = 0,
                            RowSpacing = 0,
                            Children =
                            {
                                new StackLayout
                                {
                                    // Added without coordinates, so it lands in row 0, column 0.
                                    // It stacks the header line above the three-column price
                                    // strip.
                                    Children =
                                    {
                                        new StackLayout
                                        {
                                            // Horizontal header: the date label, then one
                                            // secondary-styled label that holds the type,
                                            // separator and number spans.
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing = 0,
                                            Children =
                                            {
                                                documentDateLabel,
                                                new Label
                                                {
                                                    Style = (Style)Application.Current.Resources["LabelSecondary"],
                                                    VerticalTextAlignment = TextAlignment.Center,
                                                    FormattedText = new FormattedString
                                                    {
                                                        Spans =
                                                        {
                                                            documentTypeSpan,
                                                            new Span
                                                            {
                                                                Text = " | "
                                                            },
                                                            documentNumberSpan
                                                        }
                                                    }
                                                }
                                            }
                                        },
                                        new Grid
                                        {
                                            ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("3*, 1.5*, 1.5*"),
                                            ColumnSpacing = 2,
                                            RowSpacing = 0,
                                            Children =
                                            {
                                                new BoxView
                                                {
                                                    // Added without coordinates, so it goes to column 0,
                                                    // the same cell as the unit price stack that
                                                    // follows. With 3* : 1.5* : 1.5* and two gaps of 2,
                                                    // a strip 304 wide gives 300 to split, which yields
                                                    // columns of 150, 75 and 75. The 3-wide bar is
                                                    // left-aligned, and the stack's 8 left padding keeps
                                                    // its text clear of the bar.
                                                    Margin = new Thickness(0, 0, 6, 0),
                                                    BackgroundColor = (Color)Application.Current.Resources["DangerColor"],
                                                    HorizontalOptions = LayoutOptions.Start,
                                                    Style = (Style)Application.Current.Resources["VerticalSeparator"],
                                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                                    WidthRequest = 3
                                                },
                                                new StackLayout
                                                {
                                                    Padding = new Thickness(8, 0, 0, 0),
                                                    Orientation = StackOrientation.Vertical,
                                                    Spacing = 0,
                                                    VerticalOptions = LayoutOptions.Center,
                                                    Children =
                                                    {
                                                        discountLabel,
                                                        unitPriceLabel
                                                    }
                                                },
                                                {
                                                    new BoxView
                                                    {
                                                        // Each { view, 1, 0 } initializer calls Grid's
                                                        // Add(view, left, top), which places the view in
                                                        // column 1, row 0. This bar uses DarkSuccessColor
                                                        // and marks the order column.
                                                        Margin = new Thickness(0, 0, 6, 0),
                                                        BackgroundColor = (Color)Application.Current.Resources["DarkSuccessColor"],
                                                        HorizontalOptions = LayoutOptions.Start,
                                                        Style = (Style)Application.Current.Resources["VerticalSeparator"],
                                                        VerticalOptions = LayoutOptions.Center,
                                                        WidthRequest = 3
                                                    },
                                                    1, 0
                                                },
                                                {
                                                    new StackLayout
                                                    {
                                                        // The left padding of 8 clears the 3-wide accent bar
                                                        // that shares this cell.
                                                        Padding = new Thickness(8, 0, 0, 0),
                                                        Orientation = StackOrientation.Vertical,
                                                        Spacing = 0,
                                                        VerticalOptions = LayoutOptions.Center,
                                                        Children =
                                                        {
                                                            new Label
                                                            {
                                                                // The caption is translated once, while the row is
                                                                // built, by calling ProvideValue directly. It is
                                                                // assigned as plain text, not bound, so it keeps the
                                                                // value it had at that moment.
                                                                FontSize = 10,
                                                                Style = (Style)Application.Current.Resources["LabelSecondary"],
                                                                Text = (string)new TranslateExtension { Text = "Order" }.ProvideValue(null)
                                                            },
                                                            new Label
                                                            {
                                                                Style = (Style)Application.Current.Resources["LabelMain"],
                                                                AutomationId = "textQuantityUOM",
                                                                FormattedText = new FormattedString
                                                                {
                                                                    Spans =
                                                                    {
                                                                        quantitySpan,
                                                                        new Span
                                                                        {
                                                                            Text = " "
                                                                        },
                                                                        uomSpan
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    },
                                                    1, 0
                                                },
                                                {
                                                    new BoxView
                                                    {
                                                        // Third accent bar, in column 2, using WarningColor;
                                                        // it is placed beside the total.
                                                        Margin = new Thickness(0, 0, 6, 0),
                                                        BackgroundColor = (Color)Application.Current.Resources["WarningColor"],
                                                        HorizontalOptions = LayoutOptions.Start,
                                                        Style = (Style)Application.Current.Resources["VerticalSeparator"],
                                                        VerticalOptions = LayoutOptions.FillAndExpand,
                                                        WidthRequest = 3
                                                    },
                                                    2, 0
                                                },
                                                {
                                                    new StackLayout
                                                    {
                                                        // Same layout as the order column: the left padding
                                                        // clears the bar, and the stack is centered
                                                        // vertically within the row.
                                                        Padding = new Thickness(8, 0, 0, 0),
                                                        Orientation = StackOrientation.Vertical,
                                                        Spacing = 0,
                                                        VerticalOptions = LayoutOptions.Center,
                                                        Children =
                                                        {
                                                            new Label
                                                            {
                                                                // Caption above the total price, translated once in
                                                                // the same way as the "Order" caption.
                                                                FontSize = 10,
                                                                Style = (Style)Application.Current.Resources["LabelSecondary"],
                                                                Text = (string)new TranslateExtension { Text = "Total" }.ProvideValue(null)
                                                            },
                                                            totalPriceLabel
                                                        }
                                                    },
                                                    2, 0
                                                }
                                            }
                                        }
                                    }
                                },
                                { copySeparator, 1, 0 },
                                { copyIcon, 1, 0 }
                            }
                        },
                        new BoxView
                        {
                            Margin = new Thickness(16, 0),
                            Style = (Style)Application.Current.Resources["Separator"]
                        }
                    }
                };
            }
        }
    }
}
