/*
 * Declares order consistency and view helpers. It annotates orders, order notes, offline orders
 * and price history, and resolves status names, colours, document types and location types. It
 * also offers predicates for filtering by supplier code, creator email, status, payment method,
 * date range and visibility to the current user. Further members build and sort LineItemViewModel
 * items, read shipment history from partial order details and give a line item's price approval
 * type.
 */
using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.ViewModels;
namespace Alvevo.Arclight.Base.Core.Services
{
	public interface IOrderIntegrityService
	{
		/// <summary>
		/// Annotate overloads accept a list of orders, one order, order notes with an order id, or
		/// price history.
		/// </summary>
		void Annotate(IList<WpOrder> orders);
		void Annotate(WpOrder order);
		void Annotate(IList<WpOrderNote> orderNote, int orderId);
		/// <summary>
		/// Needs the supplier and a database key alongside the order.
		/// </summary>
		void AnnotateOfflineOrderInformation(Supplier supplier, WpOrder order, string orderDatabaseKey);
		void Annotate(IList<WpPriceHistoryItem> priceHistory);
		void AnnotateLastUpdateForPagination(IList<WpOrder> orders);
		string GetDefaultStatusSlugForOrderingFromWorkflow(WpUser currentUser);
		string GetStatusName(string statusSlug);
		bool ShouldForcePendingStatus(IPaymentMethod paymentMethod);
		PaymentRelatedDocumentType GetPaymentRelatedDocumentType(WpOrder order);
		LocationType GetLocationTypeBasedOnCode(string code);
		/// <summary>
		/// isStockIn selects between the stock-in and stock-out reading of the status slug.
		/// </summary>
		LocationType GetStockOperationLocationTypeBasedOnStatus(string statusSlug, bool isStockIn);
		/// <summary>
		/// Pairs with ShouldFilterBySupplierCodePredicate, which takes the same two arguments.
		/// </summary>
		bool FilterBySupplierCodePredicate(string orderSplitGroup, IList<string> supplierCodes);
		bool ShouldFilterBySupplierCodePredicate(string orderSplitGroup, IList<string> supplierCodes);
		bool FilterByCreatedByEmailPredicate(string createdByEmail, string currentUserEmail);
		/// <summary>
		/// Takes the current user rather than an email string, unlike
		/// FilterByCreatedByEmailPredicate.
		/// </summary>
		bool ShouldFilterBasedOnCreatedByEmailPredicate(WpUser currentUser, string createdByEmail);
		bool FilterByDocumentStatusPredicate(WpOrder wpOrder, IList<string> statuses);
		bool FilterByPaymentMethodPredicate(WpOrder wpOrder, IList<string> paymentMethodSlugs);
		string GetStatusColor(IList<WpCloudDocumentViewStatus> statuses, string statusSlug);
		string GetRepresentativeNameFromOrder(WpOrder order, IList<WpUser> representatives);
		/// <summary>
		/// startDate and endDate are nullable, so either bound may be absent.
		/// </summary>
		bool FilterByDateRangePredicate(DateTime orderCreatedAt, DateTime? startDate, DateTime? endDate);
		bool IsValidPayment(WpOrder i);
		/// <summary>
		/// Overload with the user first; the next one puts the order first and also takes an
		/// ISettingsService.
		/// </summary>
		bool IsVisibleToCurrentUserInBoRep(WpUser currentUser, WpOrder order, bool isRep);
		bool IsVisibleToCurrentUserInBoRep(WpOrder order, WpUser user, bool isRep, ISettingsService settings);
		bool UpdateStockItemAssemblyOrder(Supplier supplier, WpOrder inserted, WpBranch selectedDestinationLocation);
		/// <summary>
		/// sortingMethod is a plain string, and both input and result are List rather than IList.
		/// </summary>
		List<LineItemViewModel> GetSortedItemViewModels(List<LineItemViewModel> limeItemVms, string sortingMethod);
		/// <summary>
		/// Built from a WpLineItem and its child items; branches default to null and both trailing
		/// flags to false.
		/// </summary>
		LineItemViewModel ToLineItemViewModel(Supplier currentSupplier, OrderViewModel parentOrder, Mode mode, bool isSalesReturnOrder, bool isRedeemMode, bool canViewPrice, bool isRewardAvailable, bool isPriceAvailableSalesReturn, bool shouldShowPricesRelatedInformation, string currencySymbol, WpLineItem lineItem, IEnumerable<WpLineItem> childItems, IList<WpBranch> branches = null, bool canForceViewPrice = false, bool isStatusLabelDisabled = false);
		/// <summary>
		/// Same parameters as ToLineItemViewModel, but takes a WpProduct in place of the child
		/// items.
		/// </summary>
		LineItemViewModel CreateLineItemViewModel(Supplier currentSupplier, OrderViewModel parentOrder, Mode mode, bool isSalesReturnOrder, bool isRedeemMode, bool canViewPrice, bool isRewardAvailable, bool isPriceAvailableSalesReturn, bool shouldShowPricesRelatedInformation, string currencySymbol, WpLineItem lineItem, WpProduct product, IList<WpBranch> branches = null, bool canForceViewPrice = false, bool isStatusLabelDisabled = false);
		(IList<ShipmentStockDetailItemViewModel> overallShippingItemDetails, IList<ShipmentDetailItemViewModel> shipmentDetails) GetShipmentHistory(IList<WpPartialOrderDetail> partialOrders);
		/// <summary>
		/// Single-detail form; GetShipmentHistory takes a list of partial orders and returns a
		/// tuple with a second list of shipment details.
		/// </summary>
		IList<ShipmentStockDetailItemViewModel> GetShippingDetails(WpPartialOrderDetail shippingDetail);
		PriceApprovalType GetLineItemPriceApprovalType(WpLineItem lineItem);
	}
}
