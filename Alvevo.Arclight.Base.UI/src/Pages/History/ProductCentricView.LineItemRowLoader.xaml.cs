/*
 * Builds the visual tree for one purchase-history row in code, as the body of a data template. The
 * row stacks a header grid (SKU and product name beside an optional thumbnail), a three-column
 * detail grid (price, ordered quantity and purchase date) and a bottom separator. Every data value
 * comes from bindings on property paths, so the same tree shows whichever item becomes its binding
 * context. Styles, colours and the date converter are looked up through FindResource, which throws
 * if a key is missing.
 */
using Alvevo.Arclight.Base.UI.Resources;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.History
{
    public partial class ProductCentricView : ContentView
    {
        private sealed partial class qo
        {
            /// <summary>
            /// Returns a new tree on each call, so rows never share elements. The order in which
            /// children are added sets the order they are drawn in, which matters where panels
            /// share a grid cell.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var root = new StackLayout
                {
                    Padding = new Thickness(0d, 8d, 0d, 0d),
                    Spacing = 0d,
                    VerticalOptions = LayoutOptions.Center
                };

                var headerGrid = new Grid
                {
                    RowSpacing = 0d
                };
                // The name panel takes all remaining width and the image column is fixed at 30,
                // matching the 30x30 image. On a 300-wide row the name gets 270.
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30d) });
                headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                var namePanel = new StackLayout
                {
                    Spacing = 0d,
                    VerticalOptions = LayoutOptions.Center
                };

                var skuLabel = new Label { Style = (Style)FindResource("LabelSKU") };
                skuLabel.SetBinding(Label.TextProperty, "ProductSku");
                namePanel.Children.Add(skuLabel);

                var nameLabel = new Label { Style = (Style)FindResource("LabelProductName") };
                nameLabel.SetBinding(Label.TextProperty, "ProductDisplayName");
                namePanel.Children.Add(nameLabel);

                // No column is set, so the panel sits in the default column 0.
                headerGrid.Children.Add(namePanel);

                var imageBorder = new SfBorder { Style = (Style)FindResource("SFBorderImage") };
                Grid.SetColumn(imageBorder, 1);
                // Binding the border's visibility hides the image together with its frame when
                // IsImageVisible is false.
                imageBorder.SetBinding(VisualElement.IsVisibleProperty, "IsImageVisible");

                var image = new CachedImage
                {
                    HeightRequest = 30d,
                    WidthRequest = 30d,
                    Style = (Style)FindResource("FFImageSize")
                };
                image.SetBinding(CachedImage.SourceProperty, "ImageUrl");
                imageBorder.Content = image;

                headerGrid.Children.Add(imageBorder);
                root.Children.Add(headerGrid);

                var detailGrid = new Grid
                {
                    ColumnSpacing = 2d,
                    RowSpacing = 0d
                };
                // The ratios 3:1.5:1.5 split the width left after two gaps of 2. On a 300-wide
                // grid, 296 remains and divides into 148, 74 and 74.
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3d, GridUnitType.Star) });
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5d, GridUnitType.Star) });
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5d, GridUnitType.Star) });

                // The discount and unit-price separators and panels are all placed in column 0.
                // Their visibility bindings decide which of them shows in that cell.
                var discountSeparator = CreateColumnSeparator("DangerColor", 0);
                discountSeparator.SetBinding(VisualElement.IsVisibleProperty, "IsDiscountVisible");
                detailGrid.Children.Add(discountSeparator);

                var discountPanel = CreateDetailPanel(0);
                discountPanel.SetBinding(VisualElement.IsVisibleProperty, "IsDiscountVisible");
                var discountCaption = new Label
                {
                    FontSize = 10d,
                    Style = (Style)FindResource("LabelSecondary")
                };
                discountCaption.SetBinding(Label.TextProperty, "CompleteDiscountText");
                discountPanel.Children.Add(discountCaption);
                // Both price labels use this automation id, so UI tests find the same id whether
                // the discount or the unit price is showing.
                var discountPrice = CreateValueLabel("textLastPurchasedPrice");
                discountPrice.TextColor = (Color)FindResource("DangerColor");
                // The discount price differs from the unit price only in its caption and its
                // danger colour. Both show the same ProductUnitPrice binding.
                discountPrice.FormattedText = CreatePriceText();
                discountPanel.Children.Add(discountPrice);
                detailGrid.Children.Add(discountPanel);

                var unitPriceSeparator = CreateColumnSeparator("ArcLightBlue", 0);
                unitPriceSeparator.SetBinding(VisualElement.IsVisibleProperty, "IsUnitPriceVisible");
                detailGrid.Children.Add(unitPriceSeparator);

                var unitPricePanel = CreateDetailPanel(0);
                unitPricePanel.SetBinding(VisualElement.IsVisibleProperty, "IsUnitPriceVisible");
                unitPricePanel.Children.Add(CreateCaption("UnitPrice"));
                var unitPrice = CreateValueLabel("textLastPurchasedPrice");
                unitPrice.FormattedText = CreatePriceText();
                unitPricePanel.Children.Add(unitPrice);
                detailGrid.Children.Add(unitPricePanel);

                // Columns 1 and 2 are always visible, so their separators and panels have no
                // visibility binding.
                detailGrid.Children.Add(CreateColumnSeparator("DarkSuccessColor", 1));

                var orderPanel = CreateDetailPanel(1);
                orderPanel.Children.Add(CreateCaption("Order"));
                var orderQuantity = CreateValueLabel("textLastPurchasedUnit");
                var quantityText = new FormattedString();
                quantityText.Spans.Add(CreateBoundSpan("Quantity"));
                quantityText.Spans.Add(new Span { Text = " " });
                quantityText.Spans.Add(CreateBoundSpan("ProductSelectedAttributeOption"));
                orderQuantity.FormattedText = quantityText;
                orderPanel.Children.Add(orderQuantity);
                detailGrid.Children.Add(orderPanel);

                detailGrid.Children.Add(CreateColumnSeparator("WarningColor", 2));

                var datePanel = CreateDetailPanel(2);
                datePanel.Children.Add(CreateCaption("Date"));
                var purchasedDate = CreateValueLabel("textLastPurchasedDate");
                // The converter runs before the string format is applied. In the format, "/" is
                // replaced by the current culture's date separator, and the space before "dd" is
                // copied into the text as a literal.
                purchasedDate.SetBinding(Label.TextProperty, new Binding(
                    "LastPurchasedDate",
                    converter: (IValueConverter)FindResource("DateConverter"),
                    stringFormat: "{0: dd/MM/yyyy}"));
                datePanel.Children.Add(purchasedDate);
                detailGrid.Children.Add(datePanel);

                root.Children.Add(detailGrid);

                var bottomSeparator = new BoxView
                {
                    Margin = new Thickness(0d, 8d, 0d, 0d),
                    Style = (Style)FindResource("Separator")
                };
                root.Children.Add(bottomSeparator);

                return root;
            }

            /// <summary>
            /// The bar is 3 wide and aligned to the start of its column with a right margin of 6.
            /// The detail panel's left padding of 8 keeps its text clear of the bar.
            /// </summary>
            private BoxView CreateColumnSeparator(string colorKey, int column)
            {
                var separator = new BoxView
                {
                    Margin = new Thickness(0d, 0d, 6d, 0d),
                    BackgroundColor = (Color)FindResource(colorKey),
                    HorizontalOptions = LayoutOptions.Start,
                    Style = (Style)FindResource("VerticalSeparator"),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = 3d
                };
                Grid.SetColumn(separator, column);
                return separator;
            }

            /// <summary>
            /// The column is set here so that the panel and its separator, created with the same
            /// index, land in the same cell.
            /// </summary>
            private StackLayout CreateDetailPanel(int column)
            {
                var panel = new StackLayout
                {
                    Padding = new Thickness(8d, 0d, 0d, 0d),
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0d,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(panel, column);
                return panel;
            }

            /// <summary>
            /// The caption text is resolved from the key once, when the row is built, and set as a
            /// plain string. It is therefore not bound and does not change while the row is shown.
            /// </summary>
            private Label CreateCaption(string textKey)
            {
                return new Label
                {
                    FontSize = 10d,
                    Style = (Style)FindResource("LabelSecondary"),
                    Text = (string)((IMarkupExtension)new TranslateExtension { Text = textKey }).ProvideValue(null)
                };
            }

            private Label CreateValueLabel(string automationId)
            {
                return new Label
                {
                    AutomationId = automationId,
                    Style = (Style)FindResource("LabelMain")
                };
            }

            /// <summary>
            /// Each call builds a new FormattedString of currency symbol, space and unit price. The
            /// two price labels therefore never share spans.
            /// </summary>
            private FormattedString CreatePriceText()
            {
                var priceText = new FormattedString();
                priceText.Spans.Add(CreateBoundSpan("CurrencySymbol"));
                priceText.Spans.Add(new Span { Text = " " });
                priceText.Spans.Add(CreateBoundSpan("ProductUnitPrice"));
                return priceText;
            }

            /// <summary>
            /// The path is resolved against the row's binding context, because no source is given.
            /// </summary>
            private static Span CreateBoundSpan(string path)
            {
                var span = new Span();
                span.SetBinding(Span.TextProperty, path);
                return span;
            }

            /// <summary>
            /// Searches each entry of parentValues in order, and the first one that holds the key
            /// wins. Entries that are not VisualElements, or whose Resources is null, are skipped.
            /// If none has the key, the application-wide resources are tried. A key that is still
            /// not found throws KeyNotFoundException, so the row fails to build rather than showing
            /// unstyled. The casts at the call sites throw if a resource has the wrong type.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (object parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                    {
                        return value;
                    }
                }

                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out object appValue))
                {
                    return appValue;
                }

                throw new System.Collections.Generic.KeyNotFoundException("StaticResource not found for key " + key);
            }
        }
    }
}
