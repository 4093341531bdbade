/*
 * Shows one trip passed in as the navigation parameter and lets the user edit its header, cancel
 * it, and add or remove its order documents before saving or publishing. Initialize copies the
 * header fields and starts loading the trip offline-first, turning each of its tasks into a
 * document row in OrderList. Scanning or picking from history appends orders not yet listed, and
 * deleting a row can queue its order id in OrderIdsToReplan. Saving confirms with the user,
 * rebuilds the trip's tasks from OrderList, stores it as a pending trip, moves queued orders back
 * to ready-for-planning and closes with true. InitialParameter and its Trip are changed in place,
 * so the caller sees the new status, tasks and offline id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Repositories;
using Humanizer;
using Xamarin.Forms;
using Task = System.Threading.Tasks.Task;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using MvvmCross.ViewModels;
using System.Collections.ObjectModel;
using DynamicData;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using System.Reactive.Linq;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels.Results;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
	/// <summary>
	/// Takes the TripItemViewModel of the list row as its parameter and returns a bool when closed;
	/// only a successful save closes with true.
	/// </summary>
	public class TripDetailsViewModel: BaseViewModel<TripItemViewModel, bool>
	{
		private readonly ITripRepository _tripRepository;
		private readonly IOrderRepository _orderRepository;
		private readonly ITripService _tripService;
		
		private string _personName;
		private DateTime _date;
		private string _personIdString;

		/// <summary>
		/// Set after a save or cancel of an existing trip; it forces IsUploaded to false while the
		/// change is still pending.
		/// </summary>
		private bool _isEdited;

		private ObservableCollection<TripDocumentItemViewModel> _orderList = new ObservableCollection<TripDocumentItemViewModel>();
		/// <summary>
		/// Holds ids of removed ready-for-pickup documents, which the save sets back to
		/// ready-for-planning.
		/// </summary>
		private IList<int?> _orderIdsToReplan = new List<int?>();

		public TripDetailsViewModel(ITripRepository tripRepository, IOrderRepository orderRepository, ITripService tripService)
		{
			_tripRepository = tripRepository;
            _orderRepository = orderRepository;
            _tripService = tripService;
		}

		public override string Title => InitialParameter.PersonName;

		public string PersonName
		{
			get => _personName;
			set
			{
				if (_personName == value)
					return;

				_personName = value;
				RaisePropertyChanged(() => PersonName);
			}
		}
		public DateTime Date
		{
			get => _date;
			set
			{
				if (_date == value)
					return;

				_date = value;
				RaisePropertyChanged(() => Date);
			}
		}
		public string PersonIdString
		{
			get => _personIdString;
			set
			{
				if (_personIdString == value)
					return;

				_personIdString = value;
				RaisePropertyChanged(() => PersonIdString);
			}
		}

		public string Status => InitialParameter.Status;
		public string StatusString => Status.Humanize();

		public bool IsEdited
		{
			get => _isEdited;
			set
			{
				if (_isEdited == value)
					return;

				_isEdited = value;
				// IsUploaded is computed from IsEdited, so both notifications are raised.
				RaisePropertyChanged(() => IsUploaded);
				RaisePropertyChanged(() => IsEdited);
			}
		}

		public bool IsDraft => InitialParameter.Status == "draft";

		/// <summary>
		/// For example, a new trip always reads as uploaded, while an uploaded existing trip reads
		/// as not uploaded once IsEdited is set.
		/// </summary>
		public bool IsUploaded => InitialParameter.IsCreatingTrip || (!IsEdited && InitialParameter.IsUploaded);

		public bool CanEdit
		{
			get
            {
				// True when creating, or when the trip has no offline id, meaning no local change
				// is waiting to be sent.
				var offlineableIdPresent = (InitialParameter.IsCreatingTrip || InitialParameter.OfflineableId == null);
				// Example: an uploaded "planned" trip with a null OfflineableId is editable; after
				// a save assigns an offline id it is not, until the pending trip is submitted.
				return (InitialParameter.IsCreatingTrip || InitialParameter.IsUploaded) && InitialParameter.Status != "cancelled" && offlineableIdPresent;
			}
		}

		public ObservableCollection<TripDocumentItemViewModel> OrderList
		{
			get => _orderList;
			set
			{
				if (Equals(OrderList, value))
					return;

				_orderList = value;
				// The command getter builds a new instance on each read, so raising it makes
				// bindings pick up a fresh command.
				RaisePropertyChanged(() => DeleteDocumentCommand);
				RaisePropertyChanged(() => OrderList);
			}
		}

		/// <summary>
		/// Each command property returns a new Command on every read, and its can-execute lambda
		/// reads CanEdit when queried.
		/// </summary>
		public ICommand GoToTripDocumentScanCommand => new Command(GoToTripDocumentScan, () => CanEdit);

		public ICommand DeleteDocumentCommand => new Command<TripDocumentItemViewModel>((item) => DeleteDocument(item));

		public bool IsMenuButtonVisible => CanEdit && !InitialParameter.IsCreatingTrip;

		public ICommand EditCommand => new Command(async () => await EditAsync(), () => CanEdit && !InitialParameter.IsCreatingTrip);

		public ICommand CancelCommand => new Command(async () => await CancelAsync(), () => CanEdit && !InitialParameter.IsCreatingTrip);

		public ICommand AddDocumentCommand => new Command(AddDocument, () => CanEdit);

		/// <summary>
		/// A draft is promoted to "planned" on both the trip and the parameter before saving; other
		/// statuses are saved unchanged. SaveAsync runs its dialogs after the command has returned.
		/// </summary>
		public ICommand SaveOrPublishCommand => new Command(() =>
		{
            if (IsDraft)
            {
				InitialParameter.Trip.Status = "planned";
				InitialParameter.Status = "planned";
			}

			SaveAsync();
		}, () => CanEdit);

		public IList<int?> OrderIdsToReplan
		{
			get => _orderIdsToReplan;
			private set
			{
				if (Equals(OrderIdsToReplan, value))
					return;

				_orderIdsToReplan = value;
				RaisePropertyChanged(() => DeleteDocumentCommand);
				RaisePropertyChanged(() => OrderIdsToReplan);
			}
		}


		private async Task EditAsync()
        {
            // Looks the trip up by online id and offline id, preferring the locally stored copy.
            var trip = _tripRepository.GetTripOfflineFirst(CurrentSupplier, InitialParameter.Id, InitialParameter.OfflineableId);

            if (trip == null)
            {
                Console.WriteLine("trip not found");
				return;
            }
           
			// The edit screen returns the edited trip, or null when dismissed, which leaves this
			// screen unchanged.
			var result = await Navigation.Navigate<CreateOrUpdateTripViewModel, CreateOrUpdateTripParameter, LvTrip>(new CreateOrUpdateTripParameter
			{
				Trip = trip,
				IsEditMode = true,
			});

            if (result == null)
			{
				return;
			}

            var tripItemViewModel = await _tripService.ToTripItemViewModelAsync(result);
            // The parameter's trip is updated in place, and the header fields are copied from the
            // mapped item so the bound labels refresh.
            InitialParameter.Trip.UpdateFrom(result);
            IsMenuVisible = false;
            PersonName = tripItemViewModel.PersonName;
            Date = tripItemViewModel.Date;
            PersonIdString = tripItemViewModel.PersonIdString;
        }

        private async Task CancelAsync()
		{
			var trip = _tripRepository.GetTripOfflineFirst(CurrentSupplier, InitialParameter.Id, InitialParameter.OfflineableId);

			if (trip == null)
			{
				Dialog.Alert(AppResource.CannotDeleteTripAtThisTimePleaseTryAgainLater);
				return;
			}


            var confirmCancel = await Dialog.ConfirmAsync(AppResource.CancelTripQuestion, AppResource.CancelTrip);
            if (!confirmCancel)
            {
                return;
            }

			// Returns the offline id of the pending cancellation, or null, in which case the
			// status is left as it was and the screen stays open.
			var tripOfflineId = _tripService.CancelTrip(CurrentSupplier, InitialParameter.Id, InitialParameter.OfflineableId);
			if (tripOfflineId == null)
            {
				return;
            }

			InitialParameter.Status = "cancelled";

			await UpdateOfflineableIdForParentAsync(tripOfflineId);

			await Navigation.Close(this);
		}

        /// <summary>
        /// Returns at once while InitializeAsync keeps running, so OrderList fills in later. The
        /// alert covers an existing trip with a pending offline change, which is also the case
        /// where CanEdit is false.
        /// </summary>
        public override Task Initialize()
        {
            PersonName = InitialParameter.PersonName;
            Date = InitialParameter.Date;
            PersonIdString = InitialParameter.PersonIdString;

            if (!InitialParameter.IsCreatingTrip && InitialParameter.OfflineableId != null)
			{
                Dialog.AlertAsync(AppResource.EditTripError, AppResource.Error);
			}

			InitializeAsync();

            return Task.CompletedTask;
        }

        public async Task InitializeAsync()
        {
			var trip = _tripRepository.GetTripOfflineFirst(CurrentSupplier, InitialParameter.Id, InitialParameter.OfflineableId);

			// Each task is mapped on its own thread pool task and awaited together; tasks without
			// an order id yield null entries, which are left out of OrderList.
			var tripTasks = trip.Tasks.Select(task => Task.Run(async () => await ToTripDocumentItemViewModelAsync(task))).ToList();
			await Task.WhenAll(tripTasks);

			// Every task has completed at this point, so Result does not block; row order follows
			// trip.Tasks.
			List<TripDocumentItemViewModel> tripDocumentItemViewModels = tripTasks.Select(tripTask => tripTask.Result).Where(item => item != null).ToList();
			OrderList = tripDocumentItemViewModels.ToObservableCollection();
		}

		void GoToTripDocumentScan()
		{
            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
				   {
					   var result = await Navigation.Navigate<TripDocumentScanningViewModel, TripItemViewModel, IList<TripDocumentItemViewModel>>(InitialParameter);

					   if (result == null)
						   return;

						// Only scanned documents whose OrderId is not already listed are appended.
						OrderList.AddRange(
						result
							.Where(x => 
							!OrderList.Select(a => a.OrderId)
							.Contains(x.OrderId)));
					}
				);
            });
        }

        private void AddDocument()
        {
			RunInBackground(async () =>
			{
                await EnsureSingleNavigationAsync(async () =>
                {
                    // Opens the history screen in trip document selection mode, which returns the
                    // selected orders or null.
                    var result = await Navigation.Navigate<HistoryViewModel, HistoryParameter, OrdersResult>(new HistoryParameter("trip")
                    {
                        IsTripDocumentSelection = true,
                    });

                    if (result == null)
						return;

                    // Selected orders whose Id is already listed are skipped, and the rest are
                    // wrapped as new rows.
                    OrderList.AddRange(result.SelectedOrders.Where(orderResult => !OrderList.Select(x=>x.OrderId).Contains(orderResult.Id)).Select(order => new TripDocumentItemViewModel(order)));


					// Re-adding a document removed earlier takes its id out of the replan queue,
					// so it is not moved back to planning.
					if (!IsDraft)
					{
						//Only remove ids if not a draft
						OrderIdsToReplan.Remove(result.SelectedOrders.Where(orderResult => OrderIdsToReplan.Contains(orderResult.Id)).Select(x => (int?)x.Id));
					}
                });
			});
        }


        private void UpdateTripTasks()
        {
            // Replaces the trip's task list entirely with one built from OrderList, using the
            // person id and the date in UTC, so removed documents drop out.
            var tripTasks = _tripService.ToTripTasks(OrderList, InitialParameter.PersonId, Date.ToUniversalTime());
			InitialParameter.Trip.Tasks = tripTasks;
        }


        public async void SaveAsync()
        {
            // Counts only documents whose status slug is in TripSaveValidStatusSlugs; for example,
            // 3 such rows pick the plural text, formatted with 3, while 0 or 1 picks the singular.
            string saveText = OrderList.Where(x => WpOrderStatuses.TripSaveValidStatusSlugs.Contains(x.OrderStatusSlug)).Count() > 1
                ? AppResource.ConfirmSaveTripPlurar
                : AppResource.ConfirmSaveTripSingular;

            // Read before UpdateOfflineableIdForParentAsync rewrites InitialParameter from a
            // freshly mapped item.
            var isCreatingTrip = InitialParameter.IsCreatingTrip;
			var confirmSave = await Dialog.ConfirmAsync(string.Format(saveText, OrderList.Where(x => WpOrderStatuses.TripSaveValidStatusSlugs.Contains(x.OrderStatusSlug)).Count()), AppResource.Confirm);
			if (!confirmSave)
			{
				return;
			}

			// A second confirmation is asked only when removed documents will be moved back to
			// planning.
			if (!OrderIdsToReplan.IsNullOrEmpty())
			{
				var confirmReplan = await Dialog.ConfirmAsync(string.Format(OrderIdsToReplan.Count() > 1 ? AppResource.ConfirmSaveTripAndRemoveDocumentsPlurar : AppResource.ConfirmSaveTripAndRemoveDocumentsSingular, OrderIdsToReplan.Count()), AppResource.Confirm);
				if (!confirmReplan)
				{
					return;
				}
			}

			// The tasks must be rebuilt before the upsert so the stored pending trip matches the
			// list on screen.
			this.UpdateTripTasks();

			// A null or empty offline id means the pending trip was not stored; the screen then
			// shows an alert and stays open.
			string tripOfflineId = _tripService.UpsertPendingTrip(CurrentSupplier, InitialParameter.Id, InitialParameter.OfflineableId, InitialParameter.Trip);
			if (!OrderIdsToReplan.IsNullOrEmpty())
            {
				// Runs after the upsert whatever it returned.
				_tripService.SideEffectChangeDocumentsToReadyForPlanning(CurrentSupplier, OrderIdsToReplan, true);
            }


			if (!String.IsNullOrEmpty(tripOfflineId))
			{
				await UpdateOfflineableIdForParentAsync(tripOfflineId);

                // A new trip gets its offline id and an event so other screens can show it as
                // pending.
                if (isCreatingTrip)
				{
                    InitialParameter.Trip.OfflineableId = tripOfflineId;
                    _tripService.SendPendingTripCreatedLocallyUpdateUiEvent(InitialParameter.Trip);
				}

                Navigation.Close(this, true);
			}
			else
			{
				Dialog.Alert(AppResource.FailToPublishTripPleaseTryAgainLater);
			}
		}

		private async Task UpdateOfflineableIdForParentAsync(string tripOfflineId)
        {
			// Only existing trips are marked edited; a new trip already counts as uploaded through
			// IsCreatingTrip.
			IsEdited = !InitialParameter.IsCreatingTrip;
			InitialParameter.OfflineableId = tripOfflineId;
			InitialParameter.IsUploaded = false;

			// The parameter is refreshed from an item mapped from the updated trip, so the list
			// row shows the new state.
			var item = await _tripService.ToTripItemViewModelAsync(InitialParameter.Trip);
            InitialParameter.UpdateFrom(item);
        }

        private async Task<TripDocumentItemViewModel> ToTripDocumentItemViewModelAsync(WpTask task)
        {
			if (!task.TaskData.OrderId.HasValue)
				return null;

			// Uses the locally cached order, and otherwise fetches it and stores it in the cache.
			var order = _orderRepository.GetOrder(CurrentSupplier, task.TaskData.OrderId.GetValueOrDefault()) ??
						await _orderRepository.FetchAndCacheOrderAsync(CurrentSupplier, task.TaskData.OrderId.GetValueOrDefault());

			return new TripDocumentItemViewModel(order);
		}

		private void DeleteDocument(TripDocumentItemViewModel item)
        {
            OrderList.Remove(item);
			// Drafts just drop the row; on other trips a ready-for-pickup document is queued so it
			// returns to planning on save.
			if (!IsDraft && item.OrderStatusSlug == "ready-for-pickup")
            {
				OrderIdsToReplan.Add(item.OrderId);
			}
		}

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();

            // When a pending trip reaches the cloud, every property is re-raised so bindings
            // re-read InitialParameter; the payload itself is not used.
            MessagingCenter.Subscribe<object, KeyValuePair<int, LvTrip>>(this, "PendingTripSubmittedToCloud", async (sender, offlineIdAndOnlineTrip) =>
			{
                await RaiseAllPropertiesChanged();
			});
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();

            // Paired with the subscription above so the handler stops firing once events are
            // released.
            MessagingCenter.Unsubscribe<object, KeyValuePair<int, LvTrip>>(this, "PendingTripSubmittedToCloud");
        }
    }
}
