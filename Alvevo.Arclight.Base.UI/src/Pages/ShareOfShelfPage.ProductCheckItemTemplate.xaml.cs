/*
 * Builds in code the visual tree for one product row of the share-of-shelf page: a header with the
 * product's SKU, name and image, a row of inputs with a quantity spinner, and a separator line.
 * LoadDataTemplate creates each view, binds text, image and quantity to properties named after
 * ProductCheckItemViewModel, and fetches every named style through GetStyle. GetStyle looks in the
 * resource dictionaries of the elements in parentValues first, then in application resources, so
 * parentValues should be filled before LoadDataTemplate runs if page-level styles are wanted.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Views;
using FFImageLoading.Forms;
using Syncfusion.SfCalendar.XForms;
using Syncfusion.SfNumericUpDown.XForms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class ShareOfShelfPage : BaseContentPage<ShareOfShelfViewModel>
    {
        private sealed partial class ProductCheckItemTemplate
        {
            /// <summary>
            /// Elements whose Resources GetStyle searches, in array order; when null, only
            /// application resources are used.
            /// </summary>
            internal object[] parentValues;
            internal ShareOfShelfPage root;

            /// <summary>
            /// Each call returns a fresh StackLayout, so every row gets its own views; the bindings
            /// are plain property paths, so they resolve against whatever BindingContext the row
            /// receives, which must expose the ProductCheckItemViewModel property names.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var root = new StackLayout
                {
                    Style = GetStyle("BaseStackLayout"),
                    Padding = new Thickness(16, 8, 16, 0)
                };

                // The Star column takes all width left over for the text block, while the Auto
                // column is only as wide as the image border.
                var headerGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                var productInfo = new StackLayout { Spacing = 0 };

                var skuLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Style = GetStyle("LabelSKU")
                };
                skuLabel.SetBinding(Label.TextProperty, nameof(ProductCheckItemViewModel.ProductSku));
                productInfo.Children.Add(skuLabel);

                var nameLabel = new Label
                {
                    AutomationId = "textProductName",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Style = GetStyle("LabelSecondaryBold")
                };
                nameLabel.SetBinding(Label.TextProperty, nameof(ProductCheckItemViewModel.ProductName));
                productInfo.Children.Add(nameLabel);

                // Starts hidden with fixed text and no binding; a hidden child of a StackLayout
                // takes no space, so the header height comes from the SKU and name labels.
                var facingLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    IsVisible = false,
                    Style = GetStyle("LabelSKU"),
                    Opacity = 0.38,
                    Text = "Facing"
                };
                productInfo.Children.Add(facingLabel);

                // No column is set here, so the text block lands in column 0, the Star column.
                headerGrid.Children.Add(productInfo);

                var imageBorder = new SfBorder
                {
                    Style = GetStyle("SFBorderImage"),
                    Margin = new Thickness(12, 0, 0, 0)
                };
                // Column 1 is the Auto column, which puts the image at the right edge, with a
                // 12-unit gap from the text.
                Grid.SetColumn(imageBorder, 1);

                var productImage = new CachedImage
                {
                    HeightRequest = 30,
                    WidthRequest = 30,
                    Style = GetStyle("FFImageSize")
                };
                productImage.SetBinding(CachedImage.SourceProperty, nameof(ProductCheckItemViewModel.ProductImage));
                imageBorder.Content = productImage;

                headerGrid.Children.Add(imageBorder);
                root.Children.Add(headerGrid);

                // Two Star columns of equal weight split the row in half: combo box on the left,
                // quantity on the right.
                var inputGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                // Even while hidden, this column's Star definition still holds half the row, so
                // the quantity spinner stays in the right half.
                var comboBoxColumn = new StackLayout
                {
                    IsVisible = false,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(comboBoxColumn, 0);

                var comboBoxGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    ColumnSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };

                // The negative top margin pulls the input layout up by 10 units, offsetting
                // spacing above its input; the combo box gets no items or binding here.
                var comboBoxLayout = new SfTextInputLayout
                {
                    Margin = new Thickness(0, -10, 0, 0),
                    VerticalOptions = LayoutOptions.Start,
                    Style = GetStyle("InputLayoutCombobox"),
                    InputView = new SfComboBox()
                };
                comboBoxGrid.Children.Add(comboBoxLayout);
                comboBoxColumn.Children.Add(comboBoxGrid);
                inputGrid.Children.Add(comboBoxColumn);

                var quantityColumn = new StackLayout
                {
                    IsVisible = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(quantityColumn, 1);

                var quantityGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    ColumnSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };

                var quantityBorder = new SfBorder
                {
                    HeightRequest = 30,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Style = GetStyle("SFBorderInputField")
                };
                // Border and spinner both sit in column 0 of quantityGrid, so the later-added
                // spinner is drawn on top and the border serves as its frame.
                Grid.SetColumn(quantityBorder, 0);
                quantityGrid.Children.Add(quantityBorder);

                var quantityUpDown = new NumericUpDown
                {
                    AutomationId = "entryProductQuantity",
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // A decimal minimum of zero keeps the spinner from stepping into negative counts.
                quantityUpDown.SetValue(NumericUpDown.MinimumValueProperty, 0m);
                quantityUpDown.SetBinding(NumericUpDown.ValueProperty, nameof(ProductCheckItemViewModel.Quantity));
                quantityGrid.Children.Add(quantityUpDown);

                quantityColumn.Children.Add(quantityGrid);
                inputGrid.Children.Add(quantityColumn);
                root.Children.Add(inputGrid);

                var separator = new BoxView
                {
                    Margin = new Thickness(0, 4, 0, 0),
                    Style = GetStyle("Separator")
                };
                root.Children.Add(separator);

                return root;
            }

            /// <summary>
            /// Returns the first match; for example, if parentValues holds two elements that both
            /// define "Separator", the earlier one's style wins. Entries that are not
            /// VisualElements are skipped.
            /// </summary>
            private Style GetStyle(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element
                            && element.Resources != null
                            && element.Resources.TryGetValue(key, out var value))
                        {
                            // Throws InvalidCastException if the key names a resource that is not
                            // a Style.
                            return (Style)value;
                        }
                    }
                }

                // Fallback when no parent defines the key, or when parentValues is null.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                {
                    return (Style)appValue;
                }

                // A missing key gives null rather than an exception, so the control keeps its
                // default appearance.
                return null;
            }
        }
    }
}
