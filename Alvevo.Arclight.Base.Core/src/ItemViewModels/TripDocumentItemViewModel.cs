/*
 * Takes a flat snapshot of an order's id, status, document date, billing company and customer id
 * for a trip document list. It raises no change notifications.
 */
using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class TripDocumentItemViewModel
    {
        public TripDocumentItemViewModel(WpOrder order)
        {
            OrderId = order.Id;
            OrderStatusSlug = order.StatusSlug;
            // A missing document date becomes DateTime.MinValue and a missing user id becomes 0.
            // order.User and its billing address are read directly and must be non-null.
            DocumentDate = order.DocumentDate.GetValueOrDefault();
            Status = order.Status;
            CompanyName = order.User.BillingAddress.Company;
            CustomerUserId = order.UserId ?? 0; 
        }

        public int OrderId { get; set; }

        public string OrderStatusSlug { get; }

        public DateTime DocumentDate { get; set; }
        
        public string Status { get; set; }
        
        public string CompanyName { get; set; }
        
        public int CustomerUserId { get; set; }
    }
}
