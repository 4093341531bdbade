/*
 * Registers the bindable properties through which a parent page hands this view its sales-return
 * cart item view model and the commands it raises, each keyed by the name of its matching
 * property.
 */
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
    public partial class EditSalesReturnCartItemView : ContentView, IPriceEditorConsumer
    {
        /// <summary>
        /// TwoWay by default, so a view model set from inside the view is written back to the bound
        /// source as well as received from it.
        /// </summary>
        public static readonly BindableProperty EditSalesReturnCartItemViewModelProperty =
            BindableProperty.Create(nameof(EditSalesReturnCartItemViewModel),
                typeof(EditSalesReturnCartItemViewModel), typeof(EditSalesReturnCartItemView),
                defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// OneTime: the command is taken when the binding is applied, and later changes to the
        /// source property are not tracked.
        /// </summary>
        public static readonly BindableProperty SelectItemCommandProperty =
            BindableProperty.Create(nameof(SelectItemCommand), typeof(ICommand), typeof(EditSalesReturnCartItemView),
                defaultBindingMode: BindingMode.OneTime);

        public static readonly BindableProperty ConfirmCommandProperty =
            BindableProperty.Create(nameof(ConfirmCommand), typeof(ICommand), typeof(EditSalesReturnCartItemView),
                defaultBindingMode: BindingMode.OneTime);

        /// <summary>
        /// Like the other commands, it uses OneTime by default.
        /// </summary>
        public static readonly BindableProperty ToggleEditSalesReturnMainViewBottomPopupCommandProperty =
            BindableProperty.Create(nameof(ToggleEditSalesReturnMainViewBottomPopupCommand), typeof(ICommand),
                typeof(EditSalesReturnCartItemView),
                defaultBindingMode: BindingMode.OneTime);

        public static readonly BindableProperty EditUnitPriceCommandProperty =
            BindableProperty.Create(nameof(EditUnitPriceCommand), typeof(ICommand), typeof(EditSalesReturnCartItemView),
                defaultBindingMode: BindingMode.OneTime);
    }
}
