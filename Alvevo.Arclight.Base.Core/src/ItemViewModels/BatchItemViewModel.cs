/*
 * Bindable state for one batch row: its number, whether it is selected and a decimal count.
 */
namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class BatchItemViewModel : BaseItemViewModel
    {
        private string _batchNumber;
        private bool _isSelected;
        private decimal _count;

        public string BatchNumber
        {
            get
            {
                return _batchNumber;
            }
            set
            {
                // Strings compare by value, so assigning an equal batch number raises nothing.
                if (_batchNumber == value)
                {
                    return;
                }
                _batchNumber = value;
                RaisePropertyChanged(() => BatchNumber);
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public decimal Count
        {
            get
            {
                return _count;
            }
            set
            {
                // Decimal equality ignores scale. Setting 2.0 while the count is 2.00 counts as no
                // change: the stored 2.00 stays and nothing is raised.
                if (_count == value)
                {
                    return;
                }
                _count = value;
                RaisePropertyChanged(() => Count);
            }
        }
    }
}
