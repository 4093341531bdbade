/*
 * Builds Xamarin.Forms bindings by property name for this control, each call returning a new
 * Binding instance with no source set, so it follows whatever BindingContext the target element
 * has.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    public partial class BoCheckoutAddonsControl : ContentView
    {
        // Bindings against the CheckoutAddonSelectionItemViewModel shown by this control.
        internal static Binding CreateRequiredTextBinding()
        {
            // The nameof only yields the path string; it resolves against the runtime
            // BindingContext, not against the type named here.
            return new Binding(nameof(BaseCheckoutAddonItemViewModel.RequiredText));
        }

        internal static Binding CreateIsOptionEnabledBinding()
        {
            return new Binding(nameof(CheckoutAddonSelectionItemViewModel.IsOptionEnabled));
        }

        internal static Binding CreateKeyBinding()
        {
            return new Binding(nameof(BaseCheckoutAddonItemViewModel.Key));
        }

        internal static Binding CreateVisibleCheckoutAddonOptionsBinding()
        {
            return new Binding(nameof(CheckoutAddonSelectionItemViewModel.VisibleCheckoutAddonOptions));
        }

        internal static Binding CreateValueBinding()
        {
            // TwoWay writes edits made in the target control back into Value.
            return new Binding(nameof(CheckoutAddonTextItemViewModel.Value), BindingMode.TwoWay);
        }
    }
}
