/*
 * Builds one pricing-tier row in code. The row is a grid: its first row is a one-unit-high
 * separator spanning all three columns, and its second row holds a condition label, a one-unit
 * vertical divider and a price label. Each call creates a fresh element tree. None of the bindings
 * set a source, so they resolve against whatever binding context the returned grid is given.
 */
using Alvevo.Arclight.Base.UI.Elements;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class VolumePricingTiersDetailsView
    {
        private sealed partial class PricingTierTemplateLoader
        {
            /// <summary>
            /// Returns the new grid typed only as object, so callers get no typed access to its
            /// children.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The two star columns share the remaining width equally around the fixed 1.0
                // divider column. Zero row and column spacing keeps both separators flush against
                // the content.
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = 1.0 }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } },
                    ColumnSpacing = 0.0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = 1.0 }, new RowDefinition { Height = GridLength.Auto } },
                    RowSpacing = 0.0
                };

                var separator = new BoxView();
                Grid.SetRow(separator, 0);
                Grid.SetColumnSpan(separator, 3);
                // Styles are set as dynamic resources, so a later change to the named resource
                // still restyles the existing element.
                separator.SetDynamicResource(VisualElement.StyleProperty, "Separator");
                grid.Children.Add(separator);

                var conditionLabel = new Label();
                Grid.SetRow(conditionLabel, 1);
                Grid.SetColumn(conditionLabel, 0);
                conditionLabel.HorizontalTextAlignment = TextAlignment.Center;
                conditionLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSecondary");
                conditionLabel.VerticalOptions = LayoutOptions.Center;
                var conditionText = new FormattedString();
                // A fixed prefix span is followed by a bound span. For example, a
                // ConditionValueUnitString of "10 pcs" renders as " ≥10 pcs".
                conditionText.Spans.Add(new Span { Text = " ≥" });
                var unitSpan = new Span();
                unitSpan.SetBinding(Span.TextProperty, new Binding("ConditionValueUnitString"));
                conditionText.Spans.Add(unitSpan);
                conditionLabel.FormattedText = conditionText;
                grid.Children.Add(conditionLabel);

                var verticalSeparator = new BoxView();
                Grid.SetRow(verticalSeparator, 1);
                Grid.SetColumn(verticalSeparator, 1);
                verticalSeparator.SetDynamicResource(VisualElement.StyleProperty, "VerticalSeparator");
                grid.Children.Add(verticalSeparator);

                var priceLabel = new PriceLabel();
                Grid.SetRow(priceLabel, 1);
                Grid.SetColumn(priceLabel, 2);
                priceLabel.SetBinding(PriceLabel.CurrencySymbolProperty, new Binding("CurrencySymbol"));
                // Both prices and the tax flag are bound here, and PriceLabel decides what to show
                // from them.
                priceLabel.SetBinding(PriceLabel.ShouldIncludeTaxProperty, new Binding("ShouldDisplayPriceInclusiveOfTax"));
                priceLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelCatalogUOM");
                priceLabel.SetBinding(PriceLabel.TaxExclusivePriceProperty, new Binding("TaxExclusiveUnitPrice"));
                priceLabel.SetBinding(PriceLabel.TaxInclusivePriceProperty, new Binding("TaxInclusiveUnitPrice"));
                // This dynamic resource is set directly on TextColor, so it takes precedence over
                // any TextColor setter in the LabelCatalogUOM style.
                priceLabel.SetDynamicResource(Label.TextColorProperty, "DarkSuccessColor");
                grid.Children.Add(priceLabel);

                return grid;
            }
        }
    }
}
