/*
 * Shows the supplier's other branch locations and opens the inventory orders page for the tapped
 * one. On appearing, it looks up the current user's branch and branch user and refreshes the
 * cached representative users from the API. It then rebuilds Items from that cache, dropping the
 * current branch, customer branches and users whose branch is missing. The Mode in
 * InitialParameter decides the title and, on a tap, whether the tapped location is the order's
 * source or its destination. Fetch errors are handled inside the fetch, so the list is still
 * rebuilt from whatever the cache holds.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.SharedLibrary.ExtensionMethods;
using J2N.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class LocationsViewModel : BaseViewModel<LocationsParameter>
    {
        private readonly IBranchRepository _branchRepository;
        private readonly IUserRepository _userRepository;

        private WpBranch _currentBranch;
        private WpUser _currentBranchUser;
        private bool _isBusy;
        private bool _isSearchVisible;
        private ObservableCollection<LocationItemViewModel> _items = new ObservableCollection<LocationItemViewModel>();

        public LocationsViewModel(IBranchRepository branchRepository, IUserRepository userRepository)
        {
            _branchRepository = branchRepository;
            _userRepository = userRepository;
        }

        /// <summary>
        /// Although private, this value is passed into InventoryOrdersParameter when an item is
        /// tapped. It stays null until the lookup in ViewAppearing sets it.
        /// </summary>
        private WpBranch CurrentBranch
        {
            get => _currentBranch;
            set
            {
                if (Equals(_currentBranch, value))
                    return;

                _currentBranch = value;

                RaisePropertyChanged(() => CurrentBranch);
            }
        }

        private WpUser CurrentBranchUser
        {
            get => _currentBranchUser;
            set
            {
                if (Equals(_currentBranchUser, value))
                    return;

                _currentBranchUser = value;

                RaisePropertyChanged(() => CurrentBranchUser);
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;

                RaisePropertyChanged(() => IsBusy);
            }
        }

        public bool IsSearchVisible
        {
            get => _isSearchVisible;
            set
            {
                if (_isSearchVisible == value)
                    return;

                _isSearchVisible = value;

                // Also announces ToggleSearchCommand, whose getter builds a new Command on each
                // read.
                RaisePropertyChanged(() => ToggleSearchCommand);
                RaisePropertyChanged(() => IsSearchVisible);
            }
        }

        public ObservableCollection<LocationItemViewModel> Items
        {
            get => _items;
            set
            {
                if (Equals(Items, value))
                    return;

                _items = value;

                RaisePropertyChanged(() => Items);
            }
        }

        /// <summary>
        /// InitialParameter must be set before Title or a tap reads this.
        /// </summary>
        private InventoryMode Mode => InitialParameter.Mode;

        public override string Title
        {
            get
            {
                switch (Mode)
                {
                    case InventoryMode.StockIn:
                        return AppResource.StockInFromLocation;

                    case InventoryMode.StockOut:
                        return AppResource.StockOutToLocation;

                    case InventoryMode.TransferRequest:
                        return AppResource.TransferRequestFromLocation;

                    default:
                        // Any other mode leaves the title null.
                        return null;
                }
            }
        }

        public ICommand SelectItemCommand
        {
            get
            {
                // A new command instance is created on every read of this property.
                return new Command<ItemTappedEventArgs>(async item => await SelectItemAsync(item));
            }
        }

        public ICommand ToggleSearchCommand
        {
            get
            {
                return new Command(() => ToggleSearch());
            }
        }

        public override void ViewAppearing()
        {
            // Both lookups use Session.CurrentUser.BranchId and run before UpdateItems, which
            // needs CurrentBranchUser to filter out the current branch's own user.
            RunInBackground(async () =>
            {
                CurrentBranch = _branchRepository.GetBranch(Session.Supplier, Session.CurrentUser.BranchId);
                CurrentBranchUser = _userRepository.GetBranchUser(Session.Supplier, Session.CurrentUser.BranchId);

                // The loading state is shown only for an empty list, so on a later appearance the
                // old items stay visible while the fetch runs.
                if (!Items.Any())
                    CurrentState = State.Loading;

                await FetchAndCacheLocationsAsync();

                CurrentState = State.None;

                UpdateItems();
            });
        }

        public override async Task ReloadAsync()
        {
            // Unlike ViewAppearing, a reload leaves CurrentState alone and passes IsReload to the
            // paginated fetch.
            await FetchAndCacheLocationsAsync(IsReload: true);
            UpdateItems();
        }

        private void UpdateItems()
        {
            var items = new J2N.Collections.Generic.List<LocationItemViewModel>();
            // Drops the current branch's own user by Id. If CurrentBranchUser is still null, each
            // Id is compared against null, so no user with an Id is dropped.
            var branchUsers = _userRepository.GetBranchUsers(Session.Supplier).Where(u => u.Id != CurrentBranchUser?.Id);

            // When no other branch users are cached, Items keeps whatever it held before.
            if (!branchUsers.IsNullOrEmpty())
            {
                foreach (var branchUser in branchUsers)
                {
                    var item = ToLocationItemViewModel(branchUser);

                    // A null item means the branch is missing or is a customer branch, as decided
                    // in ToLocationItemViewModel.
                    if (item != null)
                    {
                        items.Add(item);
                    }
                }

                if (items.IsNullOrEmpty())
                {
                    Items.Clear();
                }

                // Items are sorted by branch name, so for the names "Depot B" and "Depot A" the
                // list shows "Depot A" first.
                var sortedItems = items.OrderBy(i => i.Name);

                // The existing collection is refilled in place rather than replaced, so the Items
                // setter never runs and change notifications come from the collection itself.
                Items.Clear();
                Items.AddRange(sortedItems);
            }
        }

        private LocationItemViewModel ToLocationItemViewModel(WpUser branchUser)
        {
            var branch = _branchRepository.GetBranch(Session.Supplier, branchUser.BranchId);

            if (branch == null)
            {
                // Shouldn't be happening since the branch user exists, but just in case.
                return null;
            }

            // Any positive CustomerId marks a customer branch. A branch with CustomerId 12 is
            // excluded, while null or 0 is kept.
            if (branch.CustomerId.HasValue && branch.CustomerId > 0)
            {
                // Exclude customer branches.
                return null;
            }

            return new LocationItemViewModel(branch)
            {
                BranchId = branch.Id,
                BranchUser = branchUser,
                Code = branch.LocationCode,
                Name = branch.Name
            };
        }

        private async Task FetchAndCacheLocationsAsync(bool IsReload = false)
        {
            try
            {
                // The cloud setting picks between the plain cached API and the paginated one, and
                // only the paginated call receives IsReload.
                if (!Settings.CloudSettings.Users.FetchUsersWithPagination)
                {
                    // Do NOT return paginated data and update listview!!!
                    // use normal-older method to show listview without paginated data
                    await _userRepository.FetchAndCacheRepresentativeUsersFromCachedApiAsync(CurrentSupplier, Session.CurrentUser.Id, true);
                }
                else
                {
                    await _userRepository.FetchAndCacheRepresentativeUsersFromCachedPaginationApiAsync(CurrentSupplier, Session.CurrentUser.Id, default, false, IsReload);
                }
            }
            catch (Exception ex) when (ex.IsWebException())
            {
                HandleException(ex, false);
            }
            catch (Exception ex)
            {
                HandleException(ex, false);
            }
        }

        private Task SelectItemAsync(ItemTappedEventArgs item)
        {
            // ItemData is cast with as and handed to the overload below, which does the
            // navigation.
            return SelectItemAsync(item.ItemData as LocationItemViewModel);
        }

        private async Task SelectItemAsync(LocationItemViewModel item)
        {
            // For stock in and transfer requests, the tapped location is the source and the
            // current branch is the destination. For stock out it is the reverse, with the tapped
            // location's branch user as the recipient. Any other mode does nothing.
            if (Mode == InventoryMode.StockIn || Mode == InventoryMode.TransferRequest)
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    await Navigation.Navigate<InventoryOrdersViewModel, InventoryOrdersParameter>(new InventoryOrdersParameter { FromBranch = item.Branch, Mode = Mode, ToBranch = CurrentBranch, ToBranchUser = CurrentBranchUser });
                });
            }
            else if (Mode == InventoryMode.StockOut)
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    await Navigation.Navigate<InventoryOrdersViewModel, InventoryOrdersParameter>(new InventoryOrdersParameter { FromBranch = CurrentBranch, Mode = Mode, ToBranch = item.Branch, ToBranchUser = item.BranchUser });
                });
            }
        }

        private void ToggleSearch()
        {
            IsSearchVisible = !IsSearchVisible;
        }
    }
}
