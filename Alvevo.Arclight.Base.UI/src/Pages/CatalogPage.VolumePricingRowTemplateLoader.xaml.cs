/*
 * Builds the visual tree for one volume-pricing row: a horizontal StackLayout holding a fixed " ≥"
 * label, a label bound to the condition's value and unit text, and a PriceLabel bound to the
 * currency, the tax flag and both unit prices. Styles are looked up like static resources:
 * parentValues first, in order, then the application's resources.
 */
namespace Alvevo.Arclight.Base.UI.Pages {
    using System.Collections.Generic;
    using global::Xamarin.Forms;
    using Alvevo.Arclight.Base.UI.Elements;
    
    
    public partial class CatalogPage : BaseContentPage<Alvevo.Arclight.Base.Core.ViewModels.CatalogViewModel> {
        private sealed partial class DataTemplateLoaders {
            
            internal sealed partial class VolumePricingRowTemplate {
                // The ancestors (nearest first) whose resources FindStyle looks in before the application's.
                internal object[] parentValues = new object[0];

                
                /// <summary>
                /// Each call builds a new tree. The binding paths are relative, so they resolve
                /// against whatever BindingContext the row inherits from its container.
                /// </summary>
                internal object LoadDataTemplate() {
                    var row = new StackLayout {
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 0D
                    };
                    // Grow 1 is an attached value that only a FlexLayout parent reads. It lets the
                    // row take up spare space along the flex axis.
                    FlexLayout.SetGrow(row, 1F);

                    var thresholdLabel = new Label();
                    // The row's Spacing is 0, so these paddings alone make the gaps: 4 after the "
                    // ≥" sign and the condition text, and 4 before the price.
                    thresholdLabel.Padding = new Thickness(0D, 0D, 4D, 0D);
                    thresholdLabel.Style = FindStyle("LabelCatalogUOM");
                    thresholdLabel.Text = " ≥";
                    row.Children.Add(thresholdLabel);

                    var conditionLabel = new Label();
                    conditionLabel.Padding = new Thickness(0D, 0D, 4D, 0D);
                    conditionLabel.Style = FindStyle("LabelCatalogUOM");
                    conditionLabel.SetBinding(Label.TextProperty, "ConditionValueUnitString");
                    row.Children.Add(conditionLabel);

                    var priceLabel = new PriceLabel();
                    priceLabel.Padding = new Thickness(4D, 0D, 0D, 0D);
                    priceLabel.SetBinding(PriceLabel.CurrencySymbolProperty, "CurrencySymbol");
                    priceLabel.SetBinding(PriceLabel.ShouldIncludeTaxProperty, "ShouldDisplayPriceInclusiveOfTax");
                    priceLabel.Style = FindStyle("LabelCatalogUOM");
                    priceLabel.SetBinding(PriceLabel.TaxExclusivePriceProperty, "TaxExclusiveUnitPrice");
                    priceLabel.SetBinding(PriceLabel.TaxInclusivePriceProperty, "TaxInclusiveUnitPrice");
                    row.Children.Add(priceLabel);

                    return row;
                }

                private Style FindStyle(string key) {
                    object value;
                    // The first match wins, so a nearer ancestor's style hides the same key
                    // further out. With the default empty array, lookup goes straight to the
                    // application.
                    foreach (var parent in parentValues) {
                        var element = parent as VisualElement;
                        if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out value)) {
                            // A resource stored under the key that isn't a Style makes this cast
                            // throw.
                            return (Style)value;
                        }
                    }
                    var application = Application.Current;
                    if (application != null && application.Resources != null && application.Resources.TryGetValue(key, out value)) {
                        return (Style)value;
                    }
                    // This is reached when no ancestor has the key and either Application.Current
                    // is null or it lacks the key too.
                    throw new KeyNotFoundException($"StaticResource not found for key {key}");
                }
            }
        }
    }
}
