/*
 * One unit-of-measure choice with its conversion rate and display text, all fixed at construction.
 * Only IsSelected changes, and it notifies bindings through INotifyPropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class UomConversionItem : INotifyPropertyChanged
    {
        public UomConversionItem(string unitOfMeasure, decimal conversionRate, string conversionRateText)
        {
            UnitOfMeasure = unitOfMeasure;
            ConversionRate = conversionRate;
            ConversionRateText = conversionRateText;
        }

        public string UnitOfMeasure { get; } // Example: "Each"
        public decimal ConversionRate { get; } // Example: "1"
        public string ConversionRateText { get; } // Example: "(4 x 6 x $10)"

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Assigning the current value is ignored, so selecting an already selected item
                // raises no event.
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the caller's name, so the IsSelected setter announces
        /// 'IsSelected'.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
