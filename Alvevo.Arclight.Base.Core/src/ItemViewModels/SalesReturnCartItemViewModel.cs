/*
 * Shows one line of a sales-return cart on top of the shared cart-item behaviour. The constructor
 * sets the price and tax-tag flags by validation mode, copies the document price and number in
 * document-binding mode, and then computes TotalPrice. Subscriptions keep TotalPrice in step with
 * quantity and price changes, and quantity is also written back to the underlying cart line.
 * GetObservable exposes only the edits that matter to the cart. The remark and unit edit commands
 * hand this item to the parent cart's sales-return handlers.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
	public class SalesReturnCartItemViewModel : CartItemViewModel
	{
		public SalesReturnCartItemViewModel(CartViewModel parent,
											WpUser selectedUser,		
											WpProduct product,
											CartLineItem cartItem,
											string currencySymbol,
											int branchId,
											string cartName,
											SalesReturnValidationMode salesReturnValidationMode,
											IProductIntegrityService productIntegrity,
											ICartService cart,
											ILineItemPriceExecutor lineItemPriceExecutor,
											ISettingsService settings,
											IRewardService reward,
											ITaxService tax,
											ILineItemDiscountService lineItemDiscountService,
											WpUser loginUser) :
											base(parent,
											selectedUser,
											null,
											product,
											cartItem, 
											currencySymbol,
											true,
											branchId,
											cartName,
											productIntegrity,
											cart,
											lineItemPriceExecutor,
											settings,
											reward,
											tax,
											lineItemDiscountService,
											loginUser)
		{
			// The "as" cast gives null for any other line type. It is only used in the
			// document-binding branch, so that mode needs a SalesReturnCartLineItem.
			var salesReturnCartItem = cartItem as SalesReturnCartLineItem;
			// The modes are checked with separate ifs. In any other mode, the get-only flags stay
			// false and ShowProductBasedPrice keeps its default of false.
			if (salesReturnValidationMode == SalesReturnValidationMode.DocumentBinding)
			{
				ShowPrice = CanViewPrice;
				ShowDocumentBasedPrice = CanViewPrice;
				ShowTaxTag = CanViewPrice;
				UnitPriceBasedOnDocument = salesReturnCartItem.UnitPriceBasedOnDocument;
				DocumentNumber = salesReturnCartItem.DocumentNumber;

				// Unless document binding is bypassed, the tax class comes from the cart line, and
				// the rate and name are looked up from it through the tax service.
				if(!IsBypassingDocumentBinding)
				{
					TaxClass = cartItem.TaxClass;
					TaxRate = tax.GetTaxRate(cartItem.TaxClass);
					TaxName = tax.GetTaxName(cartItem.TaxClass);
				}
			}

			// In this mode, the product-based price and tax tag are shown whatever CanViewPrice
			// says; only ShowPrice depends on it.
			if (salesReturnValidationMode == SalesReturnValidationMode.NoneWithPrice)
			{
				ShowPrice = CanViewPrice;
				ShowProductBasedPrice = true;
				ShowTaxTag = true;
			}

			if (salesReturnValidationMode == SalesReturnValidationMode.Basic)
			{
				ShowPrice = CanViewPrice;
				ShowProductBasedPrice = CanViewPrice;
				ShowTaxTag = CanViewPrice;
			}

			// This must run after the flags are set, because GetTotalPrice reads
			// ShowDocumentBasedPrice.
			TotalPrice = GetTotalPrice();
	
			this.OnChanged(() => Quantity, () => {
				TotalPrice = GetTotalPrice();
				// Quantity is copied to the underlying cart line so that the line keeps the value
				// the user edited.
				CartLineItem.Quantity = Quantity;
				RaisePropertyChanged(() => TotalPrice);
			});

			this.OnChanged(() => ProductUnitPrice, () => {
				TotalPrice = GetTotalPrice();
				RaisePropertyChanged(() => TotalPrice);
			});

			this.OnChanged(() => UnitPriceBasedOnDocument, () => {
				TotalPrice = GetTotalPrice();
				RaisePropertyChanged(() => TotalPrice);
			});

			this.OnChanged(() => ProductTaxInclusiveUnitPrice, () => {
				TotalPrice = GetTotalPrice();
				RaisePropertyChanged(() => TotalPrice);
			});
		}
		
		/// <summary>
		/// These are set only in the constructor, and only for the matching validation modes.
		/// </summary>
		public bool ShowDocumentBasedPrice { get; }
		public bool ShowTaxTag { get; }
		public bool ShowPrice { get; }

		bool _showProductBasedPrice;
		public bool ShowProductBasedPrice
		{
			get { return _showProductBasedPrice; }
			set
			{
				if (_showProductBasedPrice == value)
					return;

				_showProductBasedPrice = value;
				RaisePropertyChanged(() => ShowProductBasedPrice);
			}
		}

		decimal _unitPriceBasedOnDocument;
		public decimal UnitPriceBasedOnDocument
		{
			get { return _unitPriceBasedOnDocument; }
			set
			{
				// Equal values are ignored, so no notification is raised and the total is not
				// recomputed.
				if (decimal.Equals(_unitPriceBasedOnDocument, value))
					return;

				_unitPriceBasedOnDocument = value;
				RaisePropertyChanged(() => UnitPriceBasedOnDocument);
			}
		}

		string _documentNumber;
		public string DocumentNumber
		{
			get { return _documentNumber; }
			set
			{
				// The comparison is ordinal and case-sensitive, and null equals null.
				if (string.Equals(_documentNumber, value, StringComparison.Ordinal))
					return;

				_documentNumber = value;
				// IsDocumentNumberVisible is computed from DocumentNumber, so it is raised as
				// well.
				RaisePropertyChanged(() => IsDocumentNumberVisible);
				RaisePropertyChanged(() => DocumentNumber);
			}
		}

		decimal _totalPrice;
		public decimal TotalPrice
		{
			get { return _totalPrice; }
			set
			{
				if (decimal.Equals(_totalPrice, value))
					return;

				_totalPrice = value;
				RaisePropertyChanged(() => TotalPrice);
			}
		}

		/// <summary>
		/// The document number row shows when there is a number, or always when document binding is
		/// bypassed, even if the number is empty.
		/// </summary>
		public bool IsDocumentNumberVisible => !string.IsNullOrEmpty(DocumentNumber) || IsBypassingDocumentBinding;
		/// <summary>
		/// Each subscription attaches its own PropertyChanged handler, and disposing the
		/// subscription detaches it. Changes to TotalPrice and to the display flags are filtered
		/// out, so only user-editable fields reach subscribers.
		/// </summary>
		public override IObservable<System.Reactive.EventPattern<System.ComponentModel.PropertyChangedEventArgs>> GetObservable()
		{
			return Observable.FromEventPattern<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(
				ev => PropertyChanged += ev,
				ev => PropertyChanged -= ev)
						.Where(x =>
						x.EventArgs.PropertyName == nameof(Quantity)
						|| x.EventArgs.PropertyName == nameof(Remark)
						|| x.EventArgs.PropertyName == nameof(ProductUnitPrice)
						|| x.EventArgs.PropertyName == nameof(UnitPriceBasedOnDocument)
						|| x.EventArgs.PropertyName == nameof(ProductTaxInclusiveUnitPrice)
						|| x.EventArgs.PropertyName == nameof(ReturnReason)
						|| x.EventArgs.PropertyName == nameof(ToLocation)
						|| x.EventArgs.PropertyName == nameof(SerialNumbers)
						|| x.EventArgs.PropertyName == nameof(BatchNumber));
		}

		/// <summary>
		/// The document price is used only when it is shown and the price has not been edited.
		/// Otherwise the product price is used, tax-inclusive when ShouldDisplayPriceInclusiveOfTax
		/// is set. For example, a document price of 12.50 times a quantity of 3 gives 37.50, while
		/// an edited ProductUnitPrice of 10 with a quantity of 3 gives 30.
		/// </summary>
		decimal GetTotalPrice()
		{
			return ((IsPriceEdited || !ShowDocumentBasedPrice) ? ShouldDisplayPriceInclusiveOfTax ? ProductTaxInclusiveUnitPrice : ProductUnitPrice : UnitPriceBasedOnDocument) * Quantity;
		}

		/// <summary>
		/// Each read builds a new Command that passes this line to the parent's sales-return remark
		/// toggle, so Parent must be set.
		/// </summary>
		public override ICommand ToggleEditRemarkInCartItemMainViewCommand => new Command(() => {
			Parent.ToggleEditRemarkInSalesReturnMainViewCommand.Execute(this);
		});

		/// <summary>
		/// This does the same as the remark command, but hands the line to the parent's
		/// sales-return unit editor.
		/// </summary>
		public override ICommand ToggleEditCartItemMainViewCommand => new Command(() => {
			Parent.ToggleEditUnitInSalesReturnMainViewCommand.Execute(this);
		});
	}
}
