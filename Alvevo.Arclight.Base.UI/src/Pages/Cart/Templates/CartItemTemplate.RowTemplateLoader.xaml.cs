/*
 * Builds in code the visual tree for one cart line. It has a separator, a tappable product row, an
 * action grid with quantity, batch and remark-toggle cells, and a remark editor that is shown on
 * demand. Every control binds by property name to whatever binding context the returned root later
 * receives, so the loader itself holds no line data. Styles, colors and the converter are looked
 * up through FindResource, which uses parentValues, so that field should be filled before
 * LoadDataTemplate runs.
 */
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.Views;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.Graphics;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Cart.Templates {
    public partial class CartItemTemplate : ContentView {

        private sealed partial class CartLineTemplateLoader
        {
            /// <summary>
            /// Elements whose resource dictionaries are searched in array order before application
            /// resources; when null, only application resources are consulted.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Returns the root as object; all bindings stay unresolved until a binding context is
            /// assigned to it. Bindings marked OneTime read their value once when that context
            /// arrives, while the others keep following property changes.
            /// </summary>
            internal object LoadDataTemplate() {
                var root = new StackLayout { Padding = new Thickness(0, 0, 0, 10), Spacing = 0 };

                var separator = new BoxView
                {
                    Margin = new Thickness(0, 0, 0, 10),
                    Style = (Style)FindResource("Separator"),
                };
                // Added first so the separator sits above the content; the root's bottom padding
                // of 10 spaces consecutive lines apart.
                root.Children.Add(separator);

                // Product row: barcode, SKU, stock, name and image
                var itemRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
                // The tap gesture sits on the whole horizontal row, so tapping the tags, the name
                // or the image all run SelectItemCommand.
                var selectItemGesture = new TapGestureRecognizer();
                selectItemGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectItemCommand", BindingMode.OneTime));
                itemRow.GestureRecognizers.Add(selectItemGesture);

                var details = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 0 };
                var tags = new FlexLayout { JustifyContent = FlexJustify.Start, Wrap = FlexWrap.Wrap };

                var barcodeLabel = new Label { Style = (Style)FindResource("LabelBarcode") };
                barcodeLabel.SetBinding(Label.TextProperty, new Binding("Barcode"));
                var barcodeBorder = new SfBorder
                {
                    Style = (Style)FindResource("SFBorderBarcode"),
                    Content = barcodeLabel,
                };
                // The border around the barcode is shown or hidden through HasBarcode, and the
                // barcode text keeps following Barcode because both bindings use the default mode.
                barcodeBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasBarcode"));
                tags.Children.Add(barcodeBorder);

                var skuLabel = new Label
                {
                    AutomationId = "textProductSKU",
                    Style = (Style)FindResource("LabelSKU"),
                };
                Grid.SetRow(skuLabel, 2);
                skuLabel.SetBinding(Label.TextProperty, new Binding("ProductSku", BindingMode.OneTime));
                tags.Children.Add(skuLabel);

                var stockQuantityView = new StockQuantityView { AutomationId = "textStockQuantity" };
                // The stock view gets a child view model as its own binding context, so its inner
                // bindings resolve against ProductStockQuantityItemViewModel rather than the line.
                stockQuantityView.SetBinding(BindableObject.BindingContextProperty, new Binding("ProductStockQuantityItemViewModel", BindingMode.OneTime));
                tags.Children.Add(stockQuantityView);

                details.Children.Add(tags);

                var productNameLabel = new Label
                {
                    AutomationId = "textPromotionChildProductName",
                    Style = (Style)FindResource("LabelProductName"),
                };
                productNameLabel.SetBinding(Label.TextProperty, new Binding("ProductDisplayName", BindingMode.OneTime));
                details.Children.Add(productNameLabel);

                itemRow.Children.Add(details);

                var productImage = new CachedImage { Style = (Style)FindResource("FFImageSize") };
                productImage.SetBinding(CachedImage.SourceProperty, new Binding("ImageUrl", BindingMode.OneTime));
                var imageBorder = new SfBorder
                {
                    AutomationId = "textPromotionChildProductImage",
                    Style = (Style)FindResource("SFBorderImage"),
                    Content = productImage,
                };
                // IsImageVisible is read once, so toggling it after the context is set does not
                // show or hide the image.
                imageBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsImageVisible", BindingMode.OneTime));
                itemRow.Children.Add(imageBorder);

                root.Children.Add(itemRow);

                // Quantity, batch and remark button
                var actionGrid = new Grid
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    RowSpacing = 0,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(60) },
                    },
                };

                // The grid splits its width 2*:2*:60, so a 300-wide grid gives 120, 120 and 60.
                // This cell takes column 0 by default. The border and the centered stack share the
                // cell, and the border, added first, is drawn behind.
                var quantityCell = new Grid();
                quantityCell.Children.Add(new SfBorder { Style = (Style)FindResource("SFBorderInputField") });

                var quantityStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                };

                var quantityLabel = new Label
                {
                    AutomationId = "textPromotionChildProductQuantity",
                    Style = (Style)FindResource("LabelSecondary"),
                    VerticalTextAlignment = TextAlignment.Center,
                };
                quantityLabel.SetBinding(Label.TextProperty, new Binding("QuantityText"));
                quantityStack.Children.Add(quantityLabel);

                var attributeOptionLabel = new Label
                {
                    Style = (Style)FindResource("LabelSecondary"),
                    VerticalTextAlignment = TextAlignment.Center,
                };
                // The attribute option text and its visibility are both one-time, so they reflect
                // only the product state at binding time.
                attributeOptionLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAttributeOptionVisible", BindingMode.OneTime));
                attributeOptionLabel.SetBinding(Label.TextProperty, new Binding("ProductSelectedAttributeOption", BindingMode.OneTime));
                quantityStack.Children.Add(attributeOptionLabel);

                quantityCell.Children.Add(quantityStack);
                actionGrid.Children.Add(quantityCell);

                var batchCell = new Grid();
                Grid.SetColumn(batchCell, 1);
                // When CanSelectBatches is false the whole batch cell, including its tap target,
                // is hidden and column 1 stays empty.
                batchCell.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanSelectBatches"));
                var selectBatchGesture = new TapGestureRecognizer();
                selectBatchGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectBatchCommand"));
                batchCell.GestureRecognizers.Add(selectBatchGesture);

                batchCell.Children.Add(new SfBorder { Style = (Style)FindResource("SFBorderInputField") });

                var noBatchStack = new StackLayout
                {
                    Padding = new Thickness(8, 0),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                };
                // This stack and batchStack bind to the same HasBatchNumber flag, one through
                // InverseBoolConverter. Exactly one of them is visible: the gray placeholder when
                // there is no batch number, and the number itself when there is one.
                noBatchStack.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("HasBatchNumber", converter: (IValueConverter)FindResource("InverseBoolConverter")));

                // A Gray key missing from all dictionaries makes FindResource return null, and
                // casting null to the Color value type throws, so template creation would fail.
                var batchPlaceholderLabel = new Label
                {
                    Padding = new Thickness(8, 0),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Style = (Style)FindResource("LabelSecondary"),
                    Text = Translate("Batch"),
                    TextColor = (Color)FindResource("Gray"),
                    VerticalTextAlignment = TextAlignment.Center,
                };
                noBatchStack.Children.Add(batchPlaceholderLabel);

                var noBatchIcon = new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    Style = (Style)FindResource("IconFontArclight"),
                    Text = "\uE85C",
                    TextColor = (Color)FindResource("Gray"),
                };
                noBatchStack.Children.Add(noBatchIcon);

                batchCell.Children.Add(noBatchStack);

                var batchStack = new StackLayout
                {
                    Padding = new Thickness(8, 0),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                };
                batchStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasBatchNumber"));

                var batchNumberLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Style = (Style)FindResource("LabelMain"),
                    VerticalTextAlignment = TextAlignment.Center,
                };
                batchNumberLabel.SetBinding(Label.TextProperty, new Binding("BatchNumber"));
                batchStack.Children.Add(batchNumberLabel);

                var batchIcon = new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    Style = (Style)FindResource("IconFontArclight"),
                    Text = "\uE85C",
                };
                batchStack.Children.Add(batchIcon);

                batchCell.Children.Add(batchStack);
                actionGrid.Children.Add(batchCell);

                var remarkButton = new SfButton
                {
                    Style = (Style)FindResource("MainButtonRounded"),
                    Text = "\uE832",
                    VerticalOptions = LayoutOptions.End,
                };
                // The 60-unit column fixes the remark button width regardless of screen size, and
                // bottom alignment keeps it level with the input borders.
                Grid.SetColumn(remarkButton, 2);
                remarkButton.SetValue(SfButton.VerticalTextAlignmentProperty, TextAlignment.Center);
                remarkButton.SetBinding(SfButton.CommandProperty, new Binding("ToggleItemRemarkCommand"));
                remarkButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanAddLineItemRemark"));

                // Both stops use the same dynamic color at offsets 0 and 1, giving a flat fill
                // that still follows runtime changes to BackgroundSuccessColor.
                var remarkHiddenBrush = new SfLinearGradientBrush();
                var startStop = new SfGradientStop();
                // The stop is configured through SetValue and the dynamic-resource handler
                // interface instead of properties, the latter reached by casting the stop.
                startStop.SetValue(SfGradientStop.OffsetProperty, 0d);
                ((IDynamicResourceHandler)startStop).SetDynamicResource(SfGradientStop.ColorProperty, "BackgroundSuccessColor");
                remarkHiddenBrush.GradientStops.Add(startStop);
                var endStop = new SfGradientStop();
                endStop.SetValue(SfGradientStop.OffsetProperty, 1d);
                ((IDynamicResourceHandler)endStop).SetDynamicResource(SfGradientStop.ColorProperty, "BackgroundSuccessColor");
                remarkHiddenBrush.GradientStops.Add(endStop);

                // While the bound IsItemRemarkVisible matches "False", the trigger swaps in the
                // flat brush and the inverted text color. When the condition stops matching, the
                // setters revert to the style's values, so the button looks different depending on
                // whether the remark is open.
                var remarkHiddenTrigger = new DataTrigger(typeof(SfButton))
                {
                    Binding = new Binding("IsItemRemarkVisible"),
                    Value = "False",
                };
                remarkHiddenTrigger.Setters.Add(new Setter { Property = SfButton.BackgroundGradientProperty, Value = remarkHiddenBrush });
                remarkHiddenTrigger.Setters.Add(new Setter { Property = SfButton.TextColorProperty, Value = FindResource("InvertButtonTextColor") });
                remarkButton.Triggers.Add(remarkHiddenTrigger);

                actionGrid.Children.Add(remarkButton);
                root.Children.Add(actionGrid);

                // Line remark
                var remarkSection = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                };
                // ToggleItemRemarkCommand on the button and this visibility binding work together:
                // the command is expected to flip IsItemRemarkVisible, which shows this section
                // and changes the button's trigger state.
                remarkSection.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsItemRemarkVisible"));

                var remarkEditor = new Editor();
                // Editor text binds two-way by default, so typed remarks are written back to
                // Remark on the line.
                remarkEditor.SetBinding(Editor.TextProperty, new Binding("Remark"));

                var remarkInput = new SfTextInputLayout
                {
                    Hint = Translate("Remark"),
                    Style = (Style)FindResource("InputLayoutEditor"),
                    InputView = remarkEditor,
                };
                remarkSection.Children.Add(remarkInput);

                root.Children.Add(remarkSection);
                return root;
            }

            /// <summary>
            /// Returns the first match among parentValues, then application resources, else null. A
            /// key present in several parents resolves to the earliest one, so array order decides
            /// overrides.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    // Entries that are not visual elements, or that have no resource dictionary,
                    // are skipped rather than causing a failure.
                    foreach (var value in parentValues)
                    {
                        if (value is VisualElement element && element.Resources != null
                            && element.Resources.TryGetValue(key, out var resource))
                        {
                            return resource;
                        }
                    }
                }

                // The application fallback lets shared styles resolve even when no parent defines
                // them or parentValues was never set.
                if (Application.Current?.Resources != null
                    && Application.Current.Resources.TryGetValue(key, out var appResource))
                {
                    return appResource;
                }

                // Callers cast this result directly. A null Style or converter is accepted, but a
                // null cast to Color throws.
                return null;
            }

            private static string Translate(string text)
            {
                // The markup extension is used outside XAML with no service provider, and its
                // result is cast to string for the label text or hint.
                return (string)new TranslateExtension { Text = text }.ProvideValue(null);
            }
        }
    }
}
