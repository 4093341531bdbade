/*
 * Declares the bindable properties of a StackLayout-based payment methods view so XAML can bind
 * them: three boolean flags, a collection of item view models, and add and remove commands.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiPaymentMethods : StackLayout
    {
        /// <summary>
        /// OneWay, so the flag flows only from the bound source into the view and defaults to
        /// false.
        /// </summary>
        public static readonly BindableProperty HasCustomerProperty = BindableProperty.Create(nameof(HasCustomer), typeof(bool), typeof(MultiPaymentMethods), false,
            defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// TwoWay, so a value set on the view is written back to the bound source.
        /// </summary>
        public static readonly BindableProperty HasPaymentMethodItemsProperty = BindableProperty.Create(nameof(HasPaymentMethodItems), typeof(bool), typeof(MultiPaymentMethods), false,
            defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty IsAddButtonVisibleProperty = BindableProperty.Create(nameof(IsAddButtonVisible), typeof(bool), typeof(MultiPaymentMethods), false,
            defaultBindingMode: BindingMode.TwoWay);
        /// <summary>
        /// This default collection is created once and shared by every instance whose binding does
        /// not supply its own.
        /// </summary>
        public static readonly BindableProperty PaymentMethodsProperty = BindableProperty.Create(nameof(PaymentMethods), typeof(ObservableCollection<DocumentItemViewModel>), typeof(MultiPaymentMethods), new ObservableCollection<DocumentItemViewModel>(),
            defaultBindingMode: BindingMode.TwoWay);
        /// <summary>
        /// OneTime reads the command once when the binding context is applied; later changes on the
        /// source are ignored.
        /// </summary>
        public static readonly BindableProperty AddPaymentMethodCommandProperty = BindableProperty.Create(nameof(AddPaymentMethodCommand), typeof(ICommand), typeof(MultiPaymentMethods), null,
            defaultBindingMode: BindingMode.OneTime);
        public static readonly BindableProperty RemovePaymentMethodCommandProperty = BindableProperty.Create(nameof(RemovePaymentMethodCommand), typeof(ICommand), typeof(MultiPaymentMethods), null,
            defaultBindingMode: BindingMode.OneTime);
    }
}
