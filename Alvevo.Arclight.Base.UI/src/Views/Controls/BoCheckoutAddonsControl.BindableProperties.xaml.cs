/*
 * Exposes the checkout add-on list and an add-attachment command as bindable properties so a page
 * can bind them in XAML, with each getter and setter routing through GetValue and SetValue on its
 * static BindableProperty field.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoCheckoutAddonsControl : ContentView
    {
        public ObservableCollection<BaseCheckoutAddonItemViewModel> CheckoutAddons
        {
            get => (ObservableCollection<BaseCheckoutAddonItemViewModel>)GetValue(CheckoutAddonsProperty);
            set => SetValue(CheckoutAddonsProperty, value);
        }
        public ICommand AddAttachmentCommand
        {
            get => (ICommand)GetValue(AddAttachmentCommandProperty);
            set => SetValue(AddAttachmentCommandProperty, value);
        }

        /// <summary>
        /// The default collection is created once in this static initializer, so every control
        /// whose value is never set reads that same instance; TwoWay lets the control push a
        /// replaced collection back to the source.
        /// </summary>
        public static readonly BindableProperty CheckoutAddonsProperty = BindableProperty.Create(nameof(CheckoutAddons), typeof(ObservableCollection<BaseCheckoutAddonItemViewModel>), typeof(BoCheckoutAddonsControl), new ObservableCollection<BaseCheckoutAddonItemViewModel>(), BindingMode.TwoWay);

        /// <summary>
        /// OneTime binding reads the command once when the binding applies, so a later change of
        /// the source command is not picked up.
        /// </summary>
        public static readonly BindableProperty AddAttachmentCommandProperty = BindableProperty.Create(nameof(AddAttachmentCommand), typeof(ICommand), typeof(BoCheckoutAddonsControl), null, BindingMode.OneTime);
        
    }
}
