/*
 * Builds a shopping-cart line view entirely in code, binding each control by property name to
 * members of CartItemViewModel through the view's binding context, which is never set here and
 * must come from outside. The constructor first creates each leaf control and wires its bindings,
 * then nests those controls into grids and stacks, and finally assigns the root stack to Content.
 * The controls show the product image and details, a quantity row, a batch-selection row and a
 * collapsible remark editor. The private converter negates a boolean so two batch indicator images
 * can show in opposite states.
 */
using System;
using System.Globalization;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages.Cart.Templates
{
    public class CartItemTemplate : ContentView
    {
        /// <summary>
        /// Each control is assigned exactly once in the constructor. The layout code below reuses
        /// these same instances, so each must be created before the container that lists it.
        /// </summary>
        private readonly TapGestureRecognizer ImageSelectionTapRecognizer;
        private readonly Image ProductImage;
        private readonly Label ProductNameLabel;
        private readonly StackLayout ProductBarcodeOuterLayout;
        private readonly Entry ProductBarcodeEntry;
        private readonly StackLayout ProductSkuOuterLayout;
        private readonly Label ProductSkuLabel;
        private readonly StackLayout ProductStockQuantityStackLayout;
        private readonly Entry QuantityEntry;
        private readonly Stepper InventoryQuantityStepper;
        private readonly StackLayout ProductAttributeOptionStackLayout;
        private readonly Label ProductAttributeOptionLabel;
        private readonly Grid BatchButtonGrid;
        private readonly TapGestureRecognizer SelectBatchTapGestureRecognizer;
        private readonly Image ProductHasBatchNumberImageView;
        private readonly Image NoBatchIndicationImageView;
        private readonly Label BatchNumberLabel;
        private readonly Grid rootRemarkGrid;
        private readonly Button ItemRemarkButton;
        private readonly Editor ItemRemarkEditor;

        public CartItemTemplate()
        {
            ImageSelectionTapRecognizer = new TapGestureRecognizer();
            // Tapping the product image runs SelectItemCommand. No CommandParameter is bound here,
            // unlike the batch and remark commands, so this command receives no item argument.
            ImageSelectionTapRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(CartItemViewModel.SelectItemCommand));

            ProductBarcodeEntry = new Entry();
            // TwoWay pushes barcode edits back into the view model. Binding BindingContext to "."
            // hands this control the same object its parent holds, so the path above resolves
            // against the cart item.
            ProductBarcodeEntry.SetBinding(Entry.TextProperty, nameof(CartItemViewModel.Barcode), BindingMode.TwoWay);
            ProductBarcodeEntry.SetBinding(BindingContextProperty, ".");

            ProductBarcodeOuterLayout = new StackLayout { Children = { ProductBarcodeEntry } };
            ProductBarcodeOuterLayout.SetBinding(IsVisibleProperty, nameof(CartItemViewModel.HasBarcode));
            ProductBarcodeOuterLayout.SetBinding(BindingContextProperty, ".");

            ProductSkuLabel = new Label();
            ProductSkuLabel.SetBinding(Label.TextProperty, nameof(CartItemViewModel.ProductSku));

            ProductSkuOuterLayout = new StackLayout { Children = { ProductSkuLabel } };

            ProductStockQuantityStackLayout = new StackLayout();
            // This stack's context is the nested ProductStockQuantityItemViewModel, not the cart
            // item. Any binding placed on its children resolves against that nested object.
            ProductStockQuantityStackLayout.SetBinding(BindingContextProperty, nameof(CartItemViewModel.ProductStockQuantityItemViewModel));

            ProductNameLabel = new Label();
            ProductNameLabel.SetBinding(Label.TextProperty, nameof(CartItemViewModel.ProductDisplayName));

            ProductImage = new Image { Aspect = Aspect.AspectFit };
            ProductImage.GestureRecognizers.Add(ImageSelectionTapRecognizer);
            ProductImage.SetBinding(IsVisibleProperty, nameof(CartItemViewModel.IsImageVisible));
            ProductImage.SetBinding(Image.SourceProperty, nameof(CartItemViewModel.ImageUrl));

            QuantityEntry = new Entry();
            // OneWay means typing here never updates QuantityText. The displayed quantity changes
            // only when the view model raises a change for that property.
            QuantityEntry.SetBinding(Entry.TextProperty, nameof(CartItemViewModel.QuantityText), BindingMode.OneWay);

            InventoryQuantityStepper = new Stepper();
            InventoryQuantityStepper.SetBinding(BindingContextProperty, ".");

            ProductAttributeOptionLabel = new Label();
            ProductAttributeOptionLabel.SetBinding(Label.TextProperty, nameof(CartItemViewModel.ProductSelectedAttributeOption));

            ProductAttributeOptionStackLayout = new StackLayout { Children = { ProductAttributeOptionLabel } };
            ProductAttributeOptionStackLayout.SetBinding(IsVisibleProperty, nameof(CartItemViewModel.IsAttributeOptionVisible));

            SelectBatchTapGestureRecognizer = new TapGestureRecognizer();
            SelectBatchTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(CartItemViewModel.SelectBatchCommand));
            // The "." parameter passes the bound cart item itself to SelectBatchCommand, so the
            // command knows which line was tapped.
            SelectBatchTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

            ProductHasBatchNumberImageView = new Image();
            ProductHasBatchNumberImageView.SetBinding(IsVisibleProperty, nameof(CartItemViewModel.HasBatchNumber));
            ProductHasBatchNumberImageView.SetBinding(BindingContextProperty, ".");

            NoBatchIndicationImageView = new Image();
            // This image shares grid cell (0,0) with ProductHasBatchNumberImageView and uses the
            // negated flag. When HasBatchNumber is true the other image shows and this one hides;
            // when it is false the reverse holds.
            NoBatchIndicationImageView.SetBinding(IsVisibleProperty, nameof(CartItemViewModel.HasBatchNumber), converter: new InverseBooleanConverter());
            NoBatchIndicationImageView.SetBinding(BindingContextProperty, ".");

            BatchNumberLabel = new Label();
            BatchNumberLabel.SetBinding(Label.TextProperty, nameof(CartItemViewModel.BatchNumber));
            BatchNumberLabel.SetBinding(BindingContextProperty, ".");

            // The Auto column fits the indicator image, and the Star column gives the batch number
            // label all remaining width.
            BatchButtonGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            // The recognizer sits on the whole grid, so a tap on either column or on empty space
            // runs the batch command.
            BatchButtonGrid.GestureRecognizers.Add(SelectBatchTapGestureRecognizer);
            BatchButtonGrid.Children.Add(ProductHasBatchNumberImageView, 0, 0);
            BatchButtonGrid.Children.Add(NoBatchIndicationImageView, 0, 0);
            BatchButtonGrid.Children.Add(BatchNumberLabel, 1, 0);
            // The entire batch row, indicator and label included, is shown only while
            // CanSelectBatches is true.
            BatchButtonGrid.SetBinding(IsVisibleProperty, nameof(CartItemViewModel.CanSelectBatches));
            BatchButtonGrid.SetBinding(BindingContextProperty, ".");

            ItemRemarkButton = new Button();
            ItemRemarkButton.SetBinding(Button.CommandProperty, nameof(CartItemViewModel.ToggleItemRemarkCommand));
            // Like the batch command, the remark command receives the cart item itself as its
            // parameter.
            ItemRemarkButton.SetBinding(Button.CommandParameterProperty, ".");
            ItemRemarkButton.SetBinding(IsVisibleProperty, nameof(CartItemViewModel.CanAddLineItemRemark));
            ItemRemarkButton.SetBinding(BindingContextProperty, ".");

            // TextChanges lets the editor grow taller as the remark text gets longer, instead of
            // keeping a fixed height.
            ItemRemarkEditor = new Editor { AutoSize = EditorAutoSizeOption.TextChanges };
            ItemRemarkEditor.SetBinding(IsVisibleProperty, nameof(CartItemViewModel.IsItemRemarkVisible));
            // TwoWay writes edits straight back into Remark, so the view model always holds the
            // latest remark text.
            ItemRemarkEditor.SetBinding(Editor.TextProperty, nameof(CartItemViewModel.Remark), BindingMode.TwoWay);
            ItemRemarkEditor.SetBinding(BindingContextProperty, ".");

            // Two Auto rows stack the remark button above the editor, and each row takes only the
            // height its content needs.
            rootRemarkGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            rootRemarkGrid.Children.Add(ItemRemarkButton, 0, 0);
            rootRemarkGrid.Children.Add(ItemRemarkEditor, 0, 1);
            rootRemarkGrid.SetBinding(BindingContextProperty, ".");

            var productDetailsLayout = new StackLayout
            {
                Children =
                {
                    ProductNameLabel,
                    ProductBarcodeOuterLayout,
                    ProductSkuOuterLayout,
                    ProductStockQuantityStackLayout,
                    ProductAttributeOptionStackLayout
                }
            };

            var quantityLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { QuantityEntry, InventoryQuantityStepper }
            };

            // The image takes an Auto column sized to itself, and the detail stack fills the rest
            // of the width.
            var productGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            productGrid.Children.Add(ProductImage, 0, 0);
            productGrid.Children.Add(productDetailsLayout, 1, 0);

            // The root stack fixes the vertical order: product row, quantity row, batch row, then
            // the remark area.
            Content = new StackLayout
            {
                Children =
                {
                    productGrid,
                    quantityLayout,
                    BatchButtonGrid,
                    rootRemarkGrid
                }
            };
        }

        /// <summary>
        /// Negates a boolean binding value. Any value that is not a bool, including null, counts as
        /// false, so true gives false, while false and null both give true.
        /// </summary>
        private sealed class InverseBooleanConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return !(value is bool flag && flag);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Applies the same negation in the reverse direction, so target-to-source
                // conversion mirrors Convert.
                return !(value is bool flag && flag);
            }
        }
    }
}
