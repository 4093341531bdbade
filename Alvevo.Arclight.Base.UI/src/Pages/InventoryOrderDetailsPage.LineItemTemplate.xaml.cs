/*
 * Builds the row template for an order's line items in a list: each cell shows a fixed-size
 * product image beside a vertical stack of product details, with an editable batch number entry.
 * Every control binds to properties of the item's LineItemViewModel, and the image and several
 * sections are shown or hidden by boolean flags on that item.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class InventoryOrderDetailsPage : BaseContentPage<InventoryOrderDetailsViewModel>
    {
        /// <summary>
        /// Each call creates a new template, and the same factory can then produce any number of
        /// cells.
        /// </summary>
        private static DataTemplate CreateLineItemTemplate()
        {
            // The factory runs once for each cell the list creates, so every cell gets its own
            // controls that bind to whichever item it is given.
            return new DataTemplate(() =>
            {
                // AspectFit scales the image to fit inside the 60 by 60 box without cropping,
                // keeping each row's image column the same width.
                var image = new Image { WidthRequest = 60, HeightRequest = 60, Aspect = Aspect.AspectFit };
                image.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemViewModel.IsImageVisible));
                image.SetBinding(Image.SourceProperty, nameof(LineItemViewModel.ImageUrl));

                var skuLabel = new Label { FontSize = 12 };
                skuLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.ProductSku));

                var nameLabel = new Label { FontAttributes = FontAttributes.Bold };
                nameLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.ProductDisplayName));

                var weightLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                weightLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemViewModel.HasProductWeight));
                // Binding the context to "." hands this layout the same line item as its parent,
                // so the child label's binding resolves against that item.
                weightLayout.SetBinding(BindableObject.BindingContextProperty, ".");
                var weightLabel = new Label { FontSize = 12 };
                weightLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.ProductWeightDisplay));
                weightLayout.Children.Add(weightLabel);

                // Quantity has no visibility binding, so it appears for every item.
                var quantityLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                quantityLayout.SetBinding(BindableObject.BindingContextProperty, ".");
                var quantityLabel = new Label();
                quantityLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.Quantity));
                quantityLayout.Children.Add(quantityLabel);

                var attributeLabel = new Label { FontSize = 12 };
                attributeLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemViewModel.IsAttributeOptionVisible));
                attributeLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.ProductSelectedAttributeOption));

                var batchLayout = new StackLayout();
                batchLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemViewModel.HasBatchNumber));
                batchLayout.SetBinding(BindableObject.BindingContextProperty, ".");
                var batchEntry = new Entry();
                // TwoWay writes the user's typed text back into the item's BatchNumber, so edits
                // are kept on the view model and not only in the cell.
                batchEntry.SetBinding(Entry.TextProperty, nameof(LineItemViewModel.BatchNumber), BindingMode.TwoWay);
                batchEntry.SetBinding(BindableObject.BindingContextProperty, ".");
                batchLayout.Children.Add(batchEntry);

                var remarkLayout = new StackLayout();
                remarkLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(LineItemViewModel.HasRemark));
                remarkLayout.SetBinding(BindableObject.BindingContextProperty, ".");
                var remarkLabel = new Label { FontSize = 12 };
                remarkLabel.SetBinding(Label.TextProperty, nameof(LineItemViewModel.Remark));
                remarkLayout.Children.Add(remarkLabel);

                // FillAndExpand lets the details take the row's remaining width after the image.
                var details = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
                details.Children.Add(skuLabel);
                details.Children.Add(nameLabel);
                details.Children.Add(weightLayout);
                details.Children.Add(quantityLayout);
                details.Children.Add(attributeLabel);
                details.Children.Add(batchLayout);
                details.Children.Add(remarkLayout);

                var row = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(10) };
                row.Children.Add(image);
                row.Children.Add(details);
                // Returning a ViewCell makes the row usable as a list cell.
                return new ViewCell { View = row };
            });
        }
    }
}
