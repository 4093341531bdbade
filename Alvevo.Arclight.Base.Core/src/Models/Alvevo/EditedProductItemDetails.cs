/*
 * Holds the edited state of a product line: a price-edited flag, unit and regular prices,
 * discounts, chosen attribute options and price-approval details, with no behaviour of its own.
 */
using Alvevo.Arclight.Base.Core.Enums;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class EditedProductItemDetails
    {
        public bool IsPriceEdited { get; set; }

        /// <summary>
        /// Null until something assigns it.
        /// </summary>
        public IList<Discount> Discounts { get; set; }

        public decimal ProductUnitPrice { get; set; }

        public decimal ProductRegularPrice { get; set; }

        public string SelectedVisibleAttributeOption { get; set; }

        public string FocSelectedVisibleAttributeOption { get; set; }

        public bool IsPriceApprovalNeeded { get; set; }

        public PriceApprovalType PriceApprovalType { get; set; }

        public PriceApprovalStatusModel PriceApprovalStatus { get; set; }
    }
}
