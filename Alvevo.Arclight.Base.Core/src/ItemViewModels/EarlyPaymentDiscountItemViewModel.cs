/*
 * Holds the figures for an early payment discount on a document: the discounted payment amount,
 * document total, discount percentage, pay-before time, currency symbol, and the applied and valid
 * flags. Each setter skips unchanged values and otherwise raises a change notification. Nothing
 * here derives one value from another. Callers must set the amount, total and percentage
 * consistently and decide both flags themselves.
 */
using System;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class EarlyPaymentDiscountItemViewModel : BaseItemViewModel
    {
        private decimal _discountedPaymentAmount;
        private decimal _documentTotal;
        private decimal _discountPercentage;
        private DateTime _payBeforeDateTime;
        private string _currencySymbol;
        private bool _isApplied;
        private bool _isValid;

        public decimal DiscountedPaymentAmount
        {
            get { return _discountedPaymentAmount; }
            set
            {
                // decimal.Equals ignores scale, so assigning 10.00 over 10.0 counts as unchanged.
                // The old value keeps its single decimal place, which can show in formatted
                // output.
                if (decimal.Equals(_discountedPaymentAmount, value))
                {
                    return;
                }
                _discountedPaymentAmount = value;
                RaisePropertyChanged(() => DiscountedPaymentAmount);
            }
        }

        public decimal DocumentTotal
        {
            get { return _documentTotal; }
            set
            {
                if (decimal.Equals(_documentTotal, value))
                {
                    return;
                }
                _documentTotal = value;
                RaisePropertyChanged(() => DocumentTotal);
            }
        }

        public decimal DiscountPercentage
        {
            get { return _discountPercentage; }
            set
            {
                if (decimal.Equals(_discountPercentage, value))
                {
                    return;
                }
                _discountPercentage = value;
                RaisePropertyChanged(() => DiscountPercentage);
            }
        }

        public DateTime PayBeforeDateTime
        {
            get { return _payBeforeDateTime; }
            set
            {
                // DateTime.Equals compares ticks and ignores Kind, so the same clock time given as
                // local or as UTC counts as unchanged.
                if (DateTime.Equals(_payBeforeDateTime, value))
                {
                    return;
                }
                _payBeforeDateTime = value;
                RaisePropertyChanged(() => PayBeforeDateTime);
            }
        }

        public string CurrencySymbol
        {
            get { return _currencySymbol; }
            set
            {
                // string.Equals here is ordinal and treats null and empty as different, so
                // replacing a null symbol with an empty one still raises a notification.
                if (string.Equals(_currencySymbol, value))
                {
                    return;
                }
                _currencySymbol = value;
                RaisePropertyChanged(() => CurrencySymbol);
            }
        }

        public bool IsApplied
        {
            get { return _isApplied; }
            set
            {
                if (_isApplied == value)
                {
                    return;
                }
                _isApplied = value;
                RaisePropertyChanged(() => IsApplied);
            }
        }

        public bool IsValid
        {
            get { return _isValid; }
            set
            {
                if (_isValid == value)
                {
                    return;
                }
                _isValid = value;
                RaisePropertyChanged(() => IsValid);
            }
        }

        /// <summary>
        /// The constructor sets nothing. Amounts start at 0, PayBeforeDateTime at
        /// DateTime.MinValue, CurrencySymbol at null and both flags at false until a caller fills
        /// them in.
        /// </summary>
        public EarlyPaymentDiscountItemViewModel()
        {

        }
    }
}
