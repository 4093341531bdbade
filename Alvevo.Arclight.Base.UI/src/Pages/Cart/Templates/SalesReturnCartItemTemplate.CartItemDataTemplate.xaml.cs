/*
 * Builds in code the visual tree for one sales-return cart item: a separator, a tappable row with
 * barcode, SKU, product name and an optional image, then a quantity row beneath. Every value comes
 * from bindings against the item's binding context, and every style comes from dynamic resources
 * looked up by key, so both must be available at runtime. The nested class's LoadDataTemplate
 * returns the root layout, while the outer view only loads its compiled XAML.
 */
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Cart.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalesReturnCartItemTemplate : ContentView
    {
        /// <summary>
        /// Loads the compiled XAML for the view; the item layout below is assembled separately by
        /// CartItemDataTemplate.
        /// </summary>
        public SalesReturnCartItemTemplate()
        {
            InitializeComponent();
        }

        private sealed class CartItemDataTemplate
        {
            /// <summary>
            /// Returns a new tree on each call, so no element is shared between cart rows; the
            /// return type is object, leaving the caller to cast it.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Bottom padding of 10 with zero spacing sets the gap between consecutive items,
                // while spacing inside comes from child margins.
                var root = new StackLayout
                {
                    Padding = new Thickness(0, 0, 0, 10),
                    Spacing = 0
                };

                var separator = new BoxView { Margin = new Thickness(0, 0, 0, 10) };
                // A dynamic resource is resolved at runtime and follows later changes to the
                // resource dictionary under that key.
                separator.SetDynamicResource(VisualElement.StyleProperty, "Separator");
                root.Children.Add(separator);

                var itemRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };
                var tap = new TapGestureRecognizer();
                // The OneTime binding reads SelectItemCommand once when the context is set;
                // tapping anywhere in the row, details or image, invokes it.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectItemCommand", BindingMode.OneTime));
                itemRow.GestureRecognizers.Add(tap);

                var details = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0
                };

                // Wrapping lets the barcode and SKU sit side by side and move to a second line
                // when both do not fit the width.
                var codes = new FlexLayout
                {
                    JustifyContent = FlexJustify.Start,
                    Wrap = FlexWrap.Wrap
                };

                var barcodeBorder = new SfBorder();
                // HasBarcode and Barcode use the default binding mode, so they follow change
                // notifications, unlike the OneTime bindings elsewhere here.
                barcodeBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasBarcode"));
                barcodeBorder.SetDynamicResource(VisualElement.StyleProperty, "SFBorderBarcode");
                var barcodeLabel = new Label();
                barcodeLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelBarcode");
                barcodeLabel.SetBinding(Label.TextProperty, new Binding("Barcode"));
                barcodeBorder.Content = barcodeLabel;
                codes.Children.Add(barcodeBorder);

                var skuLabel = new Label { AutomationId = "textPromotionChildProductSKU" };
                Grid.SetRow(skuLabel, 2);
                skuLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSKU");
                skuLabel.SetBinding(Label.TextProperty, new Binding("ProductSku", BindingMode.OneTime));
                codes.Children.Add(skuLabel);
                details.Children.Add(codes);

                var nameLabel = new Label();
                nameLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelProductName");
                nameLabel.SetBinding(Label.TextProperty, new Binding("ProductDisplayName", BindingMode.OneTime));
                nameLabel.AutomationId = "textPromotionChildProductName";
                details.Children.Add(nameLabel);
                itemRow.Children.Add(details);

                var imageBorder = new SfBorder { AutomationId = "textPromotionChildProductImage" };
                // Visibility is fixed at bind time; when IsImageVisible is false the border and
                // its CachedImage are hidden and take no space in the row.
                imageBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsImageVisible", BindingMode.OneTime));
                imageBorder.SetDynamicResource(VisualElement.StyleProperty, "SFBorderImage");
                var image = new CachedImage();
                image.SetBinding(CachedImage.SourceProperty, new Binding("ImageUrl", BindingMode.OneTime));
                image.SetDynamicResource(VisualElement.StyleProperty, "FFImageSize");
                imageBorder.Content = image;
                itemRow.Children.Add(imageBorder);
                root.Children.Add(itemRow);

                // The two star columns split what is left after the fixed 60-unit column; ignoring
                // column spacing, a 360-wide grid gives each 150.
                var quantityGrid = new Grid
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(60) }
                    },
                    RowSpacing = 0
                };

                // Added without Grid.SetColumn, this cell lands in the first column; the other
                // columns only reserve width.
                var quantityCell = new Grid();
                var inputBorder = new SfBorder();
                inputBorder.SetDynamicResource(VisualElement.StyleProperty, "SFBorderInputField");
                // Added before the quantity row, the border is drawn underneath it, both filling
                // the same cell.
                quantityCell.Children.Add(inputBorder);

                var quantityRow = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal
                };

                var quantityLabel = new Label { AutomationId = "textPromotionChildProductQuantity" };
                quantityLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSecondary");
                // Default mode lets the shown quantity follow changes the item notifies.
                quantityLabel.SetBinding(Label.TextProperty, new Binding("QuantityText"));
                quantityLabel.VerticalTextAlignment = TextAlignment.Center;
                quantityRow.Children.Add(quantityLabel);

                var optionLabel = new Label();
                // Shown only when IsAttributeOptionVisible is true at bind time, beside the
                // quantity text in the centred row.
                optionLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAttributeOptionVisible", BindingMode.OneTime));
                optionLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSecondary");
                optionLabel.SetBinding(Label.TextProperty, new Binding("ProductSelectedAttributeOption", BindingMode.OneTime));
                optionLabel.VerticalTextAlignment = TextAlignment.Center;
                quantityRow.Children.Add(optionLabel);

                quantityCell.Children.Add(quantityRow);
                quantityGrid.Children.Add(quantityCell);
                root.Children.Add(quantityGrid);

                return root;
            }
        }
    }
}
