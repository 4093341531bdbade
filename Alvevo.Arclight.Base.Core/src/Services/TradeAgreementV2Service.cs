/*
 * Finds the trade agreement items that apply to a customer and product, described by a
 * TradeAgreementDependentVariableModel, and turns them into a single price or a list of volume
 * (table rate) pricing tiers. The supplier overload of GetTradeAgreementItems either loads
 * agreements for the supplier from the repository or takes agreements or items from the caller. It
 * keeps items that pass Customer and Product validation and deep-clones each one before annotating
 * it. The product overload filters and annotates the product's own items in place.
 * GetTradeAgreementPrice and the two volume pricing methods build their results from the filtered
 * items, sorted by condition or trigger value.
 */
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Force.DeepCloner;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using ProductTradeAgreement = Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using ProductTradeAgreementModel = Alvevo.Arclight.Base.Core.Models.Alvevo.ProductTradeAgreement;

namespace Alvevo.Arclight.Base.Core.Services;
public partial class TradeAgreementV2Service: ITradeAgreementV2Service
{
	#region Private variables
	/// <summary>
	/// Injected through the constructor and held for the service's lifetime; in the code below only
	/// the repository is read, to load a supplier's agreements.
	/// </summary>
	private readonly IPersonalizedCatalogRepository _personalizedCatalogRepository;
	private readonly ISettingsService _settings;
	private readonly ISessionService _session;
	private readonly IUserDialogs _dialogs;
	private readonly ITaxService _taxService;
	#endregion
	#region Constructor
	public TradeAgreementV2Service(IPersonalizedCatalogRepository personalizedCatalogRepository, ISettingsService settings, ISessionService session, IUserDialogs dialogs, ITaxService taxService)
	{
		_personalizedCatalogRepository = personalizedCatalogRepository;
		_settings = settings;
		_session = session;
		_dialogs = dialogs;
		_taxService = taxService;
	}
	#endregion
	#region Public methods
	public IList<ProductTradeAgreement.WpProductTradeAgreementItem>? GetTradeAgreementItems(Supplier? supplier, TradeAgreementDependentVariableModel? tradeAgreementDependentVariableModel, IList<ProductTradeAgreementModel>? allproductTradeAgreements = null, IList<ProductTradeAgreement.WpProductTradeAgreementItem>? allproductTradeAgreementItems = null, IList<TradeAgreementDataType>? tradeAgreementDataTypes = null)
	{
			// A missing supplier or an invalid model gives an empty list, not null, so callers can
			// enumerate the result without a null check.
			if (supplier == null || !IsTradeAgreementDependentVariableValid(tradeAgreementDependentVariableModel))
			{
				return new List<ProductTradeAgreement.WpProductTradeAgreementItem>();
			}

			IList<ProductTradeAgreementModel> productTradeAgreements = new List<ProductTradeAgreementModel>();
			// The repository is queried only when the caller passed neither agreements nor items.
			// The loaded list is deep-cloned, so the repository's objects are not the ones handed
			// to the matching step.
			if (allproductTradeAgreements.IsNullOrEmpty() && allproductTradeAgreementItems == null)
			{
				productTradeAgreements = _personalizedCatalogRepository.GetProductTradeAgreements(supplier)?.DeepClone() ?? new List<ProductTradeAgreementModel>();
			}
			else
			{
				// Reached when either argument was supplied. If only items were given, this may
				// store null or an empty list; the items path below does not read it.
				productTradeAgreements = allproductTradeAgreements;
			}

			// Returns early only when both sources are empty. Supplied items alone are enough to
			// continue.
			if (productTradeAgreements.IsNullOrEmpty() && allproductTradeAgreementItems.IsNullOrEmpty())
			{
                return new List<ProductTradeAgreement.WpProductTradeAgreementItem>();
            }

			// Both Customer and Product validation must pass for an item to be kept.
			List<TradeAgreementValidationType> tradeAgreementValidationTypes = new()
			{
				TradeAgreementValidationType.Customer,
				TradeAgreementValidationType.Product
			};

			// Only items of these data types, MinimumPrice and Pricing, get price annotation;
			// items of other kept types are returned without it.
			List<TradeAgreementDataType> tradeAgreementPricingDataType = new()
			{
				TradeAgreementDataType.MinimumPrice,
				TradeAgreementDataType.Pricing
			};

			// Supplied items take priority over agreements. When items is null, the agreement
			// overload flattens the items of every agreement.
			var productTradeAgreementItems = allproductTradeAgreementItems == null ?
			GetProductTradeAgreementItemsMatched(tradeAgreementDependentVariableModel, productTradeAgreements, tradeAgreementValidationTypes, tradeAgreementPricingDataType, tradeAgreementDataTypes) :
			GetProductTradeAgreementItemsMatched(tradeAgreementDependentVariableModel, allproductTradeAgreementItems, tradeAgreementValidationTypes, tradeAgreementPricingDataType, tradeAgreementDataTypes);

			// Relies on the model's Product being set. The flag is raised on the caller's model
			// after matching, even when no item matched.
			tradeAgreementDependentVariableModel!.Product!.IsTaxExclusionCalculated = true;

			return productTradeAgreementItems;
		}

