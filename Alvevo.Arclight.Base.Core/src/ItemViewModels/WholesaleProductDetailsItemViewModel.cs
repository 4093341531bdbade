/*
 * A view model for a product's detail page that lays the product's variations out as a grid. One
 * attribute groups the variations into rows, and a second attribute picks the line items within
 * each group. The constructor builds the groups and line items in the product's own option order,
 * then watches each line item's quantity so that per-group totals, the overall quantity and the
 * total are recomputed. In normal mode one group is selected and its line items are shown. In bulk
 * edit mode several groups and a deduplicated set of column options can be ticked, and
 * ApplyBulkEditChanges writes one quantity, an optional unit price and a discount list into every
 * matching line item. Command getters build a new command on each read, so setters raise change
 * notifications for the commands whose state depends on them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Humanizer;
using MvvmCross;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
	public class WholesaleProductDetailsItemViewModel : BaseItemViewModel, IPriceEditorConsumer, IDiscountItemViewModel
	{
		#region Fields

		private readonly ILineItemPriceExecutor _lineItemPriceExecutor;
		private readonly IProductIntegrityService _productIntegrity;
		private readonly ISessionService _session;
		private readonly ISettingsService _settings;
		private readonly ITaxService _tax;
		private readonly IUserDialogs _dialog;
		private readonly ILineItemDiscountService _lineItemDiscount;
		private readonly ICartService _cart;

		private string _cartName;
		private bool _canShowLess;
		private bool _canShowMore;
		private bool _canSelectAll;
		private bool _canDeselectAll;
		private string _currencySymbol;
		private string _displayGroupAttributeName;
		private string _groupAttributeName;
		private bool _hasImage;
		private string _imageUrl;
		private bool _isAddToCartInProgress;
		private string _lineItemAttributeName;
		private bool? _isAllLineItemAtrributesSelected = false;
		private IList<WholesaleLineItemGroupItemViewModel> _lineItemGroups;
		private IList<WholesaleLineItemViewModel> _lineItems;
		private IList<WholesaleLineItemGroupItemViewModel> _visibleLineItemGroups;
		private IList<WholesaleLineItemViewModel> _visibleLineItems;
		private string _name;
		private WpProduct _product;
		private decimal _quantityTotal;
		private string _selectedGroupAttributeOption;
		private bool _shouldDisplayPriceInclusiveOfTax;
		private string _sku;
		private decimal _taxRate;
		private decimal _total;
		private bool _canApplyBulkEdit;
		private bool _isApplyBulkEditInProgress;
		private bool _isEditUnitPriceVisible;
		private IList<WholesaleLineItemViewModel> _bulkEditLineItems;
		private bool _isBulkEditMode;
		private decimal _bulkEditQuantity;
		private ObservableCollection<LineItemDiscountItemViewModel> _discountItems = new ObservableCollection<LineItemDiscountItemViewModel>();
		private decimal? _bulkEditUnitPrice;
		private bool _toShowBulkEditUnitPrice;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Resolves every service from the MvvmCross IoC container; the public constructor chains
		/// here first, so the services exist before any property that uses them is set.
		/// </summary>
		private WholesaleProductDetailsItemViewModel(bool canViewPrice)
		{
			_lineItemPriceExecutor = Mvx.IoCProvider.Resolve<ILineItemPriceExecutor>();
			_productIntegrity = Mvx.IoCProvider.Resolve<IProductIntegrityService>();
			_session = Mvx.IoCProvider.Resolve<ISessionService>();
			_settings = Mvx.IoCProvider.Resolve<ISettingsService>();
			_tax = Mvx.IoCProvider.Resolve<ITaxService>();
			_dialog = Mvx.IoCProvider.Resolve<IUserDialogs>();
			_lineItemDiscount = Mvx.IoCProvider.Resolve<ILineItemDiscountService>();
			_cart = Mvx.IoCProvider.Resolve<ICartService>();

			// CanViewPrice has no setter, so it is fixed here for the object's lifetime; when the
			// base reports IsDirectB2C it is false whatever the caller passes.
			CanViewPrice = !IsDirectB2C && canViewPrice;
		}

		/// <summary>
		/// The order of assignments matters: the attribute names, CurrencySymbol,
		/// ShouldDisplayPriceInclusiveOfTax and TaxRate must all be set before ToLineItems runs,
		/// because ToLineItems copies those property values into each new line item.
		/// </summary>
		public WholesaleProductDetailsItemViewModel(
			WpProduct product,
			int branchId,
			string currencySymbol,
			bool canViewPrice,
			string cartName) : this(canViewPrice)
		{
			GroupAttributeName = product.BulkVariationInput.RowAttributeName;
			LineItemAttributeName = product.BulkVariationInput.ColumnAttributeName;
			CartName = cartName;
			CurrencySymbol = currencySymbol;
			DisplayGroupAttributeName = GroupAttributeName.Humanize(LetterCasing.Title);
			ImageUrl = product.GetSmallThumbnailImageUrl();
			// Unit prices are editable only when prices may be seen and the current user also
			// holds the "edit_prices" permission.
			IsEditUnitPriceVisible = CanViewPrice && _session.CurrentUser.Can("edit_prices");
			Name = product.ProductDisplayName;
			Product = product;
			ShouldDisplayPriceInclusiveOfTax = _settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax;
			Sku = product.Sku;
			TaxRate = _tax.GetTaxRate(product.TaxClass);

			// Groups come first because UpdateLineItemGroupQuantityTotals and SelectLineItemGroup
			// both walk LineItemGroups.
			LineItemGroups = ToLineItemGroups(product, GroupAttributeName);

			LineItems = ToLineItems(product, branchId);

			// A second, separate call to ToLineItems, so these objects are distinct from LineItems
			// and only their IsSelected flags are used. Keeping the first of each AttributeOption
			// gives one entry per column option: colours Red and Blue across sizes S, M and L give
			// three entries (S, M, L).
			BulkEditLineItems = ToLineItems(product, branchId)
				.GroupBy(i => i.AttributeOption)
				.Select(l => l.First())
				.ToList();

			foreach (WholesaleLineItemViewModel lineItem in LineItems)
			{
				// Each line item's Quantity is watched through the base OnChanged helper. The line
				// is repriced unless its price was edited by hand, then group totals and overall
				// totals are recomputed. For example, quantities 2 at 5.00 and 1 at 3.00 give a
				// QuantityTotal of 3 and a Total of 13.00.
				OnChanged(
					lineItem,
					() => lineItem.Quantity,
					() =>
					{
						if (!lineItem.IsPriceEdited)
						{
							_lineItemPriceExecutor.UpdateProductPrice(lineItem, false);
						}

						UpdateLineItemGroupQuantityTotals();
						QuantityTotal = LineItems.Sum(b => b.Quantity);
						Total = LineItems.Sum(c => c.Quantity * c.ProductUnitPrice);
					});
			}

			// The collapsed view shows LineItemGroupColumnCount groups, so with 8 groups only the
			// first 6 are visible and show-more is offered.
			CanShowMore = LineItemGroups.Count > LineItemGroupColumnCount;
			// IsBulkEditMode is still false here, so select-all starts unavailable.
			CanSelectAll = IsBulkEditMode;
			VisibleLineItemGroups = LineItemGroups.Take(LineItemGroupColumnCount).ToList();

			// Starts in single-select mode with the first group chosen, which fills
			// VisibleLineItems.
			SelectLineItemGroup(LineItemGroups.FirstOrDefault());
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// The cart name feeds the cart document type used when bulk changes are applied, hence the
		/// command notification.
		/// </summary>
		public string CartName
		{
			get
			{
				return _cartName;
			}
			set
			{
				if (string.Equals(_cartName, value, StringComparison.Ordinal))
				{
					return;
				}

				_cartName = value;
				RaisePropertyChanged(() => ApplyBulkEditChangesCommand);
				RaisePropertyChanged(() => CartName);
			}
		}

		/// <summary>
		/// Derived value; the setters of IsAddToCartInProgress and QuantityTotal raise its change
		/// notification.
		/// </summary>
		public bool CanAddToCart
		{
			get
			{
				return !IsAddToCartInProgress && QuantityTotal > 0;
			}
		}

		public bool CanShowLess
		{
			get
			{
				return _canShowLess;
			}
			set
			{
				if (_canShowLess == value)
				{
					return;
				}

				_canShowLess = value;
				RaisePropertyChanged(() => CanShowLess);
			}
		}

		public bool CanShowMore
		{
			get
			{
				return _canShowMore;
			}
			set
			{
				if (_canShowMore == value)
				{
					return;
				}

				_canShowMore = value;
				RaisePropertyChanged(() => CanShowMore);
			}
		}

		public bool CanSelectAll
		{
			get
			{
				return _canSelectAll;
			}
			set
			{
				if (_canSelectAll == value)
				{
					return;
				}

				_canSelectAll = value;
				RaisePropertyChanged(() => CanSelectAll);
			}
		}

		public bool CanDeselectAll
		{
			get
			{
				return _canDeselectAll;
			}
			set
			{
				if (_canDeselectAll == value)
				{
					return;
				}

				_canDeselectAll = value;
				RaisePropertyChanged(() => CanDeselectAll);
			}
		}

		public string CurrencySymbol
		{
			get
			{
				return _currencySymbol;
			}
			set
			{
				if (string.Equals(_currencySymbol, value, StringComparison.Ordinal))
				{
					return;
				}

				_currencySymbol = value;
				RaisePropertyChanged(() => BulkEditCommand);
				RaisePropertyChanged(() => AddCommand);
				RaisePropertyChanged(() => CurrencySymbol);
			}
		}

		public string DisplayGroupAttributeName
		{
			get
			{
				return _displayGroupAttributeName;
			}
			set
			{
				if (string.Equals(_displayGroupAttributeName, value, StringComparison.Ordinal))
				{
					return;
				}

				_displayGroupAttributeName = value;
				RaisePropertyChanged(() => DisplayGroupAttributeName);
			}
		}

		public string GroupAttributeName
		{
			get
			{
				return _groupAttributeName;
			}
			set
			{
				if (string.Equals(_groupAttributeName, value, StringComparison.Ordinal))
				{
					return;
				}

				_groupAttributeName = value;
				RaisePropertyChanged(() => GroupAttributeName);
			}
		}

		/// <summary>
		/// Derived from ImageUrl, whose setter raises this notification.
		/// </summary>
		public bool HasImage
		{
			get
			{
				return !string.IsNullOrWhiteSpace(ImageUrl);
			}
		}

		public string ImageUrl
		{
			get
			{
				return _imageUrl;
			}
			set
			{
				if (string.Equals(_imageUrl, value, StringComparison.Ordinal))
				{
					return;
				}
				_imageUrl = value;
				RaisePropertyChanged(() => HasImage);
				RaisePropertyChanged(() => ImageUrl);
			}
		}

		public bool IsAddToCartInProgress
		{
			get
			{
				return _isAddToCartInProgress;
			}
			set
			{
				if (_isAddToCartInProgress == value)
				{
					return;
				}

				_isAddToCartInProgress = value;
				RaisePropertyChanged(() => CanAddToCart);
				RaisePropertyChanged(() => IsAddToCartInProgress);
			}
		}

		public string LineItemAttributeName
		{
			get
			{
				return _lineItemAttributeName;
			}
			set
			{
				if (string.Equals(_lineItemAttributeName, value, StringComparison.Ordinal))
				{
					return;
				}

				_lineItemAttributeName = value;
				RaisePropertyChanged(() => LineItemAttributeName);
			}
		}

		/// <summary>
		/// The number of groups shown while the group list is collapsed.
		/// </summary>
		public int LineItemGroupColumnCount
		{
			get
			{
				return 6;
			}
		}
		/// <summary>
		/// Three-state master checkbox for the column options: true when every bulk entry is
		/// selected in bulk mode, false when none are, and null for a partial selection. Only
		/// UpdateLineItemAttributeMasterState assigns it.
		/// </summary>
		public bool? IsAllLineItemAtrributesSelected
		{
			get
			{
				return _isAllLineItemAtrributesSelected;
			}
			set
			{
				if (IsAllLineItemAtrributesSelected == value)
				{
					return;
				}

				_isAllLineItemAtrributesSelected = value;
				RaisePropertyChanged(() => IsAllLineItemAtrributesSelected);
			}
		}

		/// <summary>
		/// Assigned only in the constructor; the group objects themselves are mutated afterwards
		/// through their IsSelected and QuantityTotal.
		/// </summary>
		private IList<WholesaleLineItemGroupItemViewModel> LineItemGroups
		{
			get
			{
				return _lineItemGroups;
			}
			set
			{
				if (Equals(LineItemGroups, value))
				{
					return;
				}

				_lineItemGroups = value;
				RaisePropertyChanged(() => SelectedGroupLineItemsCount);
				RaisePropertyChanged(() => CanApplyBulkEdit);
				RaisePropertyChanged(() => ApplyBulkEditChangesCommand);
				RaisePropertyChanged(() => SelectLineItemGroupCommand);
				RaisePropertyChanged(() => ShowLessCommand);
				RaisePropertyChanged(() => ShowMoreCommand);
				RaisePropertyChanged(() => SelectAllCommand);
				RaisePropertyChanged(() => DeselectAllCommand);
				RaisePropertyChanged(() => BulkEditCommand);
				RaisePropertyChanged(() => CancelBulkEditCommand);
				RaisePropertyChanged(() => LineItemGroups);
			}
		}

		public IList<WholesaleLineItemViewModel> LineItems
		{
			get
			{
				return _lineItems;
			}
			set
			{
				if (Equals(LineItems, value))
				{
					return;
				}

				_lineItems = value;
				RaisePropertyChanged(() => SelectLineItemGroupCommand);
				RaisePropertyChanged(() => ApplyBulkEditChangesCommand);
				RaisePropertyChanged(() => CancelBulkEditCommand);
				RaisePropertyChanged(() => LineItems);
			}
		}

		public IList<WholesaleLineItemGroupItemViewModel> VisibleLineItemGroups
		{
			get
			{
				return _visibleLineItemGroups;
			}
			set
			{
				if (Equals(VisibleLineItemGroups, value))
				{
					return;
				}

				_visibleLineItemGroups = value;
				RaisePropertyChanged(() => VisibleLineItemGroups);
			}
		}

		public IList<WholesaleLineItemViewModel> VisibleLineItems
		{
			get
			{
				return _visibleLineItems;
			}
			set
			{
				if (Equals(VisibleLineItems, value))
				{
					return;
				}

				_visibleLineItems = value;
				RaisePropertyChanged(() => VisibleLineItems);
			}
		}

		/// <summary>
		/// Counts the groups whose IsSelected is true. It is computed on each read, so it relies on
		/// UpdateBulkEditUIState to notify the view.
		/// </summary>
		public int SelectedGroupLineItemsCount
		{
			get
			{
				return LineItemGroups.Count(i => i.IsSelected);
			}
		}


		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				if (string.Equals(_name, value, StringComparison.Ordinal))
				{
					return;
				}

				_name = value;
				RaisePropertyChanged(() => Name);
			}
		}

		public WpProduct Product
		{
			get
			{
				return _product;
			}
			set
			{
				if (Equals(_product, value))
				{
					return;
				}

				_product = value;
				RaisePropertyChanged(() => Product);
			}
		}

		public decimal QuantityTotal
		{
			get
			{
				return _quantityTotal;
			}
			set
			{
				if (Equals(_quantityTotal, value))
				{
					return;
				}

				_quantityTotal = value;
				RaisePropertyChanged(() => CanAddToCart);
				RaisePropertyChanged(() => QuantityTotal);
			}
		}

		public string SelectedGroupAttributeOption
		{
			get
			{
				return _selectedGroupAttributeOption;
			}
			set
			{
				if (string.Equals(_selectedGroupAttributeOption, value, StringComparison.Ordinal))
				{
					return;
				}

				_selectedGroupAttributeOption = value;
				RaisePropertyChanged(() => SelectLineItemGroupCommand);
				RaisePropertyChanged(() => ApplyBulkEditChangesCommand);
				RaisePropertyChanged(() => CancelBulkEditCommand);
				RaisePropertyChanged(() => SelectedGroupAttributeOption);
			}
		}

		public bool ShouldDisplayPriceInclusiveOfTax
		{
			get
			{
				return _shouldDisplayPriceInclusiveOfTax;
			}
			set
			{
				if (_shouldDisplayPriceInclusiveOfTax == value)
				{
					return;
				}

				_shouldDisplayPriceInclusiveOfTax = value;
				RaisePropertyChanged(() => ApplyBulkEditChangesCommand);
				RaisePropertyChanged(() => ShouldDisplayPriceInclusiveOfTax);
			}
		}

		public string Sku
		{
			get
			{
				return _sku;
			}
			set
			{
				if (string.Equals(_sku, value, StringComparison.Ordinal))
				{
					return;
				}

				_sku = value;
				RaisePropertyChanged(() => Sku);
			}
		}

		/// <summary>
		/// Computed from Total and TaxRate through TaxUtil; the setters of both raise its
		/// notification.
		/// </summary>
		public decimal TaxInclusiveTotal
		{
			get
			{
				return TaxUtil.GetTaxInclusivePrice(Total, TaxRate);
			}
		}

		public decimal TaxRate
		{
			get
			{
				return _taxRate;
			}
			set
			{
				if (Equals(_taxRate, value))
				{
					return;
				}

				_taxRate = value;
				RaisePropertyChanged(() => TaxInclusiveTotal);
				RaisePropertyChanged(() => ApplyBulkEditChangesCommand);
				RaisePropertyChanged(() => TaxRate);
			}
		}

		public decimal Total
		{
			get
			{
				return _total;
			}
			set
			{
				if (Equals(_total, value))
				{
					return;
				}

				_total = value;
				RaisePropertyChanged(() => TaxInclusiveTotal);
				RaisePropertyChanged(() => Total);
			}
		}

		/// <summary>
		/// A new command object is returned on every read, so any property raising this name makes
		/// the view bind a fresh instance.
		/// </summary>
		public ICommand SelectLineItemGroupCommand
		{
			get
			{
				return new Command<WholesaleLineItemGroupItemViewModel>(SelectLineItemGroup);
			}
		}

		public ICommand ShowLessCommand
		{
			get
			{
				return new Command(ShowLess);
			}
		}

		public ICommand ShowMoreCommand
		{
			get
			{
				return new Command(ShowMore);
			}
		}

		/// <summary>
		/// All four conditions must hold. With a bulk quantity of 0, applying stays disabled even
		/// when groups and options are ticked.
		/// </summary>
		public bool CanApplyBulkEdit
		{
			get
			{
				return !IsApplyBulkEditInProgress && BulkEditQuantity > 0 && SelectedBulkEditLineItemsCount > 0 && SelectedGroupLineItemsCount > 0;
			}
		}

		public bool IsApplyBulkEditInProgress
		{
			get
			{
				return _isApplyBulkEditInProgress;
			}
			set
			{
				if (_isApplyBulkEditInProgress == value)
				{
					return;
				}

				_isApplyBulkEditInProgress = value;
				RaisePropertyChanged(() => CanApplyBulkEdit);
				RaisePropertyChanged(() => ApplyBulkEditChangesCommand);
				RaisePropertyChanged(() => IsApplyBulkEditInProgress);
			}
		}

		public bool IsEditUnitPriceVisible
		{
			get
			{
				return _isEditUnitPriceVisible;
			}
			set
			{
				if (_isEditUnitPriceVisible == value)
				{
					return;
				}

				_isEditUnitPriceVisible = value;
				RaisePropertyChanged(() => EditUnitPriceCommand);
				RaisePropertyChanged(() => ApplyBulkEditChangesCommand);
				RaisePropertyChanged(() => IsEditUnitPriceVisible);
			}
		}

		public IList<WholesaleLineItemViewModel> BulkEditLineItems
		{
			get
			{
				return _bulkEditLineItems;
			}
			set
			{
				if (Equals(BulkEditLineItems, value))
				{
					return;
				}

				_bulkEditLineItems = value;
				RaisePropertyChanged(() => SelectedBulkEditLineItemsCount);
				RaisePropertyChanged(() => CanApplyBulkEdit);
				RaisePropertyChanged(() => ApplyBulkEditChangesCommand);
				RaisePropertyChanged(() => BulkEditCommand);
				RaisePropertyChanged(() => CancelBulkEditCommand);
				RaisePropertyChanged(() => BulkEditLineItems);
			}
		}

		public int SelectedBulkEditLineItemsCount
		{
			get
			{
				return BulkEditLineItems.Count(i => i.IsSelected);
			}
		}

		public ObservableCollection<LineItemDiscountItemViewModel> DiscountItems
		{
			get
			{
				return _discountItems;
			}
			set
			{
				if (Equals(DiscountItems, value))
				{
					return;
				}
				_discountItems = value;

				RaisePropertyChanged(() => ApplyBulkEditChangesCommand);
				RaisePropertyChanged(() => AddCommand);
				RaisePropertyChanged(() => DeleteCommand);
				RaisePropertyChanged(() => DiscountItems);
			}
		}

		public bool IsBulkEditMode
		{
			get
			{
				return _isBulkEditMode;
			}
			set
			{
				if (_isBulkEditMode == value)
				{
					return;
				}
				_isBulkEditMode = value;

				RaisePropertyChanged(() => SelectLineItemGroupCommand);
				RaisePropertyChanged(() => ShowLessCommand);
				RaisePropertyChanged(() => ShowMoreCommand);
				RaisePropertyChanged(() => SelectAllCommand);
				RaisePropertyChanged(() => DeselectAllCommand);
				RaisePropertyChanged(() => BulkEditCommand);
				RaisePropertyChanged(() => ApplyBulkEditChangesCommand);
				RaisePropertyChanged(() => CancelBulkEditCommand);
				RaisePropertyChanged(() => IsBulkEditMode);
			}
		}

		public decimal BulkEditQuantity
		{
			get
			{
				return _bulkEditQuantity;
			}
			set
			{
				if (_bulkEditQuantity == value)
				{
					return;
				}

				_bulkEditQuantity = value;

				RaisePropertyChanged(() => CanApplyBulkEdit);
				RaisePropertyChanged(() => ApplyBulkEditChangesCommand);
				RaisePropertyChanged(() => DecreaseBulkEditQuantityCommand);
				RaisePropertyChanged(() => IncreaseBulkEditQuantityCommand);
				RaisePropertyChanged(() => BulkEditQuantity);
			}
		}

		/// <summary>
		/// Null means no unit price was entered, in which case ApplyBulkEditChanges falls back to
		/// each line item's own regular price.
		/// </summary>
		public decimal? BulkEditUnitPrice
		{
			get
			{
				return _bulkEditUnitPrice;
			}
			set
			{
				if (Equals(BulkEditUnitPrice, value))
				{
					return;
				}

				_bulkEditUnitPrice = value;
				RaisePropertyChanged(() => ApplyBulkEditChangesCommand);
				RaisePropertyChanged(() => IsEditingBulkEditUnitPriceEventCommand);
				RaisePropertyChanged(() => BulkEditUnitPrice);
			}
		}

		public bool ToShowBulkEditUnitPrice
		{
			get
			{
				return _toShowBulkEditUnitPrice;
			}
			set
			{
				if (_toShowBulkEditUnitPrice == value)
				{
					return;
				}

				_toShowBulkEditUnitPrice = value;
				RaisePropertyChanged(() => ToShowBulkEditUnitPrice);
			}
		}

		/// <summary>
		/// Can-execute follows IsEditUnitPriceVisible, which is why that setter raises this
		/// command's name.
		/// </summary>
		public ICommand EditUnitPriceCommand
		{
			get
			{
				return new Command<WholesaleLineItemViewModel>(
					async (lineItem) =>
					{
						await EditPriceRequestAsync(lineItem);
					},
					_ => IsEditUnitPriceVisible);
			}
		}

		public ICommand SelectAllCommand
		{
			get
			{
				return new Command(SelectAll);
			}
		}

		public ICommand DeselectAllCommand
		{
			get
			{
				return new Command(DeselectAll);
			}
		}

		public ICommand BulkEditCommand
		{
			get
			{
				return new Command(BulkEdit);
			}
		}

		/// <summary>
		/// Asks for confirmation before resetting; see ResetBulkEditAsync.
		/// </summary>
		public ICommand ResetBulkEditCommand
		{
			get
			{
				return new Command(async () => { await ResetBulkEditAsync(); });
			}
		}

		/// <summary>
		/// Can-execute is CanApplyBulkEdit, so every setter feeding that value also raises this
		/// command.
		/// </summary>
		public ICommand ApplyBulkEditChangesCommand
		{
			get
			{
				return new Command(
					() =>
					{
						ApplyBulkEditChanges();
					},
					() => CanApplyBulkEdit);
			}
		}

		public ICommand CancelBulkEditCommand
		{
			get
			{
				return new Command(CancelBulkEdit);
			}
		}

		public ICommand DecreaseBulkEditQuantityCommand
		{
			get
			{
				return new Command(() =>
				{
					DecreaseBulkEditQuantity();
				});
			}
		}

		public ICommand IncreaseBulkEditQuantityCommand
		{
			get
			{
				return new Command(() =>
				{
					IncreaseBulkEditQuantity();
				});
			}
		}

		public ICommand AddCommand
		{
			get
			{
				return new Command<LineItemDiscountItemViewModel>((item) => { AddDiscountItem(item); });
			}
		}

		public ICommand DeleteCommand
		{
			get
			{
				return new Command<LineItemDiscountItemViewModel>((item) => { DeleteDiscountItem(item); });
			}
		}

		/// <summary>
		/// Receives whether the bulk unit price field is being edited; see
		/// IsEditingBulkEditUnitPriceEvent.
		/// </summary>
		public ICommand IsEditingBulkEditUnitPriceEventCommand
		{
			get
			{
				return new Command<bool>((value) =>
				{
					IsEditingBulkEditUnitPriceEvent(value);
				});
			}
		}

		public bool CanViewPrice { get; }

		#endregion Properties

		#region Methods

		/// <summary>
		/// Groups the variations by their value of the group attribute, using the first non-blank
		/// variation thumbnail as each group's image. It then reorders the groups to follow the
		/// product's own option list. A group whose option is missing from that list is dropped,
		/// and an option with no variations yields no group.
		/// </summary>
		private List<WholesaleLineItemGroupItemViewModel> ToLineItemGroups(WpProduct product, string groupAttributeName)
		{
			List<WholesaleLineItemGroupItemViewModel> lineItemGroupsInitial = product.Variations
				.GroupBy(variation => variation.GetAttributeOption(groupAttributeName))
				.Select(
					group => new WholesaleLineItemGroupItemViewModel
					{
						GroupAttributeOption = group.Key,
						ImageUrl = group
							.Select(variation => variation.GetSmallThumbnailImageUrl())
							.FirstOrDefault(url => !string.IsNullOrWhiteSpace(url)),
					})
				.ToList();

			var lineItemGroups = new List<WholesaleLineItemGroupItemViewModel>();
			foreach (string groupAttributeOption in product.GetAttributeOptions(groupAttributeName))
			{
				WholesaleLineItemGroupItemViewModel lineItemGroup = lineItemGroupsInitial.FirstOrDefault(g => g.GroupAttributeOption == groupAttributeOption);

				if (lineItemGroup != null)
				{
					lineItemGroups.Add(lineItemGroup);
				}
			}

			return lineItemGroups;
		}

		/// <summary>
		/// Builds one line item per visible variation (variations with ToHide are skipped), copying
		/// prices, tax and display settings from this view model. A missing regular price becomes
		/// 0.
		/// </summary>
		private List<WholesaleLineItemViewModel> ToLineItems(WpProduct product, int branchId)
		{
			List<WholesaleLineItemViewModel> lineItemsInitial = product.Variations
				.Where(variation => !variation.ToHide)
				.Select(
					variation => new WholesaleLineItemViewModel(_productIntegrity, _settings)
					{
						AttributeOption = variation.GetAttributeOption(LineItemAttributeName),
						CurrencySymbol = CurrencySymbol,
						DisplayAttributeName = LineItemAttributeName.Humanize(LetterCasing.Title),
						GroupAttributeOption = variation.GetAttributeOption(GroupAttributeName),
						Product = product,
						ProductRegularPrice = variation.RegularPrice ?? 0,
						ProductUnitPrice = variation.EffectivePrice,
						SelectedVariation = variation,
						ShouldDisplayPriceInclusiveOfTax = ShouldDisplayPriceInclusiveOfTax,
						StockQuantity = ToStockQuantityItemViewModel(variation, branchId),
						TaxClass = product.TaxClass,
						TaxRate = TaxRate,
						ShowBaseUnitPrice = _settings.CloudSettings.SettingsCatalog.ShowBaseUnitPrice,
						Discounts = variation.Discounts
					})
				.ToList();

			// Orders the items row by row in the product's option order: with groups Red, Blue and
			// options S, M, the result is Red/S, Red/M, Blue/S, Blue/M. Combinations with no
			// variation are skipped. When two variations share both options, FirstOrDefault keeps
			// only the first.
			var lineItems = new List<WholesaleLineItemViewModel>();
			foreach (string groupAttributeOption in product.GetAttributeOptions(GroupAttributeName))
			{
				foreach (string lineItemAttributeOption in product.GetAttributeOptions(LineItemAttributeName))
				{
					WholesaleLineItemViewModel lineItem = lineItemsInitial.FirstOrDefault(i => i.GroupAttributeOption == groupAttributeOption && i.AttributeOption == lineItemAttributeOption);

					if (lineItem != null)
					{
						lineItems.Add(lineItem);
					}
				}
			}

			return lineItems;
		}

		/// <summary>
		/// Recomputes each group's QuantityTotal from the line items carrying that group's option.
		/// It is called from every quantity change, so the cost is groups times line items per
		/// change.
		/// </summary>
		private void UpdateLineItemGroupQuantityTotals()
		{
			foreach (WholesaleLineItemGroupItemViewModel lineItemGroup in LineItemGroups)
			{
				List<WholesaleLineItemViewModel> lineItems = LineItems.Where(lineItem => lineItem.GroupAttributeOption == lineItemGroup.GroupAttributeOption).ToList();
				lineItemGroup.QuantityTotal = lineItems.Sum(lineItem => lineItem.Quantity);
			}
		}

		/// <summary>
		/// Wraps the branch-specific sellable and physical stock for the variation, honouring the
		/// catalog setting on sharing inventory between branches.
		/// </summary>
		private StockQuantityItemViewModel ToStockQuantityItemViewModel(WpVariation variation, int branchId)
		{
			return new StockQuantityItemViewModel(
				_productIntegrity.GetSellableAndPhysicalStockQuantityBasedOnBranchId(variation, branchId, _settings.CloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering),
				variation.BackordersAllowed,
				true,
				false,
				false,
				_session,
				_settings);
		}

		/// <summary>
		/// Behaves in two ways. In bulk edit mode a tap toggles the tapped group, and
		/// SelectedGroupAttributeOption follows the most recently selected group. Outside bulk mode
		/// exactly one group is selected, and VisibleLineItems is narrowed to that group's items.
		/// </summary>
		private void SelectLineItemGroup(WholesaleLineItemGroupItemViewModel lineItemGroup)
		{
			if (IsBulkEditMode)
			{
				lineItemGroup.IsSelected = !lineItemGroup.IsSelected;

				SelectedGroupAttributeOption = lineItemGroup.IsSelected
					? lineItemGroup?.GroupAttributeOption
					: SelectedGroupAttributeOption;

				// Select-all is withdrawn only once every group is selected; deselecting any one
				// group brings it back.
				if (lineItemGroup.IsSelected)
				{
					if (LineItemGroups.All(i => i.IsSelected))
					{
						CanSelectAll = false;
						CanDeselectAll = IsBulkEditMode;
					}
				}

				if (!lineItemGroup.IsSelected)
				{
					CanSelectAll = IsBulkEditMode;
					CanDeselectAll = false;
				}

				// Selection counts changed, so the apply button state must be re-evaluated.
				UpdateBulkEditUIState();
				return;
			}

			// Single-select path: a null group clears the selected option.
			SelectedGroupAttributeOption = lineItemGroup?.GroupAttributeOption;

			foreach (WholesaleLineItemGroupItemViewModel lineItemGroupItem in LineItemGroups)
			{
				lineItemGroupItem.IsSelected = lineItemGroupItem == lineItemGroup;
			}

			VisibleLineItems = LineItems
				.Where(lineItem => lineItem.GroupAttributeOption == lineItemGroup.GroupAttributeOption)
				.ToList();
		}

		/// <summary>
		/// Collapses the list back to the first six groups; show-more is offered again only in bulk
		/// mode.
		/// </summary>
		private void ShowLess()
		{
			CanShowLess = false;
			CanShowMore = IsBulkEditMode;
			VisibleLineItemGroups = LineItemGroups.Take(LineItemGroupColumnCount).ToList();
		}

		/// <summary>
		/// Expands the list to all groups; show-less is offered only in bulk mode.
		/// </summary>
		private void ShowMore()
		{
			CanShowLess = IsBulkEditMode;
			CanShowMore = false;
			VisibleLineItemGroups = LineItemGroups;
		}

		private void SelectAll()
		{
			ChangeAllLineItemGroupsSelection(true);
		}

		private void DeselectAll()
		{
			ChangeAllLineItemGroupsSelection(false);
		}

		/// <summary>
		/// Toggles the mode. In both directions it selects every group and every bulk column
		/// option, then rebuilds the discount list with its single starting row.
		/// </summary>
		private void BulkEdit()
		{
			IsBulkEditMode = !IsBulkEditMode;
			ChangeLineItemAndGroupsSelectionState(true);
			InitializeDiscountItems();
		}

		/// <summary>
		/// Rebuilds DiscountItems from a one-entry list holding a percentage discount with its
		/// default value. Row 0 shows the unit price and cannot be deleted; any later rows could be
		/// deleted. The bulk unit price field is hidden again.
		/// </summary>
		private void InitializeDiscountItems()
		{
			ToShowBulkEditUnitPrice = false;
			List<LineItemDiscountItemViewModel> discountItems = new List<LineItemDiscountItemViewModel>();
			List<Discount> discounts = new List<Discount>();

			Discount noneDiscount = new Discount { Type = "percentage" };

			discounts.Add(noneDiscount);

			for (int i = 0; i < discounts.Count; i++)
			{
				Discount discount = discounts[i];
				// A null type falls back to percentage. Only percentage discounts keep their
				// value; other types start at 0.
				string discountType = discount.Type ?? "percentage";
				decimal discountValue = discount.Value;

				LineItemDiscountItemViewModel item = new LineItemDiscountItemViewModel
				{
					CanAdd = true,
					CurrencySymbol = CurrencySymbol,
					DiscountType = discountType,
					DiscountValue = discountType == "percentage" ? discountValue : 0
				};

				if (i == 0)
				{
					item.ToShowUnitPrice = true;
				}
				else
				{
					item.CanDelete = true;
				}

				discountItems.Add(item);
			}

			// The whole collection is replaced rather than edited in place, so the DiscountItems
			// setter fires and bound command states refresh.
			DiscountItems = discountItems.ToObservableCollection();
		}

		/// <summary>
		/// Clears the quantity and empties the discount list, then recomputes the master checkbox
		/// and the counts the apply button depends on.
		/// </summary>
		private void ResetAllBulkEditInformation()
		{
			BulkEditQuantity = 0;
			DiscountItems = new ObservableCollection<LineItemDiscountItemViewModel>();
			UpdateLineItemAttributeMasterState();
			UpdateBulkEditUIState();
		}

		/// <summary>
		/// Uses the Acr.UserDialogs confirm dialog; if the user declines, nothing changes.
		/// </summary>
		private async Task ResetBulkEditAsync()
		{
			bool shouldResetBulkEdit = await _dialog.ConfirmAsync(AppResource.ResetBulkEditMessage, AppResource.ResetBulkEditTitle);
			if (!shouldResetBulkEdit)
			{
				return;
			}

			// The order matters. Everything is reselected first, then ResetAllBulkEditInformation
			// empties the discounts, and InitializeDiscountItems puts the starting row back.
			ChangeLineItemAndGroupsSelectionState(true);
			ResetAllBulkEditInformation();
			InitializeDiscountItems();
		}

		/// <summary>
		/// Bulk mode is switched off before SelectLineItemGroup runs, so that call takes the
		/// single-select path and restores VisibleLineItems for the first group.
		/// </summary>
		private void CancelBulkEdit()
		{
			IsBulkEditMode = false;
			ChangeAllLineItemsSelection(false);
			ResetAllBulkEditInformation();
			SelectLineItemGroup(LineItemGroups.FirstOrDefault());
		}

		/// <summary>
		/// The quantity moves in steps of 1 and never drops below 0.
		/// </summary>
		private void DecreaseBulkEditQuantity()
		{
			if (BulkEditQuantity > 0)
			{
				BulkEditQuantity -= 1;
			}
		}

		private void IncreaseBulkEditQuantity()
		{
			BulkEditQuantity += 1;
		}

		private void ChangeLineItemAndGroupsSelectionState(bool isSelected)
		{
			ChangeAllLineItemGroupsSelection(isSelected);
			ChangeAllLineItemsSelection(isSelected);
		}

		/// <summary>
		/// Sets IsSelected on every group. Deselect-all is offered only in bulk mode after
		/// selecting all, and select-all only in bulk mode after clearing.
		/// </summary>
		public void ChangeAllLineItemGroupsSelection(bool isSelected)
		{
			foreach (WholesaleLineItemGroupItemViewModel lineItemGroup in LineItemGroups)
			{
				lineItemGroup.IsSelected = isSelected;
			}

			if (isSelected)
			{
				CanSelectAll = false;
				CanDeselectAll = IsBulkEditMode;
				return;

			}
			CanSelectAll = IsBulkEditMode;
			CanDeselectAll = false;
		}

		/// <summary>
		/// Touches only the deduplicated BulkEditLineItems, not the grid's LineItems.
		/// </summary>
		public void ChangeAllLineItemsSelection(bool isSelected)
		{
			foreach (WholesaleLineItemViewModel i in BulkEditLineItems)
			{
				i.IsSelected = isSelected;
			}
			UpdateBulkEditUIState();
		}

		/// <summary>
		/// When BulkEditLineItems is empty, All returns true, so the master state becomes
		/// IsBulkEditMode.
		/// </summary>
		public void UpdateLineItemAttributeMasterState()
		{
			if (BulkEditLineItems.All(i => i.IsSelected))
			{
				IsAllLineItemAtrributesSelected = IsBulkEditMode;
			}
			else if (BulkEditLineItems.All(i => !i.IsSelected))
			{
				IsAllLineItemAtrributesSelected = false;
			}
			else
			{
				IsAllLineItemAtrributesSelected = null;
			}
			UpdateBulkEditUIState();
		}

		/// <summary>
		/// Applies the bulk form to the grid, then returns the page to normal single-select mode.
		/// </summary>
		private void ApplyBulkEditChanges()
		{
			// The in-progress flag is taken from the mode while bulk mode is still on; leaving the
			// mode straight after refreshes every command bound to it.
			IsApplyBulkEditInProgress = IsBulkEditMode;
			IsBulkEditMode = false;

			// This query is lazy and is re-run on each Contains call inside the loop below.
			IEnumerable<string> selectedAttributes = BulkEditLineItems
				.Where(i => i.IsSelected)
				.Select(a => a.AttributeOption);

			// A typed unit price is used only when the user may edit unit prices.
			decimal? unitPrice = IsEditUnitPriceVisible ? BulkEditUnitPrice : null;

			foreach (WholesaleLineItemGroupItemViewModel group in LineItemGroups)
			{
				if (group.IsSelected)
				{
					// Targets the intersection of selected groups and selected column options.
					// With Red and Blue ticked and sizes S and L ticked, up to four line items
					// change.
					List<WholesaleLineItemViewModel> lineItems = LineItems
						.Where(lineItem => lineItem.GroupAttributeOption == group.GroupAttributeOption && selectedAttributes.Contains(lineItem.AttributeOption))
						.ToList();

					if (!lineItems.IsNullOrEmpty())
					{
						foreach (WholesaleLineItemViewModel lineItem in lineItems)
						{
							// Setting Quantity fires the OnChanged callback from the constructor,
							// which reprices unedited lines and recomputes the totals before the
							// price logic below runs.
							lineItem.Quantity = BulkEditQuantity;

							if (DiscountItems.Count > 0 && IsEditUnitPriceVisible)
							{
								_lineItemPriceExecutor.UpdateProductPrice(lineItem, false);

								IList<Discount> newDiscounts = _lineItemDiscount.ConvertItemViewModelsToDiscounts(DiscountItems, ShouldDisplayPriceInclusiveOfTax, TaxRate);
								lineItem.Discounts = newDiscounts;
								foreach (Discount discount in lineItem.Discounts)
								{
									// Each pass overwrites the flag, so after the loop it reflects
									// only the last discount in the list.
									lineItem.IsPriceEdited = discount.Value != decimal.Zero;
								}

								// An explicit unit price always marks the line as price-edited,
								// whatever the discounts hold.
								if (unitPrice.HasValue)
								{
									lineItem.IsPriceEdited = true;
								}

								// The discounts are applied to the typed unit price, or to the
								// line's regular price when none was typed, taking tax display and
								// the tax rate into account.
								decimal discountedNewPrice = _lineItemDiscount.GetDiscountedNewPrice(DiscountItems.ToList(), unitPrice ?? lineItem.ProductRegularPrice, lineItem.Product, ShouldDisplayPriceInclusiveOfTax, TaxRate);
								lineItem.Status = _lineItemPriceExecutor.GetStatusForLineItem(lineItem.SelectedVariation, discountedNewPrice, _cart.GetCartDocumentType(CartName), lineItem.IsPriceEdited, lineItem);
								// Approval is flagged only when the executor returns
								// PendingApproval for this price and cart document type.
								lineItem.IsPriceApprovalNeeded = lineItem.Status == LineItemStatus.PendingApproval;

								lineItem.ProductRegularPrice = unitPrice ?? lineItem.ProductRegularPrice;
								lineItem.ProductUnitPrice = discountedNewPrice;
								// The base unit price divides by the variation's conversion rate,
								// defaulting to 1. A unit price of 12 with a conversion rate of 6
								// gives 2.
								lineItem.ProductBaseUnitPrice = lineItem.ProductUnitPrice / (lineItem.SelectedVariation?.ConversionRate ?? 1);
							}
							else if (DiscountItems.Count == 0 && IsEditUnitPriceVisible)
							{
								_lineItemPriceExecutor.ResetPrice(lineItem);
							}
						}
					}
				}
			}

			// Recomputed here because the quantity callbacks summed the totals before the prices
			// above were changed.
			Total = LineItems.Sum(c => c.Quantity * c.ProductUnitPrice);
			IsApplyBulkEditInProgress = false;
			ResetAllBulkEditInformation();
			ChangeAllLineItemsSelection(false);
			// Bulk mode is already off, so this restores single selection of the first group and
			// its visible line items.
			SelectLineItemGroup(LineItemGroups.FirstOrDefault());

			// Raised explicitly so the add-to-cart button reflects the new quantities even when
			// QuantityTotal did not change.
			RaisePropertyChanged(() => CanAddToCart);
		}

		/// <summary>
		/// Raises notifications for the computed counts and CanApplyBulkEdit, which have no setters
		/// of their own.
		/// </summary>
		private void UpdateBulkEditUIState()
		{
			RaisePropertyChanged(() => SelectedGroupLineItemsCount);
			RaisePropertyChanged(() => SelectedBulkEditLineItemsCount);
			RaisePropertyChanged(() => CanApplyBulkEdit);
		}

		/// <summary>
		/// Copies a grid line item into a cart line. The product id is the variation's id, and the
		/// display name joins the product name with both options, e.g. "Shirt - Red, S". A missing
		/// variation weight becomes 0, and the user id comes from the selected customer when there
		/// is one.
		/// </summary>
		public CartLineItem ToCartLineItem(WholesaleLineItemViewModel lineItem)
		{
			CartLineItem cartLineItem = new CartLineItem();

			cartLineItem.Discounts = lineItem.Discounts;
			cartLineItem.ImageUrl = lineItem.SelectedVariation.GetSmallThumbnailImageUrl();
			cartLineItem.IsPriceEdited = lineItem.IsPriceEdited;
			cartLineItem.Quantity = lineItem.Quantity;
			cartLineItem.Product = lineItem.Product;
			// The option list saved on the cart line comes from the product attribute whose name
			// matches GroupAttributeName; it is null when no such attribute exists.
			WpProductAttribute attribute = lineItem.Product.Attributes
				.Where(productAttribute => productAttribute.Name == GroupAttributeName)
				.FirstOrDefault();
			cartLineItem.ProductAttributeOptions = attribute?.Options;
			cartLineItem.ProductAttributeOptionName = DisplayGroupAttributeName;
			cartLineItem.ProductDisplayName = $"{lineItem.Product.ProductDisplayName} - {lineItem.GroupAttributeOption},"
				+ $" {lineItem.AttributeOption}";
			cartLineItem.ProductId = lineItem.SelectedVariation.Id;
			cartLineItem.ProductRegularPrice = lineItem.ProductRegularPrice;
			cartLineItem.ProductSelectedAttributeOption = lineItem.GroupAttributeOption;
			cartLineItem.ProductSku = lineItem.Product.Sku;
			cartLineItem.ProductUnitPrice = lineItem.ProductUnitPrice;
			cartLineItem.TaxClass = lineItem.TaxClass;
			cartLineItem.TaxRate = TaxRate;
			cartLineItem.UserId = _session.SelectedCustomer?.Id;
			cartLineItem.Weight = lineItem.SelectedVariation.Weight ?? 0;
			cartLineItem.Status = lineItem.Status;

			return cartLineItem;
		}

		/// <summary>
		/// Inserts a new deletable percentage row just after the tapped row. If the row is not in
		/// the list, IndexOf returns -1 and the new row goes first.
		/// </summary>
		private void AddDiscountItem(LineItemDiscountItemViewModel discountItem)
		{
			int index = DiscountItems.IndexOf(discountItem);

			LineItemDiscountItemViewModel item = new LineItemDiscountItemViewModel
			{
				CanAdd = true,
				CanDelete = true,
				CurrencySymbol = CurrencySymbol,
				DiscountType = "percentage",
			};

			DiscountItems.Insert(index + 1, item);
		}

		private void DeleteDiscountItem(LineItemDiscountItemViewModel discountItem)
		{
			// The boolean result of Remove is discarded; removing a row that is not present
			// changes nothing.
			_ = DiscountItems.Remove(discountItem);
		}

		private async Task EditPriceRequestAsync(WholesaleLineItemViewModel lineItem)
		{
			// Passes the cart name and its document type to the executor's price edit flow, run
			// through the base class's EnsureSingleNavigationAsync.
			await EnsureSingleNavigationAsync(async () => { await _lineItemPriceExecutor.EditPriceRequestAsync(lineItem, CartName, _cart.GetCartDocumentType(CartName)); });
		}

		/// <summary>
		/// The bulk unit price field stays visible while it is being edited, or afterwards when it
		/// already holds a value.
		/// </summary>
		private void IsEditingBulkEditUnitPriceEvent(bool value)
		{
			ToShowBulkEditUnitPrice = value || BulkEditUnitPrice.HasValue;
		}
		#endregion Methods
	}
}
