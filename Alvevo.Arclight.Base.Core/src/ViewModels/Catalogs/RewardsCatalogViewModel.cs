/*
 * Shows a rewards-only product catalog, the selected customer's loyalty point balance, and lets
 * the user add reward products to the rewards cart. Initialization stores the current point
 * configuration, then the base catalog logic runs. Loading starts from the supplier's reward
 * category and, at the top level, fetches categories and personalized catalog data before the
 * products. Each product becomes a reward item view model carrying the point configuration and
 * reward service. The point balance is refreshed in the background when the view appears and when
 * the selected user changes.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Alvevo.Arclight.Base.Core.Comparers;
using Acr.UserDialogs;

namespace Alvevo.Arclight.Base.Core.ViewModels.Catalogs
{
	public partial class RewardsCatalogViewModel : PellaDexCatalogViewModel
	{
		protected readonly IFetchService FetchService;

		private IRewardService rewardService;
		/// <summary>
		/// Passed to every reward product item view model built in ToItemViewModel; the setter
		/// raises a change notification only when the instance actually differs.
		/// </summary>
		protected IRewardService RewardService
		{
			get => rewardService;
			private set
			{
				if (Equals(rewardService, value))
				{
					return;
				}

				rewardService = value;
				RaisePropertyChanged(() => RewardService);
			}
		}

		private ILoyaltyPointRepository loyaltyPointRepository;
		/// <summary>
		/// Source of the point history whose Points value becomes TotalLoyaltyPoint.
		/// </summary>
		protected ILoyaltyPointRepository LoyaltyPointRepository
		{
			get => loyaltyPointRepository;
			private set
			{
				if (Equals(loyaltyPointRepository, value))
				{
					return;
				}

				loyaltyPointRepository = value;
				RaisePropertyChanged(() => LoyaltyPointRepository);
			}
		}

		/// <summary>
		/// Shared catalog dependencies go to the base class; only the reward service, loyalty point
		/// repository and fetch service are kept here.
		/// </summary>
		public RewardsCatalogViewModel(ICooldownService cooldown,
			ICatalogService catalog,
			IRewardService rewardService,
			ILoyaltyPointRepository loyaltyPointRepository,
			IFeeService shipping,
			IPersonalizedCatalogService personalizedCatalogService,
			IProductRepository productRepository,
			IPersonalizedCatalogRepository personalizedCatalogRepository,
			IProductIntegrityService productIntegrity,
			IBranchRepository branchRepository,
			ICartService cart,
			IProductManagerService productManager,
			IFetchService fetchService)
			: base(cooldown, catalog, shipping, personalizedCatalogService, productRepository,
				personalizedCatalogRepository, productIntegrity, branchRepository, cart, productManager)
		{
			RewardService = rewardService;
			LoyaltyPointRepository = loyaltyPointRepository;
			FetchService = fetchService;
		}

		UomSelectionPopupParameter selectedItem;
		/// <summary>
		/// Set by SelectAttributeOptionPopup and read by SelectAttributeOption, so a popup must
		/// have been opened before an option is applied, or the null Item access fails.
		/// </summary>
		public UomSelectionPopupParameter SelectedItem
		{
			get => selectedItem;
			set
			{
				if (Equals(selectedItem, value))
				{
					return;
				}

				selectedItem = value;
				RaisePropertyChanged(() => SelectedItem);
			}
		}

		private ObservableCollection<UomConversionItem> uomConversionItems;
		/// <summary>
		/// A new collection is created each time a reward item's popup opens, instead of clearing
		/// the old one.
		/// </summary>
		public ObservableCollection<UomConversionItem> UomConversionItems
		{
			get => uomConversionItems;
			set
			{
				if (Equals(UomConversionItems, value))
				{
					return;
				}

				uomConversionItems = value;
				RaisePropertyChanged(() => UomConversionItems);
			}
		}

		public override Task Initialize()
		{
			// This must be the first line of all child initializers.
			PointConfiguration = Session.CurrentPointConfiguration;

			base.Initialize();
			IsLocationVisible = false;
			OnlyVariableProducts = true;

			return Task.CompletedTask;
		}

		public override void ViewAppeared()
		{
			base.ViewAppeared();
			// Runs off the UI thread so that showing the view does not wait on the point history
			// request.
			RunInBackground(async () =>
			{
				await UpdateCustomerRewardPointsAsync();
			});
		}

		public override void InitializeAndLoadTopmostCategory()
		{
			// Categories are fetched only when none are cached for the supplier. If a reward
			// category id exists it replaces TopmostCategoryId; otherwise the existing value is
			// kept. The chosen category is then pushed and loaded under the Rewards title.
			RunInBackground(async () =>
			{
				if (!ProductRepository.GetCategories(CurrentSupplier).Any())
				{
					await ProductRepository.FetchAndCacheCategoriesAsync(CurrentSupplier);
				}

				int? rewardCategoryId = ProductRepository.GetRewardCategoryId(CurrentSupplier);
				if (rewardCategoryId != null)
				{
					TopmostCategoryId = rewardCategoryId.Value;
				}

				PushCategoryAndLoad(TopmostCategoryId, AppResource.Rewards);
			});
		}

		decimal totalLoyaltyPoint;
		/// <summary>
		/// Holds the customer's point balance; it is 0 when no customer is selected or no history
		/// is returned.
		/// </summary>
		public decimal TotalLoyaltyPoint
		{
			get => totalLoyaltyPoint;
			set
			{
				if (totalLoyaltyPoint == value)
				{
					return;
				}
				totalLoyaltyPoint = value;
				RaisePropertyChanged(() => TotalLoyaltyPoint);
			}
		}

		/// <summary>
		/// A new Command is created on every read of this property.
		/// </summary>
		public ICommand ShowRewardsHistoryCommand => new Command(async () =>
		{
			await ShowRewardsHistoryAsync();
		});

		protected override void SetSpecialCategoriesLogic()
		{
			// An empty map means no category gets special child-category logic in the rewards
			// catalog.
			SpecialCategoriesLogic = new Dictionary<int, System.Func<List<WpCategory>>>();
		}

		protected override void SetSpecialCategoryProductLogic()
		{
			// Likewise empty, so products are never replaced by special product logic.
			SpecialCategoryProductLogic = new Dictionary<int, System.Func<List<WpProduct>>>();
		}

		/// <summary>
		/// At the topmost category, five cache fetches start together; categories are awaited
		/// first, then the four personalized catalog fetches. Products of the current category are
		/// then fetched along with their purchase limits, and the products are returned as the
		/// catalog items. Deeper categories skip the five extra fetches.
		/// </summary>
		protected override async Task<IList<ICatalogItem>> FetchAndCacheAsync(
			List<WpProduct> currentProducts, bool isForced)
		{
			// Only retrieve these if at top most category.
			if (CurrentCategoryId == TopmostCategoryId)
			{
				var productCategoriesTask = ProductRepository.FetchAndCacheCategoriesAsync(CurrentSupplier, isForced);
				var tradeAgreementsTask = PersonalizedCatalogRepository.FetchAndCacheProductTradeAgreementsAsync(CurrentSupplier, isForced);
				var priceBookTask = PersonalizedCatalogRepository.FetchAndCachePriceBookAsync(CurrentSupplier, isForced);
				var productVisibilitiesTask = PersonalizedCatalogRepository.FetchAndCacheProductVisibilitiesAsync(CurrentSupplier, isForced);
				var categoryVisibilitiesTask = PersonalizedCatalogRepository.FetchAndCacheCategoryVisibilitiesAsync(CurrentSupplier, isForced);

				await productCategoriesTask;
				await Task.WhenAll(tradeAgreementsTask, priceBookTask, productVisibilitiesTask, categoryVisibilitiesTask);
			}

			IList<WpProduct> products = await ProductRepository.FetchAndCacheProductsInCategoryAsync(CurrentSupplier, CurrentCategoryId);
			await FetchAndCacheProductPurchaseLimitsInCategoryAsync(products, isForced);

			return new List<ICatalogItem>(products);
		}

		/// <summary>
		/// "Default" is mapped to the cloud catalog sort mode in SortFilterSelectionAsync; the
		/// other entries go to the comparer unchanged.
		/// </summary>
		List<string> sortingOptions = new List<string>
		{
			"Default",
			"Name",
			"SKU",
			"Stock Status"
		};
		public override List<string> SortingOptions => sortingOptions;

		WpPointConfiguration pointConfiguration;
		public WpPointConfiguration PointConfiguration
		{
			get => pointConfiguration;
			private set
			{
				if (Equals(pointConfiguration, value))
				{
					return;
				}

				pointConfiguration = value;
				RaisePropertyChanged(() => PointConfiguration);
			}
		}

		/// <summary>
		/// Does nothing without a selected user, when there are no product ids, or in direct B2C
		/// mode. The category id is passed as a string.
		/// </summary>
		async Task FetchAndCacheProductPurchaseLimitsInCategoryAsync(IEnumerable<WpProduct> products, bool isForced)
		{
			if (SelectedUser == null)
			{
				return;
			}

			IEnumerable<int> productIds = products.Select(i => i.Id);
			if (!productIds.IsNullOrEmpty() && !IsDirectB2C)
			{
				await PersonalizedCatalogRepository.FetchAndCacheProductPurchaseLimitsAsync(CurrentSupplier,
					SelectedUser.User, CurrentCategoryId.ToString(), productIds, isForced);
			}
		}

		protected override IList<IBoCatalogItemViewModel> SortItemViewModels(IEnumerable<IBoCatalogItemViewModel> catalogItems)
		{
			// The initial order always follows the cloud setting's catalog sort mode.
			var comparer = new CatalogRewardProductItemViewModelComparer(Settings.CloudSettings.SettingsCatalog.CatalogSortMode);
			return catalogItems.OrderBy(vm => vm, comparer).ToList();
		}

		protected override async Task SortFilterSelectionAsync()
		{
			var selection = await Dialog.ActionSheetAsync(AppResource.SortBy, AppResource.Cancel, null, null, SortingOptions.ToArray());

			// Choosing Cancel keeps the current order.
			if (selection == AppResource.Cancel)
			{
				return;
			}

			var comparer = new CatalogRewardProductItemViewModelComparer(
				selection == "Default" ? Settings.CloudSettings.SettingsCatalog.CatalogSortMode : selection);
			// Sorts the items already loaded and replaces the whole collection, so bindings see
			// one new list instead of individual moves.
			var sortedOrFiltered = Items.OrderBy(vm => vm, comparer).ToList();
			Items = new ObservableCollection<IBoCatalogItemViewModel>(sortedOrFiltered);
		}

		protected override void OnSelectedUserChanged(object sender, WpUser newUser)
		{
			base.OnSelectedUserChanged(sender, newUser);

			RunInBackground(async () =>
			{
				await UpdateCustomerRewardPointsAsync();
			});
		}

		/// <summary>
		/// Fetches one page of point history, sized by PageSizeForPoints, into the cache, then
		/// reads the cached entry for the selected customer.
		/// </summary>
		async Task UpdateCustomerRewardPointsAsync()
		{
			if (Session.SelectedCustomer == null)
			{
				TotalLoyaltyPoint = 0m;
				return;
			}

			await LoyaltyPointRepository.FetchAndCachePointHistoryAsync(Session.Supplier,
			Session.SelectedCustomer.Id, ConstantValues.PageSizeForPoints);

			WpLoyaltyPoint loyaltyPoints = LoyaltyPointRepository.GetCustomerPointHistory(Session.Supplier, Session.SelectedCustomer.Id);
			// If no point history comes back, the balance is reset to zero.
			if (loyaltyPoints != null)
			{
				TotalLoyaltyPoint = loyaltyPoints.Points;
			}
			else
			{
				TotalLoyaltyPoint = 0m;
			}
		}

		protected override IList<IBoCatalogItemViewModel> ConvertToItemViewModels(IEnumerable<ICatalogItem> catalogItems, WpUser selectedUser)
		{
			// The branch id is read once and reused for every item in the batch.
			int branchId = GetBranchId();
			return catalogItems.Select(c => ToItemViewModel(c, branchId, selectedUser)).ToList();
		}

		protected override int GetBranchId()
		{
			// Falls back to 0 when no customer is selected.
			return Session.SelectedCustomer?.BranchId ?? 0;
		}

		IBoCatalogItemViewModel ToItemViewModel(ICatalogItem catalogItem, int branchId, 
			WpUser selectedUser)
		{
			// IsVisibleToRepOnly is true only when some visibility entry has the rep role and
			// belongs to the current user; null visibilities give false. Any item that is not a
			// WpProduct is treated as a category.
			var product = catalogItem as WpProduct;
			if (product != null)
			{
				var productVisibilities = PersonalizedCatalogRepository.GetProductVisibilities(CurrentSupplier, product.Id);
				product.IsVisibleToRepOnly = productVisibilities != null && productVisibilities
					.Any(visibility => visibility.IsRepRole && (visibility.UserId == Session.CurrentUser.Id));

				return new CatalogRewardProductItemViewModel(product, branchId, selectedUser, "RewardsCart",
					PointConfiguration, Settings, ProductIntegrity, RewardService, Session);
			}

			var category = catalogItem as WpCategory;
			return new CatalogCategoryItemViewModel(category);
		}

		protected override void PopulateItemWithPreviousValue(IBoCatalogItemViewModel oldItem, IBoCatalogItemViewModel newItem)
		{
			// Carries the entered quantity and chosen attribute option over to the rebuilt view
			// model. Both items are assumed to be reward product view models; any other type gives
			// null and fails here.
			var newVm = newItem as CatalogRewardProductItemViewModel;
			var oldVm = oldItem as CatalogRewardProductItemViewModel;
			newVm.Quantity = oldVm.Quantity;
			newVm.SelectedVisibleAttributeOption = oldVm.SelectedVisibleAttributeOption;
		}

		protected override void AddToCart(IBoCatalogItemViewModel item)
		{
			var itemVm = item as CatalogRewardProductItemViewModel;
			// The quantity is checked against the integrity rules first. If any meta is invalid,
			// an alert is shown on the UI thread and nothing is added. A quantity of 0 adds
			// nothing either.
			RunInBackground(() =>
			{
				var metas = ProductIntegrity.GetProductQuantityMetas(itemVm.Product, itemVm.Quantity,
					itemVm.SelectedVariation, GetBranchId());

				var issueMetas = ProductIntegrity.GetInvalidProductQuantityMetas(metas);
				if (issueMetas.Any())
				{
					string message = ProductIntegrity.GetErrorTextForInvalidItems(issueMetas);
					RunInForeground(async () =>
					{
						await Dialog.AlertAsync(message);
					});
					return;
				}
				else if (itemVm.Quantity != 0m)
				{
					// The cart item is built before Quantity is reset to 0, so the line keeps the
					// entered amount while the entry field clears.
					var cartItem = itemVm.ToCartItem();
					itemVm.Quantity = 0m;
					Cart.AddToCart(cartItem, CartName);

					UpdateDisplayCartInformation();
					// Announces the added line so other listeners can react to it.
					MessagingCenter.Send<object, CartLineItem>(this, "ItemAddedToCart", cartItem);
				}
			}, false, true);
		}

		protected override void SelectAttributeOptionPopup(UomSelectionPopupParameter item)
		{
			SelectedItem = item;
			// Only reward product items open the popup, and only when an attribute option is
			// already selected. The conversion rows are copied into a fresh collection, and both
			// properties are raised explicitly before the UOM conversion popup is shown.
			if (item.Item is CatalogRewardProductItemViewModel)
			{
				UomConversionItems = new ObservableCollection<UomConversionItem>();
				UomConversionItems.AddRange(SelectedItem.UomConversionItems);

				if (!string.IsNullOrEmpty(SelectedItem.SelectedAttributeOption))
				{
					RaisePropertyChanged(() => SelectedItem);
					RaisePropertyChanged(() => UomConversionItems);

					CurrentBottomPopup = PopupType.UomConversionRate;
					IsPopupVisible = true;
				}
			}
		}
		
		protected override void SelectAttributeOption(string attributeOption)
		{
			// The popup is closed first. The option is then applied only when the item stored by
			// SelectAttributeOptionPopup is a reward product.
			IsPopupVisible = false;

			var item = SelectedItem.Item;
			if (item is CatalogRewardProductItemViewModel)
			{
				(item as CatalogRewardProductItemViewModel).SelectedVisibleAttributeOption = attributeOption;
			}
		}
	}
}
