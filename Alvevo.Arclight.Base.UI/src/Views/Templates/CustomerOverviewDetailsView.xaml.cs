/*
 * Displays a selected customer's details in a Xamarin.Forms content view. Bindable properties hold
 * the selected user view model and a select-customer command, a static callback works out from
 * both whether the change button shows, and the tap handlers pass email, phone and product-license
 * taps to commands on the view model.
 */
using System;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerOverviewDetailsView : ContentView
    {
        #region Custom bindable properties
        public ICommand SelectCustomerCommand
        {
            get => (ICommand)this.GetValue(SelectCustomerCommandProperty);
            set => this.SetValue(SelectCustomerCommandProperty, value);
        }

        public SelectedUserItemViewModel SelectedUserItemViewModel
        {
            get => (SelectedUserItemViewModel)this.GetValue(SelectedUserItemViewModelProperty);
            set => this.SetValue(SelectedUserItemViewModelProperty, value);
        }

        public bool IsChangeButtonVisible
        {
            get => (bool)this.GetValue(IsChangeButtonVisibleProperty);
            set => this.SetValue(IsChangeButtonVisibleProperty, value);
        }

        /// <summary>
        /// Recomputes visibility from the view's current property values and ignores the old and
        /// new arguments. For example, CanSwitchUsers true with no command gives false, and a null
        /// view model also gives false.
        /// </summary>
        private static void UpdateIsChangeButtonVisible(BindableObject bindable, object oldvalue, object newvalue)
        {
            CustomerOverviewDetailsView view = (CustomerOverviewDetailsView)bindable;

            bool canSwitchUsers = view.SelectedUserItemViewModel?.CanSwitchUsers ?? false;
            bool commandPresent = view.SelectCustomerCommand != null;
            view.IsChangeButtonVisible = canSwitchUsers && commandPresent;
        }
        #endregion
        public CustomerOverviewDetailsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each tap handler needs SelectedUserItemViewModel to be set and passes null as the
        /// command parameter.
        /// </summary>
        private void Email_Tapped(object sender, System.EventArgs e)
        {
            this.SelectedUserItemViewModel.SendEmailCommand.Execute(null);
        }

        private void Phone_Tapped(object sender, System.EventArgs e)
        {
            this.SelectedUserItemViewModel.CallPhoneCommand.Execute(null);
        }

        public void AddProductLicense_Tapped(object sender, System.EventArgs e)
        {
            this.SelectedUserItemViewModel.CreateProductLicenseCommand.Execute(null);
        }
    }

}
