/*
 * Declares the bindable properties of the price and custom discount editing view, so a page or
 * view model can bind its flags, discount list, commands and bulk unit price. Each field registers
 * a property name, value type, owning view, default value and binding mode. Properties marked
 * TwoWay let values the view sets flow back to the bound source.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class EditPriceAndCustomDiscountsView : StackLayout
    {
        public static readonly BindableProperty ShowOriginalAndDiscountLabelsProperty = BindableProperty.Create("ShowOriginalAndDiscountLabels", typeof(bool), typeof(EditPriceAndCustomDiscountsView), false, BindingMode.TwoWay);

        public static readonly BindableProperty HasMultipleOriginalPricesProperty = BindableProperty.Create("HasMultipleOriginalPrices", typeof(bool), typeof(EditPriceAndCustomDiscountsView), false, BindingMode.TwoWay);

        /// <summary>
        /// The default collection is created once, when the static field is initialized, so every
        /// view that never assigns its own list shares that same instance.
        /// </summary>
        public static readonly BindableProperty DiscountItemsProperty = BindableProperty.Create("DiscountItems", typeof(ObservableCollection<LineItemDiscountItemViewModel>), typeof(EditPriceAndCustomDiscountsView), new ObservableCollection<LineItemDiscountItemViewModel>(), BindingMode.TwoWay);

        /// <summary>
        /// The command properties are OneWay and default to null, so the view only receives
        /// commands from its binding source and has none until one is bound.
        /// </summary>
        public static readonly BindableProperty AddCommandProperty = BindableProperty.Create("AddCommand", typeof(ICommand), typeof(EditPriceAndCustomDiscountsView), null, BindingMode.OneWay);

        public static readonly BindableProperty DeleteCommandProperty = BindableProperty.Create("DeleteCommand", typeof(ICommand), typeof(EditPriceAndCustomDiscountsView), null, BindingMode.OneWay);

        public static readonly BindableProperty IsEditingBulkEditUnitPriceEventCommandProperty = BindableProperty.Create("IsEditingBulkEditUnitPriceEventCommand", typeof(ICommand), typeof(EditPriceAndCustomDiscountsView), null, BindingMode.OneWay);

        /// <summary>
        /// This is OneWay, unlike the other bool flags, so the view never writes this value back to
        /// its source.
        /// </summary>
        public static readonly BindableProperty ToShowBulkEditUnitPriceProperty = BindableProperty.Create("ToShowBulkEditUnitPrice", typeof(bool), typeof(EditPriceAndCustomDiscountsView), false, BindingMode.OneWay);

        /// <summary>
        /// Nullable and starting at null, so bindings must handle the case where no bulk unit price
        /// has been entered.
        /// </summary>
        public static readonly BindableProperty BulkEditUnitPriceProperty = BindableProperty.Create("BulkEditUnitPrice", typeof(decimal?), typeof(EditPriceAndCustomDiscountsView), null, BindingMode.TwoWay);

        public static readonly BindableProperty IsPriceEditableProperty = BindableProperty.Create("IsPriceEditable", typeof(bool), typeof(EditPriceAndCustomDiscountsView), false, BindingMode.TwoWay);
    }
}
