/*
 * A stack layout that holds bindable state for a list of payment-method items and turns taps in
 * its markup into calls on commands supplied by whoever binds to it. Tapping add runs the add
 * command with no parameter. Tapping remove passes the tapped view's binding context, so the bound
 * command decides which entry goes.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class MultiPaymentMethods : StackLayout
    {
        public MultiPaymentMethods()
        {
            InitializeComponent();
        }

        public bool HasCustomer
        {
            get { return (bool)GetValue(HasCustomerProperty); }
            set { SetValue(HasCustomerProperty, value); }
        }

        public bool IsAddButtonVisible
        {
            get { return (bool)GetValue(IsAddButtonVisibleProperty); }
            set { SetValue(IsAddButtonVisibleProperty, value); }
        }

        public bool HasPaymentMethodItems
        {
            get { return (bool)GetValue(HasPaymentMethodItemsProperty); }
            set { SetValue(HasPaymentMethodItemsProperty, value); }
        }

        /// <summary>
        /// A view model binds its own collection here; the getter's cast expects an
        /// ObservableCollection of DocumentItemViewModel.
        /// </summary>
        public ObservableCollection<DocumentItemViewModel> PaymentMethods
        {
            get { return (ObservableCollection<DocumentItemViewModel>)GetValue(PaymentMethodsProperty); }
            set { SetValue(PaymentMethodsProperty, value); }
        }

        public ICommand AddPaymentMethodCommand
        {
            get { return (ICommand)GetValue(AddPaymentMethodCommandProperty); }
            set { SetValue(AddPaymentMethodCommandProperty, value); }
        }
        private void AddPaymentMethod_Tapped(object sender, EventArgs e)
        {
            Execute(this.AddPaymentMethodCommand);
        }

        public ICommand RemovePaymentMethodCommand
        {
            get { return (ICommand)GetValue(RemovePaymentMethodCommandProperty); }
            set { SetValue(RemovePaymentMethodCommandProperty, value); }
        }
        private void RemovePaymentMethod_Tapped(object sender, EventArgs e)
        {
            // The tapped element's binding context identifies the entry to remove and becomes the
            // command parameter.
            var clickSource = (sender as View).BindingContext;
            Execute(this.RemovePaymentMethodCommand, clickSource);
        }

        /// <summary>
        /// An unbound command makes a tap do nothing. CanExecute gets the same parameter as
        /// Execute, so a command can refuse one particular item.
        /// </summary>
        static void Execute(ICommand command, object parameter = null)
        {
            if (command == null)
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
