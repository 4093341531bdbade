/*
 * Builds in code the view for one order line: a separator, a tappable product row with SKU, name
 * and an optional image, an optional weight line, a quantity and batch row, and an optional
 * read-only remark. LoadDataTemplate returns a new StackLayout each time, and every binding path
 * is resolved against the BindingContext that the host later gives that view. Styles and sizes
 * come from FindResource, which reads the application-wide resource dictionary, so
 * Application.Current must exist and hold every key before a row is built. Most bindings are
 * OneTime and read the item once; the weight, batch and remark visibility and the weight and batch
 * text use the default mode and follow later change notifications.
 */
using Alvevo.Arclight.Base.UI.Resources;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages.Order.Templates
{
    public partial class OrderItemTemplate : ContentView
    {
        private sealed partial class OrderLineTemplateLoader
        {
            /// <summary>
            /// Nothing is cached, so each call yields a separate tree and no control is shared
            /// between rows.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var root = new StackLayout
                {
                    Margin = new Thickness(0, 0, 0, 10),
                    Spacing = 0
                };

                var separator = new BoxView
                {
                    Margin = new Thickness(0, 0, 0, 10),
                    Style = (Style)FindResource("Separator")
                };
                root.Children.Add(separator);

                var productGrid = new Grid
                {
                    AutomationId = "textPromotionChildProductPrice",
                    ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("*,60"),
                    RowSpacing = 0
                };
                var tap = new TapGestureRecognizer();
                // The command is read once from the row's binding context, so a command replaced
                // after binding never reaches the tap; the recognizer sits on the whole grid, so
                // text and image both trigger it.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, "SelectItemCommand", BindingMode.OneTime);
                productGrid.GestureRecognizers.Add(tap);

                var imageBorder = new SfBorder();
                Grid.SetColumn(imageBorder, 1);
                // Hiding the image leaves column 1 at its fixed 60 units, so the text column does
                // not widen.
                imageBorder.SetBinding(VisualElement.IsVisibleProperty, "IsImageVisible", BindingMode.OneTime);
                imageBorder.Style = (Style)FindResource("SFBorderImage");

                var image = new CachedImage();
                image.SetBinding(CachedImage.SourceProperty, "ImageUrl", BindingMode.OneTime);
                image.Style = (Style)FindResource("FFImageSize");
                imageBorder.Content = image;
                productGrid.Children.Add(imageBorder);

                var productStack = new StackLayout
                {
                    Spacing = 0
                };
                // Column 0 is the star column, so the SKU and name take all width left of the
                // image.
                Grid.SetColumn(productStack, 0);

                var skuLabel = new Label
                {
                    FontSize = 10,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 1,
                    Style = (Style)FindResource("LabelSecondary")
                };
                // The SKU stays on one line and is cut at the end with an ellipsis; the name below
                // allows two lines.
                skuLabel.SetBinding(Label.TextProperty, "ProductSku", BindingMode.OneTime);
                productStack.Children.Add(skuLabel);

                var nameLabel = new Label
                {
                    AutomationId = "textPromotionChildProductName",
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2,
                    Style = (Style)FindResource("LabelSecondary")
                };
                nameLabel.SetBinding(Label.TextProperty, "ProductDisplayName", BindingMode.OneTime);
                productStack.Children.Add(nameLabel);

                productGrid.Children.Add(productStack);
                root.Children.Add(productGrid);

                var weightLabel = new Label();
                // No mode is given, so this uses the default one-way mode and the line can appear
                // or vanish after binding.
                weightLabel.SetBinding(VisualElement.IsVisibleProperty, "HasProductWeight");
                weightLabel.Style = (Style)FindResource("LabelSKU");

                var weightText = new FormattedString();
                var weightCaption = new Span
                {
                    Text = (string)new TranslateExtension { Text = "Weight" }.ProvideValue(null)
                };
                weightText.Spans.Add(weightCaption);
                // The three spans join into one line; with a caption of "Weight" and a value of
                // "2.5 kg" the label reads "Weight: ±2.5 kg".
                weightText.Spans.Add(new Span { Text = ": ±" });
                var weightValue = new Span();
                weightValue.SetBinding(Span.TextProperty, "ProductWeightDisplay");
                weightText.Spans.Add(weightValue);
                weightLabel.FormattedText = weightText;
                root.Children.Add(weightLabel);

                var orderGrid = new Grid
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("2*,2*, 60"),
                    RowSpacing = 0
                };

                // Border and content go into the same cell with no row or column set, so the stack
                // is drawn over the border and looks like an input field.
                var quantityGrid = new Grid();
                var quantityBorder = new SfBorder
                {
                    Style = (Style)FindResource("SFBorderInputField")
                };
                quantityGrid.Children.Add(quantityBorder);

                var quantityStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal
                };

                var quantityLabel = new Label
                {
                    AutomationId = "textPromotionChildProductQuantity",
                    HeightRequest = (double)FindResource("TextInputHeightDefault"),
                    Style = (Style)FindResource("LabelSecondary"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                quantityLabel.SetBinding(Label.TextProperty, "QuantityText", BindingMode.OneTime);
                quantityStack.Children.Add(quantityLabel);

                var uomLabel = new Label
                {
                    AutomationId = "textPromotionChildProductUom",
                    HeightRequest = (double)FindResource("TextInputHeightDefault")
                };
                // The unit label shows only when IsAttributeOptionVisible is true; otherwise the
                // quantity text stands alone, centered.
                uomLabel.SetBinding(VisualElement.IsVisibleProperty, "IsAttributeOptionVisible", BindingMode.OneTime);
                uomLabel.Style = (Style)FindResource("LabelSecondary");
                uomLabel.SetBinding(Label.TextProperty, "ProductSelectedAttributeOption", BindingMode.OneTime);
                uomLabel.VerticalTextAlignment = TextAlignment.Center;
                quantityStack.Children.Add(uomLabel);

                quantityGrid.Children.Add(quantityStack);
                orderGrid.Children.Add(quantityGrid);

                var batchGrid = new Grid();
                Grid.SetColumn(batchGrid, 1);
                // Default mode, so the batch cell follows HasBatchNumber after binding; the column
                // keeps its width when hidden.
                batchGrid.SetBinding(VisualElement.IsVisibleProperty, "HasBatchNumber");

                var batchBorder = new SfBorder
                {
                    Style = (Style)FindResource("SFBorderInputField")
                };
                batchGrid.Children.Add(batchBorder);

                var batchStack = new StackLayout
                {
                    Padding = new Thickness(8, 0),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };

                var batchLabel = new Label
                {
                    HeightRequest = (double)FindResource("TextInputHeightDefault"),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Style = (Style)FindResource("LabelMain"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                batchLabel.SetBinding(Label.TextProperty, "BatchNumber");
                batchStack.Children.Add(batchLabel);

                var batchIcon = new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    Style = (Style)FindResource("IconFontArclight"),
                    Text = "\uE85C"
                };
                batchStack.Children.Add(batchIcon);

                batchGrid.Children.Add(batchStack);
                orderGrid.Children.Add(batchGrid);
                root.Children.Add(orderGrid);

                var remarkStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical
                };
                remarkStack.SetBinding(VisualElement.IsVisibleProperty, "HasRemark");

                var remarkLayout = new SfTextInputLayout
                {
                    Hint = (string)new TranslateExtension { Text = "Remark" }.ProvideValue(null),
                    Style = (Style)FindResource("InputLayoutEditor")
                };
                var remarkEditor = new Editor
                {
                    IsReadOnly = true
                };
                remarkEditor.SetBinding(Editor.TextProperty, "Remark", BindingMode.OneTime);
                // The editor becomes the input view of the text input layout, which shows the
                // translated hint around it.
                remarkLayout.InputView = remarkEditor;
                remarkStack.Children.Add(remarkLayout);
                root.Children.Add(remarkStack);

                return root;
            }

            /// <summary>
            /// Every style, and each height read as a double, passes through here, and each caller
            /// casts the result to the type it expects.
            /// </summary>
            private static object FindResource(string key)
            {
                // A key missing from the application dictionary makes the indexer throw, and a
                // value of the wrong type makes the caller's cast throw, so either aborts building
                // the row.
                return Application.Current.Resources[key];
            }
        }
    }
}
