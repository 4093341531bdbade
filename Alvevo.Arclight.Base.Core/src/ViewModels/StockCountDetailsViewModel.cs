/*
 * Runs the stock count summary screen in one of two modes. In history mode it is read-only: it
 * fetches a past event's lines and products from the server and the local database, then builds
 * view models from them. In ongoing mode it is editable and builds its lines from a named cart.
 * Items is the master list. FilteredItems (goods tab) and FilteredCountItems (count tab) are views
 * rebuilt by search and filters. A row is edited through a shallow clone held in SelectedItem
 * inside a popup, and saving writes it back to the lists and the cart. Approval submits online and
 * falls back to storing a pending event when a web exception occurs. Initialize must run before
 * ViewAppearing, because it sets IsFromHistory, StockCountEvent and Branch, which the appearing
 * logic reads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Alvevo.SharedLibrary.ExtensionMethods;
using Force.DeepCloner;
using MvvmCross.ViewModels;
using Plugin.Media.Abstractions;
using ReactiveUI;
using Xamarin.Forms;
using PickMediaOptions = Plugin.Media.Abstractions.PickMediaOptions;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
	public class StockCountDetailsViewModel : BaseViewModel<StockCountDetailsParameter, StockCountTaskParameter>
	{
		/// <summary>
		/// These codes are the Code values of the sort options built in PopulateFilters and matched
		/// in SortFilteredItemsBySelectedMethod. DefaultSortCode reaches the default branch there,
		/// which leaves the order unchanged.
		/// </summary>
		const string
			DefaultSortCode = "DefaultSort",
			DamagedQuantitySortCode = "DamagedQuantitySort",
			PriceSortCode = "PriceSort",
			QuantityVarianceSortCode = "QuantityVarianceSort";

		readonly IUserRepository _userRepository;
		readonly ICartService _cart;
		readonly IProductIntegrityService _productIntegrity;
		readonly IStockCountService _stockCount;
		readonly IFetchService _fetch;
		readonly IProductRepository _productRepository;
		readonly IMedia _media;
		readonly IPhotoService _photo;
		readonly ICameraService _camera;
		readonly IBarcodeScannerService _barcode;
		readonly IExternalBarcodeScannerSubscriber _externalBarcodeScanner;
		readonly IExternalBarcodeScannerHandlerService _externalBarcodeScannerService;
		readonly ISettingsService _settingsService;
		/// <summary>
		/// Set to Items.Count when the view disappears, then compared with the cart's current line
		/// count on reappearing and on external scans to decide whether to rebuild Items. For
		/// example, leaving with 3 lines and adding one in the catalog gives 4 cart lines, which
		/// triggers a rebuild.
		/// </summary>
		int _lastCartItemLineCount;

		/// <summary>
		/// Master list of rows. After a cart reload, Items and both filtered lists hold this same
		/// instance, so an in-place change to one shows in all three.
		/// </summary>
		ObservableCollection<StockCountDetailsItemViewModel> _items = new();
		/// <summary>
		/// History-mode source data: assigning StockCountEventItems triggers a product load, and
		/// assigning Products triggers the rebuild of Items in ViewAppearing.
		/// </summary>
		IList<WpStockCountEventItem> _stockCountEventItems = new List<WpStockCountEventItem>();
		IList<WpProduct> _products = new List<WpProduct>();
		ObservableCollection<StockCountDetailsItemViewModel> _filteredItems = new();
		ObservableCollection<StockCountDetailsItemViewModel> _filteredCountItems = new();
		ObservableCollection<BaseFilter> _filters = new();
		public StockCountDetailsViewModel(IUserRepository userRepository, ICartService cart, IProductIntegrityService productIntegrity, IStockCountService stockCount, IFetchService fetch, IProductRepository productRepository, IMedia media, IPhotoService photo, ICameraService camera, IBarcodeScannerService barcode, IExternalBarcodeScannerSubscriber externalBarcodeScanner, IExternalBarcodeScannerHandlerService externalBarcodeScannerService, ISettingsService settingsService)
		{
			_userRepository = userRepository;
			_cart = cart;
			_productIntegrity = productIntegrity;
			_stockCount = stockCount;
			_fetch = fetch;
			_productRepository = productRepository;
			_media = media;
			_photo = photo;
			_camera = camera;
			_barcode = barcode;
			_externalBarcodeScanner = externalBarcodeScanner;
			_externalBarcodeScannerService = externalBarcodeScannerService;
			_settingsService = settingsService;
		}

		/// <summary>
		/// In history mode the title is the event id, so StockCountEvent must be non-null whenever
		/// IsFromHistory is true.
		/// </summary>
		public override string Title => IsFromHistory ? StockCountEvent.Id.ToString() : AppResource.Summary;

		/// <summary>
		/// Stays true until the first ViewDisappearing. While it is true, the cart-count comparison
		/// never reloads Items, since Initialize's background load has just filled them.
		/// </summary>
		bool _isPageFirstLoad = true;

		#region Properties

		bool _isBusy;
		/// <summary>
		/// Every command property returns a new Command on each get. Raising a command's name
		/// therefore makes the binding fetch a fresh command whose canExecute, here reading IsBusy,
		/// is evaluated again.
		/// </summary>
		public bool IsBusy { get => _isBusy; set { if (_isBusy == value) return; _isBusy = value; RaisePropertyChanged(nameof(ApproveCommand)); RaisePropertyChanged(nameof(IsBusy)); } }

		Mode _mode;
		public Mode Mode { get => _mode;
			set
			{
				if (_mode == value) return;
				_mode = value;
				RaisePropertyChanged(nameof(Mode));
			}
		}

		/// <summary>
		/// Only replacing the whole collection notifies. In-place Add, Remove or Replace calls need
		/// an explicit RaisePropertyChanged of Items and HasItems, which DeleteItemAsync,
		/// UpdateItem and the scan handler perform.
		/// </summary>
		public ObservableCollection<StockCountDetailsItemViewModel> Items { get => _items;
			set
			{
				// ObservableCollection uses reference equality, so reassigning the same instance
				// raises nothing.
				if (Equals(Items, value))
					return;
				_items = value;
				RaisePropertyChanged(nameof(HasItems));
				RaisePropertyChanged(nameof(ApproveCommand));
				RaisePropertyChanged(nameof(ApplyFiltersCommand));
				RaisePropertyChanged(nameof(SaveCartItemCommand));

				RaisePropertyChanged(nameof(SearchAtGoodsTabCommand));
				RaisePropertyChanged(nameof(SearchAtCountTabCommand));

				RaisePropertyChanged(nameof(Items));
			}
		}
		public bool HasItems => Items.Any();

		public string CurrencySymbol => Settings.CurrencySymbol;
		/// <summary>
		/// The customer line is shown only for an ongoing count started with a customer in the
		/// parameter.
		/// </summary>
		public bool ShouldShowCustomerName => InitialParameter.Customer is not null && !IsFromHistory;
		public string CustomerName => InitialParameter.Customer?.GetCompanyName();

		bool _isFromHistory;
		public bool IsFromHistory
		{
			get => _isFromHistory;
			set
			{
				if (_isFromHistory == value)
					return;
				_isFromHistory = value;
				RaisePropertyChanged(nameof(Title));
				RaisePropertyChanged(nameof(ShouldShowCustomerName));
				RaisePropertyChanged(nameof(CanSelectBatches));
				RaisePropertyChanged(nameof(OpenCatalogCommand));
				RaisePropertyChanged(nameof(OpenCatalogAndSearchCommand));
				RaisePropertyChanged(nameof(IsFromHistory));
			}
		}

		/// <summary>
		/// Uses the parameter's cart name when given, else builds one from the branch. For example,
		/// branch id 12 gives "StockCount.12", and a null Branch gives "StockCount." with nothing
		/// after the dot.
		/// </summary>
		string CartName => !InitialParameter.CartName.IsNullOrEmpty() ? InitialParameter.CartName : $"StockCount.{InitialParameter.Branch?.Id}";

		bool _isExternalBarcodeScanning;
		public bool IsExternalBarcodeScanning
		{
			get => _isExternalBarcodeScanning;
			set { if (_isExternalBarcodeScanning == value) return; _isExternalBarcodeScanning = value; RaisePropertyChanged(nameof(IsExternalBarcodeScanning)); }
		}

		WpUser _supervisor;
		public WpUser Supervisor { get => _supervisor; set { if (Equals(_supervisor, value)) return; _supervisor = value; RaisePropertyChanged(nameof(Supervisor)); } }

		WpStockCountEvent _stockCountEvent;
		public WpStockCountEvent StockCountEvent { get => _stockCountEvent; set { if (Equals(_stockCountEvent, value)) return; _stockCountEvent = value; RaisePropertyChanged(nameof(Title)); RaisePropertyChanged(nameof(StockCountEvent)); } }

		bool _hasStockCountEvent;
		public bool HasStockCountEvent { get => _hasStockCountEvent; set { if (_hasStockCountEvent == value) return; _hasStockCountEvent = value; RaisePropertyChanged(nameof(HasStockCountEvent)); } }

		public IList<WpStockCountEventItem> StockCountEventItems { get => _stockCountEventItems; set { if (Equals(StockCountEventItems, value)) return; _stockCountEventItems = value; RaisePropertyChanged(nameof(StockCountEventItems)); } }
		public IList<WpProduct> Products { get => _products; set { if (Equals(Products, value)) return; _products = value; RaisePropertyChanged(nameof(Products)); } }

		string _stockCountEventStatus;
		public string StockCountEventStatus { get => _stockCountEventStatus; set { if (string.Equals(_stockCountEventStatus, value, StringComparison.Ordinal)) return; _stockCountEventStatus = value; RaisePropertyChanged(nameof(StockCountEventStatus)); } }

		WpBranch _branch;
		public WpBranch Branch { get => _branch; set { if (Equals(_branch, value)) return; _branch = value; RaisePropertyChanged(nameof(Branch)); } }

		public bool IsStockCountEventStarted => InitialParameter.IsStockCountEventStarted;
		/// <summary>
		/// Null unless the event has started. The start time is converted to local time for
		/// display.
		/// </summary>
		public DateTime? StockCountEventStartDate => IsStockCountEventStarted ? InitialParameter.StockCountEvent.StartedAt.ToLocalTime() : null;

		string _createdByName;
		public string CreatedByName { get => _createdByName; set { if (string.Equals(_createdByName, value, StringComparison.Ordinal)) return; _createdByName = value; RaisePropertyChanged(nameof(CreatedByName)); } }

		string _createdByEmail;
		public string CreatedByEmail { get => _createdByEmail; set { if (string.Equals(_createdByEmail, value, StringComparison.Ordinal)) return; _createdByEmail = value; RaisePropertyChanged(nameof(CreatedByEmail)); } }

		string _createdByText;
		public string CreatedByText { get => _createdByText; set { if (string.Equals(_createdByText, value, StringComparison.Ordinal)) return; _createdByText = value; RaisePropertyChanged(nameof(CreatedByText)); } }

		string _createdAtString;
		public string CreatedAtString { get => _createdAtString; set { if (string.Equals(_createdAtString, value, StringComparison.Ordinal)) return; _createdAtString = value; RaisePropertyChanged(nameof(CreatedAtString)); } }

		string _updatedAtString;
		public string UpdatedAtString { get => _updatedAtString; set { if (string.Equals(_updatedAtString, value, StringComparison.Ordinal)) return; _updatedAtString = value; RaisePropertyChanged(nameof(UpdatedAtString)); } }

		bool _isApproveButtonAvailable;
		public bool IsApproveButtonAvailable { get => _isApproveButtonAvailable; set { if (_isApproveButtonAvailable == value) return; _isApproveButtonAvailable = value; RaisePropertyChanged(nameof(IsApproveButtonAvailable)); } }

		int _itemsWithZeroQuantityCount;
		public int ItemsWithZeroQuantityCount { get => _itemsWithZeroQuantityCount; set { if (_itemsWithZeroQuantityCount == value) return; _itemsWithZeroQuantityCount = value; RaisePropertyChanged(nameof(ItemsWithZeroQuantityCount)); } }

		string _itemsZeroCountMessage;
		public string ItemsZeroCountMessage { get => _itemsZeroCountMessage; set { if (string.Equals(_itemsZeroCountMessage, value, StringComparison.Ordinal)) return; _itemsZeroCountMessage = value; RaisePropertyChanged(nameof(ItemsZeroCountMessage)); } }

		decimal _totalNumberOfItems;
		public decimal TotalNumberOfItems { get => _totalNumberOfItems; set { if (Equals(_totalNumberOfItems, value)) return; _totalNumberOfItems = value; RaisePropertyChanged(nameof(TotalNumberOfItems)); } }

		decimal _totalNumberOfDamagedItems;
		public decimal TotalNumberOfDamagedItems { get => _totalNumberOfDamagedItems; set { if (Equals(_totalNumberOfDamagedItems, value)) return; _totalNumberOfDamagedItems = value; RaisePropertyChanged(nameof(TotalNumberOfDamagedItems)); } }

		decimal _totalPriceVariance;
		public decimal TotalPriceVariance { get => _totalPriceVariance; set { if (Equals(_totalPriceVariance, value)) return; _totalPriceVariance = value; RaisePropertyChanged(nameof(TotalPriceVariance)); } }

		bool _isItemsZeroCountMessageVisible;
		public bool IsItemsZeroCountMessageVisible { get => _isItemsZeroCountMessageVisible; set { if (_isItemsZeroCountMessageVisible == value) return; _isItemsZeroCountMessageVisible = value; RaisePropertyChanged(nameof(IsItemsZeroCountMessageVisible)); } }

		public ICommand CloseErrorMessageCommand => new Command(CloseErrorMessage);


		/// <summary>
		/// canExecute blocks approval while a submission runs or when there are no rows. IsBusy and
		/// the Items setter both re-raise this command so the button state follows them.
		/// </summary>
		public ICommand ApproveCommand =>
			new Command
			(
				execute: async () => await ApproveAsync(),
				canExecute: () => !IsBusy && HasItems
			);

		#region Filter

		public ObservableCollection<StockCountDetailsItemViewModel> FilteredItems
		{
			get => _filteredItems;
			set
			{
				if (Equals(FilteredItems, value))
					return;

				_filteredItems = value;
				RaisePropertyChanged(nameof(HasFilteredItems));
				RaisePropertyChanged(nameof(ApplyFiltersCommand));
				RaisePropertyChanged(nameof(SaveCartItemCommand));

				RaisePropertyChanged(nameof(FilteredItems));
			}
		}

		public ObservableCollection<StockCountDetailsItemViewModel> FilteredCountItems
		{
			get => _filteredCountItems;
			set
			{
				if (Equals(FilteredCountItems, value))
					return;

				_filteredCountItems = value;
				RaisePropertyChanged(nameof(HasFilteredCountItems));
				RaisePropertyChanged(nameof(SaveCartItemCommand));

				RaisePropertyChanged(nameof(FilteredCountItems));
			}
		}

		/// <summary>
		/// Null-tolerant checks, so an unset filtered list reads as having no items.
		/// </summary>
		public bool HasFilteredItems => !FilteredItems.IsNullOrEmpty();
		public bool HasFilteredCountItems => !FilteredCountItems.IsNullOrEmpty();

		public ObservableCollection<BaseFilter> Filters
		{
			get => _filters;
			set
			{
				if (Equals(Filters, value))
					return;

				_filters = value;
				RaisePropertyChanged(nameof(ApplyFiltersCommand));
				RaisePropertyChanged(nameof(Filters));
			}
		}

		PopupType _currentBottomPopup;
		public PopupType CurrentBottomPopup
		{
			get => _currentBottomPopup;
			set
			{
				if (_currentBottomPopup == value)
					return;

				_currentBottomPopup = value;
				RaisePropertyChanged(nameof(CurrentBottomPopup));
			}
		}

		public ICommand ShowFiltersPopupCommand => new Command(ShowFiltersPopup);
		public ICommand ApplyFiltersCommand => new Command(ApplyFilters);
		public ICommand DismissPopupCommand => new Command(DismissPopup);

		#endregion

		int _popupSelectedTabIndex;
		public int PopupSelectedTabIndex
		{
			get => _popupSelectedTabIndex;
			set
			{
				if (_popupSelectedTabIndex == value)
					return;

				_popupSelectedTabIndex = value;
				RaisePropertyChanged(nameof(PopupSelectedTabIndex));
			}
		}

		StockCountDetailsItemViewModel _selectedItem;
		public StockCountDetailsItemViewModel SelectedItem
		{
			get => _selectedItem;
			set
			{
				if (Equals(_selectedItem, value))
					return;

				_selectedItem = value;
				RaisePropertyChanged(nameof(SaveCartItemCommand));

				RaisePropertyChanged(nameof(SelectedItem));
			}
		}

		/// <summary>
		/// Read from cloud settings on every get, so the price field follows the current settings
		/// each time the binding asks.
		/// </summary>
		public bool IsPriceInputVisible => Settings.CloudSettings.SettingsStock.EnableStockCountPriceInput;

		/// <summary>
		/// This value is copied into each cart row view model when the row is built. Rows that
		/// already exist keep the value they got then.
		/// </summary>
		public bool CanSelectBatches => Session.CurrentUser.Can("select_batches") && !IsFromHistory;

		#region Localized Strings

		public string CurrentPriceHint => AppResource.CurrentPrice + " (" + CurrencySymbol + ")";

		#endregion

		/// <summary>
		/// The Cancel and SaveCartItem commands ignore their parameter and act on SelectedItem, the
		/// clone opened by ShowItemDetails.
		/// </summary>
		public ICommand ShowItemDetailsCommand => new Command<StockCountDetailsItemViewModel>((item)=>ShowItemDetails(item));
		public ICommand CancelCommand => new Command<StockCountDetailsItemViewModel>((item) => Cancel());
		public ICommand SaveCartItemCommand => new Command<StockCountDetailsItemViewModel>((item) => SaveCartItem());
		public ICommand DeleteItemCommand => new Command<StockCountDetailsItemViewModel>(async (item) => await DeleteItemAsync(item));

		#region Attachment

		bool _isAttachmentPanelVisible;
		public bool IsAttachmentPanelVisible
		{
			get => _isAttachmentPanelVisible;
			set
			{
				if (_isAttachmentPanelVisible == value)
					return;

				_isAttachmentPanelVisible = value;
				RaisePropertyChanged(nameof(IsAttachmentPanelVisible));
			}
		}

		public ICommand ShowAttachmentsPanelCommand => new Command(() => ShowAttachmentsPanel());
		public ICommand SelectPhotoCommand => new Command(async () => await SelectPhotoAsync());
		public ICommand TakePhotoCommand => new Command(async () => await TakePhotoAsync());
		public ICommand NavigateToImageViewCommand => new Command<MediaAttachmentItemViewModel>(async (attachment) => await NavigateToImageViewAsync(attachment));
		#endregion

		#endregion

		#region Batch

		public ICommand GoToBatchScannerPageCommand => new Command(async () => await GoToBatchScannerPageAsync());

		#endregion

		#region Goods & Count

		bool _isSearchingAtGoodsTab;
		public bool IsSearchingAtGoodsTab { get => _isSearchingAtGoodsTab; set { if (_isSearchingAtGoodsTab == value) return; _isSearchingAtGoodsTab = value; RaisePropertyChanged(nameof(SearchAtGoodsTabCommand)); RaisePropertyChanged(nameof(IsSearchingAtGoodsTab)); } }

		bool _isSearchingAtCountTab;
		public bool IsSearchingAtCountTab { get => _isSearchingAtCountTab; set { if (_isSearchingAtCountTab == value) return; _isSearchingAtCountTab = value; RaisePropertyChanged(nameof(SearchAtCountTabCommand)); RaisePropertyChanged(nameof(IsSearchingAtCountTab)); } }

		string _goodsSearchText;
		public string GoodsSearchText { get => _goodsSearchText; set { if (string.Equals(_goodsSearchText, value, StringComparison.Ordinal)) return; _goodsSearchText = value; RaisePropertyChanged(nameof(SearchAtGoodsTabCommand)); RaisePropertyChanged(nameof(GoodsSearchText)); } }

		string _countSearchText;
		public string CountSearchText { get => _countSearchText; set { if (string.Equals(_countSearchText, value, StringComparison.Ordinal)) return; _countSearchText = value; RaisePropertyChanged(nameof(SearchAtCountTabCommand)); RaisePropertyChanged(nameof(CountSearchText)); } }

		public ICommand OpenCatalogCommand => new Command(() => OpenCatalog(false));
		public ICommand OpenCatalogAndSearchCommand => new Command(() => OpenCatalog(true));
		public ICommand ScanBarcodeAtCountTabCommand => new Command(async () => await ScanBarcodeAtCountTabAsync());
		public ICommand ScanBarcodeAtGoodsTabCommand => new Command(async () => await ScanBarcodeAtGoodsTabAsync());
		public ICommand SearchAtGoodsTabCommand =>
			new Command
			(
				execute: () => SearchAtGoodsTab(),
				canExecute: () => !IsSearchingAtGoodsTab
			);

		public ICommand SearchAtCountTabCommand =>
			new Command
			(
				execute: () => SearchAtCountTab(),
				canExecute: () => !IsSearchingAtCountTab
			);
		#endregion

		/// <summary>
		/// Subscribes to events and may open the catalog before InitialParameter is checked for
		/// null. The background cart load dereferences InitialParameter.Branch, so a null Branch
		/// on the ongoing path fails there.
		/// </summary>
		public override Task Initialize()
		{
			SubscribeToEvents();

			if (Settings.CloudSettings.SettingsStock.EnableGuidedMode)
				OpenCatalogCommand.Execute(this);

			if (InitialParameter is null)
				return Task.CompletedTask;

			// These assignments feed Title, ShouldShowCustomerName and the command states through
			// their setters' change notifications.
			StockCountEvent = InitialParameter.StockCountEvent;
			HasStockCountEvent = StockCountEvent is not null;
			Branch = InitialParameter.Branch;
			IsFromHistory = InitialParameter.IsFromHistory;

			// The background load reads IsFromHistory, so it starts only after that is set from
			// InitialParameter.
			RunInBackground(() =>
			{
				if (!IsFromHistory)
				{
					UpdateCartFromBranchId();
					UpdateItemsFromCart();
				}
			});
			// The "/" in a custom .NET format is the culture's date separator, so a culture that
			// uses dots prints dots here. UpdatedAtString is always today's date.
			UpdatedAtString = DateTime.Today.ToString("dd/MM/yyyy");
			if (HasStockCountEvent)
				CreatedAtString = StockCountEvent.StartedAt.ToString("dd/MM/yyyy");

			// History shows the stored event status and hides approval. An ongoing count shows the
			// in-process text, and its supervisor falls back to the logged-in user.
			if (IsFromHistory)
			{
				IsApproveButtonAvailable = false;
				StockCountEventStatus = StockCountEvent.GetStatusString();
			}
			else
			{
				IsApproveButtonAvailable = true;
				StockCountEventStatus = AppResource.InProcess;
				Supervisor = InitialParameter.Supervisor ?? Session.CurrentUser;

			}
			// Filters are rebuilt on each Initialize, so earlier filter choices do not carry over.
			Filters = PopulateFilters();
			return Task.CompletedTask;
		}

		void UpdateCartFromBranchId()
		{
			// Requires InitialParameter.Branch to be non-null. CartName ties the loaded cart to
			// the same name used everywhere else in this class.
			_cart.UpdateCartFromBranchId(InitialParameter.Branch.Id, CartName);
		}

		/// <summary>
		/// Does nothing in history mode. Otherwise it opens the catalog on the same CartName, so
		/// products picked there land in this screen's cart and are picked up by the reload in
		/// ViewAppearing.
		/// </summary>
		void OpenCatalog(bool shouldStartSearchingImmediately)
		{
			if (IsFromHistory)
				return;

			RunInBackground(async () =>
			{
				var param = new CatalogParameter
				{
					CartName = CartName,
					ShouldStartSearchingImmediately = shouldStartSearchingImmediately
				};

				await Navigation.Navigate<ProductStockCountCatalogViewModel, CatalogParameter>(param);
			});
		}

		/// <summary>
		/// Same as OpenCatalog, but the catalog starts with its scanner open instead of the search
		/// box.
		/// </summary>
		void OpenCatalogAndScan()
		{
			if (IsFromHistory)
				return;

			RunInBackground(async () => await Navigation.Navigate<ProductStockCountCatalogViewModel, CatalogParameter>(new CatalogParameter { CartName = CartName, ShouldStartScanningImmediately = true }));
		}

		/// <summary>
		/// The trimmed text is written back to the bound field. While the search runs, the flag
		/// makes the command's canExecute false, so repeated taps are refused.
		/// </summary>
		void SearchAtGoodsTab()
		{
			RunInBackground(() =>
			{
				GoodsSearchText = GoodsSearchText?.Trim();
				IsSearchingAtGoodsTab = true;
				var text = GoodsSearchText;
				SearchByText(text, false);
				IsSearchingAtGoodsTab = false;
			});
		}

		void SearchAtCountTab()
		{
			RunInBackground(() =>
			{
				CountSearchText = CountSearchText?.Trim();
				IsSearchingAtCountTab = true;
				var text = CountSearchText;
				SearchByText(text, true);
				IsSearchingAtCountTab = false;
			});
		}

		/// <summary>
		/// In history mode the camera scan only filters existing rows. In ongoing mode scanning
		/// happens in the catalog, which adds to the cart.
		/// </summary>
		async Task ScanBarcodeAtCountTabAsync()
		{
			if (IsFromHistory)
				await SearchItemsByBarcodeAsync(true);
			else
				OpenCatalogAndScan();
		}

		async Task ScanBarcodeAtGoodsTabAsync()
		{
			await SearchItemsByBarcodeAsync(false);
		}

		/// <summary>
		/// A scan that yields a null or empty barcode string falls through SearchByText's empty
		/// branch and shows every row.
		/// </summary>
		async Task SearchItemsByBarcodeAsync(bool isAtCountTab)
		{
			var result = await _barcode.ScanOnceAsync();
			SearchByText(result.ScannedBarcodeString, isAtCountTab);
		}

		/// <summary>
		/// Always filters from Items, so any goods-tab result from ApplyFilters is discarded. Empty
		/// text makes the filtered list the Items instance itself. Name and SKU are lowercased
		/// before matching, while the barcode is matched as stored against the lowercased text. For
		/// example, "ab" matches the SKU "AB-1".
		/// </summary>
		void SearchByText(string searchText, bool isAtCountTab)
		{
			if (string.IsNullOrEmpty(searchText))
			{
				if (isAtCountTab)
					FilteredCountItems = Items; // show all
				else
					FilteredItems = Items; // show all
				return;
			}
			searchText = searchText.ToLower();
			var filteredItems =
				Items
					.Where(i =>
						i.ProductDisplayName.ToLower().Contains(searchText)
						|| i.ProductSku.ToLower().Contains(searchText)
						|| (i.HasBarcode && i.Barcode.Contains(searchText))
					)
					.ToObservableCollection();

			if (isAtCountTab)
				FilteredCountItems = filteredItems;
			else
				FilteredItems = filteredItems;
		}

		protected override void SubscribeToEvents()
		{
			base.SubscribeToEvents();

			// External scanner results also arrive through this message. The
			// IsExternalBarcodeScanning gate drops results that come in while one is being
			// handled, and the finally block reopens the gate even if handling throws.
			MessagingCenter.Subscribe<object, ExternalBarcodeScannerResult>(this, "ItemIsScannedWithExternalBarcodeScanner", (sender, result) =>
			  {
				  RunInBackground(() =>
				  {
					  if (!IsExternalBarcodeScanning)
					  {
						  IsExternalBarcodeScanning = true;
						  try
						  {
							  HandleExternalBarcodeScanningResult(result);
						  }
						  finally
						  {
							  IsExternalBarcodeScanning = false;
						  }
					  }
				  });
			  });
		}

		/// <summary>
		/// The message name and type arguments must match those in SubscribeToEvents, or the
		/// handler stays registered.
		/// </summary>
		protected override void UnsubscribeFromEvents()
		{
			base.UnsubscribeFromEvents();
			MessagingCenter.Unsubscribe<object, ExternalBarcodeScannerResult>(this, "ItemIsScannedWithExternalBarcodeScanner");
		}

		/// <summary>
		/// Only ongoing mode subscribed to the external scanner in ViewAppearing, so only that mode
		/// unsubscribes here.
		/// </summary>
		public override void ViewDisappearing()
		{
			_lastCartItemLineCount = Items.Count;
			_isPageFirstLoad = false;
			if (!IsFromHistory)
				_externalBarcodeScanner.Unsubscribe();
		}

		/// <summary>
		/// History mode chains three steps: event items, then products by parent id, then rows.
		/// Ongoing mode reloads from the cart only when the line count changed since the view last
		/// disappeared. Both modes then keep supervisor details and totals in sync.
		/// </summary>
		public override void ViewAppearing()
		{
			base.ViewAppeared();

			// First paint
			if (IsFromHistory)
			{
				#region History
				// First paint
				UpdateItemsFromHistory();

				// Dynamic paint
				(this).WhenAnyValue(x => x.StockCountEventItems)
					.Where(x => {
						return x is not null && x.Any();
					    })
					.Subscribe((stockCountEventItems) => {
						// Two loads race: a server fetch that also caches, and a local database
						// read. Whichever finishes last sets Products, and each non-empty
						// assignment rebuilds the rows.
						var productIds = stockCountEventItems.Select(x => x.ParentProductId).ToList();
						RunInBackground(async () => {
							var result = await _productRepository.FetchAndCacheProductsAsync(CurrentSupplier, productIds);
							Products = result;
						    });
						RunInBackground(() => {
							Products = _productRepository.GetProducts(CurrentSupplier, productIds);
						    });
					    });

				(this).WhenAnyValue(x => x.Products)
					.Where(x => {
						return x is not null && x.Any();
					    })
					.Subscribe((products) => {
						var items = new ObservableCollection<StockCountDetailsItemViewModel>();
						foreach (var item in StockCountEventItems)
						{
							// Event items whose parent product has not loaded are skipped, so
							// Items can hold fewer rows than there are event items.
							var matchingProduct = products.FirstOrDefault(x => x.Id == item.ParentProductId);
							if (matchingProduct is null)
								continue;

							var stockCountDetailsItemViewModel = ToItemViewModel(item, matchingProduct);
							items.Add(stockCountDetailsItemViewModel);
						}

						Items = items;
						FilteredCountItems = items; // for filtering
						FilteredItems = items; // for filtering
					});
				#endregion
			}
			else
			{
				#region OnGoing (Editable)
				// First paint
				RunInBackground(() =>
				    {
					var cartItems = _cart.GetCartItems(CartName);
					// Only the line count is compared. For example, leaving with 5 lines and
					// returning with 5 does not reload, even if a quantity changed in between.
					var hasNoNewItem = _lastCartItemLineCount == cartItems.Count();
					if (!_isPageFirstLoad && !hasNoNewItem)
					    {
						UpdateItemsFromCart();
					    }
				    });
				_externalBarcodeScanner.Subscribe(barcodeText =>
					{
						if (!IsExternalBarcodeScanning)
						{
							RunInBackground(async () =>
							    {
								    IsExternalBarcodeScanning = true;
								    try
								    {
									    // A null Branch sends branch id 0 to the lookup.
									    var result = await _externalBarcodeScannerService.GetProductScannedAsync(CurrentSupplier, barcodeText, Branch?.Id ?? 0, CartName);
									    HandleExternalBarcodeScanningResult(result);
								    }
								    finally
								    {
									    IsExternalBarcodeScanning = false;
								    }
							    });
						}
					});
				#endregion
			}

			// Dynamic paint
			(this).WhenAnyValue(x => x.Supervisor)
				.WhereNotNull()
				.Subscribe((supervisor) => {
					// Runs on each non-null Supervisor, so in history mode it may fire twice, once
					// from the local read and once from the server fetch.
					CreatedByName = Supervisor.GetFullName();
					CreatedByEmail = Supervisor.Email;
				    });

			// Recomputes the summary on each Items change and once immediately. For example,
			// quantities 0, 2 and 3 give one zero-count row (message shown) and a total of 5.
			OnChanged(this, () => Items, () => {
				ItemsWithZeroQuantityCount = Items.Count(item => item.StockCountQuantity == 0);
				IsItemsZeroCountMessageVisible = ItemsWithZeroQuantityCount > 0;
				ItemsZeroCountMessage = string.Format(AppResource.ItemsZeroCountMessage, ItemsWithZeroQuantityCount);
				TotalNumberOfItems = Items.Sum(item => item.StockCountQuantity);
				TotalNumberOfDamagedItems = Items.Sum(item => item.StockCountDamagedQuantity);
				TotalPriceVariance = Items.Sum(item => item.AbsolutePriceVariance);
			    },
				toRunImmediately: true);
		}

		void UpdateItemsFromHistory()
		{
			// The ids are captured before the background work starts. Each of the three loads
			// writes Supervisor or StockCountEventItems, and every non-null write drives the
			// subscriptions set up in ViewAppearing.
			var supervisorId = StockCountEvent.SupervisorId;
			var stockCountEventId = StockCountEvent.Id;

			// Fetch
			RunInBackground(async () =>
			{
				var result = await _userRepository.FetchAndCacheUserAsync(CurrentSupplier, supervisorId);
				Supervisor = result;
			});
			RunInBackground(async () =>
			{
				var result = await _stockCount.FetchAndCacheStockCountEventItemsAsync(CurrentSupplier, stockCountEventId);
				StockCountEventItems = result;
			});

			// Local db
			RunInBackground(() =>
			{
				Supervisor = _userRepository.GetUser(CurrentSupplier, supervisorId);
				StockCountEventItems = _stockCount.GetStockCountEventItems(CurrentSupplier, stockCountEventId);
			});
		}

		void UpdateItemsFromCart()
		{
			var cartItems = _cart
				.GetCartItems(CartName);

			// Ongoing rows are the cart lines reversed, so the last cart line comes first; the
			// external scan handler compares new scans against Items.First(). Otherwise lines are
			// ordered by LineItemId.
			var items =
				(!IsFromHistory ? cartItems.Cast<StockCountCartItem>().Reverse() :
				cartItems.Cast<StockCountCartItem>().OrderBy(i => i.LineItemId))
					.Select(c => ToItemViewModel(c))
					.ToObservableCollection();

			// Pointing all three lists at the new instance also clears any active search or filter
			// result.
			Items = items;
			FilteredCountItems = items; // for filtering
			FilteredItems = items; // for filtering
		}

		/// <summary>
		/// Picks the variation by the event item's ProductId inside its parent product and reads
		/// on-hand stock for Branch, which must be non-null. The attribute option shown is the
		/// variation's first attribute, or null if it has none.
		/// </summary>
		StockCountDetailsItemViewModel ToItemViewModel(WpStockCountEventItem stockCountEventItem, WpProduct matchingProduct)
		{
			var productId = stockCountEventItem.ProductId;
			var variation = _productIntegrity.GetSelectedVariation(matchingProduct, productId);
			var variationStockQuantity = _productIntegrity.GetStockQuantityBasedOnBranchId(variation, Branch.Id);
			var productSelectedAttributeOption = variation.Attributes.FirstOrDefault()?.Option;

			var item = new StockCountDetailsItemViewModel(_productIntegrity, _settingsService)
			{
				IsEditMode = !IsFromHistory,
				ImageUrl = matchingProduct.GetSmallThumbnailImageUrl(),
				ProductDisplayName = matchingProduct.ProductDisplayName,
				ProductSku = variation.Sku,
				Barcode = variation.Barcode,
				CurrencySymbol = CurrencySymbol,
				BatchNumber = stockCountEventItem.Batch,
				BatchesBadgeText = stockCountEventItem.Batch,
				VariationShelf = stockCountEventItem.Shelf,
				StockCountQuantity = stockCountEventItem.Quantity,
				StockCountDamagedQuantity = stockCountEventItem.DamagedQuantity,
				StockCountSelectedAttributeOption = productSelectedAttributeOption,
				OnHandQuantity = variationStockQuantity,
				ProductBasePrice = stockCountEventItem.SystemPrice,
				ProductCurrentPrice = stockCountEventItem.SellingPrice,
				DamagedItemPhotos = stockCountEventItem.DamagedItemImages?
					.Select(i => MediaAttachmentItemViewModel.ToMediaAttachmentItemViewModel(i))
					.ToObservableCollection(),
				LineItemRemark = stockCountEventItem.Remark
			};

			return item;
		}

		/// <summary>
		/// The current price falls back to the variation's base price unless the cart line has an
		/// edited, non-zero price. For example, with base 10, an edited price of 12 gives 12, an
		/// unedited 12 gives 10, and an edited 0 gives 10.
		/// </summary>
		StockCountDetailsItemViewModel ToItemViewModel(StockCountCartItem cartItem)
		{
			var basePrice = _productIntegrity.GetBasePrice(cartItem.Product, cartItem.StockCountProductId);
			var selectedVariation = _productIntegrity.GetSelectedVariation(cartItem.Product, cartItem.ProductAttributeOptionName, cartItem.ProductSelectedAttributeOption);
			var variationBasePrice = _productIntegrity.GetBasePrice(cartItem.Product, selectedVariation.Id);

			var damagedItemPhotos = cartItem.DamagedItemPhotos?.Select(i => MediaAttachmentItemViewModel.ToMediaAttachmentItemViewModel(i))
				.ToObservableCollection();

			var item = new StockCountDetailsItemViewModel(_productIntegrity, _settingsService)
			{
				IsEditMode = !IsFromHistory,
				CartItemId = cartItem.Id,
				CurrencySymbol = Settings.CurrencySymbol,
				LineItemRemark = cartItem.Remark,
				Product = cartItem.Product,
				ProductId = cartItem.ProductId,
				ProductDisplayName = cartItem.ProductDisplayName,
				ProductSku = cartItem.ProductSku,
				ProductCurrentPrice = cartItem.StockCountItemCurrentPrice == 0 || !cartItem.IsPriceEdited
						? variationBasePrice
						: cartItem.StockCountItemCurrentPrice,
				ProductBasePrice = variationBasePrice,
				StockCountQuantity = cartItem.StockCountQuantity,
				StockCountDamagedQuantity = cartItem.StockCountDamagedQuantity,
				ProductAttributeOptionName = cartItem.ProductAttributeOptionName,
				ProductAttributeOptions = cartItem.ProductAttributeOptions,
				StockCountSelectedAttributeOption = cartItem.StockCountSelectedAttributeOption,
				OnHandQuantity = GetProductOnHandQuantity(cartItem),
				ImageUrl = cartItem.ImageUrl,
				DamagedItemPhotos = damagedItemPhotos,
				BatchNumber = cartItem.BatchNumber,
				Barcode = cartItem.Barcode,
				VariationShelf = cartItem.VariationShelf,
				BatchesBadgeText = cartItem.BatchNumber,
				CanSelectBatches = CanSelectBatches
			};

			return item;
		}

		/// <summary>
		/// Builds one merged row for a group: both quantities are summed and everything else comes
		/// from the first member. For example, three batch lines with quantities 2, 3 and 5 give a
		/// quantity of 10 and the badge "Multiple +3". It carries the first line's CartItemId, so
		/// edits saved from a merged row are matched to that line.
		/// </summary>
		StockCountDetailsItemViewModel ToFilteredItemViewModel(IGrouping<string, StockCountDetailsItemViewModel> group)
		{
			return
				new StockCountDetailsItemViewModel(_productIntegrity, _settingsService)
				{
					IsEditMode = !IsFromHistory,
					ProductDisplayName = group.First().ProductDisplayName,
					Product = group.First().Product,
					BatchNumber = group.First().BatchNumber,
					Barcode = group.First().Barcode,
					VariationShelf = group.First().VariationShelf,
					BatchesBadgeText = $"{AppResource.Multiple} +{group.Count()}",
					CartItemId = group.First().CartItemId,
					CurrencySymbol = group.First().CurrencySymbol,
					DamagedItemPhotos = group.First().DamagedItemPhotos,
					ImageUrl = group.First().ImageUrl,
					OnHandQuantity = group.First().OnHandQuantity,
					ProductCurrentPrice = group.First().ProductCurrentPrice,
					ProductBasePrice = group.First().ProductBasePrice,
					ProductSku = group.First().ProductSku,
					StockCountDamagedQuantity = group.Sum(x => x.StockCountDamagedQuantity),
					StockCountQuantity = group.Sum(x => x.StockCountQuantity),
					StockCountSelectedAttributeOption = group.First().StockCountSelectedAttributeOption,
				};
		}


		#region Submission
		async Task ApproveAsync()
		{
			// prevent multiple alerts stacking due to consecutive clicks which doesn't trigger execute until alert is closed
			if (IsBusy || !HasItems)
				return;

			if (!await Dialog.ConfirmAsync(AppResource.ConfirmApproveStockCountMessage))
				return;

			// A second tap can pass the earlier check while the confirm dialog is awaited, so the
			// flag is checked again before approval claims it.
			if (IsBusy)
				return;
			// IsBusy stays true for the whole background submission and is cleared in finally,
			// even when submission throws.
			IsBusy = true;
			RunInBackground(async () =>
			{
				try
				{
					await ApproveInBackGroundAsync();
				}
				finally
				{
					IsBusy = false;
				}
			});
		}

		/// <summary>
		/// Only web exceptions switch to the offline path. Any other exception leaves the
		/// background task without saving a pending count.
		/// </summary>
		async Task ApproveInBackGroundAsync()
		{
			try
			{
				await SubmitStockCountOnlineAsync();
			}
			catch (Exception exception) when (exception.IsWebException())
			{
				await SubmitStockCountOfflineAsync();
			}
		}

		#region Submission Alternatives

		/// <summary>
		/// The alert is queued on the UI thread without waiting for it. The existing event is
		/// reused, or a new one is created for the current user and branch. It is marked pending,
		/// filled from the cart and stored locally, and the stored copy supplies OfflineableId for
		/// the result passed back to the caller.
		/// </summary>
		async Task SubmitStockCountOfflineAsync()
		{
			RunInForeground(() =>
			{
				Dialog.Alert(AppResource.StockCountEventFailedDueToNoInternet, AppResource.NoInternetConnection);
			});

			var stockCountEvent = StockCountEvent ?? new WpStockCountEvent { SupervisorId = Session.CurrentUser.Id, BranchId = Branch.Id, Branch = Branch };
			stockCountEvent.Status = "pending";
			stockCountEvent.ItemList = _cart.GetCartItemsAsStockCountEventItems(CartName);
			stockCountEvent.CustomerUserId = Session.SelectedCustomer?.Id;
			stockCountEvent = _stockCount.InsertPendingStockCount(stockCountEvent, CurrentSupplier);

			// Other stock count screens are told to close with a null event id, since no server id
			// exists yet. The delay gives that message time to be handled before this view closes.
			_cart.ResetCart(CartName);
			MessagingCenter.Send<object, int?>(this, "ShouldCloseStockCountViews", null);

			await Task.Delay(500); // Wait for message to come through
			await Navigation.Close(this, new StockCountTaskParameter()
			{
				OfflineStockCountEventId = stockCountEvent.OfflineableId,
				ShouldCreateOfflineTask = true
			});
		}

		/// <summary>
		/// The cart lines are read before any server call. The cart is reset only after submitting
		/// and ending succeed, so a web failure part-way leaves the cart intact for the offline
		/// path. With no event yet, one is started on the server after any ongoing one for the
		/// branch is cancelled.
		/// </summary>
		async Task SubmitStockCountOnlineAsync()
		{

			var stockCountEvent = StockCountEvent;
			var cartName = CartName;
			var currentSupplier = CurrentSupplier;
			var stockCountEventItems = _cart.GetCartItemsAsStockCountEventItems(cartName);
			if (stockCountEvent is null)
			{
				var userId = Session.CurrentUser.Id;
				int branchId = Branch.Id;
				stockCountEvent = await _stockCount
					.CancelAnyOngoingStockCountEventAndStartNewEventAsync(currentSupplier, branchId, userId);
			}

			AnalyticsServiceUtil.TrackOnlineStockCountEvent(Analytics, stockCountEvent);

			stockCountEvent.CustomerUserId = Session.SelectedCustomer?.Id;
			await _stockCount.SubmitStockCountEventItemsAsync(currentSupplier, stockCountEventItems, stockCountEvent);
			await _stockCount.EndStockCountEventAsync(currentSupplier, stockCountEvent);
			// Local inventory for the branch is updated from the submitted lines, so on-hand
			// quantities reflect the count without a refetch.
			_productRepository.UpdateProductInventoryInLocalDatabase(currentSupplier, Branch.Id, stockCountEventItems);
			_cart.ResetCart(cartName);
			ShowToast(AppResource.StockCountApproved);
			MessagingCenter.Send<object, int?>(this, "ShouldCloseStockCountViews", stockCountEvent.Id);

			await Navigation.Close(this, new StockCountTaskParameter() { StockCountEventId = stockCountEvent.Id });
		}

		#endregion
		#endregion
		#region Attachment

		void ShowAttachmentsPanel()
		{
			IsAttachmentPanelVisible = true;
		}

		/// <summary>
		/// Requires an open item popup, because the path goes to SelectedItem. Raising SelectedItem
		/// refreshes the popup's photo list.
		/// </summary>
		void AddNewImageFile(string filePath)
		{
			var item = new MediaAttachmentItemViewModel(
				
				filePath);
			SelectedItem.AddNewImageFileCommand.Execute(filePath);
			RaisePropertyChanged(() => SelectedItem);
		}

		/// <summary>
		/// A cancelled capture (null result) or an empty path adds nothing.
		/// </summary>
		async Task TakePhotoAsync()
		{
			await EnsureSingleNavigationAsync(async () =>
			{
				var result = await _camera.TakePhotoAsync();
				if (result is not null && !string.IsNullOrEmpty(result.Path))
				{
					AddNewImageFile(result.Path);
				}
			});
		}

		/// <summary>
		/// The media plugin is initialized before its capability flag is read. The picked file is
		/// compressed at its own path and then attached by that same path.
		/// </summary>
		async Task SelectPhotoAsync()
		{
			await _media.Initialize();

			if (!_media.IsPickPhotoSupported)
			{
				ShowToast(AppResource.PickPhotoIsNotSupportedOnThisDevice);
				return;
			}

			var file = await _media.PickPhotoAsync();
			if (file is null)
				return;
			var filePath = file.Path;

			_photo.CompressImageInStorage(file.Path);
			AddNewImageFile(filePath);
		}

		/// <summary>
		/// Each image Url must hold a local file path on entry. Each upload is awaited
		/// synchronously through Result, one after another, and the server's id and source URL then
		/// replace the local values.
		/// </summary>
		void UploadImagesToCloudAsync(IList<WpStockCountEventItem> stockCountEventItems)
		{
			foreach (var stockCountEventItem in stockCountEventItems)
			{
				foreach(var image in stockCountEventItem.DamagedItemImages)
				{
					var file = new MemoryStream(File.ReadAllBytes(image.Url));
					var media = _fetch.UploadMedia(CurrentSupplier, "ProofOfDamage", file).Result;
					image.Id = media.Id;
					image.Url = media.SourceUrl;
				}
			}
		}

		/// <summary>
		/// The viewer returns true when the user deletes the photo. The attachment is then removed
		/// from SelectedItem's photos, and the collection is reassigned so the item view model sees
		/// a set.
		/// </summary>
		public async Task NavigateToImageViewAsync(MediaAttachmentItemViewModel attachment)
		{
			await EnsureSingleNavigationAsync(async () =>
			{
				var filePath = attachment.ImageToUploadPath;
				var result = await Navigation.Navigate<ViewImageAttachmentViewModel, ViewImageAttachmentParameter, bool>
				(
					new ViewImageAttachmentParameter
					{
						ImageUrlAttachment = filePath,
						ImageTitle = AppResource.Attachment,
						EnableImageSharing = false,
						EnableDeletion = true
					}
				);
				if(result is true)
				{
					var photos = SelectedItem.DamagedItemPhotos;
					photos.Remove(attachment);
					SelectedItem.DamagedItemPhotos = photos;
					RaisePropertyChanged(()=>SelectedItem);
				}
			});
		}
		#endregion

		void ShowItemDetails(StockCountDetailsItemViewModel item)
		{
			// The popup edits a copy, so the list row only changes on Save. As a DeepCloner
			// shallow clone, its reference members such as DamagedItemPhotos still point at the
			// original row's objects.
			var itemClone = item.ShallowClone();
			SelectedItem = itemClone;
			IsPopupVisible = true;
			CurrentBottomPopup = PopupType.StockCountSelectedItemDetails;
		}

		/// <summary>
		/// The cart line is removed first, then the rows are removed on the UI thread. Because the
		/// lists often share one instance, the later Remove calls may find nothing left to remove.
		/// </summary>
		async Task DeleteItemAsync(StockCountDetailsItemViewModel item)
		{
			var cartItemId = item.CartItemId;
			var result = await Dialog.ConfirmAsync(string.Format(AppResource.DeleteItemConfirmationMessage, item.ProductDisplayName), AppResource.DeleteItem);
			if (result)
			{
				_cart.RemoveFromCart(cartItemId, CartName);

				RunInForeground(() =>
				{
					Items.Remove(item);
					FilteredCountItems.Remove(item);
					if (FilteredItems.Any(i => i.CartItemId == item.CartItemId))
						FilteredItems.Remove(item);
					RaisePropertyChanged(() => HasItems);
					RaisePropertyChanged(() => Items);
					RaisePropertyChanged(() => ApproveCommand);
				});
			}
		}

		void SaveCartItem()
		{
			UpdateItem(SelectedItem);
			IsPopupVisible = false;
		}

		/// <summary>
		/// Replaces the row with the same CartItemId in each list by the edited clone; First throws
		/// if no row has that id. The badge is reset to the single batch number, and the cart line
		/// is then updated in place from the clone.
		/// </summary>
		void UpdateItem(StockCountDetailsItemViewModel item)
		{
			item.BatchesBadgeText = item.BatchNumber;
			var currentItem = Items.First(c => c.CartItemId == item.CartItemId);

			Items.Replace(currentItem, item);
			FilteredCountItems.Replace(currentItem, item);
			var matchingItemInFilteredItems = FilteredItems.FirstOrDefault(f => f.CartItemId == item.CartItemId);
			if (matchingItemInFilteredItems is not null)
				FilteredItems.Replace(matchingItemInFilteredItems, item);

			// Update ItemsSource on the cart
			var cartItem = _cart.GetCartItemById(item.CartItemId, CartName);
			var updatedCartItem = GetUpdatedCartItemFromCartItemViewModelData(item, cartItem as StockCountCartItem);
			_cart.UpdateCartItem(updatedCartItem, CartName);

			RaisePropertyChanged(() => Items);
		}

		/// <summary>
		/// The variation is resolved again from the chosen attribute option, so StockCountProductId
		/// follows a changed option. DamagedItemPhotos must be non-null here, because it is
		/// projected with Select.
		/// </summary>
		StockCountCartItem GetUpdatedCartItemFromCartItemViewModelData(StockCountDetailsItemViewModel item, StockCountCartItem cartItem)
		{
			var selectedVariation = _productIntegrity.GetSelectedVariation(cartItem.Product, item.ProductAttributeOptionName, item.StockCountSelectedAttributeOption);
			cartItem.StockCountQuantity = item.StockCountQuantity;
			cartItem.StockCountDamagedQuantity = item.StockCountDamagedQuantity;
			cartItem.StockCountSelectedAttributeOption = item.StockCountSelectedAttributeOption;
			cartItem.StockCountItemCurrentPrice = item.ProductCurrentPrice;
			cartItem.StockCountProductId = selectedVariation.Id;
			cartItem.DamagedItemPhotos = item.DamagedItemPhotos
				.Select(i => MediaAttachmentItemViewModel.ToDamagedStockCountItemPhoto(i)).ToList();
			cartItem.BatchNumber = item.BatchNumber;
			cartItem.Remark = item.LineItemRemark;

			return cartItem;
		}

		/// <summary>
		/// Drops the clone unsaved; the list row was never touched.
		/// </summary>
		void Cancel()
		{
			IsPopupVisible = false;
			SelectedItem = null;
		}

		/// <summary>
		/// On-hand stock is read for the variation id stored on the cart line, at the current
		/// Branch.
		/// </summary>
		decimal GetProductOnHandQuantity(StockCountCartItem stockCountCartItem)
		{
			var variation = _productIntegrity.GetSelectedVariation(stockCountCartItem.Product, stockCountCartItem.StockCountProductId);
			return _productIntegrity.GetStockQuantityBasedOnBranchId(variation, Branch.Id);
		}

		void CloseErrorMessage()
		{
			IsItemsZeroCountMessageVisible = false;
		}

		/// <summary>
		/// A null result is ignored, and an error message is shown as an alert. If the cart gained
		/// lines since the view last disappeared, rows are rebuilt first. A scan matching the first
		/// row's product and variation adds 1 to that row and its cart line. Any other scan adds a
		/// new cart line, so scanning an older product again starts a separate line.
		/// </summary>
		void HandleExternalBarcodeScanningResult(ExternalBarcodeScannerResult result)
		{
			if (result is null)
				return;

			if (!result.ErrorMessage.IsNullOrEmpty())
			{
				Dialog.Alert(result.ErrorMessage, AppResource.InvalidCode, AppResource.Close);
				return;
			}

			var newCartItem = result.CartItem;
			var cartItems = _cart.GetCartItems(CartName);
			var hasNoNewItem = _lastCartItemLineCount == cartItems.Count();
			if (!_isPageFirstLoad && !hasNoNewItem)
			{
				UpdateItemsFromCart();

			}

			if (newCartItem is not null)
			{
				if (HasItems)
				{
					var firstItem = Items.First();
					if (
						 (firstItem.Product.Id == newCartItem.Product.Id)
						 && (firstItem.ProductId == newCartItem.ProductId)
						)
					{
						firstItem.StockCountQuantity += 1;

						// The cart is looked up by the string form of the row's CartItemId.
						var itemFromCart = _cart.GetCartItemById(firstItem.CartItemId.ToString(), CartName);
						(itemFromCart as StockCountCartItem).StockCountQuantity += 1;
						_cart.UpdateCartItem(itemFromCart, CartName);
						firstItem.RaisePropertyChanged(() => firstItem.StockCountQuantity);

						RaisePropertyChanged(() => Items);
						RaisePropertyChanged(() => HasItems);
						RaisePropertyChanged(() => FilteredItems);
						return;
					}
				}

				RunInBackground(() =>
				{
					var itemToAdd = newCartItem as StockCountCartItem;
					_cart.AddToCart(itemToAdd, CartName);
					UpdateItemsFromCart();
					RunInForeground(() =>
					{
						RaisePropertyChanged(() => Items);
						RaisePropertyChanged(() => HasItems);
						RaisePropertyChanged(() => FilteredItems);
					});
				});
			}
		}



		/// <summary>
		/// Scans once and assigns the first batch's number to SelectedItem, so an item popup must
		/// be open. A null result from the scanner page leaves the batch unchanged.
		/// </summary>
		async Task GoToBatchScannerPageAsync()
		{
			await EnsureSingleNavigationAsync(async () =>
			{
				var batchItems = await Navigation.Navigate<NewBatchBarcodeScannerViewModel, NewBarcodeScannerParameter, IList<BatchItem>>(
								new NewBarcodeScannerParameter
								{
									ScanningMode = ScanningMode.ScanOnce,
									IsShowingScannerOverlay = true
								}
							);
				if (batchItems is not null)
				{
					SelectedItem.BatchNumber = batchItems.First().BatchNumber;
				}
			});
		}

		#region Filter

		/// <summary>
		/// Builds the two toggles, the sort list and the two range filters. ApplyFilters tells them
		/// apart only by their localized Name, so these names and the ones compared there must stay
		/// the same.
		/// </summary>
		ObservableCollection<BaseFilter> PopulateFilters()
		{
			var list = new ObservableCollection<BaseFilter>();

			var listSelectionOptions = new List<FilterOptionItemViewModel>()
			{
				new FilterOptionItemViewModel(AppResource.Default, DefaultSortCode, true),
				new FilterOptionItemViewModel(AppResource.DamagedQuantity, DamagedQuantitySortCode),
				new FilterOptionItemViewModel(AppResource.PriceVariance, PriceSortCode),
				new FilterOptionItemViewModel(AppResource.QuantityVariance, QuantityVarianceSortCode)
			};

			list.Add(new ToggleFilter
			{
				Name = AppResource.MergeAllBatches,
				IsAvailable = true,
				SequenceNumber = 1
			});

			list.Add(new ToggleFilter
			{
				Name = AppResource.ShowProductWith0CountQuantity,
				IsAvailable = true,
				SequenceNumber = 2
			});

			list.Add(new ListSelectionFilter
			{
				Name = AppResource.SortBy,
				IsAvailable = true,
				SelectionOptions = listSelectionOptions,
				SequenceNumber = 3
			});

			list.Add(new ValuesRangeFilter
			{
				Name = AppResource.PriceVariance,
				IsAvailable = true,
				SequenceNumber = 4
			});

			list.Add(new ValuesRangeFilter
			{
				Name = AppResource.QuantityVariance,
				IsAvailable = true,
				SequenceNumber = 5
			});

			list.OrderBy(filter => filter.SequenceNumber);

			return new ObservableCollection<BaseFilter>(list);
		}

		/// <summary>
		/// Shows the filter sheet in the shared bottom popup.
		/// </summary>
		void ShowFiltersPopup()
		{
			CurrentBottomPopup = PopupType.Filters;
			IsPopupVisible = true;
		}

		/// <summary>
		/// Starts from Items and applies the filters in collection order, changing only the
		/// goods-tab list. Merging groups rows by display name. The zero toggle keeps only rows
		/// counted as 0. For price range, a null or 0 bound is ignored; for quantity range, only
		/// null is ignored. For example, a quantity minimum of 0 drops every row with negative
		/// variance.
		/// </summary>
		void ApplyFilters()
		{
			var filteredItems = Items;

			Filters.ForEach(filter =>
			{
				if (filter.Name == AppResource.MergeAllBatches)
				{
					var isChecked = ((ToggleFilter)filter).IsChecked;
					filteredItems = isChecked 
						? filteredItems.GroupBy(x => x.ProductDisplayName)
							.Select(group => ToFilteredItemViewModel(group))
							.ToObservableCollection() 
						: filteredItems;
				}
				else if (filter.Name == AppResource.ShowProductWith0CountQuantity)
				{
					var isChecked = ((ToggleFilter)filter).IsChecked;
					filteredItems = isChecked
						? filteredItems.Where(item => item.StockCountQuantity == 0).ToObservableCollection()
						: filteredItems;

				} 
				else if(filter.Name == AppResource.PriceVariance)
				{
					var minPrice = (filter as ValuesRangeFilter).MinValue;
					var maxPrice = (filter as ValuesRangeFilter).MaxValue;
					if (minPrice.HasValue && minPrice != 0)
					{
						filteredItems = filteredItems
							.Where(item => item.PriceVariance >= minPrice)
							.ToObservableCollection();
					}
					if(maxPrice.HasValue && maxPrice != 0)
					{
						filteredItems = filteredItems
							.Where(item => item.PriceVariance <= maxPrice)
							.ToObservableCollection();
					}
				} else if(filter.Name == AppResource.QuantityVariance)
				{
					var minQuantity = (filter as ValuesRangeFilter).MinValue;
					var maxQuantity = (filter as ValuesRangeFilter).MaxValue;
					if (minQuantity.HasValue)
					{
						filteredItems = filteredItems
							.Where(item => item.QuantityVariance >= minQuantity)
							.ToObservableCollection();
					}
					if (maxQuantity.HasValue)
					{
						filteredItems = filteredItems
							.Where(item => item.QuantityVariance <= maxQuantity)
							.ToObservableCollection();
					}
				}
			});

			// FilteredItems is assigned before sorting because SortFilteredItemsBySelectedMethod
			// reads FilteredItems, not the local result.
			FilteredItems = filteredItems;
			FilteredItems = SortFilteredItemsBySelectedMethod().ToObservableCollection(); //NOTE: override
			IsPopupVisible = false;
			RaisePropertyChanged(() => HasFilteredItems);
		}

		/// <summary>
		/// Each sort is ascending, and price sorts by the absolute variance. For example, -5 ranks
		/// after 3. With no sort filter or the default code, the current order is kept.
		/// </summary>
		IEnumerable<StockCountDetailsItemViewModel> SortFilteredItemsBySelectedMethod()
		{
			var sortFilter = Filters.FirstOrDefault(filter => filter.Name == AppResource.SortBy) as ListSelectionFilter;
			switch (sortFilter?.SelectedItem.Code)
			{
				case DamagedQuantitySortCode:
					return FilteredItems.OrderBy(item => item.StockCountDamagedQuantity);
				case PriceSortCode:
					return FilteredItems.OrderBy(item => Math.Abs(item.PriceVariance));
				case QuantityVarianceSortCode:
					return FilteredItems.OrderBy(item => item.QuantityVariance);
				default:
					return FilteredItems;
			}
		}

		/// <summary>
		/// Whenever the popup is closed, the item clone and the attachment panel are cleared, so
		/// the next popup starts without leftover state.
		/// </summary>
		protected override void OnPopupVisibilityChanged(bool isPopupVisible)
		{
			if (!IsPopupVisible)
			{
				SelectedItem = null;
				IsAttachmentPanelVisible = false;
			}
		}

		void DismissPopup()
		{
			IsPopupVisible = false;
		}

		#endregion
	}
}
