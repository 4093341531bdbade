/*
 * Builds, in code, a vertical layout for editing a line item's price and its discounts: a header
 * row with price labels above a list of discount rows. The header shows only while
 * ShowOriginalAndDiscountLabels is true. The list takes its rows from the DiscountItems of the
 * nearest ancestor binding context of type IDiscountItemViewModel, and draws each row through a
 * data template. The command properties and ToShowBulkEditUnitPrice bind one way to source, so the
 * view pushes their values out to its binding. The focus, unfocus and tap handlers report the bulk
 * unit price editing state through IsEditingBulkEditUnitPriceEventCommand.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class EditPriceAndDiscountsView : StackLayout
    {
        public static readonly BindableProperty ShowOriginalAndDiscountLabelsProperty = BindableProperty.Create(nameof(ShowOriginalAndDiscountLabels), typeof(bool), typeof(EditPriceAndDiscountsView), false, BindingMode.OneWay);
        public static readonly BindableProperty HasMultipleOriginalPricesProperty = BindableProperty.Create(nameof(HasMultipleOriginalPrices), typeof(bool), typeof(EditPriceAndDiscountsView), false, BindingMode.OneWay);
        /// <summary>
        /// The default collection is created once, when the property is registered, so every
        /// instance that never sets DiscountItems reads that same collection.
        /// </summary>
        public static readonly BindableProperty DiscountItemsProperty = BindableProperty.Create(nameof(DiscountItems), typeof(ObservableCollection<LineItemDiscountItemViewModel>), typeof(EditPriceAndDiscountsView), new ObservableCollection<LineItemDiscountItemViewModel>(), BindingMode.OneWay);

        /// <summary>
        /// Set to this view at the start of InitializeComponent and used as the source of the
        /// header's visibility binding.
        /// </summary>
        StackLayout This;

        public bool ShowOriginalAndDiscountLabels
        {
            get => (bool)GetValue(ShowOriginalAndDiscountLabelsProperty);
            set => SetValue(ShowOriginalAndDiscountLabelsProperty, value);
        }

        public bool HasMultipleOriginalPrices
        {
            get => (bool)GetValue(HasMultipleOriginalPricesProperty);
            set => SetValue(HasMultipleOriginalPricesProperty, value);
        }

        public ObservableCollection<LineItemDiscountItemViewModel> DiscountItems
        {
            get => (ObservableCollection<LineItemDiscountItemViewModel>)GetValue(DiscountItemsProperty);
            set => SetValue(DiscountItemsProperty, value);
        }

        /// <summary>
        /// OneWayToSource means values set on this view flow to the bound source, not from it.
        /// </summary>
        public static readonly BindableProperty AddCommandProperty = BindableProperty.Create(nameof(AddCommand), typeof(ICommand), typeof(EditPriceAndDiscountsView), null, BindingMode.OneWayToSource);
        public static readonly BindableProperty DeleteCommandProperty = BindableProperty.Create(nameof(DeleteCommand), typeof(ICommand), typeof(EditPriceAndDiscountsView), null, BindingMode.OneWayToSource);
        public static readonly BindableProperty IsEditingBulkEditUnitPriceEventCommandProperty = BindableProperty.Create(nameof(IsEditingBulkEditUnitPriceEventCommand), typeof(ICommand), typeof(EditPriceAndDiscountsView), null, BindingMode.OneWayToSource);
        public static readonly BindableProperty ToShowBulkEditUnitPriceProperty = BindableProperty.Create(nameof(ToShowBulkEditUnitPrice), typeof(bool), typeof(EditPriceAndDiscountsView), false, BindingMode.OneWayToSource);
        public static readonly BindableProperty BulkEditUnitPriceProperty = BindableProperty.Create(nameof(BulkEditUnitPrice), typeof(decimal?), typeof(EditPriceAndDiscountsView), null, BindingMode.OneWay);

        public ICommand AddCommand
        {
            get => (ICommand)GetValue(AddCommandProperty);
            set => SetValue(AddCommandProperty, value);
        }

        public ICommand DeleteCommand
        {
            get => (ICommand)GetValue(DeleteCommandProperty);
            set => SetValue(DeleteCommandProperty, value);
        }

        public ICommand IsEditingBulkEditUnitPriceEventCommand
        {
            get => (ICommand)GetValue(IsEditingBulkEditUnitPriceEventCommandProperty);
            set => SetValue(IsEditingBulkEditUnitPriceEventCommandProperty, value);
        }

        public bool ToShowBulkEditUnitPrice
        {
            get => (bool)GetValue(ToShowBulkEditUnitPriceProperty);
            set => SetValue(ToShowBulkEditUnitPriceProperty, value);
        }

        public decimal? BulkEditUnitPrice
        {
            get => (decimal?)GetValue(BulkEditUnitPriceProperty);
            set => SetValue(BulkEditUnitPriceProperty, value);
        }

        public EditPriceAndDiscountsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The header grid is added before the discount list, so the header sits above it. Its
        /// columns are 3*, 4*, 30 and 30: at 340 units wide the star columns share 280, as 120 and
        /// 160. The header's -16 bottom margin offsets the list's 16 top padding.
        /// </summary>
        void InitializeComponent()
        {
            This = this;
            if (StyleId == null)
                StyleId = "This";

            var headerGrid = new Grid
            {
                Margin = new Thickness(16, 16, 0, -16),
                RowSpacing = 0
            };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            headerGrid.SetBinding(IsVisibleProperty, new Binding(nameof(ShowOriginalAndDiscountLabels), source: This));

            var originalPriceLabel = new Label
            {
                Style = (Style)Application.Current.Resources["LabelSecondary"],
                Text = "Original Price"
            };
            headerGrid.Children.Add(originalPriceLabel);

            var priceEditLabel = new Label
            {
                Style = (Style)Application.Current.Resources["LabelSecondary"],
                Text = "Price Edit"
            };
            Grid.SetColumn(priceEditLabel, 1);
            Grid.SetColumnSpan(priceEditLabel, 3);
            headerGrid.Children.Add(priceEditLabel);

            Children.Add(headerGrid);

            var discountsLayout = new StackLayout
            {
                Padding = new Thickness(0, 16)
            };
            Grid.SetRow(discountsLayout, 0);
            Grid.SetColumn(discountsLayout, 0);
            discountsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("DiscountItems", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(IDiscountItemViewModel))));

            var templateLoader = new DiscountItemTemplateLoader { root = this };
            var discountItemTemplate = new DataTemplate(LoadDiscountItemTemplate);
            templateLoader.parentValues = new object[] { discountItemTemplate, discountsLayout, this };
            BindableLayout.SetItemTemplate(discountsLayout, discountItemTemplate);

            Children.Add(discountsLayout);
        }

        /// <summary>
        /// Reports true when the input layout gains focus.
        /// </summary>
        void SfTextInputLayout_Focused(object sender, FocusEventArgs e)
        {
            IsEditingBulkEditUnitPriceEventCommand.Execute(true);
        }

        void SfTextInputLayout_Unfocused(object sender, FocusEventArgs e)
        {
            // Reports false when focus leaves, ending the editing state.
            IsEditingBulkEditUnitPriceEventCommand.Execute(false);
        }

        /// <summary>
        /// A tap also reports editing as started, the same as gaining focus.
        /// </summary>
        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            IsEditingBulkEditUnitPriceEventCommand.Execute(true);
        }

        sealed partial class DiscountItemTemplateLoader
        {
            /// <summary>
            /// Filled by InitializeComponent with the discount item template, the discount list
            /// layout and this view, in that order.
            /// </summary>
            internal object[] parentValues;
            internal EditPriceAndDiscountsView root;
        }
    }
}
