/*
 * Holds one tax line for binding: the tax name, the summed amount and the currency symbol, each
 * raising a change only when the value actually differs.
 */
namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class TaxItemViewModel : BaseItemViewModel
    {
        string _taxName;
        decimal _sumOfTaxes;
        string _currencySymbol;

        public string TaxName
        {
            get => _taxName;
            set
            {
                // Strings compare ordinally, so a difference in case alone raises a change.
                if (string.Equals(_taxName, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _taxName = value;
                RaisePropertyChanged(() => TaxName);
            }
        }

        public decimal SumOfTaxes
        {
            get => _sumOfTaxes;
            set
            {
                // decimal.Equals compares numeric value, so going from 1.0 to 1.00 raises nothing.
                if (_sumOfTaxes.Equals(value))
                {
                    return;
                }

                _sumOfTaxes = value;
                RaisePropertyChanged(() => SumOfTaxes);
            }
        }

        public string CurrencySymbol
        {
            get => _currencySymbol;
            set
            {
                if (string.Equals(_currencySymbol, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _currencySymbol = value;
                RaisePropertyChanged(() => CurrencySymbol);
            }
        }
    }
}
