/*
 * Supplies the order screen's button visibility flags, status-derived permissions and the bindable
 * commands behind its actions. Stored flags use setters that return early when the value is
 * unchanged and otherwise raise change notifications for themselves and for the computed flags
 * that read them. Computed flags are evaluated on every read from the screen mode, the order's
 * draft, status and document type, cloud and portal settings, and the current user's capabilities.
 * Each command property builds a new command on every read. Most computed members dereference
 * InitialParameter.Order directly, so they assume the parameter and its order are already set.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Humanizer;
using Newtonsoft.Json;
using Refit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels;

public partial class OrderViewModel : BasePriceWithResultViewModel<OrderParameter, bool>, IAddToCartContainer
{
	#region Public Variables

	public bool HasPaymentMethod => PaymentMethod != null;

	private ObservableCollection<DocumentItemViewModel> _displayMultiPaymentMethodItems;
	/// <summary>
	/// Replacing the collection compares by reference, so bindings are notified only when a
	/// different collection instance is assigned, not when items change inside it.
	/// </summary>
	public ObservableCollection<DocumentItemViewModel> DisplayMultiPaymentMethodItems
	{
		get
		{
			return _displayMultiPaymentMethodItems;
		}
		set
		{
			if (Equals(DisplayMultiPaymentMethodItems, value)) return;
			_displayMultiPaymentMethodItems = value;
			RaisePropertyChanged(() => DisplayMultiPaymentMethodItems);
		}
	}

	private IList<DocumentItemViewModel> _multiPaymentMethodItems;
	public IList<DocumentItemViewModel> MultiPaymentMethodItems
	{
		get
		{
			return _multiPaymentMethodItems;
		}
		set
		{
			// HasMultiPaymentMethodItems is derived from this list, so it is notified alongside
			// the list itself.
			if (Equals(MultiPaymentMethodItems, value)) return;
			_multiPaymentMethodItems = value;
			RaisePropertyChanged(() => HasMultiPaymentMethodItems);
			RaisePropertyChanged(() => MultiPaymentMethodItems);
		}
	}

	/// <summary>
	/// Reads Count without a null check, so the list must be assigned before a binding reads this
	/// flag.
	/// </summary>
	public bool HasMultiPaymentMethodItems => MultiPaymentMethodItems.Count > 0;
	public bool HasTermsConditions => SelectedTermsConditions?.Sections?.Any() is true;

	/// <summary>
	/// Contents?.Count() gives a nullable count and Sum skips nulls; sections with 3, null and 2
	/// contents give 5, and a null template or section list falls back to 0.
	/// </summary>
	public int SelectedTermConditionsCount => SelectedTermsConditions?.Sections?.Sum(s => s.Contents?.Count()) ?? 0;

	public string TermsAndConditionsText => string.Format("{0} section contents", SelectedTermConditionsCount);

	private WpCloudPdfTemplate _selectedTermsConditions;
	public WpCloudPdfTemplate SelectedTermsConditions
	{
		get
		{
			return _selectedTermsConditions;
		}
		set
		{
			// All three derived members read this template, so each is re-notified before the
			// property itself.
			if (Equals(_selectedTermsConditions, value)) return;
			_selectedTermsConditions = value;
			RaisePropertyChanged(() => HasTermsConditions);
			RaisePropertyChanged(() => SelectedTermConditionsCount);
			RaisePropertyChanged(() => TermsAndConditionsText);
			RaisePropertyChanged(() => SelectedTermsConditions);
		}
	}

	public bool IsPlaceThisOrderAgainVisible
	{
		get
		{
			// The order of conditions stops a loop: CanEditThisOrder is tested before
			// IsEditOrderPayNowButtonVisible, and IsEditOrderButtonVisible tests CanEditThisOrder
			// before reading this flag back. So whichever way the chain starts, it returns false
			// before re-entering. A null status slug is matched as an empty string.
			return CanRestoreOrder
			&& InitialParameter.Order.IsDraftOrder is false
			&& CanEditThisOrder is false
			&& IsEditOrderPayNowButtonVisible is false
			&& IsPayNowButtonVisible is false
			&& this.AppConfiguration.IsInventory is false
			&& IsDocumentTransferFooterVisible is false
			&& IsRedeemMode is false
			&& (WpOrderStatuses.QuotationStatusSlugs.Contains(InitialParameter.Order.StatusSlug ?? "")
			|| Settings.CloudSettings.Ordering.OrderStatusesInFilterList.Contains(InitialParameter.Order.StatusSlug ?? ""));
		}
	}

	public bool IsOrderAgainVisible
	{
		get
		{
			return this.AppConfiguration.IsInventory is false && IsRedeemMode is false;
		}
	}

	public bool IsEditOrderAgainVisible
	{
		get
		{
			// The counterpart of place-again for orders the current user can edit, hidden while
			// pay-now or the document transfer footer is shown.
			return CanRestoreOrder
			&& InitialParameter.Order.IsDraftOrder is false
			&& CanEditThisOrder is true
			&& IsPayNowButtonVisible is false
			&& IsDocumentTransferFooterVisible is false;
		}
	}

	public bool IsPlaceThisOrderAgainVisibleInEditOrder
	{
		get
		{
			// True only if IsEditOrderAgainVisible is true, so it also requires an editable order,
			// plus a quotation or filter-list status and a non-inventory app.
			return CanRestoreOrder
			&& InitialParameter.Order.IsDraftOrder is false
			&& IsEditOrderAgainVisible
			&& this.AppConfiguration.IsInventory is false
			&& IsDocumentTransferFooterVisible is false
			&& (WpOrderStatuses.QuotationStatusSlugs.Contains(InitialParameter.Order.StatusSlug ?? "")
			|| Settings.CloudSettings.Ordering.OrderStatusesInFilterList.Contains(InitialParameter.Order.StatusSlug ?? ""));
		}
	}

	public bool IsRestoreDraftOrderVisible
	{
		get
		{
			return CanRestoreOrder
			&& InitialParameter.Order.IsDraftOrder is true;
		}
	}

	public bool IsEditOrderButtonVisible
	{
		get
		{
			// Hidden in confirmation mode, for drafts, during the ePOD delivery flow and whenever
			// any of the other order-again, pay-now or transfer actions take the footer.
			return Mode != Enums.Mode.Confirmation
			&& CanEditThisOrder
			&& IsEditOrderAgainVisible is false
			&& IsPlaceThisOrderAgainVisible is false
			&& IsDocumentTransferFooterVisible is false
			&& IsPayNowButtonVisible is false
			&& IsEpodDeliverFlowEnabled is false
			&& InitialParameter.Order.IsDraftOrder is false;
		}
	}

	/// <summary>
	/// Virtual so derived screens can replace this rule.
	/// </summary>
	public virtual bool IsPlaceOrderFooterVisible =>
		Mode == Enums.Mode.Confirmation
		&& InitialParameter.Order.IsPendingOrder is false
		&& InitialParameter.Order.IsDraftOrder is false;

	private bool _isEpodEnabled;
	public virtual bool IsEpodEnabled
	{
		get
		{
			return _isEpodEnabled;
		}
		// Private setter: only this class can switch ePOD on, and it raises a notification only on
		// an actual change.
		private set
		{
			if (_isEpodEnabled == value) return;
			_isEpodEnabled = value;
			RaisePropertyChanged(() => IsEpodEnabled);
		}
	}

	private bool _isPayNowButtonVisible;
	public bool IsPayNowButtonVisible
	{
		get
		{
			return _isPayNowButtonVisible;
		}
		set
		{
			// Every computed visibility flag that reads pay-now is re-notified so the footer
			// buttons swap together.
			if (_isPayNowButtonVisible == value) return;
			_isPayNowButtonVisible = value;
			RaisePropertyChanged(() => IsPlaceThisOrderAgainVisible);
			RaisePropertyChanged(() => IsEditOrderButtonVisible);
			RaisePropertyChanged(() => IsEditOrderPayNowButtonVisible);
			RaisePropertyChanged(() => IsEditOrderAgainVisible);
			RaisePropertyChanged(() => IsPlaceThisOrderAgainVisibleInEditOrder);
			RaisePropertyChanged(() => IsPayNowButtonVisible);
		}
	}

	public bool IsEditOrderPayNowButtonVisible
	{
		get
		{
			// Needs at least one ordering workflow constraint that applies to the current user, in
			// addition to both pay-now and edit being visible.
			return IsPayNowButtonVisible
			&& IsEditOrderButtonVisible
			&& Settings.CloudSettings.Ordering.WorkflowConstraints
			.Any(wc => wc.IsFor(Session.CurrentUser));
		}
	}

	private string _selectedPostDocumentOption;
	public string SelectedPostDocumentOption
	{
		get
		{
			return _selectedPostDocumentOption;
		}
		set
		{
			if (string.Equals(_selectedPostDocumentOption, value, StringComparison.Ordinal)) return;
			_selectedPostDocumentOption = value;
			// The confirm command property is re-notified so bindings fetch a fresh command after
			// the selection changes.
			RaisePropertyChanged(() => ConfirmPostDocumentSelectionChangeCommand);
			RaisePropertyChanged(() => SelectedPostDocumentOption);
		}
	}

	private bool _isPostDocumentOptionVisible;
	public bool IsPostDocumentOptionVisible
	{
		get
		{
			return _isPostDocumentOptionVisible;
		}
		set
		{
			if (_isPostDocumentOptionVisible == value) return;
			_isPostDocumentOptionVisible = value;
			// IsCustomerDetailsVisible is re-notified as well, so bindings to it re-read it after
			// this flag changes.
			RaisePropertyChanged(() => IsCustomerDetailsVisible);
			RaisePropertyChanged(() => IsPostDocumentOptionVisible);
		}
	}

	private string _cartBadgeQuantity;
	public string CartBadgeQuantity
	{
		get
		{
			return _cartBadgeQuantity;
		}
		set
		{
			if (string.Equals(_cartBadgeQuantity, value, StringComparison.Ordinal)) return;
			_cartBadgeQuantity = value;
			RaisePropertyChanged(() => CartBadgeQuantity);
		}
	}

	public bool IsDocumentTransferEnable
	{
		get
		{
			// With transfers enabled in settings, a purchase order in "purchase-order" status
			// needs the create_goods_receiveds capability; every other order returns true. With
			// transfers disabled it returns false whatever the order.
			bool pr = Settings.CloudSettings.Ordering.EnableDocumentTransfers;
			if (pr)
			{
				if (InitialParameter.Order.StatusSlug == "purchase-order" && InitialParameter.Order.DocumentTypeSlug == "purchase_order")
					return Session.CurrentUser.Can("create_goods_receiveds");
				else
					return true;
			}
			return false;
		}
	}

	private bool _isDocumentTransferVisible;
	public bool IsDocumentTransferVisible
	{
		get
		{
			return _isDocumentTransferVisible;
		}
		set
		{
			if (_isDocumentTransferVisible == value) return;
			_isDocumentTransferVisible = value;
			// Also re-notifies IsCustomerDetailsVisible so views bound to it re-read it after this
			// flag changes.
			RaisePropertyChanged(() => IsCustomerDetailsVisible);
			RaisePropertyChanged(() => IsDocumentTransferVisible);
		}
	}
	/// <summary>
	/// Transfer quantities are shown for sales-order transfers or purchase-order transfers, and
	/// only while the order status is visible.
	/// </summary>
	public bool IsTransferQuantityVisible => (IsDocumentTransferFooterVisible || IsPurchaseOrderDocumentTransferEnabled) && IsOrderStatusVisible;
	/// <summary>
	/// Sales and purchase transfers share the same gate and are both hidden while the restore-draft
	/// button is shown.
	/// </summary>
	public bool IsDocumentTransferFooterVisible => IsSalesOrder && IsRestoreDraftOrderVisible is false && IsDocumentTransferEnable;
	public bool IsPurchaseOrderDocumentTransferEnabled => IsPurchaseOrder && IsRestoreDraftOrderVisible is false && IsDocumentTransferEnable;

	private bool _isFullyTransferVisible;
	public bool IsFullyTransferVisible
	{
		get
		{
			return _isFullyTransferVisible;
		}
		set
		{
			if (_isFullyTransferVisible == value) return;
			_isFullyTransferVisible = value;
			RaisePropertyChanged(() => IsFullyTransferVisible);
		}
	}

	private bool _isCartEmpty;
	public bool IsCartEmpty
	{
		get
		{
			return _isCartEmpty;
		}
		set
		{
			if (_isCartEmpty == value) return;
			_isCartEmpty = value;
			RaisePropertyChanged(() => IsCartEmpty);
		}
	}

	public string TransferItemQuestion
	{
		get
		{
			// Fills the same resource format with the target document: an invoice for non-purchase
			// orders, a goods received note for purchase orders.
			if (!IsPurchaseOrder)
				return string.Format(AppResource.TransferItemQuestion, AppResource.Invoice);
			else
				return string.Format(AppResource.TransferItemQuestion, AppResource.GoodsReceivedNote);
		}
	}

	private string _documentTransferDeclinedTitle;
	public string DocumentTransferDeclinedTitle
	{
		get
		{
			return _documentTransferDeclinedTitle;
		}
		set
		{
			if (string.Equals(_documentTransferDeclinedTitle, value, StringComparison.Ordinal)) return;
			_documentTransferDeclinedTitle = value;
			RaisePropertyChanged(() => DocumentTransferDeclinedTitle);
		}
	}

	private string _documentTransferDeclinedMessage;
	public string DocumentTransferDeclinedMessage
	{
		get
		{
			return _documentTransferDeclinedMessage;
		}
		set
		{
			if (string.Equals(_documentTransferDeclinedMessage, value, StringComparison.Ordinal)) return;
			_documentTransferDeclinedMessage = value;
			RaisePropertyChanged(() => DocumentTransferDeclinedMessage);
		}
	}

	private ObservableCollection<PostDocumentTypeSelectionItemViewModel> _postDocumentOptions;
	public ObservableCollection<PostDocumentTypeSelectionItemViewModel> PostDocumentOptions
	{
		get
		{
			return _postDocumentOptions;
		}
		set
		{
			// Both post-document commands are re-notified so bindings pick up commands built after
			// the new options are assigned.
			if (Equals(PostDocumentOptions, value)) return;
			_postDocumentOptions = value;
			RaisePropertyChanged(() => PostDocumentSelectionCommand);
			RaisePropertyChanged(() => ShowPostDocumentCommand);
			RaisePropertyChanged(() => PostDocumentOptions);
		}
	}
	#endregion

	#region Commands

	public ICommand PlaceOrderCommand
	{
		get
		{
			// CanPlaceOrder is !IsBusy, and a new command is built on every read, so a binding
			// that re-reads this property sees the current busy state.
			return new Command(() => PlaceOrder(), () => CanPlaceOrder);
		}
	}

	public ICommand RestoreToCartCommand
	{
		// Passes null to RestoreToCart.
		get { return new Command(() => RestoreToCart(null)); }
	}

	public ICommand EditOrderCommand
	{
		get { return new Command(RestoreOrderToEdit); }
	}

	public ICommand TransferItemCommand
	{
		get { return new Command(TransferItemCommandFunction); }
	}

	public ICommand ConfirmPostDocumentSelectionChangeCommand
	{
		get
		{
			return new Command(ConfirmPostDocumentSelectionChange);
		}
	}

	public bool IsEpodDeliverFlowEnabled
	{
		get
		{
			return Settings.CloudSettings?.Logistics?.Epod?.Enabled == true
				&& InitialParameter.Order.DocumentTypeSlug == "delivery_order"
				&& InitialParameter.Order.StatusSlug == "ready-for-pickup";
		}
	}


	public ICommand GoToEpodDevlierFlowPageCommand
	{
		get
		{
			// The flag is checked again when the command runs, so a stale binding cannot start the
			// flow after the order stops qualifying.
			return new Command(async () => await GoToEpodDevlierFlowPage());

			async Task GoToEpodDevlierFlowPage()
			{
				if (IsEpodDeliverFlowEnabled is true)
				{
					// Navigates to the delivery flow and awaits its bool result. Only a true
					// result waits one second and then closes this screen; false leaves it open.
					if (await Navigation.Navigate<EpodDeliveryFlowViewModel, EpodDeliveryFlowParameter, bool>(new EpodDeliveryFlowParameter
					{
						Order = InitialParameter.Order,
						InitialParameterFromOrderViewModel = InitialParameter
					}))
					{
						await Task.Delay(1000);
						await Navigation.Close(this);
					}
				}
			}
		}
	}

	public ICommand GoToPaymentPageCommand
	{
		get { return new Command(async () => await GoToPaymentPageAsync()); }
	}

	public ICommand PostDocumentSelectionCommand
	{
		get
		{
			// The tapped option arrives as the command parameter.
			return new Command<PostDocumentTypeSelectionItemViewModel>(item => PostDocumentSelection(item));
		}
	}

	public ICommand ShowPostDocumentCommand
	{
		get { return new Command(ShowPostDocument); }
	}

	public ICommand ShowSelectedCustomerCommand
	{
		get
		{
			return new Command(() => OpenBottomPopup(OrderViewModelBottomPopup.SelectedUserInfo));
		}
	}

	public ICommand ShowCreditApprovalCommand
	{
		get
		{
			return new Command(() => OpenBottomPopup(OrderViewModelBottomPopup.CreditApproval));
		}
	}

	public ICommand DismissPopupCommand
	{
		get
		{
			return new Command(DismissCommandFunction);
		}
	}

	public ICommand ShowDocumentTransferCommand
	{
		get { return new Command(ShowDocumentTransferCommandFunction); }
	}

	public ICommand GoToCartCommand
	{
		get { return new Command(() => GoToCart()); }
	}

	public ICommand AddToCartCommand
	{
		get { return new Command<LineItemViewModel>(item => AddToCart(item)); }
	}

	public ICommand AddToCartWithQuantityRestrictionCommand
	{
		// The can-execute check reads the line item parameter, so the command is disabled for
		// lines whose quantity is not above zero.
		get { return new Command<LineItemViewModel>(item => AddToCart(item), item => item.IsQuantityMoreThanZero); }
	}

	public ICommand DismissCartCommand
	{
		get
		{
			return new Command(() => DismissCartCommandFunction());
		}
	}

	public ICommand ClearCartCommand
	{
		get { return new Command(() => ClearCartCommandFunction()); }
	}

	public ICommand CloseAllOrderViewsPageCommand
	{
		get { return new Command(() => CloseDocumentTransferOrderView()); }
	}


	/// <summary>
	/// Backing field for EarlyPaymentDiscountItems, declared inside the Commands region.
	/// </summary>
	private ObservableCollection<EarlyPaymentDiscountItemViewModel> _earlyPaymentDiscountItemsValue;
	#endregion

	public ObservableCollection<EarlyPaymentDiscountItemViewModel> EarlyPaymentDiscountItems
	{
		get
		{
			return _earlyPaymentDiscountItemsValue;
		}
		set
		{
			// Each derived early-payment member reads this collection, so all of them are
			// re-notified when it is replaced.
			if (Equals(EarlyPaymentDiscountItems, value)) return;
			_earlyPaymentDiscountItemsValue = value;
			RaisePropertyChanged(() => HasEarlyPaymentDiscount);
			RaisePropertyChanged(() => SelectedEarlyPaymentDiscountItem);
			RaisePropertyChanged(() => HasAppliedEarlyPaymendDiscount);
			RaisePropertyChanged(() => EarlyPaymentDiscountItems);
		}
	}

	private bool _isEarlyPaymentDiscountVisible;
	public bool IsEarlyPaymentDiscountVisible
	{
		get
		{
			return _isEarlyPaymentDiscountVisible;
		}
		set
		{
			if (_isEarlyPaymentDiscountVisible == value) return;
			_isEarlyPaymentDiscountVisible = value;
			RaisePropertyChanged(() => IsCustomerDetailsVisible);
			RaisePropertyChanged(() => IsEarlyPaymentDiscountVisible);
		}
	}

	/// <summary>
	/// Calls Any() directly, so the collection must be assigned before this is read.
	/// </summary>
	public bool HasEarlyPaymentDiscount => EarlyPaymentDiscountItems.Any();

	/// <summary>
	/// Returns the first item flagged as applied, or null when none is;
	/// HasAppliedEarlyPaymendDiscount is false in that case.
	/// </summary>
	public EarlyPaymentDiscountItemViewModel SelectedEarlyPaymentDiscountItem =>
		EarlyPaymentDiscountItems.FirstOrDefault(i => i.IsApplied);

	public bool HasAppliedEarlyPaymendDiscount => SelectedEarlyPaymentDiscountItem != null;

	public ICommand ShowEarlyPaymentDiscountCommand =>
		new Command(() => OpenBottomPopup(OrderViewModelBottomPopup.EarlyPaymentDiscount));

	public bool IsOrderEditable
	{
		get
		{
			// Matches the portal statuses that allow item editing by Name against the order's
			// Status text. A null InitialParameter makes the compared value null, matching only a
			// status whose Name is null.
			return Settings.SettingsPortal.CustomOrderStatuses
				.Where(s => s.ItemEditingEnabled)
				.Any(s => s.Name == this.InitialParameter?.Order.Status);
		}
	}

	private bool _canChangeOrderStatus;
	public bool CanChangeOrderStatus
	{
		get
		{
			return _canChangeOrderStatus;
		}
		set
		{
			// Both partial editing and the combined edit flag read this value, so every visibility
			// flag built on CanEditThisOrder is re-notified along with the status command.
			if (_canChangeOrderStatus == value) return;
			_canChangeOrderStatus = value;
			RaisePropertyChanged(() => CanEditOrderPartially);
			RaisePropertyChanged(() => CanEditThisOrder);
			RaisePropertyChanged(() => IsPlaceThisOrderAgainVisible);
			RaisePropertyChanged(() => IsEditOrderButtonVisible);
			RaisePropertyChanged(() => IsEditOrderPayNowButtonVisible);
			RaisePropertyChanged(() => IsEditOrderAgainVisible);
			RaisePropertyChanged(() => IsPlaceThisOrderAgainVisibleInEditOrder);
			RaisePropertyChanged(() => ChangeOrderStatusCommand);
			RaisePropertyChanged(() => CanChangeOrderStatus);
		}
	}

	private bool _canUserRoleEditThisOrder;
	public bool CanUserRoleEditThisOrder
	{
		get
		{
			return _canUserRoleEditThisOrder;
		}
		set
		{
			// Same notification fan-out as CanChangeOrderStatus, because partial editing needs
			// both flags.
			if (_canUserRoleEditThisOrder == value) return;
			_canUserRoleEditThisOrder = value;
			RaisePropertyChanged(() => CanEditOrderPartially);
			RaisePropertyChanged(() => CanEditThisOrder);
			RaisePropertyChanged(() => IsPlaceThisOrderAgainVisible);
			RaisePropertyChanged(() => IsEditOrderButtonVisible);
			RaisePropertyChanged(() => IsEditOrderPayNowButtonVisible);
			RaisePropertyChanged(() => IsEditOrderAgainVisible);
			RaisePropertyChanged(() => IsPlaceThisOrderAgainVisibleInEditOrder);
			RaisePropertyChanged(() => CanUserRoleEditThisOrder);
		}
	}

	public bool CanEditOrderFully
	{
		get
		{
			// Full editing needs an item-editable status and the update_documents capability.
			return IsOrderEditable && Session.CurrentUser.Can("update_documents");
		}
	}

	public bool CanEditOrderPartially
	{
		get
		{
			// Partial editing needs both stored flags. With status change allowed but the role
			// flag false, this is false, and CanEditThisOrder then depends only on full editing.
			return CanChangeOrderStatus && CanUserRoleEditThisOrder;
		}
	}

	public bool CanEditThisOrder
	{
		get
		{
			return CanEditOrderFully || CanEditOrderPartially;
		}
	}

	public ICommand ChangeOrderStatusCommand
	{
		get { return new Command(ChangeOrderStatus); }
	}

	public int PendingProductsCount
	{
		// Counts line items whose status is pending approval; it is recomputed from Items on every
		// read.
		get => Items.Count(i => i.Status == LineItemStatus.PendingApproval);
	}

	public int PriceApprovalTotalLineItemCount
	{
		get
		{
			return GetPriceApprovalTotalLineItemCount();
		}
	}

	public int PricePendingApprovalLineItemCount
	{
		get
		{
			return GetPricePendingApprovalLineItemCount();
		}
	}
	public string PriceApprovalTotalLineCountLabel
	{
		get
		{
			// The price-approval total as text, recomputed through its helper on every read.
			return $"{PriceApprovalTotalLineItemCount}";
		}
	}

	/// <summary>
	/// Humanizer's ToQuantity prefixes the count and pluralizes the resource word to match, so 3
	/// pending items give a text like "3 items".
	/// </summary>
	public string WarningMessagePendingProduct => AppResource.Item.ToQuantity(PendingProductsCount) ?? "";
	/// <summary>
	/// The warning shows for pending items or any price-approval lines, except in confirmation
	/// mode.
	/// </summary>
	public bool IsWarningMessageVisible => (PendingProductsCount > 0 || PriceApprovalTotalLineItemCount > 0) && Mode is not Enums.Mode.Confirmation;
	public bool CanPlaceOrder => !IsBusy;

	private bool IsPrintOrderVisible()
	{
		try
		{
			// Checks run in order: no PDF capability or confirmation mode hides printing; a saved
			// order (OrderId above zero) shows it; otherwise only print_offline_documents decides,
			// and a null user hides it.
			if (UserHaveCapabilityViewPDF is false)
				return false;
			if (Mode == Enums.Mode.Confirmation)
				return false;
			if (OrderId > 0)
				return true;

			return Session.CurrentUser?.Can("print_offline_documents") ?? false;
		}
		catch (Exception ex)
		{
			// Any failure is handled without rethrowing and printing is hidden.
			HandleException(ex, false);

			return false;
		}
	}

	/// <summary>
	/// Outside confirmation mode, payment-related orders need a PDF URL while all other orders can
	/// always generate one.
	/// </summary>
	public bool CanGeneratePdf => Mode is not Enums.Mode.Confirmation && ((IsOrderPaymentRelated && InitialParameter.Order.HasPdfUrl) || IsOrderPaymentRelated is false);
	/// <summary>
	/// Restoring is disabled in confirmation mode and for payment-related orders.
	/// </summary>
	public bool CanRestoreOrder => Mode is not Enums.Mode.Confirmation && IsOrderPaymentRelated is false;
	public bool EnableCartReload => Settings.CloudSettings.SettingsCart.EnableCartReload;
}
