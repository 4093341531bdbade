/*
 * Builds in code the visual tree for one row of a catalog list, with every binding path taken from
 * CatalogItemViewModel property names, and returns it as a plain object. Each call to
 * LoadDataTemplate creates a fresh set of controls, so rows never share element instances. Every
 * style, color and converter is fetched through LookupTemplateResource, which checks the page's
 * resources before the application's. The row shows image, barcode, SKU, stock, name and prices in
 * an upper grid, then a quantity area. That area shows either an editable NumericUpDown or a
 * read-only label, depending on the parent composite's IsFlexiFreeComponent flag.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Elements;
using Alvevo.Arclight.Base.UI.Views;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class SelectCompositeComponentsPage : BaseContentPage<SelectCompositeComponentsViewModel>
    {
        private object LoadDataTemplate()
        {
            // Dotted binding path that walks from the row's context into its parent view model,
            // giving "CompositeViewModelParent.IsFlexiFreeComponent". Only the first segment is
            // checked by nameof, so renaming the second property will not be caught at compile
            // time.
            var flexiFreeComponentPath = nameof(CatalogItemViewModel.CompositeViewModelParent) + ".IsFlexiFreeComponent";

            // A (Style) cast of a null lookup result yields null, so a missing key leaves the
            // control with its default look; a resource of another type would throw
            // InvalidCastException.
            var productImage = new CachedImage
            {
                Style = (Style)LookupTemplateResource("FFImageSize"),
            };
            // OneTime reads the URL when the binding context is applied and ignores later
            // property-change notifications for it.
            productImage.SetBinding(CachedImage.SourceProperty, nameof(CatalogItemViewModel.ImageUrl), BindingMode.OneTime);

            var mainBorder = new SfBorder
            {
                Style = (Style)LookupTemplateResource("SFBorderImage"),
                Content = productImage,
            };
            // The path "IsImageVisible" is a string literal rather than nameof, so it is not
            // checked against the view model at compile time.
            mainBorder.SetBinding(VisualElement.IsVisibleProperty, "IsImageVisible", BindingMode.OneTime);
            // Spanning all three rows of the Auto-width column 1 places the image beside the text
            // block, name and price rows.
            Grid.SetRowSpan(mainBorder, 3);
            Grid.SetColumn(mainBorder, 1);

            var barcodeLabel = new Label
            {
                Style = (Style)LookupTemplateResource("LabelBarcode"),
            };
            barcodeLabel.SetBinding(Label.TextProperty, nameof(CatalogItemViewModel.Barcode));

            var mainBorder2 = new SfBorder
            {
                Style = (Style)LookupTemplateResource("SFBorderBarcode"),
                Content = barcodeLabel,
            };
            // Default binding mode here, so the barcode badge appears or disappears as HasBarcode
            // changes.
            mainBorder2.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.HasBarcode));

            var skuLabel = new Label
            {
                Style = (Style)LookupTemplateResource("LabelSKU"),
            };
            skuLabel.SetBinding(Label.TextProperty, nameof(CatalogItemViewModel.ProductSku), BindingMode.OneTime);

            var stockQuantityView = new StockQuantityView();
            // Rebinding BindingContext hands the nested stock view model to StockQuantityView, so
            // that control's own bindings resolve against it rather than against the row.
            stockQuantityView.SetBinding(BindableObject.BindingContextProperty, nameof(CatalogItemViewModel.ProductStockQuantityItemViewModel));

            // Wrap lets the barcode, SKU and stock items flow onto further lines when column 0 is
            // too narrow to hold them side by side.
            var flexLayout2 = new FlexLayout
            {
                AlignContent = FlexAlignContent.Start,
                AlignItems = FlexAlignItems.Start,
                JustifyContent = FlexJustify.Start,
                VerticalOptions = LayoutOptions.Center,
                Wrap = FlexWrap.Wrap,
                Children =
                {
                    mainBorder2,
                    skuLabel,
                    stockQuantityView,
                }
            };

            var productNameLabel = new Label
            {
                Style = (Style)LookupTemplateResource("LabelProductName"),
            };
            productNameLabel.SetBinding(Label.TextProperty, nameof(CatalogItemViewModel.ProductDisplayName), BindingMode.OneTime);
            Grid.SetRow(productNameLabel, 1);

            var productPriceLabel = new PriceLabel
            {
                AutomationId = "textProductPrice",
                Style = (Style)LookupTemplateResource("LabelProductPrice"),
            };
            productPriceLabel.SetBinding(PriceLabel.CurrencySymbolProperty, nameof(CatalogItemViewModel.CurrencySymbol));
            productPriceLabel.SetBinding(PriceLabel.ShouldIncludeTaxProperty, nameof(CatalogItemViewModel.ShouldDisplayPriceInclusiveOfTax));
            productPriceLabel.SetBinding(PriceLabel.TaxExclusivePriceProperty, nameof(CatalogItemViewModel.ProductUnitPrice));
            productPriceLabel.SetBinding(PriceLabel.TaxInclusivePriceProperty, nameof(CatalogItemViewModel.ProductTaxInclusiveUnitPrice));
            // While IsProductDiscounted matches "True", the setter overrides the styled text color
            // with DangerColor; when it stops matching, the trigger's setter no longer applies.
            productPriceLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding(nameof(CatalogItemViewModel.IsProductDiscounted)),
                Value = "True",
                Setters =
                {
                    new Setter
                    {
                        Property = Label.TextColorProperty,
                        Value = LookupTemplateResource("DangerColor"),
                    }
                }
            });

            // Shows the regular price struck through, next to the discount badge, so a discounted
            // row reads as current price, old price, then percentage.
            var regularPriceLabel = new PriceLabel
            {
                FontSize = 10,
                Style = (Style)LookupTemplateResource("LabelSecondary"),
                TextColor = (Color)LookupTemplateResource("Gray-500"),
                TextDecorations = TextDecorations.Strikethrough,
                VerticalTextAlignment = TextAlignment.Center,
            };
            regularPriceLabel.SetBinding(PriceLabel.CurrencySymbolProperty, nameof(CatalogItemViewModel.CurrencySymbol));
            regularPriceLabel.SetBinding(PriceLabel.ShouldIncludeTaxProperty, nameof(CatalogItemViewModel.ShouldDisplayPriceInclusiveOfTax));
            regularPriceLabel.SetBinding(PriceLabel.TaxExclusivePriceProperty, nameof(CatalogItemViewModel.ProductRegularPrice));
            regularPriceLabel.SetBinding(PriceLabel.TaxInclusivePriceProperty, nameof(CatalogItemViewModel.ProductTaxInclusiveRegularPrice));

            var discountPercentageSpan = new Span();
            discountPercentageSpan.SetBinding(Span.TextProperty, nameof(CatalogItemViewModel.ProductDiscountPercentage));

            var discountLabel = new Label
            {
                Style = (Style)LookupTemplateResource("LabelSecondary"),
                TextColor = (Color)LookupTemplateResource("DangerColor"),
                VerticalTextAlignment = TextAlignment.Center,
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span
                        {
                            // The three spans compose the badge text; for example,
                            // ProductDiscountPercentage 15 renders as "-15%".
                            Text = "-",
                        },
                        discountPercentageSpan,
                        new Span
                        {
                            Text = "%"
                        },
                    }
                },
            };

            var discountLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    regularPriceLabel,
                    discountLabel,
                }
            };
            // Both the old price and the badge are hidden when the item is not discounted, leaving
            // only the current price.
            discountLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsProductDiscounted));

            var priceLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    productPriceLabel,
                    discountLayout,
                }
            };
            // Hiding the whole price row when CanViewPrice is false also hides the discount
            // details nested inside it.
            priceLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.CanViewPrice));
            Grid.SetRow(priceLayout, 2);

            // Column 0 is Star and takes all width left over after the Auto column holding the
            // image. Children without Grid.SetRow default to row 0, column 0, which is where the
            // wrapper around the barcode, SKU and stock layout lands.
            var productGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                },
                RowSpacing = 1,
                Children =
                {
                    mainBorder,
                    new StackLayout
                    {
                        Children =
                        {
                            flexLayout2,
                        }
                    },
                    productNameLabel,
                    priceLayout,
                }
            };

            var quantityUpDown = new Views.NumericUpDown
            {
                AutomationId = "entryProductQuantity",
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            // Visible only when IsFlexiFreeComponent is false. If the converter key is missing,
            // the as cast yields null and the binding applies the raw flag, inverting this
            // behavior.
            quantityUpDown.SetBinding(VisualElement.IsVisibleProperty, new Binding(flexiFreeComponentPath,
                converter: LookupTemplateResource("InverseBoolConverter") as IValueConverter));
            // A minimum of 0 keeps the control from stepping the quantity below zero.
            quantityUpDown.SetValue(Views.NumericUpDown.MinimumValueProperty, 0m);
            quantityUpDown.SetBinding(Views.NumericUpDown.ValueProperty, nameof(CatalogItemViewModel.Quantity));

            var quantityLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    quantityUpDown,
                }
            };
            // Gives each row's container an id derived from its product name; for example, "Milk"
            // becomes "entryProductQuantity_ContainerMilk". Two products with the same display
            // name would share an id.
            quantityLayout.SetBinding(Element.AutomationIdProperty, new Binding(nameof(CatalogItemViewModel.ProductDisplayName),
                stringFormat: "entryProductQuantity_Container{0}"));

            var quantityLabel = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Style = (Style)LookupTemplateResource("EntryCatalog"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            // Uses the same path without the inverter, so for a boolean flag exactly one of the
            // up-down control and this read-only quantity label is visible.
            quantityLabel.SetBinding(VisualElement.IsVisibleProperty, flexiFreeComponentPath);
            quantityLabel.SetBinding(Label.TextProperty, nameof(CatalogItemViewModel.Quantity));

            // Outer row: 16 units of horizontal padding, the product grid, a two-column quantity
            // grid beneath it, then a separator line.
            return new StackLayout
            {
                Padding = new Thickness(16, 0),
                Spacing = 0,
                Children =
                {
                    new StackLayout
                    {
                        Spacing = 0,
                        Children =
                        {
                            productGrid,
                            new Grid
                            {
                                Margin = new Thickness(0, 8, 0, 0),
                                ColumnDefinitions =
                                {
                                    new ColumnDefinition { Width = GridLength.Star },
                                    new ColumnDefinition { Width = GridLength.Star },
                                },
                                RowSpacing = 0,
                                VerticalOptions = LayoutOptions.Center,
                                Children =
                                {
                                    new Grid
                                    {
                                        // This grid has no row or column definitions and its
                                        // children set no position, so the border, the up-down
                                        // layout and the label all overlap in one cell. The
                                        // border, added first, is drawn behind them as the input
                                        // frame. The grid itself sits in column 0 of its parent,
                                        // which is the left half of the width.
                                        ColumnSpacing = 0,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.End,
                                        Children =
                                        {
                                            new SfBorder
                                            {
                                                Style = (Style)LookupTemplateResource("SFBorderInputField"),
                                                Margin = new Thickness(0),
                                                Padding = new Thickness(0),
                                            },
                                            quantityLayout,
                                            quantityLabel,
                                        }
                                    }
                                }
                            },
                        }
                    },
                    new BoxView
                    {
                        Style = (Style)LookupTemplateResource("Separator"),
                        Margin = new Thickness(0, 10),
                    },
                }
            };
        }

        /// <summary>
        /// Resolves a resource key by checking the page's own Resources first and then the
        /// application's, so a page entry overrides an application entry with the same key.
        /// </summary>
        private object LookupTemplateResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // Application.Current can be null, and the null-conditional operator then skips the
            // application lookup.
            var applicationResources = Application.Current?.Resources;
            if (applicationResources != null && applicationResources.TryGetValue(key, out value))
            {
                return value;
            }

            // Callers handle this null differently: a Style cast gives null, an IValueConverter as
            // cast gives null, and a Color unboxing throws.
            return null;
        }
    }
}
