/*
 * Builds, in code, a card for one order line item: a five-column, five-row grid of labels, a chip
 * and an image, each bound by property name to a LineItemViewModel, wrapped in a white rounded
 * frame. The constructor only loads the compiled XAML. CreateLineItemView shares no state and
 * returns a new view tree on each call, so every item gets its own controls. The bindings resolve
 * against whatever BindingContext the returned frame receives or inherits. Tapping the grid runs
 * that context's SelectItemCommand.
 */
namespace Alvevo.Arclight.Base.UI.Pages
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Alvevo.Arclight.Base.Core.ItemViewModels;
    using Syncfusion.XForms.Buttons;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvvmCross.Forms.Presenters.Attributes.MvxContentPagePresentationAttribute(WrapInNavigationPage = true)]
    public partial class OrderPageDirect : BaseContentPage<Alvevo.Arclight.Base.Core.ViewModels.OrderViewModelDirect>
    {
        public OrderPageDirect()
        {
            this.InitializeComponent();
        }

        private View CreateLineItemView()
        {
            // Column 0 is a fixed 4-unit strip and column 4 a fixed 100 units for the image.
            // Columns 1 to 3 split the remaining width equally: a 304-unit grid leaves (304 - 4 -
            // 100) = 200, less column spacing, giving each about 66 units.
            Grid rowGrid = new Grid { RowSpacing = 2 };
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = 4 });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = 100 });

            // All rows are Auto, so a row holding only hidden or no views adds no height. Row 0
            // takes the nested chip grid, rows 1 to 3 take code, name, weight and quantity, and
            // the image spans all five rows.
            rowGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            rowGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            rowGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            rowGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            rowGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            // This label shows Remark, as its bindings below set, and sits in the nested grid's
            // middle row.
            Label prdSelectedAttrName = new Label();

            Label prdSelectedBatchNo = new Label();

            SfChip prdSelectedAttrChip = new SfChip
            {
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Fill,
                CornerRadius = 15,
                ShowCloseButton = false
            };

            // The chip shows only while IsAttributeOptionAndUomVisible is true, so its Auto row
            // collapses otherwise.
            prdSelectedAttrChip.SetBinding(SfChip.IsVisibleProperty, nameof(LineItemViewModel.IsAttributeOptionAndUomVisible));
            prdSelectedAttrChip.SetBinding(SfChip.TextProperty, nameof(LineItemViewModel.ProductSelectedAttributeOption));
            prdSelectedAttrChip.Margin = 0;

            prdSelectedBatchNo.SetBinding(Grid.IsVisibleProperty, nameof(LineItemViewModel.HasBatchNumber));
            prdSelectedBatchNo.SetBinding(Grid.BindingContextProperty, ".");
            prdSelectedBatchNo.SetBinding(Label.TextProperty, nameof(LineItemViewModel.BatchNumber));
            prdSelectedBatchNo.Margin = 0;

            prdSelectedAttrName.SetBinding(Grid.IsVisibleProperty, nameof(LineItemViewModel.HasRemark));
            prdSelectedAttrName.SetBinding(Grid.BindingContextProperty, ".");
            prdSelectedAttrName.SetBinding(Label.TextProperty, nameof(LineItemViewModel.Remark));

            prdSelectedAttrName.Margin = 0;

            Label productCode = new Label();
            productCode.SetBinding(Label.TextProperty, nameof(LineItemViewModel.ProductSku));
            productCode.FontAttributes = FontAttributes.Bold;
            // These attached Grid.Row and Grid.Column values are read by the plain Children.Add
            // calls further down, so they must be set before those calls.
            Grid.SetColumn(productCode, 1);
            Grid.SetRow(productCode, 1);
            productCode.Margin = new Thickness(10, 0, 0, 0);

            Label productName = new Label();
            productName.SetBinding(Label.TextProperty, nameof(LineItemViewModel.ProductDisplayName));
            Grid.SetColumn(productName, 1);
            Grid.SetRow(productName, 2);
            // The name spans columns 1 to 3 to use all the text width. On row 3, weight spans
            // columns 1 and 2 so it leaves column 3 to the quantity label.
            Grid.SetColumnSpan(productName, 3);
            productName.FontAttributes = FontAttributes.Bold;
            productName.Margin = new Thickness(10, 0, 0, 0);

            Label productWeight = new Label();
            productWeight.SetBinding(Grid.IsVisibleProperty, nameof(LineItemViewModel.HasProductWeight));
            productWeight.SetBinding(Grid.BindingContextProperty, ".");
            productWeight.SetBinding(Label.TextProperty, nameof(LineItemViewModel.ProductWeightDisplay));
            Grid.SetColumn(productWeight, 1);
            Grid.SetRow(productWeight, 3);
            Grid.SetColumnSpan(productWeight, 2);
            productWeight.FontAttributes = FontAttributes.Bold;
            productWeight.Margin = new Thickness(10, 0, 0, 0);

            Label productQty = new Label();
            productQty.SetBinding(Grid.BindingContextProperty, ".");
            productQty.SetBinding(Label.TextProperty, nameof(LineItemViewModel.QuantityText));
            Grid.SetColumn(productQty, 3);
            Grid.SetRow(productQty, 3);
            productQty.FontAttributes = FontAttributes.Bold;
            productQty.Margin = new Thickness(0, 0, 8, 0);

            // AspectFit scales the whole picture inside the 100-unit column without cropping it.
            // Because the image spans all rows, a tall image makes the card taller.
            Image productImage = new Image() { Margin = new Thickness(5, 5, 0, 0), Aspect = Aspect.AspectFit };
            productImage.SetBinding(Grid.IsVisibleProperty, nameof(LineItemViewModel.IsImageVisible));
            productImage.SetBinding(Image.SourceProperty, nameof(LineItemViewModel.ImageUrl));
            Grid.SetColumn(productImage, 4);
            Grid.SetRowSpan(productImage, 5);

            // The nested grid stacks chip, remark and batch number vertically inside the outer
            // grid's column 1, row 0, without spanning into columns 2 and 3.
            Grid selectedProductToAdd = new Grid();
            selectedProductToAdd.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            selectedProductToAdd.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            selectedProductToAdd.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            selectedProductToAdd.Children.Add(prdSelectedAttrChip, 0, 0);
            selectedProductToAdd.Children.Add(prdSelectedAttrName, 0, 1);
            selectedProductToAdd.Children.Add(prdSelectedBatchNo, 0, 2);

            // The (view, left, top) overload places the nested grid at column 1, row 0. The
            // remaining adds rely on the attached positions set earlier.
            rowGrid.Children.Add(selectedProductToAdd, 1, 0);
            rowGrid.Children.Add(productImage);
            rowGrid.Children.Add(productCode);
            rowGrid.Children.Add(productName);
            rowGrid.Children.Add(productWeight);
            rowGrid.Children.Add(productQty);

            // The recognizer is attached to the grid, which the frame's zero padding lets fill the
            // whole card, so a tap anywhere on it runs the bound command.
            TapGestureRecognizer selectRecognizer = new TapGestureRecognizer();
            selectRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(LineItemViewModel.SelectItemCommand));
            rowGrid.GestureRecognizers.Add(selectRecognizer);

            // The 18-unit side margins inset the card from the edges, and the 2-unit top and
            // bottom margins leave a 4-unit gap between stacked cards.
            Frame background = new Frame
            {
                BackgroundColor = Color.White,
                Content = rowGrid,
                Margin = new Thickness(18, 2, 18, 2),
                CornerRadius = 12,
                VerticalOptions = LayoutOptions.Center,
                HasShadow = false,
                Padding = 0
            };

            // The frame carries no BindingContext of its own; until one is set or inherited, the
            // bound labels, chip and image show nothing.
            return background;
        }
    }
}
