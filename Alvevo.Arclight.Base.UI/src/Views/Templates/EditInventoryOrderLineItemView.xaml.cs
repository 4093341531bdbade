/*
 * Reusable Xamarin.Forms view for editing one inventory order line item. It exposes two bindable
 * properties that a containing page or template can set: the line item's view model and a parent
 * object implementing IEditInventoryOrderLineItemViewModelParent. Both default to null and bind
 * one-way.
 */
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
    public partial class EditInventoryOrderLineItemView : ContentView
    {

        /// <summary>
        /// OneWay mode means updates flow only from the binding source into this view, never back.
        /// The value stays null until a binding or setter supplies it.
        /// </summary>
        public static readonly BindableProperty InventoryOrderLineItemViewModelProperty = BindableProperty.Create(nameof(InventoryOrderLineItemViewModel), typeof(InventoryOrderLineItemViewModel), typeof(EditInventoryOrderLineItemView), null, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty IEditInventoryOrderLineItemViewModelParentProperty = BindableProperty.Create(nameof(IEditInventoryOrderLineItemViewModelParent), typeof(IEditInventoryOrderLineItemViewModelParent), typeof(EditInventoryOrderLineItemView), null, defaultBindingMode: BindingMode.OneWay);

        public InventoryOrderLineItemViewModel InventoryOrderLineItemViewModel
        {
            // The cast reads from the BindableProperty store, so the getter returns null when
            // nothing has been set.
            get => (InventoryOrderLineItemViewModel)GetValue(InventoryOrderLineItemViewModelProperty);
            set => SetValue(InventoryOrderLineItemViewModelProperty, value);
        }

        public IEditInventoryOrderLineItemViewModelParent IEditInventoryOrderLineItemViewModelParent
        {
            get => (IEditInventoryOrderLineItemViewModelParent)GetValue(IEditInventoryOrderLineItemViewModelParentProperty);
            set => SetValue(IEditInventoryOrderLineItemViewModelParentProperty, value);
        }

        public EditInventoryOrderLineItemView()
        {
            // Builds the XAML-defined layout. It must run before any child controls are accessed.
            InitializeComponent();
        }
    }
}
