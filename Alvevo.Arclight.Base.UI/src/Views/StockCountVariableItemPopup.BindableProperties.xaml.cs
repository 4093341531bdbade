/*
 * Registers the Xamarin.Forms bindable properties that let a containing page pass the stock-count
 * popup for variable products two flags, a price hint text and a set of command handlers. Each
 * field is created with BindableProperty.Create, with its name taken through nameof from the
 * matching property, so a rename keeps the registered name that bindings resolve against in step.
 * The popup is listed as the declaring type for all of them.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class StockCountVariableItemPopup : BaseContentView<VariableStockCountProductDetailsItemViewModel>
    {
        /// <summary>
        /// Both boolean properties default to false whenever nothing is bound to them.
        /// </summary>
        public static readonly BindableProperty CanSelectAttributeOptionProperty =
            BindableProperty.Create(nameof(CanSelectAttributeOption), typeof(bool), typeof(StockCountVariableItemPopup), default(bool));
        public static readonly BindableProperty IsPriceInputVisibleProperty =
            BindableProperty.Create(nameof(IsPriceInputVisible), typeof(bool), typeof(StockCountVariableItemPopup), default(bool));
        /// <summary>
        /// Defaults to an empty string rather than null, so a read of an unbound hint still yields
        /// a string.
        /// </summary>
        public static readonly BindableProperty CurrentPriceHintProperty =
            BindableProperty.Create(nameof(CurrentPriceHint), typeof(string), typeof(StockCountVariableItemPopup), string.Empty);
        /// <summary>
        /// Every command property defaults to null, so a control bound to one that the parent never
        /// sets has no command to run.
        /// </summary>
        public static readonly BindableProperty ShowAttachmentsPanelCommandProperty =
            BindableProperty.Create(nameof(ShowAttachmentsPanelCommand), typeof(System.Windows.Input.ICommand), typeof(StockCountVariableItemPopup), default(System.Windows.Input.ICommand));
        public static readonly BindableProperty GoToBatchScannerPageCommandProperty =
            BindableProperty.Create(nameof(GoToBatchScannerPageCommand), typeof(System.Windows.Input.ICommand), typeof(StockCountVariableItemPopup), default(System.Windows.Input.ICommand));
        public static readonly BindableProperty NavigateToImageViewCommandProperty =
            BindableProperty.Create(nameof(NavigateToImageViewCommand), typeof(System.Windows.Input.ICommand), typeof(StockCountVariableItemPopup), default(System.Windows.Input.ICommand));
        public static readonly BindableProperty CancelCommandProperty =
            BindableProperty.Create(nameof(CancelCommand), typeof(System.Windows.Input.ICommand), typeof(StockCountVariableItemPopup), default(System.Windows.Input.ICommand));
        /// <summary>
        /// No binding mode is passed to any of these registrations, so Create's OneWay default
        /// applies and values flow from the source into the popup only.
        /// </summary>
        public static readonly BindableProperty SaveCartItemCommandProperty =
            BindableProperty.Create(nameof(SaveCartItemCommand), typeof(System.Windows.Input.ICommand), typeof(StockCountVariableItemPopup), default(System.Windows.Input.ICommand));
    }
}
