/*
 * Shows inventory orders (stock in, stock out or transfer request) between two branches, and lets
 * the user start a new order or open an existing one. Initialize subscribes to "OrderPlaced" and
 * then, in the background, sets the header location and fills Items from cached orders. It then
 * awaits the repository fetch and rebuilds Items again. Every rebuild goes through UpdateItems,
 * which keeps the orders ShouldShow accepts and sorts them newest first. Mode and both branches
 * come from InitialParameter, so it must be set before anything reads them.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;
using Enums = Alvevo.Arclight.Base.Core.Enums;
using WordPressModels = Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
	public class InventoryOrdersViewModel : BaseViewModel<InventoryOrdersParameter>
	{
		private readonly IBranchRepository _branchRepository;
		private readonly IOrderRepository _orderRepository;

		private bool _isBusy;

		private string locationCode;
		private string locationName;
		private ObservableCollection<InventoryOrderItemViewModel> items = new ObservableCollection<InventoryOrderItemViewModel>();
			
		public InventoryOrdersViewModel(IBranchRepository branchRepository, IOrderRepository orderRepository)
		{
			_branchRepository = branchRepository;
			_orderRepository = orderRepository;
		}

		public string AddNewInventoryOrderButtonText
		{
			get
			{
				// Returns null for any mode other than the three handled.
				if (Mode == Enums.InventoryMode.StockIn) return AppResource.AddNewStockIn;
				else if (Mode == Enums.InventoryMode.StockOut) return AppResource.AddNewStockOut;
				else if (Mode == Enums.InventoryMode.TransferRequest) return AppResource.AddNewTransferRequest;
				else return null;
			}
		}

		public bool IsBusy
		{
			get => _isBusy;
			set
			{
				if (_isBusy == value)
				{
					return;
				}

				_isBusy = value;
				RaisePropertyChanged(() => IsBusy);
			}
		}

		public ObservableCollection<InventoryOrderItemViewModel> Items
		{
			get => items;
			set
			{
				if (Equals(Items, value))
					return;

				items = value;
				RaisePropertyChanged(() => Items);
			}
		}

		public string LocationCode
		{
			get => locationCode;
			set
			{
				if (string.Equals(locationCode, value, StringComparison.Ordinal))
					return;

				locationCode = value;
				RaisePropertyChanged(() => LocationCode);
			}
		}

		public string LocationName
		{
			get => locationName;
			set
			{
				if (string.Equals(locationName, value, StringComparison.Ordinal))
					return;

				locationName = value;
				RaisePropertyChanged(() => LocationName);
			}
		}

		/// <summary>
		/// Reads InitialParameter without a null check, so Title, the button text and list
		/// filtering all throw if it is missing.
		/// </summary>
		Enums.InventoryMode Mode => InitialParameter.Mode;

		public override string Title
		{
			get
			{
				if (Mode == Enums.InventoryMode.StockIn) return AppResource.StockInFromLocation;
				else if (Mode == Enums.InventoryMode.StockOut) return AppResource.StockOutToLocation;
				else if (Mode == Enums.InventoryMode.TransferRequest) return AppResource.TransferRequestFromLocation;
				else return null;
			}
		}

		public ICommand AddNewInventoryOrderCommand => new Command(async () => await AddNewInventoryOrderAsync());

		public ICommand SelectItemCommand => new Command<ItemTappedEventArgs>(async item => await SelectItemAsync(item));

		protected override void SubscribeToEvents()
		{
			// The posted order is ignored, so any placed order causes Items to be rebuilt in full
			// from the cache in the background.
			MessagingCenter.Subscribe<object, WordPressModels.WpOrder>(this, "OrderPlaced", (sender, order) =>
			{
				RunInBackground(() =>
				{
					UpdateItems();
				});
			});
		}

		protected override void UnsubscribeFromEvents()
		{
			// The type pair and message name must match SubscribeToEvents, or the handler stays
			// registered.
			MessagingCenter.Unsubscribe<object, WordPressModels.WpOrder>(this, "OrderPlaced");
		}

		public override Task Initialize()
		{
			SubscribeToEvents();

			// The work runs in the background so Initialize returns at once, and the page first
			// shows whatever is already cached.
			RunInBackground(async () =>
			{
				// The header names the branch at this page's end: the source for stock in and
				// transfer requests, and the destination for stock out.
				if (Mode == Enums.InventoryMode.StockIn || Mode == Enums.InventoryMode.TransferRequest)
				{
					LocationCode = InitialParameter.FromBranch.LocationCode;
					LocationName = InitialParameter.FromBranch.Name;
				}
				else if (Mode == Enums.InventoryMode.StockOut)
				{
					LocationCode = InitialParameter.ToBranch.LocationCode;
					LocationName = InitialParameter.ToBranch.Name;
				}

				UpdateItems();

				// The loading state appears only when the cache gave no rows; otherwise cached
				// rows stay visible during the fetch.
				if (!Items.Any())
				{
					CurrentState = State.Loading;
				}

				await FetchAndCacheRepresentativeOrdersAsync();
					
				CurrentState = State.None;
				// Rebuilds after the fetch so that newly cached orders appear.
				UpdateItems();
			});

			return Task.CompletedTask;
		}

		public override async Task ReloadAsync()
		{
			await FetchAndCacheRepresentativeOrdersAsync();

			UpdateItems();
		}

		private void UpdateItems()
		{
			var branches = _branchRepository.GetBranches(Session.Supplier);

			// Each row names the branch at the other end from the header. For example, stock-out
			// rows show the source branch because the header names the destination.
			bool shouldShowFromLocation = Mode == Enums.InventoryMode.StockOut;
			bool shouldShowToLocation = Mode == Enums.InventoryMode.StockIn || Mode == Enums.InventoryMode.TransferRequest;

			// Ties on date are broken by the higher OrderId first. For example, ids 10 and 12 on
			// the same date list 12, then 10.
			Items = _orderRepository.GetOrders(Session.Supplier)
				.Where(ShouldShow)
				.Select(order => InventoryOrderItemViewModel.FromWpOrder(order, branches, shouldShowFromLocation, shouldShowToLocation))
				.OrderByDescending(item => item.Date)
				.ThenByDescending(item => item.OrderId)
				.ToObservableCollection();
		}

		private bool ShouldShow(WordPressModels.WpOrder order)
		{
			// An order is kept only when its status is an inventory status and its source and
			// destination ids both equal the parameter's branch ids. If either parameter branch or
			// its Id is null, that match stays false and the order is hidden.
			bool orderIsInventoryOrder = WpOrderStatuses.InventoryStatusSlugs.Contains(order.StatusSlug);
			bool matchesFromLocation = false;
			bool matchesToLocation = false;

			if (InitialParameter?.FromBranch?.Id != null)
			{
				matchesFromLocation = order.FromBranchId == InitialParameter.FromBranch.Id;
			}

			if (InitialParameter?.ToBranch?.Id != null)
			{
				matchesToLocation = order.ToBranchId == InitialParameter.ToBranch.Id;
			}

			return orderIsInventoryOrder && matchesFromLocation && matchesToLocation;
		}

		private async Task FetchAndCacheRepresentativeOrdersAsync()
		{
			await _orderRepository.FetchAndCacheRepresentativeOrders(Session.Supplier, Session.CurrentUser.Id);
		}

		private async Task AddNewInventoryOrderAsync()
		{
			var result = await Navigation.Navigate<InventoryOrderCartViewModel, InventoryOrderCartParameter, InventoryOrderCartResult>(new InventoryOrderCartParameter
			{
				FromBranch = InitialParameter.FromBranch,
				Mode = Mode,
				IsVanAction = true,
				ToBranch = InitialParameter.ToBranch,
				ToBranchUser = InitialParameter.ToBranchUser
			});

			// A null result leaves the list unchanged; otherwise Items is rebuilt from the cache
			// without fetching again.
			if (result == null)
				return;

			UpdateItems();
		}

		private async Task SelectItemAsync(ItemTappedEventArgs item)
		{
			// Tapped rows are expected to be InventoryOrderItemViewModel instances from Items.
			var parameter = new OrderParameter((item.ItemData as InventoryOrderItemViewModel).Order);

			parameter.ShouldShowPricesRelatedInformation = false;

			await Navigation.GoToOrderDetailPageAsync(parameter);
		}
	}
}
