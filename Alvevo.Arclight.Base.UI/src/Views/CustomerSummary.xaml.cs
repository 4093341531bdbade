/*
 * Shows a customer summary card: the company name and a named avatar when the bound
 * SelectedUserItemViewModel has a customer, or a selection prompt and a default avatar when it
 * does not. Every bindable property is registered with the same change handler, which acts only
 * when the new value is a SelectedUserItemViewModel. A tap runs either the details command or the
 * selection command, depending on whether a customer is present and whether selection mode is on.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class CustomerSummary : ContentView
    {
        public static readonly BindableProperty ShowDetailsCommandProperty =
        BindableProperty.Create("ShowDetailsCommand", typeof(ICommand), typeof(CustomerSummary), default(ICommand), propertyChanged: OnPropertyChanged);
        public static readonly BindableProperty ShowNativeAnimationProperty =
      BindableProperty.Create("ShowNativeAnimation", typeof(bool), typeof(CustomerSummary), true, propertyChanged: OnPropertyChanged);

        public static readonly BindableProperty SelectCustomerCommandProperty =
        BindableProperty.Create("SelectCustomerCommand", typeof(ICommand), typeof(CustomerSummary), default(ICommand), propertyChanged: OnPropertyChanged);

        public static readonly BindableProperty SelectedUserItemViewModelProperty =
        BindableProperty.Create("SelectedUserItemViewModel", typeof(SelectedUserItemViewModel), typeof(CustomerSummary), default(SelectedUserItemViewModel), propertyChanged: OnPropertyChanged);

        public static readonly BindableProperty IsSelectionModeProperty =
        BindableProperty.Create("IsSelectionModeProperty", typeof(bool), typeof(CustomerSummary), default(bool), propertyChanged: OnPropertyChanged);

        public ICommand ShowDetailsCommand
        {
            get { return (ICommand)GetValue(ShowDetailsCommandProperty); }
            set { SetValue(ShowDetailsCommandProperty, value); }
        }
        public bool ShowNativeAnimation
        {
            get { return (bool)GetValue(ShowNativeAnimationProperty); }
            set { SetValue(ShowNativeAnimationProperty, value); }
        }

        public ICommand SelectCustomerCommand
        {
            get { return (ICommand)GetValue(SelectCustomerCommandProperty); }
            set { SetValue(SelectCustomerCommandProperty, value); }
        }

        public SelectedUserItemViewModel SelectedUserItemViewModel
        {
            get { return (SelectedUserItemViewModel)GetValue(SelectedUserItemViewModelProperty); }
            set { SetValue(SelectedUserItemViewModelProperty, value); }
        }


        public bool IsSelectionMode
        {
            get { return (bool)GetValue(IsSelectionModeProperty); }
            set { SetValue(IsSelectionModeProperty, value); }
        }

        public CustomerSummary()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Shared by all five bindable properties, so it checks the type of the new value: changes
        /// to commands or bools pass through untouched, and a null view model also leaves the
        /// current label and avatar visibility as it was.
        /// </summary>
        private static void OnPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (((CustomerSummary)bindable) is CustomerSummary customerSummary)
            {
                if (newvalue is SelectedUserItemViewModel selectedUserItemViewModel)
                {
                    var hasCustomer = selectedUserItemViewModel.HasCustomer;
                    // The company name label and the selection prompt are always set as opposites,
                    // so exactly one of them shows.
                    customerSummary.CompanyNameLabel.IsVisible = hasCustomer;
                    customerSummary.PleaseSelectCustomerLabel.IsVisible = !hasCustomer;
                    // Avatar and AvatarDefault are likewise kept mutually exclusive, and the
                    // avatar's name is set only when there is a company name to show.
                    if (hasCustomer)
                    {
                        customerSummary.Avatar.AvatarName = selectedUserItemViewModel.CompanyName;
                        customerSummary.Avatar.IsVisible = true;
                        customerSummary.AvatarDefault.IsVisible = false;
                    }
                    else
                    {
                        customerSummary.AvatarDefault.IsVisible = true;
                        customerSummary.Avatar.IsVisible = false;
                    }
                }
            }
        }

        private void CustomerSummary_Tapped(object sender, EventArgs e)
        {
            // A null view model counts as no customer, so the tap falls back to selection; for
            // example, with a customer present but IsSelectionMode true, SelectCustomerCommand
            // still runs instead of ShowDetailsCommand.
            if ((SelectedUserItemViewModel?.HasCustomer ?? false) && !IsSelectionMode)
                Execute(ShowDetailsCommand);
            else
                Execute(SelectCustomerCommand);
        }


        /// <summary>
        /// Treats an unbound command as a no-op, and checks CanExecute before running; both calls
        /// pass a null parameter.
        /// </summary>
        private static void Execute(ICommand command)
        {
            if (command == null)
            {
                return;
            }

            if (command.CanExecute(null))
            {
                command.Execute(null);
            }
        }
    }
}
