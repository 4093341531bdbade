/*
 * Builds the view tree for one submission cart row in code and returns its root for a data
 * template. The row stacks a separator, a product row with a wrapping line of barcode, SKU and
 * stock quantity above the product name beside an image, and then a quantity grid. Every style is
 * looked up by key through GetStyle, which searches the parentValues entries before the
 * application's resources. Most bindings are OneTime, so those values are read only once when the
 * row gets its binding context.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.UI.Views;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Alvevo.Arclight.Base.UI.Pages.Cart.Templates
{
    public partial class SubmissionCartItemTemplate : ContentView
    {
        private sealed partial class si
        {
            /// <summary>
            /// Each call creates a new, separate tree, so rows produced by the template never share
            /// elements.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var rootLayout = new StackLayout();
                // Gives every row its own name scope, so element names inside one row cannot clash
                // with names in the other rows.
                NameScope.SetNameScope(rootLayout, new NameScope());
                rootLayout.Padding = new Thickness(0, 0, 0, 10);
                rootLayout.Spacing = 0;

                var separator = new BoxView { Margin = new Thickness(0, 0, 0, 10) };
                separator.Style = GetStyle("Separator");
                rootLayout.Children.Add(separator);

                var productLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
                var detailsLayout = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 0 };
                // With wrapping enabled, the barcode, SKU and stock view move onto a new line when
                // the row is too narrow for all of them.
                var codesLayout = new FlexLayout { JustifyContent = FlexJustify.Start, Wrap = FlexWrap.Wrap };

                var barcodeBorder = new SfBorder();
                // This binding uses the default mode, so the barcode's visibility follows later
                // changes to HasBarcode, unlike the OneTime bindings.
                barcodeBorder.SetBinding(VisualElement.IsVisibleProperty, "HasBarcode");
                barcodeBorder.Style = GetStyle("SFBorderBarcode");
                var barcodeLabel = new Label();
                barcodeLabel.Style = GetStyle("LabelBarcode");
                barcodeLabel.SetBinding(Label.TextProperty, "Barcode");
                barcodeBorder.Content = barcodeLabel;
                codesLayout.Children.Add(barcodeBorder);

                var skuLabel = new Label { AutomationId = "textProductSKU" };
                Grid.SetRow(skuLabel, 2);
                skuLabel.Style = GetStyle("LabelSKU");
                skuLabel.SetBinding(Label.TextProperty, "ProductSku", BindingMode.OneTime);
                codesLayout.Children.Add(skuLabel);

                var stockQuantityView = new StockQuantityView();
                // Switches the stock view's binding context to the nested view model, so its own
                // bindings resolve against that object.
                stockQuantityView.SetBinding(BindableObject.BindingContextProperty, "ProductStockQuantityItemViewModel", BindingMode.OneTime);
                codesLayout.Children.Add(stockQuantityView);
                detailsLayout.Children.Add(codesLayout);

                var productNameLabel = new Label();
                productNameLabel.Style = GetStyle("LabelProductName");
                productNameLabel.SetBinding(Label.TextProperty, "ProductDisplayName", BindingMode.OneTime);
                detailsLayout.Children.Add(productNameLabel);
                productLayout.Children.Add(detailsLayout);

                var imageBorder = new SfBorder { AutomationId = "textPromotionChildProductImage" };
                imageBorder.SetBinding(VisualElement.IsVisibleProperty, "IsImageVisible", BindingMode.OneTime);
                imageBorder.Style = GetStyle("SFBorderImage");
                var productImage = new CachedImage();
                productImage.SetBinding(CachedImage.SourceProperty, "ImageUrl", BindingMode.OneTime);
                productImage.Style = GetStyle("FFImageSize");
                imageBorder.Content = productImage;
                productLayout.Children.Add(imageBorder);
                rootLayout.Children.Add(productLayout);

                var quantityGrid = new Grid { Margin = new Thickness(0, 5, 0, 0), RowSpacing = 0 };
                // The two star columns split evenly whatever width is left after the fixed 60-unit
                // column and the column spacing.
                quantityGrid.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(60) }
                };

                var quantityCell = new Grid();
                var inputBorder = new SfBorder();
                inputBorder.Style = GetStyle("SFBorderInputField");
                // Grid children in the same cell are layered in the order they are added, so the
                // input border sits behind the quantity text.
                quantityCell.Children.Add(inputBorder);

                var quantityLayout = new StackLayout { HorizontalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal };

                var quantityLabel = new Label { AutomationId = "textPromotionChildProductQuantity" };
                quantityLabel.Style = GetStyle("LabelSecondary");
                // Quantity text uses the default binding mode, so it updates when the quantity
                // changes, while the attribute option is read once.
                quantityLabel.SetBinding(Label.TextProperty, "QuantityText");
                quantityLabel.VerticalTextAlignment = TextAlignment.Center;
                quantityLayout.Children.Add(quantityLabel);

                var attributeOptionLabel = new Label();
                attributeOptionLabel.SetBinding(VisualElement.IsVisibleProperty, "IsAttributeOptionAndUomVisible", BindingMode.OneTime);
                attributeOptionLabel.Style = GetStyle("LabelSecondary");
                attributeOptionLabel.SetBinding(Label.TextProperty, "ProductSelectedAttributeOption", BindingMode.OneTime);
                attributeOptionLabel.VerticalTextAlignment = TextAlignment.Center;
                quantityLayout.Children.Add(attributeOptionLabel);

                quantityCell.Children.Add(quantityLayout);
                // No row or column is set, so the cell takes column 0 and row 0, the first star
                // column.
                quantityGrid.Children.Add(quantityCell);
                rootLayout.Children.Add(quantityGrid);
                return rootLayout;
            }

            private Style GetStyle(string key)
            {
                // Entries are checked in the order parentValues yields them, and the first match
                // wins. A provider whose resources have not been created yet is skipped.
                foreach (var parent in parentValues)
                {
                    // The cast assumes the resource is a Style; any other value under this key
                    // throws InvalidCastException.
                    if (parent is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(key, out var value))
                        return (Style)value;
                    if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var dictionaryValue))
                        return (Style)dictionaryValue;
                }
                if (Application.Current is IResourcesProvider application && application.IsResourcesCreated && application.Resources.TryGetValue(key, out var applicationValue))
                    return (Style)applicationValue;
                // Reached only when neither the parentValues entries nor the application's
                // resources contain the key.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
