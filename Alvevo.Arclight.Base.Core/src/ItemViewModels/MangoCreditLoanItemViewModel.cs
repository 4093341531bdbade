/*
 * Bindable row for a loan order, holding the order, document number, due date, outstanding amount,
 * currency symbol and a selection flag. Each setter returns early when the value is unchanged
 * before raising its notification. The due date setter also refreshes the computed overdue flag.
 */
using System;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class MangoCreditLoanItemViewModel : BaseItemViewModel
    {
        private WpOrder order;
        private string documentNumber;
        private DateTime dueDate;
        private decimal outstandingAmount;
        private string currencySymbol;
        private bool isSelected;

        public WpOrder Order
        {
            get => order;

            set
            {
                if (Equals(order, value))
                {
                    return;
                }

                order = value;
                RaisePropertyChanged(() => Order);
            }
        }

        public string DocumentNumber
        {
            get => documentNumber;

            set
            {
                if (string.Equals(documentNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                documentNumber = value;
                RaisePropertyChanged(() => DocumentNumber);
            }
        }

        public DateTime DueDate
        {
            get => dueDate;

            set
            {
                if (DateTime.Equals(dueDate, value))
                {
                    return;
                }

                dueDate = value;
                // IsOverdue depends on DueDate, so it is refreshed whenever the due date changes.
                RaisePropertyChanged(() => IsOverdue);
                RaisePropertyChanged(() => DueDate);
            }
        }

        public decimal OutstandingAmount
        {
            get => outstandingAmount;

            set
            {
                if (decimal.Equals(outstandingAmount, value))
                {
                    return;
                }

                outstandingAmount = value;
                RaisePropertyChanged(() => OutstandingAmount);
            }
        }

        public string CurrencySymbol
        {
            get => currencySymbol;

            set
            {
                if (string.Equals(currencySymbol, value, StringComparison.Ordinal))
                {
                    return;
                }

                currencySymbol = value;
                RaisePropertyChanged(() => CurrencySymbol);
            }
        }

        public bool IsSelected
        {
            get => isSelected;

            set
            {
                if (isSelected == value)
                {
                    return;
                }

                isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        /// <summary>
        /// Compares dates only, in local time. A loan due on the 10th is not overdue on the 10th
        /// but is overdue from the 11th. It is computed on each read, and no notification fires
        /// when the day rolls over.
        /// </summary>
        public bool IsOverdue => DateTime.Now.Date > DueDate.Date;

        public MangoCreditLoanItemViewModel()
        {
        }
    }
}
