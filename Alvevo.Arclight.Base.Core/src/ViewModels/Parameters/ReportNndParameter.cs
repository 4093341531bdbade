/*
 * Holds a title, a user id, a visit date and an is-user-to-visit flag, the same fields as
 * ReportForwardStockParameter.
 */
using System;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class ReportNndParameter
    {
        public ReportNndParameter()
        {}

        public string Title { get; set; }

        public int UserId { get; set; }

        public DateTime VisitDate { get; set; }

        public bool IsUserToVisit { get; set; }
    }
}
