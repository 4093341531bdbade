/*
 * Builds one row of a volume pricing table in code, for use as a data template. A three-column
 * grid holds a full-width separator line on top. Below it sit a quantity label, a thin vertical
 * divider and a price label. Text and prices come from bindings to the row's item, and styles and
 * the price color come from application-wide resources through GetResource.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.UI.Elements;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class VolumePricingTiersDetailsView : ContentView
    {
        private sealed partial class TierRowTemplate
        {
            internal object LoadDataTemplate()
            {
                // The two star columns split the width equally around a 1-unit middle column. Row
                // 0 is 1 unit high for the separator, and row 1 sizes to its content. Zero spacing
                // lets the lines meet the cell edges.
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = 1 },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    ColumnSpacing = 0d,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = 1 },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    RowSpacing = 0d
                };

                var separator = new BoxView();
                Grid.SetRow(separator, 0);
                // Spanning all three columns makes the separator run the full width of the row.
                Grid.SetColumnSpan(separator, 3);
                separator.Style = GetResource<Style>("Separator");
                grid.Children.Add(separator);

                var quantityLabel = new Label
                {
                    AutomationId = "textVolumePricingTableQuantity",
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(quantityLabel, 1);
                Grid.SetColumn(quantityLabel, 0);
                quantityLabel.Style = GetResource<Style>("LabelSecondary");
                quantityLabel.VerticalOptions = LayoutOptions.Center;

                var quantityText = new FormattedString();
                // The first span is fixed text, so a ConditionValue of 10 shows as " ≥10".
                quantityText.Spans.Add(new Span { Text = " ≥" });
                var conditionSpan = new Span();
                // Binding paths are relative, so they resolve against each row's BindingContext,
                // expected to be a VolumePricingItemViewModel.
                conditionSpan.SetBinding(Span.TextProperty, nameof(VolumePricingItemViewModel.ConditionValue));
                quantityText.Spans.Add(conditionSpan);
                quantityLabel.FormattedText = quantityText;
                grid.Children.Add(quantityLabel);

                // The divider sits in the 1-unit middle column between quantity and price.
                var divider = new BoxView { Margin = new Thickness(0d) };
                Grid.SetRow(divider, 1);
                Grid.SetColumn(divider, 1);
                divider.Style = GetResource<Style>("VerticalSeparator");
                divider.VerticalOptions = LayoutOptions.Center;
                grid.Children.Add(divider);

                var priceLabel = new PriceLabel { AutomationId = "textVolumePricingTablePrice" };
                Grid.SetRow(priceLabel, 1);
                Grid.SetColumn(priceLabel, 2);
                priceLabel.SetBinding(PriceLabel.CurrencySymbolProperty, nameof(VolumePricingItemViewModel.CurrencySymbol));
                // Both unit prices are bound alongside the tax flag and the currency symbol.
                priceLabel.SetBinding(PriceLabel.ShouldIncludeTaxProperty, nameof(VolumePricingItemViewModel.ShouldDisplayPriceInclusiveOfTax));
                priceLabel.Style = GetResource<Style>("LabelCatalogUOM");
                priceLabel.SetBinding(PriceLabel.TaxExclusivePriceProperty, nameof(VolumePricingItemViewModel.TaxExclusiveUnitPrice));
                priceLabel.SetBinding(PriceLabel.TaxInclusivePriceProperty, nameof(VolumePricingItemViewModel.TaxInclusiveUnitPrice));
                // This is set after Style, and a local value overrides the style's color.
                priceLabel.TextColor = GetResource<Color>("DarkSuccessColor");
                grid.Children.Add(priceLabel);

                return grid;
            }

            /// <summary>
            /// Reads from Application.Current.Resources, so it needs a running application with
            /// these keys loaded, and the cast fails if the stored value is not a T.
            /// </summary>
            private static T GetResource<T>(string key)
            {
                return (T)Application.Current.Resources[key];
            }
        }
    }
}
