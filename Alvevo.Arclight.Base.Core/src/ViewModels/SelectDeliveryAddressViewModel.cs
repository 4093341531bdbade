/*
 * Lets the user pick a delivery address from a list passed in on navigation, and returns the
 * chosen WpAddress when the page closes. Initialize copies the parameter's selected address and
 * address list, then wraps each address in an item view model. ConvertToItemViewModel also records
 * which item matches the selected address. Search rebuilds Items from Addresses and filters on
 * company or full address text without regard to letter case. Tapping or toggling an item closes
 * navigation with that item's address, and adding a shipping address opens a user-details popup
 * and appends the result to both Addresses and Items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.ViewModels;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using System.Linq.Expressions;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class SelectDeliveryAddressViewModel : BaseViewModel<DeliveryAddressParameter, WpAddress>
    {
        /// <summary>
        /// Source list of addresses; Items is derived from it in Initialize and Search and extended
        /// together with it when an address is added.
        /// </summary>
        private IList<WpAddress> _addresses;
        private WpAddress _selectedAddress;
        /// <summary>
        /// Not assigned anywhere in this class, so it changes only through its public setter.
        /// </summary>
        private DeliveryAddressItemViewModel _selectedAddressItemObj;
        /// <summary>
        /// Set by ConvertToItemViewModel whenever it wraps an address equal to SelectedAddress.
        /// </summary>
        private DeliveryAddressItemViewModel _selectedAddressItem;
        private ObservableCollection<DeliveryAddressItemViewModel> _items;
        private bool _canAddShippingAddress;
        private string _searchText;
        private int _stoppedTypingTimeThreshold;
        public override string Title => AppResource.SelectDeliveryAddress;
        public SelectDeliveryAddressViewModel()
        {
        }

        public IList<WpAddress> Addresses
        {
            get => _addresses;
            set
            {
                // Equal values return early so no change notification fires; every setter in the
                // class follows this pattern.
                if (Equals(Addresses, value))
                {
                    return;
                }
                _addresses = value;
                // SearchCommand builds a new Command on each read, so raising it makes bound views
                // fetch a fresh instance.
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => Addresses);
            }
        }

        public WpAddress SelectedAddress
        {
            get => _selectedAddress;
            set
            {
                if (Equals(_selectedAddress, value))
                {
                    return;
                }
                _selectedAddress = value;
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => SelectedAddress);
            }
        }
        public DeliveryAddressItemViewModel SelectedAddressItemObj
        {
            get => _selectedAddressItemObj;
            set
            {
                if (Equals(_selectedAddressItemObj, value))
                {
                    return;
                }
                _selectedAddressItemObj = value;
                RaisePropertyChanged(() => SelectedAddressItemObj);
            }
        }
        public DeliveryAddressItemViewModel SelectedAddressItem
        {
            get => _selectedAddressItem;
            set
            {
                if (Equals(_selectedAddressItem, value))
                {
                    return;
                }
                _selectedAddressItem = value;
                RaisePropertyChanged(() => SelectedAddressItem);
            }
        }
        public ObservableCollection<DeliveryAddressItemViewModel> Items
        {
            get => _items;
            set
            {
                if (Equals(Items, value))
                {
                    return;
                }
                _items = value;
                RaisePropertyChanged(() => Items);
            }
        }

        /// <summary>
        /// Each read of these command properties constructs a new Command.
        /// </summary>
        public ICommand SelectDeliveryAddressCommand
            => new Command<ItemTappedEventArgs>(async item =>
            {
                await SelectDeliveryAddressAsync(item);
            });

        public ICommand ToggleSelectionCommand
            => new Command<DeliveryAddressItemViewModel>(ToggleSelection);

        public ICommand AddShippingAddressCommand => new Command(async () =>
        {
            await AddShippingAddressAsync();
        });

        public bool CanAddShippingAddress
        {
            get => _canAddShippingAddress;
            set
            {
                if (_canAddShippingAddress == value)
                {
                    return;
                }
                _canAddShippingAddress = value;
                RaisePropertyChanged(() => CanAddShippingAddress);
            }
        }
        public ICommand SearchCommand
            => new Command(Search);

        public ICommand ClearSearchCommand
            => new Command(ClearSearch);

        public string SearchText
        {
            get => _searchText;
            set
            {
                // Ordinal comparison means a change of letter case alone still counts as new text
                // and notifies.
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _searchText = value;
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => SearchText);
            }
        }
        public string SearchTextBoxPlaceHolder => AppResource.Search;
        public int StoppedTypingTimeThreshold
        {
            get => _stoppedTypingTimeThreshold;
            // Only Initialize assigns this value, choosing it by app mode.
            private set
            {
                if (_stoppedTypingTimeThreshold == value)
                {
                    return;
                }
                _stoppedTypingTimeThreshold = value;
                RaisePropertyChanged(() => StoppedTypingTimeThreshold);
            }
        }

        public override Task Initialize()
        {
            // Computed before the address work below, so the add-address availability does not
            // depend on the list being built.
            CanAddShippingAddress = InitializeCanAddShippingAddress();

            RunInBackground(() =>
            {
                // SelectedAddress is assigned before Items is built so that ConvertToItemViewModel
                // can match against it.
                SelectedAddress = InitialParameter?.SelectedAddress;
                Addresses = InitialParameter?.Addresses;
                Items = Addresses.Select(address =>
                {
                    return ConvertToItemViewModel(address);
                }).ToObservableCollection();
            });

            // If neither mode applies, the value keeps its default of 0. If both apply, the rep
            // value of 1250 wins because it is assigned last.
            if (AppConfiguration.IsDirect)
            {
                StoppedTypingTimeThreshold = 0;
            }

            if (AppConfiguration.IsRep)
            {
                StoppedTypingTimeThreshold = 1250;
            }

            return Task.CompletedTask;
        }
        private void Search()
        {
            // Outside direct and rep mode, Items is left as it is.
            if (!IsDirect && !IsRep)
            {
                return;
            }

            // An empty search restores the full, unfiltered list.
            if (SearchText.IsNullOrEmpty())
            {
                Items = Addresses.Select(address =>
                {
                    return ConvertToItemViewModel(address);
                }).ToObservableCollection();
                return;
            }

            // Both sides are upper-cased, so the text "main" matches the company "Maine Supply" or
            // an address containing "MAIN ST". Every address is wrapped before filtering, so
            // SelectedAddressItem can be set to a new item even when that item is then filtered
            // out.
            var items = Addresses.Select(address =>
                {
                    return ConvertToItemViewModel(address);
                }).ToObservableCollection().ToList().FindAll(address =>
                {
                    return address.Company.ToUpper().Contains(SearchText.ToUpper()) || address.FullAddressString.ToUpper().Contains(SearchText.ToUpper());
                }).ToObservableCollection();

            Items = items;
        }

        public void ClearSearch()
        {
            // This method does not call Search, so Items keeps its current filtering until Search
            // runs.
            SearchText = string.Empty;
        }

        /// <summary>
        /// Rep mode is checked first, so a configuration that is both rep and direct or white label
        /// uses the Rep flag. A missing flag reads as false through GetValueOrDefault, and a
        /// configuration in neither mode gives false.
        /// </summary>
        public bool InitializeCanAddShippingAddress()
        {
            var isRepMode = AppConfiguration.IsRep;

            var isDirectOrWhiteLabelMode = AppConfiguration.IsDirectOrWhiteLabel;

            var cloudAppsToShow = Settings.CloudSettings.SettingsShipping.EnableAddingShippingAddress;

            var isRepModeCanAddShippingAddress = cloudAppsToShow.Rep.GetValueOrDefault();

            var isDirectModeCanAddShippingAddress = cloudAppsToShow.Direct.GetValueOrDefault();

            if (isRepMode)
            {
                return isRepModeCanAddShippingAddress;
            }

            if (isDirectOrWhiteLabelMode)
            {
                return isDirectModeCanAddShippingAddress;
            }

            return false;
        }

        private DeliveryAddressItemViewModel ConvertToItemViewModel(WpAddress address)
        {
            var viewModel = new DeliveryAddressItemViewModel(this, address);
            // This relies on WpAddress equality. If several addresses equal the selection, the
            // last one wrapped becomes SelectedAddressItem.
            if (address.Equals(SelectedAddress))
            {
                SelectedAddressItem = viewModel;
            }
            return viewModel;
        }

        private async Task SelectDeliveryAddressAsync(ItemTappedEventArgs item)
        {
            // The as-cast yields null when the tapped data is not an address item view model.
            var address = item.ItemData as DeliveryAddressItemViewModel;

            // Only Select mode closes with the tapped address; in any other mode a tap does
            // nothing.
            if (InitialParameter?.Mode == Mode.Select)
            {
                await Navigation.Close(this, address.Address);
            }
        }

        private void ToggleSelection(DeliveryAddressItemViewModel addressItem)
        {
            // Unlike the tap handler, this closes without checking the mode.
            Navigation.Close(this, addressItem.Address);
        }

        private async Task AddShippingAddressAsync()
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                var parameter = new UserDetailsParameter(UserDetailsMode.AddNewShippingAddressMode,
                AppResource.AddNewDeliveryAddress, 0,this);

                var navResult = await Navigation.PopupUserDetailPageAsync(parameter);

                // The new address is read from the result's BillingAddress. A null result or a
                // null address leaves both lists unchanged.
                var address = navResult?.BillingAddress;

                if (address != null)
                {
                    // The address is added to both collections so Addresses and Items stay in
                    // step. Items is an ObservableCollection and notifies the view itself, while
                    // Addresses gets an explicit change notification below.
                    Addresses.Add(address);

                    // Wrapping also checks whether the new address equals the current selection.
                    var addedAddress = ConvertToItemViewModel(address);

                    Items.Add(addedAddress);

                    await RaisePropertyChanged(() => Addresses);

                    //With regards to the cart summary, since the addresses have changed, this needs to be reinitialized.
                    MessagingCenter.Send<object, bool>(this, "CartSelectedCustomerReload", false);
                }
            });
        }
    }
}
