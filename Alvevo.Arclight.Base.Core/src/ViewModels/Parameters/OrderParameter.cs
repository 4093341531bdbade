/*
 * Carries the data one view model hands to another when opening an order screen: the order, its
 * line items in raw and view-model form, payment method entries, stock count event items and a
 * delivery task. The full constructor fills the order and two display flags; every other member is
 * set by assigning properties after construction.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class OrderParameter
    {
        public OrderParameter()
        { }

        /// <summary>
        /// shouldShowPricesRelatedInformation defaults to true, which matches the property
        /// initializer, so callers that leave it out keep prices visible.
        /// </summary>
        public OrderParameter(WpOrder order, bool isInventoryRelatedOrder, bool shouldShowPricesRelatedInformation = true)
        {
            Order = order;
            IsInventoryRelatedOrder = isInventoryRelatedOrder;
            ShouldShowPricesRelatedInformation = shouldShowPricesRelatedInformation;
        }

        /// <summary>
        /// Shortcut for code in this assembly: it marks the order as not inventory related and
        /// keeps prices shown.
        /// </summary>
        internal OrderParameter(WpOrder order) : this(order, false)
        { }

        public Mode Mode { get; set; }

        public WpOrder Order { get; set; }

        public bool IsInventoryRelatedOrder { get; set; }

        public IList<WpStockCountEventItem> StockCountEventItems { get; set; }

        public string CartName { get; set; }

        public OrderViewModel ParentOrder { get; set; }

        public IList<WpLineItem> LineItems { get; set; }

        public IList<LineItemViewModel> OrderLineItems { get; set; }

        /// <summary>
        /// Starts as an empty list so readers can enumerate it without a null check. LineItems and
        /// OrderLineItems have no initializer and stay null until they are set.
        /// </summary>
        public IList<DocumentItemViewModel> PaymentMethodItems { get; set; } = new List<DocumentItemViewModel>();

        public bool ShouldShowPricesRelatedInformation { get; set; } = true;

        public bool IsSuccessfulChangedToValidStatus { get; set; } = false;
        public DeliveryTask TripTask { get; set; }
    }
}
