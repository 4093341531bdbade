/*
 * A reusable view that exposes a bindable collection of checkout add-on items and a bindable
 * attachment command, and runs that command with the tapped element's binding context when an
 * attachment tap arrives.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    public partial class BoCheckoutAddonsControl : ContentView
    {
        /// <summary>
        /// Created without a default value, so CheckoutAddons stays null until a binding or setter
        /// supplies a collection.
        /// </summary>
        public static readonly BindableProperty CheckoutAddonsProperty =
            BindableProperty.Create(nameof(CheckoutAddons), typeof(ObservableCollection<BaseCheckoutAddonItemViewModel>), typeof(BoCheckoutAddonsControl));

        public ObservableCollection<BaseCheckoutAddonItemViewModel> CheckoutAddons
        {
            get => (ObservableCollection<BaseCheckoutAddonItemViewModel>)GetValue(CheckoutAddonsProperty);
            set => SetValue(CheckoutAddonsProperty, value);
        }

        public static readonly BindableProperty AddAttachmentCommandProperty =
            BindableProperty.Create(nameof(AddAttachmentCommand), typeof(ICommand), typeof(BoCheckoutAddonsControl));

        public ICommand AddAttachmentCommand
        {
            get => (ICommand)GetValue(AddAttachmentCommandProperty);
            set => SetValue(AddAttachmentCommandProperty, value);
        }

        public BoCheckoutAddonsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The parameter sent to the command is the tapped view's BindingContext, which is whatever
        /// object that view is bound to.
        /// </summary>
        private void AddAttachment_Tapped(object sender, System.EventArgs e)
        {
            var frame = sender as View;
            var addonToggle = frame.BindingContext;
            Execute(AddAttachmentCommand, addonToggle);
        }

        /// <summary>
        /// Does nothing when no command is bound or when CanExecute rejects the parameter, so an
        /// unset AddAttachmentCommand is harmless.
        /// </summary>
        private static void Execute(ICommand command, object parameter = null)
        {
            if (command is null)
            {
                return;
            }

            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
