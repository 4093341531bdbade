/*
 * A reusable Xamarin.Forms view whose layout comes from compiled XAML, and which exposes three
 * command properties for a host page to bind. The commands cover returning from the edit-address
 * bottom popup, opening that popup, and removing a line item's delivery address. The XAML elements
 * inside the view presumably invoke these commands, but the view itself holds no other state.
 */
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Icons;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryAddressView : ContentView
    {
        /// <summary>
        /// OneTime binding reads the command once, when the binding is applied, so replacing the
        /// command on the source later does not reach the view; the default is null.
        /// </summary>
        public static readonly BindableProperty BackFromEditDeliveryAddressBottomPopupCommandProperty =
            BindableProperty.Create(nameof(BackFromEditDeliveryAddressBottomPopupCommand), typeof(ICommand), typeof(DeliveryAddressView), null, BindingMode.OneTime);

        public ICommand BackFromEditDeliveryAddressBottomPopupCommand
        {
            // Returns null until a command is set or bound, so anything invoking it must tolerate
            // null.
            get => (ICommand)GetValue(BackFromEditDeliveryAddressBottomPopupCommandProperty);
            set => SetValue(BackFromEditDeliveryAddressBottomPopupCommandProperty, value);
        }

        public static readonly BindableProperty NavigateEditDeliveryAddressBottomPopupCommandProperty =
            BindableProperty.Create(nameof(NavigateEditDeliveryAddressBottomPopupCommand), typeof(ICommand), typeof(DeliveryAddressView), null, BindingMode.OneTime);

        public ICommand NavigateEditDeliveryAddressBottomPopupCommand
        {
            get => (ICommand)GetValue(NavigateEditDeliveryAddressBottomPopupCommandProperty);
            set => SetValue(NavigateEditDeliveryAddressBottomPopupCommandProperty, value);
        }

        public static readonly BindableProperty RemoveLineItemDeliveryAddressCommandProperty =
            BindableProperty.Create(nameof(RemoveLineItemDeliveryAddressCommand), typeof(ICommand), typeof(DeliveryAddressView), null, BindingMode.OneTime);

        public ICommand RemoveLineItemDeliveryAddressCommand
        {
            get => (ICommand)GetValue(RemoveLineItemDeliveryAddressCommandProperty);
            set => SetValue(RemoveLineItemDeliveryAddressCommandProperty, value);
        }

        public DeliveryAddressView()
        {
            // Builds the element tree from the compiled XAML; named elements do not exist before
            // this call.
            InitializeComponent();
        }
    }
}
