/*
 * Cart line extended with details of the source document it was taken from.
 */
using System;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class DocumentTransferCartLineItem : CartLineItem
    {
        #region Properties
        /// <summary>
        /// User and line item ids are nullable, while the order id and sequence default to zero.
        /// </summary>
        public int? UserIdBasedOnDocument { get; set; }

        public string DocumentNumber { get; set; }

        public decimal? UntransferredQuantity { get; set; }

        public int OrderIdBasedOnDocument { get; set; }

        public string DocumentTypeBasedOnDocument { get; set; }

        public int? LineItemIdBasedOnDocument { get; set; }

        public int LineItemSequenceOnDocument { get; set; }

        public DateTime DocumentDateBasedOnDocument { get; set; }
        #endregion
    }
}
