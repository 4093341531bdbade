/*
 * Builds, in code, the view for one product in the stock count page. The view has a header with
 * the product SKU, name and a thumbnail, a title row for the expiry date and quantity columns, a
 * list with one row per item, and a closing separator. Every binding uses a property name of
 * ProductCheckItemGroupViewModel, so values appear only once the view's BindingContext is such a
 * group. Styles, the background colour and the item template are read from the page's Resources by
 * key when the method runs, so those keys must already exist; indexing a missing key throws.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using FFImageLoading.Forms;
using ReactiveUI;
using Syncfusion.XForms.Border;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class StockCountAdvancePage : BaseContentPage<StockCountAdvanceViewModel>
    {
        /// <summary>
        /// Each call builds a new, unshared view tree. Its bindings stay unresolved until a
        /// BindingContext is set on it or inherited from a parent.
        /// </summary>
        public View LoadDataTemplate()
        {
            var productSkuLabel = new Label
            {
                AutomationId = "textProductSKU",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)Resources["LabelSKU"]
            };
            productSkuLabel.SetBinding(Label.TextProperty, nameof(ProductCheckItemGroupViewModel.ProductSku));

            var productNameLabel = new Label
            {
                AutomationId = "textProductName",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)Resources["LabelSecondaryBold"]
            };
            productNameLabel.SetBinding(Label.TextProperty, nameof(ProductCheckItemGroupViewModel.ProductName));

            var productImage = new CachedImage
            {
                HeightRequest = 30,
                WidthRequest = 30,
                Style = (Style)Resources["FFImageSize"]
            };
            productImage.SetBinding(CachedImage.SourceProperty, nameof(ProductCheckItemGroupViewModel.ProductImage));

            var imageBorder = new SfBorder
            {
                Style = (Style)Resources["SFBorderImage"],
                Margin = new Thickness(12, 0, 0, 0),
                Content = productImage
            };
            // The thumbnail goes in the header's Auto column, which is only as wide as the
            // bordered image plus its 12-unit left margin. The text stack in the star column takes
            // all the remaining width.
            Grid.SetColumn(imageBorder, 1);

            var headerGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) } },
                RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) } },
                Children = {
                    new StackLayout{
                        // The "Facing" label is created with IsVisible set to false, so it takes
                        // no space in the stack and the SKU and name lines sit directly under each
                        // other.
                        Spacing = 0,
                        Children = {
                            productSkuLabel,
                            productNameLabel,
                            new Label{
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                IsVisible = false,
                                Style = (Style)Resources["LabelSKU"],
                                Opacity = 0.38,
                                Text = "Facing"
                            }
                        }
                    },
                    imageBorder
                }
            };

            var expiryDateLabel = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Style = (Style)Resources["LabelSKU"],
                Text = "Expiry date"
            };
            Grid.SetColumn(expiryDateLabel, 0);

            var quantityLabel = new Label
            {
                AutomationId = "textProductQuantity",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Style = (Style)Resources["LabelSKU"],
                Text = "Quantity"
            };
            Grid.SetColumn(quantityLabel, 1);

            var spacerLabel = new Label
            {
                AutomationId = "textProductQuantity",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = ""
            };
            // The spacer has empty text, so its width comes only from the "TextInputHeightDefault"
            // resource. That width sets the Auto third column of the title row, and it updates if
            // the resource changes later.
            spacerLabel.SetDynamicResource(VisualElement.WidthRequestProperty, "TextInputHeightDefault");
            Grid.SetColumn(spacerLabel, 2);

            var itemList = new StackLayout
            {
                Spacing = 4
            };
            // BindableLayout adds one child to this stack for each ItemList entry, using the
            // template named below. The template is looked up once, when this view is built.
            itemList.SetBinding(BindableLayout.ItemsSourceProperty, nameof(ProductCheckItemGroupViewModel.ItemList));
            BindableLayout.SetItemTemplate(itemList, (DataTemplate)Resources["ExpiryDateQuantityTemplate"]);

            var root = new StackLayout
            {
                BackgroundColor = (Color)Resources["GreyBaseBackground"],
                Spacing = 0,
                Children = {
                    new StackLayout{
                        Style = (Style)Resources["BaseStackLayout"],
                        Padding = new Thickness(16, 8, 16, 0),
                        Children = {
                            headerGrid,
                            new StackLayout{
                                Children = {
                                    new Grid{
                                        // The two star columns split whatever width the Auto
                                        // spacer column leaves. For example, with 300 units of
                                        // width and a 40-unit spacer, the expiry and quantity
                                        // titles each get 130.
                                        ColumnDefinitions = new ColumnDefinitionCollection{new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)}, new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)}, new ColumnDefinition{Width = new GridLength(1, GridUnitType.Auto)}},
                                        Children = {
                                            expiryDateLabel,
                                            quantityLabel,
                                            spacerLabel
                                        }
                                    },
                                    itemList
                                }
                            },
                            new BoxView{
                                Margin = new Thickness(0, 4, 0, 0),
                                Style = (Style)Resources["Separator"]
                            }
                        }
                    }
                }
            };
            // The row index only has an effect if the returned view is placed inside a Grid. In
            // that case it goes in the second row.
            Grid.SetRow(root, 1);

            return root;
        }
    }
}
