/*
 * Builds in code the row template for a wholesale product details list. Each row shows a badge,
 * the attribute name and option with a stock view, a tappable unit price that turns red when
 * discounted, a struck-through regular price with discount text, and a quantity stepper. Bindings
 * use property names from WholesaleLineItemViewModel against each row's context. The price-edit
 * command and the edit label's visibility come from the nearest ancestor whose context is a
 * WholesaleProductDetailsItemViewModel. Styles and colors are read from application resources each
 * time a row is built.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.XForms.Border;
using System;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WholesaleProductDetailsView : BaseContentView <WholesaleProductDetailsItemViewModel>
    {
        public WholesaleProductDetailsView ()
        {
            InitializeComponent ();
        }

        /// <summary>
        /// The factory passed to DataTemplate runs every time the template creates content, so each
        /// row gets its own controls and no instance is shared between rows.
        /// </summary>
        protected override DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                var volumePricingLabel = new Label
                {
                    FontSize = 10,
                    Style = Xamarin.Forms.Application.Current.Resources["LabelMain"] as Style,
                    Text = TextResources.VolumePricing,
                    TextColor = Color.White
                };

                // Starts hidden; the white 10-point label above is its only content.
                var volumePricingBorder = new SfBorder
                {
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["WarningColor"],
                    IsVisible = false,
                    Style = Xamarin.Forms.Application.Current.Resources["SFBorderBadge"] as Style,
                    Content = volumePricingLabel
                };

                var attributeOptionLabel = new Label
                {
                    Style = Xamarin.Forms.Application.Current.Resources["LabelMain"] as Style,
                    VerticalTextAlignment = TextAlignment.Center
                };

                // The attribute name is bound OneTime, so later changes to it do not reach the
                // span, while the option span follows changes. With name "Size" and option "L",
                // the label reads "Size - L".
                attributeOptionLabel.FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span().Bind(Span.TextProperty, nameof(WholesaleLineItemViewModel.DisplayAttributeName), BindingMode.OneTime),
                        new Span()
                        {
                            Text = " - "
                        },
                        new Span().Bind(Span.TextProperty, nameof(WholesaleLineItemViewModel.AttributeOption))
                    }
                };

                // Binding BindingContext to StockQuantity makes that object the source for every
                // binding inside StockQuantityView.
                var stockQuantity = new StockQuantityView() { AutomationId = "textWholesaleStockQuantity", VerticalOptions = LayoutOptions.Center }.Bind(BindingContextProperty, nameof(WholesaleLineItemViewModel.StockQuantity));

                var attributeOptionEditStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    Children =
                    {
                        attributeOptionLabel,
                        stockQuantity
                    }
                };

                // The tap command is found by walking up the visual tree to the first
                // WholesaleProductDetailsItemViewModel binding context. It is bound OneTime, so
                // the command is resolved once. The parameter "." passes the row's own binding
                // context to that command.
                var priceEditStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    GestureRecognizers =
                    {
                        new TapGestureRecognizer()
                            .Bind(TapGestureRecognizer.CommandProperty, "EditUnitPriceCommand", BindingMode.OneTime,
                                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext,
                                    typeof(WholesaleProductDetailsItemViewModel)))
                            .Bind(TapGestureRecognizer.CommandParameterProperty, ".")
                    }
                };

                // Visibility comes from the ancestor's IsEditUnitPriceVisible, read once, so later
                // changes to that flag do not show or hide this label.
                var labelQuantityEdit = new Label().Bind(IsVisibleProperty, "IsEditUnitPriceVisible", BindingMode.OneTime,
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(WholesaleProductDetailsItemViewModel)));
                labelQuantityEdit.Style = Xamarin.Forms.Application.Current.Resources["LabelPriceEdit"] as Style;

                priceEditStackLayout.Children.Add(labelQuantityEdit);

                // The label receives the currency symbol and tax flag here, and the tax-exclusive
                // and tax-inclusive unit prices below, so it has both values for either tax
                // setting.
                var productPrice = new Elements.PriceLabel { AutomationId = "textWholesaleProductPrice" }.Bind(Alvevo.Arclight.Base.UI.Elements.PriceLabel.CurrencySymbolProperty,
                                              nameof(WholesaleLineItemViewModel.CurrencySymbol))
                                          .Bind(Alvevo.Arclight.Base.UI.Elements.PriceLabel.ShouldIncludeTaxProperty,
                                              nameof(WholesaleLineItemViewModel.ShouldDisplayPriceInclusiveOfTax));
                productPrice.Style = Xamarin.Forms.Application.Current.Resources["LabelProductPrice"] as Style;

                productPrice.Bind(Alvevo.Arclight.Base.UI.Elements.PriceLabel.TaxExclusivePriceProperty,
                                             nameof(WholesaleLineItemViewModel.ProductUnitPrice));

                productPrice.Bind(Alvevo.Arclight.Base.UI.Elements.PriceLabel.TaxInclusivePriceProperty,
                                              nameof(WholesaleLineItemViewModel.ProductTaxInclusiveUnitPrice));

                // The trigger binds to IsProductDiscounted on the row context. While it is true
                // the price text uses DangerColor, and when it turns false the setter is undone
                // and the styled color returns.
                var labelPriceEditTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsProductDiscounted"),
                    Value = true
                };

                labelPriceEditTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Xamarin.Forms.Application.Current.Resources["DangerColor"] });
                productPrice.Triggers.Add(labelPriceEditTrigger);

                priceEditStackLayout.Children.Add(productPrice);

                // Bound to the same IsProductDiscounted flag as the red-price trigger, so the
                // struck regular price and the discount text appear exactly when the current price
                // is red.
                var discountStack = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 2, 0, 0) }.Bind(IsVisibleProperty, nameof(WholesaleLineItemViewModel.IsProductDiscounted));

                var originalProductPrice = new Alvevo.Arclight.Base.UI.Elements.PriceLabel { AutomationId = "textWholesaleOriginalPrice" }.Bind(Alvevo.Arclight.Base.UI.Elements.PriceLabel.CurrencySymbolProperty,
                                              nameof(WholesaleLineItemViewModel.CurrencySymbol))
                                          .Bind(Alvevo.Arclight.Base.UI.Elements.PriceLabel.ShouldIncludeTaxProperty, nameof(WholesaleLineItemViewModel.ShouldDisplayPriceInclusiveOfTax));
                // Local values take precedence over style setters, so this font size and the gray
                // color set below win over LabelSecondary even though the style is assigned later.
                originalProductPrice.FontSize = 10;

                originalProductPrice.Style = (Style)Xamarin.Forms.Application.Current.Resources["LabelSecondary"];
                // Bound to the regular prices, not the unit prices, so this label shows the
                // pre-discount amount beside the current one.
                originalProductPrice.Bind(Alvevo.Arclight.Base.UI.Elements.PriceLabel.TaxExclusivePriceProperty,
                                             nameof(WholesaleLineItemViewModel.ProductRegularPrice));
                originalProductPrice.Bind(Alvevo.Arclight.Base.UI.Elements.PriceLabel.TaxInclusivePriceProperty,
                             nameof(WholesaleLineItemViewModel.ProductTaxInclusiveRegularPrice));
                originalProductPrice.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["Gray-500"];
                originalProductPrice.TextDecorations = TextDecorations.Strikethrough;
                originalProductPrice.VerticalTextAlignment = TextAlignment.Center;

                var discountLabel = new Label
                {
                    AutomationId = "textWholesaleProductDiscount",
                    Style = Xamarin.Forms.Application.Current.Resources["LabelSecondary"] as Style,
                    VerticalTextAlignment = TextAlignment.Center
                }.Bind(Label.TextProperty, nameof(WholesaleLineItemViewModel.DiscountText));
                // Set as a local value, so DangerColor overrides any color from LabelSecondary.
                discountLabel.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["DangerColor"];

                discountStack.Children.Add(originalProductPrice);
                discountStack.Children.Add(discountLabel);

                // Puts the tappable price group and the discount group side by side on one line.
                var productDetailContainer = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.Center,
                    Children =
                {
                    priceEditStackLayout,
                    discountStack
                }
                };

                // Zero margin and padding leave the stepper to fill the bordered input frame.
                var entryStockBorder = new SfBorder
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    AutomationId = "entryProductQuantityContainer",
                    Style = Xamarin.Forms.Application.Current.Resources["SFBorderInputField"] as Style,
                    VerticalOptions = LayoutOptions.Center
                };

                // MinimumValue of zero keeps the stepper from going negative; "0" parses to the
                // same decimal in every culture.
                var entryQuantity = new NumericUpDown
                {
                    AutomationId = "entryProductQuantity",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    MinimumValue = decimal.Parse("0")
                }.Bind(NumericUpDown.ValueProperty,
                           nameof(WholesaleLineItemViewModel.Quantity));

                entryStockBorder.Content = entryQuantity;

                var tableLayout = new StackLayout
                {
                    Margin = new Thickness(0, 0, 0, 16),
                    Children =
                {
                    new Grid
                    {
                        // Columns split the width 3:2, so on a 300-unit-wide row the left column
                        // gets about 180 and the right about 120, less column spacing. The badge,
                        // attribute line and price line fill rows 0 to 2 on the left. The quantity
                        // entry spans rows 1 and 2 on the right, level with the attribute and
                        // price lines.
                        ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("3*, 2*"),
                        RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto, Auto, Auto"),
                        RowSpacing = 0,
                        Children =
                        {
                            volumePricingBorder.Row(0),
                            attributeOptionEditStackLayout.Row(1),
                            productDetailContainer.Row(2),
                            entryStockBorder.Row(1).RowSpan(2).Column(1)
                        }
                    },
                    new BoxView { Style = Xamarin.Forms.Application.Current.Resources["Separator"] as Style, Margin = new Thickness(0,0,0,4) }
                }
                };

                // Each row ends with a separator, and the 16-unit bottom margin spaces rows apart.
                return tableLayout;
            });
        }
    }
}
