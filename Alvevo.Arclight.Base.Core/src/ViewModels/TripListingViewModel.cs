/*
 * Shows the current supplier's trips, latest scheduled start first, and lets the user filter them
 * by person name, open one, or start creating a new one. Trips holds the full list and
 * FilteredTrips the visible subset. Every refresh or message-driven change edits Trips and then
 * rebuilds FilteredTrips through UpdateFilteredItems. Initialize subscribes to two MessagingCenter
 * messages and loads the list in the background, and UnsubscribeFromEvents removes those
 * subscriptions. Trip data is first fetched and cached through the repository, then read back
 * offline-first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Refit;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross;
using MvvmCross.IoC;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class TripListingViewModel : BaseViewModel
    {
        private readonly ITripRepository _tripRepository;
        private readonly ITripService _tripService;
        private bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value) { return; }
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        /// <summary>
        /// Trips is edited in place by refreshes and messages. FilteredTrips is the
        /// ObservableCollection used for display, so the shown list changes only when
        /// UpdateFilteredItems runs.
        /// </summary>
        private List<TripItemViewModel> _trips = new List<TripItemViewModel>();

        private ObservableCollection<TripItemViewModel> _filteredTrips =
            new ObservableCollection<TripItemViewModel>();

        private string _searchText = string.Empty;

        public TripListingViewModel(ITripRepository tripRepository, ITripService tripService)
        {
            _tripRepository = tripRepository;
            _tripService = tripService;
        }

        public override string Title => AppResource.Trip;

        public List<TripItemViewModel> Trips
        {
            get => _trips;
            set
            {
                if (Equals(Trips, value))
                {
                    return;
                }

                _trips = value;
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => ClearCommand);
                RaisePropertyChanged(() => Trips);
            }
        }

        public ObservableCollection<TripItemViewModel> FilteredTrips
        {
            get => _filteredTrips;
            set
            {
                if (Equals(FilteredTrips, value))
                {
                    return;
                }

                _filteredTrips = value;
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => ClearCommand);
                RaisePropertyChanged(() => FilteredTrips);
            }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Storing the text does not filter anything; filtering happens when SearchCommand
                // runs.
                _searchText = value;

                RaisePropertyChanged(() => IsClearButtonVisible);
                RaisePropertyChanged(() => SearchCommand);
                RaisePropertyChanged(() => SearchText);
            }
        }
        /// <summary>
        /// False when no user is signed in. Also serves as the CanExecute of CreateTripCommand.
        /// </summary>
        public bool CanCreateTrips => (Session.CurrentUser?.Can("create_trips") ?? false);

        public bool IsClearButtonVisible => !string.IsNullOrEmpty(SearchText);

        public ICommand CreateTripCommand
        {
            get { return new Command(GoToCreateTrip, () => CanCreateTrips); }
        }

        public ICommand SelectTripCommand
        {
            get { return new Command<TripItemViewModel>(item => SelectTrip(item)); }
        }

        public ICommand SearchCommand
        {
            get { return new Command(UpdateUiWithSearchString); }
        }

        public override async Task ReloadAsync()
        {
            await RefreshListAsync();
        }

        public ICommand ClearCommand
        {
            get
            {
                // Resets the text and shows the whole list again without waiting for
                // SearchCommand.
                return new Command(() =>
                {
                    SearchText = string.Empty;
                    UpdateFilteredItems(Trips);
                });
            }
        }

        /// <summary>
        /// Blank or whitespace-only text shows every trip. Otherwise a trip matches when its
        /// lowercased PersonName contains the untrimmed, lowercased text, so "ann" matches "Joanna"
        /// but " ann" needs a space before ann.
        /// </summary>
        private void UpdateUiWithSearchString()
        {
            if (string.IsNullOrEmpty(SearchText.Trim()))
            {
                UpdateFilteredItems(Trips);
                return;
            }

            UpdateFilteredItems(Trips.Where(trip => trip.PersonName.ToLower().Contains(SearchText.ToLower())));
        }

        public override Task Initialize()
        {
            base.Initialize();
            SubscribeToEvents();
            // The list loads in the background so Initialize returns at once. If the first load
            // throws, it is retried one time, and an exception from the retry leaves this block.
            RunInBackground(async () =>
            {
                try
                {
                    await RefreshListAsync();
                }
                catch (Exception e)
                {
                    await RefreshListAsync();
                    Task.Delay(100).Wait();
                }
            });

            return Task.CompletedTask;
        }

        public async Task RefreshListAsync()
        {
            var fetchedTrips = new List<LvTrip>();

            var trips = new List<TripItemViewModel>();

            var tripFetchingLimit = Settings.CloudSettings.Site.Trip.TripFetchingLimit;

            await _tripRepository.FetchAndCacheTripsAsync(CurrentSupplier, Session.CurrentUser.Id, tripFetchingLimit, true);

            // Trips sharing a scheduled start are ordered by the later OfflineableTimestamp first,
            // then by the higher Id.
            fetchedTrips = _tripRepository.GetTripsOfflineFirst(CurrentSupplier)
                                .ToList()
                                .OrderByDescending(trip => trip.StartedAtScheduled)
                                .ThenByDescending(trip => trip.OfflineableTimestamp)
                                .ThenByDescending(trip => trip.Id).ToList();
            trips = (await _tripService.ToTripItemViewModelsAsync(fetchedTrips)).ToList();

            // Trips keeps the same list instance, so its setter and notifications are skipped and
            // the display updates through FilteredTrips. The search text is not reapplied here, so
            // a refresh shows all trips.
            Trips.Clear();
            Trips.AddRange(trips);
            UpdateFilteredItems(Trips);
        }

        /// <summary>
        /// Clears and refills the bound collection in place, so bindings keep the same instance.
        /// </summary>
        public void UpdateFilteredItems(IEnumerable<TripItemViewModel> trips)
        {
            FilteredTrips.Clear();
            FilteredTrips.AddRange(trips);
        }

        private void GoToCreateTrip()
        {
            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    // A new, empty LvTrip is passed as the parameter for the create screen.
                    await Navigation.Navigate<CreateOrUpdateTripViewModel, CreateOrUpdateTripParameter>(new CreateOrUpdateTripParameter(new LvTrip()));
                });
            });
        }

        private void SelectTrip(TripItemViewModel item)
        {
            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    // The details screen can change the trip, so its fields are copied back onto
                    // the matching entry in Trips; nothing is copied if a reload has dropped that
                    // Id in the meantime.
                    var isChanged = await Navigation.Navigate<TripDetailsViewModel, TripItemViewModel, bool>(item);
                    var trip = Trips.FirstOrDefault(trip => trip.Id == item.Id);
                    if (trip is null)
                    {
                        return;
                    }
                    trip.OfflineableId = item.OfflineableId;
                    trip.Status = item.Status;
                    trip.IsUploaded = item.IsUploaded;
                    trip.PersonName = item.PersonName;
                    trip.PersonId = item.PersonId;
                    trip.Date = item.Date;
                });
            });
        }

        protected override void SubscribeToEvents()
        {
            // The entry is found by matching the Key against Id, or else the Value's OfflineableId
            // against OfflineableId. It is then updated through UpdateFrom with an item view model
            // built from Value. If neither lookup matches, nothing is updated.
            MessagingCenter.Subscribe<object, KeyValuePair<int, LvTrip>>(this, "PendingTripSubmittedToCloud",
                async (sender, offlineIdAndOnlineTrip) =>
                {
                    try
                    {
                        var foundTrip = Trips.FirstOrDefault(x => x.Id == offlineIdAndOnlineTrip.Key) ?? Trips.FirstOrDefault(x => x.OfflineableId == offlineIdAndOnlineTrip.Value?.OfflineableId);
                        if (foundTrip is not null)
                        {
                            var updatedTrip = await _tripService.ToTripItemViewModelAsync(offlineIdAndOnlineTrip.Value);
                            foundTrip.UpdateFrom(updatedTrip);
                        }
                        // The filter is reapplied even when no matching entry was found.
                        UpdateUiWithSearchString();
                    }
                    catch (Exception e)
                    {
                        // Errors are shown only to users with the debug permission and are
                        // otherwise swallowed.
                        if (Session.CurrentUser.Can("debug"))
                        {
                            Dialog.Alert(e.ToString());
                        }
                    }
                });

            MessagingCenter.Subscribe<object, LvTrip>(this, "PendingTripCreatedLocallyUpdateUi", async (sender, trip) =>
            {
                // A locally created trip goes to the top of Trips, and the current search is then
                // reapplied so it appears if it matches.
                Trips.Insert(0, await _tripService.ToTripItemViewModelAsync(trip));
                UpdateUiWithSearchString();
            });
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            // Message names and type arguments must match those used in SubscribeToEvents for
            // these removals to take effect.
            MessagingCenter.Unsubscribe<object, KeyValuePair<int, LvTrip>>(this, "PendingTripSubmittedToCloud");
            MessagingCenter.Unsubscribe<object, LvTrip>(this, "PendingTripCreatedLocallyUpdateUi");
        }
    }
}
