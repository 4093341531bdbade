/*
 * Summarises a trip: its id and status as strings, who created it, when it started, and its list
 * of orders.
 */
using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class TripSummaryParameter
    {
        public string TripID { get; set; }

        public string Status { get; set; }

        public string CreatedBy { get; set; }

        public DateTime TripStartDateTime { get; set; }

        public IList<WpOrder> TripSummaryOrder { get; set; }
    }
}
