/*
 * Backs a picker screen where the user chooses the source or destination of an inventory
 * operation: a branch location, a supplier or a customer. The initial parameter's mode and side
 * (from or to) decide which lists are built, which one is pre-selected and which header and tab
 * indexes start active. UpdateItems rebuilds the Locations, Suppliers and Customers collections
 * from the user and branch repositories, turning each user into a LocationItemViewModel through
 * ToLocationItemViewModel. Initialize and ReloadAsync force a repository fetch before rebuilding,
 * and the search commands rebuild with the current text. Tapping an item turns it into a
 * DestinationResult and closes the screen with it.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Alvevo.SharedLibrary;
using Alvevo.SharedLibrary.ExtensionMethods;
using MoreLinq;
using Syncfusion.ListView.XForms;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// The view model is given a LocationsParameter and returns a DestinationResult when it closes;
    /// almost every computed flag below reads InitialParameter, so the parameter should be set
    /// before Initialize runs.
    /// </summary>
    public class DestinationsViewModel : BaseViewModel<LocationsParameter, DestinationResult>
    {
        /// <summary>
        /// These four keys are the only values Filter reacts to; any other string leaves the filter
        /// flags unchanged.
        /// </summary>
        private const string FilterAllString = "all";
        private const string FilterLocationsString = "locations";
        private const string FilterSuppliersString = "suppliers";
        private const string FilterCustomersString = "customers";
        private readonly IBranchRepository _branchRepository;
        private readonly IUserRepository _userRepository;

        public override string Title
        {
            get
            {
                // Only the FromLocation side gets the From title; ToLocation and a missing
                // parameter both fall through to the To title.
                return IsShowingFromLocations ? AppResource.From : AppResource.To;
            }
        }
        

        public override LocationsParameter InitialParameter
        {
            get => base.InitialParameter;
        }

        public bool IsStockInOperation
        {
            get
            {
                // Each mode check uses null-conditional access, so a missing parameter makes every
                // operation flag false instead of throwing.
                return InitialParameter?.Mode == InventoryMode.StockIn
                    || InitialParameter?.Mode == InventoryMode.VanStockIn;
            }
        }

        public bool IsStockOutOperation
        {
            get
            {
                return InitialParameter?.Mode == InventoryMode.StockOut
                    || InitialParameter?.Mode == InventoryMode.VanStockOut
                    || InitialParameter?.Mode == InventoryMode.DeliveryStockOut;
            }
        }

        public bool IsStockRequestOperation
        {
            get
            {
                return InitialParameter?.Mode == InventoryMode.TransferRequest;
            }
        }

        public bool IsShowingFromLocations
        {
            get
            {
                return InitialParameter?.Location == LocationOperations.FromLocation;
            }
        }

        public bool IsShowingToLocations
        {
            get
            {
                return InitialParameter?.Location == LocationOperations.ToLocation;
            }
        }

        public bool IsShowingLocations
        {
            get
            {
                // Only the from side of a stock-in or stock-out operation counts here; the to side
                // and transfer requests give false.
                return IsShowingFromLocations && (IsStockInOperation || IsStockOutOperation);
            }
        }

        private int selectedTabIndex;
        public int SelectedTabIndex
        {
            get => selectedTabIndex;
            set
            {
                if (selectedTabIndex == value)
                    return;

                selectedTabIndex = value;
                RaisePropertyChanged(() => SelectedTabIndex);
            }
        }

        public bool IsSegmentControlVisisble
        {
            get
            {
                // The segment control is shown in exactly the two cases where suppliers and
                // customers are loaded alongside branch locations: from side of stock in, or to
                // side of stock out.
                return (IsShowingFromLocations && IsStockInOperation) ||
                       (IsShowingToLocations && IsStockOutOperation);
            }
        }

        private bool isBusy;
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if (isBusy == value)
                    return;

                isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        private int _headerButtonsSelectedIndex;
        public int HeaderButtonsSelectedIndex
        {
            get => _headerButtonsSelectedIndex;
            set
            {
                if (_headerButtonsSelectedIndex == value)
                    return;

                _headerButtonsSelectedIndex = value;
                // SearchCommand and ClearSearchCommand create a new Command on each read, so
                // raising their change makes bindings fetch fresh instances.
                RaisePropertyChanged(() => IsDocumentFiltersVisible);
                RaisePropertyChanged(() => IsStatusFilterVisible);
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => ClearSearchCommand);
                RaisePropertyChanged(() => HeaderButtonsSelectedIndex);
            }
        }

        public bool IsDocumentFiltersVisible
        {
            get => HeaderButtonsSelectedIndex == 1;
        }

        public bool IsStatusFilterVisible
        {
            // True while the first header button is active, or when the first document tab is
            // active under any header.
            get => HeaderButtonsSelectedIndex == 0 || DocumentTabSelectedIndex == 0;
        }

        private int _locationsTabSelectedIndex;
        public int LocationsTabSelectedIndex
        {
            get => _locationsTabSelectedIndex;
            set
            {
                if (_locationsTabSelectedIndex == value)
                    return;

                _locationsTabSelectedIndex = value;
                RaisePropertyChanged(() => LocationsTabSelectedIndex);
            }
        }

        private int _documentTabSelectedIndex;
        public int DocumentTabSelectedIndex
        {
            get => _documentTabSelectedIndex;
            set
            {
                if (_documentTabSelectedIndex == value)
                    return;

                _documentTabSelectedIndex = value;
                RaisePropertyChanged(() => IsStatusFilterVisible);
                RaisePropertyChanged(() => DocumentTabSelectedIndex);
            }
        }

        public bool IsAllLocationsFilterSelected
        {
            // Derived from the three plural filter flags, whose setters raise its change;
            // IsLocationFilterSelected (singular) is separate and plays no part in it.
            get => !IsLocationsFilterSelected && !IsSuppliersFilterSelected && !IsCustomersFilterSelected;
        }

        private bool isLocationFilterSelected = false;
        public bool IsLocationFilterSelected
        {
            get => isLocationFilterSelected;
            set
            {
                if (isLocationFilterSelected == value)
                    return;

                isLocationFilterSelected = value;
                RaisePropertyChanged(() => IsLocationFilterSelected);
            }
        }

        private bool isLocationsFilterSelected;
        public bool IsLocationsFilterSelected
        {
            get => isLocationsFilterSelected;
            set
            {
                if (isLocationsFilterSelected == value)
                    return;

                isLocationsFilterSelected = value;
                RaisePropertyChanged(() => IsAllLocationsFilterSelected);
                RaisePropertyChanged(() => IsLocationsFilterSelected);
            }
        }

        private bool isSuppliersFilterSelected;
        public bool IsSuppliersFilterSelected
        {
            get => isSuppliersFilterSelected;
            set
            {
                if (isSuppliersFilterSelected == value)
                    return;

                isSuppliersFilterSelected = value;
                RaisePropertyChanged(() => IsAllLocationsFilterSelected);
                RaisePropertyChanged(() => IsSuppliersFilterSelected);
            }
        }

        private bool isCustomersFilterSelected;
        public bool IsCustomersFilterSelected
        {
            get => isCustomersFilterSelected;
            set
            {
                if (isCustomersFilterSelected == value)
                    return;

                isCustomersFilterSelected = value;
                RaisePropertyChanged(() => IsAllLocationsFilterSelected);
                RaisePropertyChanged(() => IsCustomersFilterSelected);
            }
        }

        public bool HasNoSuppliers
        {
            // These emptiness flags are raised only when a whole collection is replaced through
            // its setter, not when items are added to an existing collection.
            get => !Suppliers.Any();
        }

        public bool HasNoLocations
        {
            get => !Locations.Any();
        }

        public bool HasNoCustomers
        {
            get => !Customers.Any();
        }

        public bool HasNoData
        {
            get => HasNoCustomers && HasNoLocations && HasNoSuppliers;
        }

        private DateTime? _filterStartDate;
        public DateTime? FilterStartDate
        {
            get => _filterStartDate;
            set
            {
                // Equals on the nullable values compares the dates themselves, so setting the same
                // date again raises nothing.
                if (Equals(FilterStartDate, value))
                    return;

                _filterStartDate = value;
                RaisePropertyChanged(() => IsFilterStartDateSelected);
                RaisePropertyChanged(() => FilterStartDate);
            }
        }

        public bool IsFilterStartDateSelected
        {
            get => FilterStartDate.HasValue;
        }

        private DateTime? _filterEndDate;
        public DateTime? FilterEndDate
        {
            get => _filterEndDate;
            set
            {
                if (Equals(FilterEndDate, value))
                    return;

                _filterEndDate = value;
                RaisePropertyChanged(() => IsFilterEndDateSelected);
                RaisePropertyChanged(() => FilterEndDate);
            }
        }

        public bool IsFilterEndDateSelected
        {
            get => FilterEndDate.HasValue;
        }

        private string searchText;
        public string SearchText
        {
            get => searchText;
            set
            {
                // Ordinal comparison where two nulls count as equal, so clearing an already empty
                // search raises no notifications.
                if (string.Equals(searchText, value))
                    return;

                searchText = value;
                RaisePropertyChanged(() => IsClearSearchButtonVisible);
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => ClearSearchCommand);
                RaisePropertyChanged(() => SearchText);
            }
        }

        private bool isSearching;
        public bool IsSearching
        {
            get => isSearching;
            set
            {
                if (isSearching == value)
                    return;

                isSearching = value;
                RaisePropertyChanged(() => IsSearching);
            }
        }

        public bool IsClearSearchButtonVisible
        {
            get => !string.IsNullOrEmpty(SearchText);
        }
        private ObservableCollection<LocationItemViewModel> _locations = new ObservableCollection<LocationItemViewModel>();
        public ObservableCollection<LocationItemViewModel> Locations
        {
            get => _locations;
            set
            {
                // UpdateItems always assigns a new collection from ToObservableCollection, so this
                // reference check passes and the dependent flags are raised on each rebuild.
                if (Equals(Locations, value))
                    return;

                _locations = value;
                RaisePropertyChanged(() => HasNoLocations);
                RaisePropertyChanged(() => HasNoData);
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => ClearSearchCommand);
                RaisePropertyChanged(() => Locations);
            }
        }

        private ObservableCollection<LocationItemViewModel> _suppliers = new ObservableCollection<LocationItemViewModel>();
        public ObservableCollection<LocationItemViewModel> Suppliers
        {
            get => _suppliers;
            set
            {
                if (Equals(Suppliers, value))
                    return;

                _suppliers = value;
                RaisePropertyChanged(() => HasNoSuppliers);
                RaisePropertyChanged(() => HasNoData);
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => ClearSearchCommand);
                RaisePropertyChanged(() => Suppliers);
            }
        }

        private ObservableCollection<LocationItemViewModel> _customers = new ObservableCollection<LocationItemViewModel>();
        public ObservableCollection<LocationItemViewModel> Customers
        {
            get => _customers;
            set
            {
                if (Equals(Customers, value))
                    return;

                _customers = value;
                RaisePropertyChanged(() => HasNoCustomers);
                RaisePropertyChanged(() => HasNoData);
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => ClearSearchCommand);
                RaisePropertyChanged(() => Customers);
            }
        }

        private ObservableCollection<LocationItemViewModel> _locationFilterLocations = new ObservableCollection<LocationItemViewModel>();
        public ObservableCollection<LocationItemViewModel> DocumentFilterLocations
        {
            get => _locationFilterLocations;
            set
            {
                if (Equals(DocumentFilterLocations, value))
                    return;

                _locationFilterLocations = value;
                RaisePropertyChanged(() => DocumentFilterLocations);
            }
        }

        private List<string> _locationFilterValues = new List<string>();
        public List<string> LocationFilterValues
        {
            get => _locationFilterValues;
            set
            {
                if (Equals(LocationFilterValues, value))
                    return;

                _locationFilterValues = value;
                RaisePropertyChanged(() => LocationFilterValues);
            }
        }

        /// <summary>
        /// This uses the string overload of RaisePropertyChanged rather than the expression form
        /// used elsewhere in the class.
        /// </summary>
        private ObservableCollection<OrderItemViewModel> _orderItems = new ObservableCollection<OrderItemViewModel>();
        public ObservableCollection<OrderItemViewModel> OrderItems
        {
            get { return _orderItems; }
            set
            {
                if (Equals(OrderItems, value))
                    return;

                _orderItems = value;
                RaisePropertyChanged(nameof(OrderItems));
            }
        }

        /// <summary>
        /// Both repositories are used on every rebuild: the user repository supplies the users and
        /// the branch repository resolves each user's branch.
        /// </summary>
        public DestinationsViewModel(IBranchRepository branchRepository, IUserRepository userRepository)
        {
            _branchRepository = branchRepository;
            _userRepository = userRepository;
        }

        public override Task Initialize()
        {
            // The work is handed to RunInBackground and not awaited, so Initialize returns a
            // completed task before any list is loaded.
            RunInBackground(async () =>
            {
                // Same condition as IsSegmentControlVisisble; in these two modes the screen starts
                // on the second tab.
                if ((IsShowingFromLocations && IsStockInOperation) ||
                    (IsShowingToLocations && IsStockOutOperation))
                {
                    SelectedTabIndex = 1;
                }

                // The lists are built twice: once from whatever the repositories already hold,
                // then again after the forced fetch.
                UpdateItems();
                await FetchAndCacheSupplierAndCustomersAndOrdersAsync(true);
                UpdateItems();
            });

            return Task.CompletedTask;
        }

        public ICommand SelectItemCommand
        {
            get
            {
                return new Command<Syncfusion.ListView.XForms.ItemTappedEventArgs>(async (item) =>
                {
                    await SelectItemAsync(item);
                });
            }
        }

        public ICommand AllLocationsFilterCommand
        {
            get
            {
                return new Command(() =>
                {
                    Filter(FilterAllString);
                });
            }
        }

        public ICommand LocationsFilterCommand
        {
            get
            {
                return new Command(() =>
                {
                    Filter(FilterLocationsString);

                });
            }
        }

        public ICommand SuppliersFilterCommand
        {
            get
            {
                return new Command(() =>
                {
                    Filter(FilterSuppliersString);

                });
            }
        }

        public ICommand CustomersFilterCommand
        {
            get
            {
                return new Command(() =>
                {
                    Filter(FilterCustomersString);
                });
            }
        }

        public ICommand SearchCommand
        {
            get
            {
                return new Command(Search);
            }
        }

        public ICommand ClearSearchCommand
        {
            get
            {
                return new Command(ClearSearch);
            }
        }
        #region Helper Methods
        private async Task FetchAndCacheSupplierAndCustomersAndOrdersAsync(bool isForced = false)
        {
            try
            {
                // A forced fetch of the representative users for the session's supplier and
                // current user; web-related failures are swallowed so the screen keeps its
                // existing data, while any other exception propagates.
                await _userRepository.FetchAndCacheRepresentativeUsersAsync(Session.Supplier, Session.CurrentUser.Id, isForced);
            }
            catch (Exception ex) when (ex.IsWebException())
            {}
        }

        public override async Task ReloadAsync()
        {
            // Same forced refresh as Initialize, but awaited directly and with a single rebuild
            // afterwards.
            await FetchAndCacheSupplierAndCustomersAndOrdersAsync(true);
            UpdateItems();
        }

        private void UpdateItems()
        {
            // Null when SearchText is null, which ToLocationItemViewModel treats as no filter;
            // trimming matters, while lowering has no effect on the case-insensitive matches.
            string searchText = SearchText?.ToLower().Trim();

            #region LOCATIONS

            // Only a transfer request on the from side lists branch users directly; every other
            // combination uses the full branch list from GetToBranchLocations.
            if (IsStockRequestOperation)
            {
                // The current user's own branch location is excluded if it exists.
                WpUser currentBranchUser = _userRepository.GetBranchUser(Session.Supplier, Session.CurrentUser.BranchId);

                if (IsShowingFromLocations)
                {
                    // When no branch user exists for the current branch, the comparison is against
                    // null and no branch user is excluded.
                    Locations = _userRepository.GetBranchUsers(Session.Supplier)
                        .Where(u => u.Id != currentBranchUser?.Id)
                        .Select(l => ToLocationItemViewModel(l, LocationType.Branch, searchText))
                        .Where(i => i != null)
                        .OrderBy(i => i.Name)
                        .ToObservableCollection();
                }
                else
                {
                    Locations = GetToBranchLocations(searchText);
                }
            }
            else
            {
                Locations = GetToBranchLocations(searchText);
            }

            #endregion

            // Suppliers are loaded only for the from side of stock in, while customers are loaded
            // for both cases; in all other modes both collections keep their previous contents,
            // which start empty.
            if ((IsShowingFromLocations && IsStockInOperation) || (IsShowingToLocations && IsStockOutOperation))
            {
                if (IsShowingFromLocations && IsStockInOperation)
                {
                    // Supplier and customer text filtering is done by the repository; no filter
                    // text is passed to ToLocationItemViewModel, so it keeps every match it does
                    // not drop for other reasons.
                    Suppliers = _userRepository.GetSuppliers(Session.Supplier, searchText)
                    .Select(s => ToLocationItemViewModel(s, LocationType.Supplier))
                    .Where(s => s != null)
                    .OrderBy(s => s.Name)
                    .ToObservableCollection();
                }

                Customers = _userRepository.GetUsers(Session.Supplier, searchText, isCustomer: true)
                    .Select(c => ToLocationItemViewModel(c, LocationType.Customer))
                    .Where(c => c != null)
                    .OrderBy(c => c.Name)
                    .ToObservableCollection();
            }

            // The selection is marked after all three collections are rebuilt, because the lookup
            // can target any of them.
            ToggleSelectedLocation();
        }

        private void ToggleSelectedLocation()
        {
            // Nothing is pre-selected, and no indexes change, when there are no branch locations,
            // even if suppliers or customers exist.
            if (Locations.Any())
            {
                if (IsStockInOperation)
                {
                    if (InitialParameter?.FromLocation != null && IsShowingFromLocations)
                    {

                        // On the from side of stock in, the previous choice may be a supplier,
                        // customer or branch, so the parameter's location type picks which list to
                        // search.
                        switch (InitialParameter?.LocationType)
                        {
                            case LocationType.Supplier:
                                FindSelectedItemIfAny(Suppliers);
                                break;
                            case LocationType.Customer:
                                FindSelectedItemIfAny(Customers);
                                break;
                            case LocationType.Branch:
                                FindSelectedItemIfAny(Locations, true);
                                break;
                        }

                        // Casting the location type to int drives the header buttons; for example
                        // a value of 2 sets HeaderButtonsSelectedIndex to 1.
                        SelectHeaderSegmentControlAndTabIndex((int)InitialParameter.LocationType);
                    }
                    else if (InitialParameter?.ToLocation != null && IsShowingToLocations)
                    {
                        FindSelectedItemIfAny(Locations, true);
                    }
                    else if (InitialParameter?.FromLocation == null && IsShowingFromLocations)
                    {
                        // With no previous from location, the tab follows the current header:
                        // header 0 gives tab 1.
                        SelectedTabIndex = HeaderButtonsSelectedIndex + 1;
                    }
                }
                else if (IsStockOutOperation)
                {
                    // On the from side of stock out, only branches can be the source, so only
                    // Locations is searched.
                    if (InitialParameter?.FromLocation != null && IsShowingFromLocations)
                    {
                        FindSelectedItemIfAny(Locations, true);
                        SelectHeaderSegmentControlAndTabIndex((int)InitialParameter.LocationType);
                    }
                    else if (InitialParameter?.ToLocation != null && IsShowingToLocations)
                    {
                        switch (InitialParameter?.LocationType)
                        {
                            case LocationType.Supplier:
                                FindSelectedItemIfAny(Suppliers);
                                break;
                            case LocationType.Customer:
                                FindSelectedItemIfAny(Customers);
                                break;
                            case LocationType.Branch:
                                FindSelectedItemIfAny(Locations, true);
                                break;
                        }
                        SelectHeaderSegmentControlAndTabIndex((int)InitialParameter.LocationType);

                        // The tab is moved after the header index is updated, so it lands one past
                        // the header chosen from the location type.
                        SelectedTabIndex = HeaderButtonsSelectedIndex + 1;
                    }
                    else if (InitialParameter?.ToLocation == null && IsShowingToLocations)
                    {
                        SelectedTabIndex = HeaderButtonsSelectedIndex + 1;
                    }
                }
                else
                {
                    // Covers transfer requests and any other mode; this path reads
                    // InitialParameter.LocationType without a null check, so it needs the
                    // parameter to be set.
                    FindSelectedItemIfAny(Locations, true);
                    SelectHeaderSegmentControlAndTabIndex((int)InitialParameter.LocationType);
                }
            }
        }

        private void FindSelectedItemIfAny(IList<LocationItemViewModel> items, bool isLocation = false)
        {
            // Picks the id to match. Stock in: from side uses the from location for branches or
            // the branch user for suppliers and customers, and the to side uses the to location.
            // Otherwise: from side uses the from location, and the to side uses the to location
            // for branches or the branch user for the others.
            var selectedLocationId = IsStockInOperation
                ? (IsShowingFromLocations ? isLocation ? InitialParameter?.FromLocation?.Id : InitialParameter?.BranchUser.Id : InitialParameter?.ToLocation?.Id)
                : (IsShowingFromLocations ? InitialParameter?.FromLocation?.Id : isLocation ? InitialParameter?.ToLocation?.Id : InitialParameter?.BranchUser.Id);

            // Branch items are matched by their branch id and the others by their user id; only
            // the first match is marked, and no other item's flag is cleared.
            var locationItem = items.FirstOrDefault(item => (isLocation ? item.Branch.Id : item.BranchUser.Id) == selectedLocationId);
            if (locationItem != null)
            {
                locationItem.IsSelectedInStockOperationPage = true;
            }
        }

        private void SelectHeaderSegmentControlAndTabIndex(int index)
        {
            // An index of zero or less leaves the header unchanged; otherwise the header is one
            // less than the index.
            if (index > 0)
            {
                HeaderButtonsSelectedIndex = index - 1;
            }
        }

        private LocationItemViewModel ToLocationItemViewModel(WpUser branchUser, LocationType locationType, string filterText = null)
        {
            filterText = filterText ?? string.Empty;
            var isEmptyFilter = string.IsNullOrEmpty(filterText);
            var branch = _branchRepository.GetBranch(Session.Supplier, branchUser.BranchId);
            var currentSelectedLocation = InitialParameter?.Location;
            var initialParamFromLocation = InitialParameter?.FromLocation;
            var initialParamToLocation = InitialParameter?.ToLocation;

            // A branch entry is dropped when its branch cannot be found, or when it is the branch
            // already chosen for the other end: the from location while picking the to side, or
            // the to location while picking the from side.
            if (locationType == LocationType.Branch
                && (branch == null
                || ((currentSelectedLocation == LocationOperations.ToLocation && locationType == LocationType.Branch && initialParamFromLocation?.Id == branch.Id) ||
                    (currentSelectedLocation == LocationOperations.FromLocation && initialParamToLocation?.Id == branch.Id && locationType == LocationType.Branch))))
            {
                return null;
            }

            // Any user whose branch has a positive CustomerId is dropped, whatever location type
            // was requested.
            if (branch != null && (branch.CustomerId ?? 0) > 0)
            {
                return null;
            }

            // Suppliers and customers may have no branch, which gives id 0 and an empty code and
            // name.
            var branchId = branch?.Id ?? 0;
            var code = branch == null ? string.Empty : branch.LocationCode;
            var name = branch == null ? string.Empty : branch.Name;
            var hasSupplierCode = code.Contains(filterText, StringComparison.OrdinalIgnoreCase);
            var hasCompanyName = branchUser.CompanyName?.Contains(filterText, StringComparison.OrdinalIgnoreCase) ?? false;
            var hasName = name?.Contains(filterText, StringComparison.OrdinalIgnoreCase) == true;

            // This reduces to keeping the item when the filter is empty or when the branch code,
            // company name or branch name contains it. For example, the filter "north" keeps a
            // company named "Northside Ltd" because matching ignores case.
            if ((!isEmptyFilter && (hasSupplierCode || hasCompanyName || hasName)) || isEmptyFilter)
            {
                // The display name is the user's company name, not the branch name, so sorting by
                // Name orders the lists by company.
                return new LocationItemViewModel(branch)
                {
                    BranchId = branchId,
                    BranchUser = branchUser,
                    Code = code,
                    LocationType = locationType,
                    Name = branchUser.CompanyName
                };
            }

            return null;
        }

        private async Task SelectItemAsync(Syncfusion.ListView.XForms.ItemTappedEventArgs item)
        {
            // The tapped data must be a LocationItemViewModel; anything else gives null and the
            // next line throws.
            var locationItem = (item.ItemData as LocationItemViewModel);

            locationItem.IsSelectedInStockOperationPage = true;

            WpBranch branch;
            var type = locationItem.LocationType;
            // Suppliers and customers are returned with a branch object that carries only their
            // company name; branch items return the real branch they were built from.
            if (type == LocationType.Supplier || type == LocationType.Customer)
            {
                branch = new WpBranch { Name = locationItem.BranchUser.CompanyName };
            }
            else
            {
                branch = locationItem.Branch;
            }

            var result = new DestinationResult
            {
                LocationType = type,
                BranchUser = locationItem.BranchUser,
                Location = branch
            };

            // Closing with the result hands the chosen type, user and branch back to whatever
            // opened this screen.
            await Navigation.Close(this, result);
        }

        private void Filter(string filterType)
        {
            switch (filterType)
            {
                case FilterAllString:
                    // The "all" filter clears the three flags, which makes
                    // IsAllLocationsFilterSelected true.
                    IsCustomersFilterSelected = IsLocationsFilterSelected = IsSuppliersFilterSelected = false;

                    break;
                case FilterLocationsString:
                    // The chosen flag is set before the others are cleared; each setter raises the
                    // IsAllLocationsFilterSelected change, and the final state has exactly one
                    // flag true.
                    IsLocationsFilterSelected = true;
                    IsCustomersFilterSelected = IsSuppliersFilterSelected = false;

                    break;
                case FilterSuppliersString:
                    IsSuppliersFilterSelected = true;
                    IsCustomersFilterSelected = IsLocationsFilterSelected = false;

                    break;
                case FilterCustomersString:
                    IsCustomersFilterSelected = true;
                    IsLocationsFilterSelected = IsSuppliersFilterSelected = false;

                    break;
            }
        }

        private void Search()
        {
            // UpdateItems runs synchronously, so IsSearching is true only while the lists are
            // rebuilt on this call.
            IsSearching = true;
            UpdateItems();
            IsSearching = false;
        }

        private void ClearSearch()
        {
            IsSearching = true;
            // The text is cleared before rebuilding so UpdateItems sees a null filter and restores
            // the full lists.
            SearchText = null;
            UpdateItems();
            IsSearching = false;
        }
        #endregion

        /// <summary>
        /// Chains to the repository constructor, then stores the parameter so the mode and side
        /// flags work before Initialize.
        /// </summary>
        public DestinationsViewModel(
            IBranchRepository branchRepository,
            IUserRepository userRepository,
            LocationsParameter initialParameter) : this(branchRepository, userRepository)
        {
            InitialParameter = initialParameter;
        }

        /// <summary>
        /// Despite its name, this list is used for both sides whenever a transfer request is not
        /// listing from-side branch users. Each branch, given as a user, becomes a branch item,
        /// with the same-branch and text rules of ToLocationItemViewModel; ToList builds every item
        /// before the nulls are removed and the rest are sorted by name.
        /// </summary>
        public ObservableCollection<LocationItemViewModel> GetToBranchLocations(string searchText)
        {
            return _userRepository
                .GetBranchesAsUsers(Session.Supplier)
                .Select(l => ToLocationItemViewModel(l, LocationType.Branch, searchText))
                .ToList()
                .Where(l => l != null)
                .OrderBy(l => l.Name)
                .ToObservableCollection();
        }
    }
}
