/*
 * Shows a price-edit header and one row per discount item, each row holding a type label, a
 * numeric value entry and a delete button, all built in code. A parent page sets header visibility
 * and supplies commands through bindable properties. Every row reaches DeleteCommand, while the
 * row list binds to DiscountItems on the nearest ancestor binding context of type
 * IDiscountItemViewModel. Focus and tap handlers report bulk unit-price editing as true or false
 * through IsEditingBulkEditUnitPriceEventCommand, and leaving a value entry can rewrite its text.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditPriceAndCustomDiscountsView : StackLayout
    {
        public EditPriceAndCustomDiscountsView()
        {
            // Builds the whole visual tree here, so the header and the item rows exist as soon as
            // construction ends.
            InitializeComponent();
        }

        /// <summary>
        /// Drives the header grid's IsVisible through a binding whose source is this view.
        /// </summary>
        public bool ShowOriginalAndDiscountLabels
        {
            get => (bool) GetValue(ShowOriginalAndDiscountLabelsProperty);
            set => SetValue(ShowOriginalAndDiscountLabelsProperty, value);
        }

        public bool HasMultipleOriginalPrices
        {
            get => (bool) GetValue(HasMultipleOriginalPricesProperty);
            set => SetValue(HasMultipleOriginalPricesProperty, value);
        }

        public ObservableCollection<LineItemDiscountItemViewModel> DiscountItems
        {
            get => (ObservableCollection<LineItemDiscountItemViewModel>) GetValue(DiscountItemsProperty);
            set => SetValue(DiscountItemsProperty, value);
        }

        public ICommand AddCommand
        {
            get => (ICommand) GetValue(AddCommandProperty);
            set => SetValue(AddCommandProperty, value);
        }

        /// <summary>
        /// Each row's delete button binds to this and passes its own item view model as the command
        /// parameter.
        /// </summary>
        public ICommand DeleteCommand
        {
            get => (ICommand) GetValue(DeleteCommandProperty);
            set => SetValue(DeleteCommandProperty, value);
        }

        /// <summary>
        /// Receives true when bulk unit-price editing starts, on focus or tap, and false when focus
        /// leaves.
        /// </summary>
        public ICommand IsEditingBulkEditUnitPriceEventCommand
        {
            get => (ICommand) GetValue(IsEditingBulkEditUnitPriceEventCommandProperty);
            set => SetValue(IsEditingBulkEditUnitPriceEventCommandProperty, value);
        }

        public bool ToShowBulkEditUnitPrice
        {
            get => (bool) GetValue(ToShowBulkEditUnitPriceProperty);
            set => SetValue(ToShowBulkEditUnitPriceProperty, value);
        }

        public decimal? BulkEditUnitPrice
        {
            get => (decimal?) GetValue(BulkEditUnitPriceProperty);
            set => SetValue(BulkEditUnitPriceProperty, value);
        }

        public bool IsPriceEditable
        {
            get => (bool) GetValue(IsPriceEditableProperty);
            set => SetValue(IsPriceEditableProperty, value);
        }

        private void SfTextInputLayout_Focused(object sender, FocusEventArgs e)
        {
            IsEditingBulkEditUnitPriceEventCommand.Execute(true);
        }

        private void SfTextInputLayout_Unfocused(object sender, FocusEventArgs e)
        {
            IsEditingBulkEditUnitPriceEventCommand.Execute(false);
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            IsEditingBulkEditUnitPriceEventCommand.Execute(true);
        }

        private void NumericEntry_Unfocused(object sender, FocusEventArgs e)
        {
            var entry = sender as Elements.NumericEntry;
            // Only rows whose view model has IsFoc set are rewritten; any other row keeps whatever
            // was typed.
            if (entry?.BindingContext is LineItemDiscountItemViewModel viewModel && viewModel.IsFoc)
            {
                try
                {
                    // Every integer maps to one of three texts: "0" stays "0", "35" becomes "100",
                    // and "-5" becomes empty.
                    var discount = int.Parse(entry.Text);
                    if (discount == 0)
                    {
                        entry.Text = "0";
                    }
                    else if (discount > 0)
                    {
                        entry.Text = "100";
                    }
                    else
                    {
                        entry.Text = string.Empty;
                    }
                }
                catch (Exception exception)
                {
                    // Text that is not a whole number, such as "12.5", an empty string or null,
                    // throws here and clears the entry.
                    entry.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// The header columns are 3* and 4* plus two 30-unit columns. Original Price takes the
        /// first column and Price Edit spans the other three. The header's -16 bottom margin pulls
        /// the rows, which have 16 top padding, up under the labels.
        /// </summary>
        private void InitializeComponent()
        {
            var headerGrid = new Grid
            {
                Margin = new Thickness(16, 16, 0, -16),
                RowSpacing = 0
            };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            headerGrid.SetBinding(IsVisibleProperty,
                new Binding(nameof(ShowOriginalAndDiscountLabels), source: this));

            var originalPriceLabel = new Label
            {
                Style = (Style) Application.Current.Resources["LabelSecondary"],
                Text = "Original Price"
            };
            headerGrid.Children.Add(originalPriceLabel);

            var priceEditLabel = new Label
            {
                Style = (Style) Application.Current.Resources["LabelSecondary"],
                Text = "Price Edit"
            };
            Grid.SetColumn(priceEditLabel, 1);
            Grid.SetColumnSpan(priceEditLabel, 3);
            headerGrid.Children.Add(priceEditLabel);

            Children.Add(headerGrid);

            var discountItemsLayout = new StackLayout
            {
                Padding = new Thickness(0, 16)
            };
            Grid.SetRow(discountItemsLayout, 0);
            Grid.SetColumn(discountItemsLayout, 0);
            discountItemsLayout.SetBinding(BindableLayout.ItemsSourceProperty,
                new Binding("DiscountItems",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext,
                        typeof(IDiscountItemViewModel))));
            BindableLayout.SetItemTemplate(discountItemsLayout,
                new DataTemplate(CreateDiscountItemTemplateContent));

            Children.Add(discountItemsLayout);
        }

        /// <summary>
        /// One discount row of DiscountItems: its type, its value (a numeric entry that corrects a
        /// free-of-charge value when left) and, where it may go, a delete button.
        /// </summary>
        private object CreateDiscountItemTemplateContent()
        {
            var typeLabel = new Label { VerticalOptions = LayoutOptions.Center };
            typeLabel.SetBinding(Label.TextProperty, nameof(LineItemDiscountItemViewModel.DiscountTypeName));

            var valueEntry = new Elements.NumericEntry { HorizontalOptions = LayoutOptions.FillAndExpand };
            // The entry shows DiscountValue as its text, and Entry.Text binds two-way by default,
            // so a rewrite on unfocus also updates DiscountValue.
            valueEntry.SetBinding(Entry.TextProperty, nameof(LineItemDiscountItemViewModel.DiscountValue));
            // When IsDiscountValueEditable is false, the entry is disabled and the row's value
            // can't be typed.
            valueEntry.SetBinding(IsEnabledProperty, nameof(LineItemDiscountItemViewModel.IsDiscountValueEditable));
            // Every template instance subscribes the same handler, which finds its row through the
            // entry's binding context.
            valueEntry.Unfocused += NumericEntry_Unfocused;

            var deleteButton = new Button { Text = "X" };
            // The source is this view because a row's binding context is its item, not the view
            // that owns DeleteCommand.
            deleteButton.SetBinding(Button.CommandProperty, new Binding(nameof(DeleteCommand), source: this));
            // The "." path passes the row's whole item view model to the command.
            deleteButton.SetBinding(Button.CommandParameterProperty, ".");
            // The button shows only for items whose CanDelete is true.
            deleteButton.SetBinding(IsVisibleProperty, nameof(LineItemDiscountItemViewModel.CanDelete));

            return new StackLayout { Orientation = StackOrientation.Horizontal, Children = { typeLabel, valueEntry, deleteButton } };
        }
    }
}
