/*
 * Builds, in code, the visual tree for one product row of the competitor pricing list: a header
 * grid with SKU, name and a bordered image, a row of reference price labels, a numeric price
 * editor led by a currency symbol, and a separator. Styles are looked up once at build time by a
 * local helper that searches the providers in parentValues, then the application resources, and
 * throws when a key is absent. Values set with SetDynamicResource instead follow later resource
 * changes. Item fields bind to the row's binding context, while the currency symbol comes from an
 * ancestor CompetitorPricingViewModel.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Elements;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages {
    public partial class CompetitorPricingPage : BaseContentPage<Alvevo.Arclight.Base.Core.ViewModels.CompetitorPricingViewModel> {
        private sealed partial class hl {
            /// <summary>
            /// Each call creates new elements, so every returned root is independent. Children are
            /// added in order, which sets the vertical stacking of the row.
            /// </summary>
            internal object LoadDataTemplate() {
                // The first match wins, so a key found in an enclosing provider hides the same key
                // in the application resources. Providers whose resources have not been created
                // are skipped.
                object StaticResource(string key) {
                    foreach (var parent in parentValues) {
                        if (parent is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                    // Application.Current can be null, and then the lookup falls through to the
                    // exception.
                    if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                        return appValue;
                    throw new XamlParseException($"StaticResource not found for key {key}");
                }

                // The symbol is read from the nearest ancestor whose BindingContext is a
                // CompetitorPricingViewModel, not from the row item, so the three elements using
                // it show the page-level symbol.
                Binding CurrencySymbolBinding() =>
                    new Binding("CurrencySymbol", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(CompetitorPricingViewModel)));

                var root = new StackLayout();
                // A style resolved here is fixed when the row is built, and later dictionary
                // changes do not reach it.
                root.Style = (Style)StaticResource("BaseStackLayout");
                root.Padding = new Thickness(16, 8, 16, 0);

                // Text sits in the star column and the image sits in the auto column; the SKU row
                // is above the name row, and zero spacing keeps them together.
                var productGrid = new Grid {
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions = {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    RowSpacing = 0
                };

                // The image spans both text rows in the right column, and the 12-unit left margin
                // keeps it clear of the labels.
                var imageBorder = new SfBorder();
                Grid.SetColumn(imageBorder, 1);
                Grid.SetRowSpan(imageBorder, 2);
                imageBorder.Style = (Style)StaticResource("SFBorderImage");
                imageBorder.BorderWidth = 0;
                imageBorder.Margin = new Thickness(12, 0, 0, 0);

                // The explicit 30 by 30 size is a local value, so it takes precedence over any
                // size setter in the FFImageSize style.
                var productImage = new CachedImage {
                    HeightRequest = 30,
                    WidthRequest = 30
                };
                productImage.Style = (Style)StaticResource("FFImageSize");
                productImage.SetBinding(CachedImage.SourceProperty, new Binding("ProductImage"));
                imageBorder.Content = productImage;
                productGrid.Children.Add(imageBorder);

                var skuLabel = new Label();
                Grid.SetColumn(skuLabel, 0);
                Grid.SetRow(skuLabel, 0);
                // A dynamic font size follows runtime changes to FontSizeMicro and, as a local
                // value, outranks a font size in LabelSecondary.
                skuLabel.SetDynamicResource(Label.FontSizeProperty, "FontSizeMicro");
                skuLabel.Style = (Style)StaticResource("LabelSecondary");
                skuLabel.SetBinding(Label.TextProperty, new Binding("ProductSku"));
                productGrid.Children.Add(skuLabel);

                var nameLabel = new Label { AutomationId = "textProductName" };
                Grid.SetColumn(nameLabel, 0);
                Grid.SetRow(nameLabel, 1);
                nameLabel.Style = (Style)StaticResource("LabelMain");
                nameLabel.SetBinding(Label.TextProperty, new Binding("ProductName"));
                productGrid.Children.Add(nameLabel);

                root.Children.Add(productGrid);

                var referencePriceLayout = new StackLayout();
                // When IsReferencePriceVisible is false, the whole price row is hidden, including
                // the strike-through and discount labels.
                referencePriceLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsReferencePriceVisible"));
                referencePriceLayout.Spacing = 4;
                referencePriceLayout.Orientation = StackOrientation.Horizontal;

                var referencePriceLabel = new PriceLabel { AutomationId = "textProductPrice" };
                referencePriceLabel.SetBinding(PriceLabel.CurrencySymbolProperty, CurrencySymbolBinding());
                referencePriceLabel.Style = (Style)StaticResource("LabelMain");
                referencePriceLabel.VerticalTextAlignment = TextAlignment.Center;
                referencePriceLabel.SetValue(PriceLabel.ShouldIncludeTaxProperty, false);
                // Both price properties bind to ReferencePrice, so whichever one the label reads,
                // it shows the same amount.
                referencePriceLabel.SetBinding(PriceLabel.TaxInclusivePriceProperty, new Binding("ReferencePrice"));
                referencePriceLabel.SetBinding(PriceLabel.TaxExclusivePriceProperty, new Binding("ReferencePrice"));

                // With a OneTime binding the flag is read only when the binding context is
                // applied, so a later change to IsReferencePriceDiscounted does not recolor the
                // price.
                var discountedTrigger = new DataTrigger(typeof(Label)) {
                    Binding = new Binding("IsReferencePriceDiscounted", BindingMode.OneTime),
                    Value = "True"
                };
                discountedTrigger.Setters.Add(new Setter {
                    Property = Label.TextColorProperty,
                    Value = StaticResource("DangerColor")
                });
                referencePriceLabel.Triggers.Add(discountedTrigger);
                referencePriceLayout.Children.Add(referencePriceLabel);

                // The struck-through price shows ReferencePrice too (the tax flag is off, so it
                // reads the tax-exclusive price). It is shown only while IsReferencePriceDiscounted
                // is true.
                var originalPriceLabel = new PriceLabel();
                originalPriceLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsReferencePriceDiscounted"));
                originalPriceLabel.SetBinding(PriceLabel.CurrencySymbolProperty, CurrencySymbolBinding());
                originalPriceLabel.SetBinding(PriceLabel.TaxExclusivePriceProperty, new Binding("ReferencePrice"));
                // The fixed font size of 10 is a local value and wins over any font size in
                // LabelSecondary.
                originalPriceLabel.FontSize = 10;
                originalPriceLabel.Style = (Style)StaticResource("LabelSecondary");
                originalPriceLabel.TextDecorations = TextDecorations.Strikethrough;
                originalPriceLabel.VerticalTextAlignment = TextAlignment.Center;
                referencePriceLayout.Children.Add(originalPriceLabel);

                var discountLabel = new Label();
                discountLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsReferencePriceDiscounted"));
                discountLabel.Style = (Style)StaticResource("LabelSecondary");
                // This label's color is a dynamic resource, while the trigger above uses a value
                // looked up once at build time.
                discountLabel.SetDynamicResource(Label.TextColorProperty, "DangerColor");
                discountLabel.Text = "-10%";
                referencePriceLayout.Children.Add(discountLabel);

                root.Children.Add(referencePriceLayout);

                // Two equal star columns with the input placed in column 1 give the editor the
                // right half of the row and leave the left half empty.
                var priceGrid = new Grid {
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    RowDefinitions = {
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                var priceInputLayout = new SfTextInputLayout();
                Grid.SetColumn(priceInputLayout, 1);
                priceInputLayout.VerticalOptions = LayoutOptions.Center;
                priceInputLayout.OutlineCornerRadius = 4;
                // The currency symbol is drawn inside the outline, ahead of the typed value.
                priceInputLayout.LeadingViewPosition = ViewPosition.Inside;
                priceInputLayout.Style = (Style)StaticResource("InputLayoutEditor");

                var currencyLabel = new Label();
                currencyLabel.VerticalTextAlignment = TextAlignment.Center;
                currencyLabel.SetBinding(Label.TextProperty, CurrencySymbolBinding());
                currencyLabel.VerticalOptions = LayoutOptions.Center;
                currencyLabel.SetDynamicResource(Label.TextColorProperty, "Gray-400");
                priceInputLayout.LeadingView = currencyLabel;

                // The numeric keyboard only changes the on-screen keyboard, so Price still
                // receives whatever string is typed or pasted.
                var priceEditor = new Editor {
                    AutomationId = "fieldProductPrice",
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0),
                    Keyboard = Keyboard.Numeric
                };
                // Editor.Text binds two-way by default, so edits are written back to Price on the
                // row item.
                priceEditor.SetBinding(Editor.TextProperty, new Binding("Price"));
                priceEditor.SetDynamicResource(Editor.FontSizeProperty, "DefaultFontSize");
                priceInputLayout.InputView = priceEditor;

                priceGrid.Children.Add(priceInputLayout);
                root.Children.Add(priceGrid);

                var separator = new BoxView { Margin = new Thickness(0, 4, 0, 0) };
                separator.Style = (Style)StaticResource("Separator");
                root.Children.Add(separator);

                // The root is returned as an object so the caller can use it as the content that
                // the data template creates for each item.
                return root;
            }
        }
    }
}
