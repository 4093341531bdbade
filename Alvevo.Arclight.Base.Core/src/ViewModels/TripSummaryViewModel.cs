/*
 * Loads the trip summaries for the current supplier each time the view appears and exposes them
 * for binding, along with loading and availability flags. Appearing starts a fetch that is not
 * awaited. The fetch sets IsLoading, replaces the whole collection with the repository result, and
 * derives IsLatestTripSummaryAvailable from its count. Tapping a list item copies the fields of
 * its TripSummaryModel into a TripSummaryParameter and navigates to the detail view model. Each
 * property setter raises a change notification only when the value actually changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Models.Alvevo.TripSummary;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class TripSummaryViewModel : BaseViewModel
    {
        private readonly ITripSummaryRepository _tripSummaryRepository;
        private readonly IFetchService _fetchService;
        private readonly ISettingsService _settingsService;

        private bool _isLatestTripSummaryAvailable;
        /// <summary>
        /// Starts true so the view shows its loading state before the first fetch from
        /// ViewAppearing has begun.
        /// </summary>
        private bool _isLoading = true;
        /// <summary>
        /// Starts as an empty collection so bindings have a list to show before the first fetch
        /// replaces it.
        /// </summary>
        private ObservableCollection<TripSummaryModel> _tripSummaryModels = new ObservableCollection<TripSummaryModel>();

        public TripSummaryViewModel(ITripSummaryRepository tripSummaryRepository, IFetchService fetchService,
            ISettingsService settingsService)
        {
            _tripSummaryRepository = tripSummaryRepository;
            _fetchService = fetchService;
            _settingsService = settingsService;
        }

        public override string Title => AppResource.TripSummary;

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                // Skipping equal values avoids redundant PropertyChanged events, for example when
                // the fetch sets true while the initial value is already true.
                if (_isLoading == value)
                {
                    return;
                }

                _isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        public bool IsLatestTripSummaryAvailable
        {
            get => _isLatestTripSummaryAvailable;
            set
            {
                if (_isLatestTripSummaryAvailable == value)
                {
                    return;
                }

                _isLatestTripSummaryAvailable = value;
                RaisePropertyChanged(() => IsLatestTripSummaryAvailable);
            }
        }

        /// <summary>
        /// Expression-bodied, so each read of this property builds a new Command that forwards the
        /// tapped-item args to SelectItemAsync.
        /// </summary>
        public ICommand SelectItemCommand => new Command<ItemTappedEventArgs>(async item => { await SelectItemAsync(item); });

        private async Task SelectItemAsync(ItemTappedEventArgs item)
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                var viewModel = item.ItemData;
                // Taps whose ItemData is null or is not a TripSummaryModel are ignored and cause
                // no navigation.
                if (!(viewModel is TripSummaryModel tripSummaryModel))
                {
                    return;
                }

                // The call to RunInBackground is not awaited, and the detail view receives copies
                // of the tapped model's identifying, status, start-time and ordering fields rather
                // than the model itself.
                RunInBackground(async () =>
                {
                    await Navigation.Navigate<TripSummaryDetailViewModel, TripSummaryParameter>(new TripSummaryParameter
                    {
                        TripID = tripSummaryModel.TripID,
                        Status = tripSummaryModel.Status,
                        CreatedBy = tripSummaryModel.CreatedBy,
                        TripStartDateTime = tripSummaryModel.StartTripDateTime,
                        TripSummaryOrder = tripSummaryModel.TripSummaryOrder,
                    });
                });
            });
        }

        public ObservableCollection<TripSummaryModel> TripSummaryModels
        {
            get => _tripSummaryModels;
            set
            {
                // Equals here compares collection references, so assigning a newly built
                // collection always raises a change, even when its items match the old ones.
                if (Equals(TripSummaryModels, value))
                {
                    return;
                }

                _tripSummaryModels = value;
                RaisePropertyChanged(() => TripSummaryModels);
            }
        }

        public override Task Initialize()
        {
            // Nothing is loaded here; fetching happens in ViewAppearing, so the list is refetched
            // every time the view is shown.
            return Task.CompletedTask;
        }

        public override void ViewAppearing()
        {
            // Not awaited because the method is async void, so base.ViewAppearing runs while the
            // fetch is still in progress.
            GetLatestTripSummaryAsync();
            base.ViewAppearing();
        }

        /// <summary>
        /// Async void: the caller cannot await it, so an exception from the fetch is caught
        /// here and IsLoading is always cleared.
        /// </summary>
        public async void GetLatestTripSummaryAsync()
        {
            IsLoading = true;
            try
            {
                // The supplier, the local time from DateTime.Now and the session user's agent
                // codes go to the repository, which both fetches and caches the result.
                var result = await _tripSummaryRepository.FetchAndCacheTripSummaryAsync(CurrentSupplier, DateTime.Now, Session.CurrentUser.AgentCodes);
                TripSummaryModels = result.ToObservableCollection();
                // Derived from the new collection: 0 trips gives false and 3 trips gives true.
                IsLatestTripSummaryAvailable = TripSummaryModels.Count > 0;
            }
            catch (Exception ex)
            {
                // The previously shown trips, if any, stay in place.
                await HandleExceptionAsync(ex);
            }
            finally
            {
                IsLoading = false;
            }
        }
    }
}
