/*
 * Builds a cart's list of delivery addresses from the selected customer's addresses, lets a single
 * cart line item pick or clear one of them, and switches the bottom popup between the line-item
 * main view and the address picker. AssignCurrentSelectedUserDeliveryAddresses fills
 * DeliveryAddresses and clears line-item shipping addresses that are not in it. The toggle
 * commands build a fresh SelectedCartLineItem and then preselect its address, so that edit model
 * must exist before the address lookup runs. Choosing an address sets it on the line item, copies
 * that address's incoterm defaults and returns to the main view.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Xamarin.Forms;
using DeliveryAddressItemViewModel = global::Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModels.DeliveryAddressItemViewModel;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class CartViewModel
    {
        private DeliveryAddressItemViewModel _selectedAddressItem;
        public DeliveryAddressItemViewModel SelectedAddressItem
        {
            get => _selectedAddressItem;
            set
            {
                // Setting the same item again raises no notifications; a real change also
                // re-raises the command property, so bindings fetch a new Command instance from
                // its getter.
                if (Equals(_selectedAddressItem, value))
                {
                    return;
                }

                _selectedAddressItem = value;
                RaisePropertyChanged(() => SelectLineItemDeliveryAddressCommand);
                RaisePropertyChanged(() => SelectedAddressItem);
            }
        }

        private ObservableCollection<DeliveryAddressItemViewModel> _deliveryAddresses;
        public ObservableCollection<DeliveryAddressItemViewModel> DeliveryAddresses
        {
            get => _deliveryAddresses;
            private set
            {
                if (Equals(DeliveryAddresses, value))
                {
                    return;
                }

                _deliveryAddresses = value;
                RaisePropertyChanged(() => ToggleEditCartItemMainViewCommand);
                RaisePropertyChanged(() => ToggleEditRemarkInCartItemMainViewCommand);
                RaisePropertyChanged(() => DeliveryAddresses);
            }
        }

        /// <summary>
        /// Addresses with an empty Code are all kept, in order, and come first; the rest are
        /// reduced to the first address per Code. For example, codes "", "A", "A", "B" give "", "A"
        /// (the first one) and "B". With no selected customer, the list ends up empty.
        /// </summary>
        private void AssignCurrentSelectedUserDeliveryAddresses()
        {
            var defaultAddresses = Session.SelectedCustomer?
                .AllAddresses
                .Where(address => address.Code == string.Empty)
                .ToList();

            var customAddresses = Session.SelectedCustomer?
                .AllAddresses
                .Where(address => address.Code != string.Empty)
                .GroupBy(address => address.Code)
                .Select(addresses => addresses.First()).ToList();

            var combinedList = new List<WpAddress>();

            if (!defaultAddresses.IsNullOrEmpty())
            {
                combinedList.AddRange(defaultAddresses);
            }

            if (!customAddresses.IsNullOrEmpty())
            {
                combinedList.AddRange(customAddresses);
            }

            DeliveryAddresses = combinedList
                .Select(address =>
                {
                    if (Session.SelectedCustomer != null)
                    {
                        // Overwrites Id on the shared WpAddress objects as customer Id, a dot,
                        // then Code. Customer 42 with code "B" gets "42.B", and an empty code
                        // gives "42.".
                        address.Id = $"{Session.SelectedCustomer?.Id}.{address.Code}";
                    }

                    return new DeliveryAddressItemViewModel(address);
                })
                .ToObservableCollection();

            // Unless initialization is suppressed, any item whose shipping address Id is not among
            // the rebuilt Ids loses its address. With no customer, every item's address is
            // cleared.
            if (!ShouldPreventInitialize)
            {
                Items.ForEach(x =>
                {
                    if (Session.SelectedCustomer == null || !DeliveryAddresses.Select(a => a.Address?.Id).Contains(x.ShippingAddress?.Id))
                    {
                        x.ShippingAddress = null;
                    }
                });
            }
        }

        /// <summary>
        /// Exact, case-sensitive match, so any other document type makes line-item addresses
        /// read-only in the edit view model.
        /// </summary>
        public bool IsLineItemShippingAddressEditable => SelectedDocumentType.Equals("Sales Order");

        public ICommand ToggleEditCartItemMainViewBottomPopupCommand =>
            new Command(ToggleEditCartItemMainViewBottomPopup);

        public ICommand ToggleEditCartItemMainViewCommand =>
            new Command<CartItemViewModel>(item =>
            {
                AssignAndToggleEditCartItemMainViewBottomPopup(item);
            });

        public ICommand ToggleEditRemarkInCartItemMainViewCommand =>
            new Command<CartItemViewModel>(item =>
            {
                AssignAndToggleEditCartItemMainViewBottomPopup(item);
                // Runs even when the popup was already open and nothing was reassigned, so it acts
                // on whichever line item is currently selected.
                if (IsAnnotationVisible)
                {
                    SelectedCartLineItem.ChangeToAnnotationTabFromCartViewModel();
                }
            });

        public ICommand BackFromEditDeliveryAddressBottomPopupCommand =>
            new Command(() =>
            {
                CurrentBottomPopup = PopupType.CartItemMainView;
            });

        public ICommand NavigateEditDeliveryAddressBottomPopupCommand =>
            new Command(() =>
            {
                CurrentBottomPopup = PopupType.DeliveryAddress;
            });

        public ICommand SelectLineItemDeliveryAddressCommand =>
            new Command<DeliveryAddressItemViewModel>(obj =>
            {
                SelectedAddressItem = obj;

                var lineItem = Items.SingleOrDefault(x => x.CartItemId == SelectedCartLineItem.CartLineItem.Id);
                // The page-level selection and the line item's own address are kept in step here;
                // incoterms are then replaced from the new address.
                SelectedCartLineItem.SelectedDeliveryAddress = obj.Address;

                AssignIncotermDetail(SelectedAddressItem);
                BackFromEditDeliveryAddressBottomPopupCommand.Execute(null);
            });

        public ICommand RemoveLineItemDeliveryAddressCommand =>
            new Command(() =>
            {
                // Clears the address only; incoterm selections copied earlier from an address stay
                // on the line item.
                SelectedAddressItem = null;
                SelectedCartLineItem.SelectedDeliveryAddress = null;

                BackFromEditDeliveryAddressBottomPopupCommand.Execute(null);
            });

        /// <summary>
        /// Each incoterm slot gets a new selection named after the address's default, or null when
        /// that default is null or empty, replacing any earlier choice. Type "FOB", From "" and To
        /// null leave only Type set.
        /// </summary>
        public void AssignIncotermDetail(DeliveryAddressItemViewModel deliveryAddressItemViewModel)
        {
            var defaultIncotermType = deliveryAddressItemViewModel.DefaultIncotermType;
            var defaultIncotermFrom = deliveryAddressItemViewModel.DefaultIncotermFrom;
            var defaultIncotermTo = deliveryAddressItemViewModel.DefaultIncotermTo;

            var hasIncotermType = !string.IsNullOrEmpty(defaultIncotermType);
            var hasIncotermFrom = !string.IsNullOrEmpty(defaultIncotermFrom);
            var hasIncotermTo = !string.IsNullOrEmpty(defaultIncotermTo);

            var incotermType = new IncotermSelectionItemViewModel { IncotermMode = IncotermMode.Type, Name = defaultIncotermType };
            var incotermFrom = new IncotermSelectionItemViewModel { IncotermMode = IncotermMode.From, Name = defaultIncotermFrom };
            var incotermTo = new IncotermSelectionItemViewModel { IncotermMode = IncotermMode.To, Name = defaultIncotermTo };

            SelectedCartLineItem.SelectedIncotermType = hasIncotermType ? incotermType : null;
            SelectedCartLineItem.SelectedIncotermFrom = hasIncotermFrom ? incotermFrom : null;
            SelectedCartLineItem.SelectedIncotermTo = hasIncotermTo ? incotermTo : null;
        }

        public void AssignAndToggleEditCartItemMainViewBottomPopup(CartItemViewModel originalCartItem)
        {
            // Does nothing while the main view popup is already showing, so repeated taps do not
            // rebuild the edit model or toggle it closed.
            if (!IsPopupVisible || CurrentBottomPopup != PopupType.CartItemMainView)
            {
                AssignSelectedCartLineItem(originalCartItem);
                AssignSelectedLineItemDeliveryAddress(SelectedCartLineItem.SelectedDeliveryAddress);
                ToggleEditCartItemMainViewBottomPopup();
            }
        }

        /// <summary>
        /// A null item leaves the previous SelectedCartLineItem in place. Otherwise a new edit
        /// model is created each time, with a list copy of the current DeliveryAddresses.
        /// </summary>
        void AssignSelectedCartLineItem(CartItemViewModel cartItemViewModel)
        {
            if (cartItemViewModel == null)
            {
                return;
            }

            SelectedCartLineItem = new EditCartItemViewModel(
                _barcodeScanner,
                Settings,
                _cart,
                _tradeAgreement,
                Session.CurrentUser,
                cartLineItem: cartItemViewModel.CartLineItem,
                deliveryAddresses: DeliveryAddresses.ToList<global::Alvevo.Arclight.Base.Core.ItemViewModels.DeliveryAddressItemViewModel>(),
                canEditLineItemDeliveryAddress: IsLineItemShippingAddressEditable,
                canViewPrice: CanViewPrice,
                cartItemViewModel: cartItemViewModel,
                cartName: CartName);
        }

        void AssignSelectedLineItemDeliveryAddress(WpAddress address)
        {
            // Matches by WpAddress.Equals against the current list, so an address not in it, or no
            // address at all, clears the selection.
            SelectedAddressItem = address == null ? null : DeliveryAddresses.FirstOrDefault(x => x.Address.Equals(address));
        }
    }
}