		/// <summary>
		/// Filters a flat item list. A null tradeAgreementDataTypes means no data type filter, so
		/// only validation decides. Each kept item is deep-cloned before annotation, so the input
		/// items are never modified.
		/// </summary>
		private IList<ProductTradeAgreement.WpProductTradeAgreementItem> GetProductTradeAgreementItemsMatched(TradeAgreementDependentVariableModel? tradeAgreementDependentVariableModel, IList<ProductTradeAgreement.WpProductTradeAgreementItem>? productTradeAgreementItems, IList<TradeAgreementValidationType> tradeAgreementValidationTypes, IList<TradeAgreementDataType> tradeAgreementPricingDataType, IList<TradeAgreementDataType>? tradeAgreementDataTypes = null)
		{
			List<ProductTradeAgreement.WpProductTradeAgreementItem> filteredTradeAgreementItems = new();

			if (productTradeAgreementItems.IsNullOrEmpty())
			{
				return filteredTradeAgreementItems;
			}

			foreach (var productTradeAgreementItem in productTradeAgreementItems!)
			{
				var isTradeAgreementDataTypeMatched = tradeAgreementDataTypes == null ? true : IsTradeAgreementDataTypeMatched(tradeAgreementDataTypes, productTradeAgreementItem);
				var isTradeAgreementValidationMatched = IsTradeAgreementValidationMatched(tradeAgreementValidationTypes, tradeAgreementDependentVariableModel!, productTradeAgreementItem);

				if (!isTradeAgreementDataTypeMatched || !isTradeAgreementValidationMatched)
				{
					continue;
				}

				var isPrice = IsTradeAgreementDataTypeMatched(tradeAgreementPricingDataType, productTradeAgreementItem, false);

				// Annotating the clone keeps the source list, which may come from the caller or be
				// shared, unchanged.
				var productTradeAgreementItemDetail = productTradeAgreementItem.DeepClone();

				if (isPrice)
				{
					AnnotateTradeAgreementPrice(tradeAgreementDependentVariableModel, productTradeAgreementItemDetail);
				}

				// Product details are annotated on every kept item, whether or not it is a price
				// item.
				AnnotateTradeAgreementItemProductDetails(tradeAgreementDependentVariableModel, productTradeAgreementItemDetail);

				filteredTradeAgreementItems.Add(productTradeAgreementItemDetail);
			}

			return filteredTradeAgreementItems;
		}

