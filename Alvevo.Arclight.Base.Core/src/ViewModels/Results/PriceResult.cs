/*
 * Holds an edited price: the unit price before and after discounts, the discounts applied, an
 * edited flag, and the approval status and type for that price.
 */
using System.Collections.Generic;

using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.Core.ViewModels.Results
{
    public class PriceResult
    {
        public bool IsEdited { get; set; }

        public IList<Discount> Discounts { get; set; }

        public decimal UnitPrice { get; set; }

        public decimal UnitPriceAfterDiscount { get; set; }

        public PriceApprovalStatus PriceApprovalStatus { get; set; }

        public PriceApprovalType PriceApprovalType { get; set; }
    }
}
