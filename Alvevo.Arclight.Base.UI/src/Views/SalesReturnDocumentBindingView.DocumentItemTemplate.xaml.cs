/*
 * Builds the visual tree for one sales-return document item in code: a tappable summary row, a
 * return entry row and a separator, stacked under one StackLayout root. Item values such as
 * DocumentNumber, Quantity and CanAddToCart bind to the row's own BindingContext. Commands and the
 * currency symbol come from the SalesReturnCatalogViewModel found up the ancestor chain, through
 * its SelectedSalesReturnDocumentBindingViewModel property. Styles, colors and the ripple color
 * are looked up by key as dynamic resources, while converters are read from
 * Application.Current.Resources when the tree is built. Data triggers reshape the quantity area
 * and restyle the add button as item values change.
 */
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.Arclight.Base.UI.Elements;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class SalesReturnDocumentBindingView : ContentView
    {
        private sealed partial class DocumentItemTemplate
        {
            /// <summary>
            /// Creates every element anew on each call and returns the root, so each list item gets
            /// its own tree; a Xamarin.Forms view can have only one parent, so instances cannot be
            /// shared between rows.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // One relative source serves every command and currency binding below. It resolves
                // to the BindingContext of the nearest ancestor whose BindingContext is a
                // SalesReturnCatalogViewModel, so those bindings have no source until the tree
                // sits under such an ancestor.
                var catalogSource = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(SalesReturnCatalogViewModel));

                // The 16-unit horizontal padding applies to every row below, so a 376-wide cell
                // leaves 344 units for the summary and entry grids.
                var root = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(16, 0)
                };

                // Document summary row
                var summaryGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    RowSpacing = 0,
                    Padding = new Thickness(0, 4),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };
                // A tap anywhere on the summary grid runs ShowOrderCommand of the selected
                // document view model rather than a command on the item; the path is evaluated
                // against the catalog view model that catalogSource finds.
                summaryGrid.SetBinding(TouchEffect.CommandProperty, new Binding("SelectedSalesReturnDocumentBindingViewModel.ShowOrderCommand", source: catalogSource));
                // The "." path passes the item itself, this row's BindingContext, as the command
                // parameter, so the shared command can tell which row was tapped.
                summaryGrid.SetBinding(TouchEffect.CommandParameterProperty, new Binding("."));
                // Native animation with the RippleColor key gives the touch feedback; because the
                // color is a dynamic resource, replacing RippleColor in the resources also updates
                // rows that already exist.
                summaryGrid.SetValue(TouchEffect.NativeAnimationProperty, true);
                summaryGrid.SetDynamicResource(TouchEffect.NativeAnimationColorProperty, "RippleColor");

                var documentStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0
                };
                // Column 0 holds the document number and date. The two star columns split the
                // width evenly, so 344 units gives 172 to each.
                Grid.SetColumn(documentStack, 0);

                var documentNumberLabel = new Label { AutomationId = "textDocumentNumber" };
                documentNumberLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelMain");
                // The label joins three spans: DocumentType, a literal " | " and DocumentNumber. A
                // type of "SR" and a number of 1042 therefore display as "SR | 1042".
                var documentNumberText = new FormattedString();
                var documentTypeSpan = new Span();
                documentTypeSpan.SetBinding(Span.TextProperty, "DocumentType");
                documentNumberText.Spans.Add(documentTypeSpan);
                documentNumberText.Spans.Add(new Span { Text = " | " });
                var documentNumberSpan = new Span();
                documentNumberSpan.SetBinding(Span.TextProperty, "DocumentNumber");
                documentNumberText.Spans.Add(documentNumberSpan);
                documentNumberLabel.FormattedText = documentNumberText;
                documentStack.Children.Add(documentNumberLabel);

                var documentDateLabel = new Label
                {
                    AutomationId = "textDocumentDate",
                    IsVisible = true
                };
                // DateConverter is fetched from application resources when this line runs, so the
                // key must already be registered; the ResourceDictionary indexer throws
                // KeyNotFoundException for a missing key.
                documentDateLabel.SetBinding(Label.TextProperty, new Binding("DocumentDate", converter: (IValueConverter)Application.Current.Resources["DateConverter"]));
                documentDateLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSecondary");
                documentStack.Children.Add(documentDateLabel);

                summaryGrid.Children.Add(documentStack);

                var quantityPriceStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetColumn(quantityPriceStack, 1);

                var productQuantityLabel = new Label
                {
                    AutomationId = "textProductQuantity",
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                productQuantityLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelMain");
                // The quantity text is TotalQuantityToShowInUI, a space,
                // SelectedVisibleAttributeOption, then two spaces and an X. A total of 3 with
                // option "Box" shows as "3 Box  X", followed by the price label in the same
                // horizontal stack.
                var productQuantityText = new FormattedString();
                var totalQuantitySpan = new Span();
                totalQuantitySpan.SetBinding(Span.TextProperty, "TotalQuantityToShowInUI");
                productQuantityText.Spans.Add(totalQuantitySpan);
                productQuantityText.Spans.Add(new Span { Text = " " });
                var attributeOptionSpan = new Span();
                attributeOptionSpan.SetBinding(Span.TextProperty, "SelectedVisibleAttributeOption");
                productQuantityText.Spans.Add(attributeOptionSpan);
                productQuantityText.Spans.Add(new Span { Text = "  X" });
                productQuantityLabel.FormattedText = productQuantityText;
                quantityPriceStack.Children.Add(productQuantityLabel);

                var priceLabel = new PriceLabel
                {
                    Padding = new Thickness(0),
                    FontSize = 12,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    AutomationId = "textTotalPrice"
                };
                // The currency symbol comes from the selected document view model on the catalog,
                // not from the item, so rows under the same catalog share one symbol. The amount
                // itself is the item's UnitPrice, bound as the tax-exclusive price.
                priceLabel.SetBinding(PriceLabel.CurrencySymbolProperty, new Binding("SelectedSalesReturnDocumentBindingViewModel.CurrencySymbol", source: catalogSource));
                priceLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelProductPrice");
                priceLabel.SetBinding(PriceLabel.TaxExclusivePriceProperty, "UnitPrice");
                quantityPriceStack.Children.Add(priceLabel);

                var chevronLabel = new Label
                {
                    FontSize = 16,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Text = "\uE85C"
                };
                // The glyph in Text depends on the font that the IconFontArclight style applies.
                chevronLabel.SetDynamicResource(VisualElement.StyleProperty, "IconFontArclight");
                quantityPriceStack.Children.Add(chevronLabel);

                summaryGrid.Children.Add(quantityPriceStack);

                // Returned and remaining quantities
                var returnStatusStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // Row 1, spanning both columns, places the returned and remaining counters beneath
                // the whole summary, pushed to the end by EndAndExpand.
                Grid.SetRow(returnStatusStack, 1);
                Grid.SetColumn(returnStatusStack, 0);
                Grid.SetColumnSpan(returnStatusStack, 2);
                // The item's ShowRemainReturned flag shows or hides the whole returned and
                // remaining block, so both counters always appear together.
                returnStatusStack.SetBinding(VisualElement.IsVisibleProperty, "ShowRemainReturned");

                var returnedStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.End,
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0, 0, 8, 0)
                };

                var returnedBorder = new SfBorder
                {
                    VerticalOptions = LayoutOptions.Center,
                    CornerRadius = new Thickness(4),
                    Margin = new Thickness(0, 0, 4, 0),
                    Padding = new Thickness(4, 2)
                };
                returnedBorder.SetDynamicResource(VisualElement.StyleProperty, "SFBorderImage");
                // The caption is translated once through TranslateExtension while the tree is
                // built and stored as a plain string. Rows that already exist do not follow a
                // later change of language.
                var returnedCaption = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Text = (string)new TranslateExtension { Text = "Returned" }.ProvideValue(null)
                };
                returnedCaption.SetDynamicResource(VisualElement.StyleProperty, "LabelSecondary");
                returnedCaption.SetDynamicResource(Label.TextColorProperty, "Gray-500");
                returnedBorder.Content = returnedCaption;
                returnedStack.Children.Add(returnedBorder);

                var returnedQuantityLabel = new Label
                {
                    AutomationId = "textReturnedQuantity",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                returnedQuantityLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSecondary");
                // F0 formats with no decimal places, so a ReturnedQuantity of 2.4 shows as "2" and
                // 12.0 shows as "12"; fractional quantities appear rounded.
                returnedQuantityLabel.SetBinding(Label.TextProperty, new Binding("ReturnedQuantity", stringFormat: "{0:F0}"));
                returnedStack.Children.Add(returnedQuantityLabel);

                returnStatusStack.Children.Add(returnedStack);

                // This block mirrors the returned block but has no 8-unit right margin, so it sits
                // flush at the end of the row.
                var remainStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.End,
                    Orientation = StackOrientation.Horizontal
                };

                var remainBorder = new SfBorder
                {
                    VerticalOptions = LayoutOptions.Center,
                    CornerRadius = new Thickness(4),
                    Margin = new Thickness(0, 0, 4, 0),
                    Padding = new Thickness(4, 2)
                };
                remainBorder.SetDynamicResource(VisualElement.StyleProperty, "SFBorderImage");
                var remainCaption = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Text = (string)new TranslateExtension { Text = "Remain" }.ProvideValue(null)
                };
                remainCaption.SetDynamicResource(VisualElement.StyleProperty, "LabelSecondary");
                remainCaption.SetDynamicResource(Label.TextColorProperty, "Gray-500");
                remainBorder.Content = remainCaption;
                remainStack.Children.Add(remainBorder);

                var remainQuantityLabel = new Label
                {
                    AutomationId = "textRemainQuantity",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                remainQuantityLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSecondary");
                // The same F0 format applies, so a RemainingQuantity of 5.0 shows as "5".
                remainQuantityLabel.SetBinding(Label.TextProperty, new Binding("RemainingQuantity", stringFormat: "{0:F0}"));
                remainStack.Children.Add(remainQuantityLabel);

                returnStatusStack.Children.Add(remainStack);

                summaryGrid.Children.Add(returnStatusStack);

                root.Children.Add(summaryGrid);

                // Return entry row
                var entryGrid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(60) }
                    },
                    ColumnSpacing = 4
                };

                // The entry grid uses columns of 2*, 2* and a fixed 60 with a spacing of 4. In 344
                // units, the 60 column and the two 4-unit gaps leave 276, so columns 0 and 1 get
                // 138 each.
                var batchNumberLayout = new SfTextInputLayout
                {
                    Hint = (string)new TranslateExtension { Text = "BatchNumber" }.ProvideValue(null),
                    ContainerType = ContainerType.Filled,
                    OutlineCornerRadius = 28,
                    InputViewPadding = new Thickness(16, 10)
                };
                Grid.SetColumn(batchNumberLayout, 0);
                // BatchNumber, passed through StringToVisibilityConverter from application
                // resources, drives the visibility. The entry is disabled, so the batch number can
                // be shown here but not edited.
                batchNumberLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("BatchNumber", converter: (IValueConverter)Application.Current.Resources["StringToVisibilityConverter"]));
                var batchNumberEntry = new Entry
                {
                    AutomationId = "textBatchNumber",
                    FontSize = 14,
                    IsEnabled = false
                };
                batchNumberEntry.SetBinding(Entry.TextProperty, "BatchNumber");
                batchNumberLayout.InputView = batchNumberEntry;
                entryGrid.Children.Add(batchNumberLayout);

                var serialNumberLayout = new SfTextInputLayout
                {
                    Hint = (string)new TranslateExtension { Text = "SerialNumber" }.ProvideValue(null),
                    ContainerType = ContainerType.Filled,
                    OutlineCornerRadius = 28,
                    InputViewPadding = new Thickness(16, 10)
                };
                // The serial number layout also sits in column 0, and its visibility is bound to
                // SerialNumber through the same converter; its entry is likewise disabled.
                Grid.SetColumn(serialNumberLayout, 0);
                serialNumberLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("SerialNumber", converter: (IValueConverter)Application.Current.Resources["StringToVisibilityConverter"]));
                var serialNumberEntry = new Entry
                {
                    AutomationId = "textSerialNumber",
                    FontSize = 14,
                    IsEnabled = false
                };
                serialNumberEntry.SetBinding(Entry.TextProperty, "SerialNumber");
                serialNumberLayout.InputView = serialNumberEntry;
                entryGrid.Children.Add(serialNumberLayout);

                // The quantity area splits its 138 units in a 1:2 ratio: about 46 for the selector
                // and 92 for the numeric input, with the border behind both.
                var quantityGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                    },
                    ColumnSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetColumn(quantityGrid, 1);

                // When IsAttributeOptionVisible is false, the first column collapses to 0 and the
                // second becomes star, so the numeric input takes the whole width. Data trigger
                // setters revert when the condition stops matching, so the 1:2 definitions come
                // back.
                quantityGrid.Triggers.Add(new DataTrigger(typeof(Grid))
                {
                    Binding = new Binding("IsAttributeOptionVisible"),
                    Value = "False",
                    Setters =
                    {
                        new Setter
                        {
                            Property = Grid.ColumnDefinitionsProperty,
                            Value = new ColumnDefinitionCollection
                            {
                                new ColumnDefinition { Width = new GridLength(0) },
                                new ColumnDefinition { Width = GridLength.Star }
                            }
                        }
                    }
                });
                // The whole quantity grid is hidden while the converted SerialNumber value matches
                // "true". When the value stops matching, the setter reverts and the grid shows
                // again.
                quantityGrid.Triggers.Add(new DataTrigger(typeof(Grid))
                {
                    Binding = new Binding("SerialNumber", converter: (IValueConverter)Application.Current.Resources["StringToVisibilityConverter"]),
                    Value = "true",
                    Setters =
                    {
                        new Setter { Property = VisualElement.IsVisibleProperty, Value = false }
                    }
                });

                var inputBorder = new SfBorder
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0)
                };
                // Spanning both columns lets the border draw one input frame behind the selector
                // and the numeric input. It is added first, so later children draw over it.
                Grid.SetColumnSpan(inputBorder, 2);
                inputBorder.SetDynamicResource(VisualElement.StyleProperty, "SFBorderInputField");
                quantityGrid.Children.Add(inputBorder);

                var uomSelector = new ListSelector { AutomationId = "btnUOM" };
                // OneTime bindings read IsAttributeOptionEnabled and IsAttributeOptionVisible only
                // when the BindingContext is set, so later changes do not reach the selector. The
                // grid's DataTrigger on IsAttributeOptionVisible still reacts to change
                // notifications.
                uomSelector.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsAttributeOptionEnabled", BindingMode.OneTime));
                uomSelector.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAttributeOptionVisible", BindingMode.OneTime));
                // The selector receives the item itself, its Product and its UomConversionItems,
                // and opens its popup through the catalog's SelectAttributeOptionPopupCommand.
                // SelectedValue binds to SelectedVisibleAttributeOption, the same property the
                // quantity label shows.
                uomSelector.SetBinding(ListSelector.ItemProperty, new Binding("."));
                uomSelector.SetBinding(ListSelector.ProductProperty, "Product");
                uomSelector.SetBinding(ListSelector.SelectAttributeOptionPopupCommandProperty, new Binding("SelectedSalesReturnDocumentBindingViewModel.SelectAttributeOptionPopupCommand", source: catalogSource));
                uomSelector.SetBinding(ListSelector.SelectedValueProperty, "SelectedVisibleAttributeOption");
                uomSelector.SetBinding(ListSelector.UomConversionItemsProperty, "UomConversionItems");
                quantityGrid.Children.Add(uomSelector);

                var quantityInput = new NumericUpDown
                {
                    AutomationId = "entryProductQuantity",
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(quantityInput, 1);
                // The minimum is set as the decimal literal 0m, so the boxed value is a decimal
                // rather than an int. Quantity binds to the item with the property's default
                // binding mode.
                quantityInput.SetValue(NumericUpDown.MinimumValueProperty, 0m);
                quantityInput.SetBinding(NumericUpDown.ValueProperty, "Quantity");
                quantityGrid.Children.Add(quantityInput);

                entryGrid.Children.Add(quantityGrid);

                var addToCartButton = new SfButton
                {
                    Margin = new Thickness(0, 8, 0, 0),
                    Text = "\uE907",
                    AutomationId = "btnAddToCartInSalesReturnPopup"
                };
                Grid.SetColumn(addToCartButton, 2);
                addToCartButton.SetDynamicResource(VisualElement.StyleProperty, "ButtonSalesReturnSmall");
                // Like the summary tap, the add button runs a command on the selected document
                // view model and passes the item as its parameter.
                addToCartButton.SetBinding(SfButton.CommandProperty, new Binding("SelectedSalesReturnDocumentBindingViewModel.AddToCartCommand", source: catalogSource));
                addToCartButton.SetBinding(SfButton.CommandParameterProperty, new Binding("."));
                // When CanAddToCart is false, the style switches to the
                // ButtonDisabledSalesReturnSmall dynamic resource, and the normal style returns
                // once the value changes. The trigger changes only the style; Command and
                // CommandParameter stay bound.
                addToCartButton.Triggers.Add(new DataTrigger(typeof(SfButton))
                {
                    Binding = new Binding("CanAddToCart"),
                    Value = "False",
                    Setters =
                    {
                        new Setter
                        {
                            Property = VisualElement.StyleProperty,
                            Value = new Xamarin.Forms.Internals.DynamicResource("ButtonDisabledSalesReturnSmall")
                        }
                    }
                });
                entryGrid.Children.Add(addToCartButton);

                root.Children.Add(entryGrid);

                // The 16-unit top margin and 8-unit bottom margin set the gap between this item's
                // entry row and the next item.
                var separator = new BoxView { Margin = new Thickness(0, 16, 0, 8) };
                separator.SetDynamicResource(VisualElement.StyleProperty, "Separator");
                root.Children.Add(separator);

                // The root holds the summary grid, the entry grid and the separator, in that
                // order.
                return root;
            }
        }
    }
}
