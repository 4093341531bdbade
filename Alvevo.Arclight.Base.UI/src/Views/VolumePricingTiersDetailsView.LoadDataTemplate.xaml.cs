/*
 * Builds the data template for rows listing one volume pricing tier. Each row is a grid with a
 * thin full-width separator on top, then a threshold label, a 1-unit vertical divider and a price
 * label. The two text columns share the remaining width equally. All text comes from bindings to
 * the row's binding context, named after the item view model's properties.
 */
namespace Alvevo.Arclight.Base.UI.Views
{
    using global::Alvevo.Arclight.Base.Core.ItemViewModels;
    using Alvevo.Arclight.Base.UI.Elements;
    using Alvevo.Arclight.Base.UI.Resources;
    using Syncfusion.ListView.XForms;
    using Xamarin.CommunityToolkit.Markup;
    using Xamarin.CommunityToolkit.UI.Views;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using static Xamarin.CommunityToolkit.Markup.GridRowsColumns;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VolumePricingTiersDetailsView : ContentView
    {
        // Methods.
        #region
        private DataTemplate LoadDataTemplate()
        {
            // The factory lambda runs once per realised row, so every item gets its own grid and
            // child views instead of sharing one instance.
            return new DataTemplate(() =>
            {
                // Row 0 is one unit high to hold the separator; row 1 sizes to its content.
                var detailedLayout = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ColumnDefinitions = Columns.Define(Star, 1, Star),
                    RowDefinitions = Rows.Define(1, Auto)
                };

                // Spanning all three columns lets the separator run under the divider column too,
                // so rows are divided edge to edge.
                detailedLayout.Children.Add(
                    new BoxView
                    {
                        Style = (Style)Resources["Separator"]
                    }
                    .Row(0)
                    .ColumnSpan(3));

                detailedLayout.Children.Add(
                    new Label
                    {
                        FormattedText = new FormattedString
                        {
                            Spans =
                            {
                                new Span
                                {
                                    // No space is inserted after the sign, so a bound string of
                                    // "10 pcs" renders as " ≥10 pcs".
                                    Text = " ≥"
                                },
                                new Span()
                                    .Bind(
                                        Span.TextProperty,
                                        nameof(VolumePricingItemViewModel.ConditionValueUnitString)),
                            },
                        },
                        Style = (Style)Resources["LabelSecondary"],
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center
                    }
                    .Row(1)
                    .Column(0));

                // Column 1 is one unit wide, so this divider fills exactly the gap between the
                // threshold and the price.
                detailedLayout.Children.Add(
                    new BoxView
                    {
                        Style = (Style)Resources["VerticalSeparator"]
                    }
                    .Row(1)
                    .Column(1));
                // Both prices and the include-tax flag are bound, leaving the choice of which
                // price to show to the label itself.
                detailedLayout.Children.Add(
                    new PriceLabel
                    {
                        Style = (Style)Resources["LabelCatalogUOM"],
                        TextColor = (Color)Resources["DarkSuccessColor"]
                    }
                    .Row(1)
                    .Column(2)
                    .Bind(
                        PriceLabel.CurrencySymbolProperty,
                        nameof(VolumePricingItemViewModel.CurrencySymbol))
                    .Bind(
                        PriceLabel.ShouldIncludeTaxProperty,
                        nameof(
                            VolumePricingItemViewModel.ShouldDisplayPriceInclusiveOfTax))
                    .Bind(
                        PriceLabel.TaxExclusivePriceProperty,
                        nameof(VolumePricingItemViewModel.TaxExclusiveUnitPrice))
                    .Bind(
                        PriceLabel.TaxInclusivePriceProperty,
                        nameof(VolumePricingItemViewModel.TaxInclusiveUnitPrice)));

                // The grid becomes the row's root view.
                return detailedLayout;
            });
        }
        #endregion
    }
}
