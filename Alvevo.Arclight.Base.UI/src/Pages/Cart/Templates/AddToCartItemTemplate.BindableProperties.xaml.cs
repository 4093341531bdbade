/*
 * Declares the bindable properties of this add-to-cart item view: a decimal value, its lower and
 * upper bounds and a read-only flag, each bound two-way so a change made in the view is written
 * back to the binding source.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Buttons;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Humanizer;
using Xamarin.CommunityToolkit.Behaviors;

namespace Alvevo.Arclight.Base.UI.Pages.Cart.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddToCartItemTemplate : ContentView
    {
        /// <summary>
        /// Defaults to 0m, the same as the minimum's default.
        /// </summary>
        public static readonly BindableProperty ValueProperty =
          BindableProperty.Create(nameof(Value), typeof(decimal), typeof(AddToCartItemTemplate), 0m, BindingMode.TwoWay);

        public static readonly BindableProperty MinimumValueProperty =
            BindableProperty.Create(nameof(MinimumValue), typeof(decimal), typeof(AddToCartItemTemplate), 0m, BindingMode.TwoWay);

        /// <summary>
        /// Defaults to decimal.MaxValue, so an unbound view sets no practical upper limit.
        /// </summary>
        public static readonly BindableProperty MaximumValueProperty =
            BindableProperty.Create(nameof(MaximumValue), typeof(decimal), typeof(AddToCartItemTemplate), decimal.MaxValue, BindingMode.TwoWay);

        public static readonly BindableProperty IsReadOnlyProperty =
            BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(AddToCartItemTemplate), false, BindingMode.TwoWay);
    }
}
