/*
 * Holds the chosen payment method, the amount, an optional value date and any credit notes
 * selected with it.
 */
using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.Core.ViewModels.Results
{
    public class SelectPaymentMethodResult
    {
        public decimal Amount { get; set; }

        public IPaymentMethod PaymentMethod { get; set; }

        public DateTime? ValueDate { get; set; }

        public IList<DocumentItemViewModel> SelectedCreditNotes { get; set; }
    }
}
