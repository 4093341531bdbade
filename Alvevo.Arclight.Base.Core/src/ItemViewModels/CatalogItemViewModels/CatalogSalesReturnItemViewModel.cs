/*
 * Holds one product row of a sales-return catalog as a bindable view model, and turns it into a
 * cart line item. The constructor takes its services, copies product fields, then branches on the
 * validation mode. DocumentBinding hides unit-of-measure quantity and enables adding.
 * NoneWithPrice loads tax and currency data, allows price editing and listens for price-change
 * messages about this product. Choosing an attribute option changes the selected variation, and a
 * change hook then refreshes the image, weight and price through the price executor. Most derived
 * properties are computed on each read, so each setter raises change notices for every property
 * that reads its value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels
{
	/// <summary>
	/// One line item per product. Its state is read by the price executor, the product manager and
	/// the cart icon helper, and it is passed to them as ILineItemViewModel.
	/// </summary>
	public class CatalogSalesReturnItemViewModel : BasePriceItemViewModel, IProductCatalogItem, ILineItemViewModel, IAddToCartContainer, IBoCatalogItemViewModel
	{
		/// <summary>
		/// Fixed at construction. It selects the constructor branch and the cart Mode used by
		/// ToCartItem.
		/// </summary>
		private readonly SalesReturnValidationMode _mode;
		private readonly ICartService _cart;
		/// <summary>
		/// May be null, in which case CartName falls back to "SalesReturn".
		/// </summary>
		private readonly string _cartName;

		#region Properties
		/// <summary>
		/// The message key is the prefix plus the product id, so each item receives only the price
		/// edits for its own product. For example, product id 42 gives
		/// "LineItemPriceEditedPrefix42". It reads Product, so it needs Product to be set.
		/// </summary>
		protected string PriceChangeMessage => "LineItemPriceEditedPrefix" + Product.Id.ToString();

		private IProductIntegrityService _productIntegrity;
		protected IProductIntegrityService ProductIntegrity
		{
			get => _productIntegrity;
			// Every property that calls into ProductIntegrity is computed on read, so replacing
			// the service raises all of them at once.
			set
			{
				if (Equals(_productIntegrity, value))
				{
					return;
				}

				_productIntegrity = value;

				RaisePropertyChanged(() => DefaultDiscountPercentage);
				RaisePropertyChanged(() => ProductDiscountPercentage);
				RaisePropertyChanged(() => IsProductDiscounted);
				RaisePropertyChanged(() => DiscountText);
				RaisePropertyChanged(() => SelectedVariation);
				RaisePropertyChanged(() => IsProductBaseUnitPriceVisible);
				RaisePropertyChanged(() => ProductVolume);
				RaisePropertyChanged(() => SelectedVariationId);
				RaisePropertyChanged(() => ProductIntegrity);
			}
		}

		protected ITaxService Tax { get; }
		protected ISessionService Session { get; }
		protected IProductManagerService ProductManager { get; }

		/// <summary>
		/// Starts at 0. Both null and 0 mean no composite discount, which makes
		/// ProductDiscountPercentage fall back to DefaultDiscountPercentage.
		/// </summary>
		private decimal? _compositeDiscountPercentage = 0;
		public decimal? CompositeDiscountPercentage
		{
			get => _compositeDiscountPercentage;
			set
			{
				if (CompositeDiscountPercentage == value)
				{
					return;
				}

				_compositeDiscountPercentage = value;

				RaisePropertyChanged(() => IsProductDiscounted);
				RaisePropertyChanged(() => ProductDiscountPercentage);
				RaisePropertyChanged(() => DiscountText);
				RaisePropertyChanged(() => CompositeDiscountPercentage);
			}
		}

		private bool _isPurchaseLimitApprovalNeeded;
		public bool IsPurchaseLimitApprovalNeeded
		{
			get => _isPurchaseLimitApprovalNeeded;
			set
			{
				if (_isPurchaseLimitApprovalNeeded == value)
				{
					return;
				}

				_isPurchaseLimitApprovalNeeded = value;
				RaisePropertyChanged(() => IsPurchaseLimitApprovalNeeded);
			}
		}

		private bool _isPriceApprovalNeeded;
		public bool IsPriceApprovalNeeded
		{
			get => _isPriceApprovalNeeded;
			set
			{
				if (_isPriceApprovalNeeded == value)
				{
					return;
				}

				_isPriceApprovalNeeded = value;
				RaisePropertyChanged(() => IsPriceApprovalNeeded);
			}
		}

		private bool _isPartOfMixedSkuGroup;
		public bool IsPartOfMixedSkuGroup
		{
			get => _isPartOfMixedSkuGroup;
			set
			{
				if (_isPartOfMixedSkuGroup == value)
				{
					return;
				}

				_isPartOfMixedSkuGroup = value;
				RaisePropertyChanged(() => IsPartOfMixedSkuGroup);
			}
		}

		/// <summary>
		/// Get-only, so it can be assigned only in the constructor. Only the NoneWithPrice branch
		/// sets it; otherwise it stays false.
		/// </summary>
		public virtual bool ShouldDisplayPriceInclusiveOfTax { get; }

		private string _taxClass;
		public string TaxClass
		{
			get => _taxClass;
			set
			{
				if (string.Equals(_taxClass, value, StringComparison.Ordinal))
				{
					return;
				}

				_taxClass = value;
				RaisePropertyChanged(() => TaxClass);
			}
		}

		private string _taxName;
		public string TaxName
		{
			get => _taxName;
			set
			{
				if (string.Equals(_taxName, value, StringComparison.Ordinal))
				{
					return;
				}

				_taxName = value;
				RaisePropertyChanged(() => TaxName);
			}
		}

		private decimal _taxRate;
		public decimal TaxRate
		{
			get => _taxRate;
			set
			{
				if (decimal.Equals(_taxRate, value))
				{
					return;
				}

				// The two tax-inclusive prices depend on the rate, so they are raised along with
				// it.
				_taxRate = value;
				RaisePropertyChanged(() => ProductTaxInclusiveUnitPrice);
				RaisePropertyChanged(() => ProductTaxInclusiveRegularPrice);
				RaisePropertyChanged(() => TaxRate);
			}
		}

		/// <summary>
		/// Recomputed from ProductUnitPrice and TaxRate on every read, with no cached value.
		/// </summary>
		public decimal ProductTaxInclusiveUnitPrice => TaxUtil.GetTaxInclusivePrice(ProductUnitPrice, TaxRate);

		public decimal ProductTaxInclusiveRegularPrice => TaxUtil.GetTaxInclusivePrice(ProductRegularPrice, TaxRate);

		public bool IsProductDiscounted
		{
			get
			{
				// When prices are hidden, the row never shows as discounted, whatever the
				// percentages are.
				if (!CanViewPrice)
				{
					return false;
				}

				// A composite percentage of null or 0 defers to ProductDiscountPercentage, which
				// in that case is the default percentage. For example, composite 0 with default 10
				// gives true, while composite 5 gives true whatever the default is.
				return (CompositeDiscountPercentage == null || CompositeDiscountPercentage == default(decimal))
					? ProductDiscountPercentage > 0
					: CompositeDiscountPercentage > 0;
			}
		}

		public decimal ProductDiscountPercentage
		{
			get
			{
				// A null or 0 composite percentage falls back to the default derived from the two
				// prices. For example, a composite of 12.5 returns 12.5.
				return CompositeDiscountPercentage == null || CompositeDiscountPercentage == default(decimal)
					? DefaultDiscountPercentage
					: (decimal)CompositeDiscountPercentage;
			}
		}

		/// <summary>
		/// Derived from the gap between the regular price and the unit price, so the setters of
		/// both prices raise it.
		/// </summary>
		public decimal DefaultDiscountPercentage => ProductIntegrity.CalculateDefaultDiscountPercentage(ProductRegularPrice, ProductUnitPrice);

		/// <summary>
		/// Depends on the currency symbol, the discount list and both percentages, so each of their
		/// setters raises DiscountText.
		/// </summary>
		public string DiscountText => ProductIntegrity.GetDiscountListText(CurrencySymbol, Discounts, ProductDiscountPercentage, CompositeDiscountPercentage);

		private LineItemStatus _status;
		public LineItemStatus Status
		{
			get => _status;
			set
			{
				if (_status == value)
				{
					return;
				}

				_status = value;
				RaisePropertyChanged(() => Status);
			}
		}

		private IList<Discount> _discounts;
		public IList<Discount> Discounts
		{
			get => _discounts;
			set
			{
				// Change is detected with Equals, which for ordinary list types compares
				// references. Assigning a new list raises notices, but editing the current list in
				// place does not.
				if (Equals(Discounts, value))
				{
					return;
				}

				_discounts = value;
				RaisePropertyChanged(() => DiscountText);
				RaisePropertyChanged(() => Discounts);
			}
		}

		/// <summary>
		/// Needs all four conditions. A variation with ConversionRate of exactly 1 hides the base
		/// unit price, as does having no variation selected.
		/// </summary>
		public bool IsProductBaseUnitPriceVisible => CanViewPrice
			&& Settings.CloudSettings.SettingsCatalog.ShowBaseUnitPrice
			&& SelectedVariation != null
			&& SelectedVariation.ConversionRate > 1;

		private bool _isPriceAvailable;
		public bool IsPriceAvailable
		{
			get => _isPriceAvailable;
			set
			{
				if (_isPriceAvailable == value)
				{
					return;
				}

				_isPriceAvailable = value;
				RaisePropertyChanged(() => IsPriceAvailable);
			}
		}

		private bool _isPriceEdited;
		public bool IsPriceEdited
		{
			get => _isPriceEdited;
			set
			{
				if (_isPriceEdited == value)
				{
					return;
				}

				_isPriceEdited = value;
				RaisePropertyChanged(() => IsPriceEdited);
			}
		}

		private bool _isPriceChangedDisabled;
		public bool IsPriceChangedDisabled
		{
			get => _isPriceChangedDisabled;
			set
			{
				if (_isPriceChangedDisabled == value)
				{
					return;
				}

				_isPriceChangedDisabled = value;
				RaisePropertyChanged(() => IsPriceChangedDisabled);
			}
		}

		private string _currencySymbol;
		public string CurrencySymbol
		{
			get => _currencySymbol;
			set
			{
				if (string.Equals(_currencySymbol, value, StringComparison.Ordinal))
				{
					return;
				}

				_currencySymbol = value;

				RaisePropertyChanged(() => DiscountText);
				RaisePropertyChanged(() => CurrencySymbol);
			}
		}

		private decimal _productRegularPrice;
		public decimal ProductRegularPrice
		{
			get => _productRegularPrice;
			set
			{
				if (decimal.Equals(_productRegularPrice, value))
				{
					return;
				}

				_productRegularPrice = value;
				RaisePropertyChanged(() => ProductTaxInclusiveRegularPrice);
				RaisePropertyChanged(() => DefaultDiscountPercentage);
				RaisePropertyChanged(() => ProductDiscountPercentage);
				RaisePropertyChanged(() => IsProductDiscounted);
				RaisePropertyChanged(() => DiscountText);
				RaisePropertyChanged(() => ProductRegularPrice);
			}
		}

		private decimal _productUnitPrice;
		public decimal ProductUnitPrice
		{
			get => _productUnitPrice;
			set
			{
				if (decimal.Equals(_productUnitPrice, value))
				{
					return;
				}

				_productUnitPrice = value;
				RaisePropertyChanged(() => ProductTaxInclusiveUnitPrice);
				RaisePropertyChanged(() => DefaultDiscountPercentage);
				RaisePropertyChanged(() => ProductDiscountPercentage);
				RaisePropertyChanged(() => IsProductDiscounted);
				RaisePropertyChanged(() => DiscountText);
				RaisePropertyChanged(() => ProductUnitPrice);
			}
		}

		private decimal _productBaseUnitPrice;
		public decimal ProductBaseUnitPrice
		{
			get => _productBaseUnitPrice;
			set
			{
				if (decimal.Equals(_productBaseUnitPrice, value))
				{
					return;
				}

				_productBaseUnitPrice = value;
				RaisePropertyChanged(() => ProductBaseUnitPrice);
			}
		}

		private bool _canEditPrice;
		public bool CanEditPrice
		{
			get => _canEditPrice;
			set
			{
				if (_canEditPrice == value)
				{
					return;
				}

				_canEditPrice = value;

				// EditUnitPriceCommand is rebuilt on every read, so raising it makes bindings
				// fetch a new command whose can-execute reflects the new CanEditPrice.
				RaisePropertyChanged(() => EditUnitPriceCommand);
				RaisePropertyChanged(() => CanEditPrice);
			}
		}

		/// <summary>
		/// The command can run only while CanEditPrice is true. When it runs, it routes to
		/// EditPriceRequestAsync with this item.
		/// </summary>
		public ICommand EditUnitPriceCommand => new Command(async () => await EditPriceRequestAsync(this), () => CanEditPrice);

		/// <summary>
		/// Runs the executor inside the base class's EnsureSingleNavigationAsync and passes the
		/// cart name and that cart's document type. The executor receives this item, so the
		/// discount-related properties are raised afterwards for the view to re-read.
		/// </summary>
		private async Task EditPriceRequestAsync(CatalogSalesReturnItemViewModel item)
		{
			await EnsureSingleNavigationAsync(async () =>
			{
				await LineItemPriceExecutor.EditPriceRequestAsync(item, CartName, _cart.GetCartDocumentType(CartName));

				RaisePropertyChanged(() => IsProductDiscounted);
				RaisePropertyChanged(() => Discounts);
				RaisePropertyChanged(() => ProductDiscountPercentage);
				RaisePropertyChanged(() => DiscountText);
			});
		}

		/// <summary>
		/// Virtual hook called by the MessagingCenter subscription made in NoneWithPrice mode. It
		/// hands this item and the message's line item to the executor.
		/// </summary>
		protected virtual void SubscribeToPriceChanges(ILineItemViewModel source) => LineItemPriceExecutor.UpdateLineItemPrices(this, source);

		private WpProduct _product;
		public WpProduct Product
		{
			get => _product;
			set
			{
				if (Equals(_product, value))
				{
					return;
				}

				// SelectedVariation is resolved from Product, so every variation-derived property
				// is raised here, along with the message key that embeds the product id.
				_product = value;
				RaisePropertyChanged(() => PriceChangeMessage);
				RaisePropertyChanged(() => SelectedVariation);
				RaisePropertyChanged(() => IsProductBaseUnitPriceVisible);
				RaisePropertyChanged(() => ProductVolume);
				RaisePropertyChanged(() => SelectedVariationId);
				RaisePropertyChanged(() => Product);
			}
		}

		private int _id;
		public int Id
		{
			get => _id;
			set
			{
				if (_id == value)
				{
					return;
				}

				_id = value;
				RaisePropertyChanged(() => Id);
			}
		}

		private string _productSku;
		public string ProductSku
		{
			get => _productSku;
			set
			{
				if (string.Equals(_productSku, value, StringComparison.Ordinal))
				{
					return;
				}

				_productSku = value;
				RaisePropertyChanged(() => ProductSku);
			}
		}

		private string _displayName;
		public string DisplayName
		{
			get => _displayName;
			set
			{
				if (string.Equals(_displayName, value, StringComparison.Ordinal))
				{
					return;
				}

				_displayName = value;
				RaisePropertyChanged(() => DisplayName);
			}
		}

		private string _barcode;
		public string Barcode
		{
			get => _barcode;
			set
			{
				if (string.Equals(_barcode, value, StringComparison.Ordinal))
				{
					return;
				}

				_barcode = value;
				RaisePropertyChanged(() => Barcode);
			}
		}

		private string _imageUrl;
		public string ImageUrl
		{
			get => _imageUrl;
			set
			{
				if (string.Equals(_imageUrl, value, StringComparison.Ordinal))
				{
					return;
				}

				_imageUrl = value;
				RaisePropertyChanged(() => ImageUrl);
			}
		}

		private bool _isRepViewOnly;
		public bool IsRepViewOnly
		{
			get => _isRepViewOnly;
			set
			{
				if (_isRepViewOnly == value)
				{
					return;
				}

				_isRepViewOnly = value;
				RaisePropertyChanged(() => IsRepViewOnly);
			}
		}

		private decimal _quantity;
		public decimal Quantity
		{
			get => _quantity;
			set
			{
				if (decimal.Equals(_quantity, value))
				{
					return;
				}

				_quantity = value;
				RaisePropertyChanged(() => Quantity);
			}
		}

		private bool _canAddToCart;
		public virtual bool CanAddToCart
		{
			get => _canAddToCart;
			set
			{
				if (_canAddToCart == value)
				{
					return;
				}

				_canAddToCart = value;
				RaisePropertyChanged(() => CanAddToCart);
			}
		}

		private bool _showUomQty;

		public bool ShowUomQty
		{
			get => _showUomQty;
			set
			{
				if (_showUomQty == value)
				{
					return;
				}

				_showUomQty = value;
				RaisePropertyChanged(() => ShowUomQty);
			}
		}

		private decimal _weight;
		public decimal Weight
		{
			get => _weight;
			set
			{
				if (decimal.Equals(_weight, value))
				{
					return;
				}

				_weight = value;
				RaisePropertyChanged(() => HasWeight);
				RaisePropertyChanged(() => ProductWeightDisplay);
				RaisePropertyChanged(() => Weight);
			}
		}

		/// <summary>
		/// HasWeight is false for a weight of exactly 0. The display string joins the number and
		/// the store weight unit with no space, so 1.5 and "kg" give "1.5kg". ProductVolume is 0
		/// when no variation is selected.
		/// </summary>
		public bool HasWeight => Weight != 0;
		public string ProductWeightDisplay => $"{Weight}{Settings.SiteMeta.Store.Meta.WeightUnit}";
		public decimal ProductVolume => SelectedVariation?.Volume ?? 0;

		private string _selectedVisibleAttributeOption;
		public string SelectedVisibleAttributeOption
		{
			get => _selectedVisibleAttributeOption;
			set
			{
				if (string.Equals(_selectedVisibleAttributeOption, value, StringComparison.Ordinal))
				{
					return;
				}

				// Besides these notices, the change hook registered in the constructor runs
				// SelectedVisibleAttributeOptionChanged whenever this value changes.
				_selectedVisibleAttributeOption = value;

				RaisePropertyChanged(() => SelectedVariation);
				RaisePropertyChanged(() => IsProductBaseUnitPriceVisible);
				RaisePropertyChanged(() => ProductVolume);
				RaisePropertyChanged(() => SelectedVariationId);
				RaisePropertyChanged(() => SelectedVisibleAttributeOption);
			}
		}

		private string _visibleAttributeOptionName;
		public string VisibleAttributeOptionName
		{
			get => _visibleAttributeOptionName;
			set
			{
				if (string.Equals(_visibleAttributeOptionName, value, StringComparison.Ordinal))
				{
					return;
				}

				_visibleAttributeOptionName = value;
				RaisePropertyChanged(() => IsAttributeOptionVisible);
				RaisePropertyChanged(() => SelectedVariation);
				RaisePropertyChanged(() => IsProductBaseUnitPriceVisible);
				RaisePropertyChanged(() => ProductVolume);
				RaisePropertyChanged(() => SelectedVariationId);
				RaisePropertyChanged(() => VisibleAttributeOptionName);
			}
		}


		/// <summary>
		/// Starts as an empty collection, so bindings see an empty list until
		/// UpdateVisibleAttributeOption finds a visible attribute.
		/// </summary>
		private ObservableCollection<UomConversionItem> _uomConversionItems = new ObservableCollection<UomConversionItem>();
		public ObservableCollection<UomConversionItem> UomConversionItems
		{
			get => _uomConversionItems;
			set
			{
				if (Equals(UomConversionItems, value))
				{
					return;
				}

				_uomConversionItems = value;
				RaisePropertyChanged(() => UomConversionItems);
			}
		}

		/// <summary>
		/// Visible when an attribute name is set. Enabled only with more than one option, so a
		/// single option is shown but cannot be changed.
		/// </summary>
		public bool IsAttributeOptionVisible => !string.IsNullOrWhiteSpace(VisibleAttributeOptionName);
		public bool IsAttributeOptionEnabled => VisibleAttributeOptions != null && VisibleAttributeOptions.Count > 1;

		/// <summary>
		/// Looked up on every read from Product, the attribute name and the chosen option. It can
		/// be null, so callers use null checks.
		/// </summary>
		public WpVariation SelectedVariation => ProductIntegrity.GetSelectedVariation(Product, VisibleAttributeOptionName, SelectedVisibleAttributeOption);
		protected int SelectedVariationId => SelectedVariation?.Id ?? 0;

		private IList<string> _visibleAttributeOptions;
		public IList<string> VisibleAttributeOptions
		{
			get => _visibleAttributeOptions;
			set
			{
				if (Equals(VisibleAttributeOptions, value))
				{
					return;
				}

				_visibleAttributeOptions = value;
				RaisePropertyChanged(() => IsAttributeOptionEnabled);
				RaisePropertyChanged(() => VisibleAttributeOptions);
			}
		}

		/// <summary>
		/// Virtual, so subclasses can override the cart name and the add-to-cart icon.
		/// </summary>
		public virtual string CartName => _cartName ?? "SalesReturn";
		public virtual string AddToCartIcon => BaseCatalogProductItemViewModel.GetAddToCartIcon(this);

		public bool IsEditMode => false;

		/// <summary>
		/// Triggered by the change hook on SelectedVisibleAttributeOption. The image is touched
		/// only when a variation exists, using the variation thumbnail or else the product one.
		/// Weight falls back to zero. Last, the executor recomputes the price for the new
		/// variation.
		/// </summary>
		private void SelectedVisibleAttributeOptionChanged()
		{
			if (SelectedVariation != null)
			{
				var selectedImageUrl = SelectedVariation.GetSmallThumbnailImageUrl();
				ImageUrl = !string.IsNullOrEmpty(selectedImageUrl) ? selectedImageUrl : Product.GetSmallThumbnailImageUrl();
			}
			Weight = SelectedVariation?.Weight ?? decimal.Zero;

			LineItemPriceExecutor.UpdateProductPrice(this);
		}

		/// <summary>
		/// When the product has no visible attribute, it returns early and leaves the option fields
		/// null and UomConversionItems empty.
		/// </summary>
		private void UpdateVisibleAttributeOption(WpProduct product)
		{
			var visibleAttribute = ProductIntegrity.GetFirstVisibleProductAttribute(product, false);
			if (visibleAttribute == null)
			{
				return;
			}

			// The name and options are set before the selected option because SelectedVariation
			// reads all three. The unit-of-measure list is built last from the final values.
			VisibleAttributeOptionName = visibleAttribute.Name;
			VisibleAttributeOptions = visibleAttribute.Options;
			SelectedVisibleAttributeOption = ProductIntegrity.GetDefaultAttributeOption(product, visibleAttribute);
			UomConversionItems = ProductIntegrity.GetUomConversionItemsOfProduct(Product, VisibleAttributeOptions, VisibleAttributeOptionName, SelectedVisibleAttributeOption).ToObservableCollection();
		}

		/// <summary>
		/// Uses the product thumbnail when no variation is selected or when the variation's URL is
		/// null or empty.
		/// </summary>
		private void UpdateProductImage()
		{
			var selectedImageUrl = SelectedVariation?.GetSmallThumbnailImageUrl();
			ImageUrl = !string.IsNullOrEmpty(selectedImageUrl) ? selectedImageUrl : Product.GetSmallThumbnailImageUrl();
		}

		private TradeAgreementValidationModel _tradeAgreementValidationModel;
		public TradeAgreementValidationModel TradeAgreementValidationModel
		{
			get => _tradeAgreementValidationModel;
			set
			{
				if (Equals(_tradeAgreementValidationModel, value))
				{
					return;
				}

				_tradeAgreementValidationModel = value;
				RaisePropertyChanged(() => TradeAgreementValidationModel);
			}
		}

		/// <summary>
		/// Bundles go through ToBundleCartItem, which also receives ProductIntegrity. Composite
		/// products return null, so callers must handle a null line. Every other product is built
		/// through ProductManager.ToCartItem with the current attribute choice.
		/// </summary>
		public virtual CartLineItem ToCartItem()
		{
			ILineItemViewModel item = this;

			if (Product.IsBundle)
			{
				return ProductManager.ToBundleCartItem(ProductIntegrity, Tax, item, Session.SelectedCustomer, true, Discounts);
			}

			if (Product.IsComposite)
			{
				return null;
			}

			// The attribute is rebuilt from this item's visible name and options rather than read
			// from the product.
			var attribute = new WpProductAttribute { Name = VisibleAttributeOptionName, Options = VisibleAttributeOptions };
			// Starts as SalesReturn, so any validation mode not listed below keeps the basic
			// return mode.
			var targetMode = Mode.SalesReturn;
			switch (_mode)
			{
				case SalesReturnValidationMode.NoneWithPrice:
					targetMode = Mode.SalesReturnNoneWithPrice;
					break;
				case SalesReturnValidationMode.DocumentBinding:
					targetMode = Mode.SalesReturnDocumentBinding;
					break;
				case SalesReturnValidationMode.None:
				case SalesReturnValidationMode.Basic:
					targetMode = Mode.SalesReturn;
					break;
			}
			return ProductManager.ToCartItem(
				Tax,
				item,
				Session.SelectedCustomer,
				attribute,
				SelectedVisibleAttributeOption,
				Discounts,
				decimal.Zero,
				targetMode
			);
		}

		/// <summary>
		/// Virtual so subclasses can change where the rate comes from. For a tax-exempt customer
		/// outside DocumentBinding, the constructor clears TaxClass before this runs, so the rate
		/// is looked up for an empty class.
		/// </summary>
		protected virtual decimal GetTaxRate(WpProduct product) => Tax.GetTaxRate(product.TaxClass);

		private PriceApprovalType _priceApprovalType;
		public PriceApprovalType PriceApprovalType
		{
			get => _priceApprovalType;
			set
			{
				if (_priceApprovalType == value)
				{
					return;
				}

				_priceApprovalType = value;
				RaisePropertyChanged(() => PriceApprovalType);
			}
		}

		private PriceApprovalStatusModel _priceApprovalStatus;
		public PriceApprovalStatusModel PriceApprovalStatus
		{
			get => _priceApprovalStatus;
			set
			{
				if (Equals(_priceApprovalStatus, value))
				{
					return;
				}

				_priceApprovalStatus = value;
				RaisePropertyChanged(() => PriceApprovalStatus);
			}
		}

		private string _batchNumber;

		public string BatchNumber
		{
			get => _batchNumber;
			set
			{
				if (string.Equals(_batchNumber, value, StringComparison.Ordinal))
				{
					return;
				}

				_batchNumber = value;
				RaisePropertyChanged(() => BatchNumber);
			}
		}

		private string _remark;

		public string Remark
		{
			get => _remark;
			set
			{
				if (string.Equals(_remark, value, StringComparison.Ordinal))
				{
					return;
				}

				_remark = value;
				RaisePropertyChanged(() => Remark);
			}
		}

		private string _serialNumber;

		public string SerialNumber
		{
			get => _serialNumber;
			set
			{
				if (string.Equals(_serialNumber, value, StringComparison.Ordinal))
				{
					return;
				}

				_serialNumber = value;
				RaisePropertyChanged(() => SerialNumber);
			}
		}

		private ISettingsService _settings;
		private ISettingsService Settings
		{
			get => _settings;
			set
			{
				if (Equals(_settings, value))
				{
					return;
				}

				// Base-unit-price visibility and the weight display both read Settings, so they
				// are raised when it changes.
				_settings = value;
				RaisePropertyChanged(() => IsProductBaseUnitPriceVisible);
				RaisePropertyChanged(() => ProductWeightDisplay);
				RaisePropertyChanged(() => Settings);
			}
		}

		private ILineItemPriceExecutor _lineItemPriceExecutor;
		private ILineItemPriceExecutor LineItemPriceExecutor
		{
			get => _lineItemPriceExecutor;
			set
			{
				if (Equals(_lineItemPriceExecutor, value))
				{
					return;
				}

				_lineItemPriceExecutor = value;
				RaisePropertyChanged(() => LineItemPriceExecutor);
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Field order matters here. Services, the mode and the cart name are assigned before
		/// Product, so that properties raised by the Product setter, and the image lookup, find
		/// their services in place.
		/// </summary>
		public CatalogSalesReturnItemViewModel(
			WpProduct product,
			SalesReturnValidationMode mode,
			bool canEditPrice,
			string cartName,
			ITaxService tax,
			ILineItemPriceExecutor lineItemPriceExecutor,
			IProductIntegrityService productIntegrity,
			ISettingsService settings,
			ISessionService session,
			IProductManagerService productManager,
			ICartService cart
			) : base(settings)
		{
			Tax = tax;
			LineItemPriceExecutor = lineItemPriceExecutor;
			ProductIntegrity = productIntegrity;
			Settings = settings;
			Session = session;
			ProductManager = productManager;
			_mode = mode;
			_cart = cart;
			_cartName = cartName;

			Product = product;

			// These are one-time copies of product fields. Later changes to the product are not
			// reflected here.
			Id = product.Id;
			ProductSku = product.Sku;
			IsRepViewOnly = product.IsVisibleToRepOnly;
			DisplayName = product.ProductDisplayName;
			UpdateProductImage();

			// Composite products never show a unit-of-measure quantity. DocumentBinding below
			// hides it for all products.
			ShowUomQty = !product.IsComposite;

			// For tax-exempt customers this clears TaxClass on the product passed in. It happens
			// before the NoneWithPrice branch reads the class, so TaxClass, TaxRate and TaxName
			// all come from an empty class. DocumentBinding skips the clearing.
			if ((session.SelectedCustomer?.IsTaxExempted ?? false) && _mode != SalesReturnValidationMode.DocumentBinding)
			{
				product.TaxClass = string.Empty;
			}

			// In DocumentBinding mode adding is always allowed and no quantity hook is registered
			// below, so CanAddToCart stays true.
			if (_mode == SalesReturnValidationMode.DocumentBinding)
			{
				_ = ShowUomQty;
				ShowUomQty = false;
				CanAddToCart = true;
			}

			// NoneWithPrice shows prices. Editing needs both the caller's flag and permission to
			// view prices. Adding starts enabled only for composite products until the quantity
			// hook updates it.
			if (_mode == SalesReturnValidationMode.NoneWithPrice)
			{
				IsPriceAvailable = true;
				CanEditPrice = canEditPrice && CanViewPrice;

				CanAddToCart = product.IsComposite;
				ShouldDisplayPriceInclusiveOfTax = Settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax;
				TaxClass = product.TaxClass;
				TaxRate = GetTaxRate(product);
				TaxName = Tax.GetTaxName(product.TaxClass);
				CurrencySymbol = Settings.CurrencySymbol;

				// The subscription uses the per-product key, so a price edit published for this
				// product id reaches every item built for that product.
				MessagingCenter.Subscribe<object, ILineItemViewModel>(this, PriceChangeMessage, (sender, lineItemViewModel) =>
				{
					SubscribeToPriceChanges(lineItemViewModel);
				});
			}

			// The attribute option is filled in before the change hook is registered on
			// SelectedVisibleAttributeOption.
			UpdateVisibleAttributeOption(product);
			this.OnChanged(() => SelectedVisibleAttributeOption, SelectedVisibleAttributeOptionChanged, true);

			if (_mode != SalesReturnValidationMode.DocumentBinding)
			{
				// Outside DocumentBinding, each quantity change recomputes CanAddToCart. Composite
				// products are always addable; others need a positive quantity. For example, 0
				// gives false and 0.5 gives true.
				this.OnChanged(() => Quantity, () =>
				{
					CanAddToCart = product.IsComposite || Quantity > 0;
				}, false);
			}
		}
		#endregion
	}
}
