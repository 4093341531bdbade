/*
 * Carries a title, a user id, a visit date and whether that user is the one to visit. It has the
 * same fields as ReportNndParameter.
 */
using System;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class ReportForwardStockParameter
    {
        public ReportForwardStockParameter()
        {
        }

        public string Title { get; set; }

        public int UserId { get; set; }

        public DateTime VisitDate { get; set; }

        public bool IsUserToVisit { get; set; }
    }
}
