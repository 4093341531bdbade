using System.Collections.ObjectModel;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Helpers;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.UI.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditPriceAndCustomDiscountsView : StackLayout
    {
        /// <summary>
        /// These auto-properties hold their own values. Values set through XAML bindings go to the
        /// bindable properties declared below, in the BindableObject's store.
        /// </summary>
        public bool ShowOriginalAndDiscountLabels { get; set; }

        public bool HasMultipleOriginalPrices { get; set; }

        public ObservableCollection<LineItemDiscountItemViewModel> DiscountItems { get; set; }

        public ICommand AddCommand { get; set; }

        public ICommand DeleteCommand { get; set; }

        public ICommand IsEditingBulkEditUnitPriceEventCommand { get; set; }

        public bool ToShowBulkEditUnitPrice { get; set; } = false;

        public decimal? BulkEditUnitPrice { get; set; }

        public bool IsPriceEditable { get; set; }

        public static readonly BindableProperty ShowOriginalAndDiscountLabelsProperty = BindableProperty.Create("ShowOriginalAndDiscountLabels", typeof(bool), typeof(EditPriceAndCustomDiscountsView), false, BindingMode.TwoWay);

        public static readonly BindableProperty HasMultipleOriginalPricesProperty = BindableProperty.Create("HasMultipleOriginalPrices", typeof(bool), typeof(EditPriceAndCustomDiscountsView), false, BindingMode.TwoWay);

        /// <summary>
        /// The default collection is created once, when the type loads, so every view that leaves
        /// DiscountItems unbound shares that same instance.
        /// </summary>
        public static readonly BindableProperty DiscountItemsProperty = BindableProperty.Create("DiscountItems", typeof(ObservableCollection<LineItemDiscountItemViewModel>), typeof(EditPriceAndCustomDiscountsView), new ObservableCollection<LineItemDiscountItemViewModel>(), BindingMode.TwoWay);

        /// <summary>
        /// Commands are OneWay because the surrounding screen supplies them and this view never
        /// replaces them.
        /// </summary>
        public static readonly BindableProperty AddCommandProperty = BindableProperty.Create("AddCommand", typeof(ICommand), typeof(EditPriceAndCustomDiscountsView), null, BindingMode.OneWay);

        public static readonly BindableProperty DeleteCommandProperty = BindableProperty.Create("DeleteCommand", typeof(ICommand), typeof(EditPriceAndCustomDiscountsView), null, BindingMode.OneWay);

        public static readonly BindableProperty IsEditingBulkEditUnitPriceEventCommandProperty = BindableProperty.Create("IsEditingBulkEditUnitPriceEventCommand", typeof(ICommand), typeof(EditPriceAndCustomDiscountsView), null, BindingMode.OneWay);

        public static readonly BindableProperty ToShowBulkEditUnitPriceProperty = BindableProperty.Create("ToShowBulkEditUnitPrice", typeof(bool), typeof(EditPriceAndCustomDiscountsView), false, BindingMode.OneWay);

        /// <summary>
        /// TwoWay lets a bulk price typed in this view flow back to the page's view model. Null
        /// means no bulk price has been entered.
        /// </summary>
        public static readonly BindableProperty BulkEditUnitPriceProperty = BindableProperty.Create("BulkEditUnitPrice", typeof(decimal?), typeof(EditPriceAndCustomDiscountsView), null, BindingMode.TwoWay);

        public static readonly BindableProperty IsPriceEditableProperty = BindableProperty.Create("IsPriceEditable", typeof(bool), typeof(EditPriceAndCustomDiscountsView), false, BindingMode.TwoWay);

        /// <summary>
        /// InitializeComponent loads the compiled XAML. It must run before any child element
        /// defined there is used.
        /// </summary>
        public EditPriceAndCustomDiscountsView()
        {
            InitializeComponent();
        }
    }
}
