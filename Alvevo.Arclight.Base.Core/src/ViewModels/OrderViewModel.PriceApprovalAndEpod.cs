/*
 * Shows an order's price-approval state and proof-of-delivery (EPOD) details, and refreshes the
 * order's items after a reload. UiEpodModel copies the delivery-receipt fields of a WpOrder into
 * display values once, when it is built. The line-item counts walk Items and ask
 * _lineItemPriceExecutor how to read each PriceApprovalStatus, and the pending count feeds
 * IsUserAllowedToApprovePrices. UpdateOrderItemsAsync first updates items and edit permissions on
 * the calling thread. It then returns a background task that reloads products and branches,
 * updates the items again and fetches notes for committed orders.
 */
#region Using Directives

using MvvmCross.Commands;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Threading.Tasks;

using Xamarin.Forms;

using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Newtonsoft.Json;

#endregion


namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class OrderViewModel : BasePriceWithResultViewModel<OrderParameter, bool>, IAddToCartContainer
    {
        /// <summary>
        /// Display model for an order's proof of delivery; its string values are computed in the
        /// constructor and do not follow later changes to the order.
        /// </summary>
        public class UiEpodModel
        {
            public string PhoneVerificationStatus
            {
                get
                {
                    // An empty or null bypass remark means the phone was verified; any remark text
                    // switches the label to Bypass.
                    return this.EpodBypassRemark.IsNullOrEmpty() ? AppResource.Verified : AppResource.Bypass;
                }
            }



            public string EpodBypassRemark { get; set; }

            public string ReceivedAt { get; set; }

            public string ReceivedBy { get; set; }

            public string ReceivedByIdentificationNumber { get; set; }

            public string ReceivedByPhone { get; set; }

            public double? ReceivedAtLongitude { get; set; }

            public double? ReceivedAtLatitude { get; set; }

            public bool HasCheckoutAddOns
            {
                get
                {
                    return this.CheckoutAddOns.Any();
                }
            }

            public bool HasEpodBypassRemark
            {
                get
                {
                    return !this.EpodBypassRemark.IsNullOrEmpty();
                }
            }

            public bool HasReceivedByPhone
            {
                get
                {
                    return !this.ReceivedByPhone.IsNullOrEmpty();
                }
            }

            /// <summary>
            /// Both a receiver name and a receive time are needed, so an order with a name but no
            /// time shows no EPOD section.
            /// </summary>
            public static bool IsEpodVisible(WpOrder order)
            {
                return !order.ReceivedBy.IsNullOrEmpty() && order.ReceivedAt != null;
            }

            public ObservableCollection<BaseCheckoutAddonItemViewModel> CheckoutAddOns { get; set; } = new ObservableCollection<BaseCheckoutAddonItemViewModel>();

            public UiEpodModel(WpOrder order, ICheckoutAddonService checkoutAddonService)
            {
                this.EpodBypassRemark = order.EpodBypassRemark;
                this.ReceivedBy = order.ReceivedBy;
                // The receive time is converted to device local time and then formatted with the
                // resource format; a null time leaves ReceivedAt null.
                this.ReceivedAt = order.ReceivedAt?.ToLocalTime().ToString(AppResource.OrderDateFormat);
                this.ReceivedByIdentificationNumber = order.ReceivedByIdentificationNumber;
                this.ReceivedByPhone = order.ReceivedByPhone;
                this.ReceivedAtLongitude = order.ReceivedAtLongitude;
                this.ReceivedAtLatitude = order.ReceivedAtLatitude;
                // Replaces the empty collection from the initializer with the one the service
                // builds for this order.
                this.CheckoutAddOns = checkoutAddonService.InitializeForEpodOrder(order);
            }
        }

        /// <summary>
        /// Code and Slug are matched with Contains, so they are substring tests and not equality.
        /// Only the statuses of the first matching view entry are checked, and a null order gives
        /// false.
        /// </summary>
        bool GetIsDocumentTypeSlugMatched(WpOrder order, string documentTypeSlug)
        {
            if(order != null)
            {
                var statusess = Settings.CloudSettings.Ordering.DocumentViewConfiguration.DocumentViewList.Where(i => i.Code.Contains(documentTypeSlug)).Select(i => i.Statuses).ToList();
                if (statusess.IsNullOrEmpty())
                    return false;

                // For example, order status "pending" matches a configured slug
                // "pending_approval", because the configured slug contains the order's slug.
                return statusess[0].Any(i => i.Slug.Contains(order.StatusSlug));
            }

            return false;
        }

        /// <summary>
        /// Reads only the purchase-order and goods-received-note flags: prices are hidden for those
        /// two document types and shown for all others.
        /// </summary>
        bool GetShouldShowPricesRelatedInformationBasedOnDocumentStatusSlug()
        {
            if(this.IsPurchaseOrder || this.IsGoodsReceivedNoteOrder)
            {
                return false;
            }

            return true;
        }

        public string PriceApprovalStatusName
        {
            get
            {
                return this.GetPriceApprovalStatusNameBasedOnStatusSlug();
            }
        }

        public bool IsUserAllowedToApprovePrices
        {
            get
            {
                // Needs both the approve_prices permission and at least one line whose price is
                // still pending approval.
                return Session.CurrentUser.Can("approve_prices") && this.PricePendingApprovalLineItemCount > 0;
            }
        }

        public ICommand ViewOrderLineItemsApprovalPageCommand
        {
            get
            {
                // Each read of this property builds a new Command.
                return new Command(async () => await this.ViewOrderLineItemsApprovalPageAsync());
            }
        }

        async Task ViewOrderLineItemsApprovalPageAsync()
        {
            var order = this.InitialParameter.Order;

            // The approval page gets this view model as ParentOrder and the same Items collection,
            // so it works on these line item view models.
            var orderLineItemsApprovalPageParam = new OrderParameter(order, false, true)
            {
                ParentOrder = this,
                LineItems = this.GetOrderLineItems(order),
                OrderLineItems = this.Items
            };

            await this.EnsureSingleNavigationAsync(async () => await this.Navigation.Navigate<OrderLineItemsApprovalViewModel, OrderParameter>(orderLineItemsApprovalPageParam));
        }

        /// <summary>
        /// Counts every line for which the executor says approval is required, in any approval
        /// state.
        /// </summary>
        int GetPriceApprovalTotalLineItemCount()
        {
            var count = 0;

            foreach (var item in this.Items)
            {
                var priceApprovalStatus = item.PriceApprovalStatus;

                if (!_lineItemPriceExecutor.IsPriceApprovalNotRequired(priceApprovalStatus))
                {
                    count++;
                }
            }

            return count;
        }

        int GetPricePendingApprovalLineItemCount()
        {
            var count = 0;

            foreach (var item in this.Items)
            {
                var priceApprovalStatus = item.PriceApprovalStatus;

                if (_lineItemPriceExecutor.IsPricePendingApproval(priceApprovalStatus))
                {
                    count++;
                }
            }

            return count;
        }

        string GetPriceApprovalStatusNameBasedOnStatusSlug()
        {
            var order = this.InitialParameter.Order;

            return WpOrderStatuses.GetPriceApprovalStatusNameBasedOnStatusSlug(order);
        }

        /// <summary>
        /// Returns true as soon as any line has no approval status. Otherwise every line is
        /// numbered by its position, and lines that have a status go into an alert. The method then
        /// returns false.
        /// </summary>
        bool CanPlaceOrderBasedOnPriceAprroval()
        {
            var order = this.InitialParameter.Order;

            if (!order.LineItems.IsNullOrEmpty() && order.LineItems.Where(i => i.PriceApprovalStatus == null).Any())
                return true;

            var productNameList = new List<string>();

            var no = 0;

            foreach (var item in order.LineItems)
            {
                // The counter goes up for every line, not only the listed ones, so the numbers
                // match positions in the order. For example, with three lines each having a
                // status, the alert lists "(1) A", "(2) B" and "(3) C".
                no = no + 1;
                    
                if(item.PriceApprovalStatus != null)
                {
                    var productName = item.Name;
                    var productNameBuilder = new System.Text.StringBuilder();
                    productNameBuilder.Append($"({no}) ");
                    productNameBuilder.Append($"{productName}");

                    productNameList.Add(productNameBuilder.ToString());
                }
            }

            if (!productNameList.IsNullOrEmpty())
            {
                var productNameText = string.Join("\n", productNameList);

                // The alert task is not awaited, so false is returned without waiting for the user
                // to close it.
                Dialog.AlertAsync(AppResource.PriceApprovalItemNotAvailableToAddToCart + "\n" + AppResource.AsNeededAddThoseProductsBackForPriceApproval + "\n\n" + productNameText);
            }

            return false;
        }

        /// <summary>
        /// Only a pending sales order viewed by a rep hides the payment button; every other
        /// combination shows it.
        /// </summary>
        bool IsPaymentButtonVisibleBasedOnPendingPaymentStatus()
        {
            var order = this.InitialParameter.Order;

            var statusSlug = order.StatusSlug;
            var docType = order.DocumentTypeSlug;


            if (statusSlug == "pending")
			{
                if (docType == "sales_order" && this.IsRep)
                    return false;
                else
                    return true;
            }

            return true;
        }

        private UiEpodModel _epodModel;
        public UiEpodModel EpodModel
        {
            get => this._epodModel;
            set
            {
                // Assigning the same instance again returns early and raises no notifications.
                if (Equals(this._epodModel, value))
                    return;
                this._epodModel = value;
                // IsEpodExists is derived from this field, so it is notified together with
                // EpodModel.
                this.RaisePropertyChanged(() => this.IsEpodExists);
                this.RaisePropertyChanged(() => this.EpodModel);
            }
        }

        public bool IsEpodExists
        {
            get
            {
                return EpodModel != null;
            }
        }

        public Task UpdateOrderItemsAsync(WpOrder order, WpCloudOrdering orderingSetting)
        {
            this.UpdateOrderItems(order);

            this.CanChangeOrderStatus = this.GetPossibleStatusesToChangeTo().Any();

            // Collects the user roles of constraints that have a destination status, apply to the
            // current user and start from the order's current status.
            var rolesToEdit = orderingSetting.WorkflowConstraints?
                .Where(x => x?.OrderStatuses?.To != null && x.IsFor(this.Session.CurrentUser) && x.IsFrom(this.InitialParameter.Order.StatusSlug))
                .SelectMany(x => x.UserRoles);
            // This only holds when some constraint matched. If WorkflowConstraints is null,
            // rolesToEdit is null too, and no role matches.
            this.CanUserRoleEditThisOrder = this.Session.CurrentUser.Roles.Any(role => rolesToEdit != null && rolesToEdit.Contains(role.Id));

            // Called with null here; committed orders get their fetched notes later, inside the
            // background task.
            this.UpdateOrderNotes(null);

            // The returned task runs on the thread pool. Failures from the product reload or
            // branch fetch are caught and ignored, so items and locations are still updated with
            // the data already held.
            return Task.Run(async () =>
            {

                try
                {
                    await this.ReloadProductsInOrderAsync(order);
                    await this.FetchAndCacheBranchesAsync();
                }
                catch (Exception)
                {
                    
                }

                // Repeats the earlier update now that products have been reloaded.
                this.UpdateOrderItems(order);
                this.UpdateFromAndToLocation(order.FromBranchId, order.ToBranchId);

                // Notes are fetched and applied only for committed orders.
                if (order.IsCommittedOrder)
                {
                    var orderNotes = await this.FetchAndCacheOrderNotesAsync();
                    this.UpdateOrderNotes(orderNotes);
                }
            });
        }
    }
}
