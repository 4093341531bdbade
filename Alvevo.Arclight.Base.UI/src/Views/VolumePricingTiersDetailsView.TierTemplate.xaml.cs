/*
 * Builds in code the visual row for one volume pricing tier: a two-row grid with a full-width
 * separator on top, then a threshold label, a thin vertical divider and a price label side by
 * side. All texts and prices come from bindings resolved by property name against the row's
 * binding context, and styles and colours are looked up as dynamic resources so they follow
 * resource changes at runtime.
 */
using Alvevo.Arclight.Base.UI.Elements;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views {
    public partial class VolumePricingTiersDetailsView : ContentView {

        private sealed class TierTemplate {
            internal object LoadDataTemplate() {
                // The two star columns split the free width equally around a middle column exactly
                // one unit wide for the divider, and zero spacing keeps the separators flush with
                // the cells.
                var grid = new Grid {
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = new GridLength(1) },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    ColumnSpacing = 0d,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions = {
                        new RowDefinition { Height = new GridLength(1) },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    RowSpacing = 0d
                };

                var saveButtonSeparator = new BoxView();
                saveButtonSeparator.SetValue(Grid.RowProperty, 0);
                // Spanning all three columns stretches the top separator across the whole row
                // width.
                saveButtonSeparator.SetValue(Grid.ColumnSpanProperty, 3);
                saveButtonSeparator.SetDynamicResource(VisualElement.StyleProperty, "Separator");
                grid.Children.Add(saveButtonSeparator);

                var digitLabel = new Label();
                digitLabel.SetValue(Grid.RowProperty, 1);
                digitLabel.SetValue(Grid.ColumnProperty, 0);
                digitLabel.HorizontalTextAlignment = TextAlignment.Center;
                digitLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSecondary");
                digitLabel.VerticalOptions = LayoutOptions.Center;
                var formattedText = new FormattedString();
                // Fixed prefix before the bound span, so a condition text of "10 kg" renders as "
                // ≥10 kg".
                formattedText.Spans.Add(new Span { Text = " ≥" });
                var conditionSpan = new Span();
                conditionSpan.SetBinding(Span.TextProperty, new Binding("ConditionValueUnitString"));
                formattedText.Spans.Add(conditionSpan);
                digitLabel.FormattedText = formattedText;
                grid.Children.Add(digitLabel);

                var quantityViewSeparator = new BoxView();
                quantityViewSeparator.SetValue(Grid.RowProperty, 1);
                quantityViewSeparator.SetValue(Grid.ColumnProperty, 1);
                quantityViewSeparator.SetDynamicResource(VisualElement.StyleProperty, "VerticalSeparator");
                grid.Children.Add(quantityViewSeparator);

                var unitAmountLabel = new PriceLabel();
                unitAmountLabel.SetValue(Grid.RowProperty, 1);
                unitAmountLabel.SetValue(Grid.ColumnProperty, 2);
                unitAmountLabel.SetBinding(PriceLabel.CurrencySymbolProperty, new Binding("CurrencySymbol"));
                unitAmountLabel.SetBinding(PriceLabel.ShouldIncludeTaxProperty, new Binding("ShouldDisplayPriceInclusiveOfTax"));
                unitAmountLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelCatalogUOM");
                unitAmountLabel.SetBinding(PriceLabel.TaxExclusivePriceProperty, new Binding("TaxExclusiveUnitPrice"));
                unitAmountLabel.SetBinding(PriceLabel.TaxInclusivePriceProperty, new Binding("TaxInclusiveUnitPrice"));
                // Set directly on the label, this colour overrides any text colour the style
                // supplies.
                unitAmountLabel.SetDynamicResource(Label.TextColorProperty, "DarkSuccessColor");
                grid.Children.Add(unitAmountLabel);

                // Each call builds a new grid, so no controls are shared between rows.
                return grid;
            }
        }
    }
}
