/*
 * Registers the bindable properties that let a host page configure this popup for a wholesale
 * stock count item. There are two boolean flags and five command slots. Each one binds one-way, so
 * values flow from the binding source into the popup and are never written back.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockCountWholesaleItemPopup : BaseContentView<WholesaleStockCountProductDetailsItemViewModel>
    {





        #region bindable properties
        /// <summary>
        /// Defaults to false, so attribute option selection stays off until a binding supplies
        /// true.
        /// </summary>
        public static readonly BindableProperty CanSelectAttributeOptionProperty = BindableProperty.Create(nameof(CanSelectAttributeOption), typeof(bool), typeof(StockCountWholesaleItemPopup), default(bool), BindingMode.OneWay);

        /// <summary>
        /// Unlike the other flag, this defaults to true, so the popup starts in edit mode unless a
        /// binding sets it to false.
        /// </summary>
        public static readonly BindableProperty IsEditModeProperty = BindableProperty.Create(nameof(IsEditMode), typeof(bool), typeof(StockCountWholesaleItemPopup), true, BindingMode.OneWay);

        /// <summary>
        /// Using nameof for the property name keeps the registered name matched to the instance
        /// property of the same name. The default is null, so the slot stays empty until the host
        /// binds a command.
        /// </summary>
        public static readonly BindableProperty ShowAttachmentsPanelCommandProperty = BindableProperty.Create(
              propertyName: nameof(ShowAttachmentsPanelCommand),
              returnType: typeof(System.Windows.Input.ICommand),
              declaringType: typeof(StockCountWholesaleItemPopup),
              defaultValue: default(System.Windows.Input.ICommand),
              defaultBindingMode: BindingMode.OneWay
              );
        
        /// <summary>
        /// Follows the same pattern as the other command slots: a null default and one-way flow
        /// from the host's command into the popup.
        /// </summary>
        public static readonly BindableProperty CancelCommandProperty = BindableProperty.Create(
            propertyName: nameof(CancelCommand),
            returnType: typeof(System.Windows.Input.ICommand),
            declaringType: typeof(StockCountWholesaleItemPopup),
            defaultValue: default(System.Windows.Input.ICommand),
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Receives the host's command through the same one-way, null-default registration.
        /// </summary>
        public static readonly BindableProperty SaveCartItemCommandProperty = BindableProperty.Create(
            propertyName: nameof(SaveCartItemCommand),
            returnType: typeof(System.Windows.Input.ICommand),
            declaringType: typeof(StockCountWholesaleItemPopup),
            defaultValue: default(System.Windows.Input.ICommand),
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Registered identically to the other command slots.
        /// </summary>
        public static readonly BindableProperty EditWholesaleStockCountItemCommandProperty = BindableProperty.Create(
            propertyName: nameof(EditWholesaleStockCountItemCommand),
            returnType: typeof(System.Windows.Input.ICommand),
            declaringType: typeof(StockCountWholesaleItemPopup),
            defaultValue: default(System.Windows.Input.ICommand),
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// The property name is used as it stands, because nameof ties the registered name to that
        /// exact member name.
        /// </summary>
        public static readonly BindableProperty EditWholesaleStockCountDammagedItemCommandProperty = BindableProperty.Create(
            propertyName: nameof(EditWholesaleStockCountDammagedItemCommand),
            returnType: typeof(System.Windows.Input.ICommand),
            declaringType: typeof(StockCountWholesaleItemPopup),
            defaultValue: default(System.Windows.Input.ICommand),
            defaultBindingMode: BindingMode.OneWay);
        #endregion
    }
}