		/// <summary>
		/// Flattens agreements into one list, keeping agreement order and then item order within
		/// each agreement. Agreements with no items are skipped.
		/// </summary>
		private IList<ProductTradeAgreement.WpProductTradeAgreementItem> GetProductTradeAgreementItemsMatched(TradeAgreementDependentVariableModel? tradeAgreementDependentVariableModel, IList<ProductTradeAgreementModel> productTradeAgreements, IList<TradeAgreementValidationType> tradeAgreementValidationTypes, IList<TradeAgreementDataType> tradeAgreementPricingDataType, IList<TradeAgreementDataType>? tradeAgreementDataTypes = null)
		{
			List<ProductTradeAgreement.WpProductTradeAgreementItem> productTradeAgreementItems = new();

			if (productTradeAgreements.IsNullOrEmpty())
			{
				return productTradeAgreementItems;
			}

			foreach (var productTradeAgreement in productTradeAgreements)
			{
				var tempProductTradeAgreementItems = productTradeAgreement.ProductTradeAgreementItems;

				if (tempProductTradeAgreementItems.IsNullOrEmpty())
				{
					continue;
				}

				var filteredTradeAgreementPrices = GetProductTradeAgreementItemsMatched(
					tradeAgreementDependentVariableModel, tempProductTradeAgreementItems,
					tradeAgreementValidationTypes, tradeAgreementPricingDataType, tradeAgreementDataTypes);

				productTradeAgreementItems.AddRange(filteredTradeAgreementPrices);
			}

			return productTradeAgreementItems;
		}
		/// <summary>
		/// Gets the filtered trade agreement list for product details and checkout
		/// </summary>
		public IList<ProductTradeAgreement.WpProductTradeAgreementItem>? GetTradeAgreementItems(IList<TradeAgreementDataType> tradeAgreementDataTypes, TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel)
		{
			// Returns null, not an empty list, when the product or its items are missing.
			var product = tradeAgreementDependentVariableModel.Product;

			if(product == null)
			{
                return null;
            }

			var productTradeAgreementItems = product.TradeAgreementItems;

			if (productTradeAgreementItems.IsNullOrEmpty())
			{
				return null;
			}

			List<ProductTradeAgreement.WpProductTradeAgreementItem> filteredTradeAgreementItems = new();

			List<TradeAgreementValidationType> validationTypes = new()
			{
				TradeAgreementValidationType.Customer,
				TradeAgreementValidationType.Product
			};

			// Unlike the supplier overload, nothing is cloned here, so annotation changes the
			// product's own item objects.
			foreach (var productTradeAgreementItem in productTradeAgreementItems)
			{
				var isTradeAgreementValidationMatched = IsTradeAgreementValidationMatched(validationTypes, tradeAgreementDependentVariableModel, productTradeAgreementItem);

				if (!isTradeAgreementValidationMatched)
				{
					continue;
				}

				// Here the data types only decide whether the price is annotated. An item that
				// fails this check but passed validation is still added, just without price
				// annotation.
				var isTradeAgreementDataTypeMatched = IsTradeAgreementDataTypeMatched(tradeAgreementDataTypes, productTradeAgreementItem);

				if (isTradeAgreementDataTypeMatched)
				{
					AnnotateTradeAgreementPrice(tradeAgreementDependentVariableModel, productTradeAgreementItem);
				}

				filteredTradeAgreementItems.Add(productTradeAgreementItem);
			}

			// Product is known to be non-null here, because of the check at the top of the method.
			tradeAgreementDependentVariableModel.Product!.IsTaxExclusionCalculated = true;

			return filteredTradeAgreementItems;
		}

