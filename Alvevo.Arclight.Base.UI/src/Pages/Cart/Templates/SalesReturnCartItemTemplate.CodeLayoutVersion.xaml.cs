/*
 * Builds a cart row for a sales return in code rather than XAML: a three-column grid holding a
 * product image, a stack of product details and a quantity label. Every binding uses a bare
 * property name, so it resolves against the BindingContext that the row inherits, which must
 * expose the CartItemViewModel members named here. Tapping anywhere on the row runs
 * SelectItemCommand.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Cart.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalesReturnCartItemTemplate : ContentView
    {
        public SalesReturnCartItemTemplate()
        {
            // The Auto columns size to the 60-unit image and to the quantity text. The Star column
            // gives the details stack whatever width is left.
            var mainContainer = new Grid
            {
                Padding = new Thickness(10),
                ColumnSpacing = 10,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            var selectTap = new TapGestureRecognizer();
            // The command is looked up on the row's BindingContext, the same object the labels
            // read from.
            selectTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(CartItemViewModel.SelectItemCommand));

            var barcodeLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            // The barcode editor is hidden whenever HasBarcode is false.
            barcodeLayout.SetBinding(IsVisibleProperty, nameof(CartItemViewModel.HasBarcode));

            // The "." path passes the BindingContext itself as the command parameter, so the
            // command receives the tapped item.
            selectTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            mainContainer.GestureRecognizers.Add(selectTap);

            var barcodeEntry = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand };
            // TwoWay sends text typed into the entry back to the Barcode property.
            barcodeEntry.SetBinding(Entry.TextProperty, nameof(CartItemViewModel.Barcode), BindingMode.TwoWay);
            barcodeLayout.Children.Add(barcodeEntry);

            var detailsLayout = new StackLayout { Spacing = 2 };
            detailsLayout.SetBinding(BindingContextProperty, ".");

            var skuLabel = new Label { FontSize = 12 };
            skuLabel.SetBinding(Label.TextProperty, nameof(CartItemViewModel.ProductSku));

            var nameLabel = new Label { FontAttributes = FontAttributes.Bold };
            nameLabel.SetBinding(Label.TextProperty, nameof(CartItemViewModel.ProductDisplayName));

            var productImage = new Image
            {
                WidthRequest = 60,
                HeightRequest = 60,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Start
            };
            productImage.SetBinding(IsVisibleProperty, nameof(CartItemViewModel.IsImageVisible));
            productImage.SetBinding(Image.SourceProperty, nameof(CartItemViewModel.ImageUrl));

            var quantityLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End
            };
            quantityLabel.SetBinding(Label.TextProperty, nameof(CartItemViewModel.QuantityText));

            var attributeLayout = new StackLayout();
            attributeLayout.SetBinding(BindingContextProperty, ".");
            // The attribute line is shown only when IsAttributeOptionVisible is true.
            attributeLayout.SetBinding(IsVisibleProperty, nameof(CartItemViewModel.IsAttributeOptionVisible));

            var attributeLabel = new Label { FontSize = 12 };
            attributeLabel.SetBinding(Label.TextProperty, nameof(CartItemViewModel.ProductSelectedAttributeOption));
            attributeLayout.Children.Add(attributeLabel);

            // The details stack top to bottom as SKU, name, attribute option, then barcode.
            detailsLayout.Children.Add(skuLabel);
            detailsLayout.Children.Add(nameLabel);
            detailsLayout.Children.Add(attributeLayout);
            detailsLayout.Children.Add(barcodeLayout);

            // The two numbers are column then row, so all three views share row 0.
            mainContainer.Children.Add(productImage, 0, 0);
            mainContainer.Children.Add(detailsLayout, 1, 0);
            mainContainer.Children.Add(quantityLabel, 2, 0);

            Content = mainContainer;
        }
    }
}
