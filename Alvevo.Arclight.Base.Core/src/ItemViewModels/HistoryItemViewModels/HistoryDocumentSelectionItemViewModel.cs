/*
 * Wraps an order history row for a document-picking list. It reuses the row built by
 * HistoryOrderItemViewModel, then hides the representative name and document price and shows a
 * selection button. Selection is kept in this class's own field, which hides the base IsSelected.
 * A binding to this type reads this value, while code holding a HistoryOrderItemViewModel
 * reference reads and writes the base field.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels
{
    public class HistoryDocumentSelectionItemViewModel : HistoryOrderItemViewModel
    {
        private bool isSelected;
        public new bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (isSelected == value)
                {
                    return;
                }

                isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        private bool isSelectionButtonVisible;
        public bool IsSelectionButtonVisible
        {
            get
            {
                return isSelectionButtonVisible;
            }
            set
            {
                if (isSelectionButtonVisible == value)
                {
                    return;
                }

                isSelectionButtonVisible = value;
                RaisePropertyChanged(nameof(IsSelectionButtonVisible));
            }
        }

        public HistoryDocumentSelectionItemViewModel(WpOrder order, string representativeName, string statusColor,
            string firstAnnotation, string secondAnnotation, string firstLabel, string secondLabel,
            bool shouldShowCompanyName, string defaultCurrencySymbol = "", bool isCheckBoxVisible = false, bool isSelected = false)
            : base(order, representativeName, statusColor, firstAnnotation, secondAnnotation, firstLabel, secondLabel, shouldShowCompanyName, defaultCurrencySymbol,
                true, isCheckBoxVisible, isSelected)
        {
            // The base constructor already stored isSelected in the hidden base field; this line
            // stores it again in this class's field so both start out equal.
            IsSelected = isSelected;
            ShouldShowRepresentativeName = false;
            // This replaces the true passed to the base constructor above, so the price stays
            // hidden in this list.
            IsDocumentPriceVisible = false;
            IsSelectionButtonVisible = true;
        }
    }
}