		/// <summary>
		/// Keeps only items whose data type is in the list and returns the same object references.
		/// A null or empty input gives an empty list.
		/// </summary>
		private IList<ProductTradeAgreement.WpProductTradeAgreementItem> GetTradeAgreementItems(IList<TradeAgreementDataType> tradeAgreementDataTypes, IList<ProductTradeAgreement.WpProductTradeAgreementItem> productTradeAgreementItems)
		{
			if (productTradeAgreementItems.IsNullOrEmpty())
			{
				return new List<ProductTradeAgreement.WpProductTradeAgreementItem>();
			}

			List<ProductTradeAgreement.WpProductTradeAgreementItem> filteredTradeAgreementItems = new();

			foreach (var productTradeAgreementItem in productTradeAgreementItems)
			{
				var isTradeAgreementDataTypeMatched = IsTradeAgreementDataTypeMatched(tradeAgreementDataTypes, productTradeAgreementItem);

				if (isTradeAgreementDataTypeMatched)
				{
					filteredTradeAgreementItems.Add(productTradeAgreementItem);
				}
			}

			return filteredTradeAgreementItems;
		}
		/// <summary>
		/// Gets the trade agreement price for product details and checkout
		/// </summary>
		public ProductTradeAgreement.WpTradeAgreementPrice? GetTradeAgreementPrice(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, IList<ProductTradeAgreement.WpProductTradeAgreementItem>? productTradeAgreementItems = null)
		{
			// Replaces the argument with the items resolved for the model; the result may be null
			// or empty, which gives a null price.
			productTradeAgreementItems = GetProductTradeAgreementItems(tradeAgreementDependentVariableModel, productTradeAgreementItems);

			if (productTradeAgreementItems.IsNullOrEmpty())
			{
				return null;
			}

			List<TradeAgreementDataType> tradeAgreementDataTypes = new()
			{
				TradeAgreementDataType.Pricing
			};

			// Only Pricing items compete for the lowest price. MinimumPrice items are left out at
			// this step.
			var filteredTradeAgreementItems = GetTradeAgreementItems(tradeAgreementDataTypes, productTradeAgreementItems!);

			//Get Lowest Price Trade Agreement
			var tradeAgreementPrice = GetLowestTradeAgreementPrice(tradeAgreementDependentVariableModel, filteredTradeAgreementItems);

			//Get Price From PriceBook
			if (tradeAgreementPrice == null)
			{
				// When no Pricing item yields a price, the price book result is returned instead.
				// It may itself be null.
				return  GetPriceBookTradeAgreementPrice(tradeAgreementDependentVariableModel);
			}

			return tradeAgreementPrice;
		}
		/// <summary>
		/// Gets table rate trade agreement price for product details and checkout
		/// </summary>
		/// <param name="isMixedGroupCheckedEnabled">Trade agreement items are filtered by mixed group type if true.</param>
		public IList<WpProductTableRatePricingItem>? GetTradeAgreementVolumePricingsV1(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, bool isMixedGroupCheckedEnabled = false)
		{
			// Mixed group filtering and pricing condition filtering are applied in that order. An
			// empty result at either stage gives null, not an empty list.
			var productTradeAgreementItems = GetProductTradeAgreementItems(tradeAgreementDependentVariableModel, null, false, true);

			if (productTradeAgreementItems.IsNullOrEmpty())
			{
				return null;
			}

			var filteredProductTradeAgreementItems = !isMixedGroupCheckedEnabled ? null : GetFilteredProductTradeAgreementItemsBasedOnMixedGroupType(tradeAgreementDependentVariableModel, productTradeAgreementItems);

			if (filteredProductTradeAgreementItems.IsNullOrEmpty() && isMixedGroupCheckedEnabled)
			{
				return null;
			}

			// With mixed group checking off, the unfiltered items go on to the pricing condition
			// step.
			var product_trade_agreement_items = isMixedGroupCheckedEnabled ? filteredProductTradeAgreementItems : productTradeAgreementItems;

			var tradeAgreementFilteredItems = GetFilteredProductTradeAgreementItemsBasedOnPricingCondition(tradeAgreementDependentVariableModel, product_trade_agreement_items);

			if (tradeAgreementFilteredItems.IsNullOrEmpty())
			{
				return null;
			}

			decimal? tableRatePricingPrice = null;

			List<WpProductTableRatePricingItem> volumePricingItems = new();

			// Tiers are built in ascending ConditionValue order. OrderBy is stable, so items with
			// equal condition values keep their earlier order.
			var tradeAgreementPricingItems = tradeAgreementFilteredItems.OrderBy(i => i.TradeAgreementData!.ConditionValue).ToList();

			var count = tradeAgreementPricingItems.Count();

			// Index of the last accepted item. Each candidate's precedence is compared with it,
			// not with the item just before it in the sorted list.
			int currentTradeAgreementIndex = 0;

			for (int pricingIndex = 0; pricingIndex < count; pricingIndex++)
			{
				var tradeAgreementPricingItem = tradeAgreementPricingItems[pricingIndex];

				var saleUnitPrice = tradeAgreementPricingItem.TradeAgreementData!.EffectivePrice;
				var precedentLevel = tradeAgreementPricingItem.EffectivePrecedenceLevel;

				// The first item is always accepted and sets the starting price.
				if (pricingIndex > 0)
				{
					var currentPricingItemPrecedenceLevel = tradeAgreementPricingItems[currentTradeAgreementIndex].EffectivePrecedenceLevel;

					var tradeAgreementPrecedenceLevelComparisonType = GetTradeAgreementPrecedenceLevelComparisonType(precedentLevel, currentPricingItemPrecedenceLevel);

					// A candidate whose precedence compares as LowerPriority than the last
					// accepted item is skipped without changing the current price.
					if (tradeAgreementPrecedenceLevelComparisonType == TradeAgreementPrecedenceLevelComparisonType.LowerPriority)
					{
						continue;
					}

					if (tradeAgreementPrecedenceLevelComparisonType == TradeAgreementPrecedenceLevelComparisonType.SimilarPriority)
					{
						// At similar priority, a later tier is kept only if its price is strictly
						// lower than the last accepted price. For example, condition values 1, 5
						// and 10 priced 10, 9 and 9 give tiers at 1 (10) and 5 (9); the tier at 10
						// is dropped because 9 is not below 9.
						if (!(tableRatePricingPrice.HasValue && (saleUnitPrice < tableRatePricingPrice.GetValueOrDefault()) && (tableRatePricingPrice.HasValue)))
						{
							continue;
						}
					}

					// Any other comparison result accepts the candidate regardless of price, and
					// it becomes the reference for later comparisons.
					currentTradeAgreementIndex = pricingIndex;
				}

				tableRatePricingPrice = saleUnitPrice;

				var volumePricingItem = ToProductTableRatePricingItem(tradeAgreementPricingItem);

				volumePricingItems.Add(volumePricingItem);
			}

			return volumePricingItems;
		}
		/// <summary>
		/// Gets trade agreement table rate pricing based on condition value
		/// </summary>
		public IList<WpProductTableRatePricingItem>? GetTradeAgreementVolumePricingsV2(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, bool isMixedGroupCheckedEnabled = false)
		{
			// Returns null early when no items resolve, then hands the model to the condition
			// value builder.
			var productTradeAgreementItems = GetProductTradeAgreementItems(tradeAgreementDependentVariableModel, null, false, true);

			if (productTradeAgreementItems.IsNullOrEmpty())
			{
				return null;
			}

			return GetTradeAgreementVolumePricingsBasedOnConditionValue(tradeAgreementDependentVariableModel, isMixedGroupCheckedEnabled);
		}

