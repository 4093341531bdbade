/*
 * Builds the visual layout for one line of a sales return document list, with one copy of the view
 * tree made for each item shown. Every control binds by property name to the item's own view
 * model, which the list supplies as the binding context of the returned root layout and which its
 * children inherit. A tap on the header section goes up to the page's
 * SalesReturnDocumentBindingViewModel and runs its ShowOrderCommand with the tapped item as the
 * argument. The quantity entry is the one two-way binding, so typed quantities flow back into the
 * item view model.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class SalesReturnDocumentBindingPage : BaseContentPage<SalesReturnDocumentBindingViewModel>
    {
        // item layout of a sales return document line
        private static DataTemplate SalesReturnDocumentBindingItemTemplate => new DataTemplate(() =>
        {
            // The labels are created and bound here but placed on screen only further down, so
            // their order in this block does not set their display order.
            var documentDateLabel = new Label();
            documentDateLabel.SetBinding(Label.TextProperty, nameof(SalesReturnDocumentBindingItemViewModel.DocumentDate));

            var unitPriceLabel = new Label();
            unitPriceLabel.SetBinding(Label.TextProperty, nameof(SalesReturnDocumentBindingItemViewModel.UnitPrice));

            var batchNumberCaptionLabel = new Label();
            batchNumberCaptionLabel.SetBinding(Label.TextProperty, nameof(SalesReturnDocumentBindingItemViewModel.BatchNumber));

            var batchNumberLabel = new Label();
            batchNumberLabel.SetBinding(Label.TextProperty, nameof(SalesReturnDocumentBindingItemViewModel.BatchNumber));

            var documentTypeLabel = new Label();
            documentTypeLabel.SetBinding(Label.TextProperty, nameof(SalesReturnDocumentBindingItemViewModel.DocumentType));

            var documentNumberLabel = new Label();
            documentNumberLabel.SetBinding(Label.TextProperty, nameof(SalesReturnDocumentBindingItemViewModel.DocumentNumber));

            var itemTapGestureRecognizer = new TapGestureRecognizer();
            // The template's binding context is the item, not the page, so the command is found by
            // walking up the visual tree to the first ancestor whose binding context is a
            // SalesReturnDocumentBindingViewModel.
            itemTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(SalesReturnDocumentBindingViewModel.ShowOrderCommand),
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(SalesReturnDocumentBindingViewModel))));
            // The path "." binds to the binding context itself, so the command receives the whole
            // item view model rather than one of its properties.
            itemTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

            var totalQuantityLabel = new Label();
            totalQuantityLabel.SetBinding(Label.TextProperty, nameof(SalesReturnDocumentBindingItemViewModel.TotalQuantity));

            var selectedAttributeOptionLabel = new Label();
            selectedAttributeOptionLabel.SetBinding(Label.TextProperty, nameof(SalesReturnDocumentBindingItemViewModel.SelectedVisibleAttributeOption));

            var totalPriceLabel = new Label();
            totalPriceLabel.SetBinding(Label.TextProperty, nameof(SalesReturnDocumentBindingItemViewModel.TotalPrice));

            // Returned and remaining quantity share one visibility flag, so the two labels always
            // appear or disappear together.
            var returnedQuantityLabel = new Label();
            returnedQuantityLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(SalesReturnDocumentBindingItemViewModel.ShowRemainReturned));
            returnedQuantityLabel.SetBinding(Label.TextProperty, nameof(SalesReturnDocumentBindingItemViewModel.ReturnedQuantity));

            var remainingQuantityLabel = new Label();
            remainingQuantityLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(SalesReturnDocumentBindingItemViewModel.ShowRemainReturned));
            remainingQuantityLabel.SetBinding(Label.TextProperty, nameof(SalesReturnDocumentBindingItemViewModel.RemainingQuantity));

            // Disabling this layout through IsAttributeOptionEnabled also disables the product and
            // attribute option labels placed in it.
            var attributeOptionLayout = new StackLayout();
            attributeOptionLayout.SetBinding(VisualElement.IsEnabledProperty, nameof(SalesReturnDocumentBindingItemViewModel.IsAttributeOptionEnabled), BindingMode.OneWay);
            attributeOptionLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(SalesReturnDocumentBindingItemViewModel.IsAttributeOptionVisible), BindingMode.OneWay);

            // As with the header tap, "." passes the item view model itself as the command
            // parameter.
            var attributeOptionTapGestureRecognizer = new TapGestureRecognizer();
            attributeOptionTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

            var productLabel = new Label();
            productLabel.SetBinding(Label.TextProperty, nameof(SalesReturnDocumentBindingItemViewModel.Product));

            var attributeOptionLabel = new Label();
            attributeOptionLabel.SetBinding(Label.TextProperty, nameof(SalesReturnDocumentBindingItemViewModel.SelectedVisibleAttributeOption));
            attributeOptionLabel.GestureRecognizers.Add(attributeOptionTapGestureRecognizer);

            attributeOptionLayout.Children.Add(productLabel);
            attributeOptionLayout.Children.Add(attributeOptionLabel);

            // The picker's choices come from each item's own UomConversionItems, so different
            // lines can offer different unit conversions.
            var uomPicker = new Picker();
            uomPicker.SetBinding(Picker.ItemsSourceProperty, nameof(SalesReturnDocumentBindingItemViewModel.UomConversionItems));

            // The numeric keyboard only limits what the on-screen keyboard offers; the text still
            // reaches Quantity through the binding below.
            var quantityEntry = new Entry { Keyboard = Keyboard.Numeric };
            quantityEntry.SetBinding(Entry.TextProperty, nameof(SalesReturnDocumentBindingItemViewModel.Quantity), BindingMode.TwoWay);

            // Because this recognizer is attached to the whole quantity row, it covers both the
            // picker and the entry.
            var quantityTapGestureRecognizer = new TapGestureRecognizer();
            quantityTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

            var quantityLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            quantityLayout.Children.Add(uomPicker);
            quantityLayout.Children.Add(quantityEntry);
            quantityLayout.GestureRecognizers.Add(quantityTapGestureRecognizer);

            // The tap recognizer is attached to this header stack alone, so only taps on the date,
            // price, batch and document labels open the order, not taps on the quantity or
            // attribute rows.
            var headerLayout = new StackLayout();
            headerLayout.Children.Add(documentDateLabel);
            headerLayout.Children.Add(unitPriceLabel);
            headerLayout.Children.Add(batchNumberCaptionLabel);
            headerLayout.Children.Add(batchNumberLabel);
            headerLayout.Children.Add(documentTypeLabel);
            headerLayout.Children.Add(documentNumberLabel);
            headerLayout.GestureRecognizers.Add(itemTapGestureRecognizer);

            // Children are shown top to bottom in the order they are added: header, totals,
            // attribute option, returned and remaining quantities, then the attribute row and the
            // quantity row.
            var itemLayout = new StackLayout();
            itemLayout.Children.Add(headerLayout);
            itemLayout.Children.Add(totalQuantityLabel);
            itemLayout.Children.Add(selectedAttributeOptionLabel);
            itemLayout.Children.Add(totalPriceLabel);
            itemLayout.Children.Add(returnedQuantityLabel);
            itemLayout.Children.Add(remainingQuantityLabel);
            itemLayout.Children.Add(attributeOptionLayout);
            itemLayout.Children.Add(quantityLayout);

            // This stack is the root view that the list gives the item's binding context, and
            // every binding above resolves against that context.
            return itemLayout;
        });
    }
}
