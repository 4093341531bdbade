/*
 * Backs a page that creates a trip or edits an existing one by picking a driver and a scheduled
 * date. The initial parameter supplies the trip and the mode. InitializeAsync preselects the
 * trip's driver and date, then fetches and caches drivers and builds the full driver list and the
 * filtered list that the search popup shows. Submitting is allowed only once both a date and a
 * driver are chosen. Edit mode writes the choices into the passed trip and closes with it as the
 * result; create mode builds a draft trip, opens trip details, then closes. Dates are kept in
 * local time on screen and turned into UTC when stored on a trip.
 */
using System;
using System.Windows.Input;
using System.Collections.Generic;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.SharedLibrary.Utils;
using MvvmCross.ViewModels;
using DateTimeUtil = Alvevo.SharedLibrary.Utils.DateTimeUtil;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// ANCHOR CreateOrUpdateTrip PAGE ViewModel
    /// </summary>
    public class CreateOrUpdateTripViewModel : BaseViewModel<ViewModels.Parameters.CreateOrUpdateTripParameter, LvTrip>
    {
        private readonly IUserRepository _userRepository;
        private readonly IUserIntegrityService _userIntegrity;
        private readonly ITripService _tripService;

        /// <summary>
        /// The title follows the mode in the initial parameter.
        /// </summary>
        public override string Title => IsEditMode ? AppResource.EditTrip : AppResource.CreateNewTrip;

        public CreateOrUpdateTripViewModel(IUserRepository userRepository,
                                            IUserIntegrityService userIntegrity,
                                            ITripService tripService)
        {
            _userRepository = userRepository;
            _userIntegrity = userIntegrity;
            _tripService = tripService;
        }

        #region Properties

        private List<DriverItemViewModel> driverItems;

        public List<DriverItemViewModel> DriverItems
        {
            get => driverItems;
            // SearchCommand and ClearCommand are raised as well, so bound buttons fetch fresh
            // command objects.
            set
            {
                if (Equals(DriverItems, value))
                    return;

                driverItems = value;
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => ClearCommand);
                RaisePropertyChanged(() => DriverItems);
            }
        }

        private ObservableCollection<DriverItemViewModel> filteredDriverItems = new ObservableCollection<DriverItemViewModel>();

        /// <summary>
        /// Normally changed in place through UpdateFilteredItems, so the view keeps the same bound
        /// collection.
        /// </summary>
        public ObservableCollection<DriverItemViewModel> FilteredDriverItems
        {
            get => filteredDriverItems;
            private set
            {
                if (Equals(FilteredDriverItems, value))
                    return;

                filteredDriverItems = value;
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => ClearCommand);
                RaisePropertyChanged(() => FilteredDriverItems);
            }
        }

        /// <summary>
        /// Shown as the driver prompt until SelectDriver replaces it with the chosen driver's name.
        /// </summary>
        private string selectedDriverMessage = AppResource.PleaseSelectADriver;

        public string SelectedDriverMessage
        {
            get => selectedDriverMessage;
            set
            {
                if (string.Equals(selectedDriverMessage, value, StringComparison.Ordinal))
                    return;

                selectedDriverMessage = value;
                RaisePropertyChanged(() => SelectedDriverMessage);
            }
        }

        private DriverItemViewModel selectedDriver;

        public DriverItemViewModel SelectedDriver
        {
            get => selectedDriver;
            set
            {
                if (Equals(selectedDriver, value))
                    return;

                selectedDriver = value;

                // CanEdit and SubmitCommand are raised again, so the submit button checks again
                // whether it can run.
                RaisePropertyChanged(() => CanEdit);
                RaisePropertyChanged(() => SubmitCommand);
                RaisePropertyChanged(() => SelectedDriver);
            }
        }

        private DateTime? date;

        public DateTime? Date
        {
            get => date;
            set
            {
                // Equals compares nullable values, so setting the same date twice raises nothing.
                if (Equals(Date, value))
                    return;

                date = value;
                RaisePropertyChanged(() => DateString);
                RaisePropertyChanged(() => CanEdit);
                RaisePropertyChanged(() => SubmitCommand);
                RaisePropertyChanged(() => Date);
            }
        }

        public string DateString => Date.HasValue
            ? DateTimeUtil.ToDateDisplay(Date.GetValueOrDefault())
            : AppResource.PleaseSelectADate;

        /// <summary>
        /// Both a date and a driver are needed. A date with no driver gives false and keeps submit
        /// disabled.
        /// </summary>
        public bool CanEdit => Date.HasValue && SelectedDriver != null;

        /// <summary>
        /// Read from the initial parameter, so it is only meaningful once that parameter is set.
        /// </summary>
        public bool IsEditMode => InitialParameter.IsEditMode;

        private string searchText = string.Empty;

        public string SearchText
        {
            get => searchText;
            set
            {
                if (string.Equals(searchText, value, StringComparison.Ordinal))
                    return;

                searchText = value;
                RaisePropertyChanged(() => IsClearButtonVisible);
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => SearchText);
            }
        }

        /// <summary>
        /// If SearchText is null or empty, clear button won't be visible
        /// </summary>
        public bool IsClearButtonVisible => !string.IsNullOrEmpty(SearchText);

        #endregion

        #region Commands

        /// <summary>
        /// Command used to submit the trip according to its mode (<see cref="IsEditMode"/>)
        /// </summary>
        public ICommand SubmitCommand => new Command(async () => await SubmitTripAsync(), () => CanEdit);

        public ICommand SelectDateCommand => new Command(async () => await SelectDateAsync());

        public ICommand SelectDriverCommand => new Command<DriverItemViewModel>(driver => SelectDriver(driver));

        public ICommand SearchCommand => new Command(UpdateUiWithSearchString);

        /// <summary>
        /// Empties the search box and shows the whole driver list again.
        /// </summary>
        public ICommand ClearCommand => new Command(() =>
        {
            SearchText = String.Empty;
            UpdateFilteredItems(DriverItems);
        });

        public ICommand DismissPopupCommand => new Command(DismissPopup);

        #endregion

        #region Command Methods

        private void DismissPopup()
        {
            IsPopupVisible = false;
        }

        #endregion

        #region MvxViewModel

        public override Task Initialize()
        {
            base.Initialize();

            // Started without being awaited, so Initialize completes before the drivers have
            // loaded.
            InitializeAsync();

            return Task.CompletedTask;
        }

        private async Task InitializeAsync()
        {
            // A representative id of 0 means no driver is assigned yet, so no lookup is done.
            if (InitialParameter.Trip.RepresentativeId != 0)
            {
                WpUser user = _userRepository.GetUser(CurrentSupplier, InitialParameter.Trip.RepresentativeId);

                if (user != null)
                {
                    // Goes through SelectDriver, so the prompt text and the popup state are
                    // updated just as for a manual pick.
                    SelectDriver(_tripService.ToDriverItemViewModel(user));
                }
            }

            // The default DateTime means no scheduled date. A stored UTC time is shown in local
            // time.
            if (InitialParameter.Trip.StartedAtScheduled != default(DateTime))
            {
                SelectDate(InitialParameter.Trip.StartedAtScheduled.ToLocalTime());
            }

            // Drivers are fetched and cached before the visible ones are read below.
            await _userRepository.FetchAndCacheDriversAsync(CurrentSupplier);

            // Each visible driver becomes a row with its id, full name and id string, and the
            // filtered list starts out showing all of them.
            DriverItems = _tripService.GetVisibleDriversAsync(CurrentSupplier, Session.CurrentUser).Select(x => ToDriverItemViewModel(x)).ToList();
            UpdateFilteredItems(DriverItems);
        }

        private DriverItemViewModel ToDriverItemViewModel(WpUser user)
        {
            return new DriverItemViewModel()
            {
                Id = user.Id,
                Name = user.GetFullName(),
                IdString = user.Id.ToString()
            };
        }

        private async Task CreateTripAsync()
        {
            // Builds a draft with the chosen driver and the scheduled date in UTC. It relies on
            // both Date and SelectedDriver being set, as SubmitCommand's can-execute check
            // requires.
            var draftTrip = new LvTrip()
            {
                RepresentativeId = SelectedDriver.Id,
                Status = "draft",
                StartedAtScheduled = Date.Value.ToUniversalTime()
            };

            TripItemViewModel tripItemViewModel = await _tripService.ToTripItemViewModelAsync(draftTrip);
            // Marks the trip details page as creating a new trip rather than showing an existing
            // one.
            tripItemViewModel.IsCreatingTrip = true;

            //NOTE We use Navigation.Navigate instead of GoToTripDetailsPage because
            // GoToTripDetailsPage does a regular Close navigation which does NOT return
            // data and therefore the ManageTripViewModel will not receive our result and will not refresh page.
            await Navigation.Navigate<TripDetailsViewModel, TripItemViewModel>(tripItemViewModel);

            // This page closes after trip details has been opened.
            await Navigation.Close(this);
        }

        private async Task SubmitTripAsync()
        {
            // Edit mode updates the passed trip and returns early, skipping creation.
            if (IsEditMode)
            {
                EditTrip();
                return;
            }

            await CreateTripAsync();
        }

        private void EditTrip()
        {
            // Changes the trip object given in the parameter; closing with it hands the edited
            // trip back to the caller.
            InitialParameter.Trip.RepresentativeId = SelectedDriver.Id;
            InitialParameter.Trip.StartedAtScheduled = Date.Value.ToUniversalTime();

            Navigation.Close(this, InitialParameter.Trip);
        }

        private async Task SelectDateAsync()
        {
            // The picker starts at the current Date, or today when none is set; only the date part
            // of a successful pick is kept.
            var selected = await Dialog.GetDateAsync(Date ?? DateTime.Today, DateTime.Today);

            if (selected.IsSuccessful)
            {
                SelectDate(selected.Value.Date);
            }
        }

        private void SelectDate(DateTime dateTime)
        {
            // Marking the value as Local means the later ToUniversalTime call converts it using
            // the device's time zone offset.
            Date = DateTime.SpecifyKind(dateTime, DateTimeKind.Local);
        }

        private void SelectDriver(DriverItemViewModel driver)
        {
            SelectedDriver = driver;
            SelectedDriverMessage = driver.Name;
            // Closes the driver popup once a driver is chosen.
            IsPopupVisible = false;
        }

        private void UpdateUiWithSearchString()
        {
            // Whitespace-only text shows every driver.
            if (String.IsNullOrEmpty(SearchText.Trim()))
            {
                UpdateFilteredItems(DriverItems);
                return;
            }

            // The match ignores case through ToLower and uses the untrimmed text, so "ann" matches
            // "Anna" but " ann" with a leading space does not.
            UpdateFilteredItems(DriverItems.Where(driver => driver.Name.ToLower().Contains(SearchText.ToLower())));
        }

        public void UpdateFilteredItems(IEnumerable<DriverItemViewModel> drivers)
        {
            // Cleared and refilled in place, so the bound list view keeps its collection instance.
            FilteredDriverItems.Clear();
            FilteredDriverItems.AddRange(drivers);
        }

        #endregion
    }
}