		private IList<WpProductTableRatePricingItem>? GetTradeAgreementVolumePricingsBasedOnConditionValue(TradeAgreementDependentVariableModel tradeAgreementDependentVariableModel, bool isMixedGroupCheckedEnabled = false)
		{
			var productTradeAgreementItems = GetProductTradeAgreementItems(tradeAgreementDependentVariableModel, null, false, true);

			if (productTradeAgreementItems.IsNullOrEmpty())
			{
				return null;
			}

			// Computes one price entry per applicable item. The entries are then linked back to
			// their items by TradeAgreementItemId.
			var tradeAgreementPrices = GetProductTradeAgreementPriceForVolumePricings(tradeAgreementDependentVariableModel, productTradeAgreementItems!);

			if (tradeAgreementPrices.IsNullOrEmpty())
			{
				return null;
			}

			List<WpProductTableRatePricingItem> volumePricingItems = new();

			WpProductTableRatePricingItem volumePricingItem = new();

			decimal? tableRatePricingPrice = null;

			var count = tradeAgreementPrices.Count();

			// The count is taken before sorting; ordering does not change the number of entries,
			// so indexing the ordered list stays in range.
			var orderedTradeAgreementPrices = tradeAgreementPrices.OrderBy(i => i.CurrentPriceConditionTriggerValue).ToList();

			for (int pricingIndex = 0; pricingIndex < count; pricingIndex++)
			{
				var tradeAgreementPrice = orderedTradeAgreementPrices[pricingIndex];

				var tradeAgreementItemId = tradeAgreementPrice.TradeAgreementItemId;

				var filteredProductTradeAgreementItem = productTradeAgreementItems.FirstOrDefault(i => i.Id == tradeAgreementItemId);

				// The first entry, which has the lowest trigger value, always starts the tier list
				// and sets the reference price.
				if (pricingIndex == 0)
				{
					volumePricingItem = ToProductTableRatePricingItem(filteredProductTradeAgreementItem!, tradeAgreementPrice);
					tableRatePricingPrice = volumePricingItem.SaleUnitPrice;

					volumePricingItems.Add(volumePricingItem);
					continue;
				}

				// A later entry is skipped only when its effective price equals the last added
				// tier's SaleUnitPrice, so a higher price still adds a tier. For example, trigger
				// values 1, 5 and 10 priced 10, 10 and 8 give tiers at 1 and 10.
				if (tableRatePricingPrice.HasValue && tradeAgreementPrice.EffectivePrice == tableRatePricingPrice.Value)
				{
					continue;
				}

				volumePricingItem = ToProductTableRatePricingItem(filteredProductTradeAgreementItem!, tradeAgreementPrice);
				// The reference price is read back from the converted item, not from the raw
				// entry, so later equality checks compare against what the tier actually shows.
				tableRatePricingPrice = volumePricingItem.SaleUnitPrice;

				volumePricingItems.Add(volumePricingItem);
			}

			return volumePricingItems;
		}
	#endregion
}
